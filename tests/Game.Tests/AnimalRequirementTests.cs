using System.Collections.Generic;
using System.Linq;
using Data;
using Lib.Debug;
using Model;
using UnityEngine;
using View.Animals;
using View.Tiles.Gameplay;
using Xunit;
using Result = View.Animals.AnimalRequirement.RequirementsEvalResult;

namespace Game.Tests
{
    /// <summary>Spawn requirements of an animal checked over the tiles of an area (Wrong / Partial / Complete).</summary>
    public class AnimalRequirementTests : EngineTest
    {
        public AnimalRequirementTests()
        {
            new GameObject("Debug").AddComponent<DebugUtils>();
        }

        static AnimalRequirementsContext Area(params Type[] types) =>
            new AnimalRequirementsContext(AnimalType.Deer, null, types.Select(t =>
            {
                var tile = new GameObject("Tile").AddComponent<GameplayTile>();
                tile.type = t;
                return tile;
            }).ToList(), null);

        static AnimalRequirements Requirements(params AnimalRequirement[] requirements)
        {
            var asset = ScriptableObject.CreateInstance<AnimalRequirements>();
            asset.requirements = requirements.ToList();
            return asset;
        }

        static AnimalTileTypeRequirements Greenery(int min, int? max = null) => new AnimalTileTypeRequirements
        {
            tileTypes = new List<Type> { Type.Greenery }, min = min, hasMax = max.HasValue, max = max ?? 0
        };

        [Fact]
        public void AnAnimalMaySpawnOnlyWhereEveryRequirementIsComplete()
        {
            var deer = Requirements(Greenery(3), new AnimalNoBuildingsRequirement());

            var meadow = Area(Type.Greenery, Type.Greenery, Type.Soil, Type.Greenery);
            Assert.True(deer.EvaluateRequirements(meadow));
            Assert.Equal(new[] { Result.Complete, Result.Complete }, deer.GetResultOfGuess(meadow));

            var builtUp = Area(Type.Greenery, Type.Greenery, Type.Turbine, Type.Greenery);
            Assert.False(deer.EvaluateRequirements(builtUp));
            Assert.Equal(new[] { Result.Complete, Result.Partial }, deer.GetResultOfGuess(builtUp));

            var bare = Area(Type.Soil, Type.Greenery);
            Assert.Equal(new[] { Result.Partial, Result.Complete }, deer.GetResultOfGuess(bare));
        }

        [Fact]
        public void AnEmptyListOfRequirementsNeverPasses()
        {
            Assert.False(Requirements().EvaluateRequirements(Area(Type.Greenery)));
            Assert.False(ScriptableObject.CreateInstance<AnimalRequirements>().EvaluateRequirements(Area(Type.Greenery)));
        }

        [Theory]
        [InlineData(0, 3, null, Result.Wrong)]
        [InlineData(2, 3, null, Result.Partial)]
        [InlineData(3, 3, null, Result.Complete)]
        [InlineData(5, 3, null, Result.Complete)]
        [InlineData(4, 3, 4, Result.Complete)]
        public void TileTypeCountsAcrossTheArea(int greenery, int min, int? max, Result expected)
        {
            var area = Area(Enumerable.Repeat(Type.Greenery, greenery).Append(Type.Soil).ToArray());

            Assert.Equal(expected, Greenery(min, max).EvaluateRequirement(area));
        }

        [Theory]
        [InlineData(new[] { 2, 2, 0 }, 2, null, Result.Complete)]
        [InlineData(new[] { 2, 0, 0 }, 2, null, Result.Partial)]
        [InlineData(new[] { 0, 0, 5 }, 1, null, Result.Wrong)]
        [InlineData(new[] { 2, 2, 3 }, 1, 2, Result.Partial)]
        public void TileHeightsCountAcrossTheArea(int[] heights, int min, int? max, Result expected)
        {
            var area = Area(heights.Select(_ => Type.Soil).ToArray());
            for (int i = 0; i < heights.Length; i++) area.tilesInArea[i].height = heights[i];
            var requirement = new AnimalTileHeightRequirement
            {
                height = new Framework.IntRange(1, 3), minCount = min, hasMax = max.HasValue, maxCount = max ?? 0
            };

            Assert.Equal(expected, requirement.EvaluateRequirement(area));
        }
    }
}
