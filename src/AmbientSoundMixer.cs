/*
 * Plays ambient clips picked at random on a timer that counts down in unscaled time, so it keeps
 * running while Time.timeScale is 0. Each pick moves the clip from clipsToPlay to playedClips, so
 * no clip repeats until every clip has played; then the pool refills. Volume is soundVolume times
 * the master volume times a day/night factor, and a factor of 0 stops the source instead of
 * playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmbientSoundMixer : MonoBehaviour
{
    public float soundVolume = 1.0f;
    public List<AudioClip> clipsToPlay;
    public AudioClip currentClip;
    public AudioSource myAudioSource;
    public float playInterval;
    public bool randomInterval;
    public float nextPlayTimer;
    public List<AudioClip> playedClips = new List<AudioClip>();

    /// <summary>
    /// Compared with the sun rotation in Update; Start sets it to 1 for day-only clips and 0 for
    /// night-only clips, otherwise it stays 2.
    /// </summary>
    public int timeOfDayFader = 2;
    public bool dayClip;
    public bool nightClip;
    public float minClamp;
    public float dayMod;

   

    void Start()
    {
        if(dayClip && !nightClip)
        {
            timeOfDayFader = 1;
        }
        if (nightClip && !dayClip)
        {
            timeOfDayFader = 0;
        }
    }

    void Update()
    {
        nextPlayTimer -= 1 * Time.unscaledDeltaTime;
        if (nextPlayTimer <= 0)
        {
            nextPlayTimer = playInterval;
            if (randomInterval) { nextPlayTimer = UnityEngine.Random.Range(0f, playInterval); }
            // The int overload of Random.Range excludes its max, so any index is possible;
            // clipsToPlay must hold at least one clip.
            currentClip = clipsToPlay[UnityEngine.Random.Range(0, clipsToPlay.Count)];
            // Example: fader 1 with sunRotation 0.3 gives 0.7; fader 0 with the same rotation
            // gives 0.3.
            dayMod = Mathf.Clamp(Mathf.Abs(timeOfDayFader - Tracker.ST.dayNightController.sunRotation), 0f, 1f);
            if (dayMod < minClamp) { dayMod = 0; }
            if(dayMod == 0) { myAudioSource.Stop(); } else { myAudioSource.PlayOneShot(currentClip, soundVolume * Tracker.ST.settingsController.masterSoundVolume * dayMod); }
            
            playedClips.Add(currentClip);
            // Removes the first matching entry, so duplicate clips in the list are drawn
            // separately.
            clipsToPlay.Remove(currentClip);
            if (clipsToPlay.Count == 0)
            {
                for (int i = 0; i < playedClips.Count; i++)
                {
                    clipsToPlay.Add(playedClips[i]);
                }
                playedClips.Clear();
            }
        }

    }
}
