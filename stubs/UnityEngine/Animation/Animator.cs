// Stand-in for Unity's Animator, AnimatorStateInfo and AnimatorTransitionInfo: parameters in dictionaries and a current state name whose normalized time grows with time (one second per loop);
// the states the host defines (StandIn.Animators) are entered by their bool, trigger or integer value and play their clip's curves and events; no blending, no poses.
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
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        string m_State = "";
        float m_Speed = 1f;
        [NonSerialized] float m_StateTime;
        [NonSerialized] float m_LastTime = Time.time;
        internal StandIn.AnimatorState[] m_States = new StandIn.AnimatorState[0];
        [NonSerialized] StandIn.AnimatorState m_Playing;
        [NonSerialized] string m_DefaultState = "";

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
        // Triggers stay set until reset or until they enter a defined state.
        public void SetTrigger(string name) { m_Bools[name] = true; m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Bools[name] = false; m_Triggers.Remove(name); }

        public void Play(string stateName)
        {
            Leave();
            m_State = m_DefaultState = stateName;
            m_StateTime = 0f;
            m_LastTime = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo(m_State, m_Playing != null ? m_StateTime / m_Playing.Length : m_StateTime);
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }

        void Advance()
        {
            if (isActiveAndEnabled) m_StateTime += (Time.time - m_LastTime) * m_Speed;
            m_LastTime = Time.time;
        }

        // The animation update (once a frame, from the engine): enters a defined state whose parameter holds, plays its clip's
        // curves and events, and at the clip's end plays it again while the parameter holds, else goes back to the default state.
        internal void Tick()
        {
            float before = m_StateTime;
            Advance();
            if (m_Playing == null)
            {
                m_Playing = Array.Find(m_States, s => Holds(s.When));
                if (m_Playing == null) return;
                Enter();
                before = -1f;
            }
            StandIn.AnimatorState playing = m_Playing;
            foreach (var e in playing.Events)
                if (e.Key > before && e.Key <= m_StateTime) gameObject.SendMessage(e.Value, SendMessageOptions.DontRequireReceiver);
            if (m_Playing != playing) return;
            if (m_StateTime < playing.Length) { foreach (var c in playing.Curves) m_Floats[c.Key] = c.Value.Evaluate(m_StateTime); return; }
            if (Holds(playing.When)) Enter();
            else { Leave(); m_State = m_DefaultState; m_StateTime = 0f; }
        }

        // A bool or trigger name, or an integer parameter's value written "State=1".
        bool Holds(string when)
        {
            int eq = when.IndexOf('=');
            return eq < 0 ? GetBool(when) : GetInteger(when.Substring(0, eq)) == int.Parse(when.Substring(eq + 1));
        }

        void Enter()
        {
            m_State = m_Playing.Name;
            m_StateTime = 0f;
            if (m_Triggers.Remove(m_Playing.When)) m_Bools[m_Playing.When] = false;
            foreach (var c in m_Playing.Curves) m_Floats[c.Key] = c.Value.Evaluate(0f);
        }

        void Leave()
        {
            if (m_Playing != null) foreach (var c in m_Playing.Curves) m_Floats[c.Key] = 0f;
            m_Playing = null;
        }
    }
}
