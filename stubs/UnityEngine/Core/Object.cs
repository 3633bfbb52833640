// Stand-in for Unity's Object: names, ids, null-when-destroyed, Destroy at the end of the frame, Instantiate as a deep copy, FindObject(s)OfType.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId = 1;
        readonly int m_InstanceId = s_NextId++;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceId; }
        public override int GetHashCode() { return m_InstanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Engine.After(t, () => Destroy(obj));
            else Engine.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.m_Scene = Engine.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Instantiate(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Instantiate(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, false, position, rotation); }
        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, false, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType<T>(includeInactive).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return Engine.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray(); }
        // As in Unity, the array's element type is the type asked for, so callers may cast it to that type's array.
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = Engine.FindObjects(type, false).ToArray();
            if (!typeof(Object).IsAssignableFrom(type)) return found;
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }
    }
}
