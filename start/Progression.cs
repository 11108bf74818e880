// The start's part for the party's progression: experience and levels, the character
// sheet, respec, party management and skill training. Values the designer set in the Inspector
// are made up for the run.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    static void WireProgression()
    {
        // Level = floor(√exp / levelMult) + 1. SetCharacterLvl inverts it as exp = ((level − 0.5) × levelMult)²,
        // the middle of that level's range.
        Manager<Leveler>().levelMult = 2.5f;
        // The twelve formation places: four rows from the back (x -6) to the front (x -3), three
        // files (y 2, 0, -2).
        GameVariables gameVariables = Manager<GameVariables>();
        if (gameVariables.formationPositions == null || gameVariables.formationPositions.Count == 0)
        {
            gameVariables.formationPositions = new List<Vector2Int>();
            for (int i = 0; i < 12; i++)
            {
                gameVariables.formationPositions.Add(new Vector2Int(-6 + i % 4, 2 - 2 * (i / 4)));
            }
        }
        UIController ui = Manager<UIController>();
        // The inventory's twelve body slots in the equipment holder's order, each in a frame that
        // holds an overlay; a frame for every material.
        if (ui.bodySlots.Count == 0)
        {
            ui.bodySlots.AddRange(new[] { ui.ItemBackSlot, ui.ItemHeadSlot, ui.ItemNeckSlot, ui.ItemWeaponSlot, ui.ItemChestSlot, ui.ItemShieldSlot,
                ui.ItemBookSlot, ui.ItemWaistSlot, ui.ItemHandsSlot, ui.ItemTrinketSlot, ui.ItemFeetSlot, ui.ItemFingerSlot });
        }
        while (ui.bodySlotFrames.Count < ui.bodySlots.Count)
        {
            Image frame = Child("BodySlotFrame" + ui.bodySlotFrames.Count, ui.transform, true).gameObject.AddComponent<Image>();
            Children(frame, 1);
            ui.bodySlotFrames.Add(frame);
        }
        foreach (List<Sprite> frames in new[] { ui.itemMaterialFrames, ui.itemEnchantedMaterialFrames })
        {
            while (frames.Count < System.Enum.GetValues(typeof(ItemBase.MaterialType)).Length)
            {
                frames.Add(BlankSprite());
            }
        }
        // The formation panel: its button's marker and the twelve places, named by their 1-based
        // number; an empty place shows the empty slot, a UI sprite (read as no hero).
        if (ui.blankSlot == BlankSprite())
        {
            ui.blankSlot = BlankSprite("UI_EmptySlot");
        }
        Children(ui.formationButton, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.formationButton.onClick, ui.ToggleFormation);
        while (ui.formationSlots.Count < 12)
        {
            ui.formationSlots.Add(Child("FormationSlot-" + (ui.formationSlots.Count + 1), ui.transform, true).gameObject.AddComponent<Image>());
        }
        // Each skill's, ability's, spell's and trait's icon, named after it (the menus read the
        // name back from the icon).
        SkillsHolder holder = Manager<Database>().defaultSkillsHolder;
        List<string> names = holder.mySkills.ConvertAll(s => s.skillName);
        names.AddRange(holder.myAbilities.ConvertAll(a => a.skillName));
        names.AddRange(holder.mySpells.ConvertAll(a => a.skillName));
        names.AddRange(holder.myTraits.ConvertAll(t => t.actualName));
        names.AddRange(Placeholders.Talents);
        names.Add("Blank");
        foreach (string name in names)
        {
            if (Resources.Load<Sprite>("Abilities/" + name) == null)
            {
                EngineLoop.RegisterAsset("Abilities/" + name, BlankSprite(name));
            }
        }
        // The skills tab: the selected entry's icon (its third part the skills' icon) and the grid
        // of sixteen entries, each an icon button holding its parts (progress slider 1, level 2,
        // mastery slider 3, markers 4 to 6), named by its number (the quick slots' + takes a
        // combat skill's entry by its name).
        Children(ui.abilitySpellIcon, 3);
        // A skill's helper stats show with the character sheet's stat icons: the fill icon sits in
        // the stats panel, whose first part is the row of the six (STR, AGI, MND, SPI, RES, SPD).
        if (ui.fillIcon.transform.parent == ui.transform)
        {
            Transform panel = Child("StatsPanel", ui.transform, true);
            Children(Child("StatIcons", panel, true), 6);
            ui.fillIcon.transform.SetParent(panel, false);
        }
        // The abilities tab's talent slot: its icon (part 0) and label (part 2).
        Labels(ui.specialAbilitySlot, 3, 2);
        Children(ui.skillPointsDisplayGroup, 1);
        Children(ui.increaseSkillMenuGroup, 1);
        // The skill menu's buttons: its tabs, the whole-level button, the buy button and its back
        // button, the abilities tab's button to buy new ones, and the arrows that scroll the list
        // of traits or abilities a row up or down.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.skillsButton.GetComponent<Button>().onClick, ui.ToggleSkills);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.abilitiesButton.GetComponent<Button>().onClick, ui.ToggleAbilities);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.spellsButton.GetComponent<Button>().onClick, ui.ToggleSpells);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.addLevelButton.onClick, ui.AddEntireSkillLevel);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.buySkillButton.onClick, ui.BuySkill);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.buySkillBackButton.onClick, ui.NewSkillsBackButton);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.buyAbilitiesButton.onClick, ui.ToggleAddSkillsMenu, false);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.upButtonTrait.onClick, ui.MoveSkillHolder, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.downButtonTrait.onClick, ui.MoveSkillHolder, 1);
        // That list scrolls in the menu (hidden with it): its holder is the third part of a view,
        // the first part of a scroll rect with a vertical scroll bar.
        if (ui.newSkillsTabHolder.parent == ui.transform)
        {
            ScrollRect scroll = Child("NewSkillsScroll", ui.skillSelectionMenu.transform, true).gameObject.AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)Child("NewSkillsView", scroll.transform, true);
            Children(scroll.viewport.gameObject, 2);
            ui.newSkillsTabHolder.SetParent(scroll.viewport, false);
            scroll.content = (RectTransform)ui.newSkillsTabHolder;
            scroll.verticalScrollbar = Child("Scrollbar", scroll.transform, true).gameObject.AddComponent<Scrollbar>();
        }
        while (ui.combatSkillsHolder.transform.childCount < 16)
        {
            GameObject entry = Child("CombatSkill-" + (ui.combatSkillsHolder.transform.childCount + 1), ui.combatSkillsHolder.transform, true).gameObject;
            entry.AddComponent<Image>();
            // Picking an entry shows its details (and, for a skill, the panel to spend points on it).
            UnityEditor.Events.UnityEventTools.AddPersistentListener(entry.AddComponent<Button>().onClick, ui.FetchAbilityStats);
            Children(entry, 7);
            foreach (int slider in new[] { 1, 3 })
            {
                Object.DestroyImmediate(entry.transform.GetChild(slider).GetComponent<Image>());
                entry.transform.GetChild(slider).gameObject.AddComponent<Slider>();
            }
            Object.DestroyImmediate(entry.transform.GetChild(2).GetComponent<Image>());
            entry.transform.GetChild(2).gameObject.AddComponent<Text>();
        }
        // The grid's entries are its buttons (the spells tab dims a locked spell's).
        if (ui.combatSkillsButtons.Count == 0)
        {
            foreach (Transform entry in ui.combatSkillsHolder.transform)
            {
                ui.combatSkillsButtons.Add(entry.GetComponent<Button>());
            }
        }
        // The controller steps through the grid's entries.
        ButtonLists buttonLists = Manager<ButtonLists>();
        if (buttonLists.abilitySpellSkillButtons.Count == 0)
        {
            foreach (Transform entry in ui.combatSkillsHolder.transform)
            {
                buttonLists.abilitySpellSkillButtons.Add(entry.gameObject);
            }
        }
        // The abilities a hero may learn with an ability point (every seventh level).
        if (gameVariables.upgradeAbilities.Count == 0)
        {
            gameVariables.upgradeAbilities.AddRange(new[] { "Strike", "Wallop" });
        }
        // A trait row's lock (its part 3) is hidden until the trait's monster lock shows it.
        ui.traitChoiceTemplate.GetChild(3).gameObject.SetActive(false);
        // Picking a row shows its trait's or ability's details.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.traitChoiceTemplate.GetChild(0).GetComponent<Button>().onClick, ui.FetchTraitInfo);
        foreach (Transform template in new[] { ui.skillChoiceTemplate, ui.secondarySkillChoiceTemplate })
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(template.GetChild(0).GetComponent<Button>().onClick, ui.FetchAbilityInfo);
        }
        // The iron set's bonus, on each of its pieces worn (three or more).
        if (gameVariables.setAttributes.Count == 0)
        {
            gameVariables.setAttributes.Add(Placeholders.Data(new ItemAttributeModifier { setName = "Ironclad", modSTR = 1 }));
        }
        // The camera shakes (a respec's burst shakes it).
        if (Manager<CameraController>().GetComponent<CameraShake>() == null)
        {
            Manager<CameraController>().gameObject.AddComponent<CameraShake>();
        }
        // The respec menu waits hidden until a station opens it. Its stat rows (STR, AGI, SPI, MND,
        // RES, SPD, as the menu orders them) show their help text; a row's part 7 is its value,
        // named after the UI controller's temp field (the rows' + and − buttons pass the row).
        RespecController respec = Manager<RespecController>();
        respec.gameObject.SetActive(false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(respec.acceptButton.onClick, respec.AcceptStats);
        string[] respecStats = { "STR", "AGI", "SPI", "MND", "RES", "SPD" };
        for (int i = 0; i < respecStats.Length && respec.statDisplays[i].transform.parent == respec.transform; i++)
        {
            Transform row = Child(respecStats[i], respec.transform, true);
            row.gameObject.AddComponent<Text>().text = respecStats[i] + " help";
            Children(row.gameObject, 7);
            respec.statDisplays[i].name = respecStats[i] + "_Value";
            respec.statDisplays[i].transform.SetParent(row, false);
            Children(row.gameObject, 9);
        }
        // A row's − and + (parts 5 and 8, either side of the value) lower and raise its stat; the
        // close button leaves the menu. The pad steps through the rows' − and +, accept and close
        // (Database.SetRespecHighLightButtons).
        List<GameObject> respecParts = new List<GameObject>();
        foreach (Text display in respec.statDisplays)
        {
            GameObject row = display.transform.parent.gameObject;
            foreach (int part in new[] { 5, 8 })
            {
                Button step = row.transform.GetChild(part).gameObject.AddComponent<Button>();
                UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(step.onClick, part == 5 ? ui.ChangeStatAmountMinus : ui.ChangeStatAmountPlus, row);
                respecParts.Add(step.gameObject);
            }
        }
        Button closeRespec = NamedButton("CloseButton", respec.transform);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(closeRespec.onClick, respec.CloseRespec);
        respecParts.AddRange(new[] { respec.acceptButton.gameObject, closeRespec.gameObject });
        PadButtons(Manager<ButtonLists>().respectButtons, 2, respecParts.ToArray());
        // The character picker (a kiosk's, a swap's) waits hidden. Its part 0 is the choice
        // template, a button showing the hero (its part 0; parts 1 and 2 space the rows), part 1
        // a spell kiosk's spell choice laid out the same way (its picture names the hero and the
        // spell); a choice sends the hero its picture names. Part 3 holds the kiosk's training text.
        ui.charSelectMenu.SetActive(false);
        Children(ui.charSelectMenu, 4);
        for (int i = 0; i < 2; i++)
        {
            GameObject choice = ui.charSelectMenu.transform.GetChild(i).gameObject;
            Children(choice, 3);
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener((choice.GetComponent<Button>() ?? choice.AddComponent<Button>()).onClick, Manager<PartyController>().AssignCharacterToKiosk, choice.transform.GetChild(0).gameObject);
        }
        Children(ui.charSelectMenu.transform.GetChild(3).gameObject, 1);
        // A shop's services panel: its holder keeps two parts, the generated rows follow; a
        // service row and a trainable skill's row are labelled buttons (parts 1 and 2 space the
        // rows); the training page shows the skill's icon (part 1).
        Children(ui.serviceButtonHolder, 2);
        foreach (Button template in new[] { ui.dynamicServiceButton, ui.dynamicTrainButton })
        {
            if (template.transform.childCount < 3)
            {
                Labels(template.gameObject, 3, 0);
            }
            // The controller steps from row to row, the first row from and to the shop's last
            // button.
            if (template.GetComponent<ButtonTile>() == null)
            {
                template.gameObject.AddComponent<ButtonTile>();
            }
        }
        Children(ui.trainSetup, 2);
        // A trainable skill's row sets its training up (the row's name gives the skill and the
        // levels); the train button buys it.
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(ui.dynamicTrainButton.onClick, ui.TrainSkillSetup, "");
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.trainButton.onClick, ui.TrainSkill);
        // The pad's training list: the train button (TrainSkillSetup starts the pad on it).
        PadButtons(buttonLists.trainButtons, 1, ui.trainButton.gameObject);
        // A hero met in talk is asked to join, or renamed, with the book's buttons.
        BookController book = ui.bookController;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.inviteButton.onClick, book.InviteToParty);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.renameButton.onClick, book.ManualRenameHero);
        // The heroes met on the way, after the starting two.
        foreach (string hero in Placeholders.Recruits)
        {
            Manager<PartyController>().partyCollection.Add(Resources.Load<GameObject>("Prefabs/Characters/" + hero));
        }
        WireLevelling(ui);
        WireParty(ui, book);
    }

    // The skill menu's parts for spending points and the character sheet's resist tab.
    // The skill increase group: the + and − arrows (part 0, where the tutorial points, and
    // part 1) count points up or down while held, and its increase button spends them. A party
    // slot's level-up tab (which a scene pops up) opens that hero's inventory, its name ending in
    // the slot's number.
    static void WireLevelling(UIController ui)
    {
        Children(ui.increaseSkillMenuGroup, 2);
        Held(ui.increaseSkillMenuGroup.transform.GetChild(0).gameObject, ui.ChangeSkillAmountToImpliment, 1, ui.HaltSkillIncrease);
        Held(ui.increaseSkillMenuGroup.transform.GetChild(1).gameObject, ui.ChangeSkillAmountToImpliment, -1, ui.HaltSkillIncrease);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("IncreaseSkillButton", ui.increaseSkillMenuGroup.transform).onClick, ui.IncreaseSelectedSkill);
        for (int i = 0; i < ui.levelUpTabs.Count; i++)
        {
            ui.levelUpTabs[i].name = "Tab_SlotTab_" + (i + 1);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.levelUpTabs[i].gameObject.AddComponent<Button>().onClick, ui.IncreaseSkillsToggle);
        }
        // The details of a picked entry show in the detail panel (a skill's from the grid's info
        // button, a new ability's or a trait's from the list's detail buttons), which closes with
        // its own button. The abilities tab's talent slot shows the hero's talent.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.skillInfoButton.GetComponent<Button>().onClick, ui.FetchAbilityDetails);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.skillDetailButton.onClick, ui.FetchAbilityDetails);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.traitDetailButton.onClick, ui.ShowTraitInfo);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(NamedButton("CloseButton", ui.skillDetailPanel.transform).onClick, ui.CloseWindow, ui.skillDetailPanel);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.specialAbilitySlot.transform.GetChild(0).gameObject.AddComponent<Button>().onClick, ui.FetchSpecialAbilityStats);
        // The list's back button closes it; from the traits to buy, the return button goes back to
        // the hero's own; at creation a picked trait is taken with the add button. The + (or −)
        // by a picked ability or spell puts it in (or takes it out of) the quick slots. The
        // spell grid's arrows page the abilities or spells; the list's arrows stop scrolling when
        // let go.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.skillsBackButton.onClick, ui.NewSkillsBackButton);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.traitReturnButton.onClick, ui.ToggleTraitsMenu, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.addTraitButton.onClick, Manager<Database>().SelectTrait);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.addOrRemoveASButton.onClick, ui.PrepQuickSlotPlacement);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.addOrRemoveASButton.onClick, ui.PlaceSkillInQuickBar);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.upSpellsButton.onClick, ui.ChangeSpellIndex, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.downSpellsButton.onClick, ui.ChangeSpellIndex, 1);
        foreach (Button arrow in new[] { ui.upButtonTrait, ui.downButtonTrait })
        {
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(arrow.gameObject, EventTriggerType.PointerUp), ui.MoveStopSkillHolder);
        }
        // The sheet's stats page holds the tab to the resistances (shown while the stats are).
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(NamedButton("ShowResistButton", ui.tertiaryIndicatorHolder.transform).onClick, ui.ToggleShowResist, "Resist");
    }

    // An arrow that counts while held: pressed it starts, let go it stops.
    static void Held(GameObject arrow, UnityEngine.Events.UnityAction<int> press, int amount, UnityEngine.Events.UnityAction letGo)
    {
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(OnPointer(arrow, EventTriggerType.PointerDown), press, amount);
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(arrow, EventTriggerType.PointerUp), letGo);
    }

    // The party's parts. The formation panel holds the twelve places and its back button
    // to the inventory. A hero is dismissed from the dismiss button on his party slot (its part 0,
    // shown while his inventory is open) or in talk: it opens the dismiss question (the
    // controller steps through its yes and no), whose yes dismisses him and whose no keeps him.
    // The character picker's part 2 closes it.
    static void WireParty(UIController ui, BookController book)
    {
        if (ui.formationUIElements.Count == 0)
        {
            Transform panel = Child("FormationPanel", ui.transform, true);
            panel.gameObject.AddComponent<Image>();
            ui.formationSlots.ForEach(slot => slot.transform.SetParent(panel, false));
            UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("FormationBackButton", panel).onClick, ui.FormationBackButton);
            ui.formationUIElements.Add(panel.gameObject);
        }
        // The pad's formation list: the back button, then the twelve places (the pad starts on
        // the first, index 1) in their rows of four.
        List<GameObject> places = ui.formationSlots.ConvertAll(slot => slot.gameObject);
        places.Insert(0, ui.formationUIElements[0].transform.Find("FormationBackButton").gameObject);
        PadButtons(Manager<ButtonLists>().formationButtons, 4, places.ToArray());
        PartyController party = Manager<PartyController>();
        GameObject question = ui.dismissController.gameObject;
        List<Button> dismissButtons = ui.ui_playerSlots.ConvertAll(slot => slot.transform.GetChild(0).gameObject.AddComponent<Button>());
        dismissButtons.Add(book.dismissButton);
        foreach (Button dismiss in dismissButtons)
        {
            UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(dismiss.onClick, question.SetActive, true);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(dismiss.onClick, party.DismissPopUp);
        }
        Button yes = NamedButton("YesButton", question.transform);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(yes.onClick, party.DismissCharacter);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(yes.onClick, question.SetActive, false);
        Button no = NamedButton("NoButton", question.transform);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(no.onClick, question.SetActive, false);
        Manager<ButtonLists>().dismissButtons.AddRange(new[] { yes.gameObject, no.gameObject });
        GameObject close = ui.charSelectMenu.transform.GetChild(2).gameObject;
        close.name = "CloseCharacterSelect";
        UnityEditor.Events.UnityEventTools.AddPersistentListener(close.AddComponent<Button>().onClick, party.CloseCharacterSelect);
    }

    // A town laid out for training: a spot for each hero to wait at, two skill kiosks and a spell
    // kiosk (a hero left there trains the spell picked for him).
    public const string TrainingGrounds = "town_Training_Grounds";

    static void DesignTrainingGrounds(string sceneName, SpawnEntites spawner)
    {
        if (sceneName != TrainingGrounds)
        {
            return;
        }
        Transform scene = spawner.transform.parent;
        foreach (string hero in new[] { "Lannon", "Arbo", "Mira", "Oskar", "Rennet", "Tobin", "Wren" })
        {
            Transform spot = Child(hero, scene, false);
            spot.position = new Vector3(10, 4, 0);
            scene.GetComponent<SceneController>().characterLocations.Add(spot.gameObject);
        }
        Kiosk(scene, "Awareness", new Vector2(4, 4));
        Kiosk(scene, "Stealth", new Vector2(3, 5));
        Kiosk(scene, "Spell", new Vector2(4, 3)).setSpell = true;
    }

    // A skill kiosk: its slider and the pictures of its hero and of the training.
    static KioskController Kiosk(Transform scene, string skill, Vector2 at)
    {
        Transform go = Child(skill + "Kiosk", scene, false);
        go.position = at;
        go.gameObject.AddComponent<BoxCollider2D>();
        KioskController kiosk = go.gameObject.AddComponent<KioskController>();
        kiosk.skillToAdvance = kiosk.mySkillDisplayName = skill;
        kiosk.trainingTitle = skill + " Kiosk";
        kiosk.trainingText = "A hero left here trains " + skill + ".";
        kiosk.mySlider = Child("Slider", go, true).gameObject.AddComponent<Slider>();
        kiosk.charImage = Child("Hero", go, true).gameObject.AddComponent<Image>();
        kiosk.trainingImage = Child("Training", go, true).gameObject.AddComponent<Image>();
        return kiosk;
    }

    // For tests: a dialogue's invoker node recruiting a hero, as the game fires it: a copy of the
    // invoker template with the action, switched on.
    public static void Recruit(string hero)
    {
        Invoker invoker = Object.Instantiate(Tracker.ST.invoker.gameObject).GetComponent<Invoker>();
        invoker.functionToInvoke = "AddNewMemberToParty";
        invoker.otherName = invoker.substituteName = hero;
        invoker.genericBool = true;
        invoker.gameObject.SetActive(true);
        EngineLoop.RunFrames(1);
    }
}

