using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Lib.Pathfinding;
using Model;
using View.Tiles.Gameplay;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Grid A* over the gameplay tiles (Lib.Pathfinding.Pathfinder).</summary>
    public class MapPathfindingTests : EngineTest
    {
        static GameplayTile G(int x, int z) => MapController.Instance.GetGameplayTile(x, z);

        static void AssertConnected(List<GameplayTile> path, bool diagonal)
        {
            for (int i = 1; i < path.Count; i++)
            {
                int dx = System.Math.Abs(path[i].X - path[i - 1].X), dz = System.Math.Abs(path[i].Z - path[i - 1].Z);
                Assert.True(dx <= 1 && dz <= 1 && (diagonal || dx + dz == 1), $"step {i} jumps");
            }
        }

        [Fact]
        public void APathFollowsTheAllowedTypeAroundABend()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int z = 5; z <= 20; z++) tiles[5, z].type = Type.River;   // up
            for (int x = 5; x <= 15; x++) tiles[x, 20].type = Type.River;  // then right
            MapScene.Live(tiles);

            var path = Pathfinder.Pathfind(G(5, 5), G(15, 20), true, false, false, false, Type.River);

            // Listed from the target back to the start, which its callers read from the end.
            Assert.Equal(15 + 10 + 1, path.Count);
            Assert.Same(G(15, 20), path.First());
            Assert.Same(G(5, 5), path.Last());
            Assert.All(path, t => Assert.Equal(Type.River, t.type));
            AssertConnected(path, false);
        }

        [Theory]
        [InlineData(false, 11)] // blocked at the step: the closest reachable tile ends the path
        [InlineData(true, 16)]  // allowed to move over heights
        public void AHeightStepStopsAPathShortOfItsTarget(bool overHeights, int length)
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int z = 5; z <= 20; z++) tiles[5, z].type = Type.River;
            for (int z = 16; z <= 20; z++) tiles[5, z].height = 1;
            MapScene.Live(tiles);

            var path = Pathfinder.Pathfind(G(5, 5), G(5, 20), true, false, overHeights, false, Type.River);

            Assert.Equal(length, path.Count);
            Assert.Same(G(5, 5 + length - 1), path.First());
        }

        [Theory]
        [InlineData(false, 21)] // four directions: 10 + 10 steps
        [InlineData(true, 11)]  // diagonals: 10 steps
        public void DiagonalMovesShortenOpenGround(bool diagonal, int length)
        {
            MapScene.Live(MapScene.Grid(Type.River));

            var path = Pathfinder.Pathfind(G(10, 10), G(20, 20), true, diagonal, false, false, Type.River);

            Assert.Equal(length, path.Count);
            AssertConnected(path, diagonal);
        }

        [Fact]
        public void DiagonalsDoNotCutTheCornerOfAForbiddenTile()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[10, 10].type = tiles[11, 11].type = tiles[10, 11].type = Type.River; // an L: (10,10) -> (10,11) -> (11,11)
            MapScene.Live(tiles);

            var cutting = Pathfinder.Pathfind(G(10, 10), G(11, 11), true, true, false, false, Type.River);
            var careful = Pathfinder.Pathfind(G(10, 10), G(11, 11), true, true, false, true, Type.River);

            Assert.Equal(2, cutting.Count);
            Assert.Equal(3, careful.Count);
        }
    }
}
