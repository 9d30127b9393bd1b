/*
 * Runs one bird enemy as a timed state machine. Each tick it first moves any snake in flight, then
 * counts action_timeout down, and it changes state only when the count reaches zero. From FAR the
 * bird either closes in or vomits a snake, and the snake hits the player when it lands. The bird
 * can only be hit while CLOSE; after its DAMAGED blink it clears its slot and reports its death.
 */
using UnityEngine;

namespace Souls {
	public class Bird {
		
		private const int ENTERING = 0;
		private const int FAR = 1;
		private const int CLOSE = 2;
		private const int DAMAGED = 3;
		
		private float speed, snake_pos;
		private int state, action_timeout;
		
		private const int money = 3;
		private const int attack_damage = 1;
		
		public Bird(float speed = 1) {
			this.speed = speed;
			state = ENTERING;
			setTimeout(30,60);
			
			snake_pos = -1;
		}
		
		public void setTimeout(int min, int max) {
			// The random pick is divided by speed and truncated, so a pick of 90 at speed 1.5
			// waits 60 ticks.
			action_timeout = (int)(InputHandler.rand(min,max)/speed);
		}
		
		public void tick() {
			
			if(snake_pos > 0) {
				// The snake falls from 4 by speed/30 per tick, so it takes 120 ticks to land at
				// speed 1; -1 means no snake is out.
				snake_pos -= speed/30;
				if(snake_pos <= 0) {
					snake_pos = -1;
					Souls.souls.dude.attacked(2,attack_damage);
				}
			}
			if(action_timeout > 0) {
				action_timeout--;
				return;
			}
			
			if(state == DAMAGED) {
				
				Souls.souls.bird = null;
				Souls.souls.monsterDied(1,money);
				
			} else if(state == ENTERING) {
				
				state = FAR;
				setTimeout(60,120);
				
			} else if(state == FAR) {
				
				// A snake already in flight forces the close approach, so a new snake is thrown
				// only when none is out.
				if(snake_pos != -1 || InputHandler.rand(1f) < 0.25f) {
					
					state = CLOSE;
					setTimeout(60,90);
					
				} else{
					
					Souls.souls.sounds.play("vomit",1,1,false);
					
					snake_pos = 4;
					setTimeout(60,120);
				}
				
			} else if(state == CLOSE) {
				
				state = FAR;
				setTimeout(60,120);
				
			}
		}
		
		public void draw() {
			
			var c = Souls.souls.components;
			
			c["Bird what vomits snakes/Far"].setVisible(state == FAR);
			c["Bird what vomits snakes/Entrance"].setVisible(state == ENTERING);
			c["Bird what vomits snakes/Close"].setVisible(state == CLOSE);
			if(state == DAMAGED) c["Bird what vomits snakes/Close"].setVisible(action_timeout%20 > 10);
			
			for(int i = 0; i < 4; i++) {
				c["Bird what vomits snakes/Snake "+(4-i)].setVisible(snake_pos >= i && snake_pos < i+1);
			}
			
		}
		
		public bool attacked() {
			if(state == CLOSE) {
				state = DAMAGED;
				action_timeout = 60;
				return true;
			}
			return false;
		}
		
	}
	
}
