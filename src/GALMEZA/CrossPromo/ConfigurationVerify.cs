using UnityEngine;

namespace GALMEZA.CrossPromo
{
    /// <summary>
    /// Remembers the version and application of the banner config whose banners were downloaded, so
    /// that a config seen before only downloads the banners missing from the cache.
    /// </summary>
    public static class ConfigurationVerify
    {
        private const string VERSION_KEY = "CrossPromoConfigVersion";
        private const string APPLICATION_KEY = "CrossPromoApplicationID";

        public static bool CompareVersion(int version, int appId)
        {
            return PlayerPrefs.HasKey(VERSION_KEY)
                   && PlayerPrefs.GetInt(VERSION_KEY) == version
                   && PlayerPrefs.GetInt(APPLICATION_KEY) == appId;
        }

        public static void SaveConfiguration(int version, int appId)
        {
            PlayerPrefs.SetInt(VERSION_KEY, version);
            PlayerPrefs.SetInt(APPLICATION_KEY, appId);
            PlayerPrefs.Save();
        }
    }
}
