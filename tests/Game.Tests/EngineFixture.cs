using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tests that touch the engine's static world (objects, frame loop, Resources, persistentDataPath) share this
    /// collection, which runs its tests one at a time.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection { }

    /// <summary>Base of every test class in the "Engine" collection: each test starts from an empty world with its own
    /// fresh persistentDataPath, and the world is emptied and the folder deleted afterwards.</summary>
    [Collection("Engine")]
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath;

        protected EngineTest()
        {
            EngineLoop.Reset();
            LoadSharedAssetsOnce();
            DataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
        }

        static bool s_SharedAssetsLoaded;

        /// <summary>
        /// The engine loads an asset once per run, and the game keeps some in statics (asset singletons, scriptable
        /// enums, the building factory) that outlive EngineLoop.Reset, while Resources forgets its cache there. Loading
        /// them all right after the first reset keeps one instance of each shared asset (e.g. a ClimateParameter used
        /// both by the mission data and by the per-tile climate impacts) whichever test runs first.
        /// </summary>
        static void LoadSharedAssetsOnce()
        {
            if (s_SharedAssetsLoaded) return;
            s_SharedAssetsLoaded = true;
            _ = Data.MissionConfig.Instance;
            _ = Framework.ScriptableObjectSingleton<Data.ClimateTypeImpactConfig>.Instance;
            _ = ClimateParameter.AllClimateParameters;
            _ = Model.Buildings.BuildingFactory.GetBuildingDataForType(Model.Type.Turbine);
        }

        /// <summary>The host's input for a new game at ten frames a second: the intro film (12 s), then the handbook, whose
        /// blocker takes a press after 3 s; Normal chosen.</summary>
        protected const string NewGameToTheTutorial = @"wait MainMenu
1 pointer 960 540
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
+1 button MainMenu/newGameButton
wait Main
+180 pointer 100 540
+0 click
+15 button UI/SafeArea/DifficultySelectPanel/difficultyButtonsParent/DifficultySelectButton(Clone)[1]
+1 button UI/SafeArea/DifficultySelectPanel/ConfirmButton
";

        /// <summary>The host's input for a new profile with tutorials off at twenty frames a second: in the settings Custom
        /// chosen (Normal keeps the tutorials on), which is the game's difficulty, so no intro film plays; the handbook the game
        /// opens closed with the back key (taken 2 s after the scene starts), the view panned from the map's middle to its near
        /// corner.</summary>
        protected const string NewGameWithoutTutorials = @"wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
+1 button MainMenu/settingsButton
+1 button Settings/tabsPanel/Tab(Clone)[1]
+1 choose Settings/gameplaySettingsPanel/Difficulty/Dropdown 0
+1 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[2]/Toggle
+1 button Settings/acceptButton
+1 button MainMenu/newGameButton
wait Main
+50 key Escape
+1 hold S 36
+19 hold D 11
+121 pointer 960 540
";

        /// <summary>In play at twenty frames a second, the pause menu's options: on the gameplay tab the Nth toggle (from 0;
        /// 2 is tutorials, 4 hints) pressed, accepted, the menu closed.</summary>
        protected static string GameplayToggle(int n) => "+20 key Escape\n+10 button PauseMenu/optionsButton\n+10 button Settings/tabsPanel/Tab(Clone)[1]\n" +
            $"+10 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[{n}]/Toggle\n+10 button Settings/acceptButton\n+10 key Escape\n";

        /// <summary>The host run with this input at twenty frames a second; once <paramref name="scene"/> has been up for
        /// <paramref name="after"/> frames, what the world map does for a player who has unlocked every mission (here by the
        /// map's cheat): Play on <paramref name="mission"/>.</summary>
        protected string RunAndPlay(string input, int frames, string scene, int after, Model.Mission mission)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            int shown = 0;
            Action play = () =>
            {
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != scene || Global.LoadingScreenManager.IsLoading || ++shown != after) return;
                var campaign = Global.CampaignStateManager.Instance;
                campaign.PlayerProfileState.metaProgressState.DebugUnlockAllMissions();
                Global.LoadingScreenManager.Instance.LoadCampaignState(new Global.LoadingScreenManager.LoadOperationData
                {
                    LoadOperation = Global.LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                    PlayerProfileState = campaign.PlayerProfileState,
                    NewMissionToStart = mission,
                });
            };
            EngineLoop.OnUpdate += play;
            CloseCheats();
            try { return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", "0.05", "--data", DataPath); }
            finally { EngineLoop.OnUpdate -= play; }
        }

        /// <summary>As in a new process: the cheats a run before opened start closed.</summary>
        protected static void CloseCheats() =>
            typeof(Lib.Debug.DebugUtils).GetField("_canUseCheats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);

        /// <summary>The repository's folder (the one holding host/play), found up from the tests' build.</summary>
        protected static string Repository()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "host", "play"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>What <paramref name="run"/> returns, with what the host printed meanwhile in <paramref name="log"/>.</summary>
        protected static string Logged(Func<string> run, out string log)
        {
            var writer = new StringWriter();
            var console = Console.Out;
            Console.SetOut(writer);
            try { return run(); }
            finally { Console.SetOut(console); log = writer.ToString(); }
        }

        /// <summary>Runs <paramref name="frames"/> frames of <paramref name="dt"/> seconds each.</summary>
        protected static void Frames(int frames, float dt = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) EngineLoop.Step(dt);
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
