// Stand-in for UnityEngine.UI layout components (LayoutElement, layout groups, LayoutRebuilder): each frame a layout group places its active children
// (those not ignoring layout) side by side, in a column or in grid cells, by its child alignment, at their own sizes (a grid's at its cell size).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleWidth = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        /// <summary>How far along the free room the children sit: 0 left or bottom, 1 right or top.</summary>
        protected Vector2 Alignment => new Vector2((int)m_ChildAlignment % 3 * 0.5f, 1f - (int)m_ChildAlignment / 3 * 0.5f);

        void LateUpdate()
        {
            var children = new List<RectTransform>();
            foreach (Transform child in transform)
                if (child is RectTransform rect && child.gameObject.activeSelf && !(child.GetComponent<LayoutElement>() is LayoutElement e && e.ignoreLayout))
                    children.Add(rect);
            if (children.Count > 0) Arrange(((RectTransform)transform).rect, children);
        }

        protected abstract void Arrange(Rect area, List<RectTransform> children);

        /// <summary>Puts the child's rect centre at the point of the group's local space.</summary>
        protected static void Place(RectTransform child, Vector2 centre)
        {
            var size = child.rect.size;
            var p = centre - Vector2.Scale(new Vector2(0.5f, 0.5f) - child.pivot, size);
            child.localPosition = new Vector3(p.x, p.y, child.localPosition.z);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected bool m_ChildControlWidth = true;

        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void Arrange(Rect area, List<RectTransform> children)
        {
            float total = 0f;
            foreach (var child in children) total += child.rect.width;
            float x = area.xMin + (area.width - total) * Alignment.x;
            foreach (var child in children)
            {
                var size = child.rect.size;
                Place(child, new Vector2(x + size.x / 2f, area.yMin + (area.height - size.y) * Alignment.y + size.y / 2f));
                x += size.x;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void Arrange(Rect area, List<RectTransform> children)
        {
            float total = 0f;
            foreach (var child in children) total += child.rect.height;
            float y = area.yMax - (area.height - total) * (1f - Alignment.y);
            foreach (var child in children)
            {
                var size = child.rect.size;
                Place(child, new Vector2(area.xMin + (area.width - size.x) * Alignment.x + size.x / 2f, y - size.y / 2f));
                y -= size.y;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }

        /// <summary>Cells left to right, then the next row down, as many to a row as the group's width holds.</summary>
        protected override void Arrange(Rect area, List<RectTransform> children)
        {
            int columns = Mathf.Max(1, Mathf.Min(children.Count, Mathf.FloorToInt(area.width / m_CellSize.x)));
            int rows = (children.Count + columns - 1) / columns;
            var start = new Vector2(area.xMin + (area.width - columns * m_CellSize.x) * Alignment.x,
                area.yMax - (area.height - rows * m_CellSize.y) * (1f - Alignment.y));
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_CellSize.x);
                children[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_CellSize.y);
                Place(children[i], start + new Vector2((i % columns + 0.5f) * m_CellSize.x, -(i / columns + 0.5f) * m_CellSize.y));
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout is computed outside the engine, so there is nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
