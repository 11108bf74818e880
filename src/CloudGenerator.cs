/*
 * Spawns cloud prefabs at random heights, moves them by moveVector each frame and destroys them
 * once they reach killOnX. Start seeds preSpawnNum clouds scattered between spawnX and killOnX.
 * After that, Update spawns one more cloud at spawnX each time a random interval between
 * minSecondsToSpawn and maxSecondsToSpawn has passed. Each new cloud's BoxCollider2D bounds are
 * tested against the boxes already kept, and an overlapping cloud is destroyed at once without its
 * box being recorded.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudGenerator : MonoBehaviour
{
    public List<GameObject> cloudObjects;
    public float cloudSpeed = 1f;

    public float minSecondsToSpawn;
    public float maxSecondsToSpawn;
    public float spawnTimer;
    public float nextSpawnTime;
    public float preSpawnNum = 10f;

    public float spawnX;
    public float killOnX;
    public float spawnYMin;
    public float spawnYMax;

    /// <summary>
    /// Update removes entries from myClouds and myCloudsBoxes at the same index, so that code
    /// treats the two as parallel lists.
    /// </summary>
    public List<GameObject> myClouds = new List<GameObject>();
    public List<BoxCollider2D> myCloudsBoxes = new List<BoxCollider2D>();
    public Vector3 spawnLoc;
    public Vector3 previousSpawnLoc;
    public Vector3 moveVector;

    void Start()
    {
        previousSpawnLoc = Vector3.zero;
        // The first interval is drawn here so that Update has a threshold before its first frame.
        nextSpawnTime = (Random.Range(minSecondsToSpawn, maxSecondsToSpawn));

        for (int i = 0; i < preSpawnNum; i++)
        {
            spawnLoc = new Vector3(Random.Range(spawnX, killOnX), Random.Range(spawnYMin, spawnYMax), 0f);
            // Random.Range with int arguments excludes the maximum, so any index from 0 to
            // cloudObjects.Count - 1 can be picked.
            myClouds.Add(Instantiate(cloudObjects[Random.Range(0, cloudObjects.Count)], spawnLoc, Quaternion.identity));

            //AVOID INTERSECTING CLOUDS
            BoxCollider2D tempCloud = myClouds[myClouds.Count - 1].GetComponent<BoxCollider2D>();

            bool noCollision = true;

            for (int i2 = 0; i2 < myCloudsBoxes.Count; i2++)
            {
                if (tempCloud != null)
                {
                    if (tempCloud.bounds.Intersects(myCloudsBoxes[i2].bounds))
                    {
                        myClouds.Remove(tempCloud.gameObject);
                        Destroy(tempCloud.gameObject);
                        noCollision = false;
                        continue;
                    }
                }
            }
            if (noCollision)
            {
                myCloudsBoxes.Add(tempCloud);
            }
        }
    }

    void Update()
    {
        spawnTimer += Time.deltaTime;
        if (spawnTimer >= nextSpawnTime)
        {
            // Resetting to 0 instead of subtracting the interval drops any overshoot, so each new
            // interval starts from the frame on which the spawn fired.
            spawnTimer = 0;
            nextSpawnTime = (Random.Range(minSecondsToSpawn, maxSecondsToSpawn));

            spawnLoc = new Vector3(spawnX, Random.Range(spawnYMin, spawnYMax), 0f);
            myClouds.Add(Instantiate(cloudObjects[Random.Range(0, cloudObjects.Count)], spawnLoc, Quaternion.identity));

            //AVOID INTERSECTING CLOUDS
            BoxCollider2D tempCloud = myClouds[myClouds.Count - 1].GetComponent<BoxCollider2D>();

            bool noCollision = true;

            for (int i = 0; i < myCloudsBoxes.Count; i++)
            {
                if (tempCloud != null)
                {
                    if (tempCloud.bounds.Intersects(myCloudsBoxes[i].bounds))
                    {
                        myClouds.Remove(tempCloud.gameObject);
                        Destroy(tempCloud.gameObject);
                        noCollision = false;
                        continue;
                    }
                }
            }
            if (noCollision)
            {
                myCloudsBoxes.Add(tempCloud);
            }
        }

        for (int i = 0; i < myClouds.Count; i++)
        {
            // Movement is scaled by deltaTime, so cloudSpeed is measured in multiples of
            // moveVector per second.
            myClouds[i].transform.position += moveVector * (cloudSpeed * Time.deltaTime);
        }

        // Iterates backward so that RemoveAt does not shift entries that have not been checked
        // yet.
        for (int i = myClouds.Count - 1; i > -1; i--)
        {
            if (myClouds[i].transform.position.x >= killOnX)
            {
                Destroy(myClouds[i]);
                myClouds.RemoveAt(i);
                myCloudsBoxes.RemoveAt(i);
            }
        }
    }
}
