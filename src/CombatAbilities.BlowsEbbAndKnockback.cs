/*
 * Runs the phases of several melee abilities for the combat cycler's current entity. A setup
 * method clears highlights, raises cycler flags so the next click is read as an attack target or a
 * tile, and adds skill-level bonuses to the shared addToHitMod and addDamageMod. A matching
 * _Phase2 method runs once the target is chosen. It reads combatCalculator.defenders and
 * didAnythingGetHit, deducts MP through CalculateMPLoss, applies debuffs through
 * CalculateStatChanges and starts the movement coroutines. Ebb and Knockback continue into
 * coroutine phases that wait on timers and toggle entity buffers around physics checks.
 * executingAbilityOrSpell is set once a phase commits to acting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Vector2 = UnityEngine.Vector2;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Makes one blunt attack on the first defender, scaling max damage by skill level, then
    /// restores the weapon's own values.
    /// </summary>
    private void Slam_Phase2()
    {
        // When TestTargetValidity returns true, nothing below runs and the cycler goes back to
        // waiting for a response.
        if (TestTargetValidity("Slam"))
        {
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            return;
        }


        executingAbilityOrSpell = true;


        // With no defender it returns before any MP is spent, which also keeps defenders[0] below
        // from throwing.
        if(combatCalculator.defenders.Count == 0)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Slam";
            combatCycler.actionInProgress = false;
            return;
        }

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "Slam");

        // MP is deducted before the hit roll, so a miss still costs MP.
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Slam");

        // The current damage type is kept as a string so it can be put back after Blunt is forced
        // for this attack.
        string currentDamageType = combatCycler.currentEntityController.weaponIB.m_DamageType.ToString();
        combatCycler.currentEntityController.weaponIB.SetDamageType("Blunt");
        float savedMin = combatCycler.currentEntityController.weaponController.minDamage;
        float savedMax = combatCycler.currentEntityController.weaponController.maxDamage;
        // The multiplier is 0.9 + (clamped level - 1) * 0.05. Level 1 gives 0.9, level 3 gives 1.0
        // and level 5 gives 1.1, with the level held between 1 and cappedLevel.
        combatCycler.currentEntityController.weaponController.maxDamage *= 0.9f + (Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1f, abilityBase[abNum].cappedLevel) - 1f) * 0.05f;
        
        // This keeps minDamage from exceeding the reduced max. With min 9.5 and max 10 at level 1,
        // max becomes 9 and min is lowered to 9.
        if(combatCycler.currentEntityController.weaponController.maxDamage < savedMin)
        {
            combatCycler.currentEntityController.weaponController.minDamage = combatCycler.currentEntityController.weaponController.maxDamage;
        }

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        combatCycler.currentEntityController.attackPosition = combatCalculator.defenders[0].transform.position;
        // AttemptToHit runs while the temporary damage and type are in place, which is why the
        // weapon is restored only afterward.
        combatCalculator.AttemptToHit(abilityBase[abNum], true, true, 0);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        AudioClip soundToPlay = Tracker.ST.soundController.genericFleshHitSound[0];

        // Slam only gains skill progress when something was hit.
        if (combatCalculator.didAnythingGetHit)
        {
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Slam", 0f, 1, true);
        }

        // Without this restore, the scaled damage and the Blunt type would stay on the weapon for
        // later attacks.
        combatCycler.currentEntityController.weaponController.minDamage = savedMin;
        combatCycler.currentEntityController.weaponController.maxDamage = savedMax;
        combatCycler.currentEntityController.weaponIB.SetDamageType(currentDamageType);

        // The lunge goes 45% of the way toward the defender and back, using the flesh-hit sound
        // chosen above.
        StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position, 0.45f), soundToPlay, 0.35f, 0.575f));

        print("SLAMMING!");

    }

    private void StunningBlow()
    {
        // This is the setup for Stunning Blow. Its bonuses are added with += to the shared mods,
        // so they stack on whatever those mods already hold until something resets them.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //Show attack options.
        combatCycler.attackAbilityResponse = true;
        combatCycler.performAbCheckInCalc = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "StunningBlow");

        // The to-hit bonus equals the clamped skill level, so level 4 adds 4.
        addToHitMod += Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1f, abilityBase[abNum].cappedLevel);
        addDamageMod += DmgModCalc(abilityBase, abNum);

        combatCycler.attackAbility = true;
        // The ability's type advantage and damage multiplier are copied into the calculator for
        // this attack only.
        combatCalculator.attackerTypeAdvantage = abilityBase[abNum].monsterTypeAdvantage;
        combatCalculator.attackerTypeAdvantageDmgMult = abilityBase[abNum].dmgMult;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);

        print("I AM TAKING DOWN!");
    }

    private void StunningBlow_Phase2()
    {
        // This runs after the hit has resolved. defenders[0] is read without a count check, so at
        // least one defender must be present.
        executingAbilityOrSpell = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "StunningBlow");

        GameObject defender = combatCalculator.defenders[0];
        EntityStats stats = defender.GetComponent<EntityStats>();
        
        print("BEFORE ATTACHMENT");
        // Only a defender that was hit and still has hit points can be stunned.
        if (combatCalculator.didAnythingGetHit && stats.hitPoints > 0)
        {
            print("AFTER ATTACHMENT");
            // Because cannotBeStunned is tested first, an immune target gets no ability roll. A
            // failed roll on a stunnable target shows no popup; only immunity shows "Resisted".
            if (!stats.cannotBeStunned && leveler.AbilityCheck(combatCycler.currentEntity, stats.resistPhysical, "StunningBlow", combatCycler.currentEntityStats.toHit, 1, false))
            {
                // The stun modifier is just the clamped level, for example 3 at level 3.
                float deBuffMod = 1 * Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel);
                
                CalculateStatChanges((int)Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel), "Stunned", "debuff_stun", "stunned", defender, deBuffMod, 1, 10, 0, "debuff_effect_1-1", false, true);
            }
            else if (stats.cannotBeStunned)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", stats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            }
        }

        // MP is deducted whether or not the stun landed.
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "StunningBlow");

        StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, defender.transform.position, 0.45f), null, 0.35f, 0.575f));

        print("TAKING DONW!");
    }





    //CRUSHING BLOW
    private void CrushingBlow()
    {
        // This is like Stunning Blow's setup, but damage gets an extra +1 and a green range ring
        // at maxRange is drawn (alpha 38/255) instead of attack options.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //Show attack options.
        combatCycler.attackAbilityResponse = true;
        combatCycler.performAbCheckInCalc = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "CrushingBlow");

        addToHitMod += Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1f, abilityBase[abNum].cappedLevel);
        addDamageMod += 1 + DmgModCalc(abilityBase, abNum);

        combatCycler.attackAbility = true;

        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.maxRange, new Color(0f, 1f, 0f, 38 / 255f));

        print("I Am Crushing Blowing!");
    }

    private void CrushingBlow_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "CrushingBlow");

        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        // MP is deducted before the hit check, so a miss still costs MP.
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "CrushingBlow");

        print("BEFORE ATTACHMENT");
        if (combatCalculator.didAnythingGetHit && defenderStats.hitPoints > 0)
        {
            // The debuff is 25 + 3 * (level - 1), so level 1 gives 25 and level 5 gives 37.
            float deBuffMod = 25f + 3 * (Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel) - 1);

            // The modifier is passed as negative with bounds of -9999 and 9999. The returned
            // StatChange is kept so a second stat can be attached to the same debuff.
            StatChange summary = CalculateStatChanges((int)Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel), "CrushingBlow",
                "debuff_resist_physical", "modResistPhysical", combatCalculator.defenders[0],
                -deBuffMod, -9999f, 9999f, 0, "debuff_effect_1-1", false, true, true);
            // One application lowers both physical resistance and slashing resistance by the same
            // amount.
            summary.SB.modResistSlashing = -deBuffMod;
        }

        print("Crushing Blowed!");
    }




    //DISORIENTING STRIKE
    private void DisorientingStrike()
    {
        // This setup matches Crushing Blow's: a +1 damage bonus plus a range ring instead of
        // attack options.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        //Show attack options.
        combatCycler.attackAbilityResponse = true;
        combatCycler.performAbCheckInCalc = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "DisorientingStrike");

        addToHitMod += Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel);
        addDamageMod += 1 + DmgModCalc(abilityBase, abNum);

        combatCycler.attackAbility = true;

        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.maxRange, new Color(0f, 1f, 0f, 38 / 255f));

        print("I Am Disorienting Blowing!");
    }

    private void DisorientingStrike_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "DisorientingStrike");

        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "DisorientingStrike");

        print("BEFORE ATTACHMENT");
        if (combatCalculator.didAnythingGetHit && defenderStats.hitPoints > 0)
        {
            // It uses the same 25 + 3 * (level - 1) scaling as Crushing Blow.
            float deBuffMod = 25f + 3 * (Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel) - 1);

            // Reflex is reduced through CalculateStatChanges, and the returned summary also
            // carries an equal cut to piercing resistance.
            StatChange summary = CalculateStatChanges((int)Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel), "DisorientingStrike",
                "debuff_reflex", "modReflex", combatCalculator.defenders[0],
                -deBuffMod, -9999f, 9999f, 0, "debuff_effect_1-1", false, true, true);

            summary.SB.modResistPiercing = -deBuffMod;
        }

        print("Disorienting Blowed!");
    }














    //EBB!!!
    private void Ebb()
    {
        // A rooted entity cannot Ebb. The button and mods are reset and a "Rooted" popup shows
        // before returning.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        if(combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true, false, 0f, false, 0, true));
            return;
        }

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "Ebb");



        CombatController cc = combatCycler.currentEntityController;
        // The spiral count is 2 + floor((level - 1) * 3 / 12). Levels 1 to 4 give 2, level 5 gives
        // 3 and level 9 gives 4. The spiral is centered on the entity's grid pos.
        List<Vector2> listOfPoss = GF.GetSpiralNum(2 + Mathf.FloorToInt((Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel) - 1) * 3 / 12), cc.pos[0], cc.pos[1]);
        List<Vector2> clearLinePositions = new List<Vector2>();
        int holdingMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");
        RaycastHit2D hit = default(RaycastHit2D);

        // Entity buffers are active only during the obstruction pass and are disabled again before
        // the line-of-sight pass.
        EnableEntityBuffers();

        // The loop runs backward so RemoveAt does not skip the element that shifts into the
        // removed index.
        for (int i2 = listOfPoss.Count - 1; i2 > -1; i2--)
        {
            // A short ray along +z tests whether the tile point itself lies on an obstruction,
            // ceiling, gate, holding or TransparentFX collider.
            hit = Physics2D.Raycast(listOfPoss[i2], Vector3.forward, 5f, holdingMask);
            if (hit.collider != null)
            {
                listOfPoss.RemoveAt(i2);
            }
        }

        DisableAllEntityBuffers();

        //Delete all of these that have a collision.
        for (int i = listOfPoss.Count - 1; i > -1; i--)
        {
            // A tile is offered only if the straight line from the entity to it is clear on
            // blockMask. clearLinePositions ends up in the reverse order of listOfPoss.
            hit = Physics2D.Linecast(cc.transform.position, listOfPoss[i], blockMask);
            if (hit.collider == null)
            {
                clearLinePositions.Add(listOfPoss[i]);
            }
        }

        #region Shows Movement Options
        //Then add a references to the starting holder.
        GameObject higlightSphere = Resources.Load("Prefabs/Highlighters/path_highlighter") as GameObject;
        // Highlighters go under secondaryHighlighterHolder. Ebb_Phase3 later accepts only a click
        // that matches GetHighlightedPositions2.
        for (int i = 0; i < clearLinePositions.Count; i++)
        {
            GameObject newPathSphere = Instantiate(higlightSphere, clearLinePositions[i], Quaternion.identity);
            newPathSphere.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
        }
        #endregion

        EnableEntityBuffers();

            // These flags make the next click count as a tile choice instead of a target.
            combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        addToHitMod += Mathf.Clamp(abilityBase[abNum].skill_Lvl, 1, abilityBase[abNum].cappedLevel);

        print("PREPARING TO EBB!");

        combatCycler.abilityActionText = "Select a Location To Retreat To";
    }

    /// <summary>
    /// This reads the released click position and hands it to the coroutine, so the checks and
    /// waits that follow can span frames.
    /// </summary>
    private void Ebb_Phase2()
    {
        executingAbilityOrSpell = true;
        Vector3 mousePosXY = combatCycler.releasedPos;
        print("mousePosXYZ: " + mousePosXY.ToString());
        StartCoroutine(Ebb_Phase3(mousePosXY));
    }

    private IEnumerator Ebb_Phase3(Vector3 mousePosXY) {
        // The click is compared with z forced to -1. A non-highlighted tile ends the coroutine
        // with no cost, and activeAbilityName is set back to "Ebb".
        if (!GetHighlightedPositions2().Contains(new Vector3(mousePosXY.x, mousePosXY.y, -1)))
        {
            combatCycler.activeAbilityName = "Ebb";
            executingAbilityOrSpell = false;
            yield break;
        }

        // An occupied destination is rejected the same way.
        if (GetEntityAtLocation(mousePosXY) != null)
        {
            combatCycler.activeAbilityName = "Ebb";
            executingAbilityOrSpell = false;
            yield break;
        }

        // Ebb needs someone within 2 tiles. If defenders is empty after this search, the ability
        // is rejected like an invalid tile.
        GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 2, false, true, false, true, combatCycler.surroundingTiles);

        if (combatCalculator.defenders.Count == 0)
        {
            combatCycler.activeAbilityName = "Ebb";
            executingAbilityOrSpell = false;
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<GameObject> tempBlockers = new List<GameObject>();
        // A path blocker sits on the destination while the move runs and is destroyed about a
        // second later.
        GameObject higlightSphere3 = Instantiate(Resources.Load("Prefabs/Highlighters/path_blocker1") as GameObject, mousePosXY, Quaternion.identity);
        tempBlockers.Add(higlightSphere3);

        executingAbilityOrSpell = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilityBase, "Ebb");

        print("EBBING!");
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        // Unlike Slam, the skill check runs here whether or not anything was hit.
        combatCalculator.AttemptToHit(abilityBase[abNum], true, false, 0);
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Ebb", 0f, 1f, true);

        // The attack animation plays and holds for one second only when there is a defender.
        if (combatCalculator.defenders.Count > 0)
        {
            combatCycler.currentEntityController.InitiateAttackAnimation();
            yield return new WaitForSeconds(1);
            combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);
        }

        //Play a nice sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[2], 1f * Tracker.ST.settingsController.masterSoundVolume);

        // The jump to the chosen tile runs as its own coroutine. This coroutine keeps going and
        // does not wait for it to finish.
        StartCoroutine(Independant_Mover(combatCycler.currentEntity, "Ebb", 0, 2, doJump: true, initiateAttack: true, mousePosXY, false, null, false));



        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Ebb");




        yield return new WaitForSeconds(1);

        for (int i = tempBlockers.Count - 1; i > -1; i--)
        {
            Destroy(tempBlockers[i]);
        }

        yield return new WaitForSeconds(0.1f);

        // Ward interaction is checked only if currentEC is set, after the blockers are cleared and
        // a 0.1 second wait. Spell casting ends after that.
        if (combatCycler.currentEC)
        {
            combatCycler.CheckForWardInteraction(combatCycler.currentEC);
        }

        StartCoroutine(EndSpellCasting());
    }

    private void Knockback()
    {
        // Knockback's setup sets both attack flags and waitingForResponse, adds only a damage
        // bonus and then shows attack options.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.attackAbility = true;
        combatCycler.attackAbilityResponse = true;
        combatCycler.waitingForResponse = true;
        combatCycler.performAbCheckInCalc = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        addDamageMod += DmgModCalc(abilityBase, Parser.GetAbilityNum(abilityBase, "Knockback"));

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);

        print("PREPARING TO KNOCK BACK!");
    }

    private void Knockback_Phase2()
    {
        // Phase 3 starts only on a hit. The cancel button is hidden either way.
        combatCycler.waitingForResponse = false;

        if (combatCalculator.didAnythingGetHit)
        {
            executingAbilityOrSpell = true;
            StartCoroutine(Knockback_Phase3());
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
    }

    private IEnumerator Knockback_Phase3()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Knockback");

        GameObject target = combatCalculator.defenders[0];
        // Each axis is clamped to [-1, 1] and a fractional value is doubled. For a target at (5,5)
        // and an attacker at (3,4.5), the difference (2,0.5) becomes (1,1), and the destination
        // rounds to (6,6,-1). For -0.5 the C# remainder is -0.5, so it becomes -1.
        Vector3 knockDirection = target.transform.position - thisEntityStats.gameObject.transform.position;
        knockDirection.x = Mathf.Clamp(knockDirection.x, -1f, 1f);
        if((knockDirection.x % 1) != 0){ knockDirection.x *= 2; }

        knockDirection.y = Mathf.Clamp(knockDirection.y, -1f, 1f);
        if ((knockDirection.y % 1) != 0) { knockDirection.y *= 2; }
        Vector3 newPos = target.transform.position + knockDirection;
        newPos = new Vector3(Mathf.RoundToInt(newPos.x), Mathf.RoundToInt(newPos.y), -1);
        GameObject targetBuffer = target.GetComponent<EntityStats>().myBuffer;

        // All buffers are active during the path check except the target's own.
        EnableEntityBuffers();
            target.GetComponent<EntityStats>().myBuffer.SetActive(false);

        // A ranged weapon waits an extra 0.75 seconds before the push.
        if (combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged")
        {
            yield return new WaitForSeconds(0.75f);
        }

        RaycastHit2D newPosVerif = Physics2D.Linecast(target.transform.position, newPos, blockMask);
        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // The push happens only when the path is clear and the defender is neither rooted nor
        // knockback-resistant. Otherwise "Resisted" shows, or if the push was blocked or the
        // defender rooted, addDamageMod is multiplied by 1.5.
        if (newPosVerif.collider == null && !defenderStats.rooted && !defenderStats.resistKnockback)
        {
            yield return new WaitForSeconds(0.515f);



            // The logical grid position is updated before the slide, so it is already correct
            // while the animation plays.
            defenderStats.entityController.combatController.pos = newPos;

            float flySpeed = 6f;
            // A diagonal push starts at speed 8 instead of 6. It slows by 30 per second and is
            // clamped to [1, 10], so at 60 fps, 6 drops by 0.5 per frame and reaches the floor of
            // 1 in about 10 frames.
            if (Mathf.Abs(knockDirection.x) + Mathf.Abs(knockDirection.y) > 1) { flySpeed = 8; }
            while (target.transform.position != newPos)
            {
                // Each frame the buffer is pinned to the destination, so the tile stays claimed
                // while the target slides there.
                targetBuffer.transform.position = newPos;
                target.transform.position = Vector3.MoveTowards(target.transform.position, newPos, Time.deltaTime * flySpeed);
                flySpeed = Mathf.Clamp(flySpeed - 30 * Time.deltaTime, 1, 10);
                print(flySpeed);

                yield return null;
            }
        }
        else
        {
            if (defenderStats.resistKnockback)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            }
            else
            {
                addDamageMod *= 1.5f;
            }
        }

        // The buffer is returned to its parent's origin before all buffers are disabled, so it
        // lines up with the target again.
        targetBuffer.transform.localPosition = Vector3.zero;
        DisableAllEntityBuffers();

        print("Knock direction: " + knockDirection.ToString());

        print("KNOCKING BACK!");
        combatCycler.waitingForResponse = false;
    }















    //Battering
    private void Batter()
    {
        // Batter's setup marks an action in progress and shows attack options, without adding any
        // mods.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.actionInProgress = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);

        print("PREPARING TO Batter!");
    }

    private void Batter_Phase2()
    {
        // With exactly one defender, a true result from TestTargetValidity ends this phase before
        // anything executes. Otherwise Batter_Phase3 starts and the cancel button is hidden.
        if(combatCalculator.defenders.Count == 1 && TestTargetValidity("Batter"))
        {
            return;
        }
        executingAbilityOrSpell = true;
        StartCoroutine(Batter_Phase3());
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
    }

}
