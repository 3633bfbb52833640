// Stand-in for Unity's Light, RenderSettings and Gizmos: lighting kept as state, gizmo drawing does nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = Color.gray;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
