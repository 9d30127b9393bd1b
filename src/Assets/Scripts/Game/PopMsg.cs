/*
 * Floats a sprite message that stays hidden for timeout ticks. Each tick after that moves pos by
 * motion/(60*lifespan) and raises how_far, so with lifespan 1 it has moved (0,20) with how_far at
 * 1 after 60 ticks.
 */
using UnityEngine;

namespace ChessInvaders {
	public class PopMsg {
		public Vect2f pos;
		public float how_far;
		public Sprite sprite;
		public int timeout;
		public Vect2f motion = new Vect2f(0,20);
		public float lifespan = 1;
		
		public PopMsg(Vect2f pos, Sprite s, int timeout) {
			this.pos = pos;
			this.sprite = s;
			this.timeout = timeout;
		}
		
		public void tick() {
			if (timeout > 0) timeout--;
			else {
				how_far += 1.0f/60.0f/lifespan;
				pos += motion/60.0f/lifespan;
			}
		}
		
		public void draw (SpritePool sp) {
			if (timeout <= 0) {
				sp.draw(pos, 0.1f, sprite , 1.3f, 1.3f, 0, 0xFFFFFF, 1.0f);
			}
		}
	}
}
