using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Per-scene registry. Each scene has one; its Awake makes it SceneController.sceneController, so a
/// newly loaded scene takes over from the last. It holds the scene's saved record (thisScene), its
/// services, the lists that scene objects register themselves in, and the scene-wide actions
/// (fog, plant growth, shop restock, stones, curse view, humidity, title).
/// </summary>
public class SceneController : MonoBehaviour
{
    public static SceneController sceneController;

    #region SERVICES
    [Header("SERVICES")]
    public SceneBase thisScene;
    public ContainerDataHandler containerDataHandler;
    public MusicController musicController;
    public CombatCycler combatCycler;
    public CombatCalculator combatCalculator;
    public BrewController brewController;
    public LoadNewArea loadNewArea;
    public SpawnEntites spawnEntities;
    public RespecController respecController;
    public PlayerController playerController;
    public UIController uiController;
    #endregion

    #region STATES
    [Header("STATES")]
    public bool inCombat;
    public bool disableAllClicking;
    public bool clickingDeactivated;
    public bool disableUIClicking;
    public bool disableCharClicking;
    public bool dialogueOpen;
    public bool inMenu;
    public bool inTutorial;
    public bool inUITutorial;
    public bool cutsceneWithCombat;
    public bool withinFirstFrames = true;
    public bool withinFirstHalfSecond = true;
    public bool withinFirstSecond = true;
    public bool playerIsReady;
    public bool finishedLoading;
    public bool generatingItems;
    public bool searching;
    public bool haltTime;
    public bool canRain;
    public bool rainSoundOnly;
    public bool runningDialogueChain;
    public bool underGround;
    public bool hasUnderlayment;
    public bool disableMonsterHits;
    #endregion

    #region SCENE DATA
    [Header("SCENE DATA")]
    public string sceneName;
    public string sceneTitle;
    public string sceneAbbrev;
    public string combatName;
    public string innText;
    public int sceneLevel = 1;
    public float minimumMonsterLVL;
    public int playerLevelTotal;
    public int innCost;
    public SkillBase innSkill;
    public int rainChance;
    public int senseLimit;
    public int layerIterator;
    public float campingTimeSpeed = 1;
    /// <summary>
    /// Used directly as the fog alpha, so it lies in 0..1.
    /// </summary>
    public float humidtyLevel;
    public float lightMult = 1;
    public float cameraExpansion = 1;
    public Color torchColor;
    public Color noTorchColor;
    public Vector3 lanternPosition;
    public Vector3 waitMidPoint;

    public enum LocationState { Outdoor, Indoor, Underground, OverWorld };
    public LocationState m_locationState;

    public IEnumerator humidityIE;
    #endregion

    #region LISTS
    [Header("ENTITIES")]
    public List<EntityController> allEntities = new List<EntityController>();
    public List<EntityController> allTownsfolk = new List<EntityController>();
    public List<EntityController> nearbyEntityController = new List<EntityController>();
    public List<GameObject> nearbyEntities = new List<GameObject>();

    [Header("NEARBY OBJECTS")]
    public List<GameObject> nearbyTriggers = new List<GameObject>();
    public List<GameObject> nearbyStashes = new List<GameObject>();
    public List<GameObject> nearbyToggles = new List<GameObject>();
    public List<GameObject> nearbyDoors = new List<GameObject>();
    public List<GameObject> nearbySecrets = new List<GameObject>();
    public List<GameObject> nearbyArcaneMarks = new List<GameObject>();
    public List<TriggerController> nearbyTriggerController = new List<TriggerController>();
    public List<TriggerController> universalTriggerControllers = new List<TriggerController>();
    public List<TriggerController> builtUpTriggers = new List<TriggerController>();
    public List<StashController> nearbyStashController = new List<StashController>();
    public List<StashController> allStashControllers = new List<StashController>();
    public List<SecretController> nearbySecretController = new List<SecretController>();
    public List<ToggleController> nearbyToggleController = new List<ToggleController>();
    public List<DoorController> nearbyDoorsController = new List<DoorController>();
    public List<PlaqueController> nearbyPlaqueController = new List<PlaqueController>();
    public List<FleeController> nearbyFleeController = new List<FleeController>();
    public List<TriggerUseController> nearbyTriggerUseController = new List<TriggerUseController>();
    public List<ArcaneController> nearbyArcaneMarksController = new List<ArcaneController>();
    public List<ArcaneController> allArcaneMarksControllers = new List<ArcaneController>();

