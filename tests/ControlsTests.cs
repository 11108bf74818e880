using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Rebind keys and play with a gamepad or keyboard (KeyMapperController, UIJoystickController).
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

    // The pad as the device calls the game: the D-pad pushed and let go, a button pressed and let go.
    static void DPad(float x, float y)
    {
        ST.uiJoystickController.GamepadDPad(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(x, y)));
        EngineLoop.RunFrames(2);
        ST.uiJoystickController.GamepadDPad(new InputAction.CallbackContext(InputActionPhase.Performed, Vector2.zero));
        EngineLoop.RunFrames(2);
    }

    static void Pad(Action<InputAction.CallbackContext> button, Action held = null)
    {
        button(new InputAction.CallbackContext(InputActionPhase.Performed));
        EngineLoop.RunFrames(1);
        held?.Invoke();
        button(new InputAction.CallbackContext(InputActionPhase.Canceled));
        EngineLoop.RunFrames(2);
    }

    // The wheel: a shoulder held, the stick pushed toward a wedge (none: the centre), let go.
    static void Wheel(float x, float y)
    {
        Pad(ST.uiJoystickController.GamepadLShoulder, () =>
        {
            ST.uiJoystickController.GamepadWalk(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(x, y)));
            EngineLoop.RunFrames(2);
        });
        ST.uiJoystickController.GamepadWalk(new InputAction.CallbackContext(InputActionPhase.Performed, Vector2.zero));
        EngineLoop.RunFrames(2);
    }

    static void South()
    {
        Pad(ST.uiJoystickController.GamepadSouth);
    }

    static GameObject Target
    {
        get { return ST.buttonHighlighter.myTarget; }
    }

    // With a pad only (ButtonLists hands each window's buttons to the pad): a new game from
    // the menu, then a battle, a shop, a brewing table and a camp in the first level.
    [Fact]
    public void APadAloneStartsAGameAndWorksTheWindows()
    {
        UnityEngine.Random.InitState(11);
        Database database = ST.database;
        UIController ui = ST.uiController;
        BinaryChoiceController choice = ST.binaryChoiceController;
        South();
        Assert.Same(database.introButtons[0], Target);
        South();
        Assert.True(ui.characterCreationUI.activeSelf);
        Assert.Same(choice.noButton.gameObject, Target);
        DPad(-1, 0);
        Assert.Same(choice.yesButton.gameObject, Target);
        DPad(1, 0);
        South();
        Assert.False(choice.gameObject.activeSelf);
        Assert.Same(database.randomizeButton.gameObject, Target);
        // Down twice and right reach STR's +; four presses a row, then the next row's +.
        DPad(0, -1);
        DPad(0, -1);
        DPad(1, 0);
        Assert.Same(ui.characterCreationUI.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(8).gameObject, Target);
        for (int row = 0; row < 4; row++)
        {
            for (int i = 0; i < 4; i++)
            {
                South();
            }
            DPad(0, -1);
        }
        Assert.Equal(0f, ui.statPoints);
        Assert.Equal(new float[] { 14, 14, 14, 14, 10, 10 }, new[] { ui.tempSTR, ui.tempAGI, ui.tempMND, ui.tempSPI, ui.tempRES, ui.tempSPD });
        // The abilities: the list's first row into Select 1, the second row into Select 2.
        DPad(0, -1);
        DPad(0, -1);
        Assert.Same(database.selectAbilitiesButton.gameObject, Target);
        South();
        Assert.Equal("NewAbility_Strike", Target.name);
        South();
        DPad(-1, 0);
        DPad(-1, 0);
        Assert.Same(database.selectAbilityButtons[0], Target);
        South();
        DPad(0, -1);
        DPad(0, -1);
        Assert.Equal("NewAbility_Volley", Target.name);
        South();
        DPad(0, 1);
        DPad(0, 1);
        DPad(-1, 0);
        South();
        Assert.Equal(new[] { "Strike", "Volley" }, database.startingAbilitiesSelected.Select(a => a.skillName));
        DPad(0, -1);
        DPad(0, -1);
        Assert.Same(ui.buySkillBackButton.gameObject, Target);
        South();
        // The trait: its slot, the Strong row, Add; then Accept under the slot.
        Assert.Same(database.selectTraitButton.gameObject, Target);
        South();
        Assert.Equal("Trait_Strong", Target.name);
        South();
        DPad(-1, 0);
        Assert.Same(ui.addTraitButton.gameObject, Target);
        South();
        Assert.Equal("Strong", database.startingTraitSelected.actualName);
        DPad(0, -1);
        Assert.Same(database.acceptButton.gameObject, Target);
        South();
        PartyController party = ST.partyController;
        Assert.True(EngineLoop.RunUntil(() => party.partyMembers.Count > 0 && !ST.fullScreenBlocker.activeSelf, 60));
        Assert.Equal(16f, party.allCharacterStats[0].totalSTR);
        // The intro's Skip is a pointer's button (no list holds it; the pad waits while the intro
        // runs), then the pad works the level.
        Press(database.skipButton.gameObject);
        Assert.Equal(2, party.partyMembers.Count);

        // Camp from the wheel (a shoulder held, the stick down to its wedge, the shoulder let go);
        // the highlight is on "till healed", and South rests.
        party.allCharacterStats[0].hitPoints = 1;
        ST.dayNightController.currentTimeOfDay = 0.9f;
        ST.gameVariables.myVariables.campEnabled = true;
        database.SetMenuButtonsAvailable();
        EngineLoop.RunFrames(1);
        Wheel(0, -1);
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.camping && ui.campingUIElements[0].activeSelf, 300));
        EngineLoop.RunFrames(5);
        Assert.Same(ui.campingButtonLineUp[9], Target);
        double before = ST.dayNightController.globalTime;
        South();
        Assert.True(ST.timeController.timeAdvancing);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        Assert.True(ST.dayNightController.globalTime > before);
        ST.toggleLight.ToggleCampFire();
        Assert.True(EngineLoop.RunUntil(() => !ST.toggleLight.camping, 300));

        // A battle: Select shows the battle's buttons from the first quick slot; right along the
        // row to the skip button, which South presses.
        EntityStats rat = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        rat.hitPointBase = 1;
        rat.GetComponent<CombatController>().dropItems = false;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        CombatCycler cycler = SceneController.sceneController.combatCycler;
        Pad(ST.uiJoystickController.GamepadSelect);
        Assert.Same(cycler.quickSlots.transform.GetChild(0).gameObject, Target);
        Assert.True(Target.activeInHierarchy);
        for (int i = 0; i < 15 && Target != ui.skipTurnButton; i++)
        {
            DPad(1, 0);
        }
        Assert.Same(ui.skipTurnButton, Target);
        South();
        Assert.EndsWith("skipped a turn.", ST.messageQueuer.logBook.Last());
        Assert.True(GameScene.NextHeroTurn());
        // At the battle's end the highlight is on the first loot slot; the continue button is
        // under the slots.
        PlayOutOnAuto();
        Assert.Same(ui.combatInventorySlots[0], Target);
        Assert.True(Target.activeInHierarchy);
        DPad(0, -1);
        DPad(0, -1);
        DPad(0, -1);
        Assert.Same(ui.combatContinue.gameObject, Target);
        South();
        Assert.True(EngineLoop.RunUntil(() => !SceneController.sceneController.inCombat && !ST.fullScreenBlocker.activeSelf, 3000));

        // A shop: the highlight waits on the party's first slot, South shows its item.
        EntityController merchant = GameScene.PlaceTownsfolk("Merchant", ST.player.transform.position + Vector3.right, GameScene.Conversation("Welcome."), e => e.shopController.offersGoods = true);
        EngineLoop.RunFrames(5);
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(merchant.transform.position);
        merchant.OnMouseDown();
        Press(ui.bookController.shopButton.gameObject);
        EngineLoop.RunFrames(2);
        Assert.Same(ui.ItemInvSlot[0], Target);
        South();
        Assert.Equal("shepherds_crook_1-1", ui.currentItemBase.prefabName);
        Press(ui.closeShopButton.gameObject);
        Press(ui.bookController.closeButtonUnder.gameObject);

        // A brewing table: the highlight is on its brew button.
        BrewController brew = GameScene.PlaceBrewingTable();
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(brew.transform.position);
        brew.OnMouseDown();
        EngineLoop.RunFrames(2);
        Assert.Same(ui.brewSetup.transform.GetChild(6).gameObject, Target);
        Assert.True(Target.activeInHierarchy);
    }

    [Fact]
    public void ReboundDownKeyWalksTheMenu()
    {
        Rebind("downKey", KeyCode.K);
        ST.keyMapperController.ClearWindows();
        Assert.Equal(KeyCode.K, ST.keyMapperController.downKey);
        Assert.Equal("k", KeyLabel("downKey").text);
        Assert.Equal("K", PlayerPrefs.GetString("downKey"));

        // The camp's buttons: from "till healed" down to the days' arrow and a duty's button.
        Assert.True(GameScene.StartNewGame());
        ST.dayNightController.currentTimeOfDay = 0.9f;
        EngineLoop.RunFrames(1);
        ST.toggleLight.ToggleCampFire();
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.camping && ST.uiController.campingUIElements[0].activeSelf, 300));
        EngineLoop.RunFrames(5);
        Assert.Same(ST.uiController.campingButtonLineUp[9], Target);
        Tap(KeyCode.K);
        Assert.Equal("DaysDown", Target.name);
        Tap(KeyCode.K);
        Assert.Same(ST.uiController.keepWatchButton.gameObject, Target);
        ST.toggleLight.ToggleCampFire();
        Assert.True(EngineLoop.RunUntil(() => !ST.toggleLight.camping, 300));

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

    // A press on the first pad holds both the any-pad code and the first pad's own code, as Unity does.
    static void TapFirstPad(KeyCode button)
    {
        KeyCode own = KeyCode.Joystick1Button0 + (button - KeyCode.JoystickButton0);
        EngineInput.PressKey(button);
        EngineInput.PressKey(own);
        EngineLoop.RunFrames(2);
        EngineInput.ReleaseKey(button);
        EngineInput.ReleaseKey(own);
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void TheFirstPadsButtonsBindAsTheAnyPadButtonsSoTheyStillSwap()
    {
        KeyMapperController keyMapper = ST.keyMapperController;
        Press(SettingsButton("KeyBindingButton"));
        keyMapper.textForJoystickReassignment[0].GetComponent<Button>().onClick.Invoke();
        TapFirstPad(KeyCode.JoystickButton2);
        Assert.Equal(KeyCode.JoystickButton2, keyMapper.joyB0);
        Assert.Equal(KeyCode.JoystickButton0, keyMapper.joyB2);
        Assert.Equal("JoystickButton0", PlayerPrefs.GetString("joyB2"));

        // A keyboard binding taken from the first pad is cleared when the pad takes that button.
        keyMapper.SetControlsButtons();
        keyMapper.SetKeyBindingButtons();
        KeyLabel("mapKey").GetComponent<Button>().onClick.Invoke();
        TapFirstPad(KeyCode.JoystickButton6);
        Assert.Equal(KeyCode.JoystickButton6, keyMapper.mapKey);
        keyMapper.textForJoystickReassignment[5].GetComponent<Button>().onClick.Invoke();
        TapFirstPad(KeyCode.JoystickButton6);
        Assert.Equal(KeyCode.None, keyMapper.mapKey);
        Assert.Equal(KeyCode.JoystickButton6, keyMapper.joyB5);
        Assert.Equal(KeyCode.JoystickButton5, keyMapper.joyB6);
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

        DPad(1, 0);
        Assert.Equal(slot0, ST.buttonHighlighter.myTarget);
        DPad(0, -1);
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

    // A window's button that Enter presses, as the designer puts it: it counts its presses.
    internal static EnterController EnterButton(string name, int[] presses, int i)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(ST.uiController.transform);
        Button button = go.AddComponent<Button>();
        button.onClick.AddListener(() => presses[i]++);
        EnterController enter = go.AddComponent<EnterController>();
        enter.thisButton = button;
        return enter;
    }

    // Two buttons that answer Enter only while the pad's highlight is on them: the one not
    // highlighted, updated first, leaves the press to the highlighted one.
    [Fact]
    public void EnterPressesTheHighlightedOfTwoButtonsThatWaitForTheHighlight()
    {
        Assert.True(GameScene.StartNewGame());
        int[] presses = new int[2];
        EnterButton("First", presses, 0).onlyButtonsIfSelected = true;
        EnterController second = EnterButton("Second", presses, 1);
        second.onlyButtonsIfSelected = true;
        ST.buttonHighlighter.myTarget = second.gameObject;
        EngineLoop.RunFrames(30);
        Tap(KeyCode.Return);
        Assert.Equal(new[] { 0, 1 }, presses);
    }
}
