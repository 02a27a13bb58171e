// Stand-in for Unity's PlayerPrefs, plain: string/int/float values kept in prefs.json under
// Application.persistentDataPath (read on first use, written on every change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Each key lives in at most one of three dictionaries by type, since every Set first removes
    /// it from all of them; Data loads the file on first use, and Reload or DeleteAll replace the
    /// whole store.
    /// </summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true, WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };
        static Store store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static Store Data
        {
            get { if (store == null) Reload(); return store; }
        }

        /// <summary>Re-reads prefs.json (tests point GAME_DATA_PATH elsewhere and call this).</summary>
        public static void Reload()
        {
            var path = FilePath;
            store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) ?? new Store() : new Store();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, options)); }

        public static bool HasKey(string key) { var d = Data; return d.strings.ContainsKey(key) || d.ints.ContainsKey(key) || d.floats.ContainsKey(key); }

        public static void DeleteAll() { store = new Store(); Save(); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }

        public static void SetString(string key, string value) { DeleteKeyQuiet(key); Data.strings[key] = value; Save(); }
        public static void SetInt(string key, int value) { DeleteKeyQuiet(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { DeleteKeyQuiet(key); Data.floats[key] = value; Save(); }

        static void DeleteKeyQuiet(string key) { var d = Data; d.strings.Remove(key); d.ints.Remove(key); d.floats.Remove(key); }
    }
}
