/*
 * Scatters climate-dependent plants around this object. Start makes two random choices once: which
 * of the configured offsets may ever hold a plant, and which prefabs suit the object's Y rotation.
 * It then starts a repeating SpawnLoop. On each tick, if the named climate blackboard flag is set
 * and the condition holds, each remaining location has a small chance to start a delayed
 * SpawnPlant coroutine. A location that starts one is removed, so each location grows at most one
 * plant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using Model;
using QFSW.QC;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace View.Decor
{
    public class ClimateVegetationSpawner : SerializedMonoBehaviour
    {
        [SerializeField] private List<PrefabInfo> possibleObjects;
        [SerializeField] private List<SpawnInfo> possibleSpawnLocations;
        [SerializeField] private float spawnChance;
        [SerializeField] private float allowedOffset;
        [SerializeField] private string thresholdToWatch;
        [SerializeField] private bool scaleUp;
        [SerializeField] private float scaleUpTime;
        /// <summary>
        /// Unity cannot serialize this type, so Odin's serializer stores it in place of Unity's.
        /// </summary>
        [NonSerialized, OdinSerialize] private ClimateDecorConditions.ClimateDecorCondition conditionToCheck;
        [SerializeField] private bool mustBeAboveNum;
        [SerializeField] private float mustBeAbove;
        [SerializeField] private float delay;

        /// <summary>
        /// World-space positions picked in Start; entries are removed as they are used.
        /// </summary>
        private List<SpawnInfo> _validSpawnLocations;
        private ChooseBag<PrefabInfo> _weightedPrefabs;

        [Serializable] private struct PrefabInfo
        {
            public GameObject prefab;
            public float minScale;
            public float maxScale;
            public float weighting;
            public bool isRestrictedToYRotation;
            /// <summary>
            /// Compared with the transform's Euler Y, which Unity reports in [0, 360), so a value
            /// such as -90 never matches a rotation of 270.
            /// </summary>
            public int applicableYRotation;
        }

        [Serializable] private struct SpawnInfo
        {
            public Vector3 pos;
        }

        private void Start()
        {
            _validSpawnLocations = new List<SpawnInfo>();
            foreach (SpawnInfo spawnInfo in possibleSpawnLocations)
            {
                // Local offsets are rotated and translated into world space once; moving the
                // object later does not move these positions.
                Vector3 realPos = transform.position + transform.rotation * spawnInfo.pos;

                SpawnInfo validSpawn = new()
                {
                   pos = realPos
                };

                // Each location survives with probability spawnChance, e.g. 0.3 keeps about 3 of
                // 10; with mustBeAboveNum set, positions below mustBeAbove are dropped as well.
                if (Random.value < spawnChance)
                {
                    if (!(mustBeAboveNum && validSpawn.pos.y < mustBeAbove))
                    {
                        _validSpawnLocations.Add(validSpawn);
                    }
                }
            }

            List<ChooseBag<PrefabInfo>.BagElement> bagElements = new();

            foreach (PrefabInfo obj in possibleObjects)
            {
                // Unrestricted prefabs always enter the bag; restricted ones only when the
                // rotation matches, e.g. a spawner turned 90 degrees accepts applicableYRotation
                // 90.
                if (!obj.isRestrictedToYRotation ||
                    Mathf.Approximately(transform.rotation.eulerAngles.y, obj.applicableYRotation))
                {
                    bagElements.Add(new ChooseBag<PrefabInfo>.BagElement(obj.weighting, obj));
                }
            }

            // With no usable prefab the loop is never started, so _weightedPrefabs stays unset and
            // SpawnPlant never runs.
            if (bagElements.Count > 0)
            {
                _weightedPrefabs = new ChooseBag<PrefabInfo>(new System.Random(), bagElements.ToArray());
            
                // A random first delay of 1 to 3 seconds staggers spawners, then the loop runs
                // about three times a second.
                InvokeRepeating(nameof(SpawnLoop), Random.Range(1.0f, 3.0f), 0.333f);   
            }
        }

        private void SpawnLoop()
        {
            if(_validSpawnLocations.Count == 0) return;
            // Ticks do nothing until the game controller exists and the watched climate threshold
            // is reached.
            if(!MonoSingleton<GameController>.Instance) return;
            if(!MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue(thresholdToWatch))
                return;
            if (!conditionToCheck.CheckValidity(gameObject)) return;
            
            List<SpawnInfo> spawnList = new List<SpawnInfo>();
            foreach (SpawnInfo spawnInfo in _validSpawnLocations)
            {
                // 10 percent per location per tick; at 0.333 s per tick a location waits on
                // average about ten ticks, roughly 3.3 seconds.
                if (Random.value < 0.1f)
                {
                    spawnList.Add(spawnInfo);
                    StartCoroutine(SpawnPlant(spawnInfo));
                }
            }

            // Removal happens after the loop because changing a list while enumerating it with
            // foreach throws.
            foreach (SpawnInfo spawnInfo in spawnList)
            {
                _validSpawnLocations.Remove(spawnInfo);
            }
        }

        private IEnumerator SpawnPlant(SpawnInfo spawnInfo)
        {
            // The prefab is chosen after the delay, from the bag built in Start.
            yield return new WaitForSeconds(delay);
            PrefabInfo chosenPrefab = _weightedPrefabs.Choose();
            // Random point within a circle of radius allowedOffset, turned into a horizontal shift
            // of the stored position.
            Vector2 randOffset = Random.insideUnitCircle * allowedOffset;
            // Parented to the spawner, but the position set next is in world space.
            GameObject plant = Instantiate(chosenPrefab.prefab, transform);
            plant.transform.position = spawnInfo.pos + randOffset.ToVector3XZ();
            if (scaleUp)
            {
                plant.transform.SetScale(0.01f);
                // Grows from scale 0.01 to a random size in [minScale, maxScale] over scaleUpTime
                // with a sine ease.
                plant.transform.DOScale(Random.Range(chosenPrefab.minScale, chosenPrefab.maxScale), scaleUpTime)
                    .SetEase(Ease.InOutSine);   
            }
            else
            {
                plant.transform.SetScale(Random.Range(chosenPrefab.minScale, chosenPrefab.maxScale));    
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            if (possibleSpawnLocations != null)
            {
                foreach (SpawnInfo spawnInfo in possibleSpawnLocations)
                {
                    // Draws the configured offsets with the same transform as Start, so the editor
                    // shows where plants may appear.
                    Gizmos.DrawWireSphere(transform.position + transform.rotation * spawnInfo.pos, 0.1f);     
                }   
            }
        }
    }
}
