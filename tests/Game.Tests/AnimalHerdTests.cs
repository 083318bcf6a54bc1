using System.Linq;
using Controller.Map;
using Data;
using Dreamteck.Splines;
using Model;
using UnityEngine;
using View.Animals;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>A herd's home, territory and paths, and its removal when its home stops suiting it.</summary>
    public class AnimalHerdTests : EngineTest
    {
        static AnimalConfig LiveDeer()
        {
            AnimalScene.Live();
            return AnimalScene.Deer(AnimalScene.Behaviour(BehaviourType.LandIdle, new IdleStep { duration = 2f }));
        }

        static View.Tiles.Gameplay.GameplayTile Tile(int x, int z) => MapController.Instance.GetGameplayTile(x, z);

        [Theory]
        [InlineData(22, 1, 19, 5)]
        [InlineData(1, 22, 5, 19)]
        public void AHomeNearACornerMovesHerdRangeInsideBothEdges(int x, int z, int homeX, int homeZ)
        {
            var herd = new GameObject("Herd").AddComponent<Herd>();
            herd.animalConfig = LiveDeer();

            var home = herd.FindHomeTile(Tile(x, z));

            Assert.Equal((homeX, homeZ), (home.X, home.Z));
        }

        [Fact]
        public void TheTerritoryHoldsEachTileOnceWhenTheAltModeSharesTypes()
        {
            var config = LiveDeer();
            config.hasAltmode = true;
            config.altmode = BehaviourMode.Water;
            config.altmodeWalkableTypes = new[] { Type.Greenery, Type.River };
            Tile(12, 14).type = Type.River;

            var herd = AnimalScene.Herd(12, 12);

            var inRange = herd.GetAllGameplayTilesInHerdRange();
            Assert.Equal(inRange.Count, herd.Territory.Count);
            Assert.Equal(inRange.Count, herd.Territory.Distinct().Count());
            Assert.Contains(Tile(12, 14), herd.Territory);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AChangedTerritoryIsRebuiltWhileTheHomeSuitsElseTheHerdLeaves(bool homeStillSuits)
        {
            var config = LiveDeer();
            var herd = AnimalScene.Herd(12, 12);
            var deer = AnimalsPrefabHolder.Instance.SpawnAnimal(AnimalType.Deer, herd.homeTile, herd);
            int tiles = herd.Territory.Count;
            if (!homeStillSuits) ((AnimalTileTypeRequirements)config.spawnRequirements.requirements[0]).min = tiles;

            Tile(13, 12).type = Type.River;
            herd.CheckForTerritoryUpdate();
            Frames(5, 0.05f);

            Assert.Equal(homeStillSuits, (bool)herd);
            Assert.Equal(homeStillSuits, (bool)deer);
            if (homeStillSuits)
            {
                Assert.Equal(tiles - 1, herd.Territory.Count);
                Assert.DoesNotContain(Tile(13, 12), herd.Territory);
            }
        }

        [Fact]
        public void ThePathWindowOfAHerdNearTheLowMapEdgeReachesTheEdgeTiles()
        {
            LiveDeer();
            var herd = AnimalScene.Herd(5, 5);

            var node = herd.GetClosestNodeToPosition(new Vector3(0.25f, 0, 0.5f));

            Assert.Equal(new Vector2Int(1, 2), node.index);
            Assert.Same(Tile(0, 0), node.tile);
        }

        [Fact]
        public void AnAirPathClimbsEvenlyAlongItsPoints()
        {
            var herd = new GameObject("Herd").AddComponent<Herd>();
            var spline = new Spline(Spline.Type.Cubic)
            {
                points = Enumerable.Range(0, 6).Select(i => new SplinePoint(new Vector3(i, 2f, 0))).ToArray()
            };

            herd.GetSplineWithHeightChange(spline, 2f, 7f);

            Assert.Equal(new[] { 2f, 3f, 4f, 5f, 6f, 7f }, spline.points.Select(p => p.position.y).ToArray());
        }
    }
}
