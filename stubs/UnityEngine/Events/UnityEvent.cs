// Stand-in for Unity's UnityEventBase, UnityEvent and UnityEvent<T0>: persistent calls (set in the editor, copied with the object, target
// pointed at the copy) and runtime listeners, invoked in that order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Calls;
        [SerializeField] List<PersistentCall> m_PersistentCalls;

        [Serializable]
        internal sealed class PersistentCall
        {
            public Object target;
            public string method;
        }

        internal void AddCall(Delegate call) { (m_Calls ??= new List<Delegate>()).Add(call); }
        internal void RemoveCall(Delegate call) { m_Calls?.RemoveAll(c => c.Equals(call)); }
        internal Delegate[] Calls() { return m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray(); }
        internal void AddPersistentCall(Object target, string method) { (m_PersistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, method = method }); }
        public void RemoveAllListeners() { m_Calls?.Clear(); }

        internal void InvokePersistent(params object[] args)
        {
            if (m_PersistentCalls == null) return;
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!call.target) continue;
                foreach (MethodInfo m in call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == call.method && m.GetParameters().Length == args.Length) { m.Invoke(call.target, args); break; }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokePersistent(); foreach (UnityAction call in Calls()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}
