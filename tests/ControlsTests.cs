using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Job 43: rebind keys and play with a gamepad or keyboard (KeyMapperController, UIJoystickController).
public class ControlsTests : GameTest
{
    static Text KeyLabel(string binding)
    {
        return ST.keyMapperController.textForKeyboardReassignment.Find(t => t.name == binding);
    }

    // A button of the key-binding window.
    static GameObject KeyWindowButton(string name)
    {
        return ST.keyMapperController.transform.parent.Find(name).gameObject;
    }

    // The controls view, its key-binding window, a binding's label (pressed), then the key the
    // player presses.
    static void Rebind(string binding, KeyCode key)
    {
        KeyMapperController keyMapper = ST.keyMapperController;
        Press(SettingsButton("KeyBindingButton"));
        keyMapper.SetControlsButtons();
        keyMapper.SetKeyBindingButtons();
        KeyLabel(binding).GetComponent<Button>().onClick.Invoke();
        Tap(key);
    }

    static void RebindPad(int joyB, KeyCode button)
    {
        KeyMapperController keyMapper = ST.keyMapperController;
        Press(SettingsButton("KeyBindingButton"));
        keyMapper.textForJoystickReassignment[joyB].GetComponent<Button>().onClick.Invoke();
        Tap(button);
    }

    // The save window's slots, one under another.
    static void OpenSaveSlots()
    {
        for (int i = 0; i < 13; i++)
        {
            ST.uiController.saveLoadButtons[i].transform.position = new Vector3(400, 500 - 35 * i, 0);
        }
        ST.database.EnablePopUp("Save");
    }

    [Fact]
    public void ReboundDownKeyWalksTheMenu()
    {
        Rebind("downKey", KeyCode.K);
        ST.keyMapperController.ClearWindows();
        Assert.Equal(KeyCode.K, ST.keyMapperController.downKey);
        Assert.Equal("k", KeyLabel("downKey").text);
        Assert.Equal("K", PlayerPrefs.GetString("downKey"));

        OpenSaveSlots();
        Tap(KeyCode.K);
        Tap(KeyCode.K);
        Assert.Equal(ST.uiController.saveLoadButtons[2], ST.buttonHighlighter.myTarget);
        Tap(KeyCode.S);
        Assert.Equal(ST.uiController.saveLoadButtons[2], ST.buttonHighlighter.myTarget);
    }

    [Fact]
    public void KeyboardRebindClearsTheOldHolderAndDefaultsRestore()
    {
        KeyMapperController keyMapper = ST.keyMapperController;
        Rebind("upKey", KeyCode.E);
        Assert.Equal(KeyCode.E, keyMapper.upKey);
        Assert.Equal(KeyCode.None, keyMapper.actionKey);
        Assert.Equal("---", KeyLabel("actionKey").text);
        Assert.Equal("None", PlayerPrefs.GetString("actionKey"));

        // Escape is never taken; the window keeps waiting.
        Rebind("skip", KeyCode.Escape);
        Assert.Equal(KeyCode.Space, keyMapper.skip);
        Assert.True(keyMapper.assigningKeyboardKey);

        Press(KeyWindowButton("KeyboardDefaultsButton"));
        Assert.Equal(KeyCode.W, keyMapper.upKey);
        Assert.Equal("e", KeyLabel("actionKey").text);
        Assert.Equal("E", PlayerPrefs.GetString("actionKey"));
    }

    [Fact]
    public void GamepadRebindSwapsButtonsAndSavesAll()
    {
        KeyMapperController keyMapper = ST.keyMapperController;
        RebindPad(0, KeyCode.JoystickButton2);
        Assert.Equal(KeyCode.JoystickButton2, keyMapper.joyB0);
        Assert.Equal(KeyCode.JoystickButton0, keyMapper.joyB2);
        Assert.Equal("Button 2", keyMapper.textForJoystickReassignment[0].text);
        Assert.Equal("Button 0", keyMapper.textForJoystickReassignment[2].text);

        // A keyboard binding on a pad button is cleared by binding that button to the pad.
        Rebind("mapKey", KeyCode.JoystickButton6);
        RebindPad(5, KeyCode.JoystickButton6);
        Assert.Equal(KeyCode.None, keyMapper.mapKey);
        Assert.Equal("JoystickButton6", PlayerPrefs.GetString("joyB5"));
        Assert.Equal("JoystickButton5", PlayerPrefs.GetString("joyB6"));

        Press(KeyWindowButton("JoystickDefaultsButton"));
        Assert.Equal(KeyCode.JoystickButton0, keyMapper.joyB0);
        Assert.Equal("JoystickButton5", PlayerPrefs.GetString("joyB5"));
    }

