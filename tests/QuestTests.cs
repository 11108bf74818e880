using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using XNode.Examples.DialogueGraph;

// Take, track and complete quests.
public class QuestTests : GameTest
{
    // The merchant's conversation: asked about the gem, they offer the "Lost Gem" quest; once it
    // is taken they wait for the gem (option 0), and thank the party when it is done (option 1).
    static DialogueGraph GemTalk()
    {
        DialogueGraph talk = GameScene.Conversation("Hello.", "gem", "I lost an amethyst. Will you find it?");
        DialogueNode offer = talk.nodes.Find(n => ((DialogueNode)n).nodeName == "gem") as DialogueNode;
        offer.questsToAdd.Add("Lost Gem");
        foreach (string line in new[] { "Any luck with the gem?", "Thank you!" })
        {
            offer.options.Add(Placeholders.Data(new DialogueNode.Options { text = line }));
            DialogueNode reply = GameScene.Say(talk, line, line);
            offer.GetOutputPort("options " + (offer.options.Count - 1)).Connect(reply.GetInputPort("enter"));
            reply.GetOutputPort("exit").Connect(talk.keywordsNode.GetInputPort("enter"));
        }
        return talk;
    }

    static void Ask(string topic)
    {
        Press(Tracker.ST.uiController.bookController.buttonHolder.Find(topic).gameObject);
    }

    static int Loaves()
    {
        return ST.partyController.inventoryItems.FindAll(i => i.prefabName == "bread_loaf_1-1").Sum(i => i.numberInStack);
    }

