using System.IO;
using System.Linq;
using Global;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using Model.State;
using Utils;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Saving a game (GameState.Serialize, IOManager, StringCompressor) and reading it back.</summary>
    public class SaveGameStateTests : EngineTest
    {
        [Fact]
        public void ASavedGameLoadsBackWithItsBuildingsLinksClimateAndMoney()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            Frames(1);
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(25, 30), true));
            game.ExecuteCommand(new Command(Type.ToxinScrubber.CreateBuilding(30, 30), true));
            var saved = game.GameState;
            var humidity = saved.MissionData.climateData.parametersPresent[1].parameter;
            saved.climateState.ChangeClimateParameter(humidity, 250); // past the 40% threshold: sets its key
            var campaign = CampaignStateManager.Instance;

            Assert.True(campaign.SaveCurrentGameState("slot"));

            var path = Path.Combine(DataPath, "test", "Saves", "slot.save");
            var text = File.ReadAllText(path);
            Assert.DoesNotContain("mapState", text); // compressed base64, not the JSON itself
            Assert.Contains("\"mapState\"", StringCompressor.DecompressFromBase64(text));

            // What CampaignStateManager.LoadGameState does before handing the state to the loading screen.
            var loaded = GameManager.Instance.Platform.LoadFile<GameState>(path);
            loaded.Deserialize();

            Assert.Equal(saved.currency, loaded.currency);
            Assert.Equal(saved.mapState.map.Select(t => t.type), loaded.mapState.map.Select(t => t.type));
            var turbine = loaded.mapState.GetBuildingAt(loaded.mapState.GetTile(25, 30));
            var scrubber = loaded.mapState.GetBuildingAt(loaded.mapState.GetTile(31, 31));
            Assert.IsType<Turbine>(turbine);
            Assert.IsType<ToxinScrubber>(scrubber);
            Assert.Equal(2, loaded.mapState.Buildings.Count);
            Assert.Same(turbine, scrubber.buildingsProvidingResource[Resource.Power]);
            Assert.True(loaded.mapState.GetTile(33, 30).HasResource(Resource.Power));
            Assert.Contains(loaded.mapState.GetTile(33, 30), loaded.mapState.map.Where(t => t.BuildingsInRange.Contains(turbine)));
            Assert.Equal(450f, loaded.climateState.ClimateParameters[humidity]);
            Assert.True(loaded.climateState.ClimateBlackboard.GetValue("SpawnOverheadBirds"));
        }

        [Fact]
        public void LoadingAnUnreadableSaveReportsAnErrorInsteadOfThrowing()
        {
            var campaign = MapScene.Boot();
            var path = Path.Combine(DataPath, "broken.save");
            File.WriteAllText(path, "this is not a save");

            Assert.False(campaign.LoadGameState(path, out var error));
            Assert.False(string.IsNullOrEmpty(error));
            Assert.Null(campaign.GameState);
        }

        [Fact]
        public void AnInterruptedWriteKeepsThePreviousSave()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            var campaign = CampaignStateManager.Instance;
            Assert.True(campaign.SaveCurrentGameState("slot"));
            game.GameState.currency = 7;
            Assert.True(campaign.SaveCurrentGameState("slot"));
            var path = Path.Combine(DataPath, "test", "Saves", "slot.save");

            // The first save was kept as the backup when the second replaced it.
            Assert.Equal(1000, GameManager.Instance.Platform.LoadFile<GameState>(path + ".bak").currency);
            Assert.Equal(7, GameManager.Instance.Platform.LoadFile<GameState>(path).currency);
        }
    }
}
