using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Placing a building on the first map of the host's start (a new game): MapController's placement rules, a
    /// provider's connections, a building placed over another, a preview's copy of the state, and what click places the held building. The ground is laid
    /// flat by a command, as a building's own command lays it.</summary>
    public class ModelPlacementTests : EngineTest
    {
        /// <summary>A new game with tutorials off, past its intro and handbook, a difficulty chosen.</summary>
        GameController Game()
        {
            var file = System.IO.Path.Combine(DataPath, "input.txt");
            System.IO.File.WriteAllText(file, NewGameWithoutTutorials);
            Host.Program.Run("--input", file, "--frames", "400", "--dt", "0.05", "--data", DataPath);
            return GameController.Instance;
        }

        /// <summary>Lays <paramref name="type"/> at height 0 over x0..x1, z0..z1.</summary>
        static void Lay(GameController game, Type type, int x0, int x1, int z0, int z1)
        {
            var deltas = new List<Delta>();
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    deltas.Add(new Delta(game.GameState.mapState.GetTile(x, z), type, newHeight: 0));
            game.ExecuteCommand(new Command(deltas));
        }

        /// <summary>The left button pressed at <paramref name="from"/>, held <paramref name="frames"/> frames of 1/4 s, released at
        /// <paramref name="to"/>.</summary>
        static void Press(Vector2 from, Vector2 to, int frames)
        {
            Mouse.current.SetPosition(from);
            Mouse.current.SetButton(MouseButton.Left, true);
            Frames(frames, 0.25f);
            Mouse.current.SetPosition(to);
            Mouse.current.SetButton(MouseButton.Left, false);
            Frames(1, 0.1f);
        }

        static bool CanPlace(Type type, int x, int z) => MapController.Instance.CanPlaceBuildingAtLocation(type.CreateBuilding(x, z), new Vector2Int(x, z));

        [Fact]
        public void FootprintRulesAndProvidersConnectionsDecidePlacementAndABuildingPlacedOverAnotherReplacesIt()
        {
            var game = Game();
            var map = game.GameState.mapState;
            Lay(game, Type.Soil, 10, 29, 10, 29);
            Lay(game, Type.Wasteland, 34, 63, 4, 31);
            Lay(game, Type.Soil, 58, 63, 18, 23);

            // A 2x2 irrigator at (20, 20): each broken rule on its footprint tile (21, 21) refuses it.
            Assert.True(CanPlace(Type.Irrigator, 20, 20));
            Assert.False(CanPlace(Type.Irrigator, 63, 20)); // off the map
            var corner = map.GetTile(21, 21);
            corner.type = Type.River;
            Assert.False(CanPlace(Type.Irrigator, 20, 20));
            corner.type = Type.Soil;
            corner.height = 1;
            Assert.False(CanPlace(Type.Irrigator, 20, 20));
            corner.height = 0;
            corner.radioactivity = 1;
            Assert.False(CanPlace(Type.Irrigator, 20, 20));
            corner.radioactivity = 0;
            corner.isOnFire = true;
            Assert.False(CanPlace(Type.Irrigator, 20, 20));
            corner.isOnFire = false;
            Assert.True(CanPlace(Type.Irrigator, 20, 20));
            MapController.Instance.RestrictNextBuildingToOnlyTheseTiles(new HashSet<Tile> { map.GetTile(12, 12) });
            Assert.False(CanPlace(Type.Irrigator, 20, 20));
            MapController.Instance.ClearTileRestrictions();

            // A turbine powers four consumers in its reach; a fifth is refused, as is one out of reach and a second
            // turbine on a powered tile, which says why.
            var turbine = (Turbine)Type.Turbine.CreateBuilding(42, 16);
            game.ExecuteCommand(new Command(turbine, true));
            Assert.False(CanPlace(Type.ToxinScrubber, 60, 28));
            foreach (var (x, z) in new[] { (37, 11), (37, 19), (45, 11), (45, 19) })
            {
                Assert.True(CanPlace(Type.ToxinScrubber, x, z));
                game.ExecuteCommand(new Command(Type.ToxinScrubber.CreateBuilding(x, z), true));
            }
            Assert.Equal(4, turbine.GetCurrentConnectionCount());
            Assert.False(CanPlace(Type.ToxinScrubber, 42, 10));
            var second = (Turbine)Type.Turbine.CreateBuilding(40, 22);
            Assert.False(MapController.Instance.CanPlaceBuildingAtLocation(second, new Vector2Int(40, 22)));
            Assert.Equal(CantPlaceReason.BadConnectivity, second.GetCantPlaceReason());

            // A 3x3 excavator over a turbine takes its place and its power's reach.
            var old = Type.Turbine.CreateBuilding(56, 26);
            game.ExecuteCommand(new Command(old, true));
            Assert.True(map.GetTile(62, 26).HasResource(Resource.Power));
            var excavator = Type.Excavator.CreateBuilding(55, 25);
            game.ExecuteCommand(new Command(excavator, true));
            Assert.Same(excavator, map.GetBuildingAt(map.GetTile(56, 26)));
            Assert.DoesNotContain(old, map.Buildings);
            Assert.False(map.GetTile(62, 26).HasResource(Resource.Power));

            // A preview (as the HUD shows a held building's effect) changes only a copy of the state.
            var preview = game.GameState.GetCopyOfState();
            preview.ProjectCommand(new Command(Type.Excavator.CreateBuilding(50, 5)));
            Assert.Equal(Type.Excavator, preview.mapState.GetTile(51, 6).type);
            Assert.True(preview.currency < game.GameState.currency);
            Assert.Equal(Type.Wasteland, map.GetTile(51, 6).type);

            // The player's irrigator, held from the build bar, goes down on a short, still click, not at the end of a drag
            // (the pointer moved 3 px) or of a press held over a second.
            var script = Host.InputScript.Parse("0 button IrrigatorButton\n+1 tile 20 20\n");
            for (int frame = 0; frame < 2; frame++) { script.Apply(frame); Frames(1, 0.1f); }
            var spot = Host.InputScript.TileOnScreen(20, 20);
            Press(spot, spot + new Vector2(3, 0), 1);
            Assert.Null(map.GetBuildingAt(map.GetTile(20, 20)));
            Press(spot, spot, 5);
            Assert.Null(map.GetBuildingAt(map.GetTile(20, 20)));
            Press(spot, spot, 1);
            Assert.Equal(Type.Irrigator, map.GetBuildingAt(map.GetTile(20, 20))?.Type);
        }
    }
}
