using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using XNode.Examples.DialogueGraph;

// Talk to NPCs.
public class DialogueTests : GameTest
{
    // A townsperson beside the player (a merchant, who may keep a shop), talking along the given
    // conversation; a click on them.
    static EntityController TalkTo(DialogueGraph conversation, string theirWord, string name = "Merchant", bool sells = false)
    {
        EntityController townsperson = GameScene.PlaceTownsfolk(name, Tracker.ST.player.transform.position + Vector3.right, conversation, e =>
        {
            e.wordsToAdd.Add(theirWord);
            e.entityStats.initialItems = new List<string> { "Food/bread_loaf_1-1/Default/Carried/3" };
            e.shopController.offersGoods = sells;
        });
        EngineLoop.RunFrames(1);
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(townsperson.transform.position);
        townsperson.OnMouseDown();
        return townsperson;
    }

    // The topic buttons the book lists (its first part is the template).
    static List<string> Topics()
    {
        List<string> topics = new List<string>();
        Transform holder = Tracker.ST.uiController.bookController.buttonHolder;
        for (int i = 1; i < holder.childCount; i++)
        {
            if (holder.GetChild(i).name != "_")
            {
                topics.Add(holder.GetChild(i).name);
            }
        }
        return topics;
    }

    // A press on the topic's button.
    static void Ask(string topic)
    {
        Press(Tracker.ST.uiController.bookController.buttonHolder.Find(topic).gameObject);
    }

    [Fact]
    public void TalkingToATownspersonTeachesTheirWordsAndAnswersWhatIsAsked()
    {
        Assert.True(GameScene.StartNewGame());
        DialogueGraph talk = GameScene.Conversation("Welcome, traveller.", "wares", "Finest goods in town.");
        // The greeting hands over one of the three loaves the merchant carries; the dog (the
        // second hero) is greeted otherwise.
        talk.startingNode.itemsToGive.Add("bread_loaf_1-1");
        string dog = ST.partyController.partyMembers[1].name;
        talk.startingNode.options.Add(Placeholders.Data(new DialogueNode.Options { text = dog }));
        DialogueNode woof = GameScene.Say(talk, "greetDog", "Hello, dog.");
        talk.startingNode.GetOutputPort("options 0").Connect(woof.GetInputPort("enter"));
        woof.GetOutputPort("exit").Connect(talk.keywordsNode.GetInputPort("enter"));
        EntityController merchant = TalkTo(talk, "wares", sells: true);
        BookController book = ST.uiController.bookController;
        Assert.True(book.gameObject.activeSelf);
        Assert.Equal("Welcome, traveller.", book.displayText.text);
        // The asker tabs, one per hero: the dog's asks the greeting again, the leader's back.
        Press(book.askerTabs[1]);
        Assert.Same(ST.partyController.partyMembers[1], book.currentAsker);
        Assert.Equal("Hello, dog.", book.displayText.text);
        Press(book.askerTabs[0]);
        Assert.Equal("Welcome, traveller.", book.displayText.text);
        int loaves = ST.partyController.inventoryItems.FindAll(i => i.prefabName == "bread_loaf_1-1").Count;
        Press(book.takeItemButton);
        Assert.Equal(loaves + 1, ST.partyController.inventoryItems.FindAll(i => i.prefabName == "bread_loaf_1-1").Count);
        Assert.Equal(2, merchant.entityStats.heroBase.myCarriedItems[0].numberInStack);
        Assert.Contains("wares", ST.database._knownTopicWords);
        Assert.Equal(new[] { "greet", "wares" }, Topics());
        int heard = ST.gameVariables.myVariables.statTracker.uniqueConversations;
        Ask("wares");
        Assert.Equal("Finest goods in town.", book.displayText.text);
        Assert.Contains("wares", book.thisSpeakerHeroBase.beenAskedTheseWords);
        Assert.Equal(heard + 1, ST.gameVariables.myVariables.statTracker.uniqueConversations);
        Assert.Contains("Merchant", ST.gameVariables.myVariables.statTracker.peopleTalkedTo);
        // The shop, then its return-to-talk button: back at the book.
        Press(book.shopButton.gameObject);
        Assert.True(ST.uiController.shopping);
        Press(ST.uiController.returnToTalkButton.gameObject);
        Assert.False(ST.uiController.shopping);
        Assert.True(book.gameObject.activeSelf);
    }

