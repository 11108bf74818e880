using UnityEngine;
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
        ST.binaryChoiceController.YesButton();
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
    }
}
