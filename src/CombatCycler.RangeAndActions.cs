/*
 * Runs the acting entity's turn inside the combat cycler. The range and line-of-sight checks write
 * shared fields such as isTargetInRange, doIHaveLineOfSight, maxRange and lastDistanceChecked.
 * PerformAction later reads these to choose between moving, using a move or stationary ability,
 * attacking, or giving up on the target. When it gives up and no further retry is allowed, it
 * restarts the TurnEndAssesser coroutine to force the turn to end. The other methods lay out
 * turn-order icons, gate the turn buttons and mana checks, move the torch and apply ward tiles,
 * and keep the floating health sliders in step with the entities. The ward methods index allWards,
 * wardCarrier and wardControllers with the same index, so those lists must stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Slider = UnityEngine.UI.Slider;


public partial class CombatCycler : MonoBehaviour
{
    /// <summary>
    /// Measures flat 2D distance, because the Vector3 values convert to Vector2 and drop z. The
    /// maximum is exclusive and the minimum inclusive, and a distance of exactly 0 always counts as
    /// in range. Example: with tempMaxRange 1, modRange 0 and tempMinRange 0, maxRange is 1.89. A
    /// neighbour at 1 or a diagonal at about 1.41 is then in range, while a tile two steps away is
    /// not. The result is also stored in isTargetInRange for later checks.
    /// </summary>
    public bool IsMyTargetInRange(Vector3 testFromPos, GameObject thisTarget)
    {
        print($"*************************Checking If Target Is In Range******************************");
        print("This Target: " + thisTarget);
        Vector3 lookerPos = testFromPos;
        Vector3 testPos = thisTarget.transform.position;
        Vector3 maxAndMinEquation = Vector3.zero;
        var bonusBoost = 0f;

        maxRange = tempMaxRange + 0.89f + bonusBoost;
   
        // The entity's modRange bonus extends only non-spell ranges, so a spell uses only its base
        // range plus the 0.89 margin.
        if (!castingSpell)
        {
            maxRange += currentEntityStats.modRange;
        }


        minRange = tempMinRange;
        float myDist = Vector2.Distance(lookerPos, testPos);
        lastDistanceChecked = myDist;

        if ((myDist < maxRange && myDist >= minRange) || myDist == 0)
        {
            isTargetInRange = true;
        }
        else
        {
            isTargetInRange = false;
        }

        print("TARGET IN RANGE: " + isTargetInRange);
        return isTargetInRange;
    }
    
    /// <summary>
    /// When doINeedLineOfSight is false this returns true at once and leaves the doIHaveLineOfSight
    /// field unchanged.
    /// </summary>
    public bool DoIHaveLineOfSight(GameObject looker, Vector3 lookerPos, GameObject target, Vector3 targetPos, bool ignoreThis = false)
    {
        print($"*************************Checking Line Of Sight******************************");
        if (!doINeedLineOfSight) { return true; }
        // Both ends are rounded to whole tile coordinates on z = 0, so the line runs from tile
        // centre to tile centre whatever the sprite offsets are.
        Vector3 lookerPos2 = new Vector3Int(Mathf.RoundToInt(lookerPos.x), Mathf.RoundToInt(lookerPos.y), 0);
        Vector3 testPos2 = new Vector3Int(Mathf.RoundToInt(targetPos.x), Mathf.RoundToInt(targetPos.y ), 0);
        // The entity buffers, and the target's own buffer, are switched off before the linecast so
        // they are inactive while the cast tests attackMask.
        combatAbilities.DisableAllEntityBuffers(false);
        target.GetComponent<EntityStats>()
            .myBuffer
            .SetActive(false);
        // Any collider on attackMask between the two tiles counts as blocking the line.
        RaycastHit2D lndOfSight = Physics2D.Linecast(lookerPos2, testPos2, currentEC.attackMask);

        // With ignoreThis set, the buffers are still switched off and the cast still runs, but the
        // answer is forced to true.
        if (ignoreThis == true) 
        {
            doIHaveLineOfSight = true;
           
            return true;
        }

        if (lndOfSight.collider == null)
        {
            doIHaveLineOfSight = true;
        }

        if (lndOfSight.collider != null)
        {
            doIHaveLineOfSight = false;
        }
        
        print("TARGET IN LOS: " + doIHaveLineOfSight);
        return doIHaveLineOfSight;
    }


    /// <summary>
    /// Branches are tried in a fixed order: plain movement, then move or stationary abilities, then
    /// attacks. Only if all of these fall through does it mark the target as failed and decide
    /// between retrying and ending the turn. Each successful branch returns at once.
    /// </summary>
    public void PerformAction()
    {
        print($"*************************Performing Action******************************");
        // Set before any branch, so it stays true even when no action succeeds.
        attemptedAnAction = true;
       
        if (needToMove == true && needToUseMoveAbility == false)
        {
            print("Attempting to actually MOVE");
            PrepareToMoveToTarget();
            MoveToOpenTile();
            return;
        }

        #region  MOVE ABILITIES
        if (needToUseMoveAbility == true || needToUseStationaryAbility == true)
        {
            print("Using a Move Ability");
            
            if (currentTarget == null)
            {
                print("Tried to Use a Move Ability, but had no target");
                AutoTurnPhase1();
                return;
            }
            tookTurnEndingAction = true;
            if (!actionList.Contains(currentActionName)) { print("Added " + currentActionName + " back ]]]]]]]]]]]]]]]]]]]]]]]]]]"); }
           print("Resetting Active Ability Name");
           print("Active: " + activeAbilityName);
           print("Ability: " + abilityActionName);
           // Clears activeAbilityName only when it matches the ability about to fire.
           if (activeAbilityName == abilityActionName) { activeAbilityName = ""; }
           
            // The ability is looked up and run by its name, with the acting entity's stats.
            combatAbilities.callAbilityFunction(abilityActionName, currentEntityStats);
            
            return;
        }
        #endregion

        #region  ---------------------------------- ATTACK ABILITIES OR BASH ATTACK ----------------------------------------
        // An attack needs a target that has not already failed, no pending move, and a non-empty
        // potentialTargets list. Line of sight comes from the last DoIHaveLineOfSight result, so
        // that check must run before this.
        if (makeAttack == true && needToMove == false && currentTarget != null && !failedTargets.Contains(currentTarget) &&
            potentialTargets.Count > 0)
        {
            if (doIHaveLineOfSight == true || doINeedLineOfSight == false)
            {
                print("Making attack in Perform Action");
                if (needToUseAttackAbility == false)
                {
                    print("Not an Ability");
                    // A plain attack is started through the target's CombatController rather than
                    // the attacker's.
                    currentTarget.GetComponent<CombatController>().MakeAnAttack();
                    currentEntityController.SubForMouseButtonUp();
                    return;
                }
                
                //ATTACK ABILITIES 
                print("Using Attack Ability");
                if (currentTarget == null)
                {
                    print("Tried to Use an Attack Ability, but had no target");
                    AutoTurnPhase1();
                    return;
                }

                // Marked before the ability call, so the turn-ending flag is set even if the
                // ability itself does nothing.
                tookTurnEndingAction = true;
                if (!actionList.Contains(currentActionName)) { print("Added " + currentActionName + " back ]]]]]]]]]]]]]]]]]]]]]]]]]]"); }
                combatAbilities.callAbilityFunction(abilityActionName, currentEntityStats);
                
                return;
            }
        }
            #endregion
            
        print("I thought I could initiate an attack but I cannot");
        print("makeAttack: " + makeAttack);
        print("needTomove: " + needToMove);
        print("potentialTargets Count: " + potentialTargets.Count);
        print("doIHaveLineOfSight: " + doIHaveLineOfSight);
        print("doINeedLineOfSight: " + doINeedLineOfSight); 
        
        // Adds the target only once and skips null, so failedTargets holds no duplicates.
        if (!failedTargets.Contains(currentTarget) && currentTarget != null){ failedTargets.Add(currentTarget); }
        
        tryAttackingAnotherTarget = true;
        
        
        for (int i = 0; i < failedTargets.Count; i++)
        {
            
           print("Failed Targets: " + failedTargets[i]);
            
        }

        for (int i = 0; i < potentialTargets.Count; i++)
        {
            print("Potential Targets: " + potentialTargets[i]);
        }

        // Compares counts only. For example, with three potential targets and three failed ones,
        // no retry is left and the turn is forced to end.
        if (failedTargets.Count >= potentialTargets.Count)
        {
            
            print("Setting MET END CONDITIONS to true A");
            // Any running assesser is stopped and a new TurnEndAssesser enumerator is made,
            // because a stopped or finished C# iterator does not start again from its beginning.
            if (turnEndAssesser != null) { StopCoroutine(turnEndAssesser); }
            assessingTurnEnd = false;
            turnEndAssesser = TurnEndAssesser();
            endConditionsMet = true;
            combatAbilities.executingAbilityOrSpell = false;
            forceEnd = true;
            StartCoroutine(turnEndAssesser); 
            return;
        }

        if (currentTarget != null)
        {
            AutoTurnPhase1();
            return;
        }

        // attemptNum is only read here. Below 12, another auto-turn pass is tried; from 12 on, the
        // turn is forced to end as above.
        if (attemptNum < 12)
        {
            AutoTurnPhase1();
            return;
        }

        print(assessingTurnEnd);
        if (turnEndAssesser != null) { StopCoroutine(turnEndAssesser); }
        assessingTurnEnd = false;
        turnEndAssesser = TurnEndAssesser(); 
        endConditionsMet = true;
        combatAbilities.executingAbilityOrSpell = false;
        forceEnd = true;
        StartCoroutine(turnEndAssesser);
        print("Failed TOO MANY conditions");
    }

    /// <summary>
    /// turnInProcessOfEnding is set here and never cleared here, so a second call while the flag is
    /// set exits at once. Death is checked both before and after the wait, so a unit killed during
    /// the delay does not start the next cycle.
    /// </summary>
    public IEnumerator WaitBeforeCycle(float timeToWait, CombatController thisCC)
    {
        if (turnInProcessOfEnding == true) { yield break; }

        if (thisCC.isDead) { yield break; }
        turnInProcessOfEnding = true;
        
        uiController.skipTurnButton.SetActive(false);
        uiController.fleeButton.SetActive(false);
        uiController.autoTurnButton.SetActive(false);
        uiController.movementDisplay.SetActive(false);
        yield return new WaitForSeconds(timeToWait);
        if (thisCC.isDead) { yield break; }
        
        currentEntityController.anim.SetBool(Tracker.ST.gameVariables.taunt, false);
        print("Made it past wait time");
        currentEntityController.ToggleStanceOn();

        if (currentEntityController != null) { currentEntityController.enabled = false; }

        print("cyclTurn at 9");
        // The new CycleTurn enumerator is stored in combatCycler so other code can reach the
        // running cycle.
        combatCycler = CycleTurn(); 
        StartCoroutine(combatCycler);
    }

    /// <summary>
    /// Acts only for the entity whose turn it is. Buffers are on while FindAccessable searches from
    /// the rounded tile, using the entity's moveMask and moveLimit. StartCoroutine runs
    /// ShowAvailableMoves up to its first yield before the buffers are switched off again.
    /// </summary>
    public void AssessAvailablePositions(CombatController cC, int moveCountOffset)
    {
        // assess available positions
        if (cC != currentEntityController) { return; }
        print("FROM 2: " + cC.name);
        showAvailableMoves = true;
        combatAbilities.EnableEntityBuffers(true, true, false);
        availableMoves = combatAbilities.FindAccessable(cC.entityStats, cC.entityController.moveMask, cC.moveLimit, 
            new Vector2Int(Mathf.RoundToInt(cC.transform.position.x),Mathf.RoundToInt(cC.transform.position.y)));
        StartCoroutine(combatAbilities.ShowAvailableMoves(cC,moveCountOffset));
        combatAbilities.DisableAllEntityBuffers(false);
        
    }

    public void PopulateTurnOrderIcons()
    {
        // Every icon except sibling 0, the template, is removed. Unity's Destroy takes effect at
        // the end of the frame, so the loop over the children is not disturbed.
        foreach (Transform child in uiController.turnOrderHolder)
        {
            if (child.GetSiblingIndex() != 0)
            {
                Destroy(child.gameObject);
            }
        }

        if (Tracker.ST.database.onApple)
        {
            // On Apple devices with a safe-area inset, the holder is reset to scale 1 before
            // anything is measured. Without this, spacing would be taken at the previous shrunken
            // scale.
            if (Screen.safeArea.y > 1f)
            {
                Tracker.ST.uiController.turnOrderHolder.localScale = Vector3.one;
            }
        }
      
        GameObject turnOrderIcon = uiController.turnOrderFrame.gameObject;
        // This is the vertical gap between the frame's children 1 and 2, that is |y1 − y2|. It is
        // reused as the horizontal step between icons.
        var distanceNextIcon = Vector2.Distance(turnOrderIcon.transform.GetChild(1).transform.position, new Vector2(turnOrderIcon.transform.GetChild(1).transform.position.x,
            turnOrderIcon.transform.GetChild(2).transform.position.y));
        Vector3 mySpot = uiController.turnOrderFrame.transform.position;
        GameObject firstObj = null;
        GameObject lastObj = null;
        int count = 1;
        // allEntitiesList and allCombatController are indexed together, so their orders must
        // match. Dead entities get no icon, but their index is still used as the icon's name.
        for (int i = 0; i < allEntitiesList.Count; i++)
        {
            if (allCombatController[i].isDead == false)
            {
                GameObject tOobj = Instantiate(uiController.turnOrderFrame, Vector3.zero, Quaternion.identity);
                tOobj.transform.SetParent(uiController.turnOrderHolder, true);
                tOobj.transform.position = mySpot;
                tOobj.name = i.ToString();
                tOobj.transform.localScale = uiController.turnOrderHolder.transform.localScale;
                RectTransform thisRT = tOobj.GetComponent<RectTransform>();
                tOobj.SetActive(true);
                mySpot[0] = mySpot.x + distanceNextIcon;
                
                // Entities with brute above 1.25 get a tinted copy of the icon material using
                // HSV2. Those above 1.0 use HSV. The rest keep the plain sprite.
                if (allCombatController[i].brute > 1.25f)
                {
                   var myImg = tOobj.transform.GetChild(0).GetComponent<Image>();
                   Material icnoMAt = new Material(Tracker.ST.gameVariables.combatIconMat);
                   myImg.material = icnoMAt;
                   myImg.sprite = allEntitiesList[i].GetComponent<EntityController>().mySprites[0];
                   myImg.material.SetFloat(Tracker.ST.gameVariables.bruteH, allCombatController[i].HSV2[0]);
                   myImg.material.SetFloat(Tracker.ST.gameVariables.bruteS, allCombatController[i].HSV2[1]);
                   myImg.material.SetFloat(Tracker.ST.gameVariables.bruteV, allCombatController[i].HSV2[2]);
                   
                }
                else if (allCombatController[i].brute > 1.0f)
                {
                    var myImg = tOobj.transform.GetChild(0).GetComponent<Image>();
                    var icnoMAt = new Material(Tracker.ST.gameVariables.combatIconMat);
                    myImg.material = icnoMAt;
                    myImg.sprite = allEntitiesList[i].GetComponent<EntityController>().mySprites[0];
                    myImg.material.SetFloat(Tracker.ST.gameVariables.bruteH, allCombatController[i].HSV[0]);
                    myImg.material.SetFloat(Tracker.ST.gameVariables.bruteS, allCombatController[i].HSV[1]);
                    myImg.material.SetFloat(Tracker.ST.gameVariables.bruteV, allCombatController[i].HSV[2]);
                    
                }
                else
                {
                    tOobj.transform.GetChild(0).GetComponent<Image>().sprite =
                        allEntitiesList[i].GetComponent<EntityController>().mySprites[0];
                }

                // The icon of the entity whose turn it is takes the holder's frame sprite as its
                // highlight.
                if (entityCycleNum == i)
                {
                    tOobj.GetComponent<Image>().sprite =
                        uiController.turnOrderHolder.GetComponent<Image>().sprite;
                }

                var  offScreen = tOobj.transform.GetChild(0).transform;
                // The portrait is scaled by iconSize times brute, so larger units show larger
                // icons.
                offScreen.transform.localScale = new Vector3(allCombatController[i].entityStats.iconSize * allCombatController[i].brute,allCombatController[i].entityStats.iconSize * allCombatController[i].brute,1f);
                Tracker.ST.buttonHighlighter.SetPivot(thisRT, new Vector2(0.5f,0.5f));
                if (firstObj == null) { firstObj = tOobj; }
                // count starts at 1, so after the loop it is the number of living icons plus one.
                count++;
                lastObj = tOobj;

            }
        }

        mySpot = uiController.turnOrderFrame.transform.position;
        if (Tracker.ST.database.onApple)
        {
            if (Screen.safeArea.y > 1f)
            {
              float maxVar = .85f;
              if (count > 13)
              {
                  // The icons shrink once count passes 13. For example, count 15 gives 0.85 −
                  // 0.036 × 2 = 0.778, and count 13 or less keeps 0.85.
                  maxVar = .85f - (0.036f *Mathf.Clamp(count-13,0, 99));
              }
              Tracker.ST.uiController.turnOrderHolder.localScale = new Vector3( maxVar,maxVar, 1f);
              float distanceFirstLast = Mathf.Abs(firstObj.transform.position.x - lastObj.transform.position.x);
                // Starts from the x of the uiController child one index past the frame's sibling
                // index. It then moves left by half the first-to-last span and right by two icon
                // steps.
                mySpot[0] = uiController.transform.GetChild(uiController.turnOrderFrame.transform.GetSiblingIndex()+1).transform.position.x;
                mySpot[0] = mySpot.x - distanceFirstLast / 2f + distanceNextIcon * 2f;
            }
            else
            {
                // Centres the row on the screen. For example, width 1920, 10 living entities,
                // spacing 60 and canvasScale and dpi both 1 give 960 − 300 − 32 = 628.
                mySpot[0] = Screen.width / 2f - allLivingEntitiesList.Count * distanceNextIcon /2f -
                            32f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiSlider.value;
            }
        }
        else
        {
            mySpot[0] = Screen.width / 2f - allLivingEntitiesList.Count * distanceNextIcon /2f -
                        32f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiSlider.value;
        }


        uiController.turnOrderHolder.position = mySpot;
        print("Populated Turn Order Icons");
    }
    
    
    /// <summary>
    /// Only the first occurrence of the combatLight template is removed from listOfLights. The
    /// inactive copy sits at attachTo's origin and is kept in both listOfLights and dummyLightObj.
    /// </summary>
    public void CreateDummyLight(GameObject attachTo)
    {
    
        if (listOfLights.Contains(combatLight))
        {
            listOfLights.RemoveAt(listOfLights.IndexOf(combatLight));
        }
        
        var light = Instantiate(combatLight, Vector3.zero, Quaternion.identity);
        light.gameObject.SetActive(false);
        light.transform.SetParent(attachTo.transform);
        light.transform.localPosition = Vector3.zero;
        listOfLights.Add(light);
        dummyLightObj = light.gameObject;
    }
    
    public IEnumerator DestroyViewBlocker()
    {
        // A short delay before the loading screen is hidden.
        yield return new WaitForSeconds(0.01f);
       uiController.loadingScreen.SetActive(false);
    }

    public void SetUpFillingTargets()
    {
        print("Set Up Filling Targets");
        potentialTargets.Clear();

        // Heroes become the targets only when the current entity is in enemiesList. Any other
        // entity, including one in neither list, targets monsters.
        if (enemiesList.Contains(currentEntity))
        {
            whoToTarget = "Heroes";
            targetList = heroesList;
        }
        else
        {
            whoToTarget = "Monsters";
            targetList = enemiesList;
        }
        FillPotentialTargets(whoToTarget);
    }

    /// <summary>
    /// Bosses always pass. Otherwise the entity needs at least the Parser-computed cost. For
    /// example, 10 MP against a cost of 12 fails.
    /// </summary>
    public bool TestIfAbilityCanBeUsed(string actionName)
    {
        if (currentEntityStats.totalManaPoints >=
            Parser.GetAbilityCost(currentEntityStats, currentEntityStats.skillsHolder.myAbilities, actionName, currentEntityStats.isMonster) || currentEntityStats.isBoss)
        {
            print("I have enough MP!");
            return true;
        }

        print("I do NOT have enough MP!");
        return false;
    }
    
    public bool TestIfSpellCanBeUsed(string actionName)
    {
        // Same rule as abilities, but freeMagic also lets the spell through regardless of cost.
        if (currentEntityStats.totalManaPoints >= Parser.GetSpellCost(currentEntityStats, currentEntityStats.skillsHolder.mySpells, actionName, currentEntityStats.isMonster) || currentEntityStats.freeMagic || currentEntityStats.isBoss)
        {
            print("I have enough MP!");
            return true;
        }

        print("I do NOT have enough MP!");
        return false;
    }

    public void ToggleButtons(bool enable)
    {
        // Buttons are never enabled for entities outside heroesList.
        if (heroesList.Contains(currentEntity) == false) { enable = false; }
        uiController.skipTurnButton.SetActive(enable);
        uiController.autoTurnButton.SetActive(enable);
        uiController.movementDisplay.SetActive(enable);
        uiController.combatSummonButton.gameObject.SetActive(enable);

        var spellOrActionUsed = false;
        for (int i = 0; i < currentEntityStats.skillsHolder.mySpells.Count; i++)
        {
            if (currentEntityStats.skillsHolder.mySpells[i].usedThisTurn == true) { spellOrActionUsed = true; }
        }

        for (int i = 0; i < currentEntityStats.skillsHolder.myAbilities.Count; i++)
        {
            if (currentEntityStats.skillsHolder.myAbilities[i].usedThisTurn == true) { spellOrActionUsed = true; }
        }

        // The steps after the first four SetActive calls can only turn buttons off. Delay stays
        // available only when nothing was cast or used, no move was made, and every action
        // remains. Summon disappears once anything is used or moved, or when combat teleportation
        // is off.
        if (spellOrActionUsed || moved) 
        {
            uiController.delayTurnButton.SetActive(false); 
            uiController.combatSummonButton.gameObject.SetActive(false); 
        }
        else
        {
            uiController.delayTurnButton.SetActive(enable);
        }

        if (currentEntityController.numberOfActionsLeft != currentEntityStats.numberOfActions)
        {
            uiController.delayTurnButton.SetActive(false);
        }

        if (Tracker.ST.gameVariables.myVariables.combatTeleportation == false)
        {
            uiController.combatSummonButton.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Shifts the position one tile right while its tile type is one the entity avoids. For
    /// example, if (3,5) and (4,5) are avoided, starting at (3,5) returns (5,5). After 1000 steps
    /// it logs and returns wherever it stopped.
    /// </summary>
    public Vector3 TestValidityOfZero(CombatController cC, Vector3 zeroPos)
    {
        int safety = 1000;
        while (cC.entityController.avoidanceTiles.Contains(cC.entityController.CheckTileType(zeroPos)) && safety > 0)
        {
            zeroPos[0] = zeroPos[0] + 1;
            safety--;
            if (safety == 0)
            {
                Debug.Log("<color=red>Error: </color>Breakout 1");
            }
        }
        return zeroPos;
    }

    public void DropTorch()
    {
        print("Dropping Torch");
        // The torch is shown, offset slightly down, and unparented so it stays at its current spot
        // in the world.
        combatTorchImage.GetComponent<SpriteRenderer>().enabled = true;
        combatTorchImage.transform.localPosition = new Vector3(0f, -.22f, combatTorchImage.transform.localPosition.z);
        combatTorchImage.transform.GetChild(1).transform.localPosition = new Vector3(0f, -.22f, 0f);
        combatTorchImage.transform.SetParent(null);

        // Each ward whose name contains "Torch" now follows the dropped torch object. This relies
        // on wardCarrier and allWards sharing indices.
        for (int i = 0; i < Tracker.ST.wardMasterController.wardCarrier.Count; i++)
        {
            if (Tracker.ST.wardMasterController.allWards[i].name.Contains("Torch"))
            {
                Tracker.ST.wardMasterController.wardCarrier[i] = combatTorchImage.gameObject;
            }
        }
        Tracker.ST.wardMasterController.UpdateWardPositions();
    }

    public void PickUpTorch(Transform torchHolder)
    {
        print("Dropping Torch");
        // The torch is hidden and reparented to the holder. The torch wards then follow
        // currentEntity instead of the torch object.
        combatTorchImage.GetComponent<SpriteRenderer>().enabled = false;
        combatTorchImage.transform.SetParent(torchHolder);
        combatTorchImage.transform.localPosition = new Vector3(0f, 0f, combatTorchImage.transform.localPosition.z);
        combatTorchImage.transform.GetChild(1).transform.localPosition = new Vector3(0f, -.22f, 0f);

        for (int i = 0; i < Tracker.ST.wardMasterController.wardCarrier.Count; i++)
        {
            if (Tracker.ST.wardMasterController.allWards[i].name.Contains("Torch"))
            {
                Tracker.ST.wardMasterController.wardCarrier[i] = currentEntity;
            }
        }
        Tracker.ST.wardMasterController.UpdateWardPositions();
    }

    public void CheckWardimers()
    {
        print("Checking Ward Timers");
        for (int i = 0; i < Tracker.ST.wardMasterController.allWards.Count; i++)
        {
            // Only wards cast by the current entity count down, so each caster's wards age on that
            // caster's own turns.
            if (Tracker.ST.wardMasterController.wardControllers[i].caster != null && Tracker.ST.wardMasterController.wardControllers[i].caster == currentEntity)
            {
                Tracker.ST.wardMasterController.wardControllers[i].CycleDown();
            }
        }
    }

    public bool CheckForWardInteraction(EntityController entityC)
    {
        // The attacker and stacked-ward lists are cleared first, so queued hits from an earlier
        // check do not carry over into this one.
        combatCalculator.attackers.Clear();
        Tracker.ST.wardMasterController.abilityAttackers.Clear();
        Tracker.ST.wardMasterController.spellAttackers.Clear();
        Tracker.ST.wardMasterController.stackedWardSpells.Clear();
        Tracker.ST.wardMasterController.stackedWardAbilities.Clear();
        // Positions are truncated by an int cast, not rounded, so 2.9 becomes 2 and −0.5 becomes
        // 0.
        Vector3Int entityPos = new Vector3Int((int)entityC.transform.position.x, (int)entityC.transform.position.y, 0);
        for (int i = 0; i < Tracker.ST.wardMasterController.allWards.Count; i++)
        {
            print("Checking Ward: " + Tracker.ST.wardMasterController.allWards[i].name + " for " + entityC.name);
            string myTileType = "";
            // Ward tiles are looked up relative to the ward's carrier. For example, an entity at
            // (5,3) with the carrier at (4,3) checks tile (1,0).
            Vector3Int mLoc = entityPos - new Vector3Int((int)Tracker.ST.wardMasterController.wardCarrier[i].transform.position.x, (int)Tracker.ST.wardMasterController.wardCarrier[i].transform.position.y, 0);
            if (Tracker.ST.wardMasterController.allWards[i].GetTile(mLoc) != null)
            {
                print(entityC.name + " IS ON A WARD TILE at " + entityPos + " !!!!!!!!!!!!!!!!!!!!!!<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<!!!!!!!!!!!!!!!!!!!!!!");
                myTileType = Tracker.ST.wardMasterController.wardControllers[i].m_WardType.ToString();
                // The effect applies if the entity avoids this ward type, or if the type is one of
                // Poison, Fire, ArmorRating, ResistMagic or Slow.
                if ((entityC.avoidanceTypes.Contains(myTileType) || myTileType == "Poison" || myTileType == "Fire" || myTileType == "ArmorRating" || myTileType == "ResistMagic" || myTileType == "Slow") && (myTileType != null && myTileType != ""))
                {
                    print(myTileType);
                    // During initialization, the ward tiles the entity starts on are also recorded
                    // in startingWards.
                    if (initializing == true) { Tracker.ST.wardMasterController.startingWards.Add(Tracker.ST.wardMasterController.wardControllers[i].wardTiles); }
                    Tracker.ST.wardMasterController.wardControllers[i].EnactEffect(entityC.combatController);
                }
            }
            else
            {
                // Off this ward's tiles, any stat change that requires a ward with this ward's
                // name is reverted.
                for (int ii = 0; ii < entityC.entityStats.statChange.Count; ii++)
                {
                    if (entityC.entityStats.statChange[ii] != null && entityC.entityStats.statChange[ii].requiresWard != null && entityC.entityStats.statChange[ii].requiresWard.name == Tracker.ST.wardMasterController.allWards[i].name)
                    {
                        entityC.entityStats.statChange[ii].ReturnStatsToNormal();
                    }
                }
            }
        }
        // Queued ward hits are resolved together after every ward has been checked.
        if (Tracker.ST.wardMasterController.stackedWardSpells.Count > 0 || Tracker.ST.wardMasterController.stackedWardAbilities.Count > 0)
        {
            print("Initiating Ward Hits");
            Tracker.ST.wardMasterController.AttemptToHit(entityC.combatController);
        }

        // Reports whether the entity died from the ward effects and hits.
        if (entityC.entityStats.totalHitPoints <= 0){ return true; }
        return false;
    }
    public void UpdateSliderPositions()
    {
        Vector3 offSet = new Vector3(0f, 0.45f, 0f);
        // Slider child i follows the controller at statSliderCC[allEntitiesID[i]]. A slider whose
        // healthBarLoc is null keeps its previous screen position.
        for (int i = 0; i < uiController.combatStatSlidersGroup.childCount; i++)
        {
            if (statSliderCC[uiController.allEntitiesID[i]].healthBarLoc != null)
            {
                uiController.combatStatSlidersGroup.GetChild(i).transform.position = Tracker.ST.cameraController
                    .thisCamera.WorldToScreenPoint(statSliderCC[uiController.allEntitiesID[i]].healthBarLoc.transform
                        .position);
            }
        }
    }

    public void UpdateMonsterSlider(EntityStats monsterToUpdate)
    {
        if (statSliderCC.Contains(monsterToUpdate.entityController.combatController) == false) { return; }
        
        // The controller's position in statSliderCC is also the index into combatStatSliders and
        // sliderHPIndicators.
        int thisIndex = statSliderCC.IndexOf(monsterToUpdate.entityController.combatController);
        uiController.combatStatSliders[thisIndex].value =
            monsterToUpdate.totalHitPoints / monsterToUpdate.totalMaxHP;
        uiController.sliderHPIndicators[thisIndex].text =  monsterToUpdate.totalHitPoints + " / " +
                                                           monsterToUpdate.totalMaxHP;
        // When healed above maximum, the text shows current over current. For example, 50 HP with
        // a maximum of 40 reads "50 / 50", while 30 of 40 reads "30 / 40".
        if (monsterToUpdate.totalHitPoints > monsterToUpdate.totalMaxHP)
        {
            uiController.sliderHPIndicators[thisIndex].text =  monsterToUpdate.totalHitPoints + " / " +
                                                               monsterToUpdate.totalHitPoints;
        }
        // A slider that reaches zero is hidden rather than shown empty.
        if (uiController.combatStatSliders[thisIndex].value <= 0)
        {
            uiController.combatStatSliders[thisIndex].gameObject.SetActive(false);
        }
    }

}
