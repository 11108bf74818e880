using UnityEngine;

// A left click (press and release) on a world point, through the stand-in's mouse.
public static class WorldClick
{
    public static void On(Vector3 at)
    {
        EngineInput.mousePosition = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(at);
        EngineInput.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        EngineInput.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
    }
}
