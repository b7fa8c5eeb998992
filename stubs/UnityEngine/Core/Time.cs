// Stand-in for the Unity engine: Time, advanced by the frame loop of the stand-in's Runtime.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        internal static bool InFixedStep;
        internal static float s_DeltaTime, s_Time;

        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Mathf.Max(0f, value); }
        public static float deltaTime => InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float time => InFixedStep ? fixedTime : s_Time;
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            InFixedStep = false;
            s_DeltaTime = s_Time = unscaledDeltaTime = unscaledTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        internal static void BeginFrame(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            // deltaTime here is the frame's seconds times timeScale with no cap, while Unity also
            // limits it to Time.maximumDeltaTime.
            s_DeltaTime = seconds * s_TimeScale;
            s_Time += s_DeltaTime;
        }
    }
}
