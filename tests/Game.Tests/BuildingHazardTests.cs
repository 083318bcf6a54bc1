using Controller;
using Controller.Map;
using Lib;
using Model;
using Model.Buildings.Nature;
using Utils.UiAnimation;
using View.Handlers;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The hazard a destroyed building leaves behind.</summary>
    public class BuildingHazardTests : ViewTest
    {
        public override void Dispose()
        {
            Data.WaterTextureHolder.Instance.WaterMapping.Remove(Type.LavaSource);
            base.Dispose();
        }

        [Theory]
        [InlineData(Type.Fissure, Type.LavaSource)]
        [InlineData(Type.Wasteland, Type.Wasteland)] // nothing to replace
        public void ADestroyedFissureIsReplacedByALavaSource(Type ground, Type after)
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[20, 20].type = ground;
            var game = Live(tiles);
            BuildingPrefab(Type.LavaSource);
            // The water asset's entry for lava (its plainest form holds river and riverbed only).
            Data.WaterTextureHolder.Instance.WaterMapping[Type.LavaSource] = new Data.WaterTextureHolder.WaterData { WaterLayer = View.Effects.ShaderHelper.WaterLayer.River };
            UIHandler.Instance.undoButton = MapScene.Add<UiTweener>();
            var map = game.GameState.mapState;

            new BuildingAutomaticReplacer().ReplaceBuilding(map.GetTile(20, 20), playPlacementEffects: false);

            Assert.Equal(after, map.GetTile(20, 20).type);
            Assert.Equal(after == Type.LavaSource, map.GetBuildingAt(map.GetTile(20, 20)) is LavaSource);
            Assert.Equal(after == Type.LavaSource, MapController.Instance.GetViewBuildingAt(MapController.Instance.GetGameplayTile(20, 20)) != null);
            Assert.True(UIHandler.Instance.undoButton.IsHidden);
        }
    }
}
