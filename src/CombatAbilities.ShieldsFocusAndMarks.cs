/*
 * Runs a set of combat abilities for the entity whose turn combatCycler holds. These include a
 * pull that draws heroes next to the caster, a resistance debuff on every enemy, a shield buff on
 * an ally, self buffs, trading a temporary effect for a life or mana gain, a damage mark, and
 * setup for two attack shots. Targeted abilities run in two steps: the first method clears
 * highlights, sets combatCycler flags and shows the choices, and the matching _Phase2 method acts
 * on combatCalculator.defenders[0] once a target is picked. Most finished abilities charge mana
 * through CalculateMPLoss, call leveler.AbilityCheck, set usedThisTurn, and end through
 * ResetButtonOnDelay or EndSpellCasting. Most effect sizes scale with skill_Lvl clamped to the
 * range 1 to cappedLevel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Coroutine for the pull. It plays a one-second attack animation, then drops heroes that
    /// resist knockback or fail a willpower check. Each hero left, unless a status effect holds it,
    /// is moved to the free tile nearest to it among the tiles found from the caster's position.
    /// The coroutine then waits until no combat controller is moving before it ends the cast.
    /// </summary>
    public IEnumerator DrawForth_Phase2()
    {
        List<AbilityBase> myAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EnableEntityBuffers(true, true, false);
        // The caster's mana is charged before any hero is tested, so the cost is paid even if
        // every hero resists.
        CalculateMPLoss(combatCycler.currentEntityStats, myAbilitiesList, null, "DrawForth"); //Calc for AI Spell mana
        combatCycler.currentEntityController.attackPosition = new Vector3(1000f, 1000f, -1f);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        // Volume scales with the master sound setting. The same pattern is used for every sound in
        // this class.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[5], 1f * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(1f);
        combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);
        List<GameObject> myTargets = new List<GameObject>();
        // Copies heroesList into a new list, so the removals below never change the cycler's own
        // hero list.
        myTargets.AddRange(combatCycler.heroesList);
        List<Vector3> targetTiles = new List<Vector3>();
        // Walks backwards so that RemoveAt(h) does not shift entries that have not been visited
        // yet. Heroes with resistKnockback are removed without a roll. Any other hero stays only
        // if AbilityCheck against its willpower returns true.
        for (int h = myTargets.Count - 1; h > -1; h--)
       {
            EntityStats enemyStats = myTargets[h].GetComponent<EntityStats>();
            if (enemyStats.resistKnockback)
            {
                myTargets.RemoveAt(h);
            }
            else if (leveler.AbilityCheck(combatCycler.currentEntity, enemyStats.willpower, "DrawForth", 0f, 1f, true) == false)
            {
                myTargets.RemoveAt(h);
            }
        }
        List<GameObject> myHighlights = new List<GameObject>();
        GameObject highlighter = Resources.Load("Prefabs/Highlighters/path_blocker1") as GameObject;
        // Every hero left gets its controller enabled with a move limit of 1, including heroes
        // that the status test below then skips.
        for (int h = 0; h < myTargets.Count; h++)
        {
            EntityStats enemyStats = myTargets[h].GetComponent<EntityStats>();
            CombatController enemyCC = myTargets[h].GetComponent<CombatController>();
            enemyCC.enabled = true;
            enemyCC.moveLimit = 1;
            bool skipEntity = false;
            //Prevents Stunned, Constricted, Rooted and Frozen Entities from drawing.
            for(int sC = 0; sC < enemyStats.statChange.Count; sC++)
            {
                // The scan does not stop at the first match, and any match skips the hero. The
                // name tests are case-sensitive substring matches, so only lowercase "stunned",
                // "rooted" and "constricted" count, plus any effect with a frozen value above
                // zero.
                if (enemyStats.statChange[sC].SB.effectName.Contains("stunned") || enemyStats.statChange[sC].SB.effectName.Contains("rooted") || enemyStats.statChange[sC].SB.effectName.Contains("constricted") || enemyStats.statChange[sC].SB.frozen > 0f)
                {
                    skipEntity = true;
                }
            }
            if (!skipEntity)
            {
                // Free tiles are rebuilt for each hero because heroes moved earlier have only
                // started walking. Their reserved destinations are removed from the list below.
                combatCycler.potentialTiles.Clear();
                combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEC.moveMask, true);
                //Z-axis fix
                for (int k = 0; k < combatCycler.potentialTiles.Count; k++)
                {
                    // The z value is forced to -1 so that List.Remove, which compares exact
                    // Vector3 values, can match the destinations stored in targetTiles, which also
                    // use z = -1.
                    combatCycler.potentialTiles[k] = new Vector3(combatCycler.potentialTiles[k].x, combatCycler.potentialTiles[k].y, -1f);
                }
                //Eliminate tiles that are the waypoint location for other targets
                for (int r = 0; r < targetTiles.Count; r++)
                {
                    print("Removing: " + targetTiles[r].ToString());
                    combatCycler.potentialTiles.Remove(targetTiles[r]);
                }
                for(int i = 0; i < combatCycler.potentialTiles.Count; i++)
                {
                    print("Remaining: " + combatCycler.potentialTiles[i].ToString());
                }
                // Picks, from the remaining free tiles, the one closest to this hero, so each hero
                // moves the shortest distance toward the caster.
                combatCycler.chosenTile = combatCalculator.GetClosestTile(enemyCC.transform.position, combatCycler.potentialTiles);
                print("Chosen Tile for: " + myTargets[h].name + ": " + combatCycler.chosenTile);
                // Buffers are switched and this hero's own buffer is hidden before EnterField,
                // then all buffers are disabled again after the destination is recorded.
                EnableEntityBuffers(false, true, false);
                enemyStats.myBuffer.SetActive(false);
                enemyCC.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);
                // Takes the last movementList entry as the final destination and forces its z to
                // -1 to match the tile list. If EnterField queued no movement, the hero's current
                // position, rounded to whole numbers, is reserved instead.
                if (enemyCC.movementList.Count > 0)
                {
                    Vector3 movementTile = (Vector3)enemyCC.movementList[enemyCC.movementList.Count - 1];
                    movementTile[2] = -1f;
                    targetTiles.Add(movementTile);
                }
                else
                {
                    targetTiles.Add(Vector3Int.RoundToInt(enemyCC.transform.position));
                }
                // A marker is placed on each reserved destination. The markers are destroyed right
                // after the loop, before the frame waits below.
                GameObject highlightee = Instantiate(highlighter, targetTiles[targetTiles.Count - 1], Quaternion.identity);
                myHighlights.Add(highlightee);
                DisableAllEntityBuffers(false);
                combatCycler.currentEntityController.positionIteration = 0;
                // One DisableAfterMove coroutine is started for each hero that was moved.
                StartCoroutine(DisableAfterMove(enemyCC));
            }
        }
        for(int i = myHighlights.Count-1; i > -1; i--)
        {
            Destroy(myHighlights[i]);
        }
        // The three end-of-frame waits let the moves started above run for a few frames before
        // isMoving is first polled.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Polls every 0.01 seconds over all combat controllers, not only the pulled heroes. It
        // ends only when a full pass finds no controller with isMoving set.
        bool stillMoving = true;
        while (stillMoving)
        {
            stillMoving = false;
            for (int k = 0; k < combatCycler.allCombatController.Count; k++)
            {
                if (combatCycler.allCombatController[k].isMoving)
                {
                    print(combatCycler.allCombatController[k].name + "is still moving DrawForth");
                    stillMoving = true;
                }
            }
            yield return new WaitForSeconds(.01f);
        }
        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        combatCalculator.defenders.Clear();
        yield return new WaitForSeconds(0.1f);
        // Turns stance back on for every hero that passed the roll, including those skipped
        // because of a status effect.
        for (int q = 0; q < myTargets.Count; q++)
        {
            myTargets[q].GetComponent<CombatController>().ToggleStanceOn();
        }
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.waitingForResponse = false;
        combatCycler.abilityInProgress = false;
        // Two EndSpellCasting calls are queued, the one with false at 0.25 seconds and the one
        // with true at 0.30 seconds, so they fire in that order.
        StartCoroutine(EndSpellCasting(0.25f, false));
        StartCoroutine(EndSpellCasting(0.30f, true));
    }
    /// <summary>
    /// Entry point for Dismay. It marks an ability as executing and hands the work to the
    /// coroutine.
    /// </summary>
    void Dismay()
    {
        executingAbilityOrSpell = true;
        StartCoroutine(Dismay_Phase2());
    }
    IEnumerator Dismay_Phase2()
    {
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        List<AbilityBase> myAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats myEntityStats = combatCycler.currentEntityStats;
        int spellNum = Parser.GetAbilityNum(myAbilitiesList, "Dismay");

        float instrumentBonus = 0f;
        EntityStats myStats = combatCycler.currentEntityStats;
        // The instrument bonus is 1 only if the trinket's identified name contains "Trumpet", and
        // 0 otherwise.
        if (combatCycler.currentEntityController.entityStats._ItemTrinket.GetComponent<ItemHolder>().itemBase.identifiedName.Contains("Trumpet"))
        {
            instrumentBonus = 1f;
        }
        // The mana drained from each enemy is (5 + (level - 1)) multiplied by (1 + bonus / 10).
        // For example, level 3 with a Trumpet gives 7 × 1.1 = 7.7, which rounds to 8 when applied.
        float amtLoss = (5f + ((Mathf.Clamp(myAbilitiesList[spellNum].skill_Lvl, 1f, myAbilitiesList[spellNum].cappedLevel) - 1f) * 1f)) * (1+instrumentBonus/10f);
        // Each resistance drops by 5 + (level - 1) plus 10 for a Trumpet. For example, level 3
        // with a Trumpet gives 7 + 10 = 17, and without one gives 7.
        float percentLoss = (5f + ((Mathf.Clamp(myAbilitiesList[spellNum].skill_Lvl, 1f, myAbilitiesList[spellNum].cappedLevel) - 1f) * 1f))+ (instrumentBonus * 10f);
        float perDefLoss = Mathf.Floor(Mathf.Clamp(myAbilitiesList[spellNum].skill_Lvl, 1f, myAbilitiesList[spellNum].cappedLevel) / 2f);
        float perDefIncr = Mathf.Floor(Mathf.Clamp(myAbilitiesList[spellNum].skill_Lvl, 1f, myAbilitiesList[spellNum].cappedLevel) / 2f);
        int statsNum = 1;
        // Bonus duration from the caster's Music skill level, passed through GF.GetLevelingCurve
        // with base 1.1. It is added to the debuff timer below.
        float musicCurve = GF.GetLevelingCurve(1.1f, (int)(statsNum * Parser.GetSkillLvl(myStats, myStats.skillsHolder.mySkills, "Music")), 1, 9999);
        print("Music Bonus:" + musicCurve);
        combatCycler.currentEntityController.TurnOffAllAnimations();
        combatCycler.currentEntityController.ToggleStanceOff();
        combatCycler.currentEntityController.InitialTaunt();
        yield return new WaitForSeconds(0.5f);
        // Every entry in enemiesList is hit with no resistance roll. Each enemy loses mana, shows
        // the amount in a popup, gets the debuff and flashes red.
        for (int i = 0; i < combatCycler.enemiesList.Count; i++)
        {
            GF.CalcualteMPLoss(combatCycler.enemiesList[i].GetComponent<EntityStats>(), Mathf.RoundToInt(amtLoss));
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("-" + Mathf.RoundToInt(amtLoss).ToString(), combatCycler.enemiesList[i].transform,
                            Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true, false, 0f, false, 0, true));
            // CalculateStatChanges creates the debuff, and its SB is then changed in place. All
            // sixteen resistance modifiers are lowered by the same percentLoss.
            StatChange myStatChange = CalculateStatChanges(1, "DismayDamage", "debuff_allRes", "nullNum", combatCycler.enemiesList[i], 0f, -9999f, 9999f, 0f, "debuff_effect_1-1", false, true, true);
            myStatChange.SB.modResistSlashing -= percentLoss;
            myStatChange.SB.modResistPiercing -= percentLoss;
            myStatChange.SB.modResistBlunt -= percentLoss;
            myStatChange.SB.modResistPhysical -= percentLoss;
            myStatChange.SB.modResistFear -= percentLoss;
            myStatChange.SB.modResistMind -= percentLoss;
            myStatChange.SB.modResistMagic -= percentLoss;
            myStatChange.SB.modResistEarth -= percentLoss;
            myStatChange.SB.modResistFire -= percentLoss;
            myStatChange.SB.modResistIce -= percentLoss;
            myStatChange.SB.modResistShock -= percentLoss;
            myStatChange.SB.modResistAcid -= percentLoss;
            myStatChange.SB.modResistPoison -= percentLoss;
            myStatChange.SB.modResistHoly -= percentLoss;
            myStatChange.SB.modResistEvil -= percentLoss;
            myStatChange.SB.modResistAlteration -= percentLoss;
            // The duration is 1, plus 1 with a Trumpet, plus the Music curve value.
            myStatChange.SB.statTimer = 1f + instrumentBonus + musicCurve;
            CombatController enemyController = combatCycler.enemiesList[i].GetComponent<CombatController>();
            StartCoroutine(ActivateOutlineFlash(0f, enemyController, enemyController.entityController.outlinerSpriteRenderer, new Color(1f, 0f, 0f, 1f),
            10f, 1f, .01f, false, true, 3f, 1f, 0.35f));
        }
        // The caster's own mana cost is charged once, after every enemy has been processed.
        CalculateMPLoss(combatCycler.currentEntityStats, myAbilitiesList, null, "Dismay"); //Calc for AI Spell mana
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.musicSounds[3], 1f * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(0.5f);
        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        print("Dismay!");
        // The result of AbilityCheck is not used here, and Dismay never rolls against the targets.
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Dismay", 0f, 1f, true);
        myAbilitiesList[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.25f));
    }
    /// <summary>
    /// Targeting step for ManaShield. It shows allied entities and waits for an allied pick. For
    /// casters in enemiesList, or summoned by a hero, it calls SubForMouseButtonDown on the already
    /// chosen currentTarget so the turn goes on without player input.
    /// </summary>
    void ManaShield()
    {
        print("PREPARING TO ManaShield!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        combatCycler.waitingForResponse = true; combatCycler.targetAllied = true; //ShowAttackOptions Variables
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
            combatCycler.currentTarget.GetComponent<EntityStats>();
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }
    /// <summary>
    /// Needs combatCalculator.defenders[0] to be set by the targeting step.
    /// </summary>
    void ManaShield_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        CombatController defenderCC = combatCalculator.defenders[0].GetComponent<CombatController>();
        ItemBase defenderWeapon = defenderCC.weaponIB;
        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);
        // EndSpellCasting is queued for 1.25 seconds before the buff is built. The rest of this
        // method runs in the same frame, so the buff exists before that delay ends.
        StartCoroutine(EndSpellCasting(1.25f, true));
        print("Perparing to enchant with ManaShield!");
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int spellNum = Parser.GetAbilityNum(abilityBase, "ManaShield");

        float baseLifeGained = 10f;
        // The shield amount is ceil((10 + 10 × (level - 1)) × totalSPI / 10). For example, level 3
        // with totalSPI 12 gives 30 × 1.2 = 36.
        float lifeMod = (10f * ((Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) - 1f)));
        float totalLifeGained = Mathf.Ceil((baseLifeGained + lifeMod) * (combatCycler.currentEntityStats.totalSPI / 10f));
        StatChange mshieldBuff = CalculateStatChanges((int)Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel), "ManaShield", "buff_null", "modManaShield", combatCalculator.defenders[0], Mathf.RoundToInt(totalLifeGained), 1f, 9999f, 0f, "buff_effect_1-1", false, false, true);
        // The shield lasts 3 plus the caster's modTransmutationMagic.
        mshieldBuff.SB.statTimer = 3f + combatCycler.currentEntityStats.modTransmutationMagic;
        // The outliner is stored on the buff, and the same purple is set on its SB, so the outline
        // is kept together with the effect.
        GameObject outliner = CreateEntityOutliner(defenderCC, new Color(.25f, 0f, 1f, 1f));
        mshieldBuff.outliner = outliner;
        Tracker.ST.spellDetails.SetOutlinerSBColors(mshieldBuff.SB, new Color(.25f, 0f, 1f, 1f));
        // Unlike the other abilities here, this check passes the caster's toHit value.
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "ManaShield", combatCycler.currentEntityStats.toHit, 1f, true);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "ManaShield"); //Calc for AI Spell mana
        print("CASTING Mana Shield!");
    }
    /// <summary>
    /// Instant self buff. It is refused when the weapon class in equipment slot 3 is "Bow". Refusal
    /// resets the button and mods, shows a popup, charges no mana and does not mark the ability
    /// used.
    /// </summary>
    void Parry()
    {
        if (combatCycler.currentEntityController.entityStats.myWornEquipmentIB[3].m_WeaponClass.ToString() == "Bow")
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Cannot use with a Bow", combatCycler.currentEntity.transform,
                                                                Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true, false, 0f, false, 0, true));
            return;
        }
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats myStats = combatCycler.currentEntityStats;
        int spellNum = Parser.GetAbilityNum(abilityBase, "Parry");
        // The defence bonus is weaponSkill plus twice the clamped level, with no minus one. For
        // example, weaponSkill 10 at level 4 gives 18.
        float baseDef = (myStats.weaponSkill) + (Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) * 2f);
        // Applied to the caster for a single timer tick.
        StatChange buffStatChange = CalculateStatChanges(1, "Parry", "buff_null", "modParry", combatCycler.currentEntity, baseDef, -100f, 100f, 0f, "buff_effect_1-1", false, true, true);
        buffStatChange.SB.statTimer = 1f;
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Parry"); //Calc for AI Spell mana
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1f, 0.8f, 0f, 1f),
        10f, 1f, .01f, false, true, 3f, 1f, 0.35f));
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[16], 1f * Tracker.ST.settingsController.masterSoundVolume); //Magic Hit
        print("Parry!");
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Parry", 0f, 1f, true);
        // Recording the ability in usedAbilities and setting moved mark the turn as having acted,
        // while the skip button stays available.
        combatCycler.usedAbilities.Add("Parry");
        combatCycler.moved = true;
        abilityBase[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(EndSpellCasting(1f, true));
    }
    /// <summary>
    /// Instant self buff. It raises the shared spellBonusMult on combatCalculator instead of
    /// creating a StatChange.
    /// </summary>
    void Focus()
    {
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats myStats = combatCycler.currentEntityStats;
        int spellNum = Parser.GetAbilityNum(abilityBase, "Focus");
        // Adds dmgMult + (level - 1) × 0.01 to any bonus already there. For example, dmgMult 0.2
        // at level 5 adds 0.24. Nothing in this method resets it.
        combatCalculator.spellBonusMult += abilityBase[spellNum].dmgMult + ((Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) - 1f) * 0.01f);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Focus"); //Calc for AI Spell mana
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1f, 0f, 1f, 1f),
10f, 1f, .01f, false, true, 3f, 1f, 0.35f));
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[10], 1f * Tracker.ST.settingsController.masterSoundVolume); //Magic Hit
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Focus", 0f, 1f, true);
        combatCycler.usedAbilities.Add("Focus");
        combatCycler.moved = true;
        abilityBase[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(.5f));
    }
    /// <summary>
    /// Instant self buff. It adds timed to-hit and critical-rate changes and also changes the
    /// pending damage modifiers.
    /// </summary>
    void Pinpoint()
    {
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats myStats = combatCycler.currentEntityStats;
        int spellNum = Parser.GetAbilityNum(abilityBase, "Pinpoint");
        // The to-hit bonus is 30% of toHit plus toHit × (dmgMult + (level - 1) × 0.01). For
        // example, toHit 50, dmgMult 0.1 and level 3 give 15 + 50 × 0.12 = 21.
        float baseToHit = (myStats.toHit * .3f) + (myStats.toHit * (abilityBase[spellNum].dmgMult + ((Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) - 1) * .01f)));
        // The critical rate is 0.1 + (level - 1) × dmgMult. For example, level 3 with dmgMult 0.1
        // gives 0.3.
        float baseCritRate = .1f + ((Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) - 1) * abilityBase[spellNum].dmgMult);
        // Replaces any earlier multDamageMod with 1 + dmgMult, while addDamageMod below adds to
        // its current value.
        multDamageMod = 1f + abilityBase[spellNum].dmgMult;
        float baseExtraDam = Mathf.Ceil((myStats.defense) * abilityBase[spellNum].dmgMult);
        StatChange buffHitStatChange = CalculateStatChanges(1, "Pinpoint ToHit", "buff_toHit", "modToHit", combatCycler.currentEntity, baseToHit, -100f, 100f, 0f, "buff_effect_1-1", false, true, true);
        buffHitStatChange.SB.statTimer = 1f;
        StatChange buffCritStatChange = CalculateStatChanges(1, "Pinpoint Critial", "buff_critical", "modCriticalRate", combatCycler.currentEntity, baseCritRate, -100f, 100f, 0f, "buff_effect_1-1", false, true, true);
        buffCritStatChange.SB.statTimer = 1f;
        addDamageMod += DmgModCalc(abilityBase, spellNum);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Pinpoint"); //Calc for AI Spell mana
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer, new Color(1f, 0.8f, 0f, 1f),
10f, 1f, .01f, false, true, 3f, 1f, 0.35f));
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[9], 1f * Tracker.ST.settingsController.masterSoundVolume); //Magic Hit
        print("Pinpoint!");
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Pinpoint", 0f, 1f, true);
        combatCycler.usedAbilities.Add("Pinpoint");
        combatCycler.moved = true;
        abilityBase[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    /// <summary>
    /// Removes one temporary effect from the caster and turns it into a gain scaled by spirit. An
    /// Orb is required in equipment slot 9.
    /// </summary>
    void AbsorbEnergy()
    {
        if (combatCycler.currentEntityController.entityStats.myWornEquipmentIB[9].m_ItemType.ToString() != "Orb")
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Need an Orb", combatCycler.currentEntity.transform,
                                                                Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true, false, 0f, false, 0, true));
            return;
        }
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats myStats = combatCycler.currentEntityStats;
        int spellNum = Parser.GetAbilityNum(abilityBase, "AbsorbEnergy");
        float lifeGained = 0f;
        StatChange chosenStatChange = null;
        List<StatChange> tempStatChangeList = new List<StatChange>();
        // Collects every effect on the caster that is present, has an SB, and is not permanent.
        // Buffs and debuffs are both included.
        for(int sC = combatCycler.currentEntityStats.statChange.Count - 1; sC > -1; sC--)
        {
            if (combatCycler.currentEntityStats.statChange[sC])
            {
                if (combatCycler.currentEntityStats.statChange[sC].SB != null && combatCycler.currentEntityStats.statChange[sC].SB.permanent == false)
                {
                    tempStatChangeList.Add(combatCycler.currentEntityStats.statChange[sC]);
                }
            }
        }
        if(tempStatChangeList.Count >= 1)
        {
            // The integer Random.Range excludes its upper bound, so each candidate is equally
            // likely.
            chosenStatChange = tempStatChangeList[UnityEngine.Random.Range(0, tempStatChangeList.Count)];
        }
        // With no temporary effect, the cast is cancelled. The executing flag is cleared, the
        // button and mods are reset, and a popup explains why.
        if(chosenStatChange == null)
        {
            executingAbilityOrSpell = false;
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("No Temporary Effect", combatCycler.currentEntity.transform,
                                                                Vector3.zero, 1, 1f, new Color(1f, 0f, 0.9f, 1f), Color.black, true, false, 0f, false, 0, true));
            return;
        }
        // Undoes the chosen effect's stat changes on the caster.
        chosenStatChange.ReturnStatsToNormal();
        // The amount is (15 + skill_Lvl - 1) × totalSPI / 10, using the unclamped level. For
        // example, level 3 with totalSPI 20 gives 17 × 2 = 34. The popup shows the float as it is,
        // so fractions can appear.
        lifeGained += (15f + abilityBase[spellNum].skill_Lvl - 1f) * (combatCycler.currentEntityStats.totalSPI / 10f);
        GF.GainLifeAndMana(combatCycler.currentEntityStats, 0f, lifeGained, true, true);
        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(lifeGained.ToString(), combatCycler.currentEntityStats.transform,
                                                                 Vector3.zero, 1, 1f, new Color(0f, 1f, .75f), Color.black, true, false, 0f, true, 1, true));
        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;
        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[9], 1f * Tracker.ST.settingsController.masterSoundVolume); //Magic Hit
        print("AbsorbEnergy!");
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "AbsorbEnergy", 0f, 1f, true);
        combatCycler.usedAbilities.Add("AbsorbEnergy");
        combatCycler.moved = true;
        abilityBase[spellNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        StartCoroutine(ResetButtonOnDelay(0.5f));
    }
    /// <summary>
    /// Targeting step for Mark. It allows a range from 0 to 99 and sets bypassForEntityClick, so
    /// nearly any shown entity can be picked by clicking it.
    /// </summary>
    void Mark()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.actionInProgress = true; combatCycler.waitingForResponse = true; combatCycler.bypassForEntityClick = true;
        combatCycler.tempMinRange = 0f; combatCycler.tempMaxRange = 99f;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        print("PREPARING TO Mark!");
    }
    void Mark_Phase2()
    {
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int spellNum = Parser.GetAbilityNum(abilityBase, "Mark");
        combatCycler.usedAbilities.Add("Mark");
        EntityStats entityStats = combatCalculator.defenders[0].GetComponent<EntityStats>();
        // The mark value equals the clamped level: 1 + (level - 1). For example, level 4 gives 4.
        // It is applied to the target's extraDamage.
        float baseValue = 1f + ((Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel) - 1) * 1f);
        StatChange markStatChange = CalculateStatChanges(1, "Mark", "debuff_mark", "extraDamage", entityStats.gameObject, baseValue, 0f, 9999f, 0f, "debuff_effect_1-1", false, true, true);
        // cycleOnCaster is set on the StatChange itself, not on its SB.
        markStatChange.SB.statTimer = 1f; markStatChange.cycleOnCaster = true;
        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Mark", 0f, 1f, true);
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "Mark"); //Calc for AI Spell mana
        print("Marking!");
        combatCycler.moved = true;
        StartCoroutine(EndSpellCasting(.5f, false));
        abilityBase[spellNum].usedThisTurn = true;
        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;
        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.moved = true;
        // Quick slots are shown again only for casters that were not summoned.
        if (combatCycler.currentEntityController.summoned ==false)
        {
            combatCycler.quickSlots.SetActive(true);
        }
        combatCycler.CheckFleePosition();
    }
    /// <summary>
    /// Setup for PointBlank. It adds the clamped level to addToHitMod, adds DmgModCalc to
    /// multDamageMod, and limits the shot to a short range before showing targets.
    /// </summary>
    void PointBlank()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int spellNum = Parser.GetAbilityNum(abilityBase, "PointBlank");
        addToHitMod += Mathf.Clamp(abilityBase[spellNum].skill_Lvl, 1f, abilityBase[spellNum].cappedLevel);
        multDamageMod += DmgModCalc(abilityBase, spellNum);
        // PointBlank_Phase2 never calls leveler.AbilityCheck itself, so this flag is set instead.
        combatCycler.performAbCheckInCalc = true;
        combatCycler.attackAbilityResponse = true;
        combatCycler.attackAbility = true;
        combatCycler.tempMinRange = 0f;
        combatCycler.minRange = 0f;
        // With tiles one unit apart, 1.89 allows side neighbours (distance 1) and diagonal
        // neighbours (about 1.41) but not tiles two away (distance 2).
        combatCycler.tempMaxRange = 1.89f;
        combatCycler.maxRange = 1.89f;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        print("PointBlanking!");
    }
    /// <summary>
    /// After the target is chosen, this step only charges the caster's mana.
    /// </summary>
    void PointBlank_Phase2()
    {
        print("PointBlank Phase 2");
        executingAbilityOrSpell = true;
        List<AbilityBase> abilityBase = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int spellNum = Parser.GetAbilityNum(abilityBase, "PointBlank");
        GameObject curDefend = combatCalculator.defenders[0];
        EntityStats defenderStats = curDefend.GetComponent<EntityStats>();
        print("BEFORE ATTACHMENT");
        CalculateMPLoss(combatCycler.currentEntityStats, abilityBase, null, "PointBlank"); //Calc for AI Spell mana
        print("PointBlanking!");
    }
    /// <summary>
    /// Setup for GrievousShot. A rooted caster cannot use it. For casters in enemiesList, or
    /// summoned by a hero, RebootActions runs so they can act again.
    /// </summary>
    void GrievousShot()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton(true);
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
            {
                RebootActions();
            }
            return;
        }
        combatCycler.performAbCheckInCalc = true;
        int spellNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "GrievousShot");
        combatCycler.attackAbilityResponse = true;
        combatCycler.attackAbility = true;
        // Sets resistKnockbackTemp on the cycler before attack options are shown.
        combatCycler.resistKnockbackTemp = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        // Casters in enemiesList or summoned by a hero confirm their chosen currentTarget through
        // SubForMouseButtonDown instead of waiting for a click.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned == true)
        {
           combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
        print("I AM Grievousing!");
    }
}
