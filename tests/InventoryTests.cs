using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Manage inventory and equipment.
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
        // No closes the question and gives the pad's highlight back to the item's picture.
        Press(ST.uiController.trashOptions.transform.GetChild(2).gameObject);
        Assert.False(ST.uiController.trashOptions.activeSelf);
        Assert.Same(ST.uiController.itemIcon.gameObject, ST.buttonHighlighter.myTarget);
        ST.uiController.trashIcon.GetComponent<Button>().onClick.Invoke();
        ST.uiController.trashOptions.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal("blank_item", ST.partyController.inventoryItems[index].prefabName);
        Assert.Equal(2, ST.partyController.inventoryItems[split].numberInStack);
    }

    [Fact]
    public void TrashingPartOfTheMoonstonesLowersTheirCount()
    {
        Assert.True(GameScene.StartNewGame());
        Placeholders.Item("Prefabs/Items/Special/moonstones_1-1", new ItemBase { prefabName = "moonstones_1-1", m_ItemType = ItemBase.ItemType.Special, identifiedName = "Moonstones", numberInStack = 1, stackMax = 99 });
        int index = SelectNewItem("Special/moonstones_1-1", 0);
        ST.partyController.inventoryItems[index].numberInStack = 5;
        ST.gameVariables.myVariables.moonstoneCount = 5;
        ST.uiController.FetchInventoryItemStats();
        ST.uiController.amountToImpliment = 2;
        ST.uiController.trashIcon.GetComponent<Button>().onClick.Invoke();
        ST.uiController.trashOptions.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(3, ST.partyController.inventoryItems[index].numberInStack);
        Assert.Equal(3, ST.gameVariables.myVariables.moonstoneCount);
    }

    // A button of the sorting menu (the pad steps through them).
    static GameObject SortBy(string name)
    {
        return Tracker.ST.buttonLists.sortButtons.Find(button => button.name == name);
    }

    static string[] FirstItems(int count)
    {
        return Tracker.ST.partyController.inventoryItems.GetRange(0, count).ConvertAll(i => i.prefabName).ToArray();
    }

    // The inventory's sort button opens its sorting menu; each sort closes it. Newest first: the
    // potion found after the sword, then the sword; by value (the barter price) the sword (16),
    // the satchel (6), the crook and the potion (4) and the bread (1); by type potions and food
    // first.
    [Fact]
    public void TheSortingMenuReordersTheSharedInventory()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        GF.AddWeakItem("Weapon/short_sword_1-1");
        EngineLoop.RunFrames(10);
        GF.AddWeakItem("Potion/healing_1-1");
        EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
        ui.ToggleInventory();
        GameObject sort = ui.inventoryUIElements[0].transform.Find("SortButton").gameObject;
        Press(sort);
        Assert.True(ui.sortingMenu.activeSelf);
        Assert.Same(ui.sortingMenu.transform, ST.buttonHighlighter.myTarget.transform.parent);
        Press(SortBy("SortNewest"));
        Assert.False(ui.sortingMenu.activeSelf);
        Assert.Equal(new[] { "healing_1-1", "short_sword_1-1" }, FirstItems(2));
        Press(sort);
        Press(SortBy("SortValue"));
        Assert.Equal(new[] { "short_sword_1-1", "satchel_1-1" }, FirstItems(2));
        Assert.Equal("bread_loaf_1-1", FirstItems(5)[4]);
        Press(sort);
        Press(SortBy("Sort/Potion/Food"));
        Assert.Equal(new[] { "healing_1-1", "bread_loaf_1-1", "short_sword_1-1" }, FirstItems(3));
        Assert.All(ST.partyController.inventoryItems.GetRange(5, ST.partyController.inventoryItems.Count - 5), i => Assert.Equal("blank_item", i.prefabName));
    }

    // The last stat button's expand arrow opens the second inventory beside the first (the hero's
    // stats give way) and closes it; its page buttons go to the page of the last item (32 swords
    // after the new game's three items reach the third page of fifteen) and to the first page.
    [Fact]
    public void TheSecondInventoryOpensBesideTheFirstAndGoesToItsLastPage()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        for (int i = 0; i < 32; i++)
        {
            GF.AddWeakItem("Weapon/short_sword_1-1");
        }
        EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
        ui.ToggleInventory();
        GameObject expand = ui.statsLineUp[ui.statsLineUp.Count - 1].transform.GetChild(1).gameObject;
        Press(expand);
        Assert.True(ui.dupInventorySlots.gameObject.activeInHierarchy);
        Assert.False(ui.charStatsDisplay.activeSelf);
        Transform second = ui.dupInventorySlots.parent;
        Press(second.Find("DupLastPage").gameObject);
        Assert.Equal(new object[] { 30, "3 / 16" }, new object[] { ST.partyController.dupItemStartNum, ui.dupPageDisplayBox.text });
        Press(second.Find("DupFirstPage").gameObject);
        Assert.Equal(new object[] { 0, "1 / 16" }, new object[] { ST.partyController.dupItemStartNum, ui.dupPageDisplayBox.text });
        Press(expand);
        Assert.False(ui.dupInventorySlots.gameObject.activeInHierarchy);
        Assert.True(ui.charStatsDisplay.activeSelf);
    }

    // Enter, then Escape, on a button of the inventory that also selects the shown hero's portrait, while the
    // sheet shows a hero met on the way who is not in the party (as a kiosk's hero is shown): the
    // button is pressed, no portrait selected.
    [Fact]
    public void EnterPressesAnInventoryButtonWhileTheSheetShowsAHeroOutsideTheParty()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
        ui.ToggleInventory();
        int[] presses = new int[1];
        EnterController enter = ControlsTests.EnterButton("InventoryButton", presses, 0);
        enter.setEventObject = enter.onlyWhenInInventory = true;
        EscController esc = enter.gameObject.AddComponent<EscController>();
        esc.thisButton = enter.thisButton;
        esc.setEventObject = esc.onlyWhenInInventory = true;
        ui.characterStats = Resources.Load<GameObject>("Prefabs/Characters/Mira").GetComponent<EntityStats>();
        EngineLoop.RunFrames(30);
        Tap(KeyCode.Return);
        Assert.Equal(1, presses[0]);
        EngineLoop.RunFrames(30);
        Tap(KeyCode.Escape);
        Assert.Equal(2, presses[0]);
    }

    // The dog has no weapon in its slot: the new game gives it its fangs, wielded by the dog
    // (its mask follows the wielder when the weapon shows).
    [Fact]
    public void AHeroWithABlankWeaponSlotWieldsItsNaturalWeapon()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats dog = ST.partyController.allCharacterStats[1];
        Assert.Equal("fangs_1-1", dog._ItemWeapon.name);
        Assert.Same(dog.gameObject, dog.myWeaponController.myWeilder);
    }
}
