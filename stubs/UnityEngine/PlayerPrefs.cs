// Stand-in for Unity's PlayerPrefs: int/float/string values kept in memory, read lazily from and saved to persistentDataPath/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public static void SetInt(string key, int value) { StandIn.Prefs.Set(key, value); }
        public static void SetFloat(string key, float value) { StandIn.Prefs.Set(key, value); }
        public static void SetString(string key, string value) { StandIn.Prefs.Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return StandIn.Prefs.Get(key, defaultValue); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return StandIn.Prefs.Get(key, defaultValue); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return StandIn.Prefs.Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (StandIn.Prefs.Gate) return StandIn.Prefs.Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (StandIn.Prefs.Gate) StandIn.Prefs.Data.Remove(key); }
        public static void DeleteAll() { lock (StandIn.Prefs.Gate) StandIn.Prefs.Data.Clear(); }
        /// <summary>
        /// Writes every key into persistentDataPath/PlayerPrefs.json as an object holding a type
        /// and a value. Unity instead keeps prefs in a platform store, such as the registry on
        /// Windows or a plist on macOS.
        /// </summary>
        public static void Save() { StandIn.Prefs.Save(); }
    }
}

namespace StandIn
{
    public static class Prefs
    {
        internal static readonly object Gate = new object();
        static Dictionary<string, object> data;

        static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return data;
                using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                {
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value.GetProperty("value");
                        switch (p.Value.GetProperty("type").GetString())
                        {
                            case "int": data[p.Name] = v.GetInt32(); break;
                            case "float": data[p.Name] = v.GetSingle(); break;
                            default: data[p.Name] = v.GetString(); break;
                        }
                    }
                }
                return data;
            }
        }

        internal static void Set(string key, object value) { lock (Gate) Data[key] = value; }

        internal static T Get<T>(string key, T defaultValue)
        {
            lock (Gate) return Data.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        internal static void Save()
        {
            lock (Gate)
            {
                Dictionary<string, object> all = Data;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    w.WriteStartObject();
                    foreach (var p in all)
                    {
                        w.WriteStartObject(p.Key);
                        if (p.Value is int i) { w.WriteString("type", "int"); w.WriteNumber("value", i); }
                        else if (p.Value is float f) { w.WriteString("type", "float"); w.WriteNumber("value", f); }
                        else { w.WriteString("type", "string"); w.WriteString("value", (string)p.Value); }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
            }
        }

        /// <summary>
        /// Drops the cached values without saving them, so the next access reads the file again.
        /// </summary>
        public static void Reset() { lock (Gate) data = null; }
    }
}
