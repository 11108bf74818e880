/*
 * Runs the targeting and resolution flow for a set of combat spells cast by the entity whose turn
 * it is in combatCycler. Most spells use a setup method that clears highlights, shows legal
 * targets and sets waitingForResponse. For enemy or hero-summoned casters, that setup then fires
 * SubForMouseButtonDown on combatCycler.currentTarget instead of waiting for a click. A Phase2
 * method then starts a Phase3 coroutine that checks the target, faces and animates the caster, and
 * fills combatCalculator.attackers with the caster alone. Phase3 then applies the spell through
 * AttemptMagic or AttachSpellEffectIE, charges MP and hands control to EndSpellCasting. State is
 * shared through combatCycler flags, the combatCalculator attacker and defender lists,
 * addDamageMod and executingAbilityOrSpell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;


public partial class CombatAbilities : MonoBehaviour
{
    #region SpellCasting

    #region Ignite

    /// <summary>
    /// Resolves Ignite once a defender is in combatCalculator.defenders. The spell's list index
    /// from Parser.GetSpellNum is reused to read and to flag the same SpellBase throughout.
    /// </summary>
    IEnumerator Ignite_Phase3() {
        print("Ignite Phase3");
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "Ignite");
        // A true result from TestTargetValidity takes the failure path. usedThisTurn is cleared so
        // the spell can be picked again, and automated casters restart their action choice through
        // RebootActions.
        if(TestTargetValidity("Ignite", false)) {
            print("failed test");
            executingAbilityOrSpell = false;
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            mySpells[abilityNum].usedThisTurn = false;
            yield break;
        }
        // Past the target check the cast is committed, so the cancel button is hidden before any
        // animation or cost.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        EntityStats defenderEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // A defender standing in water cannot be ignited unless it is flying. Only defenders[0] is
        // tested, so the first target decides for the whole cast.
        if(defenderEntityStats.entityController.inWater && !defenderEntityStats.isFlying) {
            print("in water");
            combatCycler.activeAbilityName = "Ignite";
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            // Automated casters record the target in failedTargets, bump attemptNum and rerun
            // AutoTurnPhase1 to choose again. The player's heroes instead keep waitingForResponse
            // true and activeAbilityName set to Ignite, so they can click another target.
            if(!combatCycler.heroesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
                combatCycler.waitingForResponse = false;
                combatCycler.activeAbilityName = "";
                combatCycler.attemptNum++;
                combatCycler.failedTargets.Add(combatCalculator.defenders[0]);
                combatCalculator.defenders.Clear();
                combatCycler.currentTarget = null;
                print("In Water!!");
                DisableOutliners(true);
                ResetButton(false);
                // The current action name is appended to actionList before the AI turn is
                // restarted.
                combatCycler.actionList.Add(combatCycler.currentActionName);
                combatCycler.AutoTurnPhase1();
                yield break;
            } else {
                combatCalculator.defenders.Clear();
                yield break;
            }
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // CheckFlip compares only the x positions of caster and first defender to face the target.
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        // The fire sound plays 0.3 s after the magic animation starts; the coroutine resumes
        // there.
        yield return new WaitForSeconds(0.3f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[2], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // The attacker list is reset to the caster alone so no earlier attacker carries into this
        // cast.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempSpell = new List<SpellBase>();
        tempSpell.Add(mySpells[abilityNum]);
        // Straight-line distance to the first defender, scaled by ten and rounded; 1.26 units
        // gives 13.
        int distanceFromTarget = Mathf.RoundToInt(Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position) * 10);

        // Each defender gets its own Fire effect coroutine, and leveler.AbilityCheck runs once per
        // defender, so two defenders mean two checks.
        for(int i = 0; i < combatCalculator.defenders.Count; i++) {
            StartCoroutine(AttachSpellEffectIE(tempSpell[0], combatCycler.currentEntityStats, combatCalculator.defenders[i], "Fire"));
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Ignite", 0, 1);
        }
        // The caster's MP cost is charged only after the effects are started, so the failure paths
        // above cost nothing.
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Ignite");
        print("I've been Ignited!");
        // EndSpellCasting gets true for enemy or hero-summoned casters and false for the player's
        // heroes, after the same 0.5 s delay.
        if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            StartCoroutine(EndSpellCasting(0.5f, true));
        } else {
            StartCoroutine(EndSpellCasting(0.5f, false));
        }

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        // usedThisTurn is set only on success; every early exit above leaves it false.
        mySpells[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        // 0.51 s lands just after the 0.5 s EndSpellCasting delay started above.
        StartCoroutine(ResetButtonOnDelay(0.51f));
    }
    #endregion

    #region ManaFire
    /// <summary>
    /// Prepares ManaFire: clears usedThisTurn, shows attack options and waits for a target.
    /// Automated casters need combatCycler.currentTarget already set, since it is dereferenced
    /// without a check.
    /// </summary>
    void ManaFire() {
        print("PREPARING TO ManaFire!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "ManaFire");
        mySpells[abilityNum].usedThisTurn = false;
        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            GameObject bestTarget = combatCycler.currentTarget;
            bestTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Deferred to a coroutine so Phase3 can wait on the animation.
    /// </summary>
    void ManaFire_Phase2() {
        StartCoroutine(ManaFire_Phase3());
    }

    /// <summary>
    /// Resolves ManaFire, following the Ignite sequence with a ManaFire effect, a 1.25 s end delay
    /// and true passed to EndSpellCasting for every caster.
    /// </summary>
    IEnumerator ManaFire_Phase3() {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "ManaFire");
        if(TestTargetValidity("ManaFire", false)) {
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            mySpells[abilityNum].usedThisTurn = false;
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        EntityStats defenderEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Unlike Ignite, a grounded target in water always takes the automated retry path: the
        // target goes to failedTargets and AutoTurnPhase1 picks again, whichever side the caster
        // is on.
        if(defenderEntityStats.entityController.inWater && !defenderEntityStats.isFlying) {
            combatCycler.attemptNum++;
            combatCycler.failedTargets.Add(combatCalculator.defenders[0]);
            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "ManaFire";
            combatCycler.attemptNum++;
            print("In Water!!");
            DisableOutliners(true);
            ResetButton(false);
            combatCycler.actionList.Add(combatCycler.currentActionName);
            combatCycler.AutoTurnPhase1();
            yield break;
        }
        // Clearing waitingForResponse and raising executingAbilityOrSpell marks the spell as in
        // progress, so no new target input is expected.
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        yield return new WaitForSeconds(0.3f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[2], 1 * Tracker.ST.settingsController.masterSoundVolume);

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempSpell = new List<SpellBase>();
        tempSpell.Add(mySpells[abilityNum]);
        int distanceFromTarget = Mathf.RoundToInt(Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position) * 10);

        for(int i = 0; i < combatCalculator.defenders.Count; i++) {
            // Each defender gets a ManaFire effect coroutine and its own AbilityCheck call.
            StartCoroutine(AttachSpellEffectIE(tempSpell[0], combatCycler.currentEntityStats, combatCalculator.defenders[i], "ManaFire"));
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "ManaFire", 0, 1);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "ManaFire");
        print("I've been ManaFired!");
        // The final argument is true whichever side cast the spell.
        StartCoroutine(EndSpellCasting(1.25f, true));

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        mySpells[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    #endregion

    #region Feedback
    /// <summary>
    /// Prepares Feedback. The spell's range goes into tempMinRange and tempMaxRange, and a green
    /// ring with alpha 38/255 (about 0.15) is drawn at maxRange + 0.89; a maxRange of 3 gives a
    /// 3.89 radius. The inner ring is hidden, and no automatic target click happens here.
    /// </summary>
    void Feedback() {
        print("PREPARING TO FEEDBACK!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "Feedback");
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);
        combatCycler.waitingForResponse = true;
        combatCycler.tempMinRange = mySpells[abilityNum].minRange;
        combatCycler.tempMaxRange = mySpells[abilityNum].maxRange;
        PlaceRangeRing(combatCycler.currentEntity.transform.position, mySpells[abilityNum].maxRange + 0.89f, new Color(0f / 255f, 255f / 255f, 0f / 255f, 38f / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deferred to a coroutine so Phase3 can wait on the animation.
    /// </summary>
    void Feedback_Phase2() {
        StartCoroutine(Feedback_Phase3());
    }

    /// <summary>
    /// Resolves Feedback, an MP drain whose size depends on the defender's total mana and the
    /// spell's level.
    /// </summary>
    IEnumerator Feedback_Phase3() {
        // On a failed target check only automated casters are rebooted. The player stays in
        // targeting because waitingForResponse is still true.
        if(TestTargetValidity("Feedback", false)) {
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            yield break;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "Feedback");
        // Reflection reads a float field named "mod" + the spell's magic type + "Magic" from the
        // caster, such as modFireMagic for a Fire type. A missing field makes GetField return null
        // and the read throw, and a non-float field fails the cast.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        yield return new WaitForSeconds(0.3f);

        // Feedback uses spellSounds[11], not the shared spell sound used by Ignite and ManaFire.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempSpell = new List<SpellBase>();
        tempSpell.Add(mySpells[abilityNum]);

        EntityStats defenderEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // The base drain is a quarter of the defender's total MP, rounded; 40 MP gives 10.
        int minMPDrain = Mathf.RoundToInt(defenderEntityStats.totalManaPoints / 4f);
        EntityStats originEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Each effective level above 1 adds magicMult. The level is skill_Lvl + bonusLevels kept
        // within 1..cappedLevel. With base 10, level 4 and magicMult 3, this gives 10 + 3 × 3 =
        // 19. It must be computed before magicMult is zeroed below.
        float maxMPDrain = minMPDrain + (Mathf.Clamp(mySpells[abilityNum].skill_Lvl + mySpells[abilityNum].bonusLevels, 1, mySpells[abilityNum].cappedLevel) - 1) * mySpells[abilityNum].magicMult;

        // With a 19 drain, a defender holding 40 total MP and a caster holding 15, the result is
        // 15.
        float mpDrainAmount = Mathf.Clamp(maxMPDrain, 0, originEntityStats.totalManaPoints);
        // The drain is capped by the defender's total mana, then by the caster's.
        mpDrainAmount = Mathf.Clamp(mpDrainAmount, 0, combatCycler.currentEntityStats.totalManaPoints);
        // magicMult is 0 for the whole AttemptMagic call and is written back as 3 afterwards, not
        // as the value it held before.
        mySpells[abilityNum].magicMult = 0;
        // The capped drain amount and the defender count are handed to AttemptMagic alongside the
        // one-spell list.
        combatCalculator.AttemptMagic(tempSpell, true, "", false, 1f, false, false, mpDrainAmount, combatCalculator.defenders.Count, true);
        mySpells[abilityNum].magicMult = 3;

        // The defender loses the rounded drain through GF.CalcualteMPLoss. The caster separately
        // pays the spell's own cost through CalculateMPLoss.
        GF.CalcualteMPLoss(defenderEntityStats, Mathf.RoundToInt(mpDrainAmount));
        
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Feedback");
        print("I've been Feedbacked!");

        // false is passed here whichever side cast the spell.
        StartCoroutine(EndSpellCasting(1.25f, false));
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }

    #endregion

    #region IceBlock
    /// <summary>
    /// Prepares IceBlock. selectTilePosition lets the player release on an empty tile as well as an
    /// entity, and the prompt text says so. Automated casters click their preset currentTarget.
    /// </summary>
    void IceBlock() {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "IceBlock");
        combatCycler.tempMinRange = mySpells[abilityNum].minRange;
        combatCycler.tempMaxRange = mySpells[abilityNum].maxRange;
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            GameObject bestTarget = combatCycler.currentTarget;
            bestTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
        print("PREPARING TO CREATE AN ICE BLOCK!");
        combatCycler.abilityActionText = "Select a Target or Location";
    }

    /// <summary>
    /// Player casts use the released mouse position, and automated casters use their target's
    /// position. The in-progress flags are set before Phase3 starts.
    /// </summary>
    void IceBlock_Phase2() {
        Vector3 releasePos = combatCycler.releasedPos;
        if(IsAutomated(combatCycler.currentEntityController))
            releasePos = combatCycler.currentTarget.transform.position;

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        StartCoroutine(IceBlock_Phase3(releasePos));
    }

    /// <summary>
    /// Resolves IceBlock at a world point: it damages or freezes any entity there, or leaves an ice
    /// block object.
    /// </summary>
    public IEnumerator IceBlock_Phase3(Vector3 mousePosXY) {
        // z is forced to -1 before the range and line checks.
        mousePosXY[2] = -1;
        // The range limit is combatCycler.maxRange plus the caster's modSpellRange. A point beyond
        // it returns to targeting, and automated casters are rebooted.
        if(Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY) > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange) {
            combatCalculator.defenders.Clear();
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            else
                combatCycler.activeAbilityName = "IceBlock";
            yield break;
        }

        // Anything on minorBlockMask between caster and point blocks the cast. The player's own
        // non-summoned heroes see the sight lines and an X where the line was stopped.
        RaycastHit2D hitSomething = Physics2D.Linecast(combatCycler.currentEntity.transform.position, mousePosXY, minorBlockMask);
        if(hitSomething.collider != null) {
            if(combatCycler.heroesList.Contains(combatCycler.currentEntity) && !combatCycler.currentEntityController.summoned) {
                GF.DrawAngleLines(combatCycler.currentEntity.transform.position, mousePosXY);
                GF.XMarkTarget(hitSomething.point);
            }
            combatCalculator.defenders.Clear();
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            else
                combatCycler.activeAbilityName = "IceBlock";
            // Attack options are redrawn so the player can pick a new point after the blocked
            // line.
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
            yield break;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.iceHitSound[3], 1f * Tracker.ST.settingsController.masterSoundVolume);
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "IceBlock");
        // Ice damage gets the caster's magic-type modifier, plus a flat 15 when it is raining and
        // not underground.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        if(Tracker.ST.dayNightController.isRaining && !Tracker.ST.dayNightController.underGround)
            addDamageMod += 15;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();
        // A 0.5 s pause after the animation starts, before damage is applied.
        yield return new WaitForSeconds(0.5f);

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempSpell = new List<SpellBase>();
        tempSpell.Add(mySpells[abilityNum]);
        // Only an entity found exactly at the chosen point becomes a defender. An empty tile
        // leaves the list as it was and passes its count to AttemptMagic.
        CombatController victim = GetEntityAtLocation(mousePosXY);
        if(victim != null) {
            combatCalculator.defenders.Add(victim.gameObject);
        }

        // MP is charged before AttemptMagic, so it is paid even if the victim survives.
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "IceBlock");
        combatCalculator.AttemptMagic(tempSpell, true, "Ice", true, 1f, false, false, 0f, combatCalculator.defenders.Count);

        // A victim that survives the hit ends the coroutine here, and no block is spawned.
        if(victim != null && victim.entityStats.totalHitPoints > 0)
            yield break;

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.iceHitSound[1], 2 * Tracker.ST.settingsController.masterSoundVolume);
        // The block prefab is loaded from Resources and spawned at the origin. Start and
        // destination are then set to the same point, on the victim if there is one, otherwise on
        // the chosen point.
        prefab = Resources.Load("Prefabs/Spells/ice_block_1-1") as GameObject;
        GameObject spell = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        ProjectileController info = spell.GetComponent<ProjectileController>();
        if(victim != null) {
            info.startPosition = victim.transform.position;
            info.destination = victim.transform.position;
        } else {
            info.startPosition = mousePosXY;
            info.destination = mousePosXY;
        }

        info.combatAbilities = this;
        info.thisSpell = mySpells[abilityNum];
        // Lower y sorts in front: y = 1.2 gives round((−1.2 + 5) × 100) + 99 = 479.
        info.myRenderer.sortingOrder = Mathf.RoundToInt((-info.startPosition[1] + 5) * 100) + 99;
        // The block's lifetime grows with the clamped spell level through GF.GetLevelingCurve.
        info.objectTimer.objectTimer = GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(mySpells[abilityNum].skill_Lvl + mySpells[abilityNum].bonusLevels, 1, mySpells[abilityNum].cappedLevel), 2, 9999);
        // Renaming drops the "(Clone)" suffix Unity adds to instantiated objects.
        spell.name = prefab.gameObject.name;

        // A victim reaching this line has HP at or below zero. Unless it cannot be frozen, the
        // spawned block is removed and the victim is marked frozen instead.
        if(victim != null && victim.entityStats.totalHitPoints <= 0 && !victim.entityStats.cannotBeFrozen) {
            Destroy(spell);
            victim.entityStats.frozen = true;
        }
        print("CREATING ICE BLOCK!");
    }
    #endregion

    #region IcyGrip
    /// <summary>
    /// Prepares IcyGrip. Unlike the other setups shown, tempMaxRange here already includes
    /// modSpellRange. An automated caster clicks its target only when IsMyTargetInRange passes,
    /// otherwise it stays waiting.
    /// </summary>
    void IcyGrip() {
        print("PREPARING TO ICY GRIP!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "IcyGrip");
        combatCycler.tempMinRange = mySpells[abilityNum].minRange;
        combatCycler.tempMaxRange = mySpells[abilityNum].maxRange + combatCycler.currentEntityStats.modSpellRange;
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);
        combatCycler.waitingForResponse = true;
        if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            GameObject bestTarget = combatCycler.currentTarget;
            if(combatCycler.IsMyTargetInRange(combatCycler.currentEntity.transform.position, bestTarget))
                bestTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Deferred to a coroutine so Phase3 can wait on the animation.
    /// </summary>
    void IcyGrip_Phase2() {
        StartCoroutine(IcyGrip_Phase3());
    }

    /// <summary>
    /// Resolves IcyGrip. It passes true as TestTargetValidity's second argument, where Ignite,
    /// ManaFire and Feedback pass false.
    /// </summary>
    IEnumerator IcyGrip_Phase3() {
        if(TestTargetValidity("IcyGrip", true)) {
            if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            yield break;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "IcyGrip");
        // Same magic-type modifier and rain bonus as IceBlock.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        if(Tracker.ST.dayNightController.isRaining && !Tracker.ST.dayNightController.underGround)
            addDamageMod += 15;
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        yield return new WaitForSeconds(0.3f);

        // MP is charged before the sound and damage, right after the 0.3 s animation wait.
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "IcyGrip");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.iceHitSound[0], 1 * Tracker.ST.settingsController.masterSoundVolume);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> tempSpell = new List<SpellBase>();
        tempSpell.Add(mySpells[abilityNum]);
        int distanceFromTarget = Mathf.RoundToInt(Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position) * 10);

        // Ice damage is applied to all current defenders through AttemptMagic.
        combatCalculator.AttemptMagic(tempSpell, true, "Ice", false, 1f, false, false, 0f, combatCalculator.defenders.Count);

        // AbilityCheck runs only when the defender list is empty at this point.
        if(combatCalculator.defenders.Count == 0)
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "IcyGrip", 0, 1);

        // Each remaining defender gets an Ice effect coroutine.
        for(int i = 0; i < combatCalculator.defenders.Count; i++) {
            StartCoroutine(AttachSpellEffectIE(tempSpell[0], combatCycler.currentEntityStats, combatCalculator.defenders[i], "Ice"));
        }
        print("I've been Icy Gripped!");

        StartCoroutine(EndSpellCasting(1.25f, false));
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    #endregion

    #region Exorcise
    /// <summary>
    /// Prepares Exorcise. Both range rings are hidden, and only targets passing the Undead filter
    /// are highlighted. There is no automatic click for AI casters here.
    /// </summary>
    void Exorcise() {
        print("PREPARING TO EXORCISE!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true, "Undead");
        combatCycler.waitingForResponse = true;
    }

    /// <summary>
    /// StartCoroutine runs Phase3 up to its first yield before the cancel button is hidden on the
    /// next line.
    /// </summary>
    public void Exorcise_Phase2() {
        StartCoroutine(Exorcise_Phase3());
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resolves Exorcise. The first defender must be one of the highlighted opponents, otherwise
    /// the selection is dropped and Exorcise stays active for another pick.
    /// </summary>
    public IEnumerator Exorcise_Phase3() {
        if(combatCalculator.defenders.Count > 0 && combatCycler.highlightedOpponents.Contains(combatCalculator.defenders[0])) {
            DisableOutliners(true);
            executingAbilityOrSpell = true;
            combatCycler.waitingForResponse = false;
            EntityStats defenderEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

            List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int abilityNum = Parser.GetSpellNum(mySpells, "Exorcise");
            addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[7], 1f * Tracker.ST.settingsController.masterSoundVolume);
            combatCycler.currentEntityController.InitiateMagicAnimation();
            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpells, "Exorcise");
            // Combat and daily use counters are raised here, before the resist check, so a
            // resisted cast still counts.
            mySpells[abilityNum].usedThisCombat++;
            mySpells[abilityNum].usedThisDay++;
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            CombatController defenderCC = combatCalculator.defenders[0].GetComponent<CombatController>();
            // The defender shows its pain animation from here until the projected sprites are
            // removed at the end.
            defenderCC.anim.SetBool("InPain", true);
            yield return new WaitForEndOfFrame();
            // ProjectSprite returns the objects it creates, and they are destroyed after the final
            // delay.
            List<GameObject> itemsToDestroy = ProjectSprite(combatCalculator.defenders[0], 1.5f, GF.GetDirectionBetweenPoints(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position));
            // Holy damage equals the defender's maximum HP, so a failed resist destroys it
            // outright. The spell's own value is put back after the blow.
            float holyDmg = mySpells[abilityNum].holyDmg;
            mySpells[abilityNum].holyDmg = defenderCC.entityStats.maxHP;
            List<SpellBase> spellList = new List<SpellBase>();
            spellList.Add(mySpells[abilityNum]);
            yield return new WaitForSeconds(0.65f);

            // The level gap penalty is defender LVL − caster LVL + 3, never below 0; 7 vs 5 gives
            // 5, and 1 vs 5 gives 0.
            var defensePenalty = Mathf.Clamp(defenderEntityStats.LVL - combatCycler.currentEntityStats.LVL + 3, 0, 9999);

            // The caster's magic-type modifier is negated so it lowers the check value instead of
            // raising it.
            float originWPS = -(float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
            // The check value is −modifier + willpower + penalty × 10; a modifier of 20, willpower
            // of 30 and penalty of 5 gives 60. On success AttemptMagic deals the max-HP holy
            // damage, but a boss always takes the Resisted branch.
            if(leveler.AbilityCheck(combatCycler.currentEntity, originWPS + defenderEntityStats.willpower + (defensePenalty * 10), "Exorcise", 0, 1, false) && !defenderEntityStats.isBoss) {
                combatCalculator.AttemptMagic(spellList, true, "", false, 1f, false, true, 0f, combatCalculator.defenders.Count);
                StartCoroutine(EndSpellCasting(0.6f, false));
            } else {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderEntityStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f));
                StartCoroutine(EndSpellCasting(0.6f, true));
            }
            // Put back on both branches, so the spell's stored holy damage is unchanged after the
            // cast.
            mySpells[abilityNum].holyDmg = holyDmg;


            // A defender that survives gets the fear debuff. Its strength is round(level ×
            // (totalSPI / 10) / 2), and its first argument is level ÷ 3 in integer division, kept
            // within 1..6. Level 8 gives 2, and level 2 gives 0, raised to 1.
            if(defenderCC.entityStats.hitPoints > 0) {
                int mod = Mathf.RoundToInt(Mathf.Clamp(mySpells[abilityNum].skill_Lvl + mySpells[abilityNum].bonusLevels, 1, mySpells[abilityNum].cappedLevel) * (combatCycler.currentEntityStats.totalSPI / 10) / 2);
                CalculateStatChanges(Mathf.Clamp((int)Mathf.Clamp(mySpells[abilityNum].skill_Lvl + mySpells[abilityNum].bonusLevels, 1, mySpells[abilityNum].cappedLevel) / 3, 1, 6), "Shriek", "debuff_fear", "afraid", combatCalculator.defenders[0], mod, 1, 6, 0, "debuff_effect_1-1", true, true);
            }

            yield return new WaitForSeconds(0.25f);

            // Projected sprites are destroyed 0.25 s after the debuff step.
            foreach(GameObject item in itemsToDestroy) {
                Destroy(item);
            }
            defenderCC.anim.SetBool("InPain", false);
            yield return new WaitForEndOfFrame();

        } else {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Exorcise";
            yield break;
        }

        // Yields one last frame before the coroutine ends.
        yield return null;
    }
    #endregion

    #region MagicMissile
    /// <summary>
    /// Prepares MagicMissile, with the spell's own min and max range in tempMinRange and
    /// tempMaxRange. An enemy or hero-summoned caster clicks its preset currentTarget straight away
    /// with no range check.
    /// </summary>
    void MagicMissile() {
        print("PREPARING TO MISSILE!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(mySpells, "MagicMissile");
        combatCycler.tempMinRange = mySpells[abilityNum].minRange;
        combatCycler.tempMaxRange = mySpells[abilityNum].maxRange;
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);
        combatCycler.waitingForResponse = true;
        if(combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            GameObject bestTarget = combatCycler.currentTarget;
            bestTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    #endregion



    #endregion


}
