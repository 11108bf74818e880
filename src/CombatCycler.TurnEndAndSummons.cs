/*
 * Manages the combat turn sequence: it moves party equipment between combat and storage, decides
 * when a turn is over and starts the next one, and adds combatants mid-fight by swapping in a hero
 * or spawning an entity. Party data lives in parallel lists on the party controller, and the
 * combat roster lives in this class's own lists; each routine here keeps them lined up by index.
 * TurnEndAssesser is a coroutine that retries failed automatic actions and then either waits and
 * taunts or starts CycleTurn. SummonHero and AddEntity both register the new combatant in those
 * lists. CanIStillUseThisAbility and CanIStillUseThisSpell count entries in the current
 * combatant's lastSpecialUsed list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public partial class CombatCycler : MonoBehaviour
{
    /// <summary>
    /// Moves every party member's weapon and shield between the character and its equipment holder.
    /// With activate true it builds the combat weapon and shield objects; with false it puts them
    /// back into the holder and hides them. Members listed in heoroesStartedDead are skipped in
    /// both directions. When activating, the current entity's attack options are shown afterward,
    /// so currentEntity and currentEntityController must already be set.
    /// </summary>
    public void PutItemsBackIntoPlace(bool activate = true)
    {
        
        print("Swapping Items back and forth");
        Transform originalParent;
        int weaponIndex = 0;
        int shieldIndex = 0;
        // Leaving combat clears the ability mods and the ability button and always hides the
        // summon button.
        if (activate == false)//if we're deactivating
        {
            combatAbilities.ResetMods();
            combatAbilities.ResetButton(true);
            uiController.combatSummonButton.gameObject.SetActive(false);
        }
        else
        {
            // Entering combat shows the summon button only when the combatTeleportation game
            // variable is true.
            Tracker.ST.uiController.combatSummonButton.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.combatTeleportation);
        }
        // The quick bar is filled once before the equipment moves and once after, so the icons
        // match both the old and the new equipment.
        PopulateQuickBarIcons();
        // partyMembers, allCharacterStats and allCharacterCC are read with the same index i, so
        // they must stay in the same order. SummonHero keeps that order by replacing entries in
        // place.
        for (var i = 0; i < partyController.partyMembers.Count; i++)
        {
            if (heoroesStartedDead.Contains(partyController.partyMembers[i]) == false)
            {
                if (activate == false)
                {
                    // In the equipment holder, the weapon goes back to child slot 3 and the shield
                    // to slot 5. SummonHero also reads these two slots as the default weapon and
                    // shield.
                    originalParent = partyController.allCharacterStats[i].equipmentHolder.transform;
                    weaponIndex = 3;
                    shieldIndex = 5;
                }
                else
                {
                    // On activation, the parent is the character itself and both indexes point at
                    // its last child.
                    originalParent = partyController.partyMembers[i].transform;
                    weaponIndex = partyController.partyMembers[i].transform.childCount - 1;
                    shieldIndex = partyController.partyMembers[i].transform.childCount - 1;
                }

                if (partyController.allCharacterStats[i]._ItemWeapon.name != null)
                {
                    if (activate == true)
                    {//*************** If we're re-enabling the weapon, not disabling it
                        if (partyController.allCharacterCC[i].myWeapon != null)
                        {
                            // If the character currently holds a torch that is not the weapon in
                            // its stats, the torch is dropped before the stats weapon replaces it.
                            if (partyController.allCharacterCC[i].myWeapon.name.Contains("torch"))
                            {
                                print(partyController.allCharacterCC[i].myWeapon.name);
                                print(partyController.allCharacterStats[i]._ItemWeapon.name);
                                if (partyController.allCharacterCC[i].myWeapon.name != partyController.allCharacterStats[i]._ItemWeapon.name)
                                { DropTorch(); }
                            }
                        }
                        // The stats weapon becomes the combat weapon and its object is rebuilt. A
                        // dead hero still gets the object, but its sprites, stance and weapon
                        // image are not updated.
                        partyController.allCharacterCC[i].myWeapon = partyController.allCharacterStats[i]._ItemWeapon;
                        partyController.allCharacterCC[i].CreateMyWeapon();
                        if (partyController.allCharacterCC[i].isDead == false)
                        {
                            partyController.allCharacterCC[i].weaponController.SetSprites();
                            partyController.allCharacterCC[i].DetermineStance();
                            // positionIteration is reset to 0 before CycleWeaponImage, so the
                            // image cycle starts from its first position.
                            partyController.allCharacterCC[i].positionIteration = 0;
                            partyController.allCharacterCC[i].CycleWeaponImage();
                        }
                        // A torch picked up as the combat weapon also turns the torch status on
                        // and makes the combat torch the shadow controller's player light.
                        if (partyController.allCharacterCC[i].myWeapon.name.Contains("torch"))
                        {

                            PickUpTorch(partyController.allCharacterCC[i].myWeapon.transform);
                            Tracker.ST.toggleLight.torchStatus = true;
                            Tracker.ST.shadowController.playerLight = Tracker.ST.combatTorch;
                        }
                    }
                    else
                    {
                        // A temporary weapon is destroyed rather than stored, and the stats weapon
                        // falls back to whatever sits in equipment slot 3.
                        if (partyController.allCharacterCC[i].weaponIB.tempWeapon == true)
                        {
                            Destroy(partyController.allCharacterCC[i].myWeapon);
                            partyController.allCharacterStats[i]._ItemWeapon = partyController.allCharacterStats[i].equipmentHolder.transform.GetChild(3).gameObject;
                        }
                        else
                        {
                            // A regular weapon is re-parented into the holder at slot 3 and
                            // hidden, because activate is false here.
                            partyController.allCharacterCC[i].myWeapon.transform.SetParent(originalParent);
                            partyController.allCharacterCC[i].myWeapon.transform.SetSiblingIndex(weaponIndex);
                            partyController.allCharacterCC[i].myWeapon.SetActive(activate);
                        }

                        
                    }

                }
                // A shield is handled only when the shield slot is not "blank_item" and the item
                // in worn slot 5 is not of type Arrow. In every other case the shield references
                // are cleared.
                if ((partyController.allCharacterStats[i]._ItemShield.name != "blank_item") && (partyController.allCharacterStats[i].myWornEquipmentIB[5].m_ItemType.ToString() != "Arrow"))
                {
                    if (activate == true)
                    {

                        partyController.allCharacterCC[i].myShield = partyController.allCharacterStats[i]._ItemShield;
                        partyController.allCharacterCC[i].GenerateMyShield();
                        partyController.allCharacterCC[i].shieldController.SetSprites();
                        // The shield sprite names are set from the shield sprite at the
                        // character's current positionCut and from the sprite currently shown.
                        partyController.allCharacterCC[i].SetShieldNames(0, partyController.allCharacterCC[i].shieldController.thisWeaponSprite[partyController.allCharacterCC[i].positionCut], partyController.allCharacterCC[i].shieldController.mySpriteRenderer.sprite);
                        partyController.allCharacterCC[i].SetShieldLayers();

                    }
                    else
                    {
                        //Accessing the CombatController of the propper character/monster
                        partyController.allCharacterCC[i].myShield.transform.SetParent(originalParent);
                        partyController.allCharacterCC[i].myShield.transform.SetSiblingIndex(shieldIndex);
                        partyController.allCharacterCC[i].myShield.SetActive(activate);
                        
                    }
                }
                else
                {
                    // With no usable shield, all four shield references are set to null, so later
                    // code sees the character as having no shield.
                    partyController.allCharacterCC[i].myShield = null;
                    partyController.allCharacterCC[i].shieldController = null;
                    partyController.allCharacterCC[i].myShieldFakeLightingRenderer = null;
                    partyController.allCharacterCC[i].myShieldRimMaskRenderer = null;
                }
                partyController.allCharacterCC[i].SetMainLayers(9999);
            }
        }
        PopulateQuickBarIcons();


        #region Combat_Maneuvers

        // Only on activation: the current entity's weapon range is kept in tempMaxRange and
        // tempMinRange, its attack options are shown, and the button highlighter is moved to the
        // screen position of controllerPosXY.
        if (activate == true)
        {
            tempMaxRange = currentEntityController.weaponController.weaponMaxRange;
            tempMinRange = currentEntityController.weaponController.weaponMinRange;
            combatAbilities.ShowAttackOptions(currentEntity.transform.position, currentEntityController, false, false, false, "");
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(controllerPosXY);
        }
        #endregion
    }

    /// <summary>
    /// Coroutine that decides when the current turn ends. While an action cannot be completed, it
    /// retries target selection, capped by attemptNum. It then cleans up and either waits and
    /// taunts, or starts CycleTurn. If an attack or spell is still running, it leaves the turn to
    /// end on its own.
    /// </summary>
    public IEnumerator TurnEndAssesser()
    {
       
        print("************Assessing Turn End*******************");

        
            // When forceEnd is already true, the retry loop is skipped and the code goes straight
            // to cleanup, which also sets forceEnd back to false.
            if (forceEnd == false)//checking this twice - once at the beginning and once after we run this exception.
            {
                // The assessingTurnEnd flag stops a second copy of this coroutine from running at
                // the same time. It is set just below and cleared only during cleanup.
                if (assessingTurnEnd)//If we're already assessing the turn end, then we can halt here.
                {
                    print("Assess TURN END is already running, closing");
                    yield break;
                }

                assessingTurnEnd = true;
                float timeTaken = 0;
                // The loop runs until the end conditions are met or attemptNum reaches 12.
                // attemptNum is a field and is not reset here, so a count left over from earlier
                // retries shortens the loop. Leaving the loop at the cap still falls through to
                // cleanup and the turn cycle.
                endConditionsMet = false;
                // This will run until there are no more combat actions
                while (endConditionsMet == false && attemptNum < 12)//Max attempt number.


                {
                // If forceEnd is set while the loop is running, the coroutine stops without doing
                // cleanup.
                if (forceEnd == true)
                {
                    yield break;
                }
                    // While an ability or spell is executing, the coroutine waits one frame and
                    // then continues with the same iteration.
                    if (combatAbilities.executingAbilityOrSpell == true)
                    {
                        yield return null;
                    }



                    if (enemiesList.Contains(currentEntity))
                    {
                        timeTaken += Time.deltaTime;
                    }
                    // If the number of possible targets minus the number of failed targets is = to 0, then there is no action to take.
                    if (failedToCompleteAnAction == true)
                    {
                        if (cannotReachTarget == true)
                        {
                            // A retry is considered only when an action failed, the target was
                            // unreachable, and at least as many targets failed as there were
                            // potential targets. For example, 3 failed out of 3 potential targets
                            // qualifies, but 2 out of 3 keeps waiting.
                            if (failedTargets.Count >= potentialTargets.Count)
                            {
                                if ((currentEntityController.onAuto == false) && (currentEntityController.fullAuto == false))
                                {
                                    print("This was a regular attempt");
                                }
                                print("IM DONE!!!!!!!!!!!!!!!!!!");
                                // With no actions left in actionList, the turn is allowed to end.
                                if (actionList.Count <= 0)
                                {
                                    endConditionsMet = true;
                                    print("Chosen Tile: " + chosenTile);
                                    print("Setting END CONDITIONS MET to True B");

                                }
                                else if ((currentEntityController.usingAutoButton == false) && (Tracker.ST.partyController.partyMembers.Contains(currentEntity) == true))
                                {
                                    // A party member that is not using the auto button goes back
                                    // to manual control. The flags and attemptNum are reset, so
                                    // the loop keeps polling without ending the turn.
                                    print("Not using auto-button. Reverting to normal turn");
                                    failedToCompleteAnAction = false;
                                    cannotReachTarget = false;
                                    currentEntityController.onAuto = false;
                                    attemptNum = 0;
                                    endConditionsMet = false;
                                }
                                else
                                {
                                    // Otherwise the failed targets are cleared, the target list is
                                    // rebuilt, and attemptNum goes up by one before a new
                                    // automatic action is chosen.
                                    print("SELECT A NEW ACTION");
                                    failedToCompleteAnAction = false;
                                    cannotReachTarget = false;
                                failedTargets.Clear();
                                SetUpFillingTargets();
                                    attemptNum++;
                                    print("Attempt Number: " + attemptNum);
                                    if ((currentEntityController.usingAutoButton == false) && (Tracker.ST.partyController.partyMembers.Contains(currentEntity) == true))
                                    {
                                        print("Not using auto-button. Reverting to normal turn");
                                        GF.XMarkTarget(mousePosXY);
                                        failedToCompleteAnAction = false;
                                        cannotReachTarget = false;
                                        currentEntityController.onAuto = false;
                                        attemptNum = 0;
                                        endConditionsMet = false;
                                    }
                                    else
                                    {
                                        print("using using auto-button, or a monster or summon. Autoturnpahse1");
                                        // Monsters, summons and heroes using the auto button pick
                                        // their next action through AutoTurnPhase1.
                                        AutoTurnPhase1();

                                    }
                                }

                            }

                        }
                    }
                    // Each loop pass waits 0.01 seconds, so 12 attempts cannot all happen within
                    // one frame.
                    yield return new WaitForSeconds(0.01f);
                }

            if (forceEnd == true)
            {
                yield break;
            }
            // If an ability is still executing after the loop, the coroutine stops here, skipping
            // cleanup and the turn cycle.
            if (combatAbilities.executingAbilityOrSpell == true)
            {
                yield break;
            }
            if (forceEnd == true)
            {
                yield break;
            }
            }
            // Cleanup clears both highlight holders and the in-progress flags, so a later call can
            // run the assessment again.
            forceEnd = false;
            #region CleanUp
            print("Cycling the turn because there are no more actions to take");
            combatAbilities.EmptyHighlightHolder();
            combatAbilities.EmptySecondaryHighlightHolder();
            turnInProgress = false;
            assessingTurnEnd = false;
            print("Were end conditions met? " + endConditionsMet);
            print("Cycling after Attempt Number: " + attemptNum);
            #endregion


            print("Testing whether this got here wrongly by checking for active attack");
            // The turn is cycled here only when the animator's Attacking bool is false, the
            // current state on layer 0 is not tagged Attacking, and no spell is being cast. In
            // every other case the running attack ends the turn.
            if (currentEntityController.anim.GetBool("Attacking") == false)
            { 
            if (currentEntityController.anim.GetCurrentAnimatorStateInfo(0).IsTag("Attacking") == false)
            {
                if (castingSpell == false)//There's a weird Bug where the monster gets treated as still attacking, when it really isn't. This just pushes it through.                                 
                {
                    // The cycle counter goes up before either of the two ways of ending the turn
                    // below.
                    IncreaseCycleNum(); //Only if no attack animation.
                    print("No active attack");
                    // An entity with a moveLimit above 0 taunts first, and WaitBeforeCycle runs
                    // with a 1.25 second delay. An entity with a moveLimit of 0 or less starts
                    // CycleTurn right away.
                    if (currentEntityController.moveLimit > 0)
                    {
                        print("Waiting before ending turn for " + currentEntity.name);
                        InitiateTaunt();
                        turnInProgress = false;
                        StartCoroutine(WaitBeforeCycle(1.25f, currentEntityController));
                        yield break;
                    }
                    else
                    {
                        print("No wait to end turn for " + currentEntity.name);
                        print("cyclTurn at 10");
                        // The CycleTurn coroutine is kept in the combatCycler field so it can be
                        // referred to later.
                        combatCycler = CycleTurn();
                        turnInProgress = false;
                        StartCoroutine(combatCycler);
                        yield break;
                    }
                }
                }
            }
            print("Active Attack. Turn will end on it's own");
        
    }

    /// <summary>
    /// Puts the current combatant into its taunt pose. Stance is switched off, the taunt animator
    /// bool is set, and the weapon and shield offsets switch to their taunt values. The animator,
    /// sprite and shadow renderers are also turned on, in case they were off.
    /// </summary>
    public void InitiateTaunt()
    {
        currentEntityController.ToggleStanceOff();
        currentEntityController.anim.SetBool(Tracker.ST.gameVariables.taunt, true);
        currentEntityController.weaponOffsetHolder = currentEntityController.weaponOffsetTaunt;
        currentEntityController.shieldOffsetHolder = currentEntityController.shieldOffsetTaunt;
        // positionIteration 1 selects the weapon image position that goes with the taunt pose.
        currentEntityController.positionIteration = 1;
        currentEntityController.anim.enabled = true;
        currentEntityController.mySpriteRenderer.enabled = true;
        currentEntityController.myShadowSpriteRenderer.enabled = true;
    }

    /// <summary>
    /// Replaces the current party combatant with a newly spawned hero named heroName, in the same
    /// slot of every party and combat list. It then makes that hero the current entity and starts a
    /// new turn cycle. The original combatant is disabled and moved far off screen, and is kept in
    /// originalSwap. summoningHero stays true for the whole swap.
    /// </summary>
    public void SummonHero(string heroName)
    {
        print("Summoning Hero");
        summoningHero = true;
        prefab = (Resources.Load("Prefabs/Effects/summon_hero_1-1") as GameObject);
        // The hero's base data is found by name in the database collection. This is the data
        // copied into the new hero's stats further down.
        HeroBase heroBase = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, heroName)];
        GameObject vortex = Instantiate(prefab, currentEntity.transform.position, Quaternion.identity);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[36], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // The vortex is given a z of 10, keeping its x and y.
        vortex.transform.localPosition = new Vector3(vortex.transform.localPosition.x, vortex.transform.localPosition.y, 10);
        // The current entity is passed to GF.ChangeSizeOverTime with a target value of 0 over
        // 0.25, while the new hero further down gets 1.
        StartCoroutine(GF.ChangeSizeOverTime(currentEntity, 15f, 0f, 0.25f, false));
        originalSwap = currentEntity;
        int orderInt = 60;

        GameObject swappedCharacter = GetComponent<SpawnEntites>().SpawnCharacter(heroName, Vector3.zero);
        this.swappedCharacter = swappedCharacter;
        CombatController CC = swappedCharacter.GetComponent<CombatController>();

        // The current entity must be in every list used here. Otherwise IndexOf returns -1 and
        // Insert throws ArgumentOutOfRangeException.
        int partyIndex = Tracker.ST.partyController.partyMembers.IndexOf(currentEntity);
        swappedIndex = partyIndex;
        int entityIndex = Tracker.ST.partyController.allCharacterCC.IndexOf(currentEntityController);

        // Each list gets the new hero inserted at the current entity's index, and the entry pushed
        // to index + 1 is then removed, which replaces it in place. For example, [A, B, C] with B
        // at index 1 becomes [A, H, B, C] and then [A, H, C].
        Tracker.ST.partyController.partyMembers.Insert(partyIndex, swappedCharacter);
        Tracker.ST.partyController.allCharacterCC.Insert(entityIndex, CC.entityController.combatController);
        Tracker.ST.partyController.allCharacterControllers.Insert(entityIndex, CC.entityController);
        Tracker.ST.partyController.allCharacterStats.Insert(entityIndex, CC.entityStats);
        Tracker.ST.database._heroBase.Insert(partyIndex, CC.entityStats.heroBase);

        // The combat roster lists use their own indexes. allCombatController and allEntityStats
        // reuse the index from allEntitiesList, so they must be in the same order as that list.
        int index = allEntitiesList.IndexOf(currentEntity);
        allEntitiesList.Insert(index, swappedCharacter);
        int index2 = allLivingEntitiesList.IndexOf(currentEntity);
        allLivingEntitiesList.Insert(index2, swappedCharacter);
        allCombatController.Insert(index, CC);
        allEntityStats.Insert(index, CC.entityStats);
        int index3 = heroesList.IndexOf(currentEntity);
        heroesList.Insert(index3, swappedCharacter);

        // The old entity's controller is turned off before its list entries are dropped.
        currentEC.enabled = false;
        //Removing
        Tracker.ST.partyController.partyMembers.RemoveAt(partyIndex + 1);
        // All five party lists are trimmed at partyIndex + 1. This matches the insert positions
        // only when the hero's index in allCharacterCC equals its index in partyMembers.
        Tracker.ST.partyController.allCharacterCC.RemoveAt(partyIndex + 1);
        Tracker.ST.partyController.allCharacterControllers.RemoveAt(partyIndex + 1);
        Tracker.ST.partyController.allCharacterStats.RemoveAt(partyIndex + 1);
        Tracker.ST.database._heroBase.RemoveAt(partyIndex + 1);

        allEntitiesList.RemoveAt(index + 1);
        allLivingEntitiesList.RemoveAt(index2 + 1);
        allCombatController.RemoveAt(index + 1);
        allEntityStats.RemoveAt(index + 1);

        heroesList.RemoveAt(index3 + 1);

        // The collider stays off while the hero is set up and is turned back on near the end of
        // the swap.
        CC.disableAfterRun = true;
        CC.combatCycler = this;

        CC.entityController.myCollider.enabled = false;



        // The initiative roll is a float taken between initiative - 5 and initiative + 5. For
        // example, an initiative of 12 gives a value from 7 to 17.
        CC.entityStats.rolledInitiative = Random.Range(CC.entityStats.initiative - 5, CC.entityStats.initiative + 5);

        CC.entityController.mySpriteRenderer.sortingOrder = orderInt;

        Tracker.ST.partyController.characterStats = CC.entityStats;

        // Hero values are copied from the base data into the new stats before skills, abilities,
        // spells and traits are handed out.
        database.CopyHeroValues(heroBase, CC.entityStats);




        int thisHeroSlot = partyIndex;

        // Skills, abilities and spells are added only when the hero's base has none yet. Revised
        // starting abilities, when present, replace the regular starting abilities before that
        // check. Traits are always added.
        if (heroBase.mySkills.Count == 0) { Tracker.ST.partyController.AddSkillsToHero(thisHeroSlot, database.availableSkills); }
        if (CC.entityStats.heroBase.myRevisedStartingAbilities.Count > 0) { CC.entityStats.myStartingAbilities = CC.entityStats.heroBase.myRevisedStartingAbilities; }
        if (heroBase.myAbilities.Count == 0) { Tracker.ST.partyController.AddAbilitiesToHero(thisHeroSlot, CC.entityStats.myStartingAbilities); }
        if (CC.entityStats.heroBase.mySpells.Count == 0)
        {
            if (CC.entityStats.myStartingSpells != null)
            {
                if (CC.entityStats.myStartingSpells.Count > 0)
                {
                    Tracker.ST.partyController.AddSpellsToHero(thisHeroSlot, CC.entityStats.myStartingSpells, true);
                }                
            }
        }
        Tracker.ST.partyController.AddTraitsToHero(thisHeroSlot, CC.entityStats.myStartingTraits);



        // Items are generated for the party slot that now holds the new hero, so the slot must
        // already be replaced at this point.
        Tracker.ST.partyController.GeneratePlayerItems(Tracker.ST.partyController.partyMembers[thisHeroSlot], thisHeroSlot);



        // Every item object in the equipment holder is hidden, and the stats then take slot 3 as
        // the weapon and slot 5 as the shield.
        for (int i = 0; i < CC.entityStats.equipmentHolder.transform.childCount; i++)
        {
            CC.entityStats.equipmentHolder.transform.GetChild(i).gameObject.SetActive(false);
        }
        Tracker.ST.partyController.MakeSpellsAvailable(Tracker.ST.partyController.partyMembers[thisHeroSlot]);
        Tracker.ST.partyController.AssignTrueNames();
        Tracker.ST.partyController.AssessMaxDrainStats();
        CC.entityStats.CalculateEquipmentBonuses();
        CC.entityStats.AssignWearableItems();
        CC.enabled = true;

        CC.fled = false;
        CC.hasMoved = false;
        CC.positionIteration = 0;
        EntityController entityController = CC.entityController;
        entityController.anim.SetBool(Tracker.ST.gameVariables.playingMusic, false);
        entityController.anim.SetBool(Tracker.ST.gameVariables.sleeping, false);
        entityController.entityState.sleeping = false;
        // Start is called directly to initialise the controller, which is then disabled and marked
        // as being in combat.
        entityController.Start();
        entityController.enabled = false;
        entityController.inCombat = true;
        CC.combatStartPosition = CC.defaultStartPosition;
        entityController.entityStats._ItemWeapon = entityController.entityStats.equipmentHolder.transform.GetChild(3).gameObject;
        entityController.entityStats._ItemShield = entityController.entityStats.equipmentHolder.transform.GetChild(5).gameObject;
        CC.featController.combatCycler = this;
        // The hero is briefly placed at entityStartPosition and detached from any parent. It is
        // then moved onto the old entity's position, which the old entity still holds until
        // further down.
        swappedCharacter.transform.position = entityStartPosition;
        swappedCharacter.transform.parent = this.transform;
        swappedCharacter.transform.parent = null;
        entityController.entityShadows.playerLight = combatTorchImage;
        float tempInitiative = CC.entityStats.initiative;
        // This second roll overwrites the initiative rolled earlier in this method.
        CC.entityStats.rolledInitiative = Random.Range(tempInitiative - 5, tempInitiative + 5);
        // A character that was activated before has its entity shadows and, where needed, its
        // weapon shadow re-awakened, and is re-enabled through ReEnable.
        if (CC.iveBeenActivatedAlready)
        {
            entityController.entityShadows.Awake();
            CC.ReEnable();
            WeaponController WC = CC.myWeapon.GetComponent<WeaponController>();
            if (WC.iveBeenActivatedBefore)
            {
                WC.weaponShadow.Awake();
            }
        }
        swappedCharacter.transform.position = currentEntity.transform.position;
        CC.pos = swappedCharacter.transform.position;
        CC.featController.RunTraits("oneTime", "SendMessage");
        CC.entityStats.myBuffer.name = "entityBuffer_" + CC.name;
        // The usage history is reset to a single empty entry. The per-combat limit checks below
        // count matches against this list.
        CC.lastSpecialUsed.Clear();
        CC.lastSpecialUsed.Add("");




        // The cyan outline flash is played only when noNewMonsters is true.
        if (noNewMonsters)
        {
            StartCoroutine(combatAbilities.ActivateOutlineFlash(0, CC, CC.entityController.outlinerSpriteRenderer, new Color(0, 1, 1, 0.3f), 1f, 1f, 3f, true, false, 0f, 0, 0));
        }
        swappedCharacter.transform.localScale = new Vector3(.1f, .1f, 1f);
        StartCoroutine(GF.ChangeSizeOverTime(swappedCharacter, 15f, 1f, 0.25f, false));

        // From here on, the "current" fields all point at the new hero. The portrait in its UI
        // slot is set from its first sprite.
        currentEntity = swappedCharacter;
        currentEntityController = CC;
        currentEntityStats = CC.entityStats;
        currentEC = CC.entityController;
        CC.enabled = true;
        uiController.ui_playerSlots[thisHeroSlot].GetComponent<Image>().sprite = currentEC.mySprites[0];
        // Any running turn-end assessment is stopped before the new CycleTurn starts, so it cannot
        // end the new hero's turn.
        StopCoroutine(turnEndAssesser);
        turnInProgress = false;
        turnAffectingActionInProgress = false;
        print("cyclTurn at 11");
        combatCycler = CycleTurn();
        StartCoroutine(combatCycler);
        Tracker.ST.uiController.combatSummonButton.interactable = false;
        //Turn Off Original
        originalSwap.transform.position = new Vector3(100, 100, -1);
        originalSwap.GetComponent<CombatController>().enabled = false;
        CC.entityController.myCollider.enabled = true;
        CC.anim.speed = 1;
        // A yellow hidden-outline sprite is created only if the hero has none yet. Either way, it
        // is registered in hiddenOutliners and starts hidden.
        if (CC.behindSomethingSR == null)
        {
            GameObject hiddenImage = combatAbilities.CreateHiddenOutliner(CC, new Color(1f, 1f, 0f, 1));
            hiddenImage.name = "hiddenFrame";
            hiddenImage.SetActive(false);
            CC.behindSomethingSR = hiddenImage.GetComponent<SpriteRenderer>();
        }
        CC.behindSomethingSR.gameObject.transform.localScale = Vector3.one;
        hiddenOutliners.Add(CC.behindSomethingSR);
        CC.behindSomethingSR.gameObject.SetActive(false);
        summoningHero = false;


    }

    /// <summary>
    /// Spawns a combatant from a Resources prefab, levels it, and adds it to the roster lists. It
    /// also gives the combatant a health slider and returns the new object. heroOrEnemy is compared
    /// with "enemy" and "hero". Any other value still adds the combatant to allEntitiesList,
    /// allLivingEntitiesList, the slider lists, allCombatController and allEntityStats.
    /// </summary>
    public GameObject AddEntity(string entityName, Vector3 addLocations, Vector3 destinationLocations, string heroOrEnemy, int startLayer, float summoningBonus)
    {
        int orderInt = 60;
        GameObject entityToAdd = null;
        // The destination passed in is replaced by addLocations rounded to whole coordinates. For
        // example, (2.6, -1.2, 0) becomes (3, -1, 0).
        destinationLocations = Vector3Int.RoundToInt(addLocations);

        // Enemies load from Prefabs/Monsters and everything else loads from Prefabs/Characters. If
        // that load finds nothing, the Monsters folder is tried as well.
        if (heroOrEnemy == "enemy")
        { entityToAdd = Resources.Load("Prefabs/Monsters/" + entityName) as GameObject; }
        else
        { entityToAdd = Resources.Load("Prefabs/Characters/" + entityName) as GameObject; }

        if (entityToAdd == null)
        {
            entityToAdd = Resources.Load("Prefabs/Monsters/" + entityName) as GameObject;
        }

        // activelySummoning is true only while Instantiate runs, which is when the new object's
        // Awake and OnEnable run.
        combatAbilities.activelySummoning = true;
        
        GameObject newEntityObject = Instantiate(entityToAdd, addLocations, Quaternion.identity);


        combatAbilities.activelySummoning = false;
        CombatController originalCombatController = newEntityObject.GetComponent<CombatController>();
        // The summoning bonus is added to LVL before LevelMonster runs, so the leveling uses the
        // raised level.
        originalCombatController.entityStats.LVL += summoningBonus;


        if (heroOrEnemy == "hero")
        { originalCombatController.entityStats.entityController.combatController.heroSummoned = true; }
        originalCombatController.entityStats.LevelMonster();

        originalCombatController.featController.combatCycler = this;




        originalCombatController.entityStats.AssignTraits();


        originalCombatController.entityStats.LevelExtra();

        originalCombatController.entityController.entityState.sleepingAtCombat = false;


        originalCombatController.disableAfterRun = true;


        EntityController enC = originalCombatController.entityController;
        if (enC.entityState.sleeping == true)
        {
            // Only a sleeping entity is moved to the rounded position, and its pos field is kept
            // in sync.
            newEntityObject.transform.position = destinationLocations;
            originalCombatController.pos = newEntityObject.transform.position;
        }


        enC.enabled = true;
        originalCombatController.combatCycler = this;

        // Summoned enemies are flagged as summoned and drop no items.
        if (heroOrEnemy == "enemy")
        {
            enemiesCControllers.Add(originalCombatController);

            originalCombatController.summoned = true;
            originalCombatController.dropItems = false;
        }
        EntityStats entityStatsHolder = originalCombatController.entityStats;


        newEntityObject.name = entityName;

        enC.myCollider.enabled = false;

        entityStatsHolder.rolledInitiative = Random.Range(entityStatsHolder.initiative - 5, entityStatsHolder.initiative + 5);

        allEntitiesList.Add(newEntityObject);
        // Enemies go into allEnemiesList, allEnemiesCC and enemiesList, and heroes go into
        // heroesList. Both kinds go into allEntitiesList and allLivingEntitiesList.
        if (heroOrEnemy == "enemy")
        { allEnemiesList.Add(newEntityObject);
            allEnemiesCC.Add(originalCombatController);
        }
        else if (heroOrEnemy == "hero")
        { heroesList.Add(newEntityObject); }
        allLivingEntitiesList.Add(newEntityObject);
        if(heroOrEnemy == "enemy")
        { enemiesList.Add(newEntityObject); }



        enC.mySpriteRenderer.sortingOrder = orderInt;
        originalCombatController.enabled = true;
        orderInt++;
        // The object was just added to allEntitiesList, so the counter is appended to its name.
        // For example, "goblin" with numberIterator 4 becomes "goblin4", and the counter moves on
        // to 5.
        if (allEntitiesList.Contains(newEntityObject))
        {
            newEntityObject.name = newEntityObject.name + numberIterator;
            numberIterator++;
        }
        // An empty prefab name on the feat controller is filled with the loaded prefab's name.
        if (originalCombatController.featController.myPrefabName == "")
        {
            originalCombatController.featController.myPrefabName = entityToAdd.name;
        }
        originalCombatController.featController.RunTraits("oneTime", "SendMessage");

        if (originalCombatController.featController.baseStatChange != null)
        {
            originalCombatController.featController.baseStatChange.Initiate();
            
        }
        // loreBoostName and loreBoostValue are parallel lists. The lore bonus is added only once
        // per prefab name, no matter how many copies are spawned.
        if (loreBoostName.Contains(entityToAdd.name) == false)
        {
            loreBoostName.Add(entityToAdd.name);
                #region Lore_Equation
                loreBoostValue.Add(generateMonsterRoster.GetLoreBonus(entityToAdd.name, originalCombatController.featController.m_CreatureType.ToString(), originalCombatController.featController.m_CreatureTypeSecondary.ToString(), originalCombatController.featController.m_BodyType.ToString()));
            #endregion
        }
        // allEntitiesID stores statSliderCC.Count - 1, which is this combatant's index in
        // statSliderCC. For example, the fourth combatant added gets 3.
        statSliderCC.Add(originalCombatController);


        entityStatsHolder.myBuffer.name = "entityBuffer_" + newEntityObject.name;

        GameObject entitySlider = Instantiate(uiController.combatStatSlider, new Vector3(0, 0, 0), Quaternion.identity);
        Vector2 posWorld = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(newEntityObject.transform.position);
        entitySlider.transform.SetParent(uiController.combatStatSlidersGroup, true);
        entitySlider.transform.position = posWorld;
        entitySlider.GetComponent<RectTransform>().localScale = new Vector3(.9f, .15f, 1);
        entitySlider.name = newEntityObject.name;
        originalCombatController.mySlider = entitySlider.GetComponent<Slider>();
        uiController.allEntitiesID.Add(statSliderCC.Count - 1);

        uiController.combatStatSliders.Add(originalCombatController.mySlider);
        
        // The HP label is child 3 of the slider.
        originalCombatController.sliderText = entitySlider.transform.GetChild(3).GetComponent<Text>();
        // The label reads "HP / max HP". When HP is above the maximum, both numbers show HP, so
        // 120 HP against a maximum of 100 reads "120 / 120".
        originalCombatController.sliderText.text = originalCombatController.entityStats.totalHitPoints + " / " + originalCombatController.entityStats.totalMaxHP;
        if (originalCombatController.entityStats.totalHitPoints > originalCombatController.entityStats.totalMaxHP)
        { originalCombatController.sliderText.text = originalCombatController.entityStats.totalHitPoints + " / " + originalCombatController.entityStats.totalHitPoints; }
        uiController.sliderHPIndicators.Add(originalCombatController.sliderText);

        // When the monster base says HP is not known, the slider is hidden and left out of
        // activeSliders.
        if (Parser.GetMonsterBase(entityToAdd.name).knowHP == false)
        {
            entitySlider.SetActive(false);
        }
        else
        {
            activeSliders.Add(uiController.combatStatSliders[uiController.combatStatSliders.Count - 1]);
        }

        allCombatController.Add(originalCombatController);
        allEntityStats.Add(originalCombatController.entityStats);

        enC.CheckTileType(newEntityObject.transform.position);
        if (enC.waterFading == true && originalCombatController.waterCoroutineActive == false)//This should fix a bug where they don't show water effects until they start moving
        {
            StartCoroutine(originalCombatController.FadeWater());
        }
        originalCombatController.SetMainLayers(startLayer);
        // The layers are set now and again at the end of the frame through FramDelayFunction, so
        // the value applies after the rest of that frame has run.
        StartCoroutine(FramDelayFunction(originalCombatController, "SetMainLayers", startLayer));
        originalCombatController.combatStartPosition = newEntityObject.transform.position;

        originalCombatController.lastSpecialUsed.Clear();
        originalCombatController.lastSpecialUsed.Add("");
        // Sleeping entities begin with InitiateStaticEntry.
        if (originalCombatController.entityController.entityState.sleeping == true)
        {
            StartCoroutine(originalCombatController.InitiateStaticEntry());
        }

        
        if (originalCombatController.behindSomethingSR == null)
        {
            GameObject hiddenImage = combatAbilities.CreateHiddenOutliner(originalCombatController, new Color(1f, 1f, 0f, 1));
            hiddenImage.name = "hiddenFrame";
            hiddenImage.SetActive(false);
            originalCombatController.behindSomethingSR = hiddenImage.GetComponent<SpriteRenderer>();
        }
        originalCombatController.behindSomethingSR.gameObject.transform.localScale = Vector3.one;
        hiddenOutliners.Add(originalCombatController.behindSomethingSR);
        originalCombatController.behindSomethingSR.gameObject.SetActive(false);

        return newEntityObject;
    }
    

    /// <summary>
    /// Waits until the end of the current frame and then calls a method on cC. For "SetMainLayers"
    /// it passes functionInt. For any other name it calls SendMessage with the name only, without
    /// the number.
    /// </summary>
    public IEnumerator FramDelayFunction(CombatController cC, string functionToDelay, int functionInt)
    {
        yield return new WaitForEndOfFrame();
        if (functionToDelay == "SetMainLayers")
        {
            cC.SetMainLayers(functionInt);
        }
        else
        {
            cC.SendMessage(functionToDelay);
        }
    }

    /// <summary>
    /// Counts how often the ability name appears in the current combatant's lastSpecialUsed list
    /// and allows use while that count is below timesPerCombat. For example, a limit of 2 with two
    /// "Bash" entries returns false.
    /// </summary>
    public bool CanIStillUseThisAbility(string thisAbilityName)
    {
        int abilityCount = 0;
        for (var i = 0; i < currentEntityController.lastSpecialUsed.Count; i++)
        {
            if (currentEntityController.lastSpecialUsed[i] == thisAbilityName) { abilityCount++; }
        }

        // The ability base is found among the current stats' abilities. The comparison reads
        // timesPerCombat from that result.
        AbilityBase abilityBase = Parser.GetAbilityBase(currentEntityStats.skillsHolder.myAbilities, thisAbilityName);
        print("I can still use this ability: " + (abilityCount < abilityBase.timesPerCombat));
        return abilityCount < abilityBase.timesPerCombat;
    }

    /// <summary>
    /// Same count-against-limit check as for abilities, except that a silenced combatant is refused
    /// before anything is counted.
    /// </summary>
    public bool CanIStillUseThisSpell(string thisSpellName)
    {
        int spellCount = 0;
        if (currentEntityStats.silenced == true)
        {
            return false;
        }
        for (var i = 0; i < currentEntityController.lastSpecialUsed.Count; i++)
        {
            if (currentEntityController.lastSpecialUsed[i] == thisSpellName) { spellCount++; }
        }

        SpellBase spellBase = Parser.GetSpellBase(currentEntityStats.skillsHolder.mySpells, thisSpellName);
        return (spellCount < spellBase.timesPerCombat);
    }

    /// <summary>
    /// Mirrors the current combatant horizontally: its sprite, shadow, every outliner and its
    /// weapon.
    /// </summary>
    public void FlipCharacter()
    {
        // Flipping is ignored while an ability is in progress or a response is awaited. It is also
        // skipped for rooted or stunned combatants.
        if (abilityInProgress ==  true || waitingForResponse == true)
        { return; }
        if ((currentEntityStats.rooted == false) && (currentEntityStats.stunned == false))
        {

            // Each renderer's flipX is inverted rather than set to a fixed side, so two calls
            // restore the original facing.
            currentEntityController.mySpriteRenderer.flipX = (currentEntityController.mySpriteRenderer.flipX == false);
            currentEntityController.myShadowSpriteRenderer.flipX = (currentEntityController.myShadowSpriteRenderer.flipX == false);
            // The outliner is set to the shadow's facing, after the shadow has
            // already been flipped.
            currentEntityController.entityController.outlinerSpriteRenderer.flipX = currentEntityController.myShadowSpriteRenderer.flipX;

            // Extra outliners that are null are skipped. The rest take the same facing as the
            // shadow.
            for (int i = 0; i < currentEntityController.entityController.extraOutliners.Count; i++)
            {
                if (currentEntityController.entityController.extraOutliners[i] != null)
                {
                    currentEntityController.entityController.extraOutliners[i].flipX = currentEntityController.myShadowSpriteRenderer.flipX;
                }
            }//The problem with this is that the helmet outliners need to be targeted by name. And the normal outliner has the same name as well


            currentEntityController.FlipWeapon();
        }
    }

    public void DisableTempBlockers()
    {
        if (tempBlockers != null)
        { tempBlockers.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Adds every surrounding-tile offset to the party's campPlacement list, then removes each
    /// point where a Physics2D raycast against blockMask hits a collider. The list is not cleared
    /// first, so points from earlier calls are checked again.
    /// </summary>
    public void FindCampPlacement()
    {
        for (int i = 0; i < surroundingTiles.Count; i++)
        {
            Tracker.ST.partyController.campPlacement.Add(Vector3.zero + surroundingTiles[i]);

        }

        // The loop walks backward, so RemoveAt does not shift the entries that are still waiting
        // to be checked.
        for (int i = Tracker.ST.partyController.campPlacement.Count - 1; i > -1; i--)
        {
            RaycastHit2D potentialIndex = Physics2D.Raycast(Tracker.ST.partyController.campPlacement[i], Vector3.forward, 5, blockMask);
            if (potentialIndex.collider != null)
            {
                Tracker.ST.partyController.campPlacement.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Shows the current hero's pending action in the action panel when the "CombatText" preference
    /// is nonzero. PlayerPrefs.GetFloat returns 0 for a missing key, so in that case nothing is
    /// shown. The panel is hidden first and shown again only when one of the cases below applies.
    /// </summary>
    public void CheckForActionText()
    {
        if (PlayerPrefs.GetFloat("CombatText") != 0)
        { 
        Tracker.ST.uiController.actionPanel.gameObject.SetActive(false);
        if (currentEntity)
        {
            // Only heroes that were not summoned get the text.
            if ((heroesList.Contains(currentEntity)) && (currentEntityController.heroSummoned == false))
            {
                // While a response is awaited and neither the attack nor the cast animation is
                // playing, the panel shows the ability name in a colour tag, followed by its
                // action text.
                if (waitingForResponse == true)
                {
                    if (currentEC.anim.GetBool(Tracker.ST.gameVariables.attacking) == false)
                    {
                        if (currentEC.anim.GetBool(Tracker.ST.gameVariables.castSpell) == false)
                        {
                            string cleanActionText1 = "<color=#FFE017>" + accurateAbilityName + ":     </color>";
                            string cleanActionText2 = abilityActionText;
                            Tracker.ST.uiController.actionPanel.gameObject.SetActive(true);
                            Tracker.ST.uiController.actionPanelText.text = cleanActionText1 + cleanActionText2;
                        }
                    }
                }
                else if (animated_movement_highlighter != null)
                {
                    // Otherwise, when a movement highlighter exists and the hero is not moving,
                    // the panel shows "Move".
                    if (currentEC.anim.GetBool(Tracker.ST.gameVariables.isMoving) == false)
                    {
                        string cleanActionText1 = "Move";
                        Tracker.ST.uiController.actionPanel.gameObject.SetActive(true);
                        Tracker.ST.uiController.actionPanelText.text = cleanActionText1;

                    }
                }
            }
        }
        }
    }
		/// <summary>
		/// Starts the DelayedShakeIE coroutine with the given duration, amount and delay, so
		/// callers that cannot start coroutines themselves can trigger the shake.
		/// </summary>
		public void DelayedShake(float duration, float amount, float delayTime)
		{
			StartCoroutine(DelayedShakeIE(duration, amount, delayTime));
		}
}
