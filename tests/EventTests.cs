using System.Collections.Generic;
using UnityEngine;
using Xunit;
using XNode.Examples.DialogueGraph;

// Play scripted scenes and events.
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

    // A trigger that completes a quest pays its experience once: walked into again, it pays no more.
    [Fact]
    public void AQuestCompletedByATriggerPaysItsRewardOnce()
    {
        Assert.True(GameScene.StartNewGame());
        Vector3 start = ST.player.transform.position;
        QuestBase chore = Placeholders.Data(new QuestBase { questName = "Chore", expReward = 10 });
        chore.phases.Add(Placeholders.Data(new QuestPhaseBase { phaseName = "Do it", parentQuestName = "Chore", known = true }));
        QuestBase quest = ST.uiController.AddQuest(chore, true, false);
        EntityStats leader = ST.partyController.allCharacterStats[0];
        float exp = leader.experiencePoints;
        TriggerHere("Chore", "CompleteQuest", t => t.listOfStrings = new List<string> { "Chore" });
        EngineLoop.RunFrames(2);
        Assert.True(quest.completed);
        Assert.Equal(exp + 10, leader.experiencePoints);
        MovePlayer(start + Vector3.right * 5);
        MovePlayer(start);
        Assert.Equal(exp + 10, leader.experiencePoints);
    }

    // A trigger hangs the merchant's shop sign, which drops into view; a press on it opens
    // their shop, and another trigger takes it up again.
    [Fact]
    public void AHangingShopSignOpensTheShopOfTheOneItNames()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", ST.player.transform.position + Vector3.right * 3, GameScene.Conversation("Hello."), e =>
        {
            e.shopController.offersGoods = true;
        });
        merchant.transform.SetParent(SceneController.sceneController.containerDataHandler.townsfolkContainerTransform);
        TriggerHere("Sign", "DropShopButton", t => t.inputName = "Merchant");
        EngineLoop.RunFrames(30);
        Transform sign = ST.uiController.shopTab;
        Assert.True(sign.position.y > ST.uiController.shopTabStart.y);
        Press(sign.gameObject);
        Assert.True(ST.uiController.shopping);
        Assert.Same(merchant.gameObject, ST.uiController.currentTalker);
    }

    // The ending's invoker rolls the credits with the ending's own line (part 12) shown.
    [Fact]
    public void TheEndingRollsTheCreditsWithItsOwnLine()
    {
        Assert.True(GameScene.StartNewGame());
        GameObject ending = new GameObject("Ending");
        ending.SetActive(false);
        ending.AddComponent<Invoker>().functionToInvoke = "ToggleCredits";
        ending.SetActive(true);
        Transform page = ST.uiController.creditsUIElements[0].transform.GetChild(0);
        Assert.True(ST.uiController.creditsUIElements[0].activeSelf);
        Assert.True(page.GetChild(12).gameObject.activeSelf);
        Assert.False(page.GetChild(11).gameObject.activeSelf);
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
