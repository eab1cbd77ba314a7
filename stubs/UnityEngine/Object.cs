// Part of the stand-in for the Unity engine: UnityEngine.Object (identity, fake null, Destroy, Instantiate, FindObjectOfType).
using System;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string objName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) { objName = value; }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            if (other is Object o) return this == o;
            return false;
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);
        /// <summary>
        /// Only the Type form is here; Unity also has a generic FindObjectOfType&lt;T&gt;.
        /// </summary>
        public static Object FindObjectOfType(Type type) => Engine.FindObjectOfType(type);

        /// <summary>
        /// Unity also has Instantiate overloads taking just a parent, or a position and rotation
        /// without one; only these two are here.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
            => (T)Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, true, position, rotation);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
