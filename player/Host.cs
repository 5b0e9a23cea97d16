// The engine host's part, headless: options, the first scene, the frame loop and the typed
// commands that stand in for the screen, the touch panel and the back key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Host turns the command-line options into engine settings and then runs one typed command at a
/// time. Each command that acts on the game runs at least one frame afterwards, so the game has
/// reacted before the next command is read.
/// </summary>
public class Host
{
    /// <summary>
    /// Wait uses this rate to turn seconds into frames: 0.5 seconds gives 30 frames.
    /// </summary>
    public const int FramesPerSecond = 60;

    /// <summary>
    /// Replaced by --scene, and checked against Scenes.Builders before any scene is registered or
    /// loaded.
    /// </summary>
    readonly string firstScene = "Logo";

    /// <summary>True once `quit` was typed or the game called Application.Quit.</summary>
    public bool HasQuit { get { return quitTyped || Engine.HasQuit; } }
    /// <summary>
    /// Only the quit command sets this; HasQuit also turns true once the engine reports a quit.
    /// </summary>
    bool quitTyped;

    const string Usage =
        "usage: dotnet run --project player -- [--scene NAME] [--data DIR] [--seed N] [--language NAME] [--platform NAME]";

    /// <summary>Parses the options, sets the engine's application settings and registers the scenes.</summary>
    public Host(string[] args)
    {
        string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "playerdata");
        int? seed = null;
        SystemLanguage language = SystemLanguage.Japanese;
        RuntimePlatform platform = RuntimePlatform.Android;
        for (int i = 0; i < args.Length; i++)
        {
            string opt = args[i];
            // Every option takes a value. A trailing "--seed" with nothing after it throws here
            // instead of reading past the end of args.
            if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + opt + "\n" + Usage);
            // Pre-increment consumes the value, so the loop's own i++ moves on to the next option
            // name.
            string val = args[++i];
            switch (opt)
            {
                case "--scene": firstScene = val; break;
                case "--data": dataPath = Path.GetFullPath(val); break;
                // A non-numeric seed throws FormatException, which Program catches along with
                // ArgumentException and reports with exit code 2.
                case "--seed": seed = int.Parse(val, CultureInfo.InvariantCulture); break;
                case "--language": language = Parse<SystemLanguage>(opt, val); break;
                case "--platform": platform = Parse<RuntimePlatform>(opt, val); break;
                default: throw new ArgumentException("unknown option " + opt + "\n" + Usage);
            }
        }
        // Dictionary keys compare case-sensitively, so "--scene logo" is rejected while "--scene
        // Logo" is accepted.
        if (!Scenes.Builders.ContainsKey(firstScene))
            throw new ArgumentException("unknown scene " + firstScene + " (scenes: " + string.Join(", ", Scenes.Builders.Keys) + ")");

        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Application.temporaryCachePath = Path.Combine(dataPath, "cache");
        Directory.CreateDirectory(Application.temporaryCachePath);
        Application.systemLanguage = language;
        Application.platform = platform;
        // Without --seed, Random keeps whatever state the engine starts with.
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);

        // Copies every Builders entry into SceneManager, so that Start can load firstScene by
        // name.
        Scenes.Register();
    }

    static T Parse<T>(string opt, string val) where T : struct
    {
        T result;
        // Enum.TryParse also accepts numeric strings such as "3", even for undefined values. The
        // int.TryParse test rejects those, so only names pass; case is ignored, so "english"
        // parses.
        if (!Enum.TryParse(val, true, out result) || int.TryParse(val, out _))
            throw new ArgumentException("unknown " + opt + " " + val + " (one of: " + string.Join(", ", Enum.GetNames(typeof(T))) + ")");
        return result;
    }

    /// <summary>Loads the first scene, as the engine does at launch.</summary>
    public void Start()
    {
        // Additive mode adds the scene to those already loaded instead of replacing them.
        SceneManager.LoadScene(firstScene, LoadSceneMode.Additive);
    }

    /// <summary>Runs one typed command; nothing once the player has quit.</summary>
    public void Run(string command)
    {
        // Once quit, every later command is ignored without being echoed.
        if (HasQuit) return;
        string line = command.Trim();
        // Blank lines and lines starting with # are skipped before the echo, so they print
        // nothing.
        if (line.Length == 0 || line.StartsWith("#")) return;
        Engine.Print("> " + line);
        // A null separator array splits on whitespace, into at most two parts. "slide Volume 0.5"
        // gives the verb "slide" and the rest "Volume 0.5". The line is non-empty after Trim, so
        // parts[0] always exists.
        string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string verb = parts[0].ToLowerInvariant();
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (verb)
            {
                case "wait": Wait(Number(rest)); break;
                case "click": Click(Unquote(rest)); break;
                case "slide": Slide(rest); break;
                case "gui": GUI.Press(Unquote(rest)); Frames(1); break;
                case "touch": Input.Touch(Point(rest)); Frames(1); break;
                case "drag": Input.Drag(Point(rest)); Frames(1); break;
                case "release": Input.Release(); Frames(1); break;
                case "key":
                    // Both "back" and "escape" press Escape; the match is case-sensitive.
                    if (rest != "back" && rest != "escape") { Engine.Print("unknown key: " + rest + " (keys: back)"); break; }
                    Input.PressKey(KeyCode.Escape); Frames(1); break;
                case "show": Show(); break;
                // No frame runs here; HasQuit turns true, so Program's read loop stops.
                case "quit": quitTyped = true; break;
                default:
                    Engine.Print("unknown command: " + verb + " (commands: wait, click, slide, gui, touch, drag, release, key back, show, quit)");
                    break;
            }
        }
        catch (FormatException)
        {
            Engine.Print("bad arguments: " + line);
        }
        catch (Exception e)
        {
            // The engine logs a script's exception and goes on; so does the player.
            Engine.Print("exception: " + e);
        }
    }

    /// <summary>Runs frames for the given seconds (60 a second), stopping early if the game quits.</summary>
    void Wait(float seconds)
    {
        // Rounds to the nearest frame count with a minimum of one. For example, 0.001 s gives
        // round(0.06) = 0, which becomes 1; a negative time also gives 1.
        Frames(Math.Max(1, (int)Math.Round(seconds * FramesPerSecond)));
    }

    void Frames(int count)
    {
        // Checks Engine.HasQuit before each frame, so a quit raised during a frame ends the wait.
        for (int i = 0; i < count && !Engine.HasQuit; i++) Engine.Frame();
    }

    // ---- click: the event system's part --------------------------------------------------

    /// <summary>Presses the clickable Button, or flips the Toggle, named name (or path A/B).</summary>
    void Click(string name)
    {
        // Buttons are searched before Toggles, and the first one that both matches the name and is
        // clickable wins. Objects with the same name that fail Clickable are passed over.
        Selectable target = UnityEngine.Object.FindObjectsOfType<Button>().Cast<Selectable>()
            .Concat(UnityEngine.Object.FindObjectsOfType<Toggle>())
            .FirstOrDefault(s => Matches(s.gameObject, name) && Clickable(s));
        if (target == null)
        {
            Engine.Print("nothing clickable named " + name);
            return;
        }
        // The Button's onClick listeners are invoked directly; a Toggle's isOn is simply inverted.
        if (target is Button b) b.onClick.Invoke();
        else if (target is Toggle t) t.isOn = !t.isOn;
        Frames(1);
    }

    /// <summary>Sets the value of the active, interactable Slider named NAME: "NAME VALUE".</summary>
    void Slide(string args)
    {
        // Splitting at the last space lets the name contain spaces. "'Master Volume' 0.5" gives
        // the name Master Volume (after Unquote) and the value 0.5.
        int space = args.LastIndexOf(' ');
        if (space < 0) throw new FormatException();
        string name = Unquote(args.Substring(0, space).Trim());
        float value = Number(args.Substring(space + 1));
        Slider slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => Matches(s.gameObject, name) && Clickable(s));
        if (slider == null)
        {
            Engine.Print("nothing to slide named " + name);
            return;
        }
        slider.value = value;
        Frames(1);
    }

    static bool Matches(GameObject go, string name)
    {
        // A plain name is compared with the object's own name only. A name with a slash matches
        // the whole path or a tail starting at a slash, so "Panel/OK" matches "Canvas/Panel/OK"
        // but not "Canvas/XPanel/OK".
        if (!name.Contains("/")) return go.name == name;
        string path = PathOf(go);
        return path == name || path.EndsWith("/" + name);
    }

    static bool Clickable(Selectable s)
    {
        // The forClick flag true adds the CanvasGroup blocksRaycasts test that Show leaves out.
        return s.gameObject.activeInHierarchy && s.enabled && s.interactable && !Hidden(s.transform, true) && !Covered(s);
    }

    /// <summary>True when an active Image is laid on the selectable as a child (a cover drawn over it takes the press).</summary>
    static bool Covered(Selectable s)
    {
        // Only direct children count. Every Image in the scene is scanned on each call.
        return UnityEngine.Object.FindObjectsOfType<Image>()
            .Any(i => i.transform.parent == s.transform && i.enabled && i.gameObject.activeInHierarchy);
    }

    /// <summary>True when a parent Canvas is disabled (or, for clicks, a CanvasGroup blocks raycasts).</summary>
    static bool Hidden(Transform t, bool forClick)
    {
        for (; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            // Starts at t itself and climbs to the root, so a disabled Canvas anywhere above hides
            // the object.
            if (canvas != null && !canvas.enabled) return true;
            var group = t.GetComponent<CanvasGroup>();
            if (forClick && group != null && !group.blocksRaycasts) return true;
        }
        return false;
    }

    /// <summary>The object's name, or as many of its parents' names as tell it apart from the others shown.</summary>
    static string ShortPath(GameObject go, List<GameObject> shown)
    {
        string path = go.name;
        Transform t = go.transform.parent;
        // Keeps prepending parent names while another shown object's path equals or ends with the
        // current path. Two "Label" objects under "OK" and "Cancel" print as "OK/Label" and
        // "Cancel/Label". The o != go test skips the object's own repeated entries.
        while (t != null && shown.Any(o => o != go && (PathOf(o) == path || PathOf(o).EndsWith("/" + path))))
        {
            path = t.name + "/" + path;
            t = t.parent;
        }
        return path;
    }

    static string PathOf(GameObject go)
    {
        string path = go.name;
        // Builds the full slash-separated path from the root down.
        for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    // ---- show: what the screen holds -------------------------------------------------------

    /// <summary>Prints the loaded scenes, the active texts, images with a sprite, buttons, toggles and sliders.</summary>
    void Show()
    {
        var scenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++) scenes.Add(SceneManager.GetSceneAt(i).name);
        Engine.Print("scenes: " + string.Join(", ", scenes));

        var texts = UnityEngine.Object.FindObjectsOfType<Text>()
            .Where(t => t.enabled && t.gameObject.activeInHierarchy && !Hidden(t.transform, false)).ToList();
        var images = UnityEngine.Object.FindObjectsOfType<Image>()
            .Where(i => i.sprite != null && i.enabled && i.gameObject.activeInHierarchy && !Hidden(i.transform, false)).ToList();
        var buttons = UnityEngine.Object.FindObjectsOfType<Button>()
            .Where(b => b.gameObject.activeInHierarchy && !Hidden(b.transform, false)).ToList();
        var toggles = UnityEngine.Object.FindObjectsOfType<Toggle>()
            .Where(t => t.gameObject.activeInHierarchy && !Hidden(t.transform, false)).ToList();
        var sliders = UnityEngine.Object.FindObjectsOfType<Slider>()
            .Where(s => s.gameObject.activeInHierarchy && !Hidden(s.transform, false)).ToList();
        // One object can appear here several times, for example a Button together with its Image.
        // Paths are lengthened only to tell apart objects that are printed.
        var shown = texts.Select(t => t.gameObject).Concat(images.Select(i => i.gameObject)).Concat(buttons.Select(b => b.gameObject))
            .Concat(toggles.Select(t => t.gameObject)).Concat(sliders.Select(s => s.gameObject)).ToList();
        Func<GameObject, string> label = go => ShortPath(go, shown);

        // Newlines are escaped, so each text prints on one line.
        foreach (var t in texts) Engine.Print("text " + label(t.gameObject) + ": " + t.text.Replace("\n", "\\n"));
        foreach (var i in images) Engine.Print("image " + label(i.gameObject) + ": " + i.sprite.name);
        foreach (var b in buttons)
            Engine.Print("button " + label(b.gameObject) + (!b.enabled ? " (disabled)" : !b.interactable ? " (not interactable)" : Covered(b) ? " (covered)" : ""));
        foreach (var t in toggles)
            Engine.Print("toggle " + label(t.gameObject) + ": " + (t.isOn ? "on" : "off") + (!t.enabled || !t.interactable ? " (not interactable)" : ""));
        foreach (var s in sliders)
            Engine.Print("slider " + label(s.gameObject) + ": " + s.value.ToString(CultureInfo.InvariantCulture) + (!s.enabled || !s.interactable ? " (not interactable)" : ""));
        foreach (var l in GUI.LastPassButtons) Engine.Print("gui " + l);
    }

    // ---- argument helpers ------------------------------------------------------------------

    static float Number(string s)
    {
        // Invariant culture makes "0.5" parse the same on every machine locale. Bad input throws
        // FormatException, which Run reports.
        return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    static Vector2 Point(string s)
    {
        string[] xy = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two numbers are required; "touch 320 568" gives the point (320, 568).
        if (xy.Length != 2) throw new FormatException();
        return new Vector2(Number(xy[0]), Number(xy[1]));
    }

    static string Unquote(string s)
    {
        // Quotes are stripped only when both ends carry the same quote character. A lone quote, or
        // a string that opens with ' and closes with ", is returned as it is.
        if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0]) return s.Substring(1, s.Length - 2);
        return s;
    }
}
