/*
 * Downloads the banner images named in the loaded config into BannersCache and records per-ID
 * success, which BannerDisplay reads through IsBannerLoaded. Load runs UpdateBanners as a
 * coroutine. When ConfigurationVerify.CompareVersion returns true for the config's version and
 * application ID, only uncached banners are fetched; otherwise every banner is fetched and the
 * version is saved. Downloads run one after another, and after the last one IsLoadComplete is set
 * and the callback runs. CleanUnused, which acts only after completion, deletes cached files whose
 * names match no banner ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GALMEZA.CrossPromo
{
    public class BannerLoader
    {
        private BannerConfigLoader _configLoader;
        private Action _completeUpdateCallback;
        private string _serverIP;


        /// <summary>
        /// An absent ID counts as not loaded, and a later result for the same ID overwrites the
        /// earlier one.
        /// </summary>
        private Dictionary<string, bool> _loadResults = new Dictionary<string, bool>();

        public BannerLoader(BannerConfigLoader configLoader, string serverIP)
        {
            _configLoader = configLoader;
            _serverIP = serverIP;
        }


        public bool IsLoadComplete { get; private set; }

        private BannersConfig Config
        {
            get { return _configLoader.Config; }
        }

        public bool IsBannerLoaded(string ID)
        {
            return _loadResults.ContainsKey(ID) && _loadResults[ID];
        }


        public void Load(Action completeUpdateCallback)
        {
            _completeUpdateCallback = completeUpdateCallback;
            StaticCoroutine.DoCoroutine(UpdateBanners());
        }


        public void CleanUnused()
        {
            // Does nothing until UpdateBanners has finished.
            if (IsLoadComplete)
            {
                IEnumerable<string> fileNames = BannersCache.GetCachedFilesNames();
                foreach (string fileName in fileNames)
                    if (IsBannerUnused(fileName))
                        BannersCache.RemoveImageFromCache(fileName);
            }
        }

        private bool IsBannerUnused(string bannerID)
        {
            // Cache file names are compared directly with Banner_ID, matching CacheImage, which is
            // given the banner ID.
            return !Config.Banners.Exists(x => x.Banner_ID == bannerID);
        }


        private IEnumerator UpdateBanners()
        {
            if (ConfigurationVerify.CompareVersion(Config.Version, Config.Application_ID))
            {
                yield return LoadUncachedBanners();
            }
            else
            {
                yield return LoadBanners();
                // Saved after every download has been attempted, whatever the results. Failed
                // banners stay uncached, so they are fetched again when LoadUncachedBanners runs.
                ConfigurationVerify.SaveConfiguration(Config.Version, Config.Application_ID);
            }

            IsLoadComplete = true;
            _completeUpdateCallback();
        }

        private IEnumerator LoadUncachedBanners()
        {
            foreach (BannerInfo bannerData in Config.Banners)
            {
                // An image already in the cache counts as loaded without any request.
                if (BannersCache.IsImageCached(bannerData.Banner_ID))
                {
                    AddToResultStorage(bannerData, true);
                    continue;
                }

                yield return Load(bannerData);
            }
        }

        private IEnumerator LoadBanners()
        {
            foreach (BannerInfo bannerData in Config.Banners)
            {
                yield return Load(bannerData);
            }
        }

        private IEnumerator Load(BannerInfo bannerData)
        {
            // The lambda records the result under this banner's ID.
            yield return Load(
                WebLoadingConstants.GetLoadFileURL(_serverIP, bannerData.Banner_File),
                bannerData.Banner_ID, isLoaded =>
                    AddToResultStorage(bannerData, isLoaded));
        }
        


        private IEnumerator Load(string downloadURL, string bannerID, Action<bool> loadResult)
        {
            Debug.Log("Start load banner :" + downloadURL);
            UnityWebRequest www = UnityWebRequest.GetTexture(downloadURL);
            www.Send();

            while (!www.isDone)
                yield return null;

            // A request error reports false and stops, and nothing is cached.
            if (www.isError)
            {
                Debug.Log(string.Format("Banner {0} download failed: {1}", bannerID, www.error));
                loadResult(false);
                yield break;
            }

            Texture2D texture = DownloadHandlerTexture.GetContent(www);
            // A request with no texture also counts as a failure.
            if (texture)
            {
                BannersCache.CacheImage(bannerID, texture);
                loadResult(true);
            }
            else
            {
                Debug.Log(string.Format("Banner {0} download failed: no banner texture", bannerID));
                loadResult(false);
            }
        }


        private void AddToResultStorage(BannerInfo bannerData, bool isLoaded)
        {
            _loadResults[bannerData.Banner_ID] = isLoaded;
        }
    }
}
