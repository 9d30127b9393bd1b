/*
 * Grows a plant's roots as cells in the soil grid, one cell per step, until the grown count
 * reaches the plant's stem count plus one, capped at max_root_units. PeriodicUpdate acts only on
 * this instance's batch and calls SplitRoot to start a new branch, then Grow to extend the oldest
 * queued tip. Each GridNode tip picks its next cell from root neighbours above and growable cells
 * below. The grid and origin come from SetGround, and LoadFixup restores the grid after loading.
 */
using UnityEngine;
using System.Collections;
using ProtoBuf;
using System.Collections.Generic;

namespace LANDAREL {
[ProtoContract]
internal struct GridNode {
	[ProtoMember(1)]
	public GridCoord coord;

	public GridNode( GridCoord coord ) {
		this.coord = coord;
	}

	public bool CanGrow( SoilGrid grid ) {
		return GetNextGrowth( grid ).HasValue;
	}

	private bool IsRoot( SoilGrid grid, GridCoord cc ) {
		if ( !grid.grid.Contains( cc ) )
			return false;
		byte cell = grid.grid[cc];
		return cell == 8 || cell == 9;
    }

	/// <summary>
	/// Continues a line from a root above: a root above gives straight down, above-left gives
	/// down-right, above-right gives down-left. Otherwise it takes the first growable cell among
	/// down, down-right and down-left, or null if there is none.
	/// </summary>
	public GridCoord? GetNextGrowth( SoilGrid grid ) {
		GridCoord busy = new GridCoord( coord.x+1, coord.y-1 ); // bottom-right
		GridCoord busx = new GridCoord( coord.x-1, coord.y-1 ); // left-bottom
		GridCoord busa = new GridCoord( coord.x+1, coord.y+1 ); // top-right
		GridCoord busb = new GridCoord( coord.x-1, coord.y+1 ); // top-left
		GridCoord busc = new GridCoord( coord.x,   coord.y+1 ); // top-center
		GridCoord busd = new GridCoord( coord.x,   coord.y-1 ); // bottom-center

		bool amResponsibleForUpperRight = IsRoot(grid, busa);
		bool amResponsibleForUpperLeft  = IsRoot(grid, busb);
		bool amResponsibleForUpper      = IsRoot(grid, busc);
		bool buddyPDownEmpty            = !grid.RootCanGrow(busy);
		bool buddyNDownEmpty            = !grid.RootCanGrow(busx);
		bool buddyDownEmpty             = !grid.RootCanGrow(busd);

		if ( amResponsibleForUpper && !buddyDownEmpty )
			return busd;
		if ( amResponsibleForUpperLeft && !buddyPDownEmpty ) 
			return busy;
		if ( amResponsibleForUpperRight && !buddyNDownEmpty ) 
			return busx;

		if ( !buddyDownEmpty )
			return busd;

		if ( !buddyPDownEmpty )
			return busy;

		if ( !buddyNDownEmpty )
			return busx;

		return null;
	}
}

[AddComponentMenu("LandaRel/Plant/Grid Root")]
[ProtoContract( SkipConstructor = true )]
public class GridRoot : PeriodicSimulation, SaveableMonoBehaviour {
	[ProtoMember(3)]
	private int cells_grown;
	public SoilGrid grid;
	[ProtoMember(1)]
	private int num_splits = 1;// Serialise
	[ProtoMember(7)]
	public int split_every_n = 5;
	public int split_threshold_inc = 20;
	public int max_root_units = 300;
	[ProtoMember(2)]
	public float cells_required = 1f;
	[ProtoMember(4)]
	private GridCoord origin;
	// Used to divy up updates to the root system across frames
	private static int next_instance_batch = 0;
	private int instance_batch;
	[ProtoMember(5)]
	private byte root_cell_type;
	
	[ProtoMember(6)]
	private Queue<GridNode> growth_queue = new Queue<GridNode>(512);

