/*
 * Stores a fixed-size 2D grid of cells in one row-major array that protobuf-net can serialize.
 * Helpers index, fill, count and clamp cells, and map cells to and from Unity world space through
 * a Transform. Fill and CountCellsIf walk each rectangle from min up to, but not including, max.
 */
using System;
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
	// A 2D grid of CELL values.
	[ProtoContract]
	public struct Grid<CELL>
	{
		[ProtoMember(1)]
		public int width;
		[ProtoMember(2)]
		public int height;
		/// <summary>
		/// OverwriteList makes deserialization replace the array rather than add to it.
		/// </summary>
		[ProtoMember(3, OverwriteList=true)]
		CELL[] cells;

		public Grid(int width, int height)
		{
			this.width = width;
			this.height = height;
			cells = new CELL[width*height];
		}

		public Grid(int width, int height, CELL[] cells)
		{
			this.width = width;
			this.height = height;
			this.cells = cells;
		}

		public GridRect rect
		{
			get {
				return new GridRect(GridCoord.ZERO, new GridCoord(width,height));
			}
		}

		public CELL this[int xx,int yy]
		{
			get { 
				// Row-major: with width 10, cell (3,2) is index 23.
				return cells[yy*width+xx]; 
			}
			set { 
				cells[yy*width+xx] = value;
			}
		}

		public CELL this[GridCoord coord]
		{
			get { return this[coord.x, coord.y]; }
			set { this[coord.x, coord.y] = value; }
		}

		public void Clear(CELL val) {
			for (int ii=0,size = cells.Length; ii < size; ++ii) {
				cells[ii] = val;
			}
		}
		
		public GridCoord ClampToBounds(GridCoord coord) {
			// Clamps to the last valid cell, at width-1 and height-1.
			return new GridRect(
									GridCoord.ZERO, new GridCoord(width-1, height-1)
			           ).Clamp(coord);
		}

		public GridRect ClampToBounds(GridRect rect) {
			GridRect bounds = new GridRect(GridCoord.ZERO, new GridCoord(width, height));
			GridRect? isect = bounds.Intersection(rect);
			if (isect.HasValue) {
				return isect.Value;
			}
			// A rect lying wholly outside the grid yields GridRect.ZERO.
			return GridRect.ZERO;
		}

		public bool Contains(GridCoord coord) {
			return coord.x >= 0 && coord.x < width
				&& coord.y >= 0 && coord.y < height;
		}

		public bool Contains(GridRect rect) {
			// Both corners are tested as cells.
			return Contains(rect.min) && Contains(rect.max);
		}

		#region Map back and forth between Unity coordinates and grid coordinates	
		public GridCoord WorldToGridCoord(Transform transform, Vector3 pos)
		{
			Vector3 grid_pos = transform.InverseTransformPoint(pos);
			// The int cast truncates toward zero, so a local -0.5 maps to cell 0, just as 0.5
			// does.
			return new GridCoord((int)grid_pos.x, (int)grid_pos.y);
		}

		public GridCoord WorldToGridIsect(Transform transform, Vector3 pos)
		{
			Vector3 grid_pos = transform.InverseTransformPoint(pos);
			// Adding 0.5 before truncating picks the nearest grid-line intersection for
			// non-negative local positions, so 2.6 gives 3.
			return new GridCoord((int)(grid_pos.x+0.5f), (int)(grid_pos.y+0.5f));
		}
		
		public Vector3 GridCoordToWorld(Transform tf, GridCoord coord)
		{
			Vector3 local = new Vector3(coord.x, coord.y, 0);
			return tf.TransformPoint(local);
		}
		
		public Vector3 GridCenterToWorld(Transform tf, GridCoord coord)
		{
			Vector3 local = new Vector3(coord.x, coord.y, 0);
			// Offsets by half a cell to reach the cell's center.
			local.x += 0.5f;
			local.y += 0.5f;
			return tf.TransformPoint(local);
		}
		#endregion
		
		public void Fill(GridRect rect, CELL val) {
			for (int yy = rect.min.y; yy < rect.max.y; ++yy)
			{
				for (int xx = rect.min.x; xx < rect.max.x; ++xx)
				{
					this[xx, yy] = val;
				}
			}
		}

		public int CountCellsIf(GridRect range, Predicate<CELL> fn) 
		{
			int sum = 0;
			for (int yy = range.min.y; yy < range.max.y; ++yy)
			{
				for (int xx = range.min.x; xx < range.max.x; ++xx)
				{
					if (fn(this[xx,yy])) {
						sum += 1;
					}
				}
			}
			return sum;
		}
	}
}
