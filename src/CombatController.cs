using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CombatController : MonoBehaviour
{
    public bool isMonster;
    public bool hasWeapon;
    public bool dropItems = true;
    public int musicIndex;
    public int numberOfActionsLeft = 1;
    public bool isMoving;
    public bool isDead;
    public bool markedForDelete;
    public bool poisoned;
    public bool chilled;
    public bool summoned;
    public bool runningAfraid;
    public bool morphing;
    public bool heroSummoned;
    public CombatController summoner;

    public Slider mySlider;
    public Text sliderText;

    /// <summary>
    /// Size multiplier set by DetermineBrute: 1 for a normal entity, otherwise 1 plus a multiple of
    /// 0.25, such as 1.5. A value above 1 is kept when DetermineBrute runs again.
    /// </summary>
    public float brute = 1;
    /// <summary>
    /// Hue, saturation and value written to the brute material properties when DetermineBrute rolls
    /// a one-step brute. HSV2 is used for a two-step brute, and larger brutes keep the material's
    /// current values.
    /// </summary>
    public Vector3 HSV = new Vector3(0, 1, 0);
    public Vector3 HSV2 = new Vector3(0, 1, 0);
    public bool fled;
    public bool hidden;
    public List<string> lastSpecialUsed = new List<string>();
    public List<string> usedAgainstMe = new List<string>();
    public List<string> lastAttackedMe = new List<string>();
    public List<string> lastDamageType = new List<string>();
    public List<FollowerController> followers = new List<FollowerController>();
    public bool waterCoroutineActive;
    public bool hasMoved;
    public bool overrideMouse;
    public bool dontMoveOnInit;
    public bool delayed;
    public bool inKillProcess;

    /// <summary>
    /// Local positions for buff icons, rebuilt in Awake from the children of buffLocationHolder,
    /// each shifted by the holder's own local position.
    /// </summary>
    public List<Vector3> buffLocations = new List<Vector3>();
    /// <summary>
    /// Added to the weapon's sorting order in SetMainLayers and handed to the weapon's rim
    /// lighting, so a value of 2 draws the weapon two orders higher than with 0.
    /// </summary>
    public int handOffset;
    public List<SpriteRenderer> buffs = new List<SpriteRenderer>();
    public int turnsTaken;
    public bool wasOffsetThisFrame;
    public bool bruteSet;
    public string followUpAbility;
    public CombatController lastAttacked;

    public bool usingAutoButton;
    public bool onAuto;
    public bool fullAuto;
    public bool canAutoBeDisabled;

    /// <summary>
    /// Multiplies animSpeed or moveAnimSpeed whenever the animator speed is restored after a move
    /// or attack; 1 leaves the base speeds unchanged.
    /// </summary>
    public float speedModifier = 1;
    public float attackAnimSpeed = 1;
    /// <summary>
    /// Tiles this entity may still walk this turn. GoToLocation and EnterField trim paths to this
    /// length, Update takes one off per step, and GoToLocation refuses to start while the current
    /// entity's value is zero or below.
    /// </summary>
    public int moveLimit = 100;
    /// <summary>
    /// Path being walked, stored destination first: index 0 is the last tile reached, and Update
    /// consumes entries from walkCounter downward.
    /// </summary>
    public List<Vector2> movementList = new List<Vector2>();
    public Vector2Int currentLocation = new Vector2Int(0, 0);
    /// <summary>
    /// Never assigned anywhere in this class, so it stays the zero vector; it is passed as the
    /// raycast direction by the tile probes in GoToLocation and EnterField.
    /// </summary>
    private Vector2 clickPoint2DInt = new Vector2(0, 0);
    public FindPathing findPaths;
    public EntityShadow entityShadows;
    public SceneController sceneController;
    public DayNightController dayNightController;
    public GameVariables gameVariables;
    public CombatCycler combatCycler;
    public CombatCalculator combatCalculator;

    public CombatController downTarget;

    public EntityStats entityStats;
    public EntityController entityController;
    public FeatController featController;


    public TrailRenderer trailRenderer;
    /// <summary>
    /// World units per second used by Update's MoveTowards. Start also feeds it to the
    /// AnimalWalkSpeed animator float, at full value for enemies and at half for everyone else.
    /// </summary>
    public float entityMoveSpeed;
    private GameObject thisGameObject;
    public Transform healthBarLoc;
    public Transform buffLocationHolder;
    public Transform buffHolder;

    /// <summary>
    /// Position of the step being walked. Update moves the transform toward it, and the transform
    /// matching it exactly counts as having landed on the tile.
    /// </summary>
    public Vector3 pos;
    public Vector3 lastPos;
    public Animator anim;
	public float moveAnimSpeed;
    public float animSpeed;

    public Animator weaponAnim;
    public Animator childWeaponAnim;
    [Header("SOUND")]
    public List<AudioClip> deathSound;
    public List<AudioClip> femaleDeathSound;
    public List<AudioClip> tauntSound;
	public List<AudioClip> specialSound;
    /// <summary>
    /// Set to 1 on the frame a new step starts, so the next landing does not zero the movement
    /// floats; this keeps the walk animation running between consecutive steps. After the final
    /// step the floats are zeroed one landed frame later.
    /// </summary>
    public int animDelay;


    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer myShadowSpriteRenderer;
    public SpriteRenderer myWeaponSpriteRenderer;
    public SpriteRenderer myWeaponShadowSpriteRenderer;
    public Vector3 lastPosition;
    public int stuckTimer;
    /// <summary>
    /// Index of the next movementList entry to walk. A value of -1 means no steps remain, which is
    /// also part of Update's arrival test.
    /// </summary>
    public int walkCounter;
    /// <summary>
    /// Lower bound for walkCounter: Update takes a new step only while walkCounter is greater than
    /// this, so with the default -1 every entry down to index 0 is walked.
    /// </summary>
    public int moveTarget = -1;

    /// <summary>
    /// Seeded in Start with a random whole number from 0 to 6 and counted down by Update while the
    /// entity stands on its tile.
    /// </summary>
    public float waitCounter;
    public float waitTime;
    /// <summary>
    /// True from InitiateAttackAnimation until EndAttackAnimation. While it is set, clicks on this
    /// entity, facing changes from movement and idle weapon poses are ignored.
    /// </summary>
    public bool isAttacking;

    Vector3 walkPosition;
    public bool currentlyMoving;
    /// <summary>
    /// One-shot flag: when set, the next Start disables this component after finishing its setup
    /// and clears the flag.
    /// </summary>
    public bool disableAfterRun;

    public Vector2 clickPointFloat;
    public Vector2Int clickPointInt;
    public Vector3 clickPoint3D;
    private int clickPointX;
    private int clickPointY;
    private int tempX;
    private int tempY;

    public bool newDestinationInitiated = false;
    private int enterMask;
    private int blockMask;
    private int attackMask;
    /// <summary>
    /// Tile the entity walks to, or is placed on, when entering the field; read by
    /// EnterFieldDelayer and InitiateStaticEntry.
    /// </summary>
    public Vector3 combatStartPosition;
    public Vector3 defaultStartPosition;
    /// <summary>
    /// Tile last previewed by SubForMouseButtonDown. A release or Android tap that resolves to the
    /// same tile confirms the move. The touch Moved phase sets it to (5000, 5000) so the preview
    /// that follows cannot match it.
    /// </summary>
    public Vector2 testAttackPosition;

    public GameObject myWeapon;
    public GameObject myShield;
    public GameObject myArmor;

    /// <summary>
    /// Parts of a weapon offset string split on '_': index 0 picks the weapon sprite and index 1
    /// the extension piece sprite, so "4_9" gives sprite 4 and extension sprite 9.
    /// </summary>
    public string[] weaponCutter = { "0", "0" };
    /// <summary>
    /// Parts of a shield offset string split on '-': index 0 is the shield sprite and index 1, when
    /// present, the layer modifier read by SetShieldLayers, so "3-2" gives sprite 3 and modifier 2.
    /// </summary>
    public string[] positionCutter = { "0", "0" };
    [Header("WEAPON OFFSETS")]
    public List<string> weaponOffsetHolder;
    public List<string> weaponOffsetOneHanded;
    public List<string> weaponOffsetTwoHanded;
    public List<string> weaponOffsetRanged;
    /// <summary>
    /// Only the part before the first '_' is used, as the weapon sprite index for the idle pose.
    /// </summary>
    public string weaponIdleSpriteOneHanded;
    public string weaponIdleSpriteTwoHanded;
    public int weaponIdleSpriteRanged;
    public int shieldIdleSprite;
    public string weaponMoveOneHandedSprite;
    public string weaponMoveTwoHandedSprite;
    public int weaponMoveRangedSprite;
    public int shieldMoveSprite;
    public List<string> weaponOffsetMagic;
    public List<string> weaponOffsetTaunt;
    public List<string> weaponOffsetIdle;
    public List<string> weaponOffsetDeath;
    [Header("SHIELD OFFSETS")]
    public List<string> shieldOffsetHolder;
    public List<string> shieldOffsetOneHanded;
    public List<string> shieldOffsetMagic;
    public List<string> shieldOffsetTaunt;
    public List<string> shieldOffsetDeath;
    public WeaponController weaponController;
    public ItemBase weaponIB;
    public ShieldController shieldController;
    /// <summary>
    /// Index into the active offset lists. Attack, magic, taunt and waking start it at 1,
    /// MoveWeaponPosition advances it up to 8, and EndAttackAnimation and InitiateStaticEntry reset
    /// it to 0.
    /// </summary>
    public int positionIteration;
    /// <summary>
    /// Shield sprite index parsed from the most recent shield offset string; SetShieldNames,
    /// CycleWeaponImage and ResetShieldImage update it.
    /// </summary>
    public int positionCut;
    public int layerMod;
    private int bounceCounter;
    [Header("SPELL EMISSION POINT")]
    public Vector3 spellEmissionPoint = Vector3.zero;
    public GameObject attackPrefab;
    public GameObject attackAnimation;
    public Vector3 attackPosition;

    public int bounceIterator;    
    /// <summary>
    /// Base sorting order of the body sprite, derived from screen height in SetMainLayers; weapon,
    /// shield, buff and trail orders are all set relative to it.
    /// </summary>
    public float myLayerOrder;
    public SpriteRenderer myFakeLightingRenderer;
    public SpriteMask myRimMaskRenderer;
    public SpriteRenderer myWeaponFakeLightingRenderer;
    public SpriteMask myWeaponRimMaskRenderer;
    public SpriteMask myWeaponMaskRenderer;
    public SpriteRenderer myShieldFakeLightingRenderer;
    public SpriteMask myShieldRimMaskRenderer;

    /// <summary>
    /// Set by MakeAnAttack once an attack is committed and cleared by SubForMouseButtonUp; while it
    /// is set, CallMouseDown exits at once.
    /// </summary>
    public bool iClicked;
    public bool iveBeenActivatedAlready;
    /// <summary>
    /// When set on the current entity, GoToLocation goes ahead even if the clicked tile is blocked.
    /// MakeAnAttack sets it before walking onto a dead target, and GoToLocation clears it.
    /// </summary>
    public bool youCanMoveOnMe;
    /// <summary>
    /// Becomes true the first time ResetWeaponOffset runs during an ongoing round, which also
    /// enables the box collider; FadeWater runs unconditionally while it is false.
    /// </summary>
    public bool checkedIn;
    public bool isFlanked;
    /// <summary>
    /// False from the moment a step starts until its tile is landed on. Update then calls
    /// CheckStepLanding once, which sets it back to true, and the arrival block runs only once it
    /// is true.
    /// </summary>
    public bool hitMovementStep;
    public ItemHolder weaponHolder;

    public bool behindSomething;
    public SpriteRenderer behindSomethingSR;
    public bool buttonIsClicked;

    /// <summary>
    /// Collects buff icon slots, picks the health bar anchor and syncs the sleeping animation with
    /// the sleepingAtCombat flag. As an Awake it runs once, before Start and before any ReEnable.
    /// </summary>
    public void Awake()
    {
        if (buffLocationHolder != null && buffLocationHolder.childCount > 0)
        {
            buffLocations.Clear();

            // The loop stops one short of the child count, so the final child is not added; with
            // 10 children, indices 0 to 8 become buff slots.
            for (int i = 0; (i < buffLocationHolder.childCount - 1); i++)
            {
                buffLocations.Add(buffLocationHolder.GetChild(i).localPosition + buffLocationHolder.transform.localPosition);
            }
            // Child 8 also serves as the health bar anchor when the holder has more than eight
            // children; otherwise healthBarLoc keeps whatever it already held.
            if (buffLocationHolder.childCount > 8)
                healthBarLoc = buffLocationHolder.GetChild(8).transform;
        }


        // Applies only while in combat. An entity flagged to sleep at combat start is put to
        // sleep, while one already asleep without that flag is woken into constant idling.
        if (entityController.entityState.sleepingAtCombat == true && SceneController.sceneController.inCombat == true)
        {
            anim.SetBool(Tracker.ST.gameVariables.sleeping, true);
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);
            entityController.entityState.sleeping = true;
        }
        else if (entityController.entityState.sleepingAtCombat == false && entityController.entityState.sleeping == true && SceneController.sceneController.inCombat == true)
        {
            anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
            anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, true);
            entityController.entityState.sleeping = false;
        }
    }

    /// <summary>
    /// Reruns the whole Start setup by hand, because Unity calls Start only once per component;
    /// this re-rolls brute size, weapon, armour and shield.
    /// </summary>
    public void ReEnable()
    {
        Start();
    }

    /// <summary>
    /// Prepares the entity for a battle: it resets per-battle lists, caches singletons and layer
    /// masks, rolls brute size, builds the weapon, rolls armour and shield, recalculates equipment
    /// bonuses and sets idle and walk animation values. The weapon must exist before the shield
    /// roll, since that roll reads weaponIB to refuse a shield alongside two-handed and ranged
    /// weapons.
    /// </summary>
    public void Start()
    {
        // Heroes that do not fly take their idle animation blend from the IdleAnimations player
        // preference.
        if (entityController.isHero && !(entityController.isFlying))
        {
            anim.SetFloat("CIdleOverride", PlayerPrefs.GetFloat("IdleAnimations"));
        }

        // A summoned hero's health slider, found by matching the slider name to this object's
        // name, is tinted half-transparent magenta.
        if (heroSummoned == true)
        {
            for (int i = 0; i < Tracker.ST.uiController.combatStatSliders.Count; i++)
            {
                if (Tracker.ST.uiController.combatStatSliders[i].name == this.name)
                {
                    Tracker.ST.uiController.SetSliderColor(Tracker.ST.uiController.combatStatSliders[i], new Color(1f, 0f, 1f, 0.5f));
                }
            }
        }

        overrideMouse = false;


        // The behind-something silhouette is drawn at 0.65 alpha outdoors and 0.5 in every other
        // location state.
        if (behindSomethingSR)
        {
            if (Tracker.ST.dayNightController.m_locationState.ToString() == "Outdoor")
                behindSomethingSR.color = new Color(1, 1, 1, .65f);
            else
                behindSomethingSR.color = new Color(1, 1, 1, .5f);
        }

        // Clears per-battle memory so a reused combatant starts with no damage history, no
        // attacker record and no followers.
        lastDamageType.Clear();
        turnsTaken = 0;
        lastAttacked = null;
        lastAttackedMe.Clear();
        followers.Clear();

        if (trailRenderer != null)
            trailRenderer.sortingLayerName = mySpriteRenderer.sortingLayerName;

        sceneController = SceneController.sceneController;
        // The two masks differ only in PlayerLayer: moves during the round treat other combatants
        // as blocking, while entering the field ignores them.
        enterMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding");
        blockMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "PlayerLayer");
        attackMask = entityController.attackMask;

        gameVariables = Tracker.ST.gameVariables;
        // The cycler and calculator are taken from the scene controller only when the scene name
        // contains "combat"; in other scenes they keep their existing references.
        if (sceneController.sceneName.Contains("combat") == true)
        {
            combatCycler = SceneController.sceneController.combatCycler;
            combatCalculator = SceneController.sceneController.combatCalculator;
        }

        dayNightController = Tracker.ST.dayNightController;
        thisGameObject = this.gameObject;
        Vector2 tempValue = new Vector2(0, 0);

        // Seeds movementList with a zero entry and sets walkCounter to -1, so Update has no step
        // to take until a path is assigned.
        movementList.Add(tempValue);
        walkPosition = new Vector3(0, 0, -1);
        walkCounter = -1;
        waitCounter = Random.Range(0, 7);
        pos = transform.position;
        anim.speed = 1;
        animDelay = 0;
        lastPosition = pos;
        anim.SetFloat(gameVariables.combatMoveX, 0);
        anim.SetFloat(gameVariables.combatMoveY, 0);
        anim.SetBool(gameVariables.inCombatStance, true);
        // Entities that walk in before the round begins animate at the walking rate; static
        // entries, ambushes and rounds already under way keep speed 1.
        if (entityStats.m_EntryType.ToString() != "Static" && gameVariables.ambushed == false && combatCycler && combatCycler.roundBegun == false)
        {
            anim.speed = moveAnimSpeed;
        }

        DetermineBrute();

        // Clears the old weapon references so CreateMyWeapon builds everything again from
        // entityStats.
        myWeapon = null;
        weaponController = null;
        CreateMyWeapon();

        int armorChance = 0;
        int shieldChance = 0;
        // Random.Range with ints excludes the upper bound, so the roll runs from 0 to 99, and an
        // armorChance of 30 passes on 30 of the 100 values. The shield roll works the same way.
        armorChance = Random.Range(0, 100);
        if (entityStats.armorSelection.Count > 0 && armorChance < entityStats.armorChance)
        {
            MakeRandomArmor();
        }

        shieldChance = Random.Range(0, 100);
        if (entityStats.shieldSelection.Count > 0 && shieldChance < entityStats.shieldChance)
        {
            // A shield is given only when the weapon leaves a hand free; with a two-handed or
            // ranged weapon the passed shield roll yields a second armour roll instead.
            if (weaponIB.m_WeaponType.ToString() != "TwoHanded" && weaponIB.m_WeaponType.ToString() != "Ranged")
            {
                // The chosen shield also passes through myArmor before being stored as
                // _ItemShield, which GenerateMyShield reads next.
                myArmor = ChooseRandomItem(entityStats.shieldSelection);
                ItemBase itemPopulate = myArmor.GetComponent<ItemHolder>().itemBase;
                entityStats._ItemShield = myArmor;
            }
            else
            {
                MakeRandomArmor();
            }
        }

        GenerateMyShield();

        // Runs after weapon, armour and shield are all settled, so every bonus from the equipment
        // rolled above is included.
        entityStats.CalculateEquipmentBonuses();

        if (entityStats.alwaysIdling == true && entityController.entityState.sleeping == false)
        {
            anim.SetBool(gameVariables.constantlyIdling, true);
            print("CONSTANTLY IDLING THIS FOR " + this.name + " !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        }

        // Enemies walk at entityMoveSpeed and everyone else at half of it, so a speed of 4 gives
        // an enemy an AnimalWalkSpeed of 4 and a hero 2.
        if (combatCycler.enemiesList.Contains(this.gameObject) == true)
            anim.SetFloat("AnimalWalkSpeed", entityMoveSpeed);
        else
            anim.SetFloat("AnimalWalkSpeed", entityMoveSpeed /2);


        // The one-shot disable happens after the full setup, so the entity is equipped even though
        // it stops updating.
        if (disableAfterRun)
        {
            this.enabled = false;
            disableAfterRun = false;
        }
    }

    /// <summary>
    /// Per-frame driver. It advances the ripple timer and the water effects, steps along
    /// movementList, runs the arrival hand-off to the CombatCycler, routes mouse, gamepad and touch
    /// input, and ends the turn when this entity's attack animation finishes. Update runs on every
    /// combatant, so the input block executes once per combatant each frame. Early returns inside
    /// that block end the whole frame, which also skips the attack-end check and the water overlay
    /// sorting below.
    /// </summary>
    void Update()
    {
        entityController.rippleTimer -= 1 * Time.deltaTime;

        if (entityController.inWater == true && isMoving == true)
        {
            entityController.MakeRipples();
        }

        // pos is the step target, so this holds while a step is still under way. The tile probe
        // sits 0.4 units below the transform.
        if (transform.position != pos)
        {
            entityController.CheckTileType(transform.position - new Vector3(0, 0.4f, 0));
            lastPos = pos;
            // waterCoroutineActive keeps a second FadeWater from starting while one is still
            // running.
            if (entityController.waterFading == true && waterCoroutineActive == false)
                StartCoroutine(FadeWater());
        }

        if (combatCycler.roundBegun == true && combatCycler.roundOverPreEmpt == false)
        {
            // The movement counter always shows the current entity's remaining tiles, whichever
            // combatant's Update writes it.
            Tracker.ST.uiController.movementNumDisplay.text = (combatCycler.currentEntityController.moveLimit).ToString();
        }

        // While the game is paused, neither movement nor input is processed.
        if (Time.timeScale == 0) return;

        // MoveTowards never overshoots: at speed 4 and 60 frames per second the transform moves
        // about 0.067 units a frame and reaches a tile one unit away in 15 frames.
        transform.position = Vector3.MoveTowards(this.transform.position, pos, Time.deltaTime * entityMoveSpeed);
        // Sorting is recomputed every frame from the current height, so a moving entity passes
        // correctly in front of or behind others.
        SetMainLayers(9999);
        SetShieldLayers();

        // Everything in this block runs only on frames where the transform has reached pos.
        if (pos == this.transform.position == true)
        {
            waitCounter -= Time.deltaTime;

            // Movement floats are zeroed only on a landing that did not start a step the previous
            // time, so the walk animation does not drop to idle between tiles.
            if (animDelay == 0)
            {
                anim.SetFloat(gameVariables.combatMoveX, 0f);
                anim.SetFloat(gameVariables.combatMoveY, 0f);
            }

            animDelay = 0;

            // CheckStepLanding runs once per tile, because it sets hitMovementStep, and that flag
            // is cleared again only when the next step starts.
            if (hitMovementStep == false && entityStats.totalHitPoints > 0)
            {
                CheckStepLanding();
            }


            // A dead entity stops here. ToggleStanceOff acts on the current entity's animator,
            // whichever combatant this is.
            if (entityStats.totalHitPoints <= 0)
            {
                this.ToggleStanceOff();
                isMoving = false;
                return;
            }

            // Takes the next step while walkCounter is above moveTarget, moving from higher
            // indices toward index 0.
            if (walkCounter > moveTarget)
            {
                anim.SetFloat(gameVariables.combatMoveX, 1f);

                if (walkCounter < movementList.Count)
                {
                    // The animated movement highlighter is destroyed as each new step begins.
                    Destroy(combatCycler.animated_movement_highlighter);

                    walkPosition = movementList[walkCounter];
                    animDelay = 1;
                    // Each step costs one tile, so a moveLimit of 5 and a three-step path leave 2.
                    this.moveLimit--;

                    // Lets the next ShowMovePositions call rebuild the highlights of reachable
                    // tiles.
                    combatCycler.showAvailableMoves = true;

                    // Facing follows the step direction only when the entity is not attacking, so
                    // a swing keeps its direction.
                    if (!isAttacking)
                    {
                        entityController.CheckFlip(walkPosition.x, pos[0]);
                    }

                    pos = walkPosition;
                    hitMovementStep = false;

                    // The z value of -1 matches every other position this class assigns.
                    pos.z = -1;
                    walkCounter--;
                }
            }

            //Finishing Motion
            if (isMoving == true)
            {
                // Runs on the same frame as the arrival block below, because CheckStepLanding has
                // already set hitMovementStep by then, so postMove traits fire once per completed
                // path.
                if (walkCounter < 0)
                {
                    featController.RunTraits("postMove", "SendMessage");
                }

                // Wards that follow this entity are repositioned, and every hero other than the
                // current entity is checked for contact with them.
                Tracker.ST.wardMasterController.UpdateWardPositions();
                for (int i = 0; i < Tracker.ST.wardMasterController.wardControllers.Count; i++)
                {
                    if (Tracker.ST.wardMasterController.wardControllers[i] && Tracker.ST.wardMasterController.wardControllers[i].followsObject == gameObject)
                    {
                        for (int j = 0; j < combatCycler.heroesList.Count; j++)
                        {
                            if (combatCycler.heroesList[j] != combatCycler.currentEntity)
                                combatCycler.CheckForWardInteraction(combatCycler.heroesList[j].GetComponent<EntityController>());
                        }
                    }
                }

                // The movement trail is drawn one order behind the body.
                trailRenderer.sortingOrder = (int)myLayerOrder - 1;

                if (hitMovementStep == true)
                {
                    // Guarantees that index 0 exists by adding the rounded current tile when the
                    // list is empty.
                    if (movementList.Count == 0)
                    {
                        movementList.Add(Vector2Int.RoundToInt(transform.position));
                    }

                    // Arrival requires the transform to sit exactly on movementList[0] with no
                    // steps left.
                    if (transform.position.x == movementList[0][0] && transform.position.y == movementList[0][1] && walkCounter == -1)
                    {
                        print("I reached my destination: " + this.name);

                        if (combatCycler.roundBegun == true)
                        {
                            gameVariables.arrivedAtDestination = true;
                        }

                        combatCycler.combatAbilities.EmptySecondaryHighlightHolder();

                        // A hero that was not summoned gets its reachable-tile highlights
                        // refreshed immediately and its action buttons back.
                        if ((combatCycler.heroesList.Contains(combatCycler.currentEntity) == true) && summoned == false)
                        {
                            print("Resetting from here X");
                            if (showMovePositions != null) 
                                StopCoroutine(showMovePositions);
                            showMovePositions = ShowMovePositions(0f, 0);
                            StartCoroutine(showMovePositions);
                            combatCycler.ToggleButtons(true);
                        }

                        isMoving = false;
                        // Restores the normal animation rate after the walking rate set when the
                        // move began.
                        anim.speed = animSpeed * speedModifier;

                        if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == true && combatCycler.currentEntity == this.gameObject && runningAfraid == true)
                        {
                            EndAfraid();
                        }

                        // Before the round starts, an arriving entity taunts; a hero in an ambush
                        // does not, but enemies always do.
                        if (combatCycler.roundBegun == false)
                        {
                            if (gameVariables.ambushed == false || combatCycler.enemiesList.Contains(this.gameObject))
                            {
                                InitialTaunt();
                            }
                            newDestinationInitiated = false;
                        }
                        else
                        {
                            // During the round, arrival clears the entity colliders, restores the
                            // stance and returns control according to who is acting.
                            ResetColliders();
                            ToggleStanceOn();

                            // When the current entity is an enemy, its own arrival starts its
                            // action setup, unless it is running afraid, in which case EndAfraid
                            // runs instead.
                            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true && combatCycler.currentEntity == this.gameObject)
                            {
                                if (runningAfraid == false && combatCycler.beforeAfriadOver == false)
                                {
                                    print("Running this Setup function 1");
                                    combatCycler.RunActionSetup();
                                }

                                if (runningAfraid == true)
                                {
                                    EndAfraid();
                                }


                            }
                            else if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && (onAuto == true || fullAuto == true) && combatCycler.currentEntity == this.gameObject)
                            {
                                if (runningAfraid == false && combatCycler.beforeAfriadOver == false)
                                {
                                    print("Running this Setup function 2");
                                    combatCycler.RunActionSetup();
                                }

                                if (runningAfraid == true)
                                {
                                    EndAfraid();
                                }
                            }
                            else
                            {
                                // A manually controlled hero simply gets its buttons back.
                                combatCycler.ToggleButtons(true);
                            }

                            combatCycler.actionInProgress = false;

                            // Flee position checks run only under manual control.
                            if (fullAuto == false && onAuto == false)
                            {
                                combatCycler.CheckFleePosition();
                            }

                            // A manual hero that arrived without attacking sees its attack options
                            // from the new tile.
                            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && isAttacking == false && combatCycler.currentEntity == this.gameObject)
                            {
                                combatCycler.combatAbilities.ShowAttackOptions(transform.position, this, true);
                            }
                        }
                    }
                }
            }
            else
            {
                // When not moving and the round is still on, the weapon is posed for the idle
                // animation: ranged weapons use an integer sprite index, while the one- and
                // two-handed idle strings are split on '_'. Natural weapons keep their sprite.
                if (combatCycler != null && combatCycler.roundOver == false)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).IsTag("Idling"))
                    {
                        if (weaponIB.m_WeaponClass.ToString() != "Natural")
                        {
                            if (weaponIB.m_WeaponType.ToString() == "Ranged")
                            {
                                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[weaponIdleSpriteRanged];
                            }
                            else if (weaponIB.m_WeaponType.ToString() == "OneHanded")
                            {
                                // Only the first part of the idle string is read, as the weapon
                                // sprite index.
                                weaponCutter = weaponIdleSpriteOneHanded.ToString().Split('_');
                                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
                            }
                            else if (weaponIB.m_WeaponType.ToString() == "TwoHanded")
                            {
                                weaponCutter = weaponIdleSpriteTwoHanded.ToString().Split('_');
                                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
                            }

                            if (weaponController.myShadowSpriteRenderer != null)
                                weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
                        }

                        SetShieldImage(shieldIdleSprite);
                    }

                    SetShieldLayers();
                }
            }
        }

        // While moving, the wards that follow this entity are placed along the way between tiles.
        if (isMoving == true)
        {
            for (int i = 0; i < Tracker.ST.wardMasterController.wardControllers.Count; i++)
            {
                if (Tracker.ST.wardMasterController.wardControllers[i] && Tracker.ST.wardMasterController.wardControllers[i].followsObject == gameObject)
                {
                    Tracker.ST.wardMasterController.UpdateWardPositionsInbetween();
                }
            }
        }

        // Input is read only while the round is running and no skill buttons, joystick lockouts,
        // press delays or turn ending are in effect.
        if (combatCycler.roundBegun == true && combatCycler.quickPressDelay == false && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && Tracker.ST.uiJoystickController.buttonAClickDelay == false && Tracker.ST.uiJoystickController.lockoutXYAB == false && combatCycler.turnInProcessOfEnding == false)
        {
            // Desktop, or any platform with a controller, uses mouse and gamepad events; Android
            // without a controller uses touches and the override path below.
            if ((Tracker.ST.database.onAndroid == false) || (Tracker.ST.database.usingController == true))
            {
                // gpadSouth[0] is paired with GetMouseButtonDown, gpadSouth[2] with
                // GetMouseButtonUp, and gpadSouth[1] with the held button in CallMouseDown.
                if ((Input.GetMouseButtonDown(0)) || Tracker.ST.keyMapperController.gpadSouth[0] == true)
                {
                    combatCycler.releasedWithController = false;
                    if (Tracker.ST.keyMapperController.gpadSouth[0] == true)
                    {
                        // Unity raises OnMouseDown only for the mouse, so a gamepad press looks up
                        // the combatant under the controller cursor and calls its OnMouseDown
                        // directly.
                        downTarget = combatCycler.combatAbilities.GetEntityAtLocation(combatCycler.controllerPosXY);
                    }

                    if (downTarget)
                    {
                        downTarget.OnMouseDown();
                        downTarget = null;
                    }

                    if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true)
                    {
                        return;
                    }

                    if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                    {
                        return;
                    }

                    if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true)
                    {
                        return;
                    }

                    // A new press starts the preview only once the button delay has expired and no
                    // action, ability or spell is running.
                    if (combatCycler.buttonDelayer <= 0 && combatCycler.actionInProgress == false && combatCycler.combatAbilities.executingAbilityOrSpell == false)
                    {
                        InitialButtonDown();
                    }
                }

                // Release path: it either completes a pending phase-2 ability or confirms a move
                // preview.
                if ((Input.GetMouseButtonUp(0)) || (Tracker.ST.keyMapperController.gpadSouth[2] == true) )
                {
                    if (combatCycler.activatingReleasePhase2 == false)
                    {
                        if (combatCycler.waitingToReleasePhase2 == true)
                        {
                            // Only the acting combatant's controller flags the release, which lets
                            // the running SpellAbilityHoldPattern fire phase 2.
                            if (combatCycler.currentEntityController && combatCycler.currentEntityController == this)
                            {
                                print("MouseButtonUp while WaitingForPhase2");
                                combatCycler.mouseGoingUp = true;
                                if (combatCycler.waitingToReleasePhase2 == true && Tracker.ST.keyMapperController.gpadSouth[2] == true)
                                    combatCycler.releasedWithController = true;

                            }
                        }
                        else if (combatCycler.waitingToReleasePhase2 == false)
                        {
                            if (Tracker.ST.binaryChoiceController.choiceActive == true)
                            {
                                return;
                            }

                            if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true || combatCycler.selectionActive == true)
                            {
                                return;
                            }

                            if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                            {
                                return;
                            }

                            if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true || combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true)
                            {
                                return;
                            }

                            // mouseGoingUp is raised during the SubForMouseButtonDown call, so a
                            // release on the previewed tile becomes a move; a cancelled click
                            // skips that call.
                            if (combatCycler.actionInProgress == false)
                            {
                                if ((Tracker.ST.database.onAndroid == false) || (Tracker.ST.database.usingController == true))
                                {
                                    combatCycler.mouseGoingUp = true;
                                }
                                if (combatCycler.waitingToReleasePhase2 == true && Tracker.ST.keyMapperController.gpadSouth[2] == true)
                                    combatCycler.releasedWithController = true;

                                if (combatCycler.cancelledClick == false)
                                {
                                    if ((Tracker.ST.database.onAndroid == false) || (Tracker.ST.database.usingController == true))
                                    {
                                        print("calling subdown");
                                        SubForMouseButtonDown();
                                    }
                                }

                                combatCycler.cancelledClick = false;
                                SubForMouseButtonUp();
                                // The flag is lowered again right away, so later previews in the
                                // same frame only highlight.
                                combatCycler.mouseGoingUp = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Only the first touch is read.
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);

                    switch (touch.phase)
                    {
                        // On touch devices a press both previews and, when it lands on the tile
                        // already previewed, confirms, because SubForMouseButtonDown treats
                        // onAndroid like a release.
                        case (TouchPhase.Began):
                            print("Pressed Mosue Down");

                            if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true)
                            {
                                return;
                            }

                            if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                            {
                                return;
                            }

                            if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true)
                            {
                                return;
                            }

                            if (combatCycler.buttonDelayer <= 0 && combatCycler.actionInProgress == false && combatCycler.combatAbilities.executingAbilityOrSpell == false)
                            {
                                SubForMouseButtonDown();
                            }
                            break;
                        // Dragging invalidates the previous tile first, so the preview follows the
                        // finger without triggering a move.
                        case (TouchPhase.Moved):
                            testAttackPosition = new Vector2(5000, 5000);
                            SubForMouseButtonDown();
                            break;
                        // Lifting the finger never confirms a move; it only completes a pending
                        // phase-2 ability or clears the click state.
                        case (TouchPhase.Ended):
                            print("Pressed Mouse Up");

                            if (combatCycler.waitingToReleasePhase2 == true)
                            {
                                print("Waiting for release");
                                if (combatCycler.currentEntityController && combatCycler.currentEntityController == this)
                                {
                                    print("MouseButtonUp while WaitingForPhase2");
                                    combatCycler.mouseGoingUp = true;
                                    if (combatCycler.waitingToReleasePhase2 == true && (Tracker.ST.keyMapperController.gpadSouth[2] == true))
                                        combatCycler.releasedWithController = true;

                                }
                            }
                            else
                            {
                                print("Not waiting for release");
                                if (combatCycler.waitingToReleasePhase2 == false)
                                {
                                    if (Tracker.ST.binaryChoiceController.choiceActive == true)
                                    {
                                        return;
                                    }

                                    if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true || combatCycler.selectionActive == true)
                                    {
                                        return;
                                    }

                                    if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                                    {
                                        return;
                                    }

                                    if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true || combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true)
                                    {
                                        return;
                                    }

                                    if (combatCycler.actionInProgress == false)
                                    {
                                        combatCycler.cancelledClick = false;
                                        SubForMouseButtonUp();
                                        combatCycler.mouseGoingUp = false;
                                    }
                                }
                            }
                            break;
                    }
                }
                // With the Android override, mouse events are read on Android as well, but a press
                // goes straight to SubForMouseButtonDown without the held-button loop of
                // InitialButtonDown.
                if (Tracker.ST.database.onAndroidOverride == true)
                {
                    if ((Input.GetMouseButtonDown(0)) || Tracker.ST.keyMapperController.gpadSouth[0] == true)
                    {
                        combatCycler.releasedWithController = false;
                        if (Tracker.ST.keyMapperController.gpadSouth[0] == true)
                        {
                            downTarget = combatCycler.combatAbilities.GetEntityAtLocation(combatCycler.controllerPosXY);
                        }
                        print("Pressed Mosue Down");

                        if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true)
                        {
                            return;
                        }

                        if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                        {
                            return;
                        }

                        if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true)
                        {
                            return;
                        }

                        if (combatCycler.buttonDelayer <= 0 && combatCycler.actionInProgress == false && combatCycler.combatAbilities.executingAbilityOrSpell == false)
                        {
                            SubForMouseButtonDown();
                        }
                    }
                    else if ((Input.GetMouseButtonUp(0)) || (Tracker.ST.keyMapperController.gpadSouth[2] == true))
                    {
                        if (combatCycler.activatingReleasePhase2 == false)
                        {
                            print("Pressed Mosue Up");

                            if (combatCycler.waitingToReleasePhase2 == true)
                            {
                                print("Waiting for release");
                                if (combatCycler.currentEntityController && combatCycler.currentEntityController == this)
                                {
                                    print("MouseButtonUp while WaitingForPhase2");
                                    combatCycler.mouseGoingUp = true;
                                    if (combatCycler.waitingToReleasePhase2 == true && Tracker.ST.keyMapperController.gpadSouth[2] == true)
                                        combatCycler.releasedWithController = true;

                                }
                            }
                            else
                            {
                                print("Not waiting for release");
                                if (combatCycler.waitingToReleasePhase2 == false)
                                {
                                    if (Tracker.ST.binaryChoiceController.choiceActive == true)
                                    {
                                        return;
                                    }

                                    if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true || combatCycler.selectionActive == true)
                                    {
                                        return;
                                    }

                                    if (combatCycler.roundOver == true || combatCycler.roundBegun == false)
                                    {
                                        return;
                                    }

                                    if (combatCycler.currentEntityController.fullAuto == true || combatCycler.currentEntityController.onAuto == true || combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true)
                                    {
                                        return;
                                    }

                                    if (combatCycler.actionInProgress == false)
                                    {
                                        combatCycler.cancelledClick = false;
                                        SubForMouseButtonUp();
                                        combatCycler.mouseGoingUp = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        // Only the acting combatant checks whether its attack animation has ended.
        if (combatCycler.currentEntity == this.gameObject)
        {
            // normalizedTime passes 1 once the current state has played through at least one full
            // loop.
            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).IsTag("Attacking"))
                {
                    // The turn waits, returning early each frame, until the CombatCalculator has
                    // resolved the attack.
                    if (combatCalculator.finished == false)
                    {
                        return;
                    }
                    else
                    {
                        print("***Attack Animation Ended for " + this.name + " ***");
                        EndAttackAnimation(combatCycler.currentEntityController);


                        anim.speed = animSpeed * speedModifier;

                        // Unless the ability asked to keep the turn open, the cycle counter is
                        // increased and the next turn is started as a coroutine stored on the
                        // cycler.
                        if (combatCycler && combatCycler.combatAbilities && !combatCycler.combatAbilities.doNotEndFromAttack)
                        {
                            print("THIS TURN HAS ENDED");
                            combatCycler.IncreaseCycleNum();
                            combatCycler.turnInProgress = false;
                            print("cyclTurn at 4");
                            combatCycler.combatCycler = combatCycler.CycleTurn();
                            StartCoroutine(combatCycler.combatCycler);
                        }
                    }
                }
            }
        }

        // The water overlay is kept one order above the body on the same sorting layer.
        if (entityController.waterOverlay != null)
        {
            entityController.waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 1;
            entityController.waterOverlay.sortingLayerName = mySpriteRenderer.sortingLayerName;
        }
    }

    /// <summary>
    /// Brings the attacker cC out of its swing: it clears the attack bools, restores the resting
    /// weapon pose from offset entry 0, resets the shield, re-enters the stance, re-places the turn
    /// highlighter for manual control and sets the current entity's positionIteration to 0 for the
    /// next animation. Update calls it with the current entity's controller, which is this instance
    /// there.
    /// </summary>
    public void EndAttackAnimation(CombatController cC)
    {
        cC.anim.SetBool(gameVariables.attacking, false);
        print("STOPPING ATTACK ANIMATION for: " + this.name);


        cC.anim.SetBool(gameVariables.oneHandedSwing, false);
        cC.anim.SetBool(gameVariables.twoHandedSwing, false);
        cC.anim.SetBool(gameVariables.rangedAttack, false);

        isAttacking = false;

        if (cC.weaponOffsetHolder.Count > 0)
        {
            print("Doing cut");
            // Entry 0 of the active list is the resting pose; its first part is the weapon sprite
            // and its second the extension sprite.
            cC.weaponCutter = (cC.weaponOffsetHolder[0]).ToString().Split('_');
            cC.weaponController.mySpriteRenderer.sprite = cC.weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
            cC.weaponController.myShadowSpriteRenderer.sprite = cC.weaponController.mySpriteRenderer.sprite;
            if (cC.weaponController.extensionPiece1 != null)
                cC.weaponController.extensionPiece1Renderer.sprite = cC.weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];
        }

        if (myShield != null && shieldController != null)
        {
            print("Setting shield");
            // The shield is re-posed only when positionCut is a valid index into its sprite array.
            if (positionCut < cC.shieldController.thisWeaponSprite.Length)
            {
                cC.SetShieldNames(0, cC.shieldController.thisWeaponSprite[positionCut], cC.shieldController.mySpriteRenderer.sprite);
            }
            cC.SetShieldLayers();
        }
        print("REENABLEING STANCE!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        cC.ToggleStanceOn();

        // Controllers on auto do not get the turn highlighter back.
        if(cC.onAuto == false)
        {
            cC.combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        }

        cC.combatCycler.currentEntityController.positionIteration = 0;
    }

    /// <summary>
    /// Moves the current entity toward a tile. A pointX of 10000 means the target is read from the
    /// mouse or the gamepad highlighter; any other value is the target itself. The tile is probed
    /// with blockMask, FindPathing builds a path, and its closedList becomes movementList, which is
    /// reversed, trimmed to moveLimit and handed to Update to walk. A path of one entry or none
    /// instead records the current target as failed.
    /// </summary>
    public void GoToLocation(bool testRun, float pointX, float pointY)
    {

        // Nothing happens once the acting entity has no tiles left, or while the cycler is in
        // testing mode.
        if (combatCycler.currentEntityController.moveLimit <= 0 || combatCycler.testing == true)
        {
            return;
        }

        // Highlighter children whose names start with an underscore are removed before the new
        // path is laid out.
        foreach (Transform child in combatCycler.secondaryHighlighterHolder.transform)
        {
            if (child.name.StartsWith("_"))
            {
                print("DESTOY!: " + child.name);
                Destroy(child.gameObject);
            }
        }

        featController.RunTraits("preMove", "SendMessage");

        Tracker.ST.uiController.fleeButton.SetActive(false);

        // A real weapon switches to its walking pose; move sprite strings are split on '_' like
        // the other offsets.
        if (hasWeapon == true && weaponIB.charNaturalWeapon == false)
        {
            if (weaponIB.m_WeaponType.ToString() == "OneHanded")
            {
                weaponCutter = weaponMoveOneHandedSprite.ToString().Split('_');
            }
            else if (weaponIB.m_WeaponType.ToString() == "TwoHanded")
            {
                weaponCutter = (weaponMoveTwoHandedSprite).ToString().Split('_');
            }
            else if (weaponIB.m_WeaponType.ToString() == "Ranged")
            {
                weaponCutter = weaponMoveRangedSprite.ToString().Split('_');
            }

            weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
            weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
            if (weaponController.extensionPiece1 != null)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];
        }

        if (myShield != null && shieldController != null)
        {
            SetShieldNames(0, shieldController.thisWeaponSprite[positionCut], shieldController.mySpriteRenderer.sprite);
            SetShieldImage(shieldMoveSprite);
        }

        Vector3 currentLoc = Vector3Int.RoundToInt(thisGameObject.transform.position);

        // 10000 is the sentinel for reading the target from input rather than from the arguments.
        if (pointX == 10000)
        {
            print("Moving somewhere 1");
            // With overrideMouse set, clickPointFloat keeps the value its caller stored.
            if (overrideMouse == false)
            {
                clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Input.mousePosition);

                if (Tracker.ST.keyMapperController.gpadSouth[2] == true)
                    clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Tracker.ST.uiJoystickController.buttonHighlighter.transform.position);

            }

            // AwayFromZero sends halves outward: 2.5 becomes 3, -2.5 becomes -3, and 2.4 becomes
            // 2.
            clickPointX = (int)(System.Math.Round(clickPointFloat.x, System.MidpointRounding.AwayFromZero));
            clickPointY = (int)(System.Math.Round(clickPointFloat.y, System.MidpointRounding.AwayFromZero));
        }
        else
        {
            print("Moving somewhere 2");
            clickPointX = (int)(System.Math.Round(pointX, System.MidpointRounding.AwayFromZero));
            clickPointY = (int)(System.Math.Round(pointY, System.MidpointRounding.AwayFromZero));
        }

        clickPointInt = Vector2Int.RoundToInt(new Vector2Int(clickPointX, clickPointY));
        print("Moving to " + clickPointInt);

        var hit = Physics2D.Raycast(clickPointInt, clickPoint2DInt, distance: 1f, blockMask);

        // The move goes ahead when the tile is free, or when the mover may step onto an occupied
        // tile.
        if (hit.collider == null || combatCycler.currentEntityController.youCanMoveOnMe == true)
        {
            // Before the path search, each living entity's buffer is switched on, and entities
            // with a secondary buffer use that one instead.
            for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
            {
                if (combatCycler.allCombatController[i].isDead == false)
                {
                    combatCycler.allEntityStats[i].myBuffer.SetActive(true);
                }
                if (combatCycler.allEntityStats[i].secondaryBuffer != null)
                {
                    combatCycler.allEntityStats[i].secondaryBuffer.SetActive(true);
                    combatCycler.allEntityStats[i].myBuffer.SetActive(false);
                }
            }

            // The mover's own buffers are switched off.
            if (combatCycler.currentEntityStats.secondaryBuffer != null)
                combatCycler.currentEntityStats.secondaryBuffer.SetActive(false);

            combatCycler.currentEntityStats.myBuffer.SetActive(false);

            if (entityStats._ItemWeapon != null && entityStats._ItemWeapon.name != "blank_item")
            {
                ItemBase.WeaponType wT = weaponIB.m_WeaponType;
            }
            print("Processing Move");

            // The start tile floors x and rounds y, so a transform at (3.9, 3.6) starts the search
            // from (3, 4).
            tempX = (int)Mathf.Floor(currentLoc.x);
            tempY = Mathf.RoundToInt(currentLoc.y);

            Vector3Int start = new Vector3Int(tempX, tempY, 0);

            bool distanceVariablesAvailable = false;
            // Only heroes pass true for distanceVariablesAvailable.
            if(combatCycler.heroesList.Contains(gameObject))
            {
                distanceVariablesAvailable = true;
            }

            print("entityStats: " + entityStats.name);
            findPaths.FindPath(testRun, entityStats, start, clickPointInt, entityController.avoidanceTiles, entityController.avoidanceTilemaps, false, 0, false, distanceVariablesAvailable);
            print("Attempted Find Path");

            // The path is copied from closedList, so later path searches do not change it.
            movementList.Clear();
            this.movementList.AddRange(findPaths.closedList);
            walkCounter = -1;
            newDestinationInitiated = true;

            // More than one entry means there is at least one step to take after the start entry
            // is dropped.
            if (movementList.Count > 1)
            {
                hasMoved = true;
                print("MOVING!!!");
                // Buttons are locked and the skip state cleared while walking, and the move
                // highlights are redrawn after a 0.1 second delay.
                combatCycler.ToggleButtons(false);
                combatCycler.moved = true;
                combatCycler.preparingToSkip = false;
                Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnNormal;
                print("Resetting from here Y");

                if (showMovePositions != null)
                    StopCoroutine(showMovePositions);
                showMovePositions = ShowMovePositions(.1f, 0);

                StartCoroutine(showMovePositions);

                if (Tracker.ST.GMTutorialHolder.gameObject.activeSelf == false)
                {
                    Tracker.ST.uiController.delayTurnButton.SetActive(false);
                }

                // The stance is dropped and the walking rate used so the walk animation plays at
                // its own speed.
                ToggleStanceOff();
                anim.speed = moveAnimSpeed * speedModifier;
                combatCycler.actionInProgress = true;
                combatCycler.turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;
                combatCycler.currentEntityController.isMoving = true;
                Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
                Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

                // After the reverse, the path's first entry sits last and is removed, and index 0
                // holds the final tile.
                movementList.Reverse();

                movementList.RemoveAt(movementList.Count - 1);
                print(movementList.Count + " is the movement list count for " + combatCycler.currentEntity.name);

                // Trimming removes entries from the destination end: a path of 7 steps with
                // moveLimit 4 loses three entries at index 0, so the entity stops after its first
                // 4 tiles.
                while (movementList.Count > moveLimit)
                {
                    movementList.RemoveAt(0);
                }

                // Walking starts from the highest index, the first step, and pos is aimed at it
                // right away.
                walkCounter = movementList.Count - 1;

                combatCycler.currentEntityController.anim.SetFloat(gameVariables.combatMoveX, 1f);


                pos = movementList[walkCounter];
                pos.z = -1;
            }
            else
            {
                print("Movement Count Less than 0");
                // A single entry equal to the current tile means the entity is already there;
                // isMoving makes Update run the arrival hand-off.
                if (movementList.Count == 1 && movementList[0] == Vector2Int.RoundToInt(transform.position))
                {
                    combatCycler.currentEntityController.isMoving = true;
                }
                else
                {
                    // Any other short path counts as a failed attempt on the current target, which
                    // is recorded once.
                    if (combatCycler.failedTargets.Contains(combatCycler.currentTarget) == false && combatCycler.currentTarget != null)
                    {
                        combatCycler.failedTargets.Add(combatCycler.currentTarget);
                    }
                    ResetColliders();
                }

                // A frightened entity that cannot move ends its flight here.
                if (runningAfraid == true)
                {
                    EndAfraid();
                }
            }

            // Faces toward the first step, mirroring the body, shadow, outlines and weapon.
            if (isAttacking == false)
            {
                if (pos.x < thisGameObject.transform.position.x)
                {
                    mySpriteRenderer.flipX = true;
                    myShadowSpriteRenderer.flipX = true;
                    entityController.outlinerSpriteRenderer.flipX = true;
                    FlipOutliners();
                    FlipWeapon();
                }
                else if (pos.x > thisGameObject.transform.position.x)
                {
                    mySpriteRenderer.flipX = false;
                    myShadowSpriteRenderer.flipX = false;
                    entityController.outlinerSpriteRenderer.flipX = false;
                    FlipOutliners();
                    FlipWeapon();
                }
                else if ((pos.x == thisGameObject.transform.position.x) && (mySpriteRenderer.flipX != combatCycler.currentEntityController.myWeaponSpriteRenderer.flipX))
                {
                    FlipOutliners();
                    FlipWeapon();
                }
            }
            // The permission to step onto an occupied tile lasts for a single move.
            combatCycler.currentEntityController.youCanMoveOnMe = false;
        }

        // A frightened entity that was sent to its own tile ends its flight.
        if (clickPointInt == Vector2Int.RoundToInt(transform.position) && runningAfraid == true)
        {
            EndAfraid();
        }

        if (isAttacking == false && newDestinationInitiated == true && movementList.Count > 1)
        {
            // movementList[Count - 1] is the first step, the same tile as pos, so this repeats the
            // facing chosen above for new paths.
            if (movementList[movementList.Count - 1].x < thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = true;
                myShadowSpriteRenderer.flipX = true;
                entityController.outlinerSpriteRenderer.flipX = true;
                FlipWeapon();
            }
            else if (movementList[movementList.Count - 1].x > thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = false;
                myShadowSpriteRenderer.flipX = false;
                entityController.outlinerSpriteRenderer.flipX = false;
                FlipWeapon();
            }
        }

        // All secondary buffers are switched off again once the move has been processed.
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            if (combatCycler.allEntityStats[i].secondaryBuffer != null)
            {
                combatCycler.allEntityStats[i].secondaryBuffer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tells the click handlers whether a press landed on UI, by raycasting every UI element under
    /// the mouse position. Gamepad input, and a release while a portrait is in use, are reported as
    /// not over UI so they still reach the battlefield.
    /// </summary>
    bool IsPointerOverUIObject()
    {
        if (!Input.GetMouseButton(0))
        {
            // With the mouse button up, any held or released gamepad button, or a release already
            // flagged as coming from the controller, counts as not over UI.
            if ((Tracker.ST.keyMapperController.gpadSouth[1] == true) || (Tracker.ST.keyMapperController.gpadSouth[2] == true) || (Tracker.ST.keyMapperController.gpadWest[1] == true) || (Tracker.ST.keyMapperController.gpadWest[2] == true) || (combatCycler.releasedWithController == true))
            {
                return false;
            }
        }


        print("Mouse? " + Input.GetMouseButton(0));

        if (combatCycler.usingPortrait && Input.GetMouseButtonUp(0) == true)
        {
            print("Clicked on portrait?");
            return false;
        }

        //Set up the new Pointer Event
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        //Set the Pointer Event Position to that of the mouse position
        pointerData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        //Create a list of Raycast Results
        List<RaycastResult> results = new List<RaycastResult>();

        //Raycast using the Graphics Raycaster and mouse click position
        EventSystem.current.RaycastAll(pointerData, results);

        // Any UI hit at all counts, whatever element it is.
        return (results.Count > 0);
    }

    /// <summary>
    /// Handles a click on this combatant, raised by Unity for the mouse or called from Update for
    /// gamepad presses. Clicking the acting hero arms skip-turn on the first click and skips on the
    /// second. Clicking another combatant makes a regular or ability attack on it, or feeds it to
    /// the pending spell or ability as its phase-2 target. With overrideMouse set, the guard checks
    /// are bypassed.
    /// </summary>
    public void OnMouseDown()
    {
        // Pie-slice menu entries are cleared on every click, even outside combat.
        foreach (Transform child in Tracker.ST.gameVariables.pieSliceHolder)
        {
            Destroy(child.gameObject);
        }

        if (!SceneController.sceneController.inCombat)
        {
            return;
        }
        print("ON MOUSEDOWN");

        if (combatCycler.combatAbilities.executingAbilityOrSpell == true)
        {
            print("Executing a spell or ability. Cannot continue");
            return;
        }

        // Under normal input, clicks are refused while menus are open, clicking is disabled, or
        // this entity is attacking, moving, hidden or on auto, or when the acting entity is not a
        // hero, was summoned or is in full auto.
        if (overrideMouse == false)
        {
            if (SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.clickingDeactivated == true || Tracker.ST.uiController.aMenuIsOpen == true || Tracker.ST.uiController.screenIsCoveredByMenu == true)
            {
                return;
            }

            print("1");
            if (isAttacking == true)
            {
                return;
            }

            if (onAuto == true)
            {
                print("ON Auto");
                return;
            }

            if (hidden == true)
            {
                return;
            }

            print("2");
            if (!SceneController.sceneController.inCombat)
            {
                return;
            }

            print("3");
            if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true)
            {
                return;
            }

            print("4");
            if (combatCycler.selectTilePosition == true)
            {
                return;
            }

            print("5");
            if (isMoving == true)
            {
                return;
            }

            print("6");
            if (combatCycler.currentEntityController.fullAuto == true)
            {
                return;
            }

            print("7");
            if (combatCycler.combatAbilities.executingAbilityOrSpell == true)
            {
                return;
            }

            print("8");
        }

        print("Got This Far on MouseDown");
        // Clicking the acting hero itself, outside the tutorial and when no response is pending,
        // toggles the skip-turn state.
        if (this.gameObject == combatCycler.currentEntity && !combatCycler.waitingForResponse && !combatCycler.enemiesList.Contains(combatCycler.currentEntity) && !SceneController.sceneController.inTutorial)
        {
            if (combatCycler.preparingToSkip == true)
            {
                // The second click skips only under normal input; an overridden click leaves the
                // armed state in place.
                if (overrideMouse == false)
                {
                    combatCycler.SkipTurn();

                    combatCycler.preparingToSkip = false;
                    Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnNormal;
                }
            }
            else
            {
                // A moving hero only highlights the skip icon, without arming it.
                if (isMoving == false)
                {
                    combatCycler.preparingToSkip = true;
                }
                Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnHighlighted;
            }
        }
        else
        {
            // Clicking any other combatant disarms the skip.
            combatCycler.preparingToSkip = false;
            Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnNormal;
            if (combatCycler.actionInProgress == false || (combatCycler.bypassForEntityClick = true) == true)
            {
                if (combatCycler.actionInProgress == false && combatCycler.castingSpell == false)
                {
                    // Regular attacks target non-heroes, or allies when allied targeting is
                    // active.
                    if (combatCycler.heroesList.Contains(this.gameObject) == false || combatCycler.targetAllied == true)
                    {
                        // During an enemy's or a summoned entity's turn, clicks do not attack.
                        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.summoned == true)
                        {

                        }
                        else if (combatCycler.abilityInProgress == true)
                        {
                            if (combatCycler.attackAbility == true)
                            {
                                print("Making an attack as an ATTACK ABILITY");
                                MakeAnAttack();
                                return;
                            }
                        }
                        else
                        {
                            // A manual click on an enemy takes the hero off auto before attacking.
                            onAuto = false;
                            print("turning off auto");
                            MakeAnAttack();
                            print("Making a REGULAR attack");

                            return;
                        }
                    }
                }
                
                // A spell waiting for its target accepts one only after the CastSpell animation
                // bool has been cleared.
                if (combatCycler.actionInProgress == false && combatCycler.castingSpell == true)
                {
                    if (combatCycler.currentEntityController.anim.GetBool("CastSpell") == false)
                    {
                        print("Entering PHASE 2 for Attack ability");
                        if (combatCycler.activeAbilityName.EndsWith("_Phase2"))
                        {
                            print("Tried to activate again, but Phase2 already called");
                        }
                        else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.summoned == false && combatCycler.activatingReleasePhase2 == false)
                        {
                            combatCycler.mouseGoingUp = false;
                            if (combatCycler.releaseIE != null)
                                StopCoroutine(combatCycler.releaseIE);
                            combatCycler.releaseIE = combatCycler.SpellAbilityHoldPattern("OnMouseDown");
                            combatCycler.currentEntityController.StartCoroutine(combatCycler.releaseIE);
                        }
                        else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true || combatCycler.activatingReleasePhase2 == true)
                        {
                            if (combatCycler.releaseIE != null)
                                StopCoroutine(combatCycler.releaseIE);
                            combatCycler.activatingReleasePhase2 = false;
                            combatCalculator.defenders.Add(this.gameObject);
                            combatCycler.combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2", entityStats);
                        }
                    }
                }
                else if (combatCycler.actionInProgress == true && combatCycler.castingSpell == false)
                {
                    if (combatCycler.activeAbilityName != "")
                    {
                        if (combatCycler.currentEntityController.anim.GetBool("CastSpell") == false)
                        {
                            print("Entering PHASE 2 for Attack ability");
                            if (combatCycler.activeAbilityName.EndsWith("_Phase2"))
                            {
                                print("Tried to activate again, but Phase2 already called");
                            }
                            else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.summoned == false && combatCycler.activatingReleasePhase2 == false)
                            {
                                combatCycler.mouseGoingUp = false;

                                if (combatCycler.releaseIE != null)
                                    StopCoroutine(combatCycler.releaseIE);
                                combatCycler.releaseIE = combatCycler.SpellAbilityHoldPattern("OnMouseDown");
                                combatCycler.currentEntityController.StartCoroutine(combatCycler.releaseIE);
                            }
                            else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true || combatCycler.activatingReleasePhase2 == true)
                            {
                                if (combatCycler.releaseIE != null)
                                    StopCoroutine(combatCycler.releaseIE);
                                combatCycler.activatingReleasePhase2 = false;
                                combatCalculator.defenders.Add(this.gameObject);
                                combatCycler.combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2", entityStats);
                            }
                        }
                    }
                    else
                    {
                        print("Attempted an ability, but the action name was empty");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the current entity's spell-casting pose: it hides the cancel, skip and delay buttons,
    /// places the action light on the caster in its magic colour, sets CastSpell, switches to the
    /// magic offsets and checks facing in a coroutine. The animator speed is stored first and
    /// restored at the end, so the cast runs at the speed it had before this call.
    /// </summary>
    public void InitiateMagicAnimation()
    {
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        float animSpeedHolder = combatCycler.currentEntityController.anim.speed;
        myFakeLightingRenderer.enabled = false;
        Tracker.ST.uiController.skipTurnButton.SetActive(false);
        if (Tracker.ST.GMTutorialHolder.gameObject.activeSelf == false)
        {
            Tracker.ST.uiController.delayTurnButton.SetActive(false);
        }
        combatCycler.actionLight.transform.position = combatCycler.currentEntity.transform.position;

        combatCycler.actionLight.color = entityStats.magicColor;

        combatCycler.actionLight.gameObject.SetActive(true);
        combatCycler.currentEntityController.anim.speed = combatCycler.currentEntityController.attackAnimSpeed / 1.5f;

        // Magic poses start from offset entry 1.
        combatCycler.currentEntityController.positionIteration = 1;
        print("Initiating magic animation");
        combatCycler.currentEntityController.anim.SetBool("CastSpell", true);
        weaponOffsetHolder = weaponOffsetMagic;
        shieldOffsetHolder = shieldOffsetMagic;

        ToggleStanceOff();

        if (combatCycler.turnCycleHighlighter != null)
        {
            combatCycler.turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;
        }
        combatCycler.currentEntityController.anim.speed = animSpeedHolder;
        FlipOutliners();

        // The facing check runs as a coroutine on this component.
        if (combatCycler)
            StartCoroutine(combatCycler.combatAbilities.CheckFlipIE(this));
    }

    /// <summary>
    /// Starts the current entity's swing: it disables clicking, restarts the animator at
    /// attackAnimSpeed, marks the entity as attacking and sets the one-handed, two-handed or ranged
    /// swing bool from the weapon type before raising the attacking bool.
    /// </summary>
    public void InitiateAttackAnimation()
    {
        print("Initiating Attack Animation");

        // Prevent the entity from continuing movement commands while swiging
        anim.SetFloat(gameVariables.combatMoveX, 0);



        ToggleStanceOff();

        // Clicking stays disabled once this call has set it.
        SceneController.sceneController.disableAllClicking = true;

        // Toggling the Animator off and on restarts it before the swing parameters are set.
        combatCycler.currentEntityController.anim.enabled = false; 
        combatCycler.currentEntityController.anim.enabled = true;

        combatCycler.currentEntityController.anim.speed = 1;
        combatCycler.currentEntityController.anim.speed = combatCycler.currentEntityController.attackAnimSpeed;
        combatCycler.currentEntityController.isAttacking = true;

        combatCycler.currentEntityController.positionIteration = 1;
        print("Initiating attack animation for: " + this.name);
        print("Current entity is: " + combatCycler.currentEntity.name);

        ItemBase.WeaponType wT = combatCycler.currentEntityController.weaponIB.m_WeaponType;
        string wTStr = wT.ToString();

        // && binds tighter than ||, so this reads as a one-handed weapon not wielded two-handed,
        // or a non-ranged weapon the entity uses one-handed.
        if (wTStr == "OneHanded" && combatCycler.currentEntityController.weaponIB.usingTwoHanded == false || (entityStats.useTwoHandedAsOne == true && weaponIB.usingTwoHanded == false && wTStr != "Ranged"))
        {
            combatCycler.currentEntityController.anim.SetBool(gameVariables.oneHandedSwing, true);
        }
        else if (wTStr == "HandToHand" || wTStr == "Teeth" || wTStr == "Slime" || wTStr == "Claws" || wTStr == "Suck")
        {
            combatCycler.currentEntityController.anim.SetBool(gameVariables.oneHandedSwing, true);
        }
        else if (wTStr == "TwoHanded" || (combatCycler.currentEntityController.weaponIB.usingTwoHanded == true && wTStr != "Ranged"))
        {
            combatCycler.currentEntityController.anim.SetBool(gameVariables.twoHandedSwing, true);
        }
        else if (wTStr == "Ranged")
        {
            combatCycler.currentEntityController.anim.SetBool(gameVariables.rangedAttack, true);
        }

        if (combatCycler.turnCycleHighlighter != null)
        {
            combatCycler.turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;
        }
        combatCycler.currentEntityController.anim.SetBool(gameVariables.attacking, true);

        print("CombatMoveX: " + combatCycler.currentEntityController.anim.GetFloat(gameVariables.combatMoveX));
        print("Constantly_Idling: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.constantlyIdling));
        print("OneHandedSwing: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.oneHandedSwing));
        print("TwoHandedSwing: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.twoHandedSwing));
        print("RangedAttack: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.rangedAttack));
        print("CombatStance_OneHanded: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.combatStance_OneHanded));
        print("combatStance_TwoHanded: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.combatStance_TwoHanded));
        print("Attacking: " + combatCycler.currentEntityController.anim.GetBool(gameVariables.attacking));
    }

    /// <summary>
    /// Equips the entity with its weapon. A random pick from weaponSelection overrides any assigned
    /// weapon. Without a real weapon, a natural weapon prefab named by entityStats.naturalWeapon is
    /// loaded, given the entity's damage and range, and stored in worn slot 3. Either way the
    /// weapon is wired to this wielder, parented to this transform, restarted if it was used
    /// before, and has its damage calculated.
    /// </summary>
    public void CreateMyWeapon()
    {

        if (entityStats._ItemWeapon != null)
            myWeapon = entityStats._ItemWeapon;
        print(this.gameObject.name + " MY WEAPON!!!!!!!!!!!!!!!!!!!!" + myWeapon);
        // A non-empty selection always replaces the assigned weapon.
        if (entityStats.weaponSelection.Count > 0)
        {
            entityStats._ItemWeapon = ChooseRandomItem(entityStats.weaponSelection);
        }

        // The placeholder named blank_item counts as having no weapon.
        if (entityStats._ItemWeapon != null && entityStats._ItemWeapon.name != "blank_item")
        {
            myWeapon = entityStats._ItemWeapon;
            weaponController = myWeapon.GetComponent<WeaponController>();

            weaponController.myWeilderController = this;
            weaponController.myWeilder = thisGameObject;
            weaponController.myWeilderSpriteRenderer = mySpriteRenderer;
            weaponController.entityController = entityController;
            if (weaponController.extensionPiece1 != null)
                weaponController.extensionShadow.entityController = entityController;

            weaponController.weaponFakeRimLighting.userHandOffset = handOffset;
            myWeaponFakeLightingRenderer = weaponController.weaponFakeRimLighting.mySpriteRenderer;
            myWeaponRimMaskRenderer = weaponController.weaponFakeRimLighting.rimMaskRenderer;
            myWeaponMaskRenderer = weaponController.mySpriteMask.GetComponent<SpriteMask>();

            weaponHolder = myWeapon.GetComponent<ItemHolder>();
            hasWeapon = true;
            weaponIB = weaponHolder.itemBase;
            // Static entries skip the stance, which InitiateStaticEntry sets up later.
            if (entityStats.m_EntryType.ToString() != "Static")
            {
                DetermineStance();
            }
            print("Has weapon");
        }
        else if (entityStats._ItemWeapon == null || entityStats._ItemWeapon.name == "blank_item")
        {
            hasWeapon = false;
            string itemTypeB = entityStats.naturalWeapon;
            // The natural weapon is loaded by name from the Prefabs/Items/Weapon resources folder.
            GameObject baseItemB = Resources.Load("Prefabs/Items/Weapon/" + itemTypeB) as GameObject;

            myWeapon = Instantiate(baseItemB, Vector3.zero, Quaternion.identity);
            // The natural weapon starts under child 1 and is re-parented to this transform further
            // down.
            myWeapon.transform.parent = transform.GetChild(1).transform;
            myWeapon.name = itemTypeB;

            weaponController = myWeapon.GetComponent<WeaponController>();
            weaponHolder = myWeapon.GetComponent<ItemHolder>();

            weaponController.myWeilderController = this;
            weaponController.myWeilder = thisGameObject;
            weaponController.myWeilderSpriteRenderer = mySpriteRenderer;
            weaponController.entityController = entityController;
            if (weaponController.extensionPiece1 != null)
                weaponController.extensionShadow.entityController = entityController;

            // Natural weapons take their damage range and reach from the entity's own stats.
            weaponController.minDamage = entityStats.minDamage;
            weaponController.maxDamage = entityStats.maxDamage;

            weaponController.weaponMaxRange = entityStats.naturalRange;
            weaponIB = weaponHolder.itemBase;
            // Body types other than Basic set the natural weapon's material.
            if (featController.m_BodyType.ToString() != "Basic")
            {
                weaponIB.SetMaterialType(featController.m_BodyType.ToString());
            }

            entityStats.myWornEquipment[3] = myWeapon;
            entityStats.myWornEquipmentIB[3] = weaponHolder.itemBase;
            if (entityStats.m_EntryType.ToString() != "Static")
            {
                DetermineStance();
            }
            entityStats._ItemWeapon = myWeapon;
            print("Generating natural weapon");
        }

        // A one-handed weapon wielded two-handed drives the animator as weapon type 3; every other
        // weapon passes its enum value.
        if (weaponIB.m_WeaponType.ToString() == "OneHanded" && weaponIB.usingTwoHanded == true)
        {
            anim.SetInteger("WeaponTypeNumber", 3);
        }
        else
        {
            anim.SetInteger("WeaponTypeNumber", (int)weaponIB.m_WeaponType);
        }

        myWeaponSpriteRenderer = weaponController.mySpriteRenderer;
        myWeaponShadowSpriteRenderer = weaponController.myShadowSpriteRenderer;
        myWeapon.SetActive(true);
        myWeapon.transform.SetParent(transform);
        weaponController.weaponShadow.entityController = entityController;
        // Unity runs Start only once per component, so a weapon that was active before is
        // restarted by hand along with its shadow.
        if (weaponController.iveBeenActivatedBefore == true)
        {
            weaponController.Start();
            weaponController.weaponShadow.Awake();
            weaponController.weaponShadow.Start();
        }
        weaponController.newMaskSprite = entityController.mySprites;


        // Holding a torch is recorded on the cycler.
        if (weaponController.TorchCheck())
        {
            combatCycler.torchIsBeingHeld = true;
        }

        // HandToHand weapons are hidden, with their shadow and rim light, while still driving the
        // animations.
        if (weaponIB.m_WeaponType.ToString() == "HandToHand")
        {
            print("Making my weapon: " + entityStats.myWornEquipmentIB[3].prefabName + " invisible");
            weaponController.mySpriteRenderer.enabled = false;
            weaponController.weaponShadow.gameObject.SetActive(false);
            weaponController.weaponShadow.fakeRimLight.SetActive(false);
        }

        weaponController.CalculateWeaponDamage(weaponIB);

        print("Setting up weapon. I am a " + myWeapon);
        if (entityStats && entityStats.myWeaponController)
            entityStats.myWeaponController.enabled = true;
    }

    /// <summary>
    /// Builds the shield from _ItemShield when that object carries a ShieldController, wiring it to
    /// this wielder and placing it on the entity; otherwise shieldController stays null and every
    /// shield method returns early.
    /// </summary>
    public void GenerateMyShield()
    {
        shieldController = null;
        if (entityStats._ItemShield != null && entityStats._ItemShield.GetComponent<ShieldController>() != null)
        {
            print("Making Shield for: " + this.name);
            myShield = entityStats._ItemShield;
            shieldController = myShield.GetComponent<ShieldController>();

            shieldController.myWeilderController = this;
            shieldController.myWeilder = thisGameObject;
            shieldController.myWeilderSpriteRenderer = mySpriteRenderer;
            shieldController.entityController = entityController;
            myShieldFakeLightingRenderer = shieldController.shieldFakeRimLighting.mySpriteRenderer;
            myShieldRimMaskRenderer = shieldController.shieldFakeRimLighting.rimMaskRenderer;
            shieldController.newMaskSprite = entityController.mySprites;
            shieldController.weaponShadow.entityController = entityController;

            myShield.transform.position = this.gameObject.transform.position;
            myShield.SetActive(true);
            myShield.transform.parent = shieldController.myWeilderController.transform;
            // A shield that was active before is restarted by hand, since Unity calls Start only
            // once.
            if (shieldController.iveBeenActivatedBefore == true)
            {
                shieldController.Start();
                shieldController.weaponShadow.Start();
            }
        }
    }

    /// <summary>
    /// Copies the current entity's body and shadow mirroring onto its weapon, shadow and extension
    /// piece, whichever controller it is called on.
    /// </summary>
    public void FlipWeapon()
    {
        if (combatCycler.currentEntityController != null && combatCycler.currentEntityController.myWeapon != null)
        {
            combatCycler.currentEntityController.myWeaponSpriteRenderer.flipX = combatCycler.currentEntityController.mySpriteRenderer.flipX;

            combatCycler.currentEntityController.myWeaponShadowSpriteRenderer.flipX = combatCycler.currentEntityController.myShadowSpriteRenderer.flipX;

            if (combatCycler.currentEntityController.weaponController.extensionPiece1Renderer != null)
                combatCycler.currentEntityController.weaponController.extensionPiece1Renderer.flipX = combatCycler.currentEntityController.myWeaponSpriteRenderer.flipX;
        }
    }

    /// <summary>
    /// Applies the weapon and shield pose at positionIteration from the active offset lists, then
    /// advances positionIteration up to a cap of 8, so a full sequence reads nine entries of each
    /// list.
    /// </summary>
    public void MoveWeaponPosition()
    {
        if (combatCycler && combatCycler.roundOver == true)
        {
            return;
        }


        if (hasWeapon == true && weaponIB.charNaturalWeapon == false && myWeapon != null)
        {
            weaponCutter = weaponOffsetHolder[positionIteration].ToString().Split('_');
            // Ranged weapons show a pose only when its sprite index is in the approved bow images.
            if (weaponIB.m_WeaponType.ToString() != "Ranged" || Tracker.ST.gameVariables.approvedBowImages.Contains(int.Parse(weaponCutter[0])) == true)
            {
                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
                weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
            }

            if (weaponController.extensionPiece1 != null)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];

            if (myShield != null && shieldController != null)
            {
                SetShieldNames(positionIteration, shieldController.thisWeaponSprite[positionCut], shieldController.mySpriteRenderer.sprite);
            }

            if (positionIteration < 8)
            {
                positionIteration++;
            }
        }
    }

    /// <summary>
    /// Applies the pose at positionIteration without advancing it, setting the shield sprite
    /// straight from its own offset list.
    /// </summary>
    public void CycleWeaponImage()
    {
        if (combatCycler && combatCycler.roundOver == true)
        {
            return;
        }

        if (hasWeapon == true && weaponIB.charNaturalWeapon == false)
        {
            weaponCutter = weaponOffsetHolder[positionIteration].ToString().Split('_');
            // For ranged weapons the approval check reads the second part, and a string without
            // one leaves the sprite unchanged.
            if (weaponIB.m_WeaponType.ToString() != "Ranged" || (weaponCutter.Length > 1 && Tracker.ST.gameVariables.approvedBowImages.Contains(int.Parse(weaponCutter[1]))))
            {
                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
                weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
            }

            if (weaponController.extensionPiece1 != null)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];


            if (myShield != null && shieldController != null)
            {
                positionCutter = shieldOffsetHolder[positionIteration].ToString().Split('-');
                positionCut = int.Parse(positionCutter[0]);
                shieldController.mySpriteRenderer.sprite = shieldController.thisWeaponSprite[positionCut];
                shieldController.myShadowSpriteRenderer.sprite = shieldController.mySpriteRenderer.sprite;
            }
        }
    }

    /// <summary>
    /// Spawns the hit effect at attackPosition. Natural attack types (Teeth, Claws, Slime, Suck)
    /// use a prefab named after the weapon type, and all others one named after the damage type,
    /// lowercased with the suffix _attack_1-1, so a damage type named Slash loads
    /// Prefabs/Effects/slash_attack_1-1. The effect is mirrored to match the attacker's flipX.
    /// </summary>
    public void GenerateAttackEffect()
    {
        print("Attempting to generate Attack Effect");
        // This branch runs only for real weapons when the cycler asks for attack-type animations,
        // and it skips the spawn when no prefab loads.
        if (hasWeapon == true && weaponIB.charNaturalWeapon == false && combatCycler.useAttackTypeAnim == true)
        {
            ItemBase.WeaponType wT = combatCycler.currentEntityController.weaponIB.m_WeaponType;
            ItemBase.DamageType dT = combatCycler.currentEntityController.weaponIB.m_DamageType;

            Vector3 attackLocation = new Vector3(attackPosition.x, attackPosition.y, -1f);

            if (wT.ToString() == "Teeth" || wT.ToString() == "Claws" || wT.ToString() == "Slime" || wT.ToString() == "Suck")
            {
                print("Generatign effect: " + wT.ToString());
                attackPrefab = Resources.Load("Prefabs/Effects/" + wT.ToString().ToLower() + "_attack_1-1") as GameObject;
                attackAnimation = Instantiate(attackPrefab, attackLocation, Quaternion.identity);
                attackAnimation.name = attackPrefab.gameObject.name;
            }
            else
            {
                attackPrefab = Resources.Load("Prefabs/Effects/" + dT.ToString().ToLower() + "_attack_1-1") as GameObject;
            }

            if (attackPrefab != null)
            {
                attackAnimation = Instantiate(attackPrefab, attackLocation, Quaternion.identity);
                attackAnimation.name = attackPrefab.gameObject.name;
                if (combatCycler.currentEntityController.mySpriteRenderer.flipX == true)
                {
                    attackAnimation.GetComponent<SpriteRenderer>().flipX = true;
                }
            }
        }
        else
        {
            ItemBase.WeaponType wT = combatCycler.currentEntityController.weaponIB.m_WeaponType;
            ItemBase.DamageType dT = combatCycler.currentEntityController.weaponIB.m_DamageType;

            if (wT.ToString() == "Teeth" || wT.ToString() == "Claws" || wT.ToString() == "Slime" || wT.ToString() == "Suck")
            {
                print("Generatign effect: " + wT.ToString());

                Vector3 attackLocation = new Vector3(attackPosition.x, attackPosition.y, -1f);

                attackPrefab = Resources.Load("Prefabs/Effects/" + wT.ToString().ToLower() + "_attack_1-1") as GameObject;
                attackAnimation = Instantiate(attackPrefab, attackLocation, Quaternion.identity);
                attackAnimation.name = attackPrefab.gameObject.name;
            }
            else
            {
                print("Generatign effect: " + dT.ToString());
                Vector3 attackLocation = new Vector3(attackPosition.x, attackPosition.y, -1f);

                attackPrefab = Resources.Load("Prefabs/Effects/" + dT.ToString().ToLower() + "_attack_1-1") as GameObject;
                attackAnimation = Instantiate(attackPrefab, attackLocation, Quaternion.identity);
                attackAnimation.name = attackPrefab.gameObject.name;
            }

            if (combatCycler.currentEntityController.mySpriteRenderer.flipX == true)
            {
                attackAnimation.GetComponent<SpriteRenderer>().flipX = true;
            }
        }

        print("Generated Attack Effect");
    }

    /// <summary>
    /// Returns this entity to its stance: it clears CastSpell, hides the action light, sets the
    /// stance bools and offset lists for its weapon, resets the shield before the round starts and
    /// restores idling. Nothing happens without a cycler.
    /// </summary>
    public void ToggleStanceOn()
    {
        if (!combatCycler)
        {
            return;
        }

        anim.SetBool("CastSpell", false);
        combatCycler.actionLight.gameObject.SetActive(false);
        DetermineStance();
        ResetShieldImage();
        ActivateConstantIdling();
    }

    /// <summary>
    /// Clears the stance and idling bools on the current entity's animator, whichever controller it
    /// is called on, so an animation can play from a neutral state.
    /// </summary>
    public void ToggleStanceOff()
    {
        if (combatCycler.currentEntityController == null)
        {
            return;
        }

        combatCycler.currentEntityController.anim.SetBool(gameVariables.combatStance_OneHanded, false);
        combatCycler.currentEntityController.anim.SetBool(gameVariables.combatStance_TwoHanded, false);
        combatCycler.currentEntityController.anim.SetBool(gameVariables.constantlyIdling, false);
    }

    /// <summary>
    /// Walks this entity from its spawn point onto its battle tile at the start of combat. It
    /// differs from GoToLocation in probing with enterMask, which ignores other combatants, in
    /// searching with no avoidance tiles, in not spending or checking moveLimit before starting,
    /// and in settling into its stance in place when no path exists.
    /// </summary>
    public void EnterField(float pointX, float pointY)
    {
        Vector3 currentLoc = transform.position;
        clickPointX = (int)(System.Math.Round(pointX, System.MidpointRounding.AwayFromZero));
        clickPointY = (int)(System.Math.Round(pointY, System.MidpointRounding.AwayFromZero));
        clickPointInt = new Vector2Int(clickPointX, clickPointY);

        print(this.name + " ENTERING FIELD to: " + clickPointInt);

        // The weapon takes its walking pose for the entry walk, split on '_' as in GoToLocation.
        if (hasWeapon == true && weaponIB.charNaturalWeapon == false)
        {
            if (weaponIB.m_WeaponType.ToString() == "OneHanded")
            {
                weaponCutter = weaponMoveOneHandedSprite.ToString().Split('_');
            }
            else if (weaponIB.m_WeaponType.ToString() == "TwoHanded")
            {
                weaponCutter = (weaponMoveTwoHandedSprite).ToString().Split('_');
            }
            else if (weaponIB.m_WeaponType.ToString() == "Ranged")
            {
                weaponCutter = weaponMoveRangedSprite.ToString().Split('_');
            }

            weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
            weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
            if (weaponController.extensionPiece1 != null)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];
        }

        SetShieldImage(shieldMoveSprite);

        // The probe uses enterMask, which leaves out PlayerLayer, so combatants standing on the
        // tile do not block the entry.
        var hit = Physics2D.Raycast(clickPointInt, clickPoint2DInt, distance: 1f, enterMask);

        if (hit.collider == null)
        {
            if (entityStats._ItemWeapon != null && entityStats._ItemWeapon.name != "blank_item")
            {
                ItemBase.WeaponType wT = weaponIB.m_WeaponType;
            }
            anim.SetBool(gameVariables.constantlyIdling, false);
            anim.SetBool(gameVariables.combatStance_OneHanded, false);
            anim.SetBool(gameVariables.combatStance_TwoHanded, false);

            tempX = (int)Mathf.Floor(currentLoc.x);
            tempY = Mathf.RoundToInt(currentLoc.y);

            Vector3Int start = new Vector3Int(tempX, tempY, 0);
            // No avoidance tiles are passed, and the last argument is always true here.
            findPaths.FindPath(false, entityController.entityStats, start, clickPointInt, null, null, false, 0, false, true);

            print("FIndPath ClosedList COunt: " + findPaths.closedList.Count);
            print(this.name);
            movementList.Clear();
            this.movementList.AddRange(findPaths.closedList);
            walkCounter = -1;
            newDestinationInitiated = true;

            // Same conversion as GoToLocation: reverse, drop the start entry, and walk from the
            // highest index down to the final tile at 0.
            if (movementList.Count > 1)
            {
                isMoving = true;
                movementList.Reverse();

                movementList.RemoveAt(movementList.Count - 1);
                walkCounter = movementList.Count - 1;

                anim.SetFloat(gameVariables.combatMoveX, 1f);
                pos = movementList[walkCounter];
                pos.z = -1;
            }

            // Faces toward pos; on a vertical step the facing is left as it was.
            if (pos.x < thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = true;
                myShadowSpriteRenderer.flipX = true;
                entityController.outlinerSpriteRenderer.flipX = true;
                if (myWeapon != null)
                {
                    myWeaponSpriteRenderer.flipX = mySpriteRenderer.flipX;
                    myWeaponShadowSpriteRenderer.flipX = myShadowSpriteRenderer.flipX;
                    if (weaponController.extensionPiece1Renderer != null)
                        weaponController.extensionPiece1Renderer.flipX = myWeaponSpriteRenderer.flipX;
                }
            }
            else if (pos.x > thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = false;
                myShadowSpriteRenderer.flipX = false;
                entityController.outlinerSpriteRenderer.flipX = false;
                if (myWeapon != null)
                {
                    myWeaponSpriteRenderer.flipX = mySpriteRenderer.flipX;
                    myWeaponShadowSpriteRenderer.flipX = myShadowSpriteRenderer.flipX;
                    if (weaponController.extensionPiece1Renderer != null)
                        weaponController.extensionPiece1Renderer.flipX = myWeaponSpriteRenderer.flipX;
                }
            }
        }
        else
        {
            print("Could not enter here: " + this.gameObject.name + " hit " + hit.collider.name);
            print("Movement List: " + movementList.Count);
            newDestinationInitiated = false;
            movementList.Clear();
        }


        // The entity walks when the path has more than one entry, or one entry other than the
        // current position; otherwise it idles in place.
        if (newDestinationInitiated == true && (movementList.Count > 1 || (movementList.Count > 0 && movementList[0] != (Vector2)transform.position)))
        {
            if (movementList[movementList.Count - 1].x < thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = true;
                myShadowSpriteRenderer.flipX = true;
                entityController.outlinerSpriteRenderer.flipX = true;
                if (myWeapon != null)
                {
                    myWeaponSpriteRenderer.flipX = mySpriteRenderer.flipX;
                    myWeaponShadowSpriteRenderer.flipX = myShadowSpriteRenderer.flipX;
                    if (weaponController.extensionPiece1Renderer != null)
                        weaponController.extensionPiece1Renderer.flipX = myWeaponSpriteRenderer.flipX;
                }
            }
            else if (movementList[movementList.Count - 1].x > thisGameObject.transform.position.x)
            {
                mySpriteRenderer.flipX = false;
                myShadowSpriteRenderer.flipX = false;
                entityController.outlinerSpriteRenderer.flipX = false;
                if (myWeapon != null)
                {
                    myWeaponSpriteRenderer.flipX = mySpriteRenderer.flipX;
                    myWeaponShadowSpriteRenderer.flipX = myShadowSpriteRenderer.flipX;
                    if (weaponController.extensionPiece1Renderer != null)
                        weaponController.extensionPiece1Renderer.flipX = myWeaponSpriteRenderer.flipX;
                }
            }
        }
        else
        {
            // Standing still, it shows its buffer and takes its stance.
            anim.SetFloat(gameVariables.combatMoveX, 0);
            entityStats.myBuffer.SetActive(true);
            ToggleStanceOn();
        }

        // Trimming drops entries from the destination end and re-aims walkCounter after each
        // removal, so a 6-entry path with moveLimit 4 ends with walkCounter 3.
        while (movementList.Count > moveLimit)
        {
            movementList.RemoveAt(0);
            walkCounter = movementList.Count - 1;
        }
    }


    /// <summary>
    /// Plays the opening taunt: it switches to the taunt offsets from entry 1, shows the sprites
    /// and, for entities flagged to shake, asks the cycler for a delayed camera shake.
    /// </summary>
    public void InitialTaunt()
    {

        print("Initial Taunt Weapon Offset");
        weaponOffsetHolder = weaponOffsetTaunt;
        shieldOffsetHolder = shieldOffsetTaunt;
        anim.SetBool(gameVariables.taunt, true);
        positionIteration = 1;
        anim.enabled = true;
        mySpriteRenderer.enabled = true;
        myShadowSpriteRenderer.enabled = true;
        if (entityStats.tauntShake == true && combatCycler)
            combatCycler.DelayedShake(1f, 0.075f, 0.25f);
    }

    /// <summary>
    /// Plays the waking animation at normal speed with the taunt offsets from entry 1, clearing the
    /// sleeping and going-to-sleep bools first.
    /// </summary>
    public void InitialWaking()
    {
        print("WAKING UP!");
        anim.speed = 1;
        print("Initial Waking Weapon Offset");
        weaponOffsetHolder = weaponOffsetTaunt;
        shieldOffsetHolder = shieldOffsetTaunt;
        anim.SetBool(gameVariables.sleeping, false);
        anim.SetBool(gameVariables.goingToSleep, false);
        anim.SetBool(gameVariables.waking, true);
        positionIteration = 1;
        anim.enabled = true;
        mySpriteRenderer.enabled = true;
        myShadowSpriteRenderer.enabled = true;
    }

    /// <summary>
    /// Clears the stance, taunt and idling bools on this entity's own animator.
    /// </summary>
    public void TurnOffAllAnimations()
    {
        anim.SetBool(gameVariables.combatStance_OneHanded, false);
        anim.SetBool(gameVariables.combatStance_TwoHanded, false);
        anim.SetBool(gameVariables.taunt, false);
        anim.SetBool(gameVariables.constantlyIdling, false);
    }

    /// <summary>
    /// Sets the stance for the current weapon and, the first time it runs during an ongoing round,
    /// marks the entity as checked in and enables its box collider.
    /// </summary>
    public void ResetWeaponOffset()
    {
        print("Determining Stance for: " + this.name);
        if (!combatCycler)
        {
            return;
        }

        DetermineStance();

        if (combatCycler.roundOver == false && checkedIn == false)
        {
            checkedIn = true;
            gameObject.GetComponent<BoxCollider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Staggered entry into the field. It waits for the end of the frame, sets the sorting layers
    /// and the resting weapon and shield poses, then waits a delay derived from the entity's index
    /// in the cycler's list before either a static appearance or a walk to combatStartPosition.
    /// </summary>
    public IEnumerator EnterFieldDelayer()
    {
        yield return new WaitForEndOfFrame();

        // 9999 makes SetMainLayers compute the order from the entity's height.
        SetMainLayers(9999f);
        yield return new WaitForSeconds(.125f);

        int index = combatCycler.allEntitiesList.IndexOf(this.gameObject);

        if (hasWeapon == true && weaponIB.charNaturalWeapon == false)
        {
            weaponCutter = (weaponOffsetHolder[0]).ToString().Split('_');
            weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
            weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
            if (weaponController.extensionPiece1 != null)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];
        }

        if (myShield != null && shieldController != null)
        {
            SetShieldNames(0, shieldController.thisWeaponSprite[positionCut], shieldController.mySpriteRenderer.sprite);
        }

        SetShieldImage(shieldMoveSprite);

        print(this.gameObject.name + " Entry To Location");

        yield return new WaitForSeconds((index + 1) / 3);

        // Static entries appear in place; entries of type Move walk to their starting tile.
        if (entityStats.m_EntryType.ToString() == "Static")
        {

            StartCoroutine(InitiateStaticEntry());
        }
        else if (entityStats.m_EntryType.ToString() == "Move")
        {
            print("NON-STATIC! " + this.name + " from: " + transform.position);
            // Heroes caught in an ambush do not walk in; enemies always do.
            if (gameVariables.ambushed == false || combatCycler.enemiesList.Contains(this.gameObject))
            {
                EnterField(combatStartPosition.x, combatStartPosition.y);
            }

            // When no path was found, the entity is shifted one tile left and the walk is tried
            // once more.
            if (movementList.Count == 0)
            {
                print("TRYING AGAIN!");
                Vector3 oneOver = transform.position;
                oneOver[0] -= 1;
                transform.position = oneOver;
                pos = oneOver;
                EnterField(combatStartPosition.x, combatStartPosition.y);
            }
            else
            {
                print("SUCCEEDED!");
                // A walking entity that already stands on its starting tile is posed and given the
                // entry again in place.
                if (combatStartPosition == transform.position)
                {
                    print("STARTED AT DESTINATION THOUGH NON-STATIC. AMBUSHED!");
                    ResetWeaponOffset();
                    positionIteration = 1;
                    mySpriteRenderer.enabled = true;
                    myShadowSpriteRenderer.enabled = true;
                    EnterField(combatStartPosition.x, combatStartPosition.y);
                }
            }
        }
    }

    /// <summary>
    /// Called on the target. It checks that the current entity can hit this combatant, moves into
    /// range first when needed, and otherwise starts the swing and rolls the hit. A Linecast with
    /// attackMask from the attacker's tile to the target's tile decides whether the line of attack
    /// is clear. When it is blocked, a hero under manual control may walk around to attack, while
    /// enemies and auto heroes record this target as failed and retarget through
    /// SelectTargetInRange, calling MakeAnAttack on the new target.
    /// </summary>
    public void MakeAnAttack()
    {
        print("MAKING AN ATTACK");

        // An attacker with no hit points left does nothing.
        if (combatCycler.currentEntityStats.totalHitPoints <= 0)
        {
            return;
        }

        print("isAttacking: " + isAttacking);
        print("isMoving: " + isMoving);
        if (isAttacking == true || isMoving == true)
        {
            return;
        }

        if (SceneController.sceneController.inTutorial == true)
        {
            gameVariables.attacked = true;
        }

        // The target tile floors y while the attacker's tile rounds it, so a target at y 3.6 is
        // traced to 3 and an attacker at y 3.6 from 4.
        Vector3 endPoint = Vector3Int.RoundToInt(new Vector3(this.gameObject.transform.position.x, Mathf.Floor(this.gameObject.transform.position.y), -1));
        Vector3 startPoint = Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position);


        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        var hit = Physics2D.Linecast(startPoint, endPoint, attackMask);

        if (hit.collider == null)
        {
            Tracker.ST.uiController.fleeButton.SetActive(false);
            print("No obstacles to block attack");
            EntityStats iB = combatCycler.currentEntity.GetComponent<EntityStats>();
            print("Setting Position Iteration to 0 to start attack");
            positionIteration = 0;
            print("Set Position Iteration to 0 to start attack");
            // Range is the straight-line distance in tiles: attacker (2, 3) and target (5, 3) are
            // 3 apart, and a diagonal neighbour at (3, 4) is about 1.41 apart, outside a maxRange
            // of 1.
            float distance = Vector2.Distance(endPoint, startPoint);
            print("DISTANCE TEST: " + distance);
            print("MIN RANGE: " + combatCycler.minRange);
            print("MAX RANGE: " + combatCycler.maxRange);
            print(distance < combatCycler.minRange);

            // The component looked up here is this instance.
            if (GetComponent<CombatController>().isDead == false)
            {
                if ((distance > combatCycler.maxRange) || (distance < combatCycler.minRange))
                {
                    print("Not in Range, can I auto?");
                    print("aoAuto: " + combatCycler.currentEntityController.onAuto);
                    print("fullAuto: " + combatCycler.currentEntityController.fullAuto);
                    if (combatCycler.currentEntityController.onAuto == false && combatCycler.currentEntityController.fullAuto == false)
                    {
                        // A manually controlled attacker with tiles left moves toward the target
                        // and attacks from there.
                        if (combatCycler.currentEntityController.moveLimit > 0)
                        {
                            MoveToAndAttackTarget();
                        }
                        else if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.currentEntityController.summoned == false)
                        {
                            print("Re-enablind normal mode, 1");
                            combatCycler.ToggleButtons(true);
                            onAuto = false;
                        }
                    }
                    else
                    {
                        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.currentEntityController.summoned == false)
                        {
                            print("Re-enablind normal mode, 2");
                            combatCycler.ToggleButtons(true);
                            onAuto = false;
                        }
                    }

                    return;
                }
            }

            print(combatCycler.currentEntityStats.name + " is making attack!!!!!!!!!!!!!!!!!!");

            // Attacking a dead target means walking onto its tile, which youCanMoveOnMe allows
            // through the block check in GoToLocation.
            if (isDead == true)
            {
                combatCycler.actionInProgress = true;
                print(this.name + "IS DEAD");
                combatCycler.currentEntityController.youCanMoveOnMe = true;
                combatCycler.turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;
                combatCycler.currentEntityController.GoToLocation(false, transform.position.x, transform.position.y);
            }
            else if (isDead == false)
            {
                iClicked = true;

                combatCycler.actionInProgress = true;
                // The rounded target tile becomes the attacker's attackPosition, where
                // GenerateAttackEffect later spawns the hit effect.
                combatCycler.currentEntityController.attackPosition = Vector3Int.RoundToInt(this.transform.position);
                combatCycler.currentEntityController.InitiateAttackAnimation();
                combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, thisGameObject);

                // The current action name is put back into the cycler's action list if it is
                // missing.
                if (combatCycler.currentActionName != "")
                {
                    if (entityStats.potentialActions.Contains(combatCycler.currentActionName) == false)
                    {
                        print("+++++++ This Action Did Not Previously Exist For This Entity +++++++");
                    }

                    if (combatCycler.actionList.Contains(combatCycler.currentActionName) == false)
                    {
                        combatCycler.actionList.Add(combatCycler.currentActionName);
                    }

                    print("Added " + combatCycler.currentActionName + " back @@@@@@@@@@@@@@@@@@@");
                }

                // The calculator is reset to exactly one attacker and one defender before the hit
                // roll.
                combatCalculator.attackers.Clear();
                combatCalculator.attackers.Add(combatCycler.currentEntity);
                combatCalculator.defenders.Clear();
                combatCalculator.defenders.Add(this.gameObject);
                combatCycler.failedToCompleteAnAction = false;

                AbilityBase ab = null;

                // The ability base is looked up by the part of the ability name before the first
                // '_', so X_Phase2 finds X.
                if (combatCycler.activeAbilityName != "")
                {
                    string[] abilityCutter = combatCycler.activeAbilityName.Split('_');
                    ab = Parser.GetAbilityBase(combatCycler.currentEntityStats.skillsHolder.myAbilities, abilityCutter[0]);
                }

                combatCalculator.AttemptToHit(ab, true, true, 0);

                print("a: " + name);

                combatCycler.combatAbilities.EmptyHighlightHolder();
                combatCycler.combatAbilities.EmptySecondaryHighlightHolder();
                combatCycler.combatAbilities.DisableOutliners(true);

                // The outline flash is white by default, blue when this target is flanked and red
                // when a backstab applies; red takes precedence.
                Color myColor = Color.white;
                if (isFlanked)
                    myColor = Color.blue;
                if (combatCalculator.canBackstab)
                    myColor = Color.red;
                StartCoroutine(combatCycler.combatAbilities.ActivateOutlineFlash(0, this, entityController.outlinerSpriteRenderer, myColor, 32, 1.0f, 0.001f, false, true, 4f, 1f, 0f));
            }
        }
        else
        {

            print("There was an obstacle: " + hit.collider.name);

            // A blocked hero under manual control may still walk around the obstacle when the
            // target has free tiles next to it and the hero has tiles left.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.currentEntityController.onAuto == false)
            {
                if (combatCycler.currentEntityController.onAuto == false && combatCycler.currentEntityController.fullAuto == false)
                {
                    float distance = Vector2.Distance(endPoint, startPoint);
                    if (GetComponent<CombatController>().isDead == false)
                    {
                        // Party members not using the auto button see an X mark on the blocked
                        // target.
                        if (combatCycler.currentEntityController.usingAutoButton == false && Tracker.ST.partyController.partyMembers.Contains(combatCycler.currentEntity))
                        {
                            print("Not using auto-button. Reverting to normal turn");
                            GF.XMarkTarget(transform.position);
                        }
                        print("In Range, can I auto?");
                        print("aoAuto: " + combatCycler.currentEntityController.onAuto);
                        print("fullAuto: " + combatCycler.currentEntityController.fullAuto);

                        if (combatCalculator.GetFreeTiles(transform.position, entityController, combatCycler.currentEntityController.entityController.moveMask, true).Count > 0 && combatCycler.currentEntityController.moveLimit > 0)
                        {
                            MoveToAndAttackTarget();
                        }
                    }
                }

                return;
            }
            else
            {
                // Enemies and auto heroes count the attempt, record this target as failed and look
                // for another one in range.
                combatCycler.attemptNum++;

                if (combatCycler.failedTargets.Contains(this.gameObject) == false && combatCycler.currentTarget != null)
                {
                    combatCycler.failedTargets.Add(this.gameObject);
                }
                combatCycler.currentTarget = null;

                combatCycler.currentTarget = combatCycler.SelectTargetInRange();
                combatCycler.tookTurnEndingAction = false;

                if (combatCycler.currentTarget != null)
                {
                    print("Attempting to retarget this to another target");
                    // Retargeting only proceeds for the auto button or for entities outside the
                    // party; otherwise the hero leaves auto.
                    if (combatCycler.currentEntityController.usingAutoButton == true || Tracker.ST.partyController.partyMembers.Contains(combatCycler.currentEntity) == false)
                    {
                        combatCycler.currentTarget.GetComponent<CombatController>().MakeAnAttack();
                    }
                    else
                    {
                        print("onAuto: " + onAuto);
                        print("Will not retarget, since not on Auto and did not press Auto button: 2");
                        print("Setting onAuto to false");
                        onAuto = false;
                    }
                }
                else
                {
                    // With no other target available, the cycler is told that the target cannot be
                    // reached, and either reruns the first auto phase or marks the end conditions
                    // as met.
                    combatCycler.cannotReachTarget = true;
                    combatCycler.failedToCompleteAnAction = true;
                    print("I was unable to find another target for attack");

                    if (combatCycler.skippedAutoPhase1 == true)
                    {
                        combatCycler.AutoTurnPhase1();
                    }
                    else
                    {
                        combatCycler.endConditionsMet = true;
                        print("Setting END CONDITIONS MET to True");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a press: one preview right away, then CallMouseDown keeps the preview following the
    /// cursor while the button is held. With overrideMouse set, nothing happens.
    /// </summary>
    public void InitialButtonDown()
    {
        if (overrideMouse == true)
        {
            return;
        }

        print("Initial Button");
        SubForMouseButtonDown();
        StartCoroutine(CallMouseDown());
    }

    /// <summary>
    /// Coroutine that runs while the mouse or gamepad south button is held. It refreshes the move
    /// preview whenever the cursor moves to another tile and stops once the click is cancelled. It
    /// exits at once when an attack was just committed.
    /// </summary>
    public IEnumerator CallMouseDown()
    {
        if (iClicked == true)
        {
            yield break;
        }

        while ((Input.GetMouseButton(0) || Tracker.ST.keyMapperController.gpadSouth[1] == true) && combatCycler.cancelledClick == false)
        {
            // The right mouse button, or the east or west gamepad button, cancels the held click,
            // which also stops the release from confirming a move.
            if (Input.GetMouseButton(1) || Tracker.ST.keyMapperController.gpadEast[1] == true || Tracker.ST.keyMapperController.gpadWest[1] == true)
            {
                combatCycler.cancelledClick = true;
                print("Cancelled click");
            }

            if (combatCycler.cancelledClick == true)
            {
                break;
            }

            // The preview is refreshed only when the mouse or controller cursor position has
            // changed since the cycler last recorded it.
            if (combatCycler.mousePosXY != combatCycler.oldMousePosXY || combatCycler.controllerPosXY != combatCycler.oldControllerPosXY)
            {
                print("Locations Match");
                SubForMouseButtonDown();
            }


            // Checks once per frame, after rendering.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Shared press handler. While an ability waits for a response, it routes this input to the
    /// ability's phase 2, through a hold pattern for heroes or directly for everyone else. During
    /// the acting hero's own free turn, it turns the cursor tile into a move preview, and it
    /// confirms the move when a release, or any Android press, lands on the tile already previewed.
    /// </summary>
    public void SubForMouseButtonDown()
    {
        print("SUB FOR MOUSEDOWN");
        if (combatCycler.combatAbilities.executingAbilityOrSpell == true)
        {
            print("Executing a spell or ability. Cannot continue");
            return;
        }

        if (isAttacking == true)
        {
            print("Returned, because isAttacking");
            return;
        }

        // Presses over UI are ignored for manually controlled heroes, except where
        // IsPointerOverUIObject treats gamepad input as off the UI.
        if (IsPointerOverUIObject() == true && combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && onAuto == false && fullAuto == false && combatCycler.currentEntityController.summoned == false)
        {
            print("Pointer was over UI, and not an enemy, and not on auto");
            return;
        }

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && overrideMouse == false && IsPointerOverUIObject() == true && combatCycler.currentEntityController.summoned == false)
        {
            print("Pointer was over UI, and not an enemy, and not override mouse");
            return;
        }

        print("I AM CLICKING!!!");
        if (combatCycler.waitingForResponse == true)
        {
            print("1");
            // Move abilities compute the clicked tile first, for the phase-2 handler to use.
            if (combatCycler.moveAbility == true)
            {
                print("2");
                if (overrideMouse == false)
                {
                    clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Input.mousePosition);

                    if (Tracker.ST.keyMapperController.gpadSouth[1] == true || Tracker.ST.keyMapperController.gpadSouth[2] == true)
                    {
                        clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Tracker.ST.uiJoystickController.buttonHighlighter.transform.position);
                    }
                }

                clickPointX = (int)(System.Math.Round(clickPointFloat.x, System.MidpointRounding.AwayFromZero));
                clickPointY = (int)(System.Math.Round(clickPointFloat.y, System.MidpointRounding.AwayFromZero));

                clickPoint3D = new Vector3(clickPointX, clickPointY, -1);

                print(pos + " POS POINT");
                print(clickPoint3D + " CLICK POINT");

                print("The path is clear");
                print("Entering PHASE 2 for Move ability");
                if (combatCycler.activeAbilityName.EndsWith("_Phase2"))
                {
                    print("Tried to activate again, but Phase2 already called");
                }
                else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.summoned == false && combatCycler.activatingReleasePhase2 == false)
                {
                    combatCycler.mouseGoingUp = false;

                    if (combatCycler.releaseIE != null)
                        StopCoroutine(combatCycler.releaseIE);
                    combatCycler.releaseIE = combatCycler.SpellAbilityHoldPattern("SubForMouseButtonDown");
                    combatCycler.currentEntityController.StartCoroutine(combatCycler.releaseIE);
                }
                else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true || combatCycler.activatingReleasePhase2 == true)
                {
                    if (combatCycler.releaseIE != null)
                        StopCoroutine(combatCycler.releaseIE);
                    combatCycler.activatingReleasePhase2 = false;
                    combatCycler.combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2", entityStats);
                }
            }
            else if (combatCycler.selectTilePosition == true)
            {
                print("3");
                print("Preparing to lay down an effect");
                if (combatCycler.activeAbilityName.EndsWith("_Phase2"))
                {
                    print("Tried to activate again, but Phase2 already called");
                }
                else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.summoned == false && combatCycler.activatingReleasePhase2 == false)
                {
                    print("1a");
                    combatCycler.mouseGoingUp = false;

                    if (combatCycler.releaseIE != null)
                        StopCoroutine(combatCycler.releaseIE);
                    combatCycler.releaseIE = combatCycler.SpellAbilityHoldPattern("SubForMouseButtonDown");
                    combatCycler.currentEntityController.StartCoroutine(combatCycler.releaseIE);
                }
                else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true || combatCycler.activatingReleasePhase2 == true)
                {
                    print("2a");
                    if (combatCycler.releaseIE != null)
                        StopCoroutine(combatCycler.releaseIE);
                    combatCycler.activatingReleasePhase2 = false;
                    combatCycler.combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2", entityStats);
                }
            }
            else if (combatCycler.abilityInProgress == false && combatCycler.castingSpell == true)
            {
                print("4");
                if (combatCycler.currentEntityController.anim.GetBool("CastSpell") == false)
                {
                    print("Entering PHASE 2 for Attack ability");
                    if (combatCycler.activeAbilityName.EndsWith("_Phase2"))
                    {
                        print("Tried to activate again, but Phase2 already called");
                    }
                    else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.summoned == false && combatCycler.activatingReleasePhase2 == false)
                    {
                        print("2a");
                        combatCycler.mouseGoingUp = false;

                        if (combatCycler.releaseIE != null)
                            StopCoroutine(combatCycler.releaseIE);
                        combatCycler.releaseIE = combatCycler.SpellAbilityHoldPattern("SubForMouseButtonDown");
                        combatCycler.currentEntityController.StartCoroutine(combatCycler.releaseIE);
                    }
                    else if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.currentEntityController.summoned == true || combatCycler.activatingReleasePhase2 == true)
                    {
                        print("2b");
                        if (combatCycler.releaseIE != null)
                            StopCoroutine(combatCycler.releaseIE);
                        combatCycler.activatingReleasePhase2 = false;
                        combatCalculator.defenders.Add(this.gameObject);
                        combatCycler.combatAbilities.callAbilityFunction(combatCycler.activeAbilityName + "_Phase2", entityStats);
                    }
                }
            }
        }
        else if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.actionInProgress == false)
        {
            // Previews and moves only run for the acting combatant while it is not already
            // walking.
            if (combatCycler.currentEntity == this.gameObject && isMoving == false && combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false)
            {
                if (overrideMouse == false)
                {
                    clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Input.mousePosition);
                    if (Tracker.ST.keyMapperController.gpadSouth[1] == true || Tracker.ST.keyMapperController.gpadSouth[2] == true)
                    {
                        clickPointFloat = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, Tracker.ST.uiJoystickController.buttonHighlighter.transform.position);
                        print(clickPointFloat);
                    }
                }

                clickPointX = (int)(System.Math.Round(clickPointFloat.x, System.MidpointRounding.AwayFromZero));
                clickPointY = (int)(System.Math.Round(clickPointFloat.y, System.MidpointRounding.AwayFromZero));

                // A release, or any press on Android, on the tile already previewed sends
                // GoToLocation the 10000 sentinel so it reads the target from input.
                if (combatCycler.mouseGoingUp == true || Tracker.ST.database.onAndroid == true)
                {
                    if (testAttackPosition == new Vector2(clickPointX, clickPointY))
                    {
                        GoToLocation(false, 10000, 10000);
                        print("Attempted Movement");
                        combatCycler.combatAbilities.DisableOutliners(true);
                        combatCycler.combatAbilities.DropFinalMovementHighlighter(testAttackPosition);
                    }
                }

                // The tile is stored as the new preview; range values are copied from the weapon
                // before the attack options, movement highlighter and path highlight are drawn.
                testAttackPosition = new Vector2(clickPointX, clickPointY);
                combatCycler.tempMaxRange = combatCycler.currentEntityController.weaponController.weaponMaxRange;
                combatCycler.tempMinRange = combatCycler.currentEntityController.weaponController.weaponMinRange;
                combatCycler.combatAbilities.ShowAttackOptions(testAttackPosition, this, true);
                combatCycler.combatAbilities.DropMovementHighlighter(testAttackPosition);
                combatCycler.MakeHighlightPath(testAttackPosition);
                // In intro scenes, a hero with no moves left who points away from its own tile
                // arms skip-turn and counts as having arrived.
                if (testAttackPosition != new Vector2(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y))
                {
                    if (SceneController.sceneController.sceneName.EndsWith("intro") == true && combatCycler.currentEntityController.moveLimit == 0)
                    {
                        Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnHighlighted;
                        combatCycler.preparingToSkip = true;
                        Tracker.ST.gameVariables.arrivedAtDestination = true;
                    }
                    else
                    {
                        Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnNormal;
                        combatCycler.preparingToSkip = false;
                    }
                }
            }
            // Any press during a free turn clears the new-destination flag.
            newDestinationInitiated = false;
        }
    }

    /// <summary>
    /// Release handler for non-enemy turns: it clears the new-destination and committed-attack
    /// flags. A gamepad release only compares the combatant under the cursor with the one under the
    /// press.
    /// </summary>
    public void SubForMouseButtonUp()
    {
        print("Sub FOR MOUSE BUTTON UP");
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false)
        {
            newDestinationInitiated = false;
            iClicked = false;
            if (Tracker.ST.keyMapperController.gpadSouth[2] == true)
            {
                print("Butotn 0 UP");
                CombatController go = combatCycler.combatAbilities.GetEntityAtLocation(combatCycler.controllerPosXY);
                if (go && go == this.downTarget)
                {
                    print("Target Matched");
                }
            }
        }

    }

    /// <summary>
    /// Restores the idle look: it sets the constant idling bool for entities that always idle, puts
    /// the weapon in its resting pose from offset entry 0 and re-poses the shield. It is skipped
    /// while attacking.
    /// </summary>
    void ActivateConstantIdling()
    {
        if (isAttacking == true)
        {
            return;
        }
        print("Activating Constant Idling");
        if (entityStats.alwaysIdling == true)
        {
            anim.SetBool(gameVariables.constantlyIdling, true);
        }


        if (weaponController != null)
        {
            weaponCutter = weaponOffsetHolder[0].ToString().Split('_');
            // An empty sprite array leaves the weapon sprite untouched.
            if (weaponController.thisWeaponSprite.Length != 0)
            {
                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[0])];
            }
            if (weaponController.extensionPiece1 != null && weaponController.thisWeaponSprite.Length != 0)
                weaponController.extensionPiece1Renderer.sprite = weaponController.thisWeaponSprite[int.Parse(weaponCutter[1])];

            // Ranged weapons always idle on their own sprite index, replacing the pose from the
            // offset list.
            if (weaponIB.m_WeaponType.ToString() == "Ranged")
            {
                weaponController.mySpriteRenderer.sprite = weaponController.thisWeaponSprite[weaponIdleSpriteRanged];
            }

            weaponController.myShadowSpriteRenderer.sprite = weaponController.mySpriteRenderer.sprite;
        }

        if (myShield != null && shieldController != null)
        {
            if (shieldController.thisWeaponSprite.Length != 0)
            {
                SetShieldNames(0, shieldController.thisWeaponSprite[positionCut], shieldController.mySpriteRenderer.sprite);
                SetShieldLayers();
            }
        }
    }

    /// <summary>
    /// Hides every entity collider object the cycler holds and disarms skip-turn.
    /// </summary>
    void ResetColliders()
    {
        foreach (GameObject eCol in combatCycler.entityColliders)
        {
            eCol.SetActive(false);
        }

        
        combatCycler.preparingToSkip = false;
        Tracker.ST.uiController.skipTurnImage.sprite = Tracker.ST.uiController.skipTurnNormal;
    }

    /// <summary>
    /// Fades the water overlay toward its target alpha at 3 units per second, sinking it as it
    /// fades. It runs only while the arena shows water or before the entity has checked in, and it
    /// clears waterFading when done.
    /// </summary>
    public IEnumerator FadeWater()
    {
        if ((combatCycler && combatCycler.waterPresence.activeSelf == true) || checkedIn == false)
        {
            waterCoroutineActive = true;
            entityController.waterOverlay.sortingOrder = mySpriteRenderer.sortingOrder + 1;
            entityController.waterOverlay.sortingLayerName = mySpriteRenderer.sortingLayerName;
            while (entityController.fadeStart != entityController.fadeDestination)
            {
                if (entityController.waterOverlay != null)
                {
                    entityController.fadeStart = Mathf.MoveTowards(entityController.fadeStart, entityController.fadeDestination, 3f * Time.deltaTime);
                    entityController.waterAlpha.a = entityController.fadeStart;
                    entityController.waterOverlay.color = entityController.waterAlpha;
                    // The overlay sits 0.2 units lower for each unit of missing alpha: alpha 1
                    // gives 0, alpha 0.5 gives -0.1 and alpha 0 gives -0.2.
                    entityController.waterPos[1] = -(0.2f * (1 - entityController.fadeStart));
                    entityController.waterOverlay.gameObject.transform.localPosition = entityController.waterPos;
                }
                yield return new WaitForSeconds(0.01f * Time.deltaTime);
            }

            entityController.waterFading = false;
            waterCoroutineActive = false;
        }
    }

    /// <summary>
    /// Plays a random swing from the weapon, with big entities using the weapon's big swing list.
    /// </summary>
    public void PlayWeaponSound()
    {
        print("Attempting to play Weapon Sound");

        if (entityStats.isBig == false)
            GF.PlayRandomSound(entityController.myAudioSource, weaponController.mySwing, 1);
        else
            GF.PlayRandomSound(entityController.myAudioSource, weaponController.myBigSwing, 1);

        print("Played Weapon Sound");
    }

    /// <summary>
    /// Plays a random death cry, picking femaleDeathSound for hero bases whose texture index is 2,
    /// and staying silent once the round is over.
    /// </summary>
    public void PlayDeathSound()
    {
        if (combatCycler && combatCycler.roundOver)
        {
            return;
        }
        if (entityStats.heroBase != null && entityStats.heroBase.myTextureIndex == 2)
        {
            GF.PlayRandomSound(entityController.myAudioSource, femaleDeathSound, 1);
        }
        else
        {
            GF.PlayRandomSound(entityController.myAudioSource, deathSound, 1);
        }
    }

    public void PlaySpecialSound()
    {
        GF.PlayRandomSound(entityController.myAudioSource, specialSound, 1);
    }

    /// <summary>
    /// Plays a random taunt clip through the entity's audio source, scaled by the master volume.
    /// Before the round, with more than two enemies, a taunt plays on a coin flip, for the first of
    /// its prefab, or for the last enemy in the list, so large groups do not all taunt at once.
    /// </summary>
    public void PlayTauntSound()
    {
        entityController.audioClip = null;

        if (combatCycler != null && combatCycler.roundOverPreEmpt == true)
            return;

        // Entities without taunt clips stay silent, with the stored clip left null.
        if (tauntSound.Count > 0)
        {
            int r = Random.Range(0, tauntSound.Count);
            entityController.audioClip = tauntSound[r];
        }
        else
        {
            return;
        }

        entityController.audioVolume = 1f;
        if (combatCycler != null && combatCycler.roundBegun == false && combatCycler.enemiesList.Count > 2)
        {
            if ((combatCycler == null || combatCycler.enemiesList.Count > 1) && (Random.Range(0, 2) == 1 || combatCycler.playedTaunt.Contains(featController.myPrefabName) == false || combatCycler.allEnemiesList[combatCycler.allEnemiesList.Count - 1] == this.gameObject))
            {
                entityController.myAudioSource.PlayOneShot(entityController.audioClip, entityController.audioVolume * Tracker.ST.settingsController.masterSoundVolume);
                combatCycler.playedTaunt.Add(featController.myPrefabName);
            }
        }
        else
        {
            entityController.myAudioSource.PlayOneShot(entityController.audioClip, entityController.audioVolume * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// Maps a damage type name to a flesh-hit sound list at half volume. Each name is checked on
    /// its own, and names outside the list play nothing.
    /// </summary>
    public void PlayDamageSound(string soundType)
    {
        print("Sound Type: " + soundType);
        if (soundType == "slash")
        {
            GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.slashFleshHitSound, 0.5f);
        }
        if (soundType == "pierce")
        {
            if (weaponIB.m_WeaponType.ToString() == "Ranged")
            {
                // Pierce damage taken from a ranged weapon always plays the first pierce clip,
                // scaled by the master volume.
                entityController.myAudioSource.PlayOneShot(Tracker.ST.soundController.pierceFleshHitSound[0], (0.5f * Tracker.ST.settingsController.masterSoundVolume));
            }
            else
            {
                GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.pierceFleshHitSound, 0.5f);
            }
        }
        if (soundType == "blunt")
        {
            GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.bluntFleshHitSound, 0.5f);
        }
        if (soundType == "acid")
        {
            GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.acidHitSound, 0.5f);
        }
        if (soundType == "generic")
        {
            GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.genericFleshHitSound, 0.5f);
        }
        if (soundType == "generic_big")
        {
            GF.PlayRandomSound(entityController.myAudioSource, Tracker.ST.soundController.genericBigFleshHitSound, 0.5f);
        }
    }

    /// <summary>
    /// Chooses stance bools and pose lists from the weapon. One-handed use, and natural attack
    /// types, select the one-handed lists and bool. Two-handed use selects the two-handed list and
    /// bool. Ranged weapons select the ranged list with the two-handed bool. The two-handed and
    /// ranged stances leave shieldOffsetHolder as it was.
    /// </summary>
    public void DetermineStance()
    {
        ItemBase.WeaponType wT = weaponIB.m_WeaponType;
        string wTStr = wT.ToString();
        if (wTStr == "OneHanded" && weaponIB.usingTwoHanded == false || (entityStats.useTwoHandedAsOne == true && weaponIB.usingTwoHanded == false && wTStr != "Ranged"))
        {
            weaponOffsetHolder = weaponOffsetOneHanded;
            shieldOffsetHolder = shieldOffsetOneHanded;
            anim.SetBool(gameVariables.combatStance_OneHanded, true);

            print("ONE HANDED TRUE!!!!");
        }
        else if (wTStr == "TwoHanded" || (weaponIB.usingTwoHanded == true && wTStr != "Ranged"))
        {
            weaponOffsetHolder = weaponOffsetTwoHanded;
            anim.SetBool(gameVariables.combatStance_TwoHanded, true);
        }
        else if (wTStr == "Ranged")
        {
            weaponOffsetHolder = weaponOffsetRanged;
            anim.SetBool(gameVariables.combatStance_TwoHanded, true);
        }
        else if (wTStr == "HandToHand" || wTStr == "Teeth" || wTStr == "Slime" || wTStr == "Claws" || wTStr == "Suck")
        {
            weaponOffsetHolder = weaponOffsetOneHanded;
            shieldOffsetHolder = shieldOffsetOneHanded;
            anim.SetBool(gameVariables.combatStance_OneHanded, true);

            print("ONE HANDED TRUE!!!!");
        }

        print(this.name + " weapon Offset: " + wTStr);
    }

    /// <summary>
    /// Sorts the shield around the body: with myLayerOrder 100 and modifier 2, the shield sprite
    /// gets 94, its fake lighting 95, and its rim mask spans 95 to 96, so a larger modifier lifts
    /// the whole shield.
    /// </summary>
    public void SetShieldLayers()
    {
        if (shieldController == null)
            return;
        if (myShieldRimMaskRenderer != null)
        {
            if (positionCutter.Length > 1)
            {
                // The layer modifier comes from the second part of the last shield offset string;
                // a string without one gives 0.
                layerMod = int.Parse(positionCutter[1]);
            }
            else
            {
                layerMod = 0;
            }
            shieldController.mySpriteRenderer.sortingOrder = (int)myLayerOrder - 1 - 7 + layerMod;
            myShieldFakeLightingRenderer.sortingOrder = (int)myLayerOrder - 0 - 7 + layerMod;
            myShieldRimMaskRenderer.frontSortingOrder = (int)myLayerOrder + 1 - 7 + layerMod;
            myShieldRimMaskRenderer.backSortingOrder = (int)myLayerOrder - 0 - 7 + layerMod;
        }
    }

    /// <summary>
    /// Parses the shield offset at position1 into positionCut and positionCutter, which
    /// SetShieldLayers reads, and sets the shield and shadow sprites to the ones passed in. It does
    /// nothing without a shield or once the round is over.
    /// </summary>
    public void SetShieldNames(int position1, Sprite shieldSprite, Sprite shieldShadowSprite)
    {
        if (shieldController == null)
            return;

        if (combatCycler && combatCycler.roundOver == true)
        {
            return;
        }

        positionCutter = shieldOffsetHolder[position1].ToString().Split('-');
        positionCut = int.Parse(positionCutter[0]);
        shieldController.mySpriteRenderer.sprite = shieldSprite;
        shieldController.myShadowSpriteRenderer.sprite = shieldShadowSprite;
    }

    /// <summary>
    /// Handle to the running ShowMovePositions coroutine, kept so each new request can stop the
    /// previous one first.
    /// </summary>
    public IEnumerator showMovePositions;
    /// <summary>
    /// After the given delay, and only if this is still the acting controller, it rebuilds the
    /// reachable-tile highlights for a hero once per showAvailableMoves request, clearing the old
    /// highlights and the available move list first.
    /// </summary>
    public IEnumerator ShowMovePositions(float delay, int moveCountOffset)
    {
        print("FROM 1: " + name);
        yield return new WaitForSeconds(delay);

        if (this != combatCycler.currentEntityController)
        {
            yield break;
        }

        if (combatCycler.roundBegun == true && combatCycler.enemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.showAvailableMoves == true)
        {
            combatCycler.showAvailableMovesNum = 0;
            combatCycler.availableMoves.Clear();
            print("Emptying from 2");
            combatCycler.combatAbilities.EmptyHighlightHolder();
            combatCycler.AssessAvailablePositions(this, moveCountOffset);
            combatCycler.showAvailableMoves = false;
        }
    }

    /// <summary>
    /// Sets sorting orders for the body, lighting, rim mask, weapon, extension piece and buff
    /// icons. An argument of 9999 derives the order from height, so lower entities draw in front.
    /// Any other value is used as given.
    /// </summary>
    public void SetMainLayers(float overrideNum = 9999)
    {

        if (myFakeLightingRenderer == null)
        {
            return;
        }

        if (overrideNum == 9999)
        {
            // Height times -100, plus 60, plus the list index as a tie-breaker: at y 1.24 and
            // index 2 this gives -124 + 60 + 2 = -62.
            myLayerOrder = Mathf.RoundToInt(-gameObject.transform.position.y * 100) + 60 + combatCycler.allEntitiesList.IndexOf(this.gameObject);
        }
        else
        {
            myLayerOrder = overrideNum;
        }

        mySpriteRenderer.sortingOrder = (int)myLayerOrder;
        myFakeLightingRenderer.sortingOrder = (int)myLayerOrder;
        myRimMaskRenderer.sortingOrder = (int)myLayerOrder;
        myRimMaskRenderer.frontSortingOrder = (int)myLayerOrder + 2;
        myRimMaskRenderer.backSortingOrder = (int)myLayerOrder;

        if (myWeaponRimMaskRenderer != null)
        {
            // The weapon draws 25 orders above the body, plus the hand offset. At body -187 and
            // offset 0 that is -162, with the fake lighting at -161 and the rim mask from -161 to
            // -160. The body lighting order set above is left as it is.
            myWeaponSpriteRenderer.sortingOrder = (int)myLayerOrder + 25 + handOffset;
            myWeaponFakeLightingRenderer.sortingOrder = myWeaponSpriteRenderer.sortingOrder + 1;
            myWeaponRimMaskRenderer.frontSortingOrder = myWeaponFakeLightingRenderer.sortingOrder + 1;
            myWeaponRimMaskRenderer.backSortingOrder = myWeaponFakeLightingRenderer.sortingOrder;

            // The weapon mask adds handOffset again on top of the rim mask front and spans two
            // orders below it.
            myWeaponMaskRenderer.frontSortingOrder = (myWeaponRimMaskRenderer.frontSortingOrder) + handOffset;
            myWeaponMaskRenderer.backSortingOrder = (myWeaponMaskRenderer.frontSortingOrder) - 2;

            if (weaponController.extensionPiece1 != null)
            {
                // The extension piece sits 5 orders plus handOffset above the weapon, with its rim
                // mask placed relative to the body order.
                weaponController.extensionPiece1Renderer.sortingOrder = myWeaponSpriteRenderer.sortingOrder + 5 + handOffset;
                weaponController.extensionFakeRimLighting.rimMaskRenderer.frontSortingOrder = (int)myLayerOrder + 27 + 5 + handOffset;
                weaponController.extensionFakeRimLighting.rimMaskRenderer.backSortingOrder = (int)myLayerOrder + 26 + 4 + handOffset;
            }
        }

        // Buff icons draw one order above the body.
        for (int i = 0; i < buffs.Count; i++)
        {
            if (buffs[i] != null)
            {
                buffs[i].sortingOrder = mySpriteRenderer.sortingOrder + 1;
            }
        }
    }

    /// <summary>
    /// Picks one entry from the list uniformly, builds it through GenerateStringItems, places it
    /// under child 2 and names it after its prefab. Callers check that the list is not empty first,
    /// since an empty list has no entry to index.
    /// </summary>
    public GameObject ChooseRandomItem(List<string> itemSelection)
    {
        print("Generating Random Item for Combat for: " + this.name);
        GameObject newItem;
        int v = Random.Range(0, itemSelection.Count);
        string fullName = itemSelection[v];

        newItem = GenerateStringItems(fullName);

        newItem.transform.parent = transform.GetChild(2).transform;
        ItemBase itemPopulate = newItem.GetComponent<ItemHolder>().itemBase;
        newItem.name = itemPopulate.prefabName;
        print("Made: " + newItem.name);

        return newItem;
    }

    /// <summary>
    /// Marks the current tile as landed, so Update runs this once per tile, after asking the cycler
    /// whether the landing touches a ward.
    /// </summary>
    public void CheckStepLanding()
    {
        if (combatCycler.CheckForWardInteraction(entityController) == true)
        {
            print("**************************************************************************");
        }

        hitMovementStep = true;
    }

    /// <summary>
    /// Puts the shield in its resting pose from shield offset entry 0. It acts only before the
    /// round begins, and only with a shield that is not yet past round over.
    /// </summary>
    public void ResetShieldImage()
    {
        if (myShield == null || combatCycler.roundBegun == true)
        {
            return;
        }

        if (shieldController == null)
            return;

        if (combatCycler && combatCycler.roundOver == true)
        {
            return;
        }

        positionCutter = shieldOffsetHolder[0].ToString().Split('-');
        positionCut = int.Parse(positionCutter[0]);
        shieldController.mySpriteRenderer.sprite = shieldController.thisWeaponSprite[positionCut];
    }

    /// <summary>
    /// Shows the shield sprite at a direct index, for the idle and move poses, unless there is no
    /// shield or the round is over.
    /// </summary>
    public void SetShieldImage(int imageIndex)
    {
        if (shieldController == null)
            return;

        if (combatCycler && combatCycler.roundOver == true)
        {
            return;
        }

        if (myShield != null)
        {
            shieldController.mySpriteRenderer.sprite = shieldController.thisWeaponSprite[imageIndex];
        }
    }

    /// <summary>
    /// Builds an item from a slash-separated spec. Parts 0 and 1 form the path under Prefabs/Items.
    /// Part 2 is a material unless it is Default. Part 3 is a level for random items. Part 4 equal
    /// to * forces an enchantment. Part 5 is a tag. A spec of A/B/Default loads Prefabs/Items/A/B
    /// unchanged. It returns null when no prefab loads, and it needs at least two parts.
    /// </summary>
    public GameObject GenerateStringItems(string itemToMake)
    {
        GameObject baseItem = null;
        GameObject newItem = null;
        print("Preparing to String Item " + itemToMake);
        string[] cutter = itemToMake.Split('/');
        string itemPath = cutter[0] + "/" + cutter[1];

        GameObject tempItem = null;

        string itemTag = "";
        if (cutter.Length > 5)
        {
            itemTag = cutter[5];
        }

        // A second part of Random generates the item through GF.GenerateItem, with part 3 and part
        // 0 parsed as integers, instead of loading a prefab.
        if (cutter[1] == "Random")
        {
            tempItem = GF.GenerateItem(int.Parse(cutter[3]), int.Parse(cutter[0]), itemTag, new List<string>(), false);
        }
        print(itemPath);
        print("Prefabs/Items/" + itemPath);
        if (tempItem != null)
        {
            newItem = tempItem;
        }
        else
        {
            baseItem = Resources.Load("Prefabs/Items/" + itemPath) as GameObject;
            if (baseItem == null)
            {
                return null;
            }
            print(baseItem.name);
            newItem = Instantiate(baseItem, transform.position, Quaternion.identity);
            // A loaded prefab starts inactive and takes the second part as its name.
            newItem.SetActive(false);
            newItem.name = cutter[1];

        }
        newItem.transform.parent = transform;
        print("I made generic item " + itemToMake);

        ItemBase itemPopulate = newItem.GetComponent<ItemHolder>().itemBase;
        if (cutter.Length > 2 && cutter[2] != "Default")
        {
            itemPopulate.generateFromScratch = false;
            itemPopulate.SetMaterialType(cutter[2]);
        }
        // A forced enchantment applies the attribute modifier's bonuses at the scene level before
        // the value is calculated.
        if (cutter.Length > 4 && cutter[4] == "*")
        {
            itemPopulate.forcedEnchant = true;
            itemPopulate.generateFromScratch = false;
            GF.FindEnchantedAttributeModifier(itemPopulate).ApplyBonuses(itemPopulate, Tracker.ST.gameVariables.itemAttributes, SceneController.sceneController.sceneLevel);
        }
        itemPopulate.CalculateValue();

        return newItem;
    }

    /// <summary>
    /// Rolls one armour item. True armour goes into the entityStats field named _Item followed by
    /// its body placement, found through reflection, so a placement P fills _ItemP. Items with the
    /// placement Any take the first worn slot still holding blank_item; when no slot is blank the
    /// item is not stored.
    /// </summary>
    public void MakeRandomArmor()
    {
        myArmor = ChooseRandomItem(entityStats.armorSelection);
        ItemBase itemPopulate = myArmor.GetComponent<ItemHolder>().itemBase;
        if (itemPopulate.m_ItemType.ToString() == "Armor")
        {
            entityStats.GetType().GetField("_Item" + itemPopulate.m_BodyPlacement.ToString()).SetValue(entityStats, myArmor);
        }
        else if (itemPopulate.m_BodyPlacement.ToString() == "Any")
        {
            for (int i = 0; i < entityStats.myWornEquipmentIB.Count; i++)
            {
                if (entityStats.myWornEquipmentIB[i].prefabName == "blank_item")
                {
                    entityStats.myWornEquipment[i] = myArmor;
                    entityStats.myWornEquipmentIB[i] = itemPopulate;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Faces the attacker toward the defender, mirroring its body, shadow, outliners and weapon.
    /// When both share a column, it only realigns the outliners and weapon if the weapon's facing
    /// disagrees with the body's. The extra outliners come from this controller, which callers make
    /// the attacker.
    /// </summary>
    public void CheckFlipWWeapon(CombatController attackerController, GameObject defender)
    {

        print("Checking Flip on Attack for " + attackerController.name + "from " + attackerController.transform.position + " on: " + defender.name + " at: " + defender.transform.position);
        if (attackerController.transform.position.x < defender.transform.position.x)
        {
            attackerController.mySpriteRenderer.flipX = false;
            attackerController.myShadowSpriteRenderer.flipX = false;
            attackerController.entityController.outlinerSpriteRenderer.flipX = false;

            for (int i = 0; i < entityController.extraOutliners.Count; i++)
            {
                if (entityController.extraOutliners[i] != null)
                {
                    entityController.extraOutliners[i].flipX = false;
                }
            }
            FlipWeapon();
        }
        else if (attackerController.transform.position.x > defender.transform.position.x)
        {
            attackerController.mySpriteRenderer.flipX = true;
            attackerController.myShadowSpriteRenderer.flipX = true;
            attackerController.entityController.outlinerSpriteRenderer.flipX = true;
            for (int i = 0; i < entityController.extraOutliners.Count; i++)
            {
                if (entityController.extraOutliners[i] != null)
                {
                    entityController.extraOutliners[i].flipX = true;
                }
            }

            FlipWeapon();
        }
        else if ((attackerController.transform.position.x == defender.transform.position.x)  && (attackerController.mySpriteRenderer.flipX != combatCycler.currentEntityController.myWeaponSpriteRenderer.flipX))
        {
            for (int i = 0; i < entityController.extraOutliners.Count; i++)
            {
                if (entityController.extraOutliners[i] != null)
                {
                    entityController.extraOutliners[i].flipX = attackerController.mySpriteRenderer.flipX;
                }
            }

            FlipWeapon();

        }
    }

    /// <summary>
    /// Makes this combatant the cycler's target, then has the cycler work out the move, prepare it
    /// and send the attacker to an open tile. With no active ability, the attack is queued and the
    /// attacker put on auto, so it strikes once in range.
    /// </summary>
    public void MoveToAndAttackTarget()
    {
        print("Moving to Attack Target");
        combatCycler.currentTarget = this.gameObject;
        combatCycler.isTargetInRange = false;
        combatCycler.DetermineMoveNeed();

        combatCycler.PrepareToMoveToTarget();
        combatCycler.MoveToOpenTile();
        if (combatCycler.activeAbilityName == "")
        {
            print("No active ability, going auto");
            combatCycler.makeAttack = true;
            combatCycler.currentEntityController.onAuto = true;
        }
    }

    /// <summary>
    /// Static appearance: the entity is shown on its frame 127 in its combat stance, flushed with
    /// water if it stands in water, and played through its waking animation. After 0.8 seconds it
    /// is placed on combatStartPosition with a single-entry path, so Update's arrival logic hands
    /// control on, unless it is a summoned hero or told not to move.
    /// </summary>
    public IEnumerator InitiateStaticEntry()
    {
        print("STATIC!");
        TurnOffAllAnimations();
        entityController.CheckFlip(-1, transform.position.x);
        if (myWeaponSpriteRenderer != null)
        {
            myWeaponSpriteRenderer.flipX = mySpriteRenderer.flipX;
            myWeaponShadowSpriteRenderer.flipX = myShadowSpriteRenderer.flipX;
            if (weaponController.extensionPiece1Renderer != null)
                weaponController.extensionPiece1Renderer.flipX = myWeaponSpriteRenderer.flipX;
        }

        anim.SetBool(gameVariables.inCombatStance, true);

        if (weaponIB.m_WeaponType.ToString() == "OneHanded" && weaponIB.usingTwoHanded == true)
        {
            anim.SetInteger("WeaponTypeNumber", 3);
        }
        else
        {
            anim.SetInteger("WeaponTypeNumber", (int)weaponIB.m_WeaponType);
        }

        mySpriteRenderer.sprite = entityController.mySprites[127];
        myShadowSpriteRenderer.sprite = entityController.mySprites[127];

        entityController.CheckTileType(transform.position);

        if (entityController.inWater == true)
        {
            entityController.waterAlpha.a = 1f;
            entityController.waterOverlay.color = entityController.waterAlpha;
            entityController.waterPos[1] = 0f;
            entityController.waterOverlay.gameObject.transform.localPosition = entityController.waterPos;
        }

        InitialWaking();
        print("Checking " + this.name + " Tile Type on Awake: " + transform.position);

        yield return new WaitForSeconds(.8f);

        combatStartPosition[2] = -1;
        transform.position = combatStartPosition;
        pos = combatStartPosition;

        // A one-entry path at the current position matches Update's arrival test at once.
        movementList.Clear();
        movementList.Add(pos);
        if (heroSummoned == false && dontMoveOnInit == false)
        {
            isMoving = true;
        }
        anim.SetBool(gameVariables.waking, false);
        entityController.entityState.sleeping = false;

        if (entityController.enhanceLight != null)
            StartCoroutine(entityController.ToggleEnhanceLight(true, entityController.entityState.lightDelay));

        // The next animation sequence starts from offset entry 0.
        positionIteration = 0;

    }

    /// <summary>
    /// Shows or hides every buff icon this entity owns.
    /// </summary>
    public void ToggleMyIcons(bool toggleState)
    {
        for (int i = 0; i < buffs.Count; i++)
        {
            if (buffs[i] != null)
            {
                buffs[i].enabled = toggleState;
            }
        }
    }

    /// <summary>
    /// Shows or hides the effect objects attached to the entity's active stat changes.
    /// </summary>
    public void ToggleMyOutlines(bool toggleState)
    {
        for (int i = 0; i < entityStats.statChange.Count; i++)
        {
            if (entityStats.statChange[i].effect != null)
            {
                entityStats.statChange[i].effect.SetActive(toggleState);
            }
        }
    }

    /// <summary>
    /// Shows or hides every combat slider whose name matches this object's name.
    /// </summary>
    public void ToggleMyHealthBar(bool toggleState)
    {
        for (int i = 0; i < Tracker.ST.uiController.combatStatSliders.Count; i++)
        {
            if (Tracker.ST.uiController.combatStatSliders[i].name == this.name)
            {
                Tracker.ST.uiController.combatStatSliders[i].gameObject.SetActive(toggleState);
            }
        }
    }

    /// <summary>
    /// Matches the extra outliners' mirroring to the body sprite.
    /// </summary>
    public void FlipOutliners()
    {
        for (int i = 0; i < entityController.extraOutliners.Count; i++)
        {
            if (entityController.extraOutliners[i] != null)
            {
                entityController.extraOutliners[i].flipX = mySpriteRenderer.flipX;
            }
        }
    }

    /// <summary>
    /// Rolls or reapplies brute size. A fresh roll succeeds when Random.Range(0, 15) gives 14, one
    /// chance in fifteen, and never outside combat. A success picks x from 1 to maxBruteSize /
    /// 0.25, so a maxBruteSize of 0.75 allows x from 1 to 3, and x of 2 gives a brute of 1.5. An
    /// earlier brute above 1 is reapplied instead, keeping its size.
    /// </summary>
    public void DetermineBrute()
    {
        float oldBrute = 0;

        if (brute > 1)
        {
            oldBrute = brute;
        }

        brute = 1;
        if (entityStats.canBeBrute == false)
            return;

        int chance = Random.Range(0, 15);
        if (!SceneController.sceneController.inCombat)
            chance = 0;

        if (chance >= 14 || oldBrute > 1)
        {
            int maxBrute = Mathf.RoundToInt(entityStats.maxBruteSize / 0.25f);
            int x = Random.Range(1, maxBrute + 1);
            brute = 1 + (((float)x) * .25f);
            // When reapplying, x is recovered from the old size, so 1.5 gives x of 2.
            if (oldBrute > 0)
            {
                brute = oldBrute;
                maxBrute = Mathf.RoundToInt(entityStats.maxBruteSize / 0.25f);
                x = Mathf.RoundToInt((oldBrute - 1) / 0.25f);
            }

            // Strength gains one point per 0.25 of extra size, and hit points gain LVL times that
            // count, clamped between hitPointBase and 9999: at level 3 with a brute of 1.5, STR
            // rises by 2 and hit points by 6, or by hitPointBase if that is larger.
            entityStats.STR += Mathf.RoundToInt((brute - 1) / 0.25f);
            entityStats.hitPoints += Mathf.Clamp(Mathf.RoundToInt(entityStats.LVL * ((brute - 1)/0.25f)), entityStats.hitPointBase, 9999f);

            if (x == 1)
            {
                mySpriteRenderer.material.SetFloat(gameVariables.bruteH, HSV[0]);
                mySpriteRenderer.material.SetFloat(gameVariables.bruteS, HSV[1]);
                mySpriteRenderer.material.SetFloat(gameVariables.bruteV, HSV[2]);
            }
            else if (x == 2)
            {
                mySpriteRenderer.material.SetFloat(gameVariables.bruteH, HSV2[0]);
                mySpriteRenderer.material.SetFloat(gameVariables.bruteS, HSV2[1]);
                mySpriteRenderer.material.SetFloat(gameVariables.bruteV, HSV2[2]);
            }

            // Each size step raises every ability and spell by one level, and raises a spell's cap
            // whenever the spell sits at its cap.
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < entityStats.skillsHolder.myAbilities.Count; j++)
                {
                    entityStats.skillsHolder.myAbilities[j].skill_Lvl += 1;
                }
                for (int k = 0; k < entityStats.skillsHolder.mySpells.Count; k++)
                {
                    if(entityStats.skillsHolder.mySpells[k].cappedLevel == entityStats.skillsHolder.mySpells[k].skill_Lvl)
                    {
                        entityStats.skillsHolder.mySpells[k].cappedLevel += 1;
                    }
                    entityStats.skillsHolder.mySpells[k].skill_Lvl += 1;
                }
            }

            // Brutes resist knockback and count as big, which also selects the big swing sounds.
            entityStats.resistKnockback = true;
            entityStats.isBig = true;
            bruteSet = true;
        }
    }

    /// <summary>
    /// Sends the entity fleeing toward the combat exit closest to the caster, using its full
    /// movement rate. Nothing happens once the round is ending, when the entity has no hit points,
    /// or while any stat change stuns, freezes, roots or constricts it.
    /// </summary>
    public void Afraid(GameObject afraidCaster)
    {
        print("RUNNING AFRAID for: " + entityStats.name);
        if (combatCycler.roundOverPreEmpt == true)
        {
            return;
        }
        if (entityStats != null && entityStats.hitPoints <= 0)
        {
            return;
        }
        for (int i = 0; i < entityStats.statChange.Count; i++)
        {
            if (entityStats.statChange[i].SB.stunned > 0 || entityStats.statChange[i].SB.frozen > 0 || entityStats.statChange[i].SB.rooted > 0 || entityStats.statChange[i].SB.effectName.Contains("stunned") == true || entityStats.statChange[i].SB.effectName.Contains("rooted") == true || entityStats.statChange[i].SB.effectName.Contains("constricted") == true)
            {
                print("CANNOT RUN. I AM STUNNED OR FROZEN OR ROOTED!");
                return;
            }
        }
        combatCycler.needToMove = true;
        this.runningAfraid = true;
        moveLimit = (int)entityStats.movementRate;

        Vector3 fleeLocation = combatCycler.combatAbilities.FindClosestCombatExit(afraidCaster.transform.position);
        print("RUN AWAY!!!!!!!!!!!!!!!!!!!!!!!!!!! to Tile: " + fleeLocation);
        GoToLocation(false, fleeLocation.x, fleeLocation.y);
    }

    /// <summary>
    /// Ends a flight at once: the entity is snapped to the final path tile when one exists, walking
    /// and afraid state are cleared, the stance is restored, and the cycler is told the action is
    /// over.
    /// </summary>
    public void EndAfraid()
    {
        if (movementList.Count > 0)
            transform.position = new Vector3(movementList[0].x, movementList[0].y, -1);
        pos = transform.position;
        walkCounter = -1;
        runningAfraid = false;
        anim.SetFloat(gameVariables.combatMoveX, 0);
        ToggleStanceOn();
        isMoving = false;
        combatCycler.actionInProgress = false;
        movementList.Clear();
    }

    /// <summary>
    /// While in combat and alive, hovering enlarges this entity's health slider to 0.3 height and
    /// shows its child 3, provided HP display is on and no menu is open.
    /// </summary>
    public void OnMouseOver()
    {
        if (!SceneController.sceneController.inCombat || isDead == true)
            return;

        if (mySlider && mySlider.gameObject.activeSelf && Tracker.ST.settingsController.displayHPOnBar && !Tracker.ST.uiController.aFloatingMenuIsOpen && !Tracker.ST.uiController.aMenuIsOpen)
        {
            Tracker.ST.uiController.combatCycler.UpdateMonsterSlider(entityStats);
            mySlider.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.3f, 1);
            mySlider.transform.GetChild(3).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Leaving the entity restores the slider to 0.15 height and hides child 3 again.
    /// </summary>
    public void OnMouseExit()
    {
        if (!SceneController.sceneController.inCombat || isDead == true)
            return;
        if (mySlider && mySlider.gameObject.activeSelf && Tracker.ST.settingsController.displayHPOnBar && mySlider.transform.GetChild(3).gameObject.activeSelf)
        {
            mySlider.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.15f, 1);
            mySlider.transform.GetChild(3).gameObject.SetActive(false);
        }
    }
}
