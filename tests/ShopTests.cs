using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Buy, sell and use shop services.
public class ShopTests : GameTest
{
    // A merchant beside the player selling the stock given (a potion) and buying weapons; talking to them and
    // pressing the book's shop button opens the shop.
    static EntityController OpenShop(string stock = "Potion/healing_1-1/Default/1/1", bool identifies = false)
    {
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", Tracker.ST.player.transform.position + Vector3.right, GameScene.Conversation("Welcome."), e =>
        {
            e.shopController.offersGoods = true;
            e.shopController.offersServices = e.shopController.servicesBools[(int)ShopBase.Services.Identify] = identifies;
            e.shopController.shopBase.alwaysMakeOne.Add(stock);
            e.shopController.shopBase.typeLimitationAcception.Add("Weapon");
        });
        EngineLoop.RunFrames(5);
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(merchant.transform.position);
        merchant.OnMouseDown();
        Press(Tracker.ST.uiController.bookController.shopButton.gameObject);
        return merchant;
    }

    // Two days on, a merchant owes two items of stock that no longer exists: they are passed over
    // and the scene's restock ends, so later restocks are not held back.
    [Fact]
    public void StockThatNoLongerExistsIsPassedOverAndTheRestockEnds()
    {
        Assert.True(GameScene.StartNewGame());
        ST.dayNightController.globalTime += 2;
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", ST.player.transform.position + Vector3.right, null,
            e => e.shopController.itemsICanGenerate.Add("Potion/withered_1-1"));
        EngineLoop.RunFrames(10);
        Assert.True(merchant.shopController.shopBase.lastRecordedSpawnTime > 0);
        Assert.False(SceneController.sceneController.generatingItems);
    }

    // A click on a slot: the shop's (its first item) or the shared inventory's.
    static ItemBase Pick(GameObject slot, bool shopSlot)
    {
        UIController ui = Tracker.ST.uiController;
        if (shopSlot)
        {
            Press(slot);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(slot);
            ui.FetchInventoryItemStats();
        }
        return ui.currentItemBase;
    }

    [Fact]
    public void BuyingFromAMerchantChargesItsPriceAndHandsOverTheItem()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController merchant = OpenShop();
        ST.partyController.goldCoins = 100;
        ItemBase potion = Pick(ST.uiController.shopItemSlots[0].gameObject, true);
        Assert.Equal("healing_1-1", potion.prefabName);
        int price = potion.currentBarterPrice;
        Assert.InRange(price, 1, potion.value);
        Press(ST.uiController.shopBuyButton.gameObject);
        Assert.Equal(100 - price, ST.partyController.goldCoins);
        Assert.Contains(potion, ST.partyController.inventoryItems);
        Assert.Empty(merchant.shopController.shopBase.myShopItems);
        // The sell-all button opens its menu; the close button goes back to the talk.
        Press(ST.uiController.sellAllButton.gameObject);
        Assert.True(ST.sellMenu.activeSelf);
        Press(ST.uiController.sellAllButton.gameObject);
        Assert.True(ST.uiController.closeShopButton.gameObject.activeSelf);
        Press(ST.uiController.closeShopButton.gameObject);
        Assert.False(ST.uiController.shopping);
        Assert.True(ST.uiController.bookController.gameObject.activeSelf);
    }

    [Fact]
    public void PricesFollowThePartysBarterAndWhatTheShopBuys()
    {
        Assert.True(GameScene.StartNewGame());
        foreach (EntityStats hero in ST.partyController.allCharacterStats)
        {
            Parser.GetSkillBase(hero.skillsHolder.mySkills, "Barter").skill_Lvl = 10;
        }
        GF.AddWeakItem("Weapon/short_sword_1-1");
        GF.AddWeakItem("Potion/healing_1-1");
        OpenShop("Armor/chain_mail_1-1");
        // The party's barter: the leader's level (scaled by the mind) and the others' average.
        float barter = ST.partyController.GetSharedSkill(ST.partyController.partyMembers[0], "Barter", true);
        Assert.True(barter >= 10);
        // Buying: the value less the barter percent.
        ItemBase mail = Pick(ST.uiController.shopItemSlots[0].gameObject, true);
        Assert.Equal(Mathf.RoundToInt(mail.value - mail.value * barter / 100), mail.currentBarterPrice);
        // Selling: half the value plus the barter percent; halved again for what the shop does not buy.
        int sword = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "short_sword_1-1");
        ItemBase sold = Pick(ST.uiController.ItemInvSlot[sword], false);
        Assert.Equal(Mathf.RoundToInt(sold.value / 2 + sold.value * barter / 100), sold.currentBarterPrice);
        int mine = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "healing_1-1");
        ItemBase refused = Pick(ST.uiController.ItemInvSlot[mine], false);
        Assert.Equal(Mathf.RoundToInt((refused.value / 2 + refused.value * barter / 100) * 0.5f), refused.currentBarterPrice);
        // Selling the sword pays its price, once its sell lock is undone.
        int gold = ST.partyController.goldCoins;
        Pick(ST.uiController.ItemInvSlot[sword], false);
        Press(ST.uiController.shopSellLock.gameObject);
        Press(ST.uiController.shopSellButton.gameObject);
        Assert.Equal(gold, ST.partyController.goldCoins);
        Press(ST.uiController.shopSellLock.gameObject);
        Press(ST.uiController.shopSellButton.gameObject);
        Assert.Equal(gold + sold.currentBarterPrice, ST.partyController.goldCoins);
        Assert.Equal("blank_item", ST.partyController.inventoryItems[sword].prefabName);
    }

    // The sell-all menu's buttons, each selling once its question is answered yes: what is
    // marked, all that can be worn, one kind (food, which this merchant takes too), all the shop
    // takes.
    [Fact]
    public void TheSellAllButtonsSellWhatTheyNameOnceAnsweredYes()
    {
        Assert.True(GameScene.StartNewGame());
        ItemBase[] swords = Swords();
        OpenShop().shopController.shopBase.typeLimitationAcception.Add("Food");
        Pick(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(swords[1])], false);
        Press(ST.uiController.markForSaleButton);
        int price = swords[1].currentBarterPrice, gold = ST.partyController.goldCoins;
        Press(ST.uiController.sellAllButton.gameObject);
        Press(SellMenuButton("SellMarked"));
        // The question's No keeps the sword; asked again, its Yes sells it.
        Press(Answer("NoButton"));
        Assert.False(ST.confirmationController.gameObject.activeSelf);
        Assert.Contains(swords[1], ST.partyController.inventoryItems);
        Press(SellMenuButton("SellMarked"));
        Press(Answer("YesButton"));
        Assert.Equal(gold + price, ST.partyController.goldCoins);
        Assert.Contains(swords[0], ST.partyController.inventoryItems);
        Assert.DoesNotContain(swords[1], ST.partyController.inventoryItems);
        // The other sword (looked at for its price) is worn: the question first, yes sells it.
        gold += price;
        price = Pick(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(swords[0])], false).currentBarterPrice;
        Press(SellMenuButton("SellWearable"));
        Assert.True(ST.confirmationController.gameObject.activeSelf);
        Assert.Equal("Sell all equippable items, excluding magical, that this Vendor accepts?", ST.confirmationController.questionBoxText.text);
        Assert.Contains(swords[0], ST.partyController.inventoryItems);
        Press(Answer("YesButton"));
        Assert.Equal(gold + price, ST.partyController.goldCoins);
        Assert.DoesNotContain(swords[0], ST.partyController.inventoryItems);
        // The food button sells the bread, the crook stays; all the shop takes is the crook.
        ItemBase bread = ST.partyController.inventoryItems.Find(i => i.prefabName == "bread_loaf_1-1");
        ItemBase crook = ST.partyController.inventoryItems.Find(i => i.prefabName == "shepherds_crook_1-1");
        gold += price;
        Press(ST.gameVariables.sellTypes.Find(b => b.name == "Sell/Food").gameObject);
        Assert.Equal("Sell all Food, excluding magical, that this Vendor accepts?", ST.confirmationController.questionBoxText.text);
        Press(Answer("YesButton"));
        Assert.Equal(gold + bread.currentBarterPrice, ST.partyController.goldCoins);
        Assert.DoesNotContain(bread, ST.partyController.inventoryItems);
        Assert.Contains(crook, ST.partyController.inventoryItems);
        gold += bread.currentBarterPrice;
        Press(SellMenuButton("SellAllValid"));
        Press(Answer("YesButton"));
        Assert.Equal(gold + crook.currentBarterPrice, ST.partyController.goldCoins);
        Assert.DoesNotContain(crook, ST.partyController.inventoryItems);
    }

    static GameObject SellMenuButton(string name)
    {
        return ST.sellMenu.transform.Find(name).gameObject;
    }

    static GameObject Answer(string name)
    {
        return ST.confirmationController.transform.Find(name).gameObject;
    }

    [Fact]
    public void BuyingPartOfAStackNeedsTheGoldForThatPartOnly()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController merchant = OpenShop("Potion/healing_1-1/Default/1/5");
        ItemBase potions = Pick(ST.uiController.shopItemSlots[0].gameObject, true);
        // With gold for two in hand, the potions are chosen again (Buy is judged on choosing).
        ST.partyController.goldCoins = potions.currentBarterPrice * 2;
        Pick(ST.uiController.shopItemSlots[0].gameObject, true);
        // The amount's arrows: up twice, down once.
        Transform amount = ST.uiController.selectNumberGroup.transform;
        Press(amount.Find("AmountUp").gameObject);
        Press(amount.Find("AmountUp").gameObject);
        Press(amount.Find("AmountDown").gameObject);
        Assert.Equal("2", ST.uiController.selectNumberDisplay.text);
        Press(ST.uiController.shopBuyButton.gameObject);
        Assert.Equal(0, ST.partyController.goldCoins);
        Assert.Equal(3, potions.numberInStack);
        Assert.Equal(2, ST.partyController.inventoryItems.Find(i => i.prefabName == "healing_1-1").numberInStack);
    }

    // The sword picked for sale, then the skills button pressed (its raise panel starts at no
    // points): selling the sword still pays for it.
    [Fact]
    public void SellingAfterPressingTheSkillsButtonPaysForTheItem()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Weapon/short_sword_1-1");
        OpenShop();
        int sword = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "short_sword_1-1");
        ItemBase sold = Pick(ST.uiController.ItemInvSlot[sword], false);
        Press(ST.uiController.skillsButton.gameObject);
        int gold = ST.partyController.goldCoins;
        Press(ST.uiController.shopSellButton.gameObject);
        Assert.Equal("blank_item", ST.partyController.inventoryItems[sword].prefabName);
        Assert.Equal(gold + sold.currentBarterPrice, ST.partyController.goldCoins);
    }

    // Two swords alike but for their skill bonus: +2 one-handed or +2 hand-to-hand.
    static ItemBase[] Swords()
    {
        ItemBase[] swords = new ItemBase[2];
        for (int i = 0; i < 2; i++)
        {
            GF.AddWeakItem("Weapon/short_sword_1-1");
            swords[i] = Tracker.ST.partyController.inventoryItems.FindLast(item => item.prefabName == "short_sword_1-1");
        }
        swords[0].itemAttributeModifiers[0].modOneHandedWeapons = 2;
        swords[1].itemAttributeModifiers[0].modHandToHandWeapons = 2;
        return swords;
    }

    [Fact]
    public void EverySkillBonusWeighsTheSameInAnItemsWorth()
    {
        Assert.True(GameScene.StartNewGame());
        ItemBase[] swords = Swords();
        OpenShop();
        int[] prices = new int[2];
        for (int i = 0; i < 2; i++)
        {
            prices[i] = Pick(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(swords[i])], false).currentBarterPrice;
        }
        Assert.Equal(prices[0], prices[1]);
    }

    [Fact]
    public void TheIdentifyServiceNamesAnItemOrAfterAFailureMakesItHarder()
    {
        Assert.True(GameScene.StartNewGame());
        ItemBase[] swords = Swords();
        foreach (ItemBase sword in swords)
        {
            sword.needsIdentification = true;
        }
        // One beyond any roll, one below any.
        swords[0].identifyDifficulty = 100;
        swords[1].identifyDifficulty = -100;
        OpenShop(identifies: true);
        // The shop opens on its services (the sell-all menu shut); its tabs switch to buying
        // and back.
        Assert.False(ST.sellMenu.activeSelf);
        Press(ST.uiController.buySellButton.gameObject);
        Assert.True(ST.uiController.shopping);
        Press(ST.uiController.servicesButton.gameObject);
        EngineLoop.RunFrames(1);
        // The service list's first row (after its two fixed parts) is Identify.
        Press(ST.uiController.serviceButtonHolder.GetChild(2).gameObject);
        Assert.True(ST.uiController.servicing);
        Assert.True(ST.uiController.serviceButtons[(int)ShopBase.Services.Identify].gameObject.activeSelf);
        // Ten minutes into the game (before 30 s of play every item counts as just failed).
        ST.dayNightController.playTime = 600;
        Random.InitState(3);
        foreach (ItemBase sword in swords)
        {
            Pick(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(sword)], false);
            Assert.True(ST.uiController.serviceButtons[(int)ShopBase.Services.Identify].interactable);
            Press(ST.uiController.serviceButtons[(int)ShopBase.Services.Identify].transform.GetChild(0).gameObject);
        }
        Assert.False(swords[0].identified);
        Assert.Equal(30, swords[0].identifyCounter);
        Assert.True(swords[1].identified);
        // The identify timer's warning shows for the failed one only.
        GameObject warning = ST.uiController.identifyButtonTimer.warningText.transform.parent.gameObject;
        foreach (ItemBase sword in new[] { swords[1], swords[0] })
        {
            Pick(ST.uiController.ItemInvSlot[ST.partyController.inventoryItems.IndexOf(sword)], false);
            EngineLoop.RunFrames(1);
            Assert.Equal(sword == swords[0], warning.activeSelf);
        }
    }
}
