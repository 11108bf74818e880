/*
 * Drives one scripted tutorial as an ordered list of TutorialObject steps selected by
 * currentIndex, with progress mirrored into a TutorialBase kept in the scene's list so a reloaded
 * scene resumes at the saved step. Awake finds or registers that base by the GameObject's name,
 * Start registers this controller as the manager's active tutorial, and Activate shows the current
 * step. Each frame Update counts down to type the step's dialogue through the AnimateText
 * coroutine, places pointers through UpdatePointer, and tests the step's completion conditions,
 * many of them bool fields read by name through reflection on shared controllers. A met condition
 * calls CycleTutorial, which tears the step down, advances and saves the index, and deactivates
 * this object once past the last step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects to sit on a scene object whose name identifies the tutorial, with tutorialObject filled
/// with its step objects in order.
/// </summary>
public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Overwritten from the GameObject name in Awake, so any inspector value is lost; it is the key
    /// matched against TutorialBase.thisTutorialName.
    /// </summary>
    public string thisTutorialName;

    /// <summary>
    /// Progress record shared through the scene list; when no entry with this name exists, the
    /// inspector-assigned instance is added to the list and named in Awake, so it has to be
    /// assigned in that case.
    /// </summary>
    public TutorialBase tutorialBase;

    /// <summary>
    /// Ordered steps; Start, Activate and Update index into this list with currentIndex and do not
    /// check it for emptiness first.
    /// </summary>
    public List<TutorialObject> tutorialObject;

    /// <summary>
    /// Index of the active step; it equals tutorialObject.Count right after the last step is
    /// cycled.
    /// </summary>
    public int currentIndex;

    /// <summary>
    /// Seconds of unscaled time until the current step's text is typed again; set to the step's
    /// initialStartTime on Start and on each cycle, and to repeatTime after each display.
    /// </summary>
    public float countDown = 15;
    /// <summary>
    /// Copied into removeTextCountdown each time a display starts, so it is how long text stays up
    /// before Update hides the manager.
    /// </summary>
    public float timeBeforeRemoveText = 10;
    public float removeTextCountdown;

    /// <summary>
    /// World-space arrow sprite that UpdatePointer rotates toward the target and stretches along x
    /// to the distance.
    /// </summary>
    public SpriteRenderer nonUIPointer;
    /// <summary>
    /// Angles in degrees last computed by UpdatePointer for the world arrow and for its two UI
    /// arrow paths.
    /// </summary>
    public float currentAngle;
    public float currentUIAngle;
    public float currentUIAngle2;

    /// <summary>
    /// Deactivated together with this object when the final step is cycled.
    /// </summary>
    public TriggerController myTrigger;
    /// <summary>
    /// When set, CheckForCycleOnPointer enters its test without the step's own target matching, and
    /// cycles only if the recorded clicked object is this one.
    /// </summary>
    public GameObject tempPointer;

    /// <summary>
    /// True from the moment a step's text is displayed until the removal timer hides it;
    /// UpdatePointer returns at once while false, and CycleTutorial clears it.
    /// </summary>
    public bool running;
    /// <summary>
    /// lastRepeatIndex rises by one each time a cycleOnRepeat step advances and repeated counts
    /// every display; CycleTutorial resets neither, so the counts run across steps.
    /// </summary>
    public int lastRepeatIndex;
    public int repeated;
    /// <summary>
    /// Set by CycleTutorial so the typing loop in AnimateText stops at its next check; AnimateText
    /// clears it when it starts.
    /// </summary>
    public bool interruptTyping;

    /// <summary>
    /// Which dialogue variant is on screen; Update shows the accept button, backdrops and text
    /// boxes only while one of the three is true.
    /// </summary>
    public bool displayingNormalText;
    public bool displayingAndroidText;
    public bool displayingControllerText;

    /// <summary>
    /// Previous and current frame's "any menu open" state, shifted at each Update pass through the
    /// step section.
    /// </summary>
    public bool oldUIState;
    public bool newUIState;

    /// <summary>
    /// Latched true every frame countDown has run out so the text is not restarted each frame;
    /// cleared when the text is removed, on cycle, or five seconds after typing a keepUpdated step.
    /// </summary>
    public bool animatingText;

    /// <summary>
    /// Runs before Start, so tutorialBase and currentIndex are resolved before Start reads the
    /// step's start delay.
    /// </summary>
    void Awake()
    {
        thisTutorialName = gameObject.name;

        //Get Tutorial from super using list on scene controller and this name
        bool found = false;
        // Creates the scene list on first use so the search and Add below never act on null.
        if (SceneController.sceneController.thisScene.tutorialBases == null)
        {
            SceneController.sceneController.thisScene.tutorialBases = new List<TutorialBase>();
        }
        for (int i = 0; i < SceneController.sceneController.thisScene.tutorialBases.Count; i++)
        {
            if (SceneController.sceneController.thisScene.tutorialBases[i].thisTutorialName == thisTutorialName)
            {
                tutorialBase = SceneController.sceneController.thisScene.tutorialBases[i];
                found = true;
                // Resumes from the stored step index instead of the inspector value.
                currentIndex = tutorialBase.currentIndex;
                break;
            }
        }

        // No saved entry: registers the assigned base under this name so later loads find it;
        // CycleTutorial writes currentIndex back into it.
        if (found == false)
        {
            SceneController.sceneController.thisScene.tutorialBases.Add(tutorialBase);
            tutorialBase.thisTutorialName = thisTutorialName;
        }
    }

    void Start()
    {
        // CycleTutorial sets this back to null when the last step ends.
        Tracker.ST.tutorialManager.activeTutorial = this;
        // A tutorial that already finished resumes at the end index; as in Activate, it is
        // restarted from step 0 instead of going out of range.
        if (currentIndex >= tutorialObject.Count)
        {
            currentIndex = 0;
        }
        // The first display waits the step's initialStartTime in unscaled seconds before typing
        // begins.
        countDown = tutorialObject[currentIndex].initialStartTime;
    }

    /// <summary>
    /// Shows the current step: picks which of the manager's three text boxes receives typing, hides
    /// UI-tutorial objects when this is not one of them, then enables the manager, the step object
    /// and the manager's first child.
    /// </summary>
    public void Activate()
    {
        if (currentIndex >= tutorialObject.Count)
        {
            currentIndex = 0;
        }
        // Clears the speaker portrait; Update sets it again from the step once text is running.
        Tracker.ST.tutorialManager.speakerImage.sprite = null;
        Tracker.ST.tutorialManager.speakerImage.enabled = false;
        // The first set flag wins; when none is set, displayText keeps pointing at whichever box
        // it held before.
        if (tutorialObject[currentIndex].useText1 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText1;
        }
        else if (tutorialObject[currentIndex].useText2 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText2;
        }
        else if (tutorialObject[currentIndex].useText3 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText3;
        }

        bool onUITutorial = true;
        // Only tutorials listed in uiTutorials count as UI tutorials; for any other, the button on
        // the alert controller's fifth child is made non-interactable until CycleTutorial
        // re-enables it at the end, the backdrop is hidden and the scene's UI tutorial flag is
        // cleared.
        if (Tracker.ST.tutorialManager.uiTutorials.Contains(this) == false)
        {
            Tracker.ST.uiController.alertController.transform.GetChild(4).GetComponent<Button>().interactable = false;
            Tracker.ST.tutorialManager.textBackdrop.gameObject.SetActive(false);
            SceneController.sceneController.inUITutorial = false;
            onUITutorial = false;
        }

        // Deactivates every UI tutorial object so none runs alongside this one.
        if (onUITutorial == false)
        {
            for (int i = 0; i < Tracker.ST.tutorialManager.uiTutorials.Count; i++)
            {
                Tracker.ST.tutorialManager.uiTutorials[i].gameObject.SetActive(false);
            }
        }

        Tracker.ST.tutorialManager.gameObject.SetActive(true);
        tutorialObject[currentIndex].gameObject.SetActive(true);
        // The same child that Update hides while settings are open or the step's pause condition
        // holds.
        Tracker.ST.tutorialManager.transform.GetChild(0).gameObject.SetActive(true);
        print("Current Index: " + currentIndex);
    }

    /// <summary>
    /// Works in a fixed order: pause and visibility checks, display timing, pointer placement, UI
    /// sync, then completion checks; each early return skips everything after it for that frame,
    /// including pointer placement.
    /// </summary>
    void Update()
    {
        //Is a certain variable wanting to pause the tutorial? If so, make sure the time is not being affected and the text is not being displayed
        if ((SceneController.sceneController.clickingDeactivated == false && SceneController.sceneController.disableAllClicking == false) || SceneController.sceneController.inCombat || SceneController.sceneController.inUITutorial)
        {

            // A waitForContinue step halts here while the manager is in suspend mode; the
            // highlighter is retargeted and resized only on the frame the continue button becomes
            // visible, not every frame.
            if (tutorialObject[currentIndex].waitForContinue == true && Tracker.ST.tutorialManager.suspendMode == true)
            {
                if (Tracker.ST.tutorialManager.continueTutorialButton.gameObject.activeSelf == false)
                {
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.tutorialManager.continueTutorialButton.gameObject;
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                }
                Tracker.ST.tutorialManager.continueTutorialButton.gameObject.SetActive(true);
                return;
            }

            // While the first settings element is open, the tutorial is hidden and the rest of the
            // frame, timers included, is skipped.
            if (Tracker.ST.uiController.settingsUIElements[0].gameObject.activeSelf)
            {
                Tracker.ST.tutorialManager.acceptButton.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.transform.GetChild(0).gameObject.SetActive(false);
                return;
            }
            else
            {
                Tracker.ST.tutorialManager.transform.GetChild(0).gameObject.SetActive(true);
            }

            // requiredToKeepActive names a bool field on the UI controller; when it reads false
            // the tutorial ends early and every child of the slide holder is destroyed.
            if (tutorialObject[currentIndex].requiredToKeepActive != "")
            {
                bool keepActive = (bool)Tracker.ST.uiController.GetType().GetField(tutorialObject[currentIndex].requiredToKeepActive).GetValue(Tracker.ST.uiController);
                if (keepActive == false)
                {
                    // Pointing at the last step makes the CycleTutorial call below reach the step
                    // count and take its end-of-tutorial path.
                    currentIndex = tutorialObject.Count - 1;
                    CycleTutorial();
                    for (int i = 0; i < Tracker.ST.tutorialManager.slideHolder.childCount; i++)
                    {
                        Destroy(Tracker.ST.tutorialManager.slideHolder.GetChild(i).gameObject);
                    }
                    return;
                }
            }

            // conditionToPause names a bool field on gameVariables; when it equals
            // conditionCompareBool the step is paused, with timers frozen and the text container
            // hidden.
            if (tutorialObject[currentIndex].conditionToPause != "")
            {
                if ((bool)Tracker.ST.gameVariables.GetType().GetField(tutorialObject[currentIndex].conditionToPause).GetValue(Tracker.ST.gameVariables)
                        == tutorialObject[currentIndex].conditionCompareBool)
                {
                    // Tested before hiding so a click on the step's target can still complete it
                    // while paused; a cycle returns at once.
                    if (CheckForCycleOnPointer() == true)
                    {
                        return;
                    }
                    Tracker.ST.tutorialManager.acceptButton.gameObject.SetActive(false);
                    Tracker.ST.tutorialManager.transform.GetChild(0).gameObject.SetActive(false);
                    return;
                }
                else
                {
                    Tracker.ST.tutorialManager.transform.GetChild(0).gameObject.SetActive(true);
                }
            }


            // Timers tick in unscaled time, so they keep running when timeScale is 0, but only
            // while the input controller object is inactive and no menu is open, unless this is a
            // UI tutorial.
            if ((Tracker.ST.uiController.inputController.gameObject.activeSelf == false && Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.aFloatingMenuIsOpen == false) || SceneController.sceneController.inUITutorial)
            {
                countDown -= Time.unscaledDeltaTime;
                removeTextCountdown -= Time.unscaledDeltaTime;
                // Re-enables the text component only when it holds text, undoing the disables
                // applied while a menu was open.
                if (Tracker.ST.tutorialManager.displayText.text != "")
                {
                    Tracker.ST.tutorialManager.displayText.enabled = true;
                }
            }

            // Example: with initialStartTime 3, timeBeforeRemoveText 10 and repeatTime 15, text
            // starts about 3 s into the step, is hidden about 10 s later, and comes back about 5 s
            // after that.
            if (countDown <= 0)
            {
                // animatingText is set every frame countDown stays expired, so this block starts
                // one display and then waits until the removal block clears the flag.
                if (animatingText == false)
                {
                    displayingNormalText = false;
                    displayingAndroidText = false;
                    displayingControllerText = false;
                    // Empties the box so the typing coroutine starts from blank text.
                    Tracker.ST.tutorialManager.displayText.text = "";
                    // Controller text wins when a controller is used off Android, then Android
                    // text on Android, then the normal dialogue; when none of those applies
                    // nothing is typed and all three display flags stay false.
                    if (tutorialObject[currentIndex].dialogue != "" || tutorialObject[currentIndex].androidDialogue != "" || tutorialObject[currentIndex].controllerDialogue != "")
                    {
                        if (tutorialObject[currentIndex].controllerDialogue != null
                        && tutorialObject[currentIndex].controllerDialogue != ""
                        && Tracker.ST.database.usingController == true
                        && Tracker.ST.database.onAndroid == false)
                        {
                            StartCoroutine(AnimateText(tutorialObject[currentIndex].controllerDialogue));
                            displayingNormalText = false;
                            displayingAndroidText = false;
                            displayingControllerText = true;
                        }
                        else if (tutorialObject[currentIndex].androidDialogue != ""
                        && Tracker.ST.database.onAndroid == true)
                        {
                            StartCoroutine(AnimateText(tutorialObject[currentIndex].androidDialogue));
                            displayingNormalText = false;
                            displayingAndroidText = true;
                            displayingControllerText = false;
                        }
                        else if (tutorialObject[currentIndex].dialogue != "")
                        {
                            StartCoroutine(AnimateText(tutorialObject[currentIndex].dialogue));
                            displayingNormalText = true;
                            displayingAndroidText = false;
                            displayingControllerText = false;
                        }
                    }

                    if (tutorialObject[currentIndex].enableHighlighter == true)
                    {
                        EnableJoystickHighlihgter();
                    }

                    // Schedules the next display repeatTime seconds out and the removal
                    // timeBeforeRemoveText seconds out, both counted from this frame.
                    countDown = tutorialObject[currentIndex].repeatTime;
                    removeTextCountdown = timeBeforeRemoveText;
                    Tracker.ST.tutorialManager.gameObject.SetActive(true);
                    if (nonUIPointer)
                    {
                        nonUIPointer.gameObject.SetActive(true);
                    }
                    running = true;
                    // The count that cycleOnRepeat steps compare with lastRepeatIndex.
                    repeated++;
                }
                animatingText = true;
            }
            // The removal timer keeps decreasing below zero after it fires, so this block repeats
            // on every ticking frame until the next display resets the timer.
            if (removeTextCountdown <= 0)
            {
                animatingText = false;
                Tracker.ST.tutorialManager.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.displayText.text = "";
                if (nonUIPointer)
                {
                    nonUIPointer.gameObject.SetActive(false);
                }

                running = false;

                // Example: repeated 1 and lastRepeatIndex 0 cycles and raises lastRepeatIndex to
                // 1, so the next cycleOnRepeat step needs repeated to reach 2.
                if (tutorialObject[currentIndex].cycleOnRepeat == true && repeated > lastRepeatIndex)
                {
                    lastRepeatIndex++;
                    // Seeds the removal timer with the next step's start delay; the bound check
                    // keeps the last step from indexing past the list.
                    if (currentIndex + 1 < tutorialObject.Count)
                    {
                        removeTextCountdown = tutorialObject[currentIndex + 1].initialStartTime;
                    }
                    CycleTutorial();
                    return;
                }
            }
        }

        // For steps with a UI phase, the UI arrow is hidden when no menu is open or a dialogue is
        // talking, and shown when a menu is open outside dialogue.
        if (tutorialObject[currentIndex].hasUIPhase == true)
        {
            if (Tracker.ST.uiController.aMenuIsOpen == false || Tracker.ST.uiController.talking == true)
            {
                //nonUImenu tutorial
                Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(false);
            }
        }
        if (tutorialObject[currentIndex].hasUIPhase == true)
        {
            if (Tracker.ST.uiController.aMenuIsOpen == true && Tracker.ST.uiController.talking == false)
            {
                //UI Menu tutorial
                Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(true);
            }
        }

        // Pointers are re-placed every frame while the world arrow or the UI arrow shows, so they
        // follow moving targets and the camera.
        if ((running == true && nonUIPointer.gameObject.activeSelf == true) || (Tracker.ST.tutorialManager.gameObject.activeSelf == true && Tracker.ST.tutorialManager.uiPointer.gameObject.activeSelf == true))
        {
            UpdatePointer();
        }
        // Runs on every frame, paused or not; after a cycle the code below goes on with the new
        // index, and the count checks cover a cycle that ended the tutorial.
        CheckForCycleOnPointer();
        if (currentIndex < tutorialObject.Count)
        {
            // The accept button, backdrops and text boxes follow the step's flags, but only while
            // a dialogue variant is on screen.
            bool textIsBeingDisplayed = displayingNormalText || displayingAndroidText || displayingControllerText;
            Tracker.ST.tutorialManager.acceptButton.gameObject.SetActive(tutorialObject[currentIndex].showAcceptButton & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.textBackdrop.gameObject.SetActive(tutorialObject[currentIndex].useBackdrop1 & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.textBackdrop2.gameObject.SetActive(tutorialObject[currentIndex].useBackdrop2 & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.textBackdrop3.gameObject.SetActive(tutorialObject[currentIndex].useBackdrop3 & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.displayText.gameObject.SetActive(tutorialObject[currentIndex].useText1 & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.displayText2.gameObject.SetActive(tutorialObject[currentIndex].useText2 & textIsBeingDisplayed);
            Tracker.ST.tutorialManager.displayText3.gameObject.SetActive(tutorialObject[currentIndex].useText3 & textIsBeingDisplayed);

            // Leaves any per-frame refresh to the step when it asks for it.
            if (tutorialObject[currentIndex].keepUpdated == true)
            {
                tutorialObject[currentIndex].KeepUpdated();
            }

            if (running == true)
            {
                // When the first hero uses texture index 2 and the portrait has one particular
                // sprite name, the first sprite of another character atlas is loaded and stored
                // into the step, so the name no longer matches and the load is not repeated.
                if (Tracker.ST.database._heroBaseCollection.Count > 0 && tutorialObject[currentIndex].characterImage)
                {
                    if (tutorialObject[currentIndex].characterImage.name == "Lannon_atlas_1_0" && Tracker.ST.database._heroBaseCollection[0].myTextureIndex == 2)
                    {
                        tutorialObject[currentIndex].characterImage = Resources.LoadAll<Sprite>("Characters/Lannon_atlas_2")[0];
                    }
                }
                Tracker.ST.tutorialManager.speakerImage.sprite = tutorialObject[currentIndex].characterImage;
                Tracker.ST.tutorialManager.speakerImage.enabled = tutorialObject[currentIndex].characterImage != null;
            }

            // oldUIState keeps the previous frame's value before newUIState is refreshed.
            oldUIState = newUIState;
            newUIState = Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.aFloatingMenuIsOpen;
            // Shows the step's controller assists when the controller conditions hold; the menu
            // branches below hide them again in the same frame when a menu hides the tutorial.
            CheckForControllerAssist(true);
            // With a menu open outside a UI tutorial, the portrait and text are hidden; with no
            // menu open during a UI tutorial, every text element is hidden, so a UI tutorial shows
            // only inside menus.
            if (Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.aFloatingMenuIsOpen)
            {
                if (SceneController.sceneController.inUITutorial == false)
                {
                    Tracker.ST.tutorialManager.speakerImage.enabled = false;
                    Tracker.ST.tutorialManager.displayText.enabled = false;
                    // A drag simulator that belongs outside the UI has its image hidden while a
                    // menu is open.
                    if (tutorialObject[currentIndex].showPointersOnlyOutOfUI)
                    {
                        if (tutorialObject[currentIndex].dragSimulator)
                        {
                            tutorialObject[currentIndex].dragSimulator.instanceImage.enabled = false;
                        }
                    }
                    CheckForControllerAssist(false);
                }
            }
            else if (Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.aFloatingMenuIsOpen == false && SceneController.sceneController.inUITutorial == true)
            {
                Tracker.ST.tutorialManager.speakerImage.enabled = false;
                Tracker.ST.tutorialManager.displayText.enabled = false;
                Tracker.ST.tutorialManager.acceptButton.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.textBackdrop.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.textBackdrop2.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.textBackdrop3.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.displayText.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.displayText2.gameObject.SetActive(false);
                Tracker.ST.tutorialManager.displayText3.gameObject.SetActive(false);
                CheckForControllerAssist(false);
            }

            // inventoryOnly steps show the UI pointer, circle and slides only while the inventory
            // is displayed.
            if (tutorialObject[currentIndex].inventoryOnly == true)
            {
                Tracker.ST.tutorialManager.uiPointer.enabled = Tracker.ST.uiController.displayInventory;
                Tracker.ST.tutorialManager.uiCircle.enabled = Tracker.ST.uiController.displayInventory;
                Tracker.ST.tutorialManager.slideHolder.gameObject.SetActive(Tracker.ST.uiController.displayInventory);
            }
            // Sets the drag simulator's image visibility from the same rules UpdatePointer applies
            // to the UI pointer for the in-UI and out-of-UI flags.
            if (tutorialObject[currentIndex].showPointersOnlyInUI)
            {
                if (tutorialObject[currentIndex].dragSimulator && tutorialObject[currentIndex].dragSimulator.instanceImage)
                {
                    tutorialObject[currentIndex].dragSimulator.instanceImage.enabled = Tracker.ST.uiController.aMenuIsOpen && Tracker.ST.uiController.talking == false;
                }
            }
            if (tutorialObject[currentIndex].showPointersOnlyOutOfUI == true)
            {
                if (tutorialObject[currentIndex].dragSimulator && tutorialObject[currentIndex].dragSimulator.instanceImage)
                {
                    tutorialObject[currentIndex].dragSimulator.instanceImage.enabled = Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.talking == false;
                }
            }
            // The first non-empty of uiBoolToCheck, vbBoolToCheck and gvBoolToCheck names a bool
            // field read on the UI controller, on gameVariables.myVariables or on gameVariables;
            // the step cycles when it equals checkBoolReq.
            if ((tutorialObject[currentIndex].uiBoolToCheck != null && tutorialObject[currentIndex].uiBoolToCheck != "")
                || tutorialObject[currentIndex].vbBoolToCheck != "" || tutorialObject[currentIndex].gvBoolToCheck != "")
            {
                bool found = false;
                if (tutorialObject[currentIndex].uiBoolToCheck != "")
                {
                    found = (bool)Tracker.ST.uiController.GetType().GetField(tutorialObject[currentIndex].uiBoolToCheck).GetValue(Tracker.ST.uiController) == tutorialObject[currentIndex].checkBoolReq;
                }
                else if (tutorialObject[currentIndex].vbBoolToCheck != "")
                {
                    found = (bool)Tracker.ST.gameVariables.myVariables.GetType().GetField(tutorialObject[currentIndex].vbBoolToCheck).GetValue(Tracker.ST.gameVariables.myVariables) == tutorialObject[currentIndex].checkBoolReq;
                }
                else if (tutorialObject[currentIndex].gvBoolToCheck != "")
                {
                    found = (bool)Tracker.ST.gameVariables.GetType().GetField(tutorialObject[currentIndex].gvBoolToCheck).GetValue(Tracker.ST.gameVariables) == tutorialObject[currentIndex].checkBoolReq;
                }
                if (found == true)
                {
                    CycleTutorial();
                    return;
                }
            }
            // Completes when the party member at characterPosition has the name given in
            // characterInPosition.
            if (tutorialObject[currentIndex].characterInPosition != "")
            {
                if (Tracker.ST.partyController.partyMembers[tutorialObject[currentIndex].characterPosition].name == tutorialObject[currentIndex].characterInPosition)
                {
                    CycleTutorial();
                    return;
                }
            }
            // Completes when the step allows it and the last recorded clicked object is
            // cycleOnThisObject; CycleTutorial clears that record, so one click cannot also
            // complete the next step.
            if (tutorialObject[currentIndex].cycleOnThisObject != null)
            {
                if (tutorialObject[currentIndex].completesOnCycleObject == true && Tracker.ST.gameVariables.tutorialObject == tutorialObject[currentIndex].cycleOnThisObject)
                {
                    CycleTutorial();
                    return;
                }
            }
        }

        // Rechecked because a cycle above may have moved currentIndex to the step count.
        if (currentIndex < tutorialObject.Count)
        {
            // The flag is raised before starting so only one coroutine runs at a time; the
            // coroutine clears it after its delay, so it starts again on a later frame while the
            // step lasts.
            if (tutorialObject[currentIndex].waitForCombatAction == true && tutorialObject[currentIndex].waitingForCombatAction == false)
            {
                tutorialObject[currentIndex].waitingForCombatAction = true;
                // Unity does not start coroutines on an inactive object, so the start is skipped
                // and the flag stays raised.
                if (gameObject.activeSelf == false)
                {
                    return;
                }
                StartCoroutine(PrepareForPlayerInteraction());
            }
        }
    }

    /// <summary>
    /// Types strComplete one character every 0.0125 s into the selected text box, waiting through
    /// open menus and the step's pause field, pausing 0.25 s after a period or exclamation mark,
    /// and playing a dialogue sound on alternate characters.
    /// </summary>
    IEnumerator AnimateText(string strComplete)
    {
        print("Animating Text:");
        print(strComplete);
        // Same box selection as Activate, repeated because the step may have changed since then.
        if (tutorialObject[currentIndex].useText1 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText1;
        }
        else if (tutorialObject[currentIndex].useText2 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText2;
        }
        else if (tutorialObject[currentIndex].useText3 == true)
        {
            Tracker.ST.tutorialManager.displayText = Tracker.ST.tutorialManager.displayText3;
        }
        Tracker.ST.tutorialManager.displayText.enabled = true;
        interruptTyping = false;
        // The step's one-off sound plays once at the start, scaled by master volume.
        if (tutorialObject[currentIndex].playSound != null)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(tutorialObject[currentIndex].playSound, 1 * Tracker.ST.settingsController.masterSoundVolume);
        }
        int soundSkip = 0;
        // Every '@' in the text becomes the current renamed name of the hero that
        // Parser.GetHeroNum finds for characterReference.
        if (tutorialObject[currentIndex].characterReference != "")
        {
            string refname = "";
            refname = Tracker.ST.database._heroBaseCollection[Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, tutorialObject[currentIndex].characterReference)].renamedName;
            strComplete = strComplete.Replace("@", refname);
        }
        string tempString = "";
        // The untouched full text, whose untyped tail is appended after the typed prefix each
        // step.
        string tempCompleteString = strComplete;
        int i = 0;
        print("Initiating type progression loop TC");
        CheckForControllerAssist(true);
        // CycleTutorial both stops all coroutines and sets interruptTyping, so typing ends when
        // the step changes.
        while (i < strComplete.Length && interruptTyping == false)
        {

            // Copied into the scene on every character; it decides just below whether an open menu
            // holds typing back.
            SceneController.sceneController.inUITutorial = tutorialObject[currentIndex].inUITutorial;

            // Typing freezes while a menu is open unless this is a UI tutorial.
            while ((Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.aFloatingMenuIsOpen) && SceneController.sceneController.inUITutorial == false)
            {
                yield return new WaitForEndOfFrame();
            }

            // Waits a frame at a time while the named gameVariables field reads true.
            if (tutorialObject[currentIndex].conditionToPause != "")
            {
                bool pausing = false;
                pausing = (bool)Tracker.ST.gameVariables.GetType().GetField(tutorialObject[currentIndex].conditionToPause).GetValue(Tracker.ST.gameVariables);
                while (pausing == true)
                {
                    pausing = (bool)Tracker.ST.gameVariables.GetType().GetField(tutorialObject[currentIndex].conditionToPause).GetValue(Tracker.ST.gameVariables);
                    yield return new WaitForEndOfFrame();
                }
            }
            // soundSkip goes 1, 0, 1, 0, so the sound plays on the 1st, 3rd, 5th and later odd
            // characters unless they end a sentence.
            soundSkip++;
            if (soundSkip == 2)
            {
                soundSkip = 0;
            }
            tempString += strComplete[i++];
            // realTime steps use unscaled waits, so they keep typing while timeScale is 0.
            if (tutorialObject[currentIndex].realTime == true)
            {
                yield return new WaitForSecondsRealtime(0.0125f);
            }
            else
            {
                yield return new WaitForSeconds(0.0125f);
            }
            // Only the leading typed prefix is wrapped; the untyped rest follows as it is.
            string coloredString = "<color=" + "#ffffffxx" + ">" + tempString + "</color>" + tempCompleteString.Substring(tempString.Length);
            // Example: after typing "Hi" of "Hi!", the text is the color tag around "Hi" followed
            // by "!"; Remove(15, 1) drops the character at index 15, which lies inside the tag's
            // color value.
            Tracker.ST.tutorialManager.displayText.text = coloredString.Remove(15, 1);
            // A sentence end gets the 0.25 s pause in place of a sound.
            if (tempString.Substring(tempString.Length - 1) == "." || (tempString.Substring(tempString.Length - 1)) == "!")
            {
                if (tutorialObject[currentIndex].realTime == true)
                {
                    yield return new WaitForSecondsRealtime(0.25f);
                }
                else
                {
                    yield return new WaitForSeconds(0.25f);
                }
            }
            else if (soundSkip == 1)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[tutorialObject[currentIndex].dialogueSound], 0.1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        // Only keepUpdated steps clear animatingText here, five real seconds after typing, so
        // Update can restart the display once countDown has run out; other steps wait for the
        // removal timer.
        if (tutorialObject[currentIndex].keepUpdated)
        {
            yield return new WaitForSecondsRealtime(5);
            animatingText = false;
        }
    }

    /// <summary>
    /// Places the world arrow, UI arrow and UI circle for the current step: hides everything when
    /// the step has no pointers, sets visibility from the step flags, resolves a redirected target,
    /// then rotates and stretches an arrow from the start object to the target.
    /// </summary>
    public void UpdatePointer()
    {
        if (running == false)
        {
            return;
        }

        if (tutorialObject[currentIndex].noPointers == true)
        {
            Tracker.ST.tutorialManager.uiCircle.gameObject.SetActive(false);
            Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(false);
            nonUIPointer.enabled = false;
            return;
        }

        // Circle and long arrow objects follow the step's pointer types before the component
        // toggles below refine them.
        Tracker.ST.tutorialManager.uiCircle.gameObject.SetActive(tutorialObject[currentIndex].circleUIPointer);
        Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(tutorialObject[currentIndex].longUIPointer);

        // When several of these flags are set, the last applied wins, so showPointersInBoth
        // overrides the other two.
        if (tutorialObject[currentIndex].showPointersOnlyInUI == true)
        {
            Tracker.ST.tutorialManager.uiCircle.enabled = Tracker.ST.uiController.aMenuIsOpen && Tracker.ST.uiController.talking == false;
            Tracker.ST.tutorialManager.uiPointer.enabled = Tracker.ST.uiController.aMenuIsOpen && Tracker.ST.uiController.talking == false;
        }
        if (tutorialObject[currentIndex].showPointersOnlyOutOfUI == true)
        {
            Tracker.ST.tutorialManager.uiCircle.enabled = Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.talking == false;
            Tracker.ST.tutorialManager.uiPointer.enabled = Tracker.ST.uiController.aMenuIsOpen == false && Tracker.ST.uiController.talking == false;
        }
        if (tutorialObject[currentIndex].showPointersInBoth == true)
        {
            Tracker.ST.tutorialManager.uiCircle.enabled = tutorialObject[currentIndex].circleUIPointer;
            Tracker.ST.tutorialManager.uiPointer.enabled = tutorialObject[currentIndex].longUIPointer;
        }

        // forceNoRegularPointer only hides the world arrow's renderer; its GameObject may still be
        // activated below.
        nonUIPointer.enabled = !tutorialObject[currentIndex].forceNoRegularPointer;

        // The authored target is saved because the dropdown, spell and sub-pointer steps below
        // overwrite pointToThis for this placement; it is restored at the end.
        GameObject authoredTarget = tutorialObject[currentIndex].pointToThis;
        if (authoredTarget)
        {
            // Any value other than 9999 retargets to the dropdown entry at that index plus one,
            // e.g. 0 picks child 1, and only when the dropdown has its list child.
            if (tutorialObject[currentIndex].shiftToActionDropdownIndex != 9999)
            {
                int newIndex = tutorialObject[currentIndex].shiftToActionDropdownIndex;
                if (Tracker.ST.uiController.actionDropdown.transform.childCount > 1)
                {
                    tutorialObject[currentIndex].pointToThis = Tracker.ST.uiController.actionDropdown.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(newIndex + 1).gameObject;
                }
            }
            // When the button holder holds spell buttons, the target becomes the last button whose
            // first child's name contains spellName, since the loop does not stop at the first
            // match.
            if (tutorialObject[currentIndex].spellName != ""
                && Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.childCount > 0
                && Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.GetChild(0).name.StartsWith("Spell"))
            {
                for (int i = 0; i < Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.childCount; i++)
                {
                    if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.GetChild(i).transform.GetChild(0).name.Contains(tutorialObject[currentIndex].spellName) == true)
                    {
                        tutorialObject[currentIndex].pointToThis = Tracker.ST.uiController.skillAbilitySpellButtonHolder.transform.GetChild(i).gameObject;
                    }
                }
            }
        }
        if (tutorialObject[currentIndex].pointToThis != null)
        {
            // World arrow path: taken when forced, or when a world arrow exists and the step has
            // no UI check, no UI phase and no circle, arc or long UI pointer.
            if (tutorialObject[currentIndex].forceNonUIPointer || (nonUIPointer && tutorialObject[currentIndex].uiBoolToCheck == "" && tutorialObject[currentIndex].hasUIPhase == false && tutorialObject[currentIndex].circleUIPointer == false && tutorialObject[currentIndex].arcUIPointer == false && tutorialObject[currentIndex].longUIPointer == false))
            {
                //nonUI pointer
                GameObject playerStartPosition = Tracker.ST.player;
                nonUIPointer.gameObject.SetActive(true);
                Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(false);
                if (tutorialObject[currentIndex].startFromThis != null)
                {
                    playerStartPosition = tutorialObject[currentIndex].startFromThis;
                }
                nonUIPointer.transform.position = playerStartPosition.transform.position;
                nonUIPointer.transform.localRotation = Quaternion.identity;
                // Example: a target 3 units right and 4 up of the start gives atan2(4, 3), about
                // 53.13 degrees, and an x scale of 5 below.
                currentAngle = Mathf.Atan2(tutorialObject[currentIndex].pointToThis.transform.position.y - nonUIPointer.transform.position.y, tutorialObject[currentIndex].pointToThis.transform.position.x - nonUIPointer.transform.position.x) * Mathf.Rad2Deg;

                nonUIPointer.transform.Rotate(0, 0, currentAngle);
                float distance = Vector2.Distance(playerStartPosition.transform.position, tutorialObject[currentIndex].pointToThis.transform.position);

                nonUIPointer.transform.localScale = new Vector3(distance, 0.5f, 1);
                // The child gets the inverse of the parent's scale, clamped to at least 0.1, so it
                // keeps about its own size; with scale 5 by 0.5 it gets 0.2 by 2.
                nonUIPointer.transform.GetChild(0).transform.localScale = new Vector3(Mathf.Clamp(1 / nonUIPointer.transform.localScale.x, 0.1f, 9999), Mathf.Clamp(1 / nonUIPointer.transform.localScale.y, 0.1f, 9999), 1);
            }
            else
            {
                bool pointerPlaced = false;
                // First UI arrow path, from a world start: for steps with a UI check or no UI
                // phase, skipped for circle and bothUI steps.
                if (tutorialObject[currentIndex].uiBoolToCheck != "" || tutorialObject[currentIndex].hasUIPhase == false)
                {

                    if (tutorialObject[currentIndex].circleUIPointer == false && tutorialObject[currentIndex].bothUI == false)
                    {
                        GameObject playerStartPosition = Tracker.ST.player;
                        if (tutorialObject[currentIndex].startFromThis != null)
                        {
                            playerStartPosition = tutorialObject[currentIndex].startFromThis;
                        }

                        int rechecks = 0;

                        // Retargets to the target's first child; for steps not kept updated the
                        // flag is cleared, so later calls use the restored authored target itself.
                        if (tutorialObject[currentIndex].useSubPointer == true)
                        {
                            tutorialObject[currentIndex].pointToThis = tutorialObject[currentIndex].pointToThis.transform.GetChild(0).transform.gameObject;
                            if (tutorialObject[currentIndex].keepUpdated == false)
                            {
                                tutorialObject[currentIndex].useSubPointer = false;
                            }
                        }

                        //uiPointer UI Pointer
                        nonUIPointer.gameObject.SetActive(false);

                        // pos1 is the start object's screen position, replaced by the same
                        // GF.SafeScreenToWorldPoint call used for pos2 when starterIsInUI.
                        Vector2 pos1 = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(playerStartPosition.transform.position);
                        Vector2 pos2 = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, tutorialObject[currentIndex].pointToThis.transform.position);

                        if (tutorialObject[currentIndex].starterIsInUI == true)
                        {
                            pos1 = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, playerStartPosition.transform.position);
                        }

                        Tracker.ST.tutorialManager.uiPointer.transform.position = pos1;
                        Tracker.ST.tutorialManager.uiPointer.transform.localRotation = Quaternion.identity;
                        currentUIAngle = Mathf.Atan2(tutorialObject[currentIndex].pointToThis.transform.position.y - pos1[1], tutorialObject[currentIndex].pointToThis.transform.position.x - pos1[0]) * Mathf.Rad2Deg;

                        Tracker.ST.tutorialManager.uiPointer.transform.Rotate(0, 0, currentUIAngle);
                        float distance = Vector2.Distance(playerStartPosition.transform.position, pos2);

                        // Starting ratio between distance and arrow x scale, from the camera's
                        // original floor size over the UI scale fix.
                        float initialSizeChange = Tracker.ST.cameraController.originalFloorSize[0] / Tracker.ST.uiController.scaleFix;

                        Tracker.ST.tutorialManager.uiPointer.transform.localScale = new Vector3(distance / initialSizeChange, 0.5f, 1);

                        // realDistance runs from the arrow's child 1 to the target and
                        // comparisonDistance from child 1 to child 0; the loop below shifts the
                        // ratio by 0.05 until they differ by at most 3 units or 100 tries have
                        // run.
                        float realDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, tutorialObject[currentIndex].pointToThis.transform.position);
                        float comparisonDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.position);
                        while (Mathf.Abs(realDistance - comparisonDistance) > 3 && rechecks < 100)
                        {
                            if (comparisonDistance < realDistance)
                            {
                                // The length is distance divided by the ratio, as in the
                                // first placement, so a short arrow takes a smaller ratio.
                                initialSizeChange -= 0.05f;
                            }
                            else if (comparisonDistance > realDistance)
                            {
                                // Arrow too long: a larger ratio shortens it.
                                initialSizeChange += 0.05f;
                            }
                            rechecks++;
                            Tracker.ST.tutorialManager.uiPointer.transform.localScale = new Vector3(distance / initialSizeChange, 0.5f, 1);
                            realDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, tutorialObject[currentIndex].pointToThis.transform.position);
                            comparisonDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.position);
                        }
                        // Counter-scales the arrow's child as in the world path, clamped between
                        // 0.1 and 999.
                        Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.localScale = new Vector3(Mathf.Clamp(1 / Tracker.ST.tutorialManager.uiPointer.transform.localScale.x, 0.1f, 999), Mathf.Clamp(1 / Tracker.ST.tutorialManager.uiPointer.transform.localScale.y, 0.1f, 999), 1);
                        pointerPlaced = true;
                    }
                }
                // Second UI arrow path: used when the first path placed nothing and the step has a
                // UI phase or names both a UI start and a UI end.
                if (pointerPlaced == false && (tutorialObject[currentIndex].hasUIPhase == true || (tutorialObject[currentIndex].startFromThisUI != "" && tutorialObject[currentIndex].pointToThisUI != "")))
                {
                    //UI Pointer
                    if (tutorialObject[currentIndex].circleUIPointer == false)
                    {
                        GameObject playerStartPosition = Tracker.ST.player;
                        if (tutorialObject[currentIndex].startFromThis != null)
                        {
                            playerStartPosition = tutorialObject[currentIndex].startFromThis;
                        }

                        int rechecks = 0;

                        if (tutorialObject[currentIndex].useSubPointer == true)
                        {
                            tutorialObject[currentIndex].pointToThis = tutorialObject[currentIndex].pointToThis.transform.GetChild(0).transform.gameObject;
                            if (tutorialObject[currentIndex].keepUpdated == false)
                            {
                                tutorialObject[currentIndex].useSubPointer = false;
                            }
                        }

                        // The arrow shows only when a menu is open outside dialogue for a UI-phase
                        // step, or when UI start and end names are set; in both cases
                        // longUIPointer still decides.
                        if ((Tracker.ST.uiController.aMenuIsOpen && Tracker.ST.uiController.talking == false && tutorialObject[currentIndex].hasUIPhase == true) || (tutorialObject[currentIndex].startFromThisUI != "" && tutorialObject[currentIndex].pointToThisUI != ""))
                        {
                            Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(tutorialObject[currentIndex].longUIPointer);
                        }
                        else
                        {
                            Tracker.ST.tutorialManager.uiPointer.gameObject.SetActive(false);
                        }
                        nonUIPointer.gameObject.SetActive(false);

                        // Both ends go through the same conversion, and angle and distance are
                        // measured between the converted points while the arrow is placed at the
                        // start object's own position.
                        Vector2 pos1 = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, playerStartPosition.transform.position);
                        print("Screen Pos1: " + pos1);
                        Vector2 pos2 = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, tutorialObject[currentIndex].pointToThis.transform.position);
                        print("Screen Pos2: " + pos2);

                        Tracker.ST.tutorialManager.uiPointer.transform.position = playerStartPosition.transform.position;
                        Tracker.ST.tutorialManager.uiPointer.transform.localRotation = Quaternion.identity;

                        currentUIAngle2 = Mathf.Atan2(pos2[1] - pos1[1], pos2[0] - pos1[0]) * Mathf.Rad2Deg;
                        print("Current Angle: " + currentUIAngle2);
                        Tracker.ST.tutorialManager.uiPointer.transform.Rotate(0, 0, currentUIAngle2);
                        float distance = Vector2.Distance(pos1, pos2);
                        print("DIstance To Target: " + distance);
                        float initialSizeChange = Tracker.ST.cameraController.originalFloorSize[0] / Tracker.ST.uiController.scaleFix;

                        Tracker.ST.tutorialManager.uiPointer.transform.localScale = new Vector3(distance / initialSizeChange, 0.5f, 1);

                        float realDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, tutorialObject[currentIndex].pointToThis.transform.position);
                        float comparisonDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.position);
                        // Same fitting loop as the first UI path, shifting the ratio until child 1
                        // to target matches child 1 to child 0 within 3 units.
                        while (Mathf.Abs(realDistance - comparisonDistance) > 3 && rechecks < 100)
                        {
                            if (comparisonDistance < realDistance)
                            {
                                initialSizeChange -= 0.05f;
                            }
                            else if (comparisonDistance > realDistance)
                            {
                                initialSizeChange += 0.05f;
                            }
                            rechecks++;
                            Tracker.ST.tutorialManager.uiPointer.transform.localScale = new Vector3(distance / initialSizeChange, 0.5f, 1);
                            realDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, tutorialObject[currentIndex].pointToThis.transform.position);
                            comparisonDistance = Vector2.Distance(Tracker.ST.tutorialManager.uiPointer.transform.GetChild(1).transform.position, Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.position);
                        }
                        Tracker.ST.tutorialManager.uiPointer.transform.GetChild(0).transform.localScale = new Vector3(Mathf.Clamp(1 / Tracker.ST.tutorialManager.uiPointer.transform.localScale.x, 0.1f, 999), Mathf.Clamp(1 / Tracker.ST.tutorialManager.uiPointer.transform.localScale.y, 0.1f, 999), 1);
                    }
                }
            }
            // The circle sits on the target and turns one degree per call; for pointerNotInUI
            // steps the target's world position is converted to screen coordinates first.
            if (tutorialObject[currentIndex].circleUIPointer)
            {
                nonUIPointer.enabled = false;

                Tracker.ST.tutorialManager.uiCircle.transform.position = tutorialObject[currentIndex].pointToThis.transform.position;
                if (tutorialObject[currentIndex].pointerNotInUI == true)
                {
                    Tracker.ST.tutorialManager.uiCircle.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(tutorialObject[currentIndex].pointToThis.transform.position);
                }
                Tracker.ST.tutorialManager.uiCircle.transform.Rotate(0, 0, 1); //HARDCODED NUMERICS
            }
        }
        // A floating menu hides all three pointers whatever the flags above set.
        if (Tracker.ST.uiController.aFloatingMenuIsOpen == true)
        {
            nonUIPointer.enabled = false;
            Tracker.ST.tutorialManager.uiCircle.enabled = false;
            Tracker.ST.tutorialManager.uiPointer.enabled = false;
        }
        // Restoring the authored target means the redirects above are recomputed from it on the
        // next call instead of building on this call's result.
        if (authoredTarget)
        {
            tutorialObject[currentIndex].pointToThis = authoredTarget;
        }
    }

    /// <summary>
    /// Ends the current step and starts the next: stops coroutines, hides assists, text and
    /// pointers, clears the recorded click, then advances and saves the index. Past the last step
    /// it deactivates this object and its trigger; otherwise it shows the next step and resets its
    /// timers, recursing past controllerOnly steps when no controller is in use.
    /// </summary>
    public void CycleTutorial()
    {
        print("Cycling Tutorial!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
        // Stops AnimateText and PrepareForPlayerInteraction so neither acts on the next step.
        StopAllCoroutines();
        CheckForControllerAssist(false);

        // These steps block all clicking on exit; PrepareForPlayerInteraction or the end of a
        // combat tutorial turns it back on.
        if (tutorialObject[currentIndex].disableInteractionOnCycle)
        {
            SceneController.sceneController.disableAllClicking = true;
            SceneController.sceneController.disableUIClicking = true;
            SceneController.sceneController.clickingDeactivated = true;
        }
        // Clears the recorded clicked object so the click that ended this step cannot complete the
        // next.
        Tracker.ST.gameVariables.tutorialObject = null;

        if (nonUIPointer)
        {
            nonUIPointer.gameObject.SetActive(false);
        }
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
        Tracker.ST.tutorialManager.displayText.text = "";
        // Destroys the dragged image the simulator created and disables the simulator.
        if (tutorialObject[currentIndex].dragSimulator)
        {
            Destroy(tutorialObject[currentIndex].dragSimulator.draggedImage.gameObject);
            tutorialObject[currentIndex].dragSimulator.enabled = false;
        }

        currentIndex++;
        // Saved at once so a scene reload resumes at the new step.
        tutorialBase.currentIndex = currentIndex;
        animatingText = false;
        // currentIndex equal to the step count means every step is done.
        if (currentIndex == tutorialObject.Count || (tutorialObject[currentIndex].cycleOnRepeat == true && repeated == 1 && currentIndex == tutorialObject.Count))
        {
            if (currentIndex == tutorialObject.Count)
            {
                print("Reached Max");
            }
            if (myTrigger)
            {
                myTrigger.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
            Tracker.ST.tutorialManager.activeTutorial = null;
            // In combat, the end of the tutorial stops the cycler's testing mode, re-enables
            // clicking and destroys every skill, ability and spell button.
            if (SceneController.sceneController.inCombat)
            {
                Tracker.ST.uiController.combatCycler.testing = false;
                SceneController.sceneController.disableAllClicking = false;
                SceneController.sceneController.disableUIClicking = false;
                SceneController.sceneController.clickingDeactivated = false;
                foreach (Transform child in Tracker.ST.uiController.skillAbilitySpellButtonHolder)
                {
                    Destroy(child.gameObject);
                }
            }
            // Re-enables the alert button that Activate disabled for non-UI tutorials.
            Tracker.ST.uiController.alertController.transform.GetChild(4).GetComponent<Button>().interactable = true;
            SceneController.sceneController.inUITutorial = false;
            return;
        }

        if (tutorialObject[currentIndex].enableHighlighter == true)
        {
            EnableJoystickHighlihgter();
        }

        // While steps remain, the combat cycler is put in testing mode with the current entity's
        // mouse overridden; PrepareForPlayerInteraction releases both.
        if (Tracker.ST.uiController.combatCycler)
        {
            Tracker.ST.uiController.combatCycler.testing = true;
            if (Tracker.ST.uiController.combatCycler.currentEntityController)
            {
                Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = true;
            }
        }

        tutorialObject[currentIndex].gameObject.SetActive(true);
        // ReWake is called only for steps that already ran Awake, since a first activation runs
        // Awake itself.
        if (tutorialObject[currentIndex].ranAwake == true)
        {
            tutorialObject[currentIndex].ReWake();
        }
        // The previous step is hidden only after the next one is active.
        tutorialObject[currentIndex - 1].gameObject.SetActive(false);
        // The next step waits its initialStartTime before showing text, and running false keeps
        // pointers from updating until then.
        countDown = tutorialObject[currentIndex].initialStartTime;
        interruptTyping = true;
        running = false;

        tutorialObject[currentIndex].waitingForCombatAction = false;


        // Example: with steps 2 and 3 both controllerOnly and no controller, cycling from 1
        // recurses twice and lands on 4, or ends the tutorial when 3 is the last.
        if (tutorialObject[currentIndex].controllerOnly == true && Tracker.ST.database.usingController == false)
        {
            CycleTutorial();
        }
    }

    /// <summary>
    /// Returns true after cycling when the recorded clicked object completes the step, so callers
    /// can stop their own frame at once.
    /// </summary>
    public bool CheckForCycleOnPointer()
    {
        // && binds tighter than ||, so the test is entered either when completesOnPointer is set
        // and the recorded object is the target or in extraPointTos, or whenever tempPointer is
        // set.
        if ((Tracker.ST.gameVariables.tutorialObject == tutorialObject[currentIndex].pointToThis
            || (Tracker.ST.gameVariables.tutorialObject != null && tutorialObject[currentIndex].extraPointTos.Contains(Tracker.ST.gameVariables.tutorialObject)))
            && tutorialObject[currentIndex].completesOnPointer ||
            tempPointer != null)
        {
            if (tutorialObject[currentIndex].pointToThis != null)
            {
                print("tested a gameObject: " + tutorialObject[currentIndex].pointToThis.name);
            }

            // With tempPointer set, only a click on tempPointer cycles, even if the step's own
            // target matched.
            bool cycle = true;
            if (tempPointer != null)
            {
                print("tested a gameObject: " + tempPointer.name);
                if (Tracker.ST.gameVariables.tutorialObject != tempPointer)
                {
                    cycle = false;
                }
            }
            if (cycle == true)
            {
                CycleTutorial();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Half a real second later, hands control back for a combat action: clears the entity's mouse
    /// override and the cycler's testing mode, re-enables clicking and clears
    /// waitingForCombatAction.
    /// </summary>
    public IEnumerator PrepareForPlayerInteraction()
    {
        if (gameObject.activeSelf == false)
        {
            yield break;
        }
        yield return new WaitForSecondsRealtime(0.5f);
        // Rechecked after the wait because the tutorial may have ended meanwhile.
        if (gameObject.activeSelf == false)
        {
            yield break;
        }
        // The index may have moved past the last step during the wait.
        if (currentIndex >= tutorialObject.Count)
        {
            yield break;
        }
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = false;
        Tracker.ST.uiController.combatCycler.testing = false;
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
        tutorialObject[currentIndex].waitingForCombatAction = false;
    }

    /// <summary>
    /// With true, shows the step's controller assists and indexed helpers only when it has
    /// controller dialogue and a controller is used off Android with the WASD countdown run out;
    /// with false, hides them unconditionally.
    /// </summary>
    public void CheckForControllerAssist(bool activateSet)
    {
        if ((tutorialObject[currentIndex].controllerDialogue != ""
                        && Tracker.ST.database.usingController == true
                        && Tracker.ST.uiJoystickController.wasdCountdown <= 0
                        && Tracker.ST.database.onAndroid == false) || activateSet == false)
        {
            for (int i = 0; i < tutorialObject[currentIndex].controllerAssist.Count; i++)
            {
                tutorialObject[currentIndex].controllerAssist[i].gameObject.SetActive(activateSet);
            }
            for (int i = 0; i < tutorialObject[currentIndex].helpersByIndex.Count; i++)
            {
                // helpersByIndex holds indexes into the manager's allHelpers list.
                Tracker.ST.tutorialManager.allHelpers[tutorialObject[currentIndex].helpersByIndex[i]].gameObject.SetActive(activateSet);
            }
        }
    }

    /// <summary>
    /// Resets the combat cycler's controller cursor to (0, 0), puts the highlighter with its second
    /// sprite at that point's screen position, shows it only for controller or WASD users, then
    /// sizes it for combat.
    /// </summary>
    public void EnableJoystickHighlihgter()
    {
        if (Tracker.ST.uiController.combatCycler)
        {
            // Rounding Vector3.zero gives the grid position (0, 0).
            Tracker.ST.uiController.combatCycler.controllerPosXY = Vector2Int.RoundToInt(Vector3.zero);
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[1];
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.uiController.combatCycler.controllerPosXY);
            if (Tracker.ST.database.usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
        }
    }

}
