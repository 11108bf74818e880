/*
 * Moves a spawned particle toward a jittered trajectory point while it is pulled ever harder
 * toward its destination, shrinking or growing its scale as it goes, and destroys it on arrival.
 */
using UnityEngine;

public class ParticleCollector : MonoBehaviour
{

    public Transform thisParticle;
    public Vector3 trajectory;
    public Vector3 destination;
    public float particleSpeed;
    public float collectSpeed;
    public float sizeSpeed;
    public Vector3 destinationSize;

    void Start()
    {
        // The integer Random.Range excludes its maximum, so each axis gets an offset from -10 to
        // 15.
        trajectory[0] = trajectory[0] + Random.Range(-10, 16);
        trajectory[1] = trajectory[1] + Random.Range(-10, 16);

    }

    // Update is called once per frame
    void Update()
    {
        // The outward speed falls and the collect speed rises by 1 each second, so the pull toward
        // the destination gradually takes over.
        particleSpeed -= 1 * Time.deltaTime;
        collectSpeed += 1 * Time.deltaTime;
        thisParticle.position = Vector2.MoveTowards(thisParticle.position, trajectory, particleSpeed * Time.deltaTime);
        // Vector2.MoveTowards works on x and y only, so the assigned position's z becomes 0.
        thisParticle.position = Vector2.MoveTowards(thisParticle.position, destination, collectSpeed * Time.deltaTime);
        thisParticle.localScale = Vector2.MoveTowards(thisParticle.localScale, destinationSize, sizeSpeed * Time.deltaTime);
        if (thisParticle.position == destination)
        {
            Destroy(gameObject);
        }
    }
}
