/*
 * Runs three summoning spells for a turn-based combat: one spawns rodent distractions, one spawns
 * a monster the player picks, and one spawns a picked vermin. Each spell works in phases. The
 * first call checks a summon limit, may open a creature choice menu, then sets combatCycler flags
 * and draws a range ring so a tile can be picked. Phase2 reads combatCycler.releasedPos and starts
 * a Phase3 coroutine, which checks the tile, spawns hero-side entities through
 * combatCycler.AddEntity, scales their stats by the caster's magic modifier, plays effects,
 * charges mana and ends casting. The phases share state through combatCycler fields and through
 * summonName and executingAbilityOrSpell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class CombatAbilities : MonoBehaviour
{
    #region Summoning

    /// <summary>
    /// First phase of the distraction spell. A caster that is itself a summon cannot use it, so the
    /// button and mods are reset and the method returns. If the caster is AI-driven (an enemy or a
    /// hero-side summon), attemptNum is increased and AutoTurnPhase1 is called again so the
    /// automatic turn is not left waiting for input.
    /// </summary>
    private void SummonDistraction()
    {
        if (combatCycler.currentEntityController.summoned)
        {
            ResetButton(true);
            ResetMods();
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        

        // The limit check is called with a single true flag here, while the other two spells pass
        // different flag sets. The popup only appears for non-monster casters, and the AI
        // hand-back is the same as above.
        if (CheckForSummonLimit(true))
        {
            if (!combatCycler.currentEntityStats.isMonster)
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Too Many Rodents!", Tracker.ST.camera.transform, Vector3.zero, 1, 1, Color.yellow, Color.black, true, false));
            ResetButton(true);
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        // These three flags leave the combat cycler waiting for a tile pick. The picked point
        // comes back through combatCycler.releasedPos, which SummonDistraction_Phase2 reads.
        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        List<SpellBase> spellBase;
        spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum;
        // The spell's index is found by name in the caster's spell list. Its ranges are copied
        // into the cycler's temp fields, which the ring and the later checks read.
        abilityNum = Parser.GetSpellNum(spellBase, "SummonDistraction");

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange;

        // The ring radius is maxRange plus 0.89, the same padding Phase3 uses in its distance
        // test, so the drawn ring matches the accepted area. For example, maxRange 3 gives a
        // radius of 3.89. The inner ring is hidden.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange+0.89f, new Color(0f, 1f, 0f, 38 / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        print("PREPARING TO SUMMON A DISTRACTION!");
        combatCycler.abilityActionText = "Select a Location";

        return;
    }

    void SummonDistraction_Phase2()
    {
        Vector3 mousePosXY = combatCycler.releasedPos;

        // This is set before the coroutine starts. Phase3 clears it again if the tile is rejected.
        executingAbilityOrSpell = true;

        StartCoroutine(SummonDistraction_Phase3(mousePosXY));
    }

    public IEnumerator SummonDistraction_Phase3(Vector3 mousePosXY)
    {

        List<SpellBase> spellBase;
        spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum;
        abilityNum = Parser.GetSpellNum(spellBase, "SummonDistraction");

        // A tile is rejected if it is farther than maxRange + 0.89 from the caster or already
        // holds an entity. On rejection the ring and activeAbilityName are restored.
        // waitingForResponse was not cleared by Phase2, so the player can pick again.
        if (Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY) > (spellBase[abilityNum].maxRange+0.89f)
            || GetEntityAtLocation(mousePosXY) != null)
        {
            print("OutofRange");
            combatCalculator.defenders.Clear();

            combatCycler.activeAbilityName = "SummonDistraction";
            PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f, 1f, 0f, 38 / 255f));
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
            executingAbilityOrSpell = false;

            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // The cycler stops waiting for input only after the tile has passed the checks.
        combatCycler.waitingForResponse = false;
        
        CameraShake.Shake(0.5f, 0.1f);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.currentEntityController.InitiateMagicAnimation();
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "SummonDistraction", 0, 1);

        // The effective level is skill_Lvl + bonusLevels, clamped to between 1 and cappedLevel.
        // The count is 1 + (level − 1) / 4 using integer division. Level 1 gives 1, level 5 gives
        // 2, level 9 gives 3, and level 13 gives 4, which is cut to 3 below.
        int numOfDistractions = 1 + Mathf.FloorToInt((Mathf.Clamp(spellBase[abilityNum].skill_Lvl+ spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) / 4);

        yield return new WaitForSeconds(0.5f);
        // Candidate tiles are built with the clicked tile first, followed by randomly shuffled
        // tiles from GetTeleportTile within 2 + modSpellRange. The caster's exact position is
        // removed, then player locations are stripped.
        List<Vector3> tilesToUse = new List<Vector3>();
        tilesToUse.Add(mousePosXY);
        List<Vector3> samsTiles = GetTeleportTile(mousePosXY, combatCycler.currentEC, 2 + combatCycler.currentEntityStats.modSpellRange, false, blockMask, combatCycler.surroundingTilesTwoLayers);
        samsTiles = samsTiles.OrderBy(x => Random.value).ToList();
        tilesToUse.AddRange(samsTiles);
        tilesToUse.Remove(combatCycler.currentEntity.transform.position);
        tilesToUse = StripListOfPLayerLocs(tilesToUse);
        // The count is limited to the number of candidate tiles and then capped at 3.
        if (tilesToUse.Count < numOfDistractions)
            numOfDistractions = tilesToUse.Count;
        if (numOfDistractions > 3)
            numOfDistractions = 3;
        print("Preparing to Summon Entity");
        List<string> monsterNames = new List<string>();
        monsterNames.Add("squirrel_1-1");
        monsterNames.Add("rabbit_1-1");
        List<CombatController> summonedCCs = new List<CombatController>();

        // Reflection reads the stats field named "mod" + magic type + "Magic". That field must
        // exist and hold a float, because unboxing the boxed value to float fails for any other
        // type.
        float equationMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        // The first summon uses tilesToUse[0]. That is the clicked tile unless
        // StripListOfPLayerLocs removed it.
        Vector3 summonLoc = tilesToUse[0];

        //count summoned limit
        int summonedCount = 0;
        // Counts the living hero-side summons whose names start with squirrel or rabbit. Together
        // with the check inside the loop, this keeps such summons at no more than 6. For example,
        // with 5 already alive and 3 planned, only 1 spawns.
        for (int k = 0; k < combatCycler.allLivingEntitiesList.Count; k++)
        {
            CombatController cc = combatCycler.allLivingEntitiesList[k].GetComponent<CombatController>();
            if (cc.heroSummoned && !cc.isDead)
            {
                if (cc.name.StartsWith("squirrel") || cc.name.StartsWith("rabbit"))
                    summonedCount++;
            }
        }

        for (int i = 0; i < numOfDistractions; i++)
        {
            if (summonedCount < 6)
            {
                int randMon = Random.Range(0, monsterNames.Count);

                // Every summon after the first takes a random free tile around the previous
                // summonLoc, so the group spreads outward in a chain. From those tiles it removes
                // the previous location, the caster's rounded tile (only when the caster is not
                // this object), and any occupied tile. If nothing is left, that iteration spawns
                // nothing.
                if (i != 0)
                {
                    DisableAllEntityBuffers(true);
                    
                    List<Vector3> freeTiles = combatCycler.combatCalculator.GetFreeTiles(summonLoc, combatCycler.currentEC, combatCycler.currentEC.moveMask, true);
                    freeTiles.Remove(summonLoc);
                    for (int num = freeTiles.Count - 1; num > -1; num--)
                    {
                        if (freeTiles[num] == Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position) && combatCycler.currentEntity != this.gameObject)
                            freeTiles.RemoveAt(num);
                    }
                    for (int num = freeTiles.Count - 1; num > -1; num--)
                    {
                        if (GetEntityAtLocation(freeTiles[num]) != null)
                            freeTiles.RemoveAt(num);
                    }
                    if (freeTiles.Count == 0)
                        continue;
                    freeTiles = GF.ShuffleVectorList(freeTiles);
                    print("about to use new location [0]");
                    summonLoc = freeTiles[0];
                }


                // Spawns the randomly chosen creature on the hero side at summonLoc, passing the
                // caster's modSummoningMagic. The new object is also added to tempHeroesList.
                GameObject summonG = combatCycler.AddEntity(monsterNames[randMon], summonLoc, summonLoc, "hero", 9999, combatCycler.currentEntityStats.modSummoningMagic);
                CombatController cc = summonG.GetComponent<CombatController>();
                cc.pos = summonLoc;
                cc.entityController.myCollider.enabled = true;
                cc.fullAuto = true;
                combatCycler.tempHeroesList.Add(summonG);

                // The bonus is the creature's per-level leveler multiplied by the caster's magic
                // modifier, truncated toward zero. For example, hitPointLeveler 4 and a modifier
                // of 2.5 add 10 to current, total and max HP.
                int hpMod = (int)(cc.entityStats.hitPointLeveler * equationMod);
                int mpMod = (int)(cc.entityStats.magicPointLeveler * equationMod);
                cc.entityStats.hitPoints += hpMod;
                cc.entityStats.totalHitPoints += hpMod;
                cc.entityStats.maxHP += hpMod;
                cc.entityStats.manaPoints += mpMod;
                cc.entityStats.totalManaPoints += mpMod;
                cc.entityStats.maxMP += mpMod;

                // The beam effect spawns half a unit below the summon, scaled 2 by 10, and sorted
                // 5 above the summon's sprite. StretchAndFade then animates it toward (1.5, 0, 1)
                // over 0.25.
                prefab = Resources.Load("Prefabs/Effects/summon_beams_1-1") as GameObject;
                Vector3 mySpawnPos = cc.pos;
                mySpawnPos[1] -= 0.5f;
                GameObject beamEffect = Object.Instantiate(prefab, mySpawnPos, Quaternion.identity);
                beamEffect.transform.localScale = new Vector3(2, 10, 1);
                beamEffect.GetComponent<SpriteRenderer>().sortingOrder = cc.mySpriteRenderer.sortingOrder + 5;
                StartCoroutine(StretchAndFade(beamEffect, new Vector3(1.5f, 0, 1), 0.25f, true));

                cc.anim.speed = 1;
                cc.anim.SetFloat("CombatMoveX", 0);
                cc.ToggleStanceOn();

                // heroSummoned is the flag that the limit count and the early returns above look
                // for. summoner links the creature back to the caster's controller.
                cc.isMoving = false;
                cc.summoned = true;
                cc.heroSummoned = true;
                summonedCCs.Add(cc);
                cc.summoner = combatCycler.currentEntityController;
                summonedCount++;
            }
        }

        Tracker.ST.gameVariables.myVariables.statTracker.creaturesSummoned += numOfDistractions;

        // The facing pass runs after the end of the frame. flipX is set when a summon stands left
        // of the caster, and the shadow, outline and weapon copy the main sprite.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < summonedCCs.Count; i++)
        {
            summonedCCs[i].mySpriteRenderer.flipX = summonedCCs[i].transform.position.x < combatCycler.currentEntity.transform.position.x;
            summonedCCs[i].myShadowSpriteRenderer.flipX = summonedCCs[i].mySpriteRenderer.flipX;
            summonedCCs[i].entityController.outlinerSpriteRenderer.flipX = summonedCCs[i].mySpriteRenderer.flipX;
            summonedCCs[i].FlipWeapon();
        }
        
        // Mana is charged only after the spawns, then EndSpellCasting finishes the turn.
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "SummonDistraction");
        StartCoroutine(EndSpellCasting(1,true));
        print("SUMMONED DISTRACTION!");
    }

    /// <summary>
    /// First phase of the monster summon. It runs in two passes. While summonName is empty, it
    /// fills the choice menu with creatures of any type except Undead and Vermin, shows the menu
    /// and returns. On a later call with summonName set, it hides the menu and enters tile
    /// selection.
    /// </summary>
    private void SummonMonster()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        // The limit check uses the flags (false, false, true). The rejection path matches the
        // distraction spell: a popup for non-monster casters, a button reset, and the AI
        // hand-back.
        if (CheckForSummonLimit(false, false, true))
        {
            if (!combatCycler.currentEntityStats.isMonster)
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Too Many Summons", Tracker.ST.camera.transform, Vector3.zero, 1, 1, Color.yellow, Color.black, true, false));
            ResetButton(true);
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        List<string> typeList = new List<string>();
        List<string> exceptions = new List<string>();
        typeList.Add("Any");
        exceptions.Add("Undead");
        exceptions.Add("Vermin");


        if (summonName == "")
        {
            Tracker.ST.partyController.PopulateMonsterChoicesCombat(typeList, exceptions);
            Tracker.ST.uiController.charSelectMenu.SetActive(true);
            print("Selecting a Monster");
            return;
        }

        Tracker.ST.uiController.charSelectMenu.SetActive(false);
        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        List<SpellBase> spellBase;
        spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum;
        abilityNum = Parser.GetSpellNum(spellBase, "SummonMonster");

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        // Range grows with the clamped level: maxRange + clamp(level / 3, 1, 99) using integer
        // division. Level 7 adds 2. Levels 1 and 2 still add 1 because of the lower clamp.
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange + Mathf.Clamp( Mathf.FloorToInt(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) / 3),1,99);

        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f, 1f, 0f, 38 / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        print("PREPARING TO SUMMON A MONSTER!");
        combatCycler.abilityActionText = "Select a Location";

        return;
    }

    void SummonMonster_Phase2()
    {
        // Destroys the menu children from the last one down to index 4, which keeps the first four
        // children. waitingForResponse is cleared here, before the tile is checked.
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }

        Vector3 mousePosXY =combatCycler.releasedPos;

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        print("Selected Monster Summon Position: " + mousePosXY);

        StartCoroutine(SummonMonster_Phase3(mousePosXY));
    }

    public IEnumerator SummonMonster_Phase3(Vector3 mousePosXY)
    {
        List<SpellBase> spellBase;
        spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum;
        abilityNum = Parser.GetSpellNum(spellBase, "SummonMonster");

        // The accepted distance adds modSpellRange to tempMaxRange + 0.89, which the ring does not
        // include. For example, tempMaxRange 5 and modSpellRange 1 accept up to 6.89. A collider
        // in blockMask hit by a ray from the point along the z axis (length 5) also rejects the
        // tile.
        float moveD = Vector2.Distance((Vector2)combatCycler.currentEntity.transform.position, (Vector2)mousePosXY);
        RaycastHit2D dist = Physics2D.Raycast((Vector2)mousePosXY, (Vector3.forward), 5, blockMask);//last col hit



        if (moveD > (combatCycler.tempMaxRange + 0.89f + combatCycler.currentEntityStats.modSpellRange)
            || GetEntityAtLocation(mousePosXY) != null || dist.collider != null)
        {
            print("OutofRange");
            combatCalculator.defenders.Clear();

            combatCycler.activeAbilityName = "SummonMonster";
            PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f, 1f, 0f, 38 / 255f));
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

            executingAbilityOrSpell = false;
            // On rejection this restores waiting, which Phase2 had cleared, so another tile can be
            // picked.
            combatCycler.waitingForResponse = true;

            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[19], 1 * Tracker.ST.settingsController.masterSoundVolume);

        float healthManaMod;
        // Same reflection lookup as the distraction spell. The field must be a float named after
        // the spell's magic type.
        healthManaMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);


        CameraShake.Shake(0.5f, 0.1f);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.currentEntityController.InitiateMagicAnimation();
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "SummonMonster", 0, 1);

        float extraMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats) / 10;


        // This spell spawns one creature, limited further below only if no candidate tile remains.
        int numOfDistractions = 1;
        print("MOD EXTRA: " + extraMod);
        print("NUMBER OF SUMMONS: " + numOfDistractions);

        yield return new WaitForSeconds(0.5f);
        List<Vector3> tilesToUse = new List<Vector3>();
        tilesToUse.Add(mousePosXY);
        // The candidate radius here is 2 + tempMaxRange + modSpellRange. The list is printed
        // before and after player locations are stripped.
        List<Vector3> samsTiles = GetTeleportTile(mousePosXY, combatCycler.currentEC, 2+combatCycler.tempMaxRange + combatCycler.currentEntityStats.modSpellRange, false, blockMask, combatCycler.surroundingTilesTwoLayers);


        samsTiles = samsTiles.OrderBy(x => Random.value).ToList();
        tilesToUse.AddRange(samsTiles);
        tilesToUse.Remove(combatCycler.currentEntity.transform.position);
        for (int i = 0; i < tilesToUse.Count; i++)
        {
            print(tilesToUse[i]);
        }
        tilesToUse = StripListOfPLayerLocs(tilesToUse);
        if (tilesToUse.Count < numOfDistractions)
            numOfDistractions = tilesToUse.Count;

        print("Preparing to Summon Entity");
        for (int i = 0; i < tilesToUse.Count; i++)
        {
            print(tilesToUse[i]);
        }


        List<string> monsterNames = new List<string>();
        monsterNames.Add(summonName);
        List<string> bossMonsterNames = new List<string>();
        bossMonsterNames.Add("giant_rat_1-1");
        bossMonsterNames.Add("giant_bat_1-1");
        bossMonsterNames.Add("slime_drop_1-1");
        bossMonsterNames.Add("tunnel_spider_1-1");
        List<CombatController> summonedCCs = new List<CombatController>();

        Vector3 summonLoc = tilesToUse[0];
        DisableAllEntityBuffers(true);
        string monType = monsterNames[0];

        for (int i = 0; i < numOfDistractions; i++)
        {
            if (i == 0)
            {
                int randMon = Random.Range(0, monsterNames.Count);
            }

            print("Summoning");

            // The spawn is passed modSummoningMagic plus (skill_Lvl + bonusLevels) / 3, using the
            // unclamped level. For example, skill 5 with 1 bonus level and a modifier of 2 passes
            // 4.
            GameObject summonG = combatCycler.AddEntity(monType, summonLoc, summonLoc, "hero", 9999, combatCycler.currentEntityStats.modSummoningMagic + Mathf.FloorToInt((spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels) / 3));

            CombatController cc = summonG.GetComponent<CombatController>();
            cc.pos = summonLoc;
            cc.entityController.myCollider.enabled = true;
            cc.fullAuto = true;


            // winterMod is computed while hpBonus is still 0, so every stat is scaled by 0.80. The
            // bonus is then the rounded magic modifier, added to both HP and MP. For example,
            // maxHP 50 becomes 40, and a modifier of 2.6 adds 3, giving 43.
            int hpBonus = 0, mpBonus = 0;
            float winterMod = hpBonus * 0.03f;
            hpBonus = Mathf.RoundToInt(hpBonus + healthManaMod);
            mpBonus = Mathf.RoundToInt(mpBonus + healthManaMod);
            cc.entityStats.hitPoints = Mathf.RoundToInt(cc.entityStats.hitPoints* (0.80f+ winterMod));
            cc.entityStats.totalHitPoints = Mathf.RoundToInt(cc.entityStats.totalHitPoints * (0.80f + winterMod));
            cc.entityStats.maxHP = Mathf.RoundToInt(cc.entityStats.maxHP * (0.80f + winterMod));
            cc.entityStats.manaPoints = Mathf.RoundToInt(cc.entityStats.manaPoints * (0.80f + winterMod));
            cc.entityStats.totalManaPoints = Mathf.RoundToInt(cc.entityStats.totalManaPoints * (0.80f + winterMod));
            cc.entityStats.maxMP = Mathf.RoundToInt(cc.entityStats.maxMP * (0.80f + winterMod));

            cc.entityStats.hitPoints += hpBonus;
            cc.entityStats.totalHitPoints += hpBonus;
            cc.entityStats.maxHP += hpBonus;
            cc.entityStats.manaPoints += mpBonus;
            cc.entityStats.totalManaPoints += mpBonus;
            cc.entityStats.maxMP += mpBonus;

            combatCycler.tempHeroesList.Add(summonG);

            

            

            prefab = Resources.Load("Prefabs/Effects/summon_beams_1-1") as GameObject;
            Vector3 mySpawnPos = cc.pos;
            mySpawnPos[1] -= 0.5f;
            GameObject beamEffect = Object.Instantiate(prefab, mySpawnPos, Quaternion.identity);
            beamEffect.transform.localScale = new Vector3(2, 10, 1);
            beamEffect.GetComponent<SpriteRenderer>().sortingOrder = cc.mySpriteRenderer.sortingOrder + 5;
            StartCoroutine(StretchAndFade(beamEffect, new Vector3(1.5f, 0, 1), 0.25f, true));


            cc.anim.speed = 1;
            cc.anim.SetFloat("CombatMoveX", 0);
            cc.ToggleStanceOn();


            cc.isMoving = false;
            cc.summoned = true;
            cc.heroSummoned = true;
            summonedCCs.Add(cc);
            cc.summoner = combatCycler.currentEntityController;
            tilesToUse.Remove(summonLoc);
        }

        // Clears activelySummoning once the spawn loop finishes, before the end-of-frame wait.
        activelySummoning = false;

        Tracker.ST.gameVariables.myVariables.statTracker.creaturesSummoned += numOfDistractions;

        
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < summonedCCs.Count; i++)
        {
            // Clears the animator's sleeping flag on each summon, then aligns facing the same way
            // as the distraction spell.
            summonedCCs[i].anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
            summonedCCs[i].mySpriteRenderer.flipX = summonedCCs[i].transform.position.x < combatCycler.currentEntity.transform.position.x;
            summonedCCs[i].myShadowSpriteRenderer.flipX = summonedCCs[i].mySpriteRenderer.flipX;
            summonedCCs[i].entityController.outlinerSpriteRenderer.flipX = summonedCCs[i].mySpriteRenderer.flipX;
            summonedCCs[i].FlipWeapon();
        }


        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "SummonMonster");
        StartCoroutine(EndSpellCasting(1, true));
        print("SUMMONED DISTRACTION!");
    }

    /// <summary>
    /// First phase of the vermin summon. It mirrors SummonMonster, but the limit check uses (false,
    /// true) and the menu offers only Vermin creatures, excluding Undead. It uses the same
    /// level-based range growth.
    /// </summary>
    private void SummonVermin()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        if (CheckForSummonLimit(false, true))
        {
            if (!combatCycler.currentEntityStats.isMonster)
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Too Many Summons", Tracker.ST.camera.transform, Vector3.zero, 1, 1, Color.yellow, Color.black, true, false));
            ResetButton(true);
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        List<string> typeList = new List<string>();
        List<string> exceptions = new List<string>();
        typeList.Add("Vermin");
        exceptions.Add("Undead");


        if (summonName == "")
        {
            Tracker.ST.partyController.PopulateMonsterChoicesCombat(typeList, exceptions);
            Tracker.ST.uiController.charSelectMenu.SetActive(true);
            print("Selecting a Monster");
            return;
        }

        Tracker.ST.uiController.charSelectMenu.SetActive(false);
        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        List<SpellBase> spellBase;
        spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum;
        abilityNum = Parser.GetSpellNum(spellBase, "SummonVermin");

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange + Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) / 3), 1, 99);

        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f, 1f, 0f, 38 / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        print("PREPARING TO SUMMON A MONSTER!");
        combatCycler.abilityActionText = "Select a Location";

        return;
    }

    /// <summary>
    /// Mirrors SummonMonster_Phase2: it trims the choice menu back to its first four children,
    /// clears waiting, and starts SummonVermin_Phase3 with the released point.
    /// </summary>
    void SummonVermin_Phase2()
    {
        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }

        Vector3 mousePosXY = combatCycler.releasedPos;

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        print("Selected Monster Summon Position: " + mousePosXY);

        StartCoroutine(SummonVermin_Phase3(mousePosXY));
    }
    #endregion
}
