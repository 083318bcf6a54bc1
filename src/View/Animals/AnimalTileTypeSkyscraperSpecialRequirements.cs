/*
 * Grades an area by its skyscraper shell and bamboo tiles, counting plain skyscrapers only toward
 * Partial, and builds its message from fixed localization keys in place of the text passed in.
 */
using Controller;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileTypeSkyscraperSpecialRequirements : AnimalRequirement
    {
        public int minCount = 0;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            System.Collections.Generic.List<GameplayTile> tilesInArea = context.tilesInArea;

            int skyscraperBambooCount = 0;
            int skyscraperCount = 0;

            foreach (GameplayTile t in tilesInArea)
            {
                if (t.type == Type.SkyscraperShell || t.type == Type.SkyscraperBamboo)
                {
                    skyscraperBambooCount++;
                }
                if (t.type == Type.Skyscraper)
                {
                    skyscraperCount++;
                }
            }

            // Example with minCount 4: 2 shell plus 2 bamboo tiles give Complete. Any shell,
            // bamboo or plain skyscraper tile below that total gives Partial, with no threshold,
            // and an area with none gives Wrong. A minCount of 0 always gives Complete.
            if (skyscraperBambooCount >= minCount)
            {
                return RequirementsEvalResult.Complete;
            }
            else if (skyscraperBambooCount > 0 || skyscraperCount > 0)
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

            string typeNameString = Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Type.Skyscraper.Name");

            // The Partial text gets the skyscraper name as {0}; otherwise minCount is {0} and the
            // name is {1}.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                return string.Format(locString, typeNameString);
            }

            return string.Format(locString, this.minCount, typeNameString);
        }
    }
}
