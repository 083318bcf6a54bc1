using System.Collections.Generic;
using System.Linq;
using Controller;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>What buildings do to the tiles in their reach, on the first map of the host's start (a new game), over
    /// ground laid flat by commands: the scrubber, the calcifier, the irrigator, a climate machine and a humidity machine.</summary>
    public class ModelTerrainTests : EngineTest
    {
        static GameController Game => GameController.Instance;

        static Tile T(int x, int z) => Game.GameState.mapState.GetTile(x, z);

        /// <summary>Lays <paramref name="type"/> at height 0 over x0..x1, z0..z1.</summary>
        static void Lay(Type type, int x0, int x1, int z0, int z1)
        {
            var deltas = new List<Delta>();
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    deltas.Add(new Delta(T(x, z), type, newHeight: 0));
            Game.ExecuteCommand(new Command(deltas));
        }

        static Command Place(Type type, int x, int z)
        {
            var command = new Command(type.CreateBuilding(x, z), true);
            Game.ExecuteCommand(command);
            return command;
        }

        static bool Locked(int x, int z) => MapSyncController.Instance.IsTileLocked(new Vector2Int(x, z));

        [Fact]
        public void EachBuildingChangesTheTilesInItsReachByItsRule()
        {
            Host.Program.Run("--new-game", "--frames", "110", "--dt", "0.1", "--data", DataPath);

            // A scrubber, powered by a turbine, cleans wasteland to soil 4 tiles out from its footprint.
            Lay(Type.Wasteland, 4, 20, 4, 20);
            Place(Type.Turbine, 6, 10);
            var currency = Game.GameState.currency;
            var scrubber = Type.ToxinScrubber.CreateBuilding(10, 10);
            Game.ExecuteCommand(new Command(scrubber, true));
            Assert.Equal(Type.ToxinScrubber, T(11, 10).type);
            Assert.Equal(Type.Soil, T(15, 10).type);
            Assert.Equal(Type.Wasteland, T(17, 10).type);
            Assert.Equal(currency - scrubber.Cost, Game.GameState.currency);

            // A calcifier on a river turns the wasteland in its reach to rock and locks it; greenery is not its type.
            Lay(Type.Wasteland, 24, 40, 4, 20);
            Lay(Type.River, 30, 30, 10, 10);
            Lay(Type.Greenery, 30, 30, 11, 11);
            Place(Type.Calcifier, 30, 10);
            Assert.Equal(Type.Calcifier, T(30, 10).type);
            Assert.Equal(Type.Rock, T(32, 10).type);
            Assert.True(Locked(32, 10));
            Assert.Equal(Type.Greenery, T(30, 11).type);
            Assert.Equal(Type.Wasteland, T(33, 10).type);

            // An irrigator greens each tile of its squares once and pays once a tile.
            Lay(Type.Soil, 44, 63, 4, 30);
            var irrigator = (Irrigator)Type.Irrigator.CreateBuilding(53, 17);
            var command = new Command(irrigator, true);
            var greened = command.deltas.Where(d => d.newType == Type.Greenery).ToList();
            Assert.NotEmpty(greened);
            Assert.Equal(greened.Count, greened.Select(d => (d.x, d.z)).Distinct().Count());
            Assert.Equal(greened.Count - irrigator.Cost, command.currencyDelta);

            // A flash freezer turns greenery in its reach to snow and locks it.
            Lay(Type.Greenery, 4, 20, 30, 46);
            Place(Type.FlashFreezer, 10, 38);
            Assert.Equal(Type.Snow, T(13, 38).type);
            Assert.True(Locked(13, 38));
            Assert.Equal(Type.Greenery, T(16, 38).type);

            // A dehumidifier dries the river in its reach: 1.5 humidity a tile.
            Lay(Type.Wasteland, 24, 40, 30, 46);
            foreach (var (x, z) in new[] { (32, 38), (30, 40), (28, 38) }) Lay(Type.River, x, x, z, z);
            var climate = Game.GameState.climateState;
            var humidity = climate.ClimateParameters.Keys.Single(p => p.name == "Humidity");
            var before = climate.ClimateParameters[humidity];
            Place(Type.Dehumidifier, 30, 38);
            Assert.Equal(Type.DryRiverbed, T(32, 38).type);
            Assert.Equal(before - 4.5f, climate.ClimateParameters[humidity], 3);
        }
    }
}
