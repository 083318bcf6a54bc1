/*
 * Requirement that reads the player-facing value of one climate parameter from the game state. A
 * value inside requiredRange is Complete, otherwise one inside hintRange is Partial, and anything
 * else is Wrong. For the text, the required range counts as having a lower or upper bound only
 * where it is stricter than the parameter's display limits. EnrichStringKey picks the key variant
 * for those bounds and PopulateStringWithContext fills the string with matching arguments, so both
 * must use the same tests.
 */
using System.Text.RegularExpressions;
using Controller;
using Data;
using Framework;
using UnityEngine;
using Utils;

namespace View.Animals
{
    public class AnimalClimateParameterRequirement : AnimalRequirement
    {
        public ClimateParameter climateParameter;

        public FloatRange requiredRange;
        public FloatRange hintRange;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            var value = MonoSingleton<GameController>.Instance.GameState.climateState.GetPlayerFacingValue(climateParameter);

            // requiredRange is checked first, so a value in both ranges counts as Complete.
            if (requiredRange.InRange(value))
            {
                return RequirementsEvalResult.Complete;
            }

            if (hintRange.InRange(value))
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            var displayName = MonoSingleton<StringsController>.Instance.GetStringOrDefault(climateParameter.displayNameKey);

            // For example, display limits 0..100 with a required range of 20..100 give a minimum
            // but no maximum, so the string gets {0}=name, {1}=20 and {2}=unit.
            var hasMinimum = requiredRange.Min > climateParameter.minDisplayValue;
            var hasMaximum = requiredRange.Max < climateParameter.maxDisplayValue;

            if (hasMaximum && hasMinimum)
            {
                return string.Format(locString, displayName, requiredRange.Min, requiredRange.Max, climateParameter.unit);
            }
            
            if (hasMinimum)
            {
                return string.Format(locString, displayName, requiredRange.Min, climateParameter.unit);
            }
            
            if (hasMaximum)
            {
                return string.Format(locString, displayName, requiredRange.Max, climateParameter.unit);
            }
            
            // With neither bound, no arguments are passed, so the string must hold no
            // placeholders.
            return locString;
        }

        /// <summary>
        /// Appends .MinAndMax, .MinOnly or .MaxOnly to the key, or nothing, so that the chosen
        /// string's placeholders match the arguments PopulateStringWithContext will pass.
        /// </summary>
        public string EnrichStringKey(string baseKey)
        {
            var hasMinimum = requiredRange.Min > climateParameter.minDisplayValue;
            var hasMaximum = requiredRange.Max < climateParameter.maxDisplayValue;

            if (hasMaximum && hasMinimum)
            {
                return $"{baseKey}.MinAndMax";
            }

            if (hasMinimum)
            {
                return $"{baseKey}.MinOnly";
            }

            if (hasMaximum)
            {
                return $"{baseKey}.MaxOnly";
            }

            return baseKey;
        }

        /// <summary>
        /// Removes every span from &lt; to the nearest &gt;, so "&lt;b&gt;Hot&lt;/b&gt;" becomes
        /// "Hot". The pattern does not reach across line breaks.
        /// </summary>
        static public string StripHTML(string input)
        {
            return Regex.Replace(input, "<.*?>", string.Empty);
        }
    }
}
