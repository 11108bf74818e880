using UnityEngine;
using Xunit;

// Job 3: answer message, yes/no, confirm and text-input prompts.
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
    public void TheSellAllQuestionIsAnsweredNoThenYes()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", ST.player.transform.position + Vector3.right, GameScene.Conversation("Welcome."), e =>
        {
            e.shopController.offersGoods = true;
            e.shopController.shopBase.typeLimitationAcception.Add("Weapon");
        });
        EngineLoop.RunFrames(5);
        ui.currentTalker = merchant.gameObject;
        ui.TalkToggle();
        Press(ui.bookController.shopButton.gameObject);
        GF.AddWeakItem("Weapon/short_sword_1-1");
        ItemBase sword = ST.partyController.inventoryItems.Find(i => i.prefabName == "short_sword_1-1");
        sword.markedForSale = true;
        int gold = ST.partyController.goldCoins;
        // The sell-all menu asks before it sells what is marked: No keeps the sword.
        ConfirmationController confirmation = ST.confirmationController;
        ui.SellAllMarkedItems();
        Assert.True(confirmation.gameObject.activeSelf);
        Assert.Equal("Sell all items you have marked for sale, excluding magical?", confirmation.questionBoxText.text);
        Press(confirmation.transform.Find("NoButton").gameObject);
        Assert.False(confirmation.gameObject.activeSelf);
        Assert.Contains(sword, ST.partyController.inventoryItems);
        // Asked again, Yes sells it for its price.
        ui.SellAllMarkedItems();
        Press(confirmation.transform.Find("YesButton").gameObject);
        Assert.False(confirmation.gameObject.activeSelf);
        Assert.DoesNotContain(sword, ST.partyController.inventoryItems);
        Assert.Equal(gold + sword.currentBarterPrice, ST.partyController.goldCoins);
    }
}
