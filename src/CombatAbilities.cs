/*
 * Runs combat abilities for the active unit. callAbilityFunction resets the per-action modifiers,
 * records the requested name and uses SendMessage to call the method with that name. For the
 * abilities here, that method is a first phase: it highlights valid targets or landing tiles and
 * puts CombatCycler into a waiting state. Methods with an underscore in their name, such as
 * Leap_Phase2, read the released position or the chosen defender, check it, then charge MP and
 * start movement, animation and hit resolution. State is shared through CombatCycler flags, the
 * CombatCalculator attacker and defender lists and the highlight holders. ResetButton returns all
 * of these to idle and redraws the current unit's move and attack options.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CombatAbilities : MonoBehaviour
{
    public GameObject combatManager;
    public CombatCycler combatCycler;
    public CombatCalculator combatCalculator;
    public DayNightController dayNightController;
    public GameObject gameManager;
    public GameObject lastEffect;
    public StatChange tempStatChange;
    public QuickSlotButton quickSlotButton;
    public SceneController sceneController;
    public Leveler leveler;
    public EntityStats thisEntityStats;
    /// <summary>
    /// Per-action modifiers that ResetMods sets back to 0 before each ability dispatch; abilities
    /// such as Leap_Phase2 add to them before the hit is rolled.
    /// </summary>
    public float addToHitMod;
    public float addDamageMod;
    public float preDamageMod;
    public float backstabMod;
    public float splashMod;
    public bool nonMagicalDamage;
    public float deferredMagicLoss;
    public bool doNotEndFromAttack;
    public GameObject prefab;
    /// <summary>
    /// Physics layer masks built in Awake: blockMask covers Obstructions, Ceiling and
    /// TransparentFX, and minorBlockMask covers MinorObstructions, Obstructions and Ceiling.
    /// </summary>
    public int blockMask;
    public int minorBlockMask;
    public ProjectileController lastProjectile;
    public SpellBase lastSpell;
    public int spiralNum;
    public int spiralProgressNum;
    /// <summary>
    /// Set true once a second phase commits to acting. AllowCancel reads it to choose between
    /// showing the cancel button and hiding the delay-turn button, and ResetButton clears it.
    /// </summary>
    public bool executingAbilityOrSpell;
    public bool ignoreFXLayer;
    public bool activelySummoning;

    void Awake()
    {
        // Caches references to the shared scene singletons once, so later calls do not look them
        // up again through Tracker.
        sceneController = SceneController.sceneController;
        gameManager = Tracker.ST.gameManager;
        quickSlotButton = Tracker.ST.quickSlotButton;
        leveler = Tracker.ST.leveler;
        dayNightController = Tracker.ST.dayNightController;
        blockMask = LayerMask.GetMask("Obstructions", "Ceiling", "TransparentFX");
        minorBlockMask = LayerMask.GetMask("MinorObstructions", "Obstructions", "Ceiling");
    }

    /// <summary>
    /// Entry point for an ability button or a phase continuation. The name is both the key compared
    /// with combatCycler.activeAbilityName and the method name passed to SendMessage, so it must
    /// match a method on this GameObject exactly.
    /// </summary>
    public void callAbilityFunction(string abilityName, EntityStats callerEntityStats)
    {
        ResetMods();
        combatCycler.bypassForEntityClick = false;
        if (abilityName != combatCycler.activeAbilityName)
        {
            combatCycler.activeAbilityName = abilityName;
            thisEntityStats = callerEntityStats;
            print("Invoking " + abilityName);
            // Only names without an underscore, which are first phases such as "Leap", clear the
            // attacker and defender lists. Phase names like "Shaddup_Phase2" keep them, because
            // Shaddup_Phase2 reads defenders[0].
            if(!abilityName.Contains("_"))
            {
                combatCalculator.defenders.Clear();
                combatCalculator.attackers.Clear();
            }
            Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
            Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
            Tracker.ST.uiController.autoTurnButton.SetActive(false);
            Tracker.ST.uiController.fleeButton.SetActive(false);

            SendMessage(abilityName);                                                                                               //Uses SendMessage() to call the method named abilityName on this GameObject's components
            if (combatCycler.waitingForResponse || combatCycler.attackAbility || combatCycler.moveAbility || combatCycler.selectTilePosition)      //If something has made the ability active, normally shows up a second time as the active ability
            {
                if (!combatCycler.allEnemiesList.Contains(combatCycler.currentEntity) && !combatCycler.currentEntityController.heroSummoned)                                                                 //Excludes enemies; i.e. for heroes only
                {
                    AllowCancel();                                                                                                  //Allows the Button to be pressed again and reset UI
                }
            }
            // This runs after AllowCancel, so for a hero the lore dropdown that AllowCancel just
            // disabled ends up interactable again.
            if (combatCycler.heroesList.Contains(combatCycler.currentEntity))
            {
                Tracker.ST.uiController.loreDropdown.interactable = true;
            }
        }
        else
        {
            // Requesting the ability that is already active toggles it off. ResetButton clears
            // every targeting flag and redraws the default move and attack options.
            ResetButton(true);
            print("Reset after attempting ability/spell");
        }
    }

    /// <summary>
    /// Switches the UI into the targeting mode of an ability. It locks the lore dropdown and hides
    /// the quick slots and the first child of the first camping element. It then shows either the
    /// cancel-casting button or, once the action is executing, hides the delay-turn button.
    /// </summary>
    public void AllowCancel()
    {
        Tracker.ST.uiController.loreDropdown.interactable = false;
        print("A Menu is Open: 1");
        combatCycler.quickSlots.SetActive(false);
        Tracker.ST.uiController.campingUIElements[0].transform.GetChild(0).gameObject.SetActive(false);
        // Cancelling is only offered while the ability is still waiting for a target. After a
        // second phase sets executingAbilityOrSpell, the delay-turn button is hidden instead.
        if(!executingAbilityOrSpell)
        {
            Tracker.ST.spellDetails.cancelCastingButton.SetActive(true);                                                                    //Sets the Cancel Casting Button active
        }
        else
        {
            Tracker.ST.uiController.delayTurnButton.SetActive(false);
        }
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(0).gameObject.SetActive(false);                          //Disables the Cancel Button image
        Tracker.ST.spellDetails.cancelCastingButton.transform.GetChild(1).gameObject.SetActive(false);                          //Disables the Cancel Button component
    }

    /// <summary>
    /// Restores the turn UI after an action continues the same turn. Heroes get the lore dropdown
    /// back, the open-menu flag is cleared, and the quick slots return unless the current unit is
    /// summoned.
    /// </summary>
    public void ResetAfterTurnContinuation()
    {
        if (combatCycler.heroesList.Contains(combatCycler.currentEntity))
        {
            Tracker.ST.uiController.loreDropdown.interactable = true;
        }
        Tracker.ST.uiController.aMenuIsOpen = false;                                                                                //Signals there is no open menu
        if(!combatCycler.currentEntityController.summoned)
        {
            combatCycler.quickSlots.SetActive(true);
        }
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);                                   //Disables the Cancel Button component     
    }

    /// <summary>
    /// Returns the per-action modifiers to neutral values. Additive bonuses become 0, the damage
    /// multiplier becomes 1 so damage passes through unchanged, and the projectile count becomes 1.
    /// callAbilityFunction runs this before every dispatch, and the rooted branches call it again
    /// after ResetButton.
    /// </summary>
    public void ResetMods()
    {
        print("Reset Mods");
        addToHitMod = 0;
        addDamageMod = 0;
        multDamageMod = 1;
        backstabMod = 0;
        nonMagicalDamage = false;
        numberOfProjectiles = 1;
    }


    /// <summary>
    /// Puts combat input back to idle. It empties both highlight holders, clears every targeting
    /// and phase flag on CombatCycler along with the active name and summon name, and refreshes
    /// button availability. If the current unit is a living non-enemy, it also redraws that unit's
    /// move positions and, when showAttackOptions is true, its weapon attack options.
    /// </summary>
    public void ResetButton(bool showAttackOptions = true)
    {
        print("The button was reset!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        executingAbilityOrSpell = false;
        doNotEndFromAttack = false;
        combatCycler.activeAbilityName = "";                                //Resets the active ability string
        combatCycler.bypassForEntityClick = false;                
        combatCycler.actionInProgress = false;                              //Resets the ability in progress state
        combatCycler.useAttackTypeAnim = true;
        combatCycler.abilityInProgress = false;                             //Resets the ability in progress state
        combatCycler.attackAbility = false;                                 //Resets the attack ability state
        combatCycler.attackAbilityResponse = false;                         //Resets the attack ability response state
        combatCycler.moveAbility = false;                                   //Resets the move ability state
        combatCycler.castingSpell = false;                                  //Resets the spell casting state
        combatCycler.waitingForResponse = false;                            //Resets the response wait state
        combatCycler.targetAllied = false;                                  //Resets the allied target request state
        combatCycler.selectTilePosition = false;                            //Resets the tile position selection state
        combatCycler.performAbCheckInCalc = false;                          //Resets the ability check during calculation state
        combatCycler.selectionActive = false;
        combatCycler.activatingReleasePhase2 = false;
        combatCycler.waitingToReleasePhase2 = false;
        summonName = "";
        quickSlotButton.buttonIsPressed = false;
        combatCycler.CheckButtonAvailability();                              //Resets the button color by calling CheckButtonAvailability()
        // Colliders of dead combatants are disabled on each reset, so they no longer register
        // collider hits.
        for (int i = 0; i < combatCycler.allCombatController.Count; i++)
        {
            if (combatCycler.allCombatController[i].isDead)
            {
                combatCycler.allCombatController[i].entityController.myCollider.enabled = false;
            }
        }
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
        // The enemiesList check comes before the null check, so Contains sees a null currentEntity
        // first. Enemies, a missing current entity and a dead current unit all skip the redraw.
        if (!combatCycler.enemiesList.Contains(combatCycler.currentEntity) && combatCycler.currentEntity != null && !combatCycler.currentEntityController.isDead)
        {
            combatCycler.showAvailableMoves = true;
            print("ResetFrom 1");
            // The running ShowMovePositions coroutine is stopped before its reference is replaced.
            // Without this, two copies would keep running with no handle left to stop the older
            // one.
            if (combatCycler.currentEntityController.showMovePositions != null)
            {
                StopCoroutine(combatCycler.currentEntityController.showMovePositions);
            }
            combatCycler.currentEntityController.showMovePositions = combatCycler.currentEntityController.ShowMovePositions(0.1f, 0);
            StartCoroutine(combatCycler.currentEntityController.showMovePositions);
            DisableOutliners(true);
            if (showAttackOptions)
            {
                // Abilities such as Leap overwrite tempMaxRange and maxRange. These four lines put
                // the weapon's range back before the attack options are drawn.
                combatCycler.tempMaxRange = combatCycler.currentEntityController.weaponController.weaponMaxRange;
                combatCycler.tempMinRange = combatCycler.currentEntityController.weaponController.weaponMinRange;
                combatCycler.maxRange = combatCycler.currentEntityController.weaponController.weaponMaxRange;
                combatCycler.minRange = combatCycler.currentEntityController.weaponController.weaponMinRange;
                ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, false, false, false, "");
            }
        }
    }

    /// <summary>
    /// Waits until the end of the current frame before clearing selectionActive, so code that runs
    /// later in the same frame still sees the selection as active.
    /// </summary>
    IEnumerator DeactivateSelection()
    {
        yield return new WaitForEndOfFrame();
        combatCycler.selectionActive = false;
    }

    /// <summary>
    /// First phase of Shaddup. It shows attack options and enters the waiting state with
    /// targetAllied set, then leaves the choice of defender to the second phase.
    /// </summary>
    void Shaddup()
    {
        print("PREPARING TO Shaddup!");
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();

        combatCycler.castingSpell = true;                                                         //Enables the spell casting state
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        combatCycler.waitingForResponse = true;                                                           //Enables the wait state
        combatCycler.targetAllied = true;                                                                 //Indicates the target should be an ally

    }

    /// <summary>
    /// Second phase of Shaddup. It silences defenders[0] unless that target cannot be silenced,
    /// plays the cast animation and sound, and schedules EndSpellCasting after 1.25 seconds.
    /// </summary>
    void Shaddup_Phase2()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        DisableOutliners(true);

        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;
        // Requires at least one entry in combatCalculator.defenders. An empty list throws here,
        // before any animation or MP cost.
        CombatController defenderC = combatCalculator.defenders[0].GetComponent<CombatController>();

        combatCycler.currentEntityController.InitiateMagicAnimation();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.spellSounds[6], 1 * Tracker.ST.settingsController.masterSoundVolume);

        StartCoroutine(EndSpellCasting(1.25f, true));

        print("Perparing to Shaddup!");


        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "Shaddup");

        if (!defenderC.entityStats.cannotBeSilenced)
        {
            // The skill level is clamped to the range 1 to cappedLevel and used for both level
            // arguments. For example, a skill_Lvl of 0 counts as 1, and a level of 12 with a cap
            // of 10 counts as 10.
            StatChange sC = CalculateStatChanges((int)Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel), "Shaddup", "debuff_silenced", "silenced", combatCalculator.defenders[0], (int)Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel), 1, 9999, 0, "buff_effect_1-1", false, false, true);
            // Whatever duration CalculateStatChanges returns, the silence lasts at most 6 on its
            // timer.
            sC.SB.statTimer = Mathf.Clamp(sC.SB.statTimer, 0, 6);
            // The fade component on the newest status icon is turned off, so the silence icon
            // stays visible. A tinted outline is then attached to the stat change through
            // sC.outliner.
            sC.icons[sC.icons.Count - 1].GetComponent<FadeToNothing>().enabled = false;
            GameObject outlinerA = CreateEntityOutliner(defenderC, new Color(0.55f, 0.45f, 0.85f, 1));
            sC.outliner = outlinerA;
            leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Shaddup", combatCycler.currentEntityStats.toHit);
        }
        else
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Resisted", defenderC.gameObject.transform, new Vector3(0, 0, 0), 1, 1f, Color.white, Color.black, true, false, 0.375f, false));
        }

        // MP is charged on both branches, so a resisted Shaddup still costs its mana.
        CalculateMPLoss(combatCycler.currentEntityStats, abilities, null, "Shaddup");

        print("SAYING Shaddup!");
    }

    /// <summary>
    /// First phase of Leap. It finds enemies that are more than one tile away but within jump range
    /// and that have a free neighbouring tile passing the line-of-sight check. It flashes their
    /// outlines red, adds them to highlightedOpponents and draws the outer and inner range rings.
    /// </summary>
    void Leap()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "Leap");
        // The flags are set before the rooted check. In the rooted branch, ResetButton clears them
        // again, so a rooted unit never stays in the waiting state.
        combatCycler.moveAbility = true;                                       //Enables the move ability state
        combatCycler.waitingForResponse = true;                                //Enables the wait state
        combatCycler.performAbCheckInCalc = true;
        if (combatCycler.currentEntityStats.rooted)   //Roots check
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, new Vector3(0, 0, 0), 1, 1f, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false));
            return;
        }


        // Jump range is a third of the movement rate plus a quarter of the clamped skill level.
        // For example, a movementRate of 6 at level 2 gives 2 + 0.5 = 2.5, so targets count up to
        // 2.5 + 1.49 = 3.99 away.
        float range = combatCycler.currentEntityStats.movementRate / 3f + Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel)/4f;
        print("Jump Distance " + range);
        List<GameObject> upToRangeTargets = new List<GameObject>();
        List<GameObject> attackableTargets = new List<GameObject>();
        List<Vector3> freeTilesAroundTarget = new List<Vector3>();
        List<Vector3> atTargetLocations = new List<Vector3>();
        // A minimum of 1.89 excludes orthogonal neighbours (distance 1) and diagonal neighbours
        // (about 1.41), so Leap only reaches enemies at least two tiles out.
        combatCycler.tempMinRange = 1.89f;
        combatCycler.tempMaxRange = range + 1.49f;
        combatCycler.maxRange = combatCycler.tempMaxRange;
        ShowAttackOptions(combatCycler.currentEntity.transform.position, combatCycler.currentEntityController, true, false, false, "");
        for (int i = 0; i < combatCycler.enemiesList.Count; i++)
        {
            // The enemy position is rounded to its tile before measuring, while the leaper's exact
            // position is used.
            float distToTarget = Vector2.Distance(Vector2Int.RoundToInt((Vector2)combatCycler.enemiesList[i].transform.position), combatCycler.currentEntity.transform.position);
            print("Distance To Target " + distToTarget);
            if (distToTarget <= range + 1.49f && distToTarget > combatCycler.tempMinRange)                 //More than 1 tile away and within range
            {
                upToRangeTargets.Add(combatCycler.enemiesList[i]);
            }
        }
        print("Potential Targets: " + upToRangeTargets.Count);
        // An enemy becomes attackable as soon as any free tile around it passes
        // DoIHaveLineOfSight. The Contains checks keep each enemy and each tile listed once, even
        // when several tiles qualify.
        for (int i = 0; i < upToRangeTargets.Count; i++)
        {
            if (upToRangeTargets[i] != null)
            {
                freeTilesAroundTarget.Clear();
                freeTilesAroundTarget.AddRange(combatCalculator.GetFreeTiles(Vector3Int.RoundToInt(upToRangeTargets[i].transform.position), upToRangeTargets[i].GetComponent<EntityController>(), combatCycler.currentEC.attackMask, true));
                for (int k = 0; k < freeTilesAroundTarget.Count; k++)
                {
                    if (combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, Vector3Int.RoundToInt(freeTilesAroundTarget[k]), upToRangeTargets[i], Vector3Int.RoundToInt(upToRangeTargets[i].transform.position)))
                    {
                        if (!atTargetLocations.Contains(freeTilesAroundTarget[k]))
                        {
                            atTargetLocations.Add(freeTilesAroundTarget[k]);
                        }
                        if (!attackableTargets.Contains(upToRangeTargets[i]))
                        {
                            attackableTargets.Add(upToRangeTargets[i]);
                        }
                    }
                }
            }
        }
        print("Final Targets: " + attackableTargets.Count);
        for (int i = 0; i < attackableTargets.Count; i++)
        {
            print("Final Targets: " + attackableTargets[i].name);
            CombatController targetC = attackableTargets[i].GetComponent<CombatController>();
            // Each valid target flashes in red and is added to highlightedOpponents, the list the
            // second phase and other targeting code draw from.
            StartCoroutine(ActivateOutlineFlash(0f, targetC, targetC.entityController.outlinerSpriteRenderer, new Color(1, 0, 0, 1), 1f, 1, 0.01f, false, false, 0f, 0f, 0f));
            combatCycler.highlightedOpponents.Add(attackableTargets[i]);
        }
        print("Highlighted Opponents: " + combatCycler.highlightedOpponents.Count);
        PlaceRangeRing(combatCycler.currentEntity.transform.position, combatCycler.maxRange, new Color(0, 1, 0, 38f / 255f));
        PlaceInnerRangeRing(combatCycler.currentEntity.transform.position, combatCycler.tempMinRange, new Color(0, 1, 0, 0.1097054f));
    }

    /// <summary>
    /// Second phase of Leap. It resolves the entity on the released tile as the single defender and
    /// picks the nearest landing tile next to it that passes line of sight. It then charges MP,
    /// rolls the hit with the Leap damage bonus and moves the leaper to that tile.
    /// </summary>
    void Leap_Phase2()
    {
        combatCalculator.defenders.Clear();

        Vector3 tilePos = combatCycler.releasedPos;
        CombatController defenderC = GetEntityAtLocation(tilePos);
        if (defenderC != null)
        {
            combatCalculator.defenders.Add(defenderC.gameObject);
            combatCycler.activeAbilityName = "Leap";                                   
        }
        // If TestTargetValidity returns true, the target is rejected and nothing is charged or
        // moved.
        if (TestTargetValidity("Leap", true))
        {
            return;
        }
        combatCycler.waitingForResponse = false;
        executingAbilityOrSpell = true;

        print("Current Target: " + combatCalculator.defenders[0].name);
        for (int h = 0; h < combatCycler.highlightedOpponents.Count; h++)
        {
            print(combatCycler.highlightedOpponents[h].name);
        }

        print("Beginning process for LEAP");
        List<Vector3> freeTilesAroundTarget = new List<Vector3>();
        List<Vector3> atTargetLocations = new List<Vector3>();
        freeTilesAroundTarget.AddRange(combatCalculator.GetFreeTiles(combatCalculator.defenders[0].transform.position, combatCalculator.defenders[0].GetComponent<EntityController>(), combatCycler.currentEC.attackMask, true));
        // Each tile that beats the shortest distance so far is inserted at the front, and others
        // are appended, so index 0 always holds the nearest tile. For example, distances 3, 2 and
        // 4 give the order [2, 3, 4].
        float shortestDist = 99;
        for (int k = 0; k < freeTilesAroundTarget.Count; k++)
        {
            if (combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, Vector3Int.RoundToInt(freeTilesAroundTarget[k]), combatCalculator.defenders[0], Vector3Int.RoundToInt(combatCalculator.defenders[0].transform.position)))
            {
                float targDist = Vector3.Distance(freeTilesAroundTarget[k], combatCycler.currentEntity.transform.position);
                if (targDist < shortestDist)
                {
                    shortestDist = targDist;
                    atTargetLocations.Insert(0, freeTilesAroundTarget[k]);
                }
                else
                {
                    atTargetLocations.Add(freeTilesAroundTarget[k]);
                }
            }
        }

        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        // If no neighbouring tile passes line of sight, "Cannot Land" is shown and the method
        // returns before any MP, hit roll or movement.
        if (atTargetLocations.Count == 0)
        {
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Cannot Land", combatCycler.currentEntity.transform, new Vector3(0, 0, 0), 1, 1f, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false));
            return;
        }
        // The leaper becomes the only attacker, so AttemptToHit resolves exactly one attacker
        // against defenders[0].
        combatCalculator.attackers.Clear();
        combatCalculator.attackers.Add(combatCycler.currentEntity);

        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "Leap");
        CalculateMPLoss(combatCycler.currentEntityStats, abilities, null, "Leap");
        // The Leap damage bonus is added to addDamageMod before AttemptToHit, so the bonus applies
        // to this hit. ResetMods on the next dispatch removes it.
        addDamageMod += DmgModCalc(abilities, abNum);
        combatCalculator.AttemptToHit(abilities[abNum], true, true);
        combatCycler.currentEntityController.InitiateAttackAnimation();
        CheckSpriteFlip(combatCycler.currentEntityController, combatCycler.currentEntityController.clickPoint3D.x);

        combatCycler.actionInProgress = true;                       //variable to stop the click/spammer from multiple challenging
        // moveLimit is set to zero, so the unit has no remaining move allowance after leaping.
        combatCycler.currentEntityController.moveLimit = 0;
        print("I am leaping to here");
        Vector3 location = atTargetLocations[0];
        StartCoroutine(Independant_Mover(combatCycler.currentEntity, "Leap", 0f, 2f, true, true, location));
    }

    /// <summary>
    /// First phase of Hop. It highlights free, unoccupied tiles from 1 tile out to the hop range,
    /// enters tile-selection mode and draws the range ring. If no tile can be highlighted, it
    /// resets the button.
    /// </summary>
    void Hop()
    {
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        if (combatCycler.currentEntityStats.rooted)   //Roots check
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, new Vector3(0, 0, 0), 1, 1f, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false));
            return;
        }
        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "Hop");
        combatCycler.moveAbility = true;                                       //Enables the move ability state
        combatCycler.selectTilePosition = true;
        combatCycler.waitingForResponse = true;                                //Enables the wait state
        

        // Range is 2 plus half the clamped skill level, rounded. For example, level 4 gives 2 + 2
        // = 4, so tiles 1 to 4 away are offered and the ring is drawn at 4.89.
        float range = Mathf.RoundToInt(2 + Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel) / 2);
        List<Vector3> freeTilesInRange = GetFreeTilesInRange(combatCycler.currentEntity, combatCycler.currentEntityController, 1, (int)range, combatCycler.currentEntityController.entityController.moveMask);
        freeTilesInRange = ReduceOccupiedPositions(freeTilesInRange);
        ShowAvailablePositions(combatCycler.currentEntity, freeTilesInRange, range + 1, false, true, true);
        // No highlighted children means there is no legal landing tile, so the ability is
        // cancelled instead of waiting forever for a click.
        if (combatCycler.highlighterHolder.transform.childCount == 0)
        {
            ResetButton(true);
        }
        EmptySecondaryHighlightHolder();
        PlaceRangeRing(combatCycler.currentEntity.transform.position, range + 0.89f, new Color(0, 1, 0, 38f / 255f));
    }

    /// <summary>
    /// Second phase of Hop. It accepts the released position only if it matches a highlighted tile,
    /// then hands off to Hop_Phase3.
    /// </summary>
    void Hop_Phase2()
    {
        Vector3 tilePos = combatCycler.releasedPos;
        List<Vector3> highlightedPositions = GetHighlightedPositions();
        executingAbilityOrSpell = true;
        combatCycler.waitingForResponse = false;


        // Highlighted positions are stored at z = -1, so the released position is compared with
        // its z replaced by -1. On a miss, the active name and waiting state are restored so the
        // ability stays in its targeting step.
        if (!highlightedPositions.Contains(new Vector3(tilePos.x, tilePos.y, -1)))
        {
            combatCycler.activeAbilityName = "Hop";
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            return;
        }
        StartCoroutine(Hop_Phase3(tilePos));
    }

    /// <summary>
    /// Commits the hop after rechecking distance and occupancy. It plays the movement and
    /// animation, charges MP and marks the ability used this turn, then waits for the movement to
    /// finish before ward, reset and flee checks.
    /// </summary>
    IEnumerator Hop_Phase3(Vector3 mousePosXY)
    {
        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "Hop");
        // Range is recomputed here without rounding, and landing is refused beyond range + 0.89.
        // With level 4 that is 4.89, matching the ring drawn in Hop.
        float range = 2 + Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel) / 2;
        if (Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY) > range + 0.89f) 
        {
            print(Vector2.Distance(combatCycler.currentEntity.transform.position, mousePosXY));
            combatCalculator.defenders.Clear();
            combatCycler.activeAbilityName = "Hop";
            combatCycler.tempMaxRange = combatCycler.maxRange;
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            yield break;
        }
        // A tile that is highlighted can still be occupied by the time of release. In that case
        // the hop is refused and targeting stays active.
        if (GetEntityAtLocation(mousePosXY) != null)
        {
            print("Entity Here");
            combatCycler.activeAbilityName = "Hop";
            combatCycler.tempMaxRange = combatCycler.maxRange;
            executingAbilityOrSpell = false;
            combatCycler.waitingForResponse = true;
            yield break;

        }

        // From here on the hop is committed: the cancel button is hidden and the unit is flagged
        // as having moved.
        Tracker.ST.spellDetails.cancelCastingButton.gameObject.SetActive(false);
        combatCycler.moved = true;                                                 //Enable hasMoved
        combatCycler.currentEntityController.entityController.CheckFlip(mousePosXY.x, combatCycler.currentEntity.transform.position.x);
        combatCycler.usedAbilities.Add("Hop");                                      //Add "Hop" to the usedAbilities list
        combatCycler.turnCycleHighlighter.SetActive(false);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[8], 1 * Tracker.ST.settingsController.masterSoundVolume);
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        combatCalculator.defenders.Clear();
        print("Landing Location: " + mousePosXY);
        combatCycler.currentEntityController.ToggleStanceOff();
        combatCycler.currentEntityController.anim.SetBool("Taunt", true);
        combatCycler.currentEntityController.isMoving = true;
        StartCoroutine(Independant_Mover(combatCycler.currentEntity, "Hop", 0f, 2.89f, true, true, mousePosXY, true, Tracker.ST.soundController.pierceFleshHitSound[0]));
        combatCycler.actionInProgress = true;                       //variable to stop the click/spammer from multiple challenging

        leveler.AbilityCheck(combatCycler.currentEntity, 0f, "Hop", 0f);


        CalculateMPLoss(combatCycler.currentEntityStats, abilities, null, "Hop");
        abilities[abNum].usedThisTurn = true;
        // Waits one frame at a time until isMoving and the Taunt animator flag are both false,
        // then pauses a further 0.25 seconds before the ward check.
        while (combatCycler.currentEntityController.isMoving || combatCycler.currentEntityController.anim.GetBool("Taunt"))
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.25f);
        if (combatCycler.currentEC)
        {
            combatCycler.CheckForWardInteraction(combatCycler.currentEC);
        }

        // The button reset runs on a short delay, after the ward and flee checks have been
        // started.
        StartCoroutine(ResetButtonOnDelay(0.05f));
        combatCycler.CheckFleePosition();
        Tracker.ST.uiController.delayTurnButton.gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// First phase of BellyFlop. It finds enemies within half the movement rate plus half the
    /// clamped skill level that pass line of sight and have at least one free tile around them. It
    /// flashes those enemies red, adds them to highlightedOpponents and draws the range ring.
    /// </summary>
    void BellyFlop()
    {
        if (combatCycler.currentEntityStats.rooted)   //Roots check
        {
            ResetButton(true);
            ResetMods();
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Rooted", combatCycler.currentEntity.transform, new Vector3(0, 0, 0), 1, 1f, new Color(1, 0, 0.9f, 1), Color.black, true, false, 0, false));
            return;
        }
        EmptyHighlightHolder();
        EmptySecondaryHighlightHolder();
        List<AbilityBase> abilities = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        int abNum = Parser.GetAbilityNum(abilities, "BellyFlop");
        combatCycler.moveAbility = true;                                       //Enables the move ability state
        combatCycler.waitingForResponse = true;                                //Enables the wait state
        // For example, a movementRate of 4 at level 2 gives 2 + 1 = 3, so enemies up to 3.89 tiles
        // away are considered.
        float range = combatCycler.currentEntityStats.movementRate / 2f + Mathf.Clamp(abilities[abNum].skill_Lvl, 1, abilities[abNum].cappedLevel) / 2;
        print("Jump Distance " + range);
        List<GameObject> upToRangeTargets = new List<GameObject>();
        List<GameObject> attackableTargets = new List<GameObject>();
        List<Vector3> freeTilesAroundTarget = new List<Vector3>();
        for (int i = 0; i < combatCycler.enemiesList.Count; i++)
        {
            // Both positions are rounded to tiles before measuring. There is no minimum distance,
            // unlike Leap, so adjacent enemies qualify.
            float distToTarget = Vector3.Distance(Vector3Int.RoundToInt(combatCycler.enemiesList[i].transform.position), Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position));
            print("Distance To Target " + distToTarget);
            if (distToTarget <= range + 0.89f)                 //Within range
            {
                upToRangeTargets.Add(combatCycler.enemiesList[i]);
            }
        }
        print("Potential Targets: " + upToRangeTargets.Count);
        for (int i = 0; i < upToRangeTargets.Count; i++)
        {
            if (upToRangeTargets[i] != null)
            {
                freeTilesAroundTarget.Clear();
                EntityStats ET = upToRangeTargets[i].GetComponent<EntityStats>();
                // The target's buffer object is deactivated only for the line-of-sight and
                // free-tile queries below and reactivated right after them.
                ET.myBuffer.SetActive(false);
                // Line of sight is checked from the jumper's own tile to the target's tile. Free
                // tiles are then gathered with the mover's moveMask, not the attackMask that Leap
                // uses.
                if (combatCycler.DoIHaveLineOfSight(combatCycler.currentEntity, Vector3Int.RoundToInt(combatCycler.currentEntity.transform.position), upToRangeTargets[i], Vector3Int.RoundToInt(upToRangeTargets[i].transform.position)))
                {
                    freeTilesAroundTarget.AddRange(combatCalculator.GetFreeTiles(upToRangeTargets[i].transform.position, ET.entityController, combatCycler.currentEC.moveMask));
                    // A target with no free tile around it is left out, because there would be
                    // nowhere to land next to it.
                    if (freeTilesAroundTarget.Count > 0)
                    {
                        for (int k = 0; k < freeTilesAroundTarget.Count; k++)
                        {
                            print("Landing Positions for " + upToRangeTargets[i] + " " + freeTilesAroundTarget[k]);
                        }
                        if (!attackableTargets.Contains(upToRangeTargets[i]))
                        {
                            attackableTargets.Add(upToRangeTargets[i]);
                        }
                    }
                }
                ET.myBuffer.SetActive(true);
            }
        }
        print("Final Targets: " + attackableTargets.Count);
        for (int i = 0; i < attackableTargets.Count; i++)
        {
            print("Final Targets: " + attackableTargets[i].name);
            CombatController targetC = attackableTargets[i].GetComponent<CombatController>();
            StartCoroutine(ActivateOutlineFlash(0f, targetC, targetC.entityController.outlinerSpriteRenderer, new Color(1, 0, 0, 1), 1f, 1, 0.01f, false, false, 0f, 0f, 0f));
            combatCycler.highlightedOpponents.Add(attackableTargets[i]);
        }
        print("Highlighted Opponents: " + combatCycler.highlightedOpponents.Count);

        PlaceRangeRing(combatCycler.currentEntity.transform.position, range + 0.89f, new Color(0, 1, 0, 38f / 255f));
    }
}
