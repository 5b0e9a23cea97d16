// Stand-in for the Unity engine (UnityEngine.Debug): the console lines, printed through Engine.Print as
// `log: <msg>`, `warning: <msg>`, `error: <msg>` (an exception the engine catches prints as an error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Engine.Print("log: " + Text(message)); }
        public static void LogWarning(object message) { Engine.Print("warning: " + Text(message)); }
        public static void LogError(object message) { Engine.Print("error: " + Text(message)); }
        public static void LogException(Exception exception) { Engine.Print("error: " + exception); }

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
