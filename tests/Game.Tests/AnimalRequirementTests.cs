/*
 * Checks the red fox's spawn requirements against areas of 30 tiles each. Area builds a
 * requirements context for the fox from a run of greenery tiles followed by a run of soil tiles.
 * The test then asks that context's config for both verdicts: the list from GetResultOfGuess, and
 * the yes-or-no from EvaluateRequirements.
 */
using System.Linq;
using Data;
using Framework;
using Model;
using UnityEngine;
using View.Animals;
using View.Tiles.Gameplay;
using Xunit;
using Result = View.Animals.AnimalRequirement.RequirementsEvalResult;

namespace Game.Tests
{
    /// <summary>The lure's check of an animal's spawn requirements over the scanned area (Wrong / Partial / Complete), with
    /// the red fox's data: at least 20 forest or greenery tiles.</summary>
    public class AnimalRequirementTests : EngineTest
    {
        public AnimalRequirementTests()
        {
            // Every test gets a GameObject named Debug with DebugUtils on it, created before any
            // Area call.
            new GameObject("Debug").AddComponent<Lib.Debug.DebugUtils>();
        }

        /// <summary>
        /// The fox's config comes from the AnimalsPrefabHolder singleton. Each tile is its own
        /// GameObject with a GameplayTile, all greenery tiles listed before all soil tiles. Null is
        /// passed as the context's second argument.
        /// </summary>
        static AnimalRequirementsContext Area(int greenery, int soil)
        {
            var config = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[AnimalType.RedFox];
            return new AnimalRequirementsContext(AnimalType.RedFox, null, Enumerable.Repeat(Type.Greenery, greenery).Concat(Enumerable.Repeat(Type.Soil, soil))
                .Select(t =>
                {
                    var tile = new GameObject("Tile").AddComponent<GameplayTile>();
                    tile.type = t;
                    return tile;
                }).ToList(), config);
        }

        /// <summary>
        /// Each row sums to 30 tiles. So 0 greenery gives Wrong, 12 greenery is some but not enough
        /// and gives Partial, and 20 meets the count and gives Complete. Only Complete lets the fox
        /// spawn.
        /// </summary>
        [Theory]
        [InlineData(0, 30, Result.Wrong, false)]
        [InlineData(12, 18, Result.Partial, false)]
        [InlineData(20, 10, Result.Complete, true)]
        public void TheScannedAreaNeedsEnoughOfTheAnimalsTiles(int greenery, int soil, Result expected, bool spawns)
        {
            var area = Area(greenery, soil);

            // The guess result is compared with a one-element array, so the fox's config must
            // yield exactly one result.
            Assert.Equal(new[] { expected }, area.config.spawnRequirements.GetResultOfGuess(area));
            Assert.Equal(spawns, area.config.spawnRequirements.EvaluateRequirements(area));
        }
    }
}
