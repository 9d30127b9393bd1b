using UnityEngine;
using LANDAREL;

// Namespace for all the collision detection functions we have
namespace Line2D {
	// All functions should be very careful about point-exactness: It's very possible for
	// contact normals to be perfectly vertical, straight up, or some trivial variant
	// e.g. (0,1), (0.707,0.707), (-1,0)
	internal static class PlaneGeometry {
		#region Line-line intersects
		// Adapted from http://stackoverflow.com/questions/24680632/#24680897
		// Returns lambda intersect value for (a1+(a2-a1)*lambda) or NaV
		public static float? LineLineIsect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2) {
			var a = a2-a1;
			var b = b2-b1;
			// This is the cross product of a and b. An exact zero means parallel or zero-length;
			// near-parallel lines give huge lambdas that fail the range checks.
			float detinv = a.x * b.y - a.y * b.x;
			if(detinv == 0) {
				return null; // Parallel or degenerate
			}
			var a1_b1 = b1-a1;
			// Example: a (-3,-2)→(-3,2), b (-5,1)→(1,1): det = -24, a1_b1 = (-2,3), lambda_a =
			// -18/-24 = 0.75, i.e. point (-3,1).
			float lambda_a = (a1_b1.x*b.y - a1_b1.y*b.x) / detinv;
			if(lambda_a < 0 || lambda_a > 1) {
				return null; // Line a-isect-point is out of bounds
			}
			// Same example: lambda_b = -8/-24 ≈ 0.333, and b1 + b/3 is also (-3,1). Both ranges
			// are inclusive, so touching endpoints count.
			float lambda_b = (a1_b1.x*a.y - a1_b1.y*a.x) / detinv;
			if(lambda_b < 0 || lambda_b > 1) {
				return null; // Line b-isect-point is out of bounds
			}
			return lambda_a;
		}
		#endregion
		// For debug/test visualization
		private static Vector2 l1, l2, b1, b2, isect;
		private static GridCoord gc;
		private static AABB2 box, box2, box_intersect;
		private static readonly Color LINE_COL = Color.red;
		private static readonly Color ISECT_COL = Color.yellow;
		private static readonly Color CELL_COL = Color.cyan;
		private static readonly float CSIZE = 0.05f;
		private static void TestDraw() {
			Gizmos.color = LINE_COL;
			Gizmos.DrawLine(l1,l2);
			Gizmos.DrawLine(b1,b2);
			Gizmos.color = ISECT_COL;
			Gizmos.color = CELL_COL;
			// Cell gc is drawn as a unit cube whose lower-left corner is the cell coordinate.
			Gizmos.DrawWireCube(gc.ToVector2() + new Vector2(0.5f, 0.5f), Vector3.one);
			Gizmos.DrawWireCube(box.center, box.size);
			Gizmos.DrawWireCube(box2.center, box2.size);
			Gizmos.color = ISECT_COL;
			Gizmos.DrawWireCube(box_intersect.center, box_intersect.size);
		}
		private static void TestReset() {
			isect = b2 = b1 = l2 = l1 = Vector2.zero;
			gc = new GridCoord(-10000, -10000);
			box_intersect = box2 = box = new AABB2(Vector2.zero, Vector2.zero);
		}
		public static void TestAll(int test_no=-1) {
			// 0..6 selects one ray-grid case, 7..9 the other groups, and -1 runs everything.
			if(test_no < 7 || test_no == -1) {
				TestRayGrid(test_no);
			}
			if(test_no == 7 || test_no == -1) {
				TestLineLine(test_no);
			}
			if(test_no == 8 || test_no == -1) {
				TestLineBox(test_no);
			}
			if(test_no == 9 || test_no == -1) {
				TestBoxBox();
			}
		}
		#region Line-AABB Intersect
		public static float? LineBoxIsect(Vector2 a1, Vector2 a2, AABB2 box) {
			// The following is a slab-based ray-aabb intersection test, tweaked slightly so that if
			// there's no intersection it doesn't return the earliest neg lambda that intersects the box;
			// instead just return null, because it doesn't matter whether or not there's an overlap.
			Vector2 delta = (a2-a1);
			// Infinite starting bounds mean an axis with zero delta does not constrain the result.
			float tmin = float.NegativeInfinity;
			float tmax = float.PositiveInfinity;
			// Intersection with the "left" planes of the box
			if(delta.x != 0) {
				float x1 = (box.min.x-a1.x) / delta.x;
				float x2 = (box.max.x-a1.x) / delta.x;
				tmin = Mathf.Max(tmin, Mathf.Min(x1, x2));
				tmax = Mathf.Min(tmax, Mathf.Max(x1, x2));
			} else if(a1.x < box.min.x || a1.x > box.max.x) {
				return null; // Parallel and non-overlapping
			}
			// "top and bottom" planes
			if(delta.y != 0) {
				float y1 = (box.min.y-a1.y) / delta.y;
				float y2 = (box.max.y-a1.y) / delta.y;
				tmin = Mathf.Max(tmin, Mathf.Min(y1, y2));
				tmax = Mathf.Min(tmax, Mathf.Max(y1, y2));
			} else if(a1.y < box.min.y || a1.y > box.max.y) {
				return null; // Parallel and non-overlapping
			}
			// tmax < 0: box behind a1. tmax < tmin: slabs never overlap. tmin > 1: box beyond a2.
			// tmin is negative when a1 starts inside the box.
			if(tmax < 0 || tmax < tmin || tmin > 1) {
				return null; // No hit. Collision either before the ray's head or after its tail
			} else {
				// Example: a1 (0.2,-1.5), a2 (0.2,0.2), box ±1: y slab gives tmin ≈ 0.294, tmax ≈
				// 1.47, so the hit is at (0.2,-1).
				return tmin; // Hit. Return the lambda value for the first collision
			}
		}
		#endregion
		public static Vector2 ClosestPtOnLine(Vector2 target, Vector2 a1, Vector2 a2) {
			var ag = target-a1;
			var ab = a2-a1;
			// a1 and a2 must differ; otherwise t is NaN and neither clamp branch is taken.
			var t = Vector2.Dot(ag, ab) / ab.sqrMagnitude;
			if(t < 0) {
				return a1;
			} else if(t > 1) {
				return a2;
			} else {
				return a1 + ab*t;
			}
		}
		public static Vector2 ClosestPtOnBox(Vector2 target, AABB2 box) {
			return box.Clamp(target);
		}
		#region Box-on-Box methods
		// Axial collider cast along one axis: Check how far you can move in a specified direction without
		// colliding with another AABB moving in a specific direction
		public static float AxialBoxcastVsBox(int axis, AABB2 box, float dist, AABB2 obstacle) {
			// I suspect that this can be sped up using lambda computation as done above,
			// but it'd require a bit more work to convert between that general form and the form I've
			// got here as an optimized case
			if(axis == 1) { // Y axis
				// Moving along y, only obstacles overlapping in x can block, so any other obstacle
				// allows the full dist.
				if(!box.xinterval.Intersection(obstacle.xinterval).HasValue) {
					return dist;
				}
			} else if(axis == 0) {
				if(!box.yinterval.Intersection(obstacle.yinterval).HasValue) {
					return dist;
				}
			}
			// Note: we add a bit of eps so that overlapping contacts end up colliding at a bit of a
			// disatance: This makes it so that they won't start iterating into a loop down the line
			if(dist > 0) {
				// Example: box.max.y 1, obstacle.min.y 1.5, dist 2 gives 0.495. An
				// already-overlapping obstacle gives a negative result, which pushes the box back.
				float maxd = (obstacle.min[axis] - (box.max[axis]+ 0.005f));
				return Mathf.Min(maxd, dist);
			} else {
				float mind = (obstacle.max[axis] - (box.min[axis]- 0.005f));
				return Mathf.Max(mind, dist);
			}
		}
		public static Vector2 ProjectOutBoxOverlap(AABB2 box, AABB2 obstacle) {
			var xisect = box.xinterval.Intersection(obstacle.xinterval);
			var yisect = box.yinterval.Intersection(obstacle.yinterval);
			if(!xisect.HasValue || !yisect.HasValue) {
				return Vector2.zero;
			}
			var sep = box.center - obstacle.center;
			// Pushes out along the axis of smaller overlap, away from the obstacle's center.
			// Mathf.Sign(0) is 1, so equal centers push toward +x or +y.
			if(xisect.Value.size < yisect.Value.size) {
				return new Vector2(xisect.Value.size * Mathf.Sign(sep.x), 0);
			} else {
				return new Vector2(0, yisect.Value.size * Mathf.Sign(sep.y));
			}
		}
		#endregion
		private static float DistanceFromGridLine(Vector2 pt) {
			return Mathf.Min(pt.x - Mathf.Round(pt.x), pt.y - Mathf.Round(pt.y));
		}
		#region Tests
		// Test methods that run the intersection tests with known inputs and outputs, visually,
		// iterating through the inputs a mouse-click at a time
		private static void TestLongRaycast(Vector2 pt, Vector2 dir) {
			l1 = pt;
			var raycast = new RayCellIterator(pt, dir);
			int i;
			// Ten cell-border steps, drawing each crossed segment.
			for(i = 0; i < 10; i++) {
				l2 = raycast.Next(out gc);
				isect = l2;
				TestDraw();
				l1 = l2;
			}
		}
		#region Test Casting Tests
		// See if you get correct distance walked along ray after a given number of steps
		private static void TestRayGrid(int test_no) {
			TestReset();
			// Test walking along the axis
			if(test_no == 0 || test_no == -1) {
				TestLongRaycast(new Vector2(0.5f, 0.8f), Util.DegreesToUnit(90));
			}
			if(test_no == 1 || test_no == -1) {
				TestLongRaycast(new Vector2(0.2f, 0.2f), Util.DegreesToUnit(180));
			}
			if(test_no == 2 || test_no == -1) {
				TestLongRaycast(new Vector2(0.5f, 0.2f), Util.DegreesToUnit(270));
			}
			if(test_no == 3 || test_no == -1) {
				TestLongRaycast(new Vector2(0.7f, 0.2f), Util.DegreesToUnit(-25));
			}
			if(test_no == 4 || test_no == -1) {
				TestLongRaycast(new Vector2(0f, 4), Util.DegreesToUnit(-45));
			}
			if(test_no == 5 || test_no == -1) {
				TestLongRaycast(new Vector2(-1f, 1.5f), Util.DegreesToUnit(-80));
			}
			if(test_no == 6 || test_no == -1) {
				TestLongRaycast(new Vector2(1f, 0.5f), Util.DegreesToUnit(0));
			}
		}
		private static void TestLineLineSingle(Vector2 a1, Vector2 a2, Vector2 _b1, Vector2 _b2, Vector2? expected) {
			l1 = a1;
			l2 = a2;
			b1 = _b1;
			b2 = _b2;
			var isect_lambda = LineLineIsect(l1, l2, b1, b2);
			if(!isect_lambda.HasValue) {
				isect = new Vector2(-9999, -9999);
			} else {
				isect = l1 + (l2-l1) * isect_lambda.Value;
			}
			TestDraw();
		}
		#endregion
		// Test cases:
		// Line-line intersects
		private static void TestLineLine(int test_no) {
			TestReset();
			TestLineLineSingle(new Vector2(-3,-2), new Vector2(-3,2), new Vector2(-5,1), new Vector2(1,1), new Vector2(-3, 1));
			TestLineLineSingle(new Vector2(-3,-2), new Vector2(-3,2), new Vector2(-5,2), new Vector2(0,1), new Vector2(-3, 1.6f));
			var pta = new Vector2(-1,6);
			var ptb = new Vector2(4,4);
			var ptc = new Vector2(1,1);
			var ptd = new Vector2(5,0);
			var pte = new Vector2(2.5f,2.5f);
			// Rotated segment should intersect at the same point
			TestLineLineSingle(pta, ptd, ptc, ptb, pte);
			TestLineLineSingle(ptd, pta, ptc, ptb, pte);
			TestLineLineSingle(ptb, ptc, ptd, pta, pte);
			TestLineLineSingle(ptc, ptb, pta, ptd, pte);
			// Parallel lines shouldn't intersect
			TestLineLineSingle(new Vector2(-3,3), new Vector2(-1,3), new Vector2(-1,4), new Vector2(-3,4), null);
			// Perpendicular lines do intersect
			TestLineLineSingle(new Vector2(-3.5f,3.5f), new Vector2(-0.5f,3.5f), new Vector2(-0.5f,5.5f), new Vector2(-0.5f,2.5f), new Vector2(-0.5f,3.5f));
			// Edge-spanning tests
			TestLineLineSingle(new Vector2(2,1), new Vector2(2,-1), new Vector2(-0,-1), new Vector2(2,-1), new Vector2(2,-1));
		}
		#region Line-box isect
		private static void TestLineBoxSingle(Vector2 a1, Vector2 a2, AABB2 _box, bool should_collide) {
			l1 = a1;
			l2 = a2;
			box = _box;
			var hit = LineBoxIsect(l1, l2, box);
			if(hit == null) {
				isect = new Vector2(-9999, -9999);
			} else {
				isect = l1 + (l2-l1) * hit.Value;
			}
			TestDraw();
		}
		// Test cases:
		// Line-AABB intersect
		private static void TestLineBox(int test_no) {
			TestReset();
			AABB2 _box = new AABB2(-Vector2.one, Vector2.one);
			AABB2 box2 = new AABB2(new Vector2(-5, -1), new Vector2(-3, 2));
			// Point-in-box should be a hit
			TestLineBoxSingle(new Vector2(-2, -2), Vector2.zero, _box, true);
			TestLineBoxSingle(new Vector2(-2, 1), Vector2.zero, _box, true);
			TestLineBoxSingle(new Vector2(-1, -3), Vector2.zero, _box, true);
			TestLineBoxSingle(new Vector2(0.2f, -1.5f), new Vector2(0.2f, 0.2f), _box, true); // inside the box
			// A line that doesn't touch the box should not be a hit
			TestLineBoxSingle(new Vector2(-2.5f,-1f), new Vector2(-2f,0f), _box, false);
			TestLineBoxSingle(new Vector2(-2,2), new Vector2(2,2), _box, false);
			// A line that intersects the box should be a hit
			TestLineBoxSingle(new Vector2(-6,-3), new Vector2(-1.5f,-0.5f), box2, false);
			TestLineBoxSingle(new Vector2(-6,0), new Vector2(-2.5f,1.5f), box2, true);
			TestLineBoxSingle(new Vector2(-2.5f,1.5f), new Vector2(-6,0), box2, true);
			TestLineBoxSingle(new Vector2(-4, 0), new Vector2(-4.5f, -0.5f), box2, true);
			TestLineBoxSingle(new Vector2(2, 0.5f), new Vector2(3.5f, 1), _box, false); // Right of box
			TestLineBoxSingle(new Vector2(3.5f, 1), new Vector2(2, 0.5f), _box, false); // Right of box
		}
		#endregion

