/*
 * Registers with the combat cycler on Awake. Each CycleDown call lowers objectTimer by one over
 * the number of living entities. For example, with 4 alive and a timer of 2, it expires after 8
 * calls. On expiry, it leaves the cycler's list, turns on fading and disables both colliders, but
 * the object is not destroyed here.
 */
using UnityEngine;

public class ObjectTimer : MonoBehaviour
{
    public float objectTimer;
    public GameObject thisObject;
    public FadeToNothing fadeToNothing;
    public PolygonCollider2D polygonCollider2D;
    public BoxCollider2D boxCollider2D;

    public void Awake()
    {
        SceneController.sceneController.combatCycler.objectTimers.Add(this);
    }
    public void CycleDown()
    {
        print("+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");

        float totalAliveCount = SceneController.sceneController.combatCycler.allLivingEntitiesList.Count;

        objectTimer -= 1f / totalAliveCount;
        if (objectTimer <= 0)
        {
            // Removing itself from the list stops further CycleDown calls through that list.
            SceneController.sceneController.combatCycler.objectTimers.Remove(this);
            if (fadeToNothing != null)
            {
                fadeToNothing.enabled = true;
            }
            if (polygonCollider2D != null)
            {
                polygonCollider2D.enabled = false;
            }
            if (boxCollider2D != null)
            {
                boxCollider2D.enabled = false;
            }
        }
    }
}
