using Controller;
using Model;
using Model.Buildings;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>What the climate machines and the other terrain-changing buildings do to the tiles in their range.</summary>
    public class BuildingClimateTests : EngineTest
    {
        [Theory]
        [InlineData(Type.Dehumidifier, Type.River, 0, Type.DryRiverbed, 0)]
        [InlineData(Type.Dehumidifier, Type.Greenery, 0, Type.DryBrush, 0)]
        [InlineData(Type.Dehumidifier, Type.Sunflower, 0, Type.Sunflower, 0, false)] // spared, so untouched
        [InlineData(Type.FlashFreezer, Type.Greenery, 0, Type.Snow, 0)]
        [InlineData(Type.FlashFreezer, Type.Ash, 0, Type.DirtySnow, 0)]
        [InlineData(Type.FlashFreezer, Type.Ocean, -1, Type.Ice, 0)] // ice sits at sea level, as the ice-forming tile rule makes it
        [InlineData(Type.CombustionPlant, Type.Greenery, 0, Type.Ash, 0)]
        [InlineData(Type.CombustionPlant, Type.Forest, 0, Type.DeadForest, 0)]
        [InlineData(Type.CloudSeeder, Type.River, 0, Type.River, 0)]
        [InlineData(Type.UberCloudSeeder, Type.Greenery, 0, Type.DryRiverbed, 0)]
        public void AClimateMachineTurnsEachTileInRangeToItsTypeAndLocksIt(Type machine, Type ground, int height, Type type, int newHeight, bool locked = true)
        {
            var tiles = MapScene.Grid(Type.Rock);
            tiles[33, 30].type = ground;
            tiles[33, 30].height = height;
            tiles[36, 30].type = ground; // out of range
            var game = MapScene.MainScene(tiles);
            Frames(1);

            game.ExecuteCommand(new Command(machine.CreateBuilding(30, 30), true));

            var map = game.GameState.mapState;
            Assert.Equal(machine, map.GetTile(30, 30).type);
            Assert.Equal((type, newHeight), (map.GetTile(33, 30).type, map.GetTile(33, 30).height));
            Assert.Equal(ground, map.GetTile(36, 30).type);
            Assert.Equal(locked, MapSyncController.Instance.IsTileLocked(new Vector2Int(33, 30)));
        }

        [Theory]
        [InlineData(Type.CloudSeeder, 1.5f)]   // +0.5 per wet tile
        [InlineData(Type.Dehumidifier, -4.5f)] // -1.5 per dried tile
        public void AHumidityMachineChangesHumidityInProportionToTheWetTilesInRange(Type machine, float change)
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[32, 30].type = tiles[30, 32].type = tiles[28, 30].type = Type.River;
            var game = MapScene.MainScene(tiles);
            Frames(1);
            var climate = game.GameState.climateState;
            var humidity = game.GameState.MissionData.climateData.parametersPresent[1].parameter;
            var before = climate.ClimateParameters[humidity];

            game.ExecuteCommand(new Command(machine.CreateBuilding(30, 30), true));

            Assert.Equal(before + change, climate.ClimateParameters[humidity], 3);
        }

        [Fact]
        public void AGeothermalPlantMeltsSnowInRangeToTheTypeBeneath()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[29, 30].type = Type.Lava;
            tiles[34, 31].type = Type.Snow;
            tiles[38, 31].type = Type.Snow;
            var game = MapScene.MainScene(tiles);
            Frames(1);
            var map = game.GameState.mapState;
            map.typesBeneath[34 * 64 + 31] = Type.Soil;
            var plant = Type.GeothermalPlant.CreateBuilding(30, 30);
            Assert.True(plant.AllowedOnTile(map.GetTile(30, 30))); // beside lava at the same height

            game.ExecuteCommand(new Command(plant, true));

            Assert.Equal(Type.GeothermalPlant, map.GetTile(31, 31).type);
            Assert.Equal(Type.Soil, map.GetTile(34, 31).type);
            Assert.Equal(Type.Snow, map.GetTile(38, 31).type);
        }

        [Fact]
        public void AHillRadialExcavatorRaisesLandAtSeaLevelAndFillsShallowOcean()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            tiles[33, 30].type = Type.Ocean;
            tiles[33, 30].height = -2;
            tiles[30, 33].height = 2;
            var game = MapScene.MainScene(tiles);
            Frames(1);
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(28, 30), true));

            game.ExecuteCommand(new Command(Type.RadialExcavatorHill.CreateBuilding(30, 30), true));

            var map = game.GameState.mapState;
            Assert.Equal(1, map.GetTile(32, 31).height);
            Assert.Equal((Type.Greenery, 0), (map.GetTile(33, 30).type, map.GetTile(33, 30).height));
            Assert.Equal(2, map.GetTile(30, 33).height); // only sea-level land rises
            Assert.Equal((Type.Turbine, 1), (map.GetTile(28, 30).type, map.GetTile(28, 30).height)); // a building rises whole
            Assert.Equal(0, map.GetTile(35, 30).height);
        }

        [Fact]
        public void AnExcavatorClearsRadiationFromTheSoilItLaysWaste()
        {
            var tiles = MapScene.Grid(Type.Soil);
            tiles[11, 13].radioactivity = 5;
            var game = MapScene.MainScene(tiles);
            Frames(1);

            game.ExecuteCommand(new Command(Type.Excavator.CreateBuilding(10, 10), true));

            var map = game.GameState.mapState;
            Assert.Equal((Type.Wasteland, 0), (map.GetTile(11, 13).type, map.GetTile(11, 13).radioactivity));
        }
    }
}
