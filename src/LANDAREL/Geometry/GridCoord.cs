/*
 * An integer grid cell with arithmetic and value equality, stored by protobuf-net as fields 1 and
 * 2. The named directions have y growing northward (N is (0,1) and S is (0,-1)), and NE has the
 * same value as ONE.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
	// An integer cell position on a grid.
	[ProtoContract]
	public struct GridCoord
	{
		[ProtoMember(1)]
		public int x;
		[ProtoMember(2)]
		public int y;

		public static readonly GridCoord ZERO = new GridCoord(0,0);
		public static readonly GridCoord ONE = new GridCoord(1,1);
		public static readonly GridCoord N = new GridCoord(0,1);
		public static readonly GridCoord S = new GridCoord(0,-1);
		public static readonly GridCoord E = new GridCoord(1,0);
		public static readonly GridCoord W = new GridCoord(-1,0);
		public static readonly GridCoord NE = new GridCoord(1,1);
		public static readonly GridCoord NW = new GridCoord(-1,1);
		public static readonly GridCoord SE = new GridCoord(1,-1);
		public static readonly GridCoord SW = new GridCoord(-1,-1);

		public GridCoord(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public Vector2 ToVector2()
		{
			return new Vector2(x,y);
		}

		public static GridCoord operator +(GridCoord a, GridCoord b) { return new GridCoord(a.x+b.x, a.y+b.y); }
		public static GridCoord operator -(GridCoord a, GridCoord b) { return new GridCoord(a.x-b.x, a.y-b.y); }
		/// <summary>
		/// Scaling gives a float Vector2, not a GridCoord: (2,3) * 0.5 gives (1,1.5).
		/// </summary>
		public static Vector2 operator *(GridCoord a, float s) { return new Vector2(a.x*s, a.y*s); }
		public static bool operator ==(GridCoord a, GridCoord b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(GridCoord a, GridCoord b) { return !(a == b); }

		/// <summary>
		/// Equals agrees with ==, so equal coordinates match as dictionary keys.
		/// </summary>
		public override bool Equals(object obj) { return obj is GridCoord && (GridCoord)obj == this; }
		/// <summary>
		/// Different cells can share a hash: (0,92821) and (1,0) both give 92821, and equality
		/// still tells them apart.
		/// </summary>
		public override int GetHashCode() { return x * 92821 + y; }
		public override string ToString() { return "(" + x + "," + y + ")"; }
	}
}
