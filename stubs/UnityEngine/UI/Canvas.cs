// Part of the stand-in for the Unity engine: RectTransform (anchors and sizes, simple layout math), RectTransformUtility, Canvas, CanvasGroup, CanvasRenderer.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // localPosition (the pivot's place in the parent) stays the stored value; anchoredPosition is read and written through it.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect()
        {
            if (parent is RectTransform p) return p.rect;
            return new Rect(0, 0, 0, 0);
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = GetComponent<Canvas>();
                // Any root Canvas takes the screen size divided by the scale factor, whatever its
                // renderMode, while in Unity a WorldSpace canvas keeps the size set by its own
                // RectTransform.
                if (canvas != null && !(parent is RectTransform))
                {
                    var scaler = GetComponent<CanvasScaler>();
                    float f = scaler != null ? scaler.ScaleFactor() : 1f;
                    size = new Vector2(Screen.width / f, Screen.height / f);
                }
                else
                {
                    var pr = ParentRect();
                    size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * pr.width, sizeDelta.y + (anchorMax.y - anchorMin.y) * pr.height);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            return new Vector2(pr.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * pr.width,
                               pr.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * pr.height);
        }

        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference(); return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        // Without a camera the point is taken in the root canvas's space (screen centre = origin, divided by its scale factor).
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 world;
            // With a camera the point is taken at depth zero and true is returned, while Unity
            // casts a ray from the camera onto the rectangle's plane and returns false when it
            // misses.
            if (cam != null) world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            else
            {
                Transform root = rect;
                while (root.parent != null) root = root.parent;
                var scaler = root.GetComponent<CanvasScaler>();
                float f = scaler != null ? scaler.ScaleFactor() : 1f;
                world = root.TransformPoint(new Vector3((screenPoint.x - Screen.width / 2f) / f, (screenPoint.y - Screen.height / 2f) / f, 0f));
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }

    public class Canvas : Behaviour
    {
        public Canvas() { if (gameObject != null && !(gameObject.transform is RectTransform)) gameObject.AddComponent<RectTransform>(); }
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        /// <summary>
        /// Empty here, while Unity rebuilds pending canvas layouts and graphics.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public class CanvasRenderer : Component { }
}
