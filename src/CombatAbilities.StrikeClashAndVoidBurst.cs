/*
 * Runs seven combat abilities for the current entity, each split into a setup step and one or more
 * later phases. A setup step clears the old highlights, sets combatCycler flags such as
 * waitingForResponse and shows the tiles or targets to pick from. A later phase runs after the
 * pick is made. It checks the pick with TestTargetValidity and fills combatCalculator.attackers
 * and defenders, then applies effects whose size grows with the ability level clamped between 1
 * and cappedLevel. It then charges mana with CalculateMPLoss, credits leveler.AbilityCheck and
 * restores turn UI. Phases read combatCalculator.defenders[0], so a valid defender must be in
 * place before they run; Resolve and Audacity need no pick and apply at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public partial class CombatAbilities : MonoBehaviour
{
    //ACTIVE SPELLS
    void Press_Phase3()
    {
        // A true result from TestTargetValidity ends the ability here, before any flag, cost or
        // effect below is applied.
        bool testBool = TestTargetValidity("Press", true);
        if (testBool)
        {
            return;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        GameObject target = combatCalculator.defenders[0];
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        // abilityNum indexes the caster's own ability list; the level, cap and usedThisTurn flag
        // below are all read from or written to that entry.
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Press");
        Vector3 defenderPos = new Vector3(combatCalculator.defenders[0].transform.position.x, combatCalculator.defenders[0].transform.position.y, -1);
        Vector3 attackerPos = new Vector3(combatCycler.currentEntity.transform.position.x, combatCycler.currentEntity.transform.position.y, -1);
        // Vector from the defender to the caster. Each axis is clamped to -1..1, and a clamped
        // half step such as 0.5 is doubled to a whole tile. Example: caster (3,2), defender (4,2)
        // gives (-1,0), so the tile below is (2,2), one step past the caster on the far side from
        // the defender.
        Vector3 target_direction = combatCycler.currentEntity.transform.position - combatCalculator.defenders[0].transform.position;
        //check for diagonal
        target_direction[0] = Mathf.Clamp(target_direction[0], -1, 1);
        if (target_direction[0] % 1 != 0)
        {
            target_direction[0] *= 2;
        }
        target_direction[1] = Mathf.Clamp(target_direction[1], -1, 1);
        if (target_direction[1] % 1 != 0)
        {
            target_direction[1] *= 2;
        }
        // Only x and y of the direction are clamped, so the z of this tile is the caster's z plus
        // the raw z difference of the two transforms.
        Vector3 defenderKnockBack = combatCycler.currentEntity.transform.position + target_direction;

        // The defender is pushed first. The caster is moved to the tile computed above only if
        // that push returns success; otherwise the caster stays put but the debuff, cost and level
        // credit still apply.
        bool successfulKnockback = GenericKnockback(combatCalculator.defenders[0], combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position, true);
        if (successfulKnockback == true)
        {
            DisableAllEntityBuffers();
            GenericKnockback(combatCycler.currentEntity, defenderKnockBack, combatCycler.currentEntity.transform.position, false);
        }
        heroAbilities[abilityNum].usedThisTurn = true;
        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Level clamped to 1..cappedLevel gives the defense loss. Example: level 3 with cap 5
        // gives 3, and level 0 still gives 1. The value is passed negated, so modDefense drops by
        // that amount within the -100..100 bounds.
        float flatReduction = Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel);
        StatChange SC = CalculateStatChanges(1, "PressDefense", "debuff_defense", "modDefense", combatCalculator.defenders[0], -flatReduction, -100, 100, 0, "debuff_effect_1-1");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[3], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // Mana is charged only after the target passed validation and the knockback was tried.
        CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Press");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Press", 0, 1);

        print("Pressing!");
        combatCycler.waitingForResponse = false;
        // The button reset is delayed 0.8 seconds rather than done at once.
        StartCoroutine(ResetButtonOnDelay(0.8f));
        // Summoned entities never get the quick slot bar back.
        if (combatCycler.currentEntityController.summoned == false)
        {
            combatCycler.quickSlots.SetActive(true);
        }
        combatCycler.CheckFleePosition();
        combatCycler.turnCycleHighlighter.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
    }
    void Dust()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // actionInProgress, waitingForResponse and bypassForEntityClick stay set until Dust_Phase3
        // clears the first two.
        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        // The temporary range of 0 to 1 keeps the offered targets within one tile of the caster.
        combatCycler.tempMinRange = 0;
        combatCycler.tempMaxRange = 1;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, true, "");

        print("PREPARING TO Dust!");
    }
    void Dust_Phase2()
    {
        GameObject target = combatCalculator.defenders[0];
        EntityStats targetStats = target.GetComponent<EntityStats>();
        // Hands straight on to Dust_Phase3, which does its own validity check.
        Dust_Phase3();
    }
    void Dust_Phase3()
    {
        bool testBool = TestTargetValidity("Dust", true);
        if (testBool)
        {
            return;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        GameObject target = combatCalculator.defenders[0];
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Dust");
        // Blind strength is the level clamped to 1..cappedLevel. Example: level 4 with cap 3 gives
        // 3.
        float blindCalc = Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel);
        CalculateStatChanges(1, "DustBlind", "debuff_blind", "blind", combatCalculator.defenders[0], blindCalc, -100, 100, 0, "debuff_effect_1-1");
        // Movement bonus is floor((clamped level - 1) * 0.5): levels 1 and 2 give 0, level 3 gives
        // 1 and level 5 gives 2.
        int movBonus = Mathf.FloorToInt((Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel) - 1) * 0.5f);
        bool chilled = combatCycler.currentEntityStats.AssessChilled();
        // A chilled caster's moveLimit is first forced to 1. The bonus is then added on top, and
        // the sum is clamped to 0..movementRate. Example: chilled at level 5 with movementRate 2
        // gives 1 + 2 = 3, clamped to 2.
        if (chilled == true)
        {
            combatCycler.currentEntityController.moveLimit = 1;
        }
        combatCycler.currentEntityController.moveLimit = Mathf.Clamp(combatCycler.currentEntityController.moveLimit + movBonus, 0, (int)combatCycler.currentEntityStats.movementRate);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[3], 1 * Tracker.ST.settingsController.masterSoundVolume);
        CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Dust");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Dust", 0, 1);

        print("Dusting!");
        // Unlike the other phases, Dust ends the cast itself and resets all turn flags and buttons
        // in the same call.
        StartCoroutine(EndSpellCasting(0, false));
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers();
        quickSlotButton.buttonIsPressed = false;
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;
        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        // moved and usedThisTurn are set before CheckButtonAvailability, so that check sees the
        // updated turn state.
        combatCycler.moved = true;
        heroAbilities[abilityNum].usedThisTurn = true;
        combatCycler.CheckButtonAvailability();
        if (combatCycler.currentEntityController.summoned == false)
        {
            combatCycler.quickSlots.SetActive(true);
        }
    }
    void Strike()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // A rooted caster gets a popup and a button reset and leaves without setting any ability
        // flag or paying mana.
        if (combatCycler.currentEntityStats.rooted == true)
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, Vector3.zero, 1, 1, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false, 0, true));
            return;
        }
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Strike");
        combatCycler.moveAbility = true;
        combatCycler.waitingForResponse = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.tempMinRange = 1;
        // Reach is movementRate plus floor(clamped level / 2). Example: movementRate 3 at level 5
        // gives 3 + floor(2.5) = 5. The minimum of 1 excludes the caster's own tile.
        combatCycler.tempMaxRange = combatCycler.currentEntityStats.movementRate + Mathf.FloorToInt(Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel) / 2);
        combatCycler.maxRange = combatCycler.tempMaxRange;
        combatCycler.minRange = combatCycler.tempMinRange;
        // Entity buffers are enabled only for the blocking test and option display below, then
        // disabled again.
        EnableEntityBuffers(false, true);
        List<GameObject> unblockedTargets = new List<GameObject>();
        // Walks targetList backwards. For each target it builds every neighbouring tile from the
        // surroundingTiles offsets and probes it against the obstruction layers. A target is added
        // once for each open neighbour, so the list can hold repeats, and a target with no open
        // neighbour is left out.
        for (int i = combatCycler.targetList.Count - 1; i > -1; i--)
        {
            List<Vector3> targetSurroundingTiles = new List<Vector3>();
            for (int j = 0; j < combatCycler.surroundingTiles.Count; j++)
            {
                targetSurroundingTiles.Add(combatCycler.targetList[i].transform.position + combatCycler.surroundingTiles[j]);
            }
            int layermask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");
            for (int j = 0; j < targetSurroundingTiles.Count; j++)
            {
                RaycastHit2D circleTargetCast = Physics2D.Raycast(targetSurroundingTiles[j], Vector3.forward, 5, layermask);
                if (circleTargetCast.collider == null)
                {
                    unblockedTargets.Add(combatCycler.targetList[i]);
                }
            }
        }
        // Only targets with at least one free adjacent tile are offered, because the caster must
        // end its dash on such a tile.
        ShowAttackOptionsWTargets(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "", unblockedTargets);
        DisableAllEntityBuffers();

        print("I AM PREPARING TO STRIKE");
    }
    void Strike_Phase2()
    {
        // Defenders are rebuilt from whatever stands on the released tile. If nothing is there the
        // list stays empty, and the validity check that follows decides the outcome.
        combatCalculator.defenders.Clear();
        Vector3 chosenPos = combatCycler.releasedPos;
        CombatController hitTarget = GetEntityAtLocation(chosenPos);
        if (hitTarget != null)
        {
            combatCalculator.defenders.Add(hitTarget.gameObject);
            // activeAbilityName is set before validation so the ability stays current if the check
            // fails.
            combatCycler.activeAbilityName = "Strike";
        }
        bool testBool = TestTargetValidity("Strike", true);
        if (testBool)
        {
            return;
        }
        combatCalculator.canUseKnockback = false;
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        DisableOutliners();
        print("I AM STRIKING!");
        GameObject target = combatCalculator.defenders[0];
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Strike");
        EnableEntityBuffers(false, true);
        // Positions of the highlighted opponents; the released tile must be one of them for the
        // strike to fire.
        List<Vector3> adPossibilities = new List<Vector3>();
        for (int i = 0; i < combatCycler.highlightedOpponents.Count; i++)
        {
            adPossibilities.Add(combatCycler.highlightedOpponents[i].transform.position);
        }
        List<Vector3> movePossibilities = new List<Vector3>();
        List<Vector3> enemySurroundings = new List<Vector3>();
        // Builds the ring of tiles around the target from the surroundingTiles offsets, using the
        // same probe and layers as the setup step.
        for (int i = 0; i < combatCycler.surroundingTiles.Count; i++)
        {
            enemySurroundings.Add(target.transform.position + combatCycler.surroundingTiles[i]);
        }

        int layermask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");
        int ignoreMask = combatCycler.currentEntityController.entityController.attackMask;
        List<Vector3> finalOptions = new List<Vector3>();

        for (int i = 0; i < enemySurroundings.Count; i++)
        {
            RaycastHit2D circleTargetCast = Physics2D.Raycast(enemySurroundings[i], Vector3.forward, 5, layermask);
            if (circleTargetCast.collider == null)
            {
                finalOptions.Add(enemySurroundings[i]);
            }
        }
        // The free neighbour nearest the caster becomes the landing tile that Independant_Mover
        // moves to below.
        combatCycler.chosenTile = combatCalculator.GetClosestTile(combatCycler.currentEntity.transform.position, finalOptions);
        DisableAllEntityBuffers();
        print("Move Possibilities");

        Vector3 endPos = combatCycler.releasedPos;
        // z is forced to -1 so the path check and the match against opponent positions use the
        // same depth as entity tiles.
        endPos[2] = -1;
        bool pathClear = combatCalculator.CheckForClearPath(combatCycler.currentEntityController.pos, endPos, combatCycler.currentEC, ignoreMask);
        // Both conditions are needed: an unobstructed path from the caster's pos to the target,
        // and a release on an offered opponent.
        if (pathClear == true && adPossibilities.Contains(endPos))
        {
            EnableEntityBuffers(true, true);
            // Enemies in the path are gathered before AttemptToHit runs, with the caster as the
            // only attacker.
            combatCalculator.CheckForEnemiesInPath(combatCycler.currentEntityController.pos, endPos);
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            combatCalculator.AttemptToHit(heroAbilities[abilityNum], true, true);
            combatCycler.currentEntityController.InitiateAttackAnimation();
            // attackPosition is moved to a far off-board point.
            combatCycler.currentEntityController.attackPosition = new Vector3(1000, 1000, -1);
            CheckSpriteFlip(combatCycler.currentEntityController, endPos.x);
            combatCycler.actionInProgress = true;
            // moveLimit 0 means the dash uses up the caster's remaining movement.
            combatCycler.currentEntityController.moveLimit = 0;
            print("I will move to here");
            StartCoroutine(Independant_Mover(combatCycler.currentEntity, "Strike", 0.5f, 50, false, false, combatCycler.chosenTile));
            // Mana is charged only on this branch, after the move has been started.
            CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Strike");
            StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.abilitySounds[0], 0.5f * Tracker.ST.settingsController.masterSoundVolume, 0.25f));
        }
        else // ability won't activate and is refunded.
        {
            combatCycler.activeAbilityName = "Strike";
            executingAbilityOrSpell = false;
        }
    }
    void Clash()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // Same rooted guard as Strike: a popup and a reset, with no cost.
        if (combatCycler.currentEntityStats.rooted == true)
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, Vector3.zero, 1, 1, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false, 0, true));
            return;
        }
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Clash");
        combatCycler.moveAbility = true;
        combatCycler.waitingForResponse = true;
        // selectTilePosition makes the next click choose a tile rather than an entity.
        combatCycler.selectTilePosition = true;
        List<Vector3> possibilities = new List<Vector3>();
        // Offers straight lines in the four axis directions, with one tile per direction at each
        // distance from 1 up to movementRate + floor(clamped level / 2). Example: movementRate 2
        // at level 3 gives 3 steps, which is 12 tiles. Each tile is copied through a Vector2, so
        // its z is 0.
        for (int i = 0; i < combatCycler.currentEntityStats.movementRate + Mathf.FloorToInt(Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel) / 2); i++)
        {
            Vector2 pos = combatCycler.currentEntity.transform.position;
            pos[0] += i + 1;
            possibilities.Add(pos);
            pos = combatCycler.currentEntity.transform.position;
            pos[0] -= i + 1;
            possibilities.Add(pos);
            pos = combatCycler.currentEntity.transform.position;
            pos[1] += i + 1;
            possibilities.Add(pos);
            pos = combatCycler.currentEntity.transform.position;
            pos[1] -= i + 1;
            possibilities.Add(pos);
        }
        //movement options vvv
        ShowAvailablePositions(combatCycler.currentEntity, possibilities, 99, false, true, true);

        print("I AM PREPARING TO Clash");
        combatCycler.abilityActionText = "Select a Location";
    }
    void Clash_Phase2()
    {
        Vector3 chosenPos = combatCycler.releasedPos;

        // The landing tile must be empty and highlighted. If it is not, executingAbilityOrSpell is
        // cleared again and Clash stays the active ability, so the player can choose another tile.
        CombatController hitTarget = GetEntityAtLocation(chosenPos);
        executingAbilityOrSpell = true;
        bool highlightedTile = CheckIfHighlightedTile(chosenPos);
        if (hitTarget != null || highlightedTile == false)
        {
            if (hitTarget)
            {
                print(hitTarget.gameObject.name + " in way");
            }
            combatCycler.activeAbilityName = "Clash";
            executingAbilityOrSpell = false;
            return;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        // Phase 3 is a coroutine because the outbound and return dashes are separated by timed
        // waits.
        StartCoroutine(Clash_Phase3());
    }
    IEnumerator Clash_Phase3()
    {
        Vector3 endPos = combatCycler.releasedPos;
        endPos[2] = -1;
        combatCalculator.canUseKnockback = false;
        combatCycler.waitingForResponse = false;
        DisableOutliners();
        print("I AM Clashing!");
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Clash");
        // The offered tiles are read back from the highlights, so the highlight holder must not be
        // emptied between the setup step and this phase.
        List<Vector3> movePossibilities = GetHighlightedPositions();
        List<Vector3> finalOptions = new List<Vector3>();

        print("Move Possibilities");
        for (int i = 0; i < movePossibilities.Count; i++)
        {
            print(movePossibilities[i]);
        }

        // zipBack counts passes: 0 is the dash out and 1 is the dash back, so the loop body always
        // runs twice.
        int zipBack = 0;
        // startPos comes from the controller's pos rather than the transform.
        Vector3 startPos = combatCycler.currentEntityController.pos;


        bool returning = false;
        int ignoreMask = combatCycler.currentEntityController.entityController.attackMask;
        print("Clashign! 1");
        GameObject blockerPrefab = Resources.Load("Prefabs/Highlighters/movement_blocker2") as GameObject;
        GameObject tempBlocker = null;
        while (zipBack < 2)
        {
            // Because && binds tighter than ||, the second pass enters this branch without any
            // path or tile test. The first pass needs a clear path and a highlighted end tile.
            if (zipBack == 1 || combatCalculator.CheckForClearPath(startPos, endPos, combatCycler.currentEC, ignoreMask) && movePossibilities.Contains(endPos))
            {
                if (zipBack == 0)
                {
                    // On the outbound pass only, a blocker is placed on the starting tile and mana
                    // is spent; the blocker stays through both passes and is destroyed after the
                    // loop.
                    tempBlocker = Instantiate(blockerPrefab, startPos, Quaternion.identity);
                    tempBlocker.name = "TempBlocker";
                    // Mana is deducted once, when the outbound dash really starts.
                    CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Clash");
                }
                print("1");
                combatCalculator.CheckForEnemiesInPath(startPos, endPos);
                combatCalculator.attackers.Clear();
                combatCalculator.attackers.Add(combatCycler.currentEntity);
                // returning is false on the way out and true on the way back, so AttemptToHit is
                // told which leg of the dash it is resolving.
                combatCalculator.AttemptToHit(heroAbilities[abilityNum], true, returning);
                combatCycler.currentEntityController.attackPosition = new Vector3(1000, 1000, -1);
                combatCycler.currentEntityController.InitiateAttackAnimation();
                CheckSpriteFlip(combatCycler.currentEntityController, endPos.x);
                combatCycler.actionInProgress = true;
                combatCycler.currentEntityController.moveLimit = 0;
                print("I will move to here");
                print(endPos);
                // Both legs use the same mover call, so start and end must be swapped between
                // passes for the second call to head back.
                StartCoroutine(Independant_Mover(combatCycler.currentEntity, "Clash", 0.5f, 50, false, false, endPos, false));
                StartCoroutine(Tracker.ST.soundController.PlayDelayedOneShot(Tracker.ST.soundController.abilitySounds[0], 0.5f * Tracker.ST.settingsController.masterSoundVolume, 0.25f));
            }
            else // ability won't activate or move and is refunded.
            {
                print("2");
                combatCycler.activeAbilityName = "Clash";
                executingAbilityOrSpell = false;
            }
            // Runs only after the first pass. It waits 0.75 seconds in total, ends the attack
            // animation, then swaps the ends. Example: start (0,0) and end (3,0) become start
            // (3,0) and end (0,0). The old start tile is added to the allowed tiles.
            if (returning == false)
            {
                print("3");
                yield return new WaitForSeconds(0.65f); //wait for leap animation to occur
                combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);
                yield return new WaitForSeconds(0.1f); // wait before starting movement
                Vector3 endPosLengthy = endPos;
                endPos = startPos;
                startPos = endPosLengthy;
                movePossibilities.Add(endPos); //add another position to move since it'll be returning now.
                returning = true;
                print("4");
            }
            print("0");
            zipBack++;

        }
        // The second pass does not wait, so the blocker is destroyed in the same frame the return
        // move is started.
        if (tempBlocker)
        {
            Destroy(tempBlocker.gameObject);
        }
        print("5");
        // The level credit is given only if some defender was gathered along the dash.
        if (combatCalculator.defenders.Count > 0)
        {
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Clash", 0, 1);
        }


    }
    void Resolve()
    {
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        EntityStats casterStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Resolve");
        heroAbilities[abilityNum].usedThisTurn = true;
        // To-hit and damage bonuses are both 5 + (clamped level - 1): level 1 gives 5 and level 4
        // gives 8. The defense loss is a flat 10 at any level.
        float toHitBuff = 5 + (1f * (Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel) - 1f));
        float damageBuff = 5 + (1f * (Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel) - 1f));
        float defenseDebuff = 10;
        // All three changes target the caster itself, so Resolve needs no target pick and applies
        // at once.
        StatChange defenseStatChange = CalculateStatChanges(1, "ResolveDefense", "debuff_defense", "modDefense", combatCycler.currentEntity, -defenseDebuff, -100, 100, 0, "debuff_effect_1-1");
        StatChange toHitStatChange = CalculateStatChanges(1, "ResolveToHit", "buff_toHit", "modToHit", combatCycler.currentEntity, toHitBuff, -100, 100, 0, "buff_effect_1-1");
        StatChange damageStatChange = CalculateStatChanges(1, "ResolveDamage", "buff_damage", "dealExtraDamage", combatCycler.currentEntity, damageBuff, -100, 100, 0, "buff_effect_1-1");
        toHitStatChange.SB.statTimer = 1; //only lasts until next turn.
        damageStatChange.SB.statTimer = 1;
        defenseStatChange.SB.statTimer = 1;
        // On top of the timed stat changes, DmgModCalc adds to addDamageMod.
        addDamageMod += DmgModCalc(heroAbilities, abilityNum);
        CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Resolve");
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1, 1, 0, 1), 10, 1, 0.01f, false, true, 3, 1, 0.35f));
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[8], 1 * Tracker.ST.settingsController.masterSoundVolume);
        print("Resolve!");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Resolve", 0, 1);
        // The name is recorded in usedAbilities as well as the ability's usedThisTurn flag.
        combatCycler.usedAbilities.Add("Resolve");
        heroAbilities[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    void VoidBurst()
    {
        print("PREPARING TO VOID BURST!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "VoidBurst");
        combatCycler.castingSpell = true;
        // Target options are shown before waitingForResponse is set.
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        combatCycler.waitingForResponse = true;
        // For casters in enemiesList or summoned by a hero, no player click is awaited.
        // SubForMouseButtonDown on combatCycler.currentTarget stands in for it.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();

        }
    }
    void VoidBurst_Phase2()
    {
        // executingAbilityOrSpell is set before validation runs in phase 3.
        executingAbilityOrSpell = true;
        StartCoroutine(VoidBurst_Phase3());
    }
    IEnumerator VoidBurst_Phase3()
    {
        // On a failed check, the same caster kinds that skip the click call RebootActions, so
        // their turn logic can continue. A player-controlled caster simply returns.
        bool testBool = TestTargetValidity("VoidBurst", false);
        if (testBool)
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                RebootActions();
            }
            yield break;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // The caster is turned toward the defender before the spell animation starts.
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);
        GameObject target = combatCalculator.defenders[0];
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "VoidBurst");

        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;

        if (combatCycler.currentEntityController.specialSound.Count > 0)
        {
            combatCycler.currentEntityController.PlaySpecialSound();
        }
        // The 0.3 second wait lets the cast animation play; mana, sound and damage all come after
        // it.
        yield return new WaitForSeconds(0.3f);


        EntityStats targetStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // ExtremePull runs only when the caster has the extremePull flag, and it runs before the
        // damage is resolved.
        if (combatCycler.currentEntityStats.extremePull == true)
        {
            ExtremePull(targetStats.entityController.combatController, combatCycler.currentEntityController, 100);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "VoidBurst");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        List<AbilityBase> tempList = new List<AbilityBase>();
        // AttemptAbility takes a list, so the single VoidBurst entry is wrapped in a one-item
        // list.
        tempList.Add(heroAbilities[abilityNum]);
        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Damage equals the mana the defender is missing. Example: max 40 and current 15 gives 25,
        // and a defender at full mana takes 0.
        float damageFinalCalc = defenderStats.totalMaxMP - defenderStats.totalManaPoints;
        print("Max MP: " + defenderStats.totalMaxMP);
        print("Total MP: " + defenderStats.totalManaPoints);
        print("Damage: " + damageFinalCalc);
        combatCalculator.AttemptAbility(tempList, true, false, damageFinalCalc);

        print("I've been VoidBursted!");

        // EndSpellCasting is given 1.25 seconds, and the button reset 0.5 seconds.
        StartCoroutine(EndSpellCasting(1.25f, true));
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    void Audacity()
    {
        SkillsHolder mySkillsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>();
        List<AbilityBase> heroAbilities = mySkillsHolder.myAbilities;
        EntityStats casterStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(heroAbilities, "Audacity");
        // All three values are the clamped level rounded up. Example: level 3 gives +3 damage, -3
        // dodge and -3 defense, and a level of 2.5 rounds to 3.
        float damageBuff = Mathf.Ceil(Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel));
        float dodgeDebuff = Mathf.Ceil(Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel));
        float defenseDebuff = Mathf.Ceil(Mathf.Clamp(heroAbilities[abilityNum].skill_Lvl, 1, heroAbilities[abilityNum].cappedLevel));
        StatChange defenseStatChange = CalculateStatChanges(1, "AudacityDefense", "debuff_defense", "modDefense", combatCycler.currentEntity, -defenseDebuff, -100, 100, 0, "debuff_effect_1-1");
        StatChange dodgeStatChange = CalculateStatChanges(1, "AudacityDodge", "debuff_dodge", "modDodge", combatCycler.currentEntity, -dodgeDebuff, -100, 100, 0, "debuff_effect_1-1");
        // The damage bonus goes to extraDamage, while Resolve uses dealExtraDamage.
        StatChange damageStatChange = CalculateStatChanges(1, "AudacityDamage", "buff_damage", "extraDamage", combatCycler.currentEntity, damageBuff, -100, 100, 0, "buff_effect_1-1");
        damageStatChange.SB.statTimer = 1; //only lasts until next turn.
        defenseStatChange.SB.statTimer = 1;
        dodgeStatChange.SB.statTimer = 1;
        // As with Resolve, the caster is the only subject, so the cost is charged without any
        // target check.
        CalculateMPLoss(combatCycler.currentEntityStats, heroAbilities, null, "Audacity");
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1, 1, 0, 1), 10, 1, 0.01f, false, true, 3, 1, 0.35f));
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[8], 1 * Tracker.ST.settingsController.masterSoundVolume);
        print("Audacity!");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Audacity", 0, 1);
        combatCycler.usedAbilities.Add("Audacity");
        heroAbilities[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
}
