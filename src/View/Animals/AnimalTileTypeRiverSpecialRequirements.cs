/*
 * Grades an area by its river tiles, with dry riverbeds able to earn Partial, and builds its
 * message from fixed localization keys rather than the text passed in.
 */
using Controller;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalTileTypeRiverSpecialRequirements : AnimalRequirement
    {
        public int minCount = 0;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            System.Collections.Generic.List<GameplayTile> tilesInArea = context.tilesInArea;

            int riverCount = 0;
            int dryRiverCount = 0;

            foreach (GameplayTile t in tilesInArea)
            {
                if (t.type == Type.River)
                {
                    riverCount++;
                }
                if (t.type == Type.DryRiverbed)
                {
                    dryRiverCount++;
                }
            }

            // Example with minCount 3: 3 river tiles give Complete and 1 river tile gives Partial.
            // With no river, 4 dry riverbeds give Partial but exactly 3 give Wrong, since that
            // count must exceed minCount. A minCount of 0 always gives Complete.
            if (riverCount >= minCount)
            {
                return RequirementsEvalResult.Complete;
            }
            else if (riverCount > 0 || dryRiverCount > this.minCount)
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // The incoming locString is discarded; Wrong uses the Complete text too.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                locString = StringsController.Instance.GetStringOrDefault($"Ui.Animals.Requirements.AnimalTileTypeRequirements.Partial");
            }
            else
            {
                locString = StringsController.Instance.GetStringOrDefault($"Ui.Animals.Requirements.AnimalTileTypeRequirements.Complete");
            }

            string typeNameString = Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault($"Type.River.Name");

            // The Partial text gets the river name as {0}; otherwise minCount is {0} and the name
            // is {1}.
            if (reqResult == RequirementsEvalResult.Partial)
            {
                return string.Format(locString, typeNameString);
            }

            return string.Format(locString, this.minCount, typeNameString);
        }
    }
}
