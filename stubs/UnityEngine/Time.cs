// Stand-in for the Unity engine (UnityEngine.Time): frames of 1/60 s; deltaTime = 1/60 * timeScale;
// inside FixedUpdate, time and deltaTime are the fixed step's (0.02 s).
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 1f / 60f;
        internal static double now, fixedNow, unscaledNow, fixedAccumulator;
        internal static bool inFixed;
        static float delta = FrameLength;

        public static float time => (float)(inFixed ? fixedNow : now);
        public static float deltaTime => inFixed ? fixedDeltaTime : delta;
        public static float unscaledDeltaTime { get; private set; } = FrameLength;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            delta = FrameLength * timeScale;
            unscaledDeltaTime = FrameLength;
            now += delta;
            unscaledNow += FrameLength;
        }

        internal static void Clear()
        {
            now = fixedNow = unscaledNow = fixedAccumulator = 0;
            inFixed = false;
            delta = FrameLength;
            unscaledDeltaTime = FrameLength;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
