using System.Collections.Generic;
using System.Linq;
using Data;
using Framework;
using Global;
using MapGeneration.Generators;
using Model;
using Model.Buildings;
using Model.State;
using Xunit;

namespace Game.Tests
{
    /// <summary>The campaign the game loads: each mission's map made by its own generator from its data, its tiers, and
    /// the unlock chain from the first mission.</summary>
    public class CampaignHostTests : EngineTest
    {
        // A new profile with tutorials off (the lower-left quarter of the first map is flat wasteland before the tutorial
        // is played).
        const string FirstMission = NewGameWithoutTutorials + @"# the view panned down to the map's corner; tier 1: power, soil, greenery
+1 hold S 8
+10 button TurbineButton
+3 tile 8 8
+3 click
+5 button ToxinScrubberButton
+3 tile 10 8
+3 click
+60 button IrrigatorButton
+3 tile 10 12
+3 click
# cheats on (right shift, T and N), then tier 2; its handbook page closes, its tab opens
+60 hold RightShift 6
+0 hold T 3
+0 hold N 3
+10 hold RightShift 2
+1 key Digit2
+40 key Escape
+80 key Digit2
# the beehive turns greenery to fynbos; the solar amplifier, pressed, sets it on fire
+5 button BeehiveButton
+3 tile 12 12
+3 click
+10 button SolarAmplifierButton
+3 tile 14 10
+3 click
+150 tile 14 10
+10 click
+10 tile 13 11
+10 click
# tier 3
+100 hold RightShift 2
+1 key Digit3
+40 key Escape
+110 key Digit3
# the recycling silo recycles the solar amplifier in its range
+5 button RecyclingSiloButton
+3 tile 16 8
+3 click
# a monorail pylon (its placing ended with a right click), pressed, moves the toxin scrubber along its line
+30 button MonorailPylonButton
+3 tile 10 5
+10 click
+10 click right
+140 tile 10 5
+10 click
+10 tile 10 8
+10 click
+10 tile 12 5
+10 click
";

