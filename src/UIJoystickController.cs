/*
 * Turns gamepad, keyboard-arrow and emulated-mouse input into UI navigation, combat-grid cursor
 * movement, radial-menu choices and drag operations, all shown through one on-screen highlighter.
 * The Gamepad* callbacks write button edges and axis values into Tracker.ST.keyMapperController.
 * Update reads them once per frame through a long chain of sections, most of which end with an
 * early return once they act. LateUpdate then clears the one-frame pressed and released slots.
 * Directional input is merged into hAxis and yAxis, and atRestLastFrame, computed at the end of
 * each Update, limits a held stick to one step per push. Menu steps go through MoveInMenus,
 * TrimList and FindNearestDirectional over objectsList, while the radial menu is opened by
 * ActivateRadialOutside or ActivateRadialCombat, steered inside Update and fired by
 * ExecuteRadialAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.EventSystems;

/// <summary>
/// Each keyMapperController button field used here is a three-slot bool array. Slot 0 is true in
/// the frame the button was performed, slot 1 while it is held, and slot 2 in the frame it was
/// released. The Gamepad* callbacks below fill the slots and LateUpdate clears slots 0 and 2.
/// </summary>
public class UIJoystickController : MonoBehaviour
{
    /// <summary>
    /// The highlighter this component moves; its myTarget is the object a south press executes.
    /// Update and the helpers use this field and Tracker.ST.buttonHighlighter side by side.
    /// </summary>
    public ButtonHighlighter buttonHighlighter;
    /// <summary>
    /// Candidates for menu navigation. TrimList drops destroyed entries and returns them sorted by
    /// distance from the highlighter, and CycleDropDown replaces the list with dropdown items.
    /// Update treats an empty list as the case where stick cycling may drive dropdowns, characters
    /// or inventory tabs instead.
    /// </summary>
    public List<GameObject> objectsList = new List<GameObject>();
    /// <summary>
    /// Set by name through SetWindowState and copied each frame into the windowState string.
    /// </summary>
    public enum WindowState : int { Intro, MainMenu, Preferences, Credits, SaveLoad, CharacterCreate, Settings, None, Ignore, Dialogue, Inventory, Camping, Input, Traits, Respec, Controls, Rebind, Thumbsticks }
    /// <summary>
    /// Captured once in Start and used only for rumble. A pad connected after Start is therefore
    /// not shaken, and a null value makes ShakeGamePad return without doing anything.
    /// </summary>
    public Gamepad thisGamePad;
    public List<ShowKeyController> showKeys;
    /// <summary>
    /// Unscaled seconds that select has been held. At 0.25 or more the key hints appear, and a
    /// release below 0.25 opens the map instead.
    /// </summary>
    public float selectTimer;
    /// <summary>
    /// Layer mask containing only the UI layer, filled in Start.
    /// </summary>
    public int uiMask = 0;

    /// <summary>
    /// True when all six stick and d-pad axes were under 0.5 at the end of the previous Update.
    /// Most navigation branches require it, so a held stick moves one step per push. Several
    /// branches also clear it after acting, so the same frame cannot step twice.
    /// </summary>
    public bool atRestLastFrame;
    /// <summary>
    /// True while any direction key (mapped or arrow) is down after having produced a step. It
    /// keeps the stick from overriding keyboard input and is cleared at the end of Update once all
    /// eight direction keys are up.
    /// </summary>
    public bool usedWASD;
    /// <summary>
    /// Per-key latches: each is set when its key yields a step and cleared at the end of Update
    /// once both the mapped key and its arrow are up, so holding a key gives a single step.
    /// Example: left held for ten frames sets hAxis to -1 only on the first frame.
    /// </summary>
    public bool usedW;
    public bool usedA;
    public bool usedS;
    public bool usedD;
    /// <summary>
    /// Set when a d-pad axis reaches 0.5 and cleared when both d-pad axes drop below it.
    /// FindNearestDirectional reads it to honour the ButtonTile ignoreDPad flags.
    /// </summary>
    public bool usingDPad;

    /// <summary>
    /// While true, Update stops after the radial section each frame and, outside combat, holds
    /// Time.timeScale at 0.
    /// </summary>
    public bool radialOpen;
    public bool radialOpenLastFrame;
    /// <summary>
    /// Stick angle recorded while the player walks with the radial open; reset to -1 once
    /// radialDelay runs out.
    /// </summary>
    public float lastLockAngle;
    /// <summary>
    /// Window in unscaled seconds, set to 0.2 after a held angle has stopped the walk, during which
    /// that same angle is ignored.
    /// </summary>
    public float radialDelay;
    /// <summary>
    /// Grace time, set to 0.25 on each sector choice and on radial open, before the radial
    /// highlighter returns to the centre sprite once the sticks are released.
    /// </summary>
    public float movingUnderRadial;
    /// <summary>
    /// Loop counter in MoveInMenus: it starts at 5 and grows by 55, so the search there runs at
    /// most twice.
    /// </summary>
    public float useAngle;
    /// <summary>
    /// Player slot that CycleCharacter highlights while a spell is being cast.
    /// </summary>
    public GameObject topBarSelected;

    /// <summary>
    /// selectButtonDown is set on a select press and cleared on its release. startButtonDown is set
    /// when start ran the escape action and cleared on the start release.
    /// </summary>
    public bool selectButtonDown;
    public bool startButtonDown;
    /// <summary>
    /// Recomputed each Update: true when any of the lore, search or action dropdowns has more than
    /// one child.
    /// </summary>
    public bool dropDownOpen;
    public WindowState m_WindowState;
    public string windowState = "";

    /// <summary>
    /// True only while a stick or d-pad axis is past 0.5 and west is held; it gates the
    /// west-modified cycling sections in Update.
    /// </summary>
    public bool buttonDownCycle;
    /// <summary>
    /// Armed by a south press on a target outside combat, or in the inventory or formation view;
    /// cleared on the south release. A stick push while armed starts a drag through
    /// SetObjectToDrag.
    /// </summary>
    public bool dragObjectCheck;
    /// <summary>
    /// While true, Update moves the newest entry of draggedObjects to the highlighter every frame,
    /// and a south release drops it.
    /// </summary>
    public bool nowDragging;

    /// <summary>
    /// Set by the first SwapCharacters call that starts dragging a party slot. A north release then
    /// drops the dragged character and clears the flag.
    /// </summary>
    public bool movingCharacter;
    /// <summary>
    /// Index into partyMembers and ui_playerSlots of the slot a moving character hovers over; it
    /// wraps at both ends.
    /// </summary>
    public int charDragIndex = 0;

    /// <summary>
    /// When true, the next north release that would open the inventory or drop a character is
    /// swallowed, and the flag is cleared.
    /// </summary>
    public bool tempStopButtons;

    /// <summary>
    /// Combined direction for this frame, rebuilt from zero each Update. Keys give exactly -1 or 1,
    /// and stick and d-pad values are copied only at a magnitude of at least 0.5. Each axis is
    /// therefore either 0 or at least 0.5 in size.
    /// </summary>
    public float hAxis;
    public float yAxis;

    public bool usedWithA;
    public bool usedWithW;
    public bool usedWithS;
    public bool usedWithD;

    public bool showingKeys;
    /// <summary>
    /// Set to 10 on every frame a direction key is in use and counted down in unscaled seconds.
    /// CheckForControllerActivity hides the cursor and resets menu buttons only once it has reached
    /// 0.
    /// </summary>
    public float usedKeyboardTimer;

    /// <summary>
    /// Trigger latch: set when a trigger press acts and cleared only when both trigger values read
    /// exactly 0, so one squeeze gives one action.
    /// </summary>
    public bool usedTabs;
    /// <summary>
    /// World position saved from combatCycler.controllerPosXY when the combat bar is entered;
    /// leaving the bar puts the highlighter back over it.
    /// </summary>
    public Vector3 oldComabtPos;

    public bool buttonAClickDelay;
    /// <summary>
    /// Records that joystick button 9 sent a synthesised left-down, so its release still sends
    /// left-up even if the cursor was hidden in between.
    /// </summary>
    public bool alternateMouseDown;
    /// <summary>
    /// Time.timeScale saved before the controls overlay pauses the game; restored when start is
    /// released.
    /// </summary>
    public float viewControlsOldTime = 1f;

    /// <summary>
    /// Set after a skip turn or delay turn. It blocks the select combat-bar toggle until all four
    /// face buttons are up.
    /// </summary>
    public bool lockoutXYAB;
    /// <summary>
    /// While still positive after its countdown, Update returns before reading any input other than
    /// the timers.
    /// </summary>
    public float fullLockout;
    /// <summary>
    /// Reset to 5 whenever a direction key is down and counted down in unscaled seconds.
    /// </summary>
    public float wasdCountdown;
    /// <summary>
    /// Defers the south-press execution to the release when a drop stash is open. A stick push that
    /// starts a drag cancels it.
    /// </summary>
    public bool selectOnUp;
    /// <summary>
    /// Reference point for FindNearestButton and KeepUpWithScrollingHorizontal.
    /// </summary>
    public Vector2 startScrollPos = Vector2.zero;
    public bool showingAllKeys;
    public Transform topScrollBarrier, botScrollBarrier;

    /// <summary>
    /// Accepts only exact enum member names. Enum.IsDefined with a string is case-sensitive, so
    /// "Inventory" switches the state, while "inventory" or an unknown name leaves it unchanged.
    /// </summary>
    public void SetWindowState(string windowName)
    {
        if (!Enum.IsDefined(typeof(WindowState), windowName))
        {
            return;
        }

        m_WindowState = (WindowState)Enum.Parse(typeof(WindowState), windowName);
    }

    void Start()
    {
        // Gamepad.current is null when no pad is connected, which leaves rumble disabled.
        thisGamePad = Gamepad.current;
        uiMask = LayerMask.GetMask("UI");
    }

    /// <summary>
    /// Sections run in a fixed priority order and many end with return, so a later section only
    /// sees the frame when no earlier one acted. The end-of-frame bookkeeping (key latches,
    /// atRestLastFrame, drag release, lockout) is also skipped on those frames.
    /// </summary>
    void Update()
    {
        // While a key is being rebound nothing runs, not even the timers below.
        if (Tracker.ST.keyMapperController.assigningJoyKey || Tracker.ST.keyMapperController.assigningKeyboardKey)
        {
            return;
        }

        // These timers use unscaled time, so they keep running while the radial or the controls
        // overlay has set Time.timeScale to 0.
        wasdCountdown -= Time.unscaledDeltaTime;

        radialDelay -= Time.unscaledDeltaTime;
        // Once the delay has run out, the locked radial angle is forgotten.
        if (radialDelay <= 0f)
        {
            lastLockAngle = -1f;
        }

        // The lockout is checked after the other timers, so they still count down during it.
        fullLockout -= Time.unscaledDeltaTime;
        if (fullLockout > 0f)
        {
            return;
        }

        bool jusUsedMap = false;

        // Outside Android, joystick button 9 acts as the left mouse button while the cursor is
        // visible. jusUsedMap keeps the mouse-move check below from treating this frame as mouse
        // use.
        if (!Tracker.ST.database.onAndroid)
        {
            if (Input.GetKeyDown("joystick button 9") && Cursor.visible)
            {
                alternateMouseDown = true;
                MouseOperations.MouseEvent(MouseOperations.MouseEventFlags.LeftDown);
                jusUsedMap = true;
            }
            else if (Input.GetKeyUp("joystick button 9"))
            {
                if (Cursor.visible == true || alternateMouseDown == true)
                {
                    alternateMouseDown = false;
                    MouseOperations.MouseEvent(MouseOperations.MouseEventFlags.LeftUp);
                    jusUsedMap = true;
                }
            }
        }

        // During the intro, only the mouse emulation above runs.
        if (Tracker.ST.database.runningIntro)
        {
            return;
        }


        // With autoTooltip on, holding any face button advances an open alert on every frame it is
        // held.
        if (Tracker.ST.gameVariables.autoTooltip)
        {
            if (Tracker.ST.keyMapperController.gpadSouth[1] || Tracker.ST.keyMapperController.gpadEast[1] || Tracker.ST.keyMapperController.gpadWest[1] || Tracker.ST.keyMapperController.gpadNorth[1])
            {
                if (Tracker.ST.uiController.alertController.alertOpen)
                {
                    Tracker.ST.uiController.alertController.ClickCycle();
                }
            }
        }

        usedKeyboardTimer -= Time.unscaledDeltaTime;
        // Mouse movement switches the game out of controller mode, except inside the UI tutorial,
        // and brings the cursor back.
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            if (!jusUsedMap)
            {
                if (!SceneController.sceneController.inUITutorial)
                {
                    Tracker.ST.database.usingController = false;
                }

                if (!Cursor.visible)
                {
                    Cursor.visible = true;
                }
            }
        }

        // Keeps the newest dragged object under the highlighter; a destroyed last entry fails the
        // Unity null check and is skipped.
        if (nowDragging == true && Tracker.ST.gameVariables.draggedObjects.Count > 0 && Tracker.ST.gameVariables.draggedObjects[Tracker.ST.gameVariables.draggedObjects.Count - 1])
        {
            Tracker.ST.gameVariables.draggedObjects[Tracker.ST.gameVariables.draggedObjects.Count - 1].transform.position = Tracker.ST.buttonHighlighter.transform.position;
        }

        windowState = m_WindowState.ToString();
        dropDownOpen = (Tracker.ST.uiController.loreDropdown.transform.childCount > 1 || Tracker.ST.uiController.searchDropdown.transform.childCount > 1 || Tracker.ST.uiController.actionDropdown.transform.childCount > 1);

        #region MOVE
        #region W
        // Axes start each frame at zero. The key, stick and d-pad blocks below write them in that
        // order, and the stick is skipped while keys are in use, so the d-pad wins on the axis it
        // moves.
        hAxis = 0f;
        yAxis = 0f;

        if (!Tracker.ST.keyMapperController.gameObject.activeInHierarchy)
        {

            // For each direction key, the mapped key or its arrow must be down, the opposite
            // direction must be up (left plus right gives no step), and the latch must be clear.
            // While the on-screen keyboard is open the mapped key gives no step, but the arrow
            // still does. Up plus left sets both axes, giving a diagonal.
            if (!usedA)
            {
                if ((Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey(KeyCode.LeftArrow)))
                {
                    if (!Input.GetKey(Tracker.ST.keyMapperController.rightKey) && !Input.GetKey(KeyCode.RightArrow))
                    {
                        if (Tracker.ST.OSK.gameObject.activeInHierarchy && Input.GetKey(Tracker.ST.keyMapperController.leftKey))
                        {
                            print("");
                        }
                        else
                        {
                            //Move Left
                            usedA = true;
                            usedWASD = true;
                            Tracker.ST.database.usingWASD = true;
                            wasdCountdown = 5f;
                            hAxis = -1f;
                        }
                    }
                }
            }

            if (!usedW)
            {
                if ((Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey(KeyCode.UpArrow)))
                {
                    if (!Input.GetKey(Tracker.ST.keyMapperController.downKey) && !Input.GetKey(KeyCode.DownArrow))
                    {
                        if (Tracker.ST.OSK.gameObject.activeInHierarchy && Input.GetKey(Tracker.ST.keyMapperController.upKey))
                        {
                            print("");
                        }
                        else
                        {
                            //Move Up
                            usedW = true;
                            usedWASD = true;
                            Tracker.ST.database.usingWASD = true;
                            wasdCountdown = 5f;
                            yAxis = 1f;
                        }
                    }
                }
            }

            if (!usedS)
            {
                if ((Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey(KeyCode.DownArrow)))
                {
                    if (!Input.GetKey(Tracker.ST.keyMapperController.upKey) && !Input.GetKey(KeyCode.UpArrow))
                    {
                        if (Tracker.ST.OSK.gameObject.activeInHierarchy && Input.GetKey(Tracker.ST.keyMapperController.downKey))
                        {
                            print("");
                        }
                        else
                        {
                            //Move Down
                            usedS = true;
                            usedWASD = true;
                            Tracker.ST.database.usingWASD = true;
                            wasdCountdown = 5f;
                            yAxis = -1f;
                        }
                    }
                }
            }

            if (!usedD)
            {
                if ((Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey(KeyCode.RightArrow)))
                {
                    if (!Input.GetKey(Tracker.ST.keyMapperController.leftKey) && !Input.GetKey(KeyCode.LeftArrow))
                    {
                        if (Tracker.ST.OSK.gameObject.activeInHierarchy && Input.GetKey(Tracker.ST.keyMapperController.rightKey))
                        {
                            print("");
                        }
                        else
                        {
                            //Move Right
                            usedD = true;
                            usedWASD = true;
                            Tracker.ST.database.usingWASD = true;
                            wasdCountdown = 5f;
                            hAxis = 1f;
                        }
                    }
                }
            }
        }

        #endregion

        #region Move Joystick
        // Runs before the stick is merged, so controller mode can switch on from a stick push of
        // 0.15 that is too small to step.
        CheckForControllerActivity();

        // The stick is ignored while a direction key is in use. Each axis is copied past its own
        // 0.5 dead zone and keeps its magnitude, so 0.8 stays 0.8.
        if (!usedWASD)
        {
            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) >= 0.5f)
            {
                hAxis = Tracker.ST.keyMapperController.gpadHorizontal;
            }
            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) >= 0.5f)
            {
                yAxis = Tracker.ST.keyMapperController.gpadVertical;
            }
        }
        else
        {
            usedKeyboardTimer = 10f;
        }
        #endregion
        #region Move But
        // The d-pad is applied last and overrides both keys and stick on the axis it moves.
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadHorizontal) >= 0.5f)
        {
            usingDPad = true;
            hAxis = Tracker.ST.keyMapperController.gpadDPadHorizontal;
        }
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) >= 0.5f)
        {
            usingDPad = true;
            yAxis = Tracker.ST.keyMapperController.gpadDPadVertical;
        }

        //cycle all horizontal buttons
        if (Math.Abs(hAxis) > 0.5f || Math.Abs(yAxis) > 0.5f)
        {
            if (Tracker.ST.keyMapperController.gpadWest[1])
            {
                buttonDownCycle = true;
            }
            else
            {
                buttonDownCycle = false;
            }
        }
        else
        {
            buttonDownCycle = false;
        }
        #endregion
        #endregion

        #region Start
        // A start press takes the whole frame. On its own it runs the escape action unless
        // settings or the map are open. With select held it pauses the game and shows the controls
        // overlay page for the context: child 0 for exploring, 1 for the inventory, 2 for combat,
        // 3 for camping. Both paths return, and so does a press blocked by settings or the map.
        if (!radialOpen && Tracker.ST.keyMapperController.gpadStart[0])
        {
            if (!selectButtonDown)
            {
                if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf && !Tracker.ST.mapController.inMap)
                {
                    Tracker.ST.gameVariables.AttemptEscape2();
                    Tracker.ST.playerController.escPressed = false;
                    startButtonDown = true;
                    return;
                }
            }
            else
            {
                // Saved so the release below can restore whatever speed was running, such as a
                // combat speed.
                viewControlsOldTime = Time.timeScale;
                Time.timeScale = 0f;
                Tracker.ST.keyMapperController.joystickControlView.SetActive(true);
                Tracker.ST.keyMapperController.joystickControlView.transform.GetChild(0).gameObject.SetActive(!Tracker.ST.uiController.inventoryToggle && !SceneController.sceneController.inCombat && !Tracker.ST.toggleLight.camping);
                Tracker.ST.keyMapperController.joystickControlView.transform.GetChild(1).gameObject.SetActive(Tracker.ST.uiController.inventoryToggle);
                Tracker.ST.keyMapperController.joystickControlView.transform.GetChild(2).gameObject.SetActive(!Tracker.ST.uiController.inventoryToggle && SceneController.sceneController.inCombat);
                Tracker.ST.keyMapperController.joystickControlView.transform.GetChild(3).gameObject.SetActive(!Tracker.ST.uiController.inventoryToggle && !SceneController.sceneController.inCombat && Tracker.ST.toggleLight.camping);
            }
            return;
        }

        // A start release closes the overlay and restores the saved time scale. A release after
        // the plain escape action also reaches this check, but the overlay is inactive then, so
        // nothing is restored.
        if (Tracker.ST.keyMapperController.joystickControlView.activeSelf == true && Tracker.ST.keyMapperController.gpadStart[2])
        {
            Time.timeScale = viewControlsOldTime;
            Tracker.ST.keyMapperController.joystickControlView.SetActive(false);
        }

        // Holding select for 0.25 unscaled seconds shows the key hints; the release handled in
        // Select Start hides them.
        if (selectButtonDown == true)
        {
            selectTimer += Time.unscaledDeltaTime;
            if (selectTimer >= .25f)
            {
                ShowKeys(true, false);
            }
        }

        if (startButtonDown == true)
        {
            if (radialOpen == false)
            {
                if (Tracker.ST.keyMapperController.gpadStart[2])
                {
                    startButtonDown = false;
                }
            }
        }
        #endregion

        #region UpperBar
        if (!lockoutXYAB)
        {
            // In combat outside the inventory, a select release toggles between the combat bar
            // (combatState 1, outlines on) and WindowStates.Narrative. It requires a party
            // member's turn, no ability running, no round ending, no tutorial and no key hints
            // showing. Entering saves the cursor's grid position. Leaving clears the highlighter
            // target, puts it back over that position at combat size, shows it in controller or
            // keyboard mode and advances any open alert. The same release also reaches Select
            // Start below.
            if (SceneController.sceneController.inCombat == true && !Tracker.ST.uiController.inventoryToggle)
            {
                if (Tracker.ST.uiController.aMenuIsOpen == false || (Tracker.ST.uiController.alertController.longParchment.activeSelf))
                {
                    if (Tracker.ST.keyMapperController.gpadSelect[2])
                    {
                        print("999");
                        if (Tracker.ST.uiController.combatCycler.currentEntity && Tracker.ST.partyController.partyMembers.Contains(Tracker.ST.uiController.combatCycler.currentEntity) && Tracker.ST.uiController.combatCycler.combatAbilities.executingAbilityOrSpell == false && Tracker.ST.uiController.combatCycler.roundOverPreEmpt == false && !SceneController.sceneController.inTutorial && !showingKeys)
                        {
                            print("888");
                            if (Tracker.ST.buttonLists.combatState == WindowStates.Narrative)
                            {
                                Tracker.ST.buttonLists.combatState = 1;
                                Tracker.ST.uiController.combatCycler.SetCombatButtons();

                                Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(true);
                                Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(true);

                                oldComabtPos = Tracker.ST.uiController.combatCycler.controllerPosXY;
                            }
                            else
                            {
                                Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
                                Tracker.ST.uiController.ResetTurnOutliners();

                                Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
                                Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);

                                Tracker.ST.buttonHighlighter.myTarget = null;
                                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(oldComabtPos);
                                Tracker.ST.uiJoystickController.SetHighlighterCombatSize();

                                if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                                {
                                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                                }

                                if (Tracker.ST.uiController.alertController.alertOpen)
                                {
                                    Tracker.ST.uiController.alertController.ClickCycle();
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region B Buttons
        #region Select Start
        // A select press only records the hold (not while settings are open) and ends the frame.
        // On release, a press shorter than 0.25 seconds opens the map, and in every case the
        // timer, key hints and hold flag are reset.
        if (!radialOpen)
        {
            if (Tracker.ST.keyMapperController.gpadSelect[0])
            {
                if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf)
                {
                    selectButtonDown = true;
                }
                return;
            }
            else
            {
                if (selectButtonDown == true && radialOpen == false)
                {
                    if (Tracker.ST.keyMapperController.gpadSelect[2])
                    {
                        if (!Tracker.ST.uiController.settingsUIElements[0].activeSelf && selectTimer < 0.25f)
                        {
                            Tracker.ST.gameVariables.AttemptMap();
                        }

                        selectTimer = 0f;
                        ShowKeys(false, false);
                        selectButtonDown = false;
                    }
                }
            }
        }
        #endregion

        #region B_LB_And_RB
        // North held plus a fresh vertical stick step moves party slots through SwapCharacters,
        // outside menus, camping, dialogue, give-item, disarm and spell-list screens. Clamp(yAxis
        // * 1000, -1, 1) turns any sign into a unit step: yAxis 0.6 gives 600, clamped to 1, and
        // -0.7 gives -1.
        if (!radialOpen)
        {
            if (atRestLastFrame)
            {
                if (Tracker.ST.keyMapperController.gpadNorth[1])
                {
                    if (Mathf.Abs(yAxis) > 0.5f)
                    {
                        if (!Tracker.ST.uiController.disarmController.gameObject.activeSelf && !SceneController.sceneController.inMenu)
                        {
                            if (!Tracker.ST.uiController.giveItemUIElements[0].activeSelf && !Tracker.ST.toggleLight.camping && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && !Tracker.ST.uiController.talking)
                            {
                                SwapCharacters(Mathf.RoundToInt(Mathf.Clamp(yAxis * 1000f, -1f, 1f)));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Toggle Camp
        // A north release outside menus, dialogue and the key mapper works in one of two ways.
        // With no character being moved, it leaves the combat bar, resets the highlighter as the
        // select toggle does and opens the inventory through OpenInventory. While a character is
        // being moved, it drops it on the hovered slot. Either way the frame ends there, and both
        // need the inventory closed or a character being moved.
        if (!radialOpen)
        {
            if (Tracker.ST.keyMapperController.gpadNorth[2])
            {
                if (!Tracker.ST.uiController.combatCycler || (Tracker.ST.uiController.combatCycler && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt))
                {
                    if (!SceneController.sceneController.inMenu && !Tracker.ST.uiController.talking && !Tracker.ST.keyMapperController.transform.parent.gameObject.activeSelf)
                    {
                        if (!Tracker.ST.uiController.inventoryToggle || movingCharacter == true)
                        {
                            if (tempStopButtons == false)
                            {
                                if (movingCharacter == false)
                                {
                                    print("Test");
                                    // With a skill, ability or spell list open, clicking is
                                    // re-enabled before the inventory opens.
                                    if (Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount != 0)
                                    {
                                        SceneController.sceneController.disableAllClicking = false;
                                    }

                                    Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
                                    Tracker.ST.uiController.ResetTurnOutliners();

                                    Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
                                    Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);

                                    Tracker.ST.buttonHighlighter.myTarget = null;
                                    Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(oldComabtPos);
                                    Tracker.ST.uiJoystickController.SetHighlighterCombatSize();

                                    if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                                    {
                                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                                    }

                                    if (Tracker.ST.uiController.alertController.alertOpen)
                                    {
                                        Tracker.ST.uiController.alertController.ClickCycle();
                                    }

                                    // Sprite 0 is the menu-style highlighter; sprite 1 is the
                                    // combat-grid one used elsewhere.
                                    if (OpenInventory())
                                    {
                                        buttonHighlighter.myImage.sprite = buttonHighlighter.mySprites[0];
                                    }
                                }
                                else
                                {
                                    //Drop Person in slot
                                    print("Dropping Char In Slot");
                                    // Dropping simulates a mouse-up on the slot that
                                    // SwapCharacters picked up (itemToSwap1); in formation mode no
                                    // drag object is used here. Outside the inventory and
                                    // formation views, the highlighter is then hidden if it sits
                                    // on a player slot.
                                    DragObject dragObject = null;
                                    if (!Tracker.ST.uiController.formationToggle)
                                    {
                                        dragObject = Tracker.ST.uiController.itemToSwap1.GetComponent<DragObject>();
                                        if (dragObject && movingCharacter == true)
                                        {
                                            EventSystem.current.SetSelectedGameObject(dragObject.gameObject);
                                            dragObject.SimulateOnMouseUp();
                                            movingCharacter = false;

                                            if (!Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.formationToggle)
                                            {
                                                for (int x = 0; x < Tracker.ST.uiController.ui_playerSlots.Count; x++)
                                                {
                                                    if (buttonHighlighter.myTarget == Tracker.ST.uiController.ui_playerSlots[x])
                                                    {
                                                        buttonHighlighter.myTarget = null;
                                                        buttonHighlighter.gameObject.SetActive(false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }

                    // Reached on a north release that did not act above, including one swallowed
                    // by tempStopButtons, so a set flag blocks exactly one release.
                    tempStopButtons = false;
                }
            }
        }
        #endregion
        #endregion

        #region Cycle Directions w Trigger or DPad

        #region Choices & Menus Up Down
        // West held plus a fresh vertical step, with no navigation list or with the inventory
        // open: in the inventory it cycles the shown character, and with a dropdown open it steps
        // through the dropdown. Outside combat, or in the inventory, the frame ends here. In
        // combat it falls through, so the entity cycling below also sees the step.
        if (buttonDownCycle == true && atRestLastFrame == true && Mathf.Abs(hAxis) < 0.5f && Mathf.Abs(yAxis) > 0.5f)
        {
            if (Tracker.ST.uiJoystickController.objectsList.Count == 0 || Tracker.ST.uiController.inventoryToggle)
            {
                if (!Tracker.ST.keyMapperController.gpadSouth[1] && !Tracker.ST.mapController.inMap)
                {
                    print("Right Joystick");
                    atRestLastFrame = false;
                    if (dropDownOpen == false)
                    {
                        if (Tracker.ST.uiController.inventoryToggle)
                        {
                            // Clamping yAxis * 1000 gives the step's sign as ±1; CycleCharacter
                            // subtracts it, so pushing up moves to the previous party index.
                            CycleCharacter(Mathf.RoundToInt(Mathf.Clamp(yAxis * 1000f, -1f, 1f)));
                        }
                    }
                    else
                    {
                        CycleDropDown();
                    }

                    if (!SceneController.sceneController.inCombat || Tracker.ST.uiController.inventoryToggle)
                        return;
                }
            }
        }
        #endregion

        #region SelectTop Bar
        // West held plus a fresh step during an active combat round, with no spell list or binary
        // choice, cycles combat entities in that direction. Components under 0.1 become 0 and the
        // rest are scaled by 1000, so (0.9, 0) becomes (900, 0).
        if (atRestLastFrame)
        {
            if (Mathf.Abs(hAxis) > 0.5f || Mathf.Abs(yAxis) > 0.5f)
            {
                if (Tracker.ST.keyMapperController.gpadWest[1])
                {
                    //If we're in combat...
                    print("trying to cycle entities");
                    if (SceneController.sceneController.inCombat == true && !Tracker.ST.uiController.inventoryToggle && Tracker.ST.uiController.combatCycler.roundBegun == true && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0)
                    {
                        if (!Tracker.ST.binaryChoiceController.gameObject.activeSelf)
                        {
                            print("Cycle Entities");

                            float directionX = hAxis;
                            float directionY = yAxis;
                            if (directionX != 0 || directionY != 0)
                            {
                                if (Mathf.Abs(directionX) < 0.1f)
                                {
                                    directionX = Mathf.RoundToInt(directionX);
                                }
                                if (Mathf.Abs(directionY) < 0.1f)
                                {
                                    directionY = Mathf.RoundToInt(directionY);
                                }
                            }

                            Tracker.ST.uiController.combatCycler.CycleEntities(new Vector3(directionX * 1000f, directionY * 1000f, 0f));
                            SetHighlighterCombatSize();
                            if (!Tracker.ST.uiController.screenIsCoveredByMenu && !Tracker.ST.uiController.aMenuIsOpen && !Tracker.ST.uiController.inventoryToggle)
                            {
                                Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[1];
                                Tracker.ST.buttonHighlighter.transform.localScale = Vector3.one;
                            }
                            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
        #endregion

        #region SelectRight Cycle Menus
        // West held plus a fresh horizontal step, with the right stick centred, switches the
        // inventory tab by the step's sign. The frame ends even when an open dropdown blocked the
        // switch, and outside the inventory CycleInventoryTab does nothing.
        if (buttonDownCycle == true && atRestLastFrame == true && Mathf.Abs(hAxis) > 0.5f && Mathf.Abs(yAxis) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) < 0.5f)
        {
            if (Tracker.ST.uiJoystickController.objectsList.Count == 0 || Tracker.ST.uiController.inventoryToggle)
            {
                if (!Tracker.ST.mapController.inMap)
                {
                    atRestLastFrame = false;
                    if (dropDownOpen == false)
                    {
                        CycleInventoryTab(Mathf.RoundToInt(Mathf.Clamp(hAxis * 1000f, -1f, 1f)));
                    }

                    print("returning");
                    return;
                }
            }
        }
        #endregion

        #region Inventory Tabs
        // Trigger squeezes past 0.25 in the inventory step through tabs once per squeeze: left
        // passes -1 and right passes 1. The frame ends even when a duplicate dialog blocked the
        // step, and the latch is not set in that case.
        if (!usedTabs && Tracker.ST.uiController.inventoryToggle && Tracker.ST.keyMapperController.gpadLTriggerValue > 0.25f && !Tracker.ST.uiController.talking)
        {
            if (!Tracker.ST.uiController.duplicateOpen)
            {
                usedTabs = true;
                CycleInventoryTab(-1);
                //prevents every frame counting
            }
            return;
        }
        else if (!usedTabs && Tracker.ST.uiController.inventoryToggle && Tracker.ST.keyMapperController.gpadRTriggerValue > 0.25f && !Tracker.ST.uiController.talking)
        {
            if (!Tracker.ST.uiController.duplicateOpen)
            {
                usedTabs = true;
                CycleInventoryTab(1);
                //prevents every frame counting
            }
            return;
        }
        #endregion
        #region Dropdown Open
        // With an open dropdown and no navigation list, any d-pad vertical value or a stick push
        // of 0.5 steps through the dropdown and ends the frame.
        if (atRestLastFrame)
        {
            if (Tracker.ST.keyMapperController.gpadDPadVertical != 0 || Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) >= 0.5f)
            {
                if (Tracker.ST.uiJoystickController.objectsList.Count == 0 && dropDownOpen)
                {
                    atRestLastFrame = false;
                    CycleDropDown();

                    print("VERT2: " + Tracker.ST.keyMapperController.gpadDPadVertical.ToString());
                    return;
                }
            }
        }
        #endregion

        #region Horizontal Tabs
        // A horizontal d-pad push with an open dropdown is consumed: it only clears the rest
        // state, logs and ends the frame.
        if (atRestLastFrame)
        {
            if (Tracker.ST.keyMapperController.gpadDPadHorizontal != 0 && Tracker.ST.uiJoystickController.objectsList.Count == 0 && dropDownOpen)
            {
                atRestLastFrame = false;

                print("VERT: " + Tracker.ST.keyMapperController.gpadDPadHorizontal.ToString());
                return;
            }
        }
        #endregion
        #endregion

        #region Prepped Drag
        // A stick push after a south press on the selected item turns that press into a drag.
        if (dragObjectCheck == true && atRestLastFrame == true && Tracker.ST.uiController.isDragging == false)
        {
            if (Mathf.Abs(hAxis) > 0.5f || Mathf.Abs(yAxis) > 0.5f)
            {
                SetObjectToDrag();
            }
        }
        #endregion

        #region Radial
        // The frozen time scale is re-applied on every frame the radial is open outside combat.
        if (radialOpen)
        {
            if (!SceneController.sceneController.inCombat)
            {
                Time.timeScale = 0f;
            }
        }

        // The radial can only open or be steered with no map, menu, floating menu, large location
        // or character-select menu, spell list, camp screen or text input on screen, and with
        // clicking enabled.
        if (!Tracker.ST.mapController.inMap)
        {
            if (!Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse)
            {
                if (!Tracker.ST.uiController.aMenuIsOpen && !Tracker.ST.uiController.aFloatingMenuIsOpen && (Tracker.ST.uiController.locationSelectMenu.transform.childCount < 4) && Tracker.ST.uiController.charSelectMenu.transform.childCount < 5 && !SceneController.sceneController.disableAllClicking && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && !Tracker.ST.toggleLight.camping && !Tracker.ST.uiController.inputController.gameObject.activeSelf)
                {
                    if (radialOpen == false)
                    {
                        // A shoulder press outside combat closes the dropdowns and key hints and
                        // opens the exploration radial; the frame then ends.
                        if (Tracker.ST.keyMapperController.gpadLShoulder[0] || Tracker.ST.keyMapperController.gpadRShoulder[0])
                        {
                            if (!SceneController.sceneController.inCombat)
                            {
                                movingUnderRadial = .25f;
                                print("BUTTON 5 DOWN");

                                //Close Dropdowns
                                Tracker.ST.uiController.actionDropdown.Hide();
                                Tracker.ST.uiController.searchDropdown.Hide();
                                Tracker.ST.uiController.loreDropdown.Hide();

                                selectTimer = 0f;
                                ShowKeys(false, false);
                                selectButtonDown = false;

                                ActivateRadialOutside(true);

                                radialOpenLastFrame = radialOpen;
                                return;
                            }
                        }
                    }

                    if (radialOpen == false)
                    {
                        // In combat, a shoulder press opens the combat radial unless the round is
                        // ending; the key hints are left as they are.
                        if (Tracker.ST.keyMapperController.gpadLShoulder[0] || Tracker.ST.keyMapperController.gpadRShoulder[0])
                        {
                            if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.roundOverPreEmpt)
                            {
                                movingUnderRadial = .25f;
                                print("BUTTON 5 DOWN");

                                //Close Dropdowns
                                Tracker.ST.uiController.actionDropdown.Hide();
                                Tracker.ST.uiController.searchDropdown.Hide();
                                Tracker.ST.uiController.loreDropdown.Hide();

                                ActivateRadialCombat(true);

                                radialOpenLastFrame = radialOpen;
                                return;
                            }
                        }
                    }

                    if (radialOpen)
                    {
                        // While a stick is pushed past 0.5 with a shoulder held, its angle picks a
                        // sector. Atan2(x, y) measures clockwise from up: left stick up gives 0,
                        // right 90, down 180 and left -90. The right stick's vertical enters
                        // negated, so pushing it up gives 180. The right stick takes precedence
                        // when both are pushed.
                        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) > 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyHorizontal) > 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) > 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) > 0.5f)
                        {
                            float heldAngle = 9999f;
                            if (Tracker.ST.keyMapperController.gpadLShoulder[1] || Tracker.ST.keyMapperController.gpadRShoulder[1])
                            {
                                if (Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyHorizontal) > 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) > 0.5f)
                                {
                                    heldAngle = Mathf.Atan2(Tracker.ST.keyMapperController.gpadRJoyHorizontal, -Tracker.ST.keyMapperController.gpadRJoyVertical) * Mathf.Rad2Deg;
                                    if (Tracker.ST.playerController.currentlyMoving)
                                    {
                                        lastLockAngle = Mathf.Atan2(Tracker.ST.keyMapperController.gpadRJoyHorizontal, -Tracker.ST.keyMapperController.gpadRJoyVertical) * Mathf.Rad2Deg;
                                    }
                                }
                                else if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) > 0.5f || Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) > 0.5f)
                                {
                                    heldAngle = Mathf.Atan2(Tracker.ST.keyMapperController.gpadHorizontal, Tracker.ST.keyMapperController.gpadVertical) * Mathf.Rad2Deg;
                                    if (Tracker.ST.playerController.currentlyMoving)
                                    {
                                        lastLockAngle = Mathf.Atan2(Tracker.ST.keyMapperController.gpadHorizontal, Tracker.ST.keyMapperController.gpadVertical) * Mathf.Rad2Deg;
                                    }
                                }

                                // If the player is walking, lastLockAngle was just set to this
                                // same value, so this branch fires. The angle is dropped, the walk
                                // stops, the on-screen joystick resets, and the same angle stays
                                // ignored for 0.2 seconds. Any other angle clears the lock.
                                if (lastLockAngle == heldAngle && Tracker.ST.playerController.currentlyMoving)
                                {
                                    heldAngle = 9999f;
                                    radialDelay = 0.2f;

                                    Tracker.ST.playerController.currentlyMoving = false;
                                    Tracker.ST.uiController.fixedJoystick.ResetJoystick();
                                }
                                else if (lastLockAngle == heldAngle && radialDelay > 0f)
                                {
                                    heldAngle = 9999f;
                                }
                                else
                                {
                                    lastLockAngle = -1f;
                                    radialDelay = 0f;
                                }
                            }

                            print("L: " + lastLockAngle.ToString());
                            print("A: " + heldAngle.ToString());

                            if (heldAngle != 9999f)
                            {
                                // Snaps to the nearest of eight 45-degree sectors: 100 / 45 = 2.22
                                // rounds to 2, giving 90, and -100 gives -90. The highlighter
                                // rotates by the negated angle, and its sector sprite marks that a
                                // choice is made.
                                heldAngle = Mathf.RoundToInt(heldAngle / (45f));
                                heldAngle = heldAngle * 45;

                                Tracker.ST.radialControllerOutside.highlighter.sprite = Tracker.ST.radialControllerOutside.radialWheel8Highlighter;
                                Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, -heldAngle);

                                movingUnderRadial = .25f;
                            }
                            else if (movingUnderRadial <= 0)
                            {
                                Tracker.ST.radialControllerOutside.highlighter.sprite = Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter;
                                Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                            }
                        }
                        else if (Tracker.ST.keyMapperController.gpadHorizontal == 0 && Tracker.ST.keyMapperController.gpadVertical == 0 && Tracker.ST.keyMapperController.gpadRJoyHorizontal == 0 && Tracker.ST.keyMapperController.gpadRJoyVertical == 0)
                        {
                            // With every axis exactly zero, the 0.25-second grace counts down
                            // before the highlighter returns to the centre. A flicked stick that
                            // is released keeps its sector long enough for the shoulder release.
                            print("ZOom");
                            movingUnderRadial -= Time.unscaledDeltaTime;
                            if(movingUnderRadial <= 0)
                            {
                                Tracker.ST.radialControllerOutside.highlighter.sprite = Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter;
                                Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                            }
                        }
                    }

                    if (radialOpen == true)
                    {
                        // A shoulder release fires the chosen sector. With the centre sprite
                        // showing, it instead closes whichever radial matches the combat state.
                        // Both paths end the frame.
                        if (Tracker.ST.keyMapperController.gpadLShoulder[2] || Tracker.ST.keyMapperController.gpadRShoulder[2])
                        {
                            print("BUTTON 5 UP");
                            if (Tracker.ST.radialControllerOutside.highlighter.sprite != Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter)
                            {
                                print("DO");
                                ExecuteRadialAction();
                                return;
                            }
                            else
                            {
                                print("DO2");
                                if (SceneController.sceneController.inCombat)
                                {

                                    ActivateRadialCombat(false);
                                }
                                else
                                {

                                    ActivateRadialOutside(false);
                                }
                                Tracker.ST.uiController.fixedJoystick.ResetJoystick();
                                return;
                            }
                        }
                    }

                    if (radialOpen == true)
                    {
                        // West or south pressed while a sector is chosen also fires it.
                        if (Tracker.ST.keyMapperController.gpadWest[0] || Tracker.ST.keyMapperController.gpadSouth[0])
                        {
                            if (Tracker.ST.radialControllerOutside.highlighter.sprite != Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter)
                            {
                                print("BUTTON 2");
                                ExecuteRadialAction();
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        // Nothing below runs while the radial is open.
        radialOpenLastFrame = radialOpen;
        if (radialOpen)
        {
            return;
        }

        // Counted down here in scaled time, unlike inside the radial.
        movingUnderRadial -= Time.deltaTime;

        #region Use Buttons Y Top Bar
        // Without east held, a right trigger squeeze in combat submits movementDisplay child 3.
        // Outside combat, with no menu covering the screen and the action dropdown shown, it
        // pauses the game, clears the old spell buttons and builds the spell list.
        if (!usedTabs && Tracker.ST.keyMapperController.gpadRTriggerValue > 0.25f && !Tracker.ST.keyMapperController.gpadEast[1] && !Tracker.ST.uiController.inputController.gameObject.activeSelf && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && !Tracker.ST.mapController.inMap)
        {
            usedTabs = true;
            if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.testing)
            {
                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.movementDisplay.transform.GetChild(3).gameObject);
                ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                return;
            }
            else
            {
                if (Tracker.ST.uiController.aFloatingMenuIsOpen || Tracker.ST.uiController.aMenuIsOpen || Tracker.ST.uiController.screenIsCoveredByMenu || SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated)
                {
                    return;
                }

                if (!Tracker.ST.uiController.actionDropdown.gameObject.activeSelf)
                {
                    return;
                }

                Time.timeScale = 0f;
                print("Use Spell");
                foreach (Transform child in Tracker.ST.uiController.skillAbilitySpellButtonHolder)
                {
                    Destroy(child.gameObject);
                }

                Tracker.ST.uiController.GenerateSpellsAbilitiesList("Spells");
                return;
            }
        }
        else if (!usedTabs && Tracker.ST.keyMapperController.gpadLTriggerValue > 0.25f && !Tracker.ST.keyMapperController.gpadEast[1])
        {
            // A left trigger squeeze in combat submits movementDisplay child 2; outside combat it
            // only sets the latch.
            usedTabs = true;
            if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.combatCycler.testing)
            {
                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.movementDisplay.transform.GetChild(2).gameObject);
                ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                return;
            }
        }

        // East held plus the right trigger skips the turn, and plus the left trigger delays it.
        // Both set lockoutXYAB, so the face buttons held for the combo cannot toggle the combat
        // bar until they are released.
        if (Tracker.ST.keyMapperController.gpadEast[1])
        {
            if (!usedTabs && Tracker.ST.keyMapperController.gpadRTriggerValue > 0.25f)
            {
                usedTabs = true;
                if (SceneController.sceneController.inCombat)
                {
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.skipTurnButton.gameObject);
                    ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

                    lockoutXYAB = true;
                    return;
                }
            }
            else if (!usedTabs && Tracker.ST.keyMapperController.gpadLTriggerValue > 0.25f)
            {
                usedTabs = true;
                if (SceneController.sceneController.inCombat)
                {
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.delayTurnButton.gameObject);
                    ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

                    lockoutXYAB = true;
                    return;
                }
            }
        }
        #endregion

        //HAndles Initial Movement in Menu
        if (atRestLastFrame && (hAxis != 0 || yAxis != 0) && (!SceneController.sceneController.inCombat || Tracker.ST.binaryChoiceController.gameObject.activeSelf || Tracker.ST.uiController.screenIsCoveredByMenu || Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount > 0 || Tracker.ST.uiController.charSelectMenu.transform.childCount > 4 || Tracker.ST.buttonLists.combatState == 1))
        {
            // A fresh step moves through menus when outside combat, or when combat is showing a
            // menu, a binary choice, a spell list, a large character-select menu or the combat
            // bar. Otherwise the step may move the combat-grid cursor below.
            MoveInMenus();
        }
        else if (!radialOpen)
        {
            // The grid cursor moves on a fresh step, or on any frame a direction key gives a step.
            // It only moves during an active round with no menu, spell list, choice dialog or west
            // modifier.
            if (atRestLastFrame || usedWASD)
            {
                if (hAxis != 0 || yAxis != 0)
                {

                    //INITIALIZE MOVEMENT
                    if (SceneController.sceneController.inCombat && !Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.screenIsCoveredByMenu && Tracker.ST.uiController.combatCycler.roundBegun == true && Tracker.ST.uiController.combatCycler.roundOverPreEmpt == false && !Tracker.ST.keyMapperController.gpadWest[1] && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount == 0 && !Tracker.ST.binaryChoiceController.gameObject.activeSelf && Tracker.ST.uiController.charSelectMenu.transform.childCount <= 4)
                    {
                        //border for screen

                        float directionX = hAxis;
                        float directionY = yAxis;

                        print("Combat move");

                        //CHeck if in XY
                        Vector3 localPos = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, buttonHighlighter.transform.position);

                        // The highlighter's world position is rounded to grid cells. The grid
                        // spans x from -7 to 6 and y from -3 to 3, and a cursor outside it
                        // restarts at the origin.
                        localPos = Vector3Int.RoundToInt(localPos);
                        if (localPos.x > 6 || localPos.x < -7f || localPos.y > 3f || localPos.y < -3f)
                        {
                            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(new Vector3(0, 0, 0));
                            localPos = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, buttonHighlighter.transform.position);
                            localPos = Vector3Int.RoundToInt(localPos);
                        }



                        print("localPos: " + localPos.ToString());

                        if (directionX != 0 || directionY != 0)
                        {
                            // hAxis and yAxis are 0 or at least 0.5 in size here, so the sub-0.1
                            // branches only ever see 0. RoundToInt then turns 0.8 into 1, while
                            // exactly 0.5 rounds to even, giving 0. Example: cell (2, -2) with
                            // hAxis 0.8 and yAxis 0 moves to (3, -2).
                            if (Mathf.Abs(directionX) < 0.1f)
                            {
                                directionX = Mathf.Clamp(Mathf.RoundToInt(directionX * 10000), 0, 1);
                            }
                            if (Mathf.Abs(directionY) < 0.1f)
                            {
                                directionY = Mathf.Clamp(Mathf.RoundToInt(directionY * 10000), 0, 1);
                            }

                            directionX = Mathf.RoundToInt(directionX);
                            directionY = Mathf.RoundToInt(directionY);


                            // The whole-cell step is written back, so later code this frame sees
                            // rounded axes.
                            hAxis = directionX;
                            yAxis = directionY;

                        }
                        Vector3 newPos = new Vector3(localPos.x + directionX, localPos.y + directionY, 0);
                        print("newPos: " + newPos.ToString());

                        // Clamping keeps the move inside the grid, so a push past an edge leaves
                        // the cursor on that edge.
                        newPos[0] = Mathf.Clamp(newPos[0], -7f, 6f);
                        newPos[1] = Mathf.Clamp(newPos[1], -3f, 3f);

                        buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(newPos);

                        // The grid cursor is 54 by 54, whatever the size of the previous target.
                        Tracker.ST.buttonHighlighter.thisRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 54f);
                        Tracker.ST.buttonHighlighter.thisRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 54f);

                        if (!Tracker.ST.uiController.screenIsCoveredByMenu)
                        {
                            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[1];
                            Tracker.ST.buttonHighlighter.transform.localScale = Vector3.one;
                        }
                        buttonHighlighter.gameObject.SetActive(true);
                    }
                }
            }
        }

        // End-of-frame key bookkeeping: usedWASD clears only when all eight direction keys are up.
        if (!Input.GetKey(Tracker.ST.keyMapperController.leftKey) && !Input.GetKey(Tracker.ST.keyMapperController.upKey) && !Input.GetKey(Tracker.ST.keyMapperController.downKey) && !Input.GetKey(Tracker.ST.keyMapperController.rightKey) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.RightArrow))
        {
            usedWASD = false;
        }
        else
        {
            wasdCountdown = 5f;
        }

        // Each latch reopens when both its mapped key and its arrow are up.
        if (!Input.GetKey(Tracker.ST.keyMapperController.leftKey) && !Input.GetKey(KeyCode.LeftArrow))
        {
            usedA = false;
        }
        if (!Input.GetKey(Tracker.ST.keyMapperController.upKey) && !Input.GetKey(KeyCode.UpArrow))
        {
            usedW = false;
        }
        if (!Input.GetKey(Tracker.ST.keyMapperController.downKey) && !Input.GetKey(KeyCode.DownArrow))
        {
            usedS = false;
        }
        if (!Input.GetKey(Tracker.ST.keyMapperController.rightKey) && !Input.GetKey(KeyCode.RightArrow))
        {
            usedD = false;
        }


        // usingDPad clears only when both d-pad axes are back under 0.5.
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadHorizontal) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) < 0.5f)
        {
            usingDPad = false;
        }
        #region Rest
        // Rest state for the next frame: all six axes under 0.5. A stick held past 0.5 keeps this
        // false, which blocks repeated steps until the stick returns.
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadHorizontal) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) < 0.5f && Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyHorizontal) < 0.5f)
        {
            atRestLastFrame = true;
        }
        else
        {
            atRestLastFrame = false;
        }
        #endregion

        #region Activate
        // Activation needs a visible highlighter, no key rebinding and no map.
        if (buttonHighlighter.gameObject.activeSelf && !Tracker.ST.keyMapperController.assigningJoyKey && !Tracker.ST.keyMapperController.assigningKeyboardKey && !Tracker.ST.mapController.inMap)
        {

            // A south press, or the skip key outside combat, executes the target at once. With a
            // drop stash open it only stores the target as currentlySelectedItem and executes on
            // release, so a stick push before the release can drag the item instead.
            if (Tracker.ST.keyMapperController.gpadSouth[0] || (Input.GetKeyDown(Tracker.ST.keyMapperController.skip) && !SceneController.sceneController.inCombat))
            {
                print("TO EXECUTE");
                if (buttonHighlighter.myTarget != null)
                {
                    print("EXECUTE");
                    if (Tracker.ST.uiController.stashIsOpen && Tracker.ST.uiController.currentStashC && Tracker.ST.uiController.currentStashC.dropStash == true)
                    {
                        selectOnUp = true;
                        Tracker.ST.uiController.currentlySelectedItem = buttonHighlighter.myTarget;
                        print("Potentially moving into Stash");
                    }
                    else
                    {
                        buttonHighlighter.ExecuteSelection();
                    }

                    // Arming dragObjectCheck lets the next stick push start a drag of the pressed
                    // item.
                    if (!SceneController.sceneController.inCombat || Tracker.ST.uiController.inventoryToggle || Tracker.ST.uiController.formationToggle)
                    {
                        dragObjectCheck = true;
                    }
                }

            }
        }

        // Once south is no longer held, a deferred execution runs if the highlighter still shows a
        // target, and the deferral is cleared either way.
        if (!Tracker.ST.keyMapperController.gpadSouth[1])
        {
            if (selectOnUp == true && buttonHighlighter.myTarget != null && buttonHighlighter.gameObject.activeSelf && !Tracker.ST.mapController.inMap)
            {
                print("EXECUTE");
                buttonHighlighter.ExecuteSelection();
            }

            selectOnUp = false;
        }

        // && binds tighter than ||, so the open-book check applies only to the skip key, not to a
        // south release. The release ends any controller drag by simulating a mouse-up on
        // currentlySelectedItem.
        if (Tracker.ST.keyMapperController.gpadSouth[2] || Input.GetKeyUp(Tracker.ST.keyMapperController.skip) && !Tracker.ST.uiController.bookController.gameObject.activeSelf)
        {
            StartCoroutine(EndAButtonDelay());
            dragObjectCheck = false;
            if (nowDragging)
            {
                nowDragging = false;

                DragObject dragObject = Tracker.ST.uiController.currentlySelectedItem.GetComponent<DragObject>();
                if (dragObject)
                {
                    dragObject.SimulateOnMouseUp();
                }
            }
        }

        // Both triggers must read exactly 0 before another trigger action can fire.
        if (Tracker.ST.keyMapperController.gpadLTriggerValue == 0 && Tracker.ST.keyMapperController.gpadRTriggerValue == 0)
        {
            usedTabs = false;
        }

        #endregion

        // With no face button held, the skip/delay lockout ends and so does the frame.
        if (!Tracker.ST.keyMapperController.gpadSouth[1] && !Tracker.ST.keyMapperController.gpadEast[1] && !Tracker.ST.keyMapperController.gpadWest[1] && !Tracker.ST.keyMapperController.gpadNorth[1])
        {
            lockoutXYAB = false;
            return;
        }

        // Reached only while a face button is held; the game is put into controller mode.
        if (Tracker.ST.keyMapperController.gpadSouth[1] || !Tracker.ST.keyMapperController.gpadEast[1] || !Tracker.ST.keyMapperController.gpadWest[1] || !Tracker.ST.keyMapperController.gpadNorth[1])
        {
            Tracker.ST.database.usingController = true;
        }
    }

    /// <summary>
    /// Returns the object the highlighter should move to for a direction whose components callers
    /// scale by 1000, or null. Explicit ButtonTile links on the current target are tried first.
    /// When no link matches, the method falls back to an angle-and-distance search over
    /// objectsList.
    /// </summary>
    public GameObject FindNearestDirectional(Vector3 direction)
    {
        if (buttonHighlighter.myTarget)
        {
            ButtonTile bt = buttonHighlighter.myTarget.GetComponent<ButtonTile>();
            if (bt)
            {
                // A tile marked ignoreHorz refuses any move with a horizontal part, and
                // ignoreAllDPad refuses every d-pad move. Both return null without trying the
                // search.
                if (bt.ignoreHorz && Mathf.Abs(direction[0]) >= 0.5f)
                {
                    return null;
                }
                if (bt.ignoreAllDPad && usingDPad)
                {
                    return null;
                }

                if (bt.gameObject.activeSelf && bt.gameObject.activeInHierarchy)
                {
                    // Links are tried in the order right, left, up, down, then the up, down, right
                    // and left alternates. Each is tried only for a mostly straight direction (the
                    // other component under 0.5) and only if the linked object is active. Example:
                    // (900, 0) takes rightButton, while a diagonal (700, 600) matches no link and
                    // goes to the search. Any active blocker in blockedByActive, or a matching
                    // ignoreDPad flag while on the d-pad, returns null.
                    if (direction.x > 0.5f && Mathf.Abs(direction.y) < 0.5f && bt.rightButton && bt.rightButton.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadRight && usingDPad)
                        {
                            return null;
                        }

                        return bt.rightButton.gameObject;
                    }
                    else if (direction.x < -0.5f && Mathf.Abs(direction.y) < 0.5f && bt.leftButton && bt.leftButton.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadLeft && usingDPad)
                        {
                            return null;
                        }

                        return bt.leftButton.gameObject;
                    }
                    else if (direction.y > 0.5f && Mathf.Abs(direction.x) < 0.5f && bt.upButton && bt.upButton.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadUp && usingDPad)
                        {
                            return null;
                        }

                        return bt.upButton.gameObject;
                    }
                    else if (direction.y < -0.5f && Mathf.Abs(direction.x) < 0.5f && bt.downButton && bt.downButton.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadDown && usingDPad)
                        {
                            return null;
                        }

                        return bt.downButton.gameObject;
                    }
                    else if (direction.y > 0.5f && Mathf.Abs(direction.x) < 0.5f && bt.upAlternate && bt.upAlternate.gameObject.activeInHierarchy)
                    {
                        // An alternate is reached only when the primary link in that direction is
                        // missing or inactive.
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadUp && usingDPad)
                        {
                            return null;
                        }

                        return bt.upAlternate.gameObject;
                    }
                    else if (direction.y < -0.5f && Mathf.Abs(direction.x) < 0.5f && bt.downAlternate && bt.downAlternate.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadDown && usingDPad)
                        {
                            return null;
                        }

                        return bt.downAlternate.gameObject;
                    }
                    else if (direction.x > 0.5f && Mathf.Abs(direction.y) < 0.5f && bt.rightAlternate && bt.rightAlternate.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadRight && usingDPad)
                        {
                            return null;
                        }

                        return bt.rightAlternate.gameObject;
                    }
                    else if (direction.x < -0.5f && Mathf.Abs(direction.y) < 0.5f && bt.leftAlternate && bt.leftAlternate.gameObject.activeInHierarchy)
                    {
                        for (int g = 0; g < bt.blockedByActive.Count; g++)
                        {
                            if (bt.blockedByActive[g].activeSelf)
                            {
                                return null;
                            }
                        }

                        if (bt.ignoreDPadLeft && usingDPad)
                        {
                            return null;
                        }

                        return bt.leftAlternate.gameObject;
                    }
                }
            }
        }

        // inAngle and forgiveness are parallel lists: each candidate inside the cone, and its
        // angle from the direction.
        List<GameObject> inAngle = new List<GameObject>();
        List<float> forgiveness = new List<float>();

        Vector3 posChecker = buttonHighlighter.transform.position;

        #region Search

        for (int i = 0; i < objectsList.Count; i++)
        {
            bool gameObjectFound = false;

            // Objects with no parent, or parented to EntityContainer, count as world entities and
            // are compared in world space. Everything else is UI, compared in screen space and
            // kept only when inside the camera's pixel rectangle widened by one pixel.
            if (objectsList[i].transform.parent == null || objectsList[i].transform.parent.name == "EntityContainer")
            {
                gameObjectFound = true;
                //pos of entity
                if (objectsList[i] == null)
                {
                    continue;
                }
                if (!objectsList[i].activeSelf)
                {
                    continue;
                }
            }
            else
            {
                if (objectsList[i] == null || !objectsList[i].activeInHierarchy)
                {
                    continue;
                }
            }


            // The current target, and objects whose names start with Fake or contain NullOption,
            // are never chosen.
            if (objectsList[i] != buttonHighlighter.myTarget && !objectsList[i].name.StartsWith("Fake") && !objectsList[i].name.Contains("NullOption"))
            {
                if (gameObjectFound == false && (0f <= objectsList[i].transform.position.x + 1f && Tracker.ST.cameraController.thisCamera.pixelWidth >= objectsList[i].transform.position.x - 1f && 0f <= objectsList[i].transform.position.y + 1f && Tracker.ST.cameraController.thisCamera.pixelHeight >= objectsList[i].transform.position.y - 1f) || gameObjectFound == true)
                {
                    posChecker = buttonHighlighter.transform.position;
                    if (gameObjectFound == true)
                    {
                        posChecker = GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, buttonHighlighter.transform.position);
                    }

                    // Vector2.Angle ignores z and returns 0 to 180 degrees. Candidates within 60
                    // degrees qualify, widened to 90 for names starting with >.
                    float angleChecker = Vector2.Angle(objectsList[i].transform.position - posChecker, direction);
                    int angleForgiveness = 60;

                    if (objectsList[i].name.StartsWith(">"))
                    {
                        angleForgiveness = 90;
                    }

                    if (angleChecker <= angleForgiveness)
                    {
                        inAngle.Add(objectsList[i]);
                        forgiveness.Add(angleChecker);
                    }
                }
            }
        }
        #endregion

        GameObject chosenButton = null;
        float currentClosest = 100000f;
        int indexInAngle = 9999;

        // The score is distance plus an angle penalty. Objects with a parent pay angle * 5, scaled
        // by canvasScale, dpiValue and windowAdjustment; parentless ones pay angle / 40. Example
        // with all scales at 1: a button 100 px away at 10 degrees scores 150 and loses to one 130
        // px away straight ahead. Because <= is used, an equal score goes to the later candidate.
        for (int i = 0; i < inAngle.Count; i++)
        {
            float distance = Vector2.Distance(posChecker, inAngle[i].transform.position);
            if (inAngle[i].transform.parent != null)
            {
                distance += forgiveness[i] * 5f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment;
            }
            else
            {
                distance += forgiveness[i] / 40f;
            }

            if (distance <= currentClosest)
            {
                currentClosest = distance;
                indexInAngle = i;
            }
        }

        // 9999 marks that no candidate was found, giving null.
        if (indexInAngle != 9999)
        {
            chosenButton = inAngle[indexInAngle];
        }

        return chosenButton;
    }

    /// <summary>
    /// Moves the highlighter one step for the current hAxis and yAxis. Skipped while combat testing
    /// runs or the skill detail panel is open.
    /// </summary>
    public void MoveInMenus()
    {
        if (Tracker.ST.uiController.combatCycler && Tracker.ST.uiController.combatCycler.testing)
        {
            return;
        }

        if (Tracker.ST.uiController.skillDetailPanel.activeSelf)
        {
            return;
        }

        print("Moving in menus");

        float directionX = 0f;
        float directionY = 0f;
        if (hAxis != 0 || yAxis != 0)
        {
            directionX = hAxis;
            directionY = yAxis;

            if (Mathf.Abs(directionX) < 0.1f)
            {
                directionX = Mathf.RoundToInt(directionX);
            }
            if (Mathf.Abs(directionY) < 0.1f)
            {
                directionY = Mathf.RoundToInt(directionY);
            }

            useAngle = 5;
            GameObject foundObj = null;

            // objectsList is replaced by its distance-sorted copy, with destroyed entries removed.
            objectsList = TrimList(); //Distance Based List


            // The menu-style sprite is set before searching, even if no target is found.
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];

            // useAngle goes 5, 60, 115, so the loop calls FindNearestDirectional at most twice
            // with the same direction.
            while (foundObj == null && useAngle <= 60)
            {
                //move under angle
                foundObj = FindNearestDirectional(new Vector3(directionX * 1000f, directionY * 1000f, 0f));

                useAngle += 55;
            }

            if (foundObj != null)
            {
                // Menu sound 54 plays at 0.15 of the master volume.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[54], 0.15f * Tracker.ST.settingsController.masterSoundVolume);

                // During a controller drag, the old target gets a simulated pointer exit before
                // the highlighter moves, and the new target gets a simulated enter afterwards, so
                // drop zones react as they would to a mouse.
                if (Tracker.ST.buttonHighlighter.myTarget && nowDragging)
                {
                    DetectGuiItem dgi1 = Tracker.ST.buttonHighlighter.myTarget.GetComponent<DetectGuiItem>();
                    if (dgi1)
                    {
                        dgi1.SimulateOnExit();
                    }
                    else
                    {
                        DetectCharacterSwap dcs1 = Tracker.ST.buttonHighlighter.myTarget.GetComponent<DetectCharacterSwap>();
                        if (dcs1)
                        {
                            dcs1.SimulateOnExit();
                        }
                    }
                }

                print("FOUND: " + foundObj.name);

                // While a character is being moved, the highlighter is not moved here;
                // SwapCharacters drives it instead. If the highlighter was hidden but still has a
                // target, this first push only shows it again on that target.
                if (movingCharacter == false)
                {
                    if (!buttonHighlighter.gameObject.activeSelf && Tracker.ST.buttonHighlighter.myTarget)
                    {
                        foundObj = buttonHighlighter.myTarget;
                    }

                    if (Tracker.ST.buttonHighlighter.myTarget)
                    {
                        buttonHighlighter.gameObject.SetActive(true);
                    }
                    buttonHighlighter.AdaptToObjectSize(foundObj, true);
                }

                if (Tracker.ST.buttonHighlighter.myTarget && nowDragging)
                {
                    DetectGuiItem dgi = Tracker.ST.buttonHighlighter.myTarget.GetComponent<DetectGuiItem>();
                    if (dgi)
                    {
                        dgi.SimulateOnEnter();
                    }
                    else
                    {
                        DetectCharacterSwap dcs = Tracker.ST.buttonHighlighter.myTarget.GetComponent<DetectCharacterSwap>();
                        if (dcs)
                        {
                            dcs.SimulateOnEnter();
                        }
                    }
                }
            }
            else
            {
                print("NOT FOUND");
                // When nothing is found in a menu with the highlighter hidden, the menu buttons
                // are rebuilt and controller mode is checked again.
                if (!Tracker.ST.buttonHighlighter.gameObject.activeSelf && SceneController.sceneController.inMenu)
                {

                    Tracker.ST.database.SetMenuButtons();
                    CheckForControllerActivity();
                }



            }
        }
    }

    /// <summary>
    /// Returns the entry nearest startScrollPos among those active in the hierarchy, comparing x
    /// and y only. An empty list, or one with every entry inactive, gives null, and ties go to the
    /// later entry.
    /// </summary>
    public GameObject FindNearestButton(List<GameObject> inAngle)
    {
        GameObject objectFound = null;

        float currentClosest = 100000f;
        int indexInAngle = 9999;

        for (int i = 0; i < inAngle.Count; i++)
        {
            if (inAngle[i].activeInHierarchy == true)
            {
                float distance = Vector2.Distance(startScrollPos, inAngle[i].transform.position);
                if (distance <= currentClosest)
                {
                    currentClosest = distance;
                    indexInAngle = i;
                }
            }
        }

        if (indexInAngle != 9999)
        {
            objectFound = inAngle[indexInAngle];
        }

        return objectFound;
    }

    /// <summary>
    /// Same search as FindNearestButton, but it skips destroyed entries and tests activeSelf, so an
    /// object under an inactive parent can still be returned.
    /// </summary>
    public GameObject KeepUpWithScrollingHorizontal(List<GameObject> inAngle)
    {
        GameObject objectFound = null;

        float currentClosest = 100000f;
        int indexInAngle = 9999;

        for (int i = 0; i < inAngle.Count; i++)
        {

            if (inAngle[i] && inAngle[i].activeSelf == true)
            {
                float distance = Vector2.Distance(startScrollPos, inAngle[i].transform.position);

                if (distance <= currentClosest)
                {
                    currentClosest = distance;
                    indexInAngle = i;
                }
            }

        }

        if (indexInAngle != 9999)
        {
            objectFound = inAngle[indexInAngle];
        }

        return objectFound;
    }

    /// <summary>
    /// Uses Unity's Selectable.FindSelectable on the highlighter's Button to pick a neighbour in
    /// the given direction.
    /// </summary>
    public GameObject GetButtonDirectional(Vector3 direction)
    {
        GameObject chosenButton = null;

        chosenButton = buttonHighlighter.GetComponent<Button>().FindSelectable(direction).gameObject;

        return chosenButton;
    }

    /// <summary>
    /// Drops all navigation candidates and hides the highlighter, optionally parking it over
    /// buttonTarget so the next show starts there.
    /// </summary>
    public void ResetHJoystickHighlights(GameObject buttonTarget = null)
    {
        objectsList = new List<GameObject>();
        buttonHighlighter.gameObject.SetActive(false);

        if (buttonTarget != null)
        {
            buttonHighlighter.transform.position = buttonTarget.transform.position;
        }
    }

    /// <summary>
    /// Removes destroyed entries from objectsList in place, walking backwards so removals do not
    /// shift indices not yet visited. It then returns a new list sorted by distance from the
    /// highlighter, so callers must assign the result to get that order.
    /// </summary>
    public List<GameObject> TrimList()
    {
        //Trim Null List
        for (int i = objectsList.Count - 1; i > -1; i--)
        {
            if (objectsList[i] == null)
            {
                objectsList.RemoveAt(i);
            }
        }
        return objectsList.OrderBy(x => Vector2.Distance(buttonHighlighter.transform.position, x.transform.position)).ToList();
    }

    /// <summary>
    /// Switches to controller mode only from keyboard-or-mouse mode. The left stick must pass 0.15
    /// on either axis and no direction-key latch may be set. On the switch, once the keyboard timer
    /// has run out, the cursor is hidden (unless mouse-with-joystick is on) and the menu buttons
    /// are reset. Any set key latch instead refreshes highlighter visibility.
    /// </summary>
    public void CheckForControllerActivity()
    {

        if (!Tracker.ST.database.usingController)
        {
            Tracker.ST.database.usingController = (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) >= 0.15f || Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) >= 0.15f) && (!usedWASD && !usedW && !usedA && !usedS) && !usedD;

            if (Tracker.ST.database.usingController && usedKeyboardTimer <= 0f)
            {
                if (!Tracker.ST.settingsController.mouseWJoystick)
                {
                    Cursor.visible = false;
                }

                Tracker.ST.database.SetMenuButtons();
            }

            if (usedWASD || usedW || usedA || usedS || usedD)
            {
                Tracker.ST.database.SetHighlighterVisibility();
            }
        }
    }

    /// <summary>
    /// Opens the inventory for the current character by submitting its player-slot button, and
    /// returns true. It returns false when text input is open, the map is shown, the inventory is
    /// already showing without settings, or dialogue, shopping, servicing, brewing, a party wipe or
    /// an alert blocks it.
    /// </summary>
    public bool OpenInventory()
    {
        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return false;
        }

        // A missing current character, or one not in allCharacterStats, falls back to the first
        // entry, so allCharacterStats must not be empty.
        EntityStats currentCharacterStats = Tracker.ST.uiController.characterStats;
        if (Tracker.ST.uiController.characterStats == null || !Tracker.ST.partyController.allCharacterStats.Contains(Tracker.ST.uiController.characterStats))
        {
            currentCharacterStats = Tracker.ST.partyController.allCharacterStats[0];
        }

        print("b");
        if (currentCharacterStats && !Tracker.ST.uiController.mapController.inMap)
        {
            if (!Tracker.ST.uiController.aMenuIsOpen)
            {
                if (Tracker.ST.uiController.inventoryToggle == true || Tracker.ST.uiController.displayAbilities == true || Tracker.ST.uiController.displaySpells == true || Tracker.ST.uiController.displaySkills == true || Tracker.ST.uiController.lookingAtTraits == true)
                {
                    if (!Tracker.ST.uiController.settingsToggle && Tracker.ST.uiController.inventoryUIElements[0].activeSelf)
                    {
                        //If they hit i before opening to close
                        return false;
                    }
                }
            }

            print("c");
            if (Tracker.ST.uiController.talking == false && Tracker.ST.uiController.shopping == false && Tracker.ST.uiController.servicing == false && Tracker.ST.uiController.brewing == false && !Tracker.ST.gameVariables.allDied && !Tracker.ST.uiController.alertController.gameObject.activeSelf)
            {
                bool displayInventory = Tracker.ST.uiController.displayInventory;

                // The character's position in allCharacterStats selects its slot in
                // ui_playerSlots.
                int indexThing = Tracker.ST.partyController.allCharacterStats.IndexOf(currentCharacterStats);

                EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ui_playerSlots[indexThing]);

                // If the inventory is open but its item view is not shown, the first stats entry
                // is submitted instead of the slot.
                if (displayInventory == false && Tracker.ST.uiController.inventoryToggle)
                {
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.statsLineUp[0]);
                }

                Tracker.ST.database.usingController = true;
                if (!Tracker.ST.settingsController.mouseWJoystick)
                {
                    Cursor.visible = false;
                }

                ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Selects the party member toMove steps away in partyMembers, with wrap. With three members at
    /// index 0 and toMove 1, the index becomes -1 and wraps to 2. If the current character is not
    /// in the party, index 0 is used. Callers pass ±1, which is the step the wrap expects.
    /// </summary>
    public void CycleCharacter(int toMove)
    {
        if (radialOpen)
        {
            return;
        }

        int newValue = 0;
        if (Tracker.ST.partyController.partyMembers.Contains(Tracker.ST.uiController.currentCharacter))
        {
            newValue = Tracker.ST.partyController.partyMembers.IndexOf(Tracker.ST.uiController.currentCharacter);
            newValue -= toMove;

            if (newValue >= Tracker.ST.partyController.partyMembers.Count)
            {
                newValue = 0;
            }
            else if (newValue == -1)
            {
                newValue = Tracker.ST.partyController.partyMembers.Count - 1;
            }
        }

        // While a spell is being cast, only the highlighter moves to the slot. Otherwise the
        // slot's button is submitted, after currentCharacterName is cleared if it already names
        // that member.
        if (Tracker.ST.spellDetails.castingSpell)
        {
            Tracker.ST.uiJoystickController.objectsList = GF.AddValidPlayerButtons();
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.ui_playerSlots[newValue];

            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            topBarSelected = Tracker.ST.buttonHighlighter.myTarget;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        else
        {
            if (Tracker.ST.partyController.partyMembers[newValue].name == Tracker.ST.uiController.currentCharacterName)
            {
                Tracker.ST.uiController.currentCharacterName = "";
            }
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ui_playerSlots[newValue]);
            ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// Steps the inventory tab index by -toMove with wrap, then submits that tab's button. Example:
    /// four tabs at index 0 with toMove 1 go to index 3. Does nothing while the radial is open or
    /// the inventory is closed.
    /// </summary>
    public void CycleInventoryTab(int toMove)
    {
        if (radialOpen)
        {
            return;
        }

        if (!Tracker.ST.uiController.inventoryToggle)
        {
            return;
        }

        Tracker.ST.buttonLists.inventoryTabIndex += -toMove;

        if (Tracker.ST.buttonLists.inventoryTabIndex >= Tracker.ST.buttonLists.inventoryTabs.Count)
        {
            Tracker.ST.buttonLists.inventoryTabIndex = 0;
        }
        else if (Tracker.ST.buttonLists.inventoryTabIndex == -1)
        {
            Tracker.ST.buttonLists.inventoryTabIndex = Tracker.ST.buttonLists.inventoryTabs.Count - 1;
        }

        ExecuteEvents.Execute<ISubmitHandler>(Tracker.ST.buttonLists.inventoryTabs[Tracker.ST.buttonLists.inventoryTabIndex].GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
    }

    /// <summary>
    /// Opening shows the exploration radial with each icon reset to its default sprite, the
    /// selection on the centre, and time frozen. The camp slot (icon 4) shows the tent or inn
    /// sprite at full alpha, or the tent sprite at half alpha when the scene has no camp. Closing
    /// restores time scale 1 and recentres the highlighter. Either way, icons 0 to 5 and 7 follow
    /// the unlock flags in myVariables, and icon 6 is left as it is.
    /// </summary>
    public void ActivateRadialOutside(bool myActivity)
    {
        print("Radial Outside: " + myActivity.ToString());
        Tracker.ST.radialControllerOutside.gameObject.SetActive(myActivity);

        if (myActivity)
        {
            for (int i = 0; i < Tracker.ST.radialControllerOutside.icons.Count; i++)
            {
                Tracker.ST.radialControllerOutside.icons[i].sprite = Tracker.ST.radialControllerOutside.iconSprites[i];
            }

            radialOpen = true;
            Tracker.ST.radialControllerOutside.highlighter.sprite = Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter;

            if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Tent")
            {
                Tracker.ST.radialControllerOutside.icons[4].sprite = Tracker.ST.radialControllerOutside.campSprite[0];
                Tracker.ST.radialControllerOutside.campIcon.color = new Color(1f, 1f, 1f, 1f);
            }
            else if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "Inn")
            {
                Tracker.ST.radialControllerOutside.icons[4].sprite = Tracker.ST.radialControllerOutside.campSprite[1];
                Tracker.ST.radialControllerOutside.campIcon.color = new Color(1f, 1f, 1f, 1f);
            }
            else if (SceneController.sceneController.thisScene.m_CampStatus.ToString() == "None")
            {
                Tracker.ST.radialControllerOutside.icons[4].sprite = Tracker.ST.radialControllerOutside.campSprite[0];
                Tracker.ST.radialControllerOutside.campIcon.color = new Color(1f, 1f, 1f, .5f);
            }

            Time.timeScale = 0f;
        }
        else
        {
            radialOpen = false;
            Time.timeScale = 1f;
            movingUnderRadial = 0f;
            Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }

        Tracker.ST.radialControllerOutside.icons[0].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.handEnabled);
        Tracker.ST.radialControllerOutside.icons[1].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.loreEnabled);
        Tracker.ST.radialControllerOutside.icons[2].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.stealthEnabled);
        Tracker.ST.radialControllerOutside.icons[3].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.talentEnabled);
        Tracker.ST.radialControllerOutside.icons[4].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.campEnabled);
        Tracker.ST.radialControllerOutside.icons[5].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.mapEnabled);
        Tracker.ST.radialControllerOutside.icons[7].gameObject.SetActive(Tracker.ST.gameVariables.myVariables.searchEnabled);
    }

    /// <summary>
    /// Opening copies each quick-slot child's sprite and colour onto the matching radial icon, at
    /// half alpha for slots whose button is not interactable. It also hides the highlighter and
    /// freezes time, and quickSlots needs at least as many children as there are icons. Closing
    /// restores the combat speed from the settings slider and shows the highlighter again. All
    /// icons are made visible either way.
    /// </summary>
    public void ActivateRadialCombat(bool myActivity)
    {
        print("Radial Combat: " + myActivity.ToString());
        Tracker.ST.radialControllerOutside.gameObject.SetActive(myActivity);

        if (myActivity)
        {
            Tracker.ST.buttonHighlighter.gameObject.SetActive(false);

            //Combat Bar
            for (int i = 0; i < Tracker.ST.radialControllerOutside.icons.Count; i++)
            {
                Image placeholder = Tracker.ST.uiController.combatCycler.quickSlots.transform.GetChild(i).GetComponent<Image>();
                Button placeholderB = Tracker.ST.uiController.combatCycler.quickSlots.transform.GetChild(i).GetComponent<Button>();
                Tracker.ST.radialControllerOutside.icons[i].sprite = placeholder.sprite;
                Tracker.ST.radialControllerOutside.icons[i].color = placeholder.color;

                if (!placeholderB.interactable)
                {
                    Tracker.ST.radialControllerOutside.icons[i].color = new Color(placeholder.color.r, placeholder.color.g, placeholder.color.b, .5f);
                }
            }

            radialOpen = true;
            Tracker.ST.radialControllerOutside.highlighter.sprite = Tracker.ST.radialControllerOutside.radialWheel8CenterHighlighter;

            Time.timeScale = 0f;
        }
        else
        {
            radialOpen = false;
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
            Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            movingUnderRadial = 0f;
            Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }

        for (int i = 0; i < Tracker.ST.radialControllerOutside.icons.Count; i++)
        {
            Tracker.ST.radialControllerOutside.icons[i].gameObject.SetActive(true);
        }
    }

    public void CycleTopBar(int toMove)
    {
    }

    /// <summary>
    /// AttemptOption0 to AttemptOption7 are reached by name through SendMessage in
    /// ExecuteRadialAction, one per radial sector index. The action, lore and search options also
    /// refresh dropdown navigation, and the map option does nothing while the inventory is open.
    /// </summary>
    public void AttemptOption0()
    {
        Tracker.ST.gameVariables.AttemptAction();
        CycleDropDown();
    }

    public void AttemptOption1()
    {
        Tracker.ST.gameVariables.AttemptLore();
        CycleDropDown();
    }

    public void AttemptOption2()
    {
        Tracker.ST.gameVariables.AttemptStealth();
    }

    public void AttemptOption3()
    {
        Tracker.ST.gameVariables.AttemptTalent();
    }

    public void AttemptOption4()
    {
        Tracker.ST.gameVariables.AttemptCamp();
    }

    public void AttemptOption5()
    {
        if (Tracker.ST.uiController.inventoryToggle == false)
        {
            Tracker.ST.gameVariables.AttemptMap();
        }
    }

    public void AttemptOption6()
    {
        Tracker.ST.gameVariables.AttemptTorch();
    }

    public void AttemptOption7()
    {
        Tracker.ST.gameVariables.AttemptSearch();
        CycleDropDown();
    }

    /// <summary>
    /// Fires the chosen sector and closes the radial. The highlighter's z rotation, read back by
    /// eulerAngles in the 0 to 360 range, is divided by 45 to give the sector index. A held angle
    /// of 90 was stored as -90, reads back as 270 and gives 6; up gives 0, left 2 and down 4.
    /// </summary>
    public void ExecuteRadialAction()
    {
        // A right shoulder release that fires a sector also stops player movement.
        if (Tracker.ST.keyMapperController.gpadRShoulder[2])
        {
            Tracker.ST.playerController.StopPlayerMovement(false, false);
        }

        Tracker.ST.radialControllerOutside.gameObject.SetActive(false);

        float angle = Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles[2];
        angle = Mathf.RoundToInt(angle / 45f);

        // In combat the index picks the quick-slot child to submit, and the highlighter is shown
        // again. Outside combat it selects AttemptOption0 to AttemptOption7 on this GameObject.
        if (SceneController.sceneController.inCombat)
        {
            Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;
            EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.combatCycler.quickSlots.transform.GetChild((int)angle).gameObject);
            ExecuteEvents.Execute<ISubmitHandler>(EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

            buttonHighlighter.gameObject.SetActive(true);
        }
        else
        {
            Time.timeScale = 1f;
            SendMessage("AttemptOption" + angle.ToString());
        }


        // Clearing atRestLastFrame keeps a stick still held from stepping in menus on the next
        // frame.
        atRestLastFrame = false;
        radialOpen = false;
        Tracker.ST.radialControllerOutside.highlighter.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        Tracker.ST.uiController.fixedJoystick.ResetJoystick();
    }

    /// <summary>
    /// Points navigation at the open dropdown's items. If the highlighter's target is not among
    /// them, the first item is highlighted, and an empty list leaves the highlighter as it is.
    /// </summary>
    public void CycleDropDown()
    {
        print("Cycle Dropdown");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();

        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetDropDownItems();

        if (Tracker.ST.uiJoystickController.objectsList.Contains(Tracker.ST.buttonHighlighter.myTarget) == false && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            print("Adding First");
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        else if (Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            int addValue = Tracker.ST.uiJoystickController.objectsList.IndexOf(Tracker.ST.buttonHighlighter.myTarget);

            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[addValue];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// Removes destroyed entries from objectsList in place, back to front, without reordering.
    /// </summary>
    public void CleanseList()
    {
        for (int i = objectsList.Count - 1; i > -1; i--)
        {
            if (objectsList[i] == null)
            {
                objectsList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Starts a controller drag of the selected item, or in formation mode of the highlighter's
    /// target, by simulating mouse-down and begin-drag. It then snaps the new dragged object under
    /// the highlighter. Clearing selectOnUp first stops the south release from also executing the
    /// item.
    /// </summary>
    public void SetObjectToDrag()
    {
        print("DO?");
        selectOnUp = false;

        if ((Tracker.ST.uiController.currentlySelectedItem && Tracker.ST.uiController.currentlySelectedItem == buttonHighlighter.myTarget) || Tracker.ST.uiController.formationToggle)
        {
            print("DID!");
            DragObject dragObject = null;
            if (!Tracker.ST.uiController.formationToggle)
            {
                dragObject = Tracker.ST.uiController.currentlySelectedItem.GetComponent<DragObject>();
            }
            else
            {
                dragObject = buttonHighlighter.myTarget.GetComponent<DragObject>();
            }

            if (dragObject)
            {
                EventSystem.current.SetSelectedGameObject(dragObject.gameObject);
                dragObject.SimulateOnMouseDown();
                dragObject.SimulateOnBeginDrag();

                nowDragging = true;

                if (Tracker.ST.gameVariables.draggedObjects.Count > 0 && Tracker.ST.gameVariables.draggedObjects[Tracker.ST.gameVariables.draggedObjects.Count - 1])
                {
                    Tracker.ST.gameVariables.draggedObjects[Tracker.ST.gameVariables.draggedObjects.Count - 1].transform.position = Tracker.ST.buttonHighlighter.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Moves a party slot with north plus the stick, outside combat. The first call picks the slot
    /// to carry (slot 0, or in the inventory the current character's) and begins dragging it. Each
    /// call moves charDragIndex by -toMove with wrap and hovers that slot with simulated exit and
    /// enter events. The highlighter target is restored at the end, so only the drag icon visibly
    /// moves. Example: four members, inventory closed, toMove 1: index 0 becomes -1 and wraps to 3.
    /// </summary>
    public void SwapCharacters(int toMove)
    {
        if (SceneController.sceneController.inCombat)
        {
            return;
        }

        GameObject firstTarget = buttonHighlighter.myTarget;

        if (movingCharacter == false)
        {
            Tracker.ST.uiController.itemToSwap1 = Tracker.ST.uiController.ui_playerSlots[0];

            charDragIndex = 0;

            if (Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.formationToggle && Tracker.ST.uiController.currentCharacter && Tracker.ST.partyController.partyMembers.Contains(Tracker.ST.uiController.currentCharacter))
            {
                Tracker.ST.uiController.itemToSwap1 = Tracker.ST.uiController.ui_playerSlots[Tracker.ST.partyController.partyMembers.IndexOf(Tracker.ST.uiController.currentCharacter)];
                charDragIndex = Tracker.ST.partyController.partyMembers.IndexOf(Tracker.ST.uiController.currentCharacter);
            }
        }

        if (movingCharacter == false && !Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.formationToggle)
        {
            charDragIndex = 0;
        }

        charDragIndex -= toMove;

        if (charDragIndex >= Tracker.ST.partyController.partyMembers.Count)
        {
            charDragIndex = 0;
        }
        else if (charDragIndex == -1)
        {
            charDragIndex = Tracker.ST.partyController.partyMembers.Count - 1;
        }


        DragObject dragObject = null;
        if (!Tracker.ST.uiController.formationToggle)
        {
            dragObject = Tracker.ST.uiController.itemToSwap1.GetComponent<DragObject>();
            if (dragObject && movingCharacter == false)
            {
                EventSystem.current.SetSelectedGameObject(dragObject.gameObject);

                movingCharacter = true;

                dragObject.SimulateOnMouseDown();
                dragObject.SimulateOnBeginDrag();
            }
        }


        DetectCharacterSwap lastCharSwap = null;
        if (Tracker.ST.uiController.itemToSwap2)
        {
            lastCharSwap = Tracker.ST.uiController.itemToSwap2.GetComponent<DetectCharacterSwap>();
        }
        if (lastCharSwap)
        {
            lastCharSwap.SimulateOnExit();
        }
        Tracker.ST.uiController.itemToSwap2 = Tracker.ST.uiController.ui_playerSlots[charDragIndex];

        DetectCharacterSwap newCharSwap = Tracker.ST.uiController.itemToSwap2.GetComponent<DetectCharacterSwap>();
        if (newCharSwap)
        {
            newCharSwap.SimulateOnEnter();
        }

        buttonHighlighter.myTarget = Tracker.ST.uiController.ui_playerSlots[charDragIndex];
        buttonHighlighter.AdaptToObjectSize(buttonHighlighter.myTarget, true);

        // The drag icon sits 50 canvas units left of the hovered slot, scaled by the canvas, DPI
        // and window factors.
        if (dragObject && dragObject.m_DraggingIcon)
        {
            dragObject.m_DraggingIcon.transform.position = buttonHighlighter.transform.position + new Vector3(-50f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * Tracker.ST.uiController.windowAdjustment, 0f, 0f);
        }

        buttonHighlighter.myTarget = firstTarget;
        buttonHighlighter.AdaptToObjectSize(buttonHighlighter.myTarget, true);

        // Menu sound 30 plays at 0.05 of the master volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[30], 0.05f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// Same drag start as Update's Prepped Drag, but without requiring a stick push.
    /// </summary>
    public void CheckDragPrep()
    {
        if (dragObjectCheck == true && atRestLastFrame == true && Tracker.ST.uiController.isDragging == false)
        {
            SetObjectToDrag();
        }
    }

    public void SetNewHighlightTarget(GameObject newTarget)
    {
        buttonHighlighter.myTarget = newTarget;
        buttonHighlighter.AdaptToObjectSize(newTarget, true);
    }

    /// <summary>
    /// Gives the highlighter its combat-grid look: 54 by 54, unit scale, sprite 1. Skipped while a
    /// binary choice is open, leaving that highlight's size unchanged.
    /// </summary>
    public void SetHighlighterCombatSize()
    {
        if (Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            return;
        }
        Tracker.ST.buttonHighlighter.thisRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 54f);
        Tracker.ST.buttonHighlighter.thisRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 54f);

        Tracker.ST.buttonHighlighter.transform.localScale = Vector3.one;
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[1];
    }

    /// <summary>
    /// Clears buttonAClickDelay at the end of the frame in which the south release started this
    /// routine.
    /// </summary>
    public IEnumerator EndAButtonDelay()
    {
        yield return new WaitForEndOfFrame();

        buttonAClickDelay = false;
    }

    /// <summary>
    /// True when the tile's world y is above its heighMax marker or below its heightMin marker; a
    /// missing marker is not checked.
    /// </summary>
    public bool CheckButtonHeightLimit(ButtonTile thisBT)
    {
        if (thisBT.heighMax && thisBT.transform.position.y > thisBT.heighMax.transform.position.y)
        {
            return true;
        }
        if (thisBT.heightMin && thisBT.transform.position.y < thisBT.heightMin.transform.position.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts the pad's low- and high-frequency motors and schedules their reset after shakeTime
    /// real seconds, so rumble also ends while the game is paused.
    /// </summary>
    public void ShakeGamePad(float shakeTime, float lowFreq, float highFreq)
    {
        if (Tracker.ST.uiJoystickController.thisGamePad == null)
        {
            return;
        }
        thisGamePad.SetMotorSpeeds(lowFreq, highFreq);
        StartCoroutine(ShakeGamepadIE(shakeTime));
    }

    public IEnumerator ShakeGamepadIE(float shakeTime)
    {
        // A shakeTime of exactly 99999 resets the motors at the end of the current frame instead
        // of waiting.
        if (shakeTime == 99999f)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSecondsRealtime(shakeTime);
        }

        if (Tracker.ST.uiJoystickController.thisGamePad != null)
        {
            thisGamePad.ResetHaptics();
        }


    }

    /// <summary>
    /// Shows (toToggle true) or hides the key-hint images. A hint changes only if it is active in
    /// the hierarchy, has a reference image, passes every context flag and CheckBlock returns
    /// false; other hints keep their state. For example, inInventory needs the inventory open and
    /// notInCombat needs combat off. disableAll hides every active hint regardless of context. The
    /// hold-start text and showingKeys follow toToggle.
    /// </summary>
    public void ShowKeys(bool toToggle, bool disableAll = false)
    {
        showingAllKeys = toToggle;

        for (int i = 0; i < showKeys.Count; i++)
        {
            if (showKeys[i] && showKeys[i].gameObject)
            {
                if (disableAll == false && showKeys[i] && showKeys[i].gameObject.activeInHierarchy && showKeys[i].referenceImage)
                {
                    if ((showKeys[i].inInventory == false || Tracker.ST.uiController.inventoryToggle) && (showKeys[i].outInventory == false || Tracker.ST.uiController.inventoryToggle == false) && (showKeys[i].inCombat == false || SceneController.sceneController.inCombat == true) && (showKeys[i].notInCombat == false || SceneController.sceneController.inCombat == false) && (showKeys[i].notWhileCamping == false || Tracker.ST.toggleLight.camping == false) && (showKeys[i].onlyCamping == false || Tracker.ST.toggleLight.camping == true) && (showKeys[i].notWhileBrewing == false || Tracker.ST.uiController.brewing == false) && (showKeys[i].onlyBrewing == false || Tracker.ST.uiController.brewing == true) && (showKeys[i].notInStash == false || (Tracker.ST.uiController.stashIsOpen == false)) && (showKeys[i].notWhenShopHanging == false || (Tracker.ST.uiController.shopTabActive == false)) && (showKeys[i].onlyWhenShopHanging == false || (Tracker.ST.uiController.shopTabActive == true)) && showKeys[i].CheckBlock() == false)
                    {
                        // The first child image shows only in the inventory for hints with
                        // enableFirstImageInInv, and always for hints with alwaysEnableFirst.
                        if (showKeys[i].referenceImage.transform.childCount > 0)
                        {
                            showKeys[i].referenceImage.transform.GetChild(0).gameObject.SetActive(showKeys[i].enableFirstImageInInv && Tracker.ST.uiController.inventoryToggle);
                        }

                        if (showKeys[i].referenceImage.transform.childCount > 0 && showKeys[i].alwaysEnableFirst)
                        {
                            showKeys[i].referenceImage.transform.GetChild(0).gameObject.SetActive(true);
                        }

                        showKeys[i].referenceImage.gameObject.SetActive(toToggle);
                    }
                }
                else if (disableAll == true && showKeys[i] && showKeys[i].gameObject.activeInHierarchy && showKeys[i].referenceImage)
                {
                    print(showKeys[i].gameObject.name);
                    showKeys[i].referenceImage.gameObject.SetActive(false);
                }
            }
        }


        Tracker.ST.keyMapperController.holdStartText.SetActive(toToggle);
        showingKeys = toToggle;
    }

    /// <summary>
    /// Acts as a mouse press on the character controller at charIndex in allCharacterControllers,
    /// marking it as done by proxy first.
    /// </summary>
    public void CharacterButtonInteract(int charIndex)
    {
        print(charIndex);
        Tracker.ST.partyController.allCharacterControllers[charIndex].usingProxy = true;
        Tracker.ST.partyController.allCharacterControllers[charIndex].OnMouseDown();
    }

    /// <summary>
    /// Clears the one-frame pressed (slot 0) and released (slot 2) flags after Update has read
    /// them. The held flag (slot 1) stays until the button is released.
    /// </summary>
    public void LateUpdate()
    {
        Tracker.ST.keyMapperController.gpadWest[0] = false;
        Tracker.ST.keyMapperController.gpadWest[2] = false;
        Tracker.ST.keyMapperController.gpadEast[0] = false;
        Tracker.ST.keyMapperController.gpadEast[2] = false;
        Tracker.ST.keyMapperController.gpadNorth[0] = false;
        Tracker.ST.keyMapperController.gpadNorth[2] = false;
        Tracker.ST.keyMapperController.gpadSouth[0] = false;
        Tracker.ST.keyMapperController.gpadSouth[2] = false;
        Tracker.ST.keyMapperController.gpadLShoulder[0] = false;
        Tracker.ST.keyMapperController.gpadLShoulder[2] = false;
        Tracker.ST.keyMapperController.gpadRShoulder[0] = false;
        Tracker.ST.keyMapperController.gpadRShoulder[2] = false;
        Tracker.ST.keyMapperController.gpadStart[0] = false;
        Tracker.ST.keyMapperController.gpadStart[2] = false;
        Tracker.ST.keyMapperController.gpadSelect[0] = false;
        Tracker.ST.keyMapperController.gpadSelect[2] = false;
    }

    /// <summary>
    /// Input System callback: the started phase is ignored, performed sets pressed and held, and
    /// canceled clears them and sets released. The other button callbacks below follow the same
    /// pattern for their own arrays.
    /// </summary>
    public void GamepadSouth(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadSouth[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadSouth[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadSouth[0] = false;
            Tracker.ST.keyMapperController.gpadSouth[1] = false;
            Tracker.ST.keyMapperController.gpadSouth[2] = context.canceled;
        }
    }
    public void GamepadNorth(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadNorth[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadNorth[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadNorth[0] = false;
            Tracker.ST.keyMapperController.gpadNorth[1] = false;
            Tracker.ST.keyMapperController.gpadNorth[2] = context.canceled;
        }
    }
    public void GamepadEast(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadEast[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadEast[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadEast[0] = false;
            Tracker.ST.keyMapperController.gpadEast[1] = false;
            Tracker.ST.keyMapperController.gpadEast[2] = context.canceled;
        }
    }
    public void GamepadWest(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadWest[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadWest[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadWest[0] = false;
            Tracker.ST.keyMapperController.gpadWest[1] = false;
            Tracker.ST.keyMapperController.gpadWest[2] = context.canceled;
        }
    }
    /// <summary>
    /// Trigger and stick callbacks store the raw value; Update applies the thresholds (0.25 for
    /// triggers, 0.5 for navigation).
    /// </summary>
    public void GamepadLTrigger(InputAction.CallbackContext context)
    {
        Tracker.ST.keyMapperController.gpadLTriggerValue = context.ReadValue<float>();
    }
    public void GamepadRTrigger(InputAction.CallbackContext context)
    {
        Tracker.ST.keyMapperController.gpadRTriggerValue = context.ReadValue<float>();
    }
    /// <summary>
    /// The left stick feeds gpadHorizontal and gpadVertical, which drive both navigation and the
    /// radial.
    /// </summary>
    public void GamepadWalk(InputAction.CallbackContext context)
    {
        Vector2 walkValue = context.ReadValue<Vector2>();
        Tracker.ST.keyMapperController.gpadHorizontal = walkValue.x;
        Tracker.ST.keyMapperController.gpadVertical = walkValue.y;
    }

    public void GamepadDPad(InputAction.CallbackContext context)
    {
        Vector2 walkValue = context.ReadValue<Vector2>();
        Tracker.ST.keyMapperController.gpadDPadHorizontal = walkValue.x;
        Tracker.ST.keyMapperController.gpadDPadVertical = walkValue.y;
    }
    public void GamepadRightJoy(InputAction.CallbackContext context)
    {
        Vector2 walkValue = context.ReadValue<Vector2>();
        Tracker.ST.keyMapperController.gpadRJoyHorizontal = walkValue.x;
        Tracker.ST.keyMapperController.gpadRJoyVertical = walkValue.y;
    }

    public void GamepadLShoulder(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadLShoulder[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadLShoulder[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadLShoulder[0] = false;
            Tracker.ST.keyMapperController.gpadLShoulder[1] = false;
            Tracker.ST.keyMapperController.gpadLShoulder[2] = context.canceled;
        }
    }
    public void GamepadRShoulder(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadRShoulder[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadRShoulder[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadRShoulder[0] = false;
            Tracker.ST.keyMapperController.gpadRShoulder[1] = false;
            Tracker.ST.keyMapperController.gpadRShoulder[2] = context.canceled;
        }
    }

    public void GamepadStart(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadStart[0] = context.performed;

        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadStart[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadStart[0] = false;
            Tracker.ST.keyMapperController.gpadStart[1] = false;
            Tracker.ST.keyMapperController.gpadStart[2] = context.canceled;
        }
    }
    public void GamepadSelect(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            return;
        }

        Tracker.ST.keyMapperController.gpadSelect[0] = context.performed;
        if (context.performed)
        {
            Tracker.ST.keyMapperController.gpadSelect[1] = true;
        }

        if (context.canceled)
        {
            Tracker.ST.keyMapperController.gpadSelect[0] = false;
            Tracker.ST.keyMapperController.gpadSelect[1] = false;
            Tracker.ST.keyMapperController.gpadSelect[2] = context.canceled;
        }
    }

    /// <summary>
    /// Returns, boxed, whether the action's active control is a button released this frame; false
    /// when it is not a button.
    /// </summary>
    private object GetButtonUp(ref InputAction inputAction)
    {
        var buttonControl = inputAction.activeControl as ButtonControl;

        if (buttonControl != null)
        {
            return buttonControl.wasReleasedThisFrame;

        }

        return false;
    }
}
