/*
 * Handles a combat quick-slot press. The pressed button's number comes from the name of the
 * EventSystem's selected object. That number becomes an ability name through the current entity's
 * quick choices or the button's sprite. The matching ability or spell is started through
 * CombatAbilities when it is affordable and not already used this turn. invokeFromFullList is the
 * entry for buttons built in a separate list: it resets highlighter and click state, calls
 * invokeAbility, then destroys that list's buttons. State is shared through combatCycler flags,
 * usedAbilities and activeAbilityName, plus buttonNum and buttonIsPressed, which make repeated
 * presses of one button toggle it on and off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuickSlotButton : MonoBehaviour {

    public GameObject combatManager;
    public CombatCycler combatCycler;
    public EntityStats entityStats;
    public CombatController combatController;
    public CombatCalculator combatCalculator;
    public CombatAbilities combatAbilities;
    public GameObject sceneManager;
    public SceneController sceneController;
    public Image buttonImage;
    public Button thisButton;
    /// <summary>
    /// Flipped on every accepted press; together with buttonNum it decides whether a press selects
    /// or deselects.
    /// </summary>
    public bool buttonIsPressed = false;
    /// <summary>
    /// Number of the last handled button; starting at -1 makes the first parsed number differ from
    /// it, so the first press goes through the reset path before toggling on.
    /// </summary>
    public int buttonNum = -1;
    public int abilityNum = -1;
    public bool outOfMagic;

    public void Awake()
    {
        // Reads the shared SceneController instance, so that instance must already be set when
        // this Awake runs.
        sceneController = SceneController.sceneController;

        // Combat references are fetched only in scenes whose name contains "combat"; elsewhere
        // these three fields keep their Inspector values.
        if (sceneController.sceneName.Contains("combat"))
        {
            combatCycler = sceneController.combatCycler;
            combatCalculator = combatCycler.combatCalculator;
            combatAbilities = combatCycler.combatAbilities;
        }
    }

    /// <summary>
    /// Entry for ability buttons from the full list rather than the quick-slot bar; prepares
    /// highlighter and click state, forwards to invokeAbility, then clears the list.
    /// </summary>
    public void invokeFromFullList()
    {
        //If we are in tut, make sure to disable buttons if necessary
        if (SceneController.sceneController.inTutorial)
        {
            return;
        }
        // Places the highlighter at the controller position in screen space; the state-1 block
        // below may move it again to the saved combat position.
        Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(combatCycler.controllerPosXY);

        // Leaves state 1 the same way invokeAbility does: clears outlines and target, returns the
        // highlighter to the saved combat position, and shows it only for controller or WASD
        // players.
        if (Tracker.ST.buttonLists.combatState == 1)
        {
            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.myTarget = null;
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.uiJoystickController.oldComabtPos);
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }


        // Runs whatever the state was, so the highlighter is resized and, for controller or WASD
        // input, shown on every call.
        Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
        }
        // Must be cleared before invokeAbility, which returns at once while disableAllClicking is
        // set.
        SceneController.sceneController.disableAllClicking = false;
        Tracker.ST.spellDetails.cancelCastingButton.SetActive(false);
        Tracker.ST.uiController.autoTurnButton.SetActive(false);

        //This allows the quickslot button to act independent of their click state
        buttonIsPressed = false;
        // With buttonIsPressed now false, the toggle in invokeAbility turns the button on even
        // when the same number was handled last; the image, if set, goes back to white.
        if (buttonImage)
        {
            buttonImage.color = Color.white;
        }

        // Summoned entities do not get the quick-slot bar shown here.
        if (!combatCycler.currentEntityController.summoned)
        {
            combatCycler.quickSlots.SetActive(true);
        }

        print("Invoking From Full List");
        invokeAbility();

        //Destroy all cloned things
        foreach (Transform child in Tracker.ST.uiController.skillAbilitySpellButtonHolder)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Handles whichever object the EventSystem has selected: parses its number, resolves the
    /// ability name, then either starts that ability or spell or toggles the selection off.
    /// </summary>
    public void invokeAbility()
    {

        //If we are in tut, make sure to disable buttons if necessary
        if (SceneController.sceneController.inTutorial)
        {
            return;
        }

        //If we are performing and ability atm return
        if (combatAbilities.executingAbilityOrSpell || SceneController.sceneController.disableAllClicking)
        {
            return;
        }

        if (Tracker.ST.buttonLists.combatState == 1)
        {
            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.myTarget = null;
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.uiJoystickController.oldComabtPos);
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        // Pending move and attack magic losses are cleared on every press past the guards, even
        // one rejected later for a bad name.
        combatCycler.deferredMagicLossMove = 0f;
        combatCycler.deferredMagicLossAttack = 0f;

        // Presses while the current entity is moving do nothing beyond the resets above.
        if (!combatCycler.currentEntityController.isMoving)
        {
            print("I have been cliked on");

            // Clears every pending action flag so the new press starts from a neutral selection
            // state.
            combatCycler.quickPressDelay = true;
            combatCycler.selectionActive = true;
            combatCycler.actionInProgress = false;
            combatCycler.attackAbility = false;
            combatCycler.moveAbility = false;
            combatCycler.castingSpell = false;
            combatCycler.waitingForResponse = false;
            combatCycler.selectTilePosition = false;
            combatCycler.RemoveQuickPressDelay();

            //Find the quickslotbutton name in the name of the currently selected gameobject -- This will probably work out better then the other way...
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                print("Failed to find a pressed gameobject");
                return;
            }

            // The handled button is the EventSystem's selected object, not necessarily this
            // component's; its name needs a number after the first underscore, so a second part
            // "3" gives abilityNum 3.
            string abilityPressed = EventSystem.current.currentSelectedGameObject.name;
            string[] splits = abilityPressed.Split('_');
            print("Ability: " + abilityPressed);
            if (splits.Length < 2)
            {
                //Stop here and don't do anything.
                return;
            }

            //We can do some form of check here to see if this is working correctly
            if (int.TryParse(splits[1], out int value))
            {
                //Correctly parsed
                //It is either 1, 2, 3, 4, 5, 6, 7, or 8 depending on which was pressed
                abilityNum = int.Parse(splits[1]);
            }
            else
            {
                print("Invalid Parse");
                return;//Parse out broken do nothing
            }

            // Ability and spell lists come from the SkillsHolder on the current entity's skills
            // holder; both are searched by name below.
            entityStats = combatCycler.currentEntityStats;
            List<AbilityBase> myAbilities = entityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
            List<SpellBase> mySpells = entityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;


            //Determines what ability we are casting
            string abilityName = "";
            // Numbers 1 to 8 index myQuickChoices, clamped to 0..7; a number past the filled quick
            // choices leaves the name empty. Any higher number takes the ability name from the
            // button's sprite name instead.
            if (abilityNum <= 8 && abilityNum <= entityStats.myQuickChoices.Count)
            {
                // Example: abilityNum 3 with five quick choices reads index 2; 0 or a negative
                // number clamps to index 0.
                abilityName = entityStats.myQuickChoices[Mathf.Clamp(abilityNum - 1, 0, 7)];
            }
            else if (abilityNum > 8)
            {
                abilityName = EventSystem.current.currentSelectedGameObject.GetComponent<Image>().sprite.name;
            }


            // Names enter usedAbilities when a once-per-turn ability or spell is cast below; a
            // used one is refused with a reset instead of toggling.
            if (combatCycler.usedAbilities.Contains(abilityName))
            {
                List<AbilityBase> myAbilitiesLocal = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
                List<SpellBase> mySpellsLocal = combatCycler.currentEntityStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

                int skillIndex = Parser.GetAbilityNum(myAbilitiesLocal, abilityName);
                // Indexes are clamped into each list's range before use; a null ability at that
                // slot sends the lookup to the spell list instead.
                if (myAbilitiesLocal[Mathf.Clamp(skillIndex, 0, myAbilitiesLocal.Count - 1)] == null)
                {
                    skillIndex = Parser.GetSpellNum(mySpellsLocal, abilityName);//It may not show here...
                    if (mySpellsLocal[Mathf.Clamp(skillIndex, 0, mySpellsLocal.Count - 1)].usedThisTurn)
                    {
                        //Can't use it
                        combatAbilities.ResetMods();
                        combatAbilities.ResetButton(true);//LosingFocus
                        return;
                    }
                }
                else
                {
                    if (myAbilitiesLocal[Mathf.Clamp(skillIndex, 0, myAbilitiesLocal.Count - 1)].usedThisTurn)
                    {
                        //Can't use it
                        combatAbilities.ResetMods();
                        combatAbilities.ResetButton(true);//LosingFocus
                        return;
                    }
                }
            }


            if (abilityName == combatCycler.activeAbilityName)
            {
                //Absolutely reset button and end my turn
                combatAbilities.ResetMods();
                combatAbilities.ResetButton(true);//LosingFocus
                return;
            }

            //We can use this to cancel an ability mid way and start casting something else
            if (buttonNum != abilityNum)
            {
                // A different button than last time restores every quick-slot image and clears
                // pressed and in-progress state, so the toggles below turn the new button on.
                foreach (Transform child in combatCycler.quickSlots.transform)
                {

                    buttonImage = child.GetComponent<Image>();

                    buttonImage.color = new Color(buttonImage.color.r * 1.0f, buttonImage.color.g * 1.0f, buttonImage.color.b * 1.0f, buttonImage.color.a);
                }
                buttonIsPressed = false;
                combatCycler.abilityInProgress = false;
                combatAbilities.ResetMods();
            }

            buttonNum = abilityNum;
            // A second press of the same number, with no active ability name matching, flips
            // pressed and in-progress back off.
            buttonIsPressed = !buttonIsPressed;
            print(buttonIsPressed.ToString() + "1");
            combatCycler.abilityInProgress = !combatCycler.abilityInProgress;

            buttonImage = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();


            if (buttonIsPressed)
            {
                // Example: white (1,1,1) halves to (0.5,0.5,0.5) when pressed, and doubling on
                // release gives (1,1,1) back.
                buttonImage.color = new Color(buttonImage.color.r * 0.5f, buttonImage.color.g * 0.5f, buttonImage.color.b * 0.5f, buttonImage.color.a * 1.0f);
            }
            else
            {
                buttonImage.color = new Color(buttonImage.color.r * 2.0f, buttonImage.color.g * 2.0f, buttonImage.color.b * 2.0f, buttonImage.color.a);
                print("Emptying frolm 0");
                combatAbilities.EmptyHighlightHolder();//I disable rendering when it gets to 0 now
            }

            combatController = combatCycler.currentEntityController;

            // Abilities are tried before spells; a cast returns, so the spell branch acts only
            // when no ability matched or its checks failed.
            AbilityBase abilityBase = Parser.GetAbilityBase(myAbilities, abilityName);
            SpellBase spellBase = Parser.GetSpellBase(mySpells, abilityName);

            if (abilityBase != null)
            {
                // Same bounds as the name lookup: a number past the filled quick choices, which
                // left the name empty, never casts.
                if (abilityNum <= entityStats.myQuickChoices.Count || abilityNum > 8)
                {
                    // Casting needs the button pressed after the toggle and skill_Cost not above
                    // totalManaPoints; cost 5 against 4 points falls through to the reset at the
                    // end.
                    if (buttonIsPressed && abilityBase.skill_Cost <= entityStats.totalManaPoints)
                    {
                        if (abilityBase.usableOncePerTurn)
                        {
                            //Stop me from reusing this
                            combatCycler.usedAbilities.Add(abilityName);
                        }

                        print("DOING");

                        combatCycler.accurateAbilityName = abilityBase.skill_Text;
                        combatCycler.abilityActionText = "Select a Target";
                        // accurateAbilityName and abilityActionText are set before
                        // callAbilityFunction runs with the name and current stats.
                        combatAbilities.callAbilityFunction(abilityName, entityStats);
                        Tracker.ST.uiController.aMenuIsOpen = false;
                        return;
                    }
                }
            }

            if (spellBase != null)
            {
                if (abilityNum <= entityStats.myQuickChoices.Count || abilityNum > 8)
                {
                    if (buttonIsPressed && spellBase.skill_Cost <= entityStats.totalManaPoints)
                    {
                        if (spellBase.usableOncePerTurn)
                        {
                            //Stop me from reusing this
                            combatCycler.usedAbilities.Add(abilityName);
                        }

                        print("DOING");

                        combatCycler.accurateAbilityName = spellBase.skill_Text;
                        combatCycler.abilityActionText = "Select a Target";
                        combatAbilities.callAbilityFunction(abilityName, entityStats);
                        Tracker.ST.uiController.aMenuIsOpen = false;
                        return;
                    }
                }
            }

            // Reached on deselect, too little mana, or a name in neither list: clears the active
            // ability and resets type advantage to none with a neutral 1.0 damage multiplier.
            combatCycler.activeAbilityName = "";
            combatCalculator.attackerTypeAdvantage = null;
            combatCalculator.attackerTypeAdvantageDmgMult = 1.0f;

            //Enemy always selects despite this
            Tracker.ST.uiController.aMenuIsOpen = false;
        }
    }
}
