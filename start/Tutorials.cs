// The start's part for the UI tutorials: the tutorials that the designer placed under the
// game manager's tutorial holder, each a TutorialController over its steps (TutorialObjects, its
// children), hidden until the game launches one by name or by index. Steps are made up: a line of
// text each, the character creation tutorial's first step done when the trait is picked. Also the
// info tips panel, whose pages the game builds from the tips a scene gives it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    // The tutorial holder's children by index (the code opens 2 for combat and 5 for character
    // creation) and by name (the Launch*Tutorial buttons).
    static readonly string[] tutorialNames =
    {
        "IntroTutorial", "SkillPointsTutorial", "CombatTutorial", "AbSpellsTutorial", "EquipmentTutorial",
        "CharacterCreationTutorial", "FormationTutorial",
    };

    // The manager's UI tutorials: 0 is kept on, 1 skills, 2 abilities and spells, 3 the one
    // offered at character creation, 4 formation.
    static readonly int[] uiTutorialChildren = { 0, 1, 3, 5, 6 };

    static void WireTutorials(Dictionary<System.Type, Component> local)
    {
        Tracker tracker = Manager<Tracker>();
        TutorialManager manager = Manager<TutorialManager>();
        foreach (string name in tutorialNames)
        {
            GameObject go = Child(name, tracker.GMTutorialHolder, false).gameObject;
            go.SetActive(false);
            TutorialController tutorial = go.AddComponent<TutorialController>();
            tutorial.tutorialBase = new TutorialBase();
            if (name == "CharacterCreationTutorial")
            {
                // Done when the trait menu has been left with a trait picked.
                Step(tutorial, "Pick a trait for your hero.").uiBoolToCheck = "buyingTraits";
                Step(tutorial, "Now pick two abilities, then begin.");
            }
            else
            {
                Step(tutorial, name + ": a first step.");
            }
            Fill(tutorial, local, 2);
            // The arrow put over the world: its head is its part.
            Children(tutorial.nonUIPointer, 1);
            // The pointer a step puts up is made as the step runs: none yet.
            Object.DestroyImmediate(tutorial.tempPointer);
            tutorial.tempPointer = null;
        }
        // The arrow put over the UI (its head and its base) and the button that goes on with a
        // step waiting for the player.
        Children(manager.uiPointer, 2);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(manager.continueTutorialButton.onClick, manager.ReEnableTutorial);
        foreach (int i in uiTutorialChildren)
        {
            TutorialController tutorial = tracker.GMTutorialHolder.GetChild(i).GetComponent<TutorialController>();
            manager.uiTutorials.Add(tutorial);
            // A UI tutorial's steps talk over the open menus, on the text's backdrop.
            tutorial.tutorialObject.ForEach(step => step.inUITutorial = step.useBackdrop1 = true);
        }
        // The info tips panel: a row template (hidden: its background, the tip's picture and its
        // text), copied one under the other into the page area between the parchment's two edges
        // (the left one holds a seal); the tips' pictures are frames of a sheet.
        InfoController info = Manager<InfoController>();
        foreach (Graphic part in new Graphic[] { info.backgroundImage, info.infoImage, info.infoText })
        {
            part.transform.SetParent(info.infoTemplate.transform, false);
        }
        info.infoTemplate.SetActive(false);
        Children(info.leftParchment, 1);
        Placeholders.Sheet("UI/info_tips");
        WireHelp(Manager<UIController>(), manager, info);
    }

    // The help that the tooltip buttons open in the alert (the combat one offers the combat
    // tutorial): its first parts are its tabs, 0 the tooltips, 1 the interface's detailed info, 2
    // the info tips, 3 the alert's body with its texts, 4 the tutorials (a load unlocks it). The
    // cycle buttons' parts page the tooltips (0 on, 1 back), the info panel's arrows its pages.
    static void WireHelp(UIController ui, TutorialManager manager, InfoController info)
    {
        AlertController alert = ui.alertController;
        Transform body = Child("AlertBody", alert.transform, true);
        foreach (Text text in new[] { alert.displayText, alert.displayTitleText, alert.displayTitleText1, alert.displayTitleText2, alert.displayLongTitleText1,
            alert.displayLongText1, alert.displayTextNormal, alert.displayTextAlternate, alert.displayTextAlternate2 })
        {
            text.transform.SetParent(body, false);
        }
        UnityEngine.Events.UnityAction[] tabs = { ui.ToggleNormalInfoOnly, ui.ToggleDetailedUIInfo, ui.LoadInfoBoxes, null, ui.ToggleTutorials };
        string[] names = { "TooltipsTab", "DetailedInfoTab", "InfoTipsTab", null, "TutorialsTab" };
        for (int i = 0; i < tabs.Length; i++)
        {
            Transform part = tabs[i] == null ? body : NamedButton(names[i], alert.transform).transform;
            part.SetSiblingIndex(i);
            if (tabs[i] != null)
            {
                UnityEditor.Events.UnityEventTools.AddPersistentListener(part.GetComponent<Button>().onClick, tabs[i]);
            }
        }
        foreach (GameObject button in new[] { ui.tooltipButton, ui.combatTooltipButton })
        {
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(button.GetComponent<Button>().onClick, ui.ShowNextTooltip, button);
        }
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(alert.CycleButtons.transform.GetChild(0).gameObject.AddComponent<Button>().onClick, ui.NextToolTip, true);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(alert.CycleButtons.transform.GetChild(1).gameObject.AddComponent<Button>().onClick, ui.NextToolTip, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CycleLeftButton", info.transform).onClick, info.CycleLeft);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("CycleRightButton", info.transform).onClick, info.CycleRight);
        // The detailed info's page lists seven topics (its part 1's part 0), each a button that
        // opens its details (part 0) over its heading (part 1).
        Transform page = ui.detailedUIInfoUIElements[0].transform;
        Children(page, 1);
        Children(page.GetChild(0), 2);
        Children(page.GetChild(0).GetChild(1), 1);
        Transform topics = page.GetChild(0).GetChild(1).GetChild(0);
        Children(topics, 7);
        foreach (Transform topic in topics)
        {
            Children(topic, 2);
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(topic.gameObject.AddComponent<Button>().onClick, ui.ToggleInfo, topic.gameObject);
        }
        // The tutorials tab launches the UI tutorials; the tutorial's text closes with its own
        // button. The settings' info button opens the instructions.
        Transform tutorials = ui.tutorialUIInfoUIElements[0].transform;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SkillsTutorialButton", tutorials).onClick, manager.LaunchSkillsTutorial);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("AbSpellTutorialButton", tutorials).onClick, manager.LaunchAbSpellTutorial);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("EquipmentTutorialButton", tutorials).onClick, manager.LaunchEquipmentTutorial);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("FormationTutorialButton", tutorials).onClick, manager.LaunchFormationTutorial);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("EndTutorialButton", manager.textBackdrop.transform).onClick, manager.EndTutorial);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Manager<Tracker>().infoButton.onClick, ui.EnableInstructionMenu);
    }

    // A tutorial's next step: its text, shown a second after the step starts.
    static TutorialObject Step(TutorialController tutorial, string dialogue)
    {
        GameObject go = Child("Step" + tutorial.tutorialObject.Count, tutorial.transform, false).gameObject;
        go.SetActive(false);
        TutorialObject step = go.AddComponent<TutorialObject>();
        step.dialogue = dialogue;
        step.initialStartTime = 1;
        step.repeatTime = 10;
        tutorial.tutorialObject.Add(step);
        return step;
    }
}
