// The host: what Unity's player does for this game, in short. It loads a scene by name (or starts the scene's
// Conductor on a named state), runs frames with input read from a script, and prints what the game shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main applies the options in a fixed order: the seed, data path, --set fields, recorder and
/// chosen file are all set before Host.Start, so the scene's start code already sees them.
/// </summary>
static class Program
{
    const string USAGE = @"usage: Program [SCENE] [--state NAME] [--script FILE] [--frames N] [--seed N] [--data DIR] [--choose FILE]
  SCENE          the scene to load (default: the scene the game starts with)
  --state NAME   start the scene's Conductor on this state (a type name such as Souls.Souls)
  --script FILE  input, one command a line (see README); '-' reads standard input
  --frames N     frames to run after the script (default 60)
  --seed N       seed of UnityEngine.Random
  --data DIR     Application.persistentDataPath (saves go here)
  --set T.F=V    set the public static field F of type T before the start, as the code that reaches a game does (repeatable)
                 (e.g. SPAXRIS.SPAXRIS.dave_mode=true)
  --wav FILE     write what is heard (44100 Hz stereo) to this WAV file at the end
  --mic FILE     a microphone that hears this WAV file (once per device)
  --choose FILE  the file picked when the game opens a file browser";

    static int Main(string[] args)
    {
        string scene = null, script = null;
        int frames = 60;
        var options = new Dictionary<string, string>();
        var sets = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--help" || args[i] == "-h") { Console.WriteLine(USAGE); return 0; }
            // --mic plugs its device at once and stays out of the options, so each repeat adds one
            // more device instead of replacing the last.
            if (args[i] == "--mic" && i + 1 < args.Length) { Microphone.Plug(args[++i]); continue; }
            if (args[i] == "--set" && i + 1 < args.Length) { sets.Add(args[++i]); continue; }
            if (args[i].StartsWith("--"))
            {
                // An option given last with no value prints the usage and exits with 2.
                if (i + 1 >= args.Length) { Console.Error.WriteLine(USAGE); return 2; }
                // A repeated option keeps its last value; unknown option names are stored and
                // never read.
                options[args[i].Substring(2)] = args[++i];
            }
            else scene = args[i];
        }
        if (options.TryGetValue("frames", out var f)) frames = int.Parse(f);
        options.TryGetValue("script", out script);
        if (options.TryGetValue("seed", out var seed)) UnityEngine.Random.InitState(int.Parse(seed));
        // Without --data, saves go to a "program-saves" folder under the system temp folder, which
        // is shared by every run.
        Application.persistentDataPath = options.TryGetValue("data", out var data) ? Path.GetFullPath(data) : Path.Combine(Path.GetTempPath(), "program-saves");
        foreach (var set in sets) Host.Set(set);
        if (options.ContainsKey("wav")) Speakers.Record();
        if (options.TryGetValue("choose", out var chosen)) AdvancedFileBrowser.chosen_file = Path.GetFullPath(chosen);
        Host.Start(scene, options.TryGetValue("state", out var state) ? state : null);
        if (script != null)
        {
            var lines = script == "-" ? Console.In.ReadToEnd().Split('\n') : File.ReadAllLines(script);
            foreach (var line in lines) Host.Command(line);
        }
        // These frames run after the whole script, on top of any frames the script itself let
        // pass.
        Engine.Frames(frames);
        Host.Show();
        // The WAV is written after the last screen is printed, so it holds everything recorded up
        // to the end.
        if (options.TryGetValue("wav", out var wav)) { Speakers.WriteWav(wav); Console.WriteLine("wrote what is heard to " + wav); }
        return 0;
    }
}

// Feeds scripted input to the stand-in and prints the screen as text.
public static class Host
{
    public static string first_scene = "landarel_main_menu";   // LANDAREL starts at its main menu

    // A public static field of the game, set as its caller would set it before pushing it: "Ns.Type.field=value".
    public static void Set(string assignment)
    {
        // eq is the first '=' and dot is the last '.' before it. So
        // "SPAXRIS.SPAXRIS.dave_mode=true" splits into the type "SPAXRIS.SPAXRIS", the field
        // "dave_mode" and the value "true", and a value may itself contain '='.
        int eq = assignment.IndexOf('='), dot = assignment.LastIndexOf('.', eq);
        // An unknown type or field name makes GetType or GetField return null, and the next step
        // then throws.
        var field = typeof(Conductor).Assembly.GetType(assignment.Substring(0, dot)).GetField(assignment.Substring(dot + 1, eq - dot - 1));
        field.SetValue(null, Convert.ChangeType(assignment.Substring(eq + 1), field.FieldType));
    }

