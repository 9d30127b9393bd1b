/*
 * Serializable references to a place a command or mover can target: a point on a plant part, a
 * soil grid cell or a stockpile. Each subclass holds its target through a ByPath wrapper so
 * protobuf can save it. All of them expose the same world position, transform, local position,
 * destroy callback and Clone. Equality compares the target object and position, so two refs to the
 * same spot match as keys. The ProtoInclude tags 1 to 3 select the subclass on load.
 */
using ProtoBuf;
using UnityEngine;

namespace LANDAREL {
	[ProtoContract]
	[ProtoInclude(1, typeof(PlantLocationRef))]
	[ProtoInclude(2, typeof(GridLocationRef))]
	[ProtoInclude(3, typeof(StockpileRef))]
	public abstract class LocationRef: Equatable<LocationRef> {
		/// <summary>
		/// Each subclass forwards this to its target object, so setting it through a ref changes
		/// the object's own callback.
		/// </summary>
		public abstract DestroyCallback OnLocationDestroy {
			get;
			set;
		}
	
		public abstract Vector2 world_pos {get;}
		public abstract Transform transform {get;}
		public abstract Vector2 local_pos {get; set;}
		public abstract LocationRef Clone();		
	}

	// location on a plant part
	[ProtoContract]
	public class PlantLocationRef: LocationRef {
		// parameterless constructor for serialization
		private PlantLocationRef() {}
		
		public PlantLocationRef(PlantPart part, Vector2 local_pos) {
			this.plant_part = part;
			this.local_pos = local_pos;
		}
		
		/// <summary>
		/// The part is saved as a path, and the plant_part property casts and sets it.
		/// </summary>
		[ProtoMember(10)]
		public ByPath<PlantPart> plant_part_path = new ByPath<PlantPart>();
		[ProtoMember(11)]
		override public Vector2 local_pos {get; set;}		
		public PlantPart plant_part {
            get {
				return (PlantPart) plant_part_path;
			}
			set {
				plant_part_path.Set(value);
			}
		}      
		
		public override int GetHashCode() {
			// The hash mixes the part with the local point, matching Equals.
			return this.plant_part.GetHashCode() ^ this.local_pos.GetHashCode();
		}
		
		public override bool Equals (LocationRef base_other) {
			var other = base_other as PlantLocationRef;
			if (other == null || base_other == null) {
				return false;
			} else {
				return other.plant_part == this.plant_part && other.local_pos == this.local_pos;
			}
		}
		
		public override Vector2 world_pos {
			get {
				// local_pos is in the part's local space, so world_pos follows the part as it
				// moves.
				return plant_part.transform.TransformPoint(this.local_pos);
			}
		}
		
		public override Transform transform {
			get {
				return plant_part.transform;
			}
		}
		
		public override DestroyCallback OnLocationDestroy {
			get {
				return plant_part.OnLocationDestroy;
			}
			set {
				this.plant_part.OnLocationDestroy = value;
			}
		}
			
		public override LocationRef Clone() {
			return new PlantLocationRef(plant_part, local_pos);
		}
		
		public static PlantLocationRef AtMountPointOf(PlantPart part) {
			return new PlantLocationRef(part, part.GetLocalMountPoint().ToVec2());
		}
		
		public static PlantLocationRef AtCenterOfGravityOf(PlantPart part) {
			return new PlantLocationRef(part, part.GetLocalCenterOfGravity().ToVec2());
		}
	}	
	
	[ProtoContract]
	public class GridLocationRef: LocationRef {
		// parameterless constructor for serialization
		private GridLocationRef() {}
		
		/// <summary>
		/// col_required is the collision mask that Valid tests the cell against.
		/// </summary>
		public GridLocationRef(SoilGrid soil_grid, GridCoord coord, SoilGrid.CollisionTypeMask col_required) {
			this.soil_grid = soil_grid;
			this.coord = coord;
			this.col_required = col_required;
		}
		
		[ProtoMember(10)]
		public ByPath<SoilGrid> soil_grid_path = new ByPath<SoilGrid>();
		[ProtoMember(11)]
		public GridCoord coord;
		[ProtoMember(12)]
		public SoilGrid.CollisionTypeMask col_required;
			
