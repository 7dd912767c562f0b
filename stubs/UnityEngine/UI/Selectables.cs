// Stand-in for UnityEngine.UI Selectable, Button, Toggle, Slider, Dropdown, ScrollRect: values and events; only ScrollRect reads input.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        // Usable when interactable and no enabled CanvasGroup on it or above (up to one ignoring its parents) forbids it.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent) {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) {
                    if (g.enabled && !g.interactable) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
            return true;
        }

        protected T Own<T>(T e) where T : UnityEventBase { e.owner = this; return e; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => Own(m_OnClick); set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        ToggleEvent m_OnValueChanged = new ToggleEvent();
        public ToggleEvent onValueChanged { get => Own(m_OnValueChanged); set => m_OnValueChanged = value; }
        bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => Own(m_OnValueChanged); set => m_OnValueChanged = value; }
        float m_MinValue, m_MaxValue = 1, m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData { public string text; public OptionData() { } public OptionData(string text) { this.text = text; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        DropdownEvent m_OnValueChanged = new DropdownEvent();
        public DropdownEvent onValueChanged { get => Own(m_OnValueChanged); set => m_OnValueChanged = value; }
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        int m_Value;

        // Clamped to the options when there are any; the caption shows the chosen option.
        public int value
        {
            get => m_Value;
            set {
                // Unity's Dropdown, while playing, ignores a value equal to the current one before
                // clamping, and any value when there are no options; here clamping comes first,
                // and with no options the value is stored unclamped and still raises
                // onValueChanged.
                if (options.Count > 0) value = Mathf.Clamp(value, 0, options.Count - 1);
                if (value == m_Value) return;
                m_Value = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null && m_Value < options.Count) captionText.text = options[m_Value].text;
        }

        void Start() { RefreshShownValue(); }
    }

    // Follows a held pointer's movement along its axes; no inertia.
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public Vector2 velocity;
        public bool horizontal = true, vertical = true;
        Vector3 last; bool held;

        void Update()
        {
            // Unity's ScrollRect moves on drag events from the EventSystem; this stub polls the
            // left mouse button itself each frame.
            bool down = Input.GetMouseButton(0);
            velocity = new Vector2(0, 0);
            if (down && held && content != null)
            {
                var d = Input.mousePosition - last;
                var p = content.anchoredPosition;
                velocity = new Vector2(horizontal ? d.x : 0, vertical ? d.y : 0) * (1 / Time.deltaTime);
                content.anchoredPosition = p + velocity * Time.deltaTime;
            }
            held = down; last = Input.mousePosition;
        }
    }
}
