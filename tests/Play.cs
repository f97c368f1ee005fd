using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example host in this process, as a new start of the program would, and keeps the
/// lines that it prints. The engine's state is static, so the tests run one at a time.
/// </summary>
public abstract class Play
{
    protected readonly List<string> lines = new List<string>();

    static Play()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_ROOT", Path.Combine(Path.GetTempPath(), "racing2d-tests-" + Guid.NewGuid().ToString("N")));
    }

    /// <summary>A new start; files left by an earlier start are kept unless fresh is set.</summary>
    protected void Launch(bool fresh = true, string promoJsonURL = "")
    {
        if (fresh)
        {
            File.Delete(Backup.GetFile());
            string cache = Path.Combine(Application.persistentDataPath, "CrossPromo");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
        }
        PlayMode.Reset();
        SetStatic(typeof(MainButtons), "isFirstLaunch", true);
        SetStatic(typeof(SPlayerPrefs), "isInitialized", false);
        GameManager.scores = null;
        GameManager.isTournament = false;
        lines.Clear();
        PlayMode.output = lines.Add;
        Host.Start(promoJsonURL);
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }

    protected void Do(params string[] commands)
    {
        foreach (var command in commands) Host.Execute(command);
    }

    protected static GameObject Find(string path)
    {
        return PlayMode.Find(path);
    }

    protected static T Get<T>(string path) where T : Component
    {
        return Find(path).GetComponent<T>();
    }

    protected bool Printed(string line)
    {
        return lines.Contains(line);
    }

    protected void AssertPrinted(string line)
    {
        Assert.True(Printed(line), line + " not in:\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 60))));
    }
}
