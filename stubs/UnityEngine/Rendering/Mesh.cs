// Stand-in for Unity's Mesh, MeshFilter and LODGroup: geometry arrays and the forced level of detail kept as state.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        // No blend shapes can be added here.
        public int blendShapeCount { get { return 0; } }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class LODGroup : Component
    {
        // -1: chosen by distance.
        int m_ForcedLod = -1;
        public void ForceLOD(int index) { m_ForcedLod = index; }
    }
}
