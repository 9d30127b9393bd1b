/*
 * Need task that sends a hungry worker to the nearest accessible player food store, takes food
 * from it, and then spends time eating while hunger drains. FindBestUtilScore picks origin and
 * scores it, and Start moves the worker and reserves one removal from the pile. Work turns that
 * reservation into an actual removal on arrival and counts down eat_time. CleanUp releases any
 * reservation still held. removals_reserved is kept positive while the stockpile calls take
 * negative amounts, so the sign flips at each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LANDAREL {
	[Serializable]
	public class EatTask: Task {
		public Stockpile origin;
		private Worker worker;
		private CreatureMovement mover;
		/// <summary>
		/// Units held for removal from origin; negated when passed to Reserve, ClearReserve and
		/// Add.
		/// </summary>
		public int removals_reserved;
		
		private float eat_time;
		
		public EatTask(Worker worker) : base(worker) {
			this.worker = worker;
			this.mover = worker.mover;
		}
		
		public override string GetError() {
			if (this.origin == null) {
				return string.Empty;
			} else {
				// origin has gone away (probably food stored in plant - eaten by creature already)
				if (!this.origin) {
					return string.Empty;
				}
				
				// Before eating starts, the task fails once the pile can't supply food: either
				// uncommitted stock plus this task's own reservation is at or below zero, or count
				// is zero. Once eat_time is positive, the stock no longer matters.
				if (this.eat_time <= 0 && (origin.uncommitted_count + this.removals_reserved <= 0 || origin.count <= 0)) {
					return string.Empty;
				}
			}
			
			return null;
		}
				
		protected override bool Start () {
			bool started = mover.SetDestination(new StockpileRef(origin));
			
			if (started) {		
				(worker.mover as FlightMovement).should_attach = true;
				// Reserve is asked for -1 and its result negated, so a return of -1 stores 1; a
				// zero result fails the start.
				removals_reserved = -origin.Reserve(-1, this);	
				if (removals_reserved == 0) {
					return false;
				}
			}
			
			return started;
		}
		
	    public override float FindBestUtilScore(float max_distance) {
	        base.FindBestUtilScore(max_distance);
			
			float sec_per_food = worker.seconds_per_food;
			// With less hunger than one food unit covers, the task is unavailable.
			if (worker.hunger_seconds < sec_per_food) {
				state = Task.TaskState.UNSET;
				return -1;
			}
			
			// only food available in "store" type stockpiles
			this.origin = null;
			// temp_sources is one static buffer shared by every EatTask, cleared before each
			// search.
			temp_sources.Clear();
			StockpileDB.CopyByTypeInto(temp_sources, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.FOOD);
			StockpileDB.FilterStockpiles(temp_sources, pile => { 
				return pile.uncommitted_count > 0 && pile.count > 0 && 
					CreaturePath.IsAccessible(pile.gameObject); 
			} );
						
			Vector3 pos = worker.transform.position;
			origin = StockpileDB.GetNearestStockpile(temp_sources, pos, max_distance);
					
			if (IsValid) {				
				float actual_dist = Vector2.Distance(this.origin.transform.position, pos);		
				float actual_travel_time = actual_dist / worker.Speed;			
				// E.g. a distance of 6 at speed 2 adds 3 seconds of travel to BASE_NEED_SCORE plus
				// the time left before starving.
				return BASE_NEED_SCORE + actual_travel_time + worker.SecondsTillStarve;
			} else {
				state = Task.TaskState.UNSET;
				return -1;
			}
	    }
			
		public override string description { get { return "Eating"; } }
		public override string task_category  { get { return "need"; }}	

		protected override void Finish ()
		{
			// the actual subtraction from the stockpile happens when we move to it
			// examining the stockpile later will give the new (subtracted) count
		}
	
		public override void CleanUp () {
			base.CleanUp();
			if ((bool) origin) {
				origin.ClearReserve(-removals_reserved, this);
			}
			removals_reserved = 0;
			mover.Detach();
			
			worker.CurrentBuilding = null;
			worker.SetSpeech(null);
			origin = null;
		}
		
		protected override void Work (float worker_seconds)
		{
			// reduce hunger - but how fast you eat depends on the food value!			
			if (this.eat_time > 0) {
				this.eat_time -= worker_seconds;
				
				// Hunger falls by seconds_per_food over worker.eat_time seconds; e.g. 30 over 5
				// drains 6 hunger seconds per second worked.
				float hunger_rate = worker.seconds_per_food / worker.eat_time;				
				worker.hunger_seconds -= worker_seconds * hunger_rate;
	
				if (this.eat_time <= 0) {
					state = TaskState.COMPLETE;
				} 
			} else if (mover.AtDestination) {
				// The reservation is cleared and the same amount removed with Add. The negated
				// result is the number of units actually taken, and each unit gives
				// worker.eat_time seconds of eating.
				origin.ClearReserve(-removals_reserved, this);
				int added = -origin.Add(-removals_reserved, this);
				removals_reserved = 0;
				eat_time = added * worker.eat_time;
				// If nothing was taken, the task is interrupted instead of eating.
				if (added==0) {
					Interrupt();
				} else {
					worker.CurrentBuilding = origin.GetComponent<Building>();
					worker.SetSpeech(worker.eat_speech);			
	
				}
			}
			
			
		}
		
		private static List<Stockpile> temp_sources = new List<Stockpile>(200);
	}
}
