using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as play/ does and types its commands.
static class Play
{
    public static void Start(int seed = 1, bool cheats = false, bool exhibition = false)
    {
        // Error output is discarded so narration and logs stay out of test results.
        Console.SetError(TextWriter.Null);
        // The seed is set before Host.Start so each seed gives a repeatable game.
        UnityEngine.Random.InitState(seed);
        Host.Start(cheats, exhibition);
    }

    // the title after a restart, then a click: free play without the tutorial
    public static void FreePlay(int seed = 1, bool cheats = false)
    {
        Start(seed, cheats);
        Do("run 1", "key R", "run 200", "click", "run 120");
    }

    public static string Do(params string[] commands)
    {
        string output = string.Empty;
        // Outputs are joined with no separator.
        foreach (string c in commands) output += Host.Run(c);
        return output;
    }

    /// <summary>
    /// Looked up on each access because a restart replaces the Main object.
    /// </summary>
    public static main Main { get { return GameObject.Find("Main").GetComponent<main>(); } }

    public static Block Block(string name) { return GameObject.Find(name).GetComponent<Block>(); }
}
