using System.IO;
using Controller;
using Data;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.State;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Tier progression: tier 1 by greenery and ocean share, tier 2 by per-biome targets.</summary>
    public class ModelProgressionTests : EngineTest
    {
        /// <summary>The first <paramref name="count"/> tiles (column by column) are <paramref name="type"/>, the rest wasteland.</summary>
        static Model.Tile[,] Share(Type type, int count)
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int i = 0; i < count; i++) tiles[i / 64, i % 64].type = type;
            return tiles;
        }

        [Fact]
        public void HalfTheMapGreenRaisesTheTierOnTheNextFrameAndSavesItsStart()
        {
            var game = MapScene.MainScene(Share(Type.Greenery, 2048));
            Frames(1);
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(40, 40), true));
            Assert.Equal(1, game.GameState.progressionState.ProgressionTier);

            Frames(1);

            Assert.Equal(2, game.GameState.progressionState.ProgressionTier);
            Assert.True(File.Exists(Path.Combine(DataPath, "test", "Saves", "start_of_2.save")));
        }

        [Theory]
        [InlineData(Mission.TemperateRiver, 1)] // needs half the map
        [InlineData(Mission.PolarVolcano, 2)]   // needs 45%
        public void TheTier1TargetDependsOnTheMission(Mission mission, int tier)
        {
            MapScene.Boot();
            var state = MapScene.NewState(Share(Type.Ocean, 1930)); // 47%
            var data = ScriptableObject.CreateInstance<MissionData>();
            data.mission = mission;
            var progression = new ProgressionState(data);

            progression.UpdateCurrentProgress(state, false);
            progression.UpdateTier();

            Assert.Equal(tier, progression.ProgressionTier);
        }

        [Theory]
        [InlineData(Type.Fynbos, 365, 2)] // 89% of its target (10% of the map)
        [InlineData(Type.Fynbos, 373, 3)] // past 90% counts as reached
        [InlineData(Type.Bamboo, 390, 2)] // bamboo is never rounded up
        public void ABiomeCloseToItsTargetCompletesTier2(Type biome, int tiles, int tier)
        {
            MapScene.Boot();
            var state = MapScene.NewState(Share(biome, tiles));
            var progression = state.progressionState;
            progression.InitTier2Types(biome);
            progression.ChangeProgressionTier(2);

            progression.UpdateCurrentProgress(state, false);
            progression.UpdateTier();

            Assert.Equal(tier, progression.ProgressionTier);
        }
    }
}
