/*
 * Implements the current combatant's enchantment and shield spells. SunNova_Phase2 is a coroutine
 * that brightens the light material, deals fire damage to all enemies and then dims the light
 * again. EnduringFlame strengthens every active burning effect and makes each deal damage once.
 * The targeted spells come as a pair: the first method highlights allies and raises
 * waitingForResponse and targetAllied, and the matching _Phase2 reads the chosen ally from
 * combatCalculator.defenders[0]. Each cast looks up its SpellBase by name in the caster's
 * SkillsHolder and adds a reflected magic modifier. It scales damage by clamped level and totalSPI
 * / 10, builds StatChange objects through CalculateStatChanges, and charges MP through
 * CalculateMPLoss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Temporarily raises the spell's own fireDmg while the first rotation controller reports
    /// risen, and restores it after the hit. It ramps the light multiplier up, fires one
    /// AttemptMagic at every defender, then ramps the multiplier back down. Each yield pauses for
    /// at least 0.01 s, so in practice each step takes about one frame.
    /// </summary>
    IEnumerator SunNova_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;

        // This is the caster's own spell list, so changes to an entry (fireDmg below) are visible
        // to every other reader of that SpellBase until they are undone.
        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "SunNova");
        // The field name is built from the spell's magic type, so a type named X reads a field
        // called modXMagic. That field must exist and hold a float: GetField returns null for a
        // missing name, and unboxing any other type to float throws.
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Added with += into the class-wide addDamageMod instead of assigned, so it stacks with
        // whatever that field already holds.
        addDamageMod += mod;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        // Every enemy is appended to defenders, and the caster becomes the only attacker, so the
        // blast is resolved against the whole enemy side.
        combatCalculator.defenders.AddRange(combatCycler.enemiesList);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        combatCycler.castingSpell = true;

        // Saved so the daytime bonus written into the shared SpellBase can be taken back after the
        // damage is dealt.
        float origFireDmg = spellBase[abilityNum].fireDmg;
        if (dayNightController.rotationControllers[0].risen == true)
        {
            // Bonus is (skill_Lvl + bonusLevels − 1) / 2, unclamped. For example, level 3 with 2
            // bonus levels gives (3 + 2 − 1) / 2 = 2 extra fire damage, and level 1 with no bonus
            // gives 0.
            spellBase[abilityNum].fireDmg += ((spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels - 1f) / 2f);
        }
        //play loud wind-up sound
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[35], 1f * Tracker.ST.settingsController.masterSoundVolume);

        // currentSunMult tracks the value locally while the loop condition re-reads the material,
        // and originalSunMult keeps the starting value for the final reset.
        float currentSunMult = Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_Multiplier");
        float originalSunMult = currentSunMult;

        // Steps of 0.075 until the material reaches 5. Starting from 1, that is ceil(4 / 0.075) =
        // 54 steps, ending near 5.05.
        while (Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_Multiplier") < 5)
        {
            currentSunMult += 0.075f;
            Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_Multiplier", currentSunMult);
            yield return new WaitForSeconds(0.01f);
        }

        yield return new WaitForSeconds(0.25f);
        //sun explodes with light
        List<SpellBase> newSB = new List<SpellBase>();
        // A one-element list, so AttemptMagic resolves only this spell even if the caster knows
        // others.
        newSB.Add(spellBase[abilityNum]);

        combatCalculator.AttemptMagic(newSB, false, "Fire", true, 1f, false, false, 0, combatCalculator.defenders.Count, true);

        yield return new WaitForSeconds(0.25f);

        // Dims in steps of 0.05 until at or below the original value. The last step can
        // undershoot, which is why the exact original is written back afterwards.
        while (Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_Multiplier") > originalSunMult)
        {
            currentSunMult -= 0.05f;
            Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_Multiplier", currentSunMult);
            yield return new WaitForSeconds(0.01f);
        }

        //set to original mult
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat("_Multiplier", originalSunMult);
        // Must run after AttemptMagic and before any later use of the spell, otherwise the daytime
        // bonus would stay on the SpellBase permanently.
        spellBase[abilityNum].fireDmg = origFireDmg; 
        // Started without waiting, so MP loss below is charged immediately while the end-of-cast
        // routine runs on its own timer.
        StartCoroutine(EndSpellCasting(0.25f, true));
        //add mp loss to other abilities
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "SunNova");

        print("FLARING SUN!");
    }
    /// <summary>
    /// Works in two passes over every OnFire effect on living combatants. The first pass
    /// temporarily replaces each effect's per-turn damage with a level-based value and deals it
    /// once. The second pass extends the timer and sets the damage range to the old range plus half
    /// a point per level above 1.
    /// </summary>
    void EnduringFlame()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        executingAbilityOrSpell = true;

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "EnduringFlame");
        // The clamped level times 4; for example, skill_Lvl 2 plus 1 bonus level under a cap of 10
        // gives 12.
        float expectedDamage = (Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) * 4);
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += mod;

        List<StatChange> allFireEffects = new List<StatChange>();
        List<GameObject> fireToRemove = new List<GameObject>();

        //find all current fires
        for (int j = 0; j < combatCycler.allCombatController.Count; j++)
        {
            for (int l = 0; l < combatCycler.allCombatController[j].entityStats.statChange.Count; l++)
            {
                if (combatCycler.allCombatController[j].isDead == false && combatCycler.allCombatController[j].entityStats.statChange[l].SB.statChangeTitle == "OnFire")
                {
                    allFireEffects.Add(combatCycler.allCombatController[j].entityStats.statChange[l]);
                    fireToRemove.Add(combatCycler.allCombatController[j].entityStats.statChange[l].attachedTo);
                }
            }
        }

        // Parallel to allFireEffects by index, so minValues[i] and maxValues[i] belong to
        // allFireEffects[i].
        List<int> minValues = new List<int>();
        List<int> maxValues = new List<int>();
        //for each fire effect, calculate damage and deal it
        for (int i = 0; i < allFireEffects.Count; i++)
        {
            print("Position of Flame Entity: " + allFireEffects[i].attachedTo.transform.position);
            // Stored as ints, so an original fractional range is rounded before the bonus is added
            // back in the second pass.
            minValues.Add(Mathf.RoundToInt(allFireEffects[i].SB.minDamagePerTurn));
            maxValues.Add(Mathf.RoundToInt(allFireEffects[i].SB.maxDamagePerTurn));

            allFireEffects[i].SB.maxDamagePerTurn = expectedDamage + addDamageMod + (1 * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * 0.5f));
            allFireEffects[i].SB.minDamagePerTurn = Mathf.RoundToInt(allFireEffects[i].SB.maxDamagePerTurn / 2);

            // Deals the boosted values now, outside the effect's normal per-turn tick.
            allFireEffects[i].DealDamage();
        }

        // A separate loop so every fire has dealt its boosted hit before any range is reset or any
        // timer is extended.
        for (int i = 0; i < allFireEffects.Count; i++)
        {
            print("Position of Flame Entity: " + allFireEffects[i].attachedTo.transform.position);
            //prolong effect
            allFireEffects[i].SB.statTimer += 1 + combatCycler.currentEntityStats.modTransmutationMagic;
            // An original range of 2–4 at level 3 becomes 3–5, so each further tick of the
            // prolonged fire is slightly stronger than before.
            allFireEffects[i].SB.minDamagePerTurn = minValues[i] + (1 * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * 0.5f));
            allFireEffects[i].SB.maxDamagePerTurn = maxValues[i] + (1 * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * 0.5f));
        }

        //sounds
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.fireHitSound[0], 1f * Tracker.ST.settingsController.masterSoundVolume);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "EnduringFlame");

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "EnduringFlame", 0, 1, true);

        print("CASTING ENDURING FLAME!");
        combatCycler.currentEntityController.InitiateMagicAnimation();
        combatCycler.castingSpell = true;
        StartCoroutine(EndSpellCasting(1, true));
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        // Refreshes the health slider of every non-null combatant, because the direct damage above
        // can hit any entity that was burning.
        for (int i = 0; i < combatCycler.allEntityStats.Count; i++)
        {
            if (combatCycler.allEntityStats[i] != null)
            {
                combatCycler.UpdateMonsterSlider(combatCycler.allEntityStats[i]);
            }
        }
    }
    /// <summary>
    /// First half of the cast: it only highlights allies and sets waitingForResponse and
    /// targetAllied. No damage, MP or enchantment is applied until BlessWeapon_Phase2 runs with the
    /// chosen ally in defenders[0].
    /// </summary>
    void BlessWeapon()
    {
        print("PREPARING TO BLESS!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }
    /// <summary>
    /// Requires defenders to be non-empty, with a CombatController on the first entry. If that ally
    /// has no weapon, the enchantment is skipped, but the spell is still marked used and MP is
    /// still charged.
    /// </summary>
    void BlessWeapon_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        combatCycler.waitingForResponse = false;

        executingAbilityOrSpell = true;
        GameObject defender = combatCalculator.defenders[0];
        CombatController defController = defender.GetComponent<CombatController>();
        
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[5], 0.75f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, false));

        print("Perparing to enchant weapon with holy!");

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "BlessWeapon");
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Accumulated into addDamageMod, which the damage formula below adds unscaled on top of
        // the scaled value.
        addDamageMod += mod;
        GameObject weapon = defController.myWeapon;

        if (weapon != null)
        {
            print("Enchanted Weapon: " + weapon.name);
            ItemHolder iSB = weapon.GetComponent<ItemHolder>();

            bool sameSpellEffect = false;
            // The scan only decides whether the cast counts for leveling. A weapon that already
            // carries BlessWeapon still receives another StatChange below.
            for (int i = 0; i < iSB.statChange.Count; i++)
            {
                if (iSB.statChange[i].SB.statChangeTitle == "BlessWeapon")
                {
                    sameSpellEffect = true;
                }
            }

            if (sameSpellEffect == false)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "BlessWeapon", 0, 1, true);
            }

            // (holyDmg + holyDmg × (level − 1) × holyMult) × totalSPI / 10, rounded up, plus
            // addDamageMod. For example, holyDmg 2, holyMult 0.5, level 3 and SPI 20 give (2 + 2)
            // × 2 = 8, plus the modifier.
            float damage = (Mathf.Ceil((spellBase[abilityNum].holyDmg + (spellBase[abilityNum].holyDmg * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * spellBase[abilityNum].holyMult))) * (combatCycler.currentEntityStats.totalSPI / 10f))) + addDamageMod;
            // Attaches the effect to the weapon object rather than the wielder. The same value
            // goes into an ItemAttributeModifier as modHolyDamage, so the weapon deals it as extra
            // holy damage.
            StatChange SC = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "BlessWeapon", "bless_weapon", "nullNum", weapon, damage, -100, 100, 0, "debuff_effect_1-1", false, true, true);
            SC.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            SC.SB.itemAttributeModifiers[0].modHolyDamage = damage;
            // Adds one turn plus the caster's transmutation modifier to whatever timer
            // CalculateStatChanges set.
            SC.SB.statTimer += 1 + combatCycler.currentEntityStats.modTransmutationMagic;
            // The outline color is damageColor[7], and the outliner is stored on the StatChange
            // with the effect.
            GameObject outliner = CreateWeaponOutliner(defController, defController.weaponController, Tracker.ST.gameVariables.damageColor[7]);
            SC.outliner = outliner;
        }

        // The other weapon enchantments the caster knows are flagged as used this turn together
        // with this one; entries the caster lacks return null and are skipped.
        spellBase[abilityNum].usedThisTurn = true;
        SpellBase holySB = Parser.GetSpellBase(spellBase, "SearingBrand");
        if (holySB != null)
        {
            holySB.usedThisTurn = true;
        }
        holySB = Parser.GetSpellBase(spellBase, "Electrify");
        if (holySB != null)
        {
            holySB.usedThisTurn = true;
        }
        holySB = Parser.GetSpellBase(spellBase, "VenemousTouch");
        if (holySB != null)
        {
            holySB.usedThisTurn = true;
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "BlessWeapon");
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        spellBase[abilityNum].usedThisTurn = true;

        // Swaps the delay button for the skip button. ResetButtonOnDelay runs after 1.35 s,
        // slightly after the 1.25 s EndSpellCasting delay.
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(1.35f));

        print("CASTING BLESS WEAPON!");
    }
    /// <summary>
    /// Same target-selection step as BlessWeapon; Electrify_Phase2 consumes the chosen ally.
    /// </summary>
    void Electrify()
    {
        print("PREPARING TO Electrify!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }
    /// <summary>
    /// Mirrors BlessWeapon_Phase2 with shock values: it uses shockDmg and shockMult, sets
    /// modShockDamage on the weapon, outlines with damageColor[5], and flags SearingBrand,
    /// VenemousTouch and BlessWeapon as used.
    /// </summary>
    void Electrify_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        combatCycler.waitingForResponse = false;

        executingAbilityOrSpell = true;
        GameObject defender = combatCalculator.defenders[0];
        CombatController defController = defender.GetComponent<CombatController>();
        
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[2], 1f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, false));

        print("Perparing to enchant weapon with Shock!");

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "Electrify");
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += mod;
        GameObject weapon = defController.myWeapon;

        if (weapon != null)
        {
            print("Enchanted Weapon: " + weapon.name);
            ItemHolder iSB = weapon.GetComponent<ItemHolder>();

            bool sameSpellEffect = false;
            for (int i = 0; i < iSB.statChange.Count; i++)
            {
                if (iSB.statChange[i].SB.statChangeTitle == "Electrify")
                {
                    sameSpellEffect = true;
                }
            }

            // Only the leveling check depends on the duplicate scan; a repeat cast still stacks a
            // new Electrify effect on the weapon.
            if (sameSpellEffect == false)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "Electrify", 0, 1, true);
            }

            // Same shape as the holy formula. For example, shockDmg 3, shockMult 0.25, level 5 and
            // SPI 10 give 3 + 3 × 1 = 6, times 1, which is 6 plus addDamageMod.
            float damage = (Mathf.Ceil((spellBase[abilityNum].shockDmg + (spellBase[abilityNum].shockDmg * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * spellBase[abilityNum].shockMult))) * (combatCycler.currentEntityStats.totalSPI / 10f))) + addDamageMod;
            StatChange SC = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "Electrify", "electrify", "nullNum", weapon, damage, -100, 100, 0, "debuff_effect_1-1", false, true, true);
            SC.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            SC.SB.itemAttributeModifiers[0].modShockDamage = damage;
            SC.SB.statTimer += 1 + combatCycler.currentEntityStats.modTransmutationMagic;
            GameObject outliner = CreateWeaponOutliner(defController, defController.weaponController, Tracker.ST.gameVariables.damageColor[5]);
            SC.outliner = outliner;
        }

        spellBase[abilityNum].usedThisTurn = true;
        SpellBase shockSB = Parser.GetSpellBase(spellBase, "SearingBrand");
        if (shockSB != null)
        {
            shockSB.usedThisTurn = true;
        }
        shockSB = Parser.GetSpellBase(spellBase, "VenemousTouch");
        if (shockSB != null)
        {
            shockSB.usedThisTurn = true;
        }
        shockSB = Parser.GetSpellBase(spellBase, "BlessWeapon");
        if (shockSB != null)
        {
            shockSB.usedThisTurn = true;
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "Electrify");
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        spellBase[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(1.35f));

        print("CASTING ELECTRIFY ON WEAPON!");
    }
    /// <summary>
    /// Same target-selection step as the other weapon enchantments; SearingBrand_Phase2 applies the
    /// fire version.
    /// </summary>
    void SearingBrand()
    {
        print("PREPARING TO BRAND!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }
    /// <summary>
    /// Mirrors the other weapon enchantments with fireDmg and fireMult, sets modFireDamage,
    /// outlines with damageColor[3], and flags Electrify, VenemousTouch and BlessWeapon as used
    /// this turn.
    /// </summary>
    void SearingBrand_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        combatCycler.waitingForResponse = false;

        executingAbilityOrSpell = true;
        GameObject defender = combatCalculator.defenders[0];
        CombatController defController = defender.GetComponent<CombatController>();
        
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, false));

        print("Perparing to enchant weapon with fire!");

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "SearingBrand");
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += mod;
        GameObject weapon = defController.myWeapon;

        if (weapon != null)
        {
            print("Enchanted Weapon: " + weapon.name);
            ItemHolder iSB = weapon.GetComponent<ItemHolder>();

            bool sameSpellEffect = false;
            for (int i = 0; i < iSB.statChange.Count; i++)
            {
                if (iSB.statChange[i].SB.statChangeTitle == "SearingBrand")
                {
                    sameSpellEffect = true;
                }
            }

            if (sameSpellEffect == false)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "SearingBrand", 0, 1, true);
            }

            // Reads fireDmg from the same SpellBase that SunNova_Phase2 temporarily raises;
            // outside that coroutine, the restored value is used.
            float damage = (Mathf.Ceil((spellBase[abilityNum].fireDmg + (spellBase[abilityNum].fireDmg * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * spellBase[abilityNum].fireMult))) * (combatCycler.currentEntityStats.totalSPI / 10f))) + addDamageMod;
            StatChange SC = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "SearingBrand", "searing_brand", "nullNum", weapon, damage, -100, 100, 0, "debuff_effect_1-1", false, true, true);
            SC.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            SC.SB.itemAttributeModifiers[0].modFireDamage = damage;
            SC.SB.statTimer += 1 + combatCycler.currentEntityStats.modTransmutationMagic;
            GameObject outliner = CreateWeaponOutliner(defController, defController.weaponController, Tracker.ST.gameVariables.damageColor[3]);
            SC.outliner = outliner;
        }

        spellBase[abilityNum].usedThisTurn = true;
        SpellBase fireSB = Parser.GetSpellBase(spellBase, "Electrify");
        if (fireSB != null)
        {
            fireSB.usedThisTurn = true;
        }
        fireSB = Parser.GetSpellBase(spellBase, "VenemousTouch");
        if (fireSB != null)
        {
            fireSB.usedThisTurn = true;
        }
        fireSB = Parser.GetSpellBase(spellBase, "BlessWeapon");
        if (fireSB != null)
        {
            fireSB.usedThisTurn = true;
        }

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "SearingBrand");
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        spellBase[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        StartCoroutine(ResetButtonOnDelay(1.35f));

        print("CASTING SEARING FIRE ON WEAPON!");
    }
    /// <summary>
    /// Target-selection step for the armor buff; StoneSkin_Phase2 reads the ally from defenders[0].
    /// </summary>
    void StoneSkin()
    {
        print("PREPARING TO BRAND!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }
    /// <summary>
    /// Buffs the chosen ally's armor rating instead of enchanting a weapon. Unlike the weapon
    /// spells, the magic modifier stays local and is not added into addDamageMod.
    /// </summary>
    void StoneSkin_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        GameObject defender = combatCalculator.defenders[0];
        CombatController defController = defender.GetComponent<CombatController>();
        
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with stone skin!");

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "StoneSkin");
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        float damage = (Mathf.Ceil((spellBase[abilityNum].earthDmg + (spellBase[abilityNum].earthDmg * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * spellBase[abilityNum].earthMult))) * (combatCycler.currentEntityStats.totalSPI / 10f)));
        StatChange SC = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "StoneSkin", "buff_armor", "modArmorRating", combatCalculator.defenders[0], Mathf.RoundToInt(damage + mod), 1, 9999, 0, "buff_effect_1-1", false, false, true);
        // Whatever duration CalculateStatChanges chose is forced into 3–6 turns before the
        // transmutation bonus is added, so a bonus can push the total past 6.
        SC.SB.statTimer = Mathf.Clamp(SC.SB.statTimer, 3, 6) + combatCycler.currentEntityStats.modTransmutationMagic;

        // Turns off fading on the newest icon, which is assumed to be the one this StatChange just
        // added, so the buff icon stays visible.
        SC.icons[SC.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        GameObject outliner = CreateEntityOutliner(defController, new Color(1, 1, 1, 1));
        SC.outliner = outliner;
        Tracker.ST.spellDetails.SetOutlinerSBColors(SC.SB, new Color(1, 1, 1, 1));

        // Unlike the weapon spells, this passes the caster's toHit to AbilityCheck and runs it on
        // every cast, with no duplicate scan.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "StoneSkin", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "StoneSkin");

        print("CASTING StoneSkin!");
    }
    /// <summary>
    /// For enemies and hero-summoned casters there is no player click, so the method simulates one
    /// on combatCycler.currentTarget, which must already be set. That simulated click drives the
    /// flow on to ElementalShield_Phase2.
    /// </summary>
    void ElementalShield()
    {
        print("PREPARING TO ElementalShield!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true || combatCycler.currentEntityController.heroSummoned == true)
        {
            EntityStats myAbility = combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }
    /// <summary>
    /// Applies four resistance buffs (earth, fire, ice, shock) of equal size and duration to the
    /// chosen ally, after first checking that the target is valid.
    /// </summary>
    void ElementalShield_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        // On an invalid target, it counts another attempt and returns before any MP, sound or
        // effect is applied. AI-driven casters are restarted through RebootActions;
        // executingAbilityOrSpell has already been set at this point.
        bool skip = TestTargetValidity("ElementalShield", false);
        if (skip == true)
        {
            combatCycler.attemptNum++;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true || combatCycler.currentEntityController.heroSummoned == true)
            {
                RebootActions();
            }
            return;
        }

        CombatController defController = combatCalculator.defenders[0].GetComponent<CombatController>();

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Elemental Shield!");

        List<SpellBase> spellBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(spellBase, "ElementalShield");
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellBase[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Uses a fixed base of 10 instead of a damage field, still scaled by earthMult. At level 1
        // with SPI 12, that is 10 × 1.2 = 12 per resistance, before the modifier.
        float damage = (Mathf.Ceil((10 + (10 * ((Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel) - 1) * spellBase[abilityNum].earthMult))) * (combatCycler.currentEntityStats.totalSPI / 10f)));

        StatChange SCEarth = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "ElementalShieldE", "buff_earthRes", "modResistEarth", combatCalculator.defenders[0], Mathf.RoundToInt(damage + mod), 1, 9999, 0, "buff_effect_1-1", false, false, true);
        // Each of the four buffs gets 3 plus the leveling curve at the clamped level, plus the
        // transmutation modifier, so all four expire together unless changed elsewhere.
        SCEarth.SB.statTimer = (3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 2, 9999)) + combatCycler.currentEntityStats.modTransmutationMagic;

        SCEarth.icons[SCEarth.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

        StatChange SCFire = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "ElementalShieldF", "buff_fireRes", "modResistFire", combatCalculator.defenders[0], Mathf.RoundToInt(damage + mod), 1, 9999, 0, "buff_effect_1-1", false, false, true);
        SCFire.SB.statTimer = (3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 2, 9999)) + combatCycler.currentEntityStats.modTransmutationMagic;

        SCFire.icons[SCFire.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

        StatChange SCIce = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "ElementalShieldI", "buff_iceRes", "modResistIce", combatCalculator.defenders[0], Mathf.RoundToInt(damage + mod), 1, 9999, 0, "buff_effect_1-1", false, false, true);
        SCIce.SB.statTimer = (3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 2, 9999)) + combatCycler.currentEntityStats.modTransmutationMagic;

        SCIce.icons[SCIce.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

        StatChange SCShock = CalculateStatChanges((int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), "ElementalShieldS", "buff_shockRes", "modResistShock", combatCalculator.defenders[0], Mathf.RoundToInt(damage + mod), 1, 9999, 0, "buff_effect_1-1", false, false, true);
        SCShock.SB.statTimer = (3 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellBase[abilityNum].skill_Lvl + spellBase[abilityNum].bonusLevels, 1, spellBase[abilityNum].cappedLevel), 2, 9999)) + combatCycler.currentEntityStats.modTransmutationMagic;

        SCShock.icons[SCShock.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        
        // Only the earth buff holds the outliner, so the outline's lifetime follows that one
        // effect rather than all four.
        GameObject outliner = CreateEntityOutliner(defController, new Color(1, 0.5f, 0, 1));
        SCEarth.outliner = outliner;
        Tracker.ST.spellDetails.SetOutlinerSBColors(SCEarth.SB, new Color(1, 0.5f, 0, 1));

        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ElementalShield", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellBase, "ElementalShield");

        print("CASTING Elemental Shield!");
    }
    /// <summary>
    /// Same target-selection step as ElementalShield, including the simulated click on
    /// currentTarget for enemy and hero-summoned casters.
    /// </summary>
    void ResistShock()
    {
        print("PREPARING TO ResistShock!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) == true || combatCycler.currentEntityController.heroSummoned == true)
        {
            EntityStats myAbility = combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }
}
