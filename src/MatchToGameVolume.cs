/*
 * Keeps an AudioSource at its Awake-time volume times the master sound volume, scaling from the
 * stored start value each frame so the changes never compound.
 */
using UnityEngine;

public class MatchToGameVolume : MonoBehaviour
{
    public AudioSource thisSound;
    public float initialVolume;

    private void Awake()
    {
        if (!thisSound)
           {thisSound = GetComponent<AudioSource>();}

        if (thisSound)
            { initialVolume = thisSound.volume; }       
    }

    public void Update()
    {
        if (!thisSound)
        { return; }
        thisSound.volume = initialVolume * Tracker.ST.settingsController.masterSoundVolume;
    }
}
