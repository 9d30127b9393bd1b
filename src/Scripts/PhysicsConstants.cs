/*
 * Holds shared gravity vectors and the CollisionMask flags, one bit per kind, plus combined values
 * that OR two kinds together.
 */
using UnityEngine;

namespace LANDAREL {
	public static class PhysicsConstants {
		public static Vector2 gravity = new Vector2(0, -90);
		public static Vector2 plant_gravity = new Vector2(0, -30);
		// Keep in synch with OverrideProjectConstants
		[System.Flags]
		public enum CollisionMask {
			NONE = 0,
			STEM = 1,
			GROUND = 1 << 1,
			FOLIAGE = 1 << 2,
			CHAR = 1 << 3,
			BUILDING = 1 << 4,
			FALLING = 1 << 5,

			STEM_GROUND = STEM | GROUND,
			FOLIAGE_GROUND =FOLIAGE | GROUND,
			FALLING_GROUND = FALLING | GROUND,
		}
	}
}