public static partial class Placeholders
{
    // Heroes who can be met and recruited (after the starting two in the party's collection).
    public static readonly string[] Recruits = { "Mira", "Oskar", "Rennet", "Tobin", "Wren" };

    // The starting heroes' talents as their sheets name them (the abilities tab's talent slot and
    // the talent button's tooltip show them), with what they do.
    public static readonly string[] Talents = { "Farsight", "Keen Nose" };
    static readonly string[] talentTexts = { "Sees far.", "Smells what is hidden." };

    static void RegisterProgression()
    {
        for (int i = 0; i < Heroes.Length; i++)
        {
            EntityStats hero = Resources.Load<GameObject>("Prefabs/Characters/" + Heroes[i]).GetComponent<EntityStats>();
            hero.specialAbilityName = Talents[i];
            hero.specialAbilityText = talentTexts[i];
        }
        // The burst that a level-up or a respec plays: a sprite that grows and turns.
        Prefab("Prefabs/Effects/lvl_up_1-1").AddComponent<LevelUpEffect>();
        // An iron set (three pieces give each piece the set's bonus) and a two-handed hammer too
        // heavy for most, held in the weapon slot; Oskar comes wearing them, Rennet wears two of
        // the pieces.
        Item("Prefabs/Items/Armor/iron_helm_1-1", new ItemBase { prefabName = "iron_helm_1-1", m_ItemType = ItemBase.ItemType.Armor, m_BodyPlacement = ItemBase.BodyPlacement.Head,
            identifiedName = "Iron Helm", setName = "Ironclad", armorRating = 2, itemAttributeModifiers = { Data(new ItemAttributeModifier { modRES = 1 }) } });
        Item("Prefabs/Items/Armor/iron_cuirass_1-1", new ItemBase { prefabName = "iron_cuirass_1-1", m_ItemType = ItemBase.ItemType.Armor, m_BodyPlacement = ItemBase.BodyPlacement.Chest,
            identifiedName = "Iron Cuirass", setName = "Ironclad", armorRating = 4 });
        Item("Prefabs/Items/Armor/iron_greaves_1-1", new ItemBase { prefabName = "iron_greaves_1-1", m_ItemType = ItemBase.ItemType.Armor, m_BodyPlacement = ItemBase.BodyPlacement.Feet,
            identifiedName = "Iron Greaves", setName = "Ironclad", armorRating = 1 });
        Item("Prefabs/Items/Weapon/war_hammer_1-1", new ItemBase { prefabName = "war_hammer_1-1", m_ItemType = ItemBase.ItemType.Weapon, m_WeaponType = ItemBase.WeaponType.TwoHanded,
            m_WeaponClass = ItemBase.WeaponClass.Hammer, m_BodyPlacement = ItemBase.BodyPlacement.Weapon, identifiedName = "War Hammer", strReq = 16, strReqTwoHanded = 16, itemAttributeModifiers = { Data(new ItemAttributeModifier { modToHit = 2 }) } });
        foreach (string hero in Recruits)
        {
            Sheet("Characters/" + hero + "_atlas_1");
            EntityStats stats = Entity("Prefabs/Characters/" + hero).GetComponent<EntityStats>();
            Stats(stats, 12, 11, 10, 9, 12, 10);
            stats.entityController.isHero = true;
            // People: humanoid, of the human kind.
            stats.isHumanoid = true;
            stats.GetComponent<FeatController>().m_CreatureType = FeatController.CreatureType.Human;
            stats.naturalWeapon = "fists_1-1";
            // The marker an entity in the world shows to keep others off its tile.
            stats.myBuffer = Part(stats.gameObject, "Buffer");
            if (hero == "Oskar")
            {
                stats.initialItems[1] = "Armor/iron_helm_1-1/Default/Standard";
                stats.initialItems[3] = "Weapon/war_hammer_1-1/Default/Standard";
                stats.initialItems[4] = "Armor/iron_cuirass_1-1/Default/Standard";
                stats.initialItems[10] = "Armor/iron_greaves_1-1/Default/Standard";
            }
            if (hero == "Rennet")
            {
                stats.initialItems[1] = "Armor/iron_helm_1-1/Default/Standard";
                stats.initialItems[4] = "Armor/iron_cuirass_1-1/Default/Standard";
            }
        }
    }
}
