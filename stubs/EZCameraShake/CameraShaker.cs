// Stand-in for EZ Camera Shake's CameraShaker and CameraShakeInstance: shakes fade in and out over time and move the shaker's local position by a deterministic sine offset scaled by magnitude.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    internal enum CameraShakeState { FadingIn, FadingOut, Sustained, Inactive }

    public class CameraShakeInstance
    {
        const float PositionInfluence = 0.15f;

        readonly float m_Magnitude, m_Roughness;
        public float ScaleMagnitude = 1f;
        public bool DeleteOnInactive;

        float m_FadeIn, m_FadeOut, m_Fade, m_Tick;
        bool m_Sustain, m_Once;

        internal CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime, bool once)
        {
            m_Magnitude = magnitude;
            m_Roughness = roughness;
            m_FadeIn = fadeInTime;
            m_FadeOut = fadeOutTime;
            m_Once = once;
            DeleteOnInactive = once;
            m_Sustain = true;
            m_Fade = fadeInTime > 0f ? 0f : 1f;
            if (once && m_Fade >= 1f) m_Sustain = false;
        }

        internal CameraShakeState CurrentState
        {
            get
            {
                if (m_Sustain) return m_Fade < 1f ? CameraShakeState.FadingIn : CameraShakeState.Sustained;
                return m_Fade > 0f ? CameraShakeState.FadingOut : CameraShakeState.Inactive;
            }
        }

        public void StartFadeIn(float fadeInTime)
        {
            if (fadeInTime <= 0f) m_Fade = 1f;
            m_FadeIn = fadeInTime;
            m_Sustain = true;
        }

        public void StartFadeOut(float fadeOutTime)
        {
            if (fadeOutTime <= 0f) m_Fade = 0f;
            m_FadeOut = fadeOutTime;
            m_Sustain = false;
        }

        internal Vector3 UpdateShake(float deltaTime)
        {
            if (m_Sustain && m_Fade < 1f)
            {
                m_Fade = m_FadeIn > 0f ? Mathf.Clamp01(m_Fade + deltaTime / m_FadeIn) : 1f;
                if (m_Fade >= 1f && m_Once) m_Sustain = false;
            }
            else if (!m_Sustain && m_Fade > 0f)
                m_Fade = m_FadeOut > 0f ? Mathf.Clamp01(m_Fade - deltaTime / m_FadeOut) : 0f;

            m_Tick += deltaTime * m_Roughness;
            float amount = m_Magnitude * ScaleMagnitude * m_Fade * PositionInfluence;
            // The offset is sines of a tick that starts at 0, where EZ Camera Shake samples Perlin
            // noise from a random starting tick, so every run shakes the same way; magnitude 2 at
            // full fade moves each axis by at most 2 × 0.15 = 0.3.
            return new Vector3(Mathf.Sin(m_Tick), Mathf.Sin(m_Tick * 1.3f + 1f), Mathf.Sin(m_Tick * 0.7f + 2f)) * amount;
        }
    }

    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;

        readonly List<CameraShakeInstance> m_Shakes = new List<CameraShakeInstance>();
        Vector3 m_RestPosition;

        void Awake()
        {
            Instance = this;
            m_RestPosition = transform.localPosition;
        }

        void Update()
        {
            Vector3 offset = Vector3.zero;
            for (int i = m_Shakes.Count - 1; i >= 0; i--)
            {
                CameraShakeInstance shake = m_Shakes[i];
                offset += shake.UpdateShake(Time.deltaTime);
                if (shake.CurrentState == CameraShakeState.Inactive && shake.DeleteOnInactive) m_Shakes.RemoveAt(i);
            }
            // Only the position moves, around the local position taken in Awake; EZ Camera Shake
            // also turns the rotation and sets the position from its RestPositionOffset field.
            transform.localPosition = m_RestPosition + offset;
        }

        public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, 0f, false);
            m_Shakes.Add(shake);
            return shake;
        }

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime, true);
            m_Shakes.Add(shake);
            return shake;
        }
    }
}
