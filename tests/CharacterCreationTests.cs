using UnityEngine;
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
        Assert.Equal("Strong", Assert.Single(hero.skillsHolder.myTraits).actualName);
        Assert.Equal(new[] { "Strike", "Volley" }, hero.myQuickChoices.GetRange(0, 2));
        Assert.Equal(new[] { "shepherds_crook_1-1", "bread_loaf_1-1", "satchel_1-1" }, ST.partyController.inventoryItems.GetRange(0, 3).ConvertAll(i => i.prefabName));
        Assert.Equal("Dog", database._heroBaseCollection[1].renamedName);
        Assert.Equal(99, ST.gameVariables.myVariables.magicWords.Count);
        Assert.Equal("Lannon", ST.gameVariables.myVariables.formationNames[5]);
        Assert.Equal(database.startPos, ST.player.transform.position);
        Assert.Equal(1f, Time.timeScale);
    }
}
