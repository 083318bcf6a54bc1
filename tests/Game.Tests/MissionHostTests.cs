using System.IO;
using System.Linq;
using System.Reflection;
using Controller;
using Lib.Debug;
using QFSW.QC;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using View.Audio;
using View.Handlers;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>The mission's other parts from the host's start, played with the host's input: the cheats, the climate
    /// panel and its payouts, the weather, the music, the ending and the world map.</summary>
    public class MissionHostTests : EngineTest
    {
        const string Meters = "UI/ClimatePanel/Meters/ClimateParameterPanel(Clone)";

        /// <summary>A new game to default play (tutorials off), then the cheats: Right Shift+T+N opens them. Frames at 20 a
        /// second.</summary>
        const string NewGameAndCheats = NewGameWithoutTutorials + "+20 hold RightShift 10\n+0 hold T 2\n+0 hold N 2\n";

        string Run(int frames, string input)
        {
            // A run as a new process: the statics the cheats and the profile picker keep start over.
            CloseCheats();
            typeof(ProfileSelectionHandler).GetField("_hasProfileBeenSelectedOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameAndCheats + input);
            return Host.Program.Run("--frames", frames.ToString(), "--dt", "0.05", "--data", DataPath, "--input", file);
        }

        [Fact]
        public void CheatsOpenTheClimatePanelPaysItsGoalsAndTheWeatherAndItsMusicStart()
        {
            // Right Shift+2: tier 2 (its page closed, its tab opened), whose research centre (100) shows the meters; Right
            // Shift+M: +1000; backquote: the console; 67 s on (tier 2's first track plays clip by clip, its second, some 47 s
            // after the tier, can be interrupted once it has played 20 s), Right Shift+C: the meters' debug arrows, which raise
            // humidity to 60% (over 40%: the birds, 100) and lower the temperature to 20°C (with over 50%: the weather, 200).
            var summary = Run(2130, "+5 hold RightShift 2\n+1 key Digit2\n+40 key Escape\n+80 key Digit2\n+5 button ResearchCenterButton\n" +
                "+3 tile 20 20\n+3 click\n+3 pointer 960 540\n+5 hold RightShift 3\n+1 key M\n+5 key Backquote\n+1330 hold RightShift 3\n+1 key C\n" +
                string.Concat(Enumerable.Repeat($"+2 button {Meters}[1]/Debug/Up\n", 4)) + $"+2 button {Meters}[0]/Debug/Down\n+2 button {Meters}[0]/Debug/Down\n");

            Assert.True(DebugUtils.CanUseCheats);
            Assert.True(QuantumConsole.Instance.IsActive);
            var meters = ClimateInterfaceHandler.Instance.climatePanelParent.GetComponentsInChildren<ClimateParameterPanel>().Select(p => p.text.text);
            Assert.Equal(new[] { "20°C", "60%" }, meters);
            Assert.Contains("currency=2200 ", summary); // 1000 - 100 + 1000 + 100 + 200
            var climate = GameController.Instance.GameState.climateState;
            Assert.Equal(new[] { "SpawnOverheadBirds", "WeatherRestored" }, climate.ClimateBlackboard.paidOutThresholds.OrderBy(k => k));
            // The weather's cycle runs from the moment its condition was met: the rain's fog thickens, its music plays.
            Assert.InRange(climate.WeatherCycleTimer, 11f, 13f);
            Assert.True(((PostProcessVolume)typeof(WeatherHandler).GetField("rainVolume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WeatherHandler.Instance)).weight > 0.3f);
            Assert.Equal("temperateRainTrack", MusicController.Instance.currentTrack.name);
            Assert.Contains("errors=0 exceptions=0", summary);
        }

        [Fact]
        public void TheDebugMenusEndLevelShowsTheEndingWhoseContinueLoadsTheWorldMapWithTheMissionCompleted()
        {
            // Paused, the options' debug menu button opens the debug menu; its End level shows the ending screen, whose
            // buttons fade in; Continue zooms out and loads the world map.
            var summary = Run(760, "+10 key Escape\n+10 button PauseMenu/optionsButton\n+10 button Settings/debugMenuButton\n" +
                "+10 button UI/debugMenuPanel/EndLevelButton\n+170 button EndingScreen/EndingCanvas/Buttons/continueButton\nwait WorldMap\n+20 key Escape\n");

            Assert.Contains("scene=WorldMap", summary);
            Assert.Contains("unlocked=TemperateRiver,TemperateQuarry completed=TemperateRiver", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
        }
    }
}
