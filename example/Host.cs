using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Plays the game as the editor's play mode would: loads "Main" and turns each command line into
/// input, time or a look at an object.
/// </summary>
public static class Host
{
    /// <summary>Game time that runs after each click, tap or key, as a person's next move would wait.</summary>
    public const float InputTime = 0.2f;

    public static void Start(string promoJsonURL)
    {
        Layouts.Register(promoJsonURL);
        PlayMode.LoadScene("Main");
        PlayMode.Frame();
    }

    public static void Execute(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, 2);
        string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "":
                return;
            case "click":
                Input(PlayMode.Click(PlayMode.Find(arg)), arg);
                return;
            case "tap":
                Input(PlayMode.Tap(PlayMode.Find(arg)), arg);
                return;
            case "key":
                KeyCode key;
                bool known = Enum.TryParse(arg, out key) && key != KeyCode.None;
                if (known) PlayMode.Press(key);
                Input(known, arg);
                return;
            case "wait":
                PlayMode.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                return;
            case "show":
                var go = PlayMode.Find(arg);
                PlayMode.Report(go ? PlayMode.Show(go) : "no object " + arg);
                return;
            case "generate":
                Generate(arg.Split(' '));
                return;
            default:
                PlayMode.Report("unknown command: " + words[0] + " (click, tap, key, wait, show, generate)");
                return;
        }
    }

    static void Input(bool done, string what)
    {
        if (!done)
        {
            PlayMode.Report("nothing to press at " + what);
            return;
        }
        PlayMode.Run(InputTime);
    }

    // generate OUTPUT LIST: the generator's inspector gets filePath OUTPUT and the entries of the
    // JSON list file LIST, then GenerateJsonFile runs.
    static void Generate(string[] paths)
    {
        var generator = new GameObject("CrossPromo_JsonGenerator").AddComponent<CrossPromo_JsonGenerator>();
        generator.filePath = paths[0];
        generator.orgData = JsonConvert.DeserializeObject<CrossPromo_JSON[]>(File.ReadAllText(paths[1]))
            .Select(entry => new CrossPromo_Data(entry)).ToArray();
        try
        {
            generator.GenerateJsonFile();
        }
        catch (Exception e)
        {
            PlayMode.Report("[exception] " + e.GetType().Name + ": " + e.Message);
        }
        PlayMode.Report("generated " + paths[0]);
    }
}
