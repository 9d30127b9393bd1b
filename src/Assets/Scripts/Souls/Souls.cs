/*
 * Game state for an LCD-style mini game. It loads every LCD segment from a JSON layout into a
 * name-keyed dictionary, which Dude, BonfireChest and the monsters reach through the static
 * Souls.souls. Each tick advances the entities, the dude and any live monsters or bonfire/chest
 * scene. A spawn countdown then adds monsters within a difficulty budget until the wave's
 * completion goal is met, and after that a BonfireChest is created, whose end calls nextWave.
 * After death, pressing the button once the death countdown ends calls reset, which starts again
 * from wave 1.
 */
using UnityEngine;

using States;
using Mode;
using Fuses;
using Serialization;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Souls {
	public class Souls : State {

		public EntityGroup eg;
		public SpritePool sp;

		public Dictionary<string, LCDComponent> components;

		public Pad gamepad;

		/// <summary>
		/// Holds the instance last constructed, for access from the other classes.
		/// </summary>
		public static Souls souls;

		public Souls() {
			souls = this;

			sounds = new SoundSet ("Souls/sounds");

			components = new Dictionary<string, LCDComponent>();
			
			eg = new EntityGroup(this);
			
			sp = new SpritePool(state_object, LayerMask.NameToLayer("HUD"));
			
			// buildComponentList replaces components with a new dictionary, so the case entry has
			// to be added afterwards.
			buildComponentList();

			LCDComponent bkg = new LCDComponent("lcd-case.jpg", Vect2f.zero);

			bkg.game_objects[0].transform.position = new Vector3(-363f, -273.8f, 5);
			bkg.game_objects[0].transform.localScale = new Vector2(100, 100);

			eg.addEntity(bkg);
			components["lcdcase"] = bkg;


			reset();
		}
		public override bool canLeave() {
			return PermaState.found_demons;
		}
		public float monster_speed = 0.5f;
		public SoundSet sounds;

		public Dude dude;

		//monsters
		public Ghoul ghoul;
		public Bird bird;
		public Dragon dragon;

		public BonfireChest bonfire_chest;

		public int wave;
		public int wave_completion;
		/// <summary>
		/// Sum of the values passed to monsterDied; nextWave sets the goal to 5 + wave.
		/// </summary>
		public int wave_completion_goal = 5;

		/// <summary>
		/// add_monster_time is the wait after each spawn, and add_monster_timeout is the countdown
		/// to the next spawn check.
		/// </summary>
		public int add_monster_time;
		public int add_monster_timeout;

		//zooming
		public float zoom;
		public Camera camera;

		public void reset() {
			foreach (LCDComponent lcd in components.Values) {
				lcd.setVisible(false);
			}
			components["lcdcase"].setVisible(true);
			dude = new Dude();
			ghoul = null;
			bird = null;
			dragon = null;
			bonfire_chest = null;
			wave = 0;
			// With wave at 0, nextWave moves it to 1.
			nextWave();
		}
		public void nextWave() {
			// After the first call, wave goes up by 2, so waves run 1, 3, 5 and so on. At wave 3,
			// speed is 0.8, the goal is 8 and the spawn wait is 300 ticks; from wave 7 the wait is
			// clamped at 60.
			wave++;
			if (wave > 1) {
				wave++;
			}
			if (wave < 2) {
				monster_speed = 0.75f;
			} else {
				monster_speed = 0.75f + (wave - 2) * 0.05f;
			}
			wave_completion_goal = 5 + wave;
			wave_completion = 0;
			add_monster_timeout = 60;
			add_monster_time = 60 * (8 - wave);
			if (add_monster_time < 60) add_monster_time = 60;
		}
		/// <summary>
		/// Weights are bird 1, ghoul 2 and dragon 3, so all three alive give 6.
		/// </summary>
		public int monsterDifficulty() {
			int count = 0;
			if (bird != null) count++;
			if (ghoul != null) count+=2;
			if (dragon != null) count+=3;
			return count;
		}
		public void monsterDied(int value, int money) {
			wave_completion += value;
			// After a kill, the next spawn check waits at least 180 ticks.
			if (add_monster_timeout < 180) {
				add_monster_timeout = 180;
			}
			dude.addMoney(money);
		}
		private void buildComponentList() {
			camera = (Camera) GameObject.Instantiate(Resources.Load<Camera>("Common/Game Ortho Camera"));

			camera.transform.position = new Vector3(-300f, -260f, -10f);
			camera.transform.parent = state_object.transform;
			camera.orthographicSize = 740f;
			camera.clearFlags = CameraClearFlags.SolidColor;
			
			components = new Dictionary<string, LCDComponent>();

			// Layout nesting is skins, then groups, then items, each with a name, x and y. The
			// image file is the name plus ".png".
			Hashtable json_obj = (Hashtable) MiniJSON.jsonDecode(Assets.load<TextAsset>("Souls/components.json").text);
			
			foreach(DictionaryEntry entry_skin in (Hashtable) json_obj["skins"]) {
				foreach(DictionaryEntry entry_ref in (Hashtable) entry_skin.Value) {
					foreach(DictionaryEntry entry_item in (Hashtable) entry_ref.Value) {
						Hashtable entry = (Hashtable) entry_item.Value;
						
						string component_name = entry["name"] as string;
						
						double x = Convert.ToDouble(entry["x"]);
						double y = Convert.ToDouble(entry["y"]);
						
						LCDComponent c = new LCDComponent(component_name + ".png", new Vect2f((float) x, (float) y));
						eg.addEntity(c);
						// A repeated name replaces the earlier dictionary entry, but both entities
						// are still added to eg.
						components[component_name] = c;
					}
				}
			}
			
		}
		
		public override void tick() {
			this.eg.tick();
			this.fuses.tick();
			sounds.tick();
			gamepad = InputHandler.active_pad;
		
			// Zooming only starts once all three controls have been used. It adds 1/1800 per tick,
			// so a full zoom takes 1800 ticks.
			if (dude.shielded && dude.sworded && dude.evaded) {
				zoom += 1f / 90 / 20; //20 seconds at lowest
				if (zoom > 1) zoom = 1;
			}
			camera.orthographicSize = Tools.smoothstep(zoom, 720, 300);
			camera.transform.position = new Vector3(camera.transform.position.x, Tools.smoothstep(zoom, -260, -140), camera.transform.position.y);
			
			// While dead, only the dude ticks, so the death countdown can finish; pressing A or
			// Space after that restarts.
			if (dude.health <= 0) {
				dude.tick();
				if (InputHandler.active_pad.a || global::InputHandler.keys[(int) KeyCode.Space]) {
					if (dude.died_timeout == 0) {
						reset();
					}
				}
			} else {
				dude.tick();

				if (ghoul != null) {
					ghoul.tick();
				}
				if (bird != null) {
					bird.tick();
				}
				if (dragon != null) {
					dragon.tick();
				}

				if (bonfire_chest != null) {
					bonfire_chest.tick();
				}
			}
			int cur_diff = monsterDifficulty();
			// With no monsters alive, any longer wait is cut to 60 ticks.
			if (cur_diff == 0 && add_monster_timeout > 60) add_monster_timeout = 60;
			if (add_monster_timeout > 0) {
				add_monster_timeout--;
				return;
			}

			// The budget is Tools.smoothstep of the completion fraction between floor and ceiling,
			// rounded. The floor is 2 at wave 1 and 3 at wave 3.
			int floor = 2 + wave / 3;
			int ceiling = 6;
			int diffmonster = Mathf.RoundToInt(Tools.smoothstep((float) wave_completion/(float) wave_completion_goal, floor, ceiling));
			// A spawn needs the live difficulty to be under the budget, and kills plus live
			// difficulty to be short of the goal.
			if (wave_completion + cur_diff < wave_completion_goal && cur_diff < diffmonster) {//if there's an open space, add a new random monster
				addMonster(cur_diff, diffmonster);
				add_monster_timeout = add_monster_time;
			}
			// The bonfire/chest appears only once the goal is met and no monster is left.
			if (wave_completion >= wave_completion_goal && bonfire_chest == null && cur_diff == 0) {
				bonfire_chest = new BonfireChest();
			}
		}
		public void addMonster(int difficulty, int max_difficulty) {
			
			// Wave 1 is scripted: bird at completion 0, ghoul at 1, dragon at 3. Any other state
			// spawns nothing.
			if (wave == 1) {
				if (wave_completion == 0 && bird == null) {
					bird = new Bird(monster_speed);
				} else if (wave_completion == 1 && ghoul == null) {
					ghoul = new Ghoul(monster_speed);
				} else if (wave_completion == 3 && dragon == null) {
					dragon = new Dragon(monster_speed);
				}
				return;
			}
			// Later waves make up to three draws from Tools.randOfExhausted. A draw spawns only if
			// that monster is absent and fits the remaining budget, so a call can add nothing.
			for (int hax = 0; hax < 3; hax++) {
				int type = Tools.randOfExhausted("Souls monster", 0.5f, new List<int>() { 0, 1, 2 });
				if (type == 0 && bird == null && difficulty + 1 <= max_difficulty) {
					bird = new Bird(monster_speed);
					return;
				}
				if (type == 1 && ghoul == null && difficulty + 2 <= max_difficulty) {
					ghoul = new Ghoul(monster_speed);
					return;
				}
				if (type == 2 && dragon == null && difficulty + 3 <= max_difficulty) {
					dragon = new Dragon(monster_speed);
					return;
				}
			}
		}
		public override void draw() {
			base.draw();
			sp.clear();
			
			this.eg.draw();

			dude.draw();
			if (ghoul != null) {
				ghoul.draw();
			}
			if (bird != null) {
				bird.draw();
			}
			if (dragon != null) {
				dragon.draw();
			}

			if (bonfire_chest != null) {
				bonfire_chest.draw();
			}
		}
	}
}
