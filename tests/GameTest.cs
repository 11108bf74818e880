using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A test on the program as the start joins it: a fresh engine, the first scene built and run
// until the game waits in its main menu. Saves and PlayerPrefs go to a folder of the test run.
public abstract class GameTest
{
    static GameTest()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", data);
    }

    protected GameTest()
    {
        GameScene.Reset();
        Assert.True(GameScene.BootToMenu(), "the main menu was not reached");
    }

    protected static Tracker ST
    {
        get { return Tracker.ST; }
    }

    // A button of the UI picked and pressed (a disabled or inactive one does nothing).
    protected static void Press(GameObject button)
    {
        GameScene.Press(button);
    }

    // A button beside the settings window's Save button, the window opened if it is shut.
    protected static GameObject SettingsButton(string name)
    {
        if (!ST.uiController.settingsUIElements[0].activeSelf)
        {
            ST.uiController.ToggleSettings();
        }
        return ST.uiController.saveButton.transform.parent.Find(name).gameObject;
    }

    // A battle's turns played on auto (the auto button, a hero's turn after another) until it is
    // over and its results show.
    protected static void PlayOutOnAuto()
    {
        for (int i = 0; i < 6 && !SceneController.sceneController.combatCycler.roundOverPreEmpt; i++)
        {
            ST.uiController.autoTurnButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            GameScene.NextHeroTurn();
        }
        Assert.True(EngineLoop.RunUntil(() => ST.uiController.combatResolutionUIElements[0].activeSelf, 3000));
    }

    // A key pressed and let go, two frames each.
    protected static void Tap(KeyCode key)
    {
        EngineInput.PressKey(key);
        EngineLoop.RunFrames(2);
        EngineInput.ReleaseKey(key);
        EngineLoop.RunFrames(2);
    }
}
