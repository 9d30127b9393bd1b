/*
 * Keeps every collider in a handle-keyed dictionary and indexes it with a uniform spatial grid,
 * where each cell lists the handles of colliders whose bounds touch it. Dynamic colliders take
 * handles below 2^30 from GetHandle, while solid grid cells get 2^30 plus their row-major index,
 * so the two ranges never meet. Queries (raycasts, nearest-point searches and axis-by-axis box
 * sweeps) look only at the cells their region covers and filter colliders by mask. The stored
 * bounds decide which cells hold a collider, so changes go through Modify, which removes the
 * collider with its old bounds before adding it with the new ones.
 */
using System.Collections.Generic;
using UnityEngine;
using LANDAREL;
using GridCoord = LANDAREL.GridCoord;
using Cells = System.Collections.Generic.Dictionary<LANDAREL.GridCoord, System.Collections.Generic.List<int>>;

namespace Line2D
{
	public class ColliderWorld
	{
		const int DEFAULT_CELL_CAPACITY = 8;
		const int MAX_DYNAMIC_HANDLES = 1073741824; // 2^30, half your signed int range
		int next_handle = 0;
		Dictionary<int, Collider> all;
		/// <summary>
		/// Spatial index from each grid cell to the handles of colliders overlapping it; Resize
		/// rebuilds it.
		/// </summary>
		Cells by_cell = null;

		public int grid_width;
		public int grid_height;
		Vector2 grid_origin;
		GridRect bounds;

		/// <summary>
		/// World size of one grid cell.
		/// </summary>
		float grid_size = 0.5f;

		bool can_resize = true;

		public ColliderWorld(Vector2 grid_origin, int grid_width, int grid_height, float cell_size)
		{
			all = new Dictionary<int, Collider>(grid_width*grid_height);
			next_handle = 0;
			Resize(grid_origin, grid_width, grid_height, cell_size);
		}

		public void Resize(Vector2 grid_origin, int grid_width, int grid_height, float cell_size)
		{
			grid_size = cell_size;
			
			this.grid_width = grid_width;
			this.grid_height = grid_height;
			this.grid_origin = grid_origin;
			bounds = new GridRect(GridCoord.ZERO, new GridCoord(grid_width, grid_height));
			
			by_cell = new Cells(grid_width * grid_height);

			// Dynamic objects use fresh handles from the enumerator
			// Cell-based objects use handles after the dynamic object stuff
			for (int ii=0; ii<MAX_DYNAMIC_HANDLES; ++ii)
			{
				Collider dyn;
				// Re-adds dynamic colliders with consecutive handles from 0, stopping at the first
				// handle not in use.
				if (all.TryGetValue(ii, out dyn)) { Add(dyn); } else { break; }
			}
		}

		public int GetHandle() {
			int toret = next_handle;
			// Advances past handles still in use and wraps at 2^30, so cell handles are never
			// handed out.
			next_handle = (next_handle + 1) % MAX_DYNAMIC_HANDLES;
			while (all.ContainsKey(next_handle)) {
				next_handle = (next_handle + 1) % MAX_DYNAMIC_HANDLES;
			}
			return toret;
		}

		bool InBounds(GridCoord gc) { return bounds.Contains(gc); }

		#region conversion between worldspaces
		Vector2 ToGrid(Vector2 worldspace) {
			worldspace -= grid_origin;
			// World to grid units: with origin (0,0) and cell size 0.5, world (1.2,0.3) becomes
			// (2.4,0.6).
			worldspace /= grid_size;
			return worldspace;
		}
		GridCoord ToGridCoord(Vector2 worldspace) {
			var v2 = ToGrid(worldspace);
			// Truncating gives cell (2,0) in that example; negative values truncate toward zero.
			return new GridCoord((int)v2.x, (int)v2.y);
		}
		Vector2 FromGrid(Vector2 grid_space) {
			grid_space *= grid_size;
			return grid_space + grid_origin;
		}
		Vector2 FromGrid(GridCoord gc) {
			return FromGrid(new Vector2(gc.x, gc.y));
		}
		#endregion

