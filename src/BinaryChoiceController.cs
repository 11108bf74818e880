/*
 * Handles the two answers of a yes/no dialog and then hands input back to the surrounding UI.
 * OnEnable marks the choice as active. NoButton hides the dialog, clears the scene controller's
 * click-blocking flags and tells gameVariables that the choice is finished. YesButton first sends
 * triggerToCall through floatingTrigger, then does the same teardown. Both then restore controller
 * navigation in the same way, depending on whether the scene is menu_start. YesButton leaves the
 * clicking flags unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class BinaryChoiceController : MonoBehaviour {
    public Button yesButton;
    public Button noButton;
    public Text yesText;
    public Text noText;
    public Text questionText;
    public string triggerToCall;
    public Image tutorialImage;
    public bool choiceActive;
    public void OnEnable() {
        choiceActive = true;
    }
    public void OnDisable() { }
    public void NoButton() {
        gameObject.SetActive(false);
        print("b");
        // All three flags are cleared together so that world clicks and UI clicks both work again
        // once the dialog is gone.
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
        Tracker.ST.gameVariables.FinishBinaryChoice();
        if (SceneController.sceneController.sceneName == "menu_start") {
            print("Setting Binary Choice Buttons");
            // On the start menu, joystick navigation moves back to the new-game buttons, and the
            // randomize button becomes the highlighted target.
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.newGameButtons;
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.database.randomizeButton.gameObject;
            // The highlighter is only shown for controller or WASD input, and only if a target
            // exists. AdaptToObjectSize still runs either way.
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) {
                if (Tracker.ST.buttonHighlighter.myTarget)
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        } else {
            Tracker.ST.database.ResetHighlightButtons();
        }
        Tracker.ST.uiJoystickController.lockoutXYAB = true;
        // In combat, if the cycler has an info sprite, the tooltip button shows that sprite and,
        // on controller outside Android, its key hint. Otherwise, if the first resolution element
        // is active, the end buttons are rebuilt and index 12 is highlighted.
        if (SceneController.sceneController.inCombat) {
            if (Tracker.ST.uiController.combatCycler.infoButtonT) {
                Tracker.ST.uiController.combatTooltipButton.GetComponent<Image>().sprite = Tracker.ST.uiController.combatCycler.infoButtonT;
                if (Tracker.ST.database.usingController && !Tracker.ST.database.onAndroid)
                    Tracker.ST.uiController.combatTooltipButton.GetComponent<ShowKeyController>().referenceImage.gameObject.SetActive(true);
            }
            else if (Tracker.ST.uiController.combatResolutionUIElements[0].activeSelf) {
                Tracker.ST.uiController.SetUpCombatEndButtons();
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.combatEndButtons[12];
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
    }
    public void YesButton() {
        // The trigger is sent before the dialog deactivates and the choice is finished.
        Tracker.ST.floatingTrigger.SendAMessage(triggerToCall);
        gameObject.SetActive(false);
        Tracker.ST.gameVariables.FinishBinaryChoice();
        // "UnloadCombat" returns here, so no highlight, navigation list or lockout change follows.
        if (triggerToCall == "UnloadCombat")
            return;
        if (SceneController.sceneController.sceneName == "menu_start") {
            print("Setting Binary Choice Buttons");
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.newGameButtons;
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.database.randomizeButton.gameObject;
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD) {
                if (Tracker.ST.buttonHighlighter.myTarget)
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        } else {
            Tracker.ST.database.ResetHighlightButtons();
        }
        Tracker.ST.uiJoystickController.lockoutXYAB = true;
    }
}
