using System.Collections.Generic;
using System.IO;
using System.Linq;
using Global;
using RenmeVia.PlatformHandlers.Platforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The host's start: the boot scene with the platform and its quality profile, the splash cards, the main
    /// menu; a key skips the card on screen.</summary>
    public class BootHostTests : EngineTest
    {
        readonly List<(string scene, float time)> _loads = new List<(string, float)>();

        string Run(string input)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, _) => _loads.Add((scene.name, Time.time));
            SceneManager.sceneLoaded += loaded;
            try { return Host.Program.Run("--input", file, "--frames", "200", "--dt", "0.05", "--data", DataPath); }
            finally { SceneManager.sceneLoaded -= loaded; }
        }

        float LoadTime(string scene) => _loads.Single(l => l.scene == scene).time;

        [Fact]
        public void BootShowsTheSplashCardsThenTheMainMenuKeepingItsObjectsAndAKeySkipsACard()
        {
            var summary = Run("");

            Assert.Equal(new[] { "Boot", "SplashScreen", "MainMenu" }, _loads.Select(l => l.scene));
            Assert.InRange(LoadTime("SplashScreen"), 3f, 3.3f); // the first card: 0.5 s in, 2 s, 0.5 s out
            Assert.InRange(LoadTime("MainMenu"), 8f, 8.5f);     // then the splash scene's cards: 3 s and 2 s
            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.IsType<PlatformStandalone>(GameManager.Instance.Platform);
            Assert.True(GameManager.Instance.Platform.IsInitialized);
            Assert.Equal(ShadowResolution.VeryHigh, QualitySettings.shadowResolution); // the desktop's quality profile
            Assert.Equal(AnisotropicFiltering.ForceEnable, QualitySettings.anisotropicFiltering);
            foreach (var kept in new Component[] { GameManager.Instance, CampaignStateManager.Instance, LoadingScreenManager.Instance, GlobalCanvas.Instance })
                Assert.Equal("DontDestroyOnLoad", kept.gameObject.scene.name);
            var menu = LoadTime("MainMenu");

            // A second start: a key a second into the splash scene ends its first card; the second still plays.
            EngineLoop.Reset();
            _loads.Clear();
            Run("wait SplashScreen\n+20 key Space\n");

            Assert.InRange(menu - LoadTime("MainMenu"), 1.5f, 2.5f);
        }
    }
}
