/*
 * Counts destroyTime down each frame; once it reaches zero or below, removes this object from the
 * scene's two entity lookup lists by name, then destroys it.
 */
using UnityEngine;

public class DestroyOnTimer : MonoBehaviour
{

    public Database database;
    public float destroyTime;
    SceneBase thisScene;

    private void Awake()
    {
        database = Tracker.ST.database; //component refs
        thisScene = SceneController.sceneController.thisScene;
    }
	

    // Update is called once per frame
    void Update()
    {
        destroyTime -= Time.deltaTime;
        if (destroyTime <= 0)
        {
            database._enemyToRemove = name;
            // Both lookups share indexes, so one index removes the entity and its name; a name
            // missing from the list gives -1.
            int removeIndex = thisScene._lookup_entityNames.IndexOf(database._enemyToRemove); //pull it out of lookups
            thisScene._lookup_entities.RemoveAt(removeIndex);
            thisScene._lookup_entityNames.RemoveAt(removeIndex);
            database._enemyToRemove = null; ;
            Destroy(gameObject);
        }
    }
}
