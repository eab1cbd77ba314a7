// Part of the stand-in for the Unity engine: cameras, sprites, renderers, meshes, materials, TextMesh, Animator, ParticleSystem (state only, no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    // Orthographic by default (the game is 2D); ScreenToWorldPoint maps the screen onto the view volume.
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }

        /// <summary>
        /// Unity cameras are perspective by default.
        /// </summary>
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float depth;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        // The enabled camera on an active object named "Main Camera"/"MainCamera", else the enabled camera of lowest depth.
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                var live = all.Where(c => c.isActiveAndEnabled).ToList();
                // Unity picks the main camera by its MainCamera tag, not by its name.
                return live.FirstOrDefault(c => c.name == "Main Camera" || c.name == "MainCamera") ?? live.OrderBy(c => c.depth).FirstOrDefault();
            }
        }

        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float nx = Screen.width > 0 ? p.x / Screen.width * 2f - 1f : 0f, ny = Screen.height > 0 ? p.y / Screen.height * 2f - 1f : 0f;
            float half = orthographic ? orthographicSize : p.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            var local = new Vector3(nx * half * aspect, ny * half, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float half = orthographic ? orthographicSize : local.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            if (half == 0) return new Vector3(0, 0, local.z);
            return new Vector3((local.x / (half * aspect) + 1f) * 0.5f * Screen.width, (local.y / half + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight);
        // pivot is normalised (0..1 over rect); Sprite.pivot reports it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit > 0 ? pixelsPerUnit : 100f, name = texture.name };
        }

        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] Material instance;
        Material[] sharedList;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => shared; set { shared = value; instance = null; sharedList = null; } }
        // Like Unity: reading material gives this renderer its own copy of the shared one (a default material if none).
        public Material material
        {
            get
            {
                if (instance != null) return instance;
                instance = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Find(DefaultShader)) { name = "Default-Material (Instance)" };
                shared = instance;
                return instance;
            }
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get => sharedList ?? (shared != null ? new[] { shared } : new Material[0]); set { sharedList = value; shared = value != null && value.Length > 0 ? value[0] : null; instance = null; } }
        /// <summary>
        /// Unlike Unity, reading materials hands back the shared array rather than copies for this
        /// renderer, so editing them changes every user of those materials.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        internal virtual string DefaultShader => "Standard";
        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        // World-space box around the local bounds.
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds();
                Vector3 lo = lb.min, hi = lb.max, min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var p = transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        Vector2 sizeSet;
        bool hasSize;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size
        {
            get => hasSize ? sizeSet : sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero;
            set { sizeSet = value; hasSize = true; }
        }
        internal override string DefaultShader => "Sprites/Default";
        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : base.LocalBounds();
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            var text = GetComponent<TextMesh>();
            if (text != null) return text.LocalBounds();
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }

    public class Mesh : Object
    {
        readonly List<int[]> triangles = new List<int[]>();
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; }
        public Vector4[] tangents { get; set; }
        public Vector2[] uv { get; set; }
        public Vector2[] uv2 { get; set; }
        public Color[] colors { get; set; }
        public bool isReadable { get; private set; } = true;
        public int subMeshCount
        {
            get => triangles.Count;
            set { while (triangles.Count < value) triangles.Add(new int[0]); if (value >= 0 && triangles.Count > value) triangles.RemoveRange(value, triangles.Count - value); }
        }
        public void Clear() { vertices = new Vector3[0]; normals = null; tangents = null; uv = uv2 = null; colors = null; triangles.Clear(); }
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            if (submesh >= triangles.Count) subMeshCount = submesh + 1;
            triangles[submesh] = tris ?? new int[0];
        }
        public int[] GetTriangles(int submesh) => (int[])triangles[submesh].Clone();
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
        public Bounds bounds
        {
            get
            {
                if (vertices == null || vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 min = vertices[0], max = vertices[0];
                foreach (var v in vertices)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        // There are no real shaders; any name gives one stand-in shader object per name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Unity gives null for a shader it cannot find, but here even a misspelt name yields a
            // shader.
            if (!known.TryGetValue(name, out var s) || s == null) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; color = source.color; name = source.name;
            foreach (var kv in source.props) props[kv.Key] = kv.Value is Array a ? a.Clone() : kv.Value;
        }
        public void SetInt(string name, int value) => props[name] = value;
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetVectorArray(string name, Vector4[] values) => props[name] = values == null ? null : (Vector4[])values.Clone();
    }

    // Needs a MeshRenderer, as in Unity; its bounds estimate the text size (0.5 × size wide per character, 1 × size per line, size = fontSize/10 × characterSize).
    public class TextMesh : Component
    {
        public TextMesh() { if (gameObject != null && gameObject.GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); }
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;

        internal Bounds LocalBounds()
        {
            var lines = (text ?? "").Split('\n');
            float unit = (fontSize > 0 ? fontSize : 13) / 10f * characterSize;
            float w = lines.Max(l => l.Length) * unit * 0.5f, h = lines.Length * unit;
            return new Bounds(new Vector3(w / 2f, -h / 2f, 0f), new Vector3(w, h, 0f)); // anchored upper left
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        /// <summary>
        /// There is no controller, so a trigger stays set until ResetTrigger, where Unity clears it
        /// when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float startLifetime = 5f;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only a constant is kept, so the curve and random-range modes that Unity offers have
            /// no counterpart here.
            /// </summary>
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value.constant; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
