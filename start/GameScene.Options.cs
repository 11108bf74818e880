// The start's scene building, saves, settings and controls: what the first scene's designer set on
// the save slots, the settings window and the key-mapping window (slider ranges, the labels of the
// key bindings, the script that applies the saved settings when the scene starts). Values are made
// up for the run where the code does not name them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
        foreach (GameObject slot in Manager<UIController>().saveLoadButtons)
        {
            // A save slot: its frame and icon, the picture of the saved game, the time it was saved.
            Children(slot, 3);
            Child("SaveTime", slot.transform, true).gameObject.AddComponent<Text>();
        }
        // The gamepad walks the same slot buttons.
        Manager<ButtonLists>().saveLoadButtons = new List<GameObject>(Manager<UIController>().saveLoadButtons);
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
    }

    static void Range(Slider slider, float min, float max)
    {
        slider.maxValue = max;
        slider.minValue = min;
    }
}
