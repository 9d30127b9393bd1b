/*
 * Runs the player entity: movement, sword, jumping, item use, the on-screen side panel and the
 * watch. `tick` does the per-frame work. It queues raw movement and sword input and only acts once
 * every `frames_per_step` frames. On those steps it calls exactly one of `snakeMove`, `iceMove` or
 * `move` for the current game mode, then `updateSword`, then throwing. Most other members
 * communicate through shared fields: `movement`, `last_actual_move`, `sword_dir`/`sword_offset`
 * (mirrored into `solid_offsets[1]`), the bump debounce, and `PermaState` flags that are saved as
 * soon as they change. `everything_but_move_timeout` counts frames rather than steps. It throttles
 * the slower per-step work to about once every five frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace TXTWorld
{
	public class Player : LightSource
	{
		public Vect2i last_nonzero_literal_input = new Vect2i(0, 1);
		public int sword_flash_timeout;
		/// <summary>
		/// Position that `resetLocation` returns to when it is called without a destination; it is
		/// only replaced when `resetLocation` is given one.
		/// </summary>
		public Vect2i start_of_room;
		public bool holding_bridge_at_start_of_room;
		public bool has_sword;
		public bool has_boots;
		public bool has_candle;
		public bool has_soapstone;
		public bool transmission_mode;
		public bool boots_on;
		public int show_candle_for;
		public int move_timeout;
		public int spin_timeout;
		public int selected_word;
		/// <summary>
		/// Cell relative to `location` that the sword occupies, is drawn at and hits; derived from
		/// `sword_dir` by `vect2FromSwordDir`.
		/// </summary>
		public Vect2i sword_offset;
		public int gems;
		public int fruit;
		public Vect2i movement;
		public Vect2i last_movement;
		public Vect2i secondary_movement;
		public int local_tick_timeout;
		public bool action_button;
		public bool throw_button;
		public int jump_grace_period;
		public int sword_rotate;
		public Vect2i literal_movement_input;
		public Vect2i last_actual_move;
		public Vect2i last_last_actual_move;
		/// <summary>
		/// Parallel to `snake_under_wall`: index i holds a wall cell, and the same index in the
		/// other list holds the tile it covered.
		/// </summary>
		public List<Vect2i> snake_walls = new List<Vect2i>();
		/// <summary>
		/// first is the covered character; second packs the colours as bgc*16+fgc, e.g. fgc 7 and
		/// bgc 1 become 23.
		/// </summary>
		public List<Pair<int, int>> snake_under_wall = new List<Pair<int, int>>();
		/// <summary>
		/// Maximum number of snake walls kept; eating edible entities raises it and `leaveWall`
		/// trims the oldest beyond it.
		/// </summary>
		public int snake_wall_count = 5;
		public int orange_keys;
		public bool orange_keys_brown;
		public static ArrayList stories;
		public int score;
		public int jump_segment;
		public bool eat_bump;
		public bool fruit_known;
		public bool torch_message;
		public bool arrested;
		public int clock_mode;
		public int clock_blink;
		public int clock_mode_timeout;
		public int clock_timeout;
		public int clock_alarm_timeout;
		public bool vim_mode;
		public int flash_turbo;
		public int bump_debounce;
		public Bridge bridge_held;
		/// <summary>
		/// Used as a screen row of the time machine panel, as the palette slot for the player's
		/// colour, and as a column bound in the room-colour cycling in `tick`.
		/// </summary>
		public const int time_machine_height = 17;
		public float max_light_radius = 4.5f;
		public Vect2i sliding = Vect2i.zero;
		public int compass_max_timeout = 30;
		public int compass_timeout = 30;
		public int sword_flash_speed = -1;
		public int sword_at_start_of_room = -1;
		public Vect2i bridge_location_at_start_of_room = Vect2i.zero;
		/// <summary>
		/// -1 means no autospin; a positive value is fuel, spent one per slow tick in `tick`; the
		/// panel fuel bar shows one cell per 20 units.
		/// </summary>
		public int autospin = -1;
		/// <summary>
		/// Steps a held direction waits after its first move before repeating; see the repeat
		/// counter in `move`.
		/// </summary>
		public int move_delay = 4;
		public int frames_per_step = 5;
		public int spin_delay = 4;
		public List<int> words_found_this_game = new List<int>();
		public int spin_dir = 1;
		public int sword_dir = -1;
		public Vect2i facing_dir = new Vect2i(1, 0);
		/// <summary>
		/// Raw input changes recorded every frame; `tick` only appends a value that differs from
		/// the last one queued, and consumes one entry per step so short taps between steps are not
		/// lost.
		/// </summary>
		public List<Vect2i> movement_queue = new List<Vect2i>();
		public List<int> sword_queue = new List<int>();
		public bool throw_released = true;
		/// <summary>
		/// Recency list of raw inputs, the newest at the end and each direction at most once; a
		/// larger `IndexOf` means pressed more recently, which drives turn tie-breaks.
		/// </summary>
		public List<Vect2i> last_literal_moves = new List<Vect2i>();
		/// <summary>
		/// Indexed by colour: a lock's bgc selects the key it needs, and the panel draws key i in
		/// colour i.
		/// </summary>
		public bool[] keys = new bool[16];
		/// <summary>
		/// Frame countdown gating bump debounce, autospin, the clock, throwing and gravity; reset
		/// to 5 at the end of a step once it has reached zero or below.
		/// </summary>
		public int everything_but_move_timeout = 5;
		/// <summary>
		/// Minutes since midnight, wrapped at 1440 by `tickClock`; 1396 gives hour 1396/60 = 23.
		/// </summary>
		public int clock_time = 1396;
		public int clock_alarm = 1426;
		public bool alarm_on = true;
		/// <summary>
		/// One-shot message flags for this player instance, so each "blocked" message appears only
		/// once.
		/// </summary>
		private bool crate_blocked_message = false;
		private bool boulder_blocked_message = false;
		private bool wrong_slider_message = false;
		private bool slider_blocked_message = false;
		/// <summary>
		/// Direction of the last bump sound; the same direction stays silent until the player
		/// actually moves, because `moveBy` clears this.
		/// </summary>
		private Vect2i last_bump_dir = Vect2i.zero;
		/// <summary>
		/// Sets the player's colour through palette slot 17, filled from `PermaState.face_color`,
		/// then restores keys 11 and 15 if they were found before. It also hands out the sword at
		/// once in autosword mode.
		/// </summary>
		public Player (Vect2i location, Room room, int chr, int fgc, int bgc) : base (location, room, chr, fgc, bgc)
		{
			alarm_on = ! PermaState.alarm_off;
			light_radius = max_light_radius;
			layer = 1;
			frames_per_tick = 1;
			this.fgc = time_machine_height;
			room.txt.text.clut [time_machine_height] = new Color (PermaState.face_color [0], PermaState.face_color [1], PermaState.face_color [2]);
			room.txt.current_room = room.position_in_world;
			start_of_room = location;
			sword_at_start_of_room = sword_dir;
			is_pushable = true;
			if (PermaState.found_keys.Contains (11))
				keys [11] = true;
			if (PermaState.found_keys.Contains (15))
				keys [15] = true;
			if (this.room.txt.autosword_mode)
				takeSword ();
		}
		/// <summary>
		/// Stories load once into a static list. A word plays the story at the same index it has in
		/// `word_order`; entry [0] is the speech name and [1] the subtitle list. A word absent from
		/// `word_order` plays nothing.
		/// </summary>
		public static void playStory (int word)
		{
			if (stories == null)
				stories = (ArrayList)MiniJSON.jsonDecode (Assets.load<TextAsset> ("Korn/stories.json").text);
			for (int i = 0; i < word_order.Length; i++) {
				if (word_order [i] == word) {
					var li = (ArrayList)stories [i];
					string str = (string)li [0];
					SpeechHandler.play (str, 1);
					Conductor.setSubs ((ArrayList)li [1], SpeechHandler.speech_src);
				}
			}
		}
		/// <summary>
		/// Records one half of a word (half 0 or 1) in the persistent sets. The story plays and the
		/// game saves only on the call that completes both halves. Any other half value adds no
		/// half but still marks the word owned.
		/// </summary>
		public void addWord (int word, int half = 0)
		{
			// Captured before adding, so a repeat of an already complete word does not replay its
			// story.
			bool already_had = PermaState.word_as.Contains (word) && PermaState.word_bs.Contains (word);
			if (half == 0) {
				if (! PermaState.word_as.Contains (word))
					PermaState.word_as.Add (word);
			} else if (half == 1) {
				if (! PermaState.word_bs.Contains (word))
					PermaState.word_bs.Add (word);
			}
			if (! already_had && PermaState.word_as.Contains (word) && PermaState.word_bs.Contains (word)) {
				playStory (word);
				PermaState.save (true);
			}
			if (! PermaState.words_owned.Contains (word)) {
				PermaState.words_owned.Add (word);
				// Kept sorted because the panel lists owned words in this order.
				PermaState.words_owned.Sort ();
				PermaState.save (true);
			}
			if (! words_found_this_game.Contains (word))
				words_found_this_game.Add (word);
		}
		/// <summary>
		/// Clears `last_bump_dir` whenever the move really changed position, so bumping the same
		/// wall again after moving sounds again.
		/// </summary>
		public override void moveBy (Vect2i v, bool push = false)
		{
			var old = location;
			base.moveBy (v, push);
			if (location != old)
				last_bump_dir = Vect2i.zero;
		}
		/// <summary>
		/// Inverse of `vect2FromSwordDir` over the eight directions; returns -1 for any vector that
		/// is not one of them.
		/// </summary>
		public int swordDirFromVect2 (Vect2i v)
		{
			for (int i = 0; i < 8; i++) {
				if (vect2FromSwordDir (i) == v)
					return i;
			}
			return - 1;
		}
		/// <summary>
		/// Even directions start from straight up (0,-1) and odd ones from the diagonal (1,-1),
		/// then apply one ccw turn for every two steps past 1. Dirs 0–1 get no turn, 2–3 one, 4–5
		/// two and 6–7 three.
		/// </summary>
		public Vect2i vect2FromSwordDir (int dir)
		{
			Vect2i v;
			if (dir % 2 == 0)
				v = new Vect2i (0, - 1);
			else
				v = new Vect2i (1, - 1);
			for (int i = 1; i < dir; i += 2)
				v = v.ccw ();
			return v;
		}
		/// <summary>
		/// Turns the sword by dir steps, wrapped into 0..7; dir 0 just rechecks the current
		/// direction. A blocked result restores the old direction. Autospin then reverses
		/// `spin_dir`, and manual turns play a debounced bump. Manual turns are ignored while
		/// autospin fuel remains.
		/// </summary>
		public void rotateSword (int dir, bool auto = false)
		{
			if (! has_sword || transmission_mode)
				return;
			if (autospin > 0 && ! auto)
				return;
			int old_sword_dir = sword_dir;
			var old_sword_offset = sword_offset;
			sword_dir += dir;
			// Set before the collision test, so even a blocked turn counts as a turn-based action
			// for the room.
			room.turn_based_tick = true;
			while (sword_dir < 0)
				sword_dir += 8;
			while (sword_dir > 7)
				sword_dir -= 8;
			sword_offset = vect2FromSwordDir (sword_dir);
			if (room.solidAt (location + sword_offset, true, false, true)) {
				sword_offset = old_sword_offset;
				sword_dir = old_sword_dir;
				if (auto)
					spin_dir = -spin_dir;
				else if (bump_debounce == 0 && ! eat_bump) {
					this.bump_debounce = 5;
					room.txt.playBump ();
				}
				return;
			}
			// The collision shape treats slot 1 of `solid_offsets` as the sword cell, so it must
			// follow every accepted turn.
			solid_offsets [1] = sword_offset;
		}
		/// <summary>
		/// Draws the side panel to the right of the play area, column 59 onward. Most rows advance
		/// `y` with `y++`, so any line that is skipped closes the gap below it.
		/// </summary>
		public void drawHud (GridRenderer gr)
		{
			int y = 1;
			int hc = 11;
			gr.renderText (new Vect2i (64, y++), "- - - - -", hc, 16);
			gr.renderText (new Vect2i (61, y++), "   TXT WORLD!   ", 0, 7);
			gr.renderText (new Vect2i (64, y++), "- - - - -", hc, 16);
			y++;
			if (room.txt.snake_mode) {
				bool flash = false;
				// While `flash_turbo` runs, the length text turns colour 13 on frames where
				// time%20 is 11..19.
				if (flash_turbo > 0)
					flash = (room.txt.time % 20) > 10;
				gr.renderText (new Vect2i (64, y), "Length:", flash ? 13 : hc, 16);
				gr.renderText (new Vect2i (72, y++), snake_wall_count + "'", flash ? 13 : 15, 16);
			} else {
				gr.renderText (new Vect2i (64, y), "Score:", hc, 16);
				gr.renderText (new Vect2i (71, y++), score.ToString (), 15, 16);
			}
			gr.renderText (new Vect2i (65, y), "Gems: ", hc, 16);
			gr.renderText (new Vect2i (71, y++), gems + "/" + PermaState.max_gems, 15, 16);
			if (fruit > 0 || fruit_known) {
				if (fruit_known)
					gr.renderText (new Vect2i (64, y), "Pears: ", hc, 16);
				else
					gr.renderText (new Vect2i (61, y), "Grenades: ", hc, 16);
				// A count of 14, the cap set in `touched`, is shown as text instead of the number.
				if (fruit == 14)
					gr.renderText (new Vect2i (71, y++), "Like 15", 15, 16);
				else
					gr.renderText (new Vect2i (71, y++), fruit.ToString (), 15, 16);
			}
			gr.renderText (new Vect2i (65, y), "Keys: ", hc, 16);
			int p = 71;
			// Orange keys come first and share one colour: 6 after the poop tile, 12 after the
			// paint tile. Each held coloured key follows in its own colour.
			for (int i = 0; i < orange_keys; i++) {
				if (orange_keys_brown)
					gr.writeChar (new Vect2i (p++, y), '\u000C', 6, 16);
				else
					gr.writeChar (new Vect2i (p++, y), '\u000C', 12, 16);
			}
			for (int i = 0; i < 16; i++) {
				if (keys [i])
					gr.writeChar (new Vect2i (p++, y), '\u000C', i, 16);
			}
			y++;
			// The fuel bar shows while fuel remains; at zero it stays until the time item is
			// found. Cell i is filled when i*20 < autospin, so autospin 50 fills cells 0, 1 and 2.
			if (autospin >= 0 && ! room.txt.autosword_mode && (autospin > 0 || ! PermaState.found_time_mushyn)) {
				gr.renderText (new Vect2i (65, y), "Fuel: ", hc, 16);
				for (int i = 0; i < 6; i++)
					gr.writeChar (new Vect2i (71 + i, y), i * 20 >= autospin ? '°' : 'Û', 15, 16);
				y++;
			}
			y++;
			// Help text has two parallel branches, gamepad and keyboard, with the same conditions;
			// a change to one usually needs the same change in the other.
			if (room.txt.last_used_pad) {
				if (SoapstoneMenu.menu != null) {
					gr.renderText (new Vect2i (61, y++), "Up/down - move", hc, 16);
					gr.renderText (new Vect2i (61, y++), "A - select", hc, 16);
					if (SoapstoneMenu.history.Count == 1)
						gr.renderText (new Vect2i (61, y++), "B - cancel", hc, 16);
					else
						gr.renderText (new Vect2i (61, y++), "B - prev menu", hc, 16);
				} else {
					if (! PermaState.found_time_mushyn)
						gr.renderText (new Vect2i (61, y++), "Stick/pad - move", hc, 16);
					var sm = room.soapstoneAt (location);
					if (sm != null)
						gr.renderText (new Vect2i (61, y++), "B - read msg", hc, 16);
					else if (has_soapstone && location.x < 59)
						gr.renderText (new Vect2i (61, y++), "B - write msg", hc, 16);
					if (room.txt.snake_mode)
						gr.renderText (new Vect2i (61, y++), "X - horn", hc, 16);
					else if (fruit == 0 && has_candle)
						gr.renderText (new Vect2i (61, y++), "X - candle", hc, 16);
					else if (fruit > 0 && fruit_known)
						gr.renderText (new Vect2i (61, y++), "X - pear", hc, 16);
					else if (fruit > 0)
						gr.renderText (new Vect2i (61, y++), "X - grenade", hc, 16);
					if (transmission_mode) {
						fruit_known = true;
						gr.renderText (new Vect2i (61, y++), "Bumpers - cursor", hc, 16);
						gr.renderText (new Vect2i (61, y++), "A - transmit", hc, 16);
					} else {
						if (has_sword && ! PermaState.found_time_mushyn)
							gr.renderText (new Vect2i (61, y++), "LB/RB/RS - sword", hc, 16);
						gr.renderText (new Vect2i (61, y), "Hold LB+RB -\n  Punch yourself", hc, 16);
						// Four cells of 15 each, matching the threshold of 60 at which `tick`
						// performs the self-punch reset.
						if (room.txt.punch_yourself > 0) {
							for (int i = 0; i < 4; i++)
								gr.writeChar (new Vect2i (74 + i, y), i * 15 >= room.txt.punch_yourself ? '°' : 'Û', 15, 16);
						}
						y += 2;
						if (! room.txt.snake_mode) {
							if (room.gravity)
								gr.renderText (new Vect2i (61, y++), "A - jump", hc, 16);
							else if (this.bridge_held != null && ! transmission_mode && room != room.txt.frog_room && room != room.txt.island)
								gr.renderText (new Vect2i (61, y++), "A - drop bridge", hc, 16);
							else if (has_boots && boots_on)
								gr.renderText (new Vect2i (61, y++), "A - remove skates", hc, 16);
							else if (has_boots && ! boots_on)
								gr.renderText (new Vect2i (61, y++), "A - wear skates", hc, 16);
						}
					}
				}
			} else {
				if (SoapstoneMenu.menu != null) {
					gr.renderText (new Vect2i (61, y++), "Up/down - move", hc, 16);
					gr.renderText (new Vect2i (61, y++), "Enter - choose", hc, 16);
					if (SoapstoneMenu.history.Count == 1)
						gr.renderText (new Vect2i (61, y++), "Esc - cancel", hc, 16);
					else
						gr.renderText (new Vect2i (61, y++), "Esc - prev menu", hc, 16);
				} else {
					if (! PermaState.found_time_mushyn)
						gr.renderText (new Vect2i (61, y++), "Arrows - move", hc, 16);
					var sm = room.soapstoneAt (location);
					if (sm != null)
						gr.renderText (new Vect2i (61, y++), "Enter - read msg", hc, 16);
					else if (has_soapstone && location.x < 59)
						gr.renderText (new Vect2i (61, y++), "Enter - write msg", hc, 16);
					if (room.txt.snake_mode)
						gr.renderText (new Vect2i (61, y++), "Shift - horn", hc, 16);
					else if (fruit == 0 && has_candle)
						gr.renderText (new Vect2i (61, y++), "Shift - candle", hc, 16);
					else if (fruit > 0 && fruit_known)
						gr.renderText (new Vect2i (61, y++), "Shift - pear", hc, 16);
					else if (fruit > 0)
						gr.renderText (new Vect2i (61, y++), "Shift - grenade", hc, 16);
					if (transmission_mode) {
						gr.renderText (new Vect2i (61, y++), "Q/W - cursor", hc, 16);
						gr.renderText (new Vect2i (61, y++), "Space - transmit", hc, 16);
					} else {
						if (has_sword && ! PermaState.found_time_mushyn)
							gr.renderText (new Vect2i (61, y++), "Q/W - sword", hc, 16);
						gr.renderText (new Vect2i (61, y), "Hold Q+W -\n  Punch yourself", hc, 16);
						if (room.txt.punch_yourself > 0) {
							for (int i = 0; i < 4; i++)
								gr.writeChar (new Vect2i (72 + i, y), i * 15 >= room.txt.punch_yourself ? '°' : 'Û', 15, 16);
						}
						y += 2;
						if (! room.txt.snake_mode) {
							if (room.gravity)
								gr.renderText (new Vect2i (61, y++), "Space - jump", hc, 16);
							else if (this.bridge_held != null && ! transmission_mode && room != room.txt.frog_room && room != room.txt.island)
								gr.renderText (new Vect2i (61, y++), "Spc - drop bridge", hc, 16);
							else if (has_boots && boots_on)
								gr.renderText (new Vect2i (61, y++), "Spc - doff skates", hc, 16);
							else if (has_boots && ! boots_on)
								gr.renderText (new Vect2i (61, y++), "Spc - don skates", hc, 16);
						}
					}
				}
			}
			// Copies the 21x4 block at rows 18–21 of `utility_room` onto screen columns 59–79,
			// rows 15–18.
			if (room.txt.timeMachineActive ()) {
				for (int yy = 0; yy < 4; yy++) {
					for (int x = 0; x < 21; x++) {
						char c = (char)room.txt.utility_room.definition [x, yy + 18, 0];
						// The panel's right-edge cell (79,17) is blanked in non-gravity rooms when
						// the neighbouring room's cell beyond it is not solid.
						if (yy == 2 && x == 20 && ! room.gravity) {
							Vect2i neighbor;
							Vect2i adjusted;
							room.findAdjustedPosition (new Vect2i (80, time_machine_height), out neighbor, out adjusted);
							if (! room.txt.rooms [neighbor.x, neighbor.y].solidAt (adjusted, true, true, false))
								c = ' ';
						}
						if (yy == 2 && x == 0 && room.gravity)
							c = 'º';
						gr.writeChar (
							new Vect2i (x + 59, yy + time_machine_height - 2),
							c,
							room.txt.utility_room.definition [x, yy + 18, 1],
							room.txt.utility_room.definition [x, yy + 18, 2]);
					}
				}
			}
			y = time_machine_height;
			if (room.txt.timeMachineActive ())
				y = 20;
			int x_off = 61;
			// Owned words are two columns apart from column 61, with 9 per row before wrapping at
			// 78. A word with both halves is drawn in colour 13, otherwise in colour 14.
			foreach (int word in PermaState.words_owned) {
				int how_many_halves = 0;
				if (PermaState.word_as.Contains (word))
					how_many_halves++;
				if (PermaState.word_bs.Contains (word))
					how_many_halves++;
				int fgc = 6;
				if (how_many_halves == 2)
					fgc = 5;
				fgc += 8;
				gr.writeChar (new Vect2i (x_off, y), (char)word, fgc, 16);
				x_off += 2;
				if (x_off >= 78) {
					x_off = 61;
					y++;
				}
			}
			if (PermaState.found_watch) {
				int x = 66;
				int y_off = 20;
				int fgc = 14;
				int bgc = 1;
				if (room.txt.timeMachineActive ()) {
					x = 72;
					y_off = 15;
					fgc = 7;
					bgc = 0;
				}
				// While the alarm sounds, the watch jitters left by 0–1 cells and takes a random
				// colour.
				if (clock_alarm_timeout > 0) {
					x -= InputHandler.rand (0, 2);
					fgc = InputHandler.rand (9, 15);
				}
				int mode = 0;
				// The edit mode is only shown for the half of the 8-step `clock_blink` cycle where
				// it is 4 or more, which makes the edited field blink.
				if (clock_blink >= 4 && clock_mode > 0 && clock_mode < 4)
					mode = clock_mode;
				gr.renderText (new Vect2i (x, y_off), Button.formatTime (clock_time, mode), fgc, bgc);
				// Converts to a 12-hour value. Clock time 545 gives hour 9, which is overwritten
				// by the glyph. Clock time 1396 gives 23, then 11, which is not. Hour 0 stays 0
				// and is never overwritten.
				int hour = clock_time / 60;
				if (hour > 12)
					hour -= 12;
				if (hour < 10 && hour > 0 && PermaState.found_time_mushyn)
					gr.writeChar (new Vect2i (x, y_off), 'Í', 7, 0);
			}
		}
		/// <summary>
		/// The panel is drawn every frame. While paused, the player, bridge, sword and candle are
		/// hidden for 15 of every 30 frames, which makes them blink.
		/// </summary>
		public override void renderTo (GridRenderer gr)
		{
			drawHud (gr);
			if (room.txt.pause_state != 0 && (room.txt.time % 30 < 15))
				return;
			base.renderTo (gr);
			// Same condition under which `tick` lets the bridge be dropped, so a held bridge is
			// drawn with the player only where it can be used.
			if (room != room.txt.frog_room && room != room.txt.island && bridge_held != null && ! room.gravity)
				bridge_held.renderTo (gr);
			if (has_sword && ! transmission_mode && ! arrested) {
				char c = '-';
				switch (sword_dir) {
				case 0:
				case 4:
					c = '|';
					break;
				case 1:
				case 5:
					c = '/';
					break;
				case 3:
				case 7:
					c = '\\';
					break;
				}
				int fgc = 14;
				if (! PermaState.found_megasword)
					fgc = 12;
				if (PermaState.found_compass && sword_flash_speed > - 1) {
					// Scales the countdown into six phases across one flash cycle. With speed 60
					// and timeout 35, 35*6/60 = 3 gives colour 15.
					switch (sword_flash_timeout * 6 / sword_flash_speed) {
					case 0:
						fgc = 0;
						break;
					case 1:
						fgc = 8;
						break;
					case 2:
						fgc = 7;
						break;
					case 3:
						fgc = 15;
						break;
					case 4:
						fgc = 7;
						break;
					case 5:
						fgc = 8;
						break;
					}
				}
				gr.writeChar (location + sword_offset, c, fgc, 16);
			}
			if (show_candle_for > 0)
				gr.writeChar (location + new Vect2i (0, - 1), (char)(139 + room.txt.time / 10 % 3), 12, 16);
		}
		/// <summary>
		/// Called from the slow part of `tick`. It ends the game state when the alarm countdown
		/// runs out, ends clock edit mode on timeout, and advances one minute every 10 calls unless
		/// editing or in a special mode.
		/// </summary>
		public void tickClock ()
		{
			if (clock_alarm_timeout > 0)
				if ((clock_alarm_timeout -= 1) == 0)
					room.txt.conductor.replaceTopState (new TXTWorld (1, 1));
			if (clock_mode > 0) {
				if ((clock_mode_timeout -= 1) <= 0)
					clock_mode = 0;
				clock_blink ++;
				clock_blink %= 8;
			}
			if ((clock_timeout -= 1) <= 0) {
				clock_timeout = 10;
				if (clock_mode == 0 && ! room.txt.gauntlet_mode && ! room.txt.stealth_mode && ! room.txt.snake_mode && ! room.txt.bomb_mode) {
					// Triggers on the minute before `clock_alarm`, just before the increment
					// reaches it. The 30-call countdown then replaces the top state.
					if (clock_time == (clock_alarm - 1) && alarm_on) {
						if (PermaState.used_second_door)
							room.txt.sounds.play ("alarm IRL", 1, 1);
						else
							room.txt.sounds.play ("alarm", 1, 1);
						room.txt.setMessage ("You hear a loud buzzing!", false);
						clock_alarm_timeout = 30;
					}
					clock_time ++;
					clock_time %= 1440; //24 * 60
				}
			}
			var ck = room.findEntity<Button> ();
			if (ck != null && ck.fgc != 12)
				ck.redraw (this, 0);
		}
		/// <summary>
		/// Restores every snake wall cell from its saved tile, unpacking the colours from
		/// bgc*16+fgc, then empties both lists.
		/// </summary>
		public void snakeClearWalls ()
		{
			for (int i = 0; i < snake_walls.Count; i++) {
				var at = snake_walls [i];
				room.definition [at.x, at.y, 0] = (byte)snake_under_wall [i].first;
				room.definition [at.x, at.y, 1] = (byte)(snake_under_wall [i].second % 16);
				room.definition [at.x, at.y, 2] = (byte)(snake_under_wall [i].second / 16);
			}
			snake_walls.Clear ();
			snake_under_wall.Clear ();
		}
		/// <summary>
		/// Once the player moves, the direction locks into `sliding` and overrides input each step
		/// until a move fails. Entities ahead are pushed before the player moves into them.
		/// </summary>
		public void iceMove ()
		{
			room.txt.releaseMovement ();
			if (sliding != Vect2i.zero)
				movement = sliding;
			Vect2i l = location;
			if (movement != Vect2i.zero) {
				sliding = movement;
				List<TXTEntity> entities_there = room.entitiesAt (location + movement);
				foreach (TXTEntity e in entities_there) {
					if (e.pushable (movement)) {
						e.push (movement);
						if (PermaState.used_second_door)
							room.txt.sounds.play ("push IRL", 1, 1);
						else
							room.txt.sounds.play ("push", 1, 1);
					}
				}
				moveBy (movement, true);
				if (location == l) {
					sliding = Vect2i.zero;
					if (! eat_bump && bump_debounce == 0) {
						this.bump_debounce = 5;
						room.txt.playBump ();
					}
					eat_bump = false;
				} else {
					room.txt.footstepSound ();
				} 
			}
			// Leaving the 59x22 play area hands the player to the neighbouring room.
			if (location.x < 0 || location.x >= 59 || location.y < 0 || location.y >= 22)
				room.switchRooms (this);
		}

		/// <summary>
		/// The snake always moves. If forward is blocked it turns, preferring the side that matches
		/// the secondary input, the more recent raw input, or the move before last. If all four
		/// directions are blocked it resets. Each cell left behind becomes a wall.
		/// </summary>
		public void snakeMove ()
		{
			light_radius = 5.5f;
			room.txt.releaseMovement ();
			Vect2i move_ccw = movement.ccw ();
			Vect2i move_cw = movement.cw ();
			if (! canMove (movement, true) && ! canMove (move_ccw, true) && ! canMove (move_cw, true) && ! canMove (-movement, true)) {
				resetLocation ();
				return;
			} else if (! canMove (movement, true)) {
				if (canMove (move_ccw, true) && canMove (move_cw, true)) {
					if (move_ccw == secondary_movement || last_literal_moves.IndexOf (move_ccw) > last_literal_moves.IndexOf (move_cw) || move_ccw == last_last_actual_move)
						movement = move_ccw;
					else
						movement = move_cw;
				} else if (canMove (move_ccw, true))
					movement = move_ccw;
				else if (canMove (move_cw, true))
					movement = move_cw;
				else if (canMove (-movement, true))
					movement = -movement;
				
			}
			Vect2i l = location;
			if (movement != Vect2i.zero) {
				List<TXTEntity> entities_there = room.entitiesAt (location + movement);
				foreach (TXTEntity e in entities_there) {
					// Keys and boots are walked over rather than pushed.
					if (e is Key)
						continue;
					if (e is Boots)
						continue;
					if (e.pushable (movement)) {
						if (e is Bomb)
							e.touchedBy (this);
						e.push (movement);
						if (PermaState.used_second_door)
							room.txt.sounds.play ("push IRL", 1, 1);
						else
							room.txt.sounds.play ("push", 1, 1);
					}
				}
				// Eaten entities lengthen the snake, except lasers and shooters; enemies are
				// handled through `sword` instead of `eaten`.
				foreach (TXTEntity e in room.entitiesAt (location + movement)) {
					if (e.is_edible) {
						if (e is Enemy)
							(e as Enemy).sword (this);
						else
							e.eaten ();
						if (! (e is Laser) && ! (e is Shooter))
							snake_wall_count++;
					}
				}
				// Tries up to four directions, turning cw after each failed move. If none works
				// the snake resets.
				for (int i = 0; i < 4; i++) {
					moveBy (movement, true);
					if (location != l)
						break;
					movement = movement.cw ();
				}
				if (location == l) {
					resetLocation ();
					return;
				} else {
					room.txt.footstepSound ();
					Conductor.tips.addTip ("Why the long face?", 20f, true, "pout_l");
				}
			}
			if (location != l && room.txt.pause_state != 1) {
				bool make_wall = true;
				// No wall is left on a cell still occupied by an entity with a visible character,
				// i.e. chr not 0 or 32.
				foreach (TXTEntity e in room.entitiesAt (l)) {
					if (e.chr != 0 && e.chr != 32)
						make_wall = false;
				}
				if (make_wall) {
					leaveWall (l);
					if (has_sword)
						rotateSword (0);
				}
			}
			// Walls belong to this room's tiles, so they are restored before leaving the room.
			if (location.x < 0 || location.x >= 59 || location.y < 0 || location.y >= 22) {
				snakeClearWalls ();
				room.switchRooms (this);
			}
			if (last_actual_move != movement)
				last_last_actual_move = last_actual_move;
			last_actual_move = movement;
			// After a reset, or while a room switch is in progress, the walls are restored.
			if (room.txt.pause_state == 1 || room.live_switcher != null)
				snakeClearWalls ();

		}
		/// <summary>
		/// Stamps a wall tile in the player's palette colour over the cell and remembers what it
		/// covered. Once more than `snake_wall_count` walls exist, the oldest is restored first in,
		/// first out: with a count of 5, the sixth wall restores the first.
		/// </summary>
		public void leaveWall (Vect2i at)
		{
			byte old_chr = room.definition [at.x, at.y, 0];
			int fgc = room.definition [at.x, at.y, 1];
			int bgc = room.definition [at.x, at.y, 2];
			room.definition [at.x, at.y, 0] = 2;
			room.definition [at.x, at.y, 1] = Player.time_machine_height;
			room.definition [at.x, at.y, 2] = 1;
			snake_walls.Add (at);
			snake_under_wall.Add (new Pair<int, int> (old_chr, (bgc * 16 + fgc)));
			if (snake_walls.Count > snake_wall_count) {
				var old = snake_walls [0];
				room.definition [old.x, old.y, 0] = (byte)snake_under_wall [0].first;
				room.definition [old.x, old.y, 1] = (byte)(snake_under_wall [0].second % 16);
				room.definition [old.x, old.y, 2] = (byte)(snake_under_wall [0].second / 16);
				snake_walls.RemoveAt (0);
				snake_under_wall.RemoveAt (0);
			}
		}
		/// <summary>
		/// Normal step: applies key repeat, panel buttons while standing under the time machine,
		/// touching, autocorrect turning, gravity limits, pushing and bump feedback, then jumping
		/// and falling. It ends with coloured-tile effects and room exits.
		/// </summary>
		public void move ()
		{
			var input = movement;
			if (last_literal_moves.Contains (input))
				last_literal_moves.Remove (input);
			last_literal_moves.Add (input);
			room.txt.releaseMovement ();
			bool repeating = false;
			// Repeat timing with `move_delay` 4: the first step moves and sets 4. The next three
			// steps count down to 1 without moving. After that it moves every step until released.
			// Releasing with no sword input zeroes `local_tick_timeout`, so the next frame reacts
			// at once.
			if (movement == Vect2i.zero) {
				if (sword_rotate == 0)
					local_tick_timeout = 0;
				move_timeout = 0;
			} else if (move_timeout == 0)
				move_timeout = move_delay;
			else if (move_timeout > 1) {
				move_timeout--;
				repeating = true;
			}
			// Tile 177 under or beside the player allows climbing in gravity rooms. Cells beyond
			// the play area count as empty, and gauntlet mode disables this.
			bool this_zanthar = (location.x < 59 ? room.definition [location.x, location.y, 0] : 32) == 177;
			bool below_zanthar = location.x < 59 && (location.y < 21 ? room.definition [location.x, location.y + 1, 0] : 32) == 177;
			if (room.txt.gauntlet_mode) {
				this_zanthar = false;
				below_zanthar = false;
			}
			if (! repeating) {
				// While the same raw input is held, the direction actually taken last step,
				// possibly an autocorrected turn, continues. The raw input takes over again once
				// it is passable and not the exact reverse.
				bool prolonged_block = (movement == last_movement);
				last_movement = movement;
				if (prolonged_block)
					movement = last_actual_move;
				if (input != -movement && canMove (input, true))
					movement = input;
				// Pressing up on row 17 under an active time machine presses the panel button
				// above. Buttons are at odd columns 61–77.
				if (room.txt.timeMachineActive () && location.y == time_machine_height && this != null && movement == new Vect2i (0, - 1)) {
					if (location.x >= 60) {
						Vect2i room_movement = Vect2i.zero;
						if (location.x == 61)
							room_movement = new Vect2i (- 1, 0);
						// `vim_mode` swaps which of the two vertical buttons moves up.
						if (location.x == 63)
							room_movement = new Vect2i (0, vim_mode ? - 1 : 1);
						if (location.x == 65)
							room_movement = new Vect2i (0, vim_mode ? 1 : - 1);
						if (location.x == 67)
							room_movement = new Vect2i (1, 0);
						if (location.x == 71) {
							vim_mode = ! vim_mode;
							// Swaps the two arrow glyphs on the panel to match the new mode.
							room.txt.utility_room.definition [4, 19, 0] = (byte)(vim_mode ? 24 : 25);
							room.txt.utility_room.definition [6, 19, 0] = (byte)(vim_mode ? 25 : 24);
							eat_bump = true;
							if (PermaState.used_second_door)
								room.txt.sounds.play ("tick IRL", 1, 1);
							else
								room.txt.sounds.play ("tick", 1, 1);
							room.txt.setMessage (
							vim_mode ? "vi mode activated." : "DDR mode activated.", false);
							return;
						}
						if (location.x == 73) {
							if (! PermaState.found_watch)
								room.txt.setMessage ("Hm. These controls don't do anything right now.", false);
							else {
								Button.clockControls (13, this, true);
								if (PermaState.used_second_door)
									room.txt.sounds.play ("tick IRL", 1, 1);
								else
									room.txt.sounds.play ("tick", 1, 1);
								eat_bump = true;
								return;
							}
						}
						if (location.x == 75) {
							if (! PermaState.found_watch) {
								room.txt.setMessage ("Hm. These controls don't do anything right now.", false);
							} else {
								Button.clockControls (4, this);
								if (PermaState.used_second_door)
									room.txt.sounds.play ("tick IRL", 1, 1);
								else
									room.txt.sounds.play ("tick", 1, 1);
								eat_bump = true;
								return;
							}
						}
						if (location.x == 77) {
							if (! PermaState.found_watch) {
								room.txt.setMessage ("Hm. These controls don't do anything right now.", false);
							} else {
								Button.clockControls (3, this);
								if (PermaState.used_second_door)
									room.txt.sounds.play ("tick IRL", 1, 1);
								else
									room.txt.sounds.play ("tick", 1, 1);
								eat_bump = true;
								return;
							}
						}
						if (location.x == 69) {
							// Records which of these words have only their first half, so the fuse
							// can play each story whose second half was gained in the warp menu.
							bool inquiry_available = (PermaState.word_as.Contains (231) && ! PermaState.word_bs.Contains (231));
							bool you_available = (PermaState.word_as.Contains (157) && ! PermaState.word_bs.Contains (157));
							bool fruit_available = (PermaState.word_as.Contains (235) && ! PermaState.word_bs.Contains (235));
							room.txt.fuses.addFuse (new States.Fuse (1.5f, 
								delegate(States.Fuse f) {
									if (PermaState.word_bs.Contains (231) && inquiry_available) {
										playStory (231);
										if (PermaState.used_second_door)
											room.txt.sounds.play ("getword IRL", 1, 1);
										else
											room.txt.sounds.play ("getword", 1, 1);
									}
									if (PermaState.word_bs.Contains (157) && you_available) {
										playStory (157);
										if (PermaState.used_second_door)
											room.txt.sounds.play ("getword IRL", 1, 1);
										else
											room.txt.sounds.play ("getword", 1, 1);
									}
									if (PermaState.word_bs.Contains (235) && fruit_available) {
										playStory (235);
										if (PermaState.used_second_door)
											room.txt.sounds.play ("getword IRL", 1, 1);
										else
											room.txt.sounds.play ("getword", 1, 1);
									}
								}, "Stories after warp zone"));
							room.txt.conductor.pushState (new States.WarpMenu (false), "WarpMenu");
							if (PermaState.used_second_door)
								room.txt.sounds.play ("stairs IRL", 1, 1);
							else
								room.txt.sounds.play ("stairs", 1, 1);
							eat_bump = true;
							return;
						}
						if (room_movement != Vect2i.zero) {
							// Without at least 18 halves of each kind, `utility_room` is skipped
							// when stepping through rooms.
							bool unlocked = ((PermaState.word_as.Count >= 18 && PermaState.word_bs.Count >= 18));
							if (PermaState.used_second_door)
								room.txt.sounds.play ("tick IRL", 1, 1);
							else
								room.txt.sounds.play ("tick", 1, 1);

							eat_bump = true;
							Vect2i v = room.txt.current_room;
							// Steps through the world grid in one direction, wrapping at the
							// edges. Gravity rooms are always skipped, and `utility_room` is
							// skipped while locked. The player keeps the same position in the new
							// room.
							do {
								do {
									v += room_movement;
									if (v.x >= room.txt.rooms_wide)
										v.x -= room.txt.rooms_wide;
									if (v.y >= room.txt.rooms_high)
										v.y -= room.txt.rooms_high;
									if (v.x < 0)
										v.x += room.txt.rooms_wide;
									if (v.y < 0)
										v.y += room.txt.rooms_high;
								} while (room.txt.rooms [v.x, v.y].gravity);
							} while (room.txt.rooms [v.x, v.y] == room.txt.utility_room && ! unlocked);
							room.switchRooms (this, v, location);
							return;
						}
					}
				}
				if (movement != Vect2i.zero) {
					foreach (TXTEntity e in room.entitiesAt(location + movement)) {
						if (e.remove)
							continue;
						// Each entity is touched once per contact via `touch_debounce`. If
						// touching pauses the game, for example by a reset, the rest of the step
						// is abandoned.
						if (! e.touch_debounce) {
							touched (e);
							e.touchedBy (this);
							e.touch_debounce = true;
						}
						if (room.txt.pause_state != 0)
							return;
					}
				}
				// Without skates on, a blocked move falls back to the secondary input. With skates
				// on, it turns like the snake does and clears the input history so the choice is
				// not reused.
				if (! canMove (movement, true)) {
					if (! has_boots || ! boots_on) {
						if (secondary_movement != Vect2i.zero && canMove (secondary_movement, true))
							movement = secondary_movement;
					} else {
						Vect2i move_ccw = movement.ccw ();
						Vect2i move_cw = movement.cw ();
						if (canMove (move_ccw, true) && canMove (move_cw, true)) {
							if (move_ccw == secondary_movement || last_literal_moves.IndexOf (move_ccw) > last_literal_moves.IndexOf (move_cw) || move_ccw == last_last_actual_move)
								movement = move_ccw;
							else
								movement = move_cw;
						} else if (canMove (move_ccw, true))
							movement = move_ccw;
						else if (canMove (move_cw, true))
							movement = move_cw;
						else if (canMove (-movement, true))
							movement = -movement;
						last_literal_moves.Clear ();
					}
				}
				// In gravity rooms vertical input is dropped unless the player is on or above a
				// climbable tile. Standing above one without being in it still blocks moving up.
				if (room.gravity && ! this_zanthar && ! below_zanthar)
					movement.y = 0;
				else if (room.gravity && below_zanthar && ! this_zanthar && movement.y == - 1)
					movement.y = 0;
				if (movement != Vect2i.zero) {
					Vect2i old_location = location;
					List<TXTEntity> entities_there = room.entitiesAt (location + movement);
					foreach (TXTEntity e in entities_there) {
						if (e == this)
							continue;
						//player can leave any space a key or boots is in
						if (e is Key || e is Boots)
							continue;
						if (e.pushable (movement)) {
							e.push (movement);
							if (PermaState.used_second_door)
								room.txt.sounds.play ("push IRL", 1, 1);
							else
								room.txt.sounds.play ("push", 1, 1);
						}
					}
					moveBy (movement, true);
					if (location == old_location) {
						if (! eat_bump) {
							if (bump_debounce == 0 && movement != last_bump_dir) {
								this.bump_debounce = 2;
								last_bump_dir = movement;
								room.txt.playBump ();
							}
							// Water is only mentioned outside turn-based rooms and when the target
							// cell's background colour is 0.
							if (room.isWater (location + movement) && ! room.turn_based && room.definition [location.x + movement.x, location.y + movement.y, 2] == 0)
								room.txt.setMessage ("Your way is blocked by water.", false);
							foreach (TXTEntity e in room.entitiesAt(location + movement)) {
								if (e is Crate && ! crate_blocked_message && e.chr != 48) {
									crate_blocked_message = true;
									room.txt.setMessage ("That crate's path is blocked.", false);
								}
								if (e is Crate && ! boulder_blocked_message && e.chr == 48) {
									boulder_blocked_message = true;
									room.txt.setMessage ("That boulder's path is blocked.", false);
								}
								if (e is TwoWay) {
									TwoWay tw = e as TwoWay;
									bool should_read_to_player = false;
									// Direction 0 sliders are pushed by vertical moves and
									// direction 1 by horizontal ones.
									if (movement.x == 0 && tw.direction == 0)
										should_read_to_player = true;
									if (movement.y == 0 && tw.direction == 1)
										should_read_to_player = true;
									if (! should_read_to_player && ! wrong_slider_message) {
										wrong_slider_message = true;
										room.txt.setMessage ("That two-way slider doesn't move in that direction.", false);
									}
									if (should_read_to_player && ! slider_blocked_message) {
										slider_blocked_message = true;
										room.txt.setMessage ("That two-way slider's path is blocked.", false);
									}
								}
							}
						}
						eat_bump = false;
					} else {
						room.txt.footstepSound ();
					}
				}
			}
			// Recomputed after the move so gravity uses the new position.
			if (location.x >= 0 && location.x < 59 && location.y >= 0 && location.y < 22) {
				this_zanthar = room.definition [location.x, location.y, 0] == 177;
				below_zanthar = location.y < 21 && room.definition [location.x, location.y + 1, 0] == 177;
			}
			// Runs only on steps where the frame counter is exactly zero. Support comes from solid
			// cells below any of the player's solid offsets, checked only when not mid-jump, or
			// from a crate, an unopened lock or a gem that cannot be taken.
			if (room.gravity && ! this_zanthar && everything_but_move_timeout == 0) {
				int dir = 0;
				var baseline = new Vect2i (0, 1);
				bool touch = false;
				if (jump_segment == 0) {
					foreach (var x in solid_offsets) {
						if (room.solidAt (location + baseline + x, true, true, false))
							touch = true;
					}
				}
				foreach (TXTEntity e in room.entitiesAt(location + baseline)) {
					if (e is Word || e is Bullet) {
						touched (e);
						e.touchedBy (this);
					} else if (e is Crate) {
						touch = true;
					} else if (e is Lock) {
						if (keys [(e as Lock).bgc] == true) {
							touched (e);
							e.touchedBy (this);
						} else
							touch = true;
					} else if (e is Gem) {
						if (gems < PermaState.max_gems) {
							touched (e);
							e.touchedBy (this);
						}
						else {
							touch = true;
						}

					}
				}
				// Standing sets a three-step grace period, so a jump still starts shortly after
				// walking off a ledge.
				if (touch || below_zanthar)
					jump_grace_period = 3;
				else if (jump_grace_period > 0)
					jump_grace_period--;
				if (! touch && ! below_zanthar)
					dir = 1;
				if (jump_grace_period > 0 && action_button && jump_segment == 0)
					jump_segment = 1;
				// A jump rises on segments 2–4 (three cells), hovers on 5–7 and ends at 8. The
				// rise starts on the same step that set segment 1.
				if (jump_segment != 0) {
					jump_segment++;
					if (jump_segment < 5)
						dir = - 1;
					else if (jump_segment < 8)
						dir = 0;
					else
						jump_segment = 0;
				}
				if (canMove (new Vect2i (0, dir), true))
					moveBy (new Vect2i (0, dir), true);
			}
			// Falling in either coloured tile turns all coloured keys into orange keys and tints
			// the player. The poop tile needs the room's poop_bucket and makes them brown; the
			// paint tile makes them orange.
			if (room.tileAt (location) == 177 && room.definition [location.x, location.y, 1] == 6 && room.definition [location.x, location.y, 2] == 0 && room.poop_bucket) {
				if (bgc != 6) {
					room.txt.setMessage ("You slip and fall in the poop!", false);
					bgc = 6;
				}
				orange_keys_brown = true;
				for (int i = 0; i < keys.Length; i++) {
					if (keys [i]) {
						orange_keys++;
						keys [i] = false;
						if (! PermaState.found_keys.Contains (12))
							PermaState.found_keys.Add (12);
						PermaState.save (true);
					}
				}
			}
			if (room.tileAt (location) == 177 && room.definition [location.x, location.y, 1] == 12 && room.definition [location.x, location.y, 2] == 0) {
				if (bgc != 12) {
					room.txt.setMessage ("You slip and fall in the orange paint!", false);
					bgc = 12;
				}
				orange_keys_brown = false;
				for (int i = 0; i < keys.Length; i++) {
					if (keys [i]) {
						orange_keys++;
						keys [i] = false;
						if (! PermaState.found_keys.Contains (12))
							PermaState.found_keys.Add (12);
						PermaState.save (true);
					}
				}
			}
			// While the time machine is active, row 17 may extend to column 79 so the player can
			// walk under the panel without changing rooms.
			if (location.x < 0 || location.x >= 59 || location.y < 0 || location.y >= 22) {
				if (! room.txt.timeMachineActive () || location.x > 79 || location.x < 0 || location.y != time_machine_height)
					room.switchRooms (this);
			}
			if (last_actual_move != movement)
				last_last_actual_move = last_actual_move;
			last_actual_move = movement;
		}
		/// <summary>
		/// Applies sword turn input with the same repeat timing as movement, using `spin_delay`.
		/// Each turn also moves `selected_word`, which wraps over Count+2 slots, 0 to Count+1. Then
		/// everything in the sword cell is hit.
		/// </summary>
		public void updateSword ()
		{
			bool repeating = false;
			if (sword_rotate == 0)
				spin_timeout = 0;
			else if (spin_timeout == 0)
				spin_timeout = spin_delay;
			else if (spin_timeout > 1) {
				spin_timeout--;
				repeating = true;
			}
			if (! repeating && sword_rotate != 0 && ! room.txt.autosword_mode) {
				compass_timeout = compass_max_timeout;
				rotateSword (sword_rotate);
				selected_word += sword_rotate;
				if (selected_word < 0)
					selected_word = PermaState.words_owned.Count + 1;
				if (selected_word > PermaState.words_owned.Count + 1)
					selected_word = 0;
			}
			sword_rotate = 0;
			if (has_sword && ! transmission_mode)
				foreach (TXTEntity e in room.entitiesAt(location + sword_offset))
					e.sword (this);
		}
		/// <summary>
		/// Entry point each frame, skipped entirely while arrested. Queued input is applied only
		/// once every `frames_per_step` frames, and the slow section only when the frame counter
		/// has run out.
		/// </summary>
		public override void tick ()
		{
			if (arrested)
				return;
			if (--sword_flash_timeout <= 0)
				sword_flash_timeout = sword_flash_speed;
			// Holding long enough to fill the punch meter to 60 resets the player and the room.
			if (room.txt.punch_yourself >= 60) {
				room.txt.punch_yourself = 0;
				resetLocation (punch: true);
				room.resetRoom ();
				room.key_gen = false;
				if (! room.txt.gauntlet_mode)
					MusicHandler.stopAll ();
				return;
			}
			if (movement_queue.Count == 0 || movement != movement_queue [movement_queue.Count - 1]) {
				movement_queue.Add (movement);
			}
			if (sword_queue.Count == 0 || sword_rotate != sword_queue [sword_queue.Count - 1])
				sword_queue.Add (sword_rotate);
			everything_but_move_timeout--;
			// Frames between steps return here after only queueing input and counting down.
			if (--local_tick_timeout > 0)
				return;
			local_tick_timeout = frames_per_step;
			if (movement_queue.Count > 0) {
				movement = movement_queue [0];
				movement_queue.RemoveAt (0);
			}
			if (sword_queue.Count > 0) {
				sword_rotate = sword_queue [0];
				sword_queue.RemoveAt (0);
			}
			room.turn_based_tick = false;

			if (flash_turbo > 0)
				flash_turbo--;
			sword_flash_speed = - 1;
			Vect2i closest_room, closest_square;
			// A zero room and zero square mean no destination. The sword's distance to the nearest
			// destination, with vertical distance weighted more heavily and capped at 40, sets the
			// flash cycle length `renderTo` uses.
			closestCompassSwordDest (out closest_room, out closest_square);
			if (closest_square != Vect2i.zero || closest_room != Vect2i.zero) {
				var dist = wrappingDistance (closest_room, closest_square, room.position_in_world, location + sword_offset);
				float distf = Mathf.Sqrt (dist.y * dist.y * 4 + dist.x * dist.x);
				float mindist = Mathf.Min (40f, distf);
				sword_flash_speed = Mathf.FloorToInt (Tools.smoothstep (mindist / 40f, 8, 120));
			}

			// Layer 4 of the cell under the player above 180 resets the player.
			if (location.x < 59 && room.definition [location.x, location.y, 4] > 180) {
				resetLocation ();
				return;
			}
			// Key repeat decides when a held action button toggles the skates. Taking them off
			// needs key 15.
			bool pull_action = Tools.keyRepeat ("action repeat", false, 30, 10, action_button);
			if (bridge_held == null || room == room.txt.frog_room || room == room.txt.island) {
				if (! room.gravity && has_boots && pull_action && ! transmission_mode) {
					if (! boots_on) {
						room.txt.setMessage ("You put the autocorrect skates back on.", false);
						boots_on = true;
					} else {
						if (keys [15]) {
							room.txt.setMessage ("You take off the autocorrect skates.", false);
							boots_on = false;
						} else {
							room.txt.setMessage ("You need the white key to take off the skates.", false);
							room.txt.playBump ();
						}
					}
				}
			}
			if (bridge_held != null && action_button && ! room.gravity && room != room.txt.frog_room && room != room.txt.island) {
				if (PermaState.used_second_door)
					room.txt.sounds.play ("drop bridge IRL", 1, 1);
				else
					room.txt.sounds.play ("grenade", 1, 1);
				// Consumes the press so it cannot also trigger a jump or another drop this step.
				action_button = false;
				bridge_held.held_by = null;
				bridge_held.held_offset = Vect2i.zero;
				room.addEntity (bridge_held);
				bridge_held.createPath ();
				foreach (Gorilla o in room.findEntities<Gorilla> ())
					o.testTrap ();
				bridge_held = null;
			}

			if (room.txt.decaying_torch) {
				// Drains 0.005 radius per step: from 4.5 it warns at 3 and again when crossing 1.
				// The game state is replaced at 0, about 900 steps after a full torch.
				float drain = - 5f / 1000;
				light_radius += drain;
				if (light_radius <= 3 && ! torch_message) {
					torch_message = true;
					room.txt.setMessage ("Your torch is going out...", false);
				}
				if (light_radius <= 1 && light_radius - drain > 1) {
					room.txt.setMessage ("It is dark. You are getting sleepy.", false);
				}
				if (light_radius <= 0) {
					room.txt.conductor.replaceTopState (new TXTWorld (1, 1));
				}
			}

			if (everything_but_move_timeout <= 0) {
				if (bump_debounce > 0)
					bump_debounce--;
				if (room.warren_robinett) {
					// Cycles the foreground colour of columns 14–16 one step through 1–15,
					// skipping 0: a colour of 15 becomes 0, which is replaced by 1.
					int at_2 = (room.definition [14, 2, 1] + 1) % 16;
					if (at_2 == 0)
						at_2 = 1;
					for (int x = 14; x < time_machine_height; x++) {
						for (int y = 0; y < 22; y++)
							room.definition [x, y, 1] = (byte)at_2;
					}
				}
				if (room.txt.autosword_mode || autospin > 0) {
					rotateSword (spin_dir, true);
					if (! room.txt.autosword_mode) {
						if ((autospin -= 1) == 0)
							room.txt.setMessage ("Your autosword ran out of fuel!", false);
					}
				}
				if (PermaState.found_watch)
					tickClock ();
			}
			// The sword also hits before moving; `updateSword` hits again at its new cell.
			if (has_sword && ! transmission_mode)
				foreach (TXTEntity e in room.entitiesAt (location + sword_offset))
					if (e != this)
						e.sword (this);
			if (movement != Vect2i.zero)
				compass_timeout = compass_max_timeout;
			frames_per_step = 5;
			if (room.txt.snake_mode)
				snakeMove ();
			else if (room.txt.icy_mode)
				iceMove ();
			else
				move ();
			updateSword ();
			if (last_actual_move != Vect2i.zero)
				facing_dir = last_actual_move;

			// Throwing is edge-triggered: the button must be released before it acts again.
			if (! throw_button)
				throw_released = true;
			if (everything_but_move_timeout <= 0) {
				if (show_candle_for > 0)
					show_candle_for--;
				if (room.txt.snake_mode && throw_button && throw_released) {
					if (PermaState.used_second_door)
						room.txt.sounds.play ("horn IRL", 1, 1);
					else
						room.txt.sounds.play ("horn", 1, 1);
					throw_released = false;
				}
				else if (throw_button && throw_released && fruit > 0) {
					// Fruit thrown outside the play area is still used up.
					if (location.x + facing_dir.x < 59) {
						room.addEntity (new ThrownFruit (location + facing_dir, room, facing_dir));
					} else
						room.txt.setMessage ("The fruit vanishes immediately as you throw it.", false);
					fruit--;
					throw_released = false;
				} else if (throw_button && throw_released && has_candle) {
					var old_flame = room.findEntity<Flame> ();
					// In dark rooms only one flame may exist; in lit rooms a new flame replaces
					// the old one.
					if (old_flame == null || ! room.dark) {
						room.addEntity (new Flame (location, room, facing_dir));
						if (old_flame != null)
							old_flame.remove = true;
					}
					throw_released = false;
				}
			}
			if (bridge_held != null)
				bridge_held.playerLinkedTick ();
			if (everything_but_move_timeout <= 0)
				everything_but_move_timeout = 5;
		}
		/// <summary>
		/// Converts both points to world cells (59x22 per room), doubling y by default. It tries
		/// the eight wrapped copies of the start point plus the unwrapped one and returns the
		/// shortest from-minus-to vector. In a world 177 columns wide, from x 5 to x 170 the direct
		/// gap is -165 but the wrapped one is 12.
		/// </summary>
		public Vect2i wrappingDistance (Vect2i from_room, Vect2i from_square, Vect2i to_room, Vect2i to_square, bool double_y = true)
		{
			Vect2i from_pos = new Vect2i (from_room.x * 59 + from_square.x, from_room.y * 22 + from_square.y);
			Vect2i pos = new Vect2i (to_room.x * 59 + to_square.x, to_room.y * 22 + to_square.y);
			Vect2i wrap_distance = new Vect2i (59 * room.txt.rooms_wide, 22 * room.txt.rooms_high);
			if (double_y) {
				from_pos.y *= 2;
				pos.y *= 2;
				wrap_distance.y *= 2;
			}
			float min_distance = - 1;
			Vect2i min_distance_vect = Vect2i.zero;
			for (int x = - 1; x < 2; x++) {
				for (int y = - 1; y < 2; y++) {
					Vect2i wrapped = from_pos + new Vect2i (wrap_distance.x * x, wrap_distance.y * y) - pos;
					float d = wrapped.length ();
					if (min_distance == - 1 || min_distance > d) {
						min_distance = d;
						min_distance_vect = wrapped;
					}
				}
			}
			return min_distance_vect;
		}
		/// <summary>
		/// Only destinations in the current room are considered. If none exist, both outputs stay
		/// zero, which `tick` reads as none.
		/// </summary>
		public void closestCompassSwordDest (out Vect2i rm, out Vect2i square)
		{
			rm = Vect2i.zero;
			square = Vect2i.zero;
			float dist = - 1;
			foreach (var p in room.txt.compass_destinations) {
				var from_rm = p.first;
				var from_sq = p.second;
				if (room.position_in_world != from_rm)
					continue;
				var wrapped_distance = wrappingDistance (from_rm, from_sq, room.position_in_world, location + sword_offset);
				float d = wrapped_distance.length ();
				if (dist == - 1 || d < dist) {
					dist = d;
					rm = from_rm;
					square = from_sq;
				}
			}
		}
		
		/// <summary>
		/// Keeps the current direction if it is free. Otherwise it tries each direction from
		/// `attempted_location` onward. For each candidate it sets one less and turns by one,
		/// because that turn applies the collision check; a direction that reads back unchanged was
		/// accepted.
		/// </summary>
		public void placeSword (int attempted_location = 0)
		{
			rotateSword (0);
			room.moving_entity = this;
			if (room.solidAt (location + sword_offset, true, false, true)) {
				for (int i = 0; i < 8; i++) {
					int test = (attempted_location + i) % 8;
					sword_dir = test - 1;
					rotateSword (1);
					if (sword_dir == test)
						break;
				}
			}
			room.moving_entity = null;
		}
		public override void reset ()
		{
			jump_segment = 0;
		}
		/// <summary>
		/// Returns the player to `start_of_room`, or to `dest`, which also becomes the new start.
		/// It clears snake walls, pauses, and restores the sword direction from room start. It then
		/// puts the bridge back to how it was when the room was entered.
		/// </summary>
		public void resetLocation (Vect2i? dest = null, bool punch = false)
		{
			if (room.txt.ghost != null)
				room.txt.ghost.reset ();
			if (room.txt.snake_mode)
				snakeClearWalls ();
			if (dest == null)
				location = start_of_room;
			else {
				location = dest.Value;
				start_of_room = dest.Value;
			}
			var go_here = room.findEntity<GoHere> ();
			if (go_here != null)
				go_here.remove = true;
			jump_segment = 0;
			room.txt.pause_state = 1;
			if (PermaState.used_second_door)
				room.txt.sounds.play ("reset room IRL", 1, 1);
			else
				room.txt.sounds.play ("reset room", 1, 1);
			sword_dir = sword_at_start_of_room;
			rotateSword (0);
			if (has_sword)
				placeSword (sword_dir);
			if (! punch) {
				if (location.x == 0 || location.y == 0 || location.x == 58 || location.y == 21)
					Conductor.tips.addTip ("You died! That thing killed you! Oh wait, you just moved over there to the edge of the screen.", 2f, false, "worried");
			}
			// If the bridge was held on entry, it is picked up again at its saved offset.
			// Otherwise it is picked up if needed and, when a nonzero start position was saved,
			// set back down there.
			if (holding_bridge_at_start_of_room) {
				var bridge = room.findEntity<Bridge> ();
				if (bridge != null) {
					bridge.touchedBy (this);
					bridge.held_offset = bridge_location_at_start_of_room;
				}
			} else {
				if (bridge_held == null) {
					var bridge = room.findEntity<Bridge> ();
					if (bridge != null)
						bridge.touchedBy (this);
				}
				if (bridge_held != null && bridge_location_at_start_of_room != Vect2i.zero) {
					bridge_held.held_by = null;
					bridge_held.held_offset = Vect2i.zero;
					room.addEntity (bridge_held);
					bridge_held.location = bridge_location_at_start_of_room;
					bridge_held.createPath ();
					bridge_held = null;
				}
			}
			if (bridge_held != null)
				bridge_held.playerLinkedTick ();
		}
		/// <summary>
		/// Gems add 2 score up to `PermaState.max_gems`; at the cap they are left in place. Fruit
		/// is moved off-grid rather than removed and capped at 14. A sword with colour 14 also
		/// records the megasword permanently.
		/// </summary>
		public override void touched (TXTEntity e)
		{
			if (e is Gem) {
				if (gems == 0)
					room.txt.setMessage ("You found a gem!", false);
				if (gems >= PermaState.max_gems) {
					room.txt.setMessage ("You can't carry any more gems!", false);
					Conductor.tips.addTip ("You shouldn't have picked up so many gems!", 5f, false, "worried");
				} else {
					score += 2;
					if (PermaState.used_second_door)
						room.txt.sounds.play ("gem IRL " + InputHandler.rand (1, 7), 2f, 1);
					else
						room.txt.sounds.play ("gem", 1, 1);
					e.remove = true;
					gems++;
					if (gems > 5)
						Conductor.tips.addTip ("Gems of Ilthor are an obsolete form of currency, but if you collect enough, perhaps you can find a vendor who still accepts them.", 5f, false, "neutral");
				}
			}
			if (e is Fruit) {
				if (fruit == 0 && ! fruit_known)
					room.txt.setMessage ("You found a grenade!", false);
				e.location = new Vect2i (- 1, - 1);
				if (PermaState.used_second_door)
					room.txt.sounds.play ("grenade IRL", 1, 1);
				else
					room.txt.sounds.play ("grenade", 1, 1);
				fruit++;
				if (fruit > 14) {
					fruit = 14;
					if (! fruit_known)
						room.txt.setMessage ("As you pick up a grenade, one slips from your grasp.", false);
					else
						room.txt.setMessage ("As you pick up another pear, one slips from your grasp.", false);
				}
			}
			if (e is Sword) {
				if (e.fgc != 14) {
					room.txt.setMessage ("The Sword of Zanthar is yours!", false);
				} else {
					if (! PermaState.found_megasword) {
						PermaState.found_megasword = true;
						PermaState.save (true);
					}
					
					room.txt.setMessage ("The Megasword of Zanthar is yours!", false);
				}
				if (PermaState.used_second_door)
					room.txt.sounds.play ("sword IRL", 1, 1);
				else
					room.txt.sounds.play ("sword", 1, 1);
				compass_timeout = compass_max_timeout;
				if (! has_sword)
					takeSword ();
				e.remove = true;
			}
		}
		/// <summary>
		/// Starts the sword pointing up (direction 0) and adds its cell to the collision shape.
		/// Direction 0 also becomes the direction restored on room reset.
		/// </summary>
		public void takeSword ()
		{
			has_sword = true;
			if (! PermaState.found_sword) {
				PermaState.found_sword = true;
				PermaState.save (true);
			}
			sword_dir = 0;
			sword_offset = new Vect2i (0, - 1);
			solid_offsets.Add (sword_offset);
			sword_at_start_of_room = 0;
		}
		/// <summary>
		/// Every entity blocks the player.
		/// </summary>
		public override bool blockedBy (TXTEntity e)
		{
			return true;
		}
		/// <summary>
		/// 18 words; the index of a word here is the index of its story in `stories`.
		/// </summary>
		public static int[] word_order = new int[] { 91, 5, 226, 141, 251, 157, 21, 4, 236, 232, 247, 127, 24, 231, 230, 235, 13, 12 };
	}
}
