/*
 * Builds elemental resistance buffs, a combined defense buff and a weapon poison enchant for a
 * chosen ally during combat, and also runs the targeting step of Ignite. Most spells here are
 * split into two methods. The first sets castingSpell, shows allied targets and sets
 * waitingForResponse so the combat cycler waits for a target to be picked. The matching Phase2
 * method reads that target from combatCalculator.defenders[0], plays the cast animation and sound,
 * and sizes the buff from the caster's clamped spell level and totalSPI. It then registers the
 * buff through CalculateStatChanges, outlines the target, runs the leveler check and charges MP,
 * so defenders must be filled before any Phase2 call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using static GF;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Second step of the shock resistance buff, reached after a target has been chosen. It clears
    /// the selection highlights and outliners first, so the target outline created below is the
    /// only one left on screen.
    /// </summary>
    private void ResistShock_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        // Flipping waitingForResponse back to false ends the target-selection wait begun in the
        // first step, and executingAbilityOrSpell marks that a spell is now resolving.
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        // The first defender is the chosen target; an empty defenders list would throw here before
        // any buff is applied.
        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // The spell-end coroutine is started before the buff is computed, so the rest of this
        // method runs within the same frame as the cast.
        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Shock Shield!");

        // The spell entry is looked up by name in the caster's own spell list, so the caster must
        // actually hold a spell named ResistShock.
        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "ResistShock");
        // Reads a field on the caster's stats by a name built from the spell's magic type; for a
        // type that prints as Transmutation the field read is modTransmutationMagic. If no field
        // has that name, GetField returns null and GetValue throws, and the boxed value must be a
        // float for the cast to succeed.
        float shockMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // The level is skill_Lvl plus bonusLevels, clamped to the range 1 to cappedLevel, so a
        // skill of 4 with 3 bonus levels and a cap of 5 counts as 5. Worked example: level 3,
        // shockMult 0.1 and totalSPI / 10 giving 2 yield (30 + 30 * (2 * 0.1)) * 2 = 72, and Ceil
        // keeps that at 72. At level 1 the multiplier term vanishes, leaving 30 times the spirit
        // factor.
        float baseBuff = Mathf.Ceil((30 + 30 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].shockMult)) * (combatCycler.currentEntityStats.totalSPI / 10));

        // The magic-type bonus is added after Ceil and the sum is rounded, so with a base of 72
        // and a modifier of 1.4 the buff passed in is 73. The same clamped level is recomputed
        // here rather than stored, so all three uses stay in step.
        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 
            "ResistShock", "buff_shockRes", "modResistShock", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        // The duration starts at 3, adds a leveling curve on the clamped level, and adds the
        // caster's modTransmutationMagic whatever the spell's own magic type is. This overwrites
        // any timer CalculateStatChanges set.
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        // Takes the most recently added icon, which is the one for this buff, and disables its
        // FadeToNothing component. This requires CalculateStatChanges to have added at least one
        // icon, or indexing Count - 1 throws.
        statChange.icons[statChange.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        // The outline is stored on the StatChange so that it stays tied to this buff.
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(255f / 255, 255f / 255, 0f / 255, 255f / 255));
        statChange.outliner = outliner;

        // The buff's colors in the spell details view use the same yellow (1, 1, 0) as the
        // outline.
        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(255f / 255, 255f / 255, 0f / 255, 255f / 255));
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ResistShock", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "ResistShock");

        print("CASTING Shock Shield!");
    }

    /// <summary>
    /// First step of the fire resistance buff: it only opens target selection on allies, and the
    /// buff itself is applied later in ResistFire_Phase2.
    /// </summary>
    private void ResistFire()
    {
        print("PREPARING TO ResistFire!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        // These flags are set before waitingForResponse so the combat cycler treats the coming
        // selection as an allied spell target.
        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
        // Enemy-side casters and summoned heroes pick no target by hand, so SubForMouseButtonDown
        // is called on combatCycler.currentTarget instead of waiting for a click. That target must
        // already be set for this path.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            EntityStats currentTargetES = combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Mirrors the shock version step for step; only the spell name, the fireMult scaling, the stat
    /// keys and the red outline differ.
    /// </summary>
    private void ResistFire_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Fire Shield!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "ResistFire");
        // Although the local is called shockMod, it holds the bonus for whatever magic type the
        // ResistFire entry reports.
        float shockMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Scales with fireMult: at level 1 the result is 30 times the totalSPI / 10 factor,
        // rounded up.
        float baseBuff = Mathf.Ceil((30 + 30 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].fireMult)) * (combatCycler.currentEntityStats.totalSPI / 10));

        // The fire buff targets the modResistFire stat under the buff_fireRes key; the 1 and 9999
        // arguments match those of the other resistance buffs in this file.
        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "ResistFire", "buff_fireRes", "modResistFire", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        statChange.icons[statChange.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        // Red (1, 0, 0) is used for both the outline and the spell details colors below.
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(255f / 255, 0f / 255, 0f / 255, 255f / 255));
        statChange.outliner = outliner;

        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(255f / 255, 0f / 255, 0f / 255, 255f / 255));
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ResistFire", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "ResistFire");

        print("CASTING Fire Shield!");
    }

    /// <summary>
    /// Target-selection step for the earth resistance buff, with the same AI auto-selection branch
    /// as ResistFire.
    /// </summary>
    private void ResistEarth()
    {
        print("PREPARING TO ResistEarth!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            EntityStats currentTargetES = combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Earth version of the resistance buff; it scales with earthMult and uses a brown outline
    /// given directly in 0–1 channel values.
    /// </summary>
    private void ResistEarth_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Earth Shield!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "ResistEarth");
        float shockMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Same formula as the other resistances: with earthMult 0.05 at level 5 and a spirit
        // factor of 1, the result is 30 + 30 * (4 * 0.05) = 36.
        float baseBuff = Mathf.Ceil((30 + 30 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].earthMult)) * (combatCycler.currentEntityStats.totalSPI / 10));

        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "ResistEarth", "buff_earthRes", "modResistEarth", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        statChange.icons[statChange.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        // The outline color is written directly as (0.3, 0.2, 0) rather than as 255-based
        // fractions, and the same value is passed to SetOutlinerSBColors.
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(0.3f, 0.2f, 0f, 1f));
        statChange.outliner = outliner;

        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(0.3f, 0.2f, 0f, 1f));
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ResistEarth", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "ResistEarth");

        print("CASTING Earth Shield!");
    }

    /// <summary>
    /// Target-selection step for the ice resistance buff, with the same auto-selection path for
    /// enemy and summoned casters.
    /// </summary>
    private void ResistIce()
    {
        print("PREPARING TO ResistIce!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            EntityStats currentTargetES = combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Ice version of the resistance buff; it scales with iceMult and outlines the target in cyan
    /// (0, 1, 1).
    /// </summary>
    private void ResistIce_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Ice Shield!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "ResistIce");
        float shockMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // With iceMult 0.2, level 2 and a spirit factor of 3, the result is (30 + 30 * 0.2) * 3 =
        // 108.
        float baseBuff = Mathf.Ceil((30 + 30 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].iceMult)) * (combatCycler.currentEntityStats.totalSPI / 10));

        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "ResistIce", "buff_iceRes", "modResistIce", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        statChange.icons[statChange.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(0f / 255, 255f / 255, 255f / 255, 255f / 255));
        statChange.outliner = outliner;

        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(0f / 255, 255f / 255, 255f / 255, 255f / 255));
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ResistIce", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "ResistIce");

        print("CASTING Ice Shield!");
    }

    /// <summary>
    /// Opens allied targeting for Repel Corrosion. Unlike the elemental resistances, it has no
    /// automatic target branch for enemy or summoned casters.
    /// </summary>
    private void RepelCorrosion()
    {
        print("PREPARING TO RepelCorrosion!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
    }

    /// <summary>
    /// Grants two buffs with the same size and duration, acid resistance and poison resistance,
    /// both computed from the poisonMult scaling.
    /// </summary>
    private void RepelCorrosion_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Repel Corrosion!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "RepelCorrosion");
        float shockMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        float baseBuff = Mathf.Ceil((30 + 30 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].poisonMult)) * (combatCycler.currentEntityStats.totalSPI / 10));

        // The two buffs are registered under separate titles, RepelCorrosionA and RepelCorrosionP,
        // and map to modResistAcid and modResistPoison.
        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "RepelCorrosionA", "buff_acidRes", "modResistAcid", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        statChange.icons[statChange.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

        // This buff reuses the same baseBuff and magic modifier, so both resistances receive
        // identical amounts.
        StatChange statChange2 = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "RepelCorrosionP", "buff_poisonRes", "modResistPoison", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + shockMod), 1, 9999, 0, "buff_effect_1-1");
        statChange2.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        statChange2.icons[statChange2.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;


        // Only the acid StatChange gets the outline. The yellow-green outline (0.7, 1, 0) differs
        // from the orange (1, 0.5, 0) passed to the spell details colors below.
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(0.7f, 1f, 0f, 1f));
        statChange.outliner = outliner;

        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(1f, 0.5f, 0f, 1f));
        // The leveler and the MP cost run once, under the spell's single name, even though two
        // buffs were created.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "RepelCorrosion", 
            combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "RepelCorrosion");

        print("CASTING Repel Corrosion!");
    }

    /// <summary>
    /// Opens allied targeting for Maintain Form; no automatic target branch is taken for AI casters
    /// here.
    /// </summary>
    private void MaintainForm()
    {
        print("PREPARING TO MaintainForm!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
    }

    /// <summary>
    /// Applies two linked buffs to the target: alteration resistance and defense. Both use fixed
    /// per-level rates rather than a multiplier stored on the spell.
    /// </summary>
    private void MaintainForm_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to enchant with Maintain Form!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "MaintainForm");
        float transMod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Alteration resistance grows 2% of its base 40 per level above 1. At level 3 with a
        // spirit factor of 2 it gives (40 + 40 * 0.04) * 2 = 83.2, which Ceil raises to 84.
        float baseBuff = Mathf.Ceil((40 + 40 * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * 0.02f)) * (combatCycler.currentEntityStats.totalSPI / 10));
        // The defense bonus starts at 0.25 and adds 0.25 per level above 1. At level 3 with a
        // spirit factor of 2 it gives 0.75 * 2 = 1.5, which Ceil raises to 2.
        float baseBuff2 = Mathf.Ceil((0.25f + ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * 0.25f)) * (combatCycler.currentEntityStats.totalSPI / 10));

        // Both buffs add the same transMod after Ceil, so the magic-type bonus counts in full
        // toward each stat.
        StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "MaintainFormA", "buff_alterRes", "modResistAlteration", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff + transMod), 1, 9999, 0, "buff_effect_1-1");
        statChange.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        // The magenta outline (1, 0, 1) is attached to the alteration resistance StatChange only.
        GameObject outliner = CreateEntityOutliner(wpCC, new Color(255f / 255, 0f / 255, 255f / 255, 255f / 255));
        statChange.outliner = outliner;

        StatChange statChange2 = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "MaintainFormD", "buff_defense", "modDefense", combatCalculator.defenders[0], Mathf.RoundToInt(baseBuff2 + transMod), 1, 9999, 0, "buff_effect_1-1");
        statChange2.SB.statTimer = 3 + GetLevelingCurve(1.25f, (int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel), 2) + combatCycler.currentEntityStats.modTransmutationMagic;
        // The fade is disabled on the defense buff's icon; the alteration buff's icon keeps its
        // FadeToNothing enabled.
        statChange2.icons[statChange2.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;

        Tracker.ST.spellDetails.SetOutlinerSBColors(statChange.SB, new Color(255f / 255, 0f / 255, 255f / 255, 255f / 255));
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "MaintainForm", combatCycler.currentEntityStats.toHit, 1, true);
        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "MaintainForm");

        print("CASTING Repel Maintain Form!");
    }

    /// <summary>
    /// Opens allied targeting so the player can pick whose weapon receives the poison enchant.
    /// </summary>
    private void VenemousTouch()
    {
        print("PREPARING TO POISON WEAPON!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true;

        combatCycler.targetAllied = true;
    }

    /// <summary>
    /// Enchants the target's equipped weapon with poison damage instead of buffing the entity, and
    /// closes out the caster's weapon-enchant options for this turn.
    /// </summary>
    private void VenemousTouch_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        GameObject chosenDefender = combatCalculator.defenders[0];
        CombatController wpCC = chosenDefender.GetComponent<CombatController>();

        ItemBase weapon = wpCC.weaponIB;

        combatCycler.currentEntityController.InitiateMagicAnimation();
        // Plays an entry from acidHitSound and passes false to EndSpellCasting, unlike the
        // resistance spells, which play spellSounds[11] and pass true.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[3], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, false));

        print("Perparing to enchant weapon with poison!");

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        int spellNum = Parser.GetSpellNum(spellsList, "VenemousTouch");
        // Adds to the class field addDamageMod rather than to a local, so whatever value that
        // field held before this call is carried into the damage computed below.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + spellsList[spellNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        GameObject selectedWeapon = wpCC.myWeapon;
        // With no weapon equipped, nothing is enchanted, but the turn bookkeeping and the MP
        // charge below still run.
        if (selectedWeapon != null)
        {
            print("Enchanted Weapon: " + selectedWeapon.name);
            ItemHolder weaponIH = selectedWeapon.GetComponent<ItemHolder>();

            bool existingHolder = false;
            // Scans the weapon's existing stat changes for one titled VenemousTouch, so re-casting
            // onto an already poisoned weapon skips the leveler check.
            for (int i = 0; i < weaponIH.statChange.Count; i++)
            {
                if (weaponIH.statChange[i].SB.statChangeTitle == "VenemousTouch")
                    existingHolder = true;
            }

            if (existingHolder == false)
            {
                leveler.AbilityCheck(combatCycler.currentEntity, 0, "VenemousTouch", 0, 1);
            }

            // Damage scales from the spell's poisonDmg. Worked example: poisonDmg 5, level 3,
            // poisonMult 0.5 and a spirit factor of 2 give (5 + 5 * 1) * 2 = 20, plus
            // addDamageMod. The value is not rounded to an integer.
            float baseBuff = Mathf.Ceil((spellsList[spellNum].poisonDmg + spellsList[spellNum].poisonDmg * ((Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel) - 1) * spellsList[spellNum].poisonMult)) * (combatCycler.currentEntityStats.totalSPI / 10)) + addDamageMod;

            // The weapon GameObject is the target here, and the float amount is passed with bounds
            // of -100 and 100 plus two extra flags.
            StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(spellsList[spellNum].skill_Lvl + spellsList[spellNum].bonusLevels, 1, spellsList[spellNum].cappedLevel),
            "VenemousTouch", "venemous_touch", "nullNum", selectedWeapon, baseBuff, -100, 100, 0, "debuff_effect_1-1", false, true);

            // Writes to index 0, which is the modifier just added only if the list started empty.
            statChange.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
            statChange.SB.itemAttributeModifiers[0].modPoisonDamage = baseBuff;

            // Unlike the resistance buffs, this adds to the timer CalculateStatChanges already set
            // instead of replacing it.
            statChange.SB.statTimer += 1 + combatCycler.currentEntityStats.modTransmutationMagic;

            // The weapon outline takes its color from the shared damageColor table.
            GameObject outliner = CreateWeaponOutliner(wpCC, wpCC.weaponController, Tracker.ST.gameVariables.damageColor[6]);
            statChange.outliner = outliner;
        }

        // Marks this spell and the other weapon-enchant spells as used, so a caster holding
        // several of them can apply only one per turn. The null checks cover casters that lack any
        // of the three.
        spellsList[spellNum].usedThisTurn = true;
        SpellBase spellB = Parser.GetSpellBase(spellsList, "SearingBrand");
        if (spellB != null)
            spellB.usedThisTurn = true;
        spellB = Parser.GetSpellBase(spellsList, "Electrify");
        if (spellB != null)
            spellB.usedThisTurn = true;
        spellB = Parser.GetSpellBase(spellsList, "BlessWeapon");
        if (spellB != null)
            spellB.usedThisTurn = true;

        CalculateMPLoss(combatCycler.currentEntityStats, null, spellsList, "VenemousTouch");
        // The turn highlighter is placed on the caster again, and the delay button is swapped for
        // skip, so the caster's turn stays active after the enchant.
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        spellsList[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);

        // Restores button state after 1.35 seconds, slightly longer than the 1.25-second spell-end
        // delay above.
        StartCoroutine(ResetButtonOnDelay(1.35f));

        print("CASTING VENEMOUS TOUCH ON WEAPON!");
    }

    /// <summary>
    /// Targeting step for Ignite. It selects attack targets rather than allies and draws a range
    /// ring from the spell's own range limits.
    /// </summary>
    private void Ignite()
    {
        print("PREPARING TO IGNITE!");

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> spellsList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(spellsList, "Ignite");
        // The used flag is cleared here at the start of targeting rather than set, unlike the
        // weapon enchants.
        spellsList[spellNum].usedThisTurn = false;

        combatCycler.castingSpell = true;

        // Shows attack options instead of allied entities, so enemies are the candidates here.
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true,  "");
        combatCycler.waitingForResponse = true;

        // The range bounds are copied onto the combat cycler so that later targeting checks can
        // read them after this method returns.
        combatCycler.tempMinRange = spellsList[spellNum].minRange;
        combatCycler.tempMaxRange = spellsList[spellNum].maxRange;
        // The ring radius is the maximum range plus 0.89, drawn in green with alpha 38/255, about
        // 0.15. The inner ring is hidden right after, so only the outer limit shows.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0f / 255f, 255f / 255f, 0f / 255f, 38f / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        // As with the resistance spells, enemy and summoned casters trigger the target's click
        // handler directly instead of waiting for player input.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Ends the selection wait and hands off to the Ignite_Phase3 coroutine. Unlike the other
    /// Phase2 methods, it clears no highlights or outliners itself.
    /// </summary>
    private void Ignite_Phase2()
    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        StartCoroutine(Ignite_Phase3());
    }
}
