// Stand-in for Unity's LayerMask (a bit mask of the 32 layers and their names) and the host's StandIn.Layers, which names further layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        internal static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_Names[layer] : ""; }
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(s_Names, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

namespace StandIn
{
    public static class Layers
    {
        /// <summary>Names a layer (0..31) as the project's tag manager would.</summary>
        public static void Set(int layer, string name) { UnityEngine.LayerMask.s_Names[layer] = name ?? ""; }
    }
}
