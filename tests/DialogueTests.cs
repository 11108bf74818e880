using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using XNode.Examples.DialogueGraph;

// Job 21: talk to NPCs.
public class DialogueTests : GameTest
{
    // A townsperson beside the player, talking along the given conversation; a click on them.
    static EntityController TalkTo(DialogueGraph conversation, params string[] theirWords)
    {
        EntityController townsperson = GameScene.PlaceTownsfolk("Merchant", Tracker.ST.player.transform.position + Vector3.right, conversation,
            e => e.wordsToAdd.AddRange(theirWords));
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

    static void Ask(string topic)
    {
        Transform holder = Tracker.ST.uiController.bookController.buttonHolder;
        Tracker.ST.uiController.bookController.FollowTopic(holder.Find(topic).GetChild(0).GetComponent<Text>());
    }

    [Fact]
    public void TalkingToATownspersonTeachesTheirWordsAndAnswersWhatIsAsked()
    {
        Assert.True(GameScene.StartNewGame());
        DialogueGraph talk = GameScene.Conversation("Welcome, traveller.", "wares", "Finest goods in town.");
        TalkTo(talk, "wares");
        BookController book = ST.uiController.bookController;
        Assert.True(book.gameObject.activeSelf);
        Assert.Contains("wares", ST.database._knownTopicWords);
        Assert.Equal(new[] { "wares" }, Topics());
        int heard = ST.gameVariables.myVariables.statTracker.uniqueConversations;
        Ask("wares");
        Assert.Equal("Finest goods in town.", book.displayText.text);
        Assert.Contains("wares", book.thisSpeakerHeroBase.beenAskedTheseWords);
        Assert.Equal(heard + 1, ST.gameVariables.myVariables.statTracker.uniqueConversations);
        Assert.Contains("Merchant", ST.gameVariables.myVariables.statTracker.peopleTalkedTo);
    }

    [Fact]
    public void OnlyTopicsThePartyKnowsAreListedSingularOrPlural()
    {
        Assert.True(GameScene.StartNewGame());
        // The party knows "treasure" from the start, not the dragon.
        DialogueGraph talk = GameScene.Conversation("Hm?", "treasures", "Buried deep.", "dragon", "Don't ask.", "wares", "Fine goods.");
        TalkTo(talk, "wares");
        Assert.Equal(new[] { "treasures", "wares" }, Topics().ToArray());
        Ask("treasures");
        Assert.Equal("Buried deep.", ST.uiController.bookController.displayText.text);
    }
}
