using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Abilities and spells from a quick slot, on the Wanderer (Lannon) facing a giant rat.
public abstract class QuickSlotAbilityTest : CombatTest
{
    // A battle of a tough Lannon against tough rats (100 hit points each), at Lannon's turn.
    protected static CombatController Battle(params string[] rats)
    {
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>().hitPointBase = 100;
        EntityStats lannon = ST.partyController.allCharacterStats[0];
        lannon.hitPointBase = lannon.hitPoints = 100;
        Assert.True(GameScene.StartBattle(rats));
        return TurnOf("Lannon");
    }

    // Lannon stands at (-1, 1), the rat at (x, 1).
    protected static CombatController Face(float ratX)
    {
        CombatController lannon = Battle(Placeholders.Rat);
        lannon.transform.position = lannon.pos = new Vector3(-1, 1, -1);
        Rat.transform.position = Rat.GetComponent<CombatController>().pos = new Vector3(ratX, 1, -1);
        return lannon;
    }

    protected static GameObject Rat
    {
        get { return Cycler.enemiesList[0]; }
    }

    // The player learnt it, put it in the third quick slot and presses 3.
    protected static void Use(CombatController hero, AbilityBase ability = null, SpellBase spell = null)
    {
        string name = ability != null ? ability.skillName : spell.skillName;
        if (ability != null)
        {
            ability.iAmAbility = true;
            hero.entityStats.skillsHolder.myAbilities.Add(ability);
        }
        else
        {
            spell.inSpellBook = true;
            hero.entityStats.skillsHolder.mySpells.Add(spell);
        }
        hero.entityStats.myQuickChoices[2] = name;
        Press(KeyCode.Alpha3);
    }

    // A held click on the target, released over it (an aimed ability or spell).
    protected static void Aim(GameObject target)
    {
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(target.transform.position);
        target.GetComponent<CombatController>().OnMouseDown();
        EngineLoop.RunFrames(2);
        EngineInput.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        EngineInput.SetMouseButton(0, false);
        EngineLoop.RunFrames(3);
    }

    protected static StatChange Effect(GameObject target, string title)
    {
        return Stats(target).statChange.Find(s => s != null && s.SB.statChangeTitle == title);
    }
}

public class DebuffAbilityTests : QuickSlotAbilityTest
{
    [Fact]
    public void BelchRepelAndHamstringLowerTheRatsDefenceMindAndSpeed()
    {
        CombatController lannon = Face(0);
        EntityStats rat = Stats(Rat);
        rat.resistPhysical = rat.willpower = -1000;
        rat.dodge = 0;
        float defence = rat.defense, mind = rat.totalMND, speed = rat.totalSPD;
        // Belch (level 1): the rat beside Lannon loses 2 defence.
        Use(lannon, new AbilityBase { skillName = "Belch", skill_Lvl = 1, cappedLevel = 10 });
        EngineLoop.RunFrames(30);
        Assert.Equal(-2, Effect(Rat, "Belch").SB.modDefense);
        Assert.Equal(defence - 2, rat.defense);
        // Repel (level 2): the rat is pushed off and its mind drops by 2.
        Use(lannon, new AbilityBase { skillName = "Repel", skill_Lvl = 2, cappedLevel = 10 });
        Aim(Rat);
        EngineLoop.RunFrames(150);
        Assert.Equal(-2, Effect(Rat, "Repel").SB.modMND);
        Assert.Equal(mind - 2, rat.totalMND);
        // Hamstring (level 1) with a slashing weapon: Lannon walks up, strikes, and its speed drops by 4.
        lannon.weaponIB.m_DamageType = ItemBase.DamageType.Slashing;
        Use(lannon, new AbilityBase { skillName = "Hamstring", skill_Lvl = 1, cappedLevel = 10 });
        Rat.GetComponent<CombatController>().OnMouseDown();
        Assert.True(EngineLoop.RunUntil(() => !lannon.isMoving, 300));
        EngineLoop.RunFrames(2);
        Rat.GetComponent<CombatController>().OnMouseDown();
        EngineLoop.RunFrames(60);
        Assert.Equal(-4, Effect(Rat, "Hamstring").SB.modSPD);
        Assert.Equal(speed - 4, rat.totalSPD);
    }
}

