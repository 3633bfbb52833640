// Stand-in for Unity IAP's UnityEngine.Purchasing namespace: src only imports it, so it holds one internal placeholder type and nothing else.
namespace UnityEngine.Purchasing
{
    internal static class NamespacePlaceholder { }
}
