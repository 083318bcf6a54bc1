using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Decor with rules: trees kept as persistent props on forest tiles; drone spark points handed out one at a time.</summary>
    public class DecorTests : EngineTest
    {
        [Fact]
        public void AForestTileGrowsAGreenTreePropThatIsRemovedWhenTheForestIsCut()
        {
            var tree = MapScene.Prefab<View.Decor.PersistentProp>("Tree");
            MapScene.Set(tree, "greeneryBlendIncrement", 0.1f);
            MapScene.Set(tree, "maxGreeneryBlend", 0.3f);
            var holder = Framework.ScriptableObjectSingleton<Data.PrefabHolder>.Instance;
            var before = holder.treePrefab;
            holder.treePrefab = new Data.PrefabHolder.PropWithSize { prefabs = new[] { tree.gameObject }, size = Vector2Int.one };
            try
            {
                var tiles = MapScene.Grid(Model.Type.Greenery);
                tiles[10, 10].type = Model.Type.Forest;
                var game = MapScene.Live(tiles);
                var props = Controller.PersistentPropsController.Instance;
                var cell = Controller.Map.MapController.Instance.GetGameplayTile(10, 10);

                Assert.True(props.HasPropAt(10, 10));
                Assert.False(props.HasPropAt(11, 10));
                var prop = cell.GetComponentInChildren<View.Decor.PersistentProp>();
                Assert.Equal(0.3f, BootWiring.Get<float>(prop, "_targetGreeneryBlend"), 4); // ten steps of 0.1, capped
                Assert.True(cell.hasTree);

                var tile = game.GameState.mapState.GetTile(10, 10);
                game.ExecuteCommand(new Model.Commands.Command(new System.Collections.Generic.List<Model.Commands.Delta> { new Model.Commands.Delta(tile, Model.Type.Soil) }));
                Controller.MapSyncController.Instance.ManuallySyncTile(new Vector2Int(10, 10));
                Frames(1);

                Assert.False(props.HasPropAt(10, 10));
                Assert.False(prop);
            }
            finally { holder.treePrefab = before; }
        }

        [Fact]
        public void ASparkPointGoesToOneDroneAtATimeAndAnEmptyPoolGivesNone()
        {
            var points = MapScene.Add<DroneInterestPoints>(p =>
                MapScene.Set(p, "_interestPoints", new[] { new GameObject("A").transform, new GameObject("B").transform }));
            Frames(1);

            var first = points.ReserveInterestPoint();
            var second = points.ReserveInterestPoint();
            Assert.NotNull(first);
            Assert.NotNull(second);
            Assert.NotSame(first, second);
            Assert.Null(points.ReserveInterestPoint()); // all taken: the drone ends its spark

            points.ReleaseInterestPoint(first);
            points.ReleaseInterestPoint(first);
            Assert.Same(first, points.ReserveInterestPoint());
            Assert.Null(points.ReserveInterestPoint()); // released twice, pooled once
        }
    }
}
