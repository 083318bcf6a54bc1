using System;
using System.IO;
using System.Linq;
using Controller;
using Data;
using Global;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.Handlers;
using WorldMap;
using WorldMap.UiHelpers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world map from the host's start with the campaign's data: the first mission won (by its cheat) leads
    /// to the map, whose win sequence unlocks the mission that required it; a locked mission clicked shows its trail to
    /// the one it needs; that mission, picked on the planet, shows its
    /// pop-up, Play is refused while the seed panel shows, and Play with a typed seed loads its map; a second run opens the map from the menu's World Map button, and
    /// the same seed gives the same map, with no error in either run.</summary>
    public class WorldMapHostTests : EngineTest
    {
        // TemperateQuarry's place on screen, the planet turned as the map opens (its mission 25 degrees east of the river's).
        // While the seed panel shows, Play lies under its blocker: a press there would load the mission without the seed.
        static string PickQuarryAndPlay(int after) => $"+{after} pointer 1109 712\n+1 click\n+4 button MainCanvas/MissionInfoPopup/seedButton\n" +
            "+2 button MainCanvas/MissionInfoPopup/mainButton\n+150 type MainCanvas/CustomSeedInput/xInput 12.5\n+1 type MainCanvas/CustomSeedInput/yInput 100.25\n+1 button MainCanvas/CustomSeedInput/confirmButton\n" +
            "+2 button MainCanvas/MissionInfoPopup/mainButton\nwait Main\n+10 key Escape\n";

        const string WinFirstMission = NewGameWithoutTutorials + "+20 hold RightShift 14\n+0 hold T 7\n+0 hold N 7\n+10 key E\n" + // cheats on, then the level won
                                       "+240 button EndingScreen/EndingCanvas/Buttons/continueButton\nwait WorldMap\n";

        string _title;
        bool _winShown, _sequencePlayed, _playOffered;

        /// <summary>What the player sees on the map: the win sequence's end, the pop-up's title and its Play button.</summary>
        void Watch()
        {
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "WorldMap" || LoadingScreenManager.IsLoading) return;
            if (WorldMapSceneHandler.WonLastLevel) _winShown = true;
            else _sequencePlayed |= _winShown;
            var popup = WorldMapSelectionHandler.Instance.MissionInfoPopup;
            if (!popup.gameObject.activeSelf) return;
            _title = popup.transform.Find("missionTitleStringLookup").GetComponent<TextMeshProUGUI>().text;
            _playOffered = popup.transform.Find("mainButton").GetComponent<Button>().interactable;
        }

        string Run(int frames, string input)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, "wait MainMenu\n" + input);
            CloseCheats(); // T, held to open them, would end the intro
            EngineLoop.OnUpdate += Watch;
            try { return Host.Program.Run("--frames", frames.ToString(), "--dt", "0.05", "--data", DataPath, "--input", file); }
            finally { EngineLoop.OnUpdate -= Watch; }
        }

        static (Model.Type, int)[] Map() => CampaignStateManager.Instance.GameState.mapState.map.Select(t => (t.type, t.height)).ToArray();

        [Fact]
        public void AWonMissionUnlocksTheNextWhichThePlanetPicksAndPlaysWithItsSeedTheSameInASecondRun()
        {
            // First a click on TemperateBay, still locked: its trail to the quarry is drawn, then fades.
            var first = Run(1750, WinFirstMission + "+370 pointer 1208 691\n+1 click\n" + PickQuarryAndPlay(80));

            Assert.True(_sequencePlayed);
            Assert.Equal(Controller.StringsController.Instance.GetStringOrDefault("Mission.TemperateQuarry.Name"), _title);
            Assert.True(_playOffered);
            Assert.Contains("scene=Main", first);
            Assert.Contains("errors=0 exceptions=0", first);
            Assert.Contains("mission=TemperateQuarry", first);
            Assert.Contains("unlocked=TemperateRiver,TemperateQuarry completed=TemperateRiver", first);
            var state = CampaignStateManager.Instance.GameState.mapState;
            Assert.Equal(new Vector2(12.5f, 100.25f), state.seed);
            Assert.Equal(MissionConfig.Instance.GetDataForKey(Mission.TemperateQuarry).mapSize, state.size);
            var map = Map();

            EngineLoop.Reset();
            _title = null;
            var second = Run(530, "+1 button ProfileSelect/Slots/0\n+1 button MainMenu/worldMapButton\nwait WorldMap\n" + PickQuarryAndPlay(40));

            Assert.Contains("scene=Main", second);
            Assert.Contains("mission=TemperateQuarry", second);
            Assert.Equal(map, Map());
            Assert.NotNull(_title);
            Assert.Contains("errors=0 exceptions=0", second);
        }

        [Fact]
        public void ThePlanetTurnedWithAKeyComesToRestOnceTheKeyIsLetGo()
        {
            // Held for half a second the left key brings the planet to its top speed; let go, it slows to a stop.
            int frame = 0;
            float atRest = float.NaN, stillAtRest = float.NaN;
            void Sample()
            {
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "WorldMap" || LoadingScreenManager.IsLoading) return;
                frame++;
                if (frame == 440) atRest = PlanetController.Instance.transform.eulerAngles.y;
                if (frame == 460) stillAtRest = PlanetController.Instance.transform.eulerAngles.y;
            }
            EngineLoop.OnUpdate += Sample;
            string output;
            try { output = Run(1500, WinFirstMission + "+370 hold LeftArrow 10\n"); }
            finally { EngineLoop.OnUpdate -= Sample; }

            Assert.False(float.IsNaN(stillAtRest));
            Assert.Equal(atRest, stillAtRest);
            Assert.Contains("errors=0 exceptions=0", output);
        }
    }
}
