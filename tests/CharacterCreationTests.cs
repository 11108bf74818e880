using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Create a character and start a new game.
public class CharacterCreationTests : GameTest
{
    [Fact]
    public void NewGameMakesTheWandererFromTheCreationScreen()
    {
        // New Game → creation screen, 24 points spent with the rows' + round the stats, trait
        // "Strong" (+2 STR) picked and selected, abilities Strike and Volley picked into their
        // slots, Accept; Database.SetInitialData makes the party.
        Assert.True(GameScene.StartNewGame(false));
        Database database = ST.database;
        EntityStats hero = ST.partyController.allCharacterStats[0];
        Assert.Equal("Lannon", hero.name);
        Assert.Equal("Wanderer", hero.displayName);
        Assert.Equal(new float[] { 13, 13, 13, 13, 13, 13 }, new[] { hero.STR, hero.AGI, hero.MND, hero.SPI, hero.RES, hero.SPD });
        Assert.Equal(15, hero.totalSTR);
        Assert.Equal(new[] { "Strike", "Gouge", "Volley", "PointBlank" }, hero.skillsHolder.myAbilities.ConvertAll(a => a.skillName));
        // His body's trait (he is of the basic body) comes before the picked one.
        Assert.Equal(new[] { "Flesh and Blood", "Strong" }, hero.skillsHolder.myTraits.ConvertAll(t => t.actualName));
        Assert.Equal(new[] { "Strike", "Volley" }, hero.myQuickChoices.GetRange(0, 2));
        Assert.Equal(new[] { "shepherds_crook_1-1", "bread_loaf_1-1", "satchel_1-1" }, ST.partyController.inventoryItems.GetRange(0, 3).ConvertAll(i => i.prefabName));
        Assert.Equal("Dog", database._heroBaseCollection[1].renamedName);
        Assert.Equal(99, ST.gameVariables.myVariables.magicWords.Count);
        Assert.Equal("Lannon", ST.gameVariables.myVariables.formationNames[5]);
        Assert.Equal(database.startPos, ST.player.transform.position);
        Assert.Equal(1f, Time.timeScale);
    }

    // The creation screen opened by the main menu's new game button (the first), with the
    // tutorial declined; its stat rows are children 2–7, a row's part 5 its −, part 8 its +.
    Transform OpenCreation()
    {
        Assert.False(ST.uiController.characterCreationUI.activeSelf);
        Press(ST.database.introButtons[0]);
        Assert.True(ST.uiController.characterCreationUI.activeSelf);
        Press(ST.binaryChoiceController.noButton.gameObject);
        return ST.uiController.characterCreationUI.transform.GetChild(0).GetChild(0);
    }

    static void Plus(Transform rows, int row)
    {
        Press(rows.GetChild(row).GetChild(8).gameObject);
    }

    static void Minus(Transform rows, int row)
    {
        Press(rows.GetChild(row).GetChild(5).gameObject);
    }

    [Fact]
    public void PointBuyCostsGrowAwayFromTen()
    {
        UIController ui = ST.uiController;
        Transform rows = OpenCreation();
        // STR down to the floor of 3 refunds 1+1+2+2+3+3+4 = 16 points.
        for (int i = 0; i < 10; i++)
        {
            Minus(rows, 2);
        }
        Assert.Equal(3f, ui.tempSTR);
        Assert.Equal(40f, ui.statPoints);
        // AGI up: 10→21 costs 36; 21→22 would cost 6 of the 4 left.
        for (int i = 0; i < 15; i++)
        {
            Plus(rows, 3);
        }
        Assert.Equal(21f, ui.tempAGI);
        Assert.Equal(4f, ui.statPoints);
        Assert.Equal("21", rows.GetChild(3).GetChild(7).GetComponent<UnityEngine.UI.Text>().text);
        // MND 10→13 spends the last 4; no points, no more raises.
        for (int i = 0; i < 4; i++)
        {
            Plus(rows, 4);
        }
        Assert.Equal(13f, ui.tempMND);
        Assert.Equal(0f, ui.statPoints);
        // Reset gives the points back; the points spread at random spend them all again.
        Press(rows.Find("ResetButton").gameObject);
        Assert.Equal(24f, ui.statPoints);
        Assert.Equal(new float[] { 10, 10, 10 }, new[] { ui.tempSTR, ui.tempAGI, ui.tempMND });
        Press(rows.Find("DistributeButton").gameObject);
        Assert.Equal(0f, ui.statPoints);
    }

