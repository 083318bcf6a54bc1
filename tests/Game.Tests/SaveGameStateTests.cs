/*
 * Checks saving and loading a campaign's game state through CampaignStateManager, after the host
 * has run for two frames on the test data and profile "0" has been made. A save is read back from
 * the profile's Saves folder, both as raw text and through the platform loader. The tests cover
 * the compressed base64 text, the ".bak" copy kept when a save is overwritten, a building's data
 * after Deserialize, and a failed load of a file that is not a save.
 */
using System.IO;
using Global;
using Model;
using Model.Buildings;
using Model.State;
using Utils;
using Xunit;

namespace Game.Tests
{
    /// <summary>Saving a game (GameState.Serialize, IOManager, StringCompressor) and its error paths, with the profile and
    /// first mission of the host's start.</summary>
    public class SaveGameStateTests : EngineTest
    {
        CampaignStateManager Campaign()
        {
            // Starts the host on DataPath for two frames before the manager is taken, since the
            // tests read CampaignStateManager.Instance and GameManager.Instance afterwards.
            Host.Program.Run("--frames", "2", "--data", DataPath);
            var campaign = CampaignStateManager.Instance;
            campaign.CreateAndAssignNewProfile("0");
            return campaign;
        }

        [Fact]
        public void ASaveIsCompressedAndAnOverwriteKeepsThePreviousSaveAsItsBackup()
        {
            var campaign = Campaign();
            campaign.StartMission(Mission.TemperateRiver);
            Assert.True(campaign.SaveCurrentGameState("slot"));
            campaign.GameState.currency = 7;
            Assert.True(campaign.SaveCurrentGameState("slot"));

            var path = Path.Combine(DataPath, "0", "Saves", "slot.save");
            var text = File.ReadAllText(path);
            Assert.DoesNotContain("mapState", text); // compressed base64, not the JSON itself
            Assert.Contains("\"mapState\"", StringCompressor.DecompressFromBase64(text));
            // The first save held the start currency of 1000 and the second held 7, so the backup
            // holds the earlier save and the main file holds the later one.
            Assert.Equal(1000, GameManager.Instance.Platform.LoadFile<GameState>(path + ".bak").currency);
            Assert.Equal(7, GameManager.Instance.Platform.LoadFile<GameState>(path).currency);
        }

        [Fact]
        public void ABuildingReadBackFromASaveStillKnowsTheTilesItIsAllowedOnAndAffects()
        {
            var campaign = Campaign();
            campaign.StartMission(Mission.TemperateRiver);
            var irrigator = Type.Irrigator.CreateBuilding(10, 10);
            campaign.GameState.mapState.AddBuilding(irrigator); // as a placement's command adds it
            Assert.True(campaign.SaveCurrentGameState("slot"));

            var saved = GameManager.Instance.Platform.LoadFile<GameState>(Path.Combine(DataPath, "0", "Saves", "slot.save"));
            saved.Deserialize(); // as LoadGameState reads it back
            // The irrigator was created at (10,10), so the building found on that tile is the one
            // read back.
            var loaded = saved.mapState.GetBuildingAt(saved.mapState.GetTile(10, 10));

            Assert.Equal(Type.Irrigator, loaded.Type);
            Assert.Equal(irrigator.AllowedTypes, loaded.AllowedTypes);
            Assert.Equal(irrigator.AffectedTypes, loaded.AffectedTypes);
            // The tile is built fresh rather than taken from the map, so the check rests on the
            // loaded building's own data.
            Assert.True(loaded.AllowedOnTile(new Tile(Type.Soil, 20, 20)));
        }

        [Fact]
        public void LoadingAnUnreadableSaveReportsAnErrorInsteadOfThrowing()
        {
            var campaign = Campaign();
            var path = Path.Combine(DataPath, "broken.save");
            File.WriteAllText(path, "this is not a save");

            Assert.False(campaign.LoadGameState(path, out var error));
            Assert.False(string.IsNullOrEmpty(error));
            // A failed load leaves GameState null, so callers must rely on the return value and
            // error rather than on the state.
            Assert.Null(campaign.GameState);
        }
    }
}
