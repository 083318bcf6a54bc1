using System;
using System.IO;
using System.Linq;
using Controller;
using Global;
using Model;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>A mission's event from the host's start: the caldera's rising lake, which the restored rain brings at tier 2.</summary>
    public class EventsHostTests : EngineTest
    {
        const string Meters = "UI/ClimatePanel/Meters/ClimateParameterPanel(Clone)";

        /// <summary>The player's input from the next frame on, frames of 1/4 s, until <paramref name="done"/> or the last frame.</summary>
        static void Play(string input, int frames, Func<bool> done = null)
        {
            var script = Host.InputScript.Parse(input);
            for (int frame = 0; frame < frames && done?.Invoke() != true; frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(0.25f);
            }
        }

        [Fact]
        public void OnTheCalderaAtTier2TheRestoredRainRaisesTheLakeWhoseFloorReplacesTheCraterThenSaves()
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n");
            Host.Program.Run("--input", file, "--frames", "100", "--dt", "0.1", "--data", DataPath);
            int errors = 0;
            Application.LogCallback count = (text, stack, type) => errors += type is LogType.Error or LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;
            // What the world map's Play on the caldera asks for (WorldMapHostTests plays the map itself).
            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                NewMissionToStart = Mission.TropicalCaldera,
                IsStartingNewLevel = true,
            });
            // The mission starts in play (a mission played from the map shows no intro); the cheats, tier 2 (Right Shift+2, its
            // page closed: the meters hide while it shows); the meters' debug arrows: humidity 80%, temperature 32°C, over the
            // caldera's weather goal (70%, 25°C). The rain comes with the weather's cycle, the lake 12 s into it.
            var climate = new Func<Model.State.ClimateState>(() => GameController.Instance?.GameState?.climateState);
            bool risingLocked = false;
            Play("wait Main\n+15 hold RightShift 2\n+0 hold T 1\n+0 hold N 1\n+2 key Digit2\n+8 key Escape\n+2 hold RightShift 2\n+1 key C\n" +
                string.Concat(Enumerable.Repeat($"+1 button {Meters}[1]/Debug/Up\n", 5)) + string.Concat(Enumerable.Repeat($"+1 button {Meters}[0]/Debug/Up\n", 2)), 400, () =>
                {
                    risingLocked |= climate()?.hasPlayedRisingLake == true && GameController.Instance.CurrentInteractionMode.DisableBuildingPlacement;
                    return climate()?.hasReplacedLakeFloor == true;
                });
            var state = GameController.Instance.GameState;
            var map = state.mapState;
            var lake = map.tilesToReplaceWithLake;
            // Ground, water and rock in the crater become lake floor (rock and lava ocean rock); other tiles stay.
            var crater = lake.Select(p => map.GetTile(p).type).ToList();
            var saved = GameManager.Instance.Platform.LoadFile<Model.State.GameState>(Path.Combine(GameManager.Instance.Platform.SavesDirectory, "autosave.save"));
            var floorSaved = saved.mapState.GetTile(lake.First(p => map.GetTile(p).type == Type.LakeFloor)).type;
            Application.logMessageReceived -= count;

            Assert.Equal(2, state.progressionState.ProgressionTier);
            Assert.True(risingLocked); // no building placed while the lake rises
            Assert.NotEmpty(lake);
            Assert.DoesNotContain(crater, t => t is Type.Wasteland or Type.Soil or Type.Greenery or Type.DryRiverbed or Type.River or Type.Ash or Type.Rock or Type.Lava);
            Assert.True(crater.Count(t => t == Type.LakeFloor) > crater.Count / 2);
            Assert.True(saved.climateState.hasPlayedRisingLake);
            Assert.True(saved.climateState.hasReplacedLakeFloor); // the lake's last autosave: a reload does not replay the floor
            Assert.Equal(Type.LakeFloor, floorSaved);
            Assert.Equal(0, errors);
        }
    }
}
