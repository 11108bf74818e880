/*
 * Checks achievements and the statistics board against the game's own state. Each test begins a
 * new game, then seeds stat tracker fields, inventory slots or known topic words. It then drives
 * the achievements window, the controller's per-achievement check or the stats board, and asserts
 * completion, tallies, icons and texts. The Achievement helper sets each looked-up entry's
 * threshold so the expected outcome is known.
 */
using UnityEngine;
using Xunit;

// Earn achievements and view statistics (AchievementController, StatTrackerController).
public class AchievementTests : GameTest
{
    /// <summary>
    /// Runs before every fact, so each test begins from a freshly started game after 40 frames.
    /// </summary>
    public AchievementTests()
    {
        Assert.True(GameScene.StartNewGame());
        EngineLoop.RunFrames(40);
    }

    static AchievementBase Achievement(string id, float needed)
    {
        AchievementBase achievement = Parser.GetAchievementBase(ST.gameVariables.myVariables.allAchievements, id);
        achievement.tallyNeeded = needed;
        return achievement;
    }

    [Fact]
    public void AchievementWindowTalliesAndAwards()
    {
        AchievementBase obelisks = Achievement("ACH_FIND_ALL_OBELISKS", 3);
        AchievementBase damage = Achievement("ACH_TAKE_50000_DAMAGE", 50000);
        ST.gameVariables.myVariables.statTracker.obelisksFound.AddRange(new[] { "north", "south", "west" });
        ST.gameVariables.myVariables.statTracker.damageTaken = 1200;

        // Settings → Achievements.
        Press(SettingsButton("AchievementsButton"));
        // Two frames let the window's tally pass run.
        EngineLoop.RunFrames(2);
        Assert.True(obelisks.completed);
        Assert.False(damage.completed);
        Assert.Equal(1200, damage.tallyRecieved);
        // Only obelisks reached its threshold (3 of 3), so only one award pop-up appears.
        Assert.Equal("ACH_FIND_ALL_OBELISKS", ST.achievementController.popUpText.text);
        Assert.Single(ST.uiController.flyingButtons);
        int index = ST.gameVariables.myVariables.allAchievements.IndexOf(obelisks);
        UnityEngine.UI.Image icon = ST.achievementController.achievementImages[index];
        Assert.Equal("ACH_FIND_ALL_OBELISKS", icon.sprite.name);
        int damageIndex = ST.gameVariables.myVariables.allAchievements.IndexOf(damage);
        // An unearned icon uses the sprite with the "_UF" suffix and a non-white tint.
        Assert.Equal("ACH_TAKE_50000_DAMAGE_UF", ST.achievementController.achievementImages[damageIndex].sprite.name);
        Assert.NotEqual(Color.white, ST.achievementController.achievementImages[damageIndex].color);

        // The damage icon pressed shows its tally.
        ST.achievementController.achievementImages[damageIndex].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal("1200 / 50000", ST.achievementController.numbersText.text);
    }

    [Fact]
    public void TalliesCountEverySource()
    {
        PartyController party = ST.partyController;
        // A note carried, a book in the satchel (slot 2), and a rotten book that does not count.
        party.inventoryItems[3] = new ItemBase { prefabName = "note_1-1", bookOrNote = true };
        party.inventoryItems[4] = new ItemBase { prefabName = "decomposing_book_1-1", bookOrNote = true };
        party.inventoryItemsSB[2].myItems.Add(new ItemBase { prefabName = "book_1-1", bookOrNote = true });
        ST.database._knownTopicWords.AddRange(new[] { "", "moon" });
        // Counts only non-empty words, the figure the topic-word tally is expected to match.
        int words = ST.database._knownTopicWords.FindAll(w => w != "").Count;

        AchievementController achievements = ST.achievementController;
        achievements.TestAchivement("ACH_GATHER_ALL_BOOKS_NOTES");
        achievements.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
        Assert.Equal(2, Achievement("ACH_GATHER_ALL_BOOKS_NOTES", 1000).tallyRecieved);
        Assert.Equal(words, Achievement("ACH_LEARN_ALL_TOPIC_WORDS", 1000).tallyRecieved);

        // Earned once: a lower tally later does not take it back; no threshold never completes.
        AchievementBase books = Achievement("ACH_GATHER_ALL_BOOKS_NOTES", 2);
        // A tally of 2 against a need of 2 completes the achievement.
        books.CheckTally();
        // Clearing the note drops the recounted tally to 1, yet completed stays true.
        party.inventoryItems[3] = null;
        achievements.TestAchivement("ACH_GATHER_ALL_BOOKS_NOTES");
        Assert.True(books.completed);
        AchievementBase none = Achievement("ACH_FLEE_50_TIMES", 0);
        none.CheckTally();
        Assert.False(none.completed);
    }

    [Fact]
    public void StatisticsBoardShowsTheTalliesAndPauses()
    {
        StatTracker stats = ST.gameVariables.myVariables.statTracker;
        stats.battlesFought = 4;
        stats.peopleTalkedTo.AddRange(new[] { "Tassie", "Yssandra" });
        // 90061 s = 86400 + 3600 + 60 + 1, so the board shows one day, hour, minute and second.
        ST.dayNightController.playTime = 90061;
        // Passing true also searches inactive objects, so the hidden board is found.
        StatTrackerController board = Object.FindObjectOfType<StatTrackerController>(true);
        board.OpenMessageBoard();
        EngineLoop.RunFrames(1);
        Assert.Equal("4", board.battlesFought.text);
        Assert.Equal("2", board.peopleTalkedTo.text);
        Assert.Equal("Days: 1\nHours: 1\nMinutes: 1\nSeconds: 1", board.timePlayed.text);
        // An open board pauses the game; its close button restores normal speed and hides the
        // board.
        Assert.Equal(0f, Time.timeScale);
        Press(board.theBoard.transform.Find("CloseButton").gameObject);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(board.gameObject.activeSelf);
    }
}
