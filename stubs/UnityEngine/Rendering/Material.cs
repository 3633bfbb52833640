// Stand-in for Unity's Material and Shader: shader properties kept in dictionaries, shader globals kept statically; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color> { ["_Color"] = Color.white };
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return m_Textures.TryGetValue("_MainTex", out Texture t) ? t : null; } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        /// <summary>
        /// The shader is never consulted here, so a name that was never set gives Color.clear.
        /// Unity logs an error when the material's shader has no such colour property.
        /// </summary>
        public Color GetColor(string name) { return m_Colors.TryGetValue(name, out Color c) ? c : Color.clear; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
    }

    public sealed class Shader : Object
    {
        internal static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();
        internal static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();

        Shader() { }

        public static void SetGlobalVector(string name, Vector4 value) { s_GlobalVectors[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_GlobalVectors[name] = value; }
        public static void SetGlobalFloat(string name, float value) { s_GlobalFloats[name] = value; }
    }
}
