using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Poly2Tri;

namespace LANDAREL {
/// Simple utility functions and math helpers.
public static class Util {

	/// <summary>
	/// Four-digit approximations of the square root of 2 and half of it.
	/// </summary>
	public readonly static float ROOT2 = 1.4142f;
	public readonly static float HALFROOT2 = 0.7071060f;

	/// Utility coercion functions

	public static Vector3 ToVec3(Vector2 vec2) {
		return new Vector3(vec2.x, vec2.y, 0);
	}

	public static Vector2 ToVec2(this Vector3 vec3) {
		return new Vector2(vec3.x, vec3.y);
	}

	/// <summary>
	/// Gives a unit vector in the XY plane with z = 0. For example, 90 degrees gives about (0, 1,
	/// 0).
	/// </summary>
	public static Vector3 DegreesToUnit (float degrees) {
		float rads = degrees * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(rads), Mathf.Sin(rads));
	}

	public static Vector3 RadsToUnit (float rads) {
		return new Vector3(Mathf.Cos(rads), Mathf.Sin(rads));
	}

	/// The maximum amount of time we should see unscaled by. (If we get too big a timestep potentially objects will fall through physics surfaces).
	public static float unscaledDeltaTime {
		get {
			// A long frame is capped, so a 2 s hitch with maximumDeltaTime 0.3333 yields 0.3333.
			return Mathf.Clamp(Time.unscaledDeltaTime, 0, Time.maximumDeltaTime);
		}
	}

	/// Vector of pt relative to line_origin(shortest distance (point will lie smack bang on the line).
	/// line_dir should be normalised.
	public static float GetDistanceFromLine(Vector3 pt, Vector3 line_origin, Vector3 line_dir) {
		// The distance is the length of the part of diff perpendicular to line_dir. With pt
		// (0,2,0), origin (0,0,0) and dir (1,0,0) it is 2. A non-unit line_dir scales the
		// projection and skews the result.
		Vector3 diff = line_origin - pt;
		Vector3 proj = Vector3.Dot(diff, line_dir) * line_dir;
		return (diff - proj).magnitude;
	}

	/// Set XY of a gameobject's transform while preserving Z.
	public static void SetXY(this Transform tf, Vector2 xy) {
		float z = tf.position.z;
		tf.position = new Vector3(xy.x, xy.y, z);
	}

	/// Move XY position of a gameobject's transform.
	/// The third component of the parameter completely ignored.
	public static void MoveXY (Transform tf, Vector3 xyz) {
		var pos = tf.position;
		pos.x += xyz.x;
		pos.y += xyz.y;
		tf.position = pos;
	}


	/// PROFILING, LOGGING, ASSERTON
	/* Code inside here will not be built unless you build from the Unity editor.
	   This makes it useful for ensuring no speed impact to final code from debug helpers. */


	/// An object used to remap arbitrary log channel strings to an enable/disable flag in a nice way
	/// (So you can put more complex C# state here like timings, counters, accumulated sums etc. if you want).
	/// We don't need it now so it's a pointless wrapper.
	public class LogChannel {
		public bool enabled;
		public LogChannel(bool enabled) { this.enabled = enabled; }
		/// <summary>
		/// Lets a LogChannel stand directly in a condition such as if (!channel_enabled[name]).
		/// </summary>
		public static implicit operator bool (LogChannel ch) {
			return ch.enabled;
		}
		public void Toggle() {
			this.enabled = !this.enabled;
		}
	}

	/// Remap a channel name string to our logchannel object which stores the enabled state
	public static Dictionary<string, LogChannel> channel_enabled = new Dictionary<string, LogChannel> {
		{ "ui", new LogChannel(false) },
		{ "ui.visradius", new LogChannel(false) },
		{ "ui.hoverspam", new LogChannel(false) },
		{ "ui.modalpopup", new LogChannel(false) },
		{ "physics", new LogChannel(false) },
		{ "cam", new LogChannel(false) },
		{ "player.pop", new LogChannel(false) },
		{ "tree.death", new LogChannel(false) },
		{ "tree.collide", new LogChannel(true) },
		{ "tree.strain", new LogChannel(false) },
		{ "tree.resources", new LogChannel(false) },
		{ "tree.growth", new LogChannel(false) },
		{ "tree.gfx", new LogChannel(false) },
		{ "tree.logspray", new LogChannel(false) },
		{ "tree.sleep", new LogChannel(false) },
		{ "ai.nav", new LogChannel(false) },
		{ "ai.task", new LogChannel(false) },
		{ "ai.taskspam", new LogChannel(false) },
		{ "ai.neutral", new LogChannel(false) },
		{ "ai.pilespam", new LogChannel(false) },
		{ "grid.collide", new LogChannel(false) },
		{ "grid.dig", new LogChannel(false) },
		{ "grid.rayiter", new LogChannel(false) },
		{ "building.death", new LogChannel(false) },
		{ "firework.angle", new LogChannel(false) },
		{ "serial.construct", new LogChannel(false) },
		{ "serial.properties", new LogChannel(false) },
		{ "serial.filename", new LogChannel(true) },
		{ "weather.changes", new LogChannel(true) },
		{ "line2d.world", new LogChannel(false) },
		{ "line2d.isect", new LogChannel(false) },
		{ "abtest", new LogChannel(false) },
	};

