// The engine's part of the game: builds each scene's root objects with the game's own components (the way the engine
// would deserialize the scene), registers a loader per scene name, runs the frame loop and applies a player's input.
// Usage: Host [--frames N] [--dt SECONDS] [--data DIR] [--new-game] [--input FILE]
using System;
using System.Globalization;
using System.Linq;
using Global;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        const string Usage = "Usage: Host [--frames N] [--dt SECONDS] [--data DIR] [--new-game] [--input FILE]";

        public static int Main(string[] args)
        {
            try { Console.WriteLine(Run(args)); }
            catch (ArgumentException e) { Console.Error.WriteLine(e.Message + "\n" + Usage); return 2; }
            return 0;
        }

        /// <summary>Runs the host as Main does and returns the summary; the world stays as the run left it.</summary>
        public static string Run(params string[] args)
        {
            int frames = 1200;
            float dt = 1f / 60f;
            InputScript input = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--dt": dt = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--data": Application.persistentDataPath = System.IO.Path.GetFullPath(args[++i]); break;
                    case "--new-game": input = InputScript.Parse(InputScript.NewGame); break;
                    case "--input": input = InputScript.FromFile(args[++i]); break;
                    default: throw new ArgumentException("unknown argument " + args[i]);
                }
            }

            int errors = 0, exceptions = 0;
            Application.LogCallback count = (text, stack, type) =>
            {
                if (type == LogType.Exception) exceptions++;
                else if (type == LogType.Error) errors++;
            };
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, mode) => Console.WriteLine($"[host] frame {Time.frameCount}: scene {scene.name} loaded ({mode})");
            Application.logMessageReceived += count;
            SceneManager.sceneLoaded += loaded;
            try
            {
                Scenes.Register();
                // The engine's random numbers start from a fixed seed, so a run (its map) replays.
                UnityEngine.Random.InitState(0);
                SceneManager.LoadScene(Scenes.Boot);
                InputScript.Rest();
                int frame = 0;
                string popup = null, hover = null;
                while (frame < frames && !EngineLoop.QuitRequested)
                {
                    input?.Apply(frame);
                    EngineLoop.Step(dt);
                    frame++;
                    if (BuildingPopup() is var shown && shown != popup && (popup = shown) != null)
                        Console.WriteLine($"[host] frame {frame}: the building pop-up shows {shown}");
                    if (HoverPopup() is var hovered && hovered != hover && (hover = hovered) != null)
                        Console.WriteLine($"[host] frame {frame}: the hover pop-up shows {hovered}");
                }
                return Summary(frame, errors, exceptions);
            }
            finally
            {
                Application.logMessageReceived -= count;
                SceneManager.sceneLoaded -= loaded;
            }
        }

        /// <summary>What a player could see: scene, mission, tier and progress, currency, buildings by type, climate,
        /// the profile's unlocked and completed missions, animals by type and state, errors and exceptions.</summary>
        static string Summary(int frames, int errors, int exceptions)
        {
            var line = $"scene={SceneManager.GetActiveScene().name} frames={frames} time={Time.time.ToString("0.00", CultureInfo.InvariantCulture)}s";
            var campaign = CampaignStateManager.Instance;
            if (campaign && campaign.HasGameState)
            {
                var state = campaign.GameState;
                line += $" mission={state.missionKey}";
                var progression = state.progressionState;
                if (progression != null)
                {
                    line += $" tier={progression.ProgressionTier} progress=" + (progression.ProgressionTier == 1 ? F(progression.Tier1Progress)
                        : progression.ProgressionTier == 2 ? F(progression.GetTotalTier2Progress())
                        : $"recycling:{F(progression.Tier3RecyclingProgress)},animals:{F(progression.Tier3AnimalHappinessProgress)}");
                }
                line += $" currency={state.currency}";
                if (state.mapState != null)
                    line += " buildings=" + string.Join(",", state.mapState.Buildings.GroupBy(b => b.Type).OrderBy(g => g.Key.ToString()).Select(g => $"{g.Key}:{g.Count()}"));
                if (state.climateState?.ClimateParameters != null)
                    line += " climate=" + string.Join(",", state.climateState.ClimateParameters.Select(p => $"{p.Key.name}:{F(p.Value)}"));
                if (state.animalState != null)
                    line += " animals=" + string.Join(",", state.animalState.GetGroups().GroupBy(g => $"{g.type}/{g.GetCurrentHappinessState()}").OrderBy(g => g.Key).Select(g => $"{g.Key}:{g.Count()}"));
            }
            if (campaign && campaign.HasPlayerProfileState() && campaign.PlayerProfileState.metaProgressState != null)
            {
                var meta = campaign.PlayerProfileState.metaProgressState;
                line += " unlocked=" + string.Join(",", meta.unlockedMissions ?? new System.Collections.Generic.List<Model.Mission>());
                line += " completed=" + string.Join(",", meta.completedMissions ?? new System.Collections.Generic.List<Model.Mission>());
            }
            return line + $" errors={errors} exceptions={exceptions}" + (EngineLoop.QuitRequested ? " quit" : "");
        }

        /// <summary>The HUD's building pop-up as a player reads it while it shows: the building's name and description,
        /// and the headings over its required and provided icons.</summary>
        static string BuildingPopup()
        {
            var popup = View.Handlers.UIHandler.InstanceExists() ? View.Handlers.UIHandler.Instance.infoPopup : null;
            if (!popup || popup.uiTweener.IsHidden) return null;
            string Text(string name) => popup.transform.Find(name).GetComponent<TMPro.TMP_Text>().text;
            return $"\"{Text("buildingName")}\": \"{Text("buildingDescription")}\" (\"{Text("requiresHeading")}\", \"{Text("providesHeading")}\")";
        }

        /// <summary>The HUD's hover pop-up as a player reads it while it shows: its text (e.g. a locked build-bar button's
        /// unlock hint).</summary>
        static string HoverPopup()
        {
            var popup = View.Handlers.UIHandler.InstanceExists() ? View.Handlers.UIHandler.Instance.hoverPopup : null;
            return popup && !popup.IsHidden ? $"\"{popup.text.text}\"" : null;
        }

        static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
