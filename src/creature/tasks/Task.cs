using UnityEngine;
using System;

namespace LANDAREL {
	[System.Serializable]
	public abstract class Task {
		public Creature 	creature;
		public PlayerCommand command;
		protected static readonly float BASE_NEED_SCORE = -10000.0f;

		public const string ERROR_SILENT = ""; // When we don't want any error messsage, but also shouldn't do the task
		public const string ERROR_NONE  = null; // No error, the task can be done

		protected enum TaskState {
			UNSET,
			SET,
			WORKING,
			COMPLETE
		}

		// If in work mode
		protected TaskState state;
		protected string error_msg;
		public abstract string description { get; }
		public abstract string task_category { get; }

		protected abstract bool Start();
		protected abstract void Work(float worker_seconds); 
		protected abstract void Finish();

		public Task (Creature creature) {
			this.creature = creature;
		}
	
		public bool IsValid {
			get {
				// Only null is valid; the silent "" still blocks the task.
				return GetError() == null;
			}
		}
		
		public virtual string GetError() {
			return error_msg;
		}
		
		public virtual float FindBestUtilScore(float max_score) { 
			state = TaskState.SET;
			return float.MaxValue;
		}
		
		public virtual bool Update(float worker_seconds) {
			// Initialize the state machine as needed
			switch (state) {
			case TaskState.UNSET:
				break;
			case TaskState.SET:
				bool init_success = Start();
				if (init_success) {
					state = TaskState.WORKING;
				} else {
					// A failed Start returns true like completion, but state stays SET.
					return true;
				}
				break;
			case TaskState.WORKING:
				Work(worker_seconds);
				break;
			case TaskState.COMPLETE:
				break;
			}
			
			// Finish runs on every Update call while the state is COMPLETE.
			if (state == TaskState.COMPLETE)
				Finish();

			return (state == TaskState.COMPLETE);
		}

		public virtual bool CanInterrupt {
			get {
				return false;
			}
		}
		
		public virtual void Interrupt() {
			CleanUp();
		}

		public virtual void CleanUp() {
			state = TaskState.UNSET;
		}


		// Use this to assign "seats" locally. Doesn't guarantee that it's in the right order though that
		// would be nice for hauling jobs?
		protected virtual LocationRef GetSeatLocal (LocationRef loc, int nth, int num_total) {
			LocationRef offset = loc.Clone ();
			float DIST = 0.4f;
			for (int i = 0; i < GridLocationRef.NEIGHBOURS.Length; i++) {
				// Neighbours are tried from index nth, wrapping around; the first empty one wins,
				// otherwise the location itself is returned.
				int idx = (nth + i) % GridLocationRef.NEIGHBOURS.Length;
				GridCoord dir = GridLocationRef.NEIGHBOURS [idx];
				Vector3 off_pos = loc.world_pos + dir * DIST;
				if (SoilGrid.Instance.IsEmpty (off_pos, true)) {
					offset.local_pos += dir * DIST;
					return offset;
				}
			}
			return offset;
		}
	}
}
