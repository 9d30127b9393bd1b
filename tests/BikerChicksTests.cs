using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using BikerChicks;
using Game = BikerChicks.BikerChicks;

/// <summary>
/// The tests in the "engine" collection share the static Engine, PermaState and Application state,
/// and xUnit never runs tests of one collection in parallel.
/// </summary>
[Collection("engine")]
public class BikerChicksTests
{
    static Conductor conductor;
    /// <summary>
    /// The board's y grows downward, so UP is (0,-1).
    /// </summary>
    static readonly Vect2i UP = new Vect2i(0, -1), DOWN = new Vect2i(0, 1), LEFT = new Vect2i(-1, 0), RIGHT = new Vect2i(1, 0);

    // A fresh save and the game pushed on a Conductor, in JOIN.
    static Game start()
    {
        Engine.Reset();
        // Each game gets its own empty save folder, so no file from an earlier test is loaded.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "bikerchicks-" + Guid.NewGuid());
        Directory.CreateDirectory(Application.persistentDataPath);
        // PermaState is static and outlives a test. With chicks_initialized false, the game builds
        // the lock table again on start, as unlocks_locked_picks_and_the_snake checks.
        PermaState.chicks_initialized = false;
        PermaState.chicks_locked = new bool[52];
        PermaState.found_snake = false;
        PermaState.legendary_permalocked = false;
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        // A fixed seed makes the CPU picks and the timer's random moves repeat from run to run.
        UnityEngine.Random.InitState(1);
        conductor = new GameObject("Conductor").AddComponent<Conductor>();
        conductor.start_state = "BikerChicks.BikerChicks";
        // The Conductor needs a few frames to build and push the start state before top() returns
        // it.
        Engine.Frames(3);
        return (Game)conductor.top();
    }

    static void press(KeyCode k) { Host.Command("press " + k); }   // the runner's press: 2 frames down, 2 up
    /// <summary>
    /// The direction is held for 2 frames and released for 2, matching press, so the next call
    /// reads as a new input.
    /// </summary>
    static void dpad(Vect2i dir)
    {
        Input.SetAxis("Joy1 DPad X", dir.x); Input.SetAxis("Joy1 DPad Y", dir.y);
        Engine.Frames(2);
        Input.SetAxis("Joy1 DPad X", 0); Input.SetAxis("Joy1 DPad Y", 0);
        Engine.Frames(2);
    }
    /// <summary>
    /// The axes are set before the button goes down, so the button press is read together with the
    /// direction. Vect2i.zero makes a plain A press.
    /// </summary>
    static void padA(Vect2i dir)
    {
        Input.SetAxis("Joy1 DPad X", dir.x); Input.SetAxis("Joy1 DPad Y", dir.y);
        press(KeyCode.Joystick1Button0);
        Input.SetAxis("Joy1 DPad X", 0); Input.SetAxis("Joy1 DPad Y", 0);
    }

    // The keyboard in seat 0 on Putter, seats 1-3 CPU Cluckers, programming moves.
    static Game playing()
    {
        // The first Space joins the keyboard, the second readies its pick, and Return starts; the
        // empty seats become CPU Cluckers.
        Game g = start();
        press(KeyCode.Space);
        press(KeyCode.Space);
        press(KeyCode.Return);
        Assert.Equal(Game.PLAY, g.state);
        return g;
    }

    // Seat's chick: c at (x,y) facing dir, with exactly these moves to play.
    static T put<T>(Game g, int seat, T c, int x, int y, Vect2i dir, params Vect2i[] moves) where T : Chick
    {
        c.setStart(new Vect2i(x, y), dir, seat);
        c.moves.AddRange(moves);
        // With max_moves equal to the given moves, the turn plays exactly those and no more.
        c.max_moves = moves.Length;
        g.chicks[seat] = c;
        return c;
    }
    static void sitOut(Game g, params int[] seats)
    {
        // Seats that sit out stand apart in row 17 and are already dead, so they neither move nor
        // block anyone.
        foreach (int s in seats) { put(g, s, new Clucker(), 2 + s, 17, RIGHT); g.chicks[s].dead = true; }
    }

    // Plays the programmed moves out; the turn is over when the game is back in PLAY or in FIN.
    static void results(Game g)
    {
        g.initResults();
        // The 400-frame cap makes a results phase that never ends fail the assert instead of
        // hanging the run.
        for (int f = 0; f < 400 && g.state == Game.RESULTS; f++) Engine.Frame();
        Assert.NotEqual(Game.RESULTS, g.state);
    }

