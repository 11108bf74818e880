/*
 * Handles item use for the currently selected character and the camp role screen. Consuming,
 * equipping and unequipping all act on the shared selection (currentItem, currentItemBase,
 * characterStats). They refresh the shared and personal inventory views and run the feat traits
 * afterwards. Equipping and unequipping return early in combat unless currentCharacter is the
 * entity whose turn it is. Worn items with an effect can spawn follower objects, which
 * DestroyItemFollowers prunes once their item is no longer worn. The two scroll coroutines share
 * the scrollSkillsHolder flag, so either Stop method ends whichever scroll loop is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class UIController : MonoBehaviour {
    /// <summary>
    /// Finishes a consume started from the character view and restores the UI. ConsumeItem may
    /// return early when it is not this character's turn, but the cleanup below still runs in that
    /// case.
    /// </summary>
    public void ConsumeItemWithChar() {
        ConsumeItem();
        sceneController.disableAllClicking = false;
        // Clears any skill, ability or spell buttons that were spawned for the selection.
        foreach (Transform child in skillAbilitySpellButtonHolder) {
            Destroy(child.gameObject);
        }
        print("Restarting Time 8");
        // In combat, time resumes at the speed set on the combat speed slider; outside combat it
        // returns to normal speed 1.
        if (SceneController.sceneController.inCombat) {
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
        } else {
            Time.timeScale = 1f;
        }
        campingUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        // Bonuses are recalculated before the stat slider is redrawn, so the slider shows values
        // that include the change the item made.
        characterStats.CalculateEquipmentBonuses();
        UpdateStatSlider();
        if (SceneController.sceneController.inCombat) {
            print("From Consume Item");
            // Summoned entities never get the quick slot bar back; other entities do.
            if (!combatCycler.currentEntityController.summoned)
                combatCycler.quickSlots.SetActive(true);
            combatCycler.CheckButtonAvailability();
            // With a gamepad in use, the button highlighter is moved to the combat cursor's world
            // position, converted to screen space.
            if (Tracker.ST.keyMapperController.gpadSouth[0]) {
                Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);
                Tracker.ST.uiJoystickController.buttonAClickDelay = true;
            }
        }
        partyController.usingOptionOnCharacter = false;
        consuming = false;

        Destroy(characterHighlighter);
        // Joystick visibility is restored from the saved setting only when there is no combat
        // cycler.
        if (!combatCycler) {
            Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);
        }
    }

    /// <summary>
    /// Applies the selected item's effect through a freshly spawned item invoker and then takes one
    /// unit from the stack.
    /// </summary>
    public void ConsumeItem() {
        if (SceneController.sceneController.inCombat && SceneController.sceneController.combatCycler.currentEntity != currentCharacter)
            return;
        print("Consuming Item");
        var temp = Instantiate(Tracker.ST.itemInvoker, new Vector3(0, 0, 0), Quaternion.identity);
        temp.SetActive(true);
        temp.GetComponent<ItemUseController>().InvokeItemUse(currentItemBase);
        // For example, a stack of 3 becomes 2 and keeps its slot. A stack of 1 is replaced by a
        // blank at the same sibling index, so the other slots keep their positions.
        if (currentItemBase.numberInStack > 1) {
            currentItemBase.numberInStack -= 1;
        } else {
            ReplaceItemWithBlank(currentItem, partyController.inventoryHolder, currentItem.transform.GetSiblingIndex(), true);
        }
        PopulateSharedInventory();
        itemDisplayBox.SetActive(false);
        ToggleShowStats();

        Tracker.ST.gameVariables.tutorialObject = consumeButton;
    }

    /// <summary>
    /// Moves the selected inventory item into the character's equipment through the
    /// highlighter-and-swap path.
    /// </summary>
    public void EquipItem() {
        if (SceneController.sceneController.inCombat && SceneController.sceneController.combatCycler.currentEntity != currentCharacter)
            return;
        // Without the codex a spell book can't be equipped. The info box shows a flavour line
        // instead and nothing else changes.
        if (!Tracker.ST.gameVariables.myVariables.gotCodex && currentItemBase.m_ItemType.ToString() == "SpellBook") {
            unifiedInfoBox.text = "";
            unifiedInfoBox.text += "\n";
            unifiedInfoBox.text += "It appears to be a block of thinly sliced wood";
            return;
        }
        fetchNumMod = 0;
        print("Equipping Item: " + currentItem.name);
        equipping = true;
        // Stacks are split before the swap. A stack of 5 sets amountToImpliment to 4 before
        // SplitItems runs.
        if (currentItemBase.numberInStack > 1) {
            amountToImpliment = currentItemBase.numberInStack - 1;
            SplitItems();
        }
        // itemToSwap1 is the selected inventory slot and itemToSwap2 is the equipment slot the
        // item can go to. PerformSwap exchanges them.
        itemToSwap1 = PlaceItemHighlighter(currentlySelectedItem);
        itemToSwap2 = PlaceAvailabilityHighlighter();
        PerformSwap();
        // A null tempItem2 is treated as a swap that did nothing, and the rest of the method is
        // skipped.
        if (tempItem2 == null) {
            print("Nothing happpened, returning");
            return;
        }
        // If the item now sits in the worn equipment list, the selection moves to the equipment
        // slot so the stats shown are for the worn item.
        if (characterStats)
            for (int i = 0; i < characterStats.myWornEquipment.Count; i++)
                if (currentItem == characterStats.myWornEquipment[i])
                    currentlySelectedItem = PlaceAvailabilityHighlighter();
        FetchInventoryItemStats();
        equipping = false;
        // Item changes can enable or disable traits, so both trait hooks are re-run after every
        // equip.
        characterStats.entityController.combatController.featController.RunTraits("onItemChange", "SendMessage");
        characterStats.entityController.combatController.featController.RunTraits("dayNightChange", "Invoke");


        // Keeps controller navigation on the action the player is likely to use next, now that the
        // item is worn.
        if (Tracker.ST.buttonHighlighter.myTarget == equipButton.gameObject)
            Tracker.ST.buttonHighlighter.myTarget = unequipButton.gameObject;
    }

    /// <summary>
    /// Removes follower effects whose source item is no longer worn by the selected character.
    /// </summary>
    public void DestroyItemFollowers() {
        if (!characterStats)
            return;
        // Walks backwards so that RemoveAt doesn't shift entries that haven't been checked yet.
        // Destroyed (null) followers are simply dropped from the list.
        for (int j = characterStats.entityController.followers.Count - 1; j > -1; j--) {
            if (!characterStats.entityController.followers[j]) {
                characterStats.entityController.followers.RemoveAt(j);
                continue;
            }
            bool itemFound = false;
            for (int i = characterStats.myWornEquipment.Count - 1; i > -1; i--) {
                // A follower is kept when any worn item's name matches the prefab name stored on
                // it.
                if (characterStats.myWornEquipment[i].name == characterStats.entityController.followers[j].myItemPrefabName) {
                    itemFound = true;
                }
            }
            if (!itemFound) {
                // The parent object is destroyed because it is the root that CreateItemFollower
                // instantiated.
                Destroy(characterStats.entityController.followers[j].transform.parent.gameObject);
                characterStats.entityController.followers.RemoveAt(j);
            }
        }
    }

    /// <summary>
    /// Spawns the follow effect of an item for an entity, at most once per item name. It does
    /// nothing when the item is null or its ItemHolder has no effect.
    /// </summary>
    public void CreateItemFollower(EntityController thisEC, GameObject thisItem) {
        if (thisItem && thisItem.GetComponent<ItemHolder>().effect) {
            FollowBobController fbc;
            // Returns early if a live follower already carries this item's name, which prevents
            // duplicates when the same item is re-equipped.
            for (int i = 0; i < thisEC.followers.Count; i++) {
                if (thisEC.followers[i] && thisEC.followers[i].myItemPrefabName == thisItem.name) {
                    return;
                }
            }
            // The effect's parent is cloned at the owner's position. Its first child holds the
            // FollowBobController that tracks the owner.
            var effect = Instantiate(thisItem.GetComponent<ItemHolder>().effect.transform.parent.gameObject, thisEC.gameObject.transform.position, Quaternion.identity);
            fbc = effect.transform.GetChild(0).GetComponent<FollowBobController>();
            fbc.myItemPrefabName = thisItem.GetComponent<ItemHolder>().itemBase.prefabName;
            fbc.myOwner = thisEC;
            // The follower is registered both on its owner and in the global allFollowers list.
            // The clone is parented under the game manager.
            fbc.myOwner.followers.Add(fbc);
            effect.transform.SetParent(Tracker.ST.gameManager.transform);
            effect.SetActive(true);
            effect.name = "EFFECT";
            Tracker.ST.gameVariables.allFollowers.Add(fbc);
        }
    }

    /// <summary>
    /// Sends the selected worn item back to the first blank slot in shared inventory and updates
    /// the selection and icons to match.
    /// </summary>
    public void UnequipItem() {
        if (SceneController.sceneController.inCombat && SceneController.sceneController.combatCycler.currentEntity != currentCharacter)
            return;

        currentlySelectedItem.transform.localScale = Vector3.one;


        print("Unequipping Item");
        // The blank slot is looked up both as an index and as an object. The index decides which
        // slot is selected afterwards.
        int indexNum = FindBlankSlotInSharedInvNum();
        GameObject blankSlotNum = FindBlankSlotInSharedInv(partyController.inventoryHolder.transform);
        print(blankSlotNum.name);
        fetchNumMod = 0;
        foreach (Transform child in spellsButton.transform) {
            Destroy(child.gameObject);
        }
        // The weapon type is read before the item is sent away, because it decides whether the
        // ammunition is returned as well.
        string wepType = currentItem.GetComponent<ItemHolder>().itemBase.m_WeaponType.ToString();
        RemoveSetBonuses(currentItem.GetComponent<ItemHolder>().itemBase);
        currentItem.GetComponent<ItemHolder>().itemBase.unableToUse = false;
        SendItemToSharedInventory(blankSlotNum, currentItem, currentItem.GetComponent<ItemHolder>().itemBase);
        // Unequipping a ranged weapon also removes the set bonuses of worn slot 5 and returns the
        // item in the shield slot to shared inventory.
        if (wepType == "Ranged") {
            RemoveSetBonuses(characterStats.myWornEquipmentIB[5]);
            print("Sending Arrows back from Unequip");
            SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats._ItemShield, characterStats._ItemShield.GetComponent<ItemHolder>().itemBase);
        }
        PopulateSharedInventory();
        PopulatePersonalInventory();
        unequipButton.gameObject.SetActive(false);
        print("IndexNum: " + indexNum);
        print("ItemStartNum: " + partyController.itemStartNum);
        // combinedIndex is the slot's position on the visible page. For example, with indexNum 12,
        // itemStartNum 10 and 10 visible slots it is 2, so the first branch runs. With indexNum 25
        // it is 15, so the else branch runs.
        int combinedIndex = indexNum - partyController.itemStartNum;
        print("Combined Index: " + combinedIndex);
        if (combinedIndex > -1 && combinedIndex < ItemInvSlot.Count) {
            print("THIS IS HAPPENING!!!!");
            lastClickedOn = ItemInvSlot[(indexNum + partyController.itemStartNum) % (int)inventorySlots].name;
            previouslySelectedItem = ItemInvSlot[(indexNum + partyController.itemStartNum) % (int)inventorySlots];
            print("Previously selected item name: " + previouslySelectedItem.name);
            dummySlot.name = "ItemInv_Slot-" + ((indexNum + partyController.itemStartNum) + 1).ToString();
            itemToSwap1 = dummySlot;
            print("Item to swap name: " + itemToSwap1.name);
            currentlySelectedItem = ItemInvSlot[(indexNum + partyController.itemStartNum) % (int)inventorySlots];
            FetchInventoryItemStats();
            PlaceItemHighlighter(currentlySelectedItem);
        } else {
            print("THAT IS HAPPENING!!!!");
            dummySlot.name = "ItemInv_Slot-" + (indexNum + 1).ToString();
            fetchNumMod -= partyController.itemStartNum;
            print("Fetch Mod: " + fetchNumMod);
            print("Index Num: " + indexNum);
            previouslySelectedItem = dummySlot;
            FetchInventoryItemStats();
            equipButton.gameObject.SetActive(true);
            equipButton.GetComponent<JoystickKeyController>().interrupted = false;
        }

        // If the character is left without a weapon, the weapon slot shows the default icon of the
        // character's weapon controller.
        if (Tracker.ST.partyController.SetEmptyWeapon(characterStats)) {
            ItemWeaponSlot.sprite = characterStats.myWeaponController.myDefaultIcon;
        }
        PlayItemSound(currentItemBase);
        characterStats.entityController.combatController.featController.RunTraits("onItemChange", "SendMessage");
        characterStats.entityController.combatController.featController.RunTraits("dayNightChange", "Invoke");

        print("Item Icon Name: " + itemIcon.sprite.name);
        print("Item Name: " + currentlySelectedItem.name);
        // The item icon is reset to the default icon of the weapon or shield controller, or to the
        // sprite for any other item type.
        if (currentItem != null) {
            if (currentItemBase.m_ItemType.ToString() == "Weapon") {
                itemIcon.sprite = currentItem.GetComponent<WeaponController>().myDefaultIcon;
            } else if (currentItemBase.m_ItemType.ToString() == "Shield") {
                itemIcon.sprite = currentItem.GetComponent<ShieldController>().myDefaultIcon;
            } else {
                itemIcon.sprite = currentItem.GetComponent<SpriteRenderer>().sprite;
            }
        }
        print("Item Icon Name: " + itemIcon.sprite.name);
        Tracker.ST.gameVariables.CheckInventoryMax();
        // Runs after the item has left the equipment, so its follower effect is destroyed as well.
        DestroyItemFollowers();
        if (Tracker.ST.buttonHighlighter.myTarget == unequipButton.gameObject)
            Tracker.ST.buttonHighlighter.myTarget = equipButton.gameObject;
    }

    /// <summary>
    /// Drops the camp selection and its highlighter so that a new role choice starts empty.
    /// </summary>
    public void ClearCampValues() {
        Destroy(itemHighlighter);
        selectedCharacter = null;
    }

    /// <summary>
    /// Builds one portrait button for each able party member beside the chosen camp role button
    /// (Aid, Watch or Music). It does nothing while time is advancing.
    /// </summary>
    public void GeneratePlayerButtons(string aidOrWatch) {
        if (Tracker.ST.timeController.timeAdvancing) {
            return;
        }
        ClearCampValues();
        int direction = 1;
        RectTransform baseTransform;
        if (aidOrWatch == "Aid") {
            baseTransform = firstAidButton;
            direction = 1;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.buttonLists.campingButtons[24]);
        } else if (aidOrWatch == "Watch") {
            baseTransform = keepWatchButton;
            direction = -1;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.buttonLists.campingButtons[25]);
        } else if (aidOrWatch == "Music") {
            baseTransform = playMusicButton;
            direction = -1;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.buttonLists.campingButtons[26]);
        } else {
            baseTransform = firstAidButton;
        }


        Vector3 alterPos = baseTransform.transform.position;
        // Spacing is one seventh of the distance between the first children of the aid and watch
        // holders. If that distance is 700, each step is 100 and the first button sits 210 from
        // the base, to the right for Aid and to the left for Watch or Music.
        float buttonSpacing = Vector2.Distance(fAHeroHolder.transform.GetChild(0).transform.position, kWHeroHolder.transform.GetChild(0).transform.position) / 7;
        alterPos[0] += (buttonSpacing + (buttonSpacing * 1.1f)) * direction;
        // The joystick navigation list is rebuilt to hold only the buttons created here.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        for (int i = 0; i < partyController.partyMembers.Count; i++) {

            // Members at zero or negative hit points, and petrified members, get no button.
            if (partyController.allCharacterStats[i].totalHitPoints <= 0 || partyController.allCharacterControllers[i].entityState.petrified) {
                continue;
            }
            print("Generating button for " + partyController.partyMembers[i].name);
            GameObject tempButton = Instantiate(playerButton, alterPos, Quaternion.identity);
            RectTransform rt = tempButton.GetComponent<RectTransform>();
            tempButton.transform.SetParent(playerButtonHolder, true);
            // A negative direction mirrors the button horizontally so that it faces away from the
            // base button.
            rt.localScale = new Vector3(direction, 1, 1);
            tempButton.transform.GetChild(0).GetComponent<Image>().sprite = partyController.allCharacterControllers[i].mySprites[0];
            // The child's name records the party index and the role, for example "2/Watch".
            tempButton.transform.GetChild(0).name = i.ToString() + "/" + aidOrWatch;
            tempButton.transform.GetChild(0).transform.localScale = new Vector3(partyController.allCharacterStats[i].iconSize, partyController.allCharacterStats[i].iconSize, 1);


            // The pivot's y value shrinks with icon size, for example 0.25 for an icon size of 2.
            Tracker.ST.buttonHighlighter.SetPivot(tempButton.transform.GetChild(0).GetComponent<RectTransform>(), new Vector2(.5f, .5f / partyController.allCharacterStats[i].iconSize));


            alterPos[0] += buttonSpacing * direction;
            tempButton.SetActive(true);
            Tracker.ST.uiJoystickController.objectsList.Add(tempButton.transform.GetChild(0).gameObject);
        }
        print("Setting ChooseCharacter Buttons");
        if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        // The highlighter is shown only for controller or WASD input, and only when there is a
        // target to show it on.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) {
            if (Tracker.ST.buttonHighlighter.myTarget) {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// Lets a controller confirm a camp role. It clears that role's generated portraits and sends a
    /// synthetic left pointer-up to the matching camping button.
    /// </summary>
    public void SetRoleViaJoystick() {
        UnityEngine.EventSystems.PointerEventData pointer_ED = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        bool complete = false;
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null) {
            print(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            // The role is found from the selected object's name. Aid is checked first, then Watch,
            // then Music.
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name.Contains("Aid")) {
                // The loop starts at 1, so the first child of the holder is kept and every child
                // after it is destroyed.
                for (int j = 1; j < fAHeroHolder.childCount; j++) {
                    Destroy(fAHeroHolder.GetChild(j).gameObject);
                }
                pointer_ED.position = Tracker.ST.buttonLists.campingButtons[24].transform.position;
                pointer_ED.button = UnityEngine.EventSystems.PointerEventData.InputButton.Left;
                // Sending pointer-up directly runs the button's pointer-up handlers as if it had
                // been clicked, and the highlighter then returns to that button.
                UnityEngine.EventSystems.ExecuteEvents.Execute(Tracker.ST.buttonLists.campingButtons[24], pointer_ED, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.campingButtons[24];
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                complete = true;
            } else if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name.Contains("Watch")) {
                for (int j = 1; j < kWHeroHolder.childCount; j++) {
                    Destroy(kWHeroHolder.GetChild(j).gameObject);
                }
                pointer_ED.position = Tracker.ST.buttonLists.campingButtons[25].transform.position;
                pointer_ED.button = UnityEngine.EventSystems.PointerEventData.InputButton.Left;
                UnityEngine.EventSystems.ExecuteEvents.Execute(Tracker.ST.buttonLists.campingButtons[25], pointer_ED, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.campingButtons[25];
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

                complete = true;
            } else if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name.Contains("Music")) {
                for (int j = 1; j < pMHeroHolder.childCount; j++) {
                    Destroy(pMHeroHolder.GetChild(j).gameObject);
                }
                pointer_ED.position = Tracker.ST.buttonLists.campingButtons[26].transform.position;
                pointer_ED.button = UnityEngine.EventSystems.PointerEventData.InputButton.Left;
                UnityEngine.EventSystems.ExecuteEvents.Execute(Tracker.ST.buttonLists.campingButtons[26], pointer_ED, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.campingButtons[26];
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

                complete = true;
            }

        }
    }

    /// <summary>
    /// Starts horizontal scrolling of the spell and skill buttons. The scroll runs until
    /// scrollSkillsHolder is cleared.
    /// </summary>
    public void ScrollItemSpellDisplay(float xMovement) {
        scrollSkillsHolder = true;
        Coroutine moveIE = StartCoroutine(MoveItemSpellDisplay(xMovement));
    }

    /// <summary>
    /// Clearing the shared flag ends either scroll coroutine at its next loop check.
    /// </summary>
    public void StopMoveItemSpellDisplay() {
        scrollSkillsHolder = false;
    }

    public void MoveEnchantmentDispaly(float xMovement) {
        scrollSkillsHolder = true;
        Coroutine moveIE = StartCoroutine(MoveEnchantmentDispalyIE(xMovement));
    }

    public void StopMoveEnchantmentDispaly() {
        scrollSkillsHolder = false;
    }

    /// <summary>
    /// Scrolls the enchantment list's vertical scrollbar while the flag stays set, and keeps the
    /// value within the range 0 to 1.
    /// </summary>
    public IEnumerator MoveEnchantmentDispalyIE(float xMovement) {
        bool endLoop = false;
        GameObject tempSC = skillChoiceTemplate.gameObject;
        float populateHeight = Vector2.Distance(tempSC.transform.GetChild(3).transform.position, new Vector2(tempSC.transform.GetChild(3).transform.position.x, tempSC.transform.GetChild(4).transform.position.y));
        ScrollRect thisBar = Tracker.ST.enchantController.enchantHolder.transform.parent.parent.GetComponent<ScrollRect>();
        while (scrollSkillsHolder && !endLoop) {
            // After a clamp, endLoop is set but one more step still runs before the loop exits, so
            // the value is clamped again after the loop.
            if (thisBar.verticalScrollbar.value < 0) {
                endLoop = true;
                thisBar.verticalScrollbar.value = 0;
                yield return null;
            } else if (thisBar.verticalScrollbar.value > 1) {
                endLoop = true;
                thisBar.verticalScrollbar.value = 1;
                yield return null;
            }
            // A positive xMovement lowers the scrollbar value. With xMovement 1 each step moves
            // 0.005, about 200 steps from one end to the other.
            thisBar.verticalScrollbar.value -= xMovement * 0.005f;
            // The realtime wait ignores Time.timeScale, so scrolling still works while time is
            // paused.
            yield return new WaitForSecondsRealtime(.01f * Time.deltaTime);

        }
        if (thisBar.verticalScrollbar.value > 1) {
            scrollSkillsHolder = false;
            thisBar.verticalScrollbar.value = 1;
        } else if (thisBar.verticalScrollbar.value < 0) {
            scrollSkillsHolder = false;
            thisBar.verticalScrollbar.value = 0;
        }
    }
    /// <summary>
    /// Moves every child of the spell and skill holder sideways in steps of one fifth of the
    /// template's row gap, for example 10 units for a gap of 50. It repeats until scrolling is
    /// stopped.
    /// </summary>
    public IEnumerator MoveItemSpellDisplay(float xMovement) {
        Tracker.ST.uiJoystickController.startScrollPos = Tracker.ST.buttonHighlighter.transform.position;
        GameObject tempSC = skillChoiceTemplate.gameObject;
        float populateHeight = Vector2.Distance(tempSC.transform.GetChild(3).transform.position, new Vector2(tempSC.transform.GetChild(3).transform.position.x, tempSC.transform.GetChild(4).transform.position.y));
        Vector3 moveVec = new Vector3(Mathf.Sign(xMovement) * (populateHeight / 5), 0, 0);
        while (scrollSkillsHolder) {
            // Movement to the left stops once the right-most item has reached lastItemSpellLoc's x
            // value. Movement to the right is never blocked here.
            if (xMovement >= 0 || !rightMostItem || !(rightMostItem.position.x <= lastItemSpellLoc[0])) {
                for (int i = 0; i < skillAbilitySpellButtonHolder.childCount; i++) {
                    if (skillAbilitySpellButtonHolder.GetChild(i).gameObject) {
                        skillAbilitySpellButtonHolder.GetChild(i).transform.position += moveVec;
                    }
                }
            }
            GameObject currentTarget = Tracker.ST.buttonHighlighter.myTarget;
            // After each step the highlighter is re-targeted to follow the moving buttons. When
            // its target changes, the scroll start position is taken again.
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.uiJoystickController.KeepUpWithScrollingHorizontal(Tracker.ST.uiJoystickController.objectsList), true);
            if (currentTarget != Tracker.ST.buttonHighlighter.myTarget) {
                print("Found new Target");
                Tracker.ST.uiJoystickController.startScrollPos = Tracker.ST.buttonHighlighter.transform.position;
            }
            yield return new WaitForSecondsRealtime(.01f * Time.deltaTime);
        }
    }
}
