using System.Linq;
using Global;
using Model;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The first mission's map from its generator (CampaignStateManager.StartMission, as New Game starts it), for
    /// a profile of the host's start before and after the tutorial.</summary>
    public class MapGenerationTests : EngineTest
    {
        [Fact]
        public void BeforeTheTutorialTheLowerLeftQuarterIsFlatWithoutRiverbedsAfterItARiverbedRunsFromTopToBottom()
        {
            Host.Program.Run("--frames", "2", "--data", DataPath);
            var campaign = CampaignStateManager.Instance;
            campaign.CreateAndAssignNewProfile("0");

            campaign.StartMission(Mission.TemperateRiver);
            var map = campaign.GameState.mapState;
            for (int x = 0; x < 32; x++)
                for (int z = 0; z < 32; z++)
                {
                    Assert.Equal(0, map.GetTile(x, z).height);
                    Assert.NotEqual(Type.DryRiverbed, map.GetTile(x, z).type);
                }
            Assert.Equal(Type.Rock, map.GetTile(16, 16).type); // the tutorial's rock

            campaign.PlayerProfileState.hasPlayedTutorial = true;
            campaign.StartMission(Mission.TemperateRiver);
            map = campaign.GameState.mapState;
            Assert.Contains(Enumerable.Range(0, 64), x => map.GetTile(x, 63).type == Type.DryRiverbed);
            Assert.Contains(Enumerable.Range(0, 64), x => map.GetTile(x, 0).type == Type.DryRiverbed);
        }
    }
}
