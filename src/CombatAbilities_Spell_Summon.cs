/*
 * Holds the final phase of the vermin summon plus the Subjigate and Destabilize control spells.
 * The vermin phase checks the clicked tile, spawns a creature there and rodents on nearby tiles,
 * weakens and then buffs each one, and charges mana. Subjigate and Destabilize work in phases. A
 * first method stores the range, highlights targets and waits for a click; for enemy and
 * hero-summoned casters it calls the current target's mouse handler instead. Phase2 sets
 * executingAbilityOrSpell and starts Phase3, which validates the target, rolls
 * leveler.AbilityCheck, moves a beaten target from the enemy lists into heroesList and charges
 * mana. Destabilize then always goes on to area damage in Destabilize_Phase4.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CombatAbilities
{
    //Summon an animal which you can later on treathen, Does not make a familiar out of them
    public IEnumerator SummonVermin_Phase3(Vector3 mousePosXY)
    {
        // The spell entry is found by name in the caster's spell list. spellNum indexes it for the
        // rest of the coroutine.
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellBase, "SummonVermin");

        float distBetween = Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY);

        // The ray starts at the clicked point and runs 5 units along the z axis against blockMask,
        // so any blocking collider there fails the check below.
        RaycastHit2D hit = Physics2D.Raycast(mousePosXY, Vector3.forward, 5, blockMask);

        // A click that is beyond the padded range plus the caster's spell range bonus, lands on an
        // occupied tile or meets a blocker cancels only this attempt. The ring is redrawn, the
        // ability name is set back and waitingForResponse is raised again, so another tile can be
        // clicked.
        if ((float)distBetween > combatCycler.tempMaxRange + 0.89f + combatCycler.currentEntityStats.modSpellRange || GetEntityAtLocation(mousePosXY) != null || (hit.collider != null))
        {
            print("OutofRange");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "SummonVermin";
            PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f, 1f, 0f, 38 / 255f));
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            yield break;
        }

        // Past this point the cast can no longer be cancelled from the spell details panel.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        //Play Spell FX
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[19], 1f * Tracker.ST.settingsController.masterSoundVolume);

        // The caster's modifier for the spell's magic school is read by reflection from a field
        // named mod, then the MagicType name, then Magic. The stats class must have such a field
        // holding a float, or the lookup or the cast fails.
        float healthManaMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        CameraShake.Shake(0.5f, 0.1f);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        //The player FX
        combatCycler.currentEntityController.InitiateMagicAnimation();

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "SummonVermin", 0, 1, true);

        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        mod = mod / 10f;
        // The count is 1 + floor((clamped level + modifier / 10) / 5). Level 4 with a modifier of
        // 10 gives (4 + 1) / 5 = 1, so 2 creatures. Level 1 with no modifier gives 0.2, so 1
        // creature.
        int numOfDistractions = 1 + Mathf.FloorToInt((Mathf.Clamp(spellBase[spellNum].skill_Lvl + spellBase[spellNum].bonusLevels, 1, spellBase[spellNum].cappedLevel) + mod) / 5f);

        print("MOD EXTRA: " + mod);
        print("NUMBER OF SUMMONS: " + numOfDistractions);

        yield return new WaitForSeconds(0.5f);

        List<Vector3> freeLocations = new List<Vector3>();

        //Add the portal location first
        freeLocations.Add(mousePosXY);

        // Extra tiles are taken within the range plus 2 of the clicked point and shuffled by
        // sorting on Random.value. They are appended after the clicked tile, so index 0 stays the
        // clicked tile.
        List<Vector3> surroundingTiles = GetTeleportTile(mousePosXY, combatCycler.currentEC, combatCycler.tempMaxRange + 2 + combatCycler.currentEntityStats.modSpellRange, false, blockMask, combatCycler.surroundingTilesTwoLayers);
        surroundingTiles = surroundingTiles.OrderBy(x => Random.value).ToList();

        freeLocations.AddRange(surroundingTiles);
        // The caster's own tile is removed before StripListOfPLayerLocs filters the list further.
        // The count is then cut to the tiles that remain.
        freeLocations.Remove(combatCycler.currentEntity.transform.position);

        for (int i = 0; i < freeLocations.Count; i++)
        {
            print(freeLocations[i].ToString());
        }

        freeLocations = StripListOfPLayerLocs(freeLocations);

        //If there aren't enought open surroudning tiles lower the number by the deficit
        if (freeLocations.Count < numOfDistractions)
        {
            numOfDistractions = freeLocations.Count;
        }

        print("Preparing to Summon Entity");

        Vector3 newLocation = freeLocations[0];

        for (int h = 0; h < freeLocations.Count; h++)
        {
            print(freeLocations[h].ToString());
        }

        List<string> animalChoices = new List<string>();
        // The first summon always uses the summonName field. Every later one picks at random from
        // the four rodent prefabs.
        animalChoices.Add(summonName);

        List<string> rodentChoices = new List<string>();
        rodentChoices.Add("giant_rat_1-1");
        rodentChoices.Add("giant_bat_1-1");
        rodentChoices.Add("slime_drop_1-1");
        rodentChoices.Add("tunnel_spider_1-1");

        List<CombatController> summonedCCs = new List<CombatController>();

        newLocation = freeLocations[0];

        // DisableAllEntityBuffers(true) is called here and again for each summon.
        DisableAllEntityBuffers(true);

        string choice = animalChoices[0];

        // Counted the same way as in the zombie spell: living hero-summoned vermin and slime
        // drops.
        int numOfRodentsAlive = 0;

        for (int y = 0; y < combatCycler.allLivingEntitiesList.Count; y++)
        {
            CombatController cc = combatCycler.allLivingEntitiesList[y].GetComponent<CombatController>();

            if (cc.heroSummoned && !cc.isDead)
            {
                if (cc.name.Contains("slime_drop") || cc.featController.m_CreatureType.ToString() == "Vermin" || cc.featController.m_CreatureTypeSecondary.ToString() == "Vermin")
                {
                    numOfRodentsAlive++;
                }
            }
        }

        for (int i = 0; i < numOfDistractions; i++)
        {
            // Once six such creatures are alive, every remaining iteration is skipped. Each
            // creature made here raises the count, the first one included.
            if (numOfRodentsAlive >= 6)
            {
                print("Too many rodents");
                continue;
            }

            int choiceIndex = 0;

            if (i == 0)
            {
                choice = animalChoices[choiceIndex];
            }
            else
            {
                print("Prerring for rodent");
           
                DisableAllEntityBuffers(true);

                choiceIndex = Random.Range(0, rodentChoices.Count);

                choice = rodentChoices[choiceIndex];

                // A later summon is skipped once no tiles are left.
                if (freeLocations.Count == 0) continue;

                freeLocations = GF.ShuffleVectorList(freeLocations);

                print("about to use new location [0]");
                newLocation = freeLocations[0];

            }

            print("Prerring for rodent");
            DisableAllEntityBuffers(true);

            // The list is reshuffled here for every summon after the first, so the first
            // creature stays on the clicked tile.
            if (i != 0 && freeLocations.Count != 0)
            {
                freeLocations = GF.ShuffleVectorList(freeLocations);

                print("about to use new location [0]");
                newLocation = freeLocations[0];
            }
            
            

            print("Summoning");

            // The level handed to AddEntity is the summoning modifier plus floor((skill level +
            // bonus levels) / 3). Unlike the other formulas here, this level is not clamped.
            var monster1 = combatCycler.AddEntity(choice, newLocation, newLocation, "hero", 9999, combatCycler.currentEntityStats.modSummoningMagic + Mathf.FloorToInt((spellBase[spellNum].skill_Lvl + spellBase[spellNum].bonusLevels) / 3f));
            CombatController monsterCc = monster1.GetComponent<CombatController>();
            monsterCc.pos = newLocation;
            monsterCc.entityController.myCollider.enabled = true;
            monsterCc.fullAuto = true;

            // Both bonuses start at the clamped level minus 1 and then add the school modifier,
            // rounded.
            int amountOfDamage = Mathf.RoundToInt(Mathf.Clamp(spellBase[spellNum].skill_Lvl + spellBase[spellNum].bonusLevels, 1, spellBase[spellNum].cappedLevel) - 1);
            int amountOfMD = Mathf.RoundToInt(Mathf.Clamp(spellBase[spellNum].skill_Lvl + spellBase[spellNum].bonusLevels, 1, spellBase[spellNum].cappedLevel) - 1);

            float nerf = .5f;

            amountOfDamage = Mathf.RoundToInt(amountOfDamage + healthManaMod);
            amountOfMD = Mathf.RoundToInt(amountOfMD + healthManaMod);

            // Current, total and max HP and mana are each halved, then the bonus is added. A base
            // of 30 HP at level 3 with a modifier of 2 gives round(15) + round(2 + 2) = 19.
            monsterCc.entityStats.hitPoints = Mathf.RoundToInt(monsterCc.entityStats.hitPoints * nerf);
            monsterCc.entityStats.totalHitPoints = Mathf.RoundToInt(monsterCc.entityStats.totalHitPoints * nerf);
            monsterCc.entityStats.maxHP = Mathf.RoundToInt(monsterCc.entityStats.maxHP * nerf);

            monsterCc.entityStats.manaPoints = Mathf.RoundToInt(monsterCc.entityStats.manaPoints * nerf);
            monsterCc.entityStats.totalManaPoints = Mathf.RoundToInt(monsterCc.entityStats.totalManaPoints  * nerf);
            monsterCc.entityStats.maxMP = Mathf.RoundToInt(monsterCc.entityStats.maxMP * nerf);


            monsterCc.entityStats.hitPoints += amountOfDamage;
            monsterCc.entityStats.totalHitPoints += amountOfDamage;
            monsterCc.entityStats.maxHP += amountOfDamage;

            monsterCc.entityStats.manaPoints += amountOfMD;
            monsterCc.entityStats.totalManaPoints += amountOfMD;
            monsterCc.entityStats.maxMP += amountOfMD;


            combatCycler.tempHeroesList.Add(monster1);

            // A beam effect is spawned half a unit below the creature, scaled to 2 by 10 and drawn
            // five sorting orders above it. StretchAndFade then shrinks and fades it over 0.25
            // seconds.
            prefab = Resources.Load("Prefabs/Effects/summon_beams_1-1") as GameObject;

            var xY = monsterCc.pos;
            xY[1] = xY[1] - 0.5f;
            var vortex = Instantiate(prefab, xY, Quaternion.identity);
            vortex.transform.localScale = new Vector3(2f, 10f, 1);
            vortex.GetComponent<SpriteRenderer>().sortingOrder = monsterCc.mySpriteRenderer.sortingOrder + 5;

            StartCoroutine(StretchAndFade(vortex, new Vector3(1.5f, 0, 1), 0.25f, true));

            monsterCc.anim.speed = 1;


            // The creature is set to a neutral move direction and put into its combat stance
            // before isMoving is cleared.
            monsterCc.anim.SetFloat("CombatMoveX", 0f);
            monsterCc.ToggleStanceOn();


            monsterCc.isMoving = false;
            // Every creature made here joins the hero team, is marked summoned and heroSummoned
            // and records the caster as summoner. heroSummoned is the flag the vermin count
            // checks.
            monsterCc.summoned = true;
            monsterCc.heroSummoned = true;

            summonedCCs.Add(monsterCc);
            monsterCc.summoner = combatCycler.currentEntityController;

            // The used tile is removed so no later summon lands on it.
            freeLocations.Remove(newLocation);

            numOfRodentsAlive++;
        }

        // The stat grows by numOfDistractions as worked out before the loop.
        Tracker.ST.gameVariables.myVariables.statTracker.creaturesSummoned += numOfDistractions;

        yield return new WaitForEndOfFrame();

        // One frame later, each summon is woken. Its sprite, shadow and outline are flipped when
        // it stands to the caster's left.
        for (int k = 0; k < summonedCCs.Count; k++)
        {
            summonedCCs[k].anim.SetBool(Tracker.ST.gameVariables.sleeping, false);

            bool flip = false;

            if (summonedCCs[k].transform.position.x < combatCycler.currentEntity.transform.position.x)
            {
                flip = true;
            }

            summonedCCs[k].mySpriteRenderer.flipX = flip;
            summonedCCs[k].myShadowSpriteRenderer.flipX = flip;
            summonedCCs[k].entityController.outlinerSpriteRenderer.flipX = flip;

            summonedCCs[k].FlipWeapon();
        }

        // Mana is charged only on this path; the out-of-range path above leaves before it.
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "SummonVermin");

        StartCoroutine(EndSpellCasting(1f, true));

        print("SUMMONED DISTRACTION!");
    }

    /// <summary>
    /// Stores the spell's range and highlights targets through ShowAttackOptions with the
    /// "Summoned" option, then waits. Enemy and hero-summoned casters make no click, so the current
    /// target's SubForMouseButtonDown is called at once.
    /// </summary>
    void Subjigate()
    {
        print("PREPARING TO Subjigate!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "Subjigate");

        combatCycler.tempMinRange = spellList[spellNum].minRange;
        combatCycler.tempMaxRange = spellList[spellNum].maxRange;

        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "Summoned");

        combatCycler.waitingForResponse = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }
    /// <summary>
    /// Raises executingAbilityOrSpell before Phase3 starts. Phase3 lowers it again if the target
    /// turns out invalid.
    /// </summary>
    private void Subjigate_Phase2()
    {
        executingAbilityOrSpell = true;
        StartCoroutine(Subjigate_Phase3());
    }
    private IEnumerator Subjigate_Phase3()
    {
        //Cancel if the target is invalid
        if (TestTargetValidity("Subjigate", true))
        {
            executingAbilityOrSpell = false;
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        //Cancel the awaiting for response coroutine
        combatCycler.waitingForResponse = false;

        //Spell check
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        // defenders[0] must already hold the chosen target; the caster is turned toward it.
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "Subjigate");

        float healthManaMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        CombatController getCC = combatCalculator.defenders[0].GetComponent<CombatController>();
        // The caster's side of the check is the summoning modifier plus 3 for each clamped level
        // above 1. The target resists with willpower plus level. At level 4 with a modifier of 2
        // that is 2 + 9 = 11.
        float modDifficulty = combatCycler.currentEntityStats.modSummoningMagic + (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * 3f;

        if (leveler.AbilityCheck(combatCycler.currentEntity, (getCC.entityStats.willpower + getCC.entityStats.LVL), "Subjigate", modDifficulty, 1, true))
        {
            getCC.heroSummoned = true;
            // Each of the six HP and mana values gains (clamped level - 1) * (5 + school
            // modifier). Level 3 with a modifier of 2 adds 2 * 7 = 14.
            getCC.entityStats.hitPoints += ((Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod));
            getCC.entityStats.totalHitPoints += (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod);
            getCC.entityStats.maxHP += (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod);
            getCC.entityStats.manaPoints += (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod);
            getCC.entityStats.totalManaPoints += (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod);
            getCC.entityStats.maxMP += (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * (5 + healthManaMod);
            getCC.summoner = combatCycler.currentEntityController;
            getCC.fullAuto = true;
            CreateEntityOutliner(getCC, new Color(1, 0, 1, 1f));

            //Switch the monsters sides
            combatCycler.allEnemiesList.Remove(getCC.gameObject);
            combatCycler.allEnemiesCC.Remove(getCC);

            combatCycler.enemiesList.Remove(getCC.gameObject);
            combatCycler.enemiesCControllers.Remove(getCC);

            combatCycler.heroesList.Add(getCC.gameObject);

            Tracker.ST.gameVariables.myVariables.statTracker.totalMonstersDefeated++;

            //Spell FX - Success
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[36], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else
        {

            //Spell FX - Fail
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[30], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }
        // Mana is charged whether the check succeeded or failed.
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellList, "Subjigate");

        StartCoroutine(EndSpellCasting(0.5f, true));

        yield break;
    }


    /// <summary>
    /// Same setup as Subjigate, except that ShowAttackOptions gets true as its fifth argument.
    /// </summary>
    void Destabilize()
    {
        print("PREPARING TO Destabilize!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "Destabilize");


        combatCycler.tempMinRange = spellList[spellNum].minRange;
        combatCycler.tempMaxRange = spellList[spellNum].maxRange;

        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, true, "Summoned");

        combatCycler.waitingForResponse = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }
    private void Destabilize_Phase2()
    {
        executingAbilityOrSpell = true;
        StartCoroutine(Destabilize_Phase3());
    }
    private IEnumerator Destabilize_Phase3()
    {
        //Cancel if the target is invalid
        if (TestTargetValidity("Destabilize", true))
        {
            executingAbilityOrSpell = false;
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        //Cancel the awaiting for response coroutine
        combatCycler.waitingForResponse = false;

        //Spell check
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "Destabilize");

        float healthManaMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        CombatController getCC = combatCalculator.defenders[0].GetComponent<CombatController>();
        float mod = combatCycler.currentEntityStats.modSummoningMagic;
        // The caster's side of the check matches Subjigate: the summoning modifier plus 3 for each
        // clamped level above 1.
        float modDifficulty = mod + (Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) * 3f;


        // The target's resistance is multiplied by 0.5 when the caster is the one who summoned it.
        float summonerMod = 1;
        //If the caster has summoned the hit target the hit is stronger
        if (getCC.summoner == combatCycler.currentEntityController)
        {
            summonerMod = 0.5f;
        }

        //Spell FX - Destabilize

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[49], 1f * Tracker.ST.settingsController.masterSoundVolume);


        yield return new WaitForSeconds(0.25f);

        // Resistance is the target's total HP; above 100 max HP it becomes the HP percentage
        // instead.
        float checkMod = Mathf.RoundToInt(getCC.entityStats.totalHitPoints * summonerMod);
        if (getCC.entityStats.totalMaxHP > 100)
        {
            // A target with 150 max HP and 90 HP left resists with 60, or 30 against its own
            // summoner. A target with 80 max HP and 40 HP left resists with 40, or 20.
            checkMod = Mathf.RoundToInt(getCC.entityStats.totalHitPoints / getCC.entityStats.totalMaxHP * 100 * summonerMod);
        }


        if (leveler.AbilityCheck(combatCycler.currentEntity, checkMod, "Destabilize", modDifficulty, 1, true))
        {
            // Unlike Subjigate, success sets the summoner and automatic control but neither
            // heroSummoned nor any extra HP or mana.
            getCC.summoner = combatCycler.currentEntityController;
            getCC.fullAuto = true;
            //Switch the monsters sides
            combatCycler.allEnemiesList.Remove(getCC.gameObject);
            combatCycler.allEnemiesCC.Remove(getCC);

            combatCycler.enemiesList.Remove(getCC.gameObject);
            combatCycler.enemiesCControllers.Remove(getCC);

            combatCycler.heroesList.Add(getCC.gameObject);

            Tracker.ST.gameVariables.myVariables.statTracker.totalMonstersDefeated++;

            //Spell FX - Destabilize

            prefab = Resources.Load("Prefabs/Spells/destabilize_1-1") as GameObject;

            Instantiate(prefab, getCC.transform.position, Quaternion.identity);

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[15], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        }
        else
        {
            //Spell FX - Fail
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[30], 1f * Tracker.ST.settingsController.masterSoundVolume);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellList, "Destabilize");


        // Area damage follows on success and on failure alike.
        Destabilize_Phase4(getCC);
    }
    /// <summary>
    /// Adds the school modifier to addDamageMod, then casts the spell twice through AttemptMagic.
    /// The first call hits the center target alone with a multiplier of 1; the second hits the
    /// entities gathered around it with 0.5.
    /// </summary>
    private void Destabilize_Phase4(CombatController centerCC)
    {
        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "Destabilize");

        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);


        // addDamageMod is added to rather than set, so whatever it held before stays in the sum.
        addDamageMod += mod;

        print("Destabilizing!!!");

        List<SpellBase> destabilizeSpell = new List<SpellBase>();
        destabilizeSpell.Add(spellList[spellNum]);

        // Phase three left the target in the defenders; it is added back below, once.
        combatCalculator.defenders.Clear();
        if (centerCC != null)
        {
            print("Hit a center monster");
            combatCalculator.defenders.Add(centerCC.gameObject);
        }

        CameraShake.Shake(0.25f, 0.45f);

        //The difference here is that spells hit everyone even if they don't roll damage

        if (centerCC != null)
        {
            combatCalculator.AttemptMagic(destabilizeSpell, false, "", true, 1f, false, true, 999999f, 0f, true); //Handle the spell calculations and separate any damage or direct effects for the missiles.
        }

        combatCalculator.defenders.Clear(); // Set the defenders to nothing now to do the splash damage

        // ignoreFXLayer is raised only while GetNearbyEntities fills the defenders for the splash
        // around the center target.
        ignoreFXLayer = true;

        GetNearbyEntities(combatCycler.currentEntityController, true, centerCC.transform.position, 8, false, true, true, true, combatCycler.surroundingTiles); //Now handle the entites that are targeted by a missiles range.

        ignoreFXLayer = false;

        combatCalculator.AttemptMagic(destabilizeSpell, false, "", true, 0.5f, false, false, 0f, 1f, false); //Handle the spell calculations and separate any damage or direct effects for the missiles.

        StartCoroutine(EndSpellCasting(1.5f, true));

        print("I've been Fireballed!");
    }
}
