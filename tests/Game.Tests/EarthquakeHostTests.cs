using System.IO;
using System.Linq;
using Controller;
using Global;
using Model;
using UnityEngine;
using Utils.UiAnimation;
using View.Audio;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>The coastal city's earthquake from the host's start: the undersea dredger's dredges lower the geological
    /// stability, the quake plays its music, and the radioactivity it spawns lasts into a Continue.</summary>
    public class EarthquakeHostTests : EngineTest
    {
        // A new profile; on the city (its handbook page closed) an undersea dredger on the sea, pressed three times, each
        // dredge aimed at the shallows in its reach on another side.
        const string Dredges = @"wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
wait Main
+60 key Escape
+40 button UnderseaDredgerButton
+3 tile 27 29
+10 click
+10 click right
+100 tile 27 29
+10 click
+10 tile 26 30
+10 click
+100 tile 27 29
+10 click
+10 tile 30 26
+10 click
+100 tile 27 29
+10 click
+10 tile 26 33
+10 click
";

        [Fact]
        public void OnTheCoastalCityDredgesLowerTheStabilityAndTheQuakesRadioactivityLastsIntoAContinue()
        {
            var summary = RunAndPlay(Dredges, 800, "MainMenu", 30, Mission.CoastalCity);

            Assert.Contains("UnderseaDredger:1", summary);
            Assert.Contains("GeologicalStability:695,", summary); // 800 - 3 * 35
            Assert.EndsWith("errors=0 exceptions=0", summary);

            // Cheats on, tier 2 (its page closed): the countdown, the warning, the quake, in frames of 1/4 s until the
            // radioactivity has spawned.
            var script = Host.InputScript.Parse("0 hold RightShift 2\n+0 hold T 1\n+0 hold N 1\n+4 hold RightShift 2\n+1 key Digit2\n+8 key Escape\n");
            var climate = GameController.Instance.GameState.climateState;
            bool quakeMusic = false;
            for (int frame = 0; frame < 800 && !climate.hasRadioactivitySpawned; frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(0.25f);
                quakeMusic |= MusicController.Instance.currentTrack && MusicController.Instance.currentTrack.name == "earthquakeTrack";
            }
            Assert.True(climate.hasRadioactivitySpawned);
            Assert.True(quakeMusic);

            // A second run's Continue loads the autosave: the radioactivity has spawned, its meter shows, the stability's hides.
            EngineLoop.Reset();
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/continueButton\nwait Main\n+60 pointer 960 540\n");
            summary = Host.Program.Run("--input", file, "--frames", "300", "--dt", "0.05", "--data", DataPath);
            Assert.Contains("mission=CoastalCity tier=2", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.True(GameController.Instance.GameState.climateState.hasRadioactivitySpawned);
            var meters = Object.FindObjectsOfType<ClimateParameterPanel>();
            Assert.False(meters.Single(m => m.climateParameter == ClimateParameter.Radioactivity).GetComponent<UiTweener>().IsHidden);
            Assert.True(meters.Single(m => m.climateParameter == ClimateParameter.GeologicalStability).GetComponent<UiTweener>().IsHidden);
        }
    }
}
