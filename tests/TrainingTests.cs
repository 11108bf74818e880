using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 10: train skills at a kiosk or a trainer.
public class TrainingTests : GameTest
{
    // A new game's party with Mira, in a town whose designer gave each hero a spot to wait at.
    static PartyController PartyInTown()
    {
        Assert.True(GameScene.StartNewGame());
        GameScene.Recruit("Mira");
        ST.uiController.alertController.ClickCycle();
        SceneController.sceneController.loadNewArea.TeleporTo(3, 4, "town_Emerisk_indoors");
        EngineLoop.RunFrames(2);
        foreach (string hero in new[] { "Lannon", "Arbo", "Mira" })
        {
            GameObject spot = new GameObject(hero);
            spot.transform.position = new Vector3(10, 4, 0);
            SceneController.sceneController.characterLocations.Add(spot);
        }
        return ST.partyController;
    }

    // A skill kiosk as a level's designer places one, with its slider and its hero's picture.
    static KioskController Kiosk(string skill, Vector2 offset)
    {
        GameObject go = new GameObject(skill + "Kiosk");
        go.SetActive(false);
        go.transform.position = ST.player.transform.position + (Vector3)offset;
        go.AddComponent<BoxCollider2D>();
        KioskController kiosk = go.AddComponent<KioskController>();
        kiosk.skillToAdvance = kiosk.mySkillDisplayName = skill;
        kiosk.trainingTitle = skill + " Kiosk";
        kiosk.mySlider = new GameObject("Slider", typeof(RectTransform)).AddComponent<Slider>();
        kiosk.charImage = new GameObject("Hero", typeof(RectTransform)).AddComponent<Image>();
        kiosk.trainingImage = new GameObject("Training", typeof(RectTransform)).AddComponent<Image>();
        foreach (Component part in new Component[] { kiosk.mySlider, kiosk.charImage, kiosk.trainingImage })
        {
            part.transform.SetParent(go.transform, false);
        }
        go.SetActive(true);
        return kiosk;
    }

    // Clicks a kiosk and picks a hero from its character picker; the picker's choices' names.
    static string[] Station(KioskController kiosk, string hero)
    {
        WorldClick.On(kiosk.transform.position);
        Transform picker = ST.uiController.charSelectMenu.transform;
        string[] choices = new string[picker.childCount - 4];
        GameObject pick = null;
        for (int i = 4; i < picker.childCount; i++)
        {
            choices[i - 4] = picker.GetChild(i).GetChild(0).name;
            pick = choices[i - 4] == hero ? picker.GetChild(i).GetChild(0).gameObject : pick;
        }
        ST.partyController.AssignCharacterToKiosk(pick);
        EngineLoop.RunFrames(1);
        return choices;
    }

    [Fact]
    public void AHeroLeftAtAKioskTrainsItsSkillWhileTheClockRuns()
    {
        PartyController party = PartyInTown();
        HeroBase mira = party.allCharacterStats[2].heroBase;
        SkillBase awareness = Parser.GetSkillBase(mira.mySkills, "Awareness");
        KioskController kiosk = Kiosk("Awareness", new Vector2(1, 0));
        EngineLoop.RunFrames(30);
        // The kiosk's picker offers the party (the leader not yet recorded) and takes Mira.
        Assert.Equal(new[] { "Arbo", "Mira" }, Station(kiosk, "Mira"));
        Assert.Equal("Mira", kiosk.kioskBase.characterAssigned);
        Assert.Equal(new[] { "Lannon", "Arbo" }, party.partyMembers.ConvertAll(m => m.name).ToArray());
        Assert.True(mira.atKiosk);
        Assert.Equal("Mira_atlas_1_0", kiosk.charImage.sprite.name);
        Transform waiting = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(0);
        Assert.Equal(kiosk.transform.position, waiting.position);
        Assert.False(waiting.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        // Level 1, no progress: 4 to the next level. Twelve game hours later, a click settles
        // twelve sessions of MND 10 / 10: progress 12, level floor(0.5 × √12) + 1 = 2.
        Assert.Equal(4f, kiosk.kioskBase.neededForAdvancement);
        ST.dayNightController.globalTime += 0.5;
        WorldClick.On(kiosk.transform.position);
        Assert.Equal(new float[] { 12, 2 }, new[] { awareness.skill_Progress, awareness.skill_Lvl });
        Assert.Equal(4f, kiosk.kioskBase.neededForAdvancement);
        Assert.Equal((12f - 4) / (16 - 4), kiosk.mySlider.value, 4);
    }

    [Fact]
    public void AHeroMovedToAnotherKioskKeepsWhatItTrainedAndPartHoursCarryOver()
    {
        PartyController party = PartyInTown();
        HeroBase mira = party.allCharacterStats[2].heroBase;
        KioskController watch = Kiosk("Awareness", new Vector2(1, 0));
        KioskController hide = Kiosk("Stealth", new Vector2(0, 1));
        EngineLoop.RunFrames(30);
        Station(watch, "Mira");
        // Ten hours at the first kiosk, then to the second: the ten are settled there first.
        ST.dayNightController.globalTime += 10 / 24.0;
        Station(hide, "Mira");
        Assert.Equal("", watch.kioskBase.characterAssigned);
        Assert.Equal("Mira", hide.kioskBase.characterAssigned);
        Assert.Equal(10f, Parser.GetSkillBase(mira.mySkills, "Awareness").skill_Progress);
        // Half an hour is no session yet; another half makes one.
        SkillBase stealth = Parser.GetSkillBase(mira.mySkills, "Stealth");
        ST.dayNightController.globalTime += 0.5 / 24;
        hide.CheckForSkillAdvancement();
        Assert.Equal(0f, stealth.skill_Progress);
        ST.dayNightController.globalTime += 0.5 / 24;
        hide.CheckForSkillAdvancement();
        Assert.Equal(1f, stealth.skill_Progress);
    }
}
