/*
 * Runs a set of combat abilities for whichever entity `combatCycler` marks as current: Growl,
 * Protect, Courage, Cleanse, Belch, Melt, Croak and two tile-targeting setups. Most abilities find
 * their `AbilityBase` entry by name in the caster's skills list, charge MP through
 * `CalculateMPLoss` and roll `leveler.AbilityCheck` for each target. They then apply effects
 * either by adding a `StatChange` component or through `CalculateStatChanges`. Targets travel
 * through the shared `combatCalculator.attackers` and `defenders` lists, and several abilities end
 * by clearing `combatCycler` turn flags, marking the ability `usedThisTurn` and restoring the turn
 * buttons. Melt runs in three steps: `Melt` opens targeting, `Melt_Phase2` reads the released
 * position, and `Melt_Phase3` validates the target and applies the effect. Belch and Melt each
 * mark the other as used, so casting one spends both for the turn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Plays the taunt animation, then pushes each enemy that fails to resist fear onto the free
    /// tile furthest from the caster. Tiles already handed out this cast are excluded, so two
    /// targets never get the same tile. It then runs `AttemptAbility` on the affected defenders,
    /// waits until no combat controller is moving, resolves deaths and sliders, and restores the
    /// turn state.
    /// </summary>
    IEnumerator Growl_Phase2()
    {
        // `Parser.GetAbilityNum` turns the ability name into an index into this list, and that
        // index is reused below for level, cap and `usedThisTurn`.
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Growl");
        EnableEntityBuffers(true, true, false);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Growl");

        combatCycler.currentEntityController.attackPosition = new Vector3(1000, 1000, -1);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[5], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));

        yield return new WaitForSeconds(1f);

        combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);

        // A separate list is filled from `enemiesList`, so later changes to `enemiesList` (for
        // example from deaths) do not change which entities this loop and the death check below
        // visit.
        List<GameObject> myTargets = new List<GameObject>();
        myTargets.AddRange(combatCycler.enemiesList);

        // Attackers is reset to just the caster. Defenders gains only the targets that pass the
        // check and is cleared once `AttemptAbility` has run.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        // Collects every tile chosen so far in this cast; those tiles are removed from each later
        // target's candidates.
        List<Vector3> movedToTiles = new List<Vector3>();

        combatCycler.performAbCheckInCalc = true;

        for (int i = 0; i < myTargets.Count; i++)
        {
            EntityStats entityStats = myTargets[i].GetComponent<EntityStats>();
            CombatController combatController = myTargets[i].GetComponent<CombatController>();
            // The target's fear resistance is the value the check is rolled against. Anything
            // above 100 is replaced by 25, so resistFear 150 becomes 25, while 80 stays 80.
            var ranNum = entityStats.resistFear;

            if (ranNum > 100)
            {
                ranNum = 25;
            }

            // Only targets for which this check returns true are added to defenders and possibly
            // moved. The caster's willpower is passed alongside the resistance value.
            if (leveler.AbilityCheck(combatCycler.currentEntity, ranNum, "Growl", combatCycler.currentEntityStats.willpower, 1, false))
            {
                combatCalculator.defenders.Add(myTargets[i]);

                //Make Combat Controller Active In Case its Inactive
                combatController.enabled = true;
                combatController.moveLimit = 1;

                //Don't drag enemies with Stunned, Rooted or Frozen 
                bool cannotMove = false;
                // Any status effect whose name contains "stunned", "rooted" or "constricted", or
                // whose `frozen` is above zero, keeps the target in place. `Contains` also matches
                // longer names that include these words.
                for (int j = 0; j < entityStats.statChange.Count; j++)
                {
                    if (entityStats.statChange[j].SB.effectName.Contains("stunned") || entityStats.statChange[j].SB.effectName.Contains("rooted") || entityStats.statChange[j].SB.effectName.Contains("constricted") || entityStats.statChange[j].SB.frozen > 0) { cannotMove = true; }
                }

                if (!cannotMove)
                {
                    //Create new list of potential tiles
                    combatCycler.potentialTiles.Clear();
                    // Candidate tiles are recomputed around this target's own position with its
                    // move mask. The `Clear` above empties the previous list before the field is
                    // reassigned.
                    combatCycler.potentialTiles = combatCalculator.GetFreeTiles(myTargets[i].transform.position, combatController.entityController, combatController.entityController.moveMask, true);

                    //Remove Occupied Tiles
                    for (int j = 0; j < movedToTiles.Count; j++)
                    {
                        print("Removing: " + movedToTiles[j].ToString());
                        combatCycler.potentialTiles.Remove(movedToTiles[j]);
                    }

                    for (int j = 0; j < combatCycler.potentialTiles.Count; j++)
                    {
                        print("Remaining: " + combatCycler.potentialTiles[j].ToString());
                    }

                    // Picks, from the remaining candidates, the tile furthest in relation to the
                    // caster's and the target's positions. That tile becomes the destination for
                    // `EnterField`.
                    combatCycler.chosenTile = combatCalculator.GetFurthestTile(combatCycler.currentEntity.transform.position, myTargets[i].transform.position, combatCycler.potentialTiles, combatController.entityController.moveMask);

                    //Move Entity                    
                    EnableEntityBuffers(false, true, false);
                    // The target's own buffer is hidden before it is moved onto the chosen tile.
                    entityStats.myBuffer.SetActive(false);

                    combatController.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);

                    // Recorded here so the next target's candidate list drops this tile.
                    movedToTiles.Add(combatCycler.chosenTile);

                    // Turn flags and buttons are reset after each pushed target and again at the
                    // end of the coroutine.
                    combatCycler.waitingForResponse = false;
                    combatCycler.actionInProgress = false;
                    DisableAllEntityBuffers(false);
                    quickSlotButton.buttonIsPressed = false;
                    combatCycler.CheckButtonAvailability();

                    combatCycler.currentEntityController.positionIteration = 0;
                    combatCycler.abilityInProgress = false;

                    // Started once per moved target with that target's controller, after its
                    // `enabled` was set to true above.
                    StartCoroutine(DisableAfterMove(combatController));
                }

            }
        }

        // `AttemptAbility` takes a list, so the single Growl entry is wrapped. Its level is
        // clamped to 1..cappedLevel; for example, skill_Lvl 0 becomes 1, and 12 with a cap of 10
        // becomes 10.
        List<AbilityBase> currentAb = new List<AbilityBase>();
        currentAb.Add(abilityBase[abilityNum]);

        combatCalculator.AttemptAbility(currentAb, false, false, Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel));

        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        combatCalculator.defenders.Clear();

        // Three end-of-frame yields pass before the `isMoving` flags start being polled.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        bool stillMoving = true;

        // Re-scans every combat controller each 0.01s and exits only on a pass where none reports
        // `isMoving`. A controller that never clears the flag keeps this loop running.
        while (stillMoving)//Wait for all entities to stop moving first!
        {
            stillMoving = false;

            for (int i = 0; i < combatCycler.allCombatController.Count; i++)
            {
                if (combatCycler.allCombatController[i].isMoving)
                {
                    print(combatCycler.allCombatController[i].name + "is still moving Growl");
                    stillMoving = true;
                }
            }

            yield return new WaitForSeconds(.01f);
        }

        // Covers every enemy in the snapshot, including those that resisted. Entities at 0 hit
        // points or below start the death coroutine; the rest only get their slider refreshed.
        for (int i = 0; i < myTargets.Count; i++)
        {
            var es = myTargets[i].GetComponent<EntityStats>();

            if (es.hitPoints <= 0)
            {
                StartCoroutine(combatCalculator.InitiateDeath(es.gameObject));
            }
            else
            {
                combatCycler.UpdateMonsterSlider(es);
            }
        }

        yield return new WaitForSeconds(.1f);
        Tracker.ST.uiController.UpdateStatSlider();

        ResetButton(true);

        StartCoroutine(EndSpellCasting(.25f, false));
        executingAbilityOrSpell = false;
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;

        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;

        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        // `moved` and `usedThisTurn` are set before `CheckButtonAvailability`, so the button state
        // reflects the spent action.
        combatCycler.moved = true;
        abilityBase[abilityNum].usedThisTurn = true;
        combatCycler.CheckButtonAvailability();
        SceneController.sceneController.disableAllClicking = false;
        // Quick slots come back only for entities that were not summoned.
        if (!combatCycler.currentEntityController.summoned) { combatCycler.quickSlots.SetActive(true); }

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
    }

    /// <summary>
    /// `StartCoroutine` runs `Protect_Phase2` up to its first yield right away. Its MP charge and
    /// caster flash therefore happen before `executingAbilityOrSpell` is set on the next line.
    /// </summary>
    public void Protect()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        StartCoroutine(Protect_Phase2());
        executingAbilityOrSpell = true;
    }

    /// <summary>
    /// Flashes the caster, gathers the entities within 8 of the caster via `GetNearbyEntities`, and
    /// gives each one that passes a check against its own defense a two-step defense buff scaled
    /// from the caster's defense.
    /// </summary>
    IEnumerator Protect_Phase2()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Protect");

        CombatController cC = combatCycler.currentEntityController;

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Protect");

        StartCoroutine(ActivateOutlineFlash(0f, cC, cC.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, .5f, true, true, 1, 1, 0f));

        yield return new WaitForSeconds(.1f);

        //Get all Nearby Entities
        var myTargets = GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 8, true, false, true, true, combatCycler.surroundingTiles);

        yield return new WaitForSeconds(1);

        // The base is 25% of the caster's defense, at least 1; the bonus is 1% per clamped level.
        // For example, defense 40 at level 3 gives 10 + round(1.2) = 11. Defense 2 rounds 0.5 down
        // to 0, which the clamp lifts to 1.
        int baseDefenseIncrease = Mathf.Clamp(Mathf.RoundToInt(cC.entityStats.defense * 0.25f), 1, 9999);
        int bonusDefenseIncrease = Mathf.Clamp(Mathf.RoundToInt(cC.entityStats.defense * (0.01f * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel))), 0, 9999);

        for (int j = 0; j < myTargets.Count; j++)
        {
            EntityStats es = myTargets[j].GetComponent<EntityStats>();


            if (leveler.AbilityCheck(combatCycler.currentEntity, es.defense, "Protect", 0, 1, true))
            {
                StartCoroutine(ActivateOutlineFlash(0f, es.entityController.combatController, es.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, .5f, true, true, 1, 1, 0f));
                SpriteRenderer newIcon = GF.GenerateBuffDebuff("buff_defense", myTargets[j].GetComponent<CombatController>());

                // The new component is read back as the last entry of `es.statChange`, so this
                // relies on an added `StatChange` being appended to that list as soon as it is
                // added.
                myTargets[j].AddComponent<StatChange>();
                var NC = es.statChange[es.statChange.Count - 1];
                NC.attachedTo = myTargets[j];
                NC.caster = combatCycler.currentEntity;
                NC.cycleOnCaster = true;
                NC.SB.modDefense = baseDefenseIncrease + bonusDefenseIncrease;
                NC.SB.statTimer = 2;
                NC.buffController = combatCycler.buffController;
                NC.icons.Add(newIcon);


                NC.SB.statChangeTitle = "Protect";
                // `Initiate` is called only after every field above is set, including the title
                // and icon.
                NC.Initiate();
            }
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));

        StartCoroutine(EndSpellCasting(.25f, true));
    }

    public void Courage()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        StartCoroutine(Courage_Phase2());
        executingAbilityOrSpell = true;
    }

    /// <summary>
    /// Clears fear from every living hero and then grants a defense and fear-resistance buff to
    /// each one that passes its check. The heroes are taken from a copy of `heroesList`.
    /// </summary>
    IEnumerator Courage_Phase2()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Courage");

        CombatController cC = combatCycler.currentEntityController;

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Courage");

        StartCoroutine(ActivateOutlineFlash(0f, cC, cC.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, .5f, true, true, 1, 1, 0f));

        yield return new WaitForSeconds(.1f);

        List<GameObject> myTargets = new List<GameObject>();

        myTargets.AddRange(combatCycler.heroesList);

        yield return new WaitForSeconds(1);

        // `1 + clamp(round((lvl-1)*0.5), 1, 9999)` is never below 2. Level 1 gives 2, level 4
        // gives round(1.5) = 2 and so 3, and level 5 gives 3.
        int baseDefenseIncrease = 1 + Mathf.Clamp(Mathf.RoundToInt(((Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel)) - 1) * 0.5f), 1, 9999);
        // 20 plus three per level above 1, with the added part clamped to at least 1. Level 1
        // therefore gives 21 rather than 20, and level 5 gives 32.
        int bonusFearResist = 20 + Mathf.Clamp(Mathf.RoundToInt(((Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel)) - 1) * 3), 1, 9999);

        for (int j = 0; j < myTargets.Count; j++)
        {
            EntityStats es = myTargets[j].GetComponent<EntityStats>();


            if (!es.entityController.combatController.isDead)
            {
                //Remove StatChange -- FEAR
                print("Removing fear effects for: " + es.name);
                // Null entries and entries with an empty effect name are skipped. Every entry with
                // `afraid` above zero is reverted, whether or not the buff check below succeeds.
                for (int k = 0; k < es.statChange.Count; k++)
                {
                    if (es.statChange[k] && es.statChange[k].SB.effectName != "" && es.statChange[k].SB.afraid > 0)
                    {
                        es.statChange[k].ReturnStatsToNormal();
                    }
                }


                if (leveler.AbilityCheck(combatCycler.currentEntity, es.defense, "Courage", 0, 1, true))
                {
                    StartCoroutine(ActivateOutlineFlash(0f, es.entityController.combatController, es.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, .5f, true, true, 1, 1, 0f));
                    SpriteRenderer newIcon = GF.GenerateBuffDebuff("buff_defense", myTargets[j].GetComponent<CombatController>());

                    myTargets[j].AddComponent<StatChange>();
                    var NC = es.statChange[es.statChange.Count - 1];
                    NC.attachedTo = myTargets[j];
                    NC.caster = combatCycler.currentEntity;
                    NC.cycleOnCaster = true;
                    NC.SB.modDefense = baseDefenseIncrease;
                    NC.SB.modResistFear = bonusFearResist;
                    // The duration is 1 plus `GF.GetLevelingCurve` over the clamped level with a
                    // rate of 1.25 and bounds 1..9999.
                    NC.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel), 1, 9999);
                    NC.buffController = combatCycler.buffController;
                    NC.icons.Add(newIcon);


                    NC.SB.statChangeTitle = "Courage";
                    NC.Initiate();
                }
            }
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));

        StartCoroutine(EndSpellCasting(.25f, false));

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        abilityBase[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        // The button reset waits 0.26s, just past the 0.25s given to `EndSpellCasting` above.
        StartCoroutine(ResetButtonOnDelay(.26f));
    }

    public void Cleanse()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        StartCoroutine(Cleanse_Phase2());
        executingAbilityOrSpell = true;
    }

    /// <summary>
    /// Removes fire, stun, silence, root, constriction, chill and freeze effects from the entities
    /// within 8 of the caster. Each removed effect heals its bearer by the clamped ability level.
    /// </summary>
    IEnumerator Cleanse_Phase2()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Cleanse");

        CombatController cC = combatCycler.currentEntityController;

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Cleanse");

        StartCoroutine(ActivateOutlineFlash(0f, cC, cC.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 16, 1, .5f, true, true, 1, 1, 0f));

        yield return new WaitForSeconds(.1f);

        var myTargets = GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 8, true, false, true, true, combatCycler.surroundingTiles);

        yield return new WaitForSeconds(1);

        // The heal equals the clamped skill level and is applied once per removed effect. At level
        // 3, a target losing two effects gains 6 life, and two popups of 3 appear.
        int healAmount = (int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
        bool playSFX = false;

        for (int j = 0; j < myTargets.Count; j++)
        {
            EntityStats es = myTargets[j].GetComponent<EntityStats>();

            // Walks from the last entry to the first. If reverting an entry removes it from the
            // list, the indices not yet visited are unaffected.
            for (int k = es.statChange.Count - 1; k > -1; k--)
            {
                if (es.statChange[k].SB.effectName != "")
                {
                    if (es.statChange[k].SB.effectName.Contains("mana_fire") || es.statChange[k].SB.effectName.Contains("on_fire") || es.statChange[k].SB.effectName.Contains("stunned") || es.statChange[k].SB.effectName.Contains("silenced") || es.statChange[k].SB.effectName.Contains("rooted") || es.statChange[k].SB.effectName.Contains("constricted") || es.statChange[k].SB.effectName.Contains("chilled") || es.statChange[k].SB.frozen > 0)
                    {
                        print(es.statChange[k].SB.effectName + " is being returned to normal");
                        es.statChange[k].ReturnStatsToNormal();
                        GF.GainLifeAndMana(es, healAmount, 0f, true, true);
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(healAmount.ToString(), es.transform, Vector3.zero, 1, 1f, new Color(0f, 1f, .75f), Color.black, true, false, 0, true, 1, true));

                        playSFX = true;
                    }
                }
            }
        }
        // The sound plays only if at least one effect was removed.
        if (playSFX)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[10], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));
        }

        // Runs one ability check with a value of 0 and ignores its result; it is not tied to any
        // target.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Cleanse", 0, 1, true);

        StartCoroutine(EndSpellCasting(.25f, false));

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        abilityBase[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        StartCoroutine(ResetButtonOnDelay(.26f));
    }

    /// <summary>
    /// Runs synchronously, with no yields. It lowers the defense of each defender that fails to
    /// resist physically, with strength and duration scaled by level, then ends the turn and marks
    /// both Belch and Melt as used.
    /// </summary>
    void Belch()
    {
        print("Preparing to Belch!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;

        combatCycler.performAbCheckInCalc = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.skillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Belch");
        AbilityBase currentAb = abilityBase[Parser.GetAbilityNum(abilityBase, "Belch")];

        if (combatCycler.currentEntityController.specialSound.Count > 0)
        {
            combatCycler.currentEC.audioClip = combatCycler.currentEntityController.specialSound[0];
        }

        // The returned list is discarded. The loop below reads `combatCalculator.defenders` as it
        // stands after this call.
        GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 8, false, true, true, true, combatCycler.surroundingTiles);

        combatCycler.currentEntityController.ToggleStanceOff();
        combatCycler.currentEntityController.anim.SetBool("Taunt", true);

        combatCalculator.attackers.Clear();

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[7], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Belch");

        // The strength is 2 plus one per level above 1, so level 1 gives 2 and level 5 gives 6. It
        // is passed negated to `modDefense`, bounded to -100..100.
        float belchDebuffStrength = 2 + (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1) * 1;

        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        {
            EntityStats entityStats = combatCalculator.defenders[i].GetComponent<EntityStats>();

            if (leveler.AbilityCheck(combatCycler.currentEntity, entityStats.resistPhysical, "Belch", 0, 1, true))
            {
                // Duration is 1 plus the leveling curve of the clamped level at a rate of 1.25.
                CalculateStatChanges(1 + GF.GetLevelingCurve(1.25f, (int)((1) * Mathf.Clamp(currentAb.skill_Lvl, 1, currentAb.cappedLevel)), 1, 9999), "Belch", "debuff_defense", "modDefense", combatCalculator.defenders[i], -belchDebuffStrength, -100, 100, 0f, "debuff_effect_1-1", false, true, false);
            }
            else if (entityStats.cannotBeStunned) //target is effectively resistant to stuns
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", entityStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, .375f, false, 0, true));
            }
        }

        StartCoroutine(EndSpellCasting(.5f, false));

        executingAbilityOrSpell = false;
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;

        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        combatCycler.moved = true;
        abilityBase[abilityNum].usedThisTurn = true;
        // Belch and Melt share one use per turn: casting either marks both as used.
        abilityBase[Parser.GetAbilityNum(abilityBase, "Melt")].usedThisTurn = true;
        combatCycler.CheckButtonAvailability();
        if (!combatCycler.currentEntityController.summoned) { combatCycler.quickSlots.SetActive(true); }

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);

        print("Belched");
    }

    /// <summary>
    /// Starts Melt targeting with the attack range raised by 1 and attack options shown. For enemy
    /// or hero-summoned casters it adds the current target to defenders and continues at once;
    /// otherwise it only sets up targeting.
    /// </summary>
    void Melt()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Melt");

        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;

        combatCycler.attackAbility = true;//True for both Abilites and Attacks (Not spells.)
        combatCycler.tempMaxRange += 1;

        ShowAttackOptions((Vector2)combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);

        //AUTO TARGET IF ONE IS AVAILABLE
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            CombatController cC = combatCycler.currentTarget.GetComponent<CombatController>();

            combatCalculator.defenders.Add(combatCycler.currentTarget);

            Melt_Phase2();
        }

        print("I AM Melting!");
    }

    public void Melt_Phase2()
    {
        executingAbilityOrSpell = true;
        // The target is the position stored in `combatCycler.releasedPos`.
        Vector3 mousePosXY = combatCycler.releasedPos;

        StartCoroutine(Melt_Phase3(mousePosXY));
    }

    /// <summary>
    /// Validates the target at the given position. On success it charges MP and deals acid damage
    /// to that target and to every entity on the tiles around it. It then spawns the poison ward
    /// visual and ends the turn, marking Belch as used too.
    /// </summary>
    IEnumerator Melt_Phase3(Vector3 mousePosXY)
    {
        CombatController cC = GetEntityAtLocation(mousePosXY);

        bool outOfRange = TestTargetValidity("Melt", true);

        // A missing or out-of-range target returns before any MP is charged, and
        // `waitingForResponse` stays true so another pick can be made.
        if (cC == null || outOfRange)
        {
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;

            yield break;
        }

        //MAIN SPELL SECTION
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Melt");

        print("BEFORE ATTACHMENT");
        AbilityBase ability = abilityBase[abilityNum];

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Melt");

        //Get all Nearby Entities
        List<GameObject> myTargets = new List<GameObject>();
        myTargets.Add(cC.gameObject);


        // The target at the chosen position stays at index 0; the occupants of each
        // `surroundingTiles` offset around it are appended after it.
        for (int i = 0; i < combatCycler.surroundingTiles.Count; i++)
        {
            var entityNearby = combatCycler.combatAbilities.GetEntityAtLocation(cC.transform.position + combatCycler.surroundingTiles[i]);

            if (entityNearby != null)
            {
                myTargets.Add(entityNearby.gameObject);
            }
        }

        for (int i = 0; i < myTargets.Count; i++)
        {
            if (myTargets[i] != null)
            {
                print("Target: " + myTargets[i].name);
            }
            else
            {
                print("Target: Null ");
            }
        }


        List<AbilityBase> currentAb = new List<AbilityBase>();
        currentAb.Add(abilityBase[abilityNum]);

        // The base is 6 plus one per level above 1. The primary target takes the full amount, and
        // from index 1 onward it is halved once and rounded. Level 3 gives 8, then 4 to each
        // neighbour; level 4 gives 9, then 4.5 rounds to 4.
        float defenseBreak = 6 + (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1);

        combatCycler.currentEntityController.ToggleStanceOff();
        combatCycler.currentEntityController.anim.SetBool("Taunt", true);

        for (int i = 0; i < myTargets.Count; i++)
        {
            EntityStats es = myTargets[i].GetComponent<EntityStats>();

            if (i == 1)
            {
                defenseBreak /= 2;
            }

            // Rounding on each pass keeps the value whole for `DamageProcessor` and for the popup.
            defenseBreak = Mathf.RoundToInt(defenseBreak);

            GF.CalcualteHPLoss(es, Mathf.RoundToInt(GF.DamageProcessor(es, defenseBreak, "Acid", "None")));

            // The popup shows the raw `defenseBreak` value, not the amount `DamageProcessor`
            // returned.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(defenseBreak.ToString(), es.transform, Vector3.zero, 1, 1f, Tracker.ST.gameVariables.damageColor[9], Color.black, true, false, .45f, false, 1, true));
        }

        //make sure the ability level up message isn't above the defense debuff popup
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Melt", 0, 1, true);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[7], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));
        yield return new WaitForSeconds(.25f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[2], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));

        // The prefab is loaded into the class's `prefab` field and spawned at the primary target's
        // position.
        prefab = Resources.Load("Prefabs/Spells/ward_poison_1-1") as GameObject;
        GameObject poisonWard = Instantiate(prefab, myTargets[0].transform.position, Quaternion.identity);

        poisonWard.transform.GetChild(0).gameObject.SetActive(true);

        // Assumes the first grandchild of the spawned ward has at least three children, each
        // carrying a `FadeToNothing` component.
        for (int i = 0; i < 3; i++)
        {
            var fade = poisonWard.transform.GetChild(0).transform.GetChild(0).transform.GetChild(i).GetComponent<FadeToNothing>();
            fade.minimumFade = 0;
            fade.fadeSpeed = 1;
        }

        StartCoroutine(EndSpellCasting(.8f, false));

        executingAbilityOrSpell = false;
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;

        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        combatCycler.moved = true;
        abilityBase[abilityNum].usedThisTurn = true;
        abilityBase[Parser.GetAbilityNum(abilityBase, "Belch")].usedThisTurn = true;
        combatCycler.CheckButtonAvailability();
        if (!combatCycler.currentEntityController.summoned) { combatCycler.quickSlots.SetActive(true); }

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stuns the nearby defenders that are not immune and pass a physical-resistance check, using a
    /// search radius derived from `thisEntityStats.LVL`, then plays the taunt sound and ends the
    /// spell.
    /// </summary>
    void Croak()
    {
        print("Preparing to Stun!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;

        combatCycler.performAbCheckInCalc = true;

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.skillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Croak");
        AbilityBase currentAb = abilityBase[Parser.GetAbilityNum(abilityBase, "Croak")];

        if (combatCycler.currentEntityController.specialSound.Count > 0)
        {
            combatCycler.currentEC.audioClip = combatCycler.currentEntityController.specialSound[0];
        }

        // Half the level rounded with `Mathf.RoundToInt`: LVL 5 gives 2 and LVL 7 gives 4. It is
        // passed as the distance argument to `GetNearbyEntities`.
        int debuffRadius = Mathf.RoundToInt(thisEntityStats.LVL / 2.0f);
        print("Number of targets to Croak: " + debuffRadius);
        List<GameObject> foundTargets = GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, debuffRadius, false, true, false, true, combatCycler.surroundingTiles);

        // Defenders is rebuilt from exactly the entities found, and attackers holds only the
        // caster.
        combatCalculator.defenders.Clear();

        for (int i = 0; i < foundTargets.Count; i++)
        {
            combatCalculator.defenders.Add(foundTargets[i]);
        }

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        //ANIMATE
        combatCycler.currentEntityController.InitiateMagicAnimation();

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Croak");

        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        {
            EntityStats entityStats = combatCalculator.defenders[i].GetComponent<EntityStats>();

            // Stun-immune targets skip the roll entirely and get the "Resisted" popup in the
            // branch below.
            if (!entityStats.cannotBeStunned && leveler.AbilityCheck(combatCycler.currentEntity, entityStats.resistPhysical, "Croak", 0, 1, true))
            {
                // The stun duration is the clamped level divided by 3, limited to 1..6: levels 1
                // to 5 give 1, level 6 gives 2, and level 18 or higher gives 6.
                CalculateStatChanges(Mathf.Clamp(((int)(Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) / 3)), 1, 6), "Stunned", "debuff_stun", "stunned", combatCalculator.defenders[i], 1, 1, 1, 0f, "debuff_effect_1-1", false, true, false);
            }
            else if (entityStats.cannotBeStunned) //target is effectively resistant to stuns
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", entityStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, .375f, false, 0, true));
            }
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(combatCycler.currentEntityController.tauntSound[0], (float)(1 * Tracker.ST.settingsController.masterSoundVolume));
        print("Stunned Enemies");

        StartCoroutine(EndSpellCasting(1, true));
    }

    /// <summary>
    /// Only enters tile-selection mode with enemy positions shown. For enemy or hero-summoned
    /// casters it calls `SubForMouseButtonDown` on the current target's controller.
    /// </summary>
    void ToxicFumes()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowEnemyPositions(true);
        combatCycler.waitingForResponse = true;

        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO DROP A POISON WARD!");
    }

    /// <summary>
    /// Same setup as `ToxicFumes`: tile selection with enemy positions shown, plus the same
    /// `SubForMouseButtonDown` call on the current target for enemy or hero-summoned casters.
    /// </summary>
    void ToxicFumesX()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowEnemyPositions(true);
        combatCycler.waitingForResponse = true;

        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO DROP A POISON WARD!");
    }
}
