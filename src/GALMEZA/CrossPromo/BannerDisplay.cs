/*
 * Chooses and presents a cross-promo banner using the config from BannerConfigLoader, load results
 * from BannerLoader and images from BannersCache. GetRandomBanner keeps only banners that are
 * active with a positive Percent, marked loaded and cached, then picks one weighted by Percent.
 * Show fetches the cached sprite and passes it, with the click and close callbacks, to the
 * BannerView. The config must already be loaded, because Banners reads straight through Config.
 */
using GALMEZA.CrossPromo.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GALMEZA.CrossPromo
{
    public class BannerDisplay
    {
        private BannerConfigLoader _configLoader;
        private BannerLoader _bannerLoader;
        private BannerView _view;


        public BannerDisplay(BannerView view, BannerConfigLoader configLoader, BannerLoader bannerLoader)
        {
            _view = view;
            _configLoader = configLoader;
            _bannerLoader = bannerLoader;
        }


        private List<BannerInfo> Banners
        {
            get { return _configLoader.Config.Banners; }
        }


        public BannerInfo GetRandomBanner()
        {
            List<WeightPair<BannerInfo>> pairs = new List<WeightPair<BannerInfo>>();

            // Each eligible banner is paired with its Percent as its weight before sorting and the
            // random pick.
            foreach (BannerInfo info in Banners)
                if (CanShowBanner(info))
                    pairs.Add(info, info.Percent);

            pairs.SortByWeights();
            return pairs.PeekRandomKey();
        }


        private bool CanShowBanner(BannerInfo bannerData)
        {
            // All three checks must pass; a cached image whose ID BannerLoader has not marked
            // loaded is skipped.
            return IsBannerActive(bannerData)
                   && IsBannerLoaded(bannerData) && IsBannerCached(bannerData);
        }


        private bool IsBannerActive(BannerInfo bannerData)
        {
            return bannerData.Active && bannerData.Percent > 0;
        }

        private bool IsBannerLoaded(BannerInfo bannerData)
        {
            return _bannerLoader.IsBannerLoaded(bannerData.Banner_ID);
        }

        private bool IsBannerCached(BannerInfo bannerData)
        {
            return BannersCache.IsImageCached(bannerData.Banner_ID);
        }

        public bool IsBannerInfoInvalid(BannerInfo banner)
        {
            return banner == null || string.IsNullOrEmpty(banner.Banner_ID);
        }

        /// <summary>
        /// Returns false for a null or ID-less banner and when the sprite is not in the cache; the
        /// view is touched only on success.
        /// </summary>
        public bool Show(BannerInfo banner, Action<BannerInfo> clickCallback, Action<BannerInfo> closeCallback)
        {
            if (IsBannerInfoInvalid(banner))
                return false;

            Sprite sprite;
            bool result = BannersCache.GetSprite(banner.Banner_ID, out sprite);

            if (result)
                Show(sprite, banner, clickCallback, closeCallback);

            return result;
        }

        public void Show(Sprite sprite, BannerInfo banner, Action<BannerInfo> clickCallback,
            Action<BannerInfo> closeCallback)
        {
            _view.Show(sprite, banner)
                .OnClick(clickCallback)
                .OnClose(closeCallback);
        }
    }
}
