using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Framework
{
    /// <summary>
    /// A range of ints, both bounds included.
    /// </summary>
    [Serializable]
    public class IntRange
    {
        [SerializeField] private int min;
        [SerializeField] private int max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public int Min
        {
            get => min;
            set => min = value;
        }

        public int Max
        {
            get => max;
            set => max = value;
        }

        public float AverageValue => (min + max) * 0.5f;

        /// <summary>
        /// Any value from Min to Max, Max included.
        /// </summary>
        public int ChooseRandom()
        {
            return Random.Range(min, max + 1);
        }

        public bool InRange(int value)
        {
            return value >= min && value <= max;
        }
    }
}
