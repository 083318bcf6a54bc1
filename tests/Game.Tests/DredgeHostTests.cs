using Global;
using Model;
using Xunit;

namespace Game.Tests
{
    /// <summary>The dredge ability on the mission whose dredger the campaign gives (a class of its own: a host run leaves the
    /// cheats on, and this one turns them on from a new game).</summary>
    public class DredgeHostTests : EngineTest
    {
        // From a new profile (tutorials off) the first mission and the quarry are won by the cheat, the world map's pop-up plays the bay.
        const string ToTheBay = NewGameWithoutTutorials + @"# the first mission's cheat's win
+20 hold RightShift 14
+0 hold T 7
+0 hold N 7
+10 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
+370 pointer 1109 712
+1 click
+4 button MainCanvas/MissionInfoPopup/seedButton
+1 type MainCanvas/CustomSeedInput/xInput 12.5
+1 type MainCanvas/CustomSeedInput/yInput 100.25
+1 button MainCanvas/CustomSeedInput/confirmButton
+2 button MainCanvas/MissionInfoPopup/mainButton
wait Main
+100 key Escape
# the quarry won by its cheat
+20 hold RightShift 5
+1 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
# the quarry won, the map turned to it shows the bay it unlocked there
+370 pointer 1109 712
+1 click
+60 button MainCanvas/MissionInfoPopup/mainButton
wait Main
+100 key Escape
# the bay: an undersea dredger on its dirty ocean (its placing ended with a right click), pressed, dredges the shallows
+20 button UnderseaDredgerButton
+3 tile 30 30
+10 click
+10 click right
+100 tile 30 30
+10 click
+10 tile 32 34
+10 click
";

        [Fact]
        public void OnTheBayReachedThroughTheWorldMapTheUnderseaDredgerDredgesTheShallows()
        {
            var input = System.IO.Path.Combine(DataPath, "input.txt");
            System.IO.File.WriteAllText(input, ToTheBay);
            var summary = Host.Program.Run("--input", input, "--frames", "2800", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("mission=TemperateBay tier=1", summary);
            Assert.Contains("UnderseaDredger:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var state = CampaignStateManager.Instance.GameState;
            Assert.Equal(1, state.buildingUnlocksAuxState.GetAbilityUseCount(Power.Dredge));
            Assert.Equal(Type.Wasteland, state.mapState.GetTile(32, 34).type); // was dirty ocean
        }
    }
}
