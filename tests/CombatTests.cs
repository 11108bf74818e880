using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Battles after a new game (the party: the Wanderer and the dog), against giant rats.
public abstract class CombatTest : GameTest
{
    protected CombatTest()
    {
        Random.InitState(11);
        Assert.True(GameScene.StartNewGame());
    }

    protected static CombatCycler Cycler
    {
        get { return SceneController.sceneController.combatCycler; }
    }

    protected static EntityStats Stats(GameObject fighter)
    {
        return fighter.GetComponent<EntityStats>();
    }

    // Skips heroes' turns (the skip button) until the named hero's turn waits.
    protected static CombatController TurnOf(string hero)
    {
        for (int i = 0; i < 6 && Cycler.currentEntity.name != hero; i++)
        {
            ST.uiController.skipTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(GameScene.NextHeroTurn());
        }
        Assert.Equal(hero, Cycler.currentEntity.name);
        return Cycler.currentEntityController;
    }

    protected static void Press(KeyCode key)
    {
        EngineInput.PressKey(key);
        EngineLoop.RunFrames(1);
        EngineInput.ReleaseKey(key);
        EngineLoop.RunFrames(1);
    }

    // The formation bonus to initiative: back row −3, then −1, +1, front row +3.
    protected static float FormationBonus(GameObject hero)
    {
        int index = ST.gameVariables.myVariables.formationNames.IndexOf(hero.name);
        return new[] { -3f, -1f, 1f, 3f }[index % 4];
    }
}

// Start a battle.
public class BattleStartTests : CombatTest
{
    [Fact]
    public void TheBattleFieldsThePartyAndTheRosterInInitiativeOrder()
    {
        Vector3 world = ST.player.transform.position;
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat));
        CombatCycler cycler = Cycler;
        Assert.True(SceneController.sceneController.inCombat);
        Assert.Equal(ST.partyController.partyMembers, cycler.heroesList);
        Assert.Equal(new[] { "giant_rat_1-10", "giant_rat_1-11" }, cycler.enemiesList.ConvertAll(e => e.name));
        // The level, the spot to return to, and a day that stands still.
        Assert.Equal("underground_Undermoor_Caverns_lvl1", ST.database._sceneName);
        Assert.Equal(world.x, ST.database._myVariables._playerLocationX);
        Assert.Equal(10000000, ST.dayNightController.secondsInDay);
        // Heroes stand in their formation places, the rats right of the middle.
        foreach (GameObject hero in cycler.heroesList)
        {
            Vector2Int place = ST.gameVariables.formationPositions[Stats(hero).heroBase.formationIndex];
            Assert.Equal(new Vector3(place.x, place.y, -1), hero.transform.position);
        }
        Assert.All(cycler.enemiesList, e => Assert.True(e.transform.position.x > 0));
        // Initiative: rolled ±5 round the stat, a hero's shifted by its formation row; highest first.
        List<float> order = cycler.allEntityStats.ConvertAll(s => s.rolledInitiative);
        for (int i = 1; i < order.Count; i++)
        {
            Assert.True(order[i - 1] >= order[i]);
        }
        foreach (EntityStats fighter in cycler.allEntityStats)
        {
            float bonus = fighter.isMonster ? 0 : FormationBonus(fighter.gameObject);
            Assert.InRange(fighter.rolledInitiative - bonus, fighter.initiative - 5, fighter.initiative + 5);
        }
        Assert.True(cycler.roundBegun);
    }

    [Fact]
    public void AnAmbushGivesTheMonstersElevenInitiative()
    {
        // The rat was unnoticed: the party is ambushed.
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityController>().entityState.unnoticed = true;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        Assert.True(ST.gameVariables.ambushed);
        EntityStats rat = Stats(Cycler.enemiesList[0]);
        Assert.InRange(rat.rolledInitiative, rat.initiative + 6, rat.initiative + 16);
        foreach (GameObject hero in Cycler.heroesList)
        {
            Assert.InRange(Stats(hero).rolledInitiative - FormationBonus(hero), Stats(hero).initiative - 5, Stats(hero).initiative + 5);
        }
    }

    [Fact]
    public void AMonsterPutsOnTheArmourItRolls()
    {
        Placeholders.Item("Prefabs/Items/Armor/hide_vest_1-1", new ItemBase { prefabName = "hide_vest_1-1", m_ItemType = ItemBase.ItemType.Armor, m_BodyPlacement = ItemBase.BodyPlacement.Chest, armorRating = 3 });
        EntityStats ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        ratData.armorSelection.Add("Armor/hide_vest_1-1");
        ratData.armorChance = 100;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        EntityStats rat = Stats(Cycler.enemiesList[0]);
        Assert.Equal("hide_vest_1-1", rat._ItemChest.name);
        Assert.Equal(3, rat.armorRating);
    }

    [Fact]
    public void ARatAsleepAtTheBattleThatWakesByItsOwnClockWakesByDay()
    {
        // The battle's field has no spawner; the battle begins at noon, past the rat's waking time.
        EntityController ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityController>();
        ratData.randomWakeTime = true;
        ratData.entityState.sleepingAtCombat = true;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        EntityController rat = Cycler.enemiesList[0].GetComponent<EntityController>();
        Assert.True(rat.anim.GetBool(ST.gameVariables.waking));
    }
}

