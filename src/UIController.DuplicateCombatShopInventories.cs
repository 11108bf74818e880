/*
 * Draws three item grids from scene objects: a paged view of the party inventory (with sell
 * markers during shopping or servicing), the combat item strip, and one page of a shopkeeper's
 * goods. Each populate method walks a list or a holder's children, turns an item position into a
 * slot position by subtracting a start offset, resets the slot, then sets its icon, frame, badges,
 * stack label and highlighter from the item's ItemBase. The paging methods change the offset first
 * and then refill, so the offset must be set before the matching populate call runs. Badges are
 * found by fixed child position under each slot's parent, so the slot prefabs' child order is a
 * rule every method depends on.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    public void PopulateDuplicateInventory()
    {
        print("Populating Shared Inventory");
        // The page label is built from the start number before the clamp below, using integer
        // division: with advanceBy 15, a start of 30 and 40 items it reads "3 / 2".
        dupPageDisplayBox.text = ((partyController.dupItemStartNum / advanceBy) + 1).ToString() + " / " + (partyController.inventoryItems.Count / advanceBy).ToString();

        // Keeps the start offset between 0 and the configured item count, so the slot index
        // derived from it below is not pushed negative by a negative start.
        partyController.dupItemStartNum = Mathf.Clamp(partyController.dupItemStartNum, 0, Tracker.ST.gameVariables.myVariables.inventoryItemCount);

        // Walks backwards so RemoveAt does not shift entries that are still to be visited.
        // Blinkers are set up below with an enlarged size and a tint, so scale and image color are
        // put back to defaults before each component is destroyed.
        for (int i = itemBlinkers.Count - 1; i > -1; i--)
        {
            if(itemBlinkers[i] == null) { itemBlinkers.RemoveAt(i); continue; }

            itemBlinkers[i].gameObject.transform.localScale = Vector3.one;
            if (itemBlinkers[i].imageToBlink != null)
            {
                itemBlinkers[i].imageToBlink.color = Color.white;
            }
            Destroy(itemBlinkers[i]);
        }

        // Leaves the list empty for this pass; blinkers added below belong only to the slots drawn
        // now and are undone the next time this method runs.
        itemBlinkers.Clear();
      
        for (int i = 0; i < inventorySlots; i++)
        {
            if (partyController.inventoryHolder.childCount <= 0) { break; }
        }


        for (int i = 0; i < partyController.inventoryItems.Count; i++)
        {
            // Items at positions at or past the configured inventory item count are never drawn,
            // even if the list holds more.
            if (i <= Tracker.ST.gameVariables.myVariables.inventoryItemCount - 1)
            {
                if (partyController.inventoryItems.Count == 0) { return; }
               
                //For each UI element, add the appropriate inventory object
                int index = i - partyController.dupItemStartNum;

                // Only items inside the visible window get a slot, so index runs from 0 to
                // inventorySlots - 1. For example, with a start of 15 and 15 slots, item 17 goes
                // to slot 2 and item 30 is skipped.
                if (i >= partyController.dupItemStartNum && i < partyController.dupItemStartNum + inventorySlots) {

                    // Item i of inventoryItems is paired with child i of inventoryHolder further
                    // down (chests, highlighter, icons, name check), so the list and the holder's
                    // children must stay in the same order.
                    ItemBase _itemBase = partyController.inventoryItems[i];

                    // Image components are looked up once and cached in the slot arrays, so later
                    // calls reuse them.
                    if (DupItemInvSlotImage[index] == null)
                    {
                        DupItemInvSlotImage[index] = DupItemInvSlot[index].GetComponent<Image>();
                    }

                    //Reset Sprite
                    DupItemInvSlot[index].transform.localScale = Vector3.one;
                    // The slot is reset to the blank sprite and unit scale here; the item's real
                    // icon and scale are set further down, after the badges are decided.
                    DupItemInvSlotImage[index].sprite = blankSlot;

                    //Image background
                    if (DupItemInvParentSlotImage[index] == null)
                    {
                        // The frame Image sits on the slot's parent, whose children hold the
                        // overlay badges addressed by number below.
                        DupItemInvParentSlotImage[index] = DupItemInvSlot[index].transform.parent.GetComponent<Image>();
                    }

                    // Frame 9 is the same frame used for the blank item further down, so every
                    // slot starts as blank with a white tint until the item's material and
                    // usability decide otherwise.
                    DupItemInvParentSlotImage[index].sprite = itemMaterialFrames[9];
                    DupItemInvParentSlotImage[index].color = Color.white;

                    //Disable other tabs
                    DupItemInvSlot[index].transform.parent.transform.GetChild(2).gameObject.SetActive(false); //Chest Empty
                    // Badges from whatever item used this slot before are switched off; the chest,
                    // unseen and unidentified badges are switched back on below only when they
                    // apply.
                    DupItemInvSlot[index].transform.parent.transform.GetChild(3).gameObject.SetActive(false); //Chest Items
                    DupItemInvSlot[index].transform.parent.transform.GetChild(4).gameObject.SetActive(false); //Decor
                    DupItemInvSlot[index].transform.parent.transform.GetChild(5).gameObject.SetActive(false); //Chest Locked 
                    DupItemInvSlot[index].transform.parent.transform.GetChild(6).gameObject.SetActive(false); //Unseen
                    DupItemInvSlot[index].transform.parent.transform.GetChild(8).gameObject.SetActive(false); //Unidentified

                    // Child 1 is shown only while shopping or servicing, when the shopkeeper has a
                    // shop controller, when the item's type, weapon class or material is in the
                    // shop's accepted list, and when none of those nor the prefab name is in the
                    // shop's refused list; every other path hides it.
                    if (shopping || servicing)
                    {
                        if (shopKeeperStats != null && shopKeeperStats.entityController.shopController != null)
                        {
                            // Enum values are compared by their ToString names, so the shop lists
                            // must hold the exact enum member names.
                            if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(_itemBase.m_ItemType.ToString()) ||
                            shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(_itemBase.m_WeaponClass.ToString()) ||
                            shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(_itemBase.m_MaterialType.ToString()))
                            {
                                // The refused list also checks prefabName, so a single prefab can
                                // be refused even when its category is accepted.
                                if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(_itemBase.m_ItemType.ToString()) &&
                                !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(_itemBase.m_WeaponClass.ToString()) &&
                                !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(_itemBase.m_MaterialType.ToString()) &&
                                !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(_itemBase.prefabName))
                                {
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                                }
                                else
                                {
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(1).gameObject.SetActive(false); //General Value
                                }
                            }
                            else
                            {
                                DupItemInvSlot[index].transform.parent.transform.GetChild(1).gameObject.SetActive(false); //General Value
                            }
                        }
                        else
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(1).gameObject.SetActive(false); //General Value
                        }
                    }
                    else
                    {
                        DupItemInvSlot[index].transform.parent.transform.GetChild(1).gameObject.SetActive(false); //General Value
                    }

                    // The quality badge is cleared for every slot here and switched back on by the
                    // modifier loop below.
                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).gameObject.SetActive(false); //Unique    

                    //Enable specific tabs and clarifications
                    if (_itemBase.prefabName != "blank_item")
                    {
                        // Stack labels are only made for stacks of two or more, and only while the
                        // first inventory UI element is active or one of the trade, training or
                        // brewing modes is on.
                        if (_itemBase.numberInStack > 1)
                        {
                            if (inventoryUIElements[0].activeSelf || shopping || servicing || training || brewing)
                            {
                                // The count is written into itemDisplayTextBox before
                                // itemDisplayBox is cloned and the clone is shown.
                                itemDisplayTextBox.text = _itemBase.numberInStack.ToString();
                                GameObject copy = Instantiate(itemDisplayBox, Vector3.zero, Quaternion.identity);
                                // Clones go under itemNumberHolder; this method only adds labels
                                // there and does not remove any.
                                copy.transform.SetParent(itemNumberHolder);
                                Vector3 newPos = DupItemInvSlot[index].transform.position;

                                // The label's vertical shift depends on the grid size, measured
                                // from a base of 15 slots below 40 and 26 from 40 up, times the
                                // canvas scale and DPI value. With 15 slots the shift is 0; with
                                // 20 slots it is 5 × canvasScale × dpiValue; with 40 slots it is
                                // 14 × canvasScale × dpiValue.
                                if(inventorySlots < 40)
                                {
                                    newPos[1] += (inventorySlots - 15f) * (canvasScale* Tracker.ST.settingsController.dpiValue);

                                } else {

                                    newPos[1] += (inventorySlots - 26f) * (canvasScale * Tracker.ST.settingsController.dpiValue);
                                }

                                copy.transform.position = newPos;

                                copy.transform.localScale = new Vector3(1f, 1f, 1f);
                                copy.SetActive(true);
                            }
                        }

                        // Reads seenInInv before it is updated further down, so the unseen badge
                        // shows on the pass where the item first appears.
                        if (_itemBase.seenInInv == false)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(6).gameObject.SetActive(true);
                        }

                        if (_itemBase.needsIdentification && !_itemBase.identified)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(8).gameObject.SetActive(true);
                        }
                        
                        // For weapons each modifier picks one badge in the order honed, fine,
                        // exquisite, and a superior modifier on any item type overrides it. Later
                        // modifiers overwrite earlier ones, so if modifier 0 is honed and modifier
                        // 1 is superior, the slot ends with uniqueFrames[4].
                        for (int k = 0; k < _itemBase.itemAttributeModifiers.Count; k++)
                        {
                            if (_itemBase.m_ItemType.ToString() == "Weapon")
                            {
                                if (_itemBase.itemAttributeModifiers[k].modHoned > 0f)
                                {
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[1];
                                }
                                else if (_itemBase.itemAttributeModifiers[k].modFine > 0f)
                                {
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[2];
                                }
                                else if (_itemBase.itemAttributeModifiers[k].modExquisite > 0f)
                                {
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                    DupItemInvSlot[index].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[3];
                                }
                            }
                            if(_itemBase.itemAttributeModifiers[k].superior == true)
                            {
                                DupItemInvSlot[index].transform.parent.transform.GetChild(7).gameObject.SetActive(true);
                                DupItemInvSlot[index].transform.parent.transform.GetChild(7).GetComponent<Image>().sprite = uniqueFrames[4];
                            }
                        }
                    }

                    // Counts the stash entries that are not blank. A locked chest wins outright.
                    // Otherwise: 3 entries with none blank gives 3 == 3 and the Decor badge; 5
                    // entries with 2 blank gives 3 and Chest Items; 5 all blank gives 0 and Chest
                    // Empty. An empty stash list gives 0 == 0, so it also shows Decor.
                    if (_itemBase.m_ItemType.ToString() == "Chest")
                    {
                        // Expects the matching holder child of a chest to carry a StashController.
                        StashController _stashController = partyController.inventoryHolder.transform.GetChild(i).GetComponent<StashController>();
                        int tempCounter = _stashController.stashBase.myItems.Count;

                        for (int cc = 0; cc < _stashController.stashBase.myItems.Count; cc++)
                        {
                            if(_stashController.stashBase.myItems[cc].prefabName == "blank_item")
                            {
                                tempCounter--;
                            }
                        }

                        if (_stashController.stashBase.locked)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(5).gameObject.SetActive(true);
                        }
                        else if (tempCounter == _stashController.stashBase.myItems.Count)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(4).gameObject.SetActive(true); //Decor
                        }
                        else if (tempCounter > 0)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(3).gameObject.SetActive(true); //Chest Items
                        }
                        else if (tempCounter == 0)
                        {
                            DupItemInvSlot[index].transform.parent.transform.GetChild(2).gameObject.SetActive(true); //Chest Empty
                        }
                    }

                    //Background glow
                    if (_itemBase.prefabName != "blank_item_1-1")
                    {
                        // The material enum is cast to an index into both frame arrays, so each
                        // material value must have an entry in itemMaterialFrames and
                        // itemEnchantedMaterialFrames.
                        if (FindEnchantment(_itemBase))
                        {
                            DupItemInvParentSlotImage[index].sprite = itemEnchantedMaterialFrames[(int)_itemBase.m_MaterialType]; //Get first frame
                        }
                        else
                        {
                            DupItemInvParentSlotImage[index].sprite = itemMaterialFrames[(int)_itemBase.m_MaterialType]; //Get first frame
                        }

                        //Unique
                        if (_itemBase.unique && _itemBase.m_ItemType.ToString() != "Note")
                        {
                            // Unique items other than notes replace the material or enchanted
                            // frame with the unique frame.
                            DupItemInvParentSlotImage[index].sprite = uniqueFrames[0]; //Get unique frame
                        }
                    }
                    else
                    {
                        DupItemInvParentSlotImage[index].sprite = itemMaterialFrames[9]; //Blank Item
                    }


                    //Set item highlighter to active if it should be
                    if (currentItem != null && currentItem == partyController.inventoryHolder.GetChild(i).gameObject)
                    {
                        // The highlighter goes on this slot when the selected object is the holder
                        // child paired with this item.
                        PlaceItemHighlighter(DupItemInvSlot[index].gameObject);
                    }

                    // An unseen spell book is flagged as seen only when a "Codex" is found in the
                    // group inventory, and then it also starts the item signal coroutine. Without
                    // a Codex it stays unseen, so its badge keeps showing and the signal can still
                    // fire on a later pass. Every other item type is flagged as seen after its
                    // first draw.
                    if (_itemBase.seenInInv == false && _itemBase.m_ItemType.ToString() == "SpellBook" && Parser.FindItemInGroupInv("Codex", 0) != null)
                    {
                        StartCoroutine(Tracker.ST.invoker.InitializeItemSignal(_itemBase, DupItemInvSlot[index]));
                        _itemBase.seenInInv = true;
                    }
                    else if(_itemBase.m_ItemType.ToString() != "SpellBook")
                    {
                        _itemBase.seenInInv = true;
                    }

                    if (_itemBase.m_ItemType.ToString() == "Weapon")
                    {
                        // Weapons and shields show their controller's default icon; every other
                        // item shows its SpriteRenderer sprite, so holder children must carry the
                        // matching component.
                        DupItemInvSlotImage[index].sprite = partyController.inventoryHolder.GetChild(i).GetComponent<WeaponController>().myDefaultIcon;
                    }
                    else if (_itemBase.m_ItemType.ToString() == "Shield")
                    {
                        DupItemInvSlotImage[index].sprite = partyController.inventoryHolder.GetChild(i).GetComponent<ShieldController>().myDefaultIcon;

                    }
                    else
                    {
                        DupItemInvSlotImage[index].sprite = partyController.inventoryHolder.GetChild(i).GetComponent<SpriteRenderer>().sprite;
                    }

                    //Str Mod   
                    if (partyController.inventoryHolder.GetChild(i).name != "blank_item")
                    {
                        // A zero two-handed requirement is filled in from the one-handed one and
                        // written back to the item, so the check below has a value to compare.
                        if (_itemBase.strReqTwoHanded == 0f)
                        {
                            _itemBase.strReqTwoHanded = _itemBase.strReq;
                        }

                        // Only items with at least one modifier are tinted here, and only modifier
                        // 0's strength change is used; other items keep the white tint set
                        // earlier.
                        if(_itemBase.itemAttributeModifiers.Count > 0)
                        {
                            string myRace = characterStats.entityController.combatController.featController.m_CreatureType.ToString();

                            // Tints red when both the one- and two-handed requirements, each less
                            // strReqMod and modStrReq, exceed totalSTR, or when an animal,
                            // humanoid or Fae restriction is not met. For example, 14 - 2 - 1 = 11
                            // is more than a totalSTR of 10, but a two-handed requirement of 9
                            // gives 6, so strength alone does not turn it red.
                            if (((_itemBase.strReq - _itemBase.strReqMod - _itemBase.itemAttributeModifiers[0].modStrReq > characterStats.totalSTR &&
                            (_itemBase.strReqTwoHanded - _itemBase.strReqMod - _itemBase.itemAttributeModifiers[0].modStrReq > characterStats.totalSTR))) ||
                            (_itemBase.usableOnlyByAnimals == true && characterStats.isAnimal == false) || (_itemBase.usableOnlyByHumanoids == true && characterStats.isHumanoid == false) ||
                            (_itemBase.usableOnlyByFae == true && myRace != "Fae"))
                            {
                                DupItemInvParentSlotImage[index].color = new Color(1f, 0f, 0f, 1f);
                            }
                            else //Can use
                            {
                                DupItemInvParentSlotImage[index].color = new Color(1f, 1f, 1f, 1f);
                            }
                        }                        
                    }
                    else
                    {
                        DupItemInvParentSlotImage[index].color = new Color(1f, 1f, 1f, 1f);
                    }

                    // Applies the item's own image scale after the reset to unit scale earlier in
                    // this pass.
                    DupItemInvSlot[index].transform.localScale = new Vector3(_itemBase.imageScale, _itemBase.imageScale, 1f);

                    if (_itemBase.blinkUntilEquipped == true)
                    {
                        // The blinker is recorded in itemBlinkers so the cleanup at the top of the
                        // next call can undo its size and tint and remove it; canBeStopped is
                        // false.
                        ButtonBlinker  helpBlinker = DupItemInvSlot[index].gameObject.AddComponent<ButtonBlinker>();
                        helpBlinker.color2 = new Color(0f, 1f, 1f, 1f);
                        helpBlinker.bigSize = new Vector3(1.05f, 1.05f, 1f);
                        helpBlinker.canBeStopped = false;

                        itemBlinkers.Add(helpBlinker);
                    }
                }
            }
        }
    }

    public void IncreaseCombatStartNum(int increaseBy)
    {
        // Every combat slot is blanked first because PopulateCombatInventory only writes slots
        // that have an item, so slots past the last item would keep old icons.
        for (int i = 0; i < combatInventorySlots.Count; i++)
        {
            combatInventorySlots[i].GetComponent<Image>().sprite = blankSlot;
            combatInventorySlots[i].transform.localScale = Vector3.one;
        }

        // increaseBy may be negative to page back; the offset is not clamped here, and the
        // populate call below sets the up and down tabs from it.
        combatSlotStartNum += increaseBy;

        // The highlighter is removed so the populate call can place it again only if the selected
        // item is still on the visible page.
        Destroy(itemHighlighter);

        PopulateCombatInventory(false);

        // Item stats are fetched only when combatSlotFillStart is false.
        if (combatSlotFillStart == false)
        {
            FetchInventoryItemStats();
        }
    }

    public void IncreaseQuestStartNum(int increaseBy)
    {
        // Moves the quest list window by increaseBy and redraws it; no range check is made here.
        questStartNum += increaseBy;

        FillQuestList();
    }

    public void IncreaseRecipeStartNum(int increaseBy)
    {
        // While brewing the step is halved with integer division, which truncates toward zero: 5
        // becomes 2 and -1 becomes 0.
        if(brewing == true) { increaseBy = increaseBy / 2; }

        recipeStartNum += increaseBy;

        FillRecipeList();
    }

    /// <summary>
    /// Resets only each slot's icon and scale; frames and badges are left as they are.
    /// </summary>
    public void ClearCombatSlots()
    {
        for (int i = 0; i < combatInventorySlots.Count; i++)
        {
            combatInventorySlots[i].GetComponent<Image>().sprite = blankSlot;
            combatInventorySlots[i].transform.localScale = Vector3.one;
        }
    }

    public void PopulateCombatInventory(bool clearOut)
    {
        // With clearOut set, the slots are only blanked and the paging tabs are left as they are.
        if (clearOut == true)
        {
            //Blank out all sprites
            ClearCombatSlots();
            return;
        }

        for (int i = 0; i < combatItemsHolder.transform.childCount; i++)
        {
            print("i: " + i.ToString());
            print ("combatSlotStartNum: " + combatSlotStartNum.ToString());

            // Child i fills slot i - combatSlotStartNum when it falls inside the window; with a
            // start of 4 and 6 slots, children 4 to 9 go to slots 0 to 5.
            if (i >= combatSlotStartNum && i <= combatSlotStartNum + combatInventorySlots.Count - 1)
            {
                Transform targetItem = combatItemsHolder.transform.GetChild(i);
                GameObject targetSlot = combatInventorySlots[i - combatSlotStartNum];

                WeaponController weapController = targetItem.gameObject.GetComponent<WeaponController>();
                ShieldController shieldController = targetItem.gameObject.GetComponent<ShieldController>();

                // Items with neither controller use their SpriteRenderer sprite; when both
                // controllers are present, the weapon icon is used.
                if (weapController == null && shieldController == null)
                {
                    targetSlot.GetComponent<Image>().sprite = targetItem.gameObject.GetComponent<SpriteRenderer>().sprite;
                } 
                else if(weapController != null)
                {
                    targetSlot.GetComponent<Image>().sprite = weapController.myDefaultIcon;
                }
                else if(shieldController != null)
                {
                    targetSlot.GetComponent<Image>().sprite = shieldController.myDefaultIcon;
                }

                // Every combat child must carry an ItemHolder, and its image scale is applied to
                // the slot evenly on all axes.
                ItemBase _itemBase = targetItem.gameObject.GetComponent<ItemHolder>().itemBase;
                targetSlot.transform.localScale = Vector3.one * _itemBase.imageScale;

                if (FindEnchantment(_itemBase))
                {
                    combatInventorySlots[i - combatSlotStartNum].transform.parent.GetComponent<Image>().sprite = itemEnchantedMaterialFrames[(int)_itemBase.m_MaterialType];
                }
                else
                {
                    combatInventorySlots[i - combatSlotStartNum].transform.parent.GetComponent<Image>().sprite = itemMaterialFrames[(int) _itemBase.m_MaterialType];
                }

                if (currentItem != null && currentItem == targetItem.gameObject)
                {
                    PlaceItemHighlighter(combatInventorySlots[i - combatSlotStartNum]);
                }

                // In this slot layout child 1 is the quality badge, unlike the inventory slots
                // where child 1 is the value badge and child 7 is quality. It is cleared before
                // the modifier loop decides whether to show it.
                combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).gameObject.SetActive(false);

                // Badge selection follows the same order as in the inventory: honed, fine,
                // exquisite for weapons, with superior overriding and later modifiers overwriting
                // earlier ones.
                for (int j = 0; j < _itemBase.itemAttributeModifiers.Count; j++)
                {
                    if(_itemBase.m_ItemType.ToString() == "Weapon")
                    {
                        if (_itemBase.itemAttributeModifiers[j].modHoned > 0f)
                        {
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).GetComponent<Image>().sprite = uniqueFrames[1];
                        }
                        else if (_itemBase.itemAttributeModifiers[j].modFine > 0f)
                        {
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).GetComponent<Image>().sprite = uniqueFrames[2];
                        }
                        else if (_itemBase.itemAttributeModifiers[j].modExquisite > 0f)
                        {
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                            combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).GetComponent<Image>().sprite = uniqueFrames[3];
                        }

                    }

                    if (_itemBase.itemAttributeModifiers[j].superior == true)
                    {
                        combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                        combatInventorySlots[i - combatSlotStartNum].transform.parent.transform.GetChild(1).GetComponent<Image>().sprite = uniqueFrames[4];
                    }
                }
            }

        }

        // The down tab shows while the offset is below childCount - 4 - combatSlotFillNum; with 12
        // children and a fill number of 2 it shows for offsets up to 5.
        if (combatSlotStartNum < combatItemsHolder.transform.childCount - 4 - combatSlotFillNum)
        {
            combatDownTab.gameObject.SetActive(true);
        }
        else
        {
            combatDownTab.gameObject.SetActive(false);
        }

        // The up tab shows whenever the window has moved past the first item.
        if (combatSlotStartNum > 0)
        {
            combatUpTab.gameObject.SetActive(true);
        }
        else
        {
            combatUpTab.gameObject.SetActive(false);
        }
    }

    public void PopulateShopInventory()
    {
        print("Populating Shop Inventory");
        // Old stack labels are removed first because each call adds new ones under this holder for
        // stacks on the current page.
        foreach (Transform child in shopItemNumberHolder)
        {
            Destroy(child.gameObject);
        }

        // Expects the current talker to carry an EntityController whose stats hold the items for
        // sale.
        EntityController shopEnt = currentTalker.GetComponent<EntityController>();

        // Pages are 15 items, so a start of 30 shows "3 / 16"; the total is a fixed number, not
        // counted from the stock.
        shopPageDisplayBox.text = ((shopItemStartNum / 15) + 1).ToString() + " / " + 16.ToString();

        print("ItemCount: " + shopEnt.entityStats.myItemsForSaleHolder.childCount.ToString());

        // Exactly 15 slots are drawn each time, so shopItemSlots must hold at least 15 entries.
        for (int i = 0; i < 15; i++)
        {
            print("i: " + i.ToString());
            print("shopItemStartNum: " + shopItemStartNum.ToString());

            Image itemMaterial = shopItemSlots[i].transform.parent.GetComponent<Image>();

            //Blank out everything
            itemMaterial.sprite = itemMaterialFrames[9];
            // Each slot's frame and both of its badges are cleared before the item is looked at,
            // so empty slots end up with the blank frame.
            shopItemSlots[i].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
            shopItemSlots[i].transform.parent.transform.GetChild(2).gameObject.SetActive(false);

            // The shop item for slot i is child i + shopItemStartNum of the for-sale holder; slots
            // past the last child are blanked in the else branch.
            if (i + shopItemStartNum < shopEnt.entityStats.myItemsForSaleHolder.childCount)
            {
                GameObject targetItem = shopEnt.entityStats.myItemsForSaleHolder.GetChild(i + shopItemStartNum).gameObject;

                print("Found item " + (i + shopItemStartNum).ToString() + ": " + targetItem.name);

                // Every shop item, weapons and shields included, shows its SpriteRenderer sprite
                // here, unlike the other two grids.
                shopItemSlots[i].sprite = targetItem.GetComponent<SpriteRenderer>().sprite;
                ItemBase _itemBase = targetItem.GetComponent<ItemHolder>().itemBase;

                if(_itemBase.prefabName != "blank_item")
                {
                    itemMaterial.sprite = itemMaterialFrames[(int)_itemBase.m_MaterialType];

                    if (FindEnchantment(_itemBase))
                    {
                        itemMaterial.sprite = itemEnchantedMaterialFrames[(int)_itemBase.m_MaterialType];
                    }
                    else
                    {
                        itemMaterial.sprite = itemMaterialFrames[(int)_itemBase.m_MaterialType];
                    }

                    // Stack labels are placed at the slot's own position, without the grid-size
                    // shift used in the inventory.
                    if (_itemBase.numberInStack > 1)
                    {
                        print("ZANZABAR!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                        itemDisplayTextBox.text = _itemBase.numberInStack.ToString();
                        GameObject copy = Instantiate(itemDisplayBox, Vector3.zero, Quaternion.identity);
                        copy.transform.SetParent(shopItemNumberHolder);
                        Vector3 newPos = shopItemSlots[i].transform.position;

                        copy.transform.position = newPos;

                        copy.transform.localScale = new Vector3(1f, 1f, 1f);
                        copy.SetActive(true);
                    }
                }

                shopItemSlots[i].transform.localScale = new Vector3(_itemBase.imageScale, _itemBase.imageScale, 1f);

                // Child 1 is switched on for any item whose lastExchangedFor value is not zero.
                if (_itemBase.lastExchangedFor != 0)
                {
                    shopItemSlots[i].transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                    print("Enabling previouslt Exchanged marker");
                }

                // The highlighter is placed when the selected object is this slot's item. This
                // check runs only for filled slots, so a page with no items leaves any existing
                // highlighter in place.
                if (currentItem != null)
                {
                    if (currentItem == targetItem)
                    {
                        PlaceItemHighlighter(shopItemSlots[i].gameObject);
                    }
                    else if (currentItem.transform.parent != shopEnt.entityStats.myItemsForSaleHolder ||
                        currentItem.transform.GetSiblingIndex() < shopItemStartNum ||
                        currentItem.transform.GetSiblingIndex() >= shopItemStartNum + 15)
                    {
                        // A highlighter left for an item not on this page is removed.
                        if (itemHighlighter != null)
                        {
                            print("Destroying highlighter");
                            Destroy(itemHighlighter);
                        }
                    }
                }

                // Uses the same badge order as the other grids, with child 2 as the quality badge
                // in this layout.
                for (int j = 0; j < _itemBase.itemAttributeModifiers.Count; j++)
                {
                    if (_itemBase.m_ItemType.ToString() == "Weapon")
                    {
                        if (_itemBase.itemAttributeModifiers[j].modHoned > 0f)
                        {
                            shopItemSlots[i].transform.parent.transform.GetChild(2).gameObject.SetActive(true);
                            shopItemSlots[i].transform.parent.transform.GetChild(2).GetComponent<Image>().sprite = uniqueFrames[1];
                        }
                        else if (_itemBase.itemAttributeModifiers[j].modFine > 0f)
                        {
                            shopItemSlots[i].transform.parent.transform.GetChild(2).gameObject.SetActive(true);
                            shopItemSlots[i].transform.parent.transform.GetChild(2).GetComponent<Image>().sprite = uniqueFrames[2];
                        }
                        else if (_itemBase.itemAttributeModifiers[j].modExquisite > 0f)
                        {
                            shopItemSlots[i].transform.parent.transform.GetChild(2).gameObject.SetActive(true);
                            shopItemSlots[i].transform.parent.transform.GetChild(2).GetComponent<Image>().sprite = uniqueFrames[3];
                        }

                    }

                    if (_itemBase.itemAttributeModifiers[j].superior == true)
                    {
                        shopItemSlots[i].transform.parent.transform.GetChild(2).gameObject.SetActive(true);
                        shopItemSlots[i].transform.parent.transform.GetChild(2).GetComponent<Image>().sprite = uniqueFrames[4];
                    }
                }

                // Unique items other than notes take the unique frame, replacing whichever frame
                // was set above.
                if (_itemBase.unique && _itemBase.m_ItemType.ToString() != "Note")
                {
                    itemMaterial.sprite = uniqueFrames[0]; //Get unique frame
                }
            }
            else
            {
                // Empty slots get the blank sprite, unit scale and no marker; child 2 and the
                // frame were already reset at the top of the loop.
                shopItemSlots[i].sprite = blankSlot;
                print("Found no item " + (i + shopItemStartNum).ToString());
                shopItemSlots[i].transform.localScale = new Vector3(1f, 1f, 1f);
                shopItemSlots[i].transform.parent.transform.GetChild(1).gameObject.SetActive(false);
            }
        }
    }

}