    [Fact]
    public void OnlyTopicsThePartyKnowsAreListedSingularOrPlural()
    {
        Assert.True(GameScene.StartNewGame());
        // The party knows "treasure" from the start, not the dragon.
        DialogueGraph talk = GameScene.Conversation("Hm?", "treasures", "Buried deep.", "dragon", "Don't ask.", "wares", "Fine goods.");
        TalkTo(talk, "wares");
        Assert.Equal(new[] { "greet", "treasures", "wares" }, Topics());
        Ask("treasures");
        Assert.Equal("Buried deep.", ST.uiController.bookController.displayText.text);
    }

    // The guide (the one talker on info words) lists every word it has; a word with sub-topics
    // lists those, with a button back to the word, which lists the words again.
    [Fact]
    public void TheGuideListsItsWordsAndASubTopicsButtonLeadsBack()
    {
        Assert.True(GameScene.StartNewGame());
        DialogueGraph talk = GameScene.Conversation("Meow.", "magic", "Magic has schools.", "fire", "Fire burns.", "cats", "Cats purr.");
        talk.keywordsNode.options[2].subInfoWord = true;
        ((DialogueNode)talk.nodes.Find(node => node.name == "magic")).subInfoWords.Add("fire");
        ((DialogueNode)talk.nodes.Find(node => node.name == "fire")).subInfoWord = true;
        TalkTo(talk, "cats", "cat_3-2");
        BookController book = ST.uiController.bookController;
        Assert.Equal(new[] { "greet", "magic", "cats" }, Topics());
        // A word without sub-topics leaves the book open.
        Ask("cats");
        Assert.True(book.gameObject.activeSelf);
        Ask("magic");
        Assert.Equal(new[] { "fire" }, Topics());
        Ask("fire");
        Assert.Equal("Fire burns.", book.displayText.text);
        Press(book.returnToMasterTopic.transform.parent.gameObject);
        Assert.Equal("Magic has schools.", book.displayText.text);
        Assert.Equal(new[] { "greet", "magic", "cats" }, Topics());
    }

    // A scripted scene's conversation on the scroll, line by line: the narration names the hero
    // by the name the player gave, an invoker node sets a world flag, and a bool node takes its
    // second branch when its check holds (room in the party).
    [Fact]
    public void AScrollConversationNamesTheHeroFiresItsInvokerAndBranchesOnItsCheck()
    {
        Assert.True(GameScene.StartNewGame());
        DialogueGraph scene = ScriptableObject.CreateInstance<DialogueGraph>();
        DialogueNode wake = GameScene.Say(scene, "wake", "@ wakes in the dark.");
        wake.referencedCharacterName = "Lannon";
        InvokerNode flag = scene.AddNode<InvokerNode>();
        flag.whatIHaveToSay.Add("A light flickers.");
        flag.invokeFunction = "SetBool";
        flag.invokeString = "foundFairy";
        flag.invokeBool = true;
        BoolNode room = scene.AddNode<BoolNode>();
        room.invokeFunction = "IsThereRoomInParty";
        DialogueNode full = GameScene.Say(scene, "full", "No room.");
        DialogueNode join = GameScene.Say(scene, "join", "Join us!");
        scene.startingNode = wake;
        wake.GetOutputPort("exit").Connect(flag.GetInputPort("enter"));
        flag.GetOutputPort("exit").Connect(room.GetInputPort("enter"));
        foreach (DialogueNode branch in new[] { full, join })
        {
            room.options.Add(Placeholders.Data(new DialogueNode.Options()));
            room.GetOutputPort("options " + (room.options.Count - 1)).Connect(branch.GetInputPort("enter"));
        }
        // The invitation is answered with one of two buttons.
        foreach (string answer in new[] { "Gladly.", "Not now." })
        {
            join.options.Add(Placeholders.Data(new DialogueNode.Options { text = answer }));
            join.GetOutputPort("options " + (join.options.Count - 1)).Connect(GameScene.Say(scene, answer, answer).GetInputPort("enter"));
        }
        foreach (DialogueNode node in scene.nodes)
        {
            node.characterInt = 100;
        }
        // The scene's trigger opens the scroll.
        TriggerController trigger = GameScene.Place<TriggerController>("Waking", Vector3.zero, t => t.dialogue = scene);
        trigger.OpenDialogue();
        ScrollController scroll = ST.uiController.scrollController;
        Assert.True(EngineLoop.RunUntil(() => scroll.displayText.text.Contains("dark.") && !scroll.animatingText, 300));
        Assert.Contains("Wanderer wakes in the dark.", scroll.displayText.text);
        scroll.ClickCycle();
        Assert.True(ST.gameVariables.myVariables.foundFairy);
        Assert.True(EngineLoop.RunUntil(() => !scroll.animatingText, 300));
        scroll.ClickCycle();
        Assert.Same(join, scene.current);
        // The second answer's button (labelled with it) takes that answer.
        Assert.True(EngineLoop.RunUntil(() => scroll.tempButtonHolder.childCount == 2, 300));
        Transform notNow = scroll.tempButtonHolder.GetChild(1);
        Assert.Equal("Not now.", notNow.GetChild(0).GetComponent<Text>().text);
        Press(notNow.gameObject);
        Assert.Equal("Not now.", ((DialogueNode)scene.current).nodeName);
    }

