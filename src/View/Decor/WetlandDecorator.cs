/*
 * Spawns wetland decor on its tile in a fixed order: optional rocks, then reeds, then lilypads
 * with flowers. Each step depends on the earlier ones. Rocks or a water's-edge tile force reeds,
 * and lilypads appear only when the tile is away from water and no reeds were placed. SpawnDecor
 * instantiates a random prefab from a group under this transform, with random scale and horizontal
 * offset, at half the wetland ground offset height.
 */
using System;
using Controller;
using Controller.Map;
using Framework;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using Random = UnityEngine.Random;

namespace View.Decor
{
    public class WetlandDecorator : MonoBehaviour
    {
        /// <summary>
        /// Spawn settings for one decor group. min and max serve only as the lilypad count range,
        /// and chance is read for rocks, reeds and flowers.
        /// </summary>
        [Serializable]
        private struct DecorWithSpawnChance
        {
            public int min;
            public int max;
            public float chance;
            public float minScale;
            public float maxScale;
            public GameObject[] objects;
            public float maxDecorationOffset;
        }
        
        [SerializeField] private DecorWithSpawnChance rocks;
        [SerializeField] private DecorWithSpawnChance reeds;
        [SerializeField] private DecorWithSpawnChance lilypads;
        [SerializeField] private DecorWithSpawnChance flowers;

        private GameplayTile _tile;

        private void Start()
        {
            _tile = GetComponentInParent<GameplayTile>();

            // Any tile that is not a wetland gets no decor.
            if (_tile && _tile.type == Model.Type.Wetland)
            {
                bool spawnedRocks = false;
                if (Random.value < rocks.chance && rocks.objects.Length > 0)
                {
                    SpawnDecor(rocks);
                    spawnedRocks = true;
                }
                
                var mapTile = MapController.Instance.MapState.GetTile(_tile.X, _tile.Z);
                var isBesideWater = MapController.Instance.IsTileOnWatersEdge(mapTile);

                bool reedSpawned = false;
                // Here reeds are guaranteed with 3 to 7 subdivisions. Otherwise they appear with
                // reeds.chance and 2 to 3 subdivisions, because integer Random.Range excludes its
                // upper bound.
                if ((isBesideWater || spawnedRocks) && reeds.objects.Length > 0)
                {
                    // The reed prefab must carry a BatchedObjectDecorator, and Subdivisions is set
                    // before SpawnChildren builds the batch.
                    var r = SpawnDecor(reeds).GetComponent<BatchedObjectDecorator>();
                    r.Subdivisions = Random.Range(3, 8);
                    r.SpawnChildren();
                    reedSpawned = true;
                }
                else if(Random.value < reeds.chance && reeds.objects.Length > 0)
                {
                    var r = SpawnDecor(reeds).GetComponent<BatchedObjectDecorator>();
                    r.Subdivisions = Random.Range(2, 4);
                    r.SpawnChildren();
                    reedSpawned = true;
                }

                if (!isBesideWater && !reedSpawned && lilypads.objects.Length > 0)
                {
                    // The bound is redrawn on every loop test, with max excluded. For example, min
                    // 1 and max 4 draw from 1 to 3 each time, and the loop ends once i reaches the
                    // latest draw.
                    for (int i = 0; i < Random.Range(lilypads.min, lilypads.max); i++)
                    {
                        var lp = SpawnDecor(lilypads);
                        if (Random.value < flowers.chance && flowers.objects.Length > 0)
                        {
                            // The flower is moved to the lilypad's world position, which replaces
                            // the random offset SpawnDecor gave it.
                            SpawnDecor(flowers).transform.position = lp.transform.position;
                        }
                    }
                }
            }
        }

        private GameObject SpawnDecor(DecorWithSpawnChance decorWithSpawnChance)
        {
            var obj = Instantiate(decorWithSpawnChance.objects[Random.Range(0, decorWithSpawnChance.objects.Length)], transform);
            // The float overload of Random.Range includes both minScale and maxScale.
            obj.transform.SetScale(UnityEngine.Random.Range(decorWithSpawnChance.minScale, decorWithSpawnChance.maxScale));
            obj.transform.localPosition = new Vector3(
                UnityEngine.Random.Range(-decorWithSpawnChance.maxDecorationOffset, decorWithSpawnChance.maxDecorationOffset),
                TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(Model.Type.Wetland)/2,
                UnityEngine.Random.Range(-decorWithSpawnChance.maxDecorationOffset, decorWithSpawnChance.maxDecorationOffset)
                );
            return obj;
        }
    }
}
