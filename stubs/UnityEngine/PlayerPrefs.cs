// Part of the stand-in for the Unity engine: PlayerPrefs, kept in "playerprefs.json" under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Host.DataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                            values[p.Name] = p.Value.Type switch
                            {
                                JTokenType.Integer => (object)(int)p.Value,
                                JTokenType.Float => (float)p.Value,
                                _ => (string)p.Value,
                            };
                }
                catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
                return values;
            }
        }

        internal static void Forget() => values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        /// <summary>
        /// Each change is written to disk at once, whereas Unity keeps changes in memory until Save
        /// or a normal quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Values)
                o[kv.Key] = kv.Value is float f ? new JValue((double)f) : JToken.FromObject(kv.Value);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToString(Formatting.Indented));
            File.Move(tmp, FilePath, true);
        }
    }
}
