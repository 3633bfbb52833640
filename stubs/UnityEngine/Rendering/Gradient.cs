// Stand-in for Unity's Gradient, GradientColorKey and GradientAlphaKey: colour and alpha keys blended linearly by time.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_ColorKeys.Clone(); } set { m_ColorKeys = value.OrderBy(k => k.time).ToArray(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); } set { m_AlphaKeys = value.OrderBy(k => k.time).ToArray(); } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>
        /// Always blends linearly between neighbouring keys. Unity's Gradient also has a fixed mode
        /// that steps from key to key, which this stub lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            int i = Segment(m_ColorKeys.Length, k => m_ColorKeys[k].time, time, out float f);
            Color c = Color.Lerp(m_ColorKeys[i].color, m_ColorKeys[Math.Min(i + 1, m_ColorKeys.Length - 1)].color, f);
            int j = Segment(m_AlphaKeys.Length, k => m_AlphaKeys[k].time, time, out float g);
            c.a = Mathf.Lerp(m_AlphaKeys[j].alpha, m_AlphaKeys[Math.Min(j + 1, m_AlphaKeys.Length - 1)].alpha, g);
            return c;
        }

        // Index of the key at or before time and the fraction towards the next one; clamped at both ends.
        static int Segment(int count, Func<int, float> timeOf, float time, out float fraction)
        {
            fraction = 0f;
            if (time <= timeOf(0)) return 0;
            for (int i = 0; i < count - 1; i++)
                if (time <= timeOf(i + 1))
                {
                    float span = timeOf(i + 1) - timeOf(i);
                    fraction = span > 0f ? (time - timeOf(i)) / span : 1f;
                    return i;
                }
            return count - 1;
        }
    }
}
