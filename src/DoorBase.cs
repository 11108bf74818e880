/*
 * Serializable save record of one door's state, matched to its scene object by doorName and kept
 * in the scene's door list by DoorController.
 */
using UnityEngine;

[System.Serializable]
public class DoorBase
{
    public string doorName;
    public bool open;
    public bool locked;
    public bool closesItself;
    public bool discovered;
    public bool hidden;
    public bool destroyed;
    public bool destroyOnOpen;
    public bool secret;
    public bool attempted;
    public string keyName;
    /// <summary>
    /// Truncated toward zero from the door's world position whenever the door loads.
    /// </summary>
    public int positionX;
    public int positionY;
    public bool pickAxeDestructible;
    public bool requiresPickAxe;
    public float unlockCounter;
    public float unlockTimeLog;
    public bool showOnMap = true;
}
