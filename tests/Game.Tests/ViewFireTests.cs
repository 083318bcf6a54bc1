using Controller;
using Controller.Map;
using Model;
using Model.Buildings;
using View.Tiles;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Burnable: a burning tile's life and what it leaves behind.</summary>
    public class ViewFireTests : ViewTest
    {
        [Fact]
        public void ABurningBuildingLeavesABurntBuildingOfItsSizeAndTheGroundBesideItAsh()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[9, 10].type = Type.Greenery;
            tiles[9, 10].isOnFire = true;
            BuildingPrefab(Type.ToxinScrubber);
            BuildingPrefab(Type.BurntBuilding, footprint: 2);
            // Its data asset names no climate impact; the engine's deserializer would leave an empty one.
            MapScene.Deserialized(BuildingFactory.GetBuildingDataForType(Type.BurntBuilding));
            var game = Live(tiles);
            game.PlaceBuilding(Type.ToxinScrubber.CreateBuilding(10, 10), false, false);
            var map = game.GameState.mapState;
            int burnt = Burnable.BurnCount;

            // Quarter-second frames: the scrubber's 9 s run out exactly at zero.
            Frames(24, 0.25f); // the fire has spread to the (2x2) scrubber, which burns for 9 s
            Assert.True(map.GetTile(10, 10).isOnFire);
            Assert.Equal(Type.ToxinScrubber, map.GetTile(10, 10).type);
            Assert.Equal(Type.Ash, map.GetTile(9, 10).type); // 3 s, +1 s while a neighbour could still catch

            Frames(20, 0.25f);
            Assert.Equal(Type.BurntBuilding, map.GetTile(10, 10).type);
            Assert.False(map.GetTile(10, 10).isOnFire);
            var view = MapController.Instance.GetGameplayTile(10, 10).Building;
            Assert.Equal(Type.BurntBuilding, view.type);
            Assert.Equal(2, view.UnderlyingBuilding.Footprint.x);
            Assert.Equal(burnt + 1, Burnable.BurnCount);
            Assert.Equal(Type.Wasteland, map.GetTile(40, 40).type); // tiles that never burnt are left alone
            Assert.False(MapController.Instance.GetGameplayTile(40, 40).burnable.enabled);
            AssertNoExceptionsFrom("Burnable");
        }
    }
}
