/*
 * Sets up a combat scene when this component starts and, every late update, ticks a shared tooltip
 * counter and handles an F9 quick-load out of combat. Start resets UI and input state shared
 * through Tracker.ST and SceneController.sceneController, and builds two lists of neighbour
 * offsets. It then walks the parallel entity lists, destroying monsters that fail TestDestination
 * and giving surviving monsters hidden HP sliders, before firing combat-start triggers and
 * finishing the load. LateUpdate does nothing beyond the tooltip tick unless
 * SceneController.sceneController.combatCycler is set; the quick-load path tears down sliders,
 * turn order and combatants, asks the database to load save index 10 and disables this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System.Linq;
using UnityEngine.SceneManagement;
public partial class CombatCycler : MonoBehaviour
{
    /// <summary>
    /// Nothing below runs for a pass-through scene, so such a scene adds no battle to battlesFought
    /// and builds no sliders or offset lists.
    /// </summary>
    private void Start()
    {
        if (Tracker.ST.gameVariables.passThroughScene) { return; }

        // Any difficulty scale other than 3 clears nightmareUninterrupted; nothing here ever sets
        // it back to true.
        if (Tracker.ST.settingsController.directDifficultyScale != 3) { Tracker.ST.gameVariables.myVariables.nightmareUninterrupted = false; }

        // GetChild(1) depends on the child order under campCenter's parent.
        Tracker.ST.uiController.campCenter.transform.parent.GetChild(1).gameObject.SetActive(false);
        Tracker.ST.toggleLight.tiredText.transform.parent.gameObject.SetActive(false);
        Tracker.ST.uiJoystickController.SetWindowState("None");
        Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
        Tracker.ST.uiController.ResetTurnOutliners();
        Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
        Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
        Tracker.ST.buttonHighlighter.myTarget = null;
        inProgressAlert.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.floatingToolTip.SetActive(false);
        Tracker.ST.floatingToolTip2.SetActive(false);
        Tracker.ST.uiController.combatSummonButton.interactable = true;
        Tracker.ST.uiController.loreDropdown.interactable = false;

        Tracker.ST.mapController.CancelMaker();
        Tracker.ST.uiController.joyStick.SetActive(false);
        Tracker.ST.uiController.iaJoyStick.SetActive(false);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(false);
        Tracker.ST.uiController.interactionJoystick.failedAndStillPressed = false;

        // This is counted after the pass-through check, so each Start that reaches the setup
        // counts exactly one battle.
        Tracker.ST.gameVariables.myVariables.statTracker.battlesFought += 1;

        SceneController.sceneController.cutsceneWithCombat = false;
        SceneController.sceneController.disableCharClicking = false;
        uiController.musicParticles.gameObject.SetActive(false);

        // Both offset lists are cleared before filling so a second Start does not append
        // duplicates; entries are Vector2 values, so clearing lS afterwards leaves the copies
        // intact.
        surroundingTilesTwoLayers.Clear();
        List<Vector2> lS = GF.GetSpiralNum(2, 0, 0, 0, true);
        for (int i = 0; i < lS.Count; i++)
        {
            surroundingTilesTwoLayers.Add(lS[i]);
        }

        surroundingTilesThreeLayers.Clear();
        lS.Clear();
        lS = GF.GetSpiralNum(3, 0, 0, 0, true);
        for (int i = 0; i < lS.Count; i++)
        {
            surroundingTilesThreeLayers.Add(lS[i]);
        }
        // Only the first 24 two-layer offsets are kept, trimmed from the end, so any extra offsets
        // that GetSpiralNum(2, ...) returns past that count are dropped.
        while (surroundingTilesTwoLayers.Count > 24)
        {
            surroundingTilesTwoLayers.RemoveAt(surroundingTilesTwoLayers.Count - 1);
        }

        uiController.gridButton.SetActive(true);
        uiController.combatSummonButton.gameObject.SetActive(false);
        uiController.upperLeftButtons[0].SetActive(false);
        uiController.combatSummonButton.interactable = true;


        // The loop runs backwards because RemoveAt(i) shifts later items; with 5 entities,
        // removing index 3 leaves 0 to 2 where the next steps expect them. allCombatController and
        // allEntityStats must stay index-aligned with allEntitiesList.
        for (int i = allEntitiesList.Count - 1; i > -1; i--)
        {
            allCombatController[i].entityStats.myBuffer.SetActive(false);

            // Only enemies and entities whose prefab name is on the ally roster are tested;
            // everything else goes straight to EnterFieldDelayer.
            if (enemiesList.Contains(allCombatController[i].gameObject) || generateMonsterRoster.allyRoster.Contains(allCombatController[i].featController.myPrefabName))
            {
                // A monster that fails the test is removed from every list and destroyed, and the
                // continue skips EnterFieldDelayer for it; a non-monster that fails still has its
                // buffer added to entityColliders.
                if (!TestDestination(allCombatController[i], allCombatController[i].entityController))
                {
                    if (allCombatController[i].isMonster)
                    {
                        GameObject hsc = allEntitiesList[i];
                        enemiesList.Remove(hsc);
                        allEnemiesCC.Remove(allCombatController[i]);
                        allEntityStats.RemoveAt(i);
                        allEnemiesList.Remove(hsc);
                        enemiesCControllers.Remove(allCombatController[i]);
                        allEntitiesList.RemoveAt(i);

                        allLivingEntitiesList.Remove(hsc);
                        hiddenOutliners.Remove(allCombatController[i].behindSomethingSR);

                        // This removal comes last because the lines above still read
                        // allCombatController[i].
                        allCombatController.RemoveAt(i);//remove in this one

                        Destroy(hsc);
                        continue;
                    }

                    else
                    {
                        entityColliders.Add(allCombatController[i].entityStats.myBuffer);
                    }

                }
                else
                {
                    entityColliders.Add(allCombatController[i].entityStats.myBuffer);

                    /// monster stat bar


                    if (allCombatController[i].isMonster && !heroesList.Contains(allCombatController[i].gameObject))
                    {
                        // Sliders are made only for monsters that are not also in heroesList.
                        statSliderCC.Add(allCombatController[i]);
                        GameObject newSlider = Instantiate(uiController.combatStatSlider, Vector3.zero, Quaternion.identity);
                        Vector2 sliderPosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(allCombatController[i].transform.position);
                        newSlider.transform.SetParent(uiController.combatStatSlidersGroup, true);
                        newSlider.transform.position = sliderPosition;


                        // MakeSlidersSmaller
                        newSlider.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.15f, 1) * Tracker.ST.uiController.windowAdjustment;
                        newSlider.name = allCombatController[i].name;

                        // allEntitiesID stores the slider's index in statSliderCC, just appended,
                        // so the third slider made stores 2.
                        uiController.allEntitiesID.Add(statSliderCC.Count - 1);

                        allCombatController[i].mySlider = newSlider.GetComponent<UnityEngine.UI.Slider>();
                        uiController.combatStatSliders.Add(allCombatController[i].mySlider);

                        // GetChild(3) depends on the child order of the combatStatSlider prefab.
                        allCombatController[i].sliderText = newSlider.transform.GetChild(3).GetComponent<UnityEngine.UI.Text>();
                        allCombatController[i].sliderText.text = allCombatController[i].entityStats.totalHitPoints.ToString() + " / " + allCombatController[i].entityStats.totalMaxHP.ToString();
                        // When HP is above max, the max is shown as the current HP; 12 HP with max
                        // 10 reads "12 / 12" rather than "12 / 10".
                        if (allCombatController[i].entityStats.totalHitPoints > allCombatController[i].entityStats.totalMaxHP) { allCombatController[i].sliderText.text = allCombatController[i].entityStats.totalHitPoints.ToString() + " / " + allCombatController[i].entityStats.totalHitPoints.ToString(); }
                        uiController.sliderHPIndicators.Add(allCombatController[i].sliderText);

                        // The slider starts hidden, and the last entry of combatStatSliders added
                        // to activeSliders is this new slider.
                        newSlider.SetActive(false);

                        activeSliders.Add(uiController.combatStatSliders[uiController.combatStatSliders.Count - 1]);
                    }
                }
            }

            // Every entity that survives the pruning starts EnterFieldDelayer, including untested
            // ones; these coroutines are owned by this component.
            StartCoroutine(allCombatController[i].EnterFieldDelayer());

        }

        RandomizeProps();

        if (Tracker.ST.gameVariables.ambushed)
        {
            // The popup offset scales with canvasScale and dpiValue so it sits at a similar screen
            // distance across resolutions.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Ambush!", transform, new Vector3(0, -1.0f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue, 0), 3, 1.0f, Color.red, new Color(0, 0, 0, 0.95f), true));
        }

        SceneController.sceneController.FinishedLoading();
        SceneController.sceneController.loadNewArea.PreUnloadCombat();
        Tracker.ST.gameVariables.exitingCombat = true;
        // Opening triggers run in child order. An active trigger without combatStart is skipped
        // here, and the setup below still runs.
        for (int i = 0; i < activateTriggers.childCount; i++)
        {
            if (activateTriggers.GetChild(i).gameObject.activeSelf)
            {
                TriggerController f = activateTriggers.GetChild(i).GetComponent<TriggerController>();
                // Triggers marked for combat start fire once and are then disabled.
                if (!f.combatStart) { continue; }
                f.TriggerInitiate();
                f.DisableTrigger();
            }
        }

        print("IB Count: " + Tracker.ST.partyController.inventoryItems.Count.ToString());
        print("SB Count: " + Tracker.ST.partyController.inventoryItemsSB.Count.ToString());
        print("Item Count: " + Tracker.ST.partyController.inventoryHolder.childCount.ToString());
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("2048 / " + (2048 / Tracker.ST.cameraController.aspectRatio).ToString());
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");
        print("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000");

        StartCoroutine(uiController.SplitLoadingScreen());
        // The time scale stays at the slider value until something else changes it.
        Time.timeScale = Tracker.ST.settingsController.combatEntrySpeedSlider.value;
        print("CS a");
        if (Tracker.ST.gameVariables.myVariables.combatTeleportation) { Tracker.ST.uiController.combatSummonButton.gameObject.SetActive(true); }
        else { Tracker.ST.uiController.combatSummonButton.gameObject.SetActive(false); }

        print("CS b");
        // firstEnemy is only updated when enemies remain after pruning; otherwise it keeps its
        // previous value.
        if (enemiesList.Count > 0) { Tracker.ST.uiController.firstEnemy = enemiesList[0]; };

        print("CS c");

        print("CS d");
        if (campFire != null)
        {
            // Child index 2 is turned on only when the campfire has at least three children;
            // otherwise a message is logged.
            if (campFire.transform.childCount > 2)
            {
                campFire.transform.GetChild(2).gameObject.SetActive(true);
            }
            else { print("Campfire missing"); };
        }
        print("CS e");
        Tracker.ST.playerController.enteringBattle = false;
        Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
        // The highlighter moves to the screen point of the world origin only while no binary
        // choice is showing.
        if(!Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(new Vector3(0, 0, 0));
        Tracker.ST.uiJoystickController.selectButtonDown = false;
        Tracker.ST.uiJoystickController.showingKeys = false;
        Tracker.ST.uiJoystickController.ShowKeys(false);
        SetTirednessValues();

    }

    private void LateUpdate()
    {
        // The counter falls by unscaled time, so it ticks in real seconds whatever timeScale Start
        // set, and it is clamped to 0..1; 0.5 with a 0.02 s frame becomes 0.48. It runs before the
        // combatCycler check, so it ticks even outside combat.
        if (!Tracker.ST.gameVariables.haltCountdown)
        { Tracker.ST.gameVariables.masterTooltipCounter = Mathf.Clamp(Tracker.ST.gameVariables.masterTooltipCounter - Time.unscaledDeltaTime, 0, 1); }

        if (!SceneController.sceneController.combatCycler)
        {
            return;
        }

        // MakeBrutesBig runs every frame that combatCycler is set, after which bruteStage is
        // always 2.
        MakeBrutesBig();
        bruteStage = 2;

        if (roundBegun && (Input.GetKeyDown("f9")))
        {
            // Each of these early returns exits LateUpdate, so the tutorial checks at the end are
            // skipped on that frame too.
            if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            {
                return;
            }

            if (Tracker.ST.uiController.inputScroll.gameObject.activeSelf)
            {
                return;
            }

            if (Tracker.ST.uiController.scrollController.gameObject.activeSelf)
            {
                return;
            }

            print("Quick loading");

            // Wards and spell casting are only cancelled after this check, so a quick-load
            // blocked here keeps them.
            if (SceneController.sceneController.disableAllClicking || Tracker.ST.partyController.spreading) { return; }

            Tracker.ST.wardMasterController.RemoveCombatWards();
            Tracker.ST.spellDetails.CancelSpellsCasting();

            if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            {
                return;
            }

            // This stops only coroutines started on this component, which include
            // SplitLoadingScreen, the popup text and every EnterFieldDelayer started in Start.
            StopAllCoroutines();
            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);

            // Clearing allowSceneActivation keeps a pending async load from activating while the
            // combat is torn down.
            SceneController.sceneController.loadNewArea.async.allowSceneActivation = false;
            SceneController.sceneController.inCombat = false;
            Tracker.ST.cameraController.inCombat = false;

            quickSlots.SetActive(false);
            Tracker.ST.floatingToolTip.SetActive(false);

            Destroy(Tracker.ST.toolTipItemHighlighter);

            Tracker.ST.floatingToolTip2.SetActive(false);
            Tracker.ST.uiController.movementDisplay.SetActive(false);

            // Destroy is deferred to the end of the frame, so the children can be walked while
            // being destroyed; the three slider lists are cleared together to stay aligned.
            foreach (Transform child in uiController.combatStatSlidersGroup)
            {
                Destroy(child.gameObject);
            }
            uiController.allEntitiesID.Clear();
            uiController.combatStatSliders.Clear();
            uiController.sliderHPIndicators.Clear();

            foreach (Transform child in uiController.turnOrderHolder)
            {
                print("Emptying turn order holder");
                // The child at sibling index 0 is kept, and every other turn-order entry is
                // destroyed.
                if (child.GetSiblingIndex() != 0)
                {
                    Destroy(child.gameObject);
                }
            }

            uiController.skipTurnButton.SetActive(false);
            uiController.delayTurnButton.SetActive(false);
            uiController.autoTurnButton.SetActive(false);
            uiController.movementDisplay.SetActive(false);
            uiController.fleeButton.SetActive(false);

            Tracker.ST.playerController.enteringBattle = false;
            Tracker.ST.playerController.actionWalkLock = false;
            PutItemsBackIntoPlace(false);
            SceneController.sceneController.sceneName = "menu_start";

            for (int i = 0; i < allCombatController.Count; i++)
            {
                // Any combatant whose weapon name contains "torch" switches the torch back on and
                // makes combatTorch the player light; every combatant is then destroyed, but the
                // list itself is not cleared here.
                if (allCombatController[i].myWeapon.name.Contains("torch"))
                {
                    Tracker.ST.toggleLight.torchStatus = true;
                    Tracker.ST.shadowController.playerLight = Tracker.ST.combatTorch;
                }
                Destroy(allCombatController[i].gameObject);
            }

            Tracker.ST.player.SetActive(true);
            Tracker.ST.uiController.loadingScreen.SetActive(false);
            Tracker.ST.database.autoSaving = true;
            uiController.gridButton.SetActive(false);
            // The load mode is set before SetSaveIndex(10) is called.
            Tracker.ST.database._savingOrLoading = "Load";
            Tracker.ST.database.SetSaveIndex(10);

            // Disabling the component stops later Update and LateUpdate calls, so the quick-load
            // runs once; the tutorial check below still runs on this frame.
            enabled = false;
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
        }

        // Tutorial checks run every frame while tutorialChecking is set, but only on frames that
        // reach this point.
        if (Tracker.ST.gameVariables.tutorialChecking) { RunTutorialChecks(); }

    }
}
