// Stand-in for Unity's UnityEventBase, UnityEvent and UnityEvent<T0>: runtime listeners added, removed and invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;

        internal void AddCall(Delegate call) { (m_Calls ??= new List<Delegate>()).Add(call); }
        internal void RemoveCall(Delegate call) { m_Calls?.RemoveAll(c => c.Equals(call)); }
        internal Delegate[] Calls() { return m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray(); }
        public void RemoveAllListeners() { m_Calls?.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}
