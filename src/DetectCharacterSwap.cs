/*
 * Marks the UI slot under the pointer as the target for swapping party characters or formation
 * positions, and does nothing during combat. On enter, while a drag runs or a press on a character
 * continues over a player slot, it records the pressed character as the first swap item if none is
 * set. It then makes itself the second swap item and tints itself cyan when its DragObject allows
 * that kind of swap. On exit it restores the saved color and clears the second item. The pointer
 * handlers only forward to the public Simulate methods.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DetectCharacterSwap : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UIController uiController;
    public Color originalColor;
    public DragObject thisDrag;
    public bool formation;

    public void SimulateOnEnter()
    {
        if (SceneController.sceneController.inCombat)
        {
            return;
        }
        // Player slots are recognised by object name, so renaming them disables the press path.
        if (uiController.isDragging || (uiController.downOnCharacter && this.gameObject.name.Contains("UI_PlayerSlot_")))
        {
            if (uiController.downOnCharacter && this.gameObject.name.Contains("UI_PlayerSlot_"))
            {
                // An existing first item is kept rather than replaced.
                if (!uiController.itemToSwap1)
                {
                    uiController.itemToSwap1 = uiController.downCharObject;
                }
            }
            else
            {
                // The pending character press is cleared here so it does not carry over into later
                // enters.
                Tracker.ST.uiController.downOnCharacter = false;
                uiController.downCharObject = null;
            }

            // A character swap needs the first item to be a player slot and this object not to be
            // a formation slot.
            if (uiController.ui_playerSlots.Contains(uiController.itemToSwap1) && !formation)
            {
                uiController.itemToSwap2 = this.gameObject;
                if (thisDrag == null)
                {
                    // The DragObject is looked up once and cached. Without one, the slot still
                    // becomes the target but is not tinted.
                    thisDrag = this.gameObject.GetComponent<DragObject>();
                }
                if (thisDrag != null)
                {
                    if (thisDrag.characterSwap || Tracker.ST.uiJoystickController.movingCharacter)
                    {
                        Image img = GetComponent<Image>();
                        // The color is saved before tinting so that SimulateOnExit can restore it.
                        originalColor = img.color;
                        img.color = new Color(0f, 1f, 1f, 1f);
                    }
                }
            }

            // The formation check is independent of the character check above, so both branches
            // can run on one enter.
            if (uiController.itemToSwap1 && uiController.itemToSwap1.name.Contains("Form") && this.name.Contains("Form"))
            {
                uiController.itemToSwap2 = this.gameObject;
                if (thisDrag == null)
                {
                    thisDrag = this.gameObject.GetComponent<DragObject>();
                }
                if (thisDrag != null)
                {
                    if (thisDrag.formationSwap)
                    {
                        Image img = GetComponent<Image>();
                        originalColor = img.color;
                        img.color = new Color(0f, 1f, 1f, 1f);
                    }
                }
            }
        }
            
    }

    public void OnPointerEnter (PointerEventData eventData)
    {
        SimulateOnEnter();
    }

    public void SimulateOnExit()
    {
        // Without a cached DragObject, exit returns before clearing itemToSwap2.
        if (thisDrag == null)
        {
            return;
        }
        if (uiController.isDragging)
        {
            // The color is restored only during a drag, when both the dragged item and this slot
            // allow a swap.
            if (uiController.itemToSwap1Drag.formationSwap || uiController.itemToSwap1Drag.characterSwap)
            {
                if (thisDrag.characterSwap || thisDrag.formationSwap)
                {
                    print("Exiting");
                    GetComponent<Image>().color = originalColor;
                }
            }
        }

        uiController.itemToSwap2 = null;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SimulateOnExit();
    }
}
