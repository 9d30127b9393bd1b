// The host: what Unity's player does for this game, in short. It loads a scene by name (or starts the scene's
// Conductor on a named state), runs frames with input read from a script, and prints what the game shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const string USAGE = @"usage: Program [SCENE] [--state NAME] [--script FILE] [--frames N] [--seed N] [--data DIR]
  SCENE          the scene to load (default: the scene the game starts with)
  --state NAME   start the scene's Conductor on this state (a type name such as Souls.Souls)
  --script FILE  input, one command a line (see README); '-' reads standard input
  --frames N     frames to run after the script (default 60)
  --seed N       seed of UnityEngine.Random
  --data DIR     Application.persistentDataPath (saves go here)";

    static int Main(string[] args)
    {
        string scene = null, script = null;
        int frames = 60;
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--help" || args[i] == "-h") { Console.WriteLine(USAGE); return 0; }
            if (args[i].StartsWith("--"))
            {
                if (i + 1 >= args.Length) { Console.Error.WriteLine(USAGE); return 2; }
                options[args[i].Substring(2)] = args[++i];
            }
            else scene = args[i];
        }
        if (options.TryGetValue("frames", out var f)) frames = int.Parse(f);
        options.TryGetValue("script", out script);
        if (options.TryGetValue("seed", out var seed)) UnityEngine.Random.InitState(int.Parse(seed));
        Application.persistentDataPath = options.TryGetValue("data", out var data) ? Path.GetFullPath(data) : Path.Combine(Path.GetTempPath(), "program-saves");
        Host.Start(scene, options.TryGetValue("state", out var state) ? state : null);
        if (script != null)
        {
            var lines = script == "-" ? Console.In.ReadToEnd().Split('\n') : File.ReadAllLines(script);
            foreach (var line in lines) Host.Command(line);
        }
        Engine.Frames(frames);
        Host.Show();
        return 0;
    }
}

// Feeds scripted input to the stand-in and prints the screen as text.
public static class Host
{
    public static string first_scene = "landarel_main_menu";   // LANDAREL starts at its main menu

    public static void Start(string scene, string state)
    {
        Engine.Init();
        scene = scene ?? first_scene;
        if (scene == null) { Console.WriteLine("no scene is registered"); return; }
        Debug.Log("loading scene " + scene);
        SceneManager.LoadScene(scene);
    }

    // One script line. Keys and pad buttons stay held until released; 'frames N' lets time pass.
    public static void Command(string line)
    {
        var w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "frames": Engine.Frames(int.Parse(w[1])); break;
            case "down": Input.SetKey(Key(w[1]), true); break;
            case "up": Input.SetKey(Key(w[1]), false); break;
            case "press": Input.SetKey(Key(w[1]), true); Engine.Frames(2); Input.SetKey(Key(w[1]), false); Engine.Frames(2); break;
            case "type": Input.Type(line.Substring(line.IndexOf("type") + 5)); Engine.Frame(); break;
            case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); break;
            case "click": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2); break;
            case "button": Input.SetMouseButton(int.Parse(w[1]), w[2] == "down"); break;
            case "scroll": Input.mouseScrollDelta = new Vector2(0, float.Parse(w[1])); Engine.Frame(); break;
            case "pad": Input.SetKey(PadButton(int.Parse(w[1]), w[3]), w[2] == "down"); break;
            case "stick": Input.SetAxis("Joy" + w[1] + " X", float.Parse(w[2])); Input.SetAxis("Joy" + w[1] + " Y", float.Parse(w[3])); break;
            case "dpad": Input.SetAxis("Joy" + w[1] + " DPad X", float.Parse(w[2])); Input.SetAxis("Joy" + w[1] + " DPad Y", float.Parse(w[3])); break;
            case "screen": Show(); break;
            case "say": Console.WriteLine(line.Substring(line.IndexOf("say") + 4)); break;
            default: Console.WriteLine("script: unknown command " + w[0]); break;
        }
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
    static readonly string[] pad_buttons = { "A", "B", "X", "Y", "LB", "RB", "Back", "Start" };
    static KeyCode PadButton(int pad, string name)
    {
        int i = Array.FindIndex(pad_buttons, b => b.Equals(name, StringComparison.OrdinalIgnoreCase));
        return KeyCode.Joystick1Button0 + (pad - 1) * 20 + i;
    }

    public static readonly List<Func<GameObject, IEnumerable<string>>> views = new List<Func<GameObject, IEnumerable<string>>>();

    // What the game shows: each active object's view (grids, texts), then the visible sprites by name and place.
    public static void Show()
    {
        Console.WriteLine("=== screen at frame " + Time.frameCount + " (" + SceneManager.GetActiveScene().name + ") ===");
        var all = new List<GameObject>();
        foreach (var root in Engine.RootObjects()) Walk(root, all);
        foreach (var go in all)
            foreach (var view in views)
                foreach (var line in view(go)) Console.WriteLine(line);
        foreach (var go in all)
        {
            var txt = go.GetComponent<UnityEngine.UI.Text>();
            if (txt != null && txt.enabled && !string.IsNullOrEmpty(txt.text))
                Console.WriteLine("text " + go.name + ": " + txt.text.Replace("\n", " / "));
        }
        foreach (var go in all)
        {
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr != null && sr.enabled && sr.sprite != null)
                Console.WriteLine("sprite " + go.name + " [" + sr.sprite.name + "] at " + go.transform.position);
        }
    }
    static void Walk(GameObject go, List<GameObject> into)
    {
        if (!go.activeSelf) return;
        into.Add(go);
        foreach (Transform t in go.transform) Walk(t.gameObject, into);
    }
}
