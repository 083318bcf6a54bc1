/*
 * Grades an area against a set of tile types and a height range, either by counting matching tiles
 * anywhere in the area or, when contiguous is set, by calling TileFillHelper.TileFillTiles from
 * area tiles of a listed type. EvaluateRequirement turns those counts into Complete, Partial or
 * Wrong, while GetValidTileCount returns the count itself, taking the largest region in contiguous
 * mode. Both read context.tilesInArea, and the contiguous path looks tiles up through
 * MapController to keep only those inside the area.
 */
using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Model;
using Model.Helpers;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileTypeAndHeightRequirement : AnimalRequirement
    {
        public List<Type> tileTypes;
        public Framework.IntRange height;
        public int min;

        public bool hasMax = false;
        public int max;

        public bool contiguous = false;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            List<GameplayTile> tilesInArea = context.tilesInArea;

            if (!contiguous)
            {
                // c counts listed-type tiles in the height range, dc listed-type tiles outside it,
                // and pc in-range tiles of another type. The counts run once per listed type, so
                // with types A and B an in-range A tile adds 1 to c and 1 to pc.
                int c = 0;
                int pc = 0;
                int dc = 0;

                foreach (Type type in tileTypes)
                {
                    foreach (GameplayTile t in tilesInArea)
                    {
                        if (t.type == type && height.InRange(t.height))
                        {
                            c++;
                        }
                        else if (t.type == type)
                        {
                            dc++;
                        }
                        else if (height.InRange(t.height))
                        {
                            pc++;
                        }
                    }
                }

                // If c is at least min but above max, evaluation falls through to the Partial
                // checks instead of returning.
                if (c >= min)
                {
                    if (hasMax)
                    {
                        if (c <= max)
                        {
                            return RequirementsEvalResult.Complete;
                        }
                    }
                    else
                    {
                        return RequirementsEvalResult.Complete;
                    }
                }

                // The Partial checks use strict bounds: pc or dc must exceed min and, with hasMax,
                // stay below max. Example with min 3 and max 6: when c is below 3, pc 4 gives
                // Partial but pc 3 gives Wrong.
                if (pc > min)
                {
                    if (!hasMax || (hasMax && pc < max))
                    {
                        return RequirementsEvalResult.Partial;
                    }
                }

                if (dc > min)
                {
                    if (!hasMax || (hasMax && dc < max))
                    {
                        return RequirementsEvalResult.Partial;
                    }
                }

                return RequirementsEvalResult.Wrong;
            }
            else
            {
                List<Tile> neighbourTiles = new List<global::Model.Tile>();

                for (int i = 0; i < tilesInArea.Count; i++)
                {
                    // A start tile already found among earlier fills' neighbours is skipped, so it
                    // does not seed another fill.
                    if (tileTypes.Contains(tilesInArea[i].type) && !neighbourTiles.Contains(tilesInArea[i].UnderlyingTile))
                    {
                        List<global::Model.Tile> neighbours;

                        // When hasMax is set, the value handed to the fill is max + 1, one past
                        // the largest count the Complete check accepts.
                        var maximum = min;
                        if (hasMax)
                        {
                            maximum = max + 1;
                        }
                        
                        HashSet<global::Model.Tile> connectedTiles = TileFillHelper.TileFillTiles(tilesInArea[i].UnderlyingTile, tileTypes, maximum, out neighbours);
                        
                        HashSet<Tile> validTilesCount = new HashSet<Tile>();
                        foreach (Tile t in connectedTiles)
                        {
                            // Region tiles count only if their height is in range and their
                            // gameplay tile is in the area.
                            if (height.InRange(t.height) && context.tilesInArea.Contains(MapController.Instance.GetGameplayTile(t.x, t.z)))
                            {
                                validTilesCount.Add(t);
                            }
                        }
                        
                        if (validTilesCount.Count >= min)
                        {
                            // The upper bound is tested against the whole region, not the filtered
                            // count.
                            if (!hasMax || connectedTiles.Count <= max)
                            {
                                return RequirementsEvalResult.Complete;
                            }
                        }

                        neighbourTiles.AddRange(neighbours);
                    }
                }

                // If no region qualified, the neighbours gathered from every fill are counted by
                // type and then by height, each with the same strict min and max bounds as the
                // non-contiguous Partial checks.
                int tileTypeCount = neighbourTiles.Count(x => tileTypes.Contains(x.type));
                if (tileTypeCount > min)
                {
                    if (!hasMax || hasMax && tileTypeCount < max)
                    {
                        return RequirementsEvalResult.Partial;
                    }
                }

                int typeHeightCount = neighbourTiles.Count(x => height.InRange(x.height));
                if (typeHeightCount > min)
                {
                    if (!hasMax || hasMax && typeHeightCount < max)
                    {
                        return RequirementsEvalResult.Partial;
                    }
                }

                return RequirementsEvalResult.Wrong;
            }
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // Returns the text unchanged; no counts are inserted.
            return locString;
        }

        /// <summary>
        /// Returns the number of matching tiles without grading. In non-contiguous mode this is the
        /// sum, over listed types, of in-range tiles of that type; in contiguous mode it is the
        /// largest filtered count from any single region. An empty area or one with no listed tiles
        /// returns 0.
        /// </summary>
        public int GetValidTileCount(AnimalRequirementsContext context)
        {
            List<GameplayTile> tilesInArea = context.tilesInArea;

            int highestTileCount = 0;

            if (!contiguous)
            {
                foreach (Type type in tileTypes)
                {
                    foreach (GameplayTile t in tilesInArea)
                    {
                        if (t.type == type && height.InRange(t.height))
                        {
                            highestTileCount++;
                        }
                    }
                }
            }
            else
            {
                List<global::Model.Tile> neighbourTiles = new List<global::Model.Tile>();

                for (int i = 0; i < tilesInArea.Count; i++)
                {
                    if (tileTypes.Contains(tilesInArea[i].type) && !neighbourTiles.Contains(tilesInArea[i].UnderlyingTile))
                    {
                        List<global::Model.Tile> neighbours;

                        var maximum = min;
                        if (hasMax)
                        {
                            maximum = max + 1;
                        }
                        
                        HashSet<global::Model.Tile> connectedTiles = TileFillHelper.TileFillTiles(tilesInArea[i].UnderlyingTile, tileTypes, maximum, out neighbours);

                        HashSet<Tile> validTilesCount = new HashSet<Tile>();
                        foreach (Tile t in connectedTiles)
                        {
                            if (height.InRange(t.height) && context.tilesInArea.Contains(MapController.Instance.GetGameplayTile(t.x, t.z)))
                            {
                                validTilesCount.Add(t);
                            }
                        }
                        
                        // The comparison uses the filtered count and stores that filtered count.
                        if (validTilesCount.Count > highestTileCount)
                        {
                            highestTileCount = validTilesCount.Count;
                        }

                        neighbourTiles.AddRange(neighbours);
                    }
                }
            }

            return highestTileCount;
        }
    }
}
