/*
 * Backs the character menus: random stat rolls at character creation, stat descriptions, splitting
 * item stacks, the item detail panel, the back buttons of the monster lore, formation, recipe,
 * quest and skill screens, and cycling through monsters, quests and recipes. Everything works
 * through the shared UIController fields and the Tracker.ST singleton. Most back buttons clear the
 * other tab toggles, then restore Time.timeScale (the combat speed slider in combat, 1 outside it)
 * and the controller highlight (camping menu buttons or a highlight reset).
 * DetectItemTypeToFillBoxes sets amountToImpliment, which SplitItems later spends.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    //When setting up the starting game menu:
    //1. Calculate 10 points (10 base + 24 points for N3) for free, and randomize
    public void RandomizePointDistribution()
    {
        // Caps one pass of the random loop at 100 tries. A pass that leaves points unspent starts
        // over through the recursive call at the end.
        int skillLoopCounter = 0;
        //Reset Points in UI
        for (int i = 0; i < 6; i++)
        {
            // Each of the six stat rows is child i + 2 of the nested first children. Child 7 holds
            // the point text, reset to 10 in white, and children 5 and 8 are switched back on.
            Text pointText = characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(i + 2).transform.GetChild(7).GetComponent<Text>();
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(i + 2).transform.GetChild(5).gameObject.SetActive(true);
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(i + 2).transform.GetChild(8).gameObject.SetActive(true);
            pointText.text = "10";
            pointText.color = new Color(1, 1, 1, 1);
        }

        // 24 points go on top of the base 10 of each stat. Nothing else in this method lowers
        // statPoints, so the loop advances only through what the plus and minus calls do to it.
        statPoints = 24;
        while (statPoints > 0 && skillLoopCounter < 100)
        {
            // Each try picks add or subtract with even odds and one of the six stats. Range(0, 2)
            // gives 0 or 1 and Range(0, 6) gives 0 to 5, since the int overload excludes its upper
            // bound.
            int whichAdjust = UnityEngine.Random.Range(0, 2);
            int whichSkill = UnityEngine.Random.Range(0, 6);
            if (whichAdjust == 0)
            {
                ChangeStatAmountPlus(characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(whichSkill + 2).gameObject);
            }
            else
            {
                ChangeStatAmountMinus(characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(whichSkill + 2).gameObject);
            }
            skillLoopCounter++;
        }
        // If 100 tries left points unspent, every row is reset to 10 and all 24 points are rolled
        // again. The result message only appears once statPoints reaches 0.
        if (statPoints > 0)
        {
            RandomizePointDistribution();
        }
        else
        {
            statNameDispaly.text = "Distributed";
            statInfoDispaly.text = "Your skill points have been randomly distributed. You may still increase (+) or decrease (-) them, or distribute them again.";
            StartCoroutine(Tracker.ST.gameVariables.PopObject(Tracker.ST.database.selectTraitButton.gameObject, 2, 3));
        }

    }
    /// <summary>
    /// The clicked object's name is the stat title and its own Text component holds the
    /// description. A running tutorial is put into suspendMode first, and a respec session gets the
    /// same two strings in its own panel.
    /// </summary>
    public void DisplayStatInfo(GameObject myParent)
    {
        if (Tracker.ST.tutorialManager.activeTutorial)
        {
            Tracker.ST.tutorialManager.suspendMode = true;
        }
        statNameDispaly.text = myParent.name;
        statInfoDispaly.text = myParent.GetComponent<Text>().text;

        if (respeccing)
        {
            Tracker.ST.respecMenu.statName.text = myParent.name;
            Tracker.ST.respecMenu.infoText.text = myParent.GetComponent<Text>().text;
        }
    }

    public void SplitItems()
    {
        // The split stack takes the first blank slot in the shared inventory. The clone copies
        // currentItem and keeps its name, without Unity's "(Clone)" suffix.
        GameObject myEmptyPrefab = FindBlankSlotInSharedInv(partyController.inventoryHolder.transform);
        //Create a new Item and put it in the open slot
        GameObject itemSelect = Instantiate(currentItem, Vector3.zero, Quaternion.identity);

        print("Object I am splitting:" + itemSelect.name);
        itemSelect.name = currentItem.name;
        print("Splitting Item Stack: " + itemSelect.name);
        // The blank slot's position is read before it is removed, so the new stack can take
        // exactly that place.
        int replacedIndex = myEmptyPrefab.transform.GetSiblingIndex();

        print("Replaced Index: " + replacedIndex);
        //Destroy the empty prefab at that index
        myEmptyPrefab.transform.parent = null;
        Destroy(myEmptyPrefab);

        //Add the Split item here to complete.
        itemSelect.transform.SetParent(partyController.inventoryHolder.transform);
        itemSelect.transform.SetSiblingIndex(replacedIndex);

        //Update the array item
        partyController.inventoryItems[replacedIndex] = itemSelect.GetComponent<ItemHolder>().itemBase;
        partyController.inventoryItems[replacedIndex].numberInStack = amountToImpliment;
        print("Added " + amountToImpliment.ToString() + " to " + partyController.inventoryItems[replacedIndex].prefabName);


        // The split amount leaves the original stack. For example, a stack of 7 offers 3 by
        // default, so 3 move to the new slot and 4 stay.
        currentItemBase.numberInStack -= amountToImpliment;
        splitItem = itemSelect;

        //Where is it in the array?
        int whereIsIt = 0;
        // Scans the whole list and keeps the last entry that is the original item base. If none
        // matches, whereIsIt stays 0.
        for (int i = 0; i < partyController.inventoryItems.Count; i++)
        {
            if (partyController.inventoryItems[i] == currentItemBase) { whereIsIt = i; }
        }
        print(whereIsIt + partyController.itemStartNum);
        print(whereIsIt - partyController.itemStartNum);
        print(whereIsIt);
        if (dummySlot) print(dummySlot.name);

        // With the dialogue book hidden, the slot name is one-based and relative to the current
        // page. For example, whereIsIt 12 and itemStartNum 10 give "ItemInv_Slot-3".
        if (!dialogueBook.activeSelf)
        {
            dummySlot.name = "ItemInv_Slot-" + (whereIsIt - partyController.itemStartNum + 1).ToString();
            EventSystem.current.SetSelectedGameObject(dummySlot);
        }
        else
        {
            // With the dialogue book open, the name uses the absolute one-based index, and the
            // selection wraps by the slot count. For example, whereIsIt 12 with 10 slots selects
            // ItemInvSlot[2].
            dummySlot.name = "ItemInv_Slot-" + (whereIsIt + 1).ToString();
            EventSystem.current.SetSelectedGameObject(ItemInvSlot[whereIsIt % (int)inventorySlots]);
        }
        // Records whichever slot the branch above selected as the previous selection.
        previouslySelectedItem = EventSystem.current.currentSelectedGameObject;

        print(partyController.inventoryItems[whereIsIt].prefabName);

        // Both inventories are rebuilt so the new stack appears. Item stats are refreshed only
        // outside conversation, and then the inventory limit is checked.
        PopulateSharedInventory();
        PopulatePersonalInventory();

        if (!talking) { FetchInventoryItemStats(); }

        print("Split Object: " + itemSelect.name);
        Tracker.ST.gameVariables.CheckInventoryMax();

    }

    /// <summary>
    /// Resets the two-handed button, read button, info text, icon and split controls, then sets
    /// them by the item type's enum name. Later checks can override earlier ones.
    /// </summary>
    private void DetectItemTypeToFillBoxes()
    {
        wieldTwoHandedButton.SetActive(false);
        unifiedInfoBox.text = "";

        // Types are matched with Contains on the enum name, so any type whose name includes
        // "Weapon", "Ring" and so on takes that branch.
        string iType = currentItemBase.m_ItemType.ToString();
        if (!currentItemBase.canBeEquipped)
        {
            unifiedInfoBox.text += "\n";
        }

        readButton.SetActive(false);

        //Icon display
        if (currentStash == null)
        {
            // The item icon's parent is shown only when no stash is open and hidden while one is.
            itemIcon.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            itemIcon.transform.parent.gameObject.SetActive(false);
        }

        //The group that holds the split elements
        splitSetupGroup.SetActive(currentItemBase.numberInStack > 1);

        if (SceneController.sceneController.inCombat && !inventoryToggle)
        {
            splitSetupGroup.SetActive(false);
        }

        //no split when moving into stash/giving to other characters.
        if (stashIsOpen && !currentStashC.dropStash)
        {
            splitSetupGroup.SetActive(false);
        }

        // The number picker follows only the stack size and is not hidden by the combat or stash
        // rules above.
        selectNumberGroup.SetActive(currentItemBase.numberInStack > 1);

        // The default split is half the stack, rounded down, but at least 1. For example, 9 gives
        // 4, and 1 gives 0, which is raised to 1.
        amountToImpliment = Mathf.Clamp((int)Mathf.Floor(currentItemBase.numberInStack / 2), 1, 9999);
        splitNumberDisplay.text = amountToImpliment.ToString();

        //Handle all other info

        if (iType == "Blank") //it's probably the Bare hands
        {
            print("I am using my bare hands/claws");
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
            noteDisplay.SetActive(false);
            wieldTwoHandedButton.SetActive(false);
            charStatsDisplay.SetActive(true);
            return;
        }


        if (iType.Contains("Weapon"))
        {
            print("Filling Weapon stats");
            noteDisplay.SetActive(false);
            // With no selected slot the method stops here, so notes, reading, chests and locks are
            // not handled for this weapon.
            if (currentlySelectedItem == null) { return; }

            // Two-handed wielding is offered only in slot 4 for a one-handed weapon, or when
            // useTwoHandedAsOne is set. In addition, worn slot 5 must hold "blank_item" and worn
            // slot 3 must not be a Bow.
            if (currentlySelectedItem.name == "BodyItemWeapon_Slot-4" && (currentItem.GetComponent<ItemHolder>().itemBase.m_WeaponType.ToString() == "OneHanded" || characterStats.useTwoHandedAsOne))
            {
                if (characterStats && characterStats.myWornEquipmentIB[5] != null && characterStats.myWornEquipmentIB[3].m_WeaponClass.ToString() != "Bow"
                    && characterStats.myWornEquipmentIB[5].prefabName == "blank_item")
                {
                    wieldTwoHandedButton.SetActive(true);
                }
            }
            else
            {
                wieldTwoHandedButton.SetActive(false);
            }
        }
        else if (iType.Contains("Shield") || iType.Contains("Armor") || iType.Contains("Clothing") || iType.Contains("Back") || iType.Contains("Neck") || iType.Contains("Ring") || iType.Contains("Instrument"))
        {
            print("Filling Shield/Armor stats");
            noteDisplay.SetActive(false);
            wieldTwoHandedButton.SetActive(false);
        }

        // Note-like types, plus the "moonstones_1-1" prefab, show the notes box and append
        // itemNotes followed by a blank line.
        if (iType.Contains("Book") || iType.Contains("Note") || iType.Contains("Recipe") || iType.Contains("Potion") || iType.Contains("Special")
            || iType.Contains("Key") || iType.Contains("Ingredient") || iType.Contains("Food") || iType.Contains("Chest") || currentItemBase.prefabName == "moonstones_1-1")
        {
            wieldTwoHandedButton.SetActive(false);
            noteDisplay.SetActive(true);
            unifiedInfoBox.text += currentItemBase.itemNotes;
            unifiedInfoBox.text += "\n";
        }
        else
        {
            noteDisplay.SetActive(false);
        }

        // Readable books or notes, and "LearnSkill" items not yet used, also show notes. The read
        // button appears only with no stash open, and its interrupted flag is cleared so it can
        // respond again.
        if (currentItemBase.canBeBookRead || currentItemBase.canBeNoteRead || (currentItemBase.invokeOnGenerate.StartsWith("LearnSkill") && !currentItemBase.used))
        {
            wieldTwoHandedButton.SetActive(false);
            noteDisplay.SetActive(true);

            unifiedInfoBox.text += "\n";
            if (!stashIsOpen)
            {
                readButton.SetActive(true);
                readButton.GetComponent<JoystickKeyController>().interrupted = false;
            }

        }

        // Chest, disarm and pick-lock buttons start hidden on every refresh. Only the branches
        // below can act on them.
        openChestButton.gameObject.SetActive(false);
        disarmController.uiDisarmButton.gameObject.SetActive(false);
        disarmController.uiPickLockButton.gameObject.SetActive(false);

        // With the first inventory element active or while brewing, a chest opens its drop stash.
        // It does not if a stash was closed with its button and the last click was not an
        // inventory slot, or if duplicateOpen is set.
        if (inventoryUIElements[0].activeSelf || brewing)
        {
            if (currentItemBase.chest)
            {
                if ((!closedStashWithButton || lastClickedOn.Contains("ItemInvSlot")) && !duplicateOpen)
                {
                    OpenDropStash();
                }
            }
            else
            {
                openChestButton.gameObject.SetActive(false);
            }
        }

        if (currentItemBase.locked)
        {
            // Locked items give their StashController's stash base to the locked-chest button's
            // timer. This expects currentItem to carry a StashController.
            lockedChestButton.GetComponent<ButtonTimer>().stashBase = currentItem.GetComponent<StashController>().stashBase;
        }

        print("Played this sound");
    }
    /// <summary>
    /// Removes the monster preview before closing the lore tab. In combat it hands combat inventory
    /// handling back to the combat cycler if it was active.
    /// </summary>
    public void MonsterLoreBackButton()
    {
        Destroy(newMonster);
        if (sceneController.inCombat && SceneController.sceneController.combatCycler.handlingInventory && !inventoryToggle)
        {
            print("Putting items into combat setup");
            SceneController.sceneController.combatCycler.handlingInventory = false;
            SceneController.sceneController.combatCycler.PutItemsBackIntoPlace();
        }
        ToggleMonsterStatistics();

        print("Restarting Time 3");
        if (SceneController.sceneController.inCombat)
        {
            // Time is restored to the player's combat speed in combat, otherwise to normal speed.
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
        }
        else
        {
            Time.timeScale = 1;
        }

        if (SceneController.sceneController.inCombat)
        {
            // Marking the choice active before FinishBinaryChoice closes the pending choice. The
            // highlighter then moves to the screen position of the combat cycler's world point.
            Tracker.ST.binaryChoiceController.choiceActive = true;
            Tracker.ST.gameVariables.FinishBinaryChoice();

            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);

        }
        // Every back button here except the skills one sets upClickDamper to 2 before handing back
        // control.
        Tracker.ST.playerController.upClickDamper = 2;

        print("Resetting Buttons from Monster Lore Back");
        // While camping, the camping window and its menu buttons are restored. Otherwise the
        // default highlight buttons are.
        if (Tracker.ST.toggleLight.camping)
        {
            Tracker.ST.uiJoystickController.SetWindowState("Camping");
            Tracker.ST.database.SetMenuButtons();
        }
        else
        {
            Tracker.ST.database.ResetHighlightButtons();
        }


    }
    //If this button is pressed, it clears the current slots and readjusts the menu
    public void FormationBackButton()
    {
        // Returns from formation to the inventory. The inventory flags are set and slots built
        // before the other toggles are cleared, and ToggleAllTabs then applies all flags at once.
        inventoryToggle = true;
        displayInventory = true;
        print("Setting up Inventory Slots from Formation Back");
        SetUpInventoryButtons();
        questsToggle = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;
        recipesToggle = false;
        formationToggle = false;
        ToggleAllTabs();
        Tracker.ST.playerController.upClickDamper = 2;

        // Toggles the stats display after the tabs are rebuilt.
        ToggleShowStats();
    }

    /// <summary>
    /// Works in two levels. From one recipe it goes back to the refilled list, and from the list it
    /// closes the recipe tab and restores time and controls.
    /// </summary>
    public void RecipesBackButton()
    {
        inventoryToggle = false;
        print("turning Off 6");
        displayInventory = false;
        questsToggle = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;
        formationToggle = false;
        if (SceneController.sceneController.inCombat)
        {
            Tracker.ST.binaryChoiceController.choiceActive = true;
            Tracker.ST.gameVariables.FinishBinaryChoice();
        }
        // Clears every pop-up under popUpHolder before switching views.
        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        if (individualRecipeDisplay.activeSelf)
        {
            individualRecipeDisplay.SetActive(false);
            allRecipeDisplay.SetActive(true);
            FillRecipeList();
        }
        else if (allRecipeDisplay.activeSelf)
        {
            ToggleRecipes();
            if (sceneController.inCombat && SceneController.sceneController.combatCycler.handlingInventory && !inventoryToggle)
            {
                print("Putting items into combat setup");
                SceneController.sceneController.combatCycler.handlingInventory = false;
                SceneController.sceneController.combatCycler.PutItemsBackIntoPlace();

                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);

            }
            print("Restarting Time 3");
            // Time is first set to 1 and then replaced by the combat speed when in combat.
            Time.timeScale = 1;
            if (sceneController.inCombat)
            {
                Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
            }
            print("ZOOM");
            // The joystick is toggled back to the saved setting only outside combat and camping.
            if (!SceneController.sceneController.inCombat && !Tracker.ST.toggleLight.camping) { ToggleJoystick(database._myVariables.joystickUse); }

            print("Resetting Buttons from Recipe List Back");
            if (Tracker.ST.toggleLight.camping)
            {
                Tracker.ST.uiJoystickController.SetWindowState("Camping");
                Tracker.ST.database.SetMenuButtons();
            }
            else
            {
                Tracker.ST.database.ResetHighlightButtons();
            }

        }
        Tracker.ST.playerController.upClickDamper = 2;
    }

    /// <summary>
    /// Same two-level pattern as recipes. The preview monster is destroyed and highlight buttons
    /// reset before branching, and the list level resets them again unless camping.
    /// </summary>
    public void QuestsBackButton()
    {
        Destroy(newMonster);
        inventoryToggle = false;
        print("turning Off 7");
        displayInventory = false;
        recipesToggle = false;
        formationToggle = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;
        if (SceneController.sceneController.inCombat)
        {
            Tracker.ST.binaryChoiceController.choiceActive = true;
            Tracker.ST.gameVariables.FinishBinaryChoice();
        }
        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        print("Resetting Buttons from Quest Back");
        Tracker.ST.database.ResetHighlightButtons();

        if (individualQuestDisplay.activeSelf)
        {
            individualQuestDisplay.SetActive(false);
            allQuestsDisplay.SetActive(true);
            FillQuestList();
        }
        else if (allQuestsDisplay.activeSelf)
        {
            if (sceneController.inCombat && SceneController.sceneController.combatCycler.handlingInventory && !inventoryToggle)
            {
                print("Putting items into combat setup");
                SceneController.sceneController.combatCycler.handlingInventory = false;
                SceneController.sceneController.combatCycler.PutItemsBackIntoPlace();
            }
            print("Restarting Time 3");
            ToggleQuests();
            if (SceneController.sceneController.inCombat)
            {
                Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;

                // In combat the highlighter is placed back over the combat cycler's controller
                // position, converted from world to screen space.
                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);
                Debug.Log("POSITION!!!!!!!!!!!!! " + combatCycler.controllerPosXY);

            }
            else
            {
                Time.timeScale = 1;
            }
            print("ZOOM");
            print("Resetting Buttons from Quest Back");
            if (Tracker.ST.toggleLight.camping)
            {
                Tracker.ST.uiJoystickController.SetWindowState("Camping");
                Tracker.ST.database.SetMenuButtons();
            }
            else
            {
                Tracker.ST.database.ResetHighlightButtons();
            }
        }
        Tracker.ST.playerController.upClickDamper = 2;
    }

    //Closing the trait menu goes to level up screen
    public void NewSkillsBackButton()
    {
        // Closes trait and ability selection. Outside the start menu it also closes the
        // new-abilities view. In the start menu it returns the controller to the select-trait
        // button and rechecks whether creation can be accepted.
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights();
        Tracker.ST.gameVariables.traitMenuOpen = false;
        Tracker.ST.gameVariables.abilityMenuOpen = false;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = false;


        if (SceneController.sceneController.sceneName != "menu_start")
        {
            if (lookingAtNewAbilities)
            {
                ToggleAbilities();
            }
        }


        skillSelectionMenu.SetActive(false);

        //If in the Menu, skip to selecting the New Trait
        if (SceneController.sceneController.sceneName == "menu_start")
        {
            if (Tracker.ST.database.usingController)
            {
                print("Setting Char Creation Buttons 3");
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.database.selectTraitButton.gameObject;
                // The navigation list is replaced with the binary-choice buttons, so the
                // controller moves among those and not the closed skill list.
                Tracker.ST.uiJoystickController.objectsList.Clear();
                Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.binaryChoiceButtons);
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget);
            }
            Tracker.ST.database.CheckAcceptConditions();
        }

        buyingTraits = false;
        lookingAtTraits = false;
        lookingAtNewAbilities = false;
        // Resets the scroll position used by the skill list the next time it opens.
        lastSetSkillScroll = 1;


    }

    public void CycleMonstersLeft()
    {
        // Stepping left stops at 0. The upper bound of 1000 never applies when decreasing. For
        // example, index 0 stays 0.
        Tracker.ST.gameVariables.myVariables.monsterLoreIndex = Mathf.Clamp(Tracker.ST.gameVariables.myVariables.monsterLoreIndex - 1, 0, 1000);
        FillMonsterStatBoxes();
    }

    public void CycleMonstersRight()
    {
        // Stepping right stops at the last known monster. For example, with 5 known, index 4 stays
        // 4.
        Tracker.ST.gameVariables.myVariables.monsterLoreIndex = Mathf.Clamp(Tracker.ST.gameVariables.myVariables.monsterLoreIndex + 1, 0, database._knownMonsters.Count - 1);
        FillMonsterStatBoxes();

    }

    public void CycleQuestsLeft()
    {
        print("Cycle Quests Left");
        // Stepping left stops at 0, the same as for monsters.
        questNum = Mathf.Clamp(questNum - 1, 0, 1000);
        FillQuestBoxes();
    }

    public void CycleQuestsRight()
    {
        print("Cycle Quests Right");
        // Stepping right stops at the last quest index.
        questNum = Mathf.Clamp(questNum + 1, 0, Tracker.ST.gameVariables.myQuests.Count - 1);
        FillQuestBoxes();
    }

    public void CycleRecipessLeft()
    {
        // Stepping left stops at 0, the same as for monsters.
        recipeNum = Mathf.Clamp(recipeNum - 1, 0, 1000);
        FillRecipeBoxes();
    }

    public void CycleRecipesRight()
    {
        // Stepping right stops at the last recipe index.
        recipeNum = Mathf.Clamp(recipeNum + 1, 0, Tracker.ST.gameVariables.myRecipes.Count - 1);
        FillRecipeBoxes();
    }

    public void SpecialToggleMonsterStatistics()
    {

        // Takes the selected object's name up to the first '(', so "Wolf(Clone)" becomes "Wolf".
        // It then selects the first known monster with that exact name. With no match, the lore
        // index is left unchanged.
        string monsterToFind = EventSystem.current.currentSelectedGameObject.name.Split('(')[0];
        print(monsterToFind);
        for (int i = 0; i < database._knownMonsters.Count; i++)
        {
            MonsterBase myMonster = database._knownMonsters[i];
            if (myMonster.monsterName == monsterToFind)
            {
                print("I found " + monsterToFind);
                Tracker.ST.gameVariables.myVariables.monsterLoreIndex = i;
                break;
            }
        }

        Destroy(newMonster);
        // Flips the monster tab and clears the main other tabs. The stat boxes are filled after
        // the tabs are applied, and controller buttons are set last.
        monsterStatisticsToggle = !monsterStatisticsToggle;
        inventoryToggle = false;
        print("turning Off 8");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        ToggleAllTabs();
        FillMonsterStatBoxes();
        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        SetMonsterStatButtons();
    }

    public void SetMonsterStatButtons()
    {
        print("GETTING INDIVIDUAL MONSTER BUTTONS special");
        // A new list replaces the navigation targets with the individual monster buttons.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.individualMonsterButtons);
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        // With a controller and at least one button, the highlighter goes to the first button with
        // sprite 0 and is resized to fit it.
        if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget);
        }
    }

}
