using System.IO;
using UnityEngine;
using Xunit;

// The main menu's buttons (the boot itself: StartUpTests; the new game button:
// CharacterCreationTests).
public class MainMenuTests : GameTest
{
    [Fact]
    public void QuitSavesThePreferences()
    {
        string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        File.Delete(file);
        // The quit button (the fifth).
        Press(ST.database.introButtons[4]);
        Assert.True(Application.quitRequested);
        // OnApplicationQuit: the defaults the boot wrote are on disk.
        Assert.Contains("FrameRate\t120", File.ReadAllText(file));
    }

    [Fact]
    public void ChangelogCreditsSettingsAndLinks()
    {
        Database database = ST.database;
        // The changelog's button (the sixth) opens it, its close button closes it and the
        // highlight goes back to the changelog's button.
        Assert.False(database.changeLogDsisplay.activeSelf);
        Press(database.introButtons[5]);
        Assert.True(database.changeLogDsisplay.activeSelf);
        Assert.Equal("v1.0.0: the first release.", database.changeLogText.text);
        Press(database.changeLogDsisplay.transform.Find("CloseButton").gameObject);
        Assert.False(database.changeLogDsisplay.activeSelf);
        Assert.Same(database.introButtons[5], ST.buttonHighlighter.myTarget);
        // The music and sound credits (the third) open and close the same way.
        Press(database.introButtons[2]);
        Assert.True(database.musicSoundDisplay.activeSelf);
        Assert.Equal("Music and sounds: made up for the run.", database.attributionText.text);
        Press(database.musicSoundDisplay.transform.Find("CloseButton").gameObject);
        Assert.False(database.musicSoundDisplay.activeSelf);
        // The settings (the second) open on a press and close on the next.
        Assert.False(ST.uiController.settingsUIElements[0].activeSelf);
        Press(database.introButtons[1]);
        Assert.True(ST.uiController.settingsUIElements[0].activeSelf);
        Press(database.introButtons[1]);
        Assert.False(ST.uiController.settingsUIElements[0].activeSelf);
        // The link (the fourth).
        Press(database.introButtons[3]);
        Assert.Equal("https://example.org/", Application.openedURL);
        // Mail links are not opened on Linux.
        database.OpenURL("mailto:someone@example.org");
        Assert.Equal("https://example.org/", Application.openedURL);
    }

    [Fact]
    public void ReviewIsRequestedAfterTwentyHours()
    {
        // 0 hours played: the intro ended without the request.
        Assert.False(ST.leaveReviewRequest.gameObject.activeSelf);
        PlayerPrefs.SetInt("HoursSpentInGame", 20);
        // A click on the intro picture skips it; with 20 hours played the request shows.
        ST.database.introImage.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(ST.database.readyToSkipAnimation);
        Assert.True(ST.leaveReviewRequest.gameObject.activeSelf);
    }
}
