using UnityEngine;
using Xunit;

// Respec stats at a station.
public class RespecTests : GameTest
{
    // A respec station as a level's designer places one, beside the player (or further off).
    static GameObject Station(float distance)
    {
        GameObject station = new GameObject("RespecStation");
        station.transform.position = ST.player.transform.position + new Vector3(distance, 0, 0);
        station.AddComponent<BoxCollider2D>();
        station.AddComponent<RespecController>().openMainSpeccer = true;
        return station;
    }


    // The menu's row of a stat (its + and − buttons pass the row).
    static GameObject Row(int stat)
    {
        return ST.respecMenu.statDisplays[stat].transform.parent.gameObject;
    }

    [Fact]
    public void AStationMovesAStatPointForFiveHundredGold()
    {
        Assert.True(GameScene.StartNewGame());
        ST.partyController.goldCoins = 1200;
        EntityStats hero = ST.partyController.allCharacterStats[0];
        WorldClick.On(Station(1).transform.position);
        RespecController menu = ST.respecMenu;
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Same(hero, menu.thisES);
        // STR 13 → 12 frees 2 points, AGI 13 → 14 takes them: 2 points moved, 1000 gold.
        UIController ui = ST.uiController;
        ui.ChangeStatAmountMinus(Row(0));
        ui.ChangeStatAmountPlus(Row(1));
        Assert.Equal("1000", menu.goldCostText.text);
        Assert.True(menu.acceptButton.interactable);
        Press(menu.acceptButton.gameObject);
        Assert.Equal(new float[] { 12, 14 }, new[] { hero.STR, hero.AGI });
        Assert.Equal(200, ST.partyController.goldCoins);
        // Max HP per level: RES 13 − 10 + (STR 12 + 2 from "Strong" − 10) / 2 = 5.
        Assert.Equal(5f, hero.maxHP);
        Assert.True(ST.gameVariables.myVariables.usedRespecc);
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AcceptWantsTheFreedPointsPlacedAndTheGoldAndAnUnchangedSpreadIsNoRespec()
    {
        Assert.True(GameScene.StartNewGame());
        ST.partyController.goldCoins = 900;
        UIController ui = ST.uiController;
        RespecController menu = ST.respecMenu;
        // A station out of reach (2 tiles) does not open.
        WorldClick.On(Station(6).transform.position);
        Assert.False(menu.gameObject.activeSelf);
        WorldClick.On(Station(1).transform.position);
        // STR 13 → 11 frees 2 + 1, AGI 13 → 14 takes 2: a point is left, 3 moved (1500 gold).
        ui.ChangeStatAmountMinus(Row(0));
        ui.ChangeStatAmountMinus(Row(0));
        ui.ChangeStatAmountPlus(Row(1));
        Assert.Equal(1f, ui.statPoints);
        Assert.Equal("1500", menu.goldCostText.text);
        Assert.False(menu.acceptButton.interactable);
        // Back to the starting spread: nothing moved, nothing to pay, not a respec.
        ui.ChangeStatAmountMinus(Row(1));
        ui.ChangeStatAmountPlus(Row(0));
        ui.ChangeStatAmountPlus(Row(0));
        Assert.Equal("0", menu.goldCostText.text);
        Assert.True(menu.acceptButton.interactable);
        menu.AcceptStats();
        Assert.Equal(900, ST.partyController.goldCoins);
        Assert.False(ST.gameVariables.myVariables.usedRespecc);
        // One point moved costs 1000 of the 900: no accept; closing leaves the hero as he was.
        WorldClick.On(Station(1).transform.position);
        ui.ChangeStatAmountMinus(Row(0));
        ui.ChangeStatAmountPlus(Row(1));
        Assert.False(menu.acceptButton.interactable);
        menu.CloseRespec();
        Assert.Equal(new float[] { 13, 13 }, new[] { ST.partyController.allCharacterStats[0].STR, ST.partyController.allCharacterStats[0].AGI });
        Assert.Equal(1f, Time.timeScale);
    }

    // Accepting plays the level-up chime two seconds later (the game logs it as it plays).
    [Fact]
    public void AcceptingPlaysTheDelayedChime()
    {
        Assert.True(GameScene.StartNewGame());
        ST.partyController.goldCoins = 1000;
        WorldClick.On(Station(1).transform.position);
        ST.uiController.ChangeStatAmountMinus(Row(0));
        ST.uiController.ChangeStatAmountPlus(Row(1));
        System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        Debug.logHook = (text, type) => log.Add(text);
        try
        {
            ST.respecMenu.AcceptStats();
            EngineLoop.RunFrames(150);
        }
        finally
        {
            Debug.logHook = null;
        }
        Assert.Contains("Playing   Delayed SOund", log);
    }
}
