// Stand-in for Unity's Time: a simulated clock that StandIn.Engine advances frame by frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_DeltaTime;
        internal static bool s_InFixedUpdate;
        public static float deltaTime { get { return s_InFixedUpdate ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// This value is not smoothed here, unlike Unity, and equals deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }
}
