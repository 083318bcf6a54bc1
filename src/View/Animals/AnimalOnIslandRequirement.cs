/*
 * Requirement that looks for an island near the selected tile: a block of non-ocean tiles bordered
 * only by ocean. It collects the non-ocean tiles in a filled circle of radius twice the herd range
 * and splits them into four-connected blocks with a recursive flood fill. It then accepts the
 * first block whose tiles have no non-ocean tile outside the block among their eight neighbours.
 * The two HashSet fields are scratch state for one GetContiguousBlocks call, which resets them.
 */
using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Model;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalOnIslandRequirement : AnimalRequirement
    {
        /// <summary>
        /// Every tile already placed in some block during the current GetContiguousBlocks call.
        /// </summary>
        private HashSet<GameplayTile> _floodedTiles;
        /// <summary>
        /// The block being filled right now; it is added to the result list once its fill finishes.
        /// </summary>
        private HashSet<GameplayTile> _currentFlood;
        
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            List<Type> enoughOcean = new List<Type>();
            enoughOcean.Add(Type.Ocean);
            enoughOcean.Add(Type.DirtyOcean);
            enoughOcean.Add(Type.Coral);
            enoughOcean.Add(Type.Kelp);
            enoughOcean.Add(Type.Ice);
            enoughOcean.Add(Type.Lagoon);

            // With no selected tile there is no centre for the search, so the result is Wrong.
            if (context.selectedTile == null)
            {
                return RequirementsEvalResult.Wrong;
            }
            
            // For example, a herdRange of 3 searches a radius of 6 cells. Ocean tiles are dropped,
            // leaving only candidate land.
            var possibleIslandTiles = GetTilesInCircle(MonoSingleton<AnimalsHandler>.Instance.herdRange * 2, context.selectedTile)
                .ToHashSet().Where(tile => !tile.type.IsOcean()).ToHashSet();

            // Nothing but ocean in range gives Partial rather than Wrong.
            if (possibleIslandTiles.Count == 0)
            {
                return RequirementsEvalResult.Partial;
            }
            
            var hashSets = GetContiguousBlocks(possibleIslandTiles);
            

            foreach (var island in hashSets)
            {
                bool islandValid = true;
                
                foreach (var tile in island)
                {
                    // Blocks are joined by four-way adjacency but checked against eight
                    // neighbours, so land touching the block diagonally makes it fail. So does
                    // land just beyond the search circle. For example, a 2x2 block with ocean all
                    // around is Complete, but if one corner touches a land tile outside the
                    // circle, that tile is not in the block and the block fails.
                    var neighbours = tile.GetEightAdjNeighbourTiles();

                    foreach (var neighbour in neighbours)
                    {
                        if (!neighbour.neighbour.type.IsOcean() && !island.Contains(neighbour.neighbour))
                        {
                            islandValid = false;
                            break;
                        }
                    }

                    if (!islandValid)
                    {
                        break;
                    }
                }

                if (islandValid)
                {
                    return RequirementsEvalResult.Complete;
                }
            }
            
            
            // When no island is valid, the result is Partial if the area holds any ocean,
            // otherwise Wrong.
            if (context.tilesInArea.Any(x =>  x.type.IsOcean())) 
            {
                return RequirementsEvalResult.Partial;
            }
            
            return RequirementsEvalResult.Wrong;
        }
        
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return string.Format(locString);
        }
        
        /// <summary>
        /// Splits the set into four-connected blocks so that each non-ocean tile lands in exactly
        /// one block. Blocks appear in the order their first tile is met while enumerating the set.
        /// </summary>
        public List<HashSet<GameplayTile>> GetContiguousBlocks(HashSet<GameplayTile> set)
        {
            var contiguousSets = new List<HashSet<GameplayTile>>();
            
            _floodedTiles = new HashSet<GameplayTile>();
            
            foreach (var tile in set)
            {
                if (!_floodedTiles.Contains(tile))
                {
                    _currentFlood = new HashSet<GameplayTile>();
                    FloodFill(tile, set);

                    contiguousSets.Add(_currentFlood);
                }
            }

            return contiguousSets;
        }

        /// <summary>
        /// Each call marks the tile, then recurses into its north, south, west and east neighbours
        /// that are on the map, inside the set and not yet marked. Recursion can therefore go as
        /// deep as the block is large.
        /// </summary>
        private void FloodFill(GameplayTile gT, HashSet<GameplayTile> set)
        {
            if (gT.type.IsOcean())
            {
                return;
            }
            _currentFlood.Add(gT);
            _floodedTiles.Add(gT);

            var north = MonoSingleton<MapController>.Instance.GetGameplayTile(gT.X, gT.Z + 1);
            if (north != null)
            {
                if (!_floodedTiles.Contains(north) && !_currentFlood.Contains(north) && set.Contains(north))
                {
                    FloodFill(north, set);
                }
            }

            var south = MonoSingleton<MapController>.Instance.GetGameplayTile(gT.X, gT.Z - 1);
            if (south != null)
            {
                if (!_floodedTiles.Contains(south) && !_currentFlood.Contains(south) && set.Contains(south))
                {
                    FloodFill(south, set);
                }
            }

            var west = MonoSingleton<MapController>.Instance.GetGameplayTile(gT.X - 1, gT.Z);
            if (west != null)
            {
                if (!_floodedTiles.Contains(west) && !_currentFlood.Contains(west) && set.Contains(west))
                {
                    FloodFill(west, set);
                }
            }

            var east = MonoSingleton<MapController>.Instance.GetGameplayTile(gT.X + 1, gT.Z);
            if (east != null)
            {
                if (!_floodedTiles.Contains(east) && !_currentFlood.Contains(east) && set.Contains(east))
                {
                    FloodFill(east, set);
                }
            }
        }

        /// <summary>
        /// Returns the distinct map tiles covered by a filled circle around center. Cells off the
        /// map are skipped, and a null center gives an empty list.
        /// </summary>
        private List<GameplayTile> GetTilesInCircle(int radius, GameplayTile center)
        {
            HashSet<GameplayTile> returnVal = new HashSet<GameplayTile>();

            if (center == null)
            {
                return returnVal.ToList();
            }
            
            Vector2Int[] tiles = CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.X, center.Z));

            foreach (Vector2Int pos in tiles)
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(pos.x, pos.y);

                if (tile != null)
                {
                    returnVal.Add(tile);
                }
            }

            return returnVal.ToList();
        }
        
    }
}
