/*
 * Runs the shop's bulk-selling flows and a few inventory and combat UI helpers for the UI
 * controller. Each bulk sale takes two steps. A prompt method plays a click, stores the name of
 * its matching Final method in the confirmation controller's invokeString and asks a question. The
 * Final method then walks the party inventory, checks each item against the shopkeeper's accept
 * and reject lists, and sets currentItemBase, currentItem, the barter price and amountToImpliment
 * before calling SellSelectedItem. The sellingAll and sellAllDiscount flags are raised around that
 * loop and lowered after it, and the shop and shared inventories are repopulated only when
 * something sold.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Points joystick navigation at the ability, spell and skill buttons of the open inventory
    /// window and moves the highlighter onto the first of them.
    /// </summary>
    public void SetSkillButtons()
    {
        
        print("GETTING Skill/Ability/Spell BUTTONS");

        // Returns early while the inventory is closed, so the joystick window state and the
        // highlighter are left untouched.
        if (inventoryToggle == false)
        {
            return;
        }
        Tracker.ST.uiJoystickController.SetWindowState("Inventory");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.abilitySpellSkillButtons;
        // Indexes element 0 directly, so abilitySpellSkillButtons must hold at least one button
        // when this runs with the inventory open.
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        // Shows the highlighter only for controller or WASD input, and only if a target exists;
        // the resize below runs either way.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget);
        // Clears the clicked item so a later ToggleEquip does nothing until a new item is clicked.
        currentlyClickedItem = null;
    }

    /// <summary>
    /// Chooses equip or unequip by the name of the clicked item's parent and fires a submit event
    /// on the matching button, so that button's own handlers do the work. Items under any other
    /// parent are ignored.
    /// </summary>
    public void ToggleEquip()
    {
        if (currentlyClickedItem)
        {
            if (currentlyClickedItem.transform.parent.name == "InventoryItems")
            {
                ExecuteEvents.Execute(equipButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
            else if (currentlyClickedItem.transform.parent.name == "MyEquipment")
            {
                ExecuteEvents.Execute(unequipButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
        }
    }

    /// <summary>
    /// Opens or closes the sell menu, swaps the close-shop and services buttons against it,
    /// rebuilds the inventory buttons, then sets which sell-type buttons can be pressed for the
    /// current shopkeeper.
    /// </summary>
    public void ToggleSellOptions()
    {
        Tracker.ST.sellMenu.SetActive(!Tracker.ST.sellMenu.activeSelf);
        // The close-shop button is visible exactly when the sell menu is hidden.
        closeShopButton.gameObject.SetActive(!Tracker.ST.sellMenu.activeSelf);
        if (Tracker.ST.sellMenu.activeSelf)
        {
            servicesButton.gameObject.SetActive(false);
        }
        else
        {
            // When the sell menu closes, the services button comes back only if this shopkeeper
            // offers services.
            servicesButton.gameObject.SetActive(currentShopKeeperEC.shopController.offersServices);
        }
        // Rebuilt before the type loop so the inventory buttons match the menu state that was just
        // set.
        SetUpInventoryButtons();

        //Check for acceptable types
        for (int i = 0; i < Tracker.ST.gameVariables.sellTypes.Count; i++)
        {
            // Each sell-type button name is split on '/'. Part 1 is a type name and an optional
            // part 2 is a second one; any part 0 is ignored. For a name like "X/Sword/Axe", part 1
            // is "Sword" and part 2 is "Axe".
            var nameBreak = Tracker.ST.gameVariables.sellTypes[i].name.Split('/');

            // Each button starts disabled with both indicator children hidden, then the checks
            // below can turn it on again.
            Tracker.ST.gameVariables.sellTypes[i].interactable = false;
            Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(0).gameObject.SetActive(false);
            Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(1).gameObject.SetActive(false);

            if (currentShopKeeperEC.shopController)
            {
                // The button is enabled if the shop's accepted-type list holds part 1.
                Tracker.ST.gameVariables.sellTypes[i].interactable = currentShopKeeperEC.shopController.shopBase.typeLimitationAcception.Contains(nameBreak[1]);
            }


            if (!Tracker.ST.gameVariables.sellTypes[i].interactable && nameBreak.Length > 2)
            {
                // If part 1 was not accepted, part 2, when present, gets a second chance.
                Tracker.ST.gameVariables.sellTypes[i].interactable = currentShopKeeperEC.shopController.shopBase.typeLimitationAcception.Contains(nameBreak[2]);
            }

            // The reject list wins over acceptance: a rejected part 1 disables the button even if
            // it was accepted.
            if (currentShopKeeperEC.shopController.shopBase.itemsThatWillNotBeBought.Contains(nameBreak[1]))
            {
                Tracker.ST.gameVariables.sellTypes[i].interactable = false;
            }

            if (nameBreak.Length > 2)
            {
                // A rejected part 2 disables the button in the same way.
                if (currentShopKeeperEC.shopController.shopBase.itemsThatWillNotBeBought.Contains(nameBreak[2]))
                {
                    Tracker.ST.gameVariables.sellTypes[i].interactable = false;
                }
            }

            
        }

        // A second pass sets the indicators. Child 0 marks a type the vendor accepts. Child 1
        // marks a type that is enabled only because sellNonVendor is on.
        for (int i = 0; i < Tracker.ST.gameVariables.sellTypes.Count; i++)
        {
            if (!Tracker.ST.gameVariables.sellTypes[i].interactable)
            {
                // With sellNonVendor set, types the vendor does not accept stay pressable, and
                // child 1 shows they will sell at the non-vendor rate.
                if (sellNonVendor)
                {
                    Tracker.ST.gameVariables.sellTypes[i].interactable = true;
                    Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(1).gameObject.SetActive(true);
                }
                Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(0).gameObject.SetActive(true);
                Tracker.ST.gameVariables.sellTypes[i].transform.GetChild(1).gameObject.SetActive(false);
            }
        }

        // Any open confirmation dialog is hidden so it cannot outlive the menu change.
        Tracker.ST.confirmationController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks the player to confirm selling every marked item. On confirmation, SellAllMarkedFinal is
    /// expected to run, matching the string set below.
    /// </summary>
    public void SellAllMarkedItems()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.confirmationController.invokeString = "SellAllMarkedFinal";

        string addToMessage = " items you have marked for sale";

        // The excluding-magical wording is dropped when sellMagical is on. The question then reads
        // "Sell all items you have marked for sale?" rather than adding ", excluding magical".
        string magicString = ", excluding magical";
        if (sellMagical)
        {
            magicString = "";
        }

        Tracker.ST.confirmationController.question = "Sell all" + addToMessage + magicString + "?";

        Tracker.ST.confirmationController.AskQuestion();
    }

    /// <summary>
    /// Sells each inventory item marked for sale. Items the vendor accepts sell at full rate; with
    /// sellNonVendor on, items it would not accept but does not reject sell at half rate.
    /// </summary>
    public void SellAllMarkedFinal()
    {
        // These flags stay raised while SellSelectedItem runs in the loop and are lowered after
        // it.
        sellingAll = true;
        sellAllDiscount = true;
        bool didSell = false;

        // Creates an empty special-item list when none exists, so the Contains checks below can
        // run on it.
        if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
        {
            shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
        }
        currentItemBase = null;
        currentItem = null;
        bool canBuyItem = false;
        // sellMarkedDiscount is the multiplier on the barter price: 1 for accepted items, 0.5 for
        // non-vendor sales. It is set again whenever an item qualifies.
        float sellMarkedDiscount = 1;

        // The loop relies on inventoryHolder's child at index i being the UI object for
        // inventoryItems[i], since currentItem is taken by the same index.
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            var invItem = Tracker.ST.partyController.inventoryItems[i];
            if (invItem.markedForSale == true)
            {
                // Key items are made unsellable here. The flag is written on the item itself, so
                // it stays false after this call.
                if (invItem.m_ItemType == ItemBase.ItemType.Key)
                {
                    invItem.canBeSold = false;
                }
                currentItemBase = invItem;
                var invIType = invItem.m_ItemType.ToString();
                var invIwType = invItem.m_WeaponType.ToString();
                var invIwClass = invItem.m_WeaponClass.ToString();

                currentItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject;

                if (invItem.canBeSold)
                {
                    // Accepted if the shop lists the item type, weapon class or material type, or
                    // lists the prefab name as a special purchase. The weapon type string taken
                    // above is not used in this test.
                    if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invIType) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invIwClass) || shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(invItem.prefabName) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_MaterialType.ToString()))
                    {

                        // Even an accepted item is refused if the type, weapon class, material
                        // type or prefab name appears on the reject list.
                        if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIType) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIwClass) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                        {
                            canBuyItem = true;
                            sellMarkedDiscount = 1;
                        }
                    }
                }

                // This fallback needs sellNonVendor and a sellable item that is on no reject list.
                // It marks the item for sale at half price.
                if (!canBuyItem && sellNonVendor && invItem.canBeSold && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIType) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIwClass) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                {
                    canBuyItem = true;
                    sellMarkedDiscount = 0.5f;
                }
                if (canBuyItem)
                {
                    // Unless sellMagical is on, any item with at least one enchantment modifier is
                    // skipped.
                    if (!sellMagical)
                    {
                        bool isMagical = false;
                        for (int e = 0; e < invItem.itemAttributeModifiers.Count; e++)
                        {
                            if (invItem.itemAttributeModifiers[e].enchantment)
                            {
                                isMagical = true;
                            }
                        }
                        if (!isMagical)
                        {
                            // The first party member is used for the Barter skill lookup when no
                            // character is selected.
                            if (!currentCharacter)
                            {
                                currentCharacter = Tracker.ST.partyController.partyMembers[0];
                            }
                            // The price is half the item value plus value times the shared Barter
                            // skill over 100, times the discount, rounded, then clamped to 1 to
                            // 9999990. For example, value 100 with Barter 100 gives 50 + 100 = 150
                            // at full rate, and 75 at the 0.5 rate.
                            invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                            // The whole stack is sold, so amountToImpliment is set to the stack
                            // size before SellSelectedItem reads it.
                            amountToImpliment = invItem.numberInStack;
                            SellSelectedItem();
                            didSell = true;
                        }
                    }
                    else
                    {
                        if (!currentCharacter)
                        {
                            currentCharacter = Tracker.ST.partyController.partyMembers[0];
                        }
                        invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                        amountToImpliment = invItem.numberInStack;
                        SellSelectedItem();
                        didSell = true;
                    }
                }
                // Reset for each item so one item's acceptance never carries over to the next.
                canBuyItem = false;
            }
        }
        // Flags are lowered before the refresh, so later single sales are not treated as bulk
        // sales.
        sellingAll = false;
        sellAllDiscount = false;
        if (didSell)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
            // Shop and shared inventory views are rebuilt only if at least one item sold. The
            // highlighter is resized in any case.
            PopulateShopInventory();
            PopulateSharedInventory();
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.lastUsedTarget);
    }

    /// <summary>
    /// Asks the player to confirm selling everything this vendor accepts. On confirmation,
    /// SellAllValidItemsFinal is expected to run, matching the string below.
    /// </summary>
    public void SellAllValidItems()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.confirmationController.invokeString = "SellAllValidItemsFinal";

        string addToMessage = " items that this vendor accepts";

        string magicString = ", excluding magical";
        if (sellMagical)
        {
            magicString = "";
        }

        Tracker.ST.confirmationController.question = "Sell all" + addToMessage + magicString + "?";

        Tracker.ST.confirmationController.AskQuestion();
    }

    /// <summary>
    /// Sells every sellable item that passes the vendor's accept and reject lists, with no
    /// half-price fallback for other items.
    /// </summary>
    public void SellAllValidItemsFinal()
    {
        sellingAll = true;
        // sellAllDiscount stays false here, unlike in the other Final methods.
        sellAllDiscount = false;
        bool didSell = false;
        if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
        {
            shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
        }
        currentItemBase = null;
        currentItem = null;
        // Each item is tested in inventory order. currentItem again assumes holder children line
        // up with inventoryItems by index.
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            var invItem = Tracker.ST.partyController.inventoryItems[i];
            print("Testing: " + invItem.prefabName);
            currentItemBase = invItem;
            currentItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject;
            if (invItem.canBeSold)
            {
                // Uses the same accept test as the marked sale: item type, weapon class or
                // material type in the accepted list, or prefab name in the special-item list.
                if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_ItemType.ToString()) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_WeaponClass.ToString()) || shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(invItem.prefabName) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_MaterialType.ToString()))
                {
                    // Any match on the reject list by type, weapon class, material or prefab name
                    // vetoes the sale.
                    if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_ItemType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_WeaponClass.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                    {
                        if (!sellMagical)
                        {
                            bool isMagical = false;
                            for (int e = 0; e < invItem.itemAttributeModifiers.Count; e++)
                            {
                                if (invItem.itemAttributeModifiers[e].enchantment)
                                {
                                    isMagical = true;
                                }
                            }
                            if (!isMagical)
                            {
                                // The same half-value-plus-Barter formula without a discount
                                // multiplier, clamped to 1 to 9999990. Value 100 with Barter 100
                                // gives 150. currentCharacter is used as it stands here, with no
                                // fallback to the first party member.
                                invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))), 1, 9999990);
                                amountToImpliment = invItem.numberInStack;
                                print("Selling: " + invItem.prefabName);
                                SellSelectedItem();
                                didSell = true;
                            }
                        }
                        else
                        {
                            invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))), 1, 9999990);
                            amountToImpliment = invItem.numberInStack;
                            print("Selling: " + invItem.prefabName);
                            SellSelectedItem();
                            didSell = true;
                        }
                    }
                }

            }
        }
        sellingAll = false;
        sellAllDiscount = false;
        if (didSell)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
            PopulateShopInventory();
            PopulateSharedInventory();
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.lastUsedTarget);
    }

    /// <summary>
    /// Asks the player to confirm selling all equippable items. The wording changes with the
    /// magical and non-vendor settings, and on confirmation SellAllWearableFinal is expected to
    /// run.
    /// </summary>
    public void SellAllWearable()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.confirmationController.invokeString = "SellAllWearableFinal";

        string type = " equippable items";
        string magicString = ", excluding magical";
        string vendorString = "";
        // The comma separates the vendor clause from ", excluding magical". With both settings off
        // the question reads "Sell all equippable items, excluding magical, that this Vendor
        // accepts?"
        if (!sellMagical)
            vendorString += ",";

        vendorString += " that this Vendor accepts";

        if (sellMagical)
        {
            magicString = "";
        }

        // With sellNonVendor on, the vendor clause is removed, because non-accepted items can also
        // sell.
        if (sellNonVendor)
        {
            vendorString = "";
        }

        Tracker.ST.confirmationController.question = "Sell all" + type + magicString + vendorString + "?";

        Tracker.ST.confirmationController.AskQuestion();
    }

    /// <summary>
    /// Sells every sellable, equippable item. The rules match SellAllMarkedFinal except that items
    /// need not be marked: full rate when accepted, half rate under sellNonVendor.
    /// </summary>
    public void SellAllWearableFinal()
    {
        sellingAll = true;
        sellAllDiscount = true;
        bool didSell = false;

        if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
        {
            shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
        }
        currentItemBase = null;
        currentItem = null;
        bool canBuyItem = false;
        float sellMarkedDiscount = 1;

        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            var invItem = Tracker.ST.partyController.inventoryItems[i];
            // Key items are made unsellable on the item itself before the checks.
            if (invItem.m_ItemType == ItemBase.ItemType.Key)
            {
                invItem.canBeSold = false;
            }
            currentItemBase = invItem;
            var invIType = invItem.m_ItemType.ToString();
            var invIwType = invItem.m_WeaponType.ToString();
            var invIwClass = invItem.m_WeaponClass.ToString();

            currentItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject;
            // Only items that can be both sold and equipped reach the vendor accept test.
            if (invItem.canBeSold && invItem.canBeEquipped)
            {
                if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invIType) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invIwClass) || shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(invItem.prefabName) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_MaterialType.ToString()))
                {

                    if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIType) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIwClass) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                    {
                        canBuyItem = true;
                        sellMarkedDiscount = 1;
                    }
                }
            }
            // Same half-price fallback as for marked items, limited to equippable items.
            if (!canBuyItem && sellNonVendor && invItem.canBeSold && invItem.canBeEquipped && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIType) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invIwClass) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
            {
                canBuyItem = true;
                sellMarkedDiscount = 0.5f;
            }
            if (canBuyItem)
            {
                if (!sellMagical)
                {
                    bool isMagical = false;
                    for (int e = 0; e < invItem.itemAttributeModifiers.Count; e++)
                    {
                        if (invItem.itemAttributeModifiers[e].enchantment)
                        {
                            isMagical = true;
                        }
                    }
                    if (!isMagical)
                    {
                        if (!currentCharacter)
                        {
                            currentCharacter = Tracker.ST.partyController.partyMembers[0];
                        }
                        // Same price formula as the marked sale. With the 0.5 rate, value 100 and
                        // Barter 100 give 75.
                        invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                        amountToImpliment = invItem.numberInStack;
                        SellSelectedItem();
                        didSell = true;
                    }
                }
                else
                {
                    if (!currentCharacter)
                    {
                        currentCharacter = Tracker.ST.partyController.partyMembers[0];
                    }
                    invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                    amountToImpliment = invItem.numberInStack;
                    SellSelectedItem();
                    didSell = true;
                }
            }
            canBuyItem = false;
        }
        sellingAll = false;
        sellAllDiscount = false;
        if (didSell)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
            PopulateShopInventory();
            PopulateSharedInventory();
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.lastUsedTarget);
    }

    /// <summary>
    /// Builds a confirmation question from a sell-type button's '/'-separated name. The name is
    /// kept in inputString so SellAllByValidTypeFinal can read the types after confirmation.
    /// </summary>
    public void SellAllValidByType(GameObject sellType)
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.confirmationController.invokeString = "SellAllByValidTypeFinal";
        Tracker.ST.confirmationController.inputString = sellType.name;
        var splitStrings = Tracker.ST.confirmationController.inputString.Split('/');
        List<string> splitList = new List<string>();
        string addToMessage = "";
        // Parts from index 1 on become a readable list. For example, "X/Sword/Axe" gives " Swords
        // and Axes": part 1 adds " Sword" and then "s", and part 2 adds " and Axe" and then "s".
        for (int i = 1; i < splitStrings.Length; i++)
        {
            // "Weapon" and "Staff" are left out of the general wording; "Staff" is handled below.
            if (splitStrings[i] != "Weapon" && splitStrings[i] != "Staff")
            {
                addToMessage += " ";
                if (i == 1)
                {
                    addToMessage += splitStrings[i];
                }
                else
                {
                    addToMessage += "and " + splitStrings[i];
                }
                
                // Adds a plural "s" unless the part already ends in s or is one of the listed
                // words that stay unchanged.
                if (!splitStrings[i].EndsWith("s") && splitStrings[i] != "Clothing" && splitStrings[i] != "Food" && splitStrings[i] != "Reach" && splitStrings[i] != "Armor")
                {
                    addToMessage += "s";
                }

                // "Reach" becomes " Reach Weapons".
                if (splitStrings[i] == "Reach")
                {
                    addToMessage += " Weapons";
                }

            }
            // "Staff" is written as the irregular plural " Staves".
            if (splitStrings[i] == "Staff")
            {
                addToMessage += " Staves";
            }
        }


        string magicString = ", excluding magical";
        string vendorString = "";
        // Same clause building as SellAllWearable: a comma before the vendor clause only when the
        // magical exclusion is shown, and no vendor clause under sellNonVendor.
        if (!sellMagical)
            vendorString += ",";
        vendorString += " that this Vendor accepts";

        if (sellMagical)
        {
            magicString = "";
        }
        if (sellNonVendor)
        {
            vendorString = "";
        }

        Tracker.ST.confirmationController.question = "Sell all" + addToMessage + magicString + vendorString + "?";

        Tracker.ST.confirmationController.AskQuestion();
    }

    /// <summary>
    /// Sells every item whose type, weapon type or weapon class matches a part of the confirmed
    /// sell-type name. Vendor acceptance and the non-vendor fallback decide the rate, as in the
    /// other Final methods.
    /// </summary>
    public void SellAllByValidTypeFinal()
    {
        // Parts from index 1 on are the types to match. Part 0 is dropped, so splitList[0] is the
        // first type name.
        var splitStrings = Tracker.ST.confirmationController.inputString.Split('/');
        List<string> splitList = new List<string>();
        for (int i = 1; i < splitStrings.Length; i++)
        {
            splitList.Add(splitStrings[i]);
        }

        sellingAll = true;
        sellAllDiscount = true;

        bool didSell = false;
        if (shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy == null)
        {
            shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy = new List<string>();
        }
        currentItemBase = null;
        currentItem = null;
        string invIType = "";
        string invIwType = "";
        string invIwClass = "";
        bool canBuyItem = false;
        float sellMarkedDiscount = 1;
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            bool isOre = false;
            bool isIng = false;

            var invItem = Tracker.ST.partyController.inventoryItems[i];
            if (invItem.m_ItemType == ItemBase.ItemType.Key)
            {
                invItem.canBeSold = false;
            }

            // When the first type is "Ore", any item flagged isOre matches, whatever its type
            // strings.
            if (splitList[0] == "Ore")
            {
                if (invItem.isOre)
                {
                    isOre = true;
                }
            }
            // When the first type is "Ingredient", an item with its isOre flag set is marked
            // isIng, which keeps it out of both sale checks below.
            if (splitList[0] == "Ingredient")
            {
                if (invItem.isOre)
                {
                    isIng = true;
                }
            }


            currentItemBase = invItem; 
            invIType = invItem.m_ItemType.ToString();
            invIwType = invItem.m_WeaponType.ToString();
            invIwClass = invItem.m_WeaponClass.ToString();
            currentItem = Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject;
            if (invItem.canBeSold && !isIng)
            {
                // The item must first match the chosen types, by item type, weapon type or weapon
                // class, or be ore under an "Ore" selection.
                if (splitList.Contains(invIType) || splitList.Contains(invIwType) || splitList.Contains(invIwClass) || isOre)
                {

                    // Then the vendor's accept list or special-item list must contain it, using
                    // the same four-way test as the other bulk sales.
                    if (shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_ItemType.ToString()) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_WeaponClass.ToString()) || shopKeeperStats.entityController.shopController.shopBase.specialItemsIBuy.Contains(invItem.prefabName) || shopKeeperStats.entityController.shopController.shopBase.typeLimitationAcception.Contains(invItem.m_MaterialType.ToString()))
                    {

                        if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_ItemType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_WeaponClass.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                        {
                            canBuyItem = true;
                            sellMarkedDiscount = 1;
                        }
                    }
                }
            }
            // For the half-price fallback, the item must match the chosen types and be on no
            // reject list, but need not be accepted.
            if (!canBuyItem && sellNonVendor && invItem.canBeSold && !isIng)
            {
                if (splitList.Contains(invIType) || splitList.Contains(invIwType) || splitList.Contains(invIwClass) || isOre)
                {
                    if (!shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_ItemType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_WeaponClass.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.m_MaterialType.ToString()) && !shopKeeperStats.entityController.shopController.shopBase.itemsThatWillNotBeBought.Contains(invItem.prefabName))
                    {
                        canBuyItem = true;
                        sellMarkedDiscount = 0.5f;
                    }
                }
            }
            if (canBuyItem)
            {
                if (!sellMagical)
                {
                    bool isMagical = false;
                    for (int e = 0; e < invItem.itemAttributeModifiers.Count; e++)
                    {
                        if (invItem.itemAttributeModifiers[e].enchantment)
                        {
                            isMagical = true;
                        }
                    }
                    if (!isMagical)
                    {
                        if (!currentCharacter)
                        {
                            currentCharacter = Tracker.ST.partyController.partyMembers[0];
                        }
                        // Same formula as the other discounted sales: value 100 and Barter 100
                        // give 150 at full rate and 75 at half.
                        invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                        amountToImpliment = invItem.numberInStack;
                        SellSelectedItem();
                        didSell = true;
                    }
                }
                else
                {
                    if (!currentCharacter)
                    {
                        currentCharacter = Tracker.ST.partyController.partyMembers[0];
                    }
                    invItem.currentBarterPrice = Mathf.Clamp(Mathf.RoundToInt(((invItem.value / 2) + (invItem.value * (partyController.GetSharedSkill(currentCharacter, "Barter", true, false) / 100))) * sellMarkedDiscount), 1, 9999990);
                    amountToImpliment = invItem.numberInStack;
                    SellSelectedItem();
                    didSell = true;
                }
            }
            canBuyItem = false;
        }
        sellingAll = false;
        sellAllDiscount = false;
        if (didSell)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1f * Tracker.ST.settingsController.masterSoundVolume);
            PopulateShopInventory();
            PopulateSharedInventory();
        } 
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.lastUsedTarget);
    }


    /// <summary>
    /// Recolors the Image found at the slider's child 1, then that child's child 0. The slider's
    /// hierarchy must keep that shape.
    /// </summary>
    public void SetSliderColor(Slider thisSlider, Color newColor)
    {
        thisSlider.gameObject.transform.GetChild(1).GetChild(0).GetComponent<Image>().color = newColor;
    }

    /// <summary>
    /// In combat, destroys every turn-order outliner and resets the visible HP indicator sliders.
    /// Outside combat it does nothing.
    /// </summary>
    public void ResetTurnOutliners()
    {
        if (SceneController.sceneController.inCombat)
        {
            // Outliners are destroyed, but the turnOrderOutliners list itself is not cleared here.
            foreach (GameObject outliner in Tracker.ST.uiController.combatCycler.turnOrderOutliners)
            {
                Destroy(outliner);
            }
            for (int i = 0; i < Tracker.ST.uiController.sliderHPIndicators.Count; i++)
            {
                // Each indicator must exist, have an active GameObject and have a parent before it
                // is touched.
                if (Tracker.ST.uiController.sliderHPIndicators[i]
                    && Tracker.ST.uiController.sliderHPIndicators[i]
                    && Tracker.ST.uiController.sliderHPIndicators[i].gameObject
                    && Tracker.ST.uiController.sliderHPIndicators[i].gameObject.activeSelf
                    && Tracker.ST.uiController.sliderHPIndicators[i].transform.parent)
                {
                    var getParent = Tracker.ST.uiController.sliderHPIndicators[i].transform.parent.GetComponent<RectTransform>();
                    if (getParent)
                    {
                        // The parent RectTransform gets the fixed scale (0.9, 0.15, 1) before the
                        // indicator is hidden.
                        getParent.localScale = new Vector3(0.9f, 0.15f, 1f);
                        Tracker.ST.uiController.sliderHPIndicators[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the sell-lock display for the current item. With toggleFirst true it also flips the
    /// lock and plays a sound; with false it only redraws from the stored lock state.
    /// </summary>
    public void ToggleItemLock(bool toggleFirst)
    {
        // Nothing is shown or changed when no item is selected.
        if (currentItemBase == null)
        {
            return;
        }
        if (currentItemBase != null && currentItemBase.canBeSold)
        {
            // The lock control is shown for sellable items. For other items it is left in whatever
            // state it was already in.
            shopSellLock.gameObject.SetActive(true);
        }
        if (toggleFirst)
        {
            currentItemBase.sellLock = !currentItemBase.sellLock;
        }
        // Child 0 shows the unlocked state and child 1 the locked one. The sell button can be
        // pressed only while the item is unlocked.
        shopSellLock.transform.GetChild(0).gameObject.SetActive(!currentItemBase.sellLock);
        shopSellLock.transform.GetChild(1).gameObject.SetActive(currentItemBase.sellLock);
        shopSellButton.interactable = !currentItemBase.sellLock;
        if (toggleFirst)
        {
            // A different menu sound plays when locking than when unlocking, and only when the
            // lock actually changed.
            if (currentItemBase.sellLock)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[55], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
            else
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[56], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }
    }

    /// <summary>
    /// Flips the current item's markedForSale flag, which SellAllMarkedFinal reads, and shows it on
    /// both the inventory and shop marker buttons.
    /// </summary>
    public void MarkForSale()
    {
        // Needs both a selected UI object and its item data; otherwise nothing happens and no
        // sound plays.
        if (currentItem && currentItemBase != null)
        {
            if (currentItemBase.canBeSold)
            {
                currentItemBase.markedForSale = !currentItemBase.markedForSale;
                markedForSaleButton.SetActive(currentItemBase.markedForSale);
                shopMarkedForSaleButton.SetActive(currentItemBase.markedForSale);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[20], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
            else
            {
                // Unsellable items play a separate menu sound and keep their mark unchanged.
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[33], 1f * Tracker.ST.settingsController.masterSoundVolume);
            }
        }
        
        
    }
    

    
}
