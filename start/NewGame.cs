// The start's part for character creation and the new game: the creation screen's parts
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

    // The stat each skill grows with (its helper stat): fighting with weapons and fists with the
    // strength, the nimble skills (dodging, shooting, disarming, sneaking) with the agility, music
    // with the spirit, the skills of knowing and caring with the mind.
    static readonly string[] skillHelpers =
    {
        "totalSTR", "totalMND", "totalAGI", "totalSTR", "totalSTR", "totalAGI", "totalMND", "totalMND",
        "totalMND", "totalSPI", "totalAGI", "totalAGI", "totalMND", "totalMND", "totalMND",
    };

    // The weapon abilities offered at creation, each with the ability it gives.
    public static readonly string[] StartingAbilities = { "Strike", "Volley", "Wallop" };
    static readonly string[] givenAbilities = { "Gouge", "PointBlank", "StunningBlow" };

    // The designer's starting data: skills, abilities and traits in the default skills holder,
    // what a new hero may pick, and the skills every hero gets.
    static void WireStartingData(Database database)
    {
        SkillsHolder holder = database.defaultSkillsHolder;
        for (int i = 0; i < SkillNames.Length; i++)
        {
            holder.mySkills.Add(Placeholders.Data(new SkillBase { iAmSkill = true, skillName = SkillNames[i], skill_Text = SkillNames[i], skill_Lvl = 1, helperStats = new List<string> { skillHelpers[i] } }));
            database.availableSkills.Add(SkillNames[i]);
        }
        for (int i = 0; i < StartingAbilities.Length; i++)
        {
            holder.myAbilities.Add(Placeholders.Data(new AbilityBase { iAmAbility = true, skillName = StartingAbilities[i], skill_Text = StartingAbilities[i], skill_Lvl = 1, givesAbility = givenAbilities[i] }));
            holder.myAbilities.Add(Placeholders.Data(new AbilityBase { iAmAbility = true, skillName = givenAbilities[i], skill_Text = givenAbilities[i], skill_Lvl = 1 }));
            Manager<GameVariables>().startingAbilityOptions.Add(StartingAbilities[i]);
        }
        // The first quest (a skipped intro gives it), its one phase known from the start.
        QuestBase firstQuest = Placeholders.Data(new QuestBase { questName = "Seeking The Light", description = "Find a way out.", mainQuest = true });
        firstQuest.phases.Add(Placeholders.Data(new QuestPhaseBase { phaseName = "Leave the crypt", description = "Leave the crypt.", parentQuestName = "Seeking The Light", solveMethod = "Confirm", known = true }));
        database.defaultQuestHolder.myQuests.Add(firstQuest);
        // The prefab the code instantiates to copy a data value.
        Object.DestroyImmediate(database.sacrificalObject);
        database.sacrificalObject = EngineLoop.NewPrefab("SacrificialObject");
        database.sacrificalObject.AddComponent<SacrificialScript>();
        // A trait that needs STR 14, one anyone may pick (+2 STR once), one only animals may, one
        // a monster unlocks.
        holder.myTraits.Add(Placeholders.Data(new TraitBase { assignmentIdentifier = "Mighty", actualName = "Mighty", displayName = "Mighty", strReq = 14, invokeFunction = "TraitStatChange", invokeString = "modSTR", traitValue = 1, m_ImplimentTime = TraitBase.ImplimentTime.oneTime }));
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
        WireMenus(ui, database);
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
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.acceptButton.onClick, database.NewGame);
        // The intro shown after a new game is skipped with its Skip button.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.skipButton.onClick, database.SkipIntro);
        // The hero's picture (one look per sex) in its frame, a button tinted by the sex chosen
        // that switches it.
        GameObject frame = Child("CharacterFrame", panel, true).gameObject;
        frame.AddComponent<Image>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(frame.AddComponent<Button>().onClick, ui.ChangeCharacterSex);
        database.chooseCharImage.transform.SetParent(frame.transform, false);
        // Slot buttons: icons at 0 and 1, labels at 3 and 5; the trait's icon at 0 and label at 2.
        Labels(database.selectAbilitiesButton.gameObject, 6, 3, 5);
        Labels(database.selectTraitButton.gameObject, 3, 2);
        // The trait and ability menus' row templates (hidden): the pick button with its icon, a
        // frame, the name, the lock, a frame below (rows are spaced by parts 3 and 4). The rows
        // go down from the templates' place, right of the menu's buttons.
        foreach (Transform template in new[] { ui.traitChoiceTemplate, ui.skillChoiceTemplate, ui.secondarySkillChoiceTemplate })
        {
            template.gameObject.SetActive(false);
            template.position = new Vector3(600, 600, 0);
            Labels(template.gameObject, 5, 2);
            template.GetChild(0).gameObject.AddComponent<Button>();
            Children(template.GetChild(0).gameObject, 1);
            template.GetChild(4).localPosition = template.GetChild(3).localPosition - new Vector3(0, 40, 0);
        }
        Children(ui.skillSelectionMenu, 1);
        Children(ui.skillSelectionMenu.transform.GetChild(0).gameObject, 5);
        // The abilities menu's Select buttons (slot 0 and 1) are parts of the menu, their icon at 2.
        for (int i = 0; i < database.selectAbilityButtons.Count; i++)
        {
            Object.DestroyImmediate(database.selectAbilityButtons[i]);
            database.selectAbilityButtons[i] = NamedButton("SelectAbilityButton" + i, ui.skillSelectionMenu.transform).gameObject;
            Labels(database.selectAbilityButtons[i], 3);
        }
        // The menu's upper left tab (a button) holds the trait and ability tab buttons at 5 and 6.
        GameObject tabs = ui.skillSelectionMenu.transform.GetChild(0).GetChild(4).gameObject;
        Children(tabs, 8);
        foreach (GameObject button in new[] { tabs, tabs.transform.GetChild(5).gameObject, tabs.transform.GetChild(6).gameObject })
        {
            button.AddComponent<Button>();
        }
        while (ui.actionDropdown.options.Count < 5)
        {
            ui.actionDropdown.options.Add(new Dropdown.OptionData("Action" + ui.actionDropdown.options.Count));
        }
        WireCreationButtons(ui, database, stats);
    }

    // The creation screen's buttons. The trait slot opens the list of traits to take and the
    // list's Select takes the picked one; the abilities slot opens the starting abilities, whose
    // two Select buttons fill slot 0 and 1, and the back button closes them. A stat row's parts 5
    // and 8 (hidden when the stats are rolled) are its − and + (minus before the value, plus after
    // it). Below the rows: roll the stats (the randomize button), spread the points at random and
    // reset them. The screen's close button leaves it.
    static void WireCreationButtons(UIController ui, Database database, Transform stats)
    {
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(database.selectTraitButton.onClick, ui.ToggleTraitsMenu, true);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.selectTraitButton2.onClick, database.SelectTrait);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(database.selectAbilitiesButton.onClick, ui.ToggleAddSkillsMenu, true);
        for (int i = 0; i < database.selectAbilityButtons.Count; i++)
        {
            UnityEditor.Events.UnityEventTools.AddIntPersistentListener(database.selectAbilityButtons[i].GetComponent<Button>().onClick, database.SelectAbility, i);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.abilityBackButton.onClick, ui.NewSkillsBackButton);
        foreach (string stat in StatNames)
        {
            GameObject row = stats.Find(stat).gameObject;
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(row.transform.GetChild(5).gameObject.AddComponent<Button>().onClick, ui.ChangeStatAmountMinus, row);
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(row.transform.GetChild(8).gameObject.AddComponent<Button>().onClick, ui.ChangeStatAmountPlus, row);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.randomizeButton.onClick, ui.RandomizeCharacterStats);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("DistributeButton", stats).onClick, ui.RandomizePointDistribution);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("ResetButton", stats).onClick, ui.ResetStatPoints);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CloseButton", ui.characterCreationUI.transform).onClick, database.CloseCharacterCreationUI);
        WireCreationPad(ui, database, stats);
    }

    // The pad's lists of the creation screen. The screen's buttons (the trait and ability slots
    // and the randomize button in its panel, hidden with it): the randomize button first (the
    // highlight starts there when the tutorial question is answered, and on the list's first),
    // the rows' − and +, the slots, Accept and Close. The trait and ability menu's own buttons
    // (the code adds the list's rows after them): the ability slots' Select buttons, the traits'
    // Select and Add, the back buttons, the buy and detail buttons and the list's arrows. The
    // tutorial question's yes and no, with the trait slot, where the highlight goes when the
    // abilities are picked (UIController.NewSkillsBackButton) or a trait is picked while the
    // question shows.
    static void WireCreationPad(UIController ui, Database database, Transform stats)
    {
        ButtonLists lists = Manager<ButtonLists>();
        Transform panel = stats.parent;
        foreach (Button part in new[] { database.randomizeButton, database.selectTraitButton, database.selectAbilitiesButton })
        {
            part.transform.SetParent(panel, false);
        }
        List<GameObject> screen = new List<GameObject> { database.randomizeButton.gameObject, stats.Find("DistributeButton").gameObject, stats.Find("ResetButton").gameObject, panel.Find("CharacterFrame").gameObject };
        foreach (string stat in StatNames)
        {
            screen.Add(stats.Find(stat).GetChild(5).gameObject);
            screen.Add(stats.Find(stat).GetChild(8).gameObject);
        }
        screen.AddRange(new[] { database.selectTraitButton.gameObject, database.selectAbilitiesButton.gameObject, database.acceptButton.gameObject, ui.characterCreationUI.transform.Find("CloseButton").gameObject });
        PadButtons(lists.newGameButtons, 2, screen.ToArray());
        PadButtons(lists.skillSelectionButtons, 2, database.selectAbilityButtons[0], database.selectAbilityButtons[1], database.selectTraitButton2.gameObject, ui.addTraitButton.gameObject,
            database.abilityBackButton.gameObject, ui.buySkillBackButton.gameObject, ui.skillsBackButton.gameObject, ui.traitReturnButton.gameObject, ui.buySkillButton.gameObject,
            ui.buyAbilitiesButton.gameObject, ui.skillDetailButton.gameObject, ui.traitDetailButton.gameObject, ui.upButtonTrait.gameObject, ui.downButtonTrait.gameObject);
        // Those buttons stand in the menu, which shows and hides them; the abilities tab's button
        // to buy new ones stands in the inventory, whose sheet holds that tab.
        InWindow(ui.skillSelectionMenu.transform, database.selectTraitButton2, ui.addTraitButton, database.abilityBackButton, ui.buySkillBackButton, ui.skillsBackButton,
            ui.traitReturnButton.transform.parent, ui.buySkillButton, ui.skillDetailButton, ui.traitDetailButton, ui.upButtonTrait, ui.downButtonTrait);
        InWindow(ui.inventoryUIElements[0].transform, ui.buyAbilitiesButton);
        BinaryChoiceController choice = Manager<BinaryChoiceController>();
        PadButtons(lists.binaryChoiceButtons, 2, choice.yesButton.gameObject, choice.noButton.gameObject);
        lists.binaryChoiceButtons.Add(database.selectTraitButton.gameObject);
    }

    // For tests: from the main menu, starts a new game the way a player does: presses "New Game",
    // declines the tutorial, spends the 24 stat points a + at a time round the stats, picks the
    // trait "Strong" in the trait list and selects it, picks the first two starting abilities into
    // their slots, closes the list, accepts, and runs the frames until the new game's setup
    // (Database.SetInitialData) has made the party. With skipIntro it then presses the intro's
    // Skip button, which brings the dog into the party, gives the first quest and goes on in the
    // first level. True when the party is there.
    public static bool StartNewGame(bool skipIntro = true)
    {
        Database database = Tracker.ST.database;
        UIController ui = Tracker.ST.uiController;
        Press(database.introButtons[0]);
        Press(Tracker.ST.binaryChoiceController.noButton.gameObject);
        Transform stats = ui.characterCreationUI.transform.GetChild(0).GetChild(0);
        for (int i = 0; ui.statPoints > 0 && i < 100; i++)
        {
            Press(stats.GetChild(2 + i % StatNames.Length).GetChild(8).gameObject);
        }
        Press(database.selectTraitButton.gameObject);
        Press(Choice("Trait_Strong"));
        Press(database.selectTraitButton2.gameObject);
        Press(database.selectAbilitiesButton.gameObject);
        for (int i = 0; i < 2; i++)
        {
            Press(Choice("NewAbility_" + StartingAbilities[i]));
            Press(database.selectAbilityButtons[i]);
        }
        Press(database.abilityBackButton.gameObject);
        Press(database.acceptButton.gameObject);
        PartyController party = Tracker.ST.partyController;
        if (!EngineLoop.RunUntil(() => party.partyMembers.Count > 0 && !Tracker.ST.fullScreenBlocker.activeSelf, 60))
        {
            return false;
        }
        if (skipIntro)
        {
            database.skipButton.onClick.Invoke();
            EngineLoop.RunFrames(1);
        }
        return party.partyMembers.Count == (skipIntro ? 2 : 1);
    }

    // A button picked and pressed as a click does (a hidden or disabled one does nothing).
    public static void Press(GameObject button)
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button);
        UnityEngine.EventSystems.ExecuteEvents.Execute(button, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.submitHandler);
    }

    // The pick button of the shown trait or ability list's row by its name (the rows of the list
    // shown before are hidden and go at the end of the frame).
    public static GameObject Choice(string name)
    {
        foreach (Transform row in Tracker.ST.uiController.newSkillsTabHolder)
        {
            if (row.gameObject.activeSelf && row.GetChild(0).name == name)
            {
                return row.GetChild(0).gameObject;
            }
        }
        return null;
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
