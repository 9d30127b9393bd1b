/*
 * Base for simulations that call PeriodicUpdate once every update_every_nth_frame fixed steps. It
 * passes a batch index that cycles through update_every_nth_obj batches, so one full pass takes
 * UpdatePeriodFrames steps.
 */
using UnityEngine;

namespace LANDAREL {
	// An updating serial (unclocked!) tree-driven simulation
	public abstract class PeriodicSimulation : MonoBehaviour {
		[HideInInspector]
		public int frame_count;
		public int update_every_nth_frame = 1;
		public int update_every_nth_obj = 1;
		protected int update_count;
		public virtual void Start() {
		}
		public virtual void OnEnable() {
		}
		public float update_frequency {
			// For example, 2 frames, 4 batches and 0.1 s steps give 1.25 full passes per second.
			get { return 1.0f / update_every_nth_frame / update_every_nth_obj / Time.fixedDeltaTime; }
		}
		public int UpdatePeriodFrames {
			get { return update_every_nth_frame * update_every_nth_obj; }
		}
		protected virtual void FixedUpdate() {
			frame_count = (frame_count + 1) % update_every_nth_frame;
			if(frame_count == 0) {
				PeriodicUpdate(update_count, update_every_nth_obj);
				update_count = (update_count + 1) % update_every_nth_obj;
			}
		}
		protected abstract void PeriodicUpdate(int update_nth_batch, int num_batches);
	}
}
