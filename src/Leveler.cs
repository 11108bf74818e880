/*
 * Manages character levels from experience and skill, ability and spell levels from progress,
 * using two square-law curves. Character level L starts at ((L-1)*levelMult)^2 experience, and
 * skill-type level L ends at (2L)^2 progress. UpdateLVL adds experience, runs LevelUp once per
 * level gained and grants skill points. The skill and ability paths add progress, loop until
 * progress is below the next threshold, and ask ReassessNextSkillLevels for each new threshold.
 * SkillCheck and AbilityCheck roll dice, then call the matching update method. The three list
 * fields are shared scratch storage that most methods overwrite with the lists of the entity or
 * hero they are working on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Leveler : MonoBehaviour
{
    /// <summary>
    /// Receives the text of each level-up and skill-increase message, even outside combat.
    /// </summary>
    public MessageQueuer messageQueuer;

    /// <summary>
    /// Scratch list, reassigned to the skill list of whichever entity or hero the current call
    /// handles; its contents between calls are whatever the last caller set.
    /// </summary>
    public List<SkillBase> skillBase;
    public List<SpellBase> spellBase;
    public List<AbilityBase> abilityBase;

    /// <summary>
    /// Scales the character experience curve: level = floor(sqrt(exp) / levelMult) + 1, so a larger
    /// value means more experience is needed per level.
    /// </summary>
    public float levelMult;

    /// <summary>
    /// Set while the level-up sound is playing and cleared one second later by NoLongerLeveling, so
    /// overlapping level-ups play the sound only once.
    /// </summary>
    public bool playingLevelSound;

    /// <summary>
    /// Adds exp to the entity's total, derives the new level from the curve, and for each level
    /// gained raises LVL, grants skill points and calls LevelUp. It returns true if at least one
    /// level was gained. The new total is written back only at the end.
    /// </summary>
    public bool UpdateLVL(GameObject entity, float exp, bool playSound)
    {
        bool isLevelingUp = false;
        EntityStats entityStats = entity.GetComponent<EntityStats>();
        float exPoints = entityStats.experiencePoints;
        float currentLevel = entityStats.LVL;
        exPoints += exp;
        // Example with levelMult 10 and a new total of 450: sqrt is about 21.2, divided by 10
        // gives 2.12, floored to 2, plus 1 gives level 3. Level 3 spans 400 up to 900 experience.
        float someLevel = Mathf.Floor(Mathf.Sqrt(exPoints) * (1f / levelMult)) + 1f;
        int intLVL = (int)someLevel;
        // A negative difference, where the computed level is below the stored one, makes the loop
        // run zero times, so LVL never drops; the tabs and sound below still fire because the
        // levels differ.
        float amountOfLevels = intLVL - currentLevel;
        if (intLVL != currentLevel)
        {
            for (int i = 0; i < amountOfLevels; i++)
            {
                // Summoned entities level up silently; other entities also get an in-combat log
                // line when a fight is running.
                if (!entityStats.entityController.combatController.summoned)
                {
                    if (SceneController.sceneController.inCombat)
                    {
                        GF.AddMessage("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> gained a Level</color>");
                    }
                    messageQueuer.messageQueue.Add("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> gained a Level</color>");
                }
                print("Leveling UP!");
                isLevelingUp = true;
                entityStats.LVL++;
                // MND for skill points combines the base and enhanced values with every permanent
                // stat change, and skips empty entries and entries without an SB.
                float totalMND = entityStats.MND + entityStats.enhancedMND;
                //Check for permanent modifications
                for (int i2 = 0; i2 < entityStats.statChange.Count; i2++)
                {
                    if (entityStats.statChange[i2] && entityStats.statChange[i2].SB != null)
                    {
                        if (entityStats.statChange[i2].SB.permanent)
                        {
                            totalMND += entityStats.statChange[i2].SB.modMND;
                        }
                    }
                }
                // LVL has already been raised here, so the difference is the experience width of
                // the level just reached. Example with levelMult 10, new LVL 3 and total MND 12:
                // 400 - 100 = 300, times 1.2, divided by 4 gives 90 points. The clamp guarantees
                // at least 1.
                float gainedSkillPoints = Mathf.Clamp(Mathf.RoundToInt(Mathf.RoundToInt(ThisLevelsEXP(entityStats) - LastLevelsEXP(entityStats)) * (totalMND / 10f) / 4f), 1, 999999);

                entityStats.skillPoints += (int)gainedSkillPoints;
                // Flags the new points as unseen for the hero.
                entityStats.heroBase.sawSkillPoints = false;
                print("entityStats.skillPoints: " + entityStats.skillPoints);

                // LevelUp reads the already incremented LVL, so the order of the increment and
                // this call matters for HP, MP and the point milestones.
                LevelUp(entityStats);

            }
            // Runs once per call that changed the level, not once per level gained.
            Tracker.ST.uiController.TriggerLvlTabs();
            // The sound needs both the caller's request and no sound already playing; the flag is
            // cleared by the coroutine after one real-time second.
            if (!playingLevelSound)
            {
                if (playSound)
                {
                    playingLevelSound = true;
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[11], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                    StartCoroutine(NoLongerLeveling());
                }

            }


        }
        print("Current calculated level: " + intLVL);
        print("Current Level: " + currentLevel);

        print("EXP: " + exPoints);
        print("Total SkillPoints: " + entityStats.skillPoints);
        print("Total AbilityPoints: " + entityStats.abilityPoints);
        // The clamp in PercentToNextLVL may later raise this stored value to the start of the
        // current level.
        entityStats.experiencePoints = exPoints;
        return isLevelingUp;
    }

    /// <summary>
    /// Returns the experience at which the entity's current level starts, ((LVL-1)*levelMult)^2,
    /// truncated to an int. Example: LVL 3 and levelMult 10 gives 400.
    /// </summary>
    public int ThisLevelsEXP(EntityStats entityStats)
    {
        float currentLVL = entityStats.LVL;
        int currentLevelEXP = (int)((currentLVL - 1) * levelMult * ((currentLVL - 1) * levelMult));
        print(currentLevelEXP);
        return currentLevelEXP;
    }

    /// <summary>
    /// Returns the start of the level below the current one, ((LVL-2)*levelMult)^2, truncated.
    /// Example: LVL 3 and levelMult 10 gives 100.
    /// </summary>
    public int LastLevelsEXP(EntityStats entityStats)
    {
        float lastLVl = entityStats.LVL - 1;
        int lastLevelEXP = (int)((lastLVl - 1) * levelMult * ((lastLVl - 1) * levelMult));
        print(lastLevelEXP);
        return lastLevelEXP;
    }

    /// <summary>
    /// Returns the fraction of the current level's experience range already earned, from 0 at the
    /// level start toward 1 at the next. Example with levelMult 10, LVL 3 and 650 experience: (650
    /// - 400) / (900 - 400) = 0.5.
    /// </summary>
    public float PercentToNextLVL(GameObject entity)
    {
        EntityStats entityStats = entity.GetComponent<EntityStats>();
        float currentLVL = entityStats.LVL;
        int currentLevelEXP = (int)((currentLVL - 1) * levelMult * ((currentLVL - 1) * levelMult));
        int nextLevelEXP = (int)(currentLVL * levelMult * (currentLVL * levelMult));

        // This writes to the entity: experience below the current level's start is raised to that
        // start, so the result is never negative.
        if(entityStats.experiencePoints < currentLevelEXP)
        {
            entityStats.experiencePoints = currentLevelEXP;
        }

        return (entityStats.experiencePoints - currentLevelEXP) / (nextLevelEXP - currentLevelEXP);
    }

    /// <summary>
    /// Returns the total experience at which the next level begins, not the amount still missing.
    /// Example: LVL 3 and levelMult 10 gives 900.
    /// </summary>
    public float amountToNextLVL(GameObject entity)
    {
        float currentLVL = entity.GetComponent<EntityStats>().LVL;
        int levelEXP = (int)(currentLVL * levelMult * (currentLVL * levelMult));

        return levelEXP;
    }

    /// <summary>
    /// Returns the progress still needed for the given skill level to reach the next,
    /// 4*currentLvl^2 minus the progress. Example: level 2 with progress 10 gives 16 - 10 = 6.
    /// </summary>
    public int PointsToNextLevel(EntityStats entitStats, SkillBase skillBase, int currentLvl)
    {
        float skillProgress = skillBase.skill_Progress;
        
        float level = currentLvl;

         int levelCap = (int)(level * 2 * (level * 2));

        return levelCap - (int)skillProgress;
    }

    /// <summary>
    /// Returns the fraction of the way through the given skill level. Example: level 2 spans 4 to
    /// 16, so progress 10 gives 6 / 12 = 0.5.
    /// </summary>
    public float AmountToNextSkillLVL(EntityStats entitStats, SkillBase skillBase, int currentLvl)
    {
        float skillProgress = skillBase.skill_Progress;
        float level = currentLvl;

        int currentLevelEXP = (int)((level - 1) * 2 * ((level - 1) * 2));
        int nextLevelEXP = (int)(level * 2 * (level * 2));

        return (skillProgress - currentLevelEXP) / (nextLevelEXP - currentLevelEXP);
    }

    /// <summary>
    /// Looks the named entry up by name, first in the entity's skills holder and else in the hero's
    /// own lists, then returns the progress still needed for its next level, 4*level^2 minus the
    /// progress.
    /// </summary>
    public float AmountToNextSkillLVL2(HeroBase thisHero, EntityStats entitStats, string skillName, bool isAbility, bool isSpell)
    {
        float currentSkillProgress = 0;
        float skillLvl = 0;

        // These fresh instances are what gets read when neither an entity nor a hero is supplied.
        SkillBase skill = new SkillBase();
        SkillBase ability = new AbilityBase();
        SkillBase spell = new SpellBase();

        // Unity's object truth test is used here, so a destroyed EntityStats falls through to the
        // hero lists.
        if (entitStats)
        {
            skill = Parser.GetSkillBase(entitStats.skillsHolder.mySkills, skillName);
            ability = Parser.GetAbilityBase(entitStats.skillsHolder.myAbilities, skillName);
            spell = Parser.GetSpellBase(entitStats.skillsHolder.mySpells, skillName);
        }
        else if (thisHero != null)
        {
            skill = Parser.GetSkillBase(thisHero.mySkills, skillName);
            ability = Parser.GetAbilityBase(thisHero.myAbilities, skillName);
            spell = Parser.GetSpellBase(thisHero.mySpells, skillName);
        }

        // isSpell takes priority over isAbility when both are true; with neither set, the skill
        // list is used.
        if (!isAbility && !isSpell)
        {
            skillLvl = skill.skill_Lvl;
            currentSkillProgress = skill.skill_Progress;
        }
        else if (isSpell)
        {
            skillLvl = spell.skill_Lvl;
            currentSkillProgress = spell.skill_Progress;
        }
        else if (isAbility)
        {
            skillLvl = ability.skill_Lvl;
            currentSkillProgress = ability.skill_Progress;
        }

        

        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));

        return nextLevelCheck - currentSkillProgress;
    }

    /// <summary>
    /// Finds the name as an ability, then as a spell, then as a skill, and returns the fraction of
    /// the way through that entry's current level. The shared list fields are overwritten with the
    /// entity's lists.
    /// </summary>
    public float AmountToNexAbilitytLVL(GameObject entity, string abilityName)
    {
        EntityStats entitStats = entity.GetComponent<EntityStats>();
        skillBase = entitStats.skillsHolder.mySkills;
        abilityBase = entitStats.skillsHolder.myAbilities;
        spellBase = entitStats.skillsHolder.mySpells;
        int myNum = 0;
        float currentSkillProgress = 0;
        float skillLvl = 0;

        if (Parser.FindAbility(abilityBase, abilityName))
        {
            myNum = Parser.GetAbilityNum(abilityBase, abilityName);
            currentSkillProgress = abilityBase[myNum].skill_Progress;
            skillLvl = abilityBase[myNum].skill_Lvl;
        }
        else if (Parser.FindSpell(spellBase, abilityName))
        {
            myNum = Parser.GetSpellNum(spellBase, abilityName);
            currentSkillProgress = spellBase[myNum].skill_Progress;
            skillLvl = spellBase[myNum].skill_Lvl;
        }
        else if (Parser.HasSkill(skillBase, abilityName))
        {
            myNum = Parser.GetSkillNum(skillBase, abilityName);
            currentSkillProgress = skillBase[myNum].skill_Progress;
            skillLvl = skillBase[myNum].skill_Lvl;
        }

        // When no list holds the name, the level stays 0: the start becomes (-2)^2 = 4, the next
        // threshold 0, and with progress 0 the result is (0-4)/(0-4) = 1.
        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));

        return (currentSkillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);
    }

    /// <summary>
    /// Hero-data version of the lookup above. It returns five values rather than one fraction, and
    /// it also overwrites the shared list fields with the hero's lists.
    /// </summary>
    public List<float> AmountToNexAbilitytLVL_HB(HeroBase thisHB, string abilityName)
    {
        print(thisHB.originalName);
        skillBase = thisHB.mySkills;
        abilityBase = thisHB.myAbilities;
        spellBase = thisHB.mySpells;
        int myNum = 0;
        float currentSkillProgress = 0;
        float skillLvl = 0;
        List<float> retVals = new List<float>();

        if (Parser.FindAbility(abilityBase, abilityName))
        {
            myNum = Parser.GetAbilityNum(abilityBase, abilityName);
            currentSkillProgress = abilityBase[myNum].skill_Progress;
            skillLvl = abilityBase[myNum].skill_Lvl;
        }
        else if (Parser.FindSpell(spellBase, abilityName))
        {
            myNum = Parser.GetSpellNum(spellBase, abilityName);
            currentSkillProgress = spellBase[myNum].skill_Progress;
            skillLvl = spellBase[myNum].skill_Lvl;
        }
        else if (Parser.HasSkill(skillBase, abilityName))
        {
            myNum = Parser.GetSkillNum(skillBase, abilityName);
            currentSkillProgress = skillBase[myNum].skill_Progress;
            skillLvl = skillBase[myNum].skill_Lvl;
        }

        

        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        print("Current LVL: " + currentLevelCheck);
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        print("Next LVL: " + nextLevelCheck);
        float progressToNext = (currentSkillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);
        print("Percentage to next LVL: " + progressToNext);

        // Callers depend on this order: [0] level start, [1] next threshold, [2] progress still
        // needed, [3] fraction done, [4] raw progress.
        retVals.Add(currentLevelCheck);
        retVals.Add(nextLevelCheck);
        retVals.Add(nextLevelCheck - currentSkillProgress);
        retVals.Add(progressToNext);
        retVals.Add(currentSkillProgress);

        return retVals;
    }

    /// <summary>
    /// Recomputes a skill's level from its stored progress after resolving it to the entity's own
    /// list entry. Locked skills and skills at level 0 are reset to level 0 with no progress. A
    /// pop-up with the skill icon is shown at the character's party slot when the level rises.
    /// </summary>
    public void SetSkillLvl(EntityStats thisES, GameObject entity, SkillBase thisSkill)
    {
        // The old level is read from the object passed in, before any swap below, and later serves
        // as the comparison point for the pop-up.
        int skillBaseLvl = (int)thisSkill.skill_Lvl;
        if (!thisES.skillsHolder.mySkills.Contains(thisSkill))
        {
            // When the passed object is not in the list, the first entry with the same name is
            // used instead, so the writes below reach the entity's real data.
            for(int i = 0; i < thisES.skillsHolder.mySkills.Count; i++)
            {
                if (thisES.skillsHolder.mySkills[i].skillName == thisSkill.skillName)
                {
                    thisSkill = thisES.skillsHolder.mySkills[i];
                    break;
                }
            }
        }
        // The lock list is matched by skill name, and the ownership flag is rewritten on every
        // call.
        if (thisES.lockedSkills.Contains(thisSkill.skillName))
        {
            thisSkill.doIHaveThisSkill = false;
        }
        else
        {
            thisSkill.doIHaveThisSkill = true;
        }

        if (skillBaseLvl == 0 || thisSkill.doIHaveThisSkill == false)
        {
            thisSkill.skill_Lvl = 0;
            thisSkill.skill_Progress = 0;
            return;
        }
        int numLevels = 1;

        // This inverts the skill curve (2L)^2. Example: progress 16 gives sqrt 4, halved to 2,
        // plus 1, so level 3; progress 15.9 stays at level 2.
        thisSkill.skill_Lvl = (int)(numLevels + (Mathf.Floor(Mathf.Sqrt(thisSkill.skill_Progress) * 0.5f)));
        // The pop-up looks up the entity's index in the party list and uses that index into the
        // player slots.
        if (thisSkill.skill_Lvl > skillBaseLvl && skillBaseLvl != 0)
        {
            print("PopUP!");
            int myNum = Tracker.ST.partyController.partyMembers.IndexOf(entity);
            Transform myTransform = Tracker.ST.uiController.ui_playerSlots[myNum].transform;
            Transform popUpTransform = Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1);
            popUpTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + thisSkill.skillName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", Tracker.ST.uiController.ui_playerSlots[myNum].transform, Vector3.zero, 1, 1, Color.white, Color.black, true, true, 0, true, 1));
        }
    }

    public void SetCharacterLvl(EntityStats thisES, GameObject entity, int levelToSet)
    {
        // This inverts the level formula: exp = ((level - 0.5) * levelMult)^2, the middle of that
        // level's range. Example: level 3 with levelMult 0.4 gives 1^2 = 1.
        float levelCap = ((levelToSet - 0.5f) * levelMult);
        levelCap = levelCap * levelCap;
        levelCap -= thisES.experiencePoints;

        // UpdateLVL adds this difference to the stored total, landing it on the midpoint. A target
        // below the current level gives a negative difference, which lowers the stored experience
        // but leaves LVL as it is.
        UpdateLVL(entity, levelCap, false);
    }

    /// <summary>
    /// Adds progress to the skill at skillNum after a check. It raises the level once for every
    /// threshold crossed and queues messages, then shows one pop-up, sound and icon if any level
    /// was gained. The name argument is not used to find the skill; skillNum selects it.
    /// </summary>
    public void UpdateSkillLVL(GameObject entity, string skillname, bool succeeded, float monsterLvl, int skillNum, bool party = false)
    {
        // A monster level of 9999 means the check grants no progress at all.
        if (monsterLvl == 9999)
        {
            return;
        }

        EntityStats entityStats = entity.GetComponent<EntityStats>();
        skillBase = entityStats.skillsHolder.mySkills;

        print("UPDATING LEVEL FOR SKILL FOR: " + entity.gameObject.name + " : " + succeeded);

        string skillText = skillBase[skillNum].skill_Text;
        float skillLvl = skillBase[skillNum].skill_Lvl;
        // A skill at level 0 is not owned and gains no progress.
        if (skillLvl == 0)
        {
            return;
        }
        float skillProgress = skillBase[skillNum].skill_Progress;
        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        float progressToNext = (skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);
        
        //Time to check the math
        print("Percentage1 to next LVL " + progressToNext);

        // This rounds the fraction to two decimals, for example 0.4567 to 0.46; the value is only
        // printed.
        progressToNext = Mathf.RoundToInt(progressToNext * 100) / 100f;

        print("Percentage1 to next LVL " + progressToNext);



        // Progress below the current level's start is raised to it before the gain. On failure the
        // raised value is not written back, but it still feeds the loop below.
        if (skillProgress < currentLevelCheck)
        {
            skillProgress = currentLevelCheck;
        }

        // On success only, the gain is clamp(totalMND/10 * monsterLvl/5, 1, 9999). Example: total
        // MND 20 against a level 10 monster gives 2 * 2 = 4 progress, and any smaller result still
        // gives 1.
        if (succeeded)
        {

            //Modifier for MND on skillProgress
            skillProgress += Mathf.Clamp(1 * (entityStats.totalMND / 10) * (monsterLvl / 5), 1, 9999);
            print("New Skill Progress: " + skillProgress);
            skillBase[skillNum].skill_Progress = skillProgress;
            print("New Skill Progress: " + skillBase[skillNum].skill_Progress);
            float progressToNext2 = ((skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck));

            print("Percentage2 to next LVL " + progressToNext2);

            progressToNext2 = Mathf.RoundToInt(progressToNext2 * 100) / 100f;

            print("Percentage2 to next LVL " + progressToNext2);
            
            // The increase message is queued only if the identical text is not already waiting, so
            // repeated checks on the same skill show one line.
            if (!entityStats.entityController.combatController.summoned && !messageQueuer.messageQueue.Contains("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>"))
            {
                if (SceneController.sceneController.inCombat)
                {
                    GF.AddMessage("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>");
                }
                messageQueuer.messageQueue.Add("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>");
            }
            
        }

        bool doIAnimateLvlUp = false;
        // Several levels can be gained from one gain. Each pass stores the new level first,
        // because ReassessNextSkillLevels reads the stored level to compute the next threshold,
        // 4*level^2.
        while (skillProgress >= nextLevelCheck)
        {
            skillLvl++;
            doIAnimateLvlUp = true;
            skillBase[skillNum].skill_Lvl = skillLvl;
            
            if (!entityStats.entityController.combatController.summoned)
            {
                if (SceneController.sceneController.inCombat)
                {
                    GF.AddMessage("<color=#fff4c2>" + entityStats.displayName + "</color>" + "<color=#00FF41> gained a Level</color>" + " in " + "<color=#AFFBFF>" + skillText + "</color>");
                }
                messageQueuer.messageQueue.Add("<color=#fff4c2>" + entityStats.displayName + "</color>" + "<color=#00FF41> gained a Level</color>" + " in " + "<color=#AFFBFF>" + skillText + "</color>");
            }
            // This call also reassigns the shared skillBase field to the entity's skill list.
            nextLevelCheck = ReassessNextSkillLevels(false, false, true, entityStats, null, skillNum);
        }
        if (doIAnimateLvlUp)
        {
            Transform myTransform = entity.transform;
            // An inactive entity has no visible position, so the pop-up anchors to the player
            // instead.
            if (!entity.activeSelf)
            {
                //View all heros is currently displayed
                myTransform = Tracker.ST.player.transform;
            }
            Transform popUpTransform = Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1);
            popUpTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + skillBase[skillNum].skillName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // The victory taunt check is false when no combat cycler exists.
            bool vicTauntCheck = Tracker.ST.uiController.combatCycler && Tracker.ST.uiController.combatCycler.victoryTaunt;
            // The pop-up appears above the entity's head unless this is a party-wide check, a
            // victory taunt is running, or the skill is named "Identify"; those cases use the
            // character's party slot instead.
            if (!party && !vicTauntCheck && skillBase[skillNum].skillName != "Identify")
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", myTransform, new Vector3(0, 0.75f, 0), 1, 1, Color.white, Color.black, true, false, 0.5f, true, 1));
            }
            else
            {
                int myNum = Tracker.ST.partyController.partyMembers.IndexOf(entity);
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", Tracker.ST.uiController.ui_playerSlots[myNum].transform, Vector3.zero, 1, 1, Color.white, Color.black, true, true, 0, true, 1));
            }
        }
    }

    /// <summary>
    /// Hero-data version of UpdateSkillLVL. It has no level-0 early return and queues no messages,
    /// and the pop-up is shown only when a matching hero object exists in the container.
    /// </summary>
    public void UpdateSkillLVL_HB(HeroBase thisHB, string skillname, bool succeeded, float monsterLvl, int skillNum, bool party)
    {
        if (monsterLvl == 9999)
        {
            return;
        }
        skillBase = thisHB.mySkills;
        GameObject entity = null;
        // Finds the scene object whose name equals the hero's originalName; the loop does not stop
        // at a match, so the last matching child wins.
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
        {
            if(SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject.name == thisHB.originalName)
            {
                entity = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject;
            }
        }

        print("UPDATING LEVEL FOR SKILL FOR: " + thisHB.originalName + " : " + succeeded);

        string skillText = skillBase[skillNum].skill_Text;
        float skillLvl = skillBase[skillNum].skill_Lvl;
        float skillProgress = skillBase[skillNum].skill_Progress;
        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        float progressToNext = (skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);

        //Time to check the math
        print("Percentage1 to next LVL " + progressToNext);

        progressToNext = Mathf.RoundToInt(progressToNext * 100) / 100f;

        print("Percentage1 to next LVL " + progressToNext);



        if (skillProgress < currentLevelCheck)
        {
            skillProgress = currentLevelCheck;
        }

        if (succeeded)
        {

            //Modifier for MND on skillProgress
            skillProgress += Mathf.Clamp(1 * (thisHB.totalMND / 10) * (monsterLvl / 5), 1, 9999);
            print("New Skill Progress: " + skillProgress);
            skillBase[skillNum].skill_Progress = skillProgress;
            print("New Skill Progress: " + skillBase[skillNum].skill_Progress);
            float progressToNext2 = ((skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck));

            print("Percentage2 to next LVL " + progressToNext2);

            progressToNext2 = Mathf.RoundToInt(progressToNext2 * 100) / 100f;

            print("Percentage2 to next LVL " + progressToNext2);
        }

        bool doIAnimateLvlUp = false;
        // The thresholds come from the hero's list, because the hero is passed and the entity
        // argument is null.
        while (skillProgress >= nextLevelCheck)
        {
            skillLvl++;
            doIAnimateLvlUp = true;
            skillBase[skillNum].skill_Lvl = skillLvl;
            nextLevelCheck = ReassessNextSkillLevels(false, false, true, null, thisHB, skillNum);
        }
        // Without a matching scene object the levels still change, but no sound or pop-up is
        // played.
        if (doIAnimateLvlUp && entity != null)
        {
            Transform myTransform = entity.transform;
            if (!entity.activeSelf)
            {
                //View all heros is currently displayed
                myTransform = Tracker.ST.player.transform;
            }
            Transform popUpTransform = Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1);
            popUpTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + skillBase[skillNum].skillName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
            if (!party && skillBase[skillNum].skillName != "Identify")
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", myTransform, new Vector3(0, 0.75f, 0), 1, 1, Color.white, Color.black, true, false, 0.5f, true, 1));
            }
            else
            {
                int myNum = Tracker.ST.partyController.partyMembers.IndexOf(entity);
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", Tracker.ST.uiController.ui_playerSlots[myNum].transform, Vector3.zero, 1, 1, Color.white, Color.black, true, true, 0, true, 1));
            }
        }

    }

    /// <summary>
    /// Re-levels one skill from its current progress without adding any, for example after progress
    /// was changed elsewhere. The given object must be the entry at skillIndex in the entity's
    /// skill list, because each new threshold is read from that list position.
    /// </summary>
    public void UpdatePartySkills(EntityStats entityStats, SkillBase thisSKill, int skillIndex)
    {
        skillBase = entityStats.skillsHolder.mySkills;

        float skillLvl = thisSKill.skill_Lvl;
        float skillProgress = thisSKill.skill_Progress;
        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        float progressToNext = (skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);

        //Time to check the math

        progressToNext = Mathf.RoundToInt(progressToNext * 100) / 100f;


        if (skillProgress < currentLevelCheck)
        {
            skillProgress = currentLevelCheck;
        }

        // Example: level 2 with progress 40 passes 16 and then 36, ending at level 4 with the next
        // threshold 64.
        while (skillProgress >= nextLevelCheck)
        {
            skillLvl++;
            thisSKill.skill_Lvl = skillLvl;
            nextLevelCheck = ReassessNextSkillLevels(false, false, true, entityStats, null, skillIndex);
        }

    }

    /// <summary>
    /// Rolls a d20-style check against difficulty using the named skill's level, then passes the
    /// outcome to UpdateSkillLVL for eligible entities. It returns whether the check succeeded.
    /// </summary>
    public bool SkillCheck(GameObject entity, float difficulty, string skillToCheck, float monsterLvl, bool party = false, bool useBonuses = true)
    {
        bool SUCCESS = false;

        EntityStats entityStats = entity.GetComponent<EntityStats>();
        skillBase = entityStats.skillsHolder.mySkills;
        int myNum = Parser.GetSkillNum(skillBase, skillToCheck);

        print("Checking skill: " + skillToCheck);

        float skillCheck = Parser.GetSkillLvl(entityStats, entityStats.skillsHolder.mySkills, skillToCheck);

        // Rounding a float from 0 to 20 gives integers 0 through 20, where 0 and 20 come up half
        // as often as the values between.
        int rando = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 20f));
        print(rando);
        print(skillCheck);
        print(difficulty);

        // Success needs a strictly greater sum. Example: skill 5 against difficulty 15 needs a
        // roll of 11 or more, because 10 + 5 = 15 fails.
        if (rando + skillCheck > difficulty)
        {
            SUCCESS = true;
            print("Succeeded: " + (rando + skillCheck));
        }
        else
        {
            print("Failed: " + ( rando + skillCheck));
        }

        // Monsters and livestock never gain progress, and animals gain none in skills marked
        // usable only by humanoids.
        if (entityStats.isMonster == false && !entityStats.entityController.isLivestock)
        {
            if (!entityStats.isAnimal || !entityStats.skillsHolder.mySkills[myNum].usableOnlyByHumanoids)
            {
                UpdateSkillLVL(entity, skillToCheck, SUCCESS, monsterLvl, myNum, party);
            }
        }

        return SUCCESS;
    }


    /// <summary>
    /// Adds progress to the ability or spell at abilityNum, raising cappedLevel together with the
    /// level as thresholds are crossed. It queues an increase message, recomputes spell locks for
    /// party members and shows a pop-up on level-up. Unlike the skill path, the gain here does not
    /// depend on succeeded.
    /// </summary>
    public void UpdateAbilityLVL(GameObject entity, string skillname, bool succeeded, float monsterLvl, int abilityNum, bool isSpell)
    {
        EntityStats entityStats = entity.GetComponent<EntityStats>();



        print("UPDATING ABLITY/SPELL LEVEL FOR SKILL FOR: " + entity.gameObject.name);


        float skillLvl = 0;
        float skillProgress = 0;
        string skillText = "";
        string mySkillName = "";
        if (isSpell)
        {
            spellBase = entityStats.skillsHolder.mySpells;
            // An empty spell list on the skills holder falls back to the hero's own spell list,
            // and later writes go to that list.
            if(spellBase.Count == 0)
            {
                spellBase = entityStats.heroBase.mySpells;
            }
            skillText = spellBase[abilityNum].skill_Text;
            skillLvl = spellBase[abilityNum].skill_Lvl;
            skillProgress = spellBase[abilityNum].skill_Progress;
            mySkillName = spellBase[abilityNum].skillName;
        }
        else
        {
            abilityBase = entityStats.skillsHolder.myAbilities;
            skillText = abilityBase[abilityNum].skill_Text;
            skillLvl = abilityBase[abilityNum].skill_Lvl;
            skillProgress = abilityBase[abilityNum].skill_Progress;
            mySkillName = abilityBase[abilityNum].skillName;
        }
        
        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        float progressToNext = (skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);
        //Time to check the math
        

        progressToNext = Mathf.RoundToInt(progressToNext * 100) / 100f;



        // Unlike the skill path, the floor-raised progress is written back immediately.
        if (skillProgress < currentLevelCheck)
        {
            skillProgress = currentLevelCheck;
            if (!isSpell)
            {
                abilityBase[abilityNum].skill_Progress = skillProgress;
            }
            else if (isSpell)
            {
                spellBase[abilityNum].skill_Progress = skillProgress;
            }

        }


        
            //Modifier for MND on skillProgress
        skillProgress += Mathf.Clamp(1 * (entityStats.totalMND / 10) * monsterLvl, 1, 9999);
        print("SKILL PROGRESS " + skillProgress);
        // The gain just added is clamp(totalMND/10 * monsterLvl, 1, 9999), with no division by 5;
        // for AbilityCheck spells, monsterLvl is the caster's magic modifier. It is stored only
        // while the level is below max_Level plus the entity's modifier.
        if (!isSpell)
        {
            if (skillLvl < (float)abilityBase[abilityNum].max_Level + entityStats.modMaxAbilityLvl)
            {
                abilityBase[abilityNum].skill_Progress = skillProgress;
            }
        }
        else if (isSpell)
        {
            // Spells also count their own bonusLevels toward the cap.
            if (skillLvl < (float)spellBase[abilityNum].max_Level + spellBase[abilityNum].bonusLevels + entityStats.modMaxSpellLvl)
            {
                spellBase[abilityNum].skill_Progress = skillProgress;
            }
        }

        float progressToNext2 = ((skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck));

        //Time to check the math

        progressToNext2 = Mathf.RoundToInt(progressToNext2 * 100) / 100f;

        print("Percentage2 to next LVL " + progressToNext2);

        // This uses the same de-duplication by exact message text as the skill path.
        if (!entityStats.entityController.combatController.summoned && !messageQueuer.messageQueue.Contains("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>"))
        {
            if (SceneController.sceneController.inCombat)
            {
                GF.AddMessage("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>");
            }
            messageQueuer.messageQueue.Add("<color=#fff4c2>" + entityStats.displayName + "</color>" + " increased in " + "<color=#AFFBFF>" + skillText + "</color>");
        }

        // Spell locks are recomputed only for party characters. On the ability path the
        // character's own spell list is passed.
        if (Tracker.ST.partyController.allCharacterStats.Contains(entityStats))
        {
            ReassessLocks(entityStats, isSpell ? spellBase : entityStats.skillsHolder.mySpells);
        }

        bool doIAnimateLvlUp = false;
        // This loop uses the local progress, which includes the gain whether or not it was stored
        // above.
        while (skillProgress >= nextLevelCheck)
        {
            skillLvl++;
            doIAnimateLvlUp = true;
            if (!isSpell)
            {
                // cappedLevel follows the level only while the two are equal; AbilityCheck clamps
                // the effective level to cappedLevel.
                if (abilityBase[abilityNum].cappedLevel == abilityBase[abilityNum].skill_Lvl)
                {
                    abilityBase[abilityNum].cappedLevel++;
                }
                abilityBase[abilityNum].skill_Lvl = skillLvl;
            }
            else if (isSpell)
            {
                if (spellBase[abilityNum].cappedLevel == spellBase[abilityNum].skill_Lvl)
                {
                    spellBase[abilityNum].cappedLevel++;
                }
                spellBase[abilityNum].skill_Lvl = skillLvl;
            }
            // The spell or ability flag picks which list the next threshold is read from.
            if (isSpell)
            {
                nextLevelCheck = ReassessNextSkillLevels(true, false, false, entityStats, null, abilityNum);
            }
            else
            {
                nextLevelCheck = ReassessNextSkillLevels(false, true, false, entityStats, null, abilityNum);
            }

        }
        if (doIAnimateLvlUp)
        {
            Transform myTransform = entity.transform;
            if (!entity.activeSelf)
            {
                //View all heros is currently displayed
                myTransform = Tracker.ST.player.transform;
            }
            Transform popUpTransform = Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1);
            popUpTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + mySkillName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", myTransform, new Vector3(0, 0.75f, 0), 1, 1, Color.white, Color.black, true, false, 0.5f, true, 1));
        }
    }

    /// <summary>
    /// Hero-data version of UpdateAbilityLVL. It has no empty-spell-list fallback, no messages and
    /// no lock recompute, and it shows the pop-up only when a matching scene object exists, always
    /// above its head.
    /// </summary>
    public void UpdateAbilityLVL_HB(HeroBase thisHB, string skillname, bool succeeded, float monsterLvl, int abilityNum, bool isSpell)
    {



        print("UPDATING ABLITY/SPELL LEVEL FOR SKILL FOR: " + thisHB.originalName);
        GameObject entity = null;
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
        {
            if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject.name == thisHB.originalName)
            {
                entity = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject;
            }
        }


        float skillLvl = 0;
        float skillProgress = 0;
        string skillText = "";
        string mySkillName = "";
        if (isSpell)
        {
            spellBase = thisHB.mySpells;
            skillText = spellBase[abilityNum].skill_Text;
            skillLvl = spellBase[abilityNum].skill_Lvl;
            skillProgress = spellBase[abilityNum].skill_Progress;
            mySkillName = spellBase[abilityNum].skillName;
        }
        else
        {
            abilityBase = thisHB.myAbilities;
            skillText = abilityBase[abilityNum].skill_Text;
            skillLvl = abilityBase[abilityNum].skill_Lvl;
            skillProgress = abilityBase[abilityNum].skill_Progress;
            mySkillName = abilityBase[abilityNum].skillName;
        }

        int currentLevelCheck = (int)((skillLvl - 1) * 2 * ((skillLvl - 1) * 2));
        int nextLevelCheck = (int)(skillLvl * 2 * (skillLvl * 2));
        float progressToNext = (skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck);
        //Time to check the math


        progressToNext = Mathf.RoundToInt(progressToNext * 100) / 100f;

        print("Percentage1 to next LVL " + progressToNext);
        if (skillProgress < currentLevelCheck)
        {
            skillProgress = currentLevelCheck;
            if (!isSpell)
            {
                abilityBase[abilityNum].skill_Progress = skillProgress;
            }
            else if (isSpell)
            {
                spellBase[abilityNum].skill_Progress = skillProgress;
            }

        }

        //Modifier for MND on skillProgress
        skillProgress += Mathf.Clamp(1 * (thisHB.totalMND / 10) * monsterLvl, 1, 9999);
        print("SKILL PROGRESS " + skillProgress);
        // The cap uses the hero's modifier instead of the entity's.
        if (!isSpell)
        {
            if (skillLvl < (float)abilityBase[abilityNum].max_Level + thisHB.modMaxAbilityLvl)
            {
                abilityBase[abilityNum].skill_Progress = skillProgress;
            }
        }
        else if (isSpell)
        {
            if (skillLvl < (float)spellBase[abilityNum].max_Level + spellBase[abilityNum].bonusLevels + thisHB.modMaxSpellLvl)
            {
                spellBase[abilityNum].skill_Progress = skillProgress;
            }
        }
        float progressToNext2 = ((skillProgress - currentLevelCheck) / (nextLevelCheck - currentLevelCheck));

        //Time to check the math

        progressToNext2 = Mathf.RoundToInt(progressToNext2 * 100) / 100f;

        print("Percentage2 to next LVL " + progressToNext2);

        bool doIAnimateLvlUp = false;
        while (skillProgress >= nextLevelCheck)
        {
            skillLvl++;
            doIAnimateLvlUp = true;
            if (!isSpell)
            {
                if (abilityBase[abilityNum].cappedLevel == abilityBase[abilityNum].skill_Lvl)
                {
                    abilityBase[abilityNum].cappedLevel++;
                }
                abilityBase[abilityNum].skill_Lvl = skillLvl;
            }
            else if (isSpell)
            {
                if (spellBase[abilityNum].cappedLevel == spellBase[abilityNum].skill_Lvl)
                {
                    spellBase[abilityNum].cappedLevel++;
                }
                spellBase[abilityNum].skill_Lvl = skillLvl;
            }
            if (isSpell)
            {
                nextLevelCheck = ReassessNextSkillLevels(true, false, false, null, thisHB, abilityNum);
            }
            else
            {
                nextLevelCheck = ReassessNextSkillLevels(false, true, false, null, thisHB, abilityNum);
            }

        }
        // Levels and cappedLevel are already stored; only the visual feedback depends on finding
        // the object.
        if (doIAnimateLvlUp && entity != null)
        {
            Transform myTransform = entity.transform;
            if (!entity.activeSelf)
            {
                //View all heros is currently displayed
                myTransform = Tracker.ST.player.transform;
            }
            Transform popUpTransform = Tracker.ST.gameVariables.popUpGameObject.transform.GetChild(1);
            popUpTransform.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + mySkillName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("", myTransform, new Vector3(0, 0.75f, 0), 1, 1, Color.white, Color.black, true, false, 0.5f, true, 1));
        }
    }

    /// <summary>
    /// Returns the progress at which the selected entry's stored level ends, (2*level)^2, checking
    /// spell before ability before skill. The level loops call it after each level is stored.
    /// </summary>
    public int ReassessNextSkillLevels(bool isSpell, bool isAbility, bool isSkill, EntityStats entityStats, HeroBase thisHB, int abilityNum)
    {
        float skillLvl = 0;
        List<SpellBase> thisSpellBase = new List<SpellBase>();
        List<AbilityBase> thisAbilityBase = new List<AbilityBase>();
        if (entityStats != null)
        {
            thisSpellBase = entityStats.skillsHolder.mySpells;
            thisAbilityBase = entityStats.skillsHolder.myAbilities;
            // This also replaces the shared skillBase field, which the skill paths then use.
            skillBase = entityStats.skillsHolder.mySkills;
        }
        else
        {
            thisSpellBase = thisHB.mySpells;
            thisAbilityBase = thisHB.myAbilities;
            skillBase = thisHB.mySkills;
        }

        if (isSpell)
        {
            // This fallback reads entityStats.heroBase, so it relies on an entity being passed on
            // this path.
            if(thisSpellBase.Count == 0)
            {
                thisSpellBase = entityStats.heroBase.mySpells;
            }
            skillLvl = thisSpellBase[abilityNum].skill_Lvl;
        }
        else if (isAbility)
        {
            skillLvl = thisAbilityBase[abilityNum].skill_Lvl;
        }
        else if (isSkill)
        {
            skillLvl = skillBase[abilityNum].skill_Lvl;
        }

        // Example: stored level 3 gives 6*6 = 36; with no flag set the level stays 0 and the
        // result is 0.
        int levelCap = (int)(skillLvl * 2 * (skillLvl * 2));

        return levelCap;
    }

    

    /// <summary>
    /// Rolls a d100-style check for an ability or spell. The ability level or the scaled spell
    /// power is added to the roll and bonus and compared with difficulty, then non-monsters gain
    /// progress through UpdateAbilityLVL. It returns whether the check succeeded.
    /// </summary>
    public bool AbilityCheck(GameObject entity, float difficulty, string skillToCheck, float bonusToHit, float monsterLvl = 1, bool updateLevel = true)
    {
        bool SUCCESS = false;

        bool isMagic = false;
        EntityStats entityStats = entity.GetComponent<EntityStats>();
        abilityBase = entityStats.skillsHolder.myAbilities;
        int myNum = Parser.GetAbilityNum(abilityBase, skillToCheck);
        float skillCheck = 0;

        // The effective ability level is held between 1 and cappedLevel, so a level above the cap
        // adds no more than the cap.
        if (abilityBase.Count > 0) { skillCheck = Mathf.Clamp(abilityBase[myNum].skill_Lvl, 1, abilityBase[myNum].cappedLevel); }

        // Any name not recognised as an ability is treated as a spell, and myNum is replaced by
        // the spell's index.
        bool isSpell = !Parser.DetermineIfAbility(abilityBase, skillToCheck);
        if (isSpell)
        {
            print(entity.name + " is casting spell: " + skillToCheck);
            spellBase = entityStats.skillsHolder.mySpells;
            myNum = Parser.GetSpellNum(spellBase, skillToCheck);
            isMagic = true;
            // Spell power is the clamped level times totalSPI/10 times the day-night magic
            // multiplier. Example: level 4, total SPI 15 and multiplier 1 give 6.
            skillCheck = Mathf.Clamp(spellBase[myNum].skill_Lvl, 1, spellBase[myNum].cappedLevel) * (entityStats.totalSPI / 10) * (Tracker.ST.dayNightController.mialaMagicMult);
            // The monster level is replaced by the caster's field named "mod" plus the magic type
            // plus "Magic". If no such field exists, GetField returns null and GetValue throws; a
            // field whose value is not a float makes the unboxing cast throw.
            monsterLvl = (float)entityStats.GetType().GetField("mod" + spellBase[myNum].m_MagicType.ToString() + "Magic").GetValue(entityStats);
        }




        // Rounding a float from 0 to 100 gives integers 0 through 100, where the two ends come up
        // half as often.
        int checkNum = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 100f));
        print("Skill Name: " + skillToCheck);
       
        print("D100: " + checkNum);
        print("Skill Check: " + skillCheck);
        print("Difficulty: " + difficulty);

        


        // Example: skill check 5 and bonus 10 against difficulty 60 need a roll of 46 or more,
        // because 45 + 15 = 60 is not greater.
        if (checkNum + skillCheck + bonusToHit > difficulty)
        {
            SUCCESS = true;
            print("Succeeded");
            print(entity.name + " succeeded at " + skillToCheck);
        }

        // This test reads isMonster from EntityController, not from EntityStats as SkillCheck
        // does, and updateLevel false turns progress off.
        if (entity.GetComponent<EntityController>().isMonster == false)
        {

            if (updateLevel)
            {
                UpdateAbilityLVL(entity, skillToCheck, SUCCESS, monsterLvl, myNum, isMagic);
            }

        }

        return SUCCESS;


    }

    /// <summary>
    /// Applies one gained level, which UpdateLVL has already counted in LVL: it recomputes or
    /// raises max HP and MP, refills both, and grants ability and trait points on milestone levels.
    /// </summary>
    public void LevelUp(EntityStats entityStats)
    {
        print("Applying Level to: " + entityStats.name);
        float totalRES = entityStats.RES + entityStats.enhancedRES;
        float totalSTR = entityStats.STR + entityStats.enhancedSTR;
        float totalSPI = entityStats.SPI + entityStats.enhancedSPI;
        float totalMND = entityStats.MND + entityStats.enhancedMND;

        //Check for permanent modifications
        for (int i = 0; i < entityStats.statChange.Count; i++)
        {
            // As in UpdateLVL, entries with a null SB are skipped.
            if (entityStats.statChange[i].SB != null && entityStats.statChange[i].SB.permanent)
            {
                totalRES += entityStats.statChange[i].SB.modRES;
                totalSTR += entityStats.statChange[i].SB.modSTR;
                totalSPI += entityStats.statChange[i].SB.modSPI;
                totalMND += entityStats.statChange[i].SB.modMND;
            }
        }

        // For non-monsters, the totals come from the entity's total fields rather than the locals
        // above, so those locals feed only the monster branch.
        if (!entityStats.isMonster)
        {

            // The per-level gain is the base plus (RES-10) plus half of (STR-10), and never less
            // than 3. Example: base 5, RES 14 and STR 12 give 5 + round(4 + 1) = 10, so at LVL 3
            // max HP becomes 30.
            float incrementHP = Mathf.Clamp(entityStats.hitPointBase + Mathf.RoundToInt(entityStats.totalRES - 10 + (entityStats.totalSTR - 10) * .5f), 3, 9999);
            float incrementMP = Mathf.Clamp(entityStats.magicPointBase + Mathf.RoundToInt(entityStats.totalMND - 10 + (entityStats.totalSPI - 10) * .5f), 3, 9999);
            entityStats.maxHP = incrementHP * entityStats.LVL;
            entityStats.maxMP = incrementMP * entityStats.LVL;
        }
        else
        {

            float incrementHP = Mathf.Clamp(entityStats.hitPointBase + Mathf.RoundToInt(totalRES - 10 + (totalSTR - 10) * .5f), 3, 9999);
            float incrementMP = Mathf.Clamp(entityStats.magicPointBase + Mathf.RoundToInt(totalMND - 10 + (totalSPI - 10) * .5f), 3, 9999);
            // Monsters add one increment per level, so their maximum grows cumulatively rather
            // than being recomputed from LVL.
            entityStats.maxHP += incrementHP;
            entityStats.maxMP += incrementMP;
        }



        // Every level gained fully restores HP and MP.
        entityStats.hitPoints = entityStats.maxHP;
        entityStats.manaPoints = entityStats.maxMP;

        print("Level: " + entityStats.LVL);

        // Every seventh level grants an ability point, and every third a trait point; a level such
        // as 21 grants both.
        if (entityStats.LVL % 7 == 0)
        {
            print("Adding Ability Point");
            entityStats.abilityPoints++;
            entityStats.heroBase.sawAbilityPoints = false;
            if (!entityStats.entityController.combatController.summoned)
            {
                if (SceneController.sceneController.inCombat)
                {
                    GF.AddMessage("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> has a new </color><color=#FF8E00>Ability </color><color=#00FF41>available</color>");

                }
                messageQueuer.messageQueue.Add("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> has a new </color><color=#FF8E00>Ability </color><color=#00FF41>available</color>");
            }
        }
        // Summoned entities get the point but no message, as with the ability point above.
        if (entityStats.LVL % 3 == 0)
        {
            print("Adding Trait Point");
            entityStats.traitPoints++;
            entityStats.heroBase.sawTraitPoints = false;
            if (!entityStats.entityController.combatController.summoned)
            {
                if (SceneController.sceneController.inCombat)
                {
                    GF.AddMessage("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> has a new </color><color=#FF8E00>Trait </color><color=#00FF41>available</color>");

                }
                messageQueuer.messageQueue.Add("<color=#FAC960>" + entityStats.displayName + "</color>" + "<color=#00FF41> has a new </color><color=#FF8E00>Trait </color><color=#00FF41>available</color>");
            }
        }

    }


    /// <summary>
    /// Runs SkillCheck for every hero with HP above 0, using defenseLevel as the monster level and
    /// party mode, so level-up pop-ups appear at party slots.
    /// </summary>
    public void IncreasePartySkill(List<GameObject> heroesList, float difficulty, string skillName, float defenseLevel)
    {
        print("Increasing Party Skill for " + skillName + " by: " + defenseLevel);
        foreach (GameObject entity in heroesList)
        {
            if (entity.GetComponent<EntityStats>().hitPoints > 0)
            {
                SkillCheck(entity, difficulty, skillName, defenseLevel, true, true);
            }
        }
    }

    /// <summary>
    /// Waits one second of real time, unaffected by time scale, then allows the level-up sound
    /// again.
    /// </summary>
    public IEnumerator NoLongerLeveling()
    {
        yield return new WaitForSecondsRealtime(1.0f);
        playingLevelSound = false;
    }

    /// <summary>
    /// Recomputes isLocked for each spell in the list. A spell is unlocked when it has no
    /// prerequisite or when worn equipment grants it by name; otherwise it follows its
    /// prerequisite, unlocking once that spell is learned or at least half learned.
    /// </summary>
    public void ReassessLocks(EntityStats characterStats, List<SpellBase> spellBase)
    {
        List<string> mySpecialSpells = new List<string>();
        // Collects every non-empty extra-spell name from each modifier of each worn item;
        // duplicates do not matter, because only membership is tested.
        for(int i = 0; i < characterStats.myWornEquipmentIB.Count; i++)
        {
            for (int y = 0; y < characterStats.myWornEquipmentIB[i].itemAttributeModifiers.Count; y++)
            {
                if (characterStats.myWornEquipmentIB[i].itemAttributeModifiers[y].modExtraSpell != null && characterStats.myWornEquipmentIB[i].itemAttributeModifiers[y].modExtraSpell != "")
                {
                    mySpecialSpells.Add(characterStats.myWornEquipmentIB[i].itemAttributeModifiers[y].modExtraSpell);
                }
            }
        }

        // The worn equipment list needs at least seven entries, because index 6 is read here.
        ItemBase hands = characterStats.myWornEquipmentIB[6];
        for (int i = 0; i < spellBase.Count; i++)
        {
            // An empty lockedBy means the spell has no prerequisite in this list.
            if(spellBase[i].lockedBy == "" || mySpecialSpells.Contains(spellBase[i].skillName))
            {
                spellBase[i].isLocked = false;
            }
            else
            {
                // The prerequisite is matched by name within the same list. If it is absent,
                // isLocked keeps its previous value; if several entries share the name, the last
                // one decides.
                for(int y = 0; y < spellBase.Count; y++)
                {
                    if(spellBase[y].skillName == spellBase[i].lockedBy)
                    {
                        if(spellBase[y].isLearned == true || spellBase[y].percentLearned >= .5f)
                        {
                            spellBase[i].isLocked = false;
                        }
                        else
                        {
                            spellBase[i].isLocked = true;
                        }
                    }
                }
            }
        }
    }
}
