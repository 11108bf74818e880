/*
 * Reorders the party's shared inventory by price, identification state, shop sellability or item
 * type, and also holds small UI helpers for tutorials, button visibility, trait lookups and scroll
 * side. Each sort reads three parallel collections at the same index: inventoryItems,
 * inventoryItemsSB and the children of inventoryHolder. It buckets or ranks them, clears the two
 * lists and re-appends them in the new order, calling SetAsLastSibling on each object so the
 * holder's child order follows the lists. Every sort then ends with the same sequence: clear the
 * selection, hide the stats and sale button, close the sorting menu, reset the inventory range,
 * repopulate the inventory and rebuild its buttons. The shop-dependent parts read the shopkeeper's
 * shop lists and the party's shared Barter skill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Sorts the shared inventory from highest to lowest price and, as a side effect, writes each
    /// item's currentBarterPrice. Prices are computed first into pricesOfThings, which stays
    /// parallel with itemBases, stashBases and gameObjects because all four are appended together.
    /// Repeated pick-the-maximum passes then drain them into the "2" lists, which become the new
    /// order.
    /// </summary>
    public void SortByValue()
    {
        // The two counts are logged first so a mismatch between holder children and item records
        // shows up; the loop below indexes both with the same i and assumes they agree.
        print(Tracker.ST.partyController.inventoryHolder.transform.childCount);
        print(Tracker.ST.partyController.inventoryItems.Count);
        // Plays the menu click sound scaled by the master volume; the same call opens each sort
        // here.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1f * Tracker.ST.settingsController.masterSoundVolume);
        print("Preapring to Sort");
        List<ItemBase> itemBases = new List<ItemBase>();
        List<StashBase> stashBases = new List<StashBase>();
        List<GameObject> gameObjects = new List<GameObject>();

        List<ItemBase> itemBases2 = new List<ItemBase>();
        List<StashBase> stashBases2 = new List<StashBase>();
        List<GameObject> gameObjects2 = new List<GameObject>();

        List<ItemBase> itemBases3 = new List<ItemBase>();
        List<StashBase> stashBases3 = new List<StashBase>();
        List<GameObject> gameObjects3 = new List<GameObject>();

        List<int> pricesOfThings = new List<int>();

        // Walks the inventory from the last index down, so the working lists hold items in reverse
        // order. The tie-break in the selection loop below relies on this to keep equal-priced
        // items in their original order.
        for (int i = Tracker.ST.partyController.inventoryItems.Count-1; i > -1 ; i--)
        {
            // Placeholder slots, recognised here by a "blank_" prefab-name prefix, get price 0 and
            // barter price 0. Real items are clamped to at least 1, so the zero price puts these
            // slots after all real items.
            if (Tracker.ST.partyController.inventoryItems[i].prefabName.StartsWith("blank_"))
            {
                Tracker.ST.partyController.inventoryItems[i].currentBarterPrice = 0;
                pricesOfThings.Add(0);
                itemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                stashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                gameObjects.Add(Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
            }
            else
            {
            int currentBaseline = 0;
                float devalueThisAmount = 1f;
            // Refreshes value before the price formulas below read it.
            Tracker.ST.partyController.inventoryItems[i].CalculateValue();

                // While trading (shopping or servicing), the price is what the shopkeeper pays.
                // Otherwise it is a discounted purchase price. Both formulas read
                // currentCharacter's shared Barter skill as a percentage.
                if (shopping || servicing)
                {

                    // An item is accepted when its item type, weapon class or material type is in
                    // the shop's accepted-type list, or when its prefab name is one of the shop's
                    // special purchases. SortBySellable repeats the same test.
                    if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString())||
                        shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_WeaponClass.ToString())||
                        shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(Tracker.ST.partyController.inventoryItems[i].prefabName)||
                        shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_MaterialType.ToString()))
                    {
                        // An accepted item keeps full value only when none of its type, weapon
                        // class, material or prefab name is on the shop's refusal list. A hit on
                        // any of them, or not being accepted at all, halves the price.
                        if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString()) &&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_WeaponClass.ToString())&&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_MaterialType.ToString())&&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].prefabName))
                        {
                            devalueThisAmount = 1f;
                        }
                        else
                        {
                            devalueThisAmount = 0.5f;
                        }
                    }
                    else
                    {
                        devalueThisAmount = 0.5f;
                    }

                    // The sell price is half the value plus Barter percent of the value, times the
                    // multiplier, rounded and clamped to 1..9999990. Example: value 100 and Barter
                    // 20 give (50 + 20) * 1 = 70, or 35 when the multiplier is 0.5.
                    currentBaseline = Mathf.Clamp(
                        Mathf.RoundToInt((((Tracker.ST.partyController.inventoryItems[i].value / 2) + Tracker.ST.partyController.inventoryItems[i].value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100f)) * devalueThisAmount)), 1, 9999990);
                    
                }
                else
                {
                     // Outside a trade, the price is the value reduced by the Barter percent,
                     // rounded and clamped to 1..9999990. Example: value 100 and Barter 20 give
                     // 100 - 20 = 80. A Barter of 100 or more would drive the price to 0 or below,
                     // and the clamp lifts it to 1.
                     currentBaseline =
                           Mathf.Clamp(Mathf.RoundToInt(Tracker.ST.partyController.inventoryItems[i].value -
                           Tracker.ST.partyController.inventoryItems[i].value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100f)), 1, 9999990);
                   
                }

                Tracker.ST.partyController.inventoryItems[i].currentBarterPrice = currentBaseline;
                // A nonzero lastExchangedFor replaces the barter price shown for the item. The
                // sort key pushed to pricesOfThings is still the computed baseline.
                if(Tracker.ST.partyController.inventoryItems[i].lastExchangedFor != 0)
                {
                    Tracker.ST.partyController.inventoryItems[i].currentBarterPrice = Tracker.ST.partyController.inventoryItems[i].lastExchangedFor;
                }

                pricesOfThings.Add(currentBaseline);
                itemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                stashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                gameObjects.Add(Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
            }
            }
        // Selection sort: each pass scans the remaining prices and moves the largest to the "2"
        // lists. It then removes that entry from all four working lists at the same index so they
        // stay aligned. The cost grows with the square of the inventory size.
        while (pricesOfThings.Count > 0)
        {
            // Starting at -1 lets a price of 0 still be chosen, so blank slots are drained too and
            // the loop always ends.
            int currentHighest = -1;
            int currentHighestj = 0;
            for (int j = 0; j < pricesOfThings.Count; j++)
            {
                // Using >= keeps the last of several equal prices, which in the reversed working
                // lists is the earliest in the original inventory. Example: originals A(5) then
                // B(5) become working [B, A]. Index 1 (A) wins first, then B, so A stays ahead of
                // B.
                if (pricesOfThings[j] >= currentHighest)
                {
                    currentHighest = pricesOfThings[j];
                    currentHighestj = j;
                }
            }
            itemBases2.Add(itemBases[currentHighestj]);
            stashBases2.Add(stashBases[currentHighestj]);
            gameObjects2.Add(gameObjects[currentHighestj]);
            pricesOfThings.RemoveAt(currentHighestj);
            itemBases.RemoveAt(currentHighestj);
            stashBases.RemoveAt(currentHighestj);
            gameObjects.RemoveAt(currentHighestj);
        }

        // Both lists are cleared and refilled from the sorted lists. Each GameObject is moved to
        // the end of its parent in the same order, so list index i and holder child i match again
        // afterwards.
        Tracker.ST.partyController.inventoryItems.Clear();
        Tracker.ST.partyController.inventoryItemsSB.Clear();
        for (int i = 0; i < itemBases2.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(itemBases2[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stashBases2[i]);
            gameObjects2[i].transform.SetAsLastSibling();
        }
        for (int i = 0; i < itemBases3.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(itemBases3[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stashBases3[i]);
            gameObjects3[i].transform.SetAsLastSibling();
        }
        // The old selection may refer to an item whose index has changed, so selection and detail
        // panels are cleared before the inventory is redrawn. ChangeInventoryRangeMax is called
        // with 0, and then PopulateSharedInventory and SetUpInventoryButtons rebuild the view.
        currentItem = null;
        currentlySelectedItem = null;
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
            currentItem = null;
            currentItemBase = null;
            ChangeInventoryRangeMax(0);
        PopulateSharedInventory();
        print("Setting Inventory Buttons from Newest Sort");
        SetUpInventoryButtons();
    }


    /// <summary>
    /// Groups the inventory into three parts: unidentified items first, then all other real items,
    /// then blank slots, each keeping its original relative order. thisButton is only used to log
    /// its name.
    /// </summary>
    public void SortByUnidentified(GameObject thisButton)
    {
        print(thisButton.name);
        print(Tracker.ST.partyController.inventoryHolder.transform.childCount);
        print(Tracker.ST.partyController.inventoryItems.Count);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1f * Tracker.ST.settingsController.masterSoundVolume);
        print("Preapring to Sort");
        List<GameObject> unidentifiedGameObjects = new List<GameObject>();
        List<ItemBase> unidentifiedItemBases = new List<ItemBase>();
        List<StashBase> unidentifiedStashBases = new List<StashBase>();

        List<GameObject> identifiedGameObjects = new List<GameObject>();
        List<ItemBase> identifiedItemBases = new List<ItemBase>();
        List<StashBase> identifiedStashBases = new List<StashBase>();

        List<GameObject> emptyGameObjects = new List<GameObject>();
        List<ItemBase> emptyItemBases = new List<ItemBase>();
        List<StashBase> emptyStashBases = new List<StashBase>();


        print("Starting Sort");
        // Diagnostic only: when the item count and the holder's child count differ, it logs the
        // last entry of each. The sort continues regardless.
        if(Tracker.ST.partyController.inventoryItems.Count != Tracker.ST.partyController.inventoryHolder.transform.childCount)
        {
            print(Tracker.ST.partyController.inventoryItems[Tracker.ST.partyController.inventoryItems.Count-1].prefabName);
            print(Tracker.ST.partyController.inventoryHolder.transform.GetChild(Tracker.ST.partyController.inventoryHolder.transform.childCount-1).name);
        }
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {

            // Logs any index where the item's prefab name differs from the child object's name, a
            // sign the parallel collections are out of step. The item is still sorted together
            // with child i.
            if (Tracker.ST.partyController.inventoryItems[i].prefabName != Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).name)
            {
                print(Tracker.ST.partyController.inventoryItems[i].prefabName + " did not match "+Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).name);
            }
            // Blank slots are detected here by the item type name "Blank", not by the prefab-name
            // prefix used in SortByValue.
            if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Blank")
            {
                emptyGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                emptyItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                emptyStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
            }
            else
            {
            // An item counts as unidentified only when it needs identification and has not been
            // identified. Items that never need identification fall into the identified group.
            if (Tracker.ST.partyController.inventoryItems[i].needsIdentification == true
                 &&!Tracker.ST.partyController.inventoryItems[i].identified)
            {
                unidentifiedGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                unidentifiedItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                unidentifiedStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);

            }
            else
            {
                identifiedGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                identifiedItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                identifiedStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
            }
            }
        }

        // Rebuilds as in SortByValue, appending the three groups in order and moving each object
        // to the end of the holder so the child order follows the list.
        Tracker.ST.partyController.inventoryItems.Clear();
            Tracker.ST.partyController.inventoryItemsSB.Clear();
            for (int i = 0; i < unidentifiedItemBases.Count; i++)
            {
            Tracker.ST.partyController.inventoryItems.Add(unidentifiedItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(unidentifiedStashBases[i]);
                unidentifiedGameObjects[i].transform.SetAsLastSibling();
            }
            for (int i = 0; i < identifiedItemBases.Count; i++)
            {
            Tracker.ST.partyController.inventoryItems.Add(identifiedItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(identifiedStashBases[i]);
                identifiedGameObjects[i].transform.SetAsLastSibling();
            }
            for (int i = 0; i < emptyItemBases.Count; i++)
            {
            Tracker.ST.partyController.inventoryItems.Add(emptyItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(emptyStashBases[i]);
                emptyGameObjects[i].transform.SetAsLastSibling();
            }
            currentItem = null;
            currentlySelectedItem = null;
            itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
            currentItem = null;
            currentItemBase = null;
            ChangeInventoryRangeMax(0);
        PopulateSharedInventory();
        print("Setting Inventory Buttons from Sort Unidentified");
        SetUpInventoryButtons();
    }

    /// <summary>
    /// Puts the items the current shop would buy at full price first, then items it would not buy
    /// or refuses, then blank slots. It reads the shopkeeper's shop lists directly, so a shopkeeper
    /// with a shop must be set when this runs.
    /// </summary>
    public void SortBySellable(GameObject thisButton)
    {
        print(thisButton.name);
        print(Tracker.ST.partyController.inventoryHolder.transform.childCount);
        print(Tracker.ST.partyController.inventoryItems.Count);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1f * Tracker.ST.settingsController.masterSoundVolume);
        print("Preapring to Sort");
        List<GameObject> sellableGameObjects = new List<GameObject>();
        List<ItemBase> sellableItemBases = new List<ItemBase>();
        List<StashBase> sellableStashBases = new List<StashBase>();

        List<GameObject> unSellableGameObjects = new List<GameObject>();
        List<ItemBase> unSellableItemBases = new List<ItemBase>();
        List<StashBase> unSellableStashBases = new List<StashBase>();

        List<GameObject> emptyGameObjects = new List<GameObject>();
        List<ItemBase> emptyItemBases = new List<ItemBase>();
        List<StashBase> emptyStashBases = new List<StashBase>();


        print("Starting Sort");
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            // Uses the same tests as the pricing in SortByValue. An item is sellable when it
            // matches the accepted types or special purchases and has no match in the refusal
            // list.
            if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString()) ||
                        shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_WeaponClass.ToString())||
                        shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(Tracker.ST.partyController.inventoryItems[i].prefabName)||
                        shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(Tracker.ST.partyController.inventoryItems[i].m_MaterialType.ToString()))
            
            {
                if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString())&&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_WeaponClass.ToString())&&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].m_MaterialType.ToString()) &&
                            !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(Tracker.ST.partyController.inventoryItems[i].prefabName))
                {
                sellableGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                sellableItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                sellableStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);

                }
                else
                {
                    // The "Blank" type check only runs for items that fail the sellable test.
                    // Blank slots are split out from the unsellable group here and in the matching
                    // branch below.
                    if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Blank")
                    {
                        emptyGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                        emptyItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                        emptyStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                    }
                    else
                    {
                unSellableGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                unSellableItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                unSellableStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                    }
                }
            }
            else
            {
                if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Blank")
                {
                    emptyGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                    emptyItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                    emptyStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                }
                else
                {
                unSellableGameObjects.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                unSellableItemBases.Add(Tracker.ST.partyController.inventoryItems[i]);
                unSellableStashBases.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                }
            }
        }

        // Rebuild order: sellable, then unsellable, then blank, each keeping its original relative
        // order.
        Tracker.ST.partyController.inventoryItems.Clear();
        Tracker.ST.partyController.inventoryItemsSB.Clear();
        for (int i = 0; i < sellableItemBases.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(sellableItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(sellableStashBases[i]);
            sellableGameObjects[i].transform.SetAsLastSibling();
        }
        for (int i = 0; i < unSellableItemBases.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(unSellableItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(unSellableStashBases[i]);
            unSellableGameObjects[i].transform.SetAsLastSibling();
        }
        for (int i = 0; i < emptyItemBases.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(emptyItemBases[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(emptyStashBases[i]);
            emptyGameObjects[i].transform.SetAsLastSibling();
        }
        currentItem = null;
        currentlySelectedItem = null;
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
        currentItem = null;
        currentItemBase = null;
        ChangeInventoryRangeMax(0);
        PopulateSharedInventory();
        print("Setting Inventory Buttons from Sort Unidentified");
        SetUpInventoryButtons();
    }

    /// <summary>
    /// Groups items by type, in the order each type first appears in the inventory, with blank
    /// slots forced to the end. Ores and moldy books get their own "Ore" and "Book" groups instead
    /// of joining Ingredient and Special. Arrows and quivers are kept next to each other.
    /// </summary>
    public void SortByAll()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1f * Tracker.ST.settingsController.masterSoundVolume);
        List<string> itemTypes = new List<string>();
        string typeOfItemForSorting = "";
        // First pass: builds the ordered, duplicate-free list of group names.
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            typeOfItemForSorting = Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString();
            // An ore registers the "Ore" group instead of "Ingredient", so a plain Ingredient
            // found later still creates its own group. Moldy books work the same way with "Book"
            // and "Special".
            if (typeOfItemForSorting == "Ingredient" && Tracker.ST.partyController.inventoryItems[i].isOre)
            {
                if (!itemTypes.Contains("Ore"))
                {
                    itemTypes.Add("Ore");
                }
            }
            else if (typeOfItemForSorting == "Special" && Tracker.ST.partyController.inventoryItems[i].isMoldyBook)
            {
                if (!itemTypes.Contains("Book"))
                {
                    itemTypes.Add("Book");
                }
            }
            else
            {
                if (!itemTypes.Contains(typeOfItemForSorting))
                {
                    itemTypes.Add(typeOfItemForSorting);
                    // Adding the partner type right away makes the Arrow and Quiver groups
                    // adjacent, whichever appears first. Example: an inventory of Herb
                    // (Ingredient), Arrow, IronOre (Ingredient, ore), Blank, Quiver yields the
                    // groups Ingredient, Arrow, Quiver, Ore, Blank. The final order is Herb,
                    // Arrow, Quiver, IronOre, then the blank.
                    if (typeOfItemForSorting == "Arrow")
                    {
                        itemTypes.Add("Quiver");
                    }
                    if (typeOfItemForSorting == "Quiver")
                    {
                        itemTypes.Add("Arrow");
                    }
                }
            }
        }

        List<ItemBase> itemBasesSorted = new List<ItemBase>();
        List<StashBase> stashBasesSorted = new List<StashBase>();
        List<GameObject> gameObjectsSorted = new List<GameObject>();
        //blanks are always last
        List<ItemBase> blankItemBasesSorted = new List<ItemBase>();
        List<StashBase> blankStashBasesSorted = new List<StashBase>();
        List<GameObject> blankGameObjectsSorted = new List<GameObject>();
        // Second pass: for each group in order, it scans the whole inventory and appends the
        // matching items, so items inside a group keep their original relative order.
        for (int i = 0; i < itemTypes.Count; i++)
        {
            for (int j = 0; j < Tracker.ST.partyController.inventoryItems.Count; j++)
            {
                typeOfItemForSorting = Tracker.ST.partyController.inventoryItems[j].m_ItemType.ToString();


                if (itemTypes[i] == typeOfItemForSorting)
                {
                    // Blank items go to their own lists, which are appended after everything else
                    // no matter where "Blank" falls in the group order.
                    if (itemTypes[i] == "Blank")
                    {
                        blankItemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                        blankStashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                        blankGameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                    }
                    else if (itemTypes[i] == "Ingredient")
                    {
                        // The Ingredient and Special groups skip ores and moldy books, which are
                        // collected under Ore and Book.
                        if (!Tracker.ST.partyController.inventoryItems[j].isOre)
                        {
                            itemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                            stashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                            gameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                        }
                    }
                    else if (itemTypes[i] == "Special")
                    {
                        if (!Tracker.ST.partyController.inventoryItems[j].isMoldyBook)
                        {
                            itemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                            stashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                            gameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                        }
                    }
                    else
                    {
                        itemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                        stashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                        gameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                    }

                }
                else
                {

                    // The Book and Ore groups are filled from this branch, which matches on the
                    // isMoldyBook and isOre flags instead of the type name.
                    if (itemTypes[i] == "Book")
                    {
                        if (Tracker.ST.partyController.inventoryItems[j].isMoldyBook) {
                            itemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                            stashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                            gameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                        }
                    }
                    else
                    {
                        if (itemTypes[i] == "Ore")
                        {
                            if (Tracker.ST.partyController.inventoryItems[j].isOre)
                            {
                                itemBasesSorted.Add(Tracker.ST.partyController.inventoryItems[j]);
                                stashBasesSorted.Add(Tracker.ST.partyController.inventoryItemsSB[j]);
                                gameObjectsSorted.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(j).gameObject);
                            }
                        }
                    }
                }

            }
        }
        // Same rebuild as the other sorts: grouped items first, then blanks, with each object
        // moved to the end of the holder in step with the lists.
        Tracker.ST.partyController.inventoryItems.Clear();
        Tracker.ST.partyController.inventoryItemsSB.Clear();
        for (int i = 0; i < itemBasesSorted.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(itemBasesSorted[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stashBasesSorted[i]);
            gameObjectsSorted[i].transform.SetAsLastSibling();
        }
        for (int i = 0; i < blankItemBasesSorted.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(blankItemBasesSorted[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(blankStashBasesSorted[i]);
            blankGameObjectsSorted[i].transform.SetAsLastSibling();
        }
        currentItem = null;
        currentlySelectedItem = null;
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
            currentItem = null;
            currentItemBase = null;
            ChangeInventoryRangeMax(0);
        PopulateSharedInventory();
        print("Setting Inventory Buttons from Sort");
        SetUpInventoryButtons();
    }

    /// <summary>
    /// Recalculates equipment bonuses only when a character is set and is still one of the party's
    /// characters; otherwise it does nothing.
    /// </summary>
    public void RefreshIcons()
    {
        // The characterStats check uses Unity's object truth test, which is false for null or
        // destroyed objects.
        if (characterStats && Tracker.ST.partyController.allCharacterStats.Contains(characterStats))
        {
            characterStats.CalculateEquipmentBonuses();
        }
    }

    /// <summary>
    /// Strips set-derived modifiers from an item. When the item belongs to a set, each attribute
    /// modifier that carries a nonempty set name is removed. Items with an empty set name are left
    /// untouched.
    /// </summary>
    public void RemoveSetBonuses(ItemBase thisItem)
    {
        if(thisItem.setName != "")
        {
            // Iterates backwards so RemoveAt does not shift entries that still need checking.
            // Example: modifiers [plain, setA, setA] are removed at indices 2 then 1, leaving
            // [plain].
            for(int i = thisItem.itemAttributeModifiers.Count -1; i > -1; i--)
            {
                if(thisItem.itemAttributeModifiers[i].setName !="")
                {
                    thisItem.itemAttributeModifiers.RemoveAt(i);
                }
            }
        }
    }


    /// <summary>
    /// false deactivates the tutorial manager and true reactivates it. In both cases the trait,
    /// ability and trait-ability selection menu flags are cleared.
    /// </summary>
    public void SetTutorialState(bool onOrOff)
    {
        print("SetTutorialState: "+onOrOff.ToString());
        if (!onOrOff)
        {
            Tracker.ST.tutorialManager.DeActivate();
        }
        else
        {
            Tracker.ST.tutorialManager.ReActivate();
        }

        Tracker.ST.gameVariables.traitMenuOpen = false;
        Tracker.ST.gameVariables.abilityMenuOpen = false;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = false;
    }
    /// <summary>
    /// Stores whatever the EventSystem currently has selected, which is the object just clicked
    /// when this is called from a button. It can be null if nothing is selected.
    /// </summary>
    public void SetClickedAsTutorialObject()
    {
        Tracker.ST.gameVariables.tutorialObject = EventSystem.current.currentSelectedGameObject;
    }
    public void SetTutorialObject(GameObject setThis)
    {
        Tracker.ST.gameVariables.tutorialObject = setThis;
    }



    /// <summary>
    /// Lets a UI event invoke a method by name. Unity's SendMessage calls the method named
    /// messageThis on the components of this GameObject, and with default options it logs an error
    /// when none of them has such a method.
    /// </summary>
    public void SendMessageMe(string messageThis)
    {
        print("Sending Message from UI: " + messageThis);
        SendMessage(messageThis);

    }
   

    /// <summary>
    /// Hides both the upper-left buttons and the button lineup. It goes through
    /// Tracker.ST.uiController, so it acts on that instance's lists, not necessarily this one's.
    /// </summary>
    public void DisableButtons()
    {
        print("DisablingButtons");
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
    }

    /// <summary>
    /// Hides only the button lineup and leaves the upper-left buttons as they are.
    /// </summary>
    public void DisableLineupButtons()
    {
        print("DisablingButtonLineup");

        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
    }

    /// <summary>
    /// Sums traitValue over the entity's traits whose invokeString, with every "mod" and "Magic"
    /// removed, equals checkThis; it returns 0 when none match. Example: "modMagicResist" reduces
    /// to "Resist" and "modStrength" to "Strength", so checkThis "Strength" picks up only the
    /// second.
    /// </summary>
    public float GetTraitValues(EntityStats thisES, string checkThis)
    {
        float thisValue = 0;
        for (int i = 0; i < thisES.skillsHolder.myTraits.Count; i++)
        {
            if (thisES.skillsHolder.myTraits[i].invokeString.Replace("mod", "").Replace("Magic", "") == checkThis)
            {
                print("Found value");
                thisValue += thisES.skillsHolder.myTraits[i].traitValue;
            }
        }

        return thisValue;
    }
    //Sets the scroll value since there are two togglegroups for armor slots and item page scrolling
    public void SetWhichSideScroll(GameObject thisName)
    {
        // Exactly one of the three flags ends up true. A name containing "Dup" selects the left
        // side, and because it is checked first it wins even if the name also ends with "(". A
        // name ending in "(" selects the shop, and any other name selects the right side.
        if (thisName.name.Contains("Dup"))
        {
            leftSideScroll = true;
            rightSideScroll = false;
            shopScroll = false;
        }
        else if (thisName.name.EndsWith("("))
        {
            leftSideScroll = false;
            rightSideScroll = false;
            shopScroll = true;
        }
        else
        {
            leftSideScroll = false;
            rightSideScroll = true;
            shopScroll = false;
        }
    }
}
