using UnityEngine;

namespace Framework
{
    public static class RectTransformExtensions
    {
        public static float GetLocalWidth(this RectTransform rect) => rect.rect.width;

        public static float GetLocalHeight(this RectTransform rect) => rect.rect.height;

        /// <summary>
        /// Sets the width along the anchors (sizeDelta when the anchors meet).
        /// </summary>
        public static void SetLocalWidth(this RectTransform rect, float width)
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public static void SetLocalHeight(this RectTransform rect, float height)
        {
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Distance of the left edge from the left anchor.
        /// </summary>
        public static void SetLeftMargin(this RectTransform rect, float margin)
        {
            rect.offsetMin = new Vector2(margin, rect.offsetMin.y);
        }

        /// <summary>
        /// Distance of the right edge from the right anchor.
        /// </summary>
        public static void SetRightMargin(this RectTransform rect, float margin)
        {
            rect.offsetMax = new Vector2(-margin, rect.offsetMax.y);
        }

        /// <summary>
        /// The rectangle on screen, in pixels, covered by the transform: its world corners taken
        /// to screen space through the canvas's camera (none for an overlay canvas).
        /// </summary>
        public static Rect GetScreenSpaceRect(this RectTransform rect, Canvas canvas)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
            Vector2 max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector2 point = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            return new Rect(min, max - min);
        }

        public static float GetScreenSpaceWidth(this RectTransform rect, Canvas canvas) => rect.GetScreenSpaceRect(canvas).width;

        public static float GetScreenSpaceHeight(this RectTransform rect, Canvas canvas) => rect.GetScreenSpaceRect(canvas).height;

        public static bool ContainsScreenSpacePoint(this RectTransform rect, Canvas canvas, Vector2 screenPoint)
        {
            return rect.GetScreenSpaceRect(canvas).Contains(screenPoint);
        }
    }
}
