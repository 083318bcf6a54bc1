using System.IO;
using System.Linq;
using Controller;
using Lib.InteractionModes;
using TMPro;
using UnityEngine;
using View.UiHelpers.SeedbankSatellitePanel;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the seedbank uplink placed at tier 3 launches its balloon, then the utility bar's
    /// seedbank button opens its panel.</summary>
    public class SeedbankHostTests : EngineTest
    {
        [Fact]
        public void ThePlacedUplinksButtonOpensTheSeedbankWithARowPerRegion()
        {
            // A new profile with tutorials off; the cheats open tiers 2 and 3 (each tier's handbook page closed, the tier-3
            // tab opened); the uplink placed; its balloon rises for about 16 s before the button shows.
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameWithoutTutorials + @"+60 hold RightShift 6
+0 hold T 3
+0 hold N 3
+10 hold RightShift 2
+1 key Digit2
+40 key Escape
+80 hold RightShift 2
+1 key Digit3
+40 key Escape
+110 key Digit3
+5 button SeedbankUplinkButton
+3 tile 12 12
+3 click
+330 button seedbankButton
+20 button Seedbank/LaunchProbeButton
");
            var summary = Host.Program.Run("--input", file, "--frames", "1240", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("buildings=SeedbankUplink:1", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.IsType<SeedbankInteractionMode>(GameController.Instance.CurrentInteractionMode);
            var uplink = SeedbankSatelliteUplink.Instance;
            Assert.False(uplink.IsHidden);
            // A row per region with its biome goals; no satellite is up yet (one comes with a region's rocket).
            Assert.Equal(4, uplink.GetComponentsInChildren<SeedbankRegionBiomesRow>().Length);
            Assert.Equal(3, uplink.GetComponentsInChildren<SeedbankRegionBiomesRow>()[0].TrackedTypes.Count);
            Assert.Contains(uplink.GetComponentsInChildren<TMP_Text>(), t => t.text == "Biomes");
        }
    }
}
