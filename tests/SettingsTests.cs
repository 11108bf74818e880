/*
 * Sets settings through the settings window's sliders, row buttons and check boxes. It then checks
 * that each change is saved to PlayerPrefs, applied to the engine (audio, frame rate, DPI scaling,
 * screen rotation and window mode) and shown in the window's texts. One test writes the
 * PlayerPrefs itself and boots to the menu, so it checks that saved values are read back at
 * start-up. The other tests work on the window from the game scene.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Change settings (SettingsController, AppFocus).
public class SettingsTests : GameTest
{
    [Fact]
    public void SettingsWindowSavesAndAppliesMusicVolumeAndFrameRate()
    {
        // Moving a slider applies its setting.
        SettingsController settings = ST.settingsController;
        settings.musicSlider.value = 0.4f;
        // Framerate slider position 2 stands for 60 frames per second, both in the prefs and in
        // the engine.
        settings.framerateSlider.value = 2;

        MusicController music = SceneController.sceneController.musicController;
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("MusicVolume"));
        // Music is played at the day track's target volume times the master volume, so 0.4 gives
        // 40% of that target.
        Assert.Equal(music.dayMusicSourceTargetV * 0.4f, music.source1.volume, 4);
        Assert.Equal("40%", settings.musicText.text);
        Assert.Equal(60, PlayerPrefs.GetInt("FrameRate"));
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void SavedSettingsComeBackAtTheNextStart()
    {
        // The scene is reset before the prefs are written, so the boot that follows reads them and
        // not the values in the running scene.
        GameScene.Reset();
        PlayerPrefs.SetFloat("MusicVolume", 0.25f);
        PlayerPrefs.SetInt("FrameRate", 90);
        PlayerPrefs.SetFloat("CombatSpeed", 2.5f);
        PlayerPrefs.SetFloat("DirectDifficultyScale", 3f);
        PlayerPrefs.SetFloat("TiredValue", 2f);
        Assert.True(GameScene.BootToMenu());

        SettingsController settings = ST.settingsController;
        Assert.Equal(0.25f, settings.masterMusicVolume);
        Assert.Equal(90, Application.targetFrameRate);
        // The saved rate 90 maps back to slider position 3, one step above the 60 of position 2.
        Assert.Equal(3, settings.framerateSlider.value);
        Assert.Equal(2.5f, settings.combatSpeedSlider.value);
        Assert.Equal(3f, settings.directDifficultySlider.value);
        Assert.Equal(2f, settings.tiredValue);
        // A tired value of 2 shows as "Difficult".
        Assert.Equal("Difficult", settings.tiredText.text);
    }

    [Fact]
    public void SlidersSnapToTheirSteps()
    {
        SettingsController settings = ST.settingsController;
        // A slider value between steps is stored and shown as a step: 1.3 becomes difficulty 1.5
        // ("Hard").
        settings.directDifficultySlider.value = 1.3f;
        Assert.Equal(1.5f, PlayerPrefs.GetFloat("DirectDifficultyScale"));
        Assert.Equal(1.5f, settings.directDifficultyScale);
        Assert.Equal("Hard", settings.directDifficultyText.text);

        // A DPI of 0.81 is stored as 0.75 and set as the engine's fixed DPI factor.
        settings.dpiSlider.value = 0.81f;
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("DPIFactor"));
        Assert.Equal(0.75f, QualitySettings.resolutionScalingFixedDPIFactor);
        Assert.Equal("300 dpi", settings.dpiText.text);

        settings.tiredSlider.value = 0;
        Assert.Equal("None", settings.tiredText.text);
        // At a tired value of 0 the label reads "None", and the second child of the camp center's
        // parent is hidden.
        Assert.False(ST.uiController.campCenter.transform.parent.GetChild(1).gameObject.activeSelf);
    }

    // A setting's row, beside its slider.
    static GameObject Row(string name)
    {
        // A row is found by its name among the music slider's siblings.
        return ST.settingsController.musicSlider.transform.parent.Find(name).gameObject;
    }

    [Fact]
    public void RowButtonsStepTheirSettings()
    {
        // One step up a press; down while the gamepad's West button is held.
        SettingsController settings = ST.settingsController;
        settings.musicSlider.value = 0.65f;
        // From 0.65, one press raises the music volume to 0.7, which shows as "70%".
        Press(Row("MVolume"));
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("MusicVolume"), 4);
        Assert.Equal("70%", settings.musicText.text);

        settings.framerateSlider.value = 2;
        // From the 60 fps position, one press of the row goes up to 90, both in the prefs and in
        // the engine.
        settings.SetFramerate(settings.framerateSlider);
        Press(Row("FramerateSet"));
        Assert.Equal(90, PlayerPrefs.GetInt("FrameRate"));
        Assert.Equal(90, Application.targetFrameRate);

        Press(Row("ZoomSet"));
        Assert.Equal(2, PlayerPrefs.GetInt("ZoomRate"));
        Assert.Equal(0.875f, settings.trueZoomValue);
        // A performed West-button action counts as the button held, so the next zoom press steps
        // back down from 2 to 1.
        ST.uiJoystickController.GamepadWest(new InputAction.CallbackContext(InputActionPhase.Performed));
        Press(Row("ZoomSet"));
        Assert.Equal(1, PlayerPrefs.GetInt("ZoomRate"));
    }

    [Fact]
    public void TheGridButtonHidesTheBattleGrid()
    {
        Assert.True(GameScene.StartNewGame());
        // Starts a battle against the placeholder rat, so that the combat grid exists and is
        // shown.
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        GameObject grid = SceneController.sceneController.combatCycler.combatGrid;
        Assert.True(grid.activeSelf);
        Press(ST.uiController.transform.Find("CombatGridButton").gameObject);
        Assert.False(grid.activeSelf);
        // Hiding the grid is also stored in the game variables as combatGridStatus.
        Assert.False(ST.database._myVariables.combatGridStatus);
    }

    static void Press(Component part)
    {
        // Presses the Button found on the given component's object, so a check box can be passed
        // by its image or sprite.
        part.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void TogglesFlipTheirPreferences()
    {
        // A check box is pressed to flip its setting.
        SettingsController settings = ST.settingsController;
        // Both check boxes start on: one press stores 0 for each.
        Press(settings.autoSaveImage);
        Assert.Equal(0f, PlayerPrefs.GetFloat("AutoSave"));
        Press(settings.combatTextSprite);
        Assert.Equal(0f, PlayerPrefs.GetFloat("CombatText"));

        Press(settings.phoneRotateButton.transform);
        // Mode 1 allows landscape left only; two more toggles bring the mode back to 0, where both
        // landscape sides are allowed.
        Assert.Equal(1, PlayerPrefs.GetInt("RotationMode"));
        Assert.False(Screen.autorotateToLandscapeRight);
        Assert.Equal("Landscape Left", settings.orientationText.text);
        settings.ToggleRotationMode();
        settings.ToggleRotationMode();
        Assert.Equal(0, PlayerPrefs.GetInt("RotationMode"));
        Assert.True(Screen.autorotateToLandscapeLeft && Screen.autorotateToLandscapeRight);

        // Losing focus pauses the audio unless "audio in background" is on.
        AppFocus focus = Object.FindObjectOfType<AppFocus>();
        // SendMessage calls the focus handler as if the app had lost focus.
        focus.SendMessage("OnApplicationFocus", false);
        Assert.True(AudioListener.pause);
        // The tabbed-audio check box turns audio in the background on, so losing focus no longer
        // pauses the audio.
        Press(settings.tabbedAudioSprite);
        focus.SendMessage("OnApplicationFocus", false);
        Assert.False(AudioListener.pause);

        // Applying the (full-screen) window mode shows the restart notice, whose button the pad
        // must press.
        Press(settings.applyButton);
        Assert.True(settings.restartNotice.activeSelf);
        // The button highlighter is moved to the notice's third child, so a gamepad can reach it.
        Assert.Equal(settings.restartNotice.transform.GetChild(2).gameObject, ST.buttonHighlighter.myTarget);
        // The window's apply button applies the windowed mode chosen.
        Press(settings.windowedImage);
        // The windowed check box followed by apply stores 1 and sets the screen to windowed mode.
        Press(settings.applyWindowChanges.gameObject);
        Assert.Equal(1f, PlayerPrefs.GetFloat("WindowedMode"));
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
    }
}
