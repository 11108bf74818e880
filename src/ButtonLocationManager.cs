/*
 * Lays out the game's UI at startup and manages the on-screen thumbsticks. Start runs a fixed
 * pass: on wide screens it copies reference positions onto buttons, then runs the Apple-only panel
 * and button moves (which need an aspect ratio above 1.7), shifts the upper-left buttons and
 * applies the always-matched pairs. It then either applies the simpler-UI layout or resets the
 * day/night rotation values. Most moves either copy a world position from a reference object at
 * the same list or child index, or add an offset in design units scaled by canvasScale * dpiValue
 * * windowAdjustment. The thumbstick methods keep a pair of dummy sticks in step with the live
 * joysticks on uiController and save positions, sizes, opacity and dynamic mode in PlayerPrefs;
 * SetNewThumbstickPos copies the dummy positions onto the live sticks and saves them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ButtonLocationManager : MonoBehaviour
{
	[Header("THUMBSTICK BUTTONS")]
	public GameObject thumbStickOptions, thumbStickDisplay;
	public Button resetThumbsticksButton;
    /// <summary>
    /// Editable copies of the two sticks. SetNewThumbstickPos copies their positions onto the live
    /// joysticks. The right dummy's size is on its child 0, which mirrors child 2 of iaJoyStick.
    /// </summary>
    public GameObject leftDummyThumbstick, rightDummyThumbstick;
    /// <summary>
    /// The two starting positions and the starting scales are the defaults that
    /// ResetThumbstickPositions restores. leftThumbstickPos and rightThumbstickPos are filled by
    /// SetInitialThumbstickPos.
    /// </summary>
    public Vector3 leftThumbstickPos, rightThumbstickPos, startingLeftThumbstickPos,startingRightThumbstickPos,
        startingLeftThumbstickScale, startingRightThumbstickScale;
	/// <summary>
	/// SetDynamicThumbsticks forces this slider to 0.5 when dynamic mode turns on.
	/// </summary>
	public Slider thumbstickOpacitySlider;
    public Button dynamicThumbsticksButton;
	/// <summary>
	/// fakeDynamicJoystickSquare is shown only while dynamic mode is on and thumbStickDisplay is
	/// active.
	/// </summary>
	public GameObject fakeDynamicJoystickSquare, fakeTop, fakeRight;
    /// <summary>
    /// Mirrors the "DynamicThumbsticks" PlayerPrefs value and is set in SetDynamicThumbsticks.
    /// While it is true, ResetThumbstickPositions leaves the left stick where it is.
    /// </summary>
    public bool useDynamicThumbstick;


    [Header("DYNAMIC THUMBSTICK OPTIONS")]
    public bool didPress;
    public bool didMoveWhilePressed;

    [Header("UI OPTIONS")]
    public List<Transform> leftUIManagementButtonOrig;
	public List<Transform> leftUIManagementButtons;
    public List<Vector3> leftUIManagementButtonLocs;
    /// <summary>
    /// Each entry of originalButtonLocations is moved onto the entry of newButtonLocations at the
    /// same index, so newButtonLocations needs at least as many entries.
    /// </summary>
    public List<Transform> originalButtonLocations, newButtonLocations;

    /// <summary>
    /// Each panel's children take the positions of the children at the same index in its iOS
    /// counterpart, so each counterpart needs at least as many children.
    /// </summary>
    public Transform skillsPanel, iOSSkillsPanel, selectAbilityButton, iOSSelectAbilityButton, skillsBackButton,iOSSkillsBackButton;
    public Transform recipePanel1, iOSRecipePanel1, recipePanel2, iOSRecipePanel2;
    public Transform monsterStatsPanel, iOSmonsterStatsPanel;


    [Header("SHOP BUTTONS")]
    public List<Vector3> leftUIManagemenstButtonLocs;
    /// <summary>
    /// Each destination takes the position of the source at the same index.
    /// </summary>
    public List<GameObject> matchAlwaysSource,matchAlwaysDestination;

    /// <summary>
    /// simplerUIDisbale needs at least three entries, because DisableSimplerUIElements also moves
    /// and reskins element 2.
    /// </summary>
    public List<Image> simplerUIDisbale, simplerUIEnable;
    /// <summary>
    /// ShrinkUI appends the uiController button lists to the entries set in the inspector, then
    /// scales everything in the list.
    /// </summary>
    public List<GameObject> uiShrink;
    public Sprite altenateRightPanel;

    public Sprite widerScrollBG, regularBG, widerBG;
    public List<Image> swapBG;

    /// <summary>
    /// Before moving these objects, Start records their anchored positions in locsFromMenu, in list
    /// order.
    /// </summary>
    public List<GameObject> gatherLocsFromMenu, gatherLocsFromMenuMoveTo;
    public List<Vector3> locsFromMenu;

    /// <summary>
    /// Paired by index with loadingImages, which needs at least as many entries.
    /// </summary>
    public List<Image> loadingScreenSwaps;
    public List<Sprite> loadingImages;

    public Transform combatQuickSlotHolder;




    /// <summary>
    /// The order matters: the Apple moves and ShiftTopLeftButtons run before the simpler-UI pass,
    /// so MoveOtherUIElements adds its offsets on top of positions that have already been shifted.
    /// </summary>
    void Start()
	{
        // Only on screens wider than 1.8:1 (for example 19.5:9 ≈ 2.17, but not 16:9 ≈ 1.78) are
        // the management buttons snapped to their reference positions.
        if (Tracker.ST.cameraController.aspectRatio > 1.8f)
        {
            for (int i = 0; i < leftUIManagementButtonOrig.Count; i++)
            {
                leftUIManagementButtons[i].transform.position = leftUIManagementButtonOrig[i].transform.position;
            }
        }

        // Each of these returns at once unless database.onApple is set and the aspect ratio is
        // above 1.7.
        ReplaceShopInfoButtonsForIOS();
        ReplaceOtherButtonsForIOS();
        ReplaceRecipePanelForIOS();
        ReplaceMonsterStatsPanelForIOS();

        ShiftTopLeftButtons();
        RunAlwaysMatching();

        if (Tracker.ST.settingsController.simplerUI)
        {
            ToggleUIElements();
        }          
        else
        {
            // Without the simpler UI, each rotation controller goes back to fixer 18 and scaler 1.
            // This matches what MoveOtherUIElements would compute for a moon distance of 18, since
            // 18 / 18 = 1.
            for (int i = 0; i < Tracker.ST.dayNightController.rotationControllers.Count; i++)
            {
                Tracker.ST.dayNightController.rotationControllers[i].fixer = 18;
                Tracker.ST.dayNightController.rotationControllers[i].moonstoneScaler = 1;
                Tracker.ST.dayNightController.rotationControllers[i].percentToDist = 1;
            }
        }

        // The anchored positions are captured before the next loop moves the objects, so
        // locsFromMenu holds the layout as it was set up in the editor.
        for (int i = 0; i < gatherLocsFromMenu.Count; i++)
        {
            locsFromMenu.Add(gatherLocsFromMenu[i].GetComponent<RectTransform>().anchoredPosition);
        }

        // This loop works through the instance held in Tracker.ST.buttonLocManager. Each object
        // takes the position of the MoveTo entry at its index.
        for (int i = 0; i < Tracker.ST.buttonLocManager.gatherLocsFromMenu.Count; i++)
        {
            Tracker.ST.buttonLocManager.gatherLocsFromMenu[i].transform.position = Tracker.ST.buttonLocManager.gatherLocsFromMenuMoveTo[i].transform.position;
        }

        for (int i = 0; i < swapBG.Count; i++)
        {
            swapBG[i].sprite = widerBG;
        }
    }


    /// <summary>
    /// The order matters: elements are hidden and shown first, then ShrinkUI scales and nudges
    /// them, and MoveOtherUIElements then places them relative to the shrunken layout.
    /// </summary>
    public void ToggleUIElements()
    {
        DisableSimplerUIElements();
        EnableSimplerUIElements();
        ShrinkUI();
        MoveOtherUIElements();
        SwapLoadingImages();
    }

    public void SwapLoadingImages()
    {
        for (int i = 0; i < loadingScreenSwaps.Count; i++)
        {
            loadingScreenSwaps[i].sprite = loadingImages[i];
        }
    }

    public void DisableSimplerUIElements()
    {
        for (int i = 0; i < simplerUIDisbale.Count; i++)
        {
            simplerUIDisbale[i].enabled = false;
        }
        // Element 2 moves two places earlier among its siblings, so it draws earlier than before,
        // and it takes the alternate right-panel sprite.
        simplerUIDisbale[2].transform.SetSiblingIndex(simplerUIDisbale[2].transform.GetSiblingIndex() - 2);
        simplerUIDisbale[2].sprite = altenateRightPanel;
    }

    public void EnableSimplerUIElements()
    {
        for (int i = 0; i < simplerUIEnable.Count; i++)
        {
            simplerUIEnable[i].enabled = true;
        }
    }

    public void ShrinkUI()
    {
        UIController ui = Tracker.ST.uiController;
        // upperLeftButtons[1] is pivoted on its top-right corner so that scaling keeps that corner
        // in place. It is pivoted back to its center at the end of the method.
        Tracker.ST.buttonHighlighter.SetPivot(Tracker.ST.uiController.upperLeftButtons[1].GetComponent<RectTransform>(), new Vector2(1, 1));
        Tracker.ST.buttonHighlighter.SetPivot(Tracker.ST.uiController.gridButton.GetComponent<RectTransform>(), new Vector2(0.5f, 0.5f));

        uiShrink.AddRange(Tracker.ST.uiController.upperLeftButtons);
        uiShrink.AddRange(Tracker.ST.uiController.buttonLineUp);
        uiShrink.AddRange(Tracker.ST.uiController.statsLineUp);
        uiShrink.Add(Tracker.ST.uiController.tooltipButton.gameObject);
        uiShrink.Add(Tracker.ST.uiController.combatTooltipButton.gameObject);
        // Every object in the list is scaled to 0.85 of its current size.
        for (int i = 0; i < uiShrink.Count; i++)
        {
            uiShrink[i].transform.localScale *= .85f;
        }

        Tracker.ST.dayNightController.sunDialImage.gameObject.transform.localScale *= 0.85f;

        // The x offsets, in design units, work out to statsLineUp[0] −30, [6] −20, [1] −15, [2]
        // −10 and [3] −5. Each is multiplied by canvasScale, dpiValue and windowAdjustment, so
        // statsLineUp needs at least seven entries.
        float xMod = 25;
        Tracker.ST.uiController.statsLineUp[0].transform.position += new Vector3((-xMod - 5) * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        xMod -= 5;
        Tracker.ST.uiController.statsLineUp[6].transform.position += new Vector3(-xMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        xMod -= 5;
        Tracker.ST.uiController.statsLineUp[1].transform.position += new Vector3(-xMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        xMod -= 5;
        Tracker.ST.uiController.statsLineUp[2].transform.position += new Vector3(-xMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        xMod -= 5;
        Tracker.ST.uiController.statsLineUp[3].transform.position += new Vector3(-xMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);


        Tracker.ST.buttonHighlighter.SetPivot(Tracker.ST.uiController.upperLeftButtons[1].GetComponent<RectTransform>(), new Vector2(0.5f, 0.5f));
    }

    public void MoveOtherUIElements()
    {
        UIController ui = Tracker.ST.uiController;

        // The sundial is placed at the x of ui_SlotPlace_1, at the y of the first button in
        // buttonLineUp and at z 1, then lowered by 35 design units.
        Tracker.ST.dayNightController.sunDialImage.gameObject.transform.position = new Vector3(Tracker.ST.uiController.ui_SlotPlace_1.transform.position.x, 
            Tracker.ST.uiController.buttonLineUp[0].transform.position.y, 1);
        Tracker.ST.dayNightController.sunDialImage.gameObject.transform.position += new Vector3(0, -35, 0) * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment;

        // For each rotation controller, the rotater image is moved onto the sundial first, and
        // only then is its anchoredPosition taken as the rotation axis. Taking the axis before the
        // move would leave a stale pivot.
        for (int index = 0; index < Tracker.ST.dayNightController.rotationControllers.Count; index++)
        {
            Tracker.ST.dayNightController.rotationControllers[index].rotaterObject.transform.localScale = ui.scaleFixer;
            Tracker.ST.dayNightController.rotationControllers[index].rotaterImagePos.gameObject.transform.position = Tracker.ST.dayNightController.sunDialImage.transform.position;
            Tracker.ST.dayNightController.rotationControllers[index].rotaterRotationAxis = Tracker.ST.dayNightController.rotationControllers[index].rotaterImagePos.anchoredPosition;

            // When the y component of scaleFixer has a magnitude above 1, the controller's own
            // scale goes back to one, so the scaling is carried only by the rotater object.
            if (Mathf.Abs(Tracker.ST.uiController.scaleFixer[1]) > 1)
            {
                Tracker.ST.dayNightController.rotationControllers[index].transform.localScale = Vector3.one;
            }
        }

        float yValueMod = 2;
        float xValueMod = 6;
        // The x offset starts at 6 and drops by 3 per button, so the buttons move 6, 3, 0, −3…
        // units right, and each also moves 1 unit up. Together with the later subtractions of 6, 4
        // and 2, the net x change is +4 for button 0, −1 for button 1 and −6 for button 2.
        for (int i = 0; i < ui.upperLeftButtons.Count; i++)
        {
            ui.upperLeftButtons[i].transform.position += new Vector3(xValueMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment * 1, 0);
            xValueMod -= 3;
        }

        // Both the button row and the stats row drop by 2 design units.
        for (int i = 0; i < ui.buttonLineUp.Count; i++)
        {
            ui.buttonLineUp[i].transform.position += new Vector3(0, -yValueMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0);
        }
        for (int i = 0; i < ui.statsLineUp.Count; i++)
        {
            ui.statsLineUp[i].transform.position += new Vector3(0, -yValueMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0);
        }

        ui.tooltipButton.transform.position += new Vector3(12 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment * 1, 0);
        ui.gridButton.transform.position += new Vector3(-2 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 4 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0);

        ui.combatSummonButton.transform.position += new Vector3(4 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        // The combat tooltip takes the tooltip button's position after that button has been moved,
        // so the two stay on top of each other.
        ui.combatTooltipButton.transform.position = ui.tooltipButton.transform.position;

        // This needs at least three upper-left buttons.
        ui.upperLeftButtons[2].transform.position -= new Vector3(6 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        ui.upperLeftButtons[1].transform.position -= new Vector3(4 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        ui.upperLeftButtons[0].transform.position -= new Vector3(2 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);

        // The x gap between the first two children of sundialSunImagePos is divided by canvasScale
        // times dpiValue to turn it from a world-space distance back into canvas units.
        Tracker.ST.dayNightController.sunDialDistance = ((Tracker.ST.dayNightController.sundialSunImagePos.transform.transform.GetChild(0).transform.position.x - Tracker.ST.dayNightController.sundialSunImagePos.transform.transform.GetChild(1).transform.position.x) / (Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue));

        // Both children are fetched before either one is reparented. Moving child 0 out first
        // would make the second one child 0, so GetChild(1) would then return a different object.
        RectTransform rect2 = Tracker.ST.dayNightController.sunDialImage.transform.GetChild(0).GetComponent<RectTransform>();
        RectTransform rect3 = Tracker.ST.dayNightController.sunDialImage.transform.GetChild(1).GetComponent<RectTransform>();
        rect2.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        rect3.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        // After reparenting, the anchored positions are relative to the main canvas. Their x
        // difference gives the distance between the moons.
        Tracker.ST.dayNightController.distanceToMoons = Mathf.Abs(rect2.anchoredPosition.x - rect3.anchoredPosition.x);
        // Each controller takes fixer = distance and moonstoneScaler = distance / 18. For example,
        // a distance of 36 gives a scaler of 2.
        for (int rotater = 0; rotater < Tracker.ST.dayNightController.rotationControllers.Count; rotater++)
        {
            Tracker.ST.dayNightController.rotationControllers[rotater].fixer = (Tracker.ST.dayNightController.distanceToMoons);
            Tracker.ST.dayNightController.rotationControllers[rotater].moonstoneScaler = (Tracker.ST.dayNightController.distanceToMoons) / 18;
        }
    }


    /// <summary>
    /// Destination entries take the world position of the source entry at the same index, so the
    /// destination list needs at least as many entries.
    /// </summary>
    public void RunAlwaysMatching()
    {
        for (int i = 0; i < matchAlwaysSource.Count; i++)
        {
            matchAlwaysDestination[i].transform.position = matchAlwaysSource[i].transform.position;
        }
    }


    public void ShiftTopLeftButtons()
    {
        // Runs only on Apple devices, and there it runs at every aspect ratio.
        if (!Tracker.ST.database.onApple) return;

        UIController ui = Tracker.ST.uiController;
        // The offsets are 18, 13, 8, 3, −2… design units, one per button in list order.
        float xMod = 18;
        for (int i = 0; i < ui.upperLeftButtons.Count; i++)
        {
            ui.upperLeftButtons[i].transform.position += new Vector3(xMod * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
            xMod -= 5;
        }

        ui.tooltipButton.transform.position += new Vector3(28 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        ui.combatTooltipButton.transform.position += new Vector3(28 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);

        ui.combatSummonButton.transform.position += new Vector3(18 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
        ui.gridButton.transform.position += new Vector3(8 * ui.canvasScale * Tracker.ST.settingsController.dpiValue * ui.windowAdjustment, 0, 0);
    }

    public void ReplaceShopInfoButtonsForIOS()
    {
        if (!Tracker.ST.database.onApple || Tracker.ST.cameraController.aspectRatio <= 1.7f) return;

        // The children of child 0 take the positions of the children at the same index in child 1,
        // so child 1 needs at least as many children.
        Transform parent = Tracker.ST.uiController.shopItemInfoHolder.transform.GetChild(0);
        Transform originalParent = Tracker.ST.uiController.shopItemInfoHolder.transform.GetChild(1);
        for (int i = 0; i < parent.childCount; i++)
        {
            parent.GetChild(i).transform.position = originalParent.GetChild(i).transform.position;
        }
    }

    public void ReplaceOtherButtonsForIOS()
    {
        if (!Tracker.ST.database.onApple || Tracker.ST.cameraController.aspectRatio <= 1.7f) return;
        for (int i = 0; i < originalButtonLocations.Count; i++)
        {
            originalButtonLocations[i].transform.position = newButtonLocations[i].transform.position;
        }
    }

    /// <summary>
    /// Moves three groups: the panel, the back button and the select-ability button. Each child is
    /// matched by index to the same child in its iOS counterpart.
    /// </summary>
    public void ReplaceSkillsPanelForIOS()
    {
        if (!Tracker.ST.database.onApple || Tracker.ST.cameraController.aspectRatio <= 1.7f) return;

        for (int i = 0; i < skillsPanel.childCount; i++)
        {
            skillsPanel.GetChild(i).transform.position = iOSSkillsPanel.GetChild(i).transform.position;
        }
        
        for (int i = 0; i < skillsBackButton.childCount; i++)
        {
            skillsBackButton.GetChild(i).transform.position = iOSSkillsBackButton.GetChild(i).transform.position;
        }

        for (int i = 0; i < selectAbilityButton.childCount; i++)
        {
            selectAbilityButton.GetChild(i).transform.position = iOSSelectAbilityButton.GetChild(i).transform.position;
        }
    }
    public void ReplaceMonsterStatsPanelForIOS()
    {
        if (!Tracker.ST.database.onApple || Tracker.ST.cameraController.aspectRatio <= 1.7f) return;
       
        for (int i = 0; i < monsterStatsPanel.childCount; i++)
        {
            monsterStatsPanel.GetChild(i).transform.position = iOSmonsterStatsPanel.GetChild(i).transform.position;
        }                
    }

    public void ReplaceRecipePanelForIOS()
    {
        if (!Tracker.ST.database.onApple || Tracker.ST.cameraController.aspectRatio <= 1.7f) return;

        // The loops stop at childCount − 1, so the last child keeps its place. With five children,
        // only indices 0 to 3 are moved.
        for (int i = 0; i < recipePanel1.childCount - 1; i++)
        {
            recipePanel1.GetChild(i).transform.position = iOSRecipePanel1.GetChild(i).transform.position;
        }        

        for (int i = 0; i < recipePanel2.childCount - 1; i++)
        {
            recipePanel2.GetChild(i).transform.position = iOSRecipePanel2.GetChild(i).transform.position;
        }
    }


    /// <summary>
    /// A saved position is applied only when its X key exists. PlayerPrefs.GetFloat returns 0 for a
    /// missing Y key. The cached positions at the end are filled either way.
    /// </summary>
    public void SetInitialThumbstickPos()
    {
        if (PlayerPrefs.HasKey("LeftThumbStickX"))
        {
            // fakeHandle is detached to the main canvas while the joystick moves, so it stays
            // where it is on screen. It is then parented back under the joystick.
            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);

            Tracker.ST.uiController.fixedJoystick.transform.position = new Vector3(PlayerPrefs.GetFloat("LeftThumbStickX"), PlayerPrefs.GetFloat("LeftThumbStickY"), 0);            
            leftDummyThumbstick.transform.position = Tracker.ST.uiController.fixedJoystick.transform.position;

            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.fixedJoystick.transform);
            print("Setting left thumbstick");
        }
        if (PlayerPrefs.HasKey("RightThumbStickX"))
        {
            Tracker.ST.uiController.iaJoyStick.transform.position = new Vector3(PlayerPrefs.GetFloat("RightThumbStickX"), PlayerPrefs.GetFloat("RightThumbStickY"), 0);           
            rightDummyThumbstick.transform.position = Tracker.ST.uiController.iaJoyStick.transform.position;
            print("Setting right thumbstick");
        }        
        leftThumbstickPos = Tracker.ST.uiController.fixedJoystick.transform.position;
        rightThumbstickPos = Tracker.ST.uiController.iaJoyStick.transform.position;        

    }

    /// <summary>
    /// Copies the dummy sticks onto the live ones and saves the live positions. The interaction
    /// joystick's button disc also moves onto the right dummy.
    /// </summary>
    public void SetNewThumbstickPos()
    {
        print("Setting new thumbstick POS");
        Tracker.ST.uiController.fixedJoystick.transform.position = leftDummyThumbstick.transform.position;
        Tracker.ST.uiController.iaJoyStick.transform.position = rightDummyThumbstick.transform.position;
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.transform.position = rightDummyThumbstick.transform.position;

        PlayerPrefs.SetFloat("LeftThumbStickX", Tracker.ST.uiController.fixedJoystick.transform.position.x);
        PlayerPrefs.SetFloat("LeftThumbStickY", Tracker.ST.uiController.fixedJoystick.transform.position.y);

        PlayerPrefs.SetFloat("RightThumbStickX", Tracker.ST.uiController.iaJoyStick.transform.position.x);
        PlayerPrefs.SetFloat("RightThumbStickY", Tracker.ST.uiController.iaJoyStick.transform.position.y);
        PlayerPrefs.Save();
    }
    public void ResetThumbstickPositions()
    {
        // In dynamic mode, SetDynamicThumbsticks places the left stick, so a reset leaves its
        // position alone. The right stick is always reset.
        if (!useDynamicThumbstick)
        {
            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
            Tracker.ST.uiController.fixedJoystick.transform.position = startingLeftThumbstickPos;
            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.fixedJoystick.transform);
            leftDummyThumbstick.transform.position = Tracker.ST.uiController.fixedJoystick.transform.position;
        }       

        Tracker.ST.uiController.iaJoyStick.transform.position = startingRightThumbstickPos;
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.transform.position = startingRightThumbstickPos;
        rightDummyThumbstick.transform.position = Tracker.ST.uiController.iaJoyStick.transform.position;

        // The size modifiers go back to 1 alongside the starting scales. The Save inside
        // SetNewThumbstickPos writes these values to disk too.
        PlayerPrefs.SetFloat("LeftThumbStickSizeMod", 1f);
        Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        Tracker.ST.uiController.fixedJoystick.transform.localScale = startingLeftThumbstickScale;
        Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.fixedJoystick.transform);
        leftDummyThumbstick.transform.localScale = Tracker.ST.uiController.fixedJoystick.transform.localScale;

        PlayerPrefs.SetFloat("RightThumbStickSizeMod", 1f);
        // The right stick's size is on child 2 of iaJoyStick, and the right dummy mirrors it on
        // its child 0.
        Tracker.ST.uiController.iaJoyStick.transform.GetChild(2).localScale = startingRightThumbstickScale;
        rightDummyThumbstick.transform.GetChild(0).localScale = Tracker.ST.uiController.iaJoyStick.transform.GetChild(2).transform.localScale;       

        SetNewThumbstickPos();
    }

    /// <summary>
    /// Reads the stored modifier, which is 0 if it was never saved, adds the change and clamps the
    /// result to 0.25–3. For example, 2.9 + 0.25 gives 3.0, and 0 + 0.1 gives 0.25. The handle is
    /// detached while the joystick is rescaled so that its own size does not change.
    /// </summary>
    public void ChangeLeftThumbstickSize(float amountToChange)
    {
        float currentAmt = PlayerPrefs.GetFloat("LeftThumbStickSizeMod");
        print("currentAmt: " + currentAmt.ToString());
        print("amountToChange: " + amountToChange.ToString());
        currentAmt += amountToChange;
        currentAmt = Mathf.Clamp(currentAmt, .25f, 3.0f);
        leftDummyThumbstick.transform.localScale = new Vector3(currentAmt, currentAmt, 1);
        PlayerPrefs.SetFloat("LeftThumbStickSizeMod", currentAmt);
        Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        Tracker.ST.uiController.fixedJoystick.transform.localScale = leftDummyThumbstick.transform.localScale;
        Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.fixedJoystick.transform);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Uses the same clamped arithmetic as the left stick. No handle detach is needed here because
    /// only child 2 is rescaled.
    /// </summary>
    public void ChangeRightThumbstickSize(float amountToChange)
    {
        float currentAmt = PlayerPrefs.GetFloat("RightThumbStickSizeMod");
        print("currentAmt: " + currentAmt.ToString());
        print("amountToChange: " + amountToChange.ToString());
        currentAmt += amountToChange;
        currentAmt = Mathf.Clamp(currentAmt, .25f, 3.0f);
        rightDummyThumbstick.transform.GetChild(0).localScale = new Vector3(currentAmt, currentAmt, 1);
        PlayerPrefs.SetFloat("RightThumbStickSizeMod", currentAmt);
        Tracker.ST.uiController.iaJoyStick.transform.GetChild(2).transform.localScale = rightDummyThumbstick.transform.GetChild(0).localScale;
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Tints the dummy and live stick images white, with the slider value as alpha, and saves it as
    /// "ThumbstickOpacity".
    /// </summary>
    public void ChangeThumbstickOpacity(Slider thisSlider)
    {
        leftDummyThumbstick.GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);
        leftDummyThumbstick.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);
        rightDummyThumbstick.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);

        Tracker.ST.uiController.fixedJoystick.GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);
        Tracker.ST.uiController.fixedJoystick.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);
        Tracker.ST.uiController.iaJoyStick.transform.GetChild(2).GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);

        Tracker.ST.uiController.iaJoyStick.transform.GetChild(2).GetComponent<Image>().color = new Color(1, 1, 1, thisSlider.value);
        PlayerPrefs.SetFloat("ThumbstickOpacity", thisSlider.value);
        PlayerPrefs.Save();
    }

    public void ToggleDynamicThumbsticks()
    {
        // Mathf.Abs(v − 1) turns 0 into 1 and 1 into 0. A missing key reads as 0, so the first
        // toggle turns dynamic mode on.
        int dynamicEnabled = PlayerPrefs.GetInt("DynamicThumbsticks");
        PlayerPrefs.SetInt("DynamicThumbsticks", Mathf.Abs(dynamicEnabled - 1));
        SetDynamicThumbsticks();
    }

    public void SetDynamicThumbsticks()
    {
        // The check mark image is child 1 of the dynamic-thumbsticks button.
        Image checkBox = dynamicThumbsticksButton.transform.GetChild(1).GetComponent<Image>();

        if (PlayerPrefs.GetInt("DynamicThumbsticks") == 0)
        {
            checkBox.sprite = Tracker.ST.uiController.uncheckedMark;
            useDynamicThumbstick = false;
        }
        else
        {
            checkBox.sprite = Tracker.ST.uiController.checkedMark;
            useDynamicThumbstick = true;
        }
        Tracker.ST.uiController.fixedJoystick.fakeHandle.SetActive(useDynamicThumbstick);
        // The square is hidden first and then shown again only when the thumbstick display is open
        // and dynamic mode is on.
        fakeDynamicJoystickSquare.SetActive(false);

        if (thumbStickDisplay.gameObject.activeSelf)
        {
            fakeDynamicJoystickSquare.SetActive(useDynamicThumbstick);
        }

        // Turning dynamic mode on sets the joystick alpha to 0 and the opacity slider to 0.5. It
        // then puts the left stick at x = Screen.width / 8, using integer division (for example,
        // 1920 gives 240), at the handle's height, and saves the layout through
        // SetNewThumbstickPos.
        if (useDynamicThumbstick)
        {
            Tracker.ST.uiController.JoystickToggleVisibility(useDynamicThumbstick);
            Tracker.ST.uiController.JoystickToggleAlpha(0);
            thumbstickOpacitySlider.value = 0.5f;
            ChangeThumbstickOpacity(thumbstickOpacitySlider);
            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
            Tracker.ST.uiController.fixedJoystick.transform.position = new Vector3(Screen.width / 8, Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.position.y,0);            
            leftDummyThumbstick.transform.position = new Vector3(Screen.width / 8, Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.position.y, 0);            
            Tracker.ST.uiController.fixedJoystick.fakeHandle.transform.SetParent(Tracker.ST.uiController.fixedJoystick.transform);

            SetNewThumbstickPos();
        }

    }

    /// <summary>
    /// Replaces the joystick controller's object list with the thumbstick buttons and targets the
    /// first one, so thumbStickButtons must not be empty.
    /// </summary>
    public void SetThumbstickContollerButtons()
    {
        Tracker.ST.uiJoystickController.SetWindowState("Thumbsticks");

        print("Setting Thumbstick Controller Buttons");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.thumbStickButtons);
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.thumbStickButtons[0];

        // The highlighter is shown only when a controller or WASD input is in use and a target is
        // set. AdaptToObjectSize runs in every case.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
           
                if (Tracker.ST.buttonHighlighter.myTarget) Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
          
        }     
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }


}
