using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Global;
using Model;
using Model.State;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>
    /// Mission progression over a campaign: River starts; Quarry needs River; Bay needs River and Quarry; Island needs
    /// Quarry. The missions other than River get plain mission data for the length of a test.
    /// </summary>
    public class CampaignTests : EngineTest
    {
        readonly MissionData[] _configured;

        public CampaignTests()
        {
            var config = MissionConfig.Instance;
            _configured = config.missionData;
            config.missionData = config.missionData.Concat(new[] { Mission.TemperateQuarry, Mission.TemperateBay, Mission.TropicalIsland }.Select(Data)).ToArray();
        }

        public override void Dispose()
        {
            MissionConfig.Instance.missionData = _configured;
            base.Dispose();
        }

        static MissionData Data(Mission mission)
        {
            var d = ScriptableObject.CreateInstance<MissionData>();
            d.mission = mission;
            d.tier2Types = d.tier1Buildings = d.tier2Buildings = d.tier3Buildings = d.climateBuildings = new Type[0];
            d.toForceUnlockWhenMissionStarts = new Type[0];
            d.climateData = new ClimateData { parametersPresent = new ClimateParameterStartingState[0], climateConditions = new List<Data.Climate.ClimateCondition>() };
            return d;
        }

        static CampaignData Campaign(params (Mission mission, Mission[] requires)[] missions)
        {
            var c = ScriptableObject.CreateInstance<CampaignData>();
            c.missions = missions.Select(m => new MissionWithUnlocks { mission = m.mission, unlockRequirements = m.requires }).ToList();
            return c;
        }

        static readonly Mission River = Mission.TemperateRiver, Quarry = Mission.TemperateQuarry, Bay = Mission.TemperateBay, Island = Mission.TropicalIsland;

        static CampaignData Standard() => Campaign(
            (River, new Mission[0]), (Quarry, new[] { River }), (Bay, new[] { River, Quarry }), (Island, new[] { Quarry }));

        static void Play(CampaignStateManager campaign, Mission mission)
        {
            campaign.GameState = new GameState(mission, null);
            campaign.GameState.mapState = new MapState(MapScene.Grid(Type.Wasteland), Vector2.zero);
        }

        [Fact]
        public void CompletingAMissionUnlocksThoseWhoseRequirementsAreAllMetAndClearsTheSaves()
        {
            var campaign = MapScene.Boot(Standard());
            var meta = campaign.PlayerProfileState.metaProgressState;
            Assert.Equal(new[] { River }, meta.unlockedMissions);

            Play(campaign, River);
            campaign.SaveCurrentGameState("autosave");
            campaign.CompleteCurrentMission();

            Assert.Equal(new[] { River }, meta.completedMissions);
            Assert.Contains(Quarry, meta.unlockedMissions);
            Assert.DoesNotContain(Bay, meta.unlockedMissions); // still needs Quarry
            Assert.Null(campaign.GameState);
            Assert.Empty(Directory.GetFiles(Path.Combine(DataPath, "test", "Saves")));
            Assert.Equal(Quarry, campaign.GetNextMission(River));

            Play(campaign, Quarry);
            campaign.CompleteCurrentMission();

            Assert.Contains(Bay, meta.unlockedMissions);
            Assert.Contains(Island, meta.unlockedMissions);
            Assert.Equal(Bay, campaign.GetNextMission(Quarry));
        }

        [Theory]
        [InlineData("laterInOrder")]
        [InlineData("earlierInOrder")]
        [InlineData("none")]
        public void TheNextMissionFallsBackToCampaignOrder(string situation)
        {
            // Island requires nothing here; Bay requires Island, so completing River leads to nothing that requires it.
            var campaign = MapScene.Boot(Campaign((Island, new Mission[0]), (River, new Mission[0]), (Bay, new[] { Island })));
            var meta = campaign.PlayerProfileState.metaProgressState;
            meta.completedMissions.Add(River);
            meta.UnlockMission(Bay);
            switch (situation)
            {
                case "laterInOrder": // Island and Bay are open: Bay comes after River
                    Assert.Equal(Bay, campaign.GetNextMission(River));
                    break;
                case "earlierInOrder": // only Island is open, and it comes before River
                    meta.completedMissions.Add(Bay);
                    Assert.Equal(Island, campaign.GetNextMission(River));
                    break;
                case "none":
                    meta.completedMissions.AddRange(new[] { Bay, Island });
                    Assert.Equal(Mission.None, campaign.GetNextMission(River));
                    break;
            }
        }

        [Fact]
        public void AProfileKeepsItsProgressAndOnLoadingUnlocksMissionsItsCompletionsAllow()
        {
            var campaign = MapScene.Boot(Campaign((River, new Mission[0]), (Quarry, new[] { River })));
            var profile = campaign.PlayerProfileState;
            profile.metaProgressState.OnCompleteMission(River);
            profile.difficultyState.buildingCostMultiplier = 120f;
            Assert.True(campaign.SaveCurrentPlayerProfile());

            // The campaign has grown since the save: Bay, which needs only River, is new.
            campaign.campaignData = Standard();
            Assert.True(campaign.LoadAndAssignPlayerProfile("test"));
            var loaded = campaign.PlayerProfileState;

            Assert.NotSame(profile, loaded);
            Assert.Equal(new[] { River }, loaded.metaProgressState.completedMissions);
            Assert.Equal(120f, loaded.difficultyState.buildingCostMultiplier);
            Assert.True(loaded.hasPlayedTutorial);
            Assert.Contains(Quarry, loaded.metaProgressState.unlockedMissions);
            Assert.DoesNotContain(Bay, loaded.metaProgressState.unlockedMissions); // Bay also needs Quarry
            Assert.Same(campaign.campaignData, loaded.CampaignData);
        }
    }
}
