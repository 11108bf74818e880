/*
 * Resolves several support spells in grid combat: a revive, an un-petrify, an affliction cure with
 * a small heal, and a vine constrict. It also supplies the highlighter, timing and sprite-facing
 * helpers those spells share. Each spell's first method clears highlighters, stores ranges in
 * combatCycler, shows candidate targets and sets waitingForResponse. The matching _Phase2 method
 * reads the chosen target from combatCalculator.defenders[0], computes an amount from the clamped
 * spell level, a magic modifier read by reflection and often the caster's SPI, then applies it,
 * runs leveler.AbilityCheck and charges MP through CalculateMPLoss. EndSpellCasting restores the
 * caster after a delay and, when asked, starts the next CycleTurn. SolmariasGrasp alone has a
 * public third phase that attaches the constrict effect after its vine prefab is spawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public partial class CombatAbilities : MonoBehaviour
{
    // ************

    // spell abilities

    // LeunamasBreath ability - Revives a fallen entity and heals it relative to its max HPs
    private void LeunamarsBreath_Phase2()
    {
        // A target that is still alive cannot be revived. The pick is dropped and
        // activeAbilityName is set back to this spell, so the ability stays selected for another
        // choice.
        if (combatCalculator.defenders[0].GetComponent<CombatController>().isDead == false) // if the target is still alive
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "LeunamarsBreath";
        } 
        else
        {
            // Positions are compared as Vector2, so z is ignored. If any living entity already
            // stands on the fallen target's tile, the revive is refused the same way as for a
            // living target.
            for (int i = 0; i < combatCycler.allLivingEntitiesList.Count; i++)          // if inactive enemy or deceased ally both try to find an unoccupied spot
            {
                if ((Vector2)combatCycler.allLivingEntitiesList[i].transform.position == (Vector2)combatCalculator.defenders[0].transform.position)
                {
                    combatCalculator.defenders.Clear();
                    combatCycler.activeAbilityName = "LeunamarsBreath";
                    return;
                }
            }

            print("LeunamarsBreath Of Lifing!");
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            DisableOutliners(true);
            // This stays true until EndSpellCasting clears it after its delay.
            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;
            EntityStats thisEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
            combatCycler.currentEntityController.InitiateMagicAnimation();

            // Every spell sound in this file is played at full clip volume scaled by the master
            // sound volume.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[40], 1 * Tracker.ST.settingsController.masterSoundVolume);

            prefab = Resources.Load("Prefabs/Spells/leunamars_breath_1-1") as GameObject;
            // The effect is spawned at a fixed point, moved onto the target at once and destroyed
            // after 3 seconds.
            GameObject effect = Instantiate(prefab, new Vector3(-15, 5, 0), Quaternion.identity);
            effect.transform.position = combatCalculator.defenders[0].transform.position;
            Destroy(effect, 3);

            // This is taken before any healing. It is true only if the target was below max HP,
            // and it later decides whether the caster gets an ability check.
            bool firstLevel = false;
            if (thisEntityStats.totalHitPoints < thisEntityStats.totalMaxHP)
            {
                firstLevel = true; 
            }

            // The coroutine runs up to its WaitForSeconds at once, which hides the cancel button.
            // The rest of this method then finishes before the 1.25 second delay ends and the turn
            // advances.
            StartCoroutine(EndSpellCasting(1.25f, true));
            StartCoroutine(ActivateOutlineFlash(0, thisEntityStats.entityController.combatController, thisEntityStats.entityController.outlinerSpriteRenderer, new Color(1f, 1f, 1f, 1f), 16, 1f, 0.5f, false, true));
            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "LeunamarsBreath");
            // The caster's stats are read through a field named "mod" + magic type + "Magic". If
            // that field is missing, GetField returns null and GetValue throws; a value that is
            // not a boxed float makes the cast throw.
            float magicModifier = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
            // The level is skill_Lvl + bonusLevels clamped to 1..cappedLevel. The percent is 5 +
            // (level-1)*2 + magicModifier, then scaled by SPI/10, rounded and clamped to 1..9999.
            // Example: maxHP 200, level 3, modifier 0, SPI 10 gives 9% of 200 = 18.
            int heal = Mathf.Clamp(Mathf.RoundToInt((thisEntityStats.totalMaxHP * ((5 + (((Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel)  - 1) * 2) + magicModifier) * 0.01f)) * (combatCycler.currentEntityStats.totalSPI / 10f))), 1, 9999);

            // revive if in a dead state
            thisEntityStats.entityController.combatController.isDead = false;
            // A permanently frozen target is also un-petrified. Every child whose name contains
            // "chilled" is destroyed, walking from the last child down to index 0.
            if ( thisEntityStats.permanentFreeze == true)
            {
                thisEntityStats.permanentFreeze = false;
                thisEntityStats.entityController.combatController.anim.SetBool("Petrified", false);

                for (int i = thisEntityStats.transform.childCount - 1; i > -1; i--)
                {
                    if (thisEntityStats.transform.GetChild(i).name.Contains("chilled"))
                    {
                        Destroy(thisEntityStats.transform.GetChild(i).gameObject);
                    }
                }
            }
            // Only life is restored; the mana amount is 0.
            GF.GainLifeAndMana(thisEntityStats, heal, 0);

            // splashDamage and splashMod are fields set outside this method; when the flag is on,
            // the heal also reaches nearby entities.
            if (combatCalculator.splashDamage == true)
            {
                ApplySplash(thisEntityStats, splashMod, true, true);
            }

            // Show Popup text
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(heal.ToString(), thisEntityStats.transform, new Vector3(0, 0, 0), 1, 1, new Color(0f, 1f, .75f), new Color(0f, 0f, 0f), true, false, 0, true, 1, true));

            //bring villain back to life for combat
            if (combatCycler.deadHeroesList.Contains(thisEntityStats.gameObject))
            {
                // A revived hero goes back into the active heroes list.
                combatCycler.deadHeroesList.Remove(thisEntityStats.gameObject);
                combatCycler.heroesList.Add(thisEntityStats.gameObject);
            } else if (combatCycler.deadEnemiesList.Contains(thisEntityStats.gameObject))
            {
                // remove hero summon from deadHeroes list, set heroSummoned to false
                if (thisEntityStats.entityController.combatController.heroSummoned == true)
                {
                    // A summoned hero that died is listed among dead enemies. It is also removed
                    // from deadHeroesList and loses heroSummoned, so it returns as a plain enemy.
                    combatCycler.deadHeroesList.Remove(thisEntityStats.gameObject);
                    thisEntityStats.entityController.combatController.heroSummoned = false;
                }

                combatCycler.deadEnemiesList.Remove(thisEntityStats.gameObject);
                combatCycler.enemiesList.Add(thisEntityStats.gameObject);
                // allEnemiesList is guarded against duplicates. enemiesCControllers is added to
                // without a check.
                if (combatCycler.allEnemiesList.Contains(thisEntityStats.gameObject) == false) { combatCycler.allEnemiesList.Add(thisEntityStats.gameObject); }
                combatCycler.enemiesCControllers.Add(thisEntityStats.entityController.combatController);
            }
            // This runs for every revived target, including one found in neither dead list.
            combatCycler.allLivingEntitiesList.Add(thisEntityStats.gameObject);
            thisEntityStats.entityController.anim.SetBool("IsDead", false);
            thisEntityStats.entityController.anim.SetBool("InCombatStance", true);

            // The entity objects with these two names are not put into the constant idle
            // animation.
            if(thisEntityStats.gameObject.name != "squirrel_1-1" && thisEntityStats.gameObject.name != "rabbit_1-1")
            {
                thisEntityStats.entityController.anim.SetBool("Constantly_Idling", true);
            }

            thisEntityStats.entityController.entityState.dead = false;
            thisEntityStats.entityController.combatController.DetermineStance();
            thisEntityStats.entityController.combatController.youCanMoveOnMe = false;
            // One-time traits are run again for the revived entity.
            thisEntityStats.entityController.combatController.featController.RunTraits("oneTime", "SendMessage");
            thisEntityStats.entityController.combatController.positionIteration = 0;
            thisEntityStats.entityController.combatController.CycleWeaponImage();


            // Reviving a target that was already at full HP gives no ability check.
            if (firstLevel == true)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "LeunamarsBreath", combatCycler.currentEntityStats.toHit);
            }


            // MP is charged only on the success path, after the effect has been applied.
            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "LeunamarsBreath");
            Tracker.ST.uiController.UpdateStatSlider();

            print("LeunamarsBreathing!");
        }
    }


    /// <summary>
    /// This is the first phase: only petrified entities are shown as targets. The caster then waits
    /// for a response, with targeting set to allies.
    /// </summary>
    private void Decalcify()
    {
        print("PREPARING TO Decalcify!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "Decalcify");

        combatCycler.castingSpell = true;
        ShowPetrifiedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);

        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }


    private void Decalcify_Phase2()
    {
        // In this method, true means we failed to identify a valid target
        if (TestTargetValidity("Decalcify", true) == true)
        {
            // If no valid target was picked, the petrified targets are shown again and the spell
            // keeps waiting.
            ShowPetrifiedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);

            return;
        } else
        {
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            DisableOutliners(true);
            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;
            EntityStats thisEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
            combatCycler.currentEntityController.InitiateMagicAnimation();

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1 * Tracker.ST.settingsController.masterSoundVolume);

            StartCoroutine(EndSpellCasting(1.25f, true));
            print("Perparing to enchant with stone skin!");
            StartCoroutine(ActivateOutlineFlash(0, thisEntityStats.entityController.combatController, thisEntityStats.entityController.outlinerSpriteRenderer, new Color(1f, 1f, 1f, 1f), 16, 1f, 0.5f, true, true));
            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

            int spellNum = Parser.GetSpellNum(mySpells, "Decalcify");

            // Both the state flag and the animator flag must be cleared, or the entity would stay
            // drawn as stone.
            thisEntityStats.entityController.entityState.petrified = false;
            thisEntityStats.entityController.anim.SetBool("Petrified", false);

            float magicModifier = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
            // The heal is round(maxHP*0.1 + maxHP*0.03*(level-1) + magicModifier), and SPI plays
            // no part. Example: maxHP 100, level 3, modifier 2 gives 10 + 6 + 2 = 18.
            GF.GainLifeAndMana(thisEntityStats, Mathf.RoundToInt((thisEntityStats.totalMaxHP * 0.1f + (thisEntityStats.totalMaxHP * (0.03f * ((Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) - 1))) + magicModifier))), 0);

            // This relies on partyMembers, ui_playerSlots and allCharacterControllers sharing
            // indices. The slot of the freed member gets its first sprite back.
            for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
            {
                if (Tracker.ST.partyController.partyMembers[i] == thisEntityStats.gameObject)
                {
                    Tracker.ST.uiController.ui_playerSlots[i].GetComponent<Image>().sprite = Tracker.ST.partyController.allCharacterControllers[i].mySprites[0];
                }
            }

            // Removing the hero from the incapacitated list lets it be counted as able to act
            // again.
            if (combatCycler.incapacitatedHeroesList.Contains(thisEntityStats.gameObject))
            {
                combatCycler.incapacitatedHeroesList.Remove(thisEntityStats.gameObject);
            }

            // Unlike Cure and the revive, Decalcify always grants an ability check.
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Decalcify", combatCycler.currentEntityStats.toHit);

            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Decalcify");

            print("Decalcifying!");
        }
    }

    /// <summary>
    /// This is the first phase: the caster's allies are shown as targets, and a mouseover range is
    /// set first.
    /// </summary>
    private void Cure()
    {
        print("PREPARING TO Cure!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "Cure");

        // Set Min and Max range for mouseOver checks
        combatCycler.tempMinRange = 0f;
        // The max range grows by 1 per level above 1. Example: maxRange 3 at level 4 gives 6; the
        // min range is 0, so the caster can target its own tile.
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange + (1f * (Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1f, mySpells[spellNum].cappedLevel) - 1f));

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);

        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }

    private void Cure_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        EntityStats thisEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        combatCycler.currentEntityController.InitiateMagicAnimation();

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));
        print("Perparing to enchant with stone skin!");
        StartCoroutine(ActivateOutlineFlash(0, thisEntityStats.entityController.combatController, thisEntityStats.entityController.outlinerSpriteRenderer, new Color(0f, 1f, 0f, 1f), 16, 1f, 0.5f, true, true));
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(mySpells, "Cure");

        bool removedAffliction = false;
        // A status counts as an affliction if it has a positive frozen, stunned or afraid count, a
        // Fear, OnFire, ManaFire or Poisoned title, or the chilled effect. Each match is reverted
        // through ReturnStatsToNormal.
        for (int i = 0; i < thisEntityStats.statChange.Count; i++)
        {
            print(thisEntityStats.statChange[i].SB.statChangeTitle);
            if (thisEntityStats.statChange[i].SB.frozen > 0 || thisEntityStats.statChange[i].SB.stunned > 0 || thisEntityStats.statChange[i].SB.afraid > 0 || thisEntityStats.statChange[i].SB.statChangeTitle == "Fear" ||
                thisEntityStats.statChange[i].SB.statChangeTitle == "OnFire" || thisEntityStats.statChange[i].SB.statChangeTitle == "ManaFire" || thisEntityStats.statChange[i].SB.statChangeTitle == "Poisoned" || thisEntityStats.statChange[i].SB.effectName == "chilled_1-1")
            {
                thisEntityStats.statChange[i].ReturnStatsToNormal();
                removedAffliction = true;
            }
        }

        float magicModifier = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // The heal is round(maxHP*0.02*(level-1)*SPI/10 + magicModifier), so at level 1 only the
        // modifier heals. Example: maxHP 100, level 3, SPI 20, modifier 1 gives 4*2 + 1 = 9.
        float thisAmount = Mathf.RoundToInt((thisEntityStats.totalMaxHP * (0.02f * ((Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1, mySpells[spellNum].cappedLevel) - 1))) * (combatCycler.currentEntityStats.totalSPI / 10f) + magicModifier));

        GF.GainLifeAndMana(thisEntityStats, thisAmount, 0);

        if (combatCalculator.splashDamage == true)
        {
            ApplySplash(thisEntityStats, splashMod, true, true);
        }

        // This second, magenta flash runs through gameVariables, on top of the green flash started
        // above.
        Tracker.ST.gameVariables.StartOutlineFlash(0, thisEntityStats.entityController.combatController, thisEntityStats.entityController.outlinerSpriteRenderer, new Color(1f, 0f, 1f, 1f), 15f, 1f, 1.75f, true);


        // The ability check is granted only if at least one affliction was removed.
        if (removedAffliction == true)
        {
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Cure", combatCycler.currentEntityStats.toHit);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Cure");

        print("Curing!");
    }

    // SolmariasGrasp - Creates Vines around target that constrict it every round
    private void SolmariasGrasp()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "SolmariasGrasp");

        // Set Min and Max range for mouseOver checks
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        // Both range bounds come straight from the spell and do not scale with level.
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;

        // show entity's attack options
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

        combatCycler.waitingForResponse = true;

        // enemies and summoned heroes pick their target automatically
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            // For enemies and summoned heroes, the click on combatCycler.currentTarget is
            // simulated, so targeting proceeds without player input.
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO VINE AN ENTITY!");
    }

    private void SolmariasGrasp_Phase2()
    {
        // In this method, true means we failed to identify a valid target
        if (TestTargetValidity("SolmariasGrasp", true) == true)
        {
            // With an invalid target, AI casters have their actions rebooted, while a player is
            // shown the attack options again.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                RebootActions();
            }
            else
            {
                ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
            }

            return;
        }
        else
        {
            // cancel spell no longer available
            Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;

            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpells, "SolmariasGrasp");

            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();

            print("Grasping!");
            // The attackers list is reset to just the caster before the effect is built.
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);


            // The caster is turned to face the target by comparing x positions.
            CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();

            combatCycler.currentEntityController.InitiateMagicAnimation();

            combatCycler.castingSpell = true;



            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "SolmariasGrasp");

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[37], 1 * Tracker.ST.settingsController.masterSoundVolume);

            // The prefab has a front part and a child back part. Both are placed on the target,
            // and the back is sorted 5 below the target's sprite so it draws behind it.
            prefab = Resources.Load("Prefabs/Spells/solmarias_grasp_front_1-1") as GameObject;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
            GameObject effect = Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity);
            effect.transform.GetChild(0).transform.position = effect.transform.position;
            ProjectileController pController = effect.GetComponent<ProjectileController>();
            ProjectileController pBackController = effect.transform.GetChild(0).GetComponent<ProjectileController>();
            pBackController.mySpriteRenderer.sortingOrder = combatCalculator.defenders[0].GetComponent<SpriteRenderer>().sortingOrder - 5;
            pBackController.impacted = true;

            pController.startPosition = combatCalculator.defenders[0].transform.position;
            // The front is scaled by spellSpriteSize relative to 32.
            pController.transform.localScale = new Vector3((float)(pController.spellSpriteSize / 32), (float)(pController.spellSpriteSize / 32), 1f);
            pController.myTarget = combatCalculator.defenders[0];
            pController.combatAbilities = this;

            pController.thisSpell = mySpells[spellNum];

            // The last projectile and effect are kept in fields so later steps can reach them.
            lastProjectile = pController;

            lastEffect = effect;
        }
    }

    public void SolmariasGrasp_Phase3()
    {
        // The end-of-cast coroutine starts before the early return, so the turn still ends when no
        // defender remains.
        StartCoroutine(EndSpellCasting(1f, true));
        if (combatCalculator.defenders.Count == 0)
        {
            return;
        }

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "SolmariasGrasp");

        // The magic modifier is added onto addDamageMod, a field, so any value already stored
        // there is kept and grows.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        print("AFTER ATTACHMENT");
        EntityStats targetStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "SolmariasGrasp", 0);


        List<SpellBase> tempHolder = new List<SpellBase>();
        tempHolder.Add(mySpells[spellNum]);
        // mod = (1 + (level-1)*3) * SPI/10 + addDamageMod. Example: level 2, SPI 15, addDamageMod
        // 2 gives 4*1.5 + 2 = 8.
        float mod = ((1f + ((Mathf.Clamp(mySpells[spellNum].skill_Lvl + mySpells[spellNum].bonusLevels, 1f, mySpells[spellNum].cappedLevel) - 1f) * 3f)) * (combatCycler.currentEntityStats.totalSPI / 10f)) + addDamageMod;
        // The newest special is always put at the front of lastSpecialUsed.
        combatCycler.currentEntityController.lastSpecialUsed.Insert(0, "SolmariasGrasp");

        // constrictTypes is a field read by the constrict effect; it is reset to only Earth before
        // attaching.
        constrictTypes.Clear();
        constrictTypes.Add("Earth");

        // The spell is passed in a one-item list, and its first entry is handed to the attach
        // coroutine with the "Constrict" effect name.
        StartCoroutine(AttachSpellEffectIE(tempHolder[0], combatCycler.currentEntityStats, combatCalculator.defenders[0], "Constrict", mod));
    }

    // Blank - does nothing
    private void Blank()
    {
        print("I do nothing");

        // reboot ability variables
        combatCycler.activeAbilityName = "";
        // Every turn and ability flag is cleared so the cycler treats the action as finished with
        // nothing done.
        combatCycler.abilityInProgress = false;
        combatCycler.actionInProgress = false;
        combatCycler.attackAbility = false;
        combatCycler.attackAbilityResponse = false;
        combatCycler.moveAbility = false;
        combatCycler.castingSpell = false;
        combatCycler.waitingForResponse = false;
        combatCycler.performAbCheckInCalc = false;

        // reset the colored quickslot buttons
        quickSlotButton.buttonIsPressed = false;
        print(quickSlotButton.buttonIsPressed.ToString() + "2");
        combatCycler.CheckButtonAvailability();

        // -1 marks the quick slot as having no button and no ability selected.
        quickSlotButton.buttonNum = -1;
        quickSlotButton.abilityNum = -1;
    }

    // Adding Highlighters >>>>>>

    public void ShowEnemyPositions(bool enemies, bool allies = false, bool inRange = false)
    {
        // show an enemy position
        GameObject thisHighlighter = Resources.Load("Prefabs/Highlighters/path_highlighter") as GameObject;

        // Enemy and hero lists are merged, so both kinds can be highlighted in one call.
        List<GameObject> tiles = new List<GameObject>();
        if (enemies == true) { tiles.AddRange(combatCycler.enemiesList); }
        if (allies == true) { tiles.AddRange(combatCycler.heroesList); }

        foreach (GameObject t in tiles)
        {
            // Distance is measured between rounded positions against naturalRange*1.425. Example:
            // with naturalRange 1, a diagonal neighbour at about 1.414 passes, while a tile two
            // steps away fails.
            if (inRange == false || Vector2.Distance(Vector2Int.RoundToInt(combatCycler.currentEntity.transform.position), Vector2Int.RoundToInt(t.transform.position)) <= combatCycler.currentEntityStats.naturalRange * 1.425)
            {
                // if enemies and in range
                GameObject thisGO = Instantiate(thisHighlighter, Vector3Int.RoundToInt(t.transform.position), Quaternion.identity) as GameObject;
                thisGO.transform.SetParent(combatCycler.highlighterHolder.transform);

                // hidden when an enemy or a summoned hero is acting
                if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
                {
                    // The highlighters are still created but hidden when an AI caster acts, so the
                    // board shows nothing.
                    thisGO.SetActive(false);
                }
            }
        }
    }

    // Called from CombatCycler.MoveGatherPositions
    /// <summary>
    /// This shows the available positions for movement based on positions provided by the MoveGatherPositions function in CombatCycler
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="positions"></param>
    /// <param name="distanceLimit"></param>
    /// <param name="entitiesBlock"></param>
    /// <param name="throughEnemies"></param>
    /// <param name="linearPath"></param>
    /// <param name="ignoreMinor"></param>
    /// <returns></returns>
    public List<Vector2> ShowAvailablePositions(GameObject entity, List<Vector3> positions, float distanceLimit, bool entitiesBlock, bool throughEnemies, bool linearPath, bool ignoreMinor = false)
    {
        print("Showing available positions");
        bool tooFarAway = false;
        List<Vector2> availablePositions = new List<Vector2>();
        GameObject thisHighlighter = Resources.Load("Prefabs/Highlighters/movement_highlighter") as GameObject;

        // get the correct layerMask for show available positions

        int ignoreMask = 0;

        // ignoreMinor drops MinorObstructions from the mask, so those objects no longer block a
        // position.
        if (ignoreMinor == true)
        {
            ignoreMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");
        } else
        {
            ignoreMask = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");
        }
        

        foreach (Vector3 p in positions)
        {

            // Entity buffers are switched before each cast, so entities count as blockers only
            // when entitiesBlock is true.
            if (entitiesBlock == false) { DisableAllEntityBuffers(false);  }
            else                        { EnableEntityBuffers(true, true, false);  }

            RaycastHit2D hit;
            // A linear path checks the whole line from the entity to the position. Otherwise only
            // the point itself is probed, with a short ray along +z.
            if (linearPath == true) { hit = Physics2D.Linecast(entity.transform.position, p, ignoreMask);  }
            else                { hit = Physics2D.Raycast(p, Vector3.forward, 5, ignoreMask);   }


            // distanceLimit is called with a default of 99, in this case skip this check
            if (distanceLimit < 99)
            {
                // Once distanceLimit is below 99, tooFarAway is recomputed for every position. At
                // 99 or above it keeps its initial false.
                if (Vector3.Distance(entity.transform.position, p) > distanceLimit)
                {
                    tooFarAway = true;
                }
                else
                {
                    tooFarAway = false;
                }
            }

            if (hit.collider == null && tooFarAway == false)
            {
                // throughEnemies checks the position again to see if the block is due to an entity
                if (throughEnemies == true)
                {
                    // When throughEnemies is set, the position is probed again with entity buffers
                    // enabled, so a tile occupied by an entity is still rejected.
                    EnableEntityBuffers(true, true, false);
                    hit = Physics2D.Raycast(p, Vector3.forward, 5, ignoreMask);
                    DisableAllEntityBuffers(false);
                }


                if (hit.collider == null)
                {
                    // create a path highlighter on the postion where there are no obstructions
                    GameObject thisGO = Instantiate(combatCycler.pathHighlighter, p, Quaternion.identity);
                    thisGO.transform.SetParent(combatCycler.highlighterHolder.transform);
                    // The Vector3 position is stored as a Vector2, so z is dropped.
                    availablePositions.Add(p);
                }
            }
        }

        DisableAllEntityBuffers(false);

        if (combatCycler.highlighterHolder.transform.childCount > 0)
        {
            // The first child of the holder becomes the UI's middle tile whenever any highlighter
            // exists.
            Tracker.ST.uiController.middleTile = combatCycler.highlighterHolder.transform.GetChild(0).gameObject;
        }
        return availablePositions;
    }

    /// <summary>
    /// This function removes any path, attack, magic or hero highlighters
    /// </summary>
    public void EmptyHighlightHolder()
    {
        print("EMPTYING PRIMARY HIGHLIGHT HOLDER");
        // removing all children from the highlighterHolder
        foreach (Transform child in combatCycler.highlighterHolder.transform)
        {
            // Destroy is deferred to the end of the frame. The children still count in childCount
            // until then.
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// This function removes any primary target highlighters 
    /// </summary>
    public void EmptySecondaryHighlightHolder()
    {
        print("EMPTYING SECONDARY HIGHLIGHT HOLDER");
        foreach (Transform child in combatCycler.secondaryHighlighterHolder.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        // this is a master list of the primary target highlighters
        combatCycler.highlightedOpponents.Clear();
    }

    // End of adding highlighters <<<<<<<

    // This is for waiting before commencing the match attack function
    public IEnumerator DelayMagicAttack(SpellBase thisSpell, float timeToExecute, string effectName, bool applyEffect, bool attemptEnd, float endDelayTime)
    {
        //The Coroutine stops here
        yield return new WaitForSeconds(timeToExecute);

        // The caster is read after the wait, so it is whoever is current when the delay ends.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempHolder = new List<SpellBase>();
        tempHolder.Add(thisSpell);

        // it can end the turn without waiting for the end of the execution, endDelayTime is used for this
        combatCalculator.AttemptMagic(tempHolder, attemptEnd, effectName, applyEffect, 1, false, false, 0, endDelayTime, true);
    }

    // SpellEndAction - reverts back to idle animation after amount of time
    public IEnumerator EndSpellCasting(float timeToExecute = 1.25f, bool endTurn = true)
    {
        print("Ending Spell Casting");
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);

        // The controller is captured before the wait, so the same caster is restored even if the
        // current entity changes during the delay.
        CombatController thisController = combatCycler.currentEntityController;
        // The coroutine stops early only when there is no controller and the round was pre-empted.
        // A null controller without that flag would be used after the wait.
        if (thisController == null && combatCycler.roundOverPreEmpt == true)
        {
            yield break;
        }

        yield return new WaitForSeconds(timeToExecute);

        executingAbilityOrSpell = false;
        thisController.ToggleStanceOn();
        thisController.ResetWeaponOffset();
        thisController.positionIteration = 0;
        combatCycler.abilityInProgress = false;
        combatCycler.castingSpell = false;
        combatCycler.waitingForResponse = false;
        thisController.anim.speed = thisController.animSpeed;
        thisController.CycleWeaponImage();
        thisController.myFakeLightingRenderer.enabled = true;
        // Ranged weapons get their idle sprite back by index.
        if (thisController.weaponIB.m_WeaponType.ToString() == "Ranged")
        {
            thisController.weaponController.mySpriteRenderer.sprite = thisController.weaponController.thisWeaponSprite[thisController.weaponIdleSpriteRanged];
        }

        if (endTurn == true)
        {
            // The cycle number advances before the turn is released. The new CycleTurn coroutine
            // is stored in combatCycler.combatCycler and started on this component.
            combatCycler.IncreaseCycleNum();
            combatCycler.turnInProgress = false;
            print("cyclTurn at 3");
            combatCycler.combatCycler = combatCycler.CycleTurn();
            StartCoroutine(combatCycler.combatCycler);
        }
    }

    // Ability and spell putilities
    public void CheckSpriteFlip(CombatController combatController, float targetX)
    {
        // Flip the sprite renderer - look at function in gamevariables
        if (combatController.pos.x < targetX)
        {
            // The shadow flips together with the body so both face the target.
            combatController.mySpriteRenderer.flipX = false;
            combatController.myShadowSpriteRenderer.flipX = false;
            combatController.FlipWeapon();

        }
        else if (combatController.pos.x > targetX)
        {
            // When the x positions are equal, neither branch runs and the facing stays as it was.
            combatController.mySpriteRenderer.flipX = true;
            combatController.myShadowSpriteRenderer.flipX = true;
            combatController.FlipWeapon();
        }
    }


}
