/*
 * Tracks a mission's three-stage progression and advances between stages based on what is on the
 * map. UpdateCurrentProgress first lets UpdateTier check whether the current tier's goal is met,
 * then recomputes only the active tier. Tier 1 uses the share of greenery and ocean tiles. Tier 2
 * uses per-type tile shares against difficulty-scaled targets. Tier 3 uses remaining recyclable
 * buildings, happy animal groups and, for city missions, rocket and seedbank progress. Serialize
 * must run before saving and Deserialize after loading, because the tier-2 dictionary is mirrored
 * through a list and the mission data is re-attached there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Controller;
using Data;
using Global;
using Model.Buildings;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Model.State
{
    [Serializable]
    public class ProgressionState
    {
        public int ProgressionTier
        {
            get
            {
                return progressionTier;
            }
        }
        public float Tier1Progress
        {
            get
            {
                // Ratio of the stored map share to the mission target, so 1 means done; e.g. a
                // 0.45 share of green or ocean tiles on a 0.45-target mission gives 1.0. The
                // stored share is refreshed only by UpdateTier1Progress.
                return tier1Progress / Tier1Target;
            }
        }
        public float Tier1Target
        {
            get
            {
                return CalcTier1Target();
            }
        }
        
        public float Tier2Progress(Type type)
        {
            // Indexes the dictionary directly, so the type must have been registered through
            // InitTier2Types or restored by Deserialize, otherwise the lookup throws
            // KeyNotFoundException.
            return _tier2Progress[type] / Tier2SingleTarget(type);
        }
        public Dictionary<Type, float> Tier2ProgressDict
        {
            get
            {
                // Returns the live dictionary itself, so edits made by callers change this state.
                return _tier2Progress;
            }
        }
        public float Tier2SingleTarget(Type type)
        {
            return CalcTier2SingleTarget(type);
        }

        public float Tier3AnimalHappinessProgress
        {
            get
            {
                return tier3AnimalHappinessProgress;
            }

        }

        public int Tier3HappyAnimalGroupsTarget
        {
            get
            {
                return _tier3HappyAnimalGroupsTarget;
            }
        }
        
        public int Tier3HappyAnimalGroupsCurrent
        {
            get
            {
                return _tier3HappyAnimalGroupsCurrent;
            }
        }

        public int Tier3RecyclingCount
        {
            get
            {
                return tier3RecyclingCount;
            }
        }
        
        public int Tier3RecyclingMax
        {
            get
            {
                return tier3RecyclingMax;
            }
        }
        
        public float Tier3RecyclingProgress
        {
            get
            {
                // tier3RecyclingMax is the highest recyclable count seen, so progress is the
                // fraction removed since that peak; e.g. a peak of 8 with 2 left gives 1 - 0.25 =
                // 0.75. If no recyclables were ever seen, the goal counts as met.
                if(tier3RecyclingMax > 0)
                {
                    return Mathf.Clamp01(1 - (tier3RecyclingCount / (float)tier3RecyclingMax));
                }
                return 1;
            }
        }

        public void SetRequiredActiveAnimalCount(int animalCount)
        {
            
        }

        [SerializeField] private int progressionTier = 1; // Start at 1, which means no tiers are done yet.

        
        [SerializeField] private float tier1Progress;
        /// <summary>
        /// Unity does not serialize dictionaries, so Serialize and Deserialize copy this through
        /// tier2ProgressSerialized. Values are raw map shares, not ratios to the target.
        /// </summary>
        private Dictionary<Type, float> _tier2Progress = new Dictionary<Type, float>();
        [SerializeField] private List<Tier2TypesSerialized> tier2ProgressSerialized;
        [SerializeField] private float tier3AnimalHappinessProgress;

        /// <summary>
        /// Derived from mission data and difficulty by UpdateTier3AnimalHappinessTarget, and kept
        /// at 1 or more. It is not serialized, so it is rebuilt whenever that method recomputes.
        /// </summary>
        private int _tier3HappyAnimalGroupsTarget;
        /// <summary>
        /// Multiplier used for the last target calculation; it is compared on each call so the
        /// target is recomputed only when difficulty changes.
        /// </summary>
        private float _tier3HappyAnimalGroupsTargetMultiplier;
        private int _tier3HappyAnimalGroupsCurrent;
        /// <summary>
        /// Current number of buildings that must be removed before liftoff; tier3RecyclingMax keeps
        /// the peak of this count.
        /// </summary>
        [SerializeField] private int tier3RecyclingCount;
        [SerializeField] private int tier3RecyclingMax;

        /// <summary>
        /// Only the two city missions get a Tier3CityProgress; for others it stays null and the
        /// city-specific goals are never filled. The animal target is computed here so it is valid
        /// before the first tier-3 update.
        /// </summary>
        public ProgressionState(MissionData missionData)
        {
            _missionData = missionData;

            if (_missionData.mission == Mission.CoastalCity || _missionData.mission == Mission.IslandCity)
            {
                cityTier3Progress = new Tier3CityProgress();
            }

            UpdateTier3AnimalHappinessTarget();
        }

        public void Serialize()
        {
            // A new list replaces the old one, so entries no longer in the dictionary are not
            // saved.
            tier2ProgressSerialized = new List<Tier2TypesSerialized>();
            foreach (var pair in _tier2Progress)
            {
                tier2ProgressSerialized.Add(new Tier2TypesSerialized {type = pair.Key, value = pair.Value});
            }
        }

        public void Deserialize(MissionData missionData)
        {
            _missionData = missionData;

            // Add throws on a repeated type, so the serialized list must hold each type once;
            // Serialize, which writes it from a dictionary, meets that rule.
            _tier2Progress = new Dictionary<Type, float>();
            foreach (var serializedType in tier2ProgressSerialized)
            {
                _tier2Progress.Add(serializedType.type, serializedType.value);
            }
        }

        public ProgressionState GetCopyOfState()
        {
            // The constructor recreates city progress and the animal target, and every field is
            // then overwritten below. The mission data reference is shared with the copy, not
            // duplicated.
            ProgressionState data = new ProgressionState(_missionData);
            data.progressionTier = progressionTier;
            data.tier1Progress = tier1Progress;
            // A fresh dictionary means that updating the copy leaves this state's tier-2 values
            // untouched.
            data._tier2Progress = new Dictionary<Type, float>();
            foreach (var pair in _tier2Progress)
            {
                data._tier2Progress[pair.Key] = pair.Value;
            }

            data._tier3HappyAnimalGroupsTarget = _tier3HappyAnimalGroupsTarget;
            data._tier3HappyAnimalGroupsTargetMultiplier = _tier3HappyAnimalGroupsTargetMultiplier;
            data._tier3HappyAnimalGroupsCurrent = _tier3HappyAnimalGroupsCurrent;
            data.tier3AnimalHappinessProgress = tier3AnimalHappinessProgress;
            data.tier3RecyclingCount = tier3RecyclingCount;
            data.tier3RecyclingMax = tier3RecyclingMax;
            if (cityTier3Progress != null)
            {
                // The copy constructor keeps the copy's city progress independent of this one.
                data.cityTier3Progress = new Tier3CityProgress(cityTier3Progress);
            }
            
            return data;
        }

        /// <summary>
        /// Four per-goal progress values for city missions; each is written by UpdateTier3Progress
        /// and read through GetProgressForTier3City.
        /// </summary>
        [Serializable]
        public class Tier3CityProgress
        {
            [SerializeField] public float recyclingProgress;
            [SerializeField] public float animalHappinessProgress;
            [SerializeField] public float rocketProgress;
            [SerializeField] public float seedbankProgress;

            public Tier3CityProgress()
            {
                recyclingProgress = 0;
                animalHappinessProgress = 0;
                rocketProgress = 0;
                seedbankProgress = 0;
            }

            public Tier3CityProgress(Tier3CityProgress other)
            {
                recyclingProgress = other.recyclingProgress;
                animalHappinessProgress = other.animalHappinessProgress;
                rocketProgress = other.rocketProgress;
                seedbankProgress = other.seedbankProgress;
            }
        }

        /// <summary>
        /// Pair form of a tier-2 dictionary entry so the Unity serializer can store it in a list.
        /// </summary>
        [Serializable]
        private struct Tier2TypesSerialized
        {
            public Type type;
            public float value;
        }
        
        /// <summary>
        /// Selects which Tier3CityProgress field GetProgressForTier3City returns.
        /// </summary>
        [Serializable]
        public enum Tier3ProgressionType
        {
            Recycling,
            Animals,
            Rocket,
            Seedbank
        }

        public Tier3CityProgress CityTier3Progress
        {
            get
            {
                return cityTier3Progress;
            }
        }
        [SerializeField] private Tier3CityProgress cityTier3Progress;
        
        private float CalcTier1Target()
        {
            // Share of all map tiles that must be greenery or ocean to finish tier 1.
            if (_missionData.mission == Mission.PolarVolcano || _missionData.mission == Mission.CoastalCity)
            {
                return 0.45f;
            }
            return 0.5f;
        }

        private float BuildingCostMultiplier
        {
            get
            {
                // Difficulty stores the multiplier as a percentage; e.g. 120 becomes 1.2, while
                // 200 is clamped to 1.5 and 50 is raised to 0.85.
                return Mathf.Clamp(MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier / 100.0f, 0.85f, 1.5f);
            }
        }
        
        /// <summary>
        /// Target share of the map for one tier-2 type; e.g. on TropicalIsland with a cost
        /// multiplier of 1.2 and no mission override, the target is 0.085 × 1.2 × 1 = 0.102.
        /// </summary>
        private float CalcTier2SingleTarget(Type type)
        {
            float customMultiplier = 1f;

            if (_missionData.tier2TargetMultiplier.ContainsKey(type))
            {
                customMultiplier = _missionData.tier2TargetMultiplier[type];
            }

            if (_missionData.mission == Mission.PolarVolcano || 
                _missionData.mission == Mission.TropicalIsland ||
                _missionData.mission == Mission.TemperateQuarry ||
                _missionData.mission == Mission.CoastalCity || _missionData.mission == Mission.IslandCity)
            {
                return 0.085f * BuildingCostMultiplier * customMultiplier;
            }
            return 0.1f * BuildingCostMultiplier * customMultiplier;
        }

        private float CalcTier3Target()
        {
            if (_missionData.mission == Mission.PolarVolcano || _missionData.mission == Mission.CoastalCity)
            {
                return 0.45f;
            }
            return 0.5f;
        }

        public void UpdateTier()
        {
            // Advances at most one tier per call and never past 3. It reads the values stored by
            // earlier progress updates, so the checks use the last computed progress.
            if (progressionTier == 1 && Tier1Progress >= 1)
            {
                Debug.Log("Update tier to 2");
                progressionTier = 2;
            }
            else if (progressionTier == 2 && GetTotalTier2Progress() >= 1)
            {
                Debug.Log("Update tier to 3");
                progressionTier = 3;
            }
        }

        public void ChangeProgressionTier(int newTier)
        {
            Debug.Log("Changing progression tier with cheats to " + newTier);
            // Any value is accepted; a tier outside 1 to 3 makes UpdateCurrentProgress return
            // without updating any progress.
            progressionTier = newTier;
        }

        // Data not state should not be in the save game of course, but the way it's made it is good this way.
        private MissionData _missionData;

        public void UpdateCurrentProgress(GameState gameState, bool isProjection = false)
        {
            // The tier change is checked before the refresh, so after a promotion the new tier's
            // progress is computed in this same call.
            UpdateTier();

            switch (progressionTier)
            {
                default:
                    return;
                case 1:
                    UpdateTier1Progress(gameState);
                    return;
                case 2:
                    UpdateTier2Progress(gameState);
                    return;
                case 3:
                    UpdateTier3Progress(gameState, isProjection);
                    return;
            }
        }

        public void UpdateTier1Progress(GameState gameState)
        {
            // Greenery and Ocean have no entry in GetTypesAndMultipliersForInputType, so this is a
            // plain sum of both tile counts.
            int count = GetCountOfTypes(gameState.mapState, Type.Greenery, Type.Ocean);
            tier1Progress = (float) count / (float) (GameConstants.MapSize * GameConstants.MapSize);
        }

        public void UpdateTier2Progress(GameState gameState)
        {
            // Iterates over a snapshot of the keys because values are assigned inside the loop.
            foreach (Type type in _tier2Progress.Keys.ToArray())
            {
                int count = GetCountOfTypes(gameState.mapState, type);
                // progress is the share relative to the target and is used only for the 0.9
                // threshold; the stored value stays the raw share.
                float progress = (float)count / (float) (GameConstants.MapSize * GameConstants.MapSize) / Tier2SingleTarget(type);
                
                // fake the progress to be higher than it actually is for types other than bamboo/sunflower.
                _tier2Progress[type] = (float) count / (float) (GameConstants.MapSize * GameConstants.MapSize);
                // Example: a target of 0.085 and a raw share of 0.08 give progress 0.94, so the
                // stored value becomes 0.0935. GetTotalTier2Progress caps it at 0.085, counting
                // that type as complete. Sunflower and Bamboo must reach their full target.
                if (type != Type.Sunflower && type != Type.Bamboo && progress > 0.9f)
                {
                    _tier2Progress[type] = Tier2SingleTarget(type) * 1.1f;
                }
            }
        }

        // Realtime based
        public void UpdateTier3Progress(GameState gameState, bool isProjection)
        {
            // Recounted from the map on each update. The peak is kept so that
            // Tier3RecyclingProgress measures removals against the most recyclables ever present.
            tier3RecyclingCount = GetRecyclableCount(gameState.mapState);
            if(tier3RecyclingMax < tier3RecyclingCount)
            {
                tier3RecyclingMax = tier3RecyclingCount;
            }
            
            // Called on every tier-3 update so that a difficulty change takes effect at once.
            UpdateTier3AnimalHappinessTarget();

            if (MonoSingleton<AnimalController>.Instance.HasAnimalsOnMap)
            {
                _tier3HappyAnimalGroupsCurrent = MonoSingleton<AnimalController>.Instance.AnimalState.GetGroups().Count(
                    group => group.GetCurrentHappinessState() == AnimalNeed.State.Ideal);
            }
            else
            {
                // With no animals on the map, the animal goal counts as met, giving progress 1.
                _tier3HappyAnimalGroupsCurrent = _tier3HappyAnimalGroupsTarget;
            }

            // The ratio can exceed 1 when more groups are happy than the target requires.
            tier3AnimalHappinessProgress =
                (float) _tier3HappyAnimalGroupsCurrent / (float) _tier3HappyAnimalGroupsTarget;

            if (cityTier3Progress != null)
            {
                cityTier3Progress.recyclingProgress = Tier3RecyclingProgress;
                cityTier3Progress.animalHappinessProgress = tier3AnimalHappinessProgress;

                // Keeps the highest-valued rocket-stage type placed, comparing the types by their
                // enum values.
                Type specialType = Type.None;
                foreach (Type type in gameState.specialBuildingsPlaced)
                {
                    if (type.IsRocketStage())
                    {
                        specialType = (Type) Mathf.Max((int) specialType, (int) type);
                    }
                }

                // Offsets the highest stage's enum value by a constant and scales it by one ninth.
                // If no rocket stage has been placed, specialType stays Type.None.
                int rocketNumber = (int) specialType - 313;
                cityTier3Progress.rocketProgress = rocketNumber / 9.0f;
                cityTier3Progress.seedbankProgress = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState
                    .seedbankState.GetOverallProgress();
            }
        }

        private void UpdateTier3AnimalHappinessTarget()
        {
            // Difficulty percentage as a fraction; e.g. 120 becomes 1.2.
            float animalHappinessMultiplier = MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.difficultyState.animalHappinessGoalMultiplier / 100.0f;
            
            // Caches on the multiplier, so repeated calls with unchanged difficulty return at
            // once.
            if (_tier3HappyAnimalGroupsTargetMultiplier == animalHappinessMultiplier)
            {
                return;
            }
            
            // Example: a mission target of 5 at 1.2 gives RoundToInt(6) = 6 groups.
            _tier3HappyAnimalGroupsTarget =
                Mathf.Max(1, Mathf.RoundToInt(_missionData.animalHappinessTarget * animalHappinessMultiplier));
            _tier3HappyAnimalGroupsTargetMultiplier = animalHappinessMultiplier;
            
            int animalCounter = 0;
            // Sums the animals that can form groups, skipping types with no group data or with a
            // count of zero or less.
            foreach (KeyValuePair<AnimalType, int> animalPair in _missionData.animalsPresent)
            {
                AnimalType type = animalPair.Key;
                int count = animalPair.Value;

                // Skip animals that don't have AnimalGroupData
                if (count <= 0 || AnimalGroupFactory.GetAnimalGroupDataForType(type) == null)
                {
                    continue;
                }

                animalCounter += count;
            }

            // Example continued: 7 eligible animals with a buffer of 2 leave 5, so the target of 6
            // is lowered to 5 below.
            if (_missionData.animalHappinessTargetBuffer > 0)
            {
                animalCounter -= _missionData.animalHappinessTargetBuffer;
            }
            
            // Keeps the cap at 1 or more, so the target stays at least 1 and the happiness ratio
            // always has a non-zero divisor.
            if (animalCounter <= 0)
            {
                animalCounter = 1;
            }

            if (_tier3HappyAnimalGroupsTarget > animalCounter)
            {
                _tier3HappyAnimalGroupsTarget = animalCounter;
            }
        }

        public float GetProgressForTier3City(Tier3ProgressionType progressionType)
        {
            // cityTier3Progress exists only for CoastalCity and IslandCity, so this is meant for
            // those missions. Each value is floored at 0.
            switch (progressionType)
            {
                case Tier3ProgressionType.Recycling:
                    return Mathf.Max(0, cityTier3Progress.recyclingProgress);
                case Tier3ProgressionType.Animals:
                    return Mathf.Max(0, cityTier3Progress.animalHappinessProgress);
                case Tier3ProgressionType.Rocket:
                    return Mathf.Max(0, cityTier3Progress.rocketProgress);
                case Tier3ProgressionType.Seedbank:
                    return Mathf.Max(0, cityTier3Progress.seedbankProgress);
                default:
                    return 0;
            }
        }

        public void InitTier2Types(params Type[] types)
        {
            // Replaces any earlier types and resets their progress to 0; a type listed twice makes
            // Add throw.
            _tier2Progress = new Dictionary<Type, float>();
            foreach (var type in types)
            {
                _tier2Progress.Add(type, 0);
            }
        }

        public float GetTotalTier2Progress()
        {
            float total = 0;
            float targetTotal = 0;

            foreach (var pair in _tier2Progress)
            {
                // Each type contributes at most its own target, so a surplus on one type cannot
                // make up for a shortfall on another. Example: targets of 0.1 and 0.1 with shares
                // of 0.15 and 0.05 give (0.1 + 0.05) / 0.2 = 0.75.
                total += Mathf.Min(pair.Value, Tier2SingleTarget(pair.Key));
                targetTotal += Tier2SingleTarget(pair.Key);
            }

            return total / targetTotal;
        }

        public int GetCountOfTypes(MapState mapState, params Type[] types)
        {
            // Sunflower overrides every other type in the call: the result comes only from the
            // Heliocage count scaled by the building cost multiplier; e.g. 2 Heliocages at 1.0
            // give 62.
            if (types.Contains(Type.Sunflower))
            {
                return Mathf.RoundToInt((mapState.CountOfType(Type.Heliocage) * 31) * BuildingCostMultiplier);
            }

            foreach (Type type in types)
            {
                // The first type that has a mapping decides the result, and any later types are
                // ignored; e.g. Kelp with 10 tiles yields 20.
                Dictionary<Type, int> dict = GetTypesAndMultipliersForInputType(type);
                if (dict != null)
                {
                    int returnCount = 0;
                    foreach (var pair in dict)
                    {
                        returnCount += mapState.CountOfType(pair.Key) * pair.Value;
                    }

                    return returnCount;
                }
            }

            // Default return
            int overallCount = 0;
            // Reached only when no type has a mapping; each tile counts once.
            foreach (Type type in types)
            {
                overallCount += mapState.CountOfType(type);
            }

            return overallCount;
        }

        public Dictionary<Type, int> GetTypesAndMultipliersForInputType(Type inputType)
        {
            // Returns which tile types count toward the input type and how much each tile is
            // worth; null means only the input type itself is counted.
            if (inputType == Type.Forest || inputType == Type.ForestGround)
            {
                return new Dictionary<Type, int>()
                {
                    {Type.Forest, 1},
                    {Type.ForestGround, 1}
                };
            }

            if (inputType == Type.Beach || inputType == Type.BeachVegetation)
            {
                return new Dictionary<Type, int>()
                {
                    {Type.Beach, 1},
                    {Type.BeachVegetation, 1}
                };
            }

            if (inputType == Type.Kelp)
            {
                return new Dictionary<Type, int>()
                {
                    {Type.Kelp, 2}
                };
            }

            if (inputType == Type.DeciduousForest || inputType == Type.DeciduousForestConcrete)
            {
                return new Dictionary<Type, int>()
                {
                    {Type.DeciduousForest, 1},
                    {Type.DeciduousForestConcrete, 1}
                };
            }

            if (inputType == Type.Sunflower)
            {
                return new Dictionary<Type, int>()
                {
                    {Type.Sunflower, 1},
                    {Type.Heliocage, 27}
                };
            }

            if (inputType == Type.Bamboo)
            {
                // For these missions, bamboo buildings count as several bamboo tiles scaled by
                // building cost; e.g. at 1.2 a nursery in CoastalCity counts RoundToInt(12) = 12.
                if (_missionData.mission == Mission.CoastalCity)
                {
                    return new Dictionary<Type, int>()
                    {
                        {Type.BambooNursery, Mathf.RoundToInt(10 * BuildingCostMultiplier)},
                        {Type.SkyscraperBamboo, Mathf.RoundToInt(10 * BuildingCostMultiplier)},
                        {Type.Bamboo, 1}
                    };
                }

                if (_missionData.mission == Mission.ContinentalOutskirt)
                {
                    return new Dictionary<Type, int>()
                    {
                        {Type.BambooNursery, Mathf.RoundToInt(12 * BuildingCostMultiplier)},
                        {Type.SkyscraperBamboo, Mathf.RoundToInt(12 * BuildingCostMultiplier)},
                        {Type.Bamboo, 1}
                    };
                }

                if (_missionData.mission == Mission.IslandCity)
                {
                    return new Dictionary<Type, int>()
                    {
                        {Type.BambooNursery, Mathf.RoundToInt(10 * BuildingCostMultiplier)},
                        {Type.SkyscraperBamboo, Mathf.RoundToInt(10 * BuildingCostMultiplier)},
                        {Type.Bamboo, 1}
                    };
                }

                return new Dictionary<Type, int>()
                {
                    {Type.Bamboo, 1}
                };
            }

            return null;
        }
        
        private int GetRecyclableCount(MapState mapState)
        {
            int count = 0;

            // Null entries in the building list are skipped.
            foreach (Building building in mapState.Buildings)
            {
                if (building == null)
                {
                    continue;
                }

                if (building.Type.MustBeRemovedBeforeLiftoff())
                {
                    ++count;
                }
            }

            return count;
        }
    }
}
