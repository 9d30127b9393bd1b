/*
 * Draws the camera-visible part of a byte grid as one dynamic mesh of unit quads, with each byte
 * selecting a Tileset for depth and UVs. Buffers are sized from the camera's view in cells and
 * only grow, and the indices are rebuilt on each growth. Every LateUpdate resizes if needed, fills
 * vertices, fills UVs, then uploads all three. SetTiles must supply a grid before the first
 * LateUpdate.
 */
using LANDAREL;

using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL
{
  [AddComponentMenu("LandaRel/Tile Renderer 2D")]
  public class TileRenderer2D : MonoBehaviour
  {
    public Transform grid_tf;
    Grid<byte> grid;
    int tiles_wide, tiles_high;
    public Tileset[] tilesets;

    Mesh mesh;
    MeshFilter mesh_filter;
    Vector3[] verts;
    Vector2[] uvs;
    int[] indices;

    public bool clamp_tile_indices = true;

    GridRect VisibleRect
    {
      get
      {
        // If the camera does not overlap the grid, the result is GridRect.ZERO, so both fill loops
        // run no iterations.
        return WorldRectToGridRect(grid_tf, grid, GetOrthoCameraWorldRect(WorldCamera))
          .Intersection(grid.rect)
          .GetValueOrDefault(GridRect.ZERO);
      }
    }

    void Awake()
    {
      mesh_filter = GetComponent<MeshFilter>();
      mesh = mesh_filter.mesh;
      mesh.Clear();
      mesh.MarkDynamic();
      // Each tileset's UV table is built here, before any GetTileUVRect lookup.
      for(var i = 0; i < tilesets.Length; i++) tilesets[i].Init();
    }

    Camera WorldCamera { get { return Camera.main; } }

    void Start()
    {
      OnCameraResize();  // this will resize the grid if needed, since we might not be in the starting grid size
    }

    AABB2 GetOrthoCameraWorldRect(Camera cam)
    {
      Vector2 delta = new Vector2(
        cam.orthographicSize * cam.aspect, cam.orthographicSize);
      Vector2 center = cam.transform.position;
      return new AABB2(center - delta, center + delta);
    }

    GridCoord GetOrthoCameraSize(Transform tf, Camera cam)
    {
      Vector2 scale = tf.lossyScale;
      Vector2 world_size = new Vector2(2 * cam.orthographicSize * cam.aspect, 2 * cam.orthographicSize);
      // account for scales other than 1.0f
      world_size.x /= scale.x;
      world_size.y /= scale.y;
      // For example, orthographic size 5, aspect 1.6 and scale 1 give a 16×10 view and 18×12
      // cells. The +2 covers partial cells at both edges.
      GridCoord size_in_cells = new GridCoord(Mathf.FloorToInt(world_size.x) + 2,
        Mathf.FloorToInt(world_size.y) + 2);
      return size_in_cells;
    }

    GridRect WorldRectToGridRect(Transform tf, Grid<byte> grid, AABB2 rect)
    {
      var res = new GridRect(grid.WorldToGridCoord(tf, rect.min),
        grid.WorldToGridCoord(tf, rect.max)).Inclusive();
      return res;
    }

    // called whenever the camera changes size
    public void OnCameraResize()
    {
      GridCoord camera_size = GetOrthoCameraSize(grid_tf, WorldCamera);
      int new_tiles_wide = camera_size.x;
      int new_tiles_high = camera_size.y;
      // A smaller camera keeps the larger arrays, and UpdateVertices zeroes the unused tail. The
      // new arrays are refilled later in the same frame.
      if (new_tiles_wide > tiles_wide || new_tiles_high > tiles_high)
      {
        tiles_wide = new_tiles_wide;
        tiles_high = new_tiles_high;
        uvs = new Vector2[tiles_wide * tiles_high * 4];
        verts = new Vector3[tiles_wide * tiles_high * 4];
        InitQuadIndices();
      }
    }

    void UpdateVertices()
    {
      // Fill array of visible quads with vertices
      var vis = VisibleRect;
      int vidx = 0;
      // The x-outer, y-inner order and the empty-tileset skip must match UpdateTileInstances, so
      // that each UV lands on the same slot as its vertex.
      for (int xx = vis.min.x; xx < vis.max.x; xx++)
      {
        for (int yy = vis.min.y; yy < vis.max.y; yy++)
        {
          var ts = TilesetAt(xx, yy);
          if (ts.tile_variants.Length == 0) continue;

          var tile_corner = new Vector2(xx, yy);
          AABB2 quad = new AABB2(tile_corner, tile_corner + Vector2.one);
          quad.GetCornersCCW(ts.z_depth, out verts[vidx], out verts[vidx + 1], out verts[vidx + 2], out verts[vidx + 3]);
          vidx += 4;
        }
      }
      // Zeroing the leftover slots collapses stale quads from earlier frames into degenerate
      // triangles.
      for (int ii = tiles_wide * tiles_high * 4; vidx < ii; vidx++)
      {
        verts[vidx] = Vector3.zero;
      }
      Vector3 center = new Vector3(grid.width / 2f, grid.height / 2f, 0);
      // The bounds span the whole grid in cell units, not just the visible part.
      mesh.bounds = new Bounds(center, center * 2f);
    }

    void InitQuadIndices()
    {
      // Each quad gets six indices forming two triangles that share the edge from corner 0 to
      // corner 3, matching four vertices per cell.
      indices = new int[tiles_wide * tiles_high * 6];
      int triidx = 0;
      int vert_idx = 0;
      for (int ii = 0; ii < tiles_wide; ii++)
      {
        for (int jj = 0; jj < tiles_high; jj++)
        {
          indices[triidx++] = vert_idx;
          indices[triidx++] = vert_idx + 2;
          indices[triidx++] = vert_idx + 3;
          indices[triidx++] = vert_idx + 0;
          indices[triidx++] = vert_idx + 3;
          indices[triidx++] = vert_idx + 1;

          vert_idx += 4;
        }
      }
    }

    public void SetTiles(Grid<byte> grid)
    {
      this.grid = grid;
    }

    void LateUpdate()
    {
      this.OnCameraResize();  // this will resize the grid if needed
      UpdateVertices();
      UpdateTileInstances();
    }

    private Tileset TilesetAt(int xx, int yy)
    {
      // Choose the appropriate tileset
      byte t = grid[xx, yy];
      // Out-of-range bytes fall back to the last tileset. For example, with 3 tilesets a value of
      // 7 uses tileset 2. With clamping off, the array lookup throws instead.
      if (clamp_tile_indices && t >= tilesets.Length) t = (byte)(tilesets.Length - 1);
      Tileset ts = tilesets[t];
      return ts;
    }

    private void UpdateTileInstances()
    {
      var vis = VisibleRect;
      int vidx = 0;
      for (int xx = vis.min.x; xx < vis.max.x; xx++)
      {
        for (int yy = vis.min.y; yy < vis.max.y; yy++)
        {
          var ts = TilesetAt(xx, yy);
          if (ts.tile_variants.Length == 0) continue;

          // Draw the appropriate tile into the appropriate cut-position
          ts.GetTileUVRect(xx, yy, grid.width).GetCornersCCW(out uvs[vidx], out uvs[vidx + 1], out uvs[vidx + 2], out uvs[vidx + 3]);
          vidx += 4;
        }
      }

      // Copy to mesh
      mesh.vertices = verts;
      // Vertices go in before triangles, so that after growth no index refers past the mesh's
      // current vertex count.
      mesh.triangles = indices;
      mesh.uv = uvs;
    }
  }
}
