using System.Collections.Generic;
using System.Linq;
using Data;
using Model;
using Model.State;
using UnityEngine;
using WorldMap;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world map's rules for each region (WorldMapSceneHandler's MissionSceneData, which its LateStart
    /// turns into interactable, locked and beam states): River starts; Quarry needs River; Bay needs River and Quarry.</summary>
    public class WorldMapRuleTests : EngineTest
    {
        static readonly Mission River = Mission.TemperateRiver, Quarry = Mission.TemperateQuarry, Bay = Mission.TemperateBay;

        readonly MissionData[] _configured;

        public WorldMapRuleTests()
        {
            // Quarry and Bay get plain mission data for the length of the test (the profile keeps a record per mission).
            _configured = MissionConfig.Instance.missionData;
            MissionConfig.Instance.missionData = _configured.Concat(new[] { Quarry, Bay }.Select(m =>
            {
                var d = ScriptableObject.CreateInstance<MissionData>();
                d.mission = m;
                d.tier2Types = d.tier1Buildings = d.tier2Buildings = d.tier3Buildings = d.climateBuildings = new Model.Type[0];
                d.toForceUnlockWhenMissionStarts = new Model.Type[0];
                d.climateData = new ClimateData { parametersPresent = new ClimateParameterStartingState[0], climateConditions = new List<Data.Climate.ClimateCondition>() };
                return d;
            })).ToArray();
        }

        public override void Dispose()
        {
            MissionConfig.Instance.missionData = _configured;
            base.Dispose();
        }

        static CampaignData Campaign()
        {
            var c = ScriptableObject.CreateInstance<CampaignData>();
            c.missions = new List<MissionWithUnlocks>
            {
                new MissionWithUnlocks { mission = River, unlockRequirements = new Mission[0] },
                new MissionWithUnlocks { mission = Quarry, unlockRequirements = new[] { River } },
                new MissionWithUnlocks { mission = Bay, unlockRequirements = new[] { River, Quarry } },
            };
            return c;
        }

        /// <param name="unlocked">missions in the profile's unlocked list</param>
        /// <param name="completed">missions in the profile's completed list</param>
        /// <param name="state">for River, Quarry and Bay: interactable (I or -), then unlocked (U or -)</param>
        [Theory]
        [InlineData("", "", "I-,--,--")]             // a mission without requirements can always be picked
        [InlineData("River", "", "IU,I-,--")]         // Quarry shows locked: its requirement is met but it is not unlocked
        [InlineData("River,Quarry", "", "IU,IU,I-")]  // an unlocked requirement is enough, it needn't be completed
        [InlineData("", "River,Quarry", "IU,IU,I-")]  // a completed mission counts as unlocked
        [InlineData("Quarry", "", "I-,-U,--")]        // unlocked by other means, but River is still missing
        public void ARegionIsInteractableWhenItsRequirementsAreUnlockedOrDone(string unlocked, string completed, string state)
        {
            var meta = MapScene.Boot(Campaign()).PlayerProfileState.metaProgressState;
            List<Mission> Parse(string s) => s.Split(',', System.StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n == "River" ? River : n == "Quarry" ? Quarry : Bay).ToList();
            meta.unlockedMissions = Parse(unlocked);
            meta.completedMissions = Parse(completed);

            var shown = string.Join(",", new[] { River, Quarry, Bay }.Select(m =>
            {
                var data = new WorldMapSceneHandler.MissionSceneData { mission = m };
                return (data.IsInteractable() ? "I" : "-") + (data.IsUnlocked() ? "U" : "-");
            }));

            Assert.Equal(state, shown);
        }
    }
}
