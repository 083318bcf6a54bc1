/*
 * Tags a highlight prefab with its shape, which HighlightPoolHandler uses as the key when picking
 * a pool.
 */
using UnityEngine;

namespace View.Handlers
{
    public class HighlightShapeComponent : MonoBehaviour
    {
        [System.Serializable]
        public enum HighlightShape
        {
            Square,
            Concave,
            Convex,
            Straight,
            Cross
        }

        public HighlightShape highlightShape;
    }
}
