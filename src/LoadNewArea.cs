/*
 * Moves the player through exits, doors and portals, either by teleporting within the current
 * scene or by loading a new scene, and also runs the scene swaps into and out of combat, new games
 * and loaded saves. Awake registers the exit with the current scene record and caches shared
 * singletons from Tracker.ST and SceneController. OnMouseDown checks UI state, range, door, line
 * of sight and required items, then performs the move. OnMouseUp walks the player to the exit when
 * the click is out of range. Before a scene change, entity locations, fog tiles, music names and
 * kiosk heroes are written back to the outgoing scene's data. After the load call, the player and
 * camera are placed at the stored coordinates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Attached to an exit object; many fields are filled by Awake from shared singletons rather than
/// by the Inspector.
/// </summary>
public class LoadNewArea : MonoBehaviour
{
    //Mouse Down and Up is the main functionality for Portals, Doors, Exits and Gates
    public enum LocationState
    {
        Outdoor,
        Indoor,
        Underground,
        OverWorld
    }

    public enum ExitDirection
    {
        Out,
        In,
        Up,
        Down
    }

    //Some Door/Exit stats, but why are we using GameObjects when they should be Script Variables
    public Sprite mySpriteRenderer;
    public bool partOfDoor;
    public ContainerDataHandler containerDataHandler;
    public UIController uiController;
    public SecretController secretController;
    public PlayerController playerController;
    public Animator anim;
    public string levelToLoad;
    public GameObject blankScreen;
    public MeshRenderer blankScreenMesh;
    public DoorController doorController;

    //System GameObjects we need for function calls
    public PartyController partyController;

    public GameObject musicManager;
    public MusicController musicController;
    public GameObject sceneManager;
    public SceneController sceneController;
    public GameObject playerCollider;

    private GameObject myCamera;
    private CameraController camController;
    public DayNightController dayNightController;
    public GameObject saveManager;
    public Database database;
    public GameVariables gameVariables;
    /// <summary>
    /// Index into soundController.exitSounds for the sound played when passing through.
    /// </summary>
    public int mySound = 3;
    /// <summary>
    /// World distance from the player to colliderName beyond which a click does not trigger the
    /// exit and OnMouseUp walks the player over instead.
    /// </summary>
    public float rangeToClick = 1.45f;

    public float positionXToRound;
    public float positionYToRound;

    /// <summary>
    /// Set true after a scene transition from this exit; while true, the main OnMouseDown branch is
    /// skipped unless the intro is running.
    /// </summary>
    public bool loadScene;

    /// <summary>
    /// Target of the line-of-sight check in CheckDistToExit; when null, the distance counts as 0
    /// and hit is not refreshed.
    /// </summary>
    public Collider2D colliderName; //Like I said they need these colliders anyway, To Check Location Stuff

    public Vector2 thePlayerLoc;

    /// <summary>
    /// Layer mask for the "ExitLayers" layer, set in Awake and used by the linecast in
    /// CheckDistToExit.
    /// </summary>
    public int checkMask;

    //Both new X and Y locations that the player will be located in upon exit+Items needed to pass through
    public int playerNewLocX;
    public int playerNewLocY;
    /// <summary>
    /// Item names that must be found in the group inventory/chests or in some character's
    /// inventory; empty entries are ignored.
    /// </summary>
    public List<string> itemReqToPass = new();

    [Header("SCENE CHANGE SETUP VARIABLES")]
    public string levelName;

    public bool underGround;
    public bool insideStructure;
    public bool overWorld;
    /// <summary>
    /// Its ToString() is passed to dayNightController.SetSceneType after a transition.
    /// </summary>
    public LocationState m_locationState;

    //Some Ray casting stuff
    private RaycastHit2D hit;
    /// <summary>
    /// Operation from LoadNewScene; with allowSceneActivation false the scene waits unactivated
    /// until the flag is set true.
    /// </summary>
    public AsyncOperation async;
    /// <summary>
    /// Set true only by loadlevel and cleared when LoadNewScene finishes; while true, transitions
    /// allow the pending async scene to activate.
    /// </summary>
    public bool loadingAsync;

    /// <summary>
    /// Set by code outside a direct click. It lets OnMouseDown skip the range check, and
    /// CheckDistToExit uses the exit's own rounded position instead of the cursor. OnMouseDown
    /// clears it once past the door check.
    /// </summary>
    public bool usingProxy;
    public bool usingMoveProxy;
    public ExitDirection m_ExitDirection;

    public TriggerController myTrigger;
    public List<TriggerController> myTriggers;

    /// <summary>
    /// Per-scene exit record. Awake replaces it with the stored instance if the scene already has
    /// one with the same name.
    /// </summary>
    public ExitBase thisExit;
    public bool ignoreBlockers;

    private void Awake()
    {
        // Only exits that lead to another scene are registered. The name combines scene and
        // position, so levelName "cave" at (12, -3) gives "cave/12/-3".
        if (levelName != "")
        {
            thisExit.exitName = levelName + "/" + transform.position.x + "/" + transform.position.y;
            thisExit.exitX = transform.position.x;
            thisExit.exitY = transform.position.y;

            SceneBase thisScene = SceneController.sceneController.thisScene;
            var foundExit = false;
            // The loop does not break, so if several entries share the name, the last match
            // becomes thisExit.
            for (var i = 0; i < thisScene.exitNames.Count; i++)
                if (thisScene.exitNames[i].exitName == thisExit.exitName)
                {
                    thisExit = thisScene.exitNames[i];
                    foundExit = true;
                }

            if (foundExit == false)
            {
                thisScene.exitNames.Add(thisExit);
            }
        }


        partyController = Tracker.ST.partyController;
        database = Tracker.ST.database;
        uiController = Tracker.ST.uiController;
        myCamera = Tracker.ST.camera;
        camController = Tracker.ST.cameraController;
        playerController = Tracker.ST.playerController;
        gameVariables = Tracker.ST.gameVariables;
        // Looked up by name; gives 0 (no layers) if no layer is called "ExitLayers".
        checkMask = LayerMask.GetMask("ExitLayers");
        dayNightController = Tracker.ST.dayNightController;
        sceneController = SceneController.sceneController;
        musicController = SceneController.sceneController.musicController;
    }

    public void OnMouseDown()
    {
        // Each early return blocks exit use while a menu, dialogue, stash, spell cast, consumable,
        // pending skill button, covering menu or party spread is active.
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf == true && !Tracker.ST.database.runningIntro)
            return;
        if (Tracker.ST.uiController.talking)
            return;
        if (Tracker.ST.uiController.stashIsOpen)
            return;
        if (Tracker.ST.spellDetails.castingSpell || Tracker.ST.uiController.consuming)
            return;
        if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount > 0)
            return;
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf == true)
            return;
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf == true)
            return;
        if (Tracker.ST.uiController.screenIsCoveredByMenu || Tracker.ST.uiController.aFloatingMenuIsOpen ||
            Tracker.ST.partyController.spreading)
            return;
        // Enters if this exit has not already loaded a scene and the click came from a proxy,
        // movement, joystick, keyboard or a pointer not over UI. A running intro always enters,
        // even after loadScene is set.
        if ((!loadScene && (usingProxy || Tracker.ST.playerController.currentlyMoving ||
                            uiController.fixedJoystick.joyStickInUse || Tracker.ST.playerController.keyboardMovement ||
                            !IsPointerOverUIObject())) || Tracker.ST.database.runningIntro)
        {
            if (Tracker.ST.toggleLight.camping)
                return;
            // CheckDistToExit runs before the && test, so hit is refreshed even when usingProxy
            // makes the range irrelevant.
            if (CheckDistToExit() > rangeToClick && !usingProxy)
                return;
            // A linked door that still stands and does not stay open takes the first click. If it
            // is closed, the door handles the click and this exit waits for a later click.
            if (doorController != null && !doorController.doorBase.destroyed && !doorController.staysOpen)
            {
                doorController.usingProxy = true;
                if (!doorController.doorBase.open)
                {
                    doorController.OnMouseDown();
                    return;
                }
            }

            usingProxy = false;
            Tracker.ST.gameVariables.tutorialObject = gameObject;

            // Any one missing required item blocks passage. The player is stopped and both click
            // dampers are set to 15.
            for (var i = 0; i < itemReqToPass.Count; i++)
                if (itemReqToPass[i] != "")
                    if (Parser.FindItemInGroupInvAndChests(itemReqToPass[i]) == null &&
                        Parser.FindItemInAllCharInv(itemReqToPass[i]) == null)
                    {
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(
                            "Something Prevents You From Passing Through", Tracker.ST.player.transform,
                            new Vector3(0, 0, 0), 2, 1f, Color.red, Color.black, true, false));
                        Tracker.ST.playerController.StopPlayerMovement(false);
                        Tracker.ST.playerController.clickDamper = 15;
                        Tracker.ST.playerController.upClickDamper = 15;
                        return;
                    }

            Tracker.ST.mapController.waypointIndicator.SetActive(false);

            // Same-scene teleport: fog detection starts at the destination, then the animator,
            // player, camera and walk counter are reset and the party is told to follow.
            if (levelName == "")
            {
                // Teleporting Scenarios
                Tracker.ST.gameVariables.StartFogDetectionFromSecure(3, 0f, 0.01f,
                    new Vector3(playerNewLocX, playerNewLocY, Tracker.ST.player.transform.position.z));
                Tracker.ST.playerController.anim.SetFloat("MoveX", 0);
                Tracker.ST.playerController.anim.SetFloat("MoveY", 0);
                Tracker.ST.player.transform.position =
                    new Vector3(playerNewLocX, playerNewLocY, Tracker.ST.player.transform.position.z);
                playerController.pos = Tracker.ST.player.transform.position;
                myCamera.transform.position = new Vector3(playerNewLocX + 0.5f, playerNewLocY + 0.25f, -25);
                playerController.walkCounter = -1;

                playerController.upClickDamper = 15;
                playerController.clickDamper = 15;
                Tracker.ST.playerController.StopPlayerMovement(false);

                // The volume is the master volume scaled by 1.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.exitSounds[mySound], 1 * Tracker.ST.settingsController.masterSoundVolume);

                Tracker.ST.partyController.PartyFollow();
            }
            else
            {
                // Scene transition path. A linked secret is marked found and Arcane Sight is ended
                // before anything else.
                if (secretController)
                    secretController.SecretFound();

                Tracker.ST.playerController.upClickDamper = 2;

                // Scene Transition Scenarios
                if (Tracker.ST.spellDetails.arcanSightIE != null)
                {
                    StopCoroutine(Tracker.ST.spellDetails.arcanSightIE);
                    Tracker.ST.spellDetails.EndArcaneSight();
                }

                // The transition runs only when the linecast's first hit on the exit layers is
                // this exit's own collider. Otherwise the click does nothing further.
                if (hit.collider == colliderName)
                {
                    Tracker.ST.dayNightController.waitingShops.Clear();
                    if (myTrigger != null)
                    {
                        myTrigger.gameObject.SetActive(true);
                        myTrigger.TriggerInitiate();
                    }


                    for (var i = 0; i < myTriggers.Count; i++) myTriggers[i].TriggerInitiate();

                    Tracker.ST.uiController.shopTab.gameObject.SetActive(false);

                    gameVariables.passThroughScene = true;

                    // Lets an already preloaded async scene activate; the non-async load below is
                    // still issued.
                    if (loadingAsync) SceneController.sceneController.loadNewArea.async.allowSceneActivation = true;

                    Tracker.ST.uiController.loadingScreen.SetActive(true);

                    //Updates Storage, Heroes, and Kiosks on old Scene
                    var thisScene = SceneController.sceneController.thisScene;
                    containerDataHandler = SceneController.sceneController.containerDataHandler;
                    containerDataHandler.GetLocationsOfEntities(thisScene);
                    sceneController.ReconcileFogTiles();

                    playerController.petController = null;

                    // Stores the original day and night clip names in the scene record, but only
                    // when a clip is both playing and has an original.
                    if (SceneController.sceneController.musicController.dayMusicSource.clip != null)
                        if (SceneController.sceneController.musicController.dayMusicClipOriginal != null)
                            SceneController.sceneController.thisScene.dayClipName =
                                SceneController.sceneController.musicController.dayMusicClipOriginal.name;

                    if (SceneController.sceneController.musicController.nightMusicSource.clip != null)
                        if (SceneController.sceneController.musicController.nightMusicClipOriginal != null)
                            SceneController.sceneController.thisScene.nightClipName =
                                SceneController.sceneController.musicController.nightMusicClipOriginal.name;

                    //Here, we remove all "states" that should be removed when we leave an area, Wolf Pack, etc
                    for (var i = 0; i < Tracker.ST.gameVariables.globalStatChangesList.Count; i++)
                    {
                        if (Tracker.ST.gameVariables.globalStatChangesList[i] == null)
                            continue;
                        if (Tracker.ST.gameVariables.globalStatChangesList[i].SB.clearAfterEachScene)
                            Tracker.ST.gameVariables.globalStatChangesList[i].ReturnStatsToNormal();
                    }

                    //Addition of DISMISSING CHARACTERS FROM KIOSK
                    for (var i = SceneController.sceneController.containerDataHandler.heroContainerTransform
                             .childCount - 1; i > -1; i--)
                    {
                        var heroStats = SceneController.sceneController.containerDataHandler.heroContainerTransform
                            .GetChild(i).GetComponent<EntityStats>();
                        // Only heroes that cannot be dismissed and are at a kiosk or waiting are
                        // pulled into the party.
                        if (!heroStats.heroBase.canBeDismissed)
                            if (heroStats.heroBase.atKiosk || heroStats.heroBase.waiting)
                            {
                                // At 6 members the first party member is dismissed to make room
                                // before the hero is added.
                                if (Tracker.ST.partyController.partyMembers.Count == 6)
                                {
                                    Tracker.ST.uiController.currentTalker = Tracker.ST.partyController.partyMembers[0];
                                    Tracker.ST.partyController.DismissCharacter();
                                }

                                Tracker.ST.partyController.AddNewMemberToParty(heroStats.name);
                                // The last UI slot gets the new member's first sprite, since
                                // AddNewMemberToParty makes it the last entry.
                                uiController.ui_SlotImages[Tracker.ST.partyController.partyMembers.Count - 1].sprite =
                                    Tracker.ST.partyController
                                        .partyMembers[Tracker.ST.partyController.partyMembers.Count - 1]
                                        .GetComponent<EntityController>().mySprites[0];

                                // Each kiosk object assigned to this hero has its training
                                // checked, then its assignment, portrait and training image
                                // position are cleared.
                                for (var j = 0; j < SceneController.sceneController.allKiosks.Count; j++)
                                    if (SceneController.sceneController.allKiosks[j].kioskBase.characterAssigned ==
                                        heroStats.name)
                                    {
                                        SceneController.sceneController.allKiosks[j].CheckForSkillAdvancement();
                                        SceneController.sceneController.allKiosks[j].kioskBase.characterAssigned = "";
                                        SceneController.sceneController.allKiosks[j].charImage.sprite = null;
                                        SceneController.sceneController.allKiosks[j].trainingImage.gameObject
                                            .transform.localPosition = new Vector3(0, 0, 0);
                                    }

                                heroStats.heroBase.waiting = false;
                                heroStats.heroBase.atKiosk = false;

                                // The scene's kiosk records and the global kiosk list are cleared
                                // as well, so no kiosk in any of the three places still points at
                                // the hero.
                                for (var j = 0; j <
                                               SceneController.sceneController.thisScene.kioskBases
                                                   .Count; j++) //Kiosk and Character must make the same connection
                                    if (SceneController.sceneController.thisScene.kioskBases[j]
                                            .characterAssigned == heroStats.name)
                                        SceneController.sceneController.thisScene.kioskBases[j].characterAssigned = "";

                                for (var j = 0; j < Tracker.ST.gameVariables.myVariables.allKiosks.Count; j++)
                                    if (Tracker.ST.gameVariables.myVariables.allKiosks[j].characterAssigned ==
                                        heroStats.name)
                                        Tracker.ST.gameVariables.myVariables.allKiosks[j].characterAssigned = "";

                                foreach (Transform child in SceneController.sceneController.containerDataHandler
                                             .heroContainerTransform.gameObject.transform)
                                    if (child.name == heroStats.name)
                                        Destroy(child.gameObject);

                                
                                // The four lookup lists are parallel, so the same index is removed
                                // from each to keep them aligned.
                                var theIndex = SceneController.sceneController.thisScene._lookup_heroNames.IndexOf(heroStats.name);
                                SceneController.sceneController.thisScene._lookup_heroNames.RemoveAt(theIndex);
                                SceneController.sceneController.thisScene._lookup_heroes.RemoveAt(theIndex);
                                SceneController.sceneController.thisScene._lookup_heroLocX.RemoveAt(theIndex);
                                SceneController.sceneController.thisScene._lookup_heroLocY.RemoveAt(theIndex);
                            }
                    }

                    SceneController.sceneController.withinFirstSecond = true;
                    // The player and camera are repositioned after the load call.
                    // SceneManager.LoadScene completes on a later frame, so these lines run in the
                    // same frame as the call.
                    loadlevelNonAsync(levelName);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.exitSounds[mySound], 1 * Tracker.ST.settingsController.masterSoundVolume);
                    anim = Tracker.ST.playerController.anim;
                    anim.SetFloat("MoveX", 0);
                    anim.SetFloat("MoveY", 0);
                    Tracker.ST.player.transform.position =
                        new Vector3(playerNewLocX, playerNewLocY, Tracker.ST.player.transform.position.z);
                    playerController.pos = Tracker.ST.player.transform.position;
                    myCamera.transform.position = new Vector3(playerNewLocX + 0.5f, playerNewLocY + 0.25f, -25);
                    playerController.walkCounter = -1;
                    // Switches day/night handling to this exit's location type, then marks the
                    // load done so later clicks on this exit skip the main branch.
                    dayNightController.SetSceneType(m_locationState.ToString());
                    loadScene = true;
                    sceneController.playerIsReady = true;
                    Tracker.ST.uiController.shopTabActive = false;

                    uiController.fixedJoystick.SimulatePointerUp();
                    uiController.fixedJoystick.ResetJoystick();

                    // Pointer and joystick state is reset so a held input does not carry into the
                    // new scene, then the render texture is reapplied and autosave is enabled.
                    camController.ReApplyRenderTexture();
                    database.autoSave = true;
                }
            }
        }
    }

    /// <summary>
    /// Handles the release of a click. When the player is out of range, the player is sent walking
    /// to the exit instead of passing through.
    /// </summary>
    private void OnMouseUp()
    {
        if (Tracker.ST.uiController.characterCreationUI.gameObject.activeSelf)
            return;
        // No effect while clicking is disabled or deactivated scene-wide.
        if (SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated)
            return;

        Tracker.ST.playerController.actionWalkLock = false;
        // The scene-wide click lock is released unless the disarm UI is open.
        if (!Tracker.ST.uiController.disarmController.gameObject.activeSelf)
            sceneController.disableAllClicking = false;

        Tracker.ST.playerController.upClickDamper = 2;
        //Here we check whether we need to move the player to the exit or not, starting by measuring the distance
        if (Vector2.Distance(Tracker.ST.player.transform.position, gameObject.transform.position) > rangeToClick)
        {
            Tracker.ST.playerController.upClickDamper = 2;
            // The walk starts only if the surroundings of the exit position are valid.
            // moveToThisExit lets the player controller know which exit it is heading for.
            if (GF.GetSurroundingValidity(transform.position))
            {
                Tracker.ST.playerController.clickPointFloat = transform.position;
                Tracker.ST.playerController.moveToExit = true;
                Tracker.ST.playerController.moveToThisExit = this;
                Tracker.ST.playerController.movementList.Clear();
                Tracker.ST.playerController.GoToLocation(true);
            }
        }

        usingMoveProxy = false;
    }

    //Loads the scene by lookup in Unity Editor
    public void loadlevelNonAsync(string level)
    {
        // Title pop-ups and system timers are destroyed before the synchronous load.
        foreach (Transform child in Tracker.ST.uiController.titlePopUpHolder)
            Destroy(child.gameObject);

        foreach (Transform child in Tracker.ST.uiController.systemTimerHolder)
            Destroy(child.gameObject);

        SceneManager.LoadScene(level);
    }

    /// <summary>
    /// Starts loading without activating the scene. loadingAsync is not set here, so OnMouseDown
    /// and TeleporTo won't release this operation themselves.
    /// </summary>
    public void preLoadlevelAsync(string level)
    {
        StartCoroutine(LoadNewScene(level, false));
    }

    /// <summary>
    /// Loads and activates immediately. loadingAsync stays true until the coroutine sees isDone.
    /// </summary>
    public void loadlevel(string level)
    {
        loadingAsync = true;
        StartCoroutine(LoadNewScene(level, true));
    }

    /// <summary>
    /// Cleans environmental spells and pop-ups, waits 0.1 s, then starts the async load. With
    /// allowAsyncLoad false, isDone stays false, so the loop keeps yielding until another caller
    /// sets allowSceneActivation.
    /// </summary>
    private System.Collections.IEnumerator LoadNewScene(string level, bool allowAsyncLoad)
    {
        Tracker.ST.spellDetails.CleanEnvironmentalSpells();

        foreach (Transform child in Tracker.ST.uiController.titlePopUpHolder)
            Destroy(child.gameObject);

        yield return new WaitForSeconds(.1f);
        async = SceneManager.LoadSceneAsync(level);
        async.allowSceneActivation = allowAsyncLoad;
        while (!async.isDone) yield return async;

        loadingAsync = false;
    }


    //Only check the collider of the object if the player close to it
    private float CheckDistToExit()
    {
        playerController = Tracker.ST.playerController;

        thePlayerLoc = Tracker.ST.player.transform.position;
        var cursorWorldpos = (Vector2) GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera,
            Input.mousePosition);
        // Cursor or proxy position is rounded half away from zero, e.g. 2.5 → 3 and -2.5 → -3.
        var x = (int) Math.Round(cursorWorldpos.x, MidpointRounding.AwayFromZero);
        var y = (int) Math.Round(cursorWorldpos.y, MidpointRounding.AwayFromZero);

        if (usingProxy)
        {
            x = (int) Math.Round(gameObject.transform.position.x, MidpointRounding.AwayFromZero);
            y = (int) Math.Round(gameObject.transform.position.y, MidpointRounding.AwayFromZero);
        }

        new Vector2(x, y);
        if (colliderName == null)
            return 0;
        hit = Physics2D.Linecast(thePlayerLoc, colliderName.transform.position, checkMask);
        return Vector2.Distance(thePlayerLoc, colliderName.transform.position);
    }

    /// <summary>
    /// Loads the given scene and places the player at loadSpot. The camera uses loadSpot truncated
    /// to ints, so (3.7, -2.4) gives a camera at (3.5, -1.75, -25).
    /// </summary>
    public void StartNewGame(string level, Vector3 loadSpot)
    {
        Tracker.ST.spellDetails.CleanEnvironmentalSpells();

        gameVariables.passThroughScene = true;

        playerController = Tracker.ST.playerController;
        levelToLoad = level;
        playerNewLocX = (int) loadSpot[0];
        playerNewLocY = (int) loadSpot[1];

        loadlevelNonAsync(levelToLoad);

        anim = playerController.anim;
        anim.SetFloat("MoveX", 0);
        anim.SetFloat("MoveY", 0);
        Tracker.ST.player.transform.position = loadSpot;
        playerController.pos = Tracker.ST.player.transform.position;
        myCamera.transform.position = new Vector3(playerNewLocX + 0.5f, playerNewLocY + 0.25f, -25);
        playerController.walkCounter = -1;
        sceneController.playerIsReady = true;

        // Restores normal time so a paused menu state does not carry into the new scene.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Loads the scene named in the database and places the player at the saved X/Y with z fixed at
    /// -1. The saved zoom is then reapplied if it is not 1.
    /// </summary>
    public void LoadSavedLevel()
    {
        Tracker.ST.spellDetails.CleanEnvironmentalSpells();
        gameVariables.passThroughScene = true;

        Tracker.ST.uiController.loadingScreen.SetActive(true);

        playerController = Tracker.ST.playerController;
        levelToLoad = database._sceneName;

        loadlevelNonAsync(levelToLoad);

        anim = playerController.anim;
        anim.SetFloat("MoveX", 0);
        anim.SetFloat("MoveY", 0);
        playerController.transform.position = new Vector3(database._myVariables._playerLocationX,
            database._myVariables._playerLocationY, -1);
        playerController.pos = Tracker.ST.player.transform.position;
        myCamera.transform.position = new Vector3(database._myVariables._playerLocationX + 0.5f,
            database._myVariables._playerLocationY + 0.25f, -25);
        playerController.walkCounter = -1;
        sceneController.playerIsReady = true;

        Time.timeScale = 1;

        if (Tracker.ST.settingsController.trueZoomValue != 1)
            Tracker.ST.cameraController.ZoomToNewPositionInstant(Tracker.ST.settingsController.trueZoomValue);
    }

    /// <summary>
    /// Preloads the combat scene named by the scene controller without activating it.
    /// </summary>
    public void PreLoadCombat()
    {
        levelToLoad = sceneController.combatName;
        preLoadlevelAsync(levelToLoad);
    }

    /// <summary>
    /// Prepares the overworld for combat but does not load a scene itself. It stops spell
    /// coroutines, clears pop-ups and timers, saves entity and player state, and resets the party
    /// and camera.
    /// </summary>
    public void LoadCombat()
    {
        if (Tracker.ST.spellDetails.arcanSightIE != null)
            StopCoroutine(Tracker.ST.spellDetails.arcanSightIE);
        Tracker.ST.spellDetails.EndArcaneSight();
        database.autoSave = false;
        database.runningIntro = false;

        for (var j = 0; j < Tracker.ST.spellDetails.environmentConditionSpells.Count; j++)
            if (Tracker.ST.spellDetails.environmentConditionSpells[j] != null)
                StopCoroutine(Tracker.ST.spellDetails.environmentConditionSpells[j]);

        foreach (Transform child in Tracker.ST.uiController.titlePopUpHolder)
            Destroy(child.gameObject);

        foreach (Transform child in Tracker.ST.uiController.systemTimerHolder)
            Destroy(child.gameObject);

        Tracker.ST.spellDetails.CleanEnvironmentalSpells();

        Tracker.ST.spellDetails.humidityRunning = false;

        // A running zoom coroutine marks the camera as zoomed before TalentLannon is called.
        if (Tracker.ST.cameraController.zoomCoroutine != null)
        {
            Tracker.ST.cameraController.cameraIsZoomed = true;
            Tracker.ST.abilityDetails.TalentLannon();
        }

        for (var i = 0; i < partyController.allCharacterControllers.Count; i++)
            Destroy(partyController.allCharacterControllers[i].actionAlert);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.battleAlerts[0], 0.3f * Tracker.ST.settingsController.masterSoundVolume);

        // Entity locations are saved into the current scene's record, or into "menu_start" during
        // the first intro.
        var curScene = Parser.GetScene(database._lookupScene, SceneController.sceneController.sceneName);
        if (gameVariables.myVariables.firstIntro) curScene = Parser.GetScene(database._lookupScene, "menu_start");

        Tracker.ST.uiController.fogMaskRenderer.gameObject.SetActive(false);

        SceneController.sceneController.disableAllClicking = false;
        // Set here and reset to 450 by UnloadCombat.
        dayNightController.secondsInDay =
            10000000;
        sceneManager = SceneController.sceneController.sceneManager;

        // The scene name and player position saved here are what PreUnloadCombat and UnloadCombat
        // use to return.
        database._sceneName = sceneController.sceneName;
        containerDataHandler = SceneController.sceneController.containerDataHandler;
        containerDataHandler.GetLocationsOfEntities(curScene);
        sceneController.ReconcileFogTiles();

        database._myVariables._playerLocationX = Tracker.ST.player.transform.position.x;
        database._myVariables._playerLocationY = Tracker.ST.player.transform.position.y;
        database._myVariables._playerLocationZ = Tracker.ST.player.transform.position.z;

        playerController = Tracker.ST.playerController;
        anim = playerController.anim;
        anim.SetFloat("MoveX", 0);
        anim.SetFloat("MoveY", 0);
        playerController.transform.position = new Vector3(database._myVariables._playerLocationX,
            database._myVariables._playerLocationY, -1);
        playerController.pos = Tracker.ST.player.transform.position;

        myCamera.transform.position = new Vector3(database._myVariables._playerLocationX + 0.5f,
            database._myVariables._playerLocationY + 0.25f, -25);
        playerController.walkCounter = -1;

        // partyMembers, allCharacterCC and allCharacterControllers are indexed by the same i. Dead
        // members are hidden, and living ones have sitting, sleeping and movement cleared.
        for (var i = 0; i < partyController.partyMembers.Count; i++)
            if (partyController.allCharacterCC[i].isDead)
            {
                partyController.partyMembers[i].SetActive(false);
            }
            else
            {
                partyController.allCharacterControllers[i].anim.SetBool("Sitting", false);
                partyController.allCharacterControllers[i].anim.SetBool("Sleeping", false);
                partyController.allCharacterControllers[i].anim.SetFloat("MoveX", 0);
                partyController.allCharacterControllers[i].anim.SetFloat("MoveY", 0);
            }

        if (Tracker.ST.uiController.campingToggle)
            Tracker.ST.uiController.ToggleCampingUI();

        Time.timeScale = 1;
        sceneController.playerIsReady = false;

        Tracker.ST.cameraController.ResetCameraToOriginalSize();

        // The zoom is clamped to 0.875–1.0 for combat, so a setting of 1.5 becomes 1.0 and 0.5
        // becomes 0.875.
        if (Tracker.ST.settingsController.trueZoomValue != 1)
            Tracker.ST.cameraController.ZoomToNewPositionInstant(
                Mathf.Clamp(Tracker.ST.settingsController.trueZoomValue, .875f, 1.0f));
    }

    /// <summary>
    /// Preloads, without activating, the overworld scene saved by LoadCombat.
    /// </summary>
    public void PreUnloadCombat()
    {
        levelToLoad = database._sceneName;
        preLoadlevelAsync(levelToLoad);
    }

    /// <summary>
    /// Restores the overworld after combat: torch, player and camera follow, party state, and what
    /// happens to the fought entity.
    /// </summary>
    public void UnloadCombat(bool fled)
    {
        Tracker.ST.uiController.loadingScreen.SetActive(true);
        dayNightController.secondsInDay = 450;
        Tracker.ST.playerController.abilityTicker = 10;

        foreach (Transform child in Tracker.ST.uiController.titlePopUpHolder.gameObject.transform)
            Destroy(child.gameObject);

        if (Tracker.ST.toggleLight.torchStatus)
        {
            Tracker.ST.toggleLight.torchAnimation.gameObject.SetActive(true);
            // The torch sits 0.3 up and 0.3 to the side the player faces, left when the sprite is
            // flipped.
            if (Tracker.ST.playerController.mySpriteRenderer.flipX)
                Tracker.ST.playerController.torchImage.transform.position = new Vector3(
                    Tracker.ST.player.transform.position.x - 0.3f, Tracker.ST.player.transform.position.y + 0.3f, 0);
            else
                Tracker.ST.playerController.torchImage.transform.position = new Vector3(
                    Tracker.ST.player.transform.position.x + 0.3f, Tracker.ST.player.transform.position.y + 0.3f, 0);
        }

        Tracker.ST.player.SetActive(true);
        camController.followTarget = Tracker.ST.player;

        // Party members are deactivated, their combat controller re-enabled and their inCombat
        // flag cleared.
        foreach (var party in partyController.partyMembers)
        {
            party.SetActive(false);
            party.GetComponent<CombatController>().enabled = true;
            party.GetComponent<EntityController>().inCombat = false;
        }

        var curScene = Parser.GetScene(database._lookupScene, database._sceneName);

        var removeIndex = -1;
        // Index of the fought enemy in the scene's entity lookup, or -1 if it is not there.
        removeIndex = curScene._lookup_entityNames.IndexOf(database._enemyToRemove);

        if (!gameVariables.myVariables.firstIntro)
        {
            // On a win, the entity is flagged removedAfterCombat. Entities whose name contains
            // "Spawned" are removed outright from both parallel lists.
            if (!Tracker.ST.gameVariables.justFled && !Tracker.ST.gameVariables.allDied)
            {
                if (removeIndex != -1)
                {
                    curScene._lookup_entities[removeIndex].removedAfterCombat = true;
                    if (curScene._lookup_entities[removeIndex]._lookup_entityName.Contains("Spawned"))
                    {
                        curScene._lookup_entityNames.RemoveAt(removeIndex);
                        curScene._lookup_entities.RemoveAt(removeIndex);
                    }
                }

                database._enemyToRemove = null;


                // Null entries are removed, and i is stepped back so the element shifted into slot
                // i is checked too.
                for (var i = 0; i < sceneController.allEntities.Count; i++)
                    if (sceneController.allEntities[i] == null)
                    {
                        sceneController.allEntities.RemoveAt(i);
                        i--;
                    }
            }
            else if (Tracker.ST.gameVariables.justFled && !Tracker.ST.gameVariables.allDied && removeIndex != -1)
            {
                for (var i = 0; i < gameVariables.monstersKilled.Count; i++)
                for (var j = 0; j < curScene._lookup_entities[removeIndex].mySpawnables.Count; j++)
                    if (curScene._lookup_entities[removeIndex].mySpawnables[j] ==
                        gameVariables.monstersKilled[i])
                    {
                        curScene._lookup_entities[removeIndex].mySpawnables.RemoveAt(j);
                        break;
                    }
            }
        }
        else
        {
            // During the first intro the return position is set to these fixed coordinates, and
            // the intro flag is cleared.
            database._myVariables._playerLocationX = -25;
            database._myVariables._playerLocationY = 74;
            database._myVariables._playerLocationZ = -1;
            gameVariables.myVariables.firstIntro = false;
        }

        // The position is restored only if the party did not all die. The camera is still moved to
        // the saved location either way.
        if (!Tracker.ST.gameVariables.allDied)
            Tracker.ST.player.transform.position = new Vector3(database._myVariables._playerLocationX,
                database._myVariables._playerLocationY, database._myVariables._playerLocationZ);
        playerController = Tracker.ST.playerController;
        anim = playerController.anim;
        anim.SetFloat("MoveX", 0);
        anim.SetFloat("MoveY", 0);

        playerController.pos = Tracker.ST.player.transform.position;
        myCamera.transform.position = new Vector3(database._myVariables._playerLocationX + 0.5f,
            database._myVariables._playerLocationY + 0.25f, -25);
        playerController.walkCounter = -1;

        playerController.enteringBattle = false;
        Time.timeScale = 1;
        sceneController.playerIsReady = false;

        // The flee flag is cleared last, after both branches above have read it.
        Tracker.ST.gameVariables.justFled = false;
    }

    /// <summary>
    /// Returns true when a UI raycast at the mouse position hits anything. If the mouse button is
    /// not held and a gamepad south or west flag at index 1 or 2 is set, it returns false without a
    /// raycast.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        if (!Input.GetMouseButton(0))
            if (Tracker.ST.keyMapperController.gpadSouth[1] || Tracker.ST.keyMapperController.gpadSouth[2] ||
                Tracker.ST.keyMapperController.gpadWest[1] || Tracker.ST.keyMapperController.gpadWest[2])
                return false;
            
        var eventDataCurrentPosition =
            new PointerEventData(EventSystem.current) {position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)};
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    /// <summary>
    /// Scene transition to explicit coordinates that skips the range, line-of-sight, door and item
    /// checks. The parameters shadow the fields of the same names, so the fields keep their values.
    /// </summary>
    public void TeleporTo(float playerNewLocX, float playerNewLocY, string levelName)
    {
        gameVariables.passThroughScene = true;

        if (loadingAsync) SceneController.sceneController.loadNewArea.async.allowSceneActivation = true;

        Tracker.ST.uiController.loadingScreen.SetActive(true);

        //Updates Storage, Heroes, and Kiosks on old Scene
        var thisScene = SceneController.sceneController.thisScene;
        containerDataHandler = SceneController.sceneController.containerDataHandler;
        containerDataHandler.GetLocationsOfEntities(thisScene);
        sceneController.ReconcileFogTiles();

        playerController.petController = null;


        loadlevelNonAsync(levelName);
        anim = Tracker.ST.playerController.anim;
        anim.SetFloat("MoveX", 0);
        anim.SetFloat("MoveY", 0);
        playerController.transform.position =
            new Vector3(playerNewLocX, playerNewLocY, Tracker.ST.player.transform.position.z);
        playerController.pos = Tracker.ST.player.transform.position;
        myCamera.transform.position = new Vector3(playerNewLocX + 0.5f, playerNewLocY + 0.25f, -25);
        playerController.walkCounter = -1;
        // The day/night type comes from this component's m_locationState, not from the destination
        // scene.
        dayNightController.SetSceneType(m_locationState.ToString());
        loadScene = true;
        sceneController.playerIsReady = true;

        camController.ReApplyRenderTexture();
    }

    /// <summary>
    /// Runs this exit from the location select menu. It clears highlights, hides the menu and
    /// destroys all menu children after the first three before calling OnMouseDown.
    /// </summary>
    public void ActivateOnMouseDown()
    {
        Tracker.ST.database.ResetHighlightButtons();
        uiController.locationSelectMenu.SetActive(false);

        // Counts down to index 3, so with 7 children indices 6, 5, 4 and 3 are destroyed and 0–2
        // remain.
        for (var i = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; i > 2; i--)
            Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(i).gameObject);

        OnMouseDown();
    }
}
