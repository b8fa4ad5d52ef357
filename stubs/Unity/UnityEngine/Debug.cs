// Stand-in for UnityEngine's Debug: logs to the console; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        /// <summary>
        /// The context is dropped; Unity uses it to highlight that object in the Editor.
        /// </summary>
        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color)
        {
        }
    }
}
