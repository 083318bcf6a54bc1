using System.Linq;
using Controller;
using Controller.Map;
using Model;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The map simulation: MapSyncController's batched tile-rule runs over the gameplay grid.</summary>
    public class MapSyncTests : EngineTest
    {
        static Tile[,] SoilWithRiverAt(int riverX)
        {
            var tiles = MapScene.Grid(Type.Soil);
            for (int z = 0; z < 64; z++) tiles[riverX, z].type = Type.River;
            return tiles;
        }

        [Fact]
        public void TheTickGreensSoilBesideTheRiverAndPaysForItThenSettles()
        {
            var game = MapScene.Live(SoilWithRiverAt(10));
            var map = game.GameState.mapState;
            var before = game.GameState.currency;

            Frames(30, 0.1f); // 3 s: one batch a frame, every batch has run a few times

            for (int z = 0; z < 64; z++)
            {
                Assert.Equal(Type.Greenery, map.GetTile(9, z).type);
                Assert.Equal(Type.Greenery, map.GetTile(11, z).type);
                Assert.Equal(Type.Soil, map.GetTile(12, z).type); // greenery cleanses no further
                Assert.Equal(map.GetTile(11, z).type, MapController.Instance.GetGameplayTile(11, z).type);
            }
            Assert.Equal(before + 2 * 64, game.GameState.currency);
            Assert.True(MapSyncController.Instance.IsStable);
        }

        [Fact]
        public void LockedTilesAreLeftAloneUntilTheMapHasBeenStableForFiveSeconds()
        {
            var game = MapScene.Live(SoilWithRiverAt(10));
            MapSyncController.Instance.LockTile(11, 20);

            Frames(30, 0.1f);
            Assert.Equal(Type.Soil, game.GameState.mapState.GetTile(11, 20).type);
            Assert.True(MapSyncController.Instance.IsTileLocked(new Vector2Int(11, 20)));

            Frames(60, 0.1f); // 6 s more of a stable map
            Assert.False(MapSyncController.Instance.IsTileLocked(new Vector2Int(11, 20)));
            Frames(10, 0.1f);
            Assert.Equal(Type.Greenery, game.GameState.mapState.GetTile(11, 20).type);
        }

        [Fact]
        public void FireSpreadsToBurnableNeighboursOfTheSameHeightAndLeavesAsh()
        {
            var tiles = MapScene.Grid(Type.Greenery);
            tiles[10, 20].isOnFire = true;
            tiles[10, 21].height = 1; // a step up: fire does not climb it
            var game = MapScene.Live(tiles);
            var map = game.GameState.mapState;

            Frames(6, 0.1f);
            Assert.True(map.GetTile(11, 20).isOnFire);
            Assert.True(MapController.Instance.GetGameplayTile(11, 20).burnable.enabled);
            Assert.False(map.GetTile(10, 21).isOnFire);

            Frames(50, 0.1f);
            Assert.Equal(Type.Ash, map.GetTile(10, 20).type);
            Assert.False(map.GetTile(10, 20).isOnFire);
            Assert.Equal(Type.Greenery, map.GetTile(10, 21).type);
        }

        [Theory]
        [InlineData(Type.Snow, Type.Greenery)]      // outside the polar region snow melts to what lies beneath
        [InlineData(Type.DeadForest, Type.Forest)]  // dead forest beside vegetation grows back
        public void AmbientRulesChangeATileFromItsSurroundings(Type start, Type end)
        {
            var game = MapScene.Live(MapScene.Grid(Type.Greenery));
            var map = game.GameState.mapState;
            Random.InitState(4);
            game.ExecuteCommand(new Command(new System.Collections.Generic.List<Delta> { new Delta(map.GetTile(11, 20), start) }));
            Assert.Equal(start, map.GetTile(11, 20).type);

            Frames(40, 0.1f); // ten rounds of the batches

            Assert.Equal(end, map.GetTile(11, 20).type);
            Assert.Equal(end, MapController.Instance.GetGameplayTile(11, 20).type);
        }
    }
}
