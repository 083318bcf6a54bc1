using System.IO;
using System.Linq;
using Controller;
using Global;
using Lib.InteractionModes;
using Model;
using Model.Buildings;
using TMPro;
using UnityEngine;
using View.UiHelpers.SeedbankSatellitePanel;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the first mission, greened and a patch north of its centre turned to fynbos by a
    /// beehive, is won and its map captured; on the island city at tier 3 the rocket's first two stages put up the river's
    /// and the island's satellites, the placed uplink's button opens the seedbank on the last one, its region button
    /// switches to the river, its pan button held moves the map over the patch, and a probe launched there stores the
    /// fynbos seeds and pays for them; a second run's Continue puts up no satellite twice.</summary>
    public class SeedbankHostTests : EngineTest
    {
        // Cheats on, the greenery restored (right Shift+G), tier 2's page closed and its tab opened, the view moved north
        // over the centre, a beehive north of it; the level won (right Shift+E) and the ending's Continue.
        const string FirstMission = @"+40 hold RightShift 6
+0 hold T 3
+0 hold N 3
+10 hold RightShift 2
+1 key G
+400 key Escape
+80 key Digit2
+10 hold W 45
+40 button BeehiveButton
+3 tile 38 38
+3 click
+3 click right
+1 pointer 960 540
+100 hold RightShift 3
+1 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
";

        // Tiers 2 and 3 (each page closed), the tier-3 tab; the air recycler's station, the rocket's first two stages in the
        // centre, the uplink; its button once the balloon is up. In the seedbank (the physical buttons are
        // clicked on the screen), the next region, the map panned up for 1.75 s, then the probe.
        const string IslandCity = @"wait Main
+1 pointer 960 540
+20 hold RightShift 2
+1 key Digit2
+40 key Escape
+100 hold RightShift 2
+1 key Digit3
+40 key Escape
+300 key Digit3
" + "+5 button AirRecyclerStationButton\n+3 tile 30 36\n" + Place +
            "+210 button RocketStage1Button\n+3 tile 31 31\n" + Place + "+100 button RocketStage2Button\n+3 tile 31 31\n" + Place +
            "+100 button SeedbankUplinkButton\n+3 tile 25 30\n" + Place + "+400 button seedbankButton\n+20 pointer 1700 220\n+1 click\n" +
            "+20 pointer 300 300\n+1 click left 35\n+40 pointer 960 540\n+1 button Seedbank/LaunchProbeButton\n";

        const string Place = "+3 click\n+3 click right\n+1 pointer 960 540\n";

        [Fact]
        public void ARocketStagesSatelliteShowsItsRegionsCapturedMapInTheSeedbankWhoseProbeStoresTheSeedsThereAndPays()
        {
            // Once the world map's win sequence is over, Play on the island city.
            var summary = RunAndPlay(NewGameWithoutTutorials + FirstMission + IslandCity, 3600, "WorldMap", 400, Mission.IslandCity);

            Assert.Contains("mission=IslandCity tier=3", summary);
            Assert.Contains("RocketStage2:1", summary);
            Assert.Contains("SeedbankUplink:1", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            // The first mission's end captured its map; the first stage's satellite looks at it, the second's at the island.
            var seedbank = CampaignStateManager.Instance.PlayerProfileState.seedbankState;
            Assert.NotNull(seedbank.GetMissionImageData(Mission.TemperateRiver));
            Assert.Equal(new[] { Mission.TemperateRiver, Mission.TropicalIsland }, seedbank.MissionsWithSatellites);

            Assert.IsType<SeedbankInteractionMode>(GameController.Instance.CurrentInteractionMode);
            var uplink = SeedbankSatelliteUplink.Instance;
            Assert.False(uplink.IsHidden);
            // A row per region with its biome goals.
            Assert.Equal(4, uplink.GetComponentsInChildren<SeedbankRegionBiomesRow>().Length);
            Assert.Equal(3, uplink.GetComponentsInChildren<SeedbankRegionBiomesRow>()[0].TrackedTypes.Count);
            Assert.Contains(uplink.GetComponentsInChildren<TMP_Text>(), t => t.text == "Biomes");

            // The probe over the patch stored the fynbos there, twice its seeds were paid, and the profile kept them.
            int seeds = seedbank.GetCountForBiome(Model.Type.Fynbos);
            Assert.InRange(seeds, 1, 13);
            Frames(60, 0.05f);
            var costs = new[] { Model.Type.RocketStage1, Model.Type.RocketStage2, Model.Type.SeedbankUplink }.Sum(t => t.CreateBuilding(0, 0).Cost);
            Assert.Equal(1000 - costs + 2 * seeds, GameController.Instance.GameState.currency);
            Assert.Equal(seeds, CampaignStateManager.Instance.LoadPlayerProfile("0").seedbankState.GetCountForBiome(Model.Type.Fynbos));

            // A second run's Continue loads the stage from the autosave: each satellite is up once, in the profile the
            // probe saves again.
            EngineLoop.Reset();
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/continueButton\nwait Main\n" +
                "+200 button seedbankButton\n+50 button Seedbank/LaunchProbeButton\n");
            summary = Host.Program.Run("--input", file, "--frames", "500", "--dt", "0.05", "--data", DataPath);
            Assert.Contains("mission=IslandCity tier=3", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.Equal(new[] { Mission.TemperateRiver, Mission.TropicalIsland }, CampaignStateManager.Instance.LoadPlayerProfile("0").seedbankState.MissionsWithSatellites);
        }
    }
}
