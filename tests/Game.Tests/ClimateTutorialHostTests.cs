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
            // A new game, the main tutorial skipped; cheats on (right Shift, T and N held), tier 2 opened (its handbook page
            // closed, its tab opened); a research centre; OK on each of the climate tutorial's dialogs.
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameToTheTutorial + @"+5 button SkipTutorialButton
+10 hold RightShift 6
+0 hold T 3
+0 hold N 3
+10 hold RightShift 2
+1 key Digit2
+20 key Escape
+40 key Digit2
+5 button ResearchCenterButton
+3 tile 12 12
+3 click
+3 pointer 960 540
+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
");
            var summary = Host.Program.Run("--input", file, "--frames", "490", "--dt", "0.1", "--data", DataPath);

            Assert.Contains("buildings=ResearchCenter:1", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.Equal(7, TutorialControllerClimate.Instance.Step); // past its sixth and last
            Assert.False(TutorialControllerClimate.ClimateTutorialInProgress);
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").hasPlayedClimateTutorial);
        }
    }
}
