using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Placing a building on the first map of the host's start (a new game): MapController's placement rules, a
    /// provider's connections, a building placed over another, and a preview's copy of the state. The ground is laid
    /// flat by a command, as a building's own command lays it.</summary>
    public class ModelPlacementTests : EngineTest
    {
        GameController Game()
        {
            Host.Program.Run("--new-game", "--frames", "110", "--dt", "0.1", "--data", DataPath);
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
        }
    }
}
