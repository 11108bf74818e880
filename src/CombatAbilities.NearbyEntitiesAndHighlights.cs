/*
 * Finds the targets around an attacker and manages combat highlighting for tile-based battles,
 * working through the lists and state held by combatCycler. Target search either reads the
 * occupant of each offset tile directly or line-casts toward each offset and accepts hits on
 * colliders whose name contains "entityBuffer". That is why entity buffers are switched on before
 * the casts and all switched off afterwards. Using an ability or spell charges mana and advances
 * mastery or learning, and announces masteries and unlocks for entities not in the enemy list.
 * Movement and attack display spawns highlighter objects, range rings and outline flashes;
 * highlighted positions can be read back with z fixed at -1, and stat changes are built as
 * StatChange components whose fields are set by name through reflection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Returns up to howManyTargets entities that sit on attackerPos plus each offset in
    /// potentialTiles, in the order the offsets are listed. Only entities on the wanted side are
    /// kept: with getEnemies, those on the other side from cC; with getAllies, those on the same
    /// side. An attacker found in neither side list yields nothing. When getBlocked is true,
    /// occupants are read straight from the tiles. Otherwise a line cast must reach each one's
    /// buffer collider. All buffers are hidden again before the list is returned.
    /// </summary>
    public List<GameObject> GetNearbyEntities(CombatController cC, bool disableOnLocation, Vector3 attackerPos, int howManyTargets, bool getBlocked, bool getEnemies, bool getAllies, bool addToDefenders, List<Vector3> potentialTiles)
    {
        print("GETTING NEARBY ENTITIES");

        // Obstacle layers stop the line casts too, so an entity behind a wall is not returned;
        // TransparentFX is added only while ignoreFXLayer is false.
        int layerMask = 0;
        if (!ignoreFXLayer)
        {
            layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");

        }
        else
        {
            layerMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding");
        }

        // Candidates collect in nearbyEntityBuffers in discovery order and only the first
        // howManyTargets of them are copied into the result, so the order of potentialTiles
        // decides who is picked.
        List<GameObject> nearbyEntityBuffers = new List<GameObject>();
        List<GameObject> nearbyEntities = new List<GameObject>();

        // The side lists are local copies, so adding a dead attacker below never changes
        // combatCycler's own lists.
        List<GameObject> allies = new List<GameObject>();
        allies.AddRange(combatCycler.heroesList);

        List<GameObject> enemies = new List<GameObject>();
        enemies.AddRange(combatCycler.enemiesList);

        print("Checking From: " + attackerPos.ToString());
        // Snaps the origin to whole units (z included) so that origin plus offset lands exactly on
        // a tile position.
        attackerPos = Vector3Int.RoundToInt(attackerPos);
        // Direct mode: walls and other entities do not block, every occupied offset tile is
        // considered.
        if (getBlocked)
        {
            // A dead attacker is no longer in the living hero or enemy list, so it is put back
            // into its side's local copy; without this the side checks below would match nothing
            // and the result would be empty.
            if (cC.isDead)
            {
                if (combatCycler.deadHeroesList.Contains(cC.gameObject))
                {
                    allies.Add(combatCycler.deadHeroesList[combatCycler.deadHeroesList.IndexOf(cC.gameObject)]);
                }
                if (combatCycler.deadEnemiesList.Contains(cC.gameObject))
                {
                    enemies.Add(combatCycler.deadEnemiesList[combatCycler.deadEnemiesList.IndexOf(cC.gameObject)]);
                }
            }
            for (int i = 0; i < potentialTiles.Count; i++)
            {
                var thisEntity = GetEntityAtLocation(attackerPos + potentialTiles[i]);
                if (thisEntity != null)
                {
                    // getEnemies and getAllies are tested independently, so passing both collects
                    // every entity on either side; the Contains checks keep each entity in the
                    // list once.
                    if (getEnemies)
                    {
                        if (allies.Contains(cC.gameObject))
                        {

                            if (enemies.Contains(thisEntity.gameObject))
                            {
                                if (!nearbyEntityBuffers.Contains(thisEntity.gameObject) && !nearbyEntities.Contains(thisEntity.gameObject))
                                {
                                    nearbyEntityBuffers.Add(thisEntity.gameObject);
                                }
                            }
                        }
                        else if (enemies.Contains(cC.gameObject))
                        {
                            if (allies.Contains(thisEntity.gameObject))
                            {
                                if (!nearbyEntityBuffers.Contains(thisEntity.gameObject) && !nearbyEntities.Contains(thisEntity.gameObject))
                                {
                                    nearbyEntityBuffers.Add(thisEntity.gameObject);
                                }
                            }
                        }
                    }
                    if (getAllies)
                    {
                        if (allies.Contains(cC.gameObject))
                        {

                            if (allies.Contains(thisEntity.gameObject))
                            {
                                if (!nearbyEntityBuffers.Contains(thisEntity.gameObject) && !nearbyEntities.Contains(thisEntity.gameObject))
                                {
                                    nearbyEntityBuffers.Add(thisEntity.gameObject);
                                }
                            }
                        }
                        else if (enemies.Contains(cC.gameObject))
                        {
                            if (enemies.Contains(thisEntity.gameObject))
                            {
                                if (!nearbyEntityBuffers.Contains(thisEntity.gameObject) && !nearbyEntities.Contains(thisEntity.gameObject))
                                {
                                    nearbyEntityBuffers.Add(thisEntity.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Buffers are turned on here for the line casts below; with disableOnLocation the buffer
        // of whatever stands on the origin tile is switched off again so the casts do not stop on
        // the attacker itself.
        if (disableOnLocation)
        {
            var newAttacker = GetEntityAtLocation(attackerPos); 
            EnableEntityBuffers(false, true, true);
            if (newAttacker != null)
            {
                GameObject thisAttacker = newAttacker.gameObject;
                print("Found this attacker");
                newAttacker.entityStats.myBuffer.SetActive(false); 
            }
        }
        else
        {
            EnableEntityBuffers(true, true, true);
        }
        GameObject closestEnemySummon = null;
        // Line-of-sight mode: for each offset, only the first collider along the segment counts,
        // so an entity hidden behind another entity's buffer or an obstruction is not collected.
        if (!getBlocked)
        {
            if (cC.isDead)
            {
                if (combatCycler.deadHeroesList.Contains(cC.gameObject))
                {
                    allies.Add(combatCycler.deadHeroesList[combatCycler.deadHeroesList.IndexOf(cC.gameObject)]);
                }
                if (combatCycler.deadEnemiesList.Contains(cC.gameObject))
                {
                    enemies.Add(combatCycler.deadEnemiesList[combatCycler.deadEnemiesList.IndexOf(cC.gameObject)]);
                }
            }
            for (int i = 0; i < potentialTiles.Count; i++)
            {
                print("Trying here: " + attackerPos.ToString() + potentialTiles[i].ToString());
                // The cast runs from the rounded origin to origin plus offset; a hit anywhere
                // along that segment, not only at its end, is taken.
                RaycastHit2D hit = Physics2D.Linecast(attackerPos, attackerPos + potentialTiles[i], layerMask);
                print(attackerPos + potentialTiles[i]);
                if (hit.collider != null)
                {
                    print("Nearby Entity Found: " + hit.collider.name);

                    // Only buffer colliders name a target; a hit on a wall or gate collider is
                    // simply ignored, and that direction yields nothing.
                    if (hit.collider.name.Contains("entityBuffer"))
                    {
                        // The buffer is a child of the entity, so its parent is the GameObject
                        // compared against the side lists.
                        closestEnemySummon = hit.collider.gameObject.transform.parent.gameObject;
                        print(closestEnemySummon.name);
                        print(closestEnemySummon);
                        if (getEnemies)
                        {
                            if (allies.Contains(cC.gameObject))
                            {
                                print("attacker is hero 1");
                                if (enemies.Contains(closestEnemySummon))
                                {
                                    if (!nearbyEntityBuffers.Contains(closestEnemySummon) && !nearbyEntities.Contains(closestEnemySummon))
                                    {
                                        nearbyEntityBuffers.Add(closestEnemySummon);
                                    }
                                }
                            }
                            else if (enemies.Contains(cC.gameObject))
                            {
                                print("attacker is enemy 1");
                                if (allies.Contains(closestEnemySummon))
                                {
                                    if (!nearbyEntityBuffers.Contains(closestEnemySummon) && !nearbyEntities.Contains(closestEnemySummon))
                                    {
                                        nearbyEntityBuffers.Add(closestEnemySummon);
                                    }
                                }
                            }
                        }
                        if (getAllies)
                        {
                            if (allies.Contains(cC.gameObject))
                            {
                                print("attacker is hero 2");
                                if (allies.Contains(closestEnemySummon))
                                {
                                    if (!nearbyEntityBuffers.Contains(closestEnemySummon) && !nearbyEntities.Contains(closestEnemySummon))
                                    {
                                        nearbyEntityBuffers.Add(closestEnemySummon);
                                    }
                                }
                            }
                            else if (enemies.Contains(cC.gameObject))
                            {
                                print("attacker is enemy 2");
                                if (enemies.Contains(closestEnemySummon))
                                {
                                    if (!nearbyEntityBuffers.Contains(closestEnemySummon) && !nearbyEntities.Contains(closestEnemySummon))
                                    {
                                        nearbyEntityBuffers.Add(closestEnemySummon);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    print("Blocked by: " + hit.collider);
                }
            }
        }
        for (int j = 0; j < nearbyEntityBuffers.Count; j++)
        {
            print("Nearby Entities: " + nearbyEntityBuffers[j].name);
        }
        // Takes min(found, howManyTargets) entries; e.g. five found with howManyTargets 2 keeps
        // the first two, and a negative limit makes the clamp return a negative bound so none are
        // taken.
        for (int i = 0; i < Mathf.Clamp(nearbyEntityBuffers.Count, 0, howManyTargets); i++)
        {
            nearbyEntities.Add(nearbyEntityBuffers[i]);
            print("Chosen Entity: " + nearbyEntities[i]);
            // Chosen entities are appended to combatCalculator.defenders without clearing it, so
            // repeated calls accumulate defenders.
            if (addToDefenders)
            {
                combatCalculator.defenders.Add(nearbyEntities[i]);
            }
        }
        // Leaves every buffer hidden, including the attacker's, whichever mode ran.
        DisableAllEntityBuffers(false);
        print("GOT " + nearbyEntities.Count + " NEARBY ENEMIES");
        return nearbyEntities;
    }

    /// <summary>
    /// Starts the casting animation and leaves the animator paused at speed 0; the intermediate
    /// assignment to 1 is overwritten on the next line.
    /// </summary>
    void PrepSpell(CombatController combatController)
    {
        combatController.InitiateMagicAnimation();

        if (combatController.anim.speed == 0) { combatController.anim.speed = 1; }

        combatController.anim.speed = 0;
    }
    /// <summary>
    /// Shows the buffer collider of each entity, reading allCombatController and allEntityStats at
    /// the same index as allEntitiesList, so the three lists must stay parallel. Defaults skip the
    /// dead but include hidden entities.
    /// </summary>
    public void EnableEntityBuffers(bool skipMine = true, bool skipDead = true, bool skipHidden = false)
    {
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            // Destroyed or null entries test false in Unity and are passed over.
            if (combatCycler.allEntitiesList[i])
            {
                if (skipHidden && combatCycler.allCombatController[i].hidden) { continue; }
                if (skipDead && combatCycler.allCombatController[i].isDead) { continue; }
                if (combatCycler.allEntityStats[i])
                {
                    combatCycler.allEntityStats[i].myBuffer.SetActive(true);
                }
            }
        }
        // Runs after the loop so the current entity's buffer ends hidden even though the loop just
        // showed it.
        if (skipMine) { combatCycler.currentEntity.GetComponent<EntityStats>().myBuffer.SetActive(false); }
    }

    /// <summary>
    /// Hides every buffer listed in allEntityStats; unlike EnableEntityBuffers there is no null
    /// check here, so every entry must be alive.
    /// </summary>
    public void DisableAllEntityBuffers(bool skipMine = false)
    {
        for (int i = 0; i < combatCycler.allEntityStats.Count; i++)
        {
            combatCycler.allEntityStats[i].myBuffer.SetActive(false);
        }
        // With skipMine true the current entity's buffer is the one left visible afterwards.
        if (skipMine) { combatCycler.currentEntity.GetComponent<EntityStats>().myBuffer.SetActive(true); }
    }

    /// <summary>
    /// Hides the outline sprites of all entities and of vent cracks; called with false it only
    /// prints.
    /// </summary>
    public void DisableOutliners(bool disableAll = true)
    {
        print("Disabling Outliners");
        if (disableAll)
        {
            for (int i = 0; i < combatCycler.allEntityStats.Count; i++)
            {
                combatCycler.allEntityStats[i].entityController.outlinerSpriteRenderer.gameObject.SetActive(false);
            }
            // Vent cracks may be destroyed or lack an outline renderer, so both are checked before
            // hiding.
            for (int i = 0; i < combatCycler.ventCracks.Count; i++)
            {
                ProjectileController ventCracksProjectileController;
                if (combatCycler.ventCracks[i])
                {
                    ventCracksProjectileController = combatCycler.ventCracks[i].GetComponent<ProjectileController>();
                    if (ventCracksProjectileController.outlinerSpriteRenderer)
                    {
                        ventCracksProjectileController.outlinerSpriteRenderer.gameObject.SetActive(false);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Damage modifier grows linearly with skill level, capped at cappedLevel. E.g. dmgMod 1.0,
    /// dmgMult 0.1: level 4 gives 1.0 + 3 × 0.1 = 1.3; level 12 with cap 10 gives 1.0 + 9 × 0.1 =
    /// 1.9; level 0 is raised to 1 and gives 1.0.
    /// </summary>
    public float DmgModCalc(List<AbilityBase> abilityBase, int abilityNum)
    {
        float thisModAmount = abilityBase[abilityNum].dmgMod + ((Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1) * abilityBase[abilityNum].dmgMult);

        return thisModAmount; 
    }

    /// <summary>
    /// Charges mana for using skillName and advances its progress; pass abilityBase for an ability,
    /// spellBase for a spell, or both to run both passes with the same name. Ends by refreshing the
    /// stat slider.
    /// </summary>
    public void CalculateMPLoss(EntityStats entityStats, List<AbilityBase> abilityBase, List<SpellBase> spellBase, string skillName)
    {
        int abilityNum = 0;
        print("Checking for: "+ skillName);
        if (abilityBase != null)
        {
            print("Checking Cost of Ability");
            abilityNum = Parser.GetAbilityNum(abilityBase, skillName);
            // The ability cost is computed from entityStats, while the monster flag comes from the
            // current entity.
            GF.CalcualteMPLoss(entityStats, (int)Parser.GetAbilityCost(entityStats, abilityBase, skillName, combatCycler.currentEntityStats.isMonster)); 
            // Mastery grows each use by an amount from the user's MND plus the current entity's
            // learn-chance modifier.
            abilityBase[abilityNum].mastery += 0.03f * (entityStats.totalMND/10)+(combatCycler.currentEntityStats.modLearnChance/100) ; 

            print("Current Mastery of "+ abilityBase[abilityNum].skillName+": " + abilityBase[abilityNum].mastery);
            // isMastered makes the announcement fire once, on the use that first reaches 1.
            if (abilityBase[abilityNum].mastery >= 1 && abilityBase[abilityNum].isMastered == false)
            {
                abilityBase[abilityNum].isMastered = true;
                // Entities in allEnemiesList are marked mastered silently; only others produce
                // chat messages, log entries and endAlerts entries.
                if(combatCycler.allEnemiesList.Contains(entityStats.gameObject) == false)
                {
                    string text = entityStats.displayName + "<color=#D742FF> has mastered </color>" + "<color=#AFFBFF>" + abilityBase[abilityNum].skill_Text + "</color>";
                    combatCycler.endAlerts.Add(entityStats.displayName + "/Mastered/" + abilityBase[abilityNum].skillName);

                    GF.AddMessage( text); Tracker.ST.messageQueuer.messageQueue.Add( text);
                    Tracker.ST.messageQueuer.logBook.Add(text);

                    // Abilities whose lockedBy names the mastered skill are announced as unlocked;
                    // this loop only reports and changes no ability state itself.
                    for (int i = 0; i < entityStats.skillsHolder.myAbilities.Count; i++)
                    {
                        if(entityStats.skillsHolder.myAbilities[i].lockedBy == abilityBase[abilityNum].skillName)
                        {
                            if (combatCycler.allEnemiesList.Contains(entityStats.gameObject) == false)
                            {
                                string unlockedText = entityStats.displayName + "<color=#D742FF> has unlocked </color>" + "<color=#AFFBFF>" + entityStats.skillsHolder.myAbilities[i].skill_Text + "</color>";
                                combatCycler.endAlerts.Add(entityStats.displayName + "/Unlocked2/" + entityStats.skillsHolder.myAbilities[i].skillName);

                                GF.AddMessage( unlockedText); Tracker.ST.messageQueuer.messageQueue.Add( unlockedText);
                                Tracker.ST.messageQueuer.logBook.Add(unlockedText);
                            }
                        }
                    }
                }
            }

        }
        if (spellBase != null)
        {
            print("Checking Cost of Spell");
            abilityNum = Parser.GetSpellNum(spellBase, skillName);
            // The two summon spells pay the party's fixed summoning cost instead of the spell's
            // own cost.
            if (skillName != "SummonMonster" && skillName != "SummonVermin")
            {
                GF.CalcualteMPLoss(entityStats, (int)Parser.GetSpellCost(combatCycler.currentEntityStats, spellBase, skillName, combatCycler.currentEntityStats.isMonster)); }
            else
            {
                GF.CalcualteMPLoss(entityStats, Tracker.ST.partyController.summoningManaCost);
            }


            float modifiersLearnAmount = 0;
            string spellbase = spellBase[abilityNum].m_MagicType.ToString();
            // Only these magic types add a per-type bonus.
            if (spellbase == "Binding" || spellbase == "Binding" || spellbase == "Travelling" || spellbase == "Transmutation" || spellbase == "Transference")
            {
                // Reads the field named "mod" + type + "Magic" by reflection, e.g. Travelling
                // reads modTravellingMagic. The boxed value is unboxed straight to float, so that
                // field must exist and be declared float or this throws.
                modifiersLearnAmount = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats) / 100;
            }
            // The general learn-chance bonus applies to every spell type.
            modifiersLearnAmount += combatCycler.currentEntityStats.modLearnChance / 100;

            // Captures whether the spell was below half learned before this use, so unlocks are
            // announced only on the use that crosses 0.5.
            bool justDoneLearning = spellBase[abilityNum].percentLearned < .5f;

            // E.g. percentLearned 0.45 with an increment of 0.1 reaches 0.55, which crosses the
            // 0.5 mark and triggers the unlock announcements below.
            spellBase[abilityNum].percentLearned += 0.1f * (entityStats.totalMND / 10) * spellBase[abilityNum].learnMultiplier + modifiersLearnAmount;


            // isLearned keeps the memorized announcement to a single time, on the first use
            // reaching 1.
            if (spellBase[abilityNum].percentLearned >= 1 && spellBase[abilityNum].isLearned == false)
            {
                spellBase[abilityNum].isLearned = true;
                if (combatCycler.allEnemiesList.Contains(entityStats.gameObject) == false)
                {
                    string text = entityStats.displayName + "<color=#D742FF> has memorized </color>" + "<color=#AFFBFF>" + spellBase[abilityNum].skill_Text + "</color>";
                    combatCycler.endAlerts.Add(entityStats.displayName + "/Memorized/" + spellBase[abilityNum].skillName);

                    GF.AddMessage(text); Tracker.ST.messageQueuer.messageQueue.Add(text);
                    Tracker.ST.messageQueuer.logBook.Add(text);
                }
            }
            // A single use can cross both 0.5 and 1, in which case both the memorized and the
            // unlock messages are posted.
            if (justDoneLearning == true && spellBase[abilityNum].percentLearned >= .5f)
            {
                for (int i = 0; i < entityStats.skillsHolder.mySpells.Count; i++)
                {
                    if (entityStats.skillsHolder.mySpells[i].lockedBy == spellBase[abilityNum].skillName)
                    {
                        if (combatCycler.allEnemiesList.Contains(entityStats.gameObject) == false)
                        {
                            string text = entityStats.displayName + "<color=#D742FF> has unlocked </color>" + "<color=#AFFBFF>" + entityStats.skillsHolder.mySpells[i].skill_Text + "</color>";
                            combatCycler.endAlerts.Add(entityStats.displayName + "/Unlocked1/" + entityStats.skillsHolder.mySpells[i].skillName);

                            GF.AddMessage(text); Tracker.ST.messageQueuer.messageQueue.Add(text);
                            Tracker.ST.messageQueuer.logBook.Add(text);
                        }
                    }
                }
            }
            // The achievement check runs after every spell use, learned or not.
            Tracker.ST.achievementController.TestAchivement("ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS");
        }

        Tracker.ST.uiController.UpdateStatSlider();
    }

    /// <summary>
    /// Returns the positions of all movement highlighters currently under highlighterHolder.
    /// </summary>
    public List<Vector3> GetHighlightedPositions()
    {
        List<Vector3> positions = new List<Vector3>();
        foreach (Transform child in combatCycler.highlighterHolder.transform)
        {
            Vector3 myPos = child.position;
            // z is forced to -1 so these positions compare equal to tile positions built with z =
            // -1, as in ShowAttackOptions.
            myPos[2] = -1f;
            positions.Add(myPos);
        }
        return positions;
    }
    /// <summary>
    /// Same as GetHighlightedPositions but for the secondary highlighter holder.
    /// </summary>
    public List<Vector3> GetHighlightedPositions2()
    {
        List<Vector3> positions = new List<Vector3>();
        foreach (Transform child in combatCycler.secondaryHighlighterHolder.transform)
        {
            Vector3 myPos = child.position;
            myPos[2] = -1f;
            positions.Add(myPos);
        }
        return positions;
    }


    /// <summary>
    /// Builds and starts a stat change on reciever: the field of SB named by debuffType gets the
    /// clamped modAmount, or overrideValue when that is non-zero. The effect lasts 1 +
    /// GetLevelingCurve(1.25, abilityLvl) timer units and is credited to the current entity.
    /// </summary>
    public StatChange CalculateStatChanges(int abilityLvl, string debuffName, string debuff_name, string debuffType, GameObject reciever, float modAmount, float lowClamp, float highClamp, float overrideValue = 0, string statModType = "debuff_effect_1-1", bool ongoingEffect = false, bool combatOnly = true, bool cycleOnCaster = true)
    {

        CombatController thisReceivingCombatController = reciever.GetComponent<CombatController>();
        EntityStats thisReceivingEntityStats = reciever.GetComponent<EntityStats>();
        // A StatChange component is always added, but for combatants the object configured and
        // returned is the last entry of the receiver's statChange list rather than this new
        // component.
        StatChange reciverStatChange = reciever.AddComponent<StatChange>();
        SpriteRenderer iconImage = GF.GenerateBuffDebuff(debuff_name, thisReceivingCombatController);

        if (thisReceivingCombatController != null)
        {
            reciverStatChange = thisReceivingEntityStats.statChange[thisReceivingEntityStats.statChange.Count - 1];
    
        }
        else if(reciever.GetComponent<WeaponController>() != null)
        {
            // Only for weapon holders does the new component stay the configured one, with the
            // item holder's stats attached.
            reciverStatChange.itemHolderStats = reciever.GetComponent<ItemHolder>();
        }

        reciverStatChange.attachedTo = reciever;

        // Zero means "no override", so an override can never set the field to 0; that needs
        // modAmount with clamps admitting 0.
        if (overrideValue == 0)
        {
            // SetValue receives a boxed float, so debuffType must name an existing float field of
            // SB or this throws.
            reciverStatChange.SB.GetType().GetField(debuffType).SetValue(reciverStatChange.SB, Mathf.Clamp(modAmount, lowClamp, highClamp));
        }
        else { reciverStatChange.SB.GetType().GetField(debuffType).SetValue(reciverStatChange.SB, overrideValue); }
        // An ongoing effect records which field it drives through ongoingEffectName.
        if(ongoingEffect == true)
        {
            reciverStatChange.SB.ongoingEffect = true;
            reciverStatChange.SB.ongoingEffectName = debuffType;
        }
        reciverStatChange.caster = combatCycler.currentEntity; reciverStatChange.cycleOnCaster = cycleOnCaster;


        reciverStatChange.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, abilityLvl, 1, 9999);
       
        reciverStatChange.buffController = Tracker.ST.buffController;
        reciverStatChange.icons.Add(iconImage);
        reciverStatChange.SB.statChangeTitle = debuffName;
        reciverStatChange.SB.statModType = statModType;
        reciverStatChange.clearAtEndOfCombat = combatOnly;

        // Registered globally before Initiate so the change is listed even if Initiate ends it at
        // once.
        Tracker.ST.gameVariables.globalStatChangesList.Add(reciverStatChange);

        // Initiate runs last, after every field above has been set.
        reciverStatChange.Initiate();

        return reciverStatChange; 
    }

    /// <summary>
    /// Rebuilds the movement highlighters for cC from combatCycler.availableMoves. It does nothing
    /// once the turn cycle has started or when cC is not the current entity, and finishes in one
    /// frame.
    /// </summary>
    public IEnumerator ShowAvailableMoves(CombatController cC, int moveCountOffset)
    {
        if (combatCycler.turnCycleStarted) { yield break; }
        if (cC != combatCycler.currentEntityController) { yield break; }
        print("*********** Showing Available Moves for " + cC.name + " *************");
        // The controller cursor is placed on the current entity only when no skill buttons,
        // inventory or binary choice are open, and shown only for controller or WASD input while
        // cC is not attacking.
        if (combatCycler.lateCycle == true && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && Tracker.ST.uiController.inventoryToggle == false && !Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                if (cC.isAttacking == false)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
        }

        // The holder stays inactive while highlighters are spawned and is switched on once all are
        // in place.
        combatCycler.highlighterHolder.SetActive(false);
        cC.entityStats.myBuffer.SetActive(false);

        // Drops moves onto tiles held by living entities, except heroes that fled. Positions must
        // match exactly as Vector3s, and only the first matching entry is removed.
        for (int i = 0; i < combatCycler.allLivingEntitiesList.Count; i++)
        {
            int foundAtThisIndex = combatCycler.availableMoves.IndexOf(combatCycler.allLivingEntitiesList[i].transform.position);
            if (!combatCycler.fledHeroesList.Contains(combatCycler.allLivingEntitiesList[i]))
                if (combatCycler.availableMoves.Contains(combatCycler.allLivingEntitiesList[i].transform.position))
                {
                    combatCycler.availableMoves.RemoveAt(foundAtThisIndex);
                }
        }
        GameObject thisHighlighterSpawn = null;
        // Walks the moves from last to first, so highlighters are parented in reverse list order;
        // the counter rises once per highlighter.
        for (int i = combatCycler.availableMoves.Count - 1; i > -1; i--)
        {
            combatCycler.showAvailableMovesNum++;
            int thisMoveCount = combatCycler.showAvailableMovesNum;

            thisHighlighterSpawn = Instantiate(combatCycler.pathHighlighter, combatCycler.availableMoves[i], Quaternion.identity);
            thisHighlighterSpawn.transform.SetParent(combatCycler.highlighterHolder.transform);
  
            // Automatic entities get highlighters too, but inactive, so the positions exist
            // without being shown.
            if (cC.onAuto)
            {
                thisHighlighterSpawn.SetActive(false);
            }
        }
        combatCycler.highlighterHolder.SetActive(true);
        // middleTile is the holder's first child, which is the earliest parented highlighter still
        // under it.
        if (combatCycler.highlighterHolder.transform.childCount > 0)
        {
            Tracker.ST.uiController.middleTile = combatCycler.highlighterHolder.transform.GetChild(0).gameObject;
        }
        yield break;
    }

    /// <summary>
    /// Places the animated marker for a potential move inside the secondary holder and keeps it in
    /// animated_movement_highlighter so DropFinalMovementHighlighter can remove it.
    /// </summary>
    public void DropMovementHighlighter(Vector2 fromThisPosition)
    {
        print("Making Potential Movement Marker for " + combatCycler.currentEntity.name);
        prefab = Resources.Load("Prefabs/Effects/potential_movement_highlighter_1-1") as GameObject;
        combatCycler.animated_movement_highlighter = Instantiate(prefab, fromThisPosition, Quaternion.identity);
        combatCycler.animated_movement_highlighter.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
        combatCycler.animated_movement_highlighter.GetComponent<Animator>().speed = 1;
    }

    /// <summary>
    /// Replaces the potential-move marker with the final one, which is not parented to the
    /// secondary holder.
    /// </summary>
    public void DropFinalMovementHighlighter(Vector2 fromThisPosition)
    {
        print("Making Final Movement Marker");
        // While a skip is being prepared nothing changes, and the potential marker stays in place.
        if (combatCycler.preparingToSkip) { return; }

        Destroy(combatCycler.animated_movement_highlighter);
        prefab = Resources.Load("Prefabs/Effects/movement_highlighter_1-1") as GameObject;
        combatCycler.final_animated_movement_highlighter = Instantiate(prefab, fromThisPosition, Quaternion.identity);
    }

    /// <summary>
    /// Highlights every target that can be attacked from fromThisPosition: clears pie slices,
    /// outlines and secondary highlighters, draws range rings, then adds each qualifying target to
    /// highlightedOpponents, which is appended to rather than cleared here.
    /// </summary>
    public void ShowAttackOptions(Vector2 fromThisPosition, CombatController cC, bool showHighlighters, bool ignoreLOS = false, bool highlightAllLiving = false, string creatureType = "")
    {
        
        if (combatCycler.turnCycleStarted) { return; }
        foreach (Transform child in Tracker.ST.gameVariables.pieSliceHolder)
        {
            Destroy(child.gameObject);
        }

        print("SHOW ATTACK OPTIONS fo: " + cC.name);

        DisableOutliners(true);
        // The origin tile is rounded and given z = -1 before range and line-of-sight checks.
        Vector3 thisTilePos = Vector3Int.RoundToInt(fromThisPosition);
        thisTilePos[2] = -1;
        EmptySecondaryHighlightHolder();
        if (showHighlighters == true)
        {
            if(cC.onAuto == false)
            {
                GameObject attackHighlightPrefab = (GameObject)Resources.Load("Prefabs/Highlighters/attack_options_highlighter");
                GameObject attackHighlight = Instantiate(attackHighlightPrefab, fromThisPosition, Quaternion.identity) as GameObject;
                attackHighlight.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
            }
        }

        // targetList is used by reference; with highlightAllLiving every living entity is
        // considered instead.
        List<GameObject> thisTargetList = combatCycler.targetList;
        if (highlightAllLiving == true) { thisTargetList = combatCycler.allLivingEntitiesList; }

        PlaceRangeRing(fromThisPosition, combatCycler.maxRange, new Color(0, 1f, 0f, 38f / 255f));
        // An inner ring for a minimum range is drawn only above 1; minRange takes precedence over
        // tempMinRange.
        if (combatCycler.minRange > 1)
        {
            print("MIN RANGE: " + combatCycler.minRange);
            PlaceInnerRangeRing(fromThisPosition, combatCycler.minRange, new Color(0, 1f, 0f, .1097054f));

        }
        else if (combatCycler.tempMinRange > 1)
        {
            print("MIN RANGE2: " + combatCycler.tempMinRange);
            PlaceInnerRangeRing(fromThisPosition, combatCycler.tempMinRange, new Color(0, 1f, 0f, .1097054f));

        }
        print("Checking each living entity for attack vulnerability");
        foreach (GameObject thisTarget in thisTargetList)
        {
            print("Checking: "+ thisTarget.name);
            // Each target is looked up by its index in allEntitiesList, so every target must
            // appear there; hidden ones are skipped.
            if (combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(thisTarget)].hidden == true) { continue; }
            // A target qualifies when in range and in sight; when both highlightAllLiving and
            // ignoreLOS are set, range and sight are not checked at all.
            if ((combatCycler.IsMyTargetInRange(thisTilePos, thisTarget) && combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, thisTilePos, thisTarget, thisTarget.transform.position, ignoreLOS)) || (highlightAllLiving == true && ignoreLOS != false))
            {
                print("THIS DUDE IS VULNERABLE: "+ thisTarget.name);

                CombatController thisTargetCombatController = combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(thisTarget)];
                // An empty creatureType matches everyone; otherwise the primary or secondary
                // creature type name must match, or "Summoned" matches any summoned target.
                if (thisTargetCombatController.featController.m_CreatureType.ToString() == creatureType || creatureType == "" || thisTargetCombatController.featController.m_CreatureTypeSecondary.ToString() == creatureType || creatureType == "" || (creatureType == "Summoned" && thisTargetCombatController.summoned))
                {
                    // The red outline flash appears only on a hero's turn when that hero is not a
                    // summon; the target is still recorded in highlightedOpponents in either case.
                    if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.heroSummoned == false)
                    {
                        StartCoroutine(ActivateOutlineFlash(0f, thisTargetCombatController, thisTargetCombatController.entityController.outlinerSpriteRenderer, new Color(255f / 255f, 0f, 0f, 255f / 255f), 1f, 1, .01f, false, false, 0, 0, 0));
                    }
                    combatCycler.highlightedOpponents.Add(thisTarget);
                }
            }
        }

        PlaceRangeRing(fromThisPosition, combatCycler.maxRange, new Color(0, 1f, 0f, 38f / 255f));

        // Spell casting hides the inner ring drawn above.
        if(combatCycler.castingSpell == true) { Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Variant of ShowAttackOptions over a given target list. It does not stop once the turn cycle
    /// has started, draws no inner ring, has no "Summoned" match, and passes the target's rounded
    /// position to the sight check.
    /// </summary>
    public void ShowAttackOptionsWTargets(Vector2 fromThisPosition, CombatController cC, bool showHighlighters, bool ignoreLOS, bool highlightAllLiving, string creatureType, List<GameObject> myTargets)
    {
        foreach (Transform child in Tracker.ST.gameVariables.pieSliceHolder)
        {
            Destroy(child.gameObject);
        }

        print("SHOW ATTACK OPTIONS fo: " + cC.name);

        DisableOutliners(true);
        Vector3 thisTilePos = Vector3Int.RoundToInt(fromThisPosition);
        thisTilePos[2] = -1;
        EmptySecondaryHighlightHolder();
        if (showHighlighters == true)
        {
            if (cC.onAuto == false)
            {
                GameObject attackHighlightPrefab = (GameObject)Resources.Load("Prefabs/Highlighters/attack_options_highlighter");
                GameObject attackHighlight = Instantiate(attackHighlightPrefab, fromThisPosition, Quaternion.identity) as GameObject;
                attackHighlight.transform.SetParent(combatCycler.secondaryHighlighterHolder.transform);
            }
        }
        // highlightAllLiving replaces the supplied list entirely.
        if (highlightAllLiving == true) { myTargets = combatCycler.allLivingEntitiesList; }

        PlaceRangeRing(fromThisPosition, combatCycler.maxRange, new Color(0, 1f, 0f, 38f / 255f));

        print("Checking each living entity for attack vulnerability");
        foreach (GameObject thisTarget in myTargets)
        {
            print("Checking: " + thisTarget.name);
            if (combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(thisTarget)].hidden == true) { continue; }
            // The same bypass applies: highlightAllLiving with ignoreLOS accepts every non-hidden
            // target without range or sight checks.
            if ((combatCycler.IsMyTargetInRange(thisTilePos, thisTarget) && combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, thisTilePos, thisTarget, Vector3Int.RoundToInt(thisTarget.transform.position), ignoreLOS)) || (highlightAllLiving == true && ignoreLOS != false))
            {
                print("THIS DUDE IS VULNERABLE: " + thisTarget.name);

                CombatController thisTargetCombatController = combatCycler.allCombatController[combatCycler.allEntitiesList.IndexOf(thisTarget)];
                // An empty creatureType matches all targets; otherwise only the primary or
                // secondary type name is compared.
                if (thisTargetCombatController.featController.m_CreatureType.ToString() == creatureType || creatureType == "" || thisTargetCombatController.featController.m_CreatureTypeSecondary.ToString() == creatureType || creatureType == "")
                {
                    if (combatCycler.heroesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntityController.heroSummoned == false)
                    {
                        StartCoroutine(ActivateOutlineFlash(0f, thisTargetCombatController, thisTargetCombatController.entityController.outlinerSpriteRenderer, new Color(255f / 255f, 0f, 0f, 255f / 255f), 1f, 1, .01f, false, false, 0, 0, 0));
                    }
                    combatCycler.highlightedOpponents.Add(thisTarget);
                }
            }
        }

        // The outer ring is placed a second time after the target loop, as in ShowAttackOptions.
        PlaceRangeRing(fromThisPosition, combatCycler.maxRange, new Color(0, 1f, 0f, 38f / 255f));
    }
}