    [Fact]
    public void DPadHonoursTheTileIgnoreFlags()
    {
        // Slot 0 leads right to slot 5 only by its alternate, which the D-pad must not take.
        OpenSaveSlots();
        GameObject slot0 = ST.uiController.saveLoadButtons[0];
        ST.uiController.saveLoadButtons[5].transform.position = new Vector3(600, 500, 0);
        ButtonTile tile = slot0.AddComponent<ButtonTile>();
        tile.rightAlternate = ST.uiController.saveLoadButtons[5].AddComponent<ButtonTile>();
        tile.ignoreDPadRight = true;
        ST.buttonHighlighter.gameObject.SetActive(true);
        ST.buttonHighlighter.AdaptToObjectSize(slot0);

        ST.uiJoystickController.GamepadDPad(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(1, 0)));
        EngineLoop.RunFrames(2);
        Assert.Equal(slot0, ST.buttonHighlighter.myTarget);

        ST.uiJoystickController.GamepadDPad(new InputAction.CallbackContext(InputActionPhase.Performed, Vector2.zero));
        EngineLoop.RunFrames(2);
        ST.uiJoystickController.GamepadDPad(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(0, -1)));
        EngineLoop.RunFrames(2);
        Assert.Equal(ST.uiController.saveLoadButtons[1], ST.buttonHighlighter.myTarget);
    }

    [Fact]
    public void OnScreenSticksResizeAndMove()
    {
        // The thumbstick settings: each stick's arrows grow or shrink it a quarter, up to 3.
        ButtonLocationManager sticks = ST.buttonLocManager;
        Transform panel = sticks.thumbStickDisplay.transform.parent;
        panel.gameObject.SetActive(true);
        PlayerPrefs.SetFloat("LeftThumbStickSizeMod", 1);
        PlayerPrefs.SetFloat("RightThumbStickSizeMod", 1);
        Press(panel.Find("LeftStickSize0.25").gameObject);
        Assert.Equal(1.25f, ST.uiController.fixedJoystick.transform.localScale.x);
        Press(panel.Find("RightStickSize-0.25").gameObject);
        Assert.Equal(0.75f, ST.uiController.iaJoyStick.transform.GetChild(2).localScale.x);
        for (int i = 0; i < 8; i++)
        {
            Press(panel.Find("LeftStickSize0.25").gameObject);
        }
        Assert.Equal(3f, PlayerPrefs.GetFloat("LeftThumbStickSizeMod"));

        // The panel shows the dummies; dragging the right one (pointer down, moved, up) moves the
        // stick there and keeps the place.
        sticks.rightDummyThumbstick.SetActive(true);
        ExecuteEvents.Execute(sticks.rightDummyThumbstick, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        EngineInput.mousePosition = new Vector3(700, 150, 0);
        EngineLoop.RunFrames(1);
        ExecuteEvents.Execute(sticks.rightDummyThumbstick, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
        Assert.Equal(new Vector3(700, 150, 0), ST.uiController.iaJoyStick.transform.position);
        Assert.Equal(700f, PlayerPrefs.GetFloat("RightThumbStickX"));
        Assert.Equal(150f, PlayerPrefs.GetFloat("RightThumbStickY"));

        sticks.resetThumbsticksButton.onClick.Invoke();
        Assert.Equal(sticks.startingRightThumbstickPos, ST.uiController.iaJoyStick.transform.position);
        Assert.Equal(1f, PlayerPrefs.GetFloat("LeftThumbStickSizeMod"));

        // The dynamic sticks' box: the left stick follows the thumb from a place at the left.
        Press(sticks.dynamicThumbsticksButton.gameObject);
        Assert.Equal(1, PlayerPrefs.GetInt("DynamicThumbsticks"));
        Assert.True(sticks.useDynamicThumbstick);
        Assert.Equal(Screen.width / 8, ST.uiController.fixedJoystick.transform.position.x);
    }
}
