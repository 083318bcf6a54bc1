using System;
using System.Linq;
using Controller;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.Helpers;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Recycling and removing buildings.</summary>
    public class ModelRecycleTests : EngineTest
    {
        [Fact]
        public void RecyclingATurbineRemovesItAndItsPowerAndReturnsHalfItsCost()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            Frames(1);
            var turbine = Type.Turbine.CreateBuilding(10, 10);
            game.ExecuteCommand(new Command(turbine, true));
            var map = game.GameState.mapState;

            var recycle = new Command(RecyclingHelper.RecycleBuildingAtTile(map.GetTile(10, 10)));
            var (resources, recycled) = RecyclingHelper.FinishRecycling(recycle);
            game.ExecuteCommand(recycle);

            Assert.Equal(25, resources);
            Assert.Equal(new[] { turbine }, recycled.ToArray());
            Assert.Equal(turbine.BuildingData.typeToCreateWhenRecycled, map.GetTile(10, 10).type);
            Assert.Null(map.GetBuildingAt(map.GetTile(10, 10)));
            Assert.False(map.GetTile(12, 10).HasResource(Resource.Power));
        }

        [Fact]
        public void ABuildingPlacedOverAnotherRemovesTheOldOneAndItsReach()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            Frames(1);
            var old = Type.Turbine.CreateBuilding(10, 10);
            game.ExecuteCommand(new Command(old, true));
            var map = game.GameState.mapState;

            // A 3x3 excavator whose footprint covers the turbine's tile takes its place.
            var excavator = Type.Excavator.CreateBuilding(9, 9);
            game.ExecuteCommand(new Command(excavator, true));

            Assert.Same(excavator, map.GetBuildingAt(map.GetTile(10, 10)));
            Assert.DoesNotContain(old, map.Buildings);
            Assert.False(map.GetTile(17, 10).HasResource(Resource.Power));
        }
    }
}
