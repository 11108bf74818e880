/*
 * Menu-state bookkeeping, party stat sliders, combat button handlers and the two dropdown handlers
 * for the UI controller. CheckForMenus works out from ten toggle flags whether any menu is open.
 * When one is, it stops time and hides gameplay controls and health bars. When none is, it
 * restores the time scale, joystick, health bars and blinker coroutines, and in both cases it
 * returns the result. CreateStatSliders builds one slider per party member, and UpdateStatSlider
 * then refreshes those sliders along with the slot tints and revivals. The proxy methods call into
 * combatCycler only after movement, attack, ability and tutorial checks pass. LoreOption and
 * ActionOption act on the chosen dropdown index and then set the dropdown to a resting value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Recomputes aMenuIsOpen from the toggle flags on every call and returns it. Callers therefore
    /// set or clear a toggle first and then call this to apply the matching pause and show/hide
    /// state.
    /// </summary>
    public bool CheckForMenus()
    {
        print("Checking for Menus");

        // Re-reads the static scene controller on each call, so the sceneController.inCombat
        // checks below use the current one.
        sceneController = SceneController.sceneController;

        // The gold display is refreshed on both the open and close paths.
        partyGoldBox.text = partyController.goldCoins.ToString();

        // Any one of these ten flags counts as an open menu. A menu whose toggle is not listed
        // here will not pause the game or hide the controls.
        if (inventoryToggle == true || settingsToggle == true || creditsToggle == true || combatResolutionToggle == true || monsterStatisticsToggle == true || skillsPanelToggle == true || questsToggle == true || giveItemToggle == true || formationToggle == true || recipesToggle == true)
        {
            print("Menu Open true");
            aMenuIsOpen = true;
            showingStats = true;
            tooltipButton.SetActive(false);
            screenIsCoveredByMenu = true;
            joyStickButton.SetActive(false);
            ToggleJoystick(false);
            // buttonLineUp[2] is hidden while a menu is open and shown again on close only when
            // campEnabled is true.
            buttonLineUp[2].SetActive(false);

            // Time stops for every menu except the combat resolution panel, and never in scenes
            // whose name starts with "menu" (ordinal comparison).
            if (combatResolutionToggle == false && SceneController.sceneController.sceneName.StartsWith("menu", System.StringComparison.Ordinal) == false)
            {
                Time.timeScale = 0;
            }
            // Camp or Leave
            campingUIElements[0].transform.GetChild(0).gameObject.SetActive(false);

            // Combat health sliders are hidden under the menu. The close path shows them again
            // only under the knowHP/showHealthBar rules.
            if (sceneController.inCombat)
            {
                for (int i = 0; i < sceneController.combatCycler.activeSliders.Count; i++)
                {
                    if (sceneController.combatCycler.activeSliders[i] != null)
                    {
                        sceneController.combatCycler.activeSliders[i].gameObject.SetActive(false);
                    }
                }
            }

            // Pairs with EmptyToggleCombatButtons on the close path.
            FillToggleCombatButtons();

            // The loop starts at 1, so rotationControllers[0] is not refreshed. The close path
            // uses the same range.
            for (int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
            {
                Tracker.ST.dayNightController.rotationControllers[i].SetVisibility();
            }
        }
        else
        {
            print("Menu Open False");
            // Close path: dragged objects are cleared first so nothing stays attached to the
            // pointer after the menu goes away.
            Tracker.ST.gameVariables.RemoveDraggedObjects();
            if(duplicateOpen == true)
            {
                RemoveDuplicateSlots();
            }

            // Hide future tutorials that were opened
            if (Tracker.ST.tutorialManager.uiTutorials.IndexOf(Tracker.ST.tutorialManager.activeTutorial) > 0)
            {
                // IndexOf returns -1 when the active tutorial is not in the list and 0 when it is
                // the first one, so only a later tutorial triggers this. Index 0 itself is never
                // hidden by the loop.
                for (int i = 1; i < Tracker.ST.tutorialManager.uiTutorials.Count; i++)
                {
                    Tracker.ST.tutorialManager.uiTutorials[i].gameObject.SetActive(false);
                }
                SetTutorialState(false);
            }

            partyController.ShowDismissButtons(false);
            aMenuIsOpen = false;
            showingStats = false;
            saveLoadTab.SetActive(false);
            screenIsCoveredByMenu = false;
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            buyingTraits = false;
            lookingAtNewAbilities = false;

            // The skill menu is closed only when traits are not being viewed. displayAbilities is
            // set so the next opening shows abilities.
            if (skillSelectionMenu.activeSelf == true && lookingAtTraits == false)
            {
                skillSelectionMenu.SetActive(false);
                displayAbilities = true;
            }

            if (Tracker.ST.gameVariables.myVariables.campEnabled == true)
            {
                Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
            }

            if (sceneController.inCombat == true)
            {
                combatTooltipButton.SetActive(true);

                // A slider is shown again only if its value is above 0 and its combatant (matched
                // by GameObject name) either has knowHP on its monster base or has any stat change
                // with showHealthBar. For example, a monster with knowHP false and no such stat
                // change keeps its bar hidden.
                for (int i = 0; i < sceneController.combatCycler.activeSliders.Count; i++)
                {
                    if (sceneController.combatCycler.activeSliders[i] != null && sceneController.combatCycler.activeSliders[i].value > 0.0f)
                    {
                        for (int j = 0; j < combatCycler.allCombatController.Count; j++)
                        {
                            // Matching is by name, so every combatant whose name equals the
                            // slider's name is checked against that same slider.
                            if (combatCycler.allCombatController[j].name == sceneController.combatCycler.activeSliders[i].name)
                            {
                                if (Parser.GetMonsterBase(combatCycler.allCombatController[j].featController.myPrefabName).knowHP == true)
                                {
                                    sceneController.combatCycler.activeSliders[i].gameObject.SetActive(true);
                                }
                                else
                                {
                                    for (int k = 0; k < combatCycler.allCombatController[j].entityStats.statChange.Count; k++)
                                    {
                                        if (combatCycler.allCombatController[j].entityStats.statChange[k].SB.showHealthBar == true)
                                        {
                                            sceneController.combatCycler.activeSliders[i].gameObject.SetActive(true);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                // Camp or Leave
                campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
                // The tooltip button comes back everywhere except scenes whose name starts with
                // "menu", matching the pause rule on the open path.
                if(SceneController.sceneController.sceneName.StartsWith("menu", System.StringComparison.Ordinal) == false)
                {
                    tooltipButton.SetActive(true);
                }
                screenIsCoveredByMenu = false;
                // The joystick is reset before it is possibly re-enabled, so a stale drag does not
                // carry over.
                fixedJoystick.ResetJoystick();
                if (Tracker.ST.toggleLight.camping == false)
                {
                    joyStickButton.SetActive(true);
                    print("SETTING JOYSTICK BACK!!!!!!!!!!!!!!!");
                    print(database._myVariables.joystickUse);
                    print(Tracker.ST.gameVariables.myVariables.joystickUse);

                    if(SceneController.sceneController.inCombat == false)
                    {
                        // Uses the stored joystickUse preference from database._myVariables. The
                        // two prints above show it next to the in-game copy.
                        ToggleJoystick(database._myVariables.joystickUse);
                    }
                }
            }

            // Restores the time scale by context: campingTimeSpeed while camping, the combat speed
            // slider in combat, and 1 otherwise. This also runs in "menu" scenes, where the open
            // path never set it to 0.
            if (toggleLight.camping == false)
            {
                if (SceneController.sceneController.inCombat == false)
                {
                    Time.timeScale = 1;
                    print("Restarting Time 4");
                }
                else
                {
                    print("Restarting Time 11");
                    Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
                }
            }
            else
            {
                print("Restarting Time 12");
                Time.timeScale = sceneController.campingTimeSpeed;
            }

            EmptyToggleCombatButtons();

            for (int i = 1; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
            {
                Tracker.ST.dayNightController.rotationControllers[i].SetVisibility();
            }

            // In this branch every toggle is already false, so only the combat check decides
            // whether JoyStickButton(true) runs.
            if(inventoryToggle == false && SceneController.sceneController.inCombat == false)
            {
                JoyStickButton(true);
            }
        }

        // Blinker coroutines run while no menu is open and are stopped while one is. Each entry
        // and its blinker are null-checked.
        if(aMenuIsOpen == false)
        {
            for (int i = 0; i < Tracker.ST.gameVariables.allBlinkers.Count; i++)
            {
                if(Tracker.ST.gameVariables.allBlinkers[i] != null && Tracker.ST.gameVariables.allBlinkers[i].blinker != null)
                {
                    StartCoroutine(Tracker.ST.gameVariables.allBlinkers[i].blinker);
                }
            }
        }
        else
        {
            for (int i = 0; i < Tracker.ST.gameVariables.allBlinkers.Count; i++)
            {
                if (Tracker.ST.gameVariables.allBlinkers[i] != null && Tracker.ST.gameVariables.allBlinkers[i].blinker != null)
                {
                    StopCoroutine(Tracker.ST.gameVariables.allBlinkers[i].blinker);
                }
            }
        }

        // With simplerUI on, the three listed components are enabled only while a menu is open.
        if(Tracker.ST.settingsController.simplerUI == true)
        {
            Tracker.ST.buttonLocManager.simplerUIDisbale[0].enabled = aMenuIsOpen;
            Tracker.ST.buttonLocManager.simplerUIDisbale[1].enabled = aMenuIsOpen;
            Tracker.ST.buttonLocManager.simplerUIDisbale[2].enabled = aMenuIsOpen;
        }
        // Both paths end by clearing startedOverUI and hiding every thumbstick display object,
        // including the display's parent.
        Tracker.ST.playerController.startedOverUI = false;
        Tracker.ST.buttonLocManager.thumbStickOptions.SetActive(false);
        Tracker.ST.buttonLocManager.thumbStickDisplay.SetActive(false);
        Tracker.ST.buttonLocManager.thumbStickDisplay.transform.parent.gameObject.SetActive(false);
        Tracker.ST.buttonLocManager.leftDummyThumbstick.SetActive(false);
        Tracker.ST.buttonLocManager.rightDummyThumbstick.SetActive(false);
        Tracker.ST.buttonLocManager.fakeDynamicJoystickSquare.SetActive(false);
        Tracker.ST.buttonLocManager.fakeTop.SetActive(false);
        Tracker.ST.buttonLocManager.fakeRight.SetActive(false);

        return aMenuIsOpen;
    }

    /// <summary>
    /// Rebuilds the slider set from scratch: it clears the list, destroys the old children (Destroy
    /// takes effect at end of frame), then instantiates one active slider per party member.
    /// ui_playerSlotsLocs needs at least as many entries as there are party members.
    /// </summary>
    public void CreateStatSliders()
    {
        statSliders.Clear();

        foreach (Transform child in createdStatSliders.transform)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            GameObject createdSlider = Instantiate(statSlider, Vector3.zero, Quaternion.identity);
            createdSlider.SetActive(true);
            // Position and scale are set after parenting, so they are not altered by the
            // local-space conversion that SetParent applies.
            createdSlider.transform.SetParent(createdStatSliders.transform);
            statSliders.Add(createdSlider);
            statSliders[i].GetComponent<RectTransform>().anchoredPosition = ui_playerSlotsLocs[i];
            statSliders[i].transform.localScale = scaleFixer;
        }
    }

    /// <summary>
    /// Calls UpdateSliders and UpdateIconColors once per party member, then promotes the leader.
    /// The party-death check runs only when combatCycler is missing (Unity null test on the
    /// object).
    /// </summary>
    public void UpdateStatSlider()
    {
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            UpdateSliders();
            UpdateIconColors();
        }
        partyController.PromoteLeader();
        if (!Tracker.ST.uiController.combatCycler)
        {
            Tracker.ST.partyController.CheckForPartyDeath();
        }
    }

    /// <summary>
    /// Each slider's child 0 shows the hit-point ratio and child 1 the mana ratio, each current
    /// over max. Index i is checked against both allCharacterStats and statSliders, so a shorter
    /// list skips the extra members instead of indexing past its end.
    /// </summary>
    public void UpdateSliders()
    {
        if (statSliders != null)
        {
            if (statSliders.Count > 0)
            {
                for (int i = 0; i < partyController.partyMembers.Count; i++)
                {
                    if(i < partyController.allCharacterStats.Count)
                    {
                        if(i < statSliders.Count)
                        {
                            statSliders[i].transform.GetChild(0).GetComponent<Slider>().value = (partyController.allCharacterStats[i].totalHitPoints / partyController.allCharacterStats[i].totalMaxHP);
                            statSliders[i].transform.GetChild(1).GetComponent<Slider>().value = (partyController.allCharacterStats[i].totalManaPoints / partyController.allCharacterStats[i].totalMaxMP);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles at most six slots. A member with hit points above 0 gets its dead flags cleared and
    /// a tint chosen with poisoned before chilled before live. Otherwise it gets deadTint, and
    /// isDead is not set here.
    /// </summary>
    public void UpdateIconColors()
    {
        for (int i = 0; i < Mathf.Clamp(partyController.partyMembers.Count, 0, 6); i++)
        {
            // Captured before the dead flags are cleared, so a member brought back from 0 hit
            // points can be told apart from one that was already alive.
            bool wasDead = partyController.allCharacterCC[i].isDead;

            if (partyController.allCharacterStats[i].totalHitPoints > 0)
            {
                partyController.allCharacterCC[i].isDead = false;
                partyController.allCharacterControllers[i].entityState.dead = false;

                if (partyController.allCharacterCC[i].poisoned == true)
                {
                    ui_SlotImages[i].color = partyController.poisonedTint;
                }
                else if (partyController.allCharacterCC[i].chilled == true)
                {
                    ui_SlotImages[i].color = partyController.frostTint;
                }
                else
                {
                    ui_SlotImages[i].color = partyController.liveTint;
                }

                // A revived non-leader outside combat and camping is put back on the player's
                // trail. At party index 2, for example, it goes to followList[6] at z -1 if
                // followList has more than 6 entries, and to the player's position otherwise.
                if (SceneController.sceneController.inCombat == false && i != 0 && wasDead == true && Tracker.ST.toggleLight.camping == false)
                {
                    // IndexOf on the same list gives the member's first position there.
                    int index = Tracker.ST.partyController.partyMembers.IndexOf(partyController.partyMembers[i]);

                    if (Tracker.ST.playerController.followList.Count > (index*3))
                    {
                        partyController.partyMembers[i].transform.position = new Vector3(Tracker.ST.playerController.followList[index*3].x, Tracker.ST.playerController.followList[index*3].y, -1.0f);
                    }
                    else
                    {
                        partyController.partyMembers[i].transform.position = Tracker.ST.player.transform.position;
                    }

                    partyController.partyMembers[i].SetActive(true);
                    partyController.allCharacterControllers[i].followingPlayer = true;
                    print("FP: 8: " + i);
                }
                if (i == 0 && Tracker.ST.toggleLight.camping == false)
                {
                    //fix issue where player can get stuck if their only remaining party member
                    partyController.allCharacterControllers[i].followingPlayer = true;
                }
            }
            else
            {
                ui_SlotImages[i].color = partyController.deadTint;
            }
            ui_playerSlots[i].GetComponent<RectTransform>();
            // Slot scale is scaleFixer times the member's iconSize and is applied to both live and
            // dead slots.
            ui_playerSlots[i].GetComponent<RectTransform>().localScale = scaleFixer * partyController.allCharacterStats[i].iconSize;

        }
    }

    /// <summary>
    /// Refreshes the cached scene controller from the static, the same way CheckForMenus does.
    /// </summary>
    public void ReLinkScene()
    {
        sceneController = SceneController.sceneController;
    }

    /// <summary>
    /// Checks run in order: no skip while an entity moves, attacks or executes an ability. Next, a
    /// tutorial step without allowSkipOnly blocks it. Then, when clicking is deactivated, only a
    /// tutorial step that allows skip lets it through.
    /// </summary>
    public void SkipTurnProxy()
    {
        print("1");

        if (combatCycler.CheckMovements() == true)
        {
            return;
        }
        print("2");

        if (combatCycler.CheckAttacking() == true)
        {
            return;
        }
        print("3");

        if (combatCycler.combatAbilities.executingAbilityOrSpell == true)
        {
            return;
        }
        print("4");

        // The button holder is emptied before the tutorial checks, so a skip that a tutorial then
        // blocks still clears the ability buttons.
        foreach (Transform child in skillAbilitySpellButtonHolder)
        {
            Destroy(child.gameObject);
        }
        print("5");

        if (SceneController.sceneController.inTutorial == true)
        {
            // activeTutorial is tested with Unity's object truth check. currentIndex has to be a
            // valid index into tutorialObject.
            if (Tracker.ST.tutorialManager.activeTutorial && Tracker.ST.tutorialManager.activeTutorial.tutorialObject[Tracker.ST.tutorialManager.activeTutorial.currentIndex].allowSkipOnly == false)
            {
                // don't allow skip in tutorial
                return;
            }
        }
        print("6");

        if (SceneController.sceneController.clickingDeactivated == true)
        {
            print("7");

            if (SceneController.sceneController.inTutorial == true && Tracker.ST.tutorialManager.activeTutorial && Tracker.ST.tutorialManager.activeTutorial.tutorialObject[Tracker.ST.tutorialManager.activeTutorial.currentIndex].allowSkipOnly == true)
            {
                print("8");
                //allow skip in tutorial
            }
            else
            {
                print("9");
                // don't allow skip in tutorial
                return;
            }
        }
        print("10");

        combatCycler.SkipTurn();
        return;
    }

    /// <summary>
    /// Only the clickingDeactivated flag gates summoning. No movement, attack or ability checks
    /// apply here.
    /// </summary>
    public void SummonHeroProxy(string heroName)
    {
        if (SceneController.sceneController.clickingDeactivated == true)
        {
            // don't allow skip in tutorial
            return;
        }
        combatCycler.SummonHero(heroName);
        return;
    }

    /// <summary>
    /// Uses the same three busy checks as SkipTurnProxy. When clicking is deactivated, a delay goes
    /// through only if an active tutorial step has allowDelayOnly, and no active tutorial blocks
    /// it. Unlike skip, the button holder is left alone.
    /// </summary>
    public void DelayTurnProxy()
    {
        if (combatCycler.CheckMovements() == true)
        {
            return;
        }

        if (combatCycler.CheckAttacking() == true)
        {
            return;
        }

        if (combatCycler.combatAbilities.executingAbilityOrSpell == true)
        {
            return;
        }

        if (SceneController.sceneController.clickingDeactivated == true)
        {
            // don't allow delay in tutorial
            if (Tracker.ST.tutorialManager.activeTutorial == true)
            {
                if(Tracker.ST.tutorialManager.activeTutorial.tutorialObject[Tracker.ST.tutorialManager.activeTutorial.currentIndex].allowDelayOnly == false)
                {
                    return;
                }
                else
                {
                    //allow delay in tutorial
                }
            }
            else
            {
                // don't allow delay in tutorial
                return;
            }
        }

        combatCycler.DelayTurn(1);
        return;
    }

    /// <summary>
    /// Calls Flee with no state checks.
    /// </summary>
    public void FleeProxy()
    {
        combatCycler.Flee();
        return;
    }

    /// <summary>
    /// Both auto flags are set before AutoTurnPhase1 so that phase runs with the current entity
    /// already marked as on auto.
    /// </summary>
    public void AutoProxy()
    {
        if (SceneController.sceneController.clickingDeactivated == true)
        {
            return;
        }
        combatCycler.currentEntityController.usingAutoButton = true;

        combatCycler.currentEntityController.onAuto = true;
        combatCycler.AutoTurnPhase1();
    }

    /// <summary>
    /// Blocked selections set the dropdown back to 4. Otherwise index 0 opens monster statistics
    /// (the special variant when the round is over), 1 opens quests from the first entry, 2 opens
    /// teleport options outside combat, and 3 opens recipes. Any other index only restores time.
    /// </summary>
    public void LoreOption()
    {
        print("a");
        if (SceneController.sceneController.cutsceneWithCombat == true)
        {
            return;
        }

        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf == true)
        {
            return;
        }

        if (SceneController.sceneController.dialogueOpen == true || SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.disableUIClicking == true)
        {
            //has reached arbitrary code point, return dropdown to original state
            loreDropdown.value = 4;
            return;
        }

        if (Tracker.ST.uiController.stashIsOpen == true)
        {
            if(currentStashC == null || currentStashC.dropStash == true)
            {
                //has reached arbitrary code point, return dropdown to original state
                loreDropdown.value = 4;
                return;
            }
        }

        // The lore center becomes the tutorial target before any menu opens.
        Tracker.ST.gameVariables.tutorialObject = loreCenter;
        print("Cancelling Spellcasting from LoreOption");
        // Any spell being cast is cancelled before a lore menu takes over the screen.
        Tracker.ST.spellDetails.CancelSpellsCasting();
        // Time stops before the index is read; the previous scale comes back when no menu or
        // teleport options open.
        float previousTimeScale = Time.timeScale;
        Time.timeScale = 0;

        int index = loreDropdown.value;

        print("Menu Index: " + index);

        if (index == 0)
        {
            // combatCycler is tested for existence first, so outside combat the normal statistics
            // toggle is used.
            if (combatCycler && combatCycler.roundOver == true)
            {
                SpecialToggleMonsterStatistics();
            }
            else
            {
                ToggleMonsterStatistics();
            }
        }
        else if (index == 1)
        {
            questStartNum = 0;
            ToggleQuests();

        }
        else if (index == 2)
        {
            // Teleport restores time first and stops it again only when the options are actually
            // shown. In combat or when teleport is disabled, time keeps its previous scale.
            Time.timeScale = previousTimeScale;
            if (!SceneController.sceneController.inCombat)
            {
                if (Tracker.ST.gameVariables.myVariables.teleportDisabled == true)
                {
                    // When teleport is disabled, a red "Not Working" popup appears above the
                    // player instead.
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Not Working", Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, Color.red, Color.black, true, false, 0.0f, true, PopTextLocs.OABOVE, true));
                    
                }
                else
                {
                    Time.timeScale = 0;
                    ShowTeleportOptions();
                }
            }
        }
        else if (index == 3)
        {
            print("Potions!");
            ToggleRecipes();
        }
        else
        {
            Time.timeScale = previousTimeScale;
        }

        // Every index except 4 leaves the dropdown at 5. Choosing 4 leaves it at 4.
        if (index != 4)
        {
            loreDropdown.value = 5;
        }

    }

    /// <summary>
    /// Puts the last spell's sprite on option 4 of the action dropdown. Outside combat it also sets
    /// the player controller's setLastSprite flag.
    /// </summary>
    public void SetLastSpellSprite()
    {
        if (lastSpellImage != null)
        {
            actionDropdown.options[4].image = lastSpellImage;
        }

        if (!SceneController.sceneController.inCombat)
        {
            Tracker.ST.playerController.setLastSprite = true;
        }

    }

    /// <summary>
    /// Waits one frame end so the opened dropdown list exists, then fixes up option 4 of
    /// thisDropdown. The lookups themselves read actionDropdown's hierarchy. If actionDropdown has
    /// fewer than two children, the list is not built and the coroutine ends.
    /// </summary>
    public IEnumerator SetLastSpellSpriteIE(Dropdown thisDropdown)
    {
        yield return new WaitForEndOfFrame();
        // Don't have enough time to update with correct number of repeat spells so just say goodbye
        
        if(actionDropdown.transform.childCount < 2)
        {
            yield break;
        }

        print("sls: a");
        print("sls: b");
        if (lastSpellImage != null)
        {
            print("sls: c");
            thisDropdown.options[4].image = lastSpellImage;

            if(actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).gameObject == null)
            {
                yield return new WaitForEndOfFrame();
            }

            print("sls: d");
            // In Unity's default dropdown layout, the content's first child is the inactive item
            // template, so child 5 is the toggle for option 4.
            Toggle repeatSpellButton = actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(5).GetComponent<Toggle>();
            print("sls: e");

            if (repeatSpellButton != null)
            {
                // The item created from the template is renamed so it can be found by a
                // "RepeatSpell" name.
                repeatSpellButton.name = repeatSpellButton.name.Replace("NullOption", "RepeatSpell");

                print("sls: f");
                // The repeat button is greyed out (alpha 0.25, not interactable) when the caster's
                // mana is below the spell's cost. For example, 8 mana against a cost of 10
                // disables it, and 10 or more keeps it at full alpha.
                if (Tracker.ST.spellDetails.casterStats.totalManaPoints < Parser.GetSpellCost(Tracker.ST.spellDetails.casterStats, Tracker.ST.spellDetails.casterStats.skillsHolder.mySpells, Tracker.ST.spellDetails.thisSpell.skillName, false))
                {
                    print("sls: g");
                    repeatSpellButton.interactable = false;
                    repeatSpellButton.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 0.25f);
                }
                else
                {
                    print("sls: h");
                    repeatSpellButton.interactable = true;
                    repeatSpellButton.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                }
            }
        }
    }

    /// <summary>
    /// Blocked selections set the dropdown back to 5. Otherwise index 0 lists spells, 1 lists
    /// items, 2 digs, 3 opens whisper input, and 4 repeats the last spell. The whisper branch
    /// returns early while camping, before the final reset.
    /// </summary>
    public void ActionOption()
    {
        if (SceneController.sceneController.cutsceneWithCombat == true)
        {
            return;
        }

        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf == true)
        {
            return;
        }
        print("SkillAbilityHoder COunt: " + Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount);
        print("inputActive: " + Tracker.ST.uiController.inputScroll.activeSelf);

        // The info panel is hidden before the gate checks, so even a blocked selection closes it.
        Tracker.ST.infoController.gameObject.SetActive(false);

        if (SceneController.sceneController.dialogueOpen == true || SceneController.sceneController.disableAllClicking == true || SceneController.sceneController.disableUIClicking == true)
        {
            print(SceneController.sceneController.dialogueOpen);
            print(SceneController.sceneController.disableAllClicking);
            print(SceneController.sceneController.disableUIClicking);
            //has reached arbitrary code point, return dropdown to original state
            actionDropdown.value = 5;
            return;
        }
        if (Tracker.ST.uiController.stashIsOpen == true)
        {
            //has reached arbitrary code point, return dropdown to original state
            actionDropdown.value = 5;
            return;
        }

        // The action center becomes the tutorial target only after the gates pass.
        Tracker.ST.gameVariables.tutorialObject = actionCenter;

        int index = actionDropdown.value;

        if (lastSpellImage != null)
        {
            actionDropdown.options[4].image = lastSpellImage;
        }

        if (index == 0)
        {
            // Time stays stopped while the spell list is open.
            Time.timeScale = 0;

            print("Use Spell");

            foreach (Transform child in skillAbilitySpellButtonHolder)
            {
                Destroy(child.gameObject);
            }
            GenerateSpellsAbilitiesList("Spells");
            // The menu sound plays at half of the master volume.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[42], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else if (index == 1)
        {
            Time.timeScale = 0;

            print("Use Item");
            foreach (Transform child in skillAbilitySpellButtonHolder)
            {
                Destroy(child.gameObject);
            }
            GenerateItemList(true);

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[42], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else if (index == 2)
        {
            print("Use Shovel");

            // Range(0, 100) with int arguments gives 0 to 99, so a stash is buried only on a roll
            // of 0 with no dig bonus, and each point of modDigChance adds a 1% chance.
            float digChance = UnityEngine.Random.Range(0, 100);
            // With modDigChance 5, rolls 0 through 5 fall below 1, which is a 6-in-100 chance. A
            // large bonus can push every roll below 1.
            digChance -= Tracker.ST.partyController.allCharacterStats[0].modDigChance;

            // by having the new stash be a buried stash, new stash takes care of itself
            bool areAnyStashesHere = Tracker.ST.abilityDetails.CheckForBuriedStash();

            bool areAnyToggledStashesHere = Tracker.ST.abilityDetails.CheckForBuriedToggle();

            // A new buried stash is created only where neither a buried nor a toggled stash is
            // found. The delayed check then picks it up.
            if (areAnyStashesHere == false && areAnyToggledStashesHere == false && digChance < 1.0f)
            {
                Tracker.ST.abilityDetails.CreateBuriedStash(Tracker.ST.player.transform.position, Tracker.ST.abilityDetails.GenerateBuriedStashName());
                StartCoroutine(Tracker.ST.abilityDetails.CheckForStashDelayed());
            }

            // Dig sounds depend on the surface type. Surfaces not listed here play no sound.
            if (Tracker.ST.playerController.myEntityController.surfaceType == "grass" || Tracker.ST.playerController.myEntityController.surfaceType == "dirt" || Tracker.ST.playerController.myEntityController.surfaceType == "grit")
            {
                GF.PlayRandomSound(Tracker.ST.soundController.sfxPlayer, Tracker.ST.soundController.diggingDirt, 1.0f);
            }
            else if (Tracker.ST.playerController.myEntityController.surfaceType == "wood")
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.breakSounds[3], 1.0f);
            }
            else if (Tracker.ST.playerController.myEntityController.surfaceType == "stone")
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.hitSounds[7], 1.0f);
            }

            string surfaceName = "";
            surfaceName = Tracker.ST.playerController.myEntityController.surfaceType;

            //temp fix so that hangar doesn't crash
            if (surfaceName == "carpet")
            {
                surfaceName = "stone";
            }

            if (areAnyToggledStashesHere == false)
            {
                // The dig-spot prefab is loaded by path from the surface name, so each surface
                // type that reaches this point needs a matching prefab under Resources. No dig
                // spot is placed over a toggled stash.
                Instantiate(Resources.Load<GameObject>("Prefabs/Effects/dig_spot_" + surfaceName + "_1-1"), Tracker.ST.player.transform.position, Quaternion.identity);
            }

            print("Restarting Time 5");
            // Digging always ends with time at 1, whatever the camping or combat state.
            Time.timeScale = 1;
        }
        else if (index == 3)
        {
            print("Whisper");

            // trying to open while camping
            if (Tracker.ST.toggleLight.camping == true)
            {
                return;
            }

            // All clicking is disabled and the upper-left buttons and button line-up are hidden
            // before the speak input and magic word options open.
            SceneController.sceneController.disableAllClicking = true;

            for (int i = 0; i < upperLeftButtons.Count; i++)
            {
                upperLeftButtons[i].SetActive(false);
            }

            for (int i = 0; i < buttonLineUp.Count; i++)
            {
                buttonLineUp[i].SetActive(false);
            }            

            inputController.OpenInput("Speak", false, null, "speak");

            ShowMagicWordOptions();

            joyStick.SetActive(false);
            // The interaction joystick and its disc are hidden only when that joystick is not in
            // use.
            if (interactionJoystick.interactionJoystickInUse == false)
            {
                iaJoyStick.SetActive(false);
                interactionJoystick.buttonDisc.gameObject.SetActive(false);
            }
            if (joyStick.activeSelf == true)
            {
                iaJoyStick.SetActive(true);
                interactionJoystick.buttonDisc.gameObject.SetActive(true);
            }

            // Whisper plays its menu sound at full master volume, unlike the half volume used for
            // spells and items.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[38], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else if (index == 4)
        {
            // Repeating the last spell stops time, turns the joystick off and starts out-of-combat
            // casting. The cancel button appears only if casting actually began.
            Time.timeScale = 0;
            Tracker.ST.uiController.ToggleJoystick(false);
            Tracker.ST.spellDetails.SpellOutOfCombat(true);
            if(Tracker.ST.spellDetails.castingSpell == true)
            {
                Tracker.ST.spellDetails.cancelCastingButton.SetActive(true);
            }

            Tracker.ST.floatingToolTip.SetActive(false);
            // The highlighter object is destroyed, while the two floating tooltips are only
            // hidden.
            Destroy(Tracker.ST.toolTipItemHighlighter);

            Tracker.ST.floatingToolTip2.SetActive(false);
        }
        // Every path that reaches here leaves the action dropdown at 5, the same value the blocked
        // selections use.
        actionDropdown.value = 5;
    }
}
