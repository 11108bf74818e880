/*
 * Runs several combat abilities and spells as steps of a turn, driven by shared state on
 * combatCycler and combatCalculator. Targeted casts take several calls. A selection method clears
 * highlights, sets castingSpell and waitingForResponse, and shows targets or asks for a tile. A
 * Phase2 method then charges MP, spawns the spell prefabs and creates wards or projectiles. A
 * Phase3 method resolves the effect and ends with EndSpellCasting. Cascade and ArcaneFlow are
 * instant: they add to combatCalculator.spellBonusMult and set flags instead of hitting anything,
 * while Repel_Phase3 pushes the first defender away and restores the turn UI only after all
 * movement settles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static CombatCycler;

public partial class CombatAbilities : MonoBehaviour
{
    #region Abilities (Alphabetical Order)



    /// <summary>
    /// Coroutine that resolves Repel against combatCalculator.defenders[0], so that list must hold
    /// at least one entry. The caster taunts, and 1.25 seconds later a non-hero defender may get a
    /// mind debuff. The defender is then moved to the free tile furthest from the caster, the turn
    /// flags are reset, and the method waits until no combat controller is moving before handing
    /// control back. The defenders list is cleared partway through, so later steps use the cached
    /// defender and defenderController locals.
    /// </summary>
    private IEnumerator Repel_Phase3()
    {
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        // This index into the caster's abilities supplies the skill level and cap used below, and
        // marks the ability as used at the end.
        int abilityNum = Parser.GetAbilityNum(abilityBase, "Repel");
        GameObject defender = combatCalculator.defenders[0];
        CombatController defenderController = defender.GetComponent<CombatController>();
        // The defender's controller is switched on and limited to one move so that EnterField can
        // walk it. DisableAfterMove is started with this controller at the end of the coroutine.
        defenderController.enabled = true;
        defenderController.moveLimit = 1;
        EnableEntityBuffers(true, true, false);
        combatCycler.currentEntityController.TurnOffAllAnimations();
        combatCycler.currentEntityController.ToggleStanceOff();

        combatCycler.currentEntityController.InitialTaunt();

        // Gives the taunt animation time to play before the debuff roll and the push.
        yield return new WaitForSeconds(1.25f);
        EntityStats defenderStats = defender.GetComponent<EntityStats>();
        // Because of short-circuit evaluation, the willpower AbilityCheck only runs for defenders
        // that are not in heroesList, so heroes are never debuffed here.
        if (!combatCycler.heroesList.Contains(defenderStats.gameObject) && leveler.AbilityCheck(combatCycler.currentEntity, defenderStats.willpower, "Repel", 0, 1, true))
        {
            SpriteRenderer myDebuff = GF.GenerateBuffDebuff("debuff_mind", defender.GetComponent<CombatController>());
            // The next line takes the last entry of defenderStats.statChange as the new component,
            // so adding a StatChange must append it to that list first.
            defender.AddComponent<StatChange>();
            StatChange statChange = defenderStats.statChange[defenderStats.statChange.Count - 1];
            statChange.attachedTo = defender;
            // The mind penalty is the negated skill level clamped to at least 1 and at most
            // cappedLevel. For example, level 4 with cap 5 gives -4, and level 0 gives -1.
            statChange.SB.modMND = -1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel);
            // The debuff lasts one turn plus the leveling curve of the same clamped level, with
            // base 1.25 and the bounds 1 and 9999 passed to GF.GetLevelingCurve.
            statChange.SB.statTimer = 1 + GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(abilityBase[abilityNum].skill_Lvl, 1, abilityBase[abilityNum].cappedLevel)), 1, 9999);
            statChange.buffController = combatCycler.buffController;
            statChange.icons.Add(myDebuff);
            statChange.SB.statChangeTitle = "Repel";
            statChange.Initiate();
        }


        combatCycler.potentialTiles.Clear();
        // Replaces potentialTiles with the free tiles in a limited window around the defender,
        // tested with the defender's own move mask, so tiles the defender cannot enter are left
        // out.
        combatCycler.potentialTiles = combatCalculator.GetFreeTilesLimitedScope(combatCalculator.defenders[0].transform.position, defenderController.entityController, defenderController.entityController.moveMask, true, -7, 6, -3, 3);
        // From those candidates, picks the tile furthest from the caster's position. Its x and y
        // become the EnterField destination.
        combatCycler.chosenTile = combatCalculator.GetFurthestTile(combatCycler.currentEntity.transform.position, combatCalculator.defenders[0].transform.position, combatCycler.potentialTiles, defenderController.entityController.moveMask);
        EnableEntityBuffers(false, true, false);
        // A rooted or stunned defender keeps its place but still receives the debuff rolled above.
        if (!defenderController.entityStats.rooted && !defenderController.entityStats.stunned)
        {
            defenderStats.myBuffer.SetActive(false);
            defenderController.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);
        }





        // Cleared once the push is issued, so no later targeting step sees this defender.
        combatCalculator.defenders.Clear();

        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        // The turn flags are reset here, before movement finishes, so the cycler stops waiting on
        // this ability. The UI buttons are restored only after the wait loop below.
        StartCoroutine(EndSpellCasting(0, false));
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;
        yield return new WaitForSeconds(0.5f);

        // Polls every 0.01 seconds until no entry in allCombatController reports isMoving. It
        // prints each mover's name, and it stays in the loop for as long as any controller keeps
        // isMoving true.
        bool stillMoving = true;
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

        // The defender's stance comes back only after every unit has stopped, so it is not toggled
        // mid-walk.
        defenderController.ToggleStanceOn();
        Tracker.ST.uiController.UpdateStatSlider();


        ResetButton(true);

        abilityBase[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        StartCoroutine(DisableAfterMove(defenderController));
        // Summoned casters do not get the quick-slot bar back.
        if (!combatCycler.currentEntityController.summoned)
        {
            combatCycler.quickSlots.SetActive(true);
        }
    }


    /// <summary>
    /// First step of Web. It loads the spell's range into tempMinRange and tempMaxRange and puts
    /// the cycler into casting mode. For enemy casters and hero-summoned units, it uses
    /// combatCycler.currentTarget directly instead of waiting for a click. If that target is
    /// already webbed, the attempt is abandoned and another action is picked through
    /// AutoTurnPhase1.
    /// </summary>
    private void Web()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> filteredSpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(filteredSpells, "Web");
        combatCycler.tempMinRange = filteredSpells[spellNum].minRange;
        combatCycler.tempMaxRange = filteredSpells[spellNum].maxRange;

        combatCycler.castingSpell = true;


        combatCycler.waitingForResponse = true;
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            // On this path currentTarget must already be set, because its EntityStats are read
            // straight away.
            EntityStats possibleTarget = combatCycler.currentTarget.GetComponent<EntityStats>();
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                for (int i = 0; i < possibleTarget.statChange.Count; i++)
                {
                    // Null entries in the stat-change list are skipped. A target is treated as
                    // already webbed only if a change is titled exactly "Webbed".
                    if (possibleTarget.statChange[i] != null && possibleTarget.statChange[i].SB.statChangeTitle == "Webbed")
                    {
                        // The target is recorded in failedTargets and attemptNum is increased
                        // before the next choice. The current action name is added back to
                        // actionList, so AutoTurnPhase1 can try again with that target excluded.
                        combatCycler.failedTargets.Add(combatCycler.currentTarget);
                        combatCalculator.defenders.Clear();
                        combatCycler.currentTarget = null;
                        combatCycler.activeAbilityName = "";
                        combatCycler.attemptNum++;
                        print("Already Webbed!!");
                        DisableOutliners(true);
                        ResetButton(false);
                        combatCycler.actionList.Add(combatCycler.currentActionName);
                        combatCycler.AutoTurnPhase1();
                        return;
                    }
                }
            }
        }

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false);
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            // On the automated path, the target's controller is told to act as if the mouse had
            // been pressed on it, which moves the cast on without player input.
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
        print("PREPARING TO Web AN ENTITY!");

    }
    /// <summary>
    /// Second step of Web. When TestTargetValidity("Web", true) returns true, no spell is cast:
    /// automated casters go through RebootActions and players see the attack options again.
    /// Otherwise the MP is spent and a web projectile is spawned at the first defender, facing away
    /// from the caster.
    /// </summary>
    private void Web_Phase2()
    {
        if (TestTargetValidity("Web", true))
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
                return;
            }

            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false);
        }
        else
        {

            Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
            combatCycler.waitingForResponse = false;
            // Set before the cast plays out, so the rest of the turn logic treats the ability as
            // running.
            executingAbilityOrSpell = true;

            List<SpellBase> filteredSpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
            int spellNum = Parser.GetSpellNum(filteredSpells, "Web");

            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();

            print("WebING!");
            // The attackers list is reset to hold only the caster, ahead of the hit resolution in
            // Web_Phase3.
            combatCalculator.attackers.Clear();
            combatCalculator.attackers.Add(combatCycler.currentEntity);
            // Flips the caster's sprite depending on whether the defender lies to the left or the
            // right.
            CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);



            EmptyHighlightHolder();
            EmptySecondaryHighlightHolder();
            combatCycler.currentEntityController.InitiateMagicAnimation();
            combatCycler.castingSpell = true;

            // MP is charged here, before the reflex roll in Web_Phase3, so a resisted web still
            // costs mana.
            CalculateMPLoss(combatCycler.currentEntityStats, null, filteredSpells, "Web");


            // Called for its side effects only; the returned result is discarded.
            leveler.AbilityCheck(combatCycler.currentEntity, 0, "Web", 0, 1, true);

            prefab = Resources.Load("Prefabs/Spells/web_1-1") as GameObject;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // The projectile object is created at the defender's position, and startPosition
            // records the caster's position as its origin.
            GameObject spellInstance2 = Instantiate(prefab, combatCalculator.defenders[0].transform.position, Quaternion.identity);
            ProjectileController projectileController = spellInstance2.GetComponent<ProjectileController>();
            projectileController.startPosition = combatCycler.currentEntity.transform.position;
            // The sprite is scaled against a 32-unit base. For example, a spellSpriteSize of 64
            // gives a scale of 2 on x and y.
            projectileController.transform.localScale = new Vector3(projectileController.spellSpriteSize / 32, projectileController.spellSpriteSize / 32, 1);

            projectileController.myTarget = combatCalculator.defenders[0];
            projectileController.combatAbilities = this;
            projectileController.thisSpell = filteredSpells[spellNum];
            // Web_Phase3 reads lastProjectile to attach it as the web effect, or to destroy it on
            // a resist, so Phase2 must run first.
            lastProjectile = projectileController;

            // Atan2 of the y and x differences gives the heading from caster to defender. For
            // example, a defender straight above gives pi/2 radians, which is a 90 degree z
            // rotation.
            float AngleRad = Mathf.Atan2(combatCalculator.defenders[0].transform.position.y - combatCycler.currentEntity.transform.position.y, combatCalculator.defenders[0].transform.position.x - combatCycler.currentEntity.transform.position.x);
            float AngleDeg = AngleRad * (180 / Mathf.PI);
            spellInstance2.transform.Rotate(0, 0, AngleDeg);

        }

    }
    /// <summary>
    /// Resolves a web hit on combatCalculator.defenders[0] using the projectile left in
    /// lastProjectile. On success it applies a "Webbed" root with a damage-vulnerability change and
    /// a break difficulty, then runs AttemptMagic. On failure it shows "Resisted" and removes the
    /// projectile. Spell casting ends after 0.25 seconds in both cases.
    /// </summary>
    public void Web_Phase3()
    {

        List<SpellBase> filteredSpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(filteredSpells, "Web");
        // AttemptMagic is given a list holding only this spell, not the caster's full spell list.
        List<SpellBase> newSpell = new List<SpellBase>();
        newSpell.Add(filteredSpells[spellNum]);

        print("AFTER ATTACHMENT");


        EntityStats entityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();

        // Reads the caster's bonus for this spell's magic type by reflection, from a field named
        // "mod" plus m_MagicType plus "Magic". That field must exist as a public instance float,
        // because GetField returns null otherwise and the cast only unboxes a float.
        float mod = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + filteredSpells[spellNum].m_MagicType + "Magic").GetValue(combatCycler.currentEntityStats);
        // The roll compares the defender's reflex, reduced by that bonus, with the caster's toHit.
        // Big or unrootable defenders always resist, even when the roll succeeds.
        if (leveler.AbilityCheck(combatCycler.currentEntity, entityStats.reflex - mod, "Web", combatCycler.currentEntityStats.toHit, 1, false) && !entityStats.isBig && !entityStats.cannotBeRooted)
        {
            // The effective level is skill_Lvl plus bonusLevels, clamped between 1 and
            // cappedLevel. The same clamp is repeated in the lines below.
            StatChange statChange = CalculateStatChanges((int)Mathf.Clamp(filteredSpells[spellNum].skill_Lvl + filteredSpells[spellNum].bonusLevels, 1, filteredSpells[spellNum].cappedLevel), "Webbed", "buff_null_1-1", "rooted", combatCalculator.defenders[0], 999, 1, 999, 0f, "debuff_effect_1-1", true, true, false);
            statChange.SB.effectName = "rooted";
            statChange.SB.statTimer = 999;
            // Lowers vulnerabilityToDmg by (1 + (level - 1) * 3) times totalSPI / 10. For example,
            // level 3 with 20 spirit gives (1 + 6) * 2 = 14, and the defender's reflex is then
            // added back.
            statChange.SB.vulnerabilityToDmg -= (1 + ((Mathf.Clamp(filteredSpells[spellNum].skill_Lvl + filteredSpells[spellNum].bonusLevels, 1, filteredSpells[spellNum].cappedLevel) - 1) * 3)) * (combatCycler.currentEntityStats.totalSPI / 10);
            statChange.SB.vulnerabilityToDmg += entityStats.reflex;
            // The projectile object becomes the stat change's effect, so the web visual stays tied
            // to the root instead of being destroyed here.
            statChange.effect = lastProjectile.gameObject;
            // Break difficulty scales linearly with level. For example, level 3 with a
            // breakEffectMod of 2 gives 6.
            statChange.SB.difficultyToBreak = Mathf.Clamp(filteredSpells[spellNum].skill_Lvl + filteredSpells[spellNum].bonusLevels, 1, filteredSpells[spellNum].cappedLevel) * filteredSpells[spellNum].breakEffectMod;
            combatCalculator.AttemptMagic(newSpell, false, "Acid", false, 1, false, false, 0, combatCalculator.defenders.Count, true);
        }
        else
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", entityStats.gameObject.transform, Vector3.zero, 1, 1, Color.white, Color.black, true, false, 0.375f, false, 0, true));
            // On a resist nothing else holds the projectile, so it is destroyed here.
            Destroy(lastProjectile.gameObject);
        }

        StartCoroutine(EndSpellCasting(0.25f, true));

    }

    /// <summary>
    /// Instant buff with no targeting step. It adds the ability's damage multiplier to
    /// combatCalculator.spellBonusMult, turns on splash damage with splashMod equal to the clamped
    /// level, charges MP, flashes the caster's outline magenta and marks the ability used.
    /// </summary>
    private void Cascade()
    {
        executingAbilityOrSpell = true;
        List<AbilityBase> filteredAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats entityStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(filteredAbilities, "Cascade");

        // The bonus is dmgMult plus 0.01 for each level above 1. For example, dmgMult 0.2 at level
        // 5 adds 0.24. It is added with +=, so it stacks with whatever spellBonusMult already
        // holds.
        combatCalculator.spellBonusMult += (filteredAbilities[abilityNum].dmgMult + ((Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel) - 1) * 0.01f));
        CalculateMPLoss(combatCycler.currentEntityStats, filteredAbilities, null, "Cascade");
        quickSlotButton.buttonIsPressed = false;
        // Released at once, because no target or tile selection follows.
        combatCycler.abilityInProgress = false;

        StartCoroutine(ActivateOutlineFlash(0, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1, 0, 1, 1), 10, 1, 0.01f, false, true, 3, 1, 0.35f));

        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[10], 1 * Tracker.ST.settingsController.masterSoundVolume);


        combatCalculator.splashDamage = true;
        splashMod = Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel);
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Cascade", 0, 1, true);

        combatCycler.usedAbilities.Add("Cascade");
        // Setting moved and usedThisTurn stops the ability from being used again this turn.
        combatCycler.moved = true;
        filteredAbilities[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }

    /// <summary>
    /// Instant buff that adds the same level-scaled multiplier as Cascade to spellBonusMult. It
    /// also outlines every living hero and adds each one to protectedEntities. Finally it sets
    /// preventAlliedDamage on the calculator, charges MP and marks the ability used.
    /// </summary>
    private void ArcaneFlow()
    {
        executingAbilityOrSpell = true;
        List<AbilityBase> filteredAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats entityStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(filteredAbilities, "ArcaneFlow");

        combatCalculator.spellBonusMult += (filteredAbilities[abilityNum].dmgMult + ((Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel) - 1) * 0.01f));
        CalculateMPLoss(combatCycler.currentEntityStats, filteredAbilities, null, "ArcaneFlow");
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;

        for (int i = 0; i < combatCycler.heroesList.Count; i++)
        {
            CombatController combatController = combatCycler.heroesList[i].GetComponent<CombatController>();
            // Dead heroes are neither flashed nor added to protectedEntities.
            if (!combatController.isDead)
            {
                StartCoroutine(ActivateOutlineFlash(0, combatController, combatController.entityController.outlinerSpriteRenderer, new Color(1, 0, 1, 1), 10, 1, 0.01f, false, true, 3, 1, 0.35f));
                // protectedEntities is not cleared here, so entries from earlier calls stay
                // alongside the new ones.
                protectedEntities.Add(combatCycler.heroesList[i].gameObject);
            }
        }

        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[10], 1 * Tracker.ST.settingsController.masterSoundVolume);

        combatCalculator.preventAlliedDamage = true;
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ArcaneFlow", 0, 1, true);

        combatCycler.usedAbilities.Add("ArcaneFlow");
        combatCycler.moved = true;
        filteredAbilities[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    #region ArcaneUndertow
    /// <summary>
    /// First step of Arcane Undertow. It switches the cycler into tile selection and shows enemy
    /// positions. ArcaneUndertow_Phase2 then reads the chosen spot from combatCycler.releasedPos.
    /// </summary>
    private void ArcaneUndertow()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;

        ShowEnemyPositions(true);
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        print("PREPARING TO DROP an ArcaneUndertow!");
        combatCycler.abilityActionText = "Select a Location";
    }

    /// <summary>
    /// Places the Undertow slow ward on the selected tile. It first ends any existing ward whose
    /// type text contains "SlowWards_3", so a new cast replaces the old one. It then spawns two
    /// copies of the ward prefab: the first is kept as the ward's object, and the second floats
    /// upward and fades.
    /// </summary>
    private void ArcaneUndertow_Phase2()
    {
        for (int i = 0; i < Tracker.ST.wardMasterController.wardControllers.Count; i++)
        {
            if (Tracker.ST.wardMasterController.wardControllers[i].m_WardType.ToString().Contains("SlowWards_3"))
            {
                // A ward is ended by setting its time limit to zero and cycling it down straight
                // away.
                Tracker.ST.wardMasterController.wardControllers[i].timeLimit = 0;
                Tracker.ST.wardMasterController.wardControllers[i].CycleDown();
            }
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        List<AbilityBase> filteredAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(filteredAbilities, "ArcaneUndertow");

        combatCycler.currentEntityController.InitiateMagicAnimation();
        // releasedPos is the position chosen during the selection step.
        Vector3 rayCenter = combatCycler.releasedPos;


        prefab = Resources.Load("Prefabs/Spells/ward_arcane_undertow_1-1") as GameObject;
        GameObject spellInstance1 = Instantiate(prefab, rayCenter, Quaternion.identity);
        GameObject spellInstance2 = Instantiate(prefab, rayCenter, Quaternion.identity);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[46], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // The ward is created under wardHolder with the "Slow" type and is tied to this ability's
        // data.
        WardController wardController = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "Slow", 9901, 3, rayCenter, true, null, filteredAbilities[abilityNum]);
        wardController.defenseAmount = 1;
        wardController.affectsAllies = true;
        wardController.effectIsStatChange = true;
        wardController.wardObject = spellInstance1;
        wardController.caster = combatCycler.currentEntity;
        // Same duration formula as Repel's debuff: one turn plus the leveling curve of the clamped
        // skill level.
        wardController.timeLimit = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel), 1, 9999);



        // Checks every combat controller against the wards, so units already standing on the tile
        // are affected immediately instead of only when they next move.
        for (int i = 0; i < combatCycler.allCombatController.Count; i++)
        {
            combatCycler.CheckForWardInteraction(combatCycler.allCombatController[i].entityController);
        }
        FadeToNothing fadeToNothingScript = spellInstance2.transform.GetChild(0).GetChild(0).GetComponent<FadeToNothing>();
        SpriteRenderer spriteRenderer = spellInstance2.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
        // Sorting order grows as the sprite's y falls, so lower sprites draw in front. For
        // example, y = 1.2 gives (3.8 * 100) + 75 = 455.
        spriteRenderer.sortingOrder = Mathf.RoundToInt(((-(spellInstance2.transform.GetChild(0).GetChild(0).transform.position.y) + 5) * 100) + 75);
        spriteRenderer.sortingLayerName = "Characters";

        fadeToNothingScript.fadeSpeed = 1;
        fadeToNothingScript.minimumFade = 0;
        // With destroyOnFade set, the grandchild destroys itself when its fade finishes.
        // ArcaneUndertow_Phase3 waits for exactly that.
        fadeToNothingScript.destroyOnFade = true;

        StartCoroutine(ArcaneUndertow_Phase3(spellInstance2.transform, spellInstance2.transform.GetChild(0).GetChild(0).gameObject));
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        CalculateMPLoss(combatCycler.currentEntityStats, filteredAbilities, null, "ArcaneUndertow");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ArcaneUndertow", 0, 1, true);

        print("Tried phase 2");//Arcane Undertow
    }

    /// <summary>
    /// Moves the floating copy up by 0.01 units every 0.01 seconds until the faded grandchild is
    /// gone. Unity reports a destroyed object as null, which ends the loop. It then destroys that
    /// grandchild's parent and ends spell casting.
    /// </summary>
    private IEnumerator ArcaneUndertow_Phase3(Transform spellInstance2T, GameObject fadeTester)
    {
        Vector3 offsetAmount = new Vector3(0, 0.01f, 0);

        // The parent is captured before the loop, because once fadeTester is destroyed its
        // transform can no longer be read.
        GameObject floatingSpellParentObj = fadeTester.transform.parent.gameObject;
        while (fadeTester != null)
        {
            spellInstance2T.position += offsetAmount;
            yield return new WaitForSeconds(0.01f);
        }

        Destroy(floatingSpellParentObj);

        StartCoroutine(EndSpellCasting(0, true));
    }
    #endregion
    #region ArcaneEddy
    /// <summary>
    /// First step of Arcane Eddy, and the same tile-selection setup as ArcaneUndertow.
    /// ArcaneEddy_Phase2 reads the chosen position from releasedPos.
    /// </summary>
    private void ArcaneEddy()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;

        ShowEnemyPositions(true);
        combatCycler.waitingForResponse = true;
        combatCycler.selectTilePosition = true;
        print("PREPARING TO DROP an Arcane Eddy!");
        combatCycler.abilityActionText = "Select a Location";
    }

    /// <summary>
    /// Ends every ward whose type is exactly "ResistMagic", then creates two new ones with the same
    /// duration. One ward at the selected tile lowers magic resistance by 1, and another at the
    /// caster's own position raises it by 1. Each prefab is spawned twice, giving a kept ward
    /// object and a floating copy that fades.
    /// </summary>
    private void ArcaneEddy_Phase2()
    {
        for (int i = 0; i < Tracker.ST.wardMasterController.wardControllers.Count; i++)
        {
            // This needs an exact match, unlike the substring test in ArcaneUndertow_Phase2, so
            // only wards whose type text is exactly "ResistMagic" are ended.
            if (Tracker.ST.wardMasterController.wardControllers[i].m_WardType.ToString() == "ResistMagic")
            {
                Tracker.ST.wardMasterController.wardControllers[i].timeLimit = 0;
                Tracker.ST.wardMasterController.wardControllers[i].CycleDown();
            }
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;

        List<AbilityBase> filteredAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(filteredAbilities, "ArcaneEddy");

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Vector3 rayCenter = combatCycler.releasedPos;


        prefab = Resources.Load("Prefabs/Spells/ward_arcane_eddy_2_1-1") as GameObject;
        GameObject spellInstance1 = Instantiate(prefab, rayCenter, Quaternion.identity);
        GameObject spellInstance2 = Instantiate(prefab, rayCenter, Quaternion.identity);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[43], 1 * Tracker.ST.settingsController.masterSoundVolume);

        WardController wardController = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "ResistMagic", 1, 3, rayCenter, true, null, filteredAbilities[abilityNum]);
        // The Neg and Pos names tell the two ResistMagic wards apart, since they share a type.
        wardController.name = "ResistMagicWards_3_Neg";
        wardController.defenseAmount = -1;
        wardController.affectsAllies = true;
        wardController.effectIsStatChange = true;
        wardController.wardObject = spellInstance1;
        wardController.caster = combatCycler.currentEntity;
        wardController.timeLimit = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel), 1, 9999);


        #region POS MAGIC SIDE

        prefab = Resources.Load("Prefabs/Spells/ward_arcane_eddy_1_1-1") as GameObject;
        // The positive side is centred on the caster's current position, not on the selected tile.
        GameObject spellInstance3 = Instantiate(prefab, combatCycler.currentEntity.transform.position, Quaternion.identity);
        GameObject spellInstance4 = Instantiate(prefab, combatCycler.currentEntity.transform.position, Quaternion.identity);

        WardController wardController2 = Tracker.ST.wardMasterController.CreateWard(Tracker.ST.wardMasterController.wardHolder.gameObject, "ResistMagic", 1, 3, combatCycler.currentEntity.transform.position, true, null, filteredAbilities[abilityNum]);
        wardController2.name = "ResistMagicWards_3_Pos";
        wardController2.defenseAmount = 1;
        wardController2.affectsAllies = true;
        wardController2.effectIsStatChange = true;
        wardController2.wardObject = spellInstance3;
        wardController2.caster = combatCycler.currentEntity;
        wardController2.timeLimit = 1 + GF.GetLevelingCurve(1.25f, (int)Mathf.Clamp(filteredAbilities[abilityNum].skill_Lvl, 1, filteredAbilities[abilityNum].cappedLevel), 1, 9999);


        #endregion

        // Units already standing inside either new ward pick up its effect straight away.
        for (int i = 0; i < combatCycler.allCombatController.Count; i++)
        {
            combatCycler.CheckForWardInteraction(combatCycler.allCombatController[i].entityController);
        }
        // Assumes both floating copies have at least three children, because GetChild throws for
        // an index that does not exist.
        for (int i = 0; i < 3; i++)
        {
            FadeToNothing fadeToNothingScript = spellInstance2.transform.GetChild(i).GetComponent<FadeToNothing>();
            FadeToNothing fadeToNothingScript2 = spellInstance4.transform.GetChild(i).GetComponent<FadeToNothing>();
            SpriteRenderer spriteRenderer = spellInstance2.transform.GetChild(i).GetComponent<SpriteRenderer>();
            SpriteRenderer spriteRenderer2 = spellInstance4.transform.GetChild(i).GetComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = Mathf.RoundToInt(((-(spellInstance2.transform.GetChild(i).transform.position.y) + 5) * 100) + 75);
            spriteRenderer2.sortingOrder = Mathf.RoundToInt(((-(spellInstance4.transform.GetChild(i).transform.position.y) + 5) * 100) + 75);
            spriteRenderer.sortingLayerName = "Characters";
            spriteRenderer2.sortingLayerName = "Characters";

            fadeToNothingScript.fadeSpeed = 1;
            fadeToNothingScript2.fadeSpeed = 1;
            fadeToNothingScript.minimumFade = 0;
            fadeToNothingScript2.minimumFade = 0;
            fadeToNothingScript.destroyOnFade = true;
            fadeToNothingScript2.destroyOnFade = true;
        }


        // Only child 0 of each floating copy is passed as the tester whose destruction ends the
        // rising motion.
        StartCoroutine(ArcaneEddy_Phase3(spellInstance2.transform, spellInstance2.transform.GetChild(0).gameObject, spellInstance4.transform, spellInstance4.transform.GetChild(0).gameObject));
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        CalculateMPLoss(combatCycler.currentEntityStats, filteredAbilities, null, "ArcaneEddy");
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "ArcaneEddy", 0, 1, true);

        print("Tried phase 2");//Arcane Eddy
    }

    /// <summary>
    /// Raises both floating copies together by 0.01 units every 0.01 seconds. The loop ends once
    /// the first copy's tester has been destroyed by its fade, and the second tester is not
    /// checked. Both parent objects are then destroyed and spell casting ends.
    /// </summary>
    private IEnumerator ArcaneEddy_Phase3(Transform spellInstance2T, GameObject fadeTester, Transform spellInstance4T, GameObject fadeTester2)
    {
        Vector3 offsetAmount = new Vector3(0, 0.01f, 0);

        GameObject floatingSpellParentObj = fadeTester.transform.parent.gameObject;
        GameObject floatingSpellParentObj2 = fadeTester2.transform.parent.gameObject;
        while (fadeTester != null)
        {
            spellInstance2T.position += offsetAmount;
            spellInstance4T.position += offsetAmount;
            yield return new WaitForSeconds(0.01f);
        }

        Destroy(floatingSpellParentObj);
        Destroy(floatingSpellParentObj2);
        StartCoroutine(EndSpellCasting(0, true));
    }
    #endregion






    /// <summary>
    /// First step of Analyze. It shows attack options in casting mode, with targetAllied set to
    /// false, and loads the spell's range. It then draws a green range ring around the caster and
    /// hides the inner ring.
    /// </summary>
    private void Analyze()
    {
        print("PREPARING TO Analyze!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> filteredSpells = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int spellNum = Parser.GetSpellNum(filteredSpells, "Analyze");

        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true);
        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = false;


        combatCycler.tempMinRange = filteredSpells[spellNum].minRange;
        combatCycler.tempMaxRange = filteredSpells[spellNum].maxRange;
        // The ring radius is maxRange plus 0.89. For example, a max range of 3 draws a 3.89 ring
        // with an alpha of 38/255.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMaxRange + 0.89f, new Color(0, 1, 0, 38f / 255f));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

    }

    #endregion

}
