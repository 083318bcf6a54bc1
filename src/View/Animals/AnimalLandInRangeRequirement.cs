/*
 * Requirement that counts the area tiles that are neither ocean nor ice and checks that count
 * against a configured range.
 */
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace View.Animals
{
    public class AnimalLandInRangeRequirement : AnimalRequirement
    {
        public IntRange numberOfTiles;
        
        /// <summary>
        /// A count inside the range is Complete, any other count above zero (too few or too many)
        /// is Partial, and no land at all is Wrong. For example, with range 4..10, both 2 and 12
        /// land tiles give Partial.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            int numLand = 0;
            
            for (int i = 0; i < context.tilesInArea.Count; i++)
            {
                if (!context.tilesInArea[i].type.IsOceanOrIce())
                    numLand++;
            }

            if (numberOfTiles.InRange(numLand))
            {
                return RequirementsEvalResult.Complete;
            }

            if (numLand > 0)
            {
                return RequirementsEvalResult.Partial;
            }
            
            return RequirementsEvalResult.Wrong;
        }
        
        /// <summary>
        /// The string needs no arguments and is returned as is.
        /// </summary>
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return locString;
        }
    }
}