	/// Only outputs info if the channel with that name is enabled
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Log(string channel, object msg) {
		// The dictionary indexer throws for a channel name that is not registered above. Outside
		// editor builds the whole call, including its argument expressions, is compiled away.
		if (!channel_enabled[channel]) return;
		Debug.Log(msg);
	}

	/// Only outputs info if the channel with that name is enabled
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Log(string channel, string format, params System.Object[] args) {
		// Same as above, and formatting is skipped when the channel is off.
		if (!channel_enabled[channel]) return;
		Debug.Log(String.Format(format, args));
	}

	/// Calls Debug.Assert() if a condition was false
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Assert(bool condition, object error) {
		if (condition == false) {
			Debug.LogError(error);
			Debug.DebugBreak();
		}
	}

	/// RANDOM UTILITY FUNCTIONS
	public delegate float Func1D(float xx);

	public static T RandChoose<T>(List<T> items) {
		// The int overload of Random.Range excludes its maximum, so every index can be picked. An
		// empty list throws.
		return items[UnityEngine.Random.Range(0, items.Count)];
	}

	public static T RandChoose<T>(T[] items) {
		return items[UnityEngine.Random.Range(0, items.Length)];
	}

	public static int RandSign() {
		// Range(0, 2) returns 0 or 1, which maps to -1 or +1.
		int sign = 2 * UnityEngine.Random.Range(0, 2) - 1;
		return sign;
	}
	
        /// Choose from among items a possible one based on a number in the range [-1..1] (e.g. for noise functions) 
	public static T NormalisedChoose<T>(T[] items, float param) {
		// Remap NormalisedNoise to index of items
		int idx = Mathf.FloorToInt(param * (items.Length));
		// With 3 items, param 0.5 gives index 1 and param 1 clamps to 2. Every negative param
		// clamps to index 0. An empty array clamps to -1 and throws.
		idx = Mathf.Clamp(idx, 0, items.Length - 1);
		return items[idx];
	}



	/// CONVERSION FUNCTIONS
	public static Color VecToCol(Vector3 vec) {
		return new Color(vec.x, vec.y, vec.z);
	}

	public static Vector3 ColToVec(Color col) {
		return new Vector3(col.r, col.g, col.b);
	}

    // Are colours exactly equal (rounding errors are bad in UI)
    public static bool ColorsEqual(Color32 aa, Color32 bb) {
            return (aa.r  == bb.r && aa.g == bb.g && aa.b == bb.b && aa.a == bb.a);
    }




	/// VECTOR MATH

	/// Find a vector perpendicular to the left of another such that vec, Perp(vec)
	/// forms a right-handed set of axes
	public static Vector2 Perp(Vector2 vec) {
		// Rotates 90 degrees counter-clockwise, so (1,0) becomes (0,1).
		return new Vector2(-vec.y, vec.x);
	}

	/// Turn children off or on en masse (child.SetActive())
	public static void SetChildrenActive(GameObject parent, bool active) {
		var tf = parent.transform;
		for (int ii = 0, nn = tf.childCount; ii < nn; ++ii) {
			var child = tf.GetChild(ii);
			child.gameObject.SetActive(active);
		}
	}



	/// DEBUG DRAWING

	/// Draw a line on the screen using window space pixel coordinates
	/// Useful for initial positioning of on screen rects etc.
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawLinePx(Vector3 from_px, Vector3 to_px, Color col) {
		float zz = 0;
		var from = Camera.main.ScreenToWorldPoint(from_px);
		var to = Camera.main.ScreenToWorldPoint(to_px);
		// ScreenToWorldPoint reads the input z as distance from the camera; the result is then
		// flattened to z = 0.
		from.z = zz;
		to.z = zz;
		Debug.DrawLine(from, to, col);
	}

