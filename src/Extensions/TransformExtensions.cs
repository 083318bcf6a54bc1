/*
 * Turns every direct child of a transform on or off (on by default) and returns the transform so
 * calls can be chained.
 */
using UnityEngine;

namespace Extensions
{
    public static class TransformExtensions
    {
        public static Transform SetChildrenActive(this Transform transform, bool value = true)
        {
            foreach (Transform child in transform)
                child.gameObject.SetActive(value);
            return transform;
        }
    }
}
