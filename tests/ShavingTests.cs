/*
 * These tests play the shaving minigame through a Conductor, as the runner would, by sending mouse
 * commands to the Host and advancing engine frames. Start resets the engine and the static state,
 * then begins either the scripted first scene or a chosen round. SkipCutscene has to run before
 * any tool is used. Hold moves the cursor, presses the button and releases it, so a tool acts
 * wherever the cursor sits. Aim casts a ray from a window point to get a texture coordinate on the
 * head, which the helpers then use to read the private heightfields through reflection and the
 * stubble and damage pixel arrays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Shaving as the runner plays it: a Conductor started on Shaving.Shaving, the mouse moved and clicked.
[Collection("engine")]
public class ShavingTests
{
    // the tool buttons on the right (window pixels, y up)
    const int WATER = 210, RAZOR = 310, BRUSH = 410, SCISSORS = 510;
    /// <summary>
    /// The asserts compare against this value to two decimal places.
    /// </summary>
    const float STUBBLE = 0.65f; // the long beard (red 1 in the beard map) shows stubble of this alpha

    /// <summary>
    /// With scene 0 the Conductor starts Shaving from the start_state name. Any other scene leaves
    /// start_state empty, and a Shaving for that round is pushed only after the first frame, so the
    /// Conductor has already started.
    /// </summary>
    static Conductor Start(int scene = 0)
    {
        // Reset comes before Init so that each test starts without the objects and state left by
        // an earlier one.
        Engine.Reset();
        Engine.Init();
        // Persistent data goes to a temp folder, so the file PermaState writes in the last test
        // lands there.
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shaving-tests");
        System.IO.Directory.CreateDirectory(Application.persistentDataPath);
        // The flag is static and outlives a test, and the last test expects it to be false until
        // its final cutscene is skipped.
        PermaState.found_watch = false;
        var c = new GameObject("Conductor").AddComponent<Conductor>();
        c.start_state = scene == 0 ? "Shaving.Shaving" : "";
        Engine.Frame();
        if (scene != 0) c.pushState(new Shaving.Shaving(scene));
        return c;
    }

    // clicks through the cutscene on top until it has faded out
    static void SkipCutscene(Conductor c)
    {
        // Clicks the window centre once every 20 frames until something else is on top. It gives
        // up after 100 clicks, about 2000 frames, and then the caller's next assert fails.
        var cutscene = c.top();
        Assert.IsType<Shaving.Cutscene>(cutscene);
        for (int i = 0; i < 100 && c.top() == cutscene; i++) { Click(640, 360); Engine.Frames(20); }
    }

    static void Click(float x, float y) { Host.Command("click " + x + " " + y); }
    static void Tool(int button) { Click(1200, button); }
    /// <summary>
    /// Two frames after the move let the new position register before the press, and two frames
    /// after the release let the release register.
    /// </summary>
    static void Hold(float x, float y, int frames)
    {
        Host.Command("mouse " + x + " " + y);
        Engine.Frames(2);
        Host.Command("button 0 down");
        Engine.Frames(frames);
        Host.Command("button 0 up");
        Engine.Frames(2);
    }

    static Shaving.Shaving Game { get { return Shaving.Shaving.instance; } }
    static Shaving.Heightfield Layer(string name)
    {
        // Reads a non-public instance field of the running game by name. A misspelled name makes
        // GetField return null, and GetValue then throws.
        return (Shaving.Heightfield)typeof(Shaving.Shaving).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
    }

    // where the cursor's ray meets the head now: the texture coordinate
    static Vector2 Aim(float x, float y)
    {
        RaycastHit hit;
        // The assert makes a ray that misses the head fail here, so no default coordinate is
        // returned.
        Assert.True(Physics.Raycast(Game.camera.ScreenPointToRay(new Vector3(x, y, 0)), out hit));
        return hit.textureCoord;
    }
    /// <summary>
    /// Turns the coordinate into a row-major index into a 512×512 array. For example, uv (0.5,
    /// 0.25) gives row 128 and column 256, so index 128·512 + 256 = 65792.
    /// </summary>
    static int Texel(Vector2 uv) { return Mathf.FloorToInt(uv.y * 512) * 512 + Mathf.FloorToInt(uv.x * 512); }
    static float At(string layer, Vector2 uv) { var f = Layer(layer).texelToFieldpos(uv); return Layer(layer).field[f.x, f.y]; }
    /// <summary>
    /// A nick is any damage pixel whose alpha is above zero.
    /// </summary>
    static int Nicks() { return Game.damage_pixels.Count(p => p.a > 0); }

    static List<string> Texts() { return Object.FindObjectsOfType<UnityEngine.UI.Text>().Select(t => t.text).ToList(); }

    // Frames until a text shows (or the limit); the texts seen on the way are kept in order.
    static bool RunUntil(string text, int limit, List<string> seen = null)
    {
        for (int i = 0; i < limit; i++)
        {
            foreach (var t in Texts())
                if (seen != null && t != "" && (seen.Count == 0 || seen[seen.Count - 1] != t)) seen.Add(t);
            if (Texts().Contains(text)) return true;
            Engine.Frame();
        }
        return false;
    }

    [Fact]
    public void a_razor_pass_clears_lathered_stubble_once_the_scissors_have_cut_the_long_hair()
    {
        var c = Start();
        SkipCutscene(c);
        Assert.Same(Game, c.top());

        Tool(RAZOR);
        Hold(640, 200, 20);
        var chin = Aim(640, 200);
        // Over long hair the razor leaves the stubble at full alpha.
        Assert.Equal(STUBBLE, Game.stubble_pixels[Texel(chin)].a, 2); // the razor stops on long hair
        Assert.Equal(1, At("beard", chin), 2);

        Tool(SCISSORS);
        Hold(640, 200, 20);
        Assert.Equal(0, At("beard", chin));
        Assert.True(GameObject.Find("Hair Clumper").GetComponent<ParticleSystem>().particleCount > 0);
        // Cutting the hair drops the beard field to zero but leaves the stubble.
        Assert.Equal(STUBBLE, Game.stubble_pixels[Texel(chin)].a, 2); // cut short, not shaved

        Tool(BRUSH);
        Hold(640, 200, 60);
        Assert.True(At("cream", chin) > 0.5f);

        Tool(RAZOR);
        Hold(640, 200, 10);
        // After lathering, one razor pass brings the stubble alpha under 0.02 in both the pixel
        // array and the overlay texture.
        Assert.True(Game.stubble_pixels[Texel(chin)].a < 0.02f);
        Assert.True(Game.stubble_overlay.GetPixel(Mathf.FloorToInt(chin.x * 512), Mathf.FloorToInt(chin.y * 512)).a < 0.02f);
        Assert.Equal(0, Nicks()); // lathered: no cuts
        Assert.Equal(STUBBLE, Game.stubble_pixels[Texel(Aim(640, 200) + new Vector2(0.1f, 0))].a, 2); // beside the stroke it stays
    }

    [Fact]
    public void the_tools_change_the_cream_the_beard_and_the_skin_where_they_pass()
    {
        var c = Start();
        SkipCutscene(c);
        Tool(SCISSORS);
        Hold(640, 200, 20);
        var chin = Aim(640, 200);

        // shaving dry nicks the skin, at random places under the blade
        Tool(RAZOR);
        Hold(640, 200, 40);
        // A 40-frame dry pass has to leave more than ten nicks.
        Assert.True(Nicks() > 10, "nicks: " + Nicks());

        // the razor lifts the cream under its blade in one pass
        Tool(BRUSH);
        Hold(640, 200, 60);
        Assert.True(At("cream", chin) > 0.9f);
        Tool(RAZOR);
        Hold(640, 200, 1);
        Assert.True(At("cream", chin) < 0.2f, "cream left under the razor: " + At("cream", chin));

        // water rinses the cream off and wets the skin
        Tool(BRUSH);
        Hold(640, 200, 60);
        Tool(WATER);
        Hold(640, 200, 30);
        var wet = Aim(640, 200);
        Assert.True(At("cream", wet) < 0.05f);
        Assert.True(Game.specular_overlay.GetPixel(Mathf.FloorToInt(wet.x * 512), Mathf.FloorToInt(wet.y * 512)).a > 0.3f);
        Assert.True(GameObject.Find("Waterer").GetComponent<ParticleSystem>().particleCount > 0);
    }

    [Fact]
    public void the_timer_runs_out_and_the_after_cutscene_leads_to_the_next_round()
    {
        var c = Start();
        var seen = new List<string>();
        Assert.True(RunUntil("Honolulu, 1965.", 400, seen));
        SkipCutscene(c);
        // The countdown starts at 59 once the cutscene is gone, and reaching "Time's up!" can take
        // up to 3700 frames.
        Assert.True(RunUntil("59", 120, seen));
        Assert.True(RunUntil("Time's up!", 3700, seen));
        // Seeing "1" shows the countdown ran all the way down instead of jumping to the end.
        Assert.Contains("1", seen);

        // the tools are put away
        var chin = Aim(640, 200);
        Tool(SCISSORS);
        Hold(640, 200, 20);
        // After time is up the scissors leave the beard field at 1.
        Assert.Equal(1, At("beard", chin), 2);

        Assert.True(RunUntil("Looking sharp.", 800, seen));
        Assert.IsType<Shaving.Cutscene>(c.top());
        SkipCutscene(c);
        // Skipping the closing cutscene moves the game on to round 2.
        Assert.Equal(2, Game.scene);
        Assert.True(RunUntil("Washington, 2009.", 400, seen));
    }

    [Fact]
    public void the_bomb_round_has_30_seconds()
    {
        var c = Start(4);
        // Round 4 switches bomb mode on, and skipping its closing cutscene goes to round 6 and
        // turns bomb mode off again.
        Assert.True(Shaving.Shaving.bomb_mode);
        Assert.True(RunUntil("2014. Something is ticking.", 400));
        SkipCutscene(c);
        Assert.NotNull(GameObject.Find("bombFused"));
        Assert.True(RunUntil("29", 60));
        Assert.True(RunUntil("Time's up!", 1900));
        Assert.True(RunUntil("Defused.", 800));
        SkipCutscene(c);
        Assert.Equal(6, Game.scene);
        Assert.False(Shaving.Shaving.bomb_mode);
    }

    [Fact]
    public void after_the_last_round_the_watch_is_awarded_and_shaving_leaves()
    {
        var c = Start(8);
        Assert.True(RunUntil("1959.", 400));
        SkipCutscene(c);
        Assert.True(RunUntil("Right on time.", 4400));
        // The watch is granted only when the closing cutscene is skipped, and then the save file
        // exists.
        Assert.False(PermaState.found_watch);
        SkipCutscene(c);
        Assert.True(PermaState.found_watch);
        Assert.Contains(Conductor.eg.entities, e => e is AwardItem a && a.item == (int)AwardItem.Items.Watch);
        Assert.True(System.IO.File.Exists(PermaState.path()));
        Engine.Frames(5);
        Assert.Null(c.top()); // scene 10 pops itself
    }
}