// A hero's turn.
public class HeroTurnTests : CombatTest
{
    [Fact]
    public void ClickingTheRatWalksTheHeroUpAndStrikesIt()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController hero = Cycler.currentEntityController;
        GameObject rat = Cycler.enemiesList[0];
        Vector3 from = hero.transform.position;
        float hp = Stats(rat).totalHitPoints;
        rat.GetComponent<CombatController>().OnMouseDown();
        GameScene.NextHeroTurn();
        // It walked next to the rat (its moves spent), swung, and its turn passed.
        Assert.InRange(Vector2.Distance(hero.transform.position, rat.transform.position), 1f, 1.5f);
        Assert.Equal(Stats(hero.gameObject).movementRate - GF.CalculateChebyshevDistance((int)from.x, (int)hero.transform.position.x, (int)from.y, (int)hero.transform.position.y), hero.moveLimit);
        string report = ST.messageQueuer.logBook.Find(line => line.StartsWith(Stats(hero.gameObject).displayName + " attacked Giant Rat"));
        Assert.Equal(Stats(hero.gameObject).displayName + " attacked Giant Rat and hit for " + (hp - Stats(rat).totalHitPoints) + ".", report);
        Assert.NotEqual(hero, Cycler.currentEntityController);
    }

    [Fact]
    public void ClickingARatBoxedInByOthersMarksItWithAnX()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat, Placeholders.Rat));
        Assert.Equal("Lannon", Cycler.currentEntity.name);
        // The rat in the corner, its three neighbour tiles held by the other rats and the dog.
        GameObject rat = Cycler.enemiesList[0];
        GameObject[] walls = { Cycler.enemiesList[1], Cycler.enemiesList[2], ST.partyController.partyMembers[1] };
        rat.transform.position = rat.GetComponent<CombatController>().pos = new Vector3(7, 4, -1);
        for (int i = 0; i < 3; i++)
        {
            walls[i].transform.position = walls[i].GetComponent<CombatController>().pos = new Vector3(6 + i / 2, 4 - (i + 1) / 2, -1);
        }
        rat.GetComponent<CombatController>().OnMouseDown();
        // No tile beside it can be reached: it is marked with an X and given up.
        Assert.Contains(Object.FindObjectsOfType<GameObject>(), o => o.name.StartsWith("fail_highlighter") && o.transform.position == rat.transform.position);
        Assert.Contains(rat, Cycler.failedTargets);
    }

    // The rat the hero was going for falls during the hero's turn, after the turn's targets were
    // gathered; asked for a target again (as after a move that found no tile), the hero takes the
    // rat still standing, or none when that one has failed too.
    [Theory]
    [InlineData("Single", false)]
    [InlineData("Single", true)]
    [InlineData("Nearest", true)]
    [InlineData("Furthest", true)]
    [InlineData("HighMana", true)]
    public void ARatFallenMidTurnIsNoLongerTheTarget(string rule, bool otherFailed)
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat));
        Assert.Contains(Cycler.currentEntity, Cycler.heroesList);
        GameObject fallen = Cycler.enemiesList[0], standing = Cycler.enemiesList[1];
        Assert.Contains(fallen, Cycler.potentialTargets);
        Cycler.currentTarget = fallen;
        Cycler.currentEntity.GetComponent<FeatController>().myTarget = fallen;
        if (otherFailed)
        {
            Cycler.failedTargets.Add(standing);
        }
        Cycler.StartCoroutine(Cycler.combatCalculator.InitiateDeath(fallen));
        Assert.Contains(fallen, Cycler.deadEnemiesList);
        Cycler.actionList = new List<string> { "Attack " + rule + " Weapon Basic" };
        Cycler.DetermineAction();
        Cycler.SelectTarget();
        Assert.Equal(otherFailed ? null : standing, Cycler.currentTarget);
    }

    // Select on the gamepad lists the combat buttons and the turn portraits, each time afresh.
    [Fact]
    public void TheGamepadListsTheCombatButtonsAndPortraitsOnce()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        int buttons = ST.buttonLists.combatButtons.Count;
        Cycler.SetCombatButtons();
        Cycler.SetCombatButtons();
        Assert.Equal(buttons, ST.buttonLists.combatButtons.Count);
        Assert.Equal(buttons + ST.uiController.turnOrderHolder.childCount, ST.uiJoystickController.objectsList.Count);
    }
}