		#region Box-box
		private static void TestBoxBoxSingle(AABB2 a_box, AABB2 b_box, AABB2? expected) {
			box = a_box;
			box2 = b_box;
			var a_isect = a_box.Intersection(b_box);
			if(a_isect != null) {
				box_intersect = a_isect.Value;
			}
			TestDraw();
		}
		private static void TestBoxBox() {
			TestReset();
			AABB2 box = new AABB2(Vector2.zero, new Vector2(7,4));
			// Box separate from another: no intersection
			TestBoxBoxSingle(box, AABB2.FromCenterAndSize(new Vector2(-2,-2), Vector2.one), null);
			// Box intersects partly, return the region that intersects
			TestBoxBoxSingle(box, AABB2.FromCenterAndSize(new Vector2(2,2), Vector2.one), AABB2.FromCenterAndSize(new Vector2(2,2), Vector2.one));
			// Expected isn't symmetrically offset; whatever, fine
			TestBoxBoxSingle(box, AABB2.FromCenterAndSize(new Vector2(0,0), Vector2.one), new AABB2(0,0,0.5f,0.5f));
			TestBoxBoxSingle(box, AABB2.FromCenterAndSize(new Vector2(5,2), new Vector2(2,6)), new AABB2(4,0,6,4));
			TestBoxBoxSingle(box, AABB2.FromCenterAndSize(new Vector2(-2,4), Vector2.one), null);
			TestBoxBoxSingle(box, new AABB2(0,-1,1,0), null);
		}
		#endregion
		#endregion

