using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The map simulation on the first map of the host's start (a new game): MapSyncController's batched tile
    /// rules over ground laid by commands. PlayHostTests sees the river green the soil a scrubber made.</summary>
    public class MapSyncTests : EngineTest
    {
        /// <summary>Lays <paramref name="type"/> at <paramref name="height"/> over x0..x1, z0..z1.</summary>
        static void Lay(Type type, int x0, int x1, int z0, int z1, int height = 0)
        {
            var deltas = new List<Delta>();
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    deltas.Add(new Delta(GameController.Instance.GameState.mapState.GetTile(x, z), type, newHeight: height));
            GameController.Instance.ExecuteCommand(new Command(deltas));
        }

        static Type Shown(int x, int z) => MapController.Instance.GetGameplayTile(x, z).type;

        [Fact]
        public void ALockedTileWaitsForAStableMapAndFireSpreadsOverItsLevelAndLeavesAsh()
        {
            Host.Program.Run("--new-game", "--frames", "110", "--dt", "0.1", "--data", DataPath);
            var map = GameController.Instance.GameState.mapState;
            Lay(Type.Soil, 5, 12, 4, 20);
            Lay(Type.River, 4, 4, 4, 20);
            MapSyncController.Instance.LockTile(5, 13);
            Lay(Type.Greenery, 23, 27, 6, 10);
            Lay(Type.Greenery, 25, 25, 10, 10, 1); // a step up: fire does not climb it
            Frames(3, 0.1f);
            TileRules.ChangeTileToFire(MapController.Instance.GetGameplayTile(25, 9));

            Frames(12, 0.1f);
            Assert.True(map.GetTile(26, 9).isOnFire);
            Assert.False(map.GetTile(25, 10).isOnFire);

            Frames(18, 0.1f); // 3 s: the river greens the soil beside it, but not the locked tile
            Assert.Equal(Type.Greenery, map.GetTile(5, 8).type);
            Assert.Equal(Type.Greenery, Shown(5, 8));
            Assert.Equal(Type.Soil, map.GetTile(6, 8).type); // greenery passes the river's cleansing no further
            Assert.Equal(Type.Soil, map.GetTile(5, 13).type);
            Assert.True(MapSyncController.Instance.IsTileLocked(new Vector2Int(5, 13)));

            Frames(90, 0.1f); // the fire out, the map stable, then its 5 s lock timer
            Assert.False(MapSyncController.Instance.IsTileLocked(new Vector2Int(5, 13)));
            Frames(10, 0.1f);
            Assert.Equal(Type.Greenery, map.GetTile(5, 13).type);
            Assert.Equal(Type.Ash, map.GetTile(25, 9).type);
            Assert.False(map.GetTile(25, 9).isOnFire);
            Assert.Equal(Type.Greenery, map.GetTile(25, 10).type);
        }
    }
}
