/*
 * Singleton asset holding building, decoration, tree, recycler and water prefabs. OnEnable turns
 * the serialized config arrays into three dictionaries: one keyed by building type, and two keyed
 * by footprint for burnt and rubble buildings. GetBuildingPrefabFromType picks among these
 * dictionaries and a separate excavator prefab. Each dictionary is built only while it is null.
 * The other helpers pick random prefabs from serialized arrays with UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using Controller;
using Framework;
using Lib.Recyclers;
using Model;
using Model.Buildings;
using OneLine;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Buildings;
using View.Effects;
using View.Tiles;
using Random = UnityEngine.Random;
using Type = Model.Type;

namespace Data
{
    [CreateAssetMenu(fileName = "New Prefab Holder", menuName = "Terra Nil/New Prefab Holder")]
    public class PrefabHolder : ScriptableObjectSingleton<PrefabHolder>
    {
        /// <summary>
        /// Group of interchangeable prefabs that share one tile size.
        /// </summary>
        [Serializable]
        public struct PropWithSize
        {
            public GameObject[] prefabs;
            public Vector2Int size;

            public readonly GameObject GetRandomPrefab()
            {
                // The int overload of Random.Range excludes its maximum, so the index runs from 0
                // to Length-1, and the array must not be empty.
                return prefabs[Random.Range(0, prefabs.Length)];
            }
        }

        [Serializable]
        private struct BurntBuildingPrefabConfig
        {
            public int footprint;
            public ViewBuilding prefab;
        }
        
        [Serializable]
        public struct DistributedDecoration
        {
            public PropWithSize prop;
            public float spawnChance;

            /// <summary>
            /// FormerlySerializedAs keeps values saved under the older min and max names.
            /// </summary>
            [Tooltip("Inclusive")]
            [FormerlySerializedAs("min")]
            public int minCluster;

            [Tooltip("Inclusive")]
            [FormerlySerializedAs("max")]
            public int maxCluster;

            [Tooltip("Inclusive")]
            public float minScale;

            [Tooltip("Inclusive")]
            public float maxScale;

            public float clusterFalloff;
            public int clusterDistance;
        }

        [Serializable]
        public struct GreeneryIdealVegetationForRegion
        {
            public Region region;
            public VegetationGrowAnim[] vegetationGrowAnims;
        }

        [Serializable]
        public struct RecyclerPrefabs
        {
            public WaterRecycler waterRecyclerPrefab;
            public AirRecycler airRecyclerPrefab;
        }

        [Serializable]
        private struct ViewBuildingPrefabConfig
        {
            public Type type;
            public ViewBuilding prefab;
        }

        [Serializable]
        private struct ViewTileTypeLinkConfig
        {
            public Type type;
            public GameObject prefab;
            public Type[] linkedTypes;
        }

        /// <summary>
        /// Odin serializes this private array, and OnEnable copies it into _buildingTypeLookup.
        /// </summary>
        [OdinSerialize] private ViewBuildingPrefabConfig[] buildingTypeConfig;
        private Dictionary<Type, ViewBuilding> _buildingTypeLookup;
        
        [SerializeField]
        private ViewBuilding smallExcavator;
        
        [Space]
        [OneLineWithHeader]
        [SerializeField]
        private BurntBuildingPrefabConfig[] burntBuildingConfig;

        [OneLineWithHeader]
        [SerializeField]
        private BurntBuildingPrefabConfig[] rubbleBuildingConfig;

        [OneLine]
        [SerializeField]
        public PropWithSize treePrefab;

        [SerializeField]
        public RecyclerPrefabs recyclerPrefabs;
        
        [SerializeField]
        public DistributedDecoration[] greeneryVegetationPrefabs;
        
        [SerializeField]
        public DistributedDecoration[] persistentWastelandProps;
        
        [SerializeField]
        public GameObject oceanSwellPrefab;

        public GreeneryIdealVegetationForRegion[] idealGreeneryVegetationForRegions;

        public WaterCubeMorpher waterCubeMorpherPrefab;
        
        private Dictionary<int, ViewBuilding> _burntBuildingLookup;
        private Dictionary<int, ViewBuilding> _rubbleBuildingLookup;

        private void OnEnable()
        {
            if (_buildingTypeLookup == null)
            {
                _buildingTypeLookup = new Dictionary<Type, ViewBuilding>();
                foreach (ViewBuildingPrefabConfig config in buildingTypeConfig)
                {
                    // Indexer assignment lets a later entry for the same type replace an earlier
                    // one instead of throwing.
                    _buildingTypeLookup[config.type] = config.prefab;
                }
            }

            if (_burntBuildingLookup == null)
            {
                _burntBuildingLookup = new Dictionary<int, ViewBuilding>();
                foreach (BurntBuildingPrefabConfig burntBuildingPrefabConfig in burntBuildingConfig)
                {
                    // As above, a repeated footprint keeps the last prefab.
                    _burntBuildingLookup[burntBuildingPrefabConfig.footprint] = burntBuildingPrefabConfig.prefab;
                }
            }

            if (_rubbleBuildingLookup == null)
            {
                _rubbleBuildingLookup = new Dictionary<int, ViewBuilding>();
                foreach (BurntBuildingPrefabConfig burntBuildingPrefabConfig in rubbleBuildingConfig)
                {
                    _rubbleBuildingLookup[burntBuildingPrefabConfig.footprint] =
                        burntBuildingPrefabConfig.prefab;
                }
            }
        }

        public ViewBuilding GetBuildingPrefabFromType(Type type, int footprint = 0)
        {
            // Once a research center has been placed, excavators use the smaller prefab whatever
            // the footprint.
            if (type == Type.Excavator && GameController.Instance.GameState.hasResearchCenterBeenPlaced)
                return smallExcavator;

            // Burnt and rubble types look up by footprint only when one is given. A footprint of 0
            // falls through to the type lookup, so Rubble with footprint 0 returns
            // _buildingTypeLookup[Rubble].
            if (type == Type.BurntBuilding && footprint != 0)
                return _burntBuildingLookup[footprint];

            if (type == Type.Rubble && footprint != 0)
                return _rubbleBuildingLookup[footprint];

            // The clean-water and lagoon rubble variants share the rubble footprint table.
            if (type == Type.RubbleCleanWater && footprint != 0)
                return _rubbleBuildingLookup[footprint];

            if (type == Type.RubbleLagoon && footprint != 0)
                return _rubbleBuildingLookup[footprint];

            // The dictionary indexers throw KeyNotFoundException for a type or footprint that was
            // not configured.
            return _buildingTypeLookup[type];
        }
        
        public VegetationGrowAnim GetRandomIdealGreeneryVegetationForRegion(Region region)
        {
            // The first entry whose region matches wins, and a random grow animation is taken from
            // it. Null is returned when no region matches.
            foreach (GreeneryIdealVegetationForRegion greeneryIdealVegetationForRegion in idealGreeneryVegetationForRegions)
            {
                if (greeneryIdealVegetationForRegion.region == region)
                    return greeneryIdealVegetationForRegion.vegetationGrowAnims[Random.Range(0, greeneryIdealVegetationForRegion.vegetationGrowAnims.Length)];
            }

            return null;
        }
    }
}
