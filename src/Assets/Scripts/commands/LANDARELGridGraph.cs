/*
 * A* grid graph laid over the 2D soil grid, whose node walkability comes from SoilGrid emptiness
 * rather than collision checks. SetSize disables collision, height and climb checks, sets the node
 * counts and rotates the graph into the XY plane.
 */
using UnityEngine;
using Pathfinding.ClipperLib;
using Pathfinding;

namespace LANDAREL {
	public class LANDARELGridGraph: GridGraph {		
		
		SoilGrid grid;
		
		public LANDARELGridGraph() : base() {
			
		}
		
		public void SetSize(Vector3 world_center, float node_size, int nodes_wide, int nodes_high) {			
			collision.use2D = true;
			collision.collisionCheck = false;
			collision.heightCheck = false;
			
			// dont do any wall-climbing across 2D faces
			maxClimb = 0;
			maxClimbAxis = 2;
			
			Width = nodes_wide;
			Depth = nodes_high;
			
			// allow collisions in XZ
			RelocateNodes(world_center, Quaternion.Euler(90, 0, 0), node_size, 1, 0);
		}
		
		public override void UpdateNodePositionCollision (Pathfinding.GridNode node, int x, int z, bool resetPenalty = true) {
			// The SoilGrid is fetched lazily on the first node update.
			if (grid == null) {
				grid = SoilGrid.Instance;
			}
			
			node.position = GraphPointToWorld (x, z, 0);
			// Graph rows count from the opposite edge to grid rows, so z is flipped; with height
			// 10, z = 0 reads grid row 9.
			node.Walkable = grid.IsEmpty(new GridCoord(x, grid.height - z - 1), false);
			node.WalkableErosion = node.Walkable;
		}
	}
}
