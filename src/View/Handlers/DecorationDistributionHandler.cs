/*
 * Scatters decorative props over every map cell when the scene loads, building one per-cell
 * decoration list for greenery and another for wasteland from the prop settings of the current
 * region. Awake samples random seed points, grows a cluster of cells around each and records the
 * decoration in each chosen cell. It lowers the surrounding spawn chances so later seeds avoid
 * crowded areas. LateStart then registers the wasteland decorations that carry a persistent-prop
 * component with the persistent props controller, on tiles that are currently wasteland. Greenery
 * lists are only handed out on request through GetGreeneryDecorationsFor.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Framework;
using UnityEngine;
using Utils;
using View.Decor;
using Random = UnityEngine.Random;

namespace View.Handlers
{
    public class DecorationDistributionHandler : MonoSingleton<DecorationDistributionHandler>, MonoBehaviourMethodExtensions.ILateStart
    {
        /// <summary>
        /// Indexed [x, z]; each cell holds every decoration placed there, duplicates included.
        /// </summary>
        private List<PrefabHolder.DistributedDecoration>[,] _greeneryVegetationMap;
        /// <summary>
        /// Probability in [0, 1] that a random seed landing on a cell is kept; starts at 1 and may
        /// go negative.
        /// </summary>
        private float[,] _greenerySpawnChances;
        
        private List<PrefabHolder.DistributedDecoration>[,] _wastelandDecorationMap;
        private float[,] _wastelandSpawnChances;

        public override void Awake()
        {
            base.Awake();
            _greeneryVegetationMap = new List<PrefabHolder.DistributedDecoration>[Config.GameConstants.MapSize, Config.GameConstants.MapSize];
            _greenerySpawnChances = new float[Config.GameConstants.MapSize, Config.GameConstants.MapSize];
            
            _wastelandDecorationMap = new List<PrefabHolder.DistributedDecoration>[Config.GameConstants.MapSize, Config.GameConstants.MapSize];
            _wastelandSpawnChances = new float[Config.GameConstants.MapSize, Config.GameConstants.MapSize];

            for (int x = 0; x < Config.GameConstants.MapSize; x++)
            {
                for (int z = 0; z < Config.GameConstants.MapSize; z++)
                {
                    _greeneryVegetationMap[x, z] = new List<PrefabHolder.DistributedDecoration>();
                    _greenerySpawnChances[x, z] = 1f;

                    _wastelandDecorationMap[x, z] = new List<PrefabHolder.DistributedDecoration>();
                    _wastelandSpawnChances[x, z] = 1f;
                }
            }

            foreach (var distributedProps in ScriptableObjectSingleton<DistributedPropConfig>.Instance.greeneryRegionProps)
            {
                // Only the first config entry matching the current region is used; the break below
                // ends the search after it.
                if (distributedProps.region != MonoSingleton<GameController>.Instance.Region) continue;
                foreach (var distributedProp in distributedProps.distributedDecorations)
                {
                    // The prop's spawn chance is divided by its largest cluster size, so bigger
                    // clusters get proportionally fewer seeds.
                    foreach (var point in GetRandomPoints(distributedProp.spawnChance / distributedProp.maxCluster))
                    {
                        CreateClusterAt(point, distributedProp, ref _greeneryVegetationMap, ref _greenerySpawnChances);
                    }
                }
                break;
            }

            foreach (var distributedProps in ScriptableObjectSingleton<DistributedPropConfig>.Instance.wastelandRegionProps)
            {
                if (distributedProps.region != MonoSingleton<GameController>.Instance.Region) continue;
                foreach (var distributedProp in distributedProps.distributedDecorations)
                {
                    foreach (var point in GetRandomPoints(distributedProp.spawnChance / distributedProp.maxCluster))
                    {
                        CreateClusterAt(point, distributedProp, ref _wastelandDecorationMap, ref _wastelandSpawnChances);
                    }
                }
                break;
            }
        }

        public override void LateStart()
        {
            base.LateStart();
            for (int x = 0; x < Config.GameConstants.MapSize; x++)
            {
                for (int z = 0; z < Config.GameConstants.MapSize; z++)
                {
                    // Runs after every Awake, so the map controller's tiles can be read; cells
                    // that are not wasteland keep their list but get no props.
                    if (MonoSingleton<MapController>.Instance.GetGameplayTile(x,z).type != Model.Type.Wasteland) continue;
                    foreach (var distPref in _wastelandDecorationMap[x,z])
                    {
                        // Only decorations whose first prefab has a persistent-prop component are
                        // registered. Each one gets a random offset of up to 0.25 on x and z
                        // inside the cell.
                        if(!distPref.prop.prefabs[0].GetComponent<PersistentProp>()) continue;
                        MonoSingleton<PersistentPropsController>.Instance.AddPropAt(distPref.prop, x, z, new Vector3(Random.Range(-.25f,.25f),0,Random.Range(-.25f,.25f)));
                    }
                }
            }
        }

        /// <summary>
        /// Picks random cells from the candidate cluster around the seed and removes each accepted
        /// one so it is not picked twice. Out-of-bounds picks are skipped without being removed.
        /// </summary>
        void CreateClusterAt(Vector2Int point, PrefabHolder.DistributedDecoration decoration, ref List<PrefabHolder.DistributedDecoration>[,] map, ref float[,] spawnChances)
        {
            var cluster = new List<Vector2Int>(Utils.CartesianUtils.GetClusterAt(point, decoration.clusterFalloff, 1, decoration.clusterDistance, new System.Random()));
            for(int i = 0; i < UnityEngine.Random.Range(decoration.minCluster, decoration.maxCluster + 1);i++)
            {
                var p = cluster[UnityEngine.Random.Range(0, cluster.Count)];
                if(CheckBounds(p.x, p.y))
                {
                    cluster.Remove(p);
                    map[p.x, p.y].Add(decoration);
                    if(spawnChances.Length > 0)
                    {
                        ReduceChanceAround(p, ref spawnChances);
                    }
                }
            }
        }

        void ReduceChanceAround(Vector2Int point, ref float[,] spawnChances)
        {
            // Covers the 3x3 block centred on the point, so the centre and its eight neighbours
            // all lose 0.6. After one hit a cell keeps 40 % of seeds; after two it is at -0.2 and,
            // since Random.value never drops below 0, it is never seeded again.
            for(int x = -1; x <= 1; x++)
            {
                for(int y = -1; y <= 1; y++)
                {
                    var checkPoint = new Vector2Int(point.x + x, point.y + y);
                    if(!CheckBounds(checkPoint.x, checkPoint.y)) continue;
                    spawnChances[checkPoint.x, checkPoint.y] -= .6f;
                }
            }
        }

        private HashSet<Vector2Int> GetRandomPoints(float density)
        {
            // Number of samples is cells times density, for example 10000 * 0.005 = 50 on a
            // 100x100 map. Rejected samples and repeats in the set mean fewer points come back.
            int amount = Mathf.RoundToInt(Config.GameConstants.MapSize * Config.GameConstants.MapSize * density);
            var points = new HashSet<Vector2Int>();
            for(int i = 0; i < amount;i++)
            {
                var point = new Vector2Int(UnityEngine.Random.Range(0, Config.GameConstants.MapSize), UnityEngine.Random.Range(0, Config.GameConstants.MapSize));
                if(UnityEngine.Random.value < _greenerySpawnChances[point.x, point.y])
                    points.Add(point);
            }
            return points;
        }

        public PrefabHolder.DistributedDecoration[] GetGreeneryDecorationsFor(int x, int z)
        {
            // Out-of-range cells give an empty array rather than throwing; otherwise a fresh copy
            // of the list is returned.
            if (!CheckBounds(x,z)) return Array.Empty<PrefabHolder.DistributedDecoration>();
            if (_greeneryVegetationMap[x, z] is null) return Array.Empty<PrefabHolder.DistributedDecoration>();
            return _greeneryVegetationMap[x, z].ToArray();
        }

        private bool CheckBounds(int x, int z)
        {
            return x >= 0 && x < Config.GameConstants.MapSize && z >= 0 && z < Config.GameConstants.MapSize;
        }
    }
}