	/// Draw a "+" symbol at a world position.
	/// Size is the distance to horiz/vert tips of the +
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawCross(string debug_channel, Vector3 pos, Color col, float size=0.5f, float duration=0.0f) {
		// Both segments run corner to corner, first (-s,-s) to (+s,+s) and then with y flipped, so
		// the mark is diagonal.
		Vector3 dv = new Vector3(size, size);
		Debug.DrawLine(pos - dv, pos + dv, col, duration);
		dv.y = -dv.y;
		Debug.DrawLine(pos - dv, pos + dv, col, duration);
	}

	/// Draw a "+" symbol at a world position.
	/// Size is the distance to horiz/vert tips of the +
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void GizmosDrawCross(Vector3 pos, float size=0.5f) {
		Vector3 dv = new Vector3(size, size);
		Gizmos.DrawLine(pos - dv, pos + dv);
		dv.y = -dv.y;
		Gizmos.DrawLine(pos - dv, pos + dv);
	}

	/// Draw a line on the screen using window space pixel coordinates
	/// Useful for initial positioning of on screen rects etc.
	/// World space version
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void GizmosDrawArrow(Vector3 from, Vector3 to) {
		Gizmos.DrawLine(from, to);

		// Line is from -> to
		Vector3 line = to - from;
		float scale_factor = 0.3f;
		Vector3 normal = Vector3.Cross(line, Vector3.forward) * scale_factor;
		Gizmos.DrawLine(to, to - line * scale_factor - normal);
		Gizmos.DrawLine(to, to - line * scale_factor + normal);
	}

	/// Draw a filled rect gizmo using two corner points in world space
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void GizmosDrawBox(Vector3 vmin, Vector3 vmax) {
		// DrawCube takes a centre and a full size, so the two corners are converted to that form.
		Vector3 centre = (vmin + vmax) * 0.5f;
		Vector3 dims = vmax - vmin;
		Gizmos.DrawCube(centre, dims);
	}

	/// Draw a circle at a world position with a specified radius
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawCircle(string debug_channel, Vector3 world_pos, float radius, Color col, int sides=24, float duration=0.0f) {
		if (!channel_enabled[debug_channel]) return;

		int segment_count = sides;
		// Starting prev at the last vertex makes the first segment close the loop. With 24 sides
		// each step is 15 degrees.
		int prev = segment_count - 1;
		for (int curr = 0; curr < segment_count; curr++) {
			float prev_theta = ((float)prev / segment_count) * Mathf.PI * 2.0f;
			float curr_theta = ((float)curr / segment_count) * Mathf.PI * 2.0f;
			Vector3 prev_pos = world_pos + new Vector3(Mathf.Cos(prev_theta) * radius, Mathf.Sin(prev_theta) * radius, world_pos.z);
			Vector3 curr_pos = world_pos + new Vector3(Mathf.Cos(curr_theta) * radius, Mathf.Sin(curr_theta) * radius, world_pos.z);
			prev = curr;
			Debug.DrawLine(prev_pos, curr_pos, col, duration);
		}
	}

