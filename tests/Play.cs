using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the example's scenes, as the console does.
/// </summary>
public static class Play
{
    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "shelter-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
    }

    public static SurvivalControl NewGame(int seed = 7, bool challenge = false)
    {
        UnityEngine.Random.InitState(seed);
        Game.Boot(false, challenge);
        return SurvivalScene.Control;
    }

    public static SurvivalControl Continue()
    {
        Game.Boot(true);
        return SurvivalScene.Control;
    }

    public static void Click(string name, bool twice = false)
    {
        Assert.Null(Game.Click(name, twice));
    }

    public static void NextDay()
    {
        Click("NextDayButton");
    }

    public static string Journal
    {
        get { return Game.Plain(SurvivalScene.Journal.Text); }
    }

    /// <summary>An asset read by the engine stand-in from JSON written under Resources/Tests.</summary>
    public static T Asset<T>(string name, string json) where T : UnityEngine.Object
    {
        string folder = Path.Combine(Resources.Root, "Tests");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name + ".json"), json.Replace('\'', '"'));
        return Resources.Load<T>("Tests/" + name);
    }
}
