using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Browse monster lore, the bestiary (UIController, GenerateMonsterRoster, FeatController).
public class LoreTests : GameTest
{
    public LoreTests()
    {
        Assert.True(GameScene.StartNewGame());
    }

    // A trait as far as the party has learned it (1 and up: learned).
    static TraitBase Known(string identifier, string name, int goodOrBad, float amount)
    {
        return new TraitBase { assignmentIdentifier = identifier, actualName = name, displayName = name, goodOrBad = goodOrBad, amountKnown = amount, traitInfo = name + " info", traitDetail = name + " detail" };
    }

    // What fights with giant rats taught: three killed, their health seen, a Vermin strength
    // learned and a weakness half learned, the rats' gnawing as far as given.
    static void MetRats(float gnawing)
    {
        Database database = ST.database;
        MonsterBase rats = new MonsterBase { monsterName = Placeholders.Rat, monsterLvl = 1, kills = 3, knowHP = true };
        TraitBase gnaws = new TraitBase();
        database.MatchTrait(gnaws, database.traitHolder.speciesTraits[0]);
        gnaws.amountKnown = gnawing;
        rats.monsterTraits.Add(gnaws);
        database._knownMonsters.Add(rats);
        database._knownMonsterTypes.Add(Known("Vermin", "Scurrying", 1, 999));
        database._knownMonsterTypes.Add(Known("Vermin", "Flimsy", 0, 0.5f));
    }

    static List<Transform> Lines()
    {
        List<Transform> lines = new List<Transform>();
        foreach (Transform line in ST.uiController.monsterLoreDisplay.transform)
        {
            lines.Add(line);
        }
        return lines.FindAll(line => line.GetSiblingIndex() > 0);
    }

    static string Box(GameObject box)
    {
        return box.GetComponent<Text>().text;
    }

