// The start's part for character creation and the new game (job 5): the creation screen's parts
// that the code reaches by child index, the heroes that the party controller's collection lists,
// the designer's starting data, and StartNewGame, which runs the creation screen the way a player
// does until the new game runs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    // The stat rows of the creation screen, in the order of the UI controller's temp fields.
    public static readonly string[] StatNames = { "STR", "AGI", "MND", "SPI", "RES", "SPD" };

    // The skills every hero has, in the order the code indexes them (hand-to-hand 0, awareness 1,
    // evasion 2, ... brewing 14).
    public static readonly string[] SkillNames =
    {
        "HandToHand", "Awareness", "Evasion", "OneHanded", "TwoHanded", "Ranged", "MonsterLore", "Survival",
        "FirstAid", "Music", "Disarm", "Stealth", "Identify", "Barter", "Brew",
    };

    static readonly string[] achievementIds =
    {
        "ACH_TRAVEL_1", "ACH_TRAVEL_2", "ACH_TRAVEL_3", "ACH_ACTIVATE_ALL_ANGELS", "ACH_BREAK_CALLORS_POTTERY", "ACH_BREW_EVERY_POTION",
        "ACH_COLLECT_50_BUTTERFLIES", "ACH_COMPLETE_ALL_QUESTS", "ACH_DEAL_200000_DAMAGE", "ACH_DEAL_500_DAMAGE_SINGLE",
        "ACH_DECALCIFY_ALL_BLEAK_HALLS", "ACH_DONT_USE_RESPECC", "ACH_FIND_ALL_OBELISKS", "ACH_FIND_ALL_ORES", "ACH_FIND_ALL_SECRETS",
        "ACH_FIND_ALL_UNIQUE_WEAPONS", "ACH_FLEE_50_TIMES", "ACH_GATHER_ALL_BOOKS_NOTES", "ACH_HEAR_ALL_CONVERSATIONS",
        "ACH_LEARN_ALL_CHARACTERISTICS", "ACH_LEARN_ALL_TOPIC_WORDS", "ACH_LEARN_ALL_TRAITS", "ACH_MEMORIZE_ALL_SPELLBOOK_SPELLS",
        "ACH_MILK_NON_BOVINE", "ACH_MINE_ALL_GEMS", "ACH_MINE_WITH_TELEKENESIS", "ACH_PETRIFY_OCCULANT", "ACH_TAKE_50000_DAMAGE",
        "ACH_TALK_TO_ALL_EMERISK", "ACH_TALK_TO_ALL_GUARDS", "ACH_TALK_TO_ALL_KALINDRAUR", "ACH_TALK_TO_TASSIE",
        "ACH_TALK_TO_YSSANDRA", "ACH_WIN_ON_NIGHTMARE", "ACH_WIN_WITHOUT_DYING",
    };

    // The weapon abilities offered at creation, each with the ability it gives.
    public static readonly string[] StartingAbilities = { "Strike", "Volley", "Wallop" };
    static readonly string[] givenAbilities = { "Gouge", "PointBlank", "StunningBlow" };

    // The designer's starting data: skills, abilities and traits in the default skills holder,
    // what a new hero may pick, and the skills every hero gets.
    static void WireStartingData(Database database)
    {
        SkillsHolder holder = database.defaultSkillsHolder;
        foreach (string skill in SkillNames)
        {
            holder.mySkills.Add(Placeholders.Data(new SkillBase { iAmSkill = true, skillName = skill, skill_Text = skill, skill_Lvl = 1 }));
            database.availableSkills.Add(skill);
        }
        for (int i = 0; i < StartingAbilities.Length; i++)
        {
            holder.myAbilities.Add(Placeholders.Data(new AbilityBase { iAmAbility = true, skillName = StartingAbilities[i], skill_Text = StartingAbilities[i], skill_Lvl = 1, givesAbility = givenAbilities[i] }));
            holder.myAbilities.Add(Placeholders.Data(new AbilityBase { iAmAbility = true, skillName = givenAbilities[i], skill_Text = givenAbilities[i], skill_Lvl = 1 }));
            Manager<GameVariables>().startingAbilityOptions.Add(StartingAbilities[i]);
        }
        // The first quest (a skipped intro gives it).
        database.defaultQuestHolder.myQuests.Add(Placeholders.Data(new QuestBase { questName = "Seeking The Light", description = "Find a way out.", mainQuest = true }));
        // The prefab the code instantiates to copy a data value.
        Object.DestroyImmediate(database.sacrificalObject);
        database.sacrificalObject = EngineLoop.NewPrefab("SacrificialObject");
        database.sacrificalObject.AddComponent<SacrificialScript>();
        // A trait anyone may pick (+2 STR once), one only animals may, one a monster unlocks.
        holder.myTraits.Add(Placeholders.Data(new TraitBase { assignmentIdentifier = "Strong", actualName = "Strong", displayName = "Strong", invokeFunction = "TraitStatChange", invokeString = "modSTR", traitValue = 2, m_ImplimentTime = TraitBase.ImplimentTime.oneTime }));
        holder.myTraits.Add(Placeholders.Data(new TraitBase { assignmentIdentifier = "KeenNose", actualName = "KeenNose", displayName = "Keen Nose", usableOnlyByAnimals = true }));
        holder.myTraits.Add(Placeholders.Data(new TraitBase { assignmentIdentifier = "Venomous", actualName = "Venomous", displayName = "Venomous", lockedByMonster = "Spider" }));
    }

    // The creation screen and the menus it opens, as the designer laid them out.
    static void WireCharacterCreation()
    {
        UIController ui = Manager<UIController>();
        Database database = Manager<Database>();
        WireStartingData(database);
        // The player's body is an entity showing the starting hero: its stats are not a
        // character's (the party's are), its scripts point at its parts.
        GameObject player = Manager<Tracker>().player;
        player.AddComponent<EntityStats>().otherObject = true;
        Placeholders.Body(player);
        Sprite[] look = Resources.LoadAll<Sprite>("Characters/" + Placeholders.Heroes[0] + "_atlas_1");
        player.GetComponent<EntityController>().mySprites = look;
        foreach (SpriteRenderer renderer in player.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.sprite = look[0];
        }
        // The universal invoker's children are the invokers items call; its own target entity is
        // a selection in the world, none in this scene.
        Invoker invoker = Manager<Invoker>();
        while (invoker.transform.childCount > 0)
        {
            Object.DestroyImmediate(invoker.transform.GetChild(0).gameObject);
        }
        invoker.entity = null;
        invoker.director = null;
        // A party member's bars: health and mana.
        while (ui.statSlider.transform.childCount < 2)
        {
            Child("Bar" + ui.statSlider.transform.childCount, ui.statSlider.transform, true).gameObject.AddComponent<Slider>();
        }
        // The shop tab's parts (the player keeps it that far below the top of the screen).
        Children(ui.shopTabMover, 3);
        // The achievements (the first three count tiles walked).
        foreach (string id in achievementIds)
        {
            Manager<AchievementController>().allAchievements.Add(Placeholders.Data(new AchievementBase { achievementName = id, achievementSpriteName = id, displayName = id, tallyNeeded = 1000 }));
        }
        // The character sheet's values each hold the icons of their sources.
        foreach (System.Reflection.FieldInfo field in typeof(UIController).GetFields())
        {
            if (field.Name.StartsWith("character") && field.Name.EndsWith("BoxText") && field.GetValue(ui) is Text box)
            {
                Children(box.gameObject, 1);
            }
        }
        // The heroes given camp roles: none at start.
        ui.firstAider = ui.keepWatcher = ui.musicPlayer = ui.campLeader = null;
        // The highlighter is made when a row is picked: none at start.
        Object.DestroyImmediate(ui.itemHighlighter);
        ui.itemHighlighter = null;
        // The two starting-ability slots, empty.
        database.startingAbilitiesSelected.Add(Placeholders.Data(new AbilityBase()));
        database.startingAbilitiesSelected.Add(Placeholders.Data(new AbilityBase()));
        foreach (string hero in Placeholders.Heroes)
        {
            Manager<PartyController>().partyCollection.Add(Resources.Load<GameObject>("Prefabs/Characters/" + hero));
        }
        // Panel 0 holds the stat panel (rows 2–7: a row shows its name and help text; its part 7 is
        // the value, named after the temp field) and, as part 4, the accept button.
        Transform panel = Child("CreationPanel", ui.characterCreationUI.transform, true);
        Transform stats = Child("Stats", panel, true);
        Children(stats.gameObject, 2);
        foreach (string stat in StatNames)
        {
            Transform row = Child(stat, stats, true);
            row.gameObject.AddComponent<Text>().text = stat + " help";
            Children(row.gameObject, 9);
            Object.DestroyImmediate(row.GetChild(7).GetComponent<Image>());
            row.GetChild(7).name = stat + "_Value";
            row.GetChild(7).gameObject.AddComponent<Text>().text = "10";
        }
        Children(panel.gameObject, 4);
        database.acceptButton.transform.SetParent(panel, false);
        // Slot buttons: icons at 0 and 1, labels at 3 and 5; the trait's icon at 0 and label at 2.
        Labels(database.selectAbilitiesButton.gameObject, 6, 3, 5);
        Labels(database.selectTraitButton.gameObject, 3, 2);
        foreach (GameObject button in database.selectAbilityButtons)
        {
            Labels(button, 3);
        }
        Children(ui.skillSelectionMenu, 1);
        Children(ui.skillSelectionMenu.transform.GetChild(0).gameObject, 5);
        Children(ui.skillSelectionMenu.transform.GetChild(0).GetChild(4).gameObject, 8);
        while (ui.actionDropdown.options.Count < 5)
        {
            ui.actionDropdown.options.Add(new Dropdown.OptionData("Action" + ui.actionDropdown.options.Count));
        }
    }

    // For tests: from the main menu, starts a new game the way a player does: opens character
    // creation ("New Game"), declines the tutorial, spends the 24 stat points a point at a time
    // round the stats, picks the first trait and the first two starting abilities, accepts, and
    // runs the frames until the new game's setup (Database.SetInitialData) has made the party.
    // With skipIntro it then presses the intro's Skip button, which brings the dog into the party
    // and gives the first quest. True when the party is there.
    public static bool StartNewGame(bool skipIntro = true)
    {
        Database database = Tracker.ST.database;
        UIController ui = Tracker.ST.uiController;
        database.ShowCharacterCreationUI(false);
        Tracker.ST.binaryChoiceController.NoButton();
        Transform stats = ui.characterCreationUI.transform.GetChild(0).GetChild(0);
        for (int i = 0; ui.statPoints > 0 && i < 100; i++)
        {
            ui.ChangeStatAmountPlus(stats.GetChild(2 + i % StatNames.Length).gameObject);
        }
        database.startingTrait = database.defaultSkillsHolder.myTraits[0];
        database.SelectTrait();
        for (int i = 0; i < 2; i++)
        {
            database.startingAbility = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, StartingAbilities[i]);
            database.SelectAbility(i);
        }
        database.NewGame();
        PartyController party = Tracker.ST.partyController;
        if (!EngineLoop.RunUntil(() => party.partyMembers.Count > 0 && !Tracker.ST.fullScreenBlocker.activeSelf, 60))
        {
            return false;
        }
        if (skipIntro)
        {
            database.SkipIntro();
            EngineLoop.RunFrames(1);
        }
        return party.partyMembers.Count == (skipIntro ? 2 : 1);
    }

    // A UI object's parts: images, the ones at the given indexes labels.
    static void Labels(GameObject parent, int count, params int[] labels)
    {
        Children(parent, count);
        for (int i = 0; i < count; i++)
        {
            GameObject part = parent.transform.GetChild(i).gameObject;
            Object.DestroyImmediate(part.GetComponent<Graphic>());
            if (Array.IndexOf(labels, i) >= 0)
            {
                part.AddComponent<Text>();
            }
            else
            {
                part.AddComponent<Image>();
            }
        }
    }
}
