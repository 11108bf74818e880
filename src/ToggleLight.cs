/*
 * Runs the player's torch and the party camp. ToggleTorch flips the torch, picks light strength,
 * range and colour for the overworld, underground or other areas, and then has the hide and shadow
 * systems refresh. ToggleCampFire is the single entry for both starting and ending a camp: it
 * rejects blocking UI states, may first walk the player to a nearby rest spot through
 * RestOnceInPlace (which calls it again on arrival), hands inns to the party controller, and
 * otherwise seats party members on free tiles around the player. A successful seating starts
 * EngageCampfire, which lights the fire, reapplies the saved fire state through
 * ChangeCampfireState, assigns roles in SetCampValues and shows the camping UI; ending starts
 * DisengageCampfire, which restores movement, light, stealth and controls. The camping flag,
 * sittingTiles and the before-camp light and stealth flags carry state between these calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Holds inspector references to the player, party, scene, UI and time controllers; torchImage and
/// shadowingLight are overwritten in Awake from Tracker.ST, and most calls below reach other
/// systems through Tracker.ST or SceneController.sceneController rather than these fields.
/// </summary>
public class ToggleLight : MonoBehaviour {

    public GameObject torchImage;
    public SpriteRenderer torchRenderer;
    public SpriteRenderer torchGlow;
    public DayNightController dnController;
    public GameObject shadowingLight;
    public LightFlicker shadowLighFlicker;
    public GameObject player;
    public PlayerController playerController;

    public PartyController partyController;
    public SceneController sceneController;
    public UIController uiController;
    public TimeController timeController;


    /// <summary>
    /// True while the torch is lit; ToggleTorch inverts it on every call that gets past its guards,
    /// so a second call restores the previous state.
    /// </summary>
    public bool torchStatus;
    public bool alternateLightStatus;
    public AudioSource torchAudio;
    public SpriteRenderer torchAnimation;

    /// <summary>
    /// Images whose GameObjects are shown or hidden together at camp start according to the
    /// alumandrisFire variable.
    /// </summary>
    public List<Image> fireToggles;

    public List<Sprite> campSprites;

    float torchOffset;
    /// <summary>
    /// ToggleTorch writes these light parameters per area type and lit state, and Start seeds the
    /// unlit defaults.
    /// </summary>
    public float lightEnhancement;
    public float ambientLightEnhancement;
    public Color lightColor;
    public Color curseTorchColor;
    public float lightRange;
    public float torchLightRangeAdd;


    /// <summary>
    /// The campfire instance spawned from the Resources prefab; child 0 holds its Light, child 1 is
    /// faded out on disengage and child 3 is the flame sprite recoloured by ChangeCampfireState.
    /// </summary>
    public GameObject campFire;
    /// <summary>
    /// Decides whether a ToggleCampFire call starts or ends the camp; it turns true when seating
    /// succeeds and false only after DisengageCampfire's one-second wait.
    /// </summary>
    public bool camping;
    /// <summary>
    /// Candidate offsets around the rounded player tile, rebuilt at each camp start and shrunk as
    /// characters claim tiles.
    /// </summary>
    public List<Vector3> surroundingTiles;
    /// <summary>
    /// Offsets actually claimed, in the same order as the characters that claimed them, so index i
    /// pairs with party controller index i when the party walks to its seats.
    /// </summary>
    public List<Vector3> sittingTiles;


    /// <summary>
    /// Layers that block the seat linecast; set once in Awake.
    /// </summary>
    int ignoreMask;
    /// <summary>
    /// Culling masks for the shared shadowing light: the normal one is restored on disengage, and
    /// the campfire one, which also includes PlayerLayer, is applied in EngageCampfire.
    /// </summary>
    public int shadowingLightMask;
    public int shadowingCampfireMask;

    public float torchLight;


    public int daysToCamp;
    /// <summary>
    /// The running DisengageCampfire instance, stored before it is started so the coroutine object
    /// stays reachable.
    /// </summary>
    public IEnumerator disengageCamp;

    /// <summary>
    /// Survival skill is raised at camp start only when this is zero or below; EngageCampfire then
    /// sets it back to 20.
    /// </summary>
    public float gainSurvivalTimer;

    /// <summary>
    /// When true, ToggleTorch skips its dialogue, clicking, stash and alert checks.
    /// </summary>
    public bool avoidConditions;

    /// <summary>
    /// Torch state captured when a camp begins, or taken from the saved _torchStatus on an instant
    /// spread; DisengageCampfire turns the torch off again if this is false.
    /// </summary>
    public bool lightStatusBeforeCamp;
    /// <summary>
    /// Set only when the player was hidden at camp start, and cleared after DisengageCampfire
    /// re-enters stealth.
    /// </summary>
    public bool stealthStatusBeforeCamp;

    [Header("Tiredness")]
    public Text tiredText;
    /// <summary>
    /// Tiredness recorded at the start of every ToggleCampFire call, including calls that return
    /// early.
    /// </summary>
    public float tiredAtCampStart;

    /// <summary>
    /// Camp scenery groups: a normal camp activates all but index 2, while an inn activates only
    /// index 2.
    /// </summary>
    public List<GameObject> campGroups = new List<GameObject>();



    /// <summary>
    /// When false, ChangeCampfireState applies the fire state silently; EngageCampfire clears it
    /// only around its own call, so changes made at other times still show the pop-up and sounds.
    /// </summary>
    public bool campPopUp = true;
    

    /// <summary>
    /// Resolves layer masks and shared references before any Start runs, so Start's prints and
    /// later light calls find torchImage and shadowingLight already set.
    /// </summary>
    private void Awake()
    {
        shadowingLightMask = LayerMask.GetMask("Shadowcaster", "Lighting", "CastShadowsFade");
        shadowingCampfireMask = LayerMask.GetMask("Shadowcaster", "Lighting", "PlayerLayer", "CastShadowsFade");

        torchImage = Tracker.ST.torchImage.gameObject;

        shadowingLight = Tracker.ST.shadowingLightObj;

        ignoreMask = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling", "Gates", "Holding", "ExitLayers", "HeroBlocker");

    }

    // Use this for initialization
    void Start () {
        // Start seeds the unlit defaults of enhancement 1.5, range 10 and the scene's no-torch
        // colour, with no ambient boost.
        print(torchImage.name);
        print(torchImage.transform.parent.name);

        lightEnhancement = 1.5F;
        lightRange = 10.0f;
        lightColor = SceneController.sceneController.noTorchColor;
        ambientLightEnhancement = 0.0F;
    }

    /// <summary>
    /// Flips torchStatus and sets light strength, range and colour for the current area; playSound
    /// only matters when lighting. Example: lighting in the overworld gives enhancement 4.35 and
    /// range 4, underground 1.35 and 5.5, and anywhere else 0.55 and 6.
    /// </summary>
    public void ToggleTorch(bool playSound = false)
    {
        // Player-driven toggles are blocked during dialogue, while all clicking is disabled or
        // while the stash is open; an open alert is cycled but does not block the toggle.
        if (avoidConditions == false) 
        {
        if (SceneController.sceneController.dialogueOpen) return;
        if (SceneController.sceneController.disableAllClicking) return;
        if (Tracker.ST.uiController.stashIsOpen) return; // Added so player can't toggle the movelight when stash is open
        if (Tracker.ST.uiController.alertController.gameObject.activeSelf) Tracker.ST.uiController.alertController.ClickCycle();
        }

        print(torchStatus);
        torchStatus = !torchStatus;




        if (torchStatus == true)
        {


            torchLight = -20;
            torchAudio.enabled = true;

            if (playSound) Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.campSounds[2], 0.2F * Tracker.ST.settingsController.masterSoundVolume);

            torchAnimation.gameObject.SetActive(true);

            // The area is chosen from dnController in a fixed order: the overworld first, then
            // underground, otherwise the remaining case.
            if (dnController.overWorld == true)
            {
                lightEnhancement = 4.35F;
                lightRange = 4.0f;
                lightColor = SceneController.sceneController.torchColor;
            }
            else if (dnController.underGround == true)
            {
                lightEnhancement = 1.35F;
                lightRange = 5.5f;
                lightColor = SceneController.sceneController.torchColor;
            }
            else
            {
                lightEnhancement = 0.55F;
                lightRange = 6.0f;
                lightColor = SceneController.sceneController.torchColor;
            }

            // In the lit state the light position's z becomes 0.1 before it is copied to the
            // shared shadowing light.
            Tracker.ST.playerController.anim.SetBool("TorchOn", true);
            Tracker.ST.playerController.lightPos[2] = 0.1F;
            Tracker.ST.shadowingLight.transform.localPosition = Tracker.ST.playerController.lightPos;

        }
        else if (torchStatus == false)
        {
            torchLight = 10;
            torchAudio.enabled = false;
            torchAnimation.gameObject.SetActive(false);

            // The unlit overworld case uses a fixed bluish colour and leaves the light position's
            // z as it is; the other two cases use the scene's no-torch colour, lower z to -2.5,
            // and differ only in enhancement (0.45 outside underground, 0.3 underground).
            if (dnController.overWorld == true)
            {
                lightEnhancement = 1.6F;
                lightRange = 4.0f;
                lightColor = new Color(0.53F, 0.53F, 1.0F, 1.0F);
            }
            else if (dnController.underGround == false)
            {
                lightEnhancement = 0.45F;
                lightRange = 5.5f;
                lightColor = SceneController.sceneController.noTorchColor;
                Tracker.ST.playerController.lightPos[2] = -2.5F;
            }
            else if(dnController.underGround == true)
            {
                lightEnhancement = 0.3F;
                lightRange = 5.5f;
                lightColor = SceneController.sceneController.noTorchColor;
                Tracker.ST.playerController.lightPos[2] = -2.5F;
            }


            Tracker.ST.shadowingLight.transform.localPosition = Tracker.ST.playerController.lightPos;
            Tracker.ST.playerController.anim.SetBool("TorchOn", false);

        }

        // Runs after the light values change so the hide value and the shadow controller's light
        // list reflect the new torch state.
        playerController.myEntityController.CalulateHideValue(true);
        Tracker.ST.shadowController.FindLights();

    }
   
    /// <summary>
    /// One call both starts and ends a camp, depending on camping. It returns early for blocking UI
    /// states, an open character list (which it closes instead), a walk to a rest spot, water under
    /// the player, and scenes whose camp status is None or Inn.
    /// </summary>
    public void ToggleCampFire()
    {
        tiredAtCampStart = Tracker.ST.gameVariables.myVariables.tiredness;

        print("Toggling Campfire");
        print("Campfire State: " + camping.ToString());
       
        // Each blocking state returns before any camp state changes, so camping is left as it was.
        if (SceneController.sceneController.dialogueOpen)
        {
            print("dialogueOpen");
            return;
        }
        else if (SceneController.sceneController.searching)
        {
            print("searching");
            return;
        }
        else if (SceneController.sceneController.disableAllClicking)
        {
            print("disableAllClicking");
            return;
        }
        else if (Tracker.ST.uiController.stashIsOpen)
        {
            print("stashOpen");
            return;
        }

        // A populated player button holder means a character list is open; this call only closes
        // it, retargets the highlighter among camping buttons 24 to 26 and returns without
        // toggling the camp.
        if (Tracker.ST.uiController.playerButtonHolder.transform.childCount > 0)
        {
            // The highlighter position is saved before the UI calls and put back before the
            // nearest-button search.
            Vector3 buttonHighlighterPos = Tracker.ST.buttonHighlighter.gameObject.transform.position;

            Tracker.ST.uiController.SetRoleViaJoystick();
            Tracker.ST.uiController.ClearPlayerButtons();
            SetCampingHighlightButtons();

            List< GameObject> campingButtons = new List<GameObject>();
            campingButtons.Add(Tracker.ST.buttonLists.campingButtons[24]);
            campingButtons.Add(Tracker.ST.buttonLists.campingButtons[25]);
            campingButtons.Add(Tracker.ST.buttonLists.campingButtons[26]);
            Tracker.ST.buttonHighlighter.gameObject.transform.position = buttonHighlighterPos;

            if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.FindNearestButton(campingButtons);
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                }
            }

            print("Closing character list");
            return;
        }

        // Camping does not keep stealth: the player is unhidden, and on a start this is remembered
        // so DisengageCampfire can hide them again.
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            if (!camping) stealthStatusBeforeCamp = Tracker.ST.playerController.myEntityController.entityState.hidden;
            Tracker.ST.playerController.ToggleStealth(false);
        }

        // Before a start, each child of the scene's other-objects transform whose name contains
        // RestSpot is checked; the part of its name after the first '/', passed through
        // GF.FixParse, is the reach within which the player is walked to that spot.
        if (!camping)
        {
            lightStatusBeforeCamp = torchStatus;
            print("camping is false");
            if (SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.otherObjectsTransform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(i).name.Contains("RestSpot"))
                    {
                        string[] str = SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(i).name.Split('/');
                        print(str);
                        float dist = Vector2.Distance(Tracker.ST.player.transform.position, SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(i).transform.position);
                        // dist != 0 matters: RestOnceInPlace calls ToggleCampFire again once the
                        // player stands exactly on the spot, where this test fails, so the second
                        // call falls through to normal camping instead of walking again.
                        if (dist <= GF.FixParse(str[1]) && dist != 0)
                        {
                            Tracker.ST.partyController.spreading = true;
                            Tracker.ST.playerController.TimelineMove(SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(i).transform.position);
                            StartCoroutine(RestOnceInPlace(SceneController.sceneController.containerDataHandler.otherObjectsTransform.GetChild(i).transform.position));
                            Tracker.ST.uiController.ClearPlayerButtons();

                            return;
                        }
                    }

                }
            }
        }

        print("1");
        // CheckTileType stores the surface of the player's tile in surfaceType; a water tile
        // cancels the camp with a pop-up.
        playerController.myEntityController.CheckTileType(Tracker.ST.player.transform.position);
        if (playerController.myEntityController.surfaceType == "water")
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Too Wet", Tracker.ST.player.transform, Vector3.zero, 1, 1f, Color.yellow, Color.black, true, false, 0, false, PopTextLocs.OABOVE, true));
            Tracker.ST.partyController.spreading = false;
            Tracker.ST.uiController.ClearPlayerButtons();

            return;
        }

        print("2");

        if (Tracker.ST.uiController.alertController.gameObject.activeSelf) Tracker.ST.uiController.alertController.ClickCycle();

        // From here the toggle goes ahead: skill buttons are destroyed, casting is cancelled and
        // time stops advancing.
        foreach (Transform t in uiController.skillAbilitySpellButtonHolder)
        {
            Destroy(t.gameObject);
        }
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        Tracker.ST.timeController.timeAdvancing = false;

        print("4");
        // Inns neither spawn a fire nor seat the party: a start shows only camp group 2 and hands
        // over to StayAtInn, passing whether the game was saved in camp, and an end runs
        // ReturnToGroupFromInnRest; camping itself is not set in this branch.
        if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
        {
            print("5");
            if (!camping)
            {
              
                print("6");
                for (int i = 0; i < campGroups.Count; i++)
                {
                    campGroups[i].SetActive(false);
                }
                campGroups[2].SetActive(true);
                if (!Tracker.ST.gameVariables.myVariables.savedInCamp)
                {
                    Tracker.ST.partyController.StayAtInn(false);
                }
                else
                {
                    Tracker.ST.partyController.StayAtInn(true);
                }

    
                Tracker.ST.uiController.ClearPlayerButtons();

                return;
            }
            else
            {
                print("7");
                StartCoroutine(partyController.ReturnToGroupFromInnRest());
                Tracker.ST.database.ResetHighlightButtons();
                Tracker.ST.uiController.ClearPlayerButtons();

                return;
            }
        }
        else if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "None")
        {
            // A camp status of None means camping is not allowed here; the call ends after
            // clearing the player buttons.
            Tracker.ST.uiController.ClearPlayerButtons();
            return;
        }


        print("8");
        // A normal camp uses the inverse of the inn layout, with every group on except index 2.
        for (int i = 0; i < campGroups.Count; i++)
        {
            campGroups[i].SetActive(true);
        }
        campGroups[2].SetActive(false);

        sceneController = SceneController.sceneController;
        sceneController.campingTimeSpeed = 1;
        foreach (Image fireToggle in fireToggles)
        {
            fireToggle.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.alumandrisFire);
        }

        print("TimeScale set to 1 at toggleCmapfire");
        // The time scale is forced back to 1 for both starting and ending, so the camp transition
        // always runs at normal speed.
        Time.timeScale = 1f;
        if (!camping)
        {
            print("camping was false");
            uiController.aFloatingMenuIsOpen = true;

            // The eight neighbours are listed top row left to right, then left and right of
            // centre, then the bottom row; characters claim them in this order.
            surroundingTiles.Clear();
            surroundingTiles.Add(new Vector3(-1, 1, 0));
            surroundingTiles.Add(new Vector3(0, 1, 0));
            surroundingTiles.Add(new Vector3(1, 1, 0));
            surroundingTiles.Add(new Vector3(-1, 0, 0));
            surroundingTiles.Add(new Vector3(1, 0, 0));
            surroundingTiles.Add(new Vector3(-1, -1, 0));
            surroundingTiles.Add(new Vector3(0, -1, 0));
            surroundingTiles.Add(new Vector3(1, -1, 0));


            sittingTiles.Clear();
            // Saved sitting indices are created if missing; a normal start clears them, while an
            // instant spread keeps them because they supply the seat positions used further down.
            if(Tracker.ST.gameVariables.myVariables.sittingIndexX == null) Tracker.ST.gameVariables.myVariables.sittingIndexX = new List<float>();
            if(Tracker.ST.gameVariables.myVariables.sittingIndexY == null) Tracker.ST.gameVariables.myVariables.sittingIndexY = new List<float>();

            if (Tracker.ST.partyController.instantSpread == false)
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexX.Clear();
                Tracker.ST.gameVariables.myVariables.sittingIndexY.Clear();
            }
            else
            {
                lightStatusBeforeCamp = Tracker.ST.gameVariables.myVariables._torchStatus;
            }

            // The centre is the player position rounded to whole tiles with z -1; for example
            // (4.6, -2.3) becomes (5, -2, -1).
            Vector3 centerPos = new Vector3(Mathf.RoundToInt(player.transform.position.x), Mathf.RoundToInt(player.transform.position.y), -1);

            Tracker.ST.partyController.campPlacement.Clear();

            print("a");
            // Each character takes the first neighbour whose linecast from the centre hits nothing
            // in ignoreMask and whose surface is not water, unless the character flies. The
            // claimed offset is removed so later characters skip it. Example: with (-1,1,0)
            // blocked, the first character takes (0,1,0); the second retries (-1,1,0), still
            // blocked, and takes (1,1,0).
            foreach (EntityController ec in partyController.allCharacterControllers)
            {
                print("b");
                if (ec.actionAlert != null) Destroy(ec.actionAlert);
                for (int i = 0; i < surroundingTiles.Count; i++)
                {
                    print(i);
                    // CheckTileType overwrites the character's surfaceType with the candidate
                    // tile's surface; it is set back to the centre tile once a seat is found.
                    ec.CheckTileType(centerPos + surroundingTiles[i]);
                    RaycastHit2D hit = Physics2D.Linecast(centerPos, centerPos + surroundingTiles[i], ignoreMask);
                    print("Surface type: " + ec.surfaceType);
                    if (hit.collider == null)
                    {
                        if (ec.surfaceType != "water" || ec.entityStats.isFlying)
                        {
                            print(surroundingTiles[i]);
                            Tracker.ST.partyController.campPlacement.Add(surroundingTiles[i]);
                            sittingTiles.Add(surroundingTiles[i]);
                            surroundingTiles.RemoveAt(i);
                            ec.combatController.enabled = false;
                            ec.entityStats._ItemWeapon.SetActive(false);
                            // Characters not following the player, and dead ones, are put on the
                            // centre at once so their walk to the seat starts from there.
                            if (!ec.followingPlayer || ec.combatController.isDead) ec.transform.position = centerPos;
                            print("Clear");
                            ec.CheckTileType(centerPos);
                            break;
                        }
                    }
                    if (hit.collider != null)
                    {
                        print(hit.collider.name);
                    }
                }
            }


            // An instant spread disables the combat controller and hides the weapon for every
            // party member by index, whatever the seat search found.
            if (Tracker.ST.partyController.instantSpread)
            {
                for (int i = 0; i < partyController.partyMembers.Count; i++)
                {

                    partyController.allCharacterCC[i].enabled = false;
                    partyController.allCharacterStats[i]._ItemWeapon.SetActive(false);

                }
            }

            // Seating goes ahead only if every party member got a tile, e.g. a party of four needs
            // four of the eight neighbours free; an instant spread skips this check because it
            // uses saved seats.
            if (partyController.partyMembers.Count == sittingTiles.Count || Tracker.ST.partyController.instantSpread)
            {
                // The shrunk collider and combatSafety of 20 last through the spreading phase
                // until EngageCampfire sets them to 3x3 and 0.
                playerController.myCollider.size = new Vector2(0, 0); //Turn off hitbox for spell target = better sight (So enemies can see you)
                playerController.combatSafety = 20.0f;

                if (shadowingLight == null) shadowingLight = Tracker.ST.shadowingLightObj;

                print("Found seats for the entire party");
                MusicController musicController = sceneController.musicController;
                musicController.swapMusic = true;
                musicController.PlayCampingMusic();

                Vector3 spawnPos = new Vector3(Mathf.RoundToInt(player.transform.position.x), Mathf.RoundToInt(player.transform.position.y), 0.05f);
                // The fire sits on the rounded tile at z 0.05; EngageCampfire spawns the same
                // prefab again only if this instance is gone by then.
                GameObject campGameObject = Resources.Load("Prefabs/Effects/campfire_1-1") as GameObject;
                campFire = Instantiate(campGameObject, spawnPos, Quaternion.identity);
                campFire.name = campGameObject.gameObject.name;
                print("Instantiated campfire: " + campFire.name);
                print(sceneController.sceneName);
                Tracker.ST.cameraController.cameraMoveSpeed = 3;





                partyController.spreading = true;
                // StartCoroutine runs EngageCampfire synchronously up to its first yield, so its
                // outliner, buff and joystick cleanup happens before the role flags and camping
                // are set below.
                StartCoroutine(EngageCampfire());

                for(int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
                {
                    // A dead music player is dropped and musicIndex set to 9999, which
                    // SetCampValues treats as having no music player; the remaining role holders
                    // get tending, watching or playingMusic on their controllers.
                    if (Tracker.ST.uiController.musicPlayer == Tracker.ST.partyController.partyMembers[i] && Tracker.ST.partyController.allCharacterCC[i].isDead)
                    {
                        Tracker.ST.uiController.musicPlayer = null;
                        Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
                    }

                    if (Tracker.ST.uiController.firstAider == Tracker.ST.partyController.partyMembers[i])
                    {
                        Tracker.ST.partyController.allCharacterControllers[i].entityState.tending = true;
                    }
                    if (Tracker.ST.uiController.keepWatcher == Tracker.ST.partyController.partyMembers[i])
                    {
                        Tracker.ST.partyController.allCharacterControllers[i].entityState.watching = true;
                    }

                    if (Tracker.ST.uiController.musicPlayer == Tracker.ST.partyController.partyMembers[i])
                    {
                        Tracker.ST.partyController.allCharacterControllers[i].entityState.playingMusic = true;
                    }
                }

                // The player's sprite, temporary light, shadow and mask are hidden while party
                // members are activated at their seats; DisengageCampfire turns them back on.
                playerController.mySpriteRenderer.enabled = false;
                if (playerController.tempLight) playerController.tempLight.SetActive(false);
                playerController.myShadowSpriteRenderer.enabled = false;
                playerController.mySpriteMask.enabled = false;

 
                camping = true;
                shadowLighFlicker.minIntensity = 0.5f;
                shadowLighFlicker.maxIntensity = 5.0f;
                shadowLighFlicker.smoothing = 4;

                shadowingLight.transform.localPosition = new Vector3(0, 0, -0.3f);
                print("CAMPFIRE!");

                sceneController.clickingDeactivated = true;
                // Hand and map line-up buttons follow their enabled flags, while the camp button
                // at index 2 stays hidden until EngageCampfire shows it again if campEnabled.
                uiController.ToggleButtonLineup();

                if (Tracker.ST.gameVariables.myVariables.handEnabled)
                {
                    Tracker.ST.uiController.buttonLineUp[3].SetActive(true);
                }
                if (Tracker.ST.gameVariables.myVariables.mapEnabled)
                {
                    Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
                }
                Tracker.ST.uiController.buttonLineUp[2].SetActive(false);

                // Walks each seated member to the centre plus its claimed offset, or to its saved
                // sitting index on an instant spread, where it is also placed immediately.
                for (int i = 0; i < sittingTiles.Count; i++)
                {
                    partyController.allCharacterControllers[i].followingPlayer = false;
                    partyController.partyMembers[i].SetActive(true);
                    EntityController ec = partyController.allCharacterControllers[i];
                    ec.enabled = true;
                    if (Tracker.ST.partyController.instantSpread == false)
                    {
                        ec.pos = centerPos + sittingTiles[i]; //Pos to objective

                    }
                    else
                    {
                        ec.pos.x = Tracker.ST.gameVariables.myVariables.sittingIndexX[i];
                        ec.pos.y = Tracker.ST.gameVariables.myVariables.sittingIndexY[i];
                        ec.pos.z = -1.0F;
                    }
                    ec.waitCounter = 500000;
                    ec.animDelay = 1;
                    ec.anim.SetFloat("MoveX", 1);
                    ec.anim.SetFloat("AnimalWalkSpeed", ec.walkAnimSpeed);
                    // Speed grows with distance: walkSpeed 2 and a seat 2 units away give 2 * 2 *
                    // 0.75 = 3, while a seat 1 unit away gives 1.5.
                    ec.animalMoveSpeed = ec.walkSpeed * (Vector2.Distance(ec.transform.position, ec.pos) * 0.75f);
                    ec.anim.SetBool("Constantly_Idling", false);
                    ec.CheckFlip(ec.pos.x, ec.transform.position.x);

                    ec.currentlyMoving = true;
                    ec.CheckTileType(ec.pos);

                    if (Tracker.ST.partyController.instantSpread)
                    {
                        ec.transform.position = ec.pos;
                    }
                }

                Tracker.ST.playerOverlay.gameObject.SetActive(false);

                Tracker.ST.torchImage.enabled = false;
                torchAnimation.gameObject.SetActive(false);



                // Camp start calls this with 30 and true; DisengageCampfire later calls it with 9
                // and false.
                sceneController.ToggleEnemiesWithinDistance(30, true);

                Tracker.ST.gameVariables.tutorialObject = Tracker.ST.uiController.campCenter;


            }
            else
            {
                // When there are not enough free neighbours, spreading and the floating-menu flag
                // set earlier in this call are reset, and camping stays false.
                print("Sitting Tiles Count: " + sittingTiles.Count);
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Not Enough Room", Tracker.ST.player.transform, Vector3.zero, 1, 1f, Color.yellow, Color.black, true, false, 0, false, PopTextLocs.OABOVE, true));
                Tracker.ST.partyController.spreading = false;
                Tracker.ST.uiController.ClearPlayerButtons();
                uiController.aFloatingMenuIsOpen = false;

                return;

            }
        }
        else if (camping)
        {


            // Ending: time stops, and the hand button moves back to the slot of line-up button 7
            // after EngageCampfire had moved it to slot 6.
            Tracker.ST.timeController.StopAdvance();


            Tracker.ST.torchImage.enabled = false;
            torchAnimation.gameObject.SetActive(false);



            Tracker.ST.cameraController.cameraMoveSpeed = 10 * 1;

            uiController.buttonLineUp[3].transform.position = uiController.buttonLineUp[7].transform.position;

            uiController.ToggleCampingUI();


            // The music player is seated and PlayMusicCharacter is called with false before the
            // others get up.
            if (uiController.musicPlayer != null)
            {
                uiController.musicPlayer.GetComponent<EntityController>().anim.SetBool("Sitting", true);
                Tracker.ST.timeController.PlayMusicCharacter(uiController.musicPlayer, false);
            }

        

            // Each seated member is sent back to the fire at plain walkSpeed with Sitting and
            // Sleeping cleared; the fire's flame sprite, sound fade and light are switched off
            // inside the same loop.
            for (int i = 0; i < sittingTiles.Count; i++)
            {
                EntityController ec = partyController.partyMembers[i].GetComponent<EntityController>();
                ec.enabled = true;
                ec.pos = campFire.transform.position; //Pos to objective
                ec.waitCounter = 500000;
                ec.animDelay = 1;
                ec.anim.SetFloat("MoveX", 1);
                ec.anim.SetBool("Sitting", false);
                ec.anim.SetBool("Sleeping", false);
                ec.animalMoveSpeed = ec.walkSpeed;
                ec.currentlyMoving = true;
                campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().enabled = false;
                Tracker.ST.soundController.newFadeTriggered = true;
                StartCoroutine(Tracker.ST.soundController.FadeOutSound(campFire.GetComponent<AudioSource>(), 0.0F, 0.3f, true, false));
                campFire.transform.GetChild(0).GetComponent<Light>().enabled = false;
                ec.CheckTileType(ec.pos);
            }

           
            uiController.buttonLineUp[2].SetActive(false);
            uiController.buttonLineUp[3].SetActive(false);
            uiController.buttonLineUp[5].SetActive(false);
     

            tiredText.transform.parent.gameObject.SetActive(false);
            

            // The coroutine is stored before it starts, so disengageCamp refers to this run.
            disengageCamp = DisengageCampfire();
            StartCoroutine(disengageCamp);
           

            // Role flags are cleared for every party member, whoever held a role.
            for(int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                Tracker.ST.partyController.allCharacterControllers[i].entityState.tending = false;
                Tracker.ST.partyController.allCharacterControllers[i].entityState.watching = false;
                Tracker.ST.partyController.allCharacterControllers[i].entityState.sleeping = false;
                Tracker.ST.partyController.allCharacterControllers[i].entityState.playingMusic = false;
            }
            Tracker.ST.database.ResetHighlightButtons();

        }
        Tracker.ST.uiController.ClearPlayerButtons();
    }
   
    /// <summary>
    /// Second half of a camp start, split by waits: one frame, then one second before lighting and
    /// one before seating, with both seconds skipped on an instant spread. It lights the fire and
    /// torch, checks traps at members' positions, seats the party, applies roles and camp UI, and
    /// restores the player's collider and combat safety.
    /// </summary>
    public IEnumerator EngageCampfire()
    {


        for (int i = 0; i < Tracker.ST.playerController.myEntityController.extraOutliners.Count; i++)
        {
            if (Tracker.ST.playerController.myEntityController.extraOutliners[i] != null)
            { 
                Destroy(Tracker.ST.playerController.myEntityController.extraOutliners[i].gameObject);
            }
        }
        Tracker.ST.playerController.myEntityController.extraOutliners.Clear();
        Tracker.ST.playerController.myEntityController.outlinerSpriteRenderer.gameObject.SetActive(false);


        Tracker.ST.partyController.SetCharacterBuffPositions(false);



        Tracker.ST.uiController.ToggleJoystick(false);
        Tracker.ST.uiController.iaJoyStick.SetActive(false);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(false);

        // Waiting until the end of the frame lets ToggleCampFire finish setting camping and the
        // seat destinations first.
        yield return new WaitForEndOfFrame();

        if(campFire == null)
        {
          Vector3 spawnPos = new Vector3(Mathf.RoundToInt(player.transform.position.x), Mathf.RoundToInt(player.transform.position.y), 0.05f);
          GameObject campGameObject = Resources.Load("Prefabs/Effects/campfire_1-1") as GameObject;
          campFire = Instantiate(campGameObject, spawnPos, Quaternion.identity);
          campFire.name = campGameObject.gameObject.name;
        }


        print("EngageCampfire");
        // The saved fire state is reapplied with campPopUp off, so entering the camp does not play
        // the pop-up and sounds.
        campPopUp = false;
        ChangeCampfireState(Tracker.ST.gameVariables.myVariables.campfireState);
        campPopUp = true;

        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            Tracker.ST.partyController.allCharacterControllers[i].CheckFlip(Tracker.ST.partyController.allCharacterControllers[i].pos.x, Tracker.ST.partyController.partyMembers[i].transform.position.x);
        }

        uiController.buttonLineUp[3].transform.position = uiController.buttonLineUp[6].transform.position;
        



        partyController.spreading = true;
        playerController.myRimLighting.gameObject.SetActive(false);
        playerController.StopPlayerMovement(true, false);

        uiController.campLeader = partyController.partyMembers[0];
        // survivalBonus comes from the party's shared Survival skill.
        partyController.survivalBonus = partyController.GetSharedSkill(null, "Survival", false, false);
        if (gainSurvivalTimer <= 0)
        {
            Tracker.ST.leveler.IncreasePartySkill(partyController.partyMembers, partyController.AssessPartyLevel(false), "Survival", 1);
            gainSurvivalTimer = 20;
        }
        // The leader's display name is wrapped in a rich-text colour tag for the log book.
        Tracker.ST.messageQueuer.logBook.Add("<color=#fff4c2>" + partyController.allCharacterStats[0].displayName + "</color> prepared camp");

        sceneController.campingTimeSpeed = 1;

        // The torch image is parked 0.2 below the fire and keeps its own z.
        torchImage.transform.position = new Vector3(campFire.transform.position.x, campFire.transform.position.y - 0.2f, torchImage.transform.position.z);

        if (Tracker.ST.partyController.instantSpread == false)
        {
            yield return new WaitForSeconds(1f);

        }

        // ToggleTorch inverts torchStatus, so calling it while the torch is off lights it, without
        // sound; DisengageCampfire uses lightStatusBeforeCamp to undo this.
        if (!torchStatus)
        {
            ToggleTorch(false);
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.campSounds[2], 0.3F * Tracker.ST.settingsController.masterSoundVolume);

        AudioSource campSound = campFire.GetComponent<AudioSource>();

        // The campfire mask adds PlayerLayer to the shadowing light until DisengageCampfire
        // restores shadowingLightMask.
        Tracker.ST.shadowingLight.cullingMask = shadowingCampfireMask;


        if (campFire.transform.childCount > 3) campFire.transform.GetChild(3).GetComponent<SpriteRenderer>().enabled = true;
        if (campSound != null)
        {
            campSound.Play();
            // The clip volume is scaled by the music volume after Play starts; newFadeTriggered is
            // set before the fade begins, as in the ending branch.
            campSound.volume = campSound.volume * Tracker.ST.settingsController.masterMusicVolume;
        }
        Tracker.ST.soundController.newFadeTriggered = true;
        StartCoroutine(Tracker.ST.soundController.FadeOutSound(campSound, 0.4F, 0.25f, false, false));
        campFire.transform.GetChild(0).GetComponent<Light>().enabled = true;


        Tracker.ST.torchImage.enabled = false;
        torchAnimation.gameObject.SetActive(false);

        timeController.enabled = true;
        timeController.ToggleTimeButtons(true, -1);

        if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
        {
            Tracker.ST.toggleLight.campGroups[2].SetActive(true);
        }

        timeController.sceneController = SceneController.sceneController;



        print("Before trap Check");
        // Triggers are walked from the end. For each trap-linked trigger, party members are tested
        // in order, and the inner loop stops at the first member for which CheckTrigger returns
        // true, so each trigger is handled at most once here.
        for(int i = SceneController.sceneController.nearbyTriggerController.Count - 1; i > -1; i--)
        {
            if(SceneController.sceneController.nearbyTriggerController[i]) if(SceneController.sceneController.nearbyTriggerController[i].trapLink)
                {
                    for(int f = 0; f < partyController.partyMembers.Count; f++)
                    {
                        if (Tracker.ST.playerController.CheckTrigger(SceneController.sceneController.nearbyTriggerController[i], partyController.partyMembers[f].transform.position)) break;
                    }
                }
            
        }
        print("After trap Check");

        if (Tracker.ST.partyController.instantSpread == false)
        {
            yield return new WaitForSeconds(1f * 1);

        }

        print("After yield 1");

        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            EntityController ec = partyController.allCharacterControllers[i];
            ec.CheckFlip(campFire.transform.position.x, partyController.partyMembers[i].transform.position.x);
            partyController.allCharacterStats[i].myBuffer.SetActive(false);

        }

        // Roles, seating and interest are set only after the party has had time to reach its
        // seats; this ToggleCampingUI call pairs with the one in ToggleCampFire's ending branch.
        SetCampValues();
        Tracker.ST.timeController.SitCharacters();
        partyController.GenerateInterest();

        uiController.ToggleCampingUI();


        uiController.joyStick.SetActive(false);
        uiController.joyStickButton.SetActive(true);
        uiController.iaJoyStick.SetActive(false);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(false);



        if (Tracker.ST.gameVariables.myVariables.campEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
        }

        if (Tracker.ST.gameVariables.myVariables.handEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[3].SetActive(true);
        }
        if (Tracker.ST.gameVariables.myVariables.mapEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
        }

        // First-time camping tip: tooltipNum moves forward by one but is clamped to the last
        // alert, e.g. 0 with one alert in the list stays 0; the aid and watch buttons get a
        // blinker.
        if (Tracker.ST.database._myVariables.firstCamping)
        {
            uiController.ActivateTooltipButton();
            Tracker.ST.messageQueuer.tooltipAlerts.Add("While camping, Tap on Characters to speak to them.");
            uiController.tooltipNum = Mathf.Clamp(uiController.tooltipNum + 1, 0, Tracker.ST.messageQueuer.tooltipAlerts.Count - 1);
            Tracker.ST.database._myVariables.firstCamping = false;
            uiController.firstAidButton.gameObject.AddComponent<ButtonBlinker>();
            uiController.keepWatchButton.gameObject.AddComponent<ButtonBlinker>();

        }

        playerController.myCollider.size = new Vector2(3, 3);
        playerController.combatSafety = 0.0f; //You're not protected while cambing

        partyController.spreading = false;
        // instantSpread is cleared here, so it affects only one camp start.
        if (partyController.instantSpread)
        {

            Tracker.ST.playerController.combatSafety = 0;
            partyController.instantSpread = false;
        }
        Tracker.ST.gameVariables.myVariables.savedInCamp = false;


        if (Tracker.ST.gameVariables.myVariables.tiredness < 0.25f)
        {
            tiredText.text = "Refreshed";
        }
        else if (Tracker.ST.gameVariables.myVariables.tiredness < 0.5f)
        {
            tiredText.text = "Rested";
        }
        else if (Tracker.ST.gameVariables.myVariables.tiredness < 0.75f)
        {
            tiredText.text = "Tired";
        }
        else if (Tracker.ST.gameVariables.myVariables.tiredness <= 1.0f)
        {
            tiredText.text = "Sleepy";
        }

        // Example: tiredness 0.374 gives 37, shown as Recovery Rate: 37%; values above 1 show 100%
        // and negatives show 0%.
        tiredText.text = "Recovery Rate: " + Mathf.Clamp(Mathf.RoundToInt(Tracker.ST.gameVariables.myVariables.tiredness * 100), 0, 100).ToString() + "%";

        // The panel is shown only when the tiredness setting is above zero, and never at an inn.
        if(Tracker.ST.settingsController.tiredValue > 0) tiredText.transform.parent.gameObject.SetActive(true);
        if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
        {
            tiredText.transform.parent.gameObject.SetActive(false);
        }

        SetCampingHighlightButtons();
    }

    /// <summary>
    /// Undoes the camp in two steps. At once it hides the camp centre's third child, moves the
    /// torch image beside the player, clears interest and switches back to the day or night music;
    /// after one second it restores the light mask, party following, player visuals, controls, and
    /// the torch and stealth state from before the camp.
    /// </summary>
    public IEnumerator DisengageCampfire()
    {     
        Tracker.ST.uiController.campCenter.transform.parent.GetChild(2).gameObject.SetActive(false);


        partyController.spreading = true;
        Tracker.ST.torchImage.enabled = false;

        if (playerController.mySpriteRenderer.flipX)
        {
            // The torch sits 0.3 up and 0.3 to the side the player faces, left when the sprite is
            // flipped; e.g. an unflipped player at (2, 5) puts it at (2.3, 5.3, 0).
            torchImage.transform.position = new Vector3(player.transform.position.x - 0.3f, player.transform.position.y + 0.3f, 0);
        }
        else
        {
            torchImage.transform.position = new Vector3(player.transform.position.x + 0.3f, player.transform.position.y + 0.3f, 0);
        }
        uiController.campLeader = null;
        partyController.DeleteInterest();

        sceneController.campingTimeSpeed = 1;
        MusicController musicController = SceneController.sceneController.musicController;
        musicController.swapMusic = false;
        musicController.ChooseDayOrNightTrack(true);

        playerController.myShadowSpriteRenderer.enabled = false;

        Tracker.ST.gameVariables.myVariables.savedInCamp = false;


        yield return new WaitForSeconds(1f);

        // If combat started during the wait, the coroutine ends here and the rest of the restore,
        // including camping = false, does not run from this call.
        if(SceneController.sceneController.inCombat || playerController.enteringBattle)
        {
            yield break;
        }

        Tracker.ST.shadowingLight.cullingMask = shadowingLightMask;
        camping = false;
        timeController.enabled = false;
        timeController.ToggleTimeButtons(false, -1);

        // Party members are disabled, deactivated and stopped, and any action alert is destroyed
        // before PartyFollow is called and the player sprite takes over again.
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            EntityController ec = partyController.partyMembers[i].GetComponent<EntityController>();
            ec.enabled = false;
            partyController.partyMembers[i].SetActive(false);
            ec.currentlyMoving = false;

            if (ec.actionAlert != null) Destroy(ec.actionAlert);
        }

        Tracker.ST.partyController.PartyFollow();
        playerController.mySpriteRenderer.enabled = true;
        if (playerController.tempLight) playerController.tempLight.SetActive(true);
        playerController.myShadowSpriteRenderer.enabled = true;
        playerController.mySpriteMask.enabled = true;
        playerController.myFakeRimLighterRenedrer.enabled = true;

        sceneController.clickingDeactivated = false;

        // The fire is faded through a FadeToNothing added to child 1, with speed 0.25 and both
        // destroy flags set.
        if (campFire != null)
        {
            print("Fading Out Campfire");
            campFire.transform.GetChild(1).gameObject.AddComponent<FadeToNothing>();
            FadeToNothing fadeToNothing = campFire.transform.GetChild(1).GetComponent<FadeToNothing>();
            fadeToNothing.fadeSpeed = 0.25f;
            fadeToNothing.destroyOnFade = true;
            fadeToNothing.destroyParent = true;
        }
        
        uiController.ToggleButtonLineup();

        uiController.joyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        uiController.iaJoyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        uiController.joyStickButton.SetActive(true);

        playerController.myCollider.size = new Vector2(0.95f, 0.95f); //Turn on hitbox for spell target
        playerController.combatSafety = 0.0f; //You're not protected while cambing
        sceneController.ToggleEnemiesWithinDistance(9, false);
        uiController.aFloatingMenuIsOpen = false;
        uiController.ToggleButtonLineup();
        partyController.spreading = false;
        sittingTiles.Clear();

        uiController.buttonLineUp[3].transform.position = uiController.buttonLineUp[7].transform.position;

        if(torchStatus) torchAnimation.gameObject.SetActive(true);

        Tracker.ST.playerOverlay.gameObject.SetActive(true);
        Tracker.ST.partyController.SetCharacterBuffPositions(true);



        // EngageCampfire lit the torch, so if it was off before the camp one more inversion turns
        // it off again; if it was on, it stays on.
        if(!lightStatusBeforeCamp) ToggleTorch(false);
        // Stealth is re-entered only if it was recorded at camp start, and the flag is then
        // cleared for the next camp.
        if(stealthStatusBeforeCamp) Tracker.ST.playerController.ToggleStealth(true);
        stealthStatusBeforeCamp = false;

        Tracker.ST.uiController.ToggleJoystick(true);
        Tracker.ST.uiController.JoyStickButton(true);
    }

    /// <summary>
    /// Walks the player to a rest spot with all clicking blocked, then calls ToggleCampFire again.
    /// The loop checks once per frame for an exact position match, so clicking stays disabled until
    /// the player stands precisely on placeToRest.
    /// </summary>
    public IEnumerator RestOnceInPlace(Vector3 placeToRest)
    {
        print("Going to Rest Spot");
        SceneController.sceneController.clickingDeactivated = true;
        SceneController.sceneController.disableAllClicking = true;
        if(Tracker.ST.playerController.walkCounter == -1 && Tracker.ST.playerController.movementList.Count == 1) Tracker.ST.playerController.walkCounter = 0;

        while (Tracker.ST.player.transform.position != placeToRest)
        {
            yield return new WaitForEndOfFrame();

        }

        SceneController.sceneController.clickingDeactivated = false;
        SceneController.sceneController.disableAllClicking = false;
        ToggleCampFire();

    }

    /// <summary>
    /// Stores the fire state in the saved variables and sets bruteH, bruteS and bruteV on the flame
    /// sprite's material. State 0 leaves health and mana multipliers at 1; state 1 sets bruteH to
    /// 9, health to 0.5 and mana to 2. Any other value is stored but changes neither the material
    /// nor the multipliers.
    /// </summary>
    public void ChangeCampfireState(int campfireState)
    {
        // campFire must exist and have at least four children. Reading .material gives this
        // renderer its own material instance, so the change stays on this fire's flame.
        SpriteRenderer sr = campFire.transform.GetChild(3).GetComponent<SpriteRenderer>();
        Tracker.ST.gameVariables.myVariables.campfireState = campfireState;
        if(campfireState == 0)
        {
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteH, 0f);
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteS, 1f);
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteV, 0f);

            Tracker.ST.partyController.healthMult = 1f;
            Tracker.ST.partyController.manaMult = 1f;

            // With campPopUp on, the pop-up icon uses sprite 0 of the potion atlas for state 0 and
            // sprite 1 for state 1, and a state-specific sound plays before a delayed menu sound.
            if (campPopUp)
            {
                Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1).GetComponent<Image>().sprite = Resources.LoadAll<Sprite>("Items/item_potions_sheet_atlas1")[0];
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.menuSounds[19], 0.5f * Tracker.ST.settingsController.masterSoundVolume, 0.1f));
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", Tracker.ST.player.transform, new Vector3(0, 0.75f, -1f), 1, 1.5f, Color.white, Color.black, true, false, 0, true, 1, false));
            }
        }
        else if(campfireState == 1)
        {
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteH, 9f);
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteS, 1f);
            sr.material.SetFloat(Tracker.ST.gameVariables.bruteV, 0f);

            Tracker.ST.partyController.healthMult = 0.5f;
            Tracker.ST.partyController.manaMult = 2f;

            if (campPopUp)
            {
                Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1).GetComponent<Image>().sprite = Resources.LoadAll<Sprite>("Items/item_potions_sheet_atlas1")[1];
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.menuSounds[19], 0.5f * Tracker.ST.settingsController.masterSoundVolume, 0.1f));
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", Tracker.ST.player.transform, new Vector3(0, 0.75f, -1f), 1, 1.5f, Color.white, Color.black, true, false, 0, true, 1, false));
            }
        }
    }

    /// <summary>
    /// Rebuilds the camp role actors from saved indices in the order aid, watch, music. Each hero
    /// holder keeps only its first child. An index of 9999 removes that actor; any other index
    /// makes that party member the talker and selected character and calls SetPlayerRole, so the
    /// last assigned role leaves its holder as currentTalker.
    /// </summary>
    public void SetCampValues()
    {
        string text = "1/Temp";

        if (Tracker.ST.uiController.fAHeroHolder.childCount > 1)
        {
            Destroy(Tracker.ST.uiController.fAHeroHolder.GetChild(1).gameObject);
        }
        if (Tracker.ST.uiController.kWHeroHolder.childCount > 1)
        {
            Destroy(Tracker.ST.uiController.kWHeroHolder.GetChild(1).gameObject);
        }
        if (Tracker.ST.uiController.pMHeroHolder.childCount > 1)
        {
            Destroy(Tracker.ST.uiController.pMHeroHolder.GetChild(1).gameObject);
        }

        // Splitting 1/Temp gives two parts; only the second is replaced with the role name before
        // each SetPlayerRole call.
        Tracker.ST.uiController.cutmyName = text.Split('/');
        if (Tracker.ST.gameVariables.myVariables.firstAidIndex == 9999)
        {
            uiController.RemoveCampActor("Tender");


        }
        else
        {
            // The saved index must be a valid index into partyMembers.
            Tracker.ST.uiController.currentTalker = Tracker.ST.partyController.partyMembers[Tracker.ST.gameVariables.myVariables.firstAidIndex];
            Tracker.ST.uiController.selectedCharacter = Tracker.ST.uiController.currentTalker;
            print("Setting: " + Tracker.ST.uiController.currentTalker.name + " as First Aid");
            Tracker.ST.uiController.cutmyName[1] = "Aid";
            Tracker.ST.uiController.SetPlayerRole();
        }

        if (Tracker.ST.gameVariables.myVariables.watchIndex == 9999)
        {
            uiController.RemoveCampActor("Watcher");

        }
        else
        {
            Tracker.ST.uiController.currentTalker = Tracker.ST.partyController.partyMembers[Tracker.ST.gameVariables.myVariables.watchIndex];
            Tracker.ST.uiController.selectedCharacter = Tracker.ST.uiController.currentTalker;
            print("Setting: " + Tracker.ST.uiController.currentTalker.name + " as Watcher");
            Tracker.ST.uiController.cutmyName[1] = "Watch";
            Tracker.ST.uiController.SetPlayerRole();
        }

        if (Tracker.ST.gameVariables.myVariables.musicIndex == 9999)
        {
            uiController.RemoveCampActor("MusicPlayer");

        }
        else
        {
            Tracker.ST.uiController.currentTalker = Tracker.ST.partyController.partyMembers[Tracker.ST.gameVariables.myVariables.musicIndex];
            Tracker.ST.uiController.selectedCharacter = Tracker.ST.uiController.currentTalker;
            print("Setting: " + Tracker.ST.uiController.currentTalker.name + " as Music Player");
            Tracker.ST.uiController.cutmyName[1] = "Music";
            Tracker.ST.uiController.musicPlayer = null; // Set here to avoid an issue with the dialogue systemn and 1 character party
            Tracker.ST.uiController.SetPlayerRole();
        }
    }

    /// <summary>
    /// Resets the UI to camp buttons: everything is disabled, then the camp, hand and map line-up
    /// buttons follow their enabled flags, and every upper-left button is shown except index 1,
    /// which also needs loreEnabled.
    /// </summary>
    public void SetCampingButtons()
    {
        Tracker.ST.uiController.DisableButtons();
        Tracker.ST.uiController.DisableLineupButtons();

        if (Tracker.ST.gameVariables.myVariables.campEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
        }

        if (Tracker.ST.gameVariables.myVariables.handEnabled)
        {
            Tracker.ST.uiController.buttonLineUp[3].SetActive(true);
        }
        if (Tracker.ST.gameVariables.myVariables.mapEnabled){
            Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
        }

        for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
        {
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
            else if (i != 1)
            {
                Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sets up controller navigation for the camping window, only when camping UI element 0 is
    /// active. The highlighter starts on camping button 9, or 27 at an inn. With a controller or
    /// WASD input, one character button per party member is shown over that member, added to the
    /// navigable list and scaled 1.5, or 1.2 when zoomed.
    /// </summary>
    public void SetCampingHighlightButtons()
    {
        print("Setting Camping Buttons");

        if (!Tracker.ST.uiController.campingUIElements[0].activeSelf)
        {
            return;
        }

        Tracker.ST.uiJoystickController.SetWindowState("Camping");

        // All six character buttons are hidden first, so buttons beyond the current party size
        // stay off.
        for (int i = 0; i < 6; i++)
        {
            Tracker.ST.buttonLists.characterButtons[i].SetActive(false);
        }

        // objectsList is a copy of the shared campingButtons list, so the character buttons added
        // below are not appended to that list itself.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>(Tracker.ST.buttonLists.campingButtons);
        if (SceneController.sceneController.thisScene.m_CampStatus.ToString() != "Inn")
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[9];
        }
        else
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[27];
        }

        // isSwitched is true when a gamepad is in use or WASD navigation has been used.
        bool isSwitched = Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD;
        if (isSwitched)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }


            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                Tracker.ST.buttonLists.characterButtons[i].SetActive(true);
                Tracker.ST.uiJoystickController.objectsList.Add(Tracker.ST.buttonLists.characterButtons[i]);
                // WorldToScreenPoint maps the member's world position to screen coordinates for
                // the button.
                Tracker.ST.buttonLists.characterButtons[i].transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.partyController.partyMembers[i].transform.position);
                float scaleResizer = 1.5F;

                if (Tracker.ST.cameraController.cameraIsZoomed)
                {
                    scaleResizer = 1.2f;
                }

                Tracker.ST.buttonLists.characterButtons[i].transform.localScale = Vector3.one * scaleResizer;
            }



        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }
}
