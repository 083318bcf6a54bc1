/*
 * Requirement that compares the number of currently active animal types, as counted by the
 * AnimalsHandler singleton, with a configured range.
 */
using Framework;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class AnimalActiveAnimalTypesRequirement : AnimalRequirement
    {
        public IntRange activeTypes;
        
        /// <summary>
        /// A count inside activeTypes is Complete, any other non-zero count (below or above the
        /// range) is Partial, and zero is Wrong. For example, with range 3..5, two active types
        /// give Partial.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            var activeAnimalTypes = MonoSingleton<AnimalsHandler>.Instance.GetNumOfActiveAnimalTypes();
            
            if (activeTypes.InRange(activeAnimalTypes))
            {
                return RequirementsEvalResult.Complete;
            }

            if (activeAnimalTypes > 0)
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        /// <summary>
        /// The text needs no arguments, so the localized string is returned unchanged.
        /// </summary>
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return locString;
        }
    }
}
