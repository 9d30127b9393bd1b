/*
 * Runs the Line and Polygon self-tests, which log to the console, on construction.
 */
using UnityEngine;
using States;

namespace Geometry {
	public class GeometryTest : State {
	
		public GeometryTest() {
			Line.test();
			Polygon.test();
			
		}
	
		
		
	}
}
