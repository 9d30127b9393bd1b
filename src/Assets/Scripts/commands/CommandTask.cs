/*
 * Worker task that finds the nearest free seat on a player command of a given name, flies the
 * worker there and feeds worker time into the command until it is complete. FindBestUtilScore
 * picks and scores the command, and Start claims a seat by assigning the worker. Work plays the
 * command's animation and calls command.Work once the mover arrives. CleanUp restores idle,
 * detaches and unassigns the worker. The command field is shared across these calls, so
 * FindBestUtilScore must run first.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LANDAREL {
	public class CommandTask: Task {
		public Worker worker;
		private string command_name;
		private float priority;
		
		public CommandTask(Worker worker, string command_name, float priority) : base(worker) {
			this.worker = worker;
			this.command_name = command_name;
			this.priority = priority;
		}
		
		protected override bool Start () {			
			// The seat index is the number of seats already taken; e.g. 3 seats with 1 available
			// gives seat 2.
			int seat_i = command.num_worker_seats - command.avail_worker_seats;
			bool started = worker.mover.SetDestination(GetSeatLocal(command.location, seat_i, command.num_worker_seats));
			if (started) {
				(worker.mover as FlightMovement).should_attach = true;	
				command.Assign(worker);
			}
			return started;
		}
		
		protected override void Finish () {
			
		}
		
		public override bool CanInterrupt { get { return true; } }
		
		public override void CleanUp() {
			base.CleanUp();
			worker.animator.anim = worker.idle_anim;
			worker.mover.Detach();
			
			if (command != null) {
				command.Unassign(worker);
				command = null;
			}
		}
		
		public override string GetError() {
			if (this.command == null) {
				// An empty string rather than null marks the task invalid when no command was
				// found.
				return string.Empty;
			} else {
				return null;
			}
		}
	
		public override string description    { get { return command.TaskDescription; } }
		public override string task_category   { get { return "work"; } }
		
	    public override float FindBestUtilScore(float max_distance) {
	        base.FindBestUtilScore(max_distance);
			
			command = worker.Owner.FindNearestCommandSeat(worker.transform.position, command_name, max_distance);
			
			if (command!=null) {
				// Score is speed times distance over priority; e.g. speed 2, distance 10 and
				// priority 4 give 5. The -1 return means none was found.
				return worker.Speed * Vector2.Distance(worker.transform.position, command.transform.position) / priority;
			} else {
				state = Task.TaskState.UNSET;
				return -1f;
			}
	    }		
		
		protected override void Work (float worker_seconds)
		{
			if (command.IsComplete()) {
				state = TaskState.COMPLETE;
			} else {
				if (worker.mover.AtDestination) {			
					// The animation switches only once, and the x scale is flipped to the sign of
					// the horizontal offset so the worker faces the command.
					if (worker.animator.anim != command.work_anim) {
						float dx = Mathf.Sign (command.transform.position.x - worker.transform.position.x);
						worker.animator.transform.localScale = new Vector3 (dx, 1, 1);
						worker.animator.anim = command.work_anim;
						worker.animator.Reset ();
					}					
				
					command.Work(worker_seconds);

					// Re-checked after working so completion is reported in the same tick.
					if (command.IsComplete()) {
						state = TaskState.COMPLETE;
					}
				}
			}
		}
	}
}
