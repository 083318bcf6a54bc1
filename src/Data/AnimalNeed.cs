/*
 * Scores how well an animal group's territory, or the climate, meets one need, and turns that
 * score into a Poor, Adequate or Ideal state. CalculateNeedValue counts qualifying territory
 * tiles, divides the count by the territory's MaxTiles and passes the fraction through
 * evaluationCurve. GetStateForValueWithGranularity then tests the result against the thresholds,
 * whose bounds each Threshold shifts for the campaign difficulty multiplier and caches.
 * GetInverseOfCurve reverses the curve, so adjusted bounds and projected values can be worked out
 * in tile-fraction space. AdjustStateForSpawning can raise a Poor result to Adequate, and
 * GetProjectedValueWithTerritoryChange estimates the value after one tile is added or removed.
 */
using System;
using System.Collections.Generic;
using Framework;
using Global;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Data
{
    [Serializable]
    public class AnimalNeed
    {
        /// <summary>
        /// Tolerance added on both sides of each threshold range, so a value 0.00005 below a start
        /// still counts as inside.
        /// </summary>
        public const float ThresholdEpsilon = 0.0001f;

        public AnimalNeedType type;
        
        /// <summary>
        /// Each flag enables one way for a territory tile to count, and a tile counts only once
        /// even if it meets several requirements.
        /// </summary>
        [FormerlySerializedAs("hasTileRequirement")]
        public bool hasTileRequirements = false;
        public bool hasAnimalRequirements = false;
        /// <summary>
        /// Climate requirements are used only when no territory flag is set, because
        /// CalculateNeedValue checks the territory case first.
        /// </summary>
        public bool hasClimateRequirements = false;
        public bool hasNeighbourRequirements = false;

        /// <summary>
        /// Checked by IsTileTypeMatch and may be null, in which case only the building rule can
        /// match.
        /// </summary>
        public Model.Type[] tileTypes;
        /// <summary>
        /// When set, any type that is both a building and recyclable also matches, in addition to
        /// tileTypes.
        /// </summary>
        public bool tileTypesAnyBuildings = false;
        public Model.AnimalType[] animalTypes;
        public ClimateParameter climateParameter;
        /// <summary>
        /// Matched against the four neighbours of a territory tile, and one matching neighbour is
        /// enough.
        /// </summary>
        public Model.Type[] neighbourTypes;
        public bool neighbourTypesAnyBuildings = false;

        /// <summary>
        /// Base cut-off for AdjustStateForSpawning, which scales it for difficulty and tier; a
        /// value of 1 or more turns the spawning lift off.
        /// </summary>
        [Range(0.0f, 1f)]
        public float spawningFactor = 1f;
        /// <summary>
        /// This is used for wild bird trap, which is a global need and not a need that takes
        /// into effect difficulty modifiers. If a need is not affected by difficulty modifiers,
        /// it should also not be considered territory in GetStateForValue. We cannot use GetStateForValue,
        /// we need to use AnimalNeed.CalculateNeedValue for the unadjusted value.
        /// </summary>
        public bool affectedByDifficultyMultiplier = true;

        /// <summary>
        /// Scales the one-tile change in GetProjectedValueWithTerritoryChange; a negative value
        /// reverses the direction of the projection.
        /// </summary>
        [Range(-2f, 2f)]
        public float expansionProjectionMultiplier = 1f;

        /// <summary>
        /// Inclusive height bounds, so tiles outside them never count toward the need, whatever
        /// their type.
        /// </summary>
        public IntRange tileHeightRange = new IntRange(-99, 99);

        /// <summary>
        /// Ranges in need-value space, checked in array order; the order also sets the granular
        /// factor through each range's neighbouring states.
        /// </summary>
        public Threshold[] thresholds = new Threshold[1] {new Threshold()};
        
        /// <summary>
        /// Maps the matching-tile fraction (0 to 1) to the need value; GetInverseOfCurve finds a
        /// single answer only when the curve rises or falls steadily.
        /// </summary>
        public AnimationCurve evaluationCurve = DefaultCurve();
        public bool thresholdsAutoUpdate = true;

        /// <summary>
        /// One state's range of need values; start and end are raw values, and the
        /// difficulty-adjusted values are computed on demand.
        /// </summary>
        [Serializable]
        public class Threshold
        {
            public State state;

            [Range(0.0f, 1f)]
            public float start;
            
            [Range(0.0f, 1f)]
            public float end = 1f;
            
            /// <summary>
            /// A cached adjusted value and the multiplier it was computed for; start and end keep
            /// separate pairs so they don't overwrite each other.
            /// </summary>
            private float _startAdjustedCacheMultiplier;
            private float _startAdjustedCacheValue;
            private float _endAdjustedCacheMultiplier;
            private float _endAdjustedCacheValue;
            
            /// <summary>
            /// Moves a raw bound so that a difficulty multiplier above 1 needs more matching tiles
            /// to reach it, and one below 1 needs fewer. It maps the bound back to a tile fraction
            /// with GetInverseOfCurve, scales that fraction by multiplier / boost, and evaluates
            /// the curve again.
            /// </summary>
            private float GetValueAdjustedForDifficulty(AnimalNeed need, 
                float value, 
                ref float cacheMultiplier,
                ref float cacheValue)
            {
                // Needs exempt from difficulty, and needs scored only from the climate, keep their
                // raw bounds.
                if (!need.affectedByDifficultyMultiplier || !need.CaresAboutTerritory())
                {
                    return value;
                }
                
                // A zero bound stays zero at any difficulty and bypasses the cache.
                if (Math.Abs(value) < Mathf.Epsilon)
                {
                    return 0f;
                }
                
                // The profile stores a percentage, so 150 becomes a multiplier of 1.5.
                float multiplier = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState
                    .difficultyState.animalNeedsMultiplier / 100f;
                
                // At a multiplier of 1 the curve round trip is skipped and the raw bound is
                // returned.
                if (Mathf.Abs(multiplier - 1f) < Mathf.Epsilon)
                {
                    return value;
                }
                
                // Reuses the stored result while the multiplier is unchanged; the multiplier is
                // the only cache key.
                if (cacheMultiplier == multiplier)
                {
                    return cacheValue;
                }
                
                // If the multiplier is greater than 1, it might require more than full territory availability
                // to reach the next step in the threshold.
                float boost = 1f;
                if (multiplier > 1f)
                {
                    // The boost lies between 1 and the multiplier, set by the controller's
                    // territoryBoostForNeedMultiplier; a multiplier of 1.5 with 0.5 gives 1.25.
                    boost = Mathf.Lerp(1f, 
                        multiplier, 
                        MonoSingleton<Controller.AnimalController>.Instance.territoryBoostForNeedMultiplier);
                }
                
                // Example: with multiplier 1.5, boost 1.25 and a bound whose inverse tile fraction
                // is 0.5, the input is 0.5 * 1.5 / 1.25 = 0.6, so the bound becomes the curve
                // value at 0.6.
                float effectiveInput = AnimalNeed.GetInverseOfCurve(need.evaluationCurve, value) 
                                       * multiplier 
                                       / boost;

                float adjustedValue = need.evaluationCurve.Evaluate(effectiveInput);
                // Clamped so the adjusted bound stays within the 0 to 1 range of thresholds.
                cacheValue = Mathf.Clamp01(adjustedValue);
                cacheMultiplier = multiplier;
                return cacheValue;
            }
            
            /// <summary>
            /// Both accessors share the adjustment logic but pass their own cache fields, and the
            /// state lookups call them on every evaluation.
            /// </summary>
            public float GetAdjustedStart(AnimalNeed need)
            {
                return GetValueAdjustedForDifficulty(need, 
                    start,
                    ref _startAdjustedCacheMultiplier,
                    ref _startAdjustedCacheValue);
            }
            
            public float GetAdjustedEnd(AnimalNeed need)
            {
                return GetValueAdjustedForDifficulty(need, 
                    end,
                    ref _endAdjustedCacheMultiplier,
                    ref _endAdjustedCacheValue);
            }
        }
        
        /// <summary>
        /// The integer values order the states; the "better than" comparisons in this class cast
        /// the states to int.
        /// </summary>
        public enum State
        {
            Poor = 0,
            Adequate = 1,
            Ideal = 2
        }

        /// <summary>
        /// Both shortcuts read their singleton on every access, so the owning manager or controller
        /// must exist at call time.
        /// </summary>
        public static Model.State.MapState MapState => MonoSingleton<CampaignStateManager>.Instance.GameState.mapState;
        
        public static Model.State.ClimateState ClimateState => MonoSingleton<Controller.GameController>.Instance.GameState.climateState;

        /// <summary>
        /// True when the need is scored from territory tiles; a climate requirement alone does not
        /// count, and this result also decides whether thresholds are adjusted for difficulty.
        /// </summary>
        public bool CaresAboutTerritory()
        {
            return hasTileRequirements || hasAnimalRequirements || hasNeighbourRequirements;
        }
        
        public bool IsTileHeightMatch(Model.Tile tile)
        {
            return tile.height >= tileHeightRange.Min && tile.height <= tileHeightRange.Max;
        }
        
        /// <summary>
        /// A null tileTypes array is allowed, and the building rule is then the only way to match.
        /// </summary>
        public bool IsTileTypeMatch(Model.Type type)
        {
            if (tileTypes != null && tileTypes.Contains(type))
            {
                return true;
            }
                    
            if (tileTypesAnyBuildings && type.IsBuilding() && type.IsRecyclable())
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Looks only at the four edge neighbours and stops at the first one that matches.
        /// </summary>
        public bool IsNeighbourMatch(Model.Tile tile)
        {
            foreach (var neighbour in tile.Get4Neighbours())
            {
                var type = neighbour.type;
                
                if (neighbourTypes != null && neighbourTypes.Contains(type))
                {
                    return true;
                }

                if (neighbourTypesAnyBuildings && type.IsBuilding() && type.IsRecyclable() )
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns evaluationCurve applied to the qualifying share of MaxTiles; for example, 30
        /// qualifying tiles with MaxTiles 100 give Evaluate(0.3).
        /// </summary>
        public float CalculateNeedValue(
            AnimalGroupData animalGroupData,
            HashSet<Model.Tile> territory)
        {
            if (this.CaresAboutTerritory())
            {
                int matchingTiles = 0;
                
                foreach (var tile in territory)
                {
                    // Null entries and tiles outside the height range are skipped before any
                    // requirement is tested.
                    if (tile == null || !IsTileHeightMatch(tile))
                    {
                        continue;
                    }

                    // The continue statements make each tile count at most once, even when it
                    // meets several requirements.
                    if (hasTileRequirements && IsTileTypeMatch(tile.type))
                    {
                        matchingTiles++;
                        continue;
                    }
                    
                    if (hasAnimalRequirements 
                        && tile.HasAnimalGroupsOfTypeInRange(animalTypes))
                    {
                        matchingTiles++;
                        continue;
                    }

                    if (hasNeighbourRequirements && IsNeighbourMatch(tile))
                    {
                        matchingTiles++;
                    }
                }
                
                // Divides by the configured maximum rather than the territory's current size, so a
                // small territory scores low even when every tile qualifies.
                return this.evaluationCurve.Evaluate(
                    (float)matchingTiles / animalGroupData.territory.MaxTiles);
            }

            // The climate parameter is read with a default of 0 and divided by 1000.
            if (hasClimateRequirements && climateParameter != null)
            {
                return ClimateState.ClimateParameters.GetDefault(climateParameter, 0f) / 1000f;
            }
            
            // With no requirement configured, the need value is 0.
            return 0f;
        }
        
        public State GetStateForValue(float value)
        {
            return GetStateForValueWithGranularity(value, out float granularFactor);
        }

        /// <summary>
        /// Finds the state whose range holds the value, plus a granular factor for how far through
        /// that range the value lies. When several ranges hold the value, the best state wins;
        /// among equal states the first in array order is kept, because a later one replaces it
        /// only if strictly better.
        /// </summary>
        public State GetStateForValueWithGranularity(float value, out float granularFactor)
        {
            granularFactor = 0f;
            var initialState = State.Poor;
            bool set = false;
            // By the end of the loop these three describe the last threshold in the array, which
            // is used when the value lies past every range.
            float setEnd = 0f;
            float setGranularFactor = 0f;
            State setState = State.Ideal;
            
            for(int i = 0; i < thresholds.Length; i++)
            {
                var threshold = thresholds[i];

                var stateValue = (int)threshold.state;
                
                float start = threshold.GetAdjustedStart(this);
                float end = threshold.GetAdjustedEnd(this);
                
                if (start - ThresholdEpsilon <= value && value <= end + ThresholdEpsilon)
                {
                    if (!set || (int)initialState < stateValue)
                    {
                        set = true;
                        initialState = threshold.state;
                        // Fraction through the range; for example, start 0.2, end 0.6 and value
                        // 0.5 give 0.75.
                        float fraction = Mathf.Clamp01((value - start) / (end - start)); // between 0 and 1
                        
                        // i.e. is the preceding state better (1), worse (-1), or equal (0)
                        int beforeQuality = 0;
                        // The code sets beforeQuality to 1 when the previous threshold's state is
                        // lower than this one, so the state rises into this range, and to -1 when
                        // it is higher.
                        if (i > 0)
                        {
                            var prevStateValue = (int)thresholds[i - 1].state;
                            
                            if (prevStateValue < stateValue)
                            {
                                beforeQuality = 1;
                            }
                            else if (prevStateValue > stateValue)
                            {
                                beforeQuality = -1;
                            }
                            else
                            {
                                beforeQuality = 0;
                            }
                        }

                        int afterQuality = 0;
                        // afterQuality is 1 when the next threshold's state is higher, so the
                        // state keeps rising after this range.
                        if (i < thresholds.Length - 1)
                        {
                            var nextStateValue = (int)thresholds[i + 1].state;
                            
                            if (stateValue < nextStateValue)
                            {
                                afterQuality = 1;
                            }
                            else if (stateValue > nextStateValue)
                            {
                                afterQuality = -1;
                            }
                            else
                            {
                                afterQuality = 0;
                            }
                        }

                        // When one side is equal or missing, the other side decides the direction;
                        // opposite sides leave the direction at 0.
                        int direction = 0;
                        if (beforeQuality == afterQuality)
                        {
                            direction = beforeQuality;
                        }
                        else
                        {
                            if (afterQuality == 0)
                            {
                                direction = beforeQuality;
                            }
                            else if (beforeQuality == 0)
                            {
                                direction = afterQuality;
                            }
                        }
                        
                        // A rising range reports the fraction and a falling range reports 1 -
                        // fraction, so the factor grows toward the better neighbour.
                        if (direction > 0)
                        {
                            granularFactor = fraction;
                        }
                        else if (direction < 0)
                        {
                            granularFactor = 1f - fraction;
                        }
                        else if (afterQuality != 0 && beforeQuality == -afterQuality)
                        {
                            granularFactor = Mathf.Abs(fraction - .5f) * 2f * afterQuality;
                        }
                        else
                        {
                            // Equal or missing neighbours on both sides fall back to the plain
                            // fraction.
                            granularFactor = fraction;
                        }
                    }
                }

                setEnd = end;
                setState = threshold.state;
                
                // The fallback factor is 1 when the last threshold is better than the one before
                // it or is the only threshold, and 0 otherwise.
                if (i > 0)
                {
                    if ((int)thresholds[i-1].state < stateValue)
                    {
                        setGranularFactor = 1f;
                    }
                    else
                    {
                        setGranularFactor = 0;
                    }
                }
                else
                {
                    setGranularFactor = 1f;
                }
            }

            // A value that no range holds goes to the checks below: at or past the last
            // threshold's end it takes that threshold's state; otherwise, including values in gaps
            // between ranges, it is Poor with a factor of 0.
            if (set)
            {
                return initialState;
            }
            
            // The value is above the end of the last threshold, so the animal is always ideal
            if (value >= setEnd)
            {
                // With an empty thresholds array, setEnd is 0 and setState is Ideal, so any value
                // of 0 or more gives Ideal with a factor of 0.
                granularFactor = setGranularFactor;
                return setState;
            }
            
            // The value is below the start of the first threshold, so the animal is always poor
            return State.Poor;
        }

        /// <summary>
        /// Lets a need count as met for spawning before its state reaches Adequate. The cut-off
        /// starts at spawningFactor. It is divided by the midpoint between 1 and the difficulty
        /// multiplier when that multiplier exceeds 1, and at progression tier 3 or above it is
        /// multiplied by the controller's per-type factor.
        /// </summary>
        public void AdjustStateForSpawning(
            Model.AnimalType type,
            ref State state, ref float granularFactor)
        {
            float factor = spawningFactor;
            float difficultyModifier = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState
                .animalNeedsMultiplier / 100f;
            
            if (difficultyModifier > 1f)
            {
                // Example: a multiplier of 1.5 divides by 1.25, so a factor of 0.8 becomes 0.64.
                factor /= Mathf.Lerp(1f, difficultyModifier, .5f);
            }
            
            if (MonoSingleton<CampaignStateManager>.Instance.GameState.progressionState.ProgressionTier
                >= 3)
            {
                factor *= MonoSingleton<Controller.AnimalController>.Instance.GetSpawningNeedFactorToFinish(type);
            }
            
            // A factor of 1 or more leaves the state and granular factor untouched.
            if (factor >= 1f)
            {
                return;
            }

            // Only Poor states are raised; with a factor of 0.64, a Poor result with granular
            // factor 0.7 becomes Adequate and its factor resets to 0.
            if (granularFactor >= factor && !state.IsAdequateOrBetter())
            {
                state = State.Adequate;
                granularFactor = 0f;
            }
        }
        
        /// <summary>
        /// Uses the same widened, difficulty-adjusted ranges as the state lookup, and an empty
        /// thresholds array puts every value outside.
        /// </summary>
        public bool IsValueOutsideThresholdRange(float value)
        {
            foreach (var threshold in thresholds)
            {
                float start = threshold.GetAdjustedStart(this);
                float end = threshold.GetAdjustedEnd(this);
                
                if(start - ThresholdEpsilon <= value && value <= end + ThresholdEpsilon)
                {
                    return false;
                }
            }
            
            return true;
        }
        /// <summary>
        /// Climate needs report 1; otherwise the result is the largest adjusted end, starting from
        /// 0, so an empty array gives 0.
        /// </summary>
        public float GetThresholdRangeMax()
        {
            if (hasClimateRequirements)
            {
                return 1f;
            }
            
            float max = 0f;
            
            foreach (var threshold in thresholds)
            {
                var end = threshold.GetAdjustedEnd(this);
                if (max < end)
                {
                    max = end;
                }
            }
            
            return max;
        }

        /// <summary>
        /// Estimates the need value after adding and/or removing one tile, without recounting the
        /// territory, by inverting the curve to recover the current tile count and evaluating again
        /// with the weighted change. Example: MaxTiles 100, a current value that inverts to 0.3 (30
        /// tiles), one matching added tile and a multiplier of 2 give Evaluate(0.32).
        /// </summary>
        public float GetProjectedValueWithTerritoryChange(
            AnimalGroupData animalGroupData,
            float currentValue,
            Model.Tile addTile = null,
            Model.Tile removeTile = null,
            Model.Type addTileTypeOverride = Model.Type.None)
        {
            if (hasTileRequirements || hasAnimalRequirements)
            {
                var change = 0f;

                if (addTile != null && IsTileHeightMatch(addTile))
                {
                    // The override lets a caller test a tile as if it had another type; only the
                    // tile-type check uses it, and the animal and neighbour checks still read the
                    // tile itself.
                    var addType = addTileTypeOverride != Model.Type.None ? addTileTypeOverride : addTile.type;

                    if (hasTileRequirements && IsTileTypeMatch(addType))
                    {
                        change += 1f;
                    }
                    else if (hasAnimalRequirements && addTile.HasAnimalGroupsOfTypeInRange(animalTypes))
                    {
                        change += 1f;
                    } 
                    else if (hasNeighbourRequirements && IsNeighbourMatch(addTile))
                    {
                        change += 1f;
                    }
                }
                
                // An added tile and a removed tile that both match cancel out, and the current
                // value is returned unchanged.
                if (removeTile != null && IsTileHeightMatch(removeTile))
                {
                    if (hasTileRequirements && IsTileTypeMatch(removeTile.type))
                    {
                        change -= 1f;
                    }
                    else if (hasAnimalRequirements
                             && removeTile.HasAnimalGroupsOfTypeInRange(animalTypes))
                    {
                        change -= 1f;
                    }
                    else if (hasNeighbourRequirements && IsNeighbourMatch(removeTile))
                    {
                        change -= 1f;
                    }
                }

                // Change to need is sometimes multiplied by a configured factor
                // Can be greater than territory max to unsure projection reaches 100%
                if (change != 0f)
                {
                    change *= expansionProjectionMultiplier;
                    // Rounding to a whole tile count keeps the estimate on tile steps, since the
                    // inverse is only approximate.
                    var territoryCount =
                        Mathf.RoundToInt(GetInverseOfCurve(evaluationCurve,
                                             currentValue) * animalGroupData.territory.MaxTiles);
                    return this.evaluationCurve.Evaluate((territoryCount + change) 
                                                         / animalGroupData.territory.MaxTiles);
                }
            }
            
            return currentValue;
        }

        /// <summary>
        /// A basic linear curve. 
        /// </summary>
        /// <returns>
        /// A linear curve, value of needs are equal to the number of territory tiles divided by
        /// the maximum territory.
        /// </returns>
        public static AnimationCurve DefaultCurve()
        {
            // Used as the initializer of evaluationCurve, so each need gets its own new curve with
            // these three keys.
            return new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f),
                new Keyframe(.5f, .8f, 0f, 0f),
                new Keyframe(1f, 1f, 0f, 0f));
        }

        /// <summary>
        /// Finds the input whose curve value equals value by bisection between the first and last
        /// key times, for at most 1000 steps or until the interval is within precision. The search
        /// direction comes from whether the last key's value is above or below the first key's, and
        /// a target outside the curve's range converges to the nearer end; with DefaultCurve, 0.8
        /// comes back as about 0.5.
        /// </summary>
        public static float GetInverseOfCurve(AnimationCurve c, float value, float precision = 1e-6f)
        {
            float min = c.keys[0].time;
            float max = c.keys[c.keys.Length - 1].time;

            float val = (max + min) / 2f;
            float valueOut = c.Evaluate(val);

            int i = 0;
            float direction = Mathf.Sign(c.keys[c.keys.Length - 1].value - c.keys[0].value);

            while (i < 1000 && Mathf.Abs(min - max) > precision)
            {
                if ((valueOut - value) * direction > 0)
                {
                    max = val;
                }
                else
                {
                    min = val;
                }

                val = (max + min) / 2f;
                valueOut = c.Evaluate(val);
                i++;
            }

            return val;
        }
    }

    public static class AnimalNeedStateExtensions
    {
        /// <summary>
        /// Any other enum value throws instead of returning false.
        /// </summary>
        public static bool IsAdequateOrBetter(this AnimalNeed.State state)
        {
            return state switch
            {
                AnimalNeed.State.Poor => false,
                AnimalNeed.State.Adequate => true,
                AnimalNeed.State.Ideal => true,
                _ => throw new Exception($"Unsupported state {state}")
            };
        }
    }
}
