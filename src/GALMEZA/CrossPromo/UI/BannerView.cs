/*
 * Shows one banner at a time. Show stores the banner and sprite, clears both callbacks, activates
 * the root and returns this, so OnClick and OnClose can be chained after it. Callbacks must be set
 * after Show, because Show wipes them. A click runs the click callback and then Close, so the
 * close callback fires after every click as well as after the close button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GALMEZA.CrossPromo.UI
{
    /// <summary>
    /// The cross-promotion banner on screen: its image is a button (the click callback runs, then the
    /// banner closes) and a close button (the close callback runs).
    /// </summary>
    public class BannerView : MonoBehaviour
    {
        [SerializeField]
        private GameObject _root;
        [SerializeField]
        private Image _bannerImage;
        [SerializeField]
        private Button _clickButton;
        [SerializeField]
        private Button _closeButton;

        private BannerInfo _banner;
        private Action<BannerInfo> _clickCallback;
        private Action<BannerInfo> _closeCallback;

        /// <summary>
        /// The listeners are added once per component, not per Show, so a reused view doesn't stack
        /// duplicate handlers.
        /// </summary>
        private void Awake()
        {
            _clickButton.onClick.AddListener(Click);
            _closeButton.onClick.AddListener(Close);
        }

        public BannerView Show(Sprite sprite, BannerInfo banner)
        {
            _banner = banner;
            _bannerImage.sprite = sprite;
            // Without this, callbacks set for the previous banner would fire for the new one.
            _clickCallback = null;
            _closeCallback = null;
            _root.SetActive(true);
            return this;
        }

        public BannerView OnClick(Action<BannerInfo> clickCallback)
        {
            _clickCallback = clickCallback;
            return this;
        }

        public BannerView OnClose(Action<BannerInfo> closeCallback)
        {
            _closeCallback = closeCallback;
            return this;
        }

        public Image GetBannerImage()
        {
            return _bannerImage;
        }

        private void Click()
        {
            if (_clickCallback != null)
                _clickCallback(_banner);
            // A click always hides the banner and then raises the close callback too.
            Close();
        }

        private void Close()
        {
            // The root is hidden before the callback runs, so a callback that calls Show again
            // leaves the new banner visible.
            _root.SetActive(false);
            if (_closeCallback != null)
                _closeCallback(_banner);
        }
    }
}
