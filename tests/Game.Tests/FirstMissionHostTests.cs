using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the first mission won as a player plays it, tutorials off and with input only (no
    /// cheat key). host/play/first-mission-won.txt greens tier 1 (pumps, then turbines, toxin scrubbers and irrigators),
    /// grows tier 2's forest, wetland and fynbos, then recycles every building with beacons while the groups settle; the
    /// airship's launch shows the ending, whose Continue opens the world map.</summary>
    public class FirstMissionHostTests : EngineTest
    {
        [Fact]
        public void TheFirstMissionPlayedWithoutCheatsIsWonAndItsContinueOpensTheWorldMapWithTheNextMissionUnlocked()
        {
            var input = Path.Combine(Repository(), "host", "play", "first-mission-won.txt");
            Assert.DoesNotContain("RightShift", File.ReadAllText(input)); // the cheats' key is never pressed
            var summary = Host.Program.Run("--input", input, "--frames", "11900", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("scene=WorldMap", summary);
            Assert.Contains("unlocked=TemperateRiver,TemperateQuarry completed=TemperateRiver", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
        }
    }
}
