using Controller;
using Global;
using Model;
using UnityEngine;
using View.Effects;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The seedbank's snapshot of a finished map: MapCapture renders the map and keeps its tile types, the
    /// profile stores it on disk, and the seedbank rebuilds it from the stored image data.</summary>
    public class WorldSeedbankSnapshotTests : EngineTest
    {
        [Fact]
        public void ACapturedMapIsKeptByTheProfileAndRebuiltWithItsTypes()
        {
            var tiles = MapScene.Grid(Type.Soil);
            tiles[3, 5].type = Type.River;
            tiles[40, 2].type = Type.Greenery;
            var game = MapScene.Live(tiles);
            var capture = MapScene.Add<MapCapture>(c =>
            {
                c.greyscaleMaterial = new Material((Shader)null);
                c.RenderTextureWidth = 16;
            });

            capture.CaptureAndSave();
            var csm = CampaignStateManager.Instance;
            Assert.True(csm.SaveCurrentPlayerProfile());
            Assert.True(csm.LoadAndAssignPlayerProfile("test"));
            var stored = csm.PlayerProfileState.seedbankState.GetMissionImageData(Mission.TemperateRiver);

            Assert.True(stored.HasValue);
            var snapshot = Texture2DWithTypeArray.FromMissionImageData(stored.Value);
            Assert.Equal(16, snapshot.Texture2D.width);
            Assert.Equal(TextureFormat.R8, snapshot.Texture2D.format);
            Assert.Equal(Type.River, snapshot.GetTypeAt(new Vector2Int(3, 5)));
            Assert.Equal(Type.Greenery, snapshot.GetTypeAt(new Vector2Int(40, 2)));
            Assert.Equal(Type.Soil, snapshot.GetTypeAt(new Vector2Int(5, 3)));
            Assert.Null(csm.PlayerProfileState.seedbankState.GetMissionImageData(Mission.PolarVolcano));
            Assert.True(game.GameState.mapState.map.Length == snapshot.Types.Length);
        }
    }
}
