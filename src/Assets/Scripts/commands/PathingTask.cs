using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


namespace LANDAREL {
	/// <summary>
	/// Follows one pathfinding result waypoint by waypoint for a creature.
	/// </summary>
	public class CreaturePath {
		private SoilGrid grid;
		private Seeker seeker;
		private Transform owner_tf;
		private float attach_distance;
		private float error_distance;
		public Pathfinding.Path path;
		
		private int path_waypoint_idx;
		
		private const int INACCESSIBLE_POLL_SECONDS = 10;
				
		public CreaturePath(GameObject owner, float attach_distance, float error_distance) {
			grid = SoilGrid.Instance;
			owner_tf = owner.transform;
			this.attach_distance = attach_distance;
			this.error_distance = error_distance;
			this.seeker = owner.GetComponent<Seeker>();
		}
		
		public void Clear() {
			path = null;
		}
		
		public bool WaypointsRemain {
			get {
				return path != null && path_waypoint_idx < path.vectorPath.Count;
			}
		}
		
		public bool IsLastWaypoint {
			get {
				return path!=null && path_waypoint_idx + 1 == path.vectorPath.Count;
			}
		}
		
		/// <summary>
		/// Valid only while WaypointsRemain. After a new path the index is -1, so AdvanceWaypoint
		/// must run first.
		/// </summary>
		public Vector3 Waypoint {
			get {
				return path.vectorPath[path_waypoint_idx];
			}
		}
		
		public float WaypointDistance {
			get {
				// Measured in 2D; z is ignored.
				return Vector2.Distance(this.Waypoint, owner_tf.position);
			}
		}
			
		public bool AtWaypoint {
			get {
				return this.WaypointDistance < this.attach_distance;
			}
		}
		
		public bool AdvanceWaypoint () {
			if (path != null) {
				path_waypoint_idx ++;
					
				return path_waypoint_idx < path.vectorPath.Count;
			} else {
				return false;
			}

		}
		
		private Pathfinding.Path CurrentPath {
			get {
				return path;
			}
			set {
				// Releases the claim on the old path before replacing it, and restarts the index
				// at -1.
				if (path != null) {
					path.Release(this);
				}
				
				path_waypoint_idx = -1;
				path = value;
			}
		}
		
		/// <summary>
		/// The polygon helper works in the XZ plane, so 2D points are moved there and back.
		/// </summary>
		Vector3 ToXZ(Vector3 xy) {
			return new Vector3(xy.x, 0, xy.y);
		}
		
		Vector3 ToXY(Vector3 xz) {
			return new Vector3(xz.x, xz.z, 0);
		}
			
		private bool IsBeeline(Vector3 orig, Vector3 dest) {		
			float grid_top = grid.bounds.max.y;
				
			// The _is_up flags are true when a point lies below the top of the soil grid. Two
			// points at or above it always get a straight line.
			bool orig_is_up = orig.y < grid_top ;
			bool dest_is_up = dest.y < grid_top ;
			
			if (!orig_is_up && !dest_is_up) {
				return true;
			}
				
			// Puts the lower point first.
			if (orig.y > dest.y) { // make orig up
				Vector3 swap = orig;
				orig = dest;
				dest = swap;
			}
			
			// the length of the ground - use simple straight-line movement
			Vector3 ground_right = grid.bounds.max;
			Vector3 ground_left = ground_right;
			ground_left.x = grid.bounds.min.x;
			
			bool intercepted = false;
			// When the segment crosses the grid's top edge, only the part up to the crossing is
			// checked by raycast.
			Vector3 intercept = ToXY(Pathfinding.Polygon.SegmentIntersectionPoint(ToXZ(orig), ToXZ(dest), ToXZ(ground_left), ToXZ(ground_right), out intercepted));
			
			// interesting that i have to invoke this manually
			Pathfinding.RaycastModifier raycaster = this.seeker.GetComponent<Pathfinding.RaycastModifier>();
			return raycaster.ValidateLine(null, null, orig, intercepted ? intercept : dest);				
		}
	
