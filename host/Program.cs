// The engine's part of the game: builds each scene's root objects with the game's own components (the way the engine
// would deserialize the scene), registers a loader per scene name and runs the frame loop.
// Usage: Host [--frames N] [--dt SECONDS] [--data DIR] [--new-game]
using System;
using System.Globalization;
using Global;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using View.Handlers;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = 1200;
            float dt = 1f / 60f;
            bool newGame = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--dt": dt = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--data": Application.persistentDataPath = System.IO.Path.GetFullPath(args[++i]); break;
                    case "--new-game": newGame = true; break;
                    default:
                        Console.Error.WriteLine("Usage: Host [--frames N] [--dt SECONDS] [--data DIR] [--new-game]");
                        return 2;
                }
            }

            int errors = 0, exceptions = 0;
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception) exceptions++;
                else if (type == LogType.Error) errors++;
            };

            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[host] frame {Time.frameCount}: scene {scene.name} loaded ({mode})");
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Boot);

            // Presses happen inside the frame, as the event system's would (an exception is logged, not thrown).
            if (newGame) EngineLoop.OnUpdate += new MenuPlayer().Step;
            int frame = 0;
            while (frame < frames && !EngineLoop.QuitRequested)
            {
                EngineLoop.Step(dt);
                frame++;
            }

            Console.WriteLine(Summary(frame, errors, exceptions));
            return 0;
        }

        static string Summary(int frames, int errors, int exceptions)
        {
            var line = $"scene={SceneManager.GetActiveScene().name} frames={frames} time={Time.time:0.00}s";
            var campaign = CampaignStateManager.Instance;
            if (campaign && campaign.HasGameState)
            {
                var state = campaign.GameState;
                line += $" mission={state.missionKey} currency={state.currency}";
                if (state.mapState != null) line += $" map={state.mapState.size}x{state.mapState.size}";
            }
            var sync = Controller.MapSyncController.Instance;
            if (sync) line += $" stable={sync.IsStable}";
            return line + $" errors={errors} exceptions={exceptions}" + (EngineLoop.QuitRequested ? " quit" : "");
        }

        /// <summary>Presses the main menu's buttons as a player would, one press a frame: the first profile slot twice
        /// (a new slot creates the profile, the filled slot chooses it and closes the panel), then New Game.</summary>
        sealed class MenuPlayer
        {
            int _step;

            public void Step()
            {
                if (_step > 2 || SceneManager.GetActiveScene().name != Scenes.MainMenu || LoadingScreenManager.IsLoading) return;
                var profiles = ProfileSelectionHandler.Instance;
                switch (_step++)
                {
                    case 0:
                    case 1:
                        if (profiles && profiles.gameObject.activeSelf) Click(Scenes.FirstSlotButton);
                        break;
                    default:
                        if (profiles && profiles.gameObject.activeSelf)
                        {
                            // Choosing the profile failed (see the log): close the panel as choosing would have.
                            Console.WriteLine("[host] the profile panel is still open; closing it");
                            profiles.Hide();
                        }
                        Console.WriteLine("[host] pressing New Game");
                        Click(Scenes.NewGameButton);
                        break;
                }
            }

            static void Click(Button button)
            {
                if (button) button.OnPointerClick(null);
            }
        }
    }
}
