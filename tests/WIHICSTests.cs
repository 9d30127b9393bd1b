/*
 * Drives the WIHICS game through a Conductor on a freshly reset engine, pressing keys through the
 * host and reading characters back out of the text grid's framebuffer. PlayCase chains Choose
 * calls: each waits for the typewriter to empty, finds the wanted menu line and the highlighted
 * row, presses arrows and Return, and hands back the queued text. Clues are pulled from that text
 * with regexes and, at the fourth stop, entered into the case file. The last two tests check
 * Suspect.matches and the Terminal's typing, wrapping, scrolling and cursor drawing directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using States;
using WIHICS;
using Xunit;

// WIHICS played through the Conductor with keys, as the runner plays it; then the rules it rests on.
[Collection("engine")]
public class WIHICSTests
{
    /// <summary>
    /// Resets the engine, loads the Conductor's assembly and only then calls Init; seeding Random
    /// makes a given seed replay the same case. One frame lets the new Conductor start start_state.
    /// </summary>
    static Conductor StartConductor(string state, int seed = 1)
    {
        Engine.Reset();
        System.AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        Random.InitState(seed);
        var conductor = new GameObject("Conductor").AddComponent<Conductor>();
        conductor.start_state = state;
        Engine.Frame();
        return conductor;
    }

    static void Press(KeyCode key) { Host.Command("press " + key); }   // the runner's press: 2 frames down, 2 up

    // lets the typewriter finish what it was given
    static void WaitForText(Terminal t)
    {
        // The 20000-frame cap ends the wait even if the queue never drains.
        for (int i = 0; i < 20000 && t.print_queue.Length > 0; i++) Engine.Frame();
        Engine.Frame();
    }

    static string Row(GridRenderer g, int y, int left, int right)
    {
        var chars = new char[right - left];
        // Channel 0 holds character codes less printable_offset; with an offset of 32, a stored 33
        // reads back as 'A'.
        for (int x = left; x < right; x++) chars[x - left] = (char)(g.framebuffer[x, y, 0] + g.printable_offset);
        return new string(chars).Trim();
    }

    // picks a menu line the way a player does: reads the menu box, moves the inverted bar, presses Return;
    // gives back what the choice queued on the typewriter
    static string Choose(WIHICS.WIHICS w, string label)
    {
        WaitForText(w);
        // The menu box spans rows 32 to 37 and columns 41 to 66.
        var lines = Enumerable.Range(32, 6).Select(y => Row(w.text, y, 41, 67)).ToList();
        int want = lines.FindIndex(l => l.StartsWith(label));
        // The highlighted line is the row whose colour channel is 0 at column 41; subtracting 32
        // gives its index in the menu.
        int at = Enumerable.Range(32, 6).First(y => w.text.framebuffer[41, y, 1] == 0) - 32;
        Assert.True(want >= 0, label + " not in menu: " + string.Join("|", lines));
        // Only DownArrow is pressed, so the wanted line must sit at or below the bar.
        for (; at < want; at++) Press(KeyCode.DownArrow);
        string before = w.print_queue;
        Press(KeyCode.Return);
        // Returns the whole queue, earlier text included, with newlines as spaces, and an empty
        // string when Return queued nothing.
        return w.print_queue.Length > before.Length ? w.print_queue.Replace("\n", " ") : "";
    }

    static string Find(string text, string pattern)
    {
        var m = Regex.Match(text, pattern);
        // Gives the first group that took part, so either alternative of a pattern such as "had
        // (\w+) hair|hair was (\w+)" yields the colour; null when nothing matches.
        return m.Success ? m.Groups.Cast<Group>().Skip(1).First(g => g.Success).Value : null;
    }

    // follows the informants' and witnesses' clues to the hideout; with the case file filled in, a warrant
    static string PlayCase(bool fill_case_file, out WIHICS.WIHICS w, out Conductor c, int seed = 1)
    {
        c = StartConductor("WIHICS.WIHICS", seed);
        w = (WIHICS.WIHICS)c.top();
        string news = w.print_queue.Replace("\n", " ");
        Assert.Contains("been kidnapped from", news);
        // The pronoun in the news flash is the only clue to the suspect's sex.
        string sex = news.Contains(" her hideout") ? "Female" : "Male";
        string hair = null, eyes = null, hobby = null, author = null;
        for (int stop = 0; stop < 4; stop++)
        {
            string heard = Choose(w, "Talk to witness") + Choose(w, "Talk to informant");
            Assert.Contains("Informant: ", heard);
            // ?? keeps the first clue found and ignores later repeats.
            hair = hair ?? Find(heard, @"had (\w+) hair|hair was (\w+)");
            eyes = eyes ?? Find(heard, @"had (\w+) eyes|eyes were (\w+)");
            hobby = hobby ?? Find(heard, @"likes (\w+)|talked about (\w+)|gear for (\w+)");
            author = author ?? Find(heard, @"book by ([\w ]+)\.");
            string next = Find(heard, @"(?:way to|map of) (Place \w)");
            if (stop == 3 && fill_case_file)
            {
                Choose(w, "Edit suspect case file");
                foreach (var f in new[] { ("Sex", sex), ("Eyes", eyes), ("Hair", hair), ("Hobby", hobby), ("Fav. Author", author) })
                {
                    Choose(w, f.Item1 + ":");
                    // Menu values are capitalised, e.g. "red" becomes "Red".
                    Choose(w, char.ToUpper(f.Item2[0]) + f.Item2.Substring(1));
                }
                Assert.Contains("You have a warrant to arrest", Choose(w, "Return to menu"));
            }
            Choose(w, "Depart");
            Assert.Contains("You arrive in " + next, Choose(w, next));
        }
        return w.print_queue.Replace("\n", " ");
    }

    [Fact]
    public void A_case_from_the_news_flash_to_the_arrest()
    {
        PermaState.found_compass = false;
        string ending = PlayCase(true, out var w, out var c);
        Assert.Contains("Good work, detective!", ending);
        Assert.Contains("blip", w.sounds.clips.Keys);
        WaitForText(w);
        Assert.Contains("Good work, detective!", string.Join(" ", Enumerable.Range(10, 21).Select(y => Row(w.text, y, 15, 35))));
        Assert.True(PermaState.found_compass);
        Assert.Contains(Conductor.eg.entities, e => e is AwardItem a && a.item == 4);
        // Waits out the ending, the transition and two more frames, after which the Conductor has
        // no state left.
        Engine.Frames(300 + Conductor.TRANSITION_TICKS + 2);
        Assert.Null(c.top());
    }

    [Fact]
    public void Without_a_warrant_the_kidnapper_goes_free()
    {
        string ending = PlayCase(false, out var w, out var c, 2);
        Assert.Contains("you don't have a warrant", ending);
        Assert.Contains("Better luck next time!", ending);
    }

    [Fact]
    public void A_suspect_matches_strictly_on_every_feature_and_loosely_on_the_known_ones()
    {
        var thief = new Suspect("Thief A", "Male", "Red", "Blue", "Chess", "Ann Ames");
        // A different name still matches, so strict matching compares every feature but the name.
        Assert.True(thief.matches(new Suspect("Thief C", "Male", "Red", "Blue", "Chess", "Ann Ames"), true));
        Assert.False(thief.matches(new Suspect("Thief A", "Male", "Red", "Blue", "Golf", "Ann Ames"), true));
        // In strict mode an empty feature counts as a mismatch.
        Assert.False(thief.matches(new Suspect("", "Male", "", "", "", ""), true));

        // In loose mode empty features are unknown and pass.
        Assert.True(thief.matches(new Suspect("", "", "", "", "", ""), false));
        Assert.True(thief.matches(new Suspect("", "Male", "Red", "", "", "Ann Ames"), false));
        Assert.False(thief.matches(new Suspect("", "Male", "Black", "", "", ""), false));
        Assert.False(thief.matches(new Suspect("", "Female", "", "", "", ""), false));
    }

    [Fact]
    public void The_terminal_types_wraps_and_scrolls_inside_its_window()
    {
        StartConductor("");
        var t = new Terminal("Common/C64 Text Grid");
        t.text.printable_offset = 32;
        t.fgc = 0; t.bgc = 1;
        t.scroll_tl = new Vect2i(2, 1);
        t.scroll_size = new Vect2i(6, 3);
        t.scrollBy(3);
        t.cursor_at = new Vect2i(2, 3);
        t.queue_frames_per_char = 3;
        t.queuePrint("one two three");
        // The window is 6 wide, so "one two" (7 chars) cannot share a line and each word gets its
        // own.
        Assert.Equal("one\ntwo\nthree", t.print_queue);                // words wrap to the window's width

        t.tick();
        Assert.Equal("o", Row(t.text, 3, 2, 8));
        t.tick(); t.tick();
        Assert.Equal("o", Row(t.text, 3, 2, 8));                         // one char every 3 ticks
        t.tick();
        Assert.Equal("on", Row(t.text, 3, 2, 8));
        while (t.print_queue.Length > 0) t.tick();

        // a line that runs past the right edge breaks there; each new line scrolls the window up; nothing outside it moves
        foreach (char ch in "abcdefghij") t.printChar(ch);
        // "three" ends at column 6, so 'a' takes column 7, the last in the window; "bcdefg" fills
        // the next line and "hij" starts a third, scrolling "one" and "two" out.
        Assert.Equal(new[] { "threea", "bcdefg", "hij" }, Enumerable.Range(1, 3).Select(y => Row(t.text, y, 2, 8)));
        Assert.Equal(new Vect2i(5, 3), t.cursor_at);
        Assert.Equal(0, t.text.framebuffer[2, 1, 1]);
        Assert.Equal(1, t.text.framebuffer[7, 3, 2]);                      // blank paper in the print colours
        Assert.Equal("", Row(t.text, 0, 0, 80) + Row(t.text, 4, 0, 80));

        t.cursor_char = 63;
        t.cursor_blink_length = -1;
        t.draw();
        // 63 plus the offset 32 is 95, '_'; the framebuffer under it still holds a space.
        Assert.Equal('_', (char)(t.text.shown[5, 3, 0] + 32));              // the cursor is drawn into the grid shown
        Assert.Equal(' ', (char)(t.text.framebuffer[5, 3, 0] + 32));
    }
}
