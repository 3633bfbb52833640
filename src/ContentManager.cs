/*
 * Runs the game's content startup once Verify reports whether its JSON loaded. It picks the bundle
 * server and downloads a JSON config, falling back to a saved copy and then to one in streaming
 * assets. It then downloads each listed properties file into persistent data, initializes the
 * asset bundle manifest and requests the config's base bundles. The shared config, connected and
 * Initilized fields decide whether manifest loading is tried, and failures collect in
 * _downloadingErrors, which scene loading checks before offering a retry. Bundle download events
 * drive the indicator and pause time while a named asset downloads.
 */
using AssetBundles;
using GALMEZA.Patterns;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using UnityEngine.Purchasing;

public class ContentManager : MonoBehaviour {

    /// <summary>
    /// Set once LoadSceneAnync has started a manifest initialization itself, so later calls wait
    /// instead of starting another; only the retry dialog's retry action clears it.
    /// </summary>
    private bool _tryGetManifest = false;

    /// <summary>
    /// Raised by Init after the properties files are downloaded, or when offline once both balances
    /// exist, and before the manifest is initialized.
    /// </summary>
    public static Action OnBundlesLoaded;
    /// <summary>
    /// Clears isLoading once the scene named sceneName has loaded; Instance adds this handler to
    /// sceneLoaded and nothing here removes it.
    /// </summary>
    public static UnityAction<Scene, LoadSceneMode> _contentManagerLoaded = (sc, mode) => {
        if (sc.name == sceneName) {
            Debug.LogWarning("[ContentManager] LoadScene !Finished!");
            isLoading = false;
        }
    };
    private static ContentManager instance;
    /// <summary>
    /// True from the moment Instance starts loading the scene until _contentManagerLoaded sees it
    /// loaded, so repeated Instance calls in between don't load it again.
    /// </summary>
    private static bool isLoading;

    private const string sceneName = "ContentManager";
    public ContentDownloadIndicator indicatior;


    /// <summary>
    /// Default server base; Init replaces it with the primary bundle server's host and port when
    /// the JSON check succeeds.
    /// </summary>
    public static string SERVER_IP = "http://203.0.113.10:8090";
    private static string sourceURL = "http://203.0.113.10:8090/?file=bundles/Android/";

    /// <summary>
    /// Init overwrites this with the JSON result, and InitializeConfig sets it false when the
    /// remote config can't be read.
    /// </summary>
    public static bool connected = true;
    public static bool isStarted = false;

    /// <summary>
    /// While true, bundle downloads after initialization don't show the indicator canvas, though
    /// they still pause time.
    /// </summary>
    public static bool backGroundMode = true;

    public const string appVersion = "/1.07-12";

    /// <summary>
    /// Remote URLs are built as SERVER_IP + FILE_KEY + BUNDLES_DIR + appVersion + a suffix: OS_KEY
    /// for the bundle source, CONFIG_URL for the config, or a config entry's key for a properties
    /// file.
    /// </summary>
    public const string FILE_KEY = "/?file=";
    public const string BUNDLES_DIR = "madnessBundles";
    public const string UPDATE_KEY = "/?fileupdates=doit";
    public const string OS_KEY = "/Android";
    private const string CONFIG_URL = "/Properties/ContentManagerConfigTest.txt";

    /// <summary>
    /// Read from PlayerPrefs in Awake; Init compares the stored PlayerPrefs value directly rather
    /// than this field.
    /// </summary>
    private int currentVersion;
    [SerializeField]
    private Config config;
    private string localConfigPath;
    public string localManifestPath;
    private const string currentVersionKey = "version";
    /// <summary>
    /// Non-empty means manifest loading failed or was skipped; LoadSceneAnync then stops waiting
    /// and shows the retry dialog.
    /// </summary>
    private List<string> _downloadingErrors = new List<string>();
    private const string assetBundleManifestName = "/Android";

