/*
 * Requirement that the area around the placement holds no building tiles.
 */
using Model;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalNoBuildingsRequirement : AnimalRequirement
    {
        /// <summary>
        /// A single building tile makes the result Partial, never Wrong, and an empty area counts
        /// as Complete.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            foreach (var t in context.tilesInArea)
            {
                if (t.type.IsBuilding())
                {
                    return RequirementsEvalResult.Partial;
                }
            }
            
            return RequirementsEvalResult.Complete;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // No arguments are passed, so the string must hold no placeholders such as {0}.
            return string.Format(locString);
        }
    }
}
