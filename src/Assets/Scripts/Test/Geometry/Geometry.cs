/*
 * Builds collision polygons from a sprite's alpha channel with a marching-squares lookup. For each
 * grid cell it samples four corner pixels and turns them into a 4-bit index. It clones the
 * matching template from the static solids table, places it in the cell and slides the
 * edge-midpoint vertices onto the alpha boundary. It then scales the polygon to pixels, centers it
 * on the texture, enlarges it by 1.9 and rotates it by angle. The cut edge of each cell is also
 * kept in segs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Geometry {
	
	public class Geometry {
		
		public List<Polygon> polygons;
		private static List<Polygon> solids = null;
		public List<Line> segs;
		public float angle;
		
		public Geometry(Sprite sprite, int grid_resolution = 32, float angle = 0) {
		
			this.angle = angle;

			// solids is static, so the first instance builds the table and all later instances
			// share it.
			if(solids == null)
				buildSolids();
			
			generateGeometry(sprite,grid_resolution);
			
		}
		
		public override string ToString() {
			string res = System.String.Empty;
			
			foreach(Polygon p in polygons)
				res += p.ToString() + "\n";
			
			return res;
		}
		
		public void draw() {
			for(int i = 0; i < polygons.Count; i++) {
				Polygon p = polygons[i];
				for(int j = 0; j < p.vertices.Count; j++) {
					Vector3 from = new Vector3(p.vertices[j].x,p.vertices[j].y,5);
					Vector3 to = new Vector3(p.vertices[(j+1)%p.vertices.Count].x,p.vertices[(j+1)%p.vertices.Count].y,5);
					Debug.DrawLine(from,to);
				}
			}
		}
		
		/// <summary>
		/// Maps each vertex (x,y) to (-y,x), a quarter turn; for example, (1,0) becomes (0,1).
		/// </summary>
		private Polygon rotated(Polygon old) {
			Polygon result = old.clone();
			for(int k = 0; k < result.vertices.Count; k++) {
				result.vertices[k] = new Vect2f(-result.vertices[k].y,result.vertices[k].x);
			}
			result.setVertices(result.vertices);
			return result;
		}
		
		/// <summary>
		/// The table is indexed by tl*8+tr*4+bl*2+br, with shapes in -1..1 cell space. The listed
		/// shapes are rotated to fill most null slots, for example 1 to 2 to 8 to 4. Slot 0 stays
		/// null, and generateGeometry skips it.
		/// </summary>
		private void buildSolids() {
			solids = new List<Polygon>() {
				null,
				new Polygon(new List<Vect2f>() { new Vect2f(1,0), new Vect2f(1,1), new Vect2f(0,1) }),
				null,
				new Polygon(new List<Vect2f>() { new Vect2f(-1,0), new Vect2f(1,0), new Vect2f(1,1), new Vect2f(-1,1) }),
				null,
				null,
				null,
				new Polygon(new List<Vect2f>() { new Vect2f(-1,0), new Vect2f(0,-1), new Vect2f(1,-1), new Vect2f(1,1), new Vect2f(-1,1) }),
				null,
				new Polygon(new List<Vect2f>() { new Vect2f(-1,0), new Vect2f(0,-1), new Vect2f(1,0), new Vect2f(1,1), new Vect2f(0,1), new Vect2f(-1,0) }),
				null,
				null,
				null,
				null,
				null,
				new Polygon(new List<Vect2f>() { new Vect2f(-1,-1), new Vect2f(1,-1), new Vect2f(1,1), new Vect2f(-1,1) })
			};
			
			solids[2] = rotated(solids[1]);
			solids[8] = rotated(solids[2]);
			solids[4] = rotated(solids[8]);
			
			solids[10] = rotated(solids[3]);
			solids[12] = rotated(solids[10]);
			solids[5] = rotated(solids[12]);
			
			solids[6] = rotated(solids[9]);
			solids[11] = rotated(solids[7]);
			solids[14] = rotated(solids[11]);
			solids[13] = rotated(solids[14]);
			
			
		}
		
		private bool solidAt(Sprite s, Vect2f pixel) {
			return solidAt(s,new Vect2i((int)pixel.x,(int)pixel.y));
		}
		
		/// <summary>
		/// Coordinates are clamped into the texture, so samples past an edge read the edge pixel;
		/// any nonzero alpha counts as solid.
		/// </summary>
		private bool solidAt(Sprite s, Vect2i pixel) {
			// bound the pixel
			if(pixel.x < 0) pixel.x = 0;
			if(pixel.y < 0) pixel.y = 0;
			if(pixel.x >= s.texture.width) pixel.x = s.texture.width-1;
			if(pixel.y >= s.texture.height) pixel.y = s.texture.height-1;
			return s.texture.GetPixel(pixel.x,pixel.y).a != 0;
		}
		
		private Polygon formFit(Polygon input, float grid_size, Sprite source) {
			List<Vect2f> vertices = new List<Vect2f>();
			foreach(Vect2f v in input.vertices) {
				float start, end, mid;
				bool start_o, end_o, mid_o;
				Vect2f modified = v;
				// A vertex with an integer x is a midpoint on a top or bottom side, so the search
				// runs along x within half a cell. Each pass moves whichever end matches the
				// midpoint's solidity. The loop stops at one pixel of width, which takes three
				// halvings at grid size 8.
				if(v.x == (int)v.x) { // bounded vertically
					start = v.x-0.5f;
					end = v.x+0.5f;
					
					do {
						mid = (start+end)/2;
						start_o = solidAt(source,new Vect2f(start,v.y)*grid_size);
						end_o = solidAt(source,new Vect2f(end,v.y)*grid_size);
						mid_o = solidAt(source,new Vect2f(mid,v.y)*grid_size);
						if(start_o == mid_o) start = mid;
						if(end_o == mid_o) end = mid;
					} while(Mathf.Abs(start-end) > 1f/grid_size);
					
					modified = new Vect2f((start+end)/2,v.y);
				} else if(v.y == (int)v.y) { // bounded horizontally
					start = v.y-0.5f;
					end = v.y+0.5f;
					
					do {
						mid = (start+end)/2;
						start_o = solidAt(source,new Vect2f(v.x,start)*grid_size);
						end_o = solidAt(source,new Vect2f(v.x,end)*grid_size);
						mid_o = solidAt(source,new Vect2f(v.x,mid)*grid_size);
						if(start_o == mid_o) start = mid;
						if(end_o == mid_o) end = mid;
					} while(start_o != end_o && Mathf.Abs(start-end) > 1f/grid_size);
					
					modified = new Vect2f(v.x,(start+end)/2);
				}
				
				vertices.Add(modified);
			}
			return new Polygon(vertices);
			
		}
		
		private void generateGeometry(Sprite source, int grid_size = 64) {
			
			polygons = new List<Polygon>();
			segs = new List<Line>();
			
			for(int i = 0; i < source.texture.width/grid_size; i++) {
				for(int j = 0; j < source.texture.height/grid_size; j++) {
					// Cell (i,j) is centered on pixel (i,j)*grid_size. For grid 8 and cell (2,3),
					// the corners sit at x 4 and 12 and at y 20 and 28. Integer division drops any
					// leftover pixels.
					var tl = solidAt(source,new Vect2f(i*grid_size-grid_size/2,j*grid_size-grid_size/2));
					var tr = solidAt(source,new Vect2f(i*grid_size+grid_size/2,j*grid_size-grid_size/2));
					var bl = solidAt(source,new Vect2f(i*grid_size-grid_size/2,j*grid_size+grid_size/2));
					var br = solidAt(source,new Vect2f(i*grid_size+grid_size/2,j*grid_size+grid_size/2));
					
					var num = (tl?8:0)+(tr?4:0)+(bl?2:0)+(br?1:0);
					
					if(num == 0) continue;
					
					var p = solids[num].clone();
					
					int seg = -1;
					
					// Records the edge whose two ends each have a zero coordinate, meaning both
					// ends are side midpoints. For template 1 that is the closing edge
					// (0,1)-(1,0), so seg is 2. A second such edge is traced, and the last one
					// found wins.
					for(int k = 0; k < p.vertices.Count; k++) {
						var a = p.vertices[k];
						var b = p.vertices[(k+1)%p.vertices.Count];
						if(a.x == 0 || a.y == 0) { // at least one of them is non-interior
							if(b.x == 0 || b.y == 0) { // at least one of them is non-interior
								if(seg != -1) Tools.trace(seg,k,p);
								seg = k;
							}
						}
					}
					
					p.scale(0.5f); // dimensions are twice as big as they should be
					
					p.translate(new Vect2f(i,j));
					
					p = formFit(p,grid_size,source);
					
					p.scale(grid_size);
					
					p.translate(-new Vect2f(source.texture.width,source.texture.height)/2);
					
					p.scale(1.9f);
					
					polygons.Add(p);
					
					polygons[polygons.Count-1].rotate(angle);
					
					if(seg != -1) {
						// formFit keeps the vertex count and order, so seg still indexes the same
						// edge after all the transforms.
						segs.Add(new Line(p.vertices[seg], p.vertices[(seg+1)%p.vertices.Count]));
					}
					
				}
			}
			
			string pst = this.ToString();
			// The replacements strip the dump's bracket markers and put an f before each comma for
			// logging.
			pst = pst.Replace("[ <","").Replace("> <",",").Replace(">]",",").Replace("><",",").Replace(",","f,");
			Tools.trace(pst);
			
			
		}
		
	}
}
