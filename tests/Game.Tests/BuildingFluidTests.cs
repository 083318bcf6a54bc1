using System.Collections.Generic;
using Lib;
using Model;
using Model.Buildings;
using Model.Commands;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Fluid sources (water pumps, lava) flooding riverbed that is carved after they were placed.</summary>
    public class BuildingFluidTests : EngineTest
    {
        [Fact]
        public void RiverbedCarvedBesideAPumpsRiverIsFloodedByThePumpAtNoCost()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int x = 10; x <= 14; x++) tiles[x, 10].type = Type.DryRiverbed;
            tiles[40, 40].type = Type.DryRiverbed;
            var game = MapScene.MainScene(tiles);
            Frames(1);
            game.ExecuteCommand(new Command(Type.WaterPump.CreateBuilding(10, 10)));
            var map = game.GameState.mapState;
            Assert.Equal(Type.River, map.GetTile(14, 10).type);

            // An excavator's bed reaches the river's end; another bed lies far from any source.
            var carved = new List<Delta> { new Delta(map.GetTile(15, 10), Type.DryRiverbed), new Delta(map.GetTile(40, 41), Type.DryRiverbed) };
            game.ExecuteCommand(new Command(carved));
            var currency = game.GameState.currency;

            new FluidSourceRefresher().RefreshAnyAdjacentFluidSources(carved);

            Assert.Equal(Type.River, map.GetTile(15, 10).type);
            Assert.Equal(Type.DryRiverbed, map.GetTile(40, 41).type);
            Assert.Equal(currency, game.GameState.currency);
        }
    }
}
