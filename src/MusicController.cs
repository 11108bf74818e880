/*
 * Plays area music on two AudioSources and crossfades between them. Each call that changes tracks
 * flips targetSource to the idle source, gives that source a target volume and zeroes the other
 * one's target. Update then moves both volumes toward their targets times the master music volume.
 * Update also watches the day/night flag and, when it flips, asks ChooseDayOrNightTrack for the
 * matching clip. Fanfare, camping and transition calls reuse the same pair of sources, and the day
 * and night clips can be swapped for later choices. While the musicOverride game variable is set,
 * Start and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MusicController : MonoBehaviour
{
    public AudioSource dayMusicSource;
    public AudioSource nightMusicSource;
    public AudioSource swapMusicSource;
    public AudioSource source1;
    public AudioSource source2;
    /// <summary>
    /// The source being faded in; the other of source1 and source2 is the one fading out. It starts
    /// as source1.
    /// </summary>
    public AudioSource targetSource;
    public string playingClipName = "";
    public AudioClip dayMusicClip;
    public AudioClip nightMusicClip;
    /// <summary>
    /// Set in Awake from the inspector clips, so these stay available after SwapDayMusic or
    /// SwapNightMusic replace the working clips.
    /// </summary>
    public AudioClip dayMusicClipOriginal;
    public AudioClip nightMusicClipOriginal;
    public AudioClip transitionMusicClip;
    public AudioClip campingMusicClip;
    public AudioClip fanfareClip;
    public AudioClip swapClip;
    public AudioClip swapBackAfterTalk;

    public List<AudioClip> audioClips;
    public float startTime = 0;
    public bool dayTimeCue = true;
    public bool fadeOut = false;
    public bool currentDayPhase = true;
    public bool lastDayPhase = true;
    public bool nightTimeCue = false;
    public float fadeInTime = 0.1f;
    public float fadeOutTime = 0.2f;
    public float previousTransitionSpeed = 0f;
    /// <summary>
    /// Target volumes before the master music multiplier is applied; Update fades each source
    /// toward its value.
    /// </summary>
    public float source1TargetV = .3f;
    public float source2TargetV = .3f;

    public float dayMusicSourceTargetV = .3f;
    public float nightMusicSourceTargetV = .3f;
    public float swapMusicSourceTargetV = .3f;
    public float transitionMusicSourceTargetV = .3f;
    public float dayMusicSourceMaxV = 1f;
    public float nightMusicSourceMaxV = 1f;
    public float swapMusicSourceMaxV = 1f;
    /// <summary>
    /// Volume units per unscaled second used by Update. PlayFanfare and PlayTransitionMusic
    /// overwrite it, and it keeps that value afterward.
    /// </summary>
    public float fadeSpeed = 0.15f;
    public float transitionSpeed = 0.05f;
    private static bool musicConExists;
    public DayNightController dnController;
    public SceneController sceneController;
    private bool audioBlendInprogress = false;
    public bool swapMusic = false;
    /// <summary>
    /// Playback position used when a held source resumes in PlayTransitionMusic; it is reset to 0
    /// once used.
    /// </summary>
    public float campMusicTime = 0;
    public void Awake()
    {
        dayMusicClipOriginal = dayMusicClip;
        nightMusicClipOriginal = nightMusicClip;
        source1.reverbZoneMix = 0f;
        source2.reverbZoneMix = 0f;
            targetSource = source1;
            // Doubling here means the targeted volume is twice the inspector value, so 1 becomes
            // 2.
            dayMusicSourceMaxV *= 2;
            nightMusicSourceMaxV *= 2;
            swapMusicSourceMaxV *= 2;
        
    }
    public void Start()
    {
        dnController = Tracker.ST.dayNightController;
        sceneController = SceneController.sceneController;

        if(Tracker.ST.gameVariables.musicOverride)
        {
            return;
        }
        // Both sources start silent with zero targets. Source1 then gets the day or night maximum
        // and plays the clip it already holds, fading in through Update.
        source1.time = startTime;
        source2.time = startTime;
        source1.volume = 0;
        source2.volume = 0;
        source2TargetV = 0;
        source1TargetV = 0;
        if (dnController.dayTime||nightMusicSource.clip==null)
        {
            source1TargetV = dayMusicSourceMaxV;
            source1.Play();
            playingClipName = source1.clip.name;
        }
        else if (dnController.nightTime && nightMusicSource.clip != null)
        {
            source1TargetV = nightMusicSourceMaxV;
            source1.Play();
            playingClipName = source1.clip.name;
        }
        currentDayPhase = dnController.dayTime;
        // Setting the last phase opposite to the current one makes the first Update see a phase
        // change, so ChooseDayOrNightTrack(false) runs on the first frame when a night clip exists
        // and camping is off.
        lastDayPhase = !currentDayPhase;


        // Combat scenes resume source1 at the position stored on SoundController; setting time
        // after Play moves playback that has already started.
        if (sceneController.sceneName.Contains ("combat"))
        {
            fadeInTime = 0.075f;
            source1.time = Tracker.ST.soundController.selectedCombatTime;
        }
    }
    void Update()
    {
        if (Tracker.ST.gameVariables.musicOverride)
        {
            return;
        }
        // Example: a target of 2 with master volume 0.5 gives 1.0, and at fadeSpeed 0.15 a fade
        // from 0 takes about 6.7 seconds. Unscaled time keeps fades running while Time.timeScale
        // is 0.
        if (source1.volume != source1TargetV*Tracker.ST.settingsController.masterMusicVolume)
        {
            source1.volume = Mathf.MoveTowards(source1.volume, source1TargetV * Tracker.ST.settingsController.masterMusicVolume, fadeSpeed * Time.unscaledDeltaTime);
        }
        if (source2.volume != source2TargetV * Tracker.ST.settingsController.masterMusicVolume)
        {
            source2.volume = Mathf.MoveTowards(source2.volume, source2TargetV * Tracker.ST.settingsController.masterMusicVolume, fadeSpeed * Time.unscaledDeltaTime);
        }
        currentDayPhase = dnController.dayTime;
        if (lastDayPhase != currentDayPhase && nightMusicClip != null)
        {
            print("The day status changed!!!!!!!!!!!!!!!!");
            ChooseDayOrNightTrack(false);
        }
        // Stopping at zero is why new tracks start at 0.01 and why held tracks keep a target of
        // 0.001: a source that reaches 0 is stopped.
        if (source1.volume <= 0)
        {
            source1.Stop();    
        }
        if (source2.volume <= 0)
        {
            source2.Stop();
        }
        lastDayPhase = currentDayPhase;
    }
    /// <summary>
    /// Crossfades to the day clip, or to the night clip when it is night and one is set. With
    /// mustDo false, as from Update, the call is skipped while camping, so camp music is not
    /// replaced. If the chosen clip has the same name as the one playing and the outgoing source is
    /// still playing, the flip is undone and that source keeps playing instead of restarting.
    /// </summary>
    public void ChooseDayOrNightTrack(bool mustDo = true)
    {
        if (Tracker.ST.toggleLight.camping)
        {
            if (!mustDo)
            {
                return;
            }
        }
        // startingSource is the source being faded out; targetSource becomes the other one, and
        // its target volume is set below.
        AudioSource startingSource;
        if (targetSource == source1)
        {
            startingSource = source1;
            print("Starting Source is source1");
            print("Target Voilume for SOurce 1: " + source1TargetV);
            source1TargetV = 0;
            targetSource = source2;
        }
        else
        {
            startingSource = source2;
            print("Starting Source is source2");
            print("Target Voilume for SOurce 2: " + source2TargetV);
            source2TargetV = 0;
            targetSource = source1;
        }
            // The incoming source starts at 0.01 rather than 0, so Update does not stop it before
            // it fades in.
            targetSource.volume = 0.01f;
            targetSource.time = startTime;
        // Day music also serves at night when no night clip is set. If the controller reports
        // neither day nor night, no branch runs: the outgoing source fades out and nothing new
        // starts.
        if (Tracker.ST.dayNightController.dayTime ||nightMusicClip==null)
        {
            targetSource.time = startTime;
            if (targetSource == source1)
            {
                source1TargetV = dayMusicSourceMaxV;
               
            }       
            else
            {
                source2TargetV = dayMusicSourceMaxV;
               
            }
            targetSource.clip = dayMusicClip;
            // Example: source1 plays day clip X and the phase is unchanged. targetSource flips to
            // source2 holding X, the names match and source1 is playing, so targetSource returns
            // to source1 with its day target restored. Source2 fades from 0.01 to 0 and is
            // stopped.
            if (targetSource.clip != null && playingClipName == targetSource.clip.name)
            {
                if(startingSource.isPlaying)
                {
                targetSource = startingSource;
                if (targetSource == source1)
                {
                    source1TargetV = dayMusicSourceMaxV;
                    source2TargetV = 0f;
                    print("TV: " + source1TargetV);
                }
                else
                {
                    source1TargetV = 0f;
                    source2TargetV = dayMusicSourceMaxV;
                    print("TV: " + source2TargetV);
                }
                    print("Current Volume" + targetSource.volume);
                // A source that faded to 0 was stopped by Update, so it is restarted from 0.01.
                if (targetSource.volume == 0)
                    {
                   
                    targetSource.volume = 0.01f;
                        targetSource.Play();
                    }

                print("Target source is already playing: Day");
                return;
                }
            }
            print("Start as day");
            targetSource.Play();
            if (targetSource.clip != null)
            {
                playingClipName = targetSource.clip.name;
            }
        }
        else if (Tracker.ST.dayNightController.nightTime && nightMusicClip != null)
        {
            // Mirrors the day branch, using the night clip and the night maximum.
            targetSource.time = startTime;
            if (targetSource == source1)
            {
                source1TargetV = nightMusicSourceMaxV;
            }
            else
            {
                source2TargetV = nightMusicSourceMaxV;
            }
            targetSource.clip = nightMusicClip;
            if (targetSource.clip != null && playingClipName == targetSource.clip.name)
            {
                if (startingSource.isPlaying)
                {
                    targetSource = startingSource;
                    if (targetSource == source1)
                    {
                        source1TargetV = nightMusicSourceMaxV;
                        source2TargetV = 0f;
                        print("TV: "+source1TargetV);
                    }
                    else
                    {
                        source1TargetV = 0f;
                        source2TargetV = nightMusicSourceMaxV;
                        print("TV: "+source2TargetV);
                    }
                    print("Current Volume" + targetSource.volume);
                    if (targetSource.volume == 0)
                    {
                        targetSource.volume = 0.01f;
                        targetSource.Play();
                    }
                    print("Target source is already playing: Night");
                    return;
                }
           }
            print("Start as night");
            targetSource.Play();
            if (targetSource.clip != null)
            {
                playingClipName = targetSource.clip.name;
            }
        }
    }
    /// <summary>
    /// Replaces the music on the current target source with the fanfare, played once from the
    /// start. The other source is stopped at once rather than faded. A fadeSpeed of 1 brings the
    /// fanfare up quickly, and fadeSpeed stays 1 until another call changes it.
    /// </summary>
    public void PlayFanfare()
    {
        targetSource.Stop();
        fadeSpeed = 1f;
        targetSource.clip = fanfareClip;
        targetSource.volume = 0.01f;
        if (source2 == targetSource)
        {
            source2TargetV = swapMusicSourceMaxV;
            source1.Stop();

        }
        if (source1 == targetSource)
        {
            source1TargetV = swapMusicSourceMaxV;
            source2.Stop();
        }
            targetSource.time = 0f;
        fadeInTime = 3f;
        fadeOutTime = 3f;
        targetSource.Play();
        playingClipName = targetSource.clip.name;
        targetSource.loop = false;
    }


    /// <summary>
    /// Crossfades from the current source to the other, which plays the camping clip toward the
    /// swap maximum. Unlike ChooseDayOrNightTrack, it does not check whether that clip is already
    /// playing.
    /// </summary>
    public void PlayCampingMusic()
    {
        if (targetSource == source1)
        {
            source1TargetV = 0f;
            source2TargetV = swapMusicSourceMaxV;
            targetSource = source2;
        }
        else
        {
            source2TargetV = 0f;
            source1TargetV = swapMusicSourceMaxV;
            targetSource = source1;
        }
        targetSource.clip = campingMusicClip;
        targetSource.volume = 0.01f;
        targetSource.Play();
        playingClipName = targetSource.clip.name;
    }
    /// <summary>
    /// Crossfades to thisMusic, with the transitionSpeed parameter, not the field of that name,
    /// setting fadeSpeed. With keepOriginalAboveZero, the outgoing source targets 0.001 instead of
    /// 0, so it settles just above silence and Update never stops it. A later call that flips back
    /// to it finds that exact volume and resumes at campMusicTime.
    /// </summary>
    public void PlayTransitionMusic(AudioClip thisMusic, float transitionSpeed, bool keepOriginalAboveZero = false)
    {

        print("Playing Transition Music");
            fadeSpeed = transitionSpeed;
        if (targetSource == source1)
        {
            if (keepOriginalAboveZero)
            {
                source1TargetV = 0.001f;
             }
            else
            {
                source1TargetV = 0f;
            }
            
            // Example: source1 plays camp music and the call passes true. Source1 heads to 0.001,
            // and source2 heads to transitionMusicSourceTargetV with thisMusic. The next call
            // flips back to source1 and, once its volume sits at 0.001 times master, takes the
            // held branch.
            source2TargetV = transitionMusicSourceTargetV;
            targetSource = source2;
        }
        else
        {
            if (keepOriginalAboveZero)
            {
                source2TargetV = 0.001f;
            }
            else
            {
                source2TargetV = 0f;
            }
            
            source1TargetV = transitionMusicSourceTargetV;
            targetSource = source1;
        }
        targetSource.clip = thisMusic;
        // A volume of exactly 0.001 times the master volume marks a source held by an earlier
        // call; it resumes at campMusicTime instead of restarting.
        if (targetSource.volume != 0.001f * Tracker.ST.settingsController.masterMusicVolume)
        {
            print("This clip was not on hold");
            targetSource.volume = 0.01f;
            targetSource.Play();
           
        }
        else
        {
            targetSource.volume = 0.01f;
            targetSource.Play();
            // Time is set after Play so the restarted clip jumps to the saved position.
            // campMusicTime is then cleared so a later resume does not reuse it.
            targetSource.time = campMusicTime;
            campMusicTime = 0;
            print("This clip was on hold");
        }
        if (targetSource.clip)
        {
            playingClipName = targetSource.clip.name;
        }
    }
    /// <summary>
    /// Only stores the clip; it is heard at the next ChooseDayOrNightTrack call, such as the one
    /// Update makes on a day/night change.
    /// </summary>
    public void SwapDayMusic(AudioClip newClip)
    {
        print("swappingDay");
        dayMusicClip = newClip;
    }
    /// <summary>
    /// Setting null makes later choices fall back to the day clip and stops Update reacting to
    /// phase changes.
    /// </summary>
    public void SwapNightMusic(AudioClip newClip)
    {
        print("swappingNight");
        nightMusicClip = newClip;
    }

}
