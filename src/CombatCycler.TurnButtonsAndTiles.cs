/*
 * Part of the combat turn cycler, covering three jobs. It refreshes the acting entity's quick-slot
 * buttons. It ends a turn by skipping, delaying or fleeing, and each of these tears down the turn
 * UI and starts a new CycleTurn coroutine held in combatCycler. It also prepares the field: tile
 * strips are shifted and sometimes hidden, each combatant gets a spawn square with a path out to a
 * breakout point, and props and blockers are scattered on the cells left over. TestDestination
 * copies the tiles of successful paths into preservedTiles, and RandomizeProps skips every
 * preserved cell, so spawn testing has to run before prop generation for those paths to stay open.
 * Most methods read the shared current entity fields and the hero and enemy lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

//Combat Cycler that controls the way turns cycle each round
public partial class CombatCycler : MonoBehaviour
{
    /// <summary>
    /// Pairs quick choice i with child i of quickSlots, so quickSlots needs at least as many
    /// children as myQuickChoices has entries. Abilities are checked against cost, weapon type and
    /// once-per-turn use. Spells are checked against cost, learned or spellbook state, weapon type,
    /// per-turn and per-combat use, tier and silence. Dimmed buttons use half alpha, tier-blocked
    /// spells turn red and silenced spells turn purple.
    /// </summary>
    public void CheckButtonAvailability()
    {
        // Leaves every button as it is once the round has ended or is about to end.
        if (roundOver || roundOverPreEmpt) { return; }

        print("Checking Button Availability for: " + currentEntityStats.name);
        print("MP: " + currentEntityStats.manaPoints);
        print("Total MP: " + currentEntityStats.totalManaPoints);

        // Both lists come from the same SkillsHolder, and the Parser helpers below look
        // quick-choice names up in them.
        List<AbilityBase> abilityBase = currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        List<SpellBase> spellBase = currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        //Gets the highest condition/tier
        float highestConditionSpine = Mathf.Max(partyController.GetStatBonus(currentEntityStats.totalSPI), partyController.GetStatBonus(currentEntityStats.totalMND));
        // The spell tier cap is the larger of the SPI and MND stat bonuses plus one, with negative
        // results clamped to 0. For example, bonuses of 2 and 3 give a cap of 4, so tier 4 spells
        // pass and tier 5 spells turn red. Bonuses of -3 and -4 give -2, which clamps to 0.
        float highestAvailableTier = Mathf.Clamp(highestConditionSpine + 1, 0, 9999);

        bool isRanged = false;
        // The weapon type is compared by its enum name. Both "Ranged" and "Suck" count as ranged
        // for the usableWithRanged and usableWithMelee checks below.
        if (currentEntityController.weaponIB.m_WeaponType.ToString() == "Ranged" || currentEntityController.weaponIB.m_WeaponType.ToString() == "Suck") { isRanged = true; }

        //Checks each quickchoice and sets the button to active or inactive
        for (int i = 0; i < currentEntityStats.myQuickChoices.Count; i++)
        {
            // Button i is the i-th child of quickSlots, matched by position only.
            var quickSlotButton = quickSlots.transform.GetChild(i).GetComponent<QuickSlotButton>();

            //Sets ability information for quickchoices
            if (Parser.DetermineIfAbility(abilityBase, currentEntityStats.myQuickChoices[i]))
            {
                // Reached only when the choice name is one of the entity's abilities. Otherwise
                // the spell cost test below decides whether the spell branch runs.
                var abilityCheck = Parser.GetAbilityBase(abilityBase,
                                                         currentEntityStats.myQuickChoices[i]);

                //If the ability isn't too expensive or the entity is a boss
                if (Parser.GetAbilityCost(currentEntityStats, abilityBase,
                    currentEntityStats.myQuickChoices[i], currentEntityStats.isMonster) <= currentEntityStats.totalManaPoints
                    || currentEntityStats.isBoss)
                {
                    //Checks if it is usable with the current weapon type
                    if ((isRanged && abilityCheck.usableWithRanged)
                        || (!isRanged && abilityCheck.usableWithMelee))
                    {
                        //Checks if ability is usable more than once per turn, sets button state accordingly
                        if (abilityCheck.usableOncePerTurn && abilityCheck.usedThisTurn)
                        {
                            // An ability that may be used once per turn and was already used is
                            // dimmed and disabled, but its outOfMagic flag is left as it was.
                            quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                            quickSlotButton.thisButton.interactable = false;
                            print(abilityCheck.skillName + ": Not Available");
                        }
                        else
                        {
                            quickSlotButton.buttonImage.color = new Color(1, 1, 1);
                            quickSlotButton.thisButton.interactable = true;
                            quickSlotButton.outOfMagic = false;
                        }
                    }
                    //Not usable with the current weapon type
                    else
                    {
                        quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                        quickSlotButton.thisButton.interactable = false;
                        // A weapon mismatch sets outOfMagic to true, the same flag a too-expensive
                        // ability gets.
                        quickSlotButton.outOfMagic = true;
                    }
                }
                //If the abilitycost is too high, it sets it to out of magic
                else
                {
                    // For abilities, bosses skip the cost test entirely, so a boss never reaches
                    // this branch.
                    quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                    quickSlotButton.thisButton.interactable = false;
                    quickSlotButton.outOfMagic = true;
                }
            }
            //Checks if its spellbase
            else if (Parser.GetSpellCost(currentEntityStats, spellBase,
                                        currentEntityStats.myQuickChoices[i],
                                        currentEntityStats.isMonster) > 0 || currentEntityStats.isBoss)
            {
                //Truncated bools for spellbase getters either inspellbook or learned
                var sbInsp = spellBase[Parser.GetSpellNum(spellBase, currentEntityStats.myQuickChoices[i])].inSpellBook;
                // Both flags are read by spell index before the Seeking Missile sync below, which
                // changes only level and progress.
                var sbLearned = spellBase[Parser.GetSpellNum(spellBase, currentEntityStats.myQuickChoices[i])].isLearned;

                // This branch runs only when the spell costs more than 0 or the entity is a boss.
                // A choice that matches neither branch, and is not "Blank", keeps the button state
                // from the last check.
                var spellCheck = Parser.GetSpellBase(spellBase,
                                                currentEntityStats.myQuickChoices[i]);

                //Seeking missile shares the level and progress of magic missile
                if (spellCheck.skillName == "SeekingMissile" && heroesList.Contains(currentEntity)
                    && !currentEntityController.summoned)
                {
                    // Only for heroes that are not summoned. A hero without MagicMissile has it
                    // added through the party controller, using the hero's index in partyMembers,
                    // and then the lookup is repeated.
                    var magicMissileSpellbase = Parser.GetSpellBase(spellBase, "MagicMissile");

                    if (magicMissileSpellbase == null)
                    {
                        List<string> toAdd = new List<string>();
                        toAdd.Add("MagicMissile");

                        Tracker.ST.partyController.AddSpellsToHero(
                            Tracker.ST.partyController.partyMembers.IndexOf(currentEntity),
                            toAdd, false);

                        magicMissileSpellbase = Parser.GetSpellBase(spellBase, "MagicMissile");
                    }

                    // The copy runs on every availability check, so Seeking Missile's level and
                    // progress follow MagicMissile each turn.
                    spellCheck.skill_Lvl = magicMissileSpellbase.skill_Lvl;
                    spellCheck.skill_Progress = magicMissileSpellbase.skill_Progress;
                }

                //Spellcost is less than the entity total mana
                if (Parser.GetSpellCost(currentEntityStats, spellBase,
                                        currentEntityStats.myQuickChoices[i],
                                        currentEntityStats.isMonster) <= currentEntityStats.totalManaPoints)
                {
                    //In spellbook or learned
                    if (sbInsp || sbLearned)
                    {
                        //Checks if ranged or melee - same as above
                        if ((isRanged && spellCheck.usableWithRanged)
                            || (!isRanged && spellCheck.usableWithMelee))
                        {
                            // The button is enabled first and may be dimmed again just below. In
                            // that case outOfMagic stays false, so a spent spell looks different
                            // from one the entity cannot afford.
                            quickSlotButton.buttonImage.color = new Color(1, 1, 1);
                            quickSlotButton.thisButton.interactable = true;
                            quickSlotButton.outOfMagic = false;

                            //Checks if its used once per turn and useable times per combat
                            if ((spellCheck.usableOncePerTurn && spellCheck.usedThisTurn)
                                || spellCheck.timesPerCombat == 0)
                            {
                                // Disabled when a once-per-turn spell was already used this turn,
                                // or when timesPerCombat has reached exactly 0.
                                quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                                quickSlotButton.thisButton.interactable = false;
                            }
                        }
                        //If not usable with weapon types
                        else
                        {
                            // Unlike abilities, spells have no boss bypass on cost. A boss reaches
                            // this branch from the spell test, but is still held to the mana
                            // comparison above.
                            quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                            quickSlotButton.thisButton.interactable = false;
                            quickSlotButton.outOfMagic = true;
                            print(spellCheck.skillName + ": Not Available, No MP");
                        }
                    }
                    //Otherwise set to inactive
                    else
                    {
                        quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                        quickSlotButton.thisButton.interactable = false;
                        quickSlotButton.outOfMagic = true;
                        print(spellCheck.skillName + ": Not Available, No MP");
                    }
                }
                //If the mana points is too high sets it to inactive as well
                else
                {
                    quickSlotButton.buttonImage.color = new Color(1, 1, 1, 0.5f);
                    quickSlotButton.thisButton.interactable = false;
                    quickSlotButton.outOfMagic = true;
                    print(spellCheck.skillName + ": Not Available, No MP");
                }

                //If button is interactable will also check the tier of the spell against the highest available tier and disable if too high
                if (quickSlotButton.thisButton.interactable)
                {
                    // This check can only take a button away, because it runs only while the
                    // button is still interactable. With a cap of 4, a tier 5 spell that passed
                    // every earlier check turns red and is disabled.
                    if (spellCheck.spellTier <= highestAvailableTier)
                    {
                        quickSlotButton.thisButton.interactable = true;
                    }
                    else
                    {
                        quickSlotButton.thisButton.interactable = false;
                        quickSlotButton.buttonImage.color = Color.red;
                    }
                }

                //If the entity is silenced it sets the colour to purple
                if (currentEntityStats.silenced)
                {
                    // Silence is applied last, so it overrides every state set above. It keeps the
                    // red and alpha channels and sets green to 0 and blue to 1. White (1,1,1,1)
                    // becomes (1,0,1,1), red also becomes (1,0,1,1), and a dimmed (1,1,1,0.5)
                    // becomes (1,0,1,0.5). It is applied only in the spell branch.
                    quickSlotButton.buttonImage.color = new Color(quickSlotButton.buttonImage.color.r, 0, 1, quickSlotButton.buttonImage.color.a);
                    quickSlotButton.thisButton.interactable = false;
                }
            }

            //If the quickslot button is blank it will just set it to default
            if (currentEntityStats.myQuickChoices[i] == "Blank")
            {
                // "Blank" is checked after both branches, so an empty slot always ends up white
                // and interactable whatever state was set earlier.
                quickSlotButton.buttonImage.color = new Color(1, 1, 1);
                quickSlotButton.thisButton.interactable = true;
                quickSlotButton.outOfMagic = false;
            }
        }
    }

    /// <summary>
    /// Ends the acting entity's turn with no action. It switches the UI to Narrative, hides
    /// outlines, range rings and the turn buttons, stops the movement blend, and logs the skip. It
    /// then moves the cycle index on and starts a fresh CycleTurn coroutine.
    /// </summary>
    public void SkipTurn()
    {
        Tracker.ST.buttonLists.combatState = WindowStates.Narrative;

        Tracker.ST.uiController.ResetTurnOutliners();

        Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
        Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        uiController.skipTurnButton.SetActive(false);
        uiController.delayTurnButton.SetActive(false);
        uiController.autoTurnButton.SetActive(false);

        print("Skipping Turn");

        // Zeroing both blend parameters stops any walking animation left from movement this turn.
        currentEntityController.anim.SetFloat(Tracker.ST.gameVariables.combatMoveX, 0);
        currentEntityController.anim.SetFloat(Tracker.ST.gameVariables.combatMoveY, 0);

        currentEntityController.ToggleStanceOn();

        // The calls between here and the later reset to 0 run while the controller reports one
        // action left.
        currentEntityController.numberOfActionsLeft = 1;

        // Advances the turn index here. DelayTurn does not call this and reorders through
        // ChangeEntityNum instead.
        IncreaseCycleNum();

        combatCalculator.ResetValues();

        messageQueuer.logBook.Add(currentEntityStats.displayName + " skipped a turn.");

        combatAbilities.EmptyHighlightHolder();
        combatAbilities.EmptySecondaryHighlightHolder();

        turnInProgress = false;

        Tracker.ST.spellDetails.CancelSpellsCasting();

        // The action count is 0 before the next turn starts, so the skipped entity cannot act
        // again.
        currentEntityController.numberOfActionsLeft = 0;

        print("cyclTurn at 6");
        combatCycler = CycleTurn();
        // StartCoroutine runs CycleTurn at once up to its first yield, and that runs before the
        // skipped flag on the next line is set.
        StartCoroutine(combatCycler); 

        Tracker.ST.gameVariables.skipped = true;  
    }

    /// <summary>
    /// Ends the turn but puts the entity later in the order, moving it by amountToDelay through
    /// ChangeEntityNum. Unlike SkipTurn it destroys the generated skill, ability and spell buttons,
    /// sets the delayed flags, and does not advance entityCycleNum itself.
    /// </summary>
    public void DelayTurn(int amountToDelay)
    {
        foreach (Transform existingButtons in uiController.skillAbilitySpellButtonHolder) 
        { 
            // Destroy takes effect at the end of the frame, so removing children while looping
            // over the holder's transform does not break the loop.
            Destroy(existingButtons.gameObject); 
        }

        Tracker.ST.buttonLists.combatState = WindowStates.Narrative;

        Tracker.ST.uiController.ResetTurnOutliners();

        Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
        Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        print("Delaying Turn");

        currentEntityController.anim.SetFloat(Tracker.ST.gameVariables.combatMoveX, 0);
        currentEntityController.anim.SetFloat(Tracker.ST.gameVariables.combatMoveY, 0);

        currentEntityController.ToggleStanceOn();

        currentEntityController.delayed = true;

        // Reads allEntitiesList at entityCycleNum, so the index must still point at the acting
        // entity when this runs.
        ChangeEntityNum(allEntitiesList[entityCycleNum], amountToDelay);

        combatCalculator.ResetValues();

        messageQueuer.logBook.Add(currentEntityStats.displayName + " skipped a turn.");

        combatAbilities.EmptyHighlightHolder();
        combatAbilities.EmptySecondaryHighlightHolder();

        turnInProgress = false;

        print("cyclTurn at 7");

        // Unlike SkipTurn, the global delayed flag is set before CycleTurn starts, so code that
        // runs before the coroutine's first yield already sees it.
        Tracker.ST.gameVariables.delayed = true;

        combatCycler = CycleTurn();
        StartCoroutine(combatCycler);
    }

    public void RemoveFromDelayList()
    {
        // Removes the first occurrence of the current entity and does nothing if it is absent.
        if (delayTurnList.Contains(currentEntity)) { delayTurnList.RemoveAt(delayTurnList.IndexOf(currentEntity)); }
    }

    public void CheckFleePosition()
    {
        // An encounter flagged cannotFlee never shows the flee button.
        if (generateMonsterRoster.cannotFlee) { return; }

        //If its not a monster checks if the object is in the "flee" position (the edges)
        if (!currentEntityController.isMonster)
        {
            // Only non-monsters standing exactly on x = -7 or 6, or on y = -4 or 4, may flee. The
            // test uses exact float equality, so the entity must sit precisely on those edge
            // values. This method never hides the button.
            if (currentEntity.transform.position.x == -7 || currentEntity.transform.position.x == 6 ||
                currentEntity.transform.position.y == -4f || currentEntity.transform.position.y == 4f)
            {
                uiController.fleeButton.SetActive(true);
                print(currentEntity.name + " is able to FLEE");
            }
        }
    }

    /// <summary>
    /// Takes the current hero out of combat: the hero is deactivated, marked fled, moved from
    /// heroesList to fledHeroesList, and the turn index is advanced. The message goes to the log,
    /// the on-screen messages and the message queue, and then a new CycleTurn starts.
    /// </summary>
    public void Flee()
    {
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        currentEntity.SetActive(false);
        currentEntityController.fled = true;

        fledHeroesList.Add(currentEntity);
        heroesList.Remove(currentEntity);

        combatAbilities.EmptyHighlightHolder();
        combatAbilities.EmptySecondaryHighlightHolder();

        IncreaseCycleNum(); 
        combatCalculator.ResetValues();

        // The name comes from currentEC.entityStats, not currentEntityStats.
        string messageHere = currentEC.entityStats.displayName + "<color=#FFEB00> fled.</color>";

        messageQueuer.logBook.Add(messageHere);
        GF.AddMessage(messageHere);
        messageQueuer.messageQueue.Add(messageHere);

        turnInProgress = false;

        print("cyclTurn at 8");

        // Only when combatState equals 1 is the UI reset. The highlighter is sent back to the
        // screen point of the stored combat position and is shown again only when a controller or
        // WASD is in use.
        if (Tracker.ST.buttonLists.combatState == 1)
        {
            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;

            Tracker.ST.uiController.ResetTurnOutliners();

            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);

            Tracker.ST.buttonHighlighter.myTarget = null;
            Tracker.ST.buttonHighlighter.transform.position =
                Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(
                Tracker.ST.uiJoystickController.oldComabtPos);

            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();

            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        combatCycler = CycleTurn();
        StartCoroutine(combatCycler);
    }

    /// <summary>
    /// Reports whether placementLocation lies on a tile the entity must avoid. The location is
    /// turned into a cell by truncating and subtracting 1 on x and y, so (3.0, 2.0) becomes cell
    /// (2,1,0). Each avoidance tilemap is then shifted left by its parent's local x, truncated. A
    /// parent at x = 4.7 gives offset 4, so cell (-2,1) is queried. The method returns true at the
    /// first tilemap holding a tile whose name is in avoidanceTiles.
    /// </summary>
    public bool CheckForProhibitedTerrain(GameObject prohibitedEntity, Vector3 placementLocation)
    {
        //GameObject prohibitedEntity - monster to check - EntityController
        //Vector3 placementLocation - place to move it to
        Vector3Int vector3Location = new Vector3Int((int)placementLocation[0] - 1,
                                                    (int)placementLocation[1] - 1, 0);

        EntityController monsterEntity = prohibitedEntity.GetComponent<EntityController>();

        Vector3Int positionOffset = Vector3Int.zero;

        bool walkingOnProhibitedTerrain = false;

        print(monsterEntity.gameObject.name + " " + monsterEntity.avoidanceTilemaps.Count);
        // An entity with no avoidance tilemaps can stand anywhere, and the method returns false.
        if (monsterEntity.avoidanceTilemaps.Count > 0)
        {
            for (int i1 = 0; i1 < monsterEntity.avoidanceTilemaps.Count; i1++)
            {
                positionOffset.x = (int)monsterEntity.avoidanceTilemaps[i1].transform.parent.transform.localPosition.x;

                if (monsterEntity.avoidanceTilemaps[i1].GetTile(vector3Location - positionOffset) != null &&
                    monsterEntity.avoidanceTiles.Contains(
                    monsterEntity.avoidanceTilemaps[i1].GetTile(
                        vector3Location - positionOffset).name))
                {
                    print(vector3Location + " is on GRIT!");

                    walkingOnProhibitedTerrain = true;
                    break;
                }                
            }
        }

        print("Terrain Prohibited?: " + walkingOnProhibitedTerrain);

        return walkingOnProhibitedTerrain;
    }

    /// <summary>
    /// Kills every enemy at once and jumps to resolution. It first stops the turnEndAssesser
    /// coroutine so that coroutine does not run alongside this forced outcome.
    /// </summary>
    public void KillAll()
    {
        StopCoroutine(turnEndAssesser);

        foreach (GameObject monster in enemiesList)
        {
            EntityStats es = monster.GetComponent<EntityStats>();
            CombatController cc = monster.GetComponent<CombatController>();

            // Each enemy gets 0 hit points, stance and idle animator flags cleared, death
            // animation, camp roles cleared and death offsets for its weapon and shield. It is
            // also added to deadEnemiesList. enemiesList itself is not changed inside the loop.
            es.hitPoints = 0;

            cc.anim.SetBool(Tracker.ST.gameVariables.combatStance_OneHanded, false);
            cc.anim.SetBool(Tracker.ST.gameVariables.combatStance_TwoHanded, false);
            cc.anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);

            cc.anim.SetBool(Tracker.ST.gameVariables.isDead, true);

            cc.isDead = true;

            cc.entityController.ClearDeadCampRoles();

            cc.positionIteration = 1;

            cc.weaponOffsetHolder =  cc.weaponOffsetDeath;
            cc.shieldOffsetHolder = cc.shieldOffsetDeath;

            deadEnemiesList.Add(monster);

            // Each body moves 0.1 further along z, and the controller's stored pos is updated to
            // the new position.
            monster.transform.position = new Vector3(monster.transform.position.x,
                                                     monster.transform.position.y,
                                                     monster.transform.position.z + 0.1f);

            monster.GetComponent<CombatController>().pos = monster.transform.position;
        }

        StartCoroutine(CombatResolution());
    }

    /// <summary>
    /// Moves each tile strip sideways by a random whole amount within its tilemap's horizontal
    /// extent, and hides some strips. Child i of TileHolder is read together with
    /// tileMapPositions[i], so that list needs an entry for every child.
    /// </summary>
    public void PanTileStrips()
    {
        Vector3 newPos = new Vector3(0, 0, 0);
        for (int i = 0; i < TileHolder.transform.childCount; i++)
        {
            Tilemap currentTileMap = TileHolder.transform.GetChild(i).transform.GetChild(0).GetComponent<Tilemap>();
            // Example: an extent of 20 with a draw of 5.3 floors to 5. A tileMapPositions x of 2
            // leaves 3, and a bounds centre of 0 gives floor(0 + 3 - 8) = -5. Mathf.Sign returns 1
            // for 0, so a shift of 0 ends at -8.
            int rand = (int)Mathf.Floor(Random.Range(-currentTileMap.localBounds.extents.x, currentTileMap.localBounds.extents.x));

            print("***** " + currentTileMap.name + ": " + currentTileMap.localBounds.extents.x);
            print("Random Shift: " + rand);
            rand -= Mathf.RoundToInt(tileMapPositions[i].x);
            print("Random Shift Adjusted: " + rand);

            // newPos keeps y and z at 0, so each strip's local y and z are reset as well.
            newPos[0] = Mathf.Floor(-(currentTileMap.localBounds.center.x) + rand - Mathf.Sign(rand) * 8f);
            TileHolder.transform.GetChild(i).transform.localPosition = newPos;

            //If it should be hidden
            int rand2 = Random.Range(0, 7);
            if (rand2 == 1 && TileHolder.transform.GetChild(i).gameObject.name != "tileStrip_Water")
            {
                if (!TileHolder.transform.GetChild(i).gameObject.name.Contains("perm"))
                {
                    TileHolder.transform.GetChild(i).gameObject.SetActive(false);
                    TileHolder.transform.GetChild(i).gameObject.transform.position = new Vector3(0, 100, 0);
                }
            }
        }
    }

    /// <summary>
    /// Finds a spawn square for one combatant. Candidates are its start square and the surrounding
    /// two-layer offsets that pass TestTileEmpty and are not in takenSpaces. Monsters may use only
    /// squares with x &gt;= 0. A candidate needs a path to breakoutPos. A non-static entity also
    /// needs a path from an edge square back to the candidate. On success the square is marked
    /// taken and the path tiles are preserved. Otherwise the combatant is marked for deletion and
    /// the method returns false.
    /// </summary>
    public bool TestDestination(CombatController cController, EntityController eController)
    {
        availableSpawnTiles.Clear();

        Vector3 breakoutPos = new Vector3(0, 0, -1);

        breakoutPos = TestValidityOfZero(cController, breakoutPos);


        // This is the first edge square: x is ±7 following the sign of the start position, where
        // Sign(0) gives +7. Inside the loop x is replaced for each candidate, and y stays 0.
        Vector3 combatStartTemp = new Vector3Int((int)Mathf.Sign(cController.combatStartPosition.x) * 7, 0, 0);

        print(cController.gameObject.name + " starting square is " + combatStartTemp);

        testPather.closedList.Clear();

        print("Combat Start Position for " + cController.gameObject.name + ": " + cController.combatStartPosition);

        
        // Walking entities are tested against blockMask and flying ones against minorBlockMask,
        // through TestTileEmpty's blockMinor flag.
        bool minorBlock = !cController.entityController.entityStats.isFlying;

        print(TestTileEmpty(cController.combatStartPosition, minorBlock));

        if (TestTileEmpty(cController.combatStartPosition, minorBlock) && 
            !takenSpaces.Contains(cController.combatStartPosition))
        {
            availableSpawnTiles.Add(cController.combatStartPosition);
        }
        else
        {
            print("Initil Tile Was not Empty");
        }

        // Surrounding - '0' position

        for (int i = 0; i < surroundingTilesTwoLayers.Count; i++)
        {
            if (TestTileEmpty(cController.combatStartPosition + surroundingTilesTwoLayers[i], minorBlock) && 
                !takenSpaces.Contains(cController.combatStartPosition + surroundingTilesTwoLayers[i]))
            {
                if (cController.isMonster)
                {
                    // Monster candidates with x below 0 are dropped, which keeps monsters on the
                    // right half.
                    if (!((cController.combatStartPosition + surroundingTilesTwoLayers[i])[0] >= 0)) { continue; }
                }

                availableSpawnTiles.Add(cController.combatStartPosition + surroundingTilesTwoLayers[i]);
            }
        }

        bool positionFound = false;
        int iterations = 0;

        while (!positionFound && iterations < 100)
        {
            // The counter rises once per pass and again for each candidate tested. With 10
            // candidates, each pass adds 11, so the cap at 99 is reached within nine passes. With
            // no candidates the loop runs until the count reaches 99 and then fails.
            iterations += 1;

            preservedTilesTemp.Clear();

            for (int i = 0; i < availableSpawnTiles.Count; i++)
            {
                iterations += 1;

                //if it doesnt break out 
                if (!positionFound)
                {
                    // The edge square takes the candidate's side, using the sign of its x, and
                    // keeps the entity's current distance from the centre.
                    combatStartTemp.x = Mathf.Sign(availableSpawnTiles[i].x) * Mathf.Abs(cController.transform.position.x);

                    print("Testing position: " + availableSpawnTiles[i] + " for " + cController.name);
                    print("CombatStart position: " + cController.combatStartPosition + " for " + cController.name);

                    // combatStartPosition is overwritten by each candidate as it is tried, so
                    // after a failure it holds the last candidate tested.
                    cController.combatStartPosition = availableSpawnTiles[i];

                    //find a way out first no matter what
                    if (TestRun(true, cController.combatStartPosition, breakoutPos, cController, eController, 99))
                    {
                        // A static entry needs only the outbound path. It breaks out before any
                        // tiles are preserved and is not added to allSpawnPositions.
                        if (cController.entityStats.m_EntryType.ToString() == "Static")
                        {
                            takenSpaces.Add(cController.combatStartPosition);
                            positionFound = true;
                            break;
                        }

                        print("TestRun to 0 was successful");

                        // Tiles from a candidate whose return path later fails stay in the
                        // temporary list until the next pass clears it.
                        preservedTilesTemp.AddRange(testPather.closedList);


                        print("Testing if the same");
                        print(combatStartTemp);
                        print(cController.combatStartPosition);

                        //find a way back to it
                        if (TestRun(true, combatStartTemp, cController.combatStartPosition, cController, eController, 99))
                        {
                            preservedTilesTemp.AddRange(testPather.closedList);

                            print(cController.gameObject.name + " was able to find a way through");

                            allSpawnPositions.Add(cController.combatStartPosition);
                            takenSpaces.Add(cController.combatStartPosition);
                            positionFound = true;
                            break;
                        }
                        print(cController.gameObject.name + " was NOT able to find a way to " + cController.combatStartPosition);

                        positionFound = false;
                    }
                    else
                    {
                        positionFound = false;
                    }

                    print("StartPosition tested: " + cController.combatStartPosition);
                    print("Iteration: " + iterations);
                }
            }

            // The cap is checked after every pass, not per candidate.
            if (iterations >= 99) //if taking too long
            {
                print("!!! HAD TO BREAK FOR " + eController.gameObject.name);
                Debug.Log("<color=red>Error: </color>Breakout 1");
                cController.markedForDelete = true;
                return false;
            }
        }

        if (cController.entityStats.m_EntryType.ToString() != "Static")
        {
            // Non-static entities are placed on the edge square the return path started from, not
            // on the chosen spawn square.
            cController.transform.position = combatStartTemp;
        }

        // Preserved tiles are committed only here, after success, so a failed call adds nothing to
        // preservedTiles.
        for (int i = 0; i < preservedTilesTemp.Count; i++) { preservedTiles.Add(preservedTilesTemp[i]); }

        availableSpawnTiles.Clear();

        return true;
    }

    /// <summary>
    /// A tile counts as empty when a 2D raycast of length 5 from testPosition hits no collider in
    /// the chosen mask. blockMinor selects blockMask, and otherwise minorBlockMask is used.
    /// </summary>
    public bool TestTileEmpty(Vector2 testPosition, bool blockMinor)
    {
        int inputMask = minorBlockMask;

        if (blockMinor)
        {
            inputMask = blockMask;
        }

        if (Physics2D.Raycast(testPosition, Vector3.forward, 5f, inputMask).collider == null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the shared test pather and counts it as a success only when the closed list is
    /// non-empty and its last entry equals endPos. The closed list is left filled, and
    /// TestDestination copies it into the preserved tiles.
    /// </summary>
    public bool TestRun(bool squares,
                        Vector3 startPos,
                        Vector2 endPos,
                        CombatController cController,
                        EntityController eController,
                        int capAttempts)
    {
        testPather.FindPath(squares, eController.entityStats, startPos, endPos, eController.avoidanceTiles,
                            eController.avoidanceTilemaps, false, capAttempts);

        print("Ran Testrunner");

        if (testPather.closedList.Count > 0 && testPather.closedList[testPather.closedList.Count - 1] == endPos)
        {
            print("True");
            return true;
        }
        print("False");
        return false;
    }

    //Prop Generation
    public void RandomizeProps()
    {
        print("-----------==================== Generating Props =======================---------------");

        allSpots.Clear();

        Vector3 temperoryVector = Vector3.zero;

        for (int i = 0; i < preservedTiles.Count; i++)
        {
            temperoryVector = preservedTiles[i];
            temperoryVector[2] = -1;
            // The z of every preserved tile is set to -1 so it compares equal to the cell
            // positions built below, which also use z -1.
            preservedTiles[i] = temperoryVector;
        }

        // The combat light's cell is preserved as well, so no prop lands on it.
        preservedTiles.Add(new Vector3(combatLight.transform.position.x, combatLight.transform.position.y, -1));

        //Generates the random amount of props and blockers
        int propsAmount = UnityEngine.Random.Range(propHolderMin, propHolderMax);
        // The integer Random.Range excludes its maximum, so the counts fall between min and max -
        // 1.
        int blockersAmount = UnityEngine.Random.Range(propBlockersHolderMin, propBlockersHolderMax);

        print("propsAmount " + propsAmount);
        print("blockersAmount " + blockersAmount);

        Vector3 cellPosition = Vector3.zero;

        //This order matters as it needs it to, its not worth the overhead trying to make it more efficient for how it should work :(

        List<GameObject> propsGenerated = new List<GameObject>();

        if (Tracker.ST.gameVariables.ambushed)
        {
            for (int i = 0; i < surroundingTilesTwoLayers.Count; i++)
            {
                // On an ambush the two-layer offsets are also preserved. They are added as stored,
                // after the z rewrite above.
                preservedTiles.Add(surroundingTilesTwoLayers[i]);
            }
        }

        int layermask = LayerMask.GetMask("TransparentFX");

        //Checks all tiles and adds the ones that arent preserved
        foreach (Vector3Int pos in entireSpawnField.cellBounds.allPositionsWithin)
        {
            if (entireSpawnField.HasTile(pos))
            {
                // Cell to world adds 1 on x and y, the inverse of the -1 in
                // CheckForProhibitedTerrain. For example, cell (2,1) becomes (3,2,-1).
                cellPosition = pos;
                cellPosition[0] += 1;
                cellPosition[1] += 1; 
                cellPosition[2] = -1;

                //checks if its on the preserved list and checks if the tilemap is empty or not for it too
                if (!preservedTiles.Contains(cellPosition) && TestTileEmpty(new Vector2((int)cellPosition.x, (int)cellPosition.y), true))
                {
                    //Adds it to the list for generating props later
                    allSpots.Add(new Vector3((int)cellPosition.x, (int)cellPosition.y, -1));
                }
            }
        }

        //generate random props
        if (propHolder.childCount > 0)
        {
            for (int i = 0; i < propsAmount; i++)
            {
                if (allSpots.Count != 0)
                {
                    // A random free spot and a random template child are chosen. The spot is
                    // removed once used, so no two props or blockers share a cell. Once allSpots
                    // runs out, later loop steps place nothing.
                    int rand = UnityEngine.Random.Range(0, allSpots.Count);
                    GameObject propToAdd = Instantiate(propHolder.GetChild(UnityEngine.Random.Range(0, propHolder.childCount)).gameObject,
                                                       allSpots[rand],
                                                       Quaternion.identity);
                    propToAdd.SetActive(true);

                    allSpots.Remove(allSpots[rand]);

                    // Only props created in this call go into propsGenerated, and they are exempt
                    // from the overlap cleanup below.
                    propsGenerated.Add(propToAdd);
                }
            }
        }

        //generate blockers
        for (int i = 0; i < blockersAmount; i++)
        {
            if (allSpots.Count != 0)
            {
                if (propBlockersHolder.childCount > 0)
                {
                    int rand = UnityEngine.Random.Range(0, allSpots.Count);
                    GameObject propToAdd = Instantiate(propBlockersHolder.GetChild(UnityEngine.Random.Range(0, propBlockersHolder.childCount)).gameObject,
                                allSpots[rand],
                                Quaternion.identity);
                    propToAdd.SetActive(true);

                    allSpots.Remove(allSpots[rand]);
                }
            }
        }

        DisableTempBlockers();

        //Checks the existing props against the structure layer and removes those that are too close to another
        for (int i = allProps.Count - 1; i > -1; i--)
        {
            if (!propsGenerated.Contains(allProps[i].gameObject))
            {
                RaycastHit2D hit;
                //Checks the raycast against the tilemaps on structure layer
                hit = Physics2D.Raycast(allProps[i].transform.position, Vector3.forward, 5f, layermask);

                if (hit.collider != null)
                {
                    //Checks the prop against other props and determines if it should delete it before adding more collisions to it
                    if (allProps[i].maxHeight == 1)
                    {
                        if (hit.collider.name == "2orHigher" || hit.collider.name == "3orHigher" || hit.collider.name == "4orHigher")
                        {
                            if (allProps[i].transform.position.y > hit.collider.gameObject.transform.parent.gameObject.transform.position.y)
                            {
                                print("1 REMOVING PROP FOR BEING TOO CLOSE TO ANOTHER: " + allProps[i].name + " at: " + allProps[i].transform.position);
                                Destroy(allProps[i].gameObject);
                                allProps.RemoveAt(i);
                                continue;
                            }
                        }
                    }

                    if (allProps[i].maxHeight == 2)
                    {
                        if (hit.collider.name == "3orHigher" || hit.collider.name == "4orHigher")
                        {
                            if (allProps[i].transform.position.y > hit.collider.gameObject.transform.parent.gameObject.transform.position.y)
                            {
                                print("2 REMOVING PROP FOR BEING TOO CLOSE TO ANOTHER: " + allProps[i].name + " at: " + allProps[i].transform.position);
                                Destroy(allProps[i].gameObject);
                                allProps.RemoveAt(i);
                                continue;
                            }
                        }
                    }

                    if (allProps[i].maxHeight == 3)
                    {
                        if (hit.collider.name == "4orHigher")
                        {
                            if (allProps[i].transform.position.y > hit.collider.gameObject.transform.parent.gameObject.transform.position.y)
                            {
                                print("3 REMOVING PROP FOR BEING TOO CLOSE TO ANOTHER: " + allProps[i].name + " at: " + allProps[i].transform.position);
                                Destroy(allProps[i].gameObject);
                                allProps.RemoveAt(i);
                                continue;
                            }
                        }
                    }
                }
            }
        }

        //Disables the height objects of the remaining props
        for (int i = 0; i < allProps.Count; i++)
        {
            // Entries that are null or already destroyed are skipped before their height children
            // are hidden.
            if (allProps[i] != null)
            {
                if (allProps[i].fourOrHigher)
                {
                    allProps[i].fourOrHigher.SetActive(false);
                }
                if (allProps[i].threeOrHigher)
                {
                    allProps[i].threeOrHigher.SetActive(false);
                }
                if (allProps[i].twoOrHigher)
                {
                    allProps[i].twoOrHigher.SetActive(false);
                }
            }
        }
    }
}
