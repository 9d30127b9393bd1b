/*
 * Carries one load of a resource from a source stockpile to a destination stockpile.
 * FindBestUtilScore picks the nearest usable origin, then the nearest usable destination from that
 * origin within the leftover distance, and scores the trip. Task.Update then calls Start, which
 * paths to the origin and reserves units at both piles, and calls Work each tick, which picks up
 * on arrival, paths on and puts in. The reservations are released as each leg ends or in CleanUp,
 * and GetError keeps rechecking both piles with them counted back in.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LANDAREL {
	[System.Serializable]
	public class HaulTask : Task {
		Worker worker;
		private Stockpile.PileType src_pile_type;
		private Stockpile.PileType dest_pile_type;
		Stockpile.Resource res;

		public Stockpile origin;
		public Stockpile destination;

		CreatureMovement mover;

		/// <summary>
		/// False on the way to the origin; set only once a pickup got units and the path to the
		/// destination was accepted, and GetError and Work branch on it.
		/// </summary>
		bool carrying = false;

		/// <summary>
		/// Units this task holds at the destination (adds) and origin (removals); removals are
		/// stored positive though reserved with a negative count, so every release negates them
		/// again.
		/// </summary>
		[HideInInspector]
		public int adds_reserved = 0, removals_reserved = 0;

		// Hauling will only move more than this, to prevent back-and-forth trips
		int src_min_haul;
		const int dest_min_haul = 1;

		float priority;

		/// <summary>
		/// Scratch lists shared by all HaulTask instances and cleared at the start of each search,
		/// so scoring does not allocate.
		/// </summary>
		static List<Stockpile> temp_sources = new List<Stockpile>(200);
		static List<Stockpile> temp_dests = new List<Stockpile>(100);

		public HaulTask (Worker worker, Stockpile.PileType src_pile_type, Stockpile.PileType dest_pile_type, Stockpile.Resource res,
		                 int src_min_haul=1, float priority=1) : base(worker) {
			this.worker = worker;
			this.src_pile_type = src_pile_type;
			this.dest_pile_type = dest_pile_type;
			this.res = res;
			this.src_min_haul = src_min_haul;
			this.priority = priority;
			mover = worker.mover;
		}

		public override string GetError() {
			// if it's gather and player cant...
			if (!worker.Owner.can_gather_resource[(int)res] && src_pile_type == Stockpile.PileType.SOURCE)
				return "";

			// We may have a lingering destination at the moment
			if (!carrying && origin == null)
				return "";
			else if (destination == null)
				return "";

			// If we are loading, this is the relevant stockpile, otherwise we are carrying and we want this
			Stockpile loading = carrying ? destination : origin;

			// Something has disappeared, very bad!
			if (!loading.gameObject)
				return "";

			// This task's own reservations are added back because they already count against
			// UnreservedSpace and uncommitted_count; e.g. 0 unreserved plus 3 held here still
			// passes a minimum of 1.
			if (destination.UnreservedSpace + adds_reserved < dest_min_haul || destination.Space < dest_min_haul)
				return "";
			// Origin stock only matters before pickup; Work sets origin to null once it has picked
			// up.
			if (!carrying && (origin.uncommitted_count + removals_reserved < src_min_haul || origin.count < src_min_haul))
				return "";

			return base.GetError();
		}

		public override string description {
			get {
				switch (dest_pile_type) {
				case Stockpile.PileType.PLAYER_STORE:
				case Stockpile.PileType.SOURCE_STORE:
					return string.Format("Gathering {0}", Stockpile.resource_types[(int)res].plural);
				case Stockpile.PileType.WORK_SITE:
					return string.Format("Collecting {0} for building", Stockpile.resource_types[(int)res].plural);
				default:
					return "Weird hauling";
				}
			}
		}

		public override string task_category {
			get {
				return "work";
			}
		}

		/// <summary>
		/// Example: inventory size 5, destination unreserved space 3, src_min_haul 1 gives 3; with
		/// 0 space and src_min_haul 2 the Max runs last and gives 2; a PLAYER_STORE destination
		/// always takes the full 5.
		/// </summary>
		int MoveCount {
			get {
				int move_count = Worker.inventory_size_by_resource[(int)origin.resource_type];
				if (destination.pile_type != Stockpile.PileType.PLAYER_STORE) { 
					move_count = Mathf.Min(move_count, destination.UnreservedSpace);
					move_count = Mathf.Max(move_count, src_min_haul);
				}
				return move_count;
			}
		}

		protected override bool Start() {
			// A leftover load is dropped so PickUp starts from an empty inventory.
			if (worker.inventory.count > 0) {
				Debug.Log("Starting haul but already carrying");
				worker.Drop();
			}

			bool success = mover.SetDestination(GetSeatPos(origin));

			if (success) {
				(worker.mover as FlightMovement).should_attach = false;

				// The origin is reserved as a removal, and the destination then reserves exactly
				// the amount the origin call returned.
				removals_reserved = -origin.Reserve(-MoveCount, this);
				adds_reserved = destination.Reserve(removals_reserved, this);
			}



			// False makes Task.Update end the task without entering Work.
			return success;
		}

		private LocationRef GetSeatPos(Stockpile pile) {
			// The seat index is the number of committed units, so the start of the neighbour
			// search shifts as reservations change; e.g. count 10 and uncommitted 7 start at the
			// fourth neighbour.
			return GetSeatLocal(new StockpileRef(pile), Mathf.Abs(pile.count - pile.uncommitted_count), 8);
		}

		public override float FindBestUtilScore(float max_distance) {
			base.FindBestUtilScore(max_distance);

			origin = null;
			destination = null;
			temp_sources.Clear();
			temp_dests.Clear();

			StockpileDB.CopyByTypeInto(temp_sources, src_pile_type, res);
			StockpileDB.FilterStockpiles(temp_sources, 
			                             (Stockpile pile) => { return pile.uncommitted_count >= src_min_haul && pile.count >= src_min_haul; });
			StockpileDB.FilterStockpiles(temp_sources, 
			                             (Stockpile pile) => { return (worker.Owner.IsVisible(pile) && CreaturePath.IsAccessible(pile.gameObject)); });


			origin = StockpileDB.GetNearestStockpile(temp_sources, worker.transform.position, max_distance);		

			if(origin != null) {
				// The distance to the origin is taken off the budget, so the destination is
				// searched only within what is left.
				max_distance -= Vector3.Distance(worker.transform.position, origin.transform.position);

				StockpileDB.CopyByTypeInto(temp_dests, dest_pile_type, res);

				// Must have somewhere to put resource (type-wise, we assume we'll cart only one at a time)
				StockpileDB.FilterStockpiles(temp_dests,
				                             (Stockpile pile) => { return pile.gameObject && worker.Owner.IsVisible(pile) && pile.UnreservedSpace >= dest_min_haul && pile.Space >= dest_min_haul && CreaturePath.IsAccessible(pile.gameObject); });

				// Store destinations must belong to this worker's player; WORK_SITE destinations
				// are not owner-filtered here.
				if (dest_pile_type == Stockpile.PileType.PLAYER_STORE || dest_pile_type == Stockpile.PileType.SOURCE_STORE)
					StockpileDB.FilterStockpiles(temp_dests,
					                             (Stockpile pile) => { return pile.Owner == (Player)worker.owner; });

				destination = StockpileDB.GetNearestStockpile(temp_dests, origin.transform.position, max_distance);
			}
			if (IsValid) {
				Vector3 a = origin.transform.position;
				// Worker speed times the planar length of both legs, divided by priority; e.g.
				// speed 2, legs 3 and 5, priority 1 gives 16, priority 2 gives 8.
				return (worker.Speed * (Vector2.Distance(a, worker.transform.position) + Vector2.Distance(a, destination.transform.position)))/priority;
			} else {
				// Invalid pairs reset the state to UNSET and score -1.
				state = TaskState.UNSET;
				return -1;
			}
		}
		
		protected override void Finish() {

		}

		public override bool CanInterrupt {
			get {
				return true;
			}
		}

		public override void CleanUp() {
			base.CleanUp();

			if (origin)
				origin.ClearReserve(-removals_reserved, this);

			if (destination)
				destination.ClearReserve(adds_reserved, this);

			// Zeroing the counters keeps a second CleanUp from releasing the same reservations
			// twice.
			removals_reserved = 0;
			adds_reserved = 0;

			mover.Detach();
			(mover as FlightMovement).Stop();
			origin = null;
			destination = null;
			carrying = false;

			error_msg = null;

			if (worker.inventory.count > 0) {
				Debug.Log("Ending haul but haven't stored item");
				worker.Drop();
			}
		}
		
		protected override void Work(float worker_seconds) { 
			if (!carrying) {
				if (mover.AtDestination) {
					// Picking up invalidates removals_rserved
					origin.ClearReserve(-removals_reserved, this);
					removals_reserved = 0;

					// Requests at most what the destination can hold, counting this task's own add
					// reservation as free; e.g. Space 6, unreserved 2, adds_reserved 3 requests 5.
					int request_count = Mathf.Min(destination.Space, destination.UnreservedSpace + adds_reserved);
					int got = worker.PickUp(origin, request_count);	// Worker picks up the resource into its inventory

					// Clearing origin here is what makes GetError skip the origin checks after
					// pickup; if pathing then fails, carrying stays false and the task turns
					// invalid.
					origin = null;

					if (got > 0) {
						bool success = mover.SetDestination(GetSeatPos(destination));
						if (success)
							carrying = true;
						else {
							error_msg = "No path";
							worker.Drop();
						}
					} else {
						// Nothing was picked up, so the task ends through Interrupt and CleanUp.
						Interrupt();
					}
				}
			} else {
				if (mover.AtDestination) {
					// Put invalidates adds_reserved
					destination.ClearReserve(adds_reserved, this);
					worker.PutIn(destination);
					adds_reserved = 0;
					state = TaskState.COMPLETE;
				}
			}


		}
	}
}
