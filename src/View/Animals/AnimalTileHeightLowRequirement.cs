/*
 * Requirement that enough tiles in the area lie at or below a height limit.
 */
using System;
using System.Collections.Generic;
using Framework;
using Utils;
using View.Handlers;
using View.Tiles;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace View.Animals
{
    public class AnimalTileHeightLowRequirement : AnimalRequirement
    {
        public int maxHeight;
        public int minCount;

        /// <summary>
        /// Counts tiles with height at most maxHeight. Reaching minCount is Complete, fewer but
        /// above zero is Partial, and none is Wrong. For example, with maxHeight 2 and minCount 5,
        /// heights 1, 2, 3 and 0 give a count of 3, so Partial. A minCount of 0 makes every area
        /// Complete, even an empty one.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            List<GameplayTile> tilesInArea = context.tilesInArea;

            int count = 0;

            foreach (GameplayTile gT in tilesInArea)
            {
                if (gT.height <= maxHeight)
                    count++;
            }

            if (count >= minCount)
            {
                return RequirementsEvalResult.Complete;
            }
            
            if (count > 0)
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // The localized string's {0} receives minCount.
            return string.Format(locString, minCount);
        }
    }
}