    /// <summary>
    /// Local save names that config entries pair with remote paths, as CreateConfig pairs
    /// "Properties/globalMap.xml" with globalMapSaveName.
    /// </summary>
    public const string animalDropSaveName = "_animalDrop.xml";
    public const string CONFIG_SAVE_NAME = "_config";
    public const string globalMapSaveName = "_globalMap.xml";
    public const string craftDbSaveName = "_craft";
    public const string itemSourcesSaveName = "_ItemSources";
    public const string shopSaveName = "_shop.xml";
    public const string animalsSaveName = "_animals.xml";
    public const string itemDataDbSaveName = "_ItemDataDB";
    public static List<string> errorList = new List<string>();

    public ContentManager()
    {
    }

    /// <summary>
    /// Throttles the download log: starting at 60, the first event raises it to 61 and the second
    /// logs and resets to 0, after which 61 silent events pass before the next log.
    /// </summary>
    private int debugCounter = 60;

    /// <summary>
    /// Loads the ContentManager scene additively when no instance exists and no load is pending;
    /// the scene finishes loading in a later frame, so the second search can still return null
    /// until then.
    /// </summary>
    public static ContentManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<ContentManager>();
            }
            if (instance == null) {
                if (!isLoading) {
                    Debug.LogWarning("[ContentManager] LoadScene");
                    isLoading = true;
                    SceneManager.sceneLoaded += _contentManagerLoaded;
                    SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
                }
                instance = FindObjectOfType<ContentManager>();
            }
            return instance;
        }
    }

    [ContextMenu("Create Test Config")]
    public void CreateConfig() // for test
    {
        var enc = Encoding.Default;
        byte[] configData;
        Config config = new Config();
        config.configs = new Pair[]
        {
            new Pair("Properties/globalMap.xml", globalMapSaveName),
        };

        string jsonConfig = JsonUtility.ToJson(config);
        configData = enc.GetBytes(jsonConfig);
        string path = Application.persistentDataPath + "/ContentManagerConfigTEST.txt";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        Debug.Log(path);
        var config_file = File.Create(path);
        config_file.Write(configData, 0, configData.Length);
        config_file.Dispose();
    }

    private float _progress;
    /// <summary>
    /// The setter forwards each value to the indicator; Init steps it by 1/count per properties
    /// file, so four entries give 0.25, 0.5, 0.75, 1.
    /// </summary>
    public float Progress {
        get {
            return _progress;
        }
        set {
            _progress = value;
            indicatior.SetProgress(_progress);
        }
    }

    void Awake()
    {
        // Raised by the bundle manager with an asset name and its request; an empty name means no
        // download is active, so time resumes and the canvas hides.
        AssetBundles.AssetBundleManager.DownloadingAsset += (name, download) =>
        {
            if (name != string.Empty)
            {
                if (!Initilized || !backGroundMode)
                {
                    if (debugCounter > 60)
                    {
                        debugCounter = 0;
                        Debug.Log("Content SetCanvas(true) Coz: " + name);
                    }
                    else
                    {
                        debugCounter++;
                    }
                    indicatior.SetCanvas(true);
                }
                SunController.SetTimeScale(0);
            }
            else
            {
                SunController.SetTimeScale(1);
                indicatior.SetCanvas(false);
            }
            // Before initialization the canvas is forced back on, even right after an empty-name
            // event hid it.
            if (!Initilized)
            {
                indicatior.SetCanvas(true);
            }
            // A buffering handler reports bytes so far against file size, e.g. StartPos 250 of
            // FileSize 1000 gives 0.25; a size of 0 is skipped so there is no division by zero.
            if (download != null && (download.downloadHandler is BufferingDownloadHandler))
            {
                var bHandler = (download.downloadHandler as BufferingDownloadHandler);
                if (bHandler.FileSize > 0)
                    Progress = (((float)bHandler.StartPos) / bHandler.FileSize);
            }
            // Play is allowed only once at least one bundle is loaded and no request is in flight.
            indicatior.SetPlayable(AssetBundles.AssetBundleManager.atleastOne && download == null);
        };
        localConfigPath = Application.persistentDataPath + "/config";
        localManifestPath = Application.streamingAssetsPath + "/localManifest";
        DontDestroyOnLoad(gameObject);
        // Uses the default server until Init learns the primary server and sets the URL again.
        AssetBundleManager.SetSourceAssetBundleURL(SERVER_IP + FILE_KEY + BUNDLES_DIR + appVersion + OS_KEY);
        // Assigned here so the Instance getter finds this object without loading the scene.
        instance = this;
        if (PlayerPrefs.HasKey(currentVersionKey))
        {
            currentVersion = PlayerPrefs.GetInt(currentVersionKey);
        }
        if (!SceneManager.GetSceneByName("MainMenu").isLoaded)
        {
            SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Additive);
        }
    }

    private void SetError(string error)
    {
        Debug.LogError(error);
    }

    private bool Initilized;

    protected void Start()
    {
        Debug.Log("ContentManager Start");
    }

    void OnEnable()
    {
        Verify.OnJsonLoaded += OnSuccessJsonLoaded;
    }

    void OnDisable()
    {
        Verify.OnJsonLoaded -= OnSuccessJsonLoaded;
    }


    void OnSuccessJsonLoaded(bool isJsonLoaded)
    {
        StartCoroutine(Init(isJsonLoaded));
    }

    /// <summary>
    /// Steps run in a fixed order: config, cache cleanup, properties files, OnBundlesLoaded,
    /// manifest, base bundles. Without the JSON result no config is fetched here, so config keeps
    /// its serialized value.
    /// </summary>
    IEnumerator Init(bool isJsonLoaded)
    {
        connected = isJsonLoaded;
        indicatior.SetTitle(Localization.GetTip("Checking internet connection..."));
        indicatior.SetMessage(String.Empty);
        if (isJsonLoaded)
        {
            var primaruServerJson = Verify.Instance.PrimaryBundleServer;
            SERVER_IP = string.Format("http://{0}:{1}", primaruServerJson.IPAdress, primaruServerJson.Port);
            AssetBundleManager.SetSourceAssetBundleURL(SERVER_IP + FILE_KEY + BUNDLES_DIR + appVersion + OS_KEY);
            yield return InitializeConfig(SERVER_IP + FILE_KEY + BUNDLES_DIR + appVersion + CONFIG_URL);
        }

        // A stored version that differs from the config's clears cached bundles, e.g. stored 5 and
        // config 6; a missing key reads as 0, so a first run with a nonzero version also clears.
        if (connected && PlayerPrefs.GetInt(currentVersionKey) != config.version)
        {
            Caching.CleanCache();
        }

        if (connected)
        {
            Progress = 0;
            foreach (var c in config.configs)
            {
                yield return DownloadProjectProperties(SERVER_IP + FILE_KEY + BUNDLES_DIR + appVersion + c.key, Application.persistentDataPath + "/", c.value);
                Progress += 1f / config.configs.Length;
            }
        }
        else
        {
            // Offline, no properties are downloaded, so this waits each frame until both balances
            // exist before going on.
            while (BalanceManager.ShopBalance == null)
            {
                Debug.Log("ShopBalance");
                yield return null;
            }
            while (BalanceManager.SourceBalance == null)
            {
                Debug.Log("SourceBalance");
                yield return null;
            }
            Debug.Log(config + " connected: " + connected);
        }


        if (OnBundlesLoaded != null)
            OnBundlesLoaded();

        yield return InitializeManifest((config == null) ? assetBundleManifestName : config.manifest);

        // Initilized is set before caching is ready, so from here download events follow
        // backGroundMode rather than always showing the canvas.
        if (config != null)
        {
            Initilized = true;
            while (!Caching.ready)
            {
                Debug.Log("!Caching.ready");
                yield return null;
            }
            indicatior.SetTitle(Localization.GetTip("Updating"));
            yield return UpdateVersion(config);
        }
        indicatior.SetTitle(!connected ? Localization.GetTip("Unable to connect to the internet") : Localization.GetTip("Version Valid"));
    }

    /// <summary>
    /// Tries the remote config, then the copy saved from an earlier run, then the one in streaming
    /// assets; each fallback runs only if config is still null.
    /// </summary>
    IEnumerator InitializeConfig(string finalUrl)
    {
        // Cleared first so a failed download or parse leaves null and triggers the fallbacks.
        config = null;

        Debug.Log("InitializeConfig started " + finalUrl);
        WWW w = new WWW(finalUrl);
        while (!w.isDone)
        {
            indicatior.SetProgress(w.progress);
            yield return null;
        }
        if (w.error != null)
        {
            Debug.Log("Download Config Failed :" + w.error);
            SetError(w.error);
        }
        else
        {
            indicatior.SetProgress(1f);
            // Invalid JSON is caught and leaves config null; only a parsed config is saved
            // locally.
            try
            {
                config = JsonUtility.FromJson<Config>(w.text);
                if (config != null)
                {
                    SaveConfig(config, localConfigPath);
                }
            }
            catch
            {
                Debug.Log("WWW Text isEmpty " + w.text.Length);
            }
        }
        w.Dispose();

        // The remote config failing marks the game offline even when the JSON check passed.
        if (config == null)
        {
            connected = false;
            Debug.LogWarning("Download config failed. Try to get local config...");
            config = LoadLocalConfig(localConfigPath);
        }

        if (config == null)
        {
			Debug.LogError("Get Presetted Config");
			yield return Base.GetFileInStreamingAssets(Application.streamingAssetsPath + "/"+CONFIG_SAVE_NAME, (data) =>
			{
				config = JsonUtility.FromJson<Config>(data);
			});
        }
        if (config == null)
        {
            SetError("Fail to load config!");
            Debug.LogError("Config loading failed!");
            yield break;
        }

        Debug.Log("InitializeConfig finished");
    }

    private string GetFilePathFromCache(string name)
    {
        return Application.streamingAssetsPath + "/" + name;
    }

    void SetSettingsLow()
    {
        SettingsController.Instance.SetSettings(4);
    }
    public static bool forceLow;

    /// <summary>
    /// Requests each base bundle, waits one frame, then stores the config version so the next start
    /// skips the cache clean; it doesn't wait for the bundles to finish loading.
    /// </summary>
    protected IEnumerator UpdateVersion(Config config)
    {
        foreach (var c in config.baseBundles)
        {
            AssetBundleManager.LoadAssetBundle(c);
        }
        yield return null;

        PlayerPrefs.SetInt(currentVersionKey, config.version);
    }

    public void SaveConfig(Config config, string path)
    {
        Debug.Log("SaveConfig");
        string jsonConfig = JsonUtility.ToJson(config);
        // Each char is cast to a single byte, so only the low 8 bits of every character are
        // written.
        Base.SaveFile(jsonConfig.Select(c => (byte)c).ToArray(), path, Base.SaveMode.Rewrite);
    }

    /// <summary>
    /// Returns null when the file is missing or empty; otherwise decodes with Encoding.Default and
    /// parses JSON.
    /// </summary>
    public Config LoadLocalConfig(string path)
    {
        byte[] data = new byte[0];
        if (!File.Exists(path))
        {
            Debug.LogError("There is No Downloaded Config");
            return null;
        }
        data = File.ReadAllBytes(path);
        if (data.Length == 0)
        {
            return null;
        }
        else
        {
            Debug.Log(Encoding.Default.GetString(data));
            return JsonUtility.FromJson<Config>(Encoding.Default.GetString(data));
        }
    }

    /// <summary>
    /// Compares full paths with a trailing separator on the root so a sibling like "/data/abc"
    /// doesn't match folder "/data/ab"; an empty folder means the current directory, and any path
    /// exception gives false.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        try
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Rejects names that would resolve outside savePath, such as "../x". A download error logs and
    /// stops before saving, so an existing file stays; Init still advances progress either way.
    /// </summary>
    public IEnumerator DownloadProjectProperties(string finalUrl, string savePath, string saveName)
    {
        if (string.IsNullOrEmpty(saveName) || !IsInsideFolder(savePath, savePath + saveName))
        {
            Debug.LogError("LoadingBundle  ERROR " + finalUrl + " invalid save name " + saveName);
            yield break;
        }
        Debug.Log(String.Format("Download {0} started", finalUrl));
        WWW download = new WWW(finalUrl);
        while (!download.isDone)
        {
            yield return null;
        }
        if (download.error != null)
        {
            Debug.LogError("LoadingBundle  ERROR " + finalUrl + " " + download.error);
            download.Dispose();
            yield break;
        }
        Base.SaveFile(download.bytes, savePath + saveName, Base.SaveMode.Rewrite);

        download.Dispose();
        Debug.Log(String.Format("Download {0} finished", finalUrl));
    }

    [Obsolete]
    public void StartLoadBundle(string bundleName)
    {
        AssetBundleManager.LoadAssetBundle(bundleName);
    }

    public IEnumerator LoadSceneAnync(string bundle, string sceneName, LoadSceneMode mode, UnityAction cancelAction = null)
    {
        // Only the first call without a manifest starts initialization; others wait below until a
        // manifest or an error appears.
        if (AssetBundleManager.AssetBundleManifestObject == null && !_tryGetManifest)
        {
            _tryGetManifest = true;
            yield return InitializeManifest((config == null) ? assetBundleManifestName : config.manifest);
        }
        while (AssetBundleManager.AssetBundleManifestObject == null && _downloadingErrors.Count == 0)
        {
            Debug.Log("AssetBundleManifestObject == null");
            yield return null;
        }
        if (_downloadingErrors.Count > 0)
        {
            yield return AskForRetryDownloadManifest(bundle, sceneName, mode, cancelAction);
            yield break; // the retry loads the scene again
        }
        Debug.LogWarning("OK == AssetBundleManager.AssetBundleManifestObject " + (AssetBundleManager.AssetBundleManifestObject == null));

        float startTime = Time.realtimeSinceStartup;

        Debug.LogWarning("LoadSceneAnync " + bundle + " " + sceneName);
        // Bundle names are lowercased before the bundle manager is asked.
        bundle = bundle.ToLower();
        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(bundle, sceneName, mode == LoadSceneMode.Additive);
        // A null request means no load operation was made, so nothing is awaited.
        if (request == null)
            yield break;
        yield return StartCoroutine(request);

        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.LogWarning("Finished loading scene " + sceneName + " in " + elapsedTime + " seconds");
    }

    /// <summary>
    /// Shows the dialog and returns after one frame without waiting for a choice. Retry clears the
    /// flag and errors and starts LoadSceneAnync again; cancel runs cancelAction if given.
    /// </summary>
    IEnumerator AskForRetryDownloadManifest(string bundle, string sceneName, LoadSceneMode mode, UnityAction cancelAction)
    {
        string message = Localization.GetError("Cannot connect to destination host. Do you want to retry download?");
        ErrorDialog.Instance.SetError(message, () =>
        {
            ErrorDialog.Instance.SetActive(false);
            _tryGetManifest = false;
            _downloadingErrors.Clear();
            StartCoroutine(LoadSceneAnync(bundle, sceneName, mode, cancelAction));
        }, () =>
        {
            if (cancelAction != null)
            {
                cancelAction.Invoke();
            }
            ErrorDialog.Instance.SetActive(false);
        });
        yield return null;
    }

    /// <summary>
    /// Records an error without loading when config is null, or when offline before initialization;
    /// otherwise it loads the manifest and records an error if none results.
    /// </summary>
    IEnumerator InitializeManifest(string manifestBunleName)
    {
    	if(config == null)
        {
            Debug.LogError("Config not Inited; ");  
            _downloadingErrors.Add("Config not Inited");
        }
        else if (!connected && !Initilized) {
            _downloadingErrors.Add("skip init manifest : no data to load");
            indicatior.SetProgress(1);
        }
        else {
            yield return AssetBundleManager.Initialize(manifestBunleName);
            if (AssetBundleManager.AssetBundleManifestObject == null)
                _downloadingErrors.Add("manifest " + manifestBunleName + " not loaded");
            indicatior.SetProgress(1);
        }
    }

    /// <summary>
    /// Compares lengths, then bytes in order, logging the first index that differs.
    /// </summary>
    public bool IsEqual(byte[] a, byte[] b)
    {
        if (a.Length != b.Length)
        {
            return false;
        }
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
            {
                Debug.Log("IT ISNT OK " + i);
                return false;
            }
        }
        Debug.Log("ITS OK");
        return true;
    }
}
