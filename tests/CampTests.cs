using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Camp, rest, stay at an inn, use the torch.
public class CampTests : GameTest
{
    // A new game; at the given time of day the player makes camp.
    static void MakeCampAt(float timeOfDay)
    {
        Assert.True(GameScene.StartNewGame());
        ST.dayNightController.currentTimeOfDay = timeOfDay;
        EngineLoop.RunFrames(1);
        ST.toggleLight.ToggleCampFire();
    }

    [Fact]
    public void MakingCampSeatsThePartyAroundAFireAndRestingRunsToMorning()
    {
        // Straight after a won battle (a rat at one hit point that drops nothing, the turns on
        // auto), the first press of the camp button makes camp.
        Assert.True(GameScene.StartNewGame());
        EntityStats rat = Resources.Load<GameObject>("Prefabs/Monsters/" + Placeholders.Rat).GetComponent<EntityStats>();
        rat.hitPointBase = 1;
        rat.GetComponent<CombatController>().dropItems = false;
        Assert.True(GameScene.StartBattle(Placeholders.Rat));
        PlayOutOnAuto();
        ST.uiController.TakeAllItems();
        ST.uiController.combatContinue.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !SceneController.sceneController.inCombat && !ST.fullScreenBlocker.activeSelf, 600));
        ST.dayNightController.currentTimeOfDay = 0.9f;
        ST.gameVariables.myVariables.campEnabled = true;
        ST.database.SetMenuButtonsAvailable();
        EngineLoop.RunFrames(1);
        Press(ST.uiController.buttonLineUp[2]);
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.camping && ST.uiController.campingUIElements[0].activeSelf, 300));
        Assert.Equal("campfire_1-1", ST.toggleLight.campFire.name);
        Assert.Equal(ST.partyController.partyMembers.Count, ST.toggleLight.sittingTiles.Count);
        // The camp buttons (ToggleTimeButtons): till morning is 10, 8 hours 5, till night 8,
        // the stop the last.
        List<GameObject> buttons = ST.uiController.campingButtonLineUp;
        Press(buttons[10]);
        Assert.Equal(5f, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        Assert.True(ST.dayNightController.dayTime);
        Assert.Equal(1f, Time.timeScale);
        // By day till morning hides. 8 hours on (the controller's hour is 0.0417 of a day), the
        // clock has gone on by 8/24 of a day.
        Assert.False(buttons[10].activeSelf);
        double before = ST.dayNightController.globalTime;
        Press(buttons[5]);
        Assert.Equal(16f, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        Assert.InRange(ST.dayNightController.globalTime - before, 8 / 24.0, 8 / 24.0 + 0.001);
        // A rest till night ends when the stop button (the last camp button) is pressed.
        Press(buttons[8]);
        Assert.True(ST.timeController.timeAdvancing);
        ST.database._knownTopicWords.Add("zenith");
        Press(buttons[buttons.Count - 1]);
        Assert.False(ST.timeController.timeAdvancing);
        Assert.Equal(1f, Time.timeScale);
        // With "zenith" known the moon buttons show. No moon is north now; a rest till moonrise
        // ends by itself when one turns north: Tethrys (a turn in 3 days) first, 2.1 days on.
        List<RotationController> dials = ST.dayNightController.rotationControllers;
        Assert.All(dials.GetRange(1, 3), moon => Assert.False(moon.north));
        before = ST.dayNightController.globalTime;
        Press(ST.timeController.moonButtons[0]);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        Assert.Equal(new[] { true, false, false }, dials.GetRange(1, 3).ConvertAll(moon => moon.north));
        Assert.InRange(ST.dayNightController.globalTime - before, 2, 2.3);
    }

    [Fact]
    public void AnInnStayChargesItsPriceOnceForTheNightsChosenHealsThePartyAndNeedsTheGold()
    {
        Assert.True(GameScene.StartNewGame());
        // The level is an inn with a price of 25; the party has 30 gold and a hurt leader.
        SceneController scene = SceneController.sceneController;
        scene.thisScene.m_CampStatus = SceneBase.CampStatus.Inn;
        scene.innCost = 25;
        ST.partyController.goldCoins = 30;
        EntityStats hero = ST.partyController.allCharacterStats[0];
        hero.hitPoints = 1;
        // The inn's offer asks to stay for its price; yes: the party sits at the inn's rest spots
        // round a lantern.
        Press(ST.uiController.buttonLineUp[2].transform.parent.Find("SuggestInnStay").gameObject);
        Assert.Equal("Price: 25", ST.uiController.alertController.displayTitleText.text);
        Press(ST.uiController.alertController.yesButton.gameObject);
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.campFire.name == "lantern_1-1" && ST.uiController.campingUIElements[0].activeSelf, 300));
        for (int i = 0; i < ST.partyController.partyMembers.Count; i++)
        {
            Assert.Equal(scene.innRestSpots[i].position, ST.partyController.partyMembers[i].transform.position);
        }
        // Two nights chosen by the days arrows, the days button (camp button 11): one price, two
        // days on, the party healed.
        double day = ST.dayNightController.globalTime;
        Transform days = ST.uiController.campDaysNumberDisplay.transform.parent;
        Press(days.Find("DaysUp").gameObject);
        Press(days.Find("DaysUp").gameObject);
        Assert.Equal("2", ST.uiController.campDaysNumberDisplay.text);
        GameObject stay = ST.uiController.campingButtonLineUp[11];
        Press(stay);
        Assert.Equal(5, ST.partyController.goldCoins);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 600));
        Assert.Equal(day + 2, ST.dayNightController.globalTime, 3);
        Assert.Equal(hero.totalMaxHP, hero.hitPoints);
        // Another night wants 25 gold more than the party has.
        Press(days.Find("DaysDown").gameObject);
        Assert.Equal("1", ST.uiController.campDaysNumberDisplay.text);
        Press(stay);
        Assert.Equal(1, ST.toggleLight.daysToCamp);
        Assert.False(ST.timeController.timeAdvancing);
        Assert.Equal(5, ST.partyController.goldCoins);
    }

    // Camp at dusk; the music duty's button, then the Wanderer's (the first hero listed).
    static UIController CampWithMusician()
    {
        MakeCampAt(0.8f);
        UIController ui = ST.uiController;
        Assert.True(EngineLoop.RunUntil(() => ui.campingUIElements[0].activeSelf, 300));
        ui.playMusicButton.GetComponent<Button>().onClick.Invoke();
        // The pad's focus stays on the duty's button while the heroes are listed.
        Assert.Same(ui.playMusicButton.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        ui.playerButtonHolder.GetChild(0).GetChild(0).GetComponent<Button>().onClick.Invoke();
        return ui;
    }

    [Fact]
    public void AMusicianPlayingThroughANightsRestGivesThePartyOneRandomStatBuff()
    {
        // The Wanderer, a trained musician (Music 10), takes up the music.
        UIController ui = CampWithMusician();
        EntityStats hero = ST.partyController.allCharacterStats[0];
        hero.skillsHolder.mySkills.Find(skill => skill.skillName == "Music").skill_Lvl = 10;
        Assert.Same(hero.gameObject, ui.musicPlayer);
        ST.timeController.RestUntilMorning();
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        // Each hero: one stat of the six, the same for all, +10/3 rounded, for the night's ticks.
        string raised = null;
        foreach (EntityStats member in ST.partyController.allCharacterStats)
        {
            StatChangeBase buff = Assert.Single(member.statChange, change => change.SB.statChangeTitle == "CampMusicEnhancement").SB;
            string stat = Assert.Single(new[] { "modSTR", "modAGI", "modMND", "modSPI", "modRES", "modSPD" }, name => (float)typeof(StatChangeBase).GetField(name).GetValue(buff) != 0);
            Assert.Equal(3f, (float)typeof(StatChangeBase).GetField(stat).GetValue(buff));
            Assert.True(raised == null || raised == stat);
            raised = stat;
            Assert.InRange(buff.statTimer, 0.35f * ST.dayNightController.cyclerPerDay, ST.dayNightController.cyclerPerDay);
        }
    }

    [Fact]
    public void TurningTheMusicianOffStopsTheMusic()
    {
        UIController ui = CampWithMusician();
        EntityController hero = ST.partyController.allCharacterControllers[0];
        Assert.True(hero.entityState.playingMusic);
        Assert.True(ui.musicParticles.gameObject.activeSelf);
        // Talking to the musician, the Music button again: no musician, the hero sits, no notes.
        ui.currentTalker = hero.gameObject;
        ui.MusicToggle();
        Assert.Null(ui.musicPlayer);
        Assert.False(hero.entityState.playingMusic);
        Assert.False(hero.anim.GetBool("PlayingMusic"));
        Assert.False(ui.musicParticles.gameObject.activeSelf);
    }
}
