// Stand-in for Unity's Animator, AnimatorStateInfo and AnimatorTransitionInfo: parameters in dictionaries and a current state name whose normalized time grows with time (one second per loop); no transitions, no poses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        readonly float m_NormalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime) { m_Name = name; m_NormalizedTime = normalizedTime; }

        public float normalizedTime { get { return m_NormalizedTime; } }
        // Takes the state name alone or with its layer path ("Base Layer.Run").
        public bool IsName(string name) { return !string.IsNullOrEmpty(m_Name) && (name == m_Name || name.EndsWith("." + m_Name)); }
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get { return 0f; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        string m_State = "";
        float m_Speed = 1f;
        [NonSerialized] float m_StateTime;
        [NonSerialized] float m_LastTime = Time.time;

        public float speed { get { return m_Speed; } set { Advance(); m_Speed = value; } }

        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool b) && b; }
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float f) ? f : 0f; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        // Moves towards the value by deltaTime / dampTime of the way, and lands on it once close.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            float next = dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime);
            m_Floats[name] = Math.Abs(value - next) < 1e-3f ? value : next;
        }
        public int GetInteger(string name) { return m_Ints.TryGetValue(name, out int i) ? i : 0; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        // Triggers stay set until reset: no transition consumes them.
        public void SetTrigger(string name) { m_Bools[name] = true; }
        public void ResetTrigger(string name) { m_Bools[name] = false; }

        public void Play(string stateName)
        {
            m_State = stateName;
            m_StateTime = 0f;
            m_LastTime = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo(m_State, m_StateTime);
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }

        void Advance()
        {
            if (isActiveAndEnabled) m_StateTime += (Time.time - m_LastTime) * m_Speed;
            m_LastTime = Time.time;
        }
    }
}