// Abilities in combat; the bleed it leaves.
public class AbilityTests : CombatTest
{
    [Fact]
    public void GougeFromAQuickSlotLeavesTheRatBleedingAndStrikeChargesUpToIt()
    {
        // A rat tough enough for both.
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>().hitPointBase = 100;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // The player put Gouge in the third quick slot (a melee ability, up to level 10).
        AbilityBase gouge = lannon.entityStats.skillsHolder.myAbilities.Find(a => a.skillName == "Gouge");
        gouge.usableWithMelee = true;
        gouge.cappedLevel = 10;
        lannon.entityStats.myQuickChoices[2] = "Gouge";
        GameObject rat = Cycler.enemiesList[0];
        float hp = Stats(rat).totalHitPoints;
        Press(KeyCode.Alpha3);
        Assert.Equal("Gouge", Cycler.activeAbilityName);
        // The first click walks Lannon up to the rat, the second strikes.
        rat.GetComponent<CombatController>().OnMouseDown();
        Assert.True(EngineLoop.RunUntil(() => !lannon.isMoving, 300));
        EngineLoop.RunFrames(2);
        rat.GetComponent<CombatController>().OnMouseDown();
        Assert.True(GameScene.NextHeroTurn());
        float hit = hp - Stats(rat).totalHitPoints;
        StatChange bleed = Stats(rat).statChange.Find(s => s != null && s.SB.statChangeTitle == "Bleeding");
        Assert.True(hit > 0);
        Assert.Equal(hit, bleed.SB.minDamagePerTurn);
        // On the rat's own turn the bleed takes half the last wound (a 1 ends it).
        TurnOf("Lannon");
        Assert.Equal(hp - hit - Mathf.RoundToInt(hit / 2), Stats(rat).totalHitPoints);
        Assert.DoesNotContain(bleed, Stats(rat).statChange);
        // Strike (which gave Gouge) on the rat four tiles off: Lannon charges to the tile beside it
        // and hits.
        lannon.transform.position = lannon.pos = new Vector3(-2, 0, -1);
        rat.transform.position = rat.GetComponent<CombatController>().pos = new Vector3(2, 0, -1);
        hp = Stats(rat).totalHitPoints;
        lannon.entityStats.myQuickChoices[2] = "Strike";
        Press(KeyCode.Alpha3);
        WorldClick.On(rat.transform.position);
        Assert.True(GameScene.NextHeroTurn());
        Assert.True(Stats(rat).totalHitPoints < hp);
        Assert.Equal(new Vector3(1, 0, -1), lannon.transform.position);
    }

