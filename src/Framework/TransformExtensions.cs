/*
 * Extension methods on Transform that set or shift one axis of the world position, local position
 * or local scale while keeping the other axes, plus helpers for direct children and for finding a
 * descendant by name. DestroyChildren works from the array GetChildren returns, and FindInChildren
 * calls itself to walk the hierarchy.
 */
using UnityEngine;

namespace Framework
{
    public static class TransformExtensions
    {
        public static void SetX(this Transform transform, float x)
        {
            // Vector3 is a struct, so position hands back a copy; changing p alone would not move
            // the transform, which is why a new vector is assigned back.
            var p = transform.position;
            transform.position = new Vector3(x, p.y, p.z);
        }

        public static void SetY(this Transform transform, float y)
        {
            var p = transform.position;
            transform.position = new Vector3(p.x, y, p.z);
        }

        public static void AddY(this Transform transform, float y)
        {
            var p = transform.position;
            // A relative move, unlike SetY: a y of 2 with an added 3 gives 5.
            transform.position = new Vector3(p.x, p.y + y, p.z);
        }

        public static void SetLocalX(this Transform transform, float x)
        {
            var p = transform.localPosition;
            transform.localPosition = new Vector3(x, p.y, p.z);
        }

        public static void SetLocalY(this Transform transform, float y)
        {
            var p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, y, p.z);
        }

        public static void SetLocalZ(this Transform transform, float z)
        {
            var p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, p.y, z);
        }

        /// <summary>
        /// The same local scale on all three axes.
        /// </summary>
        public static void SetScale(this Transform transform, float scale)
        {
            transform.localScale = new Vector3(scale, scale, scale);
        }

        public static void SetScaleX(this Transform transform, float x)
        {
            var s = transform.localScale;
            transform.localScale = new Vector3(x, s.y, s.z);
        }

        public static void SetScaleY(this Transform transform, float y)
        {
            var s = transform.localScale;
            transform.localScale = new Vector3(s.x, y, s.z);
        }

        /// <summary>
        /// Destroys every child object (at the end of the frame, as Destroy does).
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            // Iterating a snapshot matters outside play mode, where SmartDestroy removes a child
            // at once; indexing live with GetChild(i) would then shift the later children down and
            // skip every second one.
            foreach (var child in transform.GetChildren())
            {
                child.gameObject.SmartDestroy();
            }
        }

        /// <summary>
        /// The direct children, in order, as an array that stays valid while they are moved or
        /// destroyed.
        /// </summary>
        public static Transform[] GetChildren(this Transform transform)
        {
            var children = new Transform[transform.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = transform.GetChild(i);
            }
            return children;
        }

        /// <summary>
        /// The first descendant with the given name, searched depth first; null when there is
        /// none.
        /// </summary>
        public static Transform FindInChildren(this Transform transform, string name)
        {
            // The transform itself is never matched, only its descendants.
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                // Recursing before trying the next sibling makes a match deep under an earlier
                // child win over a later direct child with the same name.
                var found = child.FindInChildren(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
