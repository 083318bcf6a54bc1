using System.Globalization;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Rich-text tags for log and label text.
    /// </summary>
    public static class StringExtensions
    {
        public static string Bold(this string text) => $"<b>{text}</b>";

        public static string Red(this string text) => Colour(text, "red");

        public static string Green(this string text) => Colour(text, "green");

        public static string Cyan(this string text) => Colour(text, "cyan");

        public static string Yellow(this string text) => Colour(text, "yellow");

        public static string Magenta(this string text) => Colour(text, "magenta");

        /// <summary>
        /// Wraps the text in a colour tag of the given colour, as #RRGGBBAA.
        /// </summary>
        public static string Color(this string text, Color colour)
        {
            Color32 c = colour;
            return Colour(text, $"#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}");
        }

        /// <summary>
        /// Upper-cases the first letter of each word and lower-cases the rest, by the rules of the
        /// given culture (the invariant culture by default). The optional culture also makes an
        /// identically named extension of another imported library the closer match where both
        /// are in scope.
        /// </summary>
        public static string ToTitleCase(this string text, CultureInfo culture = null)
        {
            var textInfo = (culture ?? CultureInfo.InvariantCulture).TextInfo;
            return text == null ? null : textInfo.ToTitleCase(textInfo.ToLower(text));
        }

        private static string Colour(string text, string colour) => $"<color={colour}>{text}</color>";
    }
}
