/*
 * A maze state in which the player moves a glyph inside a walled area. Leaving through any edge
 * wraps the player to the opposite edge behind an iris transition, records the exit direction and
 * shifts the colours. Each tick reads input, moves the player and, when the player goes out of
 * bounds, starts a repeating fuse that closes and reopens the iris. Once twenty directions are
 * recorded, they are passed to Assets.init, a transition is pushed or popped, and exit is set so
 * that setForeground pops this state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SigilMaze {
	public class SigilMaze:States.State {
		public int fgc = 8;
		public int bgc;

		public GridRenderer text;
		public SoundSet sounds;
		public Camera camera;
		public KeyCode latest_key;
		/// <summary>
		/// The start position lies inside the bounds tick enforces: columns 20 to 60, rows 0 to 21.
		/// </summary>
		public Vect2i dude_loc = new Vect2i(40, 11);
		private Vect2i movement;
		private Vect2i secondary_movement;
		public bool exit;
		/// <summary>
		/// Exit direction codes: 0 left, 1 top, 2 right, 3 bottom.
		/// </summary>
		public List<int> taken_path = new List<int>();
		public SigilMaze() {
			sounds = new SoundSet("TXTWorld/sounds");

			text = Object.Instantiate(Resources.Load<GridRenderer>("Common/EGA Text Grid")) as GridRenderer;
			text.transform.parent = state_object.transform;

			camera = Object.Instantiate(Resources.Load<Camera>("Common/HUD Camera")) as Camera;
			camera.transform.parent = state_object.transform;
		}
		public override void setForeground() {
			base.setForeground();
			Conductor.bloom.falloff = 0.8f;
			// exit is set by the iris fuse after the path is handed to Assets, so this state is
			// popped when it next comes to the foreground.
			if (exit) {
				conductor.popState();
			}
		}
		private void processInput() {
			movement = new Vect2i(0, 0);
			secondary_movement = new Vect2i(0, 0);
			Pad pad = InputHandler.active_pad;

			// The D-pad result stands unless the stick is pushed past 0.5, and then the stick
			// replaces it.
			movement = pad.four_way;

			Vect2f left_stick = pad.left_stick;
			if (left_stick.length() > 0.5f) {
				movement = new Vect2i(0, 0);
				// The dominant stick axis gives the main step, and the other axis past 0.25 gives
				// the secondary step; stick (0.8, -0.3) gives movement (1,0) and secondary (0,-1).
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
			// latest_key holds the most recently pressed arrow and is cleared only when that same
			// arrow is released.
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

			// Any held arrow that differs from movement takes over and pushes the old step into
			// secondary_movement; later checks win, so Down beats Up, Right and Left.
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
		}
		public override void tick() {
			fuses.tick();
			sounds.tick();
			processInput();
			Vect2i speed = Vect2i.zero;
			speed = movement;
			speed = Tools.keyRepeat<Vect2i>("Sigil keyrepeat", Vect2i.zero, 20, 5, speed);
			if (speed != Vect2i.zero) {
				sounds.play("footstep", 1, 1);
			}
			dude_loc += speed;
			int left_wall = 20;
			int right_wall = 60;
			if (dude_loc.x < left_wall || dude_loc.x > right_wall || dude_loc.y < 0 || dude_loc.y > 21) {
				// While either iris fuse is running, the step is undone and edges are ignored.
				if (fuses.exists("iris in") || fuses.exists("iris out")) {
					dude_loc -= speed;
					return;
				}
				int dir = 0;
				if (dude_loc.x < left_wall) {
					dude_loc.x = right_wall;
					Conductor.iris_type = 10;
					dir = 0;
				}
				if (dude_loc.y < 0) {
					dude_loc.y = 21;
					Conductor.iris_type = 12;
					dir = 1;
				}
				if (dude_loc.x > right_wall) {
					dude_loc.x = left_wall; Conductor.iris_type = 9;
					dir = 2;
				}
				if (dude_loc.y > 21) {
					dude_loc.y = 0; Conductor.iris_type = 11;
					dir = 3;
				}



				// iris_pos climbs by 2 every 0.05s from -24; below 0 the closing iris is drawn at
				// size 24+iris_pos, and from 0 the opening iris is drawn at iris_pos.
				int iris_pos = -24;

				fuses.addFuse(0.05f, delegate(States.Fuse me) {
					iris_pos += 2;
					if (iris_pos < 0) {
						conductor.drawIris((Tools.clamp(24 + iris_pos, 0, 24)), true);
					} else {
						conductor.drawIris((Tools.clamp(iris_pos, 0, 24)), false);
					}
					Conductor.grid.rebuildFramebufferMesh();

					// Renaming the fuse to "iris in" at the midpoint keeps the edge check blocking
					// movement and lets draw show the player again.
					if (iris_pos == 0) {
						me.name = "iris in";
						taken_path.Add(dir);
						if (taken_path.Count >= 20) {
							while (taken_path.Count > 20) {
								taken_path.RemoveAt(20);
							}
							Assets.init(taken_path);
							if (Assets.bundles == null) {
								sounds.play("bump");
								conductor.popTransition();
							} else {
								conductor.pushTransition("FlappyClicker.FlappyClicker");
							}
							exit = true;
						}
						// Colours shift by the exit direction and wrap into 0..15; for example,
						// bgc 0 leaving through the top gives -4, which becomes 12.
						if (dir == 0) {
							fgc += 3;
							bgc += 4;
						}
						if (dir == 1) {
							fgc -= 3;
							bgc -= 4;
						}
						if (dir == 2) {
							fgc += 7;
							bgc += 6;
						}
						if (dir == 3) {
							fgc -= 7;
							bgc -= 6;
						}

						while (fgc < 0) {
							fgc += 16;
						}
						while (bgc < 0) {
							bgc += 16;
						}
						fgc %= 16;
						bgc %= 16;
					}
					// Repeats until iris_pos reaches 26, after 25 calls in all.
					me.repeat = iris_pos < 25;
				}, "iris out");
			}
		}
		public override void draw() {
			text.clear(0, 16);
			// Sigil cells are offset ten columns right and refilled with random characters every
			// frame.
			for (int i = 0; i < 59; i++) {
				for (int j = 0; j < 22; j++) {
					if (TXTWorld.TXTWorld.sigil[i, j]) {
						text.writeChar(new Vect2i(i + 10, j), (char)InputHandler.rand(256), fgc, bgc);
					}
				}
			}
			// Shows the number of exits left before the path is submitted.
			text.renderText(new Vect2i(0, 21), (20 - taken_path.Count).ToString(), 8, 0);

			if (!fuses.exists("iris out")) {
				text.writeChar(dude_loc, (char)2, 15, 1);
			}

			text.rebuildFramebufferMesh();
		}
	}
}
