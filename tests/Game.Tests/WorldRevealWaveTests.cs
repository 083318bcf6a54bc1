using System.Collections.Generic;
using Controller;
using Controller.Map;
using UnityEngine;
using View.Effects.TileAnims;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Tile reveal waves: locked tiles whose model has changed are shown ring by ring (or batch by batch for a
    /// fluid) by syncing each to the gameplay grid.</summary>
    public class WorldRevealWaveTests : EngineTest
    {
        static Type Shown(int x, int z) => MapController.Instance.GetGameplayTile(x, z).type;
        static bool Locked(int x, int z) => MapSyncController.Instance.IsTileLocked(new Vector2Int(x, z));

        /// <summary>Locks the tile and changes its model behind the view's back, as a building's command does.</summary>
        static void ChangeHidden(GameController game, int x, int z, Type type)
        {
            MapSyncController.Instance.LockTile(x, z);
            game.GameState.mapState.GetTile(x, z).type = type;
        }

        [Fact]
        public void TheOutwardWaveRevealsTheAffectedLockedTilesRingByRingAndBouncesThem()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Soil));
            var origin = new Vector2Int(20, 20);
            var affected = new HashSet<Vector2Int>();
            foreach (var p in new[] { origin, new Vector2Int(21, 20), new Vector2Int(23, 20), new Vector2Int(20, 17) })
            {
                affected.Add(p);
                ChangeHidden(game, p.x, p.y, Type.Rock);
            }
            ChangeHidden(game, 19, 20, Type.Rock); // locked but not in the wave: left alone
            var changed = new List<Vector2Int>();

            TileAnimCircleTween.CreateTileWaveOutwards(origin, affected, delay: 0.5f,
                tileChangedCallback: t => changed.Add(new Vector2Int(t.X, t.Z)));

            Frames(4, 0.1f); // 0.4 s: still waiting
            Assert.Equal(Type.Soil, Shown(20, 20));
            Frames(2, 0.1f); // the first ring (radius 1)
            Assert.Equal(Type.Rock, Shown(20, 20));
            Assert.Equal(Type.Rock, Shown(21, 20));
            Assert.False(Locked(21, 20));
            Assert.Equal(Type.Soil, Shown(23, 20));
            Assert.True(MapController.Instance.GetGameplayTile(21, 20).CellVisuals.BounceTile.localPosition.y > 0f);

            Frames(4, 0.5f); // radius 2, 3 and the extra ring
            Assert.Equal(Type.Rock, Shown(23, 20));
            Assert.Equal(Type.Rock, Shown(20, 17));
            Assert.Equal(new[] { origin, new Vector2Int(21, 20), new Vector2Int(20, 17), new Vector2Int(23, 20) },
                SortedByRing(changed, origin));
            Assert.Equal(4, changed.Count);
            Assert.Equal(Type.Soil, Shown(19, 20));
            Assert.True(Locked(19, 20));
        }

        static Vector2Int[] SortedByRing(List<Vector2Int> changed, Vector2Int origin)
        {
            // The order within one ring follows the circle's scan; between rings it must follow the distance.
            for (int i = 1; i < changed.Count; i++)
                Assert.True(Vector2Int.Distance(origin, changed[i - 1]) <= Vector2Int.Distance(origin, changed[i]) + 0.5f);
            var byDistance = new List<Vector2Int>(changed);
            byDistance.Sort((a, b) => Vector2Int.Distance(origin, a).CompareTo(Vector2Int.Distance(origin, b)));
            return byDistance.ToArray();
        }

        [Fact]
        public void TheInwardWaveRevealsTheFarthestTilesFirst()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Soil));
            var origin = new Vector2Int(30, 30);
            var affected = new HashSet<Vector2Int> { new Vector2Int(32, 30), new Vector2Int(34, 30) };
            foreach (var p in affected) ChangeHidden(game, p.x, p.y, Type.Rock);

            TileAnimCircleTween.CreateTileWaveInwards(origin, affected, delay: 0.1f, bounceTile: false);

            Frames(5, 0.1f); // passes of radius 5, 4 and 3: only the far tile lies outside radius 3
            Assert.Equal(Type.Rock, Shown(34, 30));
            Assert.Equal(Type.Soil, Shown(32, 30));
            Frames(5, 0.1f); // radius 2 and 1
            Assert.Equal(Type.Rock, Shown(32, 30));
        }

        [Fact]
        public void FluidFillsBatchesInIntervalOrderAndFillsDryRiverbedsOnScreen()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Soil));
            ChangeHidden(game, 20, 20, Type.River); // the source tile
            ChangeHidden(game, 21, 20, Type.River);
            ChangeHidden(game, 25, 20, Type.River);
            ChangeHidden(game, 27, 20, Type.DryRiverbed);
            MapSyncController.Instance.LockTile(21, 21); // a bank beside the first batch
            var intervals = new Dictionary<int, List<Vector2Int>>
            {
                [3] = new List<Vector2Int> { new Vector2Int(27, 20) },
                [1] = new List<Vector2Int> { new Vector2Int(25, 20) },
                [0] = new List<Vector2Int> { new Vector2Int(21, 20) },
            };

            TileAnimFloodFill.FillOutwards(new Vector2Int(20, 20), intervals, 0f, null, Type.River);

            Assert.Equal(Type.River, Shown(20, 20));
            Assert.Equal(Type.River, Shown(21, 20));
            Assert.False(Locked(21, 20));
            Assert.False(Locked(21, 21));
            Assert.Equal(Type.Soil, Shown(25, 20));
            Frames(1, 0.14f);
            Assert.Equal(Type.River, Shown(25, 20));
            Assert.Equal(Type.Soil, Shown(27, 20));
            Frames(1, 0.14f);
            Assert.Equal(Type.River, Shown(27, 20)); // shown as water while the model is still a dry bed
            Assert.Equal(Type.DryRiverbed, game.GameState.mapState.GetTile(27, 20).type);
        }
    }
}
