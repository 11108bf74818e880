/*
 * Pages the party's shared inventory and a merchant's stock, opens and closes the world map, and
 * keeps several HUD pieces (combat toggles, formation slots, stat button tints, item use) in line
 * with game state. ToggleMap is the hub of the map path. It runs a chain of early-return guards,
 * then either restores or hides the world overlays, resumes or pauses time, and calls
 * DestroyMapTileMarkers or PlaceMapTileMarkers, which wipe and write pins on the two child
 * tilemaps under the fog blocker tilemap. The range methods only move a start index, drop the item
 * highlighter and repopulate their grid. FillToggleCombatButtons records and hides combat buttons
 * in buttonMenuToggles, and EmptyToggleCombatButtons reshows what was recorded and clears the
 * list. Most shared state lives on Tracker.ST and SceneController.sceneController rather than on
 * this class.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.Events;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Moves the shared inventory view to the first page when the argument is zero. For a nonzero
    /// argument it jumps to the page holding the last non-blank item, as long as the inventory
    /// count exceeds advanceBy; otherwise it stores that difference as the start index.
    /// </summary>
    public void ChangeDupInventoryRangeMax(int changeBy)
    {
        if (changeBy != 0)
        {
            // Only whether the argument is zero matters; its size is discarded. For example, 40
            // items with advanceBy 15 gives 25, so the positive branch runs.
            changeBy = partyController.inventoryItems.Count - advanceBy;
        }

        if (changeBy > 0)
        {
            int lastItem = partyController.inventoryItems.Count - 1;
            int newRange = (int)inventorySlots;

            // Scans backward for the last entry whose prefabName lacks the "blank_" prefix. If
            // every entry is blank, lastItem stays at Count - 1.
            for (int i = partyController.inventoryItems.Count - 1; i > -1; i--)
            {
                if (!partyController.inventoryItems[i].prefabName.StartsWith("blank_"))
                {
                    lastItem = i;
                    break;
                }
            }

            // Integer division already truncates, so this rounds lastItem down to the first index
            // of its page. With inventorySlots casting to 15 and lastItem 37, 37 / 15 = 2 and the
            // start becomes 30.
            newRange = (int)(Mathf.Floor(lastItem / (int)inventorySlots) * (int)inventorySlots);
            partyController.dupItemStartNum = newRange;
        }
        else
        {
            // Reached when the argument was zero, which sets the start to 0, or when Count does
            // not exceed advanceBy, in which case that zero or negative difference is stored as it
            // is.
            partyController.dupItemStartNum = changeBy;
        }

        // The highlighter sits on a slot of the old page, so it is destroyed before the grid is
        // rebuilt. The joystick controller's CheckDragPrep runs only after
        // PopulateSharedInventory.
        Destroy(itemHighlighter);
        PopulateSharedInventory();
        Tracker.ST.uiJoystickController.CheckDragPrep();
    }

    public void ChangeShopInventoryRange(int changeBy)
    {
        EntityController entityController = currentTalker.GetComponent<EntityController>();

        // Each unit of changeBy moves one 15-item page, and the result is clamped to 0..225,
        // giving 16 page starts. From 210, +1 gives 225; a further +1 would give 240 and is
        // clamped back to 225. From 0, -1 stays at 0.
        shopItemStartNum = Mathf.Clamp(shopItemStartNum + changeBy * 15, 0, 225);

        Destroy(itemHighlighter);
        PopulateShopInventory();
    }

    /// <summary>
    /// Works like ChangeDupInventoryRangeMax, but over the children of the merchant's
    /// items-for-sale holder with a fixed page size of 15, and it uses the argument directly. Any
    /// positive value jumps to the last non-blank item's page; zero or a negative value is stored
    /// as the start index.
    /// </summary>
    public void ChangeShopInventoryRangeMax(int changeBy)
    {
        EntityController merchant = currentTalker.GetComponent<EntityController>();

        if (changeBy > 0)
        {
            int lastItem = merchant.entityStats.myItemsForSaleHolder.childCount - 1;
            int newRange = (int)inventorySlots;

            // Children whose name starts with "blank_" are skipped from the end. If all are blank,
            // lastItem stays at the last child.
            for (int i = merchant.entityStats.myItemsForSaleHolder.childCount - 1; i > -1; i--)
            {
                if (!merchant.entityStats.myItemsForSaleHolder.GetChild(i).name.StartsWith("blank_"))
                {
                    lastItem = i;
                    break;
                }
            }

            // lastItem 47 gives 47 / 15 = 3, so the start becomes 45. Unlike
            // ChangeShopInventoryRange, this value is not clamped to 225.
            newRange = (int)(Mathf.Floor(lastItem / 15) * 15);
            shopItemStartNum = newRange;
        }
        else
        {
            shopItemStartNum = changeBy;
        }

        Destroy(itemHighlighter);
        PopulateShopInventory();
    }

    public void GenerateButtonFlasher(GameObject attachTo)
    {
        // Loads the icon highlighter prefab from Resources and instantiates it at the origin. Its
        // HighlightController then attaches it to the given button, and it is recorded in the
        // global iconHighlighters list.
        GameObject highlighter = Instantiate(Resources.Load("Prefabs/Highlighters/icon_highlighter") as GameObject, Vector3.zero, Quaternion.identity);
        highlighter.GetComponent<HighlightController>().AttachToButton(attachTo);
        Tracker.ST.gameVariables.iconHighlighters.Add(highlighter);
    }

    public void ToggleMap()
    {
        // Each guard returns before any state changes, so a blocked call leaves the cameras,
        // canvases, time scale and overlays untouched.
        if (SceneController.sceneController.cutsceneWithCombat) { return; }
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf) { return; }
        print("1");
        if (sceneController.dialogueOpen) { return; }
        // An info alert that is showing is cycled rather than blocking the toggle.
        if (showingInfo) { alertController.ClickCycle(); }
        print("2");
        // An open menu blocks opening the map but not closing it, because the menu test only
        // applies while inMap is false.
        if (SceneController.sceneController.disableAllClicking || (aMenuIsOpen && !Tracker.ST.mapController.inMap)) { return; }
        print("3");
        if (Tracker.ST.uiController.stashIsOpen) { return; }
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf) { return; }
        print("4");
        // An active alert is cycled so it does not sit over the map or the returning world view.
        if (alertController.gameObject.activeSelf) { alertController.ClickCycle(); }
        print("5");

        print("Toggling Map");
        // Clears the floating tooltip and its highlighter on both open and close, and points the
        // tutorial target at the map centre.
        Tracker.ST.floatingToolTip.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.gameVariables.tutorialObject = mapCenter;

        // Removes any title pop-ups left over from the previous view.
        foreach (Transform child in titlePopUpHolder)
        {
            Destroy(child.gameObject);
        }

        // The map title is refreshed from sceneTitle on every toggle, not only on open.
        Tracker.ST.mapController.mapName.text = SceneController.sceneController.sceneTitle;

        // The map only closes when no skill, ability or spell buttons are showing. If the map is
        // open and that holder has children, the method returns here, so the camera and canvas
        // toggles at the end stay in step with inMap.
        if (mapController.inMap && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount != 0) { return; }
        if (mapController.inMap && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0)
        {
            // Closing path. The joystick controller gets a 0.1 full lockout and its tab and rest
            // flags are set, marker placement is switched off, and inMap is cleared before time is
            // resumed.
            Tracker.ST.uiJoystickController.fullLockout = 0.1f;
            Tracker.ST.uiJoystickController.usedTabs = true;
            Tracker.ST.uiJoystickController.atRestLastFrame = false;
            mapController.placeMarker = false;
            if (SceneController.sceneController.secondFloorShadowContainer) { SceneController.sceneController.secondFloorShadowContainer.SetActive(true); }
            mapController.closeButton.gameObject.SetActive(false);
            mapController.inMap = false;

            print("Restarting Time 13b");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[3], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // Restores the time scale saved when the map opened, so play returns to whatever speed
            // was active before rather than to 1. The ambient light goes back to the dark blue
            // tint; opening swaps it for a warm one.
            Time.timeScale = Tracker.ST.timeController.timeScaleBeforeMap;
            RenderSettings.ambientLight = new Color(0f, (4f / 255f), (12f / 255f), 1f);

            // Pins are wiped on every close and rebuilt from scratch on every open, so markers
            // never carry over between visits.
            DestroyMapTileMarkers();

            if (sceneController.parallaxTile != null)
            {
                sceneController.parallaxTile.SetActive(true);
            }

            // Every step from here to the end of this branch mirrors the opening branch, with true
            // in place of false. A change to one branch needs the matching change in the other.
            if (sceneController.roomBlockers.Count > 0)
            {
                for (int i = 0; i < sceneController.roomBlockers.Count; i++)
                {
                    sceneController.roomBlockers[i].SetActive(true);
                }
            }

            Tracker.ST.torchImage.gameObject.SetActive(true);
            Tracker.ST.playerOverlay.gameObject.SetActive(true);

            // Monster sprites and the sprites of entities with usesNL are shown again, and rim
            // lighting is restored for every active entity.
            for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
            {
                if (SceneController.sceneController.allEntities[i] != null && SceneController.sceneController.allEntities[i].gameObject.activeSelf)
                {
                    if (SceneController.sceneController.allEntities[i].mySpriteRenderer != null && SceneController.sceneController.allEntities[i].isMonster)
                    {
                        SceneController.sceneController.allEntities[i].mySpriteRenderer.enabled = true;
                    }
                    if (SceneController.sceneController.allEntities[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                    {
                        SceneController.sceneController.allEntities[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = true;
                    }
                    if (SceneController.sceneController.allEntities[i].usesNL)
                    {
                        SceneController.sceneController.allEntities[i].mySpriteRenderer.enabled = true;
                    }
                }
            }

            // Townsfolk get their rim lighting, action alert and chat bubble back. Each piece is
            // restored only if it exists.
            for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
            {
                if (SceneController.sceneController.allTownsfolk[i] != null && SceneController.sceneController.allTownsfolk[i].gameObject.activeSelf
                    && SceneController.sceneController.allTownsfolk[i].entityShadows && SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting)
                {
                    if (SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                    {
                        SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = true;
                    }
                    if (SceneController.sceneController.allTownsfolk[i].actionAlert)
                    {
                        SceneController.sceneController.allTownsfolk[i].actionAlert.SetActive(true);
                    }
                    if (SceneController.sceneController.allTownsfolk[i].chatBubble && SceneController.sceneController.allTownsfolk[i].chatBubble.gameObject)
                    {
                        SceneController.sceneController.allTownsfolk[i].chatBubble.gameObject.SetActive(true);
                    }
                }
            }

            // The loop indexes partyMembers and allCharacterControllers with the same i, so both
            // lists must hold the same hero at each index.
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                if (Tracker.ST.partyController.partyMembers[i] != null && Tracker.ST.partyController.partyMembers[i].activeSelf
                    && Tracker.ST.partyController.allCharacterControllers[i].entityShadows && Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting
                    && Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                {
                    Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = true;
                }
            }

            // Heroes under the hero container also get their rim lighting back. Each child is
            // expected to carry an EntityController.
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject.activeSelf
                    && SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).GetComponent<EntityController>().entityShadows.fakeRimLighting.mySpriteRenderer != null)
                {
                    SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).GetComponent<EntityController>().entityShadows.fakeRimLighting.mySpriteRenderer.enabled = true;
                }
            }

            Tracker.ST.playerController.upClickDamper = 2;

        }
        else if (!mapController.inMap)
        {

            // Opening path. The outside radial menu is closed first.
            if (Tracker.ST.radialControllerOutside.gameObject.activeSelf)
            {
                Tracker.ST.uiJoystickController.ActivateRadialOutside(false);
            }

            mapCamera.enabled = true;
            mapController.dragged = false;
            mapController.joystickAtRest = false;

            // The walker button shows sprite 16 of the first party hero and is scaled to that
            // hero's iconSize. It is interactable only when a waypoint exists and the party is not
            // camping.
            mapController.walkerButton.GetComponent<Image>().sprite = Tracker.ST.partyController.allCharacterControllers[0].mySprites[16];
            mapController.walkerButton.interactable = mapController.wayPoint && !Tracker.ST.toggleLight.camping;
            mapController.walkerButton.transform.localScale = new Vector3(Tracker.ST.partyController.allCharacterStats[0].iconSize, Tracker.ST.partyController.allCharacterStats[0].iconSize, 1f);
            mapController.waypointButton.GetComponent<Image>().sprite = mapController.upMarker;
            // Second-floor shadows are hidden only when the scene's fadeSecondFloor is below 1.
            // The closing path reactivates them whenever the container exists.
            if (SceneController.sceneController.secondFloorShadowContainer && SceneController.sceneController.thisScene.fadeSecondFloor < 1f) { SceneController.sceneController.secondFloorShadowContainer.SetActive(false); }
            mapController.inMap = true;

            mapController.closeButton.gameObject.SetActive(true);
            print("Restarting Time 15");
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[2], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // The current scale must be saved before pausing. Saving it after the assignment would
            // store 0, and closing would then leave the game paused.
            Tracker.ST.timeController.timeScaleBeforeMap = Time.timeScale;
            Time.timeScale = 0f;
            RenderSettings.ambientLight = new Color(1f, (235f / 255f), (189f / 255f), 1f);

            // Pins go onto the tilemaps only after inMap is set and time is paused.
            PlaceMapTileMarkers();

            if (sceneController.parallaxTile != null)
            {
                sceneController.parallaxTile.SetActive(false);
            }

            if (sceneController.roomBlockers.Count > 0)
            {
                for (int i = 0; i < sceneController.roomBlockers.Count; i++)
                {
                    sceneController.roomBlockers[i].SetActive(false);
                }
            }

            // The torch and player overlay are hidden so they do not draw over the map.
            Tracker.ST.torchImage.gameObject.SetActive(false);
            Tracker.ST.playerOverlay.gameObject.SetActive(false);

            for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
            {
                if (SceneController.sceneController.allEntities[i] != null && SceneController.sceneController.allEntities[i].gameObject.activeSelf)
                {
                    if (SceneController.sceneController.allEntities[i].mySpriteRenderer != null && SceneController.sceneController.allEntities[i].isMonster)
                    {
                        SceneController.sceneController.allEntities[i].mySpriteRenderer.enabled = false;
                    }
                    if (SceneController.sceneController.allEntities[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                    {
                        SceneController.sceneController.allEntities[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = false;
                    }
                    if (SceneController.sceneController.allEntities[i].usesNL)
                    {
                        SceneController.sceneController.allEntities[i].mySpriteRenderer.enabled = false;
                    }
                }
            }

            for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
            {
                if (SceneController.sceneController.allTownsfolk[i] != null && SceneController.sceneController.allTownsfolk[i].gameObject.activeSelf
                    && SceneController.sceneController.allTownsfolk[i].entityShadows && SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting)
                {
                    if (SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                    {
                        SceneController.sceneController.allTownsfolk[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = false;
                    }
                    if (SceneController.sceneController.allTownsfolk[i].actionAlert)
                    {
                        SceneController.sceneController.allTownsfolk[i].actionAlert.SetActive(false);
                    }
                    if (SceneController.sceneController.allTownsfolk[i].chatBubble && SceneController.sceneController.allTownsfolk[i].chatBubble.gameObject)
                    {
                        SceneController.sceneController.allTownsfolk[i].chatBubble.gameObject.SetActive(false);
                    }
                }
            }

            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                if (Tracker.ST.partyController.partyMembers[i] != null && Tracker.ST.partyController.partyMembers[i].activeSelf
                    && Tracker.ST.partyController.allCharacterControllers[i].entityShadows && Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting
                    && Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting.mySpriteRenderer != null)
                {
                    Tracker.ST.partyController.allCharacterControllers[i].entityShadows.fakeRimLighting.mySpriteRenderer.enabled = false;
                }
            }

            for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject.activeSelf
                    && SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).GetComponent<EntityController>().entityShadows.fakeRimLighting.mySpriteRenderer != null)
                {
                    SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).GetComponent<EntityController>().entityShadows.fakeRimLighting.mySpriteRenderer.enabled = false;
                }
            }
        }

        // These are flips rather than assignments, so they stay correct only while the cameras and
        // canvases are in step with inMap.
        Tracker.ST.camera.gameObject.SetActive(!Tracker.ST.camera.gameObject.activeSelf);
        mapCamera.gameObject.SetActive(!mapCamera.gameObject.activeSelf);

        mapCanvasComp.enabled = !mapCanvasComp.enabled; //Toggling the map canvas
        mainCanvasComp.enabled = !mainCanvasComp.enabled; //Toggling the normal canvas


        // The map camera takes the main camera's x and y with z fixed at -24, so the map opens
        // over the same spot. A main camera at (12, 7, -10) puts the map camera at (12, 7, -24).
        Vector3 cameraZPosition = Tracker.ST.camera.transform.position;
        cameraZPosition[2] = -24f;
        mapCamera.transform.position = cameraZPosition;

        // ShowSecretsFound runs on both open and close.
        mapController.ShowSecretsFound();

    }

    /// <summary>
    /// Writes every map pin: the player, discovered doors, scene exits, found stashes and waiting
    /// heroes. It then swaps the map-only objects in. Child 0 of the fog blocker tilemap holds the
    /// pins and child 1 a color overlay, and DestroyMapTileMarkers relies on the same order.
    /// </summary>
    public void PlaceMapTileMarkers()
    {
        Tilemap pinTiles = SceneController.sceneController.fogBlockerTilemap.transform.GetChild(0).gameObject.GetComponent<Tilemap>();
        Tilemap pinTileColor = SceneController.sceneController.fogBlockerTilemap.transform.GetChild(1).gameObject.GetComponent<Tilemap>();

        // Converts world positions into cells of the pin tilemap by negating the truncated parent
        // position less 0.5. A parent at (10.5, -3.5) gives (10, -4), which negates to (-10, 4).
        Vector2Int blockerOffset = new Vector2Int((int)(pinTiles.transform.parent.transform.position.x - 0.5f), (int)(pinTiles.transform.parent.transform.position.y - 0.5f)) * -1;

        // With that offset, a player at (12, 7) is pinned at cell (12 - 1 - 10, 7 - 1 + 4) = (1,
        // 10). The same -1 shift is used for every pin.
        pinTiles.SetTile(new Vector3Int(Tracker.ST.playerController.playerPos.x - 1 + blockerOffset[0], Tracker.ST.playerController.playerPos.y - 1 + blockerOffset[1], 0), playerPositionTile);

        for (int i = 0; i < sceneController.thisScene.sceneDoors.Count; i++)
        {
            // A door is pinned only when it is discovered, not hidden, and flagged showOnMap.
            if (sceneController.thisScene.sceneDoors[i].discovered && !sceneController.thisScene.sceneDoors[i].hidden && sceneController.thisScene.sceneDoors[i].showOnMap)
            {
                pinTiles.SetTile(new Vector3Int(sceneController.thisScene.sceneDoors[i].positionX - 1 + blockerOffset[0], sceneController.thisScene.sceneDoors[i].positionY - 1 + blockerOffset[1], 0), greenHighLightTile);
            }
        }

        for (int i = 0; i < sceneController.exitList.Count; i++)
        {
            // These checks break instead of continuing. The first missing or inactive exit, or the
            // first exit without LoadNewArea, stops the loop, so later exits get no pin.
            if (!sceneController.exitList[i]) { break; }

            if (!sceneController.exitList[i].activeSelf) { break; }

            LoadNewArea exitArea = sceneController.exitList[i].GetComponent<LoadNewArea>();

            if (exitArea == null) { break; }

            print((int)exitArea.m_ExitDirection);
            // The exit tile is picked by the integer value of the exit direction, so exitTiles
            // needs an entry for every direction value. Positions are truncated toward zero.
            pinTiles.SetTile(new Vector3Int((int)sceneController.exitList[i].transform.position.x - 1 + blockerOffset[0], (int)sceneController.exitList[i].transform.position.y - 1 + blockerOffset[1], 0), exitTiles[(int)exitArea.m_ExitDirection]);
        }

        for (int i = 0; i < sceneController.allStashControllers.Count; i++)
        {
            // Stores an offset location for every stash, found or not. Because the offset is
            // already included, the SetTile calls below do not add it again.
            sceneController.allStashControllers[i].stashBase.myXLoc = sceneController.allStashControllers[i].transform.position.x + blockerOffset[0];
            sceneController.allStashControllers[i].stashBase.myYLoc = sceneController.allStashControllers[i].transform.position.y + blockerOffset[1];

            if (sceneController.allStashControllers[i].stashBase.found && sceneController.allStashControllers[i].stashBase.showOnMap)
            {
                // Picks the stash tile index: plant adds 2 and mineral adds 4. So a plain stash
                // uses tile 1, a plant 3, a mineral 5, and one marked as both uses 7.
                int arrayPosition = 0;

                if (sceneController.allStashControllers[i].stashBase.isPlant)
                {
                    arrayPosition += 2;
                }
                if (sceneController.allStashControllers[i].stashBase.isMineral)
                {
                    arrayPosition += 4;
                }

                // A stash that is not empty, or that regenerates, gets the tile for its kind at
                // arrayPosition + 1.
                if (!sceneController.allStashControllers[i].stashBase.empty || sceneController.allStashControllers[i].stashBase.regenerate)
                {
                    pinTiles.SetTile(new Vector3Int(Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myXLoc) - 1, Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myYLoc - 1), 0), stashTiles[arrayPosition + 1]);
                }

                if (sceneController.allStashControllers[i].stashBase.regenerate)
                {
                    // A regenerating stash then has its pin overwritten with stashTiles[2],
                    // whatever its kind, and gets stashTiles[6] on the color layer.
                    pinTiles.SetTile(new Vector3Int(Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myXLoc) - 1, Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myYLoc - 1), 0), stashTiles[2]);
                    pinTileColor.SetTile(new Vector3Int(Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myXLoc) - 1, Mathf.RoundToInt(sceneController.allStashControllers[i].stashBase.myYLoc - 1), 0), stashTiles[6]);
                }
            }
        }

        // Matches each container child to hero records by originalName. There is no break, so
        // every matching record is checked.
        for (int i = 0; i < sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
        {
            for (int y = 0; y < database._heroBaseCollection.Count; y++)
            {
                if (sceneController.containerDataHandler.heroContainerTransform.GetChild(i).name == database._heroBaseCollection[y].originalName)
                {
                    if (database._heroBaseCollection[y].waiting || database._heroBaseCollection[y].atKiosk)
                    {
                        print(database._heroBaseCollection[y].originalName);
                        print(database._heroBaseCollection[y].entityState);
                        // The pin uses the location stored in the hero's entity state, not the
                        // child's transform position.
                        pinTiles.SetTile(new Vector3Int((int)database._heroBaseCollection[y].entityState._lookup_entityLocX - 1 + blockerOffset[0], (int)database._heroBaseCollection[y].entityState._lookup_entityLocY - 1 + blockerOffset[1], 0), charPositionTile);
                    }
                }
            }
        }

        // Map-only objects are shown and mapRemoveObjects is hidden while the map is open.
        // DestroyMapTileMarkers reverses both.
        if (SceneController.sceneController.mapObjectsOnly != null)
        {
            SceneController.sceneController.mapObjectsOnly.SetActive(true);
        }

        if (SceneController.sceneController.mapRemoveObjects != null)
        {
            SceneController.sceneController.mapRemoveObjects.SetActive(false);
        }
    }

    public void DestroyMapTileMarkers()
    {
        Tilemap pinTiles = SceneController.sceneController.fogBlockerTilemap.transform.GetChild(0).gameObject.GetComponent<Tilemap>();
        Tilemap pinTileColor = SceneController.sceneController.fogBlockerTilemap.transform.GetChild(1).gameObject.GetComponent<Tilemap>();

        // Clears every cell inside each tilemap's bounds. That includes any tile on these layers
        // that PlaceMapTileMarkers did not write.
        foreach (var pos in pinTiles.cellBounds.allPositionsWithin)
        {
            pinTiles.SetTile(pos, null);
        }

        foreach (var pos in pinTileColor.cellBounds.allPositionsWithin)
        {
            pinTileColor.SetTile(pos, null);
        }

        if (SceneController.sceneController.mapObjectsOnly != null)
        {
            SceneController.sceneController.mapObjectsOnly.SetActive(false);
        }

        if (SceneController.sceneController.mapRemoveObjects != null)
        {
            SceneController.sceneController.mapRemoveObjects.SetActive(true);
        }
    }

    public void ColorSelectedButton(Image thisButton)
    {
        // Resets every stats button to white before tinting the chosen one (0.5, 1, 1), so at most
        // one of them stays tinted.
        for (int i = 0; i < statsLineUp.Count; i++)
        {
            statsLineUp[i].GetComponent<Image>().color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
        }

        thisButton.color = new Color(0.5f, 255f / 255f, 255f / 255f);
    }

    public void ResetButton(Image thisButton)
    {
        // Sets the button back to the plain white tint.
        thisButton.color = new Color(255f / 255f, 255f / 255f, 255f / 255f); ;
    }

    public void FillToggleCombatButtons()
    {
        // Does nothing outside combat.
        if (!sceneController.inCombat) { return; }

        // A non-empty list means a hide is already in effect, so the call does nothing.
        if (buttonMenuToggles.Count != 0) { return; }

        // Only buttons visible right now are recorded, so EmptyToggleCombatButtons reshows exactly
        // these and leaves the others hidden.
        if (skipTurnButton.activeSelf) { buttonMenuToggles.Add(skipTurnButton); }
        if (delayTurnButton.activeSelf) { buttonMenuToggles.Add(delayTurnButton); }
        if (fleeButton.activeSelf) { buttonMenuToggles.Add(fleeButton); }
        if (autoTurnButton.activeSelf) { buttonMenuToggles.Add(autoTurnButton); }
        if (movementDisplay.activeSelf) { buttonMenuToggles.Add(movementDisplay); }

        for (int i = 0; i < buttonMenuToggles.Count; i++)
        {
            buttonMenuToggles[i].SetActive(false);
        }

        turnOrderHolder.gameObject.SetActive(false);
        combatTooltipButton.SetActive(false);
    }

    public void EmptyToggleCombatButtons()
    {
        // Outside combat this returns before reshowing anything or clearing the list.
        if (!sceneController.inCombat) { return; }

        for (int i = 0; i < buttonMenuToggles.Count; i++)
        {
            buttonMenuToggles[i].SetActive(true);
        }

        // Clearing the list lets the next FillToggleCombatButtons call record afresh.
        buttonMenuToggles.Clear();

        turnOrderHolder.gameObject.SetActive(true);
    }

    public void FillFormationSlots()
    {
        // formationNames is indexed by slot, so it needs at least as many entries as
        // formationSlots. Each slot's scale is reset to 1 before it is filled.
        for (int i = 0; i < formationSlots.Count; i++)
        {
            formationSlots[i].transform.localScale = new Vector3(1f, 1f, 1f);
            // An empty name marks an unused slot, which gets the blank sprite at normal color.
            if (Tracker.ST.gameVariables.myVariables.formationNames[i] != "")
            {
                formationSlots[i].color = Color.white;

                formationSlots[i].sprite = partyController.allCharacterControllers[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].mySprites[0];

                // Only one status shows, in this priority order: no hit points tints the slot red,
                // petrification swaps in sprite 239, and poison tints it green.
                if (partyController.allCharacterStats[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].totalHitPoints <= 0)
                {
                    formationSlots[i].color = Color.red;
                }
                else if (partyController.allCharacterControllers[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].entityState.petrified)
                {
                    formationSlots[i].sprite = partyController.allCharacterControllers[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].mySprites[239];
                }
                else if (partyController.allCharacterCC[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].poisoned)
                {
                    formationSlots[i].color = Color.green;
                }

                // An occupied slot is scaled to its hero's iconSize, the same scale the map walker
                // button uses.
                float imgScale = partyController.allCharacterStats[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].iconSize;
                formationSlots[i].transform.localScale = new Vector3(imgScale, imgScale, 1f);
            }
            else
            {
                formationSlots[i].color = Color.white;
                formationSlots[i].sprite = blankSlot;
            }
        }
    }

    public void ConsumeItemProxy()
    {
        // The selected UI object's name carries the indices, split on '/'. Names with fewer than
        // two parts are ignored.
        if (!EventSystem.current.currentSelectedGameObject) { return; }

        if (EventSystem.current.currentSelectedGameObject.name.Split('/',System.StringSplitOptions.None).Length < 2) 
        {  
            return; 
        }

        string[] nameParts = EventSystem.current.currentSelectedGameObject.name.Split('/', System.StringSplitOptions.None);
        int itemIndex;
        // Part 0 must parse as an integer; otherwise the call logs and stops.
        if (!int.TryParse(nameParts[0], out itemIndex))
        {
            print("Invalid Parse");
            return;
        }

        // Part 0 indexes inventoryHolder's children and part 2 indexes partyMembers. A name whose
        // first part is 4 and third part is 1 selects inventory child 4 and party member 1.
        currentItem = partyController.inventoryHolder.GetChild(int.Parse(nameParts[0])).gameObject;
        currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;

        // Each attribute modifier rechecks its bonuses against the item before it is used.
        for (int i = 0; i < currentItemBase.itemAttributeModifiers.Count; i++)
        {
            currentItemBase.itemAttributeModifiers[i].CheckForBonuses(currentItemBase);
        }

        currentCharacter = partyController.partyMembers[(int.Parse(nameParts[2]))];

        // In combat, the entity whose turn it is replaces the character taken from the name.
        if (combatCycler != null) { currentCharacter = combatCycler.currentEntity; }

        characterStats = currentCharacter.GetComponent<EntityStats>();

        if (combatCycler != null)
        {
            // In combat the item is used at once: aMenuIsOpen is cleared if skill buttons are
            // showing, the item is consumed, the binary choice and selection states are finished,
            // and the method returns.
            if (skillAbilitySpellButtonHolder.childCount > 0)
            {
                aMenuIsOpen = false;
            }

            ConsumeItemWithChar();

            Tracker.ST.gameVariables.FinishBinaryChoice();
            Tracker.ST.gameVariables.FinishSelectionActive();
            return;
        }
        else
        {
            // Outside combat the item is not used yet. Consuming mode is switched on, all
            // characters are highlighted, and the item highlighter moves to the selected button.
            consuming = true;
            partyController.usingOptionOnCharacter = true;
            Destroy(itemHighlighter);
            HighLightAllCharacters(Tracker.ST.partyController.allCharacterStats);
            PlaceItemHighlighter(EventSystem.current.currentSelectedGameObject);

        }

        // Reached only outside combat. With a controller, the button highlighter targets the first
        // player button and the joystick's object list is rebuilt from the valid player buttons.
        if (Tracker.ST.database.usingController)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.playerButtons[0];
            Tracker.ST.uiJoystickController.objectsList = GF.AddValidPlayerButtons();

            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            // The highlighter is activated only when a target exists, but AdaptToObjectSize is
            // called either way.
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }

    }
}
