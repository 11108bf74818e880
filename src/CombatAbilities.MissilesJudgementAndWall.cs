using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;

public partial class CombatAbilities : MonoBehaviour
{
    void SeekingMissile()
    {
        print("PREPARING TO MISSILE ALL!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        //Range check
        List<SpellBase> mySpells = combatCycler.currentEntityStats.skillsHolder.mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "MagicMissile");
        // A party hero without MagicMissile is granted it on the fly. Summoned heroes and enemies
        // are not. The index is then looked up again in mySpells before it is used.
        if (spellNum == -1 && combatCycler.heroesList.Contains(combatCycler.currentEntity) && !combatCycler.currentEntityController.summoned)
        {
            List<string> arrayOfNewSpells = new List<string>();
            arrayOfNewSpells.Add("MagicMissile");
            Tracker.ST.partyController.AddSpellsToHero(Tracker.ST.partyController.partyMembers.IndexOf(combatCycler.currentEntity), arrayOfNewSpells, false);
            spellNum = Parser.GetSpellNum(mySpells, "MagicMissile");
        }
        //giving the cast() a theoretical range, as if the player were casting the spell.
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;
        //detect valid squares for spell scope
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);

        combatCalculator.defenders.Clear();

        //passing this to the projectiles in the foolowing methods will grab ALL valid entities and send them missiles
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity))
        {
            for (int i = 0; i < combatCycler.heroesList.Count; i++)
            {
                combatCalculator.defenders.Add(combatCycler.heroesList[i]);
            }
        }
        else
        {
            for (int i = 0; i < combatCycler.enemiesList.Count; i++)
            {
                combatCalculator.defenders.Add(combatCycler.enemiesList[i]);
            }
        }
        StartCoroutine(MagicMissile_Phase3());
    }

    void MagicMissile_Phase2() //player has already selected a target through phase 1
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        StartCoroutine(MagicMissile_Phase3());
    }

    IEnumerator MagicMissile_Phase3() //Second get clearance, then fire projectile from target1 to all other targets.
    {
        //looking for kill command, if hero went home then re-grab "targets" for Magic Missile
        if (combatCalculator.defenders.Count == 1 && TestTargetValidity("MagicMissile", true))
        {
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            yield break;
        }

        // Nothing to shoot at, so the cast is abandoned the same way as above.
        if (combatCalculator.defenders.Count == 0)
        {
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
                RebootActions();
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        List<GameObject> MyTargets = new List<GameObject>();
        List<EntityStats> MyTargetStats = new List<EntityStats>();
        // Walk backwards so RemoveAt(i) does not shift entries that are still to be visited.
        // MyTargets and MyTargetStats are filled in step and must keep matching indices.
        for (int i = combatCalculator.defenders.Count - 1; i > -1; i--)
        {
            EntityStats TargetStats = combatCalculator.defenders[i].GetComponent<EntityStats>();
            if(TargetStats)
            {
                MyTargets.Add(combatCalculator.defenders[i]);
                MyTargetStats.Add(TargetStats);
            }
            else
                combatCalculator.defenders.RemoveAt(i);
        }

        //Prep for Phase 4 to deal damage.
        combatCalculator.defenders.Clear();
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        if (MyTargets.Count == 1)
        {
            CheckFlip(combatCycler.currentEntity.transform.position.x, MyTargets[0].transform.position.x);
        }
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "MagicMissile");

        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;

        // Targets can die or be destroyed during this wind-up, which is why they are filtered
        // again right after it.
        yield return new WaitForSeconds(0.3f);

        //Loop through to check if target entities are still valid to get missiles.
        for (int cleanUp = MyTargetStats.Count - 1; cleanUp > -1; cleanUp--)
        {
            if(MyTargetStats[cleanUp] == null || MyTargets[cleanUp] == null || MyTargetStats[cleanUp].entityController.combatController.isDead)
            {
                MyTargetStats.RemoveAt(cleanUp);
                MyTargets.RemoveAt(cleanUp);
            }
        }

        // The count is float-valued: the skill level plus bonus levels, clamped to 1..cappedLevel,
        // is scaled by LevelScaleMultiplier. One more missile than this value is always launched,
        // so the cast fires at least one missile even when the scaled value is 0.
        float numberOfProjectiles = GF.LevelScaleMultiplier(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 20f, 9f);
        print("Generating " + (numberOfProjectiles + 1).ToString() + " Missiles");

        //setting up the projetiles - the "SeekingMissile_Phase4" "SeekingMissile/MAgicMissile_Phase4" on the ProjectileController calls the dmg
        prefab = Resources.Load("Prefabs/Spells/magic_missile_1-1") as GameObject;
        // Truncates the launched count into the field. For example, a scaled value of 2.6 gives
        // (int)3.6 = 3 here, while the single-target loop below runs while i < 3.6, that is for i
        // = 0..3.
        this.numberOfProjectiles = (int)(numberOfProjectiles + 1);
        //apply MP loss
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "MagicMissile");
        //sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[3], 1f * Tracker.ST.settingsController.masterSoundVolume);

        List<ProjectileController> pc = new List<ProjectileController>();
        print("MyTargets: " + MyTargets.Count.ToString());
        // *This code handles if the player happens to choose multiple enenmies (pretty much a 100% chance they will unless there is only 1 other enemy)
        //  - simply making the player target a random enemy (it's going to strike them all)
        //    If we don't do this, Phase 4 will call the method the amount of projectiles generated, since each projectile holds a strike method
        if (MyTargets.Count == 1)
        {
            combatCalculator.defenders.AddRange(MyTargets);
            for (int i = 0; i < numberOfProjectiles + 1; i++)
            {
                //set the initial parameters and launch
                ProjectileController projectileController;
                GameObject newProj = Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity) as GameObject;
                projectileController = newProj.GetComponent<ProjectileController>();
                projectileController.startPosition = combatCycler.currentEntity.transform.position;
                float randX = Random.Range(combatCalculator.defenders[0].transform.position.x - 6, combatCalculator.defenders[0].transform.position.x + 6);
                float randY = Random.Range(combatCalculator.defenders[0].transform.position.y - 6, combatCalculator.defenders[0].transform.position.y + 6);
                projectileController.curveTarget = new Vector3(randX, randY, -1f);
                projectileController.curveSpeed = 20f;
                projectileController.speed = 1f;
                projectileController.myTarget = combatCalculator.defenders[0];
                projectileController.combatAbilities = this;
                projectileController.thisSpell = spellBase[abilityNum];
                projectileController.myRenderer.sortingOrder = combatCalculator.defenders[0].GetComponent<SpriteRenderer>().sortingOrder + 5;
                //we only want 1 of these prjectiles to do the updating for our ability check
                if (i == (numberOfProjectiles - 1) || numberOfProjectiles == 0)
                    projectileController.invokeAbility = true;
            }
            //set the damage multiplier for the next ability check that will occur in "Phase 4"
            multDamageMod = numberOfProjectiles + 1;
            print("Combat Abilities Damage Mod Mult: " + multDamageMod.ToString());
        }
        //target more than one enemy
        else
        {
            // In this branch the count is decremented per missile, so adding one here makes it
            // match the value + 1 fired in the single-target branch.
            numberOfProjectiles += 1;
            //we add one since the ability checks is inside of the abilitycheck...transition from phase one and two is a bit tricky
            //in order to avoid skipping ability checks, we simply add an extra skip
            print("number of shots: " + numberOfProjectiles.ToString());
            //This is a weird one. We have the projectiles go to each target until they run out of numberOfProjectiles. We just cycle through and assign certain projectilecontrollers to invoke the dmg.
            while(numberOfProjectiles > 0 && MyTargets.Count > 0)
            {
                // Missiles are dealt round-robin over the live targets until the count runs out.
                // With 3 targets and 5 missiles, the first two targets get two each and the third
                // gets one. Dead targets are skipped on each pass.
                for (int i = 0; i < MyTargets.Count; i++)
                {
                    if(numberOfProjectiles > 0 && !MyTargetStats[i].entityController.combatController.isDead) //last check here is if another projectile during the while-list killed it
                    {
                        // defenders grows by one entry per missile, so a target that receives
                        // several missiles appears several times.
                        combatCalculator.defenders.Add(MyTargets[i]);
                        //set the initial parameters and launch
                        ProjectileController projectileController;
                        GameObject newProj = Instantiate(prefab, combatCalculator.defenders[i].transform.position, Quaternion.identity) as GameObject;
                        projectileController = newProj.GetComponent<ProjectileController>();
                        projectileController.startPosition = combatCycler.currentEntity.transform.position;
                        float randX = Random.Range(combatCalculator.defenders[i].transform.position.x - 6, combatCalculator.defenders[i].transform.position.x + 6);
                        float randY = Random.Range(combatCalculator.defenders[i].transform.position.y - 6, combatCalculator.defenders[i].transform.position.y + 6);
                        projectileController.curveTarget = new Vector3(randX, randY, -1f);
                        projectileController.curveSpeed = 20f;
                        projectileController.speed = 1f;
                        projectileController.myTarget = combatCalculator.defenders[i];
                        projectileController.combatAbilities = this;
                        projectileController.thisSpell = spellBase[abilityNum];
                        projectileController.myRenderer.sortingOrder = combatCalculator.defenders[i].GetComponent<SpriteRenderer>().sortingOrder + 5;
                        projectileController.abilityToInvoke = "SeekingMissile_Phase4";
                        pc.Add(projectileController);

                        numberOfProjectiles -= 1;

                        // The last missile created is the one that triggers the ability.
                        if (numberOfProjectiles <= 0)
                            projectileController.invokeAbility = true;
                    }
                }
            }
        }

        StartCoroutine(EndSpellCasting(1.3f, true));
        // The level-up check runs once per cast here. That is why the per-missile Phase 4 sets
        // alreadyCheckForSpellIncrease.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "MagicMissile", 0f, 1f, true);
    }

    void SeekingMissile_Phase4() //just fire any caster spell and handle spell chance
    {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "MagicMissile");
        print("MISSILING!!!");

        List<SpellBase> newList = new List<SpellBase>();
        newList.Add(mySpells[spellNum]);
        // Keeps each missile's AttemptMagic from repeating the spell-increase roll already made in
        // Phase 3.
        combatCalculator.alreadyCheckForSpellIncrease = true;
        combatCalculator.multipleCheck = true;
        combatCalculator.AttemptMagic(newList, false, "", false, 1f, false, false, 0, 1f, false);
        // multipleCheck is only meant to hold for this one call, so it is cleared straight after.
        combatCalculator.multipleCheck = false;
        print("I've been Missiled!");
    }

    void MagicMissile_Phase4() //just fire any caster spell and handle spell chance
    {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "MagicMissile");
        print("MISSILING!!!");

        List<SpellBase> newList = new List<SpellBase>();
        newList.Add(mySpells[spellNum]);
        combatCalculator.AttemptMagic(newList, false, "", false, 1f, false, false, 0, 1f, false);
        print("I've been Missiled!");
    }

    void Judgement() //Careful here, we are calling the Judgement method from the combatcycler with no delay! Phase 1 not done yet!
    {
        print("PREPARING TO Judgement!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "Judgement");
        //give the player more range for the spell (so they can cast it on larger area)
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;
        //detect valid squares for spell scope
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, true);
        //pause processing until we get our response from the hero (skip this step if enemy)
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);

        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
        //clicks on the selected target if the CPU is executing this action

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            // Automated casters simulate a click on their chosen target, so the same Phase 2 path
            // as a player's click is followed.
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        combatCycler.abilityActionText = "Select a Location";
    }

    void Judgement_Phase2() //player has already selected a target through phase 1 and this is when I select the actual area to target
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        Vector3 pos = combatCycler.releasedPos;
        // Automated casters aim at their target's position instead of the released mouse position.
        if(IsAutomated(combatCycler.currentEntityController))
            pos = combatCycler.currentTarget.transform.position;
        print(pos);
        StartCoroutine(Judgement_Phase3(pos)); //here's where I do the bulk of the work
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false); //cancel casting button
    }

    IEnumerator Judgement_Phase3(Vector3 mousePosXY) //find the entities around and then the ones that are monsters, and then create 1 of the swords over them (with a delay)
    {
        combatCalculator.defenders.Clear(); //these are our targets (for checking "Turn End" conditions by the cycler)
        combatCycler.turnInProgress = true; //delaying any sort of other events/processing
        List<GameObject> tempEntityList = GetNearbyEntities(combatCycler.currentEntityController, true, mousePosXY, 32, true, true, true, false, combatCycler.surroundingTilesTwoLayers); //this gets me nearby entities
        //We also want to get the buffer, since that is what you see when you are clicking on an entity
        CombatController tempCC = GetEntityAtLocation(mousePosXY);
        // The entity under the cursor is added by hand because the nearby search may not return
        // it.
        if(tempCC != null)
            tempEntityList.Add(tempCC.gameObject);
        List<EntityStats> toHeal = new List<EntityStats>();
        for (int t = 0; t < tempEntityList.Count; t++)
        {
            print("Target " + t.ToString() + ": " + tempEntityList[t].name);
            EntityStats tempES = tempEntityList[t].GetComponent<EntityStats>();
            // Monsters take the sword damage; every other entity in the area is healed instead.
            if (tempES.isMonster)
                combatCalculator.defenders.Add(tempEntityList[t]);
            else
                toHeal.Add(tempES);
        }
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity); //who is doing the attacking
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        CheckFlip(combatCycler.currentEntity.transform.position.x, mousePosXY.x); //flip the entity if need be

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "Judgement");

        combatCycler.currentEntityController.InitiateMagicAnimation(); //start sprite animations and animator
        combatCycler.castingSpell = true; //dont want CPU doing anything too quick

        // At least 10 swords are spawned, plus the level-scaled term, which here also grows with
        // totalSPI/10. The loop below spawns the result + 1.
        float numberOfSwords = 10f + GF.LevelScaleMultiplier(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 20f, 9f * (combatCycler.currentEntityStats.totalSPI/10f)); //more swords as well...(distinguish this from other methods, like MissileALL)
        print("Generating " + (numberOfSwords + 1).ToString() + " Swords");

        prefab = Resources.Load("Prefabs/Spells/judgement_1-1") as GameObject; //projectile to spawn
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "Judgement"); //subtract MP
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[38], 1f * Tracker.ST.settingsController.masterSoundVolume);

        ProjectileController tempPC = null;
        // Heal = round((holyDmg/4 + (level - 1)) * totalSPI/10), with level clamped to
        // 1..cappedLevel. For example, holyDmg 40, level 3 and SPI 20 give (10 + 2) * 2 = 24.
        float healToGain = Mathf.RoundToInt((spellBase[abilityNum].holyDmg/4f + (Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel)-1) * 1) * (combatCycler.currentEntityStats.totalSPI/10f));
        for (int i = 0; i < numberOfSwords + 1; i++)
        {
            int temp = Random.Range(8, 11);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[temp], 0.1f * Tracker.ST.settingsController.masterSoundVolume);
            // Each sword lands within 2 units of the chosen point on both axes.
            Vector3 position = new Vector3(mousePosXY[0] + Random.Range(-2f, 2f), mousePosXY[1] + Random.Range(-2f, 2f), -1f);
            GameObject newProj = Instantiate(prefab, position + new Vector3(-7, 7, 0f), Quaternion.identity) as GameObject;
            float speed = Random.Range(0.5f, 1.5f);
            print("Made Sword at: " + (position + new Vector3(-10, 10, 0)).ToString());

            //assign components to the definition controller
            ProjectileController projectileController = newProj.GetComponent<ProjectileController>();
            projectileController.startPosition = position + new Vector3(-10, 10, 0);
            projectileController.speed = 25f;
            projectileController.destination = position;
            projectileController.combatAbilities = this;
            projectileController.thisSpell = spellBase[abilityNum];
            // Sorting follows the landing y position, so swords layer by height on screen.
            projectileController.myRenderer.sortingOrder = Mathf.RoundToInt(position[1] * 100) + 60;
            tempPC = projectileController;
            // The spawns are spread over roughly two seconds in total. With 10 swords each gap is
            // 0.2 s.
            yield return new WaitForSeconds(2f/numberOfSwords);
        }

        yield return new WaitForSeconds(0.5f); //delay before invoking ability. Don't want them to hit random enemies with calculations while the player is running there
        // Only the last sword triggers the damage step, once, after every sword has been created.
        tempPC.invokeAbility = true;

        for (int t = 0; t < toHeal.Count; t++)
        {
            if (toHeal[t] != null)
            {
                GF.GainLifeAndMana(toHeal[t].GetComponent<EntityStats>(), healToGain);
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(healToGain.ToString(), toHeal[t].transform, Vector3.zero, 1, 1, new Color(0, 1, 0.75f), Color.black)); //display damage
            }
        }

        StartCoroutine(EndSpellCasting(0.5f, true));
        // turnInProgress is only cleared after all of the delays above have finished.
        combatCycler.turnInProgress = false; //back to normal operation...Now that those delays are OVER!
        yield return null;
    }

    void Judgement_Phase4() //just fire any caster spell and handle spell chance
    {
        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "Judgement");
        // Reflection reads a field named "mod<MagicType>Magic" from the stats. That field must
        // exist and be a float, or the lookup or cast throws.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpells[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        print("MISSILING!!!");

        List<SpellBase> newList = new List<SpellBase>();
        newList.Add(mySpells[spellNum]);
        combatCalculator.AttemptMagic(newList, false, "", false, 1f, false, false, 0, 1f, true);
        print("I've been Missiled!");
        combatCycler.abilityActionText = "Select a Location";
    }

    void WallOfForce() //We need the player to confirm the target through phase 2 (basically, we need their individual location).
    {
        print("PREPARING TO Wall of Force!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> mySpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpells, "WallOfForce");
        //give the player more range for the spell (so they can cast it), just use Magic Spells
        combatCycler.tempMinRange = mySpells[spellNum].minRange;
        combatCycler.tempMaxRange = mySpells[spellNum].maxRange;
        combatCycler.castingSpell = true;
        //detect valid squares for spell scope
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);
        //pause processing until we get our response from the hero (skip this step if enemy)
        combatCycler.waitingForResponse = true;
        //clicks on the selected target if the CPU is executing this action
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
    }

    void WallOfForce_Phase2() //player has already selected a target through phase 1
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        Vector3 pos = combatCycler.releasedPos;
        // An out-of-range release clears the targets and re-shows the options, so the player can
        // pick again without the spell being spent.
        if (Vector2.Distance(combatCycler.currentEntity.transform.position, pos) > combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "WallOfForce";
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);
            return;
        }

        StartCoroutine(WallOfForce_Phase3());
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false); //cancel casting button
    }

    IEnumerator WallOfForce_Phase3() //This ability is completely self-encapsulated, so all trackers and clearance code will be instantiated here
    {
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "WallOfForce");

        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity); //who is doing the attacking
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "WallOfForce");

        combatCycler.currentEntityController.InitiateMagicAnimation(); //start sprite animations and animator

        // The pushed target must already be defenders[0] from target selection.
        GameObject target = combatCalculator.defenders[0];
        EntityStats targetStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        OrientToTarget(); //flip sprites to match target

        #region Figuring out where to push the target
        print("Target Pos: " + target.transform.position.ToString());
        print("My Pos: " + combatCycler.currentEntityStats.transform.position.ToString());

        //find the vector distance between the me and the target so we then know the way to increment the push
        Vector3 knockDirection = target.transform.position - combatCycler.currentEntityStats.gameObject.transform.position;
        print("Knock Direction: " + knockDirection.ToString());
        //convert this into either "up", "down", "left", or "right" (given no diagonals)
        knockDirection[0] = Mathf.Clamp(knockDirection[0], -1, 1);
        if (knockDirection[0] % 1 != 0) //diagonal
            knockDirection[0] *= 2; //forcing them back 5 instead of 10 if they are behind me
        knockDirection[1] = Mathf.Clamp(knockDirection[1], -1, 1);
        if (knockDirection[1] % 1 != 0) //diagonal
            knockDirection[1] *= 2;
        print("Knock Direction After: " + knockDirection.ToString());
        Vector3 newPos = target.transform.position + knockDirection;
        // Positions are snapped to whole tiles so the linecast and the final destination line up
        // with the grid.
        newPos = new Vector3(Mathf.RoundToInt(newPos[0]), //make sure to round the numbers if they subract
                             Mathf.RoundToInt(newPos[1]),
                             -1f);
        GameObject targetBuffer = target.GetComponent<EntityStats>().myBuffer;
        #endregion Figuring out where to push the target

        // This roll is made before anything moves. A failure skips the push entirely.
        bool decoy = !leveler.AbilityCheck(combatCycler.currentEntity, targetStats.resistPhysical, "WallOfForce", 0, 1, false); //check decoy

        #region Distance the targeted move
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[34], 1f * Tracker.ST.settingsController.masterSoundVolume);

        prefab = Resources.Load("Prefabs/Spells/wall_of_force_1-1") as GameObject;
        GameObject tempOb = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        ProjectileController projectileController = tempOb.GetComponent<ProjectileController>();
        target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, -1f); //gotta reset b4 assigning for some reason
        projectileController.startPosition = target.transform.position;
        projectileController.myRenderer.sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;
        projectileController.combatAbilities = this;
        projectileController.speed = 0f;
        projectileController.thisSpell = spellBase[abilityNum];
        projectileController.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
        tempOb.name = prefab.gameObject.name;
        float angle = Mathf.Atan2((combatCalculator.defenders[0].transform.position.y - combatCycler.currentEntity.transform.position.y), (combatCalculator.defenders[0].transform.position.x - combatCycler.currentEntity.transform.position.x)) * Mathf.Rad2Deg;
        tempOb.transform.Rotate(0, 0, angle);

        //MOVING PLAYER
        EnableEntityBuffers(false);
        combatCalculator.defenders[0].GetComponent<EntityStats>().myBuffer.SetActive(false);
        int distanceMoved = 1;
        RaycastHit2D hit = Physics2D.Linecast(target.transform.position, newPos, blockMask);
        int x = 0;
        // The linecast is stepped out one tile at a time until blockMask is hit or 20 tiles are
        // reached. x counts the extra steps, so x reaches 19 only when nothing was hit before the
        // cap.
        while (hit.collider == null && distanceMoved < 20)
        {
            print("Adding Range");
            newPos += knockDirection;
            newPos = new Vector3(Mathf.RoundToInt(newPos[0]), //make sure to round the numbers if they subract
                                     Mathf.RoundToInt(newPos[1]),
                                     -1f);

            distanceMoved += 1;
            hit = Physics2D.Linecast(target.transform.position, newPos, blockMask);

            x++;
        }

        //for if we hit another enemy
        CombatController secondaryEnemy = null;
        // If the blocker is an entity, it is added to defenders and can be stunned by the
        // collision below.
        if (hit.collider != null)
        {
            if (GetEntityAtLocation(hit.collider.gameObject.transform.position) != null)
                secondaryEnemy = GetEntityAtLocation(hit.collider.gameObject.transform.position);
            if (secondaryEnemy != null)
                combatCalculator.defenders.Add(secondaryEnemy.gameObject);
        }
        else
            print("Wall of Force did not hit anything.");

        print("Removing Range");
        distanceMoved -= 1;
        print("Distance Moved: " + distanceMoved.ToString());

        // The last step ended inside the blocker, so the destination is pulled back one tile.
        newPos -= knockDirection; //remove a step from the past step, which will have the target in the wall
        newPos = new Vector3(Mathf.RoundToInt(newPos[0]), //make sure to round the numbers if they subract
                                     Mathf.RoundToInt(newPos[1]),
                                     -1f);
        projectileController.destination = newPos;

        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // The push only happens when the target does not resist knockback, the roll above succeeds
        // and a blocker was met before the step cap.
        if (!defenderStats.resistKnockback && !decoy && x < 19)
        {
            print("Moving " + defenderStats.name + " to: " + newPos.ToString());
            //wall with push target - swoosh, then move the poor bastard. Wall has a count > 20 limitation
            yield return new WaitForSeconds(0.515f); //The time it takes to swoosh an enemy
            //SFX
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[33], 1f * Tracker.ST.settingsController.masterSoundVolume);
            print("x");

            projectileController.speed = 20f;
            print("y");

            //MOVE THE POOR BASTARD
            float flySpeed = 20f;
            float damageMod = 1f;
            if (!defenderStats.rooted)
            {
                defenderStats.entityController.combatController.pos = newPos; //this should move them through Update()
                print("Moving Target Buffer");
                // MoveTowards lands exactly on newPos, so this loop ends once the target arrives.
                while (target.transform.position != newPos)
                {
                    // The buffer jumps straight to the destination while the sprite glides toward
                    // it.
                    targetBuffer.transform.position = newPos;
                    target.transform.position = Vector3.MoveTowards(target.transform.position, newPos, Time.deltaTime * flySpeed);
                    if (projectileController != null)
                        projectileController.gameObject.transform.localScale = Vector3.MoveTowards(projectileController.transform.localScale, new Vector3(0.75f, 0.75f, 0.75f), (130 / distanceMoved) * Time.deltaTime);
                    yield return null;
                }
                print("Moved");
            }
            else
            {
                if (projectileController != null)
                    projectileController.destination = projectileController.transform.position;
                damageMod = 0.5f; //rooted targets would recieve only half damage if they couldn't move
            }

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);
            CameraShake.Shake(0.15f, 0.25f);

            if (secondaryEnemy != null && !secondaryEnemy.entityStats.cannotBeStunned)
                if (leveler.AbilityCheck(combatCycler.currentEntity, secondaryEnemy.entityStats.resistPhysical, "WallOfForce", combatCycler.currentEntityStats.toHit, 1, false))
                    CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "Stunned", "debuff_stun", "stunned", secondaryEnemy.gameObject, 1 * Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 1f, 10f);

            List<SpellBase> newList = new List<SpellBase>();
            newList.Add(spellBase[abilityNum]);
            //damage up 1 for each space moved
            addDamageMod += distanceMoved / 2;
            combatCalculator.AttemptMagic(newList, true, "", false, damageMod, false, false, 0, 1 + (distanceMoved / 5), true);
        }
        else if (defenderStats.resistKnockback || decoy || x == 19)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f)); //display damage
            Destroy(tempOb);
            StartCoroutine(EndSpellCasting(1.1f, true));
        }
        #endregion Distance the targeted move

        // The buffer is snapped back under its owner whichever branch ran.
        targetBuffer.transform.localPosition = Vector3.zero;
        DisableAllEntityBuffers(false);

        print("Force direction: " + knockDirection.ToString());
        print("Forcing BACK!");
        combatCycler.waitingForResponse = false; //If I don't reset this as will methods that call WFR, then we will still have selectTile enabled and we can get away with casting two spells in one turn.
    }
}
