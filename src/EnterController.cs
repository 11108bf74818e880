/*
 * Turns Return, or the gamepad south or west button, into a submit event on thisButton, at most
 * once per press and only when every enabled condition flag holds. Each frame Update first drops
 * out while a cast or the key-rebind hold prompt is showing. On a press it then runs the blocking
 * list, the flag checks and the selected-button check in turn. A preventDoubleEvent value on
 * dayNightController acts as a lock shared with EscController: any value above zero stops the
 * press, and a successful submit sets it to clickTimeResetAmount. It also records on database
 * whether the press came from a gamepad.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EnterController : MonoBehaviour {
    public Button thisButton;
    public bool notWhenInMenu;
    public bool onlyWhenInMenu;
    public bool onlyWhenCamping;
    public bool onlyWhenInSettings;
    public bool onlyWhenInInventory;
    public bool onlyWhenDropDown;
    public bool onlyWhenNotInMap;
    public bool setEventObject;
    public bool onlyWhenNotPreferences;
    public bool allowRightClick;

    public bool onlyButtonsIfSelected;
    public List<GameObject> blockedByActive = new List<GameObject>();
    /// <summary>
    /// Value written into the shared preventDoubleEvent lock after a successful submit; default
    /// 0.35.
    /// </summary>
    public float clickTimeResetAmount = 0.35f;
    public bool whenNotCasting = true;

    public bool allowX = true;
    public bool allowA = true;



    void Update () {
        // With whenNotCasting set, any child under the skill/ability/spell button holder stops the
        // press; with it cleared, the press is stopped only while the combat cycler is executing
        // an ability or spell.
        if (whenNotCasting && Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount > 0)
        {
            return;
        }
        if (!whenNotCasting && Tracker.ST.uiController.combatCycler && Tracker.ST.uiController.combatCycler.combatAbilities.executingAbilityOrSpell)
        {
            return;
        }

        if (Tracker.ST.keyMapperController.holdStartText.activeSelf)
        {
            return;
        }

        // Return counts only on the frame it goes down, as the gamepad buttons do, so holding it
        // does not resubmit once preventDoubleEvent runs out.
        if (gameObject.activeSelf && (Input.GetKeyDown(KeyCode.Return) || (Tracker.ST.keyMapperController.gpadSouth[0] && allowA) || (Tracker.ST.keyMapperController.gpadWest[0] && allowX))) {
            if (CheckBlock())
            {
                return;
            }
            // True only when an allowed gamepad button caused the press; a Return press sets it
            // false, so the most recent input type wins.
            Tracker.ST.database.usingController = (Tracker.ST.keyMapperController.gpadSouth[0] && allowA) || (Tracker.ST.keyMapperController.gpadWest[0] && allowX);

            if (Tracker.ST.database.usingController && !Tracker.ST.settingsController.mouseWJoystick)
            {
                Cursor.visible = false;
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
            // With onlyWhenDropDown set, the press never reaches the submit: it only closes the
            // Dropdown, and only when this object has more than one child.
            if (onlyWhenDropDown) {
                if (transform.childCount > 1) {
                    gameObject.GetComponent<Dropdown>().Hide();
                }
                return;
            }
            if (onlyWhenInInventory) {
                // && binds tighter than ||, so this returns when none of the five inventory panels
                // is showing, and also whenever settingsToggle is on.
                if (!Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.displayAbilities && !Tracker.ST.uiController.displaySpells && !Tracker.ST.uiController.displaySkills && !Tracker.ST.uiController.lookingAtTraits || Tracker.ST.uiController.settingsToggle)
                {
                    return;
                }
            }
            if (notWhenInMenu && Tracker.ST.uiController.aMenuIsOpen) {
                return;
            }
            if (onlyWhenInMenu && !Tracker.ST.uiController.aMenuIsOpen) {
                return;
            }
            if (onlyWhenCamping && !Tracker.ST.toggleLight.camping) {
                return;
            }
            if (onlyWhenInSettings && !Tracker.ST.uiController.settingsToggle) {
                return;
            }
            print("3");
            // Checked before the shared lock and the selection change, so a controller whose button
            // is not the selected one leaves the press to the one that is.
            if (onlyButtonsIfSelected && Tracker.ST.buttonHighlighter.myTarget != gameObject) {
                return;
            }
            if (Tracker.ST.dayNightController.preventDoubleEvent > 0f) {
                return;
            }
            // Set to 0.1 before the submit so any handler the submit runs already sees the lock
            // held; it is then raised to clickTimeResetAmount.
            Tracker.ST.dayNightController.preventDoubleEvent = 0.1f;
            if (setEventObject && !onlyWhenInInventory) {
                EventSystem.current.SetSelectedGameObject(gameObject);
            } else if (setEventObject && onlyWhenInInventory) {
                // IndexOf returns -1 when the current character is not in the party list; that
                // character has no slot to select.
                int index = Tracker.ST.partyController.allCharacterStats.IndexOf(Tracker.ST.uiController.characterStats);
                print("Index: " + index);
                if (index >= 0)
                    EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ui_playerSlots[index]);
            }
            ExecuteEvents.Execute(thisButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Tracker.ST.dayNightController.preventDoubleEvent = clickTimeResetAmount;
        } 
    }
    /// <summary>
    /// True when any non-null entry of blockedByActive is active in the hierarchy; an empty list
    /// never blocks.
    /// </summary>
    public bool CheckBlock() {
        for (int i = 0; i < blockedByActive.Count; i++) {
            if (blockedByActive[i] && blockedByActive[i].activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }
}
