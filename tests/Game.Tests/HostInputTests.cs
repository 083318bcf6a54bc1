using System.IO;
using System.Linq;
using Controller.Map;
using UnityEngine;
using UnityEngine.InputSystem;
using View.Handlers.Selection;
using Xunit;

namespace Game.Tests
{
    /// <summary>The host's input file from its start: menu buttons and keys lead into the first mission, then the
    /// pointer over a map tile makes it the selected tile through the camera's ray, before and after a pan.</summary>
    public class HostInputTests : EngineTest
    {
        public override void Dispose()
        {
            Keyboard.current.SetKey(Key.W, false);
            base.Dispose();
        }

        [Fact]
        public void ThePointerOverATileSelectsThatTileFromTheStartingViewAndAfterAPan()
        {
            // Escape skips the intro film, Escape closes the handbook, then a difficulty is chosen and confirmed.
            var input = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(input, Host.InputScript.NewGame + "wait Main\n+30 key Escape\n+60 key Escape\n" +
                "+30 button DifficultySelectButton(Clone)\n+10 button ConfirmButton\n+120 tile 20 24\n");
            var summary = Host.Program.Run("--input", input, "--frames", "780", "--data", DataPath);

            Assert.Contains("scene=Main", summary);
            Assert.Contains("mission=TemperateRiver tier=1", summary);
            Assert.Contains("unlocked=TemperateRiver", summary);
            var selection = SelectionHandler.Instance;
            Assert.Same(MapController.Instance.GetGameplayTile(20, 24), selection.SelectedTile);

            // The ray enters the tile's top, then its neighbours' sides below: Raycast gives the nearest hit, on the
            // tile's surface; the mask and the distance are kept.
            var ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            Assert.True(Physics.RaycastAll(ray, 100f, LayerMasks.Gameplay).Length > 1);
            Assert.True(Physics.Raycast(ray, out var hit, 100f, LayerMasks.Gameplay));
            Assert.Same(selection.SelectedTile.TileCollider, hit.transform);
            Assert.Equal(selection.SelectedTile.GetSurfacePosition().y, hit.point.y, 3);
            Assert.False(Physics.Raycast(ray, out _, 100f, LayerMasks.Highlight));
            Assert.False(Physics.Raycast(ray, out _, hit.distance - 0.1f, LayerMasks.Gameplay));

            // Holding the pan key moves the view up the map's diagonal; the pointer then goes over another tile (the
            // tutorial shows the map's first quarter only).
            var pivot = CameraController.Instance.pivot.position;
            Keyboard.current.SetKey(Key.W, true);
            Frames(60);
            Keyboard.current.SetKey(Key.W, false);
            Frames(30);
            Assert.True(CameraController.Instance.pivot.position.x > pivot.x + 5f);
            Mouse.current.SetPosition(Host.InputScript.TileOnScreen(27, 29));
            Frames(2);
            Assert.Same(MapController.Instance.GetGameplayTile(27, 29), selection.SelectedTile);
        }
    }
}
