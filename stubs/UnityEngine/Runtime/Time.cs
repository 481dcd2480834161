// Stand-in for UnityEngine (Unity engine core): Time, advanced by the frame loop in fixed steps.
namespace UnityEngine
{
    public static class Time
    {
        public static float captureDeltaTime { get; set; } = 1f / 60f;
        internal static double timeD, unscaledD, fixedD, levelLoadD;

        public static float time => (float)timeD;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : captureDeltaTime * timeScale;
        public static float unscaledTime => (float)unscaledD;
        public static float unscaledDeltaTime => captureDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Unlike Unity, which reads the real clock, this gives the frame-stepped unscaled time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledD;
        public static float timeSinceLevelLoad => (float)(timeD - levelLoadD);

        internal static bool inFixedStep;

        internal static void Reset()
        {
            timeD = unscaledD = fixedD = levelLoadD = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
