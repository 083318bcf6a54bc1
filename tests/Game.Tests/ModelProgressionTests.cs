using Global;
using Model;
using Model.State;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Tier progression's rules on the missions' data: tier 1 by the share of greenery and ocean, tier 2 by
    /// per-biome targets (with a profile of the host's start, whose difficulty scales the targets).</summary>
    public class ModelProgressionTests : EngineTest
    {
        /// <summary>A game of <paramref name="mission"/> whose first <paramref name="count"/> tiles (column by column) are
        /// <paramref name="type"/>, the rest wasteland.</summary>
        GameState Game(Mission mission, Type type, int count)
        {
            Host.Program.Run("--frames", "2", "--data", DataPath);
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            var state = new GameState(mission, null);
            var tiles = new Tile[64, 64];
            for (int i = 0; i < 64 * 64; i++) tiles[i / 64, i % 64] = new Tile(i < count ? type : Type.Wasteland, i / 64, i % 64);
            state.mapState = new MapState(tiles, Vector2.zero);
            return state;
        }

        [Theory]
        [InlineData(Mission.TemperateRiver, 1)] // needs half the map
        [InlineData(Mission.PolarVolcano, 2)]   // needs 45%
        public void TheTier1TargetDependsOnTheMission(Mission mission, int tier)
        {
            var state = Game(mission, Type.Ocean, 1930); // 47%

            state.progressionState.UpdateCurrentProgress(state);
            state.progressionState.UpdateTier();

            Assert.Equal(tier, state.progressionState.ProgressionTier);
        }

        [Theory]
        [InlineData(Mission.TemperateBay, Type.Fynbos, 365, 2)] // 89% of its target (10% of the map)
        [InlineData(Mission.TemperateBay, Type.Fynbos, 373, 3)] // past 90% counts as reached
        [InlineData(Mission.TemperateBay, Type.Bamboo, 390, 2)] // bamboo is never rounded up
        [InlineData(Mission.IslandCity, Type.Bamboo, 314, 2)]   // a city's target is 8.5% of the map
        [InlineData(Mission.CoastalCity, Type.Bamboo, 314, 3)]  // the coastal city's data takes 0.9 of it
        public void ABiomeCloseToItsTargetCompletesTier2(Mission mission, Type biome, int tiles, int tier)
        {
            var state = Game(mission, biome, tiles);
            var progression = state.progressionState;
            progression.InitTier2Types(biome);
            progression.ChangeProgressionTier(2);

            progression.UpdateCurrentProgress(state);
            progression.UpdateTier();

            Assert.Equal(tier, progression.ProgressionTier);
        }
    }
}
