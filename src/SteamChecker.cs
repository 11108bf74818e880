/*
 * Keeps Steam features enabled only on Windows and macOS standalone players. Elsewhere it
 * deactivates its own object, which SteamAchievements reads as the signal to skip Steam calls.
 */
using UnityEngine;

public class SteamChecker : MonoBehaviour
{
    private void Awake()
    {
        print("========================I RAN!!! ===========================");
        if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.OSXPlayer)
        {         
            gameObject.SetActive(false);
            return;
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            print("WindowsPlayer or Mac OSX");
            // The achievements object is checked before use, so a missing reference is skipped.
            if (Tracker.ST.steamAchievements && Tracker.ST.steamAchievements.gameObject)
            {
                Tracker.ST.steamAchievements.gameObject.SetActive(true);                   
            }
            print("Enabled Steam Achievements");
            return;
        }
    }
}
