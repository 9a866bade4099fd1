// Stand-in for Unity's UI ScrollRect: dragging moves the content (kept inside the view unless unrestricted) and raises onValueChanged,
// as does content that the code moves.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        RectTransform m_Content, m_Viewport;
        bool m_Horizontal = true, m_Vertical = true;
        MovementType m_MovementType = MovementType.Elastic;
        Scrollbar m_HorizontalScrollbar;
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        // unwired, the content is the usual "Viewport/Content" child
        public RectTransform content
        {
            get { if (m_Content == null) m_Content = transform.Find("Viewport/Content") as RectTransform; return m_Content; }
            set { m_Content = value; }
        }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // content at rest (anchoredPosition 0) shows its top left; x runs 0..1 to the right end, y 1..0 down to the bottom
        public Vector2 normalizedPosition
        {
            get
            {
                Vector2 hidden = Hidden(), pos = content != null ? content.anchoredPosition : Vector2.zero;
                return new Vector2(hidden.x > 0f ? -pos.x / hidden.x : 0f, hidden.y > 0f ? 1f - pos.y / hidden.y : 1f);
            }
            set
            {
                if (content == null) return;
                Vector2 hidden = Hidden();
                Move(new Vector2(-value.x * hidden.x, (1f - value.y) * hidden.y));
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            Vector2 d = eventData.delta;
            Vector2 pos = content.anchoredPosition + new Vector2(m_Horizontal ? d.x : 0f, m_Vertical ? d.y : 0f);
            Move(m_MovementType == MovementType.Clamped ? Clamp(pos) : pos);
        }

        // elastic content springs back inside the view (at once)
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (IsActive() && content != null && m_MovementType == MovementType.Elastic) Move(Clamp(content.anchoredPosition));
        }

        // no inertia is simulated, so there is no movement to stop
        public void StopMovement() { }

        void Move(Vector2 pos)
        {
            if (pos == content.anchoredPosition) return;
            content.anchoredPosition = pos;
            m_Seen = pos;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // as in Unity, content that the code moves also raises onValueChanged, at the end of the frame
        Vector2? m_Seen;
        void LateUpdate()
        {
            if (content == null) return;
            Vector2 pos = content.anchoredPosition;
            bool moved = m_Seen.HasValue && m_Seen.Value != pos;
            m_Seen = pos;
            if (moved) m_OnValueChanged.Invoke(normalizedPosition);
        }

        // how far the content reaches beyond the view
        Vector2 Hidden()
        {
            if (content == null) return Vector2.zero;
            Rect view = (m_Viewport != null ? m_Viewport : (RectTransform)transform).rect, c = content.rect;
            return new Vector2(Math.Max(0f, c.width - view.width), Math.Max(0f, c.height - view.height));
        }

        Vector2 Clamp(Vector2 pos)
        {
            Vector2 hidden = Hidden();
            return new Vector2(Math.Clamp(pos.x, -hidden.x, 0f), Math.Clamp(pos.y, 0f, hidden.y));
        }
    }
}
