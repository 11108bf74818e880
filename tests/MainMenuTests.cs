using System.IO;
using UnityEngine;
using Xunit;

// Job 1: the main menu's buttons (the boot itself: StartUpTests).
public class MainMenuTests : GameTest
{
    [Fact]
    public void QuitSavesThePreferences()
    {
        string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        File.Delete(file);
        ST.database.QuitGame();
        Assert.True(Application.quitRequested);
        // OnApplicationQuit: the defaults the boot wrote are on disk.
        Assert.Contains("FrameRate\t120", File.ReadAllText(file));
    }

    [Fact]
    public void ChangelogCreditsAndLinks()
    {
        Database database = ST.database;
        Assert.False(database.changeLogDsisplay.activeSelf);
        database.ToggleChangeLog();
        Assert.True(database.changeLogDsisplay.activeSelf);
        Assert.Equal("v1.0.0: the first release.", database.changeLogText.text);
        database.ToggleChangeLog();
        Assert.False(database.changeLogDsisplay.activeSelf);
        Assert.Same(database.introButtons[5], ST.buttonHighlighter.myTarget);
        database.ToggleMusicSoundAttribution();
        Assert.True(database.musicSoundDisplay.activeSelf);
        Assert.Equal("Music and sounds: made up for the run.", database.attributionText.text);
        database.OpenURL("https://example.org/news");
        Assert.Equal("https://example.org/news", Application.openedURL);
        // Mail links are not opened on Linux.
        database.OpenURL("mailto:someone@example.org");
        Assert.Equal("https://example.org/news", Application.openedURL);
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
