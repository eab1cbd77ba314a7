/*
 * Extension methods for finding and managing child transforms, caching or adding components,
 * reading toggle groups, iterating collections and doing small string and number formatting. None
 * of them keep state. Child searches the whole subtree breadth first, while Find<T> wraps
 * Transform.Find and so only sees direct children or an explicit path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /**
     * Extension helpers used all over the project.
     * In namespace QuavoTo so that files which import only QuavoTo (or live in it) see them,
     * and files which also import QuavoTo.Extension see them just once.
     **/
    public static class Extensions
    {
        #region Transform

        // Child by name anywhere below (breadth first: the shallowest match wins), null when there is none
        public static Transform Child(this Transform parent, string name)
        {
            // A null parent gives null instead of throwing, which also lets Child<T> return null
            // for a null parent.
            if (parent == null)
            {
                return null;
            }
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // All children of one level are checked before any grandchild: if root has
                // children A then X, and A also has a child X, the root's own X is returned even
                // though A comes first.
                for (int i = 0; i < current.childCount; i++)
                {
                    var child = current.GetChild(i);
                    if (child.name == name)
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        public static T Child<T>(this Transform parent, string name) where T : Component
        {
            var child = parent.Child(name);
            return child != null ? child.GetComponent<T>() : null;
        }

        // Component of a direct child (or a path, as Transform.Find), null when there is none
        public static T Find<T>(this Transform parent, string name) where T : Component
        {
            var child = parent.Find(name);
            return child != null ? child.GetComponent<T>() : null;
        }

        // Destroys every child; they leave the hierarchy at once, so lookups made in the same frame don't find them
        public static void DestroyChildren(this Transform parent)
        {
            // The children are copied first because reparenting each one changes childCount and
            // the indices of the rest during the loop.
            var children = new List<Transform>();
            for (int i = 0; i < parent.childCount; i++)
            {
                children.Add(parent.GetChild(i));
            }
            foreach (var child in children)
            {
                child.SetParent(null, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void AddChild(this Transform parent, GameObject child)
        {
            // With worldPositionStays false the child keeps its local position, rotation and
            // scale, so a UI prefab keeps its layout under the new parent.
            child.transform.SetParent(parent, false);
        }

        public static T AddChildGameObjectComponent<T>(this Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        #endregion

        #region GameObject

        public static T GetComponentCache<T>(this GameObject go, ref T cache) where T : Component
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so a
            // destroyed cached component is looked up again instead of being returned.
            if (cache == null)
            {
                cache = go.GetComponent<T>();
            }
            return cache;
        }

        public static T GetComponentCreateIfMissing<T>(this GameObject go) where T : Component
        {
            var component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }

        #endregion

        #region UI

        // Toggles below the group that belong to it (or to no group)
        public static IEnumerable<Toggle> GetToggles(this ToggleGroup group)
        {
            // Inactive toggles are included because of the true argument. A toggle that belongs to
            // another group is dropped, while an ungrouped toggle anywhere below is kept. ToList
            // takes a snapshot of the result.
            return group.GetComponentsInChildren<Toggle>(true).Where(t => t.group == group || t.group == null).ToList();
        }

        public static Graphic GetBackground(this Toggle toggle)
        {
            return toggle.targetGraphic;
        }

        public static Graphic GetCheckMark(this Toggle toggle)
        {
            return toggle.graphic;
        }

        public static void SetText(this Text label, string text)
        {
            if (label == null)
            {
                return;
            }
            label.text = text;
        }

        #endregion

        #region Collections

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The source is copied with ToList before the loop, so the action may add to or remove
            // from the underlying collection without breaking the enumeration.
            foreach (var item in source.ToList())
            {
                action(item);
            }
        }

        public static void ForEachWithIndex<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int index = 0;
            foreach (var item in source.ToList())
            {
                action(item, index++);
            }
        }

        #endregion

        #region string / number

        public static string Left(this string str, int length)
        {
            if (str == null)
            {
                return null;
            }
            // "abcdef".Left(3) is "abc" and "ab".Left(3) is "ab"; a negative length skips the
            // first branch, and Math.Max turns it into Substring(0, 0), an empty string.
            return str.Length <= length ? str : str.Substring(0, Math.Max(0, length));
        }

        public static string FirstCharToUpper(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            // The invariant culture makes the result the same on every device locale, e.g. "drama"
            // becomes "Drama"; the rest of the string is left as it is.
            return char.ToUpper(str[0], CultureInfo.InvariantCulture) + str.Substring(1);
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        // 1234567 => "1,234,567"
        public static string NumFormat(this int num)
        {
            // The invariant culture always uses a comma separator whatever the device locale; a
            // negative number keeps its sign, e.g. -1234 gives "-1,234".
            return num.ToString("#,0", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