		// Walks the unit grid cells that a ray passes through, one cell border at a time
		public struct RayCellIterator {
			public Vector2 pt;
			public Vector2 dir;
			public Vector2 delta_t;
			public Vector2 cell_t;
			public int x_step;
			public int y_step;
			public GridCoord next_cell;
			public RayCellIterator(Vector2 pt, Vector2 dir) {
				this.pt = pt;
				this.dir = dir;
				// An axis with zero direction keeps infinity, so it never wins the comparison in
				// Next.
				delta_t = cell_t = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
				x_step = y_step = 0;
				next_cell = new GridCoord(Mathf.FloorToInt(pt.x), Mathf.FloorToInt(pt.y));
				Init();
			}
			private void Init() {
				// Mathf.Sign(0) is 1, but that step is never used because that axis's cell_t stays
				// infinite.
				x_step = (int)Mathf.Sign(dir.x);
				y_step = (int)Mathf.Sign(dir.y);
				if(dir.x != 0) {
					// t_low reaches the cell's floor border (zero or behind) and t_high the border
					// one cell up; Max picks the one ahead. Example: pt.x 0.7, dir.x ≈ 0.906 gives
					// -0.773 and 0.331, so the first crossing is x = 1.
					float t_low = (Mathf.Floor(pt.x) - pt.x) / dir.x;
					float t_high = t_low + 1 / dir.x;
					cell_t.x = Mathf.Max(t_low, t_high);
					// Parameter distance between successive borders on this axis.
					delta_t.x = Mathf.Abs(1 / dir.x);
				}
				if(dir.y != 0) {
					float t_low = (Mathf.Floor(pt.y) - pt.y) / dir.y;
					float t_high = t_low + 1 / dir.y;
					cell_t.y = Mathf.Max(t_low, t_high);
					delta_t.y = Mathf.Abs(1 / dir.y);
				}
			}
			public Vector2 Next(out GridCoord containing_cell) {
				// Returns the cell being left and the border point reached; t is in units of dir,
				// so a unit dir makes t a distance.
				containing_cell = next_cell;
				float t;
				// On a tie (corner crossing), x steps first and y follows on the next call at the
				// same t.
				if(cell_t.x <= cell_t.y) {
					next_cell.x += x_step;
					t = cell_t.x;
					cell_t.x += delta_t.x;
				} else {
					next_cell.y += y_step;
					t = cell_t.y;
					cell_t.y += delta_t.y;
				}
				return pt + dir * t;
			}
		}
	}
}
