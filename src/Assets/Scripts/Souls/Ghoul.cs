/*
 * Runs the ghoul enemy as a state machine: tick counts action_timeout down and moves to the next
 * state only at zero, alternating between dodge and attack readiness. From ATTACK_READY it usually
 * swings, hitting the player as BACKSWING becomes STAB. preAttacked lets it dodge from
 * DODGE_READY, and attacked then fails. Two finished DAMAGED phases remove the ghoul and report
 * its death.
 */
using UnityEngine;

namespace Souls {
	public class Ghoul {
		
		private const int ENTERING = 0;
		private const int DODGE_READY = 1;
		private const int ATTACK_READY = 2;
		private const int DODGING = 3;
		private const int BACKSWING = 4;
		private const int STAB = 5;
		private const int DAMAGED = 6;
		
		private float speed;
		private int state, action_timeout;
		
		private const int money = 5;
		private const int attack_damage = 2;
		
		private int health = 2;
		
		public Ghoul(float speed = 1) {
			this.speed = speed;
			state = ENTERING;
			setTimeout(30,60);
		}
		
		public void setTimeout(int min, int max) {
			action_timeout = (int)(InputHandler.rand(min,max)/speed);
		}
		
		public void tick() {
			
			if(action_timeout > 0) {
				action_timeout--;
				return;
			}
			
			if(state == DAMAGED) {
				health--;
				if(health == 0) {
					Souls.souls.ghoul = null;
					Souls.souls.monsterDied(2,money);
				}
			}
			
			switch(state) {
			case ENTERING:
				// On leaving the entrance, it picks either ready stance with even odds.
				if(InputHandler.rand(1f) < 0.5f) {
					state = ATTACK_READY;
					setTimeout(30,60);
				} else {
					state = DODGE_READY;
					setTimeout(60,120);
				}
				break;
			case DAMAGED:
			case STAB:
				state = DODGE_READY;
				setTimeout(60,120);
				break;
			case DODGING:
				state = DODGE_READY;
				setTimeout(30,60);
				break;
			case DODGE_READY:
				state = ATTACK_READY;
				setTimeout(30,60);
				break;
			case ATTACK_READY:
				// With 75% odds it starts a backswing; otherwise it falls back to DODGE_READY for
				// a longer wait.
				if(InputHandler.rand(1f) < 0.75f) {
					state = BACKSWING;
					Souls.souls.sounds.play("backswing",1,1,false);
					setTimeout(30,45);
				} else {
					state = DODGE_READY;
					setTimeout(60,120);
				}
				break;
			case BACKSWING:
				state = STAB;
				// The hit lands on entering STAB, not when STAB ends.
				Souls.souls.dude.attacked(1,attack_damage);
				setTimeout(20,20);
				break;
			}
		
		}
		/// <summary>
		/// This must run before attacked to have any effect. Only in DODGE_READY does it switch to
		/// DODGING, for a fixed 45 ticks, and attacked fails during DODGING.
		/// </summary>
		public void preAttacked() {
			if(state == DODGE_READY) {
				action_timeout = 45;
				state = DODGING;
			}
		}
		public bool attacked() {
			// Every other state takes the hit, including ENTERING and mid-swing; unlike the other
			// monsters, the DAMAGED time here is scaled by speed.
			if(state == DODGING || state == DAMAGED) return false;
			state = DAMAGED;
			setTimeout(60,60);
			return true;
		}
		
		public void draw() {

			var c = Souls.souls.components;
			
			// Every part is hidden first and each state then re-enables its own set, so parts from
			// the previous state never linger.
			c["Cursed ghoul/Entrance"].setVisible(false);
			c["Cursed ghoul/Backswing"].setVisible(false);
			c["Cursed ghoul/Neutral"].setVisible(false);
			c["Cursed ghoul/Thrust"].setVisible(false);
			c["Cursed ghoul/Dodge"].setVisible(false);
			c["Cursed ghoul/Dodge stance"].setVisible(false);
			c["Cursed ghoul/Attack stance"].setVisible(false);
			c["Cursed ghoul/Body"].setVisible(false);
			
			if(state == ENTERING)
				c["Cursed ghoul/Entrance"].setVisible(true);
			
			if(state == DODGE_READY) {
				c["Cursed ghoul/Dodge stance"].setVisible(true);
				c["Cursed ghoul/Body"].setVisible(true);
				c["Cursed ghoul/Neutral"].setVisible(true);
			}
			
			if(state == ATTACK_READY) {
				c["Cursed ghoul/Attack stance"].setVisible(true);
				c["Cursed ghoul/Body"].setVisible(true);
				c["Cursed ghoul/Neutral"].setVisible(true);
			}
			
			if(state == DODGING)
				c["Cursed ghoul/Dodge"].setVisible(true);
			
			if(state == BACKSWING) {
				c["Cursed ghoul/Backswing"].setVisible(true);
				c["Cursed ghoul/Attack stance"].setVisible(true);
				c["Cursed ghoul/Body"].setVisible(true);
			}
			
			if(state == STAB) {
				c["Cursed ghoul/Thrust"].setVisible(true);
				c["Cursed ghoul/Attack stance"].setVisible(true);
				c["Cursed ghoul/Body"].setVisible(true);
			}
			
			// While DAMAGED, the idle pose shows only when action_timeout%20 is above 10, which
			// makes the ghoul blink.
			if(state == DAMAGED && action_timeout%20 > 10) {
				c["Cursed ghoul/Attack stance"].setVisible(true);
				c["Cursed ghoul/Body"].setVisible(true);
				c["Cursed ghoul/Neutral"].setVisible(true);
			}
			
		}
		
	}
	
	
}
