/*
 * Redraws the visible page of the party's shared inventory grid. It first clears leftover
 * stack-count labels and blink effects from the previous draw, then walks the inventory and
 * dresses only the indices inside the current page window. For each of those it resets the slot,
 * then sets its frame, status overlays, sell marker, icon, usability tint and optional blinker.
 * Item data comes from partyController.inventoryItems, and the matching scene objects come from
 * inventoryHolder's children; the code treats entry q and child q as the same item. The slot
 * arrays are indexed by position on the page, not by inventory index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Rect = UnityEngine.Rect;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;


public partial class UIController : MonoBehaviour
{

    /// <summary>
    /// Must run again whenever the items, itemStartNum, the selected item or the trade mode change,
    /// because every slot is rebuilt from scratch on each call.
    /// </summary>
    public void PopulateSharedInventory()
    {

        // Nothing is drawn while the scene controller reports a menu is open.
        if (SceneController.sceneController.inMenu)
            return;



        print("Populating Shared Inventory");

        // Labels are hidden first because Destroy only takes effect at the end of the frame, so
        // without this step the old numbers would stay visible for the rest of it.
        for (int i = 0; i < itemNumberHolder.childCount; i++)
        {
            itemNumberHolder.GetChild(i).gameObject.SetActive(false);
           
        }
        // Each label created further down is parented here, so this loop removes every label from
        // the previous call before new ones are made.
        foreach(Transform trans in itemNumberHolder)
        {
           Destroy(trans.gameObject);

        }

        // Current page is itemStartNum / advanceBy + 1 and the total is Count / advanceBy, both by
        // integer division. With itemStartNum 20, advanceBy 10 and 35 items, this shows "3 / 3".
        // The value used is the one before the clamp on the next line.
        pageDisplayBox.text = ( (partyController.itemStartNum / advanceBy) + 1).ToString() + " / " + ( (partyController.inventoryItems.Count / advanceBy) ).ToString();
        // Keeps the window start within 0 and the configured inventory size.
        partyController.itemStartNum = Mathf.Clamp(partyController.itemStartNum, 0, Tracker.ST.gameVariables.myVariables.inventoryItemCount);

        print("ItemStart Num: " + (partyController.itemStartNum).ToString());

        // Runs backwards so that RemoveAt does not shift entries the loop has not reached yet.
        for (int i = itemBlinkers.Count -1; i > -1; i--)
        {
            if (itemBlinkers[i] == null)
            {
                itemBlinkers.RemoveAt(i);
            }
            else
            {
                // The slot's scale and colour are put back to normal before the blinker goes, so a
                // slot caught mid-blink is not left enlarged or tinted.
                itemBlinkers[i].transform.localScale = Vector3.one;
                if (itemBlinkers[i].imageToBlink != null)
                    itemBlinkers[i].imageToBlink.color = Color.white;
                // Only the ButtonBlinker component is destroyed, not the slot object it sits on.
                Destroy(itemBlinkers[i]);

            }
        }
        // Empties the list so it only holds blinkers added during this call.
        itemBlinkers.Clear();

        // Diagnostic counts for the item list, its companion list, the holder's children and the
        // cached slot images.
        print("IB Count: " + partyController.inventoryItems.Count.ToString());
        print("SB Count: " + partyController.inventoryItemsSB.Count.ToString());
        print("Item Count: " + partyController.inventoryHolder.childCount.ToString());
        print("ItemInvSlotImage Count: " + ItemInvSlotImage.Count.ToString());

        // Every inventory index is visited, but only those inside the page window do any work.
        for (int q = 0; q < partyController.inventoryItems.Count; q++)
        {

            if (partyController.inventoryItems[q] == null)
            {
                print(q.ToString() + " was null");
            }
            else
            {
                // The item names are logged only when the list and the holder's child count
                // disagree, which is when the q-to-child pairing used below may not hold.
                if(partyController.inventoryHolder.childCount != partyController.inventoryItems.Count)
                    print(q.ToString() + " / " + partyController.inventoryItems[q].prefabName);
            }


            
            // Indices beyond the configured inventory size are ignored.
            if (q <= (Tracker.ST.gameVariables.myVariables.inventoryItemCount - 1))
            {
                if (partyController.inventoryItems.Count == 0)
                {
                   
                    return;
                }

                // Maps the inventory index to a slot on the page. For example, with itemStartNum
                // 20, index 23 fills slot 3.
                int relativeNum = q - partyController.itemStartNum;

                // The window is half-open: [itemStartNum, itemStartNum + inventorySlots).
                if (q >= partyController.itemStartNum && q < partyController.itemStartNum + inventorySlots)
                {
                    ItemBase myItem = partyController.inventoryItems[q];

                    // A null list entry falls back to the ItemHolder on the matching holder child.
                    if (myItem == null)
                    {
                        print("itemBase was null");
                        myItem = partyController.inventoryHolder.GetChild(q).GetComponent<ItemHolder>().itemBase;
                    }
                    // Slot Image components are looked up once and then kept in the array.
                    if (ItemInvSlotImage[relativeNum] == null)
                    {
                        ItemInvSlotImage[relativeNum] = ItemInvSlot[relativeNum].GetComponent<Image>();
                    }

                    // Resets the slot to a blank look: normal scale, blank sprite, the plain frame
                    // at itemMaterialFrames[9] in white, and overlays 2 to 6 and 8 hidden.
                    // Overlays 1 and 7 are decided below.
                    ItemInvSlot[relativeNum].transform.localScale = Vector3.one;

                    ItemInvSlotImage[relativeNum].sprite = blankSlot;

                    

                    if (ItemInvParentSlotImage[relativeNum] == null)
                    {
                        ItemInvParentSlotImage[relativeNum] = ItemInvSlot[relativeNum].transform.parent.GetComponent<Image>();
                    }
                    ItemInvParentSlotImage[relativeNum].sprite = itemMaterialFrames[9];
                    ItemInvParentSlotImage[relativeNum].color = Color.white;
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(2).gameObject.SetActive(false);
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(3).gameObject.SetActive(false);
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(4).gameObject.SetActive(false);
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(5).gameObject.SetActive(false);
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(6).gameObject.SetActive(false);
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(8).gameObject.SetActive(false);
                    // Overlay 1 marks items the current shopkeeper will buy. Outside shopping or
                    // servicing, or with no shop, it stays hidden.
                    if (shopping || servicing)
                    {
                        if(shopKeeperStats != null && shopKeeperStats.entityController.shopController != null)
                        {
                            if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
                            {
                                // An empty list is created so the Contains check below works when
                                // the shop defines no special items.
                                shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
                            }

                            // The shop accepts an item if its item type, weapon class or material
                            // type is in typeLimitationAcception, or if its prefab name is in
                            // specialItemsIBuy.
                            if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(myItem.m_ItemType.ToString()) ||
                                shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(myItem.m_WeaponClass.ToString()) ||
                                shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(myItem.prefabName) ||
                                shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(myItem.m_MaterialType.ToString()) 
                                )
                            {
                                // Exclusion wins over acceptance: a match on any of the four keys
                                // in itemsThatWillNotBeBought hides the marker even for an
                                // accepted item.
                                if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(myItem.m_ItemType.ToString()) &&
                                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(myItem.m_WeaponClass.ToString()) &&
                                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(myItem.m_MaterialType.ToString()) &&
                                    !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(myItem.prefabName)
                                    )
                                {
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                                }
                                else
                                {
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                ItemInvSlot[relativeNum].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        ItemInvSlot[relativeNum].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
                    }
                    // Overlay 7 is the quality badge. It starts hidden and the modifier loop below
                    // may switch it on.
                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).gameObject.SetActive(false);
                    // Badges and labels are skipped for the "blank_item" filler entries.
                    if (myItem.prefabName != "blank_item")
                    {
                        if(myItem.numberInStack > 1)
                        {
                            // A stack label is made only for stacks of more than one, and only
                            // while the inventory panel (element 0) is open or a shop, service,
                            // training or brewing view is active.
                            if (inventoryUIElements[0].activeSelf || shopping || servicing || training || brewing)
                            {
                                // The shared text box is written before itemDisplayBox is cloned.
                                itemDisplayTextBox.text = myItem.numberInStack.ToString();
                                GameObject itemDispOb = Instantiate(itemDisplayBox, Vector3.zero, Quaternion.identity);
                                itemDispOb.transform.SetParent(itemNumberHolder);
                                Vector3 position = ItemInvSlot[relativeNum].transform.position;
                                // The label is lifted by (inventorySlots − offset) × canvasScale ×
                                // dpiValue, with an offset of 15 below 40 slots and 26 otherwise.
                                // For example, 30 slots at scale 1 and dpi 1 lift it 15 units, and
                                // 48 slots lift it 22.
                                if (inventorySlots < 40)
                                {
                                    position.y += ((inventorySlots - 15) * (canvasScale * Tracker.ST.settingsController.dpiValue));
                                }
                                else
                                {
                                    position.y += ((inventorySlots - 26) * (canvasScale * Tracker.ST.settingsController.dpiValue));
                                }
                                itemDispOb.transform.position = position;
                                itemDispOb.transform.localScale = new Vector3(1, 1, 1);
                                itemDispOb.SetActive(true);
                            }

                        }
                        // Overlay 6 marks items not yet seen in the inventory.
                        if (!myItem.seenInInv)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(6).gameObject.SetActive(true);
                        }
                        // Overlay 8 marks items that need identification and are not yet
                        // identified.
                        if(myItem.needsIdentification && !myItem.identified)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(8).gameObject.SetActive(true);
                        }
                        // For weapons, each modifier is checked in order honed, fine, exquisite,
                        // and only the first of these that is positive sets the badge sprite. A
                        // superior modifier then overrides it with uniqueFrames[4]. Because the
                        // same badge is rewritten for each modifier, the last modifier that
                        // matches decides the sprite.
                        for (int j = 0; myItem.itemAttributeModifiers != null && j < myItem.itemAttributeModifiers.Count; j++)
                        {

                            if(myItem.m_ItemType.ToString() == "Weapon")
                            {
                                if (myItem.itemAttributeModifiers[j].modHoned > 0)
                                {
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[1];
                                }
                                else
                                if (myItem.itemAttributeModifiers[j].modFine > 0)
                                {
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[2];
                                }
                                else
                                if (myItem.itemAttributeModifiers[j].modExquisite > 0)
                                {
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[3];
                                }
                            }
                            
                            if (myItem.itemAttributeModifiers[j].superior)
                            {
                                ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                ItemInvSlot[relativeNum].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[4];
                            }
                            
                        }
                    }

                    // A chest's contents are read from the StashController on the matching holder
                    // child. The contents are counted without the "blank_item" fillers.
                    if (myItem.m_ItemType.ToString() == "Chest")
                    {


                        StashController sController;
                        sController = partyController.inventoryHolder.transform.GetChild(q).GetComponent<StashController>();




                        int estimatedItemCount = sController.stashBase.myItems.Count;
                        for(int i = 0; i < sController.stashBase.myItems.Count; i++)
                        {
                            if(sController.stashBase.myItems[i].prefabName == "blank_item")
                            {
                                estimatedItemCount--;
                            }
                        }
                        // Only one overlay is shown, in this order of priority. A locked chest
                        // gets 5. No fillers at all gets 4. Some real items get 3. None gets 2.
                        // For example, 6 slots holding 2 fillers count as 4 items, which differs
                        // from 6, so overlay 3 is shown. A chest with an empty list has a count of
                        // 0, which equals its size, so it takes the overlay 4 branch.
                        if (sController.stashBase.locked)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(5).gameObject.SetActive(true);
                        }
                        else
                        if (estimatedItemCount == sController.stashBase.myItems.Count)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(4).gameObject.SetActive(true);
                        }
                        else
                        if (estimatedItemCount > 0)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(3).gameObject.SetActive(true);
                        }
                        else
                        if (estimatedItemCount == 0)
                        {
                            ItemInvSlot[relativeNum].transform.parent.transform.GetChild(2).gameObject.SetActive(true);
                        }
                        // A chest can be sold only when it holds no real items. A non-empty chest
                        // also loses any mark for sale.
                        myItem.canBeSold = estimatedItemCount == 0 ? true : false;
                        if (myItem.canBeSold == false)
                        {
                            myItem.markedForSale = false;
                        }
                    }

                    // This check is for "blank_item_1-1", a different name from the "blank_item"
                    // checked above.
                    if (myItem.prefabName != "blank_item_1-1")
                    {
                        // A zero two-handed strength requirement is copied from the one-handed
                        // value, which the strength test below relies on.
                        if (myItem.strReqTwoHanded == 0)
                        {
                            myItem.strReqTwoHanded = myItem.strReq;
                        }

                        // The frame sprite is picked by material index, using the enchanted frame
                        // set when FindEnchantment finds an enchantment.
                        if (FindEnchantment(myItem))
                        {
                            ItemInvParentSlotImage[relativeNum].sprite = itemEnchantedMaterialFrames[(int)myItem.m_MaterialType];
                        }
                        else
                        {
                            ItemInvParentSlotImage[relativeNum].sprite = itemMaterialFrames[(int)myItem.m_MaterialType];
                        }

                        // Unique items other than notes override the material frame with
                        // uniqueFrames[0].
                        if (myItem.unique && myItem.m_ItemType.ToString() != "Note")
                        {
                            ItemInvParentSlotImage[relativeNum].sprite = uniqueFrames[0];
                        }
                        
                    }
                    else
                    {
                        ItemInvParentSlotImage[relativeNum].sprite = itemMaterialFrames[9];
                    }
                    if (currentItem != null)
                    {
                        // The highlighter goes on the slot whose holder child is the currently
                        // selected item.
                        if (currentItem == partyController.inventoryHolder.GetChild(q).gameObject)
                        {

                            PlaceItemHighlighter(ItemInvSlot[relativeNum].gameObject);
                        }
                    }

                    // An unseen spell book starts its signal and is marked seen only when a
                    // "Codex" is in the group inventory. Without one it stays unseen, and later
                    // calls check again.
                    if (!myItem.seenInInv && myItem.m_ItemType.ToString() == "SpellBook")
                    {
                        if (Parser.FindItemInGroupInv("Codex",0) != null)
                        {
                            StartCoroutine(Tracker.ST.invoker.InitializeItemSignal(myItem, ItemInvSlot[relativeNum]));
                            myItem.seenInInv = true;
                        }
                    }
                    if (ItemInvSlotImage[relativeNum] == null)
                    {
                        print("THis is in Error");
                    }
                    // Weapons and shields take their icon from their controller's myDefaultIcon.
                    // Everything else takes the sprite from the SpriteRenderer on the holder
                    // child.
                    if (myItem.m_ItemType.ToString() == "Weapon")
                    {
                        ItemInvSlotImage[relativeNum].sprite = partyController.inventoryHolder.GetChild(q).GetComponent<WeaponController>().myDefaultIcon;
                    }
                    else

                    if (myItem.m_ItemType.ToString() == "Shield")
                    {
                        ItemInvSlotImage[relativeNum].sprite = partyController.inventoryHolder.GetChild(q).GetComponent<ShieldController>().myDefaultIcon;
                    }
                    else
                    {
                        if (partyController.inventoryHolder.GetChild(q) == null)
                        {
                            print("Item is null. It will error right after this");
                        }
                        ItemInvSlotImage[relativeNum].sprite = partyController.inventoryHolder.GetChild(q).GetComponent<SpriteRenderer>().sprite;
                    }

                    // The usability tint applies only to non-blank children, and only when a
                    // character is selected.
                    if (partyController.inventoryHolder.GetChild(q).name != "blank_item" && characterStats)
                    {
                        // The strength check reads modifier 0, so a non-null first entry is
                        // guaranteed here.
                        if (myItem.itemAttributeModifiers == null)
                        {
                            myItem.itemAttributeModifiers = new List<ItemAttributeModifier>();
                        }
                       
                       
                        if (myItem.itemAttributeModifiers.Count > 0)
                        {
                            if (myItem.itemAttributeModifiers[0] == null)
                            {
                                myItem.itemAttributeModifiers[0] = new ItemAttributeModifier();
                            }
                        }
                        else
                        {
                            myItem.itemAttributeModifiers.Add(new ItemAttributeModifier());
                        }

                        string currentCharType = characterStats.entityController.combatController.featController.m_CreatureType.ToString();

                        // The frame turns red if the character's STR is below both the one-handed
                        // and the two-handed requirement, or if a humanoid, animal or Fae-only
                        // restriction fails. Each requirement is reduced by strReqMod and by
                        // modifier 0's modStrReq. For example, strReq 14, strReqMod 2 and
                        // modStrReq 1 give 11, so 10 STR fails if the two-handed value also
                        // exceeds 10.
                        if (((myItem.strReq - myItem.strReqMod - myItem.itemAttributeModifiers[0].modStrReq) > characterStats.totalSTR && (myItem.strReqTwoHanded - myItem.strReqMod - myItem.itemAttributeModifiers[0].modStrReq) > characterStats.totalSTR)
                            || (myItem.usableOnlyByHumanoids && !characterStats.isHumanoid)  || (myItem.usableOnlyByAnimals && !characterStats.isAnimal) || (myItem.usableOnlyByFae && (currentCharType != "Fae")))
                        {
                            // If no parent frame Image is cached, this falls back to the slot's
                            // own Image.
                            if(ItemInvParentSlotImage[relativeNum] == null)
                            {
                                ItemInvParentSlotImage[relativeNum] = ItemInvSlot[relativeNum].GetComponent<Image>();
                            }
                            ItemInvParentSlotImage[relativeNum].color = new Color(1, 0, 0, 1);
                        }

                        else
                        {
                            if (ItemInvParentSlotImage[relativeNum] == null)
                            {
                                ItemInvParentSlotImage[relativeNum] = ItemInvSlot[relativeNum].GetComponent<Image>();
                            }
                            ItemInvParentSlotImage[relativeNum].color = new Color(1, 1, 1, 1);
                        }



                    }
                    else
                    {
                        if (ItemInvParentSlotImage[relativeNum] == null)
                        {
                            ItemInvParentSlotImage[relativeNum] = ItemInvSlot[relativeNum].GetComponent<Image>();
                        }
                        ItemInvParentSlotImage[relativeNum].color = new Color(1, 1, 1, 1);
                    }


                    
                    // Replaces the unit scale set during the reset with the item's own imageScale.
                    ItemInvSlot[relativeNum].transform.localScale = new Vector3(myItem.imageScale, myItem.imageScale, 1);
                    // Items flagged to blink get a blinker that cannot be stopped. It is stored in
                    // itemBlinkers so the next call resets and removes it.
                    if (myItem.blinkUntilEquipped)
                    {
                        ButtonBlinker bBlinker;
                        bBlinker = ItemInvSlot[relativeNum].AddComponent<ButtonBlinker>();
                        bBlinker.color2 = new Color(0, 1, 1, 1);
                        bBlinker.bigSize = new Vector3(1.05f, 1.05f, 1);
                        bBlinker.canBeStopped = false;
                        itemBlinkers.Add(bBlinker);
                    }
                }



            }
        }
        // The duplicate inventory view is refreshed after the main grid, but only while it is
        // open.
        if (duplicateOpen)
        {
            PopulateDuplicateInventory();
        }


    }


}
