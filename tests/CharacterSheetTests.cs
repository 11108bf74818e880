using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The character sheet and derived stats.
public class CharacterSheetTests : GameTest
{

    // Opens the inventory on a party member's portrait and shows the stats page.
    static UIController OpenSheet(int member)
    {
        UIController ui = ST.uiController;
        EventSystem.current.SetSelectedGameObject(ui.ui_playerSlots[member]);
        ui.ToggleInventory();
        ui.ToggleShowStats();
        return ui;
    }

    [Fact]
    public void TheSheetTotalsWornGearWithItsSetBonusAndLeavesOutGearTooHeavy()
    {
        Assert.True(GameScene.StartNewGame());
        // Oskar (STR 12, RES 12) wears the iron helm (+1 RES, armour 2), cuirass (4) and greaves
        // (1), a set of three: each piece gets the set's +1 STR. His war hammer needs STR 16.
        GameScene.Recruit("Oskar");
        UIController ui = OpenSheet(2);
        Assert.Equal("Oskar", ui.currentCharacter.name);
        Assert.Equal("<color=#00ffffff>15</color>", ui.characterSTRBoxText.text);
        Assert.Equal("<color=#00ffffff>13</color>", ui.characterRESBoxText.text);
        Assert.Equal("7", ui.characterArmorRatingBoxText.text);
        Assert.Equal("1", ui.characterTotalDefenseBoxText.text);
        // The hammer is put out of use: its +2 to hit is left out ((AGI 11 + SPD 10) / 2 + LVL 1).
        Assert.True(ui.characterStats.myWornEquipmentIB[3].unableToUse);
        Assert.Equal("12", ui.characterToHitBoxText.text);
        Assert.Equal("5 / 6", ui.characterHPBoxText.text);
        // The stats page's resist tab: weapon resistances grow with RES over 10, piercing like
        // slashing and blunt.
        Press(ui.tertiaryIndicatorHolder.transform.Find("ShowResistButton").gameObject);
        Assert.True(ui.charResistDisplay.activeSelf);
        Assert.Equal(new[] { "3", "3", "3" }, new[] { ui.characterResistSlashingBoxText.text, ui.characterResistPiercingBoxText.text, ui.characterResistBluntBoxText.text });
    }

    [Fact]
    public void TwoPiecesGiveNoSetBonusAndStrengthEnoughPutsTheHammerBackInUse()
    {
        Assert.True(GameScene.StartNewGame());
        GameScene.Recruit("Oskar");
        GameScene.Recruit("Rennet");
        // Rennet wears the helm and cuirass only: RES 13 and armour 6, but STR stays 12.
        UIController ui = OpenSheet(3);
        Assert.Equal("Rennet", ui.currentCharacter.name);
        Assert.Equal("12", ui.characterSTRBoxText.text);
        Assert.Equal("6", ui.characterArmorRatingBoxText.text);
        // Oskar takes the Strong trait (+2 STR): 17 lifts the hammer's requirement, its +2 to hit
        // counts again.
        ui = OpenSheet(2);
        ST.partyController.AddTraitsToHero(2, new List<string> { "Strong" });
        ui.characterStats.entityController.combatController.featController.RunTraits("oneTime", "SendMessage");
        ui.ToggleShowStats();
        Assert.Equal("<color=#00ffffff>17</color>", ui.characterSTRBoxText.text);
        Assert.False(ui.characterStats.myWornEquipmentIB[3].unableToUse);
        Assert.Equal("14", ui.characterToHitBoxText.text);
        // Rennet puts on the greaves from the shared inventory: three pieces, each +1 STR.
        ui = OpenSheet(3);
        GF.AddWeakItem("Armor/iron_greaves_1-1");
        EventSystem.current.SetSelectedGameObject(ui.ItemInvSlot[ST.partyController.inventoryItems.FindLastIndex(i => i.prefabName == "iron_greaves_1-1")]);
        ui.FetchInventoryItemStats();
        ui.EquipItem();
        ui.ToggleShowStats();
        Assert.Equal("iron_greaves_1-1", ui.characterStats.myWornEquipmentIB[10].prefabName);
        Assert.Equal("<color=#00ffffff>15</color>", ui.characterSTRBoxText.text);
    }

    [Fact]
    public void ASpellTheBookAddsToAHeroWithSpellsShowsOnHisSpellsTab()
    {
        Assert.True(GameScene.StartNewGame());
        // The Wanderer knows Heal; his book lists Heal and Light.
        ST.database.defaultSkillsHolder.mySpells.Add(Placeholders.Data(new SpellBase { iAmSpell = true, skillName = "Light", skill_Lvl = 1, cappedLevel = 5, inSpellBook = true }));
        ST.partyController.AddSpellsToHero(0, new List<string> { "Heal" }, false);
        ST.partyController.allCharacterStats[0].myWornEquipmentIB[6].attributeList.AddRange(new[] { "Heal", "Light" });
        UIController ui = OpenSheet(0);
        Press(ui.spellsButton);
        Transform grid = ui.combatSkillsHolder.transform;
        Assert.Equal(new[] { "Heal/", "Light/" }, new[] { grid.GetChild(0).GetChild(5).name, grid.GetChild(1).GetChild(5).name });
    }
}
