using Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: a mission's tier 3 ends by its own launch. On the polar volcano, once its groups are
    /// happy and nothing is left to recycle, the placed airship shows the launch button, whose ending completes the mission;
    /// a turbine is left to the monorail recycler, whose vehicle rides to the pylon with a recycling beacon and recycles
    /// what stands around it, then the pylon.</summary>
    public class LaunchHostTests : EngineTest
    {
        // Cheats on (right Shift+T+N), the first mission won (right Shift+E) and the ending's Continue.
        const string FirstMission = @"+40 hold RightShift 6
+0 hold T 3
+0 hold N 3
+100 hold RightShift 3
+1 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
";

        // The view zoomed out about the screen's middle.
        static readonly string ZoomedOut = "+1 pointer 960 540\n" + string.Concat(System.Linq.Enumerable.Repeat("+1 scroll -1\n", 12)) + "+1 scroll 0\n";

        // The greenery restored (right Shift+G) and the region's handbook closed; the view zoomed out, a turbine (tier 1's
        // tab); tiers 2 and 3 (each page closed) while the groups settle, the tier-3 tab; the airship on flat snow, the
        // monorail recycler station two steps from it, a pylon five tiles off and a recycling beacon snapped onto it (the
        // pointer comes from another tile); the vehicle's trip, then the launch and the ending's Continue.
        static readonly string PolarVolcano = @"wait Main
+1 pointer 960 540
+20 hold RightShift 2
+1 key G
+400 key Escape
" + ZoomedOut + @"+5 key Digit1
+5 button TurbineButton
+3 tile 24 32
+3 click
+3 click right
+1 pointer 960 540
+20 hold RightShift 2
+1 key Digit2
+40 key Escape
+1200 hold RightShift 2
+1 key Digit3
+40 key Escape
+300 key Digit3
+5 button AirshipButton
+3 tile 18 35
+6 click
+3 click right
+5 button MonorailRecyclerStationButton
+3 tile 22 36
+3 click
+3 click right
+5 button MonorailPylonButton
+3 tile 22 31
+3 click
+3 click right
+5 button RecyclingBeaconButton
+3 tile 20 30
+3 tile 22 31
+3 click
+3 click right
+1 pointer 960 540
+300 button LaunchButton
+600 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
";

        [Fact]
        public void OnThePolarVolcanoTheMonorailRecyclerClearsByItsBeaconAndTheAirshipByHappyGroupsShowsTheLaunchWhoseEndingCompletesTheMission()
        {
            var recycled = new System.Collections.Generic.List<string>();
            UnityEngine.Application.logMessageReceived += (text, _, _) => { if (text.Contains("remove building")) recycled.Add(text); };
            var summary = RunAndPlay(NewGameWithoutTutorials + FirstMission + PolarVolcano, 4700, "WorldMap", 400, Mission.PolarVolcano);

            Assert.Contains(recycled, line => line.Contains("Tier1.Turbine"));
            Assert.Contains(recycled, line => line.Contains("Tier2.MonorailPylon"));
            Assert.Contains("scene=WorldMap", summary);
            Assert.Contains("completed=TemperateRiver,PolarVolcano", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
        }
    }
}
