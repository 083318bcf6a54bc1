/*
 * Picks a snow mesh variant for a vertex from which of its four surrounding cells are highlighted.
 * It builds a four-bool key and hashes it with VariantWithKey's hash function. It then indexes the
 * serialized dictionary, so a combination that is not stored throws KeyNotFoundException.
 */
namespace View.Tiles.Landscape
{
    using System.Collections.Generic;
    using Framework;
    using Gameplay;
    using New.Landscape;
    using Sirenix.Serialization;
    using UnityEngine;

    public class SnowTileHolder : ScriptableObjectSingleton<SnowTileHolder>
    {
        [SerializeField] private SnowTileVariant[] config;

        [SerializeField]
        private List<SnowTileVariant> configGenerated;

        [OdinSerialize] private Dictionary<int, SnowTileVariant> _hashedDictionary;

        public SnowTileVariant GetSnowMeshPrefab(Vert vert, HashSet<Cell> highlightedCells)
        {
            var key = GetKeyForVert(vert, highlightedCells);

            return _hashedDictionary[VariantWithKey<bool, GameObject>.HashCode(key)];
        }

        private bool[] GetKeyForVert(Vert vert, HashSet<Cell> highlightedCells)
        {
            // Slots the vertex does not report stay false.
            var key = new bool[4];

            foreach (var (k, v) in vert.SurroundingCellsWith1DIndex())
            {
                key[k] = highlightedCells.Contains(v);
            }

            return key;
        }
    }
}
