using System.IO;
using System.Linq;
using Controller.Map;
using UnityEngine;
using UnityEngine.InputSystem;
using View.Handlers.Selection;
using Xunit;

namespace Game.Tests
{
    /// <summary>The host's input file from its start: menu buttons, then the pointer over a map tile picks that tile
    /// through the physics rays.</summary>
    public class HostInputTests : EngineTest
    {
        [Fact]
        public void ButtonsStartANewGameAndThePointerOverATilePicksThatTileThroughTheCameraRay()
        {
            var input = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(input, Host.InputScript.NewGame + "wait Main\n+60 tile 32 32\n");
            var summary = Host.Program.Run("--input", input, "--frames", "640", "--data", DataPath);

            Assert.Contains("scene=Main", summary);
            Assert.Contains("mission=TemperateRiver tier=1", summary);
            Assert.Contains("unlocked=TemperateRiver", summary);

            // The pointer at the screen's centre: the ray enters the tile's top, then its neighbours' sides below.
            var camera = Camera.main;
            var tile = MapController.Instance.GetGameplayTile(32, 32);
            var ray = camera.ScreenPointToRay(Mouse.current.position.ReadValue());
            Assert.True(Physics.RaycastAll(ray, 100f, LayerMasks.Gameplay).Length > 1);
            var picked = SelectionHandler.Instance.GetGameplayTileFromLayerViewport(camera.ScreenToViewportPoint(Mouse.current.position.ReadValue()), LayerMasks.Gameplay);
            Assert.Same(tile, picked);

            // Raycast gives the nearest hit, on the tile's surface; the mask and the distance are kept.
            Assert.True(Physics.Raycast(ray, out var hit, 100f, LayerMasks.Gameplay));
            Assert.Same(tile.TileCollider, hit.transform);
            Assert.Equal(tile.GetSurfacePosition().y, hit.point.y, 3);
            Assert.False(Physics.Raycast(ray, out _, 100f, LayerMasks.Highlight));
            Assert.False(Physics.Raycast(ray, out _, hit.distance - 0.1f, LayerMasks.Gameplay));
        }
    }
}
