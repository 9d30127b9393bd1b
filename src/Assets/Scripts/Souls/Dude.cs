/*
 * Models the player figure: health and stamina, both capped at 12 to match twelve LCD segments
 * each, a shield held in one of three directions, stabbing, dodging, money and the death
 * countdown. Souls calls tick each frame to read input, regenerate or spend stamina and resolve a
 * stab against the monster on the faced side. Monsters and BonfireChest call attacked to deal
 * damage, and draw maps everything onto LCD segments, including a four-digit money readout built
 * with setDigit. Frame timeouts gate each other: an active stab, damage stun or the first part of
 * a dodge ends tick early, so input is ignored until it lapses. The shielded, sworded and evaded
 * flags record that each control was used at least once; Souls reads them to start the camera
 * zoom.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Souls {
	public class Dude {

		/// <summary>
		/// Regains 0.03 per tick unshielded, so about 400 ticks from empty to 12, and 0.01 per tick
		/// while shielding.
		/// </summary>
		float stamina = 12;
		public float health = 12;

		int dodge_timeout = 0;
		int sword_timeout = 0;
		int damage_timeout = 0;
		int shield_blink_timeout = 0;
		int stamina_blink_timeout = 0;
		/// <summary>
		/// Holds UP, LEFT or RIGHT. The direction codes are the same ones attacked receives from
		/// attackers.
		/// </summary>
		int facing;

		bool shield_up;

		public const int UP = 0;
		public const int LEFT = 1;
		public const int RIGHT = 2;

		const float stamina_recovery = 0.03f;
		const float shielded_stamina_recovery = 0.01f;
		const float evade_cost = 2;
		const float stab_cost = 4;

		const int stab_delay = 20;
		/// <summary>
		/// A stab sets sword_timeout to dodge_time (50), and the hit resolves when the timeout
		/// reaches this value, 20 ticks later.
		/// </summary>
		const int stab_recovery = 30;
		const int damaged_time = 60;
		const int shield_blink_time = 30;
		const int stamina_blink_time = 60;
		/// <summary>
		/// A dodge sets dodge_timeout to 50. While it is above dodge_recovery (20), the dude can't
		/// be hit and input is skipped. In the last 20 ticks the dude can act and be hit again, but
		/// can't start a new dodge.
		/// </summary>
		const int dodge_time = 50;
		const int dodge_recovery = 20;

		public int money;

		public int died_timeout;

		/*control tutorial parameters*/
		public bool shielded;
		public bool sworded;
		public bool evaded;

		public void addMoney(int amt) {
			// Scales the amount by wave^0.3 and floors the result. For example, 30 at wave 4 gives
			// 30 × 1.516 = 45.47, stored as 45; at wave 1 the multiplier is 1.
			money += Mathf.FloorToInt(amt * Mathf.Pow((float) Souls.souls.wave, 0.3f));
		}
		public void attacked(int direction, int amt) {
			// Hits are ignored while a dodge is still in its invulnerable part and while an
			// earlier hit's stun runs.
			if (dodge_timeout > dodge_recovery) return;
			if (damage_timeout > 0) return;
			// A shield facing the attack takes the damage from stamina first. If stamina stays
			// positive, the hit is blocked. Otherwise the deficit passes on to health: stamina 3
			// against 6 damage leaves -3, so amt becomes 3.
			if (shield_up && facing == direction) {
				stamina -= amt;
				stamina_blink_timeout = stamina_blink_time;
				if (stamina > 0) {//shield block
					shield_blink_timeout = shield_blink_time;
					Souls.souls.sounds.play("shield block", 1, 1f, false);
					return;
				}
				stamina_blink_timeout = stamina_blink_time;
				amt = -Mathf.RoundToInt(stamina);
				stamina = 0;
			}
			Souls.souls.sounds.play("hit", 1, 1f, false);
			health -= amt;
			damage_timeout = damaged_time;
			// Any hit that gets through cancels a stab in progress, drops the shield and ends a
			// dodge.
			sword_timeout = 0;
			shield_up = false;
			dodge_timeout = 0;
			if (health <= 0) {
				// Starts a 300-tick countdown that tick runs down. Souls only allows a reset once
				// it reaches 0.
				died_timeout = 60 * 5;
			}
		}
		public void draw() {
			Dictionary<string, LCDComponent> components = Souls.souls.components;

			if (health <= 0) {
				// Blinks while the countdown runs. At 0, 0 % 20 < 10 holds, so the text stays lit.
				components["HUD/YOU DIED"].setVisible(died_timeout % 20 < 10);
			}

			components["Money/Money"].setVisible(true);

			// Only the lowest four digits show: 12345 displays as 2345.
			setDigit("0", (money / 1000) % 10);
			setDigit("1", (money / 100) % 10);
			setDigit("2", (money / 10) % 10);
			setDigit("3", money % 10);
			components["Stamina/Stamina"].setVisible(stamina_blink_timeout == 0 || stamina_blink_timeout % 20 < 10);

			components["Health/Health"].setVisible(true);

			for (int i = 1; i <= 12; i++) {
				// Compares against float values, so health 6.5 lights segments 1 to 6.
				components["Health/" + i].setVisible(i <= health);
				components["Stamina/" + i].setVisible(i <= stamina && (stamina_blink_timeout == 0 || stamina_blink_timeout % 20 < 10));
			}
			// Hides the figure during the off phase of the damage flash and whenever the
			// bonfire/chest scene is up.
			if ((damage_timeout > 0 && damage_timeout % 20 < 10) || Souls.souls.bonfire_chest != null) {
				components["Dude/Evading"].setVisible(false);
				components["Dude/Neutral"].setVisible(false);
				components["Shield/Up"].setVisible(false);
				components["Shield/Left"].setVisible(false);
				components["Shield/Right"].setVisible(false);
				components["Shield/Down"].setVisible(false);
				components["Sword/Up"].setVisible(false);
				components["Sword/Left"].setVisible(false);
				components["Sword/Right"].setVisible(false);
				components["Sword/Down"].setVisible(false);
				return;
			}

			if (health <= 0 && (Souls.souls.bonfire_chest == null || Souls.souls.bonfire_chest.state != BonfireChest.MIMICKED)) {
				components["Dude/Dead"].setVisible(true);
				return;
			}

			if (dodge_timeout > dodge_recovery) {
				components["Dude/Evading"].setVisible(true);
				components["Dude/Neutral"].setVisible(false);
				components["Shield/Up"].setVisible(false);
				components["Shield/Left"].setVisible(false);
				components["Shield/Right"].setVisible(false);
				components["Shield/Down"].setVisible(false);
				components["Sword/Up"].setVisible(false);
				components["Sword/Left"].setVisible(false);
				components["Sword/Right"].setVisible(false);
				components["Sword/Down"].setVisible(false);
				return;
			} else {
				components["Dude/Evading"].setVisible(false);
				components["Dude/Neutral"].setVisible(true);
			}

			if (sword_timeout > 0) {
				// The directional sword segments only switch on after the hit has resolved at 30.
				// During the wind-up, only the lowered sword is hidden.
				if (sword_timeout < 30) {
					components["Sword/Up"].setVisible(facing == UP);
					components["Sword/Left"].setVisible(facing == LEFT);
					components["Sword/Right"].setVisible(facing == RIGHT);
				}
				components["Sword/Down"].setVisible(false);
			} else {
				components["Sword/Up"].setVisible(false);
				components["Sword/Left"].setVisible(false);
				components["Sword/Right"].setVisible(false);
				components["Sword/Down"].setVisible(true);
			}

			if (shield_blink_timeout > 0) {
				// This counter is decremented here as well as in tick.
				shield_blink_timeout--;
			}
			if (shield_blink_timeout > 0 && shield_blink_timeout % 20 < 10) {
				components["Shield/Up"].setVisible(false);
				components["Shield/Left"].setVisible(false);
				components["Shield/Right"].setVisible(false);
				components["Shield/Down"].setVisible(false);
				return;
			}

			components["Shield/Up"].setVisible(shield_up && facing == UP);
			components["Shield/Left"].setVisible(shield_up && facing == LEFT);
			components["Shield/Right"].setVisible(shield_up && facing == RIGHT);
			components["Shield/Down"].setVisible(!shield_up);
		}

		public void tick () {

			if (died_timeout > 0) {
				died_timeout --;
				if (died_timeout == 0) {
					Souls.souls.conductor.popTransition();
				}
			}

			if (stamina_blink_timeout > 0) {
				stamina_blink_timeout--;
			}
			if (shield_blink_timeout > 0) {
				shield_blink_timeout--;
			}
			// While the shield is up, the stamina blink re-arms every time it reaches 0, so the
			// bar keeps blinking for as long as the shield is held.
			if (stamina_blink_timeout == 0 && shield_up) {
				stamina_blink_timeout = 20;
			}
			if (dodge_timeout > 0) {
				dodge_timeout--;
				// Returns only during the first 30 ticks of a dodge, so there is no regeneration
				// and no input while invulnerable.
				if (dodge_timeout > dodge_recovery) return;
			}

			if (sword_timeout > 0) {
				sword_timeout--;
				// The hit resolves on this single tick. Only the monster on the faced side is
				// asked, and its attacked result picks the hit or miss sound.
				if (sword_timeout == stab_recovery) {
					bool hit = false;
					if (facing == LEFT && Souls.souls.ghoul != null) {
						hit = Souls.souls.ghoul.attacked();
					}
					if (facing == RIGHT && Souls.souls.bird != null) {
						hit = Souls.souls.bird.attacked();
					}
					if (facing == UP && Souls.souls.dragon != null) {
						hit = Souls.souls.dragon.attacked();
					}
					if (hit) {
						Souls.souls.sounds.play ("sword hit", 1, 1f, false);
					} else {
						Souls.souls.sounds.play ("sword miss", 1, 1f, false);
					}
				}
				// For the whole stab, the rest of tick is skipped: no regeneration, no shield, no
				// new input.
				return;
			}
			if (damage_timeout > 0) {
				damage_timeout--;
				return;
			}

			// When dead, the timers above still run, but there is no regeneration or input.
			if (health <= 0) return;

			if (!shield_up) {
				stamina += stamina_recovery;
			} else {
				stamina += shielded_stamina_recovery;
			}
			if (stamina > 12) {
				stamina = 12;
			}

			bool attention = (InputHandler.active_pad.a || global::InputHandler.keys[(int) KeyCode.Space]);
			// A stab costs 4 stamina but only needs more than 2; the shortfall is clamped to 0.
			// Stamina 3 allows a stab and leaves 0.
			if (attention && stamina > stab_cost/2) {
				sword_timeout = dodge_time;
				if (facing == LEFT && Souls.souls.ghoul != null) {
					// The ghoul is warned as the stab starts; the hit itself lands 20 ticks later.
					Souls.souls.ghoul.preAttacked();
				}
				shield_up = false;
				stamina -= stab_cost;
				if (stamina < 0) {
					stamina = 0;
				}
				stamina_blink_timeout = stamina_blink_time;
				sworded = true;
				return;
			}
			// The button was pressed with too little stamina, so only the blink and a sound play.
			if (attention) {
				stamina_blink_timeout = stamina_blink_time;
				Souls.souls.sounds.play ("stamina", 1, 1f, false);
			}

			Vect2i d = InputHandler.active_pad.four_way;
			int old_facing = -1;
			// Later checks win: up overrides right, and right overrides left. The shield is only
			// up on ticks when a direction is held.
			if (global::InputHandler.keys[(int) KeyCode.LeftArrow] || d.x == -1) old_facing = LEFT;
			if (global::InputHandler.keys[(int) KeyCode.RightArrow] || d.x == 1) old_facing = RIGHT;
			if (global::InputHandler.keys[(int) KeyCode.UpArrow] || d.y == -1) old_facing = UP;
			shield_up = false;
			if (old_facing != -1) {
				shield_up = true;
				shielded = true;
				facing = old_facing;
			}
			bool evade = (global::InputHandler.keys[(int) KeyCode.DownArrow] || d.y == 1);
			// A dodge needs at least 2 stamina and no dodge still counting down. Down is checked
			// after the shield, so both can be set on the same tick.
			if (evade && stamina >= evade_cost && dodge_timeout <= 0) {
				evaded = true;
				dodge_timeout = dodge_time;
				stamina -= evade_cost;
				stamina_blink_timeout = stamina_blink_time;
				
			} else if (evade) {
				stamina_blink_timeout = stamina_blink_time;
				Souls.souls.sounds.play("stamina", 1, 1f, false);
			}
		}
		/// <summary>
		/// Drives one seven-segment digit, where which is the slot prefix "0" to "3". For example,
		/// 1 lights only Upper right and Lower right, and 8 lights all seven.
		/// </summary>
		public void setDigit(string which, int digit) {
			Dictionary<string, LCDComponent> components = Souls.souls.components;

			components[which + "/Lower left"].setVisible(digit == 0 || digit == 2 || digit == 6 || digit == 8);
			components[which + "/Lower right"].setVisible(digit != 2);
			components[which + "/Upper left"].setVisible(digit != 1 && digit != 2 && digit != 3 && digit != 7);
			components[which + "/Upper right"].setVisible(digit != 5 && digit != 6);
			components[which + "/Top"].setVisible(digit != 1 && digit != 4);
			components[which + "/Middle"].setVisible(digit >= 2 && digit != 7);
			components[which + "/Bottom"].setVisible(digit != 1 && digit != 4 && digit != 7);
		}
	}
}
