using System.IO;
using System.Linq;
using Global;
using Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the cities' ending. host/play/cities-ending.txt wins the campaign up to the coastal
    /// city with the game's cheats, growing on the river, the island and the volcano the biomes their captured maps keep;
    /// on the island city it builds the nine rocket stages and fills the seedbank with the probe through the seedbank
    /// panel's pan and region buttons; with two happy groups and every building recycled, the rocket launches to the
    /// ending, whose film loads the world map with the island city completed.</summary>
    public class CitiesEndingHostTests : EngineTest
    {
        [Fact]
        public void OnTheIslandCityTheNineStagesAndAFullSeedbankLaunchTheRocketToTheEnding()
        {
            var input = Path.Combine(Repository(), "host", "play", "cities-ending.txt");
            var summary = Host.Program.Run("--input", input, "--frames", "15200", "--dt", "0.1", "--data", DataPath);

            Assert.Contains("scene=WorldMap", summary);
            Assert.Contains(",CoastalCity,IslandCity errors=0 exceptions=0", summary);
            // The probe filled every region's biomes through the satellites of the first four stages.
            var seedbank = CampaignStateManager.Instance.LoadPlayerProfile("0").seedbankState;
            Assert.Equal(new[] { Mission.TemperateRiver, Mission.TropicalIsland, Mission.PolarVolcano, Mission.CoastalCity }, seedbank.MissionsWithSatellites);
            Assert.True(seedbank.IsSeedbankFull());
            Assert.Equal(100, new[] { Type.Fynbos, Type.Mangroves, Type.Lichen, Type.Bamboo }.Min(seedbank.GetCountForBiome));
        }
    }
}
