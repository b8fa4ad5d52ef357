// Stand-in for UnityEngine's Screen and Cursor: a fixed-size screen and a cursor that draws nothing.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed,
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware,
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        /// <summary>
        /// Does nothing in this stub and ignores every argument, whereas Unity replaces the cursor
        /// image with the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
