using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Use consumables.
public class ItemUseTests : GameTest
{
    // From the action menu's item list: picks the potion's button, then the hero's portrait.
    static void DrinkPotion(int partySlot)
    {
        UIController ui = Tracker.ST.uiController;
        ui.GenerateItemList(true);
        Press(ui.skillAbilitySpellButtonHolder.GetChild(0).GetChild(0).gameObject);
        Press(ui.ui_playerSlots[partySlot]);
        EngineLoop.RunFrames(1);
    }

    [Fact]
    public void DrinkingAPotionHealsTheChosenHeroAndUsesOneFromTheStack()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Potion/healing_1-1");
        ItemBase potion = ST.partyController.inventoryItems.Find(i => i.prefabName == "healing_1-1");
        potion.numberInStack = 2;
        EntityStats dog = ST.partyController.allCharacterStats[1];
        float max = dog.totalMaxHP;
        dog.hitPoints = dog.totalHitPoints = max - 5;
        DrinkPotion(1);
        Assert.Equal(max - 2, dog.totalHitPoints);
        Assert.Equal(1, potion.numberInStack);
        // The last one leaves an empty slot.
        DrinkPotion(1);
        Assert.Equal(max, dog.totalHitPoints);
        Assert.Null(ST.partyController.inventoryItems.Find(i => i.prefabName == "healing_1-1"));
    }

    [Fact]
    public void AnEnchantedPotionHealsTheSumOfItsModifiersOnce()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Potion/healing_1-1");
        ItemBase potion = ST.partyController.inventoryItems.Find(i => i.prefabName == "healing_1-1");
        // Its enchantment is a second modifier: 2 + 2 hit points.
        potion.itemAttributeModifiers[0].modHitPoints = 2;
        GF.FindEnchantedAttributeModifier(potion).modHitPoints = 2;
        EntityStats hero = ST.partyController.allCharacterStats[0];
        hero.hitPoints = hero.totalHitPoints = 1;
        // Drunk from the hero's inventory: the potion picked, then the item panel's use button.
        Press(ST.uiController.ui_playerSlots[0]);
        EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(potion)]);
        ST.uiController.FetchInventoryItemStats();
        Press(ST.uiController.consumeButton);
        Assert.Equal(5, hero.totalHitPoints);
    }
}
