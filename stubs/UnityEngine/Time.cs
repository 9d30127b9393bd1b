// Stand-in for UnityEngine.Time: frames of 1/60 s, timeScale, unscaled time, FixedUpdate at 50 Hz.
namespace UnityEngine
{
    public static class Time
    {
        public static float frameDeltaTime = 1f / 60f;   // the runner's frame length (Unity measures it)
        internal static bool in_fixed;
        static float delta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity measures real wall-clock time, but here it is the simulated unscaled time,
        /// advanced by frameDeltaTime each frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - level_load_time; } }
        internal static float level_load_time;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float deltaTime { get { return in_fixed ? fixedDeltaTime : delta; } }
        public static float unscaledDeltaTime { get { return in_fixed ? fixedDeltaTime : frameDeltaTime; } }
        /// <summary>
        /// Unity smooths over recent frames, but here it returns deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float captureFramerate { get; set; }

        internal static void BeginFrame()
        {
            frameCount++;
            delta = frameDeltaTime * timeScale;
            time += delta;
            unscaledTime += frameDeltaTime;
        }
        internal static void Reset()
        {
            time = unscaledTime = fixedTime = level_load_time = 0;
            frameCount = 0;
            timeScale = 1; fixedDeltaTime = 0.02f; delta = 0;
        }
    }
}
