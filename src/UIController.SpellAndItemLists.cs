/*
 * Builds and tears down the pop-up button lists for choosing spells, abilities and consumable
 * items by cloning template buttons into skillAbilitySpellButtonHolder and laying them out in
 * rows. GenerateSpellsAbilitiesList places spell buttons beside each eligible party member's slot.
 * GenerateSpellsAbilitiesCombat and GenerateItemList first check the holder: if it already has
 * children, they cancel casting when in combat and return. Otherwise they block clicking, hide the
 * quick slots and fill a grid that wraps to a new row once a button passes buttonLineUp[2]. After
 * filling, each method passes the holder to buttonLists to build the joystick navigation list and
 * points the highlighter at the first entry; if nothing was generated, time scale and menu state
 * are restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour {

    #region Buttons

    /// <summary>
    /// Buttons are created only when skillAbilitySpell is exactly "Spells". Any other value still
    /// hides the line-up buttons and sets up the cancel button, but then falls to the empty branch
    /// below, which sets Time.timeScale back to 1.
    /// </summary>
    public void GenerateSpellsAbilitiesList(string skillAbilitySpell) {

        ToggleJoystick(false);

        // The holder's scale is reset on every call because GenerateSpellsAbilitiesCombat may have
        // multiplied it by 0.75 for long lists.
        skillAbilitySpellButtonHolder.transform.localScale = new Vector3(spellAbilityButtonScale, spellAbilityButtonScale, 1);
        Tracker.ST.uiController.loreDropdown.interactable = false;
        print("enabling buttons here 2");
        // Children 0 and 1 of the cancel button are shown for this list, while the combat and item
        // lists hide them.
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(0).gameObject.SetActive(true);
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(1).gameObject.SetActive(true);

        // scaler is overwritten with -1 for every member that reaches layout. It both mirrors each
        // clone's x scale and flips the sign of the 120-unit x offset.
        int scaler = 1;
        bool isCombat = SceneController.sceneController.inCombat;

        // rightMostItem is cleared so the first button created below becomes the rightmost item;
        // leftMostItem is simply overwritten and ends as the last button created.
        rightMostItem = null;
        // The line-up and upper-left buttons are hidden while this list is shown; nothing in this
        // method turns them back on.
        for (int i = 0; i < buttonLineUp.Count; i++) {
            buttonLineUp[i].SetActive(false);
        }

        for (int i = 0; i < upperLeftButtons.Count; i++) {
            upperLeftButtons[i].SetActive(false);

        }

        // The index i is used in parallel for partyMembers, allCharacterCC,
        // allCharacterControllers, allCharacterStats, ui_playerSlots and levelUpTabs, so each of
        // those lists must be at least as long as partyMembers.
        for (int i = 0; i < partyController.partyMembers.Count; i++) {
            if (partyController.allCharacterCC[i].isDead || partyController.allCharacterControllers[i].entityState.petrified) {
                continue;
            } else {
                // When a combatCycler exists, only the entity whose turn it is gets buttons; every
                // other living member is skipped.
                if (sceneController.combatCycler != null && partyController.partyMembers[i] != sceneController.combatCycler.currentEntity) {
                    continue;
                }

                // The worn items in slots 3, 6, 9 and 11 are passed to Parser.ToggleBookSpell for
                // every spell before the spell flags are tested in the filter loop below, so the
                // filters see whatever that call updates.
                List<ItemBase> itemBasesHero = new List<ItemBase>(); //Get equipment for each hero and use it to to new list of IB
                itemBasesHero.Add(partyController.allCharacterStats[i].myWornEquipmentIB[3]);
                itemBasesHero.Add(partyController.allCharacterStats[i].myWornEquipmentIB[6]);
                itemBasesHero.Add(partyController.allCharacterStats[i].myWornEquipmentIB[9]);
                itemBasesHero.Add(partyController.allCharacterStats[i].myWornEquipmentIB[11]);

                for (int j = 0; j < partyController.allCharacterStats[i].skillsHolder.mySpells.Count; j++) {
                    Parser.ToggleBookSpell(partyController.allCharacterStats[i].skillsHolder.mySpells[j], itemBasesHero);
                }


                scaler = -1;
                // The starting point takes its x from the member's player slot and its y from the
                // same member's level-up tab.
                Vector3 newPos = ui_playerSlots[i].GetComponent<RectTransform>().transform.position;
                newPos[1] = levelUpTabs[i].transform.position.y;


                // Example: with canvasScale 1, dpiValue 1, parent scale 1 and windowAdjustment 2,
                // combat raises y by 48/2 = 24, and the x step below is 120/2 × -1 = -60, so the
                // first button sits 60 units left of the slot.
                if (isCombat) {

                    /*								 -Non Scaled Distance---Shrinker determined by screen size (2 or 3)			 */
                    newPos[1] += 48 * canvasScale * Tracker.ST.settingsController.dpiValue * playerButton.transform.parent.transform.localScale.x / windowAdjustment;

                }
                /*								 -Non Scaled Distance---Shrinker determined by screen size (2 or 3)			 */
                newPos[0] += 120 * canvasScale * Tracker.ST.settingsController.dpiValue * playerButton.transform.parent.transform.localScale.x / windowAdjustment * scaler;


                // This is the template's own Button. Its interactable flag is set before each
                // Instantiate so that the clone copies it, which means the template keeps whatever
                // value the last spell left.
                Button clonedButton = spellButton.transform.GetChild(0).GetComponent<Button>();

                // Both points share an x value, so this is just the vertical gap between template
                // children 2 and 3, used as the horizontal spacing.
                float distanceToNextButton = Vector2.Distance(spellButton.transform.GetChild(2).transform.position, new Vector2(spellButton.transform.GetChild(2).transform.position.x, spellButton.transform.GetChild(3).transform.position.y));

                if (skillAbilitySpell == "Spells") {
                    for (int j = 0; j < partyController.allCharacterStats[i].skillsHolder.mySpells.Count; j++) {
                        // Spells not flagged for the side bar are skipped. Of the remaining
                        // spells, a learned spell always passes; otherwise it must be unlocked and
                        // in the spell book.
                        if (!partyController.allCharacterStats[i].skillsHolder.mySpells[j].displayOnSideBar) {
                            continue;
                        }
                        if ((partyController.allCharacterStats[i].skillsHolder.mySpells[j].isLocked
                        || !partyController.allCharacterStats[i].skillsHolder.mySpells[j].inSpellBook)
                        && !partyController.allCharacterStats[i].skillsHolder.mySpells[j].isLearned) {
                            continue;
                        }

                        // Example: stat bonuses of 2 for SPI and 3 for MND give a spellPower of
                        // max(2,3)+1 = 4. A tier-4 spell stays clickable, while a tier-5 spell is
                        // disabled and shows the lock child.
                        float spellPower = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(partyController.allCharacterStats[i].totalSPI), partyController.GetStatBonus(partyController.allCharacterStats[i].totalMND)) + 1, 0, 9999);

                        clonedButton.interactable = partyController.allCharacterStats[i].skillsHolder.mySpells[j].spellTier <= spellPower;

                        //We overwrite the sprite, so also need to overwrite the Lock combat sprite (as otherwise it may be off for 1 frame)
                        spellButton.transform.GetChild(1).gameObject.SetActive(partyController.allCharacterStats[i].skillsHolder.mySpells[j].spellTier > spellPower);

                        // SetParent with worldPositionStays true keeps the world position given to
                        // Instantiate, rather than reinterpreting it in the holder's local space.
                        GameObject gObject = Instantiate(spellButton, newPos, Quaternion.identity);

                        RectTransform rTransform = gObject.GetComponent<RectTransform>();

                        gObject.transform.SetParent(skillAbilitySpellButtonHolder, true);
                        rTransform.localScale = new Vector3(scaler, 1, 1);

                        // The icon is loaded from Resources at "Abilities/<skillName>". Child 0 is
                        // named "<memberIndex>/<skillName>", for example member 2 gives "2/"
                        // followed by the skill name.
                        gObject.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + partyController.allCharacterStats[i].skillsHolder.mySpells[j].skillName);
                        gObject.transform.GetChild(0).name = i.ToString() + "/" + partyController.allCharacterStats[i].skillsHolder.mySpells[j].skillName;

                        // A spell the member cannot afford is disabled on the clone only, so the
                        // template's interactable flag is left untouched.
                        if (partyController.allCharacterStats[i].totalManaPoints < Parser.GetSpellCost(partyController.allCharacterStats[i], partyController.allCharacterStats[i].skillsHolder.mySpells, partyController.allCharacterStats[i].skillsHolder.mySpells[j].skillName, false)) {
                            gObject.transform.GetChild(0).GetComponent<Button>().interactable = false;
                        }

                        // newPos always decreases, so each member's row grows leftward from the
                        // first button at 1.05 times the measured gap.
                        newPos[0] -= distanceToNextButton * 1.05f;


                        gObject.SetActive(true);

                        // rightMostItem is the first button created across all members, and
                        // leftMostItem is the last.
                        if (!rightMostItem) {
                            rightMostItem = gObject.transform;
                        }
                        leftMostItem = gObject.transform;

                        Tracker.ST.buttonHighlighter.SetPivot(rTransform, new Vector2(.5f, .5f));

                    }

                }

            }
        }

        // The world positions of the holder's first and last children are recorded whenever at
        // least one button exists.
        if (skillAbilitySpellButtonHolder.childCount > 0) {
            firstItemSpellLoc = skillAbilitySpellButtonHolder.GetChild(0).transform.position;
            lastItemSpellLoc = skillAbilitySpellButtonHolder.GetChild(skillAbilitySpellButtonHolder.childCount - 1).transform.position;

            campingUIElements[0].transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(true);

            print("GETTING SPELLS ABILIIES BUTTONS");

            Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
            // The true argument is what this list and the item list pass; the combat list passes
            // false.
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(skillAbilitySpellButtonHolder, true, 0, 0);

            print(Tracker.ST.uiJoystickController.objectsList.Count);

            // For this list the highlighter appears only with a controller, whereas the other two
            // lists also accept usedWASD.
            if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0) {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];

                if (Tracker.ST.buttonHighlighter.myTarget) {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

            }

        } else {
            // With no buttons generated, time is restored to normal speed.
            print("Restarting Time 9");
            Time.timeScale = 1f;
        }

        ToggleJoystick(false);
    }


    /// <summary>
    /// If the holder already has buttons, calling this again acts as the close action instead of
    /// rebuilding the list.
    /// </summary>
    public void GenerateSpellsAbilitiesCombat() {

        if (skillAbilitySpellButtonHolder.childCount > 0) {
            if (SceneController.sceneController.inCombat) {
                Tracker.ST.spellDetails.CancelSpellsCasting();
            }
            return;
        }

        if (SceneController.sceneController.disableAllClicking) {
            return;
        }

        if (combatCycler.combatAbilities.executingAbilityOrSpell) {
            return;
        }

        skillAbilitySpellButtonHolder.transform.localScale = new Vector3(spellAbilityButtonScale, spellAbilityButtonScale, 1);

        // This first pass counts spells using the same quick-slot and lock filter as the build
        // loop below, so that the layout scale can be chosen before any clone exists.
        float spellsAbilitiesFound = 0;

        for (int i = 0; i < combatCycler.currentEntityStats.skillsHolder.mySpells.Count; i++) {
            if (combatCycler.currentEntityStats.skillsHolder.mySpells[i].quickSlottable) {
                if ((!combatCycler.currentEntityStats.skillsHolder.mySpells[i].isLocked
                && combatCycler.currentEntityStats.skillsHolder.mySpells[i].inSpellBook)
                || combatCycler.currentEntityStats.skillsHolder.mySpells[i].isLearned) {
                    spellsAbilitiesFound += 1;
                }
            }
        }

        // Example: 13 qualifying spells give Ceil(1.3) × 10 = 20, while 0 spells stay at 0.
        spellsAbilitiesFound = Mathf.Ceil(spellsAbilitiesFound / 10) * 10; //rounds up to the next 10

        // Only abilities with a non-empty lockedBy are added to the count, so abilities without a
        // lock never push the total past 40.
        for (int i = 0; i < combatCycler.currentEntityStats.skillsHolder.myAbilities.Count; i++) {
            if (combatCycler.currentEntityStats.skillsHolder.myAbilities[i].lockedBy != null && combatCycler.currentEntityStats.skillsHolder.myAbilities[i].lockedBy != "") {
                spellsAbilitiesFound += 1;
            }
        }

        // Example: 20 from spells plus 25 locked abilities gives 45, which is over 40, so the
        // holder is shrunk to 0.75 of spellAbilityButtonScale and the spacing below shrinks with
        // it.
        if (spellsAbilitiesFound > 40) {
            skillAbilitySpellButtonHolder.transform.localScale = skillAbilitySpellButtonHolder.transform.localScale * .75f; //>40 spells/abilities
        }

        if (combatCycler != null) {

            // Returning here leaves the holder's scale changed but makes no change to the menu,
            // quick slots or clicking state.
            if (combatCycler.abilityInProgress) {
                return;
            }
            if (combatCycler.currentEntityController.isMoving) {
                return;
            }
            if (combatCycler.currentEntityController.isAttacking) {
                return;
            }

            Tracker.ST.uiController.loreDropdown.interactable = false;
            aMenuIsOpen = true;
            combatCycler.quickSlots.SetActive(false);
            combatCycler.combatAbilities.ResetMods();
            combatCycler.combatAbilities.ResetButton(true);

            // Clicking is blocked and selection starts only after the in-progress, moving and
            // attacking checks pass; an early return there leaves the menu state untouched.
            sceneController.disableAllClicking = true;
            combatCycler.selectionActive = true;
        }


        //Destroy All Old Buttons
        if (skillAbilitySpellButtonHolder.transform.childCount > 0) {
            foreach (Transform child in skillAbilitySpellButtonHolder) {
                Destroy(child.gameObject);
            }

            combatCycler.combatAbilities.ResetMods();
            combatCycler.combatAbilities.ResetButton(true);

            if (!combatCycler.currentEntityController.summoned) {
                combatCycler.quickSlots.SetActive(true);
            }

            sceneController.disableAllClicking = false;
            aMenuIsOpen = false;
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
            loreDropdown.interactable = true;
            return;
        }

        // Children 0 and 1 of the cancel button are hidden for the combat grid.
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(0).gameObject.SetActive(false);
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(1).gameObject.SetActive(false);

        int scaler = 1;
        // indexNum is never changed, so every button name here ends in "_9".
        int indexNum = 9;
        Vector3 newPos = Vector3.zero;
        // Example: an unshrunk holder scale of 1 gives a shrinker of 0.8; after the 0.75 shrink it
        // gives 0.6.
        float shrinker = skillAbilitySpellButtonHolder.transform.localScale.x / 1.25f; //Spells/Abilities shrinker when new buttons are created
        // Example: a 40-unit vertical gap between quick slot 8's children 0 and 1 at shrinker 0.8
        // gives a spacing of 40 × 1.375 × 0.8 = 44.
        float distanceToNextButton = Vector2.Distance(combatCycler.quickSlots.transform.GetChild(8).gameObject.transform.GetChild(0).transform.position, new Vector2(combatCycler.quickSlots.transform.GetChild(8).gameObject.transform.GetChild(0).transform.position.x, combatCycler.quickSlots.transform.GetChild(8).gameObject.transform.GetChild(1).transform.position.y)) * 1.375f * shrinker;
        float itemsFound = 0;
        // Quick slot 8 is the template for every combat button. Its Button and Image are changed
        // before cloning so that clones inherit them, and both are restored after the spell loop.
        Button clonedButton = combatCycler.quickSlots.transform.GetChild(8).GetComponent<Button>();
        // The x position of buttonLineUp[2] acts as the right edge at which a row wraps.
        RectTransform menuArea = buttonLineUp[2].GetComponent<RectTransform>();

        for (int i = 0; i < combatCycler.currentEntityStats.skillsHolder.mySpells.Count; i++) {
            if (combatCycler.currentEntityStats.skillsHolder.mySpells[i].quickSlottable) {
                if ((!combatCycler.currentEntityStats.skillsHolder.mySpells[i].isLocked && combatCycler.currentEntityStats.skillsHolder.mySpells[i].inSpellBook) || combatCycler.currentEntityStats.skillsHolder.mySpells[i].isLearned) {

                    float spellPower = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(combatCycler.currentEntityStats.totalSPI), partyController.GetStatBonus(combatCycler.currentEntityStats.totalMND)) + 1, 0, 9999);

                    // The comparison with spellPower uses the same max-plus-one formula as the
                    // out-of-combat list.
                    clonedButton.interactable = combatCycler.currentEntityStats.skillsHolder.mySpells[i].spellTier <= spellPower;

                    //We overwrite the sprite, so also need to overwrite the Lock combat sprite (as otherwise it may be off for 1 frame)
                    spellButton.transform.GetChild(1).gameObject.SetActive(combatCycler.currentEntityStats.skillsHolder.mySpells[i].spellTier > spellPower);

                    // The first button is placed at charSelectMenu's first child, and later
                    // buttons are offset from there by newPos.
                    GameObject clonedObject = Instantiate(combatCycler.quickSlots.transform.GetChild(8).gameObject, charSelectMenu.transform.GetChild(0).transform.position + newPos, Quaternion.identity);
                    clonedObject.transform.SetParent(skillAbilitySpellButtonHolder, true);

                    clonedObject.transform.localScale = new Vector3(scaler, 1, 1);
                    Image image = clonedObject.GetComponent<Image>();

                    // A spell whose tier is too high is tinted red. Silence then forces green to 0
                    // and blue to 1, so both white and red become magenta.
                    if (!clonedButton.interactable) {
                        image.color = Color.red;
                    }

                    if (combatCycler.currentEntityStats.silenced) {
                        image.color = new Color(image.color.r, 0, 1, image.color.a);
                    }

                    image.sprite = Resources.Load<Sprite>("Abilities/" + combatCycler.currentEntityStats.skillsHolder.mySpells[i].skillName);
                    // The name is "<heroIndex>/<skillName>_9", with the hero index looked up from
                    // the current entity's name.
                    clonedObject.name = Parser.GetHeroIndex(combatCycler.currentEntity.name).ToString() + "/" + combatCycler.currentEntityStats.skillsHolder.mySpells[i].skillName + "_" + indexNum.ToString();

                    // The && binds tighter than ||, so the once-per-turn test disables the button
                    // only when the spell is both once-per-turn and already used this turn.
                    if (combatCycler.currentEntityStats.totalManaPoints < Parser.GetSpellCost(combatCycler.currentEntityStats, combatCycler.currentEntityStats.skillsHolder.mySpells, combatCycler.currentEntityStats.skillsHolder.mySpells[i].skillName, false)
                        || combatCycler.currentEntityStats.silenced
                        || combatCycler.currentEntityStats.skillsHolder.mySpells[i].usableOncePerTurn && combatCycler.currentEntityStats.skillsHolder.mySpells[i].usedThisTurn) {
                        clonedObject.GetComponent<Button>().interactable = false;
                    }

                    clonedObject.SetActive(true);

                    RectTransform rTransform = clonedObject.GetComponent<RectTransform>();

                    Tracker.ST.buttonHighlighter.SetPivot(rTransform, new Vector2(.5f, .5f));

                    // Wrapping works like this: a clone past the right edge is moved to the start
                    // of a new row, anchored on the holder's first child. Example with spacing 44:
                    // the wrapped clone lands at offset (0,-44) and the next one at (44,-44).
                    if (rTransform.transform.position.x > menuArea.transform.position.x) {
                        newPos[0] = 0;
                        newPos[1] -= distanceToNextButton;

                        clonedObject.transform.position = skillAbilitySpellButtonHolder.transform.GetChild(0).transform.position + newPos;
                    }

                    newPos[0] += distanceToNextButton;
                    itemsFound += 1;

                }
            }
        }

        // Abilities always begin on a fresh row below the spells.
        newPos[0] = 0;
        newPos[1] -= distanceToNextButton;

        // The template is restored so that spell tinting does not carry over to ability buttons or
        // to the quick slot itself.
        clonedButton.interactable = true;
        clonedButton.GetComponent<Image>().color = Color.white;

        // The flag is true only for the "Ranged" and "Suck" weapon types. When it is true, an
        // ability needs usableWithRanged; when it is false, it needs usableWithMelee.
        bool meleeAttack = combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged" || combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString() == "Suck";

        for (int i = 0; i < combatCycler.currentEntityStats.skillsHolder.myAbilities.Count; i++) {
            // An ability with a lockedBy name is skipped while the ability it names has mastery
            // below 1; an ability with no lockedBy always gets a button.
            if (combatCycler.currentEntityStats.skillsHolder.myAbilities[i].lockedBy != null && combatCycler.currentEntityStats.skillsHolder.myAbilities[i].lockedBy != "") {
                if (combatCycler.currentEntityStats.skillsHolder.myAbilities[Parser.GetAbilityNum(combatCycler.currentEntityStats.skillsHolder.myAbilities, combatCycler.currentEntityStats.skillsHolder.myAbilities[i].lockedBy)].mastery < 1) {
                    continue;
                }
            }

            AbilityBase ability = combatCycler.currentEntityStats.skillsHolder.myAbilities[i];

            print("Making Ability Button:" + combatCycler.currentEntityStats.skillsHolder.myAbilities[i].skillName);

            GameObject clonedObject = Instantiate(combatCycler.quickSlots.transform.GetChild(8).gameObject, charSelectMenu.transform.GetChild(0).transform.position + newPos, Quaternion.identity);
            RectTransform rTransform = clonedObject.GetComponent<RectTransform>();

            clonedObject.transform.SetParent(skillAbilitySpellButtonHolder, true);
            rTransform.localScale = new Vector3(scaler, 1, 1);

            clonedObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + combatCycler.currentEntityStats.skillsHolder.myAbilities[i].skillName);
            clonedObject.name = Parser.GetHeroIndex(combatCycler.currentEntity.name).ToString() + "/" + combatCycler.currentEntityStats.skillsHolder.myAbilities[i].skillName + "_" + indexNum.ToString();

            // An ability is disabled if mana is short, if it is once-per-turn and already used, or
            // if it does not match the weapon type.
            if (combatCycler.currentEntityStats.totalManaPoints < Parser.GetAbilityCost(combatCycler.currentEntityStats, combatCycler.currentEntityStats.skillsHolder.myAbilities, combatCycler.currentEntityStats.skillsHolder.myAbilities[i].skillName, false)
                || combatCycler.currentEntityStats.skillsHolder.myAbilities[i].usableOncePerTurn && combatCycler.currentEntityStats.skillsHolder.myAbilities[i].usedThisTurn
                || ((meleeAttack && !ability.usableWithRanged) || (!meleeAttack && !ability.usableWithMelee))) {
                clonedObject.GetComponent<Button>().interactable = false;
            }

            clonedObject.SetActive(true);

            Tracker.ST.buttonHighlighter.SetPivot(rTransform, new Vector2(.5f, .5f));


            // The same wrap rule as the spell loop applies, continuing from wherever the spells
            // left newPos.
            if (rTransform.transform.position.x > menuArea.transform.position.x) {
                newPos[0] = 0;
                newPos[1] -= distanceToNextButton;

                clonedObject.transform.position = skillAbilitySpellButtonHolder.transform.GetChild(0).transform.position + newPos;
            }

            newPos[0] += distanceToNextButton;
            itemsFound += 1;
        }


        if (skillAbilitySpellButtonHolder.childCount > 0) {
            campingUIElements[0].transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(true);
            print("GETTING SPELLS ABILIIES BUTTONS COMBAT");

            Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(skillAbilitySpellButtonHolder, false, 0, 0);

            print(Tracker.ST.uiJoystickController.objectsList.Count);

            if (Tracker.ST.uiJoystickController.objectsList.Count > 0) {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];

                if (Tracker.ST.buttonHighlighter.myTarget) {
                    // The highlighter is shown if a controller or WASD is in use, and always gets
                    // the first sprite in mySprites.
                    if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) {
                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                    }
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];

            }


        }

        // When nothing was built, this block undoes the menu setup: time runs again, quick slots
        // return unless the entity is summoned, and clicking is unblocked.
        if (skillAbilitySpellButtonHolder.childCount == 0) {
            print("Restarting Time 9");
            Time.timeScale = 1f;


            combatCycler.combatAbilities.ResetMods();
            combatCycler.combatAbilities.ResetButton(true);

            if (!combatCycler.currentEntityController.summoned) {
                combatCycler.quickSlots.SetActive(true);
            }

            sceneController.disableAllClicking = false;
            aMenuIsOpen = false;
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        }

    }


    /// <summary>
    /// As with the combat list, calling this again while buttons exist closes the list. Passing
    /// consumable false builds nothing and goes straight to the restore path.
    /// </summary>
    public void GenerateItemList(bool consumable) {

        if (skillAbilitySpellButtonHolder.childCount > 0) {
            if (SceneController.sceneController.inCombat) {
                Tracker.ST.spellDetails.CancelSpellsCasting();
            }
            return;
        }

        if (SceneController.sceneController.disableAllClicking) {
            return;
        }

        skillAbilitySpellButtonHolder.transform.localScale = new Vector3(spellAbilityButtonScale, spellAbilityButtonScale, 1);

        ToggleJoystick(false);


        // combatCycler is checked before use here, so the list can also be built outside combat.
        // In that case the quick-slot and selection state is left alone.
        if (combatCycler != null) {

            if (combatCycler.abilityInProgress) {
                return;
            }
            if (combatCycler.currentEntityController.isMoving) {
                return;
            }
            if (combatCycler.currentEntityController.isAttacking) {
                return;
            }

            aMenuIsOpen = true;
            combatCycler.quickSlots.SetActive(false);
            combatCycler.combatAbilities.ResetMods();

            combatCycler.combatAbilities.ResetButton(true);

            sceneController.disableAllClicking = true;
            combatCycler.selectionActive = true;
        }
        // The lore dropdown is disabled whether or not combat is active.
        Tracker.ST.uiController.loreDropdown.interactable = false;


        if (skillAbilitySpellButtonHolder.transform.childCount > 0) {
            foreach (Transform child in skillAbilitySpellButtonHolder) {
                Destroy(child.gameObject);
            }

            sceneController.disableAllClicking = false;
            if (combatCycler != null) {
                Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
            }
            Tracker.ST.uiController.loreDropdown.interactable = true;
            return;


        }

        // Item buttons are always mirrored on x.
        int scaler = -1;

        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(0).gameObject.SetActive(false);
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(1).gameObject.SetActive(false);

        rightMostItem = null;

        Vector3 newPos = Vector3.zero;
        // Example: a 32-unit vertical gap between itemButton children 2 and 3 gives a spacing of
        // 40.
        float distanceToNextButton = Vector2.Distance(itemButton.transform.GetChild(2).transform.position, new Vector2(itemButton.transform.GetChild(2).transform.position.x, itemButton.transform.GetChild(3).transform.position.y)) * 1.25f;

        //Consumables
        if (consumable) {
            // The index i is used for both inventoryHolder's children and inventoryItems, so the
            // two must line up. Slots holding "blank_item" produce no button.
            for (int i = 0; i < partyController.inventoryHolder.childCount; i++) {
                if (partyController.inventoryItems[i].prefabName != "blank_item" && partyController.inventoryItems[i].consumable) {
                    print("Making Item Button:" + partyController.inventoryItems[i].prefabName);

                    GameObject clonedObject = Instantiate(itemButton, charSelectMenu.transform.GetChild(0).transform.position + newPos, Quaternion.identity);
                    RectTransform rTransform = clonedObject.GetComponent<RectTransform>();

                    clonedObject.transform.SetParent(skillAbilitySpellButtonHolder, true);
                    rTransform.localScale = new Vector3(scaler, 1, 1);

                    clonedObject.transform.GetChild(0).GetComponent<Image>().sprite = partyController.inventoryHolder.GetChild(i).GetComponent<SpriteRenderer>().sprite;
                    // Child 0 is named "<inventoryIndex>/<prefabName>/0", for example index 4
                    // gives "4/" followed by the prefab name and "/0".
                    clonedObject.transform.GetChild(0).name = i.ToString() + "/" + partyController.inventoryItems[i].prefabName + "/" + 0.ToString();

                    // The stack-count badge appears only for stacks larger than 1, so a single
                    // item shows no number.
                    if (partyController.inventoryItems[i].numberInStack > 1) {
                        clonedObject.transform.GetChild(1).gameObject.SetActive(true);
                        clonedObject.transform.GetChild(1).transform.GetChild(0).transform.GetChild(0).GetComponent<Text>().text = partyController.inventoryItems[i].numberInStack.ToString();
                    }

                    //Adjust for off-screen buttons.
                    if (clonedObject.GetComponent<RectTransform>().transform.position.x > buttonLineUp[2].GetComponent<RectTransform>().transform.position.x) {

                        // Unlike the combat grid, a wrapped item row is anchored back on
                        // charSelectMenu's first child.
                        newPos[0] = 0;
                        newPos[1] -= distanceToNextButton;


                        clonedObject.transform.position = charSelectMenu.transform.GetChild(0).transform.position + newPos;

                    }
                    newPos[0] += distanceToNextButton;

                    clonedObject.SetActive(true);


                }
            }
        }

        // As in the spell list, the first and last button positions are recorded.
        if (skillAbilitySpellButtonHolder.childCount > 0) {
            firstItemSpellLoc = skillAbilitySpellButtonHolder.GetChild(0).transform.position;
            lastItemSpellLoc = skillAbilitySpellButtonHolder.GetChild(skillAbilitySpellButtonHolder.childCount - 1).transform.position;

            campingUIElements[0].transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(true);

            print("GETTING ITEM BUTTONS");

            Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(skillAbilitySpellButtonHolder, true, 0, 0);

            print(Tracker.ST.uiJoystickController.objectsList.Count);

            if (Tracker.ST.uiJoystickController.objectsList.Count > 0) {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];


                if (Tracker.ST.buttonHighlighter.myTarget) {
                    if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) {
                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                    }
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];

            }

        } else {
            print("Restarting Time 10");
            Time.timeScale = 1f;
        }

        // When nothing was built, clicking and the lore dropdown are always restored. Menu state
        // and quick slots are restored only in combat, and quick slots stay hidden for a summoned
        // entity.
        if (skillAbilitySpellButtonHolder.childCount == 0) {
            sceneController.disableAllClicking = false;
            Tracker.ST.uiController.loreDropdown.interactable = true;
            if (combatCycler != null) {
                aMenuIsOpen = false;
                if (!combatCycler.currentEntityController.summoned) {
                    combatCycler.quickSlots.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// While time is advancing, the player buttons are left in place.
    /// </summary>
    public void ClearPlayerButtons() {
        if (Tracker.ST.timeController.timeAdvancing) {
            return;
        }

        // Destroy is deferred until the end of the frame, so the children still exist and are
        // counted until then.
        foreach (Transform child in playerButtonHolder) {
            Destroy(child.gameObject);
        }

    }

    #endregion
}
