/*
 * Maps which of a vertex's four surrounding cells are highlighted to a highlight mesh variant.
 * GetHighlightMeshPrefab gets a four-flag key from GetKeyForVert, hashes it with
 * HighlightTileVariant.HashCode and reads the variant from the serialized hash dictionary.
 */
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;

namespace View.Tiles.New.Landscape
{
    public class HighlightTileHolder : Framework.ScriptableObjectSingleton<HighlightTileHolder>
    {
        [SerializeField]
        HighlightTileVariant[] config;
        [SerializeField]
        List<HighlightTileVariant> configGenerated;

        [OdinSerialize]
        Dictionary<int, HighlightTileVariant> _hashedDictionary;


        public HighlightTileVariant
            GetHighlightMeshPrefab(Vert vert, HashSet<Gameplay.Cell> highlightedCells)
        {
            var key = GetKeyForVert(vert, highlightedCells);
            // The dictionary indexer throws KeyNotFoundException when no variant is stored for the
            // pattern, for example [true,false,false,false] with no matching entry.
            return _hashedDictionary[HighlightTileVariant.HashCode(key)];
        }

        bool[] GetKeyForVert(Vert vert, HashSet<Gameplay.Cell> highlightedCells)
        {
            // Corner indices missing from the vertex's cell map stay false, so a map-edge vertex
            // reads those corners as not highlighted.
            bool[] key = new bool[4];
            foreach (KeyValuePair<int,Gameplay.Cell> cell in vert.SurroundingCellsWith1DIndex())
            {
                key[cell.Key] = highlightedCells.Contains(cell.Value);
            }
            return key;
        }
    }

    public class HighlightTileNotFoundException : System.Exception
    {
        public HighlightTileNotFoundException()
        {
        }
    }
}
