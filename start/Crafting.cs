// The start's part for the crafting jobs (30–33: brewing, forge, enchanting, sharpening): the
// service panels' parts that the code reaches by child index, and the ores, stones and Manatite
// they take. Values are made up for the run.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    // The forge, enchant and sharpen panels as the designer laid them out.
    static void WireCrafting()
    {
        UIController ui = Manager<UIController>();
        // A service's button (identify, rename, forge, enchant, sharpen) holds its action button
        // (with the confirm button inside it) and the tab button that selects the service.
        foreach (Button service in ui.serviceButtons)
        {
            Buttons(service.gameObject, 2);
            Buttons(service.transform.GetChild(0).gameObject, 1);
        }
        // A colour for each material's name.
        GameVariables gameVariables = Manager<GameVariables>();
        while (gameVariables.materialColor.Count < System.Enum.GetValues(typeof(ItemBase.MaterialType)).Length)
        {
            gameVariables.materialColor.Add(Color.white);
        }
        // The skill row template, whose parts 3 and 4 space the item's effect icons.
        Children(ui.skillChoiceTemplate, 5);
        // The shop's fifteen item slots, each in its frame (part 1 the sale mark, part 2 the
        // enchanted mark), which the brewing table's panel also fills.
        while (ui.shopItemSlots.Count < 15)
        {
            Transform frame = Child("ShopSlot" + ui.shopItemSlots.Count, ui.shopItemsHolder, true);
            frame.gameObject.AddComponent<Image>();
            Children(frame.gameObject, 3);
            ui.shopItemSlots.Add(frame.GetChild(0).GetComponent<Image>());
            // Named by its 1-based place, which a click on it reads.
            frame.GetChild(0).name = "ShopItem-" + ui.shopItemSlots.Count;
        }
        // The shop's sell lock shows the unlocked (part 0) or the locked (part 1) padlock.
        Children(ui.shopSellLock, 2);
        // The stand-in slot that a serviced item is shown in sits in the slot grid.
        Box(ui.dummySlot.transform);
        // The stash open beside the inventory, the one talked to and the item clicked are
        // selections: none in the scene.
        ui.currentStash = null;
        ui.currentTalker = null;
        ui.currentItem = null;
        // The combat resolution text's panel three levels up, which an item's details hide.
        Nest(ui.combatResolutionTextBox.transform, 3);
        // The forge's material buttons (each picks its material), their images, ore sprites and
        // counts: one each for iron, silver and corundum.
        ForgeController forge = Manager<ForgeController>();
        while (forge.materialButtons.Count < 3)
        {
            Transform button = Child("Material" + forge.materialButtons.Count, forge.transform, true);
            forge.materialImages.Add(button.gameObject.AddComponent<Image>());
            forge.materialButtons.Add(button.gameObject.AddComponent<Button>());
            forge.materialSprites.Add(BlankSprite());
            forge.materialNumDisplays.Add(Child("Count", button, true).gameObject.AddComponent<Text>());
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(forge.materialButtons[forge.materialButtons.Count - 1].onClick, forge.SetMaterialType,
                ((ForgeController.MaterialType)(forge.materialButtons.Count - 1)).ToString());
        }
        // The forge's and the sharpener's action buttons (parts 0 of their services) do the work.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Action(ShopBase.Services.Forge).onClick, forge.ForgeItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Action(ShopBase.Services.Sharpen).onClick, Manager<SharpenController>().SharpenItem);
        WireEnchanting(Manager<EnchantController>());
        WireBrewing(ui, Manager<Database>());
        // The sharpener's one material: the Elder Stone.
        SharpenController sharpen = Manager<SharpenController>();
        if (sharpen.materialButtons.Count == 0)
        {
            Transform button = Child("ElderStone", sharpen.transform, true);
            sharpen.materialImages.Add(button.gameObject.AddComponent<Image>());
            sharpen.materialButtons.Add(button.gameObject.AddComponent<Button>());
            sharpen.materialSprites.Add(BlankSprite());
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(sharpen.materialButtons[0].onClick, sharpen.SetMaterialType, "Elder Stone");
        }
        // The services' pad lists (UIController.ServicesToggle hands over the list of each service
        // the shop offers), by the services' order: identify's and rename's action buttons, the
        // forge's materials and its action, the enchanting's enchant, strip and amplify buttons,
        // the sharpener's stone and its action.
        ButtonLists lists = Manager<ButtonLists>();
        List<GameObject>[] services = { lists.identifyButtons, lists.renameButtons, lists.forgeButtons, lists.enchantButtons, lists.sharpenButtons };
        EnchantController enchant = Manager<EnchantController>();
        List<GameObject>[] parts = { new List<GameObject> { Action(ShopBase.Services.Identify).gameObject }, new List<GameObject> { Action(ShopBase.Services.Rename).gameObject },
            forge.materialButtons.ConvertAll(button => button.gameObject), new List<GameObject> { enchant.enchantButton.gameObject, enchant.stripEnchantButton.gameObject, enchant.amplifyButton.gameObject },
            sharpen.materialButtons.ConvertAll(button => button.gameObject) };
        parts[(int)ShopBase.Services.Forge].Add(Action(ShopBase.Services.Forge).gameObject);
        parts[(int)ShopBase.Services.Sharpen].Add(Action(ShopBase.Services.Sharpen).gameObject);
        for (int i = 0; i < services.Length; i++)
        {
            PadButtons(services[i], 4, parts[i].ToArray());
        }
    }

    static Button Action(ShopBase.Services service)
    {
        return Manager<UIController>().serviceButtons[(int)service].transform.GetChild(0).GetComponent<Button>();
    }

    // Puts a part in boxes, one in the other, in its place: the code shows and hides the part's
    // box that many levels up.
    static void Nest(Component part, int levels)
    {
        Transform parent = part.transform.parent;
        for (int i = 0; i < levels; i++)
        {
            parent = Child(part.name + "Box" + i, parent, true);
            parent.gameObject.AddComponent<Image>();
        }
        part.transform.SetParent(parent, false);
    }

    // The enchanting panel: a scrolled list (the holder, in its view in its scroll rect) whose
    // first row is the hidden template that each stripped enchant's row copies. A row is a button
    // showing the enchant's name (part 0), its price (part 1's label), a bonus line to copy (part
    // 2, a button with a label) and, as part 5, the place a new row's height comes from.
    static void WireEnchanting(EnchantController enchant)
    {
        Buttons(enchant.enchantButton.gameObject, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(enchant.enchantButton.onClick, enchant.AddEnchantment);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(enchant.stripEnchantButton.onClick, enchant.StripEnchant);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(enchant.amplifyButton.onClick, enchant.AmplifyEnchantment);
        Transform scroll = Child("EnchantScroll", enchant.transform, true);
        scroll.gameObject.AddComponent<ScrollRect>();
        enchant.enchantHolder = Child("EnchantHolder", Child("EnchantView", scroll, true), true);
        Transform row = Child("EnchantRow", enchant.enchantHolder, true);
        row.gameObject.AddComponent<Image>();
        // A row picks its enchant (each copy passes itself).
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<GameObject>(row.gameObject.AddComponent<Button>().onClick, enchant.SetButtonIndex, row.gameObject);
        row.gameObject.AddComponent<ButtonTile>();
        enchant.enchantTemplate.transform.SetParent(row, false);
        Children(row, 6);
        Child("Price", row.GetChild(1), true).gameObject.AddComponent<Text>();
        row.GetChild(2).gameObject.AddComponent<Button>();
        Child("Bonus", row.GetChild(2), true).gameObject.AddComponent<Text>();
        row.gameObject.SetActive(false);
    }

    // The brewing panel (its slots for three ingredients, parts 1 to 3, and the potion, part 4,
    // each showing an image; the stack counts' holder, part 5; the brew and take buttons, parts 6
    // and 7), the recipe book's parts it opens, and the designer's potion recipes.
    static void WireBrewing(UIController ui, Database database)
    {
        Children(ui.brewSetup, 8);
        for (int i = 1; i <= 4; i++)
        {
            Children(ui.brewSetup.transform.GetChild(i).gameObject, 1);
        }
        Buttons(ui.brewSetup, 8);
        // The brew button brews what is on the table, the take button takes the potion.
        GameVariables gameVariables = Manager<GameVariables>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.brewSetup.transform.GetChild(6).GetComponent<Button>().onClick, gameVariables.ActivateBrewController);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.brewSetup.transform.GetChild(7).GetComponent<Button>().onClick, gameVariables.TakePotion);
        WireBrewingTable(ui, gameVariables);
        // The recipe book's panel and its list each show a browsing and a brewing view (their first
        // part's parts 0 and 1); the recipe page's buttons (part 4 puts its ingredients on the table), and an
        // ingredient row's parts 3 and 4 that space the rows.
        Children(ui.recipeUIElements[0], 1);
        Children(ui.recipeUIElements[0].transform.GetChild(0).gameObject, 2);
        // The panel's brewing view waits hidden: a recipe picked while it shows fills the list
        // again and the pad walks the list's rows, not the recipe page.
        ui.recipeUIElements[0].transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
        Children(ui.allRecipeDisplay, 1);
        Children(ui.allRecipeDisplay.transform.GetChild(0).gameObject, 2);
        Children(ui.individualRecipeDisplay, 1);
        Buttons(ui.individualRecipeDisplay.transform.GetChild(0).gameObject, 5);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.individualRecipeDisplay.transform.GetChild(0).GetChild(4).GetComponent<Button>().onClick, gameVariables.AddPotionIngredientsToCraftTable);
        // The book opens on its list (a recipe's page hidden until one is picked).
        ui.individualRecipeDisplay.SetActive(false);
        Children(ui.recipeSetup, 5);
        // A recipe list row: parts 8 and 9 space the rows, part 6 is the row's button, which the
        // player picks the recipe with.
        Children(ui.recipeNameSetup, 10);
        Object.DestroyImmediate(ui.recipeNameSetup.transform.GetChild(6).gameObject);
        ui.recipeNameButton.transform.SetParent(ui.recipeNameSetup.transform, false);
        ui.recipeNameButton.transform.SetSiblingIndex(6);
        ui.recipeNameButton.gameObject.AddComponent<ButtonTile>();
        WireRecipePages(ui);
        // "Type/*" takes any item of that type.
        List<RecipeList> recipes = database.defaultRecipeHolder.potionRecipes;
        if (recipes.Count == 0)
        {
            recipes.Add(Placeholders.Data(new RecipeList { recipeName = "Healing", potion = true, firstIngredient = "Ingredient/red_herb_1-1", secondIngredient = "Ingredient/blue_cap_1-1", thirdIngredient = "Ingredient/*", craftResult = "healing_1-1" }));
            recipes.Add(Placeholders.Data(new RecipeList { recipeName = "Vigor", potion = true, firstIngredient = "Ingredient/red_herb_1-1", secondIngredient = "Ingredient/red_herb_1-1", thirdIngredient = "Food/bread_loaf_1-1", craftResult = "vigor_1-1" }));
        }
    }

    // The brewing table's potion slot (part 4) shows the potion; its empty button gives the
    // ingredients on the table back to the inventory. The table stands in the shop's side of
    // the shop window (ToggleShop shows it, CloseShop hides it), hidden in the scene.
    static void WireBrewingTable(UIController ui, GameVariables gameVariables)
    {
        ui.brewSetup.transform.SetParent(ui.shopItemsHolder, true);
        ui.shopItemsHolder.gameObject.SetActive(false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.brewSetup.transform.GetChild(4).GetComponent<Button>().onClick, ui.FetchBrewingItemStats);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("EmptyTable", ui.brewSetup.transform).onClick, gameVariables.EmptyBrewery);
        // The pad's brewing buttons (BrewController.SetBrewHighlightButtons, after the
        // inventory's): the brew button (0, where the pad starts), the three ingredient slots, the
        // potion slot, the take button, the close button and the empty button (7, where the pad
        // stays once the table is emptied).
        Transform table = ui.brewSetup.transform;
        PadButtons(Manager<ButtonLists>().brewButtons, 4, table.GetChild(6).gameObject, table.GetChild(1).gameObject, table.GetChild(2).gameObject, table.GetChild(3).gameObject,
            table.GetChild(4).gameObject, table.GetChild(7).gameObject, ui.closeShopButton.gameObject, table.Find("EmptyTable").gameObject);
    }

    // The recipe book's page buttons step a page of fourteen rows (seven while brewing); a row's
    // button shows its recipe (the button is named for it); the recipe page's arrows show the
    // previous (parts 0 and 2) and next recipe (parts 1 and 3), a pair for the browsing view and
    // one for the brewing view.
    static void WireRecipePages(UIController ui)
    {
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.recipePageUpButton.onClick, ui.IncreaseRecipeStartNum, -14);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.recipePageDownButton.onClick, ui.IncreaseRecipeStartNum, 14);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(ui.recipeNameButton.onClick, ui.SetRecipeNum, ui.recipeNameButton);
        Transform arrows = ui.individualRecipeDisplay.transform.GetChild(0);
        foreach (int i in new[] { 0, 2 })
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(arrows.GetChild(i).GetComponent<Button>().onClick, ui.CycleRecipessLeft);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(arrows.GetChild(i + 1).GetComponent<Button>().onClick, ui.CycleRecipesRight);
        }
        // The pad walks the recipe page's buttons (both views' arrows, the table's button, back),
        // and after the list's rows back (shown while browsing) and the page buttons.
        ButtonLists lists = Manager<ButtonLists>();
        PadButtons(lists.individualRecipeButtons, 2, arrows.GetChild(0).gameObject, arrows.GetChild(1).gameObject, arrows.GetChild(2).gameObject, arrows.GetChild(3).gameObject,
            arrows.GetChild(4).gameObject, ui.recipeBackButton);
        PadButtons(lists.recipeListButtons, 1, ui.recipePageUpButton.gameObject, ui.recipePageDownButton.gameObject);
        lists.recipeListButtons.Insert(0, ui.recipeBackButton);
        // The list and the recipe's page with their buttons stand in the book's panel, which shows
        // and hides them (closed on a recipe's page, the page stays shown in it).
        InWindow(ui.recipeUIElements[0].transform, ui.recipeBackButton, ui.recipePageUpButton.gameObject, ui.recipePageDownButton.gameObject, ui.allRecipeDisplay, ui.individualRecipeDisplay);
    }

    // For tests: a brewing table that a level's designer placed (the scene controller points at
    // it): its table of three ingredient slots, empty at first, and its potion's stash.
    public static BrewController PlaceBrewingTable()
    {
        GameObject table = new GameObject("BrewingTable");
        table.SetActive(false);
        table.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        table.AddComponent<BoxCollider2D>();
        BrewController brew = table.AddComponent<BrewController>();
        brew.brewStashHolderC = BrewStash(table, "BrewStashHolder", 3);
        brew.brewStashC = BrewStash(table, "BrewStash", 0);
        brew.brewItemHolder = brew.brewStashC.itemContainer;
        SceneController.sceneController.brewController = brew;
        table.SetActive(true);
        // As in a level that has loaded, the table has started.
        EngineLoop.RunFrames(1);
        return brew;
    }

    static StashController BrewStash(GameObject table, string name, int slots)
    {
        GameObject part = Child(name, table.transform, false).gameObject;
        part.AddComponent<SpriteRenderer>();
        StashController stash = part.AddComponent<StashController>();
        stash.itemContainer = Child("Items", stash.transform, false);
        stash.genericItems = new List<string>();
        stash.alwaysFilledSlots = new List<string>();
        stash.itemsInContainer = new List<GameObject>();
        for (int i = 0; i < slots; i++)
        {
            stash.genericItems.Add("Blank/blank_item");
        }
        return stash;
    }

    // Buttons as a UI object's first parts.
    static void Buttons(GameObject parent, int count)
    {
        Children(parent, count);
        for (int i = 0; i < count; i++)
        {
            GameObject part = parent.transform.GetChild(i).gameObject;
            if (part.GetComponent<Button>() == null)
            {
                part.AddComponent<Button>();
            }
        }
    }
}

