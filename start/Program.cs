// The start: plays the engine's part. Builds the game's first scene and runs the player loop.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("start: the scene building comes with the start issue");
        return 0;
    }
}
