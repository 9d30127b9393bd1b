/*
 * Plays a timed death animation at a board cell. tick first waits out the initial timeout, then
 * advances frame every four ticks until frame passes 6 and remove is set. draw shows the sprite
 * for the current frame.
 */
using UnityEngine;

namespace ChessInvaders {
	public class Capture {
		public int timeout;
		public Vect2i location;
		public int frame, ticks;
		public bool remove;
		public string type;
		
		public Capture(Vect2i location, string type, bool isComputer, int timeout) {
			this.location = location;
			this.timeout = timeout;
			this.type = "pieces/deaths/" + type;
			this.ticks = -timeout;
		}
		
		public void draw(SpritePool sp) {
			if (type != "pieces/deaths/wfrogHD") sp.draw(ChessInvaders.toGridPos(location.x,location.y), 0.5f, ChessInvaders.art[type + frame], 1.3f, 1.3f, 0, 0xFFFFFF, 1.0f);
			else {
				// ticks starts at -timeout, so it reaches 0 as the delay ends. After that the y
				// offset ticks*(15-ticks)*0.5 goes from 0 to 28 at ticks 7 and back to 0 at 15.
				if (ticks < 0) sp.draw(ChessInvaders.toGridPos(location.x,location.y), 0.5f, ChessInvaders.art["pieces/wfrogHD"], 1.3f, 1.3f, 0, 0xFFFFFF, 1.0f);
				else sp.draw(ChessInvaders.toGridPos(location.x,location.y) - new Vect2f(0, ticks * (ticks-15)*0.5f), 0.5f, ChessInvaders.art["pieces/wfrogHDinv"], 1.3f, 1.3f, 0, 0xFFFFFF, 1.0f);
			}
		}
		
		public void tick() {
			ticks++;
			if (timeout > 0) timeout--;
			else {
				frame++;
				timeout = 3;
				if (frame > 6) remove = true;
			}
		}
	}
}
