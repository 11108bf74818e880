/*
 * Drives the save window through the settings window's Save, Load, Restore and Delete buttons and
 * then checks the results. It checks the save files under the app's persistent data folder, the
 * PlayerPrefs entries and the restored game state. The helpers compose: Save puts a marker gold
 * amount in the party, UseSlot opens the window and presses a slot, and SaveFile builds the path a
 * slot's file should have. Every load check reads back which gold came back to tell saves apart.
 * The last test checks the version comparisons that decide whether a loaded save is brought up to
 * date.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Save, load, back up, restore and delete games (Database).
public class SaveTests : GameTest
{
    // A new game, its intro skipped (while the intro runs the settings window does not open).
    public SaveTests()
    {
        // xUnit builds a fresh instance for each test, so every test begins from its own new game.
        Assert.True(GameScene.StartNewGame());
    }

    static string SaveFile(string name)
    {
        // For example, "2.xml" gives ".../SAVEGAME2.xml", and "BackupSave1" gives
        // ".../SAVEGAMEBackupSave1".
        return Application.persistentDataPath + "/SAVEGAME" + name;
    }

    // A slot of the save window.
    static void Press(int slot)
    {
        // Runs the slot button's onClick listeners directly, with no pointer event involved.
        ST.uiController.saveLoadButtons[slot].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    // The settings window's Save or Load button, then a slot.
    static void UseSlot(string saveOrLoad, int slot)
    {
        // Any value other than "Save" presses the Load button; the two button names keep their
        // differing case.
        Press(SettingsButton(saveOrLoad == "Save" ? "saveButton" : "LoadButton"));
        Press(slot);
        // Runs two frames after the press, so the test reads the results of the save or load only
        // then.
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// The gold amount is the marker that a later load must bring back.
    /// </summary>
    static void Save(int slot, int gold)
    {
        ST.partyController.goldCoins = gold;
        UseSlot("Save", slot);
    }

    [Fact]
    public void SavedGameLoadsBack()
    {
        Save(2, 123);
        Assert.True(File.Exists(SaveFile("2.xml")));
        Assert.Equal(2, PlayerPrefs.GetInt("LastSaveIndex"));
        // Besides the file, a save records its slot as the last one used and leaves a non-empty
        // string under "Save" plus the slot number.
        Assert.NotEqual("", PlayerPrefs.GetString("Save2"));

        ST.partyController.goldCoins = 5;
        UseSlot("Load", 2);
        Assert.Equal(123, ST.partyController.goldCoins);
        Assert.Equal(new[] { "Lannon", "Arbo" }, ST.partyController.partyMembers.ConvertAll(member => member.name));

        // Import reads saves from the app's own assets; pressed again, from the data folder.
        string folder = ST.database.currentDataPath;
        // Import switches the data path between the app's assets and the folder; two presses
        // return it to where it started.
        ST.database.importButton.onClick.Invoke();
        Assert.StartsWith("jar:file://", ST.database.currentDataPath);
        ST.database.importButton.onClick.Invoke();
        Assert.Equal(folder, ST.database.currentDataPath);
    }

    [Fact]
    public void LoadGivesBackPartyInventoryTimeAndQuests()
    {
        Database database = ST.database;
        ST.uiController.AddQuest(database.defaultQuestHolder.myQuests[0], false, false);
        EntityStats hero = ST.partyController.allCharacterStats[0];
        hero.experiencePoints = 400;
        hero.hitPoints = 7;
        hero.STR = 16;
        ST.dayNightController.playTime = 600;
        ST.dayNightController.globalTime = 3.25;
        ST.dayNightController.daysPassed = 3;
        ST.player.transform.position = new Vector3(4, -6, -1);
        ItemBase bread = ST.partyController.inventoryItems[1];
        // Swaps slots 1 and 5, so after the load the bread must be found in slot 5 and not in its
        // starting place.
        ST.partyController.inventoryItems[1] = ST.partyController.inventoryItems[5];
        ST.partyController.inventoryItems[5] = bread;
        Save(4, 50);

        // These changes come after the save, so the load must overwrite them.
        hero.STR = 3;
        ST.dayNightController.globalTime = 9;
        ST.gameVariables.myQuests.Clear();
        UseSlot("Load", 4);
        // The hero is read again from the party after the load instead of using the earlier
        // reference.
        hero = ST.partyController.allCharacterStats[0];
        Assert.Equal(400, hero.experiencePoints);
        Assert.Equal(7, hero.hitPoints);
        Assert.Equal(16, hero.STR);
        Assert.Equal("bread_loaf_1-1", ST.partyController.inventoryItems[5].prefabName);
        Assert.Equal("shepherds_crook_1-1", ST.partyController.inventoryItems[0].prefabName);
        // The last argument is the precision: the times are compared to three decimal places.
        Assert.Equal(3.25, ST.dayNightController.globalTime, 3);
        Assert.Equal(3, ST.dayNightController.daysPassed);
        Assert.Equal(new Vector3(4, -6, -1), ST.player.transform.position);
        Assert.Equal("Seeking The Light", Assert.Single(ST.gameVariables.myQuests).questName);
    }

    [Fact]
    public void SavingAgainKeepsABackupThatRestoreLoads()
    {
        Save(1, 10);
        string firstTime = PlayerPrefs.GetString("Save1");
        Save(1, 20);
        Assert.True(File.Exists(SaveFile("BackupSave1")));
        // A second save to a slot keeps the first file as BackupSave1 and copies the old "Save1"
        // string into "Save1Backup".
        Assert.Equal(firstTime, PlayerPrefs.GetString("Save1Backup"));
        // Slot 3 is saved once only, so it has no backup and the restore list hides its button.
        Save(3, 30);

        // Settings → Restore lists the slots that have a backup; a slot restores its own backup.
        Press(SettingsButton("RestoreButton"));
        Assert.True(ST.uiController.saveLoadButtons[1].activeSelf);
        Assert.False(ST.uiController.saveLoadButtons[3].activeSelf);
        Press(1);
        EngineLoop.RunFrames(2);
        // Gold 10 comes from the first save of slot 1, the one the backup holds.
        Assert.Equal(10, ST.partyController.goldCoins);
    }

    [Fact]
    public void DeleteRemovesTheSlot()
    {
        Save(5, 10);
        Save(6, 20);
        Press(SettingsButton("LoadButton"));
        // With the delete mode on, the next slot press removes that slot instead of loading it.
        Press(ST.uiController.saveLoadTab.transform.Find("DeleteButton").gameObject);
        Press(5);
        Assert.False(File.Exists(SaveFile("5.xml")));
        Assert.True(File.Exists(SaveFile("6.xml")));
        Assert.Equal("", PlayerPrefs.GetString("Save5"));
        Assert.False(ST.uiController.saveLoadButtons[5].activeSelf);
    }

    [Fact]
    public void ASaveReplacesTheSlotsOldFile()
    {
        // A long save, then a short one over it: the slot holds just what a fresh slot holds.
        ST.database._knownTopicWords.Add(new string('x', 5000));
        Save(7, 10);
        ST.database._knownTopicWords.RemoveAt(ST.database._knownTopicWords.Count - 1);
        Save(7, 10);
        Save(8, 10);
        Assert.Equal(new FileInfo(SaveFile("8.xml")).Length, new FileInfo(SaveFile("7.xml")).Length);
    }

    [Fact]
    public void QuickSaveAndQuickLoadUseSlotTen()
    {
        // In a loaded game, F5 saves to slot 10 and F9 loads it; the chosen slot stays.
        Save(1, 10);
        UseSlot("Load", 1);
        ST.partyController.goldCoins = 77;
        EngineInput.PressKey(KeyCode.F5);
        EngineLoop.RunFrames(2);
        EngineInput.ReleaseKey(KeyCode.F5);
        Assert.True(File.Exists(SaveFile("10.xml")));
        // Quick save does not change the slot the game last chose, which stays 1.
        Assert.Equal(1, ST.database._savedIndex);

        ST.partyController.goldCoins = 1;
        EngineInput.PressKey(KeyCode.F9);
        EngineLoop.RunFrames(2);
        Assert.Equal(77, ST.partyController.goldCoins);
        Assert.Equal(1, ST.database._savedIndex);
    }

    [Fact]
    public void OldSavesAreBroughtUpToDateOnLoad()
    {
        Database database = ST.database;
        database.defaultQuestHolder.myQuests.Add(new QuestBase { questName = "Delicate Palette", phases = new System.Collections.Generic.List<QuestPhaseBase> { new QuestPhaseBase { phaseName = "Taste" } } });
        ST.uiController.AddQuest(database.defaultQuestHolder.myQuests[database.defaultQuestHolder.myQuests.Count - 1], false, false);
        database._knownTopicWords.Add("Delicate Palatte");
        database._knownTopicWords.Add("mushroom");
        database._knownTopicWords.Add("mushrooms");
        database._myVariables.versionNumber = "0.8.1.2";
        Save(9, 10);

        UseSlot("Load", 9);
        VariableBase variables = ST.gameVariables.myVariables;
        Assert.True(variables.secondaryTutorialsEnabled);
        Assert.Equal(9, variables.keyStones.Count);
        QuestBase quest = ST.gameVariables.myQuests.Find(q => q.questName == "Delicate Palate");
        Assert.Equal("Delicate Palate", quest.phases[0].parentQuestName);
        Assert.DoesNotContain("Delicate Palatte", database._knownTopicWords);
        Assert.DoesNotContain("mushrooms", database._knownTopicWords);
        Assert.Equal("1.2.3.1", variables.versionNumber);

        // A save of this version is left as it is.
        variables.secondaryTutorialsEnabled = false;
        // Saved again, the file carries the current version, so no upgrade runs and the false flag
        // survives the load.
        Save(9, 10);
        UseSlot("Load", 9);
        Assert.False(ST.gameVariables.myVariables.secondaryTutorialsEnabled);
    }

    [Fact]
    public void VersionsCompareFromTheFirstPart()
    {
        Assert.True(GF.ParseVersionNumber("1.2.3.1"));
        Assert.False(GF.ParseVersionNumber("1.2.2.9"));
        Assert.True(GF.ParseVersionNumber("1.3.0.0"));
        Assert.True(GF.CheckVersionMatch("1.2.2.5", "1.2.2.5"));
        Assert.False(GF.CheckVersionMatch("1.0.2.9", "1.2.2.2"));
        Assert.True(GF.CheckVersionMatch("1.0", "0.8.1.3"));
        Assert.False(GF.CheckVersionMatch("0.7.10.0", "0.8.1.3"));
        Assert.True(GF.CheckVersionMatch("0.7.10.0", "0.7.9.5"));
    }
}
