/*
 * Spawns cave droplet prefabs at random frames while unpaused, parenting each under dropContainer.
 */
using UnityEngine;

public class DropletController : MonoBehaviour
{
    private int waitCounter;
    public int waitRange;
    public Transform dropContainer;

    void Update()
    {
        if (Time.timeScale == 0)
        {
            return;
        }
        // Chance 1/(waitRange+1) per frame: waitRange 99 gives 1%.
        waitCounter = Random.Range(0, waitRange + 1);

        if (waitCounter == waitRange)
        {
            SpawnDroplet();
        }
    }

    void SpawnDroplet()
    {
        GameObject newDrop = Instantiate(Resources.Load("Prefabs/cave_droplet")) as GameObject;

        newDrop.transform.SetParent(dropContainer);
    }
}
