/*
 * Holds a desired scene state and applies it through registered modules. A State has two
 * StateHolders. The permanent holder lasts until ResetState; the immediate holder is cleared after
 * each ApplyState(engine). Each holder is a per-type bag of StatePrototype objects, created on
 * first access. Modules are kept sorted by GetOrder, receive the state to apply plus the applied
 * state, and also parse JSON into a state. ApplyState does nothing until Init (called from Start)
 * has created the applied state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;
using UnityEngine.Networking;

namespace QuavoTo {
    public class SceneStateManager : SingletonMonoBehaviour<SceneStateManager>
    {
        public interface StatePrototype
        {
            string GetName();
        }

        public class StateHolder
        {
            /// <summary>
            /// Holds at most one instance per concrete StatePrototype type.
            /// </summary>
            private Dictionary<Type, StatePrototype> m_data;
            public string name { get; private set; }
            public StateHolder(string name)
            {
                this.name = name;
                this.m_data = new Dictionary<Type, StatePrototype>();
            }

            /// <summary>
            /// Creates a default instance on first access; later calls return the same object, so
            /// callers change state by mutating it.
            /// </summary>
            public T Get<T>() where T : StatePrototype, new()
            {
                if (!this.m_data.ContainsKey(typeof(T)))
                {
                    this.m_data.Add(typeof(T), new T());
                }

                return (T)this.m_data[typeof(T)];
            }

            /// <summary>
            /// Produces an object keyed by each prototype's GetName, e.g.
            /// {"audio":{...},"bg":{...}}. An empty holder gives "{}", because TrimEnd leaves the
            /// lone brace.
            /// </summary>
            public string ToJson()
            {
                List<string> names = new List<string>();

                string output = "{";
                foreach (KeyValuePair<Type, StatePrototype> entry in m_data)
                {
                    string name = entry.Value.GetName();

                    names.Add(name);
                    output += "\"" + name + "\":" + JsonHelper.ToJson(entry.Value) + ",";
                }

                return output.TrimEnd(',') + "}";
            }

            /// <summary>
            /// Expects the outer layout written by State.ToJson, e.g.
            /// {"permanent":{"audio":{...}}}. It returns unchanged when the holder name or the
            /// prototype name is absent.
            /// </summary>
            public void FromJson<T>(string text) where T : StatePrototype, new()
            {
                JsonData obj = JsonHelper.FromJson(text);

                if (!obj.Keys.Contains(name))
                {
                    return;
                }

                obj = obj[name];

                // This instance is only used to read the JSON key, plus as a placeholder if the
                // type is not stored yet.
                T statePrototype = new T();
                if (!obj.Keys.Contains(statePrototype.GetName()))
                {
                    return;
                }

                if (!this.m_data.ContainsKey(typeof(T)))
                {
                    this.m_data.Add(typeof(T), statePrototype);
                }

                string transformedJson = obj[statePrototype.GetName()].ToJson();
                // Replaces the stored object, so references obtained earlier through Get<T> no
                // longer reflect the holder.
                this.m_data[typeof(T)] = JsonHelper.FromJson<T>(transformedJson);
            }
        }

        public class State
        {
            public StateHolder permanent;
            public StateHolder immediate;

            public State()
            {
                this.permanent = new StateHolder("permanent");
                this.ClearImmediate();
            }

            public T Permanent<T>() where T : StatePrototype, new()
            {
                return this.permanent.Get<T>();
            }

            public T Immediate<T>() where T : StatePrototype, new()
            {
                return this.immediate.Get<T>();
            }

            /// <summary>
            /// Writes {"permanent":{...},"immediate":{...}}, the shape that StateHolder.FromJson
            /// reads.
            /// </summary>
            public string ToJson()
            {
                return "{\"" + permanent.name + "\":" + permanent.ToJson() + ",\"" + immediate.name + "\":" + immediate.ToJson() + "}";
            }

            public void FromJson(string json)
            {
                // Each module decides which prototype types to read; with no modules registered,
                // nothing is loaded.
                m_modules?.ForEach(delegate(Module module)
                {
                    module.StateFromJSON(json, this);
                });
            }

            public void ClearImmediate()
            {
                this.immediate = new StateHolder("immediate");
            }
        }

        public interface Module
        {
            void Init();
            bool IsReady();
            int GetOrder();
            void ApplyState(CommandEngine engine, State state, State applied);
            void StateFromJSON(string json, State state);
        }

        internal static List<Module> m_modules;
        private static State m_currentState;
        private static State m_appliedState;
        /// <summary>
        /// Set by RequestApply and cleared only after ApplyState gets past its null checks.
        /// </summary>
        private static bool m_requestedApply = false;

        /// <summary>
        /// A duplicate registration is ignored. Init runs on registration and again whenever
        /// SceneStateManager.Init runs.
        /// </summary>
        public static void RegisterModule(Module module)
        {
            if (m_modules == null)
            {
                m_modules = new List<Module>();
            }

            if (!m_modules.Contains(module))
            {
                m_modules.Add(module);
                module.Init();

                // Make sure these are sorted by priority, lower index = higher priority
                m_modules.Sort((Module a, Module b) =>
                {
                    // Ascending order, so modules with orders 10 and 2 apply in the order 2 then
                    // 10.
                    return a.GetOrder() - b.GetOrder();
                });
            }
        }

        public static void UnregisterModule(Module module)
        {
            if (m_modules != null)
            {
                m_modules.Remove(module);
            }
        }

        void Start()
        {
            SceneStateManager.Init();
        }

        /// <summary>
        /// Replaces both the applied and the current state, then reinitializes every registered
        /// module.
        /// </summary>
        public static void Init()
        {
            SceneStateManager.m_appliedState = new State();
            SceneStateManager.ResetState();

            if (m_modules != null)
            {
                foreach (var mod in m_modules)
                {
                    mod.Init();
                }
            }
        }

        public static void ResetState()
        {
            SceneStateManager.m_currentState = new State();
        }

        public static State GetState()
        {
            return SceneStateManager.m_currentState;
        }

        public static State GetAppliedState()
        {
            return SceneStateManager.m_appliedState;
        }

        public static bool Busy()
        {
            if (m_modules != null)
            {
                foreach (var module in m_modules)
                {
                    if (!module.IsReady())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void RequestApply()
        {
            SceneStateManager.m_requestedApply = true;
        }

        public static bool IsApplyRequested()
        {
            return SceneStateManager.m_requestedApply;
        }

        public static void ApplyState(CommandEngine engine)
        {
            // Immediate values are cleared right after this apply, so they take effect once.
            SceneStateManager.ApplyState(engine, SceneStateManager.m_currentState);

            //Clear immediate after applying
            SceneStateManager.m_currentState.ClearImmediate();
        }

        public static void ApplyState(CommandEngine engine, State state)
        {
            // Before Init has run, m_appliedState is null, so this returns early and any pending
            // apply request stays set.
            if (engine == null || state == null || SceneStateManager.m_appliedState == null) return;

            if (m_modules != null)
            {
                foreach (var mod in SceneStateManager.m_modules)
                {
                    mod.ApplyState(engine, state, SceneStateManager.m_appliedState);
                }
            }

            SceneStateManager.m_requestedApply = false;
        }

        /// <summary>
        /// Applies a fresh default State, then the current one. This overload does not clear
        /// immediate values, so they are applied again and kept.
        /// </summary>
        public static void ReapplyState(CommandEngine engine)
        {
            SceneStateManager.ApplyState(engine, new State());
            SceneStateManager.ApplyState(engine, SceneStateManager.m_currentState);
        }
    }
}
