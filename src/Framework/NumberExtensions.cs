namespace Framework
{
    public static class NumberExtensions
    {
        public static float Half(this float value) => value * 0.5f;

        public static float Double(this float value) => value * 2f;

        public static float Abs(this float value) => value < 0f ? -value : value;

        /// <summary>
        /// Whether the value lies outside the range (bounds count as inside).
        /// </summary>
        public static bool OutOfRange(this float value, FloatRange range) => !range.InRange(value);

        /// <summary>
        /// Wraps the value into min..max, both included.
        /// </summary>
        public static int Wrap(this int value, int min, int max) => MathUtils.Wrap(value, min, max);

        public static int WrapIndex(this int index, int count) => MathUtils.WrapIndex(index, count);
    }
}