    [Fact]
    public void BestiaryShowsWhatThePartyKnows()
    {
        MetRats(999);
        UIController ui = ST.uiController;
        // The Lore menu's "Monsters" entry.
        ui.loreDropdown.value = 0;
        ui.LoreOption();
        EngineLoop.RunFrames(1);

        Assert.Equal("Giant Rat", Box(ui.enemyNameBox));
        Assert.Equal("Vermin", Box(ui.enemyTypeBox));
        Assert.Equal("6", Box(ui.enemyHPBox));
        Assert.Equal("???", Box(ui.enemyMPBox));
        Assert.Equal("3", Box(ui.enemyKillsBox));
        Assert.Equal("1 / 1", Box(ui.monsterCountBox));
        Assert.Equal("2 Damage", Box(ui.loreBonusBox));
        List<Transform> lines = Lines();
        Assert.Contains(lines, line => line.GetComponent<Text>() != null && line.GetComponent<Text>().text.Contains("Scurrying info"));
        Transform gnawing = lines.Find(line => line.name.EndsWith("/Gnawing"));
        Assert.Equal(0.5f, lines.Find(line => line.name == "Flimsy").GetComponent<Slider>().value);

        // Pressing a learned line shows its details.
        gnawing.GetComponent<Button>().onClick.Invoke();
        Assert.Contains("Gnaws through leather.", ui.skillDetailText.text);
        Assert.True(ui.skillDetailPanel.activeSelf);

        // A second monster met: the page's arrows step to it and back; its list button lists the
        // monsters drawn (the rat's picture) and the rat's choice shows the rat's page again; the
        // back button closes the bestiary.
        ST.database._knownMonsters.Add(new MonsterBase { monsterName = "crypt_spider_1-1", monsterLvl = 1, kills = 1 });
        Transform page = ui.monsterStatisticsUIElements[0].transform.GetChild(0);
        Press(page.Find("NextMonster").gameObject);
        Assert.Equal("2 / 2", Box(ui.monsterCountBox));
        Press(page.Find("PreviousMonster").gameObject);
        Assert.Equal(new[] { "Giant Rat", "1 / 2" }, new[] { Box(ui.enemyNameBox), Box(ui.monsterCountBox) });
        Press(page.Find("NextMonster").gameObject);
        Press(page.Find("AllMonsters").gameObject);
        Assert.False(page.gameObject.activeSelf);
        Transform rat = ui.charSelectMenu.transform.GetChild(4);
        Assert.Equal("temp/Monster/" + Placeholders.Rat, rat.GetChild(0).name);
        Press(rat.gameObject);
        Assert.False(ui.charSelectMenu.activeSelf);
        Assert.Equal(new[] { "Giant Rat", "1 / 2" }, new[] { Box(ui.enemyNameBox), Box(ui.monsterCountBox) });
        Press(ui.monsterStatisticsUIElements[0].transform.Find("MonsterLoreBack").gameObject);
        Assert.False(ui.monsterStatisticsUIElements[0].activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TwoWonFightsTeachTheRatsHealthAndSomeOfItsTraits()
    {
        // Rats of one hit point, felled by the heroes' blows; the loot taken, the party goes on.
        // The rolls are fixed: a rat that fells the dog first leaves Lannon's lore unshared.
        Random.InitState(0);
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>().hitPointBase = 1;
        for (int fight = 0; fight < 2; fight++)
        {
            Assert.True(GameScene.StartBattle(Placeholders.Rat));
            do
            {
                SceneController.sceneController.combatCycler.enemiesList[0].GetComponent<CombatController>().OnMouseDown();
            }
            while (GameScene.NextHeroTurn());
            Assert.True(EngineLoop.RunUntil(() => ST.uiController.combatResolutionUIElements[0].activeSelf, 600));
            ST.uiController.TakeAllItems();
            ST.uiController.combatContinue.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => !SceneController.sceneController.inCombat && ST.player.activeSelf, 600));
        }
        // The first fight makes the entry, the second teaches: MonsterLore 1 helped by MND (13 and
        // the dog's 6 both give 1), shared 1 + 1 = 2, over the rat's level 1 and 10: 0.2 a roll, two
        // rolls a trait for a rat of level 5 or less; a kind's and a body's line an eighth of one.
        UIController ui = ST.uiController;
        ui.loreDropdown.value = 0;
        ui.LoreOption();
        EngineLoop.RunFrames(1);
        Assert.Equal("1", Box(ui.enemyHPBox));
        List<Transform> lines = Lines();
        Assert.Equal(0.4f, lines.Find(line => line.name == "Gnawing").GetComponent<Slider>().value, 3);
        Assert.Equal(0.025f, lines.Find(line => line.name == "Teeming").GetComponent<Slider>().value, 3);
        Assert.Equal(0.025f, lines.Find(line => line.name == "Flesh and Blood").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void KnowledgeLevelsAndFilters()
    {
        MetRats(0.4f);
        GenerateMonsterRoster roster = ST.generateMonsterRoster;
        Assert.False(roster.GetSpeciesKnown(Placeholders.Rat));
        Assert.True(roster.GetSpeciesKnown("unmet_beast_1-1"));
        Assert.Equal(1, roster.GetLoreBonus(Placeholders.Rat, "Vermin", "None", "Basic"));

        UIController ui = ST.uiController;
        ui.ToggleMonsterStatistics();
        // Only the species' lines (its filter box pressed, "all" pressed off): the Vermin and
        // body lines go.
        ui.showMonsterAllCheckBox.transform.parent.GetComponent<Button>().onClick.Invoke();
        ui.showMonsterSpeciesCheckBox.transform.parent.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(1);
        List<Transform> lines = Lines();
        Assert.Equal(0.4f, lines.Find(line => line.name == "Gnawing").GetComponent<Slider>().value, 3);
        Assert.NotNull(lines.Find(line => line.name == "Skittish"));
        Assert.Null(lines.Find(line => line.name == "Flimsy"));
        Assert.DoesNotContain(lines, line => line.GetComponent<Text>() != null && line.GetComponent<Text>().text.Contains("Scurrying"));
        // The monster spawned to read its stats is gone again.
        Assert.True(ui.newMonster == null);
    }
}
