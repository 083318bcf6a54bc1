/*
 * Per-mission settings: the region, map size and generator, tier 2 and animal targets, the
 * building lists for each tier, forced unlocks and tile type overrides. Odin serializes the
 * interface-typed generator and the dictionaries.
 */
using System.Collections.Generic;
using Lib.View;
using MapGeneration.Generators;
using Model;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "New Mission Data", menuName = "Terra Nil/New Mission Data")]
    public class MissionData : SerializedScriptableObject
    {
        /// <summary>
        /// Static, so a value other than None replaces the region of every MissionData; None lets
        /// each asset use its own serialized region.
        /// </summary>
        public static Region RegionOverride = Region.None;
        
        public Mission mission;
        [SerializeField] Region region = Region.None;
        /// <summary>
        /// For example, with RegionOverride left at None each mission reports its own region, and
        /// once it is set every mission reports that override.
        /// </summary>
        public Region Region => RegionOverride != Region.None ? RegionOverride : region;
        public Sprite missionIcon;
        public int mapSize = 64;

        [OdinSerialize]
        public IGenerator mapGenerator;
        [OdinSerialize]
        public Dictionary<Model.Type, float> tier2TargetMultiplier = new Dictionary<Model.Type, float>();

        [OdinSerialize] public Dictionary<AnimalType, int> animalsPresent = new Dictionary<AnimalType, int>();
        
        [Tooltip("This is the T3 animal goal target number of ideally happy groups, on normal difficulty before multipliers")]
        public int animalHappinessTarget = 10;

        [Tooltip("The T3 animal happiness target after multipliers will be limited by total and further reduced by this buffer amount so you don't need to get every last animal group possible")]
        public int animalHappinessTargetBuffer = 2;

        public Model.Type[] tier2Types;
        public Model.State.ClimateData climateData;
        public Model.Type[] tier1Buildings;
        public Model.Type[] tier2Buildings;
        public Model.Type[] tier3Buildings;
        public Model.Type[] climateBuildings;

        public Model.Type[] toForceUnlockWhenMissionStarts;
        public Model.Type[] toForceUnlockWhenTier2Starts;
        public Model.Type[] toForceUnlockWhenTier3Starts;
        public MeshCombinerType[] meshCombinersToUse;
        public Dictionary<Model.Type, Model.Type> tileTypeOverride;
        public GameObject overheadBirdsPrefabOverride;
        /// <summary>
        /// Checks the tier 1, 2 and 3 lists and then the climate list, returning on the first
        /// match; a null climateBuildings list is skipped.
        /// </summary>
        public bool HasBuilding(Model.Type buildingType)
        {
            foreach (var bt in tier1Buildings)
            {
                if (bt == buildingType)
                    return true;
            }
            
            foreach (var bt in tier2Buildings)
            {
                if (bt == buildingType)
                    return true;
            }
            
            foreach (var bt in tier3Buildings)
            {
                if (bt == buildingType)
                    return true;
            }
            if (climateBuildings != null)
            {
                foreach (var bt in climateBuildings)
                {
                    if (bt == buildingType)
                        return true;
                }
            }

            return false;
        }
    }
}
