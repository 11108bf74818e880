/*
 * Runs several combat spells and abilities for the active entity: a fire line that hits every
 * entity its ray crosses, a petrifying beam, a fear and willpower debuff, a facing swap that
 * trades a backstab buff for a defense debuff on the target, a pull that moves a target to a free
 * tile near the caster, and the target step of Repel. Most follow a set-up-then-resolve pattern: a
 * set-up method shows valid targets and sets combatCycler flags such as waitingForResponse, and a
 * later phase runs once combatCalculator.defenders holds the chosen target. Timed visuals and
 * movement run as coroutines that yield between steps. State is shared through combatCycler's turn
 * flags and combatCalculator's attacker and defender lists, which these methods clear and refill
 * before resolving effects. Every path that completes an action charges mana through
 * CalculateMPLoss.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class CombatAbilities : MonoBehaviour
{
    IEnumerator FlameLance_Phase3()
    {
        // A true result from TestTargetValidity is treated as failure: the cast is dropped, input
        // waiting is restored and the executing flag is cleared. Enemy and summoned casters also
        // get RebootActions before the coroutine ends.
        if (TestTargetValidity("FlameLance", true))
        {
            print("Flame lance failed");
            combatCycler.waitingForResponse = true;
            executingAbilityOrSpell = false;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true )
            {
                RebootActions();
            }
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        List<SpellBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(abilityBase, "FlameLance");
        // Adds the caster's modifier for this spell's magic type, read by reflection from a field
        // named "mod" + type + "Magic". If the stats class has no such field, GetField returns
        // null and GetValue throws.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + abilityBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[15], 2.0f * Tracker.ST.settingsController.masterSoundVolume);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();

        ///Initial Setup
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        // The prefab is loaded before the half-second wait, and the instance is created only after
        // it, so the cast animation leads the visual.
        prefab = Resources.Load("Prefabs/Spells/flame_lance_1-1") as GameObject;
        yield return new WaitForSeconds(0.5f);

        GameObject spellInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        ProjectileController projD = spellInstance.GetComponent<ProjectileController>();

        projD.startPosition = combatCycler.currentEntity.transform.position + CalcualteSpellEmissionPoint(combatCycler.currentEntityController.spellEmissionPoint, combatCycler.currentEntityController);
        // Drawn 20 sorting steps above the caster so the lance shows over its sprite.
        projD.myRenderer.sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;
        projD.myTarget = combatCalculator.defenders[0];
        projD.combatAbilities = this; ;
        projD.thisSpell = abilityBase[abilityNum];
        spellInstance.name = prefab.gameObject.name;

        // Atan2 of the offset from emission point to target gives the facing in degrees. A target
        // 3 right and 3 up gives 45, so the sprite is rotated to point at it.
        float angle = Mathf.Atan2(combatCalculator.defenders[0].transform.position.y - projD.startPosition[1], combatCalculator.defenders[0].transform.position.x - projD.startPosition[0]) * Mathf.Rad2Deg;
        spellInstance.transform.Rotate(0, 0, angle);

        int combinedMask = LayerMask.GetMask("Obstructions");
        // Entity buffers are reset, then selectively re-enabled, just before the linecast, which
        // reports only colliders on the Obstructions layer.
        DisableAllEntityBuffers(false);
        EnableEntityBuffers(true, true, false);

        // The end point is ten times the caster-to-target offset, so the ray runs well past the
        // target. A caster at (0,0) and a target at (2,1) cast to (20,10), catching anything
        // behind the target too.
        RaycastHit2D[] hits = Physics2D.LinecastAll(combatCycler.currentEntity.transform.position, combatCycler.currentEntity.transform.position + (combatCalculator.defenders[0].transform.position - combatCycler.currentEntity.transform.position) * 10 , combinedMask);


        print(" VERCTOR: " + ((Vector2)combatCycler.currentEntity.transform.position + ((Vector2)combatCalculator.defenders[0].transform.position - (Vector2)combatCycler.currentEntity.transform.position) * 10).ToString());
        // defenders[0] has already been used for facing and aim, so the list is rebuilt here from
        // the ray hits. The first target stays a defender only if the ray actually hit it.
        combatCalculator.defenders.Clear();

        if (hits.Length != 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                // Only hits whose collider has a parent listed in allEntitiesList are kept, so the
                // parent is the entity object. The parent null check avoids a null reference on
                // root-level colliders.
                if (hits[i] && hits[i].collider.gameObject.transform.parent != null && combatCycler.allEntitiesList.Contains(hits[i].collider.gameObject.transform.parent.gameObject))
                {
                    combatCalculator.defenders.Add(hits[i].collider.gameObject.transform.parent.gameObject);
                }    
            }
        }

        // Each pass subtracts deltaTime divided by 0.035, so the length of the flicker depends on
        // frame time. At 60 fps each pass subtracts about 0.48, giving roughly five passes.
        float pulseTimer = 2;
        while (pulseTimer > 0)
        {
            pulseTimer -= Time.deltaTime / 0.035f;
            print(pulseTimer);
            print(Time.deltaTime);
            spellInstance.transform.localScale = new Vector3(0.5f, Random.Range(0.25f , 0.65f), 1f);
            yield return new WaitForSeconds(0.035f);
        }

        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(abilityBase[abilityNum]);

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        // Damage is resolved once for the whole defenders list gathered from the ray.
        combatCalculator.AttemptMagic(spellList, true, "Fire", true, 1, false, false, 0f, 1f);
        CalculateMPLoss(combatCycler.currentEntityStats, null, abilityBase, "FlameLance");

        // Shrinks height by 0.01 per step from the last random flicker value. Starting from 0.45
        // this takes about 35 steps to fall to 0.1 before the object is destroyed.
        while (spellInstance.transform.localScale.y > 0.1f)
        {
            spellInstance.transform.localScale = new Vector3(0.5f, spellInstance.transform.localScale.y - 0.010f, 1f);
            yield return new WaitForSeconds(0.010f);
        }
        Destroy(spellInstance.gameObject);
        print("LANCING!");

    }

    /// <summary>
    /// Sets up Petrify targeting: it marks a spell as being cast and stores the spell's range
    /// limits in the temporary range fields before showing attack options.
    /// </summary>
    void Petrify()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(abilityBase, "Petrify");

        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.tempMinRange = abilityBase[abilityNum].minRange;
        combatCycler.tempMaxRange = abilityBase[abilityNum].maxRange;
        

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false);

        // For enemy or summoned casters, the current target's mouse-down handler is subscribed
        // here, so currentTarget must already be set with a CombatController.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO Petrify!");
    }

    /// <summary>
    /// Defers to a coroutine so the resolution can wait across frames.
    /// </summary>
    void Petrify_Phase2()
    {
        StartCoroutine(Petrify_Phase3());
    }

    IEnumerator Petrify_Phase3()
    {
        // Failure here only reboots AI-driven casters. Unlike the fire lance, it leaves
        // waitingForResponse and executingAbilityOrSpell as they are.
        if (TestTargetValidity("Petrify", true))
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                RebootActions();
            }
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        print("Last Phase of Petrify for: " + combatCycler.currentEntity);
        executingAbilityOrSpell = true;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[24], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        List<SpellBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(abilityBase, "Petrify");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();




        ///Initial Setup
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        prefab = Resources.Load("Prefabs/Spells/petrify_1-1") as GameObject;
        yield return new WaitForSeconds(0.5f);

        GameObject spellInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        ProjectileController projD = spellInstance.GetComponent<ProjectileController>();

        projD.startPosition = combatCycler.currentEntity.transform.position + CalcualteSpellEmissionPoint(combatCycler.currentEntityController.spellEmissionPoint, combatCycler.currentEntityController);
        projD.myRenderer.sortingOrder = combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 20;
        projD.myTarget = combatCalculator.defenders[0];
        projD.combatAbilities = this; ;
        projD.thisSpell = abilityBase[abilityNum];
        spellInstance.name = prefab.gameObject.name;

        float angle = Mathf.Atan2(combatCalculator.defenders[0].transform.position.y - projD.startPosition[1], combatCalculator.defenders[0].transform.position.x - projD.startPosition[0]) * Mathf.Rad2Deg;
        spellInstance.transform.Rotate(0, 0, angle);

        // The beam's x scale is this distance divided by 15, so it stretches to reach the target.
        // A target 6 units away gives a scale of 0.4.
        float distanceToTarget = Vector2.Distance(projD.startPosition, combatCalculator.defenders[0].transform.position);


        // Starting at 1 instead of 2 makes this flicker about half as long as the fire lance's.
        float pulseTimer = 1;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[23], 1.0f * Tracker.ST.settingsController.masterSoundVolume);

        while (pulseTimer > 0)
        {
            pulseTimer -= Time.deltaTime / 0.035f;
            print(pulseTimer);
            print(Time.deltaTime);
            spellInstance.transform.localScale = new Vector3(distanceToTarget / 15, Random.Range(0.25f, 0.65f), 1f);
            yield return new WaitForSeconds(0.035f);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, abilityBase, "Petrify");

        List<SpellBase> spell = new List<SpellBase>();
        spell.Add(abilityBase[abilityNum]);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        // Only the first defender is tested and affected.
        EntityStats defender = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // The integer overload of Random.Range excludes its maximum, so the roll is 1 to 20.
        float magicRoll = Random.Range(1, 21);
        print(magicRoll);
        // Adds 3 to the defender's level lead and floors the result at zero. A level 5 defender
        // against a level 4 caster gives 4; a caster three or more levels higher gives 0.
        float levelDiff = Mathf.Clamp(defender.LVL - combatCycler.currentEntityStats.LVL + 3, 0, 9999);
        // The caster's magic-type modifier, read by reflection as in the fire lance, lowers the
        // difficulty value.
        magicRoll -= (float)combatCycler.currentEntityStats.GetType().GetField("mod" + abilityBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        print("Level Diff: " + levelDiff);
        // The defender resists with whichever of its magic or alteration resistance is higher.
        float higherDefense = defender.resistMagic;
        if (defender.resistAlteration > defender.resistMagic)
        {
            higherDefense = defender.resistAlteration;
        }

        // Difficulty is roll + resistance + 20 per level point. A roll of 12 with modifier 2,
        // resistance 10 and level value 4 gives 10 + 10 + 80 = 100. AbilityCheck is evaluated
        // first, so it still runs against bosses even though bosses can never be petrified.
        if (leveler.AbilityCheck(combatCycler.currentEntity, magicRoll + higherDefense + (levelDiff * 20), "Petrify", 0 , 1, false) && defender.isBoss == false)
        {
            defender.entityController.anim.SetBool("Petrified", true);

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[22], 2.0f * Tracker.ST.settingsController.masterSoundVolume);
            SpriteRenderer bodySprite = defender.entityController.combatController.mySpriteRenderer;
            // The petrified body is pushed 50 sorting steps back.
            bodySprite.sortingOrder -= 50;
            // A target counts as an enemy here only if it is in enemiesList and not in the party.
            // Such targets lose HP equal to their total hit points, as well as being flagged
            // petrified.
            if (combatCycler.enemiesList.Contains(defender.gameObject) && !Tracker.ST.partyController.partyMembers.Contains(defender.gameObject))
            {
                GF.CalcualteHPLoss(defender, (int)defender.totalHitPoints);
                defender.entityController.entityState.petrified = true;
                if (defender.name.Contains("beholder_lesser_1-1"))
                {

                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_PETRIFY_OCCULANT").CompleteAchievement();

                }
            }
            else
            {
                // Every other target is flagged petrified and added to the incapacitated heroes
                // list instead of taking damage.
                defender.entityController.entityState.petrified = true;
                combatCycler.incapacitatedHeroesList.Add(defender.gameObject);
                // The party slot image is swapped only for non-summoned party members. The slot
                // index comes from the defender's position in partyMembers.
                if (defender.entityController.combatController.heroSummoned == false && Tracker.ST.partyController.partyMembers.Contains(combatCalculator.defenders[0]))
                {
                    Tracker.ST.uiController.ui_playerSlots[Tracker.ST.partyController.partyMembers.IndexOf(defender.gameObject)].GetComponent<Image>().sprite = defender.entityController.mySprites[239];
                }
                if (defender.name.Contains("beholder_lesser_1-1"))
                {
                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_PETRIFY_OCCULANT").CompleteAchievement();
                }
            }
            
        }
        else
        {
            // On a failed check or a boss target, only a "Resisted" popup is shown.
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defender.gameObject.transform, Vector3.zero, 1, 1f, Color.white, Color.black, true, false, 0.375f));
        }
        // AttemptMagic runs whether or not petrification succeeded, with the defender count as its
        // last argument.
        combatCalculator.AttemptMagic(spell, true, "", false, 1, true, false, 0f, combatCalculator.defenders.Count);
        pulseTimer = 1;
        while (pulseTimer > 0)
        {
            pulseTimer -= Time.deltaTime / 0.035f;
            print(pulseTimer);
            print(Time.deltaTime);
            // A destroyed Unity object tests as false, so the flicker skips scaling once
            // spellInstance no longer exists.
            if (spellInstance)
            {
                spellInstance.transform.localScale = new Vector3(distanceToTarget / 15, Random.Range(0.25f, 0.65f), 1f);
            }
            
            yield return new WaitForSeconds(0.035f);
        }

        while (spellInstance && spellInstance.transform.localScale.y > 0.1f)
        {
            spellInstance.transform.localScale = new Vector3(distanceToTarget / 15, spellInstance.transform.localScale.y - 0.010f, 1f);
            yield return new WaitForSeconds(0.010f);
        }
        Destroy(spellInstance.gameObject);
        print("LANCING!");

    }

    /// <summary>
    /// Sets up Intimidate by showing enemy positions and flagging the cycler to wait for a clicked
    /// entity.
    /// </summary>
    void Intimidate()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        ShowEnemyPositions(true, true, false);

        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        print("PREPARING TO Intimidate AN ENTITY!");
    }

    void Intimidate_Phase2()
    {
        combatCycler.waitingForResponse = false;
        GameObject defender = combatCalculator.defenders[0];
        EntityStats defenderStats = defender.GetComponent<EntityStats>();
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Intimidate");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        EntityStats targetStats = defender.GetComponent<EntityStats>();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[10], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        // Chance is the clamped skill level times willpower over ten, halved and rounded. If
        // willpower over ten gives 5 at level 4, the result is 4 × 5 / 2 = 10.
        float chance = Mathf.RoundToInt(Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) * (combatCycler.currentEntityStats.willpower / 10) / 2);
        // Magnitude starts at 25 and adds 3 per level above 1, so level 5 gives 37.
        float magnitude = 25 + (3 * (Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) - 1));

        // The check is made against the target's fear resistance, with the caster's willpower
        // passed alongside.
        if (leveler.AbilityCheck(combatCycler.currentEntity, targetStats.resistFear, "Intimidate", combatCycler.currentEntityStats.willpower, 1, true))
        {
            // Both effects share a first argument of the clamped level integer-divided by 3, then
            // clamped to 1 to 6. Level 7 gives 2, and levels 1 and 2 give 1 after clamping up from
            // 0. The second effect lowers modWillpower by the magnitude.
            CalculateStatChanges(Mathf.Clamp((int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) / 3, 1, 6), "Intimidate", "debuff_fear", "afraid", combatCalculator.defenders[0], chance, 1f, 6f, 0f,"debuff_effect_1-1", true, true, false);
            CalculateStatChanges(Mathf.Clamp((int)Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel) / 3, 1, 6), "Cower", "debuff_willpower", "modWillpower", combatCalculator.defenders[0], -magnitude, -9999, 9999, 0f, "debuff_effect_1-1", false, true, false);
        } else
        {
            // After a failed check, a second AbilityCheck runs with zero difficulty, and its
            // result is not used.
            leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Intimidate", 100, 1, true);
        }

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Intimidate");
        print("Intimidating!");
        StartCoroutine(EndSpellCasting(0.5f, true));
    }

    /// <summary>
    /// Sets up Distract like Intimidate, and also hides both range rings while a target is picked.
    /// </summary>
    void Distract() // ability
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        ShowEnemyPositions(true, true, false);
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Distract");

        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        print("PREPARING TO Distract AN ENTITY!");
    }

    void Distract_Phase2()
    {

        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // A frozen target is rejected: defenders is cleared and targeting is shown again with the
        // ability still marked in progress, so the next click can pick another entity.
        if (defenderStats.frozen)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Distract";
            combatCycler.abilityInProgress = true;
            ShowEnemyPositions(true, true, false);
            return;
        }

        // The defender is first flipped relative to the caster, then the body, shadow and outline
        // renderers each have flipX inverted.
        defenderStats.entityController.combatController.CheckFlipWWeapon(defenderStats.entityController.combatController, combatCycler.currentEntity);
        defenderStats.entityController.combatController.mySpriteRenderer.flipX = !defenderStats.entityController.combatController.mySpriteRenderer.flipX;
        defenderStats.entityController.combatController.myShadowSpriteRenderer.flipX = !defenderStats.entityController.combatController.myShadowSpriteRenderer.flipX;
        defenderStats.entityController.outlinerSpriteRenderer.flipX = !defenderStats.entityController.outlinerSpriteRenderer.flipX;
        for (int i = 0; i < defenderStats.entityController.extraOutliners.Count; i++)
        {
            if (defenderStats.entityController.extraOutliners[i] != null)
            {
                // Extra outliners copy the flipX of entityController's sprite renderer instead of
                // toggling, so they end up matching it whatever their earlier state.
                defenderStats.entityController.extraOutliners[i].flipX = defenderStats.entityController.mySpriteRenderer.flipX;
            }
        }
        defenderStats.entityController.combatController.FlipWeapon();

        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Distract");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        print("Distracting!");

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        EntityStats attackerStats = combatCycler.currentEntityStats;

        // Both magnitudes equal the skill level clamped to 1 through the capped level.
        float magnitude = Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
        float magnitude2 = Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);

        StatChange BackstabAttack;
        // The backstab bonus goes on the caster and its timer is forced to 1, whatever
        // CalculateStatChanges set.
        BackstabAttack = CalculateStatChanges(1, "DistractBackstab", "buff_null", "modBackstab", combatCycler.currentEntity, magnitude, -100f, 100f, 0f, "buff_effect_1-1", false, true, true);
        BackstabAttack.SB.statTimer = 1;

        StatChange DefenseAttack;
        // The target loses defense equal to the clamped level for that many turns of timer, and
        // its modToHit drops by the same amount. Level 3 gives -3 defense, -3 to hit and a timer
        // of 3.
        DefenseAttack = CalculateStatChanges(1, "DistractDefense", "debuff_defense", "modDefense", defenderStats.gameObject, -magnitude2, -100, 100, 0f, "buff_effect_1-1", false, true, true);
        DefenseAttack.SB.statTimer = 1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
        DefenseAttack.SB.modToHit -= magnitude;

        // The turn is not ended here: the button and ability flags are released, and the turn
        // highlighter and skip button are restored so the caster can still act.
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1f, 0.8f, 0f, 1f), 10f, 1f, 0.01f, false, true, 3, 1f, 0.35f));

        Tracker.ST.uiController.UpdateStatSlider();

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[9], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        print("Distract!");

        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Distract");
        // A zero-difficulty AbilityCheck is made after the effects are applied; its result is not
        // used.
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Distract", 0f, 1f, true);
        combatCycler.usedAbilities.Add("Distract");
        // Setting moved and marking the ability used this turn blocks repeat use in the same turn.
        combatCycler.moved = true;
        abilityBase[abilityNum].usedThisTurn = true;
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }

    /// <summary>
    /// Sets up Attract in the same way as Distract, hiding the range rings while a target is
    /// picked.
    /// </summary>
    void Attract()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        ShowEnemyPositions(true, true, false);
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Attract");

        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        print("PREPARING TO ATTRACT AN ENTITY!");
    }

    void Attract_Phase2()
    {
        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Rooted or frozen targets are rejected, and targeting restarts as in Distract.
        if (defenderStats.rooted || defenderStats.frozen)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Attract";
            combatCycler.abilityInProgress = true;
            ShowEnemyPositions(true, true, false);
            return;
        }

        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Attract");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        print("ATTRACTING!");
        // StartCoroutine runs Attract_Phase3 up to its first yield before returning. That part,
        // which enables the defender's controller and starts the taunt, runs before the cancel
        // button is hidden and mana is charged.
        StartCoroutine(Attract_Phase3());
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Attract");
    }

    IEnumerator Attract_Phase3()
    {

        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Attract");


        GameObject defender = combatCalculator.defenders[0];
        CombatController defenderController = defender.GetComponent<CombatController>();
        // The defender's controller is enabled and limited to a move of 1 for the coming
        // EnterField call.
        defenderController.enabled = true;
        defenderController.moveLimit = 1;
        EnableEntityBuffers(true, true, false);

        combatCycler.currentEntityController.TurnOffAllAnimations();
        combatCycler.currentEntityController.ToggleStanceOff();
        combatCycler.currentEntityController.InitialTaunt();
        // The taunt animation plays for 1.25 seconds before the mind check and the move.
        yield return new WaitForSeconds(1.25f);

        EntityStats defenderStats = defender.GetComponent<EntityStats>();
        // Heroes skip the mind debuff but are still moved.
        if (!combatCycler.heroesList.Contains(defenderStats.gameObject))
        {
            if (leveler.AbilityCheck(combatCycler.currentEntity, defenderStats.willpower, "Attract", 0, 1, true))
            {
                SpriteRenderer logo = GF.GenerateBuffDebuff("debuff_mind", defender.GetComponent<CombatController>());

                // The code takes the last entry of statChange as the new component, so adding a
                // StatChange must append it to that list.
                defender.AddComponent<StatChange>();
                StatChange moMindChange = defenderStats.statChange[defenderStats.statChange.Count - 1];
                moMindChange.attachedTo = defender;
                // Mind drops by the clamped skill level. The timer is 1 plus the leveling-curve
                // value for that level.
                moMindChange.SB.modMND -= 1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
                moMindChange.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel)), 1, 9999);
                moMindChange.buffController = combatCycler.buffController;
                moMindChange.icons.Add(logo);
                moMindChange.SB.statChangeTitle = "Attract";
                moMindChange.Initiate();
            }
        }


        combatCycler.potentialTiles.Clear();
        // Free tiles are gathered around the caster using the defender's move mask, and the one
        // closest to the defender is chosen. The defender is therefore pulled to the nearest free
        // spot beside the caster.
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, defenderController.entityController, defenderController.entityController.moveMask, true);
        combatCycler.chosenTile = combatCalculator.GetClosestTile(defender.transform.position, combatCycler.potentialTiles);

        EnableEntityBuffers(false, true, false);

        // The defender's own buffer is switched off before it enters the chosen tile.
        defenderStats.myBuffer.SetActive(false);
        defenderController.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);

        // Turn flags are cleared while the defender may still be moving, and the wait loop below
        // holds the rest of the turn UI back until motion ends.
        combatCalculator.defenders.Clear();
        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        StartCoroutine(EndSpellCasting(0f, false));
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;



        yield return new WaitForSeconds(0.5f);
        bool stillMoving = true;
        // Every combat controller is polled every 0.01 seconds, so the loop waits until no entity
        // at all is moving, not just the defender.
        while (stillMoving)
        {
            stillMoving = false;
            for (int i = 0; i < combatCycler.allCombatController.Count; i++)
            {
                if (combatCycler.allCombatController[i].isMoving)
                {
                    print(combatCycler.allCombatController[i].name + "is still moving");
                    stillMoving = true;
                }
            }
            yield return new WaitForSeconds(0.01f);
        }

        defenderController.ToggleStanceOn();

        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.moved = true;

        abilityBase[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);


        // The defender's stance is restored before DisableAfterMove is started on its controller.
        StartCoroutine(DisableAfterMove(defenderController));
        // Quick slots are shown again only for casters that are not summoned.
        if (!combatCycler.currentEntityController.summoned)
        {
            combatCycler.quickSlots.SetActive(true);
        }
    }

    /// <summary>
    /// Sets up Repel by showing enemy positions and flagging the cycler to wait for a clicked
    /// entity.
    /// </summary>
    void Repel() 
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        ShowEnemyPositions(true, true, false);

        combatCycler.actionInProgress = true;
        combatCycler.waitingForResponse = true;
        combatCycler.bypassForEntityClick = true;
        print("PREPARING TO Repel AN ENTITY!");
    }

    void Repel_Phase2()
    {
        EntityStats defenderStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // Rooted or frozen targets are rejected, and targeting is shown again so another entity
        // can be picked.
        if (defenderStats.rooted || defenderStats.frozen)
        {
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Repel";
            combatCycler.abilityInProgress = true;
            ShowEnemyPositions(true, true, false);
            return;
        }

        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Repel");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        print("Repelling!");
        // As with Attract, Repel_Phase3 runs up to its first yield before the cancel button is
        // hidden and the check and mana cost are applied.
        StartCoroutine(Repel_Phase3());
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Repel", 0, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Repel");
    }
}
