using System.Collections.Generic;
using System.IO;
using System.Linq;
using Config;
using DG.Tweening;
using Global;
using Model;
using RenmeVia.PlatformHandlers.Platforms;
using RenmeVia.Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot, splash, main menu and the loading screen's scene changes.</summary>
    public class BootTests : EngineTest
    {
        /// <summary>Registers a scene whose loader makes its SceneReferences object and a marker root named after it.</summary>
        static void Scene(string name, System.Action extra = null) =>
            SceneManager.RegisterLoader(name, () =>
            {
                new GameObject(name + "Root").AddComponent<SceneReferences>();
                extra?.Invoke();
            });

        static void Seconds(float seconds) => Frames((int)(seconds / 0.05f) + 1, 0.05f);

        // Tweens outlive EngineLoop.Reset: a splash sequence left running would load its scene during a later test.
        static readonly List<SplashScreen> Splashes = new List<SplashScreen>();

        public override void Dispose()
        {
            foreach (var splash in Splashes) BootWiring.Get<Sequence>(splash, "_s")?.Kill();
            Splashes.Clear();
            WorldMap.WorldMapSceneHandler.WonLastLevel = false;
            base.Dispose();
        }

        [Fact]
        public void BootBuildsThePlatformAndKeepsPersistentObjectsAcrossSceneLoads()
        {
            var gm = BootWiring.BootObjects();
            Scene("Other");

            Assert.Same(gm, BitCode.Singleton<GameManager>.Instance);
            Assert.IsType<PlatformStandalone>(gm.Platform);
            Assert.True(gm.Platform.IsInitialized);
            Assert.Equal(RenmeVia.Profiles.Capabilities.DeviceCpu.High, gm.State.DeviceCpu.Level);

            // CampaignStateManager took the platform in Awake: ClearGameState uses it without a null check.
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            CampaignStateManager.Instance.ClearGameState();
            Assert.True(File.Exists(Path.Combine(DataPath, "0", "profile.settings")));

            SceneManager.LoadScene("Other");
            Frames(2);

            Assert.Equal("Other", SceneManager.GetActiveScene().name);
            Assert.True(gm);
            foreach (var c in new Component[] { CampaignStateManager.Instance, LoadingScreenManager.Instance, GlobalCanvas.Instance })
            {
                Assert.True(c);
                Assert.Equal("DontDestroyOnLoad", c.gameObject.scene.name);
            }
        }

        [Fact]
        public void ASecondBootSceneRemovesItsDuplicatesAndKeepsTheFirstObjects()
        {
            var gm = BootWiring.BootObjects();
            var campaign = CampaignStateManager.Instance;
            var loading = LoadingScreenManager.Instance;

            BootWiring.BootObjects();
            Frames(1);

            Assert.Same(gm, BitCode.Singleton<GameManager>.Instance);
            Assert.Single(Object.FindObjectsOfType<GameManager>());
            Assert.Same(campaign, Object.FindObjectsOfType<CampaignStateManager>().Single());
            Assert.Same(loading, Object.FindObjectsOfType<LoadingScreenManager>().Single());
            Assert.Single(Object.FindObjectsOfType<GlobalCanvas>());
        }

        static CanvasGroup Card(SplashScreen splash, string field)
        {
            Splashes.Add(splash);
            var card = BootWiring.Child<CanvasGroup>(splash.gameObject, field);
            BootWiring.Set(splash, field, card);
            return card;
        }

        [Fact]
        public void SplashCardsPlayThenTheMainMenuLoads()
        {
            SceneManager.RegisterLoader("SplashScreen", () =>
                BootWiring.Spawn<SplashScreen>("Splash", s => { Card(s, "lansator"); Card(s, "devolver"); }));
            Scene("MainMenu");
            BootWiring.Spawn<SplashScreenZalrilix>("Zalrilix", s => Card(s, "zalrilix"));

            // Zalrilix: 0.5 fade in, 2 hold, 0.5 fade out; then the splash scene: 3 s and 2 s.
            Seconds(2.8f);
            Assert.NotEqual("SplashScreen", SceneManager.GetActiveScene().name);
            Seconds(0.4f);
            Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);
            Seconds(4.45f);
            Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);
            Seconds(0.65f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AKeyPressSkipsToTheEndOfTheCardOnScreen()
        {
            Scene("MainMenu");
            CanvasGroup first = null;
            BootWiring.Spawn<SplashScreen>("Splash", s => { first = Card(s, "lansator"); Card(s, "devolver"); });
            Seconds(1f);
            Assert.True(first.alpha > 0.9f);

            var keyboard = Keyboard.current;
            keyboard.SetKey(Key.Space, true);
            keyboard.SetKey(Key.Space, false);
            Frames(1);

            Assert.Equal(0f, first.alpha, 3);
            // The second card (2 s) still plays before the menu.
            Seconds(1.75f);
            Assert.NotEqual("MainMenu", SceneManager.GetActiveScene().name);
            Seconds(0.55f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AKeyPressSkipsTheFirstSplashCardToo()
        {
            Scene("SplashScreen");
            BootWiring.Spawn<SplashScreenZalrilix>("Zalrilix", s => Card(s, "zalrilix"));
            Seconds(1f);

            Keyboard.current.SetKey(Key.Enter, true);
            Keyboard.current.SetKey(Key.Enter, false);
            Frames(2);

            Assert.Equal("SplashScreen", SceneManager.GetActiveScene().name);
        }

        /// <summary>Boot objects, a profile, and the main menu scene with its buttons.</summary>
        MainMenuHandler Menu(out Button newGame, out Button continueGame)
        {
            BootWiring.BootObjects();
            Scene("TransitionalLoadingScreen");
            Scene("Main");
            Scene("MainMenu");
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            SceneManager.LoadScene("MainMenu");
            Frames(1);
            Button a = null, b = null;
            var menu = BootWiring.Spawn<MainMenuHandler>("Menu", m =>
            {
                BootWiring.Set(m, "newGameButton", a = BootWiring.Child<Button>(m.gameObject, "New"));
                BootWiring.Set(m, "continueButton", b = BootWiring.Child<Button>(m.gameObject, "Continue"));
            });
            Frames(1);
            newGame = a;
            continueGame = b;
            return menu;
        }

        [Fact]
        public void NewGameFromTheMenuStartsTheFirstMissionAndLoadsMain()
        {
            Menu(out var newGame, out var continueGame);
            Assert.False(continueGame.interactable);

            newGame.OnPointerClick(null);
            Assert.True(LoadingScreenManager.IsLoading);
            Seconds(0.4f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Seconds(1f);

            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.False(LoadingScreenManager.IsLoading);
            Assert.Equal(Mission.TemperateRiver, CampaignStateManager.Instance.GameState.missionKey);
            Assert.NotNull(CampaignStateManager.Instance.GameState.mapState);
            Assert.True(File.Exists(Path.Combine(DataPath, "0", "Saves", "map_start.save")));
            Assert.Equal(0.25f, GlobalCanvas.Instance.loadingSlider.value, 3);
        }

        [Fact]
        public void ContinueLoadsTheAutosaveOfTheProfile()
        {
            Menu(out var newGame, out _);
            newGame.OnPointerClick(null);
            Seconds(1.5f);
            var campaign = CampaignStateManager.Instance;
            campaign.GameState.currency = 1234;
            Assert.True(campaign.SaveCurrentGameState(GameConstants.AutosaveFilename));
            campaign.SetCurrentGameState(null);

            SceneManager.LoadScene("MainMenu");
            Frames(1);
            Button cont = null;
            BootWiring.Spawn<MainMenuHandler>("Menu", m =>
                BootWiring.Set(m, "continueButton", cont = BootWiring.Child<Button>(m.gameObject, "Continue")));
            Frames(1);
            Assert.True(cont.interactable);

            cont.OnPointerClick(null);
            Seconds(1.5f);

            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(1234, campaign.GameState.currency);
            Assert.Equal(Mission.TemperateRiver, campaign.GameState.missionKey);
        }

        [Fact]
        public void FinishingALevelCompletesTheMissionAndLoadsTheWorldMap()
        {
            Menu(out var newGame, out _);
            Scene("WorldMap");
            newGame.OnPointerClick(null);
            Seconds(1.5f);
            var campaign = CampaignStateManager.Instance;

            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                PlayerProfileState = campaign.PlayerProfileState,
                FinishedLevel = true
            });
            Seconds(1.5f);

            Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
            Assert.Contains(Mission.TemperateRiver, campaign.PlayerProfileState.metaProgressState.completedMissions);
            Assert.False(campaign.HasGameState);
            Assert.Empty(Directory.GetFiles(Path.Combine(DataPath, "0", "Saves")));
            Assert.True(WorldMap.WorldMapSceneHandler.WonLastLevel);
            Assert.False(LoadingScreenManager.IsLoading);
        }

        [Fact]
        public void LoadingWithoutAProfileStaysOnTheLoadingScreen()
        {
            BootWiring.BootObjects();
            Scene("TransitionalLoadingScreen");
            Scene("WorldMap");

            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                PlayerProfileState = null
            });
            Seconds(2f);

            Assert.Equal("TransitionalLoadingScreen", SceneManager.GetActiveScene().name);
            Assert.True(LoadingScreenManager.IsLoading);
        }

        [Fact]
        public void ReturningToTheMenuWithClearGameStateEmptiesTheSaves()
        {
            Menu(out var newGame, out _);
            newGame.OnPointerClick(null);
            Seconds(1.5f);
            var saves = Path.Combine(DataPath, "0", "Saves");
            Assert.NotEmpty(Directory.GetFiles(saves));

            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadMainMenu,
                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                ClearGameState = true
            });
            Seconds(1.5f);

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(CampaignStateManager.Instance.HasGameState);
            Assert.Empty(Directory.GetFiles(saves));
            Assert.Equal(1f, GlobalCanvas.Instance.loadingSlider.value, 3);
        }
    }
}
