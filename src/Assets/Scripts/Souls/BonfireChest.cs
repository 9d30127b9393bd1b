/*
 * Runs the scene between waves. After an intro countdown, the player picks left for a bonfire,
 * which sets health to 12, or right for a chest. The chest either pays money or, if this instance
 * was rolled as a mimic, deals 6 damage. Souls.tick creates one once a wave is cleared and ticks
 * it each frame while the player lives, and Souls.draw draws it through the shared components
 * dictionary. When the chosen outcome's countdown ends, tick clears Souls.souls.bonfire_chest,
 * advances the wave and hides the scene's segments.
 */
using UnityEngine;

using States;
using Mode;
using Fuses;
using Serialization;

using System.Collections.Generic;

namespace Souls {
	public class BonfireChest {

		public const int INTRO = 0;
		public const int WAITING = 1;
		public const int BONFIRE_SELECTED = 2;
		public const int CHEST_SELECTED = 3;
		public const int MIMICKED = 4;

		/// <summary>
		/// Holds one of the five constants above. Dude.draw also reads it.
		/// </summary>
		public int state;

		/// <summary>
		/// Frame countdown. It starts at 90 for the intro and is re-armed by each choice: 120 for
		/// the bonfire, 90 for the chest or the mimic.
		/// </summary>
		int action_timeout;

		bool mimic;

		public BonfireChest () {
			state = INTRO;
			action_timeout = 90;
			// Rolled once, at construction. A mimic is only possible from wave 2 on, only while
			// health is below 12, and only when InputHandler.rand(1f) falls below 0.25. draw
			// reveals it by showing Chain Out instead of Chain In.
			mimic = Souls.souls.wave > 1 && InputHandler.rand (1f) < 0.25f && Souls.souls.dude.health < 12;
		}

		public void tick () {
			if (state == INTRO) {
				action_timeout --;
				if (action_timeout == 0) {
					state = WAITING;
				}
			} else if (state == WAITING) {
				Vect2i d = InputHandler.active_pad.four_way;
				if (global::InputHandler.keys[(int) KeyCode.LeftArrow] || d.x == -1) {
					state = BONFIRE_SELECTED;
					Souls.souls.sounds.play ("bonfire", 1, 1, false);
					// Sets health straight to the cap of 12 that Dude's twelve health segments
					// display.
					Souls.souls.dude.health = 12;
					action_timeout = 120;
				}
				if (global::InputHandler.keys[(int) KeyCode.RightArrow] || d.x == 1) {
					if (mimic) {
						state = MIMICKED;
						// Direction -1 never equals UP, LEFT or RIGHT, so the shield can't block
						// this 6-point bite. Dude.attacked still ignores it during a dodge or a
						// damage stun.
						Souls.souls.dude.attacked (-1, 6);
						action_timeout = 90;
					} else {
						state = CHEST_SELECTED;

						int wave = Souls.souls.wave;

						Souls.souls.sounds.play ("chest", 1, 1, false);
						// With wave 3 the roll is between 35 and 50, and addMoney then scales it
						// by wave^0.3.
						Souls.souls.dude.addMoney(InputHandler.rand(20 + wave * 5, 20 + wave * 10));

						action_timeout = 90;
					}
				}
			} else {
				// BONFIRE_SELECTED, CHEST_SELECTED and MIMICKED all end here once their countdown
				// runs out.
				action_timeout--;
				if (action_timeout <= 0) {
					// Once the reference is null, Souls stops calling draw, so the segments below
					// must be hidden here or they would stay lit.
					Souls.souls.bonfire_chest = null;
					Souls.souls.nextWave ();

					Dictionary<string, LCDComponent> components = Souls.souls.components;
					components["Bonfire/Sitting dude"].setVisible(false);
					components["Bonfire/Bonfire"].setVisible(false);
					components["Chest/Chest"].setVisible(false);
					components["Chest/Open"].setVisible(false);
					components["Chest/Closed"].setVisible(false);
					components["Chest/Chain In"].setVisible(false);
					components["Chest/Chain Out"].setVisible(false);
					components["Chest/Eat"].setVisible(false);
				}
			}
		}

		public void draw () {
			Dictionary<string, LCDComponent> components = Souls.souls.components;

			// Dude.draw hides the player figure while a bonfire_chest exists, so the neutral pose
			// is shown here instead.
			if (state == INTRO || state == WAITING) {
				components["Dude/Neutral"].setVisible(true);
				components["Shield/Down"].setVisible(true);
				components["Sword/Down"].setVisible(true);
			}

			components["Bonfire/Bonfire"].setVisible(false);
			components["Chest/Chest"].setVisible(false);
			components["Chest/Open"].setVisible(false);
			components["Chest/Closed"].setVisible(false);
			components["Chest/Chain In"].setVisible(false);
			components["Chest/Chain Out"].setVisible(false);

			// During the intro, the items blink 10 frames on and 10 frames off.
			if ((state == INTRO && action_timeout % 20 < 10) || state == WAITING) {
				components["Bonfire/Bonfire"].setVisible(true);
				components["Chest/Chest"].setVisible(true);
				components["Chest/Closed"].setVisible(true);
				components["Chest/Chain In"].setVisible(!mimic);
				components["Chest/Chain Out"].setVisible(mimic);
			}

			if (state == BONFIRE_SELECTED) {
				components["Bonfire/Bonfire"].setVisible(true);
				components["Bonfire/Sitting dude"].setVisible(true);
				components["Chest/Chest"].setVisible(true);
				components["Chest/Closed"].setVisible(true);
				components["Chest/Chain In"].setVisible(!mimic);
				components["Chest/Chain Out"].setVisible(mimic);
			}

			if (state == CHEST_SELECTED) {
				// The bonfire blinks while the opened chest is shown.
				components["Bonfire/Bonfire"].setVisible(action_timeout % 20 < 10);
				components["Chest/Chest"].setVisible(true);
				components["Chest/Open"].setVisible(true);
			}

			if (state == MIMICKED) {
				components["Chest/Eat"].setVisible(true);
			}
		}
	}
}
