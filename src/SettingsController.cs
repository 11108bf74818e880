/*
 * Keeps the options menu and PlayerPrefs in step. SetSliders writes a default for every missing
 * key, loads the stored values into the sliders and checkmark images, and applies volume and DPI
 * to the running game. Each Set handler snaps its slider to a step, writes its key, redraws its
 * label and applies the effect, and the WButtons wrappers and Update turn gamepad input into steps
 * that call those same handlers. Toggle methods flip a stored flag and its checkmark, and their
 * Set counterparts redraw from the stored value. Window changes happen in two phases: choices are
 * staged first, and ApplyWindowMode commits them and resizes the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;
using UnityEngine.EventSystems;


/// <summary>
/// The public float and bool fields hold copies of values that the handlers below write to
/// PlayerPrefs. Tracker.ST supplies the shared input, UI, camera and database objects used
/// throughout.
/// </summary>
public class SettingsController : MonoBehaviour
{
    /// <summary>
    /// The menu handlers and the gamepad code both read and write these sliders. A Unity Slider
    /// clamps its value to its own min and max, so each handler's rounding works on a value that is
    /// already in range.
    /// </summary>
    public Slider masterVSlider;
    public Slider sfxSlider;
    public Slider musicSlider;
    public Slider dpiSlider;
    public Slider framerateSlider;
    public Slider zoomSlider;
    public Slider combatSpeedSlider;
    public Slider combatEntrySpeedSlider;
    public Slider windowSlider;
    public Slider directDifficultySlider;
    public Slider tiredSlider;

    /// <summary>
    /// masterVolume, masterMusicVolume and masterSoundVolume are copies of the three volume
    /// sliders. masterWindowSize is the multiplier ApplyWindowMode uses for the window resolution.
    /// </summary>
    [Header("MUSIC/SOUND")]
    public float masterVolume = 1.0f;
    public float masterMusicVolume = 1.0f;
    public float masterSoundVolume = 1.0f;
    public float masterWindowSize = 1.0f;
    /// <summary>
    /// zoomValue is the slider step from 1 to 4. trueZoomValue is the camera factor SetZoom derives
    /// from it, from 1 at step 1 down to 0.625 at step 4.
    /// </summary>
    public float zoomValue = 1.0f;
    public float trueZoomValue = 1.0f;

    /// <summary>
    /// Labels for the sliders above. Each handler rewrites its label after it snaps the value.
    /// </summary>
    public Text masterVText;
    public Text sfxText;
    public Text musicText;
    public Text dpiText;
    public Text framerateText;
    public Text zoomText;
    public Text combatSpeedText;
    public Text combatEntrySpeedText;

    [Header("DIFFICULTY")]
    public float directDifficultyScale = 1.0f;
    public float curvedDifficultyScale = 1.0f;
    public Text directDifficultyText;

    [Header("TIRED")]
    public float tiredValue = 1.0f;
    public Text tiredText;


    /// <summary>
    /// Each checkmark image swaps between uiController's checkedMark and uncheckedMark sprites to
    /// show its stored flag.
    /// </summary>
    public Image autoSaveImage;
    /// <summary>
    /// Shows the checked mark for fullscreen and the unchecked mark for windowed.
    /// </summary>
    public Image windowedImage;
    public Text screenStateText;
    public Text screenPercentText;
    public Image combatTextSprite;
    public Image tabbedAudioSprite;

    public Image mouseWJoystickSprite;
    public Image rotationSprite;
    public Image idleAnimationsSprite;
    public Image hpOnBarSprite;
    public Image askLootSprite;


    public Image noUIOutline;

    public GameObject phoneRotateButton;
    public Text orientationText;

    public GameObject phoneBatteryInfo;

    public Button applyWindowChanges;

    /// <summary>
    /// ApplyWindowMode shows restartNotice and moves gamepad focus to its child at index 2. The UI
    /// outline toggle shows restartNotice2.
    /// </summary>
    public GameObject restartNotice;
    public GameObject restartNotice2;

    /// <summary>
    /// Tinted to mark the current resolution mode: the chosen button is pale green and the other is
    /// white.
    /// </summary>
    public Image resNativeButton;
    public Image resDefaultButton;

    /// <summary>
    /// Stays 1 except on Android, where SetSliders and SetDPI copy the snapped DPI slider value
    /// into it.
    /// </summary>
    public float dpiValue = 0;
    public float framerateValue = 0;

    public bool settingsOpen;
    public bool tutorialsActive = true;

    /// <summary>
    /// Copies of the stored MouseWJoystick, DisplayHPOnBar and AskAboutLoot flags, set by their
    /// Toggle and Set methods.
    /// </summary>
    public bool mouseWJoystick = false;
    public bool displayHPOnBar = false;
    public bool askLoot = false;

    /// <summary>
    /// While this is positive, every WButtons handler returns without acting. Update counts it down
    /// by unscaled time, so a timeScale of 0 does not stop it.
    /// </summary>
    public float useDelay = 0;

    /// <summary>
    /// Shown whenever a window, size or resolution choice is staged. ApplyWindowMode hides it
    /// again.
    /// </summary>
    public Button applyButton;
    /// <summary>
    /// ShowWindowed and ToggleWindowed set the apply button's visibility from this flag.
    /// </summary>
    public bool changeApplied = false;

    /// <summary>
    /// Throttles stepped gamepad input. Update resets it to exactly 0.1 whenever it runs out, and
    /// stepped sliders move only in the frame where it holds that exact value, which gives about
    /// ten steps per second.
    /// </summary>
    public float repeatTimer = 0.1f;

    public bool simplerUI = false;

    /// <summary>
    /// Only stores the flag. No method in this class reads settingsOpen.
    /// </summary>
    public void ToggleSettingsActivity(bool toSet)
    {
        settingsOpen = toSet;
    }

    /// <summary>
    /// Every frame, if the gamepad's horizontal axis is at least halfway, moves the slider that the
    /// button highlighter is on. The slider is chosen by the name of the highlighter's target
    /// object.
    /// </summary>
    public void Update()
    {
    
        // Both timers use unscaled time, so they keep running while Time.timeScale pauses the
        // game.
        useDelay -= Time.unscaledDeltaTime;
        repeatTimer -= Time.unscaledDeltaTime;

        // The reset lands on exactly 0.1f. The next frame subtracts its frame time first, so the
        // == 0.1f tests below are true only in a reset frame. At 60 fps that is one frame in about
        // six.
        if (repeatTimer <= 0)
        {
            repeatTimer = 0.1f;
        }

        // Below 0.5 in either direction the stick counts as centred, and no slider moves.
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) >= 0.5f)
        {
            // flip keeps only the direction, so a stepped slider moves one fixed step however far
            // the stick is pushed.
            int flip = 1;
            if (Tracker.ST.keyMapperController.gpadHorizontal < 0) flip = -1;
            // Volume sliders are not throttled. They move by the axis value times 0.01 every
            // frame, so holding the stick at 0.8 adds 0.008 per frame, about 0.48 per second at 60
            // fps.
            if (Tracker.ST.buttonHighlighter.myTarget.name == "SFXVolume")
            {

                sfxSlider.value += (Tracker.ST.keyMapperController.gpadHorizontal * 0.01f);
                SetSoundFXVolume(sfxSlider);
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "MVolume")
            {
                musicSlider.value += (Tracker.ST.keyMapperController.gpadHorizontal * 0.01f);
                SetMusicVolume(musicSlider);
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "DPISet")
            { 
                // One 0.125 step is 50 dpi once SetDPI snaps it.
                if (repeatTimer == 0.1f)
                {
                    dpiSlider.value += (0.125f * flip);
                    SetDPI(dpiSlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "FramerateSet")
            {
                if (repeatTimer == 0.1f)
                {
                    framerateSlider.value += flip;
                    framerateSlider.value = Mathf.Clamp(framerateSlider.value, 1, 4);
                    SetFramerate(framerateSlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "ZoomSet")
            {
                if (repeatTimer == 0.1f)
                {
                    zoomSlider.value += (flip);
                    // Uses the same 1 to 4 range that SetZoom maps to camera factors from 1 down
                    // to 0.625.
                    zoomSlider.value = Mathf.Clamp(zoomSlider.value, 1, 4);
                    SetZoom(zoomSlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "CombatSPD")
            {
                if (repeatTimer == 0.1f)
                {
                    // Half steps match SetCombatSpeed's rounding to 0.5, so each tick lands on the
                    // next value shown.
                    combatSpeedSlider.value += (0.5f * flip);
                    SetCombatSpeed(combatSpeedSlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "CombatESPD")
            {
                // Entry speed uses the same half steps as combat speed.
                if (repeatTimer == 0.1f)
                {
                    combatEntrySpeedSlider.value += (0.5f * flip);
                    SetEntryCombatSpeed(combatEntrySpeedSlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "DirectDifficulty")
            {
                if (repeatTimer == 0.1f)
                {
                    // One 0.5 step moves one difficulty label, for example from Normal at 1 to
                    // Hard at 1.5.
                    directDifficultySlider.value += (0.5f * flip);
                    SetDirectDifficultySlider(directDifficultySlider);
                }
            }
            else if (Tracker.ST.buttonHighlighter.myTarget.name == "TiredValue")
            {
                if (repeatTimer == 0.1f)
                {
                    // One whole step moves between None, Normal, Difficult and Inhumane at 0 to 3.
                    // SeTiredValueWButtons moves by 0.5 instead, and SetTiredValue gives the half
                    // values no label of their own.
                    tiredSlider.value += (1 * flip);
                    SetTiredValue(tiredSlider);
                }
            }
        }

    
    }

    /// <summary>
    /// The passed amount is the step. When gpadWest[1] is set the step is reversed, so one button
    /// can raise or lower the music volume.
    /// </summary>
    public void SetMusicVolumeWButtons(float toChange)
    {

        if (useDelay > 0) return;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        musicSlider.value += toChange;
        SetMusicVolume(musicSlider);
    }

    /// <summary>
    /// Same as the music handler, but for sound effects. The caller's amount is used as given.
    /// </summary>
    public void SetFXVolumeWButtons(float toChange)
    {

        if (useDelay > 0) return;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        sfxSlider.value += toChange;
        SetSoundFXVolume(sfxSlider);
    }

    /// <summary>
    /// The argument is overwritten, so each call moves a fixed 0.125 step (50 dpi). gpadWest[1]
    /// reverses the direction.
    /// </summary>
    public void SetDPIWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 0.125f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        dpiSlider.value += toChange;
        SetDPI(dpiSlider);
    }

    /// <summary>
    /// Always moves one step, which is 30 fps. The slider's own min and max bound the result.
    /// </summary>
    public void SetFramerateWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 1f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        framerateSlider.value += toChange;
        SetFramerate(framerateSlider);
    }

    /// <summary>
    /// Moves one fixed zoom step, reversed by gpadWest[1]. The slider's own min and max bound the
    /// result.
    /// </summary>
    public void SetZoomWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 1f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        zoomSlider.value += toChange;
        SetZoom(zoomSlider);
    }

    /// <summary>
    /// Moves a fixed 0.5 step, the same granularity SetCombatSpeed rounds to.
    /// </summary>
    public void SetCombatSpeedWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 0.5f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        combatSpeedSlider.value += toChange;
        SetCombatSpeed(combatSpeedSlider);
    }

    /// <summary>
    /// Moves the same fixed 0.5 step, for the entry speed slider.
    /// </summary>
    public void SetCombatEntrySpeedWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 0.5f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        combatEntrySpeedSlider.value += toChange;
        SetEntryCombatSpeed(combatEntrySpeedSlider);
    }

    /// <summary>
    /// First writes a default for each missing key, so every read below returns a stored value;
    /// keys that already exist are never overwritten here. Then it loads the sliders and checkmarks
    /// and applies volume and DPI to the running game.
    /// </summary>
    public void SetSliders()
    {
       
        // A DPIFactor of 1 shows as 400 dpi, because the labels multiply the factor by 400.
        if (!PlayerPrefs.HasKey("DPIFactor"))
        {
            PlayerPrefs.SetFloat("DPIFactor", 1);

            dpiValue = 1;

        }


        // A volume default of 1 is full volume, shown as 100%.
        if (!PlayerPrefs.HasKey("SoundFXVolume"))
        {
            PlayerPrefs.SetFloat("SoundFXVolume", 1);
        }
        if (!PlayerPrefs.HasKey("MusicVolume"))
        {
            PlayerPrefs.SetFloat("MusicVolume", 1);
        }

        if (!PlayerPrefs.HasKey("MasterVolume"))
        {
            PlayerPrefs.SetFloat("MasterVolume", 1);
        }

        if (!PlayerPrefs.HasKey("CombatSpeed"))
        {
            PlayerPrefs.SetFloat("CombatSpeed", 1);
        }
        if (!PlayerPrefs.HasKey("CombatEntrySpeed"))
        {
            PlayerPrefs.SetFloat("CombatEntrySpeed", 1);
        }

        // The window size multiplier defaults to 2 and is loaded into windowSlider further down.
        if (!PlayerPrefs.HasKey("WindowedSize"))
        {
            PlayerPrefs.SetFloat("WindowedSize", 2);
        }
        if (!PlayerPrefs.HasKey("AutoSave"))
        {
            PlayerPrefs.SetFloat("AutoSave", 1);
        }

        // The twelve save slots, Save0 to Save11, start as empty strings, so later reads find a
        // key.
        if (!PlayerPrefs.HasKey("Save0"))
        {
            PlayerPrefs.SetString("Save0", "");
        }
        if (!PlayerPrefs.HasKey("Save1"))
        {
            PlayerPrefs.SetString("Save1", "");
        }
        if (!PlayerPrefs.HasKey("Save2"))
        {
            PlayerPrefs.SetString("Save2", "");
        }
        if (!PlayerPrefs.HasKey("Save3"))
        {
            PlayerPrefs.SetString("Save3", "");
        }
        if (!PlayerPrefs.HasKey("Save4"))
        {
            PlayerPrefs.SetString("Save4", "");
        }
        if (!PlayerPrefs.HasKey("Save5"))
        {
            PlayerPrefs.SetString("Save5", "");
        }
        if (!PlayerPrefs.HasKey("Save6"))
        {
            PlayerPrefs.SetString("Save6", "");
        }
        if (!PlayerPrefs.HasKey("Save7"))
        {
            PlayerPrefs.SetString("Save7", "");
        }
        if (!PlayerPrefs.HasKey("Save8"))
        {
            PlayerPrefs.SetString("Save8", "");
        }
        if (!PlayerPrefs.HasKey("Save9"))
        {
            PlayerPrefs.SetString("Save9", "");
        }
        if (!PlayerPrefs.HasKey("Save10"))
        {
            PlayerPrefs.SetString("Save10", "");
        }
        if (!PlayerPrefs.HasKey("Save11"))
        {
            PlayerPrefs.SetString("Save11", "");
        }
     
        // AutoSaveBackup is seeded as a float, while the slot backups below are strings.
        if (!PlayerPrefs.HasKey("AutoSaveBackup"))
        {
            PlayerPrefs.SetFloat("AutoSaveBackup", 1);
        }

        // The backup slots mirror the twelve save slots and use the same empty-string default.
        if (!PlayerPrefs.HasKey("Save0Backup"))
        {
            PlayerPrefs.SetString("Save0Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save1Backup"))
        {
            PlayerPrefs.SetString("Save1Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save2Backup"))
        {
            PlayerPrefs.SetString("Save2Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save3Backup"))
        {
            PlayerPrefs.SetString("Save3Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save4Backup"))
        {
            PlayerPrefs.SetString("Save4Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save5Backup"))
        {
            PlayerPrefs.SetString("Save5Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save6Backup"))
        {
            PlayerPrefs.SetString("Save6Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save7Backup"))
        {
            PlayerPrefs.SetString("Save7Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save8Backup"))
        {
            PlayerPrefs.SetString("Save8Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save9Backup"))
        {
            PlayerPrefs.SetString("Save9Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save10Backup"))
        {
            PlayerPrefs.SetString("Save10Backup", "");
        }
        if (!PlayerPrefs.HasKey("Save11Backup"))
        {
            PlayerPrefs.SetString("Save11Backup", "");
        }

        if (!PlayerPrefs.HasKey("QuickSaveBackup"))
        {
            PlayerPrefs.SetString("QuickSaveBackup", "");
        }

        if (!PlayerPrefs.HasKey("CombatText"))
        {
            PlayerPrefs.SetFloat("CombatText", 1);
        }

        if (!PlayerPrefs.HasKey("LastSaveIndex"))
        {
            PlayerPrefs.SetInt("LastSaveIndex", 8);
        }
     
        // Some flags here are written with SetInt and others with SetFloat. Each Toggle and Set
        // method reads its key with the matching getter type.
        if (!PlayerPrefs.HasKey("TabbedAudio"))
        {
            PlayerPrefs.SetInt("TabbedAudio", 0);
        }

        if (!PlayerPrefs.HasKey("MouseWJoystick"))
        {
            PlayerPrefs.SetInt("MouseWJoystick", 0);
        }

        if (!PlayerPrefs.HasKey("IdleAnimations"))
        {
            PlayerPrefs.SetFloat("IdleAnimations", 1);
        }

        if (!PlayerPrefs.HasKey("DisplayHPOnBar"))
        {
            PlayerPrefs.SetFloat("DisplayHPOnBar", 0);
        }

        if (!PlayerPrefs.HasKey("AskAboutLoot"))
        {
            PlayerPrefs.SetFloat("AskAboutLoot", 1);
        }
     

        // As ApplyWindowMode reads it, 1 means the default 1920×1080 base and 0 means the native
        // display size.
        if (!PlayerPrefs.HasKey("ResolutionMode"))
        {
            PlayerPrefs.SetInt("ResolutionMode", 1);
        }

     

        // WhichWindowDisplay holds the staged window choice: 0 is fullscreen and 1 is windowed. On
        // first run it starts at fullscreen. Otherwise it is reset from the committed
        // WindowedMode, clamped to 0–1, so a choice that was never applied is dropped, and the
        // controls are redrawn.
        if (!PlayerPrefs.HasKey("WhichWindowDisplay"))
        {
            PlayerPrefs.SetInt("WhichWindowDisplay", 0);
         
            
        }
        else
        {
            PlayerPrefs.SetInt("WhichWindowDisplay", (int)Mathf.Clamp(PlayerPrefs.GetFloat("WindowedMode"), 0 , 1));

            ShowWindowed();

        }

   
        // The starting resolution is recorded only while fullscreen is committed, and only once.
        // ApplyWindowMode restores it when the game returns to fullscreen. A missing WindowedMode
        // key reads as 0, so a first run counts as fullscreen.
        if (PlayerPrefs.GetFloat("WindowedMode") == 0)
        {
            if (!PlayerPrefs.HasKey("StartingResWidth"))
            {


                PlayerPrefs.SetInt("StartingResWidth", Screen.width);

            }
            if (!PlayerPrefs.HasKey("StartingResHeight"))
            {
                

                PlayerPrefs.SetInt("StartingResHeight", Screen.height);
            }

        }

        if (!PlayerPrefs.HasKey("DirectDifficultyScale"))
        {
            PlayerPrefs.SetFloat("DirectDifficultyScale", 1);
        }
        
        // Defaults to 0, which SetTiredValue labels None.
        if (!PlayerPrefs.HasKey("TiredValue"))
        {
            PlayerPrefs.SetFloat("TiredValue", 0);
        }

        // 120 fps, which loads as slider step 4 below.
        if (!PlayerPrefs.HasKey("FrameRate"))
        {


            PlayerPrefs.SetInt("FrameRate", 120);

        }

        // Zoom step 1, which SetZoom maps to camera factor 1.
        if (!PlayerPrefs.HasKey("ZoomRate"))
        {


            PlayerPrefs.SetInt("ZoomRate", 1);

        }


        // The sliders are filled only after every default above exists, so these reads return a
        // seeded or saved value.
        masterVSlider.value = PlayerPrefs.GetFloat("MasterVolume");
        sfxSlider.value = PlayerPrefs.GetFloat("SoundFXVolume");
        musicSlider.value = PlayerPrefs.GetFloat("MusicVolume");


     
        dpiSlider.value = PlayerPrefs.GetFloat("DPIFactor");


        combatSpeedSlider.value = PlayerPrefs.GetFloat("CombatSpeed");
        combatEntrySpeedSlider.value = PlayerPrefs.GetFloat("CombatEntrySpeed");

        // windowSlider is loaded from WindowedSize, while SetWindowSize keeps its value only in
        // masterWindowSize.
        windowSlider.value = PlayerPrefs.GetFloat("WindowedSize");

        directDifficultySlider.value = PlayerPrefs.GetFloat("DirectDifficultyScale");
        tiredSlider.value = PlayerPrefs.GetFloat("TiredValue");


        // Integer division turns the stored fps into a slider step: 120 / 30 = 4 and 60 / 30 = 2,
        // while a stored 100 would become 3.
        framerateSlider.value = PlayerPrefs.GetInt("FrameRate") / 30;
        zoomSlider.value = PlayerPrefs.GetInt("ZoomRate");

        // AutoSave and CombatText are seeded above, so these HasKey checks always pass here.
        if (PlayerPrefs.HasKey("AutoSave"))
        {
            if (PlayerPrefs.GetFloat("AutoSave") == 0)
            {
                autoSaveImage.sprite = Tracker.ST.uiController.uncheckedMark;
            }
            else
            {
                autoSaveImage.sprite = Tracker.ST.uiController.checkedMark;
            }
        }


        if (PlayerPrefs.HasKey("CombatText"))
        {
            if (PlayerPrefs.GetFloat("CombatText") == 0)
            {
                combatTextSprite.sprite = Tracker.ST.uiController.uncheckedMark;
            }
            else
            {
                combatTextSprite.sprite = Tracker.ST.uiController.checkedMark;
            }
        }



        // Writes the seeded defaults to disk before the values are applied.
        PlayerPrefs.Save();
        
        masterVolume = masterVSlider.value;
        // Snaps the DPI factor to a multiple of 0.125, which is 50 dpi. For example, a factor of
        // 1.1 gives 440 / 50 = 8.8, which rounds to 9, so 450 dpi and a factor of 1.125.
        QualitySettings.resolutionScalingFixedDPIFactor = Mathf.RoundToInt((dpiSlider.value * 400) / 50) * 50 / 400f;
        masterSoundVolume = sfxSlider.value;
        masterMusicVolume = musicSlider.value;
        // Music volume scales each source's target volume, so a day target of 0.6 with music at
        // 0.5 plays at 0.3. The intro source uses 1 as its target.
        SceneController.sceneController.musicController.source1.volume = SceneController.sceneController.musicController.dayMusicSourceTargetV * masterMusicVolume;
        SceneController.sceneController.musicController.source2.volume = SceneController.sceneController.musicController.nightMusicSourceTargetV * masterMusicVolume;
        Tracker.ST.database.introAudioSource.volume = 1f * masterMusicVolume;
        masterVText.text = Mathf.RoundToInt(masterVSlider.value * 100).ToString() + ("%");
        sfxText.text = Mathf.RoundToInt(sfxSlider.value * 100).ToString() + ("%");
        musicText.text = Mathf.RoundToInt(musicSlider.value * 100).ToString() + ("%");
        dpiText.text = (Mathf.RoundToInt((dpiSlider.value * 400) / 50) * 50).ToString() + " dpi";
        // Combat speeds are shown rounded to halves with an x, such as 1.5x.
        combatSpeedText.text = (Mathf.Round(combatSpeedSlider.value * 2) / 2f).ToString() + "x";
        combatEntrySpeedText.text = (Mathf.Round(combatEntrySpeedSlider.value * 2) / 2f).ToString() + "x";
        // dpiValue is reset to 1 on every call and takes the slider value only on Android.
        dpiValue = 1;
       
        if (Application.platform == RuntimePlatform.Android) dpiValue = dpiSlider.value;

        



    }
    /// <summary>
    /// Flips the stored AskAboutLoot flag, its checkmark and askLoot together. Any stored value
    /// other than 1 counts as off, so the next toggle turns it on.
    /// </summary>
    public void ToggleAskAboutLoot()
    {
        Debug.Log("Setting HP On Bar Mode");

        if (PlayerPrefs.GetFloat("AskAboutLoot") == 1)
        {
            PlayerPrefs.SetFloat("AskAboutLoot", 0f);
            askLootSprite.sprite = Tracker.ST.uiController.uncheckedMark;
            askLoot = false;

        }
        else
        {
            PlayerPrefs.SetFloat("AskAboutLoot", 1f);
            askLootSprite.sprite = Tracker.ST.uiController.checkedMark;

            askLoot = true;
        }
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Redraws the checkmark and askLoot from the stored value without changing it. Nothing happens
    /// if the key is missing, and any nonzero value counts as on.
    /// </summary>
    public void SetAskAboutLoot()
    {
        if (PlayerPrefs.HasKey("AskAboutLoot"))
        {
            if (PlayerPrefs.GetFloat("AskAboutLoot") == 0f)
            {

                askLootSprite.sprite = Tracker.ST.uiController.uncheckedMark;
                askLoot = false;
            }
            else
            {
                askLootSprite.sprite = Tracker.ST.uiController.checkedMark;

                askLoot = true;
            }
        }

    }
    /// <summary>
    /// Same flip as ToggleAskAboutLoot, applied to DisplayHPOnBar and displayHPOnBar.
    /// </summary>
    public void ToggleDisplayHPOnBar()
    {
        Debug.Log("Setting HP On Bar Mode");

        if (PlayerPrefs.GetFloat("DisplayHPOnBar") == 1)
        {
            PlayerPrefs.SetFloat("DisplayHPOnBar", 0f);
            hpOnBarSprite.sprite = Tracker.ST.uiController.uncheckedMark;
            displayHPOnBar = false;
        }
        else 
        {
            PlayerPrefs.SetFloat("DisplayHPOnBar", 1f);
            hpOnBarSprite.sprite = Tracker.ST.uiController.checkedMark;

            displayHPOnBar = true;
        }
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Reads DisplayHPOnBar without writing it. Zero means off and anything else on; a missing key
    /// changes nothing.
    /// </summary>
    public void SetDisplayHPOnBar()
    {
        if (PlayerPrefs.HasKey("DisplayHPOnBar"))
        {
            if(PlayerPrefs.GetFloat("DisplayHPOnBar") == 0f)
            {

                hpOnBarSprite.sprite = Tracker.ST.uiController.uncheckedMark;
                displayHPOnBar = false;
            }
            else
            {
                hpOnBarSprite.sprite = Tracker.ST.uiController.checkedMark;

                displayHPOnBar = true;
            }
        }

    }

    /// <summary>
    /// Flips the int TabbedAudio between 0 and 1. Only the checkmark changes here; no field keeps a
    /// copy.
    /// </summary>
    public void ToggleTabbedAudio()
    {
        Debug.Log("Setting Tabbed Audio");

        if (PlayerPrefs.GetInt("TabbedAudio") == 1)
        {
            PlayerPrefs.SetInt("TabbedAudio", 0);
            tabbedAudioSprite.sprite = Tracker.ST.uiController.uncheckedMark;
        }
        else //if 0
        {
            PlayerPrefs.SetInt("TabbedAudio", 1);
            tabbedAudioSprite.sprite = Tracker.ST.uiController.checkedMark;
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Flips NoUIOutline and also shows restartNotice2. SetSliders does not seed this key, so a
    /// missing key reads as 0 and the first toggle stores 1.
    /// </summary>
    public void ToggleNoUIOUtline()
    {
        Debug.Log("Setting UI Outline");

        if (PlayerPrefs.GetInt("NoUIOutline") == 1)
        {
            PlayerPrefs.SetInt("NoUIOutline", 0);
            noUIOutline.sprite = Tracker.ST.uiController.uncheckedMark;
        }
        else //if 0
        {
            PlayerPrefs.SetInt("NoUIOutline", 1);
            noUIOutline.sprite = Tracker.ST.uiController.checkedMark;
        }
        restartNotice2.SetActive(true);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Flips IdleAnimations, a float flag seeded to 1, and its checkmark. Any value other than 1
    /// becomes 1.
    /// </summary>
    public void ToggleIdleAnimations()
    {
        Debug.Log("Setting Idle Animation Mode");

        if (PlayerPrefs.GetFloat("IdleAnimations") == 1)
        {
            PlayerPrefs.SetFloat("IdleAnimations", 0);
            idleAnimationsSprite.sprite = Tracker.ST.uiController.uncheckedMark;
        }
        else 
        {
            PlayerPrefs.SetFloat("IdleAnimations", 1);
            idleAnimationsSprite.sprite = Tracker.ST.uiController.checkedMark;
        }
        PlayerPrefs.Save();
    }


    /// <summary>
    /// Redraws the idle animation checkmark from storage. Zero is off and anything else is on.
    /// </summary>
    public void SetIdleAnimations()
    {
        if (PlayerPrefs.HasKey("IdleAnimations"))
        {
            if(PlayerPrefs.GetFloat("IdleAnimations") == 0)
            {
                idleAnimationsSprite.sprite = Tracker.ST.uiController.uncheckedMark;
            }
            else
            {
                idleAnimationsSprite.sprite = Tracker.ST.uiController.checkedMark;
            }
        }
    }


    /// <summary>
    /// Flips the int MouseWJoystick flag, its checkmark and mouseWJoystick together.
    /// </summary>
    public void ToggleMouseWJoystick()
    {
        Debug.Log("Setting Joystick Mode");

        if (PlayerPrefs.GetInt("MouseWJoystick") == 1)
        {
            PlayerPrefs.SetInt("MouseWJoystick", 0);
            mouseWJoystickSprite.sprite = Tracker.ST.uiController.uncheckedMark;
            mouseWJoystick = false;
        }
        else //if 0
        {
            PlayerPrefs.SetInt("MouseWJoystick", 1);
            mouseWJoystickSprite.sprite = Tracker.ST.uiController.checkedMark;
            mouseWJoystick = true;
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Redraws from the stored int. When the key is missing nothing happens, and mouseWJoystick
    /// keeps its current value.
    /// </summary>
    public void SetMouseWJoystick()
    {
        if (PlayerPrefs.HasKey("MouseWJoystick"))
        {
            if (PlayerPrefs.GetInt("MouseWJoystick") == 0)
            {
                mouseWJoystickSprite.sprite = Tracker.ST.uiController.uncheckedMark;
                mouseWJoystick = false;
            }
            else
            {
                mouseWJoystickSprite.sprite = Tracker.ST.uiController.checkedMark;
                mouseWJoystick = true;
            }
        }
    }





    /// <summary>
    /// Stores the master slider's value and copies it into masterVolume. The music sources are then
    /// recomputed from masterMusicVolume, the music slider's copy, and the label is built from
    /// masterVSlider.
    /// </summary>
    public void SetMasterVolume(Slider masterVolMult)
    {
        PlayerPrefs.SetFloat("MasterVolume", masterVolMult.value);
        masterVolume = masterVolMult.value;
        
        SceneController.sceneController.musicController.source1.volume = SceneController.sceneController.musicController.dayMusicSourceTargetV * masterMusicVolume;
        SceneController.sceneController.musicController.source2.volume = SceneController.sceneController.musicController.nightMusicSourceTargetV * masterMusicVolume;
        Tracker.ST.database.introAudioSource.volume = 1f * masterMusicVolume;
        masterVText.text = Mathf.RoundToInt(masterVSlider.value * 100).ToString() + ("%");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the slider value and copies it into masterSoundVolume. The label is built from
    /// sfxSlider, not from the argument.
    /// </summary>
    public void SetSoundFXVolume(Slider sfxVolMult)
    {
        PlayerPrefs.SetFloat("SoundFXVolume", sfxVolMult.value);
        masterSoundVolume = sfxVolMult.value;

        sfxText.text = Mathf.RoundToInt(sfxSlider.value * 100).ToString() + ("%");
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Stores the music level and rescales both music sources and the intro source together, so the
    /// change is heard at once.
    /// </summary>
    public void SetMusicVolume(Slider musicVolMult)
    {
        PlayerPrefs.SetFloat("MusicVolume", musicVolMult.value);
        masterMusicVolume = musicVolMult.value;
        SceneController.sceneController.musicController.source1.volume = SceneController.sceneController.musicController.dayMusicSourceTargetV * masterMusicVolume;
        SceneController.sceneController.musicController.source2.volume = SceneController.sceneController.musicController.nightMusicSourceTargetV * masterMusicVolume;
        Tracker.ST.database.introAudioSource.volume = 1f * masterMusicVolume;
        musicText.text = Mathf.RoundToInt(musicSlider.value * 100).ToString() + ("%");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only stages the size: masterWindowSize is kept in memory and the apply button appears. The
    /// screen does not change until ApplyWindowMode multiplies the base resolution by this value,
    /// so 0.75 turns 1920×1080 into 1440×810.
    /// </summary>
    public void SetWindowSize(float sizePercent)
    {


        masterWindowSize = sizePercent;




        applyButton.gameObject.SetActive(true);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Snaps the factor to a multiple of 0.125 (50 dpi), stores it, applies it to QualitySettings,
    /// writes it back into the slider and resets the camera size. For example, 0.9 gives 360 / 50 =
    /// 7.2, which rounds to 7, so 350 dpi and a factor of 0.875.
    /// </summary>
    public void SetDPI(Slider dpiMult)
    {
        Debug.Log("DPIMUlt: " + dpiMult.value);

        PlayerPrefs.SetFloat("DPIFactor", (Mathf.RoundToInt((dpiMult.value * 400) / 50) * 50) / 400f);
        QualitySettings.resolutionScalingFixedDPIFactor = Mathf.RoundToInt((dpiMult.value * 400) / 50) * 50 / 400f;
        // Writing the snapped value back keeps the slider on the step that was stored.
        dpiMult.value = Mathf.RoundToInt((dpiMult.value * 400) / 50) * 50 / 400f;
        Debug.Log("dpiMult Slider Value:" + dpiSlider.value);
        dpiText.text = (Mathf.RoundToInt((dpiSlider.value * 400) / 50) * 50).ToString() + " dpi";
        Debug.Log("DPIMUlt: " + dpiMult.value);
        PlayerPrefs.Save();
        
        if (Application.platform == RuntimePlatform.Android) dpiValue = dpiSlider.value;

        // The camera is reset only after the new factor has been applied.
        Tracker.ST.cameraController.ResetCameraToOriginalSize();
        PlayerPrefs.Save();


    }

    public void SetFramerate(Slider framerateMult)
    {

        // Slider steps become frames per second: step 2 is 60 and step 4 is 120. Update clamps
        // gamepad input to steps 1–4, or 30–120 fps; the buttons move one step.
        PlayerPrefs.SetInt("FrameRate", Mathf.RoundToInt(framerateMult.value) * 30);
        // Rounding the slider keeps it on a whole step that matches the stored fps.
        framerateMult.value = Mathf.Round(framerateMult.value);
        framerateText.text = (Mathf.Round(framerateMult.value) * 30.0f).ToString() ?? "";
        PlayerPrefs.Save();
        // targetFrameRate takes effect at once, unlike the window settings, which wait for
        // ApplyWindowMode.
        Application.targetFrameRate = Mathf.RoundToInt(framerateMult.value) * 30;
        Debug.Log("framerateMult: " + (framerateMult.value * 30));
        PlayerPrefs.Save();

    }

    /// <summary>
    /// Stores the whole zoom step and maps it to a camera factor that drops by 0.125 per step. For
    /// example, step 3 gives 1 - 2 × 0.125 = 0.75.
    /// </summary>
    public void SetZoom(Slider zoomMult)
    {
        

        PlayerPrefs.SetInt("ZoomRate", Mathf.RoundToInt(zoomMult.value));
        zoomMult.value = Mathf.Round(zoomMult.value);
        zoomText.text = (Mathf.Round(zoomMult.value)).ToString() ?? "";
        PlayerPrefs.Save();

    

        zoomValue = zoomMult.value;
        trueZoomValue = 1 - ((zoomMult.value-1) * 0.125f);

        Debug.Log("zoomValue: " + zoomMult.value);

        // When cameraIsZoomed is set, the new factor is kept in trueZoomValue but is not sent to
        // the camera here.
        if(!Tracker.ST.cameraController.cameraIsZoomed)
        Tracker.ST.cameraController.ZoomToNewPositionInstant(trueZoomValue);

        PlayerPrefs.Save();
    }
    /// <summary>
    /// Rounds to the nearest half, stores the result and picks its label: 0.5 Easy, 1 Normal, 1.5
    /// Hard, 2 Brutal, 2.5 Horrifying, 3 Nightmare. A value outside those, such as 0 or 3.5, leaves
    /// the label as it was. For example, 1.3 gives 2.6, which rounds to 3, so 1.5.
    /// </summary>
    public void SetDirectDifficultySlider(Slider directScale)
    {
        PlayerPrefs.SetFloat("DirectDifficultyScale", Mathf.Round(directScale.value * 2)/2);
        // Halves are exact in binary floats, so the snapped value matches the == tests below
        // exactly.
        directScale.value = Mathf.Round(directScale.value * 2) / 2;

        if(directScale.value == 0.5f)
        {
            directDifficultyText.text = "Easy";

        }
        else if (directScale.value == 1f)
        {

            directDifficultyText.text = "Normal";

        }
        else if (directScale.value == 1.5f)
        {
            directDifficultyText.text = "Hard";

        }
        else if (directScale.value == 2f)
        {

            directDifficultyText.text = "Brutal";

        }
        else if(directScale.value == 2.5f)
        {

            directDifficultyText.text = "Horrifying";
        }
        else if (directScale.value == 3f)
        {

            directDifficultyText.text = "Nightmare";

        }

        directDifficultyScale = directScale.value;
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Moves a fixed 0.5 step, so each press moves one difficulty label.
    /// </summary>
    public void SetDirectDifficultyWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 0.5f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        directDifficultySlider.value += toChange;
        SetDirectDifficultySlider(directDifficultySlider);
    }

    /// <summary>
    /// Rounds to halves and stores the tired setting. At 0 it shows None and hides the tired text's
    /// parent and children 1 and 2 of campCenter's parent. Any value above 0 shows child 1 again,
    /// and shows the tired text's parent only while camping.
    /// </summary>
    public void SetTiredValue(Slider tiredScale)
    {
        PlayerPrefs.SetFloat("TiredValue", Mathf.Round(tiredScale.value * 2) / 2);
        tiredScale.value = Mathf.Round(tiredScale.value * 2) / 2;

        // Labels exist only for 0, 1, 2 and 3. A half value such as 1.5 is stored but keeps the
        // previous label.
        if (tiredScale.value == 0f)
        {
            tiredText.text = "None";
            Tracker.ST.toggleLight.tiredText.transform.parent.gameObject.SetActive(false);
            Tracker.ST.uiController.campCenter.transform.parent.GetChild(1).gameObject.SetActive(false);
            Tracker.ST.uiController.campCenter.transform.parent.GetChild(2).gameObject.SetActive(false);

         
     
        }
        else if (tiredScale.value == 1f)
        {

            tiredText.text = "Normal";

        }

        else if (tiredScale.value == 2f)
        {
            tiredText.text = "Difficult";

        }
        else if (tiredScale.value == 3f)
        {

            tiredText.text = "Inhumane";

        }

        tiredValue = tiredScale.value;

        if(tiredScale.value > 0)
        {
            Tracker.ST.uiController.campCenter.transform.parent.GetChild(1).gameObject.SetActive(true);

            if (Tracker.ST.toggleLight.camping)
            {
                Tracker.ST.toggleLight.tiredText.transform.parent.gameObject.SetActive(true);

            }
        }

     

        PlayerPrefs.Save();
    }
    /// <summary>
    /// Moves by 0.5 rather than the whole step Update uses, so two presses move one label.
    /// </summary>
    public void SeTiredValueWButtons(float toChange)
    {

        if (useDelay > 0) return;
        toChange = 0.5f;
        if (Tracker.ST.keyMapperController.gpadWest[1]) toChange *= -1f;
        tiredSlider.value += toChange;
        SetTiredValue(tiredSlider);
    }

    /// <summary>
    /// Rounds to the nearest 0.5, stores the result and writes it back to the slider. For example,
    /// 1.3 gives 2.6, which rounds to 3, so 1.5x.
    /// </summary>
    public void SetCombatSpeed(Slider speedMult)
    {
        PlayerPrefs.SetFloat("CombatSpeed", Mathf.Round(speedMult.value * 2) / 2);
        speedMult.value = Mathf.Round(speedMult.value * 2) / 2;
        combatSpeedText.text = (Mathf.Round(combatSpeedSlider.value * 2) / 2f).ToString() + "x";
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Uses the same half-step rounding for the speed stored as CombatEntrySpeed.
    /// </summary>
    public void SetEntryCombatSpeed(Slider speedMult)
    {
        PlayerPrefs.SetFloat("CombatEntrySpeed", Mathf.Round(speedMult.value * 2) / 2);
        speedMult.value = Mathf.Round(speedMult.value * 2) / 2;
        combatEntrySpeedText.text = (Mathf.Round(combatEntrySpeedSlider.value * 2) / 2f).ToString() + "x";
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Here 0 means off and any other value on. A stored 0 becomes 1, and every other value becomes
    /// 0.
    /// </summary>
    public void ToggleAutoSave()
    {
        
        if (PlayerPrefs.GetFloat("AutoSave") == 0)
        {
            PlayerPrefs.SetFloat("AutoSave", 1);
            autoSaveImage.sprite = Tracker.ST.uiController.checkedMark;
        }
        else
        {
            PlayerPrefs.SetFloat("AutoSave", 0);
            autoSaveImage.sprite = Tracker.ST.uiController.uncheckedMark;

        }


        Debug.Log(" AUTO SAVE !!!!: " + PlayerPrefs.GetFloat("AutoSave"));


        PlayerPrefs.Save();
    }


    /// <summary>
    /// Cycles RotationMode 0 → 1 → 2 → 0, with any other value going to 0; a missing key reads as 0
    /// and becomes 1. SetRotationMode then applies the mode and sets the final checkmark, replacing
    /// the sprite chosen here.
    /// </summary>
    public void ToggleRotationMode()
    {
        

        if (PlayerPrefs.GetInt("RotationMode")==0)
        {
            PlayerPrefs.SetInt("RotationMode", 1);
            rotationSprite.sprite = Tracker.ST.uiController.checkedMark;
        }
        else if (PlayerPrefs.GetInt("RotationMode") == 1)
        {
            PlayerPrefs.SetInt("RotationMode", 2);
            rotationSprite.sprite = Tracker.ST.uiController.uncheckedMark;
        }
        else
        {

            PlayerPrefs.SetInt("RotationMode", 0);
            rotationSprite.sprite = Tracker.ST.uiController.uncheckedMark;
        }

        SetRotationMode();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Applies the stored mode to Screen autorotation: 0 allows both landscape sides, 1 only the
    /// left, and any other value only the right. The checkmark is unchecked only for auto rotate.
    /// </summary>
    public void SetRotationMode()
    {

        if (PlayerPrefs.GetInt("RotationMode") == 0)
        {
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            rotationSprite.sprite = Tracker.ST.uiController.uncheckedMark;
         
            orientationText.text = "Auto Rotate";
        }
        else if (PlayerPrefs.GetInt("RotationMode") == 1)
        {
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToLandscapeLeft = true;

            rotationSprite.sprite = Tracker.ST.uiController.checkedMark;
          

            orientationText.text = "Landscape Left";
        }
        else
        {
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToLandscapeLeft = false;
            
            rotationSprite.sprite = Tracker.ST.uiController.checkedMark;
            orientationText.text = "Landscape Right";
        }
        PlayerPrefs.Save();

    }

    /// <summary>
    /// Stores the resolution base and shows the apply button; the screen changes only in
    /// ApplyWindowMode. A mode of 1 tints the default button, and any other value tints the native
    /// button.
    /// </summary>
    public void ToggleResolutionMode(int resolutionMode)
    {
        Debug.Log("Set ReslutionMode: " + resolutionMode);
        PlayerPrefs.SetInt("ResolutionMode", resolutionMode);

        if(resolutionMode == 1)
        {
            Debug.Log("Mode is 1");
            // The chosen button is tinted and the other is set to white, so only one looks
            // selected.
            resDefaultButton.color = new Color(0.9f, 1f, 0.75f);
            resNativeButton.color = Color.white;
        }
        else
        {
            Debug.Log("Mode is 0");

            resDefaultButton.color = Color.white ;
            resNativeButton.color = new Color(0.9f, 1f, 0.75f);
        }

      
        applyButton.gameObject.SetActive(true);

       
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Redraws the window controls from the committed WindowedMode rather than from the staged
    /// choice. On Android nothing is drawn.
    /// </summary>
    public void SetWindowDisplays()
    {
        if (!Tracker.ST.database.onAndroid)
        {

            if (PlayerPrefs.GetFloat("WindowedMode")==1)
            {
                screenStateText.text = "Windowed";
                windowedImage.sprite = Tracker.ST.uiController.uncheckedMark;
                windowSlider.gameObject.SetActive(true);


            }
            else
            {
                windowSlider.gameObject.SetActive(false);
                windowedImage.sprite = Tracker.ST.uiController.checkedMark;
                screenStateText.text = "Fullscreen";
            }

        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Redraws the window controls from the staged WhichWindowDisplay, then sets the apply button's
    /// visibility from changeApplied. Values other than 0 or 1 leave the controls as they were.
    /// </summary>
    public void ShowWindowed()
    {
        Debug.Log("TOGGLING WINDOWED");
        if (!Tracker.ST.database.onAndroid)
        {
            float isWindowed = PlayerPrefs.GetInt("WhichWindowDisplay");

            Debug.Log(" WINDOWED Display !!!!: " + PlayerPrefs.GetInt("WhichWindowDisplay"));


            if (isWindowed == 1)
            {
                screenStateText.text = "Windowed";
                windowedImage.sprite = Tracker.ST.uiController.uncheckedMark;
                windowSlider.gameObject.SetActive(true);


            }
            else if (isWindowed == 0)
            {
                windowSlider.gameObject.SetActive(false);
                windowedImage.sprite = Tracker.ST.uiController.checkedMark;
                screenStateText.text = "Fullscreen";
            }

        }

        applyButton.gameObject.SetActive(changeApplied);

        Debug.Log("Current Show Windowed Display: " + PlayerPrefs.GetInt("WhichWindowDisplay"));

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Flips the staged choice between fullscreen (0) and windowed (1) and redraws the controls;
    /// the screen is untouched until ApplyWindowMode. The apply button first takes changeApplied's
    /// value.
    /// </summary>
    public void ToggleWindowed()
    {
        Debug.Log("TOGGLING WINDOWED");

     
        applyButton.gameObject.SetActive(changeApplied);


        if (!Tracker.ST.database.onAndroid)
        {
            float isWindowed = PlayerPrefs.GetInt("WhichWindowDisplay");

            Debug.Log(" WINDOWED Display !!!!: " + PlayerPrefs.GetInt("WhichWindowDisplay"));


            if (isWindowed == 0)
            {
                PlayerPrefs.SetInt("WhichWindowDisplay", 1);
                   screenStateText.text = "Windowed";
                windowedImage.sprite = Tracker.ST.uiController.uncheckedMark;
            windowSlider.gameObject.SetActive(true);


            }
            else if (isWindowed == 1)
            {
                PlayerPrefs.SetInt("WhichWindowDisplay", 0);
                windowSlider.gameObject.SetActive(false);
                windowedImage.sprite = Tracker.ST.uiController.checkedMark;
                screenStateText.text = "Fullscreen";

                // Going back to fullscreen while windowed is committed is a real change, so the
                // apply button is shown. Choosing windowed only reveals the size slider; in that
                // case the apply button comes from SetWindowSize or ToggleResolutionMode.
                if(PlayerPrefs.GetFloat("WindowedMode") > 0)
                {
                    applyButton.gameObject.SetActive(true);
                }
            }

        }

    

        Debug.Log("Current Toggle Windowed Display: " + PlayerPrefs.GetInt("WhichWindowDisplay"));

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Commits the staged window choice to WindowedMode, resizes the screen and shows the restart
    /// notice. On Android only the last steps run: the apply button is hidden and gamepad focus
    /// moves to the notice's child at index 2.
    /// </summary>
    public void ApplyWindowMode()
    {

        Debug.Log("SETTING WINDOW SIZE: "+ PlayerPrefs.GetFloat("WindowedMode"));
       

        if (!Tracker.ST.database.onAndroid)
        {

            float isWindowed = PlayerPrefs.GetInt("WhichWindowDisplay");
            Debug.Log(" WINDOWED MODE !!!!: " + PlayerPrefs.GetInt("WhichWindowDisplay"));


            if (isWindowed == 1)
            {
                PlayerPrefs.SetFloat("WindowedMode", 1);

                if (PlayerPrefs.GetInt("ResolutionMode") == 0) //If NATIVE size mode
                {
                     // Native mode scales the monitor size, so a 2560×1440 display at 0.75 gives
                     // 1920×1080.
                     Screen.SetResolution(Mathf.RoundToInt(Display.main.systemWidth * masterWindowSize), Mathf.RoundToInt(Display.main.systemHeight * masterWindowSize), false);
                }
                else //if Default size mode
                {

                    // Default mode scales a fixed 1920×1080 base, so 0.5 gives 960×540.
                    Screen.SetResolution(Mathf.RoundToInt(1920  * masterWindowSize), Mathf.RoundToInt(1080 * masterWindowSize), false);

                }
                Screen.fullScreenMode = FullScreenMode.Windowed;


            }
            else
            {
                PlayerPrefs.SetFloat("WindowedMode", 0);

                // Restores the resolution SetSliders recorded while fullscreen was committed, or
                // the monitor's size if none was recorded.
                if (PlayerPrefs.HasKey("StartingResWidth"))
                {


                    Screen.SetResolution(PlayerPrefs.GetInt("StartingResWidth"), PlayerPrefs.GetInt("StartingResHeight"), true);

                }
                else //No starting, default to display main size
                {
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, true);

                }
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;


            }
            Debug.Log("New Windowed Mode: " + PlayerPrefs.GetInt("ResolutionMode"));

            restartNotice.SetActive(true);

        }

        applyButton.gameObject.SetActive(false);

        // Replacing the joystick list with the notice's child makes that child the only gamepad
        // target, and the highlighter is then moved and resized onto it.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject> { restartNotice.transform.GetChild(2).gameObject };
        Tracker.ST.buttonHighlighter.myTarget = restartNotice.transform.GetChild(2).gameObject;
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        PlayerPrefs.Save();
    }
  

    /// <summary>
    /// Flips CombatText using |value − 1|, so 1 becomes 0 and 0 becomes 1, while a stored 2 would
    /// become 1.
    /// </summary>
    public void ToggleCombatText()
    {
        float wasText = PlayerPrefs.GetFloat("CombatText");


        PlayerPrefs.SetFloat("CombatText", Mathf.Abs(wasText-1));

        Debug.Log(" Toggling CombatText !!!!: " + PlayerPrefs.GetFloat("CombatText"));


        if (PlayerPrefs.GetFloat("CombatText") == 0)
        {

            combatTextSprite.sprite = Tracker.ST.uiController.uncheckedMark;


        }
        else 
        {

       
            combatTextSprite.sprite = Tracker.ST.uiController.checkedMark;

        }


        PlayerPrefs.Save();
    }


    /// <summary>
    /// For each action, writes a default key name if none is stored, then parses the stored name
    /// into the key mapper's matching field. Enum.Parse throws on a string that is not a KeyCode
    /// name, which stops the method at that key and leaves the later keys unloaded.
    /// </summary>
    public void StartKeyBindings()
    {
        if (!PlayerPrefs.HasKey("upKey"))
        {
            PlayerPrefs.SetString("upKey", KeyCode.W.ToString());
        }

        // Parse reads the name written by KeyCode.ToString, so a default always parses back to the
        // same key.
        Tracker.ST.keyMapperController.upKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("upKey"));

        if (!PlayerPrefs.HasKey("leftKey"))
        {
            PlayerPrefs.SetString("leftKey", KeyCode.A.ToString());
        }

        Tracker.ST.keyMapperController.leftKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("leftKey"));


        if (!PlayerPrefs.HasKey("downKey"))
        {
            PlayerPrefs.SetString("downKey", KeyCode.S.ToString());
        }
        Tracker.ST.keyMapperController.downKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("downKey"));

        if (!PlayerPrefs.HasKey("rightKey"))
        {
            PlayerPrefs.SetString("rightKey", KeyCode.D.ToString());
        }
        Tracker.ST.keyMapperController.rightKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("rightKey"));

        if (!PlayerPrefs.HasKey("campKey"))
        {
            PlayerPrefs.SetString("campKey", KeyCode.C.ToString());
        }
        Tracker.ST.keyMapperController.campKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("campKey"));

        if (!PlayerPrefs.HasKey("torchKey"))
        {
            PlayerPrefs.SetString("torchKey", KeyCode.T.ToString());
        }
        Tracker.ST.keyMapperController.torchKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("torchKey"));

        if (!PlayerPrefs.HasKey("searchKey"))
        {
            PlayerPrefs.SetString("searchKey", KeyCode.R.ToString());
        }
        Tracker.ST.keyMapperController.searchKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("searchKey"));

        if (!PlayerPrefs.HasKey("loreKey"))
        {
            PlayerPrefs.SetString("loreKey", KeyCode.X.ToString());
        }
        Tracker.ST.keyMapperController.loreKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("loreKey"));

        if (!PlayerPrefs.HasKey("actionKey"))
        {
            PlayerPrefs.SetString("actionKey", KeyCode.E.ToString());
        }
        Tracker.ST.keyMapperController.actionKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("actionKey"));

        if (!PlayerPrefs.HasKey("talentKey"))
        {
            PlayerPrefs.SetString("talentKey", KeyCode.Q.ToString());
        }
        Tracker.ST.keyMapperController.talentKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("talentKey"));

        if (!PlayerPrefs.HasKey("mapKey"))
        {
            PlayerPrefs.SetString("mapKey", KeyCode.M.ToString());
        }
        Tracker.ST.keyMapperController.mapKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("mapKey"));

        if (!PlayerPrefs.HasKey("stealthKey"))
        {
            PlayerPrefs.SetString("stealthKey", KeyCode.Z.ToString());
        }
        Tracker.ST.keyMapperController.stealthKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("stealthKey"));

        if (!PlayerPrefs.HasKey("inventoryKey"))
        {
            PlayerPrefs.SetString("inventoryKey", KeyCode.I.ToString());
        }
        Tracker.ST.keyMapperController.inventoryKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("inventoryKey"));

        if (!PlayerPrefs.HasKey("interact"))
        {
            PlayerPrefs.SetString("interact", KeyCode.F.ToString());
        }
        Tracker.ST.keyMapperController.interact = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("interact"));

        if (!PlayerPrefs.HasKey("skip"))
        {
            PlayerPrefs.SetString("skip", KeyCode.Space.ToString());
        }
        Tracker.ST.keyMapperController.skip = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("skip"));

        // Ability keys 0 to 7 default to the number row, Alpha1 to Alpha8.
        if (!PlayerPrefs.HasKey("ability0Key"))
        {
            PlayerPrefs.SetString("ability0Key", KeyCode.Alpha1.ToString());
        }
        Tracker.ST.keyMapperController.ability0Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability0Key"));

        if (!PlayerPrefs.HasKey("ability1Key"))
        {
            PlayerPrefs.SetString("ability1Key", KeyCode.Alpha2.ToString());
        }
        Tracker.ST.keyMapperController.ability1Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability1Key"));

        if (!PlayerPrefs.HasKey("ability2Key"))
        {
            PlayerPrefs.SetString("ability2Key", KeyCode.Alpha3.ToString());
        }
        Tracker.ST.keyMapperController.ability2Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability2Key"));

        if (!PlayerPrefs.HasKey("ability3Key"))
        {
            PlayerPrefs.SetString("ability3Key", KeyCode.Alpha4.ToString());
        }
        Tracker.ST.keyMapperController.ability3Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability3Key"));

        if (!PlayerPrefs.HasKey("ability4Key"))
        {
            PlayerPrefs.SetString("ability4Key", KeyCode.Alpha5.ToString());
        }
        Tracker.ST.keyMapperController.ability4Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability4Key"));

        if (!PlayerPrefs.HasKey("ability5Key"))
        {
            PlayerPrefs.SetString("ability5Key", KeyCode.Alpha6.ToString());
        }
        Tracker.ST.keyMapperController.ability5Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability5Key"));

        if (!PlayerPrefs.HasKey("ability6Key"))
        {
            PlayerPrefs.SetString("ability6Key", KeyCode.Alpha7.ToString());
        }
        Tracker.ST.keyMapperController.ability6Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability6Key"));

        if (!PlayerPrefs.HasKey("ability7Key"))
        {
            PlayerPrefs.SetString("ability7Key", KeyCode.Alpha8.ToString());
        }
        Tracker.ST.keyMapperController.ability7Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ability7Key"));

        // Joystick slots joyB0 to joyB7 default to JoystickButton0 to JoystickButton7, in order.
        if (!PlayerPrefs.HasKey("joyB0"))
        {
            PlayerPrefs.SetString("joyB0", KeyCode.JoystickButton0.ToString());
        }
        Tracker.ST.keyMapperController.joyB0 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB0"));

        if (!PlayerPrefs.HasKey("joyB1"))
        {
            PlayerPrefs.SetString("joyB1", KeyCode.JoystickButton1.ToString());
        }
        Tracker.ST.keyMapperController.joyB1 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB1"));

        if (!PlayerPrefs.HasKey("joyB2"))
        {
            PlayerPrefs.SetString("joyB2", KeyCode.JoystickButton2.ToString());
        }
        Tracker.ST.keyMapperController.joyB2 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB2"));

        if (!PlayerPrefs.HasKey("joyB3"))
        {
            PlayerPrefs.SetString("joyB3", KeyCode.JoystickButton3.ToString());
        }
        Tracker.ST.keyMapperController.joyB3 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB3"));

        if (!PlayerPrefs.HasKey("joyB4"))
        {
            PlayerPrefs.SetString("joyB4", KeyCode.JoystickButton4.ToString());
        }
        Tracker.ST.keyMapperController.joyB4 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB4"));

        if (!PlayerPrefs.HasKey("joyB5"))
        {
            PlayerPrefs.SetString("joyB5", KeyCode.JoystickButton5.ToString());
        }
        Tracker.ST.keyMapperController.joyB5 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB5"));

        if (!PlayerPrefs.HasKey("joyB6"))
        {
            PlayerPrefs.SetString("joyB6", KeyCode.JoystickButton6.ToString());
        }
        Tracker.ST.keyMapperController.joyB6 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB6"));

        if (!PlayerPrefs.HasKey("joyB7"))
        {
            PlayerPrefs.SetString("joyB7", KeyCode.JoystickButton7.ToString());
        }
        Tracker.ST.keyMapperController.joyB7 = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("joyB7"));



    }


    /// <summary>
    /// Redraws the key mapper's joystick images and keyboard text. Run after StartKeyBindings has
    /// filled the key fields, the redraw shows the loaded bindings.
    /// </summary>
    public void SetKeyBindingVisuals()
    {
        Tracker.ST.keyMapperController.SetJoyKeyImages();
        Tracker.ST.keyMapperController.SetKeyboardText();

    }
    /// <summary>
    /// Takes two indexes joined by an underscore, such as "2_5". It sends a submit event to child 2
    /// of the card controller, then to the parent of subCards[5]. A part that is not a number makes
    /// int.Parse throw, and a string with no underscore fails on the second index.
    /// </summary>
    public void FollowInfoSequence(string toFollow)
    {
        string[] returnString = toFollow.Split('_');

        ExecuteEvents.Execute(Tracker.ST.cardController.gameObject.transform.GetChild(int.Parse(returnString[0])).gameObject, new BaseEventData(EventSystem.current),
   ExecuteEvents.submitHandler);

        ExecuteEvents.Execute(Tracker.ST.cardController.subCards[int.Parse(returnString[1])].transform.parent.gameObject, new BaseEventData(EventSystem.current),
       ExecuteEvents.submitHandler);
    }

}
