using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Open and close menu panels; pause the game.
public class MenuTests : GameTest
{
    // In a level: I opens the leader's inventory and closes it; Escape opens the settings.
    [Fact]
    public void PanelsOpenOneAtATimeAndPauseTheGame()
    {
        Assert.True(GameScene.StartNewGame());
        UIController ui = ST.uiController;
        Tap(KeyCode.I);
        Assert.True(ui.inventoryUIElements[0].activeSelf);
        Assert.Equal(ST.partyController.partyMembers[0].name, ui.currentCharacterName);
        Assert.Equal(0f, Time.timeScale);
        Tap(KeyCode.I);
        Assert.False(ui.inventoryUIElements[0].activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Tap(KeyCode.Escape);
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
        // With a quest taken, J opens the quests on their list (the first quest, then the new
        // one); a row shows its quest's page.
        ui.AddQuest(ST.database.defaultQuestHolder.myQuests.Find(q => q.questName == "Lost Gem"), true, true);
        Tap(KeyCode.J);
        Assert.True(ui.questUIElements[0].activeSelf);
        Transform row = ui.questNameHolder.GetChild(1);
        Assert.Equal("<color=#FFFFFF>Lost Gem</color>", row.GetComponentInChildren<Text>().text);
        ui.SetQuestNum(row.GetComponentInChildren<Button>());
        Assert.Equal(new[] { "Lost Gem", "The merchant lost an amethyst.", "2 / 2" },
            new[] { ui.questNameBox, ui.questDescriptionBox, ui.questCountBox }.Select(box => box.GetComponent<Text>().text));
        // Opening the recipes closes the quests.
        ui.ToggleRecipes();
        Assert.True(ui.recipeUIElements[0].activeSelf);
        Assert.False(ui.questsToggle);
        Assert.False(ui.questUIElements[0].activeSelf);
        // The book's back button closes it from its list.
        ExecuteEvents.Execute(ui.recipeBackButton, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        Assert.False(ui.recipeUIElements[0].activeSelf);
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

    // The search list (R) pauses the game while it shows. Two blockers that closed dropdowns left
    // on the canvas under a panel opened since: when the list closes on a pick (ore), both
    // blockers go, the panel stays and the game runs again.
    [Fact]
    public void LeftoverDropdownBlockersAreRemovedAndNothingElse()
    {
        Assert.True(GameScene.StartNewGame());
        ST.gameVariables.myVariables.searchEnabled = true;
        ST.database.SetMenuButtonsAvailable();
        Tap(KeyCode.R);
        Transform list = ST.uiController.searchDropdown.transform.GetChild(1);
        Assert.Equal(0f, Time.timeScale);
        Transform canvas = ST.uiController.transform.GetChild(0);
        GameObject[] parts = { new GameObject("Blocker"), new GameObject("Blocker"), new GameObject("Panel") };
        foreach (GameObject part in parts)
        {
            part.transform.SetParent(canvas);
        }
        list.GetChild(0).GetChild(0).GetChild(1).GetComponent<Toggle>().isOn = true;
        EngineLoop.RunFrames(20);
        Assert.True(list == null);
        Assert.Equal(10f, ST.partyController.spotOre);
        Assert.False(parts[2] == null);
        Assert.True(parts[0] == null && parts[1] == null);
        Assert.Equal(1f, Time.timeScale);
    }
}
