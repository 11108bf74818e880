/*
 * Carries out four spells as chains of steps: Umbral Embrace, Erupt, Lightning and Prismatic Halo.
 * The targeting steps (Erupt, Lightning, PrismaticHalo) set the cast range on combatCycler, mark
 * valid targets, set castingSpell and waitingForResponse, and fake a click on the current target
 * when the caster is in enemiesList or is a summoned hero. Each _Phase2 starts its _Phase3
 * coroutine. Phase 3 checks the target, spends MP, starts the cast animation and spawns prefabs
 * whose ProjectileController is pointed back at this object and the cast SpellBase. The _Phase4
 * methods then resolve damage through combatCalculator.AttemptMagic, reading
 * combatCalculator.defenders and the lastProjectile, multDamageMod and addDamageMod fields that
 * earlier steps write.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Spawns a volley of staggered arm projectiles on the first defender, then stores the arm
    /// count in multDamageMod. If a crevice lies at the target point, the arms rise from the
    /// crevice's root points. combatCalculator.defenders must already hold the target, because
    /// defenders[0] is read throughout without a check.
    /// </summary>
    IEnumerator UmbralEmbrace_Phase3(Vector3 mousePosXY)
    {

        // A true result from TestTargetValidity rejects the cast. The method then leaves before
        // any state is changed.
        if (TestTargetValidity("UmbralEmbrace"))
        {
            // Only a caster in enemiesList or a summoned hero has its turn restarted here. A
            // player-controlled caster just stays in the selection state.
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            yield break;
        }
        // Set only after the target passes the check, so a rejected cast leaves the "busy" flag
        // untouched.
        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        // The caster becomes the only attacker for every AttemptMagic call that this spell
        // triggers later.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        // abilityNum is the position of the spell in the caster's own spell list. Both phases look
        // it up again rather than keeping it.
        int abilityNum = Parser.GetSpellNum(spellBase, "UmbralEmbrace");

        //For Crevice, Set the root starting position(s) for the Arms
        List<Vector3> armPoints = new List<Vector3>();
        // fireDmg is written on the caster's own SpellBase entry, so the value stays on that spell
        // between casts. The else branch must reset it to 0, or a bonus from an earlier crevice
        // cast would carry over.
        GameObject returnCrevice = CheckForCrevice(mousePosXY);
        if (returnCrevice != null)
        {
            spellBase[abilityNum].fireDmg = 2; //If a Crevice is present at the target location, maximize that spells roots.
            // Gathers the world positions of the grandchildren of every active child whose name
            // lacks "Light". The name check tests the child, not the grandchild, so each child
            // adds all of its grandchildren or none. Example: active children "RootA" with 3
            // grandchildren and "LightGlow" with 2 give 3 arm points.
            for (int n = 0; n < returnCrevice.transform.childCount; n++)
            {
                if (returnCrevice.transform.GetChild(n).gameObject.activeSelf)
                {
                    for (int m = 0; m < returnCrevice.transform.GetChild(n).gameObject.transform.childCount; m++)
                    {
                        if (!returnCrevice.transform.GetChild(n).gameObject.name.Contains("Light"))
                        {
                            armPoints.Add(returnCrevice.transform.GetChild(n).gameObject.transform.GetChild(m).transform.position);
                        }
                    }
                }
            }
        }
        else
        {
            spellBase[abilityNum].fireDmg = 0;
        }

        // The cast animation and castingSpell are set before the volley, so they are in place
        // during the 0.1 s waits below.
        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        // The clamped skill level (1 to cappedLevel) and the caster's spirit feed
        // LevelScaleMultiplier. The result is then clamped to 2..8, so 3 to 9 arms are spawned.
        // Example: a result of 3.4 gives i = 0..4 in the loop (i < 4.4), which is 5 arms, while
        // the log line below prints 4.4.
        float numberOfExtraShots = Mathf.Clamp(GF.LevelScaleMultiplier(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 20, 4 * (combatCycler.currentEntityStats.totalSPI / 10)), 2, 8);

        print("Generating " + ((float)numberOfExtraShots + 1) + " Arms");

        prefab = Resources.Load("Prefabs/Spells/umbral_embrace_1-1") as GameObject;

        // MP is charged only after the target check, so a rejected cast costs nothing.
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "UmbralEmbrace");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[13], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        // Counts spawned arms. Every odd-numbered arm is mirrored below by negating localScale.x,
        // which alternates the facing of neighbouring arms.
        int shouldIFlip = 0;

        lastEffect = Resources.Load("Prefabs/Effects/rooted_embrace_1-1") as GameObject;
        // The bound is compared as a float, so a fractional arm count rounds up. Example: 2.5 runs
        // i = 0, 1, 2.
        for (int i = 0; i < (float)numberOfExtraShots + 1; i++)
        {
            GameObject projectile = Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity);
            if (shouldIFlip % 2 != 0)
            {
                projectile.transform.localScale = new Vector3(projectile.transform.localScale.x * -1, projectile.transform.localScale.y, projectile.transform.localScale.z);
            }
            ProjectileController projectileController = projectile.GetComponent<ProjectileController>();

            // Without a crevice, every arm starts half a unit above the defender at z = -1.
            Vector3 targetPoint = new Vector3(combatCalculator.defenders[0].transform.position.x, combatCalculator.defenders[0].transform.position.y + 0.5f, -1);
            if (armPoints.Count != 0)
            {
                // The index is clamped to the last root point. When there are more arms than
                // points, the extra arms all rise from the final point, one unit above it.
                targetPoint = armPoints[Mathf.Clamp(i, 0, armPoints.Count - 1)];
                targetPoint[1] = targetPoint[1] + 1;
            }

            projectileController.startPosition = targetPoint;
            float randomX = Random.Range(combatCalculator.defenders[0].transform.position.x - 6, combatCalculator.defenders[0].transform.position.x + 6);
            float randomY = Random.Range(combatCalculator.defenders[0].transform.position.y - 6, combatCalculator.defenders[0].transform.position.y + 6);
            projectileController.speed = 1f;
            projectileController.combatAbilities = this;
            // The projectile is given this object and the cast SpellBase so that it can call back
            // into these methods.
            projectileController.thisSpell = spellBase[abilityNum];
            // For a whole-number count n, the arm with index n - 1 is flagged. Example: n = 3
            // spawns 4 arms, and the third one (i = 2) gets invokeAbility.
            if (i == numberOfExtraShots - 1 || numberOfExtraShots == 0)
            {
                projectileController.invokeAbility = true;
            }
            shouldIFlip++;
            // The 0.1 s wait staggers the arms. A 9-arm cast takes about 0.9 s before the damage
            // multiplier is set.
            yield return new WaitForSeconds(0.1f);
        }

        // Example: 4 arms set multDamageMod to 4. The value overwrites any earlier value instead
        // of adding to it.
        multDamageMod = (float)numberOfExtraShots + 1f;
        print("Combat Abilities Damage Mod Mult: " + multDamageMod);

        // End of cast processing is scheduled 1.25 s after the last arm spawns.
        StartCoroutine(EndSpellCasting(1.25f, true));
    }

    /// <summary>
    /// Deals the arms' damage to the first defender, then tries to root it if it is still alive.
    /// The school bonus makes the root easier to land, and repeat casts on the same target raise
    /// the hit modifier.
    /// </summary>
    private void UmbralEmbrace_Phase4()
    {
        //Launch Arms at Target Deliver Damage and Root
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "UmbralEmbrace");

        // Reads the caster's school bonus by reflection from a field named "mod" + school +
        // "Magic". Example: school X reads modXMagic. If no such field exists, GetField returns
        // null and GetValue throws; the field must also hold a float for the cast to succeed.
        float schoolMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        addDamageMod += schoolMod;
        print("SENDING ARMS!!!");
        List<SpellBase> spellsToAttempt = new List<SpellBase>();
        spellsToAttempt.Add(spellBase[abilityNum]);

        float hitModifier = 1f;

        CombatController cC = combatCalculator.defenders[0].GetComponent<CombatController>();
        // Adds 0.1 to the hit modifier for every earlier UmbralEmbrace entry on the target.
        // Example: two entries give 1.2.
        for (int n = 0; n < cC.usedAgainstMe.Count; n++)
        {
            if (cC.usedAgainstMe[n] == "UmbralEmbrace")
            {
                hitModifier += 0.1f;
            }
        }

        //Deal base damage and hit successfully
        combatCalculator.AttemptMagic(spellsToAttempt, false, "", false, hitModifier, false, false, 0, combatCalculator.defenders.Count, true);

        // A target killed by the damage above gets no root and no "Resisted" popup.
        EntityStats enemyStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        if (enemyStats.totalHitPoints <= 0)
        {
            return;
        }

        string bodyType = enemyStats.entityController.combatController.featController.m_BodyType.ToString();

        //Manual Check to deliver another root
        bool localAbilityCheck = leveler.AbilityCheck(combatCycler.currentEntity, enemyStats.reflex - schoolMod, "UmbralEmbrace", combatCycler.currentEntityStats.toHit, 1, false);
        // Bosses are never rooted. The Incorporeal and Void body types bypass cannotBeRooted, so
        // they can be rooted even when flagged immune.
        if (localAbilityCheck && enemyStats.isBoss == false && (enemyStats.cannotBeRooted == false || bodyType == "Incorporeal" || bodyType == "Void"))
        {
            // The clamped skill level is passed twice, once as the level and once in a second
            // slot; 9999 and the other literals are passed through unchanged.
            StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "UmbralEmbrace", "buff_null_1-1", "rooted", combatCalculator.defenders[0], (int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 1, 9999, 0, "buff_effect_1-1", false, false, true);
            // The timer is capped at 6 before the bonus is added. The bonus is always the caster's
            // Transmutation mod, whatever the spell's school.
            statChange.SB.statTimer = Mathf.Clamp(statChange.SB.statTimer, 0, 6) + combatCycler.currentEntityStats.modTransmutationMagic;

            // Rooted Incorporeal targets lose 90 physical resistance and Void targets lose 25.
            // Both types reach this point even when they would otherwise be immune to roots.
            if (enemyStats.entityController.combatController.featController.m_BodyType.ToString() == "Incorporeal")
            {
                statChange.SB.modResistPhysicalDamage = -90;
            }
            if (enemyStats.entityController.combatController.featController.m_BodyType.ToString() == "Void")
            {
                statChange.SB.modResistPhysicalDamage = -25;
            }

            // The dark blue outline is stored on the stat change, which links the outline to this
            // root.
            GameObject outliner = CreateEntityOutliner(enemyStats.entityController.combatController, new Color(0, 0.12f, 0.25f, 1));
            statChange.outliner = outliner;

            // Subtracts (1 + (level - 1) * 3) * (totalSPI / 10) and then adds the target's reflex.
            // Example: level 2 with 10 spirit subtracts 4, and reflex 5 adds 5, for a net change
            // of +1.
            statChange.SB.vulnerabilityToDmg = statChange.SB.vulnerabilityToDmg - ((1 + (Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * 3) * (combatCycler.currentEntityStats.totalSPI / 10));
            statChange.SB.vulnerabilityToDmg = statChange.SB.vulnerabilityToDmg + enemyStats.reflex;
            // The break difficulty grows linearly with the clamped level. Example: level 3 with
            // breakEffectMod 2 gives 6.
            statChange.SB.difficultyToBreak = Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) * spellBase[abilityNum].breakEffectMod;

            // The school bonus is added on top of the scaled duration, so it extends the root even
            // at level 1.
            float maxDuration = (1 + (Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * 4) * (combatCycler.currentEntityStats.totalSPI / 10) + schoolMod;// Cap duration for balance in PvP & PvE, 1 at skill level 1, 5 at skill level 2, 9 at skill level 3, if 4 skill levels, you only last 13 seconds assuming you were a 10 SPI

            StartCoroutine(AttachSpellEffectIE(spellBase[abilityNum], combatCycler.currentEntityStats, combatCalculator.defenders[0], "Root", maxDuration));
        }
        else
        {
            // A failed check, a boss, or a rootable-flag block all show the same "Resisted" popup.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", enemyStats.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f));
        }

        print("I've beenhit by many Arms!");
    }

    /// <summary>
    /// The targeting step for Erupt works on a map position rather than an entity. Every existing
    /// vent crack flashes red and is added to highlightedOpponents, so cracks from earlier casts
    /// can be chosen as the target.
    /// </summary>
    private void Erupt()
    {
        print("PREPARING TO MISSILE!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Erupt");

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange;

        for (int i = 0; i < combatCycler.ventCracks.Count; i++)
        {
            // Destroyed cracks stay in ventCracks as null entries and are skipped here. A crack
            // without a ProjectileController is still highlighted, just without the flash.
            if (combatCycler.ventCracks[i] != null)
            {
                ProjectileController combatController = combatCycler.ventCracks[i].GetComponent<ProjectileController>();
                if (combatController)
                {
                    StartCoroutine(ActivateOutlineFlash(0, null, combatController.outlinerSpriteRenderer, new Color(1, 0, 0, 1), 1f, 1f, 0.01f));
                }
                combatCycler.highlightedOpponents.Add(combatCycler.ventCracks[i]);
            }
        }

        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        // selectTilePosition makes the click return a tile position, which Erupt_Phase2 reads back
        // from releasedPos.
        combatCycler.selectTilePosition = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        combatCycler.abilityActionText = "Select a Location or Crevice";
    }

    /// <summary>
    /// Locks the cast and hands the released click position to phase 3. Unlike the other spells
    /// here, Erupt runs no target-validity check.
    /// </summary>
    private void Erupt_Phase2()
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        Vector3 mousePosXY = combatCycler.releasedPos;
        StartCoroutine(Erupt_Phase3(mousePosXY));
    }

    private IEnumerator Erupt_Phase3(Vector3 mousePosXY)
    {
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        // Forces z to -1 so both the crevice lookup and the spawned objects use the same depth as
        // the other spell effects.
        mousePosXY[2] = -1;

        GameObject returnCrevice = CheckForCrevice(mousePosXY);
        if (returnCrevice == null)
        {
            // Casting on open ground lowers multDamageMod by 0.5. Casting on an existing crevice
            // keeps it unchanged.
            multDamageMod = multDamageMod - 0.5f;
        }

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        DisableOutliners(true);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, mousePosXY[0]);

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Erupt");

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "Erupt"); //Calculate the MP Loss, then flashout.

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        ProjectileController projectileController;

        // With no crevice at the point, a new one is created there first. It is added to
        // ventCracks, so the next Erupt target step will highlight it.
        if(returnCrevice == null)
        {
            prefab = Resources.Load("Prefabs/Spells/crevice_1-1") as GameObject;
            GameObject cloneProjectile = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            projectileController = cloneProjectile.GetComponent<ProjectileController>();
            projectileController.startPosition = mousePosXY;
            projectileController.destination = mousePosXY;
            cloneProjectile.transform.position = mousePosXY;
            cloneProjectile.name = prefab.gameObject.name;
            projectileController.combatAbilities = this;
            projectileController.thisSpell = spellBase[abilityNum];
            projectileController.animFrameLimit = Mathf.Clamp(projectileController.thisSpell.skill_Lvl + spellBase[abilityNum].bonusLevels, 1, projectileController.thisSpell.cappedLevel) / 8 - (1f / 8);
            // Turns on child 0 of the crevice at level 1 and child 1 at any higher level, because
            // the index is clamped to 0..1.
            cloneProjectile.gameObject.transform.GetChild(Mathf.Clamp((int)(Mathf.Clamp(projectileController.thisSpell.skill_Lvl + spellBase[abilityNum].bonusLevels, 1, projectileController.thisSpell.cappedLevel) - 1), 0, 1)).gameObject.SetActive(true);
            // Start is called directly, after all fields are filled, so the crevice sets itself up
            // with these values right away.
            projectileController.Start();

            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);

            List<SpellBase> spellsToAttempt = new List<SpellBase>();
            spellsToAttempt.Add(spellBase[abilityNum]);

            GameObject crevice = cloneProjectile.gameObject;
            combatCycler.ventCracks.Add(crevice);

            // The 0.25 s wait lets the new crevice appear before the eruption spawns on top of it.
            yield return new WaitForSeconds(0.25f);
        }

        prefab = Resources.Load("Prefabs/Spells/erupt_1-1") as GameObject;
        projectileController = Instantiate(prefab, mousePosXY, Quaternion.identity).GetComponent<ProjectileController>();

        projectileController.startPosition = mousePosXY;
        // An entity standing at the point becomes the eruption's target. Otherwise the eruption
        // aims at the point itself.
        CombatController enemyCombatController = GetEntityAtLocation(mousePosXY);
        if (enemyCombatController)
        {
            projectileController.myTarget = enemyCombatController.gameObject;
        }

        if (projectileController.myTarget == null)
        {
            projectileController.destination = mousePosXY;
        }

        projectileController.combatAbilities = this;
        projectileController.thisSpell = spellBase[abilityNum];

        // Draws lower objects in front. Example: a destination y of 2 gives (-2 + 5) * 100 + 50 =
        // 350, and y = 3 gives 250.
        projectileController.myRenderer.sortingOrder = projectileController.myRenderer.sortingOrder = ((int)((-projectileController.destination[1] + 5) * 100) + 50);

        // Erupt_Phase4 reads the impact point from lastProjectile, so it must run after this
        // assignment.
        lastProjectile = projectileController;
    }

    /// <summary>
    /// Resolves Erupt in two hits at the impact point. The first is a direct fire hit on whoever
    /// stands exactly there. The second is a splash over nearby entities within range 8.
    /// </summary>
    private void Erupt_Phase4()
    {
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Erupt");

        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        //Target Projectile.destination
        List<SpellBase> spellsToAttempt = new List<SpellBase>();
        spellsToAttempt.Add(spellBase[abilityNum]);

        // The impact point is the destination minus the prefab's explosionOffset. Both hits use
        // the same point.
        Vector3 calcPos = lastProjectile.destination - lastProjectile.explosionOffset;
        CombatController enemyCombatController = GetEntityAtLocation(calcPos);
        if (enemyCombatController != null)
        {
            // The entity at the impact point is added to whatever defenders already holds, with no
            // reset first.
            combatCalculator.defenders.Add(enemyCombatController.gameObject);
        }

        CameraShake.Shake(0.25f, 0.45f);
        combatCalculator.AttemptMagic(spellsToAttempt, false, "Fire", true, 1, false, false, 0, 0, true);

        Vector3 calcPos2 = lastProjectile.destination - lastProjectile.explosionOffset;

        // Defenders are cleared before the area search, so the splash list starts empty before
        // GetNearbyEntities runs.
        combatCalculator.defenders.Clear();

        int range = 8;
        GetNearbyEntities(combatCycler.currentEntityController, true, calcPos2, range, false, true, true, true, combatCycler.surroundingTiles);

        print(calcPos2);
        // The splash uses 0.2 where the Umbral Embrace call passes its hit modifier.
        combatCalculator.AttemptMagic(spellsToAttempt, false, "", false, 0.2f, false, false, 0, 1, false);

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Erupt", 0, 1, true);

        // This cast's end is scheduled here, 1.5 s after impact, rather than in phase 3.
        StartCoroutine(EndSpellCasting(1.5f, true));

        print("I've beenhit by many Arms!");
    }

    /// <summary>
    /// The targeting step for Lightning shows the attackable entities within the spell's range and
    /// then waits for a pick.
    /// </summary>
    private void Lightning()
    {
        print("PREPARING TO Lightning!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Lightning");

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange;
        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);


        combatCycler.waitingForResponse = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    private void Lightning_Phase2()
    {

        print("Lightning Phase 2");
        StartCoroutine(Lightning_Phase3());

    }

    /// <summary>
    /// Drops a strike on the chosen defender. The projectile starts and ends at the target's
    /// position and is kept in lastProjectile.
    /// </summary>
    private IEnumerator Lightning_Phase3()
    {
        print("Lightning Phase 3");
        // A rejected target ends the coroutine. Only a caster in enemiesList or a summoned hero
        // has its turn restarted.
        if (TestTargetValidity("Lightning"))
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            yield break;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        DisableOutliners(true);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Lightning");

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        prefab = Resources.Load("Prefabs/Spells/lightning_1-1") as GameObject;

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "Lightning");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        ProjectileController projectileController = Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity).GetComponent<ProjectileController>();

        projectileController.startPosition = combatCalculator.defenders[0].transform.position;
        projectileController.myTarget = combatCalculator.defenders[0];
        // Destination equals the start position, so the strike appears in place instead of
        // travelling.
        projectileController.destination = projectileController.startPosition;
        projectileController.combatAbilities = this;
        projectileController.thisSpell = spellBase[abilityNum];
        lastProjectile = projectileController;
        yield break;
    }

    /// <summary>
    /// Resolves the strike on all defenders. Rain outdoors-above-ground adds to the damage, and any
    /// location other than "Outdoor" halves the hit modifier.
    /// </summary>
    private void Lightning_Phase4()
    {
        StartCoroutine(GF.ScreenFlash(Color.white));

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "Lightning");

        // Same reflection lookup as the other spells: a field named mod + school + Magic on the
        // caster's stats.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        // Rain adds 10 to addDamageMod only when the scene is not underground.
        if (Tracker.ST.dayNightController.isRaining && !Tracker.ST.dayNightController.underGround)
        {
            addDamageMod += 10;
        }

        //Target Projectile.destination
        List<SpellBase> spellsToAttempt = new List<SpellBase>();
        spellsToAttempt.Add(spellBase[abilityNum]);

        CameraShake.Shake(0.1f, 0.45f);
        float mod = 1;
        // Example: an indoor cast sends 0.5 as the hit modifier, and an outdoor cast sends 1.
        if(dayNightController.m_locationState.ToString() != "Outdoor")
        {
            mod = 0.5f;
        }
        combatCalculator.AttemptMagic(spellsToAttempt, true, "", false, mod, false, false, 0, combatCalculator.defenders.Count, true);

        Vector3 calcPos = lastProjectile.destination - lastProjectile.explosionOffset;

        print("I've beenhit by many Arms!");
    }

    /// <summary>
    /// The targeting step for the halo. The maximum range grows with skill level and spirit.
    /// </summary>
    private void PrismaticHalo()
    {
        print("PREPARING TO ATTACH PRISMATIC HALO!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "PrismaticHalo");

        // Scales with the clamped level and 3 * (totalSPI / 10), and is added to maxRange only;
        // minRange is unchanged.
        float extraRange = GF.LevelScaleMultiplier(Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 20, 3 * (combatCycler.currentEntityStats.totalSPI / 10));

        combatCycler.tempMinRange = spellBase[abilityNum].minRange;
        combatCycler.tempMaxRange = spellBase[abilityNum].maxRange + extraRange;

        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);

        combatCycler.waitingForResponse = true;

        // An enemy or summoned caster fakes the click only when its current target is in range.
        // Otherwise it is left waiting.
        if ((combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned))
        {
            if(combatCycler.IsMyTargetInRange(combatCycler.currentEntity.transform.position, combatCycler.currentTarget))
            {
                combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
            }
        }
    }

    private void PrismaticHalo_Phase2()
    {
        StartCoroutine(PrismaticHalo_Phase3());
    }

    /// <summary>
    /// Attaches a four-orb halo to the first defender, lights the orbs one by one, and charges MP
    /// only after all four are active.
    /// </summary>
    private IEnumerator PrismaticHalo_Phase3()
    {
        // A rejected target simply ends the coroutine. No turn restart happens here.
        if (TestTargetValidity("PrismaticHalo"))
        {
            yield break;
        }
        
        // A target that already carries a halo child cannot get a second one. Defenders are
        // cleared and activeAbilityName is set back to PrismaticHalo so that another target can be
        // picked.
        for (int n = 0; n < combatCalculator.defenders[0].transform.childCount; n++)
        {
            if (combatCalculator.defenders[0].transform.GetChild(n).name == "prismatic_halo_1-1")
            {
                combatCalculator.defenders.Clear();
                combatCycler.activeAbilityName = "PrismaticHalo";
                yield break;
            }
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int abilityNum = Parser.GetSpellNum(spellBase, "PrismaticHalo");
        
         CombatController cC = combatCalculator.defenders[0].GetComponent<CombatController>();
              
        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        // The 0.3 s pause lets the cast animation start before the halo appears.
        yield return new WaitForSeconds(0.3f);
        prefab = Resources.Load("Prefabs/Spells/prismatic_halo_1-1") as GameObject;
        Vector3 positionOffset = new Vector3(0, 0.5f, 0);
        GameObject clone = Instantiate(prefab, combatCalculator.defenders[0].transform.position + positionOffset, Quaternion.identity);
        // The clone is renamed to drop the "(Clone)" suffix. The duplicate check at the top of
        // this method matches on this exact name.
        clone.name = "prismatic_halo_1-1";
        clone.transform.SetParent(combatCalculator.defenders[0].transform);


        // The prefab must have at least four children, each with a ProjectileController and a
        // followController.
        ProjectileController spellAnim1 = clone.transform.GetChild(0).GetComponent<ProjectileController>();
        ProjectileController spellAnim2 = clone.transform.GetChild(1).GetComponent<ProjectileController>();
        ProjectileController spellAnim3 = clone.transform.GetChild(2).GetComponent<ProjectileController>();
        ProjectileController spellAnim4 = clone.transform.GetChild(3).GetComponent<ProjectileController>();

        spellAnim1.destination = combatCalculator.defenders[0].transform.position;
        spellAnim2.destination = combatCalculator.defenders[0].transform.position;
        spellAnim3.destination = combatCalculator.defenders[0].transform.position;
        spellAnim4.destination = combatCalculator.defenders[0].transform.position;
        // All four start positions use the first orb's followOffset. Orbs 2 to 4 are then placed
        // by their own offsets through localPosition.
        spellAnim1.startPosition = combatCalculator.defenders[0].transform.position + spellAnim1.followController.followOffset;
        spellAnim2.startPosition = combatCalculator.defenders[0].transform.position + spellAnim1.followController.followOffset;
        spellAnim3.startPosition = combatCalculator.defenders[0].transform.position + spellAnim1.followController.followOffset;
        spellAnim4.startPosition = combatCalculator.defenders[0].transform.position + spellAnim1.followController.followOffset;
        // Each orb is drawn 5 sorting steps above the target.
        spellAnim1.mySpriteRenderer.sortingOrder = cC.mySpriteRenderer.sortingOrder + 5;
        spellAnim2.mySpriteRenderer.sortingOrder = cC.mySpriteRenderer.sortingOrder + 5;
        spellAnim3.mySpriteRenderer.sortingOrder = cC.mySpriteRenderer.sortingOrder + 5;
        spellAnim4.mySpriteRenderer.sortingOrder = cC.mySpriteRenderer.sortingOrder + 5;
        spellAnim2.transform.localPosition = Vector3.zero + spellAnim2.followController.followOffset;
        spellAnim3.transform.localPosition = Vector3.zero + spellAnim3.followController.followOffset;
        spellAnim4.transform.localPosition = Vector3.zero + spellAnim4.followController.followOffset;
        spellAnim1.followController.combatController = cC;
        spellAnim2.followController.combatController = cC;
        spellAnim3.followController.combatController = cC;
        spellAnim4.followController.combatController = cC;

        var myIntList = new List<int> { 0, 1, 2, 3 };

        // Shuffles 0..3 so the four orbs get distinct activation timers from 1 to 4 in random
        // order. Example: the order [2, 0, 3, 1] gives orb1 2, orb2 4, orb3 1 and orb4 3.
        myIntList = myIntList.OrderBy(x => Random.value).ToList();

        spellAnim1.followController.activationTimer = myIntList[myIntList.Count -1] + 1;
        spellAnim2.followController.activationTimer = myIntList[myIntList.Count - 2] + 1;
        spellAnim3.followController.activationTimer = myIntList[myIntList.Count - 3] + 1;
        spellAnim4.followController.activationTimer = myIntList[myIntList.Count - 4] + 1;
        // Each orb keeps both the target and the caster.
        spellAnim1.followController.myParent = combatCalculator.defenders[0];
        spellAnim2.followController.myParent = combatCalculator.defenders[0];
        spellAnim3.followController.myParent = combatCalculator.defenders[0];
        spellAnim4.followController.myParent = combatCalculator.defenders[0];
        spellAnim1.followController.myCaster = combatCycler.currentEntity;
        spellAnim2.followController.myCaster = combatCycler.currentEntity;
        spellAnim3.followController.myCaster = combatCycler.currentEntity;
        spellAnim4.followController.myCaster = combatCycler.currentEntity;

        spellAnim1.combatAbilities = this;
        spellAnim2.combatAbilities = this;
        spellAnim3.combatAbilities = this;
        spellAnim4.combatAbilities = this;
        spellAnim1.thisSpell = spellBase[abilityNum];
        spellAnim2.thisSpell = spellBase[abilityNum];
        spellAnim3.thisSpell = spellBase[abilityNum];
        spellAnim4.thisSpell = spellBase[abilityNum];
        // The orbs appear 0.33 s apart, each with the same sound, so the full sequence takes about
        // a second.
        spellAnim1.gameObject.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[18], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        yield return new WaitForSeconds(0.33f);
        spellAnim2.gameObject.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[18], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        yield return new WaitForSeconds(0.33f);
        spellAnim3.gameObject.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[18], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        yield return new WaitForSeconds(0.33f);
        spellAnim4.gameObject.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[18], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        
        // Trails are switched on only after all four orbs are active.
        spellAnim1.GetComponent<TrailRenderer>().enabled = true;
        spellAnim2.GetComponent<TrailRenderer>().enabled = true;
        spellAnim3.GetComponent<TrailRenderer>().enabled = true;
        spellAnim4.GetComponent<TrailRenderer>().enabled = true;

        // MP is charged after the orbs are placed. A halo that is rejected or already present
        // costs nothing.
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "PrismaticHalo");

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "PrismaticHalo", 0, 1, true);

        print("HALOING!!!");

        // Casting ends 1 s after the last orb and the MP charge.
        StartCoroutine(EndSpellCasting(1f, true));
    }
}
