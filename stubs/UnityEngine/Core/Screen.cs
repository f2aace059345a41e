// Stand-in for UnityEngine.Screen and Resolution: a fixed-size screen (1920x1080 by default) whose settings are stored.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, dpi is fixed at 96, the refresh rate at 60, and the resolution list at two
    /// entries.
    /// </summary>
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static float dpi => 96f;

        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
