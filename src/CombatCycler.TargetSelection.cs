/*
 * Runs one AI-controlled entity's turn planning: choosing an action, picking a target for it, and
 * deciding whether the entity must move first. DetermineAction draws space-separated entries from
 * actionList (verb, target mode, kind, skill name) until one passes its usability checks. It
 * leaves the result in shared fields: strCut2, abilityActionName, the needToUse flags,
 * tempMinRange, tempMaxRange and doINeedLineOfSight. SelectTarget and SelectTargetInRange return
 * early while strCut2 is null, so they must run after DetermineAction. SelectTarget dispatches on
 * strCut2[1] to a selector that writes currentTarget, and candidates already in failedTargets are
 * skipped. DetermineMoveNeed then reads isTargetInRange and the line-of-sight flags, and
 * PrepareToMoveToTarget acts only when it set needToMove.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class CombatCycler : MonoBehaviour
{
    /* DetermineAction
     * Picks actions from the action list until a usable one is found.
     * Sets the range and line of sight need for the chosen action.
     */
    public void DetermineAction()
    {
        print("*************************Determining Action******************************");
        print("Action List Count: " + actionList.Count);
        print(currentEntity.name + " is Determining Action!");
        // Cached once per call because every branch below reads skills, pattern and repeat
        // settings from these stats.
        currentEntityStats = currentEntity.GetComponent<EntityStats>();

        // strCut2 stays null only when actionList is empty on entry. Otherwise each pass
        // overwrites it, even for an entry that is later rejected.
        strCut2 = null;
        bool actionSelected = false;
        // Each pass removes one entry, so the loop runs at most as many times as actionList had
        // entries. It stops at the first accepted entry or when the list is empty.
        while (actionSelected == false && actionList.Count > 0)
        {
            // These per-candidate flags are cleared so a candidate rejected on an earlier pass
            // leaves none of them set; needToMove and makeAttack are not reset here.
            needToUseMoveAbility = false;
            needToUseStationaryAbility = false;
            needToUseAttackAbility = false;
            abilityActionName = "";
            // The integer overload of Random.Range excludes its upper bound, so this is a valid
            // index into actionList.
            chooseAction = UnityEngine.Random.Range(0, actionList.Count);
            
            strToCut2 = actionList[chooseAction];
            // With a pattern, the string comes from patternActions in order, yet the randomly
            // chosen actionList entry is still removed below. Example: 3 pattern entries and
            // patternIndex 4 give (3 + 4) % 3 = 1. patternIndex advances on every pass, including
            // rejected ones.
            if( currentEntityStats.patternActions.Count > 0 ) {
                strToCut2 = currentEntityStats.patternActions[(currentEntityStats.patternActions.Count + currentEntityStats.patternIndex) % currentEntityStats.patternActions.Count];
                currentEntityStats.patternIndex++;
            }
            print("Selected an aciton");
            // Removal happens before the checks, so an entry rejected this call is not drawn again
            // within the same call.
            actionList.RemoveAt(chooseAction);
            print("Removed action from action list: ==========================" + strToCut2 + " ===============================");
            currentActionName = strToCut2;
            // Token 0 is the verb, 1 the targeting mode read by SelectTarget, 2 whether it is an
            // "Ability", and 3 the skill name. Every recognised verb reads index 3, so those
            // entries need at least four tokens.
            strCut2 = strToCut2.Split(' ');
            AbilityBase ability = null;
            print("============================================== " + strToCut2 + " =============================================");
            // An attack is accepted by default. Only an "Ability" attack can be rejected, and only
            // when TestIfAbilityCanBeUsed fails.
            if (strCut2[0] == "Attack")
            {
                // "Random" is resolved to a real skill name here.
                string name = strCut2[3];
                // Picks uniformly from myAbilities. That list needs at least one entry, because
                // Range(0, 0) returns 0 and the index would be out of range.
                if ( name == "Random" ) {
                    name = currentEntityStats.skillsHolder.myAbilities[UnityEngine.Random.Range(0, currentEntityStats.skillsHolder.myAbilities.Count)].skillName;
                }
                makeAttack = true;
                print("Making an attack action");
                actionSelected = true;
                if (strCut2[2] == "Ability")
                {
                    
                    // The lookup happens only for "Ability" attacks. A plain attack leaves ability
                    // null and falls through to the weapon's ranges below.
                    ability = Parser.GetAbilityBase(currentEntityStats.skillsHolder.myAbilities, name);
                    if (TestIfAbilityCanBeUsed(name))
                    {
                        needToUseAttackAbility = true;
                        abilityActionName = name;
                        actionSelected = true;
                        print("Using a Attack ability action");
                    }
                    else
                    {
                        actionSelected = false;
                        print("Not enough MP to use a Attack ability action");
                    }
                }
                // Each bound falls back to the weapon on its own when the ability's value is 0.
                // Example: ability max 0 and min 2 give the weapon's max range with min 2.
                if (ability != null)
                {
                    if (ability.maxAbilityRange == 0)
                    {
                        tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    }
                    else
                    {
                        tempMaxRange = ability.maxAbilityRange;
                    }
                    if (ability.minAbilityRange == 0)
                    {
                        tempMinRange = currentEntityController.weaponController.weaponMinRange;
                    }
                    else
                    {
                        tempMinRange = ability.minAbilityRange;
                    }
                }
                else
                {
                    tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    tempMinRange = currentEntityController.weaponController.weaponMinRange;
                }
                // Attacks always require line of sight, whatever the ability's own lineOfSight
                // setting.
                doINeedLineOfSight = true;

            }else if (strCut2[0] == "Move" )
            {
                string name = strCut2[3];
                if (name == "Random")
                {
                    name = currentEntityStats.skillsHolder.myAbilities[UnityEngine.Random.Range(0, currentEntityStats.skillsHolder.myAbilities.Count)].skillName;
                }
                // needToMove and actionToTake are set before the ability test, and a rejection
                // does not undo them.
                needToMove = true;
                actionToTake = "Move";
                print("Making an Move action");
                actionSelected = true;
                if (strCut2[2] == "Ability")
                {

                    // As with attacks, only an "Ability" move looks up a skill; otherwise the
                    // weapon's ranges and required line of sight apply.
                    ability = Parser.GetAbilityBase(currentEntityStats.skillsHolder.myAbilities, name);
                    if (TestIfAbilityCanBeUsed(name))
                    {
                        needToUseMoveAbility = true;
                        abilityActionName = name;
                        actionSelected = true;
                        print("Using a Move ability action");
                    }
                    else
                    {
                        actionSelected = false;
                        print("Not enough MP to use a Move ability action");
                    }
                }
                if (ability != null)
                {
                    if (ability.maxAbilityRange == 0)
                    {
                        tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    }
                    else
                    {
                        tempMaxRange = ability.maxAbilityRange;
                    }
                    if (ability.minAbilityRange == 0)
                    {
                        tempMinRange = currentEntityController.weaponController.weaponMinRange;
                    }
                    else
                    {
                        tempMinRange = ability.minAbilityRange;
                    }
                }
                else
                {
                    tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    tempMinRange = currentEntityController.weaponController.weaponMinRange;
                }
                // A found ability supplies its own line-of-sight requirement; without one, line of
                // sight is required.
                if (ability != null)
                {
                    doINeedLineOfSight = ability.lineOfSight;
                }
                else
                {
                    doINeedLineOfSight = true;
                }
               
            }else if( strCut2[0] == "Ability") {
                // A stationary ability is accepted only when three gates pass:
                // TestIfAbilityCanBeUsed, the repeat rule, and CanIStillUseThisAbility.
                string name = strCut2[3];
                if( name == "Random") {
                     name = currentEntityStats.skillsHolder.myAbilities[UnityEngine.Random.Range( 0, currentEntityStats.skillsHolder.myAbilities.Count )].skillName;
                }
                // The repeat check and the usability test both use the resolved name.
                bool doIHaveRepeat = CanIStillUseThisAbility(name);
                if (TestIfAbilityCanBeUsed(name))
                {
                    // Non-monsters always pass this repeat rule. A monster passes if the skill
                    // differs from lastSpecialUsed[0] or repeatAbilities is set. Example: a
                    // monster whose last special was "Bite" and has repeatAbilities false is
                    // rejected when "Bite" is drawn again.
                    if(currentEntityController.isMonster == false || currentEntityController.lastSpecialUsed[0] != name || currentEntityStats.repeatAbilities == true)
                    {
                        if (doIHaveRepeat == true)
                        {
                            needToUseStationaryAbility = true;
                            abilityActionName = name;
                            actionSelected = true;
                            print("Using a Stationary ability action");
                        }
                        else
                        {
                            actionSelected = false;
                            // The message depends only on whether the name matches
                            // lastSpecialUsed[0]; any other cause of rejection prints the MP
                            // message.
                            if (currentEntityController.lastSpecialUsed[0] == name)
                            {
                                print("Used this action last turn");
                            }
                            else
                            {
                                print("Not enough MP to use a Stationary ability action");
                            }
                           
                        }
                    }
                    else
                    {
                        actionSelected = false;
                        if(currentEntityController.lastSpecialUsed[0] == name)
                        {
                            print("Used this action last turn");
                        }
                        else
                        {
                            print("Not enough MP to use a Stationary ability action");
                        }
                       
                    }
                }
                else
                {
                    actionSelected = false;
                    if(currentEntityController.lastSpecialUsed[0] == name)
                    {
                        print("Used this action last turn");
                    }
                    else
                    {
                        print("Not enough MP to use a Stationary ability action");
                    }
                   
                }
                // Ranges and line of sight are written even for a rejected candidate. If the loop
                // runs out without accepting anything, they keep the last rejected candidate's
                // values.
                ability = Parser.GetAbilityBase(currentEntityStats.skillsHolder.myAbilities, name);
                if (ability != null)
                {
                    if (ability.maxAbilityRange == 0)
                    {
                        tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    }
                    else
                    {
                        tempMaxRange = ability.maxAbilityRange;
                    }
                    if (ability.minAbilityRange == 0)
                    {
                        tempMinRange = currentEntityController.weaponController.weaponMinRange;
                    }
                    else
                    {
                        tempMinRange = ability.minAbilityRange;
                    }
                }
                else
                {
                    tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                    tempMinRange = currentEntityController.weaponController.weaponMinRange;
                }
                if (ability != null)
                {
                    doINeedLineOfSight = ability.lineOfSight;
                }
                else
                {
                    doINeedLineOfSight = true;
                }

            }
            else if(strCut2[0] == "Spell")
            {
                // Spells mirror the stationary-ability gates, but draw from mySpells and use
                // repeatSpells for the monster repeat rule.
                string name = strCut2[3];
                if (name == "Random")
                {
                    name = currentEntityStats.skillsHolder.mySpells[UnityEngine.Random.Range(0, currentEntityStats.skillsHolder.mySpells.Count)].skillName;
                }
                print("Spell Chosen: " + name);
                // spell is read only on the accepted path below, so a missing spell only matters
                // once it passes both usability checks.
                SpellBase spell = Parser.GetSpellBase(currentEntityStats.skillsHolder.mySpells, name);

                // Computed before the usability test so the nested check below can use it.
                bool doIHaveRepeat = CanIStillUseThisSpell(name);
                if (TestIfSpellCanBeUsed(name))
                {
                    if (currentEntityController.isMonster == false || currentEntityController.lastSpecialUsed[0] != name || currentEntityStats.repeatSpells == true)
                    {
                        if (doIHaveRepeat == true)
                        {
                            needToUseStationaryAbility = true;
                            abilityActionName = name;
                            actionSelected = true;
                            // Spell ranges are copied as they are, with no fallback to the weapon
                            // when zero, unlike the ability branches.
                            tempMaxRange = spell.maxRange;
                            tempMinRange = spell.minRange;
                            doINeedLineOfSight = spell.lineOfSight;
                            print("Using a Stationary spell action");
                            // actionSelected is now true, so continue ends the loop and skips the
                            // rejection handling below.
                            continue;
                        }
                    }
                    
                }
                // Reached whenever any of the three spell gates fails.
                actionSelected = false;
                if (currentEntityController.lastSpecialUsed[0] == name)
                {
                    print("Used this action last turn");
                }
                else
                {
                    print("Not enough MP to use a Stationary spell action");
                }
                
                // A rejected spell leaves weapon ranges and required line of sight behind; if the
                // list runs out, these are the values left behind.
                tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
                tempMinRange = currentEntityController.weaponController.weaponMinRange;
                doINeedLineOfSight = true;

            }

        }

    }

    /* SelectTargetInRange
     * Selects a target to attack or heal after moving.  Doesn't move to melee range
     * to attack first.
     * - Iterates through potential targets.  Gets the distance between them and
     *   the current entity.  Checks if the target is within bounds.  Checks if
     *   there is line of sight for the selected target within range.
     */
    public GameObject SelectTargetInRange()
    {
        // Without a determined action there is nothing to aim, so the caller gets null.
        if( strCut2 == null ) {
            return null;
        }
        print("*************************Selecting A Target In Range******************************");
        // Returns the first qualifying candidate in list order, not the nearest one.
        for (int i = 0; i < potentialTargets.Count; i++)
        {
            // Skips candidates that already failed this turn. Range is judged from the entity's
            // current position.
            if( failedTargets.Contains(potentialTargets[i]) == false && IsMyTargetInRange(currentEntity.transform.position, potentialTargets[i]))
            {
                // Reads as (line of sight needed and present) or not needed. Positions are rounded
                // to integer cells, e.g. (2.6, 1.4, 0) becomes (3, 1, 0).
                if(doINeedLineOfSight == true && DoIHaveLineOfSight( currentEntity, Vector3Int.RoundToInt(currentEntity.transform.position), potentialTargets[i], Vector3Int.RoundToInt(potentialTargets[i].transform.position), false ) || doINeedLineOfSight == false ) 
                {
                    print("Retargeted to: " + potentialTargets[i]);
                    return potentialTargets[i];
                }
                else
                {
                    // A candidate that is in range but out of sight is remembered in failedTargets
                    // only while currentTarget is non-null.
                    if( failedTargets.Contains(potentialTargets[i]) == false)
                    {
                        print("Added " + potentialTargets[i] + " to Failed Targets");
                        if( failedTargets.Contains(potentialTargets[i]) == false && currentTarget != null)
                            failedTargets.Add( potentialTargets[i] );
                    }
                }
            }else
            {
                // Out-of-range candidates follow the same rule, so with no current target nothing
                // is recorded.
                if( failedTargets.Contains(potentialTargets[i]) == false)
                {
                    print("Added " + potentialTargets[i] + " to Failed Targets");
                    if( failedTargets.Contains(potentialTargets[i]) == false && currentTarget != null)
                        failedTargets.Add( potentialTargets[i] );
                }
            }
        }
        // Null when potentialTargets is empty or every candidate fails.
        return null;
    }

    /* SelectTarget
     * Chooses a target and sets it as the current entity's target.
     * Depending on the action's string different logic is applied to
     * select the adequate target.
     */
    public void SelectTarget()
    {
        // The targeting mode is strCut2[1], so at least two tokens are required; otherwise the
        // target is cleared.
        if( strCut2 == null || strCut2.Length <= 1 ) {
            currentTarget = null;
            return;
        }
        print("*************************Selecting A Target******************************");
        foundValidTarget = false;
        // Selectors get this filtered copy, so removals inside them (as in SelectMiddleXTarget)
        // never alter potentialTargets itself.
        List<GameObject> potentialTarg = new List<GameObject>();

        for (int i = 0; i < potentialTargets.Count; i++)
        {
            if (failedTargets.Contains(potentialTargets[i]) == false)
            {
                potentialTarg.Add(potentialTargets[i]);
                print("Potential Target: " + potentialTargets[i] );
            }
        }
        // The gate counts the unfiltered list. If every candidate is in failedTargets, the copy is
        // empty and the chosen selector sets currentTarget to null. "Self" passes without any
        // candidates.
        if (potentialTargets.Count > 0 || strCut2[1] == "Self")
        {
            print("Current Entity is: " + currentEntity.name);
            // The modes are distinct strings, so at most one branch runs. An unrecognised mode
            // leaves currentTarget as it was before this call.
            if (strCut2[1] == "Random")
            {
                SelectRandomTarget(potentialTarg);
                // Modes that pick from potentialTarg switch actionToTake to "Attack"; "Self" and
                // "Allied" leave it unchanged.
                actionToTake = "Attack";
            }
            if (strCut2[1] == "Nearest")
            {
                SelectNearestTarget(potentialTarg);
                actionToTake = "Attack";
            }
            if (strCut2[1] == "MiddleX")
            {
                SelectMiddleXTarget(potentialTarg);
                actionToTake = "Attack";
            }
            if (strCut2[1] == "Single")
            {
                SelectSingleTarget(potentialTarg);
                actionToTake = "Attack";
            }
            if (strCut2[1] == "Furthest")
            {
                SelectFurthestTarget(potentialTarg);
                actionToTake = "Attack";
            }
            if ( strCut2[1] == "Weakest" ) {
                SelectWeakestTarget( potentialTarg );
                actionToTake = "Attack";
            }
            if ( strCut2[1] == "Self" ) {
                // Targeting oneself makes DetermineMoveNeed return false, because currentEntity
                // equals currentTarget.
                currentTarget = currentEntity;
            }
            if ( strCut2[1] == "Allied" ) {
                // Allied ignores potentialTarg and builds its own list from the entity's side.
                SelectAlliedTarget();
            }
            if ( strCut2[1] == "HighMana" ) {
                SelectMostChargedTarget( potentialTarg );
                actionToTake = "Attack";
            }
        }
        else
        {
            currentTarget = null;
        }
        
        if (currentTarget != null)
        {
            print("Current Target is: " + currentTarget.name);
        }
        else
        {
            print("Current Target is: NULL");
        }

    }

    /* SelectRandomTarget
     * Randomly selects a target from the availableTargets list.
     */
    private void SelectRandomTarget(List<GameObject> availableTargets)
    {
        print("*************************Selecting A Random Target******************************");
        if (availableTargets != null && availableTargets.Count > 0)
        {
            // Uniform pick; no filtering beyond what SelectTarget already did.
            currentTarget = availableTargets[UnityEngine.Random.Range(0, availableTargets.Count)];
            print("Potential Targets " + availableTargets.Count);
            print("My RANDOM target is: " + currentTarget);
        }
        else
        {
            currentTarget = null;
        }
    }
    /* SelectNearestTarget
     * Selects the nearest target from the availableTargets list..
     */
    private void SelectNearestTarget(List<GameObject> availableTargets)
    {
        print("*************************Selecting Nearest Target******************************");
        // 1000 is the starting bound, so targets 1000 or more units away are never chosen, and if
        // none qualify currentTarget is left null.
        currentTarget = null;
        // Starting bound: targets 1000 or more units away never qualify.
        float maxDist = 1000;
        float distance;
        if (availableTargets != null && availableTargets.Count > 0)
        {
            
            foreach (GameObject entity in availableTargets)
            {
                // Besides the failedTargets filter, a candidate must be in targetList and absent
                // from the dead and incapacitated lists.
                if (targetList.Contains(entity) == true && deadEnemiesList.Contains(entity) == false && deadHeroesList.Contains(entity) == false && incapacitatedHeroesList.Contains(entity) == false)
                {
                    // Vector2.Distance ignores z. The strict comparison keeps the earlier entity
                    // on ties, e.g. distances 5, 3, 3 pick the second.
                    distance = Vector2.Distance(entity.transform.position, currentEntity.transform.position);
                    if (distance < maxDist)
                    {
                        currentTarget = entity;
                        print("My NEAREST target is: " + currentTarget);
                        maxDist = distance;
                    }
                }

            }
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }

    }
    /* SelectMiddleXTarget
     * Selects the middle target from the availableTargets list.  Will disregard
     * the end points unless there is only two potential targets.
     */
    public void SelectMiddleXTarget(List<GameObject> availableTargets)
    {
        print("*************************Selecting MiddleX Target******************************");
        currentTarget = null;
        GameObject leftMax;
        GameObject rightMax;
        if (availableTargets != null && availableTargets.Count > 0)
        {
            // Iterates backwards so removing an element does not skip the next one. The removal
            // edits the list passed in.
            for( int i = availableTargets.Count - 1; i > -1; i-- ) {
                if( failedTargets.Contains(availableTargets[i]) == true) {
                    availableTargets.Remove( availableTargets[i] );
                }
            }
            // Temporary sentinel objects seed the search: the left seed sits at x = 100 and the
            // right seed at x = -100, so any entity with x below 100 or above -100 replaces them.
            leftMax = new GameObject();
            leftMax.transform.position = new Vector3(100, 0, -1);
            rightMax = new GameObject();
            rightMax.transform.position = new Vector3(-100,0,-1);
            GameObject leftSentinel = leftMax;
            GameObject rightSentinel = rightMax;
            // Afterwards leftMax holds the smallest-x entity and rightMax the largest-x one;
            // strict comparisons keep the first on ties.
            foreach (GameObject entity in availableTargets)
            {
                if( entity.transform.position.x < leftMax.transform.position.x ) {
                    leftMax = entity;
                }
                if( entity.transform.position.x > rightMax.transform.position.x ) {
                    rightMax = entity;
                }
            }
            // The last entity in list order that is neither extreme wins. Example: x values 1, 4,
            // 7 pick 4; in the order 1, 4, 5, 7 the pick is 5.
            for (int i = 0; i < availableTargets.Count; i++)
            {
                if (availableTargets[i] != leftMax && availableTargets[i] != rightMax)
                {
                    currentTarget = availableTargets[i];
                }
            }

            // With one or two candidates nothing lies between the extremes. Two candidates yield
            // the larger-x one; a single candidate is both extremes and is chosen.
            if (currentTarget == null)
            {
                currentTarget = rightMax;
                print("My MIDDLE target is: " + currentTarget);
            }
            // The saved references are destroyed because leftMax and rightMax may since point to
            // real entities.
            Destroy(leftSentinel);
            Destroy(rightSentinel);
            
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }
    }
    /* SelectWeakestTarget
     * Selects the enemy from the availableTargets with the lowest total HP.
     */
    private void SelectWeakestTarget(List<GameObject> availableTargets)
    {
        print("*************************Selecting Weakest Target******************************");
        if (availableTargets != null && availableTargets.Count > 0)
        {
            GameObject lowestHPTarget = null;
            // Entities with 9999 or more total hit points never qualify; if none are below that,
            // currentTarget becomes null.
            float minHP = 9999;
            // Scans allCombatController, not the list, so ties go to whichever controller comes
            // first there.
            foreach(CombatController combatController in allCombatController)
            {
                if(availableTargets.Contains(combatController.gameObject) == true && combatController.entityStats.totalHitPoints < minHP)
                {
                    lowestHPTarget = combatController.gameObject;
                    minHP = combatController.entityStats.totalHitPoints;
                }
            }
            currentTarget = lowestHPTarget;
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }
    }

    /* SelectAlliedpTarget
     * Selects a random target from the heroes list or the monster list
     * depending on if the current entity is a monster or hero.
     */
    private void SelectAlliedTarget()
    {
        List<GameObject> availableTargets = new List<GameObject>();
        // The side is decided by list membership. An entity in neither list gets an empty list and
        // so a null target.
        if (heroesList.Contains(currentEntity) == true)
        {
            availableTargets = FillPotentialTargets("Heroes");
        }
        else if (enemiesList.Contains(currentEntity) == true)
        {
            availableTargets = FillPotentialTargets("Monsters");
        }

        print("*************************Selecting Allied Target******************************");
        print("Allied Targets " + availableTargets.Count);
        if (availableTargets != null && availableTargets.Count > 0)
        {
            
            // Uniform pick among allies returned by FillPotentialTargets.
            currentTarget = availableTargets[UnityEngine.Random.Range(0, availableTargets.Count)];
            print("Allied Target is: " + currentTarget);
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            print("List is empty or null");
            currentTarget = null;
            // With no allies, FillPotentialTargets is called for the opposing side and its return
            // value is not used.
            if( heroesList.Contains(currentEntity) == true)
                FillPotentialTargets("Monsters");
            else if (enemiesList.Contains(currentEntity) == true)
                FillPotentialTargets("Heroes");
             
        }
    }

    /* SelectSingleTarget
     * Selects and holds a single enemy.  If the selected enmey isn't eligable
     * the nearest eligible enemy will be mounted onto all future refrences.
     */
    private void SelectSingleTarget(List<GameObject> availableTargets) {
        print("*************************Selecting Single Target******************************");
        currentTarget = null;
        float maxDist = 1000;
        float distance;
        if (availableTargets != null && availableTargets.Count > 0)
        {

            // The chosen enemy persists on FeatController.myTarget across turns. A new one is
            // searched for when there is none or it is no longer among the candidates.
            if (currentEntity.GetComponent<FeatController>().myTarget == null || availableTargets.Contains(currentEntity.GetComponent<FeatController>().myTarget) == false)
            {
                foreach (GameObject entity in availableTargets)
                {
                    // Same eligibility filter and nearest-first rule (strict < under a 1000 bound)
                    // as SelectNearestTarget, and the winner is stored as the new persistent
                    // target.
                    if (targetList.Contains(entity) == true && deadEnemiesList.Contains(entity) == false && deadHeroesList.Contains(entity) == false && incapacitatedHeroesList.Contains(entity) == false)
                    {
                        distance = Vector2.Distance(entity.transform.position, currentEntity.transform.position);
                        if (distance < maxDist)
                        {
                            currentEntity.GetComponent<FeatController>().myTarget = entity;
                            currentTarget = entity;
                            print("My SINGLE target is: " + currentTarget);
                            maxDist = distance;
                        }
                    }
                }
            }
            else
            {
                // A kept target is checked only for isDead, not against targetList or the dead and
                // incapacitated lists.
                currentTarget = currentEntity.GetComponent<FeatController>().myTarget;
                // A dead target is dropped and replaced by the nearest candidate that passes the
                // same filter as the first search; with none, currentTarget is left null.
                if(currentEntity.GetComponent<FeatController>().myTarget.GetComponent<CombatController>().isDead == true)
                {
                    currentTarget = null;
                    foreach (GameObject entity in availableTargets)
                    {
                        if (targetList.Contains(entity) == true && deadEnemiesList.Contains(entity) == false && deadHeroesList.Contains(entity) == false && incapacitatedHeroesList.Contains(entity) == false)
                        {
                            distance = Vector2.Distance(entity.transform.position, currentEntity.transform.position);
                            if (distance < maxDist)
                            {
                                currentEntity.GetComponent<FeatController>().myTarget = entity;
                                currentTarget = entity;
                                print("My SINGLE target is: " + currentTarget);
                                maxDist = distance;
                            }
                        }
                    }
                }
            }

            print("Potential Targets " + availableTargets.Count);
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }
    }
    /* SelectFurthestTarget
    * Selects the furthest target from the availableTargets list..
    */
    private void SelectFurthestTarget(List<GameObject> availableTargets)
    {
        print("*************************Selecting Furthest Target******************************");
        // Starting at 0 means a target at distance 0 is never picked; if none qualify
        // currentTarget is left null.
        currentTarget = null;
        // Starting at 0 with a strict comparison means a target at distance 0 is never picked. If
        // none qualify, currentTarget is left null.
        float maxDist = 0;
        float distance;
        if (availableTargets != null && availableTargets.Count > 0)
        {
            
            foreach (GameObject entity in availableTargets)
            {
                if (targetList.Contains(entity) == true && deadEnemiesList.Contains(entity) == false && deadHeroesList.Contains(entity) == false && incapacitatedHeroesList.Contains(entity) == false)
                {
                    distance = Vector2.Distance(entity.transform.position, currentEntity.transform.position);
                    // Strict greater-than keeps the earlier entity when distances tie.
                    if (distance > maxDist)
                    {
                        currentTarget = entity;
                        print("My NEAREST target is: " + currentTarget);
                        maxDist = distance;
                    }
                }
            }
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }
    }
    /* SelectMostChargedTarget
    * Selects the highest mana target from the availableTargets list.
    */
    private void SelectMostChargedTarget( List<GameObject> availableTargets )
    {
         print("*************************Selecting Target With Highest Mana******************************");
         currentTarget = null;
         if (availableTargets != null && availableTargets.Count > 0)
        {
           
            // Holds the highest mana seen so far. Starting at 0 means entities with 0 or less mana
            // never qualify.
            float lowestMP = 0;
            foreach (GameObject entity in availableTargets)
            {
                // For each candidate, the controllers are scanned to find its stats. Ties keep the
                // earlier candidate, because later equal values fail the strict comparison.
                for (int i = 0; i < allCombatController.Count; i++)
                {
                    if (targetList.Contains(entity) == true && deadEnemiesList.Contains(entity) == false && deadHeroesList.Contains(entity) == false && incapacitatedHeroesList.Contains(entity) == false && allCombatController[i].gameObject == entity && allCombatController[i].entityStats.totalManaPoints > lowestMP)
                    {
                        lowestMP = allCombatController[i].entityStats.totalManaPoints;
                        currentTarget = entity;
                    }

                }
            }
            print("Potential Targets " + availableTargets.Count);
        }
        else
        {
            currentTarget = null;
        }

    }

    /* DetermineMoveNeed
     * Based off of the entity's targeting action and its current
     * target a move action will be requested.
     */
    public bool DetermineMoveNeed()
    {
        print("*************************Determining Move Need******************************");
        // Cleared on each call so a previous turn's request does not carry over.
        needToMove = false;
        // In range with line of sight present, or not needed, means no move.
        if (isTargetInRange == true)
        {
            if(doIHaveLineOfSight == true || doINeedLineOfSight == false ) {
                return false;
            }
        }
        // Self-targeted actions never move.
        if(currentEntity == currentTarget) {
            return false;
        }
        print("Do I need to MOVE?");

        // Checked before the null-target test, so an enemy with no moves left returns true and
        // sets failedToCompleteAnAction even without a target. PrepareToMoveToTarget then does
        // nothing, because moveLimit is not positive. Heroes skip this branch.
        if (currentEntityController.moveLimit <= 0 && enemiesList.Contains(currentEntity) == true)
        {
            print("Move Limit is 0");
            needToMove = true;
            failedToCompleteAnAction = true;
            return needToMove;
        }
        // A null target reaches here and returns false.
        if ( currentTarget != null ) {
            // Moves when out of range, or when in range but lacking line of sight that the action
            // needs.
            if (isTargetInRange == false || (doIHaveLineOfSight == false && doINeedLineOfSight == true))
            {
                 print("Need To Move");
                actionToTake = "Move";
                needToMove = true;
                
            } 
        }
        
        print("Need to Move Variable: " + needToMove);  
        return needToMove;
    }



    /* PrepareToMoveToTarget
     * - Enables the buffer of all living units and disables the current entity's
     *   buffer for pathfinding.
     */
    public void PrepareToMoveToTarget()
    {
        print("*************************Preparing To Move To Target******************************");
        
        // Both conditions must hold, so the enemy case with moveLimit 0 in DetermineMoveNeed never
        // gets here.
        if (needToMove == true && currentEntityController.moveLimit > 0)
        {
            print("Preparing to Move to Target");
            // Called before the buffers are changed.
            IsTargetInWard();
            
            // Only living entities get their buffer enabled; dead entities' buffers are left in
            // whatever state they were.
            foreach ( GameObject entity in allEntitiesList) {
                if (entity.GetComponent<CombatController>().isDead == false)
                {
                    entity.GetComponent<EntityStats>().myBuffer.SetActive(true);
                }
                
            }
            // Runs after the loop so it overrides the loop's setting when the current entity is in
            // allEntitiesList.
            currentEntity.GetComponent<EntityStats>().myBuffer.SetActive(false);
        }
    }
  


}
