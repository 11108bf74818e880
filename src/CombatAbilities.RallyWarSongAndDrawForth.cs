/*
 * Runs the turn-time effects of several combat abilities: a self speed boost that costs damage
 * (Hurry), movement and damage buffs for every hero (Inspire, WarSong), a Rally that moves heroes
 * onto free tiles around a chosen ally, an Isolate that shoves heroes away from the caster, and
 * the entry point of Draw Forth. Each ability reads the acting entity's ability list and skill
 * level through combatCycler. It then applies StatChange buffs or tile moves, charges the cost
 * through CalculateMPLoss and re-enables the UI through a delayed ResetButtonOnDelay. Rally and
 * Isolate run as coroutines that poll every combat controller's isMoving flag, and only finish the
 * turn once no controller is still moving. Rally needs a set order of calls: Rally shows ally
 * targets and waits for a response, then Rally_Phase2 is called once a target is released, and it
 * starts Rally_Phase3.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatAbilities : MonoBehaviour
{
    /// <summary>
    /// Grants the acting entity extra movement for the current turn at the cost of a lower damage
    /// multiplier, then returns control so it can still move and attack.
    /// </summary>
    private void Hurry()
    {
        List<AbilityBase> mAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats currentStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(mAbilitiesList, "Hurry");
        // The extra move count is 1 plus one step for every three skill levels, with the level
        // clamped to 1..cappedLevel. For example, level 4 gives 1 + floor(4/3) = 2, and level 9
        // with cappedLevel 6 clamps to 6 and gives 3.
        float abilityInt = 1 + Mathf.Floor(Mathf.Clamp(mAbilitiesList[abilityNum].skill_Lvl, 1, mAbilitiesList[abilityNum].cappedLevel) / 3);

        // The damage penalty grows with level: 0.25 plus dmgMult for each level above 1. At level
        // 4 with dmgMult 0.05, bonusDamageMult drops by 0.25 + 3 * 0.05 = 0.4.
        combatCalculator.bonusDamageMult -= 0.25f + (Mathf.Clamp(mAbilitiesList[abilityNum].skill_Lvl, 1, mAbilitiesList[abilityNum].cappedLevel) - 1) * mAbilitiesList[abilityNum].dmgMult;

        StatChange grantedStat;

        grantedStat = CalculateStatChanges(1, "HurryMovement", "buff_speed", "modMovementRate", combatCycler.currentEntity, abilityInt, -100f, 100f, 0, "buff_effect_1-1", false, true);
        // The buff timer is forced to 1, so the speed buff lasts one timer step whatever
        // CalculateStatChanges set.
        grantedStat.SB.statTimer = 1;
        CalculateMPLoss(currentStats, mAbilitiesList, null, "Hurry");

        quickSlotButton.buttonIsPressed = false;
        combatCycler.abilityInProgress = false;

        // The same abilityInt is also added straight to moveLimit, so the extra steps can be used
        // in this turn and not only through the stat buff.
        combatCycler.currentEntityController.moveLimit += (int)abilityInt;

        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer
                , new Color(1f, 1f, 1f, 1f), 10, 1f, 0.01f, false, true, 3, 1, 0.35f));

        Tracker.ST.uiController.UpdateStatSlider();

        // Only a non-enemy actor gets its move positions and attack options redrawn here, so the
        // player can pick a move right away. Enemies skip this UI step.
        if (!combatCycler.enemiesList.Contains(combatCycler.currentEntity))
        {
            combatCycler.showAvailableMoves = true;
            StartCoroutine(combatCycler.currentEntityController.ShowMovePositions(0.1f, 0));
            DisableOutliners(true);

            ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false);
        }

        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);

        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1f * Tracker.ST.settingsController.masterSoundVolume);

        print("Hurry!");

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Hurry", 0f);
        // Recording the name in usedAbilities lets the cycler track that Hurry was used in this
        // turn.
        combatCycler.usedAbilities.Add("Hurry");

        mAbilitiesList[abilityNum].usedThisTurn = true;
        Tracker.ST.uiController.delayTurnButton.SetActive(false);

        StartCoroutine(ResetButtonOnDelay(0.5f));
    }

    /// <summary>
    /// Gives every hero a movement buff whose length grows with the caster's Music skill, plus one
    /// extra turn when the equipped trinket's identified name contains "Flute".
    /// </summary>
    private void Inspire()
    {
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        executingAbilityOrSpell = true;
        List<AbilityBase> mAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats currentStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(mAbilitiesList, "Inspire");
        float abilityInt = 1;

        float extraTurn = 0;
        print(currentStats);
        // These prints read down the trinket chain one link at a time, _ItemTrinket, its
        // ItemHolder, itemBase, then identifiedName, just before the check below reads the full
        // chain.
        print(currentStats._ItemTrinket.name);
        print(currentStats._ItemTrinket.GetComponent<ItemHolder>());
        print(currentStats._ItemTrinket.GetComponent<ItemHolder>().itemBase);
        print(currentStats._ItemTrinket.GetComponent<ItemHolder>().itemBase.identifiedName);
        if (currentStats._ItemTrinket.GetComponent<ItemHolder>().itemBase.identifiedName.Contains("Flute"))
        {
            extraTurn = 1;
        }

        // The Music skill level goes into GF.GetLevelingCurve with base 1.1 and range 1..9999. The
        // result is added to each buff's duration below.
        float musicBonus = GF.GetLevelingCurve(1.1f, (int)(1 * Parser.GetSkillLvl(currentStats, currentStats.skillsHolder.mySkills, "Music")), 1, 9999);
        print("Music Bonus:" + musicBonus.ToString());


        // allCombatController is indexed with the same i as allEntitiesList, so this loop relies
        // on the two lists being in the same order.
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            StatChange grantedStat;
            if (combatCycler.heroesList.Contains(combatCycler.allEntitiesList[i]))
            {
                grantedStat = CalculateStatChanges(1, "InspireMovement", "buff_speed", "modMovementRate", combatCycler.allEntitiesList[i], abilityInt, -100f, 100f, 0, "buff_effect_1-1", false, true);
                // Duration adds up as 1 + extraTurn + musicBonus. With a Flute trinket and a
                // musicBonus of 1.5, each hero's buff timer is 3.5.
                grantedStat.SB.statTimer = 1 + extraTurn + musicBonus;

                StartCoroutine(ActivateOutlineFlash(0f, combatCycler.allCombatController[i], combatCycler.allCombatController[i].entityController.outlinerSpriteRenderer
                    , new Color(0f, 1f, 0f, 1f), 10, 1f, 0.01f, false, true, 3, 1, 0.35f));
            }

        }

        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer
            , new Color(1f, 1f, 1f, 1f), 10, 1f, 0.01f, false, true, 3, 1, 0.35f));

        CalculateMPLoss(currentStats, mAbilitiesList, null, "Inspire");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.musicSounds[1], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

        print("Inspire!");

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Inspire", 0f);
        mAbilitiesList[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);

        StartCoroutine(ResetButtonOnDelay(0.25f));


    }

    /// <summary>
    /// First step of Rally: clears old highlights, marks a spell as being cast, and shows the
    /// allied entities and attack options in range. It then sets waitingForResponse and
    /// targetAllied so the cycler waits for the player to pick an ally.
    /// </summary>
    private void Rally()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;

        ShowAlliedEntities(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, true);
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true);

        combatCycler.waitingForResponse = true;
        combatCycler.targetAllied = true;
    }

    /// <summary>
    /// Runs after an ally has been picked. It closes the wait, hides the cancel button and hands
    /// the rest of the ability to the Rally_Phase3 coroutine.
    /// </summary>
    public void Rally_Phase2() //After allied

    {
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        StartCoroutine(Rally_Phase3());
    }

    /// <summary>
    /// Moves the other heroes onto the free tiles nearest the chosen ally, in order of distance,
    /// then waits until every controller has stopped moving before finishing the turn.
    /// </summary>
    private IEnumerator Rally_Phase3()
    {
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        // combatCycler.releasedPos holds the tile where the target was released. The entity
        // standing there is the rally point.
        Vector3 spawnTile = combatCycler.releasedPos;

        CombatController target = GetEntityAtLocation(spawnTile);

        print("Rallying to: " + target.gameObject.name);

        CombatController releaseEntity = target;

        List<AbilityBase> mAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(mAbilitiesList, "Rally");

        // Movement bonus: one step for every three clamped skill levels. For example, level 7
        // gives floor(7/3) = 2.
        float abilityInt = Mathf.Floor(Mathf.Clamp(mAbilitiesList[abilityNum].skill_Lvl, 1, mAbilitiesList[abilityNum].cappedLevel) / 3);
        float extraMove = 0;

        EntityStats HoldStats = combatCycler.currentEntityStats;
        if (combatCycler.currentEntityController.entityStats._ItemTrinket.GetComponent<ItemHolder>().itemBase.identifiedName.Contains("Shawm"))
        {
            extraMove = 1;
        }

        float musicBonus = GF.GetLevelingCurve(1.1f, (int)(1 * Parser.GetSkillLvl(HoldStats, HoldStats.skillsHolder.mySkills, "Music")), 1, 9999);
        print("Music Bonus:" + musicBonus.ToString());

        StartCoroutine(ActivateOutlineFlash(0f, target, target.entityController.outlinerSpriteRenderer
                , new Color(1f, 1f, 1f, 1f), 10, 1f, 0.01f, false, true, 3, 1, 0.35f));
        List<GameObject> alliedTargets = new List<GameObject>();
        List<GameObject> myTargets = new List<GameObject>();
        List<GameObject> myFinalTargets = new List<GameObject>();
        // Every hero except the rally target is a candidate to be moved. The caster is not
        // removed, so it can be moved too.
        alliedTargets.AddRange(combatCycler.heroesList);

        if (alliedTargets.Contains(target.gameObject))
        {
            alliedTargets.Remove(target.gameObject);
        }

        combatCycler.potentialTiles.Clear();
        // Entity buffers are turned off around GetFreeTiles and turned back on afterwards, so the
        // free-tile search around the rally point runs while they are off.
        DisableAllEntityBuffers(false);
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(spawnTile, null, 0, false);
        EnableEntityBuffers(false, true);

        // Walks backwards so RemoveAt does not shift the tiles still to be checked. Any tile whose
        // forward raycast hits something on attackMaskMajor is dropped.
        for (int i = combatCycler.potentialTiles.Count - 1; i > -1; i--)
        {
            RaycastHit2D cRay = Physics2D.Raycast(combatCycler.potentialTiles[i], Vector3.forward, 5f, combatCalculator.attackMaskMajor);
            if (cRay.collider != null)
            {
                combatCycler.potentialTiles.RemoveAt(i);
            }
            else
            {
                print(combatCycler.potentialTiles[i]);
            }
        }


        // Positions are compared with z set to 0 to match the tile format. A hero already standing
        // on a free tile next to the rally point is not moved, and its tile is taken out of the
        // pool. Every other hero becomes a mover.
        for (int i = 0; i < alliedTargets.Count; i++)
        {
            Vector3 curPos = alliedTargets[i].transform.position;
            curPos[2] = 0f;
            {
                if (combatCycler.potentialTiles.Contains(curPos))
                {
                    print(curPos + " is taken");
                    combatCycler.potentialTiles.Remove(curPos);
                }
                else
                {
                    print(alliedTargets[i].name + " POS is: " + curPos + ". Adding to final");
                    myTargets.Add(alliedTargets[i]);
                }
            }
        }

        // Distances to the rally point are stored in a list aligned by index with myTargets, so
        // both lists must be trimmed together below.
        List<float> distances = new List<float>();
        for (int i = 0; i < myTargets.Count; i++)
        {
            distances.Add(Vector2.Distance(myTargets[i].transform.position, spawnTile));
        }

        // Selection sort: each pass takes the nearest remaining hero, so myFinalTargets ends up
        // ordered nearest first. Because the test is a strict <, ties keep the earlier hero first.
        while (myTargets.Count > 0)
        {
            float clostestVal = 100;
            int smallestIndex = 99;


            for (int i = 0; i < myTargets.Count; i++)
            {
                if (distances[i] < clostestVal)
                {
                    clostestVal = distances[i];
                    smallestIndex = i;
                }
            }

            myFinalTargets.Add(myTargets[smallestIndex]);
            myTargets.RemoveAt(smallestIndex);
            distances.RemoveAt(smallestIndex);

        }

        // Total steps: 1 base + 1 for a "Shawm" trinket + the level bonus. For example, level 7
        // with a Shawm gives 1 + 1 + 2 = 4.
        int moveTotal = 1 + Mathf.FloorToInt(extraMove) + Mathf.FloorToInt(abilityInt);

        EnableEntityBuffers(false, true);

        for (int i = 0; i < myFinalTargets.Count; i++)
        {
            myFinalTargets[i].GetComponent<EntityStats>().myBuffer.SetActive(false);
        }

        // When there are more movers than free tiles, the farthest movers are dropped from the end
        // of the sorted list. This way each remaining mover gets its own tile.
        while (myFinalTargets.Count > combatCycler.potentialTiles.Count)
        {
            myFinalTargets.RemoveAt(myFinalTargets.Count - 1);
        }

        List<Vector2> takenTiles = new List<Vector2>();


        // In distance order, each mover takes the free tile closest to the rally point, and that
        // tile leaves the pool so no two movers share it. EnterField then builds its movementList
        // toward the tile.
        for (int i = 0; i < myFinalTargets.Count; i++)
        {
            EntityStats currentEntityStats = myFinalTargets[i].GetComponent<EntityStats>();
            CombatController currentEntityController = currentEntityStats.entityController.combatController;
            currentEntityController.enabled = true;
            currentEntityController.moveLimit = moveTotal;

            combatCycler.chosenTile = combatCalculator.GetClosestTile(spawnTile, combatCycler.potentialTiles);
            combatCycler.potentialTiles.Remove(combatCycler.chosenTile);
            print("Chosen Tile for: " + myFinalTargets[i].name + " is " + combatCycler.chosenTile.ToString());

            currentEntityStats.myBuffer.SetActive(false);
            currentEntityController.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);
            takenTiles.Add(combatCycler.chosenTile);

            if (currentEntityController.movementList.Count == 0)
            {
                takenTiles.Add(currentEntityController.transform.position);
            }

        }

        // Compares the paths of every pair of movers. When the other mover's waypoint, picked
        // about moveTotal steps back from the end, appears in this mover's path, the shared point
        // is handled. A one-step path is reset to the mover's current position. A longer path has
        // that point removed and walkCounter reduced by one.
        for (int i = 0; i < myFinalTargets.Count; i++)
        {
            CombatController currentEntityController = myFinalTargets[i].GetComponent<EntityStats>().entityController.combatController;

            if (currentEntityController.movementList.Count > 0)
            {
                for (int k = 0; k < myFinalTargets.Count; k++)
                {
                    if (myFinalTargets[k] != myFinalTargets[i])
                    {
                        CombatController otherEntityController = myFinalTargets[k].GetComponent<CombatController>();
                        if (otherEntityController.movementList.Count > 0)
                        {
                            Vector2 comparingVec = otherEntityController.movementList[Mathf.Clamp(currentEntityController.movementList.Count - 1 - moveTotal, 0, currentEntityController.movementList.Count)];

                            if (currentEntityController.movementList.Contains(comparingVec))
                            {
                                if (currentEntityController.movementList.Count == 1)
                                {
                                    currentEntityController.movementList[0] = currentEntityController.transform.position;
                                    currentEntityController.pos = currentEntityController.movementList[0];
                                }
                                else
                                {
                                    currentEntityController.movementList.Remove(comparingVec);
                                    currentEntityController.walkCounter -= 1;
                                }
                            }
                        }
                    }

                }

            }

            // Each mover gets its own DisableAfterMove coroutine, whether or not its path was
            // changed above.
            StartCoroutine(DisableAfterMove(currentEntityController));
        }

        combatCycler.waitingForResponse = false;
        combatCycler.actionInProgress = false;
        DisableAllEntityBuffers(false);
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();
        combatCycler.currentEntityController.positionIteration = 0;
        combatCycler.abilityInProgress = false;

        // Cost is charged against HoldStats, the caster's stats captured before any hero moved.
        CalculateMPLoss(HoldStats, mAbilitiesList, null, "Rally");



        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.musicSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);

        print("Rally!");

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Rally", 0f);

        bool stillMoving = true;

        // Polls every 10 ms until no combat controller reports isMoving, so usedThisTurn and the
        // button reset only happen after all rally moves have finished.
        while (stillMoving)
        {
            stillMoving = false;
            for (int k = 0; k < combatCycler.allCombatController.Count; k++)
            {
                if (combatCycler.allCombatController[k].isMoving)
                {
                    print(combatCycler.allCombatController[k].name + "is still moving");
                    stillMoving = true;
                }
            }

            yield return new WaitForSeconds(0.01f);

        }

        mAbilitiesList[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);
        // The button delay scales with the number of steps. For example, moveTotal 4 gives 0.65 *
        // 4 = 2.6 seconds.
        StartCoroutine(ResetButtonOnDelay(0.65f * moveTotal));


    }

    /// <summary>
    /// Starts WarSong as a coroutine so the caster's taunt animation can play for a second before
    /// the animation is turned off.
    /// </summary>
    private void WarSong()
    {
        executingAbilityOrSpell = true;
        StartCoroutine(WarSong_Phase2());
    }

    private IEnumerator WarSong_Phase2()
    {
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        List<AbilityBase> mAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        EntityStats currentEntityStats = combatCycler.currentEntityStats;
        int abilityNum = Parser.GetAbilityNum(mAbilitiesList, "WarSong");

        float entityInt = 1;
        // Damage bonus: 1 plus one for every two clamped skill levels. For example, level 5 gives
        // 1 + floor(5/2) = 3.
        float bonus = 1 + Mathf.Floor(Mathf.Clamp(mAbilitiesList[abilityNum].skill_Lvl, 1, mAbilitiesList[abilityNum].cappedLevel) / 2);
        float extraTurn = 0;



        EntityStats HoldStats = combatCycler.currentEntityStats;
        // A trinket whose identified name contains "Tabor" adds one turn to the buff duration, in
        // the same way Flute and Shawm work for the other songs.
        if (combatCycler.currentEntityController.entityStats._ItemTrinket.GetComponent<ItemHolder>().itemBase.identifiedName.Contains("Tabor"))
        {
            extraTurn = 1;
        }

        float musicBonus = GF.GetLevelingCurve(1.1f, (int)(1 * Parser.GetSkillLvl(HoldStats, HoldStats.skillsHolder.mySkills, "Music")), 1, 9999);
        print("Music Bonus:" + musicBonus.ToString());


        // Animations and stance are switched off before InitialTaunt. The Taunt flag is cleared
        // again after the one-second wait below.
        combatCycler.currentEntityController.TurnOffAllAnimations();
        combatCycler.currentEntityController.ToggleStanceOff();

        combatCycler.currentEntityController.InitialTaunt();

        // Like Inspire, this pairs allEntitiesList[i] with allCombatController[i], so both lists
        // must share the same order.
        for (int i = 0; i < combatCycler.allEntitiesList.Count; i++)
        {
            StatChange grantedStat;
            if (combatCycler.heroesList.Contains(combatCycler.allEntitiesList[i]))
            {
                GameObject myWeapon = combatCycler.allCombatController[i].myWeapon;

                // The buff is attached to each hero's weapon object, not to the hero, with
                // "nullNum" as the stat name. The real effect comes from the item attribute
                // modifier added just after.
                grantedStat = CalculateStatChanges(1, "WarSongDamage", "buff_damage", "nullNum", myWeapon, entityInt, -100f, 100f, 0, "buff_effect_1-1", false, true) ;
                grantedStat.SB.statTimer = 1.0f + extraTurn + musicBonus;
                grantedStat.SB.itemAttributeModifiers.Add(new ItemAttributeModifier());
                // The same bonus is added to both minimum and maximum weapon damage. With bonus 3,
                // a 2–5 weapon becomes 5–8.
                grantedStat.SB.itemAttributeModifiers[0].modMinDamage = bonus;
                grantedStat.SB.itemAttributeModifiers[0].modMaxDamage = bonus;

                StartCoroutine(ActivateOutlineFlash(0f, combatCycler.allCombatController[i], combatCycler.allCombatController[i].entityController.outlinerSpriteRenderer
                    , new Color(1f, 0f, 0f, 1f), 10f, 1f, 0.01f, false, true, 3, 1, 0.35f));
            }
            
        }

        StartCoroutine(ActivateOutlineFlash(0f, combatCycler.currentEntityController, combatCycler.currentEntityController.entityController.outlinerSpriteRenderer
            , new Color(1f, 1f, 1f, 1f), 10f, 1f, 0.01f, false, true, 3, 1,0.35f));

        CalculateMPLoss(currentEntityStats, mAbilitiesList, null, "WarSong");


        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.musicSounds[2], 1f * Tracker.ST.settingsController.masterSoundVolume);

        yield return new WaitForSeconds(1);

        combatCycler.currentEntityController.anim.SetBool("Taunt", false);

        print("WarSong!");

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "WarSong", 0f);

        mAbilitiesList[abilityNum].usedThisTurn = true;

        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);

        StartCoroutine(ResetButtonOnDelay(0.25f));
    }

    //-----------------------
    // ISOLATE
    //------------------


    public void Isolate()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;
        StartCoroutine(Isolate_Phase2());
    }

    /// <summary>
    /// Pushes heroes away from the caster, one tile each, after a one-second attack animation.
    /// Heroes that resist knockback or pass their willpower check stay put. When the acting entity
    /// is an enemy or a summoned hero, it then starts the automatic turn flow.
    /// </summary>
    public IEnumerator Isolate_Phase2()
    {

        List<AbilityBase> mAbilitiesList = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

        EnableEntityBuffers(true, true);

        CalculateMPLoss(combatCycler.currentEntityStats, mAbilitiesList, null, "Isolate");
        // attackPosition is set to this fixed far-off point before InitiateAttackAnimation runs.
        combatCycler.currentEntityController.attackPosition = new Vector3(1000, 1000, -1);
        combatCycler.currentEntityController.InitiateAttackAnimation();

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[5], 1f * Tracker.ST.settingsController.masterSoundVolume);

        yield return new WaitForSeconds(1);

        combatCycler.currentEntityController.EndAttackAnimation(combatCycler.currentEntityController);

        List<GameObject> myTargets = new List<GameObject>();
        myTargets.AddRange(combatCycler.heroesList);

        List<Vector3> targetedTiles = new List<Vector3>();

        // Walks backwards so RemoveAt does not skip entries. A hero is dropped if resistKnockback
        // is set, or if leveler.AbilityCheck against its willpower returns false.
        for (int i = myTargets.Count - 1; i > -1; i--)
        {
            EntityStats currentEntityStats = myTargets[i].GetComponent<EntityStats>();

            if (currentEntityStats.resistKnockback == true)
            {
                myTargets.RemoveAt(i);
            }
            else if (leveler.AbilityCheck(combatCycler.currentEntity, currentEntityStats.willpower, "Isolate", 0f) == false)
            {
                myTargets.RemoveAt(i);
            }



        }

        List<GameObject> blockers = new List<GameObject>();
        // A path_blocker1 prefab instance is placed on each tile claimed below. All of them are
        // destroyed once every target has had its tile chosen.
        GameObject blocker = Resources.Load("Prefabs/Highlighters/path_blocker1") as GameObject;

        for (int i = 0; i < myTargets.Count; i++)
        {
            EntityStats currentEntityStats = myTargets[i].GetComponent<EntityStats>();
            CombatController currentEntityController = myTargets[i].GetComponent<CombatController>();
            currentEntityController.enabled = true;
            // moveLimit is set to 1, which limits each shoved hero to a one-step move.
            currentEntityController.moveLimit = 1;

            bool canMove = true;

            // Any stat change whose effect name contains "stunned", "rooted" or "constricted", or
            // that has frozen above 0, keeps this hero from being moved.
            for (int m = 0; m < currentEntityStats.statChange.Count; m++)
            {
                if (currentEntityStats.statChange[m].SB.effectName.Contains("stunned") || currentEntityStats.statChange[m].SB.effectName.Contains("rooted")
                    || currentEntityStats.statChange[m].SB.effectName.Contains("constricted")
                    || currentEntityStats.statChange[m].SB.frozen > 0f)
                {
                    canMove = false;
                }
            }

            if (canMove) // IF IT CAN MOVE, DO THE FOLLOWING
            {
                combatCycler.potentialTiles.Clear();

                // A normal target looks for free tiles around itself. The caster's current target
                // instead looks for free tiles around the caster, so it is pulled toward the
                // caster and not pushed away.
                if (myTargets[i] != combatCycler.currentTarget)
                {
                    combatCycler.potentialTiles = combatCalculator.GetFreeTiles(myTargets[i].transform.position, currentEntityController.entityController, currentEntityController.entityController.moveMask, true);
                }
                else
                {
                    combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEC.moveMask, true);
                }

                

                // Tiles already claimed by earlier targets in this loop are removed, so two heroes
                // never get the same destination.
                for (int k = 0; k < targetedTiles.Count; k++)
                {
                    print("Removing: " + targetedTiles[k].ToString()); 
                    combatCycler.potentialTiles.Remove(targetedTiles[k]);
                }

                for (int k = 0; k < combatCycler.potentialTiles.Count; k++)
                {
                    print("Remaining: " + combatCycler.potentialTiles[k].ToString());
                }

                if (myTargets[i]!= combatCycler.currentTarget)
                {
                    // For a normal target, GetFurthestTile picks the tile farthest from the
                    // caster. The current target takes the tile closest to itself from the set
                    // around the caster.
                    combatCycler.chosenTile = combatCalculator.GetFurthestTile(combatCycler.currentEntity.transform.position, myTargets[i].transform.position, combatCycler.potentialTiles, currentEntityController.entityController.moveMask);
                }
                else
                {
                    combatCycler.chosenTile = combatCalculator.GetClosestTile(currentEntityController.transform.position, combatCycler.potentialTiles);
                }
                
                print("Chosen Tile for: " + myTargets[i].name +": " + combatCycler.chosenTile.ToString());
                EnableEntityBuffers(false, true);

                currentEntityStats.myBuffer.SetActive(false);
                currentEntityController.EnterField(combatCycler.chosenTile.x, combatCycler.chosenTile.y);
                // The claimed tile is the last point of movementList with z forced to -1. If no
                // path was built, it is the hero's own rounded position instead, so a hero that
                // does not move still blocks its tile for later targets.
                if (currentEntityController.movementList.Count > 0)
                {
                    Vector3 checkSave = currentEntityController.movementList[^1];
                    checkSave.z = -1;
                    targetedTiles.Add(checkSave);
                }
                else
                {
                    targetedTiles.Add(Vector3Int.RoundToInt(currentEntityController.transform.position));
                }


                GameObject newBlocker = Instantiate(blocker, targetedTiles[^1], Quaternion.identity);
                blockers.Add(newBlocker);

                DisableAllEntityBuffers(false);
                combatCycler.currentEntityController.positionIteration = 0;

                StartCoroutine(DisableAfterMove(currentEntityController));
            }
            
        }

        for (int i = blockers.Count - 1; i > -1; i--)
        {
            Destroy(blockers[i]);
        }

        // The isMoving poll starts only after three frames have passed, then checks every 10 ms
        // until no controller is moving.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        bool stillMoving = true;

        while (stillMoving)
        {
            stillMoving = false;
            for (int k = 0; k < combatCycler.allCombatController.Count; k++)
            {
                if (combatCycler.allCombatController[k].isMoving)
                {
                    print(combatCycler.allCombatController[k].name + "is still moving Isolate");
                    stillMoving = true;
                }
            }

            yield return new WaitForSeconds(0.01f);

        }

        combatCycler.currentEntityController.anim.SetBool("Taunt", false);
        combatCalculator.defenders.Clear();

        yield return new WaitForSeconds(0.1f);

        // After the moves, each hero that was shoved gets its stance turned back on.
        for (int i = 0; i < myTargets.Count; i++)
        {
            myTargets[i].GetComponent<CombatController>().ToggleStanceOn();
        }

        Tracker.ST.uiController.UpdateStatSlider();
        combatCycler.waitingForResponse = false;
        combatCycler.abilityInProgress = false;
        StartCoroutine(EndSpellCasting(0.25f));
        yield return new WaitForSeconds(0.3f);
        // The player's own heroes end here, after EndSpellCasting. For an enemy or a summoned
        // hero, executingAbilityOrSpell is cleared and AutoTurnPhase1 takes over the turn.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned)
        {
            executingAbilityOrSpell = false;
            combatCycler.AutoTurnPhase1();
        }

    }




    //-----------------------
    // DRAW FORTH
    //------------------

    public void DrawForth()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = true;
        StartCoroutine(DrawForth_Phase2());
    }


}
