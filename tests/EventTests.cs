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
}
