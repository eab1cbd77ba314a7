// Part of the stand-in for the Unity engine: the host side (settings, frame loop, reset, input setters) that the player and tests drive.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        static string dataPath, cachePath, resourcesPath;
        static Dictionary<string, string> hostMap;
        static bool? debugBuild;
        static int screenWidth, screenHeight;

        static string Env(string name) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }
        static string Ensure(string dir) { try { Directory.CreateDirectory(dir); } catch (IOException) { } return dir; }

        public static string DataPath
        {
            get => Ensure(dataPath ??= Env("QUAVOTO_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "quavoto", "data"));
            set { dataPath = value; PlayerPrefs.Forget(); }
        }
        public static string CachePath
        {
            get => Ensure(cachePath ??= Env("QUAVOTO_CACHE_PATH") ?? Path.Combine(Path.GetTempPath(), "quavoto", "cache"));
            set => cachePath = value;
        }
        public static string ResourcesPath
        {
            get => resourcesPath ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set { resourcesPath = value; Resources.ClearCache(); }
        }
        public static Dictionary<string, string> HostMap
        {
            get
            {
                if (hostMap == null)
                {
                    hostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var pair in (Env("QUAVOTO_HOST_MAP") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) hostMap[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                    }
                }
                return hostMap;
            }
            set => hostMap = value == null ? null : new Dictionary<string, string>(value, StringComparer.OrdinalIgnoreCase);
        }
        public static bool IsDebugBuild
        {
            get => debugBuild ??= Env("QUAVOTO_DEBUG_BUILD") == "1";
            set => debugBuild = value;
        }
        public static int ScreenWidth { get { ReadScreen(); return screenWidth; } set => screenWidth = value; }
        public static int ScreenHeight { get { ReadScreen(); return screenHeight; } set => screenHeight = value; }
        static void ReadScreen()
        {
            if (screenWidth > 0 && screenHeight > 0) return;
            int w = 1080, h = 1920;
            var parts = (Env("QUAVOTO_SCREEN") ?? "").Split('x', 'X');
            if (parts.Length == 2 && int.TryParse(parts[0], out var pw) && int.TryParse(parts[1], out var ph) && pw > 0 && ph > 0) { w = pw; h = ph; }
            if (screenWidth <= 0) screenWidth = w;
            if (screenHeight <= 0) screenHeight = h;
        }

        public static string Clipboard { get; set; } = "";
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; set; }

        // Raised by Reset after the engine state is cleared, for other stand-in parts with static state.
        public static event Action Resetting;

        public static void Frame(float dt = 1f / 30) => Engine.Frame(dt);

        public static bool RunUntil(Func<bool> done, float timeoutRealSeconds = 20)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > timeoutRealSeconds) return false;
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void RunFor(float gameSeconds)
        {
            float end = Time.time + gameSeconds;
            int cap = (int)Math.Ceiling(gameSeconds * 30) + 2;
            for (int i = 0; Time.time < end - 1e-5f && (Time.timeScale > 0 || i < cap); i++) Frame();
        }

        public static void Reset()
        {
            Engine.Reset();
            SceneManagement.SceneManager.ResetAll();
            Resources.ClearCache();
            Input.Clear();
            PlayerPrefs.Forget();
            OpenedUrls.Clear();
            QuitRequested = false;
            screenWidth = screenHeight = 0;
            ReloadDomain();
            Resetting?.Invoke();
        }

        // As Unity's domain reload on entering play: the static fields of the code built on the engine start over
        // (set to default, then the type's static initializer runs again). Stand-in parts that hook Resetting reset their own.
        static void ReloadDomain()
        {
            var engine = typeof(Host).Assembly;
            var selfReset = (Resetting?.GetInvocationList() ?? new Delegate[0]).Select(d => d.Method.DeclaringType?.Assembly).ToHashSet();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Unity's domain reload restarts every assembly's statics, while here an assembly
                // that does not reference the engine, or a dynamic one, keeps its own.
                if (asm == engine || asm.IsDynamic || selfReset.Contains(asm) || !asm.GetReferencedAssemblies().Any(a => a.Name == engine.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => !t.ContainsGenericParameters && !t.Name.StartsWith("<")))
                {
                    // Unlike Unity, a readonly static is not cleared here: it is assigned again
                    // only by a rerun static initializer, which happens only when its type also
                    // has a writable static field, and statics of generic types are not reset.
                    var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
                    if (fields.Count == 0) continue;
                    foreach (var f in fields) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    if (type.TypeInitializer == null) continue;
                    var rerun = new DynamicMethod("cctor", null, System.Type.EmptyTypes, type.Module, true); // the runtime runs a .cctor once; call it directly
                    var il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, type.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    rerun.Invoke(null, null);
                }
            }
        }

        public static void ApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        public static void ApplicationFocus(bool focus) => Engine.Broadcast("OnApplicationFocus", focus);

        public static List<GameObject> RootObjects() => Engine.RootObjects();

        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void SetMouse(Vector2 pos, bool buttonDown) { Input.mouse = pos; Input.Set(KeyCode.Mouse0, buttonDown); }
        public static void Click(Vector2 pos) { Input.mouse = pos; Input.Press(KeyCode.Mouse0); }

        // Finds "<path>.<ext>" under ResourcesPath (any extension unless some are given, e.g. ".png"); null if none.
        public static string FindResourceFile(string path, params string[] extensions) => Resources.FindFile(path, extensions);
    }
}
