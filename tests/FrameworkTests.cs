/*
 * Runs the States framework frame by frame through Engine: Start resets the engine and the Debug
 * log, seeds Random and puts a Conductor in the scene with an optional first state. The Souls
 * tests play the game only through its LCD, reading which segment renderers are enabled. The stack
 * tests push Rec states that append every lifecycle call to one static log, so the whole order of
 * foreground, background, tick and cleanup can be compared. Fuses, entity groups, MiniJSON and
 * PermaState are then checked on their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using States;
using UnityEngine;
using Xunit;

// The States framework and the Conductor, and the jobs that run under it: Souls, the Geometry and Sigil renderer tests.
[Collection("engine")]
public class FrameworkTests
{
    /// <summary>
    /// An empty name leaves the stack empty, which the stack tests rely on when they count states;
    /// the seed fixes UnityEngine.Random for the run.
    /// </summary>
    static Conductor Start(string state = "", int seed = 1)
    {
        Engine.Reset();
        Debug.lines.Clear();
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        UnityEngine.Random.InitState(seed);
        var c = new GameObject("Conductor").AddComponent<Conductor>();
        c.start_state = state;
        Engine.Frame();
        return c;
    }

    // ---- Souls, read from its LCD ----

    static bool Lit(string segment)
    {
        // A segment is lit when its first object still exists by Unity's null check and its
        // renderer is enabled.
        var go = Souls.Souls.souls.components[segment].game_objects[0];
        return go != null && go.GetComponent<Renderer>().enabled;
    }
    static int Digit(string d)
    {
        // The seven segments read in this order form a bit string looked up in the table: 0010010,
        // only the two right segments, is 1. An unknown pattern gives -1.
        string[] names = { "Top", "Upper left", "Upper right", "Middle", "Lower left", "Lower right", "Bottom" };
        string lit = string.Concat(names.Select(n => Lit(d + "/" + n) ? "1" : "0"));
        string[] digits = { "1110111", "0010010", "1011101", "1011011", "0111010", "1101011", "1101111", "1010010", "1111111", "1111011" };
        return Array.IndexOf(digits, lit);
    }
    static int Money() { return Digit("0") * 1000 + Digit("1") * 100 + Digit("2") * 10 + Digit("3"); }
    static bool Snake() { return Enumerable.Range(1, 4).Any(i => Lit("Bird what vomits snakes/Snake " + i)); }
    static int Health() { return Enumerable.Range(1, 12).Count(i => Lit("Health/" + i)); }
    static bool RunUntil(Func<bool> done, int max_frames)
    {
        // done is checked before each frame, so nothing ticks when it already holds, and once more
        // after the last frame.
        for (int i = 0; i < max_frames; i++) { if (done()) return true; Engine.Frame(); }
        return done();
    }
    static void Press(KeyCode k) { Input.SetKey(k, true); Engine.Frames(2); Input.SetKey(k, false); }

    [Fact]
    public void souls_stab_on_the_close_bird_lands_and_pays()
    {
        Start("Souls.Souls");
        Assert.Equal(0, Money());
        Input.SetKey(KeyCode.RightArrow, true);
        // Walk right until the bird is close with no snake out, then stab; it pays 3 and both bird
        // positions go dark.
        Assert.True(RunUntil(() => Lit("Bird what vomits snakes/Close") && !Snake(), 3000));
        Press(KeyCode.Space);
        Engine.Frames(30);
        Assert.True(Lit("Sword/Right"));
        Assert.True(RunUntil(() => Money() > 0, 120));
        Assert.Equal(3, Money());
        Assert.False(Lit("Bird what vomits snakes/Close") || Lit("Bird what vomits snakes/Far"));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void souls_shield_toward_the_bird_blocks_its_snake(bool shield)
    {
        Start("Souls.Souls");
        Input.SetKey(KeyCode.RightArrow, shield);
        Assert.True(RunUntil(() => Lit("Bird what vomits snakes/Snake 1"), 3000));
        Assert.True(RunUntil(() => !Snake(), 600));
        Engine.Frames(2);
        // After every snake segment has gone dark, health is 12 with the shield held toward the
        // bird and 11 without.
        Assert.Equal(shield ? 12 : 11, Health());
        Engine.Frames(40);
        Assert.Equal(shield, Lit("Shield/Right"));
    }

    class Parent : State
    {
        /// <summary>
        /// Counts foreground calls: once on push and once when Souls pops back to it, hence 2.
        /// </summary>
        public int woken;
        public override void setForeground() { base.setForeground(); woken++; }
    }

    [Fact]
    public void souls_death_pops_back_to_the_state_under_it_after_5_seconds()
    {
        var c = Start("", 3);
        var parent = new Parent();
        c.pushState(parent);
        c.pushTransition("Souls.Souls", false);
        Engine.Frames(Conductor.TRANSITION_TICKS + 1);
        var souls = Assert.IsType<Souls.Souls>(c.top());
        var lcd = souls.components["Dude/Neutral"].game_objects[0];
        // Up to ten minutes of frames for the dude to die; Souls stays on top for five seconds,
        // then the pop's fade runs, the parent reads -1 as no value was set, and the LCD object is
        // destroyed.
        Assert.True(RunUntil(() => Lit("Dude/Dead"), 60 * 600));
        Engine.Frames(60 * 5 - 10);
        Assert.Same(souls, c.top());
        Engine.Frames(10 + Conductor.TRANSITION_TICKS + 1);
        Assert.Same(parent, c.top());
        Assert.Equal(2, parent.woken);
        Assert.Equal(-1, parent.child_return_value);
        Assert.True(lcd == null);
    }

    // ---- the test states ----

    [Fact]
    public void geometry_test_logs_line_and_polygon_results()
    {
        Start("Geometry.GeometryTest");
        // Finds the first logged line with this value; the contains results start seven lines
        // after it.
        int i = Debug.lines.IndexOf("0.33333334,0");
        Assert.True(i > 0);
        // after flipChirality: contains (0,0), (0,-2), (.2,-.5), (.9,0), (0,.9), (.5,.9); then the four intersections
        Assert.Equal(new[] { "True", "False", "True", "True", "True", "False", "0.2,-0.8", "0,0.1", "0.2,-1", "-0.5,0.1" }, Debug.lines.Skip(i + 7).Take(10));
    }

    [Fact]
    public void sigil_renderer_logs_and_draws_the_outline_of_the_sprite()
    {
        var c = Start("SigilRenderer.SigilRenderer");
        var outline = Debug.lines.Single(l => l.Contains("f,"));
        Assert.All(outline.Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(f => f.Trim() != ""), f => Assert.EndsWith("f", f.Trim()));
        var g = ((SigilRenderer.Track)((SigilRenderer.SigilRenderer)c.top()).eg.entities[0]).g;
        Assert.NotEmpty(g.polygons);
        Debug.drawn_lines.Clear();
        Engine.Frame();
        // One drawn line per polygon vertex, that is one per edge with the closing edge included.
        Assert.Equal(g.polygons.Sum(p => p.vertices.Count), Debug.drawn_lines.Count);
        var sprite = c.top().state_object.GetComponentsInChildren<SpriteRenderer>().Single();
        Assert.Equal("moonunit", sprite.sprite.name);
    }

    // ---- the Conductor's stack ----

    class Rec : State
    {
        /// <summary>
        /// Static so all Rec instances write one ordered log; tests clear it first.
        /// </summary>
        public static List<string> log = new List<string>();
        public string n;
        public Rec() : this("R") { }
        public Rec(string n) { this.n = n; }
        /// <summary>
        /// Fuses advance only here, so a state's fuses wait on frames where it does not tick.
        /// </summary>
        public override void tick() { base.tick(); log.Add(n + ".tick"); fuses.tick(); }
        public override void setForeground() { base.setForeground(); log.Add(n + ".fg"); }
        public override void setBackground() { base.setBackground(); log.Add(n + ".bg"); }
        public override void cleanup() { base.cleanup(); log.Add(n + ".cleanup"); }
    }

    [Fact]
    public void push_pop_replace_wake_the_right_states_and_hand_back_return_values()
    {
        var c = Start();
        Rec.log.Clear();
        Rec a = new Rec("A"), b = new Rec("B"), d = new Rec("D");
        c.pushState(a);
        c.pushState(b, "Named");
        Assert.Equal("Named", b.state_object.name);
        Assert.False(a.state_object.activeSelf);
        Engine.Frame();
        c.setReturnValue(7);
        c.popState();
        Assert.Equal(7, a.child_return_value);
        Assert.True(a.state_object.activeSelf);
        c.pushState(new Rec("C"));
        c.replaceTopState(d);
        Engine.Frame();
        c.popState();
        Assert.Equal(-1, a.child_return_value);
        // Push A: A.fg. Push B: A.bg, B.fg. Frame: B.tick. Pop: B.bg, B.cleanup, A.fg. Push C then
        // replace with D: A.bg, C.fg, C.bg, C.cleanup, D.fg, with A left asleep. Frame and pop:
        // D.tick, D.bg, D.cleanup, A.fg; D set no return value, so A reads -1.
        Assert.Equal(new[] { "A.fg", "A.bg", "B.fg", "B.tick", "B.bg", "B.cleanup", "A.fg", "A.bg", "C.fg", "C.bg", "C.cleanup", "D.fg", "D.tick", "D.bg", "D.cleanup", "A.fg" }, Rec.log);
        Engine.Frame();
        // B's object is gone only after a further frame.
        Assert.True(b.state_object == null);
    }

    [Fact]
    public void the_top_state_ticks_60_times_a_second_unless_paused()
    {
        var c = Start();
        var a = new Rec("A");
        c.pushState(a);
        Engine.Frames(60);
        // time counts ticks, one per frame, and paused frames add none.
        Assert.Equal(60, a.time);
        c.paused = true;
        Engine.Frames(10);
        Assert.Equal(60, a.time);
    }

    [Fact]
    public void transitions_build_states_by_name_after_the_fade_and_ignore_repeats()
    {
        var c = Start();
        var a = new Rec("A");
        c.pushState(a);
        c.pushTransition(typeof(Rec).AssemblyQualifiedName);
        c.popTransition();
        // The pop asked for during the push's fade is dropped; A does not tick during the fade,
        // and the new Rec arrives on frame TRANSITION_TICKS.
        Engine.Frames(Conductor.TRANSITION_TICKS - 1);
        Assert.Same(a, c.top());
        Assert.Equal(0, a.time);
        Engine.Frame();
        var r = Assert.IsType<Rec>(c.top());
        c.popTransition();
        c.popTransition();
        Engine.Frames(Conductor.TRANSITION_TICKS);
        Assert.Same(a, c.top());
        c.replaceTransition(typeof(Rec).AssemblyQualifiedName);
        Engine.Frames(Conductor.TRANSITION_TICKS);
        Assert.IsType<Rec>(c.top());
        Assert.Single(c.states);
        // An unknown name logs an error and leaves the stack as it was.
        c.pushTransition("No.Such.State");
        Engine.Frames(Conductor.TRANSITION_TICKS);
        Assert.Single(c.states);
        Assert.Contains("error: Conductor: there is no state No.Such.State", Debug.lines);
    }

    // ---- fuses ----

    [Fact]
    public void fuses_count_seconds_in_ticks_repeat_and_keep_a_new_name()
    {
        var fuses = new FuseGroup();
        var fired = new List<string>();
        // Seconds become ticks at 60 a second: 1 fires on tick 60, 0 on the first tick.
        fuses.addFuse(1, me => fired.Add("one"));
        fuses.addFuse(0, me => fired.Add("zero"));
        int count = 0;
        // 0.05 s is 3 ticks; the callback renames the fuse and repeats it while count < 3, so it
        // fires on ticks 3, 6 and 9, then is gone. exists matches only the current name.
        fuses.addFuse(new Fuse(0.05f, me => { fired.Add("rep" + ++count); me.name = "iris in"; me.repeat = count < 3; }, "iris out"));
        fuses.tick();
        Assert.Equal(new[] { "zero" }, fired);
        Assert.True(fuses.exists("iris out"));
        fuses.tick(); fuses.tick();
        Assert.True(fuses.exists("iris in") && !fuses.exists("iris out"));
        for (int i = 3; i < 59; i++) fuses.tick();
        Assert.DoesNotContain("one", fired);
        fuses.tick();
        Assert.Equal(new[] { "zero", "rep1", "rep2", "rep3", "one" }, fired);
        Assert.False(fuses.exists("iris in"));
    }

    [Fact]
    public void a_state_s_fuses_wait_while_another_state_is_pushed_over_it()
    {
        var c = Start();
        var a = new Rec("A");
        c.pushState(a);
        bool fired = false;
        // A zero fuse fires on A's next tick, but B on top keeps A from ticking for 30 frames; it
        // fires on the first frame after the pop.
        a.fuses.addFuse(0, me => fired = true);
        c.pushState(new Rec("B"));
        Engine.Frames(30);
        Assert.False(fired);
        c.popState();
        Engine.Frame();
        Assert.True(fired);
    }

    // ---- entities ----

    class Thing : Entity
    {
        public int ticks;
        public Thing() { game_objects = new[] { new GameObject("thing") }; }
        public override void tick() { ticks++; }
    }

    [Fact]
    public void entity_groups_activate_added_entities_and_drop_removed_ones()
    {
        var c = Start();
        var a = new Rec("A");
        c.pushState(a);
        var eg = new EntityGroup(a);
        Thing t = new Thing(), u = new Thing();
        Assert.Same(t, eg.addEntity(t));
        eg.addEntity(u);
        Assert.Same(eg, t.entity_group);
        Assert.Same(a.state_object.transform, t.game_objects[0].transform.parent);
        // t is removed after one tick; the next eg.tick drops it unticked, so t has 1 tick and u
        // 2, and t's object is destroyed by the end of the next frame.
        eg.tick();
        t.remove();
        eg.tick();
        Assert.Equal(new Entity[] { u }, eg.entities);
        Assert.Equal(1, t.ticks);
        Assert.Equal(2, u.ticks);
        Engine.Frame();
        Assert.True(t.game_objects[0] == null);
        Assert.False(u.game_objects[0] == null);
    }

    // ---- data ----

    [Fact]
    public void minijson_decodes_objects_arrays_and_numbers_as_floats()
    {
        // Numbers decode as float, unicode escapes are decoded, JSON null is kept as a null value,
        // and an unterminated object throws FormatException.
        var o = (Hashtable)MiniJSON.jsonDecode("{\"a\": [1, -2.5e1, \"x\\n\\u0041\"], \"b\": {\"c\": true, \"d\": null}, \"e\": false}");
        var a = (ArrayList)o["a"];
        Assert.Equal(1f, (float)a[0]);
        Assert.Equal(-25f, (float)a[1]);
        Assert.Equal("x\nA", a[2]);
        Assert.True((bool)((Hashtable)o["b"])["c"]);
        Assert.Null(((Hashtable)o["b"])["d"]);
        Assert.False((bool)o["e"]);
        Assert.Throws<FormatException>(() => MiniJSON.jsonDecode("{\"a\": 1"));
        Assert.Equal(o.Count, ((Hashtable)MiniJSON.jsonDecode(MiniJSON.jsonEncode(o))).Count);
    }

    [Fact]
    public void permastate_saves_to_the_data_folder_and_loads_back()
    {
        // A fresh folder per run; the fields are overwritten after saving, so load has to restore
        // them from permastate.json.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "framework-tests-" + Guid.NewGuid());
        PermaState.found_watch = true;
        PermaState.max_gems = 50;
        PermaState.found_keys = new List<int> { 11 };
        PermaState.chicks_locked[51] = true;
        PermaState.save(true);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "permastate.json")));
        PermaState.found_watch = false;
        PermaState.max_gems = 30;
        PermaState.found_keys = new List<int>();
        PermaState.chicks_locked = new bool[52];
        PermaState.load();
        Assert.True(PermaState.found_watch);
        Assert.Equal(50, PermaState.max_gems);
        Assert.Equal(new[] { 11 }, PermaState.found_keys);
        Assert.True(PermaState.chicks_locked[51]);
    }
}
