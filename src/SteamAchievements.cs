/*
 * Wraps Steam user-stat calls. Achievement updates go through only when the checker object is
 * active, Steam is initialized and the database enables achievements, and each change is stored
 * right away.
 */
using UnityEngine;
using Steamworks;

public class SteamAchievements : MonoBehaviour {

    public void Awake()
    {        
        if(!Tracker.ST.steamChecker.gameObject.activeSelf)
        {
            return;
        }
        SteamUserStats.ResetAllStats(true);
        print("Awakaned Steam Achievement Script");
    }

    public void ResetAllStats()
    {
        print("RESETTING ALLLLL!");
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.StoreStats();
    }

    public void UpdateSteamAchievement(string achievementToUpdate)
    {
        if (!Tracker.ST.steamChecker.gameObject.activeSelf)
        {
            return;
        }
        // SetAchievement only changes the local stat state; StoreStats afterwards sends it to
        // Steam.
        if (!SteamManager.Initialized || !Tracker.ST.database.useAchievements)
        {
            return;
        }
        
        print("Updating Test Achievement");
        SteamUserStats.SetAchievement(achievementToUpdate);
        SteamUserStats.StoreStats();
    }
}
