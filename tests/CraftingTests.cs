using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 30–33: brew potions, forge, enchant/strip/amplify, sharpen. A new game's party (crook,
// bread and satchel in slots 0–2) in the first level; items come as rewards do.
public class CraftingTests : GameTest
{
    public CraftingTests()
    {
        Random.InitState(7);
        Assert.True(GameScene.StartNewGame());
    }

    static PartyController Party
    {
        get { return Tracker.ST.partyController; }
    }

    // Items as "Folder/prefab[/material/count]", the way quest rewards are given.
    static void Give(params string[] items)
    {
        Party.GiveRewards(new List<string>(items));
    }

    static ItemBase Item(string prefab)
    {
        return Party.inventoryItems.Find(i => i.prefabName == prefab);
    }

    static int Count(string prefab)
    {
        ItemBase item = Item(prefab);
        return item == null ? 0 : item.numberInStack;
    }

    // A click on the inventory slot holding the item.
    static ItemBase Select(string prefab)
    {
        int index = Party.inventoryItems.FindIndex(i => i.prefabName == prefab);
        EventSystem.current.SetSelectedGameObject(Tracker.ST.uiController.ItemInvSlot[index]);
        Tracker.ST.uiController.FetchInventoryItemStats();
        return Tracker.ST.uiController.currentItemBase;
    }

    // The leading hero's trained Brew skill (its level before the mind's factor, 1.3 here).
    static void BrewSkill(float level)
    {
        Parser.SetSkillLvl(Party.allCharacterStats[0].skillsHolder.mySkills, "Brew", level);
    }

    static bool Interactable(int service)
    {
        return Tracker.ST.uiController.serviceButtons[service].transform.GetChild(0).GetComponent<Button>().interactable;
    }

    // Job 30: the Healing recipe from the recipe list at a brewing table: one of each ingredient
    // goes on the table ("Ingredient/*" takes the first ingredient), the brew makes Brew/4 potions
    // (Brew 12 × 1.3 = 16 → 4), and the potion goes to the inventory.
    [Fact]
    public void BrewingAKnownRecipeMakesPotionsByBrewSkill()
    {
        BrewSkill(12);
        RecipeList healing = ST.database.defaultRecipeHolder.potionRecipes[0];
        ST.gameVariables.myRecipes.Add(healing);
        Give("Ingredient/red_herb_1-1/Default/3", "Ingredient/blue_cap_1-1/Default/2", "Ingredient/white_root_1-1/Default/2");
        BrewController brew = GameScene.PlaceBrewingTable();
        brew.OpenBrewing();
        ST.uiController.recipeNum = 0;
        ST.gameVariables.AddPotionIngredientsToCraftTable();
        Assert.Equal(new[] { "red_herb_1-1", "blue_cap_1-1", "red_herb_1-1" }, brew.brewStashHolderC.stashBase.myItems.ConvertAll(i => i.prefabName));
        ST.gameVariables.ActivateBrewController();
        ST.gameVariables.TakePotion();
        Assert.Equal(4, Count("healing_1-1"));
        Assert.Equal(new[] { 1, 1, 2 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1"), Count("white_root_1-1") });
        Assert.All(brew.brewStashHolderC.stashBase.myItems, i => Assert.Equal("blank_item", i.prefabName));
        Assert.True(healing.hasMade);
    }

    // Job 31: forging an iron sword (tier 2) with iron: 2 ore a tier, 30 gold × tier × difficulty,
    // +1 max damage; the sword stays iron.
    [Fact]
    public void ForgingWithIronAddsDamageForOreAndGold()
    {
        Party.goldCoins = 1000;
        Give("Weapon/short_sword_1-1", "Ingredient/iron_ore_1-1/Iron/10");
        ItemBase sword = Select("short_sword_1-1");
        ST.forgeController.SetMaterialType("Iron");
        Assert.True(Interactable(2));
        ST.forgeController.ForgeItem();
        Assert.Equal(940, Party.goldCoins);
        Assert.Equal(6, Count("iron_ore_1-1"));
        Assert.Equal(1f, sword.itemAttributeModifiers[0].modMaxDamage);
        Assert.Equal(ItemBase.MaterialType.Iron, sword.m_MaterialType);
    }

    // Job 32: an enchant stripped from a sword goes to the pool; put on chain mail it costs the
    // mail's base (0) plus its difficulty less a third of Brew (STR 2, Brew 1 → 1) Manatite;
    // amplifying it adds 2 for the enchant's difficulty (2) in Manatite.
    [Fact]
    public void EnchantMovesFromItemToPoolToItemAndAmplifies()
    {
        Give("Weapon/short_sword_1-1", "Armor/chain_mail_1-1", "Ingredient/manatite_1-1/Default/10");
        ItemAttributeModifier enchant = new ItemAttributeModifier { enchantment = true, modSTR = 2 };
        Item("short_sword_1-1").itemAttributeModifiers.Add(enchant);
        EnchantController enchanting = ST.enchantController;
        Select("short_sword_1-1");
        enchanting.StripEnchant();
        Assert.Equal(new[] { enchant }, ST.gameVariables.myVariables.strippedEnchants);
        Assert.DoesNotContain(enchant, Item("short_sword_1-1").itemAttributeModifiers);

        ItemBase mail = Select("chain_mail_1-1");
        enchanting.PopulateEnchants();
        enchanting.SetButtonIndex(enchanting.enchantHolder.GetChild(1).gameObject);
        Assert.Equal(1, enchanting.manatiteNeeded);
        enchanting.AddEnchantment();
        Assert.Contains(enchant, mail.itemAttributeModifiers);
        Assert.Empty(ST.gameVariables.myVariables.strippedEnchants);
        Assert.Equal(9, Count("manatite_1-1"));

        Select("chain_mail_1-1");
        Assert.Equal(2, enchanting.amplifyCost);
        enchanting.AmplifyEnchantment();
        Assert.Equal(4f, enchant.modSTR);
        Assert.Equal(7, Count("manatite_1-1"));
    }

    // Job 33: sharpening an iron sword (tier 2): 250 × (iron 2 + 1) × tier × difficulty gold and
    // an Elder Stone; a sharpened modifier +1/+1, raised again by the next sharpening, which
    // costs double.
    [Fact]
    public void SharpeningAddsASharpenedModifierForGoldAndAnElderStone()
    {
        Party.goldCoins = 10000;
        Give("Weapon/short_sword_1-1", "Ingredient/elder_stone_1-1/Default/2");
        ItemBase sword = Select("short_sword_1-1");
        ST.sharpenController.SetMaterialType("Elder Stone");
        Assert.Equal(1500, ST.sharpenController.goldCost);
        Assert.True(Interactable(4));
        ST.sharpenController.SharpenItem();
        Assert.Equal(8500, Party.goldCoins);
        Assert.Equal(1, Count("elder_stone_1-1"));
        ItemAttributeModifier sharpened = Assert.Single(sword.itemAttributeModifiers.FindAll(m => m.sharpened));
        Assert.Equal(new[] { 1f, 1f }, new[] { sharpened.modMinDamage, sharpened.modMaxDamage });

        ST.sharpenController.SetMaterialType("Elder Stone");
        Assert.Equal(3000, ST.sharpenController.goldCost);
        ST.sharpenController.SharpenItem();
        Assert.Equal(new[] { 2f, 2f }, new[] { sharpened.modMinDamage, sharpened.modMaxDamage });
        Assert.Equal(0, Count("elder_stone_1-1"));
    }
}
