// Part of the stand-in for the Unity engine: AudioClip (WAV headers read for length), AudioSource (plays for the clip's length in unscaled game time), AudioMixer and AudioMixerGroup, VideoClip/VideoPlayer, and their Resources loaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream flag is ignored here, whereas Unity would make a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

        public bool SetData(float[] source, int offsetSamples)
        {
            if (source == null || channels <= 0) return false;
            data ??= new float[samples * channels];
            int start = offsetSamples * channels, n = Math.Min(source.Length, data.Length - start);
            if (n <= 0) return false;
            Array.Copy(source, 0, data, start, n);
            return true;
        }

        public bool GetData(float[] target, int offsetSamples)
        {
            if (target == null || channels <= 0) return false;
            Array.Clear(target, 0, target.Length);
            // A clip that never had SetData called fills target with zeros and returns true, and
            // that includes every clip read by FromWav; Unity returns the decoded audio instead.
            if (data == null) return true;
            int start = offsetSamples * channels, n = Math.Min(target.Length, data.Length - start);
            if (n > 0) Array.Copy(data, start, target, 0, n);
            return true;
        }

        // Reads a RIFF/WAVE header (fmt and data chunks); sample data is not kept. Null when it is not a WAV file.
        internal static AudioClip FromWav(byte[] b, string name)
        {
            if (b == null || b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F' || b[8] != 'W' || b[9] != 'A' || b[10] != 'V' || b[11] != 'E') return null;
            int ch = 0, freq = 0, bits = 0, blockAlign = 0, dataLen = -1;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt " && p + 24 <= b.Length) { ch = BitConverter.ToInt16(b, p + 10); freq = BitConverter.ToInt32(b, p + 12); blockAlign = BitConverter.ToInt16(b, p + 20); bits = BitConverter.ToInt16(b, p + 22); }
                else if (id == "data") { dataLen = Math.Min(size < 0 ? int.MaxValue : size, b.Length - p - 8); break; }
                if (size < 0) break;
                p += 8 + size + (size & 1);
            }
            if (ch <= 0 || freq <= 0 || dataLen < 0) return null;
            if (blockAlign <= 0) blockAlign = ch * Math.Max(1, bits / 8);
            return new AudioClip { name = name, channels = ch, frequency = freq, samples = dataLen / blockAlign };
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterLoaders()
        {
            Resources.Loaders[typeof(AudioClip)] = path =>
            {
                var file = Host.FindResourceFile(path, ".wav");
                return file == null ? null : FromWav(File.ReadAllBytes(file), Path.GetFileName(path));
            };
            Resources.Loaders[typeof(VideoClip)] = VideoClip.Load;
        }
    }

    // playOnAwake plays the clip when the source is enabled; time runs on unscaled game time while the source is active.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float elapsed;
        public bool loop;
        public bool playOnAwake = true;
        public bool mute;
        public float pitch = 1f;
        float vol = 1f;
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioClip clip { get => m_Clip; set { if (m_Clip != value) { m_Clip = value; playing = false; elapsed = 0; } } }

        float Length => m_Clip != null ? m_Clip.length : 0f;
        public bool isPlaying => playing && !paused && m_Clip != null && (loop ? Length > 0 : elapsed < Length);
        public float time
        {
            get => Length <= 0 ? 0 : loop ? elapsed % Length : Math.Min(elapsed, Length);
            set => elapsed = Math.Max(0, value);
        }

        public void Play() { if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; } playing = true; paused = false; elapsed = 0; }
        public void Stop() { playing = false; paused = false; elapsed = 0; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;

        void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }
        void OnDisable() { playing = false; }
        /// <summary>
        /// Pitch only scales how fast time runs, with its sign dropped, so a negative pitch does
        /// not play backwards as it does in Unity.
        /// </summary>
        void Update() { if (playing && !paused) elapsed += Time.unscaledDeltaTime * Math.Abs(pitch); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    // A ScriptableObject here so a JSON asset {"type":"AudioMixer","fields":{"groups":["Master","BGM"]}} can describe it.
    public class AudioMixer : ScriptableObject
    {
        public List<string> groups = new List<string>();
        [NonSerialized] readonly Dictionary<string, AudioMixerGroup> made = new Dictionary<string, AudioMixerGroup>();
        [NonSerialized] readonly Dictionary<string, float> values = new Dictionary<string, float>();

        AudioMixerGroup Group(string n)
        {
            if (!made.TryGetValue(n, out var g)) made[n] = g = new AudioMixerGroup { name = n, audioMixer = this };
            return g;
        }

        // Groups whose name contains subPath (case-insensitive); a group of that name is made when none is listed.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            subPath ??= "";
            var hits = groups.Concat(made.Keys).Distinct().Where(n => n.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            // When nothing matches, a group named subPath itself is made and returned, where Unity
            // returns an empty array.
            if (hits.Count == 0 && subPath.Length > 0) hits.Add(subPath);
            return hits.Select(Group).ToArray();
        }

        /// <summary>
        /// Any name is stored and true is returned, where Unity returns false when no exposed
        /// parameter has that name; GetFloat here only sees values set through this method.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object
    {
        public double length { get; internal set; }
        static readonly string[] videoExt = { ".mp4", ".m4v", ".mov", ".webm", ".ogv", ".avi", ".asf", ".wmv", ".mpg", ".mpeg", ".dv", ".vp8" };

        // A video file at the path gives a clip of length 0, or of the "length" (seconds) in a <path>.json beside it.
        internal static Object Load(string path)
        {
            var file = Host.FindResourceFile(path, videoExt);
            var side = Host.FindResourceFile(path, ".json");
            double len = 0;
            if (side != null)
            {
                try { var j = JObject.Parse(File.ReadAllText(side)); if (j["length"] == null) side = null; else len = (double)j["length"]; }
                catch (Exception) { side = null; }
            }
            if (file == null && side == null) return null;
            return new VideoClip { name = Path.GetFileName(path), length = len };
        }
    }

    // Plays for clip.length of unscaled game time, then raises loopPointReached (every loop when isLooping).
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        [SerializeField] VideoClip m_Clip;
        [NonSerialized] bool playing, paused;
        [NonSerialized] double elapsed;
        [NonSerialized] readonly Dictionary<ushort, AudioSource> targets = new Dictionary<ushort, AudioSource>();
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoAspectRatio aspectRatio = VideoAspectRatio.FitVertically;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;
        public VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane;
        public VideoClip clip { get => m_Clip; set { if (m_Clip != value) { m_Clip = value; playing = false; elapsed = 0; } } }
        public bool isPlaying => playing && !paused;
        public double time { get => elapsed; set => elapsed = Math.Max(0, value); }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targets[trackIndex] = source;
        public AudioSource GetTargetAudioSource(ushort trackIndex) => targets.TryGetValue(trackIndex, out var s) ? s : null;

        public void Play() { if (m_Clip == null || !isActiveAndEnabled) return; if (!paused) elapsed = 0; playing = true; paused = false; }
        public void Pause() { if (playing) paused = true; }
        public void Stop() { playing = false; paused = false; elapsed = 0; }

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() { playing = false; paused = false; }
        void Update()
        {
            if (!playing || paused || m_Clip == null) return;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed < m_Clip.length) return;
            if (isLooping) elapsed = m_Clip.length > 0 ? elapsed % m_Clip.length : 0;
            else playing = false;
            loopPointReached?.Invoke(this);
        }
    }
}
