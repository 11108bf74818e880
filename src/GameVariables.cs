/*
 * Holds shared inspector data for the scene and caches shader property IDs, animator parameter
 * hashes and physics layer masks in Awake, which also fills the surface-type tile name lists from
 * paired tilemaps. Other scripts reach its fields and helpers through Tracker.ST.gameVariables, so
 * the cached integers and name lists are ready only after Awake has run. The helpers cover
 * floating pop-up text on the UI canvas, pickaxe and shovel checks and gem rolls, a combat
 * formation of at least twelve named slots, typed character chatter in the tutorial panel,
 * entering and leaving death mode, writing dialogue trees to text files, and pressing HUD buttons
 * and dropdowns through the EventSystem for shortcut input. Most of the state these methods read
 * and write lives on other objects reached through Tracker.ST and SceneController.sceneController,
 * so each method assumes those objects exist when it is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XNode.Examples.DialogueGraph;

/// <summary>
/// Several methods reach this component through Tracker.ST.gameVariables rather than this, so they
/// assume that reference points to this same instance.
/// </summary>
public class GameVariables : MonoBehaviour
{   
    public Shader outlineShader;
    public Material fakeRimLightingMaterial;
    public Material combatIconMat;
    public Material drawLineMat;
    public GameObject petIdentifier;
    public GameObject player;
    public GameObject mainCamera;
    public CombatTextRiser popUpGameObject;
    /// <summary>
    /// Static copy of popUpGameObject, assigned at the start of every CreatePopUpText call, so it
    /// stays null until the first pop-up is requested.
    /// </summary>
    public static CombatTextRiser popupText;
    /// <summary>
    /// Static canvas reference set in Awake from Tracker.ST.uiController.mainCanvas;
    /// CreatePopUpText parents new pop-ups to it, so pop-ups requested before Awake runs have no
    /// canvas to attach to.
    /// </summary>
    private static GameObject uiCanvas;

    /// <summary>
    /// Grows by unscaled time while the mouse moves and drains back toward zero, clamped to 0..1,
    /// once it stops; CheckMouseMovement updates it on each call.
    /// </summary>
    public float mouseMoveTimer;

    public string petSceneName;
    public Vector3 petLocationXYZ;

    public Collider playerCollider;
    public GameObject infoSpeaker;
    public DialogueGraph infoConversation;
    public Sprite infoSprite;

    public List<FollowBobController> allFollowers = new List<FollowBobController>();
    public List<ButtonBlinker> allBlinkers = new List<ButtonBlinker>();
    public List<GameObject> iconHighlighters = new List<GameObject>();

    public List<QuestBase> myQuests = new List<QuestBase>();
    public List<RecipeList> myRecipes = new List<RecipeList>();
    public List<QuestListener> questListeners;

    /// <summary>
    /// Instance created here; formation slot names, bookTeleportOption and inventoryItemCount are
    /// read and written through it by the methods below.
    /// </summary>
    public VariableBase myVariables = new VariableBase();

    public List<StatChange> globalStatChangesList = new List<StatChange>();
    public List<Sprite> chatBubbleSprites;

    [Header("LIGHTING/COLOR")]
    public Transform kioskSliderHolder;
    public List<Slider> kioskSliders = new List<Slider>();
    public Slider kioskSlider;

    [Header("ERRORS LOGGED")]
    public List<string> errorsLogged = new List<string>();

    /// <summary>
    /// surfaceNameGenerators is paired by index with the eight name lists that follow: 0 dirt, 1
    /// grass, 2 grit, 3 wood, 4 stone, 5 water, 6 path, 7 carpet. At least eight tilemaps must be
    /// assigned in that order, or GenerateSurfaceNames throws an index error in Awake.
    /// </summary>
    [Header("SURFACE TYPES")]
    public List<UnityEngine.Tilemaps.Tilemap> surfaceNameGenerators;
    /// <summary>
    /// Filled at Awake by appending tile names, so entries already typed in the inspector are kept
    /// and a tile used in several cells appears once per cell.
    /// </summary>
    public List<string> dirtTileNames;
    public List<string> grassTileNames;
    public List<string> gritTileNames;
    public List<string> woodTileNames;
    public List<string> stoneTileNames;
    public List<string> waterTileNames;
    public List<string> pathTileNames;
    public List<string> carpetTileNames;

    /// <summary>
    /// formationPositions is indexed in step with myVariables.formationNames;
    /// PlaceCharacterInFormation compares these cells with a character's truncated combat start
    /// position and writes names at the matching index.
    /// </summary>
    [Header("COMBAT FORMATION")]
    public List<Vector2Int> formationPositions;

    [Header("FOG TEST TILES")]
    public List<Vector3Int> fogTestLocations = new List<Vector3Int>();
    public List<Vector3Int> surroundingLocations = new List<Vector3Int>();

    public List<Vector3Int> fogRingTestLocationsDark = new List<Vector3Int>();
    public List<Vector3Int> fogRingTestLocationsNight = new List<Vector3Int>();
    public List<Vector3Int> fogRingTestLocationsDay = new List<Vector3Int>();

    public GameObject fogReplacer;
    public GameObject fogReplacer2;

    public Sprite[] waterAtlas;
    public GameObject rippleTrail;
    public SpriteRenderer botRippleRenderer;
    public SpriteRenderer topRippleRenderer;

    public CircleProjector rangeRing;
    public CircleProjector rangeRingInner;
    public SpriteRenderer pieSlice;
    public Transform pieSliceHolder;

    public IEnumerator chatIE;

    public List<Sprite> pickOutlines;

    /// <summary>
    /// Bit masks built in Awake with LayerMask.GetMask, in the form Physics queries take as a
    /// layerMask argument. The flying move mask leaves out MinorObstructions and Gates, and the
    /// flying attack mask leaves out Gates, compared with the grounded versions.
    /// </summary>
    public int groundedMoveMask;
    public int flyingMoveMask;

    public int groundedAttackMask;
    public int flyingAttackMask;

    /// <summary>
    /// campfireMask covers only Ceiling and TransparentFX, and fogMask only the Fog layer.
    /// </summary>
    public int campfireMask;
    public int fogMask;

    /// <summary>
    /// Runs once when the component loads; anything reading the cached IDs, hashes or masks from
    /// its own Awake may see 0 if it runs before this one.
    /// </summary>
    private void Awake()
    {
        // Shader.PropertyToID gives an integer that stays fixed for a property name during a run,
        // so material calls such as SetFloat and SetColor can use these fields instead of strings.
        shadows_HorizontalSkew = Shader.PropertyToID("_HorizontalSkew");
        fade_ShaderAlpha = Shader.PropertyToID("_ShaderAlpha");
        outlineFade_OutlineColor = Shader.PropertyToID("_OutlineColor");
        outlineFade_OutlineSize = Shader.PropertyToID("_OutlineSize");
        outlineFade_OutlineAlpha = Shader.PropertyToID("_OutlineAlpha");
        bruteH = Shader.PropertyToID("_HueShift");
        bruteS = Shader.PropertyToID("_Saturation");
        bruteV = Shader.PropertyToID("_Brightness");
        secondFloorFade = Shader.PropertyToID("_FadeSecondFloor");
        nightShadowFade = Shader.PropertyToID("_NightShadowAlpha");

        // Animator.StringToHash values for animator parameter and state names, stored so SetBool,
        // SetFloat and similar calls elsewhere can pass ints.
        constantlyIdling = Animator.StringToHash("Constantly_Idling");
        constantlyIdlingSpeed = Animator.StringToHash("AnimalConstantlyIdleSpeed");
        waking = Animator.StringToHash("Waking");
        idling = Animator.StringToHash("Idling");
        working = Animator.StringToHash("Working");
        sleeping = Animator.StringToHash("Sleeping");
        playingMusic = Animator.StringToHash("PlayingMusic");
        goingToSleep = Animator.StringToHash("GoingToSleep");
        animalWorkSpeed = Animator.StringToHash("AnimalWorkSpeed");
        animalIdleSpeed = Animator.StringToHash("AnimalIdleSpeed");
        loopIdle = Animator.StringToHash("LoopIdle");
        loopWork = Animator.StringToHash("LoopWork");

        animalWalkSpeed = Animator.StringToHash("AnimalWalkSpeed");
        moveX = Animator.StringToHash("MoveX");
        moveY = Animator.StringToHash("MoveY");
        fleeing = Animator.StringToHash("Fleeing");
        isMoving = Animator.StringToHash("IsMoving");

        taunt = Animator.StringToHash("Taunt");
        combatMoveX = Animator.StringToHash("CombatMoveX");
        combatMoveY = Animator.StringToHash("CombatMoveY");
        oneHandedSwing = Animator.StringToHash("OneHandedSwing");
        twoHandedSwing = Animator.StringToHash("TwoHandedSwing");
        rangedAttack = Animator.StringToHash("RangedAttack");
        combatStance_OneHanded = Animator.StringToHash("CombatStance_OneHanded");
        combatStance_TwoHanded = Animator.StringToHash("CombatStance_TwoHanded");
        attacking = Animator.StringToHash("Attacking");
        castSpell = Animator.StringToHash("CastSpell");
        inCombatStance = Animator.StringToHash("InCombatStance");
        isDead = Animator.StringToHash("IsDead");
        petrified = Animator.StringToHash("Petrified");

        combatDeathNormal = Animator.StringToHash("Combat_Death_Normal");

        // Grounded movement is blocked by five layers and flying movement by three; campfire and
        // fog masks are narrower still.
        groundedMoveMask = LayerMask.GetMask("Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX");
        flyingMoveMask = LayerMask.GetMask("Obstructions", "Ceiling", "TransparentFX");
        groundedAttackMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates");
        flyingAttackMask = LayerMask.GetMask("Obstructions", "Ceiling");
        campfireMask = LayerMask.GetMask("Ceiling", "TransparentFX");
        fogMask = LayerMask.GetMask("Fog");

        // Requires Tracker.ST with its player, camera and uiController already assigned when this
        // Awake runs; if any is missing, a NullReferenceException is thrown here and
        // GenerateSurfaceNames never runs.
        player = Tracker.ST.player;
        mainCamera = Tracker.ST.camera;
        uiCanvas = Tracker.ST.uiController.mainCanvas;

        // Called last so the tile name lists are filled before any other object's Start reads
        // them.
        GenerateSurfaceNames();
    }

    /// <summary>
    /// Coroutine that spawns one floating pop-up under uiCanvas, positions it from a world
    /// transform, styles it and then moves it under one of the two pop-up holders. It ends early,
    /// spawning nothing, if location is null before or after the optional delay. Start it through
    /// TriggerPopUp or StartCoroutine; calling it directly only builds the iterator.
    /// </summary>
    public IEnumerator CreatePopUpText(string text, Transform location, Vector3 posOffset, int textScale, float modScale, Color setColor, Color outlineColor, bool fade = true, bool screenSpace = false, float delayTime = 0, bool unscaled = false, int fontIndex = 0, bool textNotImage = true)
    {
        // Refreshed on every call, so changing popUpGameObject in the inspector affects the next
        // pop-up.
        popupText = popUpGameObject;

        // Skips the delay entirely when there is no target to follow.
        if (location == null)
        {
            yield break;
        }

        //DELAY
        if (SceneController.sceneController.inCombat)
        {

            // In combat the delay uses scaled time, so slowed or paused combat postpones the
            // pop-up; outside combat WaitForSecondsRealtime ignores Time.timeScale.
            yield return new WaitForSeconds(delayTime);
        }
        else
        {
            yield return new WaitForSecondsRealtime(delayTime);
        }

        // Checked again because the target may be destroyed during the delay, and a destroyed
        // Unity object compares equal to null.
        if (location == null)
        {
            yield break;
        }

        // The prefab's child 0 carries the Text, Outline and Animator; child 1 is the image
        // variant with its own Animator. textNotImage decides which one is shown.
        CombatTextRiser popUp = Instantiate(popupText);
        if (textNotImage)
        {
            popUp.transform.GetChild(0).gameObject.SetActive(true);
            popUp.transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            popUp.transform.GetChild(1).gameObject.SetActive(true);
            popUp.transform.GetChild(0).gameObject.SetActive(false);
            // In image mode the whole pop-up is scaled uniformly by modScale here; in text mode
            // modScale is applied to the text rect further down instead.
            popUp.transform.localScale = new Vector3(modScale, modScale, modScale);
        }

        if (unscaled)
        {
            // With unscaled set, both children animate on unscaled time so the pop-up still moves
            // while Time.timeScale is 0, and the text outline starts as half-transparent black.
            popUp.transform.GetChild(0).GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
            popUp.transform.GetChild(1).GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
            popUp.transform.GetChild(0).GetComponent<Outline>().effectColor = new Color(0f, 0f, 0f, 0.5f);
        }
        RectTransform textRect;
        Text thisText;
        Vector2 posPosition;
        Vector2 fixedPosition;

        if (screenSpace)  //(World To Screen Space)
        {
            // With screenSpace true the world position plus offset is used directly and SetParent
            // keeps that world position; scale is then reset to 1 so the canvas scale does not
            // shrink or grow it.
            posPosition = location.position + posOffset;
            popUp.transform.SetParent(uiCanvas.transform, true);
            popUp.transform.position = posPosition;
            popUp.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        }
        else
        {
            // Otherwise the world point is converted to screen pixels through the camera
            // controller's camera, and the pop-up is parented without keeping world position
            // before the pixel position is set.
            fixedPosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(location.position + posOffset);
            popUp.transform.SetParent(uiCanvas.transform, false);
            popUp.transform.position = fixedPosition;
        }

        popUp.SetText(text);
        thisText = popUp.transform.GetChild(0).gameObject.GetComponent<Text>();

        // The outline is replaced only when outlineColor alpha is not exactly 1; passing a fully
        // opaque outline keeps the prefab outline, or the half-black one set for unscaled pop-ups.
        if (outlineColor.a != 1f)
        {
            popUp.transform.GetChild(0).GetComponent<Outline>().effectColor = outlineColor;
        }



        // Alpha is forced to 1 whatever setColor carries, so a pop-up always starts fully visible.
        thisText.color = new Color(setColor.r, setColor.g, setColor.b, 1f);
        textRect = popUp.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        // Font index 1 resets the base size to 20 before the textScale multiply below, so
        // textScale 2 gives size 40; other indices multiply the prefab's own size. popUpFont must
        // hold an entry at fontIndex.
        if(fontIndex == 1)
        {
            thisText.fontSize = 20;
        }
        thisText.font = popUpFont[fontIndex];
        // textScale multiplies rect size and font size together: a 100x30 rect with textScale 3
        // becomes 300x90 with triple-size text, and modScale then multiplies the rect's local
        // scale on top.
        textRect.sizeDelta = new Vector2(textRect.sizeDelta.x * textScale, textRect.sizeDelta.y * textScale);
        textRect.localScale *= modScale;
        thisText.fontSize *= textScale;
        // With fade false the text Animator is disabled, so the text stays where it was placed
        // instead of playing its animation.
        popUp.transform.GetChild(0).gameObject.GetComponent<Animator>().enabled = fade;

        // SetParent here keeps world position, so the position chosen above survives the move to
        // the unscaled or world-space holder.
        if (unscaled)
        {
            popUp.transform.SetParent(topPopUpHolder);
        }
        else
        {
            popUp.transform.SetParent(popUpHolder);
        }
    }


    /// <summary>
    /// True when a Pickaxe is found either in the group inventory or in any character's inventory.
    /// </summary>
    public bool CheckForPickAxe()
    {
        if (Parser.FindItemInGroupInv("Pickaxe", 0) != null || Parser.FindItemInAllCharInv("Pickaxe") != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chooses a pickaxe for a task. With a material requirement it returns the first pickaxe whose
    /// material is that tier or a later one in the list below; with no requirement and forGems set
    /// it returns the pickaxe with the highest gem-finding modifier. Group inventory is searched
    /// before character inventories in both cases.
    /// </summary>
    public ItemBase CheckForPickAxeMaterial(string materialReq, bool forGems)
    {
        print("Required: " + materialReq);
        List<ItemBase> allPlayerItems = Parser.FindItemsInGroupInv("Pickaxe");
        List<ItemBase> allCharacterItems = Parser.FindItemsInAllCharInv("Pickaxe");
        bool foundValid = false;
        // The list order is the tier order: a later entry counts as meeting any earlier
        // requirement.
        List<string> materialChecks = new List<string>() { "None", "Iron", "Silver", "Corundum" };

        // An unknown or empty materialReq leaves materialNum at 0, so no tier is removed and every
        // listed material is accepted.
        int materialNum = 0;
        for (int i = 0; i < materialChecks.Count; i++)
        {
            if (materialChecks[i] == materialReq)
            {
                materialNum = i;
            }
        }
        print("Material Num: " + materialNum);
        // Removes the first materialNum entries. For "Silver" (index 2): 4-2=2 < 4 removes None, 2
        // < 3 removes Iron, 2 < 2 stops, leaving Silver and Corundum.
        int counter = materialChecks.Count;
        while (counter - materialNum < materialChecks.Count)
        {
            print("Removing Metal: " + materialChecks[0]);
            materialChecks.RemoveAt(0);
        }
        for (int i = 0; i < materialChecks.Count; i++)
        {
            print("Acceptable Metal: " + materialChecks[i]);
        }

        if (materialReq != "")
        {
            //CHECK PICKAXE MATERIALS
            for (int i = 0; i < allPlayerItems.Count; i++)
            {
                // Returns the first match; a pickaxe whose material type is not one of the four
                // names is never accepted.
                if (foundValid == false && materialChecks.Contains(allPlayerItems[i].m_MaterialType.ToString()))
                {
                    foundValid = true;
                    return allPlayerItems[i];
                }
            }

            for (int i = 0; i < allCharacterItems.Count; i++)
            {
                if (foundValid == false && materialChecks.Contains(allCharacterItems[i].m_MaterialType.ToString()))
                {
                    foundValid = true;
                    return allCharacterItems[i];
                }
            }
        }
        else if(forGems == true)
        {
            // Tracks the best gem-finding tool; starting minerValue at 0 means tools with a
            // modifier of 0 or less are never chosen, and with none better the result is null.
            ItemBase bestTool = null;
            float minerValue = 0f;
            for (int i = 0; i < allPlayerItems.Count; i++)
            {
                // Strict greater-than keeps the earlier item on ties, so a group-inventory tool
                // wins over an equal character tool. Each item needs at least one entry in
                // itemAttributeModifiers.
                if (allPlayerItems[i].itemAttributeModifiers[0].modFindGems > minerValue)
                {
                    minerValue = allPlayerItems[i].itemAttributeModifiers[0].modFindGems;
                    bestTool = allPlayerItems[i];
                }
            }
            for (int i = 0; i < allCharacterItems.Count; i++)
            {
                if (allCharacterItems[i].itemAttributeModifiers[0].modFindGems > minerValue)
                {
                    minerValue = allCharacterItems[i].itemAttributeModifiers[0].modFindGems;
                    bestTool = allCharacterItems[i];
                }
            }
            return bestTool;
        }

        // Reached when materialReq is non-empty but no pickaxe qualifies, or when materialReq is
        // empty and forGems is false.
        return null;
    }

    /// <summary>
    /// Reads every non-empty cell of each paired tilemap and appends the tile names to the matching
    /// surface list; calling it again appends the same names a second time.
    /// </summary>
    public void GenerateSurfaceNames()
    {
        print("Generating Surface Names for Surface Types");
        List<List<string>> allContainers = new List<List<string>>();
        allContainers.Add(dirtTileNames);
        allContainers.Add(grassTileNames);
        allContainers.Add(gritTileNames);
        allContainers.Add(woodTileNames);
        allContainers.Add(stoneTileNames);
        allContainers.Add(waterTileNames);
        allContainers.Add(pathTileNames);
        allContainers.Add(carpetTileNames);
        for (int i = 0; i < allContainers.Count; i++)
        {
            // cellBounds covers every cell the tilemap has used, and GetTilesBlock returns null
            // entries for empty cells, which FillSurfaceNames skips.
            UnityEngine.BoundsInt newBounds = surfaceNameGenerators[i].cellBounds;
            UnityEngine.Tilemaps.TileBase[] allTiles = surfaceNameGenerators[i].GetTilesBlock(newBounds);
            FillSurfaceNames(allContainers[i], newBounds, allTiles);
        }
    }

    /// <summary>
    /// Appends the name of each non-null tile in the block to namesContainer; only the first z
    /// layer of the bounds is read.
    /// </summary>
    public void FillSurfaceNames(List<string> namesContainer, UnityEngine.BoundsInt bounds, UnityEngine.Tilemaps.TileBase[] allTiles)
    {
        for (int x = 0; x < bounds.size.x; x++)
        {
            for (int y = 0; y < bounds.size.y; y++)
            {
                // GetTilesBlock orders tiles with x varying fastest, so cell (3, 2) in a block 10
                // wide sits at index 3 + 2 * 10 = 23.
                UnityEngine.Tilemaps.TileBase tile = allTiles[x + y * bounds.size.x];
                if (tile != null)
                {
                    namesContainer.Add(tile.name);
                }
            }
        }
    }

    /// <summary>
    /// Starts CreatePopUpText for text pop-ups; unlike the coroutine, unscaled defaults to true
    /// here, and textNotImage is always true.
    /// </summary>
    public void TriggerPopUp(string text, Transform location, Vector3 posOffset, int textScale, float modScale, Color setColor, Color outlineColor, bool fade, bool screenSpace = false, float delayTime = 0, bool unscaled = true, int fontIndex = 0)
    {
        StartCoroutine(CreatePopUpText(text, location, posOffset, textScale, modScale, setColor, outlineColor, fade, screenSpace, delayTime, unscaled, fontIndex, true));
    }

    
    public void CheckForShovel()
    {
    }

    /// <summary>
    /// Enables or greys out a toggle in the open action dropdown list depending on whether a Shovel
    /// is carried and the party is not camping.
    /// </summary>
    public IEnumerator CheckForShovelIE()
    {
        // Waits for the end of the frame so the dropdown's list, created as an extra child, exists
        // before its children are searched.
        yield return new WaitForEndOfFrame();
        if (Tracker.ST.uiController.actionDropdown.transform.childCount >= 2)
        {
            print("Checking SHove;");
            // The toggle is found by a fixed child-index path, so reordering the dropdown
            // hierarchy or its options changes which toggle this affects.
            Toggle searchTogg = Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>();
            if (Parser.FindItemInGroupInv("Shovel", 0) != null || Parser.FindItemInAllCharInv("Shovel") != null)
            {
                // A shovel alone is not enough: while camping the toggle falls through to the
                // disabled state below.
                if (Tracker.ST.toggleLight.camping == false)
                {
                    searchTogg.interactable = true;
                    searchTogg.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                    print("Shovel Yes");
                    yield break;
                }
            }
            // Reached when no shovel is found or while camping; the toggle's first child image is
            // dimmed to half grey.
            print("Shovel No");
            searchTogg.interactable = false;
            searchTogg.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(.5f, .5f, .5f, .5f);
        }
    }

    //////////////////////
    [Header("COMBAT TUTORIAL BOOLS")]
    public float preventionTimer;
    public bool tutorialChecking = false;
    public bool arrivedAtDestination;
    public bool moved;
    public bool attacked;
    public bool delayed;
    public bool skipped;
    public FindPathing findPaths;

    /// <summary>
    /// Ignored while clicking is deactivated or disabled in the scene controller; otherwise updates
    /// the lore dropdown's toggles after the frame ends.
    /// </summary>
    public void CheckForBookTeleport()
    {
        print("ZAZOOM");
        if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking)
        {
            return;
        }
        StartCoroutine(CheckForBookTeleportIE());
    }

    /// <summary>
    /// Uses the same end-of-frame wait and child-index path as CheckForShovelIE, but on the lore
    /// dropdown and its fourth and fifth list children.
    /// </summary>
    public IEnumerator CheckForBookTeleportIE()
    {
        yield return new WaitForEndOfFrame();
        if (Tracker.ST.uiController.loreDropdown.transform.childCount >= 2)
        {
            Toggle searchTogg = Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(3).GetComponent<Toggle>();
            // With bookTeleportOption off, the toggle is disabled and its first child hidden
            // outright instead of greyed.
            if (myVariables.bookTeleportOption == false)
            {
                searchTogg.interactable = false;
                searchTogg.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                searchTogg.interactable = true;
                searchTogg.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            }

            // With no learned recipes the next toggle in the list is hidden entirely.
            if(Tracker.ST.gameVariables.myRecipes.Count == 0)
            {
                searchTogg = Tracker.ST.uiController.loreDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(4).GetComponent<Toggle>();
                searchTogg.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Casts each coordinate toward zero, so (2.7, -1.5, 0) becomes cell (2, -1, 0), then starts
    /// the player controller's DetectFog coroutine on this component.
    /// </summary>
    public void StartFogDetectionFromSecure(int inputInt, float amount2, float amount, Vector3 locationPos)
    {
        StartCoroutine(Tracker.ST.playerController.DetectFog(inputInt, amount2, amount, new Vector3Int((int)locationPos[0], (int)locationPos[1], (int)locationPos[2])));
    }

    /////////////////////////////////////
    [Header("RANDOM STASH ITEMS")]
    public List<string> stashBuriedPotentials;
    /// <summary>
    /// Returns a gem prefab name, or an empty string when nothing is found. Both Random.Range calls
    /// use the int overload, whose upper bound is exclusive.
    /// </summary>
    public string RollForGem(float findGemValue)
    {
        string rolledGem = "";
        int rollToBeat = UnityEngine.Random.Range(0, 500);
        print("gemRoll: " + rollToBeat);
        print("findGemValue: " + findGemValue);
        // The base roll is 0–499, and it is raised by findGemValue (the leader's findGems with the
        // tool's or rock's boost) plus every other character's findGems, truncated to int. A
        // success needs a total of at least 480. With no bonuses that is 20 of 500 rolls (4%).
        // Bonuses of 100 make it 120 of 500 (24%).
        rollToBeat += Mathf.RoundToInt(findGemValue);
        for (int i = 1; i < Tracker.ST.partyController.allCharacterStats.Count; i++)
        {
            rollToBeat += (int)Tracker.ST.partyController.allCharacterStats[i].findGems;
        }
        bool successfulRoll = false;
        if (rollToBeat >= 480)
        {
            successfulRoll = true;
        }
        if (successfulRoll == true)
        {
            // A successful roll picks 0..29: 0-8 amethyst (9 in 30), 9-14 emerald (6), 15-19
            // sapphire (5), 20-23 ruby (4), 29 diamond (1); 24-28 match no branch and leave the
            // result empty.
            rollToBeat = UnityEngine.Random.Range(0, 30);
            if (rollToBeat <= 8)
            {
                rolledGem = "amethyst_1-1";  //Amethyst
            }
            else if (rollToBeat <= 14)
            {
                rolledGem = "emerald_1-1";  //Emerald
            }
            else if (rollToBeat <= 19)
            {
                rolledGem = "sapphire_1-1";  //Sapphire
            }
            else if (rollToBeat <= 23)
            {
                rolledGem = "ruby_1-1";  //Ruby
            }
            else if (rollToBeat >= 29)
            {
                rolledGem = "diamond_1-1";  //Diamond
            }
        }
        return rolledGem;
    }

    /// <summary>
    /// Spawns a pie-slice sprite under pieSliceHolder, anchored at emenateFrom and turned toward
    /// target, with its length set from distanceFromSource.
    /// </summary>
    public void CreatePieSlice(Vector3 emenateFrom, Vector3 target, float distanceFromSource)
    {
        SpriteRenderer pieSliceInstance = Instantiate(pieSlice, Vector3.zero, Quaternion.identity).GetComponent<SpriteRenderer>();
        pieSliceInstance.gameObject.SetActive(true);
        pieSliceInstance.transform.SetParent(pieSliceHolder);

        // Passing 0 measures the distance on x and y only; z is dropped by the Vector2 conversion.
        if(distanceFromSource == 0f)
        {
            distanceFromSource = Vector2.Distance(target, emenateFrom);
        }

        pieSliceInstance.transform.position = emenateFrom;
        Vector3 direction = (target - emenateFrom);
        // Angle of the direction in degrees, counter-clockwise from +x.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // Subtracting 90 turns the sprite's up axis onto the direction: a target straight to the
        // right gives angle 0 and rotation -90, which points +y along +x.
        pieSliceInstance.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
        pieSliceInstance.transform.rotation = pieSliceInstance.transform.rotation;
        // Only y keeps the distance scaling; x is then fixed at 1.25, so a distance of 6 gives
        // scale (1.25, 3, 1).
        pieSliceInstance.transform.localScale = Vector3.one * (distanceFromSource / 2);
        pieSliceInstance.transform.localScale = new Vector3(1.25f, pieSliceInstance.transform.localScale.y, 1f);
    }
    /// <summary>
    /// Runs GF.ChangeSizeOverTime as a coroutine owned by this component, passing 0f and false for
    /// its last two arguments; it stops if this GameObject is disabled or destroyed.
    /// </summary>
    public void ChangeSizeOverTime(GameObject objectToChange, float speed, float targetSize)
    {
        StartCoroutine(GF.ChangeSizeOverTime(objectToChange, speed, targetSize, 0f, false));
    }

    /// <summary>
    /// This and the next three methods forward straight to the scene's brew controller with no
    /// checks of their own.
    /// </summary>
    public void ActivateBrewController()
    {
        SceneController.sceneController.brewController.CheckBrewMenu();
    }

    public void EmptyBrewery()
    {
        SceneController.sceneController.brewController.EmptyBrewery();
    }

    public void TakePotion()
    {
        SceneController.sceneController.brewController.TakePotion();
    }

    /// <summary>
    /// Learns the default potion recipe whose name equals the item's first attribute, adding it to
    /// the database list once, then shows an alert and plays a sound.
    /// </summary>
    public void AddRecipe(ItemBase thisItem)
    {
        RecipeList newRecipe = new RecipeList();
        // The database list is created on first use so the duplicate check below can run.
        if (Tracker.ST.database._myRecipes == null)
        {
            Tracker.ST.database._myRecipes = new List<RecipeList>();
        }
        // The last matching default recipe wins; if none match, newRecipe stays the freshly
        // constructed RecipeList and goes through the same duplicate check.
        for (int i = 0; i < Tracker.ST.database.defaultRecipeHolder.potionRecipes.Count; i++)
        {
            if (thisItem.attributeList[0] == Tracker.ST.database.defaultRecipeHolder.potionRecipes[i].recipeName)
            {
                newRecipe = Tracker.ST.database.defaultRecipeHolder.potionRecipes[i];
            }
        }

        // Names are compared, so two recipe objects with the same name count as duplicates.
        bool recipeExisted = false;
        for (int i = 0; i < Tracker.ST.database._myRecipes.Count; i++)
        {
            if (newRecipe.recipeName == Tracker.ST.database._myRecipes[i].recipeName)
            {
                recipeExisted = true;
                break;
            }
        }
        if (recipeExisted == false)
        {
            Tracker.ST.database._myRecipes.Add(newRecipe);
            // Both fields then hold the same list object, so later additions to either show up in
            // the other.
            Tracker.ST.gameVariables.myRecipes = Tracker.ST.database._myRecipes;
            // Potion recipes are announced as "Potion of" plus the name; other categories show the
            // bare name.
            if (newRecipe.category == "Potion")
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("Potion of " + newRecipe.recipeName, 0f, false, "Recipe Learned!", true, true, false, null, true);
            }
            else
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(newRecipe.recipeName, 0f, false, "Recipe Learned!", true, true, false, null, true);
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[21], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    public void AddPotionIngredientsToCraftTable()
    {
        SceneController.sceneController.brewController.AddPotionIngredientsToCraftTable();
    }

    /// <summary>
    /// Grows the party inventory by 120 blank slots when it has three or fewer blank items left.
    /// </summary>
    public void CheckInventoryMax()
    {
        int blankCount = 0;
        // Stops counting as soon as a fourth blank is found, since that is enough to leave the
        // inventory alone.
        for (int i = Tracker.ST.partyController.inventoryItems.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.partyController.inventoryItems[i].prefabName == "blank_item")
            {
                blankCount++;
                if (blankCount > 3)
                {
                    return;
                }
            }
        }
        if (blankCount <= 3)
        {
            // Example: with two blanks left, the count rises by 120 and 120 hidden blank items are
            // generated. inventoryItems and inventoryItemsSB each grow by one entry per slot, so
            // they grow together.
            Tracker.ST.gameVariables.myVariables.inventoryItemCount += 120;
            for (int i = 0; i < 120; i++)
            {
                GameObject newBlank = Tracker.ST.partyController.GenerateItem("blank_item", "Items/Blank");
                newBlank.transform.parent = Tracker.ST.partyController.inventoryHolder;
                newBlank.SetActive(false);
                ItemBase newItemBase = newBlank.GetComponent<ItemHolder>().itemBase;
                Tracker.ST.partyController.inventoryItems.Add(newItemBase);
                Tracker.ST.partyController.inventoryItemsSB.Add(new StashBase());
            }
        }
    }

    /// <summary>
    /// Gives a character a formation slot by name, trying in order: its saved formationIndex, a
    /// free slot at its combat start cell, a free slot outside every fourth position, then any free
    /// slot. If all slots are taken nothing changes.
    /// </summary>
    public void PlaceCharacterInFormation(EntityController characterToPlace)
    {
        if (myVariables.formationNames == null)
        {
            myVariables.formationNames = new List<string>();
        }
        // Pads with empty names so indexes 0..11 exist; formationPositions must not have more
        // entries than formationNames or the loops below go out of range.
        while (myVariables.formationNames.Count < 12)
        {
            myVariables.formationNames.Add("");
        }

        bool placed = false;
        // Keeps the saved slot when it is free or already holds this character's name;
        // formationIndex must lie inside formationNames.
        if (myVariables.formationNames[characterToPlace.entityStats.heroBase.formationIndex] == "" || myVariables.formationNames[characterToPlace.entityStats.heroBase.formationIndex] == characterToPlace.name)
        {
            myVariables.formationNames[characterToPlace.entityStats.heroBase.formationIndex] = characterToPlace.name;
            return;
        }

        // The start position is truncated to ints, so (2.9, 1.2) matches the cell (2, 1).
        for (int i = 0; i < formationPositions.Count; i++)
        {
            if (formationPositions[i] == new Vector2Int((int)characterToPlace.combatController.combatStartPosition[0], (int)characterToPlace.combatController.combatStartPosition[1]) && myVariables.formationNames[i] == "")
            {
                myVariables.formationNames[i] = characterToPlace.name;
                placed = true;
                characterToPlace.entityStats.heroBase.formationIndex = i;
                return;
            }
        }

        if (placed == false)
        {
            // (i + 1) % 4 skips indexes 3, 7 and 11, so slots 0-2, 4-6 and 8-10 are filled before
            // those.
            for (int i = 0; i < formationPositions.Count; i++)
            {
                if ((i + 1) % 4 != 0 && myVariables.formationNames[i] == "")
                {
                    myVariables.formationNames[i] = characterToPlace.name;
                    characterToPlace.entityStats.heroBase.formationIndex = i;
                    return;
                }
            }
        }

        if (placed == false)
        {
            // Last resort: the first empty slot, including indexes 3, 7 and 11.
            for (int i = 0; i < formationPositions.Count; i++)
            {
                if (myVariables.formationNames[i] == "")
                {
                    myVariables.formationNames[i] = characterToPlace.name;
                    characterToPlace.entityStats.heroBase.formationIndex = i;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Clears every slot holding that name, so a name listed twice is fully removed.
    /// </summary>
    public void RemoveCharacterFromFormation(string characterToRemove)
    {
        for (int i = 0; i < formationPositions.Count; i++)
        {
            if (myVariables.formationNames[i] == characterToRemove)
            {
                myVariables.formationNames[i] = "";
            }
        }
    }

    /// <summary>
    /// Shows the save text in the given color and hands it to its FadeToNothing for fading after
    /// fadeDelay; realTime is left as it was, unlike the three methods below.
    /// </summary>
    public void ShowSaveText(string textToShow, Color colorToShow, float fadeDelay)
    {
        Tracker.ST.saveText.color = colorToShow;
        Tracker.ST.saveText.text = textToShow;
        FadeToNothing fader = Tracker.ST.saveText.gameObject.GetComponent<FadeToNothing>();
        fader.objectAlpha = colorToShow;
        fader.enabled = true;
        fader.delay = fadeDelay;
        Tracker.ST.saveText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Same steps as ShowSaveText for the alert text, but also sets the fader to real time so it
    /// fades while the game is paused. ShowOverTopText and ShowEndingText repeat this for their own
    /// text objects.
    /// </summary>
    public void ShowAlertText(string textToShow, Color colorToShow, float fadeDelay)
    {
        Tracker.ST.alertText.color = colorToShow;
        Tracker.ST.alertText.text = textToShow;
        FadeToNothing fader = Tracker.ST.alertText.gameObject.GetComponent<FadeToNothing>();
        fader.realTime = true;
        fader.objectAlpha = colorToShow;
        fader.enabled = true;
        fader.delay = fadeDelay;
        Tracker.ST.alertText.gameObject.SetActive(true);
    }

    public void ShowOverTopText(string textToShow, Color colorToShow, float fadeDelay)
    {
        Tracker.ST.overTopText.color = colorToShow;
        Tracker.ST.overTopText.text = textToShow;
        FadeToNothing fader = Tracker.ST.overTopText.gameObject.GetComponent<FadeToNothing>();
        fader.realTime = true;
        fader.objectAlpha = colorToShow;
        fader.enabled = true;
        fader.delay = fadeDelay;
        Tracker.ST.overTopText.gameObject.SetActive(true);
    }

    public void ShowEndingText(string textToShow, Color colorToShow, float fadeDelay)
    {
        Tracker.ST.endingText.color = colorToShow;
        Tracker.ST.endingText.text = textToShow;
        FadeToNothing fader = Tracker.ST.endingText.gameObject.GetComponent<FadeToNothing>();
        fader.realTime = true;
        fader.objectAlpha = colorToShow;
        fader.enabled = true;
        fader.delay = fadeDelay;
        Tracker.ST.endingText.gameObject.SetActive(true);
    }

    public void PlayInventorySound()
    {
    }

    /// <summary>
    /// Stops only the coroutine most recently started by StartChatter; earlier ones not stored in
    /// chatIE keep running.
    /// </summary>
    public void StopChatter()
    {
        if (chatIE != null)
        {
            StopCoroutine(chatIE);
        }
    }

    /// <summary>
    /// Types a party member's line into the tutorial panel using that character's first sprite and
    /// dialogue sound. The panel is cleared and shown right away, while the speaker image appears
    /// after the delay.
    /// </summary>
    public void StartChatter(int charIndex, string chatText, float delay = 0.5f)
    {
        chatIE = AnimateText(chatText, Tracker.ST.partyController.allCharacterControllers[charIndex].mySprites[0], Tracker.ST.partyController.allCharacterControllers[charIndex].dialogueSoundIndex, delay);
        StartCoroutine(chatIE);
        Tracker.ST.tutorialManager.uiCircle.enabled = false;
        Tracker.ST.tutorialManager.uiPointer.enabled = false;
        Tracker.ST.tutorialManager.speakerImage.enabled = false;
        Tracker.ST.tutorialManager.displayText.text = "";
        Tracker.ST.tutorialManager.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reveals strComplete one character every 0.0125 real seconds, pausing while a menu is open,
    /// then keeps it up for about five seconds of scaled time before closing the tutorial panel.
    /// </summary>
    private IEnumerator AnimateText(string strComplete, Sprite characterSprite, int soundIndex, float delay)
    {
        // Scaled wait, so a zero time scale holds the chatter before it starts.
        yield return new WaitForSeconds(delay);
        print("Animating Text:");
        print(strComplete);
        Tracker.ST.tutorialManager.speakerImage.enabled = true;
        Tracker.ST.tutorialManager.speakerImage.sprite = characterSprite;
        Tracker.ST.tutorialManager.displayText.enabled = true;
        int soundSkip = 0;
        string tempString = "";
        string tempCompleteString = strComplete ?? "";
        int i = 0;
        print("Initiating type progression loop GV");
        while (i < strComplete.Length)
        {
            // While any menu is open the image and text are hidden and typing pauses; both
            // reappear before the next character.
            while (Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.aFloatingMenuIsOpen)
            {
                Tracker.ST.tutorialManager.speakerImage.enabled = false;
                Tracker.ST.tutorialManager.displayText.enabled = false;
                yield return new WaitForEndOfFrame();
            }
            Tracker.ST.tutorialManager.speakerImage.enabled = true;
            Tracker.ST.tutorialManager.displayText.enabled = true;

            // soundSkip alternates 1, 0, 1, 0, so a blip plays on every other character.
            soundSkip++;
            if (soundSkip == 2)
            {
                soundSkip = 0;
            }
            tempString += strComplete[i++].ToString();
            yield return new WaitForSecondsRealtime(0.0125f);
            // The whole message stays in the text: the typed part sits inside the color tag and
            // the untyped remainder follows it; Remove then drops the character at index 15 of the
            // tag.
            string coloredString = "<color=#ffffffxx>" + tempString + "</color>" + tempCompleteString.Substring(tempString.Length);
            Tracker.ST.tutorialManager.displayText.text = coloredString.Remove(15, 1);
            // A period or exclamation mark adds a quarter-second pause in place of a sound.
            if (tempString.Substring(tempString.Length - 1) == "." || tempString.Substring(tempString.Length - 1) == "!")
            {
                yield return new WaitForSecondsRealtime(.25f);
            }
            else if (soundSkip == 1)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[soundIndex], .1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        // Counts down with Time.deltaTime, so the five-second hold does not advance while
        // Time.timeScale is 0 or while a menu is open.
        for (float timer = 5f; timer > 0f; timer -= 1f * Time.deltaTime)
        {
            yield return new WaitForEndOfFrame();
            while (Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.aFloatingMenuIsOpen)
            {
                Tracker.ST.tutorialManager.speakerImage.enabled = false;
                Tracker.ST.tutorialManager.displayText.enabled = false;
                yield return new WaitForEndOfFrame();
            }
            Tracker.ST.tutorialManager.speakerImage.enabled = true;
            Tracker.ST.tutorialManager.displayText.enabled = true;
        }
        print("BOOOOM!");
        Tracker.ST.uiController.SetTutorialState(false);
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
    }

    /// <summary>
    /// Spawns a copy of a UI object with its children removed, then grows and fades it on unscaled
    /// time until it is nearly at destinationSize or almost transparent, and destroys it.
    /// </summary>
    public IEnumerator PopObject(GameObject popIt, float destinationSize, float speed)
    {
        GameObject newPopIt = Instantiate(popIt, popIt.transform.position, Quaternion.identity);
        // Only the copy's own Image remains visible; Destroy removes the children at the end of
        // the frame.
        for (int i = 0; i < newPopIt.transform.childCount; i++)
        {
            Destroy(newPopIt.transform.GetChild(i).gameObject);
        }
        newPopIt.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        // Copies the source's local scale after reparenting, since SetParent keeps world scale and
        // would otherwise change it.
        newPopIt.transform.localScale = popIt.transform.localScale;
        Image thisPopperImage = newPopIt.GetComponent<Image>();
        Color alphaFade = thisPopperImage.color;
        Vector3 destinationVec = new Vector3(newPopIt.transform.localScale.x * destinationSize, newPopIt.transform.localScale.y * destinationSize, 1f);
        // Alpha drops by 3 per unscaled second, so from alpha 1 the loop ends within about a third
        // of a second even if the size target is not reached.
        while (newPopIt.transform.localScale.x < destinationSize * .95f && alphaFade.a > .05f)
        {
            newPopIt.transform.localScale = Vector3.Lerp(newPopIt.transform.localScale, destinationVec, speed * Time.unscaledDeltaTime);
            alphaFade.a = Mathf.MoveTowards(alphaFade.a, 0f, 3f * Time.unscaledDeltaTime);
            thisPopperImage.color = alphaFade;
            yield return new WaitForEndOfFrame();
        }
        Destroy(newPopIt);
    }

    /// <summary>
    /// Places the image dropDistance above the destination, shows it, and eases it down while its
    /// alpha rises from 0; it stops once it is within 2 units of the destination height.
    /// </summary>
    public IEnumerator SlowDropUIOBject(Image itemToDrop, float dropDistance, Vector2 destination, float speed)
    {
        itemToDrop.transform.position = destination + new Vector2(0f, dropDistance);
        itemToDrop.gameObject.SetActive(true);
        float alpha = 0f;
        float timer = 0f;
        while (itemToDrop.transform.position.y != destination[1])
        {
            itemToDrop.transform.position = Vector2.Lerp(itemToDrop.transform.position, destination, speed * Time.unscaledDeltaTime);
            // Alpha takes the timer before it grows, so the first frame is fully transparent and
            // later frames rise by speed times unscaled frame time.
            alpha = timer;
            itemToDrop.color = new Color(1f, 1f, 1f, alpha);
            timer += speed * Time.unscaledDeltaTime;
            if (Mathf.Abs(itemToDrop.transform.position.y - destination[1]) < 2f)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /////////////////////////////////////
    [Header("PLAYER PREFS")]
    public bool musicOverride = true;
    public Transform popUpHolder;//World Space (attached to UiController GameObject)
    public Transform topPopUpHolder;  //Unscaled Space (attached to UiController GameObject)
    public List<Font> popUpFont;
    public List<string> previousScenes = new List<string>();

    //INT
    public int shadows_HorizontalSkew;
    /// <summary>
    /// These shader IDs are set in Awake and stay 0 until then; CreateEntityOutliner uses the
    /// outline ones to set material values.
    /// </summary>
    public int fade_ShaderAlpha;
    public int outlineFade_OutlineColor;
    public int outlineFade_OutlineSize;
    public int outlineFade_OutlineAlpha;
    public int bruteH;
    public int bruteS;
    public int bruteV;
    public int secondFloorFade;
    public int nightShadowFade;
    public int mouseWheelTicks = 0;
    /////////////////////////////////////
    public Sprite[] blankAtlas;
    public Sprite[] blankAtlas64;

    [Header("LIGHTING/COLOR")]
    public Color defaultLighting;

    public List<Color> damageColor = new List<Color>();
    public List<Sprite> damageIcon = new List<Sprite>();
    public List<Color> materialColor = new List<Color>();
    public List<int> materialValue = new List<int>() { 1,1,1,1,5,15,0,3,2,0,10,4,5,0,3,5,25,1,50,5,35 };
    public List<string> randomMetals = new List<string>();
    public Color affirmative;
    public Color negative;
    public Color neutral;

    [Header("MUSIC VOLUME CONTROL")]
    public float dayMusicSourceV;
    public float nightMusicSourceV;
    public float campMusicSourceV;

    [Header("COMBAT VARIABLES")]
    public List<string> monstersKilled = new List<string>();
    public bool curseMode;
    public bool cheatTeleporting;
    /////////////////////////////////////
    [Header("BOW  IMAGES")]
    public List<int> approvedBowImages = new List<int>();

    [Header("UPRADE ABILITIES")]
    public List<string> startingAbilityOptions;
    public List<string> upgradeAbilities;
    /////////////////////////////////////
    [Header("ITEM DIRECTORIES")]
    public List<string> itemAttributes = new List<string>();
    public List<string> specialAttributes = new List<string>();
    public List<string> typeAttributes = new List<string>();
    /// <summary>
    /// Unity's serializer does not handle a list of lists, so this field is not saved with the
    /// scene or shown in the inspector; listOfDirectories holds the same shape through the
    /// serializable DirectoryArray wrapper.
    /// </summary>
    public List<List<string>> itemDirectoriesTest = new List<List<string>>();
    public List<AttributeNames> attributeNames = new List<AttributeNames>();
    public List<ItemAttributeModifier> setAttributes = new List<ItemAttributeModifier>();
    /// <summary>
    /// A fixed en-US culture gives "." decimals and stable formatting when passed to parsing or
    /// formatting calls, whatever the machine's locale is.
    /// </summary>
    public System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
    /////////////////////////////////////

    [Serializable]
    public struct DirectoryArray
    {
        public List<string> itemDirectory;
    }

    /// <summary>
    /// Each member carries an explicit number, so an int cast to EffectType keeps its meaning even
    /// if members are reordered, as long as the numbers stay.
    /// </summary>
    public enum EffectType
    {
        None = 0,
        Magic = 1,
        Earth = 2,
        Fire = 3,
        Ice = 4,
        Shock = 5,
        Poison = 6,
        Holy = 7,
        Generic = 8,
        Acid = 9,
    }

    /// <summary>
    /// Animator hashes filled in Awake; they are 0 before then.
    /// </summary>
    public int constantlyIdling;
    public int constantlyIdlingSpeed;
    public int waking;
    public int idling;
    public int working;
    public int sleeping;
    public int playingMusic;
    public int goingToSleep;
    public int animalWorkSpeed;
    public int animalIdleSpeed;
    public int loopWork;
    public int loopIdle;
    /////////////////////////////////////
    public int animalWalkSpeed;
    public int moveX;
    public int moveY;
    public int fleeing;

    public int taunt;
    public int combatMoveX;
    public int combatMoveY;
    public int oneHandedSwing;
    public int twoHandedSwing;
    public int rangedAttack;
    public int inCombatStance;
    public int combatStance_OneHanded;
    public int combatStance_TwoHanded;
    public int attacking;
    public int castSpell;
    public int isDead;
    public int petrified;
    public int combatDeathNormal;
    public int isMoving;
    /////////////////////////////////////
    public GameObject tutorialObject;
    public List<Button> sellTypes;
    public bool haltCountdown = false;

    public float masterTooltipCounter;
    public bool autoTooltip;
    /////////////////////////////////////

    public bool traitAbilitySelectionOpen = false;
    public bool traitMenuOpen;
    public bool abilityMenuOpen;
    public bool passThroughScene;
    public bool introAlreadyLoaded;
    public bool savingDisabled;

    public bool justFled;
    public bool allDied;
    public bool exitingCombat;
    public bool actionOpen;
    public bool combatTraining = false;
    public bool ambushed;
    /////////////////////////////////////

    public List<GameObject> draggedObjects = new List<GameObject>();

    public int dragThreshold = 0;
    /////////////////////////////////////

    public bool deathMode;
    public bool checkForBooksAndNotes;
    /////////////////////////////////////
    public List<Vector2> directionTest1 = new List<Vector2>()
        {
            new Vector2 (0.00f, 0.05f),
            new Vector2 (0.05f, 0.05f),
            new Vector2 (0.05f, 0.00f),
            new Vector2 (0.05f, -0.05f),
            new Vector2 (0.00f, -0.05f),
            new Vector2 (-0.05f, -0.05f),
            new Vector2 (-0.05f, -0.00f),
            new Vector2 (-0.05f, 0.05f),
        };

    public List<DirectoryArray> listOfDirectories = new List<DirectoryArray>();
    public List<EntityController> pursuers = new List<EntityController>();

    /// <summary>
    /// Clears choiceActive only after the current frame ends, so code running later in this frame
    /// still sees the choice as active.
    /// </summary>
    public void FinishBinaryChoice()
    {
        StartCoroutine(FinishBinaryChoiceIE());
    }

    public IEnumerator FinishBinaryChoiceIE()
    {
        yield return new WaitForEndOfFrame();
        Tracker.ST.binaryChoiceController.choiceActive = false;
    }

    public void FinishSelectionActive()
    {
        StartCoroutine(FinishSelectionActiveIE());
    }

    /// <summary>
    /// Same end-of-frame delay for the combat cycler's selectionActive flag, skipped when there is
    /// no combat cycler.
    /// </summary>
    public IEnumerator FinishSelectionActiveIE()
    {
        yield return new WaitForEndOfFrame();
        if (Tracker.ST.uiController.combatCycler)
        {
            Tracker.ST.uiController.combatCycler.selectionActive = false;
        }
    }

    /// <summary>
    /// Logs the color and starts GF.ActivateOutlineFlash with the remaining arguments; isPlayer is
    /// not passed on.
    /// </summary>
    public void StartOutlineFlash(float delay, CombatController cC, SpriteRenderer sR, Color outlineColor, float outlineSize, float alphaValue, float duration, bool turnOffAtEnd = true, bool fadeAway = false, float fadeSpeed = 0, float fadeStart = 0, float fadeEnd = 0, bool isPlayer = false)
    {
        print("COLOR! " + outlineColor.ToString());
        StartCoroutine(GF.ActivateOutlineFlash(delay, cC, sR, outlineColor, outlineSize, alphaValue, duration, turnOffAtEnd, fadeAway, fadeSpeed, fadeStart, fadeEnd));
    }

    /// <summary>
    /// Puts the game into the death state: removes buffs and extra outlines, silences the current
    /// music source, hides the player, party and HUD buttons, stops every entity, starts a dark red
    /// fade, plays an alert, and shows the death screen three real seconds later.
    /// </summary>
    public void ActivateDeathMode()
    {
        // Guards against running twice, which would repeat the sound and start a second
        // death-screen timer.
        if (deathMode == true)
        {
            return;
        }

        ///REMOVE CAMP + INVENTORY ELEMENTS
        foreach (GameObject thisObject in Tracker.ST.uiController.campingUIElements)
        {
            thisObject.SetActive(false);
        }

        // Destroys every buff object under the player's buff holder.
        foreach (Transform thisObject in Tracker.ST.playerController.buffHolder.transform)
        {
            Destroy(thisObject.gameObject);
        }

        // Outliners already destroyed are skipped by the Unity null check.
        foreach (SpriteRenderer thisOutliner in Tracker.ST.playerController.myEntityController.extraOutliners)
        {
            if (thisOutliner)
            {
                Destroy(thisOutliner.gameObject);
            }
        }

        ////REMOVE MUSIC
        if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source1)
        {
            // Only the source currently targeted is set to fade to volume 0.
            SceneController.sceneController.musicController.source1TargetV = 0f;
        }
        if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source2)
        {
            SceneController.sceneController.musicController.source2TargetV = 0f;
        }

        deathMode = true;

        //REMOVE CAMP + INVENTORY ELEMENTS
        foreach (GameObject thisObject in Tracker.ST.uiController.campingUIElements)
        {
            thisObject.SetActive(false);
        }

        ////REMOVE PLAYER
        Tracker.ST.playerController.mySpriteRenderer.enabled = false;
        Tracker.ST.playerController.myShadowSpriteRenderer.enabled = false;
        Tracker.ST.playerOverlay.gameObject.SetActive(false);

        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            Tracker.ST.partyController.partyMembers[i].SetActive(false);
        }

        ///CLOSE STAT WINDOW AND UI OBJECTS
        Tracker.ST.uiController.UpdateStatSlider();

        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }

        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }

        ////TELL AI TO GO HOME
        Tracker.ST.gameVariables.allDied = true;
        // Disabling the controller stops its Update, so player input no longer moves the
        // character.
        Tracker.ST.playerController.enabled = false;

        ////REMOVE TORCH
        Tracker.ST.playerController.myFakeRimLighterRenedrer.enabled = false;
        Tracker.ST.toggleLight.torchImage.SetActive(false);
        // Null entries in the entity list are skipped.
        for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
        {
            if (SceneController.sceneController.allEntities[i] != null)
            {
                SceneController.sceneController.allEntities[i].StopMovement();
            }
        }

        ////ACTIVATE BLACK
        ScreenFade thisScreenFade = Tracker.ST.screenFade;
        // Dark red with zero alpha; the fade then starts at currentAlpha 0 with moveGoal 1 and
        // fadeSpeed 0.25.
        thisScreenFade.fadeColor = new Color(.1f, 0f, 0f, 0f);
        if (thisScreenFade.myImageRenderer)
        {
            thisScreenFade.myImageRenderer.color = thisScreenFade.fadeColor;
        }
        if (thisScreenFade.mySpriteRenderer)
        {
            thisScreenFade.mySpriteRenderer.color = thisScreenFade.fadeColor;
        }
        thisScreenFade.moveGoal = 1f; thisScreenFade.fadeSpeed = .25f;
        thisScreenFade.currentAlpha = 0f;
        thisScreenFade.gameObject.SetActive(true);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.battleAlerts[2], 1f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(DelayDeathPopUp());
    }

    /// <summary>
    /// Real-time wait, so the death screen appears even if Time.timeScale is 0.
    /// </summary>
    public IEnumerator DelayDeathPopUp()
    {
        yield return new WaitForSecondsRealtime(3f);
        Tracker.ST.deathScreen.SetActive(true);
    }

    /// <summary>
    /// Restores the player sprites, overlay, controller, rim lighter and torch, and hides the fade
    /// and death screen. Party members, HUD buttons, camp UI and allDied set by ActivateDeathMode
    /// are not changed here.
    /// </summary>
    public void UndoDeath()
    {
        deathMode = false;
        Tracker.ST.playerController.mySpriteRenderer.enabled = true;
        Tracker.ST.playerController.myShadowSpriteRenderer.enabled = true;
        Tracker.ST.playerOverlay.gameObject.SetActive(true);
        Tracker.ST.playerController.enabled = true;
        Tracker.ST.playerController.myFakeRimLighterRenedrer.enabled = true;
        Tracker.ST.toggleLight.torchImage.SetActive(true);
        Tracker.ST.screenFade.gameObject.SetActive(false);
        Tracker.ST.screenFade.fadeColor.a = 1f;
        Tracker.ST.deathScreen.SetActive(false);
    }

    /// <summary>
    /// Sets a public instance field of this class to false by name through reflection; if no public
    /// field has that name, GetField returns null and SetValue throws.
    /// </summary>
    public void SetBoolFalse(string boolToSet)
    {
        Tracker.ST.gameVariables.GetType().GetField(boolToSet).SetValue(Tracker.ST.gameVariables, false);
    }

    /// <summary>
    /// Writes a plain-text dump of a character's or item's speech under StreamingAssets/Dialogues.
    /// The file is emptied first, then either the given Text's contents or a two-level walk of the
    /// dialogue graph from its starting and keyword nodes is appended.
    /// </summary>
    public void OutPutCharacterSpeechToFile(EntityStats thisEntity, ItemBase thisItem, Text thisText, DialogueGraph myDialogue)
    {
        // CreateDirectory does nothing when the folder already exists.
        System.IO.Directory.CreateDirectory(Application.streamingAssetsPath + "/Dialogues/");

        string fileName = "";
        string filePath = "";
        // Entities use the first word of their display name, so "Old Tom" writes Old.txt; items
        // write "Item - " plus their identified name.
        if (thisEntity)
        {
            fileName = thisEntity.displayName;
            string[] s = fileName.Split(' ');
            filePath = Application.streamingAssetsPath + "/Dialogues/" + s[0] + ".txt";
        }
        else if(thisItem != null){
            fileName = "Item - " + thisItem.identifiedName;
            filePath = Application.streamingAssetsPath + "/Dialogues/" + fileName + ".txt";
        }
        string fileText = "\n";
        
        // Either branch leaves an empty file, so each call replaces what an earlier call wrote.
        if (!System.IO.File.Exists(filePath))
        {
            System.IO.File.WriteAllText(filePath, "");
        }
        else
        {
            System.IO.File.WriteAllText(filePath, string.Empty);
        }

        // When a Text is given it is written alone and the dialogue graph is not read.
        if(thisText != null)
        {
            fileText += thisText.text;
            System.IO.File.AppendAllText(filePath, "\n" + fileText + "\n");
            return;
        }

        //FIRST
        myDialogue.current = myDialogue.startingNode;
        // Lines spoken by the starting node come first, each quoted under a "Text:" label.
        for (int i = 0; i < myDialogue.startingNode.whatIHaveToSay.Count; i++)
        {
            fileText += "Text: ";
            fileText += "\n\"";
            fileText += "   " + myDialogue.startingNode.whatIHaveToSay[i];
            fileText += "\"\n";
        }
        // For each option of the root, moves to that option's node and writes its label and lines;
        // myDialogue.current is changed by the walk and left at the last node visited.
        for (int i = 0; i < myDialogue.startingNode.options.Count; i++)
        {
            myDialogue.current = myDialogue.startingNode;
            fileText += "\n";
            fileText += "NodeName: " + myDialogue.startingNode.options[i].text;
            myDialogue.current.MoveNext(i);
            fileText += "\n";
            fileText += "\n";
            for (int x = 0; x < myDialogue.current.whatIHaveToSay.Count; x++)
            {
                fileText += "-   " + myDialogue.current.whatIHaveToSay[x];
                fileText += "\n";
            }
            for (int y = 0; y < myDialogue.current.options.Count; y++)
            {
                // Before each second-level step the walk returns to the root and retakes option i,
                // so every MoveNext starts from a known node.
                myDialogue.current = myDialogue.startingNode;
                myDialogue.current.MoveNext(i);
                string nodeName = myDialogue.current.nodeName;
                myDialogue.current.MoveNext(y);
                // A second-level node is written only when its name differs from its parent's, so
                // an option that stays on the same node adds nothing.
                if (nodeName != myDialogue.current.nodeName)
                {
                    fileText += "\n";
                    fileText += "NodeName2: ";
                    fileText += "\n";
                    for (int h = 0; h < myDialogue.current.whatIHaveToSay.Count; h++)
                    {
                        fileText += "Text2: ";
                        fileText += "\n\""; 
                        fileText += "   " + myDialogue.current.whatIHaveToSay[h];
                        fileText += "\"\n";
                    }
                }
            }
        }

        //SECOND
        ////KEYWORDS, USE SEPARATE CHECK
        myDialogue.current = myDialogue.keywordsNode;
        // The keyword section is written only when the graph has a keywords node, using the same
        // two-level pattern as above.
        if (myDialogue.current != null)
        {
            for (int i = 0; i < myDialogue.keywordsNode.options.Count; i++)
            {
                myDialogue.current = myDialogue.keywordsNode;
                fileText += "\n";
                fileText += "NodeName: " + myDialogue.keywordsNode.options[i].text;
                myDialogue.current.MoveNext(i);
                fileText += "\n";
                fileText += "\n";
                for (int x = 0; x < myDialogue.current.whatIHaveToSay.Count; x++)
                {
                    fileText += "-   " + myDialogue.current.whatIHaveToSay[x];
                    fileText += "\n";
                }
                for (int y = 0; y < myDialogue.current.options.Count; y++)
                {
                    myDialogue.current = myDialogue.keywordsNode;
                    myDialogue.current.MoveNext(i);
                    string nodeName = myDialogue.current.nodeName;
                    myDialogue.current.MoveNext(y);
                    if (nodeName != myDialogue.current.nodeName)
                    {
                        fileText += "\n";
                        fileText += "NodeName2: ";
                        fileText += "\n";
                        for (int h = 0; h < myDialogue.current.whatIHaveToSay.Count; h++)
                        {
                            fileText += "Text2: ";
                            fileText += "\n\"";
                            fileText += "   " + myDialogue.current.whatIHaveToSay[h];
                            fileText += "\"\n";
                        }
                    }
                }
            } 
        }
        // Everything built above goes into a single append at the end.
        System.IO.File.AppendAllText(filePath, "\n" + fileText + "\n");
    }

    /// <summary>
    /// Adds an extra outline sprite on a combat entity, either flashing through
    /// GF.ActivateOutlineFlash or set once as permanent, keeps it matched to the entity's outliner
    /// sprite, and records it in extraOutliners.
    /// </summary>
    public GameObject CreateEntityOutliner(CombatController cC, Color newColor, bool permanent)
    {
        // Walks backwards so RemoveAt does not shift entries that have not been checked yet;
        // destroyed outliners compare equal to null.
        for (int i = cC.entityController.extraOutliners.Count - 1; i > -1; i--)
        {
            if (cC.entityController.extraOutliners[i] == null)
            {
                cC.entityController.extraOutliners.RemoveAt(i);
            }
        }

        print("Adding outliner");
        // Cloned from the entity's own outliner renderer, then moved under the entity at zero
        // local offset.
        GameObject isrInstance = Instantiate(cC.entityController.outlinerSpriteRenderer.gameObject, Vector3.zero, Quaternion.identity);

        isrInstance.transform.SetParent(cC.gameObject.transform);
        isrInstance.transform.localPosition = Vector3.zero;

        isrInstance.SetActive(true);
        SpriteRenderer isr = isrInstance.GetComponent<SpriteRenderer>();
        Color tooltipOutlineColor = new Color(newColor.r, newColor.g, newColor.b, 1f);
        // The flash call gets size 1, alpha 0.75 and zero duration; the permanent path sets the
        // same size and alpha directly.
        if (permanent == false)
        {
            StartCoroutine(GF.ActivateOutlineFlash(0f, cC, isr, tooltipOutlineColor, 1f, .75f, 0f, false, false, 0f, 0f, 0f));
        }
        else
        {
            // Reading renderer.material gives this renderer its own material copy, so these values
            // do not change the shared outline material.
            isr.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, tooltipOutlineColor);
            isr.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, 1f);
            isr.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, .75f);
            isr.flipX = cC.entityController.mySpriteRenderer.flipX;
        }

        // ImageMatcher is given the new renderer, the entity's outliner renderer and the entity
        // controller.
        ImageMatcher iniMan = isrInstance.AddComponent<ImageMatcher>();
        iniMan.mySpriteRenderer = isrInstance.GetComponent<SpriteRenderer>();
        iniMan.copiedSpriteRenderer = cC.entityController.outlinerSpriteRenderer;
        iniMan.entityController = cC.entityController;

        // Registered so ActivateDeathMode can find and destroy it later.
        cC.entityController.extraOutliners.Add(isr);
        return isrInstance;
    }

    /// <summary>
    /// Updates mouseMoveTimer from mouse movement; it only tracks correctly if called once per
    /// frame.
    /// </summary>
    public void CheckMouseMovement()
    {
        if(Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            mouseMoveTimer += Time.unscaledDeltaTime;
        }
        else
        {
            // Any still frame clamps the timer into 0..1: after three seconds of movement it reads
            // 3, then drops to at most 1 on the first still frame.
            mouseMoveTimer = Mathf.Clamp(mouseMoveTimer - Time.unscaledDeltaTime, 0f, 1f);
        }
    }

    /// <summary>
    /// Sets the action, search and lore dropdowns interactable or not together.
    /// </summary>
    public void SetDropDownsInteractable(bool toSet)
    {
        Tracker.ST.uiController.actionDropdown.interactable = toSet;
        Tracker.ST.uiController.searchDropdown.interactable = toSet;
        Tracker.ST.uiController.loreDropdown.interactable = toSet;
    }

    /// <summary>
    /// Presses buttonLineUp[5] through the EventSystem, as a click would, but only when the input
    /// controller is hidden and none of the three dropdowns shows its list.
    /// </summary>
    public void AttemptMap()
    {
        print("map");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf || Tracker.ST.uiController.actionDropdown.transform.childCount > 1 || Tracker.ST.uiController.searchDropdown.transform.childCount > 1 || Tracker.ST.uiController.loreDropdown.transform.childCount > 1)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[5].gameObject.activeSelf == true)
        {
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[5]);
            // Selecting the button and sending a submit event runs its onClick handlers.
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// Presses buttonLineUp[2] when the input controller is hidden and the button is active; the
    /// next four methods do the same for indexes 0, 4 and 6.
    /// </summary>
    public void AttemptCamp()
    {
        print("Camp");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[2].gameObject.activeSelf == true)
        {
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[2]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    public void AttemptTorch()
    {
        print("Use Torch");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[0].gameObject.activeSelf == true)
        {
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[0]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    public void AttemptTalent()
    {
        print("Talent");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[4].gameObject.activeSelf == true)
        {
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[4]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    public void AttemptStealth()
    {
        print("Stealthing");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[6].gameObject.activeSelf == true)
        {
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[6]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// Toggles the search dropdown at buttonLineUp[1]: if its list is open it is closed, otherwise
    /// an open action or lore dropdown is closed first and the search dropdown is opened by a
    /// submit event.
    /// </summary>
    public void AttemptSearch()
    {
        print("Search");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[1].gameObject.activeSelf == true)
        {
            // Closing marks both DropDownDetector children as closed and hides the dropdown, then
            // returns without reopening it.
            if (Tracker.ST.uiController.searchDropdown.transform.childCount > 1)
            {
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[1].GetComponent<Dropdown>().Hide();
                return;
            }
            // The action dropdown is checked before the lore one, and only one of them is closed;
            // tempNoCloseDropdown is set to 3 before hiding.
            if (Tracker.ST.uiController.buttonLineUp[3].transform.childCount > 1)
            {
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                print("#############");
                Tracker.ST.uiController.buttonLineUp[3].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            else if (Tracker.ST.uiController.upperLeftButtons[1].transform.childCount > 1)
            {
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                print("@@@@@@@@@@@@@");
                Tracker.ST.uiController.upperLeftButtons[1].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            // The detector is marked open before the submit event that shows the list.
            Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = true;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[1]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Dropdown>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

        }
    }

    /// <summary>
    /// Same toggle pattern as AttemptSearch for the lore dropdown at upperLeftButtons[1], closing
    /// an open search or action dropdown first.
    /// </summary>
    public void AttemptLore()
    {
        print("Lore");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.upperLeftButtons[1].gameObject.activeSelf == true)
        {
            if (Tracker.ST.uiController.loreDropdown.transform.childCount > 1)
            {
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.upperLeftButtons[1].GetComponent<Dropdown>().Hide();
                return;
            }
            if (Tracker.ST.uiController.buttonLineUp[1].transform.childCount > 1)
            {
                print("#############");
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                Tracker.ST.uiController.buttonLineUp[1].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            else if (Tracker.ST.uiController.buttonLineUp[3].transform.childCount > 1)
            {
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                print("@@@@@@@@@@@@@");
                Tracker.ST.uiController.buttonLineUp[3].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = true;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.upperLeftButtons[1]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Dropdown>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);


        }
    }

    /// <summary>
    /// Same toggle pattern for the action dropdown at buttonLineUp[3], closing an open search or
    /// lore dropdown first.
    /// </summary>
    public void AttemptAction()
    {
        print("Action");
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }
        if (Tracker.ST.uiController.buttonLineUp[3].gameObject.activeSelf == true)
        {
            if (Tracker.ST.uiController.actionDropdown.transform.childCount > 1)
            {
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[3].GetComponent<Dropdown>().Hide();
                return;
            }
            if (Tracker.ST.uiController.buttonLineUp[1].transform.childCount > 1)
            {
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                print("#############");
                Tracker.ST.uiController.buttonLineUp[1].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.buttonLineUp[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            else if (Tracker.ST.uiController.upperLeftButtons[1].transform.childCount > 1)
            {
                Tracker.ST.playerController.tempNoCloseDropdown = 3;
                print("@@@@@@@@@@@@@");
                Tracker.ST.uiController.upperLeftButtons[1].GetComponent<Dropdown>().Hide();
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(1).GetComponent<DropDownDetector>().isOpen = false;
                Tracker.ST.uiController.upperLeftButtons[1].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = false;
            }
            Tracker.ST.uiController.buttonLineUp[3].transform.GetChild(0).GetComponent<DropDownDetector>().isOpen = true;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.buttonLineUp[3]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Dropdown>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);


        }
    }

    /// <summary>
    /// Presses upperLeftButtons[0] only when no settings screen, covering menu, map, shop, brewing,
    /// training, service, conversation, selection menu, ability list, open dropdown, disarm or
    /// exchange panel, stash, plaque, respec or camp is active; otherwise the key press is ignored.
    /// </summary>
    public void AttemptEscape()
    {
        print("Escape");
        if (Tracker.ST.uiController.settingsUIElements[0].activeSelf == false && !Tracker.ST.uiController.screenIsCoveredByMenu && !Tracker.ST.uiController.mapController.inMap && !Tracker.ST.uiController.shopping && !Tracker.ST.uiController.brewing && !Tracker.ST.uiController.training && !Tracker.ST.uiController.servicing && !Tracker.ST.uiController.talking && !Tracker.ST.uiController.locationSelectMenu.activeSelf && !Tracker.ST.uiController.charSelectMenu.activeSelf && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 &&
            Tracker.ST.uiController.actionDropdown.transform.childCount <= 1 && Tracker.ST.uiController.searchDropdown.transform.childCount <= 1 && Tracker.ST.uiController.loreDropdown.transform.childCount <= 1 && !Tracker.ST.uiController.disarmController.gameObject.activeSelf && !Tracker.ST.uiController.exchangeController.gameObject.activeSelf
            && Tracker.ST.uiController.stashInventoryElements[0].gameObject.activeSelf == false && Tracker.ST.uiController.alertController.plaqueOpen == false && Tracker.ST.uiController.respeccing == false && Tracker.ST.toggleLight.camping == false)
        {
            print("USING ESCAPE");
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.upperLeftButtons[0]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            // Set after the button's handlers have run.
            Tracker.ST.playerController.escPressed = true;

        }
    }

    /// <summary>
    /// Presses upperLeftButtons[0] whenever it is active, without the checks in AttemptEscape, and
    /// switches the menus to controller mode.
    /// </summary>
    public void AttemptEscape2()
    {
        print("Escape2");
        if (Tracker.ST.uiController.upperLeftButtons[0].activeSelf == true)
        {
            print("USING ESCAPE");
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.upperLeftButtons[0]);
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Tracker.ST.playerController.escPressed = true;
            Tracker.ST.database.usingController = true;
            // The cursor stays visible when mouse-with-joystick is enabled in settings.
            if (!Tracker.ST.settingsController.mouseWJoystick)
            {
                Cursor.visible = false;
            }
            Tracker.ST.database.SetMenuButtons();
        }
    }

    /// <summary>
    /// Destroys every dragged object still alive and clears the character-drag state. The list
    /// itself is not cleared; the destroyed entries are pruned as nulls on the next call.
    /// </summary>
    public void RemoveDraggedObjects()
    {
        // Walks backwards so RemoveAt does not skip entries.
        for (int i = draggedObjects.Count - 1; i > -1; i--)
        {
            if (draggedObjects[i] == null)
            {
                draggedObjects.RemoveAt(i);
            }
        }
        foreach (GameObject thisObject in draggedObjects)
        {
            Destroy(thisObject);
        }
        Tracker.ST.uiController.downOnCharacter = false;
        Tracker.ST.uiController.downCharObject = null;
    }

    /// <summary>
    /// Opens the book view using the info speaker, conversation and sprite assigned in the
    /// inspector, and marks the info speaker as the current talker first.
    /// </summary>
    public void OpenInfoConversation()
    {
        Tracker.ST.uiController.currentTalker = infoSpeaker;
        Tracker.ST.uiController.bookController.OpenBook( infoSpeaker, infoConversation, infoSprite, false);
    }

}
