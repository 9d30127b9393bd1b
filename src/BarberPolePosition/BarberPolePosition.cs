/*
 * Runs a singing race in which four parts (Lead, Tenor, Baritone and Bass) each move a car, driven
 * either by a microphone matching a NoteStream's pitch or by a fixed computer speed. A grid menu
 * assigns each mic to a part, calibrates the mics and starts the race; the race then runs a
 * traffic-light countdown, moves the cars and picks a winner. `tick` waits until every mic is
 * buffering, then advances the clocks and runs the play, menu, per-part and calibration steps in
 * that order. `position` is the shared phase clock: while it is negative the menu is active, and
 * from 0 it counts race seconds. `draw` renders the menu, the speedometers and the scrolling pole
 * stripes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace BarberPolePosition {
	public class BarberPolePosition : States.State {
		Camera camera;
		Camera hud_camera;
		UIController ui;
		States.EntityGroup eg;
		SpritePool sp;

		List<MicStream> mics;

		/// <summary>
		/// One stream per part, indexed 0..3 like poles, cars, lights and part_names.
		/// </summary>
		List<NoteStream> note_streams = new List<NoteStream>();
		/// <summary>
		/// Phase clock in seconds, advanced by 1/60 per tick; -1 shows the menu, BEGIN sets it to
		/// 0, the lights change at 2, 4 and 5, and a win jumps it to 10.
		/// </summary>
		public float position = -1;

		/// <summary>
		/// Calibration clock in seconds; -1 means idle, the CALIBRATE button sets it to 0, and
		/// tickCalibration resets it to -1 once it passes 20.
		/// </summary>
		public float calibrating = -1;

		public int player_count;

		/// <summary>
		/// Left grid column of the five radio buttons per mic row (four parts, then Unused); each
		/// button spans three tiles, such as "[x]".
		/// </summary>
		public int[] radio_x = {47, 52, 58, 67, 72};
		/// <summary>
		/// Menu cursor: y values 0..mics.Count-1 are mic rows, mics.Count is the calibrate/refresh
		/// row, and mics.Count+1 is BEGIN.
		/// </summary>
		public Vect2i hovered;
		/// <summary>
		/// Kept parallel to mics; 0..3 is the part that mic sings, and 4 means unused.
		/// </summary>
		public List<int> selected_part = new List<int>();

		public GameObject[] poles;
		public GameObject[] cars;
		public GameObject[] lights;

		/// <summary>
		/// song_note is the smoothed target note per part and sung_note the smoothed sung pitch
		/// kept within 0..24; draw scrolls each pole's stripes by them.
		/// </summary>
		public float[] song_note = { -1, -1, -1, -1 };
		public float[] sung_note = { -1, -1, -1, -1 };

		public Font font;
		public TextRenderer text;
		public Vector3 race_length = new Vector3(8.169f, 0, 0);
		public int winner = -1;

		/// <summary>
		/// Frames a newly opened mic gets to start recording before tick drops it.
		/// </summary>
		int init_wait = 60;

		/// <summary>
		/// tickPlay fills only the odd slots; the cleanup loops walk all eight and destroy whatever
		/// exists.
		/// </summary>
		public Text[] pole_names = new Text[8];
		public Text[] instructions = new Text[2];

		public string[] part_names = new string[4];
		public float[] part_speeds = new float[4];
		/// <summary>
		/// Speed smoothed with a little random noise, used only for the needle angles in draw.
		/// </summary>
		public float[] speedometer_value = new float[4];

		public Dictionary<string, Sprite> art;

		float last_time;

		public Vect2i mouse_hover;
		public Vect2i old_mouse;

		public BarberPolePosition() {
			art = Tools.loadSpriteSheet<Sprite>("BarberPolePosition/sprites.png");


			font = Resources.Load<Font>("Common/Fonts/Bangers");
			// The scene prefab is instantiated only when no object named Camera exists; otherwise
			// the loaded scene is used as it is.
			if (GameObject.Find("Camera") == null) {
				GameObject prefab = Assets.load<GameObject>("BarberPolePosition/Barbershop Scene.prefab");
				GameObject scene = Object.Instantiate(prefab);
				scene.transform.SetParent(state_object.transform);
			}

			camera = GameObject.Find("Camera").GetComponent<Camera>();
			Animator camera_animator = camera.GetComponent<Animator>();
			// The camera animation stays off until BEGIN and is turned off again on a win, so that
			// tickPlay can steer the camera toward the winner.
			camera_animator.speed = 0.3f;
			camera_animator.enabled = false;

			//hud camera
			hud_camera = Object.Instantiate(Resources.Load<Camera>("Common/HUD Camera"));
			hud_camera.transform.parent = state_object.transform;
			hud_camera.clearFlags = CameraClearFlags.Depth;

			text = new TextRenderer(state_object, hud_camera, "HUD");
			text.canvas.transform.SetParent(state_object.transform);

			camera.targetTexture = hud_camera.targetTexture;

			//UI Grid
			ui = new UIController(GameObject.Find("UI Text Grid").GetComponent<GridRenderer>());
			ui.ui_renderer.texture.filterMode = FilterMode.Point;
			ui.ui_renderer.transform.position = Tools.addPixelCenterOffset(ui.ui_renderer.transform.position);

			//entity group
			eg = new States.EntityGroup(this);

			//fuses
			fuses = new States.FuseGroup();


			sp = new SpritePool(state_object, LayerMask.NameToLayer("HUD"));

			initializeMics();

			for (int i = 0; i < 4; i++) {
				note_streams.Add(new NoteStream(NoteStream.tracks[i], 90));
			}

			poles = new GameObject[4];
			poles[0] = GameObject.Find("Lead Pole").transform.FindChild("Pole").gameObject;
			poles[1] = GameObject.Find("Tenor Pole").transform.FindChild("Pole").gameObject;
			poles[2] = GameObject.Find("Baritone Pole").transform.FindChild("Pole").gameObject;
			poles[3] = GameObject.Find("Bass Pole").transform.FindChild("Pole").gameObject;

			for (int i = 0; i < 4; i++) {
				MeshRenderer mr = poles[i].GetComponent<MeshRenderer>();
				for (int j = 0; j < mr.materials.Length; j++) {
					mr.materials[j] = new Material(mr.materials[j]);
				}
			}

			cars = new GameObject[4];
			cars[0] = GameObject.Find("van").gameObject;
			cars[1] = GameObject.Find("ambulance").gameObject;
			cars[2] = GameObject.Find("cop").gameObject;
			cars[3] = GameObject.Find("truck").gameObject;

			lights = new GameObject[4];
			lights[0] = GameObject.Find("red on").gameObject;
			lights[1] = GameObject.Find("yellow on").gameObject;
			lights[2] = GameObject.Find("green on").gameObject;
			// lights[3] is the whole traffic light, which tickPlay lowers once the race is
			// running.
			lights[3] = GameObject.Find("Traffic Light").gameObject;
		}

		/// <summary>
		/// Rebuilds the mic list from the current devices, keeping only devices whose MicStream got
		/// an audio source, and marks each as Unused; resetting init_wait gives the new streams
		/// another 60 frames to start.
		/// </summary>
		void initializeMics() {
			init_wait = 60;
			selected_part = new List<int>();
			mics = new List<MicStream>();
			foreach (string device in Microphone.devices) {
				var mic = new MicStream(state_object, device);
				if (mic.src != null) {
					mics.Add(mic);
					selected_part.Add(4);
				}
			}
		}

		public override bool canLeave() { return true; }

		/// <summary>
		/// Each threshold compares the old and new position, so its action fires only on the tick
		/// that crosses it; for example, 1.99 to 2.0067 crosses 2 and turns on the red light.
		/// </summary>
		public void tickPlay() {
			float old_position = position;
			position += 1 / 60f;

			if (position >= 2 && old_position < 2) {
				lights[0].SetActive(true);
				lights[1].SetActive(false);
				lights[2].SetActive(false);
				instructions[1] = text.createText(2f, -332f, "Sing higher or lower to line your blue stripe up with the red!", 45, 1000, 0xFFFFFF, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, true);
			}
			if (position >= 4 && old_position < 4) {
				lights[0].SetActive(false);
				lights[1].SetActive(true);
			}
			if (position >= 5 && old_position < 5) {
				lights[1].SetActive(false);
				lights[2].SetActive(true);
			}

			// After green, the note streams advance by 1/60 s per tick, and each song_note moves
			// 5% of the way toward its stream's current note.
			if (position > 5) {
				float new_last_time = last_time + 1 / 60f;
				foreach (NoteStream ns in note_streams) {
					ns.tick(new_last_time - last_time);
				}
				last_time = new_last_time;

				for (int i = 0; i < 4; i++) {
					song_note[i] = song_note[i] * 0.95f + note_streams[i].note * 0.05f;
				}

				// The light sinks faster as the race goes on; at position 6 it drops 0.05 units
				// per tick.
				lights[3].transform.position -= new Vector3(0, (position - 5) / 20, 0);
			}

			// Between 2 and 10 the part names blink: they are created when the fractional part
			// passes 0.5 and destroyed when it wraps to 0, so they show in the second half of each
			// second.
			if (position > 2 && position < 10) {
				if (old_position % 1 < 0.5f && position % 1 >= 0.5f) {
					pole_names[1] = text.createText(40f, 14f, part_names[0], 35, 1000, 0xFFFFFF, TextAnchor.UpperCenter, FontStyle.Normal, font, false, true);
					pole_names[3] = text.createText(135f, 14f, part_names[1], 35, 1000, 0xFFFFFF, TextAnchor.UpperCenter, FontStyle.Normal, font, false, true);
					pole_names[5] = text.createText(235f, 14f, part_names[2], 35, 1000, 0xFFFFFF, TextAnchor.UpperCenter, FontStyle.Normal, font, false, true);
					pole_names[7] = text.createText(330f, 14f, part_names[3], 35, 1000, 0xFFFFFF, TextAnchor.UpperCenter, FontStyle.Normal, font, false, true);
				}
				if (old_position % 1 >= 0.5f && position % 1 < 0.5f) {
					for (int i = 0; i < 8; i++) {
						if (pole_names[i] != null) {
							Object.Destroy(pole_names[i]);
							pole_names[i] = null;
						}
					}
				}
			}

			// The camera eases 5% per tick toward a point 2 above and 3 behind the winning car;
			// since a win sets position to 10, the winner text appears about one second later.
			if (winner >= 0) {
				Vector3 l = cars[winner].transform.localPosition + new Vector3(0, 2, -3);
				camera.gameObject.transform.localPosition = camera.gameObject.transform.localPosition * 0.95f + l * 0.05f;
				if (position > 11f && old_position < 11f) {
					instructions[1] = text.createText(0, 150f, "Winner: " + part_names[winner], 45, 1000, 0xFFFFFF, TextAnchor.MiddleCenter, FontStyle.Normal, font, false, true);
				}
			}
		}

		/// <summary>
		/// Handles menu input: the mouse tile maps onto a button, the d-pad or arrow keys move the
		/// cursor, the cursor is clamped to its row, and a click, A, Enter or Space acts on it.
		/// </summary>
		public void tickUI() {
			//mouse
			Vect2i m = new Vect2i(-1, -1);
			Vect2i mouse = ui.ui_renderer.tileAtScreenPosition(InputHandler.mouse);
			if (mouse != old_mouse) {
				// Mic rows start at grid row 3, one per mic, so after the loop temp is the
				// calibrate/refresh row.
				int temp = 3;
				for (int j = 0; j < mics.Count; j++) {
					for (int i = 0; i < 5; i++) {
						if (mouse.y == temp && mouse.x >= radio_x[i] && mouse.x <= radio_x[i] + 2) {
							m = new Vect2i(i, j);
						}
					}
					temp++;
				}
				// On that row, columns 47..58 select CALIBRATE and 59..69 select REFRESH MICS.
				if (mouse.x >= 47 && mouse.x < 70 && mouse.y == temp) {
					m.x = mouse.x < 59 ? 0 : 1;
					m.y = mics.Count;
				}
				if (player_count > 0 && mouse.x >= 47 && mouse.x <= 53 && mouse.y == temp + 1) {
					m.y = mics.Count + 1;
				}

				// The mouse changes only the axes it resolved, so pointing at a blank tile keeps
				// the previous cursor.
				if (m.x != -1 && m.x != hovered.x) {
					hovered.x = m.x;
				}
				if (m.y != -1 && m.y != hovered.y) {
					hovered.y = m.y;
				}
			}
			old_mouse = mouse;

			//keyboard navigation
			Vect2i dpad = Tools.keyRepeat("BPP pad repeat", Vect2i.zero, 20, 5, InputHandler.active_pad.four_way);
			int lastkey = Tools.keyRepeat("BPP key repeat", 0, 20, 8, InputHandler.last_key);
			if (dpad.x == 1 || lastkey == (int)KeyCode.RightArrow) hovered.x++;
			if (dpad.x == -1 || lastkey == (int)KeyCode.LeftArrow) hovered.x--;
			if (dpad.y == 1 || lastkey == (int)KeyCode.DownArrow) hovered.y++;
			if (dpad.y == -1 || lastkey == (int)KeyCode.UpArrow) hovered.y--;

			// The BEGIN row exists only while a player has a part. Mic rows allow x from 0 to 4,
			// the calibrate row 0 to 1, and the BEGIN row only 0.
			int max_y = mics.Count;
			if (player_count > 0) max_y = mics.Count + 1;
			if (hovered.y < 0) hovered.y = 0;
			if (hovered.y > max_y) hovered.y = max_y;
			int max_x = 4;
			if (hovered.y == mics.Count) max_x = 1;
			if (hovered.y == mics.Count + 1) max_x = 0;
			if (hovered.x < 0) hovered.x = 0;
			if (hovered.x > max_x) hovered.x = max_x;

			if (InputHandler.mouse_down[0] || InputHandler.active_pad.a_down || lastkey == (int)KeyCode.Return || lastkey == (int)KeyCode.KeypadEnter || lastkey == (int)KeyCode.Space) {
				if (hovered.y == mics.Count && hovered.x == 0) {
					calibrating = 0;
					for (int i = 0; i < mics.Count; i++) {
						mics[i].calibrationStart();
					}
				}
				else if (hovered.y == mics.Count && hovered.x == 1) {
					initializeMics();
				}
				else if (hovered.y == mics.Count + 1) {
					camera.GetComponent<Animator>().enabled = true;
					position = 0;
					// Each part starts as a CPU with a speed drawn by Tools.randOfExhausted from
					// four values; parts claimed by a mic are then renamed, and tickPart uses that
					// mic instead of part_speeds.
					part_names[0] = "CPU"; part_speeds[0] = Tools.randOfExhausted<float>("bpp part speeds", 0.75f, new List<float> { 0.100f, 0.125f, 0.150f, 0.175f });
					part_names[1] = "CPU"; part_speeds[1] = Tools.randOfExhausted<float>("bpp part speeds", 0.75f, new List<float> { 0.100f, 0.125f, 0.150f, 0.175f });
					part_names[2] = "CPU"; part_speeds[2] = Tools.randOfExhausted<float>("bpp part speeds", 0.75f, new List<float> { 0.100f, 0.125f, 0.150f, 0.175f });
					part_names[3] = "CPU"; part_speeds[3] = Tools.randOfExhausted<float>("bpp part speeds", 0.75f, new List<float> { 0.100f, 0.125f, 0.150f, 0.175f });

					for (int i = 0; i < mics.Count; i++) {
						switch (selected_part[i]) {
							case 0:
								part_names[0] = "Lead";
								break;
							case 1:
								part_names[1] = "Tenor";
								break;
							case 2:
								part_names[2] = "Baritone";
								break;
							case 3:
								part_names[3] = "Bass";
								break;
						}
					}
				}
				else if(hovered.y >= 0) {
					// Taking a part moves any other mic holding it to Unused (4); choosing Unused
					// leaves the other mics unchanged.
					selected_part[hovered.y] = hovered.x;

					for (int i = 0; i < mics.Count; i++) {
						if (hovered.y != i && selected_part[i] == hovered.x) {
							selected_part[i] = 4;
						}
					}
				}
			}

			//count players
			player_count = 0;
			for (int i = 0; i < mics.Count; i++) {
				if (selected_part[i] != 4) player_count++;
			}
		}

		/// <summary>
		/// Silence is sampled while the clock is between 3 and 8 s and singing between 11 and 16 s;
		/// after 20 s each mic finishes calibrating and the clock returns to idle.
		/// </summary>
		public void tickCalibration() {
			if(calibrating >= 3 && calibrating < 8) {
				for (int i = 0; i < mics.Count; i++) {
					mics[i].calibrationSample(false);
				}
			}
			if(calibrating >= 11 && calibrating < 16) {
				for (int i = 0; i < mics.Count; i++) {
					mics[i].calibrationSample(true);
				}
			}
			if(calibrating > 20) {
				for (int i = 0; i < mics.Count; i++) {
					mics[i].calibrationEnd();
				}
			}
			if (calibrating > 20) calibrating = -1;
		}

		/// <summary>
		/// When several mics hold the same part, the last one in the list is used.
		/// </summary>
		public void tickPart(int part) {
			MicStream mic = null;
			for (int i = 0; i < mics.Count; i++) {
				if (selected_part[i] == part) {
					mic = mics[i];
				}
			}

			// A part without a mic reads 0; a mic below its threshold keeps its previous note.
			if(mic == null) {
				sung_note[part] = 0;
			}
			else if (mic.rms > mic.calibration_threshold) {
				float n = sung_note[part];
				float n2 = mic.best_note;

				// Among the detected note and its octaves at ±12, the one nearest the current
				// value is chosen, so smoothing never sweeps across an octave. For n=23 and best
				// 1, 13 is nearest, giving 23·0.95+13·0.05 = 22.5.
				float d1 = n2 - 12;
				float d2 = n2 + 12;
				if (Mathf.Abs(n - d1) < Mathf.Abs(n - n2)) n2 = d1;
				if (Mathf.Abs(n - d2) < Mathf.Abs(n - n2)) n2 = d2;

				n = n * 0.95f + n2 * 0.05f;
				// Wraps the note into two octaves, 0..24, which matches the /24 texture offset
				// used in draw.
				if (n < 0) n += 24;
				if (n >= 24) n -= 24;

				sung_note[part] = n;
			}

			if (position > 5 && winner == -1) {
				// Distance between pitch classes, taken the short way round: song 11 and sung 1
				// give 10, but distance-12 gives 2.
				float distance = (song_note[part] % 12) - (sung_note[part] % 12);
				float abs_distance = Mathf.Abs(distance);
				if (Mathf.Abs(distance - 12) < abs_distance) abs_distance = Mathf.Abs(distance - 12);
				if (Mathf.Abs(distance + 12) < abs_distance) abs_distance = Mathf.Abs(distance + 12);

				float speed;
				if (mic == null) {
					speed = part_speeds[part];
				}
				else {
					// The folded distance is at most 6, so speed is (6-d)^4/1200: d=0 gives 1.08,
					// d=3 about 0.068 and d=6 gives 0. It is then scaled by loudness over the
					// calibration threshold, clamped to 0..1.
					speed = Mathf.Pow(6 - abs_distance, 4) / 1200 * Mathf.Clamp(mic.rms / mic.calibration_threshold, 0, 1);
				}

				// At speed 1 a car advances 8.169/2000 ≈ 0.0041 units per tick.
				cars[part].transform.localPosition += (race_length / 2000) * speed;
				speedometer_value[part] = speedometer_value[part] * 0.95f + ((speed + (InputHandler.rand(1f) * 0.25f)) * 0.05f);
				// The first car past x 5.6 wins; setting winner stops every further car move,
				// because this branch needs winner == -1.
				if(cars[part].transform.localPosition.x > 5.6f) {
					winner = part;
					camera.GetComponent<Animator>().enabled = false;

					position = 10;

					// Only a win by a mic-driven part shows the award.
					if (mic != null) {
						var a = new AwardItem(Conductor.sp, 235, 1);
						a.scale = 1;
						Conductor.eg.addEntity(a);
						a.offscreen = new Vect2f(400, -1000);
						a.onscreen = new Vect2f(400, -200);
					}

					// A fuse set to 5 leaves the state through conductor.popTransition.
					fuses.addFuse(new States.Fuse(5, (me) => {
						conductor.popTransition();
					}, string.Empty));
					for (int i = 0; i < 8; i++) {
						if (pole_names[i] != null) {
							Object.Destroy(pole_names[i]);
							pole_names[i] = null;
						}
					}
					if (instructions[0] != null) {
						Object.Destroy(instructions[0]);
						instructions[0] = null;
					}
					if (instructions[1] != null) {
						Object.Destroy(instructions[1]);
						instructions[1] = null;
					}
				}
			}

		}

		public override void tick() {
			if (init_wait > 0) init_wait--;
			bool all_mics_ready = true;
			foreach(var mic in mics) {
				//have to do this because (audioclip.length * 2) is the bufferlag, and you can't record and play back the same mic ever
				if (!mic.src.isPlaying) {
					// A mic starts playback only once its recording position reaches 2205 samples.
					// Until then the frame stops early, and once init_wait runs out a mic still
					// short is stopped and marked for removal.
					if (Microphone.GetPosition(mic.device) >= 2205) {
						mic.src.Play();
					}
					else {
						all_mics_ready = false;
						if (init_wait == 0) {
							mic.src.Stop();
							mic.remove = true;
						}
					}
				}
			}
			for (int i = 0; i < mics.Count; i++) {
				if (mics[i].remove) {
					// The i-- makes sure the element shifted into slot i is checked too.
					mics.RemoveAt(i--);
				}
			}
			//mics aren't ready, but we don't want to drop any.
			if (!all_mics_ready) return;

			foreach (var mic in mics) {
				mic.tick();
			}


			if(calibrating >= 0) {
				calibrating += 1 / 60f;
			}

			// The sign of position chooses between the race step and the menu step (tickUI), so
			// only one of them runs per tick.
			if (position >= 0) {
				tickPlay();
			}

			ui.update();
			eg.tick();
			fuses.tick();

			if (position < 0) {
				tickUI();
			}

			// Parts tick in the menu as well, so the pole stripes follow singing before the race
			// begins.
			for (int i = 0; i < 4; i++) {
				tickPart(i);
			}

			tickCalibration();
		}

		/// <summary>
		/// Layout: header on grid row 2, one row per playing mic from row 3, then the
		/// calibrate/refresh row, BEGIN if any player, and a status line after a blank row.
		/// </summary>
		public void drawMenu() {
			ui.ui_renderer.clear(0, 0);

			int n = 2;
			//header
			ui.ui_renderer.renderText(new Vect2i(47, n++), "Lead Tenor Baritone Bass Unused", 15, 16);

			int c = 0;
			for (int i = 0; i < mics.Count; i++) {
				// Mics not yet playing are hidden; c counts the rows shown.
				if (!mics[i].src.isPlaying) continue;
				c++;
				ui.ui_renderer.renderText(new Vect2i(2, n), mics[i].name, 15, 16);

				for (int j = 0; j < 5; j++) {
					int col = 0;
					if (hovered.x == j && hovered.y == i) col = 6;
					ui.ui_renderer.renderText(new Vect2i(radio_x[j], n), (selected_part[i] == j) ? "[x]" : "[ ]", 15, col);
				}
				n++;
			}
			if (c == 0) {
				ui.ui_renderer.renderText(new Vect2i(5, n++), "No available mics found :(", 15, 0);
			}

			bool l1 = (hovered.y == mics.Count && hovered.x == 0);
			bool l2 = (hovered.y == mics.Count && hovered.x == 1);

			ui.ui_renderer.renderText(new Vect2i(47, n), "[CALIBRATE]", 15, l1 ? 6 : 0);
			ui.ui_renderer.renderText(new Vect2i(59, n++), "[REFRESH MICS]", 15, l2 ? 6 : 0);

			if(player_count > 0) {
				bool l3 = (hovered.y == mics.Count + 1);
				ui.ui_renderer.renderText(new Vect2i(47, n++), "[BEGIN]", 15, l3 ? 6 : 0);
			}

			n++;
			// Level meter in columns 2..44 of each mic row, filled where (j-2)/43 < rms; with rms
			// 0.5 it fills columns 2..23.
			for (int i = 0; i < mics.Count; i++) {
				for(int j = 2; j < 45; j++) {
					float c1 = (j - 2) / 43f;
					ui.ui_renderer.framebuffer[j, i + 3, 2] = (c1 < mics[i].rms) ? 2 : 0;
				}
			}

			// Calibration prompts chosen by elapsed seconds, with a countdown rounded up.
			if (calibrating >= 0) {
				if (calibrating < 3) {
					ui.ui_renderer.renderText(new Vect2i(20, n), "Everybody be quiet in: " + Mathf.CeilToInt(3 - calibrating), 15, 16);
				}
				else if (calibrating < 7) {
					ui.ui_renderer.renderText(new Vect2i(20, n), "Everybody be quiet! " + Mathf.CeilToInt(7 - calibrating), 15, 16);
				}
				else if (calibrating < 10) {
					ui.ui_renderer.renderText(new Vect2i(20, n), "Okay, now everybody sing in: " + Mathf.CeilToInt(10 - calibrating), 15, 16);
				}
				else if (calibrating < 14) {
					ui.ui_renderer.renderText(new Vect2i(20, n), "Everybody sing! " + Mathf.CeilToInt(14 - calibrating), 15, 16);
				}
				else if(calibrating < 18) {
					ui.ui_renderer.renderText(new Vect2i(20, n), "Calibration complete!", 15, 16);
				}
			}
			else {
				ui.ui_renderer.renderText(new Vect2i(20, n), "Rock Band mics recommended!", 15, 16);
			}


		}

		public override void draw() {
			base.draw();
			sp.clear();
			eg.draw();

			if(position < 0) {
				drawMenu();
			}
			if(position > 2.5f) {
				sp.draw(new Vect2f(45, 300), 1, art["van-speedometer"], 0.6f, 0.6f, 0, 0xFFFFFF, 1f);
				sp.draw(new Vect2f(160, 300), 1, art["ambulance-speedometer"], 0.6f, 0.6f, 0, 0xFFFFFF, 1f);
				sp.draw(new Vect2f(275, 300), 1, art["police-speedometer"], 0.6f, 0.6f, 0, 0xFFFFFF, 1f);
				sp.draw(new Vect2f(390, 300), 1, art["truck-speedometer"], 0.6f, 0.6f, 0, 0xFFFFFF, 1f);

				for (int i = 0; i < 4; i++) {
					// The needle angle maps speed 0 to 18° and speed 1 to -162°.
					float a = speedometer_value[i] * (-180f) + 18;
					sp.draw(new Vect2f(45 + i * 115, 283), 1.1f, art["needle"], 0.40f, 0.40f, a, 0xFFFFFF, 1f);
				}
			}

			for (int i = 0; i < 4; i++) {
				MicStream mic = null;
				for (int j = 0; j < mics.Count; j++) {
					if (selected_part[j] == i) {
						mic = mics[j];
					}
				}
				MeshRenderer mr = poles[i].GetComponent<MeshRenderer>();
				// Material 1's alpha shows loudness against the threshold (0 without a mic).
				// Materials 1 and 2 scroll by note/24, so 24 notes move one full texture repeat.
				mr.materials[1].color = new Color(1, 1, 1, (mic == null) ? 0 : Mathf.Clamp(mic.rms / mic.calibration_threshold, 0, 1));
				mr.materials[1].mainTextureOffset = new Vector2(0, -sung_note[i] / 24);
				mr.materials[2].mainTextureOffset = new Vector2(0, -song_note[i] / 24);

			}

			ui.ui_renderer.rebuildFramebufferMesh();
			sp.blit();
		}
	}
}
