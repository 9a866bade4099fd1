// Stand-in for Unity's layout components (layout groups, CanvasScaler) and RectOffset: they hold their settings; a row or column group
// lays its children out, a grid computes nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    // lays its active children out in a row or column from its upper left corner, each at its own size, at the end of the frame
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        protected abstract bool vertical { get; }

        void LateUpdate()
        {
            float along = vertical ? padding.top : padding.left;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform r)) continue;
                Vector2 size = r.rect.size;
                r.anchoredPosition = vertical ? new Vector2(padding.left + size.x * r.pivot.x, -(along + size.y * (1 - r.pivot.y)))
                    : new Vector2(along + size.x * r.pivot.x, -(padding.top + size.y * (1 - r.pivot.y)));
                along += (vertical ? size.y : size.x) + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool vertical { get { return false; } } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool vertical { get { return true; } } }

    public class GridLayoutGroup : LayoutGroup
    {
        Vector2 m_CellSize = new Vector2(100f, 100f), m_Spacing;
        int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = value; } }
    }

    public class CanvasScaler : UIBehaviour
    {
        float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }
}