	/// Draw a rectangle with two corners on the world's XY plane at a world Z coord (specified in args).
	/// (Yeah it's kinda awkward).
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawBox(string debug_channel, Vector3 min, Vector3 max, Color col, float duration=0.0f) {
		if (!channel_enabled[debug_channel]) return;
		Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(max.x, min.y), col, duration);
		Debug.DrawLine(new Vector3(max.x, min.y), new Vector3(max.x, max.y), col, duration);
		Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(min.x, max.y), col, duration);
		Debug.DrawLine(new Vector3(min.x, max.y), new Vector3(min.x, min.y), col, duration);
	}

	/// Placeholder for drawing a gridcoord; currently draws nothing.
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawGridCoord(string debug_channel, GridCoord gc, float scale, Color col, float duration=0.0f) {
	}

	/// Draw a line in the world (debug channel, vec3->vec3, vec4)
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawLine(string debug_channel, Vector3 from, Vector3 to, Color col, float duration=0.0f) {
		if (!channel_enabled[debug_channel]) return;
		Debug.DrawLine(from, to, col, duration);
	}

	/// Draw a line in the world (debug channel, vec3->vec3, vec4) that has an arrowhead at the target end
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawArrow(string debug_channel, Vector3 from, Vector3 to, Color col, float duration=0.0f) {
		if (!channel_enabled[debug_channel]) return;
		Debug.DrawLine(from, to, col, duration);

		// Line is from -> to
		Vector3 line = to - from;
		float scale_factor = 0.3f;
		Vector3 normal = Vector3.Cross(line, Vector3.forward) * scale_factor;
		Debug.DrawLine(to, to - line * scale_factor - normal, col, duration);
		Debug.DrawLine(to, to - line * scale_factor + normal, col, duration);
	}

	/// Transforms the coordinates from an object's local space to world space.
	/// Drawing is currently disabled.
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DebugDrawArrowLocal(string debug_channel, GameObject obj, Vector3 from, Vector3 to, Color col) {
		from = obj.transform.TransformPoint(from);
		to = obj.transform.TransformPoint(to);
	}

	/// Walks the contacts from a Unity collision message; drawing is currently disabled.
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void DrawCollision(string channel, Collision2D collision, Color col, float scale, float duration=0.0f) {
		for (int ii = 0; ii < collision.contacts.Length; ii++) {
			ContactPoint2D point = collision.contacts[ii];
		}
	}

	/// Debug draws an arbitrary function R -> R.
	/// I'd forgotten how fucking labor intensive writing a proper one was with Debug.DrawLine,
	/// so having this was invaluable and massively sped up the development of the Faerie AI.
	/// 
	/// For real debugging use a proper 2D graph component like a LineRenderer.
	public static void GraphFunction(float min, float max, float incr, float axis_mark, Func1D fn) {

		// Hacky: just assume the graph appears within a 10x10 unit world space square
		float scale = (max - min) / 10.0f;

		// scale is (max - min) / 10, so the range fits a 10-unit square. With min 0 and max 50, x
		// = 25 is drawn at 5.
		Debug.DrawLine(Vector3.zero, Vector3.right * 10, Color.blue);
		Debug.DrawLine(Vector3.zero, Vector3.up * 10, Color.blue);

		// Draw the major axis markers
		for (float xx = 0; xx < max; xx += axis_mark) {
			Vector3 xlabel = new Vector3(xx / scale, 0);
			Debug.DrawLine(xlabel, xlabel + (Vector3.up * 0.3f), Color.blue);
		}
		// The y markers also stop at max, the x bound.
		for (float yy = 0; yy < max; yy += axis_mark) {
			Vector3 ylabel = new Vector3(0, yy / scale);
			Debug.DrawLine(ylabel, ylabel + (Vector3.right * 0.3f), Color.blue);
		}

		// Draw the function itself
		for (float xx = min; xx < max; xx += incr) {
			Vector3 point1 = new Vector3(xx / scale, fn(xx) / scale);
			Vector3 point2 = new Vector3((xx + 1.0f) / scale, fn(xx + 1.0f) / scale);
			Debug.DrawLine(point1, point2, Color.green);
		}
	}

	/// From upstream.  Useful convenience function.
	public delegate void GameObjectFn(GameObject obj);

	/// Walk an object and all of its children and "do something"
	public static void Recursively(GameObject obj, GameObjectFn fn) {
		// Do Upon Me!
		fn(obj);

		// Do Upon My Children!
		for (int ii = 0; ii < obj.transform.childCount; ii++) {
			// Visits depth-first with the parent before its children. Recursion depth equals
			// hierarchy depth.
			Recursively(obj.transform.GetChild(ii).gameObject, fn);
		}
	}

	/// Returns null for an empty string, otherwise the string itself
	public static string EmptyToNull(string st) {
		// A null string passes through unchanged.
		if (st != null && st.Length == 0) return null;
		return st;
	}

	/// Cheap integer hash with a poor distribution
	public static int ShittyHash(int ii) {
		// For non-negative input the sum lies between 0 and 46. C# % keeps the dividend's sign, so
		// negative input gives a negative result.
		return ii % 3 + ii % 7 + ii % 11 + ii % 13 + ii % 17;
	}

	/// Simple multiplicative string hash (null hashes like the empty string)
	public static uint HashString(string str) {
		// (hash << 5) + hash is hash * 33. uint arithmetic wraps modulo 2^32 here rather than
		// throwing.
		uint hash = 5407;
		if (str != null) {
			for (int ii = 0; ii < str.Length; ii++) {
				char ch = str[ii];
				hash = ((hash << 5) + hash) ^ ch;
			}
		}
		// Equals hash * 39916802 with wraparound. Null and the empty string both skip the loop and
		// hash alike.
		return hash + hash * 39916801u;
	}

} // class Util
} // namespace LANDAREL
