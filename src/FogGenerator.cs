/*
 * Places fogDensity randomly chosen fog bank prefabs. Each one gets a FogController with a shared
 * random drift direction, its own speed and the camera transform. The generator then deactivates
 * itself, so it runs only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class FogGenerator : MonoBehaviour
{
    public List<GameObject> avalableBanks;
    public List<GameObject> fogBanks;
    public Vector2 fogPlacement;
    public int fogDensity;
    public Vector3 fogDirection;
    public float fogMasterSpeed;

    // Start is called before the first frame update
    void Start()
    {
        Transform cameraLoc = Tracker.ST.camera.transform;

        // The x drift falls between -0.25 and 0.25 and the y drift between 0 and 0.05, so banks
        // never drift downward.
        fogDirection = new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0f, 0.05f), 0f);

        for (int i = 0; i < fogDensity; i++)
        {
            // Integer Random.Range excludes the maximum, giving whole-number positions from -15 to
            // 14 in x and from -7 to 6 in y.
            fogPlacement = new Vector2(Random.Range(-15, 15), Random.Range(-7, 7));
            GameObject fogChild = Instantiate(avalableBanks[Random.Range(0, avalableBanks.Count)], fogPlacement, Quaternion.identity);
            fogBanks.Add(fogChild);
            fogChild.GetComponent<FogController>().fogSpeed = Random.Range(0.01f, fogMasterSpeed + 0.2f);
            fogChild.GetComponent<FogController>().fogDirection = fogDirection;
            fogChild.GetComponent<FogController>().cameraLoc = cameraLoc;
            fogChild.SetActive(true);
        }

        gameObject.SetActive(false);
    }
}
