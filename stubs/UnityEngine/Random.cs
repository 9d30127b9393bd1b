// Stand-in for UnityEngine.Random: seedable, Range with an exclusive int max and an inclusive float max.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);
        public struct State { internal int seed; internal int draws; }
        static int seed_now, draws;

        /// <summary>
        /// Numbers come from System.Random, so a given seed yields a different sequence here than
        /// Unity's own generator would.
        /// </summary>
        public static void InitState(int seed) { seed_now = seed; draws = 0; rng = new System.Random(seed); }
        [Obsolete] public static int seed { get { return seed_now; } set { InitState(value); } }
        public static State state
        {
            get { return new State { seed = seed_now, draws = draws }; }
            set { InitState(value.seed); for (int i = 0; i < value.draws; i++) Next(); }
        }
        static double Next() { draws++; return rng.NextDouble(); }

        public static float value { get { return (float)Next(); } }
        public static int Range(int min, int max) { return max <= min ? min : min + (int)(Next() * (max - min)); }
        public static float Range(float min, float max) { return min + (float)Next() * (max - min); }
        public static Vector2 insideUnitCircle { get { float a = value * 2 * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
        public static Vector3 onUnitSphere { get { float z = Range(-1f, 1f), a = value * 2 * Mathf.PI, r = Mathf.Sqrt(1 - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }
        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
        public static Color ColorHSV() { return Color.HSVToRGB(value, value, value); }
    }
}
