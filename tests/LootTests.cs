using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Loot chests.
public class LootTests : GameTest
{
    // A chest the level's designer placed beside the player, holding the given items and coins.
    static StashController Chest(string name, int coins, params string[] items)
    {
        StashController chest = GameScene.Place<StashController>(name, Tracker.ST.player.transform.position + Vector3.right, s =>
        {
            s.mySpriteRenderer = s.GetComponent<SpriteRenderer>();
            s.emptySprite = GameScene.BlankSprite();
            s.changeOnEmpty = true;
            s.itemContainer = new GameObject("Items").transform;
            s.itemContainer.SetParent(s.transform);
            s.genericItems = new List<string>(items);
            s.stashBase.goldCoins = coins;
        });
        return chest;
    }

    // A click on the chest (a click on a fresh level waits half a second).
    static void Click(StashController chest)
    {
        EngineLoop.RunFrames(40);
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(chest.transform.position);
        chest.OnMouseDown();
    }

    [Fact]
    public void TakingAllFromAChestGivesThePartyItsItemsAndCoinsAndEmptiesIt()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Potion/healing_1-1");
        StashController chest = Chest("Chest_1", 25, "Potion/healing_1-1/Default/|/2", "Weapon/short_sword_1-1");
        int gold = ST.partyController.goldCoins;
        Click(chest);
        Assert.True(ST.uiController.stashIsOpen);
        // A click on the chest's second slot shows the sword.
        Press(ST.uiController.stashSlots[1].transform.GetChild(0).gameObject);
        Assert.Equal("short_sword_1-1", ST.uiController.currentItemBase.prefabName);
        // The panel's take button takes everything.
        Press(ST.uiController.stashInventoryElements[3]);
        Assert.Equal(gold + 25, ST.partyController.goldCoins);
        // The potions join the party's potion.
        List<ItemBase> potions = ST.partyController.inventoryItems.FindAll(i => i.prefabName == "healing_1-1");
        Assert.Equal(3, Assert.Single(potions).numberInStack);
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "short_sword_1-1");
        Assert.True(chest.stashBase.empty);
        Assert.False(ST.uiController.stashIsOpen);
    }

    // The party's potion is made against undead (+20%); the chest's two plain potions keep a
    // stack of their own, so the bonus is neither lost nor spread over them.
    [Fact]
    public void TakenItemsStackOnlyWithItemsOfTheSameCreatureBonuses()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Potion/healing_1-1");
        ItemAttributeModifier bonus = ST.partyController.inventoryItems.Find(i => i.prefabName == "healing_1-1").itemAttributeModifiers[0];
        bonus.modMonsterType.Add("Undead");
        bonus.modMonsterTypeMult.Add(0.2f);
        StashController chest = Chest("Chest_1", 0, "Potion/healing_1-1/Default/|/2");
        Click(chest);
        Press(ST.uiController.stashInventoryElements[3]);
        List<ItemBase> potions = ST.partyController.inventoryItems.FindAll(i => i.prefabName == "healing_1-1");
        Assert.Equal(new[] { 1, 2 }, potions.ConvertAll(p => p.numberInStack).ToArray());
        Assert.Equal(new[] { 1, 0 }, potions.ConvertAll(p => p.itemAttributeModifiers[0].modMonsterType.Count).ToArray());
    }

    [Fact]
    public void ARandomItemIsNeverAboveTheChestsTier()
    {
        Assert.True(GameScene.StartNewGame());
        Random.InitState(7);
        HashSet<string> found = new HashSet<string>();
        for (int i = 0; i < 12; i++)
        {
            StashController chest = Chest("GemChest_" + i, 0, "Gem/Random/Default/2");
            found.Add(Assert.Single(chest.stashBase.myItems).prefabName);
        }
        Assert.Equal(new HashSet<string> { "amethyst_1-1", "emerald_1-1" }, found);
    }

    [Fact]
    public void ALockedChestOpensTheLockPanelInstead()
    {
        Assert.True(GameScene.StartNewGame());
        StashController chest = Chest("LockedChest_1", 10, "Potion/healing_1-1");
        chest.stashBase.locked = true;
        Click(chest);
        Assert.False(ST.uiController.stashIsOpen);
        Assert.True(ST.uiController.disarmController.gameObject.activeSelf);
        Assert.Same(chest, ST.uiController.disarmController.stashController);
        Assert.Equal(0f, Time.timeScale);
    }

    // A chest whose record an older save kept without its random results rolls its random gem
    // again when the level loads it (a second chest of that name stands for the reload) and adds
    // it to the recorded one. The roll's bonus (+1 STR, every amethyst special here) goes on that
    // gem alone: an amethyst given afterwards is the plain prefab's.
    [Fact]
    public void ARandomGemRolledForASavedChestLeavesTheGemPrefabPlain()
    {
        Assert.True(GameScene.StartNewGame());
        ItemBase amethyst = Resources.Load<GameObject>("Prefabs/Items/Gem/amethyst_1-1").GetComponent<ItemHolder>().itemBase;
        amethyst.canBeSpecial = true;
        amethyst.enchantDifficulty = 0;
        ST.gameVariables.specialAttributes.Add("modSTR");
        Chest("GemChest_1", 0, "Gem/Random/Default/1").stashBase.randomItems.Clear();
        StashController chest = Chest("GemChest_1", 0, "Gem/Random/Default/1");
        Assert.Equal(1f, chest.stashBase.myItems[^1].itemAttributeModifiers[0].modSTR);
        ST.partyController.GiveRewards(new List<string> { "Gem/amethyst_1-1" });
        ItemBase given = ST.partyController.inventoryItems.Find(i => i.prefabName == "amethyst_1-1");
        Assert.Equal(0f, given.itemAttributeModifiers[0].modSTR);
        Assert.False(given.needsIdentification);
    }

    // Breaking a gem-bearing rock (a world object's toggle) rolls for a gem (GF.CheckForGemChange): one
    // is found when the d500 roll, the rock's boost (−20 when left at 0) and the party's find-gems
    // reach 480; the leader's counts once. Seed 1 rolls 124, then 3 (an amethyst): find-gems 375
    // make 479, nothing; 376 make 480, an amethyst.
    [Fact]
    public void ARockGivesAGemWhenRollBoostAndFindGemsReach480()
    {
        Assert.True(GameScene.StartNewGame());
        int mined = ST.gameVariables.myVariables.statTracker.gemsMined;
        foreach (int findGems in new[] { 375, 376 })
        {
            ST.partyController.allCharacterStats[0].findGems = findGems;
            ToggleController rock = GameScene.Place<ToggleController>("Rock" + findGems, ST.player.transform.position + Vector3.right, t =>
            {
                t.rangeToReach = 1.65f;
                // Gems come with coins (none in this rock).
                t.hasCoins = true;
                t.toggleBase.oneTime = true;
                t.mySpriteRenderer = t.GetComponent<SpriteRenderer>();
            });
            Random.InitState(1);
            rock.OnMouseDown();
            EngineLoop.RunFrames(1);
            Assert.True(rock.toggleBase.used);
        }
        ItemBase gem = Assert.Single(ST.partyController.inventoryItems, i => i.m_ItemType == ItemBase.ItemType.Gem);
        Assert.Equal(new object[] { "amethyst_1-1", 1 }, new object[] { gem.prefabName, gem.numberInStack });
        Assert.Equal(mined + 1, ST.gameVariables.myVariables.statTracker.gemsMined);
    }

    // A plant stash draws through the swap shader from its animated sheet (Items/Animated/
    // <name>_atlas_1), not from a character's.
    [Fact]
    public void APlantIsDrawnFromItsAnimatedSheet()
    {
        Assert.True(GameScene.StartNewGame());
        Texture2D sheet = new Texture2D(32, 32);
        EngineLoop.RegisterAsset("Items/Animated/blue_cap_plant_atlas_1", sheet);
        StashController plant = Chest("blue_cap_plant-1", 0, "Ingredient/blue_cap_1-1");
        plant.stashBase.isPlant = true;
        SwappedTextures look = plant.gameObject.AddComponent<SwappedTextures>();
        look.isPlant = true;
        look.thisRenderer = plant.mySpriteRenderer;
        look._swapShader = Shader.Find("Sprites/Default");
        EngineLoop.RunFrames(1);
        Assert.Same(sheet, look.inputTexture);
        Assert.Same(sheet, plant.mySpriteRenderer.sharedMaterial.GetTexture("_MainTex2"));
    }
}
