// Part of the stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, persistent calls).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Only the zero-, one- and two-argument forms are here; Unity also defines UnityAction and
    /// UnityEvent with three and four type arguments.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A call set in a view file: method on the target node's component (or the GameObject itself).
    internal sealed class PersistentCall
    {
        public GameObject target;
        public string typeName;
        public string method;
        public bool hasArg;
        public object arg; // a JSON value (Newtonsoft JToken) or a UnityEngine.Object

        public PersistentCall Clone(Func<Object, Object> remap) => new PersistentCall
        {
            target = (GameObject)remap(target), typeName = typeName, method = method, hasArg = hasArg,
            arg = arg is Object o ? remap(o) : arg,
        };

        /// <summary>
        /// Unity ties a persistent call to one target object and method; this stub looks the method
        /// up by name at each Invoke, on the component of the named type or else on each component
        /// and then the GameObject, and never passes two event arguments, which Unity does for a
        /// two-argument event's dynamic call.
        /// </summary>
        public void Invoke(object[] eventArgs)
        {
            if (target == null) return;
            if (typeName != null)
            {
                var type = TypeResolver.Find(typeName, typeof(Component));
                var comp = type == null ? null : target.GetComponent(type);
                if (comp == null) { Debug.LogWarning("Persistent call target " + typeName + " not found on " + target.name); return; }
                if (!TryCall(comp, eventArgs)) Debug.LogWarning("Persistent call method " + typeName + "." + method + " not found");
                return;
            }
            foreach (var c in target.components.ToArray()) if (TryCall(c, eventArgs)) return;
            if (!TryCall(target, eventArgs)) Debug.LogWarning("Persistent call method " + method + " not found on " + target.name);
        }

        bool TryCall(object obj, object[] eventArgs)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != method || m.ContainsGenericParameters) continue;
                    var ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0 && !hasArg) args = Array.Empty<object>();
                    else if (ps.Length == 1 && hasArg) args = new[] { ViewLoader.ConvertArg(arg, ps[0].ParameterType) };
                    else if (ps.Length == 1 && eventArgs.Length == 1 && (eventArgs[0] == null || ps[0].ParameterType.IsInstanceOfType(eventArgs[0]))) args = eventArgs;
                    else continue;
                    try { m.Invoke(obj, args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    return true;
                }
            }
            return false;
        }
    }

    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in persistentCalls.ToArray()) call.Invoke(args);
        }
        public abstract void RemoveAllListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent();
            foreach (var l in listeners.ToArray()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public override void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (var l in listeners.ToArray()) l(arg0, arg1);
        }
    }
}
