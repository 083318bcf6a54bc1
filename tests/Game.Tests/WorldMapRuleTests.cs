using System.Collections.Generic;
using System.Linq;
using Global;
using Model;
using WorldMap;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world map's rule for each region (WorldMapSceneHandler's MissionSceneData, which its LateStart turns
    /// into interactable, locked and beam states), on the shipped campaign: River starts; Quarry needs River; the
    /// tropical Island needs Bay and Hill and Dale; and the mission the win sequence turns the airship to.</summary>
    public class WorldMapRuleTests : EngineTest
    {
        /// <param name="unlocked">missions in the profile's unlocked list</param>
        /// <param name="completed">missions in the profile's completed list</param>
        /// <param name="state">for River, Quarry and Island: interactable (I or -), then unlocked (U or -)</param>
        [Theory]
        [InlineData("", "", "I-,--,--")]                          // a mission without requirements can always be picked
        [InlineData("TemperateRiver", "", "IU,I-,--")]            // Quarry shows locked: its requirement is met but it is not unlocked
        [InlineData("TemperateBay", "TemperateHillAndDale", "I-,--,I-")] // each requirement unlocked or completed
        [InlineData("TemperateBay", "", "I-,--,--")]              // one of two requirements is not enough
        [InlineData("TemperateQuarry", "", "I-,-U,--")]           // unlocked by other means, but River is still missing
        public void ARegionIsInteractableWhenEachOfItsRequirementsIsUnlockedOrDone(string unlocked, string completed, string state)
        {
            Profile(unlocked, completed);

            var shown = string.Join(",", new[] { Mission.TemperateRiver, Mission.TemperateQuarry, Mission.TropicalIsland }.Select(m =>
            {
                var data = new WorldMapSceneHandler.MissionSceneData { mission = m };
                return (data.IsInteractable() ? "I" : "-") + (data.IsUnlocked() ? "U" : "-");
            }));

            Assert.Equal(state, shown);
        }

        void Profile(string unlocked, string completed)
        {
            Host.Program.Run("--frames", "2", "--data", DataPath);
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            var meta = CampaignStateManager.Instance.PlayerProfileState.metaProgressState;
            List<Mission> Parse(string s) => s.Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(System.Enum.Parse<Mission>).ToList();
            meta.unlockedMissions = Parse(unlocked);
            meta.completedMissions = Parse(completed);
        }

        [Theory]
        [InlineData("TemperateRiver,TemperateQuarry", "TemperateRiver", "TemperateRiver", "TemperateQuarry")] // one it opened
        [InlineData("TemperateRiver,TemperateHillAndDale", "TemperateRiver", "TemperateRiver", "TemperateHillAndDale")] // else the next open one in campaign order
        [InlineData("TemperateRiver,TemperateQuarry", "TemperateQuarry", "TemperateQuarry", "TemperateRiver")] // else the first open one
        [InlineData("TemperateRiver", "TemperateRiver", "TemperateRiver", "None")]
        public void TheNextMissionIsOneTheWonMissionOpenedElseTheNextOpenOneInCampaignOrder(string unlocked, string completed, string won, string next)
        {
            Profile(unlocked, completed);

            Assert.Equal(System.Enum.Parse<Mission>(next), CampaignStateManager.Instance.GetNextMission(System.Enum.Parse<Mission>(won)));
        }
    }
}
