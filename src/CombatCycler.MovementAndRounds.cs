/*
 * Drives one combatant's turn when it cannot act from where it stands: MoveToOpenTile either
 * retargets, sends the fighter to a tile from which it can attack, retries the automatic turn
 * through AutoTurnPhase1, or forces the turn to end by restarting the TurnEndAssesser coroutine.
 * Retries share attemptNum, failedTargets, actionList and currentTarget across calls and give up
 * once attemptNum reaches 12. GatherFormationInfo picks each fighter's starting spot.
 * DetectBattleEnd starts CombatResolution once every starting hero is dead, incapacitated or fled,
 * or no enemies remain. IncreaseCycleNum and ChangeEntityNum move entityCycleNum and reorder the
 * three parallel lists allEntitiesList, allCombatController and allEntityStats, which must stay
 * index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class CombatCycler : MonoBehaviour
{

    #region MethodsSTART

    /// <summary>
    /// Works from state already set for the turn: needToMove, doIHaveLineOfSight, isTargetInRange,
    /// minRange and maxRange. It returns at once when no move is needed.
    /// </summary>
    public void MoveToOpenTile()
    {
        print("*************************Move To Open Tile******************************");
        if (!needToMove)
        {
            print("I do not need to move");
            return;
        }
        else if (currentEntityController.moveLimit <= 0)
        {
            // A party member that is not running on the Auto button is not retargeted. Auto is
            // switched off and the method leaves, so control goes back to the player.
            if (!currentEntityController.usingAutoButton && Tracker.ST.partyController.partyMembers.Contains(currentEntity))
            {
                print("onAuto: " + currentEntityController.onAuto.ToString());
                print("Will not retarget, since not on Auto and did not press Auto button: 1");
                print("Setting onAuto to false");
                currentEntityController.onAuto = false;
                return;
            }

            print("#1 I cannot reach my target and Need To Move == " + needToMove.ToString());
            // The unreachable target goes into failedTargets (never null, never twice) before a
            // new one is picked.
            if (!failedTargets.Contains(currentTarget) && currentTarget != null)
            {
                failedTargets.Add(currentTarget);
            }
            print("Attempting to retarget this to another target");
            currentTarget = SelectTargetInRange();
            tookTurnEndingAction = false;
            // After a successful retarget there is no return, so execution goes on to the
            // line-of-sight and tile steps below.
            if (currentTarget != null && currentTarget != currentEntity)
            {
                if (abilityActionName == "")
                {
                    // MakeAnAttack is called on the new target's CombatController, not on the
                    // mover's.
                    currentTarget.GetComponent<CombatController>().MakeAnAttack();
                }
                else
                {
                    PerformAction();
                }
            }
            else
            {
                print("No valid entities within range could be found: Move Limit 0");
                // No target is reachable: the action is dropped from actionList and the failure
                // flags are set before one of three retry branches runs.
                actionList.Remove(currentActionName);
                failedToCompleteAnAction = true;
                cannotReachTarget = true;
                print(skippedAutoPhase1);
                print(currentActionName);
                if (skippedAutoPhase1)
                {
                    print("option 1");
                    AutoTurnPhase1();
                    return;
                }
                else if (currentActionName == "")
                {
                    print("option 2");
                    attemptNum++;
                    // attemptNum persists across calls, so this caps the retries. For example, a
                    // value of 11 becomes 12 here, the test fails, and the turn is forced to end.
                    if (attemptNum < 12)
                    {
                        AutoTurnPhase1();
                        return;
                    }
                    else
                    {
                        print("option2b run end turn");
                        castingSpell = false;
                        currentEntityController.EndAttackAnimation(currentEntityController);
                        // The turn-end restart stops any running assessor, clears
                        // assessingTurnEnd, and sets endConditionsMet and forceEnd before
                        // StartCoroutine. StartCoroutine runs the coroutine up to its first yield
                        // at once, so those flags must already be set when it starts.
                        if (turnEndAssesser != null)
                        {
                            StopCoroutine(turnEndAssesser);
                        }
                        assessingTurnEnd = false;
                        turnEndAssesser = TurnEndAssesser();
                        endConditionsMet = true;
                        combatAbilities.executingAbilityOrSpell = false;
                        forceEnd = true;
                        StartCoroutine(turnEndAssesser);
                    }
                }
                else
                {
                    // Unlike the check above, this adds currentTarget even if it is already
                    // listed. currentActionName is then cleared so the next AutoTurnPhase1 chooses
                    // a fresh action.
                    if (currentTarget != null)
                    {
                        failedTargets.Add(currentTarget);
                    }
                    print("option 3");
                    currentActionName = "";
                    attemptNum++;
                    if (attemptNum < 12)
                    {
                        AutoTurnPhase1();
                        return;
                    }
                    else
                    {
                        // At the cap this branch only sets the end flags and does not start
                        // TurnEndAssesser itself.
                        print("option2c run end turn");
                        print(assessingTurnEnd);
                        endConditionsMet = true;
                        combatAbilities.executingAbilityOrSpell = false;
                    }
                }
                return;
            }
        }

        // A new tile is searched only when sight is required but missing, or the target is out of
        // range. Otherwise chosenTile keeps the value it already held.
        if ((doIHaveLineOfSight == false && doINeedLineOfSight) || !isTargetInRange)
        {
            if (currentTarget != null)
            {
                print("Min Range: " + minRange.ToString());
                print("Max Range: " + maxRange.ToString());
                // maxRange is truncated to int and then clamped to 1..20, so 2.7 becomes 2 and 0.4
                // becomes 1.
                List<Vector3> allFreeSpots = combatAbilities.GetFreeTilesInRange(currentTarget, currentEntityController, (int)minRange, Mathf.Clamp((int)maxRange, 1, 20), currentEC.attackMask);

                allFreeSpots = combatAbilities.ReduceOccupiedPositions(allFreeSpots);

                // Avoid and adhere filtering is applied only when more than one potential target
                // exists.
                if (potentialTargets.Count > 1)
                {
                    allFreeSpots = combatAbilities.ReduceAvoidAndAdherePositions(currentEntityController, allFreeSpots);
                }

                chosenTile = combatAbilities.GetTileInRangeThatAllowsAttack(allFreeSpots, currentTarget, currentEntityController, currentEC.attackMask, maxRange);
                print("Closest tile that allows attack is: " + chosenTile.ToString());

                // A non-integer X is shifted by half a tile. For example, 3.5 rounds to 4, differs
                // from 3.5, and becomes 4.0.
                if (chosenTile[0] != Mathf.RoundToInt(chosenTile[0]))
                {
                    chosenTile[0] += 0.5f;
                    print("Had to modify X value of Chosen Tile by +0.5f");
                }

                print("Re-Chosen Tile: " + chosenTile.ToString());
            }
        }

        // Z is forced to -1 so the later comparisons match positions on the fighter plane. The
        // sentinel (-100, -100, -100) becomes (-100, -100, -1) here, and the sentinel comparisons
        // that follow test for it in that form.
        chosenTile[2] = -1;


        print("Moving to Open Tile!");
        // above is zero, so the comparison further down tests chosenTile against the fighter's own
        // position.
        Vector3 above = new Vector3(0, 0, 0);
        turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;

        // The turn highlighter is hidden and the mover is marked as passable, presumably so its
        // own tile does not block its path.
        currentEntityController.youCanMoveOnMe = true;

        // The sentinel means no usable tile was found. The target is marked as failed and the
        // automatic turn is retried.
        if (chosenTile != new Vector3(-100f, -100f, -1f))
        {
            print("CHOSEN TILE: " + chosenTile.ToString());
        }

        else
        {
            // The X marker is shown only for a party member under manual control that is not
            // summoned.
            if (!currentEntityController.usingAutoButton && Tracker.ST.partyController.partyMembers.Contains(currentEntity) && !currentEntityController.summoned)
            {
                GF.XMarkTarget(currentTarget.transform.position);
            }
            if (!failedTargets.Contains(currentTarget) && currentTarget != null)
            {
                failedTargets.Add(currentTarget);
            }
            tookTurnEndingAction = false;
            AutoTurnPhase1();
            return;
        }

        // Unity's Vector3 equality is approximate, so a tile within floating-point tolerance of
        // the current position counts as "already here".
        if (chosenTile != currentEntity.transform.position + above)
        {
            if (chosenTile == new Vector3(-100f, -100f, -1f))
            {
                print("Tile was invalid");
                attemptNum++;
                if (!Tracker.ST.partyController.partyMembers.Contains(currentEntity))
                {
                    print("Trying actions again");
                    if (!failedTargets.Contains(currentTarget) && currentTarget != null)
                    {
                        failedTargets.Add(currentTarget);
                    }
                    AutoTurnPhase1();
                }
                else
                {
                    currentEntityController.onAuto = false;
                }
                ToggleButtons(true);
                return;
            }
            // Only X and Y are passed on. The walk itself is queued by GoToLocation, and its
            // result is read from movementList below.
            currentEntityController.GoToLocation(false, chosenTile.x, chosenTile.y);
        }

        else
        {
            print("This is the tile I am already on.");

            // Both branches end the turn the same way. attemptNum only changes which log line is
            // printed first.
            if (attemptNum >= 12)
            {
                print("Setting END CONDITIONS MET to True C");
                if (turnEndAssesser != null)
                {
                    StopCoroutine(turnEndAssesser);
                }
                assessingTurnEnd = false;
                turnEndAssesser = TurnEndAssesser();
                endConditionsMet = true;
                combatAbilities.executingAbilityOrSpell = false;
                forceEnd = true;
                StartCoroutine(turnEndAssesser);
                return;
            }
            else
            {
                print("attempts below 12 but going to end anyways.");
            }

            print("Setting END CONDITIONS MET to True C");
            if (turnEndAssesser != null)
            {
                StopCoroutine(turnEndAssesser);
            }
            assessingTurnEnd = false;
            turnEndAssesser = TurnEndAssesser();
            endConditionsMet = true;
            combatAbilities.executingAbilityOrSpell = false;
            forceEnd = true;
            StartCoroutine(turnEndAssesser);
            return;
        }

        // Once a move has been requested, every fighter's myBuffer object is hidden.
        foreach (GameObject entity in allEntitiesList)
        {
            entity.GetComponent<EntityStats>().myBuffer.SetActive(false);
        }

        // A non-empty movementList counts as a successful move. The action is put back into
        // actionList so it can run after the walk.
        if (currentEntityController.movementList.Count > 0)
        {
            foundValidTarget = true;
            needToMove = false;
            if (!actionList.Contains(currentActionName))
            {
                actionList.Add(currentActionName);
            }
            // This is only a diagnostic for an action the fighter does not normally have. Nothing
            // else changes.
            if (!currentEntityStats.potentialActions.Contains(currentActionName))
            {
                print("+++++++ This Action Did Not Previously Exist For This Entity +++++++");
            }
            print("Added " + currentActionName + " back ]]]]]]]]]]]]]]]]]]]]]]]]]] Moving to Open Tile");
        }

        else
        {

            // No path was produced, so the current target is given up and SelectTarget chooses
            // another. Its choice is read back from currentTarget.
            print("#2 I cannot reach my target and Need To Move == " + needToMove.ToString());
            print("#2 My moveLimit is:" + currentEntityController.moveLimit.ToString());
            if (!failedTargets.Contains(currentTarget) && currentTarget != null)
            {
                print("Removing failed target");
                failedTargets.Add(currentTarget);
            }
            else if (failedTargets.Contains(currentTarget))
            {
                print("failedTargets list target already contained this: " + currentTarget.name);
                if (currentTarget == null)
                {
                    print("Current Target is null #1");
                }
            }
            else if (currentTarget == null)
            {
                print("Current Target is null #2");
            }
            print("Attempt #: " + attemptNum.ToString());
            SelectTarget();

            if (currentTarget == null || currentTarget == currentEntity)
            {
                print("No valid entities within range could be found: Could Not Move");
                actionList.Remove(currentActionName);
                failedToCompleteAnAction = true;
                cannotReachTarget = true;
                if (skippedAutoPhase1)
                {
                    AutoTurnPhase1();
                    return;
                }
                else
                {
                    print("Could not attack, and also did not do AutoTurnPhase 1");
                    // A hero that fails here loses both Auto flags and gets activeAbilityName
                    // "FailedAuto". AutoTurnPhase1 is not retried.
                    if (heroesList.Contains(currentEntity))
                    {
                        print("Turning off Auto for hero");
                        activeAbilityName = "FailedAuto";
                        currentEntityController.usingAutoButton = false;
                        currentEntityController.onAuto = false;
                    }
                }
            }
            else
            {
                print("I have a target");
                // The new target is checked for range from the current position, and
                // DetermineMoveNeed refreshes needToMove before PerformAction runs.
                IsMyTargetInRange(currentEntity.transform.position, currentTarget);
                DetermineMoveNeed();
                PerformAction();
            }

        }
    }
    /// <summary>
    /// Returns a starting position for a fighter and overwrites the shared currentEntityStats field
    /// with that fighter's stats as a side effect. For the "Random" style the returned spot comes
    /// from SetRandomLocation. For "Set" it is fixed at (-10, 0, -1), and the real start is kept in
    /// combatStartPosition. Any other style returns placementLocation unchanged.
    /// </summary>
    public Vector3 GatherFormationInfo(CombatController entityToPlace)
    {
        currentEntityStats = entityToPlace.entityStats;
        EntityStats.NaturalFormationType entryStyle = currentEntityStats.m_FormationType;

        if (entityToPlace.featController != null)
        {
            // entryStyle was copied before this call because enums are value types, so a preLoad
            // trait that changes m_FormationType does not affect this placement.
            entityToPlace.featController.RunTraits("preLoad", "SendMessage");
        }

        print("Entry Style for " + entityToPlace.name + ": " + entryStyle.ToString());

        // The enum is compared by its name string, so renaming the enum members would change which
        // branch is taken.
        if (entryStyle.ToString() == "Random")
        {
            if (!Tracker.ST.gameVariables.ambushed)
            {
                // A fighter counts as an ally only if it has a feat controller with a non-empty
                // prefab name that is listed in the ally roster. Every other fighter uses the
                // enemy spots.
                if (entityToPlace.featController != null && generateMonsterRoster.allyRoster.Contains(currentEntityStats.entityController.combatController.featController.myPrefabName) && currentEntityStats.entityController.combatController.featController.myPrefabName != "")
                {
                    print("Using Ally Spots for: " + entityToPlace.name);
                    return SetRandomLocation(entityToPlace.gameObject, allySpots);
                }
                else
                {
                    print("Using Enemy Spots for: " + entityToPlace.name);
                    return SetRandomLocation(entityToPlace.gameObject, allSpotsTile);
                }
            }
            else
            {
                // When ambushed, every fighter, allied or not, draws from the ambushed line spots.
                return SetRandomLocation(entityToPlace.gameObject, ambushedLineSpotsTile);
            }
        }
        else if (entryStyle.ToString() == "Set")
        {
            // A party member's start comes from formationPositions at its hero's formationIndex,
            // with Z set to -1 to match the fighter plane.
            if (Tracker.ST.partyController.partyMembers.Contains(entityToPlace.gameObject))
            {
                Vector2Int positionFormationData = Tracker.ST.gameVariables.formationPositions[entityToPlace.entityStats.heroBase.formationIndex];
                entityToPlace.combatStartPosition = new Vector3(positionFormationData[0], positionFormationData[1], -1);
            }
            else
            {
                placementLocation = entityToPlace.combatStartPosition;
            }
            // For a party member placementLocation is not reassigned above, so this X is taken
            // from whatever placementLocation held before.
            placementLocationX = placementLocation.x;
            placementLocationY = 0;
            print(placementLocation);
            placementLocation = new Vector3(-10f, placementLocationY, -1);
            return placementLocation;
        }
        else
        {
            return placementLocation;
        }
    }
    #endregion

    #region MethodsMain

    /// <summary>
    /// Ends combat when every starting hero is dead, incapacitated or fled, or when enemiesList is
    /// empty. roundOverPreEmpt suppresses the check entirely.
    /// </summary>
    public void DetectBattleEnd()
    {
        if (roundOverPreEmpt)
        {
            return;
        }
        print("Detecting End of Combat ************************************************************************************[][[]][[]][][[][][]");
        int numOfHeroesRemaining = 0;
        // Counts membership in the dead list and the fled list separately, so a hero found in both
        // adds 2.
        for (int i = 0; i < tempHeroesList.Count; i++)
        {
            if (deadHeroesList.Contains(tempHeroesList[i]))
            {
                numOfHeroesRemaining += 1;
            }
            if (fledHeroesList.Contains(tempHeroesList[i]))
            {
                numOfHeroesRemaining += 1;
            }
        }

        int numberOfHeroesAccountedFor = 0;
        bool combatEndedViaFlee = false;
        // Each entity counts at most once, checked in order dead, then incapacitated, then fled.
        // Only party members count.
        for (int i = 0; i < allEntitiesList.Count; i++)
        {
            if (deadHeroesList.Contains(allEntitiesList[i]) && partyController.partyMembers.Contains(allEntitiesList[i]))
            {
                numberOfHeroesAccountedFor += 1;
            }
            else if (incapacitatedHeroesList.Contains(allEntitiesList[i]) && partyController.partyMembers.Contains(allEntitiesList[i]))
            {
                numberOfHeroesAccountedFor += 1;
            }
            else if (fledHeroesList.Contains(allEntitiesList[i]) && partyController.partyMembers.Contains(allEntitiesList[i]))
            {
                combatEndedViaFlee = true;
                numberOfHeroesAccountedFor += 1;
            }
        }
        print("Heroes Accounted For: " + numberOfHeroesAccountedFor.ToString());

        if (numberOfHeroesAccountedFor == heroesAtStart)
        {
            print("All heroes at start accounted for");
            Tracker.ST.gameVariables.justFled = combatEndedViaFlee;
            // Example: with heroesAtStart 3, two dead and one incapacitated hero, and none of them
            // in tempHeroesList, the test is 3 == 2 - 0 + 1, so allDied is set.
            if (heroesAtStart == deadHeroesList.Count - numOfHeroesRemaining + incapacitatedHeroesList.Count)
            {
                print("All heroes have been defeated!");
                messageQueuer.logBook.Add("All heroes have been defeated!");
                Tracker.ST.gameVariables.allDied = true;
            }
            StartCoroutine(CombatResolution());
        }
        else if (enemiesList.Count < 1)
        {
            print("Battle is OVER!!!!");
            StartCoroutine(CombatResolution());
        }

    }

    /// <summary>
    /// Spends the current fighter's actions and advances entityCycleNum only when none are left.
    /// </summary>
    public void IncreaseCycleNum()
    {
        print("*** Increasing Cycle Number ****");
        previousCycleNum = entityCycleNum;

        int numofFrostbites = 0;
        if (currentEntityController)
        {
            if (currentEntityStats)
            {
                // Each non-null "chilled" effect (case-sensitive substring match) on a non-boss
                // costs one extra action.
                for (int i = currentEntityStats.statChange.Count - 1; i > -1; i--)
                {
                    if (currentEntityStats.statChange[i] != null && currentEntityStats.statChange[i].SB.effectName.Contains("chilled") && !currentEntityStats.isBoss)
                    {
                        numofFrostbites += 1;
                    }
                }
            }
            // Example: 2 actions left with one chilled effect gives 2 - (1 + 1) = 0, so the turn
            // passes on. With no current controller nothing is spent and the index advances.
            currentEntityController.numberOfActionsLeft -= (1 + numofFrostbites);
        }
        if (currentEntityController && currentEntityController.numberOfActionsLeft > 0)
        {
            return;
        }
        else
        {
            // The index wraps after the last entry. For example, with 5 fighters index 4 becomes
            // 0, and that wrap adds one to roundsPassed.
            if (entityCycleNum < allEntitiesList.Count - 1)
            {
                entityCycleNum += 1;
            }
            else
            {
                entityCycleNum = 0;
            }
            if (entityCycleNum == 0)
            {
                roundsPassed += 1;
            }
        }
    }
    /// <summary>
    /// Moves the fighter at entityCycleNum so that the next living fighter acts first. The fighter
    /// is also added to delayTurnList.
    /// </summary>
    public void ChangeEntityNum(GameObject entityToMove, int amountToDelay)
    {
        delayTurnList.Add(entityToMove);

        // 9999 marks "no position found yet".
        int placeIndex = 9999;
        int deadPlaceIndex = 9999;
        int currentCycleNum = entityCycleNum;

        // Searches forward from the current slot, and then from 0, for the first living fighter
        // other than currentEntity.
        for (int i = entityCycleNum; i < allEntitiesList.Count; i++)
        {
            if (allCombatController[i].isDead == false)
            {
                if (allEntitiesList[i] != currentEntity)
                {
                    placeIndex = i;
                    break;
                }
            }
        }



        if (placeIndex == 9999)
        {
            for (int i = 0; i < allEntitiesList.Count; i++)
            {
                if (allCombatController[i].isDead == false)
                {
                    if (allEntitiesList[i] != currentEntity)
                    {
                        placeIndex = i;
                        break;
                    }
                }
            }
        }

        print("Place Index: " + placeIndex);

        bool reAddNeeded = false;
        GameObject removedOBJ = null;
        print("Current Cycle Num: " + entityCycleNum.ToString());
        // All three lists are changed together so that index i still refers to the same fighter in
        // each.
        allEntitiesList.RemoveAt(entityCycleNum);
        allCombatController.RemoveAt(entityCycleNum);
        allEntityStats.RemoveAt(entityCycleNum);

        // When the search wrapped around, the first living fighter in the shortened list is pulled
        // out and later appended at the end.
        if (currentCycleNum > placeIndex)
        {
            for (int i = 0; i < allEntitiesList.Count; i++)
            {
                if (allCombatController[i].isDead == false)
                {
                    deadPlaceIndex = i;
                    break;
                }
            }
        }



        print("Dead Place Index: " + deadPlaceIndex);
        if (deadPlaceIndex != 9999)
        {
            reAddNeeded = true;
            removedOBJ = allEntitiesList[deadPlaceIndex];
            allEntitiesList.RemoveAt(deadPlaceIndex);
            allCombatController.RemoveAt(deadPlaceIndex);
            allEntityStats.RemoveAt(deadPlaceIndex);
        }
        // Example: with [A,B,C,D], B current at index 1 and all alive, placeIndex is 2. Removing B
        // gives [A,C,D], and inserting B at 2 gives [A,C,B,D].
        allEntitiesList.Insert(placeIndex, entityToMove);
        allCombatController.Insert(placeIndex, entityToMove.GetComponent<CombatController>());
        allEntityStats.Insert(placeIndex, entityToMove.GetComponent<EntityStats>());


        print("New Place Index: " + placeIndex);

        if (reAddNeeded)
        {
            allEntitiesList.Add(removedOBJ);
            allCombatController.Add(removedOBJ.GetComponent<CombatController>());
            allEntityStats.Add(removedOBJ.GetComponent<EntityStats>());

            print("Old Zero Character: " + removedOBJ.name);
        }

        print("Current Character: " + currentEntity.name);
        // entityCycleNum is not changed, so it now points at the fighter that moved up into this
        // slot.
        print("Current List Character: " + allEntitiesList[entityCycleNum].name);

    }

    #endregion
}
