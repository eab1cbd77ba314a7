// Part of the stand-in for the Unity engine: the object registry, lifecycle messages, frame loop, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static GameObject constructingFor;
        internal static int templateDepth, deferDepth;
        internal static bool inFrame;
        static int order;
        internal static int NextOrder() => ++order;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float time, int seq)> invokes = new List<(MonoBehaviour, string, float, int)>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        // ---- creation and components ----
        internal static void OnCreate(GameObject go)
        {
            go.rootOrder = NextOrder();
            if (templateDepth > 0) { go.template = true; return; }
            go.sceneData = SceneManager.SceneForNewObject();
            objects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            bool isTransform = typeof(Transform).IsAssignableFrom(type);
            if (isTransform && go.tr != null)
            {
                if (type.IsInstanceOfType(go.tr)) return go.tr;
                if (go.tr.GetType() != typeof(Transform)) { Debug.LogError("Can't add " + type.Name + " to " + go.name); return null; }
            }
            var prev = constructingFor;
            constructingFor = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            finally { constructingFor = prev; }
            c.go = go;
            if (isTransform)
            {
                var t = (Transform)c;
                var old = go.tr;
                if (old == null) { go.components.Insert(0, t); go.tr = t; return t; }
                t.lp = old.lp; t.lr = old.lr; t.ls = old.ls;
                t.parentTr = old.parentTr;
                if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = t;
                t.children.AddRange(old.children);
                foreach (var ch in t.children) ch.parentTr = t;
                old.children.Clear(); old.parentTr = null; old.destroyed = true;
                go.components[0] = t; go.tr = t;
                return t;
            }
            go.components.Add(c);
            if (c is Behaviour b && !go.template) { behaviours.Add(b); SyncOne(b); }
            return c;
        }

        // ---- lifecycle: Awake / OnEnable / OnDisable ----
        internal static void SyncOne(Behaviour b)
        {
            if (b.destroyed || b.go == null || b.go.template || b.go.destroyed) return;
            if (deferDepth > 0) { deferred.Add(b.go); return; }
            SyncBehaviour(b, b.go.activeInHierarchy);
        }

        internal static void SyncTree(GameObject go)
        {
            if (go.template || go.destroyed) return;
            if (deferDepth > 0) { deferred.Add(go); return; }
            SyncTreeNow(go);
        }

        static void SyncTreeNow(GameObject go)
        {
            if (go.destroyed) return;
            if (!go.activeInHierarchy) StopCoroutines(c => c.owner.go == go);
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && !b.destroyed && b.go == go) SyncBehaviour(b, go.activeInHierarchy);
            foreach (var ch in go.tr.children.ToArray()) SyncTreeNow(ch.go);
        }

        static void SyncBehaviour(Behaviour b, bool active)
        {
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.destroyed) return;
                active = b.go.activeInHierarchy;
            }
            bool want = active && b.enabledFlag && b.awoken;
            if (want && !b.enabledState)
            {
                b.enabledState = true;
                if (!b.startQueued) { b.startQueued = true; pendingStart.Add(b); }
                Call(b, "OnEnable");
            }
            else if (!want && b.enabledState)
            {
                b.enabledState = false;
                Call(b, "OnDisable");
            }
        }

        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (deferred.Count > 0)
            {
                var list = deferred.ToArray();
                deferred.Clear();
                foreach (var go in list) if (!go.template) SyncTreeNow(go);
            }
        }

        // ---- messages ----
        static MethodInfo Message(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            int argc = name == "OnApplicationPause" || name == "OnApplicationFocus" ? 1 : 0;
            for (var t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.ContainsGenericParameters);
            return messageCache[(type, name)] = m;
        }

        static void Call(Behaviour b, string name, params object[] args)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Broadcast(string name, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (b is MonoBehaviour && !b.destroyed && !b.go.template) Call(b, name, args);
        }

        // ---- frame loop ----
        internal static void Frame(float dt)
        {
            if (inFrame) throw new InvalidOperationException("Host.Frame called from inside a frame");
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = dt;
                // Not capped here, unlike Unity, which limits deltaTime to Time.maximumDeltaTime
                // after a long frame.
                Time.deltaTime = dt * Time.timeScale;
                Time.time += Time.deltaTime;
                SceneManager.ProcessPending();
                RunStarts();
                // No FixedUpdate pass or physics step runs in this stub, whatever dt is; Unity
                // runs FixedUpdate zero or more times each frame before Update.
                ForEachRunning("Update");
                RunCoroutines();
                RunInvokes();
                ForEachRunning("LateUpdate");
                // Called once per frame with no GUI event here; Unity calls OnGUI several times a
                // frame, once for each GUI event such as layout and repaint.
                ForEachRunning("OnGUI");
                RunDestroys();
                Input.EndFrame();
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            finally { inFrame = false; }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 20 && pendingStart.Count > 0; pass++)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                bool ran = false;
                foreach (var b in list)
                {
                    if (b.destroyed) continue;
                    if (!b.enabledState) { pendingStart.Add(b); continue; }
                    b.started = true; ran = true;
                    // A Start declared to return IEnumerator only has its iterator built and
                    // discarded, so none of its body runs; Unity runs such a Start as a coroutine.
                    Call(b, "Start");
                }
                if (!ran) break;
            }
        }

        static void ForEachRunning(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.enabledState && b.started && !b.destroyed && Message(b.GetType(), message) != null) Call(b, message);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (Object.IsNull(mb) || mb.go == null || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(mb, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                if (co.done) return;
                if (Object.IsNull(co.owner) || !co.owner.go.activeInHierarchy) { co.done = true; return; }
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more) { Finish(co); return; }
                object y = co.routine.Current;
                co.waitFrame = Time.frameCount + 1;
                co.waitTime = float.NegativeInfinity;
                switch (y)
                {
                    case WaitForSeconds w: co.waitTime = Time.time + w.seconds; return;
                    case Coroutine c:
                        if (c.done) continue;
                        Wait(co, c); return;
                    case IEnumerator e:
                        var child = new Coroutine(co.owner, e);
                        coroutines.Add(child);
                        Step(child);
                        if (child.done) continue;
                        Wait(co, child); return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.waitOp = op; return;
                    default: return; // null, WaitForFixedUpdate and anything else: next frame
                }
            }
        }

        static void Wait(Coroutine co, Coroutine on)
        {
            co.waitingOn = on;
            (on.waiters ??= new List<Coroutine>()).Add(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            if (co.waiters == null) return;
            foreach (var w in co.waiters.ToArray()) { w.waitingOn = null; Step(w); }
        }

        static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines) if (!c.done && match(c)) c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.waitingOn != null) continue;
                if (co.waitOp != null) { if (!co.waitOp.isDone) continue; co.waitOp = null; }
                else if (Time.frameCount < co.waitFrame || Time.time < co.waitTime) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Invoke ----
        static int invokeSeq;
        internal static void Invoke(MonoBehaviour mb, string method, float delay)
            => invokes.Add((mb, method, Time.time + Math.Max(0f, delay), ++invokeSeq));

        static void RunInvokes()
        {
            int limit = invokeSeq;
            var due = invokes.Where(i => i.time <= Time.time && i.seq <= limit).OrderBy(i => i.time).ThenBy(i => i.seq).ToList();
            foreach (var i in due) invokes.Remove(i);
            foreach (var (mb, method, _, _) in due)
            {
                if (Object.IsNull(mb)) continue;
                MethodInfo m = null;
                for (var t = mb.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called."); continue; }
                try { m.Invoke(mb, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // ---- Destroy ----
        internal static void Destroy(Object obj, float delay)
        {
            if (Object.IsNull(obj)) return;
            if (delay > 0) delayedDestroys.Add((obj, Time.time + delay));
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void RunDestroys()
        {
            var due = delayedDestroys.Where(d => d.time <= Time.time).ToList();
            delayedDestroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
            for (int pass = 0; pass < 20 && destroyQueue.Count > 0; pass++)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the game object instead."); break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        if (b.enabledState) { b.enabledState = false; Call(b, "OnDisable"); }
                        if (b.awoken) Call(b, "OnDestroy");
                    }
                    c.go.components.Remove(c);
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) StopCoroutines(co => co.owner == mb);
                    break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            void collect(GameObject g) { all.Add(g); foreach (var ch in g.tr.children) collect(ch.go); }
            collect(go);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.enabledState) { b.enabledState = false; Call(b, "OnDisable"); }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
            go.tr.parentTr?.children.Remove(go.tr);
            go.tr.parentTr = null;
            foreach (var g in all)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            var set = new HashSet<GameObject>(all);
            StopCoroutines(co => set.Contains(co.owner.go));
        }

        // ---- queries ----
        // Destroy'd and still there until the end of the frame; Unity removes it before drawing, so no one sees or clicks it.
        internal static bool PendingDestroy(GameObject go) => destroyQueue.Contains(go);

        internal static Object FindObjectOfType(Type type)
        {
            foreach (var go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal static List<GameObject> RootObjects()
            => objects.Where(g => !g.destroyed && g.tr.parentTr == null).OrderBy(g => g.rootOrder).ToList();

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (Object.IsNull(go) || go.template) return;
            // A child's whole root moves to the DontDestroy scene here; Unity applies
            // DontDestroyOnLoad only to root GameObjects and logs a warning for others.
            go.Root.sceneData = SceneManager.DontDestroyScene;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                Serialization.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            BeginDefer();
            GameObject root;
            try
            {
                var pairs = new List<(Component src, Component dst)>();
                root = CloneTree(srcGo, map, pairs);
                foreach (var (src, dst) in pairs) Serialization.CopyFields(src, dst, map);
                root.name = srcGo.name + "(Clone)";
                if (parent != null) root.tr.SetParentRaw(parent);
                if (hasPose) { root.tr.position = pos; root.tr.rotation = rot; }
                deferred.Add(root);
            }
            finally { EndDefer(); }
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { layer = src.layer };
            dst.activeSelfFlag = src.activeSelfFlag;
            map[src] = dst;
            if (src.tr.GetType() != typeof(Transform)) AddComponent(dst, src.tr.GetType());
            dst.tr.lp = src.tr.lp; dst.tr.lr = src.tr.lr; dst.tr.ls = src.tr.ls;
            map[src.tr] = dst.tr;
            pairs.Add((src.tr, dst.tr));
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var d = AddComponent(dst, c.GetType());
                if (d == null) continue;
                if (c is Behaviour sb) ((Behaviour)d).enabledFlag = sb.enabledFlag;
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.tr.children) CloneTree(ch.go, map, pairs).tr.SetParentRaw(dst.tr);
            return dst;
        }

        // ---- reset ----
        internal static void Reset()
        {
            inFrame = false;
            deferDepth = 0; templateDepth = 0; deferred.Clear();
            foreach (var go in RootObjects())
            {
                try { DestroyNow(go); } catch (Exception e) { Console.Out.WriteLine("Reset: " + e.Message); }
            }
            foreach (var go in objects) go.destroyed = true;
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); coroutines.Clear();
            invokes.Clear(); destroyQueue.Clear(); delayedDestroys.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.unscaledDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1f;
        }
    }
}
