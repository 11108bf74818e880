/*
 * Describes one tutorial step and, on wake, resolves the UI objects it starts from and points to.
 * KeepUpdated fills two indices from item lookups and converts inventory indices into a
 * page-relative slot. It then reads named fields of the UI controller by reflection, either as a
 * single object or as an entry in a list of GameObjects, Images or Texts, chosen by startType and
 * pointType. Awake and ReWake run the same setup: KeepUpdated, optional messages through the
 * floating trigger, then starting the step's trigger. ReWake also applies the tutorial flags that
 * OnEnable sets. A drag simulator, when set, is aimed at the resolved objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TutorialObject : MonoBehaviour {
    public List<Image> controllerAssist = new List<Image>();
    [TextArea(5, 20)] public string dialogue;
    [TextArea(5, 20)] public string androidDialogue;
    [TextArea(5, 20)] public string controllerDialogue;
    public bool controllerOnly;
    public Sprite characterImage;
    public GameObject startFromThis;
    public string characterReference = "";
    public string startFromThisUI = "";
    public string startType = "GameObject";
    public string itemToFillStarterUIIndex = "";
    public string pointToThisUI = "";
    public string sendUIMessage = "";
    public bool starterIsInUI = false;
    public bool forceNonUIPointer = false;
    public bool forceNoRegularPointer = false;
    public GameObject pointToThis;
    public List<GameObject> extraPointTos;
    public bool invokeToGetPointer = false;
    public bool pointerNotInUI = false;
    public bool useSubPointer;
    public GameObject cycleOnThisObject;
    public string pointType = "GameObject";
    public string itemToFillPointerUIIndex = "";
    /// <summary>
    /// 9999 means no index: KeepUpdated then reads the named field as a single object instead of
    /// indexing a list.
    /// </summary>
    public int uiThingIndex = 9999; //actual value in uicontroller
    public int uiThingIndex2 = 9999; //actual value in uicontroller
    public int characterSlot = 9999;
    public string characterSlotItemName = "";
    public string uiBoolToCheck = "";
    public string vbBoolToCheck = "";
    public string gvBoolToCheck = "";
    public string characterInPosition = "";
    public string secondarySendMessage = "";
    public bool useText1 = true;
    public AudioClip playSound;
    public int dialogueSound;
    public float initialStartTime;
    public float repeatTime;
    public int shiftToActionDropdownIndex = 9999;
    public string spellName = "";
    public bool finishedThisStep;
    public bool hasUIPhase;
    public bool bothUI;
    public bool inventoryOnly;
    public bool realTime = true;
    public string requiredToKeepActive = "";
    public bool showPointersOnlyInUI;
    public bool showPointersOnlyOutOfUI;
    public bool showPointersInBoth;
    public string conditionToPause = "";
    public string gameObjectMustMatchCompare = "";
    public bool conditionCompareBool = true;
    public int characterPosition;
    public bool completesOnPointer;
    public bool completesOnCycleObject;
    public bool noPointers;
    public bool longUIPointer;
    public bool arcUIPointer;
    public bool circleUIPointer;
    public bool checkBoolReq = false;
    public bool keepUpdated;
    public bool cycleOnRepeat;
    public TriggerController myTrigger;
    public DragSimulator dragSimulator;
    public bool ranAwake = false;
    public bool showAcceptButton;
    public bool useBackdrop1;
    public bool useBackdrop2;
    public bool useBackdrop3;
    public bool useText2;
    public bool useText3;
    public bool waitForContinue;
    public bool waitForCombatAction;
    public bool waitingForCombatAction;
    public bool disableInteractionOnCycle;
    public bool dontAllowClickThrough;
    public bool enableHighlighter;
    public bool enterTutorial;
    public bool exitTutorial;
    public bool allowSkipOnly;
    public bool allowDelayOnly;
    public bool inUITutorial;
    /// <summary>
    /// enterTutorial and exitTutorial each set the scene's tutorial flag; if both are set,
    /// exitTutorial wins because it runs second.
    /// </summary>
    public void OnEnable() {
        if (enterTutorial) { SceneController.sceneController.inTutorial = true; }
        if (exitTutorial) { SceneController.sceneController.inTutorial = false; }
    }
    public void Awake()
	{
        print("- " + this.name);
        // Recorded so that later activations call ReWake, since Awake does not run again.
        ranAwake = true;
        // Indices and targets are resolved first, so pointToThis and startFromThis are already
        // filled when the messages go out and the trigger starts.
        KeepUpdated();
        if (secondarySendMessage != "") { DoFunction(secondarySendMessage); }
        if (sendUIMessage != "") { Tracker.ST.floatingTrigger.SendUIMEssage(sendUIMessage); }
        if (myTrigger) { myTrigger.gameObject.SetActive(true); myTrigger.TriggerInitiate(); }

    }
    /// <summary>
    /// Repeats Awake's setup for a step that was already awake, and also applies the enter and exit
    /// tutorial flags that OnEnable otherwise covers.
    /// </summary>
    public void ReWake() {
        if (enterTutorial) { SceneController.sceneController.inTutorial = true; }
        if (exitTutorial) { SceneController.sceneController.inTutorial = false; }
        KeepUpdated();
        if (secondarySendMessage != "") { DoFunction(secondarySendMessage); }
        if (sendUIMessage != "") { Tracker.ST.floatingTrigger.SendUIMEssage(sendUIMessage); }
        if (myTrigger) { myTrigger.gameObject.SetActive(true); myTrigger.TriggerInitiate(); }
    }
    public void KeepUpdated() {
        // Any name other than the two keywords is looked up as a specific item in the group
        // inventory; Equippable and Consumable take the first matching item instead.
        if (itemToFillStarterUIIndex != "" && itemToFillStarterUIIndex != "Equippable" && itemToFillStarterUIIndex != "Consumable") {
            uiThingIndex2 = Parser.FindItemIndexInGroupInv(itemToFillStarterUIIndex);
        }
        else if (itemToFillStarterUIIndex == "Equippable") {
            uiThingIndex2 = Parser.FindFirstEquippableItem();
            // For body slots, the pointer index takes the UI's current body slot when it is still
            // unset (9999) or when the selected item is the start object; a later pointer item
            // lookup can still overwrite it.
            if (pointToThisUI == "bodySlots") {
                if (Tracker.ST.uiController.currentlySelectedItem == startFromThis && uiThingIndex != 9999) {
                    uiThingIndex = Tracker.ST.uiController.currentBodySlotInt;
                }
                else if (uiThingIndex == 9999) {
                    uiThingIndex = Tracker.ST.uiController.currentBodySlotInt;
                }
            }
        }
        else if (itemToFillStarterUIIndex == "Consumable") {
            uiThingIndex2 = Parser.FindFirstConsumableItem();
        }
        if (itemToFillPointerUIIndex != "" && itemToFillPointerUIIndex != "Equippable" && itemToFillPointerUIIndex != "Consumable")
        {
            uiThingIndex = Parser.FindItemIndexInGroupInv(itemToFillPointerUIIndex);
        }
        else if (itemToFillPointerUIIndex == "Equippable") {
            uiThingIndex = Parser.FindFirstEquippableItem();
        }
        else if (itemToFillPointerUIIndex == "Consumable") {
            uiThingIndex = Parser.FindFirstConsumableItem();
        }
        // An index of 999999 is skipped; any other index makes FixInventoryIndex page the
        // inventory forward until the index is no longer past the last visible slot.
        if (startFromThisUI == "ItemInvSlot" && uiThingIndex2 != 999999) {
            uiThingIndex2 = FixInventoryIndex(uiThingIndex2);
        }
        if (pointToThisUI == "ItemInvSlot" && uiThingIndex != 999999) {
            uiThingIndex = FixInventoryIndex(uiThingIndex);
        }
        if (pointToThisUI != "" && invokeToGetPointer == false) {
            if (pointToThisUI == "ItemInvSlot") {
                // The absolute inventory index becomes a slot on the current page: with 12 slots,
                // item 27 maps to slot 3.
                uiThingIndex = uiThingIndex % (int)Tracker.ST.uiController.inventorySlots;
            }
            // 9999 means a single field: its value is cast by pointType and its GameObject is
            // used.
            if (uiThingIndex == 9999) {
                if (pointType == "GameObject") {
                    pointToThis = (GameObject)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController);
                }
                else if (pointType == "Image") {
                    pointToThis = ((Image)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController)).gameObject;
                }
                else if (pointType == "Text") {
                    pointToThis = ((Text)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController)).gameObject;
                }
            }
            else if (pointToThisUI == "Character") {
                // Out of combat the index selects a party member; in combat the current combat
                // entity is used and the index is ignored.
                if (!SceneController.sceneController.inCombat) { pointToThis = Tracker.ST.partyController.partyMembers[uiThingIndex];}
                else { pointToThis = Tracker.ST.uiController.combatCycler.currentEntity; }
            }
            else if (pointType == "GameObject") {
                // Otherwise the field is read as a list of the pointType's component type and the
                // index selects its entry.
                pointToThis = ((List<GameObject>)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex].gameObject;
            }
            else if (pointType == "Image") {
                pointToThis = ((List<Image>)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex].gameObject;
            }
            else if (pointType == "Text") {
                pointToThis = ((List<Text>)Tracker.ST.uiController.GetType().GetField(pointToThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex].gameObject;
            }
        }
        // With invokeToGetPointer, pointToThisUI names a message instead, and the object returned
        // by the floating trigger replaces the pointer.
        if (invokeToGetPointer) {
            pointToThis = DoFunction(pointToThisUI);
        }
        if (startFromThisUI != "") {
            if (uiThingIndex2 == 9999) {
                if (startType == "GameObject")
                {
                    startFromThis = (GameObject)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController);
                }
                else if (startType == "Image")
                {
                    startFromThis = ((Image)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController)).gameObject;
                }
                else if (startType == "Text")
                {
                    startFromThis = ((Text)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController)).gameObject;
                }
            }
            else if (uiThingIndex2 != 999999) {
                if (startFromThisUI == "ItemInvSlot")
                {
                    uiThingIndex2 = uiThingIndex2 % (int)Tracker.ST.uiController.inventorySlots;
                }
                if (startFromThisUI == "Character")
                {
                    if (!SceneController.sceneController.inCombat) { startFromThis = Tracker.ST.partyController.partyMembers[uiThingIndex2]; }
                    else { startFromThis = Tracker.ST.uiController.combatCycler.currentEntity; }
                }
                else if (startType == "GameObject")
                {
                    startFromThis = ((List<GameObject>)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex2].gameObject;
                }
                else if (startType == "Image")
                {
                    startFromThis = ((List<Image>)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex2].gameObject;
                }
                else if (startType == "Text")
                {
                    startFromThis = ((List<Text>)Tracker.ST.uiController.GetType().GetField(startFromThisUI).GetValue(Tracker.ST.uiController))[uiThingIndex2].gameObject;
                }
            }
        }
        if (dragSimulator) {
            dragSimulator.dragToImage = pointToThis; 
            // Setup runs again only when both ends exist and the start object has changed, so
            // repeated updates with the same start do not repeat it.
            if (startFromThis && pointToThis && dragSimulator.draggedReferenceImage != startFromThis) {
                dragSimulator.draggedReferenceImage = startFromThis;
                dragSimulator.Setup();
            }
            
        }
    }
    public GameObject DoFunction(string messageToSend) {
        // Returns whatever object the floating trigger's SendAMessage hands back; Awake and ReWake
        // ignore it, while KeepUpdated uses it as the pointer.
        return Tracker.ST.floatingTrigger.SendAMessage(messageToSend);
    }
    public int FixInventoryIndex(int i) {
        int pagesTurned = 0;
        print ("From List: " + this.name);
        print("startFromThisUI: " + startFromThisUI);
        print("pointToThisUI: " + pointToThisUI);
        
        Tracker.ST.uiController.ChangeInventoryRangeMax(0);
        // After ChangeInventoryRangeMax(0), loops while i lies past the last shown slot,
        // itemStartNum plus inventorySlots minus 1; each pass turns one page, and the counter
        // stops the loop after 100 pages.
        while (i > Tracker.ST.partyController.itemStartNum + Tracker.ST.uiController.inventorySlots - 1 && pagesTurned < 100) {
            print("Changing page: " + i.ToString());
            print("Against: " + (Tracker.ST.partyController.itemStartNum + Tracker.ST.uiController.inventorySlots - 1).ToString());
            Tracker.ST.uiController.ChangeInventoryRange(1);
            pagesTurned += 1;
        }
        // The index comes back unchanged; only the visible inventory page has moved.
        return i;
    }
    public List<int> helpersByIndex = new List<int>();
}
