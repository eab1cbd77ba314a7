/*
 * Supplies the shared base for scene modules: each derived singleton registers as a command
 * responder and scene-state module on Start and unregisters on OnDestroy. Commands are first
 * recorded into a SceneStateManager.State by ApplyCommandToState. ApplyState later turns the
 * difference between a requested state and an applied state into effects. ObjectList keeps named
 * entries in order, and CompareListStates reconciles two such lists through add, modify, reorder
 * and remove callbacks. Location holds either raw coordinates and scale or an object id resolved
 * through CanvasManager, with eased interpolation between two locations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

namespace QuavoTo
{
    public abstract class ModuleBase<T>
        : SingletonMonoBehaviour<T>, QuavoTo.V1.CommandResponder, SceneStateManager.Module
        where T : MonoBehaviour
    {
        /// <summary>
        /// Ordered name/value pairs, searched linearly, because Reorder and CompareListStates act
        /// on positions. Set, Get, Remove and GetIdx each act on the first entry with a matching
        /// name only.
        /// </summary>
        public class ObjectList<TObj>
        {
            public List<KeyValuePair<string, TObj>> list = new List<KeyValuePair<string, TObj>>();

            public void Clear()
            {
                list.Clear();
            }

            /// <summary>
            /// An existing name is replaced in place, so its position is kept; only a new name is
            /// appended at the end.
            /// </summary>
            public void Set(string name, TObj value)
            {
                KeyValuePair<string, TObj> obj = new KeyValuePair<string, TObj>(name, value);
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].Key == name)
                    {
                        list[i] = obj;
                        return;
                    }
                }
                list.Add(obj);
            }

            public TObj Get(string name)
            {
                // A null or empty name yields default(TObj) without searching, the same result as
                // an unknown name.
                if (string.IsNullOrEmpty(name))
                    return default(TObj);

                foreach (KeyValuePair<string, TObj> item in list)
                {
                    if (item.Key == name)
                        return item.Value;
                }

                return default(TObj);
            }

            public void Remove(string name)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].Key == name)
                    {
                        list.RemoveAt(i);
                        return;
                    }
                }
            }

            /// <summary>
            /// Returns -1 when the name is absent; Reorder relies on that value to choose its case.
            /// </summary>
            public int GetIdx(string name)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].Key == name)
                        return i;
                }

                return -1;
            }

            /// <summary>
            /// Moves the entry named front so it sits directly after the entry named back, and
            /// returns false when nothing moved. With back absent, front goes to the end; with
            /// front absent, back goes to index 0; with both present, front moves only if it
            /// currently precedes back.
            /// </summary>
            public bool Reorder(string back, string front)
            {
                int backIdx = GetIdx(back);
                int frontIdx = GetIdx(front);

                if (backIdx < 0)
                {
                    if (frontIdx < 0 || frontIdx == list.Count - 1)
                        return false;

                    KeyValuePair<string, TObj> obj = list[frontIdx];
                    list.RemoveAt(frontIdx);
                    list.Add(obj);
                }
                else if (frontIdx < 0)
                {
                    if (backIdx <= 0)
                        return false;

                    KeyValuePair<string, TObj> obj = list[backIdx];
                    list.RemoveAt(backIdx);
                    list.Insert(0, obj);
                }
                else
                {
                    // Front already after back counts as ordered, even if other entries lie
                    // between them.
                    if (frontIdx >= backIdx)
                        return false;

                    KeyValuePair<string, TObj> obj = list[frontIdx];
                    // Removing front first shifts back down by one, so inserting at the old
                    // backIdx lands right after it: [A,F,B] with back B and front F becomes
                    // [A,B,F].
                    list.RemoveAt(frontIdx);
                    list.Insert(backIdx, obj);
                }

                return true;
            }
        }
        /// <summary>
        /// When id is set, GetPos, Clone and Compare ignore the coordinates, and the real position
        /// comes from CanvasManager.
        /// </summary>
        public class Location
        {
            public string id;
            public float x;
            public float y;
            public float scale = 1.0f;

            public Vector2 GetPos()
            {
                if (id != null)
                    return new Vector2();

                return new Vector2(x, y);
            }

            public Location Clone()
            {
                if (id != null)
                    return new Location { id = this.id };

                return new Location { x = this.x, y = this.y, scale = this.scale };
            }

            /// <summary>
            /// Converts an object's canvas position and scale into centre-relative coordinates with
            /// the object's influence divided out. With Influence 0.5 and Scale 1.5, influence
            /// becomes 2 and scale becomes (1.5 - 1) * 2 + 1 = 2. An Influence at or below 0.0001
            /// is treated as 1 to avoid dividing by zero.
            /// </summary>
            public static Location LocationFromId(string id)
            {
                CanvasManager.PosScale obj = CanvasManager.GetObjectPosScale(id);

                float influence = (obj.Influence <= 0.0001f ? 1: 1/obj.Influence);
                float scale = (obj.Scale - 1) * influence + 1;

                // A scale near or below zero becomes 1 because x and y are divided by it below.
                if (scale < 0.0001f)
                    scale = 1.0f;

                return new Location {
                    x = (influence * (obj.Pos.x * obj.Scale - CanvasManager.Width * 0.5f)) / scale,
                    //(p  * s - W * 0.5) / S
                    y = (influence * (obj.Pos.y * obj.Scale - CanvasManager.Height * 0.5f)) / scale,
                    scale = scale 
                };
            }

            /// <summary>
            /// At k &lt;= 0 or k &gt;= 1 the original objects are returned, so they keep their id.
            /// Between the ends, the named easing reshapes k, ids are resolved to coordinates, and
            /// a new coordinate-only Location is built. A null or unknown ease leaves k linear.
            /// </summary>
            public static Location Lerp(Location from, Location to, float k, string ease = null)
            {
                if (k <= 0f)
                    return from;

                if (k >= 1f)
                    return to;

                float s = 1.70158f; //Back

                switch (ease)
                {
                case "inquad":
                    {
                        k = (k * k);
                    }
                    break;
                case "outquad":
                    {
                        k = (k * (2 - k));
                    }
                    break;
                case "inoutquad":
                    {
                        k = (k < .5) ? (2 * k * k) : (4 - 2 * k) * k - 1;
                    }
                    break;

                case "incube":
                    {
                        k = (k * k * k);
                    }
                    break;
                case "outcube":
                    {
                        k -= 1;
                        k = 1 + (k * k * k);
                    }
                    break;

                case "inoutcube":
                    {
                        k = k < .5f ? (4*k*k*k) : ((k-1)*(k-1)*(k - 1)*4 + 1);
                    }
                    break;

                case "inexpo":
                    {
                        k = (Mathf.Pow(2, 10 * (k - 1)));
                    }
                    break;
                case "outexpo":
                    {
                        k = (-Mathf.Pow(2, -10 * k) + 1);
                    }
                    break;

                case "inoutexpo":
                    {
                        k = (0.5f * (k < 0.5f ? Mathf.Pow(2, 10 * (k * 2 - 1)) : -Mathf.Pow(2, -10 * (k * 2 - 1)) + 2));
                    }
                    break;

                case "inback":
                    {
                        // Back easings leave the 0..1 range partway through, so positions briefly
                        // overshoot an endpoint.
                        k = (k * k * ((s + 1) * k - s));
                    }
                    break;
                case "outback":
                    {
                        k = (k -1);
                        k = (k * k * ((s + 1) * k + s) + 1);
                    }
                    break;
                case "inoutback":
                    {
                        k = k * 2;
                        s = s*1.525f;

                        if (k > 1) {
                            k -= 2;
                            k = 0.5f * (k * k * ((s + 1) * k + s) + 2);
                        }
                        else {
                            k = k * 0.5f * (k * ((s + 1) * k - s));
                        }
                    }
                    break;
                }

                // Ids are resolved on every call, so each call reads the object's current canvas
                // position.
                if (!string.IsNullOrEmpty(from.id))
                    from = LocationFromId(from.id);

                if (!string.IsNullOrEmpty(to.id))
                    to = LocationFromId(to.id);

                // Scale is interpolated geometrically: from 1 to 4 at k = 0.5 gives 1 * 2^(2 *
                // 0.5) = 2.
                return new Location {
                    x = from.x + (to.x - from.x) * k,
                    y = from.y + (to.y - from.y) * k,
                    scale = from.scale * Mathf.Pow(2, (Mathf.Log(to.scale / from.scale, 2)) * k)
                };
            }

            public bool Compare(Location other, float eps = 0.001f)
            {
                // If either side uses an id, only the ids are compared, so an id location never
                // equals a coordinate location.
                if (id != null || other.id != null)
                    return string.Compare(id, other.id) == 0;

                return (Mathf.Abs(x - other.x) < eps && Mathf.Abs(y - other.y) < eps && Mathf.Abs(scale - other.scale) < eps);
            }

            /// <summary>
            /// Returns false for keys that Location does not own. Unparsable x or y become 0, an
            /// unparsable scale becomes 1, and an empty posID clears the id.
            /// </summary>
            public bool ParseKey(string key, string value)
            {
                switch (key)
                {
                case "x":
                    x = ModuleBase<T>.ParseFloat(value, 0);
                    break;
                case "y":
                    y = ModuleBase<T>.ParseFloat(value, 0);
                    break;
                case "scale":
                    scale = ModuleBase<T>.ParseFloat(value, 1);
                    break;
                case "posID":
                    id = string.IsNullOrEmpty(value) ? null : value;
                    break;
                default:
                    return false;
                }
                return true;
            }

            public void Apply(string objectName)
            {
                if (!string.IsNullOrEmpty(id))
                    CanvasManager.SetPos(objectName, id);
                else
                    CanvasManager.SetPos(objectName, GetPos(), scale);
            }
        }

        protected ModuleBase()
        {
        }

        public virtual void Start()
        {
            // The stored previous size is not set here, so the first Update still sees a change
            // from zero and calls OnResize again.
            OnResize(ScreenUtil.width, ScreenUtil.height);
            QuavoTo.V1.CommandThreadV1.RegisterResponder(this);
            SceneStateManager.RegisterModule(this);
        }

        /// <summary>
        /// Derived overrides need to call this base, or the destroyed object stays registered.
        /// </summary>
        public virtual void OnDestroy()
        {
            QuavoTo.V1.CommandThreadV1.UnregisterResponder(this);
            SceneStateManager.UnregisterModule(this);
        }

        /// <summary>
        /// OnResize runs only when ScreenUtil's size differs from the last size seen; OnUpdate runs
        /// on every call, after the resize check.
        /// </summary>
        private void Update()
        {
            int width = ScreenUtil.width;
            int height = ScreenUtil.height;

            if (m_prevWidth != width || m_prevHeight != height)
            {
                OnResize(width, height);
                m_prevWidth = width;
                m_prevHeight = height;
            }

            OnUpdate();
        }
            
        /// <summary>
        /// Only records the command into state, with no visible effect; returns true when the
        /// module recognises the command name.
        /// </summary>
        public abstract bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine);
        
        /// <summary>
        /// Deep copy made by serialising to JSON and back, so only what JsonHelper serialises
        /// survives; a null source returns default(TObj).
        /// </summary>
        protected static TObj Clone<TObj>(TObj source)
        {
            if (source == null)
                return default(TObj);

            string s = JsonHelper.ToJson(source);
            return JsonHelper.FromJson<TObj>(s);
        }

        /// <summary>
        /// Brings _applied to the same keys and order as _current, walking index i. A matching key
        /// calls onModify with the current and applied values. A key found later in _applied is
        /// moved up to i and modified. An unknown key calls onAdd and inserts a clone. Leftover
        /// entries, which drift to the tail, get onRemove. Example: current [A,C] against applied
        /// [A,B,C] gives modify A, moves C ahead of B and modifies it, removes B, then
        /// onReorder(A,C).
        /// </summary>
        protected static void CompareListStates<TObj>(
            ObjectList<TObj> _current,
            ObjectList<TObj> _applied,
            Action<string, TObj> onAdd,
            Action<string, TObj, TObj> onModify,
            Action<string, string> onReorder,
            Action<string> onRemove)
        {
            var reorderNeeded = false;
            var entryList = _current.list;
            var appliedList = _applied.list;
            
            for (int i = 0; i < entryList.Count; ++i)
            {
                if (i >= appliedList.Count)
                {
                    onAdd(entryList[i].Key, entryList[i].Value);
                    // A clone is stored so the applied copy does not share the current value.
                    appliedList.Add(new KeyValuePair<string, TObj>(entryList[i].Key, Clone(entryList[i].Value)));
                    continue;
                }
                
                if (entryList[i].Key == appliedList[i].Key)
                {
                    onModify(entryList[i].Key, entryList[i].Value, appliedList[i].Value);
                    continue;
                }
                else
                {
                    int j = -1;
                    // Only later positions are searched, because entries before i already match
                    // _current.
                    for (int k = i + 1; k < appliedList.Count; ++k)
                    {
                        if (appliedList[k].Key == entryList[i].Key)
                        {
                            j = k;
                            break;
                        }
                    }

                    if (j < 0)
                    {
                        onAdd(entryList[i].Key, entryList[i].Value);
                        appliedList.Insert(i, new KeyValuePair<string, TObj>(entryList[i].Key, Clone(entryList[i].Value)));
                    }
                    else
                    {
                        var obj = appliedList[j];
                        appliedList.RemoveAt(j);
                        appliedList.Insert(i, obj);
                        onModify(entryList[i].Key, entryList[i].Value, appliedList[i].Value);
                    }
                    
                    // Any mismatch causes onReorder to be issued for every adjacent pair, not just
                    // the moved entries.
                    reorderNeeded = true;
                }
            }

            // i stays fixed because RemoveAt shifts the next stale entry into position i.
            for (int i = entryList.Count; i < appliedList.Count;)
            {
                onRemove(appliedList[i].Key);
                appliedList.RemoveAt(i);
            }

            if (reorderNeeded)
            {
                for (int i = 1; i < entryList.Count; ++i)
                    onReorder(entryList[i - 1].Key, entryList[i].Key);
            }
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse under any system locale; null or bad text
        /// returns def.
        /// </summary>
        protected static float ParseFloat(string s, float def)
        {
            float result;
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            return def;
        }

        /// <summary>
        /// Unlike ParseFloat, this uses the current culture.
        /// </summary>
        protected static int ParseInt(string s, int def)
        {
            int result;
            if (int.TryParse(s, out result))
                return result;
            return def;
        }

        /// <summary>
        /// Accepts "true" or "false" in any letter case; anything else returns def.
        /// </summary>
        protected static bool ParseBool(string s, bool def)
        {
            bool result;
            if (bool.TryParse(s, out result))
                return result;
            return def;
        }

        /// <summary>
        /// Splits an argument with a colon after its first character at the first colon, trimming
        /// whitespace, a name's trailing quotes and a value's leading quotes, so "title: Hello"
        /// maps title to Hello. Other arguments take defaultNames in order, and extra ones are
        /// dropped. A later value for a name overwrites an earlier one.
        /// </summary>
        protected Dictionary<string, string> NamedArgs(List<string> args, int offset, params string[] defaultNames)
        {
            Dictionary<string, string> retval = new Dictionary<string, string>();
            int unnamedIdx = 0;
            for (int i = offset; i < args.Count; ++i)
            {
                int q = args[i].IndexOf(':');
                if (q > 0)
                {
                    string l = args[i].Substring(0, q).TrimEnd().TrimEnd('"');
                    string r = args[i].Substring(q + 1).TrimStart().TrimStart('"');
                    retval[l] = r;
                }
                else if (unnamedIdx < defaultNames.Length)
                {
                    retval[defaultNames[unnamedIdx++]] = args[i];
                }
            }
            return retval;
        }

        public virtual void OnResize(int width, int height)
        {
        }
        
        public virtual void OnUpdate()
        {           
        }
        
        public virtual int GetOrder()
        {
            return 0;
        }

        public virtual void Force(bool playing)
        {
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Overrides return false while the module is waiting, as UIModule does while a popup is
        /// open.
        /// </summary>
        public virtual bool IsReady()
        {
            return true;
        }

        public virtual void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
        {
        }

        public virtual void StateFromJSON(string json, SceneStateManager.State state)
        {
        }

        /// <summary>
        /// Last size handled by Update; both fields start at 0.
        /// </summary>
        private int m_prevWidth;
        private int m_prevHeight;
    }
}