    [Fact]
    public void AQuestTakenFromATownspersonIsDoneByFindingAndHandingOverTheGem()
    {
        Assert.True(GameScene.StartNewGame());
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", ST.player.transform.position + Vector3.right, GemTalk(), e =>
        {
            e.wordsToAdd.Add("gem");
            e.questWords.Add("Lost Gem");
        });
        EngineLoop.RunFrames(1);
        // A mark shows over them while the quest waits to be taken.
        Assert.Equal("QuestMarker", merchant.actionAlert.name);
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(merchant.transform.position);
        merchant.OnMouseDown();
        BookController book = ST.uiController.bookController;
        // The quest tab lists their quest's word; the talk tab their topics again.
        Press(book.questButton);
        Assert.NotNull(book.buttonHolder.Find("Lost Gem"));
        Press(book.talkButton);
        Ask("gem");
        Assert.True(book.acceptQuestButton.activeSelf);
        Press(book.acceptQuestButton);
        QuestBase quest = Parser.GetQuest(ST.database._myQuests, "Lost Gem");
        Assert.NotNull(quest);
        Assert.Equal("Any luck with the gem?", book.displayText.text);
        Assert.False(quest.phases[0].completed);
        EngineLoop.RunFrames(1);
        Assert.True(merchant.actionAlert == null);
        // The party finds an amethyst: the first phase is done (a loaf for it), the second comes to light.
        int loavesBefore = Loaves();
        GF.AddWeakItem("Gem/amethyst_1-1");
        ST.uiController.CheckForQuestCompletion();
        Assert.True(quest.phases[0].completed);
        Assert.Equal(loavesBefore + 1, Loaves());
        Assert.True(quest.phases[1].known);
        // Asked again, the merchant takes the gem.
        float exp = ST.partyController.allCharacterStats[0].experiencePoints;
        Ask("gem");
        Assert.True(book.giveItemButton.activeSelf);
        Press(book.giveItemButton);
        Assert.True(quest.phases[1].completed);
        Assert.True(quest.completed);
        Assert.Null(Parser.FindItemInGroupInv("Amethyst", 0));
        Assert.Contains(merchant.entityStats.heroBase.myCarriedItems, i => i.prefabName == "amethyst_1-1");
        Assert.True(ST.partyController.allCharacterStats[0].experiencePoints > exp);
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "healing_1-1");
        // The journal lists it once done quests are shown; its row opens its page.
        book.CloseBook();
        UIController ui = ST.uiController;
        ui.ToggleQuests();
        Press(ui.showDoneQuestsCheckBox);
        Press(ui.questNameHolder.GetChild(ui.questNameHolder.childCount - 1).GetComponentInChildren<Button>().gameObject);
        Assert.True(ui.individualQuestDisplay.activeSelf);
        Assert.Equal("Lost Gem", ui.questNameBox.GetComponent<Text>().text);
    }

    // A give goal of two items, the first not held: handing the goat the second does not do it.
    [Fact]
    public void AGiveGoalOfTwoItemsIsNotDoneByHandingOverOnlyTheLast()
    {
        Assert.True(GameScene.StartNewGame());
        QuestBase feast = Placeholders.Data(new QuestBase { questName = "Goat Feast", expReward = 50 });
        feast.phases.Add(Placeholders.Data(new QuestPhaseBase
        {
            phaseName = "Feed the goat", parentQuestName = "Goat Feast", solveMethod = "Give", itemToAcquire = "Milk Bucket/Bread Loaf", numberNeeded = 1,
            needsListener = true, known = true, entitiesToTarget = new List<string> { "Goat" },
        }));
        QuestBase quest = ST.uiController.AddQuest(feast, false, false);
        EngineLoop.RunFrames(2);
        EntityController goat = GameScene.PlaceTownsfolk("Goat", ST.player.transform.position + Vector3.right, null, e =>
        {
            e.giveReactors = new List<string> { "Food/bread_loaf_1-1" };
            e.giveReactions = new List<string> { "Follow" };
            e.recieveReactors = new List<string> { "FollowIcon/goat_follow_1-1" };
        });
        EngineLoop.RunFrames(1);
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(goat.transform.position);
        goat.OnMouseDown();
        float exp = ST.partyController.allCharacterStats[0].experiencePoints;
        Press(ST.uiController.exchangeController.giveButton.gameObject);
        Assert.False(quest.phases[0].completed);
        Assert.False(quest.completed);
        Assert.Equal(exp, ST.partyController.allCharacterStats[0].experiencePoints);
    }

    static string Shown(GameObject box)
    {
        return box.GetComponent<Text>().text;
    }

    // The journal with more quests than its list holds (fourteen rows a page, the first
    // quest the new game's own): its page buttons step a page, a row shows its quest, the page's
    // arrows the next and previous quest; the giver's picture shows the quest's phase details, its
    // arrows a pair of phases at a time; the back button goes to the list, then out.
    [Fact]
    public void TheJournalPagesThroughItsQuestsAndTheirPhases()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        for (int i = 1; i <= 16; i++)
        {
            QuestBase errand = Placeholders.Data(new QuestBase { questName = "Errand " + i, description = "Errand " + i });
            for (int p = 1; p <= 4; p++)
            {
                errand.phases.Add(Placeholders.Data(new QuestPhaseBase { phaseName = "Step " + p, parentQuestName = errand.questName, known = true, phaseDetails = "Step " + p + " details", entitiesToTarget = new List<string>() }));
            }
            ui.AddQuest(errand, false, false);
        }
        Tap(KeyCode.J);
        Assert.Equal(14, ui.questNameHolder.childCount);
        Assert.False(ui.pageUpButton.gameObject.activeSelf);
        Press(ui.pageDownButton.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Errand 14", "Errand 15", "Errand 16" }, ui.questNameHolder.Cast<Transform>().Select(row => row.GetComponentInChildren<Button>().name.Split('_')[0]));
        Assert.False(ui.pageDownButton.gameObject.activeSelf);
        Press(ui.pageUpButton.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(14, ui.questNameHolder.childCount);
        Press(ui.questNameHolder.GetChild(13).GetComponentInChildren<Button>().gameObject);
        Assert.Equal("Errand 13", Shown(ui.questNameBox));
        Press(ui.individualQuestDisplay.transform.Find("NextQuest").gameObject);
        Assert.Equal(new[] { "Errand 14", "15 / 17" }, new[] { Shown(ui.questNameBox), Shown(ui.questCountBox) });
        Press(ui.individualQuestDisplay.transform.Find("PreviousQuest").gameObject);
        Assert.Equal("Errand 13", Shown(ui.questNameBox));
        // The details: a phase and the next one; forward to phases 3 and 4, back to 1 and 2.
        Press(ui.questGiverImage.gameObject);
        Transform details = ui.questGiverImage.transform.parent.GetChild(2);
        Assert.Equal("Step 1 details\n", details.GetChild(0).GetComponent<Text>().text);
        Press(details.GetChild(3).gameObject);
        Assert.Equal(new[] { "Step 3 details\n", "Step 4 details\n" }, new[] { details.GetChild(0).GetComponent<Text>().text, details.GetChild(1).GetComponent<Text>().text });
        Assert.False(details.GetChild(3).gameObject.activeSelf);
        Press(details.GetChild(2).gameObject);
        Assert.Equal("Step 2 details\n", details.GetChild(1).GetComponent<Text>().text);
        GameObject back = ui.questUIElements[0].transform.Find("QuestsBack").gameObject;
        Press(back);
        Assert.True(ui.allQuestsDisplay.activeSelf);
        Assert.False(ui.individualQuestDisplay.activeSelf);
        Press(back);
        Assert.False(ui.questUIElements[0].activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }
}

public class QuestRuleTests : GameTest
{
    [Fact]
    public void AKillGoalCountsTheKillsOfEveryTargetTheBestiaryKnows()
    {
        Assert.True(GameScene.StartNewGame());
        // Five spiders of either kind; the party has met only crypt spiders, and killed three.
        MonsterBase crypt = Placeholders.Data(new MonsterBase { monsterName = "Crypt Spider", kills = 3 });
        ST.database._knownMonsters.Add(crypt);
        QuestBase hunt = Placeholders.Data(new QuestBase { questName = "Spider Hunt", expReward = 10 });
        hunt.phases.Add(Placeholders.Data(new QuestPhaseBase
        {
            phaseName = "Kill spiders", parentQuestName = "Spider Hunt", solveMethod = "Kill", numberNeeded = 5, needsListener = true, known = true,
            entitiesToTarget = new List<string> { "Crypt Spider", "Cave Spider" },
        }));
        QuestBase quest = ST.uiController.AddQuest(hunt, true, false);
        Assert.Equal(2, quest.phases[0].remainingNumber);
        Assert.False(quest.completed);
        crypt.kills = 5;
        ST.uiController.CheckForQuestCompletion();
        Assert.True(quest.phases[0].completed);
        Assert.True(quest.completed);
    }
}
