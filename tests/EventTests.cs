using System.Collections.Generic;
using UnityEngine;
using Xunit;
using XNode.Examples.DialogueGraph;

// Job 24: play scripted scenes and events.
public class EventTests : GameTest
{
    // A trigger area the level's designer laid where the player stands, running the named action.
    static TriggerController TriggerHere(string name, string action, System.Action<TriggerController> design)
    {
        return GameScene.Place<TriggerController>(name, (Vector2)Tracker.ST.player.transform.position, t =>
        {
            t.colliderBounds = t.GetComponent<BoxCollider2D>();
            t.invokeFunction = action;
            design(t);
        });
    }

    static void MovePlayer(Vector3 to)
    {
        Tracker.ST.player.transform.position = Tracker.ST.playerController.pos = to;
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void StandingInATriggerRunsItsNamedActionOnceUntilThePlayerLeaves()
    {
        Assert.True(GameScene.StartNewGame());
        Vector3 start = ST.player.transform.position;
        TriggerController trigger = TriggerHere("FairyGlade", "SetBool", t =>
        {
            t.inputName = "foundFairy";
            t.genericBool = true;
        });
        EngineLoop.RunFrames(2);
        Assert.True(ST.gameVariables.myVariables.foundFairy);
        Assert.True(trigger.onThisTrigger);
        // Still inside: nothing runs again.
        ST.gameVariables.myVariables.foundFairy = false;
        EngineLoop.RunFrames(2);
        Assert.False(ST.gameVariables.myVariables.foundFairy);
        // Leaving and coming back runs it again.
        MovePlayer(start + Vector3.right * 5);
        Assert.False(trigger.onThisTrigger);
        MovePlayer(start);
        Assert.True(ST.gameVariables.myVariables.foundFairy);
    }

    // A townswoman's invoker gives the party one of her three loaves: the alert shows it once.
    [Fact]
    public void AnInvokedGiftTakesOneLoafAndTheAlertPicturesItOnce()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController miller = GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right, GameScene.Conversation("Hello."), e =>
        {
            e.entityStats.initialItems = new List<string> { "Food/bread_loaf_1-1/Default/Carried/3" };
        });
        miller.transform.SetParent(SceneController.sceneController.containerDataHandler.townsfolkContainerTransform);
        EngineLoop.RunFrames(2);
        GameObject gift = new GameObject("Gift");
        gift.SetActive(false);
        Invoker invoker = gift.AddComponent<Invoker>();
        invoker.functionToInvoke = "GiveItem";
        invoker.listOfThings = new List<string> { "Miller", "bread_loaf_1-1" };
        gift.SetActive(true);
        Assert.Equal(2, miller.entityStats.heroBase.myCarriedItems[0].numberInStack);
        Assert.Equal(1, ST.uiController.alertController.itemInstanceHolder.childCount);
    }
}
