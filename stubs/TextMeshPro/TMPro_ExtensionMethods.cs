// Stand-in for TextMeshPro's TMPro_ExtensionMethods: colour comparison at 8-bit channel precision.
using UnityEngine;

namespace TMPro
{
    public static class TMPro_ExtensionMethods
    {
        public static bool Compare(this Color a, Color b)
        {
            Color32 x = a, y = b;
            return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        }
    }
}
