/*
 * Requirement met when a river tile in the area touches, on one of its four sides, an ocean,
 * coral, kelp or ocean-rock tile.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;
using Type = Model.Type;

namespace View.Animals
{
    public class AnimalEstuaryRequirement : AnimalRequirement
    {
        /// <summary>
        /// Returns Complete at the first river-sea contact found. There is no Partial result, so an
        /// area without such contact, including one with no river, is Wrong.
        /// </summary>
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {
            var tiles = context.tilesInArea.FindAll(t => t.type == Type.River);

            List<Type> sea = new List<Type>
            {
                Type.Ocean, Type.Coral, Type.Kelp, Type.OceanRock
            };

            foreach (var tile in tiles)
            {
                // Each entry holds the adjacent tile in its neighbour field.
                var neighbours = tile.GetFourAdjNeighbourTiles();

                foreach (var neighbour in neighbours)
                {
                    if (sea.Contains(neighbour.neighbour.type))
                    {
                        return RequirementsEvalResult.Complete;
                    }
                }
            }

            return RequirementsEvalResult.Wrong;
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return locString;
        }
    }
}
