/*
 * Turns a UI Image into a drag source for inventory, drop-chest, brew, skill, quick-bar, character
 * and formation slots, and keeps its state in a shared UIController. A left press runs
 * SimulateOnMouseDown, which finds the current item from the name of the selected object. Starting
 * a drag runs SimulateOnBeginDrag, which records this slot as itemToSwap1, sets isDragging and
 * readyToSwap, and creates an icon that follows the pointer. Ending the drag runs
 * SimulateOnMouseUp, which destroys the icon and picks one swap action from the role flags. The
 * Simulate methods are public, so the same press, begin and release sequence can also be driven
 * without pointer events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class DragObject : MonoBehaviour
    , IBeginDragHandler         // OnBeginDrag is called before OnDrag
    , IDragHandler
    , IEndDragHandler
    , IPointerDownHandler
    , IPointerUpHandler
    , IPointerClickHandler
{
    /// <summary>
    /// Default parent for the drag icon. SimulateOnBeginDrag can move the icon to the chest or brew
    /// group instead.
    /// </summary>
    public GameObject nonBlockingGroup;
    public UIController uiController;
    /// <summary>
    /// When true, the icon is projected onto whichever RectTransform is under the pointer on each
    /// drag event. When false, it is projected onto the canvas.
    /// </summary>
    public bool dragOnSurfaces = true;
    /// <summary>
    /// These role flags decide which checks run on press and on drag start, and which UIController
    /// action SimulateOnMouseUp calls. Several can be set at once; in that case the first matching
    /// branch in SimulateOnMouseUp wins.
    /// </summary>
    public bool inventoryItem;
    public bool quickSlotItem;
    public bool skillItem;
    public bool characterSwap;
    public bool formationSwap;
    public bool dropChest;
    public bool brewSlot;
    public bool brewInventory;
    public bool dropSlot;

    // dragging
    public GameObject m_DraggingIcon;
    /// <summary>
    /// The plane that SetDraggedPosition projects the pointer onto. It is set at drag start and may
    /// change while dragging.
    /// </summary>
    RectTransform m_DraggingPlane;

    public float dragDelay = 0.25f;

    /// <summary>
    /// Holds -9999 until an inventory drag computes an absolute index into the party inventory.
    /// After that it keeps the last computed value.
    /// </summary>
    public int inventoryIndex = -9999;

    /// <summary>
    /// Works out which item a press refers to, stores it in uiController.currentItem and returns
    /// false to cancel. It resets lastDraggedIndex and isDragging before any check, so even a
    /// cancelled press clears the earlier drag state.
    /// </summary>
    public bool SimulateOnMouseDown()
    {
        print("SIMULATING MOUSE DOWN");
        Tracker.ST.partyController.lastDraggedIndex = -1;
        uiController.isDragging = false;
        // Presses are ignored while clicking is deactivated (unless camping) or while the input or
        // scroll panel is shown.
        if ((SceneController.sceneController.clickingDeactivated && !Tracker.ST.toggleLight.camping) ||
            uiController.inputController.gameObject.activeSelf || uiController.scrollController.gameObject.activeSelf)
        {
            return false;
        }
        // An open stash blocks presses unless it is a drop stash.
        if (uiController.stashIsOpen && !uiController.currentStashC.dropStash)
        {
            return false;
        }
        // Clears both swap targets so a pair from an earlier swap cannot carry over into this one.
        uiController.itemToSwap1 = null;
        uiController.itemToSwap2 = null;

        if (inventoryItem || dropSlot || brewInventory)
        {
            if (uiController.shopping || uiController.servicing || uiController.training)
            {
                return false;
            }
            uiController.characterStats = uiController.currentCharacter.GetComponent<EntityStats>();
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return false;
            }
            uiController.currentlySelectedItem = EventSystem.current.currentSelectedGameObject;

            string thisName = uiController.currentlySelectedItem.name;
            // Slot names have the form prefix-number with a 1-based number. For example, "Inv-3"
            // splits into ["Inv", "3"].
            string[] strCut = thisName.Split('-');
            print(thisName);
            if (strCut[0].Contains("Inv") || strCut[0].Contains("ItemDrop") || strCut[0].Contains("ItemBrew"))
            {
                print("Selecting Item: " + strCut[0]);
                
                if (strCut.Length > 1)
                {
                    print(strCut[1]);
                }
                // A name with no dash, or with a second part that is not an integer, cancels the
                // press.
                if (strCut.Length > 1)
                {
                    if (!int.TryParse(strCut[1], out int result))
                    {
                        print("Tried to parse char item but failed");
                        print("strCut[1]: " + strCut[1]);
                        return false;
                    }
                } else
                {
                    return false;
                }

                int itemNum = int.Parse(strCut[1]);             
                // An ItemDrop name with no current stash falls through to the final else and reads
                // from the party inventory.
                if (strCut[0].Contains("ItemDrop") && uiController.currentStashC != null)
                {
                    // For example, "ItemDrop-3" selects child 2 of the stash's item container.
                    uiController.currentItem = uiController.currentStashC.itemContainer.transform.GetChild(itemNum - 1).gameObject;
                }
                else if (strCut[0].Contains("ItemBrew")) {
                    uiController.currentItem = SceneController.sceneController.brewController.brewStashHolderC.itemContainer.transform.GetChild(itemNum - 1).gameObject;
                }
                else
                {
                    // Inventory children are offset by itemStartNum. With itemStartNum 10, "Inv-3"
                    // selects child 12 of inventoryHolder.
                    uiController.currentItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(itemNum - 1 + Tracker.ST.partyController.itemStartNum).gameObject;
                }               

                uiController.PlaceAvailabilityHighlighter();
            }
            else if (strCut[0].Contains("Body"))
            {
                // Equipment slots use the same 1-based numbers. For example, "Body-2" selects
                // myWornEquipment[1].
                uiController.currentItem = uiController.characterStats.myWornEquipment[int.Parse(strCut[1]) - 1].gameObject;
            }
            else if (strCut[0].Contains("BrewSlot"))
            {
                print("Moo");
            }

            // On the first selection, the current object also becomes the previous one, so
            // previouslySelectedItem is never left null after a press.
            if (uiController.previouslySelectedItem == null)
            {
                print("Selecting a PREVIOUS object since there was none");
                uiController.previouslySelectedItem = uiController.currentlySelectedItem;
            }

        }
        else if (skillItem)
        {
            // A skill button that is not interactable cancels the press.
            if (!this.gameObject.GetComponent<Button>().interactable)
            {
                return false;
            }
            uiController.currentlySelectedItem = EventSystem.current.currentSelectedGameObject;

            // Skill names are split on underscores, not dashes. A first part containing
            // CombatSkill loads the ability stats.
            if (uiController.currentlySelectedItem.name.Split('_')[0].Contains("CombatSkill"))
            {
                print("MEWO!");
                uiController.FetchAbilityStats();
            }
        }

        return true;
    }


    /// <summary>
    /// Only the left button gets past the early checks. A character-swap slot ignores presses while
    /// brewing, shopping or servicing.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        Tracker.ST.partyController.lastDraggedIndex = -1;
        uiController.isDragging = false;

        if (eventData.button == PointerEventData.InputButton.Right ||
            eventData.button == PointerEventData.InputButton.Middle)
        {
            return;
        }
 
        if (!SimulateOnMouseDown())
        {
            return;
        }

        // On a player slot, the press is recorded in downOnCharacter and downCharObject.
        // OnPointerUp compares downCharObject with itemToSwap1.
        if (this.gameObject.name.Contains("UI_PlayerSlot_"))
        {
            Tracker.ST.uiController.downOnCharacter = characterSwap;
            uiController.downCharObject = this.gameObject;
        }
        // The EventSystem then waits until the pointer moves past the drag threshold before it
        // calls OnBeginDrag, so a plain click does not start a drag.
        eventData.useDragThreshold = true;
    }


    /// <summary>
    /// Finishes the drop here only when itemToSwap1 is the object recorded at press time. In every
    /// case it then clears that press record.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        if (uiController.itemToSwap1 && uiController.itemToSwap1 == uiController.downCharObject)
        {
            print("Early Drag Up");
            SimulateOnMouseUp();
        }
        Tracker.ST.uiController.downOnCharacter = false;
        uiController.downCharObject = null;
    }


    /// <summary>
    /// Only a left-button drag is passed on to SimulateOnBeginDrag.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        print("Begin Drag");
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        SimulateOnBeginDrag();
    }


    /// <summary>
    /// A double click submits the equip button if it is shown and interactable; otherwise it
    /// submits the unequip button under the same conditions. Equip takes priority.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        if (eventData.clickCount == 2)
        {
            if (Tracker.ST.uiController.equipButton.gameObject.activeSelf && Tracker.ST.uiController.equipButton.interactable)
            {
                ExecuteEvents.Execute(Tracker.ST.uiController.equipButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            } else if (Tracker.ST.uiController.unequipButton.gameObject.activeSelf && Tracker.ST.uiController.unequipButton.interactable)
            {
                ExecuteEvents.Execute(Tracker.ST.uiController.unequipButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
        }
    }


    /// <summary>
    /// Checks whether a drag may start, computes inventory indexes, marks this slot as itemToSwap1
    /// and builds the drag icon. It returns true only after the drag plane is chosen.
    /// </summary>
    public bool SimulateOnBeginDrag()
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return false;
            }
        }
        print("SIMULATING ON BEGIN DRAG");

        // Clearing the press record here means OnPointerUp's comparison no longer uses the
        // press-time object.
        uiController.downOnCharacter = false;
        uiController.downCharObject = null;

        if ((SceneController.sceneController.clickingDeactivated && !Tracker.ST.toggleLight.camping) ||
            uiController.inputController.gameObject.activeSelf || uiController.scrollController.gameObject.activeSelf)
        {
            return false;
        }
        if (uiController.stashIsOpen && !uiController.currentStashC.dropStash)
        {
            return false;
        }
        // No drag can start while the skill/ability button holder has children or the location
        // menu is shown.
        if (uiController.skillAbilitySpellButtonHolder.childCount > 0 || uiController.locationSelectMenu.activeSelf)
        {
            return false;
        }
        if (Tracker.ST.cameraController.inCombat && characterSwap)
        {
            return false;
        }
        // Character swaps are also blocked while casting, talking, respeccing, camping, in scene
        // combat or while the disarm panel is shown.
        if (characterSwap)
        {
            if (Tracker.ST.spellDetails.castingSpell || (uiController.talking) || (SceneController.sceneController.inCombat) || (uiController.respeccing)
                || Tracker.ST.toggleLight.camping || (Tracker.ST.uiController.disarmController.gameObject.activeSelf))
            {
                return false;
            }
        }

        if (inventoryItem)
        {
            // If the grandparent's name contains "Dup", the drag comes from the duplicate
            // inventory view. SimulateOnMouseUp and OnEndDrag reset this flag.
            if (base.transform.parent.transform.parent.name.Contains("Dup"))
            {
                uiController.draggingFromDup = true;
            }

            // A slot whose sprite name starts with "UI_" cannot be dragged.
            if (this.GetComponent<Image>().sprite.name.StartsWith("UI_"))
            {
                return false;
            }
            string thisName = this.name;
            string[] strCut = thisName.Split('-');
            if (strCut.Length > 1)
            {
                if (!int.TryParse(strCut[1], out int result))
                {
                    print("Tried to parse char item but failed");
                    print("strCut[1]: " + strCut[1]);
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (!brewSlot)
            {
                if (!uiController.draggingFromDup)
                {
                    // With itemStartNum 10, "Inv-3" gives index 12. Drags from the duplicate view
                    // use dupItemStartNum instead.
                    inventoryIndex = int.Parse(strCut[1]) - 1 + Tracker.ST.partyController.itemStartNum;
                } else
                {
                    inventoryIndex = int.Parse(strCut[1]) - 1 + Tracker.ST.partyController.dupItemStartNum;
                }

                // The index is published on partyController. Presses and the end of a drag reset
                // it to -1.
                Tracker.ST.partyController.lastDraggedIndex = inventoryIndex;
                print("Item drag index: " + inventoryIndex.ToString());
            }            

            // For inventory items, the index is recorded before this check, so it stays set even
            // when shopping, servicing or training cancels the drag.
            if (uiController.shopping || uiController.servicing || uiController.training)
            {
                return false;
            }
        }

        if (dropSlot && this.GetComponent<Image>().sprite.name.StartsWith("UI_"))
        {
            return false;
        }
        if (brewInventory && this.GetComponent<Image>().sprite.name.StartsWith("UI_"))
        {
            return false;
        }

        // These flags are what SimulateOnMouseUp checks before it performs a swap.
        uiController.itemToSwap1Drag = this;
        uiController.isDragging = true;
        uiController.readyToSwap = true;

        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
        {
            return false;
        }
        print("Begin Drag 1");
        // We have clicked something that can be dragged.
        // What we want to do is create an icon for this.
        m_DraggingIcon = new GameObject("icon");

        // The icon is first added as the canvas's last child, then moved into the non-blocking
        // group. SetParent with its default argument keeps its world position.
        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        m_DraggingIcon.transform.SetAsLastSibling();

        m_DraggingIcon.transform.SetParent(nonBlockingGroup.transform);

        // When a chest is open and not set to stay open, the icon goes to the chest group; the
        // brew group overrides both when brewing.
        if (uiController.currentStashC && uiController.currentStashC.stashBase.open && !uiController.currentStashC.stashBase.stayOpen && !characterSwap)
        {
            m_DraggingIcon.transform.SetParent(Tracker.ST.uiController.dropChestNonBlockingGroup.transform);
        }
        if (Tracker.ST.uiController.brewing)
        {
            m_DraggingIcon.transform.SetParent(Tracker.ST.uiController.brewNonBlockingGroup.transform);
        }

        // The icon is also registered in gameVariables.draggedObjects.
        Tracker.ST.gameVariables.draggedObjects.Add(m_DraggingIcon);

        var image = m_DraggingIcon.AddComponent<Image>();
        // The icon shows the same sprite as this slot.
        image.sprite = GetComponent<Image>().sprite;
        print("Begin Drag 3");

        // For non-character, non-brew drags, the number from the selected object's name becomes
        // rememberItemInvNum. It uses the duplicate offset only when the grandparent is named
        // exactly "AllDupSlots".
        if (!characterSwap && !brewSlot)
        {
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return false;
            }

            string[] splitName = EventSystem.current.currentSelectedGameObject.name.Split('-');
            if (splitName.Length == 1)
            {
                return false;
            }
            if (EventSystem.current.currentSelectedGameObject.transform.parent.transform.parent.name != "AllDupSlots")
            {
                uiController.rememberItemInvNum = int.Parse(splitName[1]) - 1 + Tracker.ST.partyController.itemStartNum;
            } else
            {
                uiController.rememberItemInvNum = int.Parse(splitName[1]) - 1 + Tracker.ST.partyController.dupItemStartNum;
            }
        }


        print("Begin Drag 4");
        print(this.gameObject.name);
        uiController.itemToSwap1 = this.gameObject;
        uiController.currentlySelectedItem = uiController.itemToSwap1;
        // Character and formation icons are drawn at 75% scale. Character icons are also mirrored
        // by negating their x scale.
        if (characterSwap || formationSwap)
        {
            image.transform.localScale *= 0.75f;

            if (characterSwap)
            {
                image.transform.localScale = new Vector3(image.transform.localScale.x * -1f, image.transform.localScale.y, image.transform.localScale.z);
            }
        }
        if (dragOnSurfaces)
            m_DraggingPlane = transform as RectTransform;
        else
            m_DraggingPlane = canvas.transform as RectTransform;

        return true;
    }

    /// <summary>
    /// Moves the icon on each drag event for as long as the icon exists.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    /// <summary>
    /// Projects the screen pointer onto the drag plane using the press camera. When the projection
    /// fails, the icon stays where it was. On success, the icon also takes the plane's rotation.
    /// </summary>
    private void SetDraggedPosition(PointerEventData data)
    {
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // RectTransformUtility.ScreenPointToWorldPointInRectangle
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    /// <summary>
    /// For a non-left button, only the duplicate-view flag is cleared.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            Tracker.ST.uiController.draggingFromDup = false;
            return;
        }
        SimulateOnMouseUp();
    }

    /// <summary>
    /// Destroys the drag icon and runs one drop action, chosen by the role flags, against
    /// itemToSwap1 and itemToSwap2. It then resets the shared drag state.
    /// </summary>
    public void SimulateOnMouseUp()
    {
        if (Tracker.ST.uiController.brewing || Tracker.ST.uiController.shopping || Tracker.ST.uiController.servicing)
        {
            if (characterSwap)
            {
                return;
            }
        }
        print("SIMULATING MOUSE UP");

        if ((SceneController.sceneController.clickingDeactivated && !Tracker.ST.toggleLight.camping) ||
            uiController.inputController.gameObject.activeSelf || uiController.scrollController.gameObject.activeSelf)
        {
            Tracker.ST.uiController.draggingFromDup = false;
            return;
        }

        print("ending drag");
        if (m_DraggingIcon != null)
            Destroy(m_DraggingIcon);

        uiController.isDragging = false;

        // isDragging was cleared just above, so the action runs whenever readyToSwap is set and
        // itemToSwap1 exists.
        if (!uiController.isDragging && uiController.readyToSwap && uiController.itemToSwap1 != null)
        {
            // Caches the current item's itemBase from its ItemHolder before any action reads it.
            if (uiController.currentItem != null)
            {
                uiController.currentItemBase = uiController.currentItem.GetComponent<ItemHolder>().itemBase;
            }

            print("end drag 1");
            if (brewSlot)
            {
                uiController.SendPotionToSelectedSlot();
            } else
            {
                print("end drag 2");
                print(uiController.swapOverride);
                // && binds tighter than ||, so any inventory item, or any drag while brewing,
                // takes the PerformSwap branch. The role-flag checks apply only to the itemToSwap2
                // case. For example, a skill item dragged while brewing reaches PerformSwap, not
                // PlaceSkillInQuickBar.
                if (inventoryItem || uiController.brewing || (Tracker.ST.uiController.itemToSwap2 != null && Tracker.ST.uiController.itemToSwap2.name != "BrewSlot") && !characterSwap && !formationSwap && !skillItem && !quickSlotItem)
                {
                    // An inventory item dropped on an object named "BrewSlot" skips PerformSwap.
                    if (!(inventoryItem && (Tracker.ST.uiController.itemToSwap2 != null && Tracker.ST.uiController.itemToSwap2.name == "BrewSlot")))
                    {
                        uiController.PerformSwap();
                    }
                } else if (skillItem)
                {
                    uiController.PlaceSkillInQuickBar();
                } else if (quickSlotItem)
                {
                    uiController.SwapQuickBarSlots();
                } else if (characterSwap)
                {
                    uiController.PerformCharacterSwap();
                } else if (formationSwap)
                {
                    // Formation swaps happen only while formationToggle is on.
                    if (Tracker.ST.uiController.formationToggle)
                    {
                        uiController.PerformFormationSwap();
                    }
                }
            }
        }

        // This cleanup runs whether or not an action ran.
        Tracker.ST.partyController.lastDraggedIndex = -1;
        uiController.swapOverride = false;

        Tracker.ST.uiController.chestOverlay.gameObject.SetActive(false);
        Tracker.ST.uiController.draggingFromDup = false;
    }

    /// <summary>
    /// Returns the nearest T, starting with go itself and then walking up its ancestors. Returns
    /// null if go is null or no T is found.
    /// </summary>
    static public T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
