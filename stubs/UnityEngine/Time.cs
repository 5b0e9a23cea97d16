// Stand-in for the Unity engine (UnityEngine.Time): frames of 1/60 s; inside FixedUpdate, time and deltaTime are the
// fixed step's (0.02 s).
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 1f / 60f;
        internal static double now, fixedNow, fixedAccumulator;
        internal static bool inFixed;

        public static float time => (float)(inFixed ? fixedNow : now);
        public static float deltaTime => inFixed ? fixedDeltaTime : FrameLength;
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            now += FrameLength;
        }

        internal static void Clear()
        {
            now = fixedNow = fixedAccumulator = 0;
            inFixed = false;
            frameCount = 0;
        }
    }
}
