using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 5: create a character and start a new game.
public class CharacterCreationTests : GameTest
{
    [Fact]
    public void NewGameMakesTheWandererFromTheCreationScreen()
    {
        // New Game → creation screen, 24 points spent round the stats, trait "Strong" (+2 STR),
        // abilities Strike and Volley, Accept; Database.SetInitialData makes the party.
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

    // The creation screen with the tutorial declined; its stat rows are children 2–7.
    Transform OpenCreation()
    {
        ST.database.ShowCharacterCreationUI(false);
        ST.binaryChoiceController.NoButton();
        return ST.uiController.characterCreationUI.transform.GetChild(0).GetChild(0);
    }

    [Fact]
    public void PointBuyCostsGrowAwayFromTen()
    {
        UIController ui = ST.uiController;
        Transform rows = OpenCreation();
        // STR down to the floor of 3 refunds 1+1+2+2+3+3+4 = 16 points.
        for (int i = 0; i < 10; i++)
        {
            ui.ChangeStatAmountMinus(rows.GetChild(2).gameObject);
        }
        Assert.Equal(3f, ui.tempSTR);
        Assert.Equal(40f, ui.statPoints);
        // AGI up: 10→21 costs 36; 21→22 would cost 6 of the 4 left.
        for (int i = 0; i < 15; i++)
        {
            ui.ChangeStatAmountPlus(rows.GetChild(3).gameObject);
        }
        Assert.Equal(21f, ui.tempAGI);
        Assert.Equal(4f, ui.statPoints);
        Assert.Equal("21", rows.GetChild(3).GetChild(7).GetComponent<UnityEngine.UI.Text>().text);
        // MND 10→13 spends the last 4; no points, no more raises.
        for (int i = 0; i < 4; i++)
        {
            ui.ChangeStatAmountPlus(rows.GetChild(4).gameObject);
        }
        Assert.Equal(13f, ui.tempMND);
        Assert.Equal(0f, ui.statPoints);
        ui.ResetStatPoints();
        Assert.Equal(24f, ui.statPoints);
        Assert.Equal(new float[] { 10, 10, 10 }, new[] { ui.tempSTR, ui.tempAGI, ui.tempMND });
    }

    [Fact]
    public void RandomCharacterRollsThreeD6UntilSeventyAndPicksAllowedChoices()
    {
        UIController ui = ST.uiController;
        Database database = ST.database;
        OpenCreation();
        Random.InitState(3);
        ui.RandomizeCharacterStats();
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
        for (int i = 0; ui.statPoints > 0; i++)
        {
            ui.ChangeStatAmountPlus(rows.GetChild(2 + i % 6).gameObject);
        }
        // Points spent and a trait, but both ability slots still empty.
        database.startingTrait = Parser.GetTraitBase(database.defaultSkillsHolder.myTraits, "Strong");
        database.SelectTrait();
        Assert.False(database.acceptButton.interactable);
        for (int i = 0; i < 2; i++)
        {
            database.startingAbility = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, GameScene.StartingAbilities[i]);
            database.SelectAbility(i);
        }
        database.CheckAcceptConditions();
        Assert.True(database.acceptButton.interactable);
        ui.ChangeStatAmountMinus(rows.GetChild(2).gameObject);
        database.CheckAcceptConditions();
        Assert.False(database.acceptButton.interactable);
        // Reset empties the choices: the new game is refused.
        ui.ResetStatPoints();
        database.NewGame();
        Assert.False(database.acceptButton.interactable);
        Assert.Empty(ST.partyController.partyMembers);
    }
}
