/*
 * Turns escape-style input into a submit event on thisButton: the Escape key, the gamepad east
 * button, a right-click release or the start button, each only where its flag allows. Update first
 * bails out while rebinding, casting or brewing, or while the traits or save/load panels are open.
 * It then tracks how long east is held, so that with onBUp a short press fires on release. On a
 * press it runs three kinds of blocker, the condition flags and the preventDoubleEvent lock it
 * shares with EnterController, then submits and records whether a gamepad was used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EscController : MonoBehaviour {
    /// <summary>
    /// Any of these active in the hierarchy blocks the press, unless at least one ovverrideActives
    /// entry is active too.
    /// </summary>
    public List<GameObject> blockedByActives;
    /// <summary>
    /// Blocks the press whenever any entry is active in the hierarchy; overrides do not apply here.
    /// </summary>
    public List<GameObject> alwaysBlockedBy;
    public List<GameObject> ovverrideActives;


    public Button thisButton;
    /// <summary>
    /// Single blocker checked with activeSelf rather than activeInHierarchy, so it blocks even
    /// while a parent is inactive.
    /// </summary>
    public GameObject blockedByActive;

    public bool notWhenInMenu;
    public bool onlyWhenInMenu;
    public bool onlyWhenCamping;
    public bool whenNotBrewing;
    public bool onlyWhenInSettings;
    public bool onlyWhenInInventory;
    public bool onlyWhenDropDown;
    public bool notWhenDropDown;
    public bool onlyWhenNotInMap;
    public bool setEventObject;
    public bool onlyWhenNotPreferences;
    public bool allowRightClick;
    public bool whenTraitsNotOpen;
    public bool whenSaveLoadNotOpen;
    public bool allowStartButton = false;
    public bool onBUp = false;
    /// <summary>
    /// Seconds the east button has been held, in unscaled time, since the last frame on which
    /// gpadEast[2] was set.
    /// </summary>
    public float bDownTime = 0f;
    public float clickTimeResetAmount = 0.35f;
    public bool whenNotCasting = true;
    public bool whenNotRebinding = true;
    public bool bBelowTime = true;



    void Update () {
        if (whenNotRebinding && Tracker.ST.keyMapperController.transform.parent.gameObject.activeSelf) {
            return;
        }
        if (Tracker.ST.keyMapperController.assigningJoyKey)
        {
            return;
        }
        // escPressed on playerController stops every EscController for that frame.
        if (Tracker.ST.playerController.escPressed) {
            print("Playerpressed Escape");
            return;
        }
        if (whenNotCasting && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount > 0)
        {
            return;
        }
        if (!whenNotCasting && Tracker.ST.uiController.combatCycler && Tracker.ST.uiController.combatCycler.combatAbilities.executingAbilityOrSpell)
        {
            return;
        }
        if (whenNotBrewing && Tracker.ST.uiController.brewing)
        {
            return;
        }
        if (whenTraitsNotOpen && Tracker.ST.uiController.skillSelectionMenu.activeSelf)
        {
            return;
        }
        if (whenSaveLoadNotOpen && Tracker.ST.uiController.saveLoadTab.activeSelf)
        {
            return;
        }
        // These updates sit after the early returns, so frames those returns end neither add to
        // bDownTime nor reset it.
        if (onBUp && Tracker.ST.keyMapperController.gpadEast[1])
        {
            bDownTime += Time.unscaledDeltaTime;
        }
        // Computed before the reset below, so the release frame still sees the held time: a 0.2 s
        // hold gives true and fires, a 0.5 s hold gives false and does not.
        bBelowTime = bDownTime < 0.35f;
        if (Tracker.ST.keyMapperController.gpadEast[2])
        {
            bDownTime = 0f;
        }

        // Holding gamepad north suppresses both east-button paths. The right-click path needs the
        // right button released while the left is not held, and the start path needs
        // startButtonDown on uiJoystickController to be false.
        if (gameObject.activeSelf && (Input.GetKeyDown(KeyCode.Escape) || 
            (onBUp && bBelowTime && Tracker.ST.keyMapperController.gpadEast[2] && !Tracker.ST.keyMapperController.gpadNorth[1]) || 
            (!onBUp && (Tracker.ST.keyMapperController.gpadEast[0] && !Tracker.ST.keyMapperController.gpadNorth[1])) ||
            (allowRightClick && Input.GetMouseButtonUp(1) && !Input.GetMouseButton(0)) ||
            !Tracker.ST.uiJoystickController.startButtonDown && allowStartButton && Tracker.ST.keyMapperController.gpadStart[0])) {
            if (blockedByActive && blockedByActive.activeSelf)
            {
                return;
            }
            for (int i = 0; i < blockedByActives.Count; i++) {
                if (blockedByActives[i] != null && blockedByActives[i].activeInHierarchy) {
                    bool doingAnOveride = false;
                    // The override scan runs for each active blocker; a single active override
                    // lets every blocker in this list pass.
                    for (int o = 0; o < ovverrideActives.Count; o++) {
                        if (ovverrideActives[o] != null && ovverrideActives[o].activeInHierarchy) {
                            doingAnOveride = true;
                        }
                    }
                    if (!doingAnOveride) {
                        print("Blocked Esacape by: " + blockedByActives[i].name);
                        return;
                    }
                }
            }
            for (int i = 0; i < alwaysBlockedBy.Count; i++) {
                if (alwaysBlockedBy[i] != null && alwaysBlockedBy[i].activeInHierarchy) {
                    return;
                }
            }
            print("This: " + gameObject.name);
            print("2");
            if (onlyWhenNotPreferences && Tracker.ST.settingsController.settingsOpen)
            {
                return;
            }
            if (onlyWhenNotInMap && Tracker.ST.mapController.inMap)
            {
                return;
            }
            // With onlyWhenDropDown set, the press never reaches the submit; it only hides the
            // Dropdown when this object has more than one child.
            if (onlyWhenDropDown) {
                if (transform.childCount > 1) {
                    gameObject.GetComponent<Dropdown>().Hide();
                }
                return;
            }
            if (notWhenDropDown && Tracker.ST.uiJoystickController.dropDownOpen) {
                return;
            }
            if (onlyWhenInInventory) {
                if (!Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.displayAbilities && !Tracker.ST.uiController.displaySpells && !Tracker.ST.uiController.displaySkills && !Tracker.ST.uiController.lookingAtTraits || Tracker.ST.uiController.settingsToggle)
                {
                    return;
                }
            }
            if (onlyWhenInInventory && !Tracker.ST.uiController.inventoryToggle)
            {
                return;
            }
            if (notWhenInMenu && Tracker.ST.uiController.aMenuIsOpen) {
                return;
            }
            // Unlike in EnterController, being in combat also counts as being in a menu here.
            if (onlyWhenInMenu && !Tracker.ST.uiController.aMenuIsOpen && !SceneController.sceneController.inCombat) {
                return;
            }
            if (onlyWhenCamping && !Tracker.ST.toggleLight.camping) {
                return;
            }
            if (onlyWhenInSettings && !Tracker.ST.uiController.settingsToggle) {
                return;
            }
            print("3");
            if (Tracker.ST.dayNightController.preventDoubleEvent > 0f) {
                return;
            }
            print("4");
            // The lock is held at 0.1 during the submit, then set to clickTimeResetAmount.
            Tracker.ST.dayNightController.preventDoubleEvent = 0.1f;
            if (setEventObject && !onlyWhenInInventory) {
                EventSystem.current.SetSelectedGameObject(gameObject);
            } else if (setEventObject && onlyWhenInInventory) {
                int index = Tracker.ST.partyController.allCharacterStats.IndexOf(Tracker.ST.uiController.characterStats);
                print("Index: " + index);
                if (index >= 0)
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ui_playerSlots[index]);
            }
            ExecuteEvents.Execute(thisButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Tracker.ST.dayNightController.preventDoubleEvent = clickTimeResetAmount;
            // Escape held this frame marks keyboard use, and gamepad east held then overrides it,
            // so with both held the result is gamepad.
            if (Input.GetKey(KeyCode.Escape)) {
                Tracker.ST.database.usingController = false;
            }
            if (Tracker.ST.keyMapperController.gpadEast[1]) {
                Tracker.ST.database.usingController = true;
            }

            if (Tracker.ST.database.usingController && !Tracker.ST.settingsController.mouseWJoystick)
            {
                Cursor.visible = false;
            }

            print("**************** " + gameObject.name + " ************************");
        }
    }
}
