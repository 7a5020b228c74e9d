using System;
using System.IO;
using System.Linq;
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
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            try { Directory.Delete(folder, true); }
            catch (Exception) { }
        };
    }

    public static SurvivalControl NewGame(int seed = 7, string customEvents = null)
    {
        UnityEngine.Random.InitState(seed);
        Game.Boot(false, customEvents);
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

    /// <summary>Lets the days pass, answering no to any yes/no question.</summary>
    public static void Days(int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (Game.Click("NextDayButton") != null)
            {
                Click("ButtonNo");
                NextDay();
            }
        }
    }

    /// <summary>What the console printed while the action ran.</summary>
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { action(); }
        finally { Console.SetOut(console); }
        return printed.ToString();
    }

    public static string Journal
    {
        get { return Game.Plain(SurvivalScene.Journal.Text); }
    }

    /// <summary>An asset read by the engine stand-in from JSON written under Resources/Tests
    /// (single quotes stand for double ones).</summary>
    public static T Asset<T>(string name, string json) where T : UnityEngine.Object
    {
        string file = Path.Combine(Resources.Root, "Tests", name + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, json.Replace('\'', '"'));
        return Resources.Load<T>("Tests/" + name);
    }

    /// <summary>A new game whose first day ends with ten messages: the next day's journal has
    /// two pages.</summary>
    public static SurvivalControl LongDay()
    {
        return WithEvents("Long", "'_successEffects':[" + string.Join(",", Enumerable.Repeat("{'_action':'MESSAGE','_description':'srv_test_message'}", 10)) + "]");
    }

    /// <summary>A new challenge game whose custom events, one a day from day 1, are the given
    /// JSON events (fields of SurvivalEvent, without braces).</summary>
    public static SurvivalControl WithEvents(string folder, params string[] events)
    {
        string path = Path.Combine(Resources.Root, "Tests", folder);
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        for (int i = 0; i < events.Length; i++)
            Asset<SurvivalEvent>(folder + "/" + i, "{'_name':'" + folder + i + "'," + events[i] + "}");
        return NewGame(7, "Tests/" + folder);
    }
}
