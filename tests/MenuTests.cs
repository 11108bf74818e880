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
        ui.ToggleInventory();
        Assert.True(ui.inventoryUIElements[0].activeSelf);
        Assert.True(ui.aMenuIsOpen);
        Assert.Equal(0f, Time.timeScale);
        // Opening the credits closes the inventory; time stays stopped.
        ui.ToggleCredits();
        Assert.True(ui.creditsUIElements[0].activeSelf);
        Assert.False(ui.inventoryToggle);
        Assert.False(ui.inventoryUIElements[0].activeSelf);
        Assert.Equal(0f, Time.timeScale);
        ui.ToggleCredits();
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
        ui.ToggleInventory();
        Assert.Equal(0f, Time.timeScale);
        ui.ToggleInventory();
        Assert.False(ui.aMenuIsOpen);
        Assert.Equal(6f, Time.timeScale);
    }
}
