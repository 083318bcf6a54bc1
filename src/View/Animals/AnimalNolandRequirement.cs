/*
 * Requirement that every tile in the area is ocean, graded by how many are not.
 */
using Model;

namespace View.Animals
{
    public class AnimalNolandRequirement : AnimalRequirement
    {
        /// <summary>
        /// Zero non-ocean tiles is Complete, one to seven is Partial, and eight or more is Wrong;
        /// for example, 3 land tiles give Partial.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            int numLand = 0;
            
            foreach(var t in context.tilesInArea)
            {
                if (!t.type.IsOcean())
                    numLand++;
            }

            if (numLand == 0)
            {
                return RequirementsEvalResult.Complete;
            }

            if (numLand < 8)
            {
                return RequirementsEvalResult.Partial;
            }
            
            return RequirementsEvalResult.Wrong;
        }
        
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            // No arguments are passed, so the string must hold no placeholders.
            return string.Format(locString);
        }
    }
}