    [Header("SCENE STATIONS")]
    public List<KioskController> allKiosks = new List<KioskController>();
    public List<ShopController> activeShops = new List<ShopController>();
    public List<MoonCycleController> otherRunes = new List<MoonCycleController>();
    public List<FadeToNothing> runeSymbols = new List<FadeToNothing>();
    public List<TutorialController> tutorialControllers = new List<TutorialController>();
    public List<PlayableDirector> timelines = new List<PlayableDirector>();

    /// <summary>
    /// Batch restock queue. The four lists are filled in step by ShopController.PrepareSceneToGenerate,
    /// one entry per item, and run by StartBatchShopGeneration.
    /// </summary>
    [Header("SHOP BATCH")]
    public List<ShopController> shopCToGenerateFrom = new List<ShopController>();
    public List<EntityStats> statsToGenerateFrom = new List<EntityStats>();
    public List<ShopBase> shopsToGenerateFrom = new List<ShopBase>();
    public List<string> itemsToGenerate = new List<string>();

    [Header("LOCATIONS")]
    public List<GameObject> exitList = new List<GameObject>();
    public List<GameObject> roomBlockers = new List<GameObject>();
    public List<GameObject> availableBeds = new List<GameObject>();
    public List<GameObject> characterLocations = new List<GameObject>();
    public List<Transform> innRestSpots = new List<Transform>();
    public List<Tilemap> avoidanceTilemaps = new List<Tilemap>();
    public List<Tilemap> waterTilemaps = new List<Tilemap>();
    public List<Vector3Int> fogBlockerRemovedList = new List<Vector3Int>();
    #endregion

    #region SCENE OBJECTS
    [Header("SCENE OBJECTS")]
    public Tilemap fogBlockerTilemap;
    public GameObject thePlayer;
    public GameObject sceneManager;
    public GameObject sweeperHolder;
    public GameObject fleeBlocksTester;
    public GameObject mapObjectsOnly;
    public GameObject mapRemoveObjects;
    public GameObject secondFloorShadowContainer;
    public GameObject parallaxTile;
    public GameObject stashContainer;
    public GameObject secretContainer;
    public GameObject stonesContainer;
    public GameObject particleContainer;
    public GameObject tutorialContainer;
    public Transform townsfolkPathHolder;
    #endregion

    private float timeSinceLoad;
    private int framesSinceLoad;

    void Awake()
    {
        sceneController = this;

        // The player, its controller and the UI live in the first scene and survive loads, so a
        // scene cannot point at them itself.
        thePlayer = Tracker.ST.player;
        playerController = Tracker.ST.playerController;
        uiController = Tracker.ST.uiController;
        // The player and the UI (kept across loads) spot, meet, trigger and read what this scene registers.
        playerController.sceneController = this;
        uiController.ReLinkScene();

        // A scene seen before takes its saved record. A new one gets a fresh record, stored at
        // once so objects registering in their Awake (stashes, stones, kiosks) write into the
        // record that is saved. firstTimeLoad tells SpawnEntites to spawn from its markers.
        if (Parser.SceneExist(Tracker.ST.database._lookupScene, sceneName))
        {
            thisScene = Parser.GetScene(Tracker.ST.database._lookupScene, sceneName);
        }
        else
        {
            thisScene = new SceneBase();
            thisScene.sceneName = sceneName;
            thisScene.oldSceneGlobalTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
            thisScene.firstTimeLoad = true;
            Tracker.ST.database._lookupScene.Add(thisScene);
        }

        // Monsters compare this with their own record to know when to rebuild their spawn lists.
        playerLevelTotal = Tracker.ST.partyController.AssessPartyLevelTotal();

        // A changed humidity is kept in the record; 999 means the scene's own level stands.
        if (thisScene.humidityLevel != 999)
        {
            humidtyLevel = thisScene.humidityLevel;
        }
    }

