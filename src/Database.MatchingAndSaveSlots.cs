/*
 * Copies definition data from reference objects onto live game objects (spells, abilities, skills,
 * traits, achievements, quests, recipes) and runs the save-slot panel. EnablePopUp opens or closes
 * the panel and records the mode ("Save", "Load" or "Restore") in _savingOrLoading. SetSaveIndex
 * later acts on the slot the player picks, based on that mode and on the deleting and restoring
 * flags. _savedIndex is the shared current slot: SetSaveIndex sets it, and CreateBackup and
 * RestoreBackup read it to build the live and backup file names for that slot.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class Database : MonoBehaviour {

    /// <summary>
    /// Assigns each listed field of toMatch onto thisSpell one by one. Fields not named here keep
    /// their current values on thisSpell. Because these are plain assignments, any field of a
    /// reference type ends up pointing at the same object on both spells. A null argument throws on
    /// the first member access.
    /// </summary>
    public void MatchSpell(SpellBase thisSpell, SpellBase toMatch) {
        thisSpell.skillName = toMatch.skillName;
        thisSpell.skill_Description = toMatch.skill_Description;
        thisSpell.skill_Detail = toMatch.skill_Detail;
        thisSpell.skill_Text = toMatch.skill_Text;
        thisSpell.displayOnSideBar = toMatch.displayOnSideBar;

        thisSpell.singleTarget = toMatch.singleTarget;
        thisSpell.allTarget = toMatch.allTarget;
        thisSpell.hasAOEHighlight = toMatch.hasAOEHighlight;
        thisSpell.AOEspread = toMatch.AOEspread;
        thisSpell.AOEx = toMatch.AOEx;
        thisSpell.AOEy = toMatch.AOEy;
        thisSpell.AOEColor = toMatch.AOEColor;

        thisSpell.skill_Cost = toMatch.skill_Cost;
        thisSpell.skill_CostMultiplier = toMatch.skill_CostMultiplier;
        thisSpell.monsterTypeAdvantage = toMatch.monsterTypeAdvantage;

        // The damage modifiers and the per-element and per-weapon damage/multiplier pairs below
        // are copied as a set, so thisSpell's damage profile matches toMatch exactly.
        thisSpell.dmgMod = toMatch.dmgMod;
        thisSpell.dmgMult = toMatch.dmgMult;
        thisSpell.quickSlottable = toMatch.quickSlottable;

        thisSpell.magicDmg = toMatch.magicDmg;
        thisSpell.magicMult = toMatch.magicMult;

        thisSpell.earthDmg = toMatch.earthDmg;
        thisSpell.earthMult = toMatch.earthMult;
        thisSpell.fireDmg = toMatch.fireDmg;
        thisSpell.fireMult = toMatch.fireMult;
        thisSpell.iceDmg = toMatch.iceDmg;
        thisSpell.iceMult = toMatch.iceMult;
        thisSpell.shockDmg = toMatch.shockDmg;
        thisSpell.shockMult = toMatch.shockMult;
        thisSpell.acidDmg = toMatch.acidDmg;
        thisSpell.acidMult = toMatch.acidMult;
        thisSpell.poisonDmg = toMatch.poisonDmg;
        thisSpell.poisonMult = toMatch.poisonMult;
        thisSpell.holyDmg = toMatch.holyDmg;
        thisSpell.holyMult = toMatch.holyMult;

        thisSpell.slashingDmg = toMatch.slashingDmg;
        thisSpell.slashingMult = toMatch.slashingMult;
        thisSpell.piercingDmg = toMatch.piercingDmg;
        thisSpell.piercingMult = toMatch.piercingMult;
        thisSpell.bluntDmg = toMatch.bluntDmg;
        thisSpell.bluntMult = toMatch.bluntMult;

        thisSpell.breakEffectMod = toMatch.breakEffectMod;

        thisSpell.iAmAbility = toMatch.iAmAbility;
        thisSpell.lineOfSight = toMatch.lineOfSight;
        thisSpell.timesPerCombat = toMatch.timesPerCombat;
        thisSpell.timesPerDay = toMatch.timesPerDay;

        thisSpell.stun = toMatch.stun;
        thisSpell.freeze = toMatch.freeze;

        thisSpell.onGoingDamage = toMatch.onGoingDamage;
        thisSpell.onGoingEffect = toMatch.onGoingEffect;
        thisSpell.initialDamage = toMatch.initialDamage;

        thisSpell.usableWithMelee = toMatch.usableWithMelee;
        thisSpell.usableWithRanged = toMatch.usableWithRanged;
        thisSpell.usableOncePerTurn = toMatch.usableOncePerTurn;

        // Spells use minRange/maxRange, while MatchAbility copies the separate
        // minAbilityRange/maxAbilityRange fields.
        thisSpell.minRange = toMatch.minRange;
        thisSpell.maxRange = toMatch.maxRange;

        thisSpell.m_MagicType = toMatch.m_MagicType;
        thisSpell.lockedBy = toMatch.lockedBy;

        thisSpell.givesAbility = toMatch.givesAbility;
        thisSpell.damageSpell = toMatch.damageSpell;
        thisSpell.extraDetails = toMatch.extraDetails;

        thisSpell.spellTier = toMatch.spellTier;
        thisSpell.canBeRandom = toMatch.canBeRandom;
        thisSpell.notInSpellbook = toMatch.notInSpellbook;
        thisSpell.max_Level = toMatch.max_Level;

    }

    /// <summary>
    /// Unlike MatchSpell, the source is not passed in. It is looked up in
    /// defaultSkillsHolder.myAbilities by the ability's own skillName, so skillName must already be
    /// set and is itself left unchanged. Every listed field is then read from that entry.
    /// </summary>
    public void MatchAbility(AbilityBase thisAbility) {
        // The index returned here is used unchecked for every read below, so the result of the
        // name lookup decides which default entry is copied.
        int abilityNumber = Parser.GetAbilityNum(defaultSkillsHolder.myAbilities, thisAbility.skillName);

        thisAbility.skill_Description = (defaultSkillsHolder.myAbilities[abilityNumber].skill_Description);
        thisAbility.skill_Detail = (defaultSkillsHolder.myAbilities[abilityNumber].skill_Detail);
        thisAbility.skill_Text = (defaultSkillsHolder.myAbilities[abilityNumber].skill_Text);
        thisAbility.displayOnSideBar = (defaultSkillsHolder.myAbilities[abilityNumber].displayOnSideBar);

        thisAbility.singleTarget = (defaultSkillsHolder.myAbilities[abilityNumber].singleTarget);
        thisAbility.allTarget = (defaultSkillsHolder.myAbilities[abilityNumber].allTarget);

        thisAbility.skill_Cost = (defaultSkillsHolder.myAbilities[abilityNumber].skill_Cost);
        thisAbility.skill_CostMultiplier = (defaultSkillsHolder.myAbilities[abilityNumber].skill_CostMultiplier);
        thisAbility.monsterTypeAdvantage = (defaultSkillsHolder.myAbilities[abilityNumber].monsterTypeAdvantage);

        thisAbility.dmgMod = (defaultSkillsHolder.myAbilities[abilityNumber].dmgMod);
        thisAbility.dmgMult = (defaultSkillsHolder.myAbilities[abilityNumber].dmgMult);

        thisAbility.hasAOEHighlight = (defaultSkillsHolder.myAbilities[abilityNumber].hasAOEHighlight);
        thisAbility.AOEspread = (defaultSkillsHolder.myAbilities[abilityNumber].AOEspread);
        thisAbility.AOEx = (defaultSkillsHolder.myAbilities[abilityNumber].AOEx);
        thisAbility.AOEy = (defaultSkillsHolder.myAbilities[abilityNumber].AOEy);
        thisAbility.AOEColor = (defaultSkillsHolder.myAbilities[abilityNumber].AOEColor);

        thisAbility.magicDmg = (defaultSkillsHolder.myAbilities[abilityNumber].magicDmg);
        thisAbility.magicMult = (defaultSkillsHolder.myAbilities[abilityNumber].magicMult);

        thisAbility.earthDmg = (defaultSkillsHolder.myAbilities[abilityNumber].earthDmg);
        thisAbility.earthMult = (defaultSkillsHolder.myAbilities[abilityNumber].earthMult);
        thisAbility.fireDmg = (defaultSkillsHolder.myAbilities[abilityNumber].fireDmg);
        thisAbility.fireMult = (defaultSkillsHolder.myAbilities[abilityNumber].fireMult);
        thisAbility.iceDmg = (defaultSkillsHolder.myAbilities[abilityNumber].iceDmg);
        thisAbility.iceMult = (defaultSkillsHolder.myAbilities[abilityNumber].iceMult);
        thisAbility.shockDmg = (defaultSkillsHolder.myAbilities[abilityNumber].shockDmg);
        thisAbility.shockMult = (defaultSkillsHolder.myAbilities[abilityNumber].shockMult);
        thisAbility.acidDmg = (defaultSkillsHolder.myAbilities[abilityNumber].acidDmg);
        thisAbility.acidMult = (defaultSkillsHolder.myAbilities[abilityNumber].acidMult);
        thisAbility.poisonDmg = (defaultSkillsHolder.myAbilities[abilityNumber].poisonDmg);
        thisAbility.poisonMult = (defaultSkillsHolder.myAbilities[abilityNumber].poisonMult);
        thisAbility.holyDmg = (defaultSkillsHolder.myAbilities[abilityNumber].holyDmg);
        thisAbility.holyMult = (defaultSkillsHolder.myAbilities[abilityNumber].holyMult);

        thisAbility.slashingDmg = (defaultSkillsHolder.myAbilities[abilityNumber].slashingDmg);
        thisAbility.slashingMult = (defaultSkillsHolder.myAbilities[abilityNumber].slashingMult);
        thisAbility.piercingDmg = (defaultSkillsHolder.myAbilities[abilityNumber].piercingDmg);
        thisAbility.piercingMult = (defaultSkillsHolder.myAbilities[abilityNumber].piercingMult);
        thisAbility.bluntDmg = (defaultSkillsHolder.myAbilities[abilityNumber].bluntDmg);
        thisAbility.bluntMult = (defaultSkillsHolder.myAbilities[abilityNumber].bluntMult);

        thisAbility.breakEffectMod = (defaultSkillsHolder.myAbilities[abilityNumber].breakEffectMod);

        thisAbility.iAmAbility = (defaultSkillsHolder.myAbilities[abilityNumber].iAmAbility);
        thisAbility.lineOfSight = (defaultSkillsHolder.myAbilities[abilityNumber].lineOfSight);
        thisAbility.timesPerCombat = (defaultSkillsHolder.myAbilities[abilityNumber].timesPerCombat);
        thisAbility.timesPerDay = (defaultSkillsHolder.myAbilities[abilityNumber].timesPerDay);

        thisAbility.stun = (defaultSkillsHolder.myAbilities[abilityNumber].stun);
        thisAbility.freeze = (defaultSkillsHolder.myAbilities[abilityNumber].freeze);

        thisAbility.minAbilityRange = (defaultSkillsHolder.myAbilities[abilityNumber].minAbilityRange);
        thisAbility.maxAbilityRange = (defaultSkillsHolder.myAbilities[abilityNumber].maxAbilityRange);
        thisAbility.usableWithMelee = (defaultSkillsHolder.myAbilities[abilityNumber].usableWithMelee);
        thisAbility.usableWithRanged = (defaultSkillsHolder.myAbilities[abilityNumber].usableWithRanged);
        thisAbility.usableOncePerTurn = (defaultSkillsHolder.myAbilities[abilityNumber].usableOncePerTurn);

        // These three fields (doesNotEndTurn, abilityDamageOnly, and the
        // minAbilityRange/maxAbilityRange pair above) are ones MatchSpell has no counterpart for.
        thisAbility.doesNotEndTurn = (defaultSkillsHolder.myAbilities[abilityNumber].doesNotEndTurn);
        thisAbility.abilityDamageOnly = (defaultSkillsHolder.myAbilities[abilityNumber].abilityDamageOnly);
        thisAbility.givesAbility = (defaultSkillsHolder.myAbilities[abilityNumber].givesAbility);
        thisAbility.lockedBy = (defaultSkillsHolder.myAbilities[abilityNumber].lockedBy);
        thisAbility.max_Level = (defaultSkillsHolder.myAbilities[abilityNumber].max_Level);

    }

    /// <summary>
    /// Refreshes a skill from its default entry in defaultSkillsHolder.mySkills, found by the
    /// skill's own skillName. skillName is the lookup key and is not overwritten. Only usage rules,
    /// texts, cost, helperStats and targeting flags are copied.
    /// </summary>
    public void MatchSkill(SkillBase thisSkill) {

        int skillNumber = Parser.GetSkillNum(defaultSkillsHolder.mySkills, thisSkill.skillName);

        thisSkill.quickSlottable = defaultSkillsHolder.mySkills[skillNumber].quickSlottable;
        thisSkill.shareable = defaultSkillsHolder.mySkills[skillNumber].shareable;

        thisSkill.teachable = defaultSkillsHolder.mySkills[skillNumber].teachable;
        thisSkill.pickableOnlyByHumanoids = defaultSkillsHolder.mySkills[skillNumber].pickableOnlyByHumanoids;
        thisSkill.pickableOnlyByAnimals = defaultSkillsHolder.mySkills[skillNumber].pickableOnlyByAnimals;
        thisSkill.usableOnlyByHumanoids = defaultSkillsHolder.mySkills[skillNumber].usableOnlyByHumanoids;
        thisSkill.usableOnlyByAnimals = defaultSkillsHolder.mySkills[skillNumber].usableOnlyByAnimals;

        thisSkill.ignoresArmor = defaultSkillsHolder.mySkills[skillNumber].ignoresArmor;

        thisSkill.skill_Text = defaultSkillsHolder.mySkills[skillNumber].skill_Text;
        thisSkill.skill_Description = defaultSkillsHolder.mySkills[skillNumber].skill_Description;
        thisSkill.skill_Detail = defaultSkillsHolder.mySkills[skillNumber].skill_Detail;

        thisSkill.skill_Cost = defaultSkillsHolder.mySkills[skillNumber].skill_Cost;
        thisSkill.skill_CostMultiplier = defaultSkillsHolder.mySkills[skillNumber].skill_CostMultiplier;

        // Assigned directly, so if helperStats is a reference type, both skills share one object
        // afterwards.
        thisSkill.helperStats = defaultSkillsHolder.mySkills[skillNumber].helperStats;

        thisSkill.displayOnSideBar = defaultSkillsHolder.mySkills[skillNumber].displayOnSideBar;
        thisSkill.singleTarget = defaultSkillsHolder.mySkills[skillNumber].singleTarget;
        thisSkill.allTarget = defaultSkillsHolder.mySkills[skillNumber].allTarget;
    }

    /// <summary>
    /// Copies trait definition fields from toMatch onto thisTrait. Each null argument is logged
    /// first, but only a null toMatch stops the method. In that case thisTrait is left exactly as
    /// it was.
    /// </summary>
    public void MatchTrait(TraitBase thisTrait, TraitBase toMatch) {

        if (thisTrait == null) {
            print("This trait == null");
        }
        if (toMatch == null) {
            print("toMatch trait == null");
        }

        if (toMatch == null) {
            return;
        }

        // The three identity fields come first and are overwritten too, so thisTrait takes on
        // toMatch's identity, not just its values.
        thisTrait.assignmentIdentifier = toMatch.assignmentIdentifier;
        thisTrait.displayName = toMatch.displayName;
        thisTrait.actualName = toMatch.actualName;

        thisTrait.oneTimeConditions = toMatch.oneTimeConditions;
        thisTrait.invokeFunction = toMatch.invokeFunction;
        thisTrait.secondInvokeString = toMatch.secondInvokeString;
        thisTrait.tertiaryInvokeString = toMatch.tertiaryInvokeString;
        thisTrait.traitValue = toMatch.traitValue;
        thisTrait.goodOrBad = toMatch.goodOrBad;

        thisTrait.invokeString = toMatch.invokeString;
        thisTrait.altInvokeString = toMatch.altInvokeString;
        thisTrait.altInvokeFunction = toMatch.altInvokeFunction;
        thisTrait.altSecondaryInvokeString = toMatch.altSecondaryInvokeString;
        thisTrait.altTraitValue = toMatch.altTraitValue;

        // The clear-on-scene and clear-at-day/night flags and both implement times travel with the
        // definition, so a refreshed trait also follows toMatch's expiry rules.
        thisTrait.clearEachScene = toMatch.clearEachScene;
        thisTrait.clearAtDayNightChange = toMatch.clearAtDayNightChange;
        thisTrait.m_ImplimentTime = toMatch.m_ImplimentTime;
        thisTrait.m_ImplimentTime2 = toMatch.m_ImplimentTime2;

        thisTrait.traitInfo = toMatch.traitInfo;
        thisTrait.traitDetail = toMatch.traitDetail;

        thisTrait.typeTrait = toMatch.typeTrait;
        thisTrait.bodyTrait = toMatch.bodyTrait;
        thisTrait.speciesTrait = toMatch.speciesTrait;
        thisTrait.individualTrait = toMatch.individualTrait;

        thisTrait.iconName = toMatch.iconName;
        thisTrait.strReq = toMatch.strReq;
        thisTrait.usableOnlyByAnimals = toMatch.usableOnlyByAnimals;
        thisTrait.iconName = toMatch.iconName;
        thisTrait.hasHalfEffect = toMatch.hasHalfEffect;
    }

    /// <summary>
    /// Copies only the achievement's definition fields, including myIndex. Fields not named here
    /// keep their values on thisAch.
    /// </summary>
    public void MatchAchievement(AchievementBase thisAch, AchievementBase toMatch) {
        thisAch.tallyNeeded = toMatch.tallyNeeded;
        thisAch.hidden = toMatch.hidden;
        thisAch.achievementSpriteName = toMatch.achievementSpriteName;
        thisAch.displayName = toMatch.displayName;
        thisAch.displayRequirements = toMatch.displayRequirements;
        thisAch.myIndex = toMatch.myIndex;
    }

    /// <summary>
    /// Makes thisQuest's definition and phase list match questToMatch. The phase list is first
    /// resized to the same count, then each phase's definition fields are copied by index. The
    /// known and hidden flags of phases that already existed are not in the copy loop, so they keep
    /// their values.
    /// </summary>
    public void MatchQuests(QuestBase thisQuest, QuestBase questToMatch) {

        thisQuest.m_QuestType = (questToMatch.m_QuestType);
        thisQuest.description = questToMatch.description;
        thisQuest.expReward = questToMatch.expReward;
        thisQuest.skillPointReward = questToMatch.skillPointReward;
        thisQuest.itemRewards = (questToMatch.itemRewards);
        thisQuest.questGiver = (questToMatch.questGiver);
        thisQuest.wordToGiveQuestGiver = questToMatch.wordToGiveQuestGiver;

        // Trims surplus phases from the end. For example, 5 phases against a template of 3 removes
        // index 4 and then index 3.
        while (questToMatch.phases.Count < thisQuest.phases.Count) {
            thisQuest.phases.RemoveAt(thisQuest.phases.Count - 1);
        }

        // Pads with new phases that start unknown and hidden. For example, 2 phases against 4 adds
        // two such phases at indices 2 and 3.
        while (thisQuest.phases.Count < questToMatch.phases.Count) {
            thisQuest.phases.Add(new QuestPhaseBase());
            thisQuest.phases[thisQuest.phases.Count - 1].known = false;
            thisQuest.phases[thisQuest.phases.Count - 1].hidden = true;
        }

        // After the two loops above the counts are equal, so indexing questToMatch.phases with i
        // cannot run past its end.
        for (int i = 0; i < thisQuest.phases.Count; i++) {
            thisQuest.phases[i].phaseName = questToMatch.phases[i].phaseName;
            thisQuest.phases[i].parentQuestName = questToMatch.phases[i].parentQuestName;
            thisQuest.phases[i].description = questToMatch.phases[i].description;
            thisQuest.phases[i].expReward = questToMatch.phases[i].expReward;
            thisQuest.phases[i].itemRewards = questToMatch.phases[i].itemRewards;
            thisQuest.phases[i].solveMethod = questToMatch.phases[i].solveMethod;
            thisQuest.phases[i].entitiesToTarget = questToMatch.phases[i].entitiesToTarget;
            thisQuest.phases[i].itemToAcquire = questToMatch.phases[i].itemToAcquire;
            thisQuest.phases[i].conditionalQuest = questToMatch.phases[i].conditionalQuest;
            thisQuest.phases[i].conditionalPhase = questToMatch.phases[i].conditionalPhase;
            thisQuest.phases[i].unlockNextOnCompletion = questToMatch.phases[i].unlockNextOnCompletion;
            thisQuest.phases[i].needsTriggerToUnlock = questToMatch.phases[i].needsTriggerToUnlock;
            thisQuest.phases[i].needsListener = questToMatch.phases[i].needsListener;
            thisQuest.phases[i].phaseDetails = questToMatch.phases[i].phaseDetails;
        }
    }

    /// <summary>
    /// Assigns the potion, the three ingredients and the craft result from recipeToMatch onto
    /// thisRecipe.
    /// </summary>
    public void MatchRecipes(RecipeList thisRecipe, RecipeList recipeToMatch) {

        thisRecipe.firstIngredient = (recipeToMatch.firstIngredient);
        thisRecipe.potion = (recipeToMatch.potion);
        thisRecipe.firstIngredient = (recipeToMatch.firstIngredient);
        thisRecipe.secondIngredient = (recipeToMatch.secondIngredient);
        thisRecipe.thirdIngredient = (recipeToMatch.thirdIngredient);
        thisRecipe.craftResult = (recipeToMatch.craftResult);
    }

    /// <summary>
    /// Acts on the slot the player picked. The deleting and restoring flags take priority.
    /// Otherwise, _savingOrLoading (set by EnablePopUp) chooses between load and save.
    /// </summary>
    public void SetSaveIndex(int saveIndex) {

        // Clears joystick highlights before any branch changes the panel.
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights(null);

        // Delete path. The slot's PlayerPrefs entry is blanked and its time label refreshed. The
        // screenshot and save file are removed, and the button's image is cleared and the button
        // hidden. File.Delete does not throw when the file is already missing.
        if (deleting) {

            PrepToDelete();

            PlayerPrefs.SetString("Save" + saveIndex, "");
            // Refreshes the time label on child 3 of the slot's button, passing the PlayerPrefs
            // entry that was just blanked.
            uiController.saveLoadButtons[saveIndex].transform.GetChild(3).GetComponent<Text>().text = GetPrefSaveTime(uiController.saveLoadButtons[saveIndex], "", 3, saveIndex);
            File.Delete(currentDataPath + SAVE_FILE + "saveScreenshot" + saveIndex + ".PNG");
            File.Delete(currentDataPath + SAVE_FILE + saveIndex + FILE_EXTENSION);
            uiController.saveLoadButtons[saveIndex].transform.GetChild(2).GetComponent<Image>().sprite = null;
            uiController.saveLoadButtons[saveIndex].SetActive(false);

            // The current slot is taken back from _saveIndexHolder, so _savedIndex does not stay
            // on the slot just deleted.
            _savedIndex = _saveIndexHolder;

            Tracker.ST.uiJoystickController.SetWindowState("SaveLoad");
            SetMenuButtons();

        } else if (restoring) {

            // RestoreBackup works on _savedIndex, so the chosen slot becomes current first. The
            // backup is copied over the live save file before that file is loaded.
            _savedIndex = saveIndex;
            RestoreBackup();

            // restoring is cleared and the mode forced to "Load" before recursing. Without this,
            // the recursive call would take the restore branch again and never reach LoadData.
            restoring = false;
            _savingOrLoading = "Load";
            SetSaveIndex(saveIndex);

            // Resets the panel's first child image to opaque white.
            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        } else {

            // Kept so that picks of slots 10 or 11 can be undone after the load or save.
            int originalSavedIndex = _savedIndex;

            // For slots 10 and 11, the previous current slot is recorded in _oldSavedIndex. For
            // example, with _savedIndex 3 and a pick of 10, _oldSavedIndex becomes 3.
            if (saveIndex == 10 || saveIndex == 11) {
                _oldSavedIndex = _savedIndex;
            }

            // _savedIndex is set before LoadData or SaveData runs and the panel is hidden first.
            // If the mode is neither "Load" nor "Save", the panel still closes but nothing is
            // loaded or saved.
            _savedIndex = saveIndex;
            uiController.saveLoadTab.SetActive(false);

            if (_savingOrLoading == "Load") {
                LoadData();
            } else if (_savingOrLoading == "Save") {
                SaveData();
            }

            // Slots 10 and 11 never stay current. In the example above, _savedIndex returns to 3
            // after SaveData.
            if (saveIndex == 10 || saveIndex == 11) {
                _savedIndex = originalSavedIndex;
            }
        }
    }

    /// <summary>
    /// Records the mode and fills the 12 slot buttons for it, then toggles the panel. Calling it
    /// while the panel is open therefore closes it and runs the close path below instead. The mode
    /// string must be "Save", "Load" or "Restore" for any slot setup to happen.
    /// </summary>
    public void EnablePopUp(string saveOrLoad) {

        print("Enabling PopUp");

        Tracker.ST.leaveReviewRequest.enabled = false;
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights(null);

        // Hides the first two children of the save button; GiveSaveOptions turns them back on.
        uiController.saveButton.transform.GetChild(0).gameObject.SetActive(false);
        uiController.saveButton.transform.GetChild(1).gameObject.SetActive(false);

        _savingOrLoading = saveOrLoad;

        if (_savingOrLoading == "Save") {

            uiController.saveLoadText.text = "Save Game";

            // In save mode, all 12 slots are shown, including empty ones, so any slot can be
            // written.
            for (int i = 0; i < 12; ++i) {

                uiController.saveLoadButtons[i].SetActive(true);

                if (uiController.saveLoadButtons[i].activeSelf) {
                    uiController.saveLoadButtons[i].transform.GetChild(3).GetComponent<Text>().text = GetPrefSaveTime(uiController.saveLoadButtons[i], "", 3, i);
                }
            }

            StartCoroutine(GenerateSaveImages());

            Tracker.ST.uiJoystickController.SetWindowState("SaveLoad");
            SetMenuButtons();
        } else if (_savingOrLoading == "Load") {

            uiController.saveLoadText.text = "Load Game";

            for (int i = 0; i < 12; ++i) {

                // In load mode, a slot is shown only when its save file exists on disk.
                uiController.saveLoadButtons[i].SetActive(File.Exists(currentDataPath + SAVE_FILE + i.ToString() + FILE_EXTENSION));
                print(currentDataPath + SAVE_FILE + i.ToString() + FILE_EXTENSION);
                if (File.Exists(currentDataPath + SAVE_FILE + i.ToString() + FILE_EXTENSION)) {
                    print("exists");
                } else{
                    print("does not exist");
                }

                if (uiController.saveLoadButtons[i].activeSelf) {
                    uiController.saveLoadButtons[i].transform.GetChild(3).GetComponent<Text>().text = GetPrefSaveTime(uiController.saveLoadButtons[i], "", 3, i);
                }
            }

            // The intro buttons are hidden and moved under introImage while the load panel is up.
            // The close path re-activates them.
            for (int i = 0; i < introButtons.Count; ++i) {
                introButtons[i].SetActive(false);
                introButtons[i].transform.SetParent(introImage.transform);
            }

            StartCoroutine(GenerateSaveImages());

            Tracker.ST.uiJoystickController.SetWindowState("SaveLoad");

            print("Setting SaveLoad Buttons 2");

            // A stored LastSaveIndex replaces the current slot, so the highlight starts on the
            // slot last used.
            if (PlayerPrefs.HasKey("LastSaveIndex")) {
                _savedIndex = PlayerPrefs.GetInt("LastSaveIndex");
            }

            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.saveLoadButtons;
            // The clamp keeps the highlight within the 12 buttons. For example, a stored index of
            // 14 targets button 11, and -1 targets button 0.
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.saveLoadButtons[Mathf.Clamp(Tracker.ST.database._savedIndex, 0, 11)].gameObject;

            // The highlighter is shown only for controller or WASD input, and only when it has a
            // target.
            if (usingController || Tracker.ST.uiJoystickController.usedWASD) {
                if (Tracker.ST.buttonHighlighter.myTarget) {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }

            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        } else if (_savingOrLoading == "Restore") {

            uiController.saveLoadText.text = "Restore Game";

            for (int i = 0; i < 12; ++i) {
                // A slot is shown when it has a backup.
                uiController.saveLoadButtons[i].SetActive(File.Exists(currentDataPath + SAVE_FILE + "BackupSave" + i.ToString()));

                // The time label reads the "Backup" PlayerPrefs entry for the slot rather than the
                // live one.
                if (uiController.saveLoadButtons[i].activeSelf) {

                    Text time = uiController.saveLoadButtons[i].transform.GetChild(3).GetComponent<Text>();
                    time.text = GetPrefSaveTime(uiController.saveLoadButtons[i], "Backup", 3, i);
                    print(time.text);
                }
            }

            // Uses the backup screenshots, matching the backup files shown in this mode.
            StartCoroutine(GenerateBackupSaveImages());

            print("Setting SaveLoad Buttons 3");
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.saveLoadButtons;
            // Unlike the load branch, _savedIndex is used here without clamping.
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.saveLoadButtons[Tracker.ST.database._savedIndex].gameObject;

            if (usingController || Tracker.ST.uiJoystickController.usedWASD) {
                if (Tracker.ST.buttonHighlighter.myTarget) {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }

            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }

        // Toggles the panel: it opens if closed and closes if open. The branch below depends on
        // the state after the toggle.
        uiController.saveLoadTab.SetActive(!uiController.saveLoadTab.activeSelf);

        // Close path. Both mode flags are cleared so the next slot pick neither deletes nor
        // restores. Then the panel colour is reset, the close sound plays, and the intro buttons
        // return.
        if (!uiController.saveLoadTab.activeSelf) {

            deleting = false;
            restoring = false;

            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[9], 1 * Tracker.ST.settingsController.masterSoundVolume);
            
            for (int i = 0; i < introButtons.Count; ++i) {

                introButtons[i].SetActive(true);
            }

            // The logo drop animation replays only while the intro image is visible.
            if (introImage.gameObject.activeSelf) {
                StartCoroutine(Tracker.ST.gameVariables.SlowDropUIOBject(introLogo, 50f * Tracker.ST.uiController.canvasScale, introLogo.transform.position, 1.5f));
            }

            // After at least 20 hours in game, the review request is lined up with child 4 of the
            // second intro button and shown. PlayerPrefs.GetInt returns 0 for a missing key, so it
            // stays hidden until the key is set.
            if (PlayerPrefs.GetInt("HoursSpentInGame") >= 20) {
                Tracker.ST.leaveReviewRequest.transform.position = new Vector3(introButtons[1].transform.GetChild(4).transform.position.x, Tracker.ST.leaveReviewRequest.transform.position.y, Tracker.ST.leaveReviewRequest.transform.position.z);
                Tracker.ST.leaveReviewRequest.gameObject.SetActive(true);
            }

            Tracker.ST.uiJoystickController.ResetHJoystickHighlights(null);

            // If the credits are not showing, controller focus goes back to the main menu in the
            // start scene, or to settings elsewhere. If they are showing, focus moves to the first
            // credits button.
            if (!Tracker.ST.uiController.creditsUIElements[0].activeSelf) {

                if (SceneController.sceneController.sceneName == "menu_start") {
                    Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
                } else {
                    Tracker.ST.uiJoystickController.SetWindowState("Settings");
                }

                SetMenuButtons();
            } else {

                print("Setting SaveLoad Buttons 4");
                Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.creditsButtons;
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.creditsButtons[0];

                if (Tracker.ST.buttonHighlighter.myTarget) {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }

                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        } else {
            // Open path: plays menu sound 25.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }

        // Outside the start scene, the panel's last child is moved onto child 0 of the current
        // slot's button. The index is clamped to 0–11 as in the load branch.
        if (SceneController.sceneController.sceneName != "menu_start") {
            Tracker.ST.uiController.saveLoadTab.transform.GetChild(Tracker.ST.uiController.saveLoadTab.transform.childCount - 1).transform.position = Tracker.ST.uiController.saveLoadButtons[Mathf.Clamp(Tracker.ST.database._savedIndex, 0, 11)].transform.GetChild(0).transform.position;
        }
    }

    /// <summary>
    /// Turns back on the panel's last child and the two save-button children that EnablePopUp
    /// hides, then refreshes the settings buttons.
    /// </summary>
    public void GiveSaveOptions() {
        Tracker.ST.uiController.saveLoadTab.transform.GetChild(Tracker.ST.uiController.saveLoadTab.transform.childCount - 1).gameObject.SetActive(true);
        uiController.saveButton.transform.GetChild(0).gameObject.SetActive(true);
        uiController.saveButton.transform.GetChild(1).gameObject.SetActive(true);

        SetSettingsButtons();
    }

    /// <summary>
    /// Copies the current slot's save file and screenshot to its backup names, overwriting any
    /// earlier backup. Each copy is skipped when its source file does not exist. The slot comes
    /// from _savedIndex, so that must be set to the intended slot first.
    /// </summary>
    public void CreateBackup() {

        print("Creating Backup Saves and Images");

        //Backups
        if (File.Exists(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION)) {
            // The backup save file has no FILE_EXTENSION. EnablePopUp's restore listing and
            // RestoreBackup look for the same extension-less name.
            File.Copy(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION, currentDataPath + SAVE_FILE + "BackupSave" + _savedIndex.ToString(), true);
        }

        print("Saved Index: " + _savedIndex.ToString());

        // The screenshot backup inserts "Backup" before ".PNG". For example, slot 2's screenshot
        // is copied to saveScreenshot2Backup.PNG beside the original.
        if (File.Exists(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG")) {
            print("Current Save Image Exists");
            File.Copy(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG", currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + "Backup.PNG", true);
        }

        print("Done Creating Backup Saves and Images");
    }

    /// <summary>
    /// The reverse of CreateBackup: backup files for the _savedIndex slot are copied over the live
    /// save file and screenshot. The backups are kept, so the same restore can be repeated. If a
    /// backup is missing, its live file is left untouched.
    /// </summary>
    public void RestoreBackup() {

        print("Restoring Backup Saves and Images");

        //Restore To File
        if (File.Exists(currentDataPath + SAVE_FILE + "BackupSave" + _savedIndex.ToString())) {
            File.Copy(currentDataPath + SAVE_FILE + "BackupSave" + _savedIndex.ToString(), currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION, true);
        }

        //Restore Image
        if (File.Exists(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + "Backup.PNG")) {
            File.Copy(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + "Backup.PNG", currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex.ToString() + ".PNG", true);
        }

        print("Done Restoring Backup Saves and Images");
    }
}
