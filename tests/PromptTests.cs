using UnityEngine;
using Xunit;

// Answer message, yes/no, confirm and text-input prompts.
public class PromptTests : GameTest
{
    [Fact]
    public void RenamingAHeroThroughTheInputPrompt()
    {
        // The new game's tutorial offer is a yes/no prompt: its No closes it and lets clicks through.
        ST.database.ShowCharacterCreationUI(false);
        Assert.True(SceneController.sceneController.disableAllClicking);
        Press(ST.binaryChoiceController.noButton.gameObject);
        Assert.False(ST.binaryChoiceController.gameObject.activeSelf || SceneController.sceneController.disableAllClicking);
        Assert.True(GameScene.StartNewGame());
        InputController input = ST.uiController.inputController;
        // The party slot's rename: the prompt opens on the dog with its name as placeholder.
        ST.partyController.SetHeroName(1);
        Assert.True(input.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        input.inputField.text = "rex";
        Press(input.okButton.gameObject);
        Assert.False(input.gameObject.activeSelf);
        Assert.Equal("Rex", ST.database._heroBase[1].renamedName);
        Assert.Equal("Rex", ST.partyController.allCharacterStats[1].displayName);
        // The rename announces the hero in an alert, which keeps time stopped until it is closed.
        AlertController alert = ST.uiController.alertController;
        Assert.True(alert.gameObject.activeSelf);
        Assert.Equal("Rex has joined the party!", alert.displayText.text);
        Press(alert.continueButton);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AmountPromptChecksGoldAndWhisperIsLowerCased()
    {
        Assert.True(GameScene.StartNewGame());
        InputController input = ST.uiController.inputController;
        ST.partyController.goldCoins = 20;
        input.OpenInput("How much?", false, null, "makeInt");
        input.inputField.text = "50";
        EngineLoop.RunFrames(1);
        Assert.False(input.okButton.interactable);
        input.inputField.text = "15";
        EngineLoop.RunFrames(1);
        Assert.True(input.okButton.interactable);
        input.ApplyInputField();
        Assert.Equal(15f, input.inputNum);
        Assert.Equal(1f, Time.timeScale);
        // Nothing typed counts as 0.
        input.OpenInput("How much?", false, null, "makeInt");
        input.inputField.text = "";
        input.ApplyInputField();
        Assert.Equal(0f, input.inputNum);
        input.OpenInput("Whisper", false, null, "speak");
        input.inputField.text = "OpenSesame";
        input.ApplyInputField();
        Assert.Equal("opensesame", input.inputEntry);
    }

    [Fact]
    public void ADelayedMessageShowsOnceItsDelayIsOverThoughTimeIsStopped()
    {
        Assert.True(GameScene.StartNewGame());
        AlertController alert = ST.uiController.alertController;
        Vector3 home = alert.transform.position;
        // Waiting off-screen, the alert already stops time; its delay runs on real time.
        alert.OpenAlert("The bell tolls.", 0.5f, false, "Midnight");
        Assert.True(EngineLoop.RunUntil(() => alert.displayText.text == "The bell tolls.", 300));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(home, alert.transform.position);
        Assert.Equal("Midnight", alert.displayTitleText.text);
    }
}
