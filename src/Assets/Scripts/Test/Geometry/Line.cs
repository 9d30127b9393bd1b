using UnityEngine;

namespace Geometry {
	public struct Line {
		
		public Vect2f point;			/// A point on this line
		public Vect2f normal;			/// For the line defined by point & other_point, the normal vector

		public Vect2f other_point;		/// This point is only used for debugging. Do not use it for anything else

		public Line(Vect2f start, Vect2f end) {
			point = start;
			other_point = end;
			// Unit length, so signed distances come out in world units.
			normal = (start-end).perpendicular().normalized();
		}
		
		public static void test() {
			
			var l = new Line(new Vect2f(-1,0), new Vect2f(1,0));
			Debug.Log(l.signedDistance(Vect2f.zero));
			Debug.Log(l.signedDistance(new Vect2f(.5f,1)));
			Debug.Log(l.signedDistance(new Vect2f(200.5f,-.75f)));
			Debug.Log(l.signedDistance(new Vect2f(.5f,1),new Vect2f(0.5f,0.5f)));
			Debug.Log(l.signedDistance(new Vect2f(.5f,-1),new Vect2f(0.5f,0.5f)));
			var interest = l.intersection(new Vect2f(.1f,-1),new Vect2f(.2f,1));
			Debug.Log(interest.x + "," + interest.y);
			interest = l.intersection(new Vect2f(-10,-10),new Vect2f(10,10));
			Debug.Log(interest.x + "," + interest.y);
			
		}
		
		/// How much one must go along the normal to get from the line to the point
		public float signedDistance(Vect2f center) {
			return signedDistance(center,Vect2f.zero);
		}
		
		/// <summary>
		/// Dot product with the normal. The line is first pushed along the normal by the normal
		/// scaled per axis by size. For example, normal (0,1) with size (0.5,0.5) moves it 0.5.
		/// </summary>
		public float signedDistance(Vect2f center, Vect2f size) {
			return normal * (center - new Vect2f(point.x + normal.x*size.x, point.y + normal.y*size.y));
		}
		
		public float distance(Vect2f center) {
			return Mathf.Abs(signedDistance(center));
		}
		
		public float distance(Vect2f center, Vect2f size) {
			return Mathf.Abs(signedDistance(center,size));
		}

		public Vect2f intersection(Vect2f start, Vect2f end) {
			var start_d = signedDistance(start);
			var end_d = signedDistance(end);
			var start_ad = Mathf.Abs(start_d);
			var end_ad = Mathf.Abs(end_d);
			// Opposite sides: interpolate by distance ratio. With distances -1 and 3, the result
			// is a quarter of the way from start. Unity's Mathf.Sign returns 1 for zero.
			if(Mathf.Sign(start_d) != Mathf.Sign(end_d)) {
				return start + (end-start) * start_ad / (start_ad+end_ad);
			}
			// Same side: extends the segment past end to where the distance reaches zero. When
			// both distances are equal the divisor is zero.
			var length = start.distance(end);
			return start + (end-start).normalized() * (length + end_ad*length/(start_ad-end_ad));
		}
		
	}
	
}
