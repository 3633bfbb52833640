// Stand-in for Zenject's Signal<TDerived, ...> (1 to 3 parameters): Fire calls the listeners in the order they subscribed.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public abstract class SignalBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void AddListener(Delegate listener) { m_Listeners.Add(listener); }
        protected void RemoveListener(Delegate listener) { m_Listeners.Remove(listener); }
        protected Delegate[] Listeners { get { return m_Listeners.ToArray(); } }
    }

    public abstract class Signal<TDerived, TParam1> : SignalBase where TDerived : Signal<TDerived, TParam1>
    {
        public void Listen(Action<TParam1> listener) { AddListener(listener); }
        public void Unlisten(Action<TParam1> listener) { RemoveListener(listener); }
        public void Fire(TParam1 p1) { foreach (Action<TParam1> a in Listeners) a(p1); }
    }

    public abstract class Signal<TDerived, TParam1, TParam2> : SignalBase where TDerived : Signal<TDerived, TParam1, TParam2>
    {
        public void Listen(Action<TParam1, TParam2> listener) { AddListener(listener); }
        public void Unlisten(Action<TParam1, TParam2> listener) { RemoveListener(listener); }
        public void Fire(TParam1 p1, TParam2 p2) { foreach (Action<TParam1, TParam2> a in Listeners) a(p1, p2); }
    }

    public abstract class Signal<TDerived, TParam1, TParam2, TParam3> : SignalBase where TDerived : Signal<TDerived, TParam1, TParam2, TParam3>
    {
        public void Listen(Action<TParam1, TParam2, TParam3> listener) { AddListener(listener); }
        public void Unlisten(Action<TParam1, TParam2, TParam3> listener) { RemoveListener(listener); }
        public void Fire(TParam1 p1, TParam2 p2, TParam3 p3) { foreach (Action<TParam1, TParam2, TParam3> a in Listeners) a(p1, p2, p3); }
    }
}
