// Part of the stand-in for the Unity engine: builds prefab templates and ScriptableObject assets from the JSON view format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class TypeResolver
    {
        static readonly Dictionary<(string, Type), Type> cache = new Dictionary<(string, Type), Type>();
        static Dictionary<string, List<Type>> byName;
        static int assemblyCount;

        /// <summary>
        /// Unity finds a component's script through the script asset's GUID; here a type is found
        /// by name, by full name (nested types joined with '.') first and then by short name, and
        /// among matches a type outside System namespaces wins, ties going to the one indexed
        /// first.
        /// </summary>
        internal static Type Find(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (cache.TryGetValue((name, baseType), out var t) && t != null) return t;
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (byName == null || asms.Length != assemblyCount) Index(asms);
            t = Pick(name, baseType, full: true) ?? Pick(name, baseType, full: false);
            return cache[(name, baseType)] = t;
        }

        static Type Pick(string name, Type baseType, bool full)
        {
            if (!byName.TryGetValue((full ? "F:" : "S:") + name, out var list)) return null;
            return list.Where(x => baseType.IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters)
                .OrderBy(x => x.Namespace != null && x.Namespace.StartsWith("System") ? 1 : 0).FirstOrDefault();
        }

        static void Index(Assembly[] asms)
        {
            assemblyCount = asms.Length;
            byName = new Dictionary<string, List<Type>>();
            foreach (var a in asms)
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.FullName == null) continue;
                    Add("F:" + t.FullName.Replace('+', '.'), t);
                    Add("S:" + t.Name, t);
                }
            }
        }

        static void Add(string key, Type t)
        {
            if (!byName.TryGetValue(key, out var list)) byName[key] = list = new List<Type>();
            list.Add(t);
        }
    }

    internal static class ViewLoader
    {
        sealed class Ctx { public GameObject root; public string path; }

        internal static GameObject BuildPrefab(JObject json, string path)
        {
            var ctx = new Ctx { path = path };
            var comps = new List<(Component c, JObject fields)>();
            Engine.templateDepth++;
            try
            {
                ctx.root = BuildNode(json, null, comps, ctx);
                foreach (var (c, fields) in comps) SetMembers(c, fields, ctx);
            }
            finally { Engine.templateDepth--; }
            return ctx.root;
        }

        internal static Object BuildAsset(JObject json, string path)
        {
            var type = TypeResolver.Find((string)json["type"], typeof(ScriptableObject));
            if (type == null) { Debug.LogError("Resources " + path + ": unknown asset type " + json["type"]); return null; }
            var asset = (Object)Serialization.Create(type);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            SetMembers(asset, json["fields"] as JObject, new Ctx { path = path });
            return asset;
        }

        static GameObject BuildNode(JObject j, Transform parent, List<(Component, JObject)> comps, Ctx ctx)
        {
            var go = new GameObject((string)j["name"] ?? "GameObject");
            if (j["active"]?.Type == JTokenType.Boolean) go.activeSelfFlag = (bool)j["active"];
            if (j["layer"] != null) go.layer = (int)j["layer"];
            if (parent != null) go.tr.SetParentRaw(parent);
            if (j["components"] is JArray list)
            {
                foreach (var cj in list.OfType<JObject>())
                {
                    var type = TypeResolver.Find((string)cj["type"], typeof(Component));
                    if (type == null) { Debug.LogWarning("View " + ctx.path + ": unknown component type " + cj["type"]); continue; }
                    var c = go.GetComponent(type) is Transform t && type.IsInstanceOfType(t) ? t : Engine.AddComponent(go, type);
                    if (c == null) continue;
                    if (cj["enabled"]?.Type == JTokenType.Boolean && c is Behaviour b) b.enabledFlag = (bool)cj["enabled"];
                    comps.Add((c, cj["fields"] as JObject));
                }
            }
            if (j["children"] is JArray kids)
                foreach (var kj in kids.OfType<JObject>()) BuildNode(kj, go.tr, comps, ctx);
            return go;
        }

        static void SetMembers(object target, JObject fields, Ctx ctx)
        {
            if (fields == null) return;
            foreach (var prop in fields.Properties()) SetMember(target, prop.Name, prop.Value, ctx);
        }

        /// <summary>
        /// Unlike Unity's serializer, which fills only public or [SerializeField] fields, this
        /// writes any instance field or settable property of that name, private and readonly fields
        /// included, searching from the runtime type up through its bases.
        /// </summary>
        static void SetMember(object target, string name, JToken value, Ctx ctx)
        {
            var type = target.GetType();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, flags);
                if (f != null)
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                    {
                        var ev = f.GetValue(target) as UnityEventBase;
                        if (ev == null) { ev = (UnityEventBase)Serialization.Create(f.FieldType); f.SetValue(target, ev); }
                        AddCalls(ev, value, ctx);
                    }
                    else f.SetValue(target, Convert(value, f.FieldType, ctx));
                    return;
                }
                var p = t.GetProperty(name, flags);
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(p.PropertyType) && p.CanRead) AddCalls((UnityEventBase)p.GetValue(target), value, ctx);
                    else if (p.CanWrite) p.SetValue(target, Convert(value, p.PropertyType, ctx));
                    return;
                }
            }
            Debug.LogWarning("View " + ctx.path + ": no field '" + name + "' on " + type.Name);
        }

        static void AddCalls(UnityEventBase ev, JToken value, Ctx ctx)
        {
            if (ev == null || !(value is JArray calls)) return;
            foreach (var cj in calls.OfType<JObject>())
            {
                var call = new PersistentCall
                {
                    target = Node(ctx, (string)cj["target"] ?? ""),
                    typeName = (string)cj["type"],
                    method = (string)cj["method"],
                    hasArg = cj.ContainsKey("arg"),
                };
                var arg = cj["arg"];
                call.arg = arg is JObject ao && ao["ref"] != null ? Node(ctx, (string)ao["ref"]) : (object)arg;
                ev.persistentCalls.Add(call);
            }
        }

        static GameObject Node(Ctx ctx, string path)
        {
            if (ctx.root == null) return null;
            if (string.IsNullOrEmpty(path)) return ctx.root;
            var t = ctx.root.tr.Find(path);
            if (t == null) Debug.LogWarning("View " + ctx.path + ": no node '" + path + "'");
            return t?.go;
        }

        internal static object ConvertArg(object arg, Type type)
        {
            if (arg is GameObject go) return RefOf(go, type, type);
            return Convert(arg as JToken, type, new Ctx { path = "(persistent call)" });
        }

        /// <summary>
        /// Unity stores a reference to one particular component; here a node reference yields
        /// whatever the node's GetComponent gives for the wanted type, or null when that is missing
        /// or does not fit the field's type.
        /// </summary>
        static object RefOf(GameObject node, Type wanted, Type fieldType)
        {
            if (node == null) return null;
            object r = wanted == typeof(GameObject) || wanted == typeof(Object) ? node
                : typeof(Component).IsAssignableFrom(wanted) || wanted.IsInterface ? node.GetComponent(wanted) : null;
            return r != null && fieldType.IsInstanceOfType(r) ? r : null;
        }

        static float F(JArray a, int i, float def = 0) => i < a.Count ? (float)a[i] : def;

        static object Convert(JToken v, Type t, Ctx ctx)
        {
            // Unity's serializer gives a serialized array, list or serializable class field an
            // empty instance rather than null; here a missing or null JSON value gives null for
            // any reference type and the default for a value type.
            if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (v is JObject o && o["ref"] != null)
                {
                    var wanted = o["type"] != null ? TypeResolver.Find((string)o["type"], typeof(Component)) ?? t : t;
                    return RefOf(Node(ctx, (string)o["ref"]), wanted, t);
                }
                if (v is JObject a && a["asset"] != null) return Resources.Load((string)a["asset"], t);
                Debug.LogWarning("View " + ctx.path + ": cannot read " + v + " as " + t.Name);
                return null;
            }
            if (t == typeof(string)) return v.Type == JTokenType.String ? (string)v : v.ToString();
            if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, v.ToObject<long>());
            if (t.IsPrimitive || t == typeof(decimal)) return v.ToObject(t);
            if (v is JArray arr)
            {
                if (t == typeof(Vector2)) return new Vector2(F(arr, 0), F(arr, 1));
                if (t == typeof(Vector3)) return new Vector3(F(arr, 0), F(arr, 1), F(arr, 2));
                if (t == typeof(Vector4)) return new Vector4(F(arr, 0), F(arr, 1), F(arr, 2), F(arr, 3));
                if (t == typeof(Quaternion)) return new Quaternion(F(arr, 0), F(arr, 1), F(arr, 2), F(arr, 3, 1));
                if (t == typeof(Color)) return new Color(F(arr, 0), F(arr, 1), F(arr, 2), F(arr, 3, 1));
                if (t == typeof(Color32)) return new Color32((byte)F(arr, 0), (byte)F(arr, 1), (byte)F(arr, 2), (byte)F(arr, 3, 255));
                if (t == typeof(Rect)) return new Rect(F(arr, 0), F(arr, 1), F(arr, 2), F(arr, 3));
                if (t.IsArray)
                {
                    var et = t.GetElementType();
                    var result = Array.CreateInstance(et, arr.Count);
                    for (int i = 0; i < arr.Count; i++) result.SetValue(Convert(arr[i], et, ctx), i);
                    return result;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var et = t.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var e in arr) list.Add(Convert(e, et, ctx));
                    return list;
                }
            }
            if (v is JObject obj && !t.IsAbstract && !t.IsInterface)
            {
                var inst = Serialization.Create(t);
                SetMembers(inst, obj, ctx);
                return inst;
            }
            return v.ToObject(t);
        }
    }
}
