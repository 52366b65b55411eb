// Stands in for the Unity engine: Time, Screen, Application, Debug, PlayerPrefs, JsonUtility and Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using StbImageSharp;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = FrameSeconds;

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; } = FrameSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, unlike Unity, which reports the real window or display size.
        /// </summary>
        public static int width => 1280;

        public static int height => 800;
    }

    public static class Application
    {
        internal static readonly List<string> openedUrls = new List<string>();

        // EMBERGROVE_DATA, read each time, else ~/.local/share/EmberGrove; the folder is created.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("EMBERGROVE_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "EmberGrove");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Fixed in this stub; Unity returns the version set for the project.
        /// </summary>
        public static string version => "1.0";

        /// <summary>
        /// The address is only recorded in openedUrls, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); }

        /// <summary>
        /// Only sets a flag for the host to read, where Unity's Quit shuts the running player down.
        /// </summary>
        public static void Quit() { EngineHost.quitRequested = true; }
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Console.Error.WriteLine("warning: " + message); }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static Store store;
        static string loadedFrom;

        static string FileIn(string folder) { return Path.Combine(folder, "PlayerPrefs.json"); }

        // Loads the data folder's file when the folder is new.
        static Store Current
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (store == null || folder != loadedFrom) Reload(folder);
                return store;
            }
        }

        internal static void Reload() { Reload(Application.persistentDataPath); }

        static void Reload(string folder)
        {
            loadedFrom = folder;
            string file = FileIn(folder);
            store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options) ?? new Store() : new Store();
        }

        public static bool HasKey(string key)
        {
            Store s = Current;
            return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Store s = Current;
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static int GetInt(string key, int defaultValue) { return Current.ints.TryGetValue(key, out int v) ? v : defaultValue; }

        public static float GetFloat(string key, float defaultValue) { return Current.floats.TryGetValue(key, out float v) ? v : defaultValue; }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue) { return Current.strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static void SetInt(string key, int value) { DeleteKey(key); store.ints[key] = value; }

        public static void SetFloat(string key, float value) { DeleteKey(key); store.floats[key] = value; }

        public static void SetString(string key, string value) { DeleteKey(key); store.strings[key] = value ?? ""; }

        /// <summary>
        /// Only this call writes to disk here; Unity also writes preferences when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            Store s = Current;
            string file = FileIn(loadedFrom), temporary = file + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(s, options));
            File.Move(temporary, file, true);
        }
    }

    // Public instance fields of [Serializable] classes (and of the top object), nested serializable
    // classes, arrays and lists of them; properties ignored; null strings and lists written empty.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = Options(false), pretty = Options(true);

        static JsonSerializerOptions Options(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(KeepSerializedFields);
            return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indented, IndentSize = 4, TypeInfoResolver = resolver, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        }

        static void KeepSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo property = info.Properties[i];
                if (!(property.AttributeProvider is FieldInfo field) || !field.IsPublic || field.IsStatic || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !Serialized(field.FieldType))
                {
                    info.Properties.RemoveAt(i);
                    continue;
                }
                Func<object, object> get = property.Get;
                Type type = field.FieldType;
                if (type == typeof(string)) property.Get = o => get(o) ?? "";
                else if (type.IsArray) property.Get = o => get(o) ?? Array.CreateInstance(type.GetElementType(), 0);
                else if (IsList(type)) property.Get = o => get(o) ?? Activator.CreateInstance(type);
            }
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Single(t.GetElementType());
            if (IsList(t)) return Single(t.GetGenericArguments()[0]);
            return Single(t);
        }

        static bool Single(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray || IsList(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            return JsonSerializer.Deserialize<T>(json, compact);
        }
    }

    // Reads the Resources folder copied beside the build.
    public static class Resources
    {
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        internal static void Clear() { textures.Clear(); }

        public static T Load<T>(string path) where T : Object
        {
            // Only Texture2D and Sprite are read, from PNG files, and any other type gives null,
            // while Unity loads any asset type kept under Resources; each Sprite load also makes a
            // new Sprite over the cached texture.
            if (typeof(T) == typeof(Texture2D)) return LoadTexture(path) as T;
            if (typeof(T) == typeof(Sprite))
            {
                Texture2D texture = LoadTexture(path);
                if (texture == null) return null;
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100) as T;
            }
            return null;
        }

        static Texture2D LoadTexture(string path)
        {
            if (textures.TryGetValue(path, out Texture2D cached) && cached != null) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            if (!File.Exists(file)) return null;
            ImageResult image;
            using (FileStream stream = File.OpenRead(file)) image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            var texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false) { name = Path.GetFileName(path) };
            // The file's top row becomes the last row: y = 0 is the bottom.
            for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
            {
                int at = ((image.Height - 1 - y) * image.Width + x) * 4;
                byte[] d = image.Data;
                texture.pixels[y * image.Width + x] = new Color(d[at] / 255f, d[at + 1] / 255f, d[at + 2] / 255f, d[at + 3] / 255f);
            }
            textures[path] = texture;
            return texture;
        }
    }
}
