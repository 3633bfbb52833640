using System;
using GALMEZA.CrossPromo.UI;
using UnityEngine;

namespace GALMEZA.CrossPromo
{
    /// <summary>
    /// The cross-promotion: loads the banner config (from its URL, or the local one from Resources),
    /// brings the banner images from the promo server into the cache, and shows a banner picked by
    /// weight on the scene's BannerView; a click opens the banner's link. The bundle server is not
    /// needed for the banners.
    /// </summary>
    public class PromoDirector
    {
        private readonly BannerConfigLoader _configLoader;
        private readonly BannerLoader _bannerLoader;
        private readonly BannerDisplay _display;

        private Action<bool> _loadCallback;
        private Action<bool> _showCallback;
        private Action _closeCallback;

        public PromoDirector(bool useLocalConfig, string configUrl, string localConfig, JsonCollection promoServer,
            JsonCollection bundleServer)
        {
            _configLoader = new BannerConfigLoader(configUrl, useLocalConfig, localConfig);
            _bannerLoader = new BannerLoader(_configLoader,
                WebLoadingConstants.GetServerIP(promoServer.IPAdress, promoServer.Port.ToString()));
            _display = new BannerDisplay(UnityEngine.Object.FindObjectOfType<BannerView>(), _configLoader, _bannerLoader);
        }

        public bool BannersLoaded { get; private set; }

        /// <summary>The link of the banner shown last; empty when none could be shown.</summary>
        public string URL { get; private set; }

        public void SubscribeOnLoad(Action<bool> loadCallback)
        {
            _loadCallback += loadCallback;
        }

        public void SubscribeOnShow(Action<bool> showCallback)
        {
            _showCallback += showCallback;
        }

        public void SubscribeOnClose(Action closeCallback)
        {
            _closeCallback += closeCallback;
        }

        public void LoadAndShow()
        {
            Load(true);
        }

        public void LoadPromo()
        {
            Load(false);
        }

        private void Load(bool show)
        {
            _configLoader.Load(isConfigLoaded =>
            {
                if (!isConfigLoaded || _configLoader.Config == null)
                {
                    RaiseLoad(false);
                    return;
                }

                _bannerLoader.Load(() =>
                {
                    _bannerLoader.CleanUnused();
                    BannersLoaded = true;
                    RaiseLoad(true);
                    if (show)
                        ShowBanner();
                });
            });
        }

        public void ShowBanner()
        {
            BannerInfo banner = _display.GetRandomBanner();
            bool isShown = _display.Show(banner, OpenLink, Close);
            URL = isShown ? banner.Banner_Link : string.Empty;

            if (_showCallback != null)
                _showCallback(isShown);
        }

        private void RaiseLoad(bool isLoaded)
        {
            if (_loadCallback != null)
                _loadCallback(isLoaded);
        }

        private void OpenLink(BannerInfo banner)
        {
            Application.OpenURL(banner.Banner_Link);
        }

        private void Close(BannerInfo banner)
        {
            if (_closeCallback != null)
                _closeCallback();
        }
    }
}