    [Fact]
    public void AnAbilityUsedThisTurnCannotBePickedAgain()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        List<AbilityBase> abilities = lannon.entityStats.skillsHolder.myAbilities;
        AbilityBase gouge = abilities.Find(a => a.skillName == "Gouge");
        gouge.usableWithMelee = true;
        lannon.entityStats.myQuickChoices[2] = "Gouge";
        // Gouge was used once this turn: its quick slot does nothing.
        Cycler.usedAbilities.Add("Gouge");
        gouge.usedThisTurn = true;
        Press(KeyCode.Alpha3);
        Assert.Equal("", Cycler.activeAbilityName);
        // Another ability used this turn does not hold Gouge back.
        gouge.usedThisTurn = false;
        abilities[0].usedThisTurn = true;
        Press(KeyCode.Alpha3);
        Assert.Equal("Gouge", Cycler.activeAbilityName);
        // Its key again, while Gouge waits for its target, cancels the cast.
        Press(KeyCode.Alpha3);
        Assert.Equal("", Cycler.activeAbilityName);
        Assert.True(Cycler.quickSlots.activeSelf);
    }

    [Fact]
    public void AQuickSlotPastTheFilledChoicesDoesNothing()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // Three quick choices (Gouge the third); the fifth slot's key starts nothing, the third's
        // still starts Gouge.
        lannon.entityStats.myQuickChoices.RemoveRange(3, 5);
        lannon.entityStats.myQuickChoices[2] = "Gouge";
        lannon.entityStats.skillsHolder.myAbilities.Find(a => a.skillName == "Gouge").usableWithMelee = true;
        List<string> errors = new List<string>();
        Debug.logHook = (text, type) => { if (type == LogType.Exception) { errors.Add(text.ToString()); } };
        try
        {
            Press(KeyCode.Alpha5);
        }
        finally
        {
            Debug.logHook = null;
        }
        Assert.Empty(errors);
        Assert.Equal("", Cycler.activeAbilityName);
        Press(KeyCode.Alpha3);
        Assert.Equal("Gouge", Cycler.activeAbilityName);
    }

    [Fact]
    public void HealFromTheSpellsListMendsTheDogForTheWanderersMana()
    {
        // The Wanderer knows Heal (in his spell book, reaching 4 tiles, fit for the quick bar);
        // the dog is hurt; the party may call on heroes waiting outside a battle.
        EntityStats hero = ST.partyController.allCharacterStats[0];
        ST.partyController.AddSpellsToHero(0, new List<string> { "Heal" }, false);
        hero.myWornEquipmentIB[6].attributeList.Add("Heal");
        hero.skillsHolder.mySpells[0].maxRange = 4;
        hero.skillsHolder.mySpells[0].quickSlottable = true;
        EntityStats dog = ST.partyController.allCharacterStats[1];
        dog.hitPointBase = 60;
        dog.hitPoints = dog.totalHitPoints = 1;
        ST.gameVariables.myVariables.combatTeleportation = true;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        TurnOf("Lannon");
        float mana = hero.totalManaPoints;
        // The spells button lists his spells, then his abilities; Heal's button, then the dog.
        Press(ST.uiController.movementDisplay.transform.Find("SpellsButton").gameObject);
        Transform list = ST.uiController.skillAbilitySpellButtonHolder;
        Assert.Equal("0/Heal_9", list.GetChild(0).name);
        Press(list.GetChild(0).gameObject);
        WorldClick.On(dog.transform.position);
        Assert.True(GameScene.NextHeroTurn());
        // 15 at level 1, times SPI/10; 3 MP.
        Assert.Equal(1 + Mathf.RoundToInt(15 * hero.totalSPI / 10f), dog.totalHitPoints);
        Assert.Equal(mana - 3, hero.totalManaPoints);
        // The summon button opens the picker of heroes to swap in (none waits), pausing the battle.
        Press(ST.uiController.combatSummonButton.gameObject);
        Assert.True(ST.uiController.charSelectMenu.activeSelf);
        Assert.Equal("Select a Character to Swap with", ST.partyController.trainingTextTitle.text);
        Assert.Equal(0f, Time.timeScale);
    }
}

// Hits, damage and deaths (CombatCalculator), on the Wanderer's bare-handed blows.
public class HitTests : CombatTest
{
    // One blow of the current hero on the rat as MakeAnAttack deals it; the rat's wound.
    static float Blow(GameObject rat, int seed)
    {
        return Wound(rat, seed, calculator => calculator.AttemptToHit(null, false, false));
    }

    static float Wound(GameObject rat, int seed, System.Action<CombatCalculator> strike)
    {
        CombatCalculator calculator = SceneController.sceneController.combatCalculator;
        Stats(rat).hitPoints = Stats(rat).totalHitPoints = 1000;
        calculator.attackers.Clear();
        calculator.attackers.Add(Cycler.currentEntity);
        calculator.defenders.Clear();
        calculator.defenders.Add(rat);
        Random.InitState(seed);
        strike(calculator);
        return 1000 - Stats(rat).totalHitPoints;
    }

