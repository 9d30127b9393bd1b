/*
 * Keeps a 2D box as its min and max corners. The constructors sort any two corners per axis, so
 * min never exceeds max when a box is built through them. Containment, clamping and proportion
 * read those corners. Intersection and union build new boxes, and ExpandTo grows the box in place.
 */
using System;
using UnityEngine;

namespace LANDAREL
{
	// An axis-aligned box in the plane.
	public struct AABB2
	{
		public Vector2 min;
		public Vector2 max;

		public static readonly AABB2 ZERO = new AABB2(Vector2.zero, Vector2.zero);

		public AABB2(Vector2 a, Vector2 b)
		{
			// Sorting per axis turns corners (3,1) and (1,4) into min (1,1) and max (3,4).
			min = Vector2.Min(a, b);
			max = Vector2.Max(a, b);
		}

		public AABB2(float xmin, float ymin, float xmax, float ymax) : this(new Vector2(xmin, ymin), new Vector2(xmax, ymax))
		{
		}

		public static AABB2 FromCenterAndSize(Vector2 center, Vector2 size)
		{
			return new AABB2(center - size*0.5f, center + size*0.5f);
		}

		public static AABB2 FromRect(Rect r)
		{
			return new AABB2(r.min, r.max);
		}

		public Vector2 center { get { return (min + max) * 0.5f; } }
		/// <summary>
		/// z is 0; bounds uses this as the Unity Bounds size.
		/// </summary>
		public Vector3 size { get { return new Vector3(max.x - min.x, max.y - min.y, 0); } }
		public Intervalf xinterval { get { return new Intervalf(min.x, max.x); } }
		public Intervalf yinterval { get { return new Intervalf(min.y, max.y); } }
		public Vector2 TopLeft { get { return new Vector2(min.x, max.y); } }
		public Bounds bounds { get { return new Bounds(center, size); } }

		public bool Contains(Vector2 p)
		{
			// Points on the edges count as inside.
			return p.x >= min.x && p.y >= min.y && p.x <= max.x && p.y <= max.y;
		}

		public Vector2 Clamp(Vector2 p)
		{
			// Clamps per axis, so p = (5,-2) in [(0,0),(4,4)] gives (4,0).
			return Vector2.Max(min, Vector2.Min(max, p));
		}

		public Vector3 Clamp(Vector3 p)
		{
			Vector2 c = Clamp((Vector2)p);
			return new Vector3(c.x, c.y, p.z);
		}

		public Vector2 Proportion(Vector2 p)
		{
			// Gives 0 at min and 1 at max per axis, so (2,3) in [(0,0),(4,12)] gives (0.5,0.25).
			return new Vector2((p.x - min.x) / (max.x - min.x), (p.y - min.y) / (max.y - min.y));
		}

		public AABB2? Intersection(AABB2 o)
		{
			// Boxes that only touch give a zero-width box, not null, because the check is strict.
			Vector2 lo = Vector2.Max(min, o.min), hi = Vector2.Min(max, o.max);
			if (hi.x < lo.x || hi.y < lo.y)
				return null;
			return new AABB2(lo, hi);
		}

		public AABB2 Union(AABB2 o)
		{
			return new AABB2(Vector2.Min(min, o.min), Vector2.Max(max, o.max));
		}

		public void ExpandTo(AABB2 o)
		{
			// Assigning to this replaces the whole struct, so on a copy, such as a property's
			// result, the change is lost.
			this = Union(o);
		}

		// Bottom left, bottom right, top left, top right: the first and last are opposite corners.
		public void GetCornersCCW(float z, out Vector3 a, out Vector3 b, out Vector3 c, out Vector3 d)
		{
			a = new Vector3(min.x, min.y, z);
			b = new Vector3(max.x, min.y, z);
			c = new Vector3(min.x, max.y, z);
			d = new Vector3(max.x, max.y, z);
		}

		public void GetCornersCCW(out Vector2 a, out Vector2 b, out Vector2 c, out Vector2 d)
		{
			a = new Vector2(min.x, min.y);
			b = new Vector2(max.x, min.y);
			c = new Vector2(min.x, max.y);
			d = new Vector2(max.x, max.y);
		}

		public static AABB2 operator /(AABB2 box, Vector2 v)
		{
			// The constructor sorts the divided corners again, so a negative component of v swaps
			// min and max.
			return new AABB2(new Vector2(box.min.x / v.x, box.min.y / v.y), new Vector2(box.max.x / v.x, box.max.y / v.y));
		}

		public override string ToString() { return "[" + min + "-" + max + "]"; }
	}

	public static class Constants
	{
		public const int XA = 0;
		public const int YA = 1;
	}
}
