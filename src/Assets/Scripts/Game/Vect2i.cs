/*
 * Integer grid vector for cell positions and steps, with addition, subtraction, negation, scaling
 * by an int and exact equality. randNSEW draws one of four unit steps from InputHandler.rand, cw
 * and ccw turn a step by a quarter, and the distance helpers return floats.
 */
using UnityEngine;
using System.Collections;

public struct Vect2i {
	public int x, y;

	public static Vect2i zero = new Vect2i(0, 0);

	public Vect2i(int x, int y) {
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// The casts truncate toward zero, so (2.7,-1.5) becomes (2,-1), not the floored (2,-2).
	/// </summary>
	public Vect2i(float x, float y) {
		this.x = (int)x;
		this.y = (int)y;
	}

	//one step north, south, east or west
	public static Vect2i randNSEW() {
		// Any result other than 0, 1 or 2 falls through to the west step (-1,0).
		switch(InputHandler.rand(4)) {
			case 0: return new Vect2i(0, -1);
			case 1: return new Vect2i(0, 1);
			case 2: return new Vect2i(1, 0);
			default: return new Vect2i(-1, 0);
		}
	}

	//a quarter turn clockwise (y up) and back: on the y-down grid, cw of up is left
	public Vect2i cw() { return new Vect2i(y, -x); }
	/// <summary>
	/// ccw undoes cw: (1,0) goes to (0,-1) under cw and back to (1,0) under ccw.
	/// </summary>
	public Vect2i ccw() { return new Vect2i(-y, x); }

	public float distance(Vect2i other) {
		return Mathf.Sqrt((x - other.x) * (x - other.x) + (y - other.y) * (y - other.y));
	}

	/// <summary>
	/// Skips the square root for comparing distances; from (0,0) to (3,4) it gives 25 where
	/// distance gives 5.
	/// </summary>
	public float distanceSquared(Vect2i other) {
		return (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
	}

	public float length() {
		return Mathf.Sqrt(x * x + y * y);
	}

	public static Vect2i operator +(Vect2i a, Vect2i b) { return new Vect2i(a.x + b.x, a.y + b.y); }
	public static Vect2i operator -(Vect2i a, Vect2i b) { return new Vect2i(a.x - b.x, a.y - b.y); }
	public static Vect2i operator -(Vect2i a) { return new Vect2i(-a.x, -a.y); }
	public static Vect2i operator *(Vect2i a, int s) { return new Vect2i(a.x * s, a.y * s); }
	public static bool operator ==(Vect2i a, Vect2i b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vect2i a, Vect2i b) { return !(a == b); }

	public override bool Equals(object o) { return o is Vect2i && (Vect2i)o == this; }
	/// <summary>
	/// Mixes the two components, e.g. (2,3) hashes to 2*7919+3 = 15841.
	/// </summary>
	public override int GetHashCode() { return x * 7919 + y; }
	public override string ToString() { return "(" + x + "," + y + ")"; }
}
