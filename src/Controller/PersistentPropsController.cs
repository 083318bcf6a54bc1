/*
 * Tracks decorative props per map cell, listing each instantiated prop in every in-bounds cell its
 * size covers, so removal or greenery changes at any covered cell reach it. A null cell means no
 * props. Removal destroys each listed prop and erases it from every cell, setting emptied cells
 * back to null so HasPropAt stays accurate. Methods taking coordinates ignore positions outside
 * the map.
 */
using System.Collections.Generic;
using Data;
using Config;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Decor;
using View.Tiles.Gameplay;

namespace Controller
{
    public class PersistentPropsController : MonoSingleton<PersistentPropsController>
    {
        [SerializeField]
        private GameObject[] topLeftRockWalls;

        [SerializeField]
        private GameObject[] topRightRockWalls;

        [SerializeField]
        private GameObject[] topCornerRockWalls;

        /// <summary>
        /// Indexed [x, z]; a cell stays null until a prop is listed there.
        /// </summary>
        private List<PersistentProp>[,] _persistentProps;

        public override void Awake()
        {
            base.Awake();
            _persistentProps = new List<PersistentProp>[GameConstants.MapSize, GameConstants.MapSize];
        }

        public void AddPropAt(PrefabHolder.PropWithSize propPrefab, GameplayTile gameplayTile)
        {
            AddPropAt(propPrefab, gameplayTile.X, gameplayTile.Z);
        }

        /// <summary>
        /// Only the origin must be inside the map. The prop is parented to that cell's gameplay
        /// tile, and offset is added to its world position afterwards.
        /// </summary>
        public void AddPropAt(PrefabHolder.PropWithSize propPrefab, int x, int z, Vector3 offset = new Vector3())
        {
            // Skip if we are out of bounds
            if (!CheckBounds(x, z))
            {
                return;
            }

            // Create prop
            var prop = Instantiate(propPrefab.GetRandomPrefab().GetComponent<PersistentProp>(),
                MonoSingleton<MapController>.Instance.GetGameplayTile(x, z).transform);
            prop.transform.position += offset;

            // Notify tiles that the prop exists here
            for (var i = 0; i < propPrefab.size.x; i++)
            {
                for (var j = 0; j < propPrefab.size.y; j++)
                {
                    // Skip out of bounds tiles
                    if (!CheckBounds(x + i, z + j))
                    {
                        // Cells beyond the edge are skipped, so a 2 by 2 prop placed in the map's
                        // last column is listed only in the two cells of that column.
                        continue;
                    }

                    // Create new list if necessary
                    if (_persistentProps[x + i, z + j] == null)
                    {
                        _persistentProps[x + i, z + j] = new List<PersistentProp>();
                    }

                    _persistentProps[x + i, z + j].Add(prop);
                    // Debug aid: a red line from the origin to each covered cell, visible in the
                    // Scene view for 20 seconds.
                    Debug.DrawLine(new Vector3(x, 0f, z), new Vector3(x + i, 0f, z + j), Color.red, 20f);
                }
            }
        }

        public void RemovePropAt(GameplayTile gameplayTile)
        {
            RemovePropAt(gameplayTile.X, gameplayTile.Z);
        }

        /// <summary>
        /// Destroys every prop listed on this tile. A multi-tile prop is also cleared from its
        /// other tiles.
        /// </summary>
        public void RemovePropAt(int x, int z)
        {
            // Skip if we are out of bounds
            if (!CheckBounds(x, z))
            {
                return;
            }

            if (_persistentProps[x, z] != null)
            {
                // The ToArray copy is needed because RemoveFromAllTiles removes the prop from this
                // same list, and changing a List during foreach throws.
                foreach (var prop in _persistentProps[x, z].ToArray())
                {
                    Destroy(prop.gameObject);
                    RemoveFromAllTiles(prop);
                }

                _persistentProps[x, z] = null;
            }
        }

        public bool HasPropAt(int x, int z)
        {
            if (!CheckBounds(x, z))
            {
                return false;
            }

            return _persistentProps[x, z] != null;
        }

        public void MakeGreenerAt(int x, int z)
        {
            if (!CheckBounds(x, z))
            {
                return;
            }

            var propsAtLocation = _persistentProps[x, z];

            if (propsAtLocation == null)
            {
                return;
            }

            // A prop covering several cells is one object, so raising greenery through any of its
            // cells changes the whole prop.
            foreach (var prop in propsAtLocation)
            {
                prop.IncreaseGreenery();
            }
        }

        public void MakeCompletelyGreenAt(int x, int z)
        {
            // Applies ten single increments through MakeGreenerAt.
            for (var i = 0; i < 10; i++)
            {
                MakeGreenerAt(x, z);
            }
        }

        public void RemoveAllGreenAt(int x, int z)
        {
            if (!CheckBounds(x, z))
            {
                return;
            }

            var propsAtLocation = _persistentProps[x, z];

            if (propsAtLocation == null)
            {
                return;
            }

            foreach (var prop in propsAtLocation)
            {
                prop.SetGreeneryToZero();
            }
        }

        /// <summary>
        /// Scans all MapSize by MapSize cells per prop, because the cells a prop covers are not
        /// stored with it.
        /// </summary>
        private void RemoveFromAllTiles(PersistentProp prop)
        {
            for (var i = 0; i < GameConstants.MapSize; i++)
            {
                for (var j = 0; j < GameConstants.MapSize; j++)
                {
                    var props = _persistentProps[i, j];
                    if (props != null && props.Remove(prop) && props.Count == 0)
                    {
                        _persistentProps[i, j] = null;
                    }
                }
            }
        }

        private bool CheckBounds(int x, int z)
        {
            return x >= 0 && x < GameConstants.MapSize && z >= 0 && z < GameConstants.MapSize;
        }
    }
}
