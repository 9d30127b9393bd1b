using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TXTWorld {
	// The TXT World game: builds the rooms from the map, turns the keys and the pad into the player's input,
	// ticks the room the player is in, and draws it with the HUD, the status line and the menus.
	public class TXTWorld : States.State {
		public static bool[,] sigil = new bool[Room.width, Room.height];
		public static string[] colors = {
			"black", "navy", "green", "teal", "red", "purple", "brown", "grey",
			"dark grey", "blue", "lime", "cyan", "orange", "pink", "yellow", "white"
		};

		public GridRenderer text;
		public SoundSet sounds;
		public Camera camera;

		public Room[,] rooms;
		public int rooms_wide, rooms_high;
		public Vect2i current_room;
		public Room utility_room, gorilla_grove, gem_factory, warren_room, gift_shop, yellow_room,
		            inside_cathedral, frog_room, island, dungeon_sw, dungeon_se, wizards_hut;

		public int player_color;
		public int restart_as = -1;
		public int restart_color;
		public int pause_state;
		public int punch_yourself;

		public bool snake_mode, stealth_mode, bomb_mode, icy_mode, inverse_darkness, autosword_mode, dark_mode,
		            gauntlet_mode, decaying_torch, go_here_random, last_used_pad;
		public KeyCode latest_key;

		public List<Pair<Vect2i,Vect2i>> compass_destinations = new List<Pair<Vect2i,Vect2i>>();
		public List<Vect2i> rooms_seen = new List<Vect2i>();
		public IEnumerable<StoryMessage> storymsgs;
		public Ghost ghost;

		public string message;
		public int message_timeout;
		public bool writing_message;
		public Vect2i message_spot;

		public TXTWorld() : this(1, 1) {
		}

		// start_as 5 starts the gauntlet (its ghost and the gauntlet rules); player_color picks which ☻ of the
		// map is you (the one with that background colour).
		public TXTWorld(int start_as, int player_color) {
			this.player_color = player_color;
			this.restart_color = player_color;
			gauntlet_mode = start_as == 5;

			sounds = new SoundSet("TXTWorld/sounds");

			text = Object.Instantiate(Resources.Load<GridRenderer>("Common/EGA Text Grid")) as GridRenderer;
			text.transform.parent = state_object.transform;

			camera = Object.Instantiate(Resources.Load<Camera>("Common/HUD Camera")) as Camera;
			camera.transform.parent = state_object.transform;

			Word.resetExistingWords();
			FrogBrain.resetBrain();
			FrogBrain.txt = this;
			SoapstoneMenu.menu = null;

			buildWorld();

			storymsgs = loadStoryMessages();
			if (gauntlet_mode) {
				ghost = new Ghost(this);
			}
			pause_state = 1;
		}

		// TXTWorld/world.bytes: byte 0 rooms_wide, byte 1 rooms_high, then 12 pairs (x, y) naming the special
		// rooms in the order utility room, gorilla grove, gem factory, warren room, gift shop, yellow room, inside
		// cathedral, frog room, island, dungeon SW, dungeon SE, wizard's hut. Then three layers of the whole world
		// as one image of (rooms_wide*59) x (rooms_high*22) cells, 3 bytes a cell (CP437 char, fg, bg), row by
		// row: the background, the entities and the overlay (a cell whose char is not 0 replaces the background).
		void buildWorld() {
			byte[] map = Resources.Load<TextAsset>("TXTWorld/world").bytes;
			rooms_wide = map[0];
			rooms_high = map[1];
			int pitch = rooms_wide * Room.width * 3;
			int layer_size = pitch * rooms_high * Room.height;
			int start = 2 + 12 * 2;
			byte[] world = new byte[layer_size],
			       entities = new byte[layer_size],
			       overlay = new byte[layer_size];
			System.Array.Copy(map, start, world, 0, layer_size);
			System.Array.Copy(map, start + layer_size, entities, 0, layer_size);
			System.Array.Copy(map, start + layer_size * 2, overlay, 0, layer_size);

			sigil = new bool[Room.width, Room.height];
			rooms = new Room[rooms_wide, rooms_high];
			for (int x = 0; x < rooms_wide; x++) {
				for (int y = 0; y < rooms_high; y++) {
					int offset = y * Room.height * pitch + x * Room.width * 3;
					rooms[x, y] = new Room(world, overlay, offset, pitch, this, new Vect2i(x, y));
				}
			}

			Room[] special = new Room[12];
			for (int i = 0; i < 12; i++) {
				special[i] = rooms[map[2 + i * 2], map[3 + i * 2]];
			}
			utility_room = special[0];
			gorilla_grove = special[1];
			gem_factory = special[2];
			warren_room = special[3];
			gift_shop = special[4];
			yellow_room = special[5];
			inside_cathedral = special[6];
			frog_room = special[7];
			island = special[8];
			dungeon_sw = special[9];
			dungeon_se = special[10];
			wizards_hut = special[11];

			for (int x = 0; x < rooms_wide; x++) {
				for (int y = 0; y < rooms_high; y++) {
					int offset = y * Room.height * pitch + x * Room.width * 3;
					rooms[x, y].spawnObjects(entities, null, offset, pitch);
				}
			}
			if (PermaState.found_time_mushyn) {
				applyTimeMachinePatch();
			}
			rooms_seen.Add(current_room);
		}

		// TXTWorld/storymsgs.json: rows of [room_x, room_y, delay, portrait, message].
		List<StoryMessage> loadStoryMessages() {
			var ret = new List<StoryMessage>();
			var rows = (ArrayList)MiniJSON.jsonDecode(Resources.Load<TextAsset>("TXTWorld/storymsgs").text);
			foreach (ArrayList row in rows) {
				string[] msg = new string[row.Count];
				for (int i = 0; i < row.Count; i++) {
					msg[i] = row[i].ToString();
				}
				ret.Add(new StoryMessage(msg));
			}
			return ret;
		}

		public Room room() {
			return rooms[current_room.x, current_room.y];
		}

		public void setMessage(string msg, bool long_text = false) {
			message = msg;
			message_timeout = long_text ? 360 : 180;
		}

		public void playBump() {
			if (PermaState.used_second_door) {
				sounds.play("bump IRL");
			}
			else {
				sounds.play("bump");
			}
		}

		public void footstepSound() {
			if (PermaState.used_second_door) {
				sounds.play("footstep IRL");
			}
			else {
				sounds.play("footstep");
			}
		}

		// Each step lets go of an arrow that is no longer held (its release may have come while a menu
		// had the input).
		public void releaseMovement() {
			if (latest_key != KeyCode.None && !InputHandler.keys[(int)latest_key]) {
				latest_key = KeyCode.None;
			}
		}

		public bool timeMachineActive() {
			return PermaState.found_time_mushyn;
		}

		// Opens row 17 on the left and right edges of every room, where the player walks into the HUD's
		// time machine and out into the next room.
		public void applyTimeMachinePatch() {
			foreach (Room r in rooms) {
				if (r.gravity) {
					continue;
				}
				foreach (int x in new int[] { 0, Room.width - 1 }) {
					r.definition[x, Player.time_machine_height, 0] = 32;
					r.definition[x, Player.time_machine_height, 1] = 7;
					r.definition[x, Player.time_machine_height, 2] = 0;
				}
			}
		}

		void processInput(Player player) {
			Vect2i movement = new Vect2i(0, 0);
			Vect2i secondary_movement = new Vect2i(0, 0);
			Pad pad = InputHandler.active_pad;

			movement = pad.four_way;

			Vect2f left_stick = pad.left_stick;
			if (left_stick.length() > 0.5f) {
				movement = new Vect2i(0, 0);
				if (Mathf.Abs(left_stick.x) > Mathf.Abs(left_stick.y)) {
					if (left_stick.x < -0.5) {
						movement.x = -1;
					}
					if (left_stick.x > 0.5) {
						movement.x = 1;
					}
					if (movement.x != 0 && left_stick.y < -0.25f) {
						secondary_movement.y = -1;
					}
					if (movement.x != 0 && left_stick.y > 0.25f) {
						secondary_movement.y = 1;
					}
				} else {
					if (left_stick.y < -0.5) {
						movement.y = -1;
					}
					if (left_stick.y > 0.5) {
						movement.y = 1;
					}
					if (movement.y != 0 && left_stick.x < -0.25f) {
						secondary_movement.x = -1;
					}
					if (movement.y != 0 && left_stick.x > 0.25f) {
						secondary_movement.x = 1;
					}
				}
			}

			KeyCode[] arrows = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };
			foreach (KeyCode arrow in arrows) {
				if (InputHandler.keys_down[(int)arrow]) {
					latest_key = arrow;
				}
				if (InputHandler.keys_up[(int)arrow] && latest_key == arrow) {
					latest_key = KeyCode.None;
				}
			}
			if (latest_key == KeyCode.LeftArrow) {
				movement = new Vect2i(-1, 0);
			}
			if (latest_key == KeyCode.RightArrow) {
				movement = new Vect2i(1, 0);
			}
			if (latest_key == KeyCode.UpArrow) {
				movement = new Vect2i(0, -1);
			}
			if (latest_key == KeyCode.DownArrow) {
				movement = new Vect2i(0, 1);
			}

			if (InputHandler.keys[(int)KeyCode.LeftArrow] && movement != new Vect2i(-1, 0)) {
				secondary_movement = movement;
				movement = new Vect2i(-1, 0);
			}
			if (InputHandler.keys[(int)KeyCode.RightArrow] && movement != new Vect2i(1, 0)) {
				secondary_movement = movement;
				movement = new Vect2i(1, 0);
			}
			if (InputHandler.keys[(int)KeyCode.UpArrow] && movement != new Vect2i(0, -1)) {
				secondary_movement = movement;
				movement = new Vect2i(0, -1);
			}
			if (InputHandler.keys[(int)KeyCode.DownArrow] && movement != new Vect2i(0, 1)) {
				secondary_movement = movement;
				movement = new Vect2i(0, 1);
			}

			if (pad.touched()) {
				last_used_pad = true;
			}
			if (InputHandler.last_key != 0 && InputHandler.keys_down[InputHandler.last_key]) {
				last_used_pad = false;
			}

			bool sword_left = InputHandler.keys[(int)KeyCode.Q] || pad.lb;
			bool sword_right = InputHandler.keys[(int)KeyCode.W] || pad.rb;
			if (sword_left && sword_right) {
				punch_yourself++;
			}
			else {
				punch_yourself = 0;
			}

			if (player == null) {
				return;
			}
			player.movement = movement;
			player.secondary_movement = secondary_movement;
			player.sword_rotate = 0;
			if (sword_left && !sword_right) {
				player.sword_rotate = -1;
			}
			if (sword_right && !sword_left) {
				player.sword_rotate = 1;
			}
			player.action_button = InputHandler.keys[(int)KeyCode.Space] || pad.a;
			player.throw_button = InputHandler.keys[(int)KeyCode.LeftShift] || InputHandler.keys[(int)KeyCode.RightShift] || pad.x;
		}

		bool pressedAnything() {
			Pad pad = InputHandler.active_pad;
			return (InputHandler.last_key != 0 && InputHandler.keys_down[InputHandler.last_key]) ||
			       pad.any_down || pad.eight_way != Vect2i.zero;
		}

		// Enter / B reads the message written where you stand, or starts writing one with the soapstone.
		void soapstoneInput(Player player) {
			bool read = InputHandler.keys_down[(int)KeyCode.Return] || InputHandler.keys_down[(int)KeyCode.KeypadEnter] ||
			            InputHandler.active_pad.b_down;
			if (!read || player == null) {
				return;
			}
			var sm = room().soapstoneAt(player.location);
			if (sm != null) {
				setMessage("\"" + sm.text + "\"", true);
			}
			else if (player.has_soapstone && player.location.x < Room.width) {
				SoapstoneMenu.messageMenu();
				writing_message = true;
				message_spot = player.location;
			}
		}

		void finishMessage() {
			if (writing_message && !string.IsNullOrEmpty(SoapstoneMenu.message)) {
				room().addEntity(new SoapstoneMessage(message_spot, room(), SoapstoneMenu.message, true));
				room().addRemoveEntities();
			}
			writing_message = false;
			SoapstoneMenu.message = null;
		}

		public override void tick() {
			if (restart_as != -1) {
				conductor.replaceTopState(new TXTWorld(restart_as, restart_color));
				return;
			}
			fuses.tick();
			sounds.tick();
			time++;
			if (message_timeout > 0 && --message_timeout == 0) {
				message = null;
			}

			if (Barber.barber != null && DemoManager.addedFiles.Count > 0 && !Barber.FileDialogVisible) {
				Barber.barber.finishImportingME2Save();
			}

			if (SoapstoneMenu.menu != null) {
				SoapstoneMenu.menu.tick();
				if (SoapstoneMenu.menu == null) {
					finishMessage();
				}
				return;
			}

			Player player = room().findEntity<Player>();
			processInput(player);
			if (pause_state != 0 && pressedAnything()) {
				pause_state = 0;
			}
			soapstoneInput(player);

			// A death (the player sent back to where it came in, and paused) resets the room.
			Room ticked = room();
			bool running = pause_state == 0;
			ticked.tick();
			if (running && pause_state != 0 && ticked == room()) {
				ticked.resetRoom();
			}

			if (ghost != null) {
				ghost.tick();
			}
		}

		public override void draw() {
			text.clear(15, 1);
			text.clearRect(0, Room.height, Room.width, text.map_height, 0, 0);
			// the status line goes under the room's drawing, so that the frog's console, when open, covers it
			if (message != null) {
				string[] lines = Tools.splitLines(Tools.wrapText(message, Room.width - 2));
				int y = Room.height + (lines.Length < 3 ? 1 : 0);
				foreach (string line in lines) {
					if (y >= text.map_height) {
						break;
					}
					text.renderText(new Vect2i((Room.width - line.Length) / 2, y++), line, 9 + time / 4 % 7, 0);
				}
			}
			room().renderTo(text);
			if (SoapstoneMenu.menu != null) {
				SoapstoneMenu.menu.draw(text, new Vect2i(29, 11));
			}
			if (ghost != null) {
				ghost.draw();
			}
			text.rebuildFramebufferMesh();
		}
	}
}
