/*
 * Tracks the player's rating counters locally, pushes them to a rating server on a timer and keeps
 * a per-type cache of server leaderboards in PlayerPrefs. Gameplay code adds points through
 * ApplyValue, and a nested counter adds one survival point per unpaused real-time second in the
 * game scene. Network callbacks only store results and raise flags. Update then consumes those
 * flags on the next frame: it clears sent values, raises OnRatingLoaded or OnRatingCached, and
 * writes the cache. Leaderboard caching starts once the network reports a successful
 * authentication, or in Start if it is already connected.
 */
using static GALMEZA.Patterns.Base;
using SA.Android.Vending.Billing;
using SA.Common.Pattern;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rating
{
    public class RatingController : SingletonMonoBehaviour<RatingController>
    {

        /// <summary>
        /// Adds survival time. It is driven by StartCoroutine on the controller, because this class
        /// is not a MonoBehaviour itself.
        /// </summary>
        internal class RatingSurvivalCounter
        {
            private const string GAME_SCENE = "GameScene";
            public System.Collections.IEnumerator CountCoroutine()
            {
                while (true)
                {
                    // Real-time waiting keeps the one-second tick independent of Time.timeScale.
                    // The timeScale check then skips the tick while the game is paused at zero.
                    yield return new WaitForSecondsRealtime(1f);
                    if (Time.timeScale != 0)
                    {
                        if (SceneManager.GetActiveScene().name == GAME_SCENE)
                            SingletonMonoBehaviour<RatingController>.Instance.ApplyValue(RatingType.SURVIVAL, 1);
                    }
                }
            }
        }


        public event Action<GetRatingInfo[]> OnRatingLoaded;
        public event Action OnRatingCached;

        /// <summary>
        /// Created with the controller and started in Start; it lives as long as the controller's
        /// coroutines.
        /// </summary>
        private RatingSurvivalCounter _survivalCounter = new RatingSurvivalCounter();

        private bool _isConnected { get { return NetworkController.Instance.RatingSever.IsConnected; } }

        private GetRatingInfo[] _recievedInfo;

        private bool _isRatingUpdated;
        /// <summary>
        /// Snapshot of the last save command sent. Update uses its values once the server confirms
        /// the save.
        /// </summary>
        private CmdSaveRating _sentRating;
        private bool _isRatingRecieved;
        private bool _isRatingCached;
        /// <summary>
        /// One entry per rating type. It is restored from PlayerPrefs in CacheRating and filled or
        /// refreshed by OnCacheDataLoaded.
        /// </summary>
        private List<CachedRating> _cachedRatings = new List<CachedRating>();

        [SerializeField]
        private float _autosaveTime = 60f;

        private RatingData _data = new RatingData();

        private const string RATING_SAVE_PREFS = "rtsv";

        protected override void OnAwake()
        {

        }
        /// <summary>
        /// First replaces the in-memory list with the copy stored in PlayerPrefs. Then it sends one
        /// load request per RatingType name, so each type's server response can refresh its cache
        /// entry.
        /// </summary>
        private void CacheRating()
        {
            if (PlayerPrefs.HasKey(RATING_SAVE_PREFS))
            {
                string xml = PlayerPrefs.GetString(RATING_SAVE_PREFS);
                _cachedRatings = XmlSerial.GetObjectFromXML<List<CachedRating>>(xml);
            }

            string[] ratingNames = Enum.GetNames(typeof(RatingType));
            for (int i = 0; i < ratingNames.Length; i++)
            {
                RatingType type = (RatingType)Enum.Parse(typeof(RatingType), ratingNames[i]);
                LoadRating(type);
            }
        }
        private void OnEnable()
        {
            NetworkController.OnSuccessAuth += OnSuccessAuthHandler;
        }
        private void OnDisable()
        {
            NetworkController.OnSuccessAuth -= OnSuccessAuthHandler;
        }
        private void Start()
        {
            _data.Load();
            StartCoroutine(AutosaveCoroutine());
            StartCoroutine(_survivalCounter.CountCoroutine());
            // The auth event may have fired before this component subscribed in OnEnable, so an
            // already open connection is handled here directly.
            if (_isConnected)
                OnSuccessAuthHandler();
        }
        private void OnSuccessAuthHandler()
        {
            CacheRating();
            Debug.Log("<color=green>success connection to ratings</color>");
        }
        private System.Collections.IEnumerator AutosaveCoroutine()
        {
            while (true)
            {
                // With the default of 60, local values are cached and a save is attempted once per
                // real minute. _data.Cache still runs when SaveRating returns early for lack of a
                // connection.
                yield return new WaitForSecondsRealtime(_autosaveTime);
                _data.Cache();
                SaveRating();
            }
        }
        public void ApplyValue(RatingType type, int value)
        {
            _data.AddValue(type, value);
        }
        public void ApplyValue(RatingType type)
        {
            _data.AddValue(type);
        }
        private void Update()
        {
            // Consumes the flag set by OnResultSaveHandler. The confirmed amounts held in
            // _sentRating are passed to _data.Drop, then the snapshot is cleared so they are not
            // passed twice.
            if (_isRatingUpdated)
            {
                _isRatingUpdated = false;
                if (_sentRating != null)
                    _data.Drop(_sentRating.vip, _sentRating.survival, _sentRating.hunters, _sentRating.resource);
                _sentRating = null;
            }
            if (_isRatingRecieved)
            {
                _isRatingRecieved = false;
                if (OnRatingLoaded != null)
                    OnRatingLoaded(_recievedInfo);
            }
            // The PlayerPrefs write happens here rather than in OnCacheDataLoaded, so it runs in
            // the frame loop after listeners have been told.
            if (_isRatingCached)
            {
                _isRatingCached = false;
                if (OnRatingCached != null)
                    OnRatingCached();
                SaveCacheToPrefs();
            }
        }
        private void SaveRating()
        {
            if (!GooglePlayConnection.Instance.IsConnected)
            {
                Debug.Log("User is not connected to server/account not created");
                return;
            }

            // OnResultSaveHandler only raises a flag; all follow-up work is done in Update.
            CmdSaveRating cmd = new CmdSaveRating(OnResultSaveHandler);
            cmd.Data(
                NetworkController.DeviceIdentifier,
                NetworkController.Instance.AccountInfo.accountUid,
                NetworkController.Instance.AccountInfo.accountName,
                SmartLocalization.LanguageManager.Instance.GetSystemLanguageEnglishName(),
                _data.GetValue(RatingType.VIP),
                _data.GetValue(RatingType.SURVIVAL),
                _data.GetValue(RatingType.HUNTERS),
                _data.GetValue(RatingType.RESOURCE),
                0
                );
            // Stored before sending, so a confirmation can be matched to the values that were
            // actually sent.
            _sentRating = cmd;
            try
            {
                NetworkController.Instance.RatingSever.SendCommand(cmd);
            }
            catch (Exception)
            {
                Debug.LogWarning("Error save rating");
            }
        }
        private void OnResultSaveHandler(bool isSaved)
        {
            // A false result leaves the flag untouched, so the local values stay pending and are
            // sent again by the next autosave.
            if (isSaved && !_isRatingUpdated)
                _isRatingUpdated = true;
        }
        private void SaveCacheToPrefs()
        {
            string xml = XmlSerial.GetXML(_cachedRatings);
            PlayerPrefs.SetString(RATING_SAVE_PREFS, xml);
        }
        public void LoadRating(RatingType type, OnDataRecievedDelegate dataLoadedCallback = null)
        {
            if (!GooglePlayConnection.Instance.IsConnected)
            {
                Debug.Log("Can't load rating, user not created/connected");
                return;
            }
            // The combined delegate runs OnDataLoaded, then the caller's callback, then
            // OnCacheDataLoaded. A null callback adds nothing, so the other two still run.
            CmdGetRatingSurvival cmd = new CmdGetRatingSurvival(OnDataLoaded + dataLoadedCallback + OnCacheDataLoaded);
            cmd.Data((int)type, NetworkController.Instance.AccountInfo.accountUid, NetworkController.DeviceIdentifier);
            Debug.Log("Call load rating " + cmd);
            try
            {
                NetworkController.Instance.RatingSever.SendCommand(cmd);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Error get rating " + ex);
            }

        }
        public void LoadRating()
        {
            if (!GooglePlayConnection.Instance.IsConnected)
            {
                Debug.Log("Can't load rating, user not created/connected");
                return;
            }
            CmdGetRatingAll cmd = new CmdGetRatingAll(OnLoadAllHandler);
            cmd.Data(
                NetworkController.Instance.AccountInfo.accountUid,
                NetworkController.Instance.AccountInfo.accountName
                );
            try
            {
                NetworkController.Instance.RatingSever.SendCommand(cmd);
            }
            catch (Exception)
            {
                Debug.LogWarning("Error get rating all");
            }
        }
        /// <summary>
        /// Returns null when no entry exists for the type, for example before the first server
        /// response.
        /// </summary>
        public CachedRating GetCachedRating(RatingType type)
        {
            return _cachedRatings.Find(t => t.RType == type);
        }

        private void OnLoadAllHandler(GetRatingAllView view)
        {

        }
        private void OnDataLoaded(GetRatingInfo[] data)
        {
            _recievedInfo = data;
            _isRatingRecieved = true;
            Debug.Log("Data Loaded  data.Length: " + data.Length);
        }
        /// <summary>
        /// The type is read from the first entry's scoreType, so the response is assumed to hold
        /// one type. An existing entry is overwritten in place; otherwise a new one is appended.
        /// Empty or null responses leave the cache unchanged.
        /// </summary>
        private void OnCacheDataLoaded(GetRatingInfo[] data)
        {
            if (data == null || data.Length == 0)
                return;
            RatingType type = (RatingType)(data[0].scoreType);
            var val = _cachedRatings.Find(rt => rt.RType == type);
            if (val == null)
            {
                val = new CachedRating();
                val.RType = type;
                _cachedRatings.Add(val);
            }
            val.RatingInfo = data;
            // Stored in UTC so the age of an entry can be compared regardless of the device's time
            // zone.
            val.CacheTime = DateTime.UtcNow;
            _isRatingCached = true;
            Debug.Log("<color=green>RATING::CACHED VALUE:</color>" + type);
        }
        [ContextMenu("load 4(resources) cat")]
        void TestLoad()
        {
            LoadRating(RatingType.RESOURCE);
        }
        [ContextMenu("save rt")]
        void TestSave()
        {
            SaveRating();
        }
        [ContextMenu("load all")]
        void LoadAllTest()
        {
            LoadRating();
        }
        [ContextMenu("clear cache")]
        void ClearCache()
        {
            PlayerPrefs.DeleteKey(RATING_SAVE_PREFS);
        }
    }
}
