/*
 * Pauses or keeps game audio running when the app loses focus or is paused, following the
 * TabbedAudio preference on non-Android builds, and closes the outer radial controller on focus
 * loss.
 */
using UnityEngine;

public class AppFocus : MonoBehaviour
{
    bool isPaused;

	void OnApplicationFocus(bool hasFocus)
	{
		isPaused = !hasFocus;

		if (hasFocus)
		{
            AudioListener.pause = false;
		}
		else
		{
            // On Android this audio choice is skipped, so losing focus leaves audio as it was.
            if (!Tracker.ST.database.onAndroid)
            {
                if (PlayerPrefs.GetInt("TabbedAudio") == 1) { AudioListener.pause = false; }
                else { AudioListener.pause = true; }
            }
            if (Tracker.ST.radialControllerOutside.gameObject.activeSelf) {
                Tracker.ST.uiJoystickController.ActivateRadialOutside(false);
            }
        }
	}

	void OnApplicationPause(bool pauseStatus)
	{
        if (!Tracker.ST.database.onAndroid)
        {
            isPaused = pauseStatus;
            if (PlayerPrefs.GetInt("TabbedAudio") == 1) { AudioListener.pause = false; }
            else { AudioListener.pause = true; }
        }
	}
}
