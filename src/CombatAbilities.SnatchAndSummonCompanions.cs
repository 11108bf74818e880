/*
 * Runs four combat abilities for the entity combatCycler marks as current. Safeguard raises a
 * defensive ward sized from the equipped shield. Snatch teleports the caster onto a target and
 * then drops both on nearby free tiles. SummonCompanions spawns companion monsters beside the
 * caster and walks them to free tiles, and HatchYoung guards its cast and starts a tile-selecting
 * follow-up coroutine. Each entry method clears highlights, sets flags such as
 * executingAbilityOrSpell or castingSpell, then hands timed animation to a coroutine that yields
 * between steps; abilities are found by name through Parser.GetAbilityNum and MP is charged
 * through CalculateMPLoss.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.SceneManagement;
using System.Linq;

public partial class CombatAbilities : MonoBehaviour {

    //----------------------------------------------------------
    //--Safeguard----------------------------------------------
    void Safeguard() {
        // Clearing both highlight holders first drops any tile or target highlights left from an
        // earlier selection before the ward is placed.
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        print("PREPARING TO DROP A DENSIVE WARD!");

        // A shield slot holding the item named "blank_item" counts as no shield. The ability is
        // cancelled with the button and modifiers reset and a yellow "No Shield" popup over the
        // caster, before any MP is spent or flags are set.
        if(combatCycler.currentEntityStats._ItemShield.name == "blank_item") {
            ResetButton(true);
            ResetMods();
            StartCoroutine(
                Tracker.ST.gameVariables.CreatePopUpText(
                    "No Shield",
                    combatCycler.currentEntity.transform,
                    Vector3.zero,
                    1,
                    1f,
                    new Color(1f, 1f, 0f, 1f), Color.black,
                    true, false))
                    ;
            return;
        }

        // This is set only after the shield check passes, so a cancelled cast leaves
        // executingAbilityOrSpell untouched.
        executingAbilityOrSpell = true;

        List<AbilityBase> myAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int myAbilityNum = Parser.GetAbilityNum(myAbilities, "Safeguard");
        combatCycler.currentEntityController.InitiateMagicAnimation();

        combatCycler.actionLight.gameObject.SetActive(false);
        // prefab is a shared field of the class; it is overwritten here with the ward visual,
        // which is spawned at the caster's position.
        prefab = Resources.Load("Prefabs/Spells/ward_defensive_1-1") as GameObject;
        GameObject spellInstance = Instantiate(prefab, combatCycler.currentEntity.transform.position, Quaternion.identity);

        // The ward is registered with wardMasterController before the fields below are filled in.
        // Its stat values, visual and caster are therefore only in place once this method reaches
        // UpdateWardPositions.
        WardController newWard = Tracker.ST.wardMasterController.CreateWard(combatCycler.currentEntity, "ArmorRating", 1, 3f, Vector3.zero, true, null, myAbilities[myAbilityNum]);
        newWard.affectsEnemies = false;
        newWard.effectIsStatChange = true;
        ItemHolder myShield = combatCycler.currentEntityStats._ItemShield.GetComponent<ItemHolder>();
        // Ward strength equals the shield's total armor; for example, armorRating 4 plus
        // armorBoost 2 gives a defenseAmount of 6.
        newWard.defenseAmount = myShield.itemBase.armorRating + myShield.itemBase.armorBoost;

        newWard.wardObject = spellInstance;
        newWard.followsObject = combatCycler.currentEntity;

        // The ward starts tiny and, two lines below, fully transparent; Safeguard_Phase2 grows it
        // and fades it in.
        spellInstance.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);

        // The sprite sits two levels down, at child 0 of child 0. Safeguard_Phase2 finds it by the
        // same path, so the prefab hierarchy must keep this shape.
        Transform wardParDad = spellInstance.transform.GetChild(0);
        Transform wardPar = wardParDad.transform.GetChild(0);

        wardPar.gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);

        newWard.caster = combatCycler.currentEntity;
        // timeLimit is set here as well as through the 3f passed to CreateWard.
        newWard.timeLimit = 3;
        Tracker.ST.wardMasterController.UpdateWardPositions();

        // The coroutine runs on later frames while the rest of this method finishes at once. MP is
        // therefore charged and the sound plays before the ward finishes growing.
        StartCoroutine(Safeguard_Phase2(spellInstance.transform, newWard));
        
        CalculateMPLoss(combatCycler.currentEntityStats, myAbilities, null, "Safeguard");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);
        print("Tried phase 2");
    }

    /// <summary>
    /// Animates the ward, then finishes the turn. Every read of combatCycler.currentEntity here
    /// happens after the animation, so it refers to whichever entity is current when the loop ends.
    /// </summary>
    IEnumerator Safeguard_Phase2(Transform spellInstance, WardController thisWard) {
        List<AbilityBase> myAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int myAbilityNum = Parser.GetAbilityNum(myAbilities, "Safeguard");

        SpriteRenderer thisWardRenderer = spellInstance.GetChild(0).transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();

        // Each step closes 7*deltaTime of the remaining gap to scale 1. For example, at deltaTime
        // 0.02 the scale moves 14% closer, so growth slows near 1, and the loop stops once x
        // reaches 0.98.
        while (spellInstance.localScale.x < 0.98f) {
            spellInstance.localScale = Vector3.Lerp(spellInstance.localScale, Vector3.one, 7 * Time.deltaTime);
            print(spellInstance.localScale.x);
            
            // Alpha tracks half the scale, so the ward is about 0.49 opaque when growth stops.
            thisWardRenderer.color = new Color(1f, 1f, 1f, spellInstance.localScale.x / 2);
            print(thisWardRenderer.color);
            yield return new WaitForSeconds(0.01f);
        }

        // FadeToNothing is enabled only now, so the visual begins fading after it has reached full
        // size.
        spellInstance.transform.GetChild(0).transform.GetChild(0).gameObject.GetComponent<FadeToNothing>().enabled = true;

        // Once the ward is full size, every hero except the caster is passed to
        // CheckForWardInteraction; the caster itself is skipped.
        for (int i = 0; i < combatCycler.heroesList.Count; i++) {
            if (combatCycler.heroesList[i] != combatCycler.currentEntity) {
                combatCycler.CheckForWardInteraction(combatCycler.heroesList[i].GetComponent<EntityController>());

            }
        }

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // The leveler's ability check for Safeguard runs before the turn UI is restored.
        leveler.AbilityCheck(combatCycler.currentEntity, 0, "Safeguard", 0f, 1, true);
        StartCoroutine(EndSpellCasting(0, false));

        combatCycler.currentEntityController.ToggleStanceOn();

        Tracker.ST.uiController.UpdateStatSlider();
        ResetButton(true);
        // usedThisTurn is set only after the animation has finished, not when the cast began.
        myAbilities[myAbilityNum].usedThisTurn = true;
        // Skip is offered and Delay is hidden, since the caster has already acted this turn.
        Tracker.ST.uiController.skipTurnButton.SetActive(true);
        Tracker.ST.uiController.delayTurnButton.SetActive(false);
        combatCycler.PlaceTurnHighlighter(combatCycler.currentEntity);
        StartCoroutine(DisableAfterMove(combatCycler.currentEntityController));

        // Quick slots are reopened only for entities that were not summoned.
        if (!combatCycler.currentEntityController.summoned) {
            combatCycler.quickSlots.SetActive(true);
        }
    }

    //----------------------------------------------------------
    //--Snatch--------------------------------------------
    void Snatch() {
        // Snatch only starts target selection: it shows attack options around the caster and sets
        // waitingForResponse. The teleport itself runs in Snatch_Phase3.
        print("PREPARING TO Snatch!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        int myAbilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "Snatch");

        // castingSpell is set here, but executingAbilityOrSpell waits until Snatch_Phase2, so
        // nothing counts as executing while a target is being chosen.
        combatCycler.castingSpell = true;

        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, true, false, "");

        combatCycler.waitingForResponse = true;

        // Enemies and heroSummoned entities subscribe their already chosen currentTarget's
        // CombatController to mouse-down handling; player heroes skip this branch.
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            combatCycler.currentTarget.GetComponent<CombatController>().SubForMouseButtonDown();
        }
    }

    /// <summary>
    /// Marks the ability as executing and starts Snatch_Phase3.
    /// </summary>
    void Snatch_Phase2() {
        executingAbilityOrSpell = true;
        StartCoroutine(Snatch_Phase3());
    }

    IEnumerator Snatch_Phase3() {
        print("Initial tests");
        
        // The cast aborts if the caster is rooted or TestTargetValidity returns true for Snatch.
        // Automated casters are rebooted so they can pick another action.
        if(combatCycler.currentEntityController.entityStats.rooted || TestTargetValidity("Snatch", true)) {
            print("Failed avlidity test");
            executingAbilityOrSpell = false;
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
                RebootActions();
            }
            yield break;
        }

        combatCycler.waitingForResponse = false;
        
        EntityStats targetStats = combatCycler.currentTarget.GetComponent<EntityStats>();
        if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
            // A rooted target is refused for automated casters. It is added to failedTargets, the
            // action name goes back into actionList, and AutoTurnPhase1 chooses again with
            // attemptNum one higher; player casters skip this check.
            if (targetStats.rooted) {
                combatCycler.failedTargets.Add(combatCycler.currentTarget);
                combatCalculator.defenders.Clear();
                combatCycler.currentTarget = null;
                combatCycler.activeAbilityName = "";
                combatCycler.attemptNum++;
                print("Already Rooted!!");
                DisableOutliners(true);
                ResetButton(false);
                combatCycler.actionList.Add(combatCycler.currentActionName);
                executingAbilityOrSpell = false;
                combatCycler.AutoTurnPhase1();
                yield break;
            }

            
        }

        //Calculate where he can move
        int newMask = LayerMask.GetMask(new string[] { "Obstructions", "Ceiling", "MinorObstructions", "Gates", "TransparentFX" });
        List<Vector3> freeTiles = new List<Vector3>();

        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);

        // Candidate landing tiles are gathered around the caster, with 3 and 9 passed as the range
        // bounds and the caster's moveMask.
        combatCycler.potentialTiles = GetFreeTilesInRange(combatCycler.currentEntity, combatCycler.currentEntityController, 3, 9, combatCycler.currentEC.moveMask);
        // Iterating backwards keeps indices valid while RemoveAt shrinks the list. Tiles outside x
        // -7..7 or y -3..3 are dropped, for example (8, 0) or (2, -4).
        for (int i = combatCycler.potentialTiles.Count - 1; i > -1; i--) {
            if (combatCycler.potentialTiles[i].x < -7 || combatCycler.potentialTiles[i].x > 7 || combatCycler.potentialTiles[i].y < -3 || combatCycler.potentialTiles[i].y > 3) {
                combatCycler.potentialTiles.RemoveAt(i);
            }
        }

        // Tiles occupied by players are removed next, so an empty list after this means there is
        // nowhere to land.
        combatCycler.potentialTiles = StripListOfPLayerLocs(combatCycler.potentialTiles);

        combatCycler.turnCycleHighlighter.GetComponent<SpriteRenderer>().enabled = false;

        print("Make it past initial tests");
        executingAbilityOrSpell = true;
        // The attacker list is reset to just the caster. defenders keeps what target selection
        // filled in, and defenders[0] drives the facing here and the attack at the end.
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        DisableOutliners(true);

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        CheckFlip(combatCycler.currentEntity.transform.position.x, combatCalculator.defenders[0].transform.position.x);

        List<AbilityBase> myAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abilityNum = Parser.GetAbilityNum(myAbilities, "Snatch");

        // MP is charged here, before the empty-tile check below, so a Snatch aborted at that check
        // has already spent its cost.
        CalculateMPLoss(combatCycler.currentEntityStats, myAbilities, null, "Snatch");

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);

        var myEC = combatCycler.currentEC;
        Vector3 origPos = myEC.transform.position;
        print("Original Position: " + origPos);

        // Flicker duration in seconds; each step sets a random alpha on the fade shader property.
        float timer = 0.5f;

        // With no candidate tile the cast is dropped, and attemptNum is set straight to 12 rather
        // than incremented.
        if(combatCycler.potentialTiles.Count == 0) {
            print("Failed avlidity test");
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum = 12;
            executingAbilityOrSpell = false;
            RebootActions();
            yield break;
        }

        while (timer > 0) {
            myEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, Random.Range(0f, 1f));
            timer -= Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }
        // Alpha 0 hides the caster for the one-second pause that follows.
        myEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 0f);

        yield return new WaitForSeconds(1f);

        combatCycler.currentEntityController.InitiateMagicAnimation();
        // The caster reappears exactly on the target's current position and shares its tile until
        // both are moved below.
        myEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 1f);

       myEC.combatController.pos = combatCycler.currentTarget.transform.position;
       myEC.transform.position = myEC.combatController.pos;
        // Move this target
        EntityController currentTargetEC = combatCycler.currentTarget.GetComponent<EntityController>();

        // (-100,-100,-100) marks "no tile chosen". successful becomes true only once both landing
        // tiles differ from it, or when the fallback below fires.
        bool successful = false;
        Vector3 myLandingTile = new Vector3(-100, -100, -100);
        Vector3 targetLandingTile = new Vector3(-100, -100, -100);
        List<Vector3> somePotTiles = new List<Vector3>();
        List<Vector3> freeTargetTiles = new List<Vector3>();

        // The loop works on a copy, so picks can be removed without emptying
        // combatCycler.potentialTiles, which the fallback check and the later prints still read.
        somePotTiles.AddRange(combatCycler.potentialTiles);

        int attempts = 99;

        // Each pass draws a random caster tile without replacement and looks for a free tile
        // beside it for the target, using newMask. If the copy runs out, the caster is put back at
        // origPos and the cast is rebooted.
        while (!successful) {
            if(somePotTiles.Count == 0) {
                print("Failed to teleport test");
                combatCalculator.defenders.Clear();
                myEC.combatController.pos = origPos;
                myEC.transform.position = origPos;
                combatCycler.activeAbilityName = "";
                combatCycler.attemptNum = 12;
                executingAbilityOrSpell = false;
                RebootActions();
                yield break;
            }
            myLandingTile = somePotTiles[Random.Range(0, somePotTiles.Count)];
            somePotTiles.Remove(myLandingTile);
            print("Mine: " + myLandingTile);
            freeTargetTiles = combatCalculator.GetFreeTiles(myLandingTile, combatCycler.currentEC, newMask, true);
            if (freeTargetTiles.Count > 0) {
                targetLandingTile = freeTargetTiles[Random.Range(0, freeTargetTiles.Count)];
                print("Target: " + targetLandingTile);
            } else {
                targetLandingTile = new Vector3(-100, -100, -100);
            }

            // Fallback for the pass where attempts has counted down from 99 to 0 with still no
            // target tile: the caster's landing is origPos and the target keeps its own position.
            if (attempts == 0 && targetLandingTile == new Vector3(-100, -100, -100)) {
                successful = true;
                myLandingTile = origPos;
                targetLandingTile = currentTargetEC.transform.position;

                // If combatCycler.potentialTiles is empty at this point, the caster is returned to
                // origPos and the automatic turn logic retries with attemptNum raised.
                if (combatCycler.potentialTiles.Count == 0) {
                    print("No potential tiles");
                    combatCalculator.defenders.Clear();
                    myEC.combatController.pos = myLandingTile;
                    myEC.transform.position = myLandingTile;
                    combatCycler.activeAbilityName = "Snatch";
                    combatCycler.attemptNum++;
                    DisableOutliners(true);
                    ResetButton(false);
                    executingAbilityOrSpell = false;
                    combatCycler.AutoTurnPhase1();
                    yield break;

                }
            }

            if (myLandingTile != new Vector3(-100, -100, -100) && targetLandingTile != new Vector3(-100, -100, -100)) {
                successful = true;

                // The Vector3 indexer with 2 sets z, so both landing tiles get z = -1 before they
                // are applied.
                myLandingTile[2] = -1f;
                targetLandingTile[2] = -1f;

            }

            attempts -= 1;
        }

        yield return new WaitForSeconds(0.5f);

        print(combatCycler.potentialTiles.Count);

        for(int i = 0; i < combatCycler.potentialTiles.Count; i++) {
            print("Potential Tile: " + combatCycler.potentialTiles[i]);
        }

        // A second flicker runs on the caster and the target together before both jump to their
        // landing tiles.
        timer = 0.5f;

        while (timer > 0) {
            myEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, Random.Range(0f, 1f));
            currentTargetEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, Random.Range(0f, 1f));
            timer -= Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }

        myEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 1f);
        currentTargetEC.mySpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.fade_ShaderAlpha, 1f);

        print("Original Position: " + origPos);
        print("Landing Position: " + myLandingTile);
        myEC.transform.position = myLandingTile;
        myEC.combatController.pos = myLandingTile;
        print("Current Entity Position: " + myEC.pos);
        print("Current Entity Landing Position: " + targetLandingTile);
        // The target's position is written to both its transform and its pos field, matching what
        // was done for the caster above.
        currentTargetEC.gameObject.transform.position = targetLandingTile;
        currentTargetEC.pos = targetLandingTile;

        StartCoroutine(EndSpellCasting(0F, false));
        
        // The moved target's sorting layers are reset and its buffer object is hidden, then one
        // frame passes before the attack setup.
        currentTargetEC.combatController.SetMainLayers(9999f);
        currentTargetEC.combatController.SetShieldLayers();
        currentTargetEC.entityStats.myBuffer.SetActive(false);
        yield return new WaitForEndOfFrame();

        // Range is narrowed to 1..1.89 for the follow-up attack.
        combatCycler.maxRange = 1.89f;
        combatCycler.minRange = 1f;
        combatCycler.tempMinRange = 1;
        combatCycler.tempMaxRange = 1.89f;

        // currentTarget is reassigned from defenders[0]. MakeAnAttack is called on that defender's
        // CombatController, and the caster is subscribed to mouse-up handling.
        combatCycler.currentTarget = combatCalculator.defenders[0];
        combatCycler.currentTarget.GetComponent<CombatController>().MakeAnAttack();
        combatCycler.currentEntityController.SubForMouseButtonUp();
    }

    //----------------------------------------------------------
    //--SummonCompanions--------------------------------------------
    void SummonCompanions() {
        // An entity that was itself summoned cannot summon. Automated casters raise attemptNum and
        // let AutoTurnPhase1 pick another action; player casters just get the button reset.
        if (combatCycler.currentEntityController.summoned) {
            ResetButton(true);
            ResetMods();
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        // myAbilityNum is found here, but the coroutine looks it up again from the current entity.
        int myAbilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "SummonCompanions");

        print("PREPARING TO SummonCompanions!");
        executingAbilityOrSpell = true;
        StartCoroutine(SummonCompanions_Phase2());
    }

    /// <summary>
    /// Spawns companions beside the caster, walks them to free tiles, then ends the cast; it is
    /// public, so callers outside this class can start it too.
    /// </summary>
    public IEnumerator SummonCompanions_Phase2() {
        print("Summon Companions Phase 2");
        List<AbilityBase> myAbilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int myAbilityNum = Parser.GetAbilityNum(myAbilities, "SummonCompanions");

        combatCycler.potentialTiles.Clear();
        // Free tiles around the caster are found using its moveMask. This list serves both as the
        // pool of destinations and as the failure test.
        combatCycler.potentialTiles = combatCalculator.GetFreeTiles(combatCycler.currentEntity.transform.position, combatCycler.currentEC, combatCycler.currentEntityController.entityController.moveMask, true);

        // The cast fails when no tile is free or usedThisCombat has reached timesPerCombat, for
        // example 2 of 2 uses; RebootActions and AutoTurnPhase1 are both called.
        if (combatCycler.potentialTiles.Count == 0 || myAbilities[myAbilityNum].usedThisCombat >= myAbilities[myAbilityNum].timesPerCombat) {
            combatCalculator.defenders.Clear();
            combatCycler.currentTarget = null;
            combatCycler.activeAbilityName = "";
            combatCycler.attemptNum++;
            print("There was nowhere to SummonCompanions!!");
            DisableOutliners(true);
            ResetButton(false);
            RebootActions();
            executingAbilityOrSpell = false;

            // When the use limit is the cause, the "Ability Self Ability SummonCompanions" entry
            // is removed from patternActions, so the pattern stops offering it.
            if(myAbilities[myAbilityNum].usedThisCombat >= myAbilities[myAbilityNum].timesPerCombat) {
                combatCycler.currentEntityStats.patternActions.Remove("Ability Self Ability SummonCompanions");
            }

            combatCycler.AutoTurnPhase1();
            yield break;
        }

        print("Am ready to summon companions");
        // The use is counted before anything is spawned.
        myAbilities[myAbilityNum].usedThisCombat++;

        // The entity's first specialSound plays if it has any; otherwise a default ability sound
        // plays.
        if(combatCycler.currentEntityController.specialSound.Count > 0) {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(combatCycler.currentEntityController.specialSound[0], 1 * Tracker.ST.settingsController.masterSoundVolume);
        } else {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[13], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        
        executingAbilityOrSpell = true;

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.currentEntityController.InitiateMagicAnimation();

        List<string> animalChoices = new List<string>();
        // Candidates are the feat controller's monsterCompanions minus the caster's own prefab
        // name, so the caster's own prefab is never picked.
        for(int i = 0; i < combatCycler.currentEntityController.featController.monsterCompanions.Count; i++) {
            if (combatCycler.currentEntityController.featController.monsterCompanions[i] != combatCycler.currentEntityController.featController.myPrefabName) {
                animalChoices.Add(combatCycler.currentEntityController.featController.monsterCompanions[i]);
            }
        }

        List<Vector3> chosenTiles = new List<Vector3>();
        // The count is skill_Lvl clamped to 1..cappedLevel, then to the free-tile count. The bound
        // is re-read after each removal: with 5 tiles and level 3, three tiles are picked, but
        // with 2 tiles and level 3 the bound drops to 1 after the first pick, so only one is
        // chosen.
        for(int i = 0; i < Mathf.Clamp(Mathf.Clamp(myAbilities[myAbilityNum].skill_Lvl, 1, myAbilities[myAbilityNum].cappedLevel), 0, combatCycler.potentialTiles.Count); i++) {
            chosenTiles.Add(combatCycler.potentialTiles[Random.Range(0, combatCycler.potentialTiles.Count)]);
            // Removing each chosen tile keeps two companions from sharing a destination.
            combatCycler.potentialTiles.Remove(chosenTiles[chosenTiles.Count - 1]);
            print("Chosen Tile: " + chosenTiles[chosenTiles.Count - 1]);
        }

        int numOfDistractions = chosenTiles.Count;

        print("Preparing to Summon Companions");

        yield return new WaitForSeconds(0.15f);

        List<CombatController> monsterCCs = new List<CombatController>();

        for(int i = 0; i < numOfDistractions; i++) {
            int aniRand = Random.Range(0, animalChoices.Count);
            print("Summoning: " + animalChoices[aniRand]);
            int ai = -1;
            // The spawn offset is (0.25, 0.55) times ai: up-right when the caster's sprite is
            // flipped, down-left otherwise.
            if (combatCycler.currentEC.mySpriteRenderer.flipX) {
                ai = 1;
            }

            Vector3 goToHere = combatCycler.currentEntity.transform.position + new Vector3(0.25f * ai, 0.55f * ai, 0f);    

            // Companions are added on the "enemy" side with a sorting order 5 above the caster,
            // using the caster's modSummoningMagic. Every one starts at the same offset point.
            GameObject monster = combatCycler.AddEntity(animalChoices[aniRand], goToHere, goToHere, "enemy", combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5, combatCycler.currentEntityStats.modSummoningMagic);

            CombatController monsterCc = monster.GetComponent<CombatController>();

            monsterCCs.Add(monsterCc);

            // Each companion records the caster as summoner, gets its collider enabled, runs fully
            // automatic, and is tracked in tempHeroesList.
            monsterCc.summoner = combatCycler.currentEntityController;
            monsterCc.entityController.myCollider.enabled = true;

            monsterCc.fullAuto = true;

            combatCycler.tempHeroesList.Add(monster);

            // One frame passes before the animator is touched; then the sleeping and stance flags
            // are cleared and CombatMoveX is set to 1 for walking.
            yield return new WaitForEndOfFrame();

            monsterCc.anim.SetBool("Sleeping", false);
            monsterCc.pos = goToHere;
            monsterCc.combatStartPosition = goToHere;

            monsterCc.anim.SetBool("CombatStance_OneHanded", false);
            monsterCc.anim.SetBool("CombatStance_TwoHanded", false);
            monsterCc.anim.SetBool("Constantly_Idling", false);
            monsterCc.anim.SetFloat("CombatMoveX", 1f);
        }

        for(int i = 0; i < monsterCCs.Count; i++) {
            monsterCCs[i].SetMainLayers(combatCycler.currentEntityController.mySpriteRenderer.sortingOrder + 5);
            // Turns each companion toward its destination; monsterCCs and chosenTiles share
            // indices.
            monsterCCs[i].entityController.CheckFlip(chosenTiles[i].x, monsterCCs[i].transform.position.x);
        }

        float useRealLayersTimer = 0.25f;

        List<bool> allCheckin = new List<bool>();

        // Set their move-to positions
        for (int i = 0; i < monsterCCs.Count; i++) {
            monsterCCs[i].combatStartPosition = monsterCCs[i].transform.position;
            monsterCCs[i].pos = chosenTiles[i];

            // The destination replaces the first movementList entry, or becomes that entry if the
            // list is empty.
            if (monsterCCs[i].movementList.Count > 0) {
                monsterCCs[i].movementList[0] = monsterCCs[i].pos;
            } else {
                monsterCCs[i].movementList.Add(monsterCCs[i].pos);
            }
        }

        for (int i = 0; i < monsterCCs.Count; i++) {
            allCheckin.Add(false);
        }

        // Loops every 0.01 s until every companion is flagged as arrived; allCheckin[i] tracks
        // monsterCCs[i].
        while (allCheckin.Contains(false)) {
            print("z");
            useRealLayersTimer -= 1 * Time.deltaTime;
            // After 0.25 s the temporary sorting order is replaced on each pass. EndSpellCasting
            // is started once, because castingSpell is cleared on the first pass through the inner
            // loop, and that also means only monsterCCs[0] gets makeShadow set.
            if (useRealLayersTimer <= 0) {
                for (int i = 0; i < monsterCCs.Count; i++) {
                    monsterCCs[i].SetMainLayers(9999f);

                    if (combatCycler.castingSpell) {
                        StartCoroutine(EndSpellCasting(0.45f, false));
                        combatCycler.castingSpell = false;
                        monsterCCs[i].weaponController.weaponShadow.makeShadow = true;
                    }
                }


            }

            for (int i = 0; i < monsterCCs.Count; i++) {
                // MoveTowards steps at entityMoveSpeed per second and returns the tile itself on
                // the final step, which the equality test below relies on.
                monsterCCs[i].transform.position = Vector3.MoveTowards(monsterCCs[i].transform.position, chosenTiles[i], Time.deltaTime * monsterCCs[i].entityMoveSpeed);
                monsterCCs[i].combatStartPosition = monsterCCs[i].transform.position;

                // An arrived companion stops its move animation and enters stance; this repeats on
                // each later pass while others are still walking.
                if (monsterCCs[i].transform.position == chosenTiles[i]) {
                    allCheckin[i] = true;
                    monsterCCs[i].anim.speed = 1;
                    monsterCCs[i].anim.SetFloat(Tracker.ST.gameVariables.combatMoveX, 0);
                    monsterCCs[i].ToggleStanceOn();
                }
            }

            yield return new WaitForSeconds(0.01f);
        }

        for (int i = 0; i < monsterCCs.Count; i++) {
            monsterCCs[i].pos = chosenTiles[i];

            // Waits for each companion's waking animator flag to clear before moving to the next.
            while (monsterCCs[i].anim.GetBool(Tracker.ST.gameVariables.waking)) {
                print("x");
                yield return new WaitForSeconds(0.01f);
            }

        }

        // Each companion's CombatController is disabled once all have arrived and finished waking.
        for (int i = 0; i < monsterCCs.Count; i++) {
            monsterCCs[i].isMoving = false;
            monsterCCs[i].enabled = false;
        }

        // MP is charged only after every companion has arrived. EndSpellCasting runs again here
        // with a 1 s delay and true as its second argument.
        CalculateMPLoss(combatCycler.currentEntityStats, myAbilities, null, "SummonCompanions");
        StartCoroutine(EndSpellCasting(1f, true));
        print("Summoned Companions!");
    }

    //-------------------------------------------------------------
    //--HatchYoung--------------------------------------------
    void HatchYoung() {
        

        // Same guard as in SummonCompanions: summoned entities cannot use this ability.
        if (combatCycler.currentEntityController.summoned) {
            ResetButton(true);
            ResetMods();
            if (combatCycler.enemiesList.Contains(combatCycler.currentEntity) || combatCycler.currentEntityController.heroSummoned) {
                combatCycler.attemptNum++;
                combatCycler.AutoTurnPhase1();
            }
            return;
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;
        // selectTilePosition is set along with castingSpell before HatchYoung_Phase2 starts.
        combatCycler.selectTilePosition = true;

        int myAbilityNum = Parser.GetAbilityNum(combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities, "HatchYoung");
        executingAbilityOrSpell = true;

        StartCoroutine(HatchYoung_Phase2());

        print("PREPARING TO Hatch Young!");

    }
}
