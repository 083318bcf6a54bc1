using Model;
using View.Tiles.Landscape;
using View.Tiles.New.Landscape;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The terrain view's rules on the first map of the host's start (a new game; the rules read its mission and
    /// region): a tile's landscape by its type or the ground its building replaced, and its ground's height offset.</summary>
    public class TileTests : EngineTest
    {
        static LandscapeType Landscape(Type type, Type oldType, int x = 10, int z = 10) => new Tile(type, x, z) { oldType = oldType }.Convert();

        static float Offset(Type type, Type oldType) => TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(type, oldType);

        [Fact]
        public void ATileShowsTheLandscapeOfItsTypeOrOfTheGroundItsBuildingReplacedAtItsGroundsOffset()
        {
            Host.Program.Run("--new-game", "--frames", "110", "--dt", "0.1", "--data", DataPath);

            Assert.Equal(LandscapeType.Concrete, Landscape(Type.Turbine, Type.Concrete)); // a building keeps the ground it replaced
            Assert.Equal(LandscapeType.Ground, Landscape(Type.Turbine, Type.Greenery));
            Assert.Equal(LandscapeType.Ground, Landscape(Type.ShadePillar, Type.Beach)); // ...but for the listed ones on a beach
            Assert.Equal(LandscapeType.Ground, Landscape(Type.RocketSilo, Type.Beach, 32, 29)); // silos: ground inside (28, 36] on both axes
            Assert.Equal(LandscapeType.Ocean, Landscape(Type.RocketSilo, Type.Beach, 28, 32));    // ...ocean outside it
            Assert.Equal(LandscapeType.River, Landscape(Type.WaterPump, Type.Greenery));

            Assert.Equal(-0.5f, Offset(Type.LoadingPort, Type.River), 3); // over a river a port sinks
            Assert.Equal(0f, Offset(Type.LoadingPort, Type.Ocean), 3);     // over the ocean it floats
            Assert.Equal(0.2f, Offset(Type.Rubble, Type.None), 3);
            Assert.Equal(0f, Offset(Type.Greenery, Type.None), 3);
            Assert.False(TypeGroundHeightOffsetConfig.CompareTileHeights(new Tile(Type.Rubble, 5, 5, 2), new Tile(Type.Greenery, 6, 5, 2)));
            Assert.True(TypeGroundHeightOffsetConfig.CompareTileHeights(new Tile(Type.Soil, 5, 5, 2), new Tile(Type.Greenery, 6, 5, 2)));
        }
    }
}
