using UnityEngine;
using Xunit;

// Job 17: open doors, pick locks, disarm traps.
public class DoorTrapTests : GameTest
{
    static DoorController Door(string name, int difficulty)
    {
        return GameScene.Place<DoorController>(name, Tracker.ST.player.transform.position + Vector3.right, d =>
        {
            d.lockDifficulty = difficulty;
            d.doorBase.locked = true;
            d.thisDoor.Add(d.GetComponent<SpriteRenderer>());
        });
    }

    [Fact]
    public void ClickingALockedDoorOpensTheLockPanelAndAPickOpensTheDoor()
    {
        Assert.True(GameScene.StartNewGame());
        DoorController door = Door("CellDoor", -1);
        EngineLoop.RunFrames(1);
        // The pointer is on the door.
        EngineInput.mousePosition = ST.cameraController.thisCamera.WorldToScreenPoint(door.transform.position);
        door.OnMouseDown();
        DisarmController panel = ST.uiController.disarmController;
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("Locked", panel.titleText.text);
        Assert.Same(door, panel.doorController);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(door.doorBase.open);
        panel.PickLock();
        Assert.True(EngineLoop.RunUntil(() => !panel.gameObject.activeSelf, 200));
        Assert.True(door.doorBase.open);
        Assert.False(door.doorBase.locked);
        Assert.Equal(LayerMask.NameToLayer("Holding"), door.gameObject.layer);
        Assert.Equal(1f, Time.timeScale);
    }
}
