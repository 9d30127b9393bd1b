/*
 * Drives a frog character and the text console used to talk to it. Its behaviour is a set of
 * action routines keyed by the shared FrogBrain.current_action and FrogBrain.action_delay. Each
 * routine runs on its own tick interval inside tick, and Vect2i.zero marks fruit_pos and
 * gorilla_pos as absent. The same tick reads the action button and the left mouse button to build
 * a short run of word glyphs from PermaState.words_owned. consoleTick maps the mouse onto that
 * word palette. renderTo draws the frog, the fruit and gorilla markers, and a console panel that
 * slides toward console_size_dest one row at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TXTWorld
{
    public class Frog : TXTEntity
    {
        /// <summary>
        /// Six scrolling rows of 65 columns; the bottom row holds the newest line.
        /// </summary>
        public const int console_size = 6;
        public const int console_width = 65;

        private const int action_nothing = 0;
        private const int action_wants_fruit = 1;
        private const int action_push_block = 2;
        private const int action_stand_on_block = 3;
        private const int action_find_lock = 4;
        private const int action_go_to_gallery = 5;
        private const int action_eat = 6;
        private const int action_explore = 7;
        private const int action_finish_exploring = 8;
        private const int action_dance = 9;
        private const int action_cure_stink = 10;
        private const int action_put_words = 11;

        /// <summary>
        /// Incremented once per tick; the action routines run only when it is a multiple of 2, 3,
        /// 7, 15 or 30.
        /// </summary>
        public int time = 0;

        public char[,] console = new char[console_width, console_size];
        /// <summary>
        /// The number of panel rows shown now. tick moves it one step toward console_size_dest on
        /// even cursor_timer values, and -1 hides the panel.
        /// </summary>
        public int visible_console_size = 0;
        public int console_size_dest = -1;

        /// <summary>
        /// Two characters long; the END handler strips the first 2 characters of input, which
        /// matches this prompt.
        /// </summary>
        public string prompt = "] ";
        /// <summary>
        /// The most word glyphs input can hold after the prompt; selecting one more overwrites the
        /// last.
        /// </summary>
        public int max_input = 3;
        public string input = String.Empty;

        public bool english_mode = false;
        /// <summary>
        /// Edge detection: each flag is set when a press is accepted and cleared only on release,
        /// so holding a button adds one word, not one per tick.
        /// </summary>
        public bool wait_for_release = false;
        public bool wait_for_mouse_release = false;
        /// <summary>
        /// Cycles through 0..40; the cursor is highlighted while it is below 20.
        /// </summary>
        public int cursor_timer = 0;

        public bool first = true;

        /// <summary>
        /// Dance direction; only x is set here.
        /// </summary>
        public Vect2i velocity;
        /// <summary>
        /// Where the gorilla marker is drawn; Vect2i.zero means there is no gorilla.
        /// </summary>
        public Vect2i gorilla_pos;

        /// <summary>
        /// Where the fruit marker is drawn; Vect2i.zero means there is no fruit, so neither marker
        /// can sit at (0,0).
        /// </summary>
        public Vect2i fruit_pos;

        public Frog(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
            this.frames_per_tick = 1;

            this.layer = 2;

            for (int y = 0; y < console_size; y++)
            {
                for (int x = 0; x < console_width; x++)
                {
                    this.console[x, y] = ' ';
                }
            }

            // input always begins with the prompt. RUB and END compare its length with
            // prompt.Length to tell whether any word was entered.
            this.input = this.prompt;
        }

        public void consoleNewline()
        {
            // Scrolls every row up by one, dropping row 0, then blanks the bottom row.
            for (int y = 0; y < console_size - 1; y++)
            {
                for (int x = 0; x < console_width; x++)
                {
                    this.console[x, y] = this.console[x, y + 1];
                }
            }

            for (int x = 0; x < console_width; x++)
            {
                this.console[x, console_size - 1] = ' ';
            }
        }

        public void consolePrint(char[] s)
        {
            // Every print starts on a fresh bottom line.
            this.consoleNewline();

            int i = 0;
            foreach (char c in s)
            {
                if (c != '\u00ff')
                {
                    this.console[i++, console_size - 1] = c;
                }
                else
                {
                    this.consoleNewline();
                    i = 0;
                }
            }
        }

        private int last_mouse_selected = -1;

        public void consolePrint(string s)
        {
            // Unless english_mode is set, the text first goes through FrogBrain.fromEnglish.
            if (!english_mode) s = FrogBrain.fromEnglish(s);

            // Wrapping at 59 columns keeps each line inside the 65-column buffer.
            string formatted = Tools.wrapText(s, console_width - 6, '\u00ff');
            
            this.consolePrint(formatted.ToCharArray());
        }

        public void fruited()
        {
            // Catching fruit counts only while the frog is asking for it; it then clears the
            // action and sets FrogBrain.eaten_fruit.
            if (FrogBrain.current_action == action_wants_fruit)
            {
                this.consolePrint("The frog rushes to catch the fruit and takes a bite. \"THANKS FRUIT,\" it says happily, holding up the fruit.");
                FrogBrain.current_action = action_nothing;
                FrogBrain.eaten_fruit = true;
            }
            else
            {
                this.consolePrint("The fruit bounces off the frog, who holds up the fruit you gave it. \"HAVE FRUIT,\" it explains.");
            }
        }

        public override void tick()
        {
            this.time++;

            Player player = this.room.findEntity<Player>();

            // Mouse hover is resolved before the press handling at the end of tick reads
            // player.selected_word.
            this.consoleTick(player);

            // Prints the greeting once, on the first tick that sees transmission mode.
            if (player.transmission_mode && !FrogBrain.noticed)
            {
                FrogBrain.noticed = true;
                this.consolePrint("The frog notices you. \"HUNGRY WANT FRUIT,\" it says, gesturing at the rotten fruit behind it.");
            }

            // The panel grows or shrinks one row per even cursor_timer value, so opening from 0 to
            // 6 rows takes about 12 ticks.
            if (cursor_timer % 2 == 0)
            {
                if (this.console_size_dest > this.visible_console_size)
                {
                    this.visible_console_size++;
                }

                if (this.console_size_dest < this.visible_console_size)
                {
                    this.visible_console_size--;
                }
            }

            if (this.time % 2 == 0)
            {
                if (FrogBrain.current_action == action_wants_fruit)
                {
                    ThrownFruit fruit = this.room.findEntity<ThrownFruit>();
                    if (fruit != null)
                    {
                        // The frog follows only a falling ThrownFruit (direction.y > 0) whose x is
                        // within 8..18, moving one column toward it per step.
                        if (fruit.direction.y > 0)
                        {
                            if (fruit.location.x >= 8 && fruit.location.x <= 18)
                            {
                                if (this.location.x < fruit.location.x)
                                {
                                    this.location.x += 1;
                                }

                                if (this.location.x > fruit.location.x)
                                {
                                    this.location.x -= 1;
                                }
                            }
                        }
                    }
                }
            }

            if (this.time % 7 == 0)
            {
                if (FrogBrain.current_action == action_dance)
                {
                    // If action_delay is already 0 the frog moves at once. Otherwise it is
                    // decremented and the frog waits until it reaches 0, so a delay of 3 holds it
                    // still for two 7-tick steps.
                    if (FrogBrain.action_delay == 0 || (--FrogBrain.action_delay) == 0)
                    {
                        // Bounces between x 7 and 17: moving left it turns at 7, and moving right
                        // it turns at 17.
                        if (this.velocity.x == 0) this.velocity.x = -1;
                        if (this.location.x > 16) this.velocity.x = -1;
                        if (this.location.x < 8) this.velocity.x = 1;

                        this.location += this.velocity;
                    }
                }
            }

            if (this.time % 3 == 0)
            {
                if (FrogBrain.current_action == action_eat)
                {
                    // The fruit slides one column right every 3 ticks until it meets the gorilla,
                    // and the death sound plays at the moment of contact.
                    if (this.fruit_pos != Vect2i.zero)
                    {
                        if (this.fruit_pos != this.gorilla_pos)
                        {
                            this.fruit_pos.x++;
                            if (this.fruit_pos == this.gorilla_pos)
                            {
                                if (PermaState.used_second_door) room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5));
                                else room.txt.sounds.play("smiledie");
                            }
                        }
                    }
                }
            }

            if (this.time % 30 == 0)
            {
                if (FrogBrain.current_action == action_explore)
                {
                    // Waits out action_delay, then climbs one row every 30 ticks until it reaches
                    // water.
                    if ((--FrogBrain.action_delay) < 0)
                    {
                        this.location.y--;

                        if (this.room.isWater(this.location))
                        {
                            if (PermaState.used_second_door) room.txt.sounds.play("splash IRL");
                            else room.txt.sounds.play("splash");
                        }
                    }
                }

                if (this.room.isWater(this.location))
                {
                    if (FrogBrain.current_action == action_explore)
                    {
                        // Reaching water switches to action_cure_stink with a delay of 10 and
                        // parks the frog at row -1. The cure_stink block below runs in the same
                        // tick and takes the delay to 9 right away.
                        FrogBrain.current_action = action_cure_stink;
                        this.location.y = -1;
                        FrogBrain.action_delay = 10;
                    }
                }

                if (FrogBrain.current_action == action_cure_stink)
                {
                    // With the delay at 9 after the switch, this fires on the sixth later 30-tick
                    // step, when the delay reaches 3.
                    if ((--FrogBrain.action_delay) == 3)
                    {
                        // Steps one column left to avoid the Player's column. If that cell is
                        // solid, it moves two columns right from there.
                        if (this.location.x == player.location.x)
                        {
                            this.location.x -= 1;
                        }

                        if (this.room.solidAt(this.location, false, false, false))
                        {
                            this.location.x += 2;
                        }

                        // The frog reappears at row 6 and drops a Word one row above itself.
                        this.location.y = 6;

                        this.consolePrint("The frog places a purple " + (char)247 + " at the shore, then vanishes again.");
                        this.room.addEntity(new Word(this.location + new Vect2i(0, -1), this.room, 247, 14, 0, 1));
                    }
                }

                // Four more steps after the drop (2, 1, 0, -1) end the sequence and hide the frog
                // at row -1 again.
                if (FrogBrain.current_action == action_cure_stink && FrogBrain.action_delay < 0)
                {
                    FrogBrain.current_action = action_put_words;
                    this.location.y = -1;
                }
            }

            if (this.time % 15 == 0)
            {
                if (FrogBrain.current_action == action_push_block)
                {
                    // Pushes up until row 11, then left until column 6, then finishes. The push
                    // sound plays on left pushes once x, checked after the push, is below 8.
                    if (this.location.y > 11)
                    {
                        this.push(new Vect2i(0, -1));
                    }
                    else if (this.location.x > 6)
                    {
                        this.push(new Vect2i(-1, 0));

                        if (this.location.x < 8)
                        {
                            if (PermaState.used_second_door) room.txt.sounds.play("push IRL");
                            else room.txt.sounds.play("push");
                        }
                    }
                    else
                    {
                        FrogBrain.current_action = action_finish_exploring;
                    }
                }

                if (FrogBrain.current_action == action_stand_on_block)
                {
                    // Uses the first Key found. It matches rows first, then moves left; once rows
                    // match and it is not to the right of the key, it takes the key.
                    Key k = this.room.findEntity<Key>();

                    if (this.location.y > k.location.y)
                    {
                        this.location.y -= 1;
                    }
                    else if (this.location.y < k.location.y)
                    {
                        this.location.y += 1;
                    }
                    else if (this.location.x > k.location.x)
                    {
                        this.location.x -= 1;
                    }
                    else
                    {
                        k.remove = true;

                        if (PermaState.used_second_door) room.txt.sounds.play("getkey IRL");
                        else room.txt.sounds.play("getkey");

                        FrogBrain.current_action = action_finish_exploring;
                    }
                }

                if (FrogBrain.current_action == action_go_to_gallery)
                {
                    Crate crate = null;

                    // Picks the last Crate found with fgc 12.
                    foreach (Crate c in this.room.findEntities<Crate>())
                    {
                        if (c.fgc == 12)
                        {
                            crate = c;
                        }
                    }

                    if (this.location.y > crate.location.y)
                    {
                        this.location.y -= 1;
                    }
                    else
                    {
                        // When the frog is directly left of the crate the action ends, but the
                        // push below still runs in this same step.
                        if (this.location.x + 1 == crate.location.x)
                        {
                            FrogBrain.current_action = action_finish_exploring;
                            if (PermaState.used_second_door) room.txt.sounds.play("push IRL");
                            else room.txt.sounds.play("push");
                        }

                        this.push(new Vect2i(1, 0));
                    }
                }

                if (FrogBrain.current_action == action_eat)
                {
                    // Walks down to the gorilla's row, then on the next step moves one column
                    // right and drops the fruit there.
                    if (this.fruit_pos == Vect2i.zero && this.location.y < this.gorilla_pos.y)
                    {
                        this.location.y += 1;
                    }
                    else if (this.fruit_pos == Vect2i.zero)
                    {
                        fruit_pos = this.location = this.location + new Vect2i(1, 0);
                    }
                    else if (this.fruit_pos == this.gorilla_pos)
                    {
                        // These steps run only when time is a multiple of 15, so time % 30 is 0 or
                        // 15. The gorilla therefore alternates one step right and one step down,
                        // with the fruit riding on it. When it reaches row 20, both markers are
                        // cleared.
                        if (this.time % 30 == 0)
                        {
                            this.gorilla_pos.x++;
                        }
                        else if (this.time % 30 == 15)
                        {
                            this.gorilla_pos.y++;
                        }

                        this.fruit_pos = this.gorilla_pos;
                        if (this.gorilla_pos.y == 20)
                        {
                            this.gorilla_pos = Vect2i.zero;
                            this.fruit_pos = Vect2i.zero;
                            FrogBrain.current_action = action_finish_exploring;
                        }
                    }
                }

                if (FrogBrain.current_action == action_find_lock)
                {
                    // The gorilla appears at (27,16) and walks on alternating steps, left to
                    // column 20 and up to row 12. It stops at (20,12), because movement ends once
                    // x reaches 20.
                    if (this.gorilla_pos == Vect2i.zero)
                    {
                        this.gorilla_pos = new Vect2i(27, 16);
                    }
                    else if (this.gorilla_pos.x > 20 && this.gorilla_pos.y > 9)
                    {
                        if (this.time % 30 == 0 && this.gorilla_pos.x > 20)
                        {
                            this.gorilla_pos.x--;
                        }
                        else if (this.time % 30 == 15 && this.gorilla_pos.y > 12)
                        {
                            this.gorilla_pos.y--;
                        }
                    }

                    Lock lock2 = null;

                    // Picks the last Lock found with bgc 9.
                    foreach (Lock l in this.room.findEntities<Lock>())
                    {
                        if (l.bgc == 9)
                        {
                            lock2 = l;
                        }
                    }

                    // Matches the lock's row, then walks right until it is no longer left of the
                    // lock. It then removes the lock and starts the dance.
                    if (this.location.y > lock2.location.y)
                    {
                        this.location.y -= 1;
                    }
                    else if (this.location.y < lock2.location.y)
                    {
                        this.location.y += 1;
                    }
                    else if (this.location.x < lock2.location.x)
                    {
                        this.location.x += 1;
                    }
                    else
                    {
                        lock2.remove = true;
                        if (PermaState.used_second_door) room.txt.sounds.play("openlock IRL");
                        else room.txt.sounds.play("openlock");

                        FrogBrain.current_action = action_dance;
                        this.consolePrint("Suddenly a gorilla runs up and the frog freaks out. \"GORILLA HUNGRY WANT ME!\" it shouts.");
                    }
                }

                if (FrogBrain.current_action == action_finish_exploring)
                {
                    // Walks back to column 11, then goes idle.
                    if (this.location.x < 11)
                    {
                        this.location.x += 1;
                    }
                    else if (this.location.x > 11)
                    {
                        this.location.x -= 1;
                    }
                    else
                    {
                        FrogBrain.current_action = action_nothing;
                    }
                }
            }

            if (!FrogBrain.green_crate_pushed)
            {
                // Latched once: as soon as the first Key found has y greater than 8,
                // green_crate_pushed stays true.
                if (this.room.findEntity<Key>().location.y > 8)
                {
                    FrogBrain.green_crate_pushed = true;
                }
            }

            if ((++this.cursor_timer) > 40)
            {
                this.cursor_timer = 0;
            }

            if (!player.action_button)
            {
                this.wait_for_release = false;
            }

            if (!InputHandler.mouse_buttons[0])
            {
                this.wait_for_mouse_release = false;
            }
            
            // A press counts when either the action button or the left mouse button goes down
            // after being released.
            if ((player.action_button && !this.wait_for_release) || (InputHandler.mouse_buttons[0] && !this.wait_for_mouse_release))
            {
                // Input is accepted only while the frog is idle, wanting fruit, walking back or
                // dancing.
                if (FrogBrain.current_action == action_wants_fruit || FrogBrain.current_action == action_finish_exploring || FrogBrain.current_action == action_nothing || FrogBrain.current_action == action_dance)
                {
					cursor_timer = 0;

                    this.wait_for_release = true;
                    this.wait_for_mouse_release = true;

                    // selected_word indexes words_owned. The two indices just past the end are RUB
                    // (Count) and END (Count + 1), matching the layout in consoleTick and
                    // renderTo.
                    if (player.selected_word == PermaState.words_owned.Count)
                    {
                        // With only the prompt left there is nothing to delete, so RUB just plays
                        // the bump sound.
                        if (this.input.Length == this.prompt.Length)
                        {
                            this.room.txt.playBump();
                        }
                        else
                        {
                            this.input = this.input.Substring(0, this.input.Length - 1);
                        }
                    }
                    else if (player.selected_word == PermaState.words_owned.Count + 1)
                    {
                        if (this.input.Length == this.prompt.Length)
                        {
                            this.room.txt.playBump();
                        }
                        else
                        {
                            // Drops the two prompt characters. Each remaining char is a word glyph
                            // code; it is echoed in English and the list is passed to
                            // FrogBrain.respondTo.
                            this.input = this.input.Substring(2);

                            List<int> input_chars = new List<int>();
                            string english = String.Empty;

                            foreach (int chr in this.input)
                            {
                                input_chars.Add(chr);
                                english += FrogBrain.toEnglish(chr) + " ";
                            }

                            this.consolePrint("\"" + english + ",\" you say.");

                            string resp = FrogBrain.respondTo(input_chars, false);
                            this.consolePrint(resp);

                            this.input = this.prompt;
                        }
                    }
                    else if (player.selected_word >= 0)
                    {
                        // With prompt length 2 and max_input 3 the limit is 5 characters. Choosing
                        // a fourth word replaces the third, so words A, B, C then D leave the
                        // prompt followed by A, B, D.
                        if (this.input.Length > this.prompt.Length + max_input - 1)
                        {
                            this.input = this.input.Substring(0, this.prompt.Length + max_input - 1) + (char)PermaState.words_owned[player.selected_word];
                        }
                        else
                        {
                            this.input += (char)PermaState.words_owned[player.selected_word];
                        }
                    }
                }
            }
        }

        public void consoleTick(Player p)
        {
            // Lays out the word palette exactly as renderTo draws it and records which item the
            // mouse tile is over.
            GridRenderer gr = this.room.txt.text;
            Vect2i mouse_tile = gr.tileAtScreenPosition(InputHandler.mouse);

            int wx = console_width - 4;

            // Words start at column 61 on row 23 - visible_console_size, two columns apart, and
            // each is clickable over three columns. Once x reaches 78 the layout wraps to the next
            // row, giving 9 words per row.
            int y = 23 - visible_console_size;
            int x = wx;

            int i = 0;
            int selected = -1;
            foreach (int chr in PermaState.words_owned)
            {
                if (mouse_tile.y == y && (mouse_tile.x >= (x - 1) && mouse_tile.x <= (x + 1)))
                {
                    selected = i;
                }

                i++;

                x += 2;
                if (x >= 80 - 1 - 1)
                {
                    x = wx;
                    y++;
                }
            }

            // RUB covers columns 64..69 and END covers 70..75 on row 26 - visible_console_size,
            // matching the labels drawn in renderTo.
            y = 26 - visible_console_size;

            if (mouse_tile.y == y && (mouse_tile.x >= (wx + 3) && mouse_tile.x <= (wx + 3 + 5)))
            {
                selected = i;
            }

            if (mouse_tile.y == y && (mouse_tile.x >= (wx + 9) && mouse_tile.x <= (wx + 9 + 5)))
            {
                selected = i + 1;
            }

            if (selected >= 0)
            {
                // selected_word is written only when the hovered item changes, so a mouse resting
                // on one item does not rewrite it every tick.
                if (selected != this.last_mouse_selected)
                {
                    last_mouse_selected = selected;
                    p.selected_word = selected;
                }
            }
        }

        public override void renderTo(GridRenderer gr)
        {
            Player player = this.room.findEntity<Player>();

            // The frog's own glyph is skipped while action_delay is exactly 10.
            if (FrogBrain.action_delay != 10) base.renderTo(gr);

            if (this.fruit_pos != Vect2i.zero)
            {
                gr.writeChar(this.fruit_pos, (char)235, 10);
            }

            if (this.gorilla_pos != Vect2i.zero)
            {
                gr.writeChar(this.gorilla_pos, (char)5, 5);
            }

            // -1 means hidden: only the frog and its markers are drawn.
            if (this.visible_console_size == -1)
                return;

            int xx = 0;
            for (; xx < 80; xx++)
            {
                for (int cy = -1; cy < this.visible_console_size; cy++)
                {
                    char c = ' ';

                    if (cy == -1)
                        c = '=';

                    // Clears the bottom visible_console_size rows across 80 columns, plus a '='
                    // border row just above them.
                    int yy = cy + gr.map_height - this.visible_console_size;

                    gr.framebuffer[xx, yy, 0] = c;
                    gr.framebuffer[xx, yy, 1] = 2;
                    gr.framebuffer[xx, yy, 2] = 0;
                }
            }
            
            // Console rows 1 up to visible_console_size - 1 fill the panel above the input line,
            // so row 0 of the buffer is never drawn; at size 6, rows 1..5 appear.
            int base_y = gr.map_height - this.visible_console_size - 1;

            for (int cy = 1; cy < this.visible_console_size; cy++)
            {
                for (int cx = 0; cx < console_width; cx++)
                {
                    gr.framebuffer[cx, base_y + cy, 0] = this.console[cx, cy];
                    gr.framebuffer[cx, base_y + cy, 1] = 2;
                    gr.framebuffer[cx, base_y + cy, 2] = 0;
                }
            }

            if (this.visible_console_size == 0)
            {
                return;
            }

            xx = 0;
            foreach (char c in this.input)
            {
                gr.framebuffer[xx++, base_y + visible_console_size, 0] = c;
            }

            // The cursor sits after the last character, or on the last character once input is
            // full at 5 characters.
            int cursor_at = this.input.Length;
            if (cursor_at >= this.prompt.Length + this.max_input)
            {
                cursor_at--;
            }

            gr.framebuffer[cursor_at, base_y + visible_console_size, 2] = (this.cursor_timer < 20) ? 1 : 0;

            // Uses the same layout as consoleTick; the selected word gets background 1 with a
            // padded space on each side.
            int gems_x = console_width - 4;
            int x = gems_x;
            int y = 23 - this.visible_console_size;

            int i = 0;
            foreach(int chr in PermaState.words_owned)
            {
                gr.writeChar(new Vect2i(x, y), (char)chr, 2);
                
                if (i == player.selected_word)
                {
                    gr.writeChar(new Vect2i(x, y), (char)chr, 2, 1);
                    gr.writeChar(new Vect2i(x - 1, y), ' ', 2, 1);
                    gr.writeChar(new Vect2i(x + 1, y), ' ', 2, 1);
                }

                i++;

                x += 2;
                if (x >= 80 - 1 - 1)
                {
                    x = gems_x;
                    y++;
                }
            }

            y = 26 - this.visible_console_size;

            // Draws the RUB and END labels at columns 64 and 70. Here i equals words_owned.Count,
            // matching the RUB and END indices used in tick.
            gr.renderText(new Vect2i(console_width - 0x1, y), " RUB ", 0x2, player.selected_word == i ? 0x1 : 0x0);
            gr.renderText(new Vect2i(console_width + 0x5, y), " END ", 0x2, player.selected_word == (i + 1) ? 0x1 : 0x0);
        }
    }
}
