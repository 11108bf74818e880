using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 9: manage the party: recruit, dismiss, reorder, formation.
public class PartyTests : GameTest
{

    static string[] Members()
    {
        return ST.partyController.partyMembers.ConvertAll(m => m.name).ToArray();
    }

    [Fact]
    public void ARecruitJoinsAtThePartysLevelTakesTheLeadAndTheOldLeaderIsDismissed()
    {
        Assert.True(GameScene.StartNewGame());
        PartyController party = ST.partyController;
        UIController ui = ST.uiController;
        party.EXPTrigger(100, 0);
        GameScene.Recruit("Mira");
        // She joins at the party's level (5), announced, with a place in the formation.
        Assert.Equal(new[] { "Lannon", "Arbo", "Mira" }, Members());
        Assert.Equal(5f, party.allCharacterStats[2].LVL);
        Assert.Equal("Mira has joined the party!", ui.alertController.displayText.text);
        ui.alertController.ClickCycle();
        Assert.Contains("Mira", ST.gameVariables.myVariables.formationNames);
        // Her portrait dragged onto the leader's: she leads, the party's lists stay in step.
        ui.itemToSwap1 = ui.ui_playerSlots[2];
        ui.itemToSwap2 = ui.ui_playerSlots[0];
        ui.PerformCharacterSwap();
        Assert.Equal(new[] { "Mira", "Arbo", "Lannon" }, Members());
        Assert.Equal("Mira", party.allCharacterStats[0].name);
        Assert.Equal("Mira", ST.database._heroBase[0].originalName);
        Assert.Same(party.allCharacterControllers[0].mySprites, ST.playerController.mySprites);
        // The Wanderer dismissed from his portrait: he waits, out of the party and the formation.
        ui.currentTalker = party.partyMembers[2];
        party.DismissPopUp();
        Assert.Equal("Dismiss Wanderer?", ui.dismissController.titleText.text);
        party.DismissCharacter();
        Assert.Equal(new[] { "Mira", "Arbo" }, Members());
        Assert.Equal(2, party.allCharacterStats.Count);
        Assert.True(ST.database._heroBaseCollection[0].waiting);
        Assert.DoesNotContain("Lannon", ST.gameVariables.myVariables.formationNames);
        // Mira falls: the first member standing takes the lead.
        party.allCharacterStats[0].hitPoints = 0;
        party.PromoteLeader();
        Assert.Equal(new[] { "Arbo", "Mira" }, Members());
    }

    [Fact]
    public void FirstTimeRecruitsGetTheAverageLevelBeforeJoiningAndSixIsTheLimit()
    {
        Assert.True(GameScene.StartNewGame());
        PartyController party = ST.partyController;
        // Levels 8 and 5 (exp 1 + 306, 1 + 100): Mira joins at round(6.5) = 6, not at the
        // average with herself counted at level 1 (round(14 / 3) = 5).
        ST.leveler.UpdateLVL(party.partyMembers[0], 306, false);
        ST.leveler.UpdateLVL(party.partyMembers[1], 100, false);
        Assert.Equal(new float[] { 8, 5 }, new[] { party.allCharacterStats[0].LVL, party.allCharacterStats[1].LVL });
        GameScene.Recruit("Mira");
        Assert.Equal(6f, party.allCharacterStats[2].LVL);
        // Dismissed and asked back after the party has grown: she comes back at her own level.
        ST.uiController.currentTalker = party.partyMembers[2];
        party.DismissPopUp();
        party.DismissCharacter();
        party.EXPTrigger(1000, 0);
        GameScene.Recruit("Mira");
        Assert.Equal(6f, party.allCharacterStats[2].LVL);
        // Three more fill the party to six; a seventh is turned away.
        foreach (string hero in new[] { "Oskar", "Rennet", "Tobin", "Wren" })
        {
            GameScene.Recruit(hero);
        }
        Assert.Equal(new[] { "Lannon", "Arbo", "Mira", "Oskar", "Rennet", "Tobin" }, Members());
        Assert.False(Parser.GetHeroBase(ST.database._heroBaseCollection, "Wren").hasJoined);
        Assert.Equal(6, ST.database._heroBase.Count);
    }

    [Fact]
    public void AWaitingHeroAskedInTalkJoinsAgain()
    {
        Assert.True(GameScene.StartNewGame());
        PartyController party = ST.partyController;
        GameScene.Recruit("Mira");
        ST.uiController.alertController.ClickCycle();
        SceneController.sceneController.loadNewArea.TeleporTo(3, 4, GameScene.TrainingGrounds);
        EngineLoop.RunFrames(32);
        // Dismissed in town, she waits there; talked to, she is renamed with the book's rename
        // button (the name prompt) and asked back with its invite button.
        ST.uiController.currentTalker = party.partyMembers[2];
        party.DismissPopUp();
        party.DismissCharacter();
        EntityController mira = SceneController.sceneController.containerDataHandler.heroContainerTransform.Find("Mira").GetComponent<EntityController>();
        mira.myDialogue = GameScene.Conversation("Hello again.");
        ST.uiController.currentTalker = mira.gameObject;
        ST.uiController.TalkToggle();
        Press(ST.uiController.bookController.renameButton.gameObject);
        ST.uiController.inputController.inputField.text = "Mirabel";
        Press(ST.uiController.inputController.okButton.gameObject);
        Assert.Equal("Mirabel", Parser.GetHeroBase(ST.database._heroBaseCollection, "Mira").renamedName);
        ST.uiController.TalkToggle();
        Press(ST.uiController.bookController.inviteButton.gameObject);
        Assert.Equal(new[] { "Lannon", "Arbo", "Mira" }, Members());
        Assert.False(ST.uiController.bookController.gameObject.activeSelf);
    }

    [Fact]
    public void FormationPlacesAreSwappedByDraggingPortraits()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        List<string> places = ST.gameVariables.myVariables.formationNames;
        // The new game put the dog in place 1 and the Wanderer in place 6 (of 12).
        Press(ui.formationButton.gameObject);
        Assert.Equal("Arbo_atlas_1_0", ui.formationSlots[0].sprite.name);
        Assert.Equal("Lannon_atlas_1_0", ui.formationSlots[5].sprite.name);
        // The Wanderer dragged to the empty place 4, then the dog onto him: they change places.
        ui.itemToSwap1 = ui.formationSlots[5].gameObject;
        ui.itemToSwap2 = ui.formationSlots[3].gameObject;
        ui.PerformFormationSwap();
        ui.itemToSwap1 = ui.formationSlots[0].gameObject;
        ui.PerformFormationSwap();
        Assert.Equal(new[] { "Lannon", "", "", "Arbo", "", "" }, places.GetRange(0, 6).ToArray());
        Assert.Equal(new[] { 0, 3 }, new[] { ST.database._heroBase[0].formationIndex, ST.database._heroBase[1].formationIndex });
    }
}
