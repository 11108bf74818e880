/*
 * Handles several inventory and menu actions for the UI controller: confirming and trashing an
 * item, drawing highlighters over party slots, tinting quick-slot icons, switching between the
 * info, detailed-info and tutorial panels, and building the location menu for magic words,
 * teleport stones or every scene. Trashing takes two calls: TrashPrep shows the confirmation and
 * points joystick navigation at the trash buttons, then TrashItem acts on currentItemBase,
 * currentlySelectedItem, currentItem and amountToImpliment, which are set elsewhere. The three
 * location menus follow one pattern: clear the other toggles through ToggleAllTabs, destroy the
 * generated children of locationSelectMenu, clone a template child into rows that wrap, set
 * Time.timeScale to 0 and, in two of them, hand the buttons to uiJoystickController. The info
 * methods each switch the other panels off as they switch their own on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    public void TrashPrep()
    {
        // The confirmation opens only while the trash icon is visible.
        if (!trashIcon.activeSelf) { return; }
        trashOptions.SetActive(true);
        trashText.text = "Destroy this item?";

        // The prompt goes plural above one item; with amountToImpliment 3 it reads "Destroy these
        // 3 items?".
        if (amountToImpliment > 1)
        {
            trashText.text = "Destroy these " + amountToImpliment.ToString() + " items?";
        }



        print("GETTING Trash BUTTONS");

        Tracker.ST.uiJoystickController.SetWindowState("Inventory");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        // After this assignment objectsList is the trashButtons list itself, not a copy, so
        // anything later added to objectsList is also added to trashButtons.
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.trashButtons;

        // Indexing element 0 requires trashButtons to hold at least one button.
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        // Only controller or WASD users see the highlighter; for mouse users the target is still
        // set and sized below, just not shown.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {

                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

        // TrashItem does not read currentlyClickedItem; it works from currentItem,
        // currentlySelectedItem and currentItemBase.
        currentlyClickedItem = null;
    }

    public void TrashItem()
    {
        // Items that cannot be discarded are left alone, and in that case the stash is not closed
        // either.
        if (!currentItemBase.canBeDiscarded) { return; }
        CloseStash();
        bool hasMoonStone = false;

        Transform itemHolder = null;
        // The holder is picked from a substring of the selected slot's name: "ItemInv" means the
        // party's shared inventory and "BodyItem" means the character's equipment. "ItemInv" is
        // tested first, so a name holding both resolves to the inventory.
        if (currentlySelectedItem.name.Contains("ItemInv"))
        {
            itemHolder = partyController.inventoryHolder;
        }
        else if (currentlySelectedItem.name.Contains("BodyItem"))
        {
            itemHolder = characterStats.equipmentHolder.transform;
        }



        // The flag is set before removal so that the moonstone count can be recomputed after the
        // inventories change.
        if (currentItemBase.prefabName == "moonstones_1-1")
        {
            hasMoonStone = true;
        }

        // Trashing an item whose set name matches the pet name removes the pet. The popup appears
        // only when a pet controller exists, but RemovePet is called either way.
        if (currentItemBase.setName == Tracker.ST.gameVariables.myVariables.petName)
        {
            if (Tracker.ST.playerController.petController != null)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Leaving " + Tracker.ST.playerController.petController.entityStats.displayName, Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, Color.red, Color.black, true, false, 0f, true, 0, true));
            }
            Tracker.ST.playerController.RemovePet();
        }

        // When the selected item's name holds neither "ItemInv" nor "BodyItem", itemHolder stays null.
        // Nothing is removed, but the inventories are still repopulated.
        if (itemHolder != null)
        {
            // Trashing part of a stack keeps the item: a stack of 5 with amountToImpliment 2
            // leaves 3. A single item, or an amount equal to or above the stack (5 of 5), falls to
            // the else branch and removes the whole item.
            if (currentItemBase.numberInStack > 1 && amountToImpliment < currentItemBase.numberInStack)
            {
                currentItemBase.numberInStack = currentItemBase.numberInStack - amountToImpliment;

                // The partial path refreshes through DetectItemTypeToFillBoxes and FillItemBoxes,
                // not PopulatePersonalInventory, and returns before the shared refresh at the end
                // of the method.
                DetectItemTypeToFillBoxes();
                FillItemBoxes();
                PopulateSharedInventory();
                if (hasMoonStone)
                {
                    // The count is recounted from group inventory and chests, not decremented, so
                    // it matches whatever actually remains.
                    Tracker.ST.gameVariables.myVariables.moonstoneCount = Parser.GetItemNumberInGroupInvAndChests("Moonstones");
                }
                SetUpInventoryButtons();

                return;
            }
            else
            {
                // The blank goes in at the item's own sibling index so the other slots keep their
                // order; the stats panel and sale button are hidden because their item is gone.
                ReplaceItemWithBlank(currentItem, itemHolder, currentItem.transform.GetSiblingIndex(), true);
                itemStatsDisplay.SetActive(false);
                markForSaleButton.SetActive(false);
            }


        }
        // Both inventories are rebuilt after a full removal, and also when no holder was found.
        PopulatePersonalInventory();
        PopulateSharedInventory();
        if (hasMoonStone)
        {
            Tracker.ST.gameVariables.myVariables.moonstoneCount = Parser.GetItemNumberInGroupInvAndChests("Moonstones");
        }
        SetUpInventoryButtons();
    }


    /// <summary>
    /// Rebuilds the party highlighters from scratch: old children of highlightHolder are destroyed,
    /// then one highlighter is made per character. Each character must be in partyMembers, because
    /// IndexOf returns -1 otherwise and the slot lookup fails.
    /// </summary>
    public void HighLightAllCharacters(List<EntityStats> confirmedCharacters)
    {
        foreach (Transform child in highlightHolder)
        {
            Destroy(child.gameObject);
        }

        foreach (EntityStats eStats in confirmedCharacters)
        {
            // currentHeroSlot is a field, so after the loop it still points at the last
            // character's slot.
            currentHeroSlot = ui_playerSlots[Tracker.ST.partyController.partyMembers.IndexOf(eStats.gameObject)].gameObject;

            // The prefab is loaded from Resources again for every character. The highlighter is
            // parented to the hero slot first and then moved into a fresh nonBlockingGroup clone
            // under highlightHolder, keeping its world position.
            var highlighterL = Instantiate(Resources.Load("Prefabs/Highlighters/character_highlighter") as GameObject, Vector3.zero, Quaternion.identity);
            highlighterL.SetActive(true);
            highlighterL.GetComponent<Image>().enabled = true;
            highlighterL.transform.SetParent(currentHeroSlot.transform, true);



            //move to nonBlockingGroup
            tempNonBlockingGroup = Instantiate(nonBlockingGroup, Vector3.zero, Quaternion.identity);
            tempNonBlockingGroup.transform.SetParent(highlightHolder.transform, true);
            // The group is drawn at 95% scale while the highlighter inside it is reset to scale 1
            // and centred, so each highlight appears slightly smaller than full size.
            tempNonBlockingGroup.GetComponent<RectTransform>().localScale = new Vector3(.95f, .95f, .95f);
            highlighterL.transform.SetParent(tempNonBlockingGroup.transform, true);
            highlighterL.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            highlighterL.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            // The group is placed at the slot's stored location in ui_playerSlotsLocs, found by
            // the same party index as the slot.
            tempNonBlockingGroup.GetComponent<RectTransform>().anchoredPosition = ui_playerSlotsLocs[partyController.partyMembers.IndexOf(eStats.gameObject)];

        }
    }

    /// <summary>
    /// Tints each quick-slot icon according to the state of the spell it shows. One Image is
    /// collected per child of quickSlotHolder, and the loop runs over myQuickChoices, so the holder
    /// needs at least that many children.
    /// </summary>
    public void CheckQuickSlotStatus()
    {
        List<Image> tempImages = new List<Image>();
        for (int i = 0; i < quickSlotHolder.transform.childCount; i++)
        {
            tempImages.Add(quickSlotHolder.transform.GetChild(i).GetComponent<Image>());
        }

        for (int i = 0; i < characterStats.myQuickChoices.Count; i++)
        {
            // Each icon is first reset to opaque white so that tints from an earlier check do not
            // linger.
            tempImages[i].color = new Color(1, 1, 1, 1);
            tempImages[i].color = new Color(1, 1, 1, 1);

            // The spell is looked up by the icon sprite's name; icons with no matching spell stay
            // white.
            SpellBase thisSpell = Parser.GetSpellBase(characterStats.skillsHolder.mySpells, tempImages[i].sprite.name);
            if (thisSpell != null)
            {

                bool spellInSpellbook = thisSpell.inSpellBook;
                // A spell that is neither learned nor in the spellbook is faded to a pale red at
                // alpha 0.25.
                if (!thisSpell.isLearned && !spellInSpellbook)
                {
                    tempImages[i].color = new Color(1, .5f, .5f, .25f);
                }
                // The tier limit is the larger of the two stat bonuses plus one, clamped to
                // 0–9999. With bonuses 2 and 3 the limit is 4, so a tier 5 spell turns red.
                float highestInt = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(characterStats.totalSPI), partyController.GetStatBonus(characterStats.totalMND)) + 1, 0, 9999);
                if (thisSpell.spellTier > highestInt)
                {
                    // The red tint keeps the alpha from the step above, so an unlearned spell
                    // whose tier is too high stays faint at 0.25.
                    tempImages[i].color = new Color(1, 0, 0, tempImages[i].color.a);
                }

            }
        }
    }

    /// <summary>
    /// Flips the detailed info panel and hides the info controller, alert child 3 and every
    /// tutorial element.
    /// </summary>
    public void ToggleDetailedUIInfo()
    {
        infoController.gameObject.SetActive(false);
        detailedUIInfoUIElements[0].SetActive(!detailedUIInfoUIElements[0].activeSelf);
        alertController.transform.GetChild(3).gameObject.SetActive(false);
        if (detailedUIInfoUIElements[0].activeSelf)
        {
            // When the panel opens, each of its 7 entries on this fixed child path is reset so
            // that child 0 is hidden and child 1 is shown; the hierarchy needs at least 7 entries
            // there.
            for (int ii = 0; ii < 7; ii++)
            {
                detailedUIInfoUIElements[0].transform.GetChild(0).GetChild(1).GetChild(0).GetChild(ii).GetChild(0).gameObject.SetActive(false);
                detailedUIInfoUIElements[0].transform.GetChild(0).GetChild(1).GetChild(0).GetChild(ii).GetChild(1).gameObject.SetActive(true);
            }
        }

        for (int ii = 0; ii < tutorialUIInfoUIElements.Count; ii++)
        {
            tutorialUIInfoUIElements[ii].SetActive(false);
        }
    }

    /// <summary>
    /// Expects thisObject to be one of at least 7 siblings. Both sub-children of the first seven
    /// siblings are hidden, then only thisObject gets child 0 shown and child 1 hidden.
    /// </summary>
    public void ToggleInfo(GameObject thisObject)
    {
        alertController.transform.GetChild(3).gameObject.SetActive(false);
        for (int ii = 0; ii < 7; ii++)
        {
            thisObject.transform.parent.transform.GetChild(ii).GetChild(0).gameObject.SetActive(false);
            thisObject.transform.parent.transform.GetChild(ii).GetChild(1).gameObject.SetActive(false);
        }

        thisObject.SetActive(true);
        thisObject.transform.GetChild(0).gameObject.SetActive(true);
        thisObject.transform.GetChild(1).gameObject.SetActive(false);
    }


    public void LoadInfoBoxes()
    {
        alertController.transform.GetChild(3).gameObject.SetActive(false);
        // With no info entries the method stops here, after alert child 3 has already been hidden
        // but before any other panel changes.
        if (infoController.infoBase.Count == 0) { return; }
        detailedUIInfoUIElements[0].SetActive(false);
        // The info controller reopens at infoTipNum.
        infoController.OpenFromMemory(infoTipNum);

        for (int ii = 0; ii < tutorialUIInfoUIElements.Count; ii++)
        {
            tutorialUIInfoUIElements[ii].SetActive(false);
        }
    }


    public void ToggleNormalInfoOnly()
    {
        infoController.gameObject.SetActive(false);
        detailedUIInfoUIElements[0].SetActive(false);
        // Of the methods here, only this one turns alert child 3 on.
        alertController.transform.GetChild(3).gameObject.SetActive(true);

        for (int ii = 0; ii < tutorialUIInfoUIElements.Count; ii++)
        {
            tutorialUIInfoUIElements[ii].SetActive(false);
        }
    }

    public void ToggleTutorials()
    {
        infoController.gameObject.SetActive(false);
        detailedUIInfoUIElements[0].SetActive(false);
        alertController.transform.GetChild(3).gameObject.SetActive(false);

        for (int ii = 0; ii < tutorialUIInfoUIElements.Count; ii++)
        {
            tutorialUIInfoUIElements[ii].SetActive(true);
        }
    }
    
    /// <summary>
    /// Builds the magic word menu; it is refused during combat or while camping.
    /// </summary>
    public void ShowMagicWordOptions()
    {
        if (sceneController.inCombat || Tracker.ST.toggleLight.camping)
            return;

        Tracker.ST.floatingToolTip.SetActive(false);
        // The tooltip item highlighter is destroyed rather than hidden.
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.floatingToolTip2.SetActive(false);
        Tracker.ST.leftTooltip.SetActive(false);

        inventoryToggle = false;
        print("turning Off 14");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        monsterStatisticsToggle = false;
        combatResolutionToggle = false;
        campingToggle = false;
        giveItemToggle = false;
        formationToggle = false;
        questsToggle = false;

        ToggleAllTabs();


        // Children 0–2 are the menu's fixed parts and templates; every button from an earlier
        // build sits at index 3 or above and is destroyed here.
        for (int ii = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; ii > 2; ii--)
        {
            Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(ii).gameObject);
        }

        locationSelectMenu.SetActive(true);
        // Child 2 is hidden for magic words; both teleport menus show it.
        locationSelectMenu.transform.GetChild(2).gameObject.SetActive(false);
        // The first row starts at the x of template child 1 and the y of the input controller's
        // child 5.
        Vector3 myTweakPos = new Vector3(locationSelectMenu.transform.GetChild(1).transform.position.x, Tracker.ST.uiController.inputController.transform.GetChild(5).transform.position.y, 0);
        Vector3 heightPos = Vector3.zero;
        GameObject tempLocButton = locationSelectMenu.transform.GetChild(1).gameObject;
        // Spacing is measured on the template: lineHeight is the vertical gap between its children
        // 1 and 2 and distance is the horizontal gap. With lineHeight 20 each row is 21 apart and
        // the first row sits 26.25 below the start.
        float lineHeight = Vector2.Distance(tempLocButton.transform.GetChild(1).transform.position, new Vector2(tempLocButton.transform.GetChild(1).transform.position.x, tempLocButton.transform.GetChild(2).transform.position.y));
        var distance = Vector2.Distance(tempLocButton.transform.GetChild(1).transform.position, new Vector2(tempLocButton.transform.GetChild(2).transform.position.x, tempLocButton.transform.GetChild(1).transform.position.y));
        float individualLineHeight = lineHeight * 1.05f;
        heightPos.y -= individualLineHeight * 1.25f;
        for (int ii = 0; ii < Tracker.ST.gameVariables.myVariables.magicWords.Count; ii++)
        {
            // Words stored as "unlearned" get no button; every other word becomes a button named
            // and labelled with the word.
            if (Tracker.ST.gameVariables.myVariables.magicWords[ii] != "unlearned")
            {
                var locButtonL = Instantiate(locationSelectMenu.transform.GetChild(1).gameObject, myTweakPos + heightPos, Quaternion.identity);
                locButtonL.transform.SetParent(locationSelectMenu.transform);
                locButtonL.name = Tracker.ST.gameVariables.myVariables.magicWords[ii];
                locButtonL.transform.localScale = new Vector3(.4f, .4f, .4f);
                locButtonL.transform.GetChild(0).GetComponent<Text>().text = Tracker.ST.gameVariables.myVariables.magicWords[ii];
                locButtonL.SetActive(true);
                // Each button is placed, then checked: if it lies right of buttonLineUp[2], x is
                // reset, y drops a row and the button is moved to the start of the new row. x then
                // advances by 1.05 of the template gap for the next button.
                if (locButtonL.GetComponent<RectTransform>().transform.position.x > buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
                {
                    heightPos.x = 0;
                    heightPos.y -= individualLineHeight;
                    locButtonL.transform.position = myTweakPos + heightPos;
                }


                heightPos.x += distance * 1.05f;
            }
        }

        Time.timeScale = 0f;

        print("GETTING LOCATION/WORD BUTTONS");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        // Joystick navigation gets the generated buttons. With a controller and at least one
        // button, the first button is highlighted and the input field is added to the end so it
        // can also be reached.
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.uiController.locationSelectMenu.transform, false, 0, 2);

        print(Tracker.ST.uiJoystickController.objectsList.Count);

        if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {

            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {

                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.uiJoystickController.objectsList.Add(inputController.inputField.gameObject);
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }

        print("Time Scale: " + Time.timeScale);

    }

    /// <summary>
    /// Builds the teleport menu from the known stones. Besides combat and camping, it requires
    /// bookTeleportOption, and it turns off clicking on the scene controller while the menu is
    /// open.
    /// </summary>
    public void ShowTeleportOptions()
    {

        if (sceneController.inCombat || Tracker.ST.toggleLight.camping || !Tracker.ST.gameVariables.myVariables.bookTeleportOption)
            return;

        achievementElements[0].SetActive(false);

        inventoryToggle = false;
        print("turning Off 15");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        monsterStatisticsToggle = false;
        combatResolutionToggle = false;
        campingToggle = false;
        giveItemToggle = false;
        formationToggle = false;
        questsToggle = false;
        recipesToggle = false;
        ToggleAllTabs();

        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;

        for (int ii = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; ii > 2; ii--)
        {
            Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(ii).gameObject);
        }


        // Key stones are listed but skipped in the loop below, so they never get a button.
        List<StoneBase> stoneList = SceneController.sceneController.GetAllStones(true);

        print("Stones Count: " + stoneList.Count);

        locationSelectMenu.SetActive(true);
        locationSelectMenu.transform.GetChild(2).gameObject.SetActive(true);
        Vector3 heightPos = Vector3.zero;
        // This menu uses template child 0, not child 1, and its first row starts at the template
        // itself with no extra offset.
        GameObject tempLocButton = locationSelectMenu.transform.GetChild(0).gameObject;
        var lineHeight = Vector2.Distance(tempLocButton.transform.GetChild(1).transform.position, new Vector2(tempLocButton.transform.GetChild(1).transform.position.x, tempLocButton.transform.GetChild(2).transform.position.y));
        var distance = Vector2.Distance(tempLocButton.transform.GetChild(1).transform.position, new Vector2(tempLocButton.transform.GetChild(2).transform.position.x, tempLocButton.transform.GetChild(1).transform.position.y));
        for (int ii = 0; ii < stoneList.Count; ii++)
        {
            if (stoneList[ii].keyStone) { continue; }
            var individualLineHeight = lineHeight * 1.1f;

            var locButtonL = Instantiate(locationSelectMenu.transform.GetChild(0).gameObject, locationSelectMenu.transform.GetChild(0).transform.position + heightPos, Quaternion.identity);
            locButtonL.transform.SetParent(locationSelectMenu.transform);
            locButtonL.transform.localScale = new Vector3(.5f, .5f, .5f);
            LoadNewArea lna = locButtonL.GetComponent<LoadNewArea>();
            // Each button carries the stone's scene and position for LoadNewArea; the int casts
            // drop fractions, so 12.7 becomes 12.
            lna.levelName = stoneList[ii].sceneName;
            lna.playerNewLocX = (int)stoneList[ii].stoneX;
            lna.playerNewLocY = (int)stoneList[ii].stoneY;
            locButtonL.transform.GetChild(0).GetComponent<Text>().text = stoneList[ii].stoneName;
            locButtonL.SetActive(true);



            if (locButtonL.GetComponent<RectTransform>().transform.position.x > buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
            {
                heightPos.x = 0;
                heightPos.y -= individualLineHeight;
                // Wrapped buttons are positioned relative to menu child 3 rather than to the
                // template.
                locButtonL.transform.position = locationSelectMenu.transform.GetChild(3).transform.position + heightPos;
            }
            heightPos.x += distance * 1.05f;
        }

        Time.timeScale = 0f;
        print("Time Scale: " + Time.timeScale);
        // The movement joystick is hidden; the interaction joystick and its disc are hidden too
        // unless that joystick is in use.
        joyStick.SetActive(false);
        if (!interactionJoystick.interactionJoystickInUse)
        {
            iaJoyStick.SetActive(false);
            interactionJoystick.buttonDisc.gameObject.SetActive(false);
        }

        if (joyStick.activeSelf)
        {
            iaJoyStick.SetActive(true);
            interactionJoystick.buttonDisc.gameObject.SetActive(true);
        }


        // Plays menu sound 37 at half the master volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[37], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        print("GETTING Teleport BUTTONS");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.uiController.locationSelectMenu.transform, false, 0, 2);

        print(Tracker.ST.uiJoystickController.objectsList.Count);

        if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {

            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {

                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.uiJoystickController.objectsList.Add(inputController.inputField.gameObject);
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }


    }


    /// <summary>
    /// Offers every scene as a destination and sets cheatTeleporting before building the buttons.
    /// Unlike the stone menu, it adds no joystick navigation and plays no sound.
    /// </summary>
    public void ShowAllTeleportOptions()
    {

        if (sceneController.inCombat || Tracker.ST.toggleLight.camping)
            return;

        Tracker.ST.gameVariables.cheatTeleporting = true;

        inventoryToggle = false;
        print("turning Off 16");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        monsterStatisticsToggle = false;
        combatResolutionToggle = false;
        campingToggle = false;
        giveItemToggle = false;
        formationToggle = false;
        questsToggle = false;
        recipesToggle = false;
        ToggleAllTabs();

        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.clickingDeactivated = true;

        for (int ii = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; ii > 2; ii--)
        {
            Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(ii).gameObject);
        }


        List<string> sceneNamesList = GF.GetAllSceneNames();

        locationSelectMenu.SetActive(true);
        locationSelectMenu.transform.GetChild(2).gameObject.SetActive(true);
        Vector3 heightPos = Vector3.zero;





        // pick from all locations
        for (int ii = 0; ii < sceneNamesList.Count; ii++)
        {
            // Spacing here is fixed rather than measured: 40 per row and 120 per column, both
            // scaled by canvasScale times dpiValue. With 1 and 1.5, rows are 60 apart and columns
            // 180.
            var individualLineHeight = 40 * (Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue);

            var locButtonL = Instantiate(locationSelectMenu.transform.GetChild(0).gameObject, locationSelectMenu.transform.GetChild(0).transform.position + heightPos, Quaternion.identity);
            locButtonL.transform.SetParent(locationSelectMenu.transform);
            locButtonL.transform.localScale = new Vector3(.3f, .3f, .3f);
            LoadNewArea lna = locButtonL.GetComponent<LoadNewArea>();
            lna.levelName = sceneNamesList[ii];
            // Every scene button sends the player to position 0,0.
            lna.playerNewLocX = 0;
            lna.playerNewLocY = 0;
            // The label drops everything before the first '_' and joins the remaining parts with
            // no separator, so "area_Dark_Forest" shows "DarkForest" and a name with no '_' shows
            // an empty label.
            string[] tempNum = sceneNamesList[ii].Split('_');
            string tempName = "";
            for (int x = 1; x < tempNum.Count(); x++)
            {
                tempName += tempNum[x];
            }
            locButtonL.transform.GetChild(0).GetComponent<Text>().text = tempName;
            locButtonL.SetActive(true);

            if (locButtonL.GetComponent<RectTransform>().transform.position.x > buttonLineUp[2].GetComponent<RectTransform>().transform.position.x)
            {
                heightPos.x = 0;
                heightPos.y -= individualLineHeight;
                locButtonL.transform.position = locationSelectMenu.transform.GetChild(3).transform.position + heightPos;
            }





            heightPos.x += 120 * (Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue);
        }

        Time.timeScale = 0f;
        print("Time Scale: " + Time.timeScale);
        joyStick.SetActive(false);
        if (!interactionJoystick.interactionJoystickInUse)
        {
            iaJoyStick.SetActive(false);
            interactionJoystick.buttonDisc.gameObject.SetActive(false);
        }

        if (joyStick.activeSelf)
        {
            iaJoyStick.SetActive(true);
            interactionJoystick.buttonDisc.gameObject.SetActive(true);
        }


    }

    public void FlipCharProxy()
    {

        combatCycler.FlipCharacter();
    }


    /// <summary>
    /// Opening sets dropdownIsOpen at once, but closing clears it only at the end of the frame, so
    /// code that runs later in the same frame still sees the dropdown as open.
    /// </summary>
    public void SetDropDown(bool amIActive)
    {
        if (amIActive)
        {
            dropdownIsOpen = amIActive;
        }
        else
        {
            StartCoroutine(SetDropdownIE());
        }
    }

    public IEnumerator SetDropdownIE()
    {
        yield return new WaitForEndOfFrame();
        dropdownIsOpen = false;
    }

    /// <summary>
    /// Every worn item whose name contains "charm" and that is one of the two given objects is sent
    /// to a blank slot in the shared inventory; if both are worn, both are sent.
    /// </summary>
    public void ReconcileCharms(GameObject tempItem1, GameObject tempItem2)
    {
        print("Reconziling Charms");
        print(tempItem1.name);
        print(tempItem2.name);
        for (int ii = 0; ii < characterStats.myWornEquipment.Count; ii++)
        {
            if (characterStats.myWornEquipment[ii] != null && characterStats.myWornEquipment[ii].name.Contains("charm"))
            {
                if (characterStats.myWornEquipment[ii] == tempItem1 || characterStats.myWornEquipment[ii] == tempItem2)
                {
                    print("Found Extra Charm");
                    SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), characterStats.myWornEquipment[ii], characterStats.myWornEquipment[ii].GetComponent<ItemHolder>().itemBase);

                }
            }
        }
    }

    public void OpenDropStash()
    {
        print("Clicking on Drop Stash");
        closedStashWithButton = false;
        // The stash is read from currentItem, which must carry a StashController.
        currentStashC = currentItem.GetComponent<StashController>();
        if (currentStashC.stashBase.trapped && currentStashC.stashBase.trapSeen)
        {
            disarmController.uiDisarmButton.gameObject.SetActive(true);
        }

        if (currentStashC.stashBase.trapped && !currentStashC.stashBase.trapSeen)
        {
            // An unseen trap is spotted on an Awareness check against its difficulty, with a
            // second value of difficulty / 5 clamped to 1–99: difficulty 30 gives 6 and difficulty
            // 3 gives 1. On success the trap is marked seen, so the check is not repeated on later
            // openings.
            if (Tracker.ST.leveler.SkillCheck(currentCharacter, currentStashC.trapController.difficulty, "Awareness", Mathf.Clamp(currentStashC.trapController.difficulty / 5, 1, 99), false, true) || currentStashC.stashBase.trapSeen)
            {

                currentStashC.stashBase.trapSeen = true;

                disarmController.uiDisarmButton.gameObject.SetActive(true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[10], .5f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        if (currentStashC.stashBase.locked)
        {
            // The pick-lock button is told which stash it works on before it is shown.
            disarmController.uiPickLockButton.GetComponent<ButtonTimer>().stashBase = currentStashC.stashBase;
            disarmController.uiPickLockButton.gameObject.SetActive(true);
        }
        if (currentStashC.stashBase.locked || currentStashC.stashBase.trapped)
        {
            // The disarm controller gets the stash, and the trap controller when there is one,
            // before its button states are set.
            disarmController.stashController = currentStashC;
            if (currentStashC.trapController != null)
            {
                disarmController.trapController = currentStashC.trapController;
            }

            disarmController.SetButtonStatesUI("UI Lock/Trap", currentStashC.stashBase.locked, false, currentStashC.stashBase.trapped, false, null);
        }
        if (!currentStashC.stashBase.locked)
        {
            // An unlocked stash opens unless it is trapped and the disarm button is showing, so an
            // unnoticed trap does not stop it from opening.
            if (!currentStashC.stashBase.trapped || !disarmController.uiDisarmButton.gameObject.activeSelf)
            {
                print("Trying to Open");
                currentStashC.OnMouseDown();
            }
        }



        print("Setting Inventory from Opening Drop Stash");
        // The highlighter target is saved before the inventory buttons are rebuilt and restored
        // afterwards, so focus stays on the object that was highlighted.
        GameObject tempMyTarget = Tracker.ST.buttonHighlighter.myTarget;
        SetUpInventoryButtons();
        if (tempMyTarget)
        {
            Tracker.ST.buttonHighlighter.myTarget = tempMyTarget;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(tempMyTarget, true);
        }
    }


}
