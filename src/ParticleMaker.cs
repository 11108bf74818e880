/*
 * Spawns copies of a template particle at this object's position every creationInterval seconds,
 * parented under this object.
 */
using UnityEngine;

public class ParticleMaker : MonoBehaviour
{
    public GameObject particleToMake;
    public ParticleCollector particleToMakeC;
    public GameObject newParticle;
    public float creationInterval;
    public float intervalTimer;
    public Vector3 myDestination;
    public Vector3 myWarpLoc;
    // Start is called before the first frame update
    void Start()
    {
        // The template's ParticleCollector is set before any copy exists, so each clone inherits
        // this trajectory and destination and then adds its own random offset in its Start.
        particleToMakeC.trajectory = myWarpLoc;
        particleToMakeC.destination = myDestination;
        intervalTimer = creationInterval;
    }

    // Update is called once per frame
    void Update()
    {
        intervalTimer -= 1 * Time.deltaTime;
        if (intervalTimer <= 0)
        {
            newParticle = Instantiate(particleToMake, transform.position, Quaternion.identity);
            newParticle.transform.SetParent(this.transform);
            // SetActive(true) switches on each clone, since the template may be kept inactive.
            newParticle.SetActive(true);
            intervalTimer = creationInterval;
        }
    }
}
