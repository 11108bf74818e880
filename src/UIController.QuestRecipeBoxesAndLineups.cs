/*
 * Builds the quest log, the single-quest and single-recipe panels and the monster lore rows, and
 * switches the HUD button, quick-slot and stats rows on and off. Each panel fill first destroys
 * the children made by the previous fill. It then writes to shared template objects, instantiates
 * copies of a setup prefab, and steps a position downward by a height measured between two
 * children of that prefab. Selection runs through button names: SetQuestNum and SetRecipeNum take
 * the text before the first underscore of the pressed button's name, look up its index, and refill
 * the matching detail panel. The list and detail fills end by pointing the joystick controller's
 * objectsList and the button highlighter at the new buttons; the quest detail does this only while
 * its display is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour 
{
    /// <summary>
    /// Rebuilds the quest list as two columns of seven tiles from the filtered myQuests, shows only
    /// a 14-entry window starting at questStartNum, links the tiles for controller navigation, and
    /// hands them to the joystick controller.
    /// </summary>
    public void FillQuestList()
    {
        print("Filling Quest List");
        // Clears the tiles from the previous fill so that refiltering or paging does not stack new
        // tiles on the old ones.
        foreach (Transform q in questNameHolder)
            Destroy(q.gameObject);
        Vector3 displayLocation = Vector3.zero;
        var setup = questNameSetup.gameObject;
        // Measures the vertical gap between setup children 6 and 7 by comparing child 6 with a
        // point at child 6's x and child 7's y. For example, y values of 120 and 80 give a height
        // of 40; the width on the next line works the same way along x.
        float height = Vector2.Distance(setup.transform.GetChild(6).transform.position, new Vector2(setup.transform.GetChild(6).transform.position.x, setup.transform.GetChild(7).transform.position.y)); //Height of quest name box
        float width = Vector2.Distance(setup.transform.GetChild(6).transform.position, new Vector2(setup.transform.GetChild(7).transform.position.x, setup.transform.GetChild(6).transform.position.y)); //Width of quest name box
        float currentWidth = 0;
        // The row step is 1.25 times the box height, so a 40-unit box moves the next tile down by
        // 50 and leaves a quarter-box gap.
        float heightAddition = height * 1.25f;
        print("HEIGHT! " + heightAddition.ToString());
        
        // listCount counts the tiles placed in this fill, and shiftedScreenOver makes the jump to
        // the right column happen only once.
        int listCount = 0;
        bool shiftedScreenOver = false;

        List<QuestBase> showQuestList = new List<QuestBase>();
        // Each quest is checked against every enabled filter in turn. The Contains guards keep a
        // quest from being added twice when its type filter and showAllQuests both match it.
        for (int i = 0; i < Tracker.ST.gameVariables.myQuests.Count; i++)
        {
            // The quest type is compared through its enum name as a string.
            if (Tracker.ST.gameVariables.myQuests[i].m_QuestType.ToString() == "Fetch" && showFetchQuests)
            {
                if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]) == false)
                {
                    print("Adding Fetch: " + Tracker.ST.gameVariables.myQuests[i].questName);
                    showQuestList.Add(Tracker.ST.gameVariables.myQuests[i]);
                }
            }
            if (Tracker.ST.gameVariables.myQuests[i].m_QuestType.ToString() == "Lead" && showLeadQuests)
            {
                if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]) == false)
                {
                    print("Adding Lead: " + Tracker.ST.gameVariables.myQuests[i].questName);
                    showQuestList.Add(Tracker.ST.gameVariables.myQuests[i]);
                }
            }
            if (Tracker.ST.gameVariables.myQuests[i].m_QuestType.ToString() == "Kill" && showKillQuests)
            {
                if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]) == false)
                {
                    print("Adding Kill: " + Tracker.ST.gameVariables.myQuests[i].questName);
                    showQuestList.Add(Tracker.ST.gameVariables.myQuests[i]);
                }
            }
            if (showAllQuests)
            {
                if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]) == false)
                {
                    print("Adding All: " + Tracker.ST.gameVariables.myQuests[i].questName);
                    showQuestList.Add(Tracker.ST.gameVariables.myQuests[i]);
                }
            }
            // With done quests hidden, a completed quest is removed in the same iteration that
            // added it, so it never survives the filters.
            if (showDoneQuests == false)
            {
                if (Tracker.ST.gameVariables.myQuests[i].completed)
                {
                    if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]))
                    {
                        print("Removing Completed: " + Tracker.ST.gameVariables.myQuests[i].questName);
                        showQuestList.Remove(Tracker.ST.gameVariables.myQuests[i]);
                    }
                }
            }
            if (showDoneQuests)
            {
                // Completed quests are added on their own only when every other filter is off.
                // When type filters are also on, completed quests simply stay in the list.
                if (showAllQuests == false && showFetchQuests == false && showLeadQuests == false && showKillQuests == false)
                {
                    if (Tracker.ST.gameVariables.myQuests[i].completed)
                    {
                        if (showQuestList.Contains(Tracker.ST.gameVariables.myQuests[i]) == false)
                        {
                            showQuestList.Add(Tracker.ST.gameVariables.myQuests[i]);
                        }
                    }
                }
            }
        }

        //Determining how far quest start num should reach based on total quests shown
        if(questStartNum < showQuestList.Count - 14)
        {
            //Enable page down button
            pageDownButton.gameObject.SetActive(true);
        }
        else
        {
            //Disable page down button
            pageDownButton.gameObject.SetActive(false);
        }
        // Together with the page-down check above: page down stays visible while more than 14
        // entries remain past questStartNum. With 20 shown quests, start 0 gives 0 < 6 (on) and
        // start 7 gives 7 < 6 (off). Page up shows for any start above 0.
        if (questStartNum > 0)
        {
            //Enable page up button
            pageUpButton.gameObject.SetActive(true);
        }
        else
        {
            //Disable page up button
            pageUpButton.gameObject.SetActive(false);
        }

        print("questStartNum: " + questStartNum.ToString());
        print("showQuestList Count: " + showQuestList.Count.ToString());


        //Big loop
        ButtonTile lastQuestButtonTile = null;
        // allButtonTiles keeps the left-column tiles of this window so that right-column tiles can
        // link sideways to them. allButtons collects each tile's child 4 object for the joystick
        // list.
        List<ButtonTile> allButtonTiles = new List<ButtonTile>();
        List<GameObject> allButtons = new List<GameObject>();
        // Walks the whole filtered list, but only indices from questStartNum up to questStartNum +
        // 14 become tiles: two columns of seven.
        for (int i = 0; i < showQuestList.Count; i++)
        {
            print("i: " + i.ToString());
            //limit to 14 for spacing
            if (i >= questStartNum && i < questStartNum + 14)
            {
                // These writes go to the shared questNameImage, questNameText, indicator and
                // button objects, and they happen before Instantiate below.
                if (showQuestList[i].completed)
                    questNameImage.sprite = checkedMark;
                else
                    questNameImage.sprite = uncheckedMark;

                // Gold marks a completed quest, blue a quest whose first phase is done, and white
                // the rest. The check reads phases[0], so every listed quest needs at least one
                // phase.
                if (showQuestList[i].completed)
                {
                    questNameText.text = "<color=#FFDF40>" + showQuestList[i].questName + "</color>";
                }//Completed Quest
                else if (showQuestList[i].phases[0].completed)
                {
                    questNameText.text = "<color=#00BFFF>" + showQuestList[i].questName + "</color>";
                }//Contacted Quest
                else if (showQuestList[i].phases[0].completed == false)
                {
                    questNameText.text = "<color=#FFFFFF>" + showQuestList[i].questName + "</color>";
                }//Talked to Quest


                allQuestsNewIndicator.SetActive(!showQuestList[i].seen);

                // The suffix is the index in the filtered list, not in myQuests. SetQuestNum keeps
                // only the part before the first underscore.
                questNameButton.name = showQuestList[i].questName + "_" + i.ToString();
                var newQuestName = Instantiate(questNameSetup, questNameSetup.transform.position, Quaternion.identity);
                // Child 4 of each copy holds the ButtonTile used for controller navigation.
                ButtonTile newQuestNameButtonTile = newQuestName.transform.GetChild(4).GetComponent<ButtonTile>();
                // The window-local index i - questStartNum runs 0 to 6 in the left column and 7 to
                // 13 in the right. For example, with start 14 and i 23 the local index is 9, which
                // pairs with allButtonTiles[2], the third row.
                if (i - questStartNum < 7)
                {
                    allButtonTiles.Add(newQuestNameButtonTile);
                }
                else
                {
                    allButtonTiles[(i - 7) - questStartNum].rightButton = newQuestNameButtonTile;
                    newQuestNameButtonTile.leftButton = allButtonTiles[(i - 7) - questStartNum];
                }
                // Chains each tile below the previous one in both directions; the first tile of a
                // column has no upper neighbour.
                if (lastQuestButtonTile)
                {
                    lastQuestButtonTile.downButton = newQuestNameButtonTile;
                    newQuestNameButtonTile.upButton = lastQuestButtonTile;
                }

                //Check if mainQuest
                if (showQuestList[i].mainQuest)
                {
                    // Main quests swap the left and right end pieces of the copy for the
                    // main-quest sprites.
                    newQuestName.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/UI/EmptyButton_Left_Main");
                    newQuestName.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/UI/EmptyButton_Right_Main");
                }
                // The copy is parented first and positioned afterwards, so the position set below
                // is the one it keeps.
                newQuestName.transform.SetParent(questNameHolder);
                allButtons.Add(newQuestName.transform.GetChild(4).gameObject);

                listCount++;
                // On the eighth tile the layout moves to the right column.
                if (listCount > 7)
                {
                    if (shiftedScreenOver == false)
                    {
                        // The right column sits 1.06 box widths to the right with y reset to 0, so
                        // its first row lines up with the left column's first row. A 200-wide box
                        // gives an x offset of 212.
                        currentWidth = width * 1.06f;
                        displayLocation = new Vector3(currentWidth, 0, 0);
                    }
                    print("Move Y: " + heightAddition.ToString());
                    shiftedScreenOver = true;
                }
                // Every tile is placed relative to the hidden setup object's own position, never
                // to the holder's.
                newQuestName.transform.position = questNameSetup.transform.position + displayLocation;
                newQuestName.transform.localScale = Vector3.one;
                // Moves the next tile's slot down by one row step.
                displayLocation -= new Vector3(0, heightAddition, 0);
                newQuestName.SetActive(true);

                lastQuestButtonTile = newQuestNameButtonTile;
                // Breaks the vertical chain after local index 6, so the first right-column tile
                // gets no up link to the bottom of the left column.
                if ((i - questStartNum) == 6)
                {
                    lastQuestButtonTile = null;
                }
            }
        }


        print("GETTING QUEST LIST BUTTONS");
        // Rebuilds the controller list as a fresh list with the quest tiles first and the fixed
        // quest-list buttons after them, then passes it through CleanseList.
        Tracker.ST.database.ResetHighlightButtons();
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(allButtons);
        print("Quest Count: " + Tracker.ST.uiJoystickController.objectsList.Count.ToString());
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.questListButtons);
        Tracker.ST.uiJoystickController.CleanseList();
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        // With a controller in use, the highlighter jumps to the first entry of the list, which is
        // the first quest tile whenever any tile was made.
        if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Handles a quest tile press: finds the quest by the name part of the button name, swaps the
    /// all-quests display for the single-quest display, and fills it.
    /// </summary>
    public void SetQuestNum(Button myButtonName)
    {
        //Sets the quest that should be displayed in the individual quest interface
        print("Set Quest Num");
        // Only qName[0], the text before the first underscore, is used for the lookup.
        string[] qName = (myButtonName.name).Split('_');
        questNum = Parser.GetQuestNum(Tracker.ST.gameVariables.myQuests, qName[0]);
        individualQuestDisplay.SetActive(true);
        allQuestsDisplay.SetActive(false);
        // The detail fill runs before the recipe list refresh, and that refresh happens only while
        // the first recipe UI element is active.
        FillQuestBoxes();
        //If recipe screen, fill recipe list again
        if (recipeUIElements[0].activeSelf)
            FillRecipeList();
    }

    /// <summary>
    /// Handles a recipe button press in the same way as SetQuestNum, using the recipe list and the
    /// recipe displays.
    /// </summary>
    public void SetRecipeNum(Button myButtonName)
    {
        //Sets the recipe that should be displayed in the individual recipe interface
        string[] qName = (myButtonName.name).Split('_');
        recipeNum = Parser.GetRecipeNum(Tracker.ST.gameVariables.myRecipes, qName[0]);
        individualRecipeDisplay.SetActive(true);
        allRecipeDisplay.SetActive(false);
        // The recipe list is refilled only when both the first recipe element and its nested child
        // 0/child 1 object are active.
        FillRecipeBoxes();
        //If recipe screen, fill recipe list again
        if (recipeUIElements[0].activeSelf && recipeUIElements[0].transform.GetChild(0).transform.GetChild(1).gameObject.activeSelf)
            FillRecipeList();
        // While brewing, the brew buttons are appended to whatever list objectsList refers to
        // after the fills above.
        if (brewing)
            Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.brewButtons);
    }

    /// <summary>
    /// Fills the single-quest panel for myQuests[questNum]: the header, the phase rows with
    /// progress counts, the quest giver portrait, one reward item at a time, and the controller
    /// targets.
    /// </summary>
    public void FillQuestBoxes()
    {
        print("Filling Individual Quest");
        //Reset Phases
        int phaseChildren = phaseHolder.transform.childCount;
        // Destroys the phase rows from the last child to the first.
        for (int i = phaseChildren; i > 0; --i)
            Destroy(phaseHolder.transform.GetChild(i - 1).gameObject);
        // Resets phaseDetailNum so each quest shown starts from zero.
        phaseDetailNum = 0;


        //Check if other quest were identified
        questGiverImage.transform.parent.transform.GetChild(2).gameObject.SetActive(false);




        //Get myQuestLog and set the values accordingly
        pageUpButton.gameObject.SetActive(false);
        // The list's page buttons are hidden while the detail panel is shown.
        pageDownButton.gameObject.SetActive(false);
        int questMax = Tracker.ST.gameVariables.myQuests.Count;
        var myQuests = Tracker.ST.gameVariables.myQuests;
        print(questNum);
        // Clamps questNum into the index range of myQuests, so a stale index from the filtered
        // list or from paging still selects a quest.
        questNum = Mathf.Clamp(questNum, 0, myQuests.Count - 1);
        var selectedQuest = myQuests[questNum];
        Vector3 phaseLocation = phaseHolder.transform.position;
        // The counter is one-based over all quests, not just the filtered ones. questNum 2 of 10
        // quests shows "3 / 10".
        questCountBox.GetComponent<Text>().text = (questNum + 1).ToString() + " / " + questMax.ToString();
        questNameBox.GetComponent<Text>().text = selectedQuest.questName;
        questDescriptionBox.GetComponent<Text>().text = selectedQuest.description;
        if (selectedQuest.completed)
            checkBox.GetComponent<Image>().sprite = checkedMark;
        else
            checkBox.GetComponent<Image>().sprite = uncheckedMark;
        // The new marker shows only on the first viewing, because the quest is marked seen right
        // away.
        if (selectedQuest.seen)
            newIndicator.SetActive(false);
        else
        {
            newIndicator.SetActive(true);
            selectedQuest.seen = true;
        }
        var setup = phaseSetup.gameObject;
        // The phase row height is the vertical distance between setup children 2 and 3.
        float height = Vector2.Distance(setup.transform.GetChild(2).transform.position, new Vector2(setup.transform.GetChild(2).transform.position.x, setup.transform.GetChild(3).transform.position.y)); //Height of phase box
        var phaseLocalScale = phaseSetup.transform.localScale;
        for (int i = 0; i < selectedQuest.phases.Count; i++)
        {
            //Smalll font if large string
            if (selectedQuest.phases.Count > 6)
            {
                // Quests with more than six phases get rows at 0.85 scale and 0.8 height so that
                // they fit.
                phaseLocalScale = phaseSetup.transform.localScale * 0.85f;
                height = Vector2.Distance(setup.transform.GetChild(2).transform.position, new Vector2(setup.transform.GetChild(2).transform.position.x, setup.transform.GetChild(3).transform.position.y)) * 0.8f; //Height of phase box
            }
            else
            {
                phaseLocalScale = phaseSetup.transform.localScale;
                height = Vector2.Distance(setup.transform.GetChild(2).transform.position, new Vector2(setup.transform.GetChild(2).transform.position.x, setup.transform.GetChild(3).transform.position.y)); //Height of phase box
            }

            // Hidden phases get no row and take up no space.
            if (selectedQuest.phases[i].hidden == false)
            {
                print(selectedQuest.phases[i].phaseName);
                var newPhase = Instantiate(phaseSetup, phaseLocation, Quaternion.identity);
                newPhase.transform.SetParent(phaseHolder.transform);
                newPhase.transform.position = phaseLocation;
                newPhase.transform.localScale = phaseLocalScale;
                newPhase.SetActive(true);
                newPhase.transform.GetChild(0).gameObject.GetComponent<Text>().text = selectedQuest.phases[i].description;
                // Moves the next row down by 0.99 of the row height.
                phaseLocation[1] -= height * 0.99f;
                if (selectedQuest.phases[i].completed)
                {
                    newPhase.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = phaseCircleFilled;
                }
                print("Shifted down 1");
                // Known counted phases get a progress suffix, except those solved by Give or
                // Confirm. The done count is numberNeeded - remainingNumber, clamped to 0 through
                // numberNeeded. With 5 needed and 2 remaining it shows "... 3/5", or "... 3 Left"
                // for ClearArea.
                if (selectedQuest.phases[i].known && selectedQuest.phases[i].numberNeeded != 0 && selectedQuest.phases[i].solveMethod != "Give" && selectedQuest.phases[i].solveMethod != "Confirm")
                {
                    if (selectedQuest.phases[i].solveMethod == "ClearArea")
                    {
                        newPhase.transform.GetChild(0).gameObject.GetComponent<Text>().text = newPhase.transform.GetChild(0).gameObject.GetComponent<Text>().text + " ... " + Mathf.Clamp(selectedQuest.phases[i].numberNeeded - selectedQuest.phases[i].remainingNumber, 0, selectedQuest.phases[i].numberNeeded).ToString() + " Left";
                    }
                    else {
                        newPhase.transform.GetChild(0).gameObject.GetComponent<Text>().text = newPhase.transform.GetChild(0).gameObject.GetComponent<Text>().text + " ... " + Mathf.Clamp(selectedQuest.phases[i].numberNeeded - selectedQuest.phases[i].remainingNumber, 0, selectedQuest.phases[i].numberNeeded).ToString() + "/" + selectedQuest.phases[i].numberNeeded.ToString();
                    }
                    print("Shifted down 2");
                }
            }
        }
        GameObject image = null;
        questGiverImage.sprite = blankSlot;
        // The portrait stays blankSlot when there is no giver or its prefab fails to load.
        if (selectedQuest.questGiver != null && selectedQuest.questGiver != "")
        {
            //Seeing if urgent quest giver
            if (selectedQuest.questGiver.Contains("-"))
            {
                // Giver names containing a hyphen load from the Townsfolk prefabs; all others load
                // from the Characters prefabs.
                var thisGO = ((GameObject)Resources.Load("Prefabs/Townsfolk/" + selectedQuest.questGiver) as GameObject);
                if (thisGO)
                {
                    questGiverImage.sprite = thisGO.GetComponent<SpriteRenderer>().sprite;
                }
            }
            else //normal quest giver
            {
                var thisGO = ((GameObject)Resources.Load("Prefabs/Characters/" + selectedQuest.questGiver) as GameObject);
                if (thisGO)
                {
                    questGiverImage.sprite = thisGO.GetComponent<SpriteRenderer>().sprite;
                }
            }
        }
        // Clears the reward fields and hides both cycle arrows before deciding what to show.
        questReward.sprite = blankSlot;
        questRewardText.text = "";
        questExpRewardText.text = "";
        foreach (var q in cycleQuestItemButtons)
            q.gameObject.SetActive(false);
        questRewardNum.text = "0";
        if (selectedQuest.itemRewards.Count > 0)
        {
            questRewardText.transform.parent.gameObject.SetActive(true);
            questReward.transform.parent.gameObject.SetActive(true);
            // Keeps the shown reward index in range and sets the arrows to match. With 3 rewards
            // and itemInRewards at 5, the index clamps to 2: the previous arrow shows and the next
            // arrow hides.
            itemInRewards = Mathf.Clamp(itemInRewards, 0, selectedQuest.itemRewards.Count - 1);
            cycleQuestItemButtons[0].gameObject.SetActive(itemInRewards == 0 ? false : true);
            cycleQuestItemButtons[1].gameObject.SetActive(itemInRewards < selectedQuest.itemRewards.Count - 1);

            // A reward entry is split on '/': part 0 is the item folder, part 1 is the prefab
            // name, and part 3, when there are at least four parts, is the amount; otherwise the
            // amount is 1.
            var parsedItem = selectedQuest.itemRewards[itemInRewards].Split('/');
            image = ((GameObject)Resources.Load("Prefabs/Items/" + parsedItem[0] + "/" + parsedItem[1]) as GameObject);
            if (parsedItem.Length >= 4)
                questRewardNum.text = parsedItem[3];
            else
                questRewardNum.text = "1";
            questReward.sprite = image.GetComponent<SpriteRenderer>().sprite;
            questRewardText.text = image.GetComponent<ItemHolder>().itemBase.unidentifiedName;
        }
        // The experience reward is always written, even when there are no item rewards.
        questExpRewardText.text = selectedQuest.expReward.ToString();

        CheckQuestAlerts();

        if (individualQuestDisplay.activeSelf)
        {
            print("Setting Individual Quest Buttons");
            // Keeps the current highlight if it is already one of the single-quest buttons, so
            // that cycling rewards does not reset the cursor; otherwise it moves to the first
            // button.
            if (!Tracker.ST.buttonHighlighter.myTarget || !Tracker.ST.buttonLists.individualQuestButtons.Contains(Tracker.ST.buttonHighlighter.myTarget))
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.individualQuestButtons[0];
            }
            // objectsList is set to the individualQuestButtons list object itself, not to a copy.
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.individualQuestButtons;
            if (Tracker.ST.database.usingController && Tracker.ST.buttonHighlighter.myTarget)
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Moves the shown reward by increaseBy (for example +1 or -1) and refills the panel, which
    /// clamps the index and updates the arrows.
    /// </summary>
    public void AddQuestItemNum(int increaseBy)
    {
        itemInRewards += increaseBy;
        FillQuestBoxes();
    }

    /// <summary>
    /// Fills the single-recipe panel for myRecipes[recipeNum]: the result icon, one row for each of
    /// the three ingredients with an owned check, and the craft button, which is enabled only when
    /// all three are satisfied.
    /// </summary>
    public void FillRecipeBoxes()
    {
        print("Filling Individual Recipe");
        int ingrChildren = ingredientHolder.transform.childCount;
        // Old ingredient rows are destroyed from the last child to the first, before the empty
        // check, so an empty recipe book leaves no rows.
        for (int i = ingrChildren; i > 0; --i)
            Destroy(ingredientHolder.transform.GetChild(i - 1).gameObject);

        //Get myRecipes and set the values accordingly
        var myRecipes = Tracker.ST.gameVariables.myRecipes;
        // On an empty list the rest of the panel keeps whatever the previous fill wrote.
        if (myRecipes.Count == 0)
            return; //return if no recipes

        // recipeNum is used without clamping, so callers must keep it within myRecipes.
        var selectedRecipe = myRecipes[recipeNum];

        Vector3 ingredientLocation = ingredientHolder.transform.position;
        recipeNameBox.GetComponent<Text>().text = selectedRecipe.recipeName;
        // A missing category is written back to the recipe as "Potion" and used for the result
        // prefab path.
        if (selectedRecipe.category == null || selectedRecipe.category == "")
            selectedRecipe.category = "Potion";
        var itemImage = ((GameObject)Resources.Load("Prefabs/Items/" + selectedRecipe.category + "/" + selectedRecipe.craftResult) as GameObject);
        recipeCheckBox.GetComponent<Image>().sprite = itemImage.GetComponent<SpriteRenderer>().sprite;
        // As with quests, the new marker shows once and the recipe is then marked seen.
        if (selectedRecipe.seen)
            newRecipeIndicator.SetActive(false);
        else
        {
            newRecipeIndicator.SetActive(true);
            selectedRecipe.seen = true;
        }


        // Recipes always have exactly three ingredient slots, and the craft check below counts to
        // three.
        List<string> ingredients = new List<string>();
        ingredients.Add(selectedRecipe.firstIngredient);
        ingredients.Add(selectedRecipe.secondIngredient);
        ingredients.Add(selectedRecipe.thirdIngredient);
        int ingredientCounter = 0;

        var setup = recipeSetup.gameObject;
        // The ingredient row height is the vertical distance between setup children 3 and 4.
        float height = Vector2.Distance(setup.transform.GetChild(3).transform.position, new Vector2(setup.transform.GetChild(3).transform.position.x, setup.transform.GetChild(4).transform.position.y)); //Height of ingredient box

        for (int i = 0; i < ingredients.Count; i++)
        {
            print(ingredients[i]);
            var sprite = ((GameObject)Resources.Load("Prefabs/Items/" + ingredients[i]) as GameObject);
            hasIngredientCircle.sprite = phaseCircleEmpty;
            // A normal ingredient counts as satisfied when an item with its identified name is
            // found by Parser.FindItemInGroupInvAndChests, and its circle is filled.
            if (sprite && ingredients[i].Contains("*") == false)
            {
                hasIngredientCircle.gameObject.SetActive(true); //Reenable to show if ingredient is in inventory
                ItemBase ingredient = sprite.GetComponent<ItemHolder>().itemBase;
                recipeText.text = ingredient.identifiedName;
                if (Parser.FindItemInGroupInvAndChests(ingredient.identifiedName) != null)
                {
                    hasIngredientCircle.sprite = phaseCircleFilled;
                    ingredientCounter++;
                }
            }
            else if (ingredients[i].Contains("*"))
            {
                // A wildcard ingredient (one containing '*') uses the bread loaf prefab as its
                // icon.
                sprite = ((GameObject)Resources.Load("Prefabs/Items/Food/bread_loaf_1-1") as GameObject);
                var parsedIngredients = ingredients[i].Split('*');
                // The label takes the text before '/' in the part before '*', so an ingredient
                // "A/B*C" reads "Any A".
                recipeText.text = "Any " + parsedIngredients[0].Split('/')[0];
                // The wildcard counts once as soon as any party inventory item's type name equals
                // the text before the first '/'. Only party inventory is searched here, not
                // chests.
                for (int j = 0; j < partyController.inventoryItems.Count; j++)
                {
                    print(partyController.inventoryItems[j].prefabName);
                    print(partyController.inventoryItems[j].m_ItemType.ToString());
                    if (partyController.inventoryItems[j].m_ItemType.ToString() == (ingredients[i].Split('/'))[0])
                    {
                        ingredientCounter++;
                        break;
                    }
                }
                // Wildcard rows hide the owned circle.
                hasIngredientCircle.gameObject.SetActive(false); //Disable to show if ingredient is group member
            }
            // The icon, label and circle are written to the shared template objects just before
            // each row is instantiated from recipeSetup.
            ingredientImage.sprite = sprite.GetComponent<SpriteRenderer>().sprite;
            var newIngredient = Instantiate(recipeSetup, ingredientLocation, Quaternion.identity);
            newIngredient.transform.SetParent(ingredientHolder.transform);
            newIngredient.transform.position = ingredientLocation;
            newIngredient.transform.localScale = recipeSetup.transform.localScale;
            newIngredient.SetActive(true);
            // Rows are spaced 1.5 row heights apart.
            ingredientLocation[1] -= height * 1.5f;
        }

        // The craft button (child 4 of the display's first child) is interactable only when all
        // three ingredients counted.
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(4).GetComponent<Button>().interactable = (ingredientCounter == 3);
        // The counter is one-based: recipeNum 0 of 4 shows "1 / 4".
        recipeCountBox.text = (recipeNum + 1).ToString() + " / " + Tracker.ST.gameVariables.myRecipes.Count.ToString();

        print("Setting Individual Quest Buttons");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.individualRecipeButtons;
        // Keeps the highlight if it is already on a recipe button; otherwise it moves to the first
        // one. objectsList is the individualRecipeButtons list object itself.
        if (!Tracker.ST.buttonHighlighter.myTarget || !Tracker.ST.buttonLists.individualRecipeButtons.Contains(Tracker.ST.buttonHighlighter.myTarget))
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.individualRecipeButtons[0];
        }
        if (Tracker.ST.database.usingController && Tracker.ST.buttonHighlighter.myTarget)
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// Adds a lore text box at the shared loreTextLocationY cursor and then moves the cursor down
    /// by heightValue. The progress-bar method below shares this cursor, so boxes and bars stack in
    /// call order: from 0, a 30-high box then a 10-high bar land at 0 and -30, leaving the cursor
    /// at -40.
    /// </summary>
    public GameObject CreateMonsterLoreBox(float heightValue)
    {
        GameObject newLoreTextBox = Instantiate(loreTextBox, monsterLoreDisplay.transform, true);
        newLoreTextBox.transform.SetParent(monsterLoreDisplay.transform, true);
        newLoreTextBox.transform.localPosition = new Vector3(newLoreTextBox.transform.localPosition.x, loreTextLocationY, 0);
        newLoreTextBox.transform.localScale = loreTextBox.transform.localScale;
        newLoreTextBox.SetActive(true);
        // The cursor is lowered after placement, so heightValue sets the space below this box.
        loreTextLocationY -= heightValue;
        print("Y box value: " + loreTextLocationY.ToString());
        return newLoreTextBox;
    }

    /// <summary>
    /// Adds a lore progress bar at the shared cursor and moves the cursor down by heightValue, the
    /// same way CreateMonsterLoreBox does.
    /// </summary>
    public GameObject CreateMonsterLoreProgressBar(float heightValue)
    {
        GameObject newLoreProgressionBox = Instantiate(loreProgressionBox, monsterLoreDisplay.transform, true);
        newLoreProgressionBox.transform.SetParent(monsterLoreDisplay.transform, true);
        newLoreProgressionBox.transform.localPosition = new Vector3(newLoreProgressionBox.transform.localPosition.x, loreTextLocationY, 0);
        newLoreProgressionBox.transform.localScale = loreProgressionBox.transform.localScale;
        newLoreProgressionBox.SetActive(true);
        loreTextLocationY -= heightValue;
        print("Y progress value: " + loreTextLocationY.ToString());
        return newLoreProgressionBox;
    }

    /// <summary>
    /// Shows or hides the main HUD button row according to menus, combat, shops, training,
    /// services, camping and which features are unlocked.
    /// </summary>
    public void ToggleButtonLineup()
    {
        //Button menu row toggle
        print("Toggline button Lineup");
        // Any open menu, combat, floating menu, shop, training or service hides every button in
        // the row first.
        if (aMenuIsOpen || sceneController.inCombat || aFloatingMenuIsOpen || shopping || training || servicing)
        {
            foreach (var q in buttonLineUp)
                q.SetActive(false);
        }

        // The hide-all step above does not return. With a floating menu, shop, training or service
        // open, the lineup stays hidden unless camping.
        if (aMenuIsOpen == false && sceneController.inCombat == false)
        {
            // Outside of camping with nothing open, the row is rebuilt from the unlock flags and
            // the method returns early.
            if (toggleLight.camping == false && aFloatingMenuIsOpen == false && shopping == false && training == false && servicing == false)
            {
                for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
                {
                    // Position in the row is fixed: 0 is always shown, and 1 to 6 map to search,
                    // camp, hand, talent, map and stealth, each shown only when its flag is
                    // enabled.
                    if (i == 0)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled == true && Tracker.ST.toggleLight.camping == false)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled == true && Tracker.ST.toggleLight.camping == false)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                    else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
                }
                return;
            }
            else
            {
                // Reached when camping or when a floating menu, shop, training or service is open;
                // every button is hidden before the camping check.
                foreach (var q in buttonLineUp)
                    q.SetActive(false);
            }

            // While camping, only the camp button (index 2) returns, plus hand (3) and map (5)
            // when time is not advancing.
            if (toggleLight.camping)
            {
                for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
                {
                    if (Tracker.ST.gameVariables.myVariables.campEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[2].SetActive(true);
                    if (Tracker.ST.timeController.timeAdvancing == false && Tracker.ST.gameVariables.myVariables.handEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[3].SetActive(true);
                    if (Tracker.ST.timeController.timeAdvancing == false && Tracker.ST.gameVariables.myVariables.mapEnabled == true)
                        Tracker.ST.uiController.buttonLineUp[5].SetActive(true);
                }
                print("Setting camping button back on");
            }
        }
    }

    /// <summary>
    /// Quick slots show only in combat, with quickSlotStatus on and no menu or screen cover open;
    /// every other case hides all of them.
    /// </summary>
    public void ToggleQuickSlotLineup()
    {
        //Button menu row toggle
        if (SceneController.sceneController.inCombat)
        {
            if (quickSlotStatus)
            {
                if (aMenuIsOpen || screenIsCoveredByMenu)
                {
                    foreach (var q in quickSlotLineUp)
                        q.SetActive(false);
                }
                else
                {
                    foreach (var q in quickSlotLineUp)
                        q.SetActive(true);
                }
            }
            else
            {
                foreach (var q in quickSlotLineUp)
                    q.SetActive(false);
            }
        }
        else
        {
            foreach (var q in quickSlotLineUp)
                q.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the stats row while the inventory is toggled on and hides all of it otherwise.
    /// </summary>
    public void ToggleStatsLineup()
    {
        if (inventoryToggle)
        {
            for (int i = 0; i < statsLineUp.Count; i++)
            {
                // While spells, abilities or skills are displayed, the last entry is skipped and
                // keeps whatever state it already had.
                if (i == statsLineUp.Count -1 && (displaySpells || displayAbilities || displaySkills)) { continue; }
                statsLineUp[i].gameObject.SetActive(true);
                // Viewing new abilities turns the last entry off right after it was turned on.
                if (lookingAtNewAbilities && i == statsLineUp.Count - 1)
                    statsLineUp[i].gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (var q in statsLineUp)
                q.gameObject.SetActive(false);
        }
    }
}
