/*
 * Fills the item detail panel when the player selects a slot in the party inventory, an open
 * stash, a shopkeeper's stock or the brewing container. Each Fetch method reads the selected UI
 * object from the EventSystem, turns the number after the dash in its name into an index into a
 * holder's children, and sets the shared fields currentItem, currentItemBase and
 * currentlySelectedItem. It then places the highlighter and calls DetectItemTypeToFillBoxes before
 * FillItemBoxes. The inventory path goes further, setting equip, stack, sell, forge, sharpen,
 * identify and enchant controls from mode flags such as shopping and servicing. itemStatsNumber,
 * fetchNumMod and previouslySelectedItem carry over between calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Works out which inventory item the selected slot stands for, shows its stats, and sets every
    /// related action button for the current mode (plain inventory, combat loot, shop, services).
    /// Steps that depend on currentItem, currentItemBase or currentTalker stop early when these are
    /// null, so later steps can read them without checks.
    /// </summary>
    public void FetchInventoryItemStats()
    {
        // While the duplicate view is open, only the selection is recorded and nothing in the
        // panel is refreshed.
        if (duplicateOpen)
        {

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                print("EventSystem.current.currentSelectedGameObject is null");
            }
            else
            {
                lastClickedOn = EventSystem.current.currentSelectedGameObject.name;

                currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
            }
            return;
        }
        print(currentlySelectedItem + "BEFORE FETCHING!");

        //hide user response buttons and warning text
        print("Fetching INVENTORY item Stats");
        // Action buttons and the note scroll are hidden first; later steps turn back on only the
        // ones that apply to the newly chosen item.
        trashOptions.SetActive(false);
        readButton.SetActive(false);
        identifyButton.SetActive(false);
        noteController.CloseScroll();
        consumeButton.SetActive(false);

        CloseStash();

        // Rebuilding the inventory buttons can move the highlighter, so its target is saved first
        // and restored afterwards, and then resized to fit it.
        if (inventoryToggle && displayInventory)
        {
            GameObject tempHighlighted = Tracker.ST.buttonHighlighter.myTarget;

            SetUpInventoryButtons();
            Tracker.ST.buttonHighlighter.myTarget = tempHighlighted;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(tempHighlighted, true);
        }

        print("fis: 1");
        // The stash element indexes come in two groups six apart (2 and 5 for a normal stash, 8
        // and 11 for a drop stash), matching the inset used in FetchStashItemStats.
        if (currentStashC != null)
        {
            if (!currentStashC.dropStash)
            {
                stashInventoryElements[2].SetActive(true);
                stashInventoryElements[5].SetActive(false);
                pickAxeOutliner.enabled = false;
                print("fis: 2");
            }
            else
            {
                stashInventoryElements[8].SetActive(true);
                stashInventoryElements[11].SetActive(false);
                print("fis: 3");
            }
        }

        // The combat resolution panel is three parents above its text box; it is hidden here and
        // shown again further down only when the slot is empty.
        combatResolutionTextBox.transform.parent.transform.parent.transform.parent.gameObject.SetActive(false);

        // The give button is drawn at double scale while giving items and set back to normal scale
        // when the slot holds blank_item.
        if (giveItemToggle)
        {
            giveItemButton.transform.localScale = new Vector3(2f, 2f, 2f);
        }

        if (EventSystem.current.currentSelectedGameObject == null)
        {
            print("EventSystem.current.currentSelectedGameObject is null");
        }
        else
        {
            lastClickedOn = EventSystem.current.currentSelectedGameObject.name;
        }

        print("fis: 4");

        if (!equipping)
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // When the selection is not an inventory or combat slot, focus goes back to the
                // last slot the player chose, so the name parsed below is still a slot name.
                if (!EventSystem.current.currentSelectedGameObject.name.Contains("ItemInv") && !EventSystem.current.currentSelectedGameObject.name.Contains("CombatInv") && previouslySelectedItem != null)
                {
                    EventSystem.current.SetSelectedGameObject(previouslySelectedItem);
                    print("Set the GameObject");
                }
                print("fis: 5");



                string itemName = EventSystem.current.currentSelectedGameObject.name;

                print("Current Event Selected item: " + itemName);

                // Names containing "Player" belong to character buttons, not item slots, so there
                // is no index to parse.
                if (itemName.Contains("Player"))
                {
                    print("This was not an item slot. Returning");
                    return;
                }

                // Slot names have the form prefix-N with N counted from 1. A number that will not
                // parse ends the call, and so does a name with no dash.
                string[] parseCut = itemName.Split('-');

                if (parseCut.Length > 1)
                {
                    if (!int.TryParse(parseCut[1], out int parseNum))
                    {
                        print("Tried to parse char item but failed");
                        print("strCut[1]: " + parseCut[1]);
                        return;
                    }
                }

                print("fis: 6");

                print("Item Start Num: " + partyController.itemStartNum);
                print("Fetch Mod: " + fetchNumMod);

                print(parseCut.Length);

                if (parseCut.Length < 2)
                {
                    return;
                }
            
                print(parseCut[1]);

                if (parseCut[1] == "")
                {
                    parseCut[1] = "-" + parseCut[2];
                }

                print("Parent parent Name: " + EventSystem.current.currentSelectedGameObject.transform.parent.transform.parent.name);

                // The visible slot number becomes an absolute inventory index. For example,
                // "ItemInv-3" with itemStartNum 10 and fetchNumMod 0 gives 3 - 1 + 10 + 0 = 12, so
                // child 12 of inventoryHolder is used.
                itemStatsNumber = (int.Parse(parseCut[1]) - 1 + partyController.itemStartNum) + fetchNumMod;

                // While identifying at a service, the index comes from the position of
                // previousItem in its parent instead of from the slot name.
                if (identifying && servicing)
                {
                    itemStatsNumber = previousItem.transform.GetSiblingIndex();
                }

                rememberItemInvNum = itemStatsNumber;//this is to handle stacking of the same items exiting the brewing combat screen

                currentlySelectedItem = EventSystem.current.currentSelectedGameObject;

                print("Item Stats Num: " + itemStatsNumber);

                // Combat loot slots are counted from zero with no inventory scroll offset;
                // combatSlotStartNum is added only when reading the child, and the child count
                // check skips indexes past the end of combatItemsHolder.
                if (combatResolutionToggle  && currentlySelectedItem != null && currentlySelectedItem.name.Contains("CombatInv"))
                {
                    itemStatsNumber = (int.Parse(parseCut[1]) - 1) ;
                    combatTakeButton.interactable = true;
                    unequipButton.gameObject.SetActive(false);
                    equipButton.gameObject.SetActive(false);
                    print("Item Stat Number: " + itemStatsNumber);
                    print("combatSlotStartNum: " + combatSlotStartNum);
                    if (itemStatsNumber + combatSlotStartNum < combatItemsHolder.transform.childCount)
                    {
                        currentItem = combatItemsHolder.transform.GetChild(itemStatsNumber + combatSlotStartNum).gameObject;
                    }
                }
                else
                {
                    combatTakeButton.interactable = false;
                    currentItem = partyController.inventoryHolder.GetChild(itemStatsNumber).gameObject;
                    print("cureent item name: " + currentItem.name);
                }
            }
        }

        print("fis: 7");

        if (currentItem == null)
        {
            return;
        }

        if (currentItem.name == "blank_item")
        {
            combatResolutionTextBox.transform.parent.transform.parent.transform.parent.gameObject.SetActive(true);
            giveItemButton.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        // Marking the item as seen in the inventory happens on every fetch, including fetches of
        // empty slots.
        currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;
        currentItemBase.seenInInv = true;
        currentlyClickedItem = currentItem;

        print("fis: 8");

        // Empty slots hide the stats panel. The mode check right after always wins and shows the
        // shop info panel in its place.
        itemStatsDisplay.SetActive((currentItemBase.prefabName != "blank_item"));//hide item slots
        markForSaleButton.SetActive(itemStatsDisplay.activeSelf);

        if (shopping || servicing || brewing || training || duplicateOpen)//overrides the above code
        {
            shopItemInfoHolder.gameObject.SetActive(true);
            itemStatsDisplay.SetActive(false);
            markForSaleButton.SetActive(false);
        }

        // The last valid selection is kept so that the fallback near the top of this method can
        // restore focus to it on a later call.
        if (currentlySelectedItem != null)
        {
            previouslySelectedItem = currentlySelectedItem;
        }

        // A nonzero fetchNumMod marks an offset fetch. In that case the highlighter is not moved,
        // and the reset to zero afterwards limits the offset to this one call.
        if (fetchNumMod == 0)
        {
            if (combatResolutionToggle && currentlySelectedItem != null && currentlySelectedItem.name.Contains("CombatInv"))
            {
                if (itemStatsNumber > -1)
                {
                    // Combat slot highlights use the zero-based slot number directly, without
                    // combatSlotStartNum.
                    PlaceItemHighlighter(combatInventorySlots[itemStatsNumber]);
                }
            }
            else if (currentlySelectedItem != null)
            {
                PlaceItemHighlighter(currentlySelectedItem);
            }
        }

        fetchNumMod = 0;

        PlaceAvailabilityHighlighter();

        print("fis: 8");

        DetectItemTypeToFillBoxes();

        print("fis: 9");

        var itemTooHeavy = false;

        if (currentItemBase.m_ItemType.ToString() == "Armor")
        {
            // Armor has only one strength requirement, so it is copied into the two-handed value
            // and both comparisons below use the same number.
            currentItemBase.strReqTwoHanded = currentItemBase.strReq;
        }

        if (currentItemBase.itemAttributeModifiers.Count > 0)//the right hand slot has no default stats
        {
            // The base requirement is the listed value minus the item's own modifier and the first
            // attribute modifier. For example, strReq 14, strReqMod 2 and modStrReq 1 give 11,
            // which is then compared with totalSTR.
            var cSTRReq = currentItemBase.strReq - currentItemBase.strReqMod - currentItemBase.itemAttributeModifiers[0].modStrReq;
            var cSTRReqTwoHanded = currentItemBase.strReqTwoHanded - currentItemBase.strReqMod - currentItemBase.itemAttributeModifiers[0].modStrReq;

            // The flag is set only when at least one adjusted requirement is at or below totalSTR.
            // The next check turns equipping off while the flag is false.
            if (cSTRReqTwoHanded <= characterStats.totalSTR || cSTRReq <= characterStats.totalSTR)
            {
                itemTooHeavy = true;
            }
        }

        if (currentItemBase.prefabName != "blank_item" && currentItemBase.itemAttributeModifiers.Count>0)
        {
            string creatureType = characterStats.entityController.combatController.featController.m_CreatureType.ToString();

            // The equip button is also turned off when agility falls short or when the item is
            // limited to animals, humanoids or Fae and the character does not belong to that
            // group.
            if (!itemTooHeavy || currentItemBase.agiReq > characterStats.totalAGI || (currentItemBase.usableOnlyByAnimals && !characterStats.isAnimal) || (currentItemBase.usableOnlyByHumanoids && !characterStats.isHumanoid) || (currentItemBase.usableOnlyByFae && creatureType != "Fae"))
            {
                equipButton.interactable = false;
            }
            else
            {
                equipButton.interactable = true;
            }
        }

        collectItemsButton.SetActive(false);

        int fetchedIndex = currentItem.transform.GetSiblingIndex();

        // With no slot selected, the item is looked up among the worn equipment, and the body slot
        // at the same position becomes the selection, since bodySlots runs in the same order as
        // myWornEquipmentIB.
        if (!currentlySelectedItem && characterStats)
        {
            for (int i = 0; i < characterStats.myWornEquipmentIB.Count; i++)
            {
                if (currentItemBase == characterStats.myWornEquipmentIB[i])
                {
                    currentlySelectedItem = bodySlots[i].gameObject;
                }
            }
        }

        // The collect button appears when another inventory entry has the same prefab and
        // material, and this stack is still below stackMax. The loop index is compared with the
        // item's position in its parent, so the order of inventoryItems must match the order of
        // the inventoryHolder children.
        if (!currentlySelectedItem || !currentlySelectedItem.name.Contains("Body"))
        {
            for (int i = 0; i < partyController.inventoryItems.Count; i++)
            {
                if (currentItemBase.prefabName == partyController.inventoryItems[i].prefabName)
                {
                    if(currentItemBase.m_MaterialType.ToString() == partyController.inventoryItems[i].m_MaterialType.ToString())
                    {
                        if (i != fetchedIndex)
                        {
                            if (currentItemBase.numberInStack < currentItemBase.stackMax)
                            {
                                collectItemsButton.SetActive(true);
                            }
                        }
                    }
                    
                }
            }
        }

        // Gathering stacks is not offered during combat unless the full inventory view is open.
        if(SceneController.sceneController.inCombat == true && inventoryToggle != true )
        {
            collectItemsButton.SetActive(false);
        }

        if (shopping)
        {
            // inventoryItemsSB is read at the same index as inventoryItems. A chest that still
            // holds any item whose prefab name does not start with "blank" cannot be sold, and its
            // sale mark is cleared.
            var index = Tracker.ST.partyController.inventoryItems.IndexOf(currentItemBase);
            if(currentItemBase.m_ItemType.ToString() == "Chest")
            {
                var hasItems = false;
                for(int i = 0; i < Tracker.ST.partyController.inventoryItemsSB[index].myItems.Count;i++)
                {
                    if (!Tracker.ST.partyController.inventoryItemsSB[index].myItems[i].prefabName.StartsWith("blank")) { hasItems = true; break; }
                }
                currentItemBase.canBeSold = !hasItems;
                if (!currentItemBase.canBeSold) { currentItemBase.markedForSale = false; }
            }

            shopSellButton.gameObject.SetActive(currentItemBase.canBeSold);
            shopMarkedForSaleButton.gameObject.SetActive(currentItemBase.markedForSale);

            markForSaleButton.SetActive(true);
            // Selling a whole stack is offered only for stacks of two or more that can be sold.
            if (currentItemBase.numberInStack > 1)
            {
                shopSellStackButton.gameObject.SetActive(currentItemBase.canBeSold);
            }
            else
            {
                shopSellStackButton.gameObject.SetActive(false);
            }

            // A missing shop controller and a missing special-items list are created here, so
            // later code reading the shopkeeper's buy list finds objects rather than null.
            if (shopKeeperStats.entityController.shopController == null)
            {
                shopKeeperStats.entityController.shopController = new ShopController();
            }
            if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
            {
                shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
            }

            shopBuyButton.gameObject.SetActive(false);
            shopSellDiscountButton.gameObject.SetActive(false);
        }

        // The quantity picker shows only when the sell-stack button is visible, and it starts at 1
        // every time a new item is fetched.
        if (shopping && currentItemBase.numberInStack > 1)
        {
            selectNumberGroup.SetActive(shopSellStackButton.gameObject.activeSelf);
            amountToImpliment = 1;
            selectNumberDisplay.text = "1";
        }
        else
        {
            selectNumberGroup.SetActive(false);
        }

        // The picker is moved under the sell group and centred there; the shop and brewing fetches
        // move it under the buy group instead.
        selectNumberGroup.transform.SetParent(sellAmountGroup);
        selectNumberGroup.transform.localPosition = Vector3.zero;

        // The value is recalculated before the boxes are filled so that the price shown matches
        // the item's current state.
        currentItemBase.CalculateValue();
        FillItemBoxes();
        FillStatBoxes();
        secondaryIndicatorHolder.SetActive(statsUp);
        tertiaryIndicatorHolder.SetActive(resistUp);
        charStatsDisplay.SetActive(false);
        charResistDisplay.SetActive(false);

        // For an empty slot the indicator holders are flipped and the character stat and
        // resistance panels show in their place, since there are no item stats to compare.
        if (currentItemBase.prefabName == "blank_item")
        {
            secondaryIndicatorHolder.SetActive(!statsUp);
            tertiaryIndicatorHolder.SetActive(!resistUp);
            charStatsDisplay.SetActive(!secondaryIndicatorHolder.activeSelf);
            charResistDisplay.SetActive(!tertiaryIndicatorHolder.activeSelf);
        }

        if(splitSetupGroup.activeSelf == true)
        {
            secondaryIndicatorHolder.SetActive(false);
            tertiaryIndicatorHolder.SetActive(false);
        }

        // The trash icon follows canBeDiscarded, except that a container holding any unique item
        // can never be discarded.
        trashIcon.SetActive(currentItemBase.canBeDiscarded);
        print("testing if item has stash");
        if (currentItem.GetComponent<StashController>() != null)
        {
            print("has stash");
            var stash = currentItem.GetComponent<StashController>();
            for (int i = 0; i < stash.stashBase.myItems.Count; i++)
            {
                if (stash.stashBase.myItems[i].unique)
                {
                    trashIcon.SetActive(false);
                }
            }
        }
        print("done testing");

        // Everything below sets up service controls and only runs while an NPC is being talked to.
        if (currentTalker == null)
        {
            return;
        }

        bool forgeUpgradable = false;

        // Only weapons, armor and shields made of wood, bone, iron, silver or corundum count as
        // forge-upgradable. The forge panel opens if the talker offers the Forge service and the
        // item allows material upgrades; otherwise the sharpen panel opens if the talker offers
        // Sharpen.
        if (currentItemBase.m_ItemType.ToString() == "Weapon" || currentItemBase.m_ItemType.ToString() == "Armor" || currentItemBase.m_ItemType.ToString() == "Shield")
        {
            if (currentItemBase.m_MaterialType.ToString() == "Wood" || currentItemBase.m_MaterialType.ToString() == "Bone" || currentItemBase.m_MaterialType.ToString() == "Iron" || currentItemBase.m_MaterialType.ToString() == "Silver" || currentItemBase.m_MaterialType.ToString() == "Corundum")//finds out if the item is able to upgraded by the forge... could stand to be spruced up by adding bool to the itembase so that we dont have to hardcode the materials
            {
                forgeUpgradable = true;
                ShopController talkerShopController = currentTalker.GetComponent<ShopController>();
                if (currentTalker != null && talkerShopController != null)
                {
                    if (talkerShopController.servicesBools[(int)ShopBase.Services.Forge] == true && currentItemBase.materialUpgradable == true)//shows the forge stuff when a forge is open
                    {
                        print("Forge is open and this is a weapon");
                        Tracker.ST.forgeController.displayGroup.SetActive(true);
                        Tracker.ST.forgeController.SetMaterialType(Tracker.ST.forgeController.m_MaterialType.ToString());
                    }
                    else if (talkerShopController.servicesBools[(int)ShopBase.Services.Sharpen] == true)
                    {
                        Tracker.ST.sharpenController.displayGroup.SetActive(true);
                        Tracker.ST.sharpenController.SetMaterialType("Elder Stone");

                    }
                }
            }
        }

        // For any other item the forge panel is hidden. The Forge button (service slot 2) and the
        // Sharpen button (service slot 4), along with their inner buttons, are turned off for
        // talkers that offer those services.
        if (!forgeUpgradable)
        {
            Tracker.ST.forgeController.displayGroup.SetActive(false);

            if (currentTalker != null)
            {
                ShopController shopController = currentTalker.GetComponent<EntityController>().shopController;
                if (shopController != null)
                {
                    if (shopController.servicesBools[(int)ShopBase.Services.Forge] == true)
                    {
                        Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).GetComponent<Button>().interactable = false;
                        Tracker.ST.uiController.serviceButtons[2].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
                    }
                    if (shopController.servicesBools[(int)ShopBase.Services.Sharpen] == true)
                    {
                        Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).GetComponent<Button>().interactable = false;
                        Tracker.ST.uiController.serviceButtons[4].transform.GetChild(0).transform.GetChild(0).GetComponent<Button>().interactable = false;
                        Tracker.ST.sharpenController.materialText.text = "Select a Weapon";
                    }
                }
            }
        }

        // The identify service button, its child button and its second child are enabled only for
        // items that need identifying and are not yet identified.
        if (serviceButtons[0].gameObject.activeSelf == true)
        {

            serviceButtons[0].transform.GetChild(0).gameObject.GetComponent<Button>().interactable = (currentItemBase.needsIdentification == true && currentItemBase.identified == false);
            serviceButtons[0].interactable = (currentItemBase.needsIdentification == true && currentItemBase.identified == false);
            serviceButtons[0].transform.GetChild(1).gameObject.SetActive(true);
            serviceButtons[0].transform.GetChild(1).gameObject.SetActive((currentItemBase.needsIdentification == true && currentItemBase.identified == false));

        }

        // Service slot 3 is the enchant service. Its cost is recalculated when the give-item UI is
        // open as well.
        if (giveItemUIElements[0].gameObject.activeSelf == true && serviceButtons[3].gameObject.activeSelf == true)
        {
            Tracker.ST.enchantController.AssessCost();
        }

        if (serviceButtons[3].gameObject.activeSelf == true)
        {

            // Amplifying requires at least one attribute modifier flagged as an enchantment. This
            // code only turns the amplify button off and never turns it on.
            bool hasEnchant = false;
            for(int i = 0; i < Tracker.ST.uiController.currentItemBase.itemAttributeModifiers.Count; i++)
            {
                if (Tracker.ST.uiController.currentItemBase.itemAttributeModifiers[i].enchantment)
                {
                    hasEnchant = true;
                    break;
                }
            }
            if (!hasEnchant)
            {
                Tracker.ST.enchantController.amplifyButton.interactable = false;
            }

            if(Tracker.ST.enchantController.enchantHolder.childCount == Tracker.ST.gameVariables.myVariables.strippedEnchants.Count + 1)//Check to see if the enchant has the right number of contents, if not you probably opened enchant before strippedEnchants got populated
            {
                print("Filling Manatite Costs from UI");
                Tracker.ST.enchantController.FillManatiteCost();
                Tracker.ST.enchantController.ResetButtonIndex();
            }


            Tracker.ST.enchantController.stripEnchantButton.interactable = true;

            if (currentItemBase != null && currentItemBase.prefabName != "blank_item")
            {
                // Enchanting is enabled only when enchantIndex is not 999999, the holder has more
                // than one child, the party owns at least the required manatite, the item can be
                // enchanted, and the item is not a stack.
                Tracker.ST.enchantController.enchantButton.interactable = (Tracker.ST.enchantController.enchantIndex != 999999 && Tracker.ST.enchantController.enchantHolder.childCount > 1 && Tracker.ST.enchantController.GetManatiteNumbers() - Tracker.ST.enchantController.manatiteNeeded >= 0 && currentItemBase.canBeEnchanted == true && !(currentItemBase.numberInStack > 1));
            }
            else
            {
                Tracker.ST.enchantController.enchantButton.interactable = false;
            }

            // The inner button mirrors the outer one so that both respond the same way.
            Tracker.ST.enchantController.enchantButton.transform.GetChild(0).GetComponent<Button>().interactable = Tracker.ST.enchantController.enchantButton.interactable;

        }

        // The tutorial is pointed at the slot that was just chosen.
        Tracker.ST.gameVariables.tutorialObject = currentlySelectedItem;

        // The forge material text is refreshed on every fetch, and the forge layout is rebuilt
        // only while a shopkeeper's service is in use.
        Tracker.ST.forgeController.SetMaterialType(Tracker.ST.forgeController.m_MaterialType.ToString());
        if (servicing && currentShopKeeperEC != null)
        {
            Tracker.ST.forgeController.DisplaySetup();
        }

        // The sell lock shows only for items that can be sold, and the call after it resets the
        // lock state for the newly fetched item.
        shopSellLock.gameObject.SetActive(currentItemBase != null && currentItemBase.canBeSold);
        ToggleItemLock(false);
    }
    /// <summary>
    /// Shows the stash item at the slot named by parseThis, or at the selected button when
    /// parseThis is null or empty. Items that need a pickaxe in an ore stash swap the take button
    /// for a pickaxe button.
    /// </summary>
    public void FetchStashItemStats(string parseThis)
    {
        var itemName = EventSystem.current.currentSelectedGameObject.name;
        if (parseThis != null && parseThis != "") { itemName = parseThis; }
        string[] strCut = itemName.Split('-');

        identifyButton.SetActive(false);
        var inset = 0;
        var count = 0;
        // Drop stashes use the element group six places further on (indexes 8, 9 and 11 instead of
        // 2, 3 and 5).
        if (currentStashC.dropStash) { inset = 6; }
        var button = stashInventoryElements[3 + inset].GetComponent<Button>();
        button.interactable = true;
        if (!currentStashC.dropStash)
        {
            stashInventoryElements[5 + inset].SetActive(false);
            pickAxeOutliner.enabled = false;
        }

        print(itemName);
        // The previous index is saved so it can be put back when the slot number is out of range.
        var pastStat = itemStatsNumber;
        itemStatsNumber = int.Parse(strCut[1]) - 1;

        print("ItemStashNumber :" + itemStatsNumber);

        bool itemFound = false;

        StashController stash = currentStash.GetComponent<StashController>();
        if (stash == null || stashItems == null)
        {
            return;
        }

        // The item is used only when the zero-based index lies within stashItems and the
        // container's matching entry is not null. For example, "Slot-4" gives index 3 and needs at
        // least four stash items.
        if ((itemStatsNumber - count) >= 0)
        {
            if ((itemStatsNumber - count) <= stashItems.Count - 1 && stash.itemsInContainer.Count > 0 && stash.itemsInContainer[itemStatsNumber - count] != null)//everything but bounds at the end came from changing the bow back to melee bow... we arent sure what it does off hand
            {
                print("IN HERE 1");
                itemFound = true;

                currentItem = stashItems[itemStatsNumber - count];

                currentlySelectedItem = EventSystem.current.currentSelectedGameObject;

                currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;
                if (currentItemBase.prefabName != "blank_item")
                {
                    stashInventoryElements[2 + inset].SetActive(true);
                }

                // The identify button can be the selected object here, and it must not receive the
                // slot highlighter.
                if (currentlySelectedItem.name != "IdentifyButton")
                {
                    PlaceItemHighlighter(currentlySelectedItem);
                }

                itemStatsDisplay.SetActive(true);
                markForSaleButton.SetActive(true);

                if (duplicateOpen)
                {
                    itemStatsDisplay.SetActive(false);
                    markForSaleButton.SetActive(false);
                }

                // In an ore stash, an item that needs a pickaxe hides the take button and shows
                // the pickaxe button. Both buttons are enabled only if the party has a pickaxe of
                // the required material, and the outline sprite is chosen by that material's enum
                // value.
                if (currentItemBase.needsPickAxe && !currentStashC.dropStash && currentStashC.m_StashType.ToString() == "Ore")
                {
                    print("IN HERE 2");
                    stashInventoryElements[2 + inset].SetActive(false);
                    stashInventoryElements[5 + inset].SetActive(true);
                    pickAxeOutliner.enabled = true;

                    var pick = Tracker.ST.gameVariables.CheckForPickAxeMaterial(currentStashC.m_MaterialNeeded.ToString(), false);

                    if(pick != null)
                    {
                        print(pick.prefabName);
                        print(pick.m_MaterialType.ToString());
                    }
                    else
                    {
                        print("Null");
                    }

                    print(currentStashC.m_MaterialNeeded.ToString());

                    stashInventoryElements[5 + inset].GetComponent<Button>().interactable = (pick != null);
                    button.interactable = (pick != null);
                    pickAxeOutliner.sprite = Tracker.ST.gameVariables.pickOutlines[(int)currentStashC.m_MaterialNeeded];
                }
            }
            else
            {
                itemStatsNumber = pastStat;
            }
        }

        noteDisplay.SetActive(false);
        if (itemFound)
        {
            DetectItemTypeToFillBoxes();
            FillItemBoxes();
        }

        // When no suitable pickaxe is found, a red line naming the required pickaxe is added after
        // the filled text, using "an" for Iron and no material name for None.
        if (currentItemBase.needsPickAxe && !currentStashC.dropStash && currentStashC.m_StashType.ToString() == "Ore")
        {
            if (Tracker.ST.gameVariables.CheckForPickAxeMaterial(currentStashC.m_MaterialNeeded.ToString(), false) == null)
            {
                pickAxeOutliner.transform.parent.GetChild(1).gameObject.SetActive(true);
                unifiedInfoBox.text += "\n";
                if(currentStashC.m_MaterialNeeded.ToString() == "Iron")
                {
                    unifiedInfoBox.text += "<color=#FF0000>Requires an " + currentStashC.m_MaterialNeeded.ToString() + " Pickaxe</color>";
                }
                else if(currentStashC.m_MaterialNeeded.ToString() == "None")
                {
                    unifiedInfoBox.text += "<color=#FF0000>Requires a Pickaxe</color>";
                }
                else
                {
                    unifiedInfoBox.text += "<color=#FF0000>Requires a " + currentStashC.m_MaterialNeeded.ToString() + " Pickaxe</color>";
                }
            }
            else
            {
                pickAxeOutliner.transform.parent.GetChild(1).gameObject.SetActive(false);
            }
        }

        // Stash items cannot be equipped, consumed, stacked or slotted from this view, so those
        // buttons are hidden whatever the item is.
        equipButton.gameObject.SetActive(false);
        unequipButton.gameObject.SetActive(false);
        consumeButton.SetActive(false);
        collectItemsButton.SetActive(false);
        spellSlotAddButton.SetActive(false);
    }
    /// <summary>
    /// Shows the item at the selected slot of the shopkeeper's stock and sets the buy controls. If
    /// the slot is past the end of the stock, the info panel is hidden and the highlighter is
    /// destroyed.
    /// </summary>
    public void FetchShopItemStats()
    {
        print("Fetching Shop Item Stats");
        Tracker.ST.uiController.markForSaleButton.SetActive(false);
        Tracker.ST.uiController.shopMarkedForSaleButton.SetActive(false);
        shopSellLock.gameObject.SetActive(false);
        equipButton.gameObject.SetActive(false);
        unequipButton.gameObject.SetActive(false);
        consumeButton.SetActive(false);
        spellSlotAddButton.SetActive(false);

        string[] strCut = null;
        string itemName = "";
        int itemNumber;

        if (EventSystem.current.currentSelectedGameObject)
        {
            itemName = EventSystem.current.currentSelectedGameObject.name;
            print(itemName);
            strCut = itemName.Split('-');

            if (!int.TryParse(strCut[1], out itemNumber))
            {
                print("Tried to parse shop item but failed");
                print("strCut[1]: " + strCut[1]);
                return;
            }
        }
        else
        {
            print("Nothing selected");
            return;
        }

        // The visible slot number becomes an index into the stock. For example, "ShopItem-2" with
        // shopItemStartNum 8 gives 2 - 1 + 8 = 9.
        itemNumber = (int.Parse(strCut[1]) - 1) + shopItemStartNum;

        if (itemNumber < currentShopKeeperEC.entityStats.myItemsForSaleHolder.childCount)
        {
            currentItem = currentShopKeeperEC.entityStats.myItemsForSaleHolder.GetChild(itemNumber).gameObject;

            currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
            currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;

            PlaceItemHighlighter(currentlySelectedItem);

            noteDisplay.SetActive(false);

            shopItemInfoHolder.gameObject.SetActive(true);
            shopBuyButton.gameObject.SetActive(true);
            shopSellDiscountButton.gameObject.SetActive(false);
            shopSellButton.gameObject.SetActive(false);
            shopSellStackButton.gameObject.SetActive(false);

            // Buying is enabled only when the party's gold covers the current barter price.
            shopBuyButton.interactable = currentItemBase.currentBarterPrice <= partyController.goldCoins;

            selectNumberGroup.transform.SetParent(buyAmountGroup);
            selectNumberGroup.transform.localPosition = Vector3.zero;

            DetectItemTypeToFillBoxes();
            FillItemBoxes();

            if (shopping)
            {
                if (currentItemBase.numberInStack > 1)
                {
                    selectNumberGroup.SetActive(true);
                    amountToImpliment = 1;
                    selectNumberDisplay.text = "1";
                }
                else
                {
                    selectNumberGroup.SetActive(false);
                }
            }
            else
            {
                selectNumberGroup.SetActive(false);
            }
        }
        else
        {
            shopItemInfoHolder.gameObject.SetActive(false);
            Destroy(itemHighlighter);
        }
    }

    /// <summary>
    /// Always shows the first item in the brewing stash container; the selected button is used only
    /// to place the highlighter. An empty container leaves the panel unchanged.
    /// </summary>
    public void FetchBrewingItemStats()
    {
        if (SceneController.sceneController.brewController.brewStashC.itemContainer.transform.childCount > 0)
        {
            currentItem = SceneController.sceneController.brewController.brewStashC.itemContainer.transform.GetChild(0).gameObject;
        }
        else
        {
            return;
        }

        currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
        currentItemBase = currentItem.GetComponent<ItemHolder>().itemBase;

        PlaceItemHighlighter(currentlySelectedItem);

        noteDisplay.SetActive(false);

        shopItemInfoHolder.gameObject.SetActive(true);

        selectNumberGroup.transform.SetParent(buyAmountGroup);
        selectNumberGroup.transform.localPosition = Vector3.zero;

        DetectItemTypeToFillBoxes();
        FillItemBoxes();

        // Outside shopping the quantity picker stays hidden; while shopping it appears only for
        // stacks and starts at 1.
        if (shopping)
        {
            if (currentItemBase.numberInStack > 1)
            {
                selectNumberGroup.SetActive(true);
                amountToImpliment = 1;
                selectNumberDisplay.text = "1";
            }
            else
            {
                selectNumberGroup.SetActive(false);
            }
        }
        else
        {
            selectNumberGroup.SetActive(false);
        }
    }
}
