// Stand-in for the Unity engine (UnityEngine.Screen): the screen size in pixels, 640 x 1136 (portrait) unless set.
// Engine.Reset puts the default back.
namespace UnityEngine
{
    public static class Screen
    {
        public const int DefaultWidth = 640, DefaultHeight = 1136;

        static Screen() { Engine.Resetting += () => { width = DefaultWidth; height = DefaultHeight; }; }

        public static int width { get; set; } = DefaultWidth;
        public static int height { get; set; } = DefaultHeight;
    }
}