public class AbilityManaTests : QuickSlotAbilityTest
{
    [Fact]
    public void VoidBurstIcyGripAndRemnantChargeTheirOwnManaOnce()
    {
        CombatController lannon = Face(1);
        EntityStats stats = lannon.entityStats;
        // Void Burst (cost 1) on the rat; it ends Lannon's turn.
        float mana = stats.totalManaPoints;
        Use(lannon, new AbilityBase { skillName = "VoidBurst", skill_Lvl = 1, cappedLevel = 10, skill_Cost = 1 });
        Aim(Rat);
        Assert.True(GameScene.NextHeroTurn());
        Assert.Equal(mana - 1, stats.totalManaPoints);
        // Icy Grip (a spell, cost 1) on his next turn.
        TurnOf("Lannon");
        mana = stats.totalManaPoints;
        Stats(Rat).cannotBeChilled = true;
        Use(lannon, spell: new SpellBase { skillName = "IcyGrip", skill_Lvl = 1, cappedLevel = 10, skill_Cost = 1, maxRange = 9, iceDmg = 2, m_MagicType = SpellBase.MagicType.Destruction });
        Aim(Rat);
        Assert.True(GameScene.NextHeroTurn());
        Assert.Equal(mana - 1, stats.totalManaPoints);
        // Remnant (cost 2, and Lannon knows no Release) raises an undead at his side: its own cost
        // is paid and its own mastery grows.
        TurnOf("Lannon");
        mana = stats.totalManaPoints;
        AbilityBase remnant = new AbilityBase { skillName = "Remnant", skill_Lvl = 1, cappedLevel = 10, skill_Cost = 2 };
        Use(lannon, remnant);
        Assert.True(GameScene.NextHeroTurn());
        Assert.Single(Cycler.tempHeroesList);
        Assert.Equal(mana - 2, stats.totalManaPoints);
        Assert.True(remnant.mastery > 0);
    }
}

public class AbilityDamageTests : QuickSlotAbilityTest
{
    // The rat's wound from a strike on Lannon's turn: Lannon at (-1, 1), the rats beside him at
    // (0, 1) and (0, 0), taking no physical damage unless told (only a flat bonus wounds them).
    static float Wound(GameObject rat, System.Action strike, float resistPhysical = 100)
    {
        CombatController lannon = TurnOf("Lannon");
        lannon.transform.position = lannon.pos = new Vector3(-1, 1, -1);
        for (int i = 0; i < 2; i++)
        {
            GameObject each = Cycler.enemiesList[i];
            each.transform.position = each.GetComponent<CombatController>().pos = new Vector3(0, 1 - i, -1);
            Stats(each).dodge = Stats(each).defense = 0;
            Stats(each).resistPhysicalDamage = resistPhysical;
        }
        float hp = Stats(rat).totalHitPoints;
        strike();
        Assert.True(GameScene.NextHeroTurn());
        return hp - Stats(rat).totalHitPoints;
    }

