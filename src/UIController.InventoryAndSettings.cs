/*
 * Handles the toggles for two-handed wielding, credits, settings and inventory in a partial UI
 * controller, working mostly through shared objects reached via Tracker.ST and SceneController.
 * The credits, settings and inventory toggles flip their own flag, clear the other panel flags
 * they handle and then call ToggleAllTabs. Settings and inventory start with a chain of early
 * returns for dialogue, cutscene combat, open scroll or input windows and disabled clicking.
 * ToggleInventory also serves as the portrait-click handler for allied targeting in combat, disarm
 * character picking, respeccing and character-targeted spells or consumables, and each of these
 * returns before the panel logic. After a toggle, sounds, highlight buttons and
 * playerController.upClickDamper are set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Flips usingTwoHanded on the current item and shows the result on the shield slot. The guard
    /// lets the call through only when equipment child 5 is named "blank_item" or the worn item at
    /// index 5 has overrideShieldUse set.
    /// </summary>
    public void ToggleWeildTowHanded()
    {
        if (characterStats.equipmentHolder.transform.GetChild(5).gameObject.name != "blank_item" && !(characterStats.myWornEquipmentIB[5].overrideShieldUse))
        {
            return;
        }
        // Clears the info box to a single newline before the item and stat boxes are refilled
        // below.
        unifiedInfoBox.text = "\n";
        ItemBase toolTipA = currentItem.GetComponent<ItemHolder>().itemBase;

        // The effective strength requirement is strReq minus strReqMod minus the first attribute
        // modifier's modStrReq. Example: 20 - 2 - 3 = 15; with totalSTR 14 and the item already in
        // two-handed mode, the flag is left as it is and only the item boxes are refilled.
        if ((toolTipA.strReq - toolTipA.strReqMod - toolTipA.itemAttributeModifiers[0].modStrReq) > characterStats.totalSTR && toolTipA.usingTwoHanded)
        {
            FillItemBoxes();
            return;
        }

        toolTipA.usingTwoHanded = !toolTipA.usingTwoHanded;
        if (toolTipA.usingTwoHanded)
        {
            // Two-handed mode: the shield slot shows the weapon slot's sprite, tinted reddish and
            // partly transparent (alpha 153 of 255).
            ItemShieldSlot.GetComponent<Image>().sprite = ItemWeaponSlot.GetComponent<Image>().sprite;
            ItemShieldSlot.GetComponent<Image>().color = new Color32(255, 120, 120, 153);
            FillItemBoxes();
        }
        else
        {
            // One-handed mode: the sprite comes back from the Image on the shield slot's first
            // child, and the tint returns to opaque white.
            ItemShieldSlot.GetComponent<Image>().sprite = ItemShieldSlot.transform.GetChild(0).GetComponent<Image>().sprite;
            ItemShieldSlot.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            FillItemBoxes();
        }
        // Stats and the personal inventory are refilled after either branch so that they follow
        // the new flag.
        FillStatBoxes();
        PopulatePersonalInventory();
    }
    /// <summary>
    /// In any scene whose name starts with "menu" (ordinal compare), this only hides the credits
    /// root and returns without flipping creditsToggle.
    /// </summary>
    public void ToggleCredits()
    {
        if (SceneController.sceneController.sceneName.StartsWith("menu", StringComparison.Ordinal))
        {
            creditsUIElements[0].SetActive(false);
            return;
        }
        // Damage icons and newMonster are removed before the panels switch.
        foreach (Transform child in damageIconHolder)
        {
            Destroy(child.gameObject);
        }
        Destroy(newMonster);
        // Flips creditsToggle and clears every other panel flag handled here, including
        // skillsPanelToggle and giveItemToggle, before ToggleAllTabs runs.
        creditsToggle = !creditsToggle;
        inventoryToggle = false;
        print("turning Off 17");
        displayInventory = false;
        settingsToggle = false;
        questsToggle = false;
        recipesToggle = false;
        formationToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;
        skillSelectionMenu.SetActive(false);
        ToggleAllTabs();
        // Clears pending pop-ups and the children of the spells button.
        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in spellsButton.transform)
        {
            Destroy(child.gameObject);
        }
        // This is the same value that the settings and inventory toggles set near their end.
        Tracker.ST.playerController.upClickDamper = 2;
        // Re-enables the fourth child (index 3) under the credits root's first child on every
        // non-menu call.
        Tracker.ST.uiController.creditsUIElements[0].transform.GetChild(0).transform.GetChild(3).gameObject.SetActive(true);
        // Joystick window state and menu buttons are reset only when the settings root is not
        // showing, so open settings keep their navigation.
        if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf)
        {
            print("Setting Credits Buttons 2");
            if (SceneController.sceneController.sceneName == "menu_start")
            {
                Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
            }
            else
            {
                Tracker.ST.uiJoystickController.SetWindowState("None");
            }
            Tracker.ST.database.SetMenuButtons();
        }
    }
    /// <summary>
    /// The first four guards return before anything changes: dialogue open without allowSettings,
    /// the input scroll, cutscene combat, or the scroll controller being active.
    /// </summary>
    public void ToggleSettings()
    {
        if (SceneController.sceneController.dialogueOpen && !Tracker.ST.uiController.scrollController.allowSettings)
        {
            return;
        }
        if (inputScroll.gameObject.activeSelf)
        {
            return;
        }
        if (SceneController.sceneController.cutsceneWithCombat)
        {
            return;
        }
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf)
        {
            return;
        }
        print("Canceling Spell Casting from Toggle Settings");
        // Spells are cancelled, achievements hidden, controller-only buttons hidden and the stash
        // closed before the second set of guards below. A call blocked at those guards has already
        // made these changes.
        Tracker.ST.spellDetails.CancelSpellsCasting();
        achievementElements[0].SetActive(false);
        // In controller mode, every button listed in disableIfController is hidden.
        if (database.usingController)
        {
            foreach (Button bt in database.disableIfController)
            {
                bt.gameObject.SetActive(false);
            }
        }
        if (currentStashC != null)
        {
            CloseStash();
        }
        if (sceneController.disableAllClicking || partyController.spreading)
        {
            return;
        }
        if (inputController.gameObject.activeSelf)
        {
            return;
        }
        Tracker.ST.keyMapperController.ClearWindows();
        Tracker.ST.playerController.settingsValidity = false;
        Tracker.ST.settingsCover.gameObject.SetActive(false);
        Tracker.ST.uiController.sortingMenu.SetActive(false);
        // Any trade or conversation mode (shopping, talking, brewing, training, servicing) closes
        // both the shop and the book before settings open.
        if (shopping || talking || brewing || training || servicing)
        {
            CloseShop();
            bookController.CloseBook();
        }
        // An open alert scroll is advanced with ClickCycle.
        if (alertScroll.activeSelf)
        {
            alertController.ClickCycle();
        }
        Destroy(newMonster);
        // settingsToggle flips only outside combat or after the whole party has died. In combat
        // the flags stay as they are, but the sound and button handling below still run.
        if (!sceneController.inCombat || Tracker.ST.gameVariables.allDied)
        {
            settingsToggle = !settingsToggle;
            creditsToggle = false;
            inventoryToggle = false;
            print("turning Off 19");
            displayInventory = false;
            recipesToggle = false;
            formationToggle = false;
            skillsPanelToggle = false;
            monsterStatisticsToggle = false;
            questsToggle = false;
            giveItemToggle = false;
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            ToggleAllTabs();
        }
        // Clears any pending joystick interaction before the branch on the panel's real state.
        Tracker.ST.uiController.interactionJoystick.CleanseInteraction();
        // This branch depends on whether the settings root is actually active after ToggleAllTabs,
        // not on settingsToggle. On opening, the old save image coroutine starts and the settings
        // buttons are set everywhere except menu_start.
        if (settingsUIElements[0].activeSelf)
        {
            StartCoroutine(Tracker.ST.database.GenerateOldSaveImage());
            if (Tracker.ST.database._savingOrLoading == "")
            {
                // The open sound (index 47) plays at 0.35 × master volume, and only while
                // _savingOrLoading is empty. Closing uses index 48 in the same way.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[47],
                0.35f * Tracker.ST.settingsController.masterSoundVolume);
            }
            if (SceneController.sceneController.sceneName != "menu_start")
            {
                Tracker.ST.database.SetSettingsButtons();
            }
        }
        else
        {
            if (Tracker.ST.database._savingOrLoading == "")
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[48],
                    0.35f * Tracker.ST.settingsController.masterSoundVolume);
            }
            print("Resetting Buttons From Toggle Setting");
            // On closing, highlight buttons are reset, and camping buttons are restored if the
            // camping UI is showing.
            Tracker.ST.database.ResetHighlightButtons();
            if (campingUIElements[0].activeSelf)
            {
                Tracker.ST.toggleLight.SetCampingHighlightButtons();
            }
        }
        Tracker.ST.playerController.upClickDamper = 2;
        // If the preferences subpanel was open, it is hidden and the whole method runs again. That
        // nested pass flips settingsToggle a second time when the combat check at 146 lets it
        // through, and it sees the subpanel as inactive unless something in between turns it back
        // on.
        if (settingsPreferencesElements[0].activeSelf)
        {
            settingsPreferencesElements[0].SetActive(false);
            ToggleSettings();
        }
        else
        {
            // When there is no preferences subpanel, the thumbstick options and display (with the
            // display's parent), the dummy sticks and the fake joystick pieces are hidden.
            Tracker.ST.buttonLocManager.thumbStickOptions.SetActive(false);
            Tracker.ST.buttonLocManager.thumbStickDisplay.SetActive(false);
            Tracker.ST.buttonLocManager.thumbStickDisplay.transform.parent.gameObject.SetActive(false);
            Tracker.ST.buttonLocManager.leftDummyThumbstick.SetActive(false);
            Tracker.ST.buttonLocManager.rightDummyThumbstick.SetActive(false);
            Tracker.ST.buttonLocManager.fakeDynamicJoystickSquare.SetActive(false);
            Tracker.ST.buttonLocManager.fakeTop.SetActive(false);
            Tracker.ST.buttonLocManager.fakeRight.SetActive(false);
        }
    }
    /// <summary>
    /// Combat allied targeting: the selected object's name is split on '_', and its third part is
    /// read as a 1-based party slot number.
    /// </summary>
    public void ToggleInventory()
    {
        if(SceneController.sceneController.inCombat)
        {
            if(combatCycler.waitingForResponse && combatCycler.targetAllied)
            {
                // 100 marks "no slot found", which becomes 99 after the decrement and is rejected.
                // Example: a third part "3" gives index 2. A non-numeric third part makes
                // int.Parse throw.
                int portNum = 100;
                if (EventSystem.current.currentSelectedGameObject != null)
                {
                    string[] sldTxt = EventSystem.current.currentSelectedGameObject.name.Split('_');
                    if (sldTxt.Length > 2)
                    {
                        portNum = int.Parse(sldTxt[2]);
                    }
                }
                portNum--;
                // The portrait click is forwarded only for an index inside the party whose hero is
                // in heroesList and has not fled. In every case the method returns, so the
                // inventory never toggles during allied targeting.
                if(portNum != 99 && portNum >= 0 && portNum < partyController.partyMembers.Count &&
                    combatCycler.heroesList.Contains(partyController.partyMembers[portNum]) && 
                    !partyController.allCharacterCC[portNum].fled)
                {
                    combatCycler.usingPortrait = true;
                    print("Portait click for: " + partyController.partyMembers[portNum].name);
                    Tracker.ST.uiJoystickController.buttonHighlighter.transform.position = partyController.allCharacterCC[portNum].transform.position;
                    partyController.allCharacterCC[portNum].OnMouseDown();
                }
                return;
            }
            // In other combat states the grid button is toggled (unless roundOverPreEmpt is set),
            // and execution continues.
            if (!combatCycler.roundOverPreEmpt)
            {
                gridButton.SetActive(!gridButton.activeSelf);
            }
        }
        // Disarm picking: the selected portrait sets the disarming character, whose name is stored
        // in skillNames[10]. The lock difficulty indicator shows when difficulty exceeds 19 plus
        // the Disarm skill level. Example: with skill 3, difficulty 23 shows it (23 > 22) and
        // difficulty 22 does not.
        if(disarmController.gameObject.activeSelf)
        {
            GetPlayerName();
            if (currentCharacter)
            {
                Tracker.ST.gameVariables.myVariables.skillNames[10] = currentCharacter.name;
                disarmController.pickerImage.sprite = Parser.GetHeroSprite(Tracker.ST.gameVariables.myVariables.skillNames[10]);
                disarmController.disarmingCharacter = Parser.GetHeroStatsByOrigName(Tracker.ST.partyController.allCharacterStats, Tracker.ST.gameVariables.myVariables.skillNames[10]);
                disarmController.pickerImage.transform.localScale = new Vector3(disarmController.disarmingCharacter.iconSize,
                    disarmController.disarmingCharacter.iconSize, 1);
                if (disarmController.pickLockButton.enabled)
                {
                    float skillLvl = Parser.GetSkillLvl(disarmController.disarmingCharacter,
                        disarmController.disarmingCharacter.skillsHolder.mySkills, "Disarm");
                    disarmController.lockDifficultyIndicator.gameObject.SetActive(disarmController.difficulty > (19 + skillLvl));
                }
            }
            return;
        }
        // During respec, the click only picks the character and resets the respec menu.
        if(respeccing)
        {
            GetPlayerName();
            Tracker.ST.respecMenu.ResetRespeccer();
            return;
        }
        // ResolveMissingOrExtra runs before the first-frames, cutscene and scroll guards, so it
        // runs even when the toggle is then blocked.
        if (characterStats)
        {
            ResolveMissingOrExtra(characterStats);
        }
        if (SceneController.sceneController.withinFirstFrames)
        {
            return;
        }
        if (SceneController.sceneController.cutsceneWithCombat)
        {
            return;
        }
        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf)
        {
            return;
        }
        // Starting a new game while settings are showing closes character creation, and the method
        // then continues.
        if (Tracker.ST.database.initiatingNewGame && Tracker.ST.uiController.settingsUIElements[0].gameObject.activeSelf)
        {
            Tracker.ST.database.CloseCharacterCreationUI();
        }
        if (Tracker.ST.gameVariables.allDied)
        {
            return;
        }
        // Damage icons are cleared before the dialogue and click guards, so a blocked call still
        // removes them.
        foreach (Transform child in damageIconHolder)
        {
            Destroy(child.gameObject);
        }
        if (sceneController.disableAllClicking || sceneController.dialogueOpen)
        {
            return;
        }
        if (inputController.gameObject.activeSelf)
        {
            return;
        }
        achievementElements[0].SetActive(false);
        // Upper-left button 0 appears only outside combat and trade or talk modes. Button 1
        // follows loreEnabled outside trade or talk.
        if (!SceneController.sceneController.inCombat && !shopping && !servicing && !talking)
        {
            upperLeftButtons[0].SetActive(true);
        }
        if (!shopping && !servicing && !talking)
        {
            upperLeftButtons[1].SetActive(Tracker.ST.gameVariables.myVariables.loreEnabled);
        }
        loreDropdown.interactable = true;
        Tracker.ST.keyMapperController.ClearWindows();
        instructionsUIElements[0].SetActive(false);
        if (showingInfo)
        {
            alertController.ClickCycle();
        }
        if (settingsPreferencesElements[0].activeSelf)
        {
            settingsPreferencesElements[0].SetActive(false);
            Tracker.ST.settingsController.ToggleSettingsActivity(false);
        }
        tierInfo.transform.parent.gameObject.SetActive(false);
        // When nothing is selected, the first player slot is selected so that the name split below
        // has an object to read. If the slot number in the third part is larger than the party
        // size, EmtpySkillLocks is skipped later. Example: with a party of 3 and slot "4",
        // allowStatToggle becomes false.
        bool allowStatToggle = true;
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(ui_playerSlots[0]);
        }
        string[] nameParts = EventSystem.current.currentSelectedGameObject.name.Split('_');
        if (nameParts.Length > 2)
        {
            if (int.Parse(nameParts[2]) > partyController.partyMembers.Count)
            {
                allowStatToggle = false;
            }
        }
        foreach (Transform child in highlightHolder)
        {
            Destroy(child.gameObject);
        }
        // Character-targeted actions end here. A consumable is applied to the chosen character.
        // For a confirmed spell target, action bar buttons are turned back on by index: 0 always,
        // 1 search, 2 camp, 3 hand, 4 talent, 5 map, 6 stealth, each gated by its enabled flag
        // and, for 1, 4 and 6, by not camping. A button whose check fails is not turned off here.
        if (partyController.usingOptionOnCharacter)
        {
            GetPlayerName();
            if (consuming)
            {
                ConsumeItemWithChar();
                return;
            }
            if (Tracker.ST.spellDetails.confirmedCharacters.Contains(characterStats))
            {
                for (int i = 0; i < buttonLineUp.Count; i++)
                {
                    if (i == 0)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled && !Tracker.ST.toggleLight.camping)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled && !Tracker.ST.toggleLight.camping)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                    else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled && !Tracker.ST.toggleLight.camping)
                    {
                        buttonLineUp[i].SetActive(true);
                    }
                }
                var tempList = new List<EntityStats>();
                tempList.Add(characterStats);
                print("Adding " + characterStats.name + " to Spell Affect list");
                // The spell is started on a one-element list that holds only the clicked
                // character. An unconfirmed character cancels the casting instead.
                Tracker.ST.spellDetails.InitateSpellOCharacter(tempList);
            }
            else
            {
                Tracker.ST.spellDetails.CancelSpellsCasting();
            }
            return;
        }
        else
        {
            sortingMenu.SetActive(false);
        }
        // Reached only when no option was being used on a character. It clears that mode, hides
        // the cancel button and removes the skill, ability and spell buttons.
        partyController.usingOptionOnCharacter = false;
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        foreach(Transform child in skillAbilitySpellButtonHolder)
        {
            Destroy(child.gameObject);
        }
        // In trade modes the click only chooses the character. Training also prepares tempSkill's
        // training for that character.
        if (training || shopping || servicing || brewing)
        {
            GetPlayerName();
            if (training)
            {
                TrainSkillSetup(tempSkill.skillName);
            }
        }
        // Spreading, talking and shopping stop here. Trade modes refresh the shared inventory and
        // re-fetch stats for the last selected item: a shop slot (name contains "ItemInv_Slot") is
        // reselected and fetched as a shop item, and anything else is fetched as an inventory
        // item.
        if (partyController.spreading || talking || shopping)
        {
            if (shopping || training || servicing || brewing)
            {
                PopulateSharedInventory();
                if (currentlySelectedItem != null)
                {
                    if (currentlySelectedItem.name.Contains("ItemInv_Slot"))
                    {
                        EventSystem.current.SetSelectedGameObject(currentlySelectedItem);
                        FetchShopItemStats();
                    }
                    else
                    {
                        FetchInventoryItemStats();
                    }
                }
            }
            return;
        }
        // Blocked while an ability or spell is running, while the current combat entity is
        // attacking, or while that entity is not a hero.
        if (SceneController.sceneController.combatCycler != null && SceneController.sceneController.combatCycler.combatCalculator.combatAbilities.executingAbilityOrSpell)
        {
            return;
        }
        if (SceneController.sceneController.combatCycler != null &&
            SceneController.sceneController.combatCycler.currentEntityController != null &&
            (SceneController.sceneController.combatCycler.currentEntityController.isAttacking ||
            !SceneController.sceneController.combatCycler.heroesList.Contains(SceneController.sceneController.combatCycler.currentEntity)))
        {
            return;
        }
        // Each indicator holder is shown exactly when its panel (stats or resistances) is not up.
        secondaryIndicatorHolder.SetActive(!statsUp);
        tertiaryIndicatorHolder.SetActive(!resistUp);
        if (allowStatToggle)
        {
            EmtpySkillLocks();
        }
        buySkillButton.gameObject.SetActive(false);
        addTraitButton.gameObject.SetActive(false);
        print("Toggling Inventory");
        // The first open in combat switches items into inventory handling and clears the stash
        // references. The matching close at 647 calls PutItemsBackIntoPlace(true) and clears
        // handlingInventory.
        if (sceneController.inCombat && !SceneController.sceneController.combatCycler.handlingInventory && !inventoryToggle && !SceneController.sceneController.combatCycler.roundOverPreEmpt)
        {
            print("Putting items into standard setup");
            SceneController.sceneController.combatCycler.handlingInventory = true;
            SceneController.sceneController.combatCycler.PutItemsBackIntoPlace(false);
            currentStashC = null;
            currentStash = null;
            stash = null;
        }
        print("TI: a");
        for (int i = 0; i < shopBackgrounds.Count; i++)
        {
            shopBackgrounds[i].SetActive(false);
        }
        // If both the stats and resist displays are active, the resist display is hidden, so at
        // most one of the two stays on.
        if (charStatsDisplay.activeSelf)
        {
            charResistDisplay.SetActive(false);
        }
        else if (charResistDisplay.activeSelf)
        {
            charStatsDisplay.SetActive(false);
        }
        shopItemInfoHolder.gameObject.SetActive(false);
        shopItemsHolder.gameObject.SetActive(false);
        showingStats = true;
        // The shared items move back under sharedItemsHolder, keeping their local x and resetting
        // y and z to 0.
        sharedItems.transform.parent = sharedItemsHolder;
        sharedItems.transform.localPosition = new Vector3(sharedItems.transform.localPosition.x, 0, 0);
        for (int i = 0; i < 2; i++)
        {
            statIconHolder.GetChild(i).gameObject.SetActive(false);
        }
        print("TI: b");
        // A selected object whose sprite name has "placement" as its second '_' part stops the
        // method here, after the resets above have already run.
        if (EventSystem.current.currentSelectedGameObject)
        {
            Image t = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();
            if (t)
            {
                string[] r = t.sprite.name.Split('_');
                if (r.Length > 1)
                {
                    if (r[1] == "placement")
                    {
                        return;
                    }
                }
            }
        }
        print("Current Character Name: " + currentCharacterName);
        print("Previous Character Name: " + previousCharacterName);
        if (stashIsOpen)
        {
            CloseStash();
        }
        Destroy(newMonster);
        abilityLevelBoxText.text = "";
        abilityLevelBox2Text.text = "";
        skillNameBoxText.text = "";
        skillCostBoxText.text = "";
        // The skill information text is kept only while skills are being displayed.
        if (!displaySkills)
        {
            skillInformationBoxText.text = "";
            skillInfoButton.SetActive(false);
        }
        // previousCharacterName takes the old current name before GetPlayerName updates it. The
        // comparison at 533 then decides between toggling and switching characters.
        currentPlayerSlot = EventSystem.current.currentSelectedGameObject;
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        previousCharacterName = currentCharacterName;
        GetPlayerName();
        bool setupSkillsChecker = false;
        // A spells or abilities mode without the combat skills display falls back to inventory.
        // setupSkillsChecker stops SetUpInventoryButtons from running a second time at 545.
        if (displayAbilities || displaySpells)
        {
            if (!combatSkillsDisplay.activeSelf)
            {
                print("Was set to display spells or abilities, but the combat display was off. Reverting to just inventory");
                displayAbilities = false;
                displaySpells = false;
                displayInventory = true;
                print("Setting up Inventory Slots from Toggle Inventory 1");
                setupSkillsChecker = true;
                SetUpInventoryButtons();
            }
        }
        // Same character: the panel flips. Opening plays sound 28 and builds the slots, and
        // closing plays sound 29.
        if (previousCharacterName == currentCharacterName)
        {
            print("A");
            inventoryToggle = !inventoryToggle;
            displayInventory = inventoryToggle;
            if (inventoryToggle)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[28],
                0.35f * Tracker.ST.settingsController.masterSoundVolume);
                if (!setupSkillsChecker)
                {
                    print("Setting up Inventory Slots from Toggle Inventory 2");
                    SetUpInventoryButtons();
                }
            }
            else
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[29],
                0.35f * Tracker.ST.settingsController.masterSoundVolume);
            }
            // When the selection is a "Tab_SlotTab" object, a close is overridden and
            // inventoryToggle goes back to true, while displayInventory keeps the false value set
            // above.
            bool bk = false;
            if(EventSystem.current.currentSelectedGameObject != null && 
                EventSystem.current.currentSelectedGameObject.name.Contains("Tab_SlotTab"))
            {
                bk = true;
            }
            if(bk && !inventoryToggle)
            {
                inventoryToggle = true;
            }
            switchingCharacter = false;
        }
        else
        {
            amountToImpliment = 0;
            skillAmountDisplayBox.text = "0";
            if (skillImage && displaySkills)
            {
                increaseSkillMenuGroup.SetActive(true);
                EventSystem.current.SetSelectedGameObject(skillImage.gameObject);
                FetchAbilityStats();
                Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
                maxLevelBox.transform.parent.gameObject.SetActive(false);
            }
            switchingCharacter = true;
            if (inventoryToggle)
            {
                // Switching while already open plays sound 30 quietly (0.05 × master). Opening
                // from closed plays sound 28 at 0.35.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[30],
                0.05f * Tracker.ST.settingsController.masterSoundVolume);
            }
            else
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[28],
                0.35f * Tracker.ST.settingsController.masterSoundVolume);
            }
            inventoryToggle = true;
            if (!inventoryUIElements[0].activeSelf)
            {
                print("Setting up Inventory Slots from Toggle Inventory 3");
                SetUpInventoryButtons();
            }
        }
        // Clears the other panel flags. skillsPanelToggle is not touched here, unlike in the
        // credits and settings toggles.
        settingsToggle = false;
        creditsToggle = false;
        recipesToggle = false;
        formationToggle = false;
        monsterStatisticsToggle = false;
        questsToggle = false;
        giveItemToggle = false;
        addOrRemoveASButton.gameObject.SetActive(false);
        ToggleAllTabs();
        // Refreshes item stats for an inventory item. dummySlot's name carries the page-relative
        // slot: sibling index − (itemStartNum − 1). Example: sibling 12 with itemStartNum 10 gives
        // 12 − 9 = 3, so "ItemInv_Slot-3".
        if (itemStatsDisplay.activeSelf && currentItem && currentlySelectedItem != null &&
            currentlySelectedItem.name.Contains("ItemInv"))
        {
            print("Fetching Item Stats from ToggleInventory");
            print("Current Item: " + currentItem.name);
            print("Current Item Index: " + currentItem.transform.GetSiblingIndex().ToString());
            print("Item Page Num: " + partyController.itemStartNum.ToString());
            dummySlot.name = "ItemInv_Slot-" + (currentItem.transform.GetSiblingIndex() - (partyController.itemStartNum - 1)).ToString();
            currentlySelectedItem = dummySlot;
            EventSystem.current.SetSelectedGameObject(currentlySelectedItem);
            print("Before Fetch: dummname: " + dummySlot.name);
            FetchInventoryItemStats();
        }
        else if (itemStatsDisplay.activeSelf && currentlySelectedItem != null && currentlySelectedItem.name.Contains("BodyItem"))
        {
            if (!SceneController.sceneController.inCombat && (SceneController.sceneController.combatCycler == null || !SceneController.sceneController.combatCycler.roundOver))
            {
                itemStatsDisplay.SetActive(false);
                markForSaleButton.SetActive(false);
                if (!duplicateOpen)
                {
                    charStatsDisplay.SetActive(true);
                }
                Destroy(itemHighlighter);
                FillStatBoxes();
            }
        }
        else if (!itemStatsDisplay.activeSelf && !charStatsDisplay.activeSelf && !charResistDisplay.activeSelf)
        {
            if (!duplicateOpen)
            {
                charStatsDisplay.SetActive(true);
            }
            FillStatBoxes();
        }
        else
        {
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            Destroy(itemHighlighter);
        }
        wieldTwoHandedButton.SetActive(false);
        UpdateStatSlider();
        // Closing in combat puts items back into the combat setup.
        if (sceneController.inCombat && SceneController.sceneController.combatCycler.handlingInventory && !inventoryToggle)
        {
            print("Putting items into combat setup");
            SceneController.sceneController.combatCycler.handlingInventory = false;
            SceneController.sceneController.combatCycler.PutItemsBackIntoPlace(true);
        }
        // After a combat round ends, the stash references point at the combat stash, and time
        // resumes at scale 1.
        if (sceneController.inCombat && combatCycler.roundOver)
        {
            currentStashC = combatCycler.combatStashC;
            currentStash = null;
            stash = combatCycler.combatStash;
            print("Restarting Time 2");
            Time.timeScale = 1.0f;
        }
        CheckQuickSlotStatus();
        Tracker.ST.playerController.upClickDamper = 2;

        if (!inventoryUIElements[0].activeSelf)
        {
            splitSetupGroup.SetActive(false);
        }
        if (!lookingAtNewAbilities)
        {
            statsLineUp[statsLineUp.Count - 1].transform.GetChild(1).gameObject.SetActive(true);
            statsLineUp[statsLineUp.Count - 1].transform.GetChild(2).gameObject.SetActive(true);
        }
        statsLineUp[6].transform.GetChild(0).gameObject.SetActive(characterStats.traitPoints > 0);
        statsLineUp[3].transform.GetChild(0).gameObject.SetActive(characterStats.abilityPoints > 0);
        dismissController.gameObject.SetActive(false);
        // An open skill increase menu is rebuilt for the character now selected.
        if (displaySkills && increaseSkillMenuGroup.activeSelf)
        {
            print("RERUNNING FETCH!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            IncreaseSkillMenu();
        }
        Tracker.ST.uiController.UpdateStatSlider();
        // On close, highlight buttons reset. In combat the highlighter uses sprite 1, and the
        // end-of-round buttons return if the round is over. Camping buttons are restored, and
        // tooltips are hidden outside the tutorial. When the panel is open, sprite 0 is used.
        if (!inventoryToggle)
        {
            print("Resetting buttons from Inventory");
            Tracker.ST.database.ResetHighlightButtons();
            if (SceneController.sceneController.inCombat)
            {
                print("Making Sprite 1, d");
                Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[1];
            }
            if (SceneController.sceneController.inCombat && combatCycler.roundOver)
            {
                SetUpCombatEndButtons();
            }
            if (campingUIElements[0].activeSelf)
            {
                Tracker.ST.toggleLight.SetCampingHighlightButtons();
            }
            if (!SceneController.sceneController.inTutorial)
            {
                Tracker.ST.floatingToolTip.SetActive(false);
                Destroy(Tracker.ST.toolTipItemHighlighter);
                Tracker.ST.floatingToolTip2.SetActive(false);
                Tracker.ST.leftTooltip.SetActive(false);
                Tracker.ST.mapTooltip.SetActive(false);
            }
        }
        else
        {
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
        }
    }
}
