/*
 * Sets up a combat scene once, when Unity calls Awake on this partial MonoBehaviour, before any
 * turn logic runs. It returns early for pass-through scenes, for a missing tooltip button and for
 * scenes named "menu…". Otherwise it takes shared services from Tracker.ST and SceneController and
 * switches the UI, music, lighting and click handling into combat mode. It then builds party, ally
 * and enemy assets, orders initiative, and caches spawn and flee positions that later turn code
 * reads from the public lists declared here. Most fields are public scene references or per-combat
 * state that the other parts of this partial class share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public partial class CombatCycler : MonoBehaviour
{
#pragma warning disable 0219, 0414
	public List<GameObject> borders = new List<GameObject>();
	public Database database;
	public CombatCalculator combatCalculator;
	public CombatAbilities combatAbilities;
	public MusicController musicController;
	public Transform activateTriggers;
	public GameObject thePlayer;
	public GameObject combatLightObject;
	public GameObject combatTorchImage;
	public GameObject combatTorchDup;
    public GameObject combatTorch2;
	public GameObject campFire;
	public GameObject mainLightWard;
    public GameObject dummyLightObj;

    public bool torchIsBeingHeld;
    public bool torchStatusStStart;
    public bool testing;
    public Light combatLight;
    public Light actionLight;
	public Camera theCamera;
	public GameObject cameraFocus;
	public GameObject currentEntity;
	public CombatController currentEntityController;
	public EntityController currentEC;
	public EntityStats currentEntityStats;
	public GameObject partyManager;
	public PartyController partyController;
    public GameObject gameManager;
    public BuffController buffController;
	public GameObject combatStashObj;
	public GameObject combatItems;
	public ToggleLight toggleLight;
	public GenerateMonsterRoster generateMonsterRoster;
	public Leveler leveler;
	public MessageQueuer messageQueuer;
	public GameObject quickSlots;
	public QuickSlotButton quickSlotButton;
	public GameObject arenaBarrier;
	public GameObject combatGrid;
	public UIController uiController;

	public float experienceAccumulation;
	public int itemsAccumulated;

	public Vector3 entityStartPosition;

	[Header("TIMED RELEASE")]
	public FadeToNothing areaOfEffectHighlighter;
	public FadeToNothing areaOfEffectHighlighter1;	
	public FadeToNothing areaOfEffectHighlighter2;
	public IEnumerator releaseIE;
	public bool waitingToReleasePhase2;
	public bool activatingReleasePhase2;
	
	[Header("HIGHLIGHTERS")]
	public GameObject animated_movement_highlighter;
	public GameObject final_animated_movement_highlighter;
	public GameObject prefab;
	public GameObject turnCycleHighlighter;
	public GameObject pathHighlighter;

	public List<CombatController> lastAttackedByHero;

	public List<GameObject> allEntitiesList;
    public List<CombatController> allCombatController;
    public List<EntityStats> allEntityStats;
	public List<GameObject> allEnemiesList;
	public List<CombatController> allEnemiesCC;
	public List<CombatController> statSliderCC;

	public List<GameObject> allLivingEntitiesList;

	public List<GameObject> enemiesList;
	public List<CombatController> enemiesCControllers;

	public List<GameObject> deadEnemiesList;
	public List<GameObject> deadHeroesList;
	public List<GameObject> incapacitatedHeroesList;
	public List<GameObject> fledHeroesList;

	public List<GameObject> heroesList;
	public List<GameObject> alliesList;
	public List<GameObject> failedTargets;
	public List<GameObject> heoroesStartedDead;


	public List<GameObject> tempHeroesList;

	public List<ObjectTimer> objectTimers;

	public List<GameObject> ventCracks;

	public GameObject swappedCharacter;
	public GameObject originalSwap;
	public int swappedIndex;

	public List<string> usedAbilities;
	public List<string> endAlerts;

	public int heroesAtStart;

	public List<Light> listOfLights;
	public List<GameObject> delayTurnList;

    public string currentActionName;

	public int previousCycleNum;
    public int entityCycleNum;

    public bool usingPortrait;
    public bool summoningHero;
    public int bruteStage;
    public bool quickPressDelay;
    public bool selectionActive;
    public bool turnCycleStarted;
    public bool alwaysUseWater;
    public bool noNewMonsters;
    public bool bypassForEntityClick;
    public bool abilityInProgress;
    public bool attackAbility;
    public bool attackAbilityResponse;
    public bool moveAbility;
    public bool castingSpell;
    public bool waitingForResponse;
    public bool targetAllied;
    public bool selectTilePosition;
    public bool performAbCheckInCalc;
    public bool tookTurnEndingAction;
    public bool failedToCompleteAnAction;
	public bool showAvailableMoves;
    public bool skippedAutoPhase1;
    public bool doINeedLineOfSight;
	public bool resistKnockbackTemp;

	public int showAvailableMovesNum;
	public List<Vector2> availableMoves;

    public float deferredMagicLossMove;
    public float deferredMagicLossAttack;
    public float deferredMagicLossTurnEnd;

    public float turnCycleWait;
    public int attemptNum;

    public List<Vector3> takenSpaces;
    public List<Vector3> moveTestPositions;
    public List<Vector3> fleePositions;

	public Vector3 placementLocation;
    public float placementLocationX;
    public float placementLocationY;
    public Tilemap allSpotsTile;
    public Tilemap allySpots;
    public Tilemap fleeTiles;
    public Tilemap frontLineSpotsTile;
    public Tilemap midLineSpotsTile;
    public Tilemap rearLineSpotsTile;
    public Tilemap ambushedLineSpotsTile;
    public Tilemap noStaticSpawns;
    public GameObject tempBlockers;

    public List<Vector2> allSpots;
    public List<Vector3> frontLineSpots;
    public List<Vector3> midLineSpots;
    public List<Vector3> rearLineSpots;

    public List<Vector2> availableSpots;

    [Header("AVOIDANCE")]
    int placementMask;
    /// <summary>
    /// Awake gives blockMask the same four layers as placementMask, while minorBlockMask gets only
    /// Obstructions and Ceiling.
    /// </summary>
    int blockMask;
    int minorBlockMask;
    Vector3 placementPoint;
    int numberIterator;
	public GameObject cascader;

    public int chooseAction;        
    public List<GameObject> entityColliders;


    [Header("TARGET LISTS")]
    public List<GameObject> potentialTargets;
	public List<GameObject> highlightedOpponents;
	public GameObject currentTarget;
	public string whoToTarget;
    public List<GameObject> targetList;
	public List<Vector3> surroundingTiles;
	public List<Vector3> surroundingTilesBig;
	public List<Vector3> bigSurroundingNormalTiles;
	public List<Vector3> surroundingTilesTwoLayers;
	public List<Vector3> surroundingTilesThreeLayers;
	public List<Vector3> allSpawnPositions;
	public List<Vector3> potentialTiles;


    //Bools
    public bool roundBegun;
	public bool roundOverPreEmpt;
	public bool roundOver;   
	public bool makeAttack;
	public bool castSpell;  
	public bool needToMove;
    public bool needToUseMoveAbility;
    public bool needToUseAttackAbility;
    public bool needToUseStationaryAbility;
    public bool isTargetInRange;
	public bool doIHaveLineOfSight;
	public bool victoryTaunt;
	public bool attemptedAnAction;
	public bool foundValidTarget;
	public bool cannotReachTarget;
	public bool determineNewAction;
	public bool preparingToSkip;
	public bool tryAttackingAnotherTarget;
	public bool outOfMagicPoints;
	public bool turnInProcessOfEnding;
	public bool turnInProgress;
	public bool turnAffectingActionInProgress;
	public bool endConditionsMet;
	public bool forceEnd;
	public bool beforeAfriadOver;
	public bool lateCycle;
	public bool assessingTurnEnd;
	public bool moved;

	public string actionToTake;
	public string abilityActionName;


	
    public bool initializing;
    /// <summary>
    /// Holds the party's shared MonsterLore value as read in Awake, before any combat changes.
    /// </summary>
    public float loreAtStart;

	public float lastDistanceChecked;

    public List<string> loreBoostName;
    public List<float> loreBoostValue;

	public GameObject inProgressAlert;

	public GameObject highlighterHolder;
	public GameObject secondaryHighlighterHolder;

	public bool monstersAmbushed;


    [Header("TILE RANDOMIZATION")]
    public GameObject TileHolder;
	public Transform propHolder;
	public int propHolderMin;
	public int propHolderMax;
	public Transform propBlockersHolder;
	public int propBlockersHolderMin;
	public int propBlockersHolderMax;
	public Tilemap entireSpawnField;
	public List<Vector3> availableSpawnTiles;
	public GameObject testRunner;
	public FindPathing testPather;
	public List<Vector2> preservedTilesTemp;
	public List<Vector3> preservedTiles;
	public GameObject waterPresence;
	public GameObject waterSwap;
	public string strToCut2;
	public string[] strCut2;

	public float maxRange;
	public float tempMaxRange;
	public float minRange;	
	public float tempMinRange;

	public Vector3 releasedPos;
	public bool releasedWithController;
	public bool handlingInventory;
	public bool cancelledClick;
	public bool mouseGoingUp;

	/// <summary>
	/// Awake fills this with the TurnEndAssesser iterator. A C# iterator body does not run until
	/// something calls MoveNext or starts it as a coroutine.
	/// </summary>
	public IEnumerator turnEndAssesser;
	public IEnumerator combatCycler;

	[Header("TUTORIALS")]
	public Sprite infoButtonT;
	public Sprite infoButtonNormal;

	[Header("Tiredness")]
    public float totalHealth;
    public float startingHealth;
    public float endingHealth;
    public float totalMana;
    public float startingMana;
    public float endingMana;

    public int livingCharsAtStart;
    public int livingCharsAtEnd;
    public int lvlDifference;

    public float lvlDiffMod;

#pragma warning restore 0219, 0414
	void Awake ()
	{
		print("Combat");

		// All three early returns come before any state is touched, so a skipped scene keeps every
		// field at its Inspector or default value.
		if (Tracker.ST.gameVariables.passThroughScene) {
			return;
		}

		if (Tracker.ST.uiController.tooltipButton == null) {
			return;
		}

		if (SceneController.sceneController.sceneName.StartsWith("menu")) {
			return;
		}

		partyController = Tracker.ST.partyController;
		// partyMembers and allCharacterCC are read with the same index, so allCharacterCC must
		// have at least as many entries as partyMembers. Resetting scale to one and position to
		// zero after reparenting puts each buff holder at its member's origin, whatever its old
		// parent's transform was.
		for (int i = 0; i < partyController.partyMembers.Count; i++) {
			partyController.allCharacterCC [i].buffHolder.transform.SetParent (partyController.partyMembers [i].transform);
			partyController.allCharacterCC [i].buffHolder.transform.localScale = Vector3.one;
			partyController.allCharacterCC [i].buffHolder.transform.localPosition = Vector3.zero;

			partyController.allCharacterCC [i].buffLocationHolder.SetParent (partyController.partyMembers [i].transform);
			partyController.allCharacterCC [i].buffLocationHolder.localScale = Vector3.one;
			partyController.allCharacterCC [i].buffLocationHolder.localPosition = Vector3.zero;
		}

		print("Combat not passthrough");
		uiController = Tracker.ST.uiController;

		Tracker.ST.database.skipButton.gameObject.SetActive(false);
		Tracker.ST.settingsCover.gameObject.SetActive (false);
		uiController.gridObject = combatGrid;

		// Night or underground leaves the grid untinted white. Daylight tints it blue.
		if (Tracker.ST.dayNightController.nightTime || Tracker.ST.dayNightController.underGround) {
			combatGrid.GetComponent<Tilemap> ().color = new Color (1f, 1f, 1f, 1f);
		} else {
			combatGrid.GetComponent<Tilemap> ().color = new Color (0.275f, 0.45f, 1f, 1f);
		}

		// Keeps the torch state from combat start so it can be compared with later state.
		torchStatusStStart = Tracker.ST.toggleLight.torchStatus;
		print("1");
		
		print("2");
		pathHighlighter = Resources.Load("Prefabs/Highlighters/movement_highlighter") as GameObject;

		if (SceneController.sceneController.underGround != true) {
			// The alpha grows with the sun's distance from 0.75 and is clamped. For example,
			// sunRotation 0.25 gives |0.5|/2 = 0.25, clamped to 0.18. sunRotation 0.7 gives 0.025,
			// raised to 0.1.
			pathHighlighter.GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, Mathf.Clamp (Mathf.Abs (0.75f - Tracker.ST.dayNightController.sunRotation) / 2f, .1f, .18f));
		} else {
			pathHighlighter.GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, .1f);
		}
		print("3");
		uiController.tooltipButton.gameObject.SetActive (false);
		uiController.combatTooltipButton.gameObject.SetActive (true);

		Tracker.ST.gameVariables.monstersKilled.Clear ();

		Tracker.ST.testPather.timeOutLimit = 40;
		// Awake turns both click flags on and never clears them.
		SceneController.sceneController.disableAllClicking = true;
		SceneController.sceneController.clickingDeactivated = true;

		musicController.dayMusicClip = Tracker.ST.soundController.selectedCombatMusic;
		// Setting both the clip and the playback time lets the combat track start from the time
		// stored in soundController, not from zero.
		musicController.source1.clip = Tracker.ST.soundController.selectedCombatMusic;
		musicController.source1.time = Tracker.ST.soundController.selectedCombatTime;

		Tracker.ST.shadowingLight.cullingMask = Tracker.ST.toggleLight.shadowingLightMask;

		SceneController.sceneController.inCombat = true;

		Tracker.ST.combatTorch = combatTorchImage;

		database = Tracker.ST.database;
		// Layer masks are bit fields built from layer names, so a misspelled or missing layer name
		// contributes no bit.
		placementMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "TransparentFX");
		blockMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "TransparentFX");
		minorBlockMask = LayerMask.GetMask("Obstructions", "Ceiling");

		print("4");
		Cursor.visible = false;

		Vector3 somePos = new Vector3 (100f, 100f, -1f);
		prefab = Resources.Load("Prefabs/Highlighters/turn_cycle_highlighter") as GameObject;
		// The highlighter is created at (100, 100, -1) and then disabled further down. Copying the
		// prefab's name removes the "(Clone)" suffix that Unity adds to instantiated objects.
		turnCycleHighlighter = Instantiate(prefab, somePos, Quaternion.identity);
		turnCycleHighlighter.name = prefab.gameObject.name;

		// Positions are recorded only while the list is empty, so later runs keep the first
		// recorded values. Each TileHolder child must have at least one child of its own, or
		// GetChild(0) throws.
		if (tileMapPositions.Count == 0) {
			for (int i = 0; i < TileHolder.transform.childCount; i++) {
				print (" TileHolder.transform.childCount: " + TileHolder.transform.GetChild (i).name);
				print (" TileHolder.transform.childCount child: " + TileHolder.transform.GetChild (i).transform.GetChild (0).name);
				tileMapPositions.Add (TileHolder.transform.GetChild (i).transform.GetChild (0).localPosition);

			}
		}
		// Runs after tileMapPositions is filled.
		PanTileStrips ();

		print("5");

		turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;
		turnCycleHighlighter.SetActive(false);

		gameManager = Tracker.ST.gameManager;
        buffController = Tracker.ST.buffController;
        toggleLight = Tracker.ST.toggleLight;
		print("6");
		leveler = Tracker.ST.leveler;
		messageQueuer = Tracker.ST.messageQueuer;
		messageQueuer.messageQueue.Clear();
		quickSlotButton = Tracker.ST.quickSlotButton;
		generateMonsterRoster = Tracker.ST.generateMonsterRoster;

		// Only a non-empty override replaces the database scene name. Both null and "" keep the
		// current one.
		if (generateMonsterRoster.overrideLevel != null) {
			if (generateMonsterRoster.overrideLevel != "") {
				database._sceneName = generateMonsterRoster.overrideLevel;
			}
		}


		print("7");
		partyManager = Tracker.ST.partyManager;
		partyController.spreading = false;// so the party doesnt increase the combat below 1

		loreAtStart = partyController.GetSharedSkill (null, "MonsterLore", false, false);

		// Every level-up tab is hidden at the start of combat.
		for (int i = 0; i < uiController.levelUpTabs.Count; i++) {
			uiController.levelUpTabs [i].gameObject.SetActive (false);
		}
		print("8");
		uiController.aFloatingMenuIsOpen = false;
		uiController.loadingScreen.SetActive (true);


		// The first quick-slot lineup becomes this combat's quick-slot bar. Its children are
		// collected into combatQuickButtons at the end of Awake.
		quickSlots = uiController.quickSlotLineUp[0];

		// This runs before the bar is deactivated, so the setup happens while the object is still
		// active.
		quickSlotButton.Awake (); //actually sets the quickslots stuff up
		quickSlots.SetActive (false);

		uiController.quickSlotStatus = false;

		print("9");
		// The saved combat grid preference decides whether the grid shows.
		combatGrid.SetActive (database._myVariables.combatGridStatus);
		uiController.combatCycler = this;
		uiController.joyStickButton.SetActive (false);

		// The placement tilemaps are hidden from view. The tilemap references themselves stay
		// assigned.
		allSpotsTile.gameObject.SetActive(false);
		frontLineSpotsTile.gameObject.SetActive(false);
		midLineSpotsTile.gameObject.SetActive(false);
		rearLineSpotsTile.gameObject.SetActive(false);
		ambushedLineSpotsTile.gameObject.SetActive(false);

		 print("10");

		DisablePlayer ();//stop Player Controller

		print("11");
		// The water object is always turned on first and then adjusted. Player-in-water or
		// alwaysUseWater hides waterSwap. Otherwise the water is moved up to y = 30.
		waterPresence.SetActive (true);
		if (Tracker.ST.playerController.myEntityController.inWater == true || alwaysUseWater == true) {
			if (waterSwap) {
				waterSwap.SetActive (false);
			}

		} else {
			waterPresence.transform.position = new Vector3 (0f, 30f, 0f);
		} 
		// These roster checks run after the general water choice and override it. If both monsters
		// are present, the later check moves the water back to the origin, but it stays inactive
		// from the first check.
		if (generateMonsterRoster.monsterRoster.Contains ("embergit_1-1") == true) {
			waterPresence.SetActive (false);
			waterPresence.transform.position = new Vector3 (0f, 30f, 0f);
			if (waterSwap) {
				waterSwap.SetActive (true);
			}

		}
		if (generateMonsterRoster.monsterRoster.Contains ("cave_feeder_1-1") == true) {
			waterPresence.transform.position = new Vector3 (0f, 0f, 0f);
			if (waterSwap) {
				waterSwap.SetActive (true);
			}
		}
		// Any ally in the roster clears the ambush flag. Because this runs before the ambush check
		// below, allies also prevent FindCampPlacement.
		if (generateMonsterRoster.allyRoster.Count > 0) {
			print ("cannot be ambushed");
			Tracker.ST.gameVariables.ambushed = false;
		}

        print("12");
        // Runs before any party, ally or enemy asset is generated.
        DetermineLightType();

        if (Tracker.ST.gameVariables.ambushed)
        {
            FindCampPlacement();
        }

        print("13");
        GeneratePartyAssets();
		uiController.UpdateIconColors ();
		print ("14");
		GenerateAlliedAssets ();
		print ("15");
		// campPlacement is cleared after party and ally assets are generated but before enemies,
		// so only enemy generation sees it empty.
		Tracker.ST.partyController.campPlacement.Clear ();
		GenerateEnemiesAssets();

		print("16");
		// Initiative is decided only after all three asset groups exist. The loop below reads
		// allCombatController after these calls, so it sees whatever they added.
		DetermineInitiativeOrder ();
		print ("17");
		//Checks 
		for (int i = 0; i < allCombatController.Count; i++) {
			// Each controller's start position is stored for later reads. Its audio source gets a
			// sound blend of 0, and its "preCombatStart" traits run once per combatant.
			allSpawnPositions.Add (allCombatController [i].combatStartPosition);
			partyController.SetSoundBlend (allCombatController [i].entityController.myAudioSource, 0);
			allCombatController [i].featController.RunTraits ("preCombatStart", "SendMessage");
		}
		print ("18");
		turnEndAssesser = TurnEndAssesser ();
		print ("19");
		// allPositionsWithin walks every cell in the tilemap's bounding box, so HasTile filters
		// out empty cells. Each found cell is shifted by +1 on x and y and placed at z = -1. For
		// example, cell (3, -2) becomes (4, -1, -1).
		foreach (Vector3Int position in fleeTiles.cellBounds.allPositionsWithin)
		{
			if (fleeTiles.HasTile (position)) {
				fleePositions.Add (new Vector3 (position.x + 1, position.y + 1, -1f));
			}
		}

		// Cleared after generation, so any spaces the generation calls added are discarded before
		// turns begin.
		takenSpaces.Clear ();

		// The list is rebuilt from the current quick-slot bar's children in sibling order.
		Tracker.ST.uiController.combatQuickButtons.Clear ();
		for (int i = 0; i < quickSlots.transform.childCount; i++) {
			Tracker.ST.uiController.combatQuickButtons.Add (quickSlots.transform.GetChild (i).gameObject);
		}
		print ("20");
	}
}
