using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Spells and abilities of the second half of the combat abilities, cast by Lannon from a
// quick slot on his turn against giant rats.
public abstract class CastingTest : CombatTest
{
    // The player put the ability or spell in the third quick slot, pressed it and clicked the
    // target.
    protected static void Cast(string name, Vector3 at)
    {
        Cycler.currentEntityStats.myQuickChoices[2] = name;
        Press(KeyCode.Alpha3);
        Assert.Equal(name, Cycler.activeAbilityName);
        WorldClick.On(at);
        EngineLoop.RunFrames(150);
    }

    // A spell as its designer filled it in: level, school, reach 8, cost 1.
    protected static SpellBase Learn(string name, SpellBase.MagicType school, int level)
    {
        SpellBase spell = Placeholders.Data(new SpellBase { iAmSpell = true, skillName = name, skill_Text = name, skill_Lvl = level, cappedLevel = 10, magicMult = 3, maxRange = 8, m_MagicType = school, skill_Cost = 1, spellTier = 1 });
        Cycler.currentEntityStats.skillsHolder.mySpells.Add(spell);
        return spell;
    }

    protected static AbilityBase LearnAbility(AbilityBase ability)
    {
        ability.iAmAbility = true;
        ability.skill_Text = ability.skillName;
        ability.cappedLevel = 10;
        Cycler.currentEntityStats.skillsHolder.myAbilities.Add(Placeholders.Data(ability));
        return ability;
    }

    protected static void Pools(GameObject fighter, float hp, float mp)
    {
        Stats(fighter).hitPoints = Stats(fighter).totalHitPoints = hp;
        Stats(fighter).manaPoints = Stats(fighter).totalManaPoints = mp;
    }
}

public class ManaSpellTests : CastingTest
{
    [Fact]
    public void ManaSiphonBurnsEachRatFromItsOwnAmount()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // 10 mana a target at level 1; the first rat nearby has only 4.
        LearnAbility(new AbilityBase { skillName = "ManaSiphon", skill_Lvl = 1, magicDmg = 10, magicMult = 0.5f });
        GameObject poor = Cycler.enemiesList[0], rich = Cycler.enemiesList[1];
        poor.transform.position = lannon.transform.position + Vector3.right;
        rich.transform.position = lannon.transform.position + 2 * Vector3.right;
        Pools(poor, 100, 4);
        Pools(rich, 100, 30);
        Cast("ManaSiphon", poor.transform.position);
        // Each burns up to 10 and takes it as damage (the poor rat's 4 left the rich one burning 4).
        Assert.Equal(new[] { 0f, 96f }, new[] { Stats(poor).totalManaPoints, Stats(poor).totalHitPoints });
        Assert.Equal(new[] { 20f, 90f }, new[] { Stats(rich).totalManaPoints, Stats(rich).totalHitPoints });
    }

    [Fact]
    public void ManaSiphonBurnsARatWithAnEmptyEntryAmongItsEffects()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        LearnAbility(new AbilityBase { skillName = "ManaSiphon", skill_Lvl = 1, magicDmg = 10, magicMult = 0.5f });
        GameObject rat = Cycler.enemiesList[0];
        rat.transform.position = lannon.transform.position + Vector3.right;
        Pools(rat, 100, 30);
        // An effect gone from the rat left an empty entry in its list of effects.
        Stats(rat).statChange.Add(null);
        Cast("ManaSiphon", rat.transform.position);
        // Its 10 mana burn comes off its mana (the burn used to stop at the empty entry).
        Assert.Equal(new[] { 20f, 90f }, new[] { Stats(rat).totalManaPoints, Stats(rat).totalHitPoints });
    }

    [Fact]
    public void FeedbackDrainsNoMoreThanTheRatHas()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // Level 5: a quarter of the rat's mana plus 4 × 3, capped by what the rat has (4).
        Learn("Feedback", SpellBase.MagicType.Destruction, 5);
        lannon.entityStats.manaPoints = lannon.entityStats.totalManaPoints = 50;
        GameObject rat = Cycler.enemiesList[0];
        Pools(rat, 100, 4);
        Cast("Feedback", rat.transform.position);
        // It was capped by Lannon's 50 instead: 13 damage.
        Assert.Equal(new[] { 96f, 0f }, new[] { Stats(rat).totalHitPoints, Stats(rat).totalManaPoints });
    }
}

