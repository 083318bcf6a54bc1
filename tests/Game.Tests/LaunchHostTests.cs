using Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: a mission's tier 3 ends by its own launch. On the polar volcano, once its groups are
    /// happy and nothing is left to recycle, the placed airship shows the launch button, whose ending completes the mission.</summary>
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

        // The greenery restored (right Shift+G) and the region's handbook closed, tiers 2 and 3 (each page closed) while
        // the groups settle, the tier-3 tab; the airship on flat snow, then the launch and the ending's Continue.
        const string PolarVolcano = @"wait Main
+1 pointer 960 540
+20 hold RightShift 2
+1 key G
+400 key Escape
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
+1 pointer 960 540
+200 button LaunchButton
+600 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
";

        [Fact]
        public void OnThePolarVolcanoTheAirshipPlacedByHappyGroupsShowsTheLaunchWhoseEndingCompletesTheMission()
        {
            var summary = RunAndPlay(NewGameWithoutTutorials + FirstMission + PolarVolcano, 4500, "WorldMap", 400, Mission.PolarVolcano);

            Assert.Contains("scene=WorldMap", summary);
            Assert.Contains("completed=TemperateRiver,PolarVolcano", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
        }
    }
}
