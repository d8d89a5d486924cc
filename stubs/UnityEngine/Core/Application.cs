// Part of the engine stand-in (UnityEngine): the running application; data folder from GAME_DATA_DIR.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The build's version: the game's lowest supported Android version (GameSettings.MinimumSupportedVersionAndroid).
        public static string version => "1.2";

        public static string identifier => "com.example.farm";

        public static bool genuine => true;

        public static bool genuineCheckAvailable => false;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        // The folder of the saves: $GAME_DATA_DIR, else ~/.local/share/game.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        // Asks the host to end the program; the host then sends OnApplicationQuit (EngineHost.Quit).
        public static void Quit()
        {
            Engine.quitRequested = true;
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name)
        {
            Engine.RequestSceneLoad(name);
        }

        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return Engine.LoadSceneAsync(levelName);
        }
    }
}
