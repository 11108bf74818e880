// The start: plays the engine's part. Builds the game's first scene and runs the player loop until
// the game waits in its main menu, printing the game's own log.
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        GameScene.Boot();
        EngineLoop.RunFrames(600);
        return 0;
    }
}
