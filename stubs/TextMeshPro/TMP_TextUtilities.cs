// Stand-in for TextMeshPro's TMP_TextUtilities: link hit tests need laid-out glyphs, which nothing produces here, so no link is ever under a point.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
