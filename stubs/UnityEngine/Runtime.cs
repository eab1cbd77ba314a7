// Part of the stand-in for the Unity engine: Debug, Time, Application, Screen, settings classes, AsyncOperation, TextAsset.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();
        public static bool isDebugBuild => Host.IsDebugBuild;

        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Str(message), "");
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception)
            => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        static string Str(object o) => o == null ? "Null" : o.ToString();

        static void Write(LogType type, string message, string stack)
        {
            string prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Exception => "Exception: ", _ => "" };
            lock (gate)
            {
                Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception && stack.Length > 0) Console.Out.WriteLine(stack);
            }
            Application.RaiseLog(message, stack, type);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            try { logMessageReceivedThreaded?.Invoke(condition, stack, type); }
            catch (Exception e) { Console.Out.WriteLine("Exception in log handler: " + e.Message); }
        }

        public static string persistentDataPath => Host.DataPath;
        public static string temporaryCachePath => Host.CachePath;
        public static string dataPath => Host.DataPath;
        public static string streamingAssetsPath => System.IO.Path.Combine(Host.ResourcesPath, "StreamingAssets");
        /// <summary>
        /// Platform, version and identifier are fixed values here, whereas Unity reports the
        /// running platform and the values from Player Settings.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static string version => "1.0.0";
        public static string identifier => "com.quavoto.standalone";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs the URL and records it in Host.OpenedUrls, unlike Unity, which opens it in the
        /// system browser or handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            lock (Host.OpenedUrls) Host.OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IsRegistered(levelName);

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod?.Invoke("", false, "");
            return true;
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Screen
    {
        public static int width => Host.ScreenWidth;
        public static int height => Host.ScreenHeight;
        /// <summary>
        /// Only stores the size and ignores fullscreen; no window is resized, unlike Unity.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Host.ScreenWidth = width; Host.ScreenHeight = height; }
        /// <summary>
        /// refreshRate is always 60 here, rather than the display's real rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = Host.ScreenWidth, height = Host.ScreenHeight, refreshRate = 60 };
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public class TextEditor
    {
        public string text { get; set; } = "";
        bool selected;
        public void SelectAll() => selected = true;
        public void Copy() { if (selected) Host.Clipboard = text; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public AsyncOperation() { }
        internal AsyncOperation(bool done) { isDone = done; progress = done ? 1f : 0f; }
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        string textCache;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => textCache ??= System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() => text;
    }
}
