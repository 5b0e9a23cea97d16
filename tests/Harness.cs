// Test helper: runs the player in-process on a fresh engine, a fresh temporary --data folder and a
// fixed seed, feeds it the player's commands and collects every printed line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public sealed class Harness : IDisposable
{
    /// <summary>Every line printed since the harness started (engine lines and command echoes).</summary>
    public readonly List<string> Lines = new List<string>();
    public readonly Host Host;
    public readonly string DataDir;
    readonly bool ownDataDir;

    /// <summary>
    /// Resets the engine and the game's static flags, then starts a Host on scene with
    /// --data (a new temp folder, deleted at Dispose, unless dataDir is given: a second run on the
    /// same save data), --seed seed and any extra options
    /// (e.g. "--language", "English").
    /// </summary>
    public Harness(string scene = "Logo", int seed = 1, string dataDir = null, params string[] options)
    {
        Engine.Reset();
        ResetGameStatics();
        ownDataDir = dataDir == null;
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "quavonor-test-" + Guid.NewGuid().ToString("N"));
        Engine.Output = line => Lines.Add(line);
        var args = new List<string> { "--scene", scene, "--data", DataDir, "--seed", seed.ToString() };
        args.AddRange(options);
        Host = new Host(args.ToArray());
        Host.Start();
    }

    /// <summary>Runs the commands; returns the lines they printed.</summary>
    public List<string> Run(params string[] commands)
    {
        int from = Lines.Count;
        foreach (string c in commands) Host.Run(c);
        return Lines.Skip(from).ToList();
    }

    /// <summary>Runs frames until cond holds (true) or maxSeconds pass (false).</summary>
    public bool WaitUntil(Func<bool> cond, float maxSeconds = 10f)
    {
        for (int i = 0; i < maxSeconds * Host.FramesPerSecond; i++)
        {
            if (cond()) return true;
            if (Engine.HasQuit) return cond();
            Engine.Frame();
        }
        return cond();
    }

    /// <summary>Runs frames until a printed line equals line (true) or maxSeconds pass (false).</summary>
    public bool WaitFor(string line, float maxSeconds = 10f)
    {
        return WaitUntil(() => Lines.Contains(line), maxSeconds);
    }

    public bool Saw(string line) { return Lines.Contains(line); }

    /// <summary>
    /// The game keeps a few things in statics that outlive its objects (a process runs the game
    /// once): Common's setup flag, GlobalData, and the plain singletons (SaveSystem, Purchaser),
    /// which hold the save data read from the previous run's folder. A new run starts them afresh.
    /// </summary>
    static void ResetGameStatics()
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        typeof(QuavoNor.Common).GetField("isSetup", flags).SetValue(null, false);
        foreach (Type t in typeof(QuavoNor.Common).Assembly.GetTypes())
        {
            Type b = t.BaseType;
            if (b != null && b.IsGenericType && b.GetGenericTypeDefinition() == typeof(QuavoNor.Singleton<>))
                b.GetField("instance", flags)?.SetValue(null, null);
        }
        QuavoNor.GlobalData.Pause = false;
        QuavoNor.GlobalData.ReadyEveryPlay = false;
        QuavoNor.GlobalData.NoInterstitial = false;
        QuavoNor.GlobalData.AddBallCount = 0;
        QuavoNor.GlobalData.AddBombCount = 0;
        QuavoNor.GlobalData.GameSpeed = 1.0f;
        QuavoNor.GlobalData.BloodPaintEnable = true;
        QuavoNor.GlobalData.CallReviewPopup = false;
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.Output = Console.WriteLine;
        if (ownDataDir) try { Directory.Delete(DataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
