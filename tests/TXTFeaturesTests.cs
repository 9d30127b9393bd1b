/*
 * These tests load the TXT World scene through its Conductor, drive the Player with simulated key
 * presses frame by frame, and read the result from the text buffer's shown characters. Every test
 * calls start first. It resets the engine, points persistence at a temp folder, deletes the save,
 * clears the static PermaState lists and flags, fixes the random seed, loads the scene and presses
 * Space. enter moves the player straight into a room. row and screen read back what is drawn. Many
 * tests also set static fields on FrogBrain, SoapstoneMenu, Barber or PermaState to put the game
 * into a known state before pressing keys.
 */
using System;
using System.IO;
using System.Linq;
using TXTWorld;
using UnityEngine;
using Xunit;

// TXT World's features run by the "TXT World" scene's Conductor on the shipped map: the frog room (2,1) with the
// console triggers at (3,11)/(5,11) and the frog at (11,12); the soapstone menus; the wizard's hut (2,2) with the
// barber at (45,3), the clock buttons mode/+/-/alarm at (20..23,14), the time lock in the south door (29,21) and
// the time-machine button at (50,14); the gauntlet ghost; the story messages; the cathedral's altar.
[Collection("engine")]
public class TXTFeaturesTests
{
    /// <summary>
    /// Set again by each start. Tests whose world restarts read top from here, because the TXTWorld
    /// they held is replaced.
    /// </summary>
    static Conductor conductor;
    static TXTWorld.TXTWorld start()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "txtfeatures-tests");
        Directory.CreateDirectory(Application.persistentDataPath);
        // The save is deleted so that state written by an earlier test is not loaded. The
        // directory was created just above, so File.Delete has a path to work on even when there
        // is no file.
        File.Delete(PermaState.path());
        // The lists are static and are cleared in place, so every reference to them sees the empty
        // contents.
        foreach (var l in new[] { PermaState.found_keys, PermaState.word_as, PermaState.word_bs, PermaState.words_owned }) l.Clear();
        PermaState.found_time_mushyn = PermaState.found_watch = PermaState.alarm_off = PermaState.found_super_soapstone = false;
        PermaState.me2_save_active = false;
        AdvancedFileBrowser.chosen_file = null;
        DemoManager.addedFiles.Clear();
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        // A fixed seed makes anything random in the world repeat the same way from run to run.
        UnityEngine.Random.InitState(1);
        UnityEngine.SceneManagement.SceneManager.LoadScene("TXT World");
        Engine.Frame();
        conductor = GameObject.Find("Conductor").GetComponent<Conductor>();
        press(KeyCode.Space); // ends the start's pause
        return (TXTWorld.TXTWorld)conductor.top();
    }

    static Player player(TXTWorld.TXTWorld txt)
    {
        // Looks the player up in whichever room is current at the moment of the call.
        return txt.room().findEntity<Player>();
    }

    // The player taken into a room at a spot, as a door or the time machine takes it.
    static Player enter(TXTWorld.TXTWorld txt, Room room, int x, int y)
    {
        var p = player(txt);
        p.room.switchRooms(p, room.position_in_world, new Vect2i(x, y));
        Engine.Frames(40);
        Assert.Same(room, txt.room());
        return player(txt);
    }

    /// <summary>
    /// The key stays down for two frames so that at least one update sees it pressed. frames counts
    /// the whole press, so the default 10 leaves 8 frames after the release.
    /// </summary>
    static void press(KeyCode key, int frames = 10)
    {
        Input.SetKey(key, true);
        Engine.Frames(2);
        Input.SetKey(key, false);
        Engine.Frames(frames - 2);
    }

    /// <summary>
    /// Builds a string from channel 0 of each shown cell in row y, over columns x0 to x1 − 1,
    /// casting each cell to a char.
    /// </summary>
    static string row(TXTWorld.TXTWorld txt, int y, int x0 = 0, int x1 = 80)
    {
        var s = "";
        for (int x = x0; x < x1; x++) s += (char)txt.text.shown[x, y, 0];
        return s;
    }

    /// <summary>
    /// Joins rows y0 to y1 − 1 with newlines, each cut at column x1. For example, screen(txt, 19,
    /// 25, 65) reads six rows of 65 columns, where the console's log appears in these tests.
    /// </summary>
    static string screen(TXTWorld.TXTWorld txt, int y0, int y1, int x1 = 80)
    {
        return string.Join("\n", Enumerable.Range(y0, y1 - y0).Select(y => row(txt, y, 0, x1)));
    }

    [Fact]
    public void the_frog_answers_the_words_typed_in_its_console()
    {
        var txt = start();
        PermaState.words_owned.Add(FrogBrain.RED);
        var p = enter(txt, txt.frog_room, 1, 11);
        // A fruit in hand is what the Shift press throws later.
        p.fruit = 1;
        var frog = txt.frog_room.findEntity<Frog>();
        press(KeyCode.RightArrow); press(KeyCode.RightArrow); press(KeyCode.RightArrow);
        press(KeyCode.RightArrow); // onto the console trigger at (5,11)
        Engine.Frames(20);
        Assert.True(p.transmission_mode);
        Assert.Equal(Frog.console_size, frog.visible_console_size);
        Assert.Contains("The frog notices you. \"\u007f\u00ec\u00eb,\"", screen(txt, 19, 25, 65)); // HUNGRY WANT FRUIT
        Assert.Contains(" RUB   END ", row(txt, 20));

        // Space types the selected word; Q/W move the cursor over the words, RUB and END; END transmits.
        press(KeyCode.Space);
        // The input shows the prompt "] " followed by the typed word's character.
        Assert.Equal("] " + (char)FrogBrain.RED, frog.input);
        // With one owned word, the cursor runs from the word at 0 to RUB at 1 and END at 2, so two
        // W presses reach END. Transmitting to a frog that has not eaten gets ignored.
        press(KeyCode.W); press(KeyCode.W);
        Assert.Equal(2, p.selected_word);
        press(KeyCode.Space);
        Assert.Equal("] ", frog.input);
        Assert.Contains("The frog ignores you", screen(txt, 19, 25, 65));

        // a pear thrown down at it: it eats, and then it answers
        p.location = new Vect2i(11, 8);
        press(KeyCode.DownArrow);
        press(KeyCode.LeftShift, 30);
        Assert.True(FrogBrain.eaten_fruit);
        Assert.Contains("The frog rushes to catch the fruit", screen(txt, 19, 25, 65));
        press(KeyCode.Q); press(KeyCode.Q); // back to the word
        press(KeyCode.Space); press(KeyCode.W); press(KeyCode.W); press(KeyCode.Space);
        Assert.Contains("\"\u0015,\" you say.", screen(txt, 19, 25, 65));
        Assert.Contains("The frog gestures at the red crate. \"\u0015[,\" it says.", screen(txt, 19, 25, 65));

        // RUB takes back the last word; the trigger at (3,11) closes the console
        press(KeyCode.Q); press(KeyCode.Q); press(KeyCode.Space);
        Assert.Equal("] \u0015", frog.input);
        press(KeyCode.W); press(KeyCode.Space);
        Assert.Equal("] ", frog.input);

        // Columns here are 16 pixels wide, but console rows are 28.8 pixels tall, so the y
        // coordinate of row 20 is worked out with that height. Hovering selects END (index 2), and
        // the click transmits.
        press(KeyCode.Q); press(KeyCode.Space);                     // the mouse over END, and a click, transmit too
        Input.mousePosition = new Vector3(72 * 16 + 8, 720 - 20 * 28.8f - 14, 0);
        Engine.Frames(4);
        Assert.Equal(2, p.selected_word);
        Input.SetMouseButton(0, true);
        Engine.Frames(4);
        Input.SetMouseButton(0, false);
        Engine.Frames(4);
        Assert.Equal("] ", frog.input);
        // Splitting on the reply and subtracting one counts how often it appears. Two means the
        // clicked transmission was answered as well.
        Assert.Equal(2, screen(txt, 19, 25, 65).Split("The frog gestures at the red crate.").Length - 1);

        // Stepping left from (4,11) onto the trigger at (3,11) closes the console, and
        // console_size_dest then reads -1.
        p.location = new Vect2i(4, 11);
        press(KeyCode.LeftArrow, 30);
        Assert.False(p.transmission_mode);
        Assert.Equal(-1, frog.console_size_dest);
    }

    [Fact]
    public void told_to_go_in_the_water_the_frog_dives_and_leaves_the_purple_word_that_starts_the_gauntlet()
    {
        var txt = start();
        PermaState.words_owned.AddRange(new[] { FrogBrain.GO, FrogBrain.WATER });
        FrogBrain.eaten_fruit = true;
        var p = enter(txt, txt.frog_room, 4, 11);
        press(KeyCode.RightArrow, 20);
        // With GO and WATER owned, the cursor order is GO 0, WATER 1, RUB 2 and END 3. This line
        // types GO and then WATER, and the two W presses below move from 1 to END.
        press(KeyCode.Space); press(KeyCode.W); press(KeyCode.Space);  // GO WATER
        txt.setMessage("You found a \u00f7!");                     // the console covers the status line
        press(KeyCode.W); press(KeyCode.W); press(KeyCode.Space);      // END
        Assert.Contains("The frog looks at the water, shrugs, and dives in.", screen(txt, 19, 25, 65));
        // The dive and the placing of the word take up to 800 frames.
        Engine.Frames(800);
        Assert.Contains("The frog places a purple \u00f7 at the shore,", screen(txt, 19, 25, 65));
        // Single makes sure exactly one WATER word with a_or_b 1 lies in the room.
        var word = txt.frog_room.findEntities<Word>().Single(w => w.chr == FrogBrain.WATER && w.a_or_b == 1);
        Assert.Equal(5, word.location.y);                            // on the shore of the pond (rows 1..4)
        Assert.Equal(FrogBrain.DONE, FrogBrain.current_action);
        Assert.Equal("You can't talk to the frog right now!", FrogBrain.respondTo(FrogBrain.GO));

        // Standing one cell below the word and pressing Up steps onto it. The Conductor's top is
        // then a different TXTWorld with gauntlet mode set.
        p.location = word.location + new Vect2i(0, 1);
        press(KeyCode.UpArrow);
        Assert.True(((TXTWorld.TXTWorld)conductor.top()).gauntlet_mode);
        Assert.NotSame(txt, conductor.top());
    }

    [Fact]
    public void frog_replies_follow_its_state()
    {
        var txt = start();
        enter(txt, txt.frog_room, 2, 11);
        // Before the fruit is eaten, every word gets ignored.
        Assert.StartsWith("The frog ignores you", FrogBrain.respondTo(FrogBrain.KEY));
        FrogBrain.eaten_fruit = true;
        Assert.Equal("The frog gestures at the red crate. \"RED CRATE,\" it says.", FrogBrain.respondTo(FrogBrain.RED));
        FrogBrain.current_action = FrogBrain.DONE;
        Assert.Equal("You can't talk to the frog right now!", FrogBrain.respondTo(FrogBrain.RED));
        // The English words inside the quotes are mapped to the frog's characters, and the quotes
        // and full stop pass through unchanged.
        Assert.Equal("\"\u0015[.\"", FrogBrain.fromEnglish("\"RED CRATE.\""));
        Assert.Equal("GORILLA", FrogBrain.toEnglish(FrogBrain.GORILLA));
    }

    [Fact]
    public void a_soapstone_message_is_written_left_in_the_room_and_read_back()
    {
        var txt = start();
        // The player enters just below the soapstone at (25,12), so one Up press picks it up.
        var p = enter(txt, txt.yellow_room, 25, 13);
        press(KeyCode.UpArrow); // the soapstone at (25,12)
        Assert.True(p.has_soapstone);
        press(KeyCode.Return, 40);
        Assert.NotNull(SoapstoneMenu.menu);
        Assert.Contains("Write a message using orange soapstone!", screen(txt, 0, 22));
        press(KeyCode.Return, 40); // "**** ahead"
        press(KeyCode.Return, 40); // "Characters"
        Assert.Contains("Choose a noun:", screen(txt, 0, 22));
        press(KeyCode.Return, 40); // "Enemy"
        Assert.Contains("Enemy ahead", screen(txt, 0, 22));
        // Five Down presses move the cursor from the first option to "Finish message".
        for (int i = 0; i < 5; i++) press(KeyCode.DownArrow, 4);
        Assert.Equal("Finish message", SoapstoneMenu.menu.options[SoapstoneMenu.menu.cursor_at]);
        press(KeyCode.Return, 40);
        Assert.Null(SoapstoneMenu.menu);
        var msg = txt.yellow_room.soapstoneAt(new Vect2i(25, 12));
        Assert.Equal("Enemy ahead", msg.text);
        Assert.Equal(new Vect2i(-1, -1), msg.location); // it blocks nothing

        // Stepping away shows the written mark in the cell. Stepping back onto it brings up the
        // reading hint.
        press(KeyCode.DownArrow);
        Assert.Equal('\u0016', (char)txt.text.shown[25, 12, 0]); // ▬ drawn where it was written
        press(KeyCode.UpArrow);
        Assert.Contains("Enter - read msg", screen(txt, 0, 22));
        press(KeyCode.Return);
        Assert.Equal("\"Enemy ahead\"", txt.message);
        Assert.Contains("\"Enemy ahead\"", row(txt, 23));
        Assert.Null(SoapstoneMenu.menu);
    }

    [Fact]
    public void soapstone_menus_go_back_cancel_and_join_phrases()
    {
        var txt = start();
        player(txt).has_soapstone = true;
        // These menus are driven by calling callback with an option's text, with no key input at
        // all.
        SoapstoneMenu.messageMenu();
        SoapstoneMenu.menu.callback("Try ****");
        SoapstoneMenu.menu.callback("Previous menu");  // back to the phrases
        Assert.Equal("Choose a phrase:", SoapstoneMenu.menu.raw_text.Split('\n').Last());
        SoapstoneMenu.menu.callback("I did it!");       // a phrase without a noun
        SoapstoneMenu.menu.callback("Then ");
        SoapstoneMenu.menu.callback("Need ****");
        SoapstoneMenu.menu.callback("Body Parts");
        SoapstoneMenu.menu.callback("Left kidney");
        Assert.Equal(new[] { "Finish message", "Previous menu", "Cancel message" }, SoapstoneMenu.menu.options);
        SoapstoneMenu.menu.callback("Finish message");
        // As this assert expects, the phrase after the connector and the noun come out lowercased
        // in the joined message.
        Assert.Equal("I did it! Then need left kidney", SoapstoneMenu.message);

        SoapstoneMenu.messageMenu();
        SoapstoneMenu.menu.callback(null);              // Esc on the first menu
        Assert.Null(SoapstoneMenu.menu);
        Assert.Null(SoapstoneMenu.message);
    }

    /// <summary>
    /// Enters two cells below the barber. Two Up presses walk into it, and the 40 frames let the
    /// colour menu open.
    /// </summary>
    static Player atBarber(TXTWorld.TXTWorld txt)
    {
        var p = enter(txt, txt.wizards_hut, 45, 5);
        press(KeyCode.UpArrow);
        press(KeyCode.UpArrow, 40); // into the barber at (45,3)
        Assert.Contains("Please choose a face color:", screen(txt, 0, 22));
        return p;
    }

    /// <summary>
    /// Writes the text to the persistent folder and returns its path, for the file browser to hand
    /// over as the chosen file.
    /// </summary>
    static string saveFile(string text)
    {
        string path = Path.Combine(Application.persistentDataPath, "shepard.sav");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void the_barber_sets_the_face_colour_and_imports_a_mass_effect_save()
    {
        var txt = start();
        atBarber(txt);
        for (int i = 0; i < 12; i++) press(KeyCode.DownArrow, 4);
        press(KeyCode.Return, 40); // "Orange Potato"
        Assert.Null(SoapstoneMenu.menu);
        // Picking a colour copies palette entry 12 into entry 17, the face, and stores its r, g
        // and b in PermaState.face_color.
        Assert.Equal(txt.text.clut[12], txt.text.clut[17]);
        Assert.Equal(new[] { txt.text.clut[12].r, txt.text.clut[12].g, txt.text.clut[12].b }, PermaState.face_color);

        // The file gives a first name, a skin-tone vector and plot flags, which the asserts below
        // turn into the face colour and squad flags.
        AdvancedFileBrowser.chosen_file = saveFile("GIBBED-STANDIN-SAVE 1\nFirstName Jane\nVector SkinTone 0.55 0.35 0.25\nPlot 35 39 33 197\n");
        press(KeyCode.UpArrow, 40);
        press(KeyCode.UpArrow, 4); press(KeyCode.UpArrow, 4); // wraps round to "Import Mass Effect 2 Save"
        press(KeyCode.Return, 60);
        Assert.Contains("Welcome back, Cdr. Jane Shepard!", screen(txt, 0, 22));
        Assert.Equal(0.85f, txt.text.clut[17].r, 4);                // (0.55 + 2) / 3
        Assert.Equal(0.625f, txt.text.clut[17].g, 4);               // (0.35 + 0.9) / 2
        Assert.True(PermaState.me2_save_active);
        Assert.False(PermaState.dudes_alive[0]);                  // plot bool 197
        Assert.True(PermaState.dudes_alive[1]);
        Assert.Equal(new[] { true, true, true, false }, PermaState.dudes_recruited.Take(4)); // 35, 39, 33
        press(KeyCode.Return, 30); // "It's good to be back!"
        Assert.Null(SoapstoneMenu.menu);
    }

    [Fact]
    public void a_file_that_is_no_save_cannot_be_imported()
    {
        var txt = start();
        // Color is a struct, so this keeps a copy of the face colour to compare against after the
        // failed import.
        var face = txt.text.clut[17];
        atBarber(txt);
        AdvancedFileBrowser.chosen_file = saveFile("not a save\n");
        SoapstoneMenu.menu.callback("Import Mass Effect 2 Save");
        Engine.Frames(40);
        Assert.Contains("Could not import character data", screen(txt, 0, 22));
        Assert.Contains("Oh no!", screen(txt, 0, 22));
        Assert.Equal(face, txt.text.clut[17]);
        Assert.False(PermaState.me2_save_active);
        press(KeyCode.Return, 30);
        Assert.Null(SoapstoneMenu.menu);

        SoapstoneMenu.menu = null;                               // Cancel leaves the face as it was
        Barber.barber = null;
        press(KeyCode.UpArrow, 40);
        press(KeyCode.UpArrow, 4);
        press(KeyCode.Return, 40);
        Assert.Equal(face, txt.text.clut[17]);
    }

    [Fact]
    public void format_time()
    {
        // The time is in minutes since midnight. For example, 1396 = 23·60 + 16 gives 11:16PM, 5
        // gives 12:05AM, 60 gives a space-padded " 1:00AM", and 750 gives 12:30PM. The second
        // argument 1, 2 or 3 blanks the hours, the minutes or AM/PM.
        Assert.Equal("11:16PM", Button.formatTime(1396, 0));
        Assert.Equal("12:05AM", Button.formatTime(5, 0));
        Assert.Equal(" 1:00AM", Button.formatTime(60, 0));
        Assert.Equal("12:30PM", Button.formatTime(750, 0));
        Assert.Equal("  :16PM", Button.formatTime(1396, 1)); // the part being set blinks
        Assert.Equal("11:  PM", Button.formatTime(1396, 2));
        Assert.Equal("11:16  ", Button.formatTime(1396, 3));
    }

    [Fact]
    public void the_clock_buttons_set_the_watch_and_the_time_lock_opens_at_its_hour()
    {
        var txt = start();
        // Standing at (20,13), Down presses the mode button at (20,14). Without the watch, it only
        // shows the message.
        var p = enter(txt, txt.wizards_hut, 20, 13);
        press(KeyCode.DownArrow, 20);
        Assert.Equal("Hm. These controls don't do anything right now.", txt.message);
        Assert.Equal(0, p.clock_mode);

        PermaState.found_watch = true;
        press(KeyCode.DownArrow, 20);                             // mode: the hours
        Assert.Equal(1, p.clock_mode);                             // (the clock stops while it is set)
        int time = p.clock_time;
        // The + button is at (21,14). Each press adds 60 minutes modulo 1440, and landing on hour
        // 3 shows the starting time was in the 23rd hour.
        p.location = new Vect2i(21, 13);
        for (int i = 0; i < 4; i++) press(KeyCode.DownArrow, 20);  // + four hours
        Assert.Equal((time + 4 * 60) % 1440, p.clock_time);
        Assert.Equal(3, p.clock_time / 60);
        // Substring(2) skips the hour digits, which are blank while the hours are being set.
        Assert.Contains(Button.formatTime(p.clock_time, 0).Substring(2), row(txt, 15, 17, 26));
        Assert.Contains("11:46PM.", row(txt, 16, 17, 27));        // the alarm, on
        // The alarm button at (23,14) switches the alarm off, and the dot after its time
        // disappears.
        p.location = new Vect2i(23, 13);
        press(KeyCode.DownArrow, 20);
        Assert.False(p.alarm_on);
        Assert.Contains("11:46PM ", row(txt, 16, 17, 27));

        var timelock = txt.wizards_hut.entityAt<TimeLock>(new Vect2i(29, 21));  // fgc 3: opens at 3 o'clock
        p.location = new Vect2i(29, 20);
        // At 2:00 the lock stays shut and the Down press leaves the player where it was.
        p.clock_time = 2 * 60;
        press(KeyCode.DownArrow, 20);
        Assert.False(timelock.remove);
        Assert.Equal(new Vect2i(29, 20), p.location);
        p.clock_time = 15 * 60 + 58;                              // 3 PM will do
        press(KeyCode.DownArrow, 20);
        Assert.Equal(new Vect2i(29, 21), p.location);
    }

    [Fact]
    public void the_alarm_rings_and_the_world_starts_over()
    {
        var txt = start();
        PermaState.found_watch = true;
        var p = player(txt);
        // One minute before the alarm, 60 frames are enough for the clock to reach it.
        p.clock_time = p.clock_alarm - 1;
        Engine.Frames(60);
        Assert.Equal("You hear a loud buzzing!", txt.message);
        Assert.Same(txt, conductor.top());
        // After the buzzing, the world restarts with a new TXTWorld on top of the Conductor.
        Engine.Frames(160);
        Assert.NotSame(txt, conductor.top());
        Assert.IsType<TXTWorld.TXTWorld>(conductor.top());

        txt = (TXTWorld.TXTWorld)conductor.top();                 // with the alarm off it does not ring
        // Space ends the new world's start pause, as in start.
        press(KeyCode.Space);
        p = player(txt);
        p.alarm_on = false;
        p.clock_time = p.clock_alarm - 1;
        Engine.Frames(220);
        Assert.Same(txt, conductor.top());
        // From one minute before the alarm, 220 frames at 50 frames a minute add 4 whole minutes,
        // giving alarm + 3.
        Assert.Equal(p.clock_alarm + 3, p.clock_time);            // a minute every 50 frames
    }

    [Fact]
    public void the_time_machine_button_opens_the_panel_that_travels_between_rooms()
    {
        var txt = start();
        // The player enters beside the button, and one Right press into it starts the slide, which
        // takes up to 130 frames.
        var p = enter(txt, txt.wizards_hut, 49, 14);
        press(KeyCode.RightArrow, 130);                            // the button at (50,14) slides into the HUD
        Assert.True(PermaState.found_time_mushyn);
        // The button, found by its fgc of 12, is no longer in the hut.
        Assert.Null(txt.wizards_hut.findEntities<Button>().FirstOrDefault(b => b.fgc == 12));
        // The panel's arrow characters are replaced by Unicode arrows so the expected text can be
        // written plainly.
        Assert.Contains("\u2190 \u2193 \u2191 \u2192", screen(txt, 15, 19).Replace('\u001b', '\u2190').Replace('\u0019', '\u2193').Replace('\u0018', '\u2191').Replace('\u001a', '\u2192'));
        foreach (Room r in txt.rooms)                             // row 17 is open at the edges
            if (!r.gravity) Assert.Equal(32, r.definition[58, Player.time_machine_height, 0]);

        p.location = new Vect2i(56, 17);
        // Five Right presses take the player from column 56 to 61, inside the panel.
        for (int i = 0; i < 5; i++) press(KeyCode.RightArrow);    // along row 17 into the panel
        Assert.Equal(new Vect2i(61, 17), p.location);
        Assert.Same(txt.wizards_hut, p.room);
        // Up presses the key above the player, which changes the current room to (1,2) while the
        // player keeps its spot.
        press(KeyCode.UpArrow, 40);                                // its ← key
        Assert.Equal(new Vect2i(1, 2), txt.current_room);
        Assert.Equal(new Vect2i(61, 17), player(txt).location);
        for (int i = 0; i < 4; i++) press(KeyCode.LeftArrow);     // and back out into that room
        Assert.Equal(new Vect2i(57, 17), player(txt).location);
    }

    [Fact]
    public void the_gauntlet_ghost_hunts_the_player_down()
    {
        var txt = start();
        txt.restart_as = 5;                                        // as the purple ≈ word's B half sets it
        // A single frame is enough for the restart to replace the top state.
        Engine.Frame();
        txt = (TXTWorld.TXTWorld)conductor.top();
        Assert.True(txt.gauntlet_mode);
        var ghost = txt.ghost;
        press(KeyCode.Space);
        Engine.Frames(1000);
        // In the first room the ghost stays parked at x −1000.
        Assert.Equal(-1000, ghost.location.x);                    // it waits for a second room
        var p = enter(txt, txt.yellow_room, 29, 1);
        var came_in = p.location;
        Engine.Frames(Ghost.appear_wait - 40);
        // appear_wait − 40 frames after entering, the ghost is placed at x 1580 (1920 − 340).
        Assert.Equal(1920 - 340, ghost.location.x, 0);            // from the side away from the player
        float strength = 0;
        // Runs frames until appear_timeout is no longer negative, at most 3000, and keeps the
        // highest glitch strength seen on the way.
        for (int i = 0; i < 3000 && ghost.appear_timeout < 0; i++) {
            Engine.Frame();
            strength = Mathf.Max(strength, Conductor.spectrumoffset.strength);
        }
        Assert.True(strength > 0.3f);                              // the picture glitches as it nears
        Assert.Equal(Ghost.appear_wait, ghost.appear_timeout);     // it caught the player: both start over
        Assert.Equal(-1000, ghost.location.x);
        Assert.Equal(0, Conductor.spectrumoffset.strength);
        Assert.Equal(came_in, player(txt).location);
    }

    [Fact]
    public void story_messages_show_on_entering_their_room_once_all_words_are_whole()
    {
        var txt = start();
        string story = txt.storymsgs.First().message;
        enter(txt, txt.yellow_room, 29, 1);
        Assert.DoesNotContain(story, Conductor.tips.shown);
        // Marks both halves of words 0 to 17 as found, so every word counts as whole.
        for (int w = 0; w < 18; w++) { PermaState.word_as.Add(w); PermaState.word_bs.Add(w); }
        enter(txt, txt.frog_room, 1, 11);
        Assert.DoesNotContain(story, Conductor.tips.shown);        // it belongs to room (0,1)
        enter(txt, txt.yellow_room, 29, 1);
        Assert.Contains(story, Conductor.tips.shown);
    }

    [Fact]
    public void a_bombs_blast_reaches_four_cells_every_way()
    {
        var txt = start();
        var room = enter(txt, txt.yellow_room, 29, 1).room;
        // The bomb is at (25,8). The gems sit four cells away to the left, right and up, and
        // diagonally at (29,12) and (21,4).
        var bomb = new Bomb(new Vect2i(25, 8), room, 11, 15, 0);
        var gems = new[] { new Vect2i(21, 8), new Vect2i(29, 8), new Vect2i(25, 4), new Vect2i(29, 12), new Vect2i(21, 4) }
            .Select(at => new Gem(at, room, 4, 11, 0)).ToList();
        room.addEntity(bomb);
        foreach (var g in gems) room.addEntity(g);
        // Adds the pending entities to the room before the bomb goes off.
        room.addRemoveEntities();
        bomb.explode();
        Engine.Frames(20);
        // Each gem's original cell must hold 177 in layer 0 after the blast.
        Assert.All(gems, g => Assert.Equal(177, room.definition[g.original_location.x, g.original_location.y, 0]));
    }

    [Fact]
    public void the_wells_gems_do_not_burn()
    {
        var txt = start();
        var room = enter(txt, txt.yellow_room, 29, 1).room;
        // Two gems stand side by side and only the first is fireproof. Layer 4 is then set to 255
        // under both, and after ten frames only the fireproof gem is left.
        var gem = new Gem(new Vect2i(25, 8), room, 4, 11, 0);
        gem.fireproof = true;
        var other = new Gem(new Vect2i(26, 8), room, 4, 11, 0);
        room.addEntity(gem);
        room.addEntity(other);
        room.addRemoveEntities();
        room.definition[25, 8, 4] = room.definition[26, 8, 4] = 255;
        Engine.Frames(10);
        Assert.Contains(gem, room.findEntities<Gem>());
        Assert.DoesNotContain(other, room.findEntities<Gem>());
    }

    [Fact]
    public void the_altar_shows_only_when_the_clock_brings_its_light_round()
    {
        var txt = start();
        var p = enter(txt, txt.inside_cathedral, 6, 5);
        // From (6,5), Left presses the light switch, which lights the cathedral but leaves the
        // altar unseen.
        press(KeyCode.LeftArrow);                                  // the light switch at (5,5)
        Assert.False(txt.inside_cathedral.dark);
        Assert.Equal(' ', (char)txt.text.shown[25, 15, 0]);       // closed: the altar at (25,15) is not seen
        // 918 = 15·60 + 18, which is 3:18 PM.
        p.clock_time = 918;                                        // 3:18 PM: its light sits on it
        Engine.Frames(10);
        Assert.Equal(0xE9, txt.text.shown[25, 15, 0]);
    }
}
