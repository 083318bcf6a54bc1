using Controller.Map;
using Global;
using Lib.Debug;
using Lib.Powers;
using UnityEngine.InputSystem;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The player's (debug) powers and the developer cheats.</summary>
    public class PowerTests : EngineTest
    {
        static T Paint<T>(int x, int z) where T : ChangeTerrain
        {
            var power = MapScene.Add<T>(active: false); // a button of the powers panel, not shown
            MapScene.Set(power, "_hitTile", MapController.Instance.GetGameplayTile(x, z));
            power.ChangeTiles();
            return power;
        }

        [Fact]
        public void TerrainPowersPaintTheirCircleThroughACommand()
        {
            var tiles = MapScene.Grid(Type.Soil);
            tiles[22, 20].type = Type.River;
            tiles[22, 20].height = -2;
            tiles[41, 40].type = Type.Rock;
            var game = MapScene.Live(tiles);
            var map = game.GameState.mapState;

            // RaiseLand: the circle (radius 3) rises one level as wasteland; deep water only rises.
            Paint<RaiseLand>(20, 20);
            Assert.Equal((Type.Wasteland, 1), (map.GetTile(23, 20).type, map.GetTile(23, 20).height));
            Assert.Equal((Type.River, -1), (map.GetTile(22, 20).type, map.GetTile(22, 20).height));
            Assert.Equal((Type.Soil, 0), (map.GetTile(24, 20).type, map.GetTile(24, 20).height));

            // CreateAsh: the circle burns, rock is spared, and the view is synced.
            Paint<CreateAsh>(40, 40);
            Assert.Equal(Type.Ash, map.GetTile(43, 40).type);
            Assert.Equal(Type.Rock, map.GetTile(41, 40).type);
            Assert.Equal(Type.Soil, map.GetTile(44, 40).type);
            Assert.Equal(Type.Ash, MapController.Instance.GetGameplayTile(43, 40).type);
        }

        [Theory]
        [InlineData(false, 1000)]
        [InlineData(true, 2000)]
        public void RightShiftMAddsMoneyOnlyWhenTheProfileEnablesCheats(bool enabled, int currency)
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Soil));
            CampaignStateManager.Instance.PlayerProfileState.settingsState.SetBoolSetting("CheatsEnabled", enabled);
            MapScene.Add<DebugUtils>();
            Frames(1);

            var keyboard = Keyboard.current;
            keyboard.SetKey(Key.RightShift, true);
            keyboard.SetKey(Key.M, true);
            Frames(1);
            keyboard.SetKey(Key.M, false);
            keyboard.SetKey(Key.RightShift, false);
            Frames(1);

            Assert.Equal(currency, game.GameState.currency);
        }
    }
}