	public int component_key {
		get {
			return -1;
		}
	}

	public override void Start() {
		base.Start();
		instance_batch = next_instance_batch;
		// Batches are handed out round robin, so with update_every_nth_obj of 4, instances get
		// batches 0, 1, 2, 3, 0 and so on.
		next_instance_batch = (next_instance_batch+1) % update_every_nth_obj;
	}

	[ProtoAfterDeserialization]
	private void LoadFixup() {
		grid = SoilGrid.GetInstance();
	}

    public void SetSpecies(PlantSpecies species) {
        root_cell_type = (byte)species.root_cell_type;
    }

	public void SetGround( SoilGrid grid ) {
		this.grid = grid;
		// Origin is half the grid's vertical scale below this object, and it is marked as root
		// only if that cell can hold one.
		origin = grid.WorldToGrid( transform.position + Vector3.down * 0.5f * grid.transform.localScale.y );
		if ( grid.RootCanGrow( origin ) )
			grid.grid[origin] = root_cell_type;
	}

	/// <summary>
	/// Places at most one cell and returns 1, requeuing the tip at its new cell so tips take turns.
	/// Tips that cannot grow, or whose next cell is outside the grid, are dropped, and it returns 0
	/// once the queue is empty.
	/// </summary>
	private int Grow() {
		int applied = 0;
		while ( growth_queue.Count > 0 ) {
            GridNode node = growth_queue.Peek();
            GridCoord? next_cell = node.GetNextGrowth( grid );
            if (next_cell.HasValue) {
                if (grid.grid.Contains(next_cell.Value)) {
                    growth_queue.Dequeue();
                    grid.grid[next_cell.Value] = root_cell_type;

                    growth_queue.Enqueue(new GridNode(next_cell.Value));
                    return 1;
                }
            }
            growth_queue.Dequeue();      
		}
		return applied;
	}

	private int SplitRoot() {
		++num_splits;
		int sn;
		// Sides alternate: num_splits 2, 3, 4, 5 give sn of -1, 1, -2, 2.
		if ( (num_splits % 2) == 0 )
			sn = - (num_splits/2);
		else
			sn = (num_splits-1) / 2;
		GridCoord created = new GridCoord( sn, - (Mathf.Abs( sn )+1) );
		created += origin;
		GridCoord org_check = created;
		// For sn 2 the new cell is origin plus (2,-3), and this check cell is origin plus (1,-1).
		// A branch only starts beside existing root of this type.
		org_check.x -= sn > 0 ? 1 : -1;
		org_check.y += 2;
		if ( !grid.grid.Contains( org_check ) || grid.grid[org_check] != root_cell_type ) {
			return 0;
		}

		GridCoord other = created;
			other.y += 1;

		if ( grid.grid.Contains( created ) && grid.RootCanGrow( created ) && grid.grid.Contains( other ) && grid.RootCanGrow( other ) ) {
			// Both cells are filled but only the lower one is queued, and 1 is returned.
			grid.grid[other] = root_cell_type;
			grid.grid[created] = root_cell_type;

			growth_queue.Enqueue( new GridNode(created) );

			// update
			split_every_n += split_threshold_inc;
			return 1;
		}
		return 0;
	}

	protected override void PeriodicUpdate( int update_nth_batch, int num_batches ) {
		if ( instance_batch == update_nth_batch ) {
			cells_required = Mathf.Min( max_root_units, GetComponent<Plant>().num_stems + 1 );
			while ( cells_grown < cells_required ) {
				int applied = 0;
				// With cells_grown at 0, the first pass always tries a split.
				if ( cells_grown % split_every_n == 0 || growth_queue.Count == 0 ) {
					applied += SplitRoot();
				}
				applied += Grow();
				cells_grown += applied;
				// If neither step placed a cell, the loop would never end, so it stops until the
				// next update.
				if ( applied == 0 ) {
					// Stalled!
					break;
				}
			}
		}
	}
}

}
