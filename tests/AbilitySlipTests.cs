using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Job 36: abilities and spells from a quick slot, on the Wanderer (Lannon) facing a giant rat.
public abstract class QuickSlotAbilityTest : CombatTest
{
    // The battle, at Lannon's turn: he stands at (-1, 1), the rat (100 hit points) at x.
    protected static CombatController Face(float ratX)
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        lannon.transform.position = lannon.pos = new Vector3(-1, 1, -1);
        Rat.transform.position = Rat.GetComponent<CombatController>().pos = new Vector3(ratX, 1, -1);
        Stats(Rat).hitPoints = Stats(Rat).totalHitPoints = 100;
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
    public void VoidBurstAndIcyGripChargeTheirManaOnce()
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
    }
}
