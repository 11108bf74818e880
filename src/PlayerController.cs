/*
 * Drives the hero character every frame. It turns keyboard, mouse, touch and thumbstick input into
 * waypoints in movementList, using straight-line moves, FindPathing routes or stick-direction
 * steps, walks the transform toward pos, and leaves a breadcrumb trail in followList for the
 * party. The same Update rolls awareness checks against nearby secrets, toggles, stashes and
 * monsters. It also starts LoadBattle when a monster touches the hero or a living follower, makes
 * monsters flee, fires walk-on triggers and clears fog through DetectFog and InstantFogDetection.
 * LateUpdate handles work that must follow movement: the sprite mask frame, shop tab sliding, the
 * F5 and F9 slot-10 keys, and a temporary enlarge-and-raise of entities with non-zero forcedBrute,
 * which Update removes at its end. The first instance to wake persists across scene loads, and the
 * shared state lives on objects reached through Tracker.ST and SceneController.sceneController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Audio;
using System.IO;
public class PlayerController : MonoBehaviour {
    public Database database;
    public MessageQueuer messageQueuer;
    /// <summary>
    /// Vertical distance between the second and third children of the shop tab mover, measured once
    /// in Start. While the shop tab is active, LateUpdate slides the tab toward Screen.height minus
    /// this value.
    /// </summary>
    public float shopTabDistanceToDrop;
    public FindPathing findPaths;
    public Camera mainCamera;
    public CameraController camController;
    public FixedJoystick fixedJoystick;
    /// <summary>
    /// Per-axis limit on the reach of one stick or keyboard step. JoyStickDirectionMove clamps each
    /// component of the normalized direction to plus or minus this value, so a straight-right push
    /// targets a point 0.56 units ahead and a diagonal (0.707, 0.707) becomes (0.56, 0.56).
    /// </summary>
    public float tempNum = 0.56f;
    /// <summary>
    /// Detour angles in degrees, tried when the direct stick step is blocked. JoyStickDirectionMove
    /// resets them on each call and picks their signs from the stick quadrant. The first detour
    /// turns 30 degrees one way and the second 60 degrees the other way, both measured from the
    /// original stick direction.
    /// </summary>
    private float changeAngle1 = -30f;
    private float changeAngle2 = 60f;

    public PartyController partyController;

    public UIController uiController;

    GameObject unitGameObject;

    public LoadNewArea loadNewArea;
    /// <summary>
    /// Current target of the transform. Update steps toward it with Vector3.MoveTowards at
    /// moveSpeed. Reaching it, either by exact equality or within distanceVariance when cornerFree
    /// is set, advances to the next waypoint. Waypoint code writes z = -1 into it.
    /// </summary>
    public Vector3 pos;
    public Vector3 lastPos;
    public Vector3 lightPos;
    public Vector3 bigPos;
    public GameObject shadowingLight;
    public GameObject tempLight;
    /// <summary>
    /// Recomputed in each Update from baseSpeed, slowDown and the lead character's totalSPD, then
    /// copied into every party controller's followSpeed. anim.speed is set to moveSpeed / 3.5, so
    /// the walk cycle plays at its authored rate at 3.5 units per second.
    /// </summary>
    public float moveSpeed = 3.5f;
    public float baseSpeed = 3.5f;

    /// <summary>
    /// Subtracted in every branch of the speed formulas in Update and JoyStickDirectionMove. A
    /// positive value slows the hero and, through followSpeed, the whole party.
    /// </summary>
    public float slowDown;

    public Animator anim;

    public GameObject childObj;

    public GameObject torchImage;

    public GenerateMonsterRoster generateMonsterRoster;

    public CircleCollider2D characterDetector;

    public ToggleLight toggleLight;

    public GameVariables gameVariables;

    /// <summary>
    /// Waypoint queue, consumed from the end toward index 0. walkCounter indexes the next waypoint
    /// and is decremented on each arrival, so movementList[0] is the final destination. Update
    /// compares the position with that entry to fire a pending interaction. Start seeds one entry
    /// so index 0 exists from the first frame.
    /// </summary>
    public List<Vector2> movementList = new List<Vector2>();

    public List<Vector2> addToFollowList = new List<Vector2>();

    /// <summary>
    /// Breadcrumb trail for followers, newest first. Update inserts the position at index 0 each
    /// time distanceThreshold has been walked and trims the list to 25 entries by dropping from the
    /// end.
    /// </summary>
    public List<Vector2> followList = new List<Vector2>();

    /// <summary>
    /// Walking distance between breadcrumbs. At 0.25, one unit of walking drops about four entries
    /// into followList, so the 25-entry cap holds roughly the last six units of path.
    /// </summary>
    public float distanceThreshold = 0.25f;

    public EntityController myEntityController;

    public EntityController petController;
    public SceneController sceneController;
    public GameObject playerCollider;
    public BoxCollider2D myCollider;
    /// <summary>
    /// Set when the contact check in Update starts LoadBattle. That check requires it to be false,
    /// so a monster still touching the hero on later frames cannot start a second battle.
    /// StealthBypass also skips its fade-in coroutines while it is true.
    /// </summary>
    public bool enteringBattle;
    public Vector2 playerTestLoc = Vector2.zero;
    public Vector2 tileTestLoc = Vector2.zero;
    /// <summary>
    /// Radius in world units for SecretsSpotCheck and TogglesSpotCheck. When the party has any
    /// spotSecrets bonus, the measured distance to a secret is reduced by 1, so secrets count as in
    /// range up to spotDistance + 1.
    /// </summary>
    public float spotDistance = 5;
    public bool manualSearch;
    public bool settingsValidity;
    public float manualSearchTicker;

    public DayNightController dnController;

    public GameObject buffHolder;
    public GameObject buffLocationHolder;

    /// <summary>
    /// Static, so it survives scene loads and is shared by every copy of this component. The first
    /// copy to run Awake sets it and persists. Any copy that wakes later sees it true and destroys
    /// its own GameObject.
    /// </summary>
    static bool playerExists;
    /// <summary>
    /// Keeps a single hero across scene changes. Only the persisting copy loads the atlas into
    /// mySprites, which LateUpdate indexes by animation frame number. lightPos is assigned in both
    /// branches, including on a copy that is about to be destroyed.
    /// </summary>
    private void Awake() {
        if (playerExists == false) {
            playerExists = true;
            DontDestroyOnLoad(this.transform.gameObject);
            mySprites = Resources.LoadAll<Sprite>("Characters/Lannon_atlas_1");
        }
        else {
            Destroy (gameObject);
        }
        // Resting local offset of shadowingLight while the torch is lit. CheckFlip later rewrites
        // its x from the side the torch image is on, and Update eases the light toward it.
        lightPos = new Vector3(0,-0.095f,0.1f);
    }

    /// <summary>
    /// Fetched on every enable rather than once, so the reference is taken again whenever the
    /// object is re-enabled.
    /// </summary>
    private void OnEnable(){
        partyController = Tracker.ST.partyController;
    }
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myShadowSpriteRenderer;
    public SpriteRenderer myFakeRimLighterRenedrer;

    public FakeRimLighting myRimLighting;
    public SpriteMask mySpriteMask;
    public SpriteRenderer lightSpell;

    private int checkMask;
    private int clickPointX;
    private int clickPointY;
    public bool currentlyMoving;
    public bool movingInStraightLine;
    public Vector2 clickPointFloat;
    public Vector2Int clickPointInt;
    /// <summary>
    /// Index of the next waypoint in movementList. -1 means no waypoints remain; reaching the
    /// target in that state runs the idle step, which sets -2 so idling is applied once rather than
    /// every frame.
    /// </summary>
    public int walkCounter;
    private bool delayedMoveReset;
    private Vector3 walkPosition;
    public Vector2 posVec2;
    public Vector3Int playerPos;
    public Vector3Int testPosInt;
    /// <summary>
    /// Set by GoToLocation and TimelineMove once a route is built, so the trailing CheckFlip turns
    /// the hero toward the route's last entry. GoToLocation clears it on exit.
    /// </summary>
    private bool newDestinationInitiated;
    public bool doNotMove;
    public bool dropFollowSpots;
    public double distanceChecker;
    private int animationNumber;
    /// <summary>
    /// Masks assigned in Start. spotMask blocks line of sight in EnemySpotCheck. ignoreMask and
    /// joyMask mark impassable ground for click and stick movement. monsterIgnoreMask rejects flee
    /// spots. fogMask and scanMask drive the fog and visibility casts.
    /// </summary>
    private int spotMask;
    public int ignoreMask;
    public int monsterIgnoreMask;
    public int joyMask;
    public int fogMask;
    public int scanMask;
    public TileBase isThereATile;
    /// <summary>
    /// Timers advanced by deltaTime in Update. spotTicker fires the secret, toggle and enemy
    /// awareness rolls every 0.5 s. rapidTicker fires the stash roll every 2 s. Each resets to 0
    /// after firing.
    /// </summary>
    public float spotTicker;
    public float rapidTicker;
    public float partySpot;
    public float abilityTicker;
    public float flipXTicker;
    public float dontWakeTimer;
    public float partyStealth;
    public bool hiddenBeforeCombat;
    public List<Sprite> stealthSprites;
    /// <summary>
    /// Filled in Awake from Resources. LateUpdate hands mySpriteMask the entry whose index equals
    /// the frame number parsed from the current sprite's name, so the array order must match those
    /// numbers.
    /// </summary>
    public Sprite[] mySprites;
    public float fleeDistance;
    private string strToCut;
    private string[] strCut;
    /// <summary>
    /// Counts down by deltaTime every Update, and contact only starts combat while it is below 0. A
    /// large value such as the 9999 set by the Shift+O key disables contact combat. While it is
    /// above 0.25, followList records a breadcrumb after as little as 0.01 units of movement.
    /// </summary>
    public float combatSafety;
    public Tilemap checkThisTilemap;
    /// <summary>
    /// distanceVariance is the arrival tolerance, used only while cornerFree is true.
    /// TestForCorners sets it to 0.7 when the line from a probe beside the hero to the next
    /// waypoint is clear and to 0 when blocked, so on open ground the hero turns toward the next
    /// waypoint early.
    /// </summary>
    [Header("CORNER HANDLING")]
    public float distanceVariance;
    public bool cornerFree;
    public float distToTarget;
    /// <summary>
    /// Throttles movement while the mouse is held. GoToLocation adds 2, every Update subtracts 1,
    /// and both click handlers require a value below 2. Starting from 0 with the button held, calls
    /// land on frames 1, 2 and 3, frame 4 is skipped at 2, and after that a call lands every second
    /// frame.
    /// </summary>
    public int clickDamper;
    /// <summary>
    /// Set to 2 by StopPlayerMovement and decremented each Update. A mouse release only sets a
    /// destination when this is 0 or below, so releases are ignored until two decrements have
    /// passed.
    /// </summary>
    public int upClickDamper;
    /// <summary>
    /// Grows by deltaTime each Update and is reset to 0 when a DetectFog run finishes. DetectFog
    /// exits at once while it is below 0.1, which limits new scans to about one per tenth of a
    /// second.
    /// </summary>
    private float fogDamper;
    private Vector2 numberToAdd;
    private RaycastHit2D hit;
    /// <summary>
    /// While true, holding the button, releasing it and the press highlighter all leave the hero's
    /// route unchanged.
    /// </summary>
    public bool actionWalkLock;
    /// <summary>
    /// Pending interactions, stored as a flag plus target per kind. When the hero stands on
    /// movementList[0], Update sets the target's proxy flag, calls its OnMouseDown and clears the
    /// pair. While any flag is set, GoToLocation accepts a blocked destination tile, pathfinding
    /// stops short, and MoveInStraightLine stops one unit before the point.
    /// </summary>
    public bool moveToTalk;
    public bool moveToOpenDoor;
    public bool moveToExit;
    public bool moveToStash;
    public bool moveToTrap;
    public bool moveToKiosk;
    public EntityController moveToTalker;
    public DoorController moveToThisDoor;
    public LoadNewArea moveToThisExit;
    public StashController moveToThisStash;
    public TrapController moveToThisTrap;
    public KioskController moveToThisKiosk;
    public float test1;
    public float test2;
    public float test3;
    public float test4;
    public float test5;
    public float test6;
    public int tempNoCloseDropdown;
    /// <summary>
    /// When set, Update copies this object's position into pos every frame, so the hero keeps
    /// walking after it while it moves.
    /// </summary>
    public GameObject targetMatch;
    /// <summary>
    /// True while movement keys drive fixedJoystick.direction. When every movement key is released,
    /// Update stops the hero, resets the joystick state and clears this flag.
    /// </summary>
    public bool keyboardMovement;
    /// <summary>
    /// Set to 1 on a press in the left quarter of the screen and decremented every Update. With the
    /// dynamic thumbstick on, a release only moves the hero once it has dropped to 0 or below.
    /// </summary>
    public int pressDamper = 1;

    // Start is called before the first frame update
    public void Start() {
        // References are resolved through Tracker.ST and SceneController rather than the
        // inspector, so those objects must already exist when the first frame begins.
        childObj.SetActive(true);
        database = Tracker.ST.database;
        messageQueuer = Tracker.ST.messageQueuer;
        gameVariables = Tracker.ST.gameVariables;
        generateMonsterRoster = Tracker.ST.generateMonsterRoster;
        sceneController = SceneController.sceneController;
        // Takes the fourth child of the main camera, so the camera's child order must keep that
        // object at index 3.
        playerCollider = mainCamera.transform.GetChild(3).gameObject;
        checkMask = LayerMask.GetMask("ExitLayers");
        dnController = Tracker.ST.dayNightController;
        spotMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");
        ignoreMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "HeroBlocker");
        monsterIgnoreMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX");
        joyMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "HeroBlocker");
        fogMask = LayerMask.GetMask("Fog");
        scanMask = LayerMask.GetMask("Ceiling", "Fog");
        unitGameObject = gameObject;
        torchImage = Tracker.ST.torchImage.gameObject;
        pos = transform.position;
        Vector2Int initPos = new Vector2Int(0, 0);
        // Seeds the queue so movementList[0] can be read before any route exists. With walkCounter
        // at -1, the first arrival test in Update takes the idle path.
        movementList.Add(initPos);
        walkPosition = new Vector3(0,0,0);
        walkCounter = -1;
        // Samples the tile 0.4 units below the transform, the same offset Update uses after each
        // step and on the idle step.
        myEntityController.CheckTileType(transform.position - new Vector3(0, 0.4f, 0));
        // Measured once. A later change to the shop tab layout is not picked up until Start runs
        // again.
        shopTabDistanceToDrop = Vector2.Distance((Vector2)Tracker.ST.uiController.shopTabMover.transform.GetChild(1).transform.position, (Vector2)Tracker.ST.uiController.shopTabMover.transform.GetChild(2).transform.position);
    }

    public bool setLastSprite;
    void LateUpdate() {
        Tracker.ST.gameVariables.CheckMouseMovement();
        SetCharacterLayer();
        // Mirrors the outline's visibility, and below it the outline color, from the first party
        // controller, so the hero's outline always matches that character's outline.
        myEntityController.outlinerSpriteRenderer.gameObject.SetActive(Tracker.ST.partyController.allCharacterControllers[0].outlinerSpriteRenderer.gameObject.activeSelf);
        if (myEntityController.outlinerSpriteRenderer.gameObject.activeSelf) {
            myEntityController.outlinerSpriteRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, Tracker.ST.partyController.allCharacterControllers[0].outlinerSpriteRenderer.material.GetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor));
        }
        // Reads the frame number from the end of the sprite name. For a name ending "walk_7", the
        // last four characters are "lk_7", splitting on '_' leaves "7", and mySprites[7] becomes
        // the mask. If the last piece is not a number, TryParse yields 0 and frame 0 is used.
        strToCut = mySpriteRenderer.sprite.name.Substring(mySpriteRenderer.sprite.name.Length -4);
        strCut = strToCut.Split('_');
        int.TryParse(strCut[strCut.Length-1], out animationNumber);
        mySpriteMask.sprite = mySprites[animationNumber];
        myEntityController.currentAnimationNum = animationNumber;
        // rippleTimer counts down every frame, but MakeRipples is only called while the hero is in
        // water and moving.
        myEntityController.rippleTimer -= 1 * Time.deltaTime;
        if (myEntityController.inWater && currentlyMoving) {
            myEntityController.MakeRipples();
        }

        // Lerp with factor unscaledDeltaTime × 8.5 covers about 0.14 of the remaining gap per
        // frame at 60 fps, easing in as the tab approaches. Unscaled time keeps the tab moving
        // while timeScale is 0. The return trip uses MoveTowards at a fixed 350 pixels per second.
        if (Tracker.ST.uiController.shopTabActive) {
            Tracker.ST.uiController.shopTabMover.transform.position = Vector3.Lerp(Tracker.ST.uiController.shopTabMover.position, new Vector3(Tracker.ST.uiController.shopTabMover.position.x, Screen.height - shopTabDistanceToDrop, 0), Time.unscaledDeltaTime * 8.5f);
        }
        else {
            Tracker.ST.uiController.shopTabMover.transform.position = Vector3.MoveTowards(Tracker.ST.uiController.shopTabMover.position, new Vector3(Tracker.ST.uiController.shopTabMover.position.x, Tracker.ST.uiController.shopTabStart[1], 0), Time.unscaledDeltaTime * 350);
        }
        // MoveTowards lands exactly on its target, so this equality test succeeds once the return
        // slide completes. Only then are the sub-image and the shop tab hidden.
        if (Tracker.ST.uiController.shopTabMover.transform.position[1] == Tracker.ST.uiController.shopTabStart[1]) {
            Tracker.ST.uiController.shopTabSubImage.enabled = false;
            Tracker.ST.uiController.shopTab.gameObject.SetActive(false);
        }
        else {
            Tracker.ST.uiController.shopTabSubImage.enabled = true;
        }
        // Places the torch image at the point returned by GF.CalculateSpritePosition for the
        // current sprite, and puts the sprite mask at the same local position.
        torchImage.transform.localPosition = GF.CalculateSpritePosition(myEntityController.entityStats, mySpriteRenderer, myEntityController.mySprites);
        mySpriteMask.transform.localPosition = torchImage.transform.localPosition;

        float scale = 1;
        // During combatCycler, nothing below runs: no forcedBrute enlargement, no outline flip
        // copy, no F5 or F9 keys and no repeat-spell refresh.
        if (SceneController.sceneController.combatCycler) {
            return;
        }
        // Enlarges each entity by 1 + forcedBrute and raises it by half the growth. For example,
        // forcedBrute 0.5 gives scale 1.5 and a rise of 0.25. Update undoes this at its end, so
        // rendering sees the enlarged form. wasOffsetThisFrame stops a second offset from stacking
        // when Update returned early and never removed the first.
        for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++) {
            scale = 1 + SceneController.sceneController.allEntities[i].entityState.forcedBrute;
            if (scale > 1 && !SceneController.sceneController.allEntities[i].combatController.wasOffsetThisFrame) {
                if (SceneController.sceneController.allEntities[i]) {
                    SceneController.sceneController.allEntities[i].transform.localScale = new Vector3(scale, scale, 1);
                    SceneController.sceneController.allEntities[i].transform.position += new Vector3(0, (scale - 1)/2, 0);
                    SceneController.sceneController.allEntities[i].waterOverlay.transform.localScale = new Vector3(1, scale, 1);
                    SceneController.sceneController.allEntities[i].combatController.wasOffsetThisFrame = true;
                }
            }
        }
        // Copies the hero's horizontal flip to the outline, so the outline faces the same way as
        // the sprite.
        myEntityController.outlinerSpriteRenderer.flipX = mySpriteRenderer.flipX;

        // F5 and F9 are ignored while the text input panel is open.
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf == false) {
            // The quick-save checks run in order: settings button shown and settings closed, not
            // in dialogue that forbids settings, no input scroll, no combat cutscene and no scroll
            // panel. Spell casting is cancelled and an open stash closed before the clicking and
            // party-spreading checks, so those two happen even when the save is then skipped.
            if (Input.GetKeyDown("f5")) {
                if (Tracker.ST.uiController.inputController.gameObject.activeSelf || Tracker.ST.uiController.disarmController.gameObject.activeSelf) {
                    return;
                }
                if (Tracker.ST.uiController.upperLeftButtons[0].gameObject.activeSelf == true && Tracker.ST.uiController.settingsUIElements[0].gameObject.activeSelf == false ) {
                    if (SceneController.sceneController.dialogueOpen == true && Tracker.ST.uiController.scrollController.allowSettings == false) {
                        return;
                    }
                    if (Tracker.ST.uiController.inputScroll.gameObject.activeSelf) {
                        return;
                    }
                    if (SceneController.sceneController.cutsceneWithCombat) {
                        return;
                    }
                    if (Tracker.ST.uiController.scrollController.gameObject.activeSelf) {
                        return;
                    }
                    print("Canceling Spell Casting from Toggle Settings");
                    Tracker.ST.spellDetails.CancelSpellsCasting();
                    if (Tracker.ST.uiController.currentStashC != null) {
                        Tracker.ST.uiController.CloseStash();
                    }
                    
                    if (sceneController.disableAllClicking || partyController.spreading) {
                        return;
                    }
                    if (Tracker.ST.uiController.inputController.gameObject.activeSelf) {
                        return;
                    }
                    Tracker.ST.uiController.loadingScreen.SetActive(false);
                    // Writes to slot 10 without disturbing the player's chosen slot. With
                    // _savedIndex 3, it becomes 10 for SaveData and is then set back to 3.
                    Tracker.ST.database.autoSaving = true;
                    Tracker.ST.database._savingOrLoading = "Save";
                    int tempIndex = Tracker.ST.database._savedIndex;
                    Tracker.ST.database._savedIndex = 10;
                    Tracker.ST.database.SaveData();
                    Tracker.ST.database._savedIndex = tempIndex; 
                }
            }
            // Mirrors the F5 checks, except that clicking and spreading are tested before spell
            // casting is cancelled. Loading only proceeds when the slot-10 file exists at
            // currentDataPath + SAVE_FILE + "10" + FILE_EXTENSION.
            if (Input.GetKeyDown("f9")) {
                
                if (Tracker.ST.uiController.inputController.gameObject.activeSelf) {
                    return;
                }
                if (Tracker.ST.uiController.upperLeftButtons[0].gameObject.activeSelf == true && Tracker.ST.uiController.settingsUIElements[0].gameObject.activeSelf == false ) {
                    if (SceneController.sceneController.dialogueOpen == true && Tracker.ST.uiController.scrollController.allowSettings == false) {
                        return;
                    }
                    if (Tracker.ST.uiController.inputScroll.gameObject.activeSelf) {
                        return;
                    }
                    if (SceneController.sceneController.cutsceneWithCombat) {
                        return;
                    }
                    if (Tracker.ST.uiController.scrollController.gameObject.activeSelf) {
                        return;
                    }
                    if (sceneController.disableAllClicking || partyController.spreading) {
                        return;
                    }
                    print("Canceling Spell Casting from Toggle Settings");
                    Tracker.ST.spellDetails.CancelSpellsCasting();
                    if (Tracker.ST.uiController.currentStashC != null) {
                        Tracker.ST.uiController.CloseStash();
                    }
                    
                    if (Tracker.ST.uiController.inputController.gameObject.activeSelf) {
                        return;
                    }
                    if (File.Exists(Tracker.ST.database.currentDataPath + Tracker.ST.database.SAVE_FILE + 10 + Tracker.ST.database.FILE_EXTENSION) == true) {
                        Tracker.ST.uiController.loadingScreen.SetActive(false);
                        Tracker.ST.database.autoSaving = true;
                        Tracker.ST.database._savingOrLoading = "Load";
                        // Requests the load by setting the mode to "Load" and passing 10 to
                        // SetSaveIndex.
                        Tracker.ST.database.SetSaveIndex(10);
                    }
                }
            }
        }
        // setLastSprite is raised by the action key in Update and consumed here in the same frame,
        // after AttemptAction has run. It refreshes option 4's image, the shovel check and the
        // repeat-spell entry, then is cleared.
        if(setLastSprite) {
            Tracker.ST.uiController.actionDropdown.options[4].image = Tracker.ST.uiController.lastSpellImage;
            Tracker.ST.gameVariables.CheckForShovel();
            SetLastSpellSprite();
        }
        setLastSprite = false;
    }
    /// <summary>
    /// While escPressed is true, Escape presses are ignored; releasing Escape clears it.
    /// startedOverUI records whether the current mouse press began over UI, and the held and
    /// release handlers ignore such presses.
    /// </summary>
    public bool escPressed;
    public bool pressedOnLeft;
    public bool startedOverUI;
    /// <summary>
    /// The steps run in order: Escape and scroll wheel, chat bubbles, map key, speed, arrival
    /// interactions, debug keys, hotkeys, keyboard stick, timers, spot rolls, monster contact,
    /// watchers, waking, fleeing, triggers, the movement step, light, corners, fog, trail, waypoint
    /// advance, mouse input and finally the forcedBrute reset. Each early return skips everything
    /// after it, including that reset.
    /// </summary>
    private void Update() {
        
        if (escPressed == false && Input.GetKeyDown(KeyCode.Escape) ){
            Tracker.ST.gameVariables.AttemptEscape();
        }
        if (Input.GetKeyUp(KeyCode.Escape)) {
            escPressed =false;
        }

        //This is used to scroll the normal inventory
        SetScrollWheelNumbers();
        // The detector is enabled only for the bubble range tests below and disabled again
        // afterwards, so its bounds are read only while it is enabled.
        characterDetector.gameObject.SetActive(true);
        if (Tracker.ST.uiController.bookController.gameObject.activeSelf == false) {
            for (int s = 0; s < SceneController.sceneController.nearbyEntities.Count; s++) {
                if (SceneController.sceneController.nearbyEntities[s] == null) {
                    continue;
                }
                // Unity's object-to-bool conversion treats a missing or destroyed bubble as false,
                // so entities without one are skipped.
                if (SceneController.sceneController.nearbyEntityController[s].chatBubble == false) {
                    continue;
                }
                bool entity_WordsExist = false;
                bool entity_QuestsExist = false;
                if (SceneController.sceneController.nearbyEntityController[s].entityState.petrified == false) {
                    // Word and quest status is worked out once per entity. Both flags stay true
                    // afterwards, so these loops do not rerun every frame. Bubble sprite indexes:
                    // 0 for neither, 1 for words only, 2 for quests only, 3 for both.
                    if (SceneController.sceneController.nearbyEntityController[s].wordsChecked == false || SceneController.sceneController.nearbyEntityController[s].questsChecked == false) {
                        if (SceneController.sceneController.nearbyEntityController[s].myDialogue != null) {
                            entity_QuestsExist = SceneController.sceneController.nearbyEntityController[s].CheckForTakenQuests();
                            SceneController.sceneController.nearbyEntityController[s].questsChecked = true;
                            SceneController.sceneController.nearbyEntityController[s].CheckForNewWords();
                            int askedTheseWords = 0;
                            // askedTheseWords and totalWordss are tallied here, but only
                            // validWords decides the bubble.
                            int totalWordss = SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords.Count;
                            List<string> validWords = new List<string>();
                            for (int k = 0; k < SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords.Count; k++) {
                                validWords.Add(SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords[k]);
                                // Example with known words [a, b] and asked words [a]: a matches
                                // and is removed, and b is removed only if it is missing from
                                // _knownTopicWords. So b stays valid when it is a known topic not
                                // yet asked. If nothing has been asked yet, this inner loop does
                                // not run and every known word stays valid.
                                for (int j = 0; j < SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.beenAskedTheseWords.Count; j++) {
                                    if (SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.beenAskedTheseWords[j] == SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords[k]) {
                                        askedTheseWords += 1;
                                        validWords.Remove(SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords[k]);
                                    }
                                    else if (Tracker.ST.database._knownTopicWords.Contains(SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords[k]) == false) {
                                        validWords.Remove(SceneController.sceneController.nearbyEntityController[s].entityStats.heroBase.iKnowTheseWords[k]);
                                        totalWordss -= 1;
                                    }
                                }
                            }
                            if (validWords.Count > 0) {
                                entity_WordsExist = true;
                            }
                            
                            SceneController.sceneController.nearbyEntityController[s].wordsChecked = true;
                            
                            if (entity_WordsExist && !entity_QuestsExist) {
                                SceneController.sceneController.nearbyEntityController[s].chatBubble.mySR.sprite = Tracker.ST.gameVariables.chatBubbleSprites[1];
                            }
                            else if (!entity_WordsExist && !entity_QuestsExist) {
                                SceneController.sceneController.nearbyEntityController[s].chatBubble.mySR.sprite = Tracker.ST.gameVariables.chatBubbleSprites[0];
                            }
                            else if (!entity_WordsExist & entity_QuestsExist) {
                                SceneController.sceneController.nearbyEntityController[s].chatBubble.mySR.sprite = Tracker.ST.gameVariables.chatBubbleSprites[2];
                            }
                            else if (entity_WordsExist & entity_QuestsExist) {
                                SceneController.sceneController.nearbyEntityController[s].chatBubble.mySR.sprite = Tracker.ST.gameVariables.chatBubbleSprites[3];
                            }
                        }
                    }
                    // A bubble fades in (alphaTarget 1) only when the entity is active and
                    // visible, inside the detector's bounds, without an action alert, and while
                    // clicking is enabled. Every other case fades it to 0.
                    if (SceneController.sceneController.nearbyEntityController[s].gameObject.activeSelf && SceneController.sceneController.nearbyEntityController[s].mySpriteRenderer.enabled) {
                        if (characterDetector.bounds.Contains(SceneController.sceneController.nearbyEntities[s].transform.position) && SceneController.sceneController.nearbyEntityController[s].actionAlert == false && SceneController.sceneController.disableAllClicking == false) {
                            SceneController.sceneController.nearbyEntityController[s].chatBubble.alphaTarget = 1;

                        }
                        else {
                            SceneController.sceneController.nearbyEntityController[s].chatBubble.alphaTarget = 0;
                            
                        }
                    }
                    else {
                        SceneController.sceneController.nearbyEntityController[s].chatBubble.alphaTarget = 0;
                    }

                }
            }
        }
        characterDetector.gameObject.SetActive(false);
        Tracker.ST.abilityDetails.oreBoostTimer -= Time.deltaTime;
        if (Tracker.ST.gameVariables.haltCountdown == false) {
            // Counts down on unscaled time, so it keeps ticking during a pause, and is clamped to
            // the range 0 to 1. It is frozen while haltCountdown is set.
            Tracker.ST.gameVariables.masterTooltipCounter = Mathf.Clamp(Tracker.ST.gameVariables.masterTooltipCounter - Time.unscaledDeltaTime, 0, 1);
        }
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf == false) {                                                                             //Toggle Map
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.mapKey)) {
                Tracker.ST.gameVariables.AttemptMap();
            }
        }

        // While the map is open, nothing below runs: no movement, spotting, contact combat or
        // trigger checks, and no removal of the forcedBrute offset applied by LateUpdate.
        if (Tracker.ST.uiController.mapController.inMap == true) {
            return;
        }

        // Example: baseSpeed 3.5 is clamped to 3, slowDown is 0, and totalSPD 20 gives a bonus of
        // (20 − 10) / 10 = 1, so moveSpeed is 4. Sneaking caps the bonus at 1 and walking at 1.5,
        // and totalSPD of 10 or less gives none. While clicking is disabled, the speed is
        // baseSpeed − slowDown with no clamp and no bonus.
        if (sceneController.disableAllClicking || sceneController.clickingDeactivated) {
            moveSpeed = baseSpeed - slowDown;
        }
        else if (myEntityController.entityState.sneaking) {
            moveSpeed = Mathf.Clamp(baseSpeed, 0.5f, 3f) - slowDown + Mathf.Clamp((Tracker.ST.partyController.allCharacterStats[0].totalSPD - 10)/10, 0, 1);
        }
        else {
            moveSpeed = Mathf.Clamp(baseSpeed, 0.5f, 3f) - slowDown + Mathf.Clamp((Tracker.ST.partyController.allCharacterStats[0].totalSPD - 10)/10, 0, 1.5f);
        }
        // Arrival means exact equality with the final destination. Only the first pending kind, in
        // the order talk, door, exit, stash, trap, kiosk, fires in a frame, and its return skips
        // the rest of this Update.
        if (movementList.Count > 0) {
            if ((Vector2)transform.position == movementList[0]) {
                if (moveToTalk && moveToTalker) {
                    moveToTalk = false;
                    moveToTalker.usingProxy = true;
                    moveToTalker.OnMouseDown();
                    moveToTalker = null;
                    return;
                }
                if (moveToOpenDoor && moveToThisDoor) {
                    moveToOpenDoor = false;
                    moveToThisDoor.usingProxy = true;
                    moveToThisDoor.OnMouseDown();
                    moveToThisDoor = null;
                    return;
                }
                if (moveToExit == true && moveToThisExit != null) {
                    moveToExit = false;
                    moveToThisExit.usingMoveProxy = true;
                    moveToThisExit.OnMouseDown();
                    moveToThisExit = null;
                    return;
                }
                if (moveToStash && moveToThisStash) {
                    moveToStash = false;
                    moveToThisStash.usingProxy = true;
                    moveToThisStash.OnMouseDown();
                    moveToThisStash = null;
                    return;
                }
                if (moveToTrap && moveToThisTrap) {
                    moveToTrap = false;
                    moveToThisTrap.usingProxy = true;
                    moveToThisTrap.OnMouseDown();
                    moveToThisTrap = null;
                    return;
                }
                if (moveToKiosk && moveToThisKiosk) {
                    moveToKiosk = false;
                    moveToThisKiosk.usingProxy = true;
                    moveToThisKiosk.OnMouseDown();
                    moveToThisKiosk = null;
                    return;
                }
            }

        }
        //Sets a new post location for the player's movement
        if (targetMatch != null) {
            pos = targetMatch.transform.position;
        }

        // Debug keys and hotkeys are read only while the input panel and the key mapper are both
        // closed, so typing into them never triggers these actions.
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf == false && Tracker.ST.keyMapperController.gameObject.activeInHierarchy == false) {
            // These handlers run only in cheatMode, which the q + up + o + p key chord further
            // down switches on.
            if (gameVariables.myVariables.cheatMode) {
                // Shift+7 prints whether the object in Tracker.ST.steamManager is active and calls
                // ResetAllStats on Tracker.ST.steamAchievements.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Alpha7)) {
                    print("Steam Manager Active: " + Tracker.ST.steamManager.gameObject.activeSelf.ToString());
                    Tracker.ST.steamAchievements.ResetAllStats();
                }
                // Shift plus the mapped right key deletes the quest shown in the open quest panel.
                // For example, with three quests showing index 2, two remain and questNum clamps
                // to 1. The boxes are refilled only if any quest remains.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(Tracker.ST.keyMapperController.rightKey)) {
                    if (Tracker.ST.gameVariables.myQuests.Count > 0) {
                        if (Tracker.ST.uiController.questUIElements[0].activeSelf) {
                            Tracker.ST.gameVariables.myQuests.RemoveAt(Tracker.ST.uiController.questNum);
                            Tracker.ST.uiController.questNum = Mathf.Clamp(Tracker.ST.uiController.questNum, 0, Tracker.ST.gameVariables.myQuests.Count-1);
                            if (Tracker.ST.gameVariables.myQuests.Count > 0) {
                                Tracker.ST.uiController.FillQuestBoxes();
                            }
                        }
                    }
                }
                // Shift+N activates every child of the trigger container named
                // trigger_StopPlayerMovementGE.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("n")) {
                    for (int i = 0; i < SceneController.sceneController.containerDataHandler.triggerContainerTransform.childCount; i++) {
                        if (SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).name == "trigger_StopPlayerMovementGE") {
                            SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(i).gameObject.SetActive(true);
                        }
                    }
                }

                // Shift+Q marks every scene lookup entity removedAfterCombat, then destroys every
                // live entity, iterating backward in both loops. The first loop takes its count
                // from _lookup_entityNames but indexes _lookup_entities, so the two lists must be
                // the same length.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("q")) {
                    print("Killing All Entity");
                    for (int i = (SceneController.sceneController.thisScene._lookup_entityNames.Count - 1); i > -1; i--) {
                        SceneController.sceneController.thisScene._lookup_entities[i].removedAfterCombat = true;
                    }
                    for (int i = SceneController.sceneController.allEntities.Count - 1; i > -1; i--) {
                        if (SceneController.sceneController.allEntities[i] != null) {
                            Destroy(SceneController.sceneController.allEntities[i].gameObject);
                        }
                    }
                }
                if (Input.GetKey("1")) {
                    print("---------------------===============================(    Marker   )====================-----------------------");
                }

                // Shift+E sets every party member's hit points and total hit points to 1, then
                // refreshes the stat slider.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("e")) {
                    foreach (GameObject member in Tracker.ST.partyController.partyMembers) {
                        EntityStats curStats = member.GetComponent<EntityStats>();
                        curStats.hitPoints = 1;
                        curStats.totalHitPoints = 1;
                    }
                    uiController.UpdateStatSlider();
                }

                // Shift+[ opens every teleport option. Shift+] moves the hero to the third child
                // of the entity container and turns both clicking locks off.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("[")) {
                    uiController.ShowAllTeleportOptions();
                }
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("]")) {
                    Tracker.ST.player.transform.position = SceneController.sceneController.containerDataHandler.entityContainerTransform.GetChild(2).transform.position;
                    SceneController.sceneController.disableAllClicking = false;
                    SceneController.sceneController.clickingDeactivated = false;
                }
                // Shift+O sets combatSafety to 9999, which stops contact combat for about 9999
                // seconds, turns on every feature flag listed below, and teaches every default
                // spell to each character.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("o")) {
                    combatSafety = 9999;
                    gameVariables.myVariables.mapEnabled = true;
                    gameVariables.myVariables.stealthEnabled = true;
                    gameVariables.myVariables.searchEnabled = true;
                    gameVariables.myVariables.handEnabled = true;
                    gameVariables.myVariables.campEnabled = true;
                    gameVariables.myVariables.talentEnabled = true;
                    gameVariables.myVariables.whisperEnabled = true;
                    gameVariables.myVariables.loreEnabled = true;
                    gameVariables.myVariables.gotCodex = true;
                    gameVariables.myVariables.gotClarityBook = true;
                    gameVariables.myVariables.castArcaneSight = true;
                    gameVariables.myVariables.canTrainWeapons = true;
                    gameVariables.myVariables.canTrainSpells = true;
                    gameVariables.myVariables.canTrainBrew = true;
                    gameVariables.myVariables.foundFairy = true;
                    // A default spell is added to a character only when no spell with the same
                    // skillName is already held. After that, every spell the character holds, old
                    // or new, is marked learned.
                    for (int i = 0; i < Tracker.ST.partyController.allCharacterStats.Count; i++) {
                        for (int j = 0; j < Tracker.ST.database.defaultSkillsHolder.mySpells.Count; j++) {
                            bool saveTrue = false;
                            for (int h = 0; h < Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells.Count; h++) {
                                if (Tracker.ST.database.defaultSkillsHolder.mySpells[j].skillName == Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells[h].skillName) {
                                    saveTrue = true;
                                }
                            }
                            if (saveTrue == false) {
                                Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells.Add(Tracker.ST.database.defaultSkillsHolder.mySpells[j]);
                            }
                        }
                        for (int j = 0; j < Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells.Count; j++) {
                            Tracker.ST.partyController.allCharacterStats[i].skillsHolder.mySpells[j].isLearned = true;
                        }
                    }
                    // The trait scans only print names. A trait is listed when its first or second
                    // implement time is postDamage, and the trailing number tags its source list:
                    // 1 for default, 2 for type, 3 for body, 4 for species.
                    for (int k = 0; k < Tracker.ST.database.defaultSkillsHolder.myTraits.Count; k++) {
                        if (Tracker.ST.database.defaultSkillsHolder.myTraits[k].m_ImplimentTime.ToString() == "postDamage") {
                            print(Tracker.ST.database.defaultSkillsHolder.myTraits[k].displayName + " 1 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.defaultSkillsHolder.myTraits.Count; k++) {
                        if (Tracker.ST.database.defaultSkillsHolder.myTraits[k].m_ImplimentTime2.ToString() == "postDamage") {
                            print(Tracker.ST.database.defaultSkillsHolder.myTraits[k].displayName + " 1 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.typeTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.typeTraits[k].m_ImplimentTime.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.typeTraits[k].displayName + " 2 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.typeTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.typeTraits[k].m_ImplimentTime2.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.typeTraits[k].displayName + " 2 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.bodyTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.bodyTraits[k].m_ImplimentTime.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.bodyTraits[k].displayName + " 3 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.bodyTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.bodyTraits[k].m_ImplimentTime2.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.bodyTraits[k].displayName + " 3 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.speciesTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.speciesTraits[k].m_ImplimentTime.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.speciesTraits[k].displayName + " 4 ");
                        }
                    }
                    for (int k = 0; k < Tracker.ST.database.traitHolder.speciesTraits.Count; k++) {
                        if (Tracker.ST.database.traitHolder.speciesTraits[k].m_ImplimentTime2.ToString() == "postDamage") {
                            print(Tracker.ST.database.traitHolder.speciesTraits[k].displayName + " 4 ");
                        }
                    }
                }
                // Key 9 gives each party member random hit and mana points between 1 and their
                // maximum, and sets the totals to match.
                if (Input.GetKeyDown("9")) {
                    for (int j = 0; j < Tracker.ST.partyController.allCharacterStats.Count; j++) {
                        Tracker.ST.partyController.allCharacterStats[j].hitPoints = UnityEngine.Random.Range(1f, Tracker.ST.partyController.allCharacterStats[j].maxHP);
                        Tracker.ST.partyController.allCharacterStats[j].totalHitPoints  = Tracker.ST.partyController.allCharacterStats[j].hitPoints;
                        Tracker.ST.partyController.allCharacterStats[j].manaPoints = UnityEngine.Random.Range(1f, Tracker.ST.partyController.allCharacterStats[j].maxMP);
                        Tracker.ST.partyController.allCharacterStats[j].totalManaPoints  = Tracker.ST.partyController.allCharacterStats[j].manaPoints;
                    }
                }
                if (Input.GetKeyDown("l")) {
                    print("Transcribe Book");
                    Tracker.ST.uiController.bookController.TranscribeBook();
                }
                if (Input.GetKeyDown("l")) {
                    print("Transcribe Book");
                    Tracker.ST.uiController.bookController.TranscribeBook();
                }
                // Semicolon runs the reverse transcription on the book controller.
                if (Input.GetKeyDown(";")) {
                    print("Transcribe Book");
                    Tracker.ST.uiController.bookController.TranscribeBookReverse();
                }
                // Shift-held tools used while recording footage.
                if (Input.GetKey(KeyCode.LeftShift)) {                                                                                    //!!!!!For Recording Only!!!!!
                    if (Input.GetKeyDown(",")) {
                        Tracker.ST.gameVariables.ActivateDeathMode();
                    }
                    if (Input.GetKeyDown("-")) {
                        // Shift+minus exports text through OutPutCharacterSpeechToFile: dialogue
                        // from every character and townsfolk prefab that has one, every
                        // book-bearing item in the Special, SpellBook, Book and LoreBook folders,
                        // and every note prefab that carries a Text component.
                        GameObject[] objectsInPath = Resources.LoadAll<GameObject>("Prefabs/Characters");
                        foreach (GameObject prefab in objectsInPath) {
                            EntityController myController = prefab.GetComponent<EntityController>();
                            if (myController.myDialogue) {
                                gameVariables.OutPutCharacterSpeechToFile(myController.entityStats, null, null, myController.myDialogue);
                            }
                        }

                        GameObject[] objectsInPath1 = Resources.LoadAll<GameObject>("Prefabs/Townsfolk");
                        foreach (GameObject prefab in objectsInPath1) {
                            EntityController myController = prefab.GetComponent<EntityController>();
                            if (myController.myDialogue) {
                                gameVariables.OutPutCharacterSpeechToFile(myController.entityStats, null, null, myController.myDialogue);
                            }
                        }
                        GameObject[] specialBooks = Resources.LoadAll<GameObject>("Prefabs/Items/Special");
                        foreach (GameObject prefab in specialBooks) {
                            ItemHolder holder = prefab.GetComponent<ItemHolder>();
                            if (holder.thisBook != null) {
                                print(prefab.gameObject.name);
                                gameVariables.OutPutCharacterSpeechToFile(null, holder.itemBase, null, holder.thisBook);
                            }
                        }
                        GameObject[] objectsInPath2 = Resources.LoadAll<GameObject>("Prefabs/Items/SpellBook");
                        foreach (GameObject prefab in objectsInPath2) {
                            ItemHolder holder = prefab.GetComponent<ItemHolder>();
                            if (holder.thisBook) {
                                gameVariables.OutPutCharacterSpeechToFile(null, holder.itemBase, null, holder.thisBook);
                            }
                        }  
                        GameObject[] objectsInPath3 = Resources.LoadAll<GameObject>("Prefabs/Items/Book");
                        foreach (GameObject prefab in objectsInPath3) {
                            ItemHolder holder = prefab.GetComponent<ItemHolder>();
                            if (holder.thisBook) {
                                gameVariables.OutPutCharacterSpeechToFile(null, holder.itemBase, null, holder.thisBook);
                            }
                        }
                        GameObject[] objectsInPath4 = Resources.LoadAll<GameObject>("Prefabs/Items/LoreBook");
                        foreach (GameObject prefab in objectsInPath4) {
                            ItemHolder holder = prefab.GetComponent<ItemHolder>();
                            if (holder.thisBook) {
                                gameVariables.OutPutCharacterSpeechToFile(null, holder.itemBase, null, holder.thisBook);
                            }
                        }

                        GameObject[] objectsInPath5 = Resources.LoadAll<GameObject>("Prefabs/Items/Note");
                        foreach (GameObject prefab in objectsInPath5) {
                            ItemHolder holder = prefab.GetComponent<ItemHolder>();
                            Text capture = prefab.GetComponent<Text>();
                            if (capture) {
                                gameVariables.OutPutCharacterSpeechToFile(null, holder.itemBase, capture, holder.thisBook);
                            }
                        }
                    }
                    // Shift+K deactivates the object in Tracker.ST.bugCatcher, shifts the
                    // frame-rate display 1000 units right and flips the active state of each
                    // level-up tab.
                    if (Input.GetKeyDown("k")) {
                        print("Removing visual blockers for recording");
                        Tracker.ST.bugCatcher.SetActive(false);
                        Tracker.ST.fpsDispaly.transform.position += new Vector3(1000,0,0);
                        for (int i = 0; i < uiController.levelUpTabs.Count; i++) {
                            uiController.levelUpTabs[i].gameObject.SetActive(!uiController.levelUpTabs[i].gameObject.activeSelf);
                        }
                    }
                    // Shift+P raises every spell by one level. When the level equals the cap, the
                    // cap is raised first. So cap 3 at level 3 becomes 4 and 4, while level 2
                    // under cap 3 becomes level 3 under the same cap.
                    if (Input.GetKeyDown("p")) {
                        print("Upgrading Spells");
                        for (int j = 0; j < Tracker.ST.partyController.partyMembers.Count; j++) {
                            for (int k = 0; k < Tracker.ST.partyController.allCharacterStats[j].skillsHolder.mySpells.Count; k++) {
                                if (Tracker.ST.partyController.allCharacterStats[j].skillsHolder.mySpells[k].cappedLevel == Tracker.ST.partyController.allCharacterStats[j].skillsHolder.mySpells[k].skill_Lvl) {
                                    Tracker.ST.partyController.allCharacterStats[j].skillsHolder.mySpells[k].cappedLevel ++;
                                }
                                Tracker.ST.partyController.allCharacterStats[j].skillsHolder.mySpells[k].skill_Lvl ++;
                            }
                        }
                    }
                    // Shift+L passes 100 and true to leveler.UpdateLVL for each party member.
                    if (Input.GetKeyDown("l")) {
                        for (int j = 0; j < Tracker.ST.partyController.partyMembers.Count; j++) {
                            Tracker.ST.leveler.UpdateLVL(Tracker.ST.partyController.partyMembers[j], 100, true);
                        }
                    }
                    // Shift+B sets mastery to 1 on every ability of every member and hides the
                    // combat stat sliders.
                    if (Input.GetKeyDown("b")) {
                        for (int j = 0; j < Tracker.ST.partyController.partyMembers.Count; j++) {
                            for (int k = 0; k < Tracker.ST.partyController.allCharacterStats[j].skillsHolder.myAbilities.Count; k++) {
                                
                                Tracker.ST.partyController.allCharacterStats[j].skillsHolder.myAbilities[k].mastery = 1;
                            }
                        }
                        Tracker.ST.uiController.combatStatSlidersGroup.gameObject.SetActive(false);
                    }
                    // Example for Shift+J: field of view 60 and near clip 0.3 give dist 10.3, and
                    // tan 30° ≈ 0.577, so height ≈ 0.577 × 10.3 × 2 × 1.778 / 10 ≈ 2.11 at 16:9.
                    // On a 1920×1080 screen, width ≈ 2.11 × 1080 / 1920 ≈ 1.19, before the camera
                    // controller's testNum factors are applied.
                    if (Input.GetKeyDown("j")) {
                        //Get Camera
                        Camera cam = Camera.main;
                        //Calculate 10 units past the near clip plane
                        float dist = cam.nearClipPlane + 10;

                        //Calculate the frustum size at that distance
                        float frustumHeight = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * dist * 2f * cam.aspect/10;

                        //Calculate the other side from the screen ratio
                        float frustumWidth = frustumHeight * Screen.height / Screen.width;

                        //Set the height and width values to the plane
                        Tracker.ST.cameraController.lightFloor.transform.localScale = new Vector3(frustumHeight * Tracker.ST.cameraController.testNum1, 1, frustumWidth * Tracker.ST.cameraController.testNum2);
                        // The secondary floor copies the main floor's scale, and the shadow fader
                        // uses the floor's x scale for both of its axes.
                        Tracker.ST.cameraController.secondaryLightFloor.transform.localScale = Tracker.ST.cameraController.lightFloor.transform.localScale;
                        Tracker.ST.shadowFader.transform.localScale = new Vector3(Tracker.ST.cameraController.lightFloor.transform.localScale.x, Tracker.ST.cameraController.lightFloor.transform.localScale.x, 1);
                    }
                }
            }
            // Opens the inventory the same way a controller would: it selects the first stats
            // line-up button and sends it a submit event.
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.inventoryKey)) {                                                        //Toggle Inventory
                Tracker.ST.uiJoystickController.OpenInventory();
                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.statsLineUp[0]);
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.questsKey)) {                                                       //Toggle Quests
                Tracker.ST.uiController.questStartNum = 0;
                Tracker.ST.uiController.ToggleQuests();
            }       
            // The slash key, with or without Shift, submits the settings button when it is
            // showing, then either submits the info button if the instructions are closed or calls
            // ToggleSettings if they are open.
            if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) &&  Input.GetKeyDown("/") || Input.GetKeyDown("/")) {    //Toggle Instructions                                                                                                
                if (Tracker.ST.uiController.upperLeftButtons[0].gameObject.activeSelf == true && Tracker.ST.uiController.settingsUIElements[0].gameObject.activeSelf == false ) {
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.upperLeftButtons[0].gameObject);
                    ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                }
                if (Tracker.ST.uiController.instructionsUIElements[0].activeInHierarchy == false && Tracker.ST.infoButton.gameObject.activeInHierarchy) {
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.infoButton.gameObject.gameObject);
                    ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                }
                else if (Tracker.ST.uiController.instructionsUIElements[0].activeSelf == true) {
                    Tracker.ST.uiController.ToggleSettings();
                }
            }
            // Each of these hotkeys delegates to the matching Attempt method on gameVariables.
            // Search, action and lore also cycle the controller dropdown.
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.stealthKey)) {                                                      //Toggle Stealth
                Tracker.ST.gameVariables.AttemptStealth();
            }
             if (Input.GetKeyDown(Tracker.ST.keyMapperController.torchKey)) {                                                           //Toggle Torch
                Tracker.ST.gameVariables.AttemptTorch();
            }
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.talentKey)) {                                                           //Toggle Talent
                Tracker.ST.gameVariables.AttemptTalent();
            }
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.campKey)) {                                                                 //Toggle Camp
                Tracker.ST.gameVariables.AttemptCamp();
            }
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.searchKey)) {                                                           //Toggle Search
                Tracker.ST.gameVariables.AttemptSearch();
                Tracker.ST.uiJoystickController.CycleDropDown();
            }
            // Option 4's image is set before AttemptAction, and setLastSprite asks LateUpdate to
            // refresh the repeat-spell entry after the dropdown has been built this frame.
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.actionKey)) {                                                           //Toggle Action
                if (Tracker.ST.uiController.lastSpellImage != null) {
                    Tracker.ST.uiController.actionDropdown.options[4].image = Tracker.ST.uiController.lastSpellImage;
                }
                setLastSprite = true;
                Tracker.ST.gameVariables.AttemptAction();
                Tracker.ST.uiJoystickController.CycleDropDown();
            }
            
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.loreKey)) {                                                              //Toggle Lore
                Tracker.ST.gameVariables.AttemptLore();
                Tracker.ST.uiJoystickController.CycleDropDown();
            }
            

        }
        // While a dropdown is open, nothing below runs, so the hero neither moves nor meets
        // monsters.
        if (Tracker.ST.uiJoystickController.dropDownOpen == true) {                                                                 //Halt Dropdowns
            return;
        }
        // Holding q, the mapped up key, o and p together turns cheatMode on. The handlers above
        // read it from the next frame onward.
        if (Input.GetKey("q") && Input.GetKey(Tracker.ST.keyMapperController.upKey) && Input.GetKey("o") && Input.GetKey("p")) {
            gameVariables.myVariables.cheatMode = true;
        }
        // Keyboard steering only runs while the on-screen stick is idle, the interaction stick is
        // idle or failed while still pressed, and no menu, scroll, input panel, inventory or
        // clicking lock is active.
        if (fixedJoystick.joyStickInUse == false) {                                                                                 //Joystick Detect
            if ((Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse == false) || (Tracker.ST.uiController.interactionJoystick.failedAndStillPressed == true)) {
                if (SceneController.sceneController.disableAllClicking == false && SceneController.sceneController.clickingDeactivated == false && Tracker.ST.uiController.inputController.gameObject.activeSelf == false && Tracker.ST.uiController.scrollController.gameObject.activeSelf == false && Tracker.ST.uiController.inventoryToggle == false && Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.screenIsCoveredByMenu == false) {
                    // Pressing any movement key zeroes the direction first, so the sum below is
                    // rebuilt each frame from the keys currently held.
                    if (Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey("left") || Input.GetKey("up") || Input.GetKey("down") || Input.GetKey("right")) {                    //Joystick Movement
                        fixedJoystick.direction = Vector2.zero;
                        keyboardMovement = true;

                    }
                    // Opposite keys cancel, so left counts only without right. Each axis adds
                    // ±100, and left and right also add −0.05 on y, so a purely horizontal push
                    // lands in JoyStickDirectionMove's y < 0.05 branches. Left plus up gives
                    // (−100, 99.95).
                    if (Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey("left")) {
                        if (Input.GetKey(Tracker.ST.keyMapperController.rightKey) == false && Input.GetKey("right") == false) {
                            fixedJoystick.direction += new Vector2(-100, -0.05f);
                            keyboardMovement = true;
                        }
                    } 
                    if (Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey("up")) {
                        if (Input.GetKey(Tracker.ST.keyMapperController.downKey) == false && Input.GetKey("down") == false) {
                            fixedJoystick.direction += new Vector2(0, 100);
                            keyboardMovement = true;
                        }
                    } 
                    if (Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey("down")) {
                        if (Input.GetKey(Tracker.ST.keyMapperController.upKey) == false && Input.GetKey("up") == false) {
                            fixedJoystick.direction += new Vector2(0, -100);
                            keyboardMovement = true;
                        }
                    } 
                    if (Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey("right")) {
                        if (Input.GetKey(Tracker.ST.keyMapperController.leftKey) == false && Input.GetKey("left") == false) {
                            fixedJoystick.direction += new Vector2(100, -0.05f);
                            keyboardMovement = true;
                        }
                    } 
                    // When held keys cancel to zero, for example up plus down, keyboard steering
                    // ends and, if clicking is enabled, the joystick receives a simulated
                    // pointer-up.
                    if (keyboardMovement) {
                        if (fixedJoystick.direction == Vector2.zero) {
                            keyboardMovement = false;
                            if (!SceneController.sceneController.clickingDeactivated && !SceneController.sceneController.disableAllClicking) {
                                fixedJoystick.SimulatePointerUp();
                                
                            }
                        }
                    }
                }
            }
        }

        // The summed key direction goes to JoyStickDirectionMove each frame with overrideSpeed
        // false, so the speed is recomputed from its magnitude. Any single key gives about 100,
        // which clamps to the full walking speed.
        if (keyboardMovement && SceneController.sceneController.clickingDeactivated == false && SceneController.sceneController.disableAllClicking == false && Tracker.ST.uiController.inventoryToggle == false)                               //Joystick Movement 2
        {
            JoyStickDirectionMove(fixedJoystick.direction, false);
        }

        //Stops player Movement When zone of arrows is exited
        if (keyboardMovement && Input.GetKey(Tracker.ST.keyMapperController.leftKey) == false && Input.GetKey(Tracker.ST.keyMapperController.upKey) == false && Input.GetKey(Tracker.ST.keyMapperController.downKey) == false && Input.GetKey(Tracker.ST.keyMapperController.rightKey) == false && Input.GetKey("up") == false && Input.GetKey("down") == false && Input.GetKey("left") == false && Input.GetKey("right") == false) {
            // The hero is only stopped when its current spot is clear of joyMask. On blocked
            // ground it keeps its target so it can walk off.
            hit = Physics2D.Raycast(transform.position, Vector3.forward, 1f, joyMask);
            if (hit.collider == null) {
                if (SceneController.sceneController.clickingDeactivated == false && SceneController.sceneController.disableAllClicking == false) {
                    StopPlayerMovement(false, false);
                }
            }
            keyboardMovement = false;

            
            // ResetInputAxes zeroes the input axes for the rest of the frame, and the joystick
            // fields are returned to their idle state so no stale direction carries into the next
            // frame.
            Input.ResetInputAxes();
            fixedJoystick.joyStickInUse = false;
            fixedJoystick.controllerInUse = false;
            fixedJoystick.controllerLastFrame = true;
            fixedJoystick.direction = new Vector2(0, 0);
            if (!SceneController.sceneController.clickingDeactivated && !SceneController.sceneController.disableAllClicking) {
                fixedJoystick.SimulatePointerUp();
            }
        }

        // clickDamper and upClickDamper count frames, while the other counters here count seconds.
        clickDamper -= 1;
        upClickDamper -= 1;
        fogDamper += 1 * Time.deltaTime;
        abilityTicker += 1 * Time.deltaTime;
        dontWakeTimer -= 1 * Time.deltaTime;
        Tracker.ST.toggleLight.gainSurvivalTimer -= 1 * Time.deltaTime;
        // Once ten seconds have built up on abilityTicker, the ability button switches to its
        // active sprite.
        if (abilityTicker >= 10) {
            Tracker.ST.uiController.abilityButtonImage.sprite = Tracker.ST.uiController.specialActive;
        }
        // Keeps the water overlay one step above the hero sprite on the same sorting layer, so it
        // always draws over the submerged body.
        myEntityController.waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 1;
        myEntityController.waterOverlay.sortingLayerName = mySpriteRenderer.sortingLayerName;
        // fadeStart moves toward fadeDestination at 3 per second and drives both the overlay's
        // alpha and its sink, y = −(0.2 × (1 − fadeStart)). So 0 gives −0.2, 0.5 gives −0.1 and 1
        // gives 0. Fading stops once the two values are equal.
        if (myEntityController.waterFading) {
            if (myEntityController.fadeStart != myEntityController.fadeDestination) {
                if (myEntityController.waterOverlay != null) {
                    myEntityController.fadeStart = Mathf.MoveTowards(myEntityController.fadeStart, myEntityController.fadeDestination, 3 * Time.deltaTime);
                    myEntityController.waterAlpha.a = myEntityController.fadeStart;
                    myEntityController.waterOverlay.color = myEntityController.waterAlpha;

                    myEntityController.waterPos[1] = -(0.2f * (1.0f - myEntityController.fadeStart));
                    myEntityController.waterOverlay.gameObject.transform.localPosition = myEntityController.waterPos;
                }
            }
            else {
                myEntityController.waterFading = false;
            }
        }
        spotTicker += 1 * Time.deltaTime;
        rapidTicker += 1 * Time.deltaTime;
        combatSafety -= 1 * Time.deltaTime;
        manualSearchTicker -= 1 * Time.deltaTime;
        // Every half second the party's Awareness is refreshed from the first member and the
        // secret, toggle and enemy rolls run. The stash roll below runs every two seconds.
        if (spotTicker >= 0.5f) {
            partySpot = partyController.GetSharedSkill(partyController.partyMembers[0], "Awareness", false, false);
            if (sceneController.nearbySecrets.Count > 0) {
                SecretsSpotCheck();
            }
            if (sceneController.nearbyToggles.Count > 0) {
                TogglesSpotCheck();
            }
            if (sceneController.nearbyEntities.Count > 0) {
                EnemySpotCheck();
            }
            spotTicker = 0;
        }
        if (rapidTicker >= 2f) {
            partySpot = partyController.GetSharedSkill(partyController.partyMembers[0], "Awareness", false, false);
            if (sceneController.nearbyStashes.Count > 0) {
                StashSpotCheck();
            }
            rapidTicker = 0;
        }
        // The hero's collider is enabled only while this loop reads its bounds and is disabled
        // again after the trigger checks.
        myCollider.enabled = true;
//pursue
        for (int i = 0; i < sceneController.nearbyEntityController.Count; i++) {
            // During a cutscene with combat, a boss is forced through: it ignores a zero timeScale
            // and the clicking lock below.
            bool forceCombatCPL = SceneController.sceneController.cutsceneWithCombat && sceneController.nearbyEntityController[i].entityStats.isBoss;
            if (Time.timeScale == 0 && forceCombatCPL == false) {
                continue;
            }
            if (uiController.scrollController.gameObject.activeSelf == true) {
                continue;
            }
            if (sceneController.disableAllClicking == true && Tracker.ST.gameVariables.myVariables.firstIntro == false && forceCombatCPL == false) {
                continue;
            }
            bigPos = new Vector3(0,0,0);
            sceneController.nearbyEntityController[i].skillCheckTimer += 1 * Time.deltaTime;
            // Contact is only tested for awake monsters, and only while both the hero's and the
            // monster's combatSafety are below 0.
            if (sceneController.nearbyEntityController[i].isMonster && sceneController.nearbyEntityController[i].entityState.sleeping == false && combatSafety < 0 && sceneController.nearbyEntityController[i].entityState.combatSafety < 0) {                                                                                  
                bool withinBounds = false;
                // bigPos is reset to zero above and added to the monster's position in each bounds
                // test. Contact means that position lies inside the hero's collider or any living
                // follower's collider.
                if (myCollider.bounds.Contains(sceneController.nearbyEntityController[i].gameObject.transform.position + bigPos)) {                       //Enemy collider Check
                    withinBounds = true;
                }
                List<int> aliveMembers = new List<int>();
                // Starts at 1 to skip the hero; every living follower is tested below.
                for (int d = 1; d < partyController.allCharacterStats.Count; d++) {
                    if (partyController.allCharacterControllers[d].combatController.isDead == false) {
                        aliveMembers.Add(d);
                    }
                }
                for (int t = 0; t < aliveMembers.Count; t++) {
                    // Each follower's collider is enabled only for its test, then returned to its
                    // previous state.
                    bool colliderWasEnabled = partyController.allCharacterControllers[aliveMembers[t]].myCollider.enabled;
                    if (partyController.allCharacterControllers[aliveMembers[t]].combatController.isDead == false) {
                        partyController.allCharacterControllers[aliveMembers[t]].myCollider.enabled = true;
                    }
                    if (partyController.allCharacterControllers[aliveMembers[t]].myCollider.bounds.Contains(sceneController.nearbyEntityController[i].gameObject.transform.position + bigPos)) {                                   //Other Party Member Detection                    
                        withinBounds = true;
                    }
                    partyController.allCharacterControllers[aliveMembers[t]].myCollider.enabled = colliderWasEnabled;
                }
                if (withinBounds == true) {
                    // Because | binds tighter than &&, this reads: not entering battle, and not
                    // all dead, and (clicking enabled or combat forced). A forced boss bypasses
                    // the clicking lock but not the other two conditions.
                    if (enteringBattle == false && Tracker.ST.gameVariables.allDied == false && SceneController.sceneController.disableAllClicking == false | forceCombatCPL == true) {               //Combat IniStrIation
                        {
                            // A hidden hero first gets a SpotCheck from the monster. Combat then
                            // starts only if the hero is no longer hidden, combat is forced, or
                            // the monster is pursuing; otherwise this touch does nothing this
                            // frame.
                            if (myEntityController.entityState.hidden == true) {
                                sceneController.nearbyEntityController[i].SpotCheck(myEntityController);
                            }

                            if (myEntityController.entityState.hidden == false || (myEntityController.entityState.hidden && (forceCombatCPL == true || sceneController.nearbyEntityController[i].entityState.pursuing == true))){
                                if (!sceneController.nearbyEntityController[i].entityState.petrified) {
                                    if (Tracker.ST.toggleLight.disengageCamp != null) {
                                        StopCoroutine(Tracker.ST.toggleLight.disengageCamp);
                                    }
                                    // ToggleStealth returns early when disableAllClicking is set,
                                    // so it must run before the flag is raised below.
                                    // hiddenBeforeCombat records whether stealth was on.
                                    if (myEntityController.entityState.hidden == true) {
                                        ToggleStealth(false);
                                        hiddenBeforeCombat = true;
                                    }
                                    else {
                                        hiddenBeforeCombat = false;
                                    }
                                    sceneController.nearbyEntityController[i].entityState.pursuing = false;
                                    SceneController.sceneController.disableAllClicking = true;
                                    // Every nearby entity within 4 units gets 0.5 s of
                                    // combatSafety, so none of them can start a second contact
                                    // battle while this one loads.
                                    for (int ai = 0; ai < sceneController.nearbyEntityController.Count; ai++) {
                                        if (Vector2.Distance(transform.position, sceneController.nearbyEntityController[ai].transform.position) < 4) {
                                            sceneController.nearbyEntityController[ai].entityState.combatSafety = 0.5f;
                                        }
                                    }
                                    Tracker.ST.gameVariables.StopChatter();
                                    StartCoroutine(LoadBattle(sceneController.nearbyEntityController[i], null));
                                    enteringBattle = true;
                                }                                                       //Combat IniStrIation
                            }
                        }
                    }
                }
            }
            // Watch checks only run for an awake entity whose spotTimeOutTimer is exactly 0, and
            // only when it is watching or is livestock.
            if (sceneController.nearbyEntityController[i].spotTimeOutTimer == 0 && sceneController.nearbyEntityController[i].entityState.sleeping == false) {
                if (sceneController.nearbyEntityController[i].entityState.watching == true || sceneController.nearbyEntityController[i].isLivestock == true) {
                    if (sceneController.nearbyEntityController[i].anim.GetBool(Tracker.ST.gameVariables.idling) == false && sceneController.nearbyEntityController[i].anim.GetBool(Tracker.ST.gameVariables.working) == false && sceneController.nearbyEntityController[i].entityState.petrified == false && sceneController.nearbyEntityController[i].isHero == false) {
                        if (sceneController.nearbyEntityController[i].SpotCheck(myEntityController) == true) {
                            sceneController.nearbyEntityController[i].entityState.spottedPlayer = true;
                            // A successful spot starts the attention coroutine only for an entity
                            // that is not already pursuing, not livestock and not heading to
                            // sleep.
                            if (sceneController.nearbyEntityController[i].entityState.pursuing == false && sceneController.nearbyEntityController[i].isLivestock == false && sceneController.nearbyEntityController[i].anim.GetBool(Tracker.ST.gameVariables.goingToSleep) == false) {
                                StartCoroutine(sceneController.nearbyEntityController[i].InitiatePursuitAttention("Attention2", false));
                            }
                        }
                        else {
                            sceneController.nearbyEntityController[i].entityState.spottedPlayer = false;
                            // When a pursuer loses sight, the chase is cancelled, an interest
                            // marker is added, its animation floats are zeroed, an alert plays at
                            // 0.3 × master volume, and its route is cleared.
                            if (sceneController.nearbyEntityController[i].entityState.pursuing == true && sceneController.nearbyEntityController[i].isLivestock == false) {
                                if (sceneController.nearbyEntityController[i].entityState.pursuing == true) {
                                    sceneController.nearbyEntityController[i].entityState.pursuing = false;
                                    sceneController.nearbyEntityController[i].animDelay = 0;
                                    sceneController.nearbyEntityController[i].AddInterestMarker("Attention3");
                                    sceneController.nearbyEntityController[i].anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
                                    sceneController.nearbyEntityController[i].anim.SetFloat(Tracker.ST.gameVariables.idling, 0);
                                    sceneController.nearbyEntityController[i].anim.SetFloat(Tracker.ST.gameVariables.working, 0);
                                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.alertSounds[1], 0.3f * Tracker.ST.settingsController.masterSoundVolume);
                                    sceneController.nearbyEntityController[i].movementList.Clear();
                                    sceneController.nearbyEntityController[i].walkCounter = -1;
                                }
                            }
                        }
                    }
                }
            }

            // Proximity waking is held off while dontWakeTimer is positive. A dayNightSleepWake of
            // 0 allows waking at any time. By day a value below 1 is needed, and by night the
            // value must be 2 or 4.
            if (sceneController.nearbyEntityController[i].entityState.proximityWake && sceneController.nearbyEntityController[i].entityState.sleeping == true && dontWakeTimer <= 0) {
                if (sceneController.nearbyEntityController[i].entityState.dayNightSleepWake == 0 || (Tracker.ST.dayNightController.dayNightLog == "Day" && sceneController.nearbyEntityController[i].entityState.dayNightSleepWake < 1) || (Tracker.ST.dayNightController.dayNightLog == "Night" && (sceneController.nearbyEntityController[i].entityState.dayNightSleepWake == 2 || sceneController.nearbyEntityController[i].entityState.dayNightSleepWake == 4))) {
                    if (Vector2.Distance(sceneController.nearbyEntityController[i].gameObject.transform.position, gameObject.transform.position) <= sceneController.nearbyEntityController[i].entityState.wakeProximity) {
                        sceneController.nearbyEntityController[i].WakeUp();
                        StartCoroutine(sceneController.nearbyEntityController[i].BecomeNoticedAfterAwake());
                    }
                }
            }
            // Fleeing is evaluated each frame for every nearby entity that passed the skips at the
            // top of this loop.
            CheckForFleeing(sceneController.nearbyEntityController[i]);
        }
        // posVec2 is refreshed further down, so these trigger tests use the position from before
        // this frame's step.
        for (int i = 0; i < sceneController.universalTriggerControllers.Count; i++) {
            if (sceneController.universalTriggerControllers[i] && sceneController.universalTriggerControllers[i].gameObject.activeSelf == true) {
                CheckTrigger(sceneController.universalTriggerControllers[i], posVec2);
            }
        }
        for (int i = 0; i < sceneController.nearbyTriggerController.Count; i++) {
            CheckTrigger(sceneController.nearbyTriggerController[i], posVec2);
        }
        for (int i = 0; i < sceneController.nearbyArcaneMarksController.Count; i++) {
            CheckArcaneTrigger(sceneController.nearbyArcaneMarksController[i], posVec2);
        }
        myCollider.enabled = false;
//playerPursue
        if (fixedJoystick.joyStickInUse) {
            Vector3 newVec = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * moveSpeed);
            hit = Physics2D.Raycast(newVec, Vector3.forward, 1f, joyMask);
            if (hit.collider == null) {
                transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * moveSpeed);
            }
            for (int i = 0; i < partyController.allCharacterControllers.Count; i++) {
                partyController.allCharacterControllers[i].followSpeed = moveSpeed;
            }
        }
        else {
            transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * moveSpeed);
            for (int i = 0; i < partyController.allCharacterControllers.Count; i++) {
                partyController.allCharacterControllers[i].followSpeed = moveSpeed;
            }
        }
        // The camera is updated right after the hero's step, so it tracks this frame's position.
        camController.UpdateCameraPos();
        // The torch light only moves while not camping. With the torch lit, it eases toward
        // lightPos at 2 units per second until its x matches; with the torch out, it eases toward
        // the centre, keeping lightPos's z.
        if (toggleLight.camping == false) {
                if (toggleLight.torchStatus == true) {
                    if (shadowingLight.transform.localPosition.x != lightPos[0]) {
                        shadowingLight.transform.localPosition = Vector3.MoveTowards(shadowingLight.transform.localPosition, lightPos, Time.deltaTime * 2);
                    }
                }
                else {
                    shadowingLight.transform.localPosition = Vector3.MoveTowards(shadowingLight.transform.localPosition, new Vector3(0, 0, lightPos[2]), Time.deltaTime * 2);
                }
        }
        
        distToTarget = Vector2.Distance(transform.position, pos);
        // Example corner probe: with the hero at (3, 2) and the next waypoint at (4, 2), sign(3 +
        // 4) is +1, so the probe is (3.5, 1.55) and the waypoint test point is (4, 1.55).
        // TestForCorners then sets distanceVariance from the line between the two.
        if (walkCounter > 0 && movementList.Count > 0) {
            playerTestLoc = new Vector2(Mathf.Sign(transform.position.x + movementList[Mathf.Clamp(walkCounter - 1, 0, 999999)].x) * 0.5f, transform.position.y);
            playerTestLoc[0] += transform.position.x;
            playerTestLoc[1] -= 0.45f;
            tileTestLoc = movementList[walkCounter - 1];
            tileTestLoc[1] -= 0.45f;
            TestForCorners(playerTestLoc, tileTestLoc);
        }
        // Updated after the step. DetectFog reads it when it runs, and the trigger checks above
        // read it on the next frame.
        posVec2 = transform.position;
        // While moving, a fog scan is requested every frame; the fogDamper check inside DetectFog
        // limits how often one actually runs.
        if (currentlyMoving == true) {
            StartCoroutine(DetectFog(3, 0, 0.05f, new Vector3Int (9999,9999,9999)));
            myEntityController.CheckTileType(transform.position - new Vector3(0, 0.4f, 0));
        }
        // Tiredness grows by distance / 500, so one unit walked adds 0.002. The accumulator resets
        // every quarter unit, so a single jump of 2 or more units, such as a teleport, pushes it
        // past 2 and is counted toward neither tiredness nor tiles traversed.
        float distMoved = Vector2.Distance(transform.position, lastPos);
        distanceChecker += distMoved;
        if (distanceChecker < 2) {
            gameVariables.myVariables.tiredness += distMoved/500f;
        }
        if (distanceChecker < 2) {
            gameVariables.myVariables.statTracker.tilesTraversed += distMoved;
            // The first three achievements track tiles traversed. Their tally is only ever raised
            // to the running total, then CheckTally is called on each one still incomplete.
            for (int i = 0 ; i < 3; i++) {
                if (gameVariables.myVariables.allAchievements[i].completed == false) {
                    if (gameVariables.myVariables.allAchievements[i].tallyRecieved < gameVariables.myVariables.statTracker.tilesTraversed) {
                        gameVariables.myVariables.allAchievements[i].tallyRecieved = gameVariables.myVariables.statTracker.tilesTraversed;
                    }
                    gameVariables.myVariables.allAchievements[i].CheckTally();
                }
            }
        }
        lastPos = transform.position;
        if (distanceChecker > 0) {
            // A breadcrumb is dropped once distanceThreshold has been walked, or after 0.01 units
            // while combatSafety is above 0.25. dropFollowSpots also spawns the pathfinding test
            // prefab at each breadcrumb.
            if (((distanceChecker >= distanceThreshold) || ((combatSafety > 0.25f && distanceChecker >= 0.01f)))) {
                distanceChecker = 0;
                followList.Insert(0, transform.position);
                if (dropFollowSpots) {
                    print("FindPath 1");
                    Instantiate(findPaths.testPrefab, transform.position, Quaternion.identity).SetActive(true);
                }
            }
        }
        while (followList.Count > 25) {
            followList.RemoveAt(followList.Count - 1);
        }
        // The hero has arrived when it sits exactly on pos, or when it is within distanceVariance
        // of pos while cornerFree is true.
        if (pos == transform.position || (distToTarget < distanceVariance && cornerFree == true)) {
            if (currentlyMoving == true) {
                // When the hero stops with a follower more than 0.25 away, each trail entry i is
                // pulled toward entry i−1 by 0.05 × i. Entry 1 moves 0.05 and entry 4 moves 0.2,
                // bunching the trail toward the hero.
                if (followList.Count > 4 && Tracker.ST.partyController.partyMembers.Count > 1 && Vector2.Distance(transform.position, Tracker.ST.partyController.partyMembers[1].transform.position) > 0.25f) {
                    for (int i = 1; i < followList.Count; i++) {
                        followList[i] = Vector2.MoveTowards(followList[i], followList[i-1], 0.05f*(i));
                    }
                }
            }
            currentlyMoving = false; //Turns Movement animation back to Idle
            
            // Idling is applied once: with no waypoints left, exactly on pos and no work animation
            // running, the walk floats are zeroed, the tile and fog are checked, and walkCounter
            // goes to −2 so this block does not repeat.
            if (walkCounter == -1 && pos == transform.position && anim.GetBool(Tracker.ST.gameVariables.working) == false) {//Sets Player to Idle if movement is done
                anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
                anim.SetFloat(Tracker.ST.gameVariables.moveY, 0);
                walkCounter = -2;
                myEntityController.CheckTileType(transform.position - new Vector3(0, 0.4f, 0));
                StartCoroutine(DetectFog(3, 0, 0.05f, new Vector3Int (9999,9999,9999)));
                ActivateConstantIdling();
            }
            // Waypoints are consumed from walkCounter down to 0. Starting at 2, the targets are
            // entries 2, 1 and 0, after which walkCounter reaches −1 and the idle step follows.
            // The route builders already put entry walkCounter into pos, so the first pass here
            // re-targets that same point.
            if (walkCounter > -1  && movementList.Count > 0) { // Sets Player to move to next spot on its walk path
                anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
                walkPosition = movementList[walkCounter];                                                      //Turns player around if last Movement Dir was different
                CheckFlip(walkPosition.x, pos.x, true);
                pos = walkPosition;
                pos.z = -1;
                walkCounter -= 1;
                anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                currentlyMoving = true;
            }
            else {
                movingInStraightLine = false;
            }
        }
        // The first party controller's ActivateFollow runs every frame, after the trail has been
        // updated.
        partyController.allCharacterControllers[0].ActivateFollow();
        // pressedOnLeft is cleared every frame before the press check, so it is only true in the
        // frame of a left-quarter press.
        pressDamper--;
        pressedOnLeft = false;
        if (Input.GetMouseButtonDown(0)) {
            // Recorded at the moment of the press, so a drag that started on UI never steers the
            // hero, even after the pointer leaves the UI.
            startedOverUI = uiController.IsPointerOverUIObject();
            if (uiController.aMenuIsOpen == false && sceneController.clickingDeactivated == false && sceneController.disableAllClicking == false && doNotMove == false && clickDamper < 2 && uiController.IsPointerOverUIObjectSansThumbstick() == false)
            {
                // Screen.width / 4 is integer division: on a 1920-pixel-wide screen, presses left
                // of x 480 count as left-quarter presses.
                if (Input.mousePosition.x < Screen.width/4) {
                    pressedOnLeft = true;
                    pressDamper = 1;
                }
                // With the dynamic thumbstick, the stick jumps under the finger, its fake handle
                // is hidden, and the saved opacity is applied.
                if (pressedOnLeft && Tracker.ST.buttonLocManager.useDynamicThumbstick) {
                    Tracker.ST.uiController.JoystickToggleAlpha(PlayerPrefs.GetFloat("ThumbstickOpacity"));
                    fixedJoystick.direction = Vector2.zero;
                    fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
                    fixedJoystick.fakeHandle.SetActive(false);
                    fixedJoystick.gameObject.transform.position = Input.mousePosition;
                    fixedJoystick.joystickPosition = RectTransformUtility.WorldToScreenPoint(fixedJoystick.cam, fixedJoystick.background.position);
                    print("USWE THUNMBSTICKS");
                }

            }

        }
        // While the button is held, GoToLocation(false) reads the mouse again on each accepted
        // frame. Clicking elsewhere abandons every pending interaction.
        if (Input.GetMouseButton(0) && startedOverUI == false)
        {
            if (uiController.aMenuIsOpen == false && sceneController.clickingDeactivated == false && sceneController.disableAllClicking == false && doNotMove == false && clickDamper < 2 && uiController.IsPointerOverUIObjectSansThumbstick() == false && fixedJoystick.joyStickInUse == false && actionWalkLock == false)
            {
                    GoToLocation(false);
                    //This Compiler Makes sure the player is no longer set to the npc, urn, door, exit, stash or ability target if they click elsewhere (Start)
                    moveToTalk = false;
                    moveToTalker = null;
                    moveToOpenDoor = false;
                    moveToThisDoor = null;
                    moveToExit = false;
                    moveToThisExit = null;
                    moveToStash = false;
                    moveToThisStash = null;
                    moveToTrap = false;
                    moveToThisTrap = null;
                    moveToKiosk = false;
                    moveToThisKiosk = null;
                    //This Compiler Makes sure the player is no longer set to the npc, urn, door, exit, stash or ability target if they click elsewhere (End)
            }
        }
        // The highlighter uses clickPointX and clickPointY as just set by the GoToLocation call
        // above, or the exact float point when a straight-line move was chosen. It is not shown
        // with the dynamic thumbstick or while paused.
        if (Input.GetMouseButtonDown(0) && sceneController.clickingDeactivated == false && sceneController.disableAllClicking == false && doNotMove == false && uiController.IsPointerOverUIObject() == false && !Tracker.ST.buttonLocManager.useDynamicThumbstick && Time.timeScale != 0 && actionWalkLock == false && startedOverUI == false)
        { 
            Vector3 positionOfClick;
            positionOfClick = new Vector3(clickPointX, clickPointY, -1);
            if (movingInStraightLine == true) {
                positionOfClick = new Vector3(clickPointFloat.x, clickPointFloat.y, -1);
            }
            GameObject newKindaRandomObject;
            newKindaRandomObject = Instantiate((Resources.Load("Prefabs/Highlighters/position_highlighter")) as GameObject, positionOfClick, Quaternion.identity);
        }
        if (Input.GetMouseButtonUp(0))
        {
            if (startedOverUI == false) {
                // Without the dynamic thumbstick every release is handled. With it on, a release
                // only counts when the press was not in the left quarter and pressDamper has run
                // out; the thumbstick is then re-parked and made invisible.
                if ((pressedOnLeft == false && pressDamper <= 0) || Tracker.ST.buttonLocManager.useDynamicThumbstick == false) {
                     if (Tracker.ST.buttonLocManager.useDynamicThumbstick) {
                        fixedJoystick.fakeHandle.transform.SetParent(fixedJoystick.gameObject.transform);
                        fixedJoystick.fakeHandle.SetActive(true);
                        Tracker.ST.uiController.JoystickToggleAlpha(0);
                    }
                    // A release only sets a destination when upClickDamper has run out, no talk is
                    // pending, and no menu, clicking lock, doNotMove or UI pointer is in the way.
                    if (upClickDamper <= 0 && moveToTalk == false && uiController.aMenuIsOpen == false && sceneController.clickingDeactivated == false && sceneController.disableAllClicking == false && doNotMove == false && uiController.IsPointerOverUIObject() == false) {
                        if (!fixedJoystick.joyStickInUse && !actionWalkLock) {
                            moveToTalk = false;
                            moveToTalker = null;
                            clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Input.mousePosition);
                            // Rounds half away from zero, so 2.5 becomes 3, −2.5 becomes −3 and
                            // 2.4 becomes 2. GoToLocation(true) then uses this tile centre instead
                            // of reading the mouse again.
                            clickPointFloat = new Vector2((int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero), (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero));
                            GoToLocation(true);
                        }
                        // A release also forwards OnMouseUp to any trap whose collider contains
                        // the cursor. The cursor point takes the trap's z, so the bounds test
                        // happens in the trap's own depth.
                        for (int i = 0; i < SceneController.sceneController.nearbySecretController.Count; i++) {
                            if (SceneController.sceneController.nearbySecretController[i].m_SecretType == SecretController.SecretType.Trap) {
                                clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Input.mousePosition);
                                Vector3 clickPosFixedZ =  new Vector3 (clickPointFloat.x, clickPointFloat.y, SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.gameObject.transform.position.z);
                                if (SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.thisCollider != null) {
                                    if (SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.thisCollider.bounds.Contains(clickPosFixedZ)) {
                                        SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.usingProxy = true;
                                        SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.OnMouseUp();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Cleared on every release, so the next press records it afresh.
            startedOverUI = false;
        }

//resetScale
        float scale = 1;
        // LateUpdate skips applying the enlargement during combatCycler too, so applying and
        // removing stay paired.
        if (SceneController.sceneController.combatCycler) {
            return;
        }
        // Removes LateUpdate's enlargement: forcedBrute 0.5 lowers the entity by 0.25 and restores
        // scale 1. Only entities flagged wasOffsetThisFrame are touched, so an entity is never
        // lowered without having been raised.
        for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++) {
            scale = 1 + SceneController.sceneController.allEntities[i].entityState.forcedBrute;
            if (scale > 1 && SceneController.sceneController.allEntities[i].combatController.wasOffsetThisFrame == true) {
                SceneController.sceneController.allEntities[i].transform.localScale = new Vector3(1, 1, 1);
                SceneController.sceneController.allEntities[i].transform.position += new Vector3(0, -((scale - 1)/2), 0);
                SceneController.sceneController.allEntities[i].waterOverlay.transform.localScale = new Vector3(1, 1, 1);
                SceneController.sceneController.allEntities[i].combatController.wasOffsetThisFrame = false;
            }
        }

        flipXTicker += 1 * Time.deltaTime;
        // Matches the walk cycle to the final speed: a moveSpeed of 1.75 plays the animation at
        // half rate.
        anim.speed = moveSpeed / 3.50f;
    }
    public void HaltMovemet() {

    }
    /// <summary>
    /// Drops the whole route and leaves the hero with no waypoints. With cameraToo, pos becomes the
    /// nearest tile, so (3.4, 2.6) walks to (3, 3), and snapCamera also jumps the camera to hero +
    /// (0.5, 0.25) at its current z. Otherwise the hero stops where it stands. Nothing but the
    /// queue changes when anim is null.
    /// </summary>
    public void StopPlayerMovement(bool cameraToo = false, bool snapCamera = false) {
        movementList.Clear();
        walkCounter = -1;
        movingInStraightLine = false;
        if (anim != null) {
            if (cameraToo == true) {
                if (snapCamera) {
                    mainCamera.transform.position = new Vector3(Tracker.ST.player.transform.position.x + 0.5f, Tracker.ST.player.transform.position.y + 0.25f, mainCamera.transform.position.z);
                }
                pos = new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), -1);
            }
            else {
                pos = transform.position;
            }
        }
        // Arms upClickDamper so a mouse release in the next frame does not restart movement at
        // once.
        upClickDamper = 2;
    }
    #region Pet Control Compiler (Start)
    /// <summary>
    /// Reads the pet's controller from gameVariables.petIdentifier and records in the saved
    /// variables that a pet exists. The movement methods then enable it and call FollowPlayerX each
    /// time the hero sets out.
    /// </summary>
    public void PetSetup() {
        petController = gameVariables.petIdentifier.GetComponent<EntityController>(); 
        gameVariables.myVariables.hasPet = true;
    }
    /// <summary>
    /// Clears the pet reference, the saved flag and the pet name together, so later movement code
    /// no longer enables or drives a pet.
    /// </summary>
    public void RemovePet() {              
        petController = null;
        gameVariables.myVariables.hasPet = false;
        gameVariables.myVariables.petName = "";
    }
    #endregion CPL(End)
    #region CheckForFleeing (Start)
    /// <summary>
    /// Per-frame flee logic for one entity. Petrified, taunted and pet entities are skipped.
    /// Non-boss monsters refresh their flee levels, and nothing happens when fleeBalance is 0 or
    /// less, the entity is pursuing, or the hero sneaks unseen. fearTimer counts down even while
    /// the entity sleeps, but a sleeper never acts. Once the timer runs out and the hero is within
    /// fleeBalance, the entity either runs off for good or flinches away.
    /// </summary>
    public void CheckForFleeing(EntityController entityController) {
        if (entityController.entityState.petrified == true) {
            return;
        }
        if (entityController.taunted || entityController.name == gameVariables.myVariables.petName) {
            return;
        }
        if (entityController.isMonster == true && entityController.entityStats.isBoss == false) {
            entityController.SetFleeLevels();
        }
        
        if (entityController.fleeBalance <= 0 || entityController.entityState.pursuing == true || (myEntityController.entityState.sneaking && entityController.entityState.spottedPlayer == false)) {
            return;
        }
        entityController.fearTimer -= Time.deltaTime;
        if (entityController.entityState.sleeping == true) {
            return;
        }
        if (entityController.fearTimer <= 0) {
            fleeDistance = Vector3.Distance(entityController.pos, transform.position);
            if (fleeDistance < entityController.fleeBalance) {
                // Running off for good needs destroyOnFlee 1 and fearLevel 1 or more. Its route
                // and flee spots are cleared, and it is sent far away from the hero.
                if (entityController.destroyOnFlee == 1 && entityController.fearLevel >= 1) {
                    Vector3 opposite = entityController.pos - transform.position;
                    opposite[2] = -1;
                    entityController.currentlyMoving = false;
                    entityController.movementList.Clear();
                    entityController.walkCounter = -1;
                    entityController.fearTimer = 25f;
                    entityController.waitCounter = 100;
                    entityController.fleePositions.Clear();
                    // TransformPoint here uses the hero's transform, so the target is thirty times
                    // the entity's offset from the hero, relative to the hero. An entity 2 units
                    // to the right, with the hero unscaled and unrotated, heads for a point 60
                    // units right of the hero.
                    entityController.pos = transform.TransformPoint(opposite[0] * 30, opposite[1] * 30, -1);
                    if (entityController.pos[0] < entityController.gameObject.transform.position.x) {
                        
                        entityController.mySpriteRenderer.flipX = true;
                        entityController.myShadowSpriteRenderer.flipX = true;
                    }
                    else {
                        entityController.mySpriteRenderer.flipX = false;
                        entityController.myShadowSpriteRenderer.flipX = false;
                    }
                    // Speed 5 and a waitCounter of 500, which overrides the 100 set above. Flyers
                    // move to the Foreground sorting layer while escaping.
                    entityController.animalMoveSpeed = 5f;
                    entityController.waitCounter = 500;
                    if (entityController.canFly == 1) {
                        entityController.mySpriteRenderer.sortingLayerName = "Foreground";
                        entityController.myShadowSpriteRenderer.sortingLayerName = "Foreground";
                    }
                    entityController.TurnOffAnimations();
                    entityController.anim.SetBool(Tracker.ST.gameVariables.fleeing, true);
                    // A DestroyOnTimer component is added with destroyTime 5, and the early return
                    // skips the flinch code below.
                    entityController.gameObject.AddComponent<DestroyOnTimer>();
                    entityController.gameObject.GetComponent<DestroyOnTimer>().destroyTime = 5f;
                    return;
                }
                // A flinch resets fearTimer to 0.25, allowing at most four per second, and adds
                // 0.1 fearLevel. Starting from 0, about ten flinches bring fearLevel to 1.
                entityController.fearTimer = 0.25f;
                entityController.fearLevel += 0.1f;
                Vector3 opposite1 = entityController.pos - transform.position;
                opposite1[2] = -1;
                entityController.fleePositions.Clear();
                GenerateFleePositions(entityController, entityController.gameObject.transform.position, opposite1);
            }
        }
    }
    /// <summary>
    /// Picks an escape spot away from the hero. It aims sweeperHolder away from the hero, keeps
    /// candidate boxes from fleeBlocksTester that fall inside the view frustum of sweeperHolder's
    /// first child camera, then tries random candidates until one is clear of monsterIgnoreMask.
    /// </summary>
    private void GenerateFleePositions(EntityController entityController, Vector3 location, Vector3 direction) {
        sceneController.sweeperHolder.transform.rotation = Quaternion.identity;
        sceneController.sweeperHolder.transform.position = location;
        Vector3 reference = Vector3.up;
        // Adds 0.5 to the direction's x before measuring the angle. So a direction of (0, 2)
        // measures about 14 degrees from up rather than 0.
        direction[0] += 0.5f;
        // Unity's z rotation turns counter-clockwise. With the hero left of the entity and a
        // direction of (2, 0), widened to (2.5, 0), the angle is 90 and the sweeper turns 270,
        // facing right, away from the hero. With the hero on the right, 360 + 90 faces left. When
        // the x values are equal, the sweeper faces down if the hero is above and up if below.
        if (transform.position.x < location[0]) {
            sceneController.sweeperHolder.transform.Rotate(0, 0, 360f - Vector3.Angle(reference, direction));
        }
        else if (transform.position.x > location[0]) {
            sceneController.sweeperHolder.transform.Rotate(0, 0, 360f + Vector3.Angle(reference, direction));
        }
        else if (transform.position.x == location[0] && transform.position.y >= location[1]) {
            sceneController.sweeperHolder.transform.Rotate(0, 0, 180f);
        }
        else if (transform.position.x == location[0] && transform.position.y < location[1]) {
            sceneController.sweeperHolder.transform.Rotate(0, 0, 0f);
        }
        // Offsets the tester by half a unit on both axes before the candidate boxes are culled
        // against it.
        location[0] += 0.5f;
        location[1] += 0.5f;
        sceneController.fleeBlocksTester.transform.position = location;
        // The cull works in two levels: a whole 3x3 group is skipped unless its MeshCollider
        // bounds touch the frustum, and inside a passing group each BoxCollider2D is tested
        // separately.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(sceneController.sweeperHolder.transform.GetChild(0).GetComponent<Camera>());
        foreach (Transform cur3x3 in sceneController.fleeBlocksTester.transform.GetChild(0).transform) {
            if (GeometryUtility.TestPlanesAABB(planes, cur3x3.GetComponent<MeshCollider>().bounds)) {
                foreach (Transform curBox in cur3x3.transform) {
                    if (GeometryUtility.TestPlanesAABB(planes, curBox.GetComponent<BoxCollider2D>().bounds)) {
                        entityController.fleePositions.Add(curBox.position);
                    }
                }
            }
        }
        int randomNumber = 0;
        // Draws candidates at random and drops each blocked one. The loop ends either on a clear
        // spot, whose index stays in randomNumber, or with the list empty.
        while (entityController.fleePositions.Count > 0) {
            randomNumber = UnityEngine.Random.Range(0, entityController.fleePositions.Count); 
            hit = Physics2D.Raycast(entityController.fleePositions[randomNumber], Vector3.forward, 1f, monsterIgnoreMask);
            if (hit.collider == null) {
                break;
            }
            else {
                entityController.fleePositions.RemoveAt(randomNumber);
            }
        }
        // An empty list leaves the entity unchanged. Otherwise it is set moving with actionOption
        // 4 and pickAction, and is handed the chosen spot.
        if (entityController.fleePositions.Count > 0) {
            entityController.currentlyMoving = true;
            entityController.TurnOffAnimations();
            entityController.actionOption = 4;
            entityController.pickAction = true;
            entityController.waitCounter = entityController.waitTime;
            entityController.chosenFleePosition = entityController.fleePositions[randomNumber];
        }
    }
    #endregion CheckForFleeing (End)
    #region Joystick Movement Compilier (Start)
    /// <summary>
    /// Turns a stick or key direction into a one-step target, whose length is set by tempNum. A
    /// hero standing on blocked ground is first nudged out along directionTest1 offsets. Speed
    /// comes from the stick magnitude unless overrideSpeed is set. A blocked direct step tries two
    /// rotated detours, then the target is adjusted against walls above and below before it is
    /// queued as a single waypoint.
    /// </summary>
    public void JoyStickDirectionMove(Vector2 direction, bool overrideSpeed) {
        if (SceneController.sceneController.clickingDeactivated == false && SceneController.sceneController.disableAllClicking == false) {
            // Defaults match a rightward push. Pushes with y above 0.05 or below it pick signs by
            // side: leftward gets +30 then −60, rightward gets −30 then +60.
            changeAngle1 = -30;
            changeAngle2 = 60;
            if (direction.x < 0 && direction.y > 0.05f) {
                changeAngle1 =  30;
                changeAngle2 = -60;
            }
            else if (direction.x > 0 && direction.y > 0.05f) {
                changeAngle1 = -30;
                changeAngle2 = 60;
            }
            else if (direction.x < 0 && direction.y < 0.05f) {
                changeAngle1 = 30;
                changeAngle2 = -60;
            }
            else if (direction.x > 0 && direction.y < 0.05f) {
                changeAngle1 = -30;
                changeAngle2 = 60;
            }
            // The hero's own spot lying inside joyMask counts as stuck. Stuck handling only runs
            // while the queue is empty, and the method returns either way, so no step is taken
            // this frame.
            hit = Physics2D.Raycast(transform.position, Vector3.forward, 1f, joyMask);
            if (hit.collider != null) {
                print("STUCK!");
                if (movementList.Count == 0) {
                    print("Aa");
                    pos = gameObject.transform.position;
                    movementList.Clear();
                    walkCounter = -1;
                    // Tries each directionTest1 offset at 1×, then 2×, 3× and 6×. The first spot
                    // clear of joyMask receives both the hero and pos, and the method returns. If
                    // none is clear the hero stays put.
                    for (int d1 = 0; d1 < Tracker.ST.gameVariables.directionTest1.Count; d1 ++) {
                        hit = Physics2D.Raycast(Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1], Vector3.forward, 5f, joyMask);
                        if (hit.collider == null) {
                            Tracker.ST.player.transform.position = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1];
                            Tracker.ST.playerController.pos = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1];
                            return;
                        }
                    }
                    for (int d1 = 0; d1 < Tracker.ST.gameVariables.directionTest1.Count; d1 ++) {
                        hit = Physics2D.Raycast(Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*2, Vector3.forward, 5f, joyMask);
                        if (hit.collider == null) {
                            Tracker.ST.player.transform.position = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*2;
                            Tracker.ST.playerController.pos = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*2;
                            return;
                        }
                    }
                    for (int d1 = 0; d1 < Tracker.ST.gameVariables.directionTest1.Count; d1 ++) {
                        hit = Physics2D.Raycast(Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*3, Vector3.forward, 5f, joyMask);
                        if (hit.collider == null) {
                            Tracker.ST.player.transform.position = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*3;
                            Tracker.ST.playerController.pos = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*3;
                            return;
                        }
                    }
                    for (int d1 = 0; d1 < Tracker.ST.gameVariables.directionTest1.Count; d1 ++) {
                        hit = Physics2D.Raycast(Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*6, Vector3.forward, 5f, joyMask);
                        if (hit.collider == null) {
                            Tracker.ST.player.transform.position = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*6;
                            Tracker.ST.playerController.pos = Tracker.ST.player.transform.position + (Vector3)Tracker.ST.gameVariables.directionTest1[d1]*6;
                            return;
                        }
                    }
                }
                return;
            }
            // The stick magnitude × 0.05 sets baseSpeed: a key press with magnitude about 100
            // gives 5, clamped to 3.5 when walking and 1.75 when sneaking, and the Update speed
            // formula is then applied to it. With overrideSpeed the current speeds are kept.
            if (overrideSpeed == false) {
                if (myEntityController.entityState.sneaking) {
                    baseSpeed = Mathf.Clamp(direction.magnitude*0.05f, 0, 1.75f);
                    moveSpeed = Mathf.Clamp(baseSpeed, 0.1f, 3f) - slowDown + Mathf.Clamp((Tracker.ST.partyController.allCharacterStats[0].totalSPD - 10)/10, 0, 1);
                    for (int i = 0; i < partyController.allCharacterControllers.Count; i++) {
                        partyController.allCharacterControllers[i].followSpeed = moveSpeed;
                    }                   
                }
                else {
                    baseSpeed = Mathf.Clamp(direction.magnitude*0.05f, 0, 3.50f);
                    moveSpeed = Mathf.Clamp(baseSpeed, 0.5f, 3f) - slowDown + Mathf.Clamp((Tracker.ST.partyController.allCharacterStats[0].totalSPD - 10)/10, 0, 1.5f);
                    for (int i = 0; i < partyController.allCharacterControllers.Count; i++) {
                        partyController.allCharacterControllers[i].followSpeed = moveSpeed;
                    }            
                }
            }
            anim.speed = moveSpeed / 3.50f;
            direction.Normalize();
            // After normalizing, each axis is clamped to ±tempNum, so a rightward key press
            // becomes (0.56, −0.0005), targeting a point just over half a unit ahead.
            Vector2 normalDirection = new Vector2(Mathf.Clamp(direction.x, -tempNum, tempNum), Mathf.Clamp(direction.y, -tempNum, tempNum));
            Vector2 trueStart;
            trueStart = new Vector2(transform.position.x, transform.position.y);
            // These tile coordinates use the unclamped unit direction, while the tested line and
            // the default target use the clamped step.
            clickPointX = (int)Math.Round((transform.position.x + direction.x), MidpointRounding.AwayFromZero);
            clickPointY = (int)Math.Round((transform.position.y + direction.y), MidpointRounding.AwayFromZero);
            clickPointFloat = new Vector2((transform.position.x + normalDirection.x), (transform.position.y + normalDirection.y));
            clickPointInt = new Vector2Int(clickPointX, clickPointY);
            hit = Physics2D.Linecast(trueStart, clickPointFloat, joyMask);
            Vector3 tempVector3 = trueStart + normalDirection;
            numberToAdd = trueStart + normalDirection;
            Vector2 stickDirection = direction;
            // A blocked direct step stops the hero in place only when little is queued and it is
            // not on a straight-line move, so a queued route keeps running while the detours are
            // tried.
            if (hit.collider != null) {
                if (movementList.Count < 2 && movingInStraightLine == false) {
                    pos = gameObject.transform.position;
                    movementList.Clear();
                    walkCounter = -1;
                }
                
                float divideF = 1;
                direction = stickDirection;
                // The first detour rotates the original stick direction by changeAngle1 and
                // targets a whole tile. A rightward push turned −30 degrees gives about (0.87,
                // −0.5), clamped to (0.56, −0.5), and the tile at the hero plus that offset,
                // rounded.
                direction = Quaternion.Euler(0f, 0f, (changeAngle1 / divideF)) * direction;
                normalDirection = new Vector2(Mathf.Clamp(direction.x, -tempNum, tempNum), Mathf.Clamp(direction.y, -tempNum, tempNum));
                trueStart = new Vector2(transform.position.x, transform.position.y);
                clickPointX = (int)Math.Round((transform.position.x + normalDirection.x), MidpointRounding.AwayFromZero);
                clickPointY = (int)Math.Round((transform.position.y + normalDirection.y), MidpointRounding.AwayFromZero);
                clickPointInt = new Vector2Int(clickPointX, clickPointY);
                hit = Physics2D.Linecast(trueStart, clickPointInt, joyMask);
                numberToAdd = clickPointInt;
                // The second detour also starts from the original direction. A rightward push
                // turned +60 gives about (0.5, 0.87), clamped to (0.5, 0.56), so rightward pushes
                // slide down first and then up.
                if (hit.collider != null) {
                    direction = stickDirection;
                    direction = Quaternion.Euler(0f, 0f, (changeAngle2 / divideF)) * direction;
                    normalDirection = new Vector2(Mathf.Clamp(direction.x, -tempNum, tempNum), Mathf.Clamp(direction.y, -tempNum, tempNum));
                    clickPointX = (int)Math.Round((transform.position.x + normalDirection.x), MidpointRounding.AwayFromZero);
                    clickPointY = (int)Math.Round((transform.position.y + normalDirection.y), MidpointRounding.AwayFromZero);
                    clickPointInt = new Vector2Int(clickPointX, clickPointY);
                    numberToAdd = clickPointInt;
                    // When the last blocking hit lies more than half a unit below the hero and a
                    // short cast just under it is also blocked, the detour keeps the hero's
                    // current y.
                    if (hit.point.y < (transform.position.y-0.5f)) {
                        hit = Physics2D.Linecast(transform.position - new Vector3(0, 0.5f, 0), transform.position - new Vector3(0, 0.55f, 0), joyMask);
                        if (hit.collider != null) {
                            numberToAdd[1] = transform.position.y;
                        }
                    }
                    hit = Physics2D.Linecast(trueStart, clickPointInt, joyMask);
                }

                // Moving upward from a y within 0.05 of a whole number, for example 3.02 but not
                // 3.3, retargets the tile and rounds pos.y to a whole number.
                if (direction[1] > 0 && Mathf.Abs(Mathf.Abs(transform.position.y) - Mathf.Abs(Mathf.RoundToInt(transform.position.y))) < 0.05f) {
                    clickPointX = (int)Math.Round((transform.position.x + normalDirection.x), MidpointRounding.AwayFromZero);
                    clickPointY = (int)Math.Round((transform.position.y + normalDirection.y), MidpointRounding.AwayFromZero);
                    clickPointInt = new Vector2Int(clickPointX, clickPointY);
                    hit = Physics2D.Linecast(trueStart, clickPointInt, joyMask);
                    numberToAdd = clickPointInt;
                    pos.y = Mathf.RoundToInt(pos.y);
                }
            }
            // Queues only when the direct step or one of the detours is clear; otherwise nothing
            // new is queued this frame.
            if (hit.collider == null) {
                normalDirection = new Vector2(Mathf.Clamp(direction.x, -tempNum, tempNum), Mathf.Clamp(direction.y, -tempNum, tempNum));
                if(Mathf.Abs(normalDirection[1]) > tempNum) {
                    normalDirection[0] = Mathf.Clamp(normalDirection[0], -0.3f, 0.3f);
                    clickPointX = (int)Math.Round((transform.position.x + normalDirection.x), MidpointRounding.AwayFromZero);
                    clickPointY = (int)Math.Round(transform.position.y, MidpointRounding.AwayFromZero);
                    clickPointInt = new Vector2Int(clickPointX, clickPointY);
                    hit = Physics2D.Linecast(trueStart, clickPointInt, joyMask);
                    if(hit.collider != null) {
                        numberToAdd[0] = trueStart[0];
                    }
                }
                Vector2 horiTest = trueStart;
                // Moving down, a short cast from half a unit below the hero checks for a wall
                // underneath; if blocked, the target y becomes the hero's rounded y. Moving up,
                // the same check above keeps the hero's current y.
                if (normalDirection.y < 0) {
                    horiTest = trueStart;
                    clickPointFloat = trueStart;
                    horiTest[1] = horiTest[1] - 0.5f;
                    clickPointFloat[1] = horiTest[1] - 0.05f;
                    hit = Physics2D.Linecast(horiTest, clickPointFloat, joyMask);
                    if (hit.collider != null) {
                        numberToAdd[1] = (float)Mathf.RoundToInt(trueStart[1]);
                    }
                }
                else if (normalDirection.y > 0) {
                    horiTest = trueStart;
                    clickPointFloat = trueStart;
                    horiTest[1] = horiTest[1] + 0.5f;
                    clickPointFloat[1] = horiTest[1] + 0.05f;
                    hit = Physics2D.Linecast(horiTest, clickPointFloat, joyMask);
                    if (hit.collider != null) {
                        numberToAdd[1] = transform.position.y;
                    }
                }
                // The final target itself must be clear of joyMask; if not, the method returns and
                // the previous route stays.
                hit = Physics2D.Raycast(numberToAdd, Vector3.forward, 5f, joyMask);
                if (hit.collider != null) {
                    return;
                }
                movementList.Clear();
                // Components within 0.01 of a whole number are snapped to it, so 4.995 becomes 5.
                if (Mathf.Abs((float)Mathf.RoundToInt(numberToAdd[0]) - numberToAdd[0]) < 0.01f) {
                    numberToAdd[0] = (float)Mathf.RoundToInt(numberToAdd[0]);
                }
                if (Mathf.Abs((float)Mathf.RoundToInt(numberToAdd[1]) - numberToAdd[1]) < 0.01f) {
                    numberToAdd[1] = (float)Mathf.RoundToInt(numberToAdd[1]);
                }
                if (direction[1] > 0 && Mathf.Abs(Mathf.Abs(transform.position.y) - Mathf.Abs(Mathf.RoundToInt(transform.position.y))) < 0.05f) {
                    numberToAdd[1] = Mathf.RoundToInt(numberToAdd[1]);
                }
                // The point is added twice, the list reversed and its last copy removed, leaving
                // one entry with walkCounter 0 that pos targets at once. If the target equals the
                // current position, both copies stay, walkCounter stays −1 and pos is not changed.
                movementList.Add(numberToAdd);
                movementList.Add(numberToAdd);
                Debug.DrawLine(trueStart, numberToAdd, Color.green, 1.0f, true);
                walkCounter = -1;
                if (movementList.Count > 0) {
                    if (movementList[movementList.Count - 1] != (Vector2)(transform.position)) {
                        movementList.Reverse();
                        movementList.RemoveAt(movementList.Count - 1);
                        walkCounter = movementList.Count - 1;
                        anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                        pos = movementList[walkCounter];
                        pos.z = -1;
                    }
                }
                // Uses the unrounded step target, so even a small sideways push turns the sprite.
                CheckFlip(tempVector3.x, transform.position.x, false);
            }
            if (pos != transform.position) {
                currentlyMoving = true;
            }
            // The pet is enabled and told to follow at every step.
            if (gameVariables.myVariables.hasPet && petController != null) {
                petController.enabled = true;
                petController.FollowPlayerX();
            }
        }
    }
    #endregion Joystick Movement Compilier(End)
    #region Spot Detections (Start)
    /// <summary>
    /// Rolls to reveal each nearby monster. The roll is 0 to 10, since the int overload of
    /// Random.Range excludes its maximum, plus 5 for a live LightSpell, plus either the party's
    /// Awareness or, when camping, the Awareness and spotMonsters of each member on watch. Nothing
    /// runs while the map camera is active.
    /// </summary>
    public void EnemySpotCheck() {
        if (uiController.mapCamera.gameObject.activeSelf == true) {
            return;
        }
        for (int i = 0; i < sceneController.nearbyEntityController.Count; i++) {
            float testToBeat = UnityEngine.Random.Range(0, 11);
            int spotBonusByItems = 0;
            // Walks the spell list backward so RemoveAt on a destroyed entry does not skip the
            // next entry.
            for (int h = Tracker.ST.spellDetails.objectSpells.Count - 1; h > -1; h--) {
                if (Tracker.ST.spellDetails.objectSpells[h] == null) {
                    Tracker.ST.spellDetails.objectSpells.RemoveAt(h);
                }
                else if (Tracker.ST.spellDetails.objectSpells[h].name == "LightSpell") {
                    spotBonusByItems = 5;
                }
            }
            
            testToBeat += spotBonusByItems;
            if (Tracker.ST.toggleLight.camping == false) {
                testToBeat += partySpot;
            }
            else if (Tracker.ST.toggleLight.camping == true) {
                for (int h = 0; h < partyController.allCharacterControllers.Count; h++) {
                    if (partyController.allCharacterControllers[h].entityState.watching == true) {
                        List<SkillBase> tempSkillsList = partyController.allCharacterStats[h].skillsHolder.mySkills;
                        testToBeat += (Parser.GetSkillLvl(partyController.allCharacterStats[h], tempSkillsList, "Awareness") + partyController.spotMonsters);
                    }
                }
            }
        
            // An attempt needs a clear line of sight through spotMask and spotAttempted at 0 or
            // below. Each attempt adds 5 to spotAttempted.
            hit = Physics2D.Linecast(gameObject.transform.position, sceneController.nearbyEntityController[i].gameObject.transform.position, spotMask);
            if (hit.collider == null && sceneController.nearbyEntityController[i].entityState.spotAttempted <= 0) {
                sceneController.nearbyEntityController[i].entityState.spotAttempted += 5;
                // The roll succeeds when it is at least hideValue + LVL. A roll of 6 plus
                // Awareness 4 gives 10, which beats hideValue 7 at LVL 3. Non-monsters are left
                // unchanged even on success.
                if (testToBeat >= sceneController.nearbyEntityController[i].hideValue+sceneController.nearbyEntityController[i].entityStats.LVL) {
                    if (sceneController.nearbyEntityController[i].isMonster == false) {
                        continue;
                    }
                    StartCoroutine(sceneController.nearbyEntityController[i].Fade(2f, 1f, sceneController.nearbyEntityController[i].mySpriteRenderer.material.GetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha)));
                    sceneController.nearbyEntityController[i].entityShadows.mySpriteRenderer.enabled = true;
                    // While camping, a revealed hidden or unnoticed monster loses 5 hideValue
                    // (never below 0), plays alert sound 0 and gets a directional pointer.
                    if (sceneController.nearbyEntityController[i].entityState.unnoticed == true || sceneController.nearbyEntityController[i].entityState.hidden == true) {
                            if (Tracker.ST.toggleLight.camping == true) {
                                sceneController.nearbyEntityController[i].entityState.unnoticed = false;
                                sceneController.nearbyEntityController[i].hideValue = Mathf.Clamp(sceneController.nearbyEntityController[i].hideValue - 5, 0, 9999);
                                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.alertSounds[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
                                List<UnityEngine.Vector3> offsetList = new List<UnityEngine.Vector3>();
                                if (uiController.keepWatcher != null) {
                                    EntityStats captainStats = uiController.keepWatcher.GetComponent<EntityStats>();
                                    float awareness = Parser.GetSkillLvl(captainStats, captainStats.skillsHolder.mySkills, "Awareness");
                                    // The pointer offset's y is 10 / Awareness, clamped to the
                                    // range 0.5 to 5. Awareness 4 gives 2.5. An Awareness of 0
                                    // makes the float division infinite, which clamps to 5.
                                    UnityEngine.Vector3 offSet = new UnityEngine.Vector3(3f ,Mathf.Clamp(10f/awareness, 0.5f, 5f), 1);
                                    Tracker.ST.abilityDetails.GenerateDirectionalPointer(offsetList, sceneController.nearbyEntityController[i].gameObject, offSet, 99f);
                                }
                                else {
                                    UnityEngine.Vector3 offSet2 = new UnityEngine.Vector3(3f ,Mathf.Clamp(10f/partySpot, 0.5f, 5f), 1);
                                     Tracker.ST.abilityDetails.GenerateDirectionalPointer(offsetList, sceneController.nearbyEntityController[i].gameObject, offSet2, 99f);
                                }
                            }
                    }
                    // Any success on a monster also clears unnoticed and hidden, whether or not
                    // the party was camping.
                    sceneController.nearbyEntityController[i].entityState.unnoticed = false;
                    sceneController.nearbyEntityController[i].entityState.hidden = false;
                }
            }
        }
    }
    /// <summary>
    /// One roll per secret: 0 to 10 plus the party's Awareness and either spotSecrets or, for
    /// secrets linked to a trap, spotTraps, with the trap's difficulty copied onto the secret. It
    /// is skipped while the disarm panel or map is open. Secrets already found are only retried
    /// when their trigger is neverDisable.
    /// </summary>
    public void SecretsSpotCheck() {
        if (Tracker.ST.uiController.disarmController.gameObject.activeSelf) {
            return;
        }
        if (uiController.mapCamera.gameObject.activeSelf == true) {
            return;
        }
        foreach (SecretController curSecret in sceneController.nearbySecretController) {
            bool trapSpot = false;
            if (curSecret.thisSecret.attempted == false) {
                if (curSecret.thisSecret.found == false || (curSecret.triggerController != null && curSecret.triggerController.neverDisable == true)) {  
                    float testToBeat = UnityEngine.Random.Range(0, 11);
                    if (curSecret.triggerController == null || curSecret.triggerController.trapLink == null) {
                        testToBeat += (partySpot + partyController.spotSecrets);
                    }
                    else {
                        testToBeat += (partySpot + partyController.spotTraps);
                        trapSpot = true;
                    }
                    if (trapSpot) {
                        curSecret.difficulty = curSecret.triggerController.trapLink.difficulty; 
                    }

                   
                    // Fog between the hero and the secret blocks the attempt without using it up.
                    hit = Physics2D.Linecast(transform.position, curSecret.transform.position, fogMask);
                    
                    if (hit.collider == null) {
                        float distThree = Vector2.Distance (transform.position, curSecret.transform.position);
                        if (partyController.spotSecrets > 0) {
                            distThree = distThree - 1;
                        }
                        if (distThree <= spotDistance) 
                        {
                            // attempted is set once in range whether the roll passes or not, so
                            // each secret gets a single chance.
                            curSecret.thisSecret.attempted = true;
                            if (testToBeat >= curSecret.difficulty) {
                                curSecret.SecretFound();
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Reveals a spottable, unseen toggle when a 0 to 10 roll plus Awareness and spotSecrets
    /// reaches spotDifficulty, the toggle is within spotDistance and no fog lies between. No
    /// attempt flag is kept, so a failed toggle is rolled again every half second.
    /// </summary>
    public void TogglesSpotCheck() {
        if (Tracker.ST.uiController.disarmController.gameObject.activeSelf) {
            return;
        }
        if (uiController.mapCamera.gameObject.activeSelf == true) {
            return;
        }
        foreach (ToggleController curToggle in sceneController.nearbyToggleController) {
            if (curToggle.canBeSpotted == true && curToggle.toggleBase.seen == false) {
                float testToBeat = UnityEngine.Random.Range(0, 11);
                testToBeat += (partySpot + partyController.spotSecrets);
                if (testToBeat >= curToggle.spotDifficulty) {
                    float distThree = Vector2.Distance (transform.position, curToggle.transform.position);
                    if (distThree <= spotDistance)
                    {
                        hit = Physics2D.Linecast(transform.position, curToggle.transform.position, fogMask);
                        if (hit.collider == null) {
                            curToggle.SawThis();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Every two seconds, tests each stash that still holds items and is unhighlighted, unburied
    /// and not yet found.
    /// </summary>
    public void StashSpotCheck() {
        if (uiController.mapCamera.gameObject.activeSelf == true) {
            return;
        }
        foreach (StashController curStash in sceneController.nearbyStashController) {
            if (curStash.itemsInContainer.Count > 0) {
                if (curStash.highlighter.activeSelf == false) {
                    if (curStash.stashBase.buried == false) {
                        if (curStash.stashBase.found == false) {
                            RaycastHit2D rayHit = Physics2D.Raycast(curStash.transform.position, Vector3.forward, 5f, fogMask);
                            // A stash is only considered when nothing in the fog mask is at its
                            // spot, or when the collider found there is not named "Fog".
                            if (!rayHit.collider || rayHit.collider.name != "Fog") {
                                if (Vector2.Distance(transform.position, curStash.transform.position) <= curStash.rangeToSee)                           //  Is within range
                                {
                                    float testToBeat = UnityEngine.Random.Range(0, 11);
                                    testToBeat += (partySpot + partyController.spotItems);
                                    // Success needs a 0 to 10 roll plus Awareness and spotItems of
                                    // at least the stash's difficulty; it highlights the stash,
                                    // marks it found and adds a line to the log book.
                                    if (testToBeat >= curStash.difficulty) {
                                        curStash.highlighter.SetActive(true);
                                        curStash.stashBase.found = true;
                                        messageQueuer.logBook.Add("<color=#fff4c2>" + partyController.allCharacterStats[0].displayName + "</color>" + " spotted a stash");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Starts a battle from an outside source. It locks clicking and silences chatter, then hands
    /// the monster and its allies to LoadBattle.
    /// </summary>
    public void TriggerCombatFromOtherSource(EntityController monster, List<EntityController> allies) {
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.gameVariables.StopChatter();
        StartCoroutine(LoadBattle(monster, allies));
    }
    //Start Battle
    public IEnumerator LoadBattle(EntityController monster, List<EntityController> allies) {
        // Freezes the overworld before the scene change: closes the disarm panel and stash, locks
        // dropdowns and buttons, hides the tutorial, stops time advance and clears the ally
        // roster.
        if (Tracker.ST.uiController.disarmController.gameObject.activeSelf) {
            Tracker.ST.uiController.disarmController.CloseDisarmController();
        }
        Tracker.ST.gameVariables.SetDropDownsInteractable(false);
        Tracker.ST.uiController.SetButtonLineup(false);
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
        uiController.SetTutorialState(false);
        if (Tracker.ST.uiController.stashIsOpen == true) {
            Tracker.ST.uiController.CloseStash();
        }
        Tracker.ST.timeController.StopAdvance();
        generateMonsterRoster.allyRoster.Clear();

        if (allies != null) {
            for (int ec = 0; ec < allies.Count; ec++) {
                // Ally roster names keep only the text before the first '/', so "Bandit/3" becomes
                // "Bandit", and a name without '/' is used whole.
                string[] splitThis = allies[ec].gameObject.name.Split('/');
                generateMonsterRoster.allyRoster.Add(splitThis[0]);
            }
        }
        // The battle counts as an ambush when the monster was still unnoticed.
        Tracker.ST.gameVariables.ambushed = monster.entityState.unnoticed;
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++) {
            Tracker.ST.partyController.allCharacterControllers[i].entityState.tending = false;
            Tracker.ST.partyController.allCharacterControllers[i].entityState.watching = false;
            Tracker.ST.partyController.allCharacterControllers[i].entityState.sleeping = false;
            Tracker.ST.partyController.allCharacterControllers[i].entityState.playingMusic = false;
        }
        generateMonsterRoster.cannotFlee = monster.entityState.cannotFleeFrom;
        generateMonsterRoster.overrideLevel = monster.entityState.overrideLevel;
        // The clicking lock is off only during the ToggleJoystick call and is set again right
        // after it.
        SceneController.sceneController.disableAllClicking = false;
        uiController.ToggleJoystick(false);
        SceneController.sceneController.disableAllClicking = true;
        database._enemyToRemove = monster.gameObject.name;
        generateMonsterRoster.GenerateMonsterList(monster);
        uiController.loadingScreenSplit.SetActive(true);
        Tracker.ST.database.ResetHighlightButtons();
        yield return new WaitForSeconds(0.01f);
        if (monster.inWater) {
            myEntityController.inWater = true;
        }
            
        loadNewArea = sceneController.loadNewArea;
        // The monster's musicIndex selects entries from two parallel lists, combatMusic and
        // combatMusicTime, which must stay the same length and order.
        Tracker.ST.soundController.selectedCombatMusic = Tracker.ST.soundController.combatMusic[monster.combatController.musicIndex];
        Tracker.ST.soundController.selectedCombatTime = Tracker.ST.soundController.combatMusicTime[monster.combatController.musicIndex];
        myRimLighting.gameObject.SetActive(true);
        Tracker.ST.gameVariables.passThroughScene = false;
        
        // Polls once per frame until loadNewArea exposes its async operation.
        while (loadNewArea.async == null) {                                                                        //Currently a crop of the code from Exit Trigger
            print("Loading Combat!");
            yield return new WaitForEndOfFrame();
        }
        Tracker.ST.gameVariables.RemoveDraggedObjects();
        Tracker.ST.uiController.ClearPlayerButtons();
        uiController.isDragging = false;
        // Unity holds a scene loaded with allowSceneActivation false just short of activation;
        // setting it true lets the combat scene take over.
        loadNewArea.async.allowSceneActivation = true;
        Tracker.ST.toggleLight.lightStatusBeforeCamp = Tracker.ST.toggleLight.torchStatus;
        mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 1);
        loadNewArea.LoadCombat();
        Tracker.ST.uiController.buttonLineUp[5].SetActive(false);
        Tracker.ST.uiController.buttonLineUp[3].SetActive(false);
    }
    #region Move Player Start
    /// <summary>
    /// Moves the hero along a FindPathing route to a given point. Unlike GoToLocation it never
    /// takes a straight line and ignores clicking locks, and it sets currentlyMoving even when the
    /// tile is blocked.
    /// </summary>
    public void TimelineMove(Vector2 clickPointFloat) {
        print("Timeline Move");
        Vector3 position = transform.position;

        clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
        clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);

        Vector2Int clickPointInt = new Vector2Int(clickPointX, clickPointY);
        // A zero-direction raycast tests only the clicked tile's point; any ignoreMask collider
        // there cancels the route.
        hit = Physics2D.Raycast(clickPointInt, Vector2.zero, 1f, ignoreMask);
        if (hit.collider == null) {
            print("2");
            int posX = Mathf.RoundToInt(position.x);
            int posY = Mathf.RoundToInt(position.y);
            Vector3Int curStart = new Vector3Int(posX, posY, 0);

            print("FindPath 2");
            findPaths.FindPath(false, myEntityController.entityStats, curStart, clickPointInt, null, null, false, 0, false, false);
            movementList.Clear();
            movementList.AddRange(findPaths.closedList);
            walkCounter = -1;
            newDestinationInitiated = true;
            // With clicking locked and a one-node route, walkCounter goes from −1 to 0, so Update
            // walks that single node.
            if (SceneController.sceneController.disableAllClicking == true && movementList.Count == 1) {
                walkCounter++;
            }
            // Route trace: closedList [A, B, C, D] reverses to [D, C, B, A] and drops A, leaving
            // [D, C, B] with walkCounter 2 and pos B. movementList[0] is D, which becomes the
            // final destination.
            if (movementList.Count > 1) {
                print("3");
                movementList.Reverse();
                movementList.RemoveAt(movementList.Count - 1);
                walkCounter = movementList.Count - 1;
                anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                pos = movementList[walkCounter];
                pos.z = -1;
                if (gameVariables.myVariables.hasPet && petController != null) {
                    petController.enabled = true;
                    petController.FollowPlayerX();
                }
            }
            CheckFlip(pos.x, transform.position.x, true);
        }

        // Faces the hero toward the route's last entry, which Update reaches first.
        if (newDestinationInitiated == true && movementList.Count > 1) {
            print("4");
            CheckFlip(movementList[movementList.Count - 1].x, transform.position.x, true);
        }
        currentlyMoving = true;
    }
    /// <summary>
    /// Sets a destination from the mouse, or from clickPointFloat when nonClickSystem is true. The
    /// target is rounded to a tile. If the tile is clear, or an interaction is pending, the hero
    /// walks a straight line whenever the line and the target's surroundings are clear, and
    /// otherwise follows a FindPathing route. A blocked tile with nothing pending changes nothing
    /// but currentlyMoving and clickDamper.
    /// </summary>
    public void GoToLocation(bool nonClickSystem = true) {
        if (Tracker.ST.uiController.isDragging) {
            return;
        }
        // Adds to the held-click throttle even when the call returns early below, except during a
        // drag.
        clickDamper += 2;
        currentlyMoving = true;
        if (gameVariables.myVariables.hasPet && petController != null) {
            petController.enabled = true;
            petController.FollowPlayerX();
        }
        if (Time.timeScale != 0) {
            Vector3 position = transform.position;
            if (nonClickSystem == false) {
                clickPointFloat = GF.SafeScreenToWorldPoint(mainCamera, Input.mousePosition);
            }

            clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
            clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);
            clickPointInt = new Vector2Int(clickPointX, clickPointY);

            // Repeating the current destination returns at once, so holding the button over one
            // tile does not rebuild the route every frame.
            if (movementList.Count > 0) {
                if (clickPointInt == movementList[0]) {
                    return;
                }
            }
            movingInStraightLine = false;
            hit = Physics2D.Raycast(clickPointInt, Vector2.zero, 1f, ignoreMask);
            // A clear tile point, or any pending interaction, lets a route be built even onto the
            // target's own tile.
            if (hit.collider == null || moveToTalk == true || moveToOpenDoor || moveToExit || moveToStash || moveToTrap || moveToKiosk) {
                hit = Physics2D.Linecast(transform.position, clickPointInt, ignoreMask);
                if (hit.collider == null) {
                    // When the exact point sits inside ignoreMask, the straight-line branch is
                    // skipped and the code falls through to pathfinding toward the tile.
                    if (Physics2D.Raycast(clickPointFloat, Vector3.forward, 1f, ignoreMask).collider == null) {
                        // Four half-unit arms around the exact point are cast. If all are clear
                        // the hero walks straight to the exact point. If any arm is blocked, the
                        // point snaps to the tile centre, 2.4 to 2 and 2.5 to 3, before the
                        // straight move.
                        Vector2 horiTest = clickPointFloat;
                        horiTest[0] = horiTest[0] + 0.5f;
                        if (Physics2D.Linecast(clickPointFloat, horiTest, ignoreMask).collider == null) {
                            horiTest = clickPointFloat;
                            horiTest[0] = horiTest[0] - 0.5f;
                            if (Physics2D.Linecast(clickPointFloat, horiTest, ignoreMask).collider == null) {
                                horiTest = clickPointFloat;
                                horiTest[1] = horiTest[1] + 0.5f;
                                if (Physics2D.Linecast(clickPointFloat, horiTest, ignoreMask).collider == null) {
                                    horiTest = clickPointFloat;
                                    horiTest[1] = horiTest[1] - 0.5f;
                                    if (Physics2D.Linecast(clickPointFloat, horiTest, ignoreMask).collider == null) {
                                        MoveInStraightLine();
                                        return;
                                    }
                                    else {
                                        clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
                                        clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);
                                        clickPointInt = new Vector2Int(clickPointX, clickPointY);
                                        clickPointFloat = clickPointInt;
                                        MoveInStraightLine();
                                    }
                                }
                                else {
                                    clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
                                    clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);
                                    clickPointInt = new Vector2Int(clickPointX, clickPointY);
                                    clickPointFloat = clickPointInt;
                                    MoveInStraightLine();
                                }
                                return;
                            }
                            else {
                                clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
                                clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);
                                clickPointInt = new Vector2Int(clickPointX, clickPointY);
                                clickPointFloat = clickPointInt;
                                MoveInStraightLine();
                            }
                            return;
                        }
                        else {
                            clickPointX = (int)Math.Round(clickPointFloat.x, MidpointRounding.AwayFromZero);
                            clickPointY = (int)Math.Round(clickPointFloat.y, MidpointRounding.AwayFromZero);
                            clickPointInt = new Vector2Int(clickPointX, clickPointY);
                            clickPointFloat = clickPointInt;
                            MoveInStraightLine();
                            return;
                        }
                    }
                }
                
                int posX = Mathf.RoundToInt(position.x);
                int posY = Mathf.RoundToInt(position.y);
                Vector3Int curStart = new Vector3Int(posX, posY, 0);
                // With an interaction pending, the pathfinder is asked to end on the last node.
                bool autoEndOnLast = false;
                if (moveToTalk == true || moveToOpenDoor == true || moveToExit == true || moveToStash == true || moveToTrap == true || moveToKiosk == true) {
                    autoEndOnLast = true;
                }
                print("Stop Short: " + autoEndOnLast);
                print("FindPath 3");
                findPaths.FindPath(false, myEntityController.entityStats, curStart, clickPointInt, null, null, autoEndOnLast, 0, false, false);
                movementList.Clear();
                movementList.AddRange(findPaths.closedList);
                walkCounter = -1;
                newDestinationInitiated = true;
                
                // Reverses closedList and drops its first node, as TimelineMove does, so walking
                // starts at the new last entry and ends at movementList[0]. A fog scan is
                // requested at the same time.
                if (movementList.Count > 1) {
                    anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
                    movementList.Reverse();
                    movementList.RemoveAt(movementList.Count - 1);
                    walkCounter = movementList.Count - 1;
                    anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                    pos = movementList[walkCounter];
                    pos.z = -1;
                    StartCoroutine(DetectFog(3, 0, 0.05f, new Vector3Int (9999,9999,9999)));
                }
                CheckFlip(pos.x, transform.position.x, true);
            }
            if (newDestinationInitiated == true && movementList.Count > 1) {
                CheckFlip(movementList[movementList.Count - 1].x, gameObject.transform.position.x, true);
            }
        }
        // Cleared on every exit that reaches this point, so a stale true never flips the sprite on
        // a later call.
        newDestinationInitiated = false;
    }

    /// <summary>
    /// Faces the sprite, shadow and mask toward pos1x relative to pos2x and moves the torch image
    /// 0.3 to that side. With rounding, 2.4 against 2.45 compares 2 with 2 and leaves the facing
    /// unchanged, which avoids flicker on tiny steps; without rounding any difference turns the
    /// sprite. Equal values change nothing.
    /// </summary>
    public void CheckFlip(float pos1x, float pos2x, bool roundPos = true) {
        if (roundPos ==  true) {
            pos1x = Mathf.RoundToInt(pos1x);
            pos2x = Mathf.RoundToInt(pos2x);
        }
        if (pos1x < pos2x) {
            mySpriteRenderer.flipX = true;
            myShadowSpriteRenderer.flipX = true;
            mySpriteMask.transform.localScale = new Vector3(-1, 1, 1);
            torchImage.transform.position = new Vector3(transform.position.x - 0.3f, transform.position.y + 0.3f, 0);
            // lightPos takes its x from the torch's new local position, so Update eases the
            // shadowing light to the lit side.
            lightPos[0] = torchImage.transform.localPosition.x;
        }
        else if (pos1x > pos2x) {
            mySpriteRenderer.flipX = false;
            myShadowSpriteRenderer.flipX = false;
            mySpriteMask.transform.localScale = new Vector3(1, 1, 1);
            torchImage.transform.position = new Vector3(transform.position.x + 0.3f, transform.position.y + 0.3f, 0);
            lightPos[0] = torchImage.transform.localPosition.x;
        }
    }
    /// <summary>
    /// Queues clickPointFloat as a single waypoint and targets it at once with walkCounter 0.
    /// </summary>
    public void MoveInStraightLine() {
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        flipXTicker = 0;
        Vector3 movePos = new Vector3(clickPointFloat.x, clickPointFloat.y, 0);
        // With an interaction pending, the hero stops one unit short of the point, so a target 5
        // units away ends 4 units away.
        if (moveToTalk == true || moveToOpenDoor == true || moveToExit == true || moveToStash == true || moveToTrap == true || moveToKiosk == true) {
            float distToOrigin = Vector2.Distance(transform.position, new Vector2(clickPointFloat.x, clickPointFloat.y));
            Vector3 subtraction = new Vector3(clickPointFloat.x, clickPointFloat.y, 0) - transform.position;
            movePos = transform.position + Vector3.ClampMagnitude(subtraction, distToOrigin - 1);
        }
        movingInStraightLine = true;
        movementList.Clear();
        movementList.Add(movePos);
        walkCounter = movementList.Count - 1;
        pos = movementList[0];
        pos[2] = -1;
        anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
        CheckFlip(pos.x, transform.position.x, false);
    }
#endregion Move Player End

    #region Fog Detect Start
    /// <summary>
    /// Runs without a delay, 0.05 s apart, from the hero's own tile.
    /// </summary>
    public IEnumerator DetectFog(float timesToRun) {
        return DetectFog(timesToRun, 0, 0.05f, new Vector3Int(9999, 9999, 9999));
    }
    /// <summary>
    /// Clears fog around a cell in timesToRun passes. A delayTime or checkInterval of 9999 waits
    /// one frame; any other value is real-time seconds, unaffected by timeScale. A whereToCheckFrom
    /// of (9999, 9999, 9999) means the hero's cell at the time the scan runs.
    /// </summary>
    public IEnumerator DetectFog(float timesToRun, float delayTime, float checkInterval, Vector3Int whereToCheckFrom) {  
        // Exits at once while fogDamper is below 0.1 or the scene has no fog tilemap.
        if (fogDamper < 0.1f || sceneController.fogBlockerTilemap == null) {
            yield break;
        }
        if (delayTime == 9999) {
            yield return new WaitForEndOfFrame();
        }
        else {
            yield return new WaitForSecondsRealtime(delayTime);
        }
        // The hero's cell comes from posVec2 rounded, so (3.4, 2.6) becomes (3, 3, 0).
        playerPos = new Vector3Int(Mathf.RoundToInt(posVec2[0]), Mathf.RoundToInt(posVec2[1]), 0);
        if (whereToCheckFrom == new Vector3Int(9999,9999,9999)) {
            whereToCheckFrom = playerPos;
        }
        int repeatCycle = 0;
        // Waits out any pause before scanning.
        while (Time.timeScale == 0) {
            yield return new WaitForEndOfFrame();
        }
        // Pass 0 uses the dark ring, pass 1 the night ring and pass 2 the day ring. Passes beyond
        // that reuse the day ring. fogTestLocations lives on gameVariables and is shared, so
        // InstantFogDetection reads whichever ring was assigned last.
        while (repeatCycle < timesToRun) {
            if (repeatCycle == 0) {
                Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsDark;
            }
            else if (repeatCycle == 1) {
                Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsNight;
            }
            else if (repeatCycle == 2) {
                Tracker.ST.gameVariables.fogTestLocations = Tracker.ST.gameVariables.fogRingTestLocationsDay;
            }
            InstantFogDetection(true, whereToCheckFrom);

            repeatCycle++;
            if (checkInterval == 9999) {
                yield return new WaitForEndOfFrame();
            }
            else {
                yield return new WaitForSecondsRealtime(checkInterval);
            }
        } 
        // The damper resets only when all passes finish, and the 0.1-second wait then starts
        // again.
        fogDamper = 0f;                                                                                 
    }
    /// <summary>
    /// For each ring offset, casts from the origin toward origin + offset through the Ceiling and
    /// Fog layers. A first hit on FogBlocker removes the fog tile at the hit, records it in
    /// fogBlockerRemovedList and, when fadeOut is set, spawns a fade replacement. A Ceiling hit
    /// does the same only on axis-aligned casts.
    /// </summary>
    public void InstantFogDetection(bool fadeOut, Vector3Int whereToCheckFrom) {
        for (int i = 0; i < Tracker.ST.gameVariables.fogTestLocations.Count; i++) {
            if (sceneController == null || sceneController.fogBlockerTilemap == null) {
                return;
            }
            // Adds the rounded position of the fog tilemap's parent, so ring offsets line up with
            // a tilemap that has been moved.
            testPosInt = whereToCheckFrom + Tracker.ST.gameVariables.fogTestLocations[i] + Vector3Int.RoundToInt(sceneController.fogBlockerTilemap.transform.parent.transform.position);
            Vector3 difference = testPosInt - whereToCheckFrom;
            hit = Physics2D.Linecast((Vector2Int)whereToCheckFrom, new Vector2(testPosInt[0], testPosInt[1]), scanMask);
            
            // Example: a hit at (4.0, 2.3) with difference (3, 0). x lies on a whole number, so it
            // nudges 0.05. y's difference is 0, and Mathf.Sign(0) is 1, so it nudges 0.05. The
            // cell is (round(4.05) − 1, round(2.35) − 1) = (3, 1). The replacement spawns one cell
            // up and right, at (4, 2).
            if (hit.collider != null && hit.collider.name == "FogBlocker") {
                    if (difference[0] == 0 || hit.point.x == Mathf.RoundToInt(hit.point.x)) {
                        difference[0] = Mathf.Sign(difference.x) * 0.05f;
                    }
                    else {
                        difference[0] = Mathf.Sign(difference.x) * 0.5f;
                    }
                    if (difference[1] == 0 || hit.point.y == Mathf.RoundToInt(hit.point.y)) {
                        difference[1] = Mathf.Sign(difference.y) * 0.05f;
                    }
                    else {
                        difference[1] = Mathf.Sign(difference.y) * 0.5f;
                    }
                    testPosInt[0] = (Mathf.RoundToInt(hit.point.x + difference[0]) - 1);
                    testPosInt[1] = (Mathf.RoundToInt(hit.point.y + difference[1]) - 1);
                if (sceneController.fogBlockerTilemap.GetTile(testPosInt) != null) {
                    sceneController.fogBlockerTilemap.SetTile(testPosInt, null);
                    sceneController.fogBlockerRemovedList.Add(testPosInt);
                    testPosInt[0] += 1;
                    testPosInt[1] += 1;
                    if (fadeOut) {
                        // Scenes with an underlayment get the second replacement prefab.
                        if (!SceneController.sceneController.hasUnderlayment) {
                            Instantiate(Tracker.ST.gameVariables.fogReplacer, testPosInt, Quaternion.identity);
                        }
                        else {
                            Instantiate(Tracker.ST.gameVariables.fogReplacer2, testPosInt, Quaternion.identity);
                        }
                    }
                }
            }
            else if (hit.collider != null && hit.collider.name == "Ceiling") {
                // Only casts straight along x or y clear fog behind ceilings; diagonal casts that
                // hit a ceiling change nothing. These always use the first replacement prefab.
                if (difference[0] == 0 || difference[1] == 0) {
                    if (difference[0] == 0 || hit.point.x == Mathf.RoundToInt(hit.point.x)) {
                        difference[0] = Mathf.Sign(difference.x) * 0.05f;
                    }
                    else {
                        difference[0] = Mathf.Sign(difference.x) * 0.5f;
                    }
                    if (difference[1] == 0 || hit.point.y == Mathf.RoundToInt(hit.point.y)) {
                        difference[1] = Mathf.Sign(difference.y) * 0.05f;
                    }
                    else {
                        difference[1] = Mathf.Sign(difference.y) * 0.5f;
                    }
                    testPosInt[0] = (Mathf.RoundToInt(hit.point.x + difference[0]) - 1);
                    testPosInt[1] = (Mathf.RoundToInt(hit.point.y + difference[1]) - 1);
                    if (sceneController.fogBlockerTilemap.GetTile(testPosInt) != null) {
                        sceneController.fogBlockerTilemap.SetTile(testPosInt, null);
                        sceneController.fogBlockerRemovedList.Add(testPosInt);
                        testPosInt[0] += 1;
                        testPosInt[1] += 1;
                        if (fadeOut) {
                            Instantiate(Tracker.ST.gameVariables.fogReplacer, testPosInt, Quaternion.identity);
                        }
                    }
                }
            }
        }
    }
    #endregion Fog Detect End

    
#region Toggle Stealth Start
    /// <summary>
    /// Refuses to toggle during dialogue, with the input panel or stash open, or while clicking is
    /// locked, so the contact combat code must call it before raising its lock. Otherwise it points
    /// the tutorial at the stealth control and defers to StealthBypass.
    /// </summary>
    public void ToggleStealth(bool playSound) {
        if (SceneController.sceneController.dialogueOpen) {
            return;
        }
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf) {
            return;
        }
        if (sceneController.disableAllClicking == true || sceneController.clickingDeactivated == true) {
            return;
        }
        if (Tracker.ST.uiController.stashIsOpen == true) {
            return;
        }
        gameVariables.tutorialObject = Tracker.ST.uiController.stealthCenter;
        StealthBypass(playSound);
    }
    /// <summary>
    /// Flips stealth without the guards above. Entering stealth sets baseSpeed 1.75 (animation at
    /// half speed), the sneaking state, the hidden icon and fades. Leaving sets 3.5 and full
    /// opacity. The party loop indexes allCharacterControllers by position in partyMembers, so the
    /// two lists must line up.
    /// </summary>
    public void StealthBypass(bool playSound) {
        if (myEntityController.entityState.hidden == false) {
            if (playSound == true) {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[11], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
            // Reads stealthMod before overwriting it: from 1, the hero's shadowFadeAmount becomes
            // 0.5. The party loop reads the hero's stealthMod after it has become 0.1, so each
            // party entry gets 0.05.
            myEntityController.entityShadows.shadowFadeAmount = 0.5f * myEntityController.entityShadows.stealthMod;
            myEntityController.entityShadows.stealthMod = 0.1f;
            if (gameObject.activeSelf == true) {
                StartCoroutine(myEntityController.Fade(1, 0.5f, 1));
            }
            myEntityController.entityState.sneaking = true;
            baseSpeed = 1.75f;
            anim.speed = baseSpeed / 3.5f;
            Tracker.ST.uiController.buttonLineUp[6].GetComponent<Image>().sprite = stealthSprites[1];
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++) {
                Tracker.ST.partyController.allCharacterControllers[i].entityShadows.shadowFadeAmount = 0.5f * myEntityController.entityShadows.stealthMod;
                Tracker.ST.partyController.allCharacterControllers[i].entityShadows.stealthMod = 0.1f;
                if (Tracker.ST.partyController.allCharacterControllers[i].gameObject.activeSelf) {
                    StartCoroutine(Tracker.ST.partyController.allCharacterControllers[i].Fade(1, 0.5f, 1));
                }
                Tracker.ST.partyController.allCharacterControllers[i].entityState.sneaking = true;
            }
        }
        else {
            print("Unstealthing");
            if (playSound == true) {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[12], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
            myEntityController.entityShadows.shadowFadeAmount = 1;
            myEntityController.entityShadows.stealthMod = 1;
            // No fade-in runs while entering battle. Party members that are inactive or entering
            // battle get full alpha directly instead.
            if (enteringBattle != true && gameObject.activeSelf) {
                StartCoroutine(myEntityController.Fade(1, 1, 0.5f));
            }
            myEntityController.entityState.sneaking = false;
            baseSpeed = 3.5f;
            anim.speed = baseSpeed / 3.5f;
            Tracker.ST.uiController.buttonLineUp[6].GetComponent<Image>().sprite = stealthSprites[0];
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++) {
                Tracker.ST.partyController.allCharacterControllers[i].entityShadows.shadowFadeAmount = 1;
                Tracker.ST.partyController.allCharacterControllers[i].entityShadows.stealthMod = 1;
                if (Tracker.ST.partyController.partyMembers[i].activeSelf && enteringBattle != true) {
                    Tracker.ST.partyController.allCharacterControllers[i].StartCoroutine(Tracker.ST.partyController.allCharacterControllers[i].Fade(1, 1, 0.5f));
                }
                else {
                    Tracker.ST.partyController.allCharacterControllers[i].mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 1);
                }
                Tracker.ST.partyController.allCharacterControllers[i].entityState.sneaking = false;
            }
        }
        // hidden is flipped last, and CalulateHideValue runs with the new state.
        myEntityController.entityState.hidden = !myEntityController.entityState.hidden;
        myEntityController.CalulateHideValue(true);
    }
#endregion Toggle Stealth End
#region CheckForCornerTest (Start)
    /// <summary>
    /// Sets distanceVariance from a single cast through ignoreMask: 0.7 when clear and 0 when
    /// blocked. The returned value is cornerFree as it already stands.
    /// </summary>
    public bool TestForCorners(Vector2 testVec1, Vector2 testVec2) {
        if (Physics2D.Linecast(testVec1, testVec2, ignoreMask).collider == null) {
            distanceVariance = 0.7f;
        }
        else {
            distanceVariance = 0f;
        }
        return cornerFree;
    }
#endregion CheckForCornerTest (End)
    /// <summary>
    /// The hero idles constantly only when the first party controller's alwaysIdling is 1; any
    /// other value turns constant idling off.
    /// </summary>
    public void ActivateConstantIdling() {
        if (partyController.allCharacterControllers[0].alwaysIdling == 1) {
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, true);
            anim.enabled = true;
        }
        else {
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        }
    }
    #region CheckTrigger Compiler (Start)
    /// <summary>
    /// Returns true only while the point is inside a trigger that does not need to be used.
    /// TriggerInitiate runs once on entry, because it is skipped while onThisTrigger is set, and
    /// DisableTrigger runs on every frame inside. Leaving calls LeftTrigger, runs the named leave
    /// method with no delay, deactivates the trigger when disableOnLeave is set, and clears
    /// onThisTrigger.
    /// </summary>
    public bool CheckTrigger(TriggerController triggerController, Vector2 vecTest) {
        // Unity's null test on colliderBounds means a trigger with a missing or destroyed collider
        // is never entered.
        if (triggerController.colliderBounds != null) {
            if (triggerController.colliderBounds.bounds.Contains(vecTest)) {
                if (triggerController.triggerByUse) {
                    return false;
                }
                if (triggerController.onThisTrigger == false) {
                    triggerController.TriggerInitiate();
                }
                triggerController.DisableTrigger();
                return true;
            }
            else {
                if (triggerController.onThisTrigger == true) {
                    triggerController.LeftTrigger();
                    // Invoke calls a method on the trigger by name, so invokeFunctionOnLeave must
                    // name a method on that component.
                    if (triggerController.invokeFunctionOnLeave != null && triggerController.invokeFunctionOnLeave != "") {
                        triggerController.Invoke(triggerController.invokeFunctionOnLeave, 0);
                    }
                }
                if (triggerController.onThisTrigger == true && triggerController.disableOnLeave) {
                    triggerController.gameObject.SetActive(false);
                }
                triggerController.onThisTrigger = false;
                return false;
            }
        }
        return false;
    }
#endregion CheckTrigger Compiler (End)
#region Arcane Power Compilier (Start)
    /// <summary>
    /// Fires an arcane mark once, when the point enters its collider, unless it has no trigger or
    /// is hidden; arcaneBase.triggered prevents repeats.
    /// </summary>
    public void CheckArcaneTrigger(ArcaneController arcaneController, Vector2 vecTest) {
        if (!arcaneController.hasTrigger || arcaneController.arcaneBase.hidden) {
            return;
        }
        if (arcaneController.thisCollider != null) {
            if (arcaneController.thisCollider.bounds.Contains(vecTest)) {
                if (arcaneController.arcaneBase.triggered == false) {
                    arcaneController.TriggerThis(true);
                }
            }
        }
    }
#endregion Arcane Power Compilier (End)
    public void SetCharacterLayer() {
        // Lower sprites draw in front. At y 2.5 the order is round(−250) + 61 = −189. The rim mask
        // spans −189 to −187, and the torch, glow, torch animation and water overlay sit one
        // above, at −188.
        mySpriteRenderer.sortingOrder = Mathf.RoundToInt(-gameObject.transform.position.y*100) + 61;
        myRimLighting.rimMaskRenderer.frontSortingOrder = mySpriteRenderer.sortingOrder + 2;
        myRimLighting.rimMaskRenderer.backSortingOrder = mySpriteRenderer.sortingOrder;
        Tracker.ST.toggleLight.torchRenderer.sortingOrder = Mathf.RoundToInt((-gameObject.transform.position.y + 5) * 100) + 22;
        Tracker.ST.toggleLight.torchGlow.sortingOrder = Mathf.RoundToInt((-gameObject.transform.position.y + 5) * 100) + 23;
        myEntityController.waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 1;
        Tracker.ST.toggleLight.torchRenderer.sortingOrder = mySpriteRenderer.sortingOrder + 1;
        Tracker.ST.toggleLight.torchGlow.sortingOrder = mySpriteRenderer.sortingOrder + 1;
        Tracker.ST.toggleLight.torchAnimation.sortingOrder = mySpriteRenderer.sortingOrder + 1;

    }
    #region SetScrollWheel Scripts Start
    /// <summary>
    /// Maps the mouse wheel to list scrolling. Wheel up scrolls by −1 and wheel down by +1 in the
    /// inventory, duplicate inventory or shop list, whichever scroll side is active.
    /// </summary>
    public void SetScrollWheelNumbers() {
        float scrollDetect = Input.GetAxis("Mouse ScrollWheel");
        if (scrollDetect > 0) {
            // && binds tighter than ||, so the inventory-open-without-book group, brewing without
            // recipes, shopping or servicing each enables scrolling on its own.
            if (Tracker.ST.uiController.bookController.gameObject.activeInHierarchy == false && Tracker.ST.uiController.inventoryToggle == true && Tracker.ST.uiController.displayInventory == true || (Tracker.ST.uiController.brewing == true && Tracker.ST.uiController.recipeUIElements[0].activeSelf == false) || Tracker.ST.uiController.shopping == true || Tracker.ST.uiController.servicing == true) {
                if (Tracker.ST.uiController.rightSideScroll || Tracker.ST.uiController.servicing == true) {
                    Tracker.ST.uiController.ChangeInventoryRange(-1);
                }
                else if (Tracker.ST.uiController.leftSideScroll == true) {
                    Tracker.ST.uiController.ChangeDupInventoryRange(-1);
                }
                else if (Tracker.ST.uiController.shopScroll == true) {
                    Tracker.ST.uiController.ChangeShopInventoryRange(-1);
                }
            }
            // mouseWheelTicks holds the direction of this frame's wheel movement, 1 or −1, and
            // returns to 0 on a still frame.
            Tracker.ST.gameVariables.mouseWheelTicks = 1;
        }
        else if (scrollDetect < 0) {
            if (Tracker.ST.uiController.bookController.gameObject.activeInHierarchy == false && Tracker.ST.uiController.inventoryToggle == true && Tracker.ST.uiController.displayInventory == true || (Tracker.ST.uiController.brewing == true && Tracker.ST.uiController.recipeUIElements[0].activeSelf == false) || Tracker.ST.uiController.shopping == true || Tracker.ST.uiController.servicing == true) {
                if (Tracker.ST.uiController.rightSideScroll || Tracker.ST.uiController.servicing == true) {
                    Tracker.ST.uiController.ChangeInventoryRange(1);
                }
                else if (Tracker.ST.uiController.leftSideScroll == true) {
                    Tracker.ST.uiController.ChangeDupInventoryRange(1);
                }
                else if (Tracker.ST.uiController.shopScroll == true) {
                    Tracker.ST.uiController.ChangeShopInventoryRange(1);
                }
            }
            Tracker.ST.gameVariables.mouseWheelTicks = -1;
        }
        else if (scrollDetect == 0) {
            if (Tracker.ST.gameVariables.mouseWheelTicks != 0) {
                Tracker.ST.gameVariables.mouseWheelTicks = 0;
            }
        }
    }
#endregion SetScrollWheel Scripts End
    /// <summary>
    /// Updates the repeat-spell item in the action dropdown. The item is the sixth toggle found by
    /// a fixed child path, which needs at least two children and that exact layout. It is renamed
    /// from NullOption to RepeatSpell, then dimmed to 0.25 alpha and disabled when the caster's
    /// total mana is below the spell's cost or the caster has no hit points left.
    /// </summary>
    public void SetLastSpellSprite() {
        if (Tracker.ST.uiController.actionDropdown.transform.childCount >= 2) {
            print("sls: a");
            if (Tracker.ST.uiController.lastSpellImage != null) {
                print("sls: c");
                print("sls: d");
                Toggle repeatOption = (Toggle)Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).GetComponent<Toggle>();
                print("sls: e");
                if (repeatOption) {
                    // Replace leaves an already renamed item unchanged, so this is harmless on
                    // every refresh.
                    repeatOption.name = repeatOption.name.Replace("NullOption", "RepeatSpell");
                    print("sls: f");
                    if (Tracker.ST.spellDetails.casterStats && Tracker.ST.spellDetails.thisSpell != null) {
                        if (Tracker.ST.spellDetails.casterStats.totalManaPoints < Parser.GetSpellCost(Tracker.ST.spellDetails.casterStats, Tracker.ST.spellDetails.casterStats.skillsHolder.mySpells, Tracker.ST.spellDetails.thisSpell.skillName, false) || Tracker.ST.spellDetails.casterStats.totalHitPoints <= 0) {
                            print("sls: g");
                            repeatOption.interactable = false;
                            repeatOption.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 0.25f);
                        }
                        else {
                            print("sls: h");
                            repeatOption.interactable = true;
                            repeatOption.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                        }
                    }
                    else {
                        // With no caster or no stored spell there is nothing to check against, so
                        // the item stays enabled at full opacity.
                        print("sls: h");
                        repeatOption.interactable = true;
                        repeatOption.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes "Blocker" objects found among the last four children of the UI's first child; with
    /// ten children, indices 9 down to 6 are checked. Destroy only takes effect at the end of the
    /// frame, so the children keep their indices while both loops run.
    /// </summary>
    public void RemoveExtraBlockers() {
        int count = 0;
        for (int i = Tracker.ST.uiController.transform.GetChild(0).transform.childCount - 1; i > Tracker.ST.uiController.transform.GetChild(0).transform.childCount-5; i--) {
            if (Tracker.ST.uiController.transform.GetChild(0).transform.GetChild(i).name == "Blocker") {
                count ++;
            }
        }
        // Each matching child is destroyed and decremented once, so the first pass brings the
        // count to 0 and ends the loop.
        while (count > 0) {
            for (int i = Tracker.ST.uiController.transform.GetChild(0).transform.childCount - 1; i > Tracker.ST.uiController.transform.GetChild(0).transform.childCount - 5; i--) {
                if (Tracker.ST.uiController.transform.GetChild(0).transform.GetChild(i).name == "Blocker") {
                    Destroy(Tracker.ST.uiController.transform.GetChild(0).transform.GetChild(i).gameObject);
                    count--;
                }
            }
        }
    }
}
