/*
 * Debug actions: TeleporToTown moves the party to fixed coordinates in a fixed indoor town scene,
 * and KillAllEnemies calls the combat cycler's KillAll, but only during combat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class CheatController : MonoBehaviour
{
    void Start()
    {

    }

    public void TeleporToTown()
    {
        SceneController.sceneController.loadNewArea.TeleporTo(-25, 0, "town_Emerisk_indoors");
    }

    public void KillAllEnemies()
    {
        if (SceneController.sceneController.inCombat)
        {
            Tracker.ST.uiController.combatCycler.KillAll();
        }
    }
}
