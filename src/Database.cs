/*
 * Keeps a single persistent Database object that prepares the game on first launch and writes
 * numbered save slots. Awake detects the platform, writes default PlayerPrefs, tunes frame rate,
 * vsync and audio, renames an old unnumbered save file, starts the intro coroutines with time
 * frozen, and fills the changelog and version texts. Start applies the stored display settings
 * every time, but its intro setup runs only once and then sets gameVariables.introAlreadyLoaded,
 * which later Awake and Start calls check first. SaveData writes the PlayerPrefs timestamps and a
 * screenshot, then serializes a TransferData built from this object's fields into the file for
 * _savedIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System;
using UnityEngine.SceneManagement;
using sysIo = System.IO;

using Debug = UnityEngine.Debug;

public partial class Database : MonoBehaviour
{
    [SerializeField]
    public List<GameObject> bugEmailButtons;
    [SerializeField]
    public bool useAchievements;
    [SerializeField]
    public GameObject joyButtonTarget;
    public Button allSteamDeck;
    public string currentVersion;

    //SETUP THE SAVE MANAGER HERE
    private static bool saveManagerExists;
    public GameObject sacrificalObject;
    [SerializeField]
    public string _savedGameName;
    /// <summary>
    /// Save slot used by SaveData. SaveData treats 10 as quicksave, 11 as autosave and 12 as the
    /// separate chapter 2 save; slots 10 and 11 are switched back to _oldSavedIndex after writing.
    /// </summary>
    public int _savedIndex;
    /// <summary>
    /// Slot to return to after a quicksave or autosave; SaveData reads it but never sets it, so the
    /// caller has to store it before changing _savedIndex to 10 or 11.
    /// </summary>
    public int _oldSavedIndex;
    public int _saveIndexHolder;
    [SerializeField]
    public ContainerDataHandler containerDataHandler;
    [SerializeField]
    public GameObject partyManager;
    [SerializeField]
    public PartyController partyController;
    [SerializeField]
    public AudioSource introAudioSource;
    public Image introLogo;
    [SerializeField]
    public List<GameObject> introButtons;
    public Button importButton;
    public RectTransform screenBot;
    [SerializeField]
    public RectTransform introImage;
    [SerializeField]
    public RectTransform introImagePullback;
    [SerializeField]
    public RectTransform introImageBotSet;
    public AudioClip introAudioClip;
    public float introAudioVolume;
    private IEnumerator scrollIntro;
    private IEnumerator musicIntro;
    public float targetPos;
    [SerializeField]
    public GameObject gameManager;
    public ToggleLight toggleLight;
    public TextAsset changeLogReader;
    public TextAsset iOSChangeLogReader;
    public TextAsset attributionReader;
    public GameObject changeLogDsisplay;
    public GameObject musicSoundDisplay;
    public Text changeLogText;
    public Text attributionText;
    [SerializeField]
    public GameObject dayNightControls;
    public DayNightController dayNightController;
    public GameObject thePlayer;
    public GameObject torchImage;
    public Sprite emptySlot;
    public GameObject ui;
    public UIController uiController;
    public string _sceneName;
    public float _playerLocationX;
    public float _playerLocationY;
    public float _playerLocationZ;
    public bool _flipX;
    public bool runningIntro;
    public bool nowLoading;
    public bool readyToSkipAnimation;
    public Button skipButton;
    public bool skipIntro;
    public bool deleting;
    public bool restoring;
    public bool initiatingNewGame;
    public bool redoCamera;
    public bool usingController;
    public bool usingWASD;

    /// <summary>
    /// Paired with _lookup_secretValues by position; SaveData copies both lists into the save as
    /// they are.
    /// </summary>
    [SerializeField]
    public List<string> _lookup_secretNames;
    [SerializeField]
    public List<string> _lookup_secretValues;

    public string _enemyToRemove;

    [SerializeField]
    public List<Sprite> charImages;
    public Image chooseCharImage;
    public TraitBase startingTrait;
    public TraitBase startingTraitSelected;
    public AbilityBase startingAbility;
    public List<AbilityBase> startingAbilitiesSelected;
    public SkillsHolder defaultSkillsHolder;
    public RecipeHolder defaultRecipeHolder;
    public QuestHolder defaultQuestHolder;
    public TraitHolder traitHolder;
    [SerializeField]
    public List<GameObject> selectAbilityButtons;
    public bool fistTraitChosen;
    public bool firstAbilityChosen;
    public bool secondAbilityChosen;
    public Button selectTraitButton;
    public Button selectTraitButton2;
    public Button selectAbilitiesButton;
    public Button randomizeButton;
    public Button acceptButton;
    public Button bugReportButton;
    public Button abilityBackButton;
    public int _questNum;
    public bool autoSave;
    public bool autoSaving;
    public bool forceAutoSave;
    public Text versionNumber;
    public Text versionNumber2;
    /// <summary>
    /// Also set to true on the iPhone, Mac editor and overrideApple path in Awake, so later checks
    /// of this flag treat those as touch platforms too.
    /// </summary>
    public bool onAndroid;
    public bool onApple;
    public bool onOSX;
    public bool overrideApple;
    public bool onAndroidOverride;
    public bool usingSteamDeck;

    [SerializeField]
    public List<UnityEngine.UI.Button> disableIfController;

    [SerializeField]
    public List<string> _knownCharacters;

    [SerializeField]
    public List<string> _knownTopicWords;
    [SerializeField]
    public List<string> _tempTopicWords;
    [SerializeField]
    public List<string> _infoWords;
    [SerializeField]
    public List<string> _subInfoWords;

    void Awake()
    {
        // Once the intro has run, a later Awake skips all setup, including the duplicate check
        // below.
        if(Tracker.ST.gameVariables.introAlreadyLoaded)
        {
            return;
        }

        #region Controller Detect

        string[] names = Input.GetJoystickNames();
        List<string> stringList = new List<string>();

        for (int x = names.Length - 1; x > -1; x--)
        {
           print(names[x]);
           stringList.Add(names[x]);
        }

        #endregion
        
        #region Platform Determination 
        onOSX = Application.platform == RuntimePlatform.OSXPlayer;
        // The Mac editor counts as Apple here so that iOS behaviour can be tried in the editor;
        // overrideApple forces the same result on any platform.
        onApple = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor;

        if(overrideApple)
        {
            onApple = true;
        }

        // Bug email buttons are hidden only on the non-Mac Apple cases. iOS achievements are
        // turned on only when the Steam checker is inactive.
        if (onApple || onOSX)
        {
            if(!onOSX)
            {
                foreach (GameObject x in bugEmailButtons)
                {
                    x.SetActive(false);
                }
            }
            if(!Tracker.ST.steamChecker.gameObject.activeSelf)
            {
                Tracker.ST.iOSAchievements.gameObject.SetActive(true);
            }
            // Defaults are written only when a key is missing, so a choice the player saved
            // earlier is never overwritten. Apple defaults to the simpler UI (1), other platforms
            // to 0.
            if(!PlayerPrefs.HasKey("NoUIOutline"))
            {
                PlayerPrefs.SetInt("NoUIOutline", 1);
            }
        }
        else
        {    
            if (!PlayerPrefs.HasKey("NoUIOutline"))
            {
                PlayerPrefs.SetInt("NoUIOutline", 0);
            }
        } 
        
        // Reads the stored value, not the default, so the player's own choice wins.
        Tracker.ST.settingsController.simplerUI = (PlayerPrefs.GetInt("NoUIOutline") == 1);

        if(!PlayerPrefs.HasKey("HoursSpentInGame"))
        {
            PlayerPrefs.SetInt("HoursSpentInGame", 0);
        }
        if(!PlayerPrefs.HasKey("AskedForReview"))
        {
            PlayerPrefs.SetInt("AskedForReview", 0);
        }
        if (!PlayerPrefs.HasKey("RotationMode"))
        {
            PlayerPrefs.SetInt("RotationMode", 0);
        }
        if (!PlayerPrefs.HasKey("FrameRate"))
        {
            // This default of 120 can be overwritten with 60 on the iPhone path below before it is
            // applied to Application.targetFrameRate.
            PlayerPrefs.SetInt("FrameRate", 120);
        }
        
        if (!PlayerPrefs.HasKey("ZoomRate"))
        {
            PlayerPrefs.SetInt("ZoomRate", 1);
        }

        if (!PlayerPrefs.HasKey("LastWindowedMode"))
        {
            PlayerPrefs.SetFloat("LastWindowedMode", 0f);
        }

        if (!PlayerPrefs.HasKey("WindowedMode"))
        {
            PlayerPrefs.SetFloat("WindowedMode", 0f);
        }

        if (!PlayerPrefs.HasKey("IdleAnimations"))
        {
            PlayerPrefs.SetFloat("IdleAnimations", 1f);
        }

        if (!PlayerPrefs.HasKey("DisplayHPOnBar"))
        {
            PlayerPrefs.SetFloat("DisplayHPOnBar", 0f);
        }

       if (!PlayerPrefs.HasKey("AskAboutLoot"))
       {
           PlayerPrefs.SetFloat("AskAboutLoot", 1f);
       }

       if (!PlayerPrefs.HasKey("LeftThumbStickSizeMod"))
       {
           PlayerPrefs.SetFloat("LeftThumbStickSizeMod", 1f);
       }

       if (!PlayerPrefs.HasKey("RightThumbStickSizeMod"))
       {
           PlayerPrefs.SetFloat("RightThumbStickSizeMod", 1f);
       }

       if (!PlayerPrefs.HasKey("ThumbstickOpacity"))
       {
           PlayerPrefs.SetFloat("ThumbstickOpacity", 1f);
       }

       if (!PlayerPrefs.HasKey("DynamicThumbsticks"))
       {
           PlayerPrefs.SetInt("DynamicThumbsticks", 0);
       }

       // These calls come after every default is seeded, so the PlayerPrefs reads they make find a
       // value.
       Tracker.ST.settingsController.SetAskAboutLoot();
       Tracker.ST.settingsController.SetDisplayHPOnBar();
       Tracker.ST.settingsController.SetIdleAnimations();
       Tracker.ST.settingsController.StartKeyBindings();
       Tracker.ST.settingsController.SetKeyBindingVisuals();

        Tracker.ST.gameVariables.passThroughScene = true;

        AudioConfiguration config = AudioSettings.GetConfiguration();

        print("********************************************************");
        print(config.dspBufferSize);
        print("********************************************************");

        // Windows desktop (not forced to a mobile mode): vsync on, a 1024-sample DSP buffer, and
        // the on-screen joystick images and button hidden because they are not used there.
        if((Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) && !onAndroidOverride && !overrideApple)
        {
                    QualitySettings.vSyncCount = 1;
                    config.dspBufferSize = 1024;
                    
                    AudioSettings.Reset(config);
                    Tracker.ST.uiController.fixedJoystick.GetComponent<Image>().enabled = false;
                    Tracker.ST.uiController.fixedJoystick.transform.GetChild(0).GetComponent<Image>().enabled = false;
                    Tracker.ST.uiController.joyStickButton.SetActive(false);
                    Tracker.ST.uiController.joyStickButton.GetComponent<Button>().enabled = false;
                    Tracker.ST.uiController.joyStickButton.GetComponent<Image>().enabled = false;    
                    Tracker.ST.uiController.interactionJoystick.transform.GetChild(2).GetComponent<Image>().enabled = false;
                    Tracker.ST.uiController.interactionJoystick.buttonDiscImage.enabled = false;
        }
        else if(Application.platform == RuntimePlatform.Android || onAndroidOverride)
        {
            print("Running on Android");
            // onAndroid gates the touch options and the Start branch below.
            onAndroid = true; 
            
            
            QualitySettings.vSyncCount = 0;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor || overrideApple)
        {
            print("Running on iPhone");
            // Sets onAndroid as well, so iPhone, the Mac editor and overrideApple all take the
            // touch path in Start. The frame-rate preference is forced to 60 on every launch here.
            onAndroid = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            QualitySettings.vSyncCount = 0;
            PlayerPrefs.SetInt("FrameRate", 60);
            
        }
        Tracker.ST.buttonLocManager.thumbStickOptions.SetActive(onAndroid || onApple);
        // Applies whichever FrameRate is stored: 120 by default, 60 on the iPhone path, or a saved
        // choice.
        Application.targetFrameRate = PlayerPrefs.GetInt("FrameRate");

        // Runs for every platform. Outside the Windows branch the config is unchanged, so this
        // reapplies the current settings.
        AudioSettings.Reset(config);

        print("********************************************************");
        print(config.dspBufferSize);
        print("********************************************************");

        #endregion

        currentDataPath = Application.persistentDataPath;
        originalDataPath = currentDataPath;

        // Moves a save file with no slot number to a numbered name using the current _savedIndex,
        // which is reset to 0 only further down. File.Move throws if a file with the target name
        // already exists.
        if (File.Exists(currentDataPath + SAVE_FILE + FILE_EXTENSION))
        {
            print("An OLD SAVE EXISTS!");
            File.Move(currentDataPath + SAVE_FILE + FILE_EXTENSION, currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION);
        }

        if (!saveManagerExists)
        {
            saveManagerExists = true;
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            // Unity defers Destroy until the end of the frame, so the rest of this Awake still
            // runs on the duplicate.
            Destroy(gameObject);
        }

        Tracker.ST.gameVariables.defaultLighting = RenderSettings.ambientLight;

        
        uiController.skillSelectionMenu.SetActive(false);
        uiController.disarmController.gameObject.SetActive(false);
        uiController.exchangeController.gameObject.SetActive(false);
        uiController.ToggleJoystick(false);
        _savedIndex = 0;

        DontDestroyOnLoad(gameObject);
        uiController.saveButton.GetComponent<Button>().interactable = false;

        // Both coroutines are stored in fields so they can be referred to later, for example to
        // stop them.
        musicIntro = PlayStartingMusic();

        scrollIntro = BeginIntroScrolling(introImage, 0f);
        StartCoroutine(musicIntro);     
        StartCoroutine(scrollIntro);

        // Stops scaled time while the intro screen is shown.
        Time.timeScale = 0f;

        StartCoroutine(GenerateSaveImages());

        // The standard changelog is used off Apple platforms and on a Mac with the Steam checker
        // active. iPhone, the Mac editor, overrideApple and a Mac without Steam get the iOS
        // changelog.
        if((!onApple && !onOSX) || (onOSX && Tracker.ST.steamChecker.gameObject.activeSelf))
        {
            changeLogText.text = changeLogReader.text;
        }
        else
        {
            changeLogText.text = iOSChangeLogReader.text;
        }

        print("Changelog Length: " + changeLogText.text.Length.ToString());
        // Caps the changelog at 15000 characters and keeps the start of the text.
        if(changeLogText.text.Length > 15000)
        {
            changeLogText.text = changeLogText.text.Substring(0, 15000);
        }
        attributionText.text = attributionReader.text;
        
        GF.Awake();

        // A stored index above 9 (for example 10 from a quicksave) is reset to 0 before it is used
        // to index saveLoadButtons. The last child of saveLoadTab is then moved onto that slot's
        // button as a marker.
        if(PlayerPrefs.HasKey("LastSaveIndex"))
        {
            if(PlayerPrefs.GetInt("LastSaveIndex") > 9)
            {
                PlayerPrefs.SetInt("LastSaveIndex", 0);
            }
            Tracker.ST.uiController.saveLoadTab.transform.GetChild(Tracker.ST.uiController.saveLoadTab.transform.childCount - 1).transform.position = Tracker.ST.uiController.saveLoadButtons[PlayerPrefs.GetInt("LastSaveIndex")].transform.GetChild(0).transform.position;
            print("KEY: " + PlayerPrefs.GetInt("LastSaveIndex").ToString());
        }
        else
        {
            Tracker.ST.uiController.saveLoadTab.transform.GetChild(Tracker.ST.uiController.saveLoadTab.transform.childCount - 1).transform.position = Tracker.ST.uiController.saveLoadButtons[0].transform.GetChild(0).transform.position;
        }

        string platform = Application.platform.ToString();

        platform = platform.Replace("Platofrm", "");

        versionNumber.text = "v " + currentVersion;
        // Second label shows the version and then, on a new line, the platform enum name.
        versionNumber2.text = "v " + currentVersion + "\n" + platform;
    }

    public void Start()
    {
        
        // Everything from here down to the introAlreadyLoaded check runs on every Start, so
        // settings visuals are refreshed even after the intro has run.
        Tracker.ST.uiJoystickController.SetWindowState("Intro");
        
        Tracker.ST.settingsController.SetMouseWJoystick();

        // Desktop branch: runs when not touch, or on the Mac editor or Mac player while not touch.
        // The Mac editor sets onAndroid in Awake, so in practice it takes the mobile branch.
        if(!onAndroid && (!onApple || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer))
        {
                if (!Tracker.ST.settingsController.mouseWJoystick)
                {
                    Cursor.visible = false;
                }
                Tracker.ST.settingsController.phoneRotateButton.SetActive(false);

                // WindowedMode 1 shows the unchecked mark and any other value shows the checked
                // mark.
                if(PlayerPrefs.GetFloat("WindowedMode") == 1)
                {
                    Tracker.ST.settingsController.windowedImage.sprite = Tracker.ST.uiController.uncheckedMark;
                }
                else
                {
                    Tracker.ST.settingsController.windowedImage.sprite = Tracker.ST.uiController.checkedMark;
                }
                
                Tracker.ST.settingsController.ToggleResolutionMode(PlayerPrefs.GetInt("ResolutionMode"));
                Tracker.ST.settingsController.SetWindowDisplays();
        }
        else
        {
            Tracker.ST.settingsController.SetRotationMode();
            Tracker.ST.settingsController.phoneBatteryInfo.SetActive(true);
            Tracker.ST.settingsController.windowSlider.gameObject.SetActive(false);
        }

        if(PlayerPrefs.GetInt("TabbedAudio") == 1)
        {
            Tracker.ST.settingsController.tabbedAudioSprite.sprite = Tracker.ST.uiController.checkedMark;
        }
        else
        {
            Tracker.ST.settingsController.tabbedAudioSprite.sprite = Tracker.ST.uiController.uncheckedMark;
        }

        if(PlayerPrefs.GetInt("NoUIOutline") == 1)
        {
            Tracker.ST.settingsController.noUIOutline.sprite = Tracker.ST.uiController.checkedMark;
        }
        else
        {
            Tracker.ST.settingsController.noUIOutline.sprite = Tracker.ST.uiController.uncheckedMark;
        }

        // TiredValue defaults to 0. The slider is set first and then passed to SetTiredValue, so
        // the setting comes from the slider's value.
        if(!PlayerPrefs.HasKey("TiredValue"))
        {
            PlayerPrefs.SetFloat("TiredValue", 0f);
        }
        Tracker.ST.settingsController.tiredSlider.value = PlayerPrefs.GetFloat("TiredValue");
        Tracker.ST.settingsController.SetTiredValue(Tracker.ST.settingsController.tiredSlider);

        // The rest runs only on the first Start, which sets the flag below.
        if(Tracker.ST.gameVariables.introAlreadyLoaded)
        {
            return;
        }

        

        for(int x = 0; x < uiController.upperLeftButtons.Count; x++)
        {
            uiController.upperLeftButtons[x].SetActive(false);
        }

        // Logs, for diagnostics only, every type, body and species trait whose invokeString is
        // "CannotBeStunned".
        for(int x = 0; x < Tracker.ST.database.traitHolder.typeTraits.Count; x++)
        {
            if(Tracker.ST.database.traitHolder.typeTraits[x].invokeString == "CannotBeStunned")
            {
                print("NO STUN! " + Tracker.ST.database.traitHolder.typeTraits[x].actualName);
            }
        }

        for (int x = 0; x < Tracker.ST.database.traitHolder.bodyTraits.Count; x++)
        {
            if (Tracker.ST.database.traitHolder.bodyTraits[x].invokeString == "CannotBeStunned")
            {
                print("NO STUN! " + Tracker.ST.database.traitHolder.bodyTraits[x].actualName);
            }
        }

        for (int x = 0; x < Tracker.ST.database.traitHolder.speciesTraits.Count; x++)
        {
            if (Tracker.ST.database.traitHolder.speciesTraits[x].invokeString == "CannotBeStunned")
            {
                print("NO STUN! " + Tracker.ST.database.traitHolder.speciesTraits[x].actualName);
            }
        }
        

        // The screen fade starts fully opaque.
        Tracker.ST.screenFade.fadeColor.a = 1f;
        Tracker.ST.screenFade.gameObject.SetActive(true);

        // From now on both Awake and this Start skip their one-time intro setup.
        Tracker.ST.gameVariables.introAlreadyLoaded = true;

            // Records the current windowed mode as the last one, so the next comparison starts
            // from the same value.
            if (PlayerPrefs.GetFloat("WindowedMode") != PlayerPrefs.GetFloat("LastWindowedMode"))
            {
                PlayerPrefs.SetFloat("LastWindowedMode", PlayerPrefs.GetFloat("WindowedMode"));
            }

        // Applies the zoom through the slider, in the same way as the tired value above.
        Tracker.ST.settingsController.zoomSlider.value = PlayerPrefs.GetInt("ZoomRate");
        Tracker.ST.settingsController.SetZoom(Tracker.ST.settingsController.zoomSlider);
       
       

    }
    void OnApplicationQuit()
    {
        // Writes PlayerPrefs to disk on quit, so settings changed since the last Save are kept.
        PlayerPrefs.Save();

    }

    public void SaveData()
    {
        // Shows a notice for the special slots: 11 shows autosave text, 12 shows the chapter 2
        // message for 2.5 seconds, and 10 shows quicksave text.
        if (_savedIndex == 11)
        {
            Tracker.ST.gameVariables.ShowSaveText("AutoSaving...", new Color(0f, 1f, 1f, 1f), 0f);
        }
        else if (_savedIndex == 12)
        {
            Tracker.ST.gameVariables.ShowEndingText("Saved Separately for Chapter 2...", new Color(0f, 1f, 1f, 1f), 2.5f);
        }
        if (_savedIndex == 10)
        {
            Tracker.ST.gameVariables.ShowSaveText("QuickSaving...", new Color(0f, 1f, 1f, 1f), 0f);
        }

        // Slots 11 and 12 never become LastSaveIndex. Slot 10 is stored, but Awake resets any
        // value above 9 to 0 on the next launch.
        if (_savedIndex < 11)
        {
            PlayerPrefs.SetInt("LastSaveIndex", _savedIndex);
        }

        Tracker.ST.gameVariables.myVariables.lastSaveIndex = _savedIndex;

        // Keeps the previous timestamp before overwriting it. For slot 3, "Save3" is copied to
        // "Save3Backup", then "Save3" gets the current systemTime.
        if (PlayerPrefs.HasKey("Save" + _savedIndex.ToString()))
        {
            PlayerPrefs.SetString("Save" + _savedIndex.ToString() + "Backup", PlayerPrefs.GetString("Save" + _savedIndex.ToString()));
        }

            PlayerPrefs.SetString("Save" + _savedIndex.ToString(), Tracker.ST.dayNightController.systemTime.ToString());
            print(Tracker.ST.dayNightController.systemTime.ToString());

        // Settings are toggled only for saves the player started, not for autosaves.
        if (!autoSaving)
        {
            uiController.ToggleSettings();
        }

        // Runs before the save file is rewritten below.
        CreateBackup();

        // Windows and Mac capture the screenshot straight away and also start the delayed
        // coroutine. Android and iPhone delete the old image and rely on the coroutine alone.
        // deletedPath records the image path in each case.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            deletedPath = currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG";
            ScreenCapture.CaptureScreenshot(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG");
            StartCoroutine(TakeScreenShotWindowsDelayed(_savedIndex));
        }
        else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            deletedPath = currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG";
            File.Delete(deletedPath);
            StartCoroutine(TakeScreenShotAndroidDelayed(_savedIndex));
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            deletedPath = currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG";
            ScreenCapture.CaptureScreenshot(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG");
            StartCoroutine(TakeScreenShotWindowsDelayed(_savedIndex));
        }

        uiController.saveButton.transform.GetChild(0).gameObject.SetActive(false);
        uiController.saveButton.transform.GetChild(1).gameObject.SetActive(false);
        introImage.gameObject.SetActive(false);
        introImagePullback.gameObject.SetActive(false);
        // When saving is disabled, the PlayerPrefs timestamps, the settings toggle, the backup and
        // the screenshot above have already happened before this returns.
        transferData = new TransferData();

        if (Tracker.ST.gameVariables.savingDisabled)
        {
            return;
        }

        // Records the slot being written.
        lastSaveChanged = _savedIndex;

        GatherTransferData();

        // FileMode.Create replaces any existing file for the slot; slot 3 writes currentDataPath +
        // SAVE_FILE + "3" + FILE_EXTENSION.
        Stream stream = File.Open(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION, FileMode.Create);

        // BinaryFormatter writes the whole TransferData object graph, so every type it contains
        // has to be serializable.
        BinaryFormatter bformatter = new BinaryFormatter();

        // Copies each underscore field into the TransferData before it is serialized.
        transferData.numberIterator = _numberIterator;
        transferData.sceneName = _sceneName;
        transferData.inventoryItems = _inventoryItems;
        transferData.inventoryItemsSB = _inventoryItemsSB;
        transferData.knownMonsterTypes = _knownMonsterTypes;
        transferData.knownMonsterBodies = _knownMonsterBodies;
        transferData.knownMonsters = _knownMonsters;
        transferData.heroBase = _heroBase;
        transferData.heroBaseCollection = _heroBaseCollection;
        DenaturePartyCollection();

        transferData.playerLocationX = _playerLocationX;
        transferData.playerLocationY = _playerLocationY;
        transferData.playerLocationZ = _playerLocationZ;
        transferData.flipX = _flipX;
        // Saves the current second-floor fade as read from the light material's "_FadeSecondFloor"
        // shader property.
        transferData.secondFloorFade = Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_FadeSecondFloor");
        transferData.lookup_secretNames = _lookup_secretNames;
        transferData.lookup_secretValues = _lookup_secretValues;
        transferData.lookupScene = _lookupScene;
        transferData.myQuests = _myQuests;
        transferData.myRecipes = _myRecipes;
        transferData.myVariables = _myVariables;
        transferData.questNum = _questNum;
        transferData.knownCharacters = _knownCharacters;
        transferData.knownTopicWords = _knownTopicWords;

        // If Serialize throws, nothing after it runs: the stream stays open and autoSaving,
        // forceAutoSave and _savedIndex keep their values.
        bformatter.Serialize(stream, transferData);
        stream.Close();

        autoSaving = false;
        forceAutoSave = false;

        // Quicksave and autosave go back to the player's previous slot. Slot 12 is not switched
        // back.
        if(_savedIndex == 10 || _savedIndex == 11)
        {
            _savedIndex = _oldSavedIndex;
        }

        _savingOrLoading = "";

        // Splits playTime in seconds into days, hours, minutes and seconds. For 93784 s: minutes
        // 1563, seconds 4; hours 26, minutes 3; days 1, hours 2.
        float fullSeconds = (float)Tracker.ST.dayNightController.playTime;

        float minutes = Mathf.Floor(fullSeconds / 60);
        float seconds = fullSeconds - (minutes * 60);

        float hours = Mathf.Floor(minutes / 60);
        minutes -= (hours * 60);

        float days = Mathf.Floor(hours / 24);
        hours -= (days * 24);

        seconds = Mathf.Floor(seconds);

        // Stores whole hours including days, so 93784 s gives 2 + 1*24 = 26. The int cast drops
        // any fraction, and Save writes it to disk at once.
        PlayerPrefs.SetInt("HoursSpentInGame", (int) (hours + (days * 24)));
        PlayerPrefs.Save();
    }
}
