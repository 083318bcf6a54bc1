/*
 * Requirement met only while the game's current mission key equals the configured region.
 */
using Controller;
using Model;
using Utils;

namespace View.Animals
{
    public class AnimalRegionRequirements : AnimalRequirement
    {
        public Mission region;
        
        /// <summary>
        /// There is no Partial result; any other mission is Wrong.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            if (MonoSingleton<GameController>.Instance.GameState.missionKey == region)
            {
                return RequirementsEvalResult.Complete;
            }

            return RequirementsEvalResult.Wrong;
        }
        
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // The text is returned unchanged.
            return locString;
        }
    }
}
