// The start's part for the UI tutorials (job 4): the tutorials that the designer placed under the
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
            // A UI tutorial's steps talk over the open menus.
            tutorial.tutorialObject.ForEach(step => step.inUITutorial = true);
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