    [Fact]
    public void KnockbackSplitShotAndShieldBashAddTheirBonusesToTheBlow()
    {
        CombatController lannon = Battle(Placeholders.Rat, Placeholders.Rat);
        GameObject rat = Cycler.enemiesList[0], other = Cycler.enemiesList[1];
        // Knockback with a damage mod of 5.
        Assert.Equal(5, Wound(rat, () =>
        {
            Use(lannon, new AbilityBase { skillName = "Knockback", skill_Lvl = 1, cappedLevel = 10, dmgMod = 5 });
            rat.GetComponent<CombatController>().OnMouseDown();
        }));
        // Split Shot at level 3: +2 to each of the two rats it strikes.
        float otherHp = Stats(other).totalHitPoints;
        Assert.Equal(2, Wound(rat, () =>
        {
            Use(lannon, new AbilityBase { skillName = "SplitShot", skill_Lvl = 3, cappedLevel = 10 });
            Aim(rat);
        }));
        Assert.Equal(otherHp - 2, Stats(other).totalHitPoints);
        // Shield Bash (damage mod 5) with a buckler at STR 50, on a rat that takes physical damage:
        // the bash's tenth of the strength, 5 (+1 for standing still), the strength share of
        // those 6 (6 x 50/10) and the 5 (bare hands would give 2 + 2 x 5).
        GameObject buckler = Object.Instantiate(Placeholders.Item("Prefabs/Items/Shield/buckler_1-1", new ItemBase { prefabName = "buckler_1-1", m_ItemType = ItemBase.ItemType.Shield, m_DamageType = ItemBase.DamageType.Blunt }));
        buckler.SetActive(false);
        Assert.Equal(6 + 30 + 5, Wound(rat, () =>
        {
            lannon.entityStats._ItemShield = buckler;
            lannon.shieldController = buckler.GetComponent<ShieldController>();
            lannon.entityStats.totalSTR = 50;
            Use(lannon, new AbilityBase { skillName = "ShieldBash", skill_Lvl = 1, cappedLevel = 10, dmgMod = 5 });
            Aim(rat);
        }, 0));
    }

    [Fact(Timeout = 30000)]
    public async Task SeekingMissileEndsTheCastWhenItsRatsDieDuringTheWindUp()
    {
        CombatController lannon = Battle(Placeholders.Rat, Placeholders.Rat);
        await Task.Run(() =>
        {
            // Seeking Missile (on Magic Missile's level) flies at both rats; they die while
            // Lannon winds up, so no missile is left to fire and his turn ends.
            lannon.entityStats.skillsHolder.mySpells.Add(new SpellBase { skillName = "MagicMissile", skill_Lvl = 1, cappedLevel = 10, maxRange = 9, magicDmg = 2, m_MagicType = SpellBase.MagicType.Destruction });
            Use(lannon, spell: new SpellBase { skillName = "SeekingMissile", skill_Lvl = 1, cappedLevel = 10, maxRange = 9, magicDmg = 2, m_MagicType = SpellBase.MagicType.Destruction });
            foreach (GameObject rat in Cycler.enemiesList)
            {
                rat.GetComponent<CombatController>().isDead = true;
            }
            Assert.True(EngineLoop.RunUntil(() => !Cycler.castingSpell, 300));
        });
    }

    [Fact]
    public void HamstringAddsItsBonusToItsOwnBlow()
    {
        CombatController lannon = Battle(Placeholders.Rat, Placeholders.Rat);
        GameObject rat = Cycler.enemiesList[0];
        // Hamstring with a damage mod of 5, on the rat beside Lannon.
        Assert.Equal(5, Wound(rat, () =>
        {
            Use(lannon, new AbilityBase { skillName = "Hamstring", skill_Lvl = 1, cappedLevel = 10, dmgMod = 5 });
            rat.GetComponent<CombatController>().OnMouseDown();
        }));
    }
}

public class PushSpellTests : QuickSlotAbilityTest
{
    [Fact]
    public void WallOfForcePushesTheRatOnlyWhenItFailsToResist()
    {
        CombatController lannon = Face(0);
        // The rat beside Lannon resists (its push roll fails) and stays; then it doesn't, and the
        // wall drives it right up to the arena's edge.
        foreach (float resist in new float[] { 1000, -1000 })
        {
            TurnOf("Lannon");
            lannon.transform.position = lannon.pos = new Vector3(-1, 1, -1);
            Rat.transform.position = Rat.GetComponent<CombatController>().pos = new Vector3(0, 1, -1);
            Stats(Rat).resistPhysical = resist;
            Use(lannon, spell: new SpellBase { skillName = "WallOfForce", skill_Lvl = 1, cappedLevel = 10, maxRange = 9, magicDmg = 2, m_MagicType = SpellBase.MagicType.Destruction });
            Aim(Rat);
            EngineLoop.RunFrames(120);
            Assert.Equal(resist > 0 ? 0 : 7, Rat.transform.position.x);
        }
    }
}
