using System.IO;
using System.Linq;
using Controller;
using Controller.Map;
using Global;
using Lib.InteractionModes;
using Model.Buildings.Tier1;
using Model.State;
using UnityEngine;
using View.Handlers;
using View.Buildings;
using View.Handlers.Selection;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game scene's play path from the host's start: a new profile's intro, handbook, difficulty choice and
    /// tutorial; with tutorials off, the build bar's tabs and keys, a building placed, refused on rock and taken back by the
    /// undo button.</summary>
    public class HudHostTests : EngineTest
    {

        string Run(string input, int frames, float dt = 0.1f)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", dt.ToString(System.Globalization.CultureInfo.InvariantCulture), "--data", DataPath);
        }

        /// <summary>More of the player's input on the world the run left, frame 0 being the next frame.</summary>
        static void Play(string input, int frames, float dt = 0.1f)
        {
            var script = Host.InputScript.Parse(input);
            for (int frame = 0; frame < frames; frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(dt);
            }
        }

        static GameState Autosave()
        {
            var state = GameManager.Instance.Platform.LoadFile<GameState>(Path.Combine(GameManager.Instance.Platform.SavesDirectory, "autosave.save"));
            state.Deserialize();
            return state;
        }

        static bool Shown(string button) => GameObject.Find(button);

        [Fact]
        public void ANewProfilePassesTheIntroAndHandbookChoosesNormalAndStartsTheTutorial()
        {
            var summary = Run(NewGameToTheTutorial, 300);

            Assert.Contains("scene=Main", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.False(View.Cutscenes.IntroCutsceneObject.Instance); // the film ended and its scene left
            var profile = CampaignStateManager.Instance.PlayerProfileState;
            Assert.True(profile.hasSeenStartingHandbook);
            Assert.True(profile.difficultyState.hasSelectedDifficulty);
            Assert.Equal(1, profile.difficultyState.presetIndex); // Normal
            Assert.IsType<TutorialInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(TutorialController.Instance.TutorialInProgress);
        }

        [Fact]
        public void TheTabKeysOpenTheBarsABuildingsButtonAndAClickOnAnAllowedTilePlaceItAClickOnRockIsRefusedAndTheUndoButtonTakesItBack()
        {
            Run(NewGameWithoutTutorials, 400, 0.05f);
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);

            // Key 4 opens the weather tab (open from tier 1: the mission has two weather buildings); 2 is the tier-2 tab,
            // still closed, so nothing changes; 1 goes back.
            var weather = UIHandler.Instance.tierBuildings.weatherButtons;
            Assert.Equal(2, weather.Count);
            Play("0 key Digit4\n", 2);
            Assert.All(weather, b => Assert.True(b.gameObject.activeSelf));
            Assert.False(Shown("TurbineButton"));
            Play("0 key Digit2\n", 2);
            Assert.False(Shown("TurbineButton"));
            Assert.All(UIHandler.Instance.tierBuildings.tier2Buttons, b => Assert.False(b.gameObject.activeSelf));
            Play("0 key Digit1\n", 2);
            Assert.True(Shown("TurbineButton"));
            Assert.All(weather, b => Assert.False(b.gameObject.activeSelf));
            Play("0 button WeatherTab\n", 2);
            Assert.All(weather, b => Assert.True(b.gameObject.activeSelf));
            Play("0 key Digit1\n+1 button TurbineButton\n+1 tile 16 16\n+1 click\n", 5);

            // The rock: refused, nothing paid, the turbine still held.
            Assert.Equal(1000, GameController.Instance.GameState.currency);
            Assert.Empty(MapController.Instance.Buildings);
            Assert.Equal(Model.Type.Turbine, SelectionHandler.Instance.CurrentlySelectedBuilding.type);

            Play("0 tile 20 20\n+1 click\n", 4);
            Assert.Equal(950, GameController.Instance.GameState.currency);
            Assert.Equal(Model.Type.Turbine, MapController.Instance.Buildings.Single().type);
            var saved = Autosave();
            Assert.Equal(950, saved.currency);
            Assert.IsType<Turbine>(saved.mapState.GetBuildingAt(saved.mapState.GetTile(20, 20)));

            Play("0 button UndoButton\n", 3);
            Assert.Equal(1000, GameController.Instance.GameState.currency);
            Assert.Empty(MapController.Instance.Buildings);
            saved = Autosave();
            Assert.Null(saved.mapState.GetBuildingAt(saved.mapState.GetTile(20, 20)));
        }
    }
}
