/*
 * Defines two HUD entities. Particle moves a sprite by its velocity, gravity and drag each tick
 * and removes itself when its timeout, alpha or scale runs out. MoveMarker lays out up to eight
 * move icons in a row from one screen corner. Both draw through a sprite pool or the entity's own
 * sprite slots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BikerChicks {
	public class Particle : States.Entity {
		public Vect2f velocity = new Vect2f();
		public Vect2f gravity = new Vect2f(0, -0.5f);
		public Vect2f drag = new Vect2f(1, 1);
		public float spin;
		public float angle;
		public float alpha = 1;
		public float fade = -0.01f;
		public float scale = 1;
		public float scaledelta;
		public int color = 0xFFFFFF;
		public int timeout = 300;
		public bool feather;
		public bool fluttering;
		public Sprite sprite;

		public int time;
		public float z;

		public SpritePool spritepool;

		public Particle(SpritePool spritepool, Sprite sprite, Vect2f position, float z, Vect2f? velocity = null, Vect2f? gravity = null, Vect2f? drag = null, float spin = 0, float angle = 0, float alpha = 1, float fade = -0.01f, float scale = 1, float scaledelta = 0, int color = 0xFFFFFF, int timeout = 300, bool feather = false) {
			// A random start time staggers the feather sway phase between particles.
			time = InputHandler.rand(0, 100);

			this.spritepool = spritepool;
			this.sprite = sprite;
			this.position = position;
			this.z = z;

			if (velocity != null) this.velocity = ((Vect2f)velocity);
			if (gravity != null) this.gravity = ((Vect2f)gravity);
			if (drag != null) this.drag = ((Vect2f)drag);
			this.spin = spin;
			this.angle = angle;
			this.alpha = alpha;
			this.fade = fade;
			this.scale = scale;
			this.scaledelta = scaledelta;
			this.color = color;
			this.timeout = timeout;

			this.feather = feather;
		}

		public override void tick() {
			time++;
			// Position moves by the old velocity before gravity is added; drag multiplies each
			// axis every tick, and 1 means no drag.
			position += velocity;
			velocity += gravity;
			velocity.x *= drag.x;
			velocity.y *= drag.y;
			angle += spin;
			alpha += fade;
			scale += scaledelta;
			timeout--;
			// Any one of the three limits removes the particle.
			if (timeout <= 0) remove();
			if (alpha <= 0) remove();
			if (scale <= 0) remove();
		}

		public override void draw() {
			if (feather) {
				// For feathers, a swings between 120 and 240 with a period of about 126 ticks
				// (2π·20); the sprite is drawn offset by new Vect2f(a)·15 and rotated by -a,
				// ignoring angle and spin.
				float a = Mathf.Sin(time / 20f) * 60 + 180;
				Vect2f p = position + new Vect2f(a) * 15;
				spritepool.draw(p, z, sprite, scale, scale, -a, color, alpha);
			}
			else {
				spritepool.draw(position, z, sprite, scale, scale, angle, color, alpha);
			}
		}
	}

	public class MoveMarker : States.Entity {
		public int corner;
		/// <summary>
		/// Loaded on the first construction and shared by all markers.
		/// </summary>
		public static Sprite move_marker;
		public static Sprite arrow;

		public MoveMarker(int corner) {
			this.corner = corner;
			initSprites(8, "HUD");

			if(move_marker == null) {
				move_marker = BikerChicks.art["move-marker"];
				arrow = BikerChicks.art["arrow"];
			}
		}

		/// <summary>
		/// Corners 0 and 2 start at x -600 and step +75, while 1 and 3 start at 600 and step -75; 0
		/// and 1 sit at y 230, and 2 and 3 at -230. Any other value acts like 0. Slots beyond the
		/// move count are cleared.
		/// </summary>
		public void setMarker(List<Vect2i> moves) {
			Vect2i s = new Vect2i(-600, 230);
			Vect2i d = new Vect2i(75, 0);
			if (corner == 1) {
				s = new Vect2i(600, 230);
				d = new Vect2i(-75, 0);
			}
			else if(corner == 2) {
				s = new Vect2i(-600, -230);
				d = new Vect2i(75, 0);
			}
			else if(corner == 3) {
				s = new Vect2i(600, -230);
				d = new Vect2i(-75, 0);
			}
			for (int i = 0; i < 8; i++) {
				if (i < moves.Count) {
					if (moves[i] == Vect2i.zero) {
						setSprite(i, move_marker, new Vector3(s.x, s.y, 0.75f));
					}
					else {
						setSprite(i, arrow, new Vector3(s.x, s.y, 0.75f));
						// A zero move shows a marker; otherwise the arrow angle is 0 for down, 90
						// for left, 180 for up and 270 for right, and for a diagonal the later
						// check wins.
						int angle = 0;
						if (moves[i].x < 0) angle = 90;
						if (moves[i].y > 0) angle = 180;
						if (moves[i].x > 0) angle = 270;
						game_objects[i].transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
					}
				}
				else {
					setSprite(i, null, Vector3.zero);
				}
				s += d;
			}
		}

		/// <summary>
		/// Fills the first `moves` slots with markers, then puts the arrow in slot `moves` at z 2
		/// when arrow_dir is not zero.
		/// </summary>
		public void setMarker(int moves, Vect2i arrow_dir) {
			Vect2i s = new Vect2i(-600, 230);
			Vect2i d = new Vect2i(75, 0);
			if (corner == 1) {
				s = new Vect2i(600, 230);
				d = new Vect2i(-75, 0);
			}
			else if (corner == 2) {
				s = new Vect2i(-600, -230);
				d = new Vect2i(75, 0);
			}
			else if (corner == 3) {
				s = new Vect2i(600, -230);
				d = new Vect2i(-75, 0);
			}
			Vect2i o = s;
			for (int i = 0; i < 8; i++) {
				if (i < moves) {
					setSprite(i, move_marker, new Vector3(s.x, s.y, 0.75f));
				}
				else {
					setSprite(i, null, Vector3.zero);
				}
				s += d;
			}
			s = o + d * moves;
			if(arrow_dir != Vect2i.zero) {
				setSprite(moves, arrow, new Vector3(s.x, s.y, 2));
				int angle = 0;
				if (arrow_dir.x < 0) angle = 90;
				if (arrow_dir.y > 0) angle = 180;
				if (arrow_dir.x > 0) angle = 270;
				game_objects[moves].transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
			}
		}
	}
}