    // A save from before a later version added Wren to the heroes, made after a miller's record
    // was kept: loaded, Wren's record comes after the miller's. Wren joins; the scroll's "@"
    // for her, and a tutorial step's, give her name.
    [Fact]
    public void AScrollNamesAHeroAVersionAddedAfterTheSaveByHerOwnRecord()
    {
        List<Object> heroes = ST.partyController.partyCollection;
        Object wren = heroes.Find(h => h.name == "Wren");
        heroes.Remove(wren);
        Assert.True(GameScene.StartNewGame());
        GameScene.PlaceTownsfolk("Miller", ST.player.transform.position + Vector3.right * 3, GameScene.Conversation("Hello."));
        EngineLoop.RunFrames(2);
        ST.database._myVariables.versionNumber = "1.0.0.0";
        void UseSlot(string saveOrLoad)
        {
            ST.uiController.ToggleSettings();
            ST.database.EnablePopUp(saveOrLoad);
            ST.database.SetSaveIndex(0);
            EngineLoop.RunFrames(2);
        }
        UseSlot("Save");
        heroes.Add(wren);
        UseSlot("Load");
        GameScene.Recruit("Wren");
        ST.uiController.alertController.ClickCycle();
        DialogueGraph scene = ScriptableObject.CreateInstance<DialogueGraph>();
        DialogueNode line = GameScene.Say(scene, "meet", "@ waves.");
        line.referencedCharacterName = "Wren";
        line.characterInt = 100;
        scene.startingNode = line;
        GameScene.Place<TriggerController>("Meeting", Vector3.zero, t => t.dialogue = scene).OpenDialogue();
        ScrollController scroll = ST.uiController.scrollController;
        Assert.True(EngineLoop.RunUntil(() => scroll.displayText.text.Contains("waves.") && !scroll.animatingText, 300));
        Assert.Contains("Wren waves.", scroll.displayText.text);
        // A tutorial's step that names her.
        scroll.ClickCycle();
        TutorialController tutorial = ST.GMTutorialHolder.Find("FormationTutorial").GetComponent<TutorialController>();
        tutorial.tutorialObject[0].dialogue = "@ waits.";
        tutorial.tutorialObject[0].characterReference = "Wren";
        ST.tutorialManager.EnalbeTutorial("FormationTutorial");
        EngineLoop.RunFrames(120);
        Assert.Contains("Wren waits.", ST.tutorialManager.displayText.text);
    }

    // Party banter: a trigger on the way has the dog remark on the place, then Lannon.
    [Fact]
    public void ATriggersBanterHasTheNamedHeroesSayTheirLinesInTurn()
    {
        Assert.True(GameScene.StartNewGame());
        // A day on (banter keeps quiet in the game's first moments).
        ST.dayNightController.globalTime += 1;
        TriggerController trigger = GameScene.Place<TriggerController>("Banter", (Vector2)ST.player.transform.position, t =>
        {
            t.colliderBounds = t.GetComponent<BoxCollider2D>();
            t.invokeFunction = "ChooseChatter";
            t.listOfStrings = new List<string> { "Arbo", "Lannon" };
            CharacterChatChooser chatter = t.gameObject.AddComponent<CharacterChatChooser>();
            chatter.characterList.characterList.Add(Placeholders.Data(new CharacaterText { m_CharacterChoice = CharacaterText.CharacterChoice.Lannon, myFeelings = new List<string> { "Cold here." } }));
            chatter.characterList.characterList.Add(Placeholders.Data(new CharacaterText { m_CharacterChoice = CharacaterText.CharacterChoice.Arbo, myFeelings = new List<string> { "Woof." } }));
        });
        TutorialManager bubble = ST.tutorialManager;
        Assert.True(EngineLoop.RunUntil(() => bubble.displayText.text.Contains("Woof."), 200));
        Assert.DoesNotContain("Cold", bubble.displayText.text);
        Assert.Same(ST.partyController.allCharacterControllers[1].mySprites[0], bubble.speakerImage.sprite);
        Assert.True(EngineLoop.RunUntil(() => bubble.displayText.text.Contains("Cold here."), 200));
        Assert.Same(ST.partyController.allCharacterControllers[0].mySprites[0], bubble.speakerImage.sprite);
    }
}
