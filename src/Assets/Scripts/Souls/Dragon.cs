/*
 * Runs the dragon enemy as a state machine driven by tick, which counts action_timeout down and
 * advances the state only at zero. From ATTACK_STANCE the dragon either turns to a distraction
 * (PRE_DISTRACTED, then DISTRACTED) or breathes flame, which hits the player when ATTACKING ends.
 * Only DISTRACTED accepts a hit, and the second expired DAMAGED phase removes the dragon and
 * reports its death.
 */
using UnityEngine;

namespace Souls {
	public class Dragon {
		
		private const int ATTACK_STANCE = 0;
		private const int DISTRACTED = 1;
		private const int PRE_DISTRACTED = 2;
		private const int ATTACKING = 3;
		private const int DAMAGED = 4;
		private const int ENTERING = 5;
		
		private float speed;
		private int state, action_timeout;
		private float distract_chance = 0.5f;
		
		private const int money = 7;
		private const int attack_damage = 4;
		
		private int health = 2;
		
		public Dragon(float speed = 1) {
			this.speed = speed;
			state = ENTERING;
			setTimeout(45,90);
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
				// health starts at 2 and drops once per finished DAMAGED phase, so two landed hits
				// are needed.
				if(health == 0) {
					
					Souls.souls.dragon = null;
					
					Souls.souls.components["Small dragon/Distracter"].setVisible(false);
					
					Souls.souls.monsterDied(3,money);
					
				}
				
			}
			
			switch(state) {
			case ATTACK_STANCE:
				// Each distraction halves the chance and each flame moves it halfway to 1: from
				// 0.5, a flame gives 0.75 and a distraction gives 0.25.
				if(InputHandler.rand(1f) < distract_chance) {
					distract_chance /= 2;
					state = PRE_DISTRACTED;
					
					Souls.souls.sounds.play("interruption",1,1,false);
					
					setTimeout(30,45);
					
				} else {
					
					distract_chance = (1+distract_chance)/2;
					
					Souls.souls.sounds.play("flame",1,1,false);
					
					state = ATTACKING;
					setTimeout(55,65);
				}
				break;
			case PRE_DISTRACTED:
				state = DISTRACTED;
				
				Souls.souls.sounds.play("interrupted",1,1,false);
				
				setTimeout(60,90);
				break;
			case ATTACKING:
			
				Souls.souls.dude.attacked(0,attack_damage);
				
				state = ATTACK_STANCE;
				setTimeout(60,120);
				break;
			case DISTRACTED:
			case DAMAGED:
			case ENTERING:
				state = ATTACK_STANCE;
				setTimeout(60,120);
				break;
			}
			
		
		}
		
		public void draw() {
			
			var c = Souls.souls.components;
			
			c["Small dragon/Distracter"].setVisible(state == PRE_DISTRACTED || state == DISTRACTED || state == DAMAGED);
			
			// While DAMAGED, the whole dragon hides for 10 ticks out of every 20, which makes it
			// blink.
			if(state == DAMAGED && action_timeout%20 < 10) {
				c["Small dragon/Entrance"].setVisible(false);
				c["Small dragon/Body"].setVisible(false);
				
				c["Small dragon/Attack stance"].setVisible(false);
				c["Small dragon/Distracted stance"].setVisible(false);
				
				c["Small dragon/Partial flame"].setVisible(false);
				c["Small dragon/Full flame"].setVisible(false);
			} else {
				c["Small dragon/Entrance"].setVisible(state == ENTERING);
				c["Small dragon/Body"].setVisible(state != ENTERING);
				
				c["Small dragon/Attack stance"].setVisible(state == ATTACK_STANCE || state == ATTACKING || state == PRE_DISTRACTED);
				c["Small dragon/Distracted stance"].setVisible(state == DISTRACTED || state == DAMAGED);
				
				c["Small dragon/Partial flame"].setVisible(state == ATTACKING);
				// The full flame shows once fewer than 30/speed ticks remain; at speed 1 that is
				// the last 30 ticks of a 55 to 65 tick attack.
				c["Small dragon/Full flame"].setVisible(state == ATTACKING && action_timeout < 30/speed);
				
			}
			
		}
		
		public bool attacked() {
			// Hits count only while DISTRACTED, and the DAMAGED timeout is a fixed 60 ticks that
			// is not scaled by speed.
			if(state == DISTRACTED) {
				state = DAMAGED;
				action_timeout = 60;
				return true;
			}
			return false;
		}
		
	}
	
}
