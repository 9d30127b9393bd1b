using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
	// Making & deleting rooms is managed with a collapsed grid
	[AddComponentMenu ("LandaRel/Commands/Room Command")]
	public class RoomCommand : MonoBehaviour {
		public SoilGrid grid;
		public GridRect	rect;

		// Use this for initialization
		void Start () {		
		}
		
		// Update is called once per frame
		void Update () {
	
		}
		
		public string GetError() {
			if (GetDiggingRequired(grid, rect) == -1) {
				return "Obstructed";
			}
			
			return null;
		}

		public void ClearSpaceImmediate() {
			for (int j = rect.min.y; j < rect.max.y; j++) {
				for (int i = rect.min.x; i < rect.max.x; i++) {
					// Compute whether we are digging a room-outline square
					bool is_outline_square = i == rect.min.x || i == rect.max.x-1 ||
						                        j == rect.min.y || j == rect.max.y-1;
					
					if (is_outline_square)
						grid.Wall(new GridCoord(i,j));
					else
						grid.MakeRoomCell(new GridCoord(i,j));
				}
			}		
		}

		/// <summary>
		/// Returns -1 outside the grid or on undiggable cells, 0 for open background that is not a
		/// room cell, and otherwise the cell's byte value as its dig count.
		/// </summary>
		public static int GetDigCountToRoom(SoilGrid grid, GridCoord coord) {
			if (!grid.grid.Contains(coord))
				return -1;

			byte celltype = grid.grid[coord];
			if (grid.grid_cell_type[celltype].col == SoilGrid.CollisionType.BG && celltype != (byte)SoilGrid.GridCell.ROOM) {	// hit bg also means hit wooden shell
				return 0;
			}
			// hit wall, we don't want to dig in places we can't dig
			if (!grid.IsDiggable(coord))
				return -1;
			return grid.grid[coord];
		}
		
		// Returns how much digging required to make a spot a room interior or wall
		public static int GetDigCountToWall(SoilGrid grid, GridCoord coord) {
			if (!grid.grid.Contains(coord))
				return -1;

			byte celltype = grid.grid[coord];
			// An existing wall costs nothing on the outline.
			if (celltype == (byte)SoilGrid.GridCell.WALL) {
				return 0;
			}
			
			return GetDigCountToRoom(grid, coord);
		}

		
		
		// Returns the required digging to carve this out, or -1 if there's no room or there's unremovable material in the way
		// This does NOT check if has a roof above it.
		public static int GetDiggingRequired(SoilGrid grid, GridRect rect) {
			// Normalized so min never exceeds max and the loops below run.
			rect.MakeSizePositive();	
			int digCost = 0;
			for (int j= rect.min.y; j < rect.max.y; j ++) {
				for (int i = rect.min.x; i < rect.max.x; i++) {
					// Compute whether we are digging a room-outline square
					bool is_outline_square = i == rect.min.x || i == rect.max.x-1 ||
						                        j == rect.min.y || j == rect.max.y-1;
					
					GridCoord coord = new GridCoord(i,j);
					// Don't be in places we can't dig (e.g. obstructions or areas where you can't dig out soil
					int added_dig_required = is_outline_square ? GetDigCountToWall(grid, coord) : GetDigCountToRoom(grid, coord);
					// A single blocked cell makes the whole rect unusable.
					if (added_dig_required == -1) {
						return  -1;
					} 
					digCost += added_dig_required;
				}

			}
			
			return digCost;
		}
	}
}
