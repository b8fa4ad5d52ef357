// Stand-in for UnityEngine's Application: the start sets persistentDataPath; Quit only records the request (QuitRequested).
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application
    {
        /// <summary>Folder for save data; set by the start before anything reads it.</summary>
        public static string persistentDataPath { get; set; }

        public static bool isPlaying { get; internal set; } = true;

        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Set by Quit, for a caller that runs frames to read; the start boots and exits without reading it.</summary>
        public static bool QuitRequested { get; private set; }

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimePlatform.LinuxPlayer;

        public static void Quit() => QuitRequested = true;

        public static void OpenURL(string url)
        {
        }
    }
}
