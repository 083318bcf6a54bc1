using System.IO;
using System.Linq;
using Global;
using Controller.Map;
using UnityEngine;
using View.Buildings;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: build-bar buttons behind their unlock blockers, then unlocked by play.</summary>
    public class UnlockHostTests : EngineTest
    {
        string Run(string input, int frames, float dt)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", dt.ToString(System.Globalization.CultureInfo.InvariantCulture), "--data", DataPath);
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

        static string Place(string building, int x, int z) => $"+5 button {building}Button\n+3 tile {x} {z}\n+3 click\n";

        [Fact]
        public void ALockedWeatherBuildingsClickEndsOnItsBlockerUntilTheMoneyItsConditionAsksForIsEarned()
        {
            // Tutorials off, the view zoomed out about the screen's middle and moved up the map. On the weather tab a click on
            // the flash freezer's button ends on its blocker (it asks for 200 earned), so the tile's click places nothing.
            // Back on tier 1's tab, three pumps fill the riverbeds, whose greened banks earn the 200.
            var summary = Run(NewGameWithoutTutorials + "+1 pointer 960 540\n" + string.Concat(Enumerable.Repeat("+1 scroll -1\n", 12)) +
                "+1 scroll 0\n+5 hold W 20\n+25 key Digit4\n+5 button FlashFreezerButton/UnlockBlocker(Clone)\n+3 tile 27 27\n+3 click\n+5 key Digit1\n" +
                Place("WaterPump", 15, 43) + Place("WaterPump", 49, 27) + Place("WaterPump", 41, 36), 800, 0.05f);

            Assert.Contains("buildings=WaterPump:3 ", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            var blockers = Object.FindObjectsOfType<BuildingButtonUnlockConditionBlocker>(true).ToDictionary(b => b.transform.parent.name);
            Assert.True(blockers["FlashFreezerButton"].UnlockCondition.GetProgress() >= 1f);
            Assert.True(blockers["CloudSeederButton"].UnlockCondition.GetProgress() < 1f); // half the greening asked for

            // The weather tab: the freezer's blocker plays its unlock and goes; its button places a flash freezer.
            Play("0 key Digit4\n", 100);
            Assert.Equal("CloudSeederButton", Object.FindObjectsOfType<BuildingButtonUnlockConditionBlocker>(true).Single().transform.parent.name);
            Assert.Contains(Model.Type.FlashFreezer, CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedBuildings);
            Play(Place("FlashFreezer", 30, 22), 20);
            var freezer = MapController.Instance.Buildings.Single(b => b.type == Model.Type.FlashFreezer).UnderlyingBuilding;
            Assert.Equal((30, 22), (freezer.x, freezer.z));
        }

        [Fact]
        public void TheCombustionPlantUnlocksAfterTheCloudSeedersUnlockAndTheDehumidifierAfterTheMonorailVehicleRecyclesAnEmptiedDredger()
        {
            // host/play/unlocks-later.txt: the campaign shortened with the game's cheats, the unlocks by play. On the tropical
            // island the combustion plant (a show condition only) is hovered while its blocker waits for the cloud seeder's
            // unlock to play out, then placed; on the polar volcano the monorail recycler's vehicle recycles an emptied
            // dredger by a beacon on a pylon, and the dehumidifier is placed.
            var input = Path.Combine(Repository(), "host", "play", "unlocks-later.txt");
            bool combustionPlant = false;
            System.Action watch = () => combustionPlant |= UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main" &&
                Utils.MonoSingleton<MapController>.InstanceExists() && MapController.Instance.Buildings.Any(b => b.type == Model.Type.CombustionPlant);
            EngineLoop.OnUpdate += watch;
            string summary;
            try { summary = Host.Program.Run("--input", input, "--frames", "11500", "--dt", "0.05", "--data", DataPath); }
            finally { EngineLoop.OnUpdate -= watch; }

            Assert.True(combustionPlant);
            Assert.Contains("mission=PolarVolcano tier=3 ", summary);
            Assert.Contains("Dehumidifier:1", summary);
            Assert.Contains("MonorailRecyclerStation:1", summary);
            Assert.DoesNotContain("UnderseaDredger", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.True(Controller.GameController.Instance.GameState.buildingUnlocksAuxState.hasRemovedOneFullyEmptyDredger);
            var unlocked = CampaignStateManager.Instance.PlayerProfileState.metaProgressState.unlockedBuildings;
            Assert.Contains(Model.Type.CombustionPlant, unlocked);
            Assert.Contains(Model.Type.Dehumidifier, unlocked);
        }
    }
}
