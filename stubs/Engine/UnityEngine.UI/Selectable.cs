// Stand-in for Unity's UI controls: Selectable, Button (onClick), Toggle and ToggleGroup (isOn, exclusivity), Slider and Scrollbar (value).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        /// <summary>
        /// Unity also counts a control as not interactable when a parent CanvasGroup is not
        /// interactable, but this stub reads only its own flag.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }

        // a press selects the control
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity skips this when there is no current EventSystem, but this stub does not check.
            if (IsActive() && IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button counts here, for Toggle too, where Unity answers only the left
            // button.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        ToggleGroup m_Group;

        public bool isOn { get { return m_IsOn; } set { Set(value); } }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (value == null) return;
                value.Register(this);
                if (m_IsOn && IsActive()) value.NotifyToggleOn(this);
            }
        }

        // in a group that does not allow switching off, the last toggle that is on stays on
        void Set(bool value)
        {
            bool old = m_IsOn;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            if (m_IsOn != old) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        List<Toggle> m_Toggles = new List<Toggle>();
        bool m_AllowSwitchOff;

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        internal void Register(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        internal void Unregister(Toggle toggle) { m_Toggles.Remove(toggle); }
        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t != null && t.isOn); }

        // turns the group's other toggles off
        public void NotifyToggleOn(Toggle toggle)
        {
            // Unity throws when the toggle is not in the group, but this stub does not check.
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != null && t != toggle) t.isOn = false;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        SliderEvent m_OnValueChanged = new SliderEvent();
        float m_MinValue, m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float v)
        {
            v = Math.Clamp(v, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }

        // the handle follows the finger: delta.x over the slider's width is the share of the range moved
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            float width = ((RectTransform)transform).rect.width;
            // Unity puts the handle at the pointer's position along the slider's direction, but
            // here only horizontal movement counts.
            if (width > 0f) value = m_Value + eventData.delta.x / width * (m_MaxValue - m_MinValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        ScrollEvent m_OnValueChanged = new ScrollEvent();
        float m_Value;

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Math.Clamp(value, 0f, 1f);
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }
}
