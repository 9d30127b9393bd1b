/*
 * A four-player grid game in which each chick queues a list of moves on a tile map and the queues
 * are then played out step by step. tick() runs the shared per-frame work and then dispatches on
 * `state`: joinTick lets players join and pick characters, playTick collects queued moves,
 * resultsTick executes them and handles collisions, and finTick shows the winner until someone
 * restarts. Rounds run initPlay → playTick → initResults → resultsTick, which loops back to
 * initPlay while at least two chicks live and otherwise goes to initFin, and from there back to
 * initJoin. All phases share the `tiles`, `eggs`, `chicks` and `chick_input` arrays, and draw()
 * renders them row by row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using States;

namespace BikerChicks {
	public class BikerChicks : State {

		/// <summary>
		/// Static, so chick and selector code can reach the sprite sheet and sounds without a
		/// reference; each construction reassigns them.
		/// </summary>
		public static Dictionary<string, Sprite> art;
		public static SoundSet sounds;

		/// <summary>
		/// Phase values that tick() switches on; only initJoin, initPlay, initResults and initFin
		/// change `state`.
		/// </summary>
		public const int JOIN = 0;
		public const int PLAY = 1;
		public const int RESULTS = 2;
		public const int FIN = 3;

		/// <summary>
		/// Per-slot input source in `chick_input`: NONE means a CPU slot, KEYBOARD is 0, and any
		/// value above 0 is a gamepad index plus one (pad 0 is stored as 1 and read back as
		/// pads[chick_input[i] - 1]).
		/// </summary>
		public const int NONE = -1;
		public const int KEYBOARD = 0;

		public int state;
		public float input_timeout = 5;

		public EntityGroup eg;
		public static Font font;
		public TextRenderer text;
		public GameObject fin;
		public SpritePool sp;

		/// <summary>
		/// Map cell codes: values 4 through 11 are walkable dirt (see isSpace), values below 4 are
		/// drawn as grass and values above 11 as hay, and both of those block movement.
		/// </summary>
		public int[,] tiles;
		/// <summary>
		/// Egg per cell: 0 is none, a positive value is an intact egg whose sprite is
		/// egg_name[value - 1], and a negative value is the same egg broken; ±5 is kept but never
		/// drawn.
		/// </summary>
		public int[,] eggs;
		/// <summary>
		/// One cell larger on every side than the map, so draw() can index the grass border ring at
		/// -1 and map_size with a +1 offset.
		/// </summary>
		public int[,] tile_variation; //for purely aesthetic effects
		public int[] current_map;
		public List<int[]> maps = new List<int[]>();

		/// <summary>
		/// Reused counter: in PLAY it counts down from 60 once every 60 ticks, and in RESULTS it
		/// counts ticks from 20 and is matched exactly against each chick's move_priority.
		/// </summary>
		public decimal move_timeout = 5.0m;
		public int move_tick = 6;
		/// <summary>
		/// Every slot starts as a CPU until a player claims it in joinTick.
		/// </summary>
		public int[] chick_input = new int[]{ NONE, NONE, NONE, NONE };
		public bool[] chick_wait_for_release = new bool[4];

		public MoveMarker[] move_markers = new MoveMarker[4];
		public Vect2i[] spawn_points = new Vect2i[4];
		public Chick[] chicks = new Chick[4];

		public CharSelect[] char_select = new CharSelect[4];

		/// <summary>
		/// Indexed [corner, slot]; setCornerText fills slot 0 with the main line and slot 2 with
		/// the second line.
		/// </summary>
		public UnityEngine.UI.Text[,] join_text = new UnityEngine.UI.Text[4, 4];
		/// <summary>
		/// setCenterText only ever fills index 0 of these arrays.
		/// </summary>
		public UnityEngine.UI.Text[] center_text = new UnityEngine.UI.Text[2];
		public UnityEngine.UI.Text[] unlock_text = new UnityEngine.UI.Text[2];
		/// <summary>
		/// Counts finished games with a human winner; on the third, the snake award is granted.
		/// </summary>
		public int wins;

		public bool redraw_text = true;

		/// <summary>
		/// 35 × 19 = 665 cells. Each map layer stores them row by row, so cell (x, y) is at y * 35
		/// + x.
		/// </summary>
		public Vect2i map_size = new Vect2i(35, 19);

		/// <summary>
		/// `unlock` is the slot whose character was just unlocked (-1 for none), and `unlock_anim`
		/// is the frame counter for the lock animation (-1 when it is off). initFin sets both, and
		/// initJoin clears both.
		/// </summary>
		public int unlock = -1;
		public int unlock_anim = -1;

		/// <summary>
		/// Setup order matters: the selectors and `maps` must exist before initJoin runs, because
		/// it touches char_select[i] and picks a map through initMap.
		/// </summary>
		public BikerChicks() {

			sounds = new SoundSet("Biker Chicks/sounds");

			// Static back-reference that lets Chick code query this grid; whichever instance was
			// built last is the one used.
			Chick.grid = this;

			// Lock flags are written only once per save, then persisted.
			if(!PermaState.chicks_initialized) {
				initializeLocked();
			}

			art = Tools.loadSpriteSheet<Sprite>("Biker Chicks/art.png");

			eg = new EntityGroup(this);

			// One sprite pool for all world drawing; the texture order lists every sheet the
			// spectators and faces use.
			sp = new SpritePool(this.state_object, LayerMask.NameToLayer("Game"));
			sp.setTextureOrder(new List<string>{ "art", "faces", "alpaca", "cat", "chicken", "dog", "rooster", "fatSheep", "sheep", "sheep3" });

			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/cat.png"), new Vect2f(-570, -80), new Vect2f(-1, 1), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/alpaca.png"), new Vect2f(420, -240), new Vect2f(0.75f, 0.75f), 0.18f, 10, false));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/dog.png"), new Vect2f(-520, -240), new Vect2f(-0.75f, 0.75f), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/sheep.png"), new Vect2f(520, -90), new Vect2f(0.5f, 0.5f), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/fatsheep.png"), new Vect2f(520, 80), new Vect2f(0.5f, 0.5f), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/sheep3.png"), new Vect2f(450, 275), new Vect2f(-1, 1), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/rooster.png"), new Vect2f(-550, 75), new Vect2f(0.75f, 0.75f), 0.15f, 10, true));
			eg.addEntity(new AnimatedSpectator(sp, Tools.loadSpriteSheet<Sprite>("Biker Chicks/chicken.png"), new Vect2f(-500, 225), new Vect2f(0.5f, 0.5f), 0.15f, 10, true));

			font = Resources.Load<Font>("Common/Fonts/Chewy");

			// The world camera clears to black. The HUD camera clears nothing, so it draws on top
			// of the world.
			Camera camera = Object.Instantiate(Resources.Load<Camera>("Common/Game Ortho Camera"));
			camera.transform.SetParent(state_object.transform);
			camera.backgroundColor = new Color(0, 0, 0);
			camera.clearFlags = CameraClearFlags.SolidColor;

			Camera hud = Object.Instantiate(Resources.Load<Camera>("Common/HUD Camera"));
			hud.transform.parent = state_object.transform;
			hud.transparencySortMode = TransparencySortMode.Orthographic;
			hud.clearFlags = CameraClearFlags.Nothing;

			text = new TextRenderer(state_object, hud, "HUD");
			text.canvas.transform.SetParent(state_object.transform);
			text.canvas.GetComponent<Canvas>().sortingOrder = 1;

			tiles = new int[map_size.x, map_size.y];
			eggs = new int[map_size.x, map_size.y];

			// Each cell gets a random value once here, so the choice of grass and hay variant
			// stays the same from frame to frame.
			tile_variation = new int[map_size.x + 2, map_size.y + 2];
			for(int i = 0; i < map_size.x + 2; i++) {
				for(int j = 0; j < map_size.y + 2; j++) {
					tile_variation[i, j] = InputHandler.rand(255);
				}
			}

			// Creates all four selectors up front; later code indexes char_select[0..3] without
			// null checks.
			for(int i = 0; i < 4; i++) {
				spawnCharselect(i);
			}

			// Each entry in the JSON "layers" list becomes one map, and its "data" array is
			// converted into an int array that initMap reads.
			Hashtable maps_file = (Hashtable)MiniJSON.jsonDecode(Assets.load<TextAsset>("Biker Chicks/map.json").text);
			ArrayList layers = (System.Collections.ArrayList)maps_file["layers"];
			foreach(Hashtable hash in layers) {
				ArrayList array = hash["data"] as ArrayList;
				int[] map = new int[array.Count];
				for(int i = 0; i < map.Length; i++) {
					map[i] = System.Convert.ToInt32(array[i]);
				}
				maps.Add(map);
			}

			initJoin();
		}
		/// <summary>
		/// The player may leave this state only after the snake award has been found.
		/// </summary>
		public override bool canLeave() {
			return PermaState.found_snake;
		}

		public override void setBackground() {
			base.setBackground();
			// Resets the static count of enabled selectors when the state goes into the
			// background, and fades the music out.
			CharSelect.enabled_count = 0;
			MusicHandler.stopAll(1f);
		}

		public override void setForeground() {
			base.setForeground();
			MusicHandler.play("Biker Chicks/biker chicks.mp3", 0.25f, true, true);
		}

		/// <summary>
		/// Marks every character from index 5 onward as locked, which leaves the first five free to
		/// pick, and saves at once.
		/// </summary>
		public void initializeLocked() {
			for(int i = 5; i < PermaState.chicks_locked.Length; i++) {
				PermaState.chicks_locked[i] = true;
            }
			PermaState.chicks_initialized = true;
			PermaState.save(true);
		}
		/// <summary>
		/// Copies a map layer into `tiles`. Stored values are shifted down by one, and special
		/// codes are replaced as the cells are read.
		/// </summary>
		private void initMap(int map) {
			int spawn = 0;

			current_map = maps[map];

            for (int y = 0; y < map_size.y; y++) {
				for(int x = 0; x < map_size.x; x++) {
					// Reads row by row, so spawn points are recorded in top-to-bottom,
					// left-to-right order; spawn_points[0] is the first marker found.
					int tile = current_map[y * map_size.x + x] - 1;
					// A code of 26 marks a spawn point. It becomes ordinary dark dirt (10), so a
					// map may hold at most four markers, which fill the four spawn_points slots.
					if(tile == 26) {
						tile = 10;
						spawn_points[spawn++] = new Vect2i(x, y);
					}
					// A code of 24 becomes a checkerboard of light and dark dirt; for example,
					// cell (3, 5) has an even sum and gets 4, while (3, 4) gets 8.
					if(tile == 24) {
						tile = (x + y) % 2 == 0 ? 4 : 8;
                    }
                    tiles[x, y] = tile;
					// Clears every egg, so no egg carries over from the previous map.
					eggs[x, y] = 0;
				}
			}
		}

		/// <summary>
		/// Replaces both text lines in one corner. The second line sits 48 px closer to the
		/// screen's vertical centre than the first, and corners 0 to 3 are top-left, top-right,
		/// bottom-left and bottom-right.
		/// </summary>
		public void setCornerText(int corner, string s, string s2 = "") {
			// Destroys all four slots first, so repeated calls never stack text objects.
			for(int i = 0; i < 4; i++) {
				if(join_text[corner, i] != null) {
					Object.Destroy(join_text[corner, i].gameObject);
				}
			}

			Vect2i p = Vect2i.zero;
			Vect2i p2 = Vect2i.zero;
			TextAnchor anchor = TextAnchor.UpperLeft;
			// Any corner outside 0–3 leaves both positions at zero with an upper-left anchor.
			switch(corner) {
				case 0:
					p = new Vect2i(-600 - 30, 360);
					p2 = new Vect2i(-600 - 30, 312);
					anchor = TextAnchor.UpperLeft;
					break;
				case 1:
					p = new Vect2i(600 + 30, 360);
					p2 = new Vect2i(600 + 30, 312);
					anchor = TextAnchor.UpperRight;
					break;
				case 2:
					p = new Vect2i(-600 - 30, -360);
					p2 = new Vect2i(-600 - 30, -312);
					anchor = TextAnchor.LowerLeft;
					break;
				case 3:
					p = new Vect2i(600 + 30, -360);
					p2 = new Vect2i(600 + 30, -312);
					anchor = TextAnchor.LowerRight;
					break;
			}

			join_text[corner, 0] = text.createText(p.x, p.y, s, 45, 1000, 0xFFFFFF, anchor, FontStyle.Normal, font, false, true);
			join_text[corner, 2] = text.createText(p2.x, p2.y, s2, 45, 1000, 0xFFFFFF, anchor, FontStyle.Normal, font, false, true);
		}

		/// <summary>
		/// Puts the same single line in all four corners and leaves their second lines empty.
		/// </summary>
		public void setJoinText(string s) {
			for(int i = 0; i < 4; i++) {
				for(int j = 0; j < 2; j++) {
					if(join_text[i, j] != null) {
                        Object.Destroy(join_text[i, j].gameObject);
					}
				}
			}
			for(int i = 0; i < 4; i++) {
				setCornerText(i, s, "");
			}
		}
		/// <summary>
		/// Rebuilds the centre line, with the unlock message placed 50 px below it.
		/// </summary>
		public void setCenterText(string s, string unlock = "") {
			for(int i = 0; i < 2; i++) {
				if(center_text[i] != null) {
					Object.Destroy(center_text[i].gameObject);
				}
				if(unlock_text[i] != null) {
					Object.Destroy(unlock_text[i].gameObject);
				}
			}

			center_text[0] = text.createText(0, 0, s, 45, 1000, 0xFFFFFF, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, true);
			unlock_text[0] = text.createText(0, -50, unlock, 45, 1000, 0xFFFFFF, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, true);
		}

		/// <summary>
		/// Rejection sampling: it keeps drawing random cells until one has no wall, egg or live
		/// chick. The loop ends only if at least one such cell exists.
		/// </summary>
		public Vect2i findCurrentlyEmpty() {
			Vect2i p;
			do {
				p = new Vect2i(InputHandler.rand(map_size.x), InputHandler.rand(map_size.y));
			} while(wallAt(p) || chickAt(p) != null);

			return p;
		}

		/// <summary>
		/// Same sampling, but it accepts any walkable tile, even one that holds an egg or a chick.
		/// </summary>
		public Vect2i findSpace() {
			Vect2i p;
			do {
				p = new Vect2i(InputHandler.rand(map_size.x), InputHandler.rand(map_size.y));
			} while(!isSpace(p));

			return p;
		}

		public bool isSpace(Vect2i at) {
			// For example, spawn tiles become 10 and are walkable, while grass (0–3) and hay (12
			// and up) are not.
			return(tiles[at.x, at.y] >= 4 && tiles[at.x, at.y] < 12);
		}
		/// <summary>
		/// Returns the first live chick on the cell; dead chicks are ignored, so a dead chick never
		/// blocks a spot.
		/// </summary>
		public Chick chickAt(Vect2i at) {
			for(int i = 0; i < 4; i++) {
				if(chicks[i] != null && !chicks[i].dead && chicks[i].location == at) {
					return chicks[i];
				}
			}
			return null;
		}

		/// <summary>
		/// With `deadly` set, kills every chick whose location matches, whether or not it is
		/// already dead. This reads all four chick slots, so it assumes every slot is filled.
		/// </summary>
		public void explosionAt(Vect2i at, bool deadly = true) {
			if(deadly) {
				for(int i = 0; i < 4; i++) {
					if(at == chicks[i].location) {
						chicks[i].die();
					}
				}
			}

			int n = 10;
			Vect2f[] positions = new Vect2f[n];
			Vect2f[] velocities = new Vect2f[n];
			for(int i = 0; i < n; i++) {
				positions[i] = Chick.gridToPixelPos(at) + new Vect2f(InputHandler.rand(- 10, 10), InputHandler.rand(- 10, 10));
				velocities[i] = new Vect2f(InputHandler.rand(- 2f, 2f), InputHandler.rand(- 2f, 2f));
			}

			// Two particle layers share the same positions and velocities: the dark layer is
			// larger (0.125) and sits 0.1 further back in depth than the orange one (0.1), so the
			// orange particles show a dark rim.
			for(int i = 0; i < n; i++) {
				eg.addEntity(new Particle(sp, art["circle"], positions[i], (25 - at.y) - 0.6f, velocities[i], Vect2f.zero, new Vect2f(1, 1), 0, 0, 1, 0, 0.125f, - 0.004f, 0x000000, 300));
			}
			for(int i = 0; i < n; i++) {
				eg.addEntity(new Particle(sp, art["circle"], positions[i], (25 - at.y) - 0.5f, velocities[i], Vect2f.zero, new Vect2f(1, 1), 0, 0, 1, 0, 0.1f, - 0.004f, 0xFF7F3F, 300));
			}
		}

		/// <summary>
		/// Creates the chick by reflection from a class name in the BikerChicks namespace, so the
		/// name must match a Chick subclass that has a parameterless constructor.
		/// </summary>
		public void spawnChick(int n, string classname) {
			System.Type type = typeof(BikerChicks).Assembly.GetType("BikerChicks." + classname);
			Chick chan = (Chick)System.Activator.CreateInstance(type);
			// Slots 0 and 2 start facing +x and slots 1 and 3 face -x. Each uses its own spawn
			// point, so the map must have supplied all four.
			switch(n) {
				case 0:
					chicks[0] = chan;
					chan.setStart(spawn_points[0], new Vect2i(1, 0), 0);
					break;
				case 1:
					chicks[1] = chan;
					chan.setStart(spawn_points[1], new Vect2i(- 1, 0), 1);
					break;
				case 2:
					chicks[2] = chan;
					chan.setStart(spawn_points[2], new Vect2i(1, 0), 2);
					break;
				case 3:
					chicks[3] = chan;
					chan.setStart(spawn_points[3], new Vect2i(- 1, 0), 3);
					break;
			}
		}

		public void spawnCharselect(int n) {
			char_select[n] = new CharSelect(n, this);
		}

		/// <summary>
		/// Returns to the join phase: picks a new map and clears every per-round object.
		/// </summary>
		public void initJoin() {
			state = JOIN;

			unlock = -1;
			unlock_anim = -1;

			//choose a map!
			string mapset = "chick maps";
			float chance_of_repeat = 0.7f;
			List<int> plist = new List<int>();
			plist.Add(0); plist.Add(1); plist.Add(2); plist.Add(3); plist.Add(4);
			// Chooses among maps 0–4 with Tools.randOfExhausted, passing it the pool key "chick
			// maps" and a 0.7 repeat chance.
			initMap(Tools.randOfExhausted(mapset, chance_of_repeat, plist));

			if(fin != null) {
				Object.Destroy(fin);
				fin = null;
			}

			for(int i = 0; i < 4; i++) {
				char_select[i].nukey_allowed = false;

				// After a round every slot holds a chick, so this releases every joined player and
				// makes each slot a CPU again.
				if(chicks[i] != null) {
					chicks[i] = null;
					chick_input[i] = NONE;
				}
				setCornerText(i, "");

				if(move_markers[i] != null) {
					// A count of 0 hides the marker until the next round.
					move_markers[i].setMarker(0, Vect2i.zero);
				}
			}
			setCenterText("");
		}
		/// <summary>
		/// Each tick this handles character navigation, the blinking prompts, joining by Space or
		/// A, and starting the game.
		/// </summary>
		public void joinTick() {

			bool found_keyboard = false;
			bool someone_ready = false;
			for(int i = 0; i < 4; i++) {
				if(chick_input[i] == KEYBOARD) {
					// Only one keyboard player is supported, and it counts as ready here until the
					// selector check below.
					found_keyboard = true;
					someone_ready = true;
				}
				if(chick_input[i] > 0) {
					someone_ready = true;
				}
				if(char_select[i] != null) {
					if(chick_input[i] == 0) {
						// Slots driven by the keyboard navigate with arrow keys through a
						// key-repeat helper, so holding a key keeps stepping.
						int key = Tools.keyRepeat("Biker chicks char select" + i, 0, 20, 8, InputHandler.last_key);
						if(key == (int)KeyCode.RightArrow) {
							char_select[i].changeCharacter(new Vect2i(1, 0));
						}
						if(key == (int)KeyCode.LeftArrow) {
							char_select[i].changeCharacter(new Vect2i(- 1, 0));
						}
						if(key == (int)KeyCode.UpArrow) {
							char_select[i].changeCharacter(new Vect2i(0, - 1));
						}
						if(key == (int)KeyCode.DownArrow) {
							char_select[i].changeCharacter(new Vect2i(0, 1));
						}
					}
					if(chick_input[i] > 0) {
						Vect2i four_way = Tools.keyRepeat("Biker chicks pad select" + i, Vect2i.zero, 20, 8, InputHandler.pads[chick_input[i] - 1].four_way);
						char_select[i].changeCharacter(four_way);
					}
				}
			}

			// Starting needs at least one joined human, and every enabled selector must be ready.
			// With no humans, someone_ready stays false.
			foreach(CharSelect c in char_select) {
				if(c.enabled && !c.ready) {
					someone_ready = false;
				}
			}

			// The prompts blink on a 120-tick cycle: they are written at ticks 0 and 60 and
			// cleared at 40 and 100. At tick 0, unjoined slots read "Press Space to Join" unless a
			// keyboard player exists; at tick 60 they always read "Press A to Join".
			int mod = (time % 120);
			if(mod == 0) {
				for(int i = 0; i < 4; i++) {
					if(chick_input[i] >= 0 && !char_select[i].ready) {
						setCornerText(i, "Choose a character");
					} else if(chick_input[i] >= 0 && !someone_ready) {
						setCornerText(i, "Waiting for selections");
					} else if(chick_input[i] == KEYBOARD) {
						setCornerText(i, "Press Enter to Begin");
					} else if(chick_input[i] > 0) {
						setCornerText(i, "Press X to Begin");
					} else if(!found_keyboard) {
						setCornerText(i, "Press Space to Join");
					} else {
						setCornerText(i, "Press A to Join");
					}
				}
			} else if(mod == 40) {
				setJoinText("");
				setCenterText("");
			} else if(mod == 60) {
				for(int i = 0; i < 4; i++) {
					if(chick_input[i] >= 0 && !char_select[i].ready) {
						setCornerText(i, "Choose a character");
					} else if(chick_input[i] >= 0 && !someone_ready) {
						setCornerText(i, "Waiting for selections");
					} else if(chick_input[i] == KEYBOARD) {
						setCornerText(i, "Press Enter to Begin");
					} else if(chick_input[i] > 0) {
						setCornerText(i, "Press X to Begin");
					} else {
						setCornerText(i, "Press A to Join");
					}
				}
			} else if(mod == 100) {
				setJoinText("");
				setCenterText("");
			}

			// Space claims the lowest free slot for the keyboard; after that, found_keyboard
			// blocks any further keyboard joins.
			if(!found_keyboard && InputHandler.keys_down[(int)KeyCode.Space]) {
				for(int i = 0; i < 4; i++) {
					if(chick_input[i] == - 1) {
						chick_input[i] = KEYBOARD;
						char_select[i].setEnabled(true);
						setCornerText(i, "");
						break;
					}
				}
			}
			// A pad's A button claims the lowest free slot only if that pad is not already bound
			// to a slot; for example, pad 2 is stored as 3.
			for(int i = 0; i < InputHandler.pads.Length; i++) {
				if(InputHandler.pads[i].a_down) {
					bool found = true;
					for(int j = 0; j < 4; j++) {
						if(chick_input[j] == i + 1) {
							found = false;
						}
					}
					if(found) {
						for(int k = 0; k < 4; k++) {
							if(chick_input[k] == - 1) {
								chick_input[k] = i + 1;
								char_select[k].setEnabled(true);
								setCornerText(k, "");
								break;
							}
						}
					}
				}
			}

			bool someone_started = false;

            // X on any pad, whether joined or not, or Return once a keyboard player exists, starts
            // the game, but only when someone_ready holds.
            for(int i = 0; i < InputHandler.pads.Length; i++) {
				if(InputHandler.pads[i].x_down) {
					someone_started = true;
				}
			}
			if(found_keyboard && InputHandler.keys_down[(int)KeyCode.Return]) {
				someone_started = true;
			}
			if(someone_ready && someone_started) {
				initPlay();

				setCenterText("");
			}
		}

		/// <summary>
		/// Starts a move-gathering round. It runs for the first round and again after every results
		/// phase.
		/// </summary>
		public void initPlay() {
			state = PLAY;
			// Sixty countdown steps; playTick removes one every 60 ticks, so a round lasts at most
			// 3600 ticks.
			move_timeout = 60m;

			for(int i = 0; i < 4; i++) {
				if(char_select[i].enabled) {
					char_select[i].setEnabled(false);
				}
			}

			//instantiate, or reset, move markers
			for(int i = 0; i < 4; i++) {
				if(move_markers[i] == null) {
					move_markers[i] = new MoveMarker(i);
					eg.addEntity(move_markers[i]);
				}
				move_markers[i].setMarker(0, Vect2i.zero);
			}

			for(int i = 0; i < 4; i++) {
				// Chicks are created only in the first round, and CPU slots get "Clucker". Later
				// rounds keep the same objects, including the dead ones.
				if(chicks[i] == null) {
					if(chick_input[i] == NONE) {
						spawnChick(i, "Clucker");
					} else {
						spawnChick(i, char_select[i].classname);
					}
				}
				if(chick_input[i] == NONE && !chicks[i].dead) {
					setCornerText(i, "CPU");
				}
			}

			for(int i = 0; i < 4; i++) {
				// A chick with `randy` set is swapped each round for a random character. The new
				// one keeps its location, direction, color and randy flag. The character table has
				// three entries per character, with the class name at offset 1.
				if(chicks[i].randy && !chicks[i].dead) {
					int c = InputHandler.rand(CharSelect.max);
					string classname = CharSelect.characters[c * 3 + 1];

					Tools.trace(classname);
					System.Type type = typeof(BikerChicks).Assembly.GetType("BikerChicks." + classname);
					Chick b = (Chick)System.Activator.CreateInstance(type);

					b.randy = true;
					b.location = chicks[i].location;
					b.direction = chicks[i].direction;
					b.color = chicks[i].color;

					chicks[i] = b;
				} else {
					chicks[i].resetTurn();
				}
			}
		}

		/// <summary>
		/// Finds the winner, grants any unlock and the snake award, and shows the result.
		/// </summary>
		public void initFin() {
			state = FIN;
			string info = null;
			int win_index = - 1;
			int winner = - 1;

			// initFin is reached only with fewer than two live chicks, so at most one survivor
			// sets these values. A CPU survivor leaves win_index at -1, which means it can unlock
			// nothing.
			for(int i = 0; i < 4; i++) {
				if(!chicks[i].dead) {
					winner = i;
					if(chick_input[i] >= 0) {
						info = char_select[i].classname;
						win_index = char_select[i].character;
					} else {
						info = "CPU";
					}
				}

				setCornerText(i, "");
				move_markers[i].setMarker(0, Vect2i.zero);
			}

			// If nobody survived, the highest-indexed chick with wins_ties wins instead.
			if(info == null) {
				for(int i = 0; i < 4; i++) {
					if(chicks[i].wins_ties) {
						win_index = char_select[i].character;
						info = char_select[i].classname;
						winner = i;
                    }
				}
			}

			if(info == null) {
				info = "Nobody";
			}

			unlock = -1;

			//determine what was won...
			int next_win = win_index + 5;
			if(next_win < CharSelect.characters.Length / 3 && CharSelect.characters[next_win * 3 + 1] == "Nukey") {
				next_win += 5;
			}

			// When legendary_permalocked is set, target 51 is replaced by 100.
			if(next_win == 51 && PermaState.legendary_permalocked) {
				next_win = 100;
			}
			// Only a target that is in range and still locked is unlocked and saved. The winner's
			// selector jumps to it, and the lock animation starts.
			if(win_index >= 0 && next_win < CharSelect.characters.Length / 3 && PermaState.chicks_locked[next_win]) {
				PermaState.chicks_locked[next_win] = false;
				PermaState.save(true);
				char_select[winner].setCharacter(next_win);
				unlock = winner;
				unlock_anim = 0;
			}

			//release snake! (if you win too many times, but win at least once)
			if(win_index >= 0) {
				// The third game with a human-character winner grants award 6 once, then closes
				// this state after 300 ticks through tick()'s leave_timeout.
				if(++wins >= 3 && !PermaState.found_snake) {
					Conductor.eg.addEntity(new AwardItem(Conductor.sp, 6));
					PermaState.found_snake = true;
					PermaState.save(true);

					leave_timeout = 300;
				}
			}

			string s = info + " wins!";
			setCenterText(s, unlock > - 1 ? " " + char_select[unlock].classname + " unlocked!" : "");

			// The fin banner is built only when no unlock animation is playing; initJoin destroys
			// it.
			if(unlock == -1) {
				fin = new GameObject();
				SpriteRenderer sr = fin.AddComponent<SpriteRenderer>();
				sr.sprite = art["fin"];
				sr.transform.parent = state_object.transform;
				sr.transform.localScale = new Vector3(115, 100, 1);
				sr.transform.localPosition = new Vector3(0, 75, 1.5f);
			}
		}
		/// <summary>
		/// Counts down in tick() and pops the state when it reaches 0; -1 means off.
		/// </summary>
		public int leave_timeout = -1;

		public void finTick() {
			
			// Moves the unlock animation forward one frame per tick so that draw() can ease it in.
			if(unlock_anim > -1) {
				unlock_anim++;
			}
			
			// Shows the continue prompt for 40 of every 60 ticks.
			if(time % 60 == 0) {
				for(int i = 0; i < 4; i++) {
					if(chick_input[i] == KEYBOARD) {
						setCornerText(i, "Press space to continue");
					} else if(chick_input[i] > 0) {
						setCornerText(i, "Press A to continue");
					} else {
						setCornerText(i, "");
					}
				}
			}
			if(time % 60 == 40) {
				for(int i = 0; i < 4; i++) {
					setCornerText(i, "");
				}
			}
			// Space from the keyboard player or A from any bound pad starts a new join phase.
			for(int i = 0; i < 4; i++) {
				if(chick_input[i] == KEYBOARD && InputHandler.keys_down[(int)KeyCode.Space]) {
					initJoin();
				} else if(chick_input[i] > 0 && InputHandler.pads[chick_input[i] - 1].a_down) {
					initJoin();
				}
			}
		}

		/// <summary>
		/// Collects moves from every live chick that still has moves left, refreshes the corner
		/// hints, and ends the round on timeout or when all chicks are done.
		/// </summary>
		public void playTick() {
			for(int i = 0; i < 4; i++) {

				if(chicks[i].dead || !chicks[i].movesLeft()) {
					continue;
				}

				switch(chick_input[i]) {
					case NONE:
						// A CPU chooses one move every 20 ticks, planning from the cell where its
						// current queue ends.
						if(time % 20 == 0) {
							Vect2i v = chicks[i].location;
							foreach(Vect2i v_ in chicks[i].moves) {
								v += v_;
							}

							bool chose = false;
							Vect2i v_next = chicks[i].direction;
							// Each turn has a 20% chance, so the CPU may keep its heading, turn,
							// or turn both ways and end up facing forward again.
							if(InputHandler.rand(1f) < 0.2f) {
								v_next = v_next.cw();
							}
							if(InputHandler.rand(1f) < 0.2f) {
								v_next = v_next.ccw();
							}
							// Tries up to four headings, rotating clockwise each time. It rejects
							// a wall, an egg or any cell already on its own queued path, starting
							// from its current location.
							for(int j = 0; j < 4; j++) {
								bool go = true;
								Vect2i v_sum = v + v_next;
							
								if(wallAt(v_sum)) {
									go = false;
								}

								Vect2i check_vect = chicks[i].location;
								foreach(Vect2i v_ in chicks[i].moves) {
									if(v_sum == check_vect) {
										go = false;
										break;
									}
									check_vect += v_;
								}

								if(go) {
									chicks[i].addMove(v_next);
									chose = true;
									break;
								}

								v_next = v_next.cw();

							}
							// When all four headings are blocked, it adds a random cardinal move
							// anyway.
							if(!chose) {
								chicks[i].addMove(Vect2i.randNSEW());
							}

							move_markers[i].setMarker(chicks[i].moves.Count, Vect2i.zero);
							redraw_text = true;
						}
						break;
					case KEYBOARD:
						// One move per key press; if several are pressed together, Up wins over
						// Down, then Left, then Right.
						if(InputHandler.keys_down[(int)KeyCode.UpArrow]) {
							chicks[i].addMove(new Vect2i(0, - 1));
						} else if(InputHandler.keys_down[(int)KeyCode.DownArrow]) {
							chicks[i].addMove(new Vect2i(0, 1));
						} else if(InputHandler.keys_down[(int)KeyCode.LeftArrow]) {
							chicks[i].addMove(new Vect2i(- 1, 0));
						} else if(InputHandler.keys_down[(int)KeyCode.RightArrow]) {
							chicks[i].addMove(new Vect2i(1, 0));
						} else if(InputHandler.keys_down[(int)KeyCode.Space] && chicks[i].specials < chicks[i].maxSpecials()) {
							chicks[i].specials++;
							chicks[i].addMove(Vect2i.zero);
						}

						move_markers[i].setMarker(chicks[i].moves.Count, Vect2i.zero);
						redraw_text = true;
						break;
					default:
						Pad p = InputHandler.pads[chick_input[i] - 1];
						Vect2i dir = p.four_way;
						// A pad adds a move when A is pressed while a direction is held. The
						// marker previews the held direction until no moves are left, and X queues
						// a special only when no direction is held.
						if(dir != Vect2i.zero) {
							if(p.a_down) {
								chicks[i].addMove(dir);
							}
							if(!chicks[i].movesLeft()) {
								dir = Vect2i.zero;
							}
							redraw_text = true;
						} else if(p.x_down && chicks[i].specials < chicks[i].maxSpecials()) {
							chicks[i].specials++;
							chicks[i].addMove(Vect2i.zero);
							redraw_text = true;
						}

						move_markers[i].setMarker(chicks[i].moves.Count, dir);
						break;
				}
			}

			// Rebuilds every corner each time input changes and at least once every 60 ticks. The
			// hint about special moves takes the second half of every 120-tick cycle.
			if(redraw_text || time % 60 == 0) {
				redraw_text = false;
				for(int i = 0; i < 4; i++) {
					string moves_left = (chicks[i].max_moves - chicks[i].moves.Count) + " moves left.";
					if(chicks[i].dead || chicks[i].max_moves == 0) {
						setCornerText(i, "");
					} else if(!chicks[i].movesLeft()) {
						setCornerText(i, "Waiting for other players...");
					} else if(chick_input[i] == KEYBOARD) {
						if(chicks[i].specials < chicks[i].maxSpecials() && (time % 120 >= 60)) {
							setCornerText(i, "Space to perform special move", moves_left);
						} else {
							setCornerText(i, "Arrows to register moves", moves_left);
						}
					} else if(chick_input[i] > 0) {
						if(chicks[i].specials < chicks[i].maxSpecials() && (time % 120 >= 60)) {
							setCornerText(i, "X to perform special move", moves_left);
						} else {
							setCornerText(i, "Hold direction and press A to", "register moves. " + moves_left);
						}
					}
				}
			}

			if(time % 60 == 0) {
				move_timeout--;
			}

			int num_done = 0;
			for(int i = 0; i < 4; i++) {
				if(chicks[i] == null || chicks[i].dead || !chicks[i].movesLeft()) {
					num_done++;
				}
			}
			// The round ends when the countdown reaches zero or when every slot is dead or out of
			// moves.
			if(move_timeout == 0 || num_done == 4) {
				initResults();
			}
		}

		/// <summary>
		/// Moves into execution: it shows each live chick's full queue, then fills any unused moves
		/// with random ones so that every live chick uses its whole allowance.
		/// </summary>
		public void initResults() {
			state = RESULTS;
			for(int i = 0; i < 4; i++) {
				if(!chicks[i].dead && chicks[i].moves.Count > 0) {
					setCornerText(i, "Computing results...");
				} else {
					setCornerText(i, "");
				}

				if(!chicks[i].dead) {
					move_markers[i].setMarker(chicks[i].moves);
					while(chicks[i].movesLeft()) {
						chicks[i].addMove(Vect2i.randNSEW());
					}
				}
			}
			// Now a tick countdown. The first resultsTick lowers it to 19.
			move_timeout = 20m;
		}

		bool moved = false;
		/// <summary>
		/// Plays out the queues. Each 20-tick cycle counts down, and a chick acts on the tick when
		/// the counter equals its move_priority, so a higher priority acts earlier in the cycle.
		/// </summary>
		public void resultsTick() {

			// When the counter reaches 0 it is set to 20 before the priority check below, so
			// priority 20 acts on that same tick and priority 0 never does.
			if(--move_timeout == 0) {
				move_timeout = 20m;
				// A cycle in which anyone moved just clucks and goes on. A cycle with no moves
				// means every queue is empty, so the turn ends and the next phase is chosen.
				if(moved) {
					sounds.play("Cluck " + InputHandler.rand(16), 1.5f, InputHandler.rand(0.9f, 1.1f));
				} else {
					int num_left = 0;
					for(int i = 0; i < 4; i++) {
						if(!chicks[i].dead) {
							num_left++;
                        }
					}

					foreach(Chick c in chicks) {
						c.endTurn();
					}

					if(num_left < 2) {
						initFin();
					} else {
						initPlay();
					}
				}
				moved = false;
			}

			for(int i = 0; i < 4; i++) {
				if(chicks[i].moves.Count > 0 && !chicks[i].dead && (decimal)chicks[i].move_priority == move_timeout) {
					// A zero vector in the queue is a special move.
					if(chicks[i].moves[0] == Vect2i.zero) {
						sounds.play("Cockadoodle", 0.50f, 1);
						chicks[i].special();
					} else {
						chicks[i].move(chicks[i].moves[0]);
					}
					moved = true;
					chicks[i].moves.RemoveAt(0);
					move_markers[i].setMarker(chicks[i].moves);
				}
			}

			for(int i = 0; i < 4; i++) {
				if(chicks[i].dead) {
					continue;
				}

				Vect2i p = chicks[i].location;

				bool egg;
				// A chick on a wall or egg cell triggers its own wall handling. An egg it hits is
				// flipped to negative, for example 3 becomes -3, which marks it broken.
				if(wallAt(p, out egg)) {
					if(egg) {
						eggs[p.x, p.y] *= - 1;
                    }
					chicks[i].wallCollision(p, egg);
				}

				// Pairs on the same cell are visited as both (i, j) and (j, i), so each
				// chickCollision call happens twice per tick for that pair.
				for(int j = 0; j < 4; j++) {
					if(chicks[j].dead) {
						continue;
					}

					if(i != j && chicks[i].location == chicks[j].location) {
						chicks[i].chickCollision(chicks[j]);
						chicks[j].chickCollision(chicks[i]);
					}
				}
			}
		}

		/// <summary>
		/// Treats cells off the map as walls with egg set to false, treats intact eggs as walls
		/// with egg set to true, and otherwise treats any tile that is not walkable as a wall.
		/// </summary>
		public bool wallAt(Vect2i location, out bool egg) {
			egg = false;
			if(location.x < 0 || location.x >= map_size.x || location.y < 0 || location.y >= map_size.y) {
				return true;
			}
			if(eggAt(location)) {
				egg = true;
				return true;
			}

			return !isSpace(location);
		}
		public bool wallAt(Vect2i location) {
			bool not_used;
			return wallAt(location, out not_used);
		}
		/// <summary>
		/// Returns false off the map, and true only for intact (positive) eggs.
		/// </summary>
		public bool eggAt(Vect2i location) {
			if(location.x < 0 || location.x >= map_size.x || location.y < 0 || location.y >= map_size.y) {
				return false;
			}
			return(eggs[location.x, location.y] > 0);
		}

		/// <summary>
		/// Runs the shared updates before the phase handler. During play and results it also lets
		/// humans skip ahead when only CPUs are left alive.
		/// </summary>
		public override void tick() {
			base.tick();
			eg.tick();
			sounds.tick();
			foreach(Chick c in chicks) {
				if(c != null) {
					c.tick();
				}
			}
			for(int i = 0; i < 4; i++) {
				char_select[i].tick();
			}

			// Counts down only after initFin has set it, then returns to the previous state.
			if(leave_timeout > - 1) {
				if(--leave_timeout == 0) {
					conductor.popState();
				}
			}

			if(time % 60 == 0) {
				redraw_text = true;
			}

			switch(state) {
				case JOIN:
					joinTick();
					break;
				case PLAY:
					playTick();
					break;
				case RESULTS:
					resultsTick();
					break;
				case FIN:
					finTick();
					break;
			}

			if(state == PLAY || state == RESULTS) {
				bool found = false;
				bool key = false;
				bool pad = false;

				for(int i = 0; i < 4; i++) {
					if(chick_input[i] == KEYBOARD) {
						key = true;
					}
					if(chick_input[i] > 0) {
						pad = true;
					}
					// A skip needs every live chick to be a CPU; with a human still alive, nothing
					// here runs.
					if(!chicks[i].dead && chick_input[i] != -1) {
						found = true;
					}
				}
				if(!found) {
					for(int i = 0; i < 4; i++) {
						if(chick_input[i] == KEYBOARD && InputHandler.keys_down[(int)KeyCode.Space]) {
							initJoin();
						} else if(chick_input[i] > 0 && InputHandler.pads[chick_input[i] - 1].a_down) {
							initJoin();
						}
					}
					if(redraw_text) {
						// The skip hint switches every 60 ticks between the pad wording and the
						// keyboard wording, depending on which input types have joined.
						if(time % 120 < 60 && pad) {
							setCenterText("Only CPU players left. Press A to skip.");
						}
						if(time % 120 >= 60 && key) {
							setCenterText("Only CPU players left. Press space to skip.");
						}
					}
				}
			}

			// Cleared at the end of each tick, so a redraw request affects only the phase handler
			// run in the same tick.
			redraw_text = false;
		}

		/// <summary>
		/// Draws a bobbing egg with a shadow. Each cell has its own sine phase, and the egg
		/// squashes down to 90% and rises 5 px at the peak of the bob; for example, |sin| = 1 gives
		/// squash 0.9 and lift 5.
		/// </summary>
		public void drawEgg(Vect2i location, int color) {
			int x = location.x;
			int y = location.y;
			float bob_offset = Mathf.Sin(time / 10f + x * 100 + y * 200);
			float bob_amount_squash = 1 - Mathf.Abs(bob_offset) / 10;
			float bob_amount_jump = Mathf.Abs(bob_offset) * 5;

			sp.draw(Chick.gridToPixelPos(new Vect2i(x, y)) - new Vect2f(0, 26), (25 - y) - 0.3f, art["shadowblob"], (1f / 7) * bob_amount_squash, (0.2f) * bob_amount_squash, 0, 0xFFFFFF, 0.3f);
			sp.draw(Chick.gridToPixelPos(new Vect2i(x, y)) - new Vect2f(0, 8 - bob_amount_jump), (25 - y) - 0.5f, art[egg_name[color]], 1f / 3f, 1f / 3f);
		}

		/// <summary>
		/// Indexed by egg value minus 1, so stored egg values 1–4 select these sprites.
		/// </summary>
		public string[] egg_name = new string[]{ "egggreen", "eggblue", "egggrey", "eggred" };
		public string[] brokenegg_name = new string[]{ "brokenegggreen", "brokeneggblue", "brokenegggrey", "brokeneggred" };

		/// <summary>
		/// Redraws everything each frame: clear the pool, draw the ground, then draw the hay, eggs
		/// and chicks row by row, then entities, the unlock animation and the selectors, and
		/// finally blit.
		/// </summary>
		public override void draw() {

			sp.clear();

			// The loop covers a one-cell border around the map. Border cells count as tile 0, so
			// they are drawn as grass.
			for(int y = - 1; y < map_size.y + 1; y++) {
				for(int x = - 1; x < map_size.x + 1; x++) {

					Vect2i location = new Vect2i(x, y);
					int tile = 0;
					if(x >= 0 && x < map_size.x && y >= 0 && y < map_size.y) {
						tile = tiles[x, y];
					}

					string tile_name = null;
					if(tile < 4) {
						switch((tile_variation[x + 1, y + 1]) % 5) {
							case 0:
								tile_name = "grass1";
								break;
							case 1:
								tile_name = "grass2";
								break;
							case 2:
								tile_name = "grass3";
								break;
							case 3:
								tile_name = "grass4";
								break;
							case 4:
								tile_name = "grass5";
								break;
						}
						sp.draw(Chick.gridToPixelPos(location) + new Vect2f(0.5f, 0.5f), 25 - y, art[tile_name], 1, 1);
					} else {
						// Dirt sprites: 4–6 light, 7 light with an apple, 8–10 dark, and 11 dark
						// with an apple.
						if(tile < 7) {
							tile_name = "dirt-light";
						} else if(tile == 7) {
							tile_name = "dirt-light-apple";
						} else if(tile < 11) {
							tile_name = "dirt-dark";
						} else if(tile == 11) {
							tile_name = "dirt-dark-apple";
						}

						if(tile_name != null) {
							sp.draw(Chick.gridToPixelPos(location), 25 - y, art[tile_name], 0.6666667f, 0.6666667f);
						}
					}
				}
			}

			for(int y = 0; y < map_size.y; y++) {
				for(int x = 0; x < map_size.x; x++) {

					Vect2i location = new Vect2i(x, y);
					int tile = tiles[x, y];

					string tile_name = null;
					if(tile > 11) {
						// Hay uses tile_variation without the +1 offset, so its variants are
						// chosen independently of the grass pattern.
						switch(tile_variation[x, y] % 3) {
							case 0:
								tile_name = "hay1";
								break;
							case 1:
								tile_name = "hay2";
								break;
							case 2:
								tile_name = "hay3";
								break;
						}
						sp.draw(Chick.gridToPixelPos(location), 25 - y, art[tile_name], 0.6666667f, 0.6666667f);
					}
				}

				// Eggs and chicks are drawn inside the same row loop as the hay, so each row's
				// objects follow that row's tiles.
				for(int x = 0; x < map_size.x; x++) {
					Vect2i location = new Vect2i(x, y);

					if(eggs[x, y] > 0) {
						if(eggs[x, y] == 5) {
							continue;
						}
						drawEgg(location, eggs[x, y] - 1);
					}
					if(eggs[x, y] < 0) {
						if(eggs[x, y] == - 5) {
							continue;
						}
						// A broken egg's sprite index is its negated value minus 1; for example,
						// -3 selects brokenegg_name[2].
						sp.draw(Chick.gridToPixelPos(location) - new Vect2f(0, 15), 25 - y - 0.5f, art[brokenegg_name[- eggs[x, y] - 1]], 1f / 3f, 1f / 3f);
					}

					Chick c = chickAt(location);
					if(c != null) {
						c.draw();
					}
				}
			}

			eg.draw();

			// The lock animation raises the unlocked portrait, lifts the hook over about the first
			// 50 frames, and fades the lock parts as the counter passes 50 to 150.
			if(unlock_anim >= 0) {
				float height = Tools.smoothstep(unlock_anim / 200f + 0.5f, 150, 160f);
				sp.draw(new Vect2f(0, height), 0.95f, CharSelect.faces[char_select[unlock].human_image]);
				float hook_alpha = Tools.smoothstep(unlock_anim / 100f - 0.5f, 1f, 0f);
				sp.draw(new Vect2f(0, height + Tools.smoothstep(unlock_anim / 50f, 0f, 30)), 0.9f, CharSelect.faces["lockhook"], 1, 1, 0, 0xFFFFFF, hook_alpha);
				sp.draw(new Vect2f(0, height), 0.8f, CharSelect.faces["lockbase"], 1, 1, 0, 0xFFFFFF, hook_alpha);
			}

			for(int i = 0; i < 4; i++) {
				char_select[i].draw(sp);
			}

			sp.blit();
		}
	}
}
