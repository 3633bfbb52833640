/*
 * Initializes Unity Ads and decides when ads are shown. A skippable ad on the main-menu placement
 * follows a cross-promo banner that fails to load, loads but fails to show, or is closed. A
 * skippable ad on the pause placement follows a resume after at least 45 seconds away. Rewarded
 * videos pick a handler by RewardType; on a finished view the handler applies an in-game effect
 * and raises OnRewardRecieved. Both ad kinds are gated on the privacy agreement controller found
 * in OnAwake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Advertise
{
    /// <summary>
    /// A single shared instance comes from SingletonMonoBehaviour; AdButton and other callers reach
    /// it through Instance.
    /// </summary>
    public class AdvertiseService : SingletonMonoBehaviour<AdvertiseService>
    {
        public event Action<RewardType> OnRewardRecieved;

        /// <summary>
        /// Passed as the test-mode flag to Advertisement.Initialize in Start.
        /// </summary>
        private const bool TEST_MODE = false;

        public const bool SHOW_ON_START = true;
        /// <summary>
        /// The id given to Advertisement.Initialize.
        /// </summary>
        private const string GAME_ID = "YOUR_UNITY_ADS_GAME_ID";
        private const string GAME_ID_PRO = "YOUR_UNITY_ADS_GAME_ID_PRO";
        private const string GAME_ID_IOS = "YOUR_UNITY_ADS_GAME_ID_IOS";

        private const string DISABLE_ADS_PRODUCT_KEY = "disable_ads";
        /// <summary>
        /// Placement used for the ad shown on returning from a long pause.
        /// </summary>
        private const string PAUSE_PLACEMENT_ID = "pause";
        /// <summary>
        /// Placement used by all three banner handlers.
        /// </summary>
        private const string SHOW_ON_START_PLACEMENT_ID = "mainMenu";
        /// <summary>
        /// Gold granted per finished ADD_GOLD video; the same number is reported to analytics,
        /// which keeps the two in step.
        /// </summary>
        private const int AD_REWARD = 5;

        /// <summary>
        /// Together with _ignoreADAfterRateUs, makes the next resume skip the pause ad. This flag
        /// is cleared only by calling SetIgnoreADAfterPause(false).
        /// </summary>
        private bool _ignoreADAfterPause;
        private bool _ignoreADAfterRateUs;
        /// <summary>
        /// Written when the app pauses and compared with the current time on resume.
        /// </summary>
        private DateTime _pauseTime;
        private readonly List<RewardType> _proExceptions = new List<RewardType>();
        /// <summary>
        /// Set by the load handler and read by the show handler, so a failed show triggers an ad
        /// only after a successful load.
        /// </summary>
        private bool _isPromoLoaded;

        /// <summary>
        /// Must be present in the scene when the service wakes, because both show methods
        /// dereference it before anything else.
        /// </summary>
        private Core.PrivacyPolicy.PrivacyPolicyController _privacyPolicyController;

        protected override void OnAwake()
        {
            base.OnAwake();
            _privacyPolicyController = FindObjectOfType<Core.PrivacyPolicy.PrivacyPolicyController>();
        }

        private void Start()
        {
            // Initialization runs only on supported platforms; every show path still checks
            // Advertisement.IsReady before showing.
            if (Advertisement.isSupported)
            {
                Debug.LogFormat("Advertisement initialized to: {0}. Test mode is {1}", GAME_ID, TEST_MODE);
                Advertisement.Initialize(GAME_ID, TEST_MODE);
                Debug.LogFormat("Advertisement initialized {0} for {1}", Advertisement.isInitialized, Advertisement.gameId);
            }
        }

        /// <summary>
        /// Returns silently without consent or when the placement isn't ready; there is no queue or
        /// retry.
        /// </summary>
        public void ShowSkipableAds(string placementID)
        {
            if (!_privacyPolicyController.IsAgreementConfirmed)
                return;

            Debug.Log("ShowSkipableAds for : " + placementID);
            Debug.Log("Advertisement is ready for " + placementID + " " + Advertisement.IsReady(placementID));

            if (Advertisement.IsReady(placementID))
            {
                Advertisement.Show(placementID);
            }
        }
        private void OnEnable()
        {
            // These are static events, so they are removed in OnDisable; otherwise handlers would
            // keep running for a disabled or destroyed service.
            GALMEZA.CrossPromo.BannerController.OnBannerLoad += OnBannerLoadHandler;
            GALMEZA.CrossPromo.BannerController.OnBannerShow += OnBannerShowHandler;
            GALMEZA.CrossPromo.BannerController.OnBannerClosed += OnBannerClosedHandler;
        }
        private void OnDisable()
        {
            GALMEZA.CrossPromo.BannerController.OnBannerLoad -= OnBannerLoadHandler;
            GALMEZA.CrossPromo.BannerController.OnBannerShow -= OnBannerShowHandler;
            GALMEZA.CrossPromo.BannerController.OnBannerClosed -= OnBannerClosedHandler;
        }

        private void OnBannerClosedHandler()
        {
            ShowSkipableAds(SHOW_ON_START_PLACEMENT_ID);
        }

        /// <summary>
        /// If the banner never loaded, OnBannerLoadHandler has already shown an ad. The
        /// _isPromoLoaded check stops a second attempt for the same banner.
        /// </summary>
        private void OnBannerShowHandler(bool isSuccess)
        {
            if (_isPromoLoaded && !isSuccess)
            {
                ShowSkipableAds(SHOW_ON_START_PLACEMENT_ID);
            }
        }

        private void OnBannerLoadHandler(bool isLoaded)
        {
            _isPromoLoaded = isLoaded;
            if (!isLoaded)
            {
                ShowSkipableAds(SHOW_ON_START_PLACEMENT_ID);
            }
        }

        /// <summary>
        /// Min and max are both 45, so Random.Range always returns 45 and the pause threshold is
        /// fixed.
        /// </summary>
        private float GetRandomPauseTime()
        {
            var _minTime = 45f;
            var _maxTime = 45f;
            return Random.Range(_minTime, _maxTime);
        }

        public void SetIgnoreADAfterRateUs(bool state)
        {
            _ignoreADAfterRateUs = state;
        }

        public void SetIgnoreADAfterPause(bool state)
        {
            _ignoreADAfterPause = state;
        }

        /// <summary>
        /// On pause, stores the time. On resume, skips the ad if either ignore flag is set;
        /// otherwise it shows one if the gap is at least 45 s. For example, 50 s away shows an ad
        /// and 30 s does not.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {

            if (isPaused)
            {
                _pauseTime = DateTime.Now;
            }
            else
            {
                if (_ignoreADAfterPause || _ignoreADAfterRateUs)
                {
                    // Only the rate-us flag is reset here. While the pause flag stays set, every
                    // resume takes this early return.
                    SetIgnoreADAfterRateUs(false);
                    return;
                }

                if ((DateTime.Now - _pauseTime).TotalSeconds >= GetRandomPauseTime())
                {
                    ShowSkipableAds(PAUSE_PLACEMENT_ID);
                }
            }
        }

        /// <summary>
        /// Picks the reward handler for the type, then delegates to the three-argument overload.
        /// </summary>
        public void ShowRewardedVideo(RewardType type, string placementID)
        {
            ShowRewardedVideo(type, placementID, GetCallback(type));
        }

        /// <summary>
        /// Without consent or a ready placement, nothing is shown and callBack never runs, so
        /// callers must not wait on it.
        /// </summary>
        public void ShowRewardedVideo(RewardType type, string placementID, Action<ShowResult> callBack)
        {
            if (!_privacyPolicyController.IsAgreementConfirmed)
                return;

            Debug.Log("ShowRewardedVideo for : " + placementID);

            if (Advertisement.IsReady(placementID))
            {
                // callBack may be null for an unknown RewardType; the video still plays but no
                // reward logic runs.
                var options = new ShowOptions { resultCallback = callBack };

                Advertisement.Show(placementID, options);
            }
        }

        /// <summary>
        /// Maps each known reward type to its handler and returns null for any other value.
        /// </summary>
        public Action<ShowResult> GetCallback(RewardType typeID)
        {
            switch (typeID)
            {
                case RewardType.NONE:
                    return NoneCallback;
                case RewardType.ADD_GOLD:
                    return AddGoldCallback;
                case RewardType.HEAL_UP:
                    return HealUpCallback;
                case RewardType.SKIP_CRAFT:
                    return SkipCraftCallback;
                case RewardType.ADD_RESOURCES:
                    return AddResCallback;
                case RewardType.PLAYER_RESPAWN:
                    return RespCallback;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every handler acts only on ShowResult.Finished; Skipped and Failed results grant
        /// nothing.
        /// </summary>
        private void NoneCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {

            }
            else
            {
                Debug.Log("Null Reward");
            }
        }

        private void AddGoldCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {

            }
            else
            {
                Debug.Log("AddGold");
                Wallet.AddCurrency("GOLD", AD_REWARD);
                DevToDev.Analytics.CurrencyAccrual(AD_REWARD, "coins", DevToDev.AccrualType.Earned);
                // Listeners are told only after the reward has been applied.
                RaiseOnRewardRecieved(RewardType.ADD_GOLD);
            }
        }

        private void HealUpCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {

            }
            else
            {
                Debug.Log("HEAL_UP");
                PlayerStats.instance.HealUp();
                RaiseOnRewardRecieved(RewardType.HEAL_UP);
            }
        }

        private void SkipCraftCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {

            }
            else
            {
                Debug.Log("SKIP_CRAFT");
                GameItems.CraftManager.instance.Skip();
                RaiseOnRewardRecieved(RewardType.SKIP_CRAFT);
            }
        }

        private void AddResCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {
            }
            else
            {
                Debug.Log("ADD_RESOURCES");
                GameItems.CraftManager.instance.AddNessesaryItems();
                RaiseOnRewardRecieved(RewardType.ADD_RESOURCES);
            }
        }

        private void RespCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {
            }
            else
            {
                Debug.Log("PLAYER_RESPAWN");
                // Respawn resets stats, then moves the player to the default position, then calls
                // SaveController.GameOver(false), and only after that notifies listeners.
                PlayerStats.instance.SetDefaultStats();
                PlayerStats.instance.SetDefaultPosition();
                SaveController.instance.GameOver(false);
                RaiseOnRewardRecieved(RewardType.PLAYER_RESPAWN);
            }
        }

        private void PetFoxCallback(ShowResult result)
        {
            if (result != ShowResult.Finished)
            {
            }
            else
            {
                Debug.Log("Pet delegate not exist");
            }
        }

        private void RaiseOnRewardRecieved(RewardType type)
        {
            // The null check avoids a NullReferenceException when nobody has subscribed.
            if (OnRewardRecieved != null)
            {
                OnRewardRecieved(type);
            }
        }
    }
}
