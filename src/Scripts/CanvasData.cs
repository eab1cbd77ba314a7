/*
 * Reads a canvas XML asset into its layers, a tree of typed nodes and the root element's
 * attributes, and merges in the canvas files it includes. Load parses one file's root, builds a
 * Node subclass for each node element by its kind, and fills that node's fields by reflection from
 * the element's attributes. It then loads the included files recursively. Ids, layers and
 * attributes keep the first value seen, so the including file wins over the files it includes.
 * Nodes keep their CanvasData, so that Walk and Breath.ForEach can replace an include node with
 * the node registered under its id. Lookups are meaningful only after Load has returned true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace QuavoTo
{
    // A chapter's canvas: the scene the script draws from (CanvasManager), an XML asset.
    //
    //   <canvas width="1080" height="1920" tex_cache_count="16">
    //     <layer name="background" camera="background" influence="0.5"/>
    //     <layer name="character" camera="character"/>
    //     <include path="common.canvas.xml"/>             another canvas file merged in
    //     <character name="mina" nickname="Mina"/>        UIModule's nickname table, skipped here
    //     <image id="bg" type="background" path="ep1/bg.png" x="540" y="960" w="1080" h="1920"/>
    //     <group id="mina" type="character" x="540" y="600">
    //       <variants name="expression" default="normal">
    //         <image name="normal" path="mina/normal.png" w="600" h="1200" pivot="0.5,0"/>
    //         <image name="smile" path="mina/smile.png" w="600" h="1200" pivot="0.5,0"/>
    //       </variants>
    //       <include id="shadow"/>                         the node with that id, drawn here
    //     </group>
    //   </canvas>
    //
    // Every other element is a node; its name is its kind (image, text, dragonbones,
    // dragonbonestags, variants, include, scroll, breath, animation, cameraalpha, sequence;
    // any other name, e.g. group, is a plain group; <node kind=".."> also gives the kind).
    // A node's attributes set the fields of the same name (`default` is Variants.@default),
    // plus x, y (position in canvas pixels, y up, relative to the parent), pivot ("x,y",
    // 0..1, default 0.5,0.5) and color ("#RRGGBB", "#RRGGBBAA" or "r,g,b[,a]" in 0..1).
    // name defaults to id. Scripts name nodes by id (background, canvas_add, character).
    public class CanvasData
    {
        public class Layer
        {
            public string name;
            public string camera;       // a CameraManager.CAMERA_TYPE name, lower case
            public float influence = 1; // share of the camera's moves and zoom (parallax)
        }

        public class Node
        {
            public string id;
            public string name;
            public string type;
            public string layer;
            /// <summary>
            /// The element's name, or the kind attribute of a &lt;node&gt; element, kept with the
            /// case it was written in.
            /// </summary>
            public string kind;
            public bool visible = true;
            public float scale = 1;
            /// <summary>
            /// Null when the element has no child elements; ReadNode never leaves it as an empty
            /// list.
            /// </summary>
            public List<Node> children;

            internal float x;
            internal float y;
            internal string pivot;
            internal string color;
            /// <summary>
            /// Set by ReadNode. Include nodes resolve their id through it, so an include on a node
            /// built any other way resolves to nothing.
            /// </summary>
            internal CanvasData m_canvas;

            public Node()
            {
            }

            public Vector2 GetPos()
            {
                return new Vector2(x, y);
            }

            // The asset files this node draws, its children's and included nodes' too.
            public List<string> GetAssetsList()
            {
                // The walk is depth-first with the parent before its children, so assets come in
                // order of first appearance. Null and empty paths are dropped, and each asset
                // appears only once.
                var list = new List<string>();
                Walk(this, 0, n =>
                {
                    foreach (var asset in n.OwnAssets())
                    {
                        if (!string.IsNullOrEmpty(asset) && !list.Contains(asset))
                        {
                            list.Add(asset);
                        }
                    }
                });
                return list;
            }

            // The object variables this node reads, each with the values it knows:
            // a variants node's name with its children's names, a text node's name with its text.
            public List<KeyValuePair<string, List<string>>> GetVars()
            {
                var vars = new List<KeyValuePair<string, List<string>>>();
                Walk(this, 0, n =>
                {
                    var values = new List<string>();
                    // An empty variants node still adds an entry for its name, with no values.
                    if (n is Variants)
                    {
                        if (n.children != null)
                        {
                            foreach (var c in n.children)
                            {
                                values.Add(c.name);
                            }
                        }
                    }
                    else if (n is Text)
                    {
                        values.Add(((Text)n).text);
                    }
                    else
                    {
                        // This only ends the action for this node; Walk still visits its children,
                        // so variants and text nodes nested under groups are found.
                        return;
                    }
                    // A node with name="" keeps that empty name, because ReadNode fills name from
                    // id only when name is null, so it is skipped here.
                    if (string.IsNullOrEmpty(n.name))
                    {
                        return;
                    }
                    // KeyValuePair is a struct, so a miss gives a default pair with a null Key. A
                    // hit carries the stored list itself, so adding to existing.Value updates the
                    // entry in vars. For example, two variants named "expression" with {normal,
                    // smile} and {normal, angry} give expression: normal, smile, angry.
                    var existing = vars.Find(v => v.Key == n.name);
                    if (existing.Key == null)
                    {
                        vars.Add(new KeyValuePair<string, List<string>>(n.name, values));
                        return;
                    }
                    foreach (var v in values)
                    {
                        if (!existing.Value.Contains(v))
                        {
                            existing.Value.Add(v);
                        }
                    }
                });
                return vars;
            }

            internal virtual IEnumerable<string> OwnAssets()
            {
                yield break;
            }

            static void Walk(Node node, int depth, Action<Node> action)
            {
                // Past 32 levels the walk stops without error. This also ends chains of includes
                // that lead back to themselves.
                if (node == null || depth > MaxDepth)
                {
                    return;
                }
                // The include is replaced by its target, and its own children are not visited. The
                // target counts one level deeper than the include.
                if (node.kind == "include")
                {
                    Walk(node.m_canvas != null ? node.m_canvas.GetNode(node.id) : null, depth + 1, action);
                    return;
                }
                action(node);
                if (node.children != null)
                {
                    foreach (var c in node.children)
                    {
                        Walk(c, depth + 1, action);
                    }
                }
            }
        }

        public class Image : Node
        {
            public string path;     // empty draws white
            public float w;
            public float h;

            public Vector2 GetPivot()
            {
                return ParsePivot(pivot);
            }

            public Color GetColor()
            {
                return ParseColor(color);
            }

            internal override IEnumerable<string> OwnAssets()
            {
                // Yields path even when it is null or empty; GetAssetsList drops such values.
                yield return path;
            }
        }

        public class Text : Node
        {
            public string text;
            public int size;

            public Color GetColor()
            {
                return ParseColor(color);
            }
        }

        public class DragonBones : Node
        {
            public string path;         // <name>_ske.json; the atlas is <name>_tex.json and <name>_tex.png
            public string armature;
            public string animation;
            public string slotTags;

            internal override IEnumerable<string> OwnAssets()
            {
                yield return path;
                // Uses the last ordinal match. For example, "mina/mina_ske.json" also gives
                // "mina/mina_tex.json" and "mina/mina_tex.png". A path without that suffix gives
                // only itself.
                int i = path == null ? -1 : path.LastIndexOf("_ske.json", StringComparison.Ordinal);
                if (i >= 0)
                {
                    yield return path.Substring(0, i) + "_tex.json";
                    yield return path.Substring(0, i) + "_tex.png";
                }
            }
        }

        public class DragonBonesTags : Node
        {
            public string target;
            public string tags;         // "prefix:tag,tag2,prefix2:tag"
        }

        public class Variants : Node
        {
            public string @default;
        }

        public class Scroll : Node
        {
            public float speedx;
            public float speedy;
            public float perspx;
            public float perspy;
            public float scalex = 1;
            public float scaley = 1;
        }

        public class Breath : Node
        {
            public string heightmap;
            public float weightRX, weightRY, weightGX, weightGY, weightBX, weightBY, weightAX, weightAY;
            public float speedR, speedG, speedB, speedA;

            // Each node under this one with its parent's position and scale relative to this node.
            public void ForEach(Action<Node, Vector2, float> action)
            {
                // The direct children are reported at the origin and scale 1. This node's own
                // position and scale are not applied.
                ForEach(this, new Vector2(0, 0), 1f, action, 0);
            }

            static void ForEach(Node parent, Vector2 pos, float scale, Action<Node, Vector2, float> action, int depth)
            {
                if (parent.children == null || depth > MaxDepth)
                {
                    return;
                }
                foreach (var c in parent.children)
                {
                    var n = c;
                    // The included target's own x, y and scale are used, not those of the include
                    // element. A target that cannot be found is skipped together with its subtree.
                    if (n.kind == "include")
                    {
                        n = n.m_canvas != null ? n.m_canvas.GetNode(n.id) : null;
                        if (n == null)
                        {
                            continue;
                        }
                    }
                    action(n, pos, scale);
                    // For example, with a child A at (10,0) with scale 2, holding B at (5,5) with
                    // scale 1, which holds C: A gets ((0,0),1), B gets ((10,0),2), and C gets
                    // ((10+5*2, 0+5*2), 2*1) = ((20,10),2).
                    ForEach(n, pos + n.GetPos() * scale, scale * n.scale, action, depth + 1);
                }
            }

            internal override IEnumerable<string> OwnAssets()
            {
                yield return heightmap;
            }
        }

        public class Animation : Node
        {
            public string path;     // an animation file (QuavoTo.Animation) applied to the children

            internal override IEnumerable<string> OwnAssets()
            {
                yield return path;
            }
        }

        public class CameraAlpha : Node
        {
            public float scaleFrom = 1;
            public float scaleTo = 2;
            public float scaleAlphaFrom = 1;
            public float scaleAlphaTo = 1;
        }

        public class Sequence : Node
        {
            public string times;    // seconds per child, "0.1;0.2"
            public bool loop = true;
        }

        /// <summary>
        /// Limits the nesting of node elements (ReadNode), of Walk and of Breath.ForEach. Depths 0
        /// to 32 are accepted, which is 33 levels.
        /// </summary>
        const int MaxDepth = 32;
        /// <summary>
        /// Depths 0 to 8 of include files, counting the root, are read. A deeper include fails the
        /// whole Load.
        /// </summary>
        const int MaxIncludeDepth = 8;

        /// <summary>
        /// The lookup is case-sensitive. A kind such as "Image" is missing here and becomes a plain
        /// Node that keeps the kind "Image".
        /// </summary>
        static readonly Dictionary<string, Type> s_kinds = new Dictionary<string, Type>
        {
            { "image", typeof(Image) },
            { "text", typeof(Text) },
            { "dragonbones", typeof(DragonBones) },
            { "dragonbonestags", typeof(DragonBonesTags) },
            { "variants", typeof(Variants) },
            { "scroll", typeof(Scroll) },
            { "breath", typeof(Breath) },
            { "animation", typeof(Animation) },
            { "cameraalpha", typeof(CameraAlpha) },
            { "sequence", typeof(Sequence) },
        };

        /// <summary>
        /// Layers from every loaded file; the first layer with a given name wins.
        /// </summary>
        List<Layer> m_layers = new List<Layer>();
        List<Node> m_nodes = new List<Node>();
        /// <summary>
        /// Ids at any depth across all loaded files, first one wins. Include nodes are left out
        /// because their id names their target.
        /// </summary>
        Dictionary<string, Node> m_ids = new Dictionary<string, Node>();
        /// <summary>
        /// The root element's attributes merged across files. A file's own attributes are read
        /// before its includes load, so the including file wins.
        /// </summary>
        Dictionary<string, string> m_attributes = new Dictionary<string, string>();
        List<string> m_includes = new List<string>();

        /// <summary>
        /// Both are 0 when the merged attributes lack the value or do not hold a plain integer.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }
        public List<Layer> Layers { get { return m_layers; } }

        // The canvas files included, directly or not.
        public List<string> Includes { get { return m_includes; } }

        // Reads the canvas asset (ResourcesProvider). False if it is missing or not a canvas.
        public bool Load(string url)
        {
            return Load(url, 0, new List<string>());
        }

        bool Load(string url, int depth, List<string> loading)
        {
            // A url that is already in the current include chain fails. For example, if a includes
            // b and b includes a, b's Load(a) returns false, and that false fails every file up
            // the chain.
            if (string.IsNullOrEmpty(url) || depth > MaxIncludeDepth || loading.Contains(url))
            {
                return false;
            }
            var root = XmlUtil.LoadRoot(ResourcesProvider.LoadText(url), "canvas");
            if (root == null)
            {
                return false;
            }

            // For example, a root with width="1080" that includes a file with width="720" and
            // height="1280" ends with width 1080 and takes height 1280 from the included file.
            foreach (XmlAttribute a in root.Attributes)
            {
                if (!m_attributes.ContainsKey(a.Name))
                {
                    m_attributes[a.Name] = a.Value;
                }
            }

            var nodes = new List<Node>();
            var includes = new List<string>();
            foreach (XmlNode child in root.ChildNodes)
            {
                var elem = child as XmlElement;
                if (elem == null)
                {
                    continue;
                }
                switch (elem.Name)
                {
                    case "layer":
                        {
                            var layer = new Layer { name = elem.GetAttribute("name"), camera = elem.GetAttribute("camera") };
                            // A missing influence keeps 1. A value that is not an
                            // invariant-culture number fails the whole Load.
                            if (elem.HasAttribute("influence") && !float.TryParse(elem.GetAttribute("influence"), NumberStyles.Float, CultureInfo.InvariantCulture, out layer.influence))
                            {
                                return false;
                            }
                            if (!m_layers.Exists(l => l.name == layer.name))
                            {
                                m_layers.Add(layer);
                            }
                        }
                        break;

                    case "include":
                        includes.Add(elem.GetAttribute("path"));
                        break;

                    case "character":
                        break;

                    default:
                        {
                            // One node that cannot be read, with a bad value, nesting that is too
                            // deep or an include without an id, fails the whole Load.
                            var node = ReadNode(elem, 0);
                            if (node == null)
                            {
                                return false;
                            }
                            nodes.Add(node);
                        }
                        break;
                }
            }

            // this file's top-level ids first, then its nested ones, then the included
            // files' (in order); the first of an id wins
            foreach (var node in nodes)
            {
                if (!string.IsNullOrEmpty(node.id) && !m_ids.ContainsKey(node.id))
                {
                    m_ids[node.id] = node;
                    m_nodes.Add(node);
                }
            }
            foreach (var node in nodes)
            {
                // Runs after every top-level id of this file is in place. A top-level id therefore
                // beats a nested node with the same id, even one that comes earlier in the file.
                Register(node.children);
            }

            loading.Add(url);
            foreach (var path in includes)
            {
                if (!Load(path, depth + 1, loading))
                {
                    return false;
                }
                // Nested includes are added inside the recursive Load, before the file that
                // includes them. If the root includes a.xml and a.xml includes b.xml, the list is
                // [b.xml, a.xml].
                if (!m_includes.Contains(path))
                {
                    m_includes.Add(path);
                }
            }
            // Removed again so that only the current chain counts as a cycle. Two sibling files
            // that include the same file both load it.
            loading.Remove(url);

            // Width and Height are set only at the top depth, after every include has merged its
            // attributes, so they come from the combined attribute set.
            if (depth == 0)
            {
                Width = AttributeInt("width");
                Height = AttributeInt("height");
            }
            return true;
        }

        void Register(List<Node> nodes)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                if (node.kind != "include" && !string.IsNullOrEmpty(node.id) && !m_ids.ContainsKey(node.id))
                {
                    m_ids[node.id] = node;
                }
                Register(node.children);
            }
        }

        Node ReadNode(XmlElement elem, int depth)
        {
            if (depth > MaxDepth)
            {
                return null;
            }
            string kind = elem.Name;
            // The kind attribute is read only on <node>. On other elements SetField skips it, and
            // the element name stays the kind.
            if (kind == "node" && elem.HasAttribute("kind"))
            {
                kind = elem.GetAttribute("kind");
            }
            Type type;
            // Every subclass has an implicit public parameterless constructor, which
            // CreateInstance needs.
            var node = s_kinds.TryGetValue(kind, out type) ? (Node)Activator.CreateInstance(type) : new Node();
            node.kind = kind;
            node.m_canvas = this;

            foreach (XmlAttribute a in elem.Attributes)
            {
                if (a.Name == "kind")
                {
                    continue;
                }
                // Attributes are applied in document order. Unknown names are ignored, and a value
                // that does not parse fails this node and so the whole Load.
                if (!SetField(node, a.Name, a.Value))
                {
                    return null;
                }
            }
            // An include can only be resolved by id, so one without an id cannot be read.
            if (kind == "include" && string.IsNullOrEmpty(node.id))
            {
                return null;
            }
            if (node.name == null)
            {
                node.name = node.id;
            }

            foreach (XmlNode child in elem.ChildNodes)
            {
                var c = child as XmlElement;
                if (c == null)
                {
                    continue;
                }
                // A child that cannot be read makes its parent fail as well, and so on up to the
                // top-level node.
                var n = ReadNode(c, depth + 1);
                if (n == null)
                {
                    return null;
                }
                if (node.children == null)
                {
                    node.children = new List<Node>();
                }
                node.children.Add(n);
            }
            return node;
        }

        // Sets the string, number or bool field named like the attribute; unknown
        // attributes are kept out. False on a value that does not read as its field's type.
        static bool SetField(Node node, string name, string value)
        {
            // GetType finds the subclass's own fields. NonPublic lets the internal x, y, pivot and
            // color be set.
            var field = node.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Returning true here ignores an unknown attribute; m_canvas is never taken from XML.
            if (field == null || name == "m_canvas")
            {
                return true;
            }
            if (field.FieldType == typeof(string))
            {
                field.SetValue(node, value);
            }
            else if (field.FieldType == typeof(float))
            {
                float f;
                // The invariant culture reads "0.5" on any device locale, while "0,5" fails.
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                {
                    return false;
                }
                field.SetValue(node, f);
            }
            else if (field.FieldType == typeof(int))
            {
                int i;
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                {
                    return false;
                }
                field.SetValue(node, i);
            }
            else if (field.FieldType == typeof(bool))
            {
                bool b;
                // Accepts only true or false, in any letter case; "1" or "yes" fails the node.
                if (!bool.TryParse(value, out b))
                {
                    return false;
                }
                field.SetValue(node, b);
            }
            // A field of any other type, such as children, is left as it is, and the attribute
            // still counts as read.
            return true;
        }

        public bool HasAttribute(string name)
        {
            return m_attributes.ContainsKey(name);
        }

        // The canvas element's attribute, or null.
        public string Attribute(string name)
        {
            string value;
            return m_attributes.TryGetValue(name, out value) ? value : null;
        }

        // The attribute as an integer, 0 if missing or not a number.
        public int AttributeInt(string name)
        {
            int value;
            // Integer style only, so width="1080.5" gives 0.
            return int.TryParse(Attribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        // The node with that id, at any depth; null if none.
        public Node GetNode(string id)
        {
            Node node;
            return (!string.IsNullOrEmpty(id) && m_ids.TryGetValue(id, out node)) ? node : null;
        }

        // The top-level nodes of that type (all of them for a null or empty type).
        public List<Node> GetNodes(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                // A copy is returned, so callers can change the list without touching m_nodes.
                // FindAll also returns a new list.
                return new List<Node>(m_nodes);
            }
            return m_nodes.FindAll(n => n.type == type);
        }

        static Vector2 ParsePivot(string text)
        {
            var pivot = new Vector2(0.5f, 0.5f);
            if (string.IsNullOrEmpty(text))
            {
                return pivot;
            }
            var parts = text.Split(',');
            float px, py;
            // Anything other than two numbers keeps the 0.5,0.5 default. For example, "0.5,0"
            // gives (0.5,0), while "0.5" or "a,b" gives (0.5,0.5).
            if (parts.Length == 2
                && float.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out px)
                && float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out py))
            {
                pivot = new Vector2(px, py);
            }
            return pivot;
        }

        static Color ParseColor(string text)
        {
            var color = Color.white;
            if (string.IsNullOrWhiteSpace(text))
            {
                return color;
            }
            text = text.Trim();
            if (text[0] == '#')
            {
                uint rgba;
                // Only 7 or 9 characters are read; other lengths and bad hex digits give white.
                if ((text.Length == 7 || text.Length == 9)
                    && uint.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
                {
                    if (text.Length == 7)
                    {
                        // Six hex digits get an alpha of ff. For example, "#FF8000" becomes
                        // 0xFF8000FF, giving r=1, g=128/255≈0.502, b=0 and a=1.
                        rgba = (rgba << 8) | 0xff;
                    }
                    color = new Color(((rgba >> 24) & 0xff) / 255f, ((rgba >> 16) & 0xff) / 255f, ((rgba >> 8) & 0xff) / 255f);
                    color.a = (rgba & 0xff) / 255f;
                }
                return color;
            }
            var parts = text.Split(',');
            if (parts.Length != 3 && parts.Length != 4)
            {
                return color;
            }
            // With three parts, alpha stays 1, so "1,0.5,0" gives (1,0.5,0,1).
            var v = new float[4] { 1, 1, 1, 1 };
            for (int i = 0; i < parts.Length; ++i)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    // Returns white, not the parts read so far.
                    return color;
                }
            }
            color = new Color(v[0], v[1], v[2]);
            color.a = v[3];
            return color;
        }
    }
}
