// Stand-in for UnityEngine.Application: paths, version and language settings the host may change, OpenURL and Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string dataFolder = Path.Combine(Path.GetTempPath(), "MarsColony");

        // The folder exists once asked for, as in Unity.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set => dataFolder = value;
        }

        public static string dataPath { get; set; } = AppContext.BaseDirectory;

        public static string version { get; set; } = "1.0";

        public static string productName { get; set; } = "Mars Colony";

        public static bool isEditor => false;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        public static bool quitRequested;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit");
        }
    }
}
