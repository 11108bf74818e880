/*
 * Declares the serialized state of a Unity UI component: references to panels, buttons, text
 * boxes, sliders, sprites, tiles and other controllers, plus flags, counters, saved positions and
 * coroutine handles, grouped under Inspector headers. The shown declarations hold no logic, so
 * each value is either assigned in the Inspector, set at run time, or left at its default (null,
 * false, 0 or a zero vector). Public fields are saved with the scene or prefab, and a saved value
 * wins over any initializer. Renaming a field therefore drops its stored assignment unless the old
 * name is kept through FormerlySerializedAs. The one static field is shared by all instances
 * instead of being saved per object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Tilemaps;


public partial class UIController : MonoBehaviour {


    /// <summary>
    /// Plain floats that default to 0. Nothing in these declarations keeps minTestNum below
    /// maxTestNum, so any range they describe is only as sound as the numbers typed into the
    /// Inspector.
    /// </summary>
    public float minTestNum;
    public float maxTestNum;
    public float maxValueNum;

    #region DEFINITIONS
    /// <summary>
    /// The DEFINITIONS region that opens above only folds these declarations in the editor. It has
    /// no effect on compiled code, and fields after its end are serialized exactly like the ones
    /// inside it.
    /// </summary>
    public GameObject nonBlockingGroup;
    public GameObject brewNonBlockingGroup;

    public GameObject dropChestNonBlockingGroup;
    public GameObject tempNonBlockingGroup;
    public RectTransform rightPanel;

    /// <summary>
    /// Static and private, so Unity does not serialize it and it never shows in the Inspector. It
    /// starts false and is shared by every UIController in the running process. It keeps its value
    /// across scene loads, because static fields live as long as the scripting domain does, not as
    /// long as the object.
    /// </summary>
    private static bool iExist;

    /// <summary>
    /// Cross-component references. Each stays null until it is dragged in through the Inspector or
    /// assigned at run time, so anything reaching through one of them needs that assignment to
    /// exist first.
    /// </summary>
    public SceneController sceneController;
    public ToggleLight toggleLight;
    public Database database;
    public Leveler leveler;
    public GenerateMonsterRoster generateMonsterRoster;
    public FixedJoystick fixedJoystick;
    public CombatCycler combatCycler;

    /// <summary>
    /// The panel image and its text are separate references. Assigning one in the Inspector does
    /// not fill in the other.
    /// </summary>
    public Image actionPanel;
    public Text actionPanelText;
    public Image rightClickBlocker;

    public GameObject titleLetterFade;
    public Transform titlePopUpHolder;

    /// <summary>
    /// A single UI Image. Its colour and alpha are whatever the scene saved until something changes
    /// them.
    /// </summary>
    public Image screenFlash;

    /// <summary>
    /// A pair of object references that start empty. Each holds a GameObject only, with no record
    /// of where that object sat in the hierarchy. The parent and sibling fields further down record
    /// position separately.
    /// </summary>
    public GameObject itemToSwap1;
    public GameObject itemToSwap2;

    public GameObject placeHolder_Slot;
    public GameObject emptySlot;

    public GameObject downCharObject;

    //Flags
    public bool swappingCharacters;
    /// <summary>
    /// Interaction flags that all start false. Each is an independent bool, so nothing here stops
    /// several of them from being true at once.
    /// </summary>
    public bool isDragging;
    public bool downOnCharacter;
    public bool draggingFromDup;
    public bool readyToSwap;
    public bool swapOverride;
    public bool equipping;

    public bool leftSideScroll;
    public bool rightSideScroll;
    public bool shopScroll;

    /// <summary>
    /// Three separate selection references. Each can be null, and nothing here requires them to
    /// point at different objects.
    /// </summary>
    public GameObject currentlySelectedItem;
    public GameObject currentlyClickedItem;
    public GameObject previouslySelectedItem;


    public GameObject currentItem;
    public GameObject previousItem;

    public GameObject splitItem;
    public ItemBase currentItemBase;
    public ItemBase compareItemBase;

    public GameObject currentTalker;
    public EntityController currentShopKeeperEC;

    public GameObject selectedCharacter;

    /// <summary>
    /// A serialized string array. A component added in the editor gets an empty array rather than
    /// null, so indexing into it needs a length check against whatever the Inspector holds.
    /// </summary>
    public string[] cutmyName;

    /// <summary>
    /// TextArea(2, 20) makes the Inspector edit this string in a multi-line box that grows from 2
    /// to 20 lines before it scrolls. It changes only the editor display, not the stored text.
    /// </summary>
    [TextArea(2, 20)]
    public string fakeLine;

    //GLOBAL OBJECTS
    public GameObject partyManager;
    /// <summary>
    /// Component references kept next to the partyManager GameObject field above. They are assigned
    /// independently of it and of each other.
    /// </summary>
    public PartyController partyController;
    public DismissController dismissController;


    /// <summary>
    /// UI Text fields whose shown string is only what was saved in the scene until it is
    /// overwritten.
    /// </summary>
    public Text partyGoldBox;
    public Text pageDisplayBox;
    public Text dupPageDisplayBox;
    public Text shopPageDisplayBox;

    //COMBAT
    public GameObject combatItemsHolder;

    public Button combatContinue;
    public Button combatTakeButton;
    /// <summary>
    /// Starts false. Unlike the two Button references above it, this is plain state and not a scene
    /// object.
    /// </summary>
    public bool takingAll;

    public EntityStats characterStats;
    public EntityStats shopKeeperStats;
    public GameObject newMonster;

    /// <summary>
    /// Header only adds a bold label above the next field in the Inspector. It has no run-time
    /// effect, and the same holds for every Header in this class.
    /// </summary>
    [Header("STAT CHANGING")]
    public Text statPointDisplay;
    public Text statNameDispaly;
    public Text statInfoDispaly;

    [Header("ITEM DISPLAY")]
    //items
    public Transform itemNumberHolder;
    public Transform shopItemNumberHolder;
    public Transform invStashItemNumberHolder;

    public GameObject shopAdvanceButtons;

    public GameObject itemDisplayBox;

    public Text itemDisplayTextBox;


    /// <summary>
    /// Integer modifier that defaults to 0 when nothing sets it in the Inspector.
    /// </summary>
    public int fetchNumMod;


    public GameObject trashOptions;
    public GameObject trashIcon;
    public Text trashText;

    public GameObject middleIcon;

    /// <summary>
    /// Serialized lists come back non-null when loaded from a scene. They can still be empty, and
    /// their element order is exactly the order set in the Inspector, so code that indexes into
    /// them depends on that order.
    /// </summary>
    public List<GameObject> buttonLineUp;
    public List<GameObject> statsLineUp;

    public GameObject stealthCenter;
    public Button combatSummonButton;

    public List<GameObject> upperLeftButtons;

    public List<GameObject> quickSlotLineUp;
    public GameObject specialAbilitySlot;

    //LEVEL UP GROUP BUTTONS
    public GameObject skillPointsDisplayGroup;
    public Text skillPointsTexBox;
    public GameObject skillMenuButton;
    public GameObject increaseSkillMenuGroup;
    public Button addLevelButton;
    public Text requiredForLevelText;
    public Text skillAmountDisplayBox;
    /// <summary>
    /// Unity cannot serialize interface types, so this IEnumerator never appears in the Inspector
    /// and is null whenever the component is created. A stored enumerator can be handed to
    /// StartCoroutine and later to StopCoroutine to stop that same run.
    /// </summary>
    public IEnumerator skillAdvance;
    public Image skillImage;
    public Text skillIncreaseTextBox;
    /// <summary>
    /// A UI Slider clamps its value to its own minValue and maxValue, whatever number is written to
    /// it.
    /// </summary>
    public Slider skillIncreaseSlider;

    public List<GameObject> skillTypesLineUp;

    public List<GameObject> campingButtonLineUp;
    public GameObject campCenter;
    public Text campDaysNumberDisplay;

    //other
    public Sprite blankSlot;
    public Sprite plusSign;
    public Sprite minusSign;

    [Header("MENU BUTTONS")]
    //menu buttons
    public GameObject saveButton;
    public GameObject readButton;

    public Button lockedChestButton;
    public Button openChestButton;

    public GameObject tooltipButton;
    public GameObject combatTooltipButton;

    public GameObject skillsButton;
    public Button skillsBackButton;
    public GameObject abilitiesButton;

    public GameObject spellsButton;
    public Button upSpellsButton;
    public Button downSpellsButton;
    public Sprite lastSpellImage;

    public GameObject talentsButton;

    public GameObject talentCenter;

    public Button addOrRemoveASButton;

    public Button formationButton;

    /// <summary>
    /// Tooltip counters and a flag that start at 0 and false. No bounds are declared on the
    /// counters.
    /// </summary>
    public int tooltipNum;
    public int infoTipNum;
    public int detailedInfoTipNum;
    public bool toolTipActive;
    public GameObject pointerHand;
    public Transform pointerHandHolder;

    public bool dropdownIsOpen;

    /// <summary>
    /// Legacy UnityEngine.UI Dropdown controls, each paired with a GameObject. Each field in a pair
    /// is assigned independently of the other.
    /// </summary>
    public Dropdown loreDropdown;
    public GameObject loreCenter;

    public Dropdown actionDropdown;
    public GameObject actionCenter;

    public Dropdown searchDropdown;
    public GameObject searchCenter;

    public GameObject specialSkillButton;
    public Image abilityButtonImage;

    public Sprite specialActive;
    public Sprite specialWaiting;

    public List<GameObject> flyingButtons;

    public Button upButtonTrait;
    public Button downButtonTrait;
    /// <summary>
    /// Like the other IEnumerator fields, this is not serialized and starts null. The Vector3
    /// fields that follow are serialized and default to (0, 0, 0).
    /// </summary>
    public IEnumerator abilityMenuMoveStoper;
    /// <summary>
    /// Stored as plain values, so copying this into a Transform position later does not tie the two
    /// together.
    /// </summary>
    public Vector3 menuPosition;

    public Vector3 menuStartPosition;


    public Button addNewSkillsButton;
    public GameObject skillSelectionMenu;
    public Transform newSkillsTabHolder;
    public Transform skillChoiceTemplate;
    public Transform secondarySkillChoiceTemplate;
    public Transform traitChoiceTemplate;
    /// <summary>
    /// Lists of Text references. A list can hold a null entry if an Inspector slot is left empty.
    /// </summary>
    public List<Text> abilityPointsDisplays;
    public List<Text> traitPointsDisplays;
    public bool scrollSkillsHolder;
    
    public Button buySkillButton;
    public Button addTraitButton;
    public Button buySkillBackButton;
    public Button skillDetailButton;
    public Button traitDetailButton;
    public Button traitReturnButton;
    public Button buyAbilitiesButton;
    public Text unlockTraitsText;
    public Text toNextLevelBox;
    public Text maxLevelBox;

    public GameObject skillDetailPanel;
    public Text primaryDetailText;
    public Text skillDetailText;

    public AbilityBase abilitySelected;

    public TraitBase traitSelected;
    public Text traitDetailText;
    public Text traitNameText;

    [Header("SPLIT BUTTONS")]
    //split 
    public int amountToImpliment;
    public GameObject completeSplitButton;
    public GameObject splitSetupGroup;
    public Text splitNumberDisplay;

    [Header("MAP")]
    public Camera mapCamera;
    public MapController mapController;

    public GameObject mapCenter;
    public GameObject mapLeft;
    public GameObject mapRight;

    public GameObject secretsFoundGroup;
    public Text secretsFoundText;
    public Text oreFoundText;

    /// <summary>
    /// Tilemap tiles. Tilemap.SetTile accepts a TileBase, so these references can be placed into
    /// any Tilemap cell as they are.
    /// </summary>
    public TileBase playerPositionTile;
    public TileBase charPositionTile;
    public TileBase greenHighLightTile;

    
    //DISPLAY BOXES
    [Header("DISPLAYS")]
    //quickSlots
    public bool quickSlotStatus;

    //stats
    public GameObject charStatsDisplay;
    public GameObject charResistDisplay;

    public GameObject itemStatsDisplay;
    /// <summary>
    /// A serialized Vector3 that stays (0, 0, 0) unless the Inspector or run-time code stores a
    /// position in it.
    /// </summary>
    public Vector3 itemStatsOriginalLoc;

    //notes
    public GameObject noteDisplay;
    public Text displayedNoteInfo;

    //skills 
    public GameObject monsterLoreDisplay;
    public GameObject sheetInventoryDisplay;
    public GameObject combatSkillsDisplay;
    public GameObject skillsDisplay;

    //joystick
    public GameObject joyStick;
    public GameObject joyStickButton;
    public GameObject iaJoyStick;
    public GameObject iaJoyStickCenter;
    public InteractionJoystick interactionJoystick;

    public Button pickAxeButton;
    public Image pickAxeOutliner;
    public DoorController doorController;
    public DisarmController disarmController;
    public ExchangeController exchangeController;

    [Header("COMBAT ICONS")]
    public GameObject gridButton;
    public GameObject gridObject;
    public GameObject movementDisplay;
    public Text movementNumDisplay;

    public GameObject spellAbilityButton;
    public GameObject useItemButton;

    public GameObject skipTurnButton;
    public Image skipTurnImage;
    public Sprite skipTurnNormal;
    public Sprite skipTurnHighlighted;

    public GameObject delayTurnButton;
    public GameObject fleeButton;

    public GameObject autoTurnButton;

    public GameObject turnOrderFrame;
    public Transform turnOrderHolder;
    public GameObject middleTile;
    public GameObject firstEnemy;
    public GameObject firstHero;

    /// <summary>
    /// Sprite list whose meaning per slot comes only from its Inspector order.
    /// </summary>
    public List<Sprite> lockStrips;

    /// <summary>
    /// Integer iterator that starts at 0 on each new component, because the value saved in the
    /// scene is whatever was last serialized.
    /// </summary>
    public int strWeakIterator;


    [Header("OTHER")]
    //misc
    public GameObject mainCanvas;
    public GameObject mapCanvas;
    /// <summary>
    /// Canvas components held apart from the mainCanvas and mapCanvas GameObject fields. Each is
    /// assigned in its own Inspector slot, so changing one reference does not update the other.
    /// </summary>
    public Canvas mainCanvasComp;
    public Canvas mapCanvasComp;
    public RectTransform canvasRect;

    //SLOT CHANGING
    public List<GameObject> ui_playerSlots;
    public List<Image> ui_playerSlotsI;

    /// <summary>
    /// Indicator lists for skills, abilities and traits. Like the other serialized lists, they are
    /// non-null but possibly empty.
    /// </summary>
    public List<GameObject> ui_skillIndicators;
    public List<GameObject> ui_abilityIndicators;
    public List<GameObject> ui_traitIndicators;

    /// <summary>
    /// Six individual slot references that sit alongside the slot lists. They are separate
    /// serialized fields, so reordering a list does not change them.
    /// </summary>
    public GameObject ui_playerSlot_1;
    public GameObject ui_playerSlot_2;
    public GameObject ui_playerSlot_3;
    public GameObject ui_playerSlot_4;
    public GameObject ui_playerSlot_5;
    public GameObject ui_playerSlot_6;

    /// <summary>
    /// A second set of six single references, also independent of any list.
    /// </summary>
    public GameObject ui_SlotPlace_1;
    public GameObject ui_SlotPlace_2;
    public GameObject ui_SlotPlace_3;
    public GameObject ui_SlotPlace_4;
    public GameObject ui_SlotPlace_5;
    public GameObject ui_SlotPlace_6;

    public List<Image> ui_SlotImages;
    public List<Transform> levelUpTabs;
    public Transform shopTabMover;
    public Transform shopTab;
    public Image shopTabSubImage;

    /// <summary>
    /// Saved start position. It stays (0, 0, 0) unless set in the Inspector or at run time.
    /// </summary>
    public Vector3 shopTabStart;

    

    public bool shopTabActive;

    public List<Sprite> shopSprites;

    //LEVEL TABS
    public IEnumerator levelTabSlider;
    public RectTransform slotConnector;
    public GameObject currentHeroSlot;
    public GameObject previousHeroSlot;

    //INVENTORY
    public List<GameObject> inventoryUIElements;
    public RectTransform allInventorySlots;

    public RectTransform dupInventorySlots;

    public List<GameObject> combatInventorySlots;

    public bool combatSlotFillStart;

    /// <summary>
    /// Two integers that both default to 0. No relation between them is enforced here.
    /// </summary>
    public int combatSlotStartNum;
    public int combatSlotFillNum;

    public Button combatDownTab;
    public Button combatUpTab;
    

    public GameObject sortingMenu;

    /// <summary>
    /// Sprite list read by index. Its order is the one set in the Inspector.
    /// </summary>
    public List<Sprite> expandButtons;

    public List<RectTransform> borderUIElements;
    public List<GameObject> achievementElements;
    public List<GameObject> settingsPreferencesElements;
    public List<GameObject> settingsUIElements;
    public List<GameObject> creditsUIElements;
    public List<GameObject> combatResolutionUIElements;
    public List<GameObject> monsterStatisticsUIElements;
    public List<GameObject> recipeUIElements;
    public List<GameObject> detailedUIInfoUIElements;
    public List<GameObject> tutorialUIInfoUIElements;
    public List<GameObject> questUIElements;
    public List<GameObject> instructionsUIElements;
    public List<GameObject> skillsPanelUIElements;
    public List<GameObject> formationUIElements;
    public List<GameObject> campingUIElements;
    public List<GameObject> stashInventoryElements;

    public Transform popUpGem;

    public GameObject charSelectMenu;
    public GameObject locationSelectMenu;
    public GameObject characterCreationUI;

    public List<GameObject> giveItemUIElements;

    public GameObject saveLoadTab;
    public RectTransform saveLoadRect;
    public Text saveLoadText;

    public GameObject loadingScreen;
    public GameObject loadingScreenSplit;

    

    public GameObject cascadingEnemiesHolder;
    public GameObject cascadingEnemiesBlank;

    public Image sellMagicalCheck;
    public Image nonVendorCheck;

    public bool inventoryToggle;
    public bool creditsToggle;
    public bool settingsToggle;
    public bool combatResolutionToggle;
    public bool monsterStatisticsToggle;
    public bool questsToggle;
    public bool recipesToggle;
    public bool skillsPanelToggle;
    public bool campingToggle;
    public bool formationToggle;
    public bool joystickToggle;
    public bool stashInventoryToggle;
    public bool giveItemToggle;

    public bool sellMagical;
    public bool sellNonVendor;

    //bools
    public bool duplicateOpen;
    public bool stashIsOpen;

    public bool closedStashWithButton;
    public bool switchingCharacter;

    /// <summary>
    /// Plain int that starts at 0, kept apart from the partyGoldBox text display.
    /// </summary>
    public int stashGold;

    public Vector3 alertStartPos;

    public string monsterName;

    public GameObject itemFloating;

    //BODY SLOT TEXT INDICATORS
    public int currentBodySlotInt;

    /// <summary>
    /// One Image per body slot, twelve in all. Each is assigned separately, and currentBodySlotInt
    /// above is a bare int with no declared range tying it to them.
    /// </summary>
    public Image ItemBackSlot;
    public Image ItemHeadSlot;
    public Image ItemNeckSlot;
    public Image ItemWeaponSlot;
    public Image ItemChestSlot;
    public Image ItemShieldSlot;
    public Image ItemBookSlot;
    public Image ItemWaistSlot;
    public Image ItemHandsSlot;
    public Image ItemTrinketSlot;
    public Image ItemFeetSlot;
    public Image ItemFingerSlot;



    public PopUpChatController popUpChatter;



    //ITEM SLOTS
    [Header("SHARED ITEMS")]
    public GameObject slotTemplate;
    /// <summary>
    /// The template GameObject and its RectTransform are separate references. The RectTransform has
    /// to be assigned to the same object's transform by hand for the two to agree.
    /// </summary>
    public RectTransform slotTemplateRect;
    public GameObject dummySlot;

    /// <summary>
    /// Parallel inventory lists for the main and duplicate views. Their lengths are not tied
    /// together here, so they have to be kept aligned by hand when slots are added or removed.
    /// </summary>
    public List<GameObject> ItemInvSlot;
    public List<GameObject> DupItemInvSlot;
    public List<Image> ItemInvSlotImage;
    public List<Image> ItemInvParentSlotImage;
    public List<Image> DupItemInvSlotImage;
    public List<Image> DupItemInvParentSlotImage;
    public Transform sharedItemsHolder;
    public Transform giveItemsHolder;

    public Transform shopItemsHolder;
    public List<Image> shopItemSlots;
    public int shopItemStartNum;
    public Transform shopItemInfoHolder;
    public List<GameObject> shopBackgrounds;
    public Transform defaultItemInfoHolder;

    public RectTransform sharedItems;
    public GameObject giveItemCloseButton;
    public GameObject giveItemButton;

    public Button closeShopButton;
    public Button returnToTalkButton;
    /// <summary>
    /// Image lists for stash and formation slots. They are non-null after loading but may be empty.
    /// </summary>
    public List<Image> stashSlots;
    public List<Image> formationSlots;

    public List<GameObject> ingredientSlots;
    public Image subChestOverlay;
    public Image chestOverlay;
    //FIGHT LOOT STASH
    public List<GameObject> stashItems;

    public Transform item1Loc;
    public Transform item2Loc;

    public GameObject tempItem1;
    public GameObject tempItem2;

    public string currentCharacterName;
    public string previousCharacterName;
    public GameObject currentCharacter;
    public GameObject currentPlayerSlot;

    //ITEMBOX
    public string itemStatsString;
    public int itemStatsNumber;
    public int currentAbility;
    public int currentSkill;

    /// <summary>
    /// A Vector2 that defaults to (0, 0), so a drag that reads it before storing a start point
    /// would measure from the origin.
    /// </summary>
    public Vector2 dragInitialPosition;

    public int inventroySlotIterator;

    public ItemBase item1Base;
    public ItemBase item2Base;

    /// <summary>
    /// Inventory indices that default to 0, which is also a valid first index. A value of 0 alone
    /// therefore cannot tell an unset entry from the first slot.
    /// </summary>
    public int invItemNum1;
    public int invItemNum2;

    public bool firstItemWasInInv;
    public bool secondItemWasInInv;

    public int rememberItemInvNum;

    /// <summary>
    /// Each parent is paired with a sibling index. Transform.SetSiblingIndex counts position among
    /// one parent's children, so an index only means something together with its own parent.
    /// </summary>
    public Transform firstItemParent;
    public int firstItemSiblingIndex;
    public Transform secondItemParent;
    public int secondItemSiblingIndex;

    /// <summary>
    /// Float adjustment that defaults to 0.
    /// </summary>
    public float widthFixer;

    //STAT DETAILS
    [Header("HIGHLIGHTERS")]
    //new items display
    public GameObject itemHighlighter;

    public GameObject characterHighlighter;

    public Transform highlightHolder;

    public GameObject levelUpHighlighter;

    public GameObject availabilityHighlighter;

    public Transform questAlertHolder;
    public GameObject alertHighlighter;

    public GameObject abilityButtonHighlighter;

    

    

    /// <summary>
    /// Transform positions read by list index. Their order comes from the Inspector.
    /// </summary>
    public List<Transform> allIconPositions;

    /// <summary>
    /// Sliders clamp to their own min and max. A value assigned past those limits is shown at the
    /// limit.
    /// </summary>
    public Slider characterEXPSlider;
    public Slider characterHPSlider;
    public Slider characterMPSlider;


    /// <summary>
    /// Stat text boxes. Each holds whatever string was saved until it is overwritten, so a stale
    /// value stays visible until the next write.
    /// </summary>
    public Text characterNameBoxText;
    public Text characterNameBoxText2;
    public Text characterLVLBoxText;
    public Text characterSTRBoxText;
    public Text characterAGIBoxText;
    public Text characterSPIBoxText;
    public Text characterMNDBoxText;
    public Text characterRESBoxText;
    public Text characterSPDBoxText;
    public Text characterArmorRatingBoxText;
    public Text characterTotalDefenseBoxText;
    public Text characterEXPBoxText;
    public Text characterHPBoxText;
    public Text characterMPBoxText;
    public Text characterToHitBoxText;
    public Text characterDodgeBoxText;
    public Text characterWillpowerBoxText;
    public Text secondaryCharWillpowerBoxText;
    public Text characterReflexBoxText;
    public Text secondaryCharReflexBoxText;
    public Text characterInitiativeBoxText;
    public Text characterMovementRateBoxText;

    public GameObject secondaryIndicatorHolder;
    public GameObject tertiaryIndicatorHolder;

    /// <summary>
    /// Secondary versions of the stat boxes above. These are separate Text references, so each pair
    /// is written independently.
    /// </summary>
    public Text secondaryCharSTRBoxText;
    public Text secondaryCharAGIBoxText;
    public Text secondaryCharSPIBoxText;
    public Text secondaryCharMNDBoxText;
    public Text secondaryCharRESBoxText;
    public Text secondaryCharSPDBoxText;
    public Text secondaryCharArmorRatingBoxText;
    public Text secondaryCharTotalDefenseBoxText;
    public Text secondaryCharToHitBoxText;
    public Text secondaryCharDodgeBoxText;
    public Text secondaryCharInitiativeBoxText;
    public Text secondaryCharMovementRateBoxText;

    /// <summary>
    /// Two sets of fifteen resistance text boxes, primary then secondary, with matching names.
    /// </summary>
    [Header("RESISTANCES")]
    public Text characterResistPhysicalBoxText;
    public Text characterResistFearBoxText;
    public Text characterResistMindBoxText;
    public Text characterResistMagicBoxText;
    public Text characterResistEarthBoxText;
    public Text characterResistFireBoxText;
    public Text characterResistIceBoxText;
    public Text characterResistShockBoxText;
    public Text characterResistPoisonBoxText;
    public Text characterResistAcidBoxText;
    public Text characterResistSlashingBoxText;
    public Text characterResistPiercingBoxText;
    public Text characterResistBluntBoxText;
    public Text characterResistEvilBoxText;
    public Text characterResistAlterationBoxText;

    public Text secondaryCharResistPhysicalBoxText;
    public Text secondaryCharResistFearBoxText;
    public Text secondaryCharResistMindBoxText;
    public Text secondaryCharResistMagicBoxText;
    public Text secondaryCharResistEarthBoxText;
    public Text secondaryCharResistFireBoxText;
    public Text secondaryCharResistIceBoxText;
    public Text secondaryCharResistShockBoxText;
    public Text secondaryCharResistPoisonBoxText;
    public Text secondaryCharResistAcidBoxText;
    public Text secondaryCharResistSlashingBoxText;
    public Text secondaryCharResistPiercingBoxText;
    public Text secondaryCharResistBluntBoxText;
    public Text secondaryCharResistEvilBoxText;
    public Text secondaryCharResistAlterationBoxText;

    //BUTTONS
    [Header("WEAPONS / ARMOR / ITEMS")]
    //add slot
    public GameObject spellSlotAddButton;
    public GameObject spellLegend;
    public Text tierInfo;
    public GameObject spellLock;
    public Transform spellLockHolder;

    /// <summary>
    /// Button references kept next to plain GameObject buttons. Interactable state applies only to
    /// the Button-typed ones.
    /// </summary>
    public Button equipButton;
    public Button unequipButton;
    public GameObject consumeButton;
    public GameObject identifyButton;
    public GameObject compareButton;
    public GameObject markedForSaleButton;
    public GameObject shopMarkedForSaleButton;
    public GameObject markForSaleButton;

    public bool canCompare;

    /// <summary>
    /// Slider paired with a ButtonTimer. The two are assigned separately.
    /// </summary>
    public Slider identifySlider;
    public ButtonTimer identifyButtonTimer;

    public Image itemIcon;
    public Text unifiedInfoBox;
    public Text unifiedShopInfoBox;
    public Text weaponNameBoxText;
    public Text materialBoxText;

    public Image enchantTemplate;
    public Transform enchantHolder;

    //BUTTONS
    [Header("SHOP INFO BOXES")]
    //shop buttons
    public Image shopItemIcon;

    public GameObject shopReqBox;
    public GameObject shopReqHolder;
    public Text shopWeaponNameBoxText;
    public Text shopMaterialBoxText;
    public Text shopPriceBoxText;

    public GameObject sortSellableObject;

    /// <summary>
    /// Shop buttons, each assigned in its own Inspector slot.
    /// </summary>
    public Button shopBuyButton;
    public Button shopSellButton;
    public Button shopSellLock;
    public Button shopSellStackButton;
    public Button shopSellDiscountButton;


    public GameObject selectNumberGroup;
    public Text selectNumberDisplay;

    public Transform buyAmountGroup;
    public Transform sellAmountGroup;

    /// <summary>
    /// Coroutine handle that is not serialized and starts null.
    /// </summary>
    public IEnumerator priceFlash;

    //Shop Navigation
    public Button buySellButton;
    public Button servicesButton;
    public Button sellAllButton;
    /// <summary>
    /// A list of service buttons plus two single dynamic buttons. The singles are not members of
    /// the list unless they are added to it.
    /// </summary>
    public List<Button> serviceButtons;
    public Button dynamicServiceButton;
    public Button dynamicTrainButton;
    public Transform serviceButtonHolder;

    public GameObject trainSetup;
    public GameObject brewSetup;
    public Text trainSkillText;
    public Text skillNameBox;
    public Text partyGoldAmt;
    public Text trainGolReq;
    public Button trainButton;
    /// <summary>
    /// Training level bounds that both default to 0. Nothing here keeps min at or below max.
    /// </summary>
    public int minTrainLvl;
    public int maxTrainLvl;

    [Header("ENEMY INFO BOXES")]
    //enemy info
    public GameObject enemyStaticSlot;
    public GameObject enemyNameBox;
    public GameObject enemyTypeBox;
    public GameObject enemyHPBox;
    public GameObject enemyMPBox;
    public GameObject enemyInitiativeBox;

    public GameObject enemyWeaponNameBox;
    public GameObject enemyWTypeDTypeBox;
    public GameObject enemyDMGBox;
    public GameObject enemyRangeBox;
    public GameObject enemyDefenseBox;
    public GameObject enemyKillsBox;

    /// <summary>
    /// Frame sprite lists read by index. Their order must match whatever index chooses a frame.
    /// </summary>
    public List<Sprite> itemMaterialFrames;
    public List<Sprite> itemEnchantedMaterialFrames;
    public List<Sprite> uniqueFrames;


    [Header("SKILLS")]
    //FIGHT LOOTING
    public GameObject combatResolutionTextBox;

    public Text stashGoldText;

    //SKILL PAGE
    public GameObject newLineTextBox;
    public GameObject skillInfoButton;
    public Image damageIcon;
    public Transform damageIconHolder;

    public GameObject skillInformationBox;

    public GameObject passiveGroup;

    public GameObject combatGroup;
    public GameObject combatSkillsHolder;
    public List<Button> combatSkillsButtons;
    public GameObject skillsHolder;

    public GameObject quickSlotGroup;
    public GameObject quickSlotHolder;
    public List<GameObject> combatQuickButtons;

    public Text skillInformationBoxText;
    public Text abilityLevelBoxText;
    public Text abilityLevelBox2Text;
    public Text skillTypeBoxText;
    public Text skillNameBoxText;
    public Text skillDescriptionBoxText;
    public Text skillCostBoxText;
    public Text teamLeaderInfoBox;
    public Text teamLeaderTotalBox;

    public Image fillIcon;

    public Transform statIconHolder;
    public GameObject newIconBox;

    public GameObject abilitySpellIcon;

    //RECIPES
    [Header("RECIPES")]
    public GameObject recipeBackButton;
    public GameObject individualRecipeDisplay;
    public GameObject allRecipeDisplay;
    public bool showPotionRecipe;
    public Button recipePageUpButton;
    public Button recipePageDownButton;
    /// <summary>
    /// Page start index that begins at 0, with the page buttons declared beside it.
    /// </summary>
    public int recipeStartNum;
    public GameObject showPotionRecipeCheckBox;
    public GameObject showAllRecipeCheckBox;
    public GameObject recipeNameSetup;
    
    public Transform recipeNameHolder;
    
    public Image recipeNameImage;
    public Text recipeNameText;
    public Button recipeNameButton;
    public GameObject allRecipeNewIndicator;
    public GameObject recipeNameBox;
    
    public Text recipeProductAmount;
    public GameObject recipeIngredientHolder;
    public int recipeNum;
    public Text recipeCountBox;
    public GameObject recipeCheckBox;
    public GameObject recipeSetup;
    public Text recipeText;
    public Image ingredientImage;
    public Image hasIngredientCircle;
    public Transform ingredientHolder;
    public GameObject newRecipeIndicator;

    //QUESTS
    [Header("QUESTS")]
    public Image questGiverImage;
    public Image questReward;
    public Text questRewardText;
    public Text questRewardNum;
    public int itemInRewards;
    public List<Button> cycleQuestItemButtons;
    public Text questExpRewardText;

    public GameObject individualQuestDisplay;
    public GameObject allQuestsDisplay;

    /// <summary>
    /// Quest filter flags that all start false, kept apart from the GameObject check boxes that
    /// display them.
    /// </summary>
    public List<GameObject> questSortBoxes;
    public bool showDoneQuests;
    public bool showFetchQuests;
    public bool showKillQuests;
    public bool showLeadQuests;
    public Button pageUpButton;
    public Button pageDownButton;
    public int questStartNum;
    public GameObject showDoneQuestsCheckBox;
    public GameObject showAllQuestsCheckBox;
    public GameObject showFetchQuestsCheckBox;
    public GameObject showKillQuestsCheckBox;
    public GameObject showLeadQuestsCheckBox;
    public GameObject questNameSetup;
    public Transform questNameHolder;
    public Image questNameImage;
    public Text questNameText;
    public Text textNamePhasesText;
    public Button questNameButton;
    public GameObject allQuestsNewIndicator;
    public GameObject questNameBox;
    public GameObject questDescriptionBox;
    public GameObject phaseHolder;
    public GameObject phaseSetup;
    public GameObject remainingSetup;
    public GameObject phaseInfoBox;
    public GameObject phaseCircle;
    public Sprite phaseCircleEmpty;
    public Sprite phaseCircleFilled;
    public GameObject questCountBox;
    public int questNum;
    public int phaseDetailNum;
    public GameObject checkBox;
    public Sprite checkedMark;
    public Sprite uncheckedMark;
    public Sprite potionSprite;
    public GameObject newIndicator;

    //LORE
    [Header("MONSTER LORE")]
    public GameObject loreTextBox;
    public GameObject loreProgressionBox;
    public GameObject loreBonusBox;
    public GameObject monsterCountBox;

    public Button monsterTraitUnlock;

    /// <summary>
    /// Float that starts at 0 unless set in the Inspector.
    /// </summary>
    public float loreTextLocationY;

    public bool showMonsterSpecies;
    public bool showMonsterType;
    public bool showMonsterBody;
    public GameObject showMonsterAllCheckBox;
    public GameObject showMonsterSpeciesCheckBox;
    public GameObject showMonsterTypeCheckBox;
    public GameObject showMonsterBodyCheckBox;

    /// <summary>
    /// Mode flags that all start false. Each is a separate bool, so nothing here stops two modes
    /// from being true together.
    /// </summary>
    public bool respeccing;
    public bool talking;
    public bool shopping;
    public bool servicing;
    public bool training;
    public bool brewing;
    public bool identifying;
    public bool consuming;
    public bool sellingAll;
    public bool sellAllDiscount;

    public bool aFloatingMenuIsOpen;

    public bool displayAbilities;
    public bool displaySpells;
    public bool displaySkills;

    public bool showingInfo;

    public bool lookingAtTraits;
    public bool buyingTraits;
    public bool lookingAtNewAbilities;

    public bool resistUp;

    /// <summary>
    /// statSlider is a single object, and statSliders is a list that starts empty when first
    /// created in the editor.
    /// </summary>
    public GameObject statSlider;

    public GameObject createdStatSliders;
    public List<GameObject> statSliders;

    public GameObject combatStatSlider;
    public Transform combatStatSlidersGroup;
    public List<Slider> combatStatSliders;
    public List<Text> sliderHPIndicators;

    /// <summary>
    /// Integer list that is serialized like the others. Duplicate IDs are not prevented by the list
    /// type.
    /// </summary>
    public List<int> allEntitiesID;
    #endregion


    /// <summary>
    /// Scaling values declared after the region ends. Each float defaults to 0 and scaleFixer to
    /// (0, 0, 0) unless set.
    /// </summary>
    public Vector3 scaleFixer;

    /// <summary>
    /// A serialized Shader reference that stays null until assigned in the Inspector.
    /// </summary>
    public Shader _defaultGUIShader; 

    

    public float scaleFix;
    public float scaleFix2;
    public float canvasScale;
    public float windowAdjustment;


    [Header("DIALOGUE")]
    public GameObject dialogueScroll;
    public GameObject alertScroll;
    public GameObject inputScroll;
    public BookController bookController;
    public GameObject dialogueBook;
    public GameObject noteScroll;
    public NoteController noteController;
    public InputController inputController;
    public ScrollController scrollController;
    public AlertController alertController;
    public InfoController infoController;

    /// <summary>
    /// Header text is shown exactly as written and has no effect at run time.
    /// </summary>
    [Header("INTERACION GameObjects")]
    //INTERACTIONS UI
    public GameObject interactionMenu;
    public GameObject inspectButton;
    public GameObject wieldTwoHandedButton;
    public GameObject collectItemsButton;
    public Sprite nullItem;
    /// <summary>
    /// Each stash GameObject is paired with a StashController field. The pairs are assigned
    /// independently, so each controller must be set to match its object.
    /// </summary>
    public GameObject currentStash;
    public StashController currentStashC;

    public GameObject firstStash;
    public StashController firstStashC;
    public GameObject secondStash;
    public StashController secondStashC;
    public StashBase stash;

    //SYSTEM TIMER START
    public GameObject systemTimerTemplate;
    public Transform systemTimerHolder;

    public GameObject blankItem;

    //VARIABLES
    public SpriteRenderer fogMaskRenderer;
    
    public GameObject playerButton;
    public GameObject skillButton;
    public GameObject abilityButton;
    public GameObject spellButton;
    public GameObject itemButton;
    public Transform skillAbilitySpellButtonHolder;
    /// <summary>
    /// Vector3 positions that default to (0, 0, 0), next to the Transform references for the
    /// outermost items.
    /// </summary>
    public Vector3 firstItemSpellLoc;
    public Vector3 lastItemSpellLoc;
    public Transform leftMostItem;
    public Transform rightMostItem;
    public Transform playerButtonHolder;
    /// <summary>
    /// Lists of base objects that load non-null but may be empty.
    /// </summary>
    public List<SkillBase> skillBase;
    public List<AbilityBase> abilityBase;

    public List<SpellBase> spellBase;
    public SpellBase currentSpell;

    [Header("FIRST AID")]
    public GameObject aidGroup;

    /// <summary>
    /// First-aid references. The hero, holder, aider and button are each separate fields.
    /// </summary>
    public GameObject assignedFAHero;
    public Transform fAHeroHolder;
    public GameObject firstAider;
    public RectTransform firstAidButton;

    [Header("KEEP WATCH")]
    public GameObject watchGroup;
    public GameObject assignedKWHero;
    public Transform kWHeroHolder;
    public GameObject keepWatcher;
    public RectTransform keepWatchButton;

    [Header("PLAY MUSIC")]
    public GameObject assignedPMHero;
    public Transform pMHeroHolder;
    public GameObject musicPlayer;
    public RectTransform playMusicButton;

    [Header("SURVIVAL")]
    public GameObject campLeader;

    /// <summary>
    /// Defaults to 0 when not set in the Inspector.
    /// </summary>
    public float spellAbilityButtonScale;


    /// <summary>
    /// Header label only. The RectTransform list under it is serialized like the other lists.
    /// </summary>
    [Header("UI Backgrounds")]
    public List<RectTransform> backgroundsToScale;

    /// <summary>
    /// Header label only. The ParticleSystem under it is a plain scene reference.
    /// </summary>
    [Header("Particle Systems")]
    public ParticleSystem musicParticles;

    /// <summary>
    /// Coroutine handle and a flag. The enumerator is not serialized and starts null, while the
    /// bool is serialized and starts false.
    /// </summary>
    public IEnumerator moveSkillsIE;
    public bool skillsMoving;

}
