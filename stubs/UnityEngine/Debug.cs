// Stand-in for Unity's UnityEngine: Debug (logs go to the console) and LogType.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public sealed class Debug
    {
        public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }

        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

        // Pauses the editor in Unity; a player build, like this one, goes on.
        public static void Break() { Console.Error.WriteLine("Debug.Break"); }
    }
}
