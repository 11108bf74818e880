using UnityEngine;
using Xunit;

// Job 19: the day/night clock.
public class ClockTests : GameTest
{
    [Fact]
    public void EveryTickTheClockCrossesHealsThePartyOnceAndNightfallWakesWhatSleepsByDay()
    {
        Assert.True(GameScene.StartNewGame());
        DayNightController clock = ST.dayNightController;
        EntityController hero = ST.partyController.allCharacterControllers[0];
        float slept = hero.consecutiveTimeSlept;
        float tired = ST.gameVariables.myVariables.tiredness;
        int tick = clock.currentTimeTracker;
        // A spider of the first level asleep by day, awake by night.
        EntityController spider = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Monsters/crypt_spider_1-1"), new Vector3(3, 3, 0), Quaternion.identity).GetComponent<EntityController>();
        spider.entityState.dayNightSleepWake = 2;
        spider.entityState.sleeping = true;
        // A trigger shifts the time to the evening.
        GameScene.Place<TriggerController>("Dusk", new Vector3(40, 40, 0), t =>
        {
            t.invokeFunction = "ShiftTimeOfDay";
            t.amount = 0.8001f;
            t.amount2 = 1f;
            t.makeInstant = true;
        }).TriggerInitiate();
        Assert.True(EngineLoop.RunUntil(() => clock.currentTimeOfDay >= 0.8f, 600));
        EngineLoop.RunFrames(1);
        // 48 ticks a day: 0.8 of the day is tick 38; each tick crossed heals the party once.
        Assert.Equal(38, clock.currentTimeTracker);
        Assert.Equal(slept + 38 - tick, hero.consecutiveTimeSlept);
        Assert.True(ST.gameVariables.myVariables.tiredness > tired || tired == 1f);
        Assert.Equal("Night", clock.dayNightLog);
        Assert.True(clock.nightTime && !clock.dayTime);
        Assert.True(spider.anim.GetBool(ST.gameVariables.waking));
        // The shift is over: 10 s of play on, the clock has gone on by 10/450 of a day.
        EngineLoop.RunFrames(600);
        Assert.InRange(clock.currentTimeOfDay, 0.822f, 0.823f);
    }
}
