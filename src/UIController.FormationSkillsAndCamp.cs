/*
 * Drives part of the in-game menus: stepping a selection through the new-ability or trait list
 * with animated scrolling, opening the formation and skills panels, handing an item to another
 * character, and assigning party members to the camp roles of first aid, keeping watch and playing
 * music. Two coroutines move the skill list: MoveSkillsHolderIE2 nudges the scroll bar one tab per
 * call, while MoveSkillsHolderIE keeps stepping for as long as scrollSkillsHolder stays true. Each
 * camp role keeps the same three pieces of state in step: a field holding the assigned character,
 * an icon at child index 1 of that role's holder, and a saved index in gameVariables. When a role
 * is cleared, the field becomes null, the icon is destroyed and the index is set to 9999.
 * Assigning a role also sets that entity's own tending, watching and playingMusic flags so only
 * the chosen one is true.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Moves the skill list's scroll bar by one tab and steps the matching selection index once. A
    /// positive amountY lowers the bar value and raises the index. Example: 8 active rows minus 3
    /// gives 5 tabs, so the step is 0.2, and a bar at 0.9 with amountY 1 animates to 0.7.
    /// </summary>
    public IEnumerator MoveSkillsHolderIE2(float amountY)
    {
        // Marks a move as in progress. The flag is cleared when the lerp snaps to the target and
        // again after the loop.
        skillsMoving = true; 
        // Stops any coroutine held in abilityMenuMoveStoper before this move starts.
        if (abilityMenuMoveStoper != null)
        {
            StopCoroutine(abilityMenuMoveStoper);
        }
        // Snaps the holder's target x position to a whole number.
        menuPosition[0] = Mathf.RoundToInt(menuPosition[0]);

        GameObject template = skillChoiceTemplate.gameObject;
        float populateHeight = Vector2.Distance(template.transform.GetChild(3).transform.position, new Vector2(template.transform.GetChild(3).transform.position.x, template.transform.GetChild(4).transform.position.y));

        // The ScrollRect sits two levels above the tab holder; its first child's third child holds
        // the rows counted below.
        var ho = newSkillsTabHolder.transform.parent.parent;
        ScrollRect thisBar = ho.GetComponent<ScrollRect>();
        RectTransform bt = ho.GetComponent<RectTransform>();

        float barHeight = thisBar.verticalScrollbar.value;

        float totalTabs = 0;
        // Counts only active rows, so hidden entries do not shrink the scroll step.
        for(int i = 0; i < thisBar.transform.GetChild(0).GetChild(2).childCount; i++)
        {
            if(thisBar.transform.GetChild(0).GetChild(2).GetChild(i).gameObject.activeSelf == true)
            {
                totalTabs += 1; 
            }
        }

        // With exactly three active rows the step below becomes 1/0, which is infinite, so the
        // clamp sends the bar straight to 0 or 1.
        totalTabs -= 3; //the 3 empty tabs at the top; 


        float newScrollPosition = thisBar.verticalScrollbar.value + ((Mathf.Sign(-amountY)) * (1f / totalTabs));
        newScrollPosition = Mathf.Clamp(newScrollPosition, 0, 1f);


        // Records the target value before the animation starts, so it holds the final position
        // even while the bar is still moving.
        lastSetSkillScroll = newScrollPosition;

        // Gamepad stick or D-pad input past half deflection also moves the joystick menu
        // highlight, so the highlight tracks the scroll.
        if(Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) >= 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) > 0.5f) 
        {
        Tracker.ST.uiJoystickController.MoveInMenus();
        }

        // The index may range from -1 to Count, one slot past each end. Example with Count 4:
        // stepping forward from -1 goes to 0 and then is clamped to 1, and stepping back from 4
        // goes to 3 and then 2. Any other position moves by one within -1 to 4.
        if (lookingAtNewAbilities)
            {
                if (amountY > 0)
                {
                    if(abilityIndex == -1)
                    {
                        abilityIndex += 1;  
                    }
                    abilityIndex = Mathf.Clamp(abilityIndex + 1, -1, Tracker.ST.gameVariables.upgradeAbilities.Count);
                }
                else
                {
                    if(abilityIndex == Tracker.ST.gameVariables.upgradeAbilities.Count)
                    {
                        abilityIndex -= 1;  
                    }
                    abilityIndex = Mathf.Clamp(abilityIndex - 1, -1, Tracker.ST.gameVariables.upgradeAbilities.Count);
                }
            }

        else if (lookingAtTraits)
            {
                if (amountY > 0)
                {
                    if(traitIndex == -1)
                    {
                        traitIndex += 1;  
                    }
                    traitIndex = Mathf.Clamp(traitIndex + 1, -1, traitList.Count);
                }
                else
                {
                    if(traitIndex == traitList.Count)
                    {
                        traitIndex -= 1;  
                    }
                    traitIndex = Mathf.Clamp(traitIndex - 1, -1, traitList.Count);
                }
            }

        // Each pass closes 10 × unscaledDeltaTime of the remaining gap, so the motion eases out
        // and is unaffected by timeScale. Once the gap is 0.005 or less, the bar snaps exactly to
        // the target, so the inequality test can end.
        while (thisBar.verticalScrollbar.value != newScrollPosition)
        {
            thisBar.verticalScrollbar.value = Mathf.Lerp(thisBar.verticalScrollbar.value, newScrollPosition, (10f * Time.unscaledDeltaTime));
            if (Mathf.Abs(newScrollPosition - thisBar.verticalScrollbar.value) <= 0.005f)
            {
                thisBar.verticalScrollbar.value = newScrollPosition;
                skillsMoving = false; 
                break;
            }
            // The wait is 0.01 × Time.deltaTime real seconds, which is zero whenever timeScale is
            // zero.
            yield return new WaitForSecondsRealtime(0.01f * Time.deltaTime);
        }
        
        skillsMoving = false; 
    }


    /// <summary>
    /// Continuous form of the skill list move. While scrollSkillsHolder is true, it keeps stepping
    /// the selection index and lerps newSkillsTabHolder toward menuPosition. bumpTimer sets how
    /// often a step happens, and accelerator shortens that interval and speeds up the lerp the
    /// longer the input is held.
    /// </summary>
    public IEnumerator MoveSkillsHolderIE(float amountY)
    {
        print("MOVE SKILLS HOLDER IE"); 

        if (abilityMenuMoveStoper != null) {StopCoroutine(abilityMenuMoveStoper);}
            menuPosition[0] = Mathf.RoundToInt(menuPosition[0]);

            // Starting below zero makes the first pass through the loop step right away.
            float bumpTimer = -1f;
            float accelerator = 0f; 
      
        GameObject template = skillChoiceTemplate.gameObject;
        // Row pitch is the vertical gap between the template's children at index 3 and 4. The x of
        // child 3 is reused for both points, so only the y difference counts.
        float populateHeight = Vector2.Distance(template.transform.GetChild(3).transform.position, new Vector2(template.transform.GetChild(3).transform.position.x, template.transform.GetChild(4).transform.position.y));

        var ho = newSkillsTabHolder.transform.parent.parent;
        ScrollRect thisBar = ho.GetComponent<ScrollRect>();
        RectTransform bt = ho.GetComponent<RectTransform>();




        // The loop runs until another caller sets scrollSkillsHolder to false. Nothing inside the
        // loop clears it.
        while (scrollSkillsHolder == true)
        {

            // Pulls an overshooting bar back into 0–1 and yields a frame before carrying on with
            // the same pass.
            if (thisBar.verticalScrollbar.value > 1)
            {
                print("hit up limit"); 
                thisBar.verticalScrollbar.value = 1; 
                yield return null;
            }
            if (thisBar.verticalScrollbar.value < 0)
            {
                print("hit down limit"); 
                thisBar.verticalScrollbar.value = 0; 
                yield return null;
            }

            print("zing"); 
            // When the highlighted item is a trait or new-ability entry that has drifted above the
            // top barrier or below the bottom one, the code sets yAxis to -1 or 1 and calls
            // MoveInMenus to move the selection.
            if(Tracker.ST.buttonHighlighter.gameObject.activeSelf && Tracker.ST.buttonHighlighter.myTarget != null)
            {
                if(Tracker.ST.buttonHighlighter.myTarget.name.StartsWith("Trait_") || Tracker.ST.buttonHighlighter.myTarget.name.StartsWith("NewAbility_"))
                {
                    if(Tracker.ST.uiJoystickController.topScrollBarrier != null && Tracker.ST.buttonHighlighter.gameObject.transform.position.y > Tracker.ST.uiJoystickController.topScrollBarrier.position.y)
                    {
                        Tracker.ST.uiJoystickController.yAxis = -1; 
                        Tracker.ST.uiJoystickController.MoveInMenus(); 
                    }
                    else if(Tracker.ST.uiJoystickController.botScrollBarrier != null && Tracker.ST.buttonHighlighter.gameObject.transform.position.y < Tracker.ST.uiJoystickController.botScrollBarrier.position.y)
                    {
                        Tracker.ST.uiJoystickController.yAxis = 1; 
                        Tracker.ST.uiJoystickController.MoveInMenus(); 
                    }
                }
            }

            // A step happens only when the timer has run out, so a held input repeats at intervals
            // rather than every frame.
            if (bumpTimer < 0)
            {

            if(Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) >= 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) > 0.5f) 
            {
            Tracker.ST.uiJoystickController.MoveInMenus(); 
            }

            // The repeat interval is 0.5 − accelerator, with a floor of 0.1 s. accelerator grows
            // by 0.45 per real second, so after about 0.89 s of holding the interval reaches 0.4
            // less than its start and stays at 0.1 s.
            bumpTimer = Mathf.Clamp(0.5f - accelerator, 0.1f, 10);

                // Same -1 to Count stepping rule as MoveSkillsHolderIE2, including the skip past 0
                // when leaving -1 and past Count−1 when leaving Count.
                if (lookingAtNewAbilities)
                {
                    if (amountY > 0)
                    {
                        if(abilityIndex == -1)
                        {
                            abilityIndex += 1;  
                        }
                        abilityIndex = Mathf.Clamp(abilityIndex + 1, -1, Tracker.ST.gameVariables.upgradeAbilities.Count);
                    }
                    else
                    {
                        if(abilityIndex == Tracker.ST.gameVariables.upgradeAbilities.Count)
                        {
                            abilityIndex -= 1;  
                        }
                        abilityIndex = Mathf.Clamp(abilityIndex - 1, -1, Tracker.ST.gameVariables.upgradeAbilities.Count);
                    }
                }

                else if (lookingAtTraits)
                {
                    if (amountY > 0)
                    {
                        if(traitIndex == -1)
                        {
                            traitIndex += 1;  
                        }
                        traitIndex = Mathf.Clamp(traitIndex + 1, -1, traitList.Count);
                    }
                    else
                    {
                        if(traitIndex == traitList.Count)
                        {
                            traitIndex -= 1;  
                        }
                        traitIndex = Mathf.Clamp(traitIndex - 1, -1, traitList.Count);
                    }
                }

                // The target y moves only while the index is on a real entry (0 to Count−1), by
                // 1.25 row pitches in amountY's sign. Example: a pitch of 40 moves the target 50
                // units per step, and sitting at -1 or Count leaves it still.
                if(lookingAtNewAbilities && abilityIndex > -1 && abilityIndex < Tracker.ST.gameVariables.upgradeAbilities.Count) 
                {menuPosition[1] += (Mathf.Sign(amountY) * (populateHeight * 1.25f));}
        
                if(lookingAtTraits && traitIndex > -1 && traitIndex < traitList.Count) 
                {menuPosition[1] += (Mathf.Sign(amountY) * (populateHeight * 1.25f));}

                print("Current Pos: " + menuPosition[1]); 

                print("Tab Pos: " + newSkillsTabHolder.transform.position.y); 

                print("ZOOOM!"); 
            }

            
            // The lerp factor also grows with accelerator/2. Once the factor passes 1, Lerp clamps
            // it and the holder jumps straight to the target.
            newSkillsTabHolder.transform.position = Vector3.Lerp(newSkillsTabHolder.transform.position, menuPosition, (10f * Time.unscaledDeltaTime) + (accelerator/2) );
            accelerator += 0.45f * Time.unscaledDeltaTime; 
            bumpTimer -= 1 * Time.unscaledDeltaTime; 
            
            // Keeps the highlighter on its target while the list slides underneath it.
            if(Tracker.ST.buttonHighlighter.myTarget)
            {
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.buttonHighlighter.myTarget.transform.position;
            }
            
            yield return new WaitForSecondsRealtime(0.01f * Time.deltaTime);
        }

            // Once the loop has ended, a bar outside 0–1 is clamped one last time.
            if (thisBar.verticalScrollbar.value > 1)
            {
                scrollSkillsHolder = false;
                thisBar.verticalScrollbar.value = 1; 
            }
            else if (thisBar.verticalScrollbar.value < 0)
            {
                scrollSkillsHolder = false;
                thisBar.verticalScrollbar.value = 0; 
            }
    }





    /// <summary>
    /// Flips the formation panel and turns off each other panel flag named here before
    /// ToggleAllTabs runs. It clears damage icons, pop-ups and newMonster, and fills the formation
    /// slots. It then points joystick navigation at the formation buttons, with the button at index
    /// 1 selected, so formationButtons needs at least two entries.
    /// </summary>
    public void ToggleFormation()
    {
        foreach (Transform icon in damageIconHolder)
        {
            Destroy(icon.gameObject);
        }

        Destroy(newMonster);
        print("Toggling Formation Setup");
        formationToggle = !formationToggle;
        recipesToggle = false;
        inventoryToggle = false;
        print("turning Off 12");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;
        skillSelectionMenu.SetActive(false);
        ToggleAllTabs();
        ToggleJoystick(false);
        FillFormationSlots();

        foreach (Transform popUp in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(popUp.gameObject);
        }

        Tracker.ST.gameVariables.tutorialObject = formationButton.transform.GetChild(0).gameObject; 

        print("Setting Formation Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Settings");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.formationButtons;
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.formationButtons[1];
        // The highlighter is shown only for controller or WASD users, but it is still resized to
        // the target either way.
        if(Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) 
        {
        if(Tracker.ST.buttonHighlighter.myTarget) {Tracker.ST.buttonHighlighter.gameObject.SetActive(true);}
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);


    }

    /// <summary>
    /// Resets the shared info panel to the skills view. It hides the add/remove button, the level
    /// boxes and the last stats line-up entry, and clears the text boxes. It sets displaySkills as
    /// the only display flag, destroys both highlighters, closes an open stash and disables the
    /// line-up buttons.
    /// </summary>
    public void ToggleSkills()
    {
        foreach(Transform icon in damageIconHolder)
        {
            Destroy(icon.gameObject);   
        }


        print("Toggling SKILLS");
       
        addOrRemoveASButton.gameObject.SetActive(false);
        (toNextLevelBox.transform.parent).gameObject.SetActive(false);
        (maxLevelBox.transform.parent).gameObject.SetActive(false);

        
        statsLineUp[statsLineUp.Count-1].SetActive(false);
        amountToImpliment = 0;
        increaseSkillMenuGroup.SetActive(true);

        // Selection and stat fetching happen only when a skill image exists.
        if(skillImage)
        {
        EventSystem.current.SetSelectedGameObject(skillImage.gameObject);
        FetchAbilityStats();
        }

        skillInfoButton.SetActive(false); 

        lookingAtTraits = false;
        buyingTraits = false;
        lookingAtNewAbilities = false;

        readButton.SetActive(false); 
        noteController.CloseScroll();
        print("turning Off 13");
        displayInventory = false;
       
        displaySpells = false;
        displayAbilities = false;
        displaySkills = true;

        Destroy(itemHighlighter);
        Destroy(availabilityHighlighter); 
        
        ToggleCombatSkills();
        skillNameBoxText.text = "";
        abilityLevelBoxText.text = "";
        skillInformationBoxText.text = "";
        skillTypeBoxText.text = "Skills";
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        quickSlotGroup.SetActive(false);
        tierInfo.transform.parent.gameObject.SetActive(false);

        if(currentStashC && currentStashC.stashBase.open == true)
        {
        CloseStash(); 
        }

        // The open sound's volume is scaled by the master sound volume from settings.
        if(displaySkills) 
        {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[31], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
        }

        DisableLineupButtons(); 

        // During the skill-points tutorial, the tutorial pointer moves to the first child of the
        // second stats line-up entry.
        if(Tracker.ST.tutorialManager.activeTutorial && Tracker.ST.tutorialManager.activeTutorial.name == "SkillPointsTutorial")
        {
            Tracker.ST.gameVariables.tutorialObject = statsLineUp[1].transform.GetChild(0).gameObject; 
        }
    }

    /// <summary>
    /// Each call raises timeScale by one more, with no upper limit here.
    /// </summary>
    public void IncreaseTimeSpeed()
    {
        print("Restarting Time 13");
        Time.timeScale += 1;
    }

    /// <summary>
    /// Stores the clicked menu object and places the item highlighter on it. DeselectMenuItem
    /// undoes both.
    /// </summary>
    public void InteractionMenu(GameObject currentObject)
    {
        currentlySelectedItem = currentObject;
        PlaceItemHighlighter(currentlySelectedItem);
    }

    public void DeselectMenuItem()
    {
        Destroy(itemHighlighter);
        Destroy(availabilityHighlighter);
        currentlySelectedItem = null;
        print("Destroyed");
    }

    /// <summary>
    /// Opens the current talker's dialogue in the book, showing their first sprite. While camping,
    /// only party members can be talked to.
    /// </summary>
    public void TalkToggle()
    {
        if (currentTalker == null) { return; }
        print("Attempting to talk to: " + currentTalker.name);
        if(Tracker.ST.toggleLight.camping == true)
        {
            if(partyController.partyMembers.Contains(currentTalker) == false)
            {
                return;
            }
        }


        // A grey first button on the interaction menu means talking is off. In that case the code
        // only resumes time at scale 1 and exits.
        if (interactionMenu.transform.GetChild(0).gameObject.GetComponent<Image>().color == Color.grey)
        {
            print("Restarting Time 6");
            Time.timeScale = 1f;
            return;
        }

        if (currentTalker.GetComponent<EntityController>().myDialogue != null)
        {
            dialogueBook.GetComponent<BookController>().OpenBook(currentTalker, currentTalker.GetComponent<EntityController>().myDialogue, currentTalker.GetComponent<EntityController>().mySprites[0], false);
        }
    }

    /// <summary>
    /// When the dialogue book is open, its speaker replaces currentTalker before the shop opens for
    /// that entity.
    /// </summary>
    public void GiveToggle()
    {
        if(bookController.gameObject.activeSelf) {currentTalker = bookController.thisSpeaker;}          

        ToggleShop(currentTalker.gameObject.GetComponent<EntityController>());

    }

    /// <summary>
    /// Moves numberToGive of currentItemBase to currentTalker's carried items. A stack is split by
    /// making a new copy from a Resources prefab, while a single item is moved itself. Both paths
    /// run any itemToReplace replacement and then recalculate equipment bonuses for each party
    /// member.
    /// </summary>
    public void GiveItem(Transform itemLocation, int numberToGive)
    {
        bookController.giveItemButton.gameObject.SetActive(false);

        print("currentItemBase Name: " + currentItemBase.prefabName); 

        if(currentItemBase.numberInStack > 1)
        {
            print("This item is in a stack. Splitting");

            // numberToGive is not checked against the stack here. Example: a stack of 5 minus 2
            // leaves 3 and the copy holds 2, while giving all 5 leaves 0 and the slot is replaced
            // below.
            currentItemBase.numberInStack -= numberToGive;
            // The prefab path is Prefabs/Items/<item type>/<prefabName>, so prefabName must match
            // the asset's name under its type folder.
            var asset = Resources.Load("Prefabs/Items/" + currentItemBase.m_ItemType.ToString() + "/" + currentItemBase.prefabName);
            GameObject prefabItem = Instantiate(asset) as GameObject;
            prefabItem.name = currentItemBase.prefabName; //otherwise will be called Item(Clone) and will end up Item(Clone)(Clone)(Clone)(Clone)...
            // The copy stays inactive, parented under the receiver's carried holder, and is added
            // to their carried item list.
            prefabItem.SetActive(false);
            ItemBase itemVariables = prefabItem.GetComponent<ItemHolder>().itemBase;
            itemVariables.numberInStack = numberToGive; 
            EntityStats otherStats = currentTalker.gameObject.GetComponent<EntityStats>();
            print("Giving this item: " + prefabItem.name + " to " + otherStats.name);
            prefabItem.transform.SetParent(otherStats.myCarriedHolder);
            otherStats.heroBase.myCarriedItems.Add(itemVariables);

            if(currentItemBase.itemToReplace != null && currentItemBase.itemToReplace != "") 
            {
            Tracker.ST.itemUseController.GenerateReplacement(currentItemBase.itemToReplace); 
            }

            if(currentItemBase.numberInStack <= 0) 
            {
            ReplaceItemWithBlank(currentItem, itemLocation, currentItem.transform.GetSiblingIndex(), true);
            }

            // Indexes allCharacterStats by the party member count, so that list must be at least
            // as long as partyMembers.
            for(int i = 0; i < partyController.partyMembers.Count; i ++)
            {
                partyController.allCharacterStats[i].CalculateEquipmentBonuses();
            }
        }
        else
        {
            print("This item is NOT in a stack");

            if(currentItemBase.itemToReplace != null && currentItemBase.itemToReplace != "") 
            {
            Tracker.ST.itemUseController.GenerateReplacement(currentItemBase.itemToReplace); 
            }

            // In the single-item path, the object returned from ReplaceItemWithBlank is what gets
            // moved into the receiver's carried holder.
            GameObject go =  ReplaceItemWithBlank(currentItem, itemLocation, currentItem.transform.GetSiblingIndex(), false);
            EntityStats otherStats = currentTalker.gameObject.GetComponent<EntityStats>();
            go.transform.SetParent(otherStats.myCarriedHolder);
            otherStats.heroBase.myCarriedItems.Add(go.GetComponent<ItemHolder>().itemBase);

            for(int i = 0; i < partyController.partyMembers.Count; i ++)
            {
                partyController.allCharacterStats[i].CalculateEquipmentBonuses();
            }
        }

    }


    /// <summary>
    /// Clears camp roles tied to the current talker. First, any role whose assigned icon shows the
    /// talker's first sprite is emptied. Then, if aidWatchMusic is "Aid", "Watch" or "Music" and
    /// that role has someone in it, the role is released and the method returns. The "Music" case
    /// also stops that character's music.
    /// </summary>
    public void RemoveDuplicateCampActors(string aidWatchMusic)
    {
        print("Removing duplicate actors");

        if (currentTalker == null) { return; }

        print("Found a current talker");

        EntityController cE = currentTalker.gameObject.GetComponent<EntityController>();

        // A holder with more than one child has an assigned icon at index 1. Its portrait image at
        // child 0 is compared with the talker's first sprite to find the same hero.
        if(fAHeroHolder.transform.childCount > 1 && cE.mySprites[0] == fAHeroHolder.GetChild(1).transform.GetChild(0).gameObject.GetComponent<Image>().sprite)
        {
            print("There was a duplicate of me in First Aid");
            Destroy(fAHeroHolder.GetChild(1).gameObject);
            firstAider = null;
            Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
        }

        if(kWHeroHolder.transform.childCount > 1 && cE.mySprites[0] == kWHeroHolder.GetChild(1).transform.GetChild(0).gameObject.GetComponent<Image>().sprite)
        {
            print("There was a duplicate of me in Keep Watch");
            Destroy(kWHeroHolder.GetChild(1).gameObject);
            keepWatcher = null;
            Tracker.ST.gameVariables.myVariables.watchIndex = 9999;        }

        if(pMHeroHolder.transform.childCount > 1 && cE.mySprites[0] == pMHeroHolder.GetChild(1).transform.GetChild(0).gameObject.GetComponent<Image>().sprite)
        {
            print("There was a duplicate of me in Play Music");
            Destroy(pMHeroHolder.GetChild(1).gameObject);
            musicPlayer = null;
            Tracker.ST.gameVariables.myVariables.musicIndex = 9999;        }

        // This runs after the sprite checks, so if the talker was just cleared from first aid,
        // firstAider is already null and this branch is skipped.
        if(aidWatchMusic == "Aid" && firstAider != null)
        {
        firstAider.GetComponent<EntityController>().entityState.tending = false;  
        if(fAHeroHolder.transform.childCount > 1)
        {
             Destroy(fAHeroHolder.GetChild(1).gameObject);
        }
        firstAider = null;
        Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
        return;
        }

        if(aidWatchMusic == "Watch" && keepWatcher != null)
        {
        if(kWHeroHolder.transform.childCount > 1)
        {
            Destroy(kWHeroHolder.GetChild(1).gameObject);
        }
        keepWatcher.GetComponent<EntityController>().entityState.watching = false;
        keepWatcher = null;
        Tracker.ST.gameVariables.myVariables.watchIndex = 9999;
        return;   
        }

        if(aidWatchMusic == "Music" && musicPlayer != null)
        {
        if(pMHeroHolder.transform.childCount > 1)
        {
            Destroy(pMHeroHolder.GetChild(1).gameObject);
        }
        musicPlayer.GetComponent<EntityController>().entityState.playingMusic = false; 
        Tracker.ST.timeController.PlayMusicCharacter(musicPlayer, false);
        musicPlayer = null;
        Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
        }
    }

    /// <summary>
    /// Assigns the current talker to first aid, or unassigns them if they already hold it. The icon
    /// is cloned from assignedFAHero and placed in the same world position under fAHeroHolder. It
    /// takes the talker's first sprite and is scaled by iconSize.
    /// </summary>
    public void AidToggle()
    {
        EntityController cE = currentTalker.gameObject.GetComponent<EntityController>();

        if (firstAider != currentTalker)
        {
            Vector3 originalLocation = assignedFAHero.transform.position;
            GameObject asChild = Instantiate(assignedFAHero, Vector3.zero, Quaternion.identity) as GameObject;
            asChild.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = cE.mySprites[0];
            asChild.transform.SetParent(fAHeroHolder, true);
            asChild.transform.position = originalLocation;
            asChild.transform.localScale = assignedFAHero.transform.localScale * cE.entityStats.iconSize;

            // Larger icons have their portrait raised 8 units.
            if(cE.entityStats.iconSize > 1) {asChild.transform.GetChild(0).transform.localPosition += new Vector3(0, 8, 0);}

            asChild.SetActive(true);
            firstAider = currentTalker;
            // The saved index is the talker's position in partyMembers. IndexOf gives -1 for
            // someone outside the party.
            Tracker.ST.gameVariables.myVariables.firstAidIndex = Tracker.ST.partyController.partyMembers.IndexOf(firstAider);
            cE.entityState.watching = false;  
            cE.entityState.tending = true; 
            cE.entityState.playingMusic = false; 
            // Turns off any music this character was playing, since tending replaces it.
            Tracker.ST.timeController.PlayMusicCharacter(firstAider, false);
        }
        else
        {
            firstAider = null;
            Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
            cE.entityState.tending = false;  
            // Unassigning destroys every child from index 1 onward, leaving the template at child
            // 0.
            for (int i = 1; i < fAHeroHolder.childCount; i++)
            {
                Destroy(fAHeroHolder.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Same assign or unassign flow as AidToggle, for keep watch with kWHeroHolder. The clone's x
    /// scale is negated so the icon faces the other way. Example: a template scale of (1,1,1) with
    /// iconSize 1.5 gives (-1.5,1.5,1.5).
    /// </summary>
    public void WatchToggle()
    {
        EntityController cE = currentTalker.gameObject.GetComponent<EntityController>();
        if (keepWatcher != currentTalker)
        {
            Vector3 originalLocation = assignedKWHero.transform.position;
            GameObject asChild = Instantiate(assignedKWHero, Vector3.zero, Quaternion.identity) as GameObject;
            asChild.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = cE.mySprites[0];
            asChild.transform.SetParent(kWHeroHolder, true);
            asChild.transform.position = originalLocation;
            Vector3 actScale = assignedKWHero.transform.localScale;
            actScale[0] *= -1;
            asChild.transform.localScale = actScale;
            asChild.transform.localScale = asChild.transform.localScale * cE.entityStats.iconSize;
            if(cE.entityStats.iconSize > 1) {asChild.transform.GetChild(0).transform.localPosition += new Vector3(0, 8, 0);}
            asChild.SetActive(true);
            keepWatcher = currentTalker;
            Tracker.ST.gameVariables.myVariables.watchIndex = Tracker.ST.partyController.partyMembers.IndexOf(keepWatcher);
            cE.entityState.watching = true;
            cE.entityState.tending = false; 
            cE.entityState.playingMusic = false; 
            Tracker.ST.timeController.PlayMusicCharacter(keepWatcher, false);
        }
        else
        {
            keepWatcher = null;
            Tracker.ST.gameVariables.myVariables.watchIndex = 9999;
            cE.entityState.watching = false;
            for (int i = 1; i < kWHeroHolder.childCount; i++)
            {
                Destroy(kWHeroHolder.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Same flow for playing music with pMHeroHolder and a mirrored icon. Assigning starts that
    /// character's music through PlayMusicCharacter. Unassigning stops it and removes the icons
    /// from index 1 onward.
    /// </summary>
    public void MusicToggle()
    {
        EntityController cE = currentTalker.gameObject.GetComponent<EntityController>();
        if (musicPlayer != currentTalker)
        {
            Vector3 originalLocation = assignedPMHero.transform.position;
            GameObject asChild = Instantiate(assignedPMHero, Vector3.zero, Quaternion.identity) as GameObject;
            asChild.transform.GetChild(0).gameObject.GetComponent<Image>().sprite = cE.mySprites[0];
            asChild.transform.SetParent(pMHeroHolder, true);
            asChild.transform.position = originalLocation;
            Vector3 actScale = assignedPMHero.transform.localScale;
            actScale[0] *= -1;
            asChild.transform.localScale = actScale;
            asChild.transform.localScale = asChild.transform.localScale * cE.entityStats.iconSize;
            if(cE.entityStats.iconSize > 1) {asChild.transform.GetChild(0).transform.localPosition += new Vector3(0, 8, 0);}
            asChild.SetActive(true);
            musicPlayer = currentTalker;
            Tracker.ST.gameVariables.myVariables.musicIndex = Tracker.ST.partyController.partyMembers.IndexOf(musicPlayer);
            cE.entityState.watching = false;  
            cE.entityState.tending = false;
            cE.entityState.playingMusic = true; 
            Tracker.ST.timeController.PlayMusicCharacter(musicPlayer, true);
        }
        else
        {
            musicPlayer = null;
            Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
            Tracker.ST.timeController.PlayMusicCharacter(currentTalker, false);
            for (int i = 1; i < pMHeroHolder.childCount; i++)
            {
                Destroy(pMHeroHolder.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Clears a role by the names "Tender", "Watcher" or "MusicPlayer", which differ from the
    /// strings RemoveDuplicateCampActors uses; any other name does nothing. Calls are ignored while
    /// time is advancing. Only the role field, the icon and the saved index are reset here; the
    /// entity's state flags are left as they are.
    /// </summary>
    public void RemoveCampActor(string whichRoleToRemove)
    {
    if(Tracker.ST.timeController.timeAdvancing) {return;}
        
    if(whichRoleToRemove == "Tender")
    {
        if(fAHeroHolder.transform.childCount > 1)
        {
             Destroy(fAHeroHolder.GetChild(1).gameObject);
        }
        firstAider = null;

        Tracker.ST.gameVariables.myVariables.firstAidIndex = 9999;
    }
    else if(whichRoleToRemove == "Watcher")
    {
        if(kWHeroHolder.transform.childCount > 1)
        {
            Destroy(kWHeroHolder.GetChild(1).gameObject);
        }
        keepWatcher = null;

        Tracker.ST.gameVariables.myVariables.watchIndex = 9999;
    }
    else if(whichRoleToRemove == "MusicPlayer")
    {
        // The music stops while musicPlayer still points at the character, before the field is set
        // to null.
        Tracker.ST.timeController.PlayMusicCharacter(musicPlayer, false);

        if(pMHeroHolder.transform.childCount > 1)
        {
            Destroy(pMHeroHolder.GetChild(1).gameObject);
        }
        musicPlayer = null;
        Tracker.ST.gameVariables.myVariables.musicIndex = 9999;
    }    
    }
}
