// Part of the stand-in for the Unity engine: the host's UI input (press, tap, type, drag, set a control) and the on-screen text listing, for the player and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        // Active objects (not those Destroy'd, gone before the next drawing), top-most first: newest root first, and within a root the last drawn (later sibling, deeper) first.
        static IEnumerable<GameObject> TopMostFirst()
        {
            var roots = RootObjects();
            for (int r = roots.Count - 1; r >= 0; r--)
            {
                var list = new List<GameObject>();
                Collect(roots[r], list);
                for (int i = list.Count - 1; i >= 0; i--) yield return list[i];
            }
        }
        static void Collect(GameObject go, List<GameObject> list)
        {
            if (go == null || !go.activeInHierarchy || Engine.PendingDestroy(go)) return;
            list.Add(go);
            foreach (Transform c in go.transform) Collect(c.gameObject, list);
        }

        // "Name" matches the object's name; "Parent/Name" matches the end of its path.
        static bool Named(GameObject go, string name)
        {
            var parts = name.Split('/');
            var t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }

        // Clicks reach an object unless an enclosing CanvasGroup stops raycasts.
        static bool Reachable(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.blocksRaycasts) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }

        static T FindControl<T>(string name) where T : Selectable
        {
            foreach (var go in TopMostFirst())
            {
                if (!Named(go, name)) continue;
                var c = go.GetComponent<T>();
                if (c != null && c.IsActive() && c.IsInteractable() && Reachable(go)) return c;
            }
            return null;
        }

        static PointerEventData Pointer(GameObject go, Vector2? pos = null)
            => new PointerEventData { position = pos ?? (Vector2)Input.mousePosition, pressPosition = pos ?? (Vector2)Input.mousePosition, pointerPress = go };

        static void SendClick(GameObject go, Vector2? pos = null)
        {
            var data = Pointer(go, pos);
            foreach (var h in Comps<IPointerClickHandler>(go)) if (!(h is Behaviour b) || b.isActiveAndEnabled) h.OnPointerClick(data);
        }

        static T[] Comps<T>(GameObject go) => go.components.OfType<T>().ToArray();

        // Clicks the top-most active, interactable Button or Toggle of that name (else any object of that name taking pointer clicks,
        // else the Button or Toggle whose label, a text line ScreenText shows under it, is that text):
        // every IPointerClickHandler on it gets OnPointerClick (Button: onClick; Toggle: isOn flips, a grouped one stays on; EventTrigger: PointerClick entries).
        public static bool Press(string name)
        {
            bool Clickable(GameObject g) => Reachable(g) && Comps<Selectable>(g).Any(s => (s is Button || s is Toggle) && s.IsActive() && s.IsInteractable());
            var go = TopMostFirst().FirstOrDefault(g => Named(g, name) && Clickable(g))
                  ?? TopMostFirst().FirstOrDefault(g => Named(g, name) && Reachable(g) && Comps<Selectable>(g).Length == 0 && Comps<IPointerClickHandler>(g).Length > 0)
                  ?? TopMostFirst().FirstOrDefault(g => Clickable(g) && Labelled(g, name));
            if (go == null) return false;
            SendClick(go);
            return true;
        }

        // An active Text in the control whose nearest enclosing Button or Toggle is that control, showing that text.
        static bool Labelled(GameObject control, string label)
            => control.GetComponentsInChildren<Text>().Any(t => t.enabled && OneLine(t.text) == label && Owner(t.transform) == control);
        static GameObject Owner(Transform t)
        {
            for (; t != null; t = t.parent)
                if (Comps<Selectable>(t.gameObject).Any(s => s is Button || s is Toggle)) return t.gameObject;
            return null;
        }

        // Mouse button 0 down for one frame at pos (screen centre by default); with a name, that object also gets OnPointerClick.
        public static bool Tap(Vector2? pos = null, string name = null)
        {
            var p = pos ?? new Vector2(Screen.width / 2f, Screen.height / 2f);
            Click(p);
            if (name == null) return true;
            var go = Find(name);
            if (go == null || !Reachable(go)) return false;
            SendClick(go, p);
            return true;
        }

        // A swipe on the named object: OnBeginDrag, OnDrag with the whole delta, OnEndDrag.
        public static bool Drag(string name, Vector2 delta)
        {
            var go = TopMostFirst().FirstOrDefault(g => Named(g, name) && Reachable(g) && Comps<IDragHandler>(g).Length > 0);
            if (go == null) return false;
            var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
            foreach (var h in Comps<IBeginDragHandler>(go)) h.OnBeginDrag(new PointerEventData { position = start, pressPosition = start, pointerPress = go });
            foreach (var h in Comps<IDragHandler>(go)) h.OnDrag(new PointerEventData { position = start + delta, pressPosition = start, delta = delta, pointerPress = go });
            foreach (var h in Comps<IEndDragHandler>(go)) h.OnEndDrag(new PointerEventData { position = start + delta, pressPosition = start, pointerPress = go });
            return true;
        }

        // Sets the text of the top-most active, interactable InputField of that name (onValueChanged, then onEndEdit).
        public static bool Type(string name, string text)
        {
            var f = FindControl<InputField>(name);
            if (f == null) return false;
            f.text = text;
            f.onEndEdit.Invoke(f.text);
            return true;
        }

        public static bool SetSlider(string name, float v) { var s = FindControl<Slider>(name); if (s == null) return false; s.value = v; return true; }
        public static bool SetToggle(string name, bool on) { var t = FindControl<Toggle>(name); if (t == null) return false; t.isOn = on; return true; }
        public static bool SetDropdown(string name, int index) { var d = FindControl<Dropdown>(name); if (d == null) return false; d.value = index; return true; }

        // The top-most active GameObject of that name (or path end), or null.
        public static GameObject Find(string name) => TopMostFirst().FirstOrDefault(g => Named(g, name));

        // What is on screen, one line per object, indented under the listed object it sits in: each active root (newest first); in it the
        // layers and the UIs in them last-drawn first (top-most modal first), each UI in hierarchy order; skipping parts under a fully
        // transparent CanvasGroup. Text lines show their text; controls show name and value.
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            var roots = RootObjects();
            for (int r = roots.Count - 1; r >= 0; r--)
            {
                if (!roots[r].activeInHierarchy) continue;
                var lines = new List<string>();
                Describe(roots[r], 0, 0, lines);
                if (lines.Count == 0) continue;
                sb.Append("== ").Append(roots[r].name).Append(" ==\n");
                foreach (var l in lines) sb.Append(l).Append('\n');
            }
            return sb.ToString();
        }

        static void Describe(GameObject go, int depth, int level, List<string> lines)
        {
            if (!go.activeInHierarchy || Engine.PendingDestroy(go)) return;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0f) return;
            string pad = new string(' ', depth * 2), n = go.name;
            int before = lines.Count;
            foreach (var c in Comps<Component>(go))
            {
                if (c is Behaviour b && !b.enabled) continue;
                switch (c)
                {
                    case Button btn: lines.Add(pad + "[Button] " + n + (btn.IsInteractable() ? "" : " (disabled)")); break;
                    case Toggle t: lines.Add(pad + "[Toggle] " + n + ": " + (t.isOn ? "on" : "off") + (t.IsInteractable() ? "" : " (disabled)")); break;
                    case InputField f: lines.Add(pad + "[Input] " + n + ": " + OneLine(f.text) + (f.IsInteractable() ? "" : " (disabled)")); break;
                    case Slider s: lines.Add(pad + "[Slider] " + n + ": " + s.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)); break;
                    case Dropdown d: lines.Add(pad + "[Dropdown] " + n + ": " + (d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "")); break;
                    case Text t when !string.IsNullOrEmpty(t.text) && !PartOfControl(t): lines.Add(pad + OneLine(t.text)); break;
                    case TextMesh tm when !string.IsNullOrEmpty(tm.text): lines.Add(pad + OneLine(tm.text)); break;
                }
            }
            if (lines.Count > before) depth++;
            var children = go.transform.Cast<Transform>().ToList();
            if (level < 2) children.Reverse();
            foreach (var ch in children) Describe(ch.gameObject, depth, level + 1, lines);
        }

        // An InputField's text and placeholder and a Dropdown's caption are shown by the control's own line.
        static bool PartOfControl(Text t)
        {
            for (var p = t.transform; p != null; p = p.parent)
            {
                var f = p.GetComponent<InputField>();
                if (f != null && (f.textComponent == t || f.placeholder == t)) return true;
                var d = p.GetComponent<Dropdown>();
                if (d != null && d.captionText == t) return true;
            }
            return false;
        }

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", " / ");
    }
}