    [Fact]
    public void two_seats_program_moves_collide_one_dies_and_the_round_is_scored()
    {
        Game g = start();
        press(KeyCode.Space);                // the keyboard joins seat 0 (Putter)
        padA(Vect2i.zero);                   // pad 1 joins seat 1 (Eensy)
        dpad(RIGHT);                         // pad 1 picks Incrementy
        press(KeyCode.Space);
        padA(Vect2i.zero);
        Assert.True(g.char_select[0].ready && g.char_select[1].ready);
        Assert.Equal("Incrementy", g.char_select[1].classname);
        press(KeyCode.Return);

        Assert.Equal(Game.PLAY, g.state);
        Assert.IsType<Putter>(g.chicks[0]);
        Assert.IsType<Incrementy>(g.chicks[1]);
        Assert.IsType<Clucker>(g.chicks[2]);
        Assert.IsType<Clucker>(g.chicks[3]);
        Assert.Equal("CPU", g.join_text[2, 0].text);
        Assert.Equal(3, g.chicks[1].max_moves);

        // Putter rides right over (10,12), leaving an egg there; Incrementy comes down into it
        g.chicks[0].location = new Vect2i(10, 12);
        g.chicks[1].location = new Vect2i(10, 10);
        g.chicks[2].location = new Vect2i(1, 1);      // the CPUs start in the hay
        g.chicks[3].location = new Vect2i(33, 17);
        // Eight right moves take Putter from (10,12) to (18,12), the location checked after the
        // results.
        for (int i = 0; i < 8; i++) press(KeyCode.RightArrow);
        // Three downs take Incrementy from (10,10) through (10,11) onto Putter's egg at (10,12).
        for (int i = 0; i < 3; i++) padA(DOWN);
        Assert.Equal(new[] { DOWN, DOWN, DOWN }, g.chicks[1].moves);
        // Once every seat has all its moves, the game leaves PLAY by itself.
        for (int f = 0; f < 120 && g.state == Game.PLAY; f++) Engine.Frame();
        Assert.Equal(Game.RESULTS, g.state);
        Assert.Equal("Computing results...", g.join_text[0, 0].text);

        for (int f = 0; f < 400 && g.state != Game.FIN; f++) Engine.Frame();
        Assert.Equal(Game.FIN, g.state);
        Assert.False(g.chicks[0].dead);
        Assert.Equal(new Vect2i(18, 12), g.chicks[0].location);
        Assert.True(g.chicks[1].dead);
        Assert.Equal(new Vect2i(10, 12), g.chicks[1].location);
        // An egg holds its layer's seat + 1, so seat 0 lays 1, and a broken egg is stored negated.
        Assert.Equal(-1, g.eggs[10, 12]);            // Putter's green egg, broken
        Assert.True(g.chicks[2].dead && g.chicks[3].dead);
        Assert.Equal("Putter wins!", g.center_text[0].text);
        // A win with character w unlocks w + 5, so Putter (0) unlocks Lasey (5).
        Assert.Equal(" Lasey unlocked!", g.unlock_text[0].text);
        Assert.False(PermaState.chicks_locked[5]);

        // The flag is set back by hand, so only a load of the saved file can clear it again.
        PermaState.chicks_locked[5] = true;          // the unlock was saved
        PermaState.load();
        Assert.False(PermaState.chicks_locked[5]);
    }

    [Fact]
    public void moves_are_played_in_priority_order()
    {
        Game g = playing();
        // priority 10 moves before priority 1 in each step: B leaves (11,9) and its egg before A arrives
        Chick a = put(g, 0, new Clucker(), 10, 9, RIGHT, RIGHT, RIGHT);
        Chick b = put(g, 1, new Clucker(), 11, 9, DOWN, DOWN, DOWN);
        a.move_priority = 1;
        sitOut(g, 2, 3);
        results(g);
        Assert.True(a.dead);
        Assert.Equal(new Vect2i(11, 9), a.location);
        // -2 is B's egg (seat 1 lays 2), broken by A running into it.
        Assert.Equal(-2, g.eggs[11, 9]);
        Assert.False(b.dead);
        // B makes both moves, from (11,9) down to (11,11).
        Assert.Equal(new Vect2i(11, 11), b.location);
        Assert.Equal(Game.FIN, g.state);
        Assert.Equal("CPU wins!", g.center_text[0].text);

        // the other way round they meet in (11,9) and both die; nobody wins
        g = playing();
        a = put(g, 0, new Clucker(), 10, 9, RIGHT, RIGHT);
        b = put(g, 1, new Clucker(), 11, 9, DOWN, DOWN);
        b.move_priority = 1;
        Chick c = put(g, 2, new Clucker(), 20, 9, DOWN, DOWN);
        sitOut(g, 3);
        results(g);
        Assert.True(a.dead && b.dead);
        Assert.Equal(new Vect2i(11, 9), a.location);
        Assert.False(c.dead);
    }

