/*
 * Asset holding a list of spawn requirements. It offers a pass/fail check that needs every
 * requirement to be Complete, and a per-requirement result array.
 */
using System;
using System.Collections.Generic;
using Lib.Debug;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using View.Animals;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Spawn Requirements", menuName = "Terra Nil/Animals/New Animal Spawn Requirements")]
    public class AnimalRequirements : SerializedScriptableObject
    {
        [NonSerialized, OdinSerialize]
        public List<AnimalRequirement> requirements;

        public bool EvaluateRequirements(AnimalRequirementsContext context)
        {
            // A debug toggle skips all checks and passes.
            if (MonoSingleton<DebugUtils>.Instance.NoReqsForAnimals)
                return true;
            
            // A null or empty list fails, so an asset without requirements never passes.
            if (requirements == null)
                return false;
            
            if (requirements.Count is 0)
                return false;
            
            foreach (AnimalRequirement requirement in requirements)
            {
                // The first result that is not Complete ends the loop with false.
                if (requirement.EvaluateRequirement(context) is not AnimalRequirement.RequirementsEvalResult.Complete)
                    return false;
            }

            return true;
        }

        public AnimalRequirement.RequirementsEvalResult[] GetResultOfGuess(AnimalRequirementsContext context)
        {
            // Every requirement is evaluated without stopping early, and result i belongs to
            // requirements[i]. The list must be non-null here.
            AnimalRequirement.RequirementsEvalResult[] eval = new AnimalRequirement.RequirementsEvalResult[requirements.Count];
            for (int i = 0; i < requirements.Count; i++)
            {
                AnimalRequirement requirement = requirements[i];
                eval[i] = requirement.EvaluateRequirement(context);
            }
            return eval;
        }
    }
}
