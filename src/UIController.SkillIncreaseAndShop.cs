/*
 * Covers choosing a party member for a camp role, item sounds, merging inventory stacks, swapping
 * item slots for blanks, spending skill points, and opening or closing the shop and brewing views.
 * Several methods hand work to each other through shared fields. SelectCharacter stores
 * selectedCharacter and the split name in cutmyName, and SetPlayerRole later reads both.
 * IncreaseSkillMenu prepares tempSkill and zeroes amountToImpliment. The held-button coroutine
 * then changes that amount, and IncreaseSelectedSkill or AddEntireSkillLevel writes it to the real
 * skill. ToggleShop sets the shopping mode, sets Time.timeScale to 0 and builds the shop panels,
 * while CloseShop clears the mode flags and restores the book and camp buttons.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#endregion

public partial class UIController : MonoBehaviour
{
    #region Character Stuff

    /// <summary>
    /// The clicked object's name is split on '/': the first part is the index into
    /// partyController.partyMembers and the second part is the camp role that SetPlayerRole reads.
    /// For example, "2/Watch" picks party member 2 with the role "Watch".
    /// </summary>
    public void SelectCharacter(GameObject myName)
    {
        print("selectedCharacter CHAR");

        // The old highlighter is removed before the dead check, so clicking a dead member still
        // clears the previous highlight.
        Destroy(itemHighlighter);
        cutmyName = myName.name.Split('/');

        EntityController thisEC = partyController.partyMembers[int.Parse(cutmyName[0])].GetComponent<EntityController>();
        if (thisEC.combatController.isDead) return;

        selectedCharacter = partyController.partyMembers[int.Parse(cutmyName[0])];

        //Place the Item Highlighter On this
        var thisItemHighlighter = Resources.Load("Prefabs/Highlighters/item_highlighter") as GameObject;
        itemHighlighter = Instantiate(thisItemHighlighter, Vector3.zero, Quaternion.identity);
        itemHighlighter.transform.position = myName.transform.position;
        itemHighlighter.SetActive(true);
        itemHighlighter.GetComponent<Image>().enabled = true;

        itemHighlighter.transform.SetParent(myName.transform);
        itemHighlighter.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        // An icon size of 1 scales the highlighter to 0.8 of the parent. A larger icon divides by
        // twice its size, so iconSize 2 gives 0.8 / 4 = 0.2 of the parent scale, and the local
        // position is divided by the icon size as well.
        if (thisEC.entityStats.iconSize == 1)
        {
            itemHighlighter.GetComponent<RectTransform>().localScale = myName.transform.localScale * .8f / thisEC.entityStats.iconSize;
        }
        else
        {
            itemHighlighter.GetComponent<RectTransform>().localScale = myName.transform.localScale * .8f / (thisEC.entityStats.iconSize * 2);
            RectTransform thisHighlighter = itemHighlighter.GetComponent<RectTransform>();
            thisHighlighter.localPosition = thisHighlighter.localPosition / thisEC.entityStats.iconSize;
        }
    }

    /// <summary>
    /// Does nothing until a character has been selected, and never while game time is advancing.
    /// </summary>
    public void SetPlayerRole()
    {
        //Take the selected button and make it the talker out there in the overworld
        if (selectedCharacter == null || Tracker.ST.timeController.timeAdvancing) return;

        //The fire you are building is dependent upon the role of the character you set
        //Turn off the other characters with that role as there can be only 1
        currentTalker = selectedCharacter;
        // Other holders of the same role are removed before the toggle runs, so only one character
        // keeps a given role. A role other than Aid, Watch or Music only sets currentTalker and
        // clears duplicates.
        RemoveDuplicateCampActors(cutmyName[1]);

        if (cutmyName[1] == "Aid")
        {
            AidToggle();
        }
        else if (cutmyName[1] == "Watch")
        {
            WatchToggle();
        }
        else if (cutmyName[1] == "Music")
        {
            MusicToggle();
        }

        // The highlighter is removed once the role is assigned, and then the camp highlight
        // buttons are refreshed to show the new state.
        Destroy(itemHighlighter);
        Tracker.ST.toggleLight.SetCampingHighlightButtons();
    }

	#endregion

    public void PlayItemSound(ItemBase thisItem)
    {
        // All three book types share treasureSounds[10].
        if(thisItem.m_ItemType.ToString() == "Book" || thisItem.m_ItemType.ToString() == "LoreBook" || thisItem.m_ItemType.ToString() == "SpellBook"){
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[10], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else
        {
            // Any other item uses the integer value of its material enum as the index, so the
            // order of treasureSounds must follow the MaterialType enum.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)thisItem.m_MaterialType], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// Merges into currentItemBase every other inventory entry that has the same prefab name,
    /// material and number of attribute modifiers. This happens only while the current stack is
    /// below stackMax at the moment each entry is checked.
    /// </summary>
    public void CollectItems()
    {
        print("Collecting Items: " + currentItemBase.prefabName);
        int itemIndex = currentItem.transform.GetSiblingIndex();

        string myItemPrefab = currentItemBase.prefabName;
        string myMat = currentItemBase.m_MaterialType.ToString();
        for (int i = 0; i < partyController.inventoryItems.Count; i++)
        {
            if (partyController.inventoryItems[i].prefabName == myItemPrefab && partyController.inventoryItems[i].m_MaterialType.ToString() == myMat &&
                partyController.inventoryItems[i] != currentItemBase &&
                partyController.inventoryItems[i].itemAttributeModifiers.Count == currentItemBase.itemAttributeModifiers.Count &&
                currentItemBase.numberInStack < currentItemBase.stackMax)
                //if it's not the actual item itself, if the actual item is a stack with space to accept the new items
                //drop the inventoryIndex[i] item into that stash position
            {
                // CheckForStacking has the final say. When it refuses, the two items stay
                // separate.
                if(CheckForStacking(currentItemBase, partyController.inventoryItems[i])){
                    // The other entry's whole count is added, and then its slot i is turned into a
                    // blank. This relies on child i of inventoryHolder matching inventoryItems[i].
                    currentItemBase.numberInStack += partyController.inventoryItems[i].numberInStack;
                    ReplaceItemWithBlank(partyController.inventoryHolder.GetChild(i).gameObject,partyController.inventoryHolder, i, true);
                }
                else {
                    print("cannot stack");
                }
            }
        }
        // Hides the collect button and rebuilds the shared inventory view so the merged counts and
        // blanks appear.
        collectItemsButton.SetActive(false); 
        PopulateSharedInventory();
    }



    /// <summary>
    /// Puts a blank item into the holder at itemIndex. It returns the blank when the original is
    /// destroyed, and otherwise returns the original, which has been moved to the end of the
    /// holder.
    /// </summary>
    public GameObject ReplaceItemWithBlank(GameObject itemToReplace, Transform itemHolder, int itemIndex, bool shouldIDestroy = true)
    {//Create a blank, Give item replaced a new index position, Set's the index position in item holder component object position under index [] to "Blank" origninal item
        print("Replacing " + itemToReplace.name + " with Blank");

        ItemBase blankItemBase = blankItem.GetComponent<ItemHolder>().itemBase;

        // Moving the original to the last sibling frees its index, so the blank inserted at
        // itemIndex takes its visual place.
        itemToReplace.transform.SetAsLastSibling();

        GameObject thisBlank = Instantiate(blankItem, Vector3.zero, Quaternion.identity);
        thisBlank.name = "blank_item";
        thisBlank.transform.SetParent(itemHolder);
        thisBlank.transform.SetSiblingIndex(itemIndex);
        

        print("New item Loc: " + thisBlank.transform.parent.transform.name);

        // For the party inventory, the data lists are updated at the same index: the item list
        // gets the blank's ItemBase and the stash list gets a fresh StashBase.
        if(itemHolder == partyController.inventoryHolder){
            print("Replacing INventory Item with Blank");
            partyController.inventoryItems[itemIndex] = thisBlank.GetComponent<ItemHolder>().itemBase;
            partyController.inventoryItemsSB[itemIndex] = new StashBase();
        }
        else if(thisBlank.transform.parent.name == "ItemContainer"){
            var thisStashC = thisBlank.transform.parent.transform.parent.GetComponent<StashController>();
            if(thisStashC != null && thisStashC.dropStash){
            print("This was a drop stassh");
                thisStashC.stashBase.myItems[itemIndex] = thisBlank.GetComponent<ItemHolder>().itemBase;
                thisStashC.itemsInContainer[itemIndex] = thisBlank;
            } 
        }

        // Copies the blank prefab's sprite onto the new instance.
        thisBlank.GetComponent<SpriteRenderer>().sprite = blankItem.GetComponent<SpriteRenderer>().sprite;

        if(shouldIDestroy){
            print("DESTROYED!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!: " + itemToReplace.name);
            // The parent is cleared before Destroy, so the object leaves the holder's children at
            // once, even though Unity removes it only at the end of the frame.
            itemToReplace.transform.parent = null;
            Destroy(itemToReplace);
            return thisBlank;
        }
        else{
            return itemToReplace;
        }
    }

    #region Level UP

    /// <summary>
    /// Leaves at once if there is no character, no skill list, or currentSkill is out of range.
    /// </summary>
    public void IncreaseSkillMenu()
    {
        if (!characterStats || !currentCharacter || skillBase == null ||
            currentSkill >= skillBase.Count) return;
        leveler.SetSkillLvl(characterStats, currentCharacter, skillBase[currentSkill]);
        // tempSkill copies four fields as a preview. Amounts picked later change this copy and
        // leave the real skill alone until it is committed.
        tempSkill = new SkillBase();
        tempSkill.skillName = skillBase[currentSkill].skillName;
        tempSkill.skill_Lvl = skillBase[currentSkill].skill_Lvl;
        tempSkill.skill_Progress = skillBase[currentSkill].skill_Progress;
        tempSkill.doIHaveThisSkill = skillBase[currentSkill].doIHaveThisSkill;
        quickSlotGroup.SetActive(false);

        // Every time the menu opens, the pending amount starts at 0.
        amountToImpliment = 0;
        skillAmountDisplayBox.text = amountToImpliment.ToString();

        UpdateSelectedSkillDisplay();
    }

    public void ChangeSkillAmountToImpliment(int amountToChangeBy)
    {
        // Any running repeat is stopped first, so only one coroutine changes the amount at a time.
        if (skillAdvance != null)
        {
            StopCoroutine(skillAdvance);
        }

        skillAdvance = ChangeSkillAmountToImplimentIE(amountToChangeBy);
        StartCoroutine(skillAdvance);
        Tracker.ST.gameVariables.tutorialObject = increaseSkillMenuGroup.transform.GetChild(0).gameObject;
    }

    /// <summary>
    /// Applies the change once, waits 0.25 s through WaitForRealSeconds, then repeats every 0.02 s.
    /// The loop has no exit, so it runs until HaltSkillIncrease or the next
    /// ChangeSkillAmountToImpliment stops it.
    /// </summary>
    public IEnumerator ChangeSkillAmountToImplimentIE(int amountToChangeBy)
    {
        bool indefiniteStreak = true;

        IncreaseSkillFromIE(amountToChangeBy);
        yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(.25f));

        while (indefiniteStreak)
        {
            IncreaseSkillFromIE(amountToChangeBy);
            yield return StartCoroutine(Tracker.ST.uiController.WaitForRealSeconds(.02f));
        }
    }

    public void IncreaseSkillFromIE(int amountToChangeBy)
    {
        if (skillBase == null) return;

        // Keeps the pending amount between 0 and the points available. For example, with 5 points,
        // an amount of 4 and a step of +3, the result is 5, not 7.
        amountToImpliment = Mathf.Clamp(amountToImpliment + amountToChangeBy, 0, characterStats.skillPoints);

        // The preview is rebuilt from the real progress each time rather than added onto, so
        // repeated steps never count twice.
        tempSkill.skill_Progress = skillBase[currentSkill].skill_Progress + amountToImpliment;
        skillAmountDisplayBox.text = amountToImpliment.ToString();
        print("Change Temp Skill Progress: " + tempSkill.skill_Progress);

        UpdateSelectedSkillDisplay();
    }

    public void HaltSkillIncrease()
    {
        StopCoroutine(skillAdvance);
    }

    /// <summary>
    /// Writes the pending amount to the real skill: it subtracts the points, adds the progress,
    /// then recalculates the level through the leveler.
    /// </summary>
    public void IncreaseSelectedSkill()
    {
        if (skillBase == null) return;
        characterStats.skillPoints -= amountToImpliment;
        skillAmountDisplayBox.text = amountToImpliment.ToString();
        print("skillBase[currentSkill]: " + skillBase[currentSkill].skill_Progress);
        skillBase[currentSkill].skill_Progress += amountToImpliment;
        
        leveler.SetSkillLvl(characterStats, currentCharacter, skillBase[currentSkill]);
        print("Increase Temp Skill Progress: " + tempSkill.skill_Progress);
        print("skillBase[currentSkill]: " + skillBase[currentSkill].skill_Progress);
        
        // Refreshes the skills display, the level tabs and the dismiss buttons after the change.
        ToggleSkills();
        skillAmountDisplayBox.text = amountToImpliment.ToString();
        TriggerLvlTabs();
        partyController.ShowDismissButtons(false);
    }

    public void UpdateSelectedSkillDisplay()
    {
        skillImage.sprite = Resources.Load<Sprite>(
            "Abilities/" + skillBase[currentSkill].skillName);

        // Works out the level as floor(0.5 * sqrt(progress + pending)) + 1. For example, progress
        // 12 plus 4 pending gives sqrt(16) = 4, then 2, so level 3. Zero progress gives level 1.
        float potentialLvl =
            (int)(Mathf.Floor(0.5f * Mathf.Sqrt(skillBase[currentSkill].skill_Progress + amountToImpliment)) + 1);
        // The leveler sets the preview copy's level, and the slider and the requirement below are
        // read from that copy.
        leveler.SetSkillLvl(characterStats, currentCharacter, tempSkill);
        skillIncreaseTextBox.text = potentialLvl.ToString();

        skillIncreaseSlider.value =
            leveler.AmountToNextSkillLVL(characterStats, tempSkill, (int)tempSkill.skill_Lvl);

        //Percent Change before first level is from new character (Level 0) can tell what they need
        //PointsToNextLevel - takes current skill XP +AmountToNextSkill, subtracts target XP and divides it by target - current XP to get relative increase
        var requiredForLevel = leveler.PointsToNextLevel(characterStats, tempSkill, (int)tempSkill.skill_Lvl)+ amountToImpliment;
        // The requirement is the leveler's points to the next level plus the amount already
        // pending.
        requiredForLevelText.text = requiredForLevel.ToString();
        //if we can't increase that skill
        addLevelButton.interactable = (characterStats.skillPoints >= requiredForLevel) ? true : false;
        if (!addLevelButton.interactable)
        {
            requiredForLevelText.text = "<color=#FF0000>" + requiredForLevel + "</color>";
        }
        else
        {
            requiredForLevelText.text = requiredForLevel.ToString();
        }
    }

    /// <summary>
    /// Spends exactly enough points to reach the next level, measured from the preview skill.
    /// </summary>
    public void AddEntireSkillLevel()
    {
        if (skillBase == null) return;
        //Set Skill Lvl
        float requiredForLevel = leveler.PointsToNextLevel(characterStats, tempSkill, (int)tempSkill.skill_Lvl) + amountToImpliment;

        // When there are too few points, the button is disabled and nothing is spent.
        if (characterStats.skillPoints < requiredForLevel)
        {
            addLevelButton.interactable = false;
            return;
        }

        characterStats.skillPoints -= (int)requiredForLevel;
        // Adds the requirement to the real progress and lets SetSkillLvl work out the new level.
        skillBase[currentSkill].skill_Progress +=
            requiredForLevel; //automatically increase learned Sill XP to the minimum required to be at next lvl
        leveler.SetSkillLvl(characterStats, currentCharacter, skillBase[currentSkill]);
        
        
        ToggleSkills();
        amountToImpliment = 0;
        skillAmountDisplayBox.text =
            (leveler.PointsToNextLevel(characterStats, tempSkill, (int)tempSkill.skill_Lvl) + amountToImpliment)
            .ToString();
        TriggerLvlTabs();
        partyController.ShowDismissButtons(false);

        // Reopening the menu copies the updated skill into tempSkill again and resets the pending
        // amount and the display.
        IncreaseSkillMenu();
    }

    #endregion


    public bool FindEnchantment(ItemBase thisItem)
    {
        // Returns true at the first enchanted modifier, and false when the item has no modifiers.
        for (int j = 0; j < thisItem.itemAttributeModifiers.Count; j++)
        {
            if (thisItem.itemAttributeModifiers[j].enchantment)
            {
                return true;
            }
        }

        return false;
    }

    //Handle Inventory Panel
    public void SetInventoryOnlyState(bool populateInv)
    {
        print("SETTING INV ONLY STATE");
        // This checks lookingAtNewAbilities before the flag is cleared below, so the last stats
        // panel is not turned on when leaving the new-abilities view.
        if (!lookingAtNewAbilities)
        {
            statsLineUp[statsLineUp.Count - 1].SetActive(true);
        }

        displaySkills = false;
        displayAbilities = false;
        displayInventory = true;
        displaySpells = false;
        lookingAtTraits = false;
        buyingTraits = false;
        lookingAtNewAbilities = false;
        // Plays menu sound 31 at a quarter of the master volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[31],
            .25f * Tracker.ST.settingsController.masterSoundVolume);
        // Both inventory lists are rebuilt only when the caller asks. The inventory buttons are
        // always set up.
        if (populateInv)
        {
            PopulatePersonalInventory();
            PopulateSharedInventory();
        }
        print("Setting Inventory Buttons from top tab");
        SetUpInventoryButtons();
    }

    public void ToggleShop(EntityController shopkeeperController)
    {
        // Resets the fetch modifier and moves the shop list back to its first item.
        fetchNumMod = 0;
        currentShopKeeperEC = shopkeeperController;
        shopItemStartNum = 0;
        // Player movement is stopped only when the dialogue book is not showing.
        if (!bookController.gameObject.activeSelf) Tracker.ST.playerController.StopPlayerMovement(false, false);
        campingButtonLineUp[0].transform.parent.gameObject.SetActive(false);
        shopping = true;
        // Stops scaled time while the shop is open.
        Time.timeScale = 0;
        // The shop view starts on the first party member.
        currentCharacter = partyController.partyMembers[0];
        characterStats = partyController.allCharacterStats[0];
        // Moves the shared item list under the give-items holder and puts it at local y 0.
        sharedItems.transform.parent = giveItemsHolder;
        sharedItems.localPosition = new Vector3(sharedItems.localPosition.x, 0, 0);
        giveItemUIElements[0].SetActive(true);
        Tracker.ST.uiController.shopMarkedForSaleButton.SetActive(false);

        RaycastHit2D line;
        if (currentShopKeeperEC != null)
        {//if we are talking to an shopper with shopper C attached
            // Casts a line from the shopkeeper to the player against the shopkeeper's attackMask.
            // Any collider hit means something lies between them.
            line = Physics2D.Linecast(currentShopKeeperEC.gameObject.transform.position, Tracker.ST.player.transform.position, currentShopKeeperEC.attackMask);
        }
        else
        {//we are just selling to thin air -from bookController sell all button
            // With no shopkeeper, the cast has zero length and a layer mask of 0, so it hits
            // nothing.
            line = Physics2D.Linecast(Tracker.ST.player.transform.position, Tracker.ST.player.transform.position, 0);
        }


        if (currentTalker != null)
        {
            // Shop prices and stats come from the current talker when there is one.
            shopKeeperStats = currentTalker.GetComponent<EntityStats>();
        }

        // Destroys the dynamic service buttons and keeps the first two children of the holder.
        foreach (Transform child in serviceButtonHolder) if (child != null && child.GetSiblingIndex() > 1) GameObject.Destroy(child.gameObject);

        //If this is an Shopkeeper, turn on Return to Talk button
        if (currentShopKeeperEC != null && !currentShopKeeperEC.entityState.sleeping && !line.collider)
        {
            // "Return to talk" appears only for a shopkeeper who is awake and has a clear line to
            // the player.
            returnToTalkButton.transform.parent.gameObject.SetActive(true);
        }


        shopItemsHolder.gameObject.SetActive(true);
        PopulateSharedInventory();
        equipButton.gameObject.SetActive(false);
        unequipButton.gameObject.SetActive(false);
        spellSlotAddButton.SetActive(false);
        for (var i = 0; i < shopBackgrounds.Count; i++) shopBackgrounds[i].SetActive(true);
        PopulateShopInventory();
        ToggleJoystick(false);

        // In simpler UI mode, the three listed components are turned on while the shop is open,
        // and CloseShop turns them off again.
        if (Tracker.ST.settingsController.simplerUI)
        {
            Tracker.ST.buttonLocManager.simplerUIDisbale[0].enabled = true;
            Tracker.ST.buttonLocManager.simplerUIDisbale[1].enabled = true;
            Tracker.ST.buttonLocManager.simplerUIDisbale[2].enabled = true;
        }
        // When brewing, the brew stand opens in place of the buy/sell or services views.
        if (brewing)
        {
                BrewToggle();
                bookController.gameObject.SetActive(false);
                closeShopButton.gameObject.SetActive(true);
                buySellButton.gameObject.SetActive(false);
                servicesButton.gameObject.SetActive(false);
                //THIS IS THE BREW STAND TOGGLE IF BREWING IS TRUE//
        }
        else
        {
            bookController.gameObject.SetActive(false);
            closeShopButton.gameObject.SetActive(true);
            buySellButton.gameObject.SetActive(false);
            servicesButton.gameObject.SetActive(false);
            // A shopkeeper who offers services opens straight into the services view and shows the
            // services button.
            if(currentShopKeeperEC != null && currentShopKeeperEC.shopController.offersServices){
                ServicesToggleProxy();
            }
            if (currentShopKeeperEC != null && currentShopKeeperEC.shopController.offersServices)
                servicesButton.gameObject.SetActive(true);
            else if (currentShopKeeperEC == null || currentShopKeeperEC.shopController.offersGoods || currentShopKeeperEC.shopController.shopBase.offersGoodsNow)
            {
                buySellButton.gameObject.SetActive(true);
                BuySellToggle();
            }
            else
            {
                for (var i = 0; i < shopItemSlots.Count; i++) shopItemSlots[i].transform.parent.gameObject.SetActive(false);
                for (var i = 0; i < serviceButtons.Count; i++) serviceButtons[i].transform.gameObject.SetActive(false);
            }
        }

        // Clears any item selection carried over from before the shop opened.
        aMenuIsOpen = true;
        currentItem = null;
        currentItemBase = null;

        shopTab.gameObject.SetActive(false);
        sortSellableObject.SetActive(true);
        Tracker.ST.uiController.interactionJoystick.CleanseInteraction();

        //Subviews set up
        if (!lookingAtNewAbilities)
        {
            statsLineUp[statsLineUp.Count - 1].SetActive(true);
        }
        // Hides the second child of the last stats panel while shopping.
        statsLineUp[statsLineUp.Count - 1].transform.GetChild(1).gameObject.SetActive(false);
        print("Setting Inventory Buttons from Shop Open");
        SetUpInventoryButtons();
        shopSellLock.gameObject.SetActive(false);
    }

    public void CloseShop()
    {
        // Clears every shop mode flag except brewing, which the checks below still need.
        Destroy(characterHighlighter);
        training = false;
        shopping = false;
        servicing = false;
        // If the recipe list is open while brewing, a single recipe view is closed first and then
        // the list is toggled off.
        if(brewing && recipeUIElements[0].activeSelf){
            if(individualRecipeDisplay.activeSelf){
                RecipesBackButton();
            }
            ToggleRecipesWithinBrew();
        }
        bookController.gameObject.SetActive(true);
        // Dialogue buttons are set up again only when not brewing.
        if(!brewing){
            bookController.DialogueButtonSetup(true);
        }
        giveItemUIElements[0].SetActive(false);
        shopItemsHolder.gameObject.SetActive(false);
        for (var i = 0; i < shopBackgrounds.Count; i++) shopBackgrounds[i].SetActive(false);
        Tracker.ST.OSK.gameObject.SetActive(false);
        closeShopButton.gameObject.SetActive(false);
        returnToTalkButton.transform.parent.gameObject.SetActive(false);
        shopItemInfoHolder.gameObject.SetActive(false);
        campingButtonLineUp[0].transform.parent.gameObject.SetActive(true);
        buySellButton.gameObject.SetActive(false);
        servicesButton.gameObject.SetActive(false);
        sellAllButton.gameObject.SetActive(false);

        // The shop tab is shown again if its y position differs from where it started.
        if (Tracker.ST.uiController.shopTab.position[1] != Tracker.ST.uiController.shopTabStart[1])
        {
            Tracker.ST.uiController.shopTabSubImage.enabled = true;
            shopTab.gameObject.SetActive(true);
        }

        statsLineUp[statsLineUp.Count - 1].SetActive(false);
        sortSellableObject.SetActive(false);

        if (Tracker.ST.settingsController.simplerUI)
        {
            Tracker.ST.buttonLocManager.simplerUIDisbale[0].enabled = false;
            Tracker.ST.buttonLocManager.simplerUIDisbale[1].enabled = false;
            Tracker.ST.buttonLocManager.simplerUIDisbale[2].enabled = false;
        }

        // Closes a stash that is still open.
        if (currentStashC && currentStashC.stashBase.open) CloseStash();
    }

    public void BuySellToggle()
    {
        // The current talker becomes the speaker shown in the book.
        currentTalker = Tracker.ST.uiController.bookController.thisSpeaker;
        buySellButton.transform.GetChild(0).gameObject.SetActive(true);
        servicesButton.transform.GetChild(0).gameObject.SetActive(false);
        Tracker.ST.sellMenu.SetActive(false);
        training = false;
        shopping = true;
        servicing = false;
        brewing = false;
        // Shows the shop item slots and hides the service buttons, making buy/sell the only active
        // view.
        for (var i = 0; i < shopItemSlots.Count; i++) shopItemSlots[i].transform.parent.gameObject.SetActive(true);
        for (var i = 0; i < serviceButtons.Count; i++) serviceButtons[i].transform.gameObject.SetActive(false);
        Tracker.ST.uiController.shopAdvanceButtons.SetActive(true);
        brewSetup.SetActive(false);
        // Destroys the dynamic service buttons, leaving the first two children.
        foreach (Transform child in serviceButtonHolder) if (child != null && child.GetSiblingIndex() > 1) GameObject.Destroy(child.gameObject);
        trainSetup.SetActive(false);
        for (var i = 0; i < serviceButtons.Count; i++) serviceButtons[i].transform.gameObject.SetActive(false);

        sellAllButton.gameObject.SetActive(true);
        buySellButton.gameObject.SetActive(false);
        // Moves the button highlighter onto the sell-all button and resizes it to fit.
        Tracker.ST.buttonHighlighter.myTarget = sellAllButton.gameObject;
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    public void BrewToggle()
    {
        // Sets brewing as the only active mode.
        training = false;
        shopping = false;
        servicing = false;
        brewing = true;
        foreach (Transform child in serviceButtonHolder) if (child != null && child.GetSiblingIndex() > 1) GameObject.Destroy(child.gameObject);
        trainSetup.SetActive(false);
        for (var i = 0; i < serviceButtons.Count; i++) serviceButtons[i].transform.gameObject.SetActive(false);
        for (var i = 0; i < shopItemSlots.Count; i++) shopItemSlots[i].transform.parent.gameObject.SetActive(false);
        // Hides the upper-left buttons and the shop advance buttons while the brew setup is open.
        for (var i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++) Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        Tracker.ST.uiController.shopAdvanceButtons.SetActive(false);
        brewSetup.SetActive(true);
        // Hides every buy and sell button so no trade can start from the brew stand.
        shopBuyButton.gameObject.SetActive(false);
        shopSellButton.gameObject.SetActive(false);
        shopSellStackButton.gameObject.SetActive(false);
        shopSellDiscountButton.gameObject.SetActive(false);
        // Refreshes the brewing menu after the shop panels are hidden.
        SceneController.sceneController.brewController.RefreshBrewingMenu();
    }

}