    [Fact]
    public void BlowsRollAgainstDodgeAndDamageTakesCritsResistancesAndArmour()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        EntityStats ratStats = Stats(rat);
        ratStats.defense = 0;
        // Bare hands: the strength share, 4.
        float blow = Blow(rat, 1);
        Assert.Equal(4, blow);
        // A critical doubles it; half physical resistance halves it.
        lannon.weaponIB.criticalChance = 1;
        Assert.Equal(2 * blow, Blow(rat, 1));
        lannon.weaponIB.criticalChance = 0;
        ratStats.resistPhysicalDamage = 50;
        Assert.Equal(blow / 2, Blow(rat, 1));
        // Armour blocks none of the strength share.
        ratStats.resistPhysicalDamage = 0;
        ratStats.armorRating = 2;
        Assert.Equal(blow, Blow(rat, 1));
        // A blow that cannot beat the dodge still lands on a d21 roll of 20: about 1 in 21.
        int hits = 0;
        for (int i = 0; i < 210; i++)
        {
            lannon.entityStats.toHit = 0;
            ratStats.dodge = 10000;
            hits += Blow(rat, 100 + i) > 0 ? 1 : 0;
        }
        Assert.InRange(hits, 4, 18);
    }

    [Fact]
    public void ABaneAgainstSummonedFoesDoublesOnlyBlowsOnThem()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        Stats(rat).defense = 0;
        // The Wanderer's fists deal +100% to summoned creatures.
        ItemAttributeModifier bane = lannon.entityStats.myWornEquipment[3].GetComponent<ItemHolder>().itemBase.itemAttributeModifiers[0];
        bane.modMonsterType.Add("Summoned");
        bane.modMonsterTypeMult.Add(1);
        Assert.Equal(4, Blow(rat, 1));
        rat.GetComponent<CombatController>().summoned = true;
        Assert.Equal(8, Blow(rat, 1));
    }

    [Fact]
    public void AFireStatusAndTheMoonsAddToAFireSpellWithoutAnOrb()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        SpellBase bolt = Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Firebolt", skill_Text = "Firebolt", skill_Lvl = 1, cappedLevel = 5, fireDmg = 10, singleTarget = true, m_MagicType = SpellBase.MagicType.Destruction });
        lannon.entityStats.skillsHolder.mySpells.Add(bolt);
        // No moon bonus 2.5 days in: Gammon is not north and Miala has set.
        Sky(2.5);
        List<float> plain = new List<float> { Bolt(rat, bolt, 1), Bolt(rat, bolt, 2), Bolt(rat, bolt, 3) };
        // With no moonstones, Gammon north (8 days in, Miala still set) raises a spell's fire by
        // 1.25: a bolt of 8 hits as the bolt of 10 did, seed for seed.
        Sky(8);
        bolt.fireDmg = 8;
        for (int seed = 1; seed <= 3; seed++)
        {
            Assert.Equal(plain[seed - 1], Bolt(rat, bolt, seed));
        }
        bolt.fireDmg = 10;
        Sky(2.5);
        // A status giving +5 fire damage (the Wanderer holds no orb, staff or wand).
        lannon.gameObject.AddComponent<StatChange>().SB.modFireDamage = 5;
        for (int seed = 1; seed <= 3; seed++)
        {
            Assert.InRange(Bolt(rat, bolt, seed) - plain[seed - 1], 2, 6);
        }
        // Miala risen (at the start; Gammon north as 8 days in) raises a spell's hit by 1.25: at
        // spirit 40 (the roll times 4) on a rat without magic resistance (no halved hits) or
        // defence (no points blocked at random).
        lannon.entityStats.totalSPI = 40;
        Stats(rat).resistMagic = 0;
        Stats(rat).defense = 0;
        Sky(8);
        float[] set = { Bolt(rat, bolt, 1), Bolt(rat, bolt, 2), Bolt(rat, bolt, 3) };
        Sky(0);
        for (int seed = 1; seed <= 3; seed++)
        {
            Assert.Equal(set[seed - 1] * 1.25f, Bolt(rat, bolt, seed));
        }
    }

    [Fact]
    public void AFireStatusAddsItsFireToABlowOnce()
    {
        // The Wanderer puts on chain mail from the shared inventory: he wears two items now.
        UIController ui = ST.uiController;
        GF.AddWeakItem("Armor/chain_mail_1-1");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[0]);
        ui.ToggleInventory();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.ItemInvSlot[ST.partyController.inventoryItems.FindLastIndex(i => i.prefabName == "chain_mail_1-1")]);
        ui.FetchInventoryItemStats();
        ui.EquipItem();
        ui.ToggleInventory();
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        Stats(rat).defense = 0;
        Assert.Equal(4, Blow(rat, 1));
        // A status giving +5 fire damage adds one fire roll of 2 to 6 to the strength share of 4,
        // however many items the Wanderer wears (it was rolled on 5 for each item).
        lannon.gameObject.AddComponent<StatChange>().SB.modFireDamage = 5;
        for (int seed = 1; seed <= 3; seed++)
        {
            Assert.InRange(Blow(rat, seed), 4 + 2, 4 + 6);
        }
    }

    [Fact]
    public void ASpellsLevelBonusWoundsEveryRatItStrikes()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat, Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        // No element and no armour: only the level bonus wounds, 2 + (3 - 1) × 0.5 × 2 = 4.
        SpellBase shove = Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Shove", skill_Text = "Shove", skill_Lvl = 3, cappedLevel = 5, dmgMod = 2, dmgMult = 0.5f, ignoresArmor = true, m_MagicType = SpellBase.MagicType.Destruction });
        lannon.entityStats.skillsHolder.mySpells.Add(shove);
        CombatCalculator calculator = SceneController.sceneController.combatCalculator;
        calculator.attackers.Clear();
        calculator.attackers.Add(lannon.gameObject);
        calculator.defenders.Clear();
        foreach (GameObject rat in Cycler.enemiesList)
        {
            Stats(rat).hitPoints = Stats(rat).totalHitPoints = 1000;
            Stats(rat).resistMagic = 0;
            calculator.defenders.Add(rat);
        }
        Random.InitState(1);
        calculator.AttemptMagic(new List<SpellBase> { shove }, false, "", false, 1, false, false, 0, 0);
        Assert.Equal(new[] { 996f, 996f }, Cycler.enemiesList.ConvertAll(rat => Stats(rat).totalHitPoints));
    }

    [Fact]
    public void TwoHeroesStrikingWithOneAbilityBothLand()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        AbilityBase gouge = lannon.entityStats.skillsHolder.myAbilities.Find(a => a.skillName == "Gouge");
        CombatCalculator calculator = SceneController.sceneController.combatCalculator;
        calculator.attackers.Clear();
        calculator.attackers.AddRange(ST.partyController.partyMembers);
        calculator.defenders.Clear();
        calculator.defenders.Add(Cycler.enemiesList[0]);
        Cycler.performAbCheckInCalc = true;
        calculator.AttemptAbility(new List<AbilityBase> { gouge }, false);
        Assert.Contains(ST.messageQueuer.logBook, line => line.StartsWith("Wanderer attacked Giant Rat"));
        Assert.Contains(ST.messageQueuer.logBook, line => line.StartsWith("Dog attacked Giant Rat"));
    }

    // The moons where they stand the given days into the game (the day stands still in battle).
    static void Sky(double days)
    {
        ST.dayNightController.globalTime = days;
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void ARatHardenedByFireIsStunProofOnlyAfterAFireSpell()
    {
        // The rat's trait: after taking fire damage, it can no longer be stunned.
        TraitBase hardened = new TraitBase { m_ImplimentTime = TraitBase.ImplimentTime.postDamage, invokeFunction = "DamageTypeTaken", invokeString = "Fire", secondInvokeString = "CannotBeStunned" };
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        rat.GetComponent<CombatController>().featController.allTraits.Add(hardened);
        SpellBase frost = Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Frostbolt", skill_Text = "Frostbolt", skill_Lvl = 1, cappedLevel = 5, iceDmg = 10, singleTarget = true, m_MagicType = SpellBase.MagicType.Destruction });
        SpellBase fire = Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Firebolt", skill_Text = "Firebolt", skill_Lvl = 1, cappedLevel = 5, fireDmg = 10, singleTarget = true, m_MagicType = SpellBase.MagicType.Destruction });
        lannon.entityStats.skillsHolder.mySpells.AddRange(new[] { frost, fire });
        Assert.True(Bolt(rat, frost, 1) > 0);
        Assert.False(Stats(rat).cannotBeStunned);
        Assert.True(Bolt(rat, fire, 1) > 0);
        Assert.True(Stats(rat).cannotBeStunned);
    }

    // A spell of the current hero on the rat as AttemptMagic casts it; the rat's wound.
    static float Bolt(GameObject rat, SpellBase spell, int seed)
    {
        return Wound(rat, seed, calculator => calculator.AttemptMagic(new List<SpellBase> { spell }, false, "", false, 1, false, false, 0, 0));
    }
}

