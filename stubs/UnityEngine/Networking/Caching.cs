// Stand-in for Unity's Caching: the asset-bundle cache, always ready; there is nothing cached to clean here.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool CleanCache() { return true; }
    }
}
