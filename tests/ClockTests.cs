using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The day/night clock.
public class ClockTests : GameTest
{
    [Fact]
    public void EveryTickTheClockCrossesHealsThePartyOnceAndNightfallWakesWhatSleepsByDay()
    {
        Assert.True(GameScene.StartNewGame());
        DayNightController clock = ST.dayNightController;
        // The sun dial (the first) is up at noon, when a new game begins, and down at nightfall
        // and at midnight.
        RotationController sun = clock.rotationControllers[0];
        bool[] sunUp = { sun.risen, true, true };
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
        sunUp[1] = sun.risen;
        // The shift is over: 10 s of play on, the clock has gone on by 10/450 of a day.
        EngineLoop.RunFrames(600);
        Assert.InRange(clock.currentTimeOfDay, 0.822f, 0.823f);
        clock.currentTimeOfDay = 0f;
        EngineLoop.RunFrames(2);
        sunUp[2] = sun.risen;
        Assert.Equal(new[] { true, false, false }, sunUp);
        // Over five days the moons (Tethrys, Gammon, Miala: a turn in 3, 4 and 5 days) are up for
        // half their turn and show their gems (Miala's first) while up; Gammon north raises fire
        // by 1.25, Miala up magic by 1.25.
        double[] turn = { 1, 3, 4, 5 };
        List<float> fire = new List<float>();
        for (int step = 0; step < 50; step++)
        {
            clock.globalTime = 0.02 + step * 0.1;
            EngineLoop.RunFrames(2);
            for (int i = 1; i < 4; i++)
            {
                bool up = System.Math.Cos(2 * System.Math.PI * clock.globalTime / turn[i]) > 0;
                Assert.Equal(up, clock.rotationControllers[i].risen);
                Assert.Equal(up, clock.moonGems[3 - i].gameObject.activeSelf);
            }
            Assert.Equal(clock.rotationControllers[2].north ? 1.25f : 1f, clock.gammonFireMult);
            Assert.Equal(clock.rotationControllers[3].risen ? 1.25f : 1f, clock.mialaMagicMult);
            fire.Add(clock.gammonFireMult);
        }
        Assert.Contains(1.25f, fire);
    }
}
