/*
 * Grades an area by how many of its tiles have a height inside the configured range, returning
 * Complete, Partial or Wrong, and formats its message with minCount.
 */
using System.Collections.Generic;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileHeightRequirement : AnimalRequirement
    {
        public Framework.IntRange height;
        public int minCount = 0;

        public bool hasMax = false;
        public int maxCount = 0;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            List<GameplayTile> tilesInArea = context.tilesInArea;
            int heightCount = 0;

            foreach (GameplayTile t in tilesInArea)
            {
                if (height.InRange(t.height))
                {
                    heightCount++;
                }
            }

            // With minCount 4 and hasMax false, 5 matching tiles give Complete and 2 give Partial.
            // When hasMax is set, a count above maxCount is Partial, not Wrong.
            if (heightCount >= minCount)
            {
                if (hasMax)
                {
                    if (heightCount <= maxCount)
                    {
                        return RequirementsEvalResult.Complete;
                    }
                    else
                    {
                        return RequirementsEvalResult.Partial;
                    }
                }
                else
                {
                    return RequirementsEvalResult.Complete;
                }
            }
            else if (heightCount > 0)
            {
                return RequirementsEvalResult.Partial;
            }

            // Reached only when no tile matches and minCount is above 0, so a minCount of 0 can
            // never give Wrong.
            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return  string.Format(locString, this.minCount);
        }
    }
}
