// Part of the stand-in for the Unity engine: copying serialized fields for Instantiate (Unity's serialization rules, simplified).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);

        // Serialized fields of a type: public or [SerializeField] (every field for the engine's own types), walking base classes.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; !IsBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    bool ev = typeof(UnityEventBase).IsAssignableFrom(f.FieldType);
                    // Readonly UnityEvent fields are kept here, and CopyFields then fills the
                    // existing event's persistent calls, while Unity's serializer skips every
                    // readonly field.
                    if (f.IsInitOnly && !ev) continue;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == engine)) continue;
                    if (!Serializable(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t, int depth)
        {
            if (depth > 4) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
            // A list or array whose element is itself a list or array passes here, while Unity
            // does not serialize such nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (t.Assembly == engine) return !t.IsAbstract;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericTypeDefinition;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (v == null && typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                if (v is UnityEventBase ev)
                {
                    var target = f.GetValue(dst) as UnityEventBase;
                    if (target == null || ReferenceEquals(target, ev))
                    {
                        target = (UnityEventBase)Activator.CreateInstance(ev.GetType(), true);
                        if (f.IsInitOnly) continue;
                        f.SetValue(dst, target);
                    }
                    target.persistentCalls = ev.persistentCalls.ConvertAll(c => c.Clone(o => Remap(o, map)));
                    continue;
                }
                f.SetValue(dst, Copy(v, map, depth));
            }
        }

        static Object Remap(Object o, Dictionary<Object, Object> map) => o != null && map.TryGetValue(o, out var r) ? r : o;

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return ReferenceEquals(o, null) ? null : Remap(o, map);
                case UnityEventBase _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Copy(e, map, depth + 1));
                    return list;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 8) return v;
            if (t.IsValueType && t.Assembly == engine) return v;
            // The copy takes the value's runtime type, so a derived instance stays derived, while
            // Unity serializes a plain field by its declared type and drops the subclass.
            object copy = t.IsValueType ? Activator.CreateInstance(t) : Create(t);
            if (copy == null) return v;
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
