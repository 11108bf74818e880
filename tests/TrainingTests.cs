using UnityEngine;
using Xunit;

// Train skills at a kiosk or a trainer.
public class TrainingTests : GameTest
{
    // A new game's party with Mira, in the training grounds (a waiting spot for each hero, an
    // Awareness kiosk beside the player, a Stealth kiosk).
    static PartyController PartyInTown()
    {
        Assert.True(GameScene.StartNewGame());
        GameScene.Recruit("Mira");
        ST.uiController.alertController.ClickCycle();
        Travel(GameScene.TrainingGrounds);
        return ST.partyController;
    }

    static void Travel(string level)
    {
        SceneController.sceneController.loadNewArea.TeleporTo(3, 4, level);
        EngineLoop.RunFrames(32);
    }

    static KioskController Kiosk(string skill)
    {
        return SceneController.sceneController.allKiosks.Find(k => k.skillToAdvance == skill);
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
            pick = choices[i - 4] == hero ? picker.GetChild(i).gameObject : pick;
        }
        Press(pick);
        EngineLoop.RunFrames(1);
        return choices;
    }

    [Fact]
    public void AHeroLeftAtAKioskTrainsItsSkillWhileTheClockRuns()
    {
        PartyController party = PartyInTown();
        HeroBase mira = party.allCharacterStats[2].heroBase;
        SkillBase awareness = Parser.GetSkillBase(mira.mySkills, "Awareness");
        KioskController kiosk = Kiosk("Awareness");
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
        KioskController watch = Kiosk("Awareness");
        KioskController hide = Kiosk("Stealth");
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

    [Fact]
    public void AHeroLeftAtAKioskHasTrainedWhenThePartyComesBack()
    {
        PartyController party = PartyInTown();
        HeroBase mira = party.allCharacterStats[2].heroBase;
        Station(Kiosk("Awareness"), "Mira");
        // A day away: back in town, the kiosk has her again, hidden at it, and 24 sessions more
        // (level floor(0.5 × √24) + 1 = 3).
        Travel("town_Emerisk_indoors");
        ST.dayNightController.globalTime += 1;
        Travel(GameScene.TrainingGrounds);
        KioskController kiosk = Kiosk("Awareness");
        Assert.Equal("Mira", kiosk.kioskBase.characterAssigned);
        Assert.Equal("Mira_atlas_1_0", kiosk.charImage.sprite.name);
        Transform waiting = SceneController.sceneController.containerDataHandler.heroContainerTransform.Find("Mira");
        Assert.Equal(kiosk.transform.position, waiting.position);
        Assert.False(waiting.gameObject.activeSelf);
        SkillBase awareness = Parser.GetSkillBase(mira.mySkills, "Awareness");
        Assert.Equal(new float[] { 24, 3 }, new[] { awareness.skill_Progress, awareness.skill_Lvl });
    }

    [Fact]
    public void AtASpellKioskTheHeroPicksWhichOfItsSpellsItTrains()
    {
        PartyController party = PartyInTown();
        party.AddSpellsToHero(2, new System.Collections.Generic.List<string> { "Heal" }, false);
        HeroBase mira = party.allCharacterStats[2].heroBase;
        KioskController kiosk = SceneController.sceneController.allKiosks.Find(k => k.setSpell);
        // Picking Mira shows her spells in her place; picking Heal leaves her there training it:
        // twelve game hours, progress 12, level 2.
        Station(kiosk, "Mira");
        Transform spell = ST.uiController.charSelectMenu.transform.GetChild(4);
        Assert.Equal("Mira/Spell/Heal", spell.GetChild(0).name);
        Press(spell.gameObject);
        Assert.Equal(new[] { "Mira", "Heal" }, new[] { kiosk.kioskBase.characterAssigned, kiosk.skillToAdvance });
        ST.dayNightController.globalTime += 0.5;
        WorldClick.On(kiosk.transform.position);
        SpellBase heal = Parser.GetSpellBase(mira.mySpells, "Heal");
        Assert.Equal(new float[] { 12, 2 }, new[] { heal.skill_Progress, heal.skill_Lvl });
    }

    [Fact]
    public void ATrainerSellsTenProgressForItsPriceTimesTheLevelWithinItsLevelRange()
    {
        Assert.True(GameScene.StartNewGame());
        ST.partyController.goldCoins = 200;
        // A trainer beside the player teaching Awareness from level 1 below 3 and Stealth from 2
        // below 5, at 20 gold a level; talking and pressing the book's shop button opens the shop.
        EntityController trainer = GameScene.PlaceTownsfolk("Trainer", ST.player.transform.position + Vector3.right, GameScene.Conversation("Welcome."), e =>
        {
            e.shopController.trainSkills.AddRange(new[] { "Awareness/1/3", "Stealth/2/5" });
            e.shopController.costToTrain = 20;
        });
        EngineLoop.RunFrames(5);
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(trainer.transform.position);
        trainer.OnMouseDown();
        UIController ui = ST.uiController;
        ui.GiveToggle();
        ui.ServicesToggleProxy();
        SkillBase awareness = Parser.GetSkillBase(ui.characterStats.skillsHolder.mySkills, "Awareness");
        // The Wanderer's Awareness (level 1, no progress): 20 gold for 10 progress, level 2; 40 for
        // the next 10, level 3, which is the trainer's limit.
        Assert.True(PickTraining(ui, "Awareness/1/3"));
        Assert.Equal("<color=#FFFFFF>Cost: 20 </color>", ui.trainGolReq.text);
        Press(ui.trainButton.gameObject);
        Assert.Equal(180, ST.partyController.goldCoins);
        Assert.Equal(new float[] { 10, 2 }, new[] { awareness.skill_Progress, awareness.skill_Lvl });
        Assert.Equal("<color=#FFFFFF>Cost: 40 </color>", ui.trainGolReq.text);
        ui.TrainSkill();
        Assert.Equal(140, ST.partyController.goldCoins);
        Assert.Equal(3f, awareness.skill_Lvl);
        Assert.False(ui.trainButton.interactable);
        // Stealth at level 1 is below the trainer's level 2.
        Assert.False(PickTraining(ui, "Stealth/2/5"));
        Assert.Equal("<color=#FFFFFF>Cost: 20 </color>", ui.trainGolReq.text);
    }

    // Picks a skill's row in the shop's services and sets its training up; true when the train
    // button can be pressed.
    static bool PickTraining(UIController ui, string row)
    {
        foreach (Transform service in ui.serviceButtonHolder)
        {
            if (service.name == row)
            {
                Press(service.gameObject);
            }
        }
        return ui.trainButton.interactable;
    }
}
