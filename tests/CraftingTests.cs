using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Brew potions, forge, enchant/strip/amplify, sharpen. A new game's party (crook,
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

    // The leading hero's trained Brew skill: its level (before the mind's factor, 1.3 here) and the
    // progress that level takes.
    static void BrewSkill(int level)
    {
        List<SkillBase> skills = Party.allCharacterStats[0].skillsHolder.mySkills;
        Parser.SetSkillLvl(skills, "Brew", level);
        Parser.SetSkillProgress(skills, "Brew", 4 * (level - 1) * (level - 1));
    }

    static bool Interactable(int service)
    {
        return Tracker.ST.uiController.serviceButtons[service].transform.GetChild(0).GetComponent<Button>().interactable;
    }

    static void Press(Component button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    // The Healing recipe from the recipe list at a brewing table: its page's button puts
    // one of each ingredient on the table ("Ingredient/*" takes the first ingredient), the empty
    // button takes them back, the brew button makes Brew/4 potions (Brew 12 × 1.3 = 16 → 4), the
    // potion slot shows the potion, and the potion dragged onto a free inventory slot lands there.
    [Fact]
    public void BrewingAKnownRecipeMakesPotionsByBrewSkill()
    {
        BrewSkill(12);
        RecipeList healing = ST.database.defaultRecipeHolder.potionRecipes[0];
        ST.gameVariables.myRecipes.Add(healing);
        Give("Ingredient/red_herb_1-1/Default/3", "Ingredient/blue_cap_1-1/Default/2", "Ingredient/white_root_1-1/Default/2");
        BrewController brew = GameScene.PlaceBrewingTable();
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(brew.transform.position);
        brew.OnMouseDown();
        Assert.True(ST.uiController.brewSetup.activeInHierarchy);
        ST.uiController.ToggleRecipesWithinBrew();
        Press(ST.uiController.recipeNameHolder.GetComponentInChildren<Button>().gameObject);
        Assert.True(ST.uiController.individualRecipeDisplay.activeSelf);
        Press(ST.uiController.individualRecipeDisplay.transform.GetChild(0).GetChild(4));
        Assert.Equal(new[] { "red_herb_1-1", "blue_cap_1-1", "red_herb_1-1" }, brew.brewStashHolderC.stashBase.myItems.ConvertAll(i => i.prefabName));
        // The empty button gives them back; the page's button puts them on the table again.
        Assert.Equal(new[] { 1, 1 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1") });
        GameTest.Press(ST.uiController.brewSetup.transform.Find("EmptyTable").gameObject);
        Assert.All(brew.brewStashHolderC.stashBase.myItems, i => Assert.Equal("blank_item", i.prefabName));
        Assert.Equal(new[] { 3, 2 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1") });
        Press(ST.uiController.individualRecipeDisplay.transform.GetChild(0).GetChild(4));
        Press(ST.uiController.brewSetup.transform.GetChild(6));
        // The potion slot shows the potion.
        GameTest.Press(ST.uiController.brewSetup.transform.GetChild(4).gameObject);
        Assert.Equal("healing_1-1", ST.uiController.currentItemBase.prefabName);
        int free = Party.inventoryItems.FindIndex(i => i.prefabName == "blank_item");
        ST.uiController.itemToSwap2 = ST.uiController.ItemInvSlot[free];
        ST.uiController.SendPotionToSelectedSlot();
        Assert.Equal("healing_1-1", Party.inventoryItems[free].prefabName);
        Assert.Equal(4, Count("healing_1-1"));
        Assert.Empty(brew.brewStashC.stashBase.myItems);
        Assert.Equal(new[] { 1, 1, 2 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1"), Count("white_root_1-1") });
        Assert.All(brew.brewStashHolderC.stashBase.myItems, i => Assert.Equal("blank_item", i.prefabName));
        Assert.True(healing.hasMade);
    }

    // The recipe book with more recipes than a page holds (fourteen rows): its page buttons
    // step a page, a row shows its recipe, the recipe page's arrows the next and previous one;
    // the back button returns to the list.
    [Fact]
    public void TheRecipeBookPagesThroughItsRecipes()
    {
        RecipeList healing = ST.database.defaultRecipeHolder.potionRecipes[0];
        for (int i = 1; i <= 16; i++)
        {
            ST.gameVariables.myRecipes.Add(Placeholders.Data(new RecipeList { recipeName = "Brew " + i, potion = true, firstIngredient = healing.firstIngredient,
                secondIngredient = healing.secondIngredient, thirdIngredient = healing.thirdIngredient, craftResult = healing.craftResult }));
        }
        UIController ui = ST.uiController;
        ui.ToggleRecipes();
        Assert.False(ui.recipePageUpButton.gameObject.activeSelf);
        Press(ui.recipePageDownButton.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(2, ui.recipeNameHolder.childCount);
        Assert.False(ui.recipePageDownButton.gameObject.activeSelf);
        Press(ui.recipeNameHolder.GetChild(0).GetComponentInChildren<Button>().gameObject);
        Assert.Equal("15 / 16", ui.recipeCountBox.text);
        Transform arrows = ui.individualRecipeDisplay.transform.GetChild(0);
        Press(arrows.GetChild(1).gameObject);
        Assert.Equal("16 / 16", ui.recipeCountBox.text);
        Press(arrows.GetChild(0).gameObject);
        Assert.Equal("15 / 16", ui.recipeCountBox.text);
        Press(ui.recipeBackButton);
        Assert.True(ui.allRecipeDisplay.activeSelf);
        Assert.False(ui.individualRecipeDisplay.activeSelf);
        Press(ui.recipePageUpButton.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(14, ui.recipeNameHolder.childCount);
    }

    // Forging an iron sword (tier 2) with iron (its material button, then the forge's):
    // 2 ore a tier, 30 gold × tier × difficulty, +1 max damage; the sword stays iron; Brew practice.
    [Fact]
    public void ForgingWithIronAddsDamageForOreAndGold()
    {
        Party.goldCoins = 1000;
        Give("Weapon/short_sword_1-1", "Ingredient/iron_ore_1-1/Iron/10");
        ItemBase sword = Select("short_sword_1-1");
        Press(ST.forgeController.materialButtons[0]);
        Assert.True(Interactable(2));
        Press(ST.uiController.serviceButtons[2].transform.GetChild(0));
        Assert.Equal(940, Party.goldCoins);
        Assert.Equal(6, Count("iron_ore_1-1"));
        Assert.Equal(1f, sword.itemAttributeModifiers[0].modMaxDamage);
        Assert.Equal(ItemBase.MaterialType.Iron, sword.m_MaterialType);
        // The smith's practice: a Brew check, +1 progress.
        Assert.Equal(1f, Parser.GetSkillProgress(Party.allCharacterStats[0].skillsHolder.mySkills, "Brew"));
    }

    // At an enchanter's (talked to, services asked for) the panel waits for an item; an
    // enchant stripped from a sword goes to the pool; put on chain mail it costs the mail's base
    // (0) plus its difficulty less a third of Brew (STR 2, Brew 1 → 1) Manatite; amplifying it
    // adds 2 for the enchant's difficulty (2) in Manatite.
    [Fact]
    public void EnchantMovesFromItemToPoolToItemAndAmplifies()
    {
        EntityController enchanter = GameScene.PlaceTownsfolk("Enchanter", ST.player.transform.position + Vector3.right, GameScene.Conversation("Welcome."),
            e => e.shopController.offersServices = e.shopController.servicesBools[(int)ShopBase.Services.Enchant] = true);
        EngineLoop.RunFrames(5);
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(enchanter.transform.position);
        enchanter.OnMouseDown();
        ST.uiController.GiveToggle();
        Assert.Equal("Select an item to Enchant", ST.enchantController.infoText.text);
        Give("Weapon/short_sword_1-1", "Armor/chain_mail_1-1", "Ingredient/manatite_1-1/Default/10");
        ItemAttributeModifier enchant = new ItemAttributeModifier { enchantment = true, modSTR = 2 };
        Item("short_sword_1-1").itemAttributeModifiers.Add(enchant);
        EnchantController enchanting = ST.enchantController;
        Select("short_sword_1-1");
        Press(enchanting.stripEnchantButton);
        Assert.Equal(new[] { enchant }, ST.gameVariables.myVariables.strippedEnchants);
        Assert.DoesNotContain(enchant, Item("short_sword_1-1").itemAttributeModifiers);

        ItemBase mail = Select("chain_mail_1-1");
        enchanting.PopulateEnchants();
        Press(enchanting.enchantHolder.GetChild(1));
        Assert.Equal(1, enchanting.manatiteNeeded);
        Press(enchanting.enchantButton);
        Assert.Contains(enchant, mail.itemAttributeModifiers);
        Assert.Empty(ST.gameVariables.myVariables.strippedEnchants);
        Assert.Equal(9, Count("manatite_1-1"));

        Select("chain_mail_1-1");
        Assert.Equal(2, enchanting.amplifyCost);
        Press(enchanting.amplifyButton);
        Assert.Equal(4f, enchant.modSTR);
        Assert.Equal(7, Count("manatite_1-1"));
    }

    // Sharpening an iron sword (tier 2) with an Elder Stone (its button, then the
    // sharpener's): 250 × (iron 2 + 1) × tier × difficulty gold and the stone; a sharpened
    // modifier +1/+1, raised again by the next sharpening, which costs double.
    [Fact]
    public void SharpeningAddsASharpenedModifierForGoldAndAnElderStone()
    {
        Party.goldCoins = 10000;
        Give("Weapon/short_sword_1-1", "Ingredient/elder_stone_1-1/Default/2");
        ItemBase sword = Select("short_sword_1-1");
        Press(ST.sharpenController.materialButtons[0]);
        Assert.Equal(1500, ST.sharpenController.goldCost);
        Assert.True(Interactable(4));
        Press(ST.uiController.serviceButtons[4].transform.GetChild(0));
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

    // Puts one of each of the party's items on the table, as placing the ingredients does.
    static void OnTable(BrewController brew, params string[] prefabs)
    {
        List<GameObject> items = new List<GameObject>();
        List<ItemBase> bases = new List<ItemBase>();
        foreach (string prefab in prefabs)
        {
            int index = Party.inventoryItems.FindIndex(i => i.prefabName == prefab);
            items.Add(Party.inventoryHolder.GetChild(index).gameObject);
            bases.Add(Party.inventoryItems[index]);
        }
        brew.AddIngredientsToTable(items, bases);
    }

    [Fact]
    public void AFailedBrewUsesOneOfEachAndAWildcardTakesOnlyItsType()
    {
        Give("Ingredient/red_herb_1-1/Default/3", "Ingredient/blue_cap_1-1/Default/3", "Ingredient/white_root_1-1/Default/3");
        BrewController brew = GameScene.PlaceBrewingTable();
        brew.OpenBrewing();
        // Emptying the table puts the ingredients back on their stacks.
        OnTable(brew, "red_herb_1-1", "blue_cap_1-1", "white_root_1-1");
        Assert.Equal(new[] { 2, 2, 2 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1"), Count("white_root_1-1") });
        ST.gameVariables.EmptyBrewery();
        Assert.Equal(new[] { 3, 3, 3 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1"), Count("white_root_1-1") });
        Assert.All(brew.brewStashHolderC.stashBase.myItems, i => Assert.Equal("blank_item", i.prefabName));
        // Healing wants red herb, blue cap and any ingredient: bread is food, so nothing matches.
        OnTable(brew, "red_herb_1-1", "blue_cap_1-1", "bread_loaf_1-1");
        ST.gameVariables.ActivateBrewController();
        Assert.Empty(brew.brewStashC.stashBase.myItems);
        Assert.All(brew.brewStashHolderC.stashBase.myItems, i => Assert.Equal("blank_item", i.prefabName));
        Assert.Equal(new[] { 2, 2, 0 }, new[] { Count("red_herb_1-1"), Count("blue_cap_1-1"), Count("bread_loaf_1-1") });
        Assert.Empty(ST.gameVariables.myRecipes);
        // Any ingredient in the third slot makes it; the take button takes the potion.
        OnTable(brew, "red_herb_1-1", "blue_cap_1-1", "white_root_1-1");
        ST.gameVariables.ActivateBrewController();
        Assert.Equal("healing_1-1", Assert.Single(brew.brewStashC.stashBase.myItems).prefabName);
        Assert.Equal(2, Count("white_root_1-1"));
        Press(ST.uiController.brewSetup.transform.GetChild(7));
        Assert.Equal(1, Count("healing_1-1"));
        // The settings opened from the table close it and the unused talk book.
        ST.uiController.ToggleSettings();
        Assert.True(ST.uiController.settingsToggle);
        Assert.False(ST.uiController.brewing);
    }

    [Fact]
    public void BrewingTeachesTheRecipeAndAddsBrewFifthToAStack()
    {
        BrewSkill(12);
        Give("Ingredient/red_herb_1-1/Default/9", "Food/bread_loaf_1-1/Default/3");
        BrewController brew = GameScene.PlaceBrewingTable();
        brew.OpenBrewing();
        OnTable(brew, "red_herb_1-1", "red_herb_1-1", "bread_loaf_1-1");
        ST.gameVariables.ActivateBrewController();
        // An unknown recipe is learned with an alert; a fresh stack is Brew/4 (16 → 4).
        RecipeList vigor = Assert.Single(ST.gameVariables.myRecipes);
        Assert.Equal("Vigor", vigor.recipeName);
        Assert.Equal("Potion of Vigor", ST.uiController.alertController.displayText.text);
        Assert.Equal(4, brew.brewStashC.stashBase.myItems[0].numberInStack);
        // Brewing onto the stack adds Brew/5 (16 → 3), at least 1 (Brew 1).
        OnTable(brew, "red_herb_1-1", "red_herb_1-1", "bread_loaf_1-1");
        ST.gameVariables.ActivateBrewController();
        Assert.Equal(7, brew.brewStashC.stashBase.myItems[0].numberInStack);
        BrewSkill(1);
        OnTable(brew, "red_herb_1-1", "red_herb_1-1", "bread_loaf_1-1");
        ST.gameVariables.ActivateBrewController();
        Assert.Equal(8, brew.brewStashC.stashBase.myItems[0].numberInStack);
        Assert.Single(ST.gameVariables.myRecipes);
        // A recipe found later joins the book; the brewed one stays in it.
        Give("Recipe/potion_recipe_1-1");
        Assert.Equal(new[] { "Vigor", "Healing" }, ST.gameVariables.myRecipes.ConvertAll(r => r.recipeName));
    }

    [Fact]
    public void ForgeCostsFollowMaterialTierArmourAndDifficulty()
    {
        Party.goldCoins = 5000;
        Give("Weapon/short_sword_1-1", "Armor/chain_mail_1-1", "Ingredient/iron_ore_1-1/Iron/20", "Ingredient/silver_ore_1-1/Silver/20", "Ingredient/corundum_ore_1-1/Corundum/20");
        ForgeController forge = ST.forgeController;
        // Armour: half its rating and boost in ore (3 → 2); gold 30 × (material + 1) × tier.
        ItemBase mail = Select("chain_mail_1-1");
        forge.SetMaterialType("Iron");
        Assert.Equal(new[] { 2, 30 }, new[] { forge.oreCost, forge.goldCost });
        forge.ForgeItem();
        Assert.Equal(1, mail.armorBoost);
        forge.SetMaterialType("Corundum");
        Assert.Equal(new[] { 2, 90 }, new[] { forge.oreCost, forge.goldCost });
        // Silver leaves the boost out of the ore (3 → 2) and lightens: no boost, −1 STR needed.
        forge.SetMaterialType("Silver");
        Assert.Equal(new[] { 2, 60 }, new[] { forge.oreCost, forge.goldCost });
        forge.ForgeItem();
        Assert.Equal(ItemBase.MaterialType.Silver, mail.m_MaterialType);
        Assert.Equal(new[] { 1f, 1f, 5f }, new[] { mail.armorBoost, mail.strReqMod, mail.itemAttributeModifiers[0].modResistMagic });
        // Corundum armour gains 2 armour.
        forge.SetMaterialType("Corundum");
        forge.ForgeItem();
        Assert.Equal(3, mail.armorBoost);
        // A weapon: 2 ore a tier; each +1 damage makes the next forging dearer, Brew/3 cheaper.
        ItemBase sword = Select("short_sword_1-1");
        forge.SetMaterialType("Iron");
        forge.ForgeItem();
        BrewSkill(1);
        forge.SetMaterialType("Iron");
        Assert.Equal(new[] { 4, 120 }, new[] { forge.oreCost, forge.goldCost });
        BrewSkill(3);
        forge.SetMaterialType("Iron");
        Assert.Equal(60, forge.goldCost);
        forge.SetMaterialType("Corundum");
        forge.ForgeItem();
        Assert.Equal(ItemBase.MaterialType.Corundum, sword.m_MaterialType);
        Assert.Equal(new[] { 1f, 1f, 2f }, new[] { sword.itemAttributeModifiers[0].modMaxDamage, sword.materialDmgBonus, sword.strReqMod });
    }

    [Fact]
    public void ForgingNeedsTheChosenOreAndTheGold()
    {
        Party.goldCoins = 59;
        Give("Weapon/short_sword_1-1", "Ingredient/iron_ore_1-1/Iron/3");
        Select("short_sword_1-1");
        ST.forgeController.SetMaterialType("Iron");
        Assert.False(Interactable(2));
        Give("Ingredient/iron_ore_1-1/Iron/1");
        ST.forgeController.SetMaterialType("Iron");
        Assert.False(Interactable(2));
        Party.goldCoins = 60;
        ST.forgeController.SetMaterialType("Iron");
        Assert.True(Interactable(2));
        ST.forgeController.SetMaterialType("Silver");
        Assert.False(Interactable(2));
    }

    [Fact]
    public void SharpeningIsPricedByMaterialAndOffersOnlyEdgedWeapons()
    {
        Party.goldCoins = 100000;
        Give("Weapon/short_sword_1-1/Silver", "Weapon/short_sword_1-1/Corundum", "Ingredient/elder_stone_1-1/Default/1");
        SharpenController sharpen = ST.sharpenController;
        List<int> prices = new List<int>();
        foreach (int index in new[] { 3, 4 })
        {
            EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[index]);
            ST.uiController.FetchInventoryItemStats();
            sharpen.SetMaterialType("Elder Stone");
            prices.Add(sharpen.goldCost);
        }
        Assert.Equal(new[] { 2000, 2500 }, prices);
        Assert.True(Interactable(4));
        // A blunt weapon (the crook) is not sharpened; nor is anything without an Elder Stone.
        Item("shepherds_crook_1-1").m_DamageType = ItemBase.DamageType.Blunt;
        Select("shepherds_crook_1-1");
        sharpen.SetMaterialType("Elder Stone");
        Assert.False(Interactable(4));
        Assert.Equal("", sharpen.goldCostText.text);
        Select("short_sword_1-1");
        sharpen.SharpenItem();
        sharpen.SetMaterialType("Elder Stone");
        Assert.False(Interactable(4));
    }

    [Fact]
    public void EnchantingCostsManatiteAndAmplifyingRaisesEveryBonus()
    {
        Give("Armor/chain_mail_1-1", "Armor/chain_mail_1-1/Silver", "Ingredient/manatite_1-1/Default/4");
        EnchantController enchanting = ST.enchantController;
        ItemAttributeModifier enchant = new ItemAttributeModifier { enchantment = true, modSTR = 2, modHealthRegen = 1 };
        ST.gameVariables.myVariables.strippedEnchants.Add(enchant);
        // Its price: its difficulty (STR 2 + regen 1) less a third of Brew (1) → 2.
        ItemBase mail = Select("chain_mail_1-1");
        enchanting.PopulateEnchants();
        enchanting.SetButtonIndex(enchanting.enchantHolder.GetChild(1).gameObject);
        Assert.Equal(2, enchanting.manatiteNeeded);
        Assert.True(enchanting.enchantButton.interactable);
        enchanting.AddEnchantment();
        Assert.Equal(2, Count("manatite_1-1"));
        // Amplifying costs the enchant's difficulty (3): not enough Manatite left.
        Select("chain_mail_1-1");
        enchanting.AssessCost();
        Assert.Equal(3, enchanting.amplifyCost);
        Assert.False(enchanting.amplifyButton.interactable);
        Give("Ingredient/manatite_1-1/Default/1");
        enchanting.AssessCost();
        Assert.True(enchanting.amplifyButton.interactable);
        enchanting.AmplifyEnchantment();
        Assert.Equal(new[] { 4f, 3f }, new[] { enchant.modSTR, enchant.modHealthRegen });
        Assert.Equal(0, Count("manatite_1-1"));
        // Stripped again, it costs more to put on the other mail, more than the party has.
        enchanting.StripEnchant();
        Assert.Single(ST.gameVariables.myVariables.strippedEnchants);
        ItemBase silverMail = Party.inventoryItems.Find(i => i.m_MaterialType == ItemBase.MaterialType.Silver);
        EventSystem.current.SetSelectedGameObject(ST.uiController.ItemInvSlot[Party.inventoryItems.IndexOf(silverMail)]);
        ST.uiController.FetchInventoryItemStats();
        enchanting.PopulateEnchants();
        enchanting.SetButtonIndex(enchanting.enchantHolder.GetChild(1).gameObject);
        Assert.Equal(6, enchanting.manatiteNeeded);
        Assert.False(enchanting.enchantButton.interactable);
        Assert.DoesNotContain(enchant, mail.itemAttributeModifiers);
    }

    // A superior forging (Brew 99 always earns the quality roll; seed 4 rolls
    // superior) raises every bonus the sword already has by one and the same amount.
    [Fact]
    public void ASuperiorForgingRaisesEachBonusByTheSameAmount()
    {
        BrewSkill(99);
        Party.goldCoins = 1000;
        Give("Weapon/short_sword_1-1", "Ingredient/iron_ore_1-1/Iron/10");
        ItemAttributeModifier bonuses = Select("short_sword_1-1").itemAttributeModifiers[0];
        bonuses.modSTR = bonuses.modHealthRegen = bonuses.modManaRegen = 1;
        ST.forgeController.SetMaterialType("Iron");
        Random.InitState(4);
        ST.forgeController.ForgeItem();
        Assert.True(bonuses.superior);
        Assert.InRange(bonuses.modSTR, 2f, 4f);
        Assert.Equal(new[] { bonuses.modSTR, bonuses.modSTR }, new[] { bonuses.modHealthRegen, bonuses.modManaRegen });
    }

    // Amplifying raises a creature-type multiplier by a tenth of the amplifier (2),
    // as a superior roll does: +40% against rats becomes +60%, and the next amplify still costs
    // Ceil(0.6 × 3) = 2 Manatite.
    [Fact]
    public void AmplifyingRaisesACreatureMultiplierByATenthOfTheAmplifier()
    {
        Give("Armor/chain_mail_1-1", "Ingredient/manatite_1-1/Default/10");
        ItemAttributeModifier enchant = new ItemAttributeModifier { enchantment = true, modMonsterType = { "Rat" }, modMonsterTypeMult = { 0.4f } };
        Item("chain_mail_1-1").itemAttributeModifiers.Add(enchant);
        Select("chain_mail_1-1");
        ST.enchantController.AssessCost();
        Assert.Equal(2, ST.enchantController.amplifyCost);
        ST.enchantController.AmplifyEnchantment();
        Assert.Equal(0.6f, enchant.modMonsterTypeMult[0], 4);
        Assert.Equal(2, ST.enchantController.amplifyCost);
        Assert.Equal(8, Count("manatite_1-1"));
    }
}