    void Start()
    {
        // Stashes are all registered by now, so the catch-up growth reaches every one, and new
        // records get their first time stamp.
        GrowPlants(0, false);
        ReconcileFogTiles(true);

        thisScene.tempHumidity = humidtyLevel;
        SetFogAlpha(humidtyLevel);
    }

    void Update()
    {
        // A scene whose name starts with "menu" is a menu. The start scene goes on as the first
        // level once the intro is skipped (Database.SkipIntro renames it), and then is no menu.
        inMenu = sceneName.StartsWith("menu");
        // Real time, so a paused game still leaves the load window.
        timeSinceLoad += Time.unscaledDeltaTime;
        framesSinceLoad++;
        withinFirstFrames = framesSinceLoad < 3;
        withinFirstHalfSecond = timeSinceLoad < 0.5f;
        withinFirstSecond = timeSinceLoad < 1f;
    }

    public void FinishedLoading()
    {
        finishedLoading = true;
        // Combat scenes take the loading screen down themselves once their start-up is done.
        if (!inCombat)
        {
            Tracker.ST.uiController.loadingScreen.SetActive(false);
            // A level holds its battle scene loaded in the background: a fight lets it in
            // (PlayerController.LoadBattle), leaving the level passes through it.
            loadNewArea.PreLoadCombat();
        }
    }

    #region FOG
    /// <summary>
    /// Makes the saved record and the cleared-cell list agree: saved cells join the list, and the
    /// full list is written back to the record. With clearTiles the listed cells are also emptied on
    /// the fog tilemap, which is how a scene gets its explored area back on load.
    /// </summary>
    public void ReconcileFogTiles(bool clearTiles = false)
    {
        HashSet<Vector3Int> knownCells = new HashSet<Vector3Int>(fogBlockerRemovedList);
        for (int i = 0; i < thisScene.fogBlockerRemovedX.Count; i++)
        {
            Vector3Int savedCell = new Vector3Int(thisScene.fogBlockerRemovedX[i], thisScene.fogBlockerRemovedY[i], 0);
            if (knownCells.Add(savedCell))
            {
                fogBlockerRemovedList.Add(savedCell);
            }
        }

        thisScene.fogBlockerRemovedX.Clear();
        thisScene.fogBlockerRemovedY.Clear();
        for (int i = 0; i < fogBlockerRemovedList.Count; i++)
        {
            thisScene.fogBlockerRemovedX.Add(fogBlockerRemovedList[i].x);
            thisScene.fogBlockerRemovedY.Add(fogBlockerRemovedList[i].y);
        }

        // Scenes without fog have no tilemap.
        if (clearTiles && fogBlockerTilemap != null)
        {
            for (int i = 0; i < fogBlockerRemovedList.Count; i++)
            {
                fogBlockerTilemap.SetTile(fogBlockerRemovedList[i], null);
            }
        }
    }
    #endregion

    #region GROWTH
    /// <summary>
    /// Regrows the scene's regenerating stashes (plants, ores and game-time item stashes). Each
    /// stash grows by extraDays (a day-cycle tick's share of the day), else by the game days since
    /// its last record, over daysToRegrow; the time is stamped again so nothing is counted twice.
    /// Realtime stashes are left to their SystemTimer. With refreshStashes the stash sprites and
    /// contents follow the new growth.
    /// </summary>
    public void GrowPlants(float extraDays, bool refreshStashes)
    {
        // The same clock as the other scene records: accelerated time is not counted.
        float now = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;

        // Older records may lack these lists until a stash of that type registers.
        List<StashBase> growingStashes = new List<StashBase>();
        if (thisScene.plantStashes != null)
        {
            growingStashes.AddRange(thisScene.plantStashes);
        }
        if (thisScene.oreStashes != null)
        {
            growingStashes.AddRange(thisScene.oreStashes);
        }
        if (thisScene.itemStashes != null)
        {
            growingStashes.AddRange(thisScene.itemStashes);
        }

        for (int i = 0; i < growingStashes.Count; i++)
        {
            if (growingStashes[i].hoursToRegrowRealtime != 0)
            {
                continue;
            }

            // A day-cycle tick grows by its own share of the day; a load catches up on the time away.
            float daysPassed = extraDays > 0 ? extraDays : Mathf.Clamp(now - growingStashes[i].lastRecordedGlobalTime, 0, 9999);
            // Example: 3.5 days at 14 days to regrow and a multiplier of 1 adds 0.25.
            growingStashes[i].growthTimer = Mathf.Clamp01(growingStashes[i].growthTimer + daysPassed * growingStashes[i].timeMultiplier / growingStashes[i].daysToRegrow);
            growingStashes[i].lastRecordedGlobalTime = now;
        }

        if (refreshStashes)
        {
            for (int i = 0; i < allStashControllers.Count; i++)
            {
                if (allStashControllers[i] && allStashControllers[i].stashBase.regenerate)
                {
                    allStashControllers[i].SetSprite(true);
                }
            }
        }
    }
    #endregion

