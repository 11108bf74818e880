/*
 * Runs a set of combat spells and abilities as chains of phases that all work through shared
 * combat state. Shock and Leech first set a range, highlight targets and wait for a choice. Their
 * Phase3 coroutine then checks the target, plays the cast animation, spawns a projectile on the
 * first defender and names the Phase4 method the projectile is to invoke. Phase4 adds damage
 * modifiers and calls combatCalculator.AttemptMagic. The handlers share the combatCalculator
 * attackers and defenders lists, the addDamageMod and multDamageMod fields, and the combatCycler
 * flags castingSpell and waitingForResponse. ManaSiphon and ManaTrace resolve in a single call,
 * and Heal applies its effect in Phase2 without a projectile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public partial class CombatAbilities : UnityEngine.MonoBehaviour {

    /// <summary>
    /// Builds a fresh SpellBase copied from the last projectile's spell through MatchSpell. It
    /// moves that spell's magic damage and multiplier into the elemental fields named by the follow
    /// controller's effect type. It casts the spell from the projectile's caster at the
    /// projectile's parent, then clears both lists and starts the Phase5 death check.
    /// </summary>
    private void PrismaticHalo_Phase4()
    {
        // The original casing is passed to AttemptMagic as the effect string, and the lowercase
        // form is used for the field lookup; an effect type X gives the fields xDmg and xMult.
        string effectType = lastProjectile.followController.m_EffectType.ToString();

        string innerType = effectType.ToLower();

        SpellBase newSpell = new SpellBase();

        Tracker.ST.database.MatchSpell(newSpell, lastProjectile.thisSpell);

        print("EXPLODING A HALO!!!");

        print("HALO!: " + newSpell.skillName);

        List<SpellBase> spellAttX1 = new List<SpellBase>();
        // Both lists are cleared first so that only the caster and the parent take part in this
        // cast.
        combatCalculator.attackers.Clear(); combatCalculator.defenders.Clear();
        print("1");
        combatCalculator.attackers.Add(lastProjectile.followController.myCaster);
        print("2");
        combatCalculator.defenders.Add(lastProjectile.followController.myParent);

        print("3");
        newSpell.ignoresArmor = true;

        //finds currunt dmg var on newSpell, and sets it to newSpell.magicDmg
        newSpell.GetType().GetField(innerType + "Dmg").SetValue(newSpell, newSpell.magicDmg);
        newSpell.GetType().GetField(innerType + "Mult").SetValue(newSpell, newSpell.magicMult);

        print("4");
        // This runs after the copy, so the damage amount is now held only by the elemental field.
        newSpell.magicDmg = 0;

        // Unlike Shock and Heal, this level is not clamped to cappedLevel.
        newSpell.skill_Lvl = lastProjectile.thisSpell.skill_Lvl + lastProjectile.thisSpell.bonusLevels;

        // The bonus is read from the stats of the entity whose turn it is in combatCycler, not
        // from myCaster, and is added to whatever addDamageMod already holds.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + newSpell.m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        print("5");
        spellAttX1.Add(newSpell);
        print("6");
        combatCalculator.AttemptMagic(spellAttX1, false, effectType, true, 1, false, false, 0f, combatCalculator.defenders.Count, false);
        print("7");

        // lastSpell keeps the built spell, including its moved damage fields, after this cast.
        lastSpell = newSpell;
        print("8");

        print("I've been Haloed!");

        // The lists are cleared again so that no later attack inherits this caster or this
        // defender.
        combatCalculator.attackers.Clear(); combatCalculator.defenders.Clear();

        // The current entity is captured now so that Phase5 can tell whether the turn has moved on
        // during its wait.
        StartCoroutine(PrismaticHalo_Phase5(combatCycler.currentEntity));
    }

    /// <summary>
    /// Waits one second and then skips the turn only if the same entity still holds the turn and
    /// its hit points have dropped to zero or below, for example when the halo killed it.
    /// </summary>
    IEnumerator PrismaticHalo_Phase5(GameObject thisEntity)
    {
        yield return new WaitForSeconds(1.0f);

        // The identity check keeps this from skipping a different entity's turn if the turn
        // changed during the wait.
        if (thisEntity == combatCycler.currentEntity && combatCycler.currentEntityStats.totalHitPoints <= 0)
        {
            combatCycler.SkipTurn();

            
        }
    }

    /// <summary>
    /// Opens the Shock cast by setting the targeting range and highlighting options. Enemies and
    /// summoned heroes pick their current target themselves. Other casters are left with
    /// waitingForResponse set until a target is chosen.
    /// </summary>
    private void Shock()
    {
        print("PREPARING TO SHOCK!");

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Shock");

        // The effective level is skill_Lvl plus bonusLevels, clamped to the range 1 to
        // cappedLevel; for example, 8 + 3 with a cap of 10 gives 10.
        float mySpellLevel = Mathf.Clamp(mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels, 1f, (float)mySpellsHolder[spellNum].cappedLevel);

        // The third argument scales with spirit as 3 × (totalSPI / 10), so a totalSPI of 30 passes
        // 9.
        float levelRangeBonus = GF.LevelScaleMultiplier(mySpellLevel, 20f, (3f * (combatCycler.currentEntityStats.totalSPI / 10f))
            );

        combatCycler.tempMinRange = mySpellsHolder[spellNum].minRange;

        // Only the maximum range grows with level and spirit, and the minimum stays at the spell's
        // own minRange.
        combatCycler.tempMaxRange = mySpellsHolder[spellNum].maxRange + levelRangeBonus;

        

        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

        combatCycler.waitingForResponse = true;

        // The auto-click fires only when the chosen target is in range; otherwise the caster stays
        // in the waiting state.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            if (combatCycler.IsMyTargetInRange(combatCycler.currentEntity.transform.position, combatCycler.currentTarget))
            {
                combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
            }
        }
    }

    private void Shock_Phase2()
    {
        // Phase3 has to run as a coroutine because it waits for the cast animation.
        StartCoroutine(Shock_Phase3());
    }

    IEnumerator Shock_Phase3()
    {
        // A true result from TestTargetValidity rejects the target and ends the cast here, and
        // only AI casters are rebooted to choose again.
        if (TestTargetValidity("Shock", true))
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }

            yield break;
        }

        // The cancel button is hidden once the cast is committed, because MP is charged below.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        // This phase requires combatCalculator.defenders to hold at least one entry, and index 0
        // is the Shock target throughout.
        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Shock");

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        // The 0.3-second delay lets the magic animation start before the effect appears.
        yield return new WaitForSeconds(0.3f);

        prefab = Resources.Load("Prefabs/Spells/shock_1-1") as GameObject;

        // The projectile is created at the defender's position and also starts there, so it
        // appears on the target rather than travelling from the caster.
        ProjectileController tempProjectile = UnityEngine.Object.Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity).GetComponent<ProjectileController>();

        tempProjectile.startPosition = combatCalculator.defenders[0].transform.position;

        tempProjectile.myTarget = combatCalculator.defenders[0];

        tempProjectile.combatAbilities = this;

        tempProjectile.thisSpell = mySpellsHolder[spellNum];

        // Sorting the projectile five layers above the target's sprite draws it in front of the
        // target.
        tempProjectile.myRenderer.sortingOrder = combatCalculator.defenders[0].GetComponent<SpriteRenderer>().sortingOrder + 5;

        // The next phase is given as a method name string, so renaming Shock_Phase4 requires
        // changing this string too.
        tempProjectile.abilityToInvoke = "Shock_Phase4";

        // MP is deducted when the projectile spawns, before any damage is resolved.
        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpellsHolder, "Shock");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[2], 1f * Tracker.ST.settingsController.masterSoundVolume);

        print("SHOCKING!!!");
    }

    /// <summary>
    /// Resolves Shock damage with a falloff based on distance. Rain above ground adds a flat 10 to
    /// addDamageMod, and a target standing in water adds 2 to multDamageMod.
    /// </summary>
    private void Shock_Phase4()
    {
        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Shock");

        float mySpellLevel = Mathf.Clamp(mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels, 
            1f, (float)mySpellsHolder[spellNum].cappedLevel);

        float levelRangeBonus = GF.LevelScaleMultiplier(mySpellLevel, 20f,
            (3f * (combatCycler.currentEntityStats.totalSPI / 10f))
            );

        // The distance is measured between the caster and the first defender only, even though
        // AttemptMagic receives the full defender count.
        float spellDistance = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position);

        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpellsHolder[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        if (Tracker.ST.dayNightController.isRaining && !Tracker.ST.dayNightController.underGround)
        {
            addDamageMod += 10;
        }


        // Only the attackers list is reset here; the defenders were set during target selection.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> spellAttX1 = new List<SpellBase>();

        spellAttX1.Add(mySpellsHolder[spellNum]);

        // Flooring the distance makes the falloff step by whole units; for example, 2.7 becomes 2.
        spellDistance = Mathf.Floor(spellDistance);

        print("Spell Distance!: " + spellDistance);

        // The multiplier is 1.25 − 0.25 × distance with a floor of 0.25: a distance of 0 gives
        // 1.25, 1 gives 1.0, 2 gives 0.75, 3 gives 0.5, and 4 or more gives 0.25.
        float spellMultMod = Mathf.Clamp(1.25f - (spellDistance * 0.25f), 0.25f, 100);

        if (combatCalculator.defenders[0].GetComponent<EntityController>().inWater)
        {
            multDamageMod += 2;
        }

        combatCalculator.AttemptMagic(spellAttX1, true, "", false, spellMultMod, false, false, 0f, combatCalculator.defenders.Count, true);


        print("I've been Shocked!");
    }

    /// <summary>
    /// Resolves ManaSiphon at once on every entity returned by GetNearbyEntities within the two
    /// surrounding tile layers. Living enemies lose mana and have the amount passed to
    /// AttemptAbility. Living heroes gain mana. Dead entities, and entities in neither list, are
    /// skipped.
    /// </summary>
    private void ManaSiphon()
    {
        print("PREPARING TO SIPHON!");

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        List<AbilityBase> abilitiesHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        int abilityNum = Parser.GetAbilityNum(abilitiesHolder, "ManaSiphon");

        executingAbilityOrSpell = true;

        combatCycler.castingSpell = true;

        combatCycler.waitingForResponse = true;

        // This flag is cleared before the per-target AttemptAbility calls, and the single
        // leveler.AbilityCheck after the loop runs whatever the number of targets, including zero.
        combatCycler.performAbCheckInCalc = false;

        List<GameObject> nearbyEnmiesOrHeroes = GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 99, true, true, true, true, combatCycler.surroundingTilesTwoLayers);


        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<AbilityBase> abilityAttX1 = new List<AbilityBase>();

        abilityAttX1.Add(abilitiesHolder[abilityNum]);

        for (int i = 0; i < nearbyEnmiesOrHeroes.Count; i++) 
        {
            print("Siphoning: " + nearbyEnmiesOrHeroes[i].name);

            // Defenders are cleared for each target so that every AttemptAbility call sees only
            // one enemy.
            combatCalculator.defenders.Clear();

            EntityStats eStats = nearbyEnmiesOrHeroes[i].GetComponent<EntityStats>();

            float totalDamage;

            // The amount is magicDmg × (1 + (skill_Lvl − 1) × magicMult); for example, 10 damage
            // at level 3 with a multiplier of 0.5 gives 20. It is recomputed on each pass, so one
            // target's clamp does not carry over to the next.
            totalDamage = abilitiesHolder[abilityNum].magicDmg + (abilitiesHolder[abilityNum].magicDmg * ((abilitiesHolder[abilityNum].skill_Lvl - 1f) * abilitiesHolder[abilityNum].magicMult));

            print("Mana to burn: " + totalDamage);

            if (combatCycler.enemiesList.Contains(nearbyEnmiesOrHeroes[i]) && eStats.totalHitPoints > 0)
            {
                StartCoroutine(ActivateOutlineFlash(0.0f, eStats.entityController.combatController, eStats.entityController.outlinerSpriteRenderer,
                    new Color(1, 0, 0.75f, 1), 16, 1, 0.5f, true, true, 1f, 1f, 0));

                combatCalculator.defenders.Add(nearbyEnmiesOrHeroes[i]);

                // The burn is capped at the enemy's current mana, so an enemy with 12 mana loses
                // 12 when the amount is 20, and that capped value is also passed to
                // AttemptAbility.
                totalDamage = Mathf.Clamp(totalDamage, 0, eStats.totalManaPoints);

                GF.CalcualteMPLoss(eStats, Mathf.RoundToInt(totalDamage));

                combatCalculator.AttemptAbility(abilityAttX1, true, false, totalDamage);
            }
            else if (combatCycler.heroesList.Contains(nearbyEnmiesOrHeroes[i])&& eStats.totalHitPoints > 0)
            {
                print("adding mana to: " + nearbyEnmiesOrHeroes[i].name);

                // For heroes, the gain is capped at the hero's current mana, so a hero holding 5
                // mana gains at most 5.
                totalDamage = Mathf.Clamp(totalDamage, 0, eStats.totalManaPoints);

                GF.GainLifeAndMana(eStats, 0, totalDamage, true, true);
            }
        }

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ManaSiphon", 0, 1f, true);

        // The caster's MP cost is charged once, after every target is processed.
        CalculateMPLoss(combatCycler.currentEntityStats, abilitiesHolder, null, "ManaSiphon");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[17], 1f * Tracker.ST.settingsController.masterSoundVolume);

        Tracker.ST.uiController.UpdateStatSlider();

        StartCoroutine(EndSpellCasting(0.5f, true));
    }

    /// <summary>
    /// Targets every enemy whose name appears in the caster's lastAttackedMe list, flashes them and
    /// runs the ability on all of them in one AttemptAbility call with an amount of 0. If no listed
    /// name matches, the call runs with an empty defenders list.
    /// </summary>
    private void ManaTrace()
    {
        print("PREPARING TO TRACE!");

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();
        // Clearing defenders first matters because the loop below only adds to the list.
        combatCalculator.defenders.Clear();
        executingAbilityOrSpell = true;

        List<AbilityBase> abilitiesHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        int abilityNum = Parser.GetAbilityNum(abilitiesHolder, "ManaTrace");

        for (int i = 0; i < combatCycler.currentEntityController.lastAttackedMe.Count; i++) 
        {
            for (int j = 0; j < combatCycler.enemiesList.Count; j++)
            {
                // The match is by GameObject name, so two enemies with the same name are both
                // added, while the Contains check keeps an enemy named twice in lastAttackedMe
                // from being added twice.
                if (combatCycler.currentEntityController.lastAttackedMe[i] == combatCycler.enemiesList[j].name &&
                    !combatCalculator.defenders.Contains(combatCycler.enemiesList[j]))
                {
                    combatCalculator.defenders.Add(combatCycler.enemiesList[j]);

                    
                }
            }
        }

        // The flash is driven through allEnemiesCC because ActivateOutlineFlash takes the combat
        // controller, and the defenders list holds GameObjects.
        for (int i = 0; i < combatCycler.allEnemiesCC.Count; i++)
        {
            if (combatCalculator.defenders.Contains(combatCycler.allEnemiesCC[i].gameObject))
            {
                StartCoroutine(ActivateOutlineFlash(0.0f, combatCycler.allEnemiesCC[i],
                    combatCycler.allEnemiesCC[i].entityController.outlinerSpriteRenderer,
                    new Color(1, 0, 0.75f, 1), 16, 1, 0.5f, true, true, 1f, 1f, 0));
            }
        }

        combatCycler.castingSpell = true;

        combatCycler.waitingForResponse = true;

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<AbilityBase> abilityAttX1 = new List<AbilityBase>();

        abilityAttX1.Add(abilitiesHolder[abilityNum]);

        combatCalculator.AttemptAbility(abilityAttX1, true, true, 0);

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ManaTrace", 0, 1f, true);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[17], 1f * Tracker.ST.settingsController.masterSoundVolume);

        CalculateMPLoss(combatCycler.currentEntityStats, abilitiesHolder, null, "ManaTrace");

        StartCoroutine(EndSpellCasting(0.5f, true));
    }

    /// <summary>
    /// Opens the Leech cast like Shock, except that the maximum range is the spell's own maxRange
    /// with no level or spirit bonus.
    /// </summary>
    private void Leech()
    {
        print("PREPARING TO SHOCK!");

        EmptyHighlightHolder(); EmptySecondaryHighlightHolder();

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Leech");

        combatCycler.tempMinRange = mySpellsHolder[spellNum].minRange;

        combatCycler.tempMaxRange = mySpellsHolder[spellNum].maxRange;

        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

        combatCycler.waitingForResponse = true;

        // As with Shock, an enemy or summoned-hero caster triggers its own target click, and only
        // when that target is in range.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            if(combatCycler.IsMyTargetInRange(combatCycler.currentEntity.transform.position, combatCycler.currentTarget))
            {
                combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
            }

        }
    }

    private void Leech_Phase2()
    {
        // These flags are set before the validity test so that Phase3 can switch them back if the
        // target is rejected.
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        StartCoroutine(Leech_Phase3());
    }

    IEnumerator Leech_Phase3()
    {
        // On rejection, executingAbilityOrSpell and waitingForResponse are restored so that
        // targeting can continue.
        if (TestTargetValidity("Leech", true))
        {
            executingAbilityOrSpell = false;

            combatCycler.waitingForResponse = true;

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }

            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Leech");

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.castingSpell = true;

        yield return new WaitForSeconds(0.3f);

        prefab = Resources.Load("Prefabs/Spells/leech_1-1") as GameObject;

        ProjectileController tempProjectile = UnityEngine.Object.Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity).GetComponent<ProjectileController>();

        tempProjectile.startPosition = combatCalculator.defenders[0].transform.position;

        tempProjectile.myTarget = combatCalculator.defenders[0];

        tempProjectile.combatAbilities = this;

        tempProjectile.thisSpell = mySpellsHolder[spellNum];

        tempProjectile.myRenderer.sortingOrder = combatCalculator.defenders[0].GetComponent<SpriteRenderer>().sortingOrder + 5;

        tempProjectile.abilityToInvoke = "Leech_Phase4";

        CalculateMPLoss(combatCycler.currentEntityStats, null, mySpellsHolder, "Leech");

        // A caster that has any entries in specialSound plays its own sound instead of the shared
        // spell sound.
        if (combatCycler.currentEntityController.specialSound.Count <= 0)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[2], 1f * Tracker.ST.settingsController.masterSoundVolume);
        } else
        {
            combatCycler.currentEntityController.PlaySpecialSound();
        }

        print("LEECHING!!!");
    }

    /// <summary>
    /// Resolves Leech damage and returns part of it to the caster as health and mana. A close-range
    /// bonus and the caster's magic-type modifier both go into addDamageMod, and that value is then
    /// added to both gains.
    /// </summary>
    private void Leech_Phase4()
    {
        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Leech");

        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpellsHolder[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> spellAttX1 = new List<SpellBase>();

        spellAttX1.Add(mySpellsHolder[spellNum]);

        // The distance is taken to the first defender only, and it is not floored as it is in
        // Shock.
        float spellDistance = Vector2.Distance(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position);

        // closeBonus is maxRange minus the distance, never below 0; for example, a maxRange of 5
        // at a distance of 2 gives 3.
        float closeBonus = Mathf.Clamp(mySpellsHolder[spellNum].maxRange - spellDistance, 0, 999999);

        // Multiplication binds before addition, so closeBonus 3, skill_Lvl 4 and bonusLevels 2
        // give round((12 + 2) / 2) = 7.
        addDamageMod +=Mathf.RoundToInt((closeBonus * mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels) / 2f);

        if (combatCalculator.defenders[0].GetComponent<EntityController>().inWater)
        {
            // A target in water sets multDamageMod to 2, replacing any earlier value, whereas
            // Shock adds 2.
            multDamageMod = 2;
        }

        combatCalculator.AttemptMagic(spellAttX1, true, "", false, 1, false, false, 0f, combatCalculator.defenders.Count, true);

        // The gains use lastDamageDealt as set by the AttemptMagic call above, plus addDamageMod
        // as it stands at this point. For example, 20 damage with a modifier of 7 gives 11 + 7 =
        // 18 health and 5 + 7 = 12 mana.
        int totalHealthGained = Mathf.RoundToInt(combatCalculator.lastDamageDealt * 0.55f) + (int)addDamageMod;
        int totalManaGained = Mathf.RoundToInt(combatCalculator.lastDamageDealt * 0.25f) + (int)addDamageMod;

        GF.GainLifeAndMana(combatCycler.currentEntityStats, totalHealthGained, totalManaGained, false, true);

        // The splash is applied around the caster's stats, not around the defender's.
        if (combatCalculator.splashDamage)
        {
            ApplySplash(combatCycler.currentEntityStats, splashMod, true, true);
        }


        // The two offsets place the health number to the left of the caster and the mana number to
        // the right, so the two popups do not overlap.
        Vector3 offset2 = new Vector3(-0.35f, 0, 0);
        Vector3 offset3 = new Vector3(0.35f, 0, 0);

        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(totalHealthGained.ToString(), combatCycler.currentEntity.transform,
                offset2, 1, 1f, new Color(1, 0.8f, 0), Color.black, true, false, 0f, false, 0, true));

        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(totalManaGained.ToString(), combatCycler.currentEntity.transform,
                offset3, 1, 1f, new Color(0, 0.65f, 1, 1), Color.black, true, false, 0f, false, 0, true));

        
        print("I've been Leecheded!");
    }

    /// <summary>
    /// Opens the Heal cast against allied entities, with range maxRange + (clamped level − 1); for
    /// example, maxRange 3 at level 4 gives 6. AI casters heal their target only if it is alive and
    /// below full HP. Otherwise they record it as a failed target and restart their automatic turn
    /// to choose again.
    /// </summary>
    private void Heal()
    {
        print("PREPARING TO HEAL: " + combatCycler.currentTarget);

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "Heal");

        combatCycler.tempMinRange = 0;

        combatCycler.tempMaxRange = mySpellsHolder[spellNum].maxRange + (1 * (Mathf.Clamp(mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels, 1f, 
            (float)mySpellsHolder[spellNum].cappedLevel) - 1));

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);

        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            EntityStats targetStats = combatCycler.currentTarget.GetComponent<EntityStats>();

            // The return stops the method right after the auto-click, so only the else branch
            // falls through to the end.
            if (targetStats.totalHitPoints < targetStats.totalMaxHP && targetStats.totalHitPoints > 0)
            { combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown(); return; }

            else
            {
                // Adding the target to failedTargets and incrementing attemptNum before calling
                // AutoTurnPhase1 keeps the AI from picking the same target again.
                combatCycler.failedTargets.Add(combatCycler.currentTarget);
                combatCycler.currentTarget = null;
                combatCycler.activeAbilityName = "";
                combatCycler.attemptNum++;
                print("There was no one to Heal!!");
                DisableOutliners(true);
                combatCycler.AutoTurnPhase1();
            }
        }
    }

    /// <summary>
    /// Applies the heal immediately, without a projectile. When no defender was chosen, AI casters
    /// are rebooted, while other casters get activeAbilityName reset to Heal so that they can keep
    /// selecting.
    /// </summary>
    private void Heal_Phase2()
    {
        print("Healing!");

        EmptyHighlightHolder();EmptySecondaryHighlightHolder();

        DisableOutliners(true);

        executingAbilityOrSpell = true;

        combatCycler.waitingForResponse = false;

        if (combatCalculator.defenders.Count == 0)
        {
            print("No target");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "";
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            else
            {
                combatCycler.activeAbilityName = "Heal";
            }

        }
        else
        {
            print("Setting up heal");
            EntityStats targetStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

            combatCycler.currentEntityController.InitiateMagicAnimation();

            // firstHeal is computed before the HP changes, so the leveler check below is granted
            // only when the target was actually below full HP.
            bool firstHeal = false;

            if (targetStats.totalHitPoints < targetStats.totalMaxHP)
            {
                firstHeal = true;
            }
            StartCoroutine(EndSpellCasting(1.25f, true));

            StartCoroutine(ActivateOutlineFlash(0.0f, targetStats.entityController.combatController, targetStats.entityController.outlinerSpriteRenderer,
                new Color(0, 1, 1, 1), 16, 1, 0.5f, true, true, 1f, 1f, 0));


            List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(mySpellsHolder, "Heal");
            float pBonus = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + mySpellsHolder[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

            // The power is round((15 + (level − 1) × 5) × totalSPI / 10 + pBonus), with the level
            // clamped to the range 1 to cappedLevel; level 3 with totalSPI 20 and pBonus 2 gives
            // 25 × 2 + 2 = 52.
            int spellPower = Mathf.RoundToInt((15 +
               ((Mathf.Clamp(mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels, 1f,
            (float)mySpellsHolder[spellNum].cappedLevel) - 1) * 5)) * (combatCycler.currentEntityStats.totalSPI / 10f) + pBonus);

            // Undead on either creature type turn the heal into damage, using integer division: 52
            // becomes 13 and then −13.
            if (targetStats.entityController.combatController.featController.m_CreatureType.ToString() == "Undead" || 
                    targetStats.entityController.combatController.featController.m_CreatureTypeSecondary.ToString() == "Undead")
            {
                spellPower = (spellPower / 4) * -1;
            }

            print("Flashed heal");

            // A negative spellPower is passed straight through as the health change for undead
            // targets.
            GF.GainLifeAndMana(targetStats, spellPower, 0, true, true);

            if (combatCalculator.splashDamage)
            {
                ApplySplash(targetStats, splashMod, true, true);
            }

            Color txtColor;

            // The colour and sound are chosen by the sign of spellPower, and the popup shows its
            // absolute value.
            if (spellPower < 0)
            {
                txtColor = new Color(1, 0.92f, 0.75f);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[7], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
            else
            {

                txtColor = new Color(0, 1, 0.75f);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[27], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }

            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(Mathf.Abs(spellPower).ToString(), targetStats.transform, Vector3.zero, 1, 1f, txtColor,
                    Color.black, true, false, 0f, true, 1, true));

            if (firstHeal)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "Heal", combatCycler.currentEntityStats.toHit, 1f, true);
            }

            CalculateMPLoss(combatCycler.currentEntityStats, null, mySpellsHolder, "Heal");

            // Only enemy targets get their monster slider refreshed here.
            if (combatCycler.enemiesList.Contains(targetStats.gameObject))
            {
                combatCycler.UpdateMonsterSlider(targetStats);
            }

            print("HEALING!");
        }
    }

    /// <summary>
    /// Opens LeunamarsBreath against dead entities, with the same range formula as Heal. Dead
    /// combatants have their colliders switched back on so they can be selected. An AI caster
    /// proceeds only if its target has zero or fewer HP; otherwise it takes the same failed-target
    /// path as Heal.
    /// </summary>
    private void LeunamarsBreath()
    {
        print("PREPARING TO LeunamarsBreath: " + combatCycler.currentTarget);

        EmptyHighlightHolder(); EmptySecondaryHighlightHolder();

        List<SpellBase> mySpellsHolder = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(mySpellsHolder, "LeunamarsBreath");

        combatCycler.tempMinRange = 0;

        combatCycler.tempMaxRange = mySpellsHolder[spellNum].maxRange + (1 * (Mathf.Clamp(mySpellsHolder[spellNum].skill_Lvl + mySpellsHolder[spellNum].bonusLevels, 1f,
            (float)mySpellsHolder[spellNum].cappedLevel) - 1));

        combatCycler.castingSpell = true;

        ShowDeadEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false);

        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;

        // Colliders are enabled for every dead controller on both sides, not only for those in
        // range.
        for (int i = 0; i < combatCycler.allCombatController.Count; i++)
        {
            if (combatCycler.allCombatController[i].isDead)
            {
                combatCycler.allCombatController[i].entityController.myCollider.enabled = true;
            }
        }

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            if (combatCycler.currentTarget.GetComponent<EntityStats>().totalHitPoints <= 0)
            {
                combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown(); return;
            }

            else
            {
                combatCycler.failedTargets.Add(combatCycler.currentTarget);
                combatCycler.currentTarget = null;
                combatCycler.activeAbilityName = "";
                combatCycler.attemptNum++;
                print("There was no one to LeunamarsBreath!!");
                DisableOutliners(true);
                combatCycler.AutoTurnPhase1();
            }
        }
    }
}
