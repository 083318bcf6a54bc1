/*
 * Holds the game's colour palette for UI, placement highlights and climate indicators as
 * inspector-set fields. It also offers lookups by building type, tier-3 city progression type,
 * climate parameter and animal need state. The list lookups scan in order and return the first
 * match. When nothing matches they fall back to null or magenta, while the happiness lookup
 * indexes its dictionary directly.
 */
using System;
using System.Collections.Generic;
using Controller;
using Data;
using Data.Climate;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Tier2;
using Model.Buildings.Tier3;
using Model.State;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace View.Handlers
{
    public class ColorHandler : MonoSingleton<ColorHandler>
    {
        /// <summary>
        /// Paired background and foreground colours. ColorUsage(true, false) shows alpha but not
        /// HDR in the picker.
        /// </summary>
        [Serializable]
        public struct ColorPair
        {
            [UnityEngine.ColorUsage(true, false)] public Color background;
            [UnityEngine.ColorUsage(true, false)] public Color foreground;
        }

        public Color projectionGreen;

        public Color projectionRed;

        public Color defaultText;

        public Color tabSelectedColor;
        public Color tabSelectedBorderColor;
        public Color tabDefaultColor;
        public Color tabDefaultBorderColor;

        public Color whitePlacementHighlight;

        [SerializeField] private List<TypeColorBlock> typeColorBlocks;

        public Framework.ColourPair temperatureColors;
        public Framework.ColourPair humidityColors;

        public Color NoGrowthBarColor;
        public Color PoorBarColor;
        public Color AdequateBarColor;
        public Color IdealBarColor;
        public Color UnmetColor;

        /// <summary>
        /// ColorUsage(true, true) lets these highlight colours take HDR intensities above 1 in the
        /// inspector.
        /// </summary>
        [UnityEngine.ColorUsage(true, true)]
        public Color buildingAllowedColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingAllowedMaxRangeColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingAffectedColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingPossibleColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingCantPlaceColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingNegativeAffectedColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingMaxRangeColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingTutorialColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color buildingAbilityColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color abilityTargetValidColor;

        [UnityEngine.ColorUsage(true, true)]
        public Color abilityTargetInvalidColor;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older field name when the object is
        /// loaded.
        /// </summary>
        [UnityEngine.ColorUsage(true, true)]
        [FormerlySerializedAs("maintainedColor")]
        public Color animalGroupColor;

        /// <summary>
        /// Colours for a parameter rising or falling, read by GetUpColourForClimateParam and
        /// GetDownColourForClimateParam.
        /// </summary>
        [Serializable]
        public struct ClimateParameterHighlightColours
        {
            public ClimateParameter climateParameter;
            [UnityEngine.ColorUsage(true, true)] public Color upColour;
            [UnityEngine.ColorUsage(true, true)] public Color downColour;
        }

        public ClimateParameterHighlightColours[] climateParameterColours;

        public Color dimButtonColor;

        [Serializable]
        public struct TypeColorBlock
        {
            public Model.Type type;
            public Color fGColor;
            public Color bGColor;
            public Color prevColor;
        }

        [Serializable]
        public struct Tier3ColorBlock
        {
            public ProgressionState.Tier3ProgressionType type;
            public Color fGColor;
            public Color bGColor;
            public Color prevColor;
        }

        /// <summary>
        /// Returns the first block whose type matches, or null when none does, so callers must
        /// check HasValue. Later blocks with the same type are never reached.
        /// </summary>
        public Tier3ColorBlock? GetColorsForTier3City(ProgressionState.Tier3ProgressionType type)
        {
            foreach (var colorBlock in tier3CityColorBlocks)
            {
                if (type == colorBlock.type) return colorBlock;
            }

            return null;
        }

        /// <summary>
        /// Works like GetColorsForTier3City but over typeColorBlocks, returning null for a type
        /// with no block.
        /// </summary>
        public TypeColorBlock? GetColorsForType(Model.Type type)
        {
            foreach (var colorBlock in typeColorBlocks)
            {
                if (type == colorBlock.type) return colorBlock;
            }

            return null;
        }

        [SerializeField]
        List<Tier3ColorBlock> tier3CityColorBlocks;

        [Serializable]
        public struct HappinessColorBlock
        {
            public Color fill;
            public ColorHandler.ColorPair negative;
            public ColorHandler.ColorPair positive;
        }

        [SerializeField]
        private Dictionary<AnimalNeed.State, HappinessColorBlock> happinessColorBlocks;

        /// <summary>
        /// Returns the up colour of the first matching entry. Magenta signals that no entry exists
        /// for the parameter.
        /// </summary>
        public Color GetUpColourForClimateParam(ClimateParameter climateParameter)
        {
            foreach (var climateParameterColour in climateParameterColours)
            {
                if (climateParameterColour.climateParameter == climateParameter)
                {
                    return climateParameterColour.upColour;
                }
            }

            return Color.magenta;
        }


        /// <summary>
        /// Returns the down colour of the first matching entry, with magenta again for a parameter
        /// that has no entry.
        /// </summary>
        public Color GetDownColourForClimateParam(ClimateParameter climateParameter)
        {
            foreach (var climateParameterColour in climateParameterColours)
            {
                if (climateParameterColour.climateParameter == climateParameter)
                {
                    return climateParameterColour.downColour;
                }
            }

            return Color.magenta;
        }

        /// <summary>
        /// Indexes the dictionary directly, so a state without an entry throws KeyNotFoundException
        /// instead of falling back like the other lookups.
        /// </summary>
        public HappinessColorBlock GetHappinessColorBlock(AnimalNeed.State state)
        {
            return happinessColorBlocks[state];
        }
    }
}