    public static void Start(string scene, string state)
    {
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName()); // the game's assembly, whose start methods Init runs
        Engine.Init();
        if (state == null) scene = scene ?? first_scene;   // a state named alone runs on an empty scene with just its Conductor
        if (scene == null && state == null) { Console.WriteLine("no scene is registered"); return; }
        if (scene != null)
        {
            Debug.Log("loading scene " + scene);
            SceneManager.LoadScene(scene);
        }
        // The Conductor is set up after LoadScene so that it can find the scene's own Conductor.
        if (state != null) StartConductor(state);
    }

    // The scene's Conductor starts on the named state, as its inspector value would say; with no Conductor in the
    // scene, one is made. Its Start pushes the state on the first frame.
    static void StartConductor(string state)
    {
        var conductor = UnityEngine.Object.FindObjectOfType<Conductor>();
        if (conductor == null) conductor = new GameObject("Conductor").AddComponent<Conductor>();
        conductor.start_state = state;
    }

    // One script line. Keys and pad buttons stay held until released; 'frames N' lets time pass.
    public static void Command(string line)
    {
        // Anything after '#' is a comment, and words are split on spaces and tabs.
        var w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "frames": Engine.Frames(int.Parse(w[1])); break;
            case "down": Input.SetKey(Key(w[1]), true); break;
            case "up": Input.SetKey(Key(w[1]), false); break;
            // The key is held for two frames and then left released for two more, so the press and
            // the release fall on different frames.
            case "press": Input.SetKey(Key(w[1]), true); Engine.Frames(2); Input.SetKey(Key(w[1]), false); Engine.Frames(2); break;
            // The text is taken from the raw line to keep its spaces: "type hi there" types "hi
            // there". Math.Min keeps a bare "type" from indexing past the end of the line.
            case "type": Input.Type(line.Substring(Math.Min(line.Length, line.IndexOf("type") + 5))); Engine.Frame(); break;
            case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); break;
            case "click": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2); break;
            // "button N down" presses mouse button N; any other third word releases it.
            case "button": Input.SetMouseButton(int.Parse(w[1]), w[2] == "down"); break;
            case "scroll": Input.mouseScrollDelta = new Vector2(0, float.Parse(w[1])); Engine.Frame(); break;
            // The form is "pad N down|up NAME", where N counts from 1.
            case "pad": Input.SetKey(PadButton(int.Parse(w[1]), w[3]), w[2] == "down"); break;
            // The stick axes keep their value until another "stick" line changes them.
            case "stick": Input.SetAxis("Joy" + w[1] + " X", float.Parse(w[2])); Input.SetAxis("Joy" + w[1] + " Y", float.Parse(w[3])); break;
            case "dpad": Input.SetAxis("Joy" + w[1] + " DPad X", float.Parse(w[2])); Input.SetAxis("Joy" + w[1] + " DPad Y", float.Parse(w[3])); break;
            case "screen": Show(); break;
            case "where": var found = GameObject.Find(w[1]); Console.WriteLine(w[1] + (found == null ? " is not there" : " at " + found.transform.position)); break;
            case "say": Console.WriteLine(line.Substring(Math.Min(line.Length, line.IndexOf("say") + 4))); break;
            case "push": Conductor.instance.pushTransition(w[1]); break; // a state no code in the game pushes (the Sigil Maze), over the running one
            case "clickon": ClickOn(w[1]); break;
            case "mode": SetMode(w[1]); break;
            case "texts": Texts(); break;
            default: Console.WriteLine("script: unknown command " + w[0]); break;
        }
    }

    // A click on the screen point where the main camera shows the named object (e.g. a faerie that moves).
    static void ClickOn(string name)
    {
        var found = GameObject.Find(name);
        if (found == null || Camera.main == null) { Console.WriteLine(name + " is not there"); return; }
        var p = Camera.main.WorldToScreenPoint(found.transform.position);
        Console.WriteLine("click on " + name + " at (" + Mathf.Round(p.x) + ", " + Mathf.Round(p.y) + ")");
        // The point goes through the "click" command, so it gets the same two frames held and two
        // released.
        Command("click " + Mathf.Round(p.x) + " " + Mathf.Round(p.y));
    }

    // LANDAREL: switch the UI mode by name as the game's code does (UIStateMachine.SetState: refused, with the
    // reason flashed, when the mode can't be entered now), then print the mode that is on.
    static void SetMode(string name)
    {
        var modes = UnityEngine.Object.FindObjectOfType<LANDAREL.UIStateMachine>();
        if (modes == null) { Console.WriteLine("no UI modes here"); return; }
        modes.SetState(name);
        Console.WriteLine("UI mode: " + modes.GetCurrentState().mode_name);
    }

    // The UI texts shown now, each with the name of its object.
    static void Texts()
    {
        var all = new List<GameObject>();
        foreach (var root in Engine.RootObjects()) Walk(root, all);
        foreach (var go in all)
        {
            var text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                Console.WriteLine("  " + (go.name == "Text" || go.name == "txt" ? go.transform.parent.name + "/" + go.name : go.name) + ": " + text.text.Replace("\n", "\\n"));
        }
    }

    /// <summary>
    /// The name is matched without regard to case; an unknown name throws.
    /// </summary>
    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
    static readonly string[] pad_buttons = { "A", "B", "X", "Y", "LB", "RB", "Back", "Start" };
    static KeyCode PadButton(int pad, string name)
    {
        int i = Array.FindIndex(pad_buttons, b => b.Equals(name, StringComparison.OrdinalIgnoreCase));
        // Each joystick has 20 button codes. Pad 2 "B" is Joystick1Button0 + 20 + 1, which is
        // Joystick2Button1.
        return KeyCode.Joystick1Button0 + (pad - 1) * 20 + i;
    }

    /// <summary>
    /// Views run in this order on every object. Other files append to the list at load (ShavingView
    /// does).
    /// </summary>
    public static readonly List<Func<GameObject, IEnumerable<string>>> views = new List<Func<GameObject, IEnumerable<string>>> { GridView, TextView };

    // A text grid as it was last rebuilt, glyphs in code page 437; an empty grid gets one line.
    const string cp437 = " \u263A\u263B\u2665\u2666\u2663\u2660\u2022\u25D8\u25CB\u25D9\u2642\u2640\u266A\u266B\u263C\u25BA\u25C4\u2195\u203C\u00B6\u00A7\u25AC\u21A8\u2191\u2193\u2192\u2190\u221F\u2194\u25B2\u25BC"
        + " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u2302"
        + "ÇüéâäàåçêëèïîìÄÅÉæÆôöòûùÿÖÜ¢£¥₧ƒáíóúñÑªº¿⌐¬½¼¡«»░▒▓│┤╡╢╖╕╣║╗╝╜╛┐└┴┬├─┼╞╟╚╔╩╦╠═╬╧╨╤╥╙╘╒╓╫╪┘┌█▄▌▐▀αßΓπΣσµτΦΘΩδ∞φε∩≡±≥≤⌠⌡÷≈°∙·√ⁿ²■ ";
    static IEnumerable<string> GridView(GameObject go)
    {
        var grid = go.GetComponent<GridRenderer>();
        if (grid == null || !grid.enabled || grid.shown == null) yield break;
        var rows = new List<string>();
        for (int y = 0; y < grid.map_height; y++)
        {
            var row = new char[grid.map_width];
            // writeChar stores c - printable_offset, so adding the offset back gives the character
            // code. With offset 32, 'A' is stored as 33 and read back as 65. The double modulo
            // keeps negative cells in 0..255, so -1 maps to 255.
            for (int x = 0; x < grid.map_width; x++) row[x] = cp437[((grid.shown[x, y, 0] + grid.printable_offset) % 256 + 256) % 256];
            rows.Add(new string(row).TrimEnd());
        }
        while (rows.Count > 0 && rows[rows.Count - 1] == "") rows.RemoveAt(rows.Count - 1);
        // The header is printed even when every row is blank.
        yield return "grid " + go.name + " (" + grid.map_width + "x" + grid.map_height + ")" + (rows.Count == 0 ? ": empty" : ":");
        foreach (var row in rows) yield return "|" + row;
    }

    static IEnumerable<string> TextView(GameObject go)
    {
        var text = go.GetComponent<UnityEngine.UI.Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            yield return "text \"" + text.text.Replace("\n", "\\n") + "\" at " + text.transform.localPosition;
    }

    // What the game shows: each active object's view (grids, texts), then the visible sprites by name and place.
    public static void Show()
    {
        Console.WriteLine("=== screen at frame " + Time.frameCount + " (" + SceneManager.GetActiveScene().name + ") ===");
        var all = new List<GameObject>();
        foreach (var root in Engine.RootObjects()) Walk(root, all);
        foreach (var go in all)
            foreach (var view in views)
                foreach (var line in view(go)) Console.WriteLine(line);
        // Sprites are sorted by name (ordinal), so the output does not depend on the hierarchy
        // order.
        foreach (var go in all.OrderBy(g => g.name, StringComparer.Ordinal))
        {
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr != null && sr.enabled && sr.sprite != null)
                Console.WriteLine("sprite " + go.name + " [" + sr.sprite.name + "] at " + go.transform.position + (Mathf.Round(go.transform.eulerAngles.z) % 360 != 0 ? " turned " + Mathf.Round(go.transform.eulerAngles.z) : ""));
        }
    }
    static void Walk(GameObject go, List<GameObject> into)
    {
        // An inactive object is skipped together with all of its children.
        if (!go.activeSelf) return;
        into.Add(go);
        foreach (Transform t in go.transform) Walk(t.gameObject, into);
    }
}