		int CellHandle(GridCoord gc) {
			// With width 100, cell (3,2) gets handle 203 + 2^30.
			return gc.y * grid_width + gc.x + MAX_DYNAMIC_HANDLES;
		}

		public GridRect OverlapsCells(AABB2 box) {
			var gr = new GridRect(ToGridCoord(box.min), ToGridCoord(box.max));
			gr.MakeSizePositive();
			gr = gr.Inclusive();
			gr.min = bounds.Clamp(gr.min); // clamp to within grid bounds
			gr.max = bounds.Clamp(gr.max);
			return gr;
		}
		GridRect OverlapsCells(Collider cc) {
			var box = new AABB2(cc.v1, cc.v2);
			return OverlapsCells(box);
		}

		GridRect OverlapsCells(Vector2 center, float radius) {
			var bmax = ToGrid(center);
			radius /= grid_size;
			// Floor and ceiling of the circle's grid-space extent: center (1,1), radius 0.5 and
			// cell size 0.5 give x and y from 1 to 3.
			var gr = new GridRect(new Intervali(Mathf.FloorToInt(bmax.x - radius), Mathf.CeilToInt(bmax.x + radius)),
			                      new Intervali(Mathf.FloorToInt(bmax.y - radius), Mathf.CeilToInt(bmax.y + radius)));
			gr.min = bounds.Clamp(gr.min);
			gr.max = bounds.Clamp(gr.max);
			return gr;
		}

