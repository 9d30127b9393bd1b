/*
 * Drives the TXT World scene through simulated frames and input, and checks what each mind-stone,
 * the warp menu, the Sigil Maze and the village door do to the state stack and to the saved flags.
 * Each test begins with start(), which resets the engine, points persistent data at a new
 * temporary folder, clears the static PermaState flags and loads the scene. The helpers move the
 * player by setting its location and pressing keys, read the top state's grids as text, and play
 * other games' screens with scripted input. Assertions treat conductor.states as a stack whose top
 * is the state that is running.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using TXTWorld;
using UnityEngine;
using Xunit;

// TXT World's mind-stones, warp zone, Sigil Maze and door, run from the "TXT World" scene on the shipped map:
// the mind-stones stand along row 20 of the gift shop, stone i at (14 + 3i, 20) with the backgrounds
// 2, 3, 4, 6, 7, 8, 9, 12, 13, 15 (which game each one opens).
[Collection("engine")]
public class TXTStonesTests
{
    /// <summary>
    /// Set again by start() and by the door test after each scene load; txt reads states[0], the
    /// bottom of the stack, so it stays TXT World while other games run above it.
    /// </summary>
    static Conductor conductor;
    static TXTWorld.TXTWorld txt { get { return (TXTWorld.TXTWorld)conductor.states[0]; } }

    static void fresh()
    {
        Engine.Reset();
        // A new Guid on every call gives each test its own save folder, so a save written by one
        // test is never read by the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "txtstones-" + Guid.NewGuid());
        Directory.CreateDirectory(Application.persistentDataPath);
        PermaState.word_as.Clear();
        PermaState.word_bs.Clear();
        PermaState.words_owned.Clear();
        PermaState.found_keys.Clear();
        PermaState.found_snake = PermaState.found_demons = PermaState.found_compass = PermaState.found_bridge = false;
        PermaState.found_sword = PermaState.found_bombs = PermaState.won_gauntlet = false;
        PermaState.found_time_mushyn = PermaState.chicks_initialized = PermaState.legendary_permalocked = false;
        // Replaced with a new 52-entry array, which starts with every entry false.
        PermaState.chicks_locked = new bool[52];
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        // A fixed seed makes random placement and glyphs repeat from run to run.
        UnityEngine.Random.InitState(1);
    }

    static void start()
    {
        fresh();
        UnityEngine.SceneManagement.SceneManager.LoadScene("TXT World");
        // Two frames pass before Conductor.instance is read, so the loaded scene has had a chance
        // to start.
        Engine.Frames(2);
        conductor = Conductor.instance;
    }

    static Player player() { return txt.room().findEntity<Player>(); }
    /// <summary>
    /// Layer 0 of shown holds the character code for each cell.
    /// </summary>
    static char shown(int x, int y) { return (char)txt.text.shown[x, y, 0]; }
    /// <summary>
    /// The key is held for two frames so it registers as down, then released for eight so the step
    /// and redraw settle before the next input.
    /// </summary>
    static void press(KeyCode key) { Input.SetKey(key, true); Engine.Frames(2); Input.SetKey(key, false); Engine.Frames(8); }

    // walks into stone i from the cell above it; the game it opens is on top after the fade
    static void touchStone(int i)
    {
        // Stone i stands at (14 + 3i, 20), so the cell above it is on row 19; for example, stone 8
        // gives (38, 19), and its stone cell is the (38, 20) that the first test checks.
        player().location = new Vect2i(14 + 3 * i, 19);
        press(KeyCode.DownArrow);
        // Forty frames cover the fade into the game the stone opens.
        Engine.Frames(40);
    }

    // the text of the top state's grids and its dialog box
    static string screen()
    {
        var s = new StringBuilder();
        // Reads every GridRenderer under the top state's object, row by row, and turns codes
        // outside printable ASCII into spaces.
        foreach (var grid in conductor.top().state_object.GetComponentsInChildren<GridRenderer>())
            for (int y = 0; y < grid.map_height; y++)
                for (int x = 0; x < grid.map_width; x++) { int ch = grid.shown[x, y, 0]; s.Append(ch >= 32 && ch < 127 ? (char)ch : ' '); }
        // Splitting on spaces and dropping empty entries collapses runs of blanks into single
        // spaces, so a phrase padded across a grid row can still be found with Contains.
        return string.Join(" ", s.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
    /// <summary>
    /// Twenty frames let the dialog become ready before Return answers it.
    /// </summary>
    static void ok() { Engine.Frames(20); press(KeyCode.Return); }
    static void click(int x, int y)
    {
        // Maps a grid cell to screen pixels with 50-pixel cells, centred in x and flipped in y;
        // for example, click(9, 9) lands at (425, 245).
        Input.mousePosition = new Vector3(50 * x - 25, 695 - 50 * y, 0);
        Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2);
    }

    // SPAXRIS from its first dialog to an ending: the kombucha kit's event, then the roommate loses patience
    static void playSPAXRISToTheEnd()
    {
        // Kept so the game's state table can be changed directly further down.
        var game = SPAXRIS.SPAXRIS.instance;
        ok();
        click(9, 9);
        Engine.Frames(250);
        ok();
        ok();
        Engine.Frames(100);
        ok();
        // Set straight on the game's state table instead of being earned by play; the next frames
        // let the game act on it.
        game.state["annoyance"] = 100;
        Engine.Frames(2);
        ok();
        Engine.Frames(40);
    }

    // GetAge: the reels stop on the digits wanted, each with a pad button, as soon as it shows
    static void ageGate(int hundreds, int tens, int ones)
    {
        Engine.Frames(20);
        // The first press starts the reels, and the 56 frames let them spin up.
        press(KeyCode.Joystick1Button0);
        Engine.Frames(56);
        // The reels are the sprite renderers whose sprite name starts with "digits_", taken in the
        // order GetComponentsInChildren returns them as hundreds, tens and ones.
        var reels = conductor.top().state_object.GetComponentsInChildren<SpriteRenderer>().Where(r => r.sprite != null && r.sprite.name.StartsWith("digits_")).ToArray();
        int reel = 0;
        foreach (int digit in new[] { hundreds, tens, ones })
        {
            string was = reels[reel].sprite.name;
            // Waits for a frame where the reel changes to the wanted digit, because the check on
            // was requires a change; a reel that already shows the digit has to come round again.
            while (!(reels[reel].sprite.name == "digits_" + digit && was != reels[reel].sprite.name)) { was = reels[reel].sprite.name; Engine.Frame(); }
            // A one-frame press and one-frame release stop the current reel.
            Input.SetKey(KeyCode.Joystick1Button0, true); Engine.Frame(); Input.SetKey(KeyCode.Joystick1Button0, false); Engine.Frame();
            reel++;
        }
        Engine.Frames(80);
    }
    static void answer(bool rightly)
    {
        Engine.Frames(20);
        // The quiz is a JSON array of objects, each with a question and a correctAnswer letter.
        var quiz = (ArrayList)MiniJSON.jsonDecode(Resources.Load<TextAsset>("AgeQuiz/agequiz").text);
        // Picks the quiz entry whose question text is on the screen now.
        var q = quiz.Cast<Hashtable>().First(h => screen().Contains((string)h["question"]));
        // Turns the letter into an index from the top; for example, 'C' becomes 2.
        int correct = ((string)q["correctAnswer"])[0] - 'A';
        // Each Down moves one option; a wrong answer uses (correct + 1) % 4, so for 'D' (3) it
        // presses Down zero times and picks 'A'.
        for (int i = 0; i < (rightly ? correct : (correct + 1) % 4); i++) press(KeyCode.DownArrow);
        ok();
        Engine.Frames(20);
    }

    [Fact]
    public void daves_stone_runs_spaxris_in_dave_mode_and_on_its_return_gives_the_word_and_goes_cool()
    {
        start();
        PermaState.word_as.Add(157); // the first half found in the world: the story plays too
        // Stone 8 is Dave's, whose stone cell is (38, 20).
        touchStone(8);
        Assert.IsType<SPAXRIS.SPAXRIS>(conductor.top());
        Assert.True(SPAXRIS.SPAXRIS.dave_mode);
        Assert.True(PermaState.found_spaxris_2);
        Assert.Contains("Your roommate Dave is back", screen());

        playSPAXRISToTheEnd();
        Assert.Same(txt, conductor.top());
        Assert.Contains(157, PermaState.word_bs);
        Assert.Equal('\u00E9', shown(38, 20));       // Θ until the fuse
        // A hundred frames let the stone's fuse fire after the return.
        Engine.Frames(100);
        Assert.Equal("You wrench the \u009D from Dave's mind-stone!", txt.message);
        Assert.Equal('\u00B0', shown(38, 20));       // ░: used
        Assert.NotNull(Conductor.subs);              // the story of ¥

        // A first step ends the pause TXT World is in after the return; the location is set next,
        // so where the step lands does not matter.
        press(KeyCode.RightArrow);
        player().location = new Vect2i(38, 19);
        press(KeyCode.DownArrow);
        Assert.Equal("This mind-stone has gone cool to the touch.", txt.message);
        // A cool stone pushes no game, so TXT World stays alone on the stack.
        Assert.Single(conductor.states);
    }

    [Fact]
    public void the_biker_chicks_stone_goes_cool_once_the_snake_is_won()
    {
        start();
        // Stone 0, whose cell at (14, 20) is checked after the game ends.
        touchStone(0);
        var game = Assert.IsType<BikerChicks.BikerChicks>(conductor.top());
        press(KeyCode.Space);
        press(KeyCode.Space);
        for (int round = 0; round < 3; round++)
        {
            // Each round makes player 0 a keyboard player, starts play, kills chicks 1 to 3 so
            // chick 0 is left, and ends the round; three such rounds set found_snake.
            game.chick_input[0] = BikerChicks.BikerChicks.KEYBOARD;
            game.initPlay();
            for (int i = 1; i < 4; i++) game.chicks[i].die();
            game.initFin();
            // Space moves on to the next round after the first two rounds but not after the third.
            if (round < 2) press(KeyCode.Space);
        }
        Assert.True(PermaState.found_snake);
        Engine.Frames(340);                          // the game leaves by itself; TXT World starts over
        Assert.IsType<TXTWorld.TXTWorld>(conductor.top());
        Assert.Single(conductor.states);
        Engine.Frames(2);
        Assert.Equal('\u00B0', shown(14, 20));
        touchStone(0);
        Assert.Equal("This mind-stone has gone cool to the touch.", txt.message);
    }

    [Fact]
    public void dwaynes_stone_runs_the_age_gate_and_goes_cool_once_the_demons_are_found()
    {
        start();
        // Stone 3, whose cell is (23, 20).
        touchStone(3);
        Assert.IsType<GetAge.GetAge>(conductor.top());
        Assert.False(SPAXRIS.SPAXRIS.dave_mode);
        // The digits 0, 1, 2 make an age of 12, which the gate turns away with the adults-only
        // message.
        ageGate(0, 1, 2);
        Assert.Contains("SPAXRIS can only be played by adults", screen());
        press(KeyCode.Joystick1Button0);
        Engine.Frames(60);
        Assert.Equal("You fail to merge with Dwayne's mind-stone.", txt.message);
        // After the failure the stone still shows its live glyph, so it can be touched again.
        Assert.Equal('\u00E9', shown(23, 20));

        touchStone(3);
        // An age of 30 passes the gate and leads on to the quiz.
        ageGate(0, 3, 0);
        press(KeyCode.Joystick1Button0);
        // Five questions, each answered correctly and then confirmed with ok().
        for (int i = 0; i < 5; i++) { Engine.Frames(2); answer(true); ok(); }
        Engine.Frames(20);
        ok();
        Engine.Frames(40);
        Assert.IsType<SPAXRIS.SPAXRIS>(conductor.top());
        playSPAXRISToTheEnd();
        Assert.True(PermaState.found_demons);
        Engine.Frames(20);                           // the fuse restarts the world
        Assert.Single(conductor.states);
        Assert.Equal('\u00B0', shown(23, 20));
        touchStone(3);
        Assert.Equal("This mind-stone has gone cool to the touch.", txt.message);
    }

    [Fact]
    public void the_stones_of_games_not_written_push_their_names_and_the_fuses_still_fire()
    {
        start();
        // Stone 4, whose cell is (26, 20).
        touchStone(4);                               // Zanthar's: FlappyClicker
        Assert.Single(conductor.states);
        Engine.Frames(100);
        // No game is pushed; the fuse alone gives the sword after the wait.
        Assert.True(player().has_sword);
        Assert.Equal("You wrench the sword out of Zanthar's mind-stone!", txt.message);
        Assert.Equal('\u00B0', shown(26, 20));

        // Stone 1, whose cell is (17, 20).
        touchStone(1);                               // Efti's: ChessInvaders, which would give the bridge
        Engine.Frames(20);
        Assert.Equal("You emerge from Efti's mind-stone empty-handed.", txt.message);
        Assert.False(player().arrested);
        touchStone(2);                               // LOMA, which would give the bombs
        Engine.Frames(20);
        // Neither stone gets the player arrested or moves it out of the gift shop.
        Assert.False(player().arrested);
        Assert.Single(conductor.states);
        Assert.Same(txt.gift_shop, txt.room());
    }

    // WIHICS and Shaving leave by popping (WIHICS.cs:767, Shaving.cs:200); their fuses start the world over
    [Fact]
    public void after_wihics_the_world_starts_over_in_the_wizards_hut_and_after_shaving_with_the_alarm_key()
    {
        start();
        touchStone(5);
        Assert.IsType<WIHICS.WIHICS>(conductor.top());
        // Ends WIHICS with a pop, as the game itself leaves, so its fuse runs when TXT World comes
        // back on top.
        conductor.popTransition();
        Engine.Frames(60);
        Assert.Single(conductor.states);
        Assert.Same(txt.wizards_hut, txt.room());
        Assert.Equal(new Vect2i(10, 12), player().location);

        start();
        touchStone(7);
        // A cutscene sits above Shaving, so Shaving is at index 1 rather than on top.
        Assert.IsType<Shaving.Shaving>(conductor.states[1]); // under its first cutscene
        // The two pops remove the cutscene and then Shaving itself.
        conductor.popState();
        conductor.popState();
        Engine.Frames(20);
        Assert.Single(conductor.states);
        Assert.Contains(11, PermaState.found_keys);
        Assert.False(PermaState.alarm_off);
        Assert.Contains(Conductor.tips.shown, s => s.Contains("President Obama, dreaming I am a faerie"));
    }

    [Fact]
    public void the_warp_zone_lists_the_games_and_warps_to_one_and_back()
    {
        start();
        // The time machine flag and a first word half are set so the warp zone is available and
        // the SPAXRIS entry runs in Dave mode.
        PermaState.found_time_mushyn = true;
        PermaState.word_as.Add(157);
        press(KeyCode.RightArrow);
        // The time machine stands at x 69 on its own row; stepping up from there opens the warp
        // menu.
        player().location = new Vect2i(69, Player.time_machine_height);
        press(KeyCode.UpArrow);
        var menu = Assert.IsType<States.WarpMenu>(conductor.top());
        Engine.Frames(30);
        Assert.Contains("Warp to which mind-stone?", screen());
        Assert.Contains("BarberPolePosition.BarberPolePosition", screen());

        press(KeyCode.Escape);                       // back at once
        Engine.Frames(30);
        Assert.Same(txt, conductor.top());

        player().location = new Vect2i(69, Player.time_machine_height);
        press(KeyCode.UpArrow);
        Engine.Frames(30);
        // Four Downs move to the entry that the asserts below show is SPAXRIS.
        for (int i = 0; i < 4; i++) press(KeyCode.DownArrow);
        press(KeyCode.Return);
        Engine.Frames(50);
        Assert.IsType<SPAXRIS.SPAXRIS>(conductor.top());
        Assert.True(SPAXRIS.SPAXRIS.dave_mode);
        // The menu is gone, so only TXT World and SPAXRIS are on the stack.
        Assert.Equal(2, conductor.states.Count);
        playSPAXRISToTheEnd();
        Assert.Same(txt, conductor.top());
        Engine.Frames(100);
        Assert.NotNull(Conductor.subs);              // "Stories after warp zone"
    }

    [Fact]
    public void the_sigil_maze_draws_the_sigil_and_after_twenty_crossings_goes_back()
    {
        start();
        // The sigil table is indexed with a column offset of 24 here.
        Assert.True(TXTWorld.TXTWorld.sigil[24 + 4, 7]);
        conductor.pushTransition("SigilMaze.SigilMaze");
        Engine.Frames(40);
        var maze = Assert.IsType<SigilMaze.SigilMaze>(conductor.top());
        // The maze's start cell at (40, 11) holds glyph 2, the same code TXT World draws for the
        // player.
        Assert.Equal(2, maze.text.shown[40, 11, 0]);
        Assert.Equal(8, maze.text.shown[38, 7, 1]);  // a sigil cell, in random glyphs
        Assert.Equal(0, maze.text.shown[37, 7, 1]);

        // Twelve Ups carry the figure through its first crossing, and eighty frames let the
        // crossing finish.
        for (int i = 0; i < 12; i++) press(KeyCode.UpArrow);
        Engine.Frames(80);
        Assert.Equal(new[] { 1 }, maze.taken_path);
        Assert.Equal(21, maze.dude_loc.y);
        Assert.Equal(5, maze.fgc);
        // Row 21 starts with the label "19" after the first of the twenty crossings.
        Assert.Equal("19", "" + (char)maze.text.shown[0, 21, 0] + (char)maze.text.shown[1, 21, 0]);

        for (int i = 1; i < 20; i++)
        {
            // The next nineteen crossings alternate, with Down on odd i and Up on even i.
            press(i % 2 == 1 ? KeyCode.DownArrow : KeyCode.UpArrow);
            Engine.Frames(80);
        }
        Assert.Equal(20, maze.taken_path.Count);
        Engine.Frames(40);
        Assert.Same(txt, conductor.top());           // Assets.init unlocks nothing: a bump and back
        Assert.Single(conductor.states);
    }

    [Fact]
    public void the_villages_door_leads_into_txt_world_and_the_gauntlets_end_goes_back_to_the_village()
    {
        fresh();
        // Sets the registry's private static instance to null so one left from an earlier test is
        // not reused.
        typeof(LANDAREL.PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        LANDAREL.SaveManager.Instance.StartNewGame("Testholm", 7);
        Engine.Frames(2);
        // The door whose type index is 0 is the one clicked here.
        var door = UnityEngine.Object.FindObjectsOfType<LANDAREL.SceneDoor>().First(d => d.door_type_idx == 0);
        door.OnPointerClick(new UnityEngine.EventSystems.PointerEventData { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        // A hundred and twenty frames cover the scene change into TXT World.
        Engine.Frames(120);
        Assert.Equal("TXT World", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        conductor = Conductor.instance;
        Assert.IsType<TXTWorld.TXTWorld>(conductor.top());
        // Exactly one save exists, the autosave the door made on leaving.
        var save = LANDAREL.SaveManager.Instance.ListDirectory().Single();
        Assert.True(save.is_autosave);
        Assert.Equal("TXT World", save.level_scene_name);
        Assert.Equal("Testholm?", save.VillageName);   // away from the village

        // Stone 9, whose cell is (41, 20), sets won_gauntlet at once while the scene is still TXT
        // World.
        touchStone(9);
        Assert.True(PermaState.won_gauntlet);
        Assert.Equal("TXT World", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The door's autosave is loaded into the village's level scene.
        Engine.Frames(200);
        Assert.Equal(LANDAREL.SaveManager.LEVEL_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("Testholm", LANDAREL.SaveManager.Instance.village_name);
        // The loaded save matches the door's autosave in both its name and its count.
        Assert.Equal(save.save_name, LANDAREL.SaveManager.Instance.FindMostRecentSave());
        Assert.Equal(save.save_count, LANDAREL.SaveManager.Instance.last_load.save_count);
    }
}