    #region SHOPS
    /// <summary>
    /// Runs the queued restock one shop after another, so generatingItems stays set for the whole
    /// batch. The queue is copied first, because callers clear the shared lists for the next batch.
    /// </summary>
    public void StartBatchShopGeneration()
    {
        if (itemsToGenerate.Count == 0)
        {
            return;
        }
        StartCoroutine(BatchShopGenerationIE(new List<ShopController>(shopCToGenerateFrom), new List<string>(itemsToGenerate)));
    }

    IEnumerator BatchShopGenerationIE(List<ShopController> shops, List<string> items)
    {
        generatingItems = true;
        int k = 0;
        while (k < items.Count)
        {
            // Entries of one shop are queued together, so they are generated as one list.
            ShopController shop = shops[k];
            List<string> shopItems = new List<string>();
            while (k < items.Count && shops[k] == shop)
            {
                shopItems.Add(items[k]);
                k++;
            }
            if (shop)
            {
                yield return StartCoroutine(shop.GenerateStringItems(shopItems));
            }
        }
        generatingItems = false;
    }
    #endregion

    #region STONES
    /// <summary>
    /// Marks the summoning stone of that name as activated in every saved scene that lists it, and
    /// lights its runes when it stands in this scene.
    /// </summary>
    public void ActivateStone(string stoneName)
    {
        for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i++)
        {
            for (int j = 0; j < Tracker.ST.database._lookupScene[i].summoningStones.Count; j++)
            {
                if (Tracker.ST.database._lookupScene[i].summoningStones[j].stoneName == stoneName)
                {
                    Tracker.ST.database._lookupScene[i].summoningStones[j].activated = true;
                }
            }
        }

