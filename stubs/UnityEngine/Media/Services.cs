// Part of the stand-in for the Unity engine: platform services (Social sign-in, AndroidJavaClass/Object call log) and the Standard Assets image effects, as plain stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}

namespace UnityEngine
{
    // Sign-in always succeeds; the id is the setting QUAVOTO_ACCOUNT_ID, else one generated once and kept in persistentDataPath.
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public string userName => authenticated ? "Player" : "";
            public string id { get; private set; } = "";
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback)
            {
                id = AccountId();
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        static LocalUser user = new LocalUser();
        public static ILocalUser localUser => user;

        static string AccountId()
        {
            var set = Environment.GetEnvironmentVariable("QUAVOTO_ACCOUNT_ID");
            if (!string.IsNullOrEmpty(set)) return set;
            var file = Path.Combine(Application.persistentDataPath, "standin_account_id.txt");
            try { if (File.Exists(file)) { var known = File.ReadAllText(file).Trim(); if (known.Length > 0) return known; } } catch (IOException) { }
            var id = "standin-" + Guid.NewGuid().ToString("N");
            try { File.WriteAllText(file, id); } catch (IOException) { }
            return id;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => Host.Resetting += () => { user = new LocalUser(); AndroidJavaObject.Calls.Clear(); };
    }

    // No Java here: each CallStatic is logged and recorded in Calls (class name, method, arguments).
    public class AndroidJavaObject
    {
        public static readonly List<(string ClassName, string Method, object[] Args)> Calls = new List<(string, string, object[])>();
        protected readonly string className;
        /// <summary>
        /// The constructor arguments are ignored and no Java object is created, unlike Unity, which
        /// calls the Java constructor with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            Calls.Add((className, methodName, args ?? new object[0]));
            Debug.Log("AndroidJava " + className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Only holds the settings and draws nothing, unlike the Standard Assets effect, which blurs
    /// the camera image.
    /// </summary>
    public class Blur : UnityEngine.MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
    }

    public class ScreenOverlay : UnityEngine.MonoBehaviour
    {
        public enum OverlayBlendMode { Additive, ScreenBlend, Multiply, Overlay, AlphaBlend, SoftLight }
        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
        public float intensity = 1f;
    }
}
