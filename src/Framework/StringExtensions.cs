/*
 * Extension form of string.IsNullOrEmpty; it can be called on a null string.
 */
namespace Framework
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}
