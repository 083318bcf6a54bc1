// Stand-in for UnityEngine.UI.GraphicRaycaster: finds the raycast-target graphics of its canvas whose screen rectangle holds the pointer, frontmost first;
// a root screen-space canvas covers the screen, as the engine sizes it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => SortingOrder(canvas);

        /// <summary>A nested canvas without override sorting is drawn and hit in its parent canvas's order.</summary>
        static int SortingOrder(Canvas c)
        {
            var parent = c == null || c.overrideSorting || c.transform.parent == null ? null : c.transform.parent.GetComponentInParent<Canvas>();
            return parent != null ? SortingOrder(parent) : c != null ? c.sortingOrder : 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            LateUpdate();
        }

        /// <summary>A root overlay canvas is the screen: its rect is the screen's size, centred on it.</summary>
        void LateUpdate()
        {
            var c = canvas;
            if (c == null || c.renderMode != RenderMode.ScreenSpaceOverlay || transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null) return;
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(Screen.width, Screen.height) - Vector2.Scale(rect.anchorMax - rect.anchorMin, ParentSize(rect));
            rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, rect.position.z);
        }

        static Vector2 ParentSize(RectTransform rect) => rect.parent is RectTransform p ? p.rect.size : Vector2.zero;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            Camera cam = c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            var hits = new List<RaycastResult>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (g.GetComponentInParent<Canvas>() != c) continue; // a nested canvas answers for its own graphics
                if (!RaycastsAllowed(g.transform)) continue;
                g.rectTransform.GetWorldCorners(corners);
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                for (int k = 0; k < 4; k++)
                {
                    Vector2 p = cam != null ? (Vector2)cam.WorldToScreenPoint(corners[k]) : (Vector2)corners[k];
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
                if (max.x <= min.x || max.y <= min.y) continue; // scaled to nothing: hidden
                var pad = g.raycastPadding;
                min += new Vector2(pad.x, pad.y);
                max -= new Vector2(pad.z, pad.w);
                var pos = eventData.position;
                if (pos.x < min.x || pos.x > max.x || pos.y < min.y || pos.y > max.y) continue;
                hits.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = i, screenPosition = pos });
            }
            // Later graphics in the hierarchy are drawn over earlier ones.
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }

        static bool RaycastsAllowed(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }
}
