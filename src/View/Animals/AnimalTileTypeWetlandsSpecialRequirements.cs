/*
 * Grades an area by its wetland tiles, with mangroves able to earn Partial, and builds its message
 * from fixed localization keys rather than the text passed in.
 */
using Controller;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileTypeWetlandsSpecialRequirements : AnimalRequirement
    {
        public int minCount = 0;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            System.Collections.Generic.List<GameplayTile> tilesInArea = context.tilesInArea;

            int wetlandCount = 0;
            int mangroveCount = 0;

            foreach (GameplayTile t in tilesInArea)
            {
                if (t.type == Type.Wetland)
                {
                    wetlandCount++;
                }
                if (t.type == Type.Mangroves)
                {
                    mangroveCount++;
                }
            }

            // Example with minCount 3: 3 wetland tiles give Complete and 1 wetland gives Partial.
            // With no wetland, 4 mangroves give Partial but 3 give Wrong, because mangroves must
            // exceed minCount. A minCount of 0 always gives Complete.
            if (wetlandCount >= minCount)
            {
                return RequirementsEvalResult.Complete;
            }
            else if (wetlandCount > 0 || mangroveCount > this.minCount)
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // The incoming locString is replaced; Wrong also uses the Complete text.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                locString = StringsController.Instance.GetStringOrDefault($"Ui.Animals.Requirements.AnimalTileTypeRequirements.Partial");
            }
            else
            {
                locString = StringsController.Instance.GetStringOrDefault($"Ui.Animals.Requirements.AnimalTileTypeRequirements.Complete");
            }

            string typeNameString = Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Type.Wetlands.Name");

            // The Partial text gets the name read from the Type.Wetlands.Name key as {0};
            // otherwise minCount is {0} and the name is {1}.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                return string.Format(locString, typeNameString);
            }

            return string.Format(locString, this.minCount, typeNameString);
        }
    }
}
