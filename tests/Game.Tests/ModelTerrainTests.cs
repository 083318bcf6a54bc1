using System.Linq;
using Controller;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>What representative buildings do to the tiles around them.</summary>
    public class ModelTerrainTests : EngineTest
    {
        [Fact]
        public void AToxinScrubberCleansItsCircleAndPaysForCleanOcean()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int x = 0; x < 64; x++) tiles[x, 34].type = Type.DirtyOcean; // a dirty shore 4 rows above the scrubber
            tiles[31, 31].type = Type.Rock;
            var game = MapScene.MainScene(tiles);
            Frames(1);
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(25, 30), true));
            var before = game.GameState.currency;

            var scrubber = Type.ToxinScrubber.CreateBuilding(30, 30);
            var command = new Command(scrubber, true);
            game.ExecuteCommand(command);

            var map = game.GameState.mapState;
            Assert.Equal(Type.ToxinScrubber, map.GetTile(31, 30).type);
            Assert.Equal(Type.Soil, map.GetTile(34, 30).type);   // range 4 from the footprint's edge
            Assert.Equal(Type.Wasteland, map.GetTile(36, 30).type);
            Assert.Equal(Type.Ocean, map.GetTile(30, 34).type);
            int cleanedOcean = command.deltas.Count(d => d.newType == Type.Ocean);
            Assert.True(cleanedOcean > 0);
            Assert.Equal(before - scrubber.Cost + cleanedOcean, game.GameState.currency);
            Assert.Same(map.GetBuildingAt(map.GetTile(25, 30)), scrubber.buildingsProvidingResource[Resource.Power]);
        }

        [Fact]
        public void ACalcifierTurnsWastelandInRangeToRockAndLocksIt()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[20, 20].type = Type.River;
            tiles[20, 21].type = Type.Greenery;
            var game = MapScene.MainScene(tiles);
            Frames(1);

            var calcifier = Type.Calcifier.CreateBuilding(20, 20);
            game.ExecuteCommand(new Command(calcifier, true));

            var map = game.GameState.mapState;
            Assert.Equal(Type.Calcifier, map.GetTile(20, 20).type);
            Assert.Equal(Type.Rock, map.GetTile(22, 20).type);
            Assert.Equal(Type.Greenery, map.GetTile(20, 21).type); // not an affected type
            Assert.Equal(Type.Wasteland, map.GetTile(23, 20).type);
            Assert.True(MapSyncController.Instance.IsTileLocked(new UnityEngine.Vector2Int(22, 20)));
        }

        [Theory]
        [InlineData(4, 26, 10)] // three squares in a row
        [InlineData(0, 18, 18)] // an L: middle, left and lower squares
        public void AnIrrigatorGreensEachTileOfItsSquaresOnceAndPaysOncePerTile(int rotation, int width, int height)
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Soil));
            Frames(1);
            var irrigator = (Irrigator)Type.Irrigator.CreateBuilding(30, 30);
            irrigator.SetRotation(rotation);

            var command = new Command(irrigator, true);
            var greened = command.deltas.Where(d => d.newType == Type.Greenery).ToList();

            Assert.Equal(greened.Count, greened.Select(d => (d.x, d.z)).Distinct().Count());
            int xs = greened.Max(d => d.x) - greened.Min(d => d.x) + 1, zs = greened.Max(d => d.z) - greened.Min(d => d.z) + 1;
            Assert.Equal((width, height), (xs, zs));
            Assert.Equal(greened.Count - irrigator.Cost, command.currencyDelta);
        }
    }
}
