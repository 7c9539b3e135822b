// Stand-in for Unity's Time: game time advanced by a fixed step per frame (EngineHost.FrameDelta), scaled by timeScale.
namespace UnityEngine
{
    public class Time
    {
        internal static float s_Time, s_Delta, s_UnscaledTime, s_UnscaledDelta, s_FixedDelta = 0.02f, s_TimeScale = 1f, s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixed;

        public static float time => s_Time;
        public static float deltaTime => s_InFixed ? s_FixedDelta : s_Delta;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float smoothDeltaTime => s_Delta;
        public static float fixedDeltaTime { get => s_FixedDelta; set => s_FixedDelta = value; }
        public static float fixedTime => s_Time;
        public static float fixedUnscaledTime => s_UnscaledTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance(float dt)
        {
            s_FrameCount++;
            s_UnscaledDelta = dt;
            s_Delta = dt * s_TimeScale;
            s_Time += s_Delta;
            s_UnscaledTime += dt;
        }

        internal static void ResetTime()
        {
            s_Time = s_Delta = s_UnscaledTime = s_UnscaledDelta = s_LevelLoadTime = 0f;
            s_FixedDelta = 0.02f;
            s_TimeScale = 1f;
            // frameCount keeps counting, as in Unity within one process: the program's per-frame caches compare it with
            // the last frame they saw, so a count that went back would hand a reset engine a stale cache.
            s_InFixed = false;
        }
    }
}
