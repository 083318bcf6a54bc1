/*
 * Holds the configuration for one building type: its costs, placement rules, resources, display
 * lists, climate effects, recycling and undo behaviour, and tutorial hint settings. Unity and Odin
 * serialize it as an asset. Several getters resolve a region- or mission-specific value from the
 * current Controller.GameController.Instance and fall back to the asset's default field when
 * nothing matches, so they are only meaningful once the game controller exists. Override
 * collections are scanned in order and the first match wins. Unlock and show conditions are stored
 * through Odin (NonSerialized plus OdinSerialize) rather than Unity's own serializer.
 */
using System;
using System.Collections.Generic;
using Framework;
using Model;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
    [Serializable, CreateAssetMenu(fileName = "New Building Data", menuName = "Terra Nil/New Building Data")]
    public class BuildingData : SerializedScriptableObject
    {
        /// <summary>
        /// Equality needs both region and type to match. The hash multiplies region by 397 and XORs
        /// in type, so region 2 with type 5 gives 794 ^ 5 = 799.
        /// </summary>
        [Serializable]
        public struct RegionTypePair
        {
            public Region region;
            public Model.Type type;
            public bool Equals(RegionTypePair other)
            {
                return region == other.region && type == other.type;
            }

            public override bool Equals(object obj)
            {
                return obj is RegionTypePair other && Equals(other);
            }

            public override int GetHashCode()
            {
                return ((int) region * 397) ^ (int) type;
            }
        }

        /// <summary>
        /// Each value is a separate bit, so tags combine freely; for example Tier2 | Power is 2 | 8
        /// = 10.
        /// </summary>
        [Flags]
        public enum Tags
        {
            None = 0,
            Tier1 = 1 << 0,
            Tier2 = 1 << 1,
            Tier3 = 1 << 2,
            Power = 1 << 3,
            Utility = 1 << 4,
            Biodiversity = 1 << 5,
            Recycling = 1 << 6,
            Climate = 1 << 7,
        }

        public Model.Type buildingType;
        public int cost;
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the older field name still load their value
        /// into unlockCost.
        /// </summary>
        [FormerlySerializedAs("researchCost")] public int unlockCost;
        public Sprite icon;
        public Tags tags;
        public bool discountedByResearchCenter;
        public int discountedCost;
        public int range;
        public Vector2Int footprint;
        public bool shouldShowCurrencyProjection;
        public bool showRotatableIcon;
        //default ones
        [NonSerialized, OdinSerialize] public BuildingButtonUnlockConditions.BuildingButtonUnlockCondition unlockCondition;
        [NonSerialized, OdinSerialize] public BuildingButtonUnlockConditions.BuildingButtonUnlockCondition showCondition;
        
        
        public bool hasAdditionalRegionSpecificUnlock;
        /// <summary>
        /// Per-region replacements for showCondition and unlockCondition; they are matched against
        /// the current region, and the first matching entry is used.
        /// </summary>
        [NonSerialized, OdinSerialize] public RegionUnlockPair[] regionShowConditions;
        [NonSerialized, OdinSerialize] public RegionUnlockPair[] regionUnlockConditions;

        [Serializable]
        public struct RegionUnlockPair
        {
            public Region region;
            
            [NonSerialized, OdinSerialize] public BuildingButtonUnlockConditions.BuildingButtonUnlockCondition UnlockCondition;
        }

        public List<Model.Type> allowedTypes;
        public List<Model.Type> affectedTypes;

        [Tooltip("Inclusive of both bounds")] public IntRange allowedHeights;

        public List<Resource> providedResources;
        public int connectedBuildingLimit;
        public List<Resource> requiredResources;

        /// <summary>
        /// Returned by GetDisplayDataForMission when no entry in displayDataOverrides lists the
        /// current mission.
        /// </summary>
        [SerializeField] private DisplayData defaultDisplayData;

        [Serializable]
        public class DisplayData
        {
            /// <summary>
            /// The lists start empty rather than null, so a freshly created DisplayData can be
            /// iterated straight away.
            /// </summary>
            public List<Model.Type> displayedRequiredTypes = new List<Model.Type>();
            public List<Model.Type> displayedProvidedTypes = new List<Model.Type>();
            public List<Resource> displayedRequiredResources = new List<Resource>();
            public List<Resource> displayedProvidedResources = new List<Resource>();
        }

        [Serializable]
        public struct MissionOverrideDisplayData
        {
            public Mission[] missions;
            public DisplayData displayData;
        }

        [SerializeField] private List<MissionOverrideDisplayData> displayDataOverrides;

        /// <summary>
        /// Walks the overrides in order and checks each one's missions against the current mission;
        /// the first override that contains it wins, and otherwise the default display data is
        /// returned.
        /// </summary>
        public DisplayData GetDisplayDataForMission()
        {
            foreach (var m in displayDataOverrides)
            {
                foreach (var mission in m.missions)
                {
                    if (mission == Controller.GameController.Instance.Mission)
                        return m.displayData;
                }
            }

            return defaultDisplayData;
        }
        
        public bool usePrevTypeWhenRecycled;

        public Model.Type typeToCreateWhenRecycled;

        public bool dontAllowUndo;

        public bool onlyAllowSingleInstance;

        public bool willDestroySelf;

        public bool forceDrawAllowHighlightsOverAll;

        public bool forceDrawAffectedHighlightsOverAll;

        public bool addToBuildingsArray = true;
        public bool immediatelySyncBuildingTiles = true;

        public ClimateImpact climateImpact;

        public bool hasClimateEffectivenessRanges;
        public bool displayClimateEffectivenessRanges;

        [SerializeField] private ClimateParameter climateParameterForEffectivenessRanges;

        /// <summary>
        /// The region-independent ranges, returned by GetClimateEffectivenessRanges when no
        /// override lists the current region.
        /// </summary>
        [SerializeField] private ClimateEffectivenessRangePair[] climateEffectivenessRanges;

        /// <summary>
        /// Each override applies to every region in its overrideRegions list; the two climate
        /// getters use the same first-match scan, so the parameter and the ranges come from the
        /// same override.
        /// </summary>
        [SerializeField] private List<ClimateEffectivenessRangesOverride> climateEffectivenessRangeOverrides;

        [Serializable]
        public struct ClimateEffectivenessRangesOverride
        {
            public List<Region> overrideRegions;
            public ClimateParameter climateParameterForEffectivenessRanges;

            public ClimateEffectivenessRangePair[] climateEffectivenessRanges;

            /// <summary>
            /// Rebuilds the three ranges (Poor, Adequate, Ideal) from the parameter's display
            /// bounds. A null parameter leaves an empty array.
            /// </summary>
            private void UpdateMinMaxClimateParameters()
            {
                if (climateParameterForEffectivenessRanges == null)
                {
                    climateEffectivenessRanges = Array.Empty<ClimateEffectivenessRangePair>();
                    return;
                }

                climateEffectivenessRanges = new ClimateEffectivenessRangePair[3];

                climateEffectivenessRanges[0].rangeName = ClimateEffectivenessRange.Poor;
                climateEffectivenessRanges[0].textKey = "Climate.EffectivenessRange.Poor.Name";
                climateEffectivenessRanges[1].rangeName = ClimateEffectivenessRange.Adequate;
                climateEffectivenessRanges[1].textKey = "Climate.EffectivenessRange.Adequate.Name";
                climateEffectivenessRanges[2].rangeName = ClimateEffectivenessRange.Ideal;
                climateEffectivenessRanges[2].textKey = "Climate.EffectivenessRange.Ideal.Name";

                // Every range first spans the parameter's full display range, and then Poor is
                // reset to 0..0; with display bounds 0..100 the result is Poor 0–0, Adequate 0–100
                // and Ideal 0–100.
                for (var index = 0; index < climateEffectivenessRanges.Length; index++)
                {
                    climateEffectivenessRanges[index].minValue = climateParameterForEffectivenessRanges.minDisplayValue;
                    climateEffectivenessRanges[index].maxValue = climateParameterForEffectivenessRanges.maxDisplayValue;
                }

                climateEffectivenessRanges[0].minValue = 0;
                climateEffectivenessRanges[0].maxValue = 0;
            }
        }

        /// <summary>
        /// A null override list is skipped. Otherwise the first override whose regions include the
        /// current region supplies the parameter, and if none does, the asset's own parameter is
        /// used.
        /// </summary>
        public ClimateParameter GetClimateParameterForEffectivenessRanges()
        {
            if (climateEffectivenessRangeOverrides != null)
            {
                foreach (var o in climateEffectivenessRangeOverrides)
                {
                    if (o.overrideRegions.Contains(Controller.GameController.Instance.Region))
                        return o.climateParameterForEffectivenessRanges;
                }
            }
            
            return climateParameterForEffectivenessRanges;
        }

        /// <summary>
        /// Uses the same region matching as GetClimateParameterForEffectivenessRanges, falling back
        /// to the asset's own ranges.
        /// </summary>
        public ClimateEffectivenessRangePair[] GetClimateEffectivenessRanges()
        {
            if (climateEffectivenessRangeOverrides != null)
            {
                foreach (var o in climateEffectivenessRangeOverrides)
                {
                    if (o.overrideRegions.Contains(Controller.GameController.Instance.Region))
                        return o.climateEffectivenessRanges;
                }
            }
            
            return climateEffectivenessRanges;
        }

        /// <summary>
        /// Returns the condition of the first regionShowConditions entry for the current region,
        /// logging the building type and condition; a null array or no match falls back to
        /// showCondition.
        /// </summary>
        public BuildingButtonUnlockConditions.BuildingButtonUnlockCondition GetShowCondition()
        {
            if (regionShowConditions != null)
            {
                foreach (var r in regionShowConditions)
                {
                    if (r.region == Controller.GameController.Instance.Region)
                    {
                        Debug.Log(buildingType + " " + r.UnlockCondition);
                        return r.UnlockCondition;
                    }
                }
            }

            
            return showCondition;
        }

        /// <summary>
        /// Same first-match rule as GetShowCondition, without the log, falling back to
        /// unlockCondition.
        /// </summary>
        public BuildingButtonUnlockConditions.BuildingButtonUnlockCondition GetUnlockCondition()
        {
            if (regionUnlockConditions != null)
            {
                foreach (var r in regionUnlockConditions)
                {
                    if (r.region == Controller.GameController.Instance.Region)
                    {
                        return r.UnlockCondition;
                    }
                }
            }


            return unlockCondition;
        }

        /// <summary>
        /// textKey holds the localization key for the range's display name, set alongside
        /// rangeName.
        /// </summary>
        [Serializable]
        public struct ClimateEffectivenessRangePair
        {
            public ClimateEffectivenessRange rangeName;
            public float minValue;
            public float maxValue;
            public string textKey;
        }

        /// <summary>
        /// Writes the asset's own ranges the same way as the override struct's version: three
        /// ranges built from the parameter's display bounds, with Poor zeroed.
        /// </summary>
        private void UpdateMinMaxClimateParameters()
        {
            if (climateParameterForEffectivenessRanges == null)
            {
                climateEffectivenessRanges = Array.Empty<ClimateEffectivenessRangePair>();
                return;
            }

            climateEffectivenessRanges = new ClimateEffectivenessRangePair[3];

            climateEffectivenessRanges[0].rangeName = ClimateEffectivenessRange.Poor;
            climateEffectivenessRanges[0].textKey = "Climate.EffectivenessRange.Poor.Name";
            climateEffectivenessRanges[1].rangeName = ClimateEffectivenessRange.Adequate;
            climateEffectivenessRanges[1].textKey = "Climate.EffectivenessRange.Adequate.Name";
            climateEffectivenessRanges[2].rangeName = ClimateEffectivenessRange.Ideal;
            climateEffectivenessRanges[2].textKey = "Climate.EffectivenessRange.Ideal.Name";

            for (var index = 0; index < climateEffectivenessRanges.Length; index++)
            {
                climateEffectivenessRanges[index].minValue = climateParameterForEffectivenessRanges.minDisplayValue;
                climateEffectivenessRanges[index].maxValue = climateParameterForEffectivenessRanges.maxDisplayValue;
            }

            climateEffectivenessRanges[0].minValue = 0;
            climateEffectivenessRanges[0].maxValue = 0;
        }

        /// <summary>
        /// True only when providedResources exists and contains Power; a null list gives false.
        /// </summary>
        private bool ShowConnectionLimit()
        {
            return providedResources != null && providedResources.Contains(Resource.Power);
        }

        //Tutorial
        public int countToPlaceBeforeShowHint = -1;
        
        public bool forceShowHintOnNormalDifficulty;

        public Model.Type showHintRequiresOtherBuilding;
        public float forceDrawHighlightStrength = 1;
    }
}
