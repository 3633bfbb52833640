// Stand-in for Unity's AssetBundleManifest: the bundle list object that AssetBundleManager holds once its manifest bundle is downloaded.
namespace UnityEngine
{
    public class AssetBundleManifest : Object { }
}
