/*
 * Sends a tired worker to the nearest house, then keeps it asleep there for its sleep time.
 * Scoring only happens once the worker has been awake for half its maximum. Work first waits for
 * arrival, then counts sleep_time down while holding wake_seconds at zero. CleanUp takes the
 * worker back out of the building.
 */
using UnityEngine;
using LANDAREL;

namespace LANDAREL {
	[System.Serializable]
	public class SleepTask : Task {
		Worker worker;

		public Building building;

		CreatureMovement mover;
		float sleep_time;

		public SleepTask (Worker worker) : base(worker) {
			this.worker = worker;
			mover = worker.mover;
		}

		public override string GetError() {
			if (building == null)
				return "";

			if (!building)	// gone, very bad!
				return "";

			// An occupied house is refused unless the worker is already the one inside it.
			if (building != worker.CurrentBuilding && building.occupants > 0)
				return "";
			return null;
		}
		
		protected override bool Start() {
			(worker.mover as FlightMovement).should_attach = true;
			return mover.SetDestination(building.LocRef);
		}
		
		public override float FindBestUtilScore(float max_distance) {
			base.FindBestUtilScore(max_distance);

			// Example: with wake_max 100, a worker awake for 40 seconds is not sleepy yet and
			// scores float.MaxValue.
			if (worker.wake_seconds < worker.wake_max / 2) {
				state = TaskState.UNSET;
				return float.MaxValue;
			}


			Vector3 my_pos = worker.transform.position;

			building = worker.Owner.GetClosestHouse(my_pos, max_distance);
			if (IsValid) {
				float dist_score = Vector2.Distance(building.transform.position, my_pos) / worker.Speed;
				// Example: 10 units away at speed 2 gives 5; with 20 seconds till exhausted the
				// score is -10000 + 5 + 20 = -9975.
				return BASE_NEED_SCORE + dist_score + worker.SecondsTillExhausted;
			} else {
				state = TaskState.UNSET;
				return float.MaxValue;
			}
		}
		
		public override string description {
			get {
				return string.Format("Sleeping in {0}", building.UIName);
			}
		}

		public override string task_category {
			get {
				return "need";
			}
		}

		protected override void Finish() {
			
		}

		public override void CleanUp() {
			base.CleanUp();
			
			mover.Detach();
			worker.CurrentBuilding = null;
			worker.SetSpeech(null);
			building = null;
		}
		
		protected override void Work(float worker_seconds) { 

			if (sleep_time > 0) {
				sleep_time -= worker_seconds;
				// Pinning wake_seconds at zero each tick means the worker wakes fully rested.
				worker.wake_seconds = 0;
				if (sleep_time <= 0) {
					state = TaskState.COMPLETE;
				}
			} else {
				if (mover.AtDestination) {
					sleep_time = worker.sleep_time;
					// Setting CurrentBuilding here lets GetError accept the house even while it
					// counts this worker as an occupant.
					worker.CurrentBuilding = building;
					worker.SetSpeech(worker.sleep_speech);
				}					
			}
		}
	}
}
