using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Follow tutorials, tooltips and info tips.
public class TutorialTests : GameTest
{
    [Fact]
    public void CreationTutorialShowsItsStepAndAdvancesWhenTheTraitIsPicked()
    {
        Database database = ST.database;
        TutorialManager manager = ST.tutorialManager;
        database.ShowCharacterCreationUI(false);
        // "Would you like to complete the Tutorial?" — Yes starts the creation tutorial.
        Assert.True(ST.binaryChoiceController.gameObject.activeSelf);
        Press(ST.binaryChoiceController.yesButton.gameObject);
        TutorialController tutorial = ST.GMTutorialHolder.GetChild(5).GetComponent<TutorialController>();
        Assert.True(tutorial.gameObject.activeSelf);
        Assert.Same(tutorial, manager.activeTutorial);
        EngineLoop.RunFrames(120);
        Assert.Contains("Pick a trait for your hero.", manager.displayText.text);
        Assert.Equal(0, tutorial.currentIndex);
        // The step is done when the trait menu is left with a trait.
        Press(database.selectTraitButton.gameObject);
        Press(GameScene.Choice("Trait_Strong"));
        Press(database.selectTraitButton2.gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(1, tutorial.currentIndex);
        Assert.Equal(1, tutorial.tutorialBase.currentIndex);
        Assert.True(tutorial.tutorialObject[1].gameObject.activeSelf);
        Assert.False(tutorial.tutorialObject[0].gameObject.activeSelf);
        // Two tip areas give the info panel a page each (a row a tip, its picture a frame of the
        // tips sheet); a scene opens the first (as TriggerController.CreateInfoDisplayFromMemory
        // does) and the panel's arrows page through them.
        InfoController info = ST.infoController;
        info.CreateInfoBoxes(new List<string> { "UI/info_tips_1", "UI/info_tips_2" }, new List<Sprite> { null, null }, new List<bool> { true, false }, new List<string> { "Rest at camp.", "Mind the fog." });
        info.CreateInfoBoxes(new List<string> { "UI/info_tips_3" }, new List<Sprite> { null }, new List<bool> { false }, new List<string> { "Read what you find." });
        info.OpenFromMemory(0);
        EngineLoop.RunFrames(1);
        Press(info.transform.Find("CycleRightButton").gameObject);
        EngineLoop.RunFrames(1);
        Assert.True(info.gameObject.activeSelf);
        Assert.Equal("Read what you find.", Assert.Single(info.infoHolder.GetComponentsInChildren<Text>()).text);
        Press(info.transform.Find("CycleLeftButton").gameObject);
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Rest at camp.", "Mind the fog." }, System.Array.ConvertAll(info.infoHolder.GetComponentsInChildren<Text>(), t => t.text));
        Assert.Equal("info_tips_2", info.infoHolder.GetChild(1).GetChild(1).GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void AStepsTextMarksOnlyItsTypedStartAsTyped()
    {
        Assert.True(GameScene.StartNewGame());
        TutorialController tutorial = ST.GMTutorialHolder.Find("FormationTutorial").GetComponent<TutorialController>();
        // The first letter comes again later in the line.
        tutorial.tutorialObject[0].dialogue = "a cat sat.";
        ST.tutorialManager.EnalbeTutorial("FormationTutorial");
        List<string> shown = new List<string>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            shown.Add(ST.tutorialManager.displayText.text);
            return ST.tutorialManager.displayText.text.EndsWith("a cat sat.</color>");
        }, 300));
        // Each showing is the typed start in one colour tag, then the untyped rest as it is.
        shown.RemoveAll(t => !t.Contains("</color>"));
        Assert.Equal(10, shown.Count);
        foreach (string t in shown)
        {
            int open = t.IndexOf('>');
            int close = t.IndexOf("</color>");
            Assert.Equal("a cat sat.", t.Substring(open + 1, close - open - 1) + t.Substring(close + 8));
        }
    }

    [Fact]
    public void AStepsUIArrowIsFittedFromThePlayerToItsTarget()
    {
        Assert.True(GameScene.StartNewGame());
        // The floors sized as the camera does with its multipliers set.
        ST.cameraController.testNum1 = ST.cameraController.testNum2 = 1;
        ST.cameraController.SetCameraFloorSizes();
        Camera camera = ST.cameraController.thisCamera;
        // The screen's pixels to a world unit.
        float unit = camera.pixelHeight / (2 * camera.orthographicSize);
        TutorialManager manager = ST.tutorialManager;
        Transform arrow = manager.uiPointer.transform;
        // The arrow's head (part 0) 12 units' pixels out from its base (part 1) at scale 1.
        arrow.GetChild(0).localPosition = new Vector3(12 * unit, 0, 0);
        TutorialController tutorial = ST.GMTutorialHolder.Find("FormationTutorial").GetComponent<TutorialController>();
        TutorialObject step = tutorial.tutorialObject[0];
        step.longUIPointer = true;
        // A button 3 units right of the player on screen; the first fit is some 4% short.
        step.pointToThis = new GameObject("Target");
        step.pointToThis.transform.position = camera.WorldToScreenPoint(ST.player.transform.position) + new Vector3(3 * unit, 0, 0);
        manager.EnalbeTutorial("FormationTutorial");
        Assert.True(EngineLoop.RunUntil(() => tutorial.running, 300));
        EngineLoop.RunFrames(1);
        float length = Vector2.Distance(arrow.GetChild(1).position, arrow.GetChild(0).position);
        float toTarget = Vector2.Distance(arrow.GetChild(1).position, step.pointToThis.transform.position);
        Assert.InRange(length, toTarget - 3, toTarget + 3);
    }

