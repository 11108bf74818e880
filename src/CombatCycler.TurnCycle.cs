/*
 * Moves combat on to the next entity's turn and prepares that entity to act. CycleTurn is a
 * coroutine with three stages. First it finishes the outgoing turn: it waits for actions, movement
 * and pending deaths to settle, snaps positions to the grid, and applies ongoing damage. Then
 * HookScripts and SetUpScriptConnections rebind the shared current* fields to the entity at
 * entityCycleNum and tick down its timed effects. Last, it resolves fear, wards, death, stun and
 * movement limits, then either starts AutoTurnPhase1 for enemies and full-auto units or enables
 * the player's buttons. AutoTurnPhase1 and RunActionSetup choose an action and target, check range
 * and line of sight, and perform the action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class CombatCycler : MonoBehaviour
{
    /// <summary>
    /// Must run through StartCoroutine. Until HookScripts runs further down, currentEntity,
    /// currentEntityController and currentEntityStats still refer to the entity whose turn is
    /// ending, so the cleanup above that call applies to the outgoing entity.
    /// </summary>
    public IEnumerator CycleTurn()
    {
        combatAbilities.protectedEntities.Clear();
        Tracker.ST.uiJoystickController.selectButtonDown = false;
        Tracker.ST.uiJoystickController.showingKeys = false;
        combatCalculator.splashDamage = false;
        combatCalculator.preventAlliedDamage = false;
        Tracker.ST.uiJoystickController.ShowKeys(false, false);
        lateCycle = false;
        if (!Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        }
        Tracker.ST.uiController.loreDropdown.interactable = false;
        releasedWithController = false;
        turnCycleStarted = true;
        if (areaOfEffectHighlighter != null)
        {
            Destroy(areaOfEffectHighlighter.gameObject);
        }

        // Advances the outgoing entity's action pattern, except on the first turn of the round.
        // patIndex works out to patternIndexBase modulo the pattern length. For example, with 3
        // actions and base 4, (3 + 4) % 3 = 1. If patternIndex has run more than one step past the
        // base and that slot is not an attack, the index falls back to the base. Otherwise the
        // base itself advances by one.
        if (roundBegun && !myFirstTurn)
        {
            if (currentEntityStats.patternActions.Count > 0)
            {
                // Adding Count first keeps the result in range when patternIndexBase is as low as
                // -Count.
                int patIndex = (currentEntityStats.patternActions.Count + currentEntityStats.patternIndexBase) %
                               currentEntityStats.patternActions.Count;
                if (currentEntityStats.patternIndex > currentEntityStats.patternIndexBase + 1 &&
                    !currentEntityStats.patternActions[patIndex].Contains("Attack"))
                {
                    currentEntityStats.patternIndex = currentEntityStats.patternIndexBase;
                }
                else
                {
                    currentEntityStats.patternIndexBase++;
                    currentEntityStats.patternIndex = currentEntityStats.patternIndexBase;
                }
            }
        }


        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        // Clicking stays off for the whole cycle. It is turned back on only near the end, and only
        // when no binary choice dialog is open and testing is off.
        SceneController.sceneController.disableAllClicking = true;
        // Counts the turn for the entity that just acted, because the rebinding has not happened
        // yet.
        if (currentEntityController != null) currentEntityController.turnsTaken++;
        

        print(
            "================================CYCLING TURN!!!!========================================");
        // Polls every 0.05 s until the previous turn and any turn-affecting action report that
        // they are finished.
        while (turnInProgress || turnAffectingActionInProgress)
            yield return new WaitForSeconds(0.05f);
        buttonDelayer = .15f;
        bool stillMoving = true;
        // Rechecks every controller each pass and repeats until none of them reports isMoving.
        // This way the grid snapping below never sees a unit in the middle of a step.
        while (stillMoving)
        {
            stillMoving = false;
            for (int i = 0; i < allCombatController.Count; i++)
            {
                if (allCombatController[i].isMoving)
                {
                    print(allCombatController[i].name + "is still moving");
                    stillMoving = true;
                }
            }

            yield return new WaitForSeconds(.01f);
        }

        // Snaps each living unit to whole tile coordinates with z = -1 and keeps pos and transform
        // equal. For example, (3.4, -2.6) becomes (3, -3, -1). Mathf.RoundToInt sends exact halves
        // to the even integer, so 2.5 becomes 2.
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (!allCombatController[i].isDead)
            {
                Vector3 tempPos = allCombatController[i].pos;
                allCombatController[i].pos = new Vector3(
                    Mathf.RoundToInt(allCombatController[i].transform.position.x),
                    Mathf.RoundToInt(allCombatController[i].transform.position.y), -1);
                allCombatController[i].transform.position = allCombatController[i].pos;
                if (allCombatController[i].pos != tempPos)
                {
                    print("MOVED POS TO ROUNDED POSITION FOR: " + allCombatController[i].name);
                }
            }
        }

        // The outgoing entity is snapped even when it is dead, which the loop above skips.
        if (currentEntityController)
        {
            currentEntityController.transform.position = new Vector3(
                Mathf.RoundToInt(currentEntityController.transform.position.x),
                Mathf.RoundToInt(currentEntityController.transform.position.y), -1);
            currentEntityController.pos = currentEntityController.transform.position;
        }

        // Waits until the calculator's death queue is empty, so the turn never passes to a unit
        // that is still being removed.
        while (combatCalculator.entitiesToDie.Count > 0)
        {
            print("waiting for someone to die");
            yield return new WaitForSeconds(.01f);
        }

        uiController.UpdateStatSlider();
        yield return new WaitForSeconds(0.05f);

        // Disables every controller and cuts off attack animations that are still playing.
        // HookScripts later re-enables only the controller of the new current entity.
        for (int i = 0; i < allCombatController.Count; i++)
        {
            allCombatController[i].enabled = false;

            if (allCombatController[i].anim.GetBool("Attacking"))
            {
                allCombatController[i].EndAttackAnimation(allCombatController[i]);
            }
        }

        combatCalculator.finished = true;
        combatCalculator.endAfterAttacks = true;

        print(
            "--------------------------------CYCLED TURN!!!!-----------------------------------------");
        turnCycleStarted = false;
        // Stops the running turn-end assessor and creates a fresh enumerator. A finished or
        // stopped iterator cannot be restarted, so the new one is what gets started again once
        // fear resolves.
        StopCoroutine(turnEndAssesser);
        assessingTurnEnd = false;
        turnEndAssesser = TurnEndAssesser();
        // Iterates from the end so the indices stay valid if DealDamage removes entries from these
        // lists. This pass covers every entity, not only the one whose turn changes.
        for (int i = allEntityStats.Count; i > 0; i--)
        {
            for (int j = allEntityStats[i - 1].statChange.Count; j > 0; j--)
            {
                if (allEntityStats[i - 1].statChange[j - 1] != null)
                {
                    // Only effects flagged as cycling every turn, ongoing, and damage-dealing at
                    // the same time deal damage here.
                    if (allEntityStats[i - 1].statChange[j - 1].SB.cycleEveryTurn &&
                        allEntityStats[i - 1].statChange[j - 1].SB.ongoingEffect &&
                        allEntityStats[i - 1].statChange[j - 1].SB.ongoingDamage)
                    {
                        allEntityStats[i - 1].statChange[j - 1].DealDamage();
                    }
                }
            }
        }

        for (int i = 0; i < allCombatController.Count; i++)
        {
            allCombatController[i].isMoving = false;
        }

        if (currentEntity != null)
        {
            currentEntityController.onAuto = false;
            currentEntityController.usingAutoButton = false;
            if (currentEntityController.trailRenderer != null)
            {
                currentEntityController.trailRenderer.enabled = false;
                // A ranged weapon is set back to its idle sprite once the attack trail is switched
                // off.
                if (currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged")
                {
                    currentEntityController.weaponController.mySpriteRenderer.sprite =
                        currentEntityController.weaponController.thisWeaponSprite[
                            currentEntityController.weaponIdleSpriteRanged];
                }
            }

            // A new round is counted when the entity that just finished sits first in
            // allEntitiesList.
            if (allEntitiesList.IndexOf(currentEntity) == 0)
            {
                roundCounter++;
            }


            potentialTargets.Clear();
        }
        // The next CycleTurn waits on this flag at its start, so it must be cleared again before
        // another cycle can go past that wait.
        turnInProgress = true;
        initializing = true;
        maxRange = -1;
        minRange = -1;
        Tracker.ST.wardMasterController.UpdateWardPositions();
        doINeedLineOfSight = true;
        resistKnockbackTemp = false;

        uiController.skipTurnImage.sprite = uiController.skipTurnNormal;

        combatAbilities.DisableOutliners(true);
        combatAbilities.ResetMods();
        combatAbilities.ResetButton(false);
        abilityActionName = "";
        combatCalculator.defenders.Clear();
        usedAbilities.Clear();
        // Applies the deferred end-of-turn mana cost to the outgoing entity, clamped between 0 and
        // 10000. For example, 3 mana with a deferred cost of 5 leaves 0.
        currentEntityStats.manaPoints = Mathf.Clamp(currentEntityStats.manaPoints - deferredMagicLossTurnEnd, 0, 10000);
        uiController.UpdateStatSlider();
        deferredMagicLossMove = 0;
        deferredMagicLossAttack = 0;
        deferredMagicLossTurnEnd = 0;
        combatAbilities.splashMod = 0;
        useAttackTypeAnim = true;
        // Starts at 1. AutoTurnPhase1 increments it on every attempt, so the first automatic
        // attempt logs as attempt 2.
        attemptNum = 1;
        beforeAfriadOver = false;

        currentActionName = "";

        failedTargets.Clear();
        print("Cleared FAILED targets");
        highlightedOpponents.Clear();
        lastResortPositions.Clear();

        moved = false;
        skippedAutoPhase1 = false;
        isTargetInRange = false;
        tookTurnEndingAction = false;
        failedToCompleteAnAction = false;
        quickSlots.SetActive(false);
        uiController.quickSlotStatus = false;
        activeAbilityName = "";

        attemptedAnAction = false;
        abilityInProgress = false;
        attackAbility = false;
        attackAbilityResponse = false;
        moveAbility = false;
        castingSpell = false;
        waitingForResponse = false;
        targetAllied = false;
        selectTilePosition = false;
        performAbCheckInCalc = false;
        cannotReachTarget = false;
        showAvailableMoves = false;
        preparingToSkip = false;
        tryAttackingAnotherTarget = false;
        turnInProcessOfEnding = false;
        outOfMagicPoints = false;

        showAvailableMovesNum = 0;
        combatAbilities.spiralNum = 0;
        combatAbilities.spiralProgressNum = 0;
        availableMoves.Clear();
        actionList.Clear();

        quickSlotButton.buttonIsPressed = false;
        quickSlotButton.buttonNum = -1;
        // Resets the tint of every quick-slot icon to plain white.
        foreach (Transform child in quickSlots.transform)
        {
            child.gameObject.GetComponent<Image>().color = new Color(1, 1, 1);
        }

        actionInProgress = false;
        makeAttack = false;
        castSpell = false;
        needToMove = false;
        needToUseMoveAbility = false;
        needToUseAttackAbility = false;
        needToUseStationaryAbility = false;
        currentTarget = null;
        foundValidTarget = false;
        if (currentEntityController != null)
        {
            currentEntityController.enabled = false;
        }

        // From here on, the current* fields point at the entity whose turn is starting.
        HookScripts();
        currentEntityController.downTarget = null;
        activatingReleasePhase2 = false;
        waitingToReleasePhase2 = false;
        currentEntityController.iClicked = false;

        // Regenerates life and mana only for the current entity, and only when it was not delayed
        // and still has hit points.
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (currentEntityController == allCombatController[i] && !allCombatController[i].delayed &&
                allCombatController[i].entityStats.totalHitPoints > 0)
            {
                GF.GainLifeAndMana(allCombatController[i].entityStats,
                    allCombatController[i].entityStats.modHealthRegen,
                    allCombatController[i].entityStats.modManaRegen, true, true);
            }
        }

        // Cleared after the regeneration check, so a delayed entity skips regeneration once and
        // then resumes normally.
        currentEntityController.delayed = false;

        // Per-turn ability and spell locks are reset only when the entity still has its full
        // action count, which marks a fresh turn rather than a resumed one.
        if (currentEntityController.numberOfActionsLeft == currentEntityStats.numberOfActions)
        {
            for (int i = 0; i < currentEntityStats.skillsHolder.myAbilities.Count; i++)
            {
                currentEntityStats.skillsHolder.myAbilities[i].usedThisTurn = false;
            }

            for (int i = 0; i < currentEntityStats.skillsHolder.mySpells.Count; i++)
            {
                currentEntityStats.skillsHolder.mySpells[i].usedThisTurn = false;
            }
        }


        // With no enemies left, the coroutine ends at the else branch without starting a turn.
        if (enemiesList.Count >= 1)
        {
            print("Scripts Hooked for: " + currentEntity.name);
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
            stillMoving = true;
            // Waits while any controller is still fleeing from fear. After about 5 seconds,
            // counted by subtracting Time.deltaTime each pass, EndAfraid is forced on every unit
            // that is still fleeing. The wait is skipped when the current entity is stunned,
            // frozen or dead.
            float timer = 5;
            beforeAfriadOver = true;
            while (stillMoving)
            {
                stillMoving = false;

                for (int i = 0; i < allCombatController.Count; i++)
                {
                    if (allCombatController[i].runningAfraid &&
                        allCombatController[i].moveLimit > 0 &&
                        allCombatController[i].movementList.Count > 0 &&
                        !currentEntityStats.stunned && !currentEntityStats.frozen &&
                        !currentEntityController.isDead)
                    {
                        print(allCombatController[i].name + "is still afraid");
                        stillMoving = true;
                        if (timer <= 0)
                        {
                            print("Failsafe for fear fleeing");
                            allCombatController[i].EndAfraid();
                        }
                    }
                }

                timer -= Time.deltaTime;
                yield return new WaitForSeconds(.01f);
            }

            endConditionsMet = false;
            // Starts the new assessor only after fear movement is over.
            StartCoroutine(turnEndAssesser);
            beforeAfriadOver = false;
            print("The turn has been cycled to [-------------------------------" + currentEntity.name + "--------------------------]");

            // Ward checks run for the new entity, and the turn waits frame by frame until ward
            // hits finish. It then waits again until ward use finishes.
            AddWardTypeToMyAvoidanceTilemaps(currentEC);
            Tracker.ST.wardMasterController.startingWards.Clear();
            Tracker.ST.wardMasterController.usingWard = false;
            CheckWardimers();
            CheckForWardInteraction(currentEC);

            while (Tracker.ST.wardMasterController.usingWardHits)
            {
                yield return new WaitForEndOfFrame();
            }

            combatCalculator.wardDamage = false;
            while (Tracker.ST.wardMasterController.usingWard)
            {
                yield return new WaitForEndOfFrame();
            }

            RemoveFromDelayList();
            SetUpFillingTargets();


            initializing = false;
            for (int i = 0; i < currentEntityStats.potentialActions.Count; i++)
            {
                actionList.Add(currentEntityStats.potentialActions[i]);
            }

            // Starts death for any other unit that has zero or fewer hit points but is not yet
            // marked dead.
            for (int i = 0; i < allCombatController.Count; i++)
            {
                if (!allCombatController[i].isDead &&
                    allCombatController[i].gameObject != currentEntity &&
                    allCombatController[i].entityStats.totalHitPoints <= 0)
                {
                    print("Killing enemy that should be dead");

                    StartCoroutine(combatCalculator.InitiateDeath(allCombatController[i].gameObject));
                    UpdateMonsterSlider(currentEntityStats);
                }
            }
            // If the new entity itself has no hit points left, it is killed unless the round was
            // pre-empted. The cycle index then moves on, and a fresh CycleTurn is stored in
            // combatCycler and started. turnInProgress is cleared first, so that coroutine can
            // pass its opening wait.
            if (currentEntityStats.totalHitPoints <= 0)
            {
                yield return new WaitForSeconds(.2f);
                print("I have died. Do not continue my turn.");

                if (roundOverPreEmpt)
                {
                    yield break;
                }
                if (!currentEntityController.isDead)
                {
                    StartCoroutine(combatCalculator.InitiateDeath(currentEntity));
                    yield return new WaitForSeconds(.3f);
                }

                turnInProgress = false;
                IncreaseCycleNum();
                print("cyclTurn at 5");
                combatCycler = CycleTurn();
                StartCoroutine(combatCycler);
                UpdateMonsterSlider(currentEntityStats);
                yield break;
            }

            // An entity that has fled gives up its turn at once.
            if (currentEntityController.fled)
            {
                SkipTurn();
                yield break;
            }
            

            uiController.fleeButton.SetActive(false);


            // Only non-enemy units check for a flee position. Any resulting move is awaited below.
            if (!enemiesList.Contains(currentEntity))
            {
                CheckFleePosition();
            }

            while (currentEntityController.isMoving)
            {
                print(currentEntityController.name + " is still moving from fear");
                yield return new WaitForEndOfFrame();
            }

            if (!currentEntityController.fled && !currentEntityController.hidden)
            {
                PlaceTurnHighlighter(currentEntity);
                // Indexing allCombatController with entityCycleNum yields the current controller,
                // because the rebinding uses the same index.
                if (allCombatController[entityCycleNum].isMonster)
                {
                    StartCoroutine(combatAbilities.ActivateOutlineFlash(0, currentEntityController,
                        currentEntityController.entityController.outlinerSpriteRenderer,
                        new Color(0, 1, 1, 0.3f), 1, 1, 0.4f, true));
                }

                PopulateQuickBarIcons();
            }
            else
            {
                turnCycleHighlighter.SetActive(false);
            }

            // A stunned or frozen living entity waits for all movement to stop and then skips its
            // turn.
            if (currentEntityStats.stunned || currentEntityStats.frozen)
            {
                if (!currentEntityController.isDead)
                {
                    print(currentEntity.name + " IS STUNNED OR FROZEN!!!!!");
                    stillMoving = true;
                    while (stillMoving)
                    {
                        stillMoving = false;
                        for (int i = 0; i < allCombatController.Count; i++)
                        {
                            if (allCombatController[i].isMoving)
                            {
                                print(allCombatController[i].name + "is still moving");
                                stillMoving = true;
                            }
                        }

                        yield return new WaitForSeconds(.01f);
                    }

                    SkipTurn();
                    yield break;
                }
            }

            // If the battle ended through fleeing or a total party death, the turn goes no
            // further.
            DetectBattleEnd();
            if (Tracker.ST.gameVariables.justFled || Tracker.ST.gameVariables.allDied)
            {
                yield break;
            }

            // Traits that run each turn fire once per entity. This guards against a
            // re-entered cycle for the same entity.
            if (currentEntityController != null &&
                eachTurnEffectHappened != currentEntityController.gameObject.GetInstanceID().ToString())
            {
                currentEntityController.transform.gameObject.GetComponent<FeatController>()
                    .RunTraits("eachTurn", "SendMessage");
                // Only the last entity's id is stored, so the guard blocks only back-to-back
                // cycles of the same entity.
                eachTurnEffectHappened = currentEntityController.gameObject.GetInstanceID().ToString();
            }

            if (currentEntityController != null)
            {
                print("Old Move Limit: " + currentEntityController.moveLimit);
                print("Movement Rate: " + currentEntityStats.movementRate);
                // The full movement rate, truncated to an int (4.7 gives 4), is granted only at
                // the start of a fresh turn before any move. Chilled caps the limit at 1, and
                // rooted sets it to 0.
                if (!currentEntityStats.rooted)
                {
                    if (currentEntityController.numberOfActionsLeft == currentEntityStats.numberOfActions && !currentEntityController.hasMoved)
                    {
                        currentEntityController.moveLimit = (int) currentEntityStats.movementRate;
                    }

                    if (currentEntityStats.AssessChilled())
                    {
                        currentEntityController.moveLimit = 1;
                    }
                }
                else
                {
                    currentEntityController.moveLimit = 0;
                }

                print("New Move Rate: " + currentEntityController.moveLimit);
            }

            if (!roundOverPreEmpt)
            {
                PopulateTurnOrderIcons();
                if (!currentEntityController.isDead)
                {
                    if (!enemiesList.Contains(currentEntity))
                    {
                        AssessAvailablePositions(currentEntityController, 0);
                        print("SECOND");
                        tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                        tempMinRange = currentEntityController.weaponController.weaponMinRange;
                        // Adds 0.89 to the weapon's maximum range, so a range of 1 gives 1.89,
                        // which is still below the next whole distance of 2.
                        maxRange = tempMaxRange + .89f;
                        minRange = tempMinRange;
                        combatAbilities.ShowAttackOptions(currentEntity.transform.position, currentEntityController,
                            false, false, false, "");
                    }
                }
            }

            yield return new WaitForSeconds(0.1f);


            // Clicking is re-enabled before the automatic phase because AutoTurnPhase1 returns at
            // once while disableAllClicking is set. If a binary choice is open or testing is on,
            // the automatic phase does nothing here.
            if (!victoryTaunt)
            {
                print("Ran Each Turn Condition");
                if (enemiesList.Contains(currentEntity) || currentEntityController.fullAuto)
                {
                    print("" + currentEntity.name + " " + currentEntityController.name +
                          " I am taking Auto Turn 1");
                    print("Auto Phase 1");
                    if (!Tracker.ST.binaryChoiceController.gameObject.activeSelf && !testing)
                    {
                        SceneController.sceneController.disableAllClicking = false;
                        SceneController.sceneController.clickingDeactivated = false;
                    }


                    AutoTurnPhase1();
                }
            }

            myFirstTurn = false;
            if (roundOverPreEmpt)
            {
                yield break;
            }


            // Player-controlled, non-auto units get the quick slots (not when summoned), the
            // action buttons and the movement readout. All other units have them hidden.
            if (!enemiesList.Contains(currentEntity) && !currentEntityController.fullAuto)
            {
                if (!currentEntityController.summoned)
                {
                    quickSlots.SetActive(true);
                }

                uiController.movementDisplay.transform.GetChild(2).gameObject.SetActive(true);
                uiController.quickSlotStatus = true;
                ToggleButtons(true);
                uiController.movementNumDisplay.text =
                    currentEntityStats.movementRate.ToString();
            }
            else
            {
                uiController.movementDisplay.transform.GetChild(2).gameObject.SetActive(false);
                print("TURNING OFF QUICK SLOTS");
                quickSlots.SetActive(false);
                uiController.quickSlotStatus = false;
                ToggleButtons(false);
            }

            if (!Tracker.ST.binaryChoiceController.gameObject.activeSelf && !testing)
            {
                SceneController.sceneController.disableAllClicking = false;
                SceneController.sceneController.clickingDeactivated = false;
            }
        }
        else
        {
            yield break;
        }


        if (heroesList.Contains(currentEntity))
        {
            Tracker.ST.uiController.loreDropdown.interactable = true;
        }

        // For party members when playing with a gamepad, the button highlighter is shown. It is
        // placed over the last target still alive, rounded to its tile and converted to screen
        // space, or else positioned by PlaceHighlighterOntoLastAttacked.
        if (currentEntity && Tracker.ST.partyController.partyMembers.Contains(currentEntity) &&
            Tracker.ST.database.usingController)
        {
            lateCycle = true;
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            if (currentEntityController && currentEntityController.lastAttacked &&
                !currentEntityController.lastAttacked.isDead)
            {
                controllerPosXY = Vector2Int.RoundToInt(currentEntityController.lastAttacked.gameObject.transform
                    .position);
                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(controllerPosXY);
            }
            else
            {
                PlaceHighlighterOntoLastAttacked();
            }
        }
    }

    /// <summary>
    /// Binds the entity at entityCycleNum, skips over units that cannot act, and ticks timed
    /// effects for the start of the turn. If no enemies remain, it only checks for the end of
    /// battle and returns.
    /// </summary>
    private void HookScripts()
    {
        SetUpScriptConnections();

        if (enemiesList.Count < 1)
        {
            DetectBattleEnd();
            return;
        }

        currentEntityController.featController.RunTraits("turnStart", "SendMessage");
        currentEntityController.findPaths.closedList.Clear();
        // Actions are refilled only when the cycle index differs from the previous one. Re-cycling
        // the same index keeps the actions that are left.
        if (previousCycleNum != entityCycleNum)
        {
            currentEntityController.numberOfActionsLeft = currentEntityStats.numberOfActions;
        }

        // Because && binds tighter than ||, the loop skips dead or petrified units while more than
        // one entity exists. In a tutorial it also skips every unit outside the party, regardless
        // of the count. The index wraps around: with 4 entities, a dead unit at index 3 moves the
        // index to 0.
        while ((currentEntityController.isDead ||
                currentEntityStats.entityController.anim.GetBool(Tracker.ST.gameVariables.petrified))
               && allEntitiesList.Count > 1 || (!Tracker.ST.partyController.partyMembers.Contains(currentEntity) &&
                                                SceneController.sceneController.inTutorial))
        {
            print(currentEntity.name + " is Dead: " + currentEntityController.isDead);
            print(currentEntity.name + " is Petrified: " +
                  currentEntityStats.entityController.anim.GetBool(Tracker.ST.gameVariables.petrified));
            print("Entities Left: " + allEntitiesList.Count);
            previousCycleNum = entityCycleNum;
            entityCycleNum++;
            if (entityCycleNum >= allEntitiesList.Count)
            {
                entityCycleNum = 0;
            }

            SetUpScriptConnections();
            currentEntityController.numberOfActionsLeft = currentEntityStats.numberOfActions;
        }

        currentEntityController.hasMoved = false;

        currentEntityController.enabled = true;

        //CHECKS FOR END OF TURN STATCHANGES (not includeing DOT DAMAGE/HEALING)
        bool addAfraid = false;
        GameObject afraidCaster = null;
        List<StatChange> removeFromList = new List<StatChange>();
        // The loop bound comes from allEntitiesList but indexes allCombatController, so both lists
        // must stay the same length and in the same order.
        for (int i = allEntitiesList.Count; i > 0; i--)
        {
            for (int j = allCombatController[i - 1].entityStats.statChange.Count; j > 0; j--)
            {
                if (allCombatController[i - 1].entityStats.statChange[j - 1] != null)
                {
                    // Effects on any unit that are tied to their caster tick down when that
                    // caster's turn begins.
                    if (allCombatController[i - 1].entityStats.statChange[j - 1].cycleOnCaster &&
                        currentEntity == allCombatController[i - 1].entityStats.statChange[j - 1].caster)
                    {
                        removeFromList.Add(allCombatController[i - 1].entityStats.statChange[j - 1]);
                        print("A");
                        allCombatController[i - 1].entityStats.statChange[j - 1].CycleDown();
                    }
                }
            }
        }

        for (int i = Tracker.ST.gameVariables.globalStatChangesList.Count; i > 0; i--)
        {
            if (Tracker.ST.gameVariables.globalStatChangesList[i - 1] &&
                Tracker.ST.gameVariables.globalStatChangesList[i - 1].itemHolderStats != null
                && Tracker.ST.gameVariables.globalStatChangesList[i - 1].cycleOnCaster &&
                currentEntity == Tracker.ST.gameVariables.globalStatChangesList[i - 1].caster)
            {
                print("B");
                Tracker.ST.gameVariables.globalStatChangesList[i - 1].CycleDown();
            }
        }

        // The entity's own non-caster effects tick down. Fear is recorded before CycleDown and
        // applied after all ticking ends. If several effects carry fear, the lowest index is
        // visited last, so its caster is the one used.
        for (int j = currentEntityStats.statChange.Count; j > 0; j--)
        {
            if (currentEntityStats.statChange[j - 1] &&
                !currentEntityStats.statChange[j - 1].cycleOnCaster)
            {
                print("C");
                if (currentEntityStats.statChange[j - 1].SB.afraid > 0)
                {
                    afraidCaster = currentEntityStats.statChange[j - 1].caster;
                    addAfraid = true;
                }

                currentEntityStats.statChange[j - 1].CycleDown();
            }
        }

        // Object timers and the entity's followers tick down at the start of every turn.
        for (int i = objectTimers.Count; i > 0; i--)
        {
            print("D");
            objectTimers[i - 1].CycleDown();
        }

        for (int i = currentEntityController.followers.Count; i > 0; i--)
        {
            print("E");
            currentEntityController.followers[i - 1].CycleDown();
        }

        if (addAfraid)
        {
            currentEntityController.Afraid(afraidCaster);
        }
    }

    /// <summary>
    /// Rebinds all current* references and pos from the shared index into the two parallel lists.
    /// The skip loop calls it once per skipped unit, so each one's weapon effects tick as well.
    /// </summary>
    public void SetUpScriptConnections()
    {
        currentEntity = allEntitiesList[entityCycleNum];
        print("Hooking Entity: " + currentEntity.name);
        currentEntityController = allCombatController[entityCycleNum];
        print("Hooking CombatController: " + currentEntityController.name);
        currentEC = currentEntityController.entityController;
        print("Hooking EntityController: " + currentEC.name);
        currentEntityStats = currentEntityController.entityStats;
        print("Hooking EntityStats: " + currentEntityStats.name);
        currentEntityController.pos = new Vector3(Mathf.RoundToInt(currentEntity.transform.position.x),
            Mathf.RoundToInt(currentEntity.transform.position.y), -1);

        // Weapon-holder effects that are not tied to a caster tick down here, once per binding.
        for (int i = currentEntityController.weaponHolder.statChange.Count; i > 0; i--)
        {
            if (currentEntityController.weaponHolder.statChange[i - 1] &&
                !currentEntityController.weaponHolder.statChange[i - 1].cycleOnCaster)
            {
                currentEntityController.weaponHolder.statChange[i - 1].CycleDown();
            }
        }
    }

    /// <summary>
    /// Does nothing when either object is missing. Otherwise it moves the turn marker onto the
    /// entity and makes it visible.
    /// </summary>
    public void PlaceTurnHighlighter(GameObject entityToHighlight)
    {
        if (entityToHighlight == null || turnCycleHighlighter == null)
        {
            return;
        }

        print("Placing Tunr Highlighter On: " + entityToHighlight.name);
        print("Turn Highlighter Position: " + turnCycleHighlighter.transform.position);
        turnCycleHighlighter.transform.position = entityToHighlight.transform.position;
        turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = true;
        turnCycleHighlighter.SetActive(true);
        print("Turn Highlighter Position: " + turnCycleHighlighter.transform.position);
    }

    /// <summary>
    /// Returns at once while clicking is disabled. A stored follow-up ability runs in place of the
    /// normal choice, sets skippedAutoPhase1, and is then cleared so it runs only once.
    /// </summary>
    public void AutoTurnPhase1()
    {
        attemptNum++;

        print("*************************Initiating Auto Turn Phase 1******************************");

        if (SceneController.sceneController.disableAllClicking)
        {
            return;
        }

        print("*************************Running Auto Turn Phase 1******************************");
        print("followUpAbility = " + currentEntityController.followUpAbility);
        ToggleButtons(false);
        needToMove = false;
        cannotReachTarget = false;

        
        if (currentEntityController.followUpAbility != "")
        {
            failedToCompleteAnAction = false;
            print("Following up previous Ability with " + currentEntityController.followUpAbility);
            abilityActionName = currentEntityController.followUpAbility;
            combatAbilities.callAbilityFunction(abilityActionName, currentEntityStats);
            
            currentEntityController.followUpAbility = "";
            skippedAutoPhase1 = true;
            print("Skipped Auto Phase 1. If I fail my action, hopefully it boots Autophase1 back up.");
            return;
        }
        
        abilityActionName = "";
        skippedAutoPhase1 = false;
        needToUseMoveAbility = false;
        needToUseStationaryAbility = false;
        needToUseAttackAbility = false;
        // A unit that is still moving ends the phase here before any target is chosen.
        if (currentEntityController.isMoving)
        {
            print("I am moving. Skipping the rest of Autoturn Phase 1");
            return;
        }

        print("Starting turn in AutoPhase1");
        SetUpFillingTargets();
        print("Determining Action for Setup");
        // The target is chosen after the action, and the setup step then checks it.
        DetermineAction();
        SelectTarget();
        print("About to Run Action Setup from Autoturn Phase 1");
        RunActionSetup();
    }

    /// <summary>
    /// Range and line of sight are measured from rounded tile positions, and only when a target
    /// exists. Without a target, both flags keep their earlier values, and the move decision and
    /// action still run.
    /// </summary>
    public void RunActionSetup()
    {
        print("*************************Running Action Setup******************************");
        print("STARTING ASSESSMENT PHASE " + attemptNum);
        if (currentTarget == null)
        {
            print("I do not have a target");
        }

        if (currentTarget != null)
        {
            print("Checking Range from Setup");
            isTargetInRange = IsMyTargetInRange(currentEntity.transform.position, currentTarget);
            print("Checking LOS from Setup");
            doIHaveLineOfSight = DoIHaveLineOfSight(currentEntity, Vector3Int.RoundToInt(currentEntity.transform.position), currentTarget,
                Vector3Int.RoundToInt(currentTarget.transform.position), false);
        }

        print("Determining Move Need from Setup");
        needToMove = DetermineMoveNeed();
        print("Performing Action from Setup");
        PerformAction();
    }
}
