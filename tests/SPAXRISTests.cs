/*
 * Drives SPAXRIS and the GetAge gate through a Conductor, feeding keys, clicks and pad axes
 * between frames and checking both the game's fields and the text it draws. Each test begins with
 * start, which resets the engine, seeds Random and lets the Conductor open the named state;
 * helpers then click apartment tiles, press keys, and wait out the dialog's input delay with ok.
 * screen and dialog turn the top state's GridRenderers into strings that shows searches, so a text
 * is found whether it sits in the room grid or a dialog box. The age-gate tests build on ageGate,
 * which stops each reel on a wanted digit, and answer, which finds the shown question in the quiz
 * resource.
 */
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// SPAXRIS and its age gate GetAge, run by a Conductor as the runner's --state does, with input fed frame by frame.
[Collection("engine")]
public class SPAXRISTests
{
    static Conductor start(string state, bool dave = false)
    {
        Engine.Reset();
        Engine.Init();
        // dave_mode is static, so it is set before the Conductor exists and before the state it
        // opens is created.
        SPAXRIS.SPAXRIS.dave_mode = dave;
        // A fixed seed makes the roommate's random choices repeat from run to run.
        UnityEngine.Random.InitState(1);
        var conductor = new GameObject("Conductor").AddComponent<Conductor>();
        conductor.start_state = state;
        Engine.Frames(2);
        return conductor;
    }

    static void press(KeyCode key) { Host.Command("press " + key); }   // the runner's press: 2 frames down, 2 up
    static void padA() { press(KeyCode.Joystick1Button0); }
    // the dialog takes no answer for its first 0.3 s
    static void ok() { Engine.Frames(20); press(KeyCode.Return); }

