/*
 * Shows a modal alert panel with optional title, item or spell images, yes/no, continue or close
 * buttons, and a tooltip counter, and pauses play while it is up unless a combat round is running.
 * OpenAlert picks a small, large or plain text layout from the arguments and the text length, then
 * fills it at once or after a real-time delay through OpenAlertDelay. Update keeps the pause in
 * force each frame and reveals a close button on mouse release. ClickCycle tears the alert down
 * and restores time scale, clicking, joystick, menu flags and button highlighting. YesButton
 * closes first and then runs the named callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;


 /// <summary>
 /// Keeps open-alert state in its own fields and reads or writes shared UI, party, scene and
 /// settings state through Tracker.ST and SceneController.sceneController.
 /// </summary>
 public class AlertController : MonoBehaviour
{
    /// <summary>
    /// Not fixed: OpenAlert points this at one of the normal or alternate text fields, and
    /// ClickCycle resets it to displayTextNormal.
    /// </summary>
    public Text displayText;
    /// <summary>
    /// Points at displayTitleText1 for the small layout or displayTitleText2 for the large one; the
    /// plain layout leaves it unchanged.
    /// </summary>
    public Text displayTitleText;
    public Text displayTitleText1;
    public Text displayTitleText2;
    public Text displayLongTitleText1;
    public Text displayLongText1;
    public Text displayTextNormal;
    public Text displayTextAlternate;
    public Text displayTextAlternate2;
    public GameObject titleDarkeningPanel;
    public GameObject largeParchment;
    public GameObject itemInstance;
    public GameObject backgroundItemInstance;
    public Image itemImageInstance;
    public Transform itemInstanceHolder;
    public GameObject itemBackground;
    public RectTransform itemBgPos;
    public Image itemImage;
    public Image spellImage;
    public RectTransform itemPos;
    public GameObject CycleButtons;
    public bool buttonsActive;
    public float clickWaitTime;
    public GameObject continueButton;
    public GameObject continueButton2;
    public Button yesButton;
    public Button noButton;
    public bool alertOpen;
    public Button largeCloseButton;
    public Button smallCloseButton;
    public Text tooltipNumbers;
    public RectTransform alertRect;
    public LoadNewArea loadNewArea;
    public string yesInvoker;
    public bool plaqueOpen;
    public PlaqueController currentPlaque;
    /// <summary>
    /// Screen position saved before a delayed alert is parked off-screen, restored by
    /// OpenAlertDelay.
    /// </summary>
    public Vector3 alertPosition;
    /// <summary>
    /// Vector3.zero means not captured yet; OpenAlert records the cycle buttons' positions on first
    /// use.
    /// </summary>
    public Vector3 orignalRightButtonPos;
    public Vector3 orignalLeftButtonPos;
    public GameObject upperPos;
    public GameObject lowerPos;
    public GameObject longParchment;
    public Vector3 longStartPos;


    /// <summary>
    /// Update runs only while this object is active, so the pause below is reapplied every frame
    /// the alert is visible. In combat with no pre-empted round end the time scale is left
    /// unchanged; otherwise it is forced to zero.
    /// </summary>
    void Update()
    {
        if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt)
        {
            Time.timeScale = Time.timeScale;
        }
        else
        {
            Time.timeScale = 0.0f;
        }

        // Any left-button release shows the close button that matches the current layout, even if
        // OpenAlert hid it in favour of a continue button.
        if (Input.GetMouseButtonUp(0))
        {
            if (largeParchment.activeSelf)
            {
                largeCloseButton.gameObject.SetActive(true);
            }
            else
            {
                smallCloseButton.gameObject.SetActive(true);
            }
        }

        // Keeps the selection highlighter over the plaque's screen position while both are
        // present.
        if (Tracker.ST.uiController.interactionJoystick.selectionHighlighter.activeSelf && currentPlaque)
        {
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(currentPlaque.transform.position);
        }
    }

    

    public float currentTimeScale = 1.0f;
    /// <summary>
    /// Resets the panel, builds image copies and buttons, picks a layout, then shows the text now
    /// or after delay. When autoTooltip is set, alert button highlighting is skipped here and
    /// ClickCycle clears the flag instead.
    /// </summary>
    public void OpenAlert(string alertText, float delay, bool showSideButtons, string titleText, bool showAlternative = true, bool showContinue = true, bool yesNoButtons = false , Sprite spriteImage = null, bool allowExpansion = true)
    {
        print("Opened Alert");
        Tracker.ST.uiController.alertController.yesButton.transform.parent.GetChild(0).gameObject.SetActive(true);
        longParchment.SetActive(false);
        if (!Tracker.ST.gameVariables.autoTooltip)
        {
            SetAlertButtons();
        }
        currentPlaque = null;
        Tracker.ST.uiController.ToggleJoystick(false);

        // Restoring the captured positions on every open stops the large layout's sideways shift
        // from adding up over repeated alerts.
        if (orignalRightButtonPos == Vector3.zero)
        {
            orignalRightButtonPos = CycleButtons.transform.GetChild(0).transform.position;
            orignalLeftButtonPos = CycleButtons.transform.GetChild(1).transform.position;
        }
        CycleButtons.transform.GetChild(0).transform.position = orignalRightButtonPos;
        CycleButtons.transform.GetChild(1).transform.position = orignalLeftButtonPos;

        currentTimeScale = Time.timeScale;
        Tracker.ST.uiController.aMenuIsOpen = true;

        // Of the first five children only child 3 is shown.
        transform.GetChild(0).gameObject.SetActive(false);
        transform.GetChild(1).gameObject.SetActive(false);
        transform.GetChild(2).gameObject.SetActive(false);
        transform.GetChild(3).gameObject.SetActive(true);
        transform.GetChild(4).gameObject.SetActive(false);

        largeCloseButton.gameObject.SetActive(false);
        displayTextNormal.text = "";
        displayTextAlternate2.text = "";
        displayTextAlternate.text = "";
        print("Alert Opened");

        print("!!!!!!!!!!" + alertText);

        // A spell sprite shows the spell image and adds one copy of itemInstance under
        // itemInstanceHolder.
        if (spriteImage != null)
        {
            itemImage.gameObject.SetActive(false);
            spellImage.gameObject.SetActive(true);
            spellImage.sprite = spriteImage;
            GameObject instance = Instantiate(itemInstance, itemInstance.transform.position, Quaternion.identity);
            instance.transform.SetParent(itemInstanceHolder);
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
        }

        // For each queued party image, itemImageInstance's sprite is set before the next clone is
        // made. All copies are destroyed in ClickCycle, which also empties imagesToDisplay.
        for (int i = 0; i < Tracker.ST.partyController.imagesToDisplay.Count; i++)
        {
            print("Adding item instance");
            itemImage.gameObject.SetActive(true);
            spellImage.gameObject.SetActive(false);
            itemImageInstance.sprite = Tracker.ST.partyController.imagesToDisplay[i];
            GameObject instance = Instantiate(itemInstance, itemInstance.transform.position, Quaternion.identity);
            instance.transform.SetParent(itemInstanceHolder);
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
        }

        buttonsActive = false;
        yesButton.gameObject.SetActive(yesNoButtons);
        noButton.gameObject.SetActive(yesNoButtons);

        // With no alternative text and an empty title, the plain text field is used and both the
        // darkening panel and the large parchment are hidden.
        if (!showAlternative && titleText == "")
        {
            displayText = displayTextNormal;
            titleDarkeningPanel.SetActive(false);
            largeParchment.SetActive(false);
        }
        else
        {
            // Text under 60 characters, or expansion turned off, uses the small layout. For
            // example, a 45-character message, or a 200-character one with allowExpansion false,
            // goes small.
            if (alertText.Length < 60 || !allowExpansion)
            {
                print("Using small dispaly");
                displayText = displayTextAlternate;
                displayTitleText = displayTitleText1;
                titleDarkeningPanel.SetActive(true);
            }
            else
            {
                print("Using large dispaly");
                displayText = displayTextAlternate2;
                displayTitleText = displayTitleText2;
                largeParchment.SetActive(true);
                // Spreads the cycle buttons apart for the large parchment by 60 units scaled by
                // canvas scale, DPI and the player button parent's x scale, divided by
                // windowAdjustment. With every factor at 1, each button moves 60 units outward.
                CycleButtons.transform.GetChild(0).transform.position += new Vector3(60 * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.playerButton.transform.parent.transform.localScale.x / Tracker.ST.uiController.windowAdjustment, 0, 0);
                CycleButtons.transform.GetChild(1).transform.position -= new Vector3(60 * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.playerButton.transform.parent.transform.localScale.x / Tracker.ST.uiController.windowAdjustment, 0, 0);
            }
            buttonsActive = true;
        }

        if (showContinue)
        {
            largeCloseButton.gameObject.SetActive(false);
            smallCloseButton.gameObject.SetActive(false);
            buttonsActive = true;
            // Uses the same short-text test as the layout choice, so continueButton pairs with the
            // small layout and continueButton2 with the rest, plain layout included.
            if (alertText.Length < 60 && allowExpansion != false)
            {
                continueButton.SetActive(true);
                continueButton2.SetActive(false);
            }
            else
            {
                continueButton.SetActive(false);
                continueButton2.SetActive(true);
            }
        }
        else
        {
            // Without a continue button, the close button for the active layout is shown straight
            // away.
            buttonsActive = false;
            continueButton.SetActive(false);
            continueButton2.SetActive(false);
            if (largeParchment.activeSelf)
            {
                largeCloseButton.gameObject.SetActive(true);
            }
            else
            {
                smallCloseButton.gameObject.SetActive(true);
            }
        }

        // The scroll controller's wait is made very large while the alert is up; ClickCycle sets
        // it back to 0.1.
        Tracker.ST.uiController.scrollController.clickWaitTime = 1000000;

        if (showSideButtons)
        {
            CycleButtons.SetActive(true);
            buttonsActive = true;
            tooltipNumbers.transform.parent.gameObject.SetActive(true);
            // tooltipNum is zero-based, so index 0 among three queued tooltips shows "1 / 3".
            tooltipNumbers.text = (Tracker.ST.uiController.tooltipNum + 1).ToString() + " / " + Tracker.ST.messageQueuer.tooltipAlerts.Count;
            
        }
        else
        {
            tooltipNumbers.transform.parent.gameObject.SetActive(false);
            CycleButtons.SetActive(false);
        }
        if (delay == 0)
        {
            gameObject.SetActive(true);
            alertOpen = true;
            displayText.text = alertText;
            displayTitleText.text = titleText;
            
            if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt)
            {
                Time.timeScale = Time.timeScale;
            }
            else
            {
                Time.timeScale = 0.0f;
            }
            SceneController.sceneController.clickingDeactivated = true;
        }
        else
        {
            // A delayed alert is activated at once, so Update pauses the game and clicks are
            // blocked. It is moved to 10000,10000 until the coroutine puts it back.
            gameObject.SetActive(true);
            alertOpen = true;
            SceneController.sceneController.clickingDeactivated = true;
            alertPosition = gameObject.transform.position;
            gameObject.transform.position = new Vector3(10000, 10000, 0);
            StartCoroutine(OpenAlertDelay(alertText, delay, titleText));
        }

        print("this: " + gameObject.activeSelf);
        print(displayText.gameObject.activeSelf);
        print(displayTitleText.gameObject.activeSelf);
        print(displayTitleText1.gameObject.activeSelf);
        print(displayTitleText2.gameObject.activeSelf);
        print(displayTextNormal.gameObject.activeSelf);
        print(displayTextAlternate.gameObject.activeSelf);
        print(displayTextAlternate2.gameObject.activeSelf);
        print(titleDarkeningPanel.gameObject.activeSelf);
        
        print("Alert Open End");
        Tracker.ST.uiController.ToggleJoystick(false);
    }

    /// <summary>
    /// WaitForSecondsRealtime is used because Update may already have set the time scale to zero,
    /// which would stall a scaled wait. After the delay it restores the saved position and writes
    /// the text.
    /// </summary>
    public IEnumerator OpenAlertDelay(string alertText, float delay, string titleText)
    {
        print("Alert Delay Start");
        yield return new WaitForSecondsRealtime(delay);
        gameObject.transform.position = alertPosition;
        gameObject.SetActive(true);
        alertOpen = true;
        displayText.text = alertText;
        displayTitleText.text = titleText;
        if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt)
        {
            Time.timeScale = Time.timeScale;
        }
        else
        {
            Time.timeScale = 0.0f;
        }
        SceneController.sceneController.clickingDeactivated = true;
        print("Alert Delay End");
    }

    public void InitiateDialogueProgression()
    {
    }



    /// <summary>
    /// Closes the alert and undoes what OpenAlert changed. Time scale returns to 1 only when no
    /// stash, joystick use, talk, exchange, disarm, covering menu, dropdown or map is active; in
    /// combat the combat speed slider value replaces it.
    /// </summary>
    public void ClickCycle()
    {
        print("Closing Alert");

        Tracker.ST.uiController.scrollController.clickWaitTime = 0.1f;
        Tracker.ST.uiController.infoController.gameObject.SetActive(false);
        displayText.text = "";
        displayTitleText.text = "";

        gameObject.SetActive(false);
        
        if (!Tracker.ST.uiController.stashIsOpen && !Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse && !Tracker.ST.uiController.talking && !Tracker.ST.uiController.exchangeController.gameObject.activeSelf && !Tracker.ST.uiController.disarmController.gameObject.activeSelf && !Tracker.ST.uiController.screenIsCoveredByMenu && !Tracker.ST.uiController.dropdownIsOpen && !Tracker.ST.mapController.inMap)
        {
            print("Timescale to 1 in alert");
            Time.timeScale = 1f;
        }
        if (SceneController.sceneController.inCombat)
        {
            print("Overriding Time because of Combat. Setting to 1");
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
        }


        for (int i = 0; i < Tracker.ST.uiController.tutorialUIInfoUIElements.Count; i++)
        {
            Tracker.ST.uiController.tutorialUIInfoUIElements[i].SetActive(false);
        }

        // While camping, clicking stays disabled after the alert closes.
        if (!Tracker.ST.toggleLight.camping)
        {
            SceneController.sceneController.clickingDeactivated = false;
        }

        Tracker.ST.uiController.showingInfo = false;
        alertOpen = false;
        CycleButtons.SetActive(false);
        buttonsActive = false;
        displayText = displayTextNormal;
        titleDarkeningPanel.SetActive(false);
        largeParchment.SetActive(false);
        // aMenuIsOpen stays set if dialogue or the inventory still counts as an open menu.
        if (!Tracker.ST.uiController.talking && !Tracker.ST.uiController.inventoryToggle)
        {
            Tracker.ST.uiController.aMenuIsOpen = false;
        }
        print("Alert Closed");

        // Walks backwards so destroying the image copies does not change the index of children not
        // yet visited.
        for (int i = itemInstanceHolder.childCount - 1; i > -1; i--)
        {
            print("Destroying Items in Alert");
            Destroy(itemInstanceHolder.GetChild(i).gameObject);
        }
        Tracker.ST.uiController.detailedUIInfoUIElements[0].SetActive(false);
        Tracker.ST.partyController.imagesToDisplay.Clear();
        // The joystick comes back, following the saved joystickUse setting, only outside books,
        // combat and camping.
        if (!Tracker.ST.uiController.bookController.gameObject.activeSelf && !SceneController.sceneController.inCombat && !Tracker.ST.toggleLight.camping)
        {
            Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
        }

        Tracker.ST.playerController.upClickDamper = 2;

        // The button lineup is restored only when no combat, covering menu, shop, service or
        // dialogue is active.
        if (!SceneController.sceneController.inCombat && !Tracker.ST.uiController.screenIsCoveredByMenu && !Tracker.ST.uiController.shopping && !Tracker.ST.uiController.servicing && !Tracker.ST.uiController.talking)
        {
            Tracker.ST.uiController.SetButtonLineup(true);
        }
        // Closing a plaque that has a townsfolk name counts toward the ACH_TALK_TO_ALL_GUARDS
        // tally.
        if (plaqueOpen && currentPlaque.townsfolkName != "")
        {
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_GUARDS").CheckTally();
        }
        plaqueOpen = false;
        if (!Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse)
        {
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter.SetActive(false);
        }
        print("Resetting Buttons from AlertController");
        // An automatic tooltip consumes its flag instead of resetting the highlight buttons,
        // matching OpenAlert's skip of SetAlertButtons.
        if (Tracker.ST.gameVariables.autoTooltip)
        {
            Tracker.ST.gameVariables.autoTooltip = false;
        }
        else
        {
            Tracker.ST.database.ResetHighlightButtons();
        }
        
        // In dialogue the word buttons are rebuilt and the highlighter returns to the last clicked
        // word, unless that was GiveItemButton, then resized to its target.
        if (Tracker.ST.uiController.talking)
        {
            Tracker.ST.uiController.bookController.DialogueButtonSetup(true);
            if (Tracker.ST.uiController.bookController.lastWordClicked && Tracker.ST.uiController.bookController.lastWordClicked.name != "GiveItemButton")
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.bookController.lastWordClicked;
            }
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
    }

    /// <summary>
    /// Closes first, so the alert state is reset before the callback named by yesInvoker is passed,
    /// with zero delay, to the invoker.
    /// </summary>
    public void YesButton()
    {
        ClickCycle();
        Tracker.ST.invoker.Invoke(yesInvoker, 0);
    }



    /// <summary>
    /// Points the UI joystick at the alert button list and targets its first entry, which therefore
    /// must exist. The highlighter is shown only for controller or WASD input, and is hidden when
    /// that first button is inactive.
    /// </summary>
    public void SetAlertButtons()
    {
        print("Setting Alert Highlight Buttons");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.alertButtons;
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        print("Tracker.ST.buttonHighlighter.myTarget: " + Tracker.ST.buttonHighlighter.myTarget.name);

        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            { 
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        if (!Tracker.ST.uiJoystickController.objectsList[0].activeSelf)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        }

        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }
}