public class SpellRecordTests : CastingTest
{
    [Fact]
    public void AnalyzeRecordsTheRatOnce()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        TurnOf("Lannon");
        // A bat and a spider were analysed earlier in the battle.
        Learn("Analyze", SpellBase.MagicType.Binding, 3);
        Cycler.analyzedMonsters.AddRange(new[] { "cave_bat_1-1/2", "cave_spider_1-1/2" });
        Cast("Analyze", Cycler.enemiesList[0].transform.position);
        // One record of the rat at level 3 (there was one for each earlier record).
        Assert.Equal(new[] { "cave_bat_1-1/2", "cave_spider_1-1/2", Placeholders.Rat + "/3" }, Cycler.analyzedMonsters);
    }

    [Fact]
    public void ExorciseStrikesAnUndeadRatForItsHealthAndKeepsItsHolyDamage()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        TurnOf("Lannon");
        SpellBase exorcise = Learn("Exorcise", SpellBase.MagicType.Protection, 1);
        exorcise.holyDmg = 5;
        GameObject rat = Cycler.enemiesList[0];
        rat.GetComponent<FeatController>().m_CreatureType = FeatController.CreatureType.Undead;
        Cast("Exorcise", rat.transform.position);
        // The rat is gone; the spell's holy damage stays 5 (it kept the rat's maximum health).
        Assert.True(rat.GetComponent<CombatController>().isDead);
        Assert.Equal(5, exorcise.holyDmg);
    }

    [Fact]
    public void DestabilizeABigSummonResistsByItsHealthPercentage()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        Learn("Destabilize", SpellBase.MagicType.Summoning, 1);
        // A summoned rat of 150 hit points, unhurt: it resists at 100 (it was 1, always won over).
        GameObject rat = Cycler.enemiesList[0];
        rat.GetComponent<CombatController>().summoned = true;
        Stats(rat).totalMaxHP = 150;
        Pools(rat, 150, 0);
        Random.InitState(0);
        Cast("Destabilize", rat.transform.position);
        Assert.NotEqual(lannon, rat.GetComponent<CombatController>().summoner);
        Assert.False(rat.GetComponent<CombatController>().fullAuto);
    }

    [Fact]
    public void DestabilizeStrikesTheSummonedRatAtItsCentreOnce()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        TurnOf("Lannon");
        Learn("Destabilize", SpellBase.MagicType.Summoning, 1);
        GameObject rat = Cycler.enemiesList[0];
        rat.GetComponent<CombatController>().summoned = true;
        Random.InitState(0);
        Cast("Destabilize", rat.transform.position);
        // One full-strength blow on the rat (it was struck twice).
        Assert.Single(rat.GetComponent<CombatController>().usedAgainstMe);
        Assert.Single(ST.messageQueuer.logBook, line => line.StartsWith("Wanderer cast Destabilize on Giant Rat"));
    }
}

public class SunSpellTests : CastingTest
{
    [Fact]
    public void SunNovaBurnsHotterWhileTheSunDialIsUp()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        // Sun Nova at level 5 with 10 fire: while the sun is up it adds (5 - 1) / 2 = 2. At
        // midnight a nova of 12 wounds the rat as the nova of 10 does at noon, seed for seed.
        SpellBase nova = Learn("SunNova", SpellBase.MagicType.Destruction, 5);
        // Learned, so that the quick slot offers it again on Lannon's next turn.
        nova.isLearned = true;
        float[] wounds = new float[2];
        for (int i = 0; i < 2; i++)
        {
            TurnOf("Lannon");
            ST.dayNightController.currentTimeOfDay = i == 0 ? 0f : 0.5f;
            nova.fireDmg = i == 0 ? 12 : 10;
            Pools(rat, 1000, 0);
            EngineLoop.RunFrames(2);
            Random.InitState(3);
            Cast("SunNova", rat.transform.position);
            EngineLoop.RunUntil(() => Cycler.currentEntity != lannon.gameObject, 600);
            wounds[i] = 1000 - Stats(rat).totalHitPoints;
        }
        Assert.Equal(wounds[0], wounds[1]);
    }
}

