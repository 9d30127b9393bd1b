using UnityEngine;
using System.Collections.Generic;

namespace BikerChicks {
	//one chick on the field: where she is, the moves programmed this turn, and what she does with them.
	//the chick types in Chick_Types.cs override the parts that make each one special.
	public class Chick {
		public static BikerChicks grid;
		public static string[] color_name = new string[]{ "green", "blue", "grey", "red" };
		public const int PITCH = 30;

		public Vect2i location;
		public Vect2i direction;
		public int color;
		public bool dead;
		public List<Vect2i> moves = new List<Vect2i>(); //Vect2i.zero is the special move
		public int max_moves = 5;
		public int specials;
		public bool randy;
		public bool wins_ties;
		public int move_priority = 10; //results go 19 down to 1, so higher moves first

		int frame;

		public Chick() {
		}

		public static Vect2f gridToPixelPos(Vect2i cell) {
			return new Vect2f((cell.x - grid.map_size.x / 2) * PITCH, - (cell.y - grid.map_size.y / 2) * PITCH);
		}

		public virtual void setStart(Vect2i where, Vect2i dir, int color) {
			location = where;
			direction = dir;
			this.color = color;
			dead = false;
			moves.Clear();
			specials = 0;
		}

		public virtual void resetTurn() {
			moves.Clear();
			specials = 0;
		}

		public bool movesLeft() {
			return moves.Count < max_moves;
		}

		public virtual void addMove(Vect2i m) {
			if(movesLeft()) {
				moves.Add(m);
			}
		}

		public virtual int maxSpecials() {
			return 0;
		}

		public virtual void special() {
		}

		public virtual void move(Vect2i d) {
			leaveEgg(location, color);
			location += d;
			direction = d;
		}

		public virtual void die() {
			if(dead) {
				return;
			}
			dead = true;
			Tools.trace(GetType().Name + " (" + color_name[color] + ") dies at " + location);
			onDeath(color);
			grid.explosionAt(location, false);
		}

		public virtual void onDeath(int color) {
		}

		public virtual void wallCollision(Vect2i at, bool egg) {
			die();
		}

		public virtual void chickCollision(Chick with) {
			die();
		}

		public void endTurn() {
			moves.Clear();
		}

		public void tick() {
			frame++;
		}

		protected void leaveEgg(Vect2i at, int color) {
			if(at.x < 0 || at.x >= grid.map_size.x || at.y < 0 || at.y >= grid.map_size.y) {
				return;
			}
			grid.eggs[at.x, at.y] = color + 1;
		}

		//the nearest other chick still alive (any other chick when none is)
		public Chick findClosest() {
			Chick closest = null;
			foreach(Chick c in grid.chicks) {
				if(c == null || c == this) {
					continue;
				}
				if(closest == null || (closest.dead && !c.dead) || (closest.dead == c.dead && c.location.distance(location) < closest.location.distance(location))) {
					closest = c;
				}
			}
			return closest;
		}

		public virtual void draw() {
			if(dead) {
				return;
			}
			float hop = Mathf.Abs(Mathf.Sin(frame / 8f)) * 4;
			Vect2f at = gridToPixelPos(location);
			grid.sp.draw(at - new Vect2f(0, 26), (25 - location.y) - 0.3f, BikerChicks.art["shadowblob"], 1f / 7, 0.2f, 0, 0xFFFFFF, 0.3f);
			grid.sp.draw(at + new Vect2f(0, hop), (25 - location.y) - 0.4f, BikerChicks.art["chick" + color_name[color]], direction.x < 0 ? - 1f / 3 : 1f / 3, 1f / 3);
		}
	}

	//the chick every CPU seat rides
	public class Clucker : Chick {
		public Clucker() : base() {}
	}

	//turns into a random chick at the start of every turn
	public class Randy : Chick {
		public Randy() : base() {
			randy = true;
		}
	}
}
