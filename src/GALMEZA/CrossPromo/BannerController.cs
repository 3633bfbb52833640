/*
 * Unity component that starts the cross-promo flow once Verify reports its JSON loaded. It builds
 * a PromoDirector from Verify's settings and forwards that director's load, show and close
 * notifications to static events. If the privacy agreement is already confirmed, it loads and
 * shows at once. Otherwise it only loads, waits for the agreement event, then polls each frame
 * until banners are loaded before showing. Load and show notifications also hand the current
 * banner sprite and URL to a BannerControllerRuntime found in the scene.
 */
using System;
using GALMEZA.CrossPromo.UI;
using UnityEngine;

namespace GALMEZA.CrossPromo
{
    public class BannerController : MonoBehaviour
    {
        private const string LOCAL_CONFIG_PATH = "Configs/CrossPromo/TestBannerConfig";
        public const bool TEST_MODE = false;

        private PromoDirector _promoDirector;
        private Core.PrivacyPolicy.PrivacyPolicyController _privacyPolicyController;


        public static event Action<bool> OnBannerShow;
        public static event Action<bool> OnBannerLoad;
        public static event Action OnBannerClosed;

        

        private void Awake()
        {
            // Looked up in Awake so that it is available when Start calls LoadAndShowBanner.
            _privacyPolicyController = FindObjectOfType<Core.PrivacyPolicy.PrivacyPolicyController>();
        }

        private void Init()
        {
            _promoDirector = new PromoDirector(false,
                Verify.Instance.CrossPromo.ConfigUrl,
                LOCAL_CONFIG_PATH,
                Verify.Instance.PrimaryCrossPromoServer,
                Verify.Instance.PrimaryBundleServer);
        }

        private void OnEnable()
        {
            Verify.OnJsonLoaded += LoadAndShowBanner;
        }

        private void Start()
        {
            // Covers the case where the JSON finished loading before this component subscribed;
            // the event covers later completion.
            LoadAndShowBanner(Verify.Instance.JsonLoaded);
        }

        private void OnDisable()
        {
            Verify.OnJsonLoaded -= LoadAndShowBanner;
        }

        private void LoadAndShowBanner(bool isJsonLoaded)
        {
            if (!isJsonLoaded)
                return;

            // A new PromoDirector is created on every call, so each true OnJsonLoaded notification
            // subscribes the handlers on a fresh director.
            Init();
            _promoDirector.SubscribeOnLoad(OnLoadHandler);
            _promoDirector.SubscribeOnClose(OnCloseHandler);
            _promoDirector.SubscribeOnShow(OnShowHandler);


            if (_privacyPolicyController.IsAgreementConfirmed)
            {
                _promoDirector.LoadAndShow();
            }
            else
            {
                _promoDirector.LoadPromo();
                _privacyPolicyController.OnAgreement += PrivacyPolicyAgreementHandler;
            }
        }

        private void PrivacyPolicyAgreementHandler(bool isSuccess)
        {
            // Unsubscribes first so that a later agreement event cannot show the banner again. The
            // banner is shown whatever isSuccess says.
            _privacyPolicyController.OnAgreement -= PrivacyPolicyAgreementHandler;
            StartCoroutine(WaitForShow());
        }

        private System.Collections.IEnumerator WaitForShow()
        {
            // Needed because LoadPromo may still be running when the agreement arrives.
            while (!_promoDirector.BannersLoaded)
                yield return null;
            _promoDirector.ShowBanner();
        }

        #region RUNTIME

        private void OnShowHandler(bool isSuccess)
        {
            OnBannerShow?.Invoke(isSuccess);
            // Takes the sprite currently on the child BannerView's image and passes it, with the
            // director's URL, to the runtime banner.
            var sprite = GetComponentInChildren<BannerView>().GetBannerImage().sprite;
            var URL = _promoDirector.URL;
            FindObjectOfType<BannerControllerRuntime>().Init
                (sprite, URL);
        }

        private void OnLoadHandler(bool isLoad)
        {
            OnBannerLoad?.Invoke(isLoad);
            var sprite = GetComponentInChildren<BannerView>().GetBannerImage().sprite;
            var URL = _promoDirector.URL;
            FindObjectOfType<BannerControllerRuntime>().Init
                (sprite, URL);
        }

        private void OnCloseHandler()
        {
            OnBannerClosed?.Invoke();
        }

        #endregion
    }
}
