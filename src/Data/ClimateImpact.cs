/*
 * Holds a list of climate parameter and amount pairs describing a climate effect, and can merge
 * two effects by summing the amounts for each parameter.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace Data
{
    [Serializable]
    public class ClimateImpact
    {
        public List<ClimatePair> climateImpacts;

        /// <summary>
        /// The constructor starts with an empty list, so new instances can be added to or iterated
        /// without a null check.
        /// </summary>
        public ClimateImpact()
        {
            climateImpacts = new List<ClimatePair>();
        }

        /// <summary>
        /// False when the list is null or empty.
        /// </summary>
        public bool HasImpact()
        {
            return climateImpacts != null && climateImpacts.Count > 0;
        }

        [Serializable]
        public class ClimatePair
        {
            public ClimateParameter climateParameter;
            /// <summary>
            /// FormerlySerializedAs keeps amounts that were saved under the old field name i.
            /// </summary>
            [FormerlySerializedAs("i")] public float f;
            public override string ToString()
            {
                return "Climate pair: " + climateParameter + " " + f;
            }
        }

        /// <summary>
        /// Sums the amounts per parameter in a dictionary, so repeats are merged whether they come
        /// from the same input or from both; for example a {P:2, Q:1} plus b {P:3} gives {P:5,
        /// Q:1}. Neither input is changed, and a new ClimateImpact is returned.
        /// </summary>
        public static ClimateImpact AddTwoClimateImpacts(ClimateImpact a, ClimateImpact b)
        {
            ClimateImpact result = new ClimateImpact();
            Dictionary<ClimateParameter, float> dict = new Dictionary<ClimateParameter, float>();
            foreach (ClimatePair pair in a.climateImpacts)
            {
                if (!dict.ContainsKey(pair.climateParameter)) dict[pair.climateParameter] = 0;
                dict[pair.climateParameter] += pair.f;
            }
            foreach (ClimatePair pair in b.climateImpacts)
            {
                if (!dict.ContainsKey(pair.climateParameter)) dict[pair.climateParameter] = 0;
                dict[pair.climateParameter] += pair.f;
            }
            foreach (var pair in dict)
            {
                result.climateImpacts.Add(new()
                {
                    climateParameter = pair.Key, f = pair.Value
                });
            }
            return result;
        }

        public override string ToString()
        {
            string result = "";
            foreach (var v in climateImpacts)
            {
                // Each pair goes on its own line with a trailing newline; an empty list gives an
                // empty string.
                result += v + "\n";
            }
            return result;
        }
    }
}
