/*
 * Drives the skills-side menus of the UI. It covers the search-focus dropdown, switching the panel
 * to spells or abilities, building the list of abilities to pick, and scrolling that list.
 * SearchOption turns the dropdown index into six party spot weights, then runs a manual search if
 * its cooldown has run out. ToggleSpells and ToggleAbilities reset the same shared panels and mode
 * flags before handing over to ToggleCombatSkills. ToggleAddSkillsMenu rebuilds the ability tiles
 * under newSkillsTabHolder, chains them for controller navigation and sizes the holder to fit.
 * MoveSkillHolder and MoveStopSkillHolder each keep at most one running coroutine by storing and
 * stopping the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Returns with the dropdown untouched during a cutscene with combat or while the scroll
    /// controller is active. During dialogue, or with a stash open, it only sets the dropdown back
    /// to 6, the same value every completed call ends on.
    /// </summary>
    public void SearchOption()
    {
        if((SceneController.sceneController.cutsceneWithCombat))
        {
            return;
        }

        if (Tracker.ST.uiController.scrollController.gameObject.activeSelf)
        {
            return;
        }

        if (SceneController.sceneController.dialogueOpen)
        {
            searchDropdown.value = 6;
            return;
        }

        if (Tracker.ST.uiController.stashIsOpen)
        {
            searchDropdown.value = 6;
            return;
        }


        // Indices 0 to 5 each set exactly one spot weight to 10 and the other five to 0. For
        // example, 2 gives spotMonsters 10 and the rest 0. Each branch shows a popup offset below
        // the player by canvasScale times dpiValue and plays menuSounds[43]. Any other value, 6
        // included, changes no weights but still goes on to the search step.
        var values = searchDropdown.value;
        print(values);
        if (values == 0)
        {
            partyController.spotItems = 0f;
            partyController.spotOre = 10f;
            partyController.spotIngredients = 0f;
            partyController.spotMonsters = 0f;
            partyController.spotSecrets = 0f;
            partyController.spotTraps = 0f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Ore", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        } 
        else if (values == 1)
        {
            //gather
            partyController.spotItems = 0f;
            partyController.spotOre = 0f;
            partyController.spotIngredients = 10f;
            partyController.spotMonsters = 0f;
            partyController.spotSecrets = 0f;
            partyController.spotTraps = 0f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Ingredients", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        }
        else if (values == 2)
        {
            //monsters
            partyController.spotItems = 0f;
            partyController.spotOre = 0f;
            partyController.spotIngredients = 0f;
            partyController.spotMonsters = 10f;
            partyController.spotSecrets = 0f;
            partyController.spotTraps = 0f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Monsters", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        } else if (values == 3)
        {
            //secrets
            partyController.spotItems = 0f;
            partyController.spotOre = 0f;
            partyController.spotIngredients = 0f;
            partyController.spotMonsters = 0f;
            partyController.spotSecrets = 10f;
            partyController.spotTraps = 0f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Secrets", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        } else if (values == 4)
        {
            //items
            partyController.spotItems = 10f;
            partyController.spotOre = 0f;
            partyController.spotIngredients = 0f;
            partyController.spotMonsters = 0f;
            partyController.spotSecrets = 0f;
            partyController.spotTraps = 0f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Items", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else if (values == 5)
        {
            partyController.spotItems = 0f;
            partyController.spotOre = 0f;
            partyController.spotIngredients = 0f;
            partyController.spotMonsters = 0f;
            partyController.spotSecrets = 0f;
            partyController.spotTraps = 10f;
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Focusing on Traps", Tracker.ST.player.transform, new Vector3(0f, -1f * canvasScale * Tracker.ST.settingsController.dpiValue, 0f), 2, 0.75f, Color.yellow, Color.black, true, false, 0f, false, 0, true));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[43], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }

        //Back to manual search           
        if (sceneController.playerController.manualSearchTicker <= 0f)
        {            
            // The attempted flags are cleared before the spot checks run, so the checks see every
            // nearby secret as not yet attempted.
            foreach (SecretController s in sceneController.nearbySecretController)
            {
                s.thisSecret.attempted = false;
            }

            print("Searching");
            // Secrets are checked before enemies. Both run only inside this cooldown branch.
            sceneController.playerController.SecretsSpotCheck();
            sceneController.playerController.EnemySpotCheck();
            sceneController.playerController.manualSearchTicker = 15f;
        }
        else
        {
            print("Too soon to search again");
        }

        // Reset on every path that gets this far, whether or not a search ran.
        searchDropdown.value = 6;
    }

    /// <summary>
    /// Switches the panel into spells mode. If a UI object is selected and has children, its first
    /// child becomes the tutorial object. The rest of the method clears damage icons, hides the
    /// level, stat, trait and stash panels, and clears the trait and ability-browsing flags.
    /// </summary>
    public void ToggleSpells()
    {
        if (EventSystem.current.currentSelectedGameObject)
        {
            if (EventSystem.current.currentSelectedGameObject.transform.childCount > 0)
            {
                Tracker.ST.gameVariables.tutorialObject = EventSystem.current.currentSelectedGameObject.transform.GetChild(0).gameObject;
            }
        }
        foreach (Transform icon in damageIconHolder)
        {
            Destroy(icon.gameObject);
        }
        toNextLevelBox.transform.parent.gameObject.SetActive(false);
        maxLevelBox.transform.parent.gameObject.SetActive(false);

        buyAbilitiesButton.gameObject.SetActive(false);
        // Hides the last entry of statsLineUp, so the list must hold at least one element.
        statsLineUp[statsLineUp.Count - 1].SetActive(false);
        addOrRemoveASButton.gameObject.SetActive(false);
        skillInfoButton.SetActive(false);
        lookingAtTraits = false;
        buyingTraits = false;
        lookingAtNewAbilities = false;
        skillSelectionMenu.SetActive(false);
        readButton.SetActive(false);
        noteController.CloseScroll();
        print("turning Off 9");
        displayInventory = false;
        // The display flags are set before ToggleCombatSkills is called, so that call runs with
        // spells as the only active mode.
        displaySpells = true;
        displayAbilities = false;
        displaySkills = false;
        Destroy(itemHighlighter);
        Destroy(availabilityHighlighter);
        ToggleCombatSkills();
        skillNameBoxText.text = "";
        abilityLevelBoxText.text = "";
        skillCostBoxText.text = "";
        // Unlike ToggleAbilities, this leaves skillInformationBoxText as it was and only labels
        // the header.
        skillTypeBoxText.text = "Spells";
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        quickSlotGroup.SetActive(true);
        tierInfo.transform.parent.gameObject.SetActive(false);

        // Every child of spellsButton is destroyed. ToggleAbilities leaves its own button's
        // children alone.
        foreach (Transform icon in spellsButton.transform)
        {
            Destroy(icon.gameObject);
        }
        if (currentStashC && currentStashC.stashBase.open)
        {
            CloseStash();
        }
        // displaySpells was set true above, so this sound plays on every call.
        if (displaySpells)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[31], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
        }

        // Dismiss buttons are hidden in both the spells and abilities modes.
        partyController.ShowDismissButtons(false);
    }

    /// <summary>
    /// Mirrors ToggleSpells for abilities, with a few differences. The tutorial object is the
    /// selected object's second child, used only when it has more than one child.
    /// buyAbilitiesButton is shown. skillInformationBoxText is cleared.
    /// </summary>
    public void ToggleAbilities()
    {
        if (EventSystem.current.currentSelectedGameObject)
        {
            if (EventSystem.current.currentSelectedGameObject.transform.childCount > 1)
            {
                Tracker.ST.gameVariables.tutorialObject = EventSystem.current.currentSelectedGameObject.transform.GetChild(1).gameObject;
            }
        }
        foreach (Transform icon in damageIconHolder)
        {
            Destroy(icon.gameObject);
        }
        toNextLevelBox.transform.parent.gameObject.SetActive(false);
        maxLevelBox.transform.parent.gameObject.SetActive(false);

        // This is the one visible difference from spells mode: the buy-abilities button is shown
        // here and hidden there.
        buyAbilitiesButton.gameObject.SetActive(true);
        statsLineUp[statsLineUp.Count - 1].SetActive(false);
        addOrRemoveASButton.gameObject.SetActive(false);
        skillInfoButton.SetActive(false);
        lookingAtTraits = false;
        buyingTraits = false;
        lookingAtNewAbilities = false;
        skillSelectionMenu.SetActive(false);
        readButton.SetActive(false);
        noteController.CloseScroll();
        print("turning Off 10");
        displayInventory = false;
        displaySpells = false;
        displayAbilities = true;
        displaySkills = false;
        Destroy(itemHighlighter);
        Destroy(availabilityHighlighter);
        ToggleCombatSkills();
        skillNameBoxText.text = "";
        abilityLevelBoxText.text = "";
        skillCostBoxText.text = "";
        skillInformationBoxText.text = "";
        skillTypeBoxText.text = "Abilities";
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        quickSlotGroup.SetActive(true);
        tierInfo.transform.parent.gameObject.SetActive(false);
        if (currentStashC && currentStashC.stashBase.open)
        {
            CloseStash();
        }
        // displayAbilities was just set true, so the sound plays on every call.
        if (displayAbilities)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[31], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
        }

        partyController.ShowDismissButtons(false);
    }

    /// <summary>
    /// Rebuilds the ability picker. When starterTraits is true, it lists startingAbilityOptions,
    /// each followed by the ability it gives, and shows the select-ability buttons. Otherwise it
    /// lists upgradeAbilities. Each name becomes a tile placed one offset below the last. The
    /// holder is then resized to the tiles, the first new tile is selected and described, and the
    /// joystick list and highlighter are set up.
    /// </summary>
    public void ToggleAddSkillsMenu(bool starterTraits)
    {
        foreach (Transform icon in damageIconHolder)
        {
            Destroy(icon.gameObject);
        }

        Tracker.ST.buttonLocManager.ReplaceSkillsPanelForIOS();

        var skillBoxRect = newSkillsTabHolder.GetComponent<RectTransform>();
        // The holder is collapsed to a height of 1 here and resized to fit the new tiles further
        // down.
        skillBoxRect.sizeDelta = new Vector2(skillBoxRect.sizeDelta.x, 1f);
        unlockTraitsText.transform.parent.gameObject.SetActive(false);
        EmtpySkillLocks();
        displayInventory = false;
        displaySpells = false;
        displayAbilities = false;
        displaySkills = false;
        // These buttons follow starterTraits for now. Outside the menu scene they are hidden again
        // near the end of the method.
        for (int i = 0; i < Tracker.ST.database.selectAbilityButtons.Count; i++)
        {
            Tracker.ST.database.selectAbilityButtons[i].SetActive(starterTraits);
        }
        Tracker.ST.gameVariables.abilityMenuOpen = true;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = true;
        traitReturnButton.transform.parent.gameObject.SetActive(false);
        buyAbilitiesButton.gameObject.SetActive(true);

        newSkillsTabHolder.transform.position = menuStartPosition;
        menuPosition = menuStartPosition;

        GameObject skillChoiceObject = skillChoiceTemplate.gameObject;
        // Measures the vertical gap between the template's children 3 and 4, because the
        // comparison point keeps child 3's x and takes child 4's y. For example, y values of 200
        // and 160 give 40, and the tile offset below becomes 50.
        float movementFactor = Vector2.Distance(skillChoiceObject.transform.GetChild(3).transform.position, new Vector2(skillChoiceObject.transform.GetChild(3).transform.position.x, skillChoiceObject.transform.GetChild(4).transform.position.y));
        skillDetailPanel.gameObject.SetActive(false);
        traitDetailButton.gameObject.SetActive(false);

        lookingAtTraits = false;
        lookingAtNewAbilities = true;

        // Only a character already in the party is marked as having seen its ability points and
        // gets its indicator hidden. The indicator is picked by the index Parser returns for the
        // character's name.
        if (characterStats && characterStats.heroBase != null)
        {
            if (partyController.allCharacterStats.Contains(characterStats))
            {
                characterStats.heroBase.sawAbilityPoints = true;
                int thisIndex = Parser.GetHeroIndex(characterStats.name);
                ui_abilityIndicators[thisIndex].SetActive(false);
            }
        }

        buySkillBackButton.enabled = true;
        buySkillBackButton.GetComponent<Image>().enabled = true;

        skillSelectionMenu.SetActive(true);

        Vector3 startingPosition = skillChoiceTemplate.position;
        float width = upperLeftButtons[0].GetComponent<RectTransform>().rect.width;
        // Child 4 of the menu's first child. Its buttons are switched on and off once the list is
        // built.
        GameObject selectedButton = skillSelectionMenu.transform.GetChild(0).transform.GetChild(4).gameObject;
        float offset = movementFactor * 1.25f;

        buySkillButton.gameObject.SetActive(false);
        skillDetailButton.gameObject.SetActive(false);
        // Counted before the loop below. Destroy is deferred to the end of the frame, so the old
        // tiles still sit first in the hierarchy during this call, and the new tiles are appended
        // after them. They are also deactivated, so the activeInHierarchy and activeSelf checks
        // further down skip them.
        int skillChildCount = newSkillsTabHolder.transform.childCount;
        foreach (Transform child in newSkillsTabHolder)
        {
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        List<string> abilitiesToInstantiate = new List<string>();
        bool pickingSecondaryWeapon = false;
        if (starterTraits)
        {
            abilitiesToInstantiate = new List<string>();
            abilitiesToInstantiate.AddRange(Tracker.ST.gameVariables.startingAbilityOptions);
            pickingSecondaryWeapon = true;

            // Walks backwards so that inserting at i + 1 never shifts an entry still to be
            // visited. For example, with [A, B] where A gives X: i = 1 leaves B alone, then i = 0
            // inserts X, giving [A, X, B]. Inserted names are not expanded again.
            for (int i = abilitiesToInstantiate.Count - 1; i > -1; i--)
            {
                AbilityBase thisAbility = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, abilitiesToInstantiate[i]);
                if (thisAbility.givesAbility != null && thisAbility.givesAbility != "")
                {
                    abilitiesToInstantiate.Insert(i + 1, thisAbility.givesAbility);
                }
            }
        }
        else
        {
            // In this mode the list is upgradeAbilities itself, not a copy. Nothing below changes
            // it.
            abilitiesToInstantiate = Tracker.ST.gameVariables.upgradeAbilities;
        }

        // Builds a vertical navigation chain. Each tile's upButton is the previous tile, and the
        // previous tile's downButton is this one. The first tile gets no upButton from this loop.
        ButtonTile lastButton = null;

        for (int i = 0; i < abilitiesToInstantiate.Count; i++)
        {
            AbilityBase thisAb = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, abilitiesToInstantiate[i]);
            GameObject newAbilityChoice = null;
            // In starter mode, an entry whose givesAbility is the empty string uses the secondary
            // template. All other entries use the normal template.
            if (thisAb.givesAbility == "" && pickingSecondaryWeapon)
            {
                newAbilityChoice = Instantiate(secondarySkillChoiceTemplate.gameObject, startingPosition, Quaternion.identity);

            }
            else
            {
                newAbilityChoice = Instantiate(skillChoiceTemplate.gameObject, startingPosition, Quaternion.identity);
            }
            ButtonTile thisTile = newAbilityChoice.transform.GetChild(0).GetComponent<ButtonTile>();
            if (thisTile && lastButton)
            {
                thisTile.upButton = lastButton;
                lastButton.downButton = thisTile;
            }
            if (thisTile)
            {
                lastButton = thisTile;
            }
            newAbilityChoice.transform.SetParent(newSkillsTabHolder);
            newAbilityChoice.transform.localScale = Vector3.one;
            newAbilityChoice.transform.position = startingPosition;
            // The tile's child 0 gets a sprite from Resources "Abilities/<name>" and the name
            // "NewAbility_<name>". That name is split on '_' further down to recover the ability,
            // and StopSkillsHolderScrolling matches its prefix.
            newAbilityChoice.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + abilitiesToInstantiate[i]);
            newAbilityChoice.transform.GetChild(0).name = "NewAbility_" + abilitiesToInstantiate[i];

            newAbilityChoice.transform.GetChild(2).GetComponent<Text>().text = thisAb.skill_Text;

            // An entry blocks buying if it is humanoid-only and the character is an animal, if it
            // is animal-only and the character is not, or if the character already owns it. Owned
            // abilities are also tinted #FAC960. buySkillButton is a single shared button, so one
            // such entry leaves it non-interactable, and this method never sets it back.
            if ((thisAb.pickableOnlyByHumanoids && characterStats.isAnimal) || (thisAb.pickableOnlyByAnimals && !characterStats.isAnimal) || Parser.FindAbility(characterStats.skillsHolder.myAbilities, abilitiesToInstantiate[i]))
            {
                if (Parser.FindAbility(characterStats.skillsHolder.myAbilities, abilitiesToInstantiate[i]))
                {
                    newAbilityChoice.transform.GetChild(2).GetComponent<Text>().text = "<color=#FAC960>" + thisAb.skill_Text + "</color>";
                }
                buySkillButton.interactable = false;
            }

            newAbilityChoice.SetActive(true);
            // Each following tile is placed offset lower in world y than the previous one.
            startingPosition[1] -= offset;
        }

        GameObject bottomButton = null;
        GameObject topButton = null;
        // bottomButton ends as the first active child, which is the first new tile and the highest
        // on screen. topButton ends as the last active child.
        for (int i = 0; i < newSkillsTabHolder.transform.childCount; i++)
        {
            if (newSkillsTabHolder.transform.GetChild(i).gameObject.activeInHierarchy)
            {
                if (!bottomButton)
                {
                    bottomButton = newSkillsTabHolder.transform.GetChild(i).gameObject;
                }
                topButton = newSkillsTabHolder.transform.GetChild(i).gameObject;
            }
        }

        // Resizing the holder's rect can move its children, so their world positions are saved
        // here and put back after the resize.
        List<Vector3> savedPositions = new List<Vector3>();
        for (int i = 0; i < newSkillsTabHolder.transform.childCount; i++)
        {
            savedPositions.Add(newSkillsTabHolder.transform.GetChild(i).transform.position);
        }
        // sizeAsk is five times the anchored-y gap between child 0 and child 1, so the holder
        // needs at least two children. The height is the first active tile's y minus the last
        // one's, plus sizeAsk. For example, a gap of 50 gives 250, and tiles at -25 and -225 give
        // 200 + 250 = 450.
        float sizeAsk = (newSkillsTabHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y - newSkillsTabHolder.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition.y) * 5f;
        skillBoxRect.sizeDelta = new Vector2(skillBoxRect.sizeDelta.x, bottomButton.GetComponent<RectTransform>().anchoredPosition.y - topButton.GetComponent<RectTransform>().anchoredPosition.y + sizeAsk);
        for (int i = 0; i < savedPositions.Count; i++)
        {
            newSkillsTabHolder.transform.GetChild(i).transform.position = savedPositions[i];
        }

        abilityIndex = 0;

        // Adding skillChildCount skips the old tiles still present this frame. For example, 3 old
        // tiles and 4 new ones give index 3, the first new tile. Element [1] of the split name is
        // the ability name.
        string[] objectName = newSkillsTabHolder.transform.GetChild(Mathf.Clamp(abilityIndex + skillChildCount, 0, abilitiesToInstantiate.Count - 1 + skillChildCount)).transform.GetChild(0).name.Split('_');
        AbilityBase thisAbility2 = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, objectName[1]);

        EventSystem.current.SetSelectedGameObject(newSkillsTabHolder.transform.GetChild(Mathf.Clamp(abilityIndex + skillChildCount, 0, abilitiesToInstantiate.Count - 1 + skillChildCount)).transform.GetChild(0).gameObject);
        // Colours the selected tile's text with the same gold (250, 201, 96) used for owned
        // abilities.
        newSkillsTabHolder.transform.GetChild(Mathf.Clamp(abilityIndex + skillChildCount, 0, abilitiesToInstantiate.Count - 1)).GetChild(2).GetComponent<Text>().color = new Color(250f / 255f, 201f / 255f, 96f / 255f, 1f);

        FetchAbilityInfo();
        skillDescriptionBoxText.text = thisAbility2.skill_Description;
        primaryDetailText.text = thisAbility2.skill_Detail;

        // On the fixed selection panel, child 5 is disabled, child 6 is enabled, and the panel's
        // own button is disabled with its image hidden.
        selectedButton.transform.GetChild(5).GetComponent<Button>().interactable = false;
        selectedButton.transform.GetChild(6).GetComponent<Button>().interactable = true;
        selectedButton.GetComponent<Button>().interactable = false;
        selectedButton.GetComponent<Image>().enabled = false;
        ColorSelectedButton(abilityButtonImage);

        if (displaySkills)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[31], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
        }

        //Dropdown ui tutorial for first traits
        Tracker.ST.gameVariables.tutorialObject = database.selectAbilitiesButton.gameObject;

        //Set joystick list
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>(Tracker.ST.buttonLists.skillSelectionButtons);
        // The joystick list starts as a copy of skillSelectionButtons, then adds child 0 of every
        // tile still active, which leaves out the old tiles deactivated above.
        for (int i = 0; i < newSkillsTabHolder.childCount; i++)
        {
            if (newSkillsTabHolder.GetChild(i).gameObject.activeSelf)
                Tracker.ST.uiJoystickController.objectsList.Add(newSkillsTabHolder.GetChild(i).GetChild(0).gameObject);
        }
        // The highlighter is aimed at the first new tile. It is only made visible for controller
        // or WASD input, but it is resized to its target either way.
        Tracker.ST.buttonHighlighter.myTarget = bottomButton.transform.GetChild(0).gameObject;
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

        // In the menu scene, the trait select button and the buy button are hidden. Elsewhere,
        // every select-ability button is hidden, even if starterTraits had shown it.
        if (SceneController.sceneController.inMenu)
        {
            Tracker.ST.database.selectTraitButton2.gameObject.SetActive(false);
            buySkillButton.gameObject.SetActive(false);
        }
        else
        {
            for (int i = 0; i < Tracker.ST.database.selectAbilityButtons.Count; i++)
            {
                Tracker.ST.database.selectAbilityButtons[i].SetActive(false);
            }
        }

        if (SceneController.sceneController.inMenu)
        {
            Tracker.ST.database.abilityBackButton.GetComponent<Image>().enabled = false;
            Tracker.ST.database.DisableSelectedAbilities();
        }
        // The skills back button appears only outside the menu scene.
        skillsBackButton.gameObject.SetActive(!SceneController.sceneController.inMenu);
    }



    /// <summary>
    /// skillCount is amountY times the number of active tiles, and the scroll step is its
    /// reciprocal. For example, 8 active tiles with amountY 1 give 0.125, and amountY -1 gives
    /// -0.125. No active tiles, or an amountY of 0, gives a float division by zero, which results
    /// in infinity.
    /// </summary>
    public void MoveSkillHolder(int amountY)
    {
        int skillCount = 0;

        for (int i = 0; i < newSkillsTabHolder.transform.childCount; i++)
        {
            if (newSkillsTabHolder.transform.GetChild(i).gameObject.activeInHierarchy)
            {
                skillCount += amountY;
            }
        }

        float verticalScrollAmount = 1f / skillCount;

        scrollSkillsHolder = true;        
        ScrollRect verticalBar = newSkillsTabHolder.transform.parent.parent.GetComponent<ScrollRect>();
        // If a move is still running, the scrollbar is first snapped back to lastSetSkillScroll
        // before the new move starts.
        if (skillsMoving)
        {
            verticalBar.verticalScrollbar.value = lastSetSkillScroll;
        }

        // The running move coroutine is stored, so it can be stopped here before a new one starts.
        // That keeps at most one running at a time.
        if (moveSkillsIE != null)
        {
            StopCoroutine(moveSkillsIE);
        }
        moveSkillsIE = MoveSkillsHolderIE2(verticalScrollAmount);
        StartCoroutine(moveSkillsIE);
    }

    /// <summary>
    /// Same single-instance pattern for the settling coroutine. The move coroutine is not stopped
    /// here. StopSkillsHolderScrolling only clears scrollSkillsHolder.
    /// </summary>
    public void MoveStopSkillHolder()
    {
        if (abilityMenuMoveStoper != null)
        {
            StopCoroutine(abilityMenuMoveStoper);
        }
        abilityMenuMoveStoper = StopSkillsHolderScrolling();
        StartCoroutine(abilityMenuMoveStoper);
    }
    public IEnumerator StopSkillsHolderScrolling()
    {
        print("STOP SKILLS HOLDER IE");
        scrollSkillsHolder = false;

        ScrollRect thisBar = newSkillsTabHolder.transform.parent.parent.GetComponent<ScrollRect>();

        bool endLoop = false;

        // Loops while the holder is more than 0.01 from menuPosition vertically. When the
        // scrollbar sits at 0 or 1, endLoop is set, but it is only tested at the next check, so
        // one more step still runs first.
        while (newSkillsTabHolder.transform.position != menuPosition && Mathf.Abs(newSkillsTabHolder.transform.position.y - menuPosition.y) > .01f && !endLoop)
        {
            if (thisBar.verticalScrollbar.value <= 0f)
            {
                endLoop = true;
            }
            else if (thisBar.verticalScrollbar.value >= 1f)
            {
                endLoop = true;
            }

            // Closes a share of the remaining gap on each step. At 60 frames per second, 10 times
            // unscaledDeltaTime is about 0.17, so about a sixth of the distance. Unscaled time
            // keeps the motion going when timeScale is 0.
            newSkillsTabHolder.transform.position = Vector3.Lerp(newSkillsTabHolder.transform.position, menuPosition, 10f * Time.unscaledDeltaTime);

            // The wait is real time, so it is not affected by timeScale either.
            yield return new WaitForSecondsRealtime(.01f * Time.deltaTime);
            // After each step the highlighter is refitted. If it targets a trait or new-ability
            // tile and has moved past the top barrier, yAxis is set to -1. Past the bottom
            // barrier, yAxis is set to 1. Either way MoveInMenus is then called. A missing barrier
            // skips its check.
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, false);
            if (Tracker.ST.buttonHighlighter.gameObject.activeSelf && Tracker.ST.buttonHighlighter.myTarget)
            {
                if (Tracker.ST.buttonHighlighter.myTarget.name.StartsWith("Trait_") || Tracker.ST.buttonHighlighter.myTarget.name.StartsWith("NewAbility_"))
                {
                    if (Tracker.ST.uiJoystickController.topScrollBarrier && Tracker.ST.buttonHighlighter.gameObject.transform.position.y > Tracker.ST.uiJoystickController.topScrollBarrier.position.y)
                    {
                        Tracker.ST.uiJoystickController.yAxis = -1f;
                        Tracker.ST.uiJoystickController.MoveInMenus();
                    }
                    else if (Tracker.ST.uiJoystickController.botScrollBarrier && Tracker.ST.buttonHighlighter.gameObject.transform.position.y < Tracker.ST.uiJoystickController.botScrollBarrier.position.y)
                    {
                        Tracker.ST.uiJoystickController.yAxis = 1f;
                        Tracker.ST.uiJoystickController.MoveInMenus();
                    }
                }
            }

        }
    }
}
