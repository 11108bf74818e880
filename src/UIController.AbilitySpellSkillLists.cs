/*
 * Fills one shared grid of slot objects, the children of combatSkillsHolder, with the current
 * character's abilities, spells or skills, and handles picking a piece of worn equipment. Each
 * slot uses its children by position: child 1 is a progress Slider, child 2 the level Text, child
 * 3 a mastery or learning Slider, child 4 a marker that replaces it, child 5 a lock icon, and
 * child 6 a tier marker. The three Populate methods all follow the same order: clear the lock
 * overlays, reset every slot, fill the slots in list order, set the paging buttons and quick
 * slots, then call CheckQuickSlotStatus and SetSkillButtons. Ability and spell paging keep their
 * offsets in partyController.abilityStartNum and spellStartNum, and ChangeSpellIndex moves those
 * offsets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Rebuilds the grid from the ability list of characterStats and shows the talent slot. The
    /// list is also stored in the abilityBase field.
    /// </summary>
    public void PopulateAbilities()
    {
        EmtpySkillLocks();
        RefreshSkillButtons();
        print("Populating Abilities");
        Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
        specialAbilitySlot.SetActive(true);
        skillPointsDisplayGroup.SetActive(false);
        skillMenuButton.SetActive(false);
        increaseSkillMenuGroup.SetActive(false);
        quickSlotGroup.SetActive(true);
        maxLevelBox.transform.parent.gameObject.SetActive(false);
        spellLegend.SetActive(true);
        abilityLevelBox2Text.text = "";
        skillInformationBoxText.text = "";
        // The talent slot shows a fixed label in child 2 and, in child 0, the icon named after
        // characterStats.specialAbilityName.
        specialAbilitySlot.transform.GetChild(2).GetComponent<Text>().text = "Talent";
        specialAbilitySlot.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + characterStats.specialAbilityName);

        abilityBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        // The header icon copies the sprite of child 0 of abilitySpellIcon. PopulateSpells uses
        // child 1 and PopulateSkills uses child 2.
        abilitySpellIcon.GetComponent<Image>().sprite = abilitySpellIcon.transform.GetChild(0).gameObject.GetComponent<Image>().sprite;

        // Every slot is reset before filling, because a page can fill fewer slots than the
        // previous page did. The reset sets a blank sprite and a white tint, hides the lock icon
        // and progress slider, and clears the level text.
        foreach (Transform go in combatSkillsHolder.transform)
        {
            Image img = go.gameObject.GetComponent<Image>();
            img.sprite = Resources.Load<Sprite>("Abilities/" + "Blank");
            img.color = Color.white;
            go.transform.GetChild(5).gameObject.SetActive(false);
            go.transform.GetChild(1).gameObject.SetActive(false);
            go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "";
        }

        // Also hides the mastery slider, the mastered marker and the tier marker on every slot, so
        // stale state from another tab cannot show through.
        for (int i = 0; i < combatSkillsHolder.transform.childCount; i++)
        {
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(3).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(4).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(6).gameObject.SetActive(false);
        }

        int slotIndex = 0;

        // Collects every non-empty givesAbility name. The next loop removes names the character
        // already has, which leaves only abilities still to be added.
        List<string> grantedAbilities = new List<string>();
        for (int i = 0; i < abilityBase.Count; i++)
        {
            if(abilityBase[i].givesAbility != null && abilityBase[i].givesAbility != "")
            {
                grantedAbilities.Add(abilityBase[i].givesAbility);
            }
        }

        for (int i = 0; i < abilityBase.Count; i++)
        {
            // Remove drops only one copy per match. If two abilities grant "X" and "X" appears
            // once in the list, one "X" stays in grantedAbilities.
            if(grantedAbilities.Contains(abilityBase[i].skillName))
            {
                grantedAbilities.Remove(abilityBase[i].skillName);
            }

        }


        // Passes the hero's position in partyMembers together with the granted names that are not
        // yet present.
        partyController.AddAbilitiesToHero(partyController.partyMembers.IndexOf(currentCharacter), grantedAbilities);

        // When everything fits on one page the offset is reset, so a leftover offset from another
        // character cannot hide abilities.
        if (abilityBase.Count <= 16)
        {
            partyController.abilityStartNum = 0;
        }

        int numberToDisplay = 16;


        // The window is measured on the index i over all abilities, owned or not, while slotIndex
        // advances only for owned ones. With abilityStartNum 16 and 32 abilities, only owned
        // abilities at indices 16 to 31 appear, so the page can hold fewer than 16.
        for (int i = 0; i < abilityBase.Count; i++)
        {
            if (abilityBase[i].doIHaveThisSkill && i >= partyController.abilityStartNum && i < (numberToDisplay + partyController.abilityStartNum))
            {
                GameObject go = combatSkillsHolder.transform.GetChild(slotIndex).gameObject;

                print("I " + characterStats.name + " have the Skill  " + abilityBase[i].skillName);
                go.transform.GetChild(1).gameObject.SetActive(true);
                // The progress slider shows the leveler's amount toward the next level for this
                // ability name.
                go.transform.GetChild(1).gameObject.GetComponent<Slider>().value = leveler.AmountToNexAbilitytLVL(currentCharacter, abilityBase[i].skillName);
                go.transform.GetChild(2).gameObject.GetComponent<Text>().text = abilityBase[i].skill_Lvl.ToString();
                go.transform.GetChild(2).gameObject.SetActive(true);
                Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + abilityBase[i].skillName);
                go.transform.GetChild(3).gameObject.SetActive(true);
                go.transform.GetChild(3).gameObject.GetComponent<Slider>().value = abilityBase[i].mastery;
                // Once mastery reaches 1, the mastered marker in child 4 replaces the mastery
                // slider.
                if (abilityBase[i].mastery >= 1)
                {
                    go.transform.GetChild(3).gameObject.SetActive(false);
                    go.transform.GetChild(4).gameObject.SetActive(true);
                }
                combatSkillsHolder.transform.GetChild(slotIndex).GetComponent<Image>().sprite = skillIcon;

                // An ability is locked when its lockedBy names another ability, looked up in
                // characterStats.skillsHolder.myAbilities, whose mastery is below 1.
                if (abilityBase[i].lockedBy != null && abilityBase[i].lockedBy != "" && Parser.GetAbilityBase(characterStats.skillsHolder.myAbilities, abilityBase[i].lockedBy).mastery < 1)
                {

                    // The lock overlay is a new copy of the spellLock template, placed over the
                    // slot and parented under spellLockHolder instead of under the slot.
                    GameObject spellLock = Instantiate(this.spellLock.gameObject, go.transform.position, Quaternion.identity);
                    spellLock.transform.SetParent(spellLockHolder);

                    // localScale is set after SetParent, so the windowAdjustment factor is
                    // relative to spellLockHolder's scale.
                    spellLock.transform.localScale = Vector3.one * windowAdjustment;

                    spellLock.transform.position = go.transform.position;
                    spellLock.SetActive(true);

                    // The slot's button is disabled, and child 5 shows the icon of the ability
                    // that holds the lock.
                    combatSkillsButtons[slotIndex].interactable = false;
                    go.transform.GetChild(5).gameObject.SetActive(true);
                    go.transform.GetChild(5).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + abilityBase[i].lockedBy);
                }
                slotIndex++;
            }

        }

        // The down button appears while more abilities exist past the current page. For example,
        // 20 abilities with offset 0 gives 20 > 16, so the button shows. This count also includes
        // abilities the character does not own.
        if (abilityBase.Count > (partyController.abilityStartNum + 16))
        {
            downSpellsButton.gameObject.SetActive(true);
        }
        else
        {
            downSpellsButton.gameObject.SetActive(false);
        }

        if (partyController.abilityStartNum != 0)
        {
            upSpellsButton.gameObject.SetActive(true);
        }
        else
        {
            upSpellsButton.gameObject.SetActive(false);
        }

        // Quick slot i takes the icon named by myQuickChoices[i], so quickSlotHolder needs at
        // least as many children as there are choices.
        for (int i = 0; i < characterStats.myQuickChoices.Count; i++)
        {
            Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + characterStats.myQuickChoices[i]);
            quickSlotHolder.transform.GetChild(i).GetComponent<Image>().sprite = skillIcon;
        }

        CheckQuickSlotStatus();
        SetSkillButtons();
    }

    /// <summary>
    /// Moves the page offset of whichever list is showing, then calls the matching toggle. Spells
    /// are checked first, so if both flags are set only the spell offset changes.
    /// </summary>
    public void ChangeSpellIndex(int amountToChange)
    {
        if(displaySpells)
        {
            // The clamp runs from 0 to the full spell count, not the count of shown spells. With
            // 20 spells, offset 16 plus 16 clamps to 20.
            partyController.spellStartNum = Mathf.Clamp(partyController.spellStartNum + amountToChange, 0, characterStats.skillsHolder.mySpells.Count);
            ToggleSpells();
            return;
        }

        if(displayAbilities)
        {
            partyController.abilityStartNum = Mathf.Clamp(partyController.abilityStartNum + amountToChange, 0, characterStats.skillsHolder.myAbilities.Count);
            ToggleAbilities();
        }
    }

    /// <summary>
    /// Rebuilds the grid from the character's spells. A spell is shown only if the character has it
    /// and it is in the spell book or learned. Paging counts shown spells only, and a spell can be
    /// locked behind an unlearned spell named in lockedBy.
    /// </summary>
    public void PopulateSpells()
    {
        // spellNumber starts at -1 and is incremented before the window test, so the first shown spell
        // gets spellNumber 0. The window then runs from spellStartNum through spellStartNum + 15 among
        // shown spells.
        int spellNumber = -1;
        int numberToDisplay = 16;
        int totalNumber = 0;

        print("Populating Spells");

        Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
        specialAbilitySlot.SetActive(false);
        skillPointsDisplayGroup.SetActive(false);
        skillMenuButton.SetActive(false);
        increaseSkillMenuGroup.SetActive(false);
        quickSlotGroup.SetActive(true);
        maxLevelBox.transform.parent.gameObject.SetActive(false);
        RefreshSkillButtons();

        EmtpySkillLocks();

        spellLegend.SetActive(true);
        abilityLevelBox2Text.text = "";
        skillInformationBoxText.text = "";

        List<SpellBase> spells = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        // The header icon takes the sprite of child 1 of abilitySpellIcon.
        abilitySpellIcon.GetComponent<Image>().sprite = abilitySpellIcon.transform.GetChild(1).gameObject.GetComponent<Image>().sprite;

        foreach (Transform go in combatSkillsHolder.transform)
        {
            Image img = go.gameObject.GetComponent<Image>();
            img.sprite = Resources.Load<Sprite>("Abilities/" + "Blank");
            img.color = Color.white;
            go.transform.GetChild(5).gameObject.SetActive(false);
            go.transform.GetChild(1).gameObject.SetActive(false);
            go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "";
            // The lock icon's object name is cleared here because the fill loop uses it to carry
            // "skillName/lockedBy" to the lock step.
            go.transform.GetChild(5).name = "";
        }

        for (int i = 0; i < combatSkillsHolder.transform.childCount; i++)
        {
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(3).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(4).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(6).gameObject.SetActive(false);
        }

        int slotIndex = 0;

        // The item in equipment slot 6 supplies the attributeList that decides which spells can be
        // locked.
        ItemBase base1 = characterStats.equipmentHolder.transform.GetChild(6).GetComponent<ItemHolder>().itemBase;

        // The first pass only counts shown spells, to decide whether paging is needed at all.
        for (int i = 0; i < spells.Count; i++)
        {
            if (spells[i].doIHaveThisSkill)
            {
                if (spells[i].inSpellBook || spells[i].isLearned)
                {
                    totalNumber++;
                }
            }
        }

        if (totalNumber <= 16)
        {
            partyController.spellStartNum = 0;
        }

        // The counter is cleared so the second pass can count shown spells again for the down
        // button.
        totalNumber = 0;

        // The tier the character can reach is the larger of the SPI and MND stat bonuses plus 1,
        // with no value below 0. For example, bonuses of 2 and 3 give 4, so spells of tier 5 and
        // up get the tier marker.
        float spellTier = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(characterStats.totalSPI), partyController.GetStatBonus(characterStats.totalMND)) + 1f, 0, 9999);

        List<ItemBase> checkItems = new List<ItemBase>();

        // Worn equipment at indices 3, 9 and 11 is checked for the spell, and a match prevents the
        // lock.
        checkItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[3]);
        checkItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[9]);
        checkItems.Add(Tracker.ST.uiController.characterStats.myWornEquipmentIB[11]);

        for (int i = 0; i < spells.Count; i++)
        {
            if (spells[i].doIHaveThisSkill && (spells[i].inSpellBook || spells[i].isLearned))
            {

                // Both counters rise only for shown spells, so the window is measured in shown
                // spells. With spellStartNum 16, shown spells numbered 16 to 31 fill the page.
                spellNumber++;
                totalNumber++;

                if (spellNumber >= partyController.spellStartNum && spellNumber < (numberToDisplay + partyController.spellStartNum))
                {
                    GameObject go = combatSkillsHolder.transform.GetChild(slotIndex).gameObject;

                    print("I have the Spell " + spells[i].skillName);
                    go.transform.GetChild(1).gameObject.SetActive(true);
                    go.transform.GetChild(1).gameObject.GetComponent<Slider>().value = leveler.AmountToNexAbilitytLVL(currentCharacter, spells[i].skillName);
                    // The displayed level adds bonusLevels to skill_Lvl.
                    go.transform.GetChild(2).gameObject.GetComponent<Text>().text = (spells[i].skill_Lvl + spells[i].bonusLevels).ToString();
                    go.transform.GetChild(2).gameObject.SetActive(true);
                    go.transform.GetChild(5).name = (spells[i].skillName + "/" + spells[i].lockedBy);

                    // A fully learned spell shows the marker in child 4. Otherwise the child 3
                    // slider shows percentLearned.
                    if (spells[i].percentLearned >= 1)
                    {
                        go.transform.GetChild(3).gameObject.SetActive(false);
                        go.transform.GetChild(4).gameObject.SetActive(true);
                    }
                    else
                    {
                        go.transform.GetChild(3).gameObject.SetActive(true);
                        go.transform.GetChild(3).gameObject.GetComponent<Slider>().value = spells[i].percentLearned;
                    }

                    Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + spells[i].skillName);

                    Image skill = combatSkillsHolder.transform.GetChild(slotIndex).GetComponent<Image>();
                    // The tier marker shows whenever the spell's tier is above the character's
                    // reach, whether or not the slot is later locked.
                    skill.transform.GetChild(6).gameObject.SetActive((spells[i].spellTier > spellTier));
                    skill.color = Color.white;
                    skill.sprite = skillIcon;
                    // The button is read before slotIndex advances, so it belongs to the slot just
                    // filled.
                    Button button = combatSkillsButtons[slotIndex];
                    slotIndex++;


                    // The lock is considered only for an unlearned spell that appears in the
                    // slot-6 item's attributeList and is not that list's first entry. When this
                    // test or the lockedBy test fails, isLocked is left unchanged.
                    if (!spells[i].isLearned && base1.attributeList.Contains(spells[i].skillName) && spells[i].skillName != base1.attributeList[0]) {
                        if (spells[i].lockedBy != null && spells[i].lockedBy != "")
                        {

                            SpellBase sBase = Parser.GetSpellBase(characterStats.skillsHolder.mySpells, spells[i].lockedBy);

                            // The lock applies while the locking spell is neither learned nor at
                            // least half learned. For example, a locker at 0.4 locks the spell and
                            // one at 0.5 unlocks it.
                            if (!sBase.isLearned && sBase.percentLearned < .5f)
                            {
                                print(sBase.skillName + " is not Learned. Applying Lock to " + spells[i].skillName);

                                // Any of the checked worn items carrying the spell lifts the lock,
                                // and isLocked is set to false.
                                if(!Parser.CheckForSpellOnItems(spells[i], checkItems))
                                {
                                    spells[i].isLocked = true;

                                    GameObject spellLock = Instantiate(this.spellLock.gameObject, go.transform.position, Quaternion.identity);
                                    spellLock.transform.SetParent(spellLockHolder);

                                    spellLock.transform.localScale = Vector3.one * windowAdjustment;
                                    spellLock.transform.position = go.transform.position;
                                    spellLock.SetActive(true);

                                    button.interactable = false;
                                    // Splitting the stored name at '/' gives the locker's name at
                                    // index 1, which picks the lock icon.
                                    string[] locker = go.transform.GetChild(5).name.Split('/');
                                    go.transform.GetChild(5).gameObject.SetActive(true);
                                    go.transform.GetChild(5).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + locker[1]);
                                }
                                else
                                {
                                    spells[i].isLocked = false;
                                }
                            }
                            else if (sBase.isLearned || sBase.percentLearned >= .5f)
                            {
                                spells[i].isLocked = false;
                            }
                        }
                    }

                    // Only buttons that are still interactable are dimmed for a tier that is too
                    // high, so locked slots keep their white tint. The dim colour is grey at half
                    // alpha.
                    if (button.interactable)
                    {

                        if(spells[i].spellTier > spellTier)
                        {
                            skill.color = new Color(.75f, .75f, .75f, .5f);
                        }
                    }
                }
            }

        }



        // The down button uses the count of shown spells, unlike abilities, which count the whole
        // list.
        if (totalNumber > (partyController.spellStartNum + 16))
        {
            downSpellsButton.gameObject.SetActive(true);
        }
        else
        {
            downSpellsButton.gameObject.SetActive(false);
        }

        if (partyController.spellStartNum != 0)
        {
            upSpellsButton.gameObject.SetActive(true);
        }
        else
        {
            upSpellsButton.gameObject.SetActive(false);
        }

        for (int i = 0; i < characterStats.myQuickChoices.Count; i++)
        {
            Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + characterStats.myQuickChoices[i]);
            quickSlotHolder.transform.GetChild(i).GetComponent<Image>().sprite = skillIcon;
        }


        CheckQuickSlotStatus();
        SetSkillButtons();
    }

    public void FillLockInfo() {

    }

    /// <summary>
    /// Shows every entry of mySkills in list order, owned or not. There is no paging, so the grid
    /// needs as many slots as there are skills, and the paging buttons are hidden.
    /// </summary>
    public void PopulateSkills()
    {
        EmtpySkillLocks();
        RefreshSkillButtons();

        print("Populating Skills");
        Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
        specialAbilitySlot.SetActive(false);
        skillPointsDisplayGroup.SetActive(true);
        skillMenuButton.SetActive(false);
        maxLevelBox.transform.parent.gameObject.SetActive(false);
        // The skill point count is written before the grid is filled.
        skillPointsTexBox.text = characterStats.skillPoints.ToString();

        skillBase = characterStats.skillsHolder.mySkills;
        print("Setting up SkillBase for: " + characterStats.name);

        upSpellsButton.gameObject.SetActive(false);
        downSpellsButton.gameObject.SetActive(false);

        // Viewing skills marks the hero's skill points as seen and hides that hero's indicator in
        // ui_skillIndicators. This happens only for characters listed in
        // partyController.allCharacterStats.
        if (characterStats && characterStats.heroBase != null)
        {
            if (partyController.allCharacterStats.Contains(characterStats))
            {
                characterStats.heroBase.sawSkillPoints = true;
                int heroIndex = Parser.GetHeroIndex(characterStats.name);
                ui_skillIndicators[heroIndex].SetActive(false);
            }
        }

        spellLegend.SetActive(false);

        abilityLevelBox2Text.text = "";

        // The header icon takes the sprite of child 2 of abilitySpellIcon.
        abilitySpellIcon.GetComponent<Image>().sprite = abilitySpellIcon.transform.GetChild(2).gameObject.GetComponent<Image>().sprite;

        // This reset also hides the level text object, because every skill slot turns it back on
        // below.
        foreach (Transform go in combatSkillsHolder.transform)
        {
            Image img = go.gameObject.GetComponent<Image>();
            img.sprite = Resources.Load<Sprite>("Abilities/" + "Blank");
            img.color = Color.white;
            go.transform.GetChild(1).gameObject.SetActive(false);
            go.transform.GetChild(2).gameObject.SetActive(false);
            go.transform.GetChild(5).gameObject.SetActive(false);
            go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "";
        }
        // The button on slot 15 is always disabled on this tab.
        combatSkillsHolder.transform.GetChild(15).GetComponent<Button>().interactable = false;

        for (int i = 0; i < combatSkillsHolder.transform.childCount; i++)
        {
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(3).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(4).gameObject.SetActive(false);
            combatSkillsHolder.transform.GetChild(i).gameObject.transform.GetChild(6).gameObject.SetActive(false);
        }

        int slotIndex = 0;

        // Every skill takes the next slot, owned or not, so slot positions match list order.
        for (int i = 0; i < skillBase.Count; i++)
        {
            if (skillBase[i].doIHaveThisSkill)
            {
                print("I " + characterStats.name + " have the Skill  " + skillBase[i].skillName);
                print("IX = " + slotIndex);
                GameObject go = combatSkillsHolder.transform.GetChild(slotIndex).gameObject;
                go.transform.GetChild(1).gameObject.SetActive(true);
                go.transform.GetChild(1).gameObject.GetComponent<Slider>().value = leveler.AmountToNexAbilitytLVL(currentCharacter, skillBase[i].skillName);

                float skillBonuses = partyController.GetSkillBonuses(characterStats, skillBase[i].skillName);
                print("Stat Bonus Mult: " + skillBonuses);

                float skillLvl = skillBase[i].skill_Lvl;
                // The combined level is the bonus multiplier times the base level, rounded, plus
                // outsideEnhancement. For example, 1.2 × 7 = 8.4 rounds to 8, and +1 gives 9.
                // Mathf.RoundToInt sends exact halves to the even integer.
                float combinedSkillLevel = (Mathf.RoundToInt(skillBonuses * skillLvl)) + skillBase[i].outsideEnhancement;

                print("Combined Skill " + skillBase[i].skillName + ": " + combinedSkillLevel);
                print("Regular Skill " + skillBase[i].skillName + ": " + skillLvl);


                go.transform.GetChild(2).gameObject.SetActive(true);
                // When GetHighestSkill is true, a level below the base shows in orange and an
                // equal or higher level in gold. Otherwise the text is white.
                if (combinedSkillLevel < skillLvl)
                {
                    if (partyController.GetHighestSkill(characterStats.gameObject, skillBase[i].skillName))
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FF6E00>" + combinedSkillLevel.ToString() + "</color>";
                    }
                    else
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FFFFFF>" + combinedSkillLevel.ToString() + "</color>";
                    }

                }
                else if (combinedSkillLevel > skillLvl)
                {
                    if (partyController.GetHighestSkill(characterStats.gameObject, skillBase[i].skillName))
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FAC960>" + combinedSkillLevel.ToString() + "</color>";
                    }
                    else
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FFFFFF>" + combinedSkillLevel.ToString() + "</color>";
                    }
                }
                else if (combinedSkillLevel == skillLvl)
                {
                    if (partyController.GetHighestSkill(characterStats.gameObject, skillBase[i].skillName))
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FAC960>" + combinedSkillLevel.ToString() + "</color>";
                    }
                    else
                    {
                        go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FFFFFF>" + combinedSkillLevel.ToString() + "</color>";
                    }
                }

               

                Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + skillBase[i].skillName);

               
                

                combatSkillsHolder.transform.GetChild(slotIndex).GetComponent<Image>().sprite = skillIcon;
                slotIndex++;
            }
            else
            {
                // A skill the character lacks gets a red tint, a hidden progress slider and the
                // level 0, but still shows its icon.
                combatSkillsHolder.transform.GetChild(slotIndex).GetComponent<Image>().color = new Color(1f, 0f, 0f, .75f);

                print("I " + characterStats.name + " do not have the Skill  " + skillBase[i].skillName);
                print("IX = " + slotIndex);
                GameObject go = combatSkillsHolder.transform.GetChild(slotIndex).gameObject;
                go.transform.GetChild(1).gameObject.SetActive(false);
                go.transform.GetChild(1).gameObject.GetComponent<Slider>().value = leveler.AmountToNexAbilitytLVL(currentCharacter, skillBase[i].skillName);

                float skillBonuses = 0;
                print("Stat Bonus Mult: " + skillBonuses);

                float skillLvl = 0;
                float combinedSkillLevel = 0;

                print("Combined Skill " + skillBase[i].skillName + ": " + combinedSkillLevel);
                print("Regular Skill " + skillBase[i].skillName + ": " + skillLvl);

                go.transform.GetChild(2).gameObject.SetActive(true);
                go.transform.GetChild(2).gameObject.GetComponent<Text>().text = "<color=#FFFFFF>" + 0 + "</color>";

                Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + skillBase[i].skillName);
                combatSkillsHolder.transform.GetChild(slotIndex).GetComponent<Image>().sprite = skillIcon;
                slotIndex++;
            }
        }

		for (int i = 0; i < characterStats.myQuickChoices.Count; i++)
		{

            Sprite skillIcon = Resources.Load<Sprite>("Abilities/" + characterStats.myQuickChoices[i]);
            quickSlotHolder.transform.GetChild(i).GetComponent<Image>().sprite = skillIcon;
		}

        // The first child of the points group shows only when unspent skill points remain.
        skillPointsDisplayGroup.transform.GetChild(0).gameObject.SetActive(characterStats.skillPoints > 0);
		// currentSkill indexes skillBase directly and has to be within its range.
		skillImage.sprite = Resources.Load<Sprite>("Abilities/" + skillBase[currentSkill].skillName);


        CheckQuickSlotStatus();
        SetSkillButtons();
    }

    /// <summary>
    /// Opens the stats of the equipment slot that was clicked. The selected object's name must look
    /// like "name-N", where N is the 1-based child index under equipmentHolder, so "Slot-3" selects
    /// child 2. A name without '-' or with a non-number after it returns before anything else
    /// changes.
    /// </summary>
    public void FetchCharacterItemStats()
    {
        print("Fetching Character Item");

        markForSaleButton.SetActive(false);
        combatSlotFillStart = false;
        readButton.SetActive(false);
        trashOptions.SetActive(false);

        identifyButton.SetActive(false);
        noteController.CloseScroll();

        characterStats = currentCharacter.GetComponent<EntityStats>();
        // The old highlighter is destroyed before PlaceItemHighlighter places a new one on the
        // selected object.
        Destroy(availabilityHighlighter);
        if (EventSystem.current.currentSelectedGameObject)
        {
            string strCut = EventSystem.current.currentSelectedGameObject.name;
            string[] strs = strCut.Split('-');

            if (strs.Length > 1)
            {
                if (!int.TryParse(strs[1], out int num))
                {
                    print("Tried to parse char item but failed");
                    print("strCut[1]: " + strs[1]);
                    return;
                }
            }
            else
            {
                return;
            }

            if (strCut != "IdentifyButton")
            {
                currentItem = characterStats.equipmentHolder.transform.GetChild(int.Parse(strs[1]) - 1).gameObject;
            }


            // From here on, currentItem, its itemBase and the selected object stay in fields for
            // the other item actions.
            currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;

            currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
            currentlyClickedItem = currentItem;

            PlaceItemHighlighter(currentlySelectedItem);

            // The stats panel stays hidden for an empty equipment slot, whose item has prefabName
            // "blank_item".
            itemStatsDisplay.SetActive(currentItemBase.prefabName != "blank_item");

            // With the duplicate view open, both the stats panel and the sale button stay hidden.
            if(duplicateOpen)
            {
                itemStatsDisplay.SetActive(false);
                markForSaleButton.SetActive(false);
            }

            // The item boxes are filled only when the view is not in give-item mode.
            if (!giveItemToggle)
            {
                DetectItemTypeToFillBoxes();
                FillItemBoxes();
            }

            secondaryIndicatorHolder.SetActive(statsUp);
            tertiaryIndicatorHolder.SetActive(resistUp);

            charStatsDisplay.SetActive(false);
            charResistDisplay.SetActive(false);


            // For an empty slot the indicator holders take the opposite of statsUp and resistUp,
            // and each character panel shows where its indicator is hidden. For example, with
            // statsUp true the secondary indicator hides and charStatsDisplay shows, unless the
            // duplicate view is open.
            if (currentItemBase.prefabName == "blank_item")
            {
                secondaryIndicatorHolder.SetActive(!statsUp);
                tertiaryIndicatorHolder.SetActive(!resistUp);

                if(!duplicateOpen)
                {
                    charStatsDisplay.SetActive(!secondaryIndicatorHolder.activeSelf);
                    charResistDisplay.SetActive(!tertiaryIndicatorHolder.activeSelf);
                }
            }

            trashIcon.SetActive(false);

            // Hides the object three parents above the combat resolution text box, along with the
            // trash icon and the collect button.
            combatResolutionTextBox.transform.parent.transform.parent.transform.parent.gameObject.SetActive(false);

            collectItemsButton.SetActive(false);
        }
        else
        {
            print("currentSelectedGameObject was null on FetchCharacterItemStats");
        }

    }
}
