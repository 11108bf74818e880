/*
 * Serializable record holding a kiosk's name, its skill's names, the assigned character and three
 * timing values; it has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

[System.Serializable]
public class KioskBase
{
    public string myKioskName;
    public string mySkillName;
    public string mySkillDisplayName;
    public string characterAssigned;
    public float lastRecordedGlobalTime;
    public float growthTimerRealtime;
    public float neededForAdvancement;
}
