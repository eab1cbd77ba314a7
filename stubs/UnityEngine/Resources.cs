// Part of the stand-in for the Unity engine: Resources (views and assets as JSON files, text assets, loaders registered by other parts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Loaders for other asset types (audio, video, textures...): given the resource path, return the asset or null.
        public static readonly Dictionary<Type, Func<string, Object>> Loaders = new Dictionary<Type, Func<string, Object>>();

        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, string> fileCache = new Dictionary<string, string>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            bool any = type == typeof(Object);
            if (!any && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)))
                return LoadOwn(path, type);
            if (any) { var own = LoadJsonAsset(path); if (own != null) return own; }
            foreach (var kv in Loaders.ToArray())
            {
                if (!type.IsAssignableFrom(kv.Key)) continue;
                var r = kv.Value(path);
                if (r != null && type.IsInstanceOfType(r)) return r;
            }
            return any ? LoadText(path) : null;
        }

        static Object LoadOwn(string path, Type type)
        {
            if (type == typeof(TextAsset)) return LoadText(path);
            var asset = LoadJsonAsset(path);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object LoadJsonAsset(string path)
        {
            if (cache.TryGetValue("json:" + path, out var hit) && !Object.IsNull(hit)) return hit;
            var file = FindFile(path, ".json");
            if (file == null) return null;
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(file)); }
            catch (Exception e) { Debug.LogError("Resources: bad JSON in " + file + ": " + e.Message); return null; }
            Object result;
            if (json["components"] != null || json["children"] != null) result = ViewLoader.BuildPrefab(json, path);
            else if (json["type"] != null) result = ViewLoader.BuildAsset(json, path);
            else return null;
            if (result != null) cache["json:" + path] = result;
            return result;
        }

        static Object LoadText(string path)
        {
            if (cache.TryGetValue("text:" + path, out var hit)) return hit;
            var file = FindFile(path);
            if (file == null) return null;
            return cache["text:" + path] = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        /// <summary>
        /// Frees nothing and returns an operation that is already done, unlike Unity, which unloads
        /// unreferenced assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);

        internal static void ClearCache() { cache.Clear(); fileCache.Clear(); }

        // Finds "<path>.<ext>" under Host.ResourcesPath; non-JSON files first when no extension is asked for.
        internal static string FindFile(string path, params string[] extensions)
        {
            string key = path + "|" + string.Join(",", extensions ?? Array.Empty<string>());
            if (fileCache.TryGetValue(key, out var known)) return known;
            var full = Path.Combine(Host.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = ResolveDir(Path.GetDirectoryName(full));
            string found = null;
            if (dir != null)
            {
                string stem = Path.GetFileName(full);
                var candidates = Directory.EnumerateFiles(dir)
                    .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    .Where(f => extensions == null || extensions.Length == 0 || extensions.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                    .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => Path.GetFileNameWithoutExtension(f) == stem ? 0 : 1)
                    .ThenBy(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                    .ThenBy(f => f, StringComparer.Ordinal).ToList();
                found = candidates.FirstOrDefault();
            }
            return fileCache[key] = found;
        }

        static string ResolveDir(string dir)
        {
            if (dir == null) return null;
            if (Directory.Exists(dir)) return dir;
            var parent = ResolveDir(Path.GetDirectoryName(dir));
            if (parent == null) return null;
            string name = Path.GetFileName(dir);
            return Directory.EnumerateDirectories(parent).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
