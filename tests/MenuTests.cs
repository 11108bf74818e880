using UnityEngine;
using Xunit;

// Job 2: open and close menu panels; pause the game.
public class MenuTests : GameTest
{
    [Fact]
    public void PanelsOpenOneAtATimeAndPauseTheGame()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        ui.ToggleSettings();
        Assert.True(ui.settingsUIElements[0].activeSelf);
        Assert.True(ui.aMenuIsOpen);
        Assert.Equal(0f, Time.timeScale);
        // Opening the credits closes the settings; time stays stopped.
        ui.ToggleCredits();
        Assert.True(ui.creditsUIElements[0].activeSelf);
        Assert.False(ui.settingsToggle);
        Assert.False(ui.settingsUIElements[0].activeSelf);
        Assert.Equal(0f, Time.timeScale);
        ui.ToggleCredits();
        Assert.False(ui.creditsUIElements[0].activeSelf);
        Assert.False(ui.aMenuIsOpen);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ClosingAPanelWhileCampingResumesAtTheCampingSpeed()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        ST.toggleLight.camping = true;
        SceneController.sceneController.campingTimeSpeed = 6;
        ui.ToggleSettings();
        Assert.Equal(0f, Time.timeScale);
        ui.ToggleSettings();
        Assert.False(ui.aMenuIsOpen);
        Assert.Equal(6f, Time.timeScale);
    }
}