public static partial class Placeholders
{
    static void RegisterCrafting()
    {
        // The flash on a changed item.
        UIPrefab("Prefabs/Spells/item_signal_1-1");
        // Ores are ingredients; the forge counts them by their material.
        foreach (ItemBase.MaterialType metal in new[] { ItemBase.MaterialType.Iron, ItemBase.MaterialType.Silver, ItemBase.MaterialType.Corundum })
        {
            string name = metal.ToString().ToLower() + "_ore_1-1";
            Item("Prefabs/Items/Ingredient/" + name, new ItemBase { prefabName = name, identifiedName = metal + " Ore", m_ItemType = ItemBase.ItemType.Ingredient, m_MaterialType = metal, isOre = true });
        }
        Item("Prefabs/Items/Ingredient/manatite_1-1", new ItemBase { prefabName = "manatite_1-1", identifiedName = "Manatite", m_ItemType = ItemBase.ItemType.Ingredient, m_MaterialType = ItemBase.MaterialType.Mineral });
        Item("Prefabs/Items/Ingredient/elder_stone_1-1", new ItemBase { prefabName = "elder_stone_1-1", identifiedName = "Elder Stone", m_ItemType = ItemBase.ItemType.Ingredient, m_MaterialType = ItemBase.MaterialType.Stone });
        // Brewing's herbs, a potion (Healing is the story's), and a potion recipe that teaches a recipe not yet known.
        foreach (string herb in new[] { "Red Herb", "Blue Cap", "White Root" })
        {
            string name = herb.ToLower().Replace(' ', '_') + "_1-1";
            Item("Prefabs/Items/Ingredient/" + name, new ItemBase { prefabName = name, identifiedName = herb, m_ItemType = ItemBase.ItemType.Ingredient, m_MaterialType = ItemBase.MaterialType.Plant });
        }
        Item("Prefabs/Items/Potion/vigor_1-1", new ItemBase { prefabName = "vigor_1-1", identifiedName = "Vigor Potion", m_ItemType = ItemBase.ItemType.Potion, m_MaterialType = ItemBase.MaterialType.Potion, stackMax = 10 });
        Item("Prefabs/Items/Recipe/potion_recipe_1-1", new ItemBase { prefabName = "potion_recipe_1-1", m_ItemType = ItemBase.ItemType.Recipe, m_MaterialType = ItemBase.MaterialType.Paper, attributeList = new List<string> { "" } })
            .AddComponent<RecipeMaker>().potion = true;
        // An iron sword (tier 2) and iron armour (rating 3).
        Item("Prefabs/Items/Weapon/short_sword_1-1", new ItemBase { prefabName = "short_sword_1-1", identifiedName = "Short Sword", m_ItemType = ItemBase.ItemType.Weapon, m_WeaponClass = ItemBase.WeaponClass.Sword, m_WeaponType = ItemBase.WeaponType.OneHanded, m_DamageType = ItemBase.DamageType.Slashing, m_MaterialType = ItemBase.MaterialType.Iron, m_BodyPlacement = ItemBase.BodyPlacement.Weapon, itemTier = 2, canBeEquipped = true });
        Item("Prefabs/Items/Armor/chain_mail_1-1", new ItemBase { prefabName = "chain_mail_1-1", identifiedName = "Chain Mail", m_ItemType = ItemBase.ItemType.Armor, m_MaterialType = ItemBase.MaterialType.Iron, m_BodyPlacement = ItemBase.BodyPlacement.Chest, armorRating = 3, canBeEquipped = true });
    }

    // A UI prefab (an image), unless another part of the start has registered it.
    public static void UIPrefab(string path)
    {
        if (Resources.Load(path) == null)
        {
            GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Image>();
            EngineLoop.RegisterAsset(path, prefab);
        }
    }
}
