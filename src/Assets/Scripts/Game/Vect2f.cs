/*
 * Float 2D vector with component arithmetic, scaling by a float, a dot product written as vector *
 * vector, and an implicit conversion to Unity's Vector2 so values can go straight into engine
 * calls. Equality compares both components exactly, with no tolerance.
 */
using UnityEngine;
using System.Collections;

public struct Vect2f {
	public float x, y;

	/// <summary>
	/// Returned by normalized() for a zero-length vector instead of dividing by zero.
	/// </summary>
	public static Vect2f zero = new Vect2f(0, 0);

	public Vect2f(float x, float y) {
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Each int component becomes a float, e.g. (3,-2) becomes (3.0,-2.0).
	/// </summary>
	public Vect2f(Vect2i v) {
		x = v.x;
		y = v.y;
	}

	//unit vector pointing at an angle in degrees
	public Vect2f(float angle) {
		// Degrees become radians first; 90 gives about (0,1), with x a tiny float rather than
		// exactly 0.
		x = Mathf.Cos(angle * Mathf.Deg2Rad);
		y = Mathf.Sin(angle * Mathf.Deg2Rad);
	}

	public float length() { return Mathf.Sqrt(x * x + y * y); }
	/// <summary>
	/// A zero vector gives zero rather than NaN components from 0/0; otherwise (3,4), length 5,
	/// becomes (0.6,0.8).
	/// </summary>
	public Vect2f normalized() { float l = length(); return l == 0 ? zero : this / l; }
	/// <summary>
	/// A quarter turn counterclockwise with y up: (1,0) becomes (0,1).
	/// </summary>
	public Vect2f perpendicular() { return new Vect2f(-y, x); }
	public float distance(Vect2f other) { return (this - other).length(); }

	public static Vect2f operator +(Vect2f a, Vect2f b) { return new Vect2f(a.x + b.x, a.y + b.y); }
	public static Vect2f operator -(Vect2f a, Vect2f b) { return new Vect2f(a.x - b.x, a.y - b.y); }
	public static Vect2f operator -(Vect2f a) { return new Vect2f(-a.x, -a.y); }
	public static Vect2f operator *(Vect2f a, float s) { return new Vect2f(a.x * s, a.y * s); }
	public static Vect2f operator /(Vect2f a, float s) { return new Vect2f(a.x / s, a.y / s); }
	//dot product
	public static float operator *(Vect2f a, Vect2f b) { return a.x * b.x + a.y * b.y; }
	public static bool operator ==(Vect2f a, Vect2f b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Vect2f a, Vect2f b) { return !(a == b); }
	/// <summary>
	/// Lets a Vect2f go wherever Unity expects a Vector2.
	/// </summary>
	public static implicit operator Vector2(Vect2f v) { return new Vector2(v.x, v.y); }

	public override bool Equals(object o) { return o is Vect2f && (Vect2f)o == this; }
	public override int GetHashCode() { return x.GetHashCode() * 31 + y.GetHashCode(); }
	public override string ToString() { return "<" + x + "," + y + ">"; }
}
