// Stand-in for the Unity engine's Resources, TextAsset, ScriptableObject and JsonUtility.
// Resources reads the files under the game's Resources folder (a path without its last extension): text files are
// TextAssets, "*.asset" files are ScriptableObjects written as JSON (the key "m_Script" names the class; a string in
// a field of an engine-object type is the Resources path of that asset), images are blank placeholder textures.
// Prefabs and other assets made by the host are registered by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this(new byte[0]) { } // a blank asset for a missing path (Resources.Resolve)
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            var awake = Messages.Find(type, "Awake", 0);
            awake?.Invoke(so, null);
            var enable = Messages.Find(type, "OnEnable", 0);
            enable?.Invoke(so, null);
            return so;
        }
    }

    public static class Resources
    {
        /// <summary>Host: the folder that holds the game's Resources (by default Resources/ beside the program).</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loadedFiles = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<Object, string> paths = new Dictionary<Object, string>();
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        /// <summary>Host: makes an asset (a prefab, a sprite, a clip, ...) loadable at a Resources path.</summary>
        public static void Register(string path, Object asset)
        {
            registered[path] = asset;
            paths[asset] = path;
        }
        /// <summary>A new launch: the assets of the last one are gone, also for the game's static caches.</summary>
        internal static void Reset()
        {
            foreach (var o in registered.Values.Concat(loadedFiles.Values)) o.destroyed = true;
            registered.Clear(); loadedFiles.Clear(); paths.Clear();
        }
        internal static string PathOf(Object o) => o != null && paths.TryGetValue(o, out var p) ? p : null;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var asset) && Object.Alive(asset))
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            var file = FindFile(path);
            if (file == null) return null;
            if (loadedFiles.TryGetValue((file, type), out var cached) && Object.Alive(cached)) return cached;
            var obj = LoadFile(file, type);
            if (obj == null) return null;
            obj.name = Path.GetFileName(path);
            loadedFiles[(file, type)] = obj;
            paths[obj] = path;
            return obj;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            var prefix = path.TrimEnd('/');
            var found = new List<Object>();
            foreach (var key in registered.Keys.ToList())
                if (prefix == "" || key == prefix || key.StartsWith(prefix + "/"))
                {
                    var o = Load(key, type);
                    if (o != null) found.Add(o);
                }
            var dir = Path.Combine(Root, prefix);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    if (registered.ContainsKey(rel)) continue;
                    var o = Load(rel, type);
                    if (o != null && !found.Contains(o)) found.Add(o);
                }
            return found.ToArray();
        }

        /// <summary>
        /// Unlike Unity, which frees the asset's data from memory, this stub only drops its cached
        /// copy: the object itself is neither destroyed nor emptied, and the next Load of that path
        /// reads the file again into a new object.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
            foreach (var k in loadedFiles.Where(p => p.Value == asset).Select(p => p.Key).ToList()) loadedFiles.Remove(k);
        }
        /// <summary>
        /// Unlike Unity, which frees the assets that nothing references and may take frames to do
        /// it, this stub frees nothing and returns an operation that is already complete.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static Object[] FindObjectsOfTypeAll(Type type) =>
            Host.AllObjects(type, true).Concat(registered.Values.Concat(loadedFiles.Values).Where(o => Object.Alive(o) && type.IsInstanceOfType(o))).Distinct().ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        static string FindFile(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        static Object LoadFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".asset")
            {
                var json = JObject.Parse(File.ReadAllText(file));
                var script = (string)json["m_Script"];
                var t = script != null ? FindType(script) : type;
                if (t == null || !type.IsAssignableFrom(t) || !typeof(ScriptableObject).IsAssignableFrom(t)) return null;
                var so = ScriptableObject.CreateInstance(t);
                JsonUtility.FromJsonOverwrite(json.ToString(), so);
                return so;
            }
            if (ImageExtensions.Contains(ext))
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                if (type.IsAssignableFrom(typeof(Texture2D))) return tex;
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return null;
            }
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
        }

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        /// <summary>The asset at a path named in a data file; art that was never made is a blank placeholder.</summary>
        internal static Object Resolve(string path, Type type)
        {
            var o = Load(path, type);
            if (o != null) return o;
            Object blank = null;
            if (type == typeof(Sprite)) blank = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture2D) || type == typeof(Texture)) blank = new Texture2D(2, 2);
            else if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract
                     && type.GetConstructor(Type.EmptyTypes) != null) blank = (Object)Activator.CreateInstance(type);
            if (blank == null) { Debug.LogWarning("Missing asset " + path + " (" + type.Name + ")"); return null; }
            blank.name = Path.GetFileName(path);
            Register(path, blank);
            return blank;
        }
    }

    /// <summary>Unity's JSON rules: public and [SerializeField] fields of serializable types, no properties, enums as numbers.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        /// <summary>
        /// Unlike Unity, which writes "{}" for a top-level array, list or primitive, this stub lets
        /// Newtonsoft write any value as it stands, so an array comes out as a JSON array.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (!json.TrimStart().StartsWith("{")) throw new ArgumentException("JSON must represent an object type.");
            var obj = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, obj, Settings);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object target)
        {
            if (!string.IsNullOrWhiteSpace(json)) JsonConvert.PopulateObject(json, target, Settings);
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            Converters = { new AssetConverter() },
            FloatFormatHandling = FloatFormatHandling.Symbol,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(int).Assembly;
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.Serialized(f) && Serializable(f.FieldType) && !list.Any(m => m.Name == f.Name)) list.Insert(0, f);
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                p.ValueProvider = new NoNulls(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }
            protected override JsonContract CreateContract(Type objectType)
            {
                var c = base.CreateContract(objectType);
                if (c is JsonObjectContract oc && oc.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    oc.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return c;
            }
        }

        /// <summary>Unity writes no nulls: a null string is "", a null array or list is empty, a null class is its defaults.</summary>
        class NoNulls : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NoNulls(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            object Empty()
            {
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (typeof(Object).IsAssignableFrom(type)) return null;
                return Activator.CreateInstance(type, true);
            }
            public object GetValue(object target) => inner.GetValue(target) ?? Empty();
            public void SetValue(object target, object value) => inner.SetValue(target, value ?? Empty());
        }

        class AssetConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            /// <summary>
            /// Unlike Unity, which writes an object reference as its instance ID, this stub writes
            /// the asset's Resources path, or null for an object that has none. Reading does the
            /// reverse: a string is looked up through Resolve, and any other token gives null.
            /// </summary>
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s) => w.WriteValue(Resources.PathOf((Object)value));
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) =>
                r.TokenType == JsonToken.String ? Resources.Resolve((string)r.Value, t) : null;
        }
    }
}