		public SoilGrid soil_grid {
			get {
				return (SoilGrid) soil_grid_path;
			}
			set {
				soil_grid_path.Set(value);
			}
		}
		
		public override LocationRef Clone() {
			return new GridLocationRef(soil_grid, coord, col_required);
		}
		
		public override int GetHashCode() {
			return this.soil_grid.GetHashCode () ^ this.coord.GetHashCode();
		}
		
		public override bool Equals (LocationRef base_other) {
			var other = base_other as GridLocationRef;
			if (other == null) {
				return false;
			} else {
				// Unlike the other refs, grid equality and hashing use only the grid and cell and
				// ignore col_required.
				return other.soil_grid == this.soil_grid && other.coord == this.coord;
			}
		}
		
		/// <summary>
		/// The eight neighbour offsets, orthogonal first and then diagonal.
		/// </summary>
		public static readonly GridCoord[] NEIGHBOURS = new GridCoord[] { GridCoord.E, GridCoord.W, GridCoord.N, GridCoord.S, GridCoord.NE, GridCoord.SW, GridCoord.NW, GridCoord.SE };
		
		public override Vector2 world_pos {
			get {
				return soil_grid.GridCenterToWorld(coord);
			}
		}
		
		public override Vector2 local_pos {
			get {
				return new Vector2(coord.x, coord.y);
			}
			set {
				// Both axes are floored; e.g. (2.7, -0.3) becomes cell (2, -1).
				this.coord = new GridCoord((int) Mathf.Floor(value.x), (int)Mathf.Floor(value.y));
			} 
		}
		
		public override Transform transform {
			get {
				return soil_grid.transform;
			}
		}
	
		public Vector2 GetCenterEdge(GridCoord direction) {
			// Midpoint between this cell's centre and the centre of the neighbour in the given
			// direction.
			Vector2 other_center = soil_grid.GridCenterToWorld(this.coord + direction);
			return (this.world_pos + other_center) / 2;
		}
		
		public override DestroyCallback OnLocationDestroy {
			get {
				return soil_grid.OnLocationDestroy;
			}
			set {
				this.soil_grid.OnLocationDestroy = value;
			}
		}	
		
		/// <summary>
		/// Re-checked on each read, so a cell can become invalid after the ref was made.
		/// </summary>
		public bool Valid {
			get {
				return this.soil_grid.MatchCollision(this.coord, this.col_required);
			}
		}
	}	
	
	[ProtoContract]
	public class StockpileRef: LocationRef {
		// parameterless constructor for serialization
		private StockpileRef() {}
		
		public StockpileRef(Stockpile part) {		
			this.stockpile = part;
			// A new stockpile ref points at the stockpile's own origin.
			this.local_pos = Vector3.zero;
		}

		[ProtoMember(10)]
		public ByPath<Stockpile> stockpile_path = new ByPath<Stockpile>();
		[ProtoMember(11)]
		override public Vector2 local_pos {get; set;}			
		public Stockpile stockpile {
			get {
				return (Stockpile) stockpile_path;
			}
			set {
				stockpile_path.Set(value);
			}
		}      
		
		public override int GetHashCode() {
			return this.stockpile.GetHashCode() ^ this.local_pos.GetHashCode();
		}
		
		public override bool Equals (LocationRef base_other) {
			var other = base_other as StockpileRef;
			if (other == null) {
				return false;
			}
			return other.stockpile == this.stockpile && other.local_pos == this.local_pos;
		}
		
		public override Vector2 world_pos {
			get {
				return stockpile.transform.TransformPoint(this.local_pos);
			}
		}
		
		public override Transform transform {
			get {
				return stockpile.transform;
			}
		}
	
		public override DestroyCallback OnLocationDestroy {
			get {
				return stockpile.OnLocationDestroy;
			}
			set {
				this.stockpile.OnLocationDestroy = value;
			}
		}
			
		public override LocationRef Clone() {
			// Clone keeps the stockpile but resets local_pos to zero.
			return new StockpileRef(this.stockpile);
		}
	}
}
