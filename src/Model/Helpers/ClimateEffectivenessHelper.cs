/*
 * Decides how well a building suits the current climate, and which cells fall in its ideal climate
 * band but not its adequate one. EvaluateCurrentClimate reads the building's chosen climate
 * parameter from climateState and tests it against the building's stored bands. GetIdealCoords
 * asks an IHasClimateEffectivenessRange for the deltas of two bands and subtracts one set of cells
 * from the other. Both read shared game state through static access and hold no state of their
 * own.
 */
using System.Collections.Generic;
using Config;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.State;
using UnityEngine;
using Utils;

namespace Model.Helpers
{
    public static class ClimateEffectivenessHelper
    {
        /// <summary>
        /// Bands are tested in the order Ideal, then Adequate, then Poor, with inclusive bounds.
        /// Where bands overlap, the better band wins. A value outside all three gives CantBuild.
        /// </summary>
        public static ClimateEffectivenessRange EvaluateCurrentClimate(BuildingData buildingData)
        {
            // When the current interaction mode has the climate panel off, or a tutorial video is
            // being recorded, every building counts as Adequate and no climate state is read.
            if (!GameController.Instance.CurrentInteractionMode.ClimatePanelEnabled() ||
                GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                return ClimateEffectivenessRange.Adequate;
            }

            var climateParameter = buildingData.GetClimateParameterForEffectivenessRanges();
            var climateState = GameController.Instance.GameState.climateState;
            var parameter = climateState.ClimateParameters[climateParameter];
            // The ranges are stored Poor, Adequate, Ideal (as BuildingData builds them and the
            // climate panels read them), one below the enum's value: CantBuild has no range.
            var ranges = buildingData.GetClimateEffectivenessRanges();
            
            // Each stored bound is passed through ConvertValue1To1000Range for this parameter
            // before it is compared with the live value from ClimateParameters.
            var idealMin = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Ideal - 1].minValue,
                climateParameter);
            var idealMax = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Ideal - 1].maxValue,
                climateParameter);
            // Example: with converted ideal bounds 300..500, a parameter of 500 gives Ideal. A
            // parameter of 501 falls through to the Adequate check.
            if (parameter >= idealMin &&
                parameter <= idealMax)
            {
                return ClimateEffectivenessRange.Ideal;
            }

            var standardMin = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Adequate - 1].minValue,
                climateParameter);
            var standardMax = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Adequate - 1].maxValue,
                climateParameter);
            if (parameter >= standardMin && parameter <= standardMax)
            {
                return ClimateEffectivenessRange.Adequate;
            }

            var poorMin = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Poor - 1].minValue,
                climateParameter);
            var poorMax = climateState.ConvertValue1To1000Range(
                ranges[(int) ClimateEffectivenessRange.Poor - 1].maxValue,
                climateParameter);
            if (parameter >= poorMin && parameter <= poorMax)
            {
                return ClimateEffectivenessRange.Poor;
            }

            // Default to cant build
            return ClimateEffectivenessRange.CantBuild;
        }

        /// <summary>
        /// Returns range unchanged; the building and band arguments play no part in the result.
        /// </summary>
        public static int GetModifiedRange(Building building, ClimateEffectivenessRange climateEffectivenessRange,
            int range)
        {
            return range;
        }

        /// <summary>
        /// Returns the cells that appear in the Ideal band's deltas but not in the Adequate band's,
        /// as (x, z) pairs.
        /// </summary>
        public static List<Vector2Int> GetIdealCoords(IHasClimateEffectivenessRange hasClimateEffectivenessRange)
        {
            var standard =
                hasClimateEffectivenessRange.CalcDeltasForClimateRange(ClimateEffectivenessRange.Adequate);
            var ideal = hasClimateEffectivenessRange.CalcDeltasForClimateRange(ClimateEffectivenessRange.Ideal);

            return GetIdealMinusStandard(standard, ideal);
        }

        /// <summary>
        /// Each delta's z goes into Vector2Int.y. Both inputs are deduplicated through hash sets,
        /// so a repeated delta yields one cell. The result follows HashSet enumeration order, not
        /// input order. Example: ideal (0,0),(1,0) minus standard (0,0) gives [(1,0)]. An empty
        /// ideal range gives an empty list.
        /// </summary>
        private static List<Vector2Int> GetIdealMinusStandard(IEnumerable<Commands.Delta> standardRange,
            IEnumerable<Commands.Delta> idealRange)
        {
            var result = new List<Vector2Int>();
            var standardLookup = new HashSet<Vector2Int>();
            foreach (var standard in standardRange)
            {
                standardLookup.Add(new Vector2Int(standard.x, standard.z));
            }

            var idealLookup = new HashSet<Vector2Int>();
            foreach (var ideal in idealRange)
            {
                idealLookup.Add(new Vector2Int(ideal.x, ideal.z));
            }

            foreach (var entry in idealLookup)
            {
                if (!standardLookup.Contains(entry))
                {
                    result.Add(entry);
                }
            }

            return result;
        }
    }
}
