using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Gain experience, level up and spend points.
public class ProgressionTests : GameTest
{
    // Picks an entry of the inventory's skill grid the way a click does: selects it and presses it.
    static void Pick(GameObject entry)
    {
        EventSystem.current.SetSelectedGameObject(entry);
        ExecuteEvents.Execute(entry, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
    }

    // Presses an arrow, holds it for some frames and lets it go.
    static void Hold(GameObject arrow, int frames)
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        ExecuteEvents.Execute(arrow, pointer, ExecuteEvents.pointerDownHandler);
        EngineLoop.RunFrames(frames);
        ExecuteEvents.Execute(arrow, pointer, ExecuteEvents.pointerUpHandler);
    }

    [Fact]
    public void ExperienceLevelsThePartyAndSkillPointsRaiseASkill()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        EntityStats dog = ST.partyController.allCharacterStats[1];
        // 1 + 100 exp: level floor(√101 / 2.5) + 1 = 5. Each level brings round(span × MND/10 / 4)
        // skill points, the span being its share of experience (6, 19, 31, 44): MND 13 gets
        // 2+6+10+14, MND 6 gets 1+3+5+7, on top of the 12 each had; level 3 brings a trait point.
        ST.partyController.EXPTrigger(100, 0);
        Assert.Equal(new float[] { 5, 5 }, new[] { hero.LVL, dog.LVL });
        Assert.Equal(new[] { 44, 28 }, new[] { hero.skillPoints, dog.skillPoints });
        Assert.Equal(new[] { 1, 0 }, new[] { hero.traitPoints, hero.abilityPoints });
        // A scene's invoker pops the level-up tabs over the party's slots; the leader's opens his
        // inventory (its skills tab marked).
        UIController ui = ST.uiController;
        Invoker tabs = Object.Instantiate(ST.invoker.gameObject).GetComponent<Invoker>();
        tabs.functionToInvoke = "SetLevelTabs";
        tabs.genericBool = true;
        tabs.gameObject.SetActive(true);
        EngineLoop.RunFrames(1);
        Press(ui.levelUpTabs[0].gameObject);
        Assert.True(ui.inventoryToggle);
        Assert.Equal(new Color(.5f, 1f, 1f), ui.statsLineUp[1].GetComponent<Image>().color);
        // Skills → Awareness (level 1, no progress): its info button shows its details, closed
        // again; "+" held for half a second and let go, then "−" tapped.
        Press(ui.skillsButton);
        Pick(ui.combatSkillsHolder.transform.GetChild(1).gameObject);
        SkillBase awareness = hero.skillsHolder.mySkills[1];
        Assert.Equal("Awareness", awareness.skillName);
        Press(ui.skillInfoButton);
        Assert.True(ui.skillDetailPanel.activeSelf);
        Press(ui.skillDetailPanel.transform.Find("CloseButton").gameObject);
        Assert.False(ui.skillDetailPanel.activeSelf);
        Transform arrows = ui.increaseSkillMenuGroup.transform;
        Hold(arrows.GetChild(0).gameObject, 30);
        EngineLoop.RunFrames(30);
        Assert.Equal(9, ui.amountToImpliment);
        Hold(arrows.GetChild(1).gameObject, 0);
        EngineLoop.RunFrames(30);
        Assert.Equal(8, ui.amountToImpliment);
        Press(arrows.Find("IncreaseSkillButton").gameObject);
        // Level floor(0.5 × √8) + 1 = 2; the next level needs (2 × 2)² = 16 progress.
        Assert.Equal(36, hero.skillPoints);
        Assert.Equal(new float[] { 8, 2 }, new[] { awareness.skill_Progress, awareness.skill_Lvl });
        Press(ui.addLevelButton.gameObject);
        Assert.Equal(28, hero.skillPoints);
        Assert.Equal(new float[] { 16, 3 }, new[] { awareness.skill_Progress, awareness.skill_Lvl });
    }

    [Fact]
    public void LevelsFollowTheRootOfExperienceWithATraitEveryThirdAndAnAbilityEverySeventhLevel()
    {
        Assert.True(GameScene.StartNewGame(false));
        EntityStats hero = ST.partyController.allCharacterStats[0];
        // 1 + 223 = 224 exp: √224 / 2.5 = 5.99, level 6 (trait points at 3 and 6, no ability).
        Assert.True(ST.leveler.UpdateLVL(hero.gameObject, 223, false));
        Assert.Equal(6f, hero.LVL);
        Assert.Equal(new[] { 2, 0 }, new[] { hero.traitPoints, hero.abilityPoints });
        // One more: 225 exp, level 7 and its ability point; HP is refilled to the new maximum,
        // 7 × (RES 13 − 10 + (STR 15 − 10) / 2, rounded to even) = 7 × 6.
        hero.hitPoints = 1;
        Assert.True(ST.leveler.UpdateLVL(hero.gameObject, 1, false));
        Assert.Equal(7f, hero.LVL);
        Assert.Equal(new[] { 2, 1 }, new[] { hero.traitPoints, hero.abilityPoints });
        Assert.Equal(new float[] { 42, 42 }, new[] { hero.maxHP, hero.hitPoints });
        Assert.False(ST.leveler.UpdateLVL(hero.gameObject, 10, false));
        Assert.Equal(7f, hero.LVL);
    }

    [Fact]
    public void PointsSpentAreCappedByWhatTheHeroHasAndATraitCostsATraitPoint()
    {
        // At creation a trait picked from the list is taken with its add button.
        UIController ui = ST.uiController;
        ST.database.ShowCharacterCreationUI(false);
        Press(ST.binaryChoiceController.noButton.gameObject);
        ui.ToggleTraitsMenu(true);
        PickRow(ui, "Trait_Strong");
        Press(ui.addTraitButton.gameObject);
        Assert.Equal("Strong", ST.database.startingTraitSelected.actualName);
        Assert.False(ui.skillSelectionMenu.activeSelf);
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        ui.ToggleInventory();
        ui.ToggleSkills();
        Pick(ui.combatSkillsHolder.transform.GetChild(1).gameObject);
        // 12 points: "+" stops at 12; the preview shows the level that 12 progress gives (2).
        for (int i = 0; i < 20; i++)
        {
            ui.IncreaseSkillFromIE(1);
        }
        Assert.Equal(12, ui.amountToImpliment);
        Assert.Equal("2", ui.skillIncreaseTextBox.text);
        ui.IncreaseSelectedSkill();
        // Level 3 needs 16 progress, 4 more points: none left, the whole-level button refuses;
        // a reward of 3 points for the whole party is still short of it.
        ST.partyController.SkillPointTrigger(3, 0);
        Assert.Equal(new[] { 3, 15 }, new[] { hero.skillPoints, ST.partyController.allCharacterStats[1].skillPoints });
        ui.AddEntireSkillLevel();
        Assert.Equal(3, hero.skillPoints);
        Assert.Equal(new float[] { 12, 2 }, new[] { hero.skillsHolder.mySkills[1].skill_Progress, hero.skillsHolder.mySkills[1].skill_Lvl });
        Assert.False(ui.addLevelButton.interactable);
        // The trait list to buy from opens on "Mighty" (needs STR 14; the hero has 15), which a
        // trait point buys (past the monster-locked "Venomous" listed after it); then again
        // without one; the owned "Strong" can't be bought. Its down arrow scrolls the four rows
        // a row (one row more than the three shown), which is to the list's end.
        hero.traitPoints = 1;
        ui.ToggleTraitsMenu(true);
        Assert.Equal("Mighty", ui.traitSelected.actualName);
        EngineLoop.RunFrames(1);
        Press(ui.downButtonTrait.gameObject);
        EngineLoop.RunFrames(60);
        Assert.Equal(1, ui.traitIndex);
        Assert.Equal(0f, ui.newSkillsTabHolder.parent.parent.GetComponent<ScrollRect>().verticalScrollbar.value);
        Assert.True(ui.scrollSkillsHolder);
        Hold(ui.downButtonTrait.gameObject, 0);
        Assert.False(ui.scrollSkillsHolder);
        Assert.False(PickRow(ui, "Trait_Strong"));
        Assert.True(PickRow(ui, "Trait_Mighty"));
        // Its detail button shows the trait's details.
        Press(ui.traitDetailButton.gameObject);
        Assert.True(ui.skillDetailPanel.activeSelf);
        Press(ui.skillDetailPanel.transform.Find("CloseButton").gameObject);
        Press(ui.buySkillButton.gameObject);
        Assert.Equal(new[] { "Flesh and Blood", "Strong", "Mighty" }, hero.skillsHolder.myTraits.ConvertAll(t => t.actualName));
        Assert.Equal(0, hero.traitPoints);
        ui.ToggleTraitsMenu(true);
        Assert.False(PickRow(ui, "Trait_Mighty"));
        Press(ui.buySkillBackButton.gameObject);
        Assert.False(ui.skillSelectionMenu.activeSelf);
        // From the traits to buy, the return button lists the hero's own, whose back button
        // closes the list.
        ui.ToggleTraitsMenu(true);
        Press(ui.traitReturnButton.gameObject);
        Assert.False(ui.buyingTraits);
        Assert.Equal(new[] { "Trait_Flesh and Blood", "Trait_Strong", "Trait_Mighty" }, Rows(ui));
        Press(ui.skillsBackButton.gameObject);
        Assert.False(ui.skillSelectionMenu.activeSelf);
    }

    [Fact]
    public void AnAbilityPointBuysANewAbilityThatTheAbilitiesTabShows()
    {
        Assert.True(GameScene.StartNewGame());
        EntityStats hero = ST.partyController.allCharacterStats[0];
        ST.leveler.UpdateLVL(hero.gameObject, 224, false);
        Assert.Equal(1, hero.abilityPoints);
        // The abilities a hero may learn: Strike (owned: no buy) and Wallop.
        UIController ui = ST.uiController;
        ui.ToggleInventory();
        Press(ui.abilitiesButton);
        Press(ui.buyAbilitiesButton.gameObject);
        Assert.False(PickRow(ui, "NewAbility_Strike"));
        Assert.True(PickRow(ui, "NewAbility_Wallop"));
        Press(ui.skillDetailButton.gameObject);
        Assert.True(ui.skillDetailPanel.activeSelf);
        Press(ui.buySkillButton.gameObject);
        Assert.Equal(0, hero.abilityPoints);
        // The hero had four; the fifth is his: the tab lists it (and StunningBlow, which it gives).
        Press(ui.abilitiesButton);
        Assert.Equal("Wallop", ui.combatSkillsHolder.transform.GetChild(4).GetComponent<Image>().sprite.name);
        Assert.Equal("StunningBlow", ui.combatSkillsHolder.transform.GetChild(5).GetComponent<Image>().sprite.name);
        // Picked, its + puts it in the first free quick slot (whatever an earlier drag left
        // between its ends).
        int free = hero.myQuickChoices.IndexOf("Blank");
        Pick(ui.combatSkillsHolder.transform.GetChild(4).gameObject);
        ui.itemToSwap1 = ui.quickSlotHolder.transform.GetChild(0).gameObject;
        Press(ui.addOrRemoveASButton.gameObject);
        Assert.Equal("Wallop", hero.myQuickChoices[free]);
        Assert.Equal("Wallop", ui.quickSlotHolder.transform.GetChild(free).GetComponent<Image>().sprite.name);
        // The tab's talent slot shows the hero's talent.
        Press(ui.specialAbilitySlot.transform.GetChild(0).gameObject);
        Assert.Equal(new[] { "Farsight", "Sees far." }, new[] { ui.skillNameBoxText.text, ui.skillInformationBoxText.text });
        // Seventeen abilities overflow the grid: its down arrow pages on by one, its up arrow back.
        List<AbilityBase> abilities = hero.skillsHolder.myAbilities;
        for (int i = 0; abilities.Count < 17; i++)
        {
            abilities.Add(Placeholders.Data(new AbilityBase { iAmAbility = true, skillName = "Drill" + i, skill_Text = "Drill" + i, skill_Lvl = 1, doIHaveThisSkill = true }));
        }
        Press(ui.abilitiesButton);
        Assert.False(ui.upSpellsButton.gameObject.activeSelf);
        Press(ui.downSpellsButton.gameObject);
        Assert.Equal(1, ST.partyController.abilityStartNum);
        Assert.True(ui.upSpellsButton.gameObject.activeSelf);
        Press(ui.upSpellsButton.gameObject);
        Assert.Equal(0, ST.partyController.abilityStartNum);
    }

    // The names of the buttons of the list's rows shown.
    static string[] Rows(UIController ui)
    {
        List<string> rows = new List<string>();
        foreach (Transform row in ui.newSkillsTabHolder.transform)
        {
            if (row.gameObject.activeSelf)
            {
                rows.Add(row.GetChild(0).name);
            }
        }
        return rows.ToArray();
    }

    // Presses a row of the list of traits or of new abilities by its button's name; true when the
    // buy button can then be pressed.
    static bool PickRow(UIController ui, string button)
    {
        foreach (Transform row in ui.newSkillsTabHolder.transform)
        {
            if (row.gameObject.activeSelf && row.GetChild(0).name == button)
            {
                Press(row.GetChild(0).gameObject);
                return ui.buySkillButton.gameObject.activeSelf && ui.buySkillButton.interactable;
            }
        }
        return false;
    }
}
