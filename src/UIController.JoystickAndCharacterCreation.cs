/*
 * Drives the on-screen joysticks and the character sheet tabs, and runs the stat, trait and
 * ability steps of character creation. The joystick methods all start from the same guards (the
 * DIF being active, clicking being disabled, camping), then write the stored visibility flag to
 * the joystick images. ToggleAllTabs is the main refresh: it pushes each tab's toggle flag onto
 * its element group and then repopulates whichever inventory view is chosen. Stat edits keep three
 * things in step: the digit text in each stat row, a matching `temp` field set by reflection, and
 * the `statPoints` pool that gates the accept button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour {
    /// <summary>
    /// Uses a white tint, so only the alpha changes; the joystick base and its first child are set
    /// to the same value so they fade together.
    /// </summary>
    public void JoystickToggleAlpha(float myVisiblity) {
        fixedJoystick.GetComponent<Image>().color = new Color(1, 1, 1, myVisiblity);
        fixedJoystick.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, myVisiblity);
    }

    /// <summary>
    /// Each guard returns before any image is touched, so while the DIF is active, clicking is
    /// disabled or camping is on, the joystick images keep their current state.
    /// </summary>
    public void JoystickToggleVisibility(bool isOn) {
        // dont interfere with the DIF!
        if (inputController.gameObject.activeSelf) { return; }
        // disable during targetting cutscene
        if (SceneController.sceneController.disableAllClicking) { return; }
        // dont bother hiding if the camp failed
        if (Tracker.ST.toggleLight.camping) { return; }

        // Only the Image components are switched, not the GameObjects, so the joysticks stay
        // active and keep taking input while hidden.
        fixedJoystick.GetComponent<Image>().enabled = isOn;
        fixedJoystick.transform.GetChild(0).GetComponent<Image>().enabled = isOn;
        interactionJoystick.transform.GetChild(2).GetComponent<Image>().enabled = isOn;
    }

    /// <summary>
    /// With setOnly true the stored joyStickVisible flag is reapplied along with the opacity slider
    /// value. With setOnly false the flag is flipped first, and that flipped value becomes the
    /// saved preference.
    /// </summary>
    public void JoyStickButton(bool setOnly)
    {
        // dont interfere with the DIF!
        if (inputController.gameObject.activeSelf) { return; }
        // disable during targetting cutscene
        if (SceneController.sceneController.disableAllClicking) { return; }
        // dont bother hiding if the camp failed
        if (Tracker.ST.toggleLight.camping) { return; }
        // dont conflict with the dynamic thumbstick
        if (Tracker.ST.buttonLocManager.useDynamicThumbstick) {
            // While the dynamic thumbstick is in use, the images are forced on and the stored flag
            // is neither read nor changed.
            fixedJoystick.GetComponent<Image>().enabled = true;
            fixedJoystick.transform.GetChild(0).GetComponent<Image>().enabled = true;
            interactionJoystick.transform.GetChild(2).GetComponent<Image>().enabled = true;
            return;
        }


        // Runs before the flag is read, so the joystick GameObjects are activated (subject to
        // ToggleJoystick's own overrides) even when the images end up hidden below.
        ToggleJoystick(true);



        if (!setOnly) {
            // The flip is kept even when the early return below fires, so the preference reads as
            // visible while a window is open and is applied the next time this runs with setOnly
            // true.
            database._myVariables.joyStickVisible = !database._myVariables.joyStickVisible;

            // dont turn on the joystick if there is an a window open
            if (database._myVariables.joyStickVisible == true && (SceneController.sceneController.inCombat || stashIsOpen || Tracker.ST.toggleLight.camping || Tracker.ST.spellDetails.castingSpell || aMenuIsOpen || Tracker.ST.uiJoystickController.dropDownOpen)) {
                // Returns with the images in their previous state; this is the same set of
                // conditions that ToggleJoystick checks before forcing the interaction joystick
                // on.
                return;
            }
        }
        else {
            // A plain reapply of the saved state also brings back the opacity chosen on the
            // slider, which the toggle branch leaves alone.
            Tracker.ST.buttonLocManager.ChangeThumbstickOpacity(Tracker.ST.buttonLocManager.thumbstickOpacitySlider);
        }

        // All three images follow one flag, so the fixed joystick and the interaction joystick's
        // disc image are always shown or hidden together.
        fixedJoystick.GetComponent<Image>().enabled = database._myVariables.joyStickVisible;
        fixedJoystick.transform.GetChild(0).GetComponent<Image>().enabled = database._myVariables.joyStickVisible;
        interactionJoystick.transform.GetChild(2).GetComponent<Image>().enabled = database._myVariables.joyStickVisible;
    }

    /// <summary>
    /// Later steps override earlier ones, so the order matters. The inventory being open forces
    /// false. The interaction joystick follows only when it is not in use. If the main joystick is
    /// active, or no blocking window is open, the interaction joystick is forced on. Camping or an
    /// open dropdown switches everything off last, so that step always wins.
    /// </summary>
    public void ToggleJoystick(bool toggleValue) { // toggles main joystick & ia joystick
                                                   // disable during targetting cutscene
        if (SceneController.sceneController.disableAllClicking) { return; }
        // inventoryUIElements[0] is the check used across this file for whether the inventory is
        // open. While it is up, the main joystick cannot be turned on through this call.
        if (inventoryUIElements[0].activeSelf) { 
            toggleValue = false;
        }
        joyStick.SetActive(toggleValue);
        if (!interactionJoystick.interactionJoystickInUse) {
            iaJoyStick.SetActive(toggleValue);
            interactionJoystick.buttonDisc.transform.gameObject.SetActive(toggleValue);
        }

        // Reads activeSelf after SetActive, so this branch is taken exactly when toggleValue
        // survived the inventory check.
        if (joyStick.activeSelf) {
            iaJoyStick.SetActive(true);
            interactionJoystick.buttonDisc.transform.gameObject.SetActive(true);
        }

        if (!SceneController.sceneController.inCombat && !stashIsOpen && !Tracker.ST.toggleLight.camping && !Tracker.ST.spellDetails.castingSpell && !aMenuIsOpen && !Tracker.ST.uiJoystickController.dropDownOpen) {
            iaJoyStick.SetActive(true);
            interactionJoystick.buttonDisc.transform.gameObject.SetActive(true);
        }

        // Runs last so it overrides both forced-on branches above, for example when camping but
        // otherwise idle.
        if(Tracker.ST.toggleLight.camping || Tracker.ST.uiJoystickController.dropDownOpen) {
            joyStick.SetActive(false);
            iaJoyStick.SetActive(false);
            interactionJoystick.buttonDisc.transform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the character sheet to the stats page: the tertiary indicator, stats display and
    /// sheet inventory are shown, and the resist, skill, item and combat panels are hidden. statsUp
    /// and resistUp are set as a pair so only one of them is true.
    /// </summary>
    public void ToggleShowStats() {
        EmtpySkillLocks();

        statsUp = true;
        resistUp = false;
        secondaryIndicatorHolder.SetActive(false);
        tertiaryIndicatorHolder.SetActive(true);
        skillSelectionMenu.SetActive(false);
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        charStatsDisplay.SetActive(true);
        charResistDisplay.SetActive(false);
        sheetInventoryDisplay.SetActive(true);
        combatSkillsDisplay.SetActive(false);
        // Called after the panels are switched, so the boxes are filled while the stats display is
        // already active.
        FillStatBoxes();
        dupInventorySlots.transform.parent.gameObject.SetActive(false);
        duplicateOpen = false;
        characterNameBoxText.gameObject.SetActive(true);

        // Resets the expand icon on the last stats lineup entry to expandButtons[2], the same
        // sprite ToggleShowResist sets, so both pages leave that entry in one state.
        statsLineUp[statsLineUp.Count-1].transform.GetChild(1).GetComponent<Image>().sprite = expandButtons[2];
    }

    /// <summary>
    /// Mirrors ToggleShowStats but shows the resist display and the secondary indicator, and does
    /// not call EmtpySkillLocks.
    /// </summary>
    public void ToggleShowResist(string modsOrResist) {
        statsUp = false;
        resistUp = true;
        secondaryIndicatorHolder.SetActive(true);
        tertiaryIndicatorHolder.SetActive(false);
        skillSelectionMenu.SetActive(false);
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        charResistDisplay.SetActive(true);
        charStatsDisplay.SetActive(false);
        sheetInventoryDisplay.SetActive(true);
        combatSkillsDisplay.SetActive(false);
        FillStatBoxes();
        dupInventorySlots.transform.parent.gameObject.SetActive(false);
        duplicateOpen = false;
        characterNameBoxText.gameObject.SetActive(true);

        statsLineUp[statsLineUp.Count - 1].transform.GetChild(1).GetComponent<Image>().sprite = expandButtons[2];
    }

    /// <summary>
    /// Hides every other sheet panel and shows the combat skills group. Only the first two children
    /// of statIconHolder are hidden; any further children keep their state.
    /// </summary>
    public void ToggleCombatSkills() {
        skillSelectionMenu.SetActive(false);
        charStatsDisplay.SetActive(false);
        charResistDisplay.SetActive(false);
        sheetInventoryDisplay.SetActive(false);
        combatSkillsDisplay.SetActive(true);
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);

        combatGroup.SetActive(true);
        for (int c = 0; c < 2; c++) {
            statIconHolder.GetChild(c).gameObject.SetActive(false);
        }
        // The display flags are tested in a fixed priority (abilities, then spells, then skills),
        // so if more than one is set, only the first is populated. If none is set, nothing is
        // filled.
        if (displayAbilities) {
            PopulateAbilities();
        }
        else if (displaySpells) {
            PopulateSpells();
        }
        else if (displaySkills) {
            PopulateSkills();
        }
    }

    /// <summary>
    /// Flips the saved preference and applies it straight away, so the grid's visibility and the
    /// stored flag stay equal.
    /// </summary>
    public void ToggleCombatGrid() {
        database._myVariables.combatGridStatus = !database._myVariables.combatGridStatus;
        gridObject.SetActive(database._myVariables.combatGridStatus);
    }

    /// <summary>
    /// Loads the information buttons into the controller navigation list, with index 1 as the
    /// default highlight target. If any sub-information button is active in the hierarchy, the list
    /// is replaced by the sub-buttons and the first active one becomes the target, so submenus take
    /// priority.
    /// </summary>
    public void EnableInstructionMenu() {
        instructionsUIElements[0].SetActive(true);
        print("Setting Information Buttons");
        Tracker.ST.uiJoystickController.objectsList.Clear();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.informationButtons);
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.informationButtons[1];
        for (int h = 0; h < Tracker.ST.buttonLists.subInformationButtons.Count; h++) {
            if (Tracker.ST.buttonLists.subInformationButtons[h].activeInHierarchy) {
                Tracker.ST.uiJoystickController.objectsList.Clear();
                Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.subInformationButtons);
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.subInformationButtons[h];
                break;
            }
        }
        // The highlighter is shown only when a target exists and a controller is in use; with
        // touch or mouse input, the target is set but stays hidden.
        if (Tracker.ST.buttonHighlighter.myTarget && Tracker.ST.database.usingController) {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Central refresh after any tab flag changes. First it closes the transient panels. Then,
    /// unless characters are being swapped, it sets each element group active to match its toggle
    /// flag. After that it repopulates the inventory side, tidies the monster lore list and updates
    /// the point counters.
    /// </summary>
    public void ToggleAllTabs() {
        instructionsUIElements[0].SetActive(false);
        skillDetailPanel.SetActive(false);
        // Both highlighters are destroyed up front; the character highlighter is placed again
        // further down when the inventory is shown.
        Destroy(availabilityHighlighter);
        Destroy(characterHighlighter);
        readButton.SetActive(false);
        noteController.CloseScroll();
        EmtpySkillLocks();
        Tracker.ST.keyMapperController.ClearWindows();

        // During a character swap the tab groups keep their current visibility and only the
        // contents below are refreshed.
        if (!swappingCharacters) {
            foreach (GameObject iE in inventoryUIElements) {
                iE.SetActive(inventoryToggle);
            }
            foreach (GameObject sE in settingsUIElements) {
                sE.SetActive(settingsToggle);
            }
            foreach (GameObject cE in creditsUIElements) {
                cE.SetActive(creditsToggle);
            }
            foreach (GameObject sE in monsterStatisticsUIElements) {
                sE.SetActive(monsterStatisticsToggle);
            }
            foreach (GameObject qE in questUIElements) {
                qE.SetActive(questsToggle);
            }
            foreach (GameObject cE in combatResolutionUIElements) {
                cE.SetActive(combatResolutionToggle);
            }
            foreach (GameObject cE in campingUIElements) {
                cE.SetActive(campingToggle);
            }
            foreach (GameObject gE in giveItemUIElements) {
                gE.SetActive(giveItemToggle);
            }
            foreach (GameObject gE in recipeUIElements) {
                gE.SetActive(recipesToggle);
            }
            foreach (GameObject fE in formationUIElements) {
                fE.SetActive(formationToggle);
            }

            ToggleStatsLineup();
        }

        // displayInventory starts true and is cleared as soon as one of the sub-views (abilities,
        // spells, skills, new abilities, traits) is populated, checked in that priority. The plain
        // inventory is filled only when none of them is set.
        if (inventoryToggle) {
            displayInventory = true;
            if (displayAbilities) {
                PopulateAbilities();
                displayInventory = false;
            }
            else if (displaySpells) {
                PopulateSpells();
                displayInventory = false;
            }
            else if (displaySkills) {
                PopulateSkills();
                displayInventory = false;
            }
            else if (lookingAtNewAbilities) {
                ToggleAddSkillsMenu(false);
                displayInventory = false;
            }
            else if (lookingAtTraits) {
                ToggleTraitsMenu(buyingTraits);
                displayInventory = false;
            }

            if (displayInventory) {
                PopulatePersonalInventory();
                PopulateSharedInventory();
                // Stat boxes are refilled only if one of the two stat pages is already visible, so
                // opening the inventory does not change which page shows.
                if (charResistDisplay.activeSelf || charStatsDisplay.activeSelf) {
                    FillStatBoxes();
                }
            }
            PlaceCharacterHighlighter();
        }
        else if (!inventoryToggle && !swappingCharacters) {
            Destroy(characterHighlighter);
        }
        else if (!inventoryToggle && swappingCharacters && aMenuIsOpen && !bookController.gameObject.activeSelf) {
            PlaceCharacterHighlighter();
        }

        // Child 0 of monsterLoreDisplay is kept and every other child is destroyed when the
        // monster statistics tab is off. The list is emptied on close and rebuilt on the next
        // open.
        if (!monsterStatisticsToggle) {
            foreach (Transform mLD in monsterLoreDisplay.transform) {
                if (mLD.GetSiblingIndex() != 0)
                {
                    Destroy(mLD.gameObject);
                }
            }
        }             

        CheckForMenus();
        ToggleButtonLineup();
        ToggleQuickSlotLineup();
        // Cleared only after every check above has read it, so one swap affects exactly one
        // refresh.
        swappingCharacters = false;

        if (characterStats != null) {
            // Null entries in abilityPointsDisplays are skipped, but traitPointsDisplays entries
            // are written without a check, so every trait display must be assigned.
            for (int x = 0; x < abilityPointsDisplays.Count; x++) {
                if (abilityPointsDisplays[x] != null) {
                    abilityPointsDisplays[x].text = characterStats.abilityPoints.ToString();
                }
            }
            for (int y = 0; y < traitPointsDisplays.Count; y++) {
                traitPointsDisplays[y].text = characterStats.traitPoints.ToString();
            }
            // The parent of ability display 2 is shown only when points remain; for example, 0
            // points hides it and 1 shows it. The list needs at least three entries.
            abilityPointsDisplays[2].transform.parent.gameObject.SetActive((characterStats.abilityPoints > 0));
        }

        
        // When the inventory ends up closed, the skill selection and split setup panels are hidden
        // too.
        if (!inventoryUIElements[0].activeSelf) {
            skillSelectionMenu.SetActive(false);
            splitSetupGroup.SetActive(false);
        }
    }

    /// <summary>
    /// The clamp range depends on the mode. Camping without shopping counts days from 0 to 9999.
    /// Splitting a stack allows 1 to numberInStack - 1, so one item always stays behind. Shopping
    /// allows 1 to the full stack and replays the price flash. For example, a split of a 5-stack at
    /// 4 plus 1 stays at 4.
    /// </summary>
    public void ChangeAmountToImpliment(int amountToChangeBy) {
        if (!shopping && Tracker.ST.toggleLight.camping) {
            amountToImpliment = Mathf.Clamp(amountToImpliment + amountToChangeBy, 0, 9999);
        }
        else if (!shopping && !Tracker.ST.toggleLight.camping) {
            amountToImpliment = Mathf.Clamp(amountToImpliment + amountToChangeBy, 1, currentItem.GetComponent<ItemHolder>().itemBase.numberInStack - 1);
        }
        else {
            amountToImpliment = Mathf.Clamp(amountToImpliment + amountToChangeBy, 1, currentItem.GetComponent<ItemHolder>().itemBase.numberInStack);
            // Any flash still running is stopped before a new one starts, so only one price
            // animation runs and the last shown total matches the current amount.
            if (priceFlash != null) {
                StopCoroutine(priceFlash);
            }
            priceFlash = PriceFlash(currentItemBase.currentBarterPrice * amountToImpliment, lastPriceColor);
            StartCoroutine(priceFlash);
        }

        // All three counters get the same value whichever mode is active, so the split, select and
        // camp day displays never disagree.
        splitNumberDisplay.text = amountToImpliment.ToString();
        selectNumberDisplay.text = amountToImpliment.ToString();
        campDaysNumberDisplay.text = amountToImpliment.ToString();
    }

    /// <summary>
    /// Raising a stat costs more the further it moves from 10. Below or at 10 the cost is ceil(|10
    /// - n| / 2); above 10 it is ceil(|10 - (n + 1)| / 2); both have a minimum of 1. Examples: 5 to
    /// 6 costs 3, 10 to 11 costs 1, 12 to 13 costs 2. Nothing changes if the pool cannot pay.
    /// </summary>
    public void ChangeStatAmountPlus(GameObject myParent) {
        if (statPoints == 0) { return; }

        int currentStat;
        // Child 7 of each stat row holds the number text; its value is the source of truth for the
        // stat during creation.
        Text numberDisplay = myParent.transform.GetChild(7).GetComponent<Text>();

        int testerNumb = int.Parse(numberDisplay.text);
        if (testerNumb > 10) {
            // These formulas match the refund in ChangeStatAmountMinus exactly, so raising and
            // then lowering a stat returns the pool to where it started; for example, 12 to 13
            // costs 2 and 13 to 12 refunds 2.
            statChangeCost = Mathf.Clamp(Mathf.Ceil(Mathf.Abs(10 - (testerNumb + 1)) / 2f), 1, 9999);
        }
        else {
            statChangeCost = Mathf.Clamp(Mathf.Ceil(Mathf.Abs(10 - testerNumb) / 2f), 1, 9999);
        }

        if (statChangeCost > statPoints) { return; }
        myParent.transform.GetChild(7).GetComponent<Text>().text = (testerNumb + 1).ToString();

        statPoints -= statChangeCost;
        statPointDisplay.text = statPoints.ToString();

        // Reads back the text written above, so currentStat is testerNumb + 1. The colour is cyan
        // above 10, white at 10 and red below.
        currentStat = int.Parse(numberDisplay.text);
        if (currentStat > 10) {
            numberDisplay.color = new Color(0, 1, 1, 1);
        }
        else if (currentStat == 10) {
            numberDisplay.color = new Color(1, 1, 1, 1);
        }
        else if (currentStat < 10) {
            numberDisplay.color = new Color(1, 0, 0, 1);
        }

        DisplayStatInfo(myParent);
        string[] name = numberDisplay.name.Split('_');
        // The prefix of the text object's name before the first underscore picks the field; for
        // example, a name starting "STR_" sets tempSTR. Type.GetField only finds public fields, so
        // every row name must map to a public temp field.
        GetType().GetField("temp" + name[0]).SetValue(this, currentStat);

        // The accept button (child 4 of the creation panel's first child) is usable only once the
        // first trait is chosen and every point is spent.
        if (database.fistTraitChosen) {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = (statPoints == 0);
        }
        else {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = false;
        }

        // When the pool reaches zero, the player is pointed at the next step: the accept button if
        // a starting trait is set, otherwise the select-trait button.
        if (statPoints == 0) {
            if (Tracker.ST.database.startingTrait != null)
            {
                StartCoroutine(Tracker.ST.gameVariables.PopObject(Tracker.ST.database.acceptButton.gameObject, 2, 3f));
            }
            else
            {
                StartCoroutine(Tracker.ST.gameVariables.PopObject(Tracker.ST.database.selectTraitButton.gameObject, 2, 3f));
            }
        }

        if (respeccing)
        {
            Tracker.ST.respecMenu.GetComponent<RespecController>().UpdateInfo();
        }
    }

    /// <summary>
    /// Lowers a stat by one and refunds points using the mirror of the raise cost; for example, 5
    /// to 4 refunds ceil(6 / 2) = 3, and 11 to 10 refunds 1. Stats stop at 3, and the refund is
    /// added with no upper limit on the pool.
    /// </summary>
    public void ChangeStatAmountMinus(GameObject myParent) {
        int currentStat;
        Text numberDisplay = myParent.transform.GetChild(7).GetComponent<Text>();

        if (int.Parse(numberDisplay.text) <= 3) { return; }

        int testerNumb = int.Parse(numberDisplay.text);
        if (testerNumb > 10) {
            statChangeCost = Mathf.Clamp(Mathf.Ceil(Mathf.Abs(10 - testerNumb) / 2f), 1, 9999);
        }
        else {
            statChangeCost = Mathf.Clamp(Mathf.Ceil(Mathf.Abs(10 - (testerNumb - 1)) / 2f), 1, 9999);
        }

        // The text is written before the pool changes, so the field, the colour and the accept
        // button below all see the lowered value.
        myParent.transform.GetChild(7).GetComponent<Text>().text = (testerNumb - 1).ToString();
        statPoints += statChangeCost;
        statPointDisplay.text = statPoints.ToString();

        currentStat = int.Parse(numberDisplay.text);
        if (currentStat > 10) {
            numberDisplay.color = new Color(0, 1, 1, 1);
        }
        else if (currentStat == 10) {
            numberDisplay.color = new Color(1, 1, 1, 1);
        }
        else if (currentStat < 10) {
            numberDisplay.color = new Color(1, 0, 0, 1);
        }

        DisplayStatInfo(myParent);
        string[] name = numberDisplay.name.Split('_');
        GetType().GetField("temp" + name[0]).SetValue(this, currentStat);

        if (database.fistTraitChosen) {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = (statPoints == 0);
        }
        else {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = false;
        }

        if (respeccing)
        {
            Tracker.ST.respecMenu.GetComponent<RespecController>().UpdateInfo();
        }
    }

    /// <summary>
    /// Puts creation back to its starting state: a pool of 24, all six stats at 10 with white text,
    /// and the trait and both ability choices cleared. The row children 5 and 8 hidden by
    /// RandomizeCharacterStats are shown again, so manual editing works after a random roll.
    /// </summary>
    public void ResetStatPoints() {
        statPoints = 24;
        for (int k = 0; k < 6; k++) {
            // Stat rows are children 2 to 7 of the panel, so k + 2 walks the six rows in the same
            // order RandomizeCharacterStats uses.
            Text numberDisplay = characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(7).GetComponent<Text>();
            numberDisplay.text = 10.ToString();
            numberDisplay.color = new Color(1, 1, 1, 1);
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(5).gameObject.SetActive(true);
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(8).gameObject.SetActive(true);
        }
        tempSTR = 10;
        tempAGI = 10;
        tempMND = 10;
        tempSPI = 10;
        tempRES = 10;
        tempSPD = 10;
        statPointDisplay.text = statPoints.ToString();

        // Starts non-interactable because the first trait has just been cleared, which
        // ChangeStatAmountPlus requires before it will enable the button.
        characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = false; ;
        statNameDispaly.text = "Reset";
        statInfoDispaly.text = "Your Stats have been Reset.";
        Tracker.ST.database.introTraitPoints = 1;
        Tracker.ST.database.fistTraitChosen = false; 
        Tracker.ST.database.startingTrait = null;
        Tracker.ST.database.startingTraitSelected = null;
        Tracker.ST.database.firstAbilityChosen = false;
        Tracker.ST.database.secondAbilityChosen = false;
        Tracker.ST.database.startingAbilitiesSelected[0] = null;
        Tracker.ST.database.startingAbilitiesSelected[1] = null;

        Tracker.ST.database.selectTraitButton.transform.GetChild(2).GetComponent<Text>().text = "<choose a trait>";
        Tracker.ST.database.selectTraitButton.transform.GetChild(0).GetComponent<Image>().sprite = Tracker.ST.database.emptySlot;
        Tracker.ST.database.selectAbilitiesButton.transform.GetChild(3).GetComponent<Text>().text = "<choose an ability>";
        Tracker.ST.database.selectAbilitiesButton.transform.GetChild(5).GetComponent<Text>().text = "<choose an ability>";
        Tracker.ST.database.selectAbilitiesButton.transform.GetChild(0).GetComponent<Image>().sprite = Tracker.ST.database.emptySlot;
        Tracker.ST.database.selectAbilitiesButton.transform.GetChild(1).GetComponent<Image>().sprite = Tracker.ST.database.emptySlot;
        Tracker.ST.database.selectAbilityButtons[0].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = Tracker.ST.database.emptySlot;
        Tracker.ST.database.selectAbilityButtons[1].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = Tracker.ST.database.emptySlot;
        PlayOptionSound(7);
    }

    /// <summary>
    /// Rolls all six stats with GF.DiceRoll(3, 6), hides the manual edit children and empties the
    /// pool. If the six rolls total under 70 the method calls itself and rolls again; for example,
    /// 12, 11, 13, 10, 14 and 9 total 69 and are rerolled. Only an accepted roll reaches the trait
    /// and ability steps, so those run once.
    /// </summary>
    public void RandomizeCharacterStats() {
        int numCheck;
        int statHolder;
        int abilityIndex1;
        int abilityIndex2;

        for (int k = 0; k < 6; k++) {
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(5).gameObject.SetActive(false);
            characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(8).gameObject.SetActive(false);
        }

        numCheck = 0;
        for (int k = 0; k < 6; k++) {
            Text numberDisplay = characterCreationUI.transform.GetChild(0).transform.GetChild(0).transform.GetChild(k + 2).transform.GetChild(7).GetComponent<Text>();
            statHolder = GF.DiceRoll(3, 6);
            numCheck += statHolder;
            string[] name = numberDisplay.name.Split('_');
            // Uses the same name-prefix reflection as manual editing, so each temp field holds the
            // rolled value.
            GetType().GetField("temp" + name[0]).SetValue(this, statHolder);
            numberDisplay.text = statHolder.ToString();

            if (statHolder > 10) {
                numberDisplay.color = new Color(0, 1, 1, 1);
            }
            else if (statHolder == 10) {
                numberDisplay.color = new Color(1, 1, 1, 1);
            }
            else if (statHolder < 10) {
                numberDisplay.color = new Color(1, 0, 0, 1);
            }
        }

        // Manual points are discarded, so a later ChangeStatAmountPlus returns at once until
        // ResetStatPoints refills the pool.
        statPoints = 0;
        statPointDisplay.text = statPoints.ToString();
        if (database.fistTraitChosen) {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = (statPoints == 0);
        }
        else {
            characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = false;
        }

        if (numCheck < 70) {
            RandomizeCharacterStats();
        }
        else {
            statNameDispaly.text = "Randomized";
            statInfoDispaly.text = "Your Stats have been randomly rolled without the point system.\nThis uses three 6-sided dice to give you a stat between 3 and 18. Your Stats may be exceptional, or horrible. \nFeel free to reroll as much as you want. If you want more certainty, press the Reset button and try Distributing the Points manually or randomly.";
            PlayOptionSound(7);

            // GIVE A RANDOM TRAIT
            Tracker.ST.database.usableList.Clear();
            Tracker.ST.uiController.ToggleTraitsMenu(true);
            int traitIndex = UnityEngine.Random.Range(0, Tracker.ST.database.usableList.Count);
            Tracker.ST.database.startingTrait = Tracker.ST.database.defaultSkillsHolder.myTraits[Tracker.ST.database.usableList[traitIndex]];
            Tracker.ST.database.SelectTrait();
            Tracker.ST.database.fistTraitChosen = true;

            // CLOSE TRAIT LIST AND GIVE RANDOM ABILITIES
            Tracker.ST.database.firstAbilityChosen = false;
            Tracker.ST.database.secondAbilityChosen = false;
            Tracker.ST.uiController.ToggleAddSkillsMenu(true);
            // Two different entries are drawn from startingAbilityOptions and assigned to ability
            // slots 0 and 1. The menu is reopened before each SelectAbility so each choice goes
            // through the same path as a manual pick.
            abilityIndex1 = UnityEngine.Random.Range(0, Tracker.ST.gameVariables.startingAbilityOptions.Count);
            Tracker.ST.database.startingAbility = Parser.GetAbilityBase(Tracker.ST.database.defaultSkillsHolder.myAbilities, Tracker.ST.gameVariables.startingAbilityOptions[abilityIndex1]);
            Tracker.ST.database.SelectAbility(0);
            Tracker.ST.uiController.ToggleAddSkillsMenu(true);
            abilityIndex2 = UnityEngine.Random.Range(0, Tracker.ST.gameVariables.startingAbilityOptions.Count);
            // Redraws until the second index differs from the first, so at least two options are
            // needed for this loop to end.
            while (abilityIndex2 == abilityIndex1) {
                abilityIndex2 = UnityEngine.Random.Range(0, Tracker.ST.gameVariables.startingAbilityOptions.Count);
            }
            Tracker.ST.database.startingAbility = Parser.GetAbilityBase(Tracker.ST.database.defaultSkillsHolder.myAbilities, Tracker.ST.gameVariables.startingAbilityOptions[abilityIndex2]);
            Tracker.ST.database.SelectAbility(1);
            NewSkillsBackButton();

            // HIGHLIGHT THE BEGIN THE GAME BUTTON
            Tracker.ST.gameVariables.tutorialObject = Tracker.ST.database.randomizeButton.gameObject;
            Tracker.ST.database.acceptButton.interactable = true;
            StartCoroutine(Tracker.ST.gameVariables.PopObject(Tracker.ST.database.acceptButton.gameObject, 2, 3f));
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.database.randomizeButton.gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Plays a one-shot from menuSounds at the master volume; index 7 is the sound used after both
    /// reset and randomize.
    /// </summary>
    public void PlayOptionSound(int soundIndex) {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[soundIndex], 1 * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Switches charSexIndex between 1 and 2 and tints the portrait frame to match. The portrait
    /// sprite is charImages[charSexIndex - 1], so 1 shows entry 0 and 2 shows entry 1. Any other
    /// index leaves the tint unchanged and still picks entry index - 1.
    /// </summary>
    public void ChangeCharacterSex() {
        if (Tracker.ST.database.charSexIndex == 1) {
            Tracker.ST.database.charSexIndex = 2;
            Tracker.ST.database.chooseCharImage.transform.parent.GetComponent<Image>().color = new Color(0.45f, 0.65f, 0.6f, 1);
        }
        else if (Tracker.ST.database.charSexIndex == 2) {
            Tracker.ST.database.charSexIndex = 1;
            Tracker.ST.database.chooseCharImage.transform.parent.GetComponent<Image>().color = new Color(0.65f, 0.6f, 0.45f, 1);
        }
        Tracker.ST.database.chooseCharImage.sprite = Tracker.ST.database.charImages[Tracker.ST.database.charSexIndex - 1];
    }
}
