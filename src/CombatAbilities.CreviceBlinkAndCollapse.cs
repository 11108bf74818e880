/*
 * Implements several spells as phased flows driven by shared combat state. A setup method
 * highlights tiles or targets and sets combatCycler flags so the next click is taken as a target.
 * A Phase2 method checks the chosen point and either starts a Phase3 coroutine or, for Collapse,
 * spawns a projectile that is told to invoke Collapse_Phase3. The later phase fills
 * combatCalculator's attackers and defenders lists, calls AttemptMagic and CalculateMPLoss, and
 * may attach a StatChange buff or debuff. Each phase finds its SpellBase in the caster's skill
 * list by name and reads the matching mod...Magic bonus by reflection. The fields addDamageMod,
 * multDamageMod, prefab and executingAbilityOrSpell carry state between phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public partial class CombatAbilities : MonoBehaviour
{
    #region SPELLS

    #region DIRT

    //CREVICE
    public IEnumerator Crevice_Phase3(Vector3 mousePosXY)
    {
        // Coroutine that opens the crevice at the clicked point. The sound volume is scaled by the
        // master volume, so a master volume of 0.6 plays this clip at 0.3.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Crevice");
        // The field name is built from the spell's magic type: a type whose ToString is "X" reads
        // the field "modXMagic". The stats class must declare a public instance field with exactly
        // that name, or GetField returns null. The value is added to addDamageMod, which keeps
        // accumulating until something else resets it.
        addDamageMod += (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        CameraShake.Shake(0.5f, 0.1f);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();
        // The half-second pause lets the cast animation start before the crevice object and its
        // sound appear.
        yield return new WaitForSeconds(0.5f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
        prefab = Resources.Load<GameObject>("Prefabs/Spells/crevice_1-1");
        GameObject thisProj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        ProjectileController abilityPrompt = thisProj.GetComponent<ProjectileController>();
        abilityPrompt.startPosition = mousePosXY;
        abilityPrompt.destination = mousePosXY;
        thisProj.transform.position = mousePosXY;
        abilityPrompt.combatAbilities = this;
        abilityPrompt.thisSpell = thisSpell[abilityNum];
        // Effective level is skill_Lvl + bonusLevels clamped to [1, cappedLevel], then divided by
        // 8 with 0.125 subtracted. Level 1 gives 0, level 4 gives 0.375 and level 8 gives 0.875.
        abilityPrompt.animFrameLimit = (Mathf.Clamp(abilityPrompt.thisSpell.skill_Lvl + abilityPrompt.thisSpell.bonusLevels, 1, abilityPrompt.thisSpell.cappedLevel) / 8f) - 0.125f;
        // The child index is effective level minus one, clamped to [0, 1]. Level 1 activates child
        // 0, and every level of 2 or more activates child 1, so the prefab needs at least two
        // children.
        abilityPrompt.gameObject.transform.GetChild(Mathf.Clamp(((int)Mathf.Clamp(abilityPrompt.thisSpell.skill_Lvl + abilityPrompt.thisSpell.bonusLevels, 1, abilityPrompt.thisSpell.cappedLevel)) - 1, 0, 1)).gameObject.SetActive(true);
        thisProj.name = prefab.gameObject.name;
        // Start is called directly once the fields above are assigned, so it runs with these
        // values.
        abilityPrompt.Start();


        // Only attackers is cleared here. The defenders list only gains the entity found at the
        // click point, if there is one.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(thisSpell[abilityNum]);
        //DAMAGE ABILITY
        CombatController entityAtLocation = GetEntityAtLocation(abilityPrompt.startPosition);
        // Flying entities are left out of the damage defenders. The stun check below does not test
        // isFlying, only cannotBeStunned and the ability check.
        if (entityAtLocation != null && !entityAtLocation.entityStats.isFlying)
        {
            combatCalculator.defenders.Add(entityAtLocation.gameObject);
        }
        // The stun is rolled against the target's resistPhysical, using the caster's toHit.
        if (entityAtLocation != null && !entityAtLocation.entityStats.cannotBeStunned && leveler.AbilityCheck(combatCycler.currentEntity, entityAtLocation.entityStats.resistPhysical, "Crevice", combatCycler.currentEntityStats.toHit, 1, false))
        {
            // Here the level is skill_Lvl + bonusLevels without clamping, so skill 3 with bonus 1
            // gives 4. That value is passed both as the level and as the effect value.
            float tmp = (1 * thisSpell[abilityNum].skill_Lvl) + thisSpell[abilityNum].bonusLevels;
            StatChange SC = CalculateStatChanges((int)thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, "Stunned", "debuff_stun", "stunned", entityAtLocation.gameObject, tmp, 1, 10,0, "debuff_effect_1-1", false, true, false);
        }
        // The crevice object is registered in combatCycler.ventCracks, so it stays tracked after
        // this coroutine ends.
        combatCycler.ventCracks.Add(thisProj.gameObject);

        CalculateMPLoss(combatCycler.currentEntityStats,null,thisSpell,"Crevice");

        // This is a second AbilityCheck call, with zero resistance, zero to-hit and the final flag
        // set to true, unlike the stun roll above.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Crevice", 0, 1, true);

        combatCalculator.AttemptMagic(spellList, true, "", false, 1, false, false, 0, 1);
        print("OPENING CREVICE!");
    }
    #endregion

    #region VOID

    #region BLINK
    /// <summary>
    /// Blink setup. A rooted caster gets a magenta "Rooted" popup, and the button and mods are
    /// reset before anything else is prepared.
    /// </summary>
    private void Blink()
    {
        if (combatCycler.currentEntityStats.rooted)
        {
            ResetButton();
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, Vector3.zero,1,1f, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0));
            return;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Blink");

        // Reflected magic bonus for the spell's type. It widens both the tile range and the range
        // ring below.
        float magicBonus = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);

        // These flags mark the pending action as a tile-selecting move that waits for a click.
        // Blink_Phase2 later reads combatCycler.releasedPos.
        combatCycler.moveAbility = true;
        combatCycler.selectTilePosition = true;
        combatCycler.waitingForResponse = true;

        combatCycler.performAbCheckInCalc = true;

        print("MAGIC BONUS: " + magicBonus.ToString());
        // Free tiles run from 1 to RoundToInt(3 + magicBonus). A bonus of 1.6 gives round(4.6) =
        // 5. RoundToInt rounds halves to even, so a bonus of 0.5 gives 4 and a bonus of 1.5 gives
        // 4 as well.
        List<Vector3> availableTilePositions = GetFreeTilesInRange(combatCycler.currentEntity, combatCycler.currentEntityController, 1, Mathf.RoundToInt(3 + magicBonus), combatCycler.currentEntityController.entityController.moveMask);
        ShowAvailablePositions(combatCycler.currentEntity, availableTilePositions, Mathf.RoundToInt(3 + magicBonus), false, true, true);

        // The ring radius is the rounded maxRange plus bonus, plus 0.89. With maxRange 4 and bonus
        // 1.2 that is 5 + 0.89 = 5.89. The colour is translucent green at alpha 38/255, and the
        // inner ring is hidden right after.
        PlaceRangeRing(combatCycler.currentEntity.transform.position, Mathf.RoundToInt(thisSpell[abilityNum].maxRange + magicBonus) + 0.89f,new Color(0,1,0,(38f/255f)));
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);

        // If no tile was highlighted, the button is reset. The method still goes on to set the
        // action text.
        if (combatCycler.highlighterHolder.transform.childCount == 0)
        {
            ResetButton();
        }

        // The secondary holder is emptied again because ShowAvailablePositions ran after the first
        // clear.
        EmptySecondaryHighlightHolder();
        combatCycler.abilityActionText = "Select a Location";
    }
    /// <summary>
    /// Marks a spell as executing and hands the released mouse position to the Blink coroutine.
    /// </summary>
    private void Blink_Phase2()
    {
        executingAbilityOrSpell = true;
        Vector3 mousePos = combatCycler.releasedPos;
        StartCoroutine(Blink_Phase3(mousePos));
    }
    /// <summary>
    /// Coroutine that performs the teleport once the chosen tile passes two checks.
    /// </summary>
    private IEnumerator Blink_Phase3(Vector3 mousePosXY)
    {
        // An occupied target tile cancels the cast. activeAbilityName stays "Blink" and the flags
        // set by Blink are not cleared, so the selection state remains in place.
        if (GetEntityAtLocation(mousePosXY) != null)
        {
            combatCycler.activeAbilityName = "Blink";
            executingAbilityOrSpell = false;
            yield break;
        }
        // Highlight membership is tested with clickPoint3D, not mousePosXY, and clickPoint3D is
        // also the position the caster moves to below.
        if (!GetHighlightedPositions().Contains(combatCycler.currentEntityController.clickPoint3D))
        {
            combatCycler.activeAbilityName = "Blink";
            executingAbilityOrSpell = false;
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;

        combatCycler.currentEntityController.entityShadows.makeShadow = false;
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        // Nearby entities are gathered around the caster's position before the jump, with 9 passed
        // as the range argument. They become the defenders for AttemptMagic.
        List<GameObject> victims = GetNearbyEntities(combatCycler.currentEntityController, false, combatCycler.currentEntity.transform.position, 9, true, true, false, true, combatCycler.surroundingTiles);

        combatCalculator.defenders.Clear();
        combatCalculator.defenders.AddRange(victims);
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Blink");
        float magicBonus = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += magicBonus;
        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(thisSpell[abilityNum]);
        // AttemptMagic runs before the move, so its defenders are taken from the old surroundings.
        combatCalculator.AttemptMagic(spellList, false, "", false, 1, false, false, 0, 1);

        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.currentEntityController.morphing = true;
        // The size change runs as its own coroutine while this one waits 0.25 seconds before
        // moving the caster.
        StartCoroutine(GF.ChangeSizeOverTime(combatCycler.currentEntity, 15, 0, 0.25f));
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[12], 1 * Tracker.ST.settingsController.masterSoundVolume);
        combatCycler.actionInProgress = true;

        // The destination is captured before the waits, so later changes to clickPoint3D do not
        // affect the jump.
        Vector3 newPos = combatCycler.currentEntityController.clickPoint3D;
        CalculateMPLoss(combatCycler.currentEntityStats, null,thisSpell, "Blink");
        yield return new WaitForSeconds(0.25f);
        // The transform, the controller's pos and the action light are moved together so that all
        // three agree on the new tile.
        combatCycler.currentEntity.transform.position = newPos;
        combatCycler.currentEntityController.pos = newPos;
        combatCycler.actionLight.transform.position = newPos;
        // From the start of the waits: the move happens at 0.25 s, shadows return at 0.5 s, the
        // landing sound plays at 0.75 s and executingAbilityOrSpell clears at 1.25 s.
        yield return new WaitForSeconds(0.25f);
        combatCycler.currentEntityController.entityShadows.makeShadow = true;
        yield return new WaitForSeconds(0.25f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.acidHitSound[4], 2 * Tracker.ST.settingsController.masterSoundVolume);
        yield return new WaitForSeconds(0.5f);
        executingAbilityOrSpell = false;

        /* do stat change here */
        float magicBonus2 = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        // Chance is 100 plus five per clamped level. Level 3 gives 115, and a magicBonus2 of 2.4
        // then rounds the value passed to 117.
        float chance = 100 + (Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, 1, thisSpell[abilityNum].cappedLevel) * 5f);
        StatChange SC = CalculateStatChanges((int)Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, 1, thisSpell[abilityNum].cappedLevel), "Blink", "buff_null_1-1", "modDodge", combatCycler.currentEntity, Mathf.RoundToInt(chance+magicBonus2), 1, 9999, 0, "buff_effect_1-1",false,false, true);
        // The timer from CalculateStatChanges is clamped to [0, 6] before the transmutation mod is
        // added. A timer of 8 with a mod of 1 becomes 7.
        SC.SB.statTimer = Mathf.Clamp(SC.SB.statTimer, 0, 6) + combatCycler.currentEntityStats.modTransmutationMagic;
        // Armor rating is twice the clamped level, so level 3 gives 6.
        SC.SB.modArmorRating = Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels , 1, thisSpell[abilityNum].cappedLevel) * 2;
        SC.cycleOnCaster = true;
        GameObject outliner = CreateEntityOutliner(combatCycler.currentEntityController, new Color(1, 0, 1, 1));
        SC.outliner = outliner;
        Tracker.ST.spellDetails.SetOutlinerSBColors(SC.SB, new Color(1, 1, 1, 1));
        // The turn is passed through SkipTurnProxy only after the buff, outliner and colours are
        // set. morphing is cleared afterwards.
        Tracker.ST.uiController.SkipTurnProxy();

        combatCycler.currentEntityController.morphing = false;
    }
    #endregion

    #endregion

    #region ICE

    #region GLACIAL SHARDS
    /// <summary>
    /// Glacial Shards setup. It clears highlights, copies the spell's min and max range into the
    /// temp range fields and shows attack options.
    /// </summary>
    private void GlacialShards()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;

        combatCycler.selectTilePosition = true;

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "GlacialShards");

        combatCycler.tempMinRange = thisSpell[abilityNum].minRange;
        combatCycler.tempMaxRange = thisSpell[abilityNum].maxRange;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

        print("PREPARING TO MAKE GLACIAL SHARDS!");

        // Enemies and hero-summoned casters choose no tile themselves. Their current target
        // simulates the mouse press.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) //AUTOMATES ENEMY ATTACKS
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        combatCycler.abilityActionText = "Select a Location";

    }

    /// <summary>
    /// Validates the target point, then starts the shard coroutine.
    /// </summary>
    private void GlacialShards_Phase2()
    {
        print("Shard Phase 2");
        executingAbilityOrSpell = true;
        Vector3 mousePos = combatCycler.releasedPos;
        // Automated casters aim at their current target's position instead of the released mouse
        // position.
        if (IsAutomated(combatCycler.currentEntityController))
        {
            mousePos = combatCycler.currentTarget.transform.position;
        }
        print(mousePos);
        // Only x and y are compared. The limit is combatCycler.maxRange + modSpellRange, not
        // tempMaxRange. From (0,0) to (3,4) the distance is 5, which fails when the limit is 4.
        if (Vector2.Distance(combatCycler.currentEntity.transform.position,mousePos)> combatCycler.maxRange + combatCycler.currentEntityStats.modSpellRange)
        {
            print("Out of Range");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "GlacialShards";
            executingAbilityOrSpell = false;
            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
            RebootActions();
            return;
        }

        // The waiting flag is cleared only on this path. On the early return above it stays set,
        // so another point can be chosen.
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        StartCoroutine(GlacialShards_Phase3(mousePos));
    }
    public IEnumerator GlacialShards_Phase3(Vector3 mousePosXY)
    {

        print("Shard Phase 3");

        // The z coordinate is forced to -1 before the line of sight test.
        mousePosXY[2] = -1;
        // Any minorBlockMask collider between the caster and the point blocks the cast. The state
        // is restored so the player can pick again.
        RaycastHit2D hit = Physics2D.Linecast(combatCycler.currentEntity.transform.position, mousePosXY, minorBlockMask);
        if (hit.collider != null)
        {
            print("Hit: " + hit.collider.name);
            print("Blocked");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "GlacialShards";
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            RebootActions();
            yield break;
        }

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);


        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "GlacialShards");
        float magicBonus = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += magicBonus;
        // Rain adds a flat 15 to addDamageMod, on top of the magic bonus, but only when not
        // underground.
        if (Tracker.ST.dayNightController.isRaining && !Tracker.ST.dayNightController.underGround)//daynight
        {
            addDamageMod += 15; //raining bonus
        }
        CameraShake.Shake(0.5f, 0.1f);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();
        yield return new WaitForSeconds(0.5f);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[4], 1 * Tracker.ST.settingsController.masterSoundVolume);
        prefab = Resources.Load<GameObject>("Prefabs/Spells/glacial_shards_1-1");
        GameObject thisProj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        ProjectileController focusBalls = thisProj.GetComponent<ProjectileController>();
        focusBalls.startPosition = mousePosXY;
        focusBalls.combatAbilities = this;
        focusBalls.thisSpell = thisSpell[abilityNum];
        // Sorting order is -y * 100 + 60, taking y from destination as it stands on the new
        // instance. A y of 2.5 gives -250 + 60 = -190.
        focusBalls.myRenderer.sortingOrder = (int)(-focusBalls.destination[1] * 100) + 50 + 10;
        thisProj.name = prefab.gameObject.name;

        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(thisSpell[abilityNum]);

        //DAMAGE ABILITY
        bool updateSpellLvl = true;

        // A unit on the centre tile gets a separate AttemptMagic call with the "Ice" element.
        // updateSpellLvl then turns false and is passed to the splash call below.
        CombatController entityAtLocation = GetEntityAtLocation(focusBalls.startPosition);
        if (entityAtLocation != null)
        {
            combatCalculator.defenders.Add(entityAtLocation.gameObject);
            combatCalculator.AttemptMagic(spellList, false, "Ice", true, 1, false,false,0,0);
            updateSpellLvl = false;
        }
        // After a 0.1 second pause, defenders are rebuilt from the spiral of tiles with radius 1
        // around the point.
        yield return new WaitForSeconds(0.1f);
        List<Vector2> tiles = GF.GetSpiralNum(1, mousePosXY[0], mousePosXY[1], 0, true, false);
        combatCalculator.defenders.Clear();
        for (int i = 0; i < tiles.Count; i++)
        {
            CombatController abLocation = GetEntityAtLocation(tiles[i]);
            if (abLocation != null)
            {
                combatCalculator.defenders.Add(abLocation.gameObject);
            }
        }
        // The splash call passes 0.5f where the centre call passed 1, and it ends with
        // updateSpellLvl.
        combatCalculator.AttemptMagic(spellList, true, "Ice", false, 0.5f, false, false, 0, 1,updateSpellLvl);

        print("count " + combatCalculator.defenders.Count);
        // The defenders are printed by name for inspection only.
        for (int i = 0; i < combatCalculator.defenders.Count; i++)
        {
            print(combatCalculator.defenders[i].name);
        }
        CalculateMPLoss(combatCycler.currentEntityStats, null, thisSpell, "GlacialShards");

        // The one-second pause only delays the closing print. executingAbilityOrSpell is not reset
        // in this coroutine.
        yield return new WaitForSeconds(1f);
        print("MAKING GLACIAL SHARDS!");
    }
    #endregion

    #endregion

    #region EARTH

    #region COLLAPSE
    /// <summary>
    /// Collapse setup. Its max range grows with level and with the caster's totalSPI.
    /// </summary>
    private void Collapse()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Collapse");
        float level = (Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, 1, thisSpell[abilityNum].cappedLevel));
        // The bonus comes from LevelScaleMultiplier, using the clamped level, 20 and maxRange
        // scaled by totalSPI / 10. It is added to maxRange for tempMaxRange.
        float bonus = GF.LevelScaleMultiplier(level, 20f, thisSpell[abilityNum].maxRange * (combatCycler.currentEntityStats.totalSPI / 10));
        combatCycler.tempMinRange = thisSpell[abilityNum].minRange;
        combatCycler.tempMaxRange = thisSpell[abilityNum].maxRange + bonus;
        combatCycler.castingSpell = true;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        combatCycler.waitingForResponse = true;
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) //AUTOMATES ENEMY ATTACKS
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO DROP A ROCK!");
    }
    /// <summary>
    /// Drops the rock on the first defender once the target is accepted.
    /// </summary>
    private void Collapse_Phase2()
    {
        // A true result from TestTargetValidity aborts the drop. Automated casters reboot their
        // actions, and players see the attack options again.
        if (TestTargetValidity("Collapse"))
        {
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
            {
                RebootActions();
            }
            else
            {
                ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
            }
            return;
        }
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;


        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.soundFXBank[6], 1 * Tracker.ST.settingsController.masterSoundVolume);

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Collapse");
        CameraShake.Shake(0.5f, 0.1f);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCycler.currentEntityController.InitiateMagicAnimation();
        prefab = Resources.Load<GameObject>("Prefabs/Spells/collapse_1-1");
        // The rock spawns at (0, 12, 0). Its start position is the first defender's position
        // raised 5 units, so combatCalculator.defenders must hold at least one entry.
        GameObject thisProj = Instantiate(prefab, new Vector3(0, 12, 0), Quaternion.identity);
        ProjectileController focusBalls = thisProj.GetComponent<ProjectileController>();
        focusBalls.startPosition = combatCalculator.defenders[0].transform.position;
        focusBalls.startPosition[1] += 5;
        focusBalls.myTarget = combatCalculator.defenders[0];
        focusBalls.combatAbilities = this;
        focusBalls.thisSpell = thisSpell[abilityNum];
        // The projectile is given the name of the method that applies the damage and stun when it
        // lands.
        focusBalls.abilityToInvoke = "Collapse_Phase3";
        thisProj.name = prefab.gameObject.name;
        print("DROPPING!");
    }

    /// <summary>
    /// Applies the Collapse damage and the stun attempt to the defenders left by phase 2.
    /// </summary>
    private void Collapse_Phase3()
    {
        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "Collapse");

        float magicBonus = (float)combatCycler.currentEntityStats.GetType().GetField("mod" + thisSpell[abilityNum].m_MagicType.ToString() + "Magic").GetValue(combatCycler.currentEntityStats);
        addDamageMod += magicBonus;
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);
        List<SpellBase> spellList = new List<SpellBase>();
        spellList.Add(thisSpell[abilityNum]);
        // Outdoors, multDamageMod is set to 0.5. Elsewhere the field keeps whatever value it
        // already held.
        if (dayNightController.m_locationState.ToString() == "Outdoor")
        {
            multDamageMod = 0.5f;
        }
        // The last argument is the number of defenders.
        combatCalculator.AttemptMagic(spellList, true, "", false, 1, false,false,0, combatCalculator.defenders.Count);
        CalculateMPLoss(combatCycler.currentEntityStats, null, thisSpell, "Collapse");
        print("BEFORE ATTACHMENT");
        // The stun is only tried if the first defender still has hit points after the damage.
        EntityStats entityToStun = combatCalculator.defenders[0].GetComponent<EntityStats>();
        if (entityToStun.hitPoints > 0) //IF THE ENTITY IS NOT DEFEATED, DOES ABILITY CHECK
        {
            print("AFTER ATTACHMENT");
            if (!entityToStun.cannotBeStunned && leveler.AbilityCheck(combatCycler.currentEntity, entityToStun.resistPhysical, "Collapse", 0, 1, false))
            {
                SpriteRenderer currIcon = GF.GenerateBuffDebuff("debuff_stun", combatCalculator.defenders[0].GetComponent<CombatController>()); //THE BUFF ICON

                // This code assumes that the StatChange component just added is the last entry in
                // entityToStun.statChange.
                combatCalculator.defenders[0].AddComponent<StatChange>();
                StatChange SC = entityToStun.statChange[entityToStun.statChange.Count - 1]; //GENERATES ENTITY STATCHANGE COMPONENT
                SC.attachedTo = combatCalculator.defenders[0];
                SC.clearAtEndOfCombat = true;
                // The stun value equals the clamped level.
                SC.SB.stunned = 1 * Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, 1, thisSpell[abilityNum].cappedLevel);
                // Duration is 1 plus the leveling curve for the clamped level (factor 1.25, bounds
                // 1 and 9999), plus the caster's transmutation mod.
                SC.SB.statTimer = 1 + (GF.GetLevelingCurve(1.25f, (int)(1 * Mathf.Clamp(thisSpell[abilityNum].skill_Lvl + thisSpell[abilityNum].bonusLevels, 1, thisSpell[abilityNum].cappedLevel)), 1, 9999)) + combatCycler.currentEntityStats.modTransmutationMagic;
                SC.buffController = combatCycler.buffController;
                SC.icons.Add(currIcon);
                SC.SB.statChangeTitle = "Stunned";
                SC.SB.effectName = "stunned";
                // Initiate is called last, after the target, timer, icon, titles and controller
                // have all been assigned.
                SC.Initiate();
            }
        }
        print("I've been struck by a rock!");
    }
    #endregion

    #endregion

    #region FIRE

    #region FLAME LANCE

    /// <summary>
    /// Flame Lance setup, using the same range, highlight and auto-target steps as the other
    /// targeted spells.
    /// </summary>
    private void FlameLance()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        List<SpellBase> thisSpell = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;
        int abilityNum = Parser.GetSpellNum(thisSpell, "FlameLance");
        combatCycler.castingSpell = true;
        combatCycler.waitingForResponse = true;
        combatCycler.tempMinRange = thisSpell[abilityNum].minRange;
        combatCycler.tempMaxRange = thisSpell[abilityNum].maxRange;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");

        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) //AUTOMATES ENEMY ATTACKS
        {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }

        print("PREPARING TO FLAME LANCE!");
    }
    void FlameLance_Phase2()
    {
        // The wait flag is cleared before the coroutine starts, so further clicks are no longer
        // taken as a target.
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;
        StartCoroutine(FlameLance_Phase3());
    }
    #endregion
    #endregion

    #endregion
}
