// Stand-in for Unity's AnimationCurve and Keyframe: cubic Hermite curves through keys with in/out tangents, clamped outside the keys.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = value.OrderBy(k => k.time).ToArray(); } }

        /// <summary>
        /// Always clamps outside the keys and ignores tangent weights; Unity's curve follows its
        /// preWrapMode and postWrapMode and honours weighted keys, which this stub lacks.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (time > m_Keys[i + 1].time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            // An infinite tangent means a step: the value holds until the next key.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
