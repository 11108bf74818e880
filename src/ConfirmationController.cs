/*
 * Drives a confirmation box. AskQuestion fills in the question and shows the box with
 * reducedCostBox toggled by sellNonVendor. ExecuteInvoker runs the chosen action. CloseMenu
 * dismisses the box with a menu sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationController : MonoBehaviour {
    public string question;
    public string invokeString = "";
    public string inputString = "";
    public Text questionBoxText;

    public GameObject reducedCostBox;

    public void ExecuteInvoker() {
        // invokeString must name a method on the uiController object. SendMessage logs an error by
        // default if no receiver exists.
        Tracker.ST.uiController.SendMessage(invokeString);
        gameObject.SetActive(false);
    }
    public void AskQuestion() {
        questionBoxText.text = question;
        gameObject.SetActive(true);
        reducedCostBox.SetActive(Tracker.ST.uiController.sellNonVendor);
    }
    public void CloseMenu() {
        gameObject.SetActive(false);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[26], 1f * Tracker.ST.settingsController.masterSoundVolume);
    }
}
