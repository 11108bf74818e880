// Stand-in for the Unity engine: Application (paths, platform, frame rate, quit) and RuntimePlatform. This is a Linux player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static partial class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static string version { get { return "1.0.0"; } }
        public static string productName { get { return "Game"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        // Stand-in only: set by Quit(), which does not end the process.
        public static bool quitRequested { get; internal set; }

        // Stand-in only: the last address given to OpenURL (no browser is opened).
        public static string openedURL { get; internal set; }

        // From the environment variable GAME_PERSISTENT_DATA_PATH, else "persistentData" beside the program; created if missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(AppContext.BaseDirectory, "persistentData");
                }
                return EnsureFolder(path);
            }
        }

        // The game's data folder: "Data" beside the program; created if missing.
        public static string dataPath
        {
            get { return EnsureFolder(Path.Combine(AppContext.BaseDirectory, "Data")); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        // As the player does on quitting: the scripts get OnApplicationQuit. The process goes on.
        public static void Quit()
        {
            quitRequested = true;
            World.RunMessage("OnApplicationQuit");
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
        }

        private static string EnsureFolder(string path)
        {
            path = Path.GetFullPath(path).TrimEnd('/');
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
