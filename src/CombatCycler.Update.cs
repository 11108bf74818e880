/*
 * Runs the combat scene's per-frame work for the partial CombatCycler class. Each frame it first
 * refreshes input tracking, the current and previous mouse and highlighter positions, and how
 * hidden combatants and their outlines, effects and shadow renderers are shown. After that it
 * stops unless the scene controller holds a combat cycler. If the scene is not being passed
 * through, it then turns key presses into submits on UI buttons, runs cheat keys, and advances
 * tutorial text. It starts the round once every entity has checked in, and at round end it draws
 * frozen defeated enemies with an ice outline. The flags roundBegun and roundOver, together with
 * the cached current-entity references, carry state between frames and between this method and the
 * CycleTurn coroutine it starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Debug = UnityEngine.Debug;

/// <summary>
/// This is the most important logic script in the game. It allows the player to cycle between which characters exhibit certain controls such as attack,
/// it handles displaying the correct stats each round and it deals with the calculations. This is also the script that triggers combat to end when all
/// winning conditions for that encounter are met.
/// </summary>
public partial class CombatCycler : MonoBehaviour
{
    // update is called once per fram
    private void Update()
    {
        // This is the script that keeps track of the scroll wheel position when you are scrolling through the inventory. This is how both skills and abilities know where you are in that list
        // when you want to execute one of their functions.
        Tracker.ST.playerController.SetScrollWheelNumbers();

        // Mouse movement is checked before the mouse position is sampled below, so any use it
        // makes of the stored positions sees last frame's values.
        Tracker.ST.gameVariables.CheckMouseMovement();

        CheckForActionText();

        // The previous value is kept before the new screen position is read. The pair then holds
        // two consecutive frames and their difference is this frame's mouse motion.
        oldMousePosXY = mousePosXY;
        mousePosXY = GF.GetScreenPos(Input.mousePosition);

        // The highlighter position is only tracked while no menu or button list is open.
        if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.childCount == 0 && !Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.monsterStatisticsToggle && !Tracker.ST.uiController.recipesToggle && !Tracker.ST.uiController.questsToggle)
        {
            // The same old/new pair is kept for the highlighter. Because it is only refreshed
            // while no menu is open, both values freeze at their last values while a menu or
            // button list is shown.
            oldControllerPosXY = controllerPosXY;
            controllerPosXY = GF.GetScreenPos(Tracker.ST.buttonHighlighter.transform.gameObject.transform.position);
        }

        // While an ability or spell is executing, the highlighter is switched off every frame, so
        // anything that turns it back on is overridden until execution ends.
        if (combatAbilities.executingAbilityOrSpell)
            Tracker.ST.buttonHighlighter.gameObject.SetActive(false);

        // The flag is cleared at the start of every frame. While roundOver is true the prop pass
        // below is skipped, so in that case this method leaves it false.
        for (int o = 0; o < allCombatController.Count; o++)
            allCombatController[o].behindSomething = false;

        // You will continually check if a character has moved behind a prop that is set to hide things behind it.
        if (!roundOver)
        {
            // A destroyed prop is skipped.
            for (int p = 0; p < allProps.Count; p++)
            {
                if (allProps[p] != null)
                    allProps[p].CheckForHiddenEntities();
            }
        }

        // Dead combatants are skipped entirely, so their outliners, effects and shadow renderer
        // keep whatever state they had when they died.
        for (int q = 0; q < allCombatController.Count; q++)
        {
            if (!allCombatController[q].isDead)
            {
                // This becomes true if at least one non-null extra outliner has its own GameObject
                // active. activeSelf ignores the parents' state.
                bool anyRendersEnabled = false;

                for (int r = 0; r < allCombatController[q].entityController.extraOutliners.Count; r++)
                {
                    if (allCombatController[q].entityController.extraOutliners[r] != null)
                    {
                        if (allCombatController[q].entityController.extraOutliners[r].gameObject.activeSelf)
                            anyRendersEnabled = true;

                        // Each outliner component is enabled exactly when the entity is not
                        // hidden. Its GameObject's active state is left alone, so it still counts
                        // towards anyRendersEnabled.
                        allCombatController[q].entityController.extraOutliners[r].enabled = !allCombatController[q].hidden;
                    }
                }


                // Status-effect visuals follow the same hidden rule. Entries that are null, or
                // whose effect object is null, are skipped.
                for (int s = 0; s < allCombatController[q].entityStats.statChange.Count; s++)
                {
                    if (allCombatController[q].entityStats.statChange[s] != null && allCombatController[q].entityStats.statChange[s].effect != null)
                        allCombatController[q].entityStats.statChange[s].effect.SetActive(!allCombatController[q].hidden);
                }

                // If the creature is behind something its shadows will disappear as well.
                if (!anyRendersEnabled && allCombatController[q].behindSomethingSR)
                    allCombatController[q].behindSomethingSR.gameObject.SetActive(allCombatController[q].behindSomething);
            }
        }

        // Everything above runs even when the scene has no combat cycler. Everything from here to
        // the end, including the slider update, does not.
        if (SceneController.sceneController.combatCycler == null)
            return;


        MakeBrutesSmall();

        // bruteStage is put back to 1 every frame, right after MakeBrutesSmall runs.
        bruteStage = 1;

        // Time.deltaTime is scaled by Time.timeScale, so once the round sets the combat speed this
        // countdown runs faster or slower with it. Nothing here clamps it, so it keeps falling
        // below zero.
        buttonDelayer -= 1 * Time.deltaTime;


        // With passThroughScene set, all keyboard shortcuts, cheats, tutorial advancing, round
        // setup, end-of-round display and slider positioning are skipped for the frame.
        if (!Tracker.ST.gameVariables.passThroughScene)
        {
            // If ability or spell is not currently executing...
            if (!combatAbilities.executingAbilityOrSpell)
            {
                // Each of the eight ability keys follows the same rule. If the cancel-casting
                // button is showing it takes priority and is submitted; otherwise the quick slot
                // whose child index equals the key's number is submitted if active. GetChild
                // throws for an index out of range, so quickSlots needs at least eight children.
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability0Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        // The button is selected first and then sent a submit event through the
                        // EventSystem. A Button handles submit by invoking its onClick, so the key
                        // runs the same path as pressing the button, and the selection stays on
                        // that button afterwards.
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(0).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(0).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }

                }
                // These are separate if statements, and executingAbilityOrSpell is only read once
                // above them. If several ability keys go down in the same frame, each one is
                // handled in turn.
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability1Key))
                {
                    print("ABILITY1");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(1).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(1).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability2Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(2).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(2).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability3Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(3).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(3).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability4Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(4).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(4).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability5Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(5).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(5).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability6Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(6).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(6).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                }
                if (Input.GetKeyDown(Tracker.ST.keyMapperController.ability7Key))
                {
                    print("ABILITY0");

                    if (Tracker.ST.spellDetails.cancelCastingButton.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(Tracker.ST.spellDetails.cancelCastingButton);
                        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.spellDetails.cancelCastingButton.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }
                    else if (quickSlots.transform.GetChild(7).gameObject.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(quickSlots.transform.GetChild(7).gameObject);
                        ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    }

                }

            }
            // Skip is blocked while an ability or spell executes, but unlike the ability keys it
            // is checked outside that guard.
            if (Input.GetKeyDown(Tracker.ST.keyMapperController.skip) && !combatAbilities.executingAbilityOrSpell)
            {
                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.skipTurnButton);
                ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }

            // The "i" key is read directly, not through the key mapper.
            if (Input.GetKeyDown("i"))
            {
                // This return leaves Update completely, so UpdateSliderPositions and everything
                // else below is skipped for the frame while the input controller is active.
                if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
                    return;

                EntityStats esMaster = currentEntityStats;

                // Only party members can open an inventory this way. If the current entity is
                // missing from allCharacterStats, for example an enemy on its turn, the key does
                // nothing.
                if (esMaster != null && Tracker.ST.partyController.allCharacterStats.Contains(esMaster))
                {
                    // The key goes ahead if a menu is open, if none of the inventory, abilities,
                    // spells, skills or traits views are toggled on, or if settings are open.
                    if (Tracker.ST.uiController.aMenuIsOpen || !(Tracker.ST.uiController.inventoryToggle || Tracker.ST.uiController.displayAbilities || Tracker.ST.uiController.displaySpells || Tracker.ST.uiController.displaySkills || Tracker.ST.uiController.lookingAtTraits) || Tracker.ST.uiController.settingsToggle)
                    {
                        // Dialogue, shops, services, brewing, a full party death or an open alert
                        // each block the shortcut.
                        if (!Tracker.ST.uiController.talking && !Tracker.ST.uiController.shopping && !Tracker.ST.uiController.servicing && !Tracker.ST.uiController.brewing && !Tracker.ST.gameVariables.allDied && !Tracker.ST.uiController.alertController.gameObject.activeSelf)
                        {
                            // If my inventory is currently open, I need to refresh it when I press the shortcut to switch to another character's inventory.
                            bool refreshInventory = Tracker.ST.uiController.displayInventory;

                            // The party slot is chosen by the entity's position in
                            // allCharacterStats, which assumes ui_playerSlots is in the same
                            // order. For example, the third party member selects
                            // ui_playerSlots[2].
                            int index = Tracker.ST.partyController.allCharacterStats.IndexOf(esMaster);
                            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ui_playerSlots[index]);

                            // When inventoryToggle is on but the inventory itself is not
                            // displayed, the first statsLineUp button is submitted in place of the
                            // party slot.
                            if (!refreshInventory && Tracker.ST.uiController.inventoryToggle)
                                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.statsLineUp[0]);

                            // Whichever button ended up selected is submitted, so the choice made
                            // in the two lines above decides what opens.
                            ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

                        }
                    }
                }
            }

            // Every cheat key below is read only while cheatMode is set in the saved game
            // variables.
            if (Tracker.ST.gameVariables.myVariables.cheatMode)
            {
                if (Input.GetKeyDown("b"))
                {

                    Tracker.ST.uiController.combatStatSlidersGroup.gameObject.SetActive(false);

                }
                // Every entry in allEntitiesList, living or dead, is set to 1 current HP and 1
                // total HP. Each entry must carry an EntityStats component.
                if (Input.GetKeyDown("e"))
                {
                    foreach (GameObject target in allEntitiesList)
                    {
                        EntityStats esTarget = target.GetComponent<EntityStats>();

                        esTarget.hitPoints = 1;
                        esTarget.totalHitPoints = 1;
                    }

                    uiController.UpdateStatSlider();
                }

                // For each living combatant, total HP and total MP are drawn from a float range
                // running from 1 up to that entity's total maximum. The sliders are refreshed once
                // per combatant inside the loop and once more afterwards.
                if (Input.GetKeyDown("x"))
                {
                    foreach (CombatController CC in allCombatController)
                    {
                        if (!CC.isDead)
                        {
                            CC.entityStats.totalHitPoints = UnityEngine.Random.Range(1f, CC.entityStats.totalMaxHP);
                            CC.entityStats.totalManaPoints = UnityEngine.Random.Range(1f, CC.entityStats.totalMaxMP);
                        }

                        Tracker.ST.uiController.UpdateSliders();
                        Tracker.ST.uiController.UpdateStatSlider();
                    }

                    uiController.UpdateStatSlider();
                }

                if (Input.GetKeyDown("y"))
                {
                    // Every tile strip child is activated and moved to the world origin before
                    // PanTileStrips runs, so panning starts from a known layout.
                    for (int i = 0; i < TileHolder.transform.childCount; i++)
                    {
                        TileHolder.transform.GetChild(i).gameObject.SetActive(true);
                        TileHolder.transform.GetChild(i).gameObject.transform.position = new Vector3(0, 0, 0);
                    }

                    PanTileStrips();

                    waterPresence.SetActive(true);

                    // If the player's entity is in water or alwaysUseWater is set, the water stays
                    // where it is and any waterSwap object is hidden. Otherwise the water object
                    // is moved to (0, 30, 0).
                    if (Tracker.ST.playerController.myEntityController.inWater || alwaysUseWater)
                    {
                        if (waterSwap)
                            waterSwap.SetActive(false);
                    }
                    else
                    {
                        waterPresence.transform.position = new Vector3(0, 30, 0);
                    }

                    // The roster checks run after the general water choice, so they override it.
                    // "embergit_1-1" turns the water off and shows waterSwap.
                    if (generateMonsterRoster.monsterRoster.Contains("embergit_1-1"))
                    {
                        waterPresence.SetActive(false);
                        waterPresence.transform.position = new Vector3(0, 30, 0);

                        if (waterSwap)
                            waterSwap.SetActive(true);
                    }

                    // This check runs last. If both roster entries are present, the water ends at
                    // the origin but stays inactive from the step above, and waterSwap is shown.
                    if (generateMonsterRoster.monsterRoster.Contains("cave_feeder_1-1"))
                    {
                        waterPresence.transform.position = new Vector3(0, 0, 0);

                        if (waterSwap)
                            waterSwap.SetActive(true);
                    }
                }

                // All heroes get zero HP, and a death routine is started for each one.
                if (Input.GetKeyDown("r"))
                {
                    List<GameObject> deadList = new List<GameObject>();

                    foreach (GameObject target in heroesList)
                    {
                        EntityStats esTarget = target.GetComponent<EntityStats>();
                        CombatController ccTarget = target.GetComponent<CombatController>();

                        esTarget.hitPoints = 0;

                        deadList.Add(target);
                    }

                    // StartCoroutine runs each routine up to its first yield straight away.
                    // Starting them only after the foreach has finished keeps that code out of the
                    // enumeration of heroesList.
                    for (int i = 0; i < deadList.Count; i++)
                        StartCoroutine(combatCalculator.InitiateDeath(deadList[i]));
                }

                // Same as the hero cheat, but it covers every entity in allEntitiesList, heroes
                // and enemies alike.
                if (Input.GetKeyDown("p"))
                {
                    List<GameObject> deadList = new List<GameObject>();

                    foreach (GameObject target in allEntitiesList)
                    {
                        EntityStats esTarget = target.GetComponent<EntityStats>();
                        CombatController ccTarget = target.GetComponent<CombatController>();

                        esTarget.hitPoints = 0;

                        deadList.Add(target);
                    }

                    for (int i = 0; i < deadList.Count; i++)
                        StartCoroutine(combatCalculator.InitiateDeath(deadList[i]));
                }

                // Enemies are zeroed and killed. Before the death routines start, every
                // combatant's isMoving is cleared, and the cursor is shown again for mouse users.
                if (Input.GetKeyDown("w"))
                {
                    List<GameObject> deadList = new List<GameObject>();

                    foreach (GameObject target in enemiesList)
                    {
                        EntityStats esTarget = target.GetComponent<EntityStats>();
                        CombatController ccTarget = target.GetComponent<CombatController>();

                        esTarget.hitPoints = 0;

                        deadList.Add(target);
                    }

                    for (int i = 0; i < allCombatController.Count; i++)
                        allCombatController[i].isMoving = false;

                    for (int i = 0; i < deadList.Count; i++)
                        StartCoroutine(combatCalculator.InitiateDeath(deadList[i]));

                    if (!Tracker.ST.database.usingController)
                        Cursor.visible = true;
                }

                // This handler shares its key with the earlier random-stats cheat and runs after
                // it in the same frame. For any living entity it reaches, its flat 100 values for
                // current, total and maximum HP and MP replace the random totals.
                if (Input.GetKeyDown("x"))
                {
                    foreach (EntityStats theseStats in allEntityStats)
                    {
                        if (!theseStats.entityController.combatController.isDead)
                        {
                            theseStats.hitPoints = 100f;
                            theseStats.totalHitPoints = 100f;
                            theseStats.maxHP = 100f;
                            theseStats.totalMaxHP = 100f;
                            theseStats.manaPoints = 100f;
                            theseStats.totalManaPoints = 100f;
                            theseStats.maxMP = 100f;
                            theseStats.totalMaxMP = 100f;
                        }
                    }

                    uiController.UpdateStatSlider();
                }
            }

            // This makes text advance (if the tutorial is active during the battle). Mouse click does this too.
            if (Input.GetMouseButtonDown(0) || Tracker.ST.keyMapperController.gpadSouth[0])
            {
                // Only active children whose names end in "Tutorial" and that carry a
                // TutorialController are considered. Each one that qualifies gets its own
                // countdown set to zero.
                for (int i = 0; i < Tracker.ST.GMTutorialHolder.transform.childCount; i++)
                {
                    if (Tracker.ST.GMTutorialHolder.transform.GetChild(i).gameObject.activeSelf && Tracker.ST.GMTutorialHolder.transform.GetChild(i).name.EndsWith("Tutorial"))
                    {
                        TutorialController TC = Tracker.ST.GMTutorialHolder.transform.GetChild(i).GetComponent<TutorialController>();
                        // A click skips the text only when the current tutorial step neither waits
                        // for a combat action nor forbids click-through. Otherwise the step keeps
                        // its countdown.
                        if (TC && !TC.tutorialObject[TC.currentIndex].waitForCombatAction && !TC.tutorialObject[TC.currentIndex].dontAllowClickThrough)
                            TC.removeTextCountdown = 0f;
                    }
                }
            }

            // Round Setup
            // If everyone has been identified in the scene: begin the game of this round.
            if (!roundBegun)
            {
                // Setup waits until every entity's CombatController reports checkedIn. Until then
                // this block runs again every frame.
                int allCheckedIn = 0;

                // Make sure everyone is checked in to begin
                foreach (GameObject target in allEntitiesList)
                {
                    if (target.GetComponent<CombatController>().checkedIn)
                        allCheckedIn++;
                }

                if (allCheckedIn == allEntitiesList.Count)
                {
                    Tracker.ST.toggleLight.camping = false;

                    // Setting roundBegun makes this setup run exactly once per round, because the
                    // outer check fails from the next frame on.
                    roundBegun = true;

                    // Slider i is paired with allEnemiesList[i]. It is turned on only when that
                    // monster's base data, looked up by its prefab name, marks its HP as known;
                    // otherwise it keeps its current state.
                    for (int i = 0; i < uiController.combatStatSliders.Count; i++)
                    {
                        if (Parser.GetMonsterBase(allEnemiesList[i].GetComponent<FeatController>().myPrefabName).knowHP)
                            uiController.combatStatSliders[i].gameObject.SetActive(true);
                    }

                    if (!Tracker.ST.database.usingController)
                    {
                        Cursor.visible = true;
                    }

                    foreach (GameObject entity in allEntitiesList)
                    {
                        CombatController thisCC = entity.GetComponent<CombatController>();
                        // Disabling the CombatController component stops Unity from calling its
                        // per-frame methods for the rest of setup and after. The animator
                        // parameter held in gameVariables.taunt is also cleared.
                        thisCC.enabled = false;
                        thisCC.anim.SetBool(Tracker.ST.gameVariables.taunt, false);
                    }

                    turnInProgress = false;

                    // The combat speed setting becomes the global time scale. This also scales the
                    // buttonDelayer countdown and any other deltaTime-based timing.
                    Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;

                    // The first hero always takes the first turn. The three cached references
                    // (stats, combat controller, entity controller) all come from that one object
                    // so they stay consistent.
                    currentEntityStats = heroesList[0].GetComponent<EntityStats>();
                    currentEntityController = currentEntityStats.entityController.combatController;
                    currentEC = currentEntityStats.entityController;

                    print("cyclTurn at 0");

                    // The running IEnumerator is kept in the combatCycler field, so the same
                    // coroutine instance can be referred to after it has started.
                    combatCycler = CycleTurn();
                    StartCoroutine(combatCycler);


                    // JOYSTICK USERS
                    if (Tracker.ST.database.usingController)
                    {
                        // For controller users the highlighter starts at the screen point that the
                        // camera projects for the world origin.
                        Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Vector3.zero);
                    }

                    for(int i = 0; i < allCombatController.Count; i++)
                        allCombatController[i].isMoving = false;

                    arenaBarrier.SetActive(true);

                    // In scenes whose name contains "intro", a yes/no prompt about the tutorial
                    // opens as soon as the round begins.
                    if (SceneController.sceneController.sceneName.Contains("intro"))
                    {
                        Tracker.ST.floatingTrigger.inputInt = 2;
                        Tracker.ST.floatingTrigger.inputName = "OpenATutorialTutorial";
                        Tracker.ST.binaryChoiceController.questionText.text = "Would you like to complete the Tutorial?";
                        Tracker.ST.floatingTrigger.ActivateBinaryChoice();
                        // inputName is set only around the ActivateBinaryChoice call and is
                        // cleared straight after it.
                        Tracker.ST.floatingTrigger.inputName = "";

                        // These four movement and action flags are reset so that no action
                        // recorded before the prompt carries over into the round.
                        Tracker.ST.gameVariables.arrivedAtDestination = false;
                        Tracker.ST.gameVariables.attacked = false;
                        Tracker.ST.gameVariables.skipped = false;
                        Tracker.ST.gameVariables.delayed = false;

                        Debug.Log("Setting Binary Choice Buttons 3 ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                        // Joystick navigation is pointed at the binary choice buttons, with the
                        // highlighter on the No button using the first highlighter sprite. The
                        // highlighter is made visible only for controller or WASD users and only
                        // if it has a target.
                        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.binaryChoiceButtons;
                        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.binaryChoiceController.noButton.gameObject;
                        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
                        Tracker.ST.uiJoystickController.dragObjectCheck = false;
                        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                        {
                            if (Tracker.ST.buttonHighlighter.myTarget)
                                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                        }
                        // The highlighter is resized to its target whether or not it was made
                        // visible.
                        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                    }
                }
            }



            // After the round ends, this runs every frame while roundOver stays true.
            if (roundOver)
            {
                int currentEnemy = 0;

                // Each enemy that is neither frozen nor permanently frozen gets its shadow sprite
                // matched to its current animation frame.
                for (int i = 0; i < allEnemiesCC.Count; i++)
                {
                    if (!allEnemiesCC[i].entityStats.frozen && !allEnemiesCC[i].entityStats.permanentFreeze)
                    {
                        allEnemiesCC[i].entityShadows.mySpriteRenderer.sprite = allEnemiesCC[i].entityController.mySprites[allEnemiesCC[i].entityController.currentAnimationNum];
                    }
                }

                // A frozen enemy is displayed at the end if the round. At ALL other times frozen enemies are not displayed this way.
                foreach (GameObject target in deadEnemiesList)
                {
                    // Frozen-enemy decoration only happens while the cascading enemies holder has
                    // children.
                    if (uiController.cascadingEnemiesHolder.transform.childCount > 0)
                    {
                        EntityController targetEnemy = target.gameObject.GetComponent<EntityController>();

                        if (targetEnemy.entityStats.frozen || targetEnemy.entityStats.permanentFreeze)
                        {

                            uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).gameObject.GetComponent<EntityController>();

                            EntityStats thisTargetStats = target.GetComponent<EntityStats>();

                            // The defeated enemy's image in the holder shows the sprite at index
                            // 239 of that enemy's mySprites, which needs at least 240 sprites.
                            uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).gameObject.GetComponent<Image>().sprite = targetEnemy.mySprites[239];
                            // For an outline, I have to make a copy of the object and display it below the main image
                            if (uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).transform.childCount == 0)
                            {
                                // The copy is made before any children are added to the slot, so
                                // it duplicates only the slot's own image.
                                GameObject outlineCopy = Instantiate(uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).gameObject, Vector3.zero, Quaternion.identity);
                                outlineCopy.transform.SetParent(uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).transform);
                                outlineCopy.transform.localScale = Vector3.one;
                                outlineCopy.transform.position = uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).transform.position;

                                Image outlineCopyImage = outlineCopy.GetComponent<Image>();

                                outlineCopyImage.sprite = targetEnemy.mySprites[239];
                                // The copy is tinted cyan at a quarter opacity and sits under the
                                // main image as its outline.
                                outlineCopyImage.color = new Color(0, 1, 1, 0.25f);

                                // The chilled effect is loaded from Resources and placed at the
                                // slot's position. Its LayerPositionMatcher component is disabled,
                                // and it is parented to the slot at zero local offset so it moves
                                // with the UI element.
                                EffectController newEffect = Instantiate(Resources.Load<GameObject>("Prefabs/Effects/chilled_1-1"), uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).gameObject.transform.position, Quaternion.identity).GetComponent<EffectController>();

                                newEffect.gameObject.GetComponent<LayerPositionMatcher>().enabled = false;
                                newEffect.transform.SetParent(uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).transform);
                                newEffect.transform.localPosition = Vector3.zero;
                                newEffect.layerPositionMatcher.myHost = uiController.cascadingEnemiesHolder.transform.GetChild(currentEnemy).gameObject;
                                // The host sprite renderer comes from the dead enemy's entity
                                // controller, while the host object is the UI slot.
                                newEffect.layerPositionMatcher.myHostSpriteRenderer = thisTargetStats.entityController.mySpriteRenderer;

                                // The effect outline uses the same sprite at index 239 and copies
                                // the enemy's horizontal flip, so it lines up with the displayed
                                // image.
                                newEffect.entityOutlineRenderer.sprite = thisTargetStats.entityController.mySprites[239];
                                newEffect.entityOutlineRenderer.flipX = thisTargetStats.entityController.mySpriteRenderer.flipX;

                                // The effect type is set to Ice before the outline color is read
                                // from effectColor.
                                newEffect.SetEffectType("Ice");

                                newEffect.entityOutlineRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, newEffect.effectColor);
                                // The variation would mean each individual outline could have a different width. For status effects, this should be more uniform.
                                newEffect.entityOutlineRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, thisTargetStats.outlineFillAmount);
                            }
                        }
                    }

                    // The slot index advances for every dead enemy, frozen or not. So the n-th
                    // entry of deadEnemiesList always maps to the n-th child of the holder, and
                    // non-frozen entries leave their slot untouched.
                    currentEnemy++;
                }
            }

            // Slider positions are refreshed every frame that reaches this point, including before
            // the round begins and after it ends.
            UpdateSliderPositions();
        }
    }
}
