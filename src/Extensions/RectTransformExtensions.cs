/*
 * Anchors a RectTransform to one point in its parent's normalized space, then zeroes the offset so
 * it sits exactly there, and returns it for chaining.
 */
using UnityEngine;

namespace Extensions
{
    public static class RectTransformExtensions
    {
        public static RectTransform NormalizedPosition(this RectTransform rectTransform, float x, float y)
        {
            rectTransform.anchorMax = new Vector2(x, y);
            rectTransform.anchorMin = new Vector2(x, y);
            rectTransform.anchoredPosition = Vector3.zero;
            return rectTransform;
        }
    }
}
