// Part of the stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are built in code by registered callbacks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public readonly string name;
        public bool loaded;
        public SceneData(string name) { this.name = name; }
    }

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() { var d = data; return Engine.RootObjects().Where(g => g.sceneData == d).ToArray(); }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> registry = new Dictionary<string, Action>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> pending = new List<(AsyncOperation, string, LoadSceneMode)>();
        static SceneData active, building;
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad") { loaded = true };

        // Host side: the callback creates the scene's root objects.
        public static void Register(string name, Action build) => registry[name] = build;
        internal static bool IsRegistered(string name) => name != null && registry.ContainsKey(name);

        static SceneData Active
        {
            get
            {
                if (active == null || !active.loaded)
                {
                    active = loaded.FirstOrDefault(s => s.loaded);
                    if (active == null) { active = new SceneData("Untitled") { loaded = true }; loaded.Add(active); }
                }
                return active;
            }
        }
        internal static SceneData SceneForNewObject() => building ?? Active;

        public static Scene GetActiveScene() => new Scene(Active);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.loaded && s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded || !loaded.Contains(scene.data)) return false;
            active = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName)) return;
            // Outside a frame and with no deferral open, the scene is built at once, before this
            // call returns, whereas Unity loads it in the next frame.
            if (Engine.inFrame || Engine.deferDepth > 0) pending.Add((null, sceneName, mode));
            else LoadNow(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Check(sceneName)) return null;
            var op = new AsyncOperation();
            pending.Add((op, sceneName, mode));
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            var sd = loaded.FirstOrDefault(s => s.loaded && s.name == sceneName);
            if (sd == null) return false;
            Unload(sd);
            return true;
        }

        static bool Check(string name)
        {
            if (IsRegistered(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        static void Unload(SceneData sd)
        {
            foreach (var go in Engine.RootObjects()) if (go.sceneData == sd) Engine.DestroyNow(go);
            sd.loaded = false;
            loaded.Remove(sd);
            if (active == sd) active = null;
        }

        static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) Unload(s);
            var sd = new SceneData(name);
            loaded.Add(sd);
            var prev = building;
            building = sd;
            Engine.BeginDefer();
            try { registry[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                sd.loaded = true;
                if (mode == LoadSceneMode.Single) active = sd;
                try { Engine.EndDefer(); } finally { building = prev; }
            }
        }

        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                LoadNow(p.name, p.mode);
                if (p.op != null) { p.op.progress = 1f; p.op.isDone = true; }
            }
        }

        internal static void ResetAll()
        {
            registry.Clear(); loaded.Clear(); pending.Clear();
            active = null; building = null;
        }
    }
}
