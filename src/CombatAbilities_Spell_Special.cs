/*
 * Lets a caster raise zombies around itself during its combat turn. CallOfDecay sets the casting
 * flags, stores the spell's range on the combat cycler and shows the range ring. It then starts
 * CallOfDecay_Phase2 straight away, so no tile is ever picked. The coroutine plays the effects,
 * works out a zombie count from the spell level and spawns each zombie on a free surrounding tile.
 * It then waits for their waking animations to end, charges mana and ends the cast. A caster that
 * is itself summoned cannot cast this spell and gives up the action instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatAbilities
{
    //This raises monsters from the grave

    void CallOfDecay()
    {
        // A summoned caster gets its button and modifiers reset. For an enemy or hero-summoned
        // caster, which runs on automatic turns, the attempt counter is raised and the automatic
        // turn phase is run again.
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

        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;

        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        // The spell entry is looked up by name in the caster's own spell list. Its min and max
        // range are copied onto the combat cycler.
        int spellNum = Parser.GetSpellNum(spellList, "CallOfDecay");

        combatCycler.tempMinRange = spellList[spellNum].minRange;
        combatCycler.tempMaxRange = spellList[spellNum].maxRange;

        // The ring radius pads the max range by 0.89, the same padding the vermin summon uses for
        // its ring and range check. The inner ring is hidden.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0, 1, 0, 38 / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        print("PREPARING TO SUMMON A DISTRACTION!");

        executingAbilityOrSpell = true;

        StartCoroutine(CallOfDecay_Phase2());
    }

    public IEnumerator CallOfDecay_Phase2()
    {
        List<SpellBase> spellList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellList, "CallOfDecay");


        //Special effects sounds
        if(combatCycler.currentEntityController.specialSound.Count > 0)
        {
            combatCycler.currentEC.audioClip = combatCycler.currentEntityController.specialSound[0];
            combatCycler.currentEntityController.PlaySpecialSound();
        }



        combatCycler.waitingForResponse = false;

        CameraShake.Shake(0.5f, 0.1f);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        //The player FX
        combatCycler.currentEntityController.InitiateMagicAnimation();

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "CallOfDecay", 0f, 1f, true);

        // This always yields at least two zombies. The skill level plus bonus levels is clamped to
        // 1..cappedLevel, then (level - 1) / 3 is floored and clamped to 1..20 before 1 is added.
        // Level 1 gives 0, raised to 1, so 2 zombies; level 7 gives 2, so 3 zombies. The count is
        // then cut to the number of free tiles and to 5.
        int numOfZombies = 1 + Mathf.Clamp(Mathf.FloorToInt((Mathf.Clamp(spellList[spellNum].skill_Lvl + spellList[spellNum].bonusLevels, 1, spellList[spellNum].cappedLevel) - 1) / 3f), 1, 20);

        yield return new WaitForSeconds(0.5f);

        List<Vector3> freeLocations = new List<Vector3>();

        // Zombie i is placed on freeLocations[i], so the count below is cut to this list's length.
        freeLocations = GetRandomSurroundingTles(combatCycler.currentEC, 3, true);

        if (freeLocations.Count < numOfZombies)
        {
            numOfZombies = freeLocations.Count;
        }

        if (numOfZombies > 5)
        {
            numOfZombies = 5;
        }

        print("Preparing to Summon Zombie");

        List<CombatController> monsterCcs = new List<CombatController>();

        List<string> animalChoices = new List<string>();

        animalChoices.Add("zombie_1-1");

        //Get the number of summon creatures alive in the battle
        int numOfRodentsAlive = 0;
        // Only living hero-summoned entities are counted. Vermin and slime drops are kept apart,
        // so only other summons count toward the limit of 6 below.
        int amountSummoned = 0;
        for (int y = 0; y < combatCycler.allLivingEntitiesList.Count; y++)
        {
            CombatController cc = combatCycler.allLivingEntitiesList[y].GetComponent<CombatController>();

            if (cc.heroSummoned && !cc.isDead)
            {
                if (cc.name.Contains("slime_drop") || cc.featController.m_CreatureType.ToString() == "Vermin" || cc.featController.m_CreatureTypeSecondary.ToString() == "Vermin")
                {
                    numOfRodentsAlive++;
                }
                else
                {
                    amountSummoned++;
                }
            } 
        }

        //Create zombies up to 6 total
        for (int i = 0; i < numOfZombies; i++)
        {
            // A party caster stops once 6 non-vermin hero summons are alive; no other caster is
            // limited here. The team is "enemy" unless the caster is in heroesList.
            if (!Tracker.ST.partyController.partyMembers.Contains(combatCycler.currentEntity) || amountSummoned < 6)
            {
                int num = Random.Range(0, animalChoices.Count);
                string entityTeam = "hero";

                if (!combatCycler.heroesList.Contains(combatCycler.currentEntity))
                {
                    entityTeam = "enemy";
                }

                // The new entity goes into tempHeroesList whichever team it joined.
                var monster1 = combatCycler.AddEntity(animalChoices[num], freeLocations[i], freeLocations[i], entityTeam, 9999, combatCycler.currentEntityStats.modSummoningMagic); //Add the enemy 
                CombatController monsterCc = monster1.GetComponent<CombatController>();
                monsterCcs.Add(monsterCc);
                monsterCc.pos = freeLocations[i];
                monsterCc.entityController.myCollider.enabled = true;
                monsterCc.fullAuto = true;
                combatCycler.tempHeroesList.Add(monster1);

                // The sprite stays hidden for 0.1 seconds after spawning. Then the sleeping flag
                // is cleared and the sprite is shown.
                monsterCc.mySpriteRenderer.enabled = false;

                yield return new WaitForSeconds(0.1f);

                monsterCc.anim.SetBool("Sleeping", false);
                monsterCc.entityController.myCollider.enabled = true;
                monsterCc.mySpriteRenderer.enabled = true;

                // Only zombies raised by a party member are flagged heroSummoned, which is the
                // flag the count and limit above look for.
                if (Tracker.ST.partyController.partyMembers.Contains(combatCycler.currentEntity))
                {
                    monsterCc.heroSummoned = true;
                }
                amountSummoned++;
            }
        }

       

        yield return new WaitForEndOfFrame();

        combatCycler.currentEntityController.lastSpecialUsed.Insert(0, "CallOfDecay");

        //Get the monsters to start rising

        //Wait for the monsters to set their states up first

        for (int i = 0; i < monsterCcs.Count; i++)
        {
            // Each zombie is polled every 0.01 seconds until its Waking animator flag clears.
            // isMoving is cleared on all of them only after every wait is done.
            while (monsterCcs[i].anim.GetBool("Waking"))
            {
                yield return new WaitForSeconds(0.01f);
            }
        }

        for (int i = 0; i < monsterCcs.Count; i++)
        {
            monsterCcs[i].isMoving = false;
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellList, "CallOfDecay");

        StartCoroutine(EndSpellCasting(.5f, true));

        print("CALLING ZOMBIES!");
    }
}
