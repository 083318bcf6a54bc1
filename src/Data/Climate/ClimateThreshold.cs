/*
 * Describes one strict comparison of a climate parameter against a threshold and renders it as
 * text. Evaluate reads the parameter's current value from a ClimateState and compares it with the
 * threshold after passing the threshold through the state's ConvertValue1To1000Range. The three
 * string methods build rich-text or short debug forms for display.
 */
using Framework;
using UnityEngine;

namespace Data.Climate
{
    [System.Serializable]
    public class ClimateThreshold
    {
        [System.Serializable]
        public enum Symbol
        {
            GreaterThan,
            LessThan,
        }
        
        public ClimateParameter parameter;
        public Symbol symbol;
        public float threshold;

        /// <summary>
        /// Fails outside play mode and when the state has no value for the parameter. Both
        /// comparisons are strict, so a value equal to the converted threshold fails with either
        /// symbol.
        /// </summary>
        public bool Evaluate(Model.State.ClimateState climateState)
        {
            if (!Application.isPlaying)
                return false;

            if (!climateState.ClimateParameters.ContainsKey(parameter))
                return false;

            float value = climateState.ClimateParameters[parameter];
            // The converted threshold is an int, so the float value is compared against a whole
            // number.
            int thresholdInt = climateState.ConvertValue1To1000Range(threshold, parameter);
            if (symbol == Symbol.GreaterThan)
            {
                return value > thresholdInt;
            }
            else if (symbol == Symbol.LessThan)
            {
                return value < thresholdInt;
            }

            return false;
        }

        /// <summary>
        /// Fails when no parameter is set or the threshold lies outside the parameter's min and max
        /// display values; both bounds are inclusive.
        /// </summary>
        private bool Validate()
        {
            if (parameter == null)
                return false;
            if (threshold < parameter.minDisplayValue || threshold > parameter.maxDisplayValue)
                return false;

            return true;
        }

        public string GetStringForm()
        {
            // Rich-text sprite tag built from the lower-cased parameter name, followed by the
            // symbol, the threshold and the parameter's unit.
            string stringForm = $"<sprite name=\"{parameter.name.ToLower()}TextSprite\" tint=1>";
            if (symbol == Symbol.GreaterThan)
                stringForm += ">";
            if (symbol == Symbol.LessThan)
                stringForm += "<";
            stringForm += threshold + parameter.unit + " ";

            return stringForm;
        }

        public string GetDebugStringForm()
        {
            // Keeps only the first letter of the upper-cased name and adds no unit, e.g.
            // "Temperature", GreaterThan, 20 gives "T>20 ".
            string stringForm = $"{parameter.name.ToUpper().ToCharArray()[0]}";
            if (symbol == Symbol.GreaterThan)
                stringForm += ">";
            if (symbol == Symbol.LessThan)
                stringForm += "<";
            stringForm += threshold + " ";

            return stringForm;
        }
        
        public string GetStringFormWithColouredNumbers(Color color)
        {
            string stringForm = $"<sprite name=\"{parameter.name.ToLower()}TextSprite\" tint=1>";
            // The colour tag wraps the symbol, number and unit but not the sprite.
            stringForm += "<color=#" + color.ToHex() + ">" ;
            if (symbol == Symbol.GreaterThan)
                stringForm += ">";
            if (symbol == Symbol.LessThan)
                stringForm += "<";
            stringForm += threshold + parameter.unit + "</color> ";

            return stringForm;
        }
    }
}