    // a tile of the apartment, clicked in window pixels
    static void click(int x, int y)
    {
        // Tiles are 50 pixels, counted from 1, x rightward and y downward from the top; tile (10,
        // 7) is pixel (475, 345).
        Input.mousePosition = new Vector3(50 * x - 25, 695 - 50 * y, 0);
        // Two frames down and two up, so the game sees a press and a release.
        Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2);
    }

    // the text grids of the top state, as shown
    static string screen(Conductor c)
    {
        var s = new StringBuilder();
        foreach (var grid in c.top().state_object.GetComponentsInChildren<GridRenderer>())
            for (int y = 0; y < grid.map_height; y++)
            {
                // Only the first layer of shown is read; codes outside printable ASCII become
                // spaces, so box lines never reach a Contains match.
                for (int x = 0; x < grid.map_width; x++) { int ch = grid.shown[x, y, 0]; s.Append(ch >= 32 && ch < 127 ? (char)ch : ' '); }
                s.Append('\n');
            }
        return s.ToString();
    }
    // the words in the open dialog box (between its ║ sides), its lines joined
    static string dialog(Conductor c)
    {
        var words = new StringBuilder();
        foreach (var grid in c.top().state_object.GetComponentsInChildren<GridRenderer>())
            for (int y = 0; y < grid.map_height; y++)
            {
                int x = 0;
                while (x < grid.map_width && grid.shown[x, y, 0] != 186) x++;
                // Cells up to the next side are copied as they are, so the box's inner text stays
                // in reading order.
                for (x++; x < grid.map_width && grid.shown[x, y, 0] != 186; x++) words.Append((char)grid.shown[x, y, 0]);
                words.Append(' ');
            }
        // Splitting and rejoining collapses runs of spaces, so a sentence wrapped over several box
        // lines matches as one string.
        return string.Join(" ", words.ToString().Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
    }
    static bool shows(Conductor c, string text) { return screen(c).Contains(text) || dialog(c).Contains(text); }

    static SPAXRIS.SPAXRIS game { get { return SPAXRIS.SPAXRIS.instance; } }

    [Fact]
    public void todd_mode_walks_to_an_object_picks_an_outcome_and_the_roommate_answers()
    {
        var c = start("SPAXRIS.SPAXRIS");
        Assert.Equal(SPAXRIS.SPAXRIS.TITLE, game.move_state);
        click(10, 7);
        Assert.True(shows(c, "Your roommate Todd is a law student."));
        ok();

        // With no arrow pressed, the first ok takes the first offered outcome, the volume one.
        click(5, 1); // the television
        Assert.Equal(SPAXRIS.SPAXRIS.YOU_ACTING, game.move_state);
        Engine.Frames(150);
        Assert.Equal(new Vector2(2, 2), game.you_position);
        Assert.True(shows(c, "What do you want to do here?"));
        Assert.True(shows(c, "Turn the volume all the way up"));
        ok();
        Assert.True(shows(c, "The television roars."));
        Assert.Equal(25, game.state["annoyance"]);
        Assert.Equal(34, game.clock_time);
        Assert.True(shows(c, "Todd's annoyance:"));
        Assert.True(shows(c, " 25%"));

        Vector2 was = game.roommate_position;
        // Closing the outcome hands the turn to the roommate; 400 frames let his move finish, and
        // the clock goes from 34 to 35.
        ok();
        Assert.Equal(SPAXRIS.SPAXRIS.ROOMMATE_MOVE, game.move_state);
        Engine.Frames(400);
        Assert.Equal(SPAXRIS.SPAXRIS.YOU_MOVE, game.move_state);
        Assert.NotEqual(was, game.roommate_position);
        Assert.Equal(35, game.clock_time);

        // the pad: the d-pad steps the selection from object to object, A walks there
        ok();
        Engine.Frames(2);
        Vect2i from = game.selected_tile;
        // The axis is held one frame and then zeroed, so the selection steps once.
        Input.SetAxis("Joy1 DPad X", 1); Engine.Frames(1); Input.SetAxis("Joy1 DPad X", 0); Engine.Frames(1);
        Assert.NotEqual(from, game.selected_tile);
        padA();
        Assert.Equal(SPAXRIS.SPAXRIS.YOU_ACTING, game.move_state);
    }

    [Fact]
    public void every_fitting_roommate_reaction_can_come_first()
    {
        // Todd eats: a cold pizza always fits, the missing eggs only once they are taken
        var firsts = new System.Collections.Generic.HashSet<int>();
        for (int seed = 0; seed < 20; seed++)
        {
            start("SPAXRIS.SPAXRIS");
            // start seeds with 1, so each pass reseeds with its own number to vary the pick among
            // fitting reactions.
            UnityEngine.Random.InitState(seed);
            // With tookeggs set both reactions fit; the two show up as suspicion 0 and 20, and the
            // set must hold exactly those.
            game.state["tookeggs"] = 1;
            game.fireEvent("roommateEatingFood", true);
            firsts.Add(game.state["suspicion"]);
        }
        Assert.Equal(new[] { 0, 20 }, firsts.OrderBy(x => x).ToArray());
    }

    [Theory]
    [InlineData("suspicion", 100, "He calls animal control.")]
    [InlineData("annoyance", 100, "He packs his things and moves out.")]
    [InlineData("clock", 80, "The day is over and Todd is still here.")]
    [InlineData("eggending", 1, "the eggs in the pipes hatch.")]
    public void the_game_ends_and_hands_back_one(string what, int value, string text)
    {
        var c = start("GetAge.GetAge");
        // SPAXRIS is pushed above GetAge so its ending has a state to return to.
        c.pushState(new SPAXRIS.SPAXRIS());
        Engine.Frames(2);
        click(10, 7);
        ok();
        // Cleared first, so the later check proves the ending set it.
        PermaState.found_demons = false;
        if (what == "clock") game.clock_time = value;
        else game.state[what] = value;
        if (what == "eggending") game.state["annoyance"] = 100;
        Engine.Frames(2);
        Assert.True(shows(c, text));
        Assert.True(PermaState.found_demons);
        Assert.Contains(Conductor.eg.entities, e => e is AwardItem a && a.item == 5);

        ok();
        Engine.Frames(40);
        Assert.IsType<GetAge.GetAge>(c.top());
        // After the ending closes, GetAge is on top again and has received 1 from its child.
        Assert.Equal(1, c.top().child_return_value);
    }

    [Fact]
    public void dave_mode_starts_at_once_dave_teleports_and_the_ending_awards_a_word()
    {
        var c = start("SPAXRIS.SPAXRIS", true);
        // In dave mode there is no title object; the intro dialog shows at once.
        Assert.Null(game.title);
        Assert.True(shows(c, "Your roommate Dave is back"));
        ok();
        click(9, 9); // the kombucha brewing kit
        Engine.Frames(250);
        Assert.True(shows(c, "Add sugar to the kombucha"));
        ok();
        Assert.Equal(15, game.state["annoyance"]);
        ok();
        Assert.Equal(SPAXRIS.SPAXRIS.ROOMMATE_MOVE, game.move_state);
        var places = new System.Collections.Generic.HashSet<Vector2> { game.roommate_position };
        bool noise = false;
        // Positions and the noise flag are sampled every frame; two positions in all mean Dave
        // goes from one spot to another with no steps in between, and a single noisy frame is
        // enough.
        for (int i = 0; i < 100; i++) { Engine.Frame(); places.Add(game.roommate_position); noise |= Conductor.digitalnoise.enabled; }
        Assert.Equal(SPAXRIS.SPAXRIS.YOU_MOVE, game.move_state);
        Assert.Equal(2, places.Count);
        Assert.True(noise);

        ok();
        game.state["annoyance"] = 100;
        Engine.Frames(2);
        Assert.True(shows(c, "Dave vanishes in a burst of static."));
        Assert.Contains(Conductor.eg.entities, e => e is AwardItem a && a.item == 157 && a.kind == 1);
    }

    [Fact]
    public void the_handheld_pushes_souls_and_the_game_goes_on_when_it_returns()
    {
        var c = start("SPAXRIS.SPAXRIS");
        click(10, 7);
        ok();
        click(3, 11); // your computer
        Engine.Frames(150);
        Assert.True(shows(c, "Play on your old handheld"));
        ok();
        Engine.Frames(40);
        Assert.IsType<Souls.Souls>(c.top());

        // Popping here stands in for the handheld game ending itself.
        c.popTransition(); // as Souls does when the dude dies
        Engine.Frames(80);
        Assert.Same(game, c.top());
        Assert.True(shows(c, "You put the handheld away."));
        Assert.Equal(SPAXRIS.SPAXRIS.ROOMMATE_MOVE, game.move_state);
    }

    [Fact]
    public void requirements_and_outcomes_parse_every_operator()
    {
        start("SPAXRIS.SPAXRIS");
        var s = game.state;
        foreach (var (text, value, expected) in new[] {
            ("x<=2", 2, true), ("x<=2", 3, false), ("x>=2", 2, true), ("x>=2", 1, false),
            ("x!=2", 3, true), ("x!=2", 2, false), ("x<2", 1, true), ("x<2", 2, false),
            ("x>2", 3, true), ("x>2", 2, false), ("x=2", 2, true), ("x=2", 1, false),
            ("x", 1, true), ("x", 0, false), ("!x", 0, true), ("!x", 1, false) })
        {
            s["x"] = value;
            // The message names the text and x, so a failing row can be told apart from the
            // others.
            Assert.True(expected == SPAXRIS.EventRequirement.newFromString(text).test(), text + " with x=" + value);
        }
        foreach (var (text, expected) in new[] { ("y+5", 15), ("y-5", 5), ("y=7", 7), ("y=true", 1), ("y=false", 0) })
        {
            var outcome = SPAXRIS.EventOutcome.newFromString(text);
            // Before the first row the test has never written y, and each row resets it to 0, so
            // this holds on every pass.
            Assert.Equal(0, s["y"]);
            s["y"] = 10;
            // Each outcome runs on y = 10: "y+5" gives 15, "y-5" gives 5, and the "=" forms write
            // 7, 1 or 0.
            outcome.run();
            Assert.Equal(expected, s["y"]);
            s["y"] = 0;
        }
        // An operator outside the parsed set makes newFromString throw.
        Assert.Throws<System.Exception>(() => SPAXRIS.EventOutcome.newFromString("y*2"));
    }

    // GetAge: the reels stop on the digits wanted, each with a pad button, as soon as it shows
    static Conductor ageGate(int hundreds, int tens, int ones)
    {
        var c = start("GetAge.GetAge");
        Assert.True(shows(c, "SPAXRIS contains elements which may be"));
        Engine.Frames(20);
        padA();
        Engine.Frames(62);
        // Reels are the sprites named "digits_…", taken in hierarchy order as hundreds, tens,
        // ones.
        var reels = c.top().state_object.GetComponentsInChildren<SpriteRenderer>().Where(r => r.sprite != null && r.sprite.name.StartsWith("digits_")).ToArray();
        int reel = 0;
        foreach (int digit in new[] { hundreds, tens, ones })
        {
            string was = reels[reel].sprite.name;
            // The digit has to newly appear, so a reel already resting on it when the loop starts
            // is not stopped at once.
            while (!(reels[reel].sprite.name == "digits_" + digit && was != reels[reel].sprite.name)) { was = reels[reel].sprite.name; Engine.Frame(); }
            // The pad button is held for a single frame, stopping only the current reel.
            Input.SetKey(KeyCode.Joystick1Button0, true); Engine.Frame(); Input.SetKey(KeyCode.Joystick1Button0, false); Engine.Frame();
            reel++;
        }
        Engine.Frames(80);
        return c;
    }

    [Theory]
    [InlineData(1, 1, 1, "Jackpot! Maximum gems increased to 50!")]
    [InlineData(0, 1, 2, "SPAXRIS can only be played by adults")]
    [InlineData(0, 9, 0, "You're not 90! Nobody that old plays")]
    public void the_age_gate_turns_away_a_jackpot_the_young_and_the_old(int a, int b, int d, string text)
    {
        // Starting from 30 makes the jackpot's raise to 50 visible and proves the other results
        // leave it alone.
        PermaState.max_gems = 30;
        var c = ageGate(a, b, d);
        Assert.True(shows(c, text));
        Assert.Equal(text.StartsWith("Jackpot") ? 50 : 30, PermaState.max_gems);
        padA();
        Engine.Frames(40);
        // No top state means the Conductor has nothing left to run.
        Assert.Null(c.top());
    }

    // answers the question on the screen, rightly or not
    static void answer(Conductor c, bool rightly)
    {
        Engine.Frames(20);
        var quiz = (ArrayList)MiniJSON.jsonDecode(Resources.Load<TextAsset>("AgeQuiz/agequiz").text);
        // Screen lines are trimmed and joined so a question wrapped over lines matches its quiz
        // text; one pass of Replace removes the double spaces left behind.
        string shown = string.Join(" ", screen(c).Split('\n').Select(l => l.Trim())).Replace("  ", " ");
        var q = quiz.Cast<Hashtable>().First(h => shown.Contains((string)h["question"]));
        // The answer letter becomes an index: "C" gives 2, so two Down presses from the first
        // choice.
        int correct = ((string)q["correctAnswer"])[0] - 'A';
        // A wrong answer moves one past the right one, wrapping over four choices: for "D" that is
        // 0 presses, choice A.
        for (int i = 0; i < (rightly ? correct : (correct + 1) % 4); i++) press(KeyCode.DownArrow);
        ok();
        Engine.Frames(20);
    }

    [Fact]
    public void five_right_answers_hand_over_to_spaxris_also_on_a_replay()
    {
        // Played twice; start resets the engine each time, but static state such as PermaState
        // carries over into the second pass.
        for (int play = 0; play < 2; play++)
        {
            var c = ageGate(0, 3, 0);
            Assert.True(shows(c, "To prove that you're really 30"));
            padA();
            Engine.Frames(2);
            answer(c, false);
            Assert.True(shows(c, "Oops! You blew that one."));
            ok();
            for (int i = 0; i < 5; i++)
            {
                Engine.Frames(2);
                answer(c, true);
                Assert.True(shows(c, "Correct."));
                ok();
            }
            Engine.Frames(20);
            Assert.True(shows(c, "prepare to enter the world of SPAXRIS!"));
            ok();
            Engine.Frames(40);
            Assert.IsType<SPAXRIS.SPAXRIS>(c.top());
            // Only SPAXRIS remains, so GetAge is gone from the stack once it hands over.
            Assert.Single(c.states);
        }
    }

    [Fact]
    public void two_wrong_answers_end_the_quiz()
    {
        var c = ageGate(0, 3, 0);
        padA();
        Engine.Frames(2);
        answer(c, false);
        ok();
        Engine.Frames(2);
        // The second miss ends the quiz with no correct answer in between.
        answer(c, false);
        Assert.True(shows(c, "You're a kid!"));
        ok();
        Engine.Frames(40);
        Assert.Null(c.top());
    }
}