public class SplitShotTests : CastingTest
{
    [Fact]
    public void SplitShotAgainstALoneRatLeavesLannonFreeToStrike()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        TurnOf("Lannon");
        LearnAbility(new AbilityBase { skillName = "SplitShot", skill_Lvl = 1 });
        Cycler.currentEntityStats.myQuickChoices[2] = "SplitShot";
        Press(KeyCode.Alpha3);
        // No second rat: the shot is called off, and a click on the rat attacks it.
        Assert.Equal("", Cycler.activeAbilityName);
        GameObject rat = Cycler.enemiesList[0];
        float hp = Stats(rat).totalHitPoints;
        rat.GetComponent<CombatController>().OnMouseDown();
        GameScene.NextHeroTurn();
        Assert.NotEqual(hp, Stats(rat).totalHitPoints);
    }
}

public class SummonTests : CastingTest
{
    [Fact]
    public void SummonDistractionCallsUpEachCritterNextToTheOneBefore()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // Level 9: three critters, the first on the tile clicked two to Lannon's right.
        Learn("SummonDistraction", SpellBase.MagicType.Summoning, 9);
        Vector3 at = lannon.transform.position + 2 * Vector3.right;
        Random.InitState(1);
        Cast("SummonDistraction", at);
        List<GameObject> critters = Cycler.heroesList.FindAll(h => h.GetComponent<CombatController>().heroSummoned);
        Assert.Equal(3, critters.Count);
        Assert.Equal(at, critters[0].transform.position);
        // (They stood on random tiles of the two rings round the click.)
        for (int i = 1; i < critters.Count; i++)
        {
            Vector3 step = critters[i].transform.position - critters[i - 1].transform.position;
            Assert.Equal(1, Mathf.Max(Mathf.Abs(step.x), Mathf.Abs(step.y)));
        }
    }
}

public class MonsterSpellTests : CastingTest
{
    [Fact]
    public void ARatBindsTheDogWhenTheNearerLannonIsAlreadyRooted()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // The rat's one action: Bonds of Zakerunda on the nearest hero; Lannon is rooted already.
        EntityStats rat = Stats(Cycler.enemiesList[0]);
        rat.potentialActions[0] = "Spell Nearest Spell BondsOfZakerunda";
        rat.freeMagic = true;
        rat.skillsHolder.mySpells.Add(Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "BondsOfZakerunda", skill_Lvl = 1, cappedLevel = 10, maxRange = 20, m_MagicType = SpellBase.MagicType.Transmutation }));
        Cycler.combatAbilities.CalculateStatChanges(1, "Rooted", "debuff_mark_1-1", "rooted", lannon.gameObject, 1, 1, 9999);
        for (int i = 0; i < 3 && GameObject.Find("chains_1-1(Clone)") == null; i++)
        {
            ST.uiController.skipTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineLoop.RunUntil(() => GameObject.Find("chains_1-1(Clone)") != null || GameScene.NextHeroTurn(1), 3000);
        }
        // The chains go to the dog (they bound Lannon again: the check looked for a "rooted" title).
        Assert.Equal("Arbo", GameObject.Find("chains_1-1(Clone)").GetComponent<LayerPositionMatcher>().myHost.name);
    }
}

public class HopTests : CastingTest
{
    [Fact]
    public void AfterARatDiesHopStillLeavesOutTheTileTheDogFledFrom()
    {
        // Turn order: Lannon, a rat, the dog, the other rat.
        Random.InitState(2);
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.allCombatController[1].gameObject;
        rat.transform.position = lannon.transform.position + Vector3.right;
        Pools(rat, 1, 0);
        rat.GetComponent<CombatController>().OnMouseDown();
        Assert.True(GameScene.NextHeroTurn());
        // The dog flees from the left edge beside Lannon.
        Cycler.currentEntity.transform.position = new Vector3(-7, 0, -1);
        lannon.transform.position = new Vector3(-6, 0, -1);
        ST.uiController.FleeProxy();
        Assert.True(GameScene.NextHeroTurn());
        LearnAbility(new AbilityBase { skillName = "Hop", skill_Lvl = 1 });
        Cycler.currentEntityStats.myQuickChoices[2] = "Hop";
        Press(KeyCode.Alpha3);
        // The tiles within two are offered but the dog's (the dead rat's place in the turn order
        // was read for the dog, which had not fled).
        List<Vector3> tiles = Cycler.combatAbilities.GetHighlightedPositions();
        Assert.Contains(new Vector3(-7, 1, -1), tiles);
        Assert.DoesNotContain(new Vector3(-7, 0, -1), tiles);
    }
}
