/*
 * Builds and switches the panels of the character menu: the trait list, combat resolution, monster
 * statistics, quests, recipes (on their own and inside brewing), camping, and the choice of which
 * party member those menus show. The trait menu clears the scrolling holder and instantiates one
 * row per trait from a template, stepping each row downward. It marks rows by body type, strength,
 * ownership and monster locks, then resizes the content panel and selects the first new row. Most
 * tab toggles follow one pattern: return while clicking is disabled, destroy newMonster, flip
 * their own flag, clear the other flags, call ToggleAllTabs and then fill their content.
 * GetPlayerName picks the current character from the selected UI object's name and then places the
 * highlighter, and all of these share state through this class's fields and the Tracker.ST
 * singletons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.EventSystems;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// When buyList is true, lists the default trait pool for buying; when false, lists the current
    /// hero's own traits. Either way it rebuilds every row, so it can be called again to refresh
    /// the panel.
    /// </summary>
    public void ToggleTraitsMenu(bool buyList)
    {
        if(SceneController.sceneController.inMenu)
        {
            Tracker.ST.database.selectTraitButton2.gameObject.SetActive(true);
        }
        

        // Content height is collapsed to 1 here and recomputed further down from the first and
        // last active rows.
        RectTransform contentPanelRect = this.newSkillsTabHolder.GetComponent<RectTransform>();
        contentPanelRect.sizeDelta = new Vector2(contentPanelRect.sizeDelta.x, 1);
        Tracker.ST.buttonLocManager.ReplaceSkillsPanelForIOS();
        // Ability selection buttons are hidden because the same panel is reused for traits.
        for (int i = 0; i < Tracker.ST.database.selectAbilityButtons.Count; i++)
        {
            Tracker.ST.database.selectAbilityButtons[i].SetActive(false);
        }
        // The unlock-traits text appears only while buying outside the menu scene.
        unlockTraitsText.transform.parent.gameObject.SetActive(buyList && !SceneController.sceneController.inMenu);
        stashInventoryElements[0].SetActive(false);
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights(null);
        Tracker.ST.gameVariables.traitMenuOpen = true;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = true;
        statsLineUp[statsLineUp.Count - 1].SetActive(false);
        // realTrait is false while a new game is being set up and is passed to the sort together
        // with the current stats.
        bool realTrait = !database.initiatingNewGame;      
        database.defaultSkillsHolder.myTraits = GF.SortTraitListByName(database.defaultSkillsHolder.myTraits, realTrait, characterStats);

        EmtpySkillLocks();
        print("turning Off 1");
        // All other panel display flags are cleared so that only the trait list is drawn.
        displayInventory = false;
        displaySpells = false;
        displayAbilities = false;
        displaySkills = false;
        buyingTraits = buyList;
        // Scroll state returns to the top before rows are rebuilt.
        newSkillsTabHolder.transform.position = menuStartPosition;
        menuPosition = menuStartPosition;
        skillDetailPanel.SetActive(false);
        traitDetailButton.gameObject.SetActive(false);
        skillDetailText.text = "";
        lookingAtTraits = true;
        // Only a character who is in the party marks trait points as seen and hides its trait
        // indicator, which is found by the hero index parsed from its name.
        if (characterStats && characterStats.heroBase != null)
        {
            if (partyController.allCharacterStats.Contains(characterStats))
            {
                characterStats.heroBase.sawTraitPoints = true;
                int heroIndex = Parser.GetHeroIndex(characterStats.name);
                ui_traitIndicators[heroIndex].SetActive(false);
            }
        }

            lookingAtNewAbilities = false;

        skillSelectionMenu.SetActive(true);
        // This child path holds the buttons that are switched on and off at the end (children 5
        // and 6).
        GameObject upperSkillLeftInterface = skillSelectionMenu.transform.GetChild(0).transform.GetChild(4).gameObject;


        // Rows start at the template's position and move down by distanceBetweenTabs for each
        // trait.
        Vector3 deltaLocation = traitChoiceTemplate.position;
        float menuWidth = upperLeftButtons[0].GetComponent<RectTransform>().rect.width;
        GameObject buySkillTab = skillChoiceTemplate.gameObject;


        // The gap is the vertical distance between the template's children 3 and 4 (the x value is
        // held fixed, so only y counts), scaled by 1.25; a gap of 40 gives rows 50 units apart.
        float distanceBetweenTabs = Vector2.Distance(buySkillTab.transform.GetChild(3).transform.position, new Vector2(buySkillTab.transform.GetChild(3).transform.position.x, buySkillTab.transform.GetChild(4).transform.position.y)) * 1.25f;
        buySkillButton.gameObject.SetActive(false);
        buySkillBackButton.enabled = buyList;
        buySkillBackButton.GetComponent<Image>().enabled = false;
        skillDetailButton.gameObject.SetActive(false);

        // Counted before the old rows are destroyed. Unity's Destroy takes effect only at the end
        // of the frame, so the old children still occupy the first totalChilds slots during this
        // call.
        int totalChilds = newSkillsTabHolder.transform.childCount;

        // Old rows are deactivated as well as destroyed so that the activeInHierarchy scan below
        // skips them in this same frame.
        foreach (Transform child in newSkillsTabHolder)
        {
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
        if (!buyList)
        {
            traitList = characterStats.heroBase.myTraits;
        }
        else
        {
            traitList = database.defaultSkillsHolder.myTraits;
        }
        {
            bool monsterUnlocked = false;

            // Each trait becomes one row. isLocked starts true and is cleared by any restriction;
            // only rows left true are added to usableList.
            for (int i = 0; i < traitList.Count; i++)
            {
                bool isLocked = true;

                TraitBase trait = traitList[i];
                traitNameText.text = trait.displayName;
                traitDetailText.text = trait.traitInfo;
                
                // Child 0 of the row is named "Trait_" plus the trait's actualName, which is later
                // split on '_' to look the trait up again.
                GameObject newestTab = Instantiate(this.traitChoiceTemplate.gameObject, deltaLocation, Quaternion.identity);
                newestTab.transform.GetChild(0).name = "Trait_" + traitList[i].actualName;
                
                newestTab.transform.SetParent(newSkillsTabHolder.transform);
                
                newestTab.transform.localScale = Vector3.one;
                newestTab.transform.position = deltaLocation;
                newestTab.SetActive(true);
                // Example: the template at y 300 with a step of 50 gives rows at 300, 250, 200 and
                // so on.
                deltaLocation[1] -= distanceBetweenTabs;

                if (!string.IsNullOrEmpty(traitList[i].iconName))
                {
                    // The index is offset by totalChilds because the destroyed rows still sit at
                    // the front of the child list.
                    newSkillsTabHolder.transform.GetChild(i + totalChilds).transform.GetChild(0).transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + traitList[i].iconName);
                }

                

                // A row is restricted when the trait needs a humanoid and the character is an
                // animal, when it needs an animal and the character is not one, or when total STR
                // is below strReq. Its name turns red, and in the menu scene the row is hidden.
                if ((trait.usableOnlyByHumanoids && characterStats.isAnimal) || (trait.usableOnlyByAnimals && !characterStats.isAnimal) 
                    || (characterStats && (characterStats.totalSTR) < trait.strReq))
                {
                    buySkillButton.interactable = false;
                    if (!buyList)
                    {
                        newestTab.transform.GetChild(0).GetComponent<Button>().interactable = true;
                    }
                    isLocked = false;

                    Text nameText = newestTab.transform.GetChild(2).GetComponent<Text>();

                    string s = nameText.text;
                    nameText.text = "<color=#FF0000>" + s + "</color>";
                    if(SceneController.sceneController.inMenu)
                    {
                        newestTab.SetActive(false);
                    }

                }

                // In the buy list, a trait the character already has is shown in light blue and
                // left out of usableList.
                if (Parser.FindTrait(characterStats.skillsHolder.myTraits, traitList[i].actualName))
                {
                    if (buyList)
                    {
                        Text nameText = newestTab.transform.GetChild(2).GetComponent<Text>();

                        string s = nameText.text;
                        nameText.text = "<color=#73CFFF>" + s + "</color>";
                        buySkillButton.interactable = false;
                        isLocked = false;
                    }



                }
                // A non-empty lockedByMonster always clears isLocked. The row then stays dimmed
                // unless a matching known monster is found.
                if (trait.lockedByMonster != "")
                {
                    // In scenes whose name starts with "menu", monster-locked rows are hidden
                    // unless the list is the hero's own traits.
                    if (SceneController.sceneController.sceneName.StartsWith("menu", StringComparison.Ordinal) && traitList[i].lockedByMonster != "" && traitList != characterStats.heroBase.myTraits)
                    {
                        newestTab.SetActive(false);
                    }
                    isLocked = false;

                    Image traitButtonImage = newestTab.transform.GetChild(0).GetComponent<Image>();
                    Button newButton = newestTab.transform.GetChild(0).GetComponent<Button>();
                    monsterUnlocked = false;




                    // A known monster matches when its name contains the lock text, the two name
                    // lengths differ by at most 4, and its species is known. For example, a lock
                    // of 6 letters matches a 9-letter name containing it but not a 12-letter one.
                    for (int j = 0; j < database._knownMonsters.Count; j++)
                    {

                        
                        int monsterNameLength = Tracker.ST.database._knownMonsters[j].monsterName.Length;
                        int lockedByMonsterLength = traitList[i].lockedByMonster.Length;
                        if (!database.initiatingNewGame && database._knownMonsters[j].monsterName.Contains(trait.lockedByMonster) && Mathf.Abs(monsterNameLength-lockedByMonsterLength)<=4 && generateMonsterRoster.GetSpeciesKnown(database._knownMonsters[j].monsterName))
                        {


                            monsterUnlocked = true;
                            traitButtonImage.color = new Color(1, 1, 1, 1);
                            if (isLocked == true)
                            {
                                newButton.interactable = true;
                            }
                            // Child 3 of a matched row is hidden; unmatched rows show it again
                            // below.
                            newestTab.transform.GetChild(3).gameObject.SetActive(false);
                            addTraitButton.gameObject.SetActive(characterCreationUI.gameObject.activeSelf);

                        }
                        
                    }
                    // While a new game is being set up, monster-locked traits count as locked. The
                    // own-traits list then forces them unlocked, because that check runs second.
                    if (database.initiatingNewGame)
                    {
                        monsterUnlocked = false;
                    }
                    if (!buyList)
                    {
                        monsterUnlocked = true;
                    }
                    // Locked rows are drawn at 30% alpha, and the add-trait button is hidden.
                    if (!monsterUnlocked)
                    {
                        traitButtonImage.color = new Color(1, 1, 1, .3f);
                        newestTab.transform.GetChild(3).gameObject.SetActive(true);
                        traitNameText.text = trait.displayName;
                        traitDetailText.text = trait.traitInfo;
                        addTraitButton.gameObject.SetActive(false);
                    }



                }
                else
                {
                    // Traits with no monster lock show the add-trait button only while the
                    // character creation UI is active.
                    addTraitButton.gameObject.SetActive(characterCreationUI.gameObject.activeSelf);
                }
                if (isLocked)
                {
                    Tracker.ST.database.usableList.Add(i);
                }

            }

            // top and bot end up as the first and last rows still active, because hidden
            // restricted rows are skipped.
            GameObject top = null;
            GameObject bot = null;
            for (int i = 0; i < newSkillsTabHolder.transform.childCount; i++)
            {
                if (newSkillsTabHolder.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    if (!top)
                    {
                        top = newSkillsTabHolder.transform.GetChild(i).gameObject;
                    }
                    bot = newSkillsTabHolder.transform.GetChild(i).gameObject;
                }
            }

            // World positions are saved before the content size changes and restored afterwards,
            // so resizing the panel does not shift the rows.
            List<Vector3> tabsOldPosition = new List<Vector3>();
            for (int i = 0; i < newSkillsTabHolder.transform.childCount; i++)
            {
                tabsOldPosition.Add(newSkillsTabHolder.transform.GetChild(i).transform.position);
            }

            // Spacing comes from the anchored y values of the first two children, and the content
            // gets 5 spacings of padding. With a spacing of 50, top at 0 and bot at -500, the
            // height is 500 + 250 = 750.
            float distanceBetweenEachTab = newSkillsTabHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y
                - newSkillsTabHolder.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition.y;
            float pixelDistanceBetweenEachContent = distanceBetweenEachTab * 5;


            contentPanelRect.sizeDelta = new Vector2(contentPanelRect.sizeDelta.x, top.GetComponent<RectTransform>().anchoredPosition.y - bot.GetComponent<RectTransform>().anchoredPosition.y + (pixelDistanceBetweenEachContent));
            for (int i = 0; i < tabsOldPosition.Count; i++)
            {
                newSkillsTabHolder.transform.GetChild(i).transform.position = tabsOldPosition[i];
            }



            // The first new row is selected. The clamp keeps the index within the new rows, and
            // element [1] of the split name is the trait's actualName.
            traitIndex = 0;
            string[] traitname = newSkillsTabHolder.transform.GetChild(Mathf.Clamp(traitIndex + totalChilds, 0, traitList.Count - 1 + totalChilds)).transform.GetChild(0).name.Split('_');
            TraitBase trait0 = Parser.GetTraitBase(traitList,traitname[1]);
            database.startingTrait = trait0;
            // Setting the EventSystem selection gives controller navigation a starting row.
            EventSystem.current.SetSelectedGameObject(newSkillsTabHolder.transform.GetChild(Mathf.Clamp(traitIndex + totalChilds, 0, traitList.Count - 1 + totalChilds)).transform.GetChild(0).gameObject);
            if (traitList.Count > 0)
            {
                // The selected row's name is tinted gold (250, 201, 96).
                newSkillsTabHolder.transform.GetChild(Mathf.Clamp(traitIndex + totalChilds, 0, traitList.Count - 1 + totalChilds)).GetChild(2).GetComponent<Text>().color = new Color(250f / 255f, 201f / 255f, 96f / 255f);
            }
            
            FetchTraitInfo();
            skillDescriptionBoxText.text = trait0.traitInfo;
            primaryDetailText.text = trait0.traitDetail;
            // Child 5 is usable only outside character creation, and child 6 is always switched
            // off here.
            upperSkillLeftInterface.transform.GetChild(5).GetComponent<Button>().interactable = !characterCreationUI.activeSelf;
            upperSkillLeftInterface.transform.GetChild(6).GetComponent<Button>().interactable = false;
            Tracker.ST.gameVariables.tutorialObject = database.selectTraitButton.gameObject;
            // The selected trait is unlocked without a monster lock, or, as the rows test it, when
            // a known monster of a known species carries the lock's name.
            monsterUnlocked = trait0.lockedByMonster == "";
            for (int i = 0; i < database._knownMonsters.Count; i++)
            {
                if (!database.initiatingNewGame && database._knownMonsters[i].monsterName.Contains(trait0.lockedByMonster) && Mathf.Abs(database._knownMonsters[i].monsterName.Length - trait0.lockedByMonster.Length) <= 4 && generateMonsterRoster.GetSpeciesKnown(database._knownMonsters[i].monsterName))
                {
                    monsterUnlocked = true;
                }
            }

            // The buy button needs the buy list, an unlocked first trait and a scene whose name
            // does not start with "menu".
            buySkillButton.gameObject.SetActive(buyList && monsterUnlocked && !SceneController.sceneController.sceneName.StartsWith("menu"));
            traitReturnButton.gameObject.SetActive(buyList);
            traitReturnButton.transform.parent.gameObject.SetActive(!Tracker.ST.database.initiatingNewGame);
            // The skills back button shows only outside the menu scene and while the trait return
            // button is hidden.
            skillsBackButton.gameObject.SetActive(!SceneController.sceneController.inMenu && !traitReturnButton.gameObject.activeSelf);
            buyAbilitiesButton.gameObject.SetActive(false);
            Tracker.ST.database.SetTraitsHighlightButtons();
        }



        
    }



    /// <summary>
    /// Unlike the other tab toggles, this one does not check shopping, and it only flips its flag
    /// and clears the others before ToggleAllTabs.
    /// </summary>
    public void ToggleCombatResolution()
    {
        if (sceneController.disableAllClicking)
        {
            return;
        }
        Destroy(newMonster);
        combatResolutionToggle = !combatResolutionToggle;
        settingsToggle = false;
        creditsToggle = false;
        recipesToggle = false;
        formationToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        questsToggle = false;
        giveItemToggle = false;


        ToggleAllTabs();
    }

    /// <summary>
    /// Refused while shopping. It fills the monster stat boxes after the tabs are switched, clears
    /// pending pop-ups and plays menu sound 44 at half the master volume.
    /// </summary>
    public void ToggleMonsterStatistics()
    {
        if (sceneController.disableAllClicking || shopping)
        {
            return;
        }


        Destroy(newMonster);

        monsterStatisticsToggle = !monsterStatisticsToggle;
        inventoryToggle = false;
        print("turning Off 2");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        recipesToggle = false;
        formationToggle = false;
        skillsPanelToggle = false;
        questsToggle = false;
        giveItemToggle = false;


        skillSelectionMenu.SetActive(false);
        achievementElements[0].SetActive(false);
        ToggleAllTabs();



        FillMonsterStatBoxes();

        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[44], .5f * Tracker.ST.settingsController.masterSoundVolume);

    }

    /// <summary>
    /// After ToggleAllTabs, whichever quest view is active is refilled: the single-quest boxes take
    /// priority over the full list.
    /// </summary>
    public void ToggleQuests()
    {
        if (sceneController.disableAllClicking || shopping)
        {
            return;
        }
        achievementElements[0].SetActive(false);
        Destroy(newMonster);

        questsToggle = !questsToggle;
        inventoryToggle = false;
        print("turning Off 3");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        recipesToggle = false;
        formationToggle = false;
        skillsPanelToggle = false;
        monsterStatisticsToggle = false;
        giveItemToggle = false;


        skillSelectionMenu.SetActive(false);
        ToggleAllTabs();

        if (individualQuestDisplay.activeSelf)
        {
            FillQuestBoxes();
        }
        else if (allQuestsDisplay.activeSelf)
        {
            FillQuestList();
        }




        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[45], .5f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Sets the recipe panel children for standalone use: list child 0 is shown, child 1 is hidden,
    /// and detail children 0–1 are shown while 2–4 are hidden. The brewing variant uses the
    /// opposite layout.
    /// </summary>
    public void ToggleRecipes()
    {
        if (sceneController.disableAllClicking || shopping)
        {
            return;
        }
        achievementElements[0].SetActive(false);
        Destroy(newMonster);
        recipeBackButton.SetActive(true);
        recipesToggle = !recipesToggle;
        allRecipeDisplay.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(true);
        allRecipeDisplay.transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(false);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(true);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(true);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(2).gameObject.SetActive(false);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(3).gameObject.SetActive(false);
        allRecipeDisplay.transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(false);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(4).gameObject.SetActive(false);

        inventoryToggle = false;
        print("turning Off 4");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        formationToggle = false;
        monsterStatisticsToggle = false;
        questsToggle = false;
        giveItemToggle = false;


        skillSelectionMenu.SetActive(false);
        ToggleAllTabs();


        // Both recipe views are checked on their own, so both are filled if both are active.
        if (individualRecipeDisplay.activeSelf)
        {
            FillRecipeBoxes();
        }
        if (allRecipeDisplay.activeSelf)
        {
            FillRecipeList();
        }

        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }

        // The movement joystick is hidden, and the interaction joystick and its disc are hidden
        // unless the interaction joystick is in use.
        joyStick.SetActive(false);
        if (!interactionJoystick.interactionJoystickInUse)
        {
            iaJoyStick.SetActive(false);
            if (interactionJoystick != null)
            {
                interactionJoystick.buttonDisc.gameObject.SetActive(false);
            }
        }
        print("End of Toggle Recipes");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[46], .5f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Opened from brewing: it skips the shopping check and ToggleAllTabs, sets recipeUIElements
    /// straight from the new flag, and flips giveItemsHolder. The list is always refilled.
    /// </summary>
    public void ToggleRecipesWithinBrew()
    {
        if (sceneController.disableAllClicking)
        {
            return;
        }
        Destroy(newMonster);

        recipesToggle = !recipesToggle;
        allRecipeDisplay.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
        allRecipeDisplay.transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(true);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(0).gameObject.SetActive(false);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(false);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(2).gameObject.SetActive(true);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(3).gameObject.SetActive(true);
        individualRecipeDisplay.transform.GetChild(0).transform.GetChild(4).gameObject.SetActive(true);

        inventoryToggle = false;
        print("turning Off 5");
        displayInventory = false;
        settingsToggle = false;
        creditsToggle = false;
        skillsPanelToggle = false;
        formationToggle = false;
        monsterStatisticsToggle = false;


        giveItemToggle = false;
        skillSelectionMenu.SetActive(false);

        foreach (GameObject gO in recipeUIElements)
        {
            gO.SetActive(recipesToggle);
        }
        giveItemsHolder.gameObject.SetActive(!giveItemsHolder.gameObject.activeSelf);
        

        FillRecipeList();

        if (individualRecipeDisplay.activeSelf)
        {
            FillRecipeBoxes();
        }
        
        foreach (Transform child in Tracker.ST.gameVariables.popUpHolder)
        {
            Destroy(child.gameObject);
        }
        recipeBackButton.SetActive(false);


        // Brew buttons are appended to the joystick navigation list. When recipes close during
        // brewing, brew highlights are restored and statsLineUp[7] is shown.
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.brewButtons);
        if (!recipeUIElements[0].activeSelf && brewing)
        {
            SceneController.sceneController.brewController.SetBrewHighlightButtons();
            statsLineUp[7].SetActive(true);
        }
        else
        {
            statsLineUp[7].SetActive(false);
        }

    }


    /// <summary>
    /// Camping can be toggled only outside combat.
    /// </summary>
    public void ToggleCampingUI()
    {
        if (!sceneController.inCombat)
        {
            campingToggle = !campingToggle;

            ToggleAllTabs();
        }
     }



    /// <summary>
    /// While swapping, the previous name comes from the party member at itemToSwap1's slot index.
    /// Otherwise the selected object's name is split on '_', and its third part is a 1-based slot
    /// number: a name whose third part is 2 selects partyMembers[1].
    /// </summary>
    public void GetPlayerName()
    {
        print("Getting Player Name");

        if (swappingCharacters)
        {
            previousCharacterName = partyController.partyMembers[ui_playerSlots.IndexOf(itemToSwap1)].name;
            currentCharacterName = currentCharacter.name;
        }
        else
        {
            string name = EventSystem.current.currentSelectedGameObject.name;
            string[] nameParts = name.Split('_');
            print("TESTING 1: " + name);

            // A name with fewer than three parts falls back to the first party member.
            if (nameParts.Length < 3)
            {
                currentCharacter = partyController.partyMembers[0];
                currentCharacterName = currentCharacter.name;
                characterStats = currentCharacter.GetComponent<EntityStats>();
            }
            else
            {
                int slotNumber = -1;
                // A failed parse leaves slotNumber at 0, so the range check sends it to the first party
                // member as well.
                int.TryParse(nameParts[2], out slotNumber);
                // Slots outside 1 to the party size also fall back to the first member.
                if (slotNumber < 1 || slotNumber > partyController.partyMembers.Count)
                {
                    currentCharacter = partyController.partyMembers[0];
                    currentCharacterName = currentCharacter.name;
                    characterStats = currentCharacter.GetComponent<EntityStats>();
                }
                else
                {
                    currentCharacter = partyController.partyMembers[int.Parse(nameParts[2]) - 1];
                    currentCharacterName = currentCharacter.name;
                    characterStats = currentCharacter.GetComponent<EntityStats>();
                }

            }
            print(currentCharacterName);
            print(currentCharacter);
        }
        // The highlighter is placed in both branches, after the current character is chosen.
        PlaceCharacterHighlighter();
    }

}
