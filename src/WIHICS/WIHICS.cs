/*
 * A text-mode detective minigame drawn on a character grid. The constructor loads JSON clue
 * tables, picks a hidden suspect, and builds a path of five places whose first four carry witness
 * and informant clues. tick waits for the intro text to finish printing, then draws the frame
 * boxes and opens the main menu. From there, menuTick and makeSelection move between the main,
 * case-file, feature and travel menus, and setState rebuilds each menu's entries. Arriving at the
 * last place on the path ends the game, with an outcome that depends on warrant_for. In the
 * ending, tick awards an item, sets the flag that canLeave reads, and pops the transition after
 * 300 ticks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace WIHICS
{
    public class WIHICS : States.Terminal
    {
		public SoundSet sounds;
		/// <summary>
		/// Decoded JSON root; buildSuspectArrays reads its "Hair Colors", "Eye Colors", "Author",
		/// "Hobbies", "Places", "Jobs" and "Thieves" sections.
		/// </summary>
		public Hashtable data;
		public SpritePool sp;
		/// <summary>
		/// Sprite sheet looked up by place name and by "typewriter0" to "typewriter3" in draw.
		/// </summary>
		public Dictionary<string, Sprite> art;

		/// <summary>
		/// Set by printChar after a newline, so that a second newline in a row (a paragraph break)
		/// can add a pause.
		/// </summary>
		public bool last_char_newline;
		/// <summary>
		/// Counts ticks in ENDING once the print queue is empty: the award happens at 1 and the
		/// transition pops at 300.
		/// </summary>
		public int pop_timeout;

		//gameplay
		private List<string> witnesses = new List<string>();

		/// <summary>
		/// Place name mapped to [treasure, blurb, clue1, clue2]. Index 0 is used in the intro, 1 on
		/// arrival, and 2 to 3 as destination clues.
		/// </summary>
		private Dictionary<string, List<string>> places = new Dictionary<string, List<string>>();
		private List<string> sexes = new List<string>();
		/// <summary>
		/// Each feature dictionary maps a feature name to its clue lines. The matching *_keys list
		/// holds the names, used both for random picks and as feature menu options.
		/// </summary>
		private Dictionary<string, List<string>> eyes = new Dictionary<string, List<string>>();
		private List<string> eyes_keys;
		private Dictionary<string, List<string>> hairs = new Dictionary<string, List<string>>();
		private List<string> hairs_keys;
		private Dictionary<string, List<string>> authors = new Dictionary<string, List<string>>();
		private List<string> authors_keys;
		private Dictionary<string, List<string>> hobbies = new Dictionary<string, List<string>>();
		private List<string> hobbies_keys;

		/// <summary>
		/// One entry per "Thieves" record, each with randomly chosen features that differ from the
		/// others.
		/// </summary>
		private List<Suspect> suspects = new List<Suspect>();
		/// <summary>
		/// The hidden culprit, who supplies the clues and pronouns.
		/// </summary>
		private Suspect suspect;
		/// <summary>
		/// The player's case file. An empty string means the feature is unknown.
		/// </summary>
		private Suspect suspect_model;
		/// <summary>
		/// Set only while the case file matches exactly one suspect; read when the hideout is
		/// reached.
		/// </summary>
		private Suspect warrant_for;

		/// <summary>
		/// Entries 0 to 3 hold clue text; entry 4 has null responses and marks the hideout.
		/// </summary>
		private List<Place> suspect_path = new List<Place>();
		/// <summary>
		/// Index of the furthest path entry reached. The correct next destination is always
		/// path_index + 1.
		/// </summary>
		private int path_index;

		/// <summary>
		/// Hour of day from 0 to 23, starting at 8 AM. day picks the weekday modulo 7.
		/// </summary>
		private int clock_time = 8;
		private Place current_place;
		private int day;
		private List<string> place_keys;

		private List<string> place_options = new List<string>();
		private Dictionary<string, string> pronouns = new Dictionary<string, string>();

		/// <summary>
		/// State codes. NONE lasts while the intro text prints; ENDING blocks menu input.
		/// </summary>
		private const int NONE = 0;
		private const int MAIN_MENU = 1;
		private const int FLY_MENU = 2;
		private const int SUSPECT_MENU = 3;
		private const int FEATURE_MENU = 4;
		private const int ARREST_MENU = 5;
		private const int ENDING = 6;
		private int state;
		private List<string> menu = new List<string>();
		private int menu_cursor;
		/// <summary>
		/// Suspect menu row being edited: 0 sex, 1 eyes, 2 hair, 3 hobby, 4 author.
		/// </summary>
		private int selected_feature;

        public WIHICS() : base("Common/C64 Text Grid")
        {
			// Everything else in the constructor depends on these tables.
			data = (Hashtable)MiniJSON.jsonDecode(Assets.load<TextAsset>("WIHICS/WIHICS.json").text);

			sounds = new SoundSet("WIHICS/sounds");
			sounds.debounce_frames = 2;

			sp = new SpritePool(state_object, LayerMask.NameToLayer("HUD"));

            text.clut = GridRenderer.c64;
			text.default_tile = 0;
			text.clear(1, 0);
			text.printable_offset = 32;
			cursor_char = 63;
			cursor_blink_length = -1;

			fgc = 0;
			bgc = 1;

			// Fills the area below row 9 before the scroll regions are set.
			text.clearRect(0, 9, 39, text.map_height, 1, 16);

			scroll_tl = new Vect2i(14, 10);
			scroll_size = new Vect2i(22, 21);
			// Scrolls the wider region by its full 21-row height before the print region is
			// narrowed one column on the left.
			scrollBy(21);

			scroll_tl = new Vect2i(15, 10);
			scroll_size = new Vect2i(20, 21);
			// Row 30 is the bottom row of the scroll region (10 + 21 - 1).
			cursor_at = new Vect2i(15, 30);
			queue_frames_per_char = 3;

			// This must run first because it fills suspects. setPronouns must come before
			// createPath, which substitutes pronoun tags into clue text.
			buildSuspectArrays();

			suspect = Tools.randOfExhausted("WIHICS suspect", 0.7f, suspects);
			suspect_model = new Suspect(string.Empty, string.Empty,
				string.Empty, string.Empty, string.Empty, string.Empty);
			setPronouns();
			createPath();
			current_place = suspect_path[0];

			// Only the "Many clergymen" treasure takes a plural verb in the headline.
			string line = " has ";
			string s = places[current_place.place][0];
			if (s == "Many clergymen")
			{
				line = " have ";
			}
			queuePrint("News flash! " + s + line + "been kidnapped from " + current_place.place + "!\n\n" +
				"Your task is to track the kidnapper from " + current_place.place + " to " + pronouns["his"] +
				" hideout and arrest " + pronouns["him"] + "!\n\n");
        }

		public override bool canLeave()
		{
			// Stays false until the ending sets found_compass.
			return PermaState.found_compass;
		}

		public override void setForeground()
		{
			base.setForeground();
			Conductor.bloom.brightness = 0.6f;
			Conductor.bloom.amount = 0.25f;
			Conductor.bloom.falloff = 0.5f;
			Conductor.tv.crtDistort = 0.4f;
		}

		/// <summary>
		/// Builds four chained legs: each leg starts where the previous leg's destination (last)
		/// was, so the player walks place to place. Each leg's witness describes one suspect
		/// feature and its informant hints at the next place. The final entry is the hideout.
		/// </summary>
		public void createPath()
		{
			// Marks which of the four features has already been revealed. Four legs and four slots
			// mean every feature is revealed exactly once.
			bool[] feature_answer = new bool[4];
			string last = null;
			string new_place = null;
			for (int i = 0; i < 4; i++)
			{
				if (last == null)
				{
					new_place = Tools.randOfExhausted("WIHICS place", 0.7f, place_keys);
				}
				else
				{
					new_place = last;
				}
				last = Tools.randOfExhausted("WIHICS place", 0.7f, place_keys);

				int location;
				// Rerolls until an unused feature comes up; the loop always ends because at least
				// one slot stays free.
				do
				{
					location = InputHandler.rand(4);
				}
				while (feature_answer[location]);

				feature_answer[location] = true;

				string line = string.Empty;
				switch (location)
				{
					case 0:
						line = Tools.randOf(hairs[suspect.hair]);
						break;

					case 1:
						line = Tools.randOf(eyes[suspect.eyes]);
						break;

					case 2:
						line = Tools.randOf(hobbies[suspect.hobby]);
						break;

					case 3:
						line = Tools.randOf(authors[suspect.author]);
						break;
				}
				line = "\"" + line + "\"\n\nWhat does that tell you about the suspect?";
				// Picks a clue slot of the destination's places entry using InputHandler.rand(2,
				// 4).
				string blurb = "\"" + places[last][InputHandler.rand(2, 4)] + "\"\n\nWhat does that tell you about where the suspect went?";
				string line_first;
				string blurb_second;
				// A coin flip decides whether the witness or the informant gets the destination
				// clue, so neither source is always the useful one.
				if (InputHandler.rand(1f) < 0.5f)
				{
					line_first = blurb;
					blurb_second = line;
				}
				else
				{
					line_first = line;
					blurb_second = blurb;
				}
				line_first = Tools.randOf(witnesses) + ": " + line_first;
				blurb_second = "Informant: " + blurb_second;
				// Replaces tags such as "[he]" or "[He'd]". Brackets keep "[he]" from matching
				// inside "[he'd]".
				foreach (string tag in pronouns.Keys)
				{
					line_first = line_first.Replace("[" + tag + "]", pronouns[tag]);
					blurb_second = blurb_second.Replace("[" + tag + "]", pronouns[tag]);
				}
				suspect_path.Add(new Place(new_place, line_first, blurb_second));
			}
			// Null responses mark the hideout; makeSelection checks witness_response for null to
			// trigger the ending.
			suspect_path.Add(new Place(last, null, null));
		}

		/// <summary>
		/// Any sex other than "Male" gets the female forms.
		/// </summary>
		public void setPronouns()
		{
			if (suspect.sex == "Male")
			{
				pronouns["he"] = "he";
				pronouns["him"] = "him";
				pronouns["his"] = "his";
				pronouns["he'd"] = "he'd";
				pronouns["He"] = "He";
				pronouns["Him"] = "Him";
				pronouns["His"] = "His";
				pronouns["He'd"] = "He'd";
			}
			else
			{
				pronouns["he"] = "she";
				pronouns["him"] = "her";
				pronouns["his"] = "her";
				pronouns["he'd"] = "she'd";
				pronouns["He"] = "She";
				pronouns["Him"] = "Her";
				pronouns["His"] = "Her";
				pronouns["He'd"] = "She'd";
			}
		}

		public void buildSuspectArrays()
		{
			sexes.Add("Male");
			sexes.Add("Female");

			// A later record with the same name overwrites an earlier one in each dictionary.
			foreach (Hashtable color in (ArrayList)data["Hair Colors"])
			{
				string name = (string)color["name"];
				string clue1 = (string)color["clue1"];
				string clue2 = (string)color["clue2"];
				List<string> features = new List<string>();
				features.Add(clue1);
				features.Add(clue2);
				hairs[name] = features;
			}

			foreach (Hashtable color in (ArrayList)data["Eye Colors"])
			{
				string name = (string)color["name"];
				string clue1 = (string)color["clue1"];
				string clue2 = (string)color["clue2"];
				List<string> features = new List<string>();
				features.Add(clue1);
				features.Add(clue2);
				eyes[name] = features;
			}
			
			foreach (Hashtable color in (ArrayList)data["Author"])
			{
				string name = (string)color["name"];
				string clue1 = (string)color["clue1"];
				List<string> features = new List<string>();
				features.Add(clue1);
				authors[name] = features;
			}

			foreach (Hashtable color in (ArrayList)data["Hobbies"])
			{
				string name = (string)color["name"];
				string clue1 = (string)color["clue1"];
				string clue2 = (string)color["clue2"];
				string clue3 = (string)color["clue3"];
				List<string> features = new List<string>();
				features.Add(clue1);
				features.Add(clue2);
				features.Add(clue3);
				hobbies[name] = features;
			}

			foreach (Hashtable color in (ArrayList)data["Places"])
			{
				string name = (string)color["place"];
				string treasure = (string)color["treasure"];
				string blurb = (string)color["blurb"];
				string clue1 = (string)color["clue1"];
				string clue2 = (string)color["clue2"];
				List<string> features = new List<string>();
				features.Add(treasure);
				features.Add(blurb);
				features.Add(clue1);
				features.Add(clue2);
				places[name] = features;
				art = Tools.loadSpriteSheet<Sprite>("WIHICS/art.png");
			}

			foreach (Hashtable color in (ArrayList)data["Jobs"])
			{
				string name = (string)color["name"];
				witnesses.Add(name);
			}

			// Key lists are built only after every dictionary is filled, so they include all
			// entries.
			hairs_keys = Tools.keysList(hairs.Keys);
			eyes_keys = Tools.keysList(eyes.Keys);
			hobbies_keys = Tools.keysList(hobbies.Keys);
			authors_keys = Tools.keysList(authors.Keys);
			place_keys = Tools.keysList(places.Keys);

			foreach (Hashtable color in (ArrayList)data["Thieves"])
			{
				string name = (string)color["name"];

				//redundant checks to make sure suspects aren't the same.
				Suspect suspect;
				bool fail;
				// Sex comes from the data ("M" becomes Male, anything else Female); the other
				// features are rerolled until matches(..., true) finds no identical earlier
				// suspect.
				do
				{
					string sex = (string)color["sex"] == "M" ? "Male" : "Female";
					string hair = Tools.randOfExhausted("WIHICS hair", 0.5f, hairs_keys);
					string eyes = Tools.randOfExhausted("WIHICS eyes", 0.5f, eyes_keys);
					string hobby = Tools.randOfExhausted("WIHICS hobbies", 0.5f, hobbies_keys);
					string author = Tools.randOfExhausted("WIHICS authors", 0.5f, authors_keys);
					suspect = new Suspect(name, sex, hair, eyes, hobby, author);
					fail = false;
					foreach (Suspect s in suspects)
					{
						if (s.matches(suspect, true))
						{
							fail = true;
							break;
						}
					}
				}
				while (fail);
				suspects.Add(suspect);
			}
		}

		/// <summary>
		/// Plays a blip for each visible character. Two newlines in a row set a 60-unit character
		/// timeout, which pauses the printing between paragraphs.
		/// </summary>
		public override void printChar(char c, int fgc = -1, int bgc = -1)
		{
			base.printChar(c, fgc, bgc);
			if (c != ' ' && c != '\n')
			{
				sounds.play("blip", 1f, 1f, false);
			}

			if (c == '\n')
			{
				if (this.last_char_newline)
				{
					this.queue_char_timeout = 60;
				}
				this.last_char_newline = true;
				return;
			}
			this.last_char_newline = false;
		}

		/// <summary>
		/// Writes border tiles into layer 0. The corners are written last so they overwrite the
		/// edge tiles placed by the loops.
		/// </summary>
		public void drawBox(int left, int top, int right, int bottom)
		{
			for (int x = left; x <= right; x++)
			{
				text.framebuffer[x, top, 0] = 92;
				text.framebuffer[x, bottom, 0] = 93;
			}
			for (int y = top; y < bottom; y++)
			{
				text.framebuffer[left, y, 0] = 91;
				text.framebuffer[right, y, 0] = 94;
			}
			text.framebuffer[left, top, 0] = 115;
			text.framebuffer[right, top, 0] = 116;
			text.framebuffer[left, bottom, 0] = 117;
			text.framebuffer[right, bottom, 0] = 118;
		}

		/// <summary>
		/// Blanks a 26 by 6 area (x 41 to 66, y 32 to 37) by writing 32 - printable_offset. That is
		/// tile 0, since printable_offset is 32.
		/// </summary>
		public void menuDraw()
		{
			//clear
            for (int y = 32; y < 38; y++)
            {
                for (int x = 41; x < 67; x++)
                {
                    text.framebuffer[x, y, 0] = 32 - text.printable_offset;
                }
            }

			int cy = 32;
			foreach (string s in menu)
			{
				text.renderText(new Vect2i(42, cy++), s, 1, 0);
			}
			// The highlight appears only once fewer than two paragraph breaks remain queued, which
			// is the same gate tick uses for input.
			bool selectable = (linesLeft() < 2 && (state != ENDING));

			//draw cursor
			for (int y = 32; y < 38; y++)
			{
				bool cursor = ((y - 32 == menu_cursor) && selectable);
				for (int x = 41; x < 67; x++)
				{
					// Swaps layers 1 and 2 on the cursor row to invert its colours.
					text.framebuffer[x, y, 1] = cursor ? 0 : 1;
					text.framebuffer[x, y, 2] = cursor ? 1 : 0;
				}
			}
		}

		/// <summary>
		/// Key repeat waits 20 frames, then repeats every 5 frames on the pad or 8 on the keyboard.
		/// Key 273 moves up, 274 moves down, and 13 selects.
		/// </summary>
		public void menuTick()
		{
			Vect2i move = Tools.keyRepeat("WIHICS pad repeat", Vect2i.zero, 20, 5, InputHandler.active_pad.four_way);
			int key = Tools.keyRepeat("WIHICS key repeat", 0, 20, 8, InputHandler.last_key);
			if (move.y < 0 || key == 273)
			{
				menu_cursor--;
			}
			if (move.y > 0 || key == 274)
			{
				menu_cursor++;
			}
			// Wraps around: moving up from row 0 lands on the last entry, and moving down past the
			// end returns to 0.
			if (menu_cursor < 0)
			{
				menu_cursor = menu.Count - 1;
			}
			if (menu_cursor > menu.Count - 1)
			{
				menu_cursor = 0;
			}
			if (InputHandler.active_pad.a_down || key == 13)
			{
				makeSelection(menu_cursor);
			}
		}

		/// <summary>
		/// Rebuilds menu for the new state and resets the cursor to row 0.
		/// </summary>
		public void setState(int new_state)
		{
			state = new_state;
			menu_cursor = 0;
			if (state == MAIN_MENU && path_index == 5)
			{
				state = ARREST_MENU;
			}
			if (state == MAIN_MENU)
			{
				menu.Clear();
				menu.Add("Talk to witness");
				menu.Add("Talk to informant");
				menu.Add("Edit suspect case file");
				menu.Add("Depart " + current_place.place);
				menu.Add("View almanac");
			}
			if (state == ARREST_MENU)
			{
				menu.Clear();
				menu.Add("Arrest suspect!");
				menu.Add("Edit suspect case file");
				menu.Add("View almanac");
			}
			if (state == SUSPECT_MENU)
			{
				menu.Clear();
				menu.Add("Sex: " + suspect_model.sex);
				menu.Add("Eyes: " + suspect_model.eyes);
				menu.Add("Hair: " + suspect_model.hair);
				menu.Add("Hobby: " + suspect_model.hobby);
				// Shows only the text after the last space, so "Jane Smith" shows "Smith". An
				// empty author gives LastIndexOf -1, and Substring(0) returns "".
				menu.Add("Fav. Author: " + suspect_model.author.Substring(suspect_model.author.LastIndexOf(' ') + 1));
				menu.Add("Return to menu");
			}
			if (state == FEATURE_MENU)
			{
				menu.Clear();
				List<string> options = null;
				// Row 0 is "Unknown", so option rows are shifted by one. makeSelection reads the
				// row text, not an index into options.
				menu.Add("Unknown");
				if (selected_feature == 0)
				{
					options = sexes;
				}
				if (selected_feature == 1)
				{
					options = eyes_keys;
				}
				if (selected_feature == 2)
				{
					options = hairs_keys;
				}
				if (selected_feature == 3)
				{
					options = hobbies_keys;
				}
				if (selected_feature == 4)
				{
					options = authors_keys;
				}
				foreach (string item in options)
				{
					menu.Add(item);
				}
			}
			// Places the correct next place first. The previous path place is added too when the
			// player is off the path. Random places that are neither listed nor current fill the
			// menu up to five, and a sort hides which entry is correct.
			if (state == FLY_MENU)
			{
				//cheeky little hack for the first item to appear
				menu.Clear();
				menu.Add(suspect_path[path_index + 1].place);
				if (suspect_path[path_index].place != current_place.place)
				{
					menu.Add(suspect_path[path_index].place);
				}
				while (menu.Count < 5)
				{
					string place = Tools.randOfExhausted("WIHICS fly menu", 0.7f, place_keys);
					if (!menu.Contains(place) && current_place.place != place)
					{
						menu.Add(place);
					}
				}
				// Compares every pair and swaps when the later entry ranks earlier in place_keys,
				// leaving the five sorted in place_keys order. A name not found ranks as
				// place_keys.Count.
				for (int check_one = 0; check_one < 5; check_one++)
				{
					for (int check_two = check_one + 1; check_two < 5; check_two++)
					{
						int sort_one = 0;
						for (; sort_one < place_keys.Count; sort_one++)
						{
							if (menu[check_one] == place_keys[sort_one])
							{
								break;
							}
						}
						int sort_two = 0;
						for (; sort_two < place_keys.Count; sort_two++)
						{
							if (menu[check_two] == place_keys[sort_two])
							{
								break;
							}
						}
						if (sort_two < sort_one)
						{
							string swap = menu[check_two];
							menu[check_two] = menu[check_one];
							menu[check_one] = swap;
						}
					}
				}
				// Always row 5, which is why FLY_MENU treats option 5 as return.
				menu.Add("Return to menu");
			}
		}

		public void makeSelection(int option)
		{
			if (this.state == MAIN_MENU)
			{
				// Talking costs one game hour.
				if (option == 0)
				{
					queuePrint(this.current_place.witness_response + "\n\n");
					addTime(1);
				}
				if (option == 1)
				{
					queuePrint(this.current_place.informant_response + "\n\n");
					addTime(1);
				}
				if (option == 2)
				{
					setState(SUSPECT_MENU);
				}
				if (option == 3)
				{
					setState(FLY_MENU);
				}
				if (option == 4)
				{
					base.conductor.pushTransition("WIHICS.Inferno", false);
				}
				return;
			}
			if (this.state == SUSPECT_MENU)
			{
				// Row 5 is "Return to menu". It then counts suspects that loosely match the case
				// file (matches(..., false)).
				if (option == 5)
				{
					setState(MAIN_MENU);
					queuePrint("Information updated.\n\n");
					int matches = 0;
					Suspect found_match = null;
					foreach (Suspect suspect in suspects)
					{
						if (suspect.matches(suspect_model, false))
						{
							matches++;
							found_match = suspect;
						}
					}
					// Cleared on every update, so changing the case file can remove a warrant.
					warrant_for = null;
					if (matches > 1)
					{
						queuePrint(matches + " matches in criminal database.\n\n");
					}
					else if (matches == 1)
					{
						queuePrint("You have identified the suspect as " + found_match.name + ".\n\n" +
							"You have a warrant to arrest " + found_match.name + ".\n\n");
						warrant_for = found_match;
					}
					else
					{
						queuePrint("0 matches in criminal database.\n\n");
					}
					return;
				}
				// Rows 0 to 4 open that feature's option list.
				selected_feature = option;
				setState(FEATURE_MENU);
				return;
			}
			else
			{
				if (this.state == FEATURE_MENU)
				{
					string s = menu[option];
					// "Unknown" is stored as an empty string, the same value the case file starts
					// with.
					if (s == "Unknown")
					{
						s = string.Empty;
					}
					if (this.selected_feature == 0)
					{
						this.suspect_model.sex = s;
					}
					if (this.selected_feature == 1)
					{
						this.suspect_model.eyes = s;
					}
					if (this.selected_feature == 2)
					{
						this.suspect_model.hair = s;
					}
					if (this.selected_feature == 3)
					{
						this.suspect_model.hobby = s;
					}
					if (this.selected_feature == 4)
					{
						this.suspect_model.author = s;
					}
					setState(SUSPECT_MENU);
					return;
				}
				if (this.state == FLY_MENU)
				{
					// Options 0 to 4 are places; option 5 only returns to the main menu.
					if (option < 5)
					{
						string s = menu[option];
						queuePrint(places[s][1] + "\n\n");
						// Only path entries up to path_index + 1 count, so the player can revisit
						// old stops but cannot skip ahead.
						for (int pi = 0; pi <= path_index + 1; pi++)
						{
							if (s == suspect_path[pi].place)
							{
								current_place = suspect_path[pi];
								addTime(3);
								// Reaching the correct next place advances the trail.
								if (pi == path_index + 1)
								{
									path_index++;
								}
								// Null responses mean the hideout. The message depends on whether
								// a warrant exists and whether it names the real suspect.
								if (current_place.witness_response == null)
								{
									if (this.warrant_for == null)
									{
										queuePrint("You've tracked down the suspect to " + suspect_path[pi].place + ", but you don't have a warrant for " +
											pronouns["his"] + " arrest. Better luck next time!\n\n");
									}
									else if (warrant_for != suspect)
									{
										queuePrint("You've tracked down the suspect and quickly arrest " + pronouns["him"] + "." +
											" It's " + suspect.name + "!" +
											" Unfortunately your warrant is for " + warrant_for.name + ", and you're forced to release " + pronouns["him"] + "." +
											" Better luck next time!\n\n");
									}
									else
									{
										queuePrint("You've identified " + suspect.name + " and tracked " +
											pronouns["him"] + " to " + suspect_path[pi].place +
											". You quickly arrest " + pronouns["him"] + ". Good work, detective!\n\n");
									}
									setState(ENDING);
									return;
								}
								setState(MAIN_MENU);
								return;
							}
						}
						// Off-trail destination: both responses point back to the last trail
						// place, and current_place is a temporary Place not on the path.
						current_place = new Place(s, Tools.randOf(this.witnesses) + ": \"Not sure who you're talking about.\"\n\n" +
							"You will have to return to " + suspect_path[path_index].place + " to pick up the trail.", "The informant shrugs. \"Haven't seen " +
							pronouns["him"] + ".\"\n\nYou will have to return to " + suspect_path[path_index].place + " to pick up the trail.");
						addTime(3);
					}
					setState(MAIN_MENU);
				}
			}
		}

		/// <summary>
		/// Advances the clock and rolls over whole days. For example, 22 + 3 gives 25, which
		/// becomes 1 AM the next day.
		/// </summary>
		public void addTime(int t)
		{
			clock_time += t;
			while (clock_time > 23)
			{
				clock_time -= 24;
				day++;
			}
			drawPlaceAndTime();
		}

		/// <summary>
		/// Clears x 11 to 38, y 6 to 7 inside the top box, then centres the place name and time
		/// near column 25. A 10-character name starts at column 20.
		/// </summary>
		public void drawPlaceAndTime()
		{
			//clear
			for (int x = 11; x < 39; x++)
			{
				for (int y = 6; y < 8; y++)
				{
					text.framebuffer[x, y, 0] = 32 - text.printable_offset;
				}
			}

			text.renderText(new Vect2i(25 - (current_place.place.Length / 2), 6), current_place.place, 1, 0);

			string days = "Monday|Tuesday|Wednesday|Thursday|Friday|Saturday|Sunday".Split('|')[day % 7];
			days += ", ";
			// Twelve-hour display: 0 becomes 12AM, 12 becomes 12PM, and 15 becomes 3PM.
			if (clock_time == 0)
			{
				days += "12AM";
			}
			else if (clock_time == 12)
			{
				days += "12PM";
			}
			else if (clock_time < 12)
			{
				days += clock_time + "AM";
			}
			else
			{
				days += (clock_time - 12) + "PM";
			}
			text.renderText(new Vect2i(25 - (current_place.place.Length / 2), 6), current_place.place, 1, 0);
			text.renderText(new Vect2i(25 - (days.Length / 2), 7), days, 1, 0);
		}

		/// <summary>
		/// Counts the "\n\n" separators still queued. For example, "A\n\nB\n\n" splits into 3
		/// pieces and gives 2.
		/// </summary>
		public int linesLeft()
		{
			string[] lines = print_queue.Split(new string[] { "\n\n" }, StringSplitOptions.None);
			return lines.Length - 1;
		}
		public override void draw()
		{
			base.draw();
			sp.clear();
			// Place art and the menu are drawn only after the intro ends.
			if (state != NONE)
			{
				//draw art
				sp.draw(new Vect2f(241, 80), 1.5f, art[current_place.place]);

				menuDraw();
			}

			// The typewriter sprite cycles frames 0 to 3, changing every 10 time units.
			sp.draw(new Vect2f(-238, -203), 1.5f, art["typewriter" + ((time / 10) % 4)], 2, 2);
			sp.blit();
		}

        public override void tick()
        {
            base.tick();
			sounds.tick();
			// Runs once printing finishes in ENDING. The award and the save happen on the first
			// tick only.
			if (state == ENDING && print_queue.Length == 0)
			{
				pop_timeout++;
				if (pop_timeout == 1)
				{
					Conductor.eg.addEntity(new AwardItem(Conductor.sp, 4));
					PermaState.found_compass = true;
					PermaState.save(true);
				}
				if (pop_timeout == 300)
				{
					base.conductor.popTransition();
				}
			}

			// Runs once, when the intro finishes printing, because setState leaves NONE. It draws
			// the place/time, menu and art boxes, colours the art panel, and prints the arrival
			// blurb.
			if (state == NONE && print_queue.Length == 0)
			{
				MusicHandler.play("WIHICS/Suffer Thee Thine Penance, Gumshoes!", 1f, true, true);
				this.setState(MAIN_MENU);
				drawBox(10, 5, 39, 8);
				drawBox(40, 30, 69, 39);
				drawBox(40, 5, 69, 29);
				for (int x = 40; x < 70; x++)
				{
					for (int y = 5; y < 30; y++)
					{
						text.framebuffer[x, y, 1] = 1;
						text.framebuffer[x, y, 2] = 16;
					}
				}
				drawPlaceAndTime();
				queuePrint(places[current_place.place][1] + "\n\n");
			}
			// Menu input is accepted only once fewer than two paragraphs remain to print.
			if (state != NONE && state != ENDING)
			{
				if (linesLeft() < 2)
				{
					menuTick();
				}
			}
        }
    }

	/// <summary>
	/// Holds one text line parsed for markers, along with the UI text objects created for it.
	/// </summary>
	class Line
	{
		public bool big;
		public bool bigbig;
		public bool centered;
		public string s;
		public string line_no;
		public UnityEngine.UI.Text text;
		public UnityEngine.UI.Text line;

		public Line(string s)
		{
			this.s = s;
			// Text before the first "/" becomes line_no and the second piece becomes s. Any
			// further pieces are dropped.
			if (s.Contains("/"))
			{
				string[] line_split = s.Split('/');
				this.line_no = line_split[0];
				this.s = line_split[1];
			}
			// The marker checks test the original argument. When one matches, this.s becomes the
			// argument minus its first character, which replaces the split result.
			if (s.StartsWith("!"))
			{
				big = true;
				centered = true;
				this.s = s.Substring(1);
			}
			if (s.StartsWith("@"))
			{
				bigbig = true;
				centered = true;
				this.s = s.Substring(1);
			}
			if (s.StartsWith(">"))
			{
				centered = true;
				this.s = s.Substring(1);
			}
		}

		/// <summary>
		/// Removes both UI objects and nulls them, so createText can be called again.
		/// </summary>
		public void deleteText(TextRenderer tr)
		{
			if (line != null)
			{
				tr.deleteText(line.gameObject);
			}
			if (text != null)
			{
				tr.deleteText(text.gameObject);
			}
			line = null;
			text = null;
		}

		/// <summary>
		/// The checks run in the order bigbig (size 20), big, then centered (size 14, centred at x
		/// 0). A plain line sits at x -200, with its number right-aligned at x -220.
		/// </summary>
		public void createText(TextRenderer tr, Font font, int y)
		{
			if (bigbig)
			{
				text = tr.createText(0f, y, s, 20, 1000, 0, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, false);
			}
			else if (big)
			{
				text = tr.createText(0f, y, s, 14, 1000, 0, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, false);
			}
			else if (centered)
			{
				text = tr.createText(0f, y, s, 14, 1000, 0, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, false);
			}
			else
			{
				if (line_no != null)
				{
					line = tr.createText(-220f, y, line_no, 14, 1000, 0, TextAnchor.UpperRight, FontStyle.Normal, font, false, false);
				}
				text = tr.createText(-200f, y, s, 14, 1000, 0, TextAnchor.UpperLeft, FontStyle.Normal, font, false, false);
			}
		}

		/// <summary>
		/// Only moves existing objects, so createText must have run first.
		/// </summary>
		public void updateText(TextRenderer tr, int y)
		{
			if (centered)
			{
				tr.setPosition(text, new Vect2f(0f, (float)y), TextAnchor.MiddleCenter);
			}
			else
			{
				if (line != null)
				{
					tr.setPosition(line, new Vect2f(-220f, (float)y), TextAnchor.UpperRight);
				}
				if (text != null)
				{
					tr.setPosition(text, new Vect2f(-200f, (float)y), TextAnchor.UpperLeft);
				}
			}
		}
	}
}
