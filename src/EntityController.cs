/*
 * Drives one world character, monster, animal or townsperson as a Unity component. Awake reads
 * masks and shared hero state and registers the entity with SceneController.sceneController, and
 * OnEnable and Start link stats, animator and controllers from Tracker.ST. After that, Update
 * walks the transform toward the waypoint held in pos and pops the next waypoint from movementList
 * through walkCounter. Idle behaviour starts when waitCounter runs out: ChooseAction sets
 * pickAction and actionOption, and Update turns them into a one-tile MoveEntity step, an idle loop
 * or a work loop. Every routing method refills the same movementList from either a clear linecast
 * or findPaths.closedList, so only one route is active at a time. The rest handles spotting and
 * pursuing the player, following in the party line, sleep and wake by time of day, tile surface,
 * water and avoidance tests, sprite sorting, sounds and click interaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using XNode.Examples.DialogueGraph;

public class EntityController : MonoBehaviour
{
    /// <summary>
    /// Time-of-day threshold compared with dayNightController.currentTimeOfDay in
    /// CheckForRandomSleepWake; at or past it the entity is put to sleep. Awake rerolls it into
    /// 0.7–0.8 when randomSleepTime is set.
    /// </summary>
    public float sleepTime = 0.8f;

    /// <summary>
    /// Waking threshold paired with sleepTime. The sleep window wraps past the end of the day, so
    /// any time below this value also counts as night. Awake rerolls it into 0.2–0.3 when
    /// randomWakeTime is set.
    /// </summary>
    public float wakeTime = 0.35f;

    /// <summary>
    /// Per-entity state. For heroes, Awake shares this object with the scene's hero lookup, and
    /// OnEnable hands it to entityStats.heroBase, so those holders all see one instance.
    /// </summary>
    public EntityState entityState = new EntityState();

    public bool idles = true;

    public bool works = true;

    public bool moves = true;

    /// <summary>
    /// Holds "Idle", "Work" or "Taunt" from the last Initiate call. Update reads it so that
    /// repeated picks of option 1 or 2 alternate between idle and work.
    /// </summary>
    [HideInInspector]
    public string lastAction = "";

    public bool addToEntityList = true;

    /// <summary>
    /// Counts down in every Update. FollowPlayerX only proceeds once it is at or below zero and
    /// then sets it to 0.1, so it repaths toward the player at most about ten times a second.
    /// </summary>
    public float followXTimer = 0.25f;

    public bool makeFootsepSounds = true;

    public float idleSoundDelay = 0.5f;

    public float workSoundDelay = 0.5f;

    public float wingVolume = 1;

    /// <summary>
    /// Waypoints a wanderer walks in order. Update advances wandererController.amountAlongPath each
    /// time the transform sits on the current point, and destroys the object at the last one.
    /// </summary>
    public List<Vector3> myPath = new List<Vector3>();

    public List<string> wordsToAdd = new List<string>();

    /// <summary>
    /// Follow-line slot this entity last aimed at; ActivateFollow overwrites it on every frame
    /// while following.
    /// </summary>
    public Vector2 chosenFollowSpot = new Vector2(-10000, -10000);

    /// <summary>
    /// Distance from the transform to pos, refreshed only when distanceVariance is above zero;
    /// Update then counts a waypoint as reached within that tolerance.
    /// </summary>
    public float distToTarget = 9999;

    public bool isMonster;

    public bool isLivestock;

    public bool isTownsfolk;

    /// <summary>
    /// How many idle loops one idle action lasts. It also scales actionCounter in
    /// InitiateIdleAction and the freeze time in IncreaseLoops.
    /// </summary>
    public float idleLoops = 1;

    [HideInInspector]
    public float idleLoopsTaken = 1;

    public float workLoops = 1;

    [HideInInspector]
    public float workLoopsTaken = 1;

    public bool kalindraurLocal;

    public bool emeriskLocal;

    public bool isWanderer;

    public bool isHero;

    public bool dailyBehaviors;

    /// <summary>
    /// Works as a flag: only the exact value 1 lets Start and ResetAnimationsAfterHold call for
    /// constant idling, and only 1 lets ActivateConstantIdling switch it on.
    /// </summary>
    public float alwaysIdling = 1;

    public float idlingSpeed = 1;

    public bool isFlying;

    public bool interactable;

    public float skillCheckLimit = 10000;

    public float spotDistance = 5;

    public bool noTalking = false;

    public bool inWater = false;

    public bool usesNL = false;

    public bool randomSleepTime;

    public bool randomWakeTime;

    public List<FollowBobController> followers;

    public ShopController shopController;

    public GameObject curseObject;

    public Light enhanceLight;

    public float lightZ;

    public float hideValue;

    public float hideMod;

    /// <summary>
    /// While true, ActivateConstantIdling keeps constant idling off; EndOfGoToSleep clears it.
    /// </summary>
    public bool transitioningToSleep;

    public bool alwaysIdles;

    public bool alwaysWorks;

    /// <summary>
    /// When set, HaltAnimations freezes the animator at the end of an idle, and PlayIdling stays
    /// silent after the first loop has been counted.
    /// </summary>
    public bool holdIdleEndFrame;

    public bool holdWorkEndFrame;

    /// <summary>
    /// When set, falling asleep (in Awake or EndOfGoToSleep) also marks entityState.unnoticed.
    /// </summary>
    public bool hideWhenAlseep;

    public int combatOverride;

    [HideInInspector]
    public bool followingPlayer;

    [HideInInspector]
    public float consecutiveTimeSlept;

    public SceneController sceneController;

    public TrailRenderer trailRenderer;

    [HideInInspector]
    public List<Vector2> movementList = new List<Vector2>();

    public Vector2Int currentLocation = new Vector2Int(0, 0);

    private Vector2 clickPoint2DInt = new Vector2(0,0);

    [HideInInspector]
    public Vector3Int roundedStartingPos = new Vector3Int(0,0,0);

    [HideInInspector]
    public int moveTarget = -1;

    [HideInInspector]
    public bool firstTimeRunning = true;

    /// <summary>
    /// Pathfinder: each FindPath call leaves its route in findPaths.closedList, which the movement
    /// methods copy into movementList.
    /// </summary>
    public FindPathing findPaths;

    /// <summary>
    /// Checked by OnMouseDown: the value "Bucket", a non-empty harvestItem or any giveReactors
    /// entry opens the exchange buttons when the player is in reach.
    /// </summary>
    public string harvestMethod = "Kill";

    public string harvestItem = "";

    public EntityShadow entityShadows;

    public EntityStats entityStats;

    public string surfaceType = "grass";

    [Header("SOUND")]
    public AudioSource myAudioSource;

    public AudioClip audioClip;

    public List<AudioClip> idleSounds;

    public List<AudioClip> workSounds;

    public List<AudioClip> awakenSounds;

    public float awakenSoundDelay;

    public List<AudioClip> wingSounds;

    public float audioVolume;

    /// <summary>
    /// Index of the last clip played. Footstep, ripple and wing sounds all share it, so when a list
    /// has more than one clip the same index is never drawn twice in a row.
    /// </summary>
    public int lastPlayIndex;



    [Space]
    public WandererController wandererController;

    public CombatController combatController;

    [HideInInspector]
    public DailyBehaviorController dbController;

    public DayNightController dayNightController;

    public GameVariables gameVariables;

    public GameObject bedSleeper;

    public Vector3 waterPos = new Vector3(0, 0, 0);

    public SpriteRenderer topHalf;

    public int currentAnimationNum;

    [Space]
    public GameObject thePlayer;

    public PlayerController playerController;

    public PartyController partyController;

    public float rippleTimer = 0.25f;



    [Header("DIALOGUE")]
    public DialogueGraph myDialogue;

    public List<string> uniqueWords = new List<string>();

    public List<string> unmetKeywords = new List<string>();

    /// <summary>
    /// Quest names this entity is tied to; GetQuestNum counts those not yet in
    /// gameVariables.myQuests to decide on a quest marker.
    /// </summary>
    public List<string> questWords = new List<string>();

    public int dialogueSoundIndex;

    [HideInInspector]
    public float animalMoveSpeed;

    public float followSpeed;

    /// <summary>
    /// Kept in 0.65–1 by Update: it rises one unit per second while moving and falls while
    /// standing. For example, starting from 0.65 it reaches 1 after 0.35 s of walking, which eases
    /// follow speed and walk animation speed.
    /// </summary>
    public float moveDamper;

    [HideInInspector]
    public bool pickedRandomSpot = false;

    public List<SpriteRenderer> extraOutliners = new List<SpriteRenderer>();

    /// <summary>
    /// Speed factor in Update's walk step: 1.5 while pursuing, otherwise 1.
    /// </summary>
    public float pursuitMult;

    public string previousTileName = "";

    public float distanceVariance;

    /// <summary>
    /// Raised by ChooseAction and carried out by Update according to actionOption. A successful
    /// step or any Initiate call lowers it again.
    /// </summary>
    public bool pickAction = false;

    public float walkTime;

    public float waitTime;

    public float actionTime;

    public float idleSpeed;

    public float workSpeed;

    public float walkAnimSpeed;

    public float walkSpeed;

    public float fleeBalance;

    public float destroyOnFlee;

    public float canFly;

    /// <summary>
    /// Index into movementList of the next waypoint, where -1 means none is left. Start turns an
    /// initial 0 into -1.
    /// </summary>
    public int walkCounter = 0;

    /// <summary>
    /// Seconds until ChooseAction may run again. It only counts down while the entity stands on pos
    /// and is not following.
    /// </summary>
    public float waitCounter = 0;

    /// <summary>
    /// Seconds left in the current idle or work action. Below zero, Update clears idling and
    /// working and falls back to constant idling.
    /// </summary>
    public float actionCounter = 0;

    public float fearTimer = 0;

    public float fearLevel;

    public float skillCheckTimer = 0;

    private int walkDistance;

    /// <summary>
    /// Added to the value passed into the Awareness skill check in SpotCheck.
    /// </summary>
    public float spotBoost = 0;

    /// <summary>
    /// Makes SpotCheck test its sight line against the TransparentFX layer only, instead of
    /// sightMask.
    /// </summary>
    public bool spottingUnblockable;

    /// <summary>
    /// One-shot flag: the next step of a running Fade stops that fade and clears the flag.
    /// </summary>
    public bool interruptFade;

    public bool taunted;

    /// <summary>
    /// Update reads 0 as move, 1 as idle, 2 as work and 4 as flee; ChooseAction only draws 0 to 2.
    /// </summary>
    public int actionOption;

    /// <summary>
    /// Waypoint the transform walks toward. Routing code sets its z to -1, and Update treats the
    /// entity as arrived when the transform equals it under Unity's tolerant Vector3 equality.
    /// </summary>
    public Vector3 pos;

    public Animator anim;

    /// <summary>
    /// Arrival countdown: an arrival frame lowers 1 to 0, the next arrival frame with 0 resets
    /// moveX and moveY and sets -1, and popping a new waypoint sets it back to 1.
    /// </summary>
    public int animDelay;

    public SpriteRenderer mySpriteRenderer;

    public SpriteRenderer myShadowSpriteRenderer;

    Vector3 lastPosition;

    public int stuckTimer;

    public List<Vector2> fleePositions;

    /// <summary>
    /// Target of Update's flee branch (actionOption 4).
    /// </summary>
    public Vector2 chosenFleePosition = new Vector2(0,0);

    Vector3 walkPosition;

    int useMask;

    int monsterBlockMask;

    public int animationNumber;

    public bool currentlyMoving;

    int tempX;

    int tempY;

    public Vector3 originalPos;

    public Vector3 firstTestPos;

    public Vector3 secondTestPos;

    public RaycastHit2D hit;

    public GameObject lookTarget;

    public BoxCollider2D myCollider;

    [Space]
    public bool inCombat;

    public GameObject mySKillsHolder;

    public SkillsHolder skillsHolder;

    /// <summary>
    /// LateUpdate stores the y position here and Update copies it into lastY, so SetCharacterLayer
    /// reruns only on frames where the entity moved vertically since the last frame.
    /// </summary>
    public float currentY = -1f;
    public float lastY = 1f;
    /// <summary>
    /// Name of the collider last hit by a sight or pursuit cast. SpotCheck clears it, but
    /// InitiatePursuit only overwrites it when its own cast hits something, and stops pursuit while
    /// it reads MonsterBlockers.
    /// </summary>
    public string lastHit = "";

    public GameObject givenItem;

    public Transform givenItemHolder;

    public List<string> giveReactors;

    public List<string> recieveReactors;

    public List<string> giveReactions;

    public AudioClip harvestSound;

    string strToCut;

    string[] strCut;



    [Space()]
    public Texture2D myTexture;

    public Sprite[] mySprites;

    [Header("AVOIDANCE VARIABLES")]
    public List<Tilemap> avoidanceTilemaps;

    /// <summary>
    /// Tile names a random step must not land on; GoToDailyLocation and InitiatePursuit also pass
    /// them to findPaths.
    /// </summary>
    public List<string> avoidanceTiles;

    public List<int> avoidanceTolerance;

    public List<string> avoidanceTypes;

    /// <summary>
    /// Tile names that block random steps just as avoidanceTiles do, but are never handed to the
    /// pathfinder.
    /// </summary>
    public List<string> refusalTiles;

    /// <summary>
    /// When non-empty, a random step is taken only onto a tile named here; Awake fills it with
    /// water tiles for needsWater.
    /// </summary>
    public List<string> adherenceTiles;

    public List<string> strengthTiles;

    public List<string> weaknessTiles;

    public bool avoidsGrit;

    public bool avoidsPaths;

    public bool refusePaths;

    public bool refusesWater;

    public bool avoidsWater;

    public bool needsWater;

    public SpriteRenderer waterOverlay;

    public bool waterFading;

    /// <summary>
    /// Colour written to waterOverlay. Its alpha is the current fade level, which Update moves
    /// toward fadeDestination.
    /// </summary>
    public Color waterAlpha;

    public float fadeStart;

    public float fadeDestination;

    /// <summary>
    /// Counts down every Update. SpotCheck plays the alert sound only at or below zero and then
    /// sets it to 4. AddInterestMarker accepts Attention2 or Attention4 only while it is above 3.9,
    /// which is about the first 0.1 s after such a reset.
    /// </summary>
    public float alertTimer;

    [Header("INTERACTION MASK VALUES")]
    public int moveMask;

    public int moveMaskCombat;

    public int attackMask;

    public int waterMask;

    [Header("ALERT SETUP")]
    public GameObject actionAlert;

    public NearFadeController chatBubble;

    [Header("TALKING TO CHARACTER")]
    public bool activateInteractionTimer;

    public float interactionTimer;

    public bool wordsChecked;

    public bool questsChecked;

    [Header("OUTLINER")]
    public SpriteRenderer outlinerSpriteRenderer;

    public Vector3Int testPosInt;

    public Vector3Int tilePosInt;

    public TileBase isThereATile;

    public Sprite isThereASprite;

    public bool foundWater;

    public float pursuitTimer;

    /// <summary>
    /// Counts up every frame, and on reaching 6 clears entityState.alerted. A successful SpotCheck
    /// sets 5.5, so the alert lasts 0.5 s more unless it is renewed. A failed or blocked check sets
    /// 1, which leaves 5 s, and InitiatePursuitAttention sets -10, which leaves 16 s.
    /// </summary>
    public float spotTimeOutTimer;

    /// <summary>
    /// When true, OnMouseDown skips its pointer-over-UI test once; the flag is cleared after the
    /// later UI checks pass.
    /// </summary>
    public bool usingProxy;

    /// <summary>
    /// Added to the y-based sorting order in SetCharacterLayer.
    /// </summary>
    public int eleveation;

    int unblockableMask;

    /// <summary>
    /// Start cell and target of the last GoToLocation that produced no usable route. Repeating the
    /// same target from the same rounded cell returns false without casting or pathing.
    /// </summary>
    public Vector3 lastFailedMovePos1;
    public Vector3 lastFailedMovePos2;

    void Awake()
    {
        // Single-layer mask reused by unblockable sight lines, pursuit casts and the animal stuck
        // test in MoveEntity.
        unblockableMask = LayerMask.GetMask("TransparentFX");
        if (gameObject.layer == LayerMask.NameToLayer("NightEffect"))
		{
            usesNL = true;
		}

        // Keeps the light's authored z so that LateUpdate can move it in x and y without losing
        // depth.
        if (enhanceLight)
        {
            lightZ = enhanceLight.transform.localPosition.z;
        }



        if (entityState == null)
        {
            entityState = new EntityState();
        }

        // Heroes share state with the scene by matching gameObject.name in _lookup_heroNames. The
        // first to arrive stores its own entityState in the matching slot, and later ones adopt
        // the stored instance; either way _lookup_entityLocX is then set to 9999.
        if (isHero)
        {
            for (int x = 0; x < SceneController.sceneController.thisScene._lookup_heroNames.Count; x++)
            {
                if (SceneController.sceneController.thisScene._lookup_heroNames[x] == gameObject.name)
                {
                    if (SceneController.sceneController.thisScene._lookup_heroes[x] != null)
                    {
                        this.entityState = SceneController.sceneController.thisScene._lookup_heroes[x];
                        
                    }
                    else
                    {
                        SceneController.sceneController.thisScene._lookup_heroes[x] = this.entityState;
                    }
                    entityState._lookup_entityLocX = 9999;
                }
            }
        }
        // gameVariables has to be read here, before the mask and tile-name lists below are used.
        gameVariables = Tracker.ST.gameVariables;

        // The stats component's isFlying overrides the inspector value and decides which mask pair
        // is used below.
        if (entityStats != null)
        {
            isFlying = entityStats.isFlying;
        }

        if (isFlying)
        {
            attackMask = gameVariables.flyingAttackMask;
            moveMask = gameVariables.flyingMoveMask;
            // Clearing surfaceType matches CheckTileType, which returns at once for flying
            // entities and never sets a surface.
            surfaceType = "";
        }
        else
        {
            attackMask = gameVariables.groundedAttackMask;
            moveMask = gameVariables.groundedMoveMask;
        }

        waterMask = LayerMask.GetMask("Water");

        sceneController = SceneController.sceneController;
        // Entities held in the spawner's reserveMonsters are not registered. Townsfolk go to
        // allTownsfolk, heroes to neither list, and everything else to allEntities.
        if (sceneController.spawnEntities != null && !sceneController.spawnEntities.reserveMonsters.Contains(this.gameObject) && addToEntityList)
        {
            if (!isHero && !isTownsfolk)
            {
                sceneController.allEntities.Add(this);
            }
            else if (isTownsfolk)
            {
    
                sceneController.allTownsfolk.Add(this);
            }
        }

        if (sceneController.sceneName.Contains("combat"))
        {
            inCombat = true;
        }

        pos = transform.position;
        // First wait before ChooseAction: waitTime plus a random whole 0 to 6 seconds, since the
        // integer Random.Range excludes 7.
        waitCounter = Random.Range(0, 7) + waitTime;

        if (randomSleepTime)
        {
            sleepTime = Random.Range(0.7f, 0.8f);
        }

        if (randomWakeTime)
        {
            wakeTime = Random.Range(0.2f, 0.3f);
        }

        animDelay = 0;
        anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
        anim.SetFloat(Tracker.ST.gameVariables.moveY, 0);

        // Seeds movementList with one entry, so Update's non-empty test can report movement before
        // any route exists.
        movementList.Add(new Vector2Int(0, 0));


        // The grit, path and refusal flags point avoidanceTilemaps at the scene's own list object.
        // The water flags only add water tilemaps that are not yet present, and tile names are
        // appended without removing duplicates.
        if (avoidsGrit)
        {
            avoidanceTilemaps = sceneController.avoidanceTilemaps;
            for (int i = 0; i < gameVariables.gritTileNames.Count; i++)
            {
                avoidanceTiles.Add(gameVariables.gritTileNames[i]);
            }
        }

        if (avoidsPaths)
        {
            avoidanceTilemaps = sceneController.avoidanceTilemaps;
            for (int i = 0; i < gameVariables.pathTileNames.Count; i++)
            {
                avoidanceTiles.Add(gameVariables.pathTileNames[i]);
            }
        }

        if (refusePaths)
        {
            avoidanceTilemaps = sceneController.avoidanceTilemaps;
            for (int i = 0; i < gameVariables.pathTileNames.Count; i++)
            {
                refusalTiles.Add(gameVariables.pathTileNames[i]);
            }
        }

        // For each water flag, tilemaps whose name contains "Water" are added once. The water tile
        // names then go to avoidance, refusal or adherence depending on the flag.
        if (avoidsWater)
        {
            for (int i = 0; i < sceneController.avoidanceTilemaps.Count; i++)
            {
                if (sceneController.avoidanceTilemaps[i].name.Contains("Water") && !avoidanceTilemaps.Contains(sceneController.avoidanceTilemaps[i]))
                {
                    avoidanceTilemaps.Add(sceneController.avoidanceTilemaps[i]);
                }
            }
            for (int i = 0; i < gameVariables.waterTileNames.Count; i++)
            {
                avoidanceTiles.Add(gameVariables.waterTileNames[i]);
            }
        }

        if (refusesWater)
        {
            for (int i = 0; i < sceneController.avoidanceTilemaps.Count; i++)
            {
                if (sceneController.avoidanceTilemaps[i].name.Contains("Water") && !avoidanceTilemaps.Contains(sceneController.avoidanceTilemaps[i]))
                {
                    avoidanceTilemaps.Add(sceneController.avoidanceTilemaps[i]);
                }
            }
            for (int i = 0; i < gameVariables.waterTileNames.Count; i++)
            {
                refusalTiles.Add(gameVariables.waterTileNames[i]);
            }
        }

        if (needsWater)
        {
            for (int i = 0; i < sceneController.avoidanceTilemaps.Count; i++)
            {
                if (sceneController.avoidanceTilemaps[i].name.Contains("Water") && !avoidanceTilemaps.Contains(sceneController.avoidanceTilemaps[i]))
                {
                    avoidanceTilemaps.Add(sceneController.avoidanceTilemaps[i]);
                }
            }
            for (int i = 0; i < gameVariables.waterTileNames.Count; i++)
            {
                adherenceTiles.Add(gameVariables.waterTileNames[i]);
            }
        }



        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);

        // In combat, an entity flagged sleepingAtCombat starts asleep and is not pursuing,
        // whatever its saved sleeping flag says.
        if (entityState.sleepingAtCombat && sceneController.inCombat)
        {
            anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
            entityState.sleeping = true;
            entityState.pursuing = false;
        }

        // A petrified entity is never shown asleep. Outside combat, any entity that is not asleep,
        // or is petrified, is forced awake.
        if (entityState.sleeping && !entityState.petrified)
        {
            entityState.pursuing = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
            if (enhanceLight != null)
            {
                enhanceLight.gameObject.SetActive(false);
            }
            if (hideWhenAlseep)
            {
                entityState.unnoticed = true;
            }
        }
        else if (!sceneController.inCombat)
        {
            entityState.sleeping = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        }

        // Non-boss monsters get a flee balance from their level against the party; this needs
        // entityStats when isMonster is set.
        if (isMonster && !entityStats.isBoss)
        {
            SetFleeLevels();
        }
    }

    /// <summary>
    /// Ties entityStats.heroBase to this entityState, creating one if missing. flipX is read before
    /// any replacement so that an existing flag survives, then petrification is reapplied to the
    /// animator.
    /// </summary>
    public void OnEnable()
    {
        if (entityStats == null)
        {
            return;
        }

        if (entityStats.heroBase != null)
        {
            bool flipX = false;

            if (entityState != null)
            {
                flipX = entityState._lookup_entityFlipX;
            }

            if (entityState == null)
            {
                entityState = new EntityState();
            }

            entityStats.heroBase.entityState = entityState;
            entityState._lookup_entityFlipX = flipX;
        }

        CheckPetrifiedState();

    }

    public void Start()
    {

        // A negatively scaled (mirrored) entity mirrors its chat bubble's x scale too, which
        // undoes the parent's flip.
        if (chatBubble && gameObject.transform.localScale.x < 0)
        {
            chatBubble.transform.localScale = new Vector3(chatBubble.transform.localScale.x * -1, chatBubble.transform.localScale.y, 1);
        }

        if (outlinerSpriteRenderer && isHero && entityStats.pixel64)
        {
            
            outlinerSpriteRenderer.gameObject.transform.localPosition = new Vector3(0f, 0.5f, 0);
        }

        // Permanent idlers and workers pin pos to their current position, so Update treats them as
        // arrived and never walks them.
        if (alwaysIdles)
        {
            anim.SetBool(Tracker.ST.gameVariables.idling, true);
            pos = this.transform.position;
        }

        if (alwaysWorks)
        {
            anim.SetBool(Tracker.ST.gameVariables.working, true);
            pos = this.transform.position;
        }

        if (entityState == null)
        {
            entityState = new EntityState();
        }

        CheckPetrifiedState();

        partyController = Tracker.ST.partyController;

        // Townsfolk are added to the party database and given carried items, which needs
        // entityStats.heroBase.
        if (isTownsfolk)
        {
            partyController.AddHeroToDatabase(this.gameObject);
            partyController.GenerateTownsfolkItems(entityStats, entityStats.heroBase.myCarriedItems);
        }


        entityShadows.shadowBender.transform.localPosition = Vector3.zero;

        useMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");



        dayNightController = Tracker.ST.dayNightController;
        partyController = Tracker.ST.partyController;

        walkPosition = new Vector3(0, 0, -1);
        pickAction = false;

        // A walkCounter of 0 would pop movementList[0] on the first arrival frame; -1 means no
        // route.
        if (walkCounter == 0)
        {
            walkCounter = -1;
        }


        lastPosition = pos;
        stuckTimer = 0;

        // alwaysIdling must be exactly 1 here, like in every other place it is checked.
        if (this.alwaysIdling == 1)
        {
            ActivateConstantIdling();
        }


        if (dailyBehaviors)
        {
            waitCounter = 30;
        }

        // The Player object and all entities in combat disable this component, so Update and
        // LateUpdate never run for them; thePlayer and playerController are only fetched outside
        // combat.
        if (gameObject.name == "Player")
        {
            enabled = false;
        }

        if (inCombat)
        {
            enabled = false;
        }
        else
        {
            thePlayer = Tracker.ST.player;
            playerController = Tracker.ST.playerController;
        }



        firstTimeRunning = false;

        if (entityStats != null)
        {
            if (isHero)
            {
                entityState._lookup_entityFlipX = entityStats.heroBase.flipX;
            }
        }

        // Samples the tile 0.4 below the pivot, the same offset Update uses while walking, to set
        // surfaceType and water state at spawn.
        Vector3 testPos = this.transform.position - new Vector3(0f, 0.4f, 0);
        CheckTileType(testPos);

        anim.SetBool(Tracker.ST.gameVariables.sleeping, entityState.sleeping);

        ShowQuestMarker();

        CheckForRandomSleepWake();
        // Any entity with a non-zero dayNightSleepWake outside combat makes the day-night
        // controller re-evaluate sleep and wake for all entities.
        if (!SceneController.sceneController.inCombat && entityState != null && entityState.dayNightSleepWake != 0)
        {
            Tracker.ST.dayNightController.WakeSleepEntities();
        }

        CheckForNewWords();

        SetCharacterLayer();

        GenerateInterest();

        // Any entity whose stats still hold hit points is marked not dead.
        if (entityStats && entityStats.totalHitPoints > 0)
		{
            entityState.dead = false;
		}
        
    }

    void Update()
    {
        // Shared timers advance first. FollowPlayerX reads followXTimer, and the sleep check may
        // call PutToSleep or WakeUp before movement runs.
        followXTimer -= Time.deltaTime;

        CheckForRandomSleepWake();

        if (!currentlyMoving)
        {
            // moveDamper falls toward 0.65 while standing and rises toward 1 while moving, at one
            // unit per second.
            moveDamper = Mathf.Clamp((moveDamper - Time.deltaTime), 0.65f, 1f);
        }
        else
        {
            moveDamper = Mathf.Clamp((moveDamper + Time.deltaTime), 0.65f, 1f);
        }

        // Saves last frame's y; LateUpdate compares it with the new y to decide on re-sorting.
        lastY = currentY;

        pursuitTimer += 1 * Time.deltaTime;
        spotTimeOutTimer += 1 * Time.deltaTime;
        alertTimer -= 1 * Time.deltaTime;

        // combatSafety and spotAttempted only tick down while the scene is loaded and no menu
        // covers the screen.
        if (SceneController.sceneController.finishedLoading && !Tracker.ST.uiController.screenIsCoveredByMenu)
        {
            entityState.combatSafety -= 1f * Time.deltaTime;
            entityState.spotAttempted -= Time.deltaTime;
        }

        // pursuitTimer resets to 0 once a second. The pursuit check near the end of Update fires
        // on that same frame, when the timer is exactly 0.
        if (pursuitTimer >= 1)
        {
            pursuitTimer = 0;
        }

        // An alert lapses once spotTimeOutTimer reaches 6; see SpotCheck for the values it is set
        // to.
        if (spotTimeOutTimer >= 6)
        {
            spotTimeOutTimer = 0;
            entityState.alerted = false;
        }

        // Wanderers step to the next myPath point each time they stand on the current one, clamped
        // to the list's range; on the final point they remove themselves from the scene list and
        // are destroyed, and Update stops there.
        if (wandererController.wanderer)
        {
            if (myPath.Count > 0 && transform.position == myPath[Mathf.Clamp(wandererController.amountAlongPath, 0, myPath.Count - 1)])
            {
                if (wandererController.amountAlongPath == myPath.Count - 1)
                {
                    sceneController.thisScene._wandererControllers.Remove(wandererController);
                    Destroy(gameObject);
                    return;
                }
                else
                {
                    wandererController.amountAlongPath++;
                    GoToLocation(myPath[Mathf.Clamp(wandererController.amountAlongPath, 0, myPath.Count - 1)]);
                    currentlyMoving = true;
                }
            }
        }

        // The interaction timer runs only while activateInteractionTimer is set; ActivateMenu
        // opens the menu once it passes 0.175 s.
        if (activateInteractionTimer)
        {
            interactionTimer += 1 * Time.deltaTime;

            ActivateMenu();
        }

        // Refreshes surface and water state from the tile 0.4 below the pivot on every moving
        // frame.
        if (currentlyMoving && this)
        {
            Vector3 testPos = this.transform.position - new Vector3(0f, 0.4f, 0);
            CheckTileType(testPos);
        }

        rippleTimer -= 1 * Time.deltaTime;

        if (inWater && currentlyMoving)
        {
            MakeRipples();

            
        }

        // Everything below runs only outside combat. Following is handled separately by
        // ActivateFollow.
        if (!inCombat)
        {
            


            if (pickAction == true)
            {
                originalPos = pos;
                firstTestPos = pos;
                secondTestPos = pos;

                // pickAction stays true until a step or action actually starts, so a blocked or
                // rejected random step is retried with a fresh direction on the next frame.
                switch (actionOption)
                {
                    case 0: //Move
                        if (moves)
                        {
                            // The integer Random.Range(0, 4) draws one of four directions with
                            // equal chance.
                            int random = UnityEngine.Random.Range(0, 4);
                       
                            if (random == 0)
                            {
                                StartCoroutine(MoveEntity(Vector3.up));
                            }
                            if (random == 1)
                            {
                                StartCoroutine(MoveEntity(Vector3.right));
                            }
                            if (random == 2)
                            {
                                StartCoroutine(MoveEntity(Vector3.down));
                            }
                            if (random == 3)
                            {
                                StartCoroutine(MoveEntity(Vector3.left));
                            }
                        }
                        break;
                    case 1: //Idle
                        if (idles)
                        {
                            // A second idle pick right after an idle becomes a work action; option
                            // 2 mirrors this, so repeated picks alternate.
                            if (lastAction != "Idle")
                            {
                                InitiateIdleAction(false);
                            }
                            else
                            {
                                InitiateWorkAction(false);
                            }
                        }
                        break;
                    case 2: //Work
                        if (works)
                            {
                            if (lastAction != "Work")
                            {
                                InitiateWorkAction(false);
                            }
                            else
                            {
                                InitiateIdleAction(false);
                            }
                        }
                        break;
                    // Option 4 is never drawn by ChooseAction; when it is set elsewhere, loop
                    // flags are cleared and a route to chosenFleePosition is built.
                    case 4: //Flee
                        if (moves)
                        {
                            
                            anim.SetBool(Tracker.ST.gameVariables.loopWork, false);
                            anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);
                            anim.SetBool(Tracker.ST.gameVariables.idling, false);
                            anim.SetBool(Tracker.ST.gameVariables.working, false);
                            GoToLocation(chosenFleePosition);
                        }
                        break;
                    default:
                        break;
                }



            }

            if (entityState.pursuing && this)
            {
                Vector3 testPos = this.transform.position - new Vector3(0f, 0.4f, 0);
                CheckTileType(testPos);
            }
            // With a tolerance set, the waypoint counts as reached within distanceVariance, but
            // only while more than one step remains (walkCounter > 1).
            if (distanceVariance > 0)
            {
                distToTarget = Vector2.Distance(transform.position, pos);
            }

            // Arrival branch: the entity stands on pos, or is close enough to it. Timers count
            // down here, and the next waypoint is popped.
            if (pos == transform.position || (distToTarget < distanceVariance && walkCounter > 1))
            {

                if (!followingPlayer)
                {
                    if (!SceneController.sceneController.inCombat)
                    {
                        // Outside combat, the entity counts as moving while a waypoint index
                        // remains. With a one-waypoint route, it still counts as moving on the
                        // frame its last waypoint is popped, then stops the frame after.
                        if (movementList.Count > 0)
                        {
                            currentlyMoving = walkCounter >= 0;
                        }
                        else
                        {
                            currentlyMoving = false;
                        }
                        

                    }
                    waitCounter -= Time.deltaTime;
                    if (!alwaysIdles && !alwaysWorks)
                    {
                        // Permanent idlers and workers never run down actionCounter, so their
                        // action is never ended here.
                        actionCounter -= Time.deltaTime;
                    }

                    if (waitCounter < 0)
                    {
                        ChooseAction();
                    }

                    // A finished action turns off idle and work and goes back to constant idling
                    // where allowed.
                    if (actionCounter < 0)
                    {
                        
                        anim.SetBool(Tracker.ST.gameVariables.idling, false);
                        anim.SetBool(Tracker.ST.gameVariables.working, false);
                        ActivateConstantIdling();
                    }

                    // Movement floats are reset only on the second arrival frame in a row with no
                    // new waypoint. After the final waypoint, animDelay goes from 1 to 0, and the
                    // next frame resets moveX and moveY and restores constant idling.
                    if (animDelay == 0)
                    {
                        anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
                        anim.SetFloat(Tracker.ST.gameVariables.moveY, 0);
                        ActivateConstantIdling();
                        animDelay = -1;

                        if (lookTarget)
                        {
                            CheckFlip(lookTarget.transform.position.x, transform.position.x);
                        }
                    }
                    else if (animDelay == 1)
                    {
                        animDelay--;
                    }

                    // Pops the next waypoint. For example, a direct route [goal] with walkCounter
                    // 0 sets pos to goal with z -1, and walkCounter becomes -1, which ends the
                    // route.
                    if (walkCounter > moveTarget && (moves))
                    {
                        anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                        anim.enabled = true;

                        if (walkCounter < movementList.Count && walkCounter >= 0)
                        {
                            walkPosition = movementList[walkCounter];
                            animDelay = 1;

                            CheckFlip(walkPosition.x, pos[0]);
                            pos = walkPosition;
                            pos.z = -1;
                            walkCounter -= 1;

                                // The pet walks at speed 4 while more than one step is left and
                                // slows to 2 for the last step.
                                if (gameObject == gameVariables.petIdentifier)
                                {
                                    if (walkCounter > 1)
                                    {
                                        animalMoveSpeed = 4;
                                    }
                                    else
                                    {
                                        animalMoveSpeed = 2;
                                    }
                                }
                        }
                    }

                    // A daily-behaviour entity that reached its current time step's location, and
                    // has not yet done that step's action, stops animating and checks whether the
                    // action can start.
                    if (dailyBehaviors && this.gameObject.transform.position == dbController.myPaths[dbController.currentTimeStep].thisLocation && !dbController.completedAction)
                    {
                        TurnOffAnimations();
                        CheckDailyPosition();
                    }
                }

            }
            // MOVE TOWARD ACTION SPOT
            else if (!followingPlayer)
            {
                // Not yet at pos: walk toward it at animalMoveSpeed, 1.5 times faster while
                // pursuing. MoveTowards lands exactly on pos, so the arrival test above then
                // matches.
                if (entityState.pursuing)
                {
                    pursuitMult = 1.5f;
                }
                else
                {
                    pursuitMult = 1;
                }
                
                transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * (animalMoveSpeed * pursuitMult));

            }
        }


        // Following party members have no collider, so they never block clicks or casts while
        // trailing the player.
        if (myCollider)
        {
            myCollider.enabled = !followingPlayer;
        }

        ActivateFollow();
        // Pursuers re-path toward the player once a second, on the frame pursuitTimer resets to 0,
        // unless they are fleeing.
        if (entityState.pursuing && !entityState.fleeing)
        {
            if (pursuitTimer == 0)
            {
                InitiatePursuit(thePlayer.transform.position, true);
            }
        }

        if (waterOverlay != null)
        {
            waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 2;
            waterOverlay.sortingLayerName = mySpriteRenderer.sortingLayerName;
            // Eases the overlay alpha toward fadeDestination at 2 per second and lowers the
            // overlay by 0.2 × (1 − alpha). For example, alpha 0.5 puts it at y -0.1, and full
            // alpha puts it at 0.
            if (waterFading)
            {
                if (fadeStart != fadeDestination)
                {
                    if (waterOverlay != null)
                    {
                        fadeStart = Mathf.MoveTowards(fadeStart, fadeDestination, 2f * Time.deltaTime);
                        waterAlpha.a = fadeStart;
                        waterOverlay.color = waterAlpha;

                        waterPos[1] = -0.2f * (1 - fadeStart);
                        waterOverlay.gameObject.transform.localPosition = waterPos;
                    }
                }
                else
                {
                    waterFading = false;
                }
            }
        }
    }

    /// <summary>
    /// Moves a party member along the player's follow line. Party index 0 snaps onto the player. A
    /// member at index n aims for followList[n*3], or followList[n] while combatSafety is above 0,
    /// provided the follow list is long enough. Small follower objects trail behind on later slots.
    /// </summary>
    public void ActivateFollow()
    {
        if (followingPlayer)
        {
            int myPlayerIndex = Tracker.ST.partyController.partyMembers.IndexOf(gameObject);
            if (myPlayerIndex == 0)
            {
                transform.position = Tracker.ST.player.transform.position;
            }

            else if (Tracker.ST.playerController.followList.Count > (myPlayerIndex * 3))
            {

                // distanceAmount is measured to last frame's pos, before this frame's target is
                // chosen, and decides below whether the entity still walks.
                float distanceAmount = Vector2.Distance(transform.position, pos);

                float distParentChild = 1;

                // Distance to the slot two entries ahead of this member's own slot. For example,
                // member 2 aims at slot 6 and measures to slot 4.
                if (Tracker.ST.playerController.followList.Count > (myPlayerIndex * 3) - 2)
                {
                    distParentChild = Vector2.Distance(transform.position, Tracker.ST.playerController.followList[(myPlayerIndex * 3) - 2]);
                }

                float speedMod = 1;

                // speedMod is the squared distance to that slot, clamped to 0.5–1 while the player
                // moves and 0.35–0.75 while standing. For example, a distance of 0.8 gives 0.64 in
                // both cases, and 0.5 gives 0.25, which is raised to 0.5 or 0.35.
                if (Tracker.ST.playerController.currentlyMoving)
                {
                    speedMod = Mathf.Clamp(distParentChild * distParentChild, 0.5f, 1f);
                }
                else
                {
                    speedMod = Mathf.Clamp(distParentChild * distParentChild, 0.35f, 0.75f);
                }

                anim.SetFloat(Tracker.ST.gameVariables.moveX, 1f);
                anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, followSpeed * .65f * moveDamper);
                anim.speed = 1;
                anim.enabled = true;
                // While the player moves, the member heads straight for its slot, and any loose
                // spot is dropped.
                if (Tracker.ST.playerController.currentlyMoving)
                {
                    pos = Tracker.ST.playerController.followList[(myPlayerIndex * 3)];

                    if (Tracker.ST.playerController.combatSafety > 0)
                    {
                        pos = Tracker.ST.playerController.followList[myPlayerIndex];
                    }
                    pickedRandomSpot = false;
                }
                else if (pickedRandomSpot == false)
                {
                    // Player standing: the offset from this entity to its slot is rotated by a
                    // random whole angle from -60 to 59 degrees and scaled by 0.25. The result is
                    // added to the slot so that idle members spread out a little.
                    Vector3 randomAdd = Tracker.ST.playerController.followList[myPlayerIndex * 3] - (Vector2)transform.position;

                    if (Tracker.ST.playerController.combatSafety > 0)
                    {
                        randomAdd = Tracker.ST.playerController.followList[myPlayerIndex] - (Vector2)transform.position;
                    }

                    randomAdd[2] = 0;
                    randomAdd = (Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.Range(-60, 60))) * randomAdd) * 0.25f;

                   

                    // The loose spot, lowered by 0.5, is tested against moveMask. A blocked spot
                    // falls back to the exact slot and leaves pickedRandomSpot false, so a new
                    // spot is tried next frame.
                    hit = Physics2D.Raycast(Tracker.ST.playerController.followList[myPlayerIndex * 3] + (Vector2)randomAdd - new Vector2(0, 0.5f), Vector2.zero, 1, moveMask);

                    if (hit.collider == null)
                    {
                        pos = Tracker.ST.playerController.followList[myPlayerIndex * 3] + (Vector2)randomAdd;
                        pickedRandomSpot = true;
                    }
                    else
                    {
                        pos = Tracker.ST.playerController.followList[myPlayerIndex * 3];
                        pickedRandomSpot = false;
                    }
                
                }
                    pos[2] = -1;
               
                chosenFollowSpot = Tracker.ST.playerController.followList[myPlayerIndex * 3];
            
                    // Walks only when more than 0.01 from the previous target, at followSpeed ×
                    // speedMod × moveDamper clamped to 0.5–5. For example, 3 × 0.64 × 1 moves 1.92
                    // units per second.
                    if (distanceAmount > 0.01f)
                    {
                        currentlyMoving = true;

                    transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * Mathf.Clamp((followSpeed * speedMod * moveDamper), 0.5f, 5));
                    CheckFlip(pos.x, transform.position.x);
                    }
                    else
                    {
                        anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
                        currentlyMoving = false;
                        ActivateConstantIdling();
                    }

                    if (currentlyMoving && this)
                    {
                        Vector3 testPos = this.transform.position - new Vector3(0f, 0.4f, 0);
                        CheckTileType(testPos);
                    }
            }

            // Each follower object lerps toward the follow-line slot after this member's, clamped
            // into the list, with its trail shown. With an empty follow line it drifts back onto
            // this entity with the trail hidden, and it is always drawn one order above this
            // sprite.
            for (int i = 0; i < followers.Count; i++)
            {
                if (followers[i])
                {
                    if (Tracker.ST.playerController.followList.Count > 0)
                    {
                        followers[i].transform.parent.position = Vector3.Lerp(followers[i].transform.parent.position, Tracker.ST.playerController.followList[Mathf.Clamp(myPlayerIndex * 3 + 1 + i, 0, Tracker.ST.playerController.followList.Count - 1)], Time.deltaTime * 1.5f);
                        if (followers[i].myTR)
                        {
                            if (!followers[i].myTR.enabled)
                            {
                                followers[i].myTR.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        followers[i].transform.parent.position = Vector3.Lerp(followers[i].transform.parent.position, transform.position, Time.deltaTime * 5f);
                        if (followers[i].myTR)
                        {
                            if (followers[i].myTR.enabled)
                            {
                                followers[i].myTR.enabled = false;
                            }
                        }
                    }
                    followers[i].mySpriteRenderer.sortingOrder = mySpriteRenderer.sortingOrder + 1;
                }
            }
        }
    }

    public void LateUpdate()
    {
        if (enhanceLight != null)
        {
            // Places the light under the current frame's adjusted pivot (negated) at the saved z,
            // so it tracks the sprite frame by frame.
            Vector3 calculatedPivot = entityShadows.GetMyAdjustedPivot(mySprites[currentAnimationNum]) * -1;
            calculatedPivot[2] = lightZ;
            enhanceLight.transform.localPosition = calculatedPivot;
        }

        if (entityShadows && combatController != null && combatController.myFakeLightingRenderer != null)
        { 
            // In water, the rim mask renderer copies the current animation frame so the rim
            // lighting matches the sprite.
            if (inWater)
            {
                combatController.myRimMaskRenderer.sprite = mySprites[currentAnimationNum];
            }
        }

        currentY = transform.position.y;

        // Re-sorts after vertical movement. A wanderer whose order is still exactly 61 is also
        // re-sorted each frame until SetCharacterLayer changes it.
        if (currentY != lastY || (isWanderer && mySpriteRenderer.sortingOrder == 61))
        {
            SetCharacterLayer();
        }

        if (outlinerSpriteRenderer)
        {

            if (outlinerSpriteRenderer && isHero && entityStats.pixel64)
			{
                outlinerSpriteRenderer.gameObject.transform.localPosition = new Vector3(0f, 0.5f, 0);
            }

            outlinerSpriteRenderer.flipX = mySpriteRenderer.flipX;
        }

        // With an enhance light, the outliner follows its own sprite's adjusted pivot, which
        // replaces the 64-pixel offset set just above.
        if (enhanceLight)
        {
            outlinerSpriteRenderer.gameObject.transform.localPosition = entityShadows.GetMyAdjustedPivot(outlinerSpriteRenderer.sprite) * -1;
        }

        // A forced brute level is applied outside combat while the combat controller reports
        // bruteSet as false: brute becomes 1 plus the forced value, for example 3 for forcedBrute
        // 2, and DetermineBrute runs.
        if (entityState.forcedBrute > 0 && combatController && combatController.bruteSet == false && SceneController.sceneController.inCombat == false)
        {
            if (combatController)
            {
                if (entityState.forcedBrute > 0)
                {
                    combatController.brute = 1 + entityState.forcedBrute;
                    combatController.DetermineBrute();
                }
            }
        }
    }

    /// <summary>
    /// Picks the next random action. It returns without change while clicking is disabled, for
    /// daily-behaviour townsfolk, for wanderers, and while petrified. It also does nothing during
    /// dialogue, pursuit or sleep.
    /// </summary>
    public void ChooseAction()
    {
        if (sceneController.disableAllClicking)
        {
            return;
        }

        if (isTownsfolk && dailyBehaviors)
        {
            return;
        }

        if (isWanderer)
        {
            return;
        }

        if (anim.GetBool("Petrified"))
        {
            return;
        }

        if (!sceneController.dialogueOpen && !entityState.pursuing && !entityState.sleeping)
        {
            // Draws option 0–2 and a walk distance of 1–3 tiles, and resets waitCounter to
            // waitTime; Update carries out the action on the next frame.
            actionOption = UnityEngine.Random.Range(0, 3);
            walkDistance = UnityEngine.Random.Range(1, 4);
            pickAction = true;
            waitCounter = waitTime;
        }
    }

    /// <summary>
    /// Coroutine that sends a daily-behaviour entity to dbController.nextTargetLocation. It wakes
    /// the entity unless this step enters a bed and clears all action animations. After a random
    /// delay of up to 0.5 s, it walks straight there if the line is clear, or otherwise along a
    /// path that avoids avoidanceTiles.
    /// </summary>
    public IEnumerator GoToDailyLocation()
    {
        if (dbController.myPaths[dbController.currentTimeStep].enterBed != true)
        {
            entityState.sleeping = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        }

        if (actionAlert != null)
        {
            actionAlert.SetActive(mySpriteRenderer.enabled);
        }

        anim.SetBool(Tracker.ST.gameVariables.idling, false);
        anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);
        anim.SetBool(Tracker.ST.gameVariables.working, false);
        anim.SetBool(Tracker.ST.gameVariables.loopWork, false);
        Vector3 myPosition = gameObject.transform.position;
        clickPoint2DInt = dbController.nextTargetLocation;
        roundedStartingPos[0] = Mathf.RoundToInt(myPosition.x);
        roundedStartingPos[1] = Mathf.RoundToInt(myPosition.y);

        CheckFlip(clickPoint2DInt.x, gameObject.transform.position.x);

        yield return new WaitForSeconds(Random.Range(0, 0.5f));

        int mask;

        if (isFlying)
        {
            mask = Tracker.ST.gameVariables.flyingMoveMask;
        }
        else
        {
            mask = Tracker.ST.gameVariables.groundedMoveMask;
        }

        // A clear line gives a two-entry list of the target; after the reverse-and-trim below,
        // that leaves a single waypoint.
        hit = Physics2D.Linecast(transform.position, clickPoint2DInt, mask);
        if (hit.collider == null)
        {
            movementList.Clear();
            movementList.Add(clickPoint2DInt);
            movementList.Add(clickPoint2DInt);
        }
        else
        {
            findPaths.FindPath(false, entityStats, roundedStartingPos, clickPoint2DInt, avoidanceTiles, avoidanceTilemaps, false, 0, false, false);

            movementList.Clear();
            movementList.AddRange(findPaths.closedList);

        }

        walkCounter = -1;

        // Routes are reversed, and the entry that ends up last (the original first entry) is
        // dropped. walking then starts at the highest index, so Update pops waypoints from the end
        // of the list toward index 0.
        if (movementList.Count > 1)
        {
            anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, walkAnimSpeed);

            movementList.Reverse();
            movementList.RemoveAt(movementList.Count - 1);
            walkCounter = movementList.Count - 1;
            anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
            anim.enabled = true;
            pos = movementList[walkCounter];
            pos.z = -1;
        }

        CheckFlip(pos.x, gameObject.transform.position.x);
        currentlyMoving = true;

    }

    /// <summary>
    /// Starts the daily action only when the transform sits on the target location's x and y; it
    /// then marks the step completed so Update stops checking it.
    /// </summary>
    void CheckDailyPosition()
    {
        if (transform.position.x == dbController.nextTargetLocation.x && transform.position.y == dbController.nextTargetLocation.y)
        {
            currentlyMoving = false;
            InitiateDailyAction();
            dbController.completedAction = true;
        }
    }

    /// <summary>
    /// Runs the current daily step. That means idle or work with an extra 100 s of waiting, door
    /// transitions between location states, bed entry and exit, and finally waking the entity
    /// unless it just went to bed.
    /// </summary>
    public void InitiateDailyAction()
    {
        if (dbController.myPaths[dbController.currentTimeStep].performIdle)
        {
            InitiateIdleAction(true);
        }

        if (dbController.myPaths[dbController.currentTimeStep].performWork)
        {
            InitiateWorkAction(true);
        }

        // At a door, an entity whose step leads to a different location state than the scene
        // becomes visible and is placed at the next step's location; otherwise it is hidden.
        if (dbController.WasIAtADoor())
        {
            if (dbController.myPaths[dbController.currentTimeStep].m_locationState.ToString() != SceneController.sceneController.m_locationState.ToString())
            {
                dbController.EnableVisibility();
                transform.position = dbController.myPaths[dbController.nextTimeStep].thisLocation;
                pos = dbController.myPaths[dbController.nextTimeStep].thisLocation;
            }
            else
            {
                dbController.DisableVisibility();
            }
        }

        // Entering bed hides the entity. Indoors or underground, it also spawns a bed sleeper
        // once, guarded by isInBed.
        if (dbController.myPaths[dbController.currentTimeStep].enterBed == true)
        {
            dbController.DisableVisibility();
            if (SceneController.sceneController.m_locationState.ToString() == "Indoor" || SceneController.sceneController.m_locationState.ToString() == "Underground")
            {
                if (!dbController.isInBed)
                {
                    GenerateSleeper(dbController.bedLocation, dbController.bedColor, dbController.bedFlipped);
                    dbController.isInBed = true;
                }
            }
        }

        // Leaving bed destroys the bed object and wakes the entity; it reappears only if the
        // step's location state matches the scene.
        if (dbController.myPaths[dbController.currentTimeStep].exitBed == true)
        {
            dbController.isInBed = false;
            if (dbController.myPaths[dbController.currentTimeStep].m_locationState.ToString() == SceneController.sceneController.m_locationState.ToString())
            {
                dbController.EnableVisibility();
            }

            Destroy(dbController.myBed);

            entityState.sleeping = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        }

        if (dbController.myPaths[dbController.currentTimeStep].enterBed != true)
        {
            entityState.sleeping = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        }

        if (actionAlert != null)
        {
            actionAlert.SetActive(mySpriteRenderer.enabled);
        }
    }

    /// <summary>
    /// Starts an idle action. actionCounter = idleSpeed × 1.75 × idleLoops + 0.5, and waitCounter
    /// adds 2 more seconds plus 100 for daily actions. For example, idleSpeed 1 and 2 loops give
    /// 4.0 and 6.0 s.
    /// </summary>
    public void InitiateIdleAction(bool dailyAction)
    {
        lastAction = "Idle";

        // An entity flagged sleepAfterIdle also raises the sleeping animator flag at the start of
        // its idle.
        if (entityState.sleepAfterIdle)
        {
            anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
        }

        anim.SetBool(Tracker.ST.gameVariables.loopWork, false);

        int extraWait = 0;
        if (dailyAction)
        {
            extraWait = 100;
        }
        idleLoopsTaken = 0;
        workLoopsTaken = 0;
        animDelay = 1;
        anim.SetBool(Tracker.ST.gameVariables.idling, true);
        actionCounter = (idleSpeed * 1.75f * idleLoops + 0.5f);
        waitCounter = (actionCounter + 2 + extraWait);
        pickAction = false;
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        anim.SetFloat("AnimalIdleSpeed", idleSpeed);
        anim.enabled = true;
    }

    /// <summary>
    /// Starts a work action with the same timing as idle but uses workSpeed and workLoops. For
    /// example, workSpeed 2 and 1 loop give actionCounter 4.0 and waitCounter 6.0.
    /// </summary>
    public void InitiateWorkAction(bool dailyAction)
    {
        lastAction = "Work";
        anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);

        int extraWait = 0;
        if (dailyAction)
        {
            extraWait = 100;
        }
        workLoopsTaken = 0;
        idleLoopsTaken = 0;
        animDelay = 1;
        anim.SetBool(Tracker.ST.gameVariables.working, true);
        actionCounter = (workSpeed * 1.75f * workLoops + 0.5f);
        waitCounter = (actionCounter + 2 + extraWait);
        pickAction = false;
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        anim.SetFloat(Tracker.ST.gameVariables.animalWorkSpeed, workSpeed);
        anim.enabled = true;
    }

    /// <summary>
    /// Starts a taunt, timed like idle but without the extra 0.5 s. For example, idleSpeed 1 and 2
    /// loops give actionCounter 3.5 and waitCounter 5.5.
    /// </summary>
    public void InitiateTauntAction(bool dailyAction)
    {
        lastAction = "Taunt";
        anim.SetBool(Tracker.ST.gameVariables.loopWork, false);

        int extraWait = 0;
        if (dailyAction)
        {
            extraWait = 100;
        }
        idleLoopsTaken = 0;
        workLoopsTaken = 0;
        animDelay = 1;
        anim.SetBool(Tracker.ST.gameVariables.taunt, true);
        actionCounter = (idleSpeed * 1.75f * idleLoops);
        waitCounter = (actionCounter + 2 + extraWait);
        pickAction = false;
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        anim.SetFloat(Tracker.ST.gameVariables.animalIdleSpeed, idleSpeed);
        anim.enabled = true;
    }


    /// <summary>
    /// Spawns a bed at XYZLoc's x and y, and uses XYZLoc.z as the bed's x scale. It flips the bed's
    /// child sprites, marks the entity asleep, and hooks the bed's first two children to this
    /// sprite for layering.
    /// </summary>
    void GenerateSleeper(Vector3 XYZLoc, string bedColor, bool flipped)
    {
        if (SceneController.sceneController.availableBeds == null)
        {
            return;
        }

        // Chooses the bed prefab index: "blue" adds 1 and "double" adds 2. For example, "blue
        // double" gives 3, and the method returns if the scene holds fewer beds than that index
        // needs.
        int bedColorCoefficient = 0;
        if (bedColor.Contains("blue"))
        {
            bedColorCoefficient = 1;
        }
        if (bedColor.Contains("double"))
        {
            bedColorCoefficient += 2;
        }

        if (bedColorCoefficient >= SceneController.sceneController.availableBeds.Count)
        {
            return;
        }
        bedSleeper = SceneController.sceneController.availableBeds[bedColorCoefficient];
        Vector2 bedPlacement = new Vector2(XYZLoc.x, XYZLoc.y);

        // The scale is written onto the availableBeds entry itself before cloning, so the clone
        // inherits it.
        bedSleeper.transform.localScale = new Vector3(XYZLoc.z, 1, 1);

        if (dbController != null)
        {
            dbController.myBed = Instantiate(bedSleeper, bedPlacement, bedSleeper.transform.rotation);
        }

        foreach (Transform child in dbController.myBed.transform)
        {
            child.gameObject.GetComponent<SpriteRenderer>().flipX = flipped;
        }

        entityState.sleeping = true;
        dbController.myBed.gameObject.name = gameObject.name + "bed";

        // Child 0 and child 1 of the bed must carry LayerPositionMatcher components. Both get this
        // sprite as host and an offset raised by sleepYOffset truncated to an int.
        LayerPositionMatcher bedBot = dbController.myBed.gameObject.transform.GetChild(0).GetComponent<LayerPositionMatcher>();
        LayerPositionMatcher bedTop = dbController.myBed.gameObject.transform.GetChild(1).GetComponent<LayerPositionMatcher>();

        if (bedBot)
        {
            bedBot.myHost = gameObject;
            bedBot.myHostSpriteRenderer = mySpriteRenderer;
            bedBot.enabled = true;
            bedBot.layerOffset += (int)dbController.sleepYOffset;

            bedTop.myHost = gameObject;
            bedTop.myHostSpriteRenderer = mySpriteRenderer;
            bedTop.enabled = true;
            bedTop.layerOffset += (int)dbController.sleepYOffset;
        }
    }



    /// <summary>
    /// Click handler for talking or exchanging. It ignores clicks on hidden, petrified or
    /// party-member entities (party members only while not camping), while dead, during time skips,
    /// and while menus, casting or clicking locks are active.
    /// </summary>
    public void OnMouseDown()
    {
        if (!mySpriteRenderer.enabled)
        {
            return;
        }



        print("tried to click");
        print("usingProxy" + usingProxy);
        print("interactable" + interactable);

        if (entityState.petrified)
        {
            return;
        }

        if (Tracker.ST.partyController.partyMembers.Contains(gameObject) && !Tracker.ST.toggleLight.camping)
        {
            return;
        }

        if (inCombat == false && interactable && !Tracker.ST.timeController.timeAdvancing && !entityState.dead && !SceneController.sceneController.disableAllClicking)
        {
            if (usingProxy == false && Tracker.ST.uiController.IsPointerOverUIObject())
            {
                return;
            }

            if (SceneController.sceneController.disableCharClicking)
            {
                return;
            }

            print("X2");

            if (Tracker.ST.uiController.stashIsOpen)
            {
                return;
            }

            print("X3");

            if (Tracker.ST.spellDetails.castingSpell)
            {
                return;
            }

            print("X4");

            usingProxy = false;

            if (Tracker.ST.uiController.aMenuIsOpen)
            {
                return;
            }

            print("X5");

            // The clicked entity becomes the current talker before the distance checks, so later
            // UI calls know who is being addressed.
            Tracker.ST.uiController.currentTalker = this.gameObject;

            float dist = Vector2.Distance(Tracker.ST.playerController.transform.position, transform.position);

            if (!isWanderer && !Tracker.ST.uiController.interactionMenu.activeSelf && myDialogue != null)
            {
                if (Tracker.ST.uiController.charSelectMenu.transform.childCount > 4 || Tracker.ST.uiController.scrollController.gameObject.activeSelf)
                {
                    return;
                }

                // With the interaction joystick in use, the measured distance is reduced by 0.1,
                // which stretches the talk reach from 1.65 to 1.75 units.
                if (Tracker.ST.uiController.interactionJoystick.failedAndStillPressed || Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse)
                {
                    dist -= 0.1f;
                }

                if (dist <= 1.65f)
                {
                    
                    Tracker.ST.gameVariables.tutorialObject = gameObject;

                    Tracker.ST.uiController.TalkToggle();
                    return;
                }
            }

            // Harvestable or gift-reacting entities within 1.65 units open the exchange buttons.
            // The button highlighter moves to the first button and is shown only for controller or
            // WASD users.
            if (giveReactors.Count > 0 || harvestItem != "" || harvestMethod == "Bucket")
            {
                print("X6");

                if (Vector2.Distance(Tracker.ST.player.transform.position, transform.position) <= 1.65f)
                {
                    Tracker.ST.uiController.exchangeController.SetButtonStates(this, "Interact", giveReactors.Count > 0, false, false);

                    Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
                    Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.exchangeButtons;

                    if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
                    {
                        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];

                        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                        {

                            if (Tracker.ST.buttonHighlighter.myTarget)
                            {
                                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                            }
                        }

                        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Proceeds only when party membership matches camping state, that is a party member while
    /// camping or anyone else while not. Too far to talk, it sends the player walking over to talk,
    /// then clears the interaction timer.
    /// </summary>
    public void OnMouseUp()
    {
        if (Tracker.ST.partyController.partyMembers.Contains(gameObject) != Tracker.ST.toggleLight.camping)
        {
            return;
        }

        if (inCombat == false && interactable && !Tracker.ST.timeController.timeAdvancing && !entityState.dead && !SceneController.sceneController.disableAllClicking)
        {
            if (Tracker.ST.uiController.aMenuIsOpen)
            {
                return;
            }

            float dist = Vector2.Distance(Tracker.ST.playerController.transform.position, transform.position);

            if (!isWanderer && !Tracker.ST.uiController.interactionMenu.activeSelf && myDialogue != null)
            {
                if (dist > 1.65f)
                {
                    Tracker.ST.playerController.clickPointFloat = transform.position;
                    Tracker.ST.playerController.moveToTalk = true;
                    Tracker.ST.playerController.moveToTalker = this;
                    Tracker.ST.playerController.movementList.Clear();
                    Tracker.ST.playerController.GoToLocation(true);
                }
            }

            activateInteractionTimer = false;
            interactionTimer = 0;
            
            Tracker.ST.playerController.doNotMove = false;
        }

        // Entities listed as spell targets receive the pending spell on release, and the player's
        // next up-click is damped.
        if (Tracker.ST.spellDetails.interactableEntities.Contains(this))
        {
            List<EntityStats> temp = new List<EntityStats>();
            temp.Add(entityStats);
            Tracker.ST.spellDetails.InitateSpellOCharacter(temp);
            Tracker.ST.playerController.upClickDamper = 2;
            print("Resetting highlight buttons from decalcify");
            Tracker.ST.database.ResetHighlightButtons();
        }
    }

    /// <summary>
    /// Makes this entity the player's pet after the shared follow items are destroyed; the name is
    /// stored in game variables, and PutToSleep checks that name to skip the pet.
    /// </summary>
    public void MakePet()
    {
        Parser.DestroyAllSharedItemsWithName("_follow");

        Tracker.ST.playerController.petController = this;
        gameVariables.myVariables.hasPet = true;
        gameVariables.myVariables.petName = this.name;
    }

    public void FollowPlayer()
    {
        anim.SetBool(Tracker.ST.gameVariables.idling, false);
        anim.SetBool(Tracker.ST.gameVariables.working, false);

        walkCounter = -1;

        // Takes the player's own list object rather than a copy, so this entity walks the player's
        // route, and any change to one list changes the other.
        movementList = Tracker.ST.playerController.movementList;

        if (movementList.Count > 1)
        {
            walkCounter = movementList.Count - 1;
            anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
            anim.enabled = true;
            pos = movementList[walkCounter];
            pos.z = -1;

        }

        CheckFlip(pos.x, gameObject.transform.position.x);
        currentlyMoving = true;
    }

    /// <summary>
    /// Re-routes toward the player's current position at most once per 0.1 s. Walk animation speed
    /// is the route length clamped to 1–3, so longer routes animate faster.
    /// </summary>
    public void FollowPlayerX()
    {
        if (followXTimer <= 0)
        {
            followXTimer = 0.1f;
        }
        else
        {
            return;
        }

        anim.SetBool(Tracker.ST.gameVariables.idling, false);
        anim.SetBool(Tracker.ST.gameVariables.working, false);

        GoToLocation(Tracker.ST.playerController.transform.position);

        animalMoveSpeed = Mathf.Clamp(movementList.Count, 1, 3);

        anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, animalMoveSpeed);
    }

    /// <summary>
    /// Turns constant idling on only for alwaysIdling 1 and non-petrified entities. It forces it
    /// off while asleep, taunting, going to sleep, in transition, or idling toward sleep.
    /// </summary>
    void ActivateConstantIdling()
    {
        if (entityState.sleeping || anim.GetBool(Tracker.ST.gameVariables.taunt) || anim.GetBool(Tracker.ST.gameVariables.goingToSleep) || transitioningToSleep || (anim.GetBool(Tracker.ST.gameVariables.idling) && entityState.sleepAfterIdle))
        {
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            return;
        }

        if (alwaysIdling == 1 && !entityState.petrified)
        {
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, true);
            anim.SetFloat(Tracker.ST.gameVariables.constantlyIdlingSpeed, idlingSpeed);
            anim.enabled = true;
        }
    }

    /// <summary>
    /// Waits 0.01 s, clears idle, work and movement animation, then restores constant idling for
    /// alwaysIdling 1.
    /// </summary>
    public IEnumerator ResetAnimationsAfterHold()
    {

        yield return new WaitForSeconds(0.01f);

        TurnOffAnimations();
        if (alwaysIdling == 1)
        {
            ActivateConstantIdling();
        }

    }

    public void TurnOffAnimations()
    {
        anim.SetBool(Tracker.ST.gameVariables.idling, false);
        anim.SetBool(Tracker.ST.gameVariables.working, false);
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
        anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
        anim.SetFloat(Tracker.ST.gameVariables.moveY, 0);
        anim.enabled = true;
    }

    /// <summary>
    /// Routes to a point rounded half away from zero, so 2.5 becomes 3 and -2.5 becomes -3. Only a
    /// target cell free of moveMask colliders gets a path, built without avoidance tiles, and the
    /// walk animation runs at animalMoveSpeed / 3.5.
    /// </summary>
    public void TimelineMove(Vector2 clickPointFloat)
    {
        print("TimelineMove: " + this.name + " " + clickPointFloat.ToString());

        Vector3 myPosition = gameObject.transform.position;

        int myXRound;
        int myYRound;

        myXRound = (int)System.Math.Round(clickPointFloat.x, System.MidpointRounding.AwayFromZero);
        myYRound = (int)System.Math.Round(clickPointFloat.y, System.MidpointRounding.AwayFromZero);

        Vector2Int targetPosition = new Vector2Int(myXRound, myYRound);

        hit = Physics2D.Raycast(targetPosition, Vector2.zero, 1, moveMask);
        if (hit.collider == null)
        {

            print("Hit Nothing");

            roundedStartingPos[0] = Mathf.RoundToInt(myPosition.x);
            roundedStartingPos[1] = Mathf.RoundToInt(myPosition.y);

            findPaths.FindPath(false, entityStats, roundedStartingPos, targetPosition, null, null, false, 0, false, false);

            movementList.Clear();
            movementList.AddRange(findPaths.closedList);

            walkCounter = -1;

            if (movementList.Count > 1)
            {
                movementList.Reverse();

                movementList.RemoveAt(movementList.Count - 1);
                walkCounter = movementList.Count - 1;
                anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
                anim.enabled = true;
                pos = movementList[walkCounter];
                pos.z = -1;

                anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, animalMoveSpeed / 3.5f);
                anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            }

            CheckFlip(pos.x, gameObject.transform.position.x);

        }
        else
        {
            print("HIT SOMETHING");
        }

        // Whatever the cast result, any route longer than one entry faces the entity toward the
        // route's last entry.
        if (movementList.Count > 1)
        {
            print("Movement count  > 1");
            CheckFlip(movementList[movementList.Count - 1].x, gameObject.transform.position.x);
        }
    }

    /// <summary>
    /// Becoming visible re-sorts the sprite and, outside combat and the party, adds the entity to
    /// the scene's nearby lists once. Non-townsfolk are enabled again.
    /// </summary>
    void OnBecameVisible()
    {
        SetCharacterLayer();

        if (!Tracker.ST.partyController.partyMembers.Contains(gameObject) && addToEntityList && !inCombat)
        {
            if (!SceneController.sceneController.nearbyEntityController.Contains(this))
            {
                SceneController.sceneController.nearbyEntities.Add(gameObject);
                SceneController.sceneController.nearbyEntityController.Add(this);
            }
            if (!isTownsfolk)
            {
                enabled = true;
            }

            // A monster that appears while the party camps stays unnoticed and fully faded, with
            // its shadow off, and the player runs a spot check.
            if (isMonster && Tracker.ST.toggleLight.camping)
            {
                entityState.unnoticed = true;
                mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 0);
                Tracker.ST.playerController.EnemySpotCheck();
                entityShadows.mySpriteRenderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Going off screen removes non-party entities from the nearby lists and disables
    /// non-townsfolk, so they stop updating. Monsters are kept while the party camps.
    /// </summary>
    void OnBecameInvisible()
    {
        if (Tracker.ST.toggleLight.camping && isMonster)
        {
            return;
        }

        if (!inCombat && !Tracker.ST.partyController.partyMembers.Contains(gameObject) && addToEntityList)
        {
            if (SceneController.sceneController.nearbyEntityController.Contains(this))
            {
                SceneController.sceneController.nearbyEntities.Remove(gameObject);
                SceneController.sceneController.nearbyEntityController.Remove(this);
            }
            if (!isTownsfolk)
            {
                enabled = false;
            }
        }
    }

    /// <summary>
    /// Moves the sprite material's fade alpha from startingFade toward amountToFadeIn at speed per
    /// second, one step every 0.01 s. For example, speed 1 from 1 to 0 takes about a second, and it
    /// stops early if the object, renderer or material is gone or interruptFade is set.
    /// </summary>
    public IEnumerator Fade(float speed, float amountToFadeIn, float startingFade)
    {

        while (startingFade != amountToFadeIn)
        {
            if (this == null)
            {
                yield break;
            }

            if (interruptFade)
            {
                interruptFade = false;
                yield break;
            }

            startingFade = Mathf.MoveTowards(startingFade, amountToFadeIn, speed * Time.deltaTime);

            if (!mySpriteRenderer || !mySpriteRenderer.material)
            {
                yield break;
            }

            mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, startingFade);

            yield return new WaitForSeconds(0.01f);
        }

    }

    /// <summary>
    /// Tries one random step of walkDistance tiles in moveDirection. The test goes from the rounded
    /// current pos to the target, and a clear line on an allowed tile sets pos to the target, so
    /// Update does the walking. The loop runs once per call: success sets x to 0, and a block
    /// breaks out.
    /// </summary>
    IEnumerator MoveEntity(Vector3 moveDirection)
    {

        originalPos = pos;
        originalPos[2] = 0;;

        for (int x = walkDistance - 1; x > -1; x--)
        {


            // For example, pos (4, 2, -1), walkDistance 3 and right give originalPos (4, 2, 0) and
            // a target of (7, 2, 0).
            secondTestPos = Vector3Int.RoundToInt(originalPos) + (moveDirection * walkDistance);

            hit = Physics2D.Linecast(originalPos, secondTestPos, moveMask);

            // A collider on moveMask or an avoided or refused tile counts as blocked.
            if (hit.collider != null || CheckAvoidanceTiles(secondTestPos) || CheckRefusalTiles(secondTestPos))
            {
                // A blocked animal standing on the unblockable layer is put back at the spawn
                // child with the same name.
                if (entityStats.isAnimal)
                {
                    hit = Physics2D.Raycast(transform.position, Vector3.forward, 5, unblockableMask);

                    if (hit.collider != null)
                    {
                        for (int i = 0; i < sceneController.spawnEntities.transform.childCount; i++)

                        {
                            if (sceneController.spawnEntities.transform.GetChild(i).name == name)
                            {
                                transform.position = sceneController.spawnEntities.transform.GetChild(i).transform.position;
                                pos = transform.position;
                                break;
                            }
                        }
                    }
                }

                    // A blocked non-boss monster that stands on any obstruction-type layer is
                    // reset to its same-named spawn child. Without one, it probes each
                    // directionTest1 direction 20 units out and moves one unit along the first
                    // direction whose probe finds nothing.
                    if (entityStats.isMonster && !entityStats.isBoss && !entityStats.entityController.isHero && !entityStats.entityController.isTownsfolk)
                {
                    int stuckMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "HeroBlocker", "TransparentFX");
                    hit = Physics2D.Raycast(transform.position, Vector3.forward, 5, stuckMask);

                    if (hit.collider != null)
                    {
                        Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!" +name + " IS STUCK!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        bool didReset = false;
                        for (int i = 0; i < sceneController.spawnEntities.transform.childCount; i++)

                        {
                            if (sceneController.spawnEntities.transform.GetChild(i).name == name)
                            {
                                transform.position = sceneController.spawnEntities.transform.GetChild(i).transform.position;
                                pos = transform.position;
                                pos[2] = -1;

                                didReset = true;
                                break;
                            }
                        }

                        if (!didReset)
                        {
                            for (int i = 0; i < gameVariables.directionTest1.Count; i++)
                            {
                                print("Trying: " + transform.position.ToString() + ((Vector3)gameVariables.directionTest1[i] * 20).ToString());

                                hit = Physics2D.Raycast(transform.position + (Vector3)gameVariables.directionTest1[i] * 20, Vector3.forward, 5, stuckMask);

                                if (hit.collider == null)
                                {
                                    transform.position = transform.position + (Vector3)gameVariables.directionTest1[i];
                                    pos = transform.position;
                                    pos[2] = -1;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A first try longer than one tile simply gives up. A blocked one-tile try
                // rerolls: integer Random.Range(0, 1) always gives 0, so the next pick is another
                // move, and pickAction is raised only if the new distance is 1.
                if (x != 0)
                {
                    break;
                }

                if (walkDistance > 1)
                {
                    waitCounter += 1.5f * (walkDistance - 1);
                }

                actionOption = UnityEngine.Random.Range(0, 1);
                walkDistance = UnityEngine.Random.Range(1, 4);

                if (walkDistance == 1)
                {
                    pickAction = true;
                }
                break;
            }

            // A clear line still needs an allowed tile. CheckAdherenceTiles also refreshes surface
            // and water state at the target.
            if (hit.collider == null && CheckAdherenceTiles(secondTestPos))
            {

                x = 0;
                lastPosition = transform.position;
                pos = Vector3Int.RoundToInt(pos) + (moveDirection * walkDistance);

                animDelay = 1;
                anim.SetFloat(Tracker.ST.gameVariables.moveY, 1);
                anim.enabled = true;
                pickAction = false;
                anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, walkAnimSpeed);
                animalMoveSpeed = walkSpeed;
                anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
                anim.SetBool(Tracker.ST.gameVariables.idling, false);
                anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);
                anim.SetBool(Tracker.ST.gameVariables.working, false);
                anim.SetBool(Tracker.ST.gameVariables.loopWork, false);
                // Each successful step adds 1.5 s to waitCounter, and the coroutine waits 1 /
                // walkSpeed seconds before finishing.
                waitCounter += 1.5f;
                currentlyMoving = true;
            }

            CheckFlip(pos.x, gameObject.transform.position.x);


            yield return new WaitForSeconds(1 / walkSpeed);

        }
    }

    /// <summary>
    /// True when any avoidance tilemap holds a tile named in avoidanceTiles at the test cell. The
    /// cell is the floor of the test position shifted by −1 in x and y, with z 0, and an empty name
    /// list returns false at once.
    /// </summary>
    bool CheckAvoidanceTiles(Vector3 testPos)
    {
        if (avoidanceTiles.Count == 0)
        {
            return false;
        }

        isThereATile = null;
        testPosInt = Vector3Int.FloorToInt(testPos);
        testPosInt[0] -= 1;
        testPosInt[1] -= 1;
        testPosInt[2] = 0;

        if (avoidanceTilemaps != null)
        {
            for (int i = 0; i < avoidanceTilemaps.Count; i++)
            {
                isThereATile = avoidanceTilemaps[i].GetTile(testPosInt);

                if (isThereATile != null)
                {
                    if (avoidanceTiles.Contains(isThereATile.name))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same cell lookup as CheckAvoidanceTiles but against refusalTiles; an empty list returns
    /// false.
    /// </summary>
    bool CheckRefusalTiles(Vector3 testPos)
    {
        if (refusalTiles.Count == 0)
        {
            return false;
        }

        isThereATile = null;
        testPosInt = Vector3Int.FloorToInt(testPos);
        testPosInt[0] -= 1;
        testPosInt[1] -= 1;
        testPosInt[2] = 0;

        if (avoidanceTilemaps != null)
        {
            for (int i = 0; i < avoidanceTilemaps.Count; i++)
            {
                isThereATile = avoidanceTilemaps[i].GetTile(testPosInt);

                if (isThereATile != null)
                {
                    if (refusalTiles.Contains(isThereATile.name))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when adherenceTiles is empty, or when any avoidance tilemap has a listed tile at the
    /// shifted, floored test cell. As a side effect it runs CheckTileType on the same position.
    /// </summary>
    bool CheckAdherenceTiles(Vector3 testPos)
    {
        CheckTileType(testPos);

        testPosInt = Vector3Int.FloorToInt(testPos);
        testPosInt[0] -= 1;
        testPosInt[1] -= 1;
        testPosInt[2] = 0;

        isThereATile = null;

        if (adherenceTiles.Count == 0)
        {
            return true;
        }

        if (avoidanceTilemaps != null)
        {
            for (int i = 0; i < avoidanceTilemaps.Count; i++)
            {
                isThereATile = avoidanceTilemaps[i].GetTile(testPosInt);

                if (isThereATile != null)
                {
                    if (adherenceTiles.Contains(isThereATile.name))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the surface under a position and returns the first sprite name found, or "" when none
    /// is found or the entity flies. Scene avoidance tilemaps are searched from last to first, and
    /// the search stops at the first one with a sprite in the cell. The cell is the rounded
    /// position shifted by −1 in x and y, taken relative to each tilemap's floored origin.
    /// </summary>
    public string CheckTileType(Vector3 testPos)
    {
        if (isFlying)
		{
            return "";
        }

        testPosInt = Vector3Int.RoundToInt(testPos);
        testPosInt[0] -= 1;
        testPosInt[1] -= 1;
        testPosInt[2] = 0;

        isThereATile = null;
        isThereASprite = null;

        // Each call starts a fade-out of the water overlay; the water branch below turns it into a
        // fade-in instead.
        foundWater = false;
        fadeDestination = 0;
        fadeStart = waterAlpha.a;
        waterFading = true;
        string firstFoundSprite = "";

        if (SceneController.sceneController.avoidanceTilemaps != null)
        {
            for (int i = SceneController.sceneController.avoidanceTilemaps.Count - 1; i > -1; i--)
            {
                if (SceneController.sceneController.avoidanceTilemaps[i] == null)
                {
                    continue;
                }

                firstFoundSprite = "";
                tilePosInt = Vector3Int.FloorToInt(SceneController.sceneController.avoidanceTilemaps[i].transform.position);
                isThereASprite = SceneController.sceneController.avoidanceTilemaps[i].GetSprite(testPosInt - tilePosInt);

                if (isThereASprite != null)
                {
                    firstFoundSprite = isThereASprite.name;

                    // Visible (or inactive) entities map sprite prefixes to surfaceType. The order
                    // matters: "tgrav" and "tgras" are tested before the shorter prefixes, and "w"
                    // comes last.
                    if ( mySpriteRenderer && gameObject && (mySpriteRenderer.isVisible  || !gameObject.activeSelf))
                    {
                        if (firstFoundSprite.StartsWith("tdi", System.StringComparison.Ordinal))
                        {
                            surfaceType = "dirt";
                        }
                        else if (firstFoundSprite.StartsWith("tgrav", System.StringComparison.Ordinal))
                        {
                            surfaceType = "grit";
                        }
                        else if (firstFoundSprite.StartsWith("tgras", System.StringComparison.Ordinal))
                        {
                            surfaceType = "grass";
                        }
                        else if (firstFoundSprite.StartsWith("tst", System.StringComparison.Ordinal))
                        {
                            surfaceType = "stone";
                        }
                        else if (firstFoundSprite.StartsWith("tw", System.StringComparison.Ordinal))
                        {
                            surfaceType = "wood";
                        }
                        else if (firstFoundSprite.StartsWith("tc", System.StringComparison.Ordinal))
                        {
                            surfaceType = "carpet";
                        }
                        else if (firstFoundSprite.StartsWith("w", System.StringComparison.Ordinal))
                        {
                            // A "w" sprite only counts as water if a Water-layer collider lies
                            // under the test position. Otherwise the surface stays as it was.
                            hit = Physics2D.Raycast(testPos, Vector3.forward, 5, waterMask);

                            if (hit.collider != null)
                            {
                                foundWater = true;
                                surfaceType = "water";
                                // Takes the sprite name's last four characters, splits them on '_'
                                // and parses the final part as the overlay index base. For
                                // example, a name ending "e_21" gives 21, then floor(21 / 8) × 8 +
                                // 15 = 31, used only if the water atlas is longer than 31.
                                strToCut = firstFoundSprite.Substring(firstFoundSprite.Length - 4);
                                strCut = strToCut.Split('_');

                                float waterBitValue = int.Parse(strCut[strCut.Length - 1]);
                                waterBitValue = (Mathf.Floor(waterBitValue / 8) * 8) + 15;
                                if (waterOverlay)
                                {
                                    if (waterBitValue < gameVariables.waterAtlas.Length)
                                    {
                                        waterOverlay.sprite = gameVariables.waterAtlas[(int)waterBitValue];

                                        if (isFlying)
                                        {
                                            waterOverlay.enabled = false;
                                        }
                                    }
                                }
                            }


                        }
                    }
                    else
                    {
                        // Entities off screen skip the surface mapping but still detect water, so
                        // inWater stays correct while unseen.
                        if (firstFoundSprite.StartsWith("w", System.StringComparison.Ordinal))
                        {
                            hit = Physics2D.Raycast(testPos, Vector3.forward, 5, waterMask);

                            if (hit.collider != null)
                            {
                                foundWater = true;
                                surfaceType = "water";
                                strToCut = firstFoundSprite.Substring(firstFoundSprite.Length - 4);
                                strCut = strToCut.Split('_');

                                float waterBitValue = int.Parse(strCut[strCut.Length - 1]);
                                waterBitValue = (Mathf.Floor(waterBitValue / 8) * 8) + 15;
                                if (waterOverlay)
                                {
                                    if (waterBitValue < gameVariables.waterAtlas.Length)
                                    {
                                        waterOverlay.sprite = gameVariables.waterAtlas[(int)waterBitValue];

                                        if (isFlying)
                                        {
                                            waterOverlay.enabled = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }




                if (isThereASprite != null)
                {
                    break;
                }
            }
        }

        previousTileName = firstFoundSprite;

        // In water, the overlay fades in, shadows get waterMod 0.075, null stat changes are
        // pruned, and every "OnFire" stat change is returned to normal. Out of water, inWater is
        // cleared and waterMod is reset to 1.
        if (foundWater)
        {
            fadeDestination = 1;
            fadeStart = waterAlpha.a;
            waterFading = true;
            inWater = true;
            if (entityShadows)
            {
                entityShadows.waterMod = 0.075f;
            }

            if (entityStats)
            {
                for (int statI = entityStats.statChange.Count - 1; statI > -1; statI--)
                {
                    if (entityStats.statChange[statI] == null)
                    {
                        entityStats.statChange.RemoveAt(statI);
                    }
                }

                for (int statI = entityStats.statChange.Count - 1; statI > -1; statI--)
                {
                    if (entityStats.statChange[statI] != null && entityStats.statChange[statI].SB != null && entityStats.statChange[statI].SB.statChangeTitle == "OnFire")
                    {
                        entityStats.statChange[statI].ReturnStatsToNormal();
                    }
                }
            }
        }
        else
        {
            inWater = false;
            if (entityShadows)
            {
                entityShadows.waterMod = 1f;
            }
        }

        return firstFoundSprite;
    }

    /// <summary>
    /// Faces the sprite and shadow left when pos1x is left of pos2x and right when it is greater,
    /// leaving both unchanged when equal. The result is stored in entityState and passed on to the
    /// combat outliners.
    /// </summary>
    public void CheckFlip(float pos1x, float pos2x)
    {
        if (pos1x < pos2x)
        {
            mySpriteRenderer.flipX = true;
            myShadowSpriteRenderer.flipX = true;
        }
        else if (pos1x > pos2x)
        {
            mySpriteRenderer.flipX = false;
            myShadowSpriteRenderer.flipX = false;
        }

       entityState._lookup_entityFlipX = mySpriteRenderer.flipX;

        if (combatController)
        {
            combatController.FlipOutliners();
        }
    }


    /// <summary>
    /// Freezes the animator for two seconds per configured loop of the chosen action, for example 6
    /// s for 3 idle loops, then resets the animations.
    /// </summary>
    public IEnumerator IncreaseLoops(bool idle, bool work)
    {

        anim.enabled = false;

        int loopsCompleted = 0;

        if (idle)
        {
            loopsCompleted = (int)idleLoops;
        }
        else if (work)
        {
            loopsCompleted = (int)workLoops;
        }

        yield return new WaitForSeconds(loopsCompleted * 2);
        StartCoroutine(ResetAnimationsAfterHold());
    }

    public void StopMovement()
    {
        movementList.Clear();
        walkCounter = -1;
        entityState.pursuing = false;
    }

    /// <summary>
    /// Each call counts one finished idle or work loop and switches the animator into its loop
    /// state. Once the count equals the configured loops, that action is turned off and
    /// actionCounter is set to 0.05 so Update ends it shortly after. For example, with 2 idle
    /// loops, the second call ends the idle.
    /// </summary>
    public void StopAnimation()
    {

        if (entityState.sleepAfterIdle)
        {
            if (enhanceLight != null)
            {
                enhanceLight.gameObject.SetActive(false);
            }
        }
 
        if (anim.GetBool(Tracker.ST.gameVariables.idling))
        {
            idleLoopsTaken++;
            anim.SetBool(Tracker.ST.gameVariables.idling, false);
            anim.SetBool(Tracker.ST.gameVariables.loopIdle, true);
        }

        if (anim.GetBool(Tracker.ST.gameVariables.working))
        {
            workLoopsTaken++;
            anim.SetBool(Tracker.ST.gameVariables.working, false);
            anim.SetBool(Tracker.ST.gameVariables.loopWork, true);
        }

        // idleLoops and workLoops are floats compared for exact equality with the counters that
        // StopAnimation raises by 1 from 0.
        if (idleLoops == idleLoopsTaken)
        {
            anim.SetBool(Tracker.ST.gameVariables.idling, false);
            anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            actionCounter = 0.05f;
        }

        if (workLoops == workLoopsTaken)
        {
            anim.SetBool(Tracker.ST.gameVariables.working, false);
            anim.SetBool(Tracker.ST.gameVariables.loopWork, false);
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            actionCounter = 0.05f;
        }
    }

    public void SetWorking()
    {
        anim.SetBool(Tracker.ST.gameVariables.working, true);
        anim.SetBool(Tracker.ST.gameVariables.loopWork, false);
    }

    public void SetIdling()
    {
        anim.SetBool(Tracker.ST.gameVariables.idling, true);
        anim.SetBool(Tracker.ST.gameVariables.loopIdle, false);
    }

    /// <summary>
    /// Holds the last frame of an idle or work action when the matching hold flag is set, by
    /// disabling the animator for the IncreaseLoops duration.
    /// </summary>
    public void HaltAnimations()
    {
        if(anim.GetBool(Tracker.ST.gameVariables.idling) && holdIdleEndFrame)
        {
            StartCoroutine(IncreaseLoops(true, false));
            anim.enabled = false;
        }

        if (anim.GetBool(Tracker.ST.gameVariables.working) && holdWorkEndFrame)
        {
            StartCoroutine(IncreaseLoops(false, true));
            anim.enabled = false;
        }

    }

    /// <summary>
    /// On a walking, non-flying entity, spawns a ripple and plays a water step every 0.175 s while
    /// it is over a Water collider. Without water under it, it checks again after 0.05 s.
    /// </summary>
    public void MakeRipples()
    {
        if (!isFlying && rippleTimer < 0)
		{
            hit = Physics2D.Raycast(transform.position, Vector3.forward, 5, waterMask);

            if (hit.collider == null)
            {
                rippleTimer = 0.05f;
                return;
            }

            rippleTimer = 0.175f;

            // The shared ripple renderers are sorted 10 orders above and below this sprite before
            // the ripple trail is cloned.
            gameVariables.botRippleRenderer.sortingLayerName = "Characters";
            gameVariables.botRippleRenderer.sortingOrder = mySpriteRenderer.sortingOrder + 10;
            gameVariables.topRippleRenderer.sortingLayerName = "Characters";
            gameVariables.topRippleRenderer.sortingOrder = mySpriteRenderer.sortingOrder - 10;

            Instantiate(gameVariables.rippleTrail, transform.position, Quaternion.identity).SetActive(true);

            int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsWater.Count);
            if (Tracker.ST.soundController.footstepsWater.Count > 1)
            {


                while (lastPlayIndex == value)
                {
                    value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsWater.Count);
                }
            }
            lastPlayIndex = value;

            audioClip = Tracker.ST.soundController.footstepsWater[value];
            audioVolume = 0.5f;

            myAudioSource.PlayOneShot(audioClip, audioVolume * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// Plays one footstep clip picked at random for surfaceType, scaled by the master volume and by
    /// 0.75 while sneaking. Unknown surfaces use dirt steps, and flying entities play wing flaps
    /// instead.
    /// </summary>
    public void PlayFootsteps()
    {
        if (!makeFootsepSounds)
		{
            return;
		}

        float soundMod = 1f;
        if (entityState.sneaking)
        {
            soundMod = 0.75f;
        }

        if (!isFlying)
		{
            // Per-surface volumes before the master scale: dirt 0.04, grass 0.03, wood 0.25, stone
            // 0.2, grit 0.065 and carpet 0.3.
            if (surfaceType == "dirt")
            {
                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsDirt.Count);
                if (Tracker.ST.soundController.footstepsDirt.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsDirt.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsDirt[value];
                audioVolume = 0.04f;
            }
            else if (surfaceType == "grass")
            {
                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsGrass.Count);
                if (Tracker.ST.soundController.footstepsGrass.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsGrass.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsGrass[value];
                audioVolume = 0.03f;
            }
            else if (surfaceType == "wood")
            {

                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsWood.Count);
                if (Tracker.ST.soundController.footstepsWood.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsWood.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsWood[value];
                audioVolume = 0.25f;
            }
            else if (surfaceType == "stone")
            {

                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsStone.Count);
                if (Tracker.ST.soundController.footstepsStone.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsStone.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsStone[value];
                audioVolume = 0.2f;
            }
            else if (surfaceType == "grit")
            {

                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsGrit.Count);
                if (Tracker.ST.soundController.footstepsGrit.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsGrit.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsGrit[value];
                audioVolume = 0.065f;
            }
            else if (surfaceType == "carpet")
            {

                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsCarpet.Count);
                if (Tracker.ST.soundController.footstepsCarpet.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsCarpet.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsCarpet[value];
                audioVolume = 0.3f;
            }
            else
            {

                int value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsDirt.Count);
                if (Tracker.ST.soundController.footstepsDirt.Count > 1)
                {


                    while (lastPlayIndex == value)
                    {
                        value = UnityEngine.Random.Range(0, Tracker.ST.soundController.footstepsDirt.Count);
                    }
                }
                lastPlayIndex = value;

                audioClip = Tracker.ST.soundController.footstepsDirt[value];
                audioVolume = 0.04f;
            }

            myAudioSource.PlayOneShot(audioClip, audioVolume * Tracker.ST.settingsController.masterSoundVolume * soundMod);
        }
		else
		{

            int newRandom = 0;

            // Custom wingSounds replace the shared wing flaps when any are set. A wingVolume of
            // exactly 1 means the default of 0.25, and any other value is used as given.
            List <AudioClip> myWingClips = Tracker.ST.soundController.wingFlaps;

            if (wingSounds.Count > 0)
            {
                myWingClips = wingSounds;
            }
           
            newRandom = UnityEngine.Random.Range(0, myWingClips.Count);

            if (myWingClips.Count > 1)
            {
                while (lastPlayIndex == newRandom)
                {
                    newRandom = UnityEngine.Random.Range(0, myWingClips.Count);
                }
            }
            lastPlayIndex = newRandom;

            audioClip = myWingClips[newRandom];
            if(wingVolume != 1)
			{
                audioVolume = wingVolume;
            }
            else
			{
                audioVolume = 0.25f;
            }

            myAudioSource.PlayOneShot(audioClip, audioVolume * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// Plays a random idle clip after idleSoundDelay, but only while the idling flag is set, time
    /// is not advancing and clips exist. With holdIdleEndFrame it stays silent after the first
    /// counted loop.
    /// </summary>
    public void PlayIdling()
    {
        if (holdIdleEndFrame && idleLoopsTaken > 0)
        {
            return;
        }

        audioClip = null;

        if (!anim.GetBool(Tracker.ST.gameVariables.idling))
        {
            return;
        }

        if (Tracker.ST.timeController.timeAdvancing == true)
        {
            return;
        }

        if (idleSounds.Count < 1)
        {
            return;
        }

        int random = UnityEngine.Random.Range(0, idleSounds.Count);

        audioClip = idleSounds[random];
        StartCoroutine(PlaySound(audioClip, 1, idleSoundDelay));
    }

    /// <summary>
    /// Work counterpart of PlayIdling, using workSounds, workSoundDelay and workLoopsTaken.
    /// </summary>
    public void PlayWorking()
    {
        if (holdWorkEndFrame && workLoopsTaken > 0)
        {
            return;
        }

        audioClip = null;

        if (!anim.GetBool(Tracker.ST.gameVariables.working))
        {
            return;
        }

        if (Tracker.ST.timeController.timeAdvancing == true)
        {
            return;
        }

        if (workSounds.Count < 1)
        {
            return;
        }

        int random = UnityEngine.Random.Range(0, workSounds.Count);

        audioClip = workSounds[random];
        StartCoroutine(PlaySound(audioClip, 1, workSoundDelay));
    }

    public void PlayAwaken()
    {
        audioClip = null;

        if (awakenSounds.Count < 1)
        {
            return;
        }

        int random = UnityEngine.Random.Range(0, awakenSounds.Count);

        audioClip = awakenSounds[random];
        StartCoroutine(PlaySound(audioClip, 1, awakenSoundDelay));
    }

    /// <summary>
    /// Waits delayTime and then plays the clip on this entity's own audio source at playVolume
    /// times the master volume.
    /// </summary>
    IEnumerator PlaySound(AudioClip thisClip, float playVolume, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        myAudioSource.PlayOneShot(thisClip, playVolume * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Plays at once on the shared sfxPlayer instead of this entity's source.
    /// </summary>
    void PlaySoundReg(AudioClip thisClip, float playVolume, float delayTime)
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(thisClip, playVolume * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Tests whether this entity notices spotTarget. It refreshes the target's hide value, then
    /// returns false while fleeing, idling or working. A spot needs a clear sight line, the target
    /// within spotDistance (one less with the torch off), and a passed Awareness check. A success
    /// marks the entity alerted and may play the alert sound.
    /// </summary>
    public bool SpotCheck(EntityController spotTarget)
    {

        spotTarget.CalulateHideValue(spotTarget.name == "Player");



        if (entityState.fleeing)
        {
            return false;

        }

        if (anim.GetBool(Tracker.ST.gameVariables.idling))
        {
            return false;
        }

        if (anim.GetBool(Tracker.ST.gameVariables.working))
        {
            return false;
        }

        float torchTest = 0;
        if (!Tracker.ST.toggleLight.torchStatus)
		{
            torchTest = -1;
		}

        bool result = false;

        // Subtracted from the target's hide value: +5 when alerted, −10 when asleep, +5 when any
        // LightSpell object exists, and the monster's level. For example, an alerted level-3
        // monster near a light spell uses hideValue − 13 + spotBoost.
        int masterHideBoost = 0;
        if (entityState.alerted)
        {
            masterHideBoost += 5;
        }
        if (entityState.sleeping)
        {
            masterHideBoost -= 10;
        }


        int lightBoost = 0;
        lastHit = "";
        // Null entries are pruned from the shared objectSpells list while searching it for a
        // LightSpell.
        for (int i = Tracker.ST.spellDetails.objectSpells.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.spellDetails.objectSpells[i] == null)
            {
                Tracker.ST.spellDetails.objectSpells.RemoveAt(i);
            }
            else if (Tracker.ST.spellDetails.objectSpells[i].name == "LightSpell")
            {
                lightBoost = 5;
            }
        }

        masterHideBoost += lightBoost;

        if (entityStats.isMonster)
        {
            masterHideBoost += (int)entityStats.LVL;
        }

        // Camping swaps in the campfire mask, and monsters always add the TransparentFX layer to
        // what blocks their sight.
        int sightMask = attackMask;
        if (Tracker.ST.toggleLight.camping)
        {
            sightMask = Tracker.ST.gameVariables.campfireMask;
        }

        if (isMonster)
        {
            sightMask = sightMask | 1 << LayerMask.NameToLayer("TransparentFX");
        }

        float spottingdistance = 99;

        if (spottingUnblockable)
        {
            spottingdistance = Vector2.Distance(gameObject.transform.position, spotTarget.gameObject.transform.position);
            hit = Physics2D.Linecast(gameObject.transform.position, spotTarget.gameObject.transform.position, unblockableMask);
        }
        else
        {
            hit = Physics2D.Linecast(gameObject.transform.position, spotTarget.gameObject.transform.position, sightMask);
        }

        float realtimeDistance = Vector2.Distance(gameObject.transform.position, spotTarget.gameObject.transform.position);

        if (hit.collider == null)
        {
            if (realtimeDistance <= spotDistance + torchTest || spottingdistance <= spotDistance + torchTest)
            {
                // In range, a success leaves spotTimeOutTimer at 5.5 so the alert lapses 0.5 s
                // later unless it is renewed. A failed check, being out of range or a blocked line
                // sets 1, which leaves 5 s.
                spotTimeOutTimer = 5.5f;
                if (Tracker.ST.leveler.SkillCheck(gameObject, spotTarget.hideValue - masterHideBoost + spotBoost, "Awareness", 1f, false, true))
                {
                    result = true;

                    if (!entityState.pursuing && !entityState.alerted)
                    {
                        if (alertTimer <= 0)
                        {
                            alertTimer = 4;
                            if (!isLivestock && !isTownsfolk && !isWanderer)
                            {
                                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.alertSounds[0], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                            }
                        }
                    }

                    entityState.alerted = true;
                }
                else
                {
                    spotTimeOutTimer = 1;
                }
            }
            else
            {
                spotTimeOutTimer = 1;
            }
        }
        else
        {
            if (hit.collider != null)
            {
                lastHit = hit.collider.name;
            }
            spotTimeOutTimer = 1;
        }

        return result;
    }

    /// <summary>
    /// Reacts to a noticed player. Monsters above four fifths of the party level, or any caller
    /// passing ignoreLvl, get the marker, wake up and start pursuing one second later. Weaker ones
    /// show Attention4, and spotTimeOutTimer is set to -10 so their alert lasts 16 s. For example,
    /// party level 15 gives a threshold of 12.
    /// </summary>
    public IEnumerator InitiatePursuitAttention(string prefabName, bool ignoreLvl)
    {

        if (anim.GetBool(Tracker.ST.gameVariables.goingToSleep))
        {
            yield break;
        }

        if (entityStats.LVL > partyController.AssessPartyLevel(false) / 5 * 4 || ignoreLvl)
        {
            AddInterestMarker(prefabName);
            WakeUp();
            yield return new WaitForSeconds(1f);
            InitiatePursuit(thePlayer.transform.position, true);
        }
        else
        {
            AddInterestMarker("Attention4");
            spotTimeOutTimer = -10;

            yield return null;
        }
    }

    /// <summary>
    /// Builds a pursuit route to targetLoc with avoidance tiles. An unblockable collider named
    /// MonsterBlockers on the line, or at the rounded target, ends pursuit instead, and so does a
    /// going-to-sleep animation.
    /// </summary>
    public void InitiatePursuit(Vector3 targetLoc, bool isPursuing)
    {
        if (this == null)
        {
            return;
        }

        hit = Physics2D.Linecast(gameObject.transform.position, targetLoc, unblockableMask);

        if(hit.collider == null)
		{
            hit = Physics2D.Raycast(Vector2Int.RoundToInt(targetLoc), Vector3.forward, 5, unblockableMask);
        }

        if (hit.collider != null)
        {
            lastHit = hit.collider.name;
        }

        if (lastHit == "MonsterBlockers")
        {
            entityState.pursuing = false;
            print("Player entered safe area");
            return;
        }

        if (anim.GetBool(Tracker.ST.gameVariables.goingToSleep))
        {
            return;
        }
        pickAction = false;
        entityState.pursuing = isPursuing;
        Vector3 myPosition = gameObject.transform.position;

        roundedStartingPos[0] = Mathf.RoundToInt(myPosition.x);
        roundedStartingPos[1] = Mathf.RoundToInt(myPosition.y);

        findPaths.FindPath(false, entityStats, roundedStartingPos, targetLoc, avoidanceTiles, avoidanceTilemaps, false, 0, false, false);
        movementList.Clear();
        movementList.AddRange(findPaths.closedList);
        anim.SetBool(Tracker.ST.gameVariables.idling, false);
        anim.SetBool(Tracker.ST.gameVariables.working, false);
        anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);

        if (targetLoc == transform.position)
        {
            movementList.Clear();
        }

        // Unlike the other routing methods, this drops the first closedList entry (only when more
        // than two remain) before reversing. It sets walkCounter but not pos, so walking starts
        // once Update finds the entity standing on pos.
        if (movementList.Count > 1)
        {
            if (movementList.Count > 2)
            {
                movementList.RemoveAt(0);
            }

            walkCounter = movementList.Count - 1;

            movementList.Reverse();

            anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, walkAnimSpeed);

            animalMoveSpeed = walkSpeed;
        }
        else
        {
            // No usable route, or a target already reached, clears the list and falls back to
            // ChooseAction.
            movementList.Clear();

            ChooseAction();
        }

        currentlyMoving = true;
    }

    /// <summary>
    /// Replaces the alert marker over this entity with the named prefab from Prefabs/Highlighters,
    /// parented one unit above it at 0.4 scale. Attention2 and Attention4 are only shown while
    /// alertTimer is above 3.9.
    /// </summary>
    public void AddInterestMarker(string prefabName)
    {

        if (actionAlert != null)
        {
            Destroy(actionAlert);
        }

        if (actionAlert != null)
        {
            if (actionAlert.name == prefabName)
            {
                return;
            }
        }

        if (prefabName == "Attention2" || prefabName == "Attention4")
        {
            if (alertTimer <= 3.9f)
            {
                return;
            }
        }



        GameObject alert = Instantiate(Resources.Load("Prefabs/Highlighters/" + prefabName) as GameObject, transform.position, Quaternion.identity);

        alert.transform.SetParent(transform, true);
        alert.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        alert.transform.localPosition = new Vector3(0, 1f, 0);
        alert.name = prefabName;
        actionAlert = alert;
    }

    /// <summary>
    /// Rebuilds hideValue. For the player it adds torch light, the stealth skill while hidden (the
    /// party's shared skill, or the entity's own for monsters) and 2 when standing still, and
    /// hideMod is added in every case. For example, torch 1, stealth 3 and standing give 6 +
    /// hideMod.
    /// </summary>
    public void CalulateHideValue(bool asPlayer)
    {
        hideValue = 0f;

        if (asPlayer)
        {
            hideValue += Tracker.ST.toggleLight.torchLight;

            if (entityState.hidden)
            {
                if (!entityStats.isMonster)
                {
                    hideValue += partyController.GetSharedSkill(partyController.partyMembers[0], "Stealth", false, false);
                }
                else
                {
                    hideValue += Parser.GetSkillLvl(entityStats, entityStats.skillsHolder.mySkills, "Stealth");
                }
            }

            if (!currentlyMoving)
            {
                hideValue += 2;
            }
        }

        hideValue += hideMod;
    }

    /// <summary>
    /// Makes the entity flee for timeToBeAfraid seconds with extra fleeBalance, then removes that
    /// amount. With overlapping calls, fleeing is cleared as soon as the first one ends.
    /// </summary>
    public IEnumerator TemporaryFear(float fearToAdd, float timeToBeAfraid)
    {
        entityState.fleeing = true;

        fleeBalance +=fearToAdd;

        yield return new WaitForSeconds(timeToBeAfraid);

        fleeBalance -= fearToAdd;

        entityState.fleeing = false;
    }

    /// <summary>
    /// Opens the interaction menu over this entity once interactionTimer passes 0.175 s and pauses
    /// the game with timeScale 0. The menu sits 40 canvas-scaled, DPI-scaled pixels above the
    /// entity's screen point, and its first child is disabled beyond 1.65 units.
    /// </summary>
    public void ActivateMenu()
    {
        if (interactable && !inCombat && interactionTimer > 0.175f)
        {
            Time.timeScale = 0;
            Tracker.ST.uiController.interactionMenu.SetActive(true);

            Tracker.ST.uiController.CheckDistanceDisable(Tracker.ST.uiController.interactionMenu.transform.GetChild(0).gameObject, thePlayer, gameObject, 1.65f);

            Vector2 screenPosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(transform.position);

            screenPosition[1] += (40 * Tracker.ST.uiController.canvasScale) * Tracker.ST.settingsController.dpiValue;

            Tracker.ST.uiController.interactionMenu.transform.SetParent(SceneController.sceneController.uiController.canvasRect, false);
            Tracker.ST.uiController.interactionMenu.transform.position = screenPosition;
            Tracker.ST.uiController.interactionMenu.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Starts the waking animation for a sleeping entity not already waking. Entities held in the
    /// spawner's spawnChooser are left alone, and the enhance light comes back after lightDelay or
    /// at once.
    /// </summary>
    public void WakeUp()
    {
        if (entityState == null || anim == null)
        {
            return;
        }

        if (SceneController.sceneController.spawnEntities != null && SceneController.sceneController.spawnEntities.spawnController.spawnChooser.Contains(gameObject))
        {
            return;
        }

        if (entityState.sleeping && !anim.GetBool(Tracker.ST.gameVariables.waking))
        {
            anim.SetBool(Tracker.ST.gameVariables.waking, true);

            if (enhanceLight != null)
            {
                if (entityState.lightDelay > 0)
                {
                    StartCoroutine(ToggleEnhanceLight(true, entityState.lightDelay));
                }
                else
                {
                    enhanceLight.gameObject.SetActive(true);


                }
            }

        }
    }

    /// <summary>
    /// Starts going to sleep unless the entity is the pet, fleeing or moving. All activity flags
    /// are cleared, and the light goes off after 0.25 s when the object is active;
    /// entityState.sleeping is set later by EndOfGoToSleep.
    /// </summary>
    public void PutToSleep()
    {
        if (!this)
        {
            return;
        }

        if (Tracker.ST.gameVariables.myVariables.petName == name)
        {
            return;
        }

        if (entityState.fleeing)
        {
            return;
        }

        if (currentlyMoving)
        {
            return;
        }

        if (!entityState.sleeping)
        {
            anim.SetBool(Tracker.ST.gameVariables.waking, false);
            anim.SetBool(Tracker.ST.gameVariables.idling, false);
            anim.SetBool(Tracker.ST.gameVariables.working, false);
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
            anim.SetBool(Tracker.ST.gameVariables.goingToSleep, true);

            if (gameObject.activeSelf)
            {
                StartCoroutine(ToggleEnhanceLight(false, 0.25f));
			}
        }
    }

    /// <summary>
    /// Ends waking: clears the waking and sleeping animator flags and marks the entity awake.
    /// </summary>
    public void EndOFAwaken()
	{
        anim.SetBool(Tracker.ST.gameVariables.waking, false);
        anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        entityState.sleeping = false;
    }

    /// <summary>
    /// Ends falling asleep: marks the entity asleep and not pursuing, hides the shadow and rim
    /// lighting unless shadowWhileSleeping, and clears transitioningToSleep.
    /// </summary>
    public void EndOfGoToSleep()
	{
        anim.SetBool(Tracker.ST.gameVariables.goingToSleep, false);
        anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
        anim.SetBool(Tracker.ST.gameVariables.waking, false);
        entityState.sleeping = true;
        entityState.pursuing = false;

        if (!entityState.shadowWhileSleeping)
		{
            entityShadows.fakeRimLighting.gameObject.SetActive(false);
            entityShadows.mySpriteRenderer.enabled = false;
        }

        if (hideWhenAlseep)
		{
            entityState.unnoticed = true;
        }

        transitioningToSleep = false;
    }

    /// <summary>
    /// For sleepAfterIdle entities, switches straight from idling into sleep and stops any pursuit.
    /// </summary>
    public void SleepAfterIdle()
	{
        if (entityState.sleepAfterIdle)
        {
            anim.enabled = true;
            anim.SetBool(Tracker.ST.gameVariables.idling, false);
            anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
            entityState.sleeping = true;
            entityState.pursuing = false;
        }
    }

    /// <summary>
    /// Regenerates the spawnable roster when a non-hero sees a new player level total, or when the
    /// roster is empty outside the menu_start scene, and stores the new total.
    /// </summary>
    public void GenerateSpawnables()
    {
        if ((SceneController.sceneController.playerLevelTotal != entityState.playerLevelTotal && !isHero) || (SceneController.sceneController.sceneName != "menu_start" && entityState.mySpawnables.Count == 0))
        {
            entityState.playerLevelTotal = SceneController.sceneController.playerLevelTotal;
            entityState.mySpawnables = Tracker.ST.generateMonsterRoster.PreGenerateList(combatController.featController, combatOverride);
        }
    }

    /// <summary>
    /// Always removes the current alert marker; outside combat, it adds a quest marker while
    /// GetQuestNum is positive.
    /// </summary>
    public void ShowQuestMarker()
	{
        if (SceneController.sceneController.inCombat == true)
		{
            Destroy(actionAlert);
            return;
		}

        Destroy(actionAlert);
        if (GetQuestNum() > 0)
        {
            AddInterestMarker("QuestMarker");
        }
    }

    /// <summary>
    /// Starts at questWords.Count and subtracts one for each pair of active quest and word that
    /// match, or whose word is "". For example, words ["A", "B"] with quest A taken give 1, so a
    /// marker still shows.
    /// </summary>
    public int GetQuestNum()
    {
        int questFailures = 0;
        if (questWords.Count > 0)
        {
            questFailures = questWords.Count;
            for (int myQuestsIndex = 0; myQuestsIndex < Tracker.ST.gameVariables.myQuests.Count; myQuestsIndex++)
            {
                for (int questWordsIndex = 0; questWordsIndex < questWords.Count; questWordsIndex++)
                {
                    if (Tracker.ST.gameVariables.myQuests[myQuestsIndex].questName == questWords[questWordsIndex] || questWords[questWordsIndex] == "")
                    {
                        questFailures = questFailures - 1;
                    }
                }
            }
        }

        return questFailures;
    }

    
    /// <summary>
    /// Skipped while moving. With randomSleepTime it sleeps at or after sleepTime or before
    /// wakeTime, and with randomWakeTime it wakes between them. For example, thresholds 0.75 and
    /// 0.25 mean sleep at 0.9 and 0.1 and wake at 0.5.
    /// </summary>
    public void CheckForRandomSleepWake()
	{
        if (currentlyMoving)
		{
            return;
		}

        if (randomSleepTime)
        {
            if (dayNightController.currentTimeOfDay >= sleepTime || dayNightController.currentTimeOfDay < wakeTime)
            {
                if (!entityState.sleeping)
                {
                    PutToSleep();
                }
            }
        }

        if (randomWakeTime)
        {
            if (dayNightController.currentTimeOfDay >= wakeTime && dayNightController.currentTimeOfDay < sleepTime && entityState.sleeping)
            {
                WakeUp();
            }
        }
    }

    public void BeginMoveSpecialized(Vector3 goTohere, float delayTime, bool destroyIfFailed)
	{
        StartCoroutine(GoToLocationSpecailzed(goTohere, delayTime, destroyIfFailed));
	}

    /// <summary>
    /// Paths to goTohere without avoidance tiles, waits delayTime, and only then reads
    /// findPaths.closedList. An empty result hides the sprite and, with destroyIfFailed, starts the
    /// follower's TimeOut(2) as an environment spell coroutine. Any route disables the
    /// FollowerController.
    /// </summary>
    public IEnumerator GoToLocationSpecailzed(Vector3 goTohere, float delayTime, bool destroyIfFailed)
	{
        if (this == null)
		{
            yield break;
		}

        print(name + " is GOING TO LOCATION: " + goTohere.ToString());
        Vector3 myPosition = gameObject.transform.position;

        roundedStartingPos[0] = Mathf.RoundToInt(myPosition.x);
        roundedStartingPos[1] = Mathf.RoundToInt(myPosition.y);

        findPaths.FindPath(false, entityStats, myPosition, goTohere, null, null, false, 0, false, false);
        yield return new WaitForSeconds(delayTime);

        if (this == null)
        {
            yield break;
        }

        FollowerController followerController = GetComponent<FollowerController>();

        if (findPaths.closedList.Count > 0)
        {
            if (followerController != null)
            {
                followerController.enabled = false;
            }
        }
        else
		{
            if (destroyIfFailed)
            {
                mySpriteRenderer.enabled = false;
                IEnumerator myDestroy = followerController.TimeOut(2);
                Tracker.ST.spellDetails.environmentConditionSpells.Add(myDestroy);
                StartCoroutine(myDestroy);

            }
            yield break;
        }

        movementList.Clear();
        movementList.AddRange(findPaths.closedList);
        walkCounter = -1;

        if (movementList.Count > 1)
        {
            movementList.Reverse();
            movementList.RemoveAt(movementList.Count - 1);
            walkCounter = movementList.Count - 1;
            anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
            anim.enabled = true;
            pickAction = false;
            anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, walkAnimSpeed);
            animalMoveSpeed = walkSpeed;
            pos = movementList[walkCounter];
            pos.z = -1;
        }

        CheckFlip(pos.x, gameObject.transform.position.x);
        currentlyMoving = true;
    }

    /// <summary>
    /// General route request. It returns false at once when the same target is asked from the same
    /// rounded cell as the last failure. A clear line gives a direct single waypoint, and a blocked
    /// one asks the pathfinder without avoidance tiles. The result is whether any waypoint remains
    /// after trimming.
    /// </summary>
    public bool GoToLocation(Vector3 goTohere)
    {
        if (this == null)
        {
            return false;
        }

        Vector3 myPosition = gameObject.transform.position;

        roundedStartingPos[0] = Mathf.RoundToInt(myPosition.x);
        roundedStartingPos[1] = Mathf.RoundToInt(myPosition.y);

        int mask;

        if (isFlying)
        {
            mask = Tracker.ST.gameVariables.flyingMoveMask;
        }
        else
        {
            mask = Tracker.ST.gameVariables.groundedMoveMask;
        }

        // Both cached failure positions are compared in either slot, so start and target are
        // matched loosely.
        if(goTohere == lastFailedMovePos1 || goTohere == lastFailedMovePos2)
		{
            if((Vector3)roundedStartingPos == lastFailedMovePos1 || (Vector3)roundedStartingPos == lastFailedMovePos2)
			{
                return false;
            }
		}


        hit = Physics2D.Linecast(transform.position, goTohere, mask);
        if (hit.collider == null)
        {
            movementList.Clear();
            movementList.Add(goTohere);
            movementList.Add(goTohere);
        }
        else
        {
            findPaths.FindPath(false, entityStats, roundedStartingPos, goTohere, null, null, false, 0, false, false);

            movementList.Clear();
            movementList.AddRange(findPaths.closedList);
        }

        walkCounter = -1;

        if (movementList.Count > 1)
        {
            movementList.Reverse();
            movementList.RemoveAt(movementList.Count - 1);
            walkCounter = movementList.Count - 1;
            anim.SetFloat(Tracker.ST.gameVariables.moveX, 1);
            anim.enabled = true;
            pickAction = false;
            anim.SetFloat(Tracker.ST.gameVariables.animalWalkSpeed, walkAnimSpeed);
            animalMoveSpeed = walkSpeed;
            pos = movementList[walkCounter];
            pos.z = -1;
        }
		else
		{
            lastFailedMovePos1 = (Vector3)roundedStartingPos;
            lastFailedMovePos2 = goTohere;
        }

        CheckFlip(pos.x, gameObject.transform.position.x);

        return movementList.Count > 0;
    }

    /// <summary>
    /// Sorts a visible sprite by height: order = round(−y × 100) + 60 + eleveation, plus 1 for
    /// party members. For example, y = 2.3 gives −170, so lower entities draw in front. Rim
    /// lighting, buffs and the water overlay are then offset from this order.
    /// </summary>
    public void SetCharacterLayer()
	{
        if (mySpriteRenderer.isVisible == false)
        {
            return;
        }

        mySpriteRenderer.sortingOrder = Mathf.RoundToInt(-gameObject.transform.position.y * 100) + 60 + eleveation;

        if (Tracker.ST.partyController.partyMembers.Contains(gameObject))
        {
            mySpriteRenderer.sortingOrder = mySpriteRenderer.sortingOrder + 1;
        }



        if (entityShadows.fakeRimLighting != null)
        {
            entityShadows.fakeRimLighting.rimMaskRenderer.frontSortingOrder = mySpriteRenderer.sortingOrder + 2;
            entityShadows.fakeRimLighting.rimMaskRenderer.backSortingOrder = mySpriteRenderer.sortingOrder;

            if (combatController)
            {
                for (int i = 0; i < combatController.buffs.Count; i++)
                {
                    if (combatController.buffs[i] != null)
                    {
                        combatController.buffs[i].sortingOrder = mySpriteRenderer.sortingOrder + 1;
                    }
                }

            }
        }

        if (waterOverlay != null)
        {
            waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 1;
            waterOverlay.sortingLayerName = mySpriteRenderer.sortingLayerName;
            
        }
    }

    /// <summary>
    /// Applies petrification: a petrified entity is forced awake and not pursuing, and the
    /// animator's Petrified flag is set. Returns whether the entity is petrified.
    /// </summary>
    public bool CheckPetrifiedState()
    {
        if (entityState.petrified)
        {
            entityState.sleeping = false;
            entityState.pursuing = false;
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
            anim.SetBool("Petrified", true);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// After waitTime seconds, shows or hides the enhance light if it still exists.
    /// </summary>
    public IEnumerator ToggleEnhanceLight(bool toggleValue, float waitTime)
	{
        yield return new WaitForSeconds(waitTime);

        if (enhanceLight != null)
        {
            enhanceLight.gameObject.SetActive(toggleValue);
        }
    }

    /// <summary>
    /// Clears the unnoticed flag 1.25 s after waking.
    /// </summary>
    public IEnumerator BecomeNoticedAfterAwake()
	{
        yield return new WaitForSeconds(1.25f);
        entityState.unnoticed = false;
    }

    public void ToggleStealth2()
	{
        ToggleStealth(false);
	}

    /// <summary>
    /// Switches stealth and flips entityState.hidden. Hiding fades the sprite out at one unit per
    /// second, halves move speed to 1.75 (animator speed 0.5) and sets the shadow fade from the old
    /// stealthMod before lowering it to 0.1. Unhiding reverses all of these; the hide value is then
    /// recalculated as the player.
    /// </summary>
    public void ToggleStealth(bool playSound)
    {
        if (!entityState.hidden)
        {
            if (playSound)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[(int)SoundSPellsSO.CurrentSoundSpell.F2_SoundEffect], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
            entityShadows.shadowFadeAmount = 0.5f * entityShadows.stealthMod;
            entityShadows.stealthMod = 0.1f;
            StartCoroutine(Fade(1, 0, 1));
            entityState.sneaking = true;
            animalMoveSpeed = 1.75f;
            anim.speed = animalMoveSpeed / 3.5f;
        }
        else
        {
            if (playSound)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[(int)SoundSPellsSO.CurrentSoundSpell.F3_SoundEffect], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
            }
            entityShadows.shadowFadeAmount = 1;
            entityShadows.stealthMod = 1;
            StartCoroutine(Fade(1, 1, 0));
            entityState.sneaking = false;
            animalMoveSpeed = 3.5f;
            anim.speed = animalMoveSpeed / 3.5f;
        }
        entityState.hidden = !entityState.hidden;
        CalulateHideValue(true);
    }

    /// <summary>
    /// Forwards to Unity's SendMessage, which calls the named method on every component of this
    /// GameObject.
    /// </summary>
    public void SendMessageMe(string message)
	{
        SendMessage(message);
	}

    /// <summary>
    /// For a dead or petrified entity, releases whichever camp role it holds (first aid, keep watch
    /// or music). The role's index becomes 9999, and every child of the role's hero holder except
    /// the first is destroyed.
    /// </summary>
    public void ClearDeadCampRoles()
	{
        if (entityState.dead || entityState.petrified)
        {
            if (gameObject == Tracker.ST.uiController.firstAider)
            {
                Tracker.ST.uiController.firstAider = null;
                Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
                entityState.tending = false;
                for (int i = 1; i < Tracker.ST.uiController.fAHeroHolder.childCount; i++)
                {
                    Destroy(Tracker.ST.uiController.fAHeroHolder.GetChild(i).gameObject);
                }
            }
            else if (gameObject == Tracker.ST.uiController.keepWatcher)
            {
                Tracker.ST.uiController.keepWatcher = null;
                Tracker.ST.gameVariables.myVariables.watchIndex = 9999;
                entityState.watching = false;
                for (int i = 1; i < Tracker.ST.uiController.kWHeroHolder.childCount; i++)
                {
                    Destroy(Tracker.ST.uiController.kWHeroHolder.GetChild(i).gameObject);
                }
            }
            else if (gameObject == Tracker.ST.uiController.musicPlayer)
            {
                Tracker.ST.uiController.musicPlayer = null;
                Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
                entityState.watching = false;
                for (int i = 1; i < Tracker.ST.uiController.pMHeroHolder.childCount; i++)
                {
                    Destroy(Tracker.ST.uiController.pMHeroHolder.GetChild(i).gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Shows an Attention1 marker 0.75 above entities whose hero base still has unmet keywords,
    /// skipping party members and anything named like a party collection entry.
    /// </summary>
    public void GenerateInterest()
    {
        for (int i = 0; i < Tracker.ST.partyController.partyCollection.Count; i++)
        {
            if (Tracker.ST.partyController.partyCollection[i].name == name)
            {
                return;
            }
        }

        if (!entityStats)
        {
            return;
        }

        if (!Tracker.ST.partyController.partyMembers.Contains(gameObject) && Tracker.ST.database._heroBaseCollection.Contains(entityStats.heroBase))
        {
            int heroIndex = Tracker.ST.database._heroBaseCollection.IndexOf(entityStats.heroBase);
            if (Tracker.ST.database._heroBaseCollection[heroIndex].unmetKeywords.Count > 0)
            {
                Destroy(actionAlert);

                GameObject alert = Instantiate(Resources.Load("Prefabs/Highlighters/" + "Attention1") as GameObject, transform.position, Quaternion.identity);

                alert.transform.SetParent(transform, true);
                alert.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                alert.transform.localPosition = new Vector3(0, 0.75f, 0);

                actionAlert = alert;
            }
        }
    }

    /// <summary>
    /// Adds every keyword option text from the dialogue that the hero base does not yet know to
    /// iKnowTheseWords. It creates that list when missing, which needs entityStats.heroBase
    /// whenever a dialogue is set.
    /// </summary>
    public void CheckForNewWords()
    {
        if (!myDialogue)
        {
            return;
        }

        if (entityStats.heroBase.iKnowTheseWords == null)
        {
            entityStats.heroBase.iKnowTheseWords = new List<string>();
        }
        List<string> newWords = new List<string>();

        for (int optionIndex = 0; optionIndex < myDialogue.keywordsNode.options.Count; optionIndex++)
        {
            bool wasMatch = false;
            for (int wordIndex = entityStats.heroBase.iKnowTheseWords.Count - 1; wordIndex > -1; wordIndex--)
            {
                if (entityStats.heroBase.iKnowTheseWords[wordIndex] == myDialogue.keywordsNode.options[optionIndex].text)
                {
                    wasMatch = true;
                }
            }

            if (!wasMatch)
            {
                newWords.Add(myDialogue.keywordsNode.options[optionIndex].text);
            }
        }

        for (int newWordsIndex = 0; newWordsIndex < newWords.Count; newWordsIndex++)
        {
            entityStats.heroBase.iKnowTheseWords.Add(newWords[newWordsIndex]);
        }
    }

    /// <summary>
    /// True when any quest not yet completed names this GameObject as its giver.
    /// </summary>
    public bool CheckForTakenQuests()
    {
        if (!myDialogue)
        {
            return false;
        }

        for (int questIndex = 0; questIndex < Tracker.ST.gameVariables.myQuests.Count; questIndex++)
        {
            if (!Tracker.ST.gameVariables.myQuests[questIndex].completed)
            {
                if (Tracker.ST.gameVariables.myQuests[questIndex].questGiver == name)
				{
                    print("Matched");
                    return true;
				}
            }
        }
        return false;
    }

    /// <summary>
    /// Gives weak monsters a flee balance. A monster is weak at a level at or below two thirds of
    /// the party level. For example, with party level 15 the threshold is 10, so level 4 gives −5 −
    /// (4 − 10) = 1, and level 10 or more than 5 levels lower clamps into 0–5.
    /// </summary>
    public void SetFleeLevels()
    {
        if (entityStats.LVL <= Tracker.ST.partyController.AssessPartyLevel(false) / 3 * 2)
        {
            float baseModifier = entityStats.LVL - (Tracker.ST.partyController.AssessPartyLevel(false) / 3 * 2);
            fleeBalance = Mathf.Clamp(-5 - baseModifier, 0, 5);
        }
    }
}
