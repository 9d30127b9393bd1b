/*
 * Grazing for a hopping creature: the task is always valid, always scores 0.1 and never marks
 * itself complete. Start hands the creature's state machine to its HopMovement, and each Work tick
 * either waits out a linger countdown or issues a single hop direction. Near the surface the
 * creature mostly sits still and only hops up when blocked; lower down it keeps hopping upward.
 */
using UnityEngine;
using LANDAREL;

namespace LANDAREL {
	[System.Serializable]
	public class IdleBunnyTask : Task {
		public IdleBunnyTask(Creature cc) : base(cc) {
		}
		
		public override string GetError() {
			return null;
		}
		
		public override string description {
			get {
				return "Grazing";
			}
		}

		public override string task_category {
			get {
				return "idle";
			}
		}
		
		public override float FindBestUtilScore(float max_distance) {
			state = TaskState.SET;
			return 0.1f; // Idle task is just better than go off the side of the level
		}
		
		HopMovement hopper;
		StateMachine move_state;
		Intervalf underground_to_surface = new Intervalf(-35, 0);
		const float max_linger_time = 5;
		float linger_seconds_left = 0;
		Vector3 last_jump_origin;

		protected override bool Start() {
			hopper = creature.GetComponent<HopMovement>();
			move_state = creature.GetComponent<StateMachine>();
			move_state.SetState(hopper);
			last_jump_origin = creature.transform.position;
			return true;
		}

		protected override void Finish() {
		}

		public override void CleanUp() {
			base.CleanUp();
		}

		/// <summary>
		/// Where the current height falls in the interval from -35 to 0, as reported by Proportion.
		/// </summary>
		float SurfaceFactor {
			get {
				return underground_to_surface.Proportion(creature.transform.position.y);
			}
		}

		float ActualJumpDistance {
			get {
				return (creature.transform.position - last_jump_origin).magnitude;
			}
		}
		
		protected override void Work(float worker_seconds) {
			if (linger_seconds_left > 0) {
				linger_seconds_left -= worker_seconds;
				hopper.DirectMove(Vector2.zero);
				return;
			}
			int x = Util.RandSign();
			int y = 0;

			if (SurfaceFactor > 0.7f && !hopper.hitting_ceiling) {
				// A hop that covered less than 1 unit from the last jump origin counts as blocked,
				// the same as touching a wall.
				if (hopper.hitting_wall || ActualJumpDistance < 1) {
					y = 1;
				}
				// Lingering grows with closeness to the surface; e.g. a factor of 0.8 gives 4
				// seconds of standing still.
				linger_seconds_left = SurfaceFactor * max_linger_time;
			} else {
				if (!hopper.hitting_ceiling) {
					y = 1;
				}
				linger_seconds_left = 0;
			}
			
			if (x != 0 || y != 0)
				last_jump_origin = creature.transform.position;
			
			Vector2 dir = new Vector2(x, y);

			CreatureMovement move = move_state.GetCurrentState() as CreatureMovement;
			move.DirectMove(dir);
		}
	}
}