    [Fact]
    public void RandomCharacterRollsThreeD6UntilSeventyAndPicksAllowedChoices()
    {
        UIController ui = ST.uiController;
        Database database = ST.database;
        OpenCreation();
        Random.InitState(3);
        Press(database.randomizeButton.gameObject);
        float[] stats = { ui.tempSTR, ui.tempAGI, ui.tempMND, ui.tempSPI, ui.tempRES, ui.tempSPD };
        Assert.All(stats, s => Assert.InRange(s, 3f, 18f));
        Assert.True(stats[0] + stats[1] + stats[2] + stats[3] + stats[4] + stats[5] >= 70);
        Assert.Equal(0f, ui.statPoints);
        // The only trait a new human hero may take ("Mighty" needs STR 14, the others are for
        // animals or locked by a monster), and two different starting abilities.
        Assert.Equal("Strong", database.startingTraitSelected.actualName);
        Assert.NotEqual(database.startingAbilitiesSelected[0].skillName, database.startingAbilitiesSelected[1].skillName);
        Assert.Contains(database.startingAbilitiesSelected[1].skillName, GameScene.StartingAbilities);
        Assert.True(database.acceptButton.interactable);
        // The screen's close button leaves it and drops the abilities.
        Press(ST.uiController.characterCreationUI.transform.Find("CloseButton").gameObject);
        Assert.False(ST.uiController.characterCreationUI.activeSelf);
        Assert.Null(database.startingAbilitiesSelected[0]);
        Assert.False(database.acceptButton.interactable);
    }

    [Fact]
    public void AcceptNeedsBothAbilitiesATraitAndNoPointsLeft()
    {
        UIController ui = ST.uiController;
        Database database = ST.database;
        Transform rows = OpenCreation();
        // The picture's frame switches the hero's look and its own tint.
        Image picture = database.chooseCharImage;
        picture.transform.parent.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, database.charSexIndex);
        Assert.Same(database.charImages[1], picture.sprite);
        Assert.Equal(new Color(0.45f, 0.65f, 0.6f, 1), picture.transform.parent.GetComponent<Image>().color);
        for (int i = 0; ui.statPoints > 0 && i < 100; i++)
        {
            Plus(rows, 2 + i % 6);
        }
        // Points spent and a trait (the trait slot opens the list, a row picks, Select takes it),
        // but both ability slots still empty.
        Press(database.selectTraitButton.gameObject);
        Press(GameScene.Choice("Trait_Strong"));
        Press(database.selectTraitButton2.gameObject);
        Assert.Equal("Strong", database.selectTraitButton.transform.GetChild(2).GetComponent<Text>().text);
        Assert.False(database.acceptButton.interactable);
        // The abilities slot opens the starting abilities; a row picks, a Select button fills its
        // slot; the list's back button closes it and checks the choices.
        Press(database.selectAbilitiesButton.gameObject);
        for (int i = 0; i < 2; i++)
        {
            Press(GameScene.Choice("NewAbility_" + GameScene.StartingAbilities[i]));
            Press(database.selectAbilityButtons[i]);
        }
        Assert.Equal(new[] { "Strike", "Volley" }, database.startingAbilitiesSelected.ConvertAll(a => a.skillName));
        Assert.Equal("Volley", database.selectAbilitiesButton.transform.GetChild(5).GetComponent<Text>().text);
        Press(database.abilityBackButton.gameObject);
        Assert.False(ui.skillSelectionMenu.activeSelf);
        Assert.True(database.acceptButton.interactable);
        Minus(rows, 2);
        Assert.False(database.acceptButton.interactable);
        // Reset empties the choices: the new game is refused.
        Press(rows.Find("ResetButton").gameObject);
        database.NewGame();
        Assert.False(database.acceptButton.interactable);
        Assert.Empty(ST.partyController.partyMembers);
    }
}
