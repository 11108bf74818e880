/*
 * Moves loot from an open stash or from the combat item holder into the party, tears down the
 * combat UI and restores exploration state, and spawns highlighter prefabs over UI slots.
 * TakeAllItems sets each item into the shared currentItem fields, calls TakeItem for it, then
 * calls TakeGold. The shared takingAll flag stops TakeGold from closing the stash partway through;
 * TakeAllItems runs its own close check at the end. UnloadCombat can open a confirmation dialog
 * that names "UnloadCombat" as its trigger, and a later call made while that dialog is open skips
 * the question. Each Place*Highlighter method loads its prefab from Resources and stores the new
 * instance in a field; the item, availability and character versions first destroy the previous
 * instance held there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;



public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Moves the whole gold pile of the current stash to the party, updates the gold displays and
    /// may close the stash. In combat it does nothing once the party has all died or just fled.
    /// </summary>
    public void TakeGold()
    {
        if (SceneController.sceneController.inCombat)
        {
            if (Tracker.ST.gameVariables.allDied || Tracker.ST.gameVariables.justFled)
            {
                return;
            }
        }

        // When a stash object is open, stash is refreshed from its component; otherwise the stash
        // value set earlier (for example by TakeAllItems) is used.
        if (currentStash != null)
        {
            stash = currentStashC.stashBase;
        }
        // The offset picks the gold element for drop stashes: a normal stash hides element 4, a
        // drop stash hides element 10.
        int dropOffValue = 0;
        if (currentStashC.dropStash)
        {
            dropOffValue = 6;
        }

        int goldToTake = stash.goldCoins;
        // The treasure sound plays only when there is gold to take.
        if (goldToTake > 0){
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        // The full amount moves, so the stash always ends at zero; for example, stash 25 and party
        // 100 become 0 and 125.
        stash.goldCoins -= goldToTake;
        partyController.goldCoins += goldToTake;

        stashInventoryElements[4 + dropOffValue].SetActive(false);

        // The stash gold text is only reset to "0" in the combat resolution view.
        if (combatResolutionToggle)
        {
            stashGoldText.text = "0";
        }

        if (currentStashC != null)
        {
            // Re-checks the chest contents so stashBase.empty reflects the removed gold before the
            // close test below.
            currentStashC.CheckChestInventory(currentStashC.stashBase);
        }

        partyGoldBox.text = partyController.goldCoins.ToString();

        // Auto-close happens only for an open, non-drop stash outside combat, and not during
        // TakeAllItems, which still updates stash slots after calling TakeGold and closes the
        // stash itself.
        if (currentStashC.stashBase.empty && (!currentStashC.dropStash && currentStashC.stashBase.open && (!SceneController.sceneController.inCombat && !takingAll)))
        {
            print("CLOSING");
            CloseStash();
        }
    }

    /// <summary>
    /// Takes every item and all the gold, either from combat loot (no stash open) or from the open
    /// stash, then resets the slot visuals, recounts moonstones and checks quests. In combat it
    /// does nothing once the party has all died or just fled.
    /// </summary>
    public void TakeAllItems()
    {
        if (SceneController.sceneController.inCombat)
        {
            if (Tracker.ST.gameVariables.allDied || Tracker.ST.gameVariables.justFled)
            {
                return;
            }
        }

        // Stays true until the items and gold are taken, so TakeGold skips its auto-close.
        takingAll = true;
        // With no stash open, the loot comes from the combat resolution screen, whose items are
        // children of combatItemsHolder.
        if (currentStash == null)
        {
            print("Stash null");
            // TakeItem runs once per child, with currentItem and currentItemBase set from that
            // child and the selection cleared.
            for (int i = 0; i < combatItemsHolder.transform.childCount; i++)
            {
                currentlySelectedItem = null;
                currentItem = combatItemsHolder.transform.GetChild(i).gameObject;
                currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;
                TakeItem();
            }
            // Every combat resolution element whose name contains "CombatInv" gets the blank slot
            // sprite.
            foreach (GameObject combatResolutionUIElement in combatResolutionUIElements)
            {
                if (combatResolutionUIElement.name.Contains("CombatInv"))
                {
                    combatResolutionUIElement.GetComponent<Image>().sprite = blankSlot;
                }
            }
            for (int i = 0; i < combatInventorySlots.Count; i++)
            {
                combatInventorySlots[i].transform.localScale = Vector3.one;
            }
            // Re-shows the object three parents above the combat resolution text box.
            combatResolutionTextBox.transform.parent.transform.parent.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            print("Stash not null");
            int stashStartNum = 0;
            currentlySelectedItem = null;
            print("stashStartNum: " + stashStartNum);
            // Stash items are walked from the last index down to 0; itemStatsNumber equals i
            // because the start number is 0.
            for (int i = stashItems.Count - 1; i > -1; i--)
            {
                itemStatsNumber = i + stashStartNum;
                print(i);
                currentItem = stashItems[i];
                TakeItem();
                // currentItemBase here is whatever the field holds after TakeItem runs. The slot
                // icon is blanked unless that item needs a pickaxe and the party has none, in
                // which case the icon stays.
                if ((!currentItemBase.needsPickAxe || Tracker.ST.gameVariables.CheckForPickAxe()))
                {
                    stashSlots[i].transform.GetChild(0).GetComponent<Image>().sprite = blankSlot;
                }
                stashSlots[i].transform.GetChild(0).transform.localScale = Vector3.one;
            }
        }


        // Outside combat resolution, stash is pointed at the open stash's base before TakeGold
        // reads its gold.
        if (!combatResolutionToggle)
        {
            stash = currentStashC.stashBase;
        }

        TakeGold();

        // Every stash slot goes back to the first material frame.
        for (int i = 0; i < stashSlots.Count; i++)
        {
            stashSlots[i].sprite = itemMaterialFrames[0];
        }

        stashInventoryElements[4].SetActive(false);

        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        // Drop stashes are always closed here, because the close checks in TakeGold and below
        // exclude them.
        if (currentStashC.dropStash)
        {
            CloseStash();
        }

        // Cleared before the final close check below.
        takingAll = false;

        // The moonstone count is recounted across the group's inventory and chests so the quest
        // check sees the new total.
        Tracker.ST.gameVariables.myVariables.moonstoneCount = Parser.GetItemNumberInGroupInvAndChests("Moonstones");
        CheckForQuestCompletion();

        // In combat, each combat slot's parent frame is reset and that parent's second child is
        // hidden.
        if (SceneController.sceneController.inCombat)
        {
            for (int i = 0; i < combatInventorySlots.Count; i++)
            {
                combatInventorySlots[i].transform.parent.GetComponent<Image>().sprite = itemMaterialFrames[0];
                combatInventorySlots[i].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
            }
        }

        // The same close rule as in TakeGold, without the takingAll test, since the flag was
        // cleared above.
        if (currentStashC.stashBase.empty && (!currentStashC.dropStash && currentStashC.stashBase.open && (!SceneController.sceneController.inCombat)))
        {
            CloseStash();
        }
    }
    /// <summary>
    /// Leaves combat and restores the exploration UI, camera, party visuals, lights and joystick.
    /// With askFirst, loot-asking enabled and loot left in the combat stash, it shows a yes/no
    /// prompt and returns without leaving.
    /// </summary>
    public void UnloadCombat(bool askFirst)
    {
        // While the yes/no dialog is showing, the dialog is closed, clicking is re-enabled and
        // askFirst is forced false, so this call proceeds without asking again.
        if (Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            askFirst = false;
            SceneController.sceneController.disableAllClicking = false;
            Tracker.ST.binaryChoiceController.gameObject.SetActive(false);
        }
        if (askFirst)
        {
            if (Tracker.ST.settingsController.askLoot)
            {
                if (SceneController.sceneController.inCombat)
                {
                    // The prompt appears only if the combat stash still holds at least one item or
                    // some gold. Its trigger is set to "UnloadCombat", and the joystick and
                    // highlighter target the No button.
                    if (SceneController.sceneController.combatCycler.combatStash.myItems.Count > 0 || SceneController.sceneController.combatCycler.combatStash.goldCoins > 0)
                    {
                        Tracker.ST.binaryChoiceController.questionText.text = "Are you sure you want to leave loot behind?";
                        Tracker.ST.floatingTrigger.ActivateBinaryChoice();

                        Tracker.ST.binaryChoiceController.tutorialImage.enabled = false;
                        Tracker.ST.binaryChoiceController.triggerToCall = "UnloadCombat";

                        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.binaryChoiceButtons;
                        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.binaryChoiceController.noButton.gameObject;
                        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                        return;
                    }
                }
            }
        }

        Tracker.ST.cameraController.ResetCameraToOriginalSize();

        Tracker.ST.gameVariables.passThroughScene = true;

        Tracker.ST.shadowFader.transform.position = new Vector3(0, 0, 30f);
        Tracker.ST.cameraController.cameraMoveSpeed = 10f;

        // After fleeing, the player controller's combatSafety is set to 4.
        if (Tracker.ST.gameVariables.justFled)
        {
            Tracker.ST.playerController.combatSafety = 4;
        }

        loreDropdown.interactable = true;

        Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        // The item highlighter is destroyed only when the selected item is a combat slot.
        if (currentlySelectedItem && currentlySelectedItem.name.Contains("Combat"))
        {
            Destroy(itemHighlighter);
        }

        // Every turn order entry except the first child is destroyed.
        foreach (Transform child in turnOrderHolder)
        {
            if (child.GetSiblingIndex() != 0)
            {

                Destroy(child.gameObject);
            }
        }

        // If a character was swapped in during combat, the original character goes back under
        // partyManager at swappedIndex and is put back into all five parallel lists at that same
        // index, so the lists stay aligned. For example, with swappedIndex 2, each list gets the
        // original at position 2. DismissCharacter is called after that.
        if (combatCycler.swappedCharacter != null)
        {
            currentTalker = combatCycler.originalSwap;
            currentTalker.transform.SetParent(partyManager.transform, true);
            currentTalker.transform.SetSiblingIndex(combatCycler.swappedIndex);
            currentTalker = combatCycler.swappedCharacter;
            EntityStats cStats1 = currentTalker.GetComponent<EntityStats>();
            // A swapped-in character at 0 or fewer hit points is given life and mana through
            // GainLifeAndMana and its dead flag is cleared.
            if (cStats1.totalHitPoints <= 0)
            {
                GF.GainLifeAndMana(cStats1, 1f, 0f, true, true);
                cStats1.entityController.entityState.dead = false;
            }
            EntityStats cStats2 = combatCycler.originalSwap.GetComponent<EntityStats>();


            partyController.partyMembers.Insert(combatCycler.swappedIndex, combatCycler.originalSwap);
            partyController.allCharacterCC.Insert(combatCycler.swappedIndex, cStats2.entityController.combatController);
            partyController.allCharacterControllers.Insert(combatCycler.swappedIndex, cStats2.entityController);
            partyController.allCharacterStats.Insert(combatCycler.swappedIndex, cStats2);
            database._heroBase.Insert(combatCycler.swappedIndex, partyController.allCharacterStats[combatCycler.swappedIndex].heroBase);

            partyController.DismissCharacter();

            // Each party portrait is set to the first sprite of the matching character controller.
            for (int i = 0; i < partyController.partyMembers.Count; i++)
            {
                ui_playerSlotsI[i].sprite = partyController.allCharacterControllers[i].mySprites[0];
            }

            UpdateStatSlider();
        }

        // Both autosave flags follow the database's forceAutoSave setting.
        if (!Tracker.ST.database.forceAutoSave)
        {
            database.autoSave = false;
            database.autoSaving = false;
        }
        else
        {
            database.autoSave = true;
            database.autoSaving = true;
        }
        sceneController.loadNewArea.UnloadCombat(Tracker.ST.gameVariables.justFled);
        // The pending async scene load may activate once the combat scene has been asked to
        // unload.
        sceneController.loadNewArea.async.allowSceneActivation = true;
        ToggleCombatResolution();
        stashGoldText.transform.parent.gameObject.SetActive(false);

        // Each chatter entry is restarted with zero delay, and its image and text are enabled.
        for (int i = 0; i < Tracker.ST.uiController.chatterList.Count; i++)
        {
            Tracker.ST.uiController.chatterList[i].Start();
            Tracker.ST.uiController.chatterList[i].delay = 0f;
            Tracker.ST.uiController.chatterList[i].enabled = true;
            Tracker.ST.uiController.chatterList[i].myImage.enabled = true;
            Tracker.ST.uiController.chatterList[i].myText.enabled = true;
        }

        // Combat loot objects are destroyed, walking the children from the last to the first.
        for (int i = combatItemsHolder.transform.childCount - 1; i > -1; i--)
        {
            Destroy(combatItemsHolder.transform.GetChild(i).gameObject);
        }

        // For each party member: the combat controller is disabled; a real weapon (not
        // "blank_item") has its icon reset and its torch destroyed; a shield with a
        // ShieldController has its icon reset; the buffer is hidden; the water overlay alpha is
        // set to 0; and shadows use the torch image as their light.
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            partyController.allCharacterCC[i].enabled = false;
            if (partyController.allCharacterStats[i]._ItemWeapon != null && partyController.allCharacterStats[i]._ItemWeapon.name != "blank_item")
            {
                WeaponController myWeaponController = partyController.allCharacterStats[i].myWeaponController;
                myWeaponController.mySpriteRenderer.sprite = myWeaponController.myDefaultIcon;
                myWeaponController.DestroyTorch();
            }
            if (partyController.allCharacterStats[i]._ItemShield != null && partyController.allCharacterStats[i]._ItemShield.name != "blank_item")
            {
                ShieldController myShieldController = partyController.allCharacterStats[i]._ItemShield.GetComponent<ShieldController>();
                if (myShieldController != null)
                {
                    myShieldController.mySpriteRenderer.sprite = myShieldController.myDefaultIcon;
                }
            }
            partyController.allCharacterCC[i].entityStats.myBuffer.SetActive(false);

            partyController.allCharacterControllers[i].fadeDestination = 0f;
            partyController.allCharacterControllers[i].waterAlpha.a = 0f;
            partyController.allCharacterControllers[i].waterOverlay.color = partyController.allCharacterControllers[i].waterAlpha;

            partyController.allCharacterControllers[i].entityShadows.playerLight = Tracker.ST.torchImage.gameObject;
            partyController.allCharacterControllers[i].outlinerSpriteRenderer.transform.localPosition = Vector3.zero;
        }

        Tracker.ST.playerController.myRimLighting.playerLight = Tracker.ST.torchImage.gameObject;

        Tracker.ST.playerController.actionWalkLock = false;
        Tracker.ST.torchImage.enabled = false;
        // Button 3 is moved to button 7's position.
        buttonLineUp[3].transform.position = buttonLineUp[7].transform.position;
        Tracker.ST.playerController.anim.SetBool("TorchOn", Tracker.ST.toggleLight.torchStatus);
        UpdateStatSlider();
        fixedJoystick.ResetJoystick();
        joyStickButton.SetActive(true);

        ToggleJoystick(database._myVariables.joystickUse);

        charStatsDisplay.SetActive(true);
        // The tooltip button is shown only in scenes whose name does not start with "menu",
        // compared ordinally.
        if (!SceneController.sceneController.sceneName.StartsWith("menu", StringComparison.Ordinal))
        {
            tooltipButton.SetActive(true);
        }
        combatTooltipButton.gameObject.SetActive(false);
        DeactivateTooltipButton();

        UpdateStatSlider();

        // Every upper-left button is shown, except index 1, which is shown only when lore is
        // enabled.
        for (int i = 0; i < upperLeftButtons.Count; i++)
        {
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                upperLeftButtons[i].SetActive(true);
            }
            else if (i != 1)
            {
                upperLeftButtons[i].SetActive(true);
            }
        }

        Tracker.ST.cameraController.RepopulateCameraSizes(Vector2.zero);
        Tracker.ST.partyController.SwapPlayerSprites();

        Tracker.ST.playerOverlay.gameObject.SetActive(true);

        if (Tracker.ST.playerController.tempLight)
        {
            Tracker.ST.playerController.tempLight.SetActive(true);
        }

        Tracker.ST.partyController.SetCharacterBuffPositions(true);

        if (Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse)
        {
            Tracker.ST.uiController.interactionJoystick.CleanseInteraction();
            Tracker.ST.uiController.interactionJoystick.CloseDisc();
        }

        Tracker.ST.gameVariables.SetDropDownsInteractable(true);

        Tracker.ST.toggleLight.torchStatus = !Tracker.ST.toggleLight.lightStatusBeforeCamp;
        Tracker.ST.toggleLight.ToggleTorch(false);


        // A player who was hidden before combat has stealth toggled and the fade shader alpha set
        // to 0.5.
        if (Tracker.ST.playerController.hiddenBeforeCombat)
        {
            Tracker.ST.playerController.ToggleStealth(false);
            Tracker.ST.playerController.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 0.5f);
        }

        Tracker.ST.database.ResetHighlightButtons();
        // The camp button's sibling is shown only while tiredValue is above 0.
        Tracker.ST.uiController.campCenter.transform.parent.GetChild(1).gameObject.SetActive(Tracker.ST.settingsController.tiredValue > 0f);

        JoyStickButton(true);

        Tracker.ST.playerController.startedOverUI = false;

        // With the dynamic thumbstick, the fake handle is re-parented under the joystick and
        // shown, and the joystick alpha is set to 0.
        if (Tracker.ST.buttonLocManager.useDynamicThumbstick)
        {
            fixedJoystick.fakeHandle.transform.SetParent(fixedJoystick.transform);
            fixedJoystick.fakeHandle.SetActive(true);
            Tracker.ST.uiController.JoystickToggleAlpha(0f);
        }

        // The camera was reset to its original size above, so the saved zoom is reapplied whenever
        // it is not 1.
        if (Tracker.ST.settingsController.trueZoomValue != 1f)
        {
            Tracker.ST.cameraController.ZoomToNewPositionInstant(Tracker.ST.settingsController.trueZoomValue);
        }
    }
    /// <summary>
    /// Destroys the current item highlighter, then, unless the target is null or duplicateOpen is
    /// set, spawns a new one as a child of the target and returns the target. Otherwise it returns
    /// null.
    /// </summary>
    public GameObject PlaceItemHighlighter(GameObject highlightThis)
    {
        Destroy(itemHighlighter);

        if (highlightThis == null)
        {
            return null;
        }
        if (duplicateOpen)
        {
            return null;
        }

        print("Placing Highlighter onto: " + highlightThis.name);

        abilityLevelBoxText.text = "";
        skillInformationBoxText.text = "";

        // SPAWN
        GameObject spawnThis = Resources.Load("Prefabs/Highlighters/item_highlighter") as GameObject;
        itemHighlighter = Instantiate(spawnThis, Vector3.zero, Quaternion.identity);
        itemHighlighter.name = spawnThis.gameObject.name;

        // PLACEMENT AND DATA
        itemHighlighter.transform.position = highlightThis.transform.position;
        itemHighlighter.SetActive(true);
        itemHighlighter.GetComponent<Image>().enabled = true;
        itemHighlighter.transform.SetParent(highlightThis.transform);
        itemHighlighter.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        itemHighlighter.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        // The scale set above is only kept when there is no current item base.
        if (currentItemBase != null)
        {
            // An imageScale of 0 is treated as 1 and written back to the item base, which keeps
            // the division below from using zero.
            if (currentItemBase.imageScale == 0)
            {
                currentItemBase.imageScale = 1f;
            }
            // The highlighter scale is the inverse of the item's image scale; an imageScale of 2
            // gives 0.5.
            itemHighlighter.transform.localScale = new Vector3(1f / currentItemBase.imageScale, 1f / currentItemBase.imageScale, 1f);
            // The shield body slot instead uses the inverse of its own x scale.
            if (highlightThis.name == "BodyItemShield_Slot-6")
            {
                itemHighlighter.transform.localScale = new Vector3(1f / highlightThis.transform.localScale.x, 1f / highlightThis.transform.localScale.x, 1f);
            }
        }

        return highlightThis;
    }
    /// <summary>
    /// Shows where the current item would be equipped and returns that slot. It returns null with
    /// no highlighter spawned when there is no current item or when the character fails the item's
    /// requirements.
    /// </summary>
    public GameObject PlaceAvailabilityHighlighter()
    {
        print("Placing Availablity Highlighter");

        if (currentItem == null)
        {
            Destroy(availabilityHighlighter);
            return null;
        }

        ItemBase itemBase = currentItem.GetComponent<ItemHolder>().itemBase;
        // Adds a blank modifier if the list is empty, so index 0 can be read below.
        if (itemBase.itemAttributeModifiers.Count == 0)
        {
            itemBase.itemAttributeModifiers.Add(new ItemAttributeModifier());
        }
        bool needsRequirementCheck = false;
        // The effective strength requirement is the base minus both modifiers; for example, strReq
        // 12, strReqMod 2 and modStrReq 1 give 9.
        float defaultStrReq = itemBase.strReq - itemBase.strReqMod - itemBase.itemAttributeModifiers[0].modStrReq;
        float twoHandedSTRReq = itemBase.strReqTwoHanded - itemBase.strReqMod - itemBase.itemAttributeModifiers[0].modStrReq;
        if (itemBase.itemAttributeModifiers.Count > 0)
        {
            // needsRequirementCheck ends up true when the character's total strength meets either
            // the one-handed or the two-handed requirement.
            if (twoHandedSTRReq <= characterStats.totalSTR || defaultStrReq <= characterStats.totalSTR)
            {
                needsRequirementCheck = true;
            }
        }

        if (itemBase.itemAttributeModifiers.Count > 0)
        {
            string currentCreatureType = characterStats.entityController.combatController.featController.m_CreatureType.ToString();
            // On a failed strength check, an agility requirement above the character's total, or a
            // wrong body or creature type, only currentBodySlotInt is set, to the first slot whose
            // name contains the placement, and null is returned.
            if (needsRequirementCheck == false || itemBase.agiReq > characterStats.totalAGI || (itemBase.usableOnlyByAnimals && !characterStats.isAnimal)
            || (itemBase.usableOnlyByHumanoids && !characterStats.isHumanoid) || (itemBase.usableOnlyByFae && currentCreatureType != "Fae"))
            {
                for (int i = 0; i < bodySlots.Count; i++)
                {
                    if (bodySlots[i].name.Contains(itemBase.m_BodyPlacement.ToString()))
                    {
                        currentBodySlotInt = i;
                        break;
                    }
                }
                return null;
            }
        }

        print("Current Item for placing Availablity Highlighter: " + this.currentItem.name);

        Destroy(availabilityHighlighter);

        abilityLevelBoxText.text = "";
        skillInformationBoxText.text = "";

        // Falls back to the item itself when no body slot name contains the placement.
        GameObject selectedBodySlot = currentItem;
        ItemBase.ItemType currentItemType = currentItem.GetComponent<ItemHolder>().itemBase.m_ItemType;
        for (int i = 0; i < bodySlots.Count; i++)
        {
            // The first slot whose name contains the placement's name is chosen and the search
            // stops.
            if (bodySlots[i].name.Contains(itemBase.m_BodyPlacement.ToString()))
            {
                selectedBodySlot = bodySlots[i].gameObject;
                currentBodySlotInt = i;
                break;
            }
            // For placement "Any", the slot at the current index i is taken when its worn entry is
            // "blank_item" and it is not a weapon or shield slot. The outer loop keeps going, so a
            // later name match replaces that choice.
            if (itemBase.m_BodyPlacement.ToString() == "Any")
            {
                for (int j = 0; j < characterStats.myWornEquipment.Count; j++)
                {
                    if (characterStats.myWornEquipmentIB[i].prefabName == "blank_item")
                    {
                        if (!bodySlots[i].name.Contains("Weapon") && !bodySlots[i].name.Contains("Shield"))
                        {
                            selectedBodySlot = bodySlots[i].gameObject;
                            break;
                        }
                    }
                }
            }
        }

        // SPAWN
        GameObject spawnThis = Resources.Load("Prefabs/Highlighters/availability_highlighter") as GameObject;
        availabilityHighlighter = Instantiate(spawnThis, Vector3.zero, Quaternion.identity);
        availabilityHighlighter.name = spawnThis.gameObject.name;

        // PLACEMENT AND DATA
        availabilityHighlighter.transform.position = selectedBodySlot.transform.position;
        availabilityHighlighter.SetActive(true);
        availabilityHighlighter.GetComponent<Image>().enabled = true;
        availabilityHighlighter.transform.SetParent(selectedBodySlot.transform);
        availabilityHighlighter.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        availabilityHighlighter.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);

        // The scale is the inverse of the slot's scale, so a slot at 0.8 gives 1.25.
        if (selectedBodySlot != null)
        {
            availabilityHighlighter.transform.localScale = new Vector3(1f / selectedBodySlot.transform.localScale.x,
            1f / selectedBodySlot.transform.localScale.y, 1f);
        }
        return selectedBodySlot;
    }
    /// <summary>
    /// Replaces the character highlighter and its non-blocking group. The group is placed at the
    /// current character's stored slot location, and the highlighter is scaled by scaleFix.
    /// </summary>
    public void PlaceCharacterHighlighter()
    {
        Destroy(tempNonBlockingGroup);
        Destroy(characterHighlighter);

        // SPAWN
        GameObject spawnThis = Resources.Load("Prefabs/Highlighters/character_highlighter") as GameObject;
        characterHighlighter = Instantiate(spawnThis, Vector3.zero, Quaternion.identity);


        // PLACEMENT AND DATA

        if (swappingCharacters == false)
        {
            currentHeroSlot = ui_playerSlots[partyController.partyMembers.IndexOf(currentCharacter)];
        }
        else
        {
            currentHeroSlot = itemToSwap2;
        }

        characterHighlighter.SetActive(true);
        characterHighlighter.GetComponent<Image>().enabled = true;
        // The highlighter follows the selected UI object when there is one.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            characterHighlighter.transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
        }
        tempNonBlockingGroup = Instantiate(nonBlockingGroup, Vector3.zero, Quaternion.identity);
        tempNonBlockingGroup.transform.SetParent(highlightHolder.transform, true);
        // The sibling index comes from the main canvas's child count minus one.
        tempNonBlockingGroup.transform.SetSiblingIndex(mainCanvasComp.transform.childCount - 1);
        tempNonBlockingGroup.GetComponent<RectTransform>().localScale = new Vector3(0.95f, 0.95f, 0.95f);

        // The position always uses the current character's index, even while swapping.
        tempNonBlockingGroup.GetComponent<RectTransform>().anchoredPosition = ui_playerSlotsLocs[partyController.partyMembers.IndexOf(currentCharacter)];
        characterHighlighter.transform.SetParent(tempNonBlockingGroup.transform, true);
        characterHighlighter.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        characterHighlighter.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        previousHeroSlot = currentHeroSlot;
        characterHighlighter.transform.localScale = Vector3.one * scaleFix;
    }
    /// <summary>
    /// Spawns a level-up highlighter at the origin and stores it, without destroying any earlier
    /// one or giving it a parent.
    /// </summary>
    void PlaceLevelUpHighlighter()
    {
        GameObject spawnThis = Resources.Load("Prefabs/Highlighters/levelUp_highlighter") as GameObject;
        levelUpHighlighter = Instantiate(spawnThis, Vector3.zero, Quaternion.identity);
    }
}
