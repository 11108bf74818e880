/*
 * Sets an AudioSource's volume each frame from its starting volume, the master sound volume,
 * volumeMult and a day/night factor computed from the sun rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeController : MonoBehaviour
{
    public AudioSource myAudioSource;
    public float myVolume = 0;

    public int timeOfDayFader = 2;
    public bool dayClip = false;
    public bool nightClip = false;
    public float volumeMult = 1f;
    public float minClamp = 0f;
    public float dayMod = 0;
    public void Start()
    {
        myVolume = myAudioSource.volume;
        if (dayClip && nightClip == false)
        {
            timeOfDayFader = 1;
        }
        if (nightClip && dayClip == false)
        {
            timeOfDayFader = 0;
        }
    }

    void Update()
    {
        // Day-only clips use 1 and night-only clips use 0, so with a sunRotation of 0.3 the factor
        // is 0.7 and 0.3. Factors under minClamp become 0.
        dayMod = Mathf.Clamp(Mathf.Abs(timeOfDayFader - Tracker.ST.dayNightController.sunRotation), 0, 1);
        if (dayMod < minClamp)
        {
            dayMod = 0;
        }
        myAudioSource.volume = myVolume * Tracker.ST.settingsController.masterSoundVolume * dayMod * volumeMult;
    }
}
