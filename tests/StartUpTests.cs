using UnityEngine;
using Xunit;

// Boot the app and show the main menu.
public class StartUpTests : GameTest
{
    [Fact]
    public void BootWritesSettingDefaultsAndShowsTheMenu()
    {
        // Database.Awake on a desktop platform: PlayerPrefs defaults, the frame rate, the version.
        Assert.Equal(120, PlayerPrefs.GetInt("FrameRate"));
        Assert.Equal(120, Application.targetFrameRate);
        Assert.Equal(0, PlayerPrefs.GetInt("NoUIOutline"));
        Assert.True(ST.database.readyToSkipAnimation);
        Assert.True(ST.gameVariables.introAlreadyLoaded);
        Assert.Equal("v " + ST.database.currentVersion, ST.database.versionNumber.text);
        Assert.All(ST.database.introButtons, b => Assert.True(b.activeSelf));
    }
}
