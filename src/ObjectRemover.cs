/*
 * Runs on a click of the object's collider through OnMouseDown; inspector flags choose whether it
 * removes every entity in the current scene, deactivates the listed objects, or hides the
 * tracker's bugCatcher object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectRemover : MonoBehaviour
{

    public bool killAll;

    public bool removeTracker;
    public bool removeObjects;
    public List<GameObject> gosToRemove;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnMouseDown()
    {
        if (killAll)
        {
            print ("Killing All Entity");
            // Marks each lookup entity removed after combat, counting by _lookup_entityNames, so
            // that list must not be longer than _lookup_entities; then every live entity object is
            // destroyed.
            for (int i = SceneController.sceneController.thisScene._lookup_entityNames.Count - 1; i > -1; i--)
            {
                SceneController.sceneController.thisScene._lookup_entities[i].removedAfterCombat = true;
            }

            for (int i = SceneController.sceneController.allEntities.Count - 1; i > -1; i --)
            {
                Destroy(SceneController.sceneController.allEntities[i].gameObject);
            }
        }

        if (removeObjects)
        {
            for (int i = 0; i < gosToRemove.Count; i ++)
            {
                gosToRemove[i].SetActive(false);
            }
        }

        if (removeTracker)
        {
            Tracker.ST.bugCatcher.SetActive(false);
        }
    }
}
