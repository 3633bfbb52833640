// Stand-in for Unity's UnityEngine.Assertions namespace: src only imports it, so it holds one internal placeholder.
namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder { }
}