    [Fact]
    public void walls_eggs_and_chicks_kill()
    {
        Game g = playing();
        Chick hay = put(g, 0, new Clucker(), 2, 9, LEFT, LEFT);
        Chick egg = put(g, 1, new Clucker(), 10, 5, RIGHT, RIGHT);
        g.eggs[11, 5] = 3;                              // a grey egg
        // East and west both head for (21,9).
        Chick east = put(g, 2, new Clucker(), 20, 9, RIGHT, RIGHT);
        Chick west = put(g, 3, new Clucker(), 22, 9, LEFT, LEFT);
        results(g);
        Assert.True(hay.dead && egg.dead && east.dead && west.dead);
        // The grey egg A hit is now stored negated, as broken.
        Assert.Equal(-3, g.eggs[11, 5]);
        Assert.Equal(1, g.eggs[2, 9]);                   // each lays an egg where she was
        Assert.Equal(Game.FIN, g.state);
        Assert.Equal("Nobody wins!", g.center_text[0].text);

        // Selfy rides through her own egg, Bumper through her first egg, Skully through a chick
        g = playing();
        Chick selfy = put(g, 0, new Selfy(), 10, 5, RIGHT, RIGHT, RIGHT);
        // (11,5) holds Selfy's own egg (seat 0 lays 1) and (12,5) another seat's, so she dies on
        // the second.
        g.eggs[11, 5] = 1; g.eggs[12, 5] = 3;
        Chick bumper = put(g, 1, new Bumper(), 10, 12, RIGHT, RIGHT, RIGHT);
        // Bumper meets two eggs of value 1 and survives only the first.
        g.eggs[11, 12] = 1; g.eggs[12, 12] = 1;
        Chick skully = put(g, 2, new Skully(), 20, 9, RIGHT, RIGHT);
        Chick other = put(g, 3, new Clucker(), 22, 9, LEFT, LEFT);
        results(g);
        Assert.False(skully.dead);
        Assert.True(other.dead);
        Assert.True(selfy.dead);
        Assert.Equal(new Vect2i(12, 5), selfy.location);
        Assert.Equal(new Vect2i(12, 12), bumper.location);
        Assert.True(bumper.dead);
    }

    [Fact]
    public void specials_of_each_kind()
    {
        // a blast ahead (played from the moves: zero is the special)
        Game g = playing();
        Chick wiz = put(g, 0, new Wizball(), 10, 9, RIGHT, Vect2i.zero);
        // With priority 1 she moves after the blast in that step.
        Chick hit = put(g, 1, new Clucker(), 13, 9, DOWN, UP);
        hit.move_priority = 1;
        Chick far = put(g, 2, new Clucker(), 20, 5, DOWN, DOWN);
        sitOut(g, 3);
        results(g);
        Assert.True(hit.dead);
        Assert.False(wiz.dead || far.dead);

        // moving herself: Swappy trades places with the nearest living chick
        g = playing();
        Chick swappy = put(g, 0, new Swappy(), 10, 9, RIGHT);
        Chick near = put(g, 1, new Clucker(), 14, 9, LEFT);
        put(g, 2, new Clucker(), 30, 15, LEFT);
        sitOut(g, 3);
        // The special is called directly, without playing a turn.
        swappy.special();
        Assert.Equal(new Vect2i(14, 9), swappy.location);
        Assert.Equal(new Vect2i(10, 9), near.location);

        // the others' moves: Arresty wipes them
        Chick arresty = put(g, 3, new Arresty(), 20, 12, UP, UP);
        near.moves.Add(UP);
        arresty.special();
        Assert.Empty(near.moves);
        // Arresty keeps her own move while the others lose theirs.
        Assert.Single(arresty.moves);
        // No specials are left once one is used.
        Assert.Equal(0, arresty.maxSpecials());

        // the eggs: Crashy clears the eggs ahead, also facing out of the map
        g.eggs[3, 9] = 2; g.eggs[4, 9] = 2;
        Chick crashy = put(g, 0, new Crashy(), 5, 9, LEFT);
        crashy.special();
        Assert.Equal(0, g.eggs[3, 9] + g.eggs[4, 9]);
        // From (1,9) facing left the cells ahead lie outside the map, and the call must still
        // return.
        crashy.location = new Vect2i(1, 9);
        crashy.special();

        // the field: Density drops every egg to the floor; a chick buried in the hay is done for
        g = playing();
        Chick density = put(g, 0, new Density(), 10, 9, RIGHT);
        Chick buried = put(g, 1, new Clucker(), 1, 5, RIGHT);
        put(g, 2, new Clucker(), 20, 9, LEFT);
        sitOut(g, 3);
        g.eggs[6, 4] = 3;
        // The call runs on a task with a 2-second limit, so an endless drop fails the test instead
        // of hanging it.
        Assert.True(Task.Run(() => density.special()).Wait(2000));
        Assert.Equal(0, g.eggs[6, 4]);
        // The egg falls from row 4 to row 16 in its column.
        Assert.Equal(3, g.eggs[6, 16]);
        Assert.True(buried.dead);
        Assert.Equal(0, density.maxSpecials());

        // her own death: Kamikazey blows up the chicks around her and wins the tie
        g = playing();
        Chick kami = put(g, 0, new Kamikazey(), 10, 9, RIGHT, RIGHT);
        // next stands beside Kamikazey, and onto rides into her square.
        Chick next = put(g, 1, new Clucker(), 12, 10, DOWN, DOWN);
        Chick onto = put(g, 2, new Clucker(), 12, 9, LEFT, LEFT);
        sitOut(g, 3);
        results(g);
        Assert.True(kami.dead && next.dead && onto.dead);
        Assert.Equal("Putter wins!", g.center_text[0].text);    // the tie goes to her seat, the keyboard's Putter

        // Randy turns into a random chick each turn and keeps her seat's colour
        g = playing();
        put(g, 2, new Randy(), 4, 15, RIGHT);
        // initPlay replaces the Randy with another chick in the same seat.
        g.initPlay();
        Assert.True(g.chicks[2].randy);
        Assert.IsNotType<Randy>(g.chicks[2]);
        Assert.Equal(2, g.chicks[2].color);
        Assert.Equal(new Vect2i(4, 15), g.chicks[2].location);
    }