    [Fact]
    public void TheTooltipButtonOpensTheHelpWhoseTabsShowTheDetailsTheTipsAndTheTutorials()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        AlertController alert = ui.alertController;
        // Two tooltips given on the way (a story trigger adds them), the tutorials unlocked.
        ST.messageQueuer.tooltipAlerts.AddRange(new[] { "Rest when tired.", "Search the walls." });
        ST.gameVariables.myVariables.secondaryTutorialsEnabled = true;
        // The tooltip button shows once a menu has been open and closed (the leader's inventory).
        Press(ui.ui_playerSlots[0]);
        Press(ui.ui_playerSlots[0]);
        Press(ui.tooltipButton);
        Assert.True(alert.gameObject.activeSelf);
        Assert.Equal(new[] { "Rest when tired.", "1 / 2" }, new[] { alert.displayText.text, alert.tooltipNumbers.text });
        Press(alert.CycleButtons.transform.GetChild(0).gameObject);
        Assert.Equal(new[] { "Search the walls.", "2 / 2" }, new[] { alert.displayText.text, alert.tooltipNumbers.text });
        Press(alert.CycleButtons.transform.GetChild(1).gameObject);
        Assert.Equal("Rest when tired.", alert.displayText.text);
        // The detailed info's tab hides the tooltip; a topic pressed opens its details only.
        Transform body = alert.displayText.transform.parent;
        Press(alert.transform.GetChild(1).gameObject);
        Assert.True(ui.detailedUIInfoUIElements[0].activeSelf);
        Assert.False(body.gameObject.activeSelf);
        Transform topics = ui.detailedUIInfoUIElements[0].transform.GetChild(0).GetChild(1).GetChild(0);
        Press(topics.GetChild(2).gameObject);
        Assert.Equal(new[] { false, true, false }, new[] { topics.GetChild(1).GetChild(0).gameObject.activeSelf, topics.GetChild(2).GetChild(0).gameObject.activeSelf, topics.GetChild(2).GetChild(1).gameObject.activeSelf });
        // The tooltips' tab brings the tooltip back; the info tips' tab opens the tips' page.
        Press(alert.transform.GetChild(0).gameObject);
        Assert.True(body.gameObject.activeSelf);
        Assert.False(ui.detailedUIInfoUIElements[0].activeSelf);
        ST.infoController.CreateInfoBoxes(new List<string> { "UI/info_tips_1" }, new List<Sprite> { null }, new List<bool> { false }, new List<string> { "Rest at camp." });
        Press(alert.transform.GetChild(2).gameObject);
        EngineLoop.RunFrames(1);
        Assert.True(ST.infoController.gameObject.activeSelf);
        Assert.Equal("Rest at camp.", Assert.Single(ST.infoController.infoHolder.GetComponentsInChildren<Text>()).text);
        // The tutorials' tab lists them; the skills tutorial closes the help and runs on the
        // Wanderer's sheet, talking while his inventory is open; its text closes with its button.
        Press(alert.transform.GetChild(4).gameObject);
        Transform tutorials = ui.tutorialUIInfoUIElements[0].transform;
        Assert.True(tutorials.gameObject.activeSelf);
        Press(tutorials.Find("SkillsTutorialButton").gameObject);
        Assert.False(alert.gameObject.activeSelf);
        Assert.True(ST.GMTutorialHolder.Find("SkillPointsTutorial").gameObject.activeSelf);
        Assert.Equal("Lannon", ui.currentCharacter.name);
        Press(ui.ui_playerSlots[0]);
        EngineLoop.RunFrames(120);
        Assert.Contains("SkillPointsTutorial: a first step.", ST.tutorialManager.displayText.text);
        Assert.True(ST.tutorialManager.textBackdrop.gameObject.activeSelf);
        Press(ST.tutorialManager.textBackdrop.transform.Find("EndTutorialButton").gameObject);
        Assert.False(ST.tutorialManager.textBackdrop.gameObject.activeSelf);
        // The settings' info button opens the instructions.
        Press(ST.infoButton.gameObject);
        Assert.True(ui.instructionsUIElements[0].activeSelf);
        // In a battle, on a hero's turn, the combat tooltip button offers the combat tutorial.
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        Assert.True(GameScene.NextHeroTurn());
        Press(ui.combatTooltipButton);
        Assert.True(ST.binaryChoiceController.gameObject.activeSelf);
    }
}