// Flanking.
public class FlankingTests : CombatTest
{
    // Blows the Wanderer (little to hit with, much flanking) lands on a rat with 500 dodge.
    static int Hits(CombatController lannon, GameObject rat)
    {
        CombatCalculator calculator = SceneController.sceneController.combatCalculator;
        int hits = 0;
        for (int i = 0; i < 60; i++)
        {
            lannon.entityStats.toHit = 0;
            lannon.entityStats.flanking = 1000;
            Stats(rat).dodge = 500;
            Stats(rat).hitPoints = Stats(rat).totalHitPoints = 10000;
            calculator.attackers.Clear();
            calculator.attackers.Add(lannon.gameObject);
            calculator.defenders.Clear();
            calculator.defenders.Add(rat);
            Random.InitState(200 + i);
            calculator.AttemptToHit(null, false, false);
            hits += Stats(rat).totalHitPoints < 10000 ? 1 : 0;
        }
        return hits;
    }

    [Fact]
    public void AnAllyBehindTheRatFlanksItAndTheBlowsGoHome()
    {
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatController lannon = TurnOf("Lannon");
        GameObject rat = Cycler.enemiesList[0];
        GameObject dog = ST.partyController.partyMembers[1];
        rat.transform.position = new Vector3(0, 0, -1);
        lannon.transform.position = new Vector3(-1, 0, -1);
        dog.transform.position = new Vector3(-3, 3, -1);
        int alone = Hits(lannon, rat);
        // The dog steps behind the rat: the Wanderer's blows pass through the rat to it.
        dog.transform.position = new Vector3(1, 0, -1);
        int flanked = Hits(lannon, rat);
        Assert.True(rat.GetComponent<CombatController>().isFlanked);
        Assert.InRange(alone, 0, 10);
        Assert.InRange(flanked, 40, 60);
    }
}

