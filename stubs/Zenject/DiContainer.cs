// Stand-in for Zenject's DiContainer, InjectAttribute and Bind<T>() binder: bindings by type, lazy singletons injected once, [Inject] fields/properties/methods, Instantiate with extra args, a parent container for what is not bound here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute { }

    public class ConcreteBinderGeneric<TContract>
    {
        readonly DiContainer.Binding m_Binding;
        internal ConcreteBinderGeneric(DiContainer.Binding binding) { m_Binding = binding; }

        public ConcreteBinderGeneric<TContract> FromInstance(TContract instance) { m_Binding.Instance = instance; return this; }
        public ConcreteBinderGeneric<TContract> AsSingle() { m_Binding.Single = true; return this; }
    }

    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal sealed class Binding { public Type Concrete; public object Instance; public bool Single; }

        readonly Dictionary<Type, List<Binding>> m_Bindings = new Dictionary<Type, List<Binding>>();
        readonly HashSet<object> m_Injected = new HashSet<object>(ReferenceEqualityComparer.Instance);
        readonly DiContainer m_Parent;

        public DiContainer()
        {
            BindInstance(this);
            m_Injected.Add(this);
        }

        /// <summary>A container that resolves from the parent what it does not bind itself.</summary>
        public DiContainer(DiContainer parent) : this() { m_Parent = parent; }

        public ConcreteBinderGeneric<TContract> Bind<TContract>()
        {
            var binding = new Binding { Concrete = typeof(TContract) };
            if (!m_Bindings.TryGetValue(typeof(TContract), out List<Binding> list)) m_Bindings[typeof(TContract)] = list = new List<Binding>();
            list.Add(binding);
            return new ConcreteBinderGeneric<TContract>(binding);
        }

        public ConcreteBinderGeneric<TContract> BindInstance<TContract>(TContract instance) { return Bind<TContract>().FromInstance(instance); }

        public void DeclareSignal<TSignal>() { Bind<TSignal>().AsSingle(); }

        public T Resolve<T>() { return (T)Resolve(typeof(T)); }

        public object Resolve(Type contractType)
        {
            // An unbound type with no parent throws InvalidOperationException in this stub, where
            // Zenject throws ZenjectException.
            if (!m_Bindings.TryGetValue(contractType, out List<Binding> list) || list.Count == 0)
                return m_Parent != null ? m_Parent.Resolve(contractType) : throw new InvalidOperationException("Unable to resolve type '" + contractType + "'.");
            if (list.Count > 1) throw new InvalidOperationException("Found multiple matches when only one was expected for type '" + contractType + "'.");
            Binding b = list[0];
            if (b.Instance != null)
            {
                InjectOnce(b.Instance);
                return b.Instance;
            }
            object obj = Construct(b.Concrete, new object[0]);
            if (b.Single) b.Instance = obj;
            InjectOnce(obj);
            return obj;
        }

        public T TryResolve<T>() where T : class { return (T)TryResolve(typeof(T)); }
        public object TryResolve(Type contractType) { return m_Bindings.ContainsKey(contractType) ? Resolve(contractType) : m_Parent?.TryResolve(contractType); }

        public T Instantiate<T>(object[] extraArgs)
        {
            object obj = Construct(typeof(T), extraArgs ?? new object[0]);
            Inject(obj);
            return (T)obj;
        }

        /// <summary>Fills the [Inject] fields and properties, then calls the [Inject] methods, base class first.</summary>
        public void Inject(object injectable)
        {
            m_Injected.Add(injectable);
            var chain = new List<Type>();
            for (Type t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                    if (f.IsDefined(typeof(InjectAttribute), false)) f.SetValue(injectable, Resolve(f.FieldType));
                foreach (PropertyInfo p in t.GetProperties(Members))
                    if (p.IsDefined(typeof(InjectAttribute), false)) p.SetValue(injectable, Resolve(p.PropertyType));
            }
            foreach (Type t in chain)
                foreach (MethodInfo m in t.GetMethods(Members))
                    if (m.IsDefined(typeof(InjectAttribute), false))
                        m.Invoke(injectable, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray(), null);
        }

        /// <summary>Injects an object unless this container has injected it already.</summary>
        internal void InjectOnce(object injectable)
        {
            if (!m_Injected.Contains(injectable)) Inject(injectable);
        }

        /// <summary>Injects the bound instances that nothing has resolved yet.</summary>
        internal void InjectBoundInstances()
        {
            foreach (Binding b in m_Bindings.Values.SelectMany(l => l).ToArray())
                if (b.Instance != null) InjectOnce(b.Instance);
        }

        object Construct(Type type, object[] extraArgs)
        {
            if (typeof(UnityEngine.Component).IsAssignableFrom(type))
                throw new InvalidOperationException("Cannot create the component '" + type + "' with new; bind it with FromInstance.");
            ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ConstructorInfo ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? ctors.OrderByDescending(c => c.GetParameters().Length).First();
            // Extra arguments fill only constructor parameters, each taken by the first parameter
            // whose type it fits, and any left over are ignored; Zenject also offers them to
            // [Inject] members and throws when some go unused.
            var unused = new List<object>(extraArgs);
            object[] args = ctor.GetParameters().Select(p =>
            {
                object extra = unused.FirstOrDefault(a => p.ParameterType.IsInstanceOfType(a));
                if (extra == null) return Resolve(p.ParameterType);
                unused.Remove(extra);
                return extra;
            }).ToArray();
            return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
