// Stand-in for Unity's Resources and TextAsset, plain: files under <Assets>/Resources looked up by path
// without extension; text files give TextAssets, *.prefab (JSON) gives a prefab asset under
// PlayerLoop.AssetRoot, images/materials/sprites give blank assets. Each file is loaded once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".json", ".bytes", ".csv", ".prefab", ".mat", ".png", ".jpg", ".sprite" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static string indexRoot;
        static Dictionary<string, string> index;

        /// <summary>The Assets folder: env GAME_ASSETS_PATH, else the first "Assets" folder up from the current dir, else up
        /// from the program. The start reads its data files there too.</summary>
        public static string Root()
        {
            var root = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
            if (!string.IsNullOrEmpty(root)) return root;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return Path.Combine(d.FullName, "Assets");
            return null;
        }

        /// <summary>Resource path without extension (lower case) -> file.</summary>
        static Dictionary<string, string> Index()
        {
            var root = Root();
            if (index != null && root == indexRoot) return index;
            indexRoot = root;
            index = new Dictionary<string, string>();
            var dir = root == null ? null : Path.Combine(root, "Resources");
            if (dir == null || !Directory.Exists(dir)) return index;
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!extensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;
                var key = Path.ChangeExtension(Path.GetRelativePath(dir, file), null).Replace('\\', '/').ToLowerInvariant();
                if (!index.ContainsKey(key)) index[key] = file;
            }
            return index;
        }

        internal static void Clear() { loaded.Clear(); index = null; }

        public static Object Load(string path)
        {
            string file;
            return Index().TryGetValue(path.Trim('/').ToLowerInvariant(), out file) ? LoadFile(file) : null;
        }

        /// <summary>Every asset in the folder and its subfolders.</summary>
        public static Object[] LoadAll(string path)
        {
            var prefix = path.Trim('/').ToLowerInvariant();
            prefix = prefix.Length == 0 ? "" : prefix + "/";
            return Index().Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(e => e.Key, StringComparer.Ordinal)
                .Select(e => LoadFile(e.Value)).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Unity unloads assets that are no longer referenced and finishes later; this stub frees
        /// nothing, keeps every cached asset, and returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; }

        static Object LoadFile(string file)
        {
            Object asset;
            if (loaded.TryGetValue(file, out asset) && Object.Alive(asset)) return asset;
            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": asset = LoadPrefab(file); break;
                case ".mat": asset = new Material(); break;
                // Image files become an empty Texture2D and are never read, whereas Unity gives
                // the imported picture with its pixels and size; a .mat likewise gives a blank
                // Material.
                case ".png": case ".jpg": asset = new Texture2D(); break;
                case ".sprite": asset = new Sprite(); break;
                // Every other listed extension, .bytes included, is read as text with
                // File.ReadAllText; Unity keeps a .bytes file's raw content for TextAsset.bytes.
                default: asset = new TextAsset(File.ReadAllText(file)); break;
            }
            if (asset == null) return null;
            if (!(asset is GameObject)) asset.name = name;
            return loaded[file] = asset;
        }

        // ---- prefab files (JSON) ----

        static GameObject LoadPrefab(string file)
        {
            try
            {
                using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                    return Build(doc.RootElement, PlayerLoop.AssetRoot, Path.GetFileNameWithoutExtension(file));
            }
            catch (Exception e)
            {
                Debug.LogError("Prefab " + file + ": " + e.Message);
                return null;
            }
        }

        static GameObject Build(JsonElement e, Transform parent, string defaultName)
        {
            JsonElement v;
            var go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName);
            var t = go.transform;
            t.SetParent(parent, false);
            if (e.TryGetProperty("active", out v)) go.activeSelf = v.GetBoolean();
            if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
            if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (e.TryGetProperty("position", out v)) t.localPosition = (Vector3)Convert(v, typeof(Vector3));
            if (e.TryGetProperty("euler", out v)) t.localEulerAngles = (Vector3)Convert(v, typeof(Vector3));
            if (e.TryGetProperty("scale", out v)) t.localScale = (Vector3)Convert(v, typeof(Vector3));
            if (e.TryGetProperty("components", out v))
                foreach (var c in v.EnumerateArray())
                {
                    var typeName = c.GetProperty("type").GetString();
                    var type = FindType(typeName);
                    if (type == null) { Debug.LogError("Prefab " + go.name + ": no component type " + typeName); continue; }
                    var comp = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                    if (comp is Renderer && ((Renderer)comp).sharedMaterial == null) ((Renderer)comp).sharedMaterial = new Material { name = go.name, mainTexture = new Texture2D() };
                    JsonElement fields;
                    if (c.TryGetProperty("fields", out fields))
                        foreach (var f in fields.EnumerateObject())
                        {
                            try { SetMember(comp, f.Name, f.Value); }
                            catch (Exception ex) { Debug.LogError("Prefab " + go.name + ": " + typeName + "." + f.Name + ": " + ex.Message); }
                        }
                }
            if (e.TryGetProperty("children", out v))
                foreach (var c in v.EnumerateArray()) Build(c, t, "GameObject");
            return go;
        }

        /// <summary>A Component type by simple name over every loaded assembly.</summary>
        static Type FindType(string name)
        {
            Type found;
            if (types.TryGetValue(name, out found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = asm.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
                found = all.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
                if (found != null) break;
            }
            return types[name] = found;
        }

        static void SetMember(Component comp, string name, JsonElement value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = comp.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, flags);
                if (f != null) { f.SetValue(comp, Convert(value, f.FieldType)); return; }
                var p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { p.SetValue(comp, Convert(value, p.PropertyType)); return; }
            }
            Debug.LogError("Prefab " + comp.name + ": no field " + comp.GetType().Name + "." + name);
        }

        /// <summary>JSON value to a field's type: primitives, enums by name, [x,y(,z)] vectors, [r,g,b,a] colours,
        /// arrays and lists, and types with an implicit conversion from a primitive (ObscuredInt from int, ...).</summary>
        static object Convert(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt32()) : Enum.Parse(type, v.GetString(), true);
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
            if (v.ValueKind == JsonValueKind.Array)
            {
                var n = v.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.Number ? x.GetSingle() : 0f).ToArray();
                float At(int i) => i < n.Length ? n[i] : 0f;
                if (type == typeof(Vector2)) return new Vector2(At(0), At(1));
                if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                if (type == typeof(Color)) return new Color(At(0), At(1), At(2), n.Length > 3 ? n[3] : 1f);
                var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (element != null)
                {
                    var items = v.EnumerateArray().Select(x => Convert(x, element)).ToArray();
                    var array = Array.CreateInstance(element, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                    return type.IsArray ? array : Activator.CreateInstance(type, array);
                }
            }
            foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "op_Implicit" || m.ReturnType != type) continue;
                var from = m.GetParameters()[0].ParameterType;
                bool fits = v.ValueKind == JsonValueKind.String ? from == typeof(string)
                    : v.ValueKind == JsonValueKind.Number ? from.IsPrimitive && from != typeof(bool) && from != typeof(char)
                    : (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) && from == typeof(bool);
                if (fits) return m.Invoke(null, new[] { Convert(v, from) });
            }
            throw new FormatException("can't read " + v.GetRawText() + " as " + type.Name);
        }
    }
}
