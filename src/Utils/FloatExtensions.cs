/*
 * Extension forms of Mathf rounding; RoundToInt sends halves to even, so 2.5 becomes 2.
 */
using UnityEngine;

namespace Utils
{
    public static class FloatExtensions
    {
        public static int RoundToInt(this float value) => Mathf.RoundToInt(value);

        public static int ToIntFloor(this float value) => Mathf.FloorToInt(value);
    }
}
