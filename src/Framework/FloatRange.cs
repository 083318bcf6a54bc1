using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Framework
{
    /// <summary>
    /// A range of floats, both bounds included. ChooseRandom rolls a value in it and keeps it as
    /// ChosenValue.
    /// </summary>
    [Serializable]
    public class FloatRange
    {
        [SerializeField] private float min;
        [SerializeField] private float max;

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float Min
        {
            get => min;
            set => min = value;
        }

        public float Max
        {
            get => max;
            set => max = value;
        }

        /// <summary>
        /// The value of the last ChooseRandom; 0 before the first roll.
        /// </summary>
        public float ChosenValue { get; private set; }

        public float AverageValue => (min + max) * 0.5f;

        public float ChooseRandom()
        {
            ChosenValue = Random.Range(min, max);
            return ChosenValue;
        }

        public bool InRange(float value)
        {
            return value >= min && value <= max;
        }
    }
}
