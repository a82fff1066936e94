// Stand-in for Unity's PlayerPrefs, JsonUtility and Resources.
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
    /// <summary>Preferences kept in memory and written to PlayerPrefs.json in persistentDataPath on Save and quit.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        string v = p.Value.GetString();
                        values[p.Name] = v.Substring(2);
                        if (v.StartsWith("i:")) values[p.Name] = int.Parse(v.Substring(2), CultureInfo.InvariantCulture);
                        else if (v.StartsWith("f:")) values[p.Name] = float.Parse(v.Substring(2), CultureInfo.InvariantCulture);
                    }
                }
                return values;
            }
        }

        /// <summary>Forgets the in-memory copy so the next read loads the file again.</summary>
        internal static void Reload() { values = null; }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            var o = new Dictionary<string, string>();
            foreach (var kv in Values)
                o[kv.Key] = kv.Value is int i ? "i:" + i.ToString(CultureInfo.InvariantCulture)
                    : kv.Value is float f ? "f:" + f.ToString("R", CultureInfo.InvariantCulture) : "s:" + kv.Value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(o));
        }
    }

    /// <summary>Unity's JSON rules: public and [SerializeField] fields of [Serializable] types, no properties.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                // A MonoBehaviour or ScriptableObject type is simply created and filled here.
                // Unity instead throws an ArgumentException rather than build new instances of
                // those types from JSON.
                object target = Activator.CreateInstance(type, true);
                return Fill(target, doc.RootElement);
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialization.IsSerialized(f) && Supported(f.FieldType)) yield return f;
        }

        private static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
            // Fields of UnityEngine.Object types are skipped entirely here. Unity's ToJson writes
            // them as an instanceID reference.
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t);
        }

        private static object Fill(object target, JsonElement e)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement v)) continue;
                if (TryRead(v, f.FieldType, f.GetValue(target), out object value)) f.SetValue(target, value);
            }
            return target;
        }

        private static bool TryRead(JsonElement v, Type t, object current, out object value)
        {
            value = null;
            try
            {
                switch (v.ValueKind)
                {
                    case JsonValueKind.Null:
                        if (t.IsValueType) return false;
                        value = t == typeof(string) ? null : current;
                        return t == typeof(string) || current != null;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        if (t == typeof(bool)) { value = v.GetBoolean(); return true; }
                        return false;
                    case JsonValueKind.Number:
                        if (t == typeof(bool)) { value = v.GetDouble() != 0; return true; }
                        if (t.IsEnum) { value = Enum.ToObject(t, (int)v.GetDouble()); return true; }
                        if (t.IsPrimitive) { value = Convert.ChangeType(Integral(t) ? Math.Truncate(v.GetDouble()) : v.GetDouble(), t, CultureInfo.InvariantCulture); return true; }
                        return false;
                    case JsonValueKind.String:
                        if (t == typeof(string)) { value = v.GetString(); return true; }
                        return false;
                    case JsonValueKind.Array:
                        Type et = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
                        if (et == null) return false;
                        var items = new List<object>();
                        foreach (JsonElement x in v.EnumerateArray())
                            items.Add(TryRead(x, et, null, out object xv) ? xv : Default(et));
                        if (t.IsArray)
                        {
                            Array a = Array.CreateInstance(et, items.Count);
                            for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                            value = a;
                        }
                        else
                        {
                            var list = (IList)Activator.CreateInstance(t);
                            foreach (object x in items) list.Add(x);
                            value = list;
                        }
                        return true;
                    case JsonValueKind.Object:
                        if (t.IsPrimitive || t == typeof(string) || t.IsArray) return false;
                        value = Fill(current ?? Activator.CreateInstance(t, true), v);
                        return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
            return false;
        }

        private static bool Integral(Type t) { return t != typeof(float) && t != typeof(double) && t != typeof(decimal); }
        private static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) ? "" : Activator.CreateInstance(t, true); }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, obj.GetType());
            if (!prettyPrint) return sb.ToString();
            using JsonDocument doc = JsonDocument.Parse(sb.ToString());
            return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }

        private static void Write(StringBuilder sb, object v, Type t)
        {
            if (t == typeof(string)) { sb.Append(JsonSerializer.Serialize((string)v ?? "")); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                    foreach (object x in (IEnumerable)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, x ?? Default(et), et);
                    }
                sb.Append(']');
                return;
            }
            if (v == null) v = Default(t);
            sb.Append('{');
            bool firstField = true;
            foreach (FieldInfo f in Fields(t))
            {
                if (!firstField) sb.Append(',');
                firstField = false;
                sb.Append(JsonSerializer.Serialize(f.Name)).Append(':');
                Write(sb, f.GetValue(v), f.FieldType);
            }
            sb.Append('}');
        }
    }

    /// <summary>Loads assets from the Resources folder beside the program.</summary>
    public static class Resources
    {
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        private static string FindFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
            {
                string n = Path.GetFileName(f);
                if (n.EndsWith(".meta")) continue;
                int dot = n.IndexOf('.');
                if ((dot < 0 ? n : n.Substring(0, dot)) == stem) return f;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            // Only the first file found whose stem matches is tried. When two files share a stem
            // with different extensions, such as a .png and a .txt, a Load for the other type can
            // give null here. Unity picks the asset of the requested type.
            string file = FindFile(path);
            return file == null ? null : LoadFile(file, type);
        }

        /// <summary>Every asset of type T in the folder at path and its subfolders.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            var found = new List<T>();
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                if (!f.EndsWith(".meta") && LoadFile(f, typeof(T)) is T o) found.Add(o);
            return found.ToArray();
        }

        /// <summary>Reads a file as the asset type asked for: mesh JSON, images, text, audio.</summary>
        private static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileName(file);
            int dot = name.IndexOf('.');
            // The asset name ends at the first dot, so a file "a.b.png" is named and found as "a"
            // here. Unity drops only the last extension and names it "a.b".
            if (dot > 0) name = name.Substring(0, dot);
            Object o = null;
            if (type.IsAssignableFrom(typeof(Mesh)) && file.EndsWith(".mesh.json")) o = Mesh.FromJson(File.ReadAllText(file));
            else if (type.IsAssignableFrom(typeof(Texture2D)) && (ext == ".png" || ext == ".jpg" || ext == ".jpeg"))
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) o = tex;
            }
            else if (type.IsAssignableFrom(typeof(Shader)) && ext == ".shader") o = Shader.FromFile(file);
            else if (type.IsAssignableFrom(typeof(AudioClip)) && AudioClip.TypeOf(file) != AudioType.UNKNOWN) o = AudioClip.FromFile(file);
            else if (type.IsAssignableFrom(typeof(TextAsset)) && !file.EndsWith(".mesh.json")) o = new TextAsset(File.ReadAllBytes(file));
            if (o != null) o.name = name;
            return o;
        }
    }
}
