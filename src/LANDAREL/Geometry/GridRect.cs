/*
 * A half-open rectangle of cells with size, area, centre, containment, clamping and intersection.
 * Inclusive and ExpandTo turn cell positions into the exclusive max. The constructors store the
 * corners as given, so min may exceed max until MakeSizePositive sorts them.
 */
using System;
using UnityEngine;

namespace LANDAREL
{
	// A rectangle of grid cells, min inclusive, max exclusive.
	public struct GridRect
	{
		public GridCoord min;
		public GridCoord max;

		public static readonly GridRect ZERO = new GridRect(GridCoord.ZERO, GridCoord.ZERO);

		public GridRect(GridCoord min, GridCoord max)
		{
			this.min = min;
			this.max = max;
		}

		public GridRect(Intervali x, Intervali y)
		{
			min = new GridCoord(x.min, y.min);
			max = new GridCoord(x.max, y.max);
		}

		public static GridRect FromCenterAndSize(GridCoord center, GridCoord size)
		{
			// Integer division rounds toward zero. Centre (5,5) with size (3,4) gives
			// [(4,3),(7,7)): the odd width is centred, and the even height puts its extra cell on
			// the low side.
			GridCoord min = new GridCoord(center.x - size.x/2, center.y - size.y/2);
			return new GridRect(min, min + size);
		}

		public GridCoord size { get { return max - min; } }
		public int area { get { return (max.x - min.x) * (max.y - min.y); } }
		public Vector2 center { get { return (min.ToVector2() + max.ToVector2()) * 0.5f; } }
		public Intervali xinterval { get { return new Intervali(min.x, max.x); } }
		public Intervali yinterval { get { return new Intervali(min.y, max.y); } }

		public bool Contains(GridCoord c)
		{
			return c.x >= min.x && c.y >= min.y && c.x < max.x && c.y < max.y;
		}

		// Per axis into [min,max], both ends included.
		public GridCoord Clamp(GridCoord c)
		{
			// The result can equal max, a cell that Contains rejects.
			return new GridCoord(Math.Min(Math.Max(c.x, min.x), max.x), Math.Min(Math.Max(c.y, min.y), max.y));
		}

		public GridRect? Intersection(GridRect o)
		{
			GridRect r = new GridRect(new GridCoord(Math.Max(min.x, o.min.x), Math.Max(min.y, o.min.y)),
			                          new GridCoord(Math.Min(max.x, o.max.x), Math.Min(max.y, o.max.y)));
			// Rectangles that only touch share no cell, so [0,2) and [2,4) give null.
			if (r.max.x <= r.min.x || r.max.y <= r.min.y)
				return null;
			return r;
		}

		public void MakeSizePositive()
		{
			GridCoord a = min, b = max;
			min = new GridCoord(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
			max = new GridCoord(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		}

		public GridRect Inclusive()
		{
			// Treats max as a cell to include, so [(0,0),(2,2)) becomes [(0,0),(3,3)), nine cells.
			return new GridRect(min, max + GridCoord.ONE);
		}

		public void ExpandTo(GridCoord p)
		{
			min = new GridCoord(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
			// max becomes p + 1 so that cell p is inside. ZERO expanded to (2,3) gives
			// [(0,0),(3,4)), which still reaches the origin.
			max = new GridCoord(Math.Max(max.x, p.x+1), Math.Max(max.y, p.y+1));
		}

		public override string ToString() { return "[" + min + "-" + max + ")"; }
	}
}
