// Stand-in for the Unity engine: JsonUtility (over System.Text.Json, with Unity's rules) and PlayerPrefs (a JSON file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityStandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            var obj = Activator.CreateInstance(typeof(T), true);
            Fill(obj, JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON must be an object"));
            return (T)obj;
        }
        public static string ToJson(object obj) { return obj == null ? "" : Write(obj, obj.GetType()).ToJsonString(); }

        // Unity's serialized fields: public or [SerializeField], not [NonSerialized], not readonly, no dictionaries.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly
                    && !typeof(IDictionary).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType));
        }

        static void Fill(object obj, JsonObject json)
        {
            foreach (var f in Fields(obj.GetType()))
                if (json.TryGetPropertyValue(f.Name, out var node)) f.SetValue(obj, Read(node, f.FieldType, f.GetValue(obj)));
        }

        static object Read(JsonNode node, Type type, object old)
        {
            if (node == null) return type.IsValueType ? old : null;
            if (type == typeof(string)) return node is JsonValue sv && sv.GetValueKind() == JsonValueKind.String ? sv.GetValue<string>() : node.ToJsonString();
            if (type.IsEnum) return Enum.ToObject(type, Convert.ChangeType(Number(node), Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            if (type == typeof(bool)) return node.GetValueKind() == JsonValueKind.String ? bool.Parse(node.GetValue<string>()) : node.GetValueKind() == JsonValueKind.True || node.GetValueKind() == JsonValueKind.Number && Number(node) != 0;
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(Number(node), type, CultureInfo.InvariantCulture);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = (node as JsonArray ?? new JsonArray()).Select(n => Read(n, element, null)).ToArray();
                if (type.IsArray) { var a = Array.CreateInstance(element, items.Length); Array.Copy(items, a, items.Length); return a; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (node is JsonObject o && !typeof(Object).IsAssignableFrom(type))
            {
                var obj = old ?? Activator.CreateInstance(type, true);
                Fill(obj, o);
                return obj;
            }
            return old;
        }

        static double Number(JsonNode node)
        {
            var v = node.AsValue();
            if (v.GetValueKind() == JsonValueKind.String) return double.TryParse(v.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
            if (v.GetValueKind() == JsonValueKind.True) return 1;
            if (v.GetValueKind() != JsonValueKind.Number) return 0;
            return v.GetValue<double>();
        }

        static JsonNode Write(object v, Type type)
        {
            if (type == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (v == null) return type.IsArray || type.IsGenericType ? new JsonArray() : null;
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (type == typeof(bool)) return JsonValue.Create((bool)v);
            if (type == typeof(float)) return JsonValue.Create((float)v);
            if (type == typeof(double)) return JsonValue.Create((double)v);
            if (type.IsPrimitive || type == typeof(decimal)) return JsonValue.Create(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            if (v is IList list)
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                return new JsonArray(list.Cast<object>().Select(e => Write(e, element)).ToArray());
            }
            // References to engine objects are written as JSON null here. Unity writes them as an
            // object holding the instanceID.
            if (v is Object) return null;
            var obj = new JsonObject();
            foreach (var f in Fields(v.GetType())) obj[f.Name] = Write(f.GetValue(v), f.FieldType);
            return obj;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();

        internal static void Reload()
        {
            values = new Dictionary<string, object>();
            var path = StandInSettings.PlayerPrefsPath;
            if (!File.Exists(path)) return;
            try
            {
                foreach (var p in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject())
                    values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                        : p.Value.TryGetInt32(out var i) ? i : (object)p.Value.GetSingle();
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
        }

        public static void Save()
        {
            var path = StandInSettings.PlayerPrefsPath;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Every set writes the whole file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        /// <summary>
        /// Removing a key also writes the file at once, unlike Unity, which waits for Save or quit.
        /// </summary>
        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
    }
}
