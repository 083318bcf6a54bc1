using System.Collections.Generic;
using UnityEngine;

namespace Utils.TransformExtensions
{
    public static class TransformDeepChildExtension
    {
        /// <summary>
        /// The first descendant with the given name, searched level by level (nearest first);
        /// null when there is none. The transform itself is not checked.
        /// </summary>
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            var queue = new Queue<Transform>();
            foreach (Transform child in parent)
            {
                queue.Enqueue(child);
            }
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.name == name)
                {
                    return current;
                }
                foreach (Transform child in current)
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
