// Stand-in host API (not Unity's): runs frames, calls the MonoBehaviour life cycle, coroutines and invokes, loads the scenes and prefabs the host registered, and quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int PhaseUpdate = 0, PhaseFixed = 1, PhaseEndOfFrame = 2;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly List<KeyValuePair<float, Action>> s_Delayed = new List<KeyValuePair<float, Action>>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<Action> s_SceneOps = new List<Action>();
        static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> s_SceneOrder = new List<string>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly SceneData s_AssetScene = new SceneData { name = "Assets", isAsset = true };
        static readonly SceneData s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true, handle = -1 };
        static SceneData s_Building;
        static int s_Suspend, s_NextHandle = 1;
        static bool s_QuitRequested;

        internal static readonly List<SceneData> LoadedScenes = new List<SceneData>();
        internal static SceneData ActiveScene;
        public static Scene DontDestroyOnLoadScene { get { return new Scene(s_DontDestroy); } }

        /// <summary>Seconds of game time one Frame() advances.</summary>
        public static float FrameTime = 1f / 30f;
        public static bool HasQuit { get; private set; }

        sealed class Invocation { public MonoBehaviour owner; public string method; public float next, rate; }

        // ---------- host registration ----------
        public static void RegisterScene(string name, Action build)
        {
            if (!s_SceneOrder.Contains(name)) s_SceneOrder.Add(name);
            s_SceneBuilders[name] = build;
        }

        /// <summary>Adds to a registered scene: build runs after what the scene's registration builds.</summary>
        public static void AddToScene(string name, Action build)
        {
            Action first = s_SceneBuilders[name];
            s_SceneBuilders[name] = () => { first(); build(); };
        }

        /// <summary>Builds a prefab (an asset outside every scene, never awake) and registers it under a Resources path when one is given.</summary>
        public static GameObject MakePrefab(string name, Action<GameObject> build, string resourcesPath = null)
        {
            SceneData saved = s_Building;
            s_Building = s_AssetScene;
            s_Suspend++;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                if (resourcesPath != null) s_Prefabs[resourcesPath] = root;
                return root;
            }
            finally { s_Suspend--; s_Building = saved; }
        }

        internal static GameObject GetPrefab(string path) { return s_Prefabs.TryGetValue(path, out GameObject go) ? go : null; }
        internal static string SceneName(int index) { return index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : "Scene" + index; }

        /// <summary>Loads the first scene now.</summary>
        public static void Start(string sceneName) { LoadNow(sceneName, LoadSceneMode.Single); }

        // Every scene object goes, and with it what an OnDestroy creates meanwhile (a singleton asked for again).
        static void DestroyAll()
        {
            GameObject[] roots;
            while ((roots = s_Objects.Where(go => !go.m_Destroyed && go.transform.parent == null && !go.m_Scene.isAsset).ToArray()).Length > 0)
                foreach (GameObject go in roots) DestroyNow(go);
        }

        /// <summary>Destroys everything and clears all engine state; the scene and prefab registrations stay only if keepRegistrations.</summary>
        public static void Reset(bool keepRegistrations = false)
        {
            DestroyAll();
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Delayed.Clear(); s_DestroyQueue.Clear(); s_SceneOps.Clear();
            LoadedScenes.Clear(); ActiveScene = null; s_QuitRequested = false; HasQuit = false;
            if (!keepRegistrations) { s_SceneBuilders.Clear(); s_SceneOrder.Clear(); s_Prefabs.Clear(); s_Objects.Clear(); }
            SceneManager.ClearEvents();
            Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = Time.fixedTime = 0f;
            Time.timeScale = 1f; Time.frameCount = 0; Time.s_DeltaTime = 0f;
            Input.Reset();
            Prefs.Reset();
            Log.Reset();
        }

        // ---------- frames ----------
        public static void Frames(int count) { for (int i = 0; i < count && !HasQuit; i++) Frame(); }
        public static void Wait(float seconds) { int n = (int)Math.Ceiling(seconds / FrameTime - 1e-4); Frames(Math.Max(n, 1)); }

        public static void Frame()
        {
            if (HasQuit) return;
            float dt = FrameTime;
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.s_DeltaTime = dt * Time.timeScale;
            Time.time += Time.s_DeltaTime;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.timeSinceLevelLoad += Time.s_DeltaTime;

            // Fixed steps catch up with Time.time with no cap, so a large timeScale runs many
            // FixedUpdates in one frame; Unity limits how far one frame catches up by
            // Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.s_InFixedUpdate = true;
                try
                {
                    Broadcast("FixedUpdate", true);
                    Guard(Physics.Simulate);
                    RunCoroutines(PhaseFixed);
                }
                finally { Time.s_InFixedUpdate = false; }
            }

            foreach (Behaviour b in s_Behaviours.ToArray())
                if (!b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    if (b is MonoBehaviour mb && FindMethod(b.GetType(), "Start", 0) is MethodInfo m && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                        Guard(() => StartCoroutine(mb, (IEnumerator)m.Invoke(b, null), "Start"));
                    else CallMessage(b, "Start", null);
                }
            Broadcast("Update", true);
            RunInvokes();
            RunCoroutines(PhaseUpdate);
            // the animation update: the animators play their states, then IK callbacks on the objects that hold an enabled Animator
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b is Animator a && b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Guard(a.Tick);
            // OnAnimatorIK goes once, with layer 0, to every started behaviour on an object with
            // an enabled Animator, whatever the layers' IK pass settings; Unity calls it once for
            // each layer that has IK pass turned on.
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed && b.GetComponent<Animator>() is Animator a && a.isActiveAndEnabled)
                    CallMessage(b, "OnAnimatorIK", 0);
            Broadcast("LateUpdate", true);
            RunCoroutines(PhaseEndOfFrame);
            Input.EndFrame();
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (Object o in s_DestroyQueue.ToArray()) if (o) DestroyNow(o);
            s_DestroyQueue.Clear();
            Action[] ops = s_SceneOps.ToArray();
            s_SceneOps.Clear();
            foreach (Action op in ops) op();
            if (s_QuitRequested) Quit();
        }

        static void Broadcast(string message, bool startedOnly)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if ((!startedOnly || b.m_Started) && b.isActiveAndEnabled && !b.m_Destroyed) CallMessage(b, message, null);
        }

        /// <summary>Sends OnApplicationPause(paused) to every behaviour.</summary>
        public static void Pause(bool paused) { foreach (Behaviour b in s_Behaviours.ToArray()) if (!b.m_Destroyed) CallMessage(b, "OnApplicationPause", paused); }

        internal static void RequestQuit() { s_QuitRequested = true; }

        /// <summary>Quits as the player does: OnApplicationQuit, everything destroyed, PlayerPrefs saved.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            foreach (Behaviour b in s_Behaviours.ToArray()) if (!b.m_Destroyed) CallMessage(b, "OnApplicationQuit", null);
            PlayerPrefs.Save();
            DestroyAll();
            HasQuit = true;
        }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(Inst | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            return s_Methods[key] = found;
        }

        /// <summary>Calls a message method by name with no or one argument; returns whether one was found. Exceptions are logged as Unity does.</summary>
        internal static bool CallMessage(Component target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? (arg != null ? FindMethod(target.GetType(), name, 0) : null);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            Guard(() =>
            {
                object result = m.Invoke(target, args);
                // A message whose method returns an IEnumerator is run as a coroutine whatever the
                // message is, Awake and Update included; Unity starts coroutines this way only for
                // Start and some event messages and ignores the returned value of the others.
                if (result is IEnumerator routine && target is MonoBehaviour mb && target.gameObject.activeInHierarchy) StartCoroutine(mb, routine, name);
            });
            return true;
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---------- object model ----------
        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static IEnumerable<GameObject> AllObjects() { return s_Objects.Where(g => !g.m_Destroyed && !g.transform.root.gameObject.m_Scene.isAsset).ToArray(); }

        internal static Scene SceneForNewObject()
        {
            if (s_Building != null) return new Scene(s_Building);
            if (ActiveScene == null) { ActiveScene = new SceneData { name = "Untitled", isLoaded = true, handle = s_NextHandle++ }; LoadedScenes.Add(ActiveScene); }
            return new Scene(ActiveScene);
        }

        internal static Component AddComponentInternal(GameObject go, Type type)
        {
            Component c;
            if (typeof(Transform).IsAssignableFrom(type) && go.m_Components.Count > 0)
            {
                // a RectTransform replaces the plain Transform, keeping its place in the hierarchy
                var old = (Transform)go.m_Components[0];
                if (old.GetType() == type) return old;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.m_GameObject = go;
                t.m_Parent = old.m_Parent;
                t.m_Children.AddRange(old.m_Children);
                foreach (Transform child in t.m_Children) child.m_Parent = t;
                if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
                t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
                go.m_Components[0] = t;
                old.m_Destroyed = true;
                return t;
            }
            c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            // as Unity, a class that declares only constructors with parameters gets its base classes' constructor run
            Type init = type;
            while (init.GetConstructor(Inst, null, Type.EmptyTypes, null) == null) init = init.BaseType;
            init.GetConstructor(Inst, null, Type.EmptyTypes, null).Invoke(c, null);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is Behaviour b && s_Suspend == 0 && go.activeInHierarchy)
            {
                Awake(b);
                if (b.m_Enabled && !b.m_Destroyed) Enable(b);
            }
            return c;
        }

        static void Awake(Behaviour b)
        {
            if (b.m_Awoken) return;
            b.m_Awoken = true;
            s_Behaviours.Add(b);
            CallMessage(b, "Awake", null);
        }

        static void Enable(Behaviour b)
        {
            if (b.m_EnabledCalled) return;
            b.m_EnabledCalled = true;
            CallMessage(b, "OnEnable", null);
        }

        static void Disable(Behaviour b)
        {
            if (!b.m_EnabledCalled) return;
            b.m_EnabledCalled = false;
            CallMessage(b, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_Awoken || s_Suspend > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.m_Enabled) Enable(b); else Disable(b);
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.m_Children.ToArray())
                foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (s_Suspend > 0) return;
            foreach (GameObject g in Subtree(go).ToArray())
            {
                if (g.activeInHierarchy != nowActive || g.m_Destroyed) continue;
                foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (b.m_Destroyed) continue;
                    if (nowActive)
                    {
                        Awake(b);
                        if (b.m_Enabled && !b.m_Destroyed && g.activeInHierarchy) Enable(b);
                    }
                    else
                    {
                        if (b.m_Enabled) Disable(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb, c => true);
                    }
                }
            }
        }

        static void AwakeTree(GameObject root)
        {
            foreach (GameObject g in Subtree(root).ToArray())
                if (g.activeInHierarchy && !g.m_Destroyed)
                    foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                    {
                        if (b.m_Destroyed || !g.activeInHierarchy) continue;
                        Awake(b);
                        if (b.m_Enabled && !b.m_Destroyed) Enable(b);
                    }
        }

        internal static GameObject FindByName(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in AllObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (c && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        // ---------- destroy ----------
        internal static void QueueDestroy(Object obj) { if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            // A Transform passed here destroys its whole GameObject, unlike Unity, which refuses
            // to destroy a Transform and logs an error.
            if (obj is GameObject go)
            {
                GameObject[] all = Subtree(go).ToArray();
                // an active object being destroyed is disabled first (it stays active meanwhile)
                foreach (GameObject g in all)
                    if (g.activeInHierarchy)
                        foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                            if (b.m_Enabled && !b.m_Destroyed) Disable(b);
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.m_Components.OfType<Behaviour>().ToArray())
                        if (b.m_Awoken && !b.m_Destroyed) CallMessage(b, "OnDestroy", null);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components) Forget(c);
                    g.m_Destroyed = true;
                }
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                s_Objects.RemoveAll(g => g.m_Destroyed);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.m_Enabled && c.gameObject.activeInHierarchy) Disable(b);
                    if (b.m_Awoken) CallMessage(b, "OnDestroy", null);
                }
                c.gameObject.m_Components.Remove(c);
                Forget(c);
            }
            else obj.m_Destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is Behaviour b) s_Behaviours.Remove(b);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
        }

        // ---------- instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // An object that is neither a GameObject nor a component is copied field by field,
                // private, readonly and non-serialized fields included, and its references are
                // shared with the original rather than cloned; Unity's Instantiate copies only
                // serialized data and gives nested serializable classes fresh copies.
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                var map0 = new Dictionary<object, object>();
                CopyFields(original, copy, original.GetType(), map0, 0, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            s_Suspend++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, null, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, sc.GetType(), map, 0, false);
                clone.name = source.name + "(Clone)";
                clone.m_Scene = SceneForNewObject();
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { s_Suspend--; }
            if (s_Suspend == 0) AwakeTree(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            Transform st = src.transform;
            if (st.GetType() != typeof(Transform)) AddComponentInternal(go, st.GetType());
            Transform t = go.transform;
            map[st] = t;
            if (parent != null) { go.m_Scene = default; t.m_Parent = parent; parent.m_Children.Add(t); }
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st.GetType() != typeof(Transform)) CopyFields(st, t, st.GetType(), map, 0, false, typeof(Transform));
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !c) continue;
                Component copy = AddComponentInternal(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children) CloneTree(child.gameObject, t, map);
            return go;
        }

        static bool IsStub(Type t) { return t.Assembly == typeof(Engine).Assembly; }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth, bool all, Type stopAt = null)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != stopAt; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Inst | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !all || f.IsNotSerialized && !all) continue;
                    bool serialized = all || IsStub(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (!serialized || !all && !IsSerializable(f.FieldType)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, depth, all));
                }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t == typeof(object)) return false;
            // Only the element type is checked, so arrays of arrays and List<List<T>> count as
            // serializable and get copied here; Unity does not serialize nested collections, so it
            // does not copy such fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false;
            return t.IsValueType || t.IsSerializable;
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth, bool shallow)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            // Past depth 7 a nested serializable object is handed back as is, so the clone shares
            // it with the original; Unity's copies never share such instances with their source.
            if (t.IsPrimitive || t.IsEnum || value is string || shallow || depth > 7) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1, false), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CloneValue(item, map, depth + 1, false));
                return copy;
            }
            if (!IsSerializable(t)) return value;
            object result = t.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, result, t, map, depth + 1, false);
            return result;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.m_Wait = null;
                co.m_Phase = PhaseUpdate;
                co.m_ReadyFrame = Time.frameCount + 1;
                switch (y)
                {
                    case IEnumerator nested: co.m_Stack.Push(nested); continue;
                    case WaitForSeconds ws: float until = Time.time + ws.m_Seconds; co.m_Wait = () => Time.time >= until; break;
                    case WaitForEndOfFrame _: co.m_Phase = PhaseEndOfFrame; co.m_ReadyFrame = Time.frameCount; break;
                    case WaitForFixedUpdate _: co.m_Phase = PhaseFixed; break;
                    case Coroutine other: co.m_Wait = () => other.m_Done; co.m_ReadyFrame = Time.frameCount; break;
                    case AsyncOperation op: co.m_Wait = () => op.isDone; co.m_ReadyFrame = Time.frameCount; break;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        static void RunCoroutines(int phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Phase != phase || co.m_ReadyFrame > Time.frameCount) continue;
                if (!co.m_Owner || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                bool ready;
                try { ready = co.m_Wait == null || co.m_Wait(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); continue; }
                if (ready) Step(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == (object)owner && which(co)) Finish(co);
        }

        // ---------- invoke ----------
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_Invokes.Add(new Invocation { owner = owner, method = method, next = Time.time + time, rate = rate });
        }

        internal static void After(float seconds, Action action) { s_Delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(i) || Time.time < i.next) continue;
                if (i.rate > 0f) i.next += i.rate; else s_Invokes.Remove(i);
                if (!i.owner) { s_Invokes.Remove(i); continue; }
                if (!CallMessage(i.owner, i.method, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
            foreach (var d in s_Delayed.ToArray())
                if (Time.time >= d.Key) { s_Delayed.Remove(d); Guard(d.Value); }
        }

        // ---------- scenes ----------
        internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Action run = null;
            run = () =>
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; s_SceneOps.Add(run); return; }
                LoadNow(name, mode);
                op.Complete();
            };
            s_SceneOps.Add(run);
            return op;
        }

        static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in LoadedScenes.ToArray()) Unload(s);
            var data = new SceneData { name = name, buildIndex = s_SceneOrder.IndexOf(name), isLoaded = true, handle = s_NextHandle++ };
            LoadedScenes.Add(data);
            if (mode == LoadSceneMode.Single || ActiveScene == null) { ActiveScene = data; Time.timeSinceLevelLoad = 0f; }
            if (s_SceneBuilders.TryGetValue(name, out Action build))
            {
                SceneData saved = s_Building;
                s_Building = data;
                s_Suspend++;
                try { Guard(build); }
                finally { s_Suspend--; s_Building = saved; }
                if (s_Suspend == 0)
                    foreach (GameObject root in new Scene(data).GetRootGameObjects()) AwakeTree(root);
            }
            if (mode == LoadSceneMode.Single)
                foreach (Behaviour b in s_Behaviours.ToArray()) if (!b.m_Destroyed) CallMessage(b, "OnLevelWasLoaded", data.buildIndex);
            Guard(() => SceneManager.RaiseLoaded(new Scene(data), mode));
        }

        internal static bool Unload(SceneData data)
        {
            if (data == null || !data.isLoaded) return false;
            foreach (GameObject root in new Scene(data).GetRootGameObjects()) DestroyNow(root);
            data.isLoaded = false;
            LoadedScenes.Remove(data);
            if (ActiveScene == data) ActiveScene = LoadedScenes.FirstOrDefault();
            Guard(() => SceneManager.RaiseUnloaded(new Scene(data)));
            return true;
        }

        internal static AsyncOperation QueueUnload(SceneData data)
        {
            // Unloading the only loaded scene is accepted here and leaves no scene loaded, while
            // Unity refuses to unload the last loaded scene.
            if (data == null || !data.isLoaded) return null;
            var op = new AsyncOperation();
            s_SceneOps.Add(() => { Unload(data); op.Complete(); });
            return op;
        }
    }
}
