using System.IO;
using System.Linq;
using Controller;
using Global;
using Lib.InteractionModes;
using UnityEngine;
using View.Handlers;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: the first research centre shows the climate meters (hidden until then) and starts
    /// the climate tutorial, whose six dialogs lead to its end, saved in the profile.</summary>
    public class ClimateTutorialHostTests : EngineTest
    {
        [Fact]
        public void TheResearchCentreShowsTheMetersAndStartsTheClimateTutorialWhoseDialogsEndIt()
        {
            // A new game with tutorials off (the main tutorial doesn't run), then tutorials turned on in the pause menu's
            // options; cheats on (right Shift, T and N held), tier 2 opened (its handbook page closed, its tab opened).
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameWithoutTutorials + GameplayToggle(2) + @"+20 hold RightShift 6
+0 hold T 3
+0 hold N 3
+20 hold RightShift 2
+1 key Digit2
+40 key Escape
+80 key Digit2
");
            var summary = Host.Program.Run("--input", file, "--frames", "660", "--dt", "0.05", "--data", DataPath);

            // The meters sit in the climate panel, which the first mission hides (scaled to nothing) until the research
            // centre stands.
            Assert.Contains("errors=0 exceptions=0", summary);
            var meters = Object.FindObjectsOfType<ClimateParameterPanel>();
            Assert.Equal(2, meters.Length);
            Assert.All(meters, m => Assert.True(m.transform.IsChildOf(UIHandler.Instance.climatePanel.transform)));
            Assert.True(UIHandler.Instance.climatePanel.IsHidden);
            Assert.All(meters, m => Assert.Equal(Vector3.zero, m.transform.lossyScale));

            // A research centre; OK on each of the climate tutorial's dialogs.
            var script = Host.InputScript.Parse(@"0 button ResearchCenterButton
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
            for (int frame = 0; frame < 240; frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(0.05f);
            }

            Assert.Equal(1, GameController.Instance.GameState.mapState.Buildings.Count(b => b.Type == Model.Type.ResearchCenter));
            Assert.Equal(7, TutorialControllerClimate.Instance.Step); // past its sixth and last
            Assert.False(TutorialControllerClimate.ClimateTutorialInProgress);
            // Its fifth step hid the tier 2 buttons (the cloud seeder it keeps is a weather building); its end shows them again.
            Assert.NotEmpty(UIHandler.Instance.tierBuildings.tier2Buttons);
            Assert.All(UIHandler.Instance.tierBuildings.tier2Buttons, b => Assert.False(b.GetComponent<Utils.UiAnimation.UiTweener>().IsHidden, b.name));
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").hasPlayedClimateTutorial);
            // The meters show, each with its parameter's value.
            Assert.False(UIHandler.Instance.climatePanel.IsHidden);
            var climate = GameController.Instance.GameState.climateState;
            Assert.All(meters, m => Assert.Equal(Vector3.one, m.transform.lossyScale));
            Assert.All(meters, m => Assert.Equal(climate.GetDisplayValue(m.climateParameter), m.text.text));
        }
    }
}
