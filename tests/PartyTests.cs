using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Manage the party: recruit, dismiss, reorder, formation.
public class PartyTests : GameTest
{

    static string[] Members()
    {
        return ST.partyController.partyMembers.ConvertAll(m => m.name).ToArray();
    }

    // A scene's invoker lets heroes leave the party (HeroCanLeaveParty).
    static void LetLeave(string hero)
    {
        Invoker invoker = Object.Instantiate(ST.invoker.gameObject).GetComponent<Invoker>();
        invoker.functionToInvoke = "HeroCanLeaveParty";
        invoker.listOfThings = new List<string> { hero };
        invoker.genericBool = true;
        invoker.gameObject.SetActive(true);
        EngineLoop.RunFrames(1);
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
        // The Wanderer dismissed with the dismiss button on his portrait (shown while his
        // inventory is open), the question answered yes: he waits, out of the party and the
        // formation.
        LetLeave("Lannon");
        Press(ui.ui_playerSlots[2]);
        Press(ui.ui_playerSlots[2].transform.GetChild(0).gameObject);
        Assert.True(ui.dismissController.gameObject.activeSelf);
        Assert.Equal("Dismiss Wanderer?", ui.dismissController.titleText.text);
        Press(ui.dismissController.transform.Find("YesButton").gameObject);
        Assert.False(ui.dismissController.gameObject.activeSelf);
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
        // Talked to in town, she is asked to leave with the book's dismiss button: the question's
        // no keeps her, its yes dismisses her and she waits there. Talked to again, she is renamed
        // with the book's rename button (the name prompt) and asked back with its invite button.
        LetLeave("Mira");
        party.partyMembers[2].GetComponent<EntityController>().myDialogue = GameScene.Conversation("Yes?");
        ST.uiController.currentTalker = party.partyMembers[2];
        ST.uiController.TalkToggle();
        GameObject question = ST.uiController.dismissController.gameObject;
        Press(ST.uiController.bookController.dismissButton.gameObject);
        Assert.Equal("Dismiss Mira?", ST.uiController.dismissController.titleText.text);
        Press(question.transform.Find("NoButton").gameObject);
        Assert.False(question.activeSelf);
        Assert.Equal(new[] { "Lannon", "Arbo", "Mira" }, Members());
        Press(ST.uiController.bookController.dismissButton.gameObject);
        Press(question.transform.Find("YesButton").gameObject);
        Assert.Equal(new[] { "Lannon", "Arbo" }, Members());
        Assert.False(ST.uiController.bookController.gameObject.activeSelf);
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
        // Her joining announced, a kiosk's character picker (time stopped while it shows) is
        // closed with its close button: time runs again, no one is left there.
        Press(ST.uiController.alertController.continueButton);
        KioskController kiosk = SceneController.sceneController.allKiosks[0];
        WorldClick.On(kiosk.transform.position);
        Assert.True(ST.uiController.charSelectMenu.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Press(ST.uiController.charSelectMenu.transform.Find("CloseCharacterSelect").gameObject);
        Assert.False(ST.uiController.charSelectMenu.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("", kiosk.kioskBase.characterAssigned ?? "");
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
        // The formation's back button closes its places and goes back to the inventory's stats.
        Press(ui.formationUIElements[0].transform.Find("FormationBackButton").gameObject);
        Assert.False(ui.formationSlots[0].gameObject.activeInHierarchy);
        Assert.True(ui.inventoryToggle);
        Assert.True(ui.charStatsDisplay.activeSelf);
    }
}
