// Stand-in for Unity's Application: the program's paths, Quit, OpenURL and frame-rate setting.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Reads PERSISTENT_DATA_PATH, else a PersistentData folder under the working
                // directory; Unity chooses a per-platform user folder instead.
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.GetFullPath("PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static void Quit() { Engine.RequestQuit(); }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void LoadLevelAdditive(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive); }
    }
}
