using UnityEngine;
using Xunit;

// Job 20: camp, rest, stay at an inn, use the torch.
public class CampTests : GameTest
{
    [Fact]
    public void MakingCampSeatsThePartyAroundAFireAndRestingRunsToMorning()
    {
        Assert.True(GameScene.StartNewGame());
        ST.dayNightController.currentTimeOfDay = 0.9f;
        EngineLoop.RunFrames(1);
        ST.toggleLight.ToggleCampFire();
        Assert.True(EngineLoop.RunUntil(() => ST.toggleLight.camping, 300));
        Assert.Equal("campfire_1-1", ST.toggleLight.campFire.name);
        Assert.Equal(ST.partyController.partyMembers.Count, ST.toggleLight.sittingTiles.Count);
        ST.timeController.RestUntilMorning();
        Assert.Equal(5f, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => !ST.timeController.timeAdvancing, 3000));
        Assert.True(ST.dayNightController.dayTime);
        Assert.Equal(1f, Time.timeScale);
    }
}
