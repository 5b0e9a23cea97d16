// Stand-in for the Unity engine (UnityEngine.QualitySettings): two levels, "Low" and "High" (the default).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int level = 1;

        public static string[] names => new[] { "Low", "High" };
        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index >= 0 && index < 2) level = index;
        }

        internal static void Clear() { level = 1; }
    }
}
