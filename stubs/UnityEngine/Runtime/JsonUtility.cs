// Stand-in for UnityEngine (Unity engine core): JsonUtility over public and [SerializeField] fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                WriteObject(w, obj, 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Unity throws an ArgumentException when T is a MonoBehaviour or ScriptableObject, but
        /// this stub has no such check and builds the object through Cloner.New.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            var obj = Cloner.New(typeof(T));
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            // Malformed JSON makes JsonDocument.Parse throw a JsonException here, where Unity
            // throws an ArgumentException.
            using var doc = JsonDocument.Parse(json);
            ReadObject(doc.RootElement, objectToOverwrite);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) &&
                 t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (Cloner.Serialized(f)) yield return f;
                }
            }
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                {
                    foreach (var e in (IList)v) WriteValue(w, e, et, depth);
                }
                w.WriteEndArray();
            }
            else if (depth > 10) w.WriteNullValue();
            else WriteObject(w, v ?? Cloner.New(t), depth);
        }

        private static void ReadObject(JsonElement e, object obj)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, ReadValue(p, f.FieldType, f.GetValue(obj)));
            }
        }

        private static object ReadValue(JsonElement e, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                int id = e.ValueKind == JsonValueKind.Object && e.TryGetProperty("instanceID", out var i) ? i.GetInt32() : 0;
                return id == 0 ? null : Object.Find(typeof(Object), true).FirstOrDefaultWithId(id);
            }
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t == typeof(char)) return (char)e.GetInt32();
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in e.EnumerateArray()) items.Add(ReadValue(item, et, null));
                }
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int k = 0; k < items.Count; k++) a.SetValue(items[k], k);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var obj = current ?? Cloner.New(t);
            ReadObject(e, obj);
            return obj;
        }

        private static Object FirstOrDefaultWithId(this IEnumerable<Object> objects, int id)
        {
            foreach (var o in objects)
            {
                if (o.GetInstanceID() == id) return o;
            }
            return null;
        }
    }
}
