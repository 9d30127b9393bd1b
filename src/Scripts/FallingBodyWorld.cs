using UnityEngine;
using System.Collections.Generic;

namespace LANDAREL {
	// A list of all actively sliding bodies, so that SoilGrid's FixedUpdate can run them in order
	// (for predictable stacking behavior)
	public class FallingBodyWorld {
		/// <summary>
		/// Sorts by ascending world y, so the lowest body moves first and bodies above it move
		/// against its already-updated position.
		/// </summary>
		static System.Comparison<FallingBody> body_sorter = (FallingBody body_a, FallingBody body_b) => {
			return body_a.transform.position.y.CompareTo(body_b.transform.position.y);
		};
		List<FallingBody> bodies = new List<FallingBody>(1024);
		public FallingBodyWorld() {
		}
		public void Register(FallingBody body) {
			bodies.Add(body);
		}
		public void Deregister(FallingBody body) {
			bodies.Remove(body);
		}
		public void OnDestroy() {
			// When the entire scene gets shut down, manually destroy all our asplosion fragments
			// so that their gameobjects don't cause the Saveables count to behave incorrectly.
			for (int i = bodies.Count - 1; i >= 0; i--) {
				// Walks backwards so entries can drop out of the list during destruction without
				// skipping the next body.
				Object.DestroyImmediate(bodies[i].gameObject);
			}
		}
		public void FixedUpdate(float dt) {
			bodies.Sort(body_sorter);
			for (int i = 0; i < bodies.Count; i++) {
				bodies[i].Move(dt);
			}
		}
		public void Clonesplosion(Vector2 pos, GameObject prefab, string name_prefix, int num, System.Action<int, GameObject> obj_init_fn, float fan_center_rads, float fan_spread_rads, float speed, float start_offset) {
			for (int i = 0; i < num; i++) {
				// Splits the spread evenly across num fragments. For num 20 and spread π/2, each
				// fragment gets about 0.0785 rad. With num 0 the loop never runs, so nothing
				// divides by zero.
				float angle_per = fan_spread_rads / num;
				// For a non-negative hash this gives a speed factor from 1 to about 2.29, varied
				// by index.
				float random_speed = Util.ShittyHash(i) % 10 / 7.0f + 1;
				// Centers indices on zero. For num 20, i 0 gives -9.5 and i 19 gives 9.5, so the
				// fan is symmetric about fan_center_rads.
				float i_centered = i - (num-1)/2f;
				float rads = i_centered * angle_per + fan_center_rads;
				Vector2 debris_velocity = Util.RadsToUnit(rads) * speed * random_speed;
				// Spawns each fragment start_offset seconds of travel along its own velocity, so
				// fragments do not start stacked on pos.
				GameObject go = Object.Instantiate(prefab, pos + debris_velocity * start_offset, Quaternion.identity) as GameObject;
				SaveRoot.Instance.AddSaveable(go, name_prefix);
				// The prefab must carry a FallingBody component.
				go.GetComponent<FallingBody>().velocity = debris_velocity;
				obj_init_fn(i, go);
			}
		}
	}
}
