// Stand-in for the AssetBundles library's AssetBundleManager: downloads bundles from the source URL (the manifest too); a downloaded bundle's content is the host's scene of the level name.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class AssetBundleManager : MonoBehaviour
    {
        static AssetBundleManager s_Instance;
        static string s_BaseURL = "";

        readonly Dictionary<string, UnityWebRequest> m_Downloading = new Dictionary<string, UnityWebRequest>();
        readonly Dictionary<string, string> m_Errors = new Dictionary<string, string>();
        readonly HashSet<string> m_Loaded = new HashSet<string>();
        readonly List<AssetBundleLoadOperation> m_Operations = new List<AssetBundleLoadOperation>();

        // Raised with the bundle's name and request when its download starts, and with ("", null) when a download ends.
        public static event Action<string, UnityWebRequest> DownloadingAsset;
        public static bool atleastOne;

        AssetBundleManifest m_Manifest;

        // Set once the manifest bundle is downloaded (Initialize); kept by the manager object, so an engine reset drops it.
        public static AssetBundleManifest AssetBundleManifestObject
        {
            get { return s_Instance ? s_Instance.m_Manifest : null; }
            set { Instance.m_Manifest = value; }
        }

        // The manager object lives in DontDestroyOnLoad, made on first use.
        static AssetBundleManager Instance
        {
            get
            {
                if (!s_Instance)
                {
                    var go = new GameObject("AssetBundleManager");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<AssetBundleManager>();
                }
                return s_Instance;
            }
        }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            // This stub only adds a trailing slash; the library also appends the platform folder
            // name to the base URL.
            s_BaseURL = absolutePath.EndsWith("/") ? absolutePath : absolutePath + "/";
        }

        public static bool IsBundleLoaded(string assetBundleName) { return Instance.m_Loaded.Contains(assetBundleName); }
        public static bool IsBundleLoading(string assetBundleName) { return Instance.m_Downloading.ContainsKey(assetBundleName); }
        internal static string GetError(string assetBundleName) { return Instance.m_Errors.TryGetValue(assetBundleName, out string error) ? error : null; }

        public static void DebugLoadedBundles() { Debug.Log("Loaded bundles: " + string.Join(", ", Instance.m_Loaded)); }

        public static void LoadAssetBundle(string assetBundleName)
        {
            AssetBundleManager manager = Instance;
            if (manager.m_Loaded.Contains(assetBundleName) || manager.m_Downloading.ContainsKey(assetBundleName)) return;
            manager.m_Errors.Remove(assetBundleName);
            // This stub downloads only the named bundle, with no reference count; the library also
            // loads the bundle's dependencies listed in the manifest and counts references for
            // unloading.
            var request = new UnityWebRequest(s_BaseURL + assetBundleName) { downloadHandler = new BufferingDownloadHandler() };
            manager.m_Downloading[assetBundleName] = request;
            request.SendWebRequest();
            DownloadingAsset?.Invoke(assetBundleName, request);
        }

        // Downloads the manifest bundle (named after the platform folder); the operation ends when it is loaded or has failed.
        public static AssetBundleLoadOperation Initialize(string manifestAssetBundleName)
        {
            LoadAssetBundle(manifestAssetBundleName);
            var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName);
            Instance.m_Operations.Add(operation);
            return operation;
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            LoadAssetBundle(assetBundleName);
            var operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            Instance.m_Operations.Add(operation);
            return operation;
        }

        void Update()
        {
            foreach (var pair in new List<KeyValuePair<string, UnityWebRequest>>(m_Downloading))
            {
                UnityWebRequest request = pair.Value;
                if (!request.isDone) continue;
                m_Downloading.Remove(pair.Key);
                if (request.error != null)
                {
                    m_Errors[pair.Key] = request.error;
                    Debug.LogError("Failed downloading bundle " + pair.Key + " from " + request.url + ": " + request.error);
                }
                else
                {
                    // This stub records only the bundle's name, not an AssetBundle object; the
                    // library keeps the downloaded AssetBundle so its assets and scenes can be
                    // loaded.
                    m_Loaded.Add(pair.Key);
                    atleastOne = true;
                }
                DownloadingAsset?.Invoke(string.Empty, null);
            }
            m_Operations.RemoveAll(operation => !operation.Update());
        }

        void OnDestroy()
        {
            foreach (UnityWebRequest request in m_Downloading.Values) request.Abort();
            if (s_Instance == this) atleastOne = false;
        }
    }
}
