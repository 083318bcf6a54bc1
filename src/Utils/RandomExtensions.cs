using Random = System.Random;

namespace Utils
{
    /// <summary>
    /// Engine-style helpers on a seeded System.Random.
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// An int from min to max, max excluded.
        /// </summary>
        public static int Range(this Random random, int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }

        /// <summary>
        /// A float from min to max.
        /// </summary>
        public static float Range(this Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A float in [0, 1).
        /// </summary>
        public static float Value(this Random random)
        {
            return (float)random.NextDouble();
        }
    }
}
