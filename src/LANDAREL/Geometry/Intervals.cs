/*
 * Number ranges kept as min and max. Intervali holds only its two ints, while Intervalf adds size,
 * a random point, proportion and intersection.
 */
using System;
using UnityEngine;

namespace LANDAREL
{
	public struct Intervali
	{
		public int min;
		public int max;

		public Intervali(int min, int max)
		{
			this.min = min;
			this.max = max;
		}
	}

	public struct Intervalf
	{
		public float min;
		public float max;

		public Intervalf(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public float size { get { return max - min; } }

		public float RandomPt()
		{
			// For floats, Unity's Random.Range can return either end and draws from the shared
			// Unity generator.
			return UnityEngine.Random.Range(min, max);
		}

		// Where v lies from min (0) to max (1).
		public float Proportion(float v)
		{
			return (v - min) / (max - min);
		}

		public Intervalf? Intersection(Intervalf o)
		{
			float lo = Math.Max(min, o.min), hi = Math.Min(max, o.max);
			if (hi < lo)
				return null;
			return new Intervalf(lo, hi);
		}
	}
}
