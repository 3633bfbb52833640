// Stand-in for Unity's Resources and TextAsset: text from <dataPath>/Resources, prefabs the host registered, blank art placeholders.
using System;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab = Engine.GetPrefab(path);
            if (prefab != null && (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject))) return prefab;
            if (prefab != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return prefab.GetComponent(systemTypeInstance);
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                string file = FindFile(path);
                // Any file with that name becomes a TextAsset here, whatever its extension, while
                // Unity imports only text extensions as TextAsset.
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(GameObject)
                || typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract) return null;
            // A path with no asset still yields a new blank object here, while Unity returns null.
            var art = (Object)Activator.CreateInstance(systemTypeInstance, true);
            art.name = Path.GetFileName(path);
            return art;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
                .Select(f => (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // The operation is already finished when it is returned here, while Unity's unload
            // runs asynchronously.
            op.Complete();
            return op;
        }

        static string FindFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"));
        }
    }
}
