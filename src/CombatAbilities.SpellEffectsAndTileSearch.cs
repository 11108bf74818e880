/*
 * Applies spell status effects to combat targets and picks tiles for teleporting, repositioning,
 * attacking and fleeing. AttachSpellEffectIE is a coroutine that waits briefly, then branches on
 * the effectType string. Each branch scales damage by the spell's clamped level, a per-element
 * multiplier and the attacker's totalSPI, and hands the result to AttachSpellEffect. The tile
 * helpers combine Physics2D casts against a layer mask with distance limits, spiral offsets and
 * pathfinding, and most of them switch entity buffers on or off around their casts. Several
 * helpers read or change shared combatCycler state, such as the current entity, the living-entity
 * list and lastResortPositions.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Reflection;
using System.Collections.Generic;

public partial class CombatAbilities : MonoBehaviour
{
    //Most effects are in this function.
    #region AttachSpellEffectIE
    public IEnumerator AttachSpellEffectIE(SpellBase spellBase, EntityStats attackerStats, GameObject spellDefender, string effectType, float spellDifficultyMult = 1)
    {
        
    //Specific spell effects might need to be delayed
        print("Attaching Spell Effect");
        // Because of this wait, the defender's state, such as inWater, is read a tenth of a second
        // after the coroutine starts rather than at the moment of the call.
        yield return new WaitForSeconds(0.1f);

    //Fire Spells, Vines, etc
        if (effectType == "Fire")
        {
            // thisCC is dereferenced right away, so the defender must carry a CombatController.
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Fire Effect to: " + spellDefender.name);
            // The level is clamp(skill_Lvl + bonusLevels, 1, cappedLevel), and each level above 1
            // adds fireMult; the result is then multiplied by totalSPI divided by ten. Example:
            // skill 3, bonus 1 and cap 5 give level 4; with fireMult 0.2 that is 1 + 3 * 0.2 =
            // 1.6, and totalSPI 20 doubles it to 3.2.
            float statMult = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * spellBase.fireMult) * (attackerStats.totalSPI/10);
            // A grounded defender standing in water gets no fire effect, and the coroutine ends
            // here. A flying defender is not affected by water.
            if (!thisCC.entityStats.isFlying && thisCC.entityController.inWater == true)
            {
                print("In Water?: " + thisCC.entityController.inWater.ToString());
                yield break;
            }
            if (thisCC.entityStats.cannotBeEngulfed == false)
            {
                {
                // Passes the defender's fire resistance, twice the clamped level, and the clamped
                // level times breakEffectMod. The last two values run from half to full fireDmg *
                // statMult. Example: fireDmg 10 with statMult 3.2 gives 16 and 32.
                AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistFire, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod,
                "on_fire_1-1",
                spellBase.onGoingEffect,
                spellBase.onGoingDamage,
                "OnFire",
                "Fire",
                "debuff_spell_1-1",
                (Mathf.RoundToInt(spellBase.fireDmg/2 * statMult)),
                (Mathf.RoundToInt(spellBase.fireDmg * statMult)));
                }
            }
        }

    //Ice Spells, Snow, etc
        if (effectType == "Ice")
        {
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Ice Effect");
            // Built the same way as the fire multiplier, but it uses iceMult.
            float statMult = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * spellBase.iceMult) * (attackerStats.totalSPI/10);
            // The ice effect is attached only when the defender can be both frozen and chilled.
            if (thisCC.entityStats.cannotBeFrozen == false && thisCC.entityStats.cannotBeChilled == false)
            {
                AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistIce, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod,
                "chilled_1-1",
                spellBase.onGoingEffect,
                spellBase.onGoingDamage,
                "Chilled",
                "Ice",
                "debuff_spell_1-1",
                (Mathf.RoundToInt(spellBase.iceDmg/2 * statMult)),
                (Mathf.RoundToInt(spellBase.iceDmg * statMult)));

                // The frost tint goes only on the UI slot of a party hero who is not summoned. The
                // slot index comes from matching the defender's name in the hero database.
                if(combatCycler.heroesList.Contains(spellDefender) && thisCC.summoned == false && Tracker.ST.partyController.partyMembers.Contains(spellDefender) == true){
                Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, spellDefender.name)].GetComponent<Image>().color = Tracker.ST.partyController.frostTint;
                }
            }
        }      

    //Poison Spells, Toxic Gas
        if (effectType == "Poison")
        {
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Poison Effect");
            float statMult = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * spellBase.poisonMult) * (attackerStats.totalSPI/10);
            // Unlike fire and ice, poison passes the full poisonDmg * statMult value as both of
            // the last two arguments, with no halved lower value.
            AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistPoison, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod,
            "poisoned_1-1",
            spellBase.onGoingEffect,
            spellBase.onGoingDamage,
            "Poisoned",
            "Poison",
            "debuff_spell_1-1",
            ((Mathf.RoundToInt(spellBase.poisonDmg * statMult))),
            ((Mathf.RoundToInt(spellBase.poisonDmg * statMult))));
            // Same tinting rule as ice, except that an entity in the allies list also keeps its
            // slot colour.
            if(combatCycler.heroesList.Contains(spellDefender) && thisCC.summoned == false && Tracker.ST.partyController.partyMembers.Contains(spellDefender) == true && combatCycler.alliesList.Contains(spellDefender) == false){
            Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, spellDefender.name)].GetComponent<Image>().color = Tracker.ST.partyController.poisonedTint;
            }
        }

    //Crush, Shear, Stab Spells, Vines, etc
        if (effectType == "Constrict")
        {
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Constricting Effect");
            // One constricted effect is attached per entry in constrictTypes, and each one draws
            // on its own damage type.
            for (int n = 0; n < constrictTypes.Count; n++)
            {
                string damageType = constrictTypes[n].ToLower();
                // The fields are found by reflection: an entry such as "Blunt" reads the public
                // fields bluntDmg and bluntMult. Each entry, once lowercased, must match fields of
                // type float with these suffixes, because the values are unboxed with a float
                // cast.
                FieldInfo field = spellBase.GetType().GetField(damageType + "Dmg");

                float baseDmg = (float)field.GetValue(spellBase);

                field = spellBase.GetType().GetField(damageType + "Mult");
                // Here totalSPI / 10 multiplies only the per-level term, not the whole bracket.
                // Example: level 4, multiplier 0.2 and totalSPI 20 give 1 + 3 * 0.2 * 2 = 2.2.
                float statMult = 1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * (float)field.GetValue(spellBase) * (attackerStats.totalSPI/10);

                print("Crushing Spell Multiplier: " + baseDmg.ToString() + " : " + statMult.ToString());
                // The lower damage value is one third of the upper one. The returned effect's
                // SB.difficultyToBreak is then raised by spellDifficultyMult, which defaults to 1.
                AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistPhysical, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod),
                "constricted_1-1",
                spellBase.onGoingEffect,
                spellBase.onGoingDamage,
                "Constricted",
                constrictTypes[n],
                "debuff_spell_1-1",
                Mathf.RoundToInt(baseDmg * statMult/3),
                Mathf.RoundToInt(baseDmg * statMult)).SB.difficultyToBreak += spellDifficultyMult;
            }
        }
    
    //Earth Rooting Spells 
        if (effectType == "Root")
        {
            // The default root effect is replaced by the embrace variant when lastEffect is named
            // rooted_embrace_1-1.
            string rootEffect = "rooted_1-1";
            //Upgraded Costume - Override Effect
            if (lastEffect && lastEffect.name == "rooted_embrace_1-1")
            {
                rootEffect = "rooted_embrace_1-1";
            }
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Rooting Effect");
            // The level scaling uses the mean of the blunt, slashing and piercing multipliers.
            // Example: 0.3, 0.3 and 0.0 average to 0.2.
            float baseDmgAvg = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * ((spellBase.bluntMult + spellBase.slashingMult + spellBase.piercingMult)/3)) * (attackerStats.totalSPI/10);
            // Base damage is the sum of all three physical damage types, for example 6 + 3 + 3 =
            // 12. This sum is then scaled by the averaged multiplier.
            float baseDmgTotal = (spellBase.piercingDmg + spellBase.slashingDmg + spellBase.bluntDmg);
            print("Spell Multiplier: " + baseDmgTotal.ToString() + " : " + baseDmgAvg.ToString());
            // Resisted with physical resistance but labelled Earth. As with constrict, the lower
            // value is a third of the upper one, and the break difficulty is raised afterwards.
            AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistPhysical, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod),
            rootEffect,
            spellBase.onGoingEffect,
            spellBase.onGoingDamage,
            "Rooted",
            "Earth",
            "debuff_spell_1-1",
            ((Mathf.RoundToInt(baseDmgTotal * baseDmgAvg/3))),
            (Mathf.RoundToInt(baseDmgTotal * baseDmgAvg))).SB.difficultyToBreak += spellDifficultyMult;
        }

    //Silence, Mana Blast, etc
        if (effectType == "Silence")
        {
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching Silence Effect");
            float statMult = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * spellBase.magicMult) * (attackerStats.totalSPI/10);
            // Silence is resisted by the defender's willpower rather than by a resistance stat.
            AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.willpower, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod),
            "silenced_1-1",
            spellBase.onGoingEffect,
            spellBase.onGoingDamage,
            "Silence",
            "Magic",
            "debuff_spell_1-1",
            ((Mathf.RoundToInt(spellBase.magicDmg/2 * statMult))),
            ((Mathf.RoundToInt(spellBase.magicDmg * statMult))));
        }

    //Mana Fire, Mana Blast, etc
        if (effectType == "ManaFire")
        {
            CombatController thisCC = spellDefender.GetComponent<CombatController>();
            print("Attaching ManaFire Effect to: " + spellDefender.name);
            float statMult = (1 + (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) - 1) * spellBase.magicMult) * (attackerStats.totalSPI/10);
            // Scaled like Silence from magicDmg and magicMult, but resisted by resistMagic.
            AttachSpellEffect(spellBase, spellDefender, thisCC, thisCC.entityStats.resistMagic, 2 * Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel), (Mathf.Clamp(spellBase.skill_Lvl + spellBase.bonusLevels, 1, spellBase.cappedLevel) * spellBase.breakEffectMod),
            "mana_fire_1-1",
            spellBase.onGoingEffect,
            spellBase.onGoingDamage,
            "ManaFire",
            "Magic",
            "debuff_spell_1-1",
            ((Mathf.RoundToInt(spellBase.magicDmg/2 * statMult))),
            ((Mathf.RoundToInt(spellBase.magicDmg * statMult))));
        }
    }
    #endregion





    //---Specific Ability Functions Below---//

    //Get the tiles available for teleporting
    #region GetTeleport
    public List<Vector3> GetTeleportTile(Vector3 targetPos, EntityController checkerEC, float moveRange, bool lineOfSight, int checkMask, List<Vector3> tilesToCheck)
    {
        // Buffers are switched on for the casts below and switched off again before the method
        // returns.
        EnableEntityBuffers(true, true, false);
        List<Vector3> possibleTiles = new List<Vector3> {};
        Vector3 refVar1 = new Vector3(0, 0, 0);
        Vector3 targetOffest = new Vector3(0, 0, 0);
        // Each entry of tilesToCheck is an offset from targetPos, not an absolute position.
        for (int x = 0; x < tilesToCheck.Count; x++)
        {
            RaycastHit2D hit; 
            // Without line of sight, only the tile position itself is probed. With line of sight,
            // a linecast from the tile back to the checker must hit nothing on checkMask.
            if (lineOfSight == false)
            {
                hit = Physics2D.Raycast(tilesToCheck[x] + targetPos, Vector3.forward, 5f, checkMask);
            }
            else
            {
                hit = Physics2D.Linecast(tilesToCheck[x] + targetPos, checkerEC.transform.position, checkMask);
            }
            
            float distance = Vector2.Distance(checkerEC.transform.position, tilesToCheck[x] + targetPos);
            print("Teleport Distance: " + distance.ToString());
            if (hit.collider == null && distance <= moveRange)
            {
                possibleTiles.Add(tilesToCheck[x] + targetOffest + targetPos);
                print("Free Tile: " + (tilesToCheck[x] + targetOffest + targetPos).ToString());
            }
        }
        
        DisableAllEntityBuffers(false);
        return possibleTiles;
    }
    #endregion

    //Get the tiles available for teleporting behind a target
    #region BehindTile
    public List<Vector3> GetBehindTile(Vector3 targetPos, EntityController checkerEC, float moveRange, bool lineOfSight, int checkMask, List<Vector3> tilesToCheck)
    {
        EnableEntityBuffers(true, true, false);
        List<Vector3> possibleTiles = new List<Vector3> {};
        Vector3 refVar1 = new Vector3(0, 0, 0);
        Vector3 targetOffest = new Vector3(0, 0, 0);
        // The target position is rounded to whole tile coordinates so that the offsets land on
        // tile centres.
        targetPos = Vector3Int.RoundToInt(targetPos);
        for (int x = 0; x < tilesToCheck.Count; x++)
        {
            RaycastHit2D hit; 
            if (lineOfSight == false)
            {
                hit = Physics2D.Raycast(tilesToCheck[x] + targetPos, Vector3.forward, 5f, checkMask);
            }
            else
            {
                hit = Physics2D.Linecast(tilesToCheck[x] + targetPos, checkerEC.transform.position, checkMask);
            }
            
            float distance = Vector2.Distance(checkerEC.transform.position, tilesToCheck[x] + targetPos);
            print("Teleport Distance: " + distance.ToString());
            if (hit.collider == null && distance <= moveRange)
            {
                // The entity is looked up at the same rounded targetPos for every candidate tile.
                CombatController targetCC = GetEntityAtLocation(targetPos);
                if (targetCC.gameObject)
                {
                    Vector3 availableRelativeTile = tilesToCheck[x] + targetOffest + targetPos;
                    //Only keep tiles on the side the target is facing away from
                   if (targetCC.mySpriteRenderer.flipX && availableRelativeTile[0] > Vector3Int.RoundToInt(targetCC.transform.position).x || !targetCC.mySpriteRenderer.flipX && availableRelativeTile[0] < Vector3Int.RoundToInt(targetCC.transform.position).x)
                    {
                        possibleTiles.Add(availableRelativeTile);
                        print("Free Tile: " + availableRelativeTile.ToString());
                    }
                }
            }
        }
        
        DisableAllEntityBuffers(false);
        return possibleTiles;
    }
    #endregion

    /// <summary>
    /// Sets hidden to the opposite of makeVisible and switches the sprite, shadow, fake-lighting
    /// and water-overlay renderers together.
    /// </summary>
    public void ToggleEntityVisibility(CombatController eC, bool makeVisible)
    {
        eC.hidden = !makeVisible;
        eC.mySpriteRenderer.enabled = makeVisible;
        eC.myShadowSpriteRenderer.enabled = makeVisible;
        eC.myFakeLightingRenderer.enabled = makeVisible;
        eC.entityController.waterOverlay.enabled = makeVisible;
    }

    #region FreeTilesFromExist
    //Get the tiles available for teleporting based on existing tiles
    public List<Vector2> GetFreeTilesFromExisting(Vector2 startPos, List<Vector2> startingPositions, int range, int checkMask)
    {

        // The start is snapped to whole tile coordinates before the linecasts. Example: (2.6,
        // -1.4) becomes (3, -1).
        startPos[0] = (float)Mathf.RoundToInt(startPos[0]);
        startPos[1] = (float)Mathf.RoundToInt(startPos[1]);
        
        RaycastHit2D hit;

        List<Vector2> spiralPositions = new List<Vector2> {};

        print("Number of existing tiles to check: " + startingPositions.Count.ToString());

        // Keeps each supplied position that has a clear linecast from the start. The result is a
        // new list and startingPositions is not modified.
        for (int x = 0; x < startingPositions.Count; x++)
        {
            
            hit = Physics2D.Linecast(startPos, startingPositions[x], checkMask);

            print("Start Tile is: " + startPos);
            print("Check Tile is: " + startingPositions[x]);

            if (hit.collider == null)
            {
                spiralPositions.Add(startingPositions[x]);
                print("Added a tile: " + startingPositions[x]);
            }
            
        }        

        return spiralPositions;
    }
    #endregion

    #region GetTiles
    //Get the tiles in range of the target that are not obstructed
    public List<Vector3> GetFreeTilesInRange(GameObject target, CombatController cC, int minRange, int maxRange, int checkMask)
    {
        List<Vector3> spiralPositions = new List<Vector3> {};

        // With no target, the only tile returned is the caster's own position.
        if (target == null)
        {
            spiralPositions.Add(cC.gameObject.transform.position);
            return spiralPositions;
        }

        int yOffset = 0;
        bool looped = false;

        // The int cast truncates toward zero rather than rounding. Example: 2.7 becomes 2 and -0.5
        // becomes 0.
        int yPos = (int)target.transform.position.y;
        int xPos = (int)target.transform.position.x;

        //2 Lists of tiles to remove duplicates.
        List<Vector2> maxPositions = GF.GetSpiralNum(maxRange, xPos, yPos, yOffset, true, looped);
        List<Vector2> minPositions = GF.GetSpiralNum(Mathf.Clamp(minRange - 1, 0, 99), xPos, yPos, yOffset, true, looped);

        // The loop starts at minPositions.Count - 1, capped at 99, so one entry of the inner ring
        // is kept for now. This removes duplicates only if the shorter list matches the start of
        // the longer one.
        for (int x = (Mathf.Clamp((minPositions.Count - 1), 0, 99)); x < maxPositions.Count; x++)
        {
            spiralPositions.Add(maxPositions[x]);
        }

        // When minRange is above 1, this removes the extra entry, so exactly minPositions.Count
        // leading entries are dropped in total. At minRange 1 or below, the entry is kept.
        if (minRange > 1 && spiralPositions.Count > 0)
        {
            spiralPositions.RemoveAt(0);
        }
        
        return spiralPositions;        
    }
    #endregion

    #region ReduceUnits
    //Remove unavailable/unoccupied locations from movement positions
    public List<Vector3> ReduceOccupiedPositions(List<Vector3> inputPositions)
    {
        // This is the same list object as the input, not a copy, so removals here also change the
        // caller's list.
        List<Vector3> spiralPositions = inputPositions;

        Vector3 checkPosition = Vector3.zero;
        Vector3 newPosition = new Vector3(-1,0,0);
        List<Vector3> existPositions = new List<Vector3> {};

        for (int x =0; x < combatCycler.allLivingEntitiesList.Count; x++)
        {
            if (combatCycler.allLivingEntitiesList[x] != combatCycler.currentEntity)
            {
                if (!combatCycler.allLivingEntitiesList[x].GetComponent<CombatController>() || combatCycler.allLivingEntitiesList[x].GetComponent<CombatController>().fled)
                {
                    checkPosition = combatCycler.allLivingEntitiesList[x].transform.position;
                    // z is zeroed before the lookup because List.Contains needs an exact Vector3
                    // match, so the input positions must also have z 0.
                    checkPosition[2] = 0;

                    if (inputPositions.Contains(checkPosition))
                    {
                        existPositions.Add(checkPosition + newPosition);
                        spiralPositions.Remove(checkPosition);
                    }
                }
            }
        }
        return spiralPositions;
    }

    public List<Vector3> ReduceAvoidAndAdherePositions(CombatController moveChecker, List<Vector3> inputPositions)
    {
        int avoidCount = 0;

        // Aliases the input list, so the caller's list is changed and inputPositions[x] and
        // spiralPositions[x] refer to the same entry.
        List<Vector3> spiralPositions = inputPositions;

        // The loop runs backwards so that removing an entry does not shift entries that have not
        // been visited yet.
        for (int x = spiralPositions.Count - 1; x > -1; x--)
        {
            if (moveChecker.entityController.avoidanceTiles.Contains(moveChecker.entityController.CheckTileType(inputPositions[x])))
            {
                print("Avoidance Position: " + inputPositions[x]);
                print("Avoided Tile Name: " + moveChecker.entityController.CheckTileType(inputPositions[x]));
                // Avoided tiles are kept as fallbacks in combatCycler.lastResortPositions. This
                // method only adds to that list, so entries build up across calls.
                combatCycler.lastResortPositions.Add(spiralPositions[x]);
                spiralPositions.Remove(inputPositions[x]);
                avoidCount++;
            }
        }

        print("LAST RESORT POSITIONS: " + combatCycler.lastResortPositions.Count);

        return spiralPositions;
    }
    #endregion
    
    //Get a tile in range and in LOS of the target
    #region InLosTile
    public Vector3 GetTileInRangeThatAllowsAttack(List<Vector3> tilesToCheck, GameObject target, CombatController cC, int checkMask, float maxRange)
    { 
        // Every buffer, including the target's own, is off during the line-of-sight casts. Buffers
        // are switched back on before pathfinding.
        DisableAllEntityBuffers(false);
        target.GetComponent<CombatController>().entityStats.myBuffer.SetActive(false);
        RaycastHit2D hit; 
        Vector3 checkingOffest = new Vector3(0, 0, 0);
        Vector3 currentPos = new Vector3(0, 0, 0);
        Vector3 newTileNeeded = new Vector3(-100, -100, -100);
        HashSet<Vector2Int> availableTiles = new HashSet<Vector2Int> {};

        // The loop runs backwards because blocked or out-of-range tiles are removed from
        // tilesToCheck during the loop.
        for (int x = tilesToCheck.Count - 1; x > -1; x--)
        {
            Vector3 extendedTileLocation = tilesToCheck[x];
            // Writes z = -1 back into the caller's list, so any tile that survives comes back to
            // the caller with z -1.
            extendedTileLocation[2] = -1;
            tilesToCheck[x] = extendedTileLocation;
            // The linecast runs from the candidate tile to the target's rounded position. A hit on
            // checkMask removes the tile.
            hit = Physics2D.Linecast((Vector2)tilesToCheck[x], (Vector3Int.RoundToInt(target.transform.position) + checkingOffest), checkMask);

            float distance = Vector2.Distance(tilesToCheck[x], Vector3Int.RoundToInt(target.transform.position) + checkingOffest);
            if (hit.collider != null)
            {
                tilesToCheck.Remove(tilesToCheck[x]);
            }
            else if (distance <= maxRange)
            {
                // Tiles with a clear view and no farther than maxRange from the target are passed
                // to pathfinding as integer coordinates.
                availableTiles.Add(Vector2Int.RoundToInt(tilesToCheck[x]));
            }
            else
            {
                tilesToCheck.Remove(tilesToCheck[x]);
            }
        }

        EnableEntityBuffers(true, true, false);

            // The paths are looked up by tile, so only candidates present as keys in this
            // dictionary are scored below.
            Dictionary<Vector2Int, FindPathing.PathInfo> availablePaths2 = Tracker.ST.gameVariables.findPaths.FindAllPaths(cC.entityController.entityStats, Vector2Int.RoundToInt(cC.transform.position), cC.entityController.avoidanceTilemaps, false, false, availableTiles);
            float minLength = 9999;
            int pathLength = 9999;
            float distanceToTarget = 9999;
            List<Vector2Int> availablePath = new List<Vector2Int> {};
            List<Vector3> tilesAlreadyChecked = new List<Vector3> {};
            for (int x = 0; x < tilesToCheck.Count; x++)
            {
                if (availablePaths2.ContainsKey(Vector2Int.RoundToInt(tilesToCheck[x])))
                {
                    pathLength = availablePaths2[Vector2Int.RoundToInt(tilesToCheck[x])].path.Count;
                    distanceToTarget = (Vector2.Distance(Vector2Int.RoundToInt(tilesToCheck[x]), Vector2Int.RoundToInt(cC.transform.position)));

                    // Despite its name, distanceToTarget here is the distance from the caster to
                    // the tile.
                    float distanceFromMax = (distanceToTarget - maxRange) * -1;
                    // The two distance terms cancel out, so the score is pathLength + maxRange
                    // rounded to two decimals. Example: maxRange 5, path length 4 and distance 3.2
                    // give 4 + 3.2 + 1.8 = 9.
                    float dampener = Mathf.Round((pathLength + distanceToTarget + distanceFromMax) * 100) / 100;
                    // A tile is shortlisted if its score ties or beats the best so far, or if its
                    // distance from the caster lies in (maxRange - 1, maxRange].
                    if (dampener <= minLength || (distanceToTarget <= maxRange && distanceToTarget > (maxRange - 1f)))
                    {
                        tilesAlreadyChecked.Add(tilesToCheck[x]);
                        minLength = dampener;
                    }
                }
            }

            minLength = 9999;
            // Second pass: from the shortlist, pick the path with the smallest path length plus
            // distance from the caster. On a tie, the earlier tile is kept.
            for (int x = 0; x < tilesAlreadyChecked.Count; x++)
            {
                if (availablePaths2.ContainsKey(Vector2Int.RoundToInt(tilesAlreadyChecked[x])))
                {
                    pathLength = availablePaths2[Vector2Int.RoundToInt(tilesAlreadyChecked[x])].path.Count;
                    distanceToTarget = (Vector2.Distance(Vector2Int.RoundToInt(tilesAlreadyChecked[x]), Vector2Int.RoundToInt(cC.transform.position)));
                    if (pathLength + distanceToTarget < minLength)
                    {
                        minLength = pathLength + distanceToTarget;
                        availablePath = availablePaths2[Vector2Int.RoundToInt(tilesAlreadyChecked[x])].path;
                    }
                }
            }

            // When no shortlisted tile has a path, the sentinel (-100, -100, -100) is returned.
            if (availablePath.Count == 0)
            {
                return newTileNeeded;
            }
            else 
            {
                
                // The last node of the chosen path is the tile to walk to, and it is returned with
                // z -1.
                newTileNeeded = new Vector3(availablePath[availablePath.Count - 1].x, availablePath[availablePath.Count - 1].y, -1);
                print("Tile needed to walk to be in Range and LOS is: " + newTileNeeded.ToString());
                DisableAllEntityBuffers(false);
                return newTileNeeded;
            }
            
    }
    #endregion


    //IEnumerators
    #region IEnumerators

    //Constantly flip the character to face their target throughout the animation period
    public IEnumerator CheckFlipIE(CombatController thisCC)
    {
        float timer = 0f;
        // Waits until the calculator has at least one defender, checking once per frame for up to
        // two seconds.
        while (combatCalculator.defenders.Count == 0)
        {
            // Stops without flipping if the turn has passed to another entity while waiting.
            if (thisCC != combatCycler.currentEntityController)
            {
                yield break;
            }
            if (timer >= 2f)
            {
                yield break;
            }
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // Only the first defender decides which way the entity faces.
        CheckFlip(thisCC.transform.position.x, combatCalculator.defenders[0].transform.position.x);
    }

    //Flips a character depending on their target
    public void CheckFlip(float pos1x, float pos2x)
    {
        // Always changes the current entity's renderers, whatever position is passed in. Equal x
        // values leave the facing unchanged.
        if (pos1x < pos2x)
        {
            combatCycler.currentEntityController.mySpriteRenderer.flipX = false;
            combatCycler.currentEntityController.myShadowSpriteRenderer.flipX = false;
            combatCycler.currentEntityController.entityController.outlinerSpriteRenderer.flipX = false;
            combatCycler.currentEntityController.FlipWeapon();
            combatCycler.currentEntityController.FlipOutliners();
        }
        else if (pos1x > pos2x)
        {
            combatCycler.currentEntityController.mySpriteRenderer.flipX = true;
            combatCycler.currentEntityController.myShadowSpriteRenderer.flipX = true;
            combatCycler.currentEntityController.entityController.outlinerSpriteRenderer.flipX = true;
            combatCycler.currentEntityController.FlipWeapon();
            combatCycler.currentEntityController.FlipOutliners();
        }
    }

    public Vector3 FindClosestCombatExit(Vector2 retreatFrom)
    {
        // Both values start at 100, so an exit 100 or more units away (after any penalty) is never
        // chosen. If nothing qualifies, the entity's own position is returned.
        float distanceToDest = 100f; float smallestDistToDest = 100f;
        List<Vector3> availablePositions = new List<Vector3> {};
        List<float> availableDistances = new List<float> {};
        Vector3 destination = combatCycler.currentEntity.transform.position;
        int checkMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "Holding", "TransparentFX");

        EnableEntityBuffers(true, true, false);

        for (int x = 0; x < combatCycler.fleePositions.Count; x++)
        {
            // An exit is considered only when the probe at its position finds no collider on the
            // obstruction, ceiling, gate, holding or TransparentFX layers.
            if (!Physics2D.Raycast(combatCycler.fleePositions[x], Vector3.forward, 5f, checkMask).collider == true)
            {
                distanceToDest = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCycler.fleePositions[x]);
                print("Distance to Flee Pos: " + distanceToDest.ToString());
                // Exits on the same side as the threat get a 15-unit penalty. Example: threat at x
                // 2, entity at x 5 and exit at x 0, so the distance grows by 15.
                if (retreatFrom.x < combatCycler.currentEntity.transform.position.x && combatCycler.fleePositions[x].x < combatCycler.currentEntity.transform.position.x)
                {
                    print("Adding distance");
                    distanceToDest = distanceToDest + 15f;
                }
                else if (retreatFrom.x > combatCycler.currentEntity.transform.position.x && combatCycler.fleePositions[x].x > combatCycler.currentEntity.transform.position.x)
                {
                    print("Adding distance");
                    distanceToDest = distanceToDest + 15f;
                }

                // The TestRun check is only made for an exit closer than the best so far. Because
                // of this, accepted exits are inserted at the front in shrinking-distance order.
                if (distanceToDest < smallestDistToDest)
                {
                    print(combatCycler.fleePositions[x].ToString() + " is now the closest position");
                    if (combatCycler.TestRun(true, combatCycler.currentEntity.transform.position, combatCycler.fleePositions[x], combatCycler.currentEntityController, combatCycler.currentEntityController.entityController, 30))
                    {
                        print("I was able to move to " + combatCycler.fleePositions[x].ToString() + ". Adding to List");
                        smallestDistToDest = distanceToDest;
                        availablePositions.Insert(0, combatCycler.fleePositions[x]);
                        availableDistances.Insert(0, distanceToDest);
                    }

                }
            }
        }

        DisableAllEntityBuffers(false);

        float tempDis = 100f;

        // Picks the smallest recorded distance. Because of the front insertion, that is the first
        // entry in the list.
        for (int x = availablePositions.Count - 1; x > -1; x--)
        {
            if (availableDistances[x] < tempDis)
            {
                tempDis = availableDistances[x];
                destination = availablePositions[x];
            }
        }
        
        print(destination);
        return destination;
    }

    public IEnumerator MoveTargetToPosition(GameObject target, Vector3 destination, float flySpeed)
    {
        GameObject targetBuffer = target.GetComponent<EntityStats>().myBuffer;
        CombatController cC = target.GetComponent<CombatController>();

        // MoveTowards never overshoots, so the position reaches the destination exactly and the
        // loop ends.
        while (target.transform.position != destination)
        {
            target.transform.position = Vector3.MoveTowards(target.transform.position, destination, Time.deltaTime * flySpeed);
            // Speed drops by 30 units per second and is clamped to between 1 and 10, so a starting
            // speed above 10 applies only on the first frame. Example: starting at 10 at 60 fps,
            // it falls by 0.5 per frame until it reaches 1.
            flySpeed = Mathf.Clamp(flySpeed - (30 * Time.deltaTime), 1f, 10f);
            // cC.pos holds the destination for the whole flight, not the position in between.
            cC.pos = destination;
            yield return null;
        }

        // The buffer and the main and shield layers are restored only once the target has arrived.
        targetBuffer.SetActive(true);
        cC.SetMainLayers();
        cC.SetShieldLayers();
    }
    #endregion
}