// The monsters' turns.
public class MonsterTurnTests : CombatTest
{
    [Fact]
    public void ARatToldToGoForTheWeakestPassesTheNearerHero()
    {
        // The dog, in the back row, is hurt; the Wanderer stands nearer the rat.
        Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>().potentialActions[0] = "Attack Weakest Weapon Basic";
        EntityStats dog = ST.partyController.allCharacterStats[1];
        dog.hitPoints = dog.totalHitPoints = 2;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        GameObject rat = Cycler.enemiesList[0];
        Assert.True(Vector2.Distance(rat.transform.position, dog.transform.position) > Vector2.Distance(rat.transform.position, ST.partyController.partyMembers[0].transform.position));
        while (rat.GetComponent<CombatController>().turnsTaken == 0 && !Cycler.roundOverPreEmpt)
        {
            ST.uiController.skipTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            GameScene.NextHeroTurn();
        }
        Assert.Equal(rat.name, ST.partyController.allCharacterCC[1].lastAttackedMe[0]);
        Assert.Empty(ST.partyController.allCharacterCC[0].lastAttackedMe);
        Assert.True(Vector2.Distance(rat.transform.position, dog.transform.position) < 1.5f);
    }

    [Fact]
    public void AnIgnitingRatBurnsTheHeroStillStandingAfterTheOtherFalls()
    {
        // A fast, hard-biting rat whose trait burns each hero by 5 x its Survival level at its
        // turn's start. The Wanderer (Survival 0) has 1 HP; the dog (Survival 2, helped by MND) 150.
        EntityStats ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        ratData.SPD = 60;
        ratData.minDamage = ratData.maxDamage = 50;
        ratData.GetComponent<FeatController>().allTraits.Add(new TraitBase { m_ImplimentTime = TraitBase.ImplimentTime.turnStart, invokeFunction = "IgniteSkill", invokeString = "Survival", traitValue = 5 });
        EntityStats lannon = ST.partyController.allCharacterStats[0], dog = ST.partyController.allCharacterStats[1];
        lannon.hitPoints = lannon.totalHitPoints = 1;
        lannon.skillsHolder.mySkills.Find(k => k.skillName == "Survival").skill_Lvl = 0;
        SkillBase survival = dog.skillsHolder.mySkills.Find(k => k.skillName == "Survival");
        survival.skill_Lvl = 2;
        dog.hitPointBase = 200;
        dog.hitPoints = dog.totalHitPoints = 150;
        int burn = 5 * Mathf.RoundToInt(2 * dog.totalMND / 10f);
        // Round 1: the rat burns the dog and fells the Wanderer; round 2: it burns the dog again.
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        Assert.True(lannon.entityController.combatController.isDead);
        Assert.Equal(150 - burn, dog.totalHitPoints);
        ST.uiController.skipTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(GameScene.NextHeroTurn());
        string bite = ST.messageQueuer.logBook[ST.messageQueuer.logBook.Count - 1];
        Assert.StartsWith("Giant Rat attacked Dog and hit for ", bite);
        Assert.Equal(150 - 2 * burn - int.Parse(bite.Substring(35).TrimEnd('.')), dog.totalHitPoints);
    }

