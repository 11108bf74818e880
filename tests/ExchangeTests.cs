/*
 * Covers the exchange panel that opens when the player clicks a creature. The Goat helper places a
 * creature with its give, reaction and harvest lists, then clicks it so the panel is open. Giving
 * its bread makes it the party's pet and puts a follow token in the inventory, and a second give
 * releases it. A bucket turns into milk, and trashing the token also ends the pet. Each test
 * starts a new game first, because the helper reads the player's position from the tracker.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Give items to creatures; keep a pet; harvest.
public class ExchangeTests : GameTest
{
    // A goat in the first level, beside the player: it follows whoever gives it bread, and
    // gives milk to a bucket.
    static EntityController Goat()
    {
        EngineLoop.RunFrames(2);
        EntityController goat = GameScene.PlaceTownsfolk("Goat", Tracker.ST.player.transform.position + Vector3.right, null, e =>
        {
            // Bread is the item the goat reacts to, and Follow is its reaction; the first test
            // shows that the follow-icon token is what the party gets back.
            e.giveReactors = new List<string> { "Food/bread_loaf_1-1" };
            e.giveReactions = new List<string> { "Follow" };
            e.recieveReactors = new List<string> { "FollowIcon/goat_follow_1-1" };
            // The second test shows a harvest by bucket swaps the party's bucket for this milk
            // item.
            e.harvestMethod = "Bucket";
            e.harvestItem = "Food/milk_bucket_1-1";
        });
        EngineLoop.RunFrames(1);
        // The pointer is put on the goat's screen position before the click, and that click opens
        // the exchange panel.
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(goat.transform.position);
        goat.OnMouseDown();
        return goat;
    }

    [Fact]
    public void GivingBreadToAGoatMakesItThePartysPetAndGivingAgainReleasesIt()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController goat = Goat();
        ExchangeController exchange = ST.uiController.exchangeController;
        Assert.True(exchange.gameObject.activeSelf);
        Assert.True(exchange.giveButton.interactable);
        Press(exchange.giveButton.gameObject);
        Assert.Equal("Goat", ST.gameVariables.myVariables.petName);
        Assert.Same(goat, ST.playerController.petController);
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "goat_follow_1-1");
        // The bread leaves the party and ends up in the goat's carried items.
        Assert.DoesNotContain(ST.partyController.inventoryItems, i => i.prefabName == "bread_loaf_1-1");
        Assert.Contains(goat.entityStats.heroBase.myCarriedItems, i => i.prefabName == "bread_loaf_1-1");
        // Asked again, its pet goes: the token is dropped.
        Press(exchange.closeButton.gameObject);
        // The panel was closed, so the goat is clicked again to reopen it for the second give.
        goat.OnMouseDown();
        Press(exchange.giveButton.gameObject);
        Assert.False(ST.gameVariables.myVariables.hasPet);
        Assert.DoesNotContain(ST.partyController.inventoryItems, i => i.prefabName == "goat_follow_1-1");
    }

    [Fact]
    public void ABucketHarvestsMilkAndIsUsedUp()
    {
        Assert.True(GameScene.StartNewGame());
        GF.AddWeakItem("Special/bucket_1-1");
        Goat();
        ExchangeController exchange = ST.uiController.exchangeController;
        Assert.True(exchange.toolButton.interactable);
        Press(exchange.toolButton.gameObject);
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "milk_bucket_1-1");
        Assert.DoesNotContain(ST.partyController.inventoryItems, i => i.prefabName == "bucket_1-1");
        // With the bucket used up, no tool remains, so the button turns off.
        Assert.False(exchange.toolButton.interactable);
    }

    [Fact]
    public void ThrowingAwayThePetsTokenReleasesThePet()
    {
        Assert.True(GameScene.StartNewGame());
        Goat();
        Press(ST.uiController.exchangeController.giveButton.gameObject);
        Press(ST.uiController.exchangeController.closeButton.gameObject);
        Assert.False(ST.uiController.exchangeController.gameObject.activeSelf);
        UIController ui = ST.uiController;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
        ui.ToggleInventory();
        int token = ST.partyController.inventoryItems.FindIndex(i => i.prefabName == "goat_follow_1-1");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.ItemInvSlot[token]);
        ui.FetchInventoryItemStats();
        ui.TrashItem();
        Assert.False(ST.gameVariables.myVariables.hasPet);
        Assert.Null(ST.playerController.petController);
        // Trashing keeps the slot and fills it with a blank item, so the token's index still
        // points at it.
        Assert.Equal("blank_item", ST.partyController.inventoryItems[token].prefabName);
    }
}
