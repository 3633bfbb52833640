// Stand-in for Unity's JsonUtility: JSON of public and [SerializeField] fields (primitives, strings, enums, arrays, lists, [Serializable] classes, structs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) WriteObject(w, obj.GetType(), obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default(T);
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                object obj = New(typeof(T));
                ReadObject(doc.RootElement, obj);
                return (T)obj;
            }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType))
                        yield return f;
        }

        static Type Element(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Simple(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string); }

        static bool Composite(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsPointer || t.IsGenericType) return false;
            // Any struct that is not by-ref-like passes here, whether or not it is marked
            // [Serializable]; Unity's serializer takes custom structs only when they are marked
            // [Serializable].
            return t.IsValueType ? !t.IsDefined(typeof(IsByRefLikeAttribute), false) : t.IsClass && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool Supported(Type t)
        {
            var e = Element(t);
            return e != null ? Element(e) == null && (Simple(e) || Composite(e)) : Simple(t) || Composite(t);
        }

        static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static void WriteObject(Utf8JsonWriter w, Type type, object obj)
        {
            // Each null class field is filled with a new instance and written out with no depth
            // limit, so a [Serializable] class holding a field of its own type recurses until the
            // stack runs out; Unity's serializer stops at a nesting depth of ten.
            if (obj == null) obj = New(type);
            w.WriteStartObject();
            foreach (var f in Fields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj));
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v)
        {
            var e = Element(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, e, item);
                w.WriteEndArray();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else WriteObject(w, t, v);
        }

        static void ReadObject(JsonElement json, object obj)
        {
            if (json.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(obj.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement v))
                    f.SetValue(obj, ReadValue(v, f.FieldType, f.GetValue(obj)));
        }

        static object ReadValue(JsonElement v, Type t, object current)
        {
            var e = Element(t);
            if (e != null)
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (var item in v.EnumerateArray()) list.Add(ReadValue(item, e, null));
                if (!t.IsArray) return list;
                var array = Array.CreateInstance(e, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : current;
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean() : current;
            if (Simple(t))
            {
                if (v.ValueKind != JsonValueKind.Number) return current ?? Activator.CreateInstance(t);
                if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
                if (t == typeof(float)) return v.GetSingle();
                if (t == typeof(double)) return v.GetDouble();
                if (t == typeof(ulong)) return v.GetUInt64();
                return Convert.ChangeType(v.GetInt64(), t);
            }
            object obj = current ?? New(t);
            ReadObject(v, obj);
            return obj;
        }
    }
}
