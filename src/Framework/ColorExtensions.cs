using UnityEngine;

namespace Framework
{
    public static class ColorExtensions
    {
        public static Color WithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);

        /// <summary>
        /// RRGGBB in upper-case hex, without '#' or alpha, for rich-text colour tags.
        /// </summary>
        public static string ToHex(this Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }

        /// <summary>
        /// The colour packed into an int as 0xRRGGBBAA.
        /// </summary>
        public static int ToInt(this Color color)
        {
            Color32 c = color;
            return (c.r << 24) | (c.g << 16) | (c.b << 8) | c.a;
        }
    }
}
