// Stand-in for the Unity engine (UnityEngine.Application, RuntimePlatform, SystemLanguage): the player sets
// platform, systemLanguage, persistentDataPath, temporaryCachePath and version. OpenURL prints `url: <url>`;
// Quit prints `quit` and sets Engine.HasQuit.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "QuavoNor", "data");
        static string cachePath = Path.Combine(Path.GetTempPath(), "QuavoNor", "cache");

        /// <summary>
        /// Unlike Unity, where these three are read-only and describe the running device and build,
        /// they start at fixed values and can be set.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string version { get; set; } = "1.0";

        /// <summary>The folder exists once asked for, as on a device.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            // Unity's persistentDataPath and temporaryCachePath have no setter.
            set { dataPath = value; }
        }

        public static string temporaryCachePath
        {
            get { Directory.CreateDirectory(cachePath); return cachePath; }
            set { cachePath = value; }
        }

        public static void OpenURL(string url) { Engine.Print("url: " + url); }

        public static void Quit()
        {
            Engine.Print("quit");
            Engine.HasQuit = true;
        }
    }
}
