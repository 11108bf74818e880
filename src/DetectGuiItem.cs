/*
 * Marks an inventory, stash or brew slot as the drop target while an item is being dragged. On
 * enter it sets itself as the second swap item. For items whose names contain ItemBrew, it points
 * the first or second stash on the UI controller at the brew stash holder and sets swapOverride.
 * Drop-stash slots and dragged items named ItemDrop also set swapOverride. On exit during a drag,
 * it clears the second swap item and, for a drop stash, resets swapOverride.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DetectGuiItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UIController uiController;
    public bool dropStash;
    public bool brewSlot;
    public bool brewInventory;
    public GameObject itemAtEnter;

    public void SimulateOnEnter()
    {
        if (uiController.isDragging)
        {

            print("entered: " + name);
            // The target is recorded before the null check, so it is set even when no first item
            // exists.
            uiController.itemToSwap2 = this.gameObject;
            if (uiController.itemToSwap1 == null)
            {
                return;
            }

            // The origin is decided by name: a first item from the brew inventory routes its
            // source stash to the brew stash holder.
            if (Tracker.ST.uiController.itemToSwap1.name.Contains("ItemBrew"))
            {
                print("slot 1 is from Brew Inventory");
                Tracker.ST.uiController.swapOverride = true;
                Tracker.ST.uiController.firstStash = SceneController.sceneController.brewController.brewStashHolderC.gameObject;
                Tracker.ST.uiController.firstStashC = SceneController.sceneController.brewController.brewStashHolderC;
            }

            // The same check on the target slot sets the second stash instead.
            if (Tracker.ST.uiController.itemToSwap2.name.Contains("ItemBrew"))
            {
                print("slot 1 is from Brew Inventory");
                Tracker.ST.uiController.swapOverride = true;
                Tracker.ST.uiController.secondStash = SceneController.sceneController.brewController.brewStashHolderC.gameObject;
                Tracker.ST.uiController.secondStashC = SceneController.sceneController.brewController.brewStashHolderC;
            }

            if (!dropStash)
            {
                uiController.itemToSwap2 = this.gameObject;
                if (Tracker.ST.uiController.itemToSwap1.name.Contains("ItemBrew"))
                {
                    print("slot 2 is from Brew Inventory");
                    Tracker.ST.uiController.swapOverride = true;
                    Tracker.ST.uiController.firstStash = SceneController.sceneController.brewController.brewStashHolderC.gameObject;
                    Tracker.ST.uiController.firstStashC = SceneController.sceneController.brewController.brewStashHolderC;
                }

            }
            else
            {
                // A drop stash always forces swapOverride, and SimulateOnExit resets it when the
                // pointer leaves.
                uiController.swapOverride = true;
                uiController.itemToSwap2 = this.gameObject;
            }

            // For other slots, exit does not reset the override that an ItemDrop source sets here.
            if (Tracker.ST.uiController.itemToSwap1.name.Contains("ItemDrop"))
            {
                Tracker.ST.uiController.swapOverride = true;
            }
        }
    }

    public void OnPointerEnter (PointerEventData eventData)
    {
        SimulateOnEnter();
    }

    public void SimulateOnExit()
    {
        if (uiController.isDragging)
        {
            // The target is cleared only while dragging; leaving after the drag has ended keeps
            // the last target.
            uiController.itemToSwap2 = null;
            if (dropStash)
            {
                uiController.swapOverride = false;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SimulateOnExit();
    }
}
