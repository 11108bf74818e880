/*
 * Serializable bag of saved game state: story flags, UI button unlocks, achievements, time and
 * location values for the player, options, tooltip progress and lists of learned or used names.
 * Nearly every member is a plain field with a default; SetSceneType, the only method, maps a
 * string onto the LocationState enum.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VariableBase
{
    [Header("QUEST/STORY VARIABLES/SETTINGS")]
    public int inventoryItemCount = 240;
    [Header("QUEST/STORY VARIABLES/SETTINGS")]
    public string versionNumber;
    public bool firstIntro = false;
    public bool gotClarityBook = false;
    public bool gotCodex = false;
    public bool castArcaneSight = false;
    public bool firstCamping = false;
    public bool bookTeleportOption = false;
    public bool combatTeleportation;
    public bool kazimarFlicker = true;
    public bool laszraPetrified = true;
    public bool teleportDisabled;
    public bool baumonusRiftDisabled;
    public bool canTrainWeapons;
    public bool canTrainSpells;
    public bool canTrainBrew;
    public bool foundFairy;
    public bool foundDimas;

    public bool completedChapter1 = false;

    [Header("UI BUTTONS ENABLED")]
    public bool mapEnabled;
    public bool stealthEnabled;
    public bool searchEnabled;
    public bool handEnabled;
    public bool campEnabled;
    public bool talentEnabled;
    public bool whisperEnabled;
    public bool loreEnabled;
    public bool secondaryTutorialsEnabled;

    public bool alumandrisFire;
    public int campfireState = 0;

    public int lastSaveIndex;
    public int firstAidIndex = 9999;
    public int musicIndex = 9999;
    public int watchIndex = 9999;

    public bool savedInCamp;
    [Header("ACHIEVEMENTS")]
    public List<AchievementBase> allAchievements = new List<AchievementBase>();
    public bool nightmareUninterrupted;
    public bool usedRespecc = false;

    // Read Books
    public List<bool> markKnowledge = new List<bool>
    {
       // List 1
       false, false, false,false, false, false, false, false,
    };

    /// <summary>
    /// Seven entries here against eight in markKnowledge; their positions are fixed by these
    /// initializers, and a new instance starts with every entry false.
    /// </summary>
    public List<bool> runeKnowledge = new List<bool>
    {
       // List 2
       false, false, false,false, false, false, false,
    };

    /// <summary>
    /// X and Y are kept in separate float lists; nothing in this class keeps their lengths equal.
    /// </summary>
    public List<float> sittingIndexX = new List<float>();
    public List<float> sittingIndexY = new List<float>();

    // BOUND SPELLS
    public List<string> boundRunes = new List<string>();
    public List<string> plotBoundRunes = new List<string>();

    public List<bool> keyStones = new List<bool>();

    // UNIQUE REWARDS
    public List<string> uniquesObtained = new List<string>();

    // VIP PASSES
    public int moonstoneCount = 0;


    [Header("PARTY ATTRIBUTES")]
    public int goldCoins;

    public List<string> formationNames = new List<string>();
    public List<string> skillNames = new List<string>();

    [Header("KIOSKS")]
    public List<KioskBase> allKiosks = new List<KioskBase>();

    [Header("STAT TRACKING")]
    public StatTracker statTracker = new StatTracker();

    // SYSTEM / OPTIONS //
    public bool cheatMode;
    public bool combatGridStatus = false;
    public bool joystickUse = false;
    public bool joyStickVisible = true;
    public bool hidden;

    // Tool Tip Alerts
    public List<string> tooltipAlerts = new List<string>();
    public List<string> tooltipPointers = new List<string>();

    public List<int> invokerActivationCounts = new List<int>();


    // CURRENT PROPERTIES //
    public float _playerLocationX;
    public float _playerLocationY;
    public float _playerLocationZ;
    public bool _flipX;
    public bool _torchStatus;
    /// <summary>
    /// Starts at 15 rather than 0 for a new instance.
    /// </summary>
    public int _inventoryExpandSize = 15;
    public bool _hasPickAxe;
    public string petName = "";
    public bool hasPet;
    public float _currentTimeOfDay;
    public float _globalTime;
    public float _acceleratedTime;
    public float _playTime;
    public float _daysPassed;
    public bool _dayTime;
    public bool _nightTime;


    // CURENT LOCATION //
    public bool _insideStructure;
    public bool _outside;
    public bool _overWorld;
    public bool _underGround;
    public bool previousRainState;
    public float rainTime;

    // Tool Tips
    public int tooltipNum;
    public int infoTipNum;
    public int detailedInfoTipNum;
    /// <summary>
    /// These start at -1, below any real index of 0 or more, while the matching current tip numbers
    /// start at 0.
    /// </summary>
    public int furthestSeenTooltipNum = -1;
    public int furthestSeenInfoTipNum = -1;
    public int furthestSeenDetailedInfoTipNum = -1;

    /// <summary>
    /// Set only by SetSceneType in this class; until then it holds Outdoor, the enum's first
    /// member.
    /// </summary>
    public LocationState m_locationState;

    public enum LocationState
    {
        Outdoor,
        Indoor,
        Underground,
        OverWorld,
    }

    /// <summary>
    /// Starts as "Day", while the separate _dayTime and _nightTime flags both start false.
    /// </summary>
    public string _dayNightLog = "Day";
    public float tiredness = 1f;

    public List<string> numberCounters = new List<string>();

    public List<string> usedPrefix = new List<string>();
    public List<string> usedSuffix = new List<string>();

    public List<string> magicWords = new List<string>();
    public List<ItemAttributeModifier> strippedEnchants = new List<ItemAttributeModifier>();
    public List<InfoBase> infoBases = new List<InfoBase>();
    public int monsterLoreIndex = 0;

    public void SetSceneType(string sceneState)
    {
        // Enum.Parse matches member names case-sensitively, so "Indoor" gives Indoor, while
        // "indoor" or an empty string throws ArgumentException; a numeric string such as "1" is
        // also accepted as the underlying value.
        m_locationState = (LocationState)System.Enum.Parse(typeof(LocationState), sceneState);
    }
}
