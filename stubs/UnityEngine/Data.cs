// Stands in for Unity's Resources and JsonUtility. Resources reads the files under Resources/ beside the build:
// a ScriptableObject is a .json of its public fields (a field holding a UnityEngine.Object names its resource path),
// a prefab is a .json tree of named nodes, a texture a .png, a clip a .wav, a shader a .shader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Material blank = new Material((Shader)null) { name = "Default-Material" };
        internal static void Forget() { cache.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static void UnloadAsset(Object asset)
        { foreach (var pair in new List<KeyValuePair<string, Object>>(cache)) if (ReferenceEquals(pair.Value, asset)) cache.Remove(pair.Key); }

        internal static Object Load(string path, Type type)
        {
            string extension = typeof(Texture).IsAssignableFrom(type) ? ".png" : type == typeof(AudioClip) ? ".wav"
                : type == typeof(Shader) ? ".shader" : type == typeof(Font) ? ".ttf" : ".json";
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
            if (cache.TryGetValue(file, out Object asset) && asset != null) return type.IsInstanceOfType(asset) ? asset : null;
            if (!File.Exists(file)) return null;
            if (type == typeof(GameObject)) asset = Node(JsonDocument.Parse(File.ReadAllText(file)).RootElement, null);
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = (Object)Activator.CreateInstance(type);
                JsonUtility.Fill(asset, JsonDocument.Parse(File.ReadAllText(file)).RootElement);
            }
            else if (type == typeof(Texture2D)) asset = Texture2D.FromPng(File.ReadAllBytes(file));
            else if (type == typeof(AudioClip)) asset = AudioClip.FromWav(File.ReadAllBytes(file));
            else if (type == typeof(Shader)) asset = new Shader();
            else if (type == typeof(Font)) asset = new Font();
            else return null;
            if (!(asset is GameObject)) asset.name = Path.GetFileName(path);
            return cache[file] = asset;
        }

        // A prefab node: name, local position, an optional blank block of a size, components with their fields, children.
        static GameObject Node(JsonElement node, Transform parent)
        {
            var go = new GameObject(node.GetProperty("name").GetString(), true, false);
            if (parent != null) go.transform.SetParent(parent, false);
            if (node.TryGetProperty("position", out JsonElement p)) go.transform.localPosition = Vector(p);
            if (node.TryGetProperty("size", out JsonElement s))
            {
                go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube(Vector(s));
                go.AddComponent<MeshRenderer>().sharedMaterial = blank;
                go.AddComponent<BoxCollider>().size = Vector(s);
            }
            if (node.TryGetProperty("components", out JsonElement components))
                foreach (JsonElement c in components.EnumerateArray())
                    JsonUtility.Fill(go.AddComponent(typeof(Object).Assembly.GetType("UnityEngine." + c.GetProperty("type").GetString(), true)), c);
            if (node.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) Node(child, go.transform);
            return go;
        }
        static Vector3 Vector(JsonElement e) { return new Vector3(e[0].GetSingle(), e[1].GetSingle(), e[2].GetSingle()); }
    }

    /// <summary>Public fields (not readonly, not [NonSerialized]) of the object, and of nested [Serializable] types; properties are skipped.</summary>
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Only public fields are read and written, while Unity's JsonUtility also serialises
            // private fields marked [SerializeField].
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType)) yield return f;
        }
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        public static string ToJson(object obj)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(writer, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); Write(w, f.FieldType, f.GetValue(obj)); }
            w.WriteEndObject();
        }
        static void Write(Utf8JsonWriter w, Type t, object v)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t)) { if ((Object)v == null) w.WriteNullValue(); else w.WriteStringValue(((Object)v).name); }
            else if (v is IList list)
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (object item in list) Write(w, element, item);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t));
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            object result = Activator.CreateInstance(typeof(T), true);
            Fill(result, JsonDocument.Parse(json).RootElement);
            return (T)result;
        }
        internal static void Fill(object target, JsonElement json)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value)) f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
        }
        static object Read(JsonElement e, Type t, object current)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : current;
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return e.ValueKind == JsonValueKind.String ? Resources.Load(e.GetString(), t) : null;
            if (t.IsArray || t.IsGenericType)
            {
                Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) items.Add(Read(item, element, null));
                IList list = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++) if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            object nested = current ?? Activator.CreateInstance(t);
            Fill(nested, e);
            return nested;
        }
    }
}
