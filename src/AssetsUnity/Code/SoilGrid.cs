/*
 * Holds a level's terrain as a serialized byte grid whose values index grid_cell_type, and keeps
 * the tile renderer, the line collider world and the A* pathfinding graph in step with it. A new
 * level is built in DoLevelGeneration by layering Perlin-noise soil, a random-walk sky band,
 * crystals where leylines cross, buried treasures and a sky door. A loaded level instead passes
 * through LoadFixup, and both paths end in LevelReady, which refreshes everything and scans the
 * graph. Edits such as Damage, MakeRoomCell and Wall only write cells and grow a dirty rectangle.
 * Update then redraws the tiles, and FixedUpdate rebuilds collision for that rectangle before
 * stepping falling bodies.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
	// NOTE update the dev editor whenever this changes
	[AddComponentMenu("LandaRel/Soil Grid")]
	[ProtoContract(SkipConstructor = true)]
	public class SoilGrid : MonoBehaviour, SaveableMonoBehaviour
	{

		/// <summary>
		/// Each cell type has exactly one of these bits. MatchCollision tests them against a
		/// CollisionTypeMask, and IsEmpty treats both EMPTY and BG as passable.
		/// </summary>
		[System.Flags]
		public enum CollisionType
		{
			EMPTY = (1 << 0),
			BG = (1 << 1),
			FG = (1 << 2),
		};

		// Masks for matching against CollisionType
		public enum CollisionTypeMask
		{
			/// <summary>
			/// Masks share bit positions with CollisionType, so a match is any nonzero AND. For
			/// example, EMPTY_OR_BG is 3, so a ROOM cell (BG = 2) matches it but not FG (4).
			/// </summary>
			EMPTY = (1 << 0),
			BG = (1 << 1),
			EMPTY_OR_BG = EMPTY | BG,
			FG = (1 << 2),
			ANY = ~0,
		};
		
		// NOTE order must be the same as the GridCellType array
		public enum GridCell : byte
		{
			DUG=0,
			SOIL,
			SOIL2,
			SOIL3,
			SOIL4,
			ROCK,
			TREASURE,
			CRYSTAL,
			ROOT,
			DENSEROOT,
			ROOM,
			WALL,
			SKY,
			/// <summary>
			/// Not a real cell: it doubles as the dmg_to value meaning "cannot be damaged" and as
			/// the value CellFromColor returns when no color matches.
			/// </summary>
			NUM_TYPES,
		};

		/// <summary>
		/// Static properties of one cell kind: the color used when loading from textures, how it
		/// collides, whether roots grow in it, what it turns into when damaged, and an optional
		/// prefab to spawn.
		/// </summary>
		public struct GridCellType {
			public Color32 file_color;
			public CollisionType col;
			public bool root_can_grow;
			public GridCell dmg_to;
			public string spawn_on_dmg; // which entity to spawn instead - prefab, or null to spawn nothing

			/// <summary>
			/// Takes the low 24 bits as red, green and blue with full alpha. For example, 0x102030
			/// gives (16, 32, 48, 255).
			/// </summary>
			public static Color32 FromHex( int hex )
			{
				return new Color32(
					(byte) ((hex >> 16) & 0xff),
					(byte) ((hex >> 8) & 0xff),
					(byte) ((hex >> 0) & 0xff),
					(byte) 0xff );
			}
	
			// indestructible
			public static GridCellType Indestructible( int hex_col, CollisionType ct )
			{
				GridCellType r = new GridCellType();
				r.file_color = FromHex(hex_col);
				// NUM_TYPES as the damage target makes CanDamage false, so Damage leaves the cell
				// unchanged.
				r.dmg_to = GridCell.NUM_TYPES;
				r.spawn_on_dmg = null;
				r.col = ct;
				r.root_can_grow = false;
				return r;
			}
	
			// damages into dirt
			public static GridCellType MakeSoil( int hex_col, GridCell destroy_to )
			{
				GridCellType r = new GridCellType();
				r.file_color = FromHex(hex_col);
				r.dmg_to = destroy_to;
				r.spawn_on_dmg = null;
				r.col = CollisionType.FG;
				// Soil types are the only factory-made types that roots may grow into, which also
				// makes them the cells PlaceCrystal can replace.
				r.root_can_grow = true;
				return r;
			}

			// damages into dirt
			public static GridCellType MakeRoot( int hex_col, GridCell destroy_to )
			{
				GridCellType r = new GridCellType();
				r.file_color = FromHex(hex_col);
				r.dmg_to = destroy_to;
				r.spawn_on_dmg = null;
				r.col = CollisionType.FG;
				// Same as soil except roots cannot grow here.
				r.root_can_grow = false;
				return r;
			}

			public bool CanDamage()
			{
				return dmg_to != GridCell.NUM_TYPES;
			}
			/// <summary>
			/// Writes the damaged-to value straight into the grid without marking anything dirty.
			/// SoilGrid.Damage does that after calling this. A spawned object is registered for
			/// saving under its prefab name with dots replaced, so "dropped_crystal.prefab" becomes
			/// "dropped_crystal_prefab".
			/// </summary>
			public void Damage( SoilGrid grid, GridCoord coord )
			{
				if ( CanDamage() )
				{
					grid.grid[ coord ] = (byte) dmg_to;
				}

				if ( spawn_on_dmg != null )
				{
					GameObject pref = PrefabRegistry.Instance.Get<GameObject>( spawn_on_dmg );
					GameObject obj = (GameObject) Object.Instantiate( pref, grid.GridCenterToWorld( coord ), Quaternion.identity );
					SaveRoot.Instance.AddSaveable( obj, spawn_on_dmg.Replace( '.', '_' ), null );
				}
			}
		}
		
		// Gridcell types take the same index as the value in the grid.
		// That is, GridCell.SOIL is in the same position as this array's 1st entry.
		// The array order MUST MATCH the GridCell enum.
		public GridCellType[] grid_cell_type = new GridCellType[]
		{
			GridCellType.Indestructible( 0x584628, CollisionType.BG),
			GridCellType.MakeSoil( 0x312B29, GridCell.DUG),
			GridCellType.MakeSoil( 0x282321, GridCell.SOIL),
			GridCellType.MakeSoil( 0x24201F, GridCell.SOIL2),
			GridCellType.MakeSoil( 0x141313, GridCell.SOIL3),
			GridCellType.Indestructible( 0x3f3f3f, CollisionType.FG),
			new GridCellType{
				file_color = GridCellType.FromHex( 0xFF00FF ),
				dmg_to = GridCell.DUG,
				spawn_on_dmg = null,
				col = CollisionType.FG,
				root_can_grow = false
			},
			new GridCellType{
				file_color = GridCellType.FromHex( 0xFF00FF ),
				dmg_to = GridCell.DUG,
				spawn_on_dmg = "dropped_crystal.prefab",
				col = CollisionType.FG,
				root_can_grow = false
			},
			GridCellType.MakeRoot( 0xFF00FF, GridCell.SOIL3 ),
			GridCellType.Indestructible( 0xFF00FF, CollisionType.FG ),
			GridCellType.Indestructible( 0xFF00FF, CollisionType.BG ),
			GridCellType.Indestructible( 0xFF00FF, CollisionType.FG ),
			GridCellType.Indestructible( 0xFF00FF, CollisionType.EMPTY ),
		};
		
		/// <summary>
		/// A family of parallel lines through origin at the given angle. Because GetDistanceFrom
		/// reduces the absolute distance modulo repeat_separation, a point 20 units from the base
		/// line with separation 15.7 reads as 4.3.
		/// </summary>
		private struct Leyline
		{
			public float gradient_degrees;
			public float repeat_separation;
			public Vector2 origin;

			public Leyline( float gradient_degrees, float repeat_separation, Vector2 origin )
			{
				this.gradient_degrees = gradient_degrees;
				this.repeat_separation = repeat_separation;
				this.origin = origin;
			}
			
			public float GetDistanceFrom( Vector2 pt )
			{
				Vector3 dir = Util.DegreesToUnit( gradient_degrees );
				Vector3 origin3 = origin;
				return Mathf.Abs( Util.GetDistanceFromLine( pt, origin3, dir ) ) % repeat_separation;
			}
		};
		
		static float base_rotation = 20.0f;
		static Vector2 pole = new Vector2( 30.0f, -180.0f );
		/// <summary>
		/// All four families pass through pole. With base_rotation 20 their angles are 56, 92, -16
		/// and -52 degrees.
		/// </summary>
		Leyline[] leylines = new Leyline[] {
			new Leyline( 36.0f  + base_rotation, 15.7f, pole ),
			new Leyline( 72.0f  + base_rotation, 25.1f, pole ),
			new Leyline( -36.0f + base_rotation, 15.7f, pole ),
			new Leyline( -72.0f + base_rotation, 25.1f, pole ),
		};
		
		/// <summary>
		/// width, height and grid are the only fields serialized here. Every other setting comes
		/// from the scene or prefab on load.
		/// </summary>
		[ProtoMember(2)]
		public int width = 256;

		[ProtoMember(3)]
		public int height = 32; // irregular surface max height. Deepest dig will go lower than this.

		/// <summary>
		/// With the defaults, mid_sky_thickness is (12 + 6) / 2 = 9, the starting column height for
		/// PlaceSky.
		/// </summary>
		public int max_sky_thickness = 12;
		public int min_sky_thickness = 6;
		
		public float min_treasure_depth = 20; // number of cells. Prevents too may treasures on flat earth near the sky good
		public int treasure_grid = 20;        // generate a treasure at a random place in evey NxN grid area
		
		public float door_altitude = 50.0f; // meters

		[ProtoMember(4)]
		public Grid<byte> grid;

		/// <summary>
		/// Defaults to a no-op delegate so it can be invoked without a null check.
		/// </summary>
		public DestroyCallback OnLocationDestroy = (x) => {};
		private TileRenderer2D tile_renderer;

		private bool visuals_dirty;
		private bool collision_dirty;
		/// <summary>
		/// Half-open cell rectangle, min inclusive and max exclusive, of cells whose collision must
		/// be rebuilt. It only has meaning while collision_dirty is true.
		/// </summary>
		private GridRect collision_dirty_region;
		public Line2D.ColliderWorld col_world;
		public FallingBodyWorld falling_bodies;

		public PhysicsMaterial2D ground_physics_mat;

		public SoilGrid()
		{
		}

		/// <summary>
		/// Set in Awake, so Instance is null until some SoilGrid has woken. GetInstance instead
		/// looks up the object named "ground" on every call.
		/// </summary>
		private static SoilGrid instance = null;
		public static SoilGrid GetInstance()
		{
			return GameObject.Find( "ground" ).GetComponent<SoilGrid>();
		}
		public static SoilGrid Instance { get { return instance; } }

		// interface SaveableMonoBehaviour
		public int component_key { get { return -1; } }

		/// <summary>
		/// World-space box from the transform's origin to the far corner of the width by height
		/// cell area.
		/// </summary>
		public AABB2 bounds { get {
			return new AABB2(
				(Vector2) transform.TransformPoint( Vector2.zero ),
				(Vector2) transform.TransformPoint( new Vector2( width, height ) )
			);
		} }
		public AABB2 dirty_bounds { get { return new AABB2( (Vector2) GridToWorld( collision_dirty_region.min ), (Vector2) GridToWorld( collision_dirty_region.max ) ); }  }

		private int mid_sky_thickness { get { return (max_sky_thickness + min_sky_thickness)/2; } }

		// overrides MonoBehavior
		void Awake()
		{
			// The collision world is created here with the scene's width and height. The level
			// paths resize it once the real dimensions are known.
			instance = this;
			tile_renderer = GetComponent<TileRenderer2D>();

			col_world = new Line2D.ColliderWorld( (Vector2) transform.position, width, height, transform.localScale.x );

			falling_bodies = new FallingBodyWorld();
		}
		
		/// <summary>
		/// Must run only after grid holds the final cells. It forces a full collision and tile
		/// rebuild, then creates a pathfinding object whose custom graph covers the level bounds at
		/// one node per cell, and scans it once.
		/// </summary>
		void LevelReady()
		{
			MarkAllDirty();
			RefreshCollision();
			RefreshVisuals();

			GameObject aspath = new GameObject( "pathfinding" );
			AstarPath ast = aspath.AddComponent<AstarPath>();
			ast.logPathResults = PathLog.OnlyErrors;
			ast.scanOnStartup = false;
			LANDARELGridGraph graph = ast.astarData.AddGraph (typeof(LANDARELGridGraph)) as LANDARELGridGraph;
			graph.SetSize( bounds.center, transform.localScale.x, width, height );
			graph.drawGizmos = false;
			ast.Scan();
		}

		// Not Awake, because we might initialise from a save file
		void DoLevelGeneration( uint rng_seed )
		{
			// Offsets the level by a quarter of its size. With the defaults 256 by 32 it sits at
			// (-64, -8), in front of other objects at z 2.
			transform.position = new Vector3( -width / 4.0f, -height / 4.0f, 2.0f );
			grid = new Grid<byte> (width, height);

			// The grid is allocated before resizing and generation, since GenerateLevel writes
			// into it and LevelReady reads it.
			col_world.Resize( (Vector2) transform.position, width, height, transform.localScale.x );
			GenerateLevel();
			LevelReady();
		}

		[ProtoAfterDeserialization]
		void LoadFixup()
		{
			// Runs after protobuf has restored width, height and grid, so the collider world built
			// in Awake with scene values is resized to match. A sky door is added only when no
			// SceneDoor exists in the scene.
			col_world.Resize( (Vector2) transform.position, width, height, transform.localScale.x );

			SceneDoor[] doors = (SceneDoor[]) FindObjectsOfType( typeof( SceneDoor ) );
			if ( doors.Length == 0 )
			{
				PlaceSkyDoor();
			}

			LevelReady();
		}

		void OnDestroy()
		{
			falling_bodies.OnDestroy();
		}

		/// <summary>
		/// Order matters. Sky overwrites the top of the noise fill; crystals only replace soil;
		/// treasures need diggable cells and the surface found after the sky is placed; the door is
		/// carved last.
		/// </summary>
		void GenerateLevel()
		{
			FillPerlin();
			PlaceSky();
			PlaceCrystal();
			PlaceTreasures();
			PlaceSkyDoor();
		}

		void PlaceSky()
		{
			// Random walk on the column height: each column moves by -1, 0 or +1 (the integer
			// Range excludes 2), clamped to 6..12 by default, and that many top rows become SKY.
			int prev_cell_height = mid_sky_thickness;
			for ( int xx = 0; xx < width; ++xx )
			{
				// omg calc the terrain height at this x value
				prev_cell_height += Random.Range( -1, 2 );
				prev_cell_height = Mathf.Clamp( prev_cell_height, min_sky_thickness, max_sky_thickness );

				for ( int y_off = 0; y_off < prev_cell_height; ++y_off )
				{
					grid[xx,height - y_off - 1] = (byte) GridCell.SKY;
				}
			}
		}
		
		void PlaceCrystal()
		{
			for ( int yy = 0; yy < height; ++yy )
			{
				for ( int xx = 0; xx < width; ++xx )
				{
					GridCoord coord = new GridCoord( xx, yy );
					Vector2 pt = GridCenterToWorld( coord );
					// Crystals appear only in soil cells whose centers lie within 1 unit of at
					// least two leyline families, which happens near their crossings.
					if ( RootCanGrow( coord ) && NumLeylinesTouching( pt, 1.0f ) > 1 )
					{
						grid[ xx, yy ] = (byte) GridCell.CRYSTAL;
					}
				}
			}
		}
		
		void PlaceTreasures()
		{
			// Keeps a 6 by 6 cell area around the surface at the middle column free of treasure,
			// where the sky door is carved.
			GridRect avoid_rect = GridRect.FromCenterAndSize( SurfaceAt( width/2 ), new GridCoord( 6, 6 ) );
			
			// Treasure is only placed in blocks starting below height - min_treasure_depth. With
			// height 32 and depth 20 only the row yy = 0 qualifies, giving 13 blocks across 256
			// columns. Each block gets at most 20 random tries and no more than one treasure.
			for ( int yy = 0; yy < grid.height - min_treasure_depth; yy += treasure_grid )
			{
				for ( int xx = 0; xx < grid.width; xx += treasure_grid )
				{
					GameObject treasure = null;
					for ( int tries = 0; tries < 20 && treasure == null ; ++ tries )
					{
						GridCoord rand = new GridCoord(
							Random.Range( xx, xx + treasure_grid ),
							Random.Range( yy, yy + treasure_grid )
						);
						if ( grid.Contains( rand ) && IsDiggable( rand ) && ! avoid_rect.Contains( rand ) )
						{
							// GridToWorld gives the cell's corner, so the treasure is moved half a
							// cell right and slightly up.
							Vector3 pos = GridToWorld( rand );
							pos.x += transform.lossyScale.x / 2;
							pos.y += 0.05f;

							GameObject pref = PrefabRegistry.Instance.Get<GameObject>( "buried_treasure.prefab" );
							treasure = (GameObject) Object.Instantiate( pref, pos, Quaternion.identity );
							treasure.transform.parent = transform;
							treasure.name = MakeNameUnique( "treasure", treasure.transform.position, transform );

							grid[ rand ] = (byte) GridCell.TREASURE;
						}
					}
				}
			}
		}
		
		void PlaceSkyDoor()
		{
			// With defaults, u = 6 and avg_pt = 9 - 26 = -17. The cosine of 100 degrees is about
			// -0.17, so x_vary = round(2.95) = 3 and the door sits at column 131, row 6.
			int u = height - 26;
			int avg_pt = mid_sky_thickness - 26;

			// distance a sphere travels when it rotates N degrees along the x axis radius A
			// A * cos( degrees_to_rad( 100 ) )
			// = 0
			// A * cos( degrees_to_rad( 0 ) )
			// = A
			// A * cos( degrees_to_rad( 50 ) )
			// ~= .7 * A

			int x_vary = Mathf.RoundToInt( Mathf.Cos( 1.7453293f ) * avg_pt );
			SceneDoor door = PlaceDoorAt( new GridCoord( width/2 + x_vary, u ), new GridCoord( 3, 4 ) );
			door.door_type_idx = 1;
		}

		public SceneDoor PlaceUndergroundDoor( GridCoord lowest_visible )
		{
			SceneDoor[] doors = (SceneDoor[]) FindObjectsOfType( typeof( SceneDoor ) );

			// When more than one door already exists, the first one found is returned and nothing
			// is carved.
			if ( doors.Length > 1 )
			{
				return doors[0];
			}
			
			GridCoord pt = lowest_visible;
			// Places the door five rows below the lowest visible cell but never below row 12. For
			// example, y 10 gives 12 and y 30 gives 25.
			pt.y = Mathf.Clamp( pt.y - 5, 12, 9999 );

			SceneDoor door = PlaceDoorAt( pt, new GridCoord( 6, 4 ) );
			door.door_type_idx = 0;
			return door;
		}
		
		SceneDoor PlaceDoorAt( GridCoord door_cell, GridCoord size )
		{
			// The carved ROOM block is centered on door_cell but raised two rows, with a one-row
			// WALL floor directly beneath it. The door object itself is placed at door_cell's
			// corner and registered with SaveRoot.
			GridRect dug = GridRect.FromCenterAndSize( door_cell, size );
			dug.min.y += 2;
			dug.max.y += 2;

			for ( int yy = dug.min.y; yy < dug.max.y; ++yy )
			{
				for ( int xx = dug.min.x; xx < dug.max.x; ++xx )
				{
					grid[ new GridCoord(xx,yy) ] = (byte) GridCell.ROOM;
				}
			}

			for ( int xx = dug.min.x; xx < dug.max.x; ++xx )
			{
				grid[ new GridCoord(xx,dug.min.y-1) ] = (byte) GridCell.WALL;
			}

			MarkAllDirty();

			GameObject pref = PrefabRegistry.Instance.Get<GameObject>( "zdoor.prefab" );
			GameObject d = (GameObject) Object.Instantiate( pref, GridToWorld( door_cell ), Quaternion.identity );
			SaveRoot.Instance.AddUniqueNamedSaveable( d );
			return d.GetComponent<SceneDoor>();
		}

		public string MakeNameUnique( string basename, Vector3 pos, Transform parent )
		{
			GridCoord co = WorldToGrid( pos );
			string name;
			int increase_bits = 0;
			do
			{
				// Name combines the hex grid x, y and a counter, retrying until the parent has no
				// child by that name. Cell (26, 5) gives "treasure-1a50", then "treasure-1a51".
				name = string.Format( "{0}-{1:x}{2:x}{3:x}", basename, co.x, co.y, increase_bits++ );
			}
			while ( parent.FindChild( name ) != null );

			return name;
		}
		
		GridCell CellFromColor( Color32 col )
		{
			// Linear search in enum order, so when several types share a file color the earliest
			// index wins.
			for ( int ii = 0; ii < (int)SoilGrid.GridCell.NUM_TYPES; ++ii )
			{
				if ( Util.ColorsEqual( grid_cell_type[ii].file_color, col ) )
				{
					return (GridCell)ii;
				}
			}
			
			Debug.LogError( "Bad SoilGrid color: " + col );
			return GridCell.NUM_TYPES;
		}
		
		public void LoadFromTexture( GridCoord anchor_at, Vector2 anchor_pt_norm, Texture2D tex )
		{
			// Shifts the anchor so anchor_pt_norm picks which point of the texture lands on
			// anchor_at. A 10 by 4 texture with (0.5, 0) at (100, 20) starts at (95, 20).
			anchor_at.x -= Mathf.RoundToInt( tex.width * anchor_pt_norm.x );
			anchor_at.y -= Mathf.RoundToInt( tex.height * anchor_pt_norm.y );

			Color32[] pixels = tex.GetPixels32();

			for ( int yy = 0; yy < tex.height; ++yy )
			{
				for ( int xx = 0; xx < tex.width; ++xx )
				{
					GridCoord coord = new GridCoord( xx + anchor_at.x, yy + anchor_at.y );
					if ( grid.Contains( coord ) )
					{
						// GetPixels32 is row-major from the bottom row, matching increasing yy.
						// Pixels outside the grid or with unknown colors leave cells unchanged.
						GridCell cell = CellFromColor( pixels[ yy * tex.width + xx ] );
						if ( cell != GridCell.NUM_TYPES )
						{
							grid[coord] = (byte)cell;
						}
					}
				}
			}

			MarkAllDirty();
			RefreshCollision();
			RefreshVisuals();
		}
		
		public GridCoord SurfaceAt( int xx )
		{
			// Scans down from the top row past EMPTY and BG cells. It returns the first solid
			// cell, or y = -1 when the whole column is passable.
			GridCoord coord = new GridCoord( xx, grid.height-1 );
			while ( grid.Contains( coord ) && IsEmpty( coord ) )
			{
				--coord.y;
			}
			return coord;
		}

		public float SurfaceAt( float world_x )
		{
			float xx = world_x;
			AABB2 bnd = bounds;
			// Converts x at the top edge of the bounds, so the clamped column is used and the
			// result is the world y of that surface cell's corner.
			GridCoord start = WorldToGrid( new Vector3( xx, bnd.max.y ) );
			return GridToWorld( SurfaceAt( start.x ) ).y;
		}
		
		public void ReinforceSurface( Vector3 world_pos, int cells_wide, int cells_high )
		{
			GridCoord pos = WorldToGrid( world_pos );
			// Clears a cells_wide by cells_high block sitting on the given cell by filling it with
			// SKY, then lays a one-row ROCK base directly below it.
			GridRect reinf = GridRect.FromCenterAndSize( pos + new GridCoord( 0, cells_high/2 ), new GridCoord( cells_wide, cells_high ) );
			grid.Fill( reinf, (byte) GridCell.SKY );
			
			// stone basement
			reinf = new GridRect( reinf.xinterval, new Intervali (reinf.min.y - 1, reinf.min.y) );
			grid.Fill( reinf, (byte) GridCell.ROCK );
		}
		
		void UpdateCollision()
		{
			for ( int xx = collision_dirty_region.min.x; xx < collision_dirty_region.max.x; ++xx )
			{
				for ( int yy = collision_dirty_region.min.y; yy < collision_dirty_region.max.y; ++ yy )
				{
					GridCoord coord = new GridCoord( xx, yy );
					if ( ! grid.Contains( coord ) )
					{
						Debug.Log( "Bad grid coord " + coord );
					}

					bool is_empty = IsEmpty( coord );
					// The collider world receives 0 for passable cells and 2 for solid ones.
					int wall_state = is_empty ? 0 : 2;
					col_world.SetCellCollision( coord, wall_state );
				}
			}

			// The pathfinding graph is updated only over the world box of the dirty region, and
			// only when a graph is active.
			if ( AstarPath.active != null )
			{
				Pathfinding.GraphUpdateObject gu = new Pathfinding.GraphUpdateObject();
				gu.bounds = new Bounds( dirty_bounds.center, dirty_bounds.size );
				gu.updatePhysics = true;
				gu.trackChangedNodes = false;
				
				AstarPath.active.UpdateGraphs( gu );
			}
		}
		
		public GridCoord WorldToGrid( Vector3 pos )
		{
			// Out-of-grid positions snap to the nearest edge cell. Use WorldToGridUnclamped to
			// detect leaving the level.
			return grid.ClampToBounds( grid.WorldToGridCoord( transform, pos ) );
		}

		public GridCoord WorldToGridUnclamped( Vector3 pos )
		{
			return grid.WorldToGridCoord( transform, pos );
		}

		public Vector3 GridToWorld( GridCoord coord )
		{
			return grid.GridCoordToWorld( transform, coord );
		}
		public Vector3 GridCenterToWorld( GridCoord coord )
		{
			return grid.GridCenterToWorld( transform, coord );
		}

		public void ClampToLevelBounds( GameObject obj )
		{
			AABB2 bounds2 = bounds;
			if ( ! bounds2.Contains( obj.transform.position ) )
			{
				Rigidbody2D body = obj.GetComponent<Rigidbody2D>();
				if ( body != null )
				{
					// Velocity components that would carry the body further outside the bounds are
					// zeroed before the position is clamped back inside.
					Vector2 prop = bounds2.Proportion( obj.transform.position );
					Vector2 vel = body.velocity;

					if ( prop.x >= 1.0f && vel.x > 0.0f )
					{
						vel.x = 0.0f;
					}
					if ( prop.x <= 0.0f && vel.x < 0.0f )
					{
						vel.x = 0.0f;
					}
					if ( prop.y >= 1.0f && vel.y > 0.0f )
					{
						vel.y = 0.0f;
					}
					if ( prop.y <= 0.0f && vel.y < 0.0f )
					{
						vel.y = 0.0f;
					}

					body.velocity = vel;
				}

				Vector3 pos = bounds2.Clamp( obj.transform.position );
				obj.transform.position = pos;
			}
		}
	
	
		void Randomise()
		{
			for ( int yy = 0; yy < grid.height; ++yy )
			{
				for ( int xx = 0; xx < grid.width; ++xx )
				{
					
					if ( Random.Range( 0, 2 ) == 1 )
						grid[ xx, yy ] = (byte)GridCell.SOIL;
					else
						grid[ xx, yy ] = (byte)GridCell.DUG;
				}
			}
			
			MarkAllDirty();
		}
		
		void RandomisePerlinGradients( Grid<Vector2> vgrid )
		{
			for ( int yy = 0; yy < vgrid.height; ++yy )
			{
				for ( int xx = 0; xx < vgrid.width; ++xx )
				{
					vgrid[ xx, yy ] = new Vector2(
						Random.Range(-1.0f, 1.0f ),
						Random.Range(-1.0f, 1.0f ) ).normalized;
				}
			}
		}

		float DotGridGradient( Grid<Vector2> grad, int gridx, int gridy, Vector2 sample_pt )
		{
			Vector2 gradient_offset = sample_pt - new Vector2( gridx, gridy );

			return Vector2.Dot( grad[gridx, gridy], gradient_offset );
		}
		
		private const int PERLIN_EARTH_MIN = 1;
		private const int PERLIN_EARTH_MAX = 5; // exclusive
		private const int PERLIN_EARTH_RANGE = 4;

		void FillPerlin()
		{
			var feature_width = 7.0f;

			// One more gradient point than needed so grid_x2 and grid_y2 stay in range. Defaults
			// give ceil(256/7) + 1 = 38 by ceil(32/7) + 1 = 6.
			int vgrid_w = Mathf.CeilToInt( grid.width / feature_width ) + 1;
			int vgrid_h = Mathf.CeilToInt( grid.height / feature_width ) + 1;
			var vgrid = new Grid<Vector2>( vgrid_w, vgrid_h );

			RandomisePerlinGradients( vgrid );

			// The top min_sky_thickness rows are left untouched; PlaceSky always covers at least
			// that many rows.
			for ( int yy = 0, yy_end = grid.height - min_sky_thickness; yy < yy_end ; ++yy )
			{
				for ( int xx = 0; xx < grid.width; ++xx )
				{
					Vector2 sample_pt = new Vector2( xx, yy );
					sample_pt /= feature_width;

					int grid_x1 = Mathf.FloorToInt( sample_pt.x );               // leftmost grid edge
					int grid_x2 = grid_x1 + 1;                                    // rightmost grid edge

					int grid_y1 = Mathf.FloorToInt( sample_pt.y );              // lowest grid edge
					int grid_y2 = grid_y1 + 1;                                    // highest grid edge

					float x_weight = sample_pt.x - grid_x1;
					float y_weight = sample_pt.y - grid_y1;

					{
						float lerp0;
						float lerp1;

						float b00 = DotGridGradient( vgrid, grid_x1, grid_y1, sample_pt );
						float b10 = DotGridGradient( vgrid, grid_x2, grid_y1, sample_pt );
						// Plain bilinear blend of the four corner dot products, without a fade
						// curve.
						lerp0 = Mathf.Lerp( b00, b10, x_weight );

						float b01 = DotGridGradient( vgrid, grid_x1, grid_y2, sample_pt );
						float b11 = DotGridGradient( vgrid, grid_x2, grid_y2, sample_pt );
						lerp1 = Mathf.Lerp( b01, b11, x_weight );

						float lerp3 = Mathf.Lerp( lerp0, lerp1, y_weight );
						// norm_depth is 1 at row 0 and falls toward 1/yy_end at the top row. With
						// yy_end 26, row 25 gives about 0.038.
						lerp3 = GammaCorrectByDepth( lerp3, (float) (yy_end-yy) / (float) yy_end );

						// Maps the corrected value onto cell indices from SOIL upward. For
						// example, 0.6 gives round(2.4) = 2, plus 1, which is SOIL3, and 0 gives
						// SOIL.
						int lerp = Mathf.RoundToInt( lerp3 * PERLIN_EARTH_RANGE );
						grid[ xx, yy ] = (byte)(lerp + PERLIN_EARTH_MIN);
					}
				}
			}

			MarkAllDirty();
		}

		float GammaCorrectByDepth( float val, float norm_depth )
		{
			const float entrance_lower = 0.05f; // higher lasts more space at top - avoids random 1 walkways

			// prevent tunnels near the entrance
			float safe_bottom = Mathf.Clamp( val * 3.0f - 0.18f, 0.0f, 0.99f );
			// With defaults this is 10 / 26, about 0.385, so the exponent runs from 0.385 at row 0
			// to about 1.35 near the top.
			float max_sky_thickness = 10.0f / (this.grid.height - min_sky_thickness); // avoids exposing the vgrid
			float exponent = 1.0f - norm_depth + max_sky_thickness; // we want more cave things toward the surface
		   
			// 0.1 offset desirable because perlin noise doesn't go below .5 too often
			// (basically equivalent to just raising the base Perlin value at a slow rate depending on depth
			// without the perf cost of an extra random function)
			val += 0.1f;

			// prevent tunnels off the mouth of the earth (exponent near zero -> <lower = another value than earth squared>
			float pow = Mathf.Pow(
				Mathf.Clamp( val, entrance_lower, val ),
				exponent );

			float corrected = Mathf.Clamp( pow, 0.0f, 0.6f ); // dirt at surface

			// Example at row 0 with val 0.2: safe_bottom is 0.42, pow(0.3, 0.385) is about 0.63,
			// clamped to 0.6, and the result is 0.6. Near the top, pow(0.3, 1.35) is about 0.2, so
			// safe_bottom 0.42 wins.
			return Mathf.Max( corrected, safe_bottom );
		}
		
		public bool IsDiggable( GridCoord coord )
		{
			// Unlike RootCanGrow, this has no bounds check, so coord must lie inside the grid.
			GridCellType type = grid_cell_type[ (int)grid[coord] ];
			return type.CanDamage();
		}

		public bool RootCanGrow( GridCoord coord )
		{
			if ( ! grid.Contains( coord ) )
				return false;

			GridCellType type = grid_cell_type[ (int)grid[coord] ];
			return type.root_can_grow;
		}

		// Returns TRUE if it was possible to damage this cell
		public bool Damage( GridCoord coord )
		{
			GridCellType type = grid_cell_type[ (int)grid[coord] ];
			if ( type.CanDamage() )
			{
				type.Damage( this, coord );
				// Only cells that actually changed widen the dirty region. Indestructible cells
				// return false and leave it alone.
				ExpandDirtyRegionTo( coord );
				return true;
			}
			else
			{
				return false;
			}
		}

		public void MakeRoomCell( GridCoord coord )
		{
			// Only diggable cells become ROOM. Wall below overwrites whatever cell is there.
			if ( IsDiggable( coord ) )
			{
				grid[ coord ] = (byte) GridCell.ROOM;
				ExpandDirtyRegionTo( coord );
			}
		}

		public void Wall( GridCoord coord )
		{
			grid[ coord ] = (byte) GridCell.WALL;
			ExpandDirtyRegionTo( coord );
		}
		
		void MarkAllDirty()
		{
			collision_dirty_region = grid.rect;
			visuals_dirty = true;
			collision_dirty = true;
		}

		void ExpandDirtyRegionTo( GridCoord pt )
		{
			if ( ! collision_dirty )
			{
				// The first change after a refresh starts a one-cell rectangle [pt, pt + 1); later
				// changes grow it until RefreshCollision clears the flag.
				collision_dirty_region = new GridRect( pt, pt + new GridCoord( 1, 1 ) );
			}
			else
			{
				collision_dirty_region.ExpandTo( pt );
			}

			visuals_dirty = true;
			collision_dirty = true;
		}


		void RefreshVisuals()
		{
			if ( visuals_dirty )
			{
				// The renderer is given the whole grid even when only a few cells changed.
				tile_renderer.SetTiles( grid );
				visuals_dirty = false;
			}
		}

		void RefreshCollision()
		{
			if ( collision_dirty )
			{
				UpdateCollision();
				collision_dirty = false;
			}
		}
		
		public bool MatchCollision( GridCoord coord, CollisionTypeMask mask )
		{
			if ( ! grid.Contains( coord ) )
				return false;

			GridCellType type = grid_cell_type[ (int)grid[coord] ];
			return (((int)type.col & (int)mask) != 0);
		}

		public bool IsEmpty( GridCoord coord, bool out_of_bounds_value = false )
		{
			if ( ! grid.Contains( coord ) )
				return out_of_bounds_value;

			GridCellType type = grid_cell_type[ (int)grid[coord] ];
			// DUG, ROOM and SKY count as empty. Cells outside the grid return out_of_bounds_value
			// instead.
			return (type.col == CollisionType.EMPTY || type.col == CollisionType.BG);
		}

		public bool IsEmpty( Vector3 pos, bool out_of_bounds_value = false )
		{
			// Uses the unclamped conversion so points outside the level reach the out-of-bounds
			// value rather than an edge cell.
			GridCoord coord = grid.WorldToGridCoord( transform, pos );
			return IsEmpty( coord, out_of_bounds_value );
		}

		public bool IsBuildingAt( GridCoord coord )
		{
			// Checks only direct children, whose positions are clamped to the grid, so a child
			// outside the level counts at the nearest edge cell.
			int num_kids = transform.childCount;
			for ( int ii = 0; ii < num_kids; ++ii )
			{
				Transform it = transform.GetChild( ii );
				if ( WorldToGrid( it.position ) == coord && it.GetComponent<Building>() != null )
				{
					return true;
				}
			}
			return false;
		}

		public bool IsWorksiteAt( GridCoord coord )
		{
			int num_kids = transform.childCount;
			for ( int ii = 0; ii < num_kids; ++ii )
			{
				Transform it = transform.GetChild( ii );
				if ( WorldToGrid( it.position ) == coord && it.GetComponent<PlayerCommand>() != null )
				{
					return true;
				}
			}
			return false;
		}

		public GridCoord? FindObstruction( Vector3 from, Vector3 to )
		{
			// Tests every cell in the box spanned by the two points, not just the cells the
			// segment crosses.
			GridRect rect = col_world.OverlapsCells( new AABB2( (Vector2) from, (Vector2) to ) );
			if ( rect.area == 0 )
			{
				// Line is outside level radius. Say it hit something.
				return new GridCoord( grid.width + 1, grid.height + 1 );
			}

			// Scans row by row from the bottom and returns the first solid cell found, or null
			// when all are passable.
			for ( int yy = rect.min.y; yy < rect.max.y; ++yy )
			{
				for ( int xx = rect.min.x; xx < rect.max.x; ++xx )
				{
					var coord = new GridCoord(xx, yy);
					if ( ! IsEmpty( coord ) )
					{
						return coord;
					}
				}
			}

			return null;
		}

		int NumLeylinesTouching( Vector2 pt, float dist_threshold )
		{
			int num_touching = 0;
			for ( int ii = 0; ii < leylines.Length; ++ii )
			{
				var line = leylines[ii];
				float d = line.GetDistanceFrom( pt );
				if ( d <= dist_threshold )
				{
					++num_touching;
				}
			}
			return num_touching;
		}

		int LeylineField( Vector2 pt, float thickness )
		{
			float val = 1.0f;
			bool any_near = false;

			for ( int ii = 0; ii < leylines.Length; ++ii )
			{
				var line = leylines[ii];
				float d = line.GetDistanceFrom( pt );
				// Each family within thickness contributes a falloff from 1 at the line to 0 at
				// the edge, and the falloffs multiply. For example, 0.8 × 0.7 = 0.56 rounds to 1,
				// while 0.6 × 0.6 = 0.36 rounds to 0.
				d = Mathf.Clamp( thickness - d, 0.0f, thickness ) / thickness;
				if ( d > 0 )
				{
					any_near = true;
					val *= d;
				}
			}
			
			if ( ! any_near ) val = 0.0f;
			return Mathf.RoundToInt( val );
		}

		void NormalAtCorner( GridCoord coord, ref int xn, ref int yn )
		{
			// Each solid cell of the 2 by 2 block pushes the normal away from itself. With only
			// coord and coord + (1, 0) solid, (1, 1) + (-1, 1) gives (0, 2), pointing up. Cells
			// outside the grid count as empty.
			bool tl = ! IsEmpty( coord, false );
			xn += tl ? 1 : 0;
			yn += tl ? 1 : 0;

			bool tr = ! IsEmpty( coord + new GridCoord( 0, 1 ), false );
			xn += tr ? 1 : 0;
			yn += tr ? -1 : 0;

			bool br = ! IsEmpty( coord + new GridCoord( 1, 1 ), false );
			xn += br ? -1 : 0;
			yn += br ? -1 : 0;

			bool bl = ! IsEmpty( coord + new GridCoord( 1, 0 ), false );
			xn += bl ? -1 : 0;
			yn += bl ? 1 : 0;
		}
		
		// a terrain normal is the average of nearby surface normals, te reverse of the direction is not ground
		Vector2 AverageSurfaceNormal( GridRect gr )
		{
			int xn, yn;
			xn = yn = 0;

			// Both rectangle bounds are inclusive here. An all-empty or balanced area sums to
			// zero, and normalizing that gives a zero vector.
			for ( int yy = gr.min.y; yy <= gr.max.y; ++yy )
			{
				for ( int xx = gr.min.x; xx <= gr.max.x; ++xx )
				{
					NormalAtCorner( new GridCoord(xx, yy), ref xn, ref yn );
				}
			}

			return new Vector2( xn, yn ).normalized;
		}
		
		public Vector2 SurfaceNormalAtPoint( Vector2 pt )
		{
			Vector2 vary = new Vector2( 0.6f, 0.6f );
			// Spans cells roughly 0.6 world units either side of the point, shifted down-left by
			// one so NormalAtCorner's +1 neighbours cover the far side.
			GridRect axes = new GridRect(
				grid.WorldToGridIsect( transform, pt - vary ) - GridCoord.ONE,
				grid.WorldToGridIsect( transform, pt + vary ) - GridCoord.ONE );

			return AverageSurfaceNormal( axes );
		}
		
		
		// overrides MonoBehaviour
		void Update()
		{
			// Tile rebuilds happen at most once per rendered frame, however many cells changed.
			RefreshVisuals();
		}
		
		void FixedUpdate()
		{
			// Collision is rebuilt before falling bodies step, so they see this frame's terrain
			// edits.
			RefreshCollision();
			falling_bodies.FixedUpdate( Time.fixedDeltaTime );
		}

		void OnDrawGizmosSelected()
		{
			// Collision grid gizmos need the "line2d.world" channel enabled and play mode, since
			// col_world is only created in Awake.
			if ( Util.channel_enabled["line2d.world"] && Application.isPlaying )
			{
				col_world.DrawGridGizmos();
			}

			for ( int xx = 0; xx < grid.width; ++ xx )
			{
				// World x of the column center. With scale 1 and local x -64, column 0 gives
				// -63.5.
				float xpos = ((xx + 0.5f) * transform.localScale.x) + transform.localPosition.x;
				float ypos = SurfaceAt(xpos) + transform.localScale.y;

				Vector2 pos = new Vector2( xpos, ypos );
				Vector2 norm = SurfaceNormalAtPoint( pos );

				Gizmos.color = Color.blue;
			}
		}
	}
}
