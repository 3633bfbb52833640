// Stand-in for Unity's BaseMeshEffect, VertexHelper and UIVertex: a component that edits a graphic's vertex list.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Only position and colour here; Unity's UIVertex also carries a normal, a tangent and UV
    /// channels.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public void Clear() { m_Vertices.Clear(); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(m_Vertices); }
        public void AddUIVertexTriangleStream(List<UIVertex> verts) { m_Vertices.AddRange(verts); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
