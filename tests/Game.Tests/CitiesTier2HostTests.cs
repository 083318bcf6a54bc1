using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the cities' tier 2 by play. host/play/cities-tier2.txt reaches the coastal city by the
    /// game's cheats and its tier 2 by the cheat, then finishes it by play (bamboo nurseries on the shells its air recycler
    /// leaves, heliocages, deciduous conservatories on scrubbed ground); the city won, it does so on the island city.</summary>
    public class CitiesTier2HostTests : EngineTest
    {
        [Fact]
        public void BothCitiesMoveFromTier2ToTier3ByPlayAndTheTier2DialAndTheBuildingPopUpShowTheirTexts()
        {
            var input = Path.Combine(Repository(), "host", "play", "cities-tier2.txt");
            var summary = Logged(() => Host.Program.Run("--input", input, "--frames", "8100", "--dt", "0.1", "--data", DataPath), out var log);

            Assert.Contains("mission=IslandCity tier=3 ", summary);
            Assert.Contains(",SubpolarRiver,CoastalCity errors=0 exceptions=0", summary);
            // From the coastal city's tier-2 cheat on, each city's tier 3 came by play alone.
            var cities = log.Substring(log.LastIndexOf("cheats to 2", log.LastIndexOf("cheats to 2") - 1));
            Assert.DoesNotContain("cheats to 3", cities);
            Assert.Equal(2, Regex.Matches(cities, "Update tier to 3").Count);
            // The tier-2 dial's segments and the building pop-up, hovered in English.
            Assert.Contains("the hover pop-up shows \"Bamboo: 0<size=75%>%</size>\"", log);
            Assert.Contains("the building pop-up shows \"Bamboo Nursery\": \"Grows bamboo over the ruins nearby.\" (\"Requires\", \"Provides\")", log);
        }
    }
}
