/*
 * Runs the two-step flow of several melee combat abilities. The first step of each ability clears
 * highlights and sets flags on combatCycler. It also adds to-hit or damage modifiers on shared
 * fields and shows the attack choices or a range ring. Enemies and hero-summoned entities have
 * their preselected target picked for them. The later Phase2 step reads the resolved attack from
 * combatCalculator (defenders, didAnythingGetHit, damageDealt), spends MP and, on a successful
 * ability check, attaches bleed, stun, slow or poison StatChange components. Some Phase2 steps
 * knock back nearby entities or play a lunge toward the first defender.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Runs after the attack has been resolved. It spends MP, then may attach a lasting bleed to
    /// the first defender whose tick is built from the hit's own damage. Only defenders[0] is
    /// considered, so that list must have at least one entry by now.
    /// </summary>
    private void GrievousShot_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        // The ability list is read fresh from the acting entity's SkillsHolder on every call.
        // abilityNum is the index of this ability in that list and is used for the break
        // difficulty below.
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "GrievousShot");

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        CombatController defenderCombatController;
        defenderCombatController = defenderTarget.GetComponent<CombatController>();

        EntityStats defenderEntityStats;
        defenderEntityStats = defenderTarget.GetComponent<EntityStats>();

        //GENERATE A BLEED.
        print("BEFORE ATTACHMENT");

        // MP is spent before the hit test, so it is paid even when no bleed lands.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "GrievousShot");

        // The hitPoints test keeps a bleed from being attached to a target that the hit has
        // already killed.
        if (combatCalculator.didAnythingGetHit && defenderEntityStats.hitPoints > 0)
        {
            print("AFTER ATTACHMENT");

            // The check target is the defender's resistPhysical lowered by 2 for each skill level
            // above 1, with the level clamped to 1..cappedLevel. Example: resist 10 at level 3
            // gives 10 - (3 - 1) * 2 = 6.
            if (leveler.AbilityCheck(combatCycler.currentEntity, (defenderEntityStats.resistPhysical - ((Mathf.Clamp(Parser.GetAbilityBase(currentEntityAbilities, "GrievousShot").skill_Lvl, 1, Parser.GetAbilityBase(currentEntityAbilities, "GrievousShot").cappedLevel)) - 1) * 2), "GrievousShot", 0, 1) == true)
            {
                SpriteRenderer statbuff;

                // The icon is made first so it can be added to the new StatChange's icons list
                // further down.
                statbuff = GF.GenerateBuffDebuff("debuff_bleed", defenderCombatController);

                defenderTarget.AddComponent<StatChange>();

                StatChange last;

                // The component from AddComponent is not kept. The code takes the last entry of
                // the defender's statChange list as the one just added, so that list must end with
                // the new component at this point.
                last = defenderEntityStats.statChange[defenderEntityStats.statChange.Count - 1];

                last.attachedTo = defenderTarget;
                // These flags mark the bleed as an ongoing damage effect that halves each round,
                // and the triggering hit's damage is stored with it.
                last.SB.ongoingEffect = true;
                last.SB.ongoingDamage = true;
                last.SB.halveDamageEachRound = true;
                last.SB.lastDamageDealt = combatCalculator.damageDealt;
                last.SB.ongoingEffectName = "Bleed";

                last.SB.effectName = "bleeding_1-1";
                last.SB.damageType = "Generic";
                last.caster = combatCycler.currentEntity;

                // Per-turn damage is the hit's damage plus one per skill level above 1. Example:
                // an 8-damage hit at level 3 gives 8 + 2 = 10. Min and max are set equal, so the
                // tick is a fixed number.
                last.SB.minDamagePerTurn = combatCalculator.damageDealt + (Mathf.Clamp(Parser.GetAbilityBase(currentEntityAbilities, "GrievousShot").skill_Lvl, 1, Parser.GetAbilityBase(currentEntityAbilities, "GrievousShot").cappedLevel) - 1);
                last.SB.maxDamagePerTurn = last.SB.minDamagePerTurn;
                last.SB.statTimer = 99; //DO NOT WANT THIS TO WEAR OFF.

                last.buffController = combatCycler.buffController;
                last.icons.Add(statbuff);
                last.SB.statChangeTitle = "Bleeding";

                // Break difficulty is 5 per clamped level, e.g. 15 at level 3.
                last.SB.difficultyToBreak = Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel) * 5;

                // Initiate is called only after every field above has been filled in.
                last.Initiate();
            }
        }
        print("Grievousing!");
    }

    /// <summary>
    /// First step of Gouge. It refuses to act while the user is rooted. Otherwise it sets the
    /// attack flags, including an ability check during calculation and temporary knockback
    /// resistance, and offers the attack targets.
    /// </summary>
    private void Gouge()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Gouge");

        // A rooted entity can't use this ability. The button is reset, and an enemy or
        // hero-summoned entity also gets RebootActions so its automated turn carries on instead of
        // waiting for input.
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            return;
        }

        // The flags are set before ShowAttackOptions so they are already in place when a target is
        // chosen and the attack is calculated.
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbilityResponse = true;
        combatCycler.attackAbility = true;
        combatCycler.resistKnockbackTemp = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);

        // Enemies and summoned heroes have no player to click, so the mouse-down handler of the
        // preselected currentTarget is invoked directly to choose it.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("I AM GOUGING!");
    }
    /// <summary>
    /// Same bleed flow as GrievousShot_Phase2, but the level bonus to the tick is doubled, and the
    /// attacker lunges at the defender whether or not the bleed lands.
    /// </summary>
    private void Gouge_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Gouge");

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        CombatController defenderCombatController;
        defenderCombatController = defenderTarget.GetComponent<CombatController>();

        EntityStats defenderEntityStats;
        defenderEntityStats = defenderTarget.GetComponent<EntityStats>();

        //GENERATE A BLEED.
        print("BEFORE ATTACHMENT");

        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Gouge");

        if (combatCalculator.didAnythingGetHit && defenderEntityStats.hitPoints > 0)
        {
            print("AFTER ATTACHMENT");
            // Same check target as GrievousShot: resistPhysical minus 2 per clamped level above 1.
            if (leveler.AbilityCheck(combatCycler.currentEntity, (defenderEntityStats.resistPhysical - ((Mathf.Clamp(Parser.GetAbilityBase(currentEntityAbilities, "Gouge").skill_Lvl, 1, Parser.GetAbilityBase(currentEntityAbilities, "Gouge").cappedLevel)) - 1) * 2), "Gouge", 0, 1) == true)
            {
                SpriteRenderer statbuff;

                statbuff = GF.GenerateBuffDebuff("debuff_bleed", defenderCombatController);

                // As above, the new component is read back as the last entry of statChange rather
                // than from this call's return value.
                defenderTarget.AddComponent<StatChange>();

                StatChange last;

                last = defenderEntityStats.statChange[defenderEntityStats.statChange.Count - 1];

                last.attachedTo = defenderTarget;
                last.SB.ongoingEffect = true;
                last.SB.ongoingDamage = true;
                last.SB.halveDamageEachRound = true;
                last.SB.lastDamageDealt = combatCalculator.damageDealt;
                last.SB.ongoingEffectName = "Bleed";

                last.SB.effectName = "bleeding_1-1";
                last.SB.damageType = "Generic";
                last.caster = combatCycler.currentEntity;

                // The level bonus here is doubled. Example: an 8-damage hit at level 3 gives 8 +
                // (3 - 1) * 2 = 12 per turn.
                last.SB.minDamagePerTurn = combatCalculator.damageDealt + (Mathf.Clamp(Parser.GetAbilityBase(currentEntityAbilities, "Gouge").skill_Lvl, 1, Parser.GetAbilityBase(currentEntityAbilities, "Gouge").cappedLevel) - 1) * 2;
                last.SB.maxDamagePerTurn = last.SB.minDamagePerTurn;
                last.SB.statTimer = 99; //DO NOT WANT THIS TO WEAR OFF.

                last.buffController = combatCycler.buffController;
                last.icons.Add(statbuff);
                last.SB.statChangeTitle = "Bleeding";
                last.SB.difficultyToBreak = Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel) * 5;

                last.Initiate();
            }
        }

        // Lunge target is 45% of the way from the attacker to the defender. The move starts even
        // when the attack missed.
        StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, defenderTarget.transform.position, 0.45f), null, 0.2f, 0.575f));

        print("GOUGING!");
    }

    /// <summary>
    /// First step of Wallop. Apart from the rooted refusal, it sets the attack flags and a damage
    /// multiplier, then offers the targets.
    /// </summary>
    private void Wallop()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Wallop");

        // Same rooted handling as Gouge: reset the button, and reboot automated actors so their
        // turn continues.
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            return;
        }

        combatCycler.attackAbilityResponse = true;
        combatCycler.attackAbility = true;
        combatCycler.performAbCheckInCalc = true;

        // multDamageMod is assigned rather than added, so this attack uses 2 whatever value was
        // there before.
        multDamageMod = 2;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("I AM WALLOPING!");
    }
    /// <summary>
    /// After the main hit, each non-hero entity on the tiles around the defender is pushed one step
    /// away from it. Every entity that actually moves takes blunt damage. The cast is then ended
    /// whether or not anything was hit.
    /// </summary>
    private void Wallop_Phase2()
    {
        print("[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]");
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Wallop");

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        EntityStats defenderEntityStats;
        defenderEntityStats = defenderTarget.GetComponent<EntityStats>();

        print("BEFORE ATTACHMENT");

        // MP is spent before the hit test, so a miss still costs it.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Wallop");

        print("WALLOPING!");

        Vector3 knockbackDir = Vector3.zero;

        List<GameObject> others = new List<GameObject>();

        // The knockback runs only if the attack connected. On a miss, control goes straight to
        // ending the cast.
        if (combatCalculator.didAnythingGetHit)
        {
            combatCycler.combatAbilities.EnableEntityBuffers(false, true, false);
            RaycastHit2D hit;

            //find all nearby targets around the defender
            for (int y = 0; y < combatCycler.surroundingTiles.Count; y++)
            {
                CombatController nearbyEntity;

                Vector3 tempLocator;

                // Each offset in surroundingTiles is added to the defender's position, and
                // whatever entity stands at that spot is looked up.
                tempLocator = defenderTarget.transform.position + combatCycler.surroundingTiles[y];

                nearbyEntity = combatCycler.combatAbilities.GetEntityAtLocation(tempLocator);

                if (nearbyEntity != null)
                {
                    // Heroes and the attacker are never knocked back. Only other non-hero
                    // entities are collected, and their buffers are turned off.
                    if (!combatCycler.heroesList.Contains(nearbyEntity.gameObject) && nearbyEntity.gameObject != combatCycler.currentEntity)
                    {
                        // The entity's buffer object is switched off when it is collected, before
                        // any knockback is tried.
                        others.Add(nearbyEntity.gameObject);
                        nearbyEntity.entityStats.myBuffer.SetActive(false);
                    }
                }
            }

            //go through the nearby targets and knock everything back if we can
            for (int y = 0; y < others.Count; y++)
            {
                // The mask covers the MinorObstructions, Obstructions and Ceiling layers. Anything
                // on them blocks the push.
                LayerMask GiantObstructions = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling");

                print("KNOCKING BACK: " + others[y].name);

                print(others[y].name);

                // Direction runs from the defender to the entity, so entities are pushed away from
                // the defender.
                knockbackDir = others[y].transform.position - defenderTarget.gameObject.transform.position;

                // Each axis is clamped to -1..1, and a fractional result is doubled. Example: an
                // offset of (0.5, -2) clamps to (0.5, -1). The 0.5 is doubled to 1, giving a push
                // of (1, -1).
                knockbackDir[0] = Mathf.Clamp(knockbackDir[0], -1, 1);
                if (knockbackDir[0] % 1 != 0)
                {
                    knockbackDir[0] *= 2;
                }

                knockbackDir[1] = Mathf.Clamp(knockbackDir[1], -1, 1);
                if (knockbackDir[1] % 1 != 0)
                {
                    knockbackDir[1] *= 2;
                }

                // The destination is the entity's current position plus that push.
                Vector3 KnockedBackTileLoc = others[y].transform.position + knockbackDir;

                print("New Pos: " + KnockedBackTileLoc);

                CombatController thisOthersCombatController;
                EntityStats thisOthersEntityStats;

                thisOthersCombatController = others[y].GetComponent<CombatController>();
                thisOthersEntityStats = others[y].GetComponent<EntityStats>();

                // A linecast from the entity to its destination finds any blocking collider on the
                // mask. The red debug line is drawn for 10 seconds.
                hit = Physics2D.Linecast(others[y].transform.position, KnockedBackTileLoc, GiantObstructions);

                Debug.DrawLine(others[y].transform.position, KnockedBackTileLoc, Color.red, 10.0f);

                // An entity moves only if the path is clear and it is neither rooted nor
                // knockback-resistant. Blocked entities take no extra damage.
                if (hit.collider == null && !thisOthersCombatController.entityStats.rooted && !thisOthersCombatController.entityStats.resistKnockback)
                {
                    print("Got Through");

                    // isMoving is raised before MoveTargetToLocation starts the move.
                    thisOthersEntityStats.entityController.combatController.isMoving = true;
                    combatCycler.combatAbilities.MoveTargetToLocation(others[y], KnockedBackTileLoc, knockbackDir, 10, 1, true);

                    int damage;

                    // The damage base is the clamped skill level, processed as Blunt against that
                    // entity's stats and rounded to an int. For example, a base of 3 at level 3
                    // before reductions.
                    damage = Mathf.RoundToInt(GF.DamageProcessor(thisOthersEntityStats, Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel), "Blunt", "None"));

                    // The damage is shown as red popup text on the entity after HP is reduced.
                    GF.CalcualteHPLoss(thisOthersEntityStats, Mathf.RoundToInt(damage)); //damage is an int
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(damage.ToString(), thisOthersEntityStats.transform, Vector3.zero, 1, 1, Color.red, Color.black, true, false, 1.0f, false, 1, true));

                }
            }
        }

        print("KNOCKING BACK!");
        // waitingForResponse is cleared before EndSpellCasting is started, after any knockback
        // moves have been begun.
        combatCycler.waitingForResponse = false;
        StartCoroutine(EndSpellCasting(1.5f, false));
    }

    /// <summary>
    /// First step of Hamstring. It adds to-hit and damage modifiers, sets the attack flags, and
    /// draws the range ring. This step has no rooted test.
    /// </summary>
    private void Hamstring()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Hamstring");

        // Both modifiers use += on shared fields, so they stack on whatever is already stored.
        // To-hit gains the clamped level, e.g. +3 at level 3.
        addToHitMod += Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
        addDamageMod += DmgModCalc(currentEntityAbilities, abilityNum);

        combatCycler.attackAbilityResponse = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbility = true;

        // The ring is centred on the attacker with radius maxRange, in translucent green.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.maxRange, new Color(0f, 1f, 0f, 0.1490196f));

        print("HAMSTRINGING!");
    }
    /// <summary>
    /// Applies a speed debuff to the first defender when the wielded weapon deals slashing damage
    /// and the hit landed. MP is spent afterward and the attacker lunges.
    /// </summary>
    private void Hamstring_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Hamstring");

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        EntityStats defenderEntityStats;
        defenderEntityStats = defenderTarget.GetComponent<EntityStats>();

        ItemBase weapon;
        weapon = combatCycler.currentEntityController.weaponIB;

        print("BEFORE ATTACHMENT");

        //only slashing weapons can hamstring
        if (weapon.m_DamageType.ToString() == "Slashing" || weapon.m_OtherDamageType.ToString() == "Slashing")
        {
            // The debuff needs a hit on a defender that is still alive. The weapon test above it
            // looks at both m_DamageType and m_OtherDamageType.
            if (combatCalculator.didAnythingGetHit && defenderEntityStats.hitPoints > 0)
            {
                print("AFTER ATTACHMENT");
                print("Defender Physical" + defenderEntityStats.resistPhysical);

                // Speed loss is 3 plus a third of the level, floored, with that third raised to at
                // least 1. Level 1: 0.34 becomes 1, so 4. Level 5: 3 + 1.7 = 4.7, floored to 4.
                // Level 6: 3 + 2.04 = 5.04, floored to 5.
                float speedLoss = 3 + Mathf.Clamp(Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel) * 0.34f, 1, 99);
                speedLoss = Mathf.Floor(speedLoss);

                // The check target is resistPhysical minus the clamped level, and the attacker's
                // toHit is passed to the check.
                if (leveler.AbilityCheck(combatCycler.currentEntity, defenderEntityStats.resistPhysical - Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel), "Hamstring", combatCycler.currentEntityStats.toHit, 1) == true)
                {
                    // The loss is applied as a negative change to modSPD, with the clamped level
                    // passed as an int.
                    CalculateStatChanges((int)Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel), "Hamstring", "debuff_speed", "modSPD", defenderTarget, -speedLoss, -10, -1, 0, "debuff_effect_1-1", false, true, false);
                }
            }
        }

        // MP is spent after the weapon and hit tests, so it is paid even with a non-slashing
        // weapon or on a miss.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Hamstring");

        // Same 45% lunge as Gouge, passing 0.35f instead of 0.2f.
        StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, defenderTarget.transform.position, 0.45f), null, 0.35f, 0.575f));

        print("HAMSTIRNGING!");
    }

    /// <summary>
    /// First step of Backstab. It needs a bladed weapon. If one is held, it sets the attack flags,
    /// the to-hit and damage modifiers, and the backstab bonus.
    /// </summary>
    private void Backstab()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Backstab");

        ItemBase weapon;
        weapon = combatCycler.currentEntityController.weaponIB;

        bool hasBladedWeapon = false;

        // A weapon counts as bladed if either of its damage types is Slashing or Piercing.
        if (weapon.m_DamageType.ToString() == "Slashing" || weapon.m_DamageType.ToString() == "Piercing" || weapon.m_OtherDamageType.ToString() == "Slashing" || weapon.m_OtherDamageType.ToString() == "Piercing")
        {
            hasBladedWeapon = true;
        }

        // The range ring is placed before the weapon test, so it is drawn even when the ability is
        // refused.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.maxRange, new Color(0f, 1f, 0f, 0.1490196f));

        // Without a bladed weapon, only the button is reset. No flags or modifiers are set.
        if (!hasBladedWeapon)
        {
            ResetButton(true);
            return;
        }

        combatCycler.attackAbilityResponse = true;
        combatCycler.performAbCheckInCalc = true;

        // The modifiers accumulate with += like Hamstring's: to-hit gains the clamped level.
        addToHitMod += Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
        addDamageMod += DmgModCalc(currentEntityAbilities, abilityNum);

        combatCycler.attackAbility = true;

        // backstabMod is assigned: 5 plus one per level above 1, e.g. 7 at level 3.
        backstabMod = 5 + (Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel) - 1);

        print("BACKSTABBING!");
    }
    /// <summary>
    /// Marks the ability as executing and hands the work to the Backstab_Phase3 coroutine.
    /// </summary>
    private void Backstab_Phase2()
    {
        executingAbilityOrSpell = true;
        StartCoroutine(Backstab_Phase3());
    }
    /// <summary>
    /// Plays the backstab lunge over several frames. It stops early, spending nothing, if the
    /// calculator reports that a backstab was not possible.
    /// </summary>
    private IEnumerator Backstab_Phase3()
    {
        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        // When canBackstab is false, the coroutine stops before the MP cost, the cancel-button
        // change and any movement.
        if (!combatCycler.combatCalculator.canBackstab)
        {
            print("I can't backstab so I won't move");
            yield break;
        }

        // Once the backstab is committed, the cancel-casting button is hidden.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        // MP is spent, then a 0.2 second pause comes before the lunge starts.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Backstab");

        yield return new WaitForSeconds(0.2f);

        GameObject attacker = combatCycler.currentEntity;
        Vector3 startPos = attacker.transform.position;
        // The lunge point is 45% of the way to the defender. startPos is kept so the attacker
        // returns to exactly where it began.
        Vector3 target = Vector3.Lerp(attacker.transform.position, defenderTarget.transform.position, 0.45f);

        float flySpeed = 20;

        //lunge at the defender
        while (attacker.transform.position != target)
        {
            // MoveTowards moves at most 20 units per second of frame time and returns the target
            // exactly once it is within reach, so the != test ends the loop. One step is taken per
            // frame.
            attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, target, Time.deltaTime * flySpeed);
            yield return null;
        }

        // A short pause at the far point comes before the return trip.
        yield return new WaitForSeconds(0.075f);

        //and return to where we started
        while (attacker.transform.position != startPos)
        {
            // The return uses the same stepping toward the stored start position.
            attacker.transform.position = Vector3.MoveTowards(attacker.transform.position, startPos, Time.deltaTime * flySpeed);
            yield return null;
        }

        print("BACKSTABBING!");
    }

    private void Cocoon()
    {
    }

    /// <summary>
    /// First step of Takedown. It refuses while rooted; otherwise it sets the attack flags, the
    /// monster-type advantage, the to-hit and damage modifiers and one extra point of range, then
    /// offers the targets.
    /// </summary>
    private void Takedown()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        // Same rooted handling as Gouge. Here it happens before the ability list is even read.
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            return;
        }

        combatCycler.performAbCheckInCalc = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Takedown");

        combatCycler.attackAbilityResponse = true;
        combatCycler.attackAbility = true;
        combatCycler.resistKnockbackTemp = true;

        // The ability's monster-type advantage and its damage multiplier are copied onto the
        // calculator for this attack.
        combatCalculator.attackerTypeAdvantage = currentEntityAbilities[abilityNum].monsterTypeAdvantage;
        combatCalculator.attackerTypeAdvantageDmgMult = currentEntityAbilities[abilityNum].dmgMult;

        addToHitMod += Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
        addDamageMod += DmgModCalc(currentEntityAbilities, abilityNum);

        // tempMaxRange is raised by one before the attack options are shown.
        combatCycler.tempMaxRange++;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);
        // Automated actors pick their preselected target through its mouse-down handler, as in
        // Gouge.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("I AM TAKING DOWN!");
    }
    /// <summary>
    /// After the hit, tries to stun the first defender if it is still alive. Stun-immune targets
    /// get a "Resisted" popup instead. The attacker lunges in either case.
    /// </summary>
    private void Takedown_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Takedown");

        GameObject defenderTarget;
        defenderTarget = combatCalculator.defenders[0];

        EntityStats defenderEntityStats;
        defenderEntityStats = defenderTarget.GetComponent<EntityStats>();

        print("BEFORE ATTACHMENT");

        // MP is spent before the hit test, so a miss still costs it.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Takedown");

        if (combatCalculator.didAnythingGetHit && defenderEntityStats.hitPoints > 0)
        {
            print("AFTER ATTACHMENT");

            // Immune targets skip the roll. Other targets are checked against plain
            // resistPhysical, with no level reduction, plus the attacker's toHit.
            if (!defenderEntityStats.cannotBeStunned && leveler.AbilityCheck(combatCycler.currentEntity, defenderEntityStats.resistPhysical, "Takedown", combatCycler.currentEntityStats.toHit, 1) == true)
            {
                SpriteRenderer statbuff;

                statbuff = GF.GenerateBuffDebuff("debuff_stun", defenderTarget.GetComponent<CombatController>());

                defenderTarget.AddComponent<StatChange>();

                StatChange last;

                // As with the bleeds, the new component is read back as the last entry of
                // statChange.
                last = defenderEntityStats.statChange[defenderEntityStats.statChange.Count - 1];

                last.attachedTo = defenderTarget;
                last.caster = combatCycler.currentEntity;

                // The stun value equals the clamped level, e.g. 3 at level 3.
                last.SB.stunned = 1 * Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
                // Duration is 1 plus GF.GetLevelingCurve called with 1.25f, the clamped level, and
                // the bounds 1 and 9999.
                last.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel)), 1, 9999);

                last.buffController = combatCycler.buffController;
                last.icons.Add(statbuff);
                last.SB.statChangeTitle = "Stunned";
                last.SB.effectName = "stunned";

                last.Initiate();
            }
            else if (defenderEntityStats.cannotBeStunned)
            {
                // The popup appears only for immune targets. A failed roll against a stunnable
                // target shows nothing from this method.
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderEntityStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            }
        }

        // Same 45% lunge, using 0.2f like Gouge.
        StartCoroutine(MoveToAndBack(combatCycler.currentEntityController, combatCycler.currentEntity, combatCycler.currentEntity.transform.position, Vector3.Lerp(combatCycler.currentEntity.transform.position, defenderTarget.transform.position, 0.45f), null, 0.2f, 0.575f));

        print("TAKING DONW!");
    }

    /// <summary>
    /// First step of Sting. It refuses while rooted. Otherwise it sets the attack flags, the
    /// modifiers and the type advantage, spends MP right away, and offers the targets. Automated
    /// actors go straight into Sting_Phase2 instead of clicking their target.
    /// </summary>
    private void Sting()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);

            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            return;
        }

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Sting");

        // performAbCheckInCalc is not set here. Sting_Phase2 runs its own ability check against
        // reflex.
        combatCycler.attackAbilityResponse = true;

        addToHitMod += Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
        addDamageMod += DmgModCalc(currentEntityAbilities, abilityNum);

        combatCycler.attackAbility = true;

        combatCalculator.attackerTypeAdvantage = currentEntityAbilities[abilityNum].monsterTypeAdvantage;
        combatCalculator.attackerTypeAdvantageDmgMult = currentEntityAbilities[abilityNum].dmgMult;

        // Unlike the other abilities here, MP is spent in the first step, before any target is
        // chosen.
        CalculateMPLoss(combatCycler.currentEntityStats, currentEntityAbilities, null, "Sting");

        combatCycler.tempMaxRange++;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            // For automated actors, the target is pushed into defenders and Sting_Phase2 is
            // started directly, without the mouse-down path used by the other abilities.
            combatCalculator.defenders.Add(combatCycler.currentTarget);
            executingAbilityOrSpell = true;
            StartCoroutine(Sting_Phase2());
        }

        print("I AM Stinging!");
    }
    /// <summary>
    /// Plays the cast animation, waits 0.45 seconds, then rolls against the first defender's
    /// reflex. On success it attaches a poison that ticks every turn and deals immediate piercing
    /// damage. On failure it plays a miss sound. The cast is ended either way.
    /// </summary>
    private IEnumerator Sting_Phase2()
    {
        executingAbilityOrSpell = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Sting");

        combatCycler.currentEntityController.InitiateMagicAnimation();

        EntityStats defenderEntityStats;
        defenderEntityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        print("BEFORE ATTACHMENT");

        // The ability entry is captured before the wait, and the damage formulas below read from
        // it.
        AbilityBase thisAbility = currentEntityAbilities[abilityNum];

        yield return new WaitForSeconds(0.45f);

        // The roll uses the defender's reflex rather than resistPhysical, plus the attacker's
        // toHit.
        if (leveler.AbilityCheck(combatCycler.currentEntity, defenderEntityStats.reflex, "Sting", combatCycler.currentEntityStats.toHit, 1) == true)
        {
            GameObject defenderTarget;
            defenderTarget = combatCalculator.defenders[0];

            SpriteRenderer statbuff = null;

            StatChange poison;
            // Here the component returned by AddComponent is used directly, not read back from
            // statChange.
            poison = defenderTarget.AddComponent<StatChange>();

            poison.attachedTo = defenderTarget;
            poison.caster = combatCycler.currentEntity;
            // Same duration formula as Takedown's stun: 1 plus the 1.25f leveling curve of the
            // clamped level.
            poison.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel)), 1, 9999);

            poison.buffController = combatCycler.buffController;
            poison.icons.Add(statbuff);
            poison.SB.statChangeTitle = "Poisoned";

            print("DOING POSION");

            // The poison cycles every turn and is also registered in the global stat-change list.
            poison.SB.cycleEveryTurn = true;
            Tracker.ST.gameVariables.globalStatChangesList.Add(poison);

            //tint the hero's portrait
            if (combatCycler.heroesList.Contains(defenderTarget) && !defenderTarget.GetComponent<CombatController>().heroSummoned && Tracker.ST.partyController.partyMembers.Contains(defenderTarget) && !combatCycler.alliesList.Contains(defenderTarget))
            {
                // The portrait is tinted only for party heroes that are neither summoned nor
                // allies. Their UI slot is found by matching the hero's name with GetHeroNum.
                Tracker.ST.uiController.ui_playerSlots[Parser.GetHeroNum(Tracker.ST.database._heroBase, defenderTarget.name)].GetComponent<Image>().color = Tracker.ST.partyController.poisonedTint;
            }

            defenderEntityStats.entityController.combatController.poisoned = true;

            poison.SB.ongoingEffect = true;
            poison.SB.ongoingDamage = true;
            // Tick damage is poisonDmg plus poisonMult per level above 1, rounded. Example:
            // poisonDmg 2 and poisonMult 1.5 at level 3 give 2 + 2 * 1.5 = 5.
            poison.SB.minDamagePerTurn = Mathf.RoundToInt(thisAbility.poisonDmg + ((Mathf.Clamp(thisAbility.skill_Lvl, 1, thisAbility.cappedLevel) - 1) * thisAbility.poisonMult));
            poison.SB.maxDamagePerTurn = poison.SB.minDamagePerTurn;
            poison.SB.effectName = "poisoned_1-1";
            poison.SB.damageType = "Poison";
            poison.SB.visibleEffect = true;

            poison.Initiate();

            // Two hit sounds are played at the master sound volume.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.pierceFleshHitSound[1], 1 * Tracker.ST.settingsController.masterSoundVolume);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[2], 1 * Tracker.ST.settingsController.masterSoundVolume);

            int damage;

            // The immediate hit follows the same pattern with piercingDmg and piercingMult,
            // processed as Piercing against the defender.
            damage = Mathf.RoundToInt(GF.DamageProcessor(defenderEntityStats, thisAbility.piercingDmg + ((Mathf.Clamp(thisAbility.skill_Lvl, 1, thisAbility.cappedLevel) - 1) * thisAbility.piercingMult), "Piercing", "None"));

            GF.CalcualteHPLoss(defenderEntityStats, Mathf.RoundToInt(damage));
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(damage.ToString(), defenderTarget.transform, Vector3.zero, 1, 1, Color.red, Color.black, true, false, 0, false, 1, true));

            // This damage does not go through the attack calculator, so death is started here once
            // HP reaches zero or below.
            if (defenderEntityStats.hitPoints <= 0)
            {
                StartCoroutine(combatCalculator.InitiateDeath(defenderTarget));
            }
        }
        else
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.missSounds[0], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }

        // Reached on both hit and miss, so the cast always ends after the roll.
        StartCoroutine(EndSpellCasting(0.8f, true));
    }

    /// <summary>
    /// First step of Slam. It marks an action as in progress, sets the ability-check and attack
    /// flags, adds the to-hit and damage modifiers, and shows the attack options.
    /// </summary>
    private void Slam()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.actionInProgress = true;
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbility = true;

        List<AbilityBase> currentEntityAbilities;
        currentEntityAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(currentEntityAbilities, "Slam");

        // Both modifiers stack with += on shared fields; to-hit gains the clamped level.
        addToHitMod += Mathf.Clamp(currentEntityAbilities[abilityNum].skill_Lvl, 1, currentEntityAbilities[abilityNum].cappedLevel);
        addDamageMod += DmgModCalc(currentEntityAbilities, abilityNum);

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true);

        print("I AM SLAMMING!");
    }
}
