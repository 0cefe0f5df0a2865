// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and TextMeshPro (TMPro):
// what the plug-in and the stand-in game set and read; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> m_calls = new List<Delegate>();

        // Instantiate's copy keeps the listeners of the original.
        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.m_calls = new List<Delegate>(m_calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void Invoke() { foreach (UnityAction call in m_calls.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in m_calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        // The topmost active raycast target under the point, by canvas sorting order, then by
        // hierarchy order; the Selectable above it gets the click.
        internal static void Click(Vector2 point)
        {
            var hits = new List<(int order, Graphic graphic)>();
            void Walk(Transform t, int order)
            {
                if (!t.gameObject.activeInHierarchy) return;
                if (t.GetComponent<Canvas>() is Canvas c && c && c.overrideSorting) order = c.sortingOrder;
                foreach (Graphic g in t.gameObject.m_components.OfType<Graphic>())
                    if (g.enabled && g.raycastTarget && g.rectTransform && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, point, null))
                        hits.Add((order, g));
                foreach (Transform child in t.m_children) Walk(child, order);
            }
            foreach (GameObject root in Engine.s_objects.Where(o => !o.transform.m_parent).ToList()) Walk(root.transform, 0);
            Selectable target = hits.Select((hit, index) => (hit, index)).OrderBy(h => h.hit.order).ThenBy(h => h.index)
                .Select(h => h.hit.graphic.GetComponentInParent<Selectable>()).LastOrDefault();
            if (!(target is TMPro.TMP_InputField) && TMPro.TMP_InputField.s_focused) TMPro.TMP_InputField.s_focused.DeactivateInputField();
            if (target && target.interactable) target.OnClick();
        }
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public sealed class GraphicRaycaster : Behaviour { }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition = Transition.ColorTint;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable = true;

        internal virtual void OnClick() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void OnClick() => onClick.Invoke();
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Left, Center, Right }

    public sealed class TMP_FontAsset : Object
    {
        public TMP_FontAsset(string name) => this.name = name;
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 24f;
        public float fontSizeMin;
        public float fontSizeMax;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment;
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>
    /// A text field: setting text raises onValueChanged (typing), SetTextWithoutNotify doesn't; one
    /// field has the focus at a time, and Escape leaves it.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        internal static TMP_InputField s_focused;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public bool restoreOriginalTextOnEscape = true;
        public Graphic placeholder;
        public TMP_Text textComponent;
        public RectTransform textViewport;
        public float pointSize = 24f;

        private string m_text = "";
        private string m_original = "";

        public bool isFocused => s_focused == this && this;

        public string text
        {
            get => m_text;
            set
            {
                if (value == m_text) return;
                SetTextWithoutNotify(value);
                onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string value)
        {
            m_text = value ?? "";
            if (textComponent) textComponent.text = m_text;
            if (placeholder) placeholder.enabled = m_text.Length == 0;
        }

        /// <summary>
        /// Here focus moves at once and onSelect fires inside this call, so isFocused is true right
        /// after it returns. TextMeshPro's ActivateInputField only marks the field, which becomes
        /// focused on its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (isFocused) return;
            if (s_focused) s_focused.DeactivateInputField();
            s_focused = this;
            m_original = m_text;
            onSelect.Invoke(m_text);
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            s_focused = null;
            onEndEdit.Invoke(m_text);
            onDeselect.Invoke(m_text);
        }

        internal override void OnClick() => ActivateInputField();

        private void Update()
        {
            if (!isFocused || !Input.GetKeyDown(KeyCode.Escape)) return;
            if (restoreOriginalTextOnEscape) text = m_original;
            DeactivateInputField();
        }

        private void OnDisable() => DeactivateInputField();
    }
}
