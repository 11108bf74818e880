/*
 * Gives global access to the game's shared controllers, UI elements, lights, sprites and platform
 * components. The first Tracker to wake stores itself in the static ST field, and any later one
 * destroys its own GameObject, so other scripts reach everything through Tracker.ST. None of these
 * references are set in this class's code, and all of them can be changed by any script that holds
 * ST.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class Tracker : MonoBehaviour
{
    public static Tracker ST = null; // static basically global variable accessed from other scripts by Tracker.ST
    public GameObject gameManager;
    public ShadowController shadowController;
    public ToggleLight toggleLight;
    public GameVariables gameVariables;
    public GenerateMonsterRoster generateMonsterRoster;
    public Leveler leveler;
    public MessageQueuer messageQueuer;
    public QuickSlotButton quickSlotButton;
    public BuffController buffController;
    public TimeController timeController;
    public UIController uiController;
    public GameObject player;
    public PlayerController playerController;
    public Collider2D playerCollider;
    public SpriteRenderer playerFakeRimLighterRenedrer;
    public SpriteRenderer playerOverlay;
    public GameObject shadowingLightObj;
    public Light shadowingLight;
    public LightFlicker shadowLightFlicker;
    public SpriteRenderer torchImage;
    public GameObject combatTorch;
    public GameObject camera;
    public CameraController cameraController;
    public DayNightController dayNightController;
    public Database database;
    public GameObject partyManager;
    public PartyController partyController;
    public GameObject universalInvoker;
    public Invoker invoker;
    public SoundController soundController;
    public WardMasterController wardMasterController;
    public MapController mapController;
    public GameObject testRunner;
    public FindPathing testPather;
    public RandomEffectController randomEffectController;
    public ItemUseController itemUseController;
    public GameObject itemInvoker;
    public ForgeController forgeController;
    public SharpenController sharpenController;
    public EnchantController enchantController;
    public SettingsController settingsController;
    public SpriteCollections spriteCollections;
    public Transform GMTutorialHolder;
    public TutorialManager tutorialManager;
    public TriggerController floatingTrigger;
    public BinaryChoiceController binaryChoiceController;
    public InfoController infoController;
    public CardController cardController;
    public Button infoButton;
    public LineDrawer lineDrawer;
    public ScreenFade screenFade;
    public GameObject fullScreenBlocker;
    public Transform shadowFader;
    public GameObject deathScreen;
    public RespecController respecMenu;
    public GameObject speakingLine;
    public SpellDetails spellDetails;
    public AbilityDetails abilityDetails;
    public RingSprites ringSprites;
    public NecklaceSprites necklaceSprites;
    public StashSprites stashSprites;
    public ButtonHighlighter buttonHighlighter;
    public UIJoystickController uiJoystickController;
    public RadialController radialControllerOutside;
    public ButtonLists buttonLists;
    public RadialLoadController radialLoadController;
    public List<GameObject> acts = new List<GameObject>();
    public OnScreenKeyboard OSK;
    public Text saveText;
    public Text alertText;
    public Text overTopText;
    public Text endingText;
    public Image settingsCover;
    public Text floatingText;
    public GameObject floatingToolTip;
    public Text floatingText2;
    public GameObject floatingToolTip2;
    public Text leftTooltipText;
    public GameObject leftTooltip;
    public Text mapTooltipText;
    public GameObject mapTooltip;
    public GameObject toolTipItemHighlighter; // Invisible Image Parent Container
    public AudioListener audioListener;
    public StatTrackerController messageBoard;
    public KeyMapperController keyMapperController;
    public GameObject bugCatcher;
    public GameObject fpsDispaly;
    public GameObject sellMenu;
    public ConfirmationController confirmationController;
    public SteamAchievements steamAchievements;
    public SocialController iOSAchievements;
    public SteamManager steamManager;
    public SteamChecker steamChecker;



    public AchievementController achievementController;

    public ButtonLocationManager buttonLocManager;
    public RebindSaveLoad rebindSaveLoad;


    public Text leaveReviewRequest;



    private void Awake()
    {
        // ST == null also holds once a previous Tracker is destroyed, because Unity's equality
        // treats destroyed objects as null, so a new one can take over. Scripts that read
        // Tracker.ST in their own Awake, such as ShopController, rely on this Awake having run
        // first.
        if (ST == null)
            ST = this;
        else if (ST != this)
            Destroy(gameObject);
    }

    /// <summary>
    /// Returns false at the first uppercase character. An empty string, or one with no letters,
    /// returns true, and a null input throws when input.Length is read.
    /// </summary>
    public bool IsAllLower(string input)
    {
        for (int i = 0; i < input.Length; i++)
        {
            if (char.IsUpper(input[i]))
                return false;
        }
        return true;
    }
}
