// Stand-in for Unity's Mesh, MeshFilter and LODGroup: geometry arrays, blend shape names and the forced level of detail kept as state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        readonly List<string> m_BlendShapes = new List<string>();
        // A shape's frames only name it here: nothing is deformed.
        public int blendShapeCount { get { return m_BlendShapes.Count; } }
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!m_BlendShapes.Contains(shapeName)) m_BlendShapes.Add(shapeName);
        }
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
