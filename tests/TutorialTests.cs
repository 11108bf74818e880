using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 4: follow tutorials, tooltips and info tips.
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
        database.startingTrait = database.defaultSkillsHolder.myTraits[0];
        database.SelectTrait();
        EngineLoop.RunFrames(1);
        Assert.Equal(1, tutorial.currentIndex);
        Assert.Equal(1, tutorial.tutorialBase.currentIndex);
        Assert.True(tutorial.tutorialObject[1].gameObject.activeSelf);
        Assert.False(tutorial.tutorialObject[0].gameObject.activeSelf);
        // Two tip areas give the info panel a page each (a row a tip, its picture a frame of the
        // tips sheet); the panel's arrows page through them.
        InfoController info = ST.infoController;
        info.CreateInfoBoxes(new List<string> { "UI/info_tips_1", "UI/info_tips_2" }, new List<Sprite> { null, null }, new List<bool> { true, false }, new List<string> { "Rest at camp.", "Mind the fog." });
        info.CreateInfoBoxes(new List<string> { "UI/info_tips_3" }, new List<Sprite> { null }, new List<bool> { false }, new List<string> { "Read what you find." });
        info.CycleRight();
        EngineLoop.RunFrames(1);
        Assert.True(info.gameObject.activeSelf);
        Assert.Equal("Read what you find.", Assert.Single(info.infoHolder.GetComponentsInChildren<Text>()).text);
        info.CycleLeft();
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Rest at camp.", "Mind the fog." }, System.Array.ConvertAll(info.infoHolder.GetComponentsInChildren<Text>(), t => t.text));
        Assert.Equal("info_tips_2", info.infoHolder.GetChild(1).GetChild(1).GetComponent<Image>().sprite.name);
    }
}
