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
        // A new profile with tutorials off; the intro film runs out, its handbook is closed and a difficulty chosen. The
        // lower-left quarter of the first map is flat wasteland before the tutorial is played.
        const string FirstMission = @"wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
+1 button MainMenu/settingsButton
+1 button Settings/tabsPanel/Tab(Clone)[1]
+1 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[2]/Toggle
+1 button Settings/acceptButton
+1 button MainMenu/newGameButton
wait Main
+300 key Escape
+40 button UI/SafeArea/DifficultySelectPanel/difficultyButtonsParent/DifficultySelectButton(Clone)[0]
+1 button UI/SafeArea/DifficultySelectPanel/ConfirmButton
# tier 1: power, soil, greenery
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

        // From a new profile the first mission and the quarry are won by the cheat, the world map's pop-up plays the bay.
        const string ToTheBay = @"wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
+1 button MainMenu/newGameButton
wait Main
# the first mission's opening, then its cheat's win
+300 button IntroCutsceneBlocker
+40 button DifficultySelectButton(Clone)
+4 button ConfirmButton
+20 button SkipTutorialButton
+20 hold RightShift 14
+0 hold T 7
+0 hold N 7
+10 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
+370 pointer 1109 712
+1 click
+4 button MainCanvas/MissionInfoPopup/seedButton
+1 type MainCanvas/CustomSeedInput/xInput 12.5
+1 type MainCanvas/CustomSeedInput/yInput 100.25
+1 button MainCanvas/CustomSeedInput/confirmButton
+2 button MainCanvas/MissionInfoPopup/mainButton
wait Main
+100 key Escape
# the quarry won by its cheat
+20 hold RightShift 5
+1 key E
+240 button EndingScreen/EndingCanvas/Buttons/continueButton
wait WorldMap
# the quarry won, the map turned to it shows the bay it unlocked there
+370 pointer 1109 712
+1 click
+60 button MainCanvas/MissionInfoPopup/mainButton
wait Main
+100 key Escape
# the bay: an undersea dredger on its dirty ocean (its placing ended with a right click), pressed, dredges the shallows
+20 button UnderseaDredgerButton
+3 tile 30 30
+10 click
+10 click right
+100 tile 30 30
+10 click
+10 tile 32 34
+10 click
";

        [Fact]
        public void OnTheBayReachedThroughTheWorldMapTheUnderseaDredgerDredgesTheShallows()
        {
            var input = System.IO.Path.Combine(DataPath, "input.txt");
            System.IO.File.WriteAllText(input, ToTheBay);
            var summary = Host.Program.Run("--input", input, "--frames", "2800", "--dt", "0.05", "--data", DataPath);

            Assert.Contains("mission=TemperateBay tier=1", summary);
            Assert.Contains("UnderseaDredger:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var state = CampaignStateManager.Instance.GameState;
            Assert.Equal(1, state.buildingUnlocksAuxState.GetAbilityUseCount(Power.Dredge));
            Assert.Equal(Type.Wasteland, state.mapState.GetTile(32, 34).type); // was dirty ocean
        }

        [Fact]
        public void EachMissionIsGeneratedByItsOwnGeneratorAndFinishingOneUnlocksTheNext()
        {
            Host.Program.Run("--frames", "500", "--data", DataPath); // the main menu
            var campaign = CampaignStateManager.Instance;
            var meta = campaign.PlayerProfileState.metaProgressState;
            var missions = ScriptableObjectSingleton<MissionConfig>.Instance.missionData;

            // Every map generator serves one mission.
            var generators = typeof(IGenerator).Assembly.GetTypes().Where(t => typeof(IGenerator).IsAssignableFrom(t) && !t.IsInterface);
            Assert.Equal(generators.Select(t => t.Name).OrderBy(n => n), missions.Select(m => m.mapGenerator.GetType().Name).OrderBy(n => n));
            Assert.Equal(new[] { Mission.TemperateRiver }, meta.unlockedMissions);

            foreach (var data in missions)
            {
                bool inCampaign = campaign.campaignData.HasMission(data.mission);
                if (inCampaign) Assert.Contains(data.mission, meta.unlockedMissions); // the missions before it unlocked it
                campaign.StartMission(data.mission); // what the world map's Play does before loading the map
                var state = campaign.GameState;
                Assert.Equal(data.mapSize, state.mapState.size);
                Assert.Equal(data.mapSize * data.mapSize, state.mapState.map.Length);
                // What the map shows: the buildings the generator places, the water look of each water, lava or ocean tile.
                Assert.All(state.mapState.buildingsToInstantiateOnLoad ?? new List<MapState.BuildingInstantiationData>(), b => Assert.NotNull(b.type.GetBuildingDataForType()));
                Assert.All(state.mapState.map.Where(t => t.type.IsWaterTextureType()).Select(t => t.type).Distinct(),
                    t => Assert.True(ScriptableObjectSingleton<WaterTextureHolder>.Instance.WaterMapping.ContainsKey(t), $"{data.mission}: {t}"));
                // Each tier's buildings have their data; tier 2 is measured over the mission's biomes.
                Assert.All(state.loadoutState.AllBuildings, t => Assert.NotNull(t.GetBuildingDataForType()));
                if (!inCampaign) continue;
                Assert.NotEmpty(data.tier2Buildings);
                Assert.NotEmpty(data.tier3Buildings);
                Assert.Equal(0f, state.progressionState.GetTotalTier2Progress());
                campaign.CompleteCurrentMission();
            }
            Assert.Equal(campaign.campaignData.GetMissions(), meta.completedMissions);
        }
    }
}