    [Theory]
    [InlineData("Attack")]
    [InlineData("Move")]
    public void ARatDrawingARandomAbilityItCannotPayForLeavesIt(string kind)
    {
        // The rat's action: one of its abilities at random; its only one, Gouge, costs 5 MP and
        // the rat has 2.
        EntityStats ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        ratData.potentialActions[0] = kind + " Nearest Ability Random";
        ratData.magicPointBase = 2;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        GameObject rat = Cycler.enemiesList[0];
        Stats(rat).skillsHolder.myAbilities.Add(Placeholders.Data(new AbilityBase { skillName = "Gouge", skill_Cost = 5, skill_Lvl = 1, cappedLevel = 10 }));
        List<string> errors = new List<string>();
        Debug.logHook = (text, type) => { if (type == LogType.Error) { errors.Add(text.ToString()); } };
        try
        {
            while (rat.GetComponent<CombatController>().turnsTaken == 0)
            {
                ST.uiController.skipTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                GameScene.NextHeroTurn();
            }
        }
        finally
        {
            Debug.logHook = null;
        }
        // It calls on no ability; an attack falls back to its bite.
        Assert.Empty(errors);
        Assert.Equal(kind == "Attack", ST.messageQueuer.logBook.Exists(line => line.StartsWith("Giant Rat attacked")));
        Assert.Equal(2, Stats(rat).totalManaPoints);
    }
}

// End a battle (won on a hero's auto turn).
public class BattleEndTests : CombatTest
{
    [Fact]
    public void WinningSharesTheExperienceAndTheLootThenReturnsToTheLevel()
    {
        // A rat with one hit point that always carries a loaf, herbs and a sword; the Wanderer's
        // turn on auto walks up to it and strikes.
        EntityStats ratData = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        ratData.hitPointBase = 1;
        ratData.alwaysItemDrops.AddRange(new[] { "Food/bread_loaf_1-1", "Ingredient/red_herb_1-1", "Ingredient/blue_cap_1-1", "Ingredient/white_root_1-1", "Weapon/short_sword_1-1" });
        List<float> experience = ST.partyController.allCharacterStats.ConvertAll(s => s.experiencePoints);
        int gold = ST.partyController.goldCoins;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        ST.uiController.autoTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(GameScene.NextHeroTurn());
        Assert.True(EngineLoop.RunUntil(() => ST.uiController.combatResolutionUIElements[0].activeSelf, 600));
        // 10 experience (value 10 × level 1) shared by the two heroes standing.
        Assert.Equal(experience.ConvertAll(e => e + 5), ST.partyController.allCharacterStats.ConvertAll(s => s.experiencePoints));
        // The rat's gold: up to its level plus 1.25 × 4 carried; its loot.
        StashBase loot = Cycler.combatStash;
        Assert.InRange(loot.goldCoins, 5, 6);
        Assert.Equal(new[] { "bread_loaf_1-1", "red_herb_1-1", "blue_cap_1-1", "white_root_1-1", "short_sword_1-1" }, loot.myItems.ConvertAll(i => i.prefabName));
        // The next row of loot shows the sword first: picked and taken, it goes to the pack.
        ST.uiController.combatDownTab.onClick.Invoke();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ST.uiController.combatInventorySlots[0]);
        ST.uiController.FetchInventoryItemStats();
        ST.uiController.combatTakeButton.onClick.Invoke();
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "short_sword_1-1");
        // Take all: the gold and the rest go to the party.
        int coins = loot.goldCoins;
        ST.uiController.TakeAllItems();
        Assert.Equal(gold + coins, ST.partyController.goldCoins);
        // The loaf joins the one in the pack.
        Assert.Equal(2, ST.partyController.inventoryItems.Find(i => i.prefabName == "bread_loaf_1-1").numberInStack);
        Assert.Contains(ST.partyController.inventoryItems, i => i.prefabName == "white_root_1-1");
        // Continue: back in the level, the player walking again.
        ST.uiController.combatContinue.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !SceneController.sceneController.inCombat && ST.player.activeSelf, 600));
        Assert.Equal("underground_Undermoor_Caverns_lvl1", SceneController.sceneController.sceneName);
        Assert.Equal(450, ST.dayNightController.secondsInDay);
    }
}
