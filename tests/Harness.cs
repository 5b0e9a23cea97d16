// Test helper: runs the player in-process on a fresh engine, a fresh temporary --data folder and
// seed 1, feeds it the player's commands and collects every printed line; and the reads of the
// game's private state that several tests share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using QuavoNor;

public sealed class Harness : IDisposable
{
    /// <summary>Every line printed since the harness started (engine lines and command echoes).</summary>
    public readonly List<string> Lines = new List<string>();
    public readonly string DataDir;
    readonly Host host;
    readonly TempDir ownDataDir;

    /// <summary>
    /// Resets the engine and the game's statics, then starts a Host on scene with --data (a new
    /// temp folder, deleted at Dispose, unless dataDir is given: a second run on the same save
    /// data), --seed 1 and any extra options (e.g. "--language", "English").
    /// </summary>
    public Harness(string scene = "Logo", string dataDir = null, params string[] options)
        : this(scene, dataDir, null, options)
    {
    }

    /// <summary>As above, with GameParam (read afresh from its file) changed by param before the scene is built.</summary>
    public Harness(string scene, string dataDir, Action<GameParam> param, params string[] options)
    {
        Engine.Reset();
        ResetGameStatics();
        if (param != null) param(GameParam.Entity);
        if (dataDir == null) ownDataDir = new TempDir();
        DataDir = dataDir ?? ownDataDir.Path;
        Engine.Output = line => Lines.Add(line);
        var args = new List<string> { "--scene", scene, "--data", DataDir, "--seed", "1" };
        args.AddRange(options);
        host = new Host(args.ToArray());
        host.Start();
    }

    /// <summary>Runs the commands; returns the lines they printed.</summary>
    public List<string> Run(params string[] commands)
    {
        int from = Lines.Count;
        foreach (string c in commands) host.Run(c);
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
    /// once): Common's setup flag, GlobalData, the plain singletons (SaveSystem, Purchaser), which
    /// hold the save data read from the previous run's folder, and the loaded data assets
    /// (GameParam ...), which a test may have changed. A new run starts them afresh.
    /// </summary>
    static void ResetGameStatics()
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        typeof(Common).GetField("isSetup", flags).SetValue(null, false);
        foreach (Type t in typeof(Common).Assembly.GetTypes())
        {
            Type b = t.BaseType;
            if (b == null || !b.IsGenericType) continue;
            if (b.GetGenericTypeDefinition() == typeof(Singleton<>)) b.GetField("instance", flags).SetValue(null, null);
            if (b.GetGenericTypeDefinition() == typeof(BaseScriptableObject<>)) b.GetField("entity", flags).SetValue(null, null);
        }
        GlobalData.Pause = false;
        GlobalData.ReadyEveryPlay = false;
        GlobalData.NoInterstitial = false;
        GlobalData.AddBallCount = 0;
        GlobalData.AddBombCount = 0;
        GlobalData.GameSpeed = 1.0f;
        GlobalData.BloodPaintEnable = true;
        GlobalData.CallReviewPopup = false;
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.Output = Console.WriteLine;
        ownDataDir?.Dispose();
    }

    // ---- the game's state, as the tests read it --------------------------------------------

    /// <summary>The save data the running game holds.</summary>
    public static SystemSaveData SaveData { get { return Singleton<SaveSystem>.Instance.GetData(); } }

    /// <summary>A field of o by name (private ones too, on o's type or a base class).</summary>
    public static T Field<T>(object o, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, flags);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    static readonly Type GamePhaseType = typeof(Game).GetNestedType("Phase", BindingFlags.NonPublic);

    /// <summary>The play session's phase (Game's private Phase), e.g. "PHASE_SHOT"; "" without a Game.</summary>
    public static string GamePhase()
    {
        Game game = UnityEngine.Object.FindObjectOfType<Game>();
        return game == null ? "" : Enum.GetName(GamePhaseType, Field<int>(game, "currentPhase"));
    }
}

/// <summary>A temporary folder (not created here) for --data; deleted at Dispose.</summary>
public sealed class TempDir : IDisposable
{
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quavonor-test-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(Path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
