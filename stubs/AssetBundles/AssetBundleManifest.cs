// Stand-in for Unity's AssetBundleManifest: the bundle list object that AssetBundleManager holds (nothing loads one here).
namespace UnityEngine
{
    public class AssetBundleManifest : Object { }
}
