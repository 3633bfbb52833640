// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, TrailRenderer and Rendering.ShadowCastingMode: what is drawn and with which materials, kept as state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        // Materials this renderer made or was given as its own; the others are shared and get copied on first access.
        [NonSerialized] List<Material> m_Own = new List<Material>();

        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
        /// <summary>
        /// Only the enabled flag and the object's active state count here. In Unity, isVisible is
        /// true only while some camera actually renders the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }

        public Material material
        {
            get { return m_Materials.Length == 0 ? null : Own(0); }
            set { sharedMaterial = value; m_Own.Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_Own.AddRange(value); }
        }

        Material Own(int index)
        {
            Material m = m_Materials[index];
            if (m != null && !m_Own.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                m_Materials[index] = m;
                m_Own.Add(m);
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [NonSerialized] Dictionary<int, float> m_BlendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public float GetBlendShapeWeight(int index) { return m_BlendShapeWeights.TryGetValue(index, out float w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { m_BlendShapeWeights[index] = value; }
    }

    public sealed class LineRenderer : Renderer
    {
    }

    public sealed class TrailRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
