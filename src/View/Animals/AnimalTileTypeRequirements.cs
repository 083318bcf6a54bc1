/*
 * Grades an area by how many tiles of the listed types it holds, counted across the whole area or,
 * when contiguous is set, within one region reached by TileFillHelper.TileFillTiles. Its message
 * is formatted with the first listed type's localized name.
 */
using System.Collections.Generic;
using Controller.Map;
using Model;
using Model.Helpers;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileTypeRequirements : AnimalRequirement
    {
        public List<Type> tileTypes;
        public int min = 0;

        public bool hasMax = false;
        public int max;

        public bool contiguous = false;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            List<GameplayTile> tilesInArea = context.tilesInArea;

            if (!contiguous)
            {
                int count = 0;

                foreach (Type type in tileTypes)
                {
                    foreach (GameplayTile t in tilesInArea)
                    {
                        if (t.type == type)
                        {
                            count++;
                        }
                    }
                }

                // Example with min 3 and max 5: 4 tiles give Complete, 2 give Partial and 0 give
                // Wrong. 6 also give Wrong, because the Partial branch only runs when count is
                // below min.
                if (count >= min)
                {
                    if (hasMax)
                    {
                        if (count <= max)
                        {
                            return RequirementsEvalResult.Complete;
                        }
                    }
                    else
                    {
                        return RequirementsEvalResult.Complete;
                    }
                }
                else if (count > 0)
                {
                    return RequirementsEvalResult.Partial;
                }

                return RequirementsEvalResult.Wrong;
            }
            else
            {
                List<global::Model.Tile> neighbourTiles = new List<global::Model.Tile>();
                
                for (int i = 0; i < tilesInArea.Count; i++)
                {
                    // A start tile already among earlier fills' neighbours is skipped, so it does
                    // not seed another fill.
                    if (tileTypes.Contains(tilesInArea[i].type) && !neighbourTiles.Contains(tilesInArea[i].UnderlyingTile))
                    {
                        List<global::Model.Tile> neighbours;

                        // The fill is given the fixed value 6 here, independent of min and max.
                        HashSet<global::Model.Tile> connectedTiles = TileFillHelper.TileFillTiles(tilesInArea[i].UnderlyingTile, tileTypes, 6, out neighbours);
                        
                        HashSet<Tile> gameplayTiles = new HashSet<Tile>();
                        foreach (Tile t in connectedTiles)
                        {
                            GameplayTile gt = MapController.Instance.GetGameplayTile(t.x, t.z);
                            // Only region tiles whose gameplay tile lies in the area are counted.
                            if (tilesInArea.Contains(gt))
                            {
                                gameplayTiles.Add(t);
                            }
                        }
                        
                        if (gameplayTiles.Count >= min)
                        {
                            if (!hasMax || gameplayTiles.Count <= max)
                            {
                                return RequirementsEvalResult.Complete;
                            }
                        }

                        neighbourTiles.AddRange(neighbours);
                    }
                }

                // Partial needs only that some fill ran and reported at least one neighbour; with
                // no tile of a listed type in the area, the result is Wrong.
                if (neighbourTiles.Count > 0)
                {
                    return RequirementsEvalResult.Partial;
                }

                return RequirementsEvalResult.Wrong;
            }
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // tileTypes must hold at least one entry, because its first element is read.
            string typeNameString = Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Type.{this.tileTypes[0]}.Name");

            // The Partial text takes the type name as {0}; the other texts take min as {0} and the
            // type name as {1}.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                return string.Format(locString, typeNameString);
            }

            return string.Format(locString, this.min, typeNameString);
        }
    }
}
