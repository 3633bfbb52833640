// Stand-in for Unity's Screen, SystemInfo and QualitySettings (and the host's StandIn.ScreenSize): the device as plain values.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        internal static int s_Width = 1280, s_Height = 720;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
    }

    public static class SystemInfo
    {
        // Megabytes of memory of the machine running the game.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        // Stable for this machine, as a device id is.
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
        }
    }

    public static class QualitySettings
    {
        static int s_Level = 3;
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }
}

namespace StandIn
{
    /// <summary>Sets the simulated screen size in pixels (1280 x 720 at start).</summary>
    public static class ScreenSize
    {
        public static void Set(int width, int height) { UnityEngine.Screen.s_Width = width; UnityEngine.Screen.s_Height = height; }
    }
}
