using System.Collections.Generic;
using System.Linq;
using Data;
using Framework;
using Global;
using MapGeneration.Generators;
using Model;
using Model.Buildings;
using Model.State;
using Xunit;

namespace Game.Tests
{
    /// <summary>The campaign the game loads: each mission's map made by its own generator from its data, its tiers, and
    /// the unlock chain from the first mission.</summary>
    public class CampaignHostTests : EngineTest
    {
        [Fact]
        public void EachMissionIsGeneratedByItsOwnGeneratorAndFinishingOneUnlocksTheNext()
        {
            Host.Program.Run("--frames", "500", "--data", DataPath); // the main menu
            var campaign = CampaignStateManager.Instance;
            var meta = campaign.PlayerProfileState.metaProgressState;
            var missions = ScriptableObjectSingleton<MissionConfig>.Instance.missionData;

            // Every map generator serves one mission.
            var generators = typeof(IGenerator).Assembly.GetTypes().Where(t => typeof(IGenerator).IsAssignableFrom(t) && !t.IsInterface);
            Assert.Equal(generators.Select(t => t.Name).OrderBy(n => n), missions.Select(m => m.mapGenerator.GetType().Name).OrderBy(n => n));
            Assert.Equal(new[] { Mission.TemperateRiver }, meta.unlockedMissions);

            foreach (var data in missions)
            {
                bool inCampaign = campaign.campaignData.HasMission(data.mission);
                if (inCampaign) Assert.Contains(data.mission, meta.unlockedMissions); // the missions before it unlocked it
                campaign.StartMission(data.mission); // what the world map's Play does before loading the map
                var state = campaign.GameState;
                Assert.Equal(data.mapSize, state.mapState.size);
                Assert.Equal(data.mapSize * data.mapSize, state.mapState.map.Length);
                // What the map shows: the buildings the generator places, the water look of each water, lava or ocean tile.
                Assert.All(state.mapState.buildingsToInstantiateOnLoad ?? new List<MapState.BuildingInstantiationData>(), b => Assert.NotNull(b.type.GetBuildingDataForType()));
                Assert.All(state.mapState.map.Where(t => t.type.IsWaterTextureType()).Select(t => t.type).Distinct(),
                    t => Assert.True(ScriptableObjectSingleton<WaterTextureHolder>.Instance.WaterMapping.ContainsKey(t), $"{data.mission}: {t}"));
                // Each tier's buildings have their data; tier 2 is measured over the mission's biomes.
                Assert.All(state.loadoutState.AllBuildings, t => Assert.NotNull(t.GetBuildingDataForType()));
                if (!inCampaign) continue;
                Assert.NotEmpty(data.tier2Buildings);
                Assert.NotEmpty(data.tier3Buildings);
                Assert.Equal(0f, state.progressionState.GetTotalTier2Progress());
                campaign.CompleteCurrentMission();
            }
            Assert.Equal(campaign.campaignData.GetMissions(), meta.completedMissions);
        }
    }
}
