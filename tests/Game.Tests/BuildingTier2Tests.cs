using System.Linq;
using Model;
using Model.Buildings;
using Model.Commands;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Tier 2 buildings that grow biomes around themselves.</summary>
    public class BuildingTier2Tests : EngineTest
    {
        [Fact]
        public void AHydroponiumMakesWetlandInItsCircleAndGreensTheLandAroundIt()
        {
            var tiles = MapScene.Grid(Type.Soil);
            foreach (var t in tiles) t.distanceHelper.distanceToWater = 2; // all near a river
            var game = MapScene.MainScene(tiles);
            Frames(1);

            var command = new Command(Type.Hydroponium.CreateBuilding(30, 30), true);
            game.ExecuteCommand(command);

            var map = game.GameState.mapState;
            Assert.Equal(Type.Hydroponium, map.GetTile(31, 31).type);
            Assert.Equal(Type.Wetland, map.GetTile(33, 30).type);
            Assert.Equal(Type.Wetland, map.GetTile(34, 30).type); // the circle's edge (range 3)
            Assert.Equal(Type.Greenery, map.GetTile(35, 30).type);
            Assert.Equal(Type.Soil, map.GetTile(36, 30).type);
            var changed = command.deltas.Where(d => d.newType != d.oldType && d.newType != Type.Hydroponium).ToList();
            Assert.Equal(changed.Count, changed.Select(d => (d.x, d.z)).Distinct().Count()); // one change (and payment) per tile
        }
    }
}
