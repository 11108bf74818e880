/*
 * Runs the end-of-combat sequence as a single coroutine that is part of the CombatCycler
 * component. It stops the turn cycle and clears the combat UI and buffs. It then awards experience
 * and handles level-ups, and shows queued skill alerts. On a victory it builds the dead-enemy
 * icons, loot and gold stash, then fills the inventory and results text, applies first aid, and
 * plays the enemy death animations. Waits between the steps pace the sequence. Other state also
 * depends on it: the roundOverPreEmpt guard, the trainingValue divisor, the parallel party lists,
 * and the justFled and allDied flags, which decide victory, flight or defeat.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class CombatCycler : MonoBehaviour
{

    #region CombatResoltuion
    /// <summary>
    /// Coroutine that tears down a finished fight and presents its results. Most steps run in order
    /// in one frame. The yields space out the fanfare, the level-up sounds, the alerts and the
    /// enemy death animations. Steps after a yield rely on earlier steps having finished, so moving
    /// code across a yield changes what state it sees.
    /// </summary>
    IEnumerator CombatResolution()
    {
       
        // Re-entry guard: the flag is set further down before the first yield, so a second start
        // of this coroutine after that point exits at once instead of resolving the fight twice.
        if (roundOverPreEmpt) { yield break; }
        // Halts the running turn-cycle coroutine first so no further turns advance while the fight
        // is being torn down.
        StopCoroutine(combatCycler);

        
        Tracker.ST.uiController.ClearCombatSlots();

        // Unity's implicit bool on the sprite reference means the tooltip button sprite is only
        // swapped when an asset is assigned.
        if (Tracker.ST.uiController.combatCycler.infoButtonNormal)
        {
            Tracker.ST.uiController.combatTooltipButton.GetComponent<Image>().sprite = Tracker.ST.uiController.combatCycler.infoButtonNormal;
        }
        
        // Inventory counts are logged here and again at the very end, so any item change made
        // during resolution shows up in the log.
        print("IB Count: " + Tracker.ST.partyController.inventoryItems.Count.ToString());
        print("SB Count: " + Tracker.ST.partyController.inventoryItemsSB.Count.ToString());
        print("Item Count: " + Tracker.ST.partyController.inventoryHolder.childCount.ToString());
        Tracker.ST.floatingToolTip.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.floatingToolTip2.SetActive(false);
        Tracker.ST.uiController.actionPanel.gameObject.SetActive(false);
        Tracker.ST.uiController.combatSummonButton.interactable = false;
        Tracker.ST.uiController.loreDropdown.interactable = false;

        // Combats in any scene whose name contains "intro" request a forced autosave.
        if (SceneController.sceneController.sceneName.Contains("intro"))
        {
            Tracker.ST.database.forceAutoSave = true;
        }

        // Clears the per-turn action buttons built for the last active combatant.
        foreach (Transform child in uiController.skillAbilitySpellButtonHolder)
        {
            Destroy(child.gameObject);
        }

        Tracker.ST.uiController.tooltipButton.SetActive(false);
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
        // Set before the first yield so the guard at the top covers every later start of this
        // coroutine.
        roundOverPreEmpt = true;
        yield return new WaitForEndOfFrame();
        Tracker.ST.uiController.interactionJoystick.buttonDisc.localScale = new Vector3(0.3f, 0.3f, 1);
        // Training fights divide rewards by 4: experience here, gold later, and the value is also
        // passed to loot generation. The flag is cleared right after so the next fight pays out in
        // full.
        int trainingValue = 1;
        if (Tracker.ST.gameVariables.combatTraining)
        {
            trainingValue = 4;
            
        }         
        Tracker.ST.gameVariables.combatTraining = false;
        
        Tracker.ST.uiController.combatTakeButton.interactable = false;

        print("**** Resolving Combat ****");

        // Walks backwards so RemoveAt does not shift an unvisited entry into the slot just
        // checked. Null entries left by destroyed buffs are dropped.
        for (int i = Tracker.ST.buffController.statList.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.buffController.statList[i] == null)
            {
                Tracker.ST.buffController.statList.RemoveAt(i);
            }
        }    
        
        combatAbilities.DisableOutliners(true);
        Tracker.ST.testPather.timeOutLimit = 40;
        StopCoroutine(turnEndAssesser);
        uiController.gridButton.SetActive(false);
        // Counts down with 1-based indices (i-1, j-1) over every combatant's stat changes and
        // clears cycleOnCaster, so no effect keeps ticking on its caster after combat.
        for (int i = allCombatController.Count; i > 0; i--)
        {
            for (int j = allCombatController[i-1].entityStats.statChange.Count; j > 0; j--)
            {
                if (allCombatController[i-1].entityStats.statChange[j-1] != null)
                {
                    allCombatController[i - 1].entityStats.statChange[j - 1].cycleOnCaster = false;
                }
            }
        }

        // The current-turn references are dropped so nothing later treats any entity as still
        // acting.
        Destroy(turnCycleHighlighter);
        currentEntityController = null;
        currentEntity = null;
        victoryTaunt = true;
        uiController.quickSlotStatus = false;
        uiController.fleeButton.SetActive(false);

        // A hero counts as active only if it is neither dead nor petrified. If none qualifies, the
        // fanfare clip is switched to the third battle alert before it plays.
        bool activeHero = false;
        for (int i = 0; i < heroesList.Count; i++)
        {
            CombatController thisCC = heroesList[i].GetComponent<CombatController>();
            if (thisCC.isDead == false && thisCC.entityController.entityState.petrified == false)
            {
                activeHero = true;
            }
        }

        if (activeHero == false)
        {
            SceneController.sceneController.musicController.fanfareClip = Tracker.ST.soundController.battleAlerts[2];
      
        }
     
        // The fanfare plays on every outcome except a flight in which not everyone died.
        if (Tracker.ST.gameVariables.justFled == false || Tracker.ST.gameVariables.allDied == true)
        {
            musicController.PlayFanfare();
        }

        Tracker.ST.binaryChoiceController.gameObject.SetActive(false);
        Tracker.ST.binaryChoiceController.choiceActive = false;

        // Walks the global stat-change list from the end. The four named effects are forced to
        // clear at end of combat. Any change flagged to clear then has its stat effects reversed
        // through ReturnStatsToNormal. Its link back to this cycler is cut first.
        for (int j = Tracker.ST.gameVariables.globalStatChangesList.Count - 1; j > -1; j--)
        {
            if  (Tracker.ST.gameVariables.globalStatChangesList[j] != null)
            {
                print("Total Stats to return: " + Tracker.ST.gameVariables.globalStatChangesList.Count);
                print("Current iteration: " + j);
                if (Tracker.ST.gameVariables.globalStatChangesList[j] == null)
                {
                    print("This is null, don't know why, but temp fix is to remove the null as normal");

                    Tracker.ST.gameVariables.globalStatChangesList.RemoveAt(j);
                }
                else
                {
                    print("ZOO");
                    if (Tracker.ST.gameVariables.globalStatChangesList[j] != null)
                    {
                        print(Tracker.ST.gameVariables.globalStatChangesList[j].name);
                        Tracker.ST.gameVariables.globalStatChangesList[j].combatCycler = null;
                        if (Tracker.ST.gameVariables.globalStatChangesList[j].SB != null)
                        {
                            if (Tracker.ST.gameVariables.globalStatChangesList[j].SB.effectName == "on_fire_1-1")
                            {
                                Tracker.ST.gameVariables.globalStatChangesList[j].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.gameVariables.globalStatChangesList[j].SB.effectName == "mana_fire_1-1")
                            {
                                Tracker.ST.gameVariables.globalStatChangesList[j].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.gameVariables.globalStatChangesList[j].SB.effectName == "constricted_1-1")
                            {
                                Tracker.ST.gameVariables.globalStatChangesList[j].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.gameVariables.globalStatChangesList[j].SB.effectName == "silenced_1-1")
                            {
                                Tracker.ST.gameVariables.globalStatChangesList[j].clearAtEndOfCombat = true;
                            }
                        }
                        if (Tracker.ST.gameVariables.globalStatChangesList[j].clearAtEndOfCombat == true)
                        {
                            Tracker.ST.gameVariables.globalStatChangesList[j].ReturnStatsToNormal();
                        }
                        print("ZOO completed returning stat to normal");
                    }
                }
            }
        }
        // Same pass as above for every party member's own stat-change list. The named effects are
        // forced to clear, and flagged changes are reverted. Null characters and null changes are
        // skipped.
        for (int j = Tracker.ST.partyController.allCharacterStats.Count - 1; j > -1; j--)
        {
            if (Tracker.ST.partyController.allCharacterStats[j] != null)
            {
                for (int i = Tracker.ST.partyController.allCharacterStats[j].statChange.Count - 1; i > -1; i--)
                {
                    if (Tracker.ST.partyController.allCharacterStats[j].statChange[i] != null)
                    {

                        if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].SB != null)
                        {

                            if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].SB.effectName == "on_fire_1-1")
                            {
                                Tracker.ST.partyController.allCharacterStats[j].statChange[i].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].SB.effectName == "mana_fire_1-1")
                            {
                                Tracker.ST.partyController.allCharacterStats[j].statChange[i].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].SB.effectName == "constricted_1-1")
                            {
                                Tracker.ST.partyController.allCharacterStats[j].statChange[i].clearAtEndOfCombat = true;
                            }
                            if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].SB.effectName == "silenced_1-1")
                            {
                                Tracker.ST.partyController.allCharacterStats[j].statChange[i].clearAtEndOfCombat = true;
                            }

                        }

                        if (Tracker.ST.partyController.allCharacterStats[j].statChange[i].clearAtEndOfCombat == true)
                        {
                            Tracker.ST.partyController.allCharacterStats[j].statChange[i].ReturnStatsToNormal();
                        }
                    }
                }
            }
        }
        print("All stats returned to normal");
        // Keeps the first child (sibling index 0) and destroys the other turn-order icons. Unity
        // defers Destroy to the end of the frame, so sibling indices do not shift while this
        // foreach runs.
        foreach (Transform child in uiController.turnOrderHolder)
        {
            print("Emptying turn order holder");
            if (child.GetSiblingIndex() != 0)
            {
                Destroy(child.gameObject);
            }
        }
        
        print("All turn order icons emptied");
        // Takes every party member out of combat. It stops the animations, plays the taunt for the
        // living, slows the animator to half speed, and turns the collider back on. It also sets
        // the audio blend to 1.
        foreach (GameObject pc in partyController.partyMembers)
        {
            print("Resolving party members");
            CombatController thisCC = pc.GetComponent<CombatController>();
            thisCC.TurnOffAllAnimations();
            thisCC.anim.SetBool(Tracker.ST.gameVariables.constantlyIdling, false);

            thisCC.isAttacking = false;
            if (!thisCC.isDead)
            {
                thisCC.InitialTaunt();
            }
            thisCC.anim.speed = 0.5f;
            thisCC.entityController.inCombat = false;
            thisCC.entityController.myCollider.enabled = true;
            partyController.SetSoundBlend(thisCC.entityController.myAudioSource, 1);
          
        }

      
        actionInProgress = true;
        uiController.skipTurnButton.SetActive(false);
        uiController.delayTurnButton.SetActive(false);
        uiController.autoTurnButton.SetActive(false);
        uiController.movementDisplay.SetActive(false);
        // Experience is split among heroes who are not incapacitated, then divided by the training
        // value. Example: 400 accumulated with 3 heroes, 1 incapacitated, in a training fight
        // gives 400 / 2 / 4 = 50 each.
        float expToGive = Mathf.RoundToInt(experienceAccumulation / (heroesList.Count - incapacitatedHeroesList.Count) / trainingValue);

        // Extra delay before the alerts: 0.25 s normally, 2 s if anyone levels up, so the level-up
        // effects can play out.
        float waitForLvl = 0.25f;
        bool someoneLeveled = false;
        bool didPartyFlee = false;

        foreach (GameObject pc in partyController.partyMembers)
        {
            CombatController thisCC = pc.GetComponent<CombatController>();
            if (thisCC.behindSomethingSR)
            {
                thisCC.behindSomethingSR.gameObject.SetActive(false);
            }
            // Heroes who began the fight dead are skipped entirely. Everyone else gets per-combat
            // fields reset and is reparented under the party manager. Only the living, unfled,
            // unpetrified ones receive experience.
            if (!heoroesStartedDead.Contains(pc))
            {

                EntityStats thisStats = thisCC.entityStats;
                thisCC.checkedIn = false;
                thisCC.iveBeenActivatedAlready = true;
                thisCC.moveLimit = 100;
                thisCC.numberOfActionsLeft = thisStats.numberOfActions;
                pc.transform.SetParent(partyManager.transform, true);
                if (!thisCC.isDead && thisCC.fled == false && thisCC.entityController.entityState.petrified == false)
                {

                    // UpdateLVL returning true means this hero levelled up. That triggers the
                    // effect prefab, a white outline flash and a "Level Up!" popup, and it
                    // lengthens the later wait.
                    if (leveler.UpdateLVL(pc, expToGive, false) == true)
                    {
                        GameObject lvlUpEffect = Instantiate(Resources.Load("Prefabs/Effects/lvl_up_1-1") as GameObject, pc.transform.position, Quaternion.identity);
                        // The effect's z is forced to 10 after spawning, whatever depth the hero
                        // sat at.
                        lvlUpEffect.transform.localPosition = new Vector3(lvlUpEffect.transform.localPosition.x, lvlUpEffect.transform.localPosition.y, 10);
                        waitForLvl = 2;
                        StartCoroutine(combatAbilities.ActivateOutlineFlash(0, thisCC, thisCC.entityController.outlinerSpriteRenderer, new Color(1, 1, 1, 1), 10, 1, 2, true, true, 3, 1, 0));
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Level Up!", thisCC.transform, new Vector3(0f, 0.25f, 0f), 1, 1f, Color.green, new Color(0, 0, 0, 0.99f), true, false, 1.5f, false, PopTextLocs.OABOVE, true));
                        someoneLeveled = true;
                    }
                }
                // Any one fled hero marks the whole party as having fled. The per-hero flag is
                // cleared so it does not carry into the next fight.
                if (thisCC.fled == true)
                {
                    didPartyFlee = true;
                }
                thisCC.fled = false;
            }

        }

        // The flee count rises once per fight, not per hero. The achievement tally is set to the
        // running total rather than incremented.
        if (didPartyFlee)
        {
            Tracker.ST.gameVariables.myVariables.statTracker.timesFled++;
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_FLEE_50_TIMES").tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.timesFled;
        }
         
        if (combatCycler != null)
        {
            StopCoroutine(combatCycler);
        }
        // Unity's implicit null check skips destroyed controllers. The rest are disabled so their
        // per-frame combat logic stops.
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (allCombatController[i] && allCombatController[i].gameObject)
            {
                allCombatController[i].enabled = false;
            }
        }
        AddNewEnemiesToLore();
       
        if (someoneLeveled == true)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[18], 1 * Tracker.ST.settingsController.masterSoundVolume);
            CameraShake.Shake(2, 0.075f);
        }

        // Tiredness grows with fight length. Example: 5 rounds with a level-difference modifier of
        // 0.2 adds 5 * 0.2 + 0.1 = 1.1.
        Tracker.ST.gameVariables.myVariables.tiredness = Tracker.ST.gameVariables.myVariables.tiredness + ((roundsPassed * lvlDiffMod) + 0.1f);


        // The second level-up sound comes 1.75 s after the first. The whole pause is 2 s normally
        // and 3.75 s after a level-up.
        yield return new WaitForSeconds(1.75f);
        if (someoneLeveled == true)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[11], 1 * Tracker.ST.settingsController.masterSoundVolume);
        }

        yield return new WaitForSeconds(waitForLvl);
        
        Tracker.ST.uiController.ResetTurnOutliners();

        // Each end alert has the form name/verb/skillId. The hero is found by matching the name
        // against the hero database. The same index is then used in allCharacterStats, so both
        // lists must stay in the same order. If several names match, the last one wins.
        int alertIndex = 0;
        while (alertIndex < endAlerts.Count)
        {
            print("Running end alerts");
            string[] thisArray = endAlerts[alertIndex].Split('/');
            EntityStats mostCapableHero = new EntityStats();
            for (int j = 0; j < database._heroBase.Count; j++)
            {
                if (database._heroBase[j].renamedName == thisArray[0])
                {
                    mostCapableHero = partyController.allCharacterStats[j];
                }
            }
            print(mostCapableHero.name);
            string text = "";
            bool showAlert = true;
            // The alert kind comes from a substring of the whole string, checked in this order:
            // Mastered and Unlocked2 use abilities, Memorized and Unlocked1 use spells. If the
            // skill is not found, the alert is suppressed. A string that matches no kind still
            // shows an alert, with empty text.
            if (endAlerts[alertIndex].Contains("Mastered"))
            {
                print("This end alert was an Ability");
                AbilityBase ability = Parser.GetAbilityBase(mostCapableHero.skillsHolder.myAbilities, thisArray[2]);
                if (ability != null)
                {
                    text = "<color=#000637>" + thisArray[0] + "</color> " + thisArray[1] + " <color=#004DC6>" + ability.skill_Text + "</color>";
                }
                else
                {
                    showAlert = false;
                }
            }
            else if (endAlerts[alertIndex].Contains("Memorized"))
            {
                print("This end alert was a Spell");
                print(thisArray[2]);
                SpellBase spell = Parser.GetSpellBase(mostCapableHero.skillsHolder.mySpells, thisArray[2]);
                if (spell != null)
                {
                    text = "<color=#000637>" + thisArray[0] + "</color> " + thisArray[1] + " <color=#A22F95>" + spell.skill_Text + "</color>";
                }
                else
                {
                    showAlert = false;
                }
            }
            else if (endAlerts[alertIndex].Contains("Unlocked1"))
            {
                print("This end alert was a Spell");
                print(thisArray[2]);
                // Drops the trailing digit from the verb, so "Unlocked1" is shown as "Unlocked".
                // The digit is only there to tell spells from abilities.
                thisArray[1] = thisArray[1].Remove(thisArray[1].Length - 1);
                SpellBase spell = Parser.GetSpellBase(mostCapableHero.skillsHolder.mySpells, thisArray[2]);
                if (spell != null)
                {
                    text = "<color=#000637>" + thisArray[0] + "</color> " + thisArray[1] + " <color=#A22F95>" + spell.skill_Text + "</color>";
                }
                else
                {
                    showAlert = false;
                }
            }
            else if (endAlerts[alertIndex].Contains("Unlocked2"))
            {
                print("This end alert was an Ability");
                thisArray[1] = thisArray[1].Remove(thisArray[1].Length - 1);
                AbilityBase ability = Parser.GetAbilityBase(mostCapableHero.skillsHolder.myAbilities, thisArray[2]);
                if (ability != null)
                {
                    text = "<color=#000637>" + thisArray[0] + "</color> " + thisArray[1] + " <color=#A22F95>" + ability.skill_Text + "</color>";
                }
                else
                {
                    showAlert = false;
                }
            }

            if (showAlert)
            {
                // The alert icon is loaded from Resources under Abilities/ using the skill id. A
                // short yield between alerts lets each one open in turn.
                Sprite mySprite = Resources.Load<Sprite>("Abilities/" + thisArray[2]);
                uiController.alertController.OpenAlert(text, 0, false, "", true, false, false, mySprite, false);
                yield return new WaitForSeconds(0.01f);
            }
            alertIndex++;
        }
        //Find locations of what's in message queue 
        RectTransform messageHolder = Tracker.ST.messageQueuer.messageHolder.GetComponent<RectTransform>();
        List<Vector3> messagePlacment = new List<Vector3>();
        for (int j = 0; j < messageHolder.transform.childCount; j++)
        {
           messagePlacment.Add(messageHolder.transform.GetChild(j).transform.position);
        }
        messageHolder.sizeDelta = new Vector2(messageHolder.sizeDelta.x, 1);
        if (messageHolder.transform.childCount > 1)
        {
            Vector2 first = messageHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
            Vector2 second = messageHolder.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition;
        }
        if (messageHolder.transform.childCount > 0)
        {
            messageHolder.sizeDelta = new Vector2(messageHolder.sizeDelta.x, messageHolder.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y - messageHolder.transform.GetChild(messageHolder.transform.childCount - 1).GetComponent<RectTransform>().anchoredPosition.y);
        }
        
        for (int j = 0; j < messagePlacment.Count; j++)
        {
            messageHolder.transform.GetChild(j).transform.position = messagePlacment[j];
        }

        yield return new WaitForSeconds(0.25f);
        Tracker.ST.uiController.SetUpCombatEndButtons();

        Tracker.ST.floatingToolTip.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Tracker.ST.floatingToolTip2.SetActive(false);
        Tracker.ST.uiController.loreDropdown.interactable = true;
        Tracker.ST.uiController.combatSummonButton.gameObject.SetActive(false);

        print("Reset Weapon masks");
        // Each weapon's sprite mask is reparented back under its weapon object.
        for (int j = 0; j < allCombatController.Count; j++)
        {
            if (allCombatController[j].weaponController != null)
            {
                allCombatController[j].weaponController.mySpriteMask.gameObject.transform.SetParent(allCombatController[j].myWeapon.transform);
            }
        }

        // Destroys the HP/stat slider objects and clears the matching lookup lists, so the next
        // fight builds them fresh.
        foreach (Transform child in uiController.combatStatSlidersGroup)
        {
            Destroy(child.gameObject);
        }
        uiController.allEntitiesID.Clear();
        uiController.combatStatSliders.Clear();
        uiController.sliderHPIndicators.Clear();

        Tracker.ST.wardMasterController.RemoveCombatWards();
        SceneController.sceneController.disableAllClicking = false;
        uiController.ToggleCombatResolution();
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];

        Destroy(dummyLightObj);

        // k advances in step with i in the icon loop below, so both index the same dead enemy.
        int k = 0;
        // The old dead-enemy icons are destroyed here. Unity removes them at the end of the frame,
        // before the death-animation loop indexes this holder by child position.
        foreach (Transform child in uiController.cascadingEnemiesHolder.transform)
        {
            Destroy(child.gameObject);
        }
        // The combat item container is taken as the third child of the game manager.
        combatItems = gameManager.transform.GetChild(2).gameObject;
        // The stash gold is zeroed and its display hidden. It is only filled and shown again on a
        // victory.
        combatStash.goldCoins = 0;
        uiController.stashGoldText.text = "0";
        uiController.stashGoldText.transform.parent.gameObject.SetActive(false);
        
        // The victory branch runs only when the party neither fled nor all died. It lays out the
        // dead-enemy icons, rolls loot and totals the gold.
        if (Tracker.ST.gameVariables.justFled == false && Tracker.ST.gameVariables.allDied == false)
        {
            quickSlots.SetActive(false);
            cascader =  Tracker.ST.uiController.cascadingEnemiesBlank;

            // Icons are laid out left to right, 32 units apart, scaled by 1 / icon scale. When the
            // next one would pass the left edge of inventory slot 3, a new row starts: the column
            // resets to 0 and the row shifts by 10 in x and 12 in y. distancePerRow starts at -1
            // so the first icon sits at column 0.
            float distancePerRow = -1;
            float changeX = 0;
            float changeY = 0;
            float distanceLimit = Tracker.ST.uiController.combatInventorySlots[3].transform.position.x - Tracker.ST.uiController.combatInventorySlots[3].GetComponent<RectTransform>().rect.width / 2;
            for (int i = 0; i < deadEnemiesList.Count; i++)
            {
                CombatController thisEnemyCC = deadEnemiesList[i].GetComponent<CombatController>();
                GameObject cascadingGO = Instantiate(cascader, cascader.transform.position, Quaternion.identity);
                cascadingGO.transform.SetParent(uiController.cascadingEnemiesHolder.transform, true);
                MatchSprites ms = cascadingGO.AddComponent<MatchSprites>();
                ms.canvasImageToMatch = cascadingGO.GetComponent<Image>();
                ms.imageToMatch = deadEnemiesList[i].GetComponent<EntityController>().entityShadows.mySpriteRenderer;
                // Sprite matching is switched off for frozen or permanently frozen enemies.
                if (thisEnemyCC.entityStats.frozen || thisEnemyCC.entityStats.permanentFreeze)
                {
                    ms.enabled = false;
                }
                float iconAdjuster = 1 / cascadingGO.transform.localScale.x;
                float originalYPos = 0.5f;
                distancePerRow += 1;
                if (cascadingGO.transform.position.x + distancePerRow * 32 * iconAdjuster + changeX > distanceLimit)
                {
                    distancePerRow = 0;
                    changeX += 10 * iconAdjuster;
                    changeY += 12 * iconAdjuster;
                }
               
                // Each icon is lowered by (1 - 0.5) * 28 = 14 scaled units. The accumulated row
                // shift changeY already includes iconAdjuster and is multiplied by it again here.
                cascadingGO.transform.position = new Vector3(cascadingGO.transform.position.x + distancePerRow * 32 * iconAdjuster + changeX, cascadingGO.transform.position.y - (1 - originalYPos) * 28 * iconAdjuster + changeY * iconAdjuster, 0);
                if (thisEnemyCC.entityStats.pixel64 == false)
                {
                    // Normal enemies use their own iconSize. Enemies flagged pixel64 are always
                    // scaled to 2.
                    cascadingGO.GetComponent<RectTransform>().localScale = new Vector3(thisEnemyCC.entityStats.iconSize, thisEnemyCC.entityStats.iconSize, 1);
                } else
                {
                    cascadingGO.GetComponent<RectTransform>().localScale = new Vector3(2, 2, 1);
                }
                cascadingGO.name = deadEnemiesList[k].GetComponent<SpriteRenderer>().material.GetTexture("_MainTex2").ToString();
                print("DEAD ENEMY NAME: " + cascadingGO.name);
                string namer = cascadingGO.name;
                namer = namer.Split(' ')[0];
                cascadingGO.name = namer;

                // Whatever was set before, the icon ends up named after the enemy's prefab name.
                cascadingGO.name = thisEnemyCC.featController.myPrefabName;

                // Frozen enemies keep their current pose. The others are set to the combat-stance
                // and dead animator states.
                if (thisEnemyCC.entityStats.frozen == false && thisEnemyCC.entityStats.permanentFreeze == false)
                {
                    thisEnemyCC.anim.SetBool(Tracker.ST.gameVariables.inCombatStance, true);
                    thisEnemyCC.anim.SetBool(Tracker.ST.gameVariables.isDead, true);
                }
                if (thisEnemyCC.dropItems == true)
                {
                    GenerateLootDrop(deadEnemiesList[i], trainingValue);
                }

                k++;

            }
            // Gold multiplier is 1 plus each living member's findGold percent. This loop indexes
            // allCharacterCC and allCharacterStats with the partyMembers index, so those lists
            // must match in order.
            float gamblerMultiplier = 1;

            for (int i = 0; i < partyController.partyMembers.Count; i++)
            {
                if (partyController.allCharacterCC[i].isDead == false)
                {
                    gamblerMultiplier = gamblerMultiplier + (partyController.allCharacterStats[i].findGold / 100f);
                }
            }
            // The stash gold is divided by the training value and then multiplied by the gold
            // multiplier, rounding up. Example: 90 gold, no training, living finders at 10 and 25
            // gives ceil(90 * 1.35) = 122.
            combatStash.goldCoins = Mathf.RoundToInt(combatStash.goldCoins / trainingValue);
            combatStash.goldCoins = Mathf.CeilToInt(combatStash.goldCoins * gamblerMultiplier);

            TallyMonsterKills();
            uiController.stashGoldText.text = combatStash.goldCoins.ToString();
            // The gold display is only shown when the stash holds more than zero coins.
            if (Mathf.RoundToInt(combatStash.goldCoins) > 0)
            {
                uiController.stashGoldText.transform.parent.gameObject.SetActive(true);
            }
            // Points the UI's current stash and stash data at this fight's combat stash, so the
            // loot window shows it.
            combatStashC = combatStashObj.GetComponent<StashController>();
            combatStashC.stashBase = combatStash;
            uiController.currentStashC = combatStashC;
            uiController.stash = combatStash;
        }
       
        //Generate UI Item Fill and loot

        print("Generating Item Fill");

        Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TRAITS");
        Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_CHARACTERISTICS");
        // Waits one frame before the item fill is generated.
        yield return new WaitForEndOfFrame();
        GenerateItemFill();
        Tracker.ST.shadowFader.transform.localScale /= 1.6f; 
        // Reverts every stat change on every enemy, dead or alive.
        foreach (GameObject enemy in allEnemiesList)
        {
            CombatController thisCC = enemy.GetComponent<CombatController>(); 
            for (int i = 0; i < thisCC.entityStats.statChange.Count; i++)
            {
                if (thisCC.entityStats.statChange[i] != null)
                {
                    thisCC.entityStats.statChange[i].ReturnStatsToNormal();
                }
            }
        }

        // Turns the player avatar's sprite, shadow and mask back on and restores its collider
        // size. Camping is switched off.
        PlayerController thePlayerC = thePlayer.GetComponent<PlayerController>();

        thePlayerC.mySpriteRenderer.enabled = true;
        thePlayerC.myShadowSpriteRenderer.enabled = true;
        thePlayerC.mySpriteMask.enabled = true;
        thePlayerC.myCollider.size = new Vector2(0.95f, 0.95f);
        toggleLight.camping = false;

        if (toggleLight.torchStatus == true)
        {
            Tracker.ST.torchImage.enabled = true;
        }
        uiController.combatSlotStartNum = 0;
        // The combat inventory is filled from slot 0. Passing true for a flight or a wipe selects
        // the other fill mode.
        uiController.combatSlotFillStart = true;
        //Fill inventory UI

        if (Tracker.ST.gameVariables.justFled == false && Tracker.ST.gameVariables.allDied == false)
        {
            uiController.PopulateCombatInventory(false);
        }
        else
        {
            uiController.PopulateCombatInventory(true);
        }

        //Fill combat results text box
        Text resultsText = uiController.combatResolutionTextBox.GetComponent<Text>();
        Text resultsNewLine = uiController.newLineTextBox.GetComponent<Text>();
        // The results box sits three levels down. Its great-grandparent panel is the object that
        // is activated.
        uiController.combatResolutionTextBox.transform.parent.transform.parent.transform.parent.gameObject.SetActive(true);
        print("Experience Accumulation: " + experienceAccumulation.ToString());
        print("Heroes List Count: " + heroesList.Count.ToString());
        print("Dead Heroes List Count: " + deadHeroesList.Count.ToString());
        print("IncapacitatedHeroesList Heroes List Count: " + incapacitatedHeroesList.Count.ToString());
        print("Exp To Give: " + expToGive.ToString());
        Tracker.ST.cameraController.inCombat = false;
        roundOver = true;
        
        // Health ratios sort the surviving heroes for first aid. Above 0.75 makes a hero a
        // possible healer and below 0.5 a patient. Heroes in between are in neither list.
        List<GameObject> preEstablishedFullHealth = new List<GameObject>();
        List<GameObject> preEstablishedLowHealth = new List<GameObject>();
        // A swapped-out character is briefly added back to the party so the loop below also resets
        // it. It is removed again after the missing items are refilled.
        if (swappedCharacter != null && originalSwap != null)
        {
            partyController.partyMembers.Add(originalSwap);
            originalSwap.transform.localScale = Vector3.one;
        }
        
        foreach (GameObject pc in partyController.partyMembers)
        {
            if (!heoroesStartedDead.Contains(pc))
            {
                print("Resolving: " + pc.name);
                EntityStats entityStats = pc.GetComponent<EntityStats>();
                CombatController thisCC = pc.GetComponent<CombatController>();
                thisCC.checkedIn = false;
                thisCC.iveBeenActivatedAlready = true;
                thisCC.moveLimit = 100;
                thisCC.numberOfActionsLeft = entityStats.numberOfActions;
                pc.transform.SetParent(partyManager.transform, true);
                thisCC.TurnOffAllAnimations();
                Tracker.ST.partyController.RegenerateEquipSetup(entityStats);

				if (thisCC.weaponController)
				{
                    thisCC.weaponController.iveBeenActivatedBefore = true;
                }

                if (thisCC.myWeapon)
                {
                    print("Has Weapon: " + thisCC.myWeapon.name + ": " + pc.name);
                    thisCC.myWeapon.SetActive(false);
                }
                thisCC.enabled = false;
                if (thisCC.isDead == false && entityStats.hitPoints / entityStats.totalMaxHP > 0.75f)
                {
                    preEstablishedFullHealth.Add(pc);
                    
                }
                if (thisCC.isDead == false && entityStats.hitPoints / entityStats.totalMaxHP < 0.5f)
                {
                    preEstablishedLowHealth.Add(pc);
                }
                print("ShieldController");
                // Debug prints around the shield, which is worn-equipment slot 5. The shield
                // controller is reset to its first sprite, and the shield object is hidden like
                // the weapon.
                if (thisCC.myShield != null)
                {
                    if (thisCC.entityStats.myWornEquipmentIB[5] == null)
                    {
                        print("Shield IB was null");
                    }
                    if (thisCC.entityStats.myWornEquipmentIB[5] != null && thisCC.entityStats.myWornEquipmentIB[5].m_ItemType.ToString() != "Arrow")
                    {
                        print("Shield slot did not have an arrow");
                    }

                    if (thisCC.shieldController == null)
                    {
                        print("Shield controller is null");
                    }
                    if (thisCC.shieldController)
                    {
                        thisCC.shieldController.iveBeenActivatedBefore = true;
                        thisCC.shieldController.mySpriteRenderer.sprite = thisCC.shieldController.thisWeaponSprite[0];
                    }
                    print("Setting shield active");
                    thisCC.myShield.SetActive(false);
                }
                print("got past shield section");
            }
        }
        partyController.RefillMIssingItems();
        print("Removing any swapped character");
        if (swappedCharacter != null && originalSwap != null)
        {
            partyController.partyMembers.Remove(originalSwap);
        }

        //Test First Aid 
        print("First Aid");
        // Each possible healer tries the patients from the end of the list and stops after its
        // first success. A success adds 10% of max HP, rounded: 80 max HP gives +8. It also logs
        // and queues a message and removes the patient, so no one is healed twice. A failed check
        // leaves the patient for the next healer.
        for (int i = 0; i < preEstablishedFullHealth.Count; i++)
        {
            if (preEstablishedFullHealth[i] != null)
            {
                bool noneLeft = false;
                for (int j = preEstablishedLowHealth.Count - 1; j > -1; j--)
                {
                    if (preEstablishedLowHealth[j] != null && noneLeft == false)
                    {
                        EntityStats entityStats = preEstablishedLowHealth[j].GetComponent<EntityStats>();
                        if (Tracker.ST.leveler.SkillCheck(preEstablishedFullHealth[i], entityStats.LVL, "FirstAid", 1, false, true))
                        {
                            entityStats.hitPoints += Mathf.RoundToInt(entityStats.totalMaxHP * 0.1f);
                            noneLeft = true;
                            print(preEstablishedFullHealth[i].name + " Healed " + preEstablishedLowHealth[j].name + "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                            GF.AddMessage("<color=#fff4c2>" + preEstablishedFullHealth[i].GetComponent<EntityStats>().displayName + "</color> tended to <color=#fff4c2>" + entityStats.displayName + "'s </color>wounds");
                            messageQueuer.messageQueue.Add("<color=#fff4c2>" + preEstablishedFullHealth[i].GetComponent<EntityStats>().displayName + "</color> tended to <color=#fff4c2>" + entityStats.displayName + "'s </color>wounds");
                            preEstablishedLowHealth.Remove(preEstablishedLowHealth[j]);
                        }
                    }
                }
            }
        }
        print("Finished First Aid");
    
        // The results text is rebuilt from the message queue, with the new-line box's text after
        // each message. The same messages are then appended to the log book.
        resultsText.text = "";
        for (int i = 0; i < messageQueuer.messageQueue.Count; i++)
        {
            resultsText.text = resultsText.text + messageQueuer.messageQueue[i];
            resultsText.text = resultsText.text + resultsNewLine.text;
        }
        messageQueuer.logBook.AddRange(messageQueuer.messageQueue);


        // After a flight, enemies killed before fleeing are still recorded as kills, and "Heroes
        // fled" is added to the results.
        if (Tracker.ST.gameVariables.justFled == true)
        {
            //Go in this order and add monsters to kill list
            for (int i = 0; i < deadEnemiesList.Count; i++)
            {
                Tracker.ST.gameVariables.monstersKilled.Add(deadEnemiesList[i].GetComponent<CombatController>().featController.myPrefabName);
            }
            resultsText.text = resultsText.text + "Heroes fled";
        }
        if (Tracker.ST.gameVariables.justFled == false && Tracker.ST.gameVariables.allDied == false)
        {        
            
            int j = 0;
            print("Checking dead enemeis");
            // Plays one death per dead enemy, 0.5 s apart. Child j of the icon holder is the icon
            // made for deadEnemiesList[j], because icons were created in the same order. Rebind
            // resets the animator before the death or petrify state is forced from its start.
            while (j < deadEnemiesList.Count)
            {
                CombatController thisCC = deadEnemiesList[j].GetComponent<CombatController>();
                Animator currentAnim = thisCC.GetComponent<Animator>();
                

                yield return new WaitForSeconds(0.5f);

                uiController.cascadingEnemiesHolder.transform.GetChild(j).gameObject.GetComponent<Image>().enabled = true;
                if (uiController.cascadingEnemiesHolder.transform.GetChild(j).transform.childCount > 0)
                {
                    uiController.cascadingEnemiesHolder.transform.GetChild(j).transform.GetChild(0).GetComponent<Image>().enabled = true;
                }
                currentAnim.Rebind();
                if (thisCC.entityController.entityState.petrified == false)
                {
                    currentAnim.SetBool(Tracker.ST.gameVariables.inCombatStance, true);
                    currentAnim.SetBool(Tracker.ST.gameVariables.isDead, true);
                    currentAnim.Play(Tracker.ST.gameVariables.combatDeathNormal, 0, 0);
                }
                else
                {
                    currentAnim.SetBool(Tracker.ST.gameVariables.inCombatStance, true);
                    currentAnim.SetBool(Tracker.ST.gameVariables.isDead, true);
                    currentAnim.SetBool(Tracker.ST.gameVariables.petrified, true);
                    currentAnim.Play(Tracker.ST.gameVariables.petrified, 0, 0);
                }
                Transform uiDeadEnemyGameObject = uiController.cascadingEnemiesHolder.transform.GetChild(j).GetComponent<RectTransform>().transform;
                EntityStats deadEnemyStats = deadEnemiesList[j].GetComponent<EntityStats>();

                // Summoned enemies get no experience popup, and none appear when no experience was
                // given. The popup shows experienceValue × LVL over the enemy's icon.
                if (deadEnemyStats.entityController.combatController.summoned == false)
                {
                    if (expToGive != 0)
                    {
                        print("EXP Pop up for");
                        print("this: " + deadEnemyStats.name);
                        StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText((deadEnemyStats.experienceValue * deadEnemyStats.LVL).ToString(), uiDeadEnemyGameObject, Vector3.zero, 1, 1, new Color(0f, 1f, 1f), new Color(0, 0, 0), true, true, 0.375f, false, 1, true));
                    }
                }
                j++;
            }
            
        }
        // The torch is turned off again if it was not lit when the fight began.
        if (!torchStatusStStart)
        {
            Tracker.ST.toggleLight.ToggleTorch(false);
        }
        for (int i = 0; i < Tracker.ST.partyController.allCharacterCC.Count; i++)
        {
            if (Tracker.ST.partyController.allCharacterCC[i].behindSomethingSR != null)
            {
                Tracker.ST.partyController.allCharacterCC[i].behindSomethingSR.gameObject.SetActive(false);
            }
        }
        // The ambush flag is cleared so it only ever applies to the fight that set it.
        Tracker.ST.gameVariables.ambushed = false;
        print("IB Count: " + Tracker.ST.partyController.inventoryItems.Count.ToString());
        print("SB Count: " + Tracker.ST.partyController.inventoryItemsSB.Count.ToString());
        print("Item Count: " + Tracker.ST.partyController.inventoryHolder.childCount.ToString());
    }

    #endregion
}