		public void Add(Collider cc) 
		{
			// Overwrites any collider already stored under this handle, then lists the handle in
			// every overlapped cell, creating cell lists as needed.
			all[cc.handle] = cc;

			GridRect rect = OverlapsCells(cc);
			for (var yy = rect.min.y; yy < rect.max.y; ++yy) {
				for (var xx = rect.min.x; xx < rect.max.x; ++xx) {
					var gc = new GridCoord(xx,yy);
					List<int> handles = null;
					if (by_cell.TryGetValue(gc, out handles)) {
						handles.Add(cc.handle);
					} else {
						by_cell[gc] = new List<int>(DEFAULT_CELL_CAPACITY);
						by_cell[gc].Add(cc.handle);
					}
				}
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for a handle that is not in the world.
		/// </summary>
		public Collider Get(int handle) 
		{
			return all[handle];
		}

		public void Remove(int handle) 
		{
			// The cells come from the stored bounds, which is why a moved collider must be removed
			// before its stored copy changes.
			GridRect rect = OverlapsCells(all[handle]);
			for (var yy = rect.min.y; yy < rect.max.y; ++yy) {
				for (var xx = rect.min.x; xx < rect.max.x; ++xx) {
					var gc = new GridCoord(xx,yy);
					List<int> handles = null;
					if (by_cell.TryGetValue(gc, out handles)) {
						handles.Remove(handle);
					}
				}
			}
			all.Remove(handle);
			can_resize = false;
		}

		public void Modify(Collider cc)
		{
			// Remove uses the old stored bounds and Add the new ones, so the cell lists follow the
			// move.
			Remove(cc.handle);
			Add(cc);
		}

		public void SetCellCollision(GridCoord gc, int mask) 
		{
			Collider cc;
			int handle = CellHandle(gc);
			if (all.TryGetValue(handle, out cc)) {
				// A zero mask deletes the cell collider; its cell list exists here, because the
				// creating branch below adds it.
				if (mask == 0) {
					all.Remove(handle);
					var list = by_cell[gc];
					if (list != null) { list.Remove(handle); }
				} else if (cc.collision_mask != mask) {
					cc.collision_mask = mask;
					all[handle] = cc;
				} // otherwise do nothing because nothing has changed.
			} else if (mask != 0) {
				// A new cell collider is a box covering exactly cell gc, and it is indexed only in
				// that cell's list.
				cc = new Collider() {
					handle = CellHandle(gc),
					ctype = Collider.ColliderType.BOX,
					collision_mask = mask,
					v1 = FromGrid(gc),
					v2 = FromGrid(gc + GridCoord.ONE),
				};
				all[handle] = cc;
				List<int> list;
				if (!by_cell.TryGetValue(gc, out list)) { 
					list = new List<int>(DEFAULT_CELL_CAPACITY);
					by_cell[gc] = list;
				}
				list.Add(handle);
			}
		}

		// a bit inefficient... these should really live in a buffer somewhere
		// or get generated with a mesh
		public void DrawGridGizmos()
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube((bounds.center) * grid_size,  bounds.size.ToVector2() * grid_size);
			
			Gizmos.color = Color.black;
			for (int yy = 0; yy < grid_height; ++yy) {
				for (int xx = 0; xx < grid_width; ++xx) {
					Collider cc;
					if (all.TryGetValue(CellHandle(new GridCoord(xx,yy)), out cc)) {
						if (cc.collision_mask == 0) {
							cc.OnDrawGizmosSelected(Color.white);
						} else {
							cc.OnDrawGizmosSelected(Color.grey);
						}
					}
				}
			}
		}

		// Return closest intersection over all enabled colliders
		public bool Raycast(Vector2 pt, Vector2 dir, int mask, float max_dist, out Vector2 hit_pt, out Collider hit_obj)
		{
			Vector2 cur_pt = ToGrid(pt);

			// The step budget is Util.ROOT2 times max_dist, measured in cells.
			int max_cells = Mathf.CeilToInt(Util.ROOT2 * max_dist / grid_size);
			var iter = new PlaneGeometry.RayCellIterator(cur_pt, dir);
			hit_obj = new Collider();
			hit_pt = Vector2.zero;
			bool past_edge = false;
			for (int ii = 0; ii < max_cells; ++ii) 
			{
				GridCoord gc;
				var next_pt = iter.Next(out gc);
				// Cells outside the grid are skipped until the ray first enters it; leaving the
				// grid afterward ends the search with no hit.
				if (!InBounds(gc)) {
					if (past_edge) { return false; }
					else { cur_pt = next_pt; continue; }
				}
				past_edge = true;
				// Each cell's segment goes back to world space, and the first cell with any hit
				// returns, so hits in nearer cells win.
				if (RaycastCell(FromGrid(cur_pt), FromGrid(next_pt), gc, mask, out hit_pt, out hit_obj)) 
				{
					return true;
				}
				cur_pt = next_pt;
			}
			return false;
		}

		bool RaycastCell(Vector2 pt1, Vector2 pt2, GridCoord gc, int mask, out Vector2 hit_pt, out Collider hit_obj)
		{
			hit_pt = Vector2.zero;
			hit_obj = new Collider();
			List<int> handles = null;
			if (!by_cell.TryGetValue(gc, out handles)) { return false; }
			
			// too_far limits the segment parameter: a hit counts from parameter 0 up to just below
			// 2, measured along pt1 to pt2.
			const float too_far = 2f;
			float min_hit = too_far;
			for (int ii = 0; ii < handles.Count; ++ii) {
				var cc = all[handles[ii]];
				if ((cc.collision_mask & mask) == 0) continue; // skip masked objects
				float? isect;
				switch(cc.ctype) {
				case Collider.ColliderType.BOX:
					isect = PlaneGeometry.LineBoxIsect(pt1,pt2,new AABB2(cc.v1, cc.v2));
					break;
				case Collider.ColliderType.LINE:
					isect = PlaneGeometry.LineLineIsect(pt1, pt2, cc.v1, cc.v2);
					break;
				default: 
					isect = null;
					break;
				}
				if (isect.HasValue && isect.Value >= 0 && isect.Value < min_hit) {
					min_hit = isect.Value;
					hit_obj = cc; // closest col
				}
			}
			if (min_hit < too_far) {
				// A parameter of 0.5 would put the hit midway between pt1 and pt2.
				hit_pt = pt1 + (pt2-pt1) * min_hit;
				return true;
			}
			return false;
		}

		public bool ClosestTo(Vector2 pt, int mask, float max_radius, out Vector2 closest_pt, out Collider closest)
		{
			GridRect rect = OverlapsCells(pt, max_radius);
			// Starting at max_radius means only points strictly nearer than it count, and the
			// result is true only if one was found.
			float min_dist = max_radius;
			closest = new Collider();
			closest_pt = Vector2.zero;
			
			for (int yy = rect.min.y; yy < rect.max.y; ++yy) {
				for (int xx = rect.min.x; xx < rect.max.x; ++xx) {
					var gc = new GridCoord(xx,yy);
					if (!by_cell.ContainsKey(gc)) continue;
					Vector2 new_pt;
					Collider? cc_maybe;
					// A collider spanning several cells is checked once per cell, and the distance
					// test keeps just the nearest.
					if (ClosestPtToInList(pt, mask, by_cell[gc], out new_pt, out cc_maybe)) {
						float dist = Vector2.Distance(pt, new_pt);
						if (dist < min_dist) {
							min_dist = dist; closest_pt = new_pt; closest = cc_maybe.Value;
						}
					}
				}
			}
			
			return min_dist < max_radius;
		}
		
		// Finds closest_pt that is closest to pt among the listed colliders
		// returns true if such a point exists
		bool ClosestPtToInList(Vector2 pt, int mask, List<int> handles, out Vector2 closest_pt, out Collider? closest)
		{
			closest = null;
			float min_dist = float.PositiveInfinity;
			closest_pt = Vector2.zero;

			for (int ii=0; ii < handles.Count; ++ii) {
				var cc = all[handles[ii]];
				if ((cc.collision_mask & mask) == 0) continue; // skip masked objects
				Vector2 tmp;
				switch(cc.ctype) {
				case Collider.ColliderType.BOX:
					tmp = PlaneGeometry.ClosestPtOnBox(pt, new AABB2(cc.v1, cc.v2));
					break;
				case Collider.ColliderType.LINE:
					tmp = PlaneGeometry.ClosestPtOnLine(pt, cc.v1, cc.v2);
					break;
				default:
					tmp = Vector2.zero;
					break;
				}
				
				float dist = Vector2.Distance(pt, tmp);
				if (dist < min_dist) { min_dist = dist; closest_pt = tmp; closest = cc; }
			}
			
			// Nearest point among colliders passing the mask, or null when none pass.
			return closest != null;
		}

		bool AxialBoxcastAgainstList(int axis, Collider cc, float dist, int listen_mask, List<int> handles, int ignore_handle, out float actual_dist, out Collider? contact)
		{
			contact = null;
			actual_dist = dist;

			AABB2 box = new AABB2(cc.v1, cc.v2);
			// abs_dist holds Mathf.Sign(dist), 1 or -1; multiplying by it turns each comparison
			// into a distance along the direction of travel.
			float abs_dist = Mathf.Sign(dist);
			const float EPSILON = -1e-3f;  // Choose a negative epsilon because the normal component counts against movement
								  // Negative epsilon ensures we don't get confused if a collider
						          // moving in -x hits things exactly for -row and +row
			for (int ii=0; ii < handles.Count; ++ii) {
				// Skip the origin box (parent)
				if (ignore_handle == handles[ii]) continue;
				
				var col = all[handles[ii]];
				if ((col.collision_mask & listen_mask) == 0) { continue; } // skip masked objects
				
				// boxthing is the travel allowed against this box, as AxialBoxcastVsBox returns
				// it; LINE colliders are skipped, and other types keep the full dist.
				float boxthing = dist;
				switch(col.ctype) {
				case Collider.ColliderType.BOX:
					boxthing = PlaneGeometry.AxialBoxcastVsBox(axis, box, dist, new AABB2(col.v1, col.v2));
					break;
				case Collider.ColliderType.LINE:
					continue; 
				default:
					break;
				}
				
				float diff = boxthing * abs_dist;
				// Accepts travel shorter than the best so far and no more than 0.001 backward:
				// dist -2 and boxthing -0.5 give diff 0.5, which is under 2, so travel becomes
				// -0.5.
				if (diff > EPSILON && diff < actual_dist * abs_dist)
				{
					actual_dist = boxthing;
					contact = col;
				}
			}
			
			// True only when some collider shortened the travel.
			return actual_dist * abs_dist < dist * abs_dist;
		}

		bool AxialBoxcast(int axis, Collider box, float dist, int listen_mask, out float actual_dist, out Collider? contact)
		{
			actual_dist = dist;
			contact = null;
			int ignore_handle = box.handle;
			
			// No travel on this axis means no contact.
			if (dist == 0) { return false; }
			Vector2 offset = dist * (axis == Constants.XA ? Vector2.right : Vector2.up);
			AABB2 full = new AABB2(box.v1, box.v2);
			// The swept box covers the start box and everything it passes over, so the searched
			// cells include the whole path.
			if (dist > 0) { full.max += offset; }
			else { full.min += offset; }
			float sign =  Mathf.Sign(dist);
			
			GridRect rect = OverlapsCells(full);
			for (int yy = rect.min.y; yy < rect.max.y; ++yy) {
				for (int xx = rect.min.x; xx < rect.max.x; ++xx) {
					var gc = new GridCoord(xx,yy);
					if (!by_cell.ContainsKey(gc)) continue;
					float new_dist;
					Collider? cc_maybe;
					// Passing the shortest travel found so far means each later cell can only
					// shorten it further.
					if (AxialBoxcastAgainstList(axis, box, actual_dist, listen_mask, by_cell[gc], ignore_handle, out new_dist, out cc_maybe)) {
						if (new_dist * sign < actual_dist * sign) { 
							actual_dist = new_dist; contact = cc_maybe; 
						}
					}
				}
			}
			
			return contact != null;
		}

		public Collider SlidingBoxcast(Collider cc, Vector2 dist, int listen_mask, out Collider? contact_x, out Collider? contact_y)
		{
			contact_x = contact_y = null;
			
			float new_x, new_y;
			// X is swept first, and y is swept from the x-shifted box, so y is tested from where
			// the x sweep stopped.
			AxialBoxcast(Constants.XA, cc, dist.x, listen_mask, out new_x, out contact_x);
			cc.v1 += new Vector2(new_x, 0);
			cc.v2 += new Vector2(new_x, 0);
			AxialBoxcast(Constants.YA, cc, dist.y, listen_mask, out new_y, out contact_y);
			
			cc.v1 += new Vector2(0, new_y);
			cc.v2 += new Vector2(0, new_y);

			// Each contact then pushes the box out of any overlap that ProjectOutBoxOverlap
			// reports, the x contact before the y contact.
			if (contact_x != null) { 
				var project = PlaneGeometry.ProjectOutBoxOverlap(new AABB2(cc.v1, cc.v2), 
				                                                 new AABB2(contact_x.Value.v1, contact_x.Value.v2));
				cc.v1 += project; 
				cc.v2 += project; 
			}
			if (contact_y != null) { 
				var project = PlaneGeometry.ProjectOutBoxOverlap(new AABB2(cc.v1, cc.v2), 
				                                                 new AABB2(contact_y.Value.v1, contact_y.Value.v2));
				cc.v1 += project; 
				cc.v2 += project; 
			}
			
			return cc;
		}

		public void SlideMove(int handle, Vector2 dist, int listen_mask, out Vector2 moved, out Collider? contact_x, out Collider? contact_y)
		{
			Collider old = all[handle];
			Collider cc = SlidingBoxcast(old, dist, listen_mask, out contact_x, out contact_y);
			// moved is the shift of the v1 corner, which equals the whole box's shift because both
			// corners move together.
			moved = cc.v1 - old.v1;
			// Writes the moved box into the world, so later Get calls see the new position.
			Modify(cc);
		}
	}
}
