// The start: plays the engine's part. Builds the game's first scene and runs the player loop until
// the game waits in its main menu, printing the game's own log.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        if (!GameScene.BootToMenu())
        {
            Console.WriteLine("start: the main menu was not reached");
            return 1;
        }
        Console.WriteLine("start: the game waits in its main menu");
        return 0;
    }
}
