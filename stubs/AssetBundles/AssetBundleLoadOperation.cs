// Stand-in for the AssetBundles library's AssetBundleLoadOperation, AssetBundleLoadLevelOperation and AssetBundleLoadManifestOperation: wait for a bundle, then load the scene of the level name or hold the manifest.
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }

        // Called by the manager each frame; false once the operation needs no more updates.
        public abstract bool Update();
        public abstract bool IsDone();
    }

    internal sealed class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly string m_AssetBundleName, m_LevelName;
        readonly LoadSceneMode m_Mode;
        AsyncOperation m_Request;
        string m_DownloadingError;

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, LoadSceneMode mode)
        {
            m_AssetBundleName = assetBundleName;
            m_LevelName = levelName;
            m_Mode = mode;
        }

        public override bool Update()
        {
            if (m_Request != null || m_DownloadingError != null) return false;
            if (AssetBundleManager.IsBundleLoaded(m_AssetBundleName))
            {
                m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_Mode);
                return false;
            }
            m_DownloadingError = AssetBundleManager.GetError(m_AssetBundleName);
            return m_DownloadingError == null;
        }

        public override bool IsDone()
        {
            return m_DownloadingError != null || (m_Request != null && m_Request.isDone);
        }
    }

    internal sealed class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        readonly string m_AssetBundleName;
        bool m_Done;

        public AssetBundleLoadManifestOperation(string assetBundleName) { m_AssetBundleName = assetBundleName; }

        public override bool Update()
        {
            // This stub stores an empty new manifest once the bundle is downloaded, so it holds no
            // bundle list; the library loads the AssetBundleManifest asset out of the downloaded
            // bundle.
            if (AssetBundleManager.IsBundleLoaded(m_AssetBundleName)) AssetBundleManager.AssetBundleManifestObject = new AssetBundleManifest();
            m_Done = AssetBundleManager.IsBundleLoaded(m_AssetBundleName) || AssetBundleManager.GetError(m_AssetBundleName) != null;
            return !m_Done;
        }

        public override bool IsDone() { return m_Done; }
    }
}
