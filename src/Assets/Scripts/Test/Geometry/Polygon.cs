/*
 * Stores a polygon as a vertex list plus derived edge lines and bounds. Every mutator edits the
 * list in place and then calls setVertices, which rebuilds the lines and bounds, so they never go
 * stale. contains treats the polygon as the set of points no more than 0.001 in front of every
 * line. intersection uses the same signed distances to find where a moving point or box first
 * touches the polygon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Geometry
{
	
	public class Polygon {
		
		public List<Vect2f> vertices;
		public List<Line> lines;
		public Rect bounds;
		
		public Polygon(List<Vect2f> vertices) {
			setVertices(vertices);
		}

		public override string ToString() {
			string res = "[ ";
			// Writes a fan of triangles from vertex 0, so n vertices give n-2 triples.
			for(int i = 1; i < vertices.Count-1; i++) {
				res += vertices[0] + " " + vertices[i] + " " + vertices[i+1];
			}
			return  res + "]";
		}
		
		/// <summary>
		/// A new list is built so that in-place edits on the copy leave this polygon's list alone.
		/// </summary>
		public Polygon clone() {
			List<Vect2f> vertices = new List<Vect2f>();
			foreach(Vect2f v in this.vertices) {
				vertices.Add(v);
			}
			return new Polygon(vertices);
		}

		public void rotate(float by) {
			for(int i = 0; i < vertices.Count; i++) {
				vertices[i] = new Vect2f(
					vertices[i].x*Mathf.Cos(by) - vertices[i].y*Mathf.Sin(by),
					vertices[i].x*Mathf.Sin(by) + vertices[i].y*Mathf.Cos(by)
				);
			}
			setVertices(vertices);
		}

		public static void test() {
			
			List<Vect2f> points = new List<Vect2f>();
			points.Add(new Vect2f(0,-1));
			points.Add(new Vect2f(0,1));
			points.Add(new Vect2f(1,0));
			Polygon poly = new Polygon(points);
			var centr = poly.centroid();
			Debug.Log(centr.x + "," + centr.y);
			foreach(var v in poly.vertices) {
				Debug.Log(v.x + "," + v.y);
			}
			poly.flipChirality();
			foreach(var v in poly.vertices) {
				Debug.Log(v.x + "," + v.y);
			}
			Debug.Log(poly.contains(new Vect2f(0,0)));
			Debug.Log(poly.contains(new Vect2f(0,-2)));
			Debug.Log(poly.contains(new Vect2f(.2f,-.5f)));
			Debug.Log(poly.contains(new Vect2f(.9f,0)));
			Debug.Log(poly.contains(new Vect2f(0,.9f)));
			Debug.Log(poly.contains(new Vect2f(.5f,.9f)));
			var interest = poly.intersection(new Vect2f(.2f,-1),new Vect2f(0,2)).second;
			Debug.Log(interest.Value.x + "," + interest.Value.y);
			interest = poly.intersection(new Vect2f(-2,.1f),new Vect2f(3,0)).second;
			Debug.Log(interest.Value.x + "," + interest.Value.y);
			interest = poly.intersection(new Vect2f(.2f,-1),new Vect2f(0,2), new Vect2f(0.5f,0.5f)).second;
			Debug.Log(interest.Value.x + "," + interest.Value.y);
			interest = poly.intersection(new Vect2f(-2,.1f),new Vect2f(3,0), new Vect2f(0.5f,0.5f)).second;
			Debug.Log(interest.Value.x + "," + interest.Value.y);
		}

		public void setVertices(List<Vect2f> vertices) {
			
			// Keeps the given list itself rather than a copy; vertices[0] is read, so an empty
			// list throws.
			this.vertices = vertices;
			lines = new List<Line>();
			
			bool[] bounds = new bool[4];
			Vect2f min = vertices[0], max = vertices[0];
		
			for(int i = 0; i < vertices.Count; i++) {
				var v = vertices[i];
				
				if(v.x < min.x) min.x = v.x;
				if(v.y < min.y) min.y = v.y;
				if(v.x > max.x) max.x = v.x;
				if(v.y > max.y) max.y = v.y;
				
				var l = new Line(v,vertices[(i+1)%vertices.Count]);
				lines.Add(l);
				if(l.normal.x == 1) bounds[0] = true;
				if(l.normal.y == 1) bounds[1] = true;
				if(l.normal.x == -1) bounds[2] = true;
				if(l.normal.y == -1) bounds[3] = true;
			}
			// For each bounding-box side that no edge normal matches exactly, a line along that
			// side is appended through max or min, so contains also clips to the box.
			if(!bounds[0]) lines.Add(new Line(max,max+new Vect2f(0,1)));
			if(!bounds[1]) lines.Add(new Line(max,max+new Vect2f(-1,0)));
			if(!bounds[2]) lines.Add(new Line(min,min+new Vect2f(0,-1)));
			if(!bounds[3]) lines.Add(new Line(min,min+new Vect2f(1,0)));
			this.bounds = new Rect(min.x, min.y, max.x-min.x, max.y-min.y);
		}
		
		public void flipChirality() {
			vertices.Reverse();
			setVertices(vertices);
		}
		
		/// <summary>
		/// This is a plain average of the vertices, not the area centroid; for the test triangle it
		/// gives (1/3,0).
		/// </summary>
		public Vect2f centroid() {
			Vect2f result = Vect2f.zero;
			for(int i = 0; i < vertices.Count; i++) {
				result += vertices[i];
			}
			return result / vertices.Count;
		}
		
		public bool contains(Vect2f center) {
			return contains(center,Vect2f.zero);
		}
		
		public bool contains(Vect2f center, Vect2f size) {
			for(int i = 0; i < lines.Count; i++) {
				// size shifts each line's point by normal times size per axis, and the 0.001
				// margin lets points on an edge count as inside.
				if(lines[i].signedDistance(center,size) > 0.001) return false;
			}
			return true;
		}
		
		public void scale(float by) {
			for(int i = 0; i < vertices.Count; i++) {
				vertices[i] *= by;
			}
			setVertices(vertices);
		}
		
		public void translate(Vect2f by) {
			for(int i = 0; i < vertices.Count; i++) {
				vertices[i] += by;
			}
			setVertices(vertices);
		}
		
		public Pair<Line?,Vect2f?> intersection(Vect2f start, Vect2f motion) {
			return intersection(start,motion,Vect2f.zero);
		}
		
		public Pair<Line?,Vect2f?> intersection(Vect2f start, Vect2f motion, Vect2f size) {
			// A start that is already inside is its own hit, with no line.
			if(contains(start,size)) return new Pair<Line?,Vect2f?>(null,start);
			for(int i = 0; i < lines.Count; i++) {
				var l = lines[i];
				var sd = l.signedDistance(start,size);
				var ed = l.signedDistance(start+motion,size);
				if(sd > -0.001 && ed < 0.001 && sd != ed) {
					// sd/(sd-ed) is the fraction of the motion that reaches the crossing: sd 2 and
					// ed -2 give halfway.
					Vect2f res = start + motion/(sd-ed)*sd;
					if(contains(res,size)) return new Pair<Line?,Vect2f?>(lines[i],res);
				}
			}
			// This second pass repeats the scan with a tighter 0.0001 tolerance, and only when the
			// motion ends inside.
			if(contains(start+motion,size)) { // if the center is in the polygon, we may be fast moving through
				for(int i = 0; i < lines.Count; i++) {
					var l = lines[i];
					var sd = l.signedDistance(start,size);
					var ed = l.signedDistance(start+motion,size);
					if(sd > -0.0001 && ed < 0.0001 && sd != ed) {
						Vect2f res = start + motion/(sd-ed)*sd;
						if(contains(res,size)) return new Pair<Line?,Vect2f?>(lines[i],res);
					}
				}
			}
			// Both values null means no hit.
			return new Pair<Line?,Vect2f?>(null,null);
		}
		
	}
}
