using System.IO;
using Controller;
using Global;
using Lib.InteractionModes;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the first research centre starts the climate tutorial, whose six dialogs lead to its
    /// end, saved in the profile.</summary>
    public class ClimateTutorialHostTests : EngineTest
    {
        [Fact]
        public void TheResearchCentreStartsTheClimateTutorialWhoseDialogsEndIt()
        {
            // A new game with tutorials off (the main tutorial doesn't run), then tutorials turned on in the pause menu's
            // options; cheats on (right Shift, T and N held), tier 2 opened (its handbook page closed, its tab opened); a
            // research centre; OK on each of the climate tutorial's dialogs.
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameWithoutTutorials + GameplayToggle(2) + @"+20 hold RightShift 6
+0 hold T 3
+0 hold N 3
+20 hold RightShift 2
+1 key Digit2
+40 key Escape
+80 key Digit2
+10 button ResearchCenterButton
+6 tile 20 20
+6 click
+6 pointer 960 540
+30 button UI/TutorialPanel/Panel/OkButton
+30 button UI/TutorialPanel/Panel/OkButton
+30 button UI/TutorialPanel/Panel/OkButton
+30 button UI/TutorialPanel/Panel/OkButton
+30 button UI/TutorialPanel/Panel/OkButton
+30 button UI/TutorialPanel/Panel/OkButton
");
            var summary = Host.Program.Run("--input", file, "--frames", "850", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("buildings=ResearchCenter:1", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.Equal(7, TutorialControllerClimate.Instance.Step); // past its sixth and last
            Assert.False(TutorialControllerClimate.ClimateTutorialInProgress);
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").hasPlayedClimateTutorial);
        }
    }
}
