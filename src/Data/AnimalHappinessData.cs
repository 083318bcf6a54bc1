/*
 * Holds two happiness thresholds and classifies a value: below adequate is Poor, below ideal is
 * Adequate, anything else Ideal, e.g. 0.5 with the defaults is Adequate.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
    [Serializable]
    public class AnimalHappinessData
    {
        [Range(0f, 1f)]
        public float adequate = 0.3f;

        [Range(0f, 1f)]
        public float ideal = 0.75f;
        
        public AnimalNeed.State GetStateForValue(float value)
        {
            if (value < adequate) return AnimalNeed.State.Poor;
            if (value < ideal) return AnimalNeed.State.Adequate;
            return AnimalNeed.State.Ideal;
        }
    }
}
