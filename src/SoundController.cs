/*
 * Holds the game's sound effect clip lists and one shared sfxPlayer, and keeps a single instance
 * alive across scene loads. It also stores the combat music position that MusicController reads in
 * combat scenes. Two coroutines are offered: one moves an AudioSource's volume toward a target and
 * can then disable or destroy it, and the other plays a clip on the shared player after a delay.
 * Callers run both through StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour
{
    //Our AudioSource
    public AudioSource sfxPlayer;
    //List of our levels sound bank
    public List<AudioClip> soundFXBank = new List<AudioClip>();


    [Header("COMBAT MUSIC")]
    public List<AudioClip> combatMusic = new List<AudioClip>();
    [Header("Playable Character MUSIC")]
    public List<AudioClip> heroMusic = new List<AudioClip>();
    [Header("MENU SOUNDS")]
    public List<AudioClip> menuSounds = new List<AudioClip>();
    [Header("FOOD SOUNDS")]
    public List<AudioClip> foodSounds = new List<AudioClip>();
    [Header("PAPER SOUNDS")]
    public List<AudioClip> paperSounds = new List<AudioClip>();
    [Header("SPELL SOUNDS")]
    public List<AudioClip> spellSounds = new List<AudioClip>();
    [Header("CURSE SOUNDS")]
    public List<AudioClip> curseSounds = new List<AudioClip>();
    [Header("EFFECT MUSIC SOUNDS")]
    public List<AudioClip> musicSounds = new List<AudioClip>();
    [Header("ABILITY SOUNDS")]
    public List<AudioClip> abilitySounds = new List<AudioClip>();

    [Header("ELEMENTAL SOUNDS")]
    public List<AudioClip> elementalEffect = new List<AudioClip>();
    public List<AudioClip> elementalHits1 = new List<AudioClip>();

    [Header("TREASURE SOUNDS")]
    public List<AudioClip> treasureSounds = new List<AudioClip>();
    [Header("MATERIAL BREAK SOUNDS")]
    public List<AudioClip> breakSounds = new List<AudioClip>();
    [Header("MATERIAL HIT SOUNDS")]
    public List<AudioClip> hitSounds = new List<AudioClip>();

    [Header("HITS")]
    public List<AudioClip> slashFleshHitSound;
    public List<AudioClip> pierceFleshHitSound;
    public List<AudioClip> bluntFleshHitSound;
    public List<AudioClip> acidHitSound;
    public List<AudioClip> fireHitSound;
    public List<AudioClip> iceHitSound;
    public List<AudioClip> genericFleshHitSound;
    public List<AudioClip> genericBigFleshHitSound;
    public List<AudioClip> arrowSounds;

    [Header("MISSES")]
    public List<AudioClip> missSounds;

    [Header("CAMP SOUNDS")]
    public List<AudioClip> campSounds = new List<AudioClip>();

    [Header("BATTLE ALERTS")]
    public List<AudioClip> battleAlerts = new List<AudioClip>();

    [Header("DIALOGUE SOUNDS")]
    public List<AudioClip> dialogueSounds = new List<AudioClip>();

    [Header("ALERT SOUNDS")]
    public List<AudioClip> alertSounds = new List<AudioClip>();

    /// <summary>
    /// Playback position for combat music; MusicController.Start applies it to source1 in scenes
    /// whose name contains combat.
    /// </summary>
    public float selectedCombatTime = 0;

    public List<float> combatMusicTime;
    public AudioClip selectedCombatMusic;
    [Header("FOOTSTEPS")]
    public List<AudioClip> diggingDirt = new List<AudioClip>();
    public List<AudioClip> footstepsDirt = new List<AudioClip>();
    public List<AudioClip> footstepsGrass = new List<AudioClip>();
    public List<AudioClip> footstepsGrit = new List<AudioClip>();
    public List<AudioClip> footstepsWood = new List<AudioClip>();
    public List<AudioClip> footstepsStone = new List<AudioClip>();
    public List<AudioClip> footstepsCarpet = new List<AudioClip>();
    public List<AudioClip> footstepsWater = new List<AudioClip>();

    [Header("WING FLAPS")]
    public List<AudioClip> wingFlaps = new List<AudioClip>();

    [Header("STASH SOUNDS")]
    public List<AudioClip> chestOpen = new List<AudioClip>();
    public List<AudioClip> chestClose = new List<AudioClip>();

    [Header("EXIT SOUNDS")]
    public List<AudioClip> exitSounds = new List<AudioClip>();
    /// <summary>
    /// Shared by every FadeOutSound run: breakFade snaps a fade to its target, and newFadeTriggered
    /// ends the loop of each fade that checks it.
    /// </summary>
    public bool breakFade = false;
    public bool newFadeTriggered = false;
    private static bool sfxControllerExists;

    void Awake()
    {

        // The static flag makes the first instance persist across scene loads; any later instance,
        // such as the copy in a newly loaded scene, destroys its own object.
        if (!sfxControllerExists)
        {
            sfxControllerExists = true;
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    /// <summary>
    /// Moves the volume toward fadeTarget in either direction, despite the name, by speed times the
    /// frame's unscaled delta per pass, with at least 0.01 real seconds between passes. Example: at
    /// fewer than 100 frames per second, speed 2 from volume 1 to 0 takes about half a second.
    /// disableSource and destroySource act only if the target was reached, so a fade cut short by
    /// newFadeTriggered leaves the source as it is.
    /// </summary>
    public IEnumerator FadeOutSound(AudioSource audioSource, float fadeTarget, float speed, bool disableSource, bool destroySource = false)
    {

        yield return new WaitForSeconds(.02f);
        // Both flags are cleared after the wait, so a value set before this fade began does not
        // stop it.
        breakFade = false;
        newFadeTriggered = false;
        while (audioSource != null && newFadeTriggered == false && (audioSource.volume != fadeTarget))
        {
            audioSource.volume = Mathf.MoveTowards(audioSource.volume, fadeTarget, speed * Time.unscaledDeltaTime);
            if (breakFade)
            {
                breakFade = false;
                audioSource.volume = fadeTarget;
                // breakFade sets the volume to the target, so the while condition ends the loop on
                // its next check.
                yield return null;
            }
            yield return new WaitForSecondsRealtime(.01f);
        }

        // A source destroyed mid-fade compares equal to null in Unity, which ends the loop and
        // skips the disable and destroy steps.
        if (audioSource == null)
        {
            yield break;
        }
        if (disableSource && (audioSource.volume == fadeTarget))
        {
            audioSource.enabled = false;
        }
        if (destroySource && (audioSource.volume == fadeTarget))
        {
            Destroy(audioSource.gameObject);
        }
    }
    /// <summary>
    /// Waits delayTime in scaled seconds, so a timeScale of 0 holds the sound. volumeMod goes to
    /// PlayOneShot unchanged, without the master sound volume used elsewhere, and the clip plays on
    /// the persisting instance's sfxPlayer reached through Tracker.
    /// </summary>
    public IEnumerator PlayDelayedOneShot(AudioClip thisClip, float volumeMod, float delayTime)
    {
        print("Prepping Delayed SOund");
        yield return new WaitForSeconds(delayTime);
        print("Playing   Delayed SOund");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(thisClip, volumeMod);


    }
}