		private void BeforePathing(Pathfinding.Path path) {
			// we need to dig down when starting at soil level
			// we need to go up when going to a soil-level destination
			float grid_top = grid.bounds.max.y;
				
			Pathfinding.ABPath abp = path as Pathfinding.ABPath;
			
			// A start at or above the grid top keeps its exact point. A start below it snaps to
			// the nearest node.
			if (abp.originalStartPoint.y >= grid_top) {
				this.seeker.startEndModifier.exactStartPoint = Pathfinding.StartEndModifier.Exactness.Original;
			} else {
				this.seeker.startEndModifier.exactStartPoint = Pathfinding.StartEndModifier.Exactness.ClosestOnNode;
			}
				
			if (abp.originalEndPoint.y >= grid_top) {
				this.seeker.startEndModifier.exactEndPoint = Pathfinding.StartEndModifier.Exactness.Original;
			} else {
				// if the path is to an underground item, end distance is the distance to the nearest path node.
				// if we then fail to touch the item resulting in a distance too far from the to the destination, then
				// the object that owns the item will be marked for inaccessibility, and hence deleted.
				// if we found a valid path (distance small enough), then we move onto the item and spend time working.
				// if we can't get there (distance too big, no valid path), we revert to idle.
				this.seeker.startEndModifier.exactEndPoint = Pathfinding.StartEndModifier.Exactness.ClosestOnNode;
			}
			
		}
			
		// set up a path to the destination and track it until it arrives
		//	returns: whether we found a path
		public bool FindPath(GameObject dest_obj, Vector3 world_dest) {						
			Vector3 start_pos = seeker.transform.position;
			// z is zeroed so the straight-line path and the search both stay in the 2D plane.
			start_pos.z = 0;
			world_dest.z = 0;
				
			Pathfinding.Path new_path;
			
			if (IsBeeline(start_pos, world_dest)) {				
				// A straight line is a hand-built two-point path, claimed with no search.
				new_path = Pathfinding.ABPath.Construct(start_pos, world_dest);
				new_path.Claim(this);
				
				new_path.vectorPath = new List<Vector3>();
				new_path.vectorPath.Add(start_pos);
				new_path.vectorPath.Add(world_dest);
				this.CurrentPath = new_path;
				return true;
			} else {			
				new_path = seeker.StartPath(start_pos, world_dest);
				this.BeforePathing(new_path);
							
				// Blocks until the search is done, so FindPath returns a finished result.
				AstarPath.WaitForPath(new_path);				
			}
			
			// Claimed before the error check so each Release below balances a claim.
			new_path.Claim(this);
			
			if (new_path.error) {
				new_path.Release(this);
				return false;
			}
			
			// For underground ends, a last point farther than error_distance from the destination
			// marks it inaccessible.
			if (this.seeker.startEndModifier.exactEndPoint != Pathfinding.StartEndModifier.Exactness.Original) { // if path is underground ie. exact end not given, check distance to actual dest
				Vector3 last_path_point = new_path.vectorPath[new_path.vectorPath.Count - 1];
				
				// detect distant end points
				if (Vector3.Distance(world_dest, last_path_point) > error_distance) {
					// destination was unreachable,
					new_path.Release(this);
					MarkAccessible(dest_obj, false);
					return false;
				}
			}
			

			this.CurrentPath = new_path;
			
			return true;
		}
		
		/// <summary>
		/// The first match wins, in this order: Building, PlayerCommand, Stockpile.
		/// </summary>
		private static LANDAREL.PathAccessible GetPathAccessible(GameObject obj) {
			var building = obj.GetComponent<Building>();			
			if (building!=null) {
				return building;
			}
		
			var command = obj.GetComponent<PlayerCommand>();
			if (command!=null) {
				return command;
			}
			
			var stockpile = obj.GetComponent<Stockpile>();
			if (stockpile!=null) {
				return stockpile;
			}
			
			return null;
			
		}
		
		private static void MarkAccessible(GameObject obj, bool ok) {
			PathAccessible result = GetPathAccessible(obj);
			if (result==null) {
				return;
			}
			
			if (ok) {
				// -1000 lies far in the past, so the object counts as accessible at once.
				result.LastPathFailFrame = -1000;
			} else {
				result.LastPathFailFrame = InGame.Instance.PhysicsFrameCount;
			}	
		}
		
		public static bool IsAccessible(PathAccessible pathable) {
			// Inaccessible for 200 physics frames after a failure, e.g. a fail at frame 500 clears
			// after frame 700.
			return (InGame.Instance.PhysicsFrameCount - pathable.LastPathFailFrame > 200);
		}
		
		public static bool IsAccessible(GameObject obj) {			
			PathAccessible pathable = GetPathAccessible(obj);
			// Objects with none of the three components always count as accessible.
			return pathable == null || IsAccessible(pathable);
		}
	}
}
