/*
 * Fills the skill, ability and spell detail panel from whatever UI element the EventSystem
 * currently has selected. The key is the first '_'-separated piece of that element's Image sprite
 * name, looked up in the character's skill, ability and spell lists from its EntityStats.
 * FetchAbilityStats first resets panel parts and fills the level boxes if the key names a spell or
 * ability. It then branches on ability, spell or skill using the full sprite name, filling texts,
 * the level display and damage or stat icons. SetSpellBoxes and SetAbilityBoxes fill the name,
 * level and cost boxes at index currentAbility, so that field must be set before calling them.
 * FetchSpecialAbilityStats shows the character's special ability, or, in spell view, the school of
 * currentSpell, which FetchAbilityStats assigns.
 */
using System;
using UnityEngine;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Shows the character's special ability instead of a list entry. It hides the tier info,
    /// legend, add/remove button, skill info button and both stat icons, then writes the name, cost
    /// and description from EntityStats fields. It needs a current EventSystem selection that has
    /// an Image with a sprite.
    /// </summary>
    public void FetchSpecialAbilityStats()
    {
        tierInfo.transform.parent.gameObject.SetActive(false);
        spellLegend.SetActive(false);
        characterStats = currentCharacter.GetComponent<EntityStats>();
        addOrRemoveASButton.gameObject.SetActive(false);
        skillInfoButton.SetActive(false);
        // Hides the first two children of statIconHolder, so the holder needs at least two
        // children.
        for (int i = 0; i < 2; i++)
        {
            statIconHolder.GetChild(i).gameObject.SetActive(false);
        }
        // The key is the text before the first underscore of the sprite name; a sprite named
        // "Fireball_icon" gives "Fireball", and a name without '_' is used whole.
        string[] array = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Image>().sprite.name.Split('_');
        itemStatsString = array[0];
        currentlySelectedItem = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        _ = currentlySelectedItem.GetComponent<UnityEngine.UI.Image>().sprite.name;
        PlaceItemHighlighter(currentlySelectedItem);
        // These lists are read through the SkillsHolder component on mySkillsHolder, while
        // FetchAbilityStats reads them from characterStats.skillsHolder.
        skillBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().mySkills;
        abilityBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        spellBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        UnityEngine.UI.Text text = skillInformationBoxText;
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        skillNameBoxText.text = characterStats.specialAbilityName;
        // The cost is looked up by the special ability's name in the character's myAbilities list,
        // with false as the last argument.
        skillCostBoxText.text = "<color=#FFF4C2>Cost: </color>" + Parser.GetAbilityCost(characterStats, characterStats.skillsHolder.myAbilities, characterStats.specialAbilityName, false).ToString();
        text.text = characterStats.specialAbilityText;
        abilityLevelBoxText.text = "";
        abilityLevelBox2Text.text = "";
        // In spell view, the name and description are replaced by the school of currentSpell, the
        // spell last picked in FetchAbilityStats' spell branch.
        if (displaySpells)
        {
            skillNameBoxText.text = currentSpell.m_MagicType.ToString();
            text.text = "This spell belongs to the " + currentSpell.m_MagicType.ToString() + " school of magic";
        }
    }

    /// <summary>
    /// Rebuilds the detail panel for the current selection. Steps run in order: reset panel parts,
    /// fill the level boxes by key, run one of the ability, spell or skill branches, play a sound,
    /// then clear everything again if the key is "Blank".
    /// </summary>
    public void FetchAbilityStats()
    {
        print("Fetching Anility Stats");
        // A missing or destroyed selection converts to false, so the method leaves before changing
        // any UI.
        if (!UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
        {
            print("No currently seleected object, UIC");
            return;
        }
        Tracker.ST.gameVariables.tutorialObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        addOrRemoveASButton.gameObject.SetActive(false);
        characterStats = currentCharacter.GetComponent<EntityStats>();
        skillInfoButton.SetActive(true);
        // Both stat icons start hidden; the skill branch turns back on the ones it fills.
        for (int i = 0; i < 2; i++)
        {
            statIconHolder.GetChild(i).gameObject.SetActive(false);
        }
        increaseSkillMenuGroup.SetActive(true);
        // The quick slot group is hidden in skills view and shown otherwise.
        quickSlotGroup.SetActive(!displaySkills);
        // The level boxes stay hidden unless the key matches a spell or ability below.
        toNextLevelBox.transform.parent.gameObject.SetActive(false);
        maxLevelBox.transform.parent.gameObject.SetActive(false);
        string[] array = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Image>().sprite.name.Split('_');
        itemStatsString = array[0];
        print(itemStatsString);
        currentlySelectedItem = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // name is the full sprite name and is used for the Find/HasSkill branch tests, while
        // itemStatsString, the prefix, is used for the index lookups.
        string name = currentlySelectedItem.GetComponent<UnityEngine.UI.Image>().sprite.name;
        PlaceItemHighlighter(currentlySelectedItem);
        // These assign the list fields; the locals declared below shadow two of them, which is why
        // later code writes this.abilityBase and this.spellBase to reach the lists.
        skillBase = characterStats.skillsHolder.mySkills;
        this.abilityBase = characterStats.skillsHolder.myAbilities;
        this.spellBase = characterStats.skillsHolder.mySpells;
        UnityEngine.UI.Text text = skillInformationBoxText;
        teamLeaderInfoBox.gameObject.SetActive(false);
        teamLeaderTotalBox.gameObject.SetActive(false);
        abilityLevelBox2Text.text = "";
        tierInfo.transform.parent.gameObject.SetActive(false);
        // Both lookups use the key. If both find an entry, the ability block runs second, so its
        // level boxes and lastSelectedAbility win.
        SpellBase spellBase = Parser.GetSpellBase(characterStats.skillsHolder.mySpells, itemStatsString);
        AbilityBase abilityBase = Parser.GetAbilityBase(characterStats.skillsHolder.myAbilities, itemStatsString);
        if (spellBase != null && (bool)characterStats)
        {
            print("isSpell");
            toNextLevelBox.transform.parent.gameObject.SetActive(true);
            maxLevelBox.transform.parent.gameObject.SetActive(true);
            UnityEngine.UI.Text toNextLevelText = toNextLevelBox;
            // The distance to the next level is rounded after adding 1; a return value of 4.3
            // becomes 5.3 and displays as 5.
            int toNextLevel = Mathf.RoundToInt(leveler.AmountToNextSkillLVL2(null, characterStats, spellBase.skillName, false, isSpell: true) + 1f);
            toNextLevelText.text = toNextLevel + " to Next Level";
            UnityEngine.UI.Text maxLevelText = maxLevelBox;
            string maxLevelLabel = "Max Level: ";
            // The spell maximum adds bonus levels and the character's spell modifier: 10 + 2 + 1
            // shows "Max Level: 13".
            float maxLevel = spellBase.max_Level + spellBase.bonusLevels + characterStats.modMaxSpellLvl;
            maxLevelText.text = maxLevelLabel + maxLevel;
            // Only one of the two last-selected entries is kept; setting the spell clears the
            // ability.
            Tracker.ST.spellDetails.lastSelectedSpell = spellBase;
            Tracker.ST.spellDetails.lastSelectedAbility = null;
        }
        if (abilityBase != null && (bool)characterStats)
        {
            print("isAbility");
            toNextLevelBox.transform.parent.gameObject.SetActive(true);
            maxLevelBox.transform.parent.gameObject.SetActive(true);
            UnityEngine.UI.Text toNextLevelText = toNextLevelBox;
            int toNextLevel = Mathf.RoundToInt(leveler.AmountToNextSkillLVL2(null, characterStats, abilityBase.skillName, isAbility: true, isSpell: false) + 1f);
            toNextLevelText.text = toNextLevel + " to Next Level";
            UnityEngine.UI.Text maxLevelText = maxLevelBox;
            string maxLevelLabel = "Max Level: ";
            // The ability maximum has no bonusLevels term, only the character's ability modifier.
            float maxLevel = abilityBase.max_Level + characterStats.modMaxAbilityLvl;
            maxLevelText.text = maxLevelLabel + maxLevel;
            Tracker.ST.spellDetails.lastSelectedAbility = abilityBase;
            Tracker.ST.spellDetails.lastSelectedSpell = null;
        }
        // The legend is shown by default; each matched branch below hides it.
        spellLegend.SetActive(true);
        // Branches are tried as ability, then spell, then skill, and only the first match runs.
        if (Parser.FindAbility(this.abilityBase, name))
        {
            spellLegend.SetActive(false);
            increaseSkillMenuGroup.SetActive(false);
            addOrRemoveASButton.gameObject.SetActive(true);
            UnityEngine.UI.Image component = addOrRemoveASButton.GetComponent<UnityEngine.UI.Image>();
            // The button shows the minus sprite when the selected object's name contains
            // "QuickSlot", and the plus sprite otherwise.
            if (currentlySelectedItem.name.Contains("QuickSlot"))
            {
                component.sprite = minusSign;
            }
            else
            {
                component.sprite = plusSign;
            }
            // currentAbility is the index into the ability list and is read later by
            // SetAbilityBoxes.
            currentAbility = Parser.GetAbilityNum(this.abilityBase, itemStatsString);
            abilitySelected = this.abilityBase[currentAbility];
            Tracker.ST.spellDetails.spellLevelSetup.SetActive(true);
            // The level shown is clamped to 1..cappedLevel: level 0 shows 1, and level 7 with a
            // cap of 5 shows 5.
            Tracker.ST.spellDetails.spellLevelDisplayText.text = Mathf.Clamp(abilitySelected.skill_Lvl, 1f, abilitySelected.cappedLevel).ToString();
            // When the real level is above the cap, the text is replaced by the cap wrapped in a
            // color tag, so level 7 with a cap of 5 shows a tinted 5.
            if (abilitySelected.cappedLevel < abilitySelected.skill_Lvl)
            {
                Tracker.ST.spellDetails.spellLevelDisplayText.text = "<color=#FF0000>" + this.abilityBase[currentAbility].cappedLevel + "</color>";
            }
            text.text = this.abilityBase[currentAbility].skill_Description;
            skillDetailText.text = this.abilityBase[currentAbility].skill_Detail;
            // The key "Blank" empties the name, level, cost and description texts.
            if (itemStatsString == "Blank")
            {
                skillNameBoxText.text = "";
                abilityLevelBoxText.text = "";
                skillCostBoxText.text = "";
                text.text = "";
            }
            else
            {
                skillNameBoxText.text = this.abilityBase[currentAbility].skill_Text;
                abilityLevelBoxText.text = "<color=#FFF4C2>Skill Level: </color><color=#FAC960>" + Mathf.Clamp(this.abilityBase[currentAbility].skill_Lvl, 1f, this.abilityBase[currentAbility].cappedLevel) + "</color>";
                skillCostBoxText.text = "<color=#FFF4C2>Cost: </color>" + Parser.GetAbilityCost(characterStats, characterStats.skillsHolder.myAbilities, this.abilityBase[currentAbility].skillName, false).ToString();
            }
        }
        else if (Parser.FindSpell(this.spellBase, name))
        {
            spellLegend.SetActive(false);
            increaseSkillMenuGroup.SetActive(false);
            addOrRemoveASButton.gameObject.SetActive(true);
            if (currentlySelectedItem.name.Contains("QuickSlot"))
            {
                addOrRemoveASButton.GetComponent<UnityEngine.UI.Image>().sprite = minusSign;
            }
            else
            {
                addOrRemoveASButton.GetComponent<UnityEngine.UI.Image>().sprite = plusSign;
            }
            // The same currentAbility field holds the spell index here, and SetSpellBoxes reads
            // it.
            currentAbility = Parser.GetSpellNum(this.spellBase, itemStatsString);
            Tracker.ST.spellDetails.spellLevelSetup.SetActive(true);
            // Bonus levels are added before clamping: level 3 plus 2 bonus with a cap of 4 shows
            // 4, and the check below then tints it because 5 is greater than 4.
            Tracker.ST.spellDetails.spellLevelDisplayText.text = Mathf.Clamp(this.spellBase[currentAbility].skill_Lvl + this.spellBase[currentAbility].bonusLevels, 1f, this.spellBase[currentAbility].cappedLevel).ToString();
            if (this.spellBase[currentAbility].cappedLevel < this.spellBase[currentAbility].skill_Lvl + this.spellBase[currentAbility].bonusLevels)
            {
                Tracker.ST.spellDetails.spellLevelDisplayText.text = "<color=#FF0000>" + this.spellBase[currentAbility].cappedLevel + "</color>";
            }
            text.text = this.spellBase[currentAbility].skill_Description;
            skillDetailText.text = this.spellBase[currentAbility].skill_Detail;
            if (itemStatsString == "Blank")
            {
                skillNameBoxText.text = "";
                abilityLevelBoxText.text = "";
                abilityLevelBox2Text.text = "";
                skillCostBoxText.text = "";
                text.text = "";
            }
            else
            {
                SetSpellBoxes();
            }
            // CanThisBeDragged decides the final visibility of the add/remove button, overriding
            // the SetActive(true) above.
            bool canBeDragged = CanThisBeDragged(this.spellBase[currentAbility].skillName);
            addOrRemoveASButton.gameObject.SetActive(canBeDragged);
            // The magic-school slot is updated only in spell view. The icon and special-case code
            // below use the selected spell.
            currentSpell = this.spellBase[currentAbility];
            // The school slot loads its icon from Resources at "Spells/SpellSchool/" plus the
            // magic type name. Child 0 holds the image and child 2 holds the text.
            if (displaySpells)
            {
                specialAbilitySlot.SetActive(true);
                specialAbilitySlot.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = UnityEngine.Resources.Load<Sprite>("Spells/SpellSchool/" + this.spellBase[currentAbility].m_MagicType);
                specialAbilitySlot.transform.GetChild(2).GetComponent<UnityEngine.UI.Text>().text = this.spellBase[currentAbility].m_MagicType.ToString();
                currentSpell = this.spellBase[currentAbility];
            }
            // For "SeekingMissile", level and progress are copied from the "MagicMissile" entry in
            // the same list, changing the stored entry. It is marked learned once percentLearned
            // reaches 1.
            if (currentSpell.skillName == "SeekingMissile")
            {
                SpellBase spellBase2 = Parser.GetSpellBase(this.spellBase, "MagicMissile");
                if (spellBase2 != null)
                {
                    currentSpell.skill_Lvl = spellBase2.skill_Lvl;
                    currentSpell.skill_Progress = spellBase2.skill_Progress;
                }
                if (currentSpell.percentLearned >= 1f)
                {
                    currentSpell.isLearned = true;
                }
            }
            // Old damage icons are destroyed. Unity defers Destroy to the end of the frame, so
            // they remain children until then.
            foreach (Transform item in damageIconHolder)
            {
                UnityEngine.Object.Destroy(item.gameObject);
            }
            // Each CreateSpellIcon call returns an x offset that is added to position, so each new
            // icon is placed relative to the one before it.
            Vector3 position = damageIcon.transform.position;
            // For damage spells an element icon is made when that element's damage is above 0. A
            // non-empty extraDetails list also passes every one of these eight checks.
            if (currentSpell.damageSpell)
            {
                if (currentSpell.magicDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "magic", 1, position);
                }
                if (currentSpell.earthDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "earth", 2, position);
                }
                if (currentSpell.fireDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "fire", 3, position);
                }
                if (currentSpell.iceDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "ice", 4, position);
                }
                if (currentSpell.shockDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "shock", 5, position);
                }
                if (currentSpell.poisonDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "poison", 6, position);
                }
                if (currentSpell.holyDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "holy", 7, position);
                }
                if (currentSpell.acidDmg > 0f || (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0))
                {
                    position.x += CreateSpellIcon(currentSpell, "acid", 9, position);
                }
            }
            else
            {
                // For other spells only extraDetails[0] is read; a null or empty list produces no
                // icons.
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].healAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "heal", 11, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].earthShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "earthShield", 12, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].fireShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "fireShield", 13, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].iceShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "iceShield", 14, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].shockShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "shockShield", 15, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].poisonShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "poisonShield", 16, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].genericShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "genericShield", 17, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].acidShieldAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "acidShield", 19, position);
                }
                if (currentSpell.extraDetails != null && currentSpell.extraDetails.Count > 0 && currentSpell.extraDetails[0].armorAmount > 0f)
                {
                    position.x += CreateSpellIcon(currentSpell, "armor", 20, position);
                }
            }
        }
        else if (Parser.HasSkill(skillBase, name))
        {
            spellLegend.SetActive(false);
            // The skill entry is found by the full sprite name, and the increase menu is shown
            // only if the character has this skill.
            SkillBase skillBase = Parser.GetSkillBase(this.skillBase, name);
            increaseSkillMenuGroup.SetActive(skillBase.doIHaveThisSkill);
            // The skill menu button is turned on when points remain; this branch does not turn it
            // off otherwise.
            if (characterStats.skillPoints > 0)
            {
                skillMenuButton.SetActive(true);
            }
            // currentSkill is found by the prefix key and drives the description, sharing and
            // helper stats. The local skillBase drives the name and level.
            currentSkill = Parser.GetSkillNum(this.skillBase, itemStatsString);
            // Shareable skills show the team leader boxes.
            if (this.skillBase[currentSkill].shareable)
            {
                teamLeaderInfoBox.gameObject.SetActive(true);
                teamLeaderTotalBox.gameObject.SetActive(true);
            }
            else
            {
                teamLeaderInfoBox.gameObject.SetActive(false);
                teamLeaderTotalBox.gameObject.SetActive(false);
            }
            text.text = this.skillBase[currentSkill].skill_Description;
            skillDetailText.text = this.skillBase[currentSkill].skill_Detail;
            if (itemStatsString == "Blank")
            {
                skillNameBoxText.text = "";
                abilityLevelBoxText.text = "";
                text.text = "";
            }
            else
            {
                skillCostBoxText.text = "";
                skillNameBoxText.text = skillBase.skill_Text;
                float skillLvl = skillBase.skill_Lvl;
                print(skillBase.skillName + " Skill Level: " + skillLvl);
                float skillBonuses = partyController.GetSkillBonuses(characterStats, skillBase.skillName);
                print("Bonuses: " + skillBonuses);
                // Final level = round(base × bonuses) + outside enhancements; base 10 with bonuses
                // 1.15 gives round(11.5) = 12, plus 2 gives 14.
                float finalSkillLevel = (float)Mathf.RoundToInt(skillLvl * skillBonuses) + Parser.GetOutsideEnhancements(skillBase);
                print("Final Skill Level: " + finalSkillLevel);
                teamLeaderTotalBox.text = Mathf.FloorToInt(partyController.GetSharedSkill(currentCharacter, name, true, true)).ToString();
                // The display compares the rounded final level with the base: a final of 14 on
                // base 10 shows "10 + 4", a final of 8 shows "10 - 2", and equal values show the
                // base alone.
                if (Mathf.RoundToInt(finalSkillLevel) > skillLvl)
                {
                    abilityLevelBoxText.text = "<color=#FFF4C2>Base Skill Level: </color><color=#FF8000>" + skillLvl + "</color> + <color=#00ffffff>" + Mathf.FloorToInt(Mathf.Abs((float)Mathf.RoundToInt(finalSkillLevel) - skillLvl)) + "</color>";
                }
                else if (Mathf.RoundToInt(finalSkillLevel) < skillLvl)
                {
                    abilityLevelBoxText.text = "<color=#FFF4C2>Base Skill Level: </color><color=#FF8000>" + skillLvl + "</color> - <color=#FF0002>" + Mathf.FloorToInt(Mathf.Abs((float)Mathf.RoundToInt(finalSkillLevel) - skillLvl)) + "</color>";
                }
                else if (Mathf.RoundToInt(finalSkillLevel) == skillLvl)
                {
                    abilityLevelBoxText.text = "<color=#FFF4C2>Base Skill Level: </color><color=#FAC960>" + skillLvl + "</color>";
                }
            }
            // Helper stat i uses child i of statIconHolder, so the holder needs as many children
            // as helperStats has entries.
            for (int i = 0; i < this.skillBase[currentSkill].helperStats.Count; i++)
            {
                GameObject statIcon = statIconHolder.GetChild(i).gameObject;
                statIcon.SetActive(true);
                // The sprite and color come from children 0 to 5 of the first child of fillIcon's
                // parent, in the order STR, AGI, MND, SPI, RES, SPD.
                if (this.skillBase[currentSkill].helperStats[i] == "totalSTR")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(0)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(0)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                else if (this.skillBase[currentSkill].helperStats[i] == "totalAGI")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(1)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(1)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                else if (this.skillBase[currentSkill].helperStats[i] == "totalMND")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(2)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(2)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                else if (this.skillBase[currentSkill].helperStats[i] == "totalSPI")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(3)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(3)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                else if (this.skillBase[currentSkill].helperStats[i] == "totalRES")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(4)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(4)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                if (this.skillBase[currentSkill].helperStats[i] == "totalSPD")
                {
                    statIcon.GetComponent<UnityEngine.UI.Image>().sprite = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(5)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .sprite;
                    statIcon.GetComponent<UnityEngine.UI.Image>().color = fillIcon.gameObject.transform.parent.transform.GetChild(0).transform.GetChild(5)
                        .gameObject.GetComponent<UnityEngine.UI.Image>()
                        .color;
                }
                print("Making icon for " + this.skillBase[currentSkill].helperStats[i]);
                statIcon.SetActive(true);
                // A single icon sits at the center. Once a second exists, the first moves to x -12
                // and the second to x +12, both at scale 1.
                if (i == 0)
                {
                    statIcon.transform.localPosition = new Vector3(0f, 0f, 0f);
                    statIcon.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    statIconHolder.GetChild(0).transform.localPosition = new Vector3(-12f, 0f, 0f);
                    statIconHolder.GetChild(0).transform.localScale = new Vector3(1f, 1f, 1f);
                    statIconHolder.GetChild(1).transform.localPosition = new Vector3(12f, 0f, 0f);
                    statIconHolder.GetChild(1).transform.localScale = new Vector3(1f, 1f, 1f);
                }
            }
            // IncreaseSkillMenu runs after currentSkill has been set.
            IncreaseSkillMenu();
        }
        else
        {
            // When no list has the selection, the skill info button is hidden, and so is the
            // legend in skills view.
            if (displaySkills)
            {
                spellLegend.SetActive(false);
            }
            skillInfoButton.gameObject.SetActive(false);
        }
        // The highlighter is set back to unit scale after PlaceItemHighlighter has positioned it.
        if ((bool)itemHighlighter)
        {
            itemHighlighter.transform.localScale = Vector3.one;
        }
        // Plays menu sound 35 at half the master sound volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[35], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        // This "Blank" pass runs after whichever branch ran. It clears the texts, removes damage
        // icons and hides the level boxes and spell level setup.
        if (itemStatsString == "Blank")
        {
            skillNameBoxText.text = "";
            abilityLevelBoxText.text = "";
            skillCostBoxText.text = "";
            text.text = "";
            increaseSkillMenuGroup.SetActive(false);
            foreach (Transform item2 in damageIconHolder)
            {
                if (item2 != null)
                {
                    UnityEngine.Object.Destroy(item2.gameObject);
                }
            }
            toNextLevelBox.transform.parent.gameObject.SetActive(false);
            maxLevelBox.transform.parent.gameObject.SetActive(false);
            Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
        }
        // In menu scenes the trait select button and buy skill button are hidden.
        if (SceneController.sceneController.inMenu)
        {
            Tracker.ST.database.selectTraitButton2.gameObject.SetActive(false);
            buySkillButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the name, clamped level and cost from abilityBase[currentAbility], so currentAbility
    /// must be a valid ability index. The cost text ends with a separator and tier info is hidden.
    /// </summary>
    public void SetAbilityBoxes()
    {
        skillNameBoxText.text = abilityBase[currentAbility].skill_Text;
        abilityLevelBoxText.text = "<color=#FFF4C2>Skill Level: </color><color=#FAC960>" + Mathf.Clamp(abilityBase[currentAbility].skill_Lvl, 1f, abilityBase[currentAbility].cappedLevel) + "</color>";
        skillCostBoxText.text = "<color=#FFF4C2>Cost: </color>" + Parser.GetAbilityCost(characterStats, characterStats.skillsHolder.myAbilities, abilityBase[currentAbility].skillName, false).ToString();
        float reachableTier = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(characterStats.totalSPI), partyController.GetStatBonus(characterStats.totalMND)) + 1f, 0f, 9999f);
        skillCostBoxText.text += "<color=#FFFFFF> / </color>";
        tierInfo.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the boxes from spellBase[currentAbility]; currentAbility must already hold a valid
    /// spell index.
    /// </summary>
    public void SetSpellBoxes()
    {
        skillNameBoxText.text = spellBase[currentAbility].skill_Text;
        // The clamped base level and the bonus levels are shown as two parts, for example "5 + 2".
        abilityLevelBoxText.text = "<color=#FFF4C2>Skill Level: </color><color=#FAC960>" + Mathf.Clamp(spellBase[currentAbility].skill_Lvl, 1f, spellBase[currentAbility].cappedLevel) + "</color><color=#FFFFFF> + </color>" + "<color=#00FFFF>" + spellBase[currentAbility].bonusLevels + "</color>";
        skillCostBoxText.text = "<color=#FFF4C2>Cost: </color>" + Parser.GetSpellCost(characterStats, characterStats.skillsHolder.mySpells, spellBase[currentAbility].skillName, false);
        // The range line is written only when maxRange is not 99. Otherwise the box keeps whatever
        // text it had, which FetchAbilityStats empties first.
        if (spellBase[currentAbility].maxRange != 99)
        {
            abilityLevelBox2Text.text = "<color=#FFF4C2>Range: </color><color=#FAC960>" + spellBase[currentAbility].maxRange + "</color>";
        }
        // The reachable tier is the larger of the Spirit and Mind stat bonuses plus 1, kept within
        // 0..9999; bonuses of 2 and 3 give 4.
        float reachableTier = Mathf.Clamp(Mathf.Max(partyController.GetStatBonus(characterStats.totalSPI), partyController.GetStatBonus(characterStats.totalMND)) + 1f, 0f, 9999f);
        skillCostBoxText.text += "<color=#FFFFFF> / </color>";
        // A spell tier above the reachable one is shown tinted with the tier info box, and the
        // method returns early so the box is not hidden again.
        if (spellBase[currentAbility].spellTier > reachableTier)
        {
            skillCostBoxText.text += "<color=#FF0000>Tier: </color>";
            skillCostBoxText.text = skillCostBoxText.text + "<color=#FF0000>" + spellBase[currentAbility].spellTier + "</color>";
            tierInfo.transform.parent.gameObject.SetActive(true);
            // The stat needed is 8 + 2 × reachable + (tier − reachable) / 0.5; reachable 4 and
            // tier 6 give 8 + 8 + 4 = 20.
            float statNeeded = 8f + reachableTier * 2f + (spellBase[currentAbility].spellTier - reachableTier) / 0.5f;
            tierInfo.text = "You do not meet the required spell tier.\nYou need <color=#FF0000>Spirit</color> or <color=#FF0000>Mind </color><color=#FAC960>" + statNeeded + "</color> to use this spell.";
            return;
        }
        // Otherwise the tier box is hidden and the tier is appended with the plain label.
        tierInfo.transform.parent.gameObject.SetActive(false);
        skillCostBoxText.text += "<color=#FFF4C2>Tier: </color>";
        skillCostBoxText.text += spellBase[currentAbility].spellTier;
    }
}
