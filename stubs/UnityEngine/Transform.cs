// Stand-in for the Unity engine: transforms, UI rectangles, cameras and canvases. Positions have no
// rotation; a camera looks along its forward vector; the root canvas is the screen.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward = Vector3.forward;

        public Transform parent => m_parent;

        // A UI rectangle's position is its pivot's point on the screen.
        public Vector3 position
        {
            get => this is RectTransform rect ? rect.ScreenPivot : m_parent ? m_parent.position + localPosition : localPosition;
            set => localPosition = m_parent ? value - m_parent.position : value;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays) position = world;
            if (was != gameObject.activeInHierarchy) Engine.Activate(gameObject, !was);
        }

        /// <summary>A child by name, or by a path of names joined with '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if (!(t = t.m_children.FirstOrDefault(c => c.name == part))) return null;
            return t;
        }

        public void SetAsLastSibling()
        {
            if (!m_parent) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }

        /// <summary>The rectangle around the pivot, from the parent's rect, the anchors and sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = m_parent is RectTransform p
                    ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) + sizeDelta
                    : new Vector2(Screen.width, Screen.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // Where the pivot sits on the screen: the root sits on the whole screen.
        internal Vector2 ScreenPivot
        {
            get
            {
                if (!(m_parent is RectTransform p)) return Vector2.Scale(new Vector2(Screen.width, Screen.height), pivot);
                Rect parentRect = p.rect;
                Vector2 low = parentRect.min + Vector2.Scale(parentRect.size, anchorMin);
                Vector2 high = parentRect.min + Vector2.Scale(parentRect.size, anchorMax);
                return p.ScreenPivot + low + Vector2.Scale(high - low, pivot) + anchoredPosition;
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// In both methods the cam argument is ignored, and points are measured in screen pixels
        /// from the pivot, as for an overlay canvas. Unity uses the camera for canvases rendered
        /// through one.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.rect.Contains(screenPoint - rect.ScreenPivot);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - rect.ScreenPivot;
            return true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain writable fields here. In Unity, Screen.width and Screen.height are
        /// read-only properties giving the window's size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public bool overrideSorting;
        public int sortingOrder;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.m_parent; t; t = t.m_parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c) root = c;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// This stub takes the first enabled camera on an active object, whatever its tag. Unity's
        /// Camera.main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.s_objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

        /// <summary>A pinhole projection along the camera's forward; z is the depth, at or below 0 behind it.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 ahead = transform.forward.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, ahead).normalized;
            Vector3 up = Vector3.Cross(ahead, right);
            Vector3 d = world - transform.position;
            float z = Vector3.Dot(d, ahead);
            float focal = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float depth = Mathf.Abs(z) < 1e-4f ? 1e-4f : z;
            return new Vector3(Screen.width / 2f + focal * Vector3.Dot(d, right) / depth,
                Screen.height / 2f + focal * Vector3.Dot(d, up) / depth, z);
        }
    }

    public sealed class Sprite : Object
    {
        // A blank placeholder for the game's art: a name and nothing to draw.
        public Sprite(string name) => this.name = name;
    }
}
