// Stand-in for the Unity engine: Time. Each frame of EngineLoop advances the unscaled clock by
// EngineLoop.frameStep and the game clock by frameStep * timeScale.
namespace UnityEngine
{
    public partial class Time
    {
        internal static double s_Time;
        internal static double s_RealTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static int s_FrameCount;
        internal static float s_TimeScale = 1f;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static bool s_InFixedUpdate;

        public static float deltaTime
        {
            get { return s_InFixedUpdate ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float smoothDeltaTime
        {
            // This value is not smoothed: it equals deltaTime outside FixedUpdate, unlike Unity's
            // averaged value.
            get { return s_DeltaTime; }
        }

        public static float time
        {
            // Inside FixedUpdate Unity gives fixedTime, but here the value stays at the frame's
            // time.
            get { return (float)s_Time; }
        }

        public static float unscaledTime
        {
            get { return (float)s_RealTime; }
        }

        public static float realtimeSinceStartup
        {
            // This is advanced by the frame step, not by the wall clock as in Unity.
            get { return (float)s_RealTime; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value; }
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_RealTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_InFixedUpdate = false;
        }

        internal static void BeginFrame(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_DeltaTime = step * s_TimeScale;
            s_RealTime += step;
            s_Time += s_DeltaTime;
        }
    }
}