    [Fact]
    public void the_move_timer_plays_the_turn_for_idle_seats()
    {
        Game g = playing();
        // At 60 ticks a second, 2 seconds is 120 frames. Nothing happens by frame 59, and the turn
        // is over before frame 129.
        g.move_timeout = 2m;                            // seconds
        Engine.Frames(59);
        Assert.Equal(Game.PLAY, g.state);
        Assert.Empty(g.chicks[0].moves);
        for (int f = 0; f < 70 && g.state == Game.PLAY; f++) Engine.Frame();
        Assert.Equal(Game.RESULTS, g.state);
        Assert.Equal(8, g.chicks[0].moves.Count);       // the keyboard's Putter got random moves
    }

    [Fact]
    public void unlocks_locked_picks_and_the_snake()
    {
        Game g = start();
        Assert.True(PermaState.chicks_initialized);
        Assert.False(PermaState.chicks_locked[4]);
        Assert.True(PermaState.chicks_locked[5]);
        // Each character takes three entries in characters, 52 in all, the size of chicks_locked.
        Assert.Equal(52, CharSelect.characters.Length / 3);

        press(KeyCode.Space);
        // Down steps the pick 5 ahead, from Putter (0) to Lasey (5).
        press(KeyCode.DownArrow);                   // Lasey: locked, Space is refused
        press(KeyCode.Space);
        Assert.Equal("Lasey", g.char_select[0].classname);
        Assert.False(g.char_select[0].ready);
        press(KeyCode.Return);
        Assert.Equal(Game.JOIN, g.state);
        press(KeyCode.UpArrow);
        press(KeyCode.Space);
        Assert.True(g.char_select[0].ready);

        // a win with character w unlocks w+5, but never Nukey (then w+10), nor a permalocked legendary
        int[] played = { 30, 46, 0 };
        for (int round = 0; round < 3; round++)
        {
            if (round == 1) PermaState.legendary_permalocked = true;
            g.chick_input[0] = Game.KEYBOARD;
            g.char_select[0].setCharacter(played[round]);
            g.initPlay();
            // With the other three seats dead, seat 0 is the winner.
            for (int i = 1; i < 4; i++) g.chicks[i].die();
            g.initFin();
            if (round == 0)
            {
                Assert.True(PermaState.chicks_locked[35]);
                Assert.False(PermaState.chicks_locked[40]);
                Assert.Equal(" Twitchy unlocked!", g.unlock_text[0].text);
            }
            if (round == 1)
            {
                Assert.True(PermaState.chicks_locked[51]);
                Assert.Equal("", g.unlock_text[0].text);
            }
            if (round < 2)
            {
                Assert.False(PermaState.found_snake);
                // Space in FIN goes back to JOIN for the next round.
                press(KeyCode.Space);
                Assert.Equal(Game.JOIN, g.state);
            }
        }
        // the third human win: the snake is found, saved, and the game leaves 300 ticks later
        Assert.True(PermaState.found_snake);
        PermaState.found_snake = false;
        PermaState.load();
        Assert.True(PermaState.found_snake);
        // The game is still on top after 290 frames and gone after 310, so it leaves at 300.
        Engine.Frames(290);
        Assert.Same(g, conductor.top());
        Engine.Frames(20);
        Assert.Null(conductor.top());
    }
}
