/*
 * Implements the Belly Flop, Arcing Shot, Puncture, Split Shot and Triple Shot abilities of
 * CombatAbilities. The button functions widen or narrow the attack range on combatCycler and call
 * ShowAttackOptions. In Belly Flop, Arcing Shot, Puncture and Split Shot, the phase that runs once
 * a target is chosen stops when TestTargetValidity returns true, spends MP through CalculateMPLoss
 * and fills combatCalculator.attackers with the current entity and defenders with the targets. It
 * then hands the hit to AttemptToHit or AttemptAbility and starts the attack animation. Where
 * timing matters, coroutines wait on movement or fixed delays before knockbacks, turn cleanup or
 * effects. State passes between steps through combatCycler's flags and ranges, the calculator's
 * lists, addDamageMod, multDamageMod, the shared prefab field and the two bellyFlop fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// These fields carry the weapon's damage range from BellyFlop_Phase2 to its coroutine
    /// BellyFlop_Phase3. Phase3 runs over later frames and cannot see Phase2's locals.
    /// </summary>
    private float bellyFlopMinDamage;
    private float bellyFlopMaxDamage;
    // IF AN ATTACK USES 2 PHASES, IT MUST RETURN TO NEXT PLAYER TURN ON ITS OWN!!!

    //Ability 1 - Belly Flop - DONE
    // If the target has free spaces around them, they are slammed onto a 
    //... free space and damaged. Opponents affected go to the side.
    private void BellyFlop_Phase2() // The slammed function
    {
        // The defender list is rebuilt from scratch with the slammed target first. Because of
        // that, defenders[0] stays the target even after the surrounding enemies are appended
        // further down.
        combatCalculator.defenders.Clear();
        Vector3 targetPos = combatCycler.releasedPos;

        CombatController thisTarget = GetEntityAtLocation(targetPos);
        if (thisTarget != null)
        {
            combatCalculator.defenders.Add(thisTarget.gameObject);
            combatCycler.activeAbilityName = "BellyFlop";
            print("Added target: " + thisTarget.gameObject.name);
        }

        // When TestTargetValidity returns true the flop ends here, before any MP is spent.
        if (TestTargetValidity("BellyFlop", true))
        {
            return;
        }

        EntityStats defenderStats = thisTarget.entityStats;
        List<Vector3> tempLandingPositions = new List<Vector3>();

        // Landing tiles are looked up around the target's rounded tile with the target's own move
        // mask. This only decides whether the flop may start; Phase3 searches again after the
        // landing.
        tempLandingPositions.AddRange(combatCalculator.GetFreeTiles(Vector3Int.RoundToInt(defenderStats.transform.position), defenderStats.entityController,
           defenderStats.entityController.moveMask));
        // With no free tile, the target is marked with an X and the defender list is emptied. The
        // method then returns before CalculateMPLoss, so nothing is paid.
        if (tempLandingPositions.Count == 0)
        {
            GF.XMarkTarget(targetPos);
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "BellyFlop";
            return;
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[8],
            1f * Tracker.ST.settingsController.masterSoundVolume);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        print("Current Target: " + thisTarget.name);
        for (int i = 0; i < combatCycler.highlightedOpponents.Count; i++)
        {
            print(combatCycler.highlightedOpponents[i].name);
        }

        print("Beginning process for BellyFlop");

        List<GameObject> surroundingEnemies = new List<GameObject>();
        // Each offset in surroundingTiles is added to the target's rounded tile. An entity found
        // there counts only if it is in enemiesList, so allies beside the target are neither added
        // to defenders nor knocked back.
        for (int i = 0; i < combatCycler.surroundingTiles.Count; i++)
        {
            CombatController surroundingTarget = combatCycler.combatAbilities.GetEntityAtLocation(Vector3Int.RoundToInt(thisTarget.transform.position)
                + combatCycler.surroundingTiles[i]);
            if (surroundingTarget != null)
            {
                if (combatCycler.enemiesList.Contains(surroundingTarget.gameObject))
                {
                    surroundingEnemies.Add(surroundingTarget.gameObject);
                }

            }
        }

        // The neighbours are appended after the target, so they go into the same AttemptAbility
        // call in Phase3.
        combatCalculator.defenders.AddRange(surroundingEnemies);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "BellyFlop");
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "BellyFlop");
        List<AbilityBase> abilityList = new List<AbilityBase>();
        abilityList.Add(abilityBase[abilityNum]);

        float holder = combatCycler.currentEntityController.weaponController.minDamage;
        float holder2 = combatCycler.currentEntityController.weaponController.maxDamage;
        // The flop deals a fixed amount. The minimum is 3 plus bluntMult for each level above 1,
        // with the level clamped to 1..cappedLevel, and the maximum is set equal to it. For
        // example, level 4 with bluntMult 2 gives 3 + 3 * 2 = 9 for both; a level above
        // cappedLevel counts as cappedLevel.
        combatCycler.currentEntityController.weaponController.minDamage = 3 + (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) -1) * abilityBase[abilityNum].bluntMult;
        combatCycler.currentEntityController.weaponController.maxDamage = combatCycler.currentEntityController.weaponController.minDamage;
        // The target's rounded tile is taken now, before anything moves. Phase3 waits until the
        // attacker stands on it, since Independant_Mover is sent to the same rounded position.
        Vector3 targetPosHolder = Vector3Int.RoundToInt(combatCalculator.defenders[0].transform.position);

        // The weapon's original min and max damage are kept aside here and put back once Phase 3
        // has resolved the flop.
        bellyFlopMinDamage = holder;
        bellyFlopMaxDamage = holder2;
        combatCycler.turnInProgress = true;
        combatCycler.currentEntityController.InitiateAttackAnimation();
        CheckSpriteFlip(combatCycler.currentEntityController, combatCycler.currentEntityController.clickPoint3D.x);
        combatCycler.actionInProgress = true;
        combatCycler.currentEntityController.moveLimit = 0;
        print("I am BellyFloping to here");

        //New target position:
        Vector3Int intPos = Vector3Int.RoundToInt(thisTarget.transform.position);

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "BellyFlop", 0, 1);
        StartCoroutine(Independant_Mover(combatCycler.currentEntity, "BellyFlop", 0, 2.89f, true, true, 
            intPos, false, null, true));
        // Phase3 starts in the same frame as the mover and polls for the attacker's arrival, so
        // the two coroutines run side by side.
        StartCoroutine(BellyFlop_Phase3(thisTarget, surroundingEnemies, targetPosHolder));
    }

    /// <summary>
    /// This phase waits for the attacker to arrive and knocks back the neighbouring enemies. It
    /// slams the target onto a free tile if one remains and resolves damage through AttemptAbility.
    /// It then waits until no combat controller is moving and restores the turn controls, unless
    /// combat has finished. Last, it puts back the weapon's damage range.
    /// </summary>
    private IEnumerator BellyFlop_Phase3(CombatController myTarget, List<GameObject> surroundingEnemies, Vector3 landingPos)
    {
        print("BellyFlop_Phase3");
        // The weapon controller is captured before any wait. The restore at the end therefore
        // reaches the attacker's weapon even if combatCycler's current entity has changed by then.
        var flopWeapon = combatCycler.currentEntityController.weaponController;

        // The calculator's endAfterAttacks flag is saved and cleared here. It is set from Hop's
        // usedThisTurn just before AttemptAbility and put back to this saved value at the very
        // end, whether or not combat finished.
        bool endAfterAttackStart = combatCalculator.endAfterAttacks;
        combatCalculator.endAfterAttacks = false;
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        // This polls every 0.01 s. Unity's Vector3 equality allows tiny float differences, but
        // control stays here until the attacker reaches landingPos.
        while (combatCycler.currentEntity.transform.position != landingPos)
        {
            yield return new WaitForSeconds(0.01f);
        }
        EntityStats defenderStats = myTarget.entityStats;
        combatCycler.currentEntityStats.myBuffer.SetActive(false);
        EnableEntityBuffers(true, true, false);

        // The neighbours' buffers are switched off after EnableEntityBuffers, so they end up off
        // whatever that call set for them.
        for (int i = 0; i < surroundingEnemies.Count; i++)
        {
            surroundingEnemies[i].GetComponent<EntityStats>().myBuffer.SetActive(false);
        }

        for (int i = 0; i < surroundingEnemies.Count; i++)
        {
            print("Sending " + surroundingEnemies[i].name + " from: " + Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position) + 
                ", " + surroundingEnemies[i].transform.position);
            // Each neighbour is pushed away from the attacker's rounded tile, which is now the
            // target's old tile.
            GenericKnockback(surroundingEnemies[i], Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position), surroundingEnemies[i].transform.position, false);
        }

        List<Vector3> tempLandingPositions = new List<Vector3>();
        // Free tiles are searched a second time after the attacker has landed, because the landing
        // and the knockbacks have changed which tiles are occupied. When none is left, the target
        // is hit where it stands and not moved.
        tempLandingPositions.AddRange(combatCalculator.GetFreeTiles(Vector3Int.RoundToInt(defenderStats.transform.position), defenderStats.entityController,
           combatCycler.currentEC.moveMask));
        yield return new WaitForEndOfFrame();
        // The first free tile is where the target is thrown. With none, impactPosition is the
        // target's own position and the move below is skipped, though damage is still applied.
        Vector3 impactPosition = tempLandingPositions.Count > 0 ? tempLandingPositions[0] : myTarget.transform.position;
        print("Activating Generic Knockback for; " + myTarget.name);
        // fleeDir is the step from the target's rounded tile toward impactPosition. Its x and y
        // are each clamped to -1..1, and a fractional result is doubled once. For a target at
        // (2,5) and a free tile at (3,5), fleeDir is (1,0) and newPos is (3,5). An x offset of 0.5
        // becomes 1, -0.5 becomes -1, and an offset of 2 is cut to a single tile. z is not
        // clamped.
        Vector3 fleeDir = impactPosition - Vector3Int.RoundToInt(myTarget.transform.position);
        fleeDir[0] = Mathf.Clamp(fleeDir[0], -1, 1);
        if (fleeDir[0]%1 != 0)
        {
            fleeDir[0] *= 2;
        }
        fleeDir[1] = Mathf.Clamp(fleeDir[1], -1, 1);
        if (fleeDir[1]%1!=0)
        {
            fleeDir[1] *= 2;
        }
        Vector3 newPos = Vector3Int.RoundToInt(myTarget.transform.position) + fleeDir;

        DisableAllEntityBuffers(false);
        print("New Pos: " + newPos);
        CombatController holderCC = defenderStats.entityController.combatController;
        if (tempLandingPositions.Count > 0)
        {
            // isMoving is set before the move starts, so the wait loop below already counts the
            // target as moving.
            defenderStats.entityController.combatController.isMoving = true;
            MoveTargetToLocation(defenderStats.gameObject, newPos, fleeDir, 7, 0.5f);

            GenericKnockback(myTarget.gameObject, impactPosition, myTarget.transform.position, true);
        }

        List<AbilityBase> abilityList = new List<AbilityBase>();
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "BellyFlop");
        abilityList.Add(abilityBase[abilityNum]);
        combatCalculator.endAfterAttacks = abilityBase[Parser.GetAbilityNum(abilityBase, "Hop")].usedThisTurn;
        // AttemptAbility runs with the fixed damage set in Phase2 and the defender list built
        // there: the target first, then the neighbours.
        combatCalculator.AttemptAbility(abilityList, true);

        yield return new WaitForEndOfFrame();
        // Each pass checks every entry of allCombatController and waits 0.01 s. The loop ends
        // after a pass in which none had isMoving set, which covers both the slammed target and
        // the knocked-back neighbours.
        bool stillMoving = true;
        while (stillMoving)
        {
            stillMoving = false;

            for (int i =0; i < combatCycler.allCombatController.Count; i++)
            {
                if (combatCycler.allCombatController[i].isMoving)
                {
                    print(combatCycler.allCombatController[i].name + "is still moving");
                    stillMoving = true;
                }
            }
            yield return new WaitForSeconds(0.01f);
        }

        // The turn UI is restored only while combat goes on. When finished is set this block is
        // skipped, but the flag and weapon restores below still run. BellyFlop and Hop are both
        // marked used, and moved is set, for the rest of the turn.
        if (!combatCalculator.finished)
        {
            StartCoroutine(ResetButtonOnDelay(0.05f));

            combatCycler.CheckFleePosition();
            combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = false;
            Tracker.ST.uiController.UpdateStatSlider();
            ResetButton(true);
            combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
            Tracker.ST.uiController.skipTurnButton.SetActive(true);
            combatCycler.moved = true;
            abilityBase[abilityNum].usedThisTurn = true;
            abilityBase[Parser.GetAbilityNum(abilityBase, "Hop")].usedThisTurn = true;
            // Summoned entities do not get the quick slot bar back.
            if (!combatCycler.currentEntityController.summoned)
            {
                combatCycler.quickSlots.SetActive(true);
            }
            DisableAllEntityBuffers(false);
            quickSlotButton.buttonIsPressed = false;
            combatCycler.currentEntityController.positionIteration = 0;
            combatCycler.CheckButtonAvailability();
            SceneController.sceneController.disableAllClicking = false;
        }
        combatCalculator.endAfterAttacks = endAfterAttackStart;
        // The range saved in Phase2 goes back onto the captured weapon, so the fixed flop damage
        // does not carry into later attacks.
        flopWeapon.minDamage = bellyFlopMinDamage;
        flopWeapon.maxDamage = bellyFlopMaxDamage;
        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);

    }

    //Ability 2 - Arcing Shot
    // Longer Range, damage based on distance
    private void ArcingShot() // The button function
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        int abilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "ArcingShot");
        combatCycler.actionInProgress = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbility = true;
        // The range is widened by one at the far end and by two at the near end, then copied into
        // the temp ranges. For example, a 2..5 range becomes 0..6.
        combatCycler.maxRange += 1;
        combatCycler.minRange -= 2;
        combatCycler.tempMaxRange = combatCycler.maxRange;
        combatCycler.tempMinRange = combatCycler.minRange;
        combatCycler.attackAbility = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false);
        print("ARCING!");
    }

    /// <summary>
    /// This resolves the shot once a target is chosen. It validates the target, spends MP, adds a
    /// distance bonus to addDamageMod and passes the hit to AttemptToHit with the attack animation.
    /// </summary>
    private void ArcingShot_Phase2()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "ArcingShot");
        EntityStats defender = combatCalculator.defenders[0].GetComponent<EntityStats>();
        ItemBase myWeapon = combatCycler.currentEntityController.weaponIB;

        if (TestTargetValidity("ArcingShot", true))
        {
            return;
        }

        // Set costs and damage at the Start

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "ArcingShot");
        executingAbilityOrSpell = true;
        // The bonus is the straight-line distance less one, plus that same amount again for each
        // full 4 levels, with the level clamped to 1..cappedLevel; the sum is rounded to an int
        // and added onto any existing addDamageMod. A target 5 units away at level 8 gives dist 4
        // and 4 + 4 * 2 = 12. At level 3 the floor is 0 and the bonus is 4. An adjacent target
        // adds 0.
        float dist = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position)-1;
        addDamageMod += Mathf.RoundToInt(dist + (dist * Mathf.Floor(Mathf.Clamp(abilityBase[abilityNum].skill_Lvl,1,abilityBase[abilityNum].cappedLevel) / 4)));

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        combatCycler.currentEntityController.attackPosition = combatCalculator.defenders[0].transform.position;
        combatCalculator.AttemptToHit(abilityBase[abilityNum], true, true);
        combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, combatCalculator.defenders[0]);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        print("ArcingShot!");
    }
    //Ability 3 - Puncture
    private void Puncture()
    {
        // The damage type comes from the weapon, unless worn slot 5 holds an Arrow; then the
        // arrow's type is used.
        string damageType = combatCycler.currentEntityController.weaponIB.m_DamageType.ToString();
        if (combatCycler.currentEntityController.entityStats.myWornEquipmentIB[5].m_ItemType.ToString()=="Arrow")
        {
            damageType = combatCycler.currentEntityController.entityStats.myWornEquipmentIB[5].m_DamageType.ToString();
        }
        
        // Only a rooted entity is refused here, and only when the type is not Piercing. The button
        // and mods are reset and a "Not Piercing" pop-up is shown. An unrooted entity goes on with
        // any damage type.
        if (damageType!="Piercing" && combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Not Piercing", combatCycler.currentEntity.transform, 
                Vector3.zero, 1, 1f, new Color(1, 0, 0.9f, 1), Color.black));
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Puncture");
        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        // DmgModCalc's result is added to addDamageMod when the button is pressed, before a target
        // is picked. The multiplier is set later, in Puncture_Phase3.
        addDamageMod += DmgModCalc(abilityBase, abilityNum);
        combatCycler.tempMinRange = 1.89f;
        print("ABOUT TO CHECK RANGE");
        print(combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString());
        // Ranged weapons lose two tiles of reach. maxRange is then overwritten with tempMaxRange
        // for every weapon, so for a non-ranged weapon it takes whatever tempMaxRange already
        // held.
        if (combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged")
        {
            print("Reducing bow range");
            combatCycler.tempMaxRange = combatCycler.maxRange-2;
        }

        print("CHECKED RANGE");
        combatCycler.maxRange = combatCycler.tempMaxRange;
        combatCycler.attackAbility = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false);
        print("Puncturing!");
    }

    /// <summary>
    /// The work is deferred to a coroutine so the effect can be timed against the attack animation.
    /// </summary>
    private void Puncture_Phase2()
    {
        StartCoroutine(Puncture_Phase3());
    }

    IEnumerator Puncture_Phase3()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Puncture");
        EntityStats defender = combatCalculator.defenders[0].GetComponent<EntityStats>();
        ItemBase myWeapon = combatCycler.currentEntityController.weaponIB;

        if (TestTargetValidity("Puncture", true))
        {
            yield break;
        }

        // From here the ability commits: the cancel button is hidden and MP is spent.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;

        // Set Costs and damage at the Start

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Puncture");

        // The effect is loaded into the shared prefab field, spawned on the attacker and drawn 20
        // sorting orders above the attacker's sprite. It stays inactive until the timed reveal at
        // the end.
        prefab = Resources.Load("Prefabs/Spells/puncture_effect_1-1") as GameObject;
        var spellInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        spellInstance.transform.position = combatCycler.currentEntity.transform.position;
        spellInstance.GetComponent<SpriteRenderer>().sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;

        spellInstance.name = prefab.gameObject.name;

        // The Atan2 of the offset to the first defender, in degrees, turns the effect toward it.
        // For example, a defender 3 up and 3 right gives 45.
        float holder = Mathf.Atan2(combatCalculator.defenders[0].transform.position.y - spellInstance.transform.position.y,
            combatCalculator.defenders[0].transform.position.x - spellInstance.transform.position.x) * Mathf.Rad2Deg;

        spellInstance.transform.Rotate(0, 0, holder);
        spellInstance.SetActive(false);

        combatCycler.currentEntityController.attackPosition = combatCalculator.defenders[0].transform.position;
        combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, combatCalculator.defenders[0]);

        DisableAllEntityBuffers(false);
        EnableEntityBuffers(true, true,false);

        int obsLayerMask = LayerMask.GetMask("Obstructions");
        // The linecast runs along the line to the chosen defender but ten times as far. Colliders
        // behind the target on that line, in the Obstructions layer, are hit too.
        RaycastHit2D[] defenderFinder = Physics2D.LinecastAll(combatCycler.currentEntity.transform.position,
            (Vector2)combatCycler.currentEntity.transform.position + ((Vector2)combatCalculator.defenders[0].transform.position - 
            (Vector2)combatCycler.currentEntity.transform.position)*10, obsLayerMask);

        // The clicked defender is dropped, and the list is rebuilt only from what the line hits.
        combatCalculator.defenders.Clear();

        List<float> distances = new List<float>();
        if (defenderFinder.Length!=0)
        {
            print("Hit something");
            for (int i = 0; i < defenderFinder.Length; i++)
            {
                print(defenderFinder[i].collider.name);
                // Each in-range enemy hit before any blocking hit is added, so the line can strike
                // several enemies in a row. A hit that fails the enemy-and-range test is recorded
                // as blocking unless its collider name contains entityBuffer. Once one blocking
                // distance exists, no later enemy is added.
                if (combatCycler.enemiesList.Contains(defenderFinder[i].collider.gameObject.transform.parent.gameObject) && defenderFinder[i].distance <= combatCycler.tempMaxRange
                    && distances.Count == 0)
                {
                    print("Adding: " + defenderFinder[i].collider.gameObject.transform.parent.gameObject.name);
                    combatCalculator.defenders.Add(defenderFinder[i].collider.gameObject.transform.parent.gameObject);
                }
                else if (!defenderFinder[i].collider.name.Contains("entityBuffer"))
                {
                    distances.Add(defenderFinder[i].distance);
                }
            }
        }

        
        // The visual line stops at the nearest obstruction, or at maxRange when there is none.
        // Enemies beyond a wall are left out of the list above, since the hits come nearest
        // first.
        float lowestDis = combatCycler.maxRange;
        for (int i =0; i < distances.Count; i++)
        {
            if (distances[i] < lowestDis)
            {
                lowestDis = distances[i];
            }
        }

        // Only the x scale is stretched, along the rotation set above.
        spellInstance.transform.localScale = new Vector3(lowestDis, 0.5f, 1);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        // The multiplier is assigned, not added. It is 0.75 at level 1 and rises 0.05 per level,
        // so level 6 gives 1.0; the level is clamped to 1..cappedLevel.
        multDamageMod = 0.75f + (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1) * 0.05f;
        combatCalculator.AttemptToHit(abilityBase[abilityNum], true, true);
        combatCycler.currentEntityController.InitiateAttackAnimation();

        // The effect appears 0.45 s after the attack animation starts, or 0.85 s with a ranged
        // weapon.
        yield return new WaitForSeconds(0.45f);
        if (combatCycler.currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged")
        {
            yield return new WaitForSeconds(0.4f);
        }
        spellInstance.SetActive(true);

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Puncture", 0, 1);
        print("Puncturing!!!");
    }
    //Ability 4 - Split Shot
    private void SplitShot() // The button function
    {
        // With at most one enemy there is no second target: the button is reset.
        if (combatCycler.enemiesList.Count <= 1)
        {
            ResetButton(true);
            ResetMods();
            return;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        int abilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "SplitShot");
        combatCycler.actionInProgress = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbility = true;
        combatCycler.attackAbility = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false);
        print("SPLITTING SHOT!");
    }

    private void SplitShot_Phase2()
    {
        StartCoroutine(SplitShot_Phase3());
    }

    /// <summary>
    /// One chosen target becomes two. The second is the nearest living enemy, other than the first,
    /// that the attacker has line of sight to. Both go through one AttemptToHit, and after 0.85 s
    /// an effect is drawn to each.
    /// </summary>
    IEnumerator SplitShot_Phase3()
    {
        if (TestTargetValidity("SplitShot", true))
        {
            yield break;
        }
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "SplitShot");
        // DmgModCalc is added to the multiplier here, while addDamageMod is overwritten just
        // below.
        multDamageMod += DmgModCalc(abilityBase, abilityNum);
        GameObject target1 = combatCalculator.defenders[0];
        // holder starts far above any distance, and newEnemy starts at 99, which stays as it is
        // when no candidate qualifies.
        float holder = 9999; int newEnemy = 99;

        // The flat bonus is 0 at level 1 and rises by 1 per level.
        addDamageMod = 1 * (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl,1,abilityBase[abilityNum].cappedLevel)-1);
        //Checks for closest opponent
        for (int i = 0; i < combatCycler.allEnemiesList.Count; i++)
        {
            if (combatCycler.allEnemiesList[i].GetComponent<CombatController>().isDead == false)
            {
                print("checking: " + combatCycler.allEnemiesList[i].name);
               
                if (combatCycler.allEnemiesList[i] != combatCalculator.defenders[0]
                    && combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, combatCycler.currentEntity.transform.position,
                    combatCycler.allEnemiesList[i], Vector3Int.RoundToInt(combatCycler.allEnemiesList[i].transform.position), false))
                {
                    float dis = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCycler.allEnemiesList[i].transform.position);
                    // With <=, a later enemy at the same distance replaces an earlier one, so ties
                    // go to the higher index.
                    if (dis <= holder)
                    {
                        holder = dis;
                        newEnemy = i;
                    }
                }
            }
        }
        // With no second target, the defenders are cleared and the coroutine ends before
        // CalculateMPLoss, so no MP is spent.
        if (newEnemy == 99)
        {
            executingAbilityOrSpell = false;
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "SplitShot";
            yield break;
        }
        // defenders now holds the chosen target at index 0 and the nearest other enemy at index 1.
        combatCalculator.defenders.Add(combatCycler.allEnemiesList[newEnemy]);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "SplitShot");
        EntityStats defender = target1.GetComponent<EntityStats>();
        ItemBase myWeapon = combatCycler.currentEntityController.weaponIB;
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        combatCalculator.AttemptToHit(abilityBase[abilityNum], true, true);
        combatCycler.currentEntityController.CheckFlipWWeapon(combatCycler.currentEntityController, combatCalculator.defenders[0]);
        combatCycler.currentEntityController.InitiateAttackAnimation();

        prefab = Resources.Load("Prefabs/Spells/puncture_effect_1-1") as GameObject;
        // This 0.85 s equals the ranged delay in Puncture_Phase3 (0.45 + 0.4).
        yield return new WaitForSeconds(0.85f);

        // Each defender gets one effect, stretched over the full distance with no obstruction
        // check, and one random arrow sound at 0.75 of the master volume. Random.Range with int
        // bounds excludes the upper bound, so any index of arrowSounds can be picked.
        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        { 
            var spellInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            spellInstance.transform.position = combatCycler.currentEntity.transform.position;
            spellInstance.GetComponent<SpriteRenderer>().sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;

            spellInstance.name = prefab.gameObject.name;

            float dis = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[i].transform.position);

            float holder2 = Mathf.Atan2(combatCalculator.defenders[i].transform.position.y - spellInstance.transform.position.y,
                combatCalculator.defenders[i].transform.position.x - spellInstance.transform.position.x) * Mathf.Rad2Deg;

            spellInstance.transform.Rotate(0, 0, holder2);

            spellInstance.transform.localScale = new Vector3(dis, 0.5f, 1);
            spellInstance.SetActive(true);
            int soundNum = Random.Range(0, Tracker.ST.soundController.arrowSounds.Count);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.arrowSounds[soundNum], 
                0.75f * Tracker.ST.settingsController.masterSoundVolume);
        }

        print("SplitShot!");
    }
    //Ability 5 - Triple Shot
    private void TripleShot()// The button function
    {
        // Same guard as SplitShot: with at most one enemy, the button is reset.
        if (combatCycler.enemiesList.Count <= 1)
        {
            ResetButton(true);
            ResetMods();
            return;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        int abilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "TripleShot");
        combatCycler.tempMinRange = 1.89f;
        // Reach shrinks by three and both limits are written back to the cycler. For example, a
        // maxRange of 8 becomes 5, with the near limit at 1.89.
        combatCycler.tempMaxRange = combatCycler.maxRange - 3;
        combatCycler.maxRange = combatCycler.tempMaxRange;
        combatCycler.minRange = combatCycler.tempMinRange;
        combatCycler.actionInProgress = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbility = true;
        combatCycler.attackAbility = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false);
        print("SPLITTING SHOT!");
    }

    /// <summary>
    /// As with the other two-phase shots, the work runs in a coroutine started from here.
    /// </summary>
    private void TripleShot_Phase2()
    {
        StartCoroutine(TripleShot_Phase3());
    }

}
