// Part of the stand-in for the Unity engine: Transform (hierarchy and simple TRS math).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        /// <summary>
        /// Only a setter exists here, so reading localEulerAngles, which Unity allows, does not
        /// compile against this stub.
        /// </summary>
        public Vector3 localEulerAngles { set => lr = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 position
        {
            get => parentTr == null ? lp : parentTr.TransformPoint(lp);
            set => lp = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? lr : parentTr.rotation * lr;
            set => lr = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        internal Vector3 lossyScale => parentTr == null ? ls : Vector3.Scale(parentTr.lossyScale, ls);

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTr) return;
            for (var t = parent; t != null; t = t.parentTr) if (t == this) return;
            Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = parentTr == null ? Vector3.one : parentTr.lossyScale;
                ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
            }
            Engine.SyncTree(go);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        internal void SetParentRaw(Transform parent)
        {
            if (parent == null && parentTr != null) { go.sceneData = parentTr.go.Root.sceneData; go.rootOrder = Engine.NextOrder(); }
            parentTr?.children.Remove(this);
            parentTr = parent;
            parent?.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex()
        {
            if (parentTr != null) return parentTr.children.IndexOf(this);
            int i = 0;
            foreach (var r in Engine.RootObjects()) { if (r == go) return i; i++; }
            return 0;
        }
        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its order here, while Unity also reorders root objects within
            // the scene's hierarchy.
            if (parentTr == null) return;
            var list = parentTr.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsLastSibling()
        {
            if (parentTr == null) { go.rootOrder = Engine.NextOrder(); return; }
            SetSiblingIndex(parentTr.children.Count);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string n)
        {
            var cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = lp + lr * Vector3.Scale(ls, p);
            return parentTr == null ? local : parentTr.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentTr == null ? p : parentTr.InverseTransformPoint(p);
            var v = Quaternion.Inverse(lr) * (local - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    }
}
