using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Controller;
using Controller.Map;
using External;
using Global;
using Model;
using Model.Buildings;
using Model.State;
using UnityEngine;
using UnityEngine.SceneManagement;
using View.Handlers;
using View.Handlers.Selection;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The first mission played once from the host's start, as a player does: the camera, a water pump, a
    /// turbine and a scrubber whose soil the river greens, the cheats' tier 2 and its save, tier 3's recycling arrows, the pause menu's way back to
    /// the main menu and Continue, and the win with its achievement (CampaignHostTests uses the tiers' buildings). Each
    /// test reads what the play left at its step.</summary>
    public class PlayHostTests : EngineTest, IClassFixture<PlayHostTests.Play>
    {
        readonly Play _play;

        public PlayHostTests(Play play) => _play = play;

        /// <summary>A platform that records what the achievements handler reports (Steam is not running here).</summary>
        public sealed class RecordingPlatform : IAchievementPlatform
        {
            public readonly List<Achievement> Completed = new List<Achievement>();
            public void Init() { }
            public void Update() { }
            public bool CompleteAchievement(Achievement achievement) { Completed.Add(achievement); return true; }
            public bool GetAchievementState(Achievement achievement) => Completed.Contains(achievement);
        }

        /// <summary>The play, run once for the class; what the player saw at each step is kept here.</summary>
        public sealed class Play : IDisposable
        {
            readonly string _data = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
            public string Summary;
            public Vector3 PivotBefore, PivotAfter;
            public float SizeBefore, SizeAfter;
            public int Rivers, SoilBefore, GreenBefore, GreenAfter, CurrencyBefore, CurrencyAfter;
            public bool GreeneryShown;
            public float Tier1Before, Tier1Progress;
            public string Tier1Shown;
            public int LockedMoney, Tier, SavedTier, Required, Arrows;
            public string MenuScene;
            public bool ContinueOffered;
            public string[] BuildingsLeft, BuildingsResumed;
            public string EndScene;
            public readonly RecordingPlatform Achievements = new RecordingPlatform();

            public Play()
            {
                CloseCheats();
                EngineLoop.Reset();
                Directory.CreateDirectory(_data);
                var file = Path.Combine(_data, "input.txt");
                // A new profile's new game with tutorials off: the intro, the handbook's blocker, a difficulty chosen.
                File.WriteAllText(file, NewGameWithoutTutorials);
                Summary = Host.Program.Run("--input", file, "--frames", "400", "--dt", "0.05", "--data", _data);

                // The pan key takes the view up the map's diagonal from the tutorial's corner; the wheel zooms out.
                var camera = CameraController.Instance;
                (PivotBefore, SizeBefore) = (camera.pivot.position, camera.MainCamera.orthographicSize);
                Input("0 hold W 15\n+16 scroll -120\n+2 scroll -120\n+2 scroll -120\n", 30);
                (PivotAfter, SizeAfter) = (camera.pivot.position, camera.MainCamera.orthographicSize);

                // Right Shift+M, the money cheat, before the cheats are opened.
                LockedMoney = State.currency;
                Input("0 hold RightShift 3\n+1 key M\n", 5);
                LockedMoney = State.currency - LockedMoney;

                // A pump on a riverbed, a turbine beside it and a scrubber in its reach; then 15 s of the map's ticks.
                var pivot = State.mapState.GetTile(Mathf.RoundToInt(PivotAfter.x), Mathf.RoundToInt(PivotAfter.z));
                var pump = Place(Type.WaterPump, pivot, t => t.type == Type.DryRiverbed);
                Rivers = Count(Type.River);
                var turbine = Place(Type.Turbine, pump);
                Place(Type.ToxinScrubber, turbine);
                (SoilBefore, GreenBefore, CurrencyBefore, Tier1Before) = (Count(Type.Soil), Count(Type.Greenery) + Count(Type.Forest), State.currency, State.progressionState.Tier1Progress);
                Input("", 150);
                (GreenAfter, CurrencyAfter) = (Count(Type.Greenery) + Count(Type.Forest), State.currency);
                GreeneryShown = State.mapState.map.Where(t => t.type == Type.Greenery).All(t => MapController.Instance.GetGameplayTile(t.x, t.z).type == Type.Greenery);
                (Tier1Progress, Tier1Shown) = (State.progressionState.Tier1Progress, GameObject.Find("tier1ProgressPercent")?.GetComponent<TMPro.TextMeshProUGUI>().text);

                // The cheats (Right Shift+T+N), then Right Shift+2: tier 2, whose handbook page is closed; its start is saved.
                Input("0 hold RightShift 5\n+0 hold T 2\n+0 hold N 2\n+3 key Digit2\n+40 key Escape\n", 50);
                Tier = State.progressionState.ProgressionTier;
                SavedTier = Saved("start_of_2.save").progressionState.ProgressionTier;

                // Right Shift+3: tier 3, whose page is closed; each building to clear before the launch gets its arrow.
                Input("0 hold RightShift 3\n+1 key Digit3\n+40 key Escape\n", 50);
                Required = MapController.Instance.RequiredBuildingsBeforeLiftoff.Count;
                Arrows = UIHandler.Instance.uiMarkupLowerParent.GetComponentsInChildren<View.UiHelpers.AlertArrow>().Length;

                // The pause menu's Main Menu, confirmed; then Continue.
                BuildingsLeft = Buildings();
                Input("0 key Escape\n+2 button PauseMenu/returnToMainMenuButton\n+2 button UI/MenuDialogs/Dialog(Clone)/Buttons/TextButton(Clone)\n", 80);
                MenuScene = SceneManager.GetActiveScene().name;
                ContinueOffered = GameObject.Find("MainMenu/continueButton").GetComponent<UnityEngine.UI.Button>().interactable;
                Input("0 button MainMenu/continueButton\nwait Main\n+40 key Escape\n", 100);
                BuildingsResumed = Buildings();

                // Right Shift+E wins the level; the ending's Continue leads to the world map.
                AchievementsHandler.Instance.achievementPlatform = Achievements;
                Input("0 hold RightShift 3\n+1 key E\n+90 button EndingScreen/EndingCanvas/Buttons/continueButton\n", 200);
                EndScene = SceneManager.GetActiveScene().name;
            }

            static GameState State => GameController.Instance.GameState;

            static int Count(Type type) => State.mapState.map.Count(t => t.type == type);

            static string[] Buildings() => State.mapState.Buildings.Select(b => $"{b.Type}@{b.x},{b.z}").OrderBy(b => b).ToArray();

            static GameState Saved(string name) => GameManager.Instance.Platform.LoadFile<GameState>(Path.Combine(GameManager.Instance.Platform.SavesDirectory, name));

            static bool Fits(Type type, Tile t) => MapController.Instance.CanPlaceBuildingAtLocation(type.CreateBuilding(t.x, t.z), new Vector2Int(t.x, t.z));

            /// <summary>The building's button, then a click on the tile a player picks: the nearest to <paramref name="near"/> on
            /// screen, not under a panel (the held building's pop-ups are up), where the building fits.</summary>
            static Tile Place(Type type, Tile near, Func<Tile, bool> where = null)
            {
                Input($"0 button {type}Button\n", 2);
                var tile = State.mapState.map.OrderBy(t => (t.x - near.x) * (t.x - near.x) + (t.z - near.z) * (t.z - near.z)).FirstOrDefault(t =>
                {
                    var p = Host.InputScript.TileOnScreen(t.x, t.z);
                    return p.x > 0 && p.y > 0 && p.x < Screen.width && p.y < Screen.height && !SelectionHandler.Instance.IsOverUI(p) && (where == null || where(t)) && Fits(type, t);
                }) ?? throw new InvalidOperationException($"no tile on screen for a {type} near ({near.x}, {near.z})");
                Input($"0 tile {tile.x} {tile.z}\n+2 click\n", 4);
                if (State.mapState.GetBuildingAt(tile)?.Type != type) throw new InvalidOperationException($"the {type} was not placed at ({tile.x}, {tile.z})");
                return tile;
            }

            /// <summary>More of the player's input on the world the run left, frame 0 being the next frame.</summary>
            static void Input(string input, int frames)
            {
                var script = Host.InputScript.Parse(input);
                for (int frame = 0; frame < frames; frame++)
                {
                    script.Apply(frame);
                    EngineLoop.Step(0.1f);
                }
            }

            public void Dispose()
            {
                EngineLoop.Reset();
                WorldMap.WorldMapSceneHandler.WonLastLevel = false;
                try { Directory.Delete(_data, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void TheGameStartsCleanAndThePanKeyAndWheelMoveAndZoomTheCamera()
        {
            Assert.Contains("scene=Main", _play.Summary);
            Assert.EndsWith("errors=0 exceptions=0", _play.Summary);
            Assert.True(_play.PivotAfter.x > _play.PivotBefore.x + 5f); // up the screen is up the map's diagonal
            Assert.Equal(_play.PivotAfter.x - _play.PivotBefore.x, _play.PivotAfter.z - _play.PivotBefore.z, 2);
            Assert.True(_play.SizeAfter > _play.SizeBefore);
        }

        [Fact]
        public void APumpFloodsTheRiverbedAndTheRiverGreensTheSoilAScrubberCleansOneCoinATile()
        {
            Assert.True(_play.Rivers > 0);
            Assert.True(_play.SoilBefore > 0);
            // Soil beside the river turns to greenery, a dead tree beside it grows back: a coin each.
            Assert.True(_play.GreenAfter > _play.GreenBefore + 5);
            Assert.Equal(_play.GreenAfter - _play.GreenBefore, _play.CurrencyAfter - _play.CurrencyBefore);
            Assert.True(_play.GreeneryShown);
            // Tier 1's goal, the map's share of greenery, grows; its dial shows it.
            Assert.True(_play.Tier1Progress > _play.Tier1Before);
            Assert.Equal(Mathf.FloorToInt(_play.Tier1Progress * 100) + "<size=42>%</size>", _play.Tier1Shown);
        }

        [Fact]
        public void TheCheatsWorkOnceOpenedTheTierCheatSavesTheTiersStartAndTier3PointsAtTheBuildingsToClear()
        {
            Assert.Equal(2, _play.Tier);
            Assert.Equal(0, _play.LockedMoney); // the money cheat did nothing before
            Assert.Equal(2, _play.SavedTier);
            Assert.True(_play.Required > 0);
            Assert.Equal(_play.Required, _play.Arrows);
        }

        [Fact]
        public void ThePauseMenuLeadsBackToTheMainMenuWhoseContinueResumesTheGame()
        {
            Assert.Equal("MainMenu", _play.MenuScene);
            Assert.True(_play.ContinueOffered);
            Assert.Equal(_play.BuildingsLeft, _play.BuildingsResumed);
        }

        [Fact]
        public void WinningTheMissionReportsItsAchievementAndOpensTheWorldMap()
        {
            Assert.Equal(new[] { Achievement.CompleteTemperateRiver }, _play.Achievements.Completed);
            Assert.Equal("WorldMap", _play.EndScene);
        }
    }
}
