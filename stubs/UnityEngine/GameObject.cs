// Part of the stand-in for the Unity engine: GameObject (components, activation, scene membership).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfFlag = true;
        internal bool template;
        internal SceneData sceneData;
        internal int rootOrder;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            base.name = name;
            Engine.OnCreate(this);
            Engine.AddComponent(this, typeof(Transform));
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, whereas Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && !template && activeSelfFlag && (tr.parentTr == null || tr.parentTr.go.activeInHierarchy);
        public Scene scene => new Scene(Root.sceneData);
        internal GameObject Root { get { var t = tr; while (t.parentTr != null) t = t.parentTr; return t.go; } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy && !template) return default;
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in tr.children)
            {
                if (!includeInactive && !child.go.activeSelfFlag) continue;
                found = child.go.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy || template) Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            foreach (var c in components) if (c is T t) list.Add(t);
            foreach (var child in tr.children)
                if (includeInactive || child.go.activeSelfFlag) child.go.Collect(list, includeInactive);
        }
    }
}
