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
    /// tutorial; the build bar's tabs and keys; a building placed, refused on rock and taken back by the undo button.</summary>
    public class HudHostTests : EngineTest
    {

        string Run(string input, int frames, string dt = "0.1")
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", dt, "--data", DataPath);
        }

        /// <summary>More of the player's input on the world the run left, frame 0 being the next frame.</summary>
        static void Play(string input, int frames)
        {
            var script = Host.InputScript.Parse(input);
            for (int frame = 0; frame < frames; frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(0.1f);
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
        public void ANewProfilePassesTheIntroAndHandbookChoosesNormalAndStartsTheTutorialWhoseSkipLeadsToPlayWithTheTabKeys()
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

            Play("0 button SkipTutorialButton\n", 3);
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(profile.hasPlayedTutorial);
            Assert.True(Shown("TurbineButton"));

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
        }

        [Fact]
        public void ABuildingsButtonAndAClickOnAnAllowedTilePlaceItAClickOnRockIsRefusedAndTheUndoButtonTakesItBack()
        {
            Run(NewGameToTheTutorial + "+5 button SkipTutorialButton\n+5 button TurbineButton\n+1 tile 16 16\n+1 click\n", 312);

            // The tutorial's rock: refused, nothing paid, the turbine still held.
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
    

        static string Place(string building, int x, int z) => $"+5 button {building}Button\n+3 tile {x} {z}\n+3 click\n+3 pointer 960 540\n";

        /// <summary>A turbine at (x, z), toxin scrubbers left, right, above and below it; after their soil spreads, an
        /// irrigator at (ix, iz).</summary>
        static string Cluster(int x, int z, int ix, int iz) => Place("Turbine", x, z) + Place("ToxinScrubber", x - 5, z) +
            Place("ToxinScrubber", x + 4, z) + Place("ToxinScrubber", x, z + 4) + Place("ToxinScrubber", x, z - 5) +
            $"+100 pointer 960 540\n" + Place("Irrigator", ix, iz);

        [Fact]
        public void ALockedWeatherBuildingsClickEndsOnItsBlockerUntilTheMoneyItsConditionAsksForIsEarned()
        {
            // Tutorials off, the view zoomed out. The first cluster's irrigator earns 75 of the flash freezer's 200: on the
            // weather tab a click on its button ends on its blocker, so the tile's click places nothing. The second cluster
            // earns the rest.
            var summary = Run(NewGameWithoutTutorials + string.Concat(Enumerable.Repeat("+1 scroll -1\n", 12)) + "+1 scroll 0\n" + Cluster(20, 20, 21, 18) +
                "+5 key Digit4\n+5 button FlashFreezerButton/UnlockBlocker(Clone)\n+3 tile 27 27\n+3 click\n+3 pointer 960 540\n+5 key Digit1\n" +
                Cluster(12, 30, 13, 31), 1050, "0.05");

            Assert.Contains("buildings=Irrigator:2,ToxinScrubber:8,Turbine:2 ", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            var blockers = Object.FindObjectsOfType<BuildingButtonUnlockConditionBlocker>(true).ToDictionary(b => b.transform.parent.name);
            Assert.True(blockers["FlashFreezerButton"].UnlockCondition.GetProgress() >= 1f);
            Assert.True(blockers["CloudSeederButton"].UnlockCondition.GetProgress() < 1f); // half the greening asked for

            // The weather tab: the freezer's blocker plays its unlock and goes; its button places a flash freezer.
            Play("0 key Digit4\n", 100);
            Assert.Equal("CloudSeederButton", Object.FindObjectsOfType<BuildingButtonUnlockConditionBlocker>(true).Single().transform.parent.name);
            Assert.Contains(Model.Type.FlashFreezer, CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedBuildings);
            Play(Place("FlashFreezer", 32, 20), 20);
            var freezer = MapController.Instance.Buildings.Single(b => b.type == Model.Type.FlashFreezer).UnderlyingBuilding;
            Assert.Equal((32, 20), (freezer.x, freezer.z));
        }
    }
}
