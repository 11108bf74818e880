// The start's part for the UI tutorials (job 4): the tutorials that the designer placed under the
// game manager's tutorial holder, each a TutorialController over its steps, hidden until the game
// launches one by name or by index.
using System.Collections.Generic;
using UnityEngine;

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
            Fill(tutorial, local, 2);
        }
        foreach (int i in uiTutorialChildren)
        {
            manager.uiTutorials.Add(tracker.GMTutorialHolder.GetChild(i).GetComponent<TutorialController>());
        }
    }
}