        [Fact]
        public void OnTheFirstMissionTheTiersOpenTheirBuildingsWhichArePlacedAndUsedTheSolarAmplifierFiresThePylonMoves()
        {
            var input = System.IO.Path.Combine(DataPath, "input.txt");
            System.IO.File.WriteAllText(input, FirstMission);
            var summary = Host.Program.Run("--input", input, "--frames", "1650", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("mission=TemperateRiver tier=3", summary);
            Assert.Contains("buildings=Beehive:1,Irrigator:1,MonorailPylon:1,RecyclingSilo:1,ToxinScrubber:1,Turbine:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var state = CampaignStateManager.Instance.GameState;
            Assert.Equal(1, state.buildingUnlocksAuxState.GetAbilityUseCount(Power.StartFire));
            Assert.Equal(1, state.buildingUnlocksAuxState.GetAbilityUseCount(Power.Monorail));
            Assert.Null(state.mapState.GetBuildingAt(state.mapState.GetTile(10, 8)));
            Assert.Equal(Type.ToxinScrubber, state.mapState.GetBuildingAt(state.mapState.GetTile(12, 5)).Type);
            // The build bar holds each tier's buildings.
            var bar = View.Handlers.UIHandler.Instance.tierBuildings;
            var data = state.MissionData;
            Assert.Equal(data.tier2Buildings.Select(t => t + "Button"), bar.tier2Buttons.Select(b => b.name));
            Assert.Equal(data.tier3Buildings.Select(t => t + "Button"), bar.tier3Buttons.Select(b => b.name));
        }

        static string Place(string building, int x, int z) => $"+5 button {building}Button\n+3 tile {x} {z}\n+3 click\n";

        [Fact]
        public void OnTheFirstMissionsTier3TheBoatRecyclesByItsLoadingPortAndTheDroneByItsBeaconEachTakingItsOwnToo()
        {
            // The view zoomed out and moved up the map; turbines by the riverbed and by a beacon's place; a pump fills the
            // river. Cheats on, tiers 2 and 3 (their pages closed), the tier-3 tab. The airship by the river, the water recycler
            // station beside it; the air recycler station; a loading port by the first turbine, a beacon by the second.
            var input = System.IO.Path.Combine(DataPath, "input.txt");
            System.IO.File.WriteAllText(input, NewGameWithoutTutorials + "+1 pointer 960 540\n" + string.Concat(Enumerable.Repeat("+1 scroll -1\n", 12)) +
                "+1 scroll 0\n+5 hold W 20\n+20 pointer 960 540\n" + Place("Turbine", 48, 21) + Place("Turbine", 21, 16) + Place("WaterPump", 49, 27) +
                "+40 hold RightShift 6\n+0 hold T 3\n+0 hold N 3\n+20 hold RightShift 2\n+1 key Digit2\n+40 key Escape\n" +
                "+100 hold RightShift 2\n+1 key Digit3\n+40 key Escape\n+200 key Digit3\n" +
                Place("Airship", 41, 30) + Place("WaterRecyclerStation", 44, 31) + Place("AirRecyclerStation", 30, 25) +
                Place("LoadingPort", 51, 21) + Place("StandaloneRecyclingBeacon", 23, 16));
            CloseCheats();
            var summary = Host.Program.Run("--input", input, "--frames", "1550", "--dt", "0.05", "--data", DataPath);

            // The turbines, the port and the beacon are gone; both recyclers are home, ready to leave.
            Assert.Contains("buildings=AirRecyclerStation:1,Airship:1,WaterPump:1,WaterRecyclerStation:1 ", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.True(Controller.GameController.Instance.AreRecyclersReadyToLeave());
            Assert.True(Controller.GameController.Instance.airRecycler && Controller.GameController.Instance.waterRecycler);
        }

        [Fact]
        public void EachMissionIsGeneratedByItsOwnGeneratorLoadsToStableAndFinishingOneUnlocksTheNext()
        {
            var input = System.IO.Path.Combine(DataPath, "input.txt"); // a new profile at the main menu
            System.IO.File.WriteAllText(input, "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n");
            Host.Program.Run("--input", input, "--frames", "200", "--dt", "0.05", "--data", DataPath);
            int stable = 0, errors = 0;
            UnityEngine.Application.logMessageReceived += (text, _, type) =>
            {
                if (text.Contains("System stable")) stable++;
                if (type is UnityEngine.LogType.Error or UnityEngine.LogType.Exception) errors++;
            };
            var campaign = CampaignStateManager.Instance;
            var meta = campaign.PlayerProfileState.metaProgressState;
            var missions = ScriptableObjectSingleton<MissionConfig>.Instance.missionData;

            // Every map generator serves one mission.
            var generators = typeof(IGenerator).Assembly.GetTypes().Where(t => typeof(IGenerator).IsAssignableFrom(t) && !t.IsInterface);
            Assert.Equal(generators.Select(t => t.Name).OrderBy(n => n), missions.Select(m => m.mapGenerator.GetType().Name).OrderBy(n => n));
            Assert.Equal(new[] { Mission.TemperateRiver }, meta.unlockedMissions);

            foreach (var data in missions)
            {
                // What the world map's Play does: the mission started and its map loaded in Main.
                stable = 0;
                LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
                {
                    LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                    PlayerProfileState = campaign.PlayerProfileState, NewMissionToStart = data.mission, IsStartingNewLevel = true,
                });
                Frames(300, 0.05f);
                Assert.True(stable > 0, $"{data.mission} never stable");
                Assert.True(errors == 0, $"{data.mission}: {errors} errors");
                var state = campaign.GameState;
                Assert.Equal(data.mapSize, state.mapState.size);
                Assert.Equal(data.mapSize * data.mapSize, state.mapState.map.Length);
                // What the map shows: the buildings the generator places, the water look of each water, lava or ocean tile.
                Assert.All(state.mapState.buildingsToInstantiateOnLoad ?? new List<MapState.BuildingInstantiationData>(), b => Assert.NotNull(b.type.GetBuildingDataForType()));
                Assert.All(state.mapState.map.Where(t => t.type.IsWaterTextureType()).Select(t => t.type).Distinct(),
                    t => Assert.True(ScriptableObjectSingleton<WaterTextureHolder>.Instance.WaterMapping.ContainsKey(t), $"{data.mission}: {t}"));
                // Each tier's buildings have their data; tier 2 is measured over the mission's biomes.
                Assert.All(state.loadoutState.AllBuildings, t => Assert.NotNull(t.GetBuildingDataForType()));
                if (!campaign.campaignData.HasMission(data.mission)) continue;
                Assert.NotEmpty(data.tier2Buildings);
                Assert.NotEmpty(data.tier3Buildings);
                Assert.Equal(0f, state.progressionState.GetTotalTier2Progress());
            }

            // The unlock chain, with no frame run (completing clears the game state the map's scene reads).
            foreach (var mission in campaign.campaignData.GetMissions())
            {
                Assert.Contains(mission, meta.unlockedMissions); // the missions before it unlocked it
                campaign.StartMission(mission);
                campaign.CompleteCurrentMission();
            }
            Assert.Equal(campaign.campaignData.GetMissions(), meta.completedMissions);
        }
    }
}
