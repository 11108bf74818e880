/*
 * Drives the UI tutorial panels: each Launch method resets every step object, opens the stats view
 * in inventory-only mode with a clamped hero slot selected, hides the other UI tutorials and then
 * starts one named tutorial through EnalbeTutorial. EnalbeTutorial searches the tutorial holder's
 * children by name, resets that controller's counters, activates it and re-runs the first step's
 * wake logic when that step has already been awake. DeActivate and ReActivate save and restore the
 * enabled state of four display elements through rememberStates. The scene controller's
 * click-blocking flags are raised at the start of a launch and cleared at its end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TutorialManager : MonoBehaviour {
    public Text displayText, displayText1, displayText2, displayText3;
    public Button continueTutorialButton;
    public Image speakerImage, uiPointer, uiCircle;
    public Transform slideHolder;
    public TutorialController activeTutorial;
    public GameObject tutorialShield;
    public Image textBackdrop, textBackdrop2, textBackdrop3;
    public Button acceptButton;
    public TutorialController onHoldTutorial;
    public List<TutorialController> uiTutorials;
    public bool suspendMode;
    public List<Image> allHelpers;
    public void Awake()
	{
	}
    public void DeActivate() {
        // Cleared first so the list holds exactly four entries in this order: text, speaker image,
        // pointer, circle; ReActivate reads them by those positions.
        rememberStates.Clear();
        rememberStates.Add(displayText.enabled);
        rememberStates.Add(speakerImage.enabled);
        rememberStates.Add(uiPointer.enabled);
        rememberStates.Add(uiCircle.enabled);
        displayText.enabled = false;
        speakerImage.enabled = false;
        uiPointer.enabled = false;
        uiCircle.enabled = false;
        // The backdrops are hidden but not recorded, so ReActivate does not bring them back.
        textBackdrop.gameObject.SetActive(false);
        textBackdrop2.gameObject.SetActive(false);
        textBackdrop3.gameObject.SetActive(false);
    }
    public List<bool> rememberStates = new List<bool>();
    public void ReActivate() {
        // With no saved states nothing changes; otherwise indices 0 to 3 match the order
        // DeActivate stored them in.
        if (rememberStates.Count > 0) {
            displayText.enabled = rememberStates[0];
            speakerImage.enabled = rememberStates[1];
            uiPointer.enabled = rememberStates[2];
            uiCircle.enabled = rememberStates[3];
        }
    }
    public void EnalbeTutorial(string nameToFind) {
        print("Enable Tutorial");
        SceneController.sceneController.inUITutorial = true;
        Tracker.ST.uiController.SetTutorialState(false);
        // All three click flags are raised here; disableAllClicking is lowered again once a
        // matching child is found, and the Launch methods lower all three after this returns.
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.disableUIClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        // Every child with a matching name is activated, not only the first; when nothing matches,
        // the click flags stay raised.
        for (int i = 0; i < Tracker.ST.GMTutorialHolder.transform.childCount; i++) {
            if (Tracker.ST.GMTutorialHolder.GetChild(i).name == nameToFind) {
                print("Found: " + nameToFind);
                TutorialController c = Tracker.ST.GMTutorialHolder.transform.GetChild(i).GetComponent<TutorialController>();
                // Reset before activation so the tutorial starts from its first step with its
                // countdowns refilled.
                c.countDown = 1f;
                c.tutorialBase.currentIndex = 0;
                c.currentIndex = 0;
                c.removeTextCountdown = c.timeBeforeRemoveText;//remove Text Countdown
                c.myTrigger.gameObject.SetActive(true);
                SceneController.sceneController.disableAllClicking = false;
                c.gameObject.SetActive(true);
                // Unity runs Awake only once per object, so a step that was already awake is woken
                // again through ReWake to repeat its setup.
                if (c.tutorialObject[c.currentIndex].ranAwake) {
                    c.tutorialObject[c.currentIndex].ReWake();
                }
                c.Activate();
            }
        }
    }
    public void LaunchSkillsTutorial() {
        print("Launching Skills / Points Tutorial");
        ResetTutorialbjects();
        Tracker.ST.uiController.tutorialUIInfoUIElements[0].SetActive(false);
        Tracker.ST.uiController.alertController.ClickCycle();
        textBackdrop.gameObject.SetActive(true);
        // The hero's slot number is kept between 0 and 5 before indexing ui_playerSlots, e.g. a
        // lookup result of 7 becomes 5 and -1 becomes 0.
        int lannonSlot = Mathf.Clamp(Parser.GetHeroNum(Tracker.ST.database._heroBase, "Lannon"), 0, 5);
        GameObject g = Tracker.ST.uiController.ui_playerSlots[lannonSlot];//Lannon's Button
        EventSystem.current.SetSelectedGameObject(g);
        Tracker.ST.uiController.ToggleShowStats();
        Tracker.ST.uiController.SetInventoryOnlyState(true);
        displayText1.text = "";
        displayText2.text = "";
        // Each Launch method hides the entries among uiTutorials 1 to 4 other than its own; this
        // one hides 2, 3 and 4.
        uiTutorials[2].gameObject.SetActive(false);
        uiTutorials[3].gameObject.SetActive(false);
        uiTutorials[4].gameObject.SetActive(false);
        onHoldTutorial = null;
        EnalbeTutorial("SkillPointsTutorial");
        // Clicking is re-allowed only after EnalbeTutorial returns, overriding the flags it
        // raised.
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
    }
    public void LaunchAbSpellTutorial() {
        print("Launching Abilities / Spells Tutorial");
        ResetTutorialbjects();
        Tracker.ST.uiController.tutorialUIInfoUIElements[0].SetActive(false);
        Tracker.ST.uiController.alertController.ClickCycle();
        textBackdrop.gameObject.SetActive(true);
        int lannonSlot = Mathf.Clamp(Parser.GetHeroNum(Tracker.ST.database._heroBase, "Lannon"), 0, 5);
        GameObject g = Tracker.ST.uiController.ui_playerSlots[lannonSlot];//Lannon's Button
        EventSystem.current.SetSelectedGameObject(g);
        Tracker.ST.uiController.ToggleShowStats();
        Tracker.ST.uiController.SetInventoryOnlyState(true);
        displayText1.text = "";
        displayText2.text = "";
        uiTutorials[1].gameObject.SetActive(false);
        uiTutorials[3].gameObject.SetActive(false);
        uiTutorials[4].gameObject.SetActive(false);
        onHoldTutorial = null;
        EnalbeTutorial("AbSpellsTutorial");
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
    }
    public void LaunchEquipmentTutorial() {
        print("Launching Equipment Tutorial");
        ResetTutorialbjects();
        Tracker.ST.uiController.tutorialUIInfoUIElements[0].SetActive(false);
        Tracker.ST.uiController.alertController.ClickCycle();
        textBackdrop.gameObject.SetActive(true);
        int lannonSlot = Mathf.Clamp(Parser.GetHeroNum(Tracker.ST.database._heroBase, "Lannon"), 0, 5);
        GameObject g = Tracker.ST.uiController.ui_playerSlots[lannonSlot];//Lannon's Button
        EventSystem.current.SetSelectedGameObject(g);
        Tracker.ST.uiController.ToggleShowStats();
        Tracker.ST.uiController.SetInventoryOnlyState(true);
        // Unlike the skills and spells launches, equipment and formation also turn off
        // displayInventory after entering inventory-only mode.
        Tracker.ST.uiController.displayInventory = false;
        displayText1.text = "";
        displayText2.text = "";
        uiTutorials[1].gameObject.SetActive(false);
        uiTutorials[2].gameObject.SetActive(false);
        uiTutorials[4].gameObject.SetActive(false);
        onHoldTutorial = null;
        EnalbeTutorial("EquipmentTutorial");
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
    }
    public void LaunchFormationTutorial() {
        print("Launching Formation Tutorial");
        ResetTutorialbjects();
        Tracker.ST.uiController.tutorialUIInfoUIElements[0].SetActive(false);
        Tracker.ST.uiController.alertController.ClickCycle();
        textBackdrop.gameObject.SetActive(true);
        int lannonSlot = Mathf.Clamp(Parser.GetHeroNum(Tracker.ST.database._heroBase, "Lannon"), 0, 5);
        GameObject g = Tracker.ST.uiController.ui_playerSlots[lannonSlot];//Lannon's Button
        EventSystem.current.SetSelectedGameObject(g);
        Tracker.ST.uiController.ToggleShowStats();
        Tracker.ST.uiController.SetInventoryOnlyState(true);
        Tracker.ST.uiController.displayInventory = false;
        displayText1.text = "";
        displayText2.text = "";
        uiTutorials[1].gameObject.SetActive(false);
        uiTutorials[2].gameObject.SetActive(false);
        uiTutorials[3].gameObject.SetActive(false);
        onHoldTutorial = null;
        EnalbeTutorial("FormationTutorial");
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
    }
    public void ResetTutorialbjects() {
        speakerImage.gameObject.SetActive(false);
        displayText.text = "";
        // Deactivates every step object of every UI tutorial so no step from an earlier run stays
        // visible.
        for (int i = 0; i < uiTutorials.Count; i++) {
            for (int j = 0; j < uiTutorials[i].tutorialObject.Count; j++) {
                uiTutorials[i].tutorialObject[j].gameObject.SetActive(false);
            }
        }
    }
    public void EndTutorial() {
        textBackdrop.gameObject.SetActive(false);
    }
    public void ReEnableTutorial() {
        suspendMode = false;
        continueTutorialButton.gameObject.SetActive(false);
        // In a menu, the highlighter is moved onto the randomize button and resized to fit it.
        if (SceneController.sceneController.inMenu) {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.database.randomizeButton.gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }
}
