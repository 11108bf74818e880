// The start's scene building, saves, settings and controls: what the first scene's designer set on
// the save slots, the settings window and the key-mapping window (slider ranges, the labels of the
// key bindings, the script that applies the saved settings when the scene starts). Values are made
// up for the run where the code does not name them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    // The keyboard bindings that the key-mapping window lists: each label is named after the
    // KeyMapperController field it shows (the code finds the field by the label's name).
    static readonly string[] keyboardBindings =
    {
        "upKey", "leftKey", "downKey", "rightKey", "campKey", "torchKey", "searchKey", "loreKey", "actionKey", "talentKey",
        "mapKey", "stealthKey", "inventoryKey", "questsKey", "interact", "skip",
        "ability0Key", "ability1Key", "ability2Key", "ability3Key", "ability4Key", "ability5Key", "ability6Key", "ability7Key",
    };

    static void WireOptions()
    {
        SettingsController settings = Manager<SettingsController>();
        KeyMapperController keyMapper = Manager<KeyMapperController>();
        // The on-screen keyboard shows only while a text prompt is open.
        Manager<OnScreenKeyboard>().gameObject.SetActive(false);
        UIController ui = Manager<UIController>();
        Tracker tracker = Manager<Tracker>();
        // What a save gathers from and a load rebuilds: the player, the party under its manager.
        Database database = Manager<Database>();
        database.thePlayer = tracker.player;
        database.partyManager = tracker.partyManager;
        database.gameManager = tracker.gameManager;
        // The game's version, stamped on saves (made up: later than every version the code
        // migrates saves from).
        database.currentVersion = "1.2.3.1";
        // The messages that flash up and fade ("QuickSaving...", "AutoSaving...", alerts).
        foreach (Text message in new[] { tracker.saveText, tracker.alertText, tracker.overTopText, tracker.endingText })
        {
            if (message.GetComponent<FadeToNothing>() == null)
            {
                FadeToNothing fader = message.gameObject.AddComponent<FadeToNothing>();
                fader.thisText = message;
                fader.fadeSpeed = 1;
                fader.turnOffOnFade = true;
            }
        }
        // A load sets the stealth button's picture (walking, sneaking).
        List<Sprite> stealthSprites = Manager<PlayerController>().stealthSprites;
        while (stealthSprites.Count < 2)
        {
            stealthSprites.Add(BlankSprite());
        }
        // The save window: its slots in a scrolled list, the last-used save (slot button 12) with
        // its time beside it, and last the marker put on the last-used slot.
        Transform marker = ui.saveLoadTab.transform.GetChild(0);
        Transform list = Child("SlotList", Child("Viewport", ui.saveLoadTab.transform, true), true);
        Transform lastSave = Child("LastSave", ui.saveLoadTab.transform, true);
        marker.SetAsLastSibling();
        for (int i = 0; i < ui.saveLoadButtons.Count; i++)
        {
            // A save slot: its frame and icon, the picture of the saved game, the time it was saved;
            // a press saves to, loads, restores or deletes that slot.
            GameObject slot = ui.saveLoadButtons[i];
            slot.transform.SetParent(i < 12 ? list : lastSave, false);
            Children(slot, 3);
            Child("SaveTime", slot.transform, true).gameObject.AddComponent<Text>();
            if (i < 12)
            {
                UnityEditor.Events.UnityEventTools.AddIntPersistentListener(slot.GetComponent<Button>().onClick, database.SetSaveIndex, i);
            }
        }
        Child("LastSaveTime", lastSave, true).gameObject.AddComponent<Text>();
        // The import button switches where saves are read from (the app's own assets or the data
        // folder) and reads the slots there.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(database.importButton.onClick, database.ImportSavesFromPC);
        WireSaveButtons(ui, database);
        // The window's frame, tinted for restoring and deleting.
        Children(ui.saveLoadRect, 1);
        foreach (GameObject button in ui.statsLineUp)
        {
            // A stat button's frame and its expand arrow (loading a game resets the arrow).
            Children(button, 2);
        }
        // The settings' thumbstick panel (hidden with the settings) shows the sticks' dummies,
        // which are dragged to place the on-screen sticks, and its button that puts them back.
        ButtonLocationManager sticks = Manager<ButtonLocationManager>();
        Transform sticksPanel = Child("ThumbstickPanel", sticks.transform, true);
        foreach (GameObject part in new[] { sticks.thumbStickDisplay, sticks.leftDummyThumbstick, sticks.rightDummyThumbstick })
        {
            part.transform.SetParent(sticksPanel, false);
        }
        sticks.leftDummyThumbstick.AddComponent<DragThumbstick>().isLeft = true;
        sticks.rightDummyThumbstick.AddComponent<DragThumbstick>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(sticks.resetThumbsticksButton.onClick, sticks.ResetThumbstickPositions);
        WireControlButtons(keyMapper, sticks, ui.saveButton.transform.parent);
        WireAchievements(database);
        WireBestiary(ui);
        // The gamepad walks the same slot buttons.
        Manager<ButtonLists>().saveLoadButtons = new List<GameObject>(ui.saveLoadButtons);
        // The gamepad's highlight frame is a UI object that sizes and places itself.
        ButtonHighlighter highlighter = Manager<ButtonHighlighter>();
        highlighter.thisRT = highlighter.gameObject.AddComponent<RectTransform>();

        // Applies the saved settings to the sliders and the audio when the scene starts; pauses
        // the audio when the game loses focus.
        settings.gameObject.AddComponent<ImplimentSettings>();
        settings.gameObject.AddComponent<AppFocus>();

        // Slider ranges: steps the code clamps or labels (frame rate and zoom 1-4, difficulty
        // Easy 0.5 to Nightmare 3, tiredness None 0 to Inhumane 3); the others made up around
        // their defaults.
        Range(settings.framerateSlider, 1, 4);
        Range(settings.zoomSlider, 1, 4);
        Range(settings.directDifficultySlider, 0.5f, 3);
        Range(settings.tiredSlider, 0, 3);
        Range(settings.dpiSlider, 0.25f, 2);
        Range(settings.combatSpeedSlider, 1, 4);
        Range(settings.combatEntrySpeedSlider, 1, 4);
        Range(settings.windowSlider, 0.25f, 2);
        WireSettings(settings);

        // The gamepad labels are joyB0 to joyB7, in that order; the keyboard labels follow them.
        for (int i = 0; i < keyMapper.textForJoystickReassignment.Count; i++)
        {
            keyMapper.textForJoystickReassignment[i].name = "joyB" + i;
            keyMapper.textForJoystickReassignment[i].text = "Button " + i;
        }
        keyMapper.textForKeyboardReassignment = new List<Text>();
        foreach (string binding in keyboardBindings)
        {
            GameObject label = new GameObject(binding, typeof(RectTransform));
            label.transform.SetParent(keyMapper.transform.parent, false);
            keyMapper.textForKeyboardReassignment.Add(label.AddComponent<Text>());
        }
        // The prompts that ask for the new button or key: each text in the box that the code
        // shows and hides (else it would hide the key mapper with the gamepad's labels).
        Box(keyMapper.newKeyDisplay, keyMapper.newKeyDisplay2);
        // A binding's label is pressed to listen for its new button or key.
        foreach (Text label in keyMapper.textForJoystickReassignment)
        {
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Text>(Press(label).onClick, keyMapper.BeginListeningForInput, label);
        }
        foreach (Text label in keyMapper.textForKeyboardReassignment)
        {
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Text>(Press(label).onClick, keyMapper.BeginListeningForKeyInput, label);
        }
        WireOptionPadLists(ui, settings, keyMapper, sticks);
    }

    // The option windows' parts that the pad and the keys walk (the lists the code hands them).
    static void WireOptionPadLists(UIController ui, SettingsController settings, KeyMapperController keyMapper, ButtonLocationManager sticks)
    {
        ButtonLists lists = Manager<ButtonLists>();
        // The settings window's buttons, Save first (Database.SetSettingsButtons starts there).
        Transform window = ui.saveButton.transform.parent;
        PadButtons(lists.settingsButtons, 1, ui.saveButton, window.Find("LoadButton").gameObject, window.Find("RestoreButton").gameObject,
            window.Find("KeyBindingButton").gameObject, window.Find("AchievementsButton").gameObject, Manager<Database>().bugReportButton.gameObject);
        // They stand in the settings window (what ToggleSettings shows), places kept.
        InWindow(ui.settingsUIElements[0].transform, lists.settingsButtons.ToArray());
        // The achievements' icons, a grid right of the settings' buttons (SetAchievementButtons
        // adds them to the settings' list).
        PadButtons(lists.achievementButtons, 7, new Vector3(500, 600, 0), Manager<AchievementController>().achievementImages.ConvertAll(icon => icon.gameObject).ToArray());
        // The preferences page: the setting rows (the pad's stick moves the highlighted one's
        // slider), the check boxes, the resolution buttons and the apply buttons.
        List<GameObject> preferences = new List<GameObject>();
        foreach (string row in new[] { "MVolume", "SFXVolume", "DPISet", "FramerateSet", "ZoomSet", "CombatSPD", "CombatESPD", "DirectDifficulty", "TiredValue" })
        {
            preferences.Add(settings.musicSlider.transform.parent.Find(row).gameObject);
        }
        foreach (Component part in new Component[] { settings.autoSaveImage, settings.windowedImage, settings.combatTextSprite, settings.tabbedAudioSprite, settings.mouseWJoystickSprite,
            settings.idleAnimationsSprite, settings.hpOnBarSprite, settings.askLootSprite, settings.noUIOutline, settings.resNativeButton, settings.resDefaultButton,
            settings.applyButton, settings.applyWindowChanges })
        {
            preferences.Add(part.gameObject);
        }
        PadButtons(lists.preferencesButtons, 2, preferences.ToArray());
        // The text prompt: its field, and under it its OK button.
        PadButtons(lists.inputButtons, 1, ui.inputController.inputField.gameObject, ui.inputController.okButton.gameObject);
        // The key bindings: the gamepad's, the keyboard's, then the two defaults buttons.
        List<GameObject> bindings = keyMapper.textForJoystickReassignment.ConvertAll(label => label.gameObject);
        bindings.AddRange(keyMapper.textForKeyboardReassignment.ConvertAll(label => label.gameObject));
        bindings.Add(keyMapper.transform.parent.Find("KeyboardDefaultsButton").gameObject);
        bindings.Add(keyMapper.transform.parent.Find("JoystickDefaultsButton").gameObject);
        PadButtons(lists.rebindButtons, 4, bindings.ToArray());
        // The thumbstick panel: each stick's grow and shrink arrows, the dynamic stick's box and
        // the reset button.
        Transform panel = sticks.thumbStickDisplay.transform.parent;
        PadButtons(lists.thumbStickButtons, 2, panel.Find("LeftStickSize0.25").gameObject, panel.Find("RightStickSize0.25").gameObject, panel.Find("LeftStickSize-0.25").gameObject,
            panel.Find("RightStickSize-0.25").gameObject, sticks.dynamicThumbsticksButton.gameObject, sticks.resetThumbsticksButton.gameObject);
    }

    // The settings window's controls: each slider applies its setting as it moves, each check box
    // flips its own, the resolution buttons pick native (0) or default (1) sizes, the apply button
    // applies the window mode (then a restart notice shows, part 2 its button), the phone's
    // rotate button cycles the orientation.
    static void WireSettings(SettingsController settings)
    {
        Dictionary<Slider, UnityEngine.Events.UnityAction<Slider>> sliders = new Dictionary<Slider, UnityEngine.Events.UnityAction<Slider>>
        {
            { settings.masterVSlider, settings.SetMasterVolume }, { settings.sfxSlider, settings.SetSoundFXVolume }, { settings.musicSlider, settings.SetMusicVolume },
            { settings.dpiSlider, settings.SetDPI }, { settings.framerateSlider, settings.SetFramerate }, { settings.zoomSlider, settings.SetZoom },
            { settings.combatSpeedSlider, settings.SetCombatSpeed }, { settings.combatEntrySpeedSlider, settings.SetEntryCombatSpeed },
            { settings.directDifficultySlider, settings.SetDirectDifficultySlider }, { settings.tiredSlider, settings.SetTiredValue },
        };
        foreach (KeyValuePair<Slider, UnityEngine.Events.UnityAction<Slider>> slider in sliders)
        {
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(slider.Key.onValueChanged, slider.Value, slider.Key);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(settings.windowSlider.onValueChanged, settings.SetWindowSize);
        Dictionary<Graphic, UnityEngine.Events.UnityAction> presses = new Dictionary<Graphic, UnityEngine.Events.UnityAction>
        {
            { settings.autoSaveImage, settings.ToggleAutoSave }, { settings.windowedImage, settings.ToggleWindowed }, { settings.combatTextSprite, settings.ToggleCombatText },
            { settings.tabbedAudioSprite, settings.ToggleTabbedAudio }, { settings.mouseWJoystickSprite, settings.ToggleMouseWJoystick },
            { settings.idleAnimationsSprite, settings.ToggleIdleAnimations }, { settings.hpOnBarSprite, settings.ToggleDisplayHPOnBar },
            { settings.askLootSprite, settings.ToggleAskAboutLoot }, { settings.noUIOutline, settings.ToggleNoUIOUtline },
        };
        foreach (KeyValuePair<Graphic, UnityEngine.Events.UnityAction> press in presses)
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Press(press.Key).onClick, press.Value);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(settings.applyButton.onClick, settings.ApplyWindowMode);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(settings.phoneRotateButton.GetComponent<Button>().onClick, settings.ToggleRotationMode);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(Press(settings.resNativeButton).onClick, settings.ToggleResolutionMode, 0);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(Press(settings.resDefaultButton).onClick, settings.ToggleResolutionMode, 1);
        Buttons(settings.restartNotice, 3);
        WireSettingSteps(settings);
    }

    // The settings window's Save button and, beside it, its Load and Restore buttons open the
    // save window in their mode (Restore: the slots with a backup); the save window's Delete
    // button marks the next slot pressed for deletion (the window's last part stays the marker).
    static void WireSaveButtons(UIController ui, Database database)
    {
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(ui.saveButton.GetComponent<Button>().onClick, database.EnablePopUp, "Save");
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(NamedButton("LoadButton", ui.saveButton.transform.parent).onClick, database.EnablePopUp, "Load");
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("RestoreButton", ui.saveButton.transform.parent).onClick, database.PrepToRestor);
        Button delete = NamedButton("DeleteButton", ui.saveLoadTab.transform);
        delete.transform.SetSiblingIndex(ui.saveLoadTab.transform.childCount - 2);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(delete.onClick, database.PrepToDelete);
    }

    // A setting's row, named as the pad's highlight finds it, is pressed to step its setting up
    // (down with the pad's West button held): the volumes by a step made up, the others by the
    // step their handler takes. The window's apply button applies the window mode; the battle's
    // grid button (beside the turn buttons) shows or hides the grid; the bug report button writes
    // a mail (to a made-up address) that carries the errors logged.
    static void WireSettingSteps(SettingsController settings)
    {
        Step("MVolume", settings.musicSlider, settings.SetMusicVolumeWButtons, 0.05f);
        Step("SFXVolume", settings.sfxSlider, settings.SetFXVolumeWButtons, 0.05f);
        Step("DPISet", settings.dpiSlider, settings.SetDPIWButtons, 0.125f);
        Step("FramerateSet", settings.framerateSlider, settings.SetFramerateWButtons, 1);
        Step("ZoomSet", settings.zoomSlider, settings.SetZoomWButtons, 1);
        Step("CombatSPD", settings.combatSpeedSlider, settings.SetCombatSpeedWButtons, 0.5f);
        Step("CombatESPD", settings.combatEntrySpeedSlider, settings.SetCombatEntrySpeedWButtons, 0.5f);
        Step("DirectDifficulty", settings.directDifficultySlider, settings.SetDirectDifficultyWButtons, 0.5f);
        Step("TiredValue", settings.tiredSlider, settings.SeTiredValueWButtons, 0.5f);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(settings.applyWindowChanges.onClick, settings.ApplyWindowMode);
        UIController ui = Manager<UIController>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CombatGridButton", ui.transform).onClick, ui.ToggleCombatGrid);
        Database database = Manager<Database>();
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(database.bugReportButton.onClick, database.OpenURL, "mailto:bugs@example.org?subject=Bug Report");
    }

    // A setting's row beside its slider, pressed to step the setting.
    static void Step(string row, Slider slider, UnityEngine.Events.UnityAction<float> step, float amount)
    {
        UnityEditor.Events.UnityEventTools.AddFloatPersistentListener(NamedButton(row, slider.transform.parent).onClick, step, amount);
    }

    // The settings window's key bindings button (beside its Save button) opens the key-mapping
    // window and hands the pad the window's bindings (KeyMapperController.SetKeyBindingButtons);
    // the window's two buttons put back the keyboard's and the gamepad's default bindings. The
    // thumbstick panel's arrows grow and shrink each stick by a quarter, its check box switches
    // the dynamic left stick; a stick's dummy is dragged from pointer down to pointer up.
    static void WireControlButtons(KeyMapperController keyMapper, ButtonLocationManager sticks, Transform settingsWindow)
    {
        Button keyBinding = NamedButton("KeyBindingButton", settingsWindow);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(keyBinding.onClick, keyMapper.EnableKeyBinding);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(keyBinding.onClick, keyMapper.SetKeyBindingButtons);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("KeyboardDefaultsButton", keyMapper.transform.parent).onClick, keyMapper.SetKeybaordDefaults);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("JoystickDefaultsButton", keyMapper.transform.parent).onClick, keyMapper.SetJoystickDefaults);
        Transform panel = sticks.thumbStickDisplay.transform.parent;
        foreach (float amount in new[] { 0.25f, -0.25f })
        {
            UnityEditor.Events.UnityEventTools.AddFloatPersistentListener(NamedButton("LeftStickSize" + amount, panel).onClick, sticks.ChangeLeftThumbstickSize, amount);
            UnityEditor.Events.UnityEventTools.AddFloatPersistentListener(NamedButton("RightStickSize" + amount, panel).onClick, sticks.ChangeRightThumbstickSize, amount);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(sticks.dynamicThumbsticksButton.onClick, sticks.ToggleDynamicThumbsticks);
        foreach (GameObject dummy in new[] { sticks.leftDummyThumbstick, sticks.rightDummyThumbstick })
        {
            DragThumbstick drag = dummy.GetComponent<DragThumbstick>();
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(dummy, UnityEngine.EventSystems.EventTriggerType.PointerDown), drag.MouseDown);
            UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(dummy, UnityEngine.EventSystems.EventTriggerType.PointerUp), drag.MouseUp);
        }
    }


    // The button on a part of the UI (a part that shows it, a check box, a label).
    static Button Press(Graphic part)
    {
        return part.GetComponent<Button>() ?? part.gameObject.AddComponent<Button>();
    }

    static void Range(Slider slider, float min, float max)
    {
        slider.maxValue = max;
        slider.minValue = min;
    }

    // The achievements window: an icon per achievement, the boxes that show the picked one, the
    // pop-up template that is copied when one is earned, and their pictures (blank, named as the
    // code looks them up: the earned one and the "_UF" one).
    static void WireAchievements(Database database)
    {
        database.useAchievements = true;
        AchievementController achievements = Manager<AchievementController>();
        Transform window = achievements.transform;
        // The icons show in the achievements window.
        Transform grid = Child("Icons", Manager<UIController>().achievementElements[0].transform, true);
        while (achievements.achievementImages.Count < achievementIds.Length)
        {
            achievements.achievementImages.Add(Child("Icon" + achievements.achievementImages.Count, grid, true).gameObject.AddComponent<Image>());
        }
        // An icon is pressed to show its achievement.
        foreach (Image icon in achievements.achievementImages)
        {
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(Press(icon).onClick, achievements.DisplayAchievment, icon);
        }
        foreach (Graphic shown in new Graphic[] { achievements.displayImage, achievements.achievementNameText, achievements.descriptionText, achievements.numbersText })
        {
            shown.transform.SetParent(Child(shown.name + "Box", window, true), false);
        }
        Transform popUp = Child("PopUp", window, true);
        popUp.gameObject.SetActive(false);
        achievements.popUpImage.transform.SetParent(popUp, false);
        achievements.popUpText.transform.SetParent(popUp, false);
        foreach (string id in achievementIds)
        {
            foreach (string name in new[] { id, id + "_UF" })
            {
                EngineLoop.RegisterAsset("Achievements/" + name, BlankSprite(name));
            }
        }
        WireAchievementButtons(achievements);
        if (Resources.Load<GameObject>("Prefabs/Highlighters/item_highlighter") == null)
        {
            // The frame put on a picked icon.
            GameObject highlighter = EngineLoop.NewPrefab("item_highlighter");
            highlighter.AddComponent<RectTransform>();
            highlighter.AddComponent<Image>();
            EngineLoop.RegisterAsset("Prefabs/Highlighters/item_highlighter", highlighter);
        }
    }

    // The settings window's achievements button (beside its Save button) opens the achievements;
    // the statistics board's close button closes it.
    static void WireAchievementButtons(AchievementController achievements)
    {
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("AchievementsButton", Manager<UIController>().saveButton.transform.parent).onClick, achievements.EnableAchievementWindow);
        StatTrackerController board = Manager<StatTrackerController>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CloseButton", board.theBoard.transform).onClick, board.CloseMessageBoard);
    }

    // The monster statistics panel (the bestiary): the lore line template (hidden) has its mark
    // and two edges whose distance makes a line's height, and a line is pressed for its details
    // (each copy passes itself); the progress bar template; the unlockable trait's icon and veil;
    // the filter boxes, each pressed to switch its own filter (named by the box), and the panel's
    // last buttons, which the pad links to the lines.
    static void WireBestiary(UIController ui)
    {
        Children(ui.loreTextBox, 3);
        ui.loreTextBox.transform.GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -56);
        ui.loreTextBox.AddComponent<ButtonTile>();
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(Press(ui.loreTextBox.GetComponent<Text>()).onClick, ui.FetchMonsterTraitDetails, ui.loreTextBox);
        ui.loreTextBox.SetActive(false);
        ui.loreProgressionBox.AddComponent<Slider>();
        ui.loreProgressionBox.SetActive(false);
        Children(ui.monsterTraitUnlock.gameObject, 2);
        foreach (GameObject checkBox in new[] { ui.showMonsterAllCheckBox, ui.showMonsterSpeciesCheckBox, ui.showMonsterTypeCheckBox, ui.showMonsterBodyCheckBox })
        {
            Transform filter = Child(checkBox.name + "Filter", checkBox.transform.parent, true);
            filter.gameObject.AddComponent<ButtonTile>();
            checkBox.transform.SetParent(filter, false);
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(filter.gameObject.AddComponent<Button>().onClick, ui.SetMonsterSortType, checkBox.name.Replace("CheckBox", ""));
        }
        Children(ui.monsterStatisticsUIElements[0], 1);
        GameObject page = ui.monsterStatisticsUIElements[0].transform.GetChild(0).gameObject;
        Children(page, 11);
        page.transform.GetChild(9).gameObject.AddComponent<ButtonTile>();
        page.transform.GetChild(10).gameObject.AddComponent<ButtonTile>();
        WireMonsterPages(ui, page);
        // The designer's traits of the giant rat species, of its kind (Vermin) and of its body
        // (Basic), which the bestiary teaches (passive: nothing runs them; a species' traits go to
        // its monsters only, a kind's and a body's to every creature of that kind or body).
        TraitHolder traits = Manager<Database>().traitHolder;
        LoreTrait(traits.speciesTraits, Placeholders.Rat.Replace("_1-1", ""), "Gnawing", 1, "Gnaws through leather.");
        LoreTrait(traits.speciesTraits, Placeholders.Rat.Replace("_1-1", ""), "Skittish", 0, "Flees from fire.");
        LoreTrait(traits.typeTraits, "Vermin", "Teeming", 1, "Never comes alone.");
        LoreTrait(traits.bodyTraits, "Basic", "Flesh and Blood", 0, "Bleeds and sickens like any living body.");
    }

    // The bestiary page's arrows show the previous and next known monster and its list button
    // lists every monster the designer drew (a known one pressed shows its page); the panel's back
    // button closes it. The list's choice is the picker's part 2: a button with the monster's
    // picture (its part 0, which the list names "temp/Monster/<monster>" and a press sends; parts
    // 3 and 4 space the rows). The designer's enemy pictures: the giant rat's.
    static void WireMonsterPages(UIController ui, GameObject page)
    {
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("PreviousMonster", page.transform).onClick, ui.CycleMonstersLeft);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("NextMonster", page.transform).onClick, ui.CycleMonstersRight);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("AllMonsters", page.transform).onClick, Manager<PartyController>().ShowAllMonsters);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("MonsterLoreBack", ui.monsterStatisticsUIElements[0].transform).onClick, ui.MonsterLoreBackButton);
        // The pad walks the page's filters (above the lore lines), its arrows, list button and back.
        PadButtons(Manager<ButtonLists>().individualMonsterButtons, 4, ui.showMonsterAllCheckBox.transform.parent.gameObject, ui.showMonsterSpeciesCheckBox.transform.parent.gameObject,
            ui.showMonsterTypeCheckBox.transform.parent.gameObject, ui.showMonsterBodyCheckBox.transform.parent.gameObject, page.transform.Find("PreviousMonster").gameObject,
            page.transform.Find("NextMonster").gameObject, page.transform.Find("AllMonsters").gameObject, ui.monsterStatisticsUIElements[0].transform.Find("MonsterLoreBack").gameObject);
        // The filters stand in the panel, which shows and hides them.
        InWindow(ui.monsterStatisticsUIElements[0].transform, ui.showMonsterAllCheckBox.transform.parent, ui.showMonsterSpeciesCheckBox.transform.parent,
            ui.showMonsterTypeCheckBox.transform.parent, ui.showMonsterBodyCheckBox.transform.parent);
        Children(ui.charSelectMenu, 4);
        GameObject choice = ui.charSelectMenu.transform.GetChild(2).gameObject;
        Children(choice, 5);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(choice.AddComponent<Button>().onClick, Manager<PartyController>().PreSpawnMonster, choice.transform.GetChild(0).gameObject);
        Manager<SpriteCollections>().allEnemySprites.Add(BlankSprite(Placeholders.Rat));
    }

    static void LoreTrait(List<TraitBase> group, string identifier, string name, int goodOrBad, string info)
    {
        TraitHolder traits = Manager<Database>().traitHolder;
        group.Add(Placeholders.Data(new TraitBase { assignmentIdentifier = identifier, actualName = name, displayName = name, goodOrBad = goodOrBad, traitInfo = info,
            traitDetail = info, speciesTrait = group == traits.speciesTraits, typeTrait = group == traits.typeTraits, bodyTrait = group == traits.bodyTraits,
            m_ImplimentTime = TraitBase.ImplimentTime.eachRound }));
    }
}
