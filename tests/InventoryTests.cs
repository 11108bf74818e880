using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 25: manage inventory and equipment.
public class InventoryTests : GameTest
{
    // Opens the inventory on a hero's portrait, adds an item to the shared inventory and clicks its
    // slot; returns the item's place in the inventory.
    static int SelectNewItem(string item, int partySlot)
    {
        UIController ui = Tracker.ST.uiController;
        GF.AddWeakItem(item);
        EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[partySlot]);
        ui.ToggleInventory();
        int index = Tracker.ST.partyController.inventoryItems.FindLastIndex(i => item.EndsWith(i.prefabName));
        EventSystem.current.SetSelectedGameObject(ui.ItemInvSlot[index]);
        ui.FetchInventoryItemStats();
        return index;
    }

    [Fact]
    public void EquippingASwordMovesItFromTheSharedInventoryToTheWeaponSlot()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        int index = SelectNewItem("Weapon/short_sword_1-1", 0);
        Assert.True(ST.uiController.equipButton.interactable);
        ST.uiController.equipButton.onClick.Invoke();
        Assert.Equal("short_sword_1-1", hero.myWornEquipmentIB[3].prefabName);
        Assert.Equal("short_sword_1-1", hero.equipmentHolder.transform.GetChild(3).name);
        Assert.Equal("blank_item", ST.partyController.inventoryItems[index].prefabName);
        // The forge's material button (a picture) is left selected; the inventory still closes.
        ST.uiController.ToggleInventory();
        Assert.False(ST.uiController.inventoryToggle);
    }

    [Fact]
    public void EquipNeedsTheStrengthAndTheRightKindOfBody()
    {
        Assert.True(GameScene.StartNewGame());
        ItemBase sword = ((GameObject)Resources.Load("Prefabs/Items/Weapon/short_sword_1-1")).GetComponent<ItemHolder>().itemBase;
        sword.strReq = sword.strReqTwoHanded = ST.partyController.allCharacterStats[0].totalSTR + 1;
        SelectNewItem("Weapon/short_sword_1-1", 0);
        Assert.False(ST.uiController.equipButton.interactable);
        // Wielded in both hands, it asks less strength.
        sword.strReqTwoHanded -= 2;
        SelectNewItem("Weapon/short_sword_1-1", 0);
        Assert.True(ST.uiController.equipButton.interactable);
        // A humanoid's sword is not for the dog.
        sword.strReq = sword.strReqTwoHanded = 0;
        SelectNewItem("Weapon/short_sword_1-1", 1);
        Assert.False(ST.uiController.equipButton.interactable);
        // The war hammer (two-handed, STR 16) goes to the weapon slot of the Wanderer made strong
        // enough (14, +2 from his trait).
        EntityStats hero = ST.partyController.allCharacterStats[0];
        hero.STR = 14;
        SelectNewItem("Weapon/war_hammer_1-1", 0);
        ST.uiController.EquipItem();
        Assert.Equal("war_hammer_1-1", hero.myWornEquipmentIB[3].prefabName);
    }

    [Fact]
    public void SplittingAStackPutsHalfInTheFirstEmptySlotAndTheTrashTakesTheRest()
    {
        Assert.True(GameScene.StartNewGame());
        int index = SelectNewItem("Potion/healing_1-1", 0);
        ItemBase potions = ST.partyController.inventoryItems[index];
        potions.numberInStack = 5;
        ST.uiController.FetchInventoryItemStats();
        ST.uiController.SplitItems();
        int split = ST.partyController.inventoryItems.FindIndex(index + 1, i => i.prefabName == "healing_1-1");
        Assert.Equal(3, potions.numberInStack);
        Assert.Equal(2, ST.partyController.inventoryItems[split].numberInStack);
        Assert.NotSame(potions, ST.partyController.inventoryItems[split]);
        // The trash icon asks first; Yes, with all three chosen, throws the rest of the stack away.
        EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[index]);
        ST.uiController.FetchInventoryItemStats();
        ST.uiController.amountToImpliment = 3;
        ST.uiController.trashIcon.GetComponent<Button>().onClick.Invoke();
        Assert.True(ST.uiController.trashOptions.activeSelf);
        ST.uiController.trashOptions.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal("blank_item", ST.partyController.inventoryItems[index].prefabName);
        Assert.Equal(2, ST.partyController.inventoryItems[split].numberInStack);
    }
}
