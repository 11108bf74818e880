/*
 * Each test starts a new game, places a pot, lever or butterfly near the player through
 * GameScene.Place with a setup callback, and triggers it with a click or the interact key. After
 * running frames it checks the shared state that Tracker.ST and SceneController hold: party gold,
 * the toggle's state, the gate in its group, named counters, the inventory and an achievement
 * tally.
 */
using UnityEngine;
using Xunit;

// Interact with world objects.
public class InteractionTests : GameTest
{
    // A pot the designer placed beside the player: one use, 5–9 coins, a gate in its group.
    static ToggleController Pot(string name, GameObject gate, float distance, System.Action<ToggleController> design = null)
    {
        return GameScene.Place<ToggleController>(name, Tracker.ST.player.transform.position + Vector3.right * distance, t =>
        {
            t.rangeToReach = 1.65f;
            t.hasCoins = true;
            t.coinMin = 5;
            t.coinMax = 10;
            t.toggleBase.oneTime = true;
            t.toggleGroup.Add(gate);
            t.mySpriteRenderer = t.GetComponent<SpriteRenderer>();
            // The caller's setup runs after the defaults, so it can override them, as the lever
            // does.
            design?.Invoke(t);
        });
    }

    [Fact]
    public void ClickingAPotInReachBreaksItPaysItsCoinsOnceAndFlipsItsGroup()
    {
        Assert.True(GameScene.StartNewGame());
        GameObject gate = new GameObject("Gate");
        ToggleController pot = Pot("Pot", gate, 1);
        int gold = ST.partyController.goldCoins;
        // The roll is read from the toggle before the click so the gold gained can be compared
        // with it exactly.
        int coins = pot.toggleBase.coins;
        pot.OnMouseDown();
        EngineLoop.RunFrames(1);
        Assert.InRange(coins, 5, 9);
        Assert.Equal(gold + coins, ST.partyController.goldCoins);
        Assert.True(pot.toggleBase.toggleState && pot.toggleBase.used);
        Assert.False(gate.activeSelf);
        Assert.Contains(pot.toggleBase, SceneController.sceneController.thisScene.toggleBases);
        // A broken pot stays broken.
        pot.OnMouseDown();
        EngineLoop.RunFrames(1);
        Assert.Equal(gold + coins, ST.partyController.goldCoins);
        Assert.False(gate.activeSelf);
    }

    [Fact]
    public void ReachGrowsWithTelekinesisUpToTheObjectsCap()
    {
        Assert.True(GameScene.StartNewGame());
        GameObject gate = new GameObject("Gate");
        // At 5 tiles the pot is beyond the 1.65 base reach, and with its cap at 2 it stays out of
        // reach even once the telekinesis range is 30.
        ToggleController far = Pot("FarPot", gate, 5, t => t.maxTelekinesis = 2);
        far.OnMouseDown();
        Assert.False(far.toggleBase.toggleState);
        ST.spellDetails.telekinesisRange = 30;
        far.OnMouseDown();
        Assert.False(far.toggleBase.toggleState);
        // The same range of 30 reaches this pot because its cap is 20. It shares the gate, so this
        // pot is what turns the gate off.
        ToggleController reachable = Pot("HighPot", gate, 5, t => t.maxTelekinesis = 20);
        reachable.OnMouseDown();
        EngineLoop.RunFrames(1);
        Assert.True(reachable.toggleBase.toggleState);
        Assert.False(gate.activeSelf);
    }

    // A lever that opens a gate and runs its two triggers (each counting a pull) at once rather
    // than after its swap, pulled with the interact key (the disc lists it and fires it): the gate
    // flips once and each trigger runs once.
    [Fact]
    public void ALeverRunningItsTriggersAtOnceRunsEachOnce()
    {
        Assert.True(GameScene.StartNewGame());
        GameObject gate = new GameObject("Gate");
        // Coins, one-time use and triggerIE are all turned off in one chained assignment.
        ToggleController lever = Pot("Lever", gate, 1, t => t.hasCoins = t.toggleBase.oneTime = t.triggerIE = false);
        for (int i = 0; i < 2; i++)
        {
            lever.triggers.Add(GameScene.Place<TriggerController>("Count" + i, new Vector3(50, 50, 0), t =>
            {
                t.invokeFunction = "AddNonGoldCounter";
                t.inputName = "LeverPulls";
                t.triggerByUse = true;
                t.listOfInts.Add(99);
            }));
        }
        ST.uiController.inputController.inputNum = 1;
        EngineLoop.RunFrames(1);
        EngineInput.PressKey(KeyCode.F);
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { lever.gameObject }, ST.uiController.interactionJoystick.interactives);
        // Two triggers, each adding one pull under the same name, give "LeverPulls/2".
        Assert.Contains("LeverPulls/2", ST.gameVariables.myVariables.numberCounters);
        Assert.False(gate.activeSelf);
    }

    // A butterfly the level's designer set fluttering off from beside the player.
    static FleeController Butterfly(float distance)
    {
        return GameScene.Place<FleeController>("Butterfly", Tracker.ST.player.transform.position + Vector3.right * distance, f =>
        {
            f.catchable = true;
            f.giveItemName = "Ingredient/butterfly_1-1";
            f.speed = 0.1f;
            f.destPos = f.transform.position + new Vector3(10, 10, 0);
        });
    }

    [Fact]
    public void AButterflyClickedInReachIsCaughtIntoTheSharedInventoryAndTheNextStacksOnIt()
    {
        Assert.True(GameScene.StartNewGame());
        PartyController party = ST.partyController;
        AchievementBase tally = Parser.GetAchievementBase(ST.gameVariables.myVariables.allAchievements, "ACH_COLLECT_50_BUTTERFLIES");
        // The tally is read first so the check stays relative to whatever the new game already
        // counted.
        float caught = tally.tallyRecieved;
        FleeController far = Butterfly(3);
        // At 3 tiles this butterfly is out of reach and is not caught.
        far.OnMouseDown();
        FleeController near = Butterfly(1);
        near.OnMouseDown();
        EngineLoop.RunFrames(1);
        Assert.True(far != null);
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // shows the near butterfly was caught and removed.
        Assert.True(near == null);
        ItemBase item = Assert.Single(party.inventoryItems, i => i.prefabName == "butterfly_1-1");
        Assert.Equal(1, item.numberInStack);
        Butterfly(1).OnMouseDown();
        // The third catch adds to the same ItemBase in place, without running a frame first.
        Assert.Equal(2, item.numberInStack);
        Assert.Single(party.inventoryItems, i => i.prefabName == "butterfly_1-1");
        Assert.Equal(caught + 2, tally.tallyRecieved);
    }
}
