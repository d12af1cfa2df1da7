// Stand-in for the Unity engine (UnityEngine): the log goes to the console, and DrawLine writes
// the line it would draw.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            Console.WriteLine($"DrawLine {start} -> {end} {color} {duration}s");
        }
    }

    public static class Application
    {
        /// <summary>
        /// The build folder. Stand-in only: settable, so a test can point the game at other data.
        /// </summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>
        /// Stand-in only: true once Quit has been called; the host stops.
        /// </summary>
        public static bool IsQuitting { get; private set; }

        public static void Quit()
        {
            IsQuitting = true;
            Debug.Log("Application.Quit");
        }
    }
}
