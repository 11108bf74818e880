/*
 * Resolves several melee and shout abilities for the acting combatant, each split into an entry
 * method and coroutine phases that run across frames. The abilities share combat state:
 * combatCycler supplies the acting entity, its controller and turn flags such as
 * waitingForResponse and actionInProgress. combatCalculator holds the attackers and defenders
 * lists that AttemptToHit consumes. Batter and Shield Bash push defenders one tile away by
 * snapping the attack direction to a whole-tile step and checking the path with a 2D linecast
 * before moving anyone. Frenzy dashes through each defender and back, and Howl lowers the defense
 * of each enemy that fails a fear check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Finds the enemies on a line from the attacker through the first chosen defender and strikes
    /// them together. It tries to knock each one a tile back, and when the straight tile is blocked
    /// it tries a side tile instead. On entry combatCalculator.defenders must hold at least one
    /// target, because defenders[0] is read before the list is rebuilt.
    /// </summary>
    IEnumerator Batter_Phase3()
    {
        print("Beginning Batter");
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        // abilityNum indexes the Batter entry in abilityBase; the damage modifier, the hit and the
        // ability check below all read that entry.
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Batter");

        addDamageMod += DmgModCalc(abilityBase, abilityNum);
        CombatController defenderController = combatCalculator.defenders[0].GetComponent<CombatController>();
        // The sweep only reports colliders on these two layers, and an entity is recognised
        // through the parent object of such a collider.
        int blastMask = LayerMask.GetMask(new string[] { "Obstructions", "TransparentFX" });

        DisableAllEntityBuffers(false);
        EnableEntityBuffers(true, true, false);
        OrientToTarget();
        // The end point is the attacker plus ten times the attacker-to-defender offset, so the
        // line runs well past the clicked target; with the attacker at (0, 0) and the defender at
        // (1, 1) it ends at (10, 10).
        RaycastHit2D[] hit = Physics2D.LinecastAll(combatCycler.currentEntity.transform.position, (Vector2)combatCycler.currentEntity.transform.position + ((Vector2)combatCalculator.defenders[0].transform.position - (Vector2)combatCycler.currentEntity.transform.position) * 10, blastMask);
        print(" VECTOR: " + ((Vector2)combatCycler.currentEntity.transform.position + ((Vector2)combatCalculator.defenders[0].transform.position - (Vector2)combatCycler.currentEntity.transform.position) * 10).ToString());
        // The list is emptied and rebuilt from the sweep, so the clicked defender stays a target
        // only if the line reports it.
        combatCalculator.defenders.Clear();
        if (hit.Length != 0)
        {
            print("1");
            for (int i = 0; i < hit.Length; i++)
            {
                print("2");
                print(hit[i].collider.name);
                // A hit counts only when its collider name does not contain "ice_block_1-1", its
                // parent is in allEntitiesList and allEnemiesList, and the attacker itself is not
                // in allEnemiesList.
                if (hit[i].collider.name.Contains("ice_block_1-1") == false && hit[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(hit[i].collider.gameObject.transform.parent.gameObject) && combatCycler.allEnemiesList.Contains(combatCycler.currentEntity) == false && combatCycler.allEnemiesList.Contains(hit[i].collider.gameObject.transform.parent.gameObject))
                {
                    // A pair where both attacker and target are in heroesList is left out.
                    if (combatCycler.heroesList.Contains(combatCycler.currentEntity) == false || combatCycler.heroesList.Contains(hit[i].collider.gameObject.transform.parent.gameObject) == false)
                    {
                        print(hit[i].collider.gameObject.transform.parent.gameObject.name);
                        combatCalculator.defenders.Add(hit[i].collider.gameObject.transform.parent.gameObject);
                    }
                }
            }
        }
        print("3");
        print(combatCalculator.defenders.Count);
        // With no valid target no mana is taken, activeAbilityName is set back to Batter, and
        // waitingForResponse is left as it was.
        if (combatCalculator.defenders.Count == 0)
        {            
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Batter";
            print("No targets. Resetting");
        }
        else
        {
            // Mana is charged only once at least one target is confirmed.
            CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Batter");
            for(int i = 0; i < combatCalculator.defenders.Count; i++)
            {
                print("Defenders in line: " + combatCalculator.defenders[i].name);
            }
            // The attack animation aims at defenders[0], the first target the sweep kept.
            combatCycler.currentEntityController.attackPosition = combatCalculator.defenders[0].transform.position;
            combatCycler.currentEntityController.InitiateAttackAnimation();
            // Hide the buffer of each defender that can be knocked back.
            for (int i = 0; i < combatCalculator.defenders.Count; i++)
            {
                EntityStats entStats = combatCalculator.defenders[i].GetComponent<EntityStats>();
                // Rooted or knockback-resistant defenders keep their buffer active, since the move
                // below skips them.
                if (entStats.rooted == false && entStats.resistKnockback == false)
                {
                    combatCalculator.defenders[i].GetComponent<CombatController>().entityStats.myBuffer.SetActive(false);
                    print("Disabling buffer for: " + combatCalculator.defenders[i].name);
                }
            }

            // Holds one path_blocker for each landing tile claimed in this pass; all of them are
            // destroyed once every defender has been handled.
            List<GameObject> tempBlockers = new List<GameObject>();
            
                // This quarter-second wait sits between starting the attack animation and moving
                // any defender.
                yield return new WaitForSeconds(0.25f);

            // Defenders are handled from the last kept entry back to the first, so blockers from
            // later entries already exist when earlier ones are tested.
            for (int i = combatCalculator.defenders.Count - 1; i > -1; i--)
            {
                print("Testing Directions for: " + combatCalculator.defenders[i].name);
                GameObject defender = combatCalculator.defenders[i];
                Vector3 shootDirection = defender.transform.position - combatCycler.currentEntity.transform.position;
                // Each axis is clamped to [-1, 1] and a fractional result is doubled, so an offset
                // of (3, -0.5) becomes (1, -1) and (0, 2) becomes (0, 1); a component of 0.25 only
                // reaches 0.5 and is settled by the rounding of the goal.
                shootDirection[0] = Mathf.Clamp(shootDirection[0], -1, 1);
                if (shootDirection[0] % 1 != 0)
                {
                    shootDirection[0] *= 2;
                }
                shootDirection[1] = Mathf.Clamp(shootDirection[1], -1, 1);
                if (shootDirection[1] % 1 != 0)
                {
                    shootDirection[1] *= 2;
                }
                print("Knock Direction: " + shootDirection.ToString());
                Vector3 newPosGoal = defender.transform.position + shootDirection;
                // The goal is rounded to whole tiles with z fixed at -1, so a defender at (2, 3)
                // pushed by (1, -1) aims for (3, 2, -1).
                newPosGoal = new Vector3(Mathf.RoundToInt(newPosGoal[0]), Mathf.RoundToInt(newPosGoal[1]), -1);
                print("New Pos: " + newPosGoal.ToString());
                // Rotating by 90 degrees turns (x, y) into (-y, x); for a push of (1, 0) the left
                // side-step is (0, 1) and the right one is (0, -1).
                Vector3 leftDirection = Quaternion.Euler(0, 0, 90) * shootDirection;// Gets direction to the Left.
                print("Left Direction: " + leftDirection.ToString());
                Vector3 rightDirection = Quaternion.Euler(0, 0, -90) * shootDirection;// Gets direction to the Right.
                print("Right Direction: " + rightDirection.ToString());


                // Only minorBlockMask layers can stop the push here, and the line runs from the
                // defender's unrounded position to the rounded goal.
                RaycastHit2D hitInfo = Physics2D.Linecast(defender.transform.position, newPosGoal, minorBlockMask);
                Vector3 finalPos = newPosGoal;
                // SOLVE FOR THE DIAGONAL MOVEMENT.
                if (hitInfo.collider != null)
                {
                    print("Hit: " + hitInfo.collider.name);
                    // (1000, 1000, 1000) marks that no landing tile was found; it stays unless one
                    // of the fallback paths below is clear.
                    finalPos = new Vector3(1000, 1000, 1000);
                    // The 1.89 limit admits tiles one step from the defender, straight or diagonal
                    // (distance 1 or about 1.41), and rejects two-step tiles; for a diagonal push
                    // of (1, 1) the left candidate lies at distance 2, so side-steps only come
                    // into play for straight pushes.
                    if (Vector2.Distance(defender.transform.position, newPosGoal + leftDirection) < 1.89f)
                    {
                        hitInfo = Physics2D.Linecast(defender.transform.position, newPosGoal + leftDirection, minorBlockMask);
                        if (hitInfo.collider == null)
                        {
                            finalPos = newPosGoal + leftDirection;
                            finalPos = new Vector3(Mathf.RoundToInt(finalPos[0]), Mathf.RoundToInt(finalPos[1]), -1);
                        }
                        else if (Vector2.Distance(defender.transform.position, newPosGoal + rightDirection) < 1.89f)
                        {
                            hitInfo = Physics2D.Linecast(defender.transform.position, newPosGoal + rightDirection, minorBlockMask);
                            if (hitInfo.collider == null)
                            {
                                finalPos = newPosGoal + rightDirection;
                                finalPos = new Vector3(Mathf.RoundToInt(finalPos[0]), Mathf.RoundToInt(finalPos[1]), -1);
                            }
                        }
                    }
                    // While the path is still blocked, the first two entries of surroundingTiles
                    // are tried around the original goal; the loop condition rechecks hitInfo, so
                    // it stops at the first clear one.
                    for (int j = 0; hitInfo.collider != null && j < 2; j++)
                    {
                        print("Trying all directions now");
                        // This distance is just the length of the surroundingTiles offset, so only
                        // entries shorter than 1.89 are tried.
                        if (Vector2.Distance(newPosGoal + combatCycler.surroundingTiles[j], newPosGoal) < 1.89f)
                        {
                            print("Trying again");
                            hitInfo = Physics2D.Linecast(defender.transform.position, newPosGoal + combatCycler.surroundingTiles[j], minorBlockMask);
                            if (hitInfo.collider == null)
                            {
                                finalPos = newPosGoal + combatCycler.surroundingTiles[j];
                                finalPos = new Vector3(Mathf.RoundToInt(finalPos[0]), Mathf.RoundToInt(finalPos[1]), -1);
                            }
                            else
                            {
                                print("Hit Again: " + hitInfo.collider.name);
                            }
                        }
                    }

                }
                else
                {
                    print("Did not hit anything");
                }
                // INSTANTIATE A GOAL DIRECTION MARKER
                // USE FINAL POSITION, BECAUSE ITS ALREADY SET CORRECTLY
                if (finalPos[0] == 1000)
                {
                    print("FinalPos was 1000, enabling buffer");
                    defender.GetComponent<EntityStats>().myBuffer.SetActive(true);
                }
                else
                {
                    // A path_blocker is placed on each landing tile that was found, including the
                    // straight goal when nothing was hit.
                    GameObject tempBlocker = GameObject.Instantiate(Resources.Load("Prefabs/Highlighters/path_blocker1") as GameObject, finalPos, Quaternion.identity);
                    tempBlockers.Add(tempBlocker);
                }

                EntityStats defenderStats = combatCalculator.defenders[i].GetComponent<EntityStats>();
                // Movement needs the last linecast to be clear, so a defender whose fallback
                // attempts all hit something stays put and takes the else branch.
                if (hitInfo.collider == null && defenderStats.rooted == false && defenderStats.resistKnockback == false)
                {
                    defenderStats.entityController.combatController.isMoving = true;
                    MoveTargetToLocation(combatCalculator.defenders[i], finalPos, shootDirection, 7f, 0.5f, true);
                }
                else
                {
                    // Knockback resistance gets a "Resisted" popup; a blocked path only logs the
                    // blocking collider.
                    if (defenderStats.resistKnockback)
                    {
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f, false, 0, true));
                    }
                    else
                    {
                        print("Something interfered");
                        if (hitInfo.collider != null)
                        {
                            print(hitInfo.collider.name);
                        }
                    }
                }
                print("Knock direction: " + shootDirection.ToString());

            }
            // The blockers are destroyed in the same frame the loop ends, right after the
            // MoveTargetToLocation calls are made.
            for (int i = tempBlockers.Count - 1; i > -1; i--)
            {
                Destroy(tempBlockers[i]);
            }
            
            // attackers is reset to the acting entity alone, and one AttemptToHit call resolves
            // the hit against every defender left in the list.
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            combatCalculator.AttemptToHit(abilityBase[abilityNum], true, true, 0);
            DisableAllEntityBuffers(false);
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Batter", 100, 1, true);
            print("Battering!");
            // Only this branch clears waitingForResponse; the no-target branch leaves it
            // untouched.
            combatCycler.waitingForResponse = false;
        }
    }
    /// <summary>
    /// Starts Shield Bash targeting and judges the shield only by its item name: blank_item gives a
    /// "No Shield" popup and resets the button and modifiers. Otherwise it clears highlights, sets
    /// the turn flags, sets a temporary range of 0 to 1, and shows attack options around the
    /// attacker.
    /// </summary>
    void ShieldBash()
    {
        if (combatCycler.currentEntityStats._ItemShield.name == "blank_item")
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("No Shield", combatCycler.currentEntity.transform, Vector3.zero, 1, 1, new Color(1, 1, 0, 1), Color.black, true, false, 0f, false, 0, true));
        }
        else
        {
            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            combatCycler.actionInProgress = true;
            combatCycler.waitingForResponse = true;
            combatCycler.bypassForEntityClick = true;
            combatCycler.resistKnockbackTemp = true;
            combatCycler.tempMinRange = 0;
            combatCycler.tempMaxRange = 1;

            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

            print("PREPARING TO SHIELD BASH!");
        }
    }
    /// <summary>
    /// Marks an ability as executing and stops waiting for input, then starts the resolving
    /// coroutine.
    /// </summary>
    void ShieldBash_Phase2()
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        StartCoroutine(ShieldBash_Phase3());
    }
    /// <summary>
    /// Resolves the bash against combatCalculator.defenders[0]: strength-based damage using the
    /// shield's item data, a possible stun, a short lunge, then a one-tile push. A true result from
    /// TestTargetValidity only sets waitingForResponse again and clears executingAbilityOrSpell,
    /// with nothing spent.
    /// </summary>
    IEnumerator ShieldBash_Phase3()
    {
        if (TestTargetValidity("ShieldBash", true))
        {
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
        }
        else
        {
            Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
            // The weapon's damage range is saved here and restored after AttemptToHit, because the
            // bash overwrites it for this one hit.
            float previousMinDamage = combatCycler.currentEntityController.weaponController.minDamage;
            float previousMaxDamage = combatCycler.currentEntityController.weaponController.maxDamage;

            ItemBase tempItemBase = combatCycler.currentEntityController.shieldController.gameObject.GetComponent<ItemHolder>().itemBase;
            // A throwaway GameObject carries an ItemHolder with the shield's item data, so
            // combatCalculator can use it as alternateItemBase during the hit; it is destroyed
            // further down.
            combatCalculator.alternateItemBaseObj = new GameObject();
            ItemHolder _ItemHolder = combatCalculator.alternateItemBaseObj.AddComponent<ItemHolder>();
            _ItemHolder.itemBase = tempItemBase;
            combatCalculator.alternateItemBase = _ItemHolder.itemBase;

            GameObject target = combatCalculator.defenders[0];
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            // The push direction is taken before any movement, from the attacker to the target.
            Vector3 knockDirection = target.transform.position - combatCycler.currentEntity.gameObject.transform.position;

            List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
            int abilityNum = Parser.GetAbilityNum(abilityBase, "ShieldBash");
            // Damage is totalSTR times (0.1 plus (level minus 1) times bluntMult), with level
            // clamped to [1, cappedLevel]; with totalSTR 20, level 3 and bluntMult 0.05 this is 20
            // × 0.2 = 4, and max is set equal so there is no roll.
            combatCycler.currentEntityController.weaponController.minDamage = combatCycler.currentEntityStats.totalSTR * (0.1f + (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1) * abilityBase[abilityNum].bluntMult);
            combatCycler.currentEntityController.weaponController.maxDamage = combatCycler.currentEntityController.weaponController.minDamage;
            addDamageMod += DmgModCalc(abilityBase, abilityNum);
            combatCalculator.AttemptToHit(abilityBase[abilityNum], true, true, 0);

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[2], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // A stun is only attempted on a hit that leaves the defender with hit points above
            // zero.
            if (combatCalculator.didAnythingGetHit)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.bluntFleshHitSound[1], 1 * Tracker.ST.settingsController.masterSoundVolume);
                GameObject defender = combatCalculator.defenders[0];
                EntityStats tempDefenderStats = defender.GetComponent<EntityStats>();
                if (tempDefenderStats.hitPoints > 0)
                {
                    // The stun needs a stunnable defender and a true AbilityCheck against
                    // resistPhysical using the attacker's toHit; a false check shows nothing.
                    if (tempDefenderStats.cannotBeStunned == false && leveler.AbilityCheck(combatCycler.currentEntity, tempDefenderStats.resistPhysical, "ShieldBash", combatCycler.currentEntityStats.toHit, 1, false) == true)
                    {
                        // The stun value equals the clamped level, so level 3 passes 3 along with
                        // that level.
                        float debuffStun = 1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
                        CalculateStatChanges((int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel), "Stunned", "debuff_stun", "stunned", defender, debuffStun, 1, 10, 0, "debuff_effect_1-1", false, true, false);
                    }
                    else if (tempDefenderStats.cannotBeStunned)
                    {
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", tempDefenderStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f, false, 0, true));
                    }
                }
            }
            // The lunge goes 45% of the way to the target; with the attacker at (0, 0) and the
            // target at (1, 0) it reaches (0.45, 0).
            StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, target.transform.position, 0.45f), null, 0.2f, 0.475f));
            CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "ShieldBash");
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "ShieldBash", 0, 1, true);
            // KnockDirection should find the direction that is furthest away, then round it up to "1".
            knockDirection[0] = Mathf.Clamp(knockDirection[0], -1, 1);
            if (knockDirection[0] % 1 != 0)
            {
                knockDirection[0] *= 2;
            }
            knockDirection[1] = Mathf.Clamp(knockDirection[1], -1, 1);
            if (knockDirection[1] % 1 != 0)
            {
                knockDirection[1] *= 2;
            }
            Vector3 newPos = target.transform.position + knockDirection;
            newPos = new Vector3(Mathf.RoundToInt(newPos[0]), Mathf.RoundToInt(newPos[1]), -1);
            GameObject targetBuffer = target.GetComponent<EntityStats>().myBuffer;

            // Disable the abilities buffer.
            EnableEntityBuffers(false, true, false);
            // The target's buffer is hidden before the push; the loop below keeps it on the
            // destination tile.
            target.GetComponent<EntityStats>().myBuffer.SetActive(false);
            Destroy(combatCalculator.alternateItemBaseObj);
            combatCycler.currentEntityController.weaponController.minDamage = previousMinDamage;
            combatCycler.currentEntityController.weaponController.maxDamage = previousMaxDamage;
            // This push checks blockMask, not the minorBlockMask Batter uses, and has no side-step
            // fallback.
            RaycastHit2D hitInfo = Physics2D.Linecast(target.transform.position, newPos, blockMask);

            EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
            // The push needs a hit, a clear path, and a defender that is neither rooted nor
            // knockback-resistant; a resistant defender gets the popup even on a miss.
            if (combatCalculator.didAnythingGetHit && hitInfo.collider == null && defenderStats.rooted == false && defenderStats.resistKnockback == false)
            {
                yield return new WaitForSeconds(0.215f);
                // The controller's pos is set to the destination before the sprite starts to
                // travel.
                defenderStats.entityController.combatController.pos = newPos;
                // Speed starts at 6, or 8 for a diagonal push where |x| + |y| is 2, and drops by
                // 30 per second to a floor of 1; at 60 frames per second an 8 loses 0.5 per frame
                // and reaches 1 after 14 frames.
                float flySpeed = 6;
                if (Mathf.Abs(knockDirection[0]) + Mathf.Abs(knockDirection[1]) > 1)
                {
                    flySpeed += 2;
                }
                while (target.transform.position != newPos)
                {
                    // The buffer is held on the destination tile every frame while the sprite
                    // moves.
                    targetBuffer.transform.position = newPos;
                    target.transform.position = Vector3.MoveTowards(target.transform.position, newPos, Time.deltaTime * flySpeed);
                    flySpeed = Mathf.Clamp(flySpeed - 30 * Time.deltaTime, 1, 10);
                    print(flySpeed);
                    yield return null;
                }
            }
            else if (defenderStats.resistKnockback)
            {
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            }
            // The buffer returns to local zero under its owner whether or not the push ran.
            targetBuffer.transform.localPosition = Vector3.zero;

            DisableAllEntityBuffers(false);
            print("Shield Knocking direction: " + knockDirection.ToString());
            print("KNOCKING BACK!");
            combatCycler.waitingForResponse = false;
            StartCoroutine(EndSpellCasting(1, true));
        }
    }

    /// <summary>
    /// Starts Frenzy; after GetNearbyEntities runs, an empty combatCalculator.defenders list or a
    /// rooted attacker cancels the ability.
    /// </summary>
    void Frenzy()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 3, false, true, false, true, combatCycler.surroundingTiles);

        if (combatCalculator.defenders.Count < 1 || combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);
            // Enemies and summoned heroes also go through RebootActions; other entities only get
            // the button reset.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
        }
        else
        {
            combatCycler.resistKnockbackTemp = true;
            List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
            int abilityNum = Parser.GetAbilityNum(abilityBase, "Frenzy");
            combatCycler.actionInProgress = true;
            combatCycler.performAbCheckInCalc = true;
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            // The to-hit penalty equals the clamped skill level, so level 4 lowers addToHitMod by
            // 4.
            addToHitMod -= Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
            CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Frenzy");
            print("FLYING INTO A FRENZY!");
            // StartCoroutine runs Frenzy_Phase2 up to its first yield before returning, so the
            // first swing is already set up when executingAbilityOrSpell becomes true.
            StartCoroutine(Frenzy_Phase2(abilityBase[abilityNum]));
            executingAbilityOrSpell = true;
        }
    }

    /// <summary>
    /// Dashes the attacker to each defender in list order, with a swing, an attack effect and a
    /// camera shake at each. It then returns to the saved starting pos and resolves all hits with a
    /// single AttemptToHit call. The starting facing is saved first and restored at the end.
    /// </summary>
    IEnumerator Frenzy_Phase2(AbilityBase abilityBase)
    {
        DisableOutliners(true);
        combatCycler.currentEntityController.trailRenderer.enabled = true;
        GameObject attacker = combatCycler.currentEntity;
        CombatController attackerController = combatCycler.currentEntityController;
        Vector3 origin = attackerController.pos;
        bool flipDirection = attackerController.mySpriteRenderer.flipX;
        // Starting at 5000 means the extra flip below is skipped for the first target unless its x
        // is 5000.
        float previousX = 5000;
        // The first swing waits 0.25 seconds; once a dash loop has run for a frame, later targets
        // wait only 0.1.
        float waitTime = 0.25f;

        float flySpeed = 20;

        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        {
            flySpeed = 20;
            Vector3 target = combatCalculator.defenders[i].transform.position;

            CheckSpriteFlip(attackerController, target.x);
            // When two targets in a row share an x, the sprite, shadow, weapon and outliners are
            // toggled once more after CheckSpriteFlip.
            if (target.x == previousX)
            {
                attackerController.mySpriteRenderer.flipX = !attackerController.mySpriteRenderer.flipX;
                attackerController.myShadowSpriteRenderer.flipX = !attackerController.myShadowSpriteRenderer.flipX;
                attackerController.FlipWeapon();
                for (int j = 0; j < attackerController.entityController.extraOutliners.Count; j++)
                {
                    if (attackerController.entityController.extraOutliners[j] != null)
                    {
                        attackerController.entityController.extraOutliners[j].flipX = attackerController.mySpriteRenderer.flipX;
                    }
                }
            }

            attackerController.ToggleStanceOff();
            attackerController.anim.SetBool("OneHandedSwing", true);
            attackerController.PlayWeaponSound();
            yield return new WaitForSeconds(waitTime);
            attackerController.pos = target;
            // Animator speed 0 freezes the swing pose while the attacker dashes.
            attackerController.anim.speed = 0;
            while (attacker.transform.position != target)
            {
                // The outbound dash keeps a constant 20 units per second; only the return leg
                // slows down.
                attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, target, Time.deltaTime * flySpeed);
                if (attackerController.anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.25f)
                {
                    attackerController.anim.speed = 0;
                }
                print(attackerController.anim.GetCurrentAnimatorStateInfo(0).normalizedTime);
                print("Fly Speed: " + flySpeed.ToString());
                waitTime = 0.1f;
                yield return null;
            }
            attackerController.attackPosition = target;
            attackerController.GenerateAttackEffect();
            CameraShake.Shake(0.15f, 0.04f);
            // Only x is remembered for the next target's flip test.
            previousX = target[0];
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.1f);
        combatCycler.useAttackTypeAnim = false;
        // Animator speed goes back to attackAnimSpeed before the return leg.
        attackerController.anim.speed = attackerController.attackAnimSpeed;

        flySpeed = 20;

        Vector3 posTarget = origin;
        CheckSpriteFlip(attackerController, origin.x);
        attackerController.pos = posTarget;
        while (attacker.transform.position != posTarget)
        {
            attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, posTarget, Time.deltaTime * flySpeed);
            // The return starts at 20 units per second and loses 20 per second, not dropping below
            // 5.
            flySpeed = Mathf.Clamp(flySpeed - 20 * Time.deltaTime, 5, 60);
            print("Fly Speed: " + flySpeed.ToString());
            yield return null;
        }
        attackerController.ToggleStanceOn();
        // Facing and outliners go back to the saved flipX, so the attacker ends facing as it
        // started.
        attackerController.mySpriteRenderer.flipX = flipDirection;
        for (int i = 0; i < attackerController.entityController.extraOutliners.Count; i++)
        {
            if (attackerController.entityController.extraOutliners[i] != null)
            {
                attackerController.entityController.extraOutliners[i].flipX = flipDirection;
            }
        }
        // The hit is resolved only after the return trip, using the AbilityBase passed in by
        // Frenzy.
        combatCalculator.AttemptToHit(abilityBase, true, true, 0);
        print("FRENZYING!");
    }

    /// <summary>
    /// Starts Howl at once, with no targeting step.
    /// </summary>
    public void Howl()
    {
        EmptyHighlightHolder();
        executingAbilityOrSpell = true;
        EmptySecondaryHighlightHolder();
        StartCoroutine(Howl_Phase2());
    }

    /// <summary>
    /// Charges mana first, plays the cast animation and sound, and waits one second. Each enemy
    /// that fails the fear check then gets a defense debuff tied to the caster.
    /// </summary>
    IEnumerator Howl_Phase2()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Howl");

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Howl");

        float moveTimer = 1;
        combatCycler.currentEntityController.InitiateMagicAnimation();

        List<GameObject> myTargets = new List<GameObject>();
        // A copy of enemiesList is taken, so changes to that list during the wait do not alter who
        // is checked.
        myTargets.AddRange(combatCycler.enemiesList);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(moveTimer);
        for (int i = 0; i < myTargets.Count; i++)
        {
            EntityStats myTargetsStats = myTargets[i].GetComponent<EntityStats>();
            // Each target resists with its resistFear value; only a true result applies the
            // debuff.
            if (leveler.AbilityCheck(combatCycler.currentEntity, myTargetsStats.resistFear, "Howl", 0, 1, true) == true)
            {
                SpriteRenderer tempIcon = GF.GenerateBuffDebuff("debuff_defense", myTargets[i].GetComponent<CombatController>());
                myTargets[i].AddComponent<StatChange>();
                // The new StatChange is read as the last entry of the target's statChange list, so
                // adding the component must append it there.
                StatChange tempSC = myTargetsStats.statChange[myTargetsStats.statChange.Count - 1];
                tempSC.attachedTo = myTargets[i];
                tempSC.caster = combatCycler.currentEntity;
                tempSC.cycleOnCaster = true;
                // Defense drops by the clamped level, so level 2 gives -2; the timer is 1 plus
                // GF.GetLevelingCurve(1.25f, level, 1, 9999).
                tempSC.SB.modDefense = -(1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel));
                tempSC.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel)), 1, 9999);
                // Buff Controller is supplied.
                tempSC.buffController = combatCycler.buffController;
                tempSC.icons.Add(tempIcon);
                tempSC.SB.statChangeTitle = "Howl";
                // Initiate is called last, after every field, the icon and the buff controller are
                // set.
                tempSC.Initiate();
            }
        }
        // EndSpellCasting starts only after every target has been processed.
        StartCoroutine(EndSpellCasting(0.25f, true));
    }

    /// <summary>
    /// Starts Growl_Phase2 and only then sets executingAbilityOrSpell, so the coroutine's first
    /// segment runs before the flag changes.
    /// </summary>
    public void Growl()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        StartCoroutine(Growl_Phase2());
        executingAbilityOrSpell = true;
    }
}