        if (stonesContainer == null)
        {
            return;
        }
        StoneController stone = Parser.GetSummoningStoneController(thisScene, stoneName);
        if (stone != null)
        {
            stone.thisStone.activated = true;
            stone.runes.SetActive(true);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[Parser.GetSoundNum("Stone_Activation_1")], 1f * Tracker.ST.settingsController.masterSoundVolume);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Summoning stone activated", Tracker.ST.player.transform, Vector3.zero, 2, 0.5f, Color.cyan, Color.black, true, false, 0f, true, PopTextLocs.OABOVE, true));
        }
    }

    public void ActivateKeyStone(GameObject keyStone)
    {
        keyStone.GetComponent<StoneController>().ActivateKeyStone();
    }

    /// <summary>
    /// Every summoning stone of every saved scene, or only the activated ones: the teleport list.
    /// </summary>
    public List<StoneBase> GetAllStones(bool onlyActivated)
    {
        List<StoneBase> stones = new List<StoneBase>();
        for (int i = 0; i < Tracker.ST.database._lookupScene.Count; i++)
        {
            for (int j = 0; j < Tracker.ST.database._lookupScene[i].summoningStones.Count; j++)
            {
                if (!onlyActivated || Tracker.ST.database._lookupScene[i].summoningStones[j].activated)
                {
                    stones.Add(Tracker.ST.database._lookupScene[i].summoningStones[j]);
                }
            }
        }
        return stones;
    }
    #endregion

    #region ENTITIES
    /// <summary>
    /// Rebuilds the wanderers saved with this scene. Each is cloned from the wanderer spawner that
    /// made it (matched by name), placed where it was left and sent on along its saved path.
    /// </summary>
    public void SpawnWanderers()
    {
        List<Object> wandererPrefabs = new List<Object>();
        DirectionalSpawner[] spawners = FindObjectsOfType<DirectionalSpawner>();
        for (int i = 0; i < spawners.Length; i++)
        {
            if (spawners[i].isWanderer)
            {
                wandererPrefabs.AddRange(spawners[i].objectsToSpawn);
            }
        }

        if (thisScene._wandererControllers == null)
        {
            thisScene._wandererControllers = new List<WandererController>();
        }
        for (int i = 0; i < thisScene._wandererControllers.Count; i++)
        {
            WandererController savedWanderer = thisScene._wandererControllers[i];
            Object prefab = null;
            for (int p = 0; p < wandererPrefabs.Count; p++)
            {
                if (wandererPrefabs[p].name == savedWanderer.wandererName)
                {
                    prefab = wandererPrefabs[p];
                }
            }
            if (prefab == null)
            {
                continue;
            }

            GameObject wanderer = Instantiate(prefab, new Vector3(savedWanderer.locX, savedWanderer.locY, 0), Quaternion.identity) as GameObject;
            wanderer.name = savedWanderer.wandererName;
            wanderer.transform.SetParent(containerDataHandler.townsfolkContainerTransform);

            // The saved record becomes the live one, so its position is saved again on leaving.
            EntityController wandererEC = wanderer.GetComponent<EntityController>();
            wandererEC.wandererController = savedWanderer;
            wandererEC.myPath.Clear();
            for (int p = 0; p < savedWanderer.pathX.Count; p++)
            {
                wandererEC.myPath.Add(new Vector3(savedWanderer.pathX[p], savedWanderer.pathY[p], 0));
            }
            if (wandererEC.myPath.Count > 0)
            {
                wandererEC.GoToLocation(wandererEC.myPath[Mathf.Clamp(savedWanderer.amountAlongPath, 0, wandererEC.myPath.Count - 1)]);
                wandererEC.currentlyMoving = true;
            }
        }
    }

    /// <summary>
    /// Camping hides the monsters around the camp: within the distance they turn unnoticed and
    /// fade out, as monsters do that come into view while camping, so only a watcher's spot check
    /// shows them again (and one reaching the camp unnoticed is an ambush). Breaking camp
    /// (hide false) shows the monsters within the distance again.
    /// </summary>
    public void ToggleEnemiesWithinDistance(float distance, bool hide)
    {
        for (int i = 0; i < allEntities.Count; i++)
        {
            if (!allEntities[i] || !allEntities[i].isMonster)
            {
                continue;
            }
            if (Vector2.Distance(allEntities[i].transform.position, Tracker.ST.player.transform.position) > distance)
            {
                continue;
            }

            if (hide)
            {
                allEntities[i].entityState.unnoticed = true;
                allEntities[i].mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 0);
                allEntities[i].entityShadows.mySpriteRenderer.enabled = false;
            }
            else
            {
                allEntities[i].entityState.unnoticed = false;
                StartCoroutine(allEntities[i].Fade(2f, 1f, allEntities[i].mySpriteRenderer.material.GetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha)));
                allEntities[i].entityShadows.mySpriteRenderer.enabled = true;
            }
        }
    }
    #endregion

    #region KIOSKS
    /// <summary>
    /// Stations the hero named by the kiosk at it: the hero waits inside the kiosk (its object is
    /// kept, hidden, at the kiosk) until sent away, recruited or moved to another kiosk.
    /// </summary>
    public void AssignToKiosk(KioskController kiosk)
    {
        HeroBase hero = Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, kiosk.kioskBase.characterAssigned);
        hero.atKiosk = true;

        for (int i = 0; i < containerDataHandler.heroContainerTransform.childCount; i++)
        {
            GameObject heroObject = containerDataHandler.heroContainerTransform.GetChild(i).gameObject;
            if (heroObject.name == kiosk.kioskBase.characterAssigned)
            {
                EntityController heroEC = heroObject.GetComponent<EntityController>();
                heroEC.movementList.Clear();
                heroEC.walkCounter = -1;
                heroObject.transform.position = kiosk.transform.position;
                heroEC.pos = kiosk.transform.position;
                heroObject.SetActive(false);
            }
        }
    }
    #endregion

    #region CURSE AND LIGHT
    /// <summary>
    /// Turns the player's spell light (the alternate light beside the torch) on or off. Shadows
    /// treat it like a torch, so they are recalculated with the hide value.
    /// </summary>
    public void ToggleLightSpell(bool lightOn)
    {
        // A cast Light spell keeps the alternate light on when this one is turned off.
        bool castLight = false;
        for (int i = 0; i < Tracker.ST.spellDetails.objectSpells.Count; i++)
        {
            if (Tracker.ST.spellDetails.objectSpells[i] != null && Tracker.ST.spellDetails.objectSpells[i].name == "LightSpell")
            {
                castLight = true;
            }
        }
        Tracker.ST.toggleLight.alternateLightStatus = lightOn || castLight;

        Tracker.ST.playerController.myEntityController.CalulateHideValue(true);
        Tracker.ST.shadowController.FindLights();
    }

    /// <summary>
    /// Switches the curse view on or off and keeps it. Off is the same undoing that ends Arcane
    /// Sight.
    /// </summary>
    public void TriggerCurse(bool curseOn, bool playSound)
    {
        if (curseOn)
        {
            SetCurseView();
        }
        else
        {
            Tracker.ST.spellDetails.EndArcaneSight();
        }

        if (playSound)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.curseSounds[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// A short burst of the curse view with its sound: on for duration seconds, then undone when
    /// endCurse is set.
    /// </summary>
    public IEnumerator ActivateCurseBurst(float duration, bool shakeCamera, bool endCurse, AudioClip curseSound)
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(curseSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
        if (shakeCamera)
        {
            CameraShake.Shake(duration, 0.1f);
        }
        SetCurseView();
        yield return new WaitForSeconds(duration);
        if (endCurse)
        {
            Tracker.ST.spellDetails.EndArcaneSight();
        }
    }

    /// <summary>
    /// The temporary curse view (Arcane Sight): hidden curse marks show for a while, then the view
    /// is undone when endCurse is set.
    /// </summary>
    public IEnumerator ActivateCurseTemp(bool playSound, bool endCurse)
    {
        float revealTime = 10f;
        if (playSound)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.curseSounds[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        SetCurseView();
        yield return new WaitForSeconds(revealTime);
        if (endCurse)
        {
            Tracker.ST.spellDetails.EndArcaneSight();
        }
    }

    /// <summary>
    /// The curse look, undone by SpellDetails.EndArcaneSight: the scene darkens around a cursed
    /// light, curse marks show, and the fog lifts.
    /// </summary>
    void SetCurseView()
    {
        Tracker.ST.gameVariables.curseMode = true;
        Tracker.ST.playerController.myEntityController.curseObject.SetActive(true);
        ToggleLightSpell(true);
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_DarkenEntities", 1);
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("lightMult", lightMult * 0.5f);
        Tracker.ST.dayNightController.SetSceneType("Underground");
        Tracker.ST.dayNightController.sun.color = Tracker.ST.dayNightController.curseColor;
        Tracker.ST.toggleLight.lightColor = Tracker.ST.toggleLight.curseTorchColor;
        Tracker.ST.uiController.fogMaskRenderer.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Arcane Sight: every stash holding an enchanted item gets a purple outline, which fades once
    /// the sight would end.
    /// </summary>
    public void CheckStashesForMagicItems()
    {
        Color magicColor = new Color(0.75f, 0.25f, 1f, 1f);
        for (int i = 0; i < allStashControllers.Count; i++)
        {
            if (!allStashControllers[i])
            {
                continue;
            }

            bool holdsMagic = false;
            for (int j = 0; j < allStashControllers[i].stashBase.myItems.Count; j++)
            {
                for (int k = 0; k < allStashControllers[i].stashBase.myItems[j].itemAttributeModifiers.Count; k++)
                {
                    if (allStashControllers[i].stashBase.myItems[j].itemAttributeModifiers[k].enchantment)
                    {
                        holdsMagic = true;
                    }
                }
            }

            if (holdsMagic)
            {
                SpriteRenderer stashRenderer = allStashControllers[i].mySpriteRenderer;
                stashRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, magicColor);
                stashRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, 1f);
                stashRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, 1f);
                StartCoroutine(FadeStashMark(stashRenderer, 10f));
            }
        }
    }

    IEnumerator FadeStashMark(SpriteRenderer stashRenderer, float holdTime)
    {
        yield return new WaitForSeconds(holdTime);
        if (stashRenderer != null)
        {
            yield return StartCoroutine(GF.FadeOutline(stashRenderer, 1f, 0f, 1f, Color.clear));
        }
    }
    #endregion

    #region HUMIDITY
    /// <summary>
    /// Moves the scene's humidity, and the fog that shows it, from the fog as shown to the new
    /// level over fadeTime seconds. The new level is kept in the record at once. The running fade
    /// is kept in humidityIE, so Dehumidify can stop it.
    /// </summary>
    public void InitiateHumidty(float humidity, float fadeTime)
    {
        thisScene.humidityLevel = humidity;
        if (humidityIE != null)
        {
            StopCoroutine(humidityIE);
        }
        humidityIE = HumidityIE(humidity, fadeTime);
        StartCoroutine(humidityIE);
    }

    IEnumerator HumidityIE(float humidity, float fadeTime)
    {
        humidtyLevel = Tracker.ST.uiController.fogMaskRenderer.color.a;
        // A fade time of 0 makes the step infinite, which lands on the new level at once.
        float stepPerSecond = Mathf.Abs(humidity - humidtyLevel) / fadeTime;
        while (humidtyLevel != humidity)
        {
            humidtyLevel = Mathf.MoveTowards(humidtyLevel, humidity, stepPerSecond * Time.deltaTime);
            thisScene.tempHumidity = humidtyLevel;
            SetFogAlpha(humidtyLevel);
            yield return null;
        }
    }

    /// <summary>
    /// The fog mask and the layers under it all take the humidity as their alpha.
    /// </summary>
    void SetFogAlpha(float alpha)
    {
        Tracker.ST.uiController.fogMaskRenderer.color = new Color(1, 1, 1, alpha);
        foreach (Transform fogLayer in Tracker.ST.uiController.fogMaskRenderer.transform)
        {
            SpriteRenderer fogRenderer = fogLayer.GetComponent<SpriteRenderer>();
            if (fogRenderer != null)
            {
                fogRenderer.color = new Color(1, 1, 1, alpha);
            }
        }
    }
    #endregion

    #region TITLE AND TEXT
    public void AnimateSceneFromHere(string titleText)
    {
        StartCoroutine(AnimateSceneName(titleText));
    }

    /// <summary>
    /// Spells the title out letter by letter in the title holder; each letter is a copy of the
    /// UI's fading letter, which fades out by itself.
    /// </summary>
    public IEnumerator AnimateSceneName(string titleText)
    {
        foreach (Transform child in Tracker.ST.uiController.titlePopUpHolder)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < titleText.Length; i++)
        {
            GameObject letter = Instantiate(Tracker.ST.uiController.titleLetterFade, Vector3.zero, Quaternion.identity);
            letter.transform.SetParent(Tracker.ST.uiController.titlePopUpHolder, false);
            letter.GetComponentInChildren<Text>().text = titleText[i].ToString();
            letter.SetActive(true);
            yield return new WaitForSecondsRealtime(0.05f);
        }
    }

    /// <summary>
    /// Width of one character of the text's font at that size, in pixels: its advance.
    /// </summary>
    public int CalculateLengthOfMessage(Text text, Font font, int fontSize, char character)
    {
        CharacterInfo characterInfo;
        font.RequestCharactersInTexture(character.ToString(), fontSize, text.fontStyle);
        font.GetCharacterInfo(character, out characterInfo, fontSize, text.fontStyle);
        return characterInfo.advance;
    }
    #endregion
}
