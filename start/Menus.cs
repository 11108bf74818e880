// The start's part for the menus and panels of a running game: the panels' parts
// that the code reaches by child index, the party slots and quick slots, the achievements, and
// the references that a scene leaves empty until the game fills them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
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

    static void WireMenus(UIController ui, Database database)
    {
        // The main menu's texts (made up) and its panels, hidden until asked for: the changelog,
        // the music and sound credits, the review request and the creation screen.
        database.changeLogReader = new TextAsset("v1.0.0: the first release.");
        database.attributionReader = new TextAsset("Music and sounds: made up for the run.");
        // A click on the intro picture (or Escape, or Enter) skips the intro.
        GameObject intro = database.introImage.gameObject;
        Button skip = intro.GetComponent<Button>() ?? intro.AddComponent<Button>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(skip.onClick, database.SkipIntroAnimation);
        intro.AddComponent<EscController>().thisButton = skip;
        intro.AddComponent<EnterController>().thisButton = skip;
        // The second menu button's fifth part marks where the review request shows. The
        // controller steps through the menu's buttons.
        Children(database.introButtons[1], 5);
        Manager<ButtonLists>().introButtons.Clear();
        Manager<ButtonLists>().introButtons.AddRange(database.introButtons);
        foreach (GameObject panel in new[] { database.changeLogDsisplay, database.musicSoundDisplay, Manager<Tracker>().leaveReviewRequest.gameObject, ui.characterCreationUI, ui.locationSelectMenu })
        {
            panel.SetActive(false);
        }
        // The open stash's panel is shut until a stash opens.
        ui.stashInventoryElements.ForEach(part => part.SetActive(false));
        // The universal invoker's children are the invokers items call; its own target entity is
        // a selection in the world, none in this scene.
        Invoker invoker = Manager<Invoker>();
        while (invoker.transform.childCount > 0)
        {
            Object.DestroyImmediate(invoker.transform.GetChild(0).gameObject);
        }
        invoker.entity = null;
        invoker.director = null;
        // The alert and input scrolls are the objects of their controllers.
        Object.DestroyImmediate(ui.alertScroll);
        ui.alertScroll = ui.alertController.gameObject;
        Object.DestroyImmediate(ui.inputScroll);
        ui.inputScroll = ui.inputController.gameObject;
        // The controller steps through the alert's buttons.
        AlertController alert = ui.alertController;
        Manager<ButtonLists>().alertButtons.AddRange(new[] { alert.continueButton, alert.continueButton2, alert.yesButton.gameObject, alert.noButton.gameObject });
        // The alert's continue, close and no buttons close it, its yes runs what it asks; the
        // yes/no prompt's buttons and the input prompt's OK press their handlers.
        foreach (GameObject close in new[] { alert.continueButton, alert.continueButton2, alert.largeCloseButton.gameObject, alert.smallCloseButton.gameObject, alert.noButton.gameObject })
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(close.GetComponent<Button>().onClick, alert.ClickCycle);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(alert.yesButton.onClick, alert.YesButton);
        BinaryChoiceController choice = Manager<BinaryChoiceController>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(choice.yesButton.onClick, choice.YesButton);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(choice.noButton.onClick, choice.NoButton);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.inputController.okButton.onClick, ui.inputController.ApplyInputField);
        // The input field shows a placeholder text until something is typed.
        ui.inputController.inputField.placeholder = Child("Placeholder", ui.inputController.inputField.transform, true).gameObject.AddComponent<Text>();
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
        // The credits panel's page with its parts; the ending's credits swap parts 3 and 11 for
        // part 12, hidden until then.
        Children(ui.creditsUIElements[0], 1);
        Children(ui.creditsUIElements[0].transform.GetChild(0).gameObject, 13);
        ui.creditsUIElements[0].transform.GetChild(0).GetChild(12).gameObject.SetActive(false);
        // A click on a party slot opens (or closes) that hero's inventory; the controller steps
        // through the slots as the player buttons.
        foreach (GameObject slot in ui.ui_playerSlots)
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(slot.AddComponent<Button>().onClick, ui.ToggleInventory);
        }
        Manager<ButtonLists>().playerButtons.Clear();
        Manager<ButtonLists>().playerButtons.AddRange(ui.ui_playerSlots);
        // The six slots by name are those slots (the first is the leader's).
        for (int i = 0; i < 6; i++)
        {
            Object.DestroyImmediate((GameObject)typeof(UIController).GetField("ui_playerSlot_" + (i + 1)).GetValue(ui));
            typeof(UIController).GetField("ui_playerSlot_" + (i + 1)).SetValue(ui, ui.ui_playerSlots[i]);
        }
        Children(ui.statIconHolder, 2);
        // The menu's stat buttons: their point markers and the last one's two extra parts.
        foreach (GameObject button in ui.statsLineUp)
        {
            Children(button, 3);
        }
        // The last one sits in a group of its own, which the layout puts on the first moon gem
        // (UIController.InitializeAndButtonSetup.cs:122 moves the parent; in the canvas it moved every part of the UI).
        ui.statsLineUp[7].transform.SetParent(Child("MoonGemGroup", ui.transform, true), false);
        // The eight quick slots, each showing its choice's icon.
        Children(ui.quickSlotHolder, 8);
        // Parts whose box the code shows and hides (or moves) through the part.
        Box(ui.abilityPointsDisplays[2], ui.unlockTraitsText, ui.traitReturnButton, ui.tierInfo, database.versionNumber);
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
        WireQuestPanel(ui);
        WireButtonLineUps(ui);
        WireConfirmation(Manager<ConfirmationController>());
        WireMainMenu(ui, database);
    }

    // The confirmation's question (the sell-all menu asks it) is answered with its yes, which
    // runs what it asks, or its no, which closes it.
    static void WireConfirmation(ConfirmationController confirmation)
    {
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("YesButton", confirmation.transform).onClick, confirmation.ExecuteInvoker);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("NoButton", confirmation.transform).onClick, confirmation.CloseMenu);
    }

    // The main menu's six buttons. The changelog's is the sixth (closing the changelog puts the
    // highlight back on it); the others, in the designer's order: a new game (its intro not
    // skipped), the settings (with the saves), the music and sound credits, a link (made up), quit.
    // The changelog and the credits each close with a button of their own.
    static void WireMainMenu(UIController ui, Database database)
    {
        List<Button> menu = database.introButtons.ConvertAll(button => button.GetComponent<Button>());
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(menu[0].onClick, database.ShowCharacterCreationUI, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(menu[1].onClick, ui.ToggleSettings);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(menu[2].onClick, database.ToggleMusicSoundAttribution);
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(menu[3].onClick, database.OpenURL, "https://example.org/");
        UnityEditor.Events.UnityEventTools.AddPersistentListener(menu[4].onClick, database.QuitGame);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(menu[5].onClick, database.ToggleChangeLog);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CloseButton", database.changeLogDsisplay.transform).onClick, database.ToggleChangeLog);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CloseButton", database.musicSoundDisplay.transform).onClick, database.ToggleMusicSoundAttribution);
        // The settings' preferences page waits hidden until the settings show it (open, the
        // settings' first toggle at start goes back to the settings instead of closing them).
        ui.settingsPreferencesElements[0].SetActive(false);
        // The pad's highlight starts on the new game's button when the menu shows. The hint to
        // hold Start shows only while the keys are shown (UIJoystickController.ShowKeys); while it
        // shows, no South or Enter press goes through (EnterController).
        Object.DestroyImmediate(database.joyButtonTarget);
        database.joyButtonTarget = database.introButtons[0];
        Manager<KeyMapperController>().holdStartText.SetActive(false);
    }

    // The buttons of a level's screen: the menu button (its first upper left button) opens the
    // settings, the second is the lore dropdown; the action bar's buttons light the torch (0),
    // search (1, a dropdown), camp (2), act (3, a dropdown), use the leader's talent (4), open
    // the map (5) and sneak (6), part 7 marks a place; the inventory's first tab shows the
    // inventory alone. The hotkeys press these buttons.
    static void WireButtonLineUps(UIController ui)
    {
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.upperLeftButtons[0].GetComponent<Button>().onClick, ui.ToggleSettings);
        Dropdown(ui.upperLeftButtons, 1, ui.loreDropdown, "LoreOption");
        Dropdown(ui.buttonLineUp, 1, ui.searchDropdown, "SearchOption");
        Dropdown(ui.buttonLineUp, 3, ui.actionDropdown, "ActionOption");
        Button[] bar = new Button[7];
        foreach (int i in new[] { 0, 2, 4, 5, 6 })
        {
            bar[i] = ui.buttonLineUp[i].AddComponent<Button>();
        }
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(bar[0].onClick, Manager<ToggleLight>().ToggleTorch, true);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(bar[2].onClick, Manager<ToggleLight>().ToggleCampFire);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(bar[4].onClick, Manager<AbilityDetails>().ChooseTalent);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(bar[5].onClick, ui.ToggleMap);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(bar[6].onClick, Manager<PlayerController>().ToggleStealth, true);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.statsLineUp[0].AddComponent<Button>().onClick, ui.SetInventoryOnlyState, true);
        // The recipe book's back button: from a recipe to the list, from the list out.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.recipeBackButton.GetComponent<Button>().onClick, ui.RecipesBackButton);
    }

    // A dropdown in its line-up, named for its handler: its one part is the hidden template of
    // its list (a viewport, its content and an item, a toggle with its option's image and its
    // label), which carries the detector that pauses the game while the list shows.
    static void Dropdown(List<GameObject> lineUp, int place, Dropdown dropdown, string name)
    {
        Object.DestroyImmediate(lineUp[place]);
        lineUp[place] = dropdown.gameObject;
        dropdown.name = name;
        Transform template = Child("Template", dropdown.transform, true);
        template.gameObject.AddComponent<Image>();
        template.gameObject.AddComponent<DropDownDetector>().self = dropdown.gameObject;
        Transform item = Child("Item", Child("Content", Child("Viewport", template, true), true), true);
        item.gameObject.AddComponent<Toggle>();
        dropdown.itemImage = Child("ItemImage", item, true).gameObject.AddComponent<Image>();
        dropdown.itemText = Child("ItemLabel", item, true).gameObject.AddComponent<Text>();
        dropdown.template = (RectTransform)template;
        template.gameObject.SetActive(false);
    }

    // The quest panel opens on its list (the quest's page hidden). A list row (a hidden template):
    // parts 0 and 1 its ends, part 4 the row's button with its label, mark and new-quest badge,
    // parts 6 and 7 edges whose distance makes a row's size. A phase row (hidden): its label, its
    // circle and two edges. The quest giver's picture shares a box with the phase details (part
    // 2: two labels and two arrows, hidden).
    static void WireQuestPanel(UIController ui)
    {
        ui.individualQuestDisplay.SetActive(false);
        Children(ui.questNameSetup, 8);
        Object.DestroyImmediate(ui.questNameSetup.transform.GetChild(4).gameObject);
        Transform rowButton = ui.questNameButton.transform;
        rowButton.SetParent(ui.questNameSetup.transform, false);
        rowButton.SetSiblingIndex(4);
        rowButton.gameObject.AddComponent<ButtonTile>();
        foreach (Component part in new Component[] { ui.questNameText, ui.questNameImage, ui.allQuestsNewIndicator.transform })
        {
            part.transform.SetParent(rowButton, false);
        }
        // A row's button shows its quest (the button is named for it).
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(ui.questNameButton.onClick, ui.SetQuestNum, ui.questNameButton);
        ui.questNameSetup.SetActive(false);
        // The list's check boxes switch the filter their names give; the arrows by the reward
        // step through the quest's item rewards.
        foreach (string filter in new[] { "showDoneQuests", "showAllQuests", "showFetchQuests", "showKillQuests", "showLeadQuests" })
        {
            GameObject box = (GameObject)typeof(UIController).GetField(filter + "CheckBox").GetValue(ui);
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(box.AddComponent<Button>().onClick, ui.SetQuestSortType, filter);
        }
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.cycleQuestItemButtons[0].onClick, ui.AddQuestItemNum, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.cycleQuestItemButtons[1].onClick, ui.AddQuestItemNum, 1);
        Labels(ui.phaseSetup, 4, 0);
        ui.phaseSetup.SetActive(false);
        Box(ui.questGiverImage);
        Children(ui.questGiverImage.transform.parent.gameObject, 3);
        GameObject details = ui.questGiverImage.transform.parent.GetChild(2).gameObject;
        Labels(details, 4, 0, 1);
        details.SetActive(false);
        WireQuestPages(ui, details);
    }

    // The quest list's page buttons step a page of fourteen rows; the quest page's arrows show the
    // previous and next quest; the giver's picture opens the phase details, whose arrows (parts 2
    // and 3) step a pair of phases; the panel's back button goes from a quest to the list, from
    // the list out.
    static void WireQuestPages(UIController ui, GameObject details)
    {
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.pageUpButton.onClick, ui.IncreaseQuestStartNum, -14);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ui.pageDownButton.onClick, ui.IncreaseQuestStartNum, 14);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("PreviousQuest", ui.individualQuestDisplay.transform).onClick, ui.CycleQuestsLeft);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("NextQuest", ui.individualQuestDisplay.transform).onClick, ui.CycleQuestsRight);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.questGiverImage.gameObject.AddComponent<Button>().onClick, ui.OpenQuestText);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(details.transform.GetChild(2).gameObject.AddComponent<Button>().onClick, ui.ChangePhaseInfoNumber, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(details.transform.GetChild(3).gameObject.AddComponent<Button>().onClick, ui.ChangePhaseInfoNumber, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("QuestsBack", ui.questUIElements[0].transform).onClick, ui.QuestsBackButton);
        // The pad walks the quest page's arrows, the phase and reward arrows, the giver's picture
        // and back (the first is where the highlight starts), and the list's filters and page
        // buttons after the rows, then back.
        ButtonLists lists = Manager<ButtonLists>();
        GameObject back = ui.questUIElements[0].transform.Find("QuestsBack").gameObject;
        PadButtons(lists.individualQuestButtons, 2, ui.individualQuestDisplay.transform.Find("PreviousQuest").gameObject, ui.individualQuestDisplay.transform.Find("NextQuest").gameObject,
            details.transform.GetChild(2).gameObject, details.transform.GetChild(3).gameObject, ui.cycleQuestItemButtons[0].gameObject, ui.cycleQuestItemButtons[1].gameObject,
            ui.questGiverImage.gameObject, back);
        PadButtons(lists.questListButtons, 5, ui.showDoneQuestsCheckBox, ui.showAllQuestsCheckBox, ui.showFetchQuestsCheckBox, ui.showKillQuestsCheckBox, ui.showLeadQuestsCheckBox,
            ui.pageUpButton.gameObject, ui.pageDownButton.gameObject);
        lists.questListButtons.Add(back);
        // The list and the quest's page with their parts stand in the panel, which shows and hides
        // them (closed on a quest's page, the page stays shown in it).
        InWindow(ui.questUIElements[0].transform, ui.showDoneQuestsCheckBox, ui.showAllQuestsCheckBox, ui.showFetchQuestsCheckBox, ui.showKillQuestsCheckBox, ui.showLeadQuestsCheckBox,
            ui.pageUpButton.gameObject, ui.pageDownButton.gameObject, ui.cycleQuestItemButtons[0].gameObject, ui.cycleQuestItemButtons[1].gameObject, ui.allQuestsDisplay,
            ui.individualQuestDisplay, ui.questGiverImage.transform.parent.gameObject);
    }


    // Puts each part in a box of its own in its place (a part made for a script's field sits
    // under the script's object, which the code would otherwise hide as the part's box).
    static void Box(params Component[] parts)
    {
        foreach (Component part in parts)
        {
            Transform box = Child(part.name + "Box", part.transform.parent, true);
            box.gameObject.AddComponent<Image>();
            part.transform.SetParent(box, false);
        }
    }
}
