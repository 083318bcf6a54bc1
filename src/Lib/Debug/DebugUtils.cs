/*
 * Collects developer cheats and debug commands for the mission and world map scenes, triggered by
 * keyboard shortcuts polled every frame or by calling the methods directly, some of which take
 * type or mission names as strings. Most methods reach another scene singleton through
 * MonoSingleton<T>.Instance and either change game, map, climate or profile state or drive a UI
 * handler. Gameplay changes are wrapped in Command objects run by GameController. Profile changes
 * are followed by SaveCurrentPlayerProfile and, on the world map, DebugUpdateAll, so they persist
 * and show at once. Hotkeys stay inert until cheats are unlocked, and several static flags hold
 * debug state that other code reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Config;
using Controller;
using Controller.Map;
using Data;
using Data.Climate;
using Framework;
using Global;
using Lib.InteractionModes;
using Menus;
using Model;
using Model.Buildings;
using Model.Buildings.Tier3;
using Model.Commands;
using Model.Helpers;
using Photography;
using QFSW.QC;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Utils;
using View.Cutscenes;
using View.Effects;
using View.Handlers;
using View.Handlers.Selection;
using View.HandbookPrototype;
using View.Tiles.Gameplay;
using View.UiHelpers;
using View.UiHelpers.SeedbankSatellitePanel;
using WorldMap;
using Random = UnityEngine.Random;

namespace Lib.Debug
{
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Being a MonoSingleton, one instance in the scene is needed for Update to poll hotkeys. Most
    /// members are static, so their flags are shared across scenes rather than tied to that
    /// instance.
    /// </summary>
    public class DebugUtils : MonoSingleton<DebugUtils>
    {
        // Fields ============================================================================================

        // General
        //////////

        public static bool ShouldHideUi;
        /// <summary>
        /// Instance accessor over a static flag, so every caller sees the same value. It is set by
        /// ChangeTimeScale for any scale other than exactly 1, including speed-ups such as 2.
        /// </summary>
        public bool IsTimeSlowed => _isTimeSlowed;
        /// <summary>
        /// Written only by ChangeTimeScale and RestoreTimeScale.
        /// </summary>
        private static bool _isTimeSlowed;
        /// <summary>
        /// Session-only unlock set by the right-shift + T + N combination in RunCheats. Unlike the
        /// profile setting below, it is not saved.
        /// </summary>
        private static bool _canUseCheats;
        /// <summary>
        /// Cheats are on if either the session flag is set or the player profile's "CheatsEnabled"
        /// setting is true. A missing setting counts as false.
        /// </summary>
        public static bool CanUseCheats => _canUseCheats ||
                                           MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState
                                               .GetBoolSetting("CheatsEnabled", false);

        // Footage capture
        //////////

        [SerializeField] private bool footageCaptureOn;

        // Power management
        //////////
        private static bool _allPowersActive;

        // Animals
        //////////
        private static bool _noReqsForAnimals;
        /// <summary>
        /// Instance accessor over the static flag that SetAnimalNoReqs toggles.
        /// </summary>
        public bool NoReqsForAnimals => _noReqsForAnimals;


        // Buildings
        //////////
        public static bool ForceUnlockAllBuildings;

        // Methods ===========================================================================================
        public static bool FootageCaptureEnabled()
        {
            // The bool cast uses Unity's object truthiness, so the serialized flag is read only
            // while a live DebugUtils exists. ShouldHideUi alone is enough to report capture as
            // enabled even with no instance.
            return ((bool)MonoSingleton<DebugUtils>.Instance && MonoSingleton<DebugUtils>.Instance.footageCaptureOn) ||
                   ShouldHideUi;
        }

        /// <summary>
        /// Runs every frame so hotkeys can use wasPressedThisFrame, which is only true on the frame
        /// a key goes down.
        /// </summary>
        private void Update()
        {
            // All hotkey handling, including the cheat unlock, happens inside RunCheats.
            RunCheats();
        }

        // UI
        /////////////////

        private static void ToggleUi()
        {
            // Toggles the whole UI canvas. The branch below then reads the new state rather than
            // the old one.
            MonoSingleton<UiCanvas>.Instance.gameObject.SetActive(!MonoSingleton<UiCanvas>.Instance.gameObject
                .activeSelf);
            // The ending screen's canvas group is faded by alpha only when it is already active in
            // the hierarchy. Its active state is left untouched, matching the comment below.
            if (MonoSingleton<UiCanvas>.Instance.gameObject.activeSelf == false)
            {
                // Turn off ending screen if disabling ui for footage capture
                // Need to set alpha instead of disabling as disabling was causing multiple issues
                if (MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.gameObject.activeInHierarchy)
                {
                    MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.alpha = 0;
                }
            }
            else
            {
                // Restores the ending screen's visibility when the UI comes back.
                if (MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.gameObject.activeInHierarchy)
                {
                    MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.alpha = 1;
                }
            }
        }

        // Time Scale
        ////////////
        public static void SetTimeScale(float val)
        {
            // Public entry point for the hotkeys. A value of exactly 1 restores normal time and
            // clears the slowed flag; anything else sets that scale.
            ChangeTimeScale(val);
        }

        // Climate
        ////////////

        private static void SpawnBirds()
        {
            // Hotkey V with right shift.
            MonoSingleton<AnimalsHandler>.Instance.SpawnOverheadBirds();
        }

        /// <summary>
        /// Writes an arbitrary climate blackboard key. RestoreWeather and MakeIdeal write to the
        /// same blackboard.
        /// </summary>
        private static void SetClimateThreshold(string thresh, bool val)
        {
            MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.SetValue(thresh, val);
        }

        /// <summary>
        /// Walks every cell of the square MapSize by MapSize grid and swaps each polluted tile type
        /// for its clean counterpart. No target type matches any of the checked source types, so at
        /// most one swap happens per tile.
        /// </summary>
        private static void RestoreGreenery()
        {
            // Outer index i and inner index j are passed to GetTile and ChangeTileTo in the same
            // order.
            for (var i = 0; i < GameConstants.MapSize; i++)
            {
                for (var j = 0; j < GameConstants.MapSize; j++)
                {
                    // The tile is read once per cell. The following checks compare against
                    // distinct polluted types, so the order of the checks does not matter.
                    var tileType = MonoSingleton<MapController>.Instance.MapState.GetTile(i, j);
                    if (tileType.type == Model.Type.Wasteland)
                    {
                        // ChangeTileTo takes the expected current type as well as the new one.
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.Wasteland,
                            Model.Type.Greenery);
                    }

                    // DirtyOcean becomes Ocean.
                    if (tileType.type == Model.Type.DirtyOcean)
                    {
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.DirtyOcean,
                            Model.Type.Ocean);
                    }

                    // DryRiverbed becomes River.
                    if (tileType.type == Model.Type.DryRiverbed)
                    {
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.DryRiverbed,
                            Model.Type.River);
                    }

                    // DirtySnow becomes Snow.
                    if (tileType.type == Model.Type.DirtySnow)
                    {
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.DirtySnow,
                            Model.Type.Snow);
                    }

                    // Concrete keeps its kind and gains the CleanWater variant rather than
                    // becoming greenery.
                    if (tileType.type == Model.Type.Concrete)
                    {
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.Concrete,
                            Model.Type.ConcreteCleanWater);
                    }

                    // Rubble likewise becomes its CleanWater variant.
                    if (tileType.type == Model.Type.Rubble)
                    {
                        MonoSingleton<MapController>.Instance.MapState.ChangeTileTo(i, j, Model.Type.Rubble,
                            Model.Type.RubbleCleanWater);
                    }
                }
            }

            // The tiles were changed straight in map state, not through a Command, so the view is
            // resynced once after the whole grid is done.
            MonoSingleton<MapSyncController>.Instance.Reset();
        }

        /// <summary>
        /// Hotkey 2 with right shift. It sets the progression tier directly rather than earning it.
        /// </summary>
        private static void UnlockTier2()
        {
            MonoSingleton<GameController>.Instance.GameState.progressionState.ChangeProgressionTier(2);
        }

        /// <summary>
        /// Hotkey 3 with right shift.
        /// </summary>
        private static void UnlockTier3()
        {
            MonoSingleton<GameController>.Instance.GameState.progressionState.ChangeProgressionTier(3);
        }

        /// <summary>
        /// Always places the satellite at the fixed tile (17, 4), whatever is already there.
        /// </summary>
        private static void SpawnFallenSatellite()
        {
            // The cast assumes BuildingFactory returns a FallenSatellite for this type.
            var satellite = (FallenSatellite)BuildingFactory.CreateBuilding(Model.Type.FallenSatellite, 17, 4);
            MonoSingleton<GameController>.Instance.PlaceBuilding(satellite);
        }

        /// <summary>
        /// Adds 100 seeds to every biome, then presses the uplink's launch button as if the player
        /// had.
        /// </summary>
        private static void FillSeedbank()
        {
            // The amount is added to the profile's seedbank, so it outlives the current mission.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.seedbankState.AddSeedsForAllBiomes(100);
            MonoSingleton<SeedbankSatelliteUplink>.Instance.PressLaunchProbe();
        }

        /// <summary>
        /// Places a final-stage rocket at the fixed tile (30, 30) and then triggers launch through
        /// the progression UI. The rocket must be placed first so the launch finds a rocket.
        /// </summary>
        private static void LaunchRocket()
        {
            var rocket = BuildingFactory.CreateBuilding(Model.Type.RocketStage9, 30, 30);
            MonoSingleton<GameController>.Instance.PlaceBuilding(rocket);
            MonoSingleton<ProgressionInterfaceHandler>.Instance.PressLaunchButton();
        }

        private static void PlayEndingVideo()
        {
            // Plays the ending video directly, skipping the launch sequence.
            MonoSingleton<EndingScreenHandler>.Instance.PlayEndingVideo();
        }


        private static void RestoreWeather()
        {
            // Hotkey R with right shift. MakeIdeal skips this key, so weather is restored only
            // here or by the game itself.
            MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.SetValue("WeatherRestored",
                true);
        }

        // Tutorials
        ////////////

        private static void SkipTutorial()
        {
            // The main tutorial and the climate tutorial are checked on their own, so both end if
            // both are running.
            if (MonoSingleton<TutorialController>.Instance.TutorialInProgress)
                MonoSingleton<TutorialController>.Instance.TriggerEndOfTutorial(true);

            // The climate check reads a static flag on the class rather than the instance.
            if (TutorialControllerClimate.ClimateTutorialInProgress)
                MonoSingleton<TutorialControllerClimate>.Instance.TriggerEndOfTutorial();
        }

        private static void StartClimateTutorial()
        {
            // The tutorial starters below call straight into the tutorial controllers without
            // checking whether another tutorial is running.
            MonoSingleton<TutorialControllerClimate>.Instance.StartClimateTutorial();
        }

        private static void StartAnimalTutorialIntro()
        {
            MonoSingleton<TutorialControllerAnimals>.Instance.StartAnimalTutorialIntro();
        }

        private static void StartAnimalTutorialGoal()
        {
            MonoSingleton<TutorialControllerAnimals>.Instance.StartAnimalTutorialGoal();
        }

        public static void ResetTutorials()
        {
            // Resets in memory, then saves, so the reset survives a restart.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.ResetTutorials();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            Debug.Log("Tutorials have been reset".Green());
        }

        public static void ResetHints()
        {
            // Same reset-then-save order as ResetTutorials.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.ResetHints();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            Debug.Log("Hints have been reset".Green());
        }

        // Climate UI
        ////////////
        public static void ToggleClimateDebug()
        {
            // Hotkey C with right shift. Flipping the field alone does not change the display.
            MonoSingleton<ClimateInterfaceHandler>.Instance.debugClimate =
                !MonoSingleton<ClimateInterfaceHandler>.Instance.debugClimate;
            // Applies the new debug flag to the climate interface.
            MonoSingleton<ClimateInterfaceHandler>.Instance.UpdateDebugState();
        }

        // Progression UI
        /////////////////
        public static void WinLevel()
        {
            // Hotkey E with right shift. It only swaps canvases, fading the progression UI out and
            // the ending screen in, and changes no game state.
            MonoSingleton<ProgressionInterfaceHandler>.Instance.FadeOutCanvas();
            MonoSingleton<EndingScreenHandler>.Instance.FadeInEndingCanvas();
        }

        // Seedbank UI
        /////////////////
        private static void ShowSeedbankUplink()
        {
            // Hotkey U with right shift. It opens the uplink without unlocking anything.
            MonoSingleton<SeedbankSatelliteUplink>.Instance.Show();
        }

        /// <summary>
        /// Overload taking a Mission enum name. Enum.Parse is case-sensitive and throws on an
        /// unknown name, so nothing is unlocked or shown then.
        /// </summary>
        private static void ShowSeedbankUplink(string mission)
        {
            // The mission view is unlocked before Show so the panel opens with it available.
            MonoSingleton<SeedbankSatelliteUplink>.Instance
                .UnlockMissionView((Mission)Enum.Parse(typeof(Mission), mission));
            // Showing comes second so the newly unlocked mission is already present.
            MonoSingleton<SeedbankSatelliteUplink>.Instance.Show();
        }

        private static void EnablePhotographySystem()
        {
            // Hotkey O with right shift. It toggles the photography camera rather than only
            // turning it on, and it needs a PhotographySystem in the scene.
            FindObjectOfType<PhotographySystem>().ToggleCameraEnabled();
        }

        // Build mode
        //////////

        public static void ChangeMoney(int delta)
        {
            // A command with no tile deltas that only carries a currency change. A delta of -1000
            // (hotkey N) takes money away, and 1000 (hotkey M) adds it.
            var command = new Command(new List<Delta>()) { currencyDelta = delta };
            // Running it through GameController applies it along the same path as gameplay
            // commands.
            MonoSingleton<GameController>.Instance.ExecuteCommand(command);
        }

        /// <summary>
        /// Hotkey B with right shift. It imitates the aftermath of the earthquake by breaking
        /// stores and setting the earthquake flag, and it swaps the climate parameter shown from
        /// geological stability to radioactivity.
        /// </summary>
        private static void BreakRadiationStores()
        {
            // BreakRadiationStore is called three times in a row.
            MonoSingleton<EarthquakeHandler>.Instance.BreakRadiationStore();
            MonoSingleton<EarthquakeHandler>.Instance.BreakRadiationStore();
            MonoSingleton<EarthquakeHandler>.Instance.BreakRadiationStore();
            MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake = true;
            // Radioactivity is flagged as spawned two seconds later rather than at once, leaving a
            // gap between the earthquake flag and the radioactivity flag.
            Framework.CoroutineUtils.AfterSecondsRoutine(2, (Action)(() =>
            {
                MonoSingleton<GameController>.Instance.GameState.climateState.hasRadioactivitySpawned = true;
            }));
            MonoSingleton<ClimateInterfaceHandler>.Instance.HideClimateParameter(ClimateParameter.GeologicalStability);
            MonoSingleton<ClimateInterfaceHandler>.Instance.ShowClimateParameter(ClimateParameter.Radioactivity);
        }

        /// <summary>
        /// Sets a static flag that is read outside this class. Nothing here clears it, so it lasts
        /// until the domain reloads.
        /// </summary>
        public static void UnlockAllBuildings()
        {
            ForceUnlockAllBuildings = true;
        }

        /// <summary>
        /// Unlocks one building type in the profile's meta progress.
        /// </summary>
        private static void UnlockBuilding(string name)
        {
            // Enum.Parse is case-sensitive and throws on an unknown name, unlike the TryParse used
            // for animals below.
            var parsedType = (Model.Type)Enum.Parse(typeof(Model.Type), name);
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                .UnlockBuilding(parsedType);
        }

        // Earthquakes
        //////////
        private static void PlayEarthquakeSequence()
        {
            MonoSingleton<EarthquakeHandler>.Instance.StartEarthquakeSequence();
        }

        // Tsunami
        //////////
        private static void PlayRisingLakeSequence()
        {
            MonoSingleton<RisingLakeHandler>.Instance.DebugStartRisingLakeSequence();
        }

        // Cataclysms
        //////////
        public static void RecycleAll()
        {
            // Recycles every building whose type must be removed before liftoff. Each building is
            // recycled as its own command.
            foreach (var building in MonoSingleton<MapController>.Instance.Buildings)
            {
                // Other buildings are skipped.
                if (!(building.type.MustBeRemovedBeforeLiftoff())) continue;

                // Gathers recycling deltas in a circle of radius 1 around the building's root
                // tile. The out value is discarded.
                var command = new Command(RecyclingHelper.GetRecyclingDeltasInCircle(1, building.GetRootTile.UnderlyingTile, out _));
                // FinishRecycling is applied to the command before it is executed.
                RecyclingHelper.FinishRecycling(command);
                MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Clears radiation in two steps: broken depots first, then every irradiated tile.
        /// </summary>
        public static void RemoveAllRadiation()
        {
            // Remove radioactivity depot
            foreach (var building in MonoSingleton<MapController>.Instance.Buildings)
                if (building.type == Model.Type.RadioactiveDepotBroken)
                {
                    // A Heliocage is placed at each broken depot's coordinates rather than
                    // removing the depot outright.
                    var heliocage = BuildingFactory.CreateBuilding(Model.Type.Heliocage, building.X, building.Z);
                    MonoSingleton<GameController>.Instance.PlaceBuilding(heliocage);
                }

            // Remove radioactivity tiles
            var deltaList = new List<Delta>();
            // Walks the whole map state, not only the visible gameplay tiles.
            foreach (var tile in MonoSingleton<MapController>.Instance.MapState.map)
            {
                // Each delta keeps the tile's type and sets radioactivity to 0. Tiles already at 0
                // add no delta.
                if (tile.radioactivity > 0)
                    deltaList.Add(new Delta(tile, tile.type, radioactivityDelta: 0));
            }

            // All tile changes go into one command. If no tile was irradiated the list is empty
            // and the command still runs.
            var command = new Command(deltaList);
            MonoSingleton<GameController>.Instance.ExecuteCommand(command);
        }

        // Animals
        //////////
        private static void DiscoverAnimal(string animalTypeString)
        {
            // Case-insensitive parse. For example, "deer" and "Deer" both succeed, and an unknown
            // name only logs an error.
            var success = Enum.TryParse<AnimalType>(animalTypeString, true, out var animalType);
            if (success)
            {
                Debug.Log($"Unlocking {animalTypeString}");
                // The discovery is stored in the profile's meta progress.
                MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                    .DiscoverAnimal(animalType);
            }
            else
            {
                Debug.LogError($"No animal type: {animalTypeString}");
            }
        }

        private static void SpawnAnimal(string animalTypeString)
        {
            // Same case-insensitive parse as DiscoverAnimal.
            var success = Enum.TryParse<AnimalType>(animalTypeString, true, out var animalType);
            if (success)
            {
                Debug.Log($"Spawning {animalType}...");
                // Forces a group to spawn through the animal controller's debug path.
                MonoSingleton<AnimalController>.Instance.DebugForceSpawnGroup(animalType);
            }
            else
            {
                Debug.LogError($"No animal type: {animalTypeString}");
            }
        }

        /// <summary>
        /// Asks each current animal group to report its own state. With no groups, nothing is
        /// logged.
        /// </summary>
        private static void DebugAnimalStateInfo()
        {
            var animalState = MonoSingleton<AnimalController>.Instance.AnimalState;
            foreach (var group in animalState.GetGroups())
                group.DebugStateInfo();
        }

        /// <summary>
        /// Despite the name, the centre is the selected tile rather than the mouse position. With
        /// no selection nothing happens and nothing is logged.
        /// </summary>
        private static void CreateTypeAtCursor(string typeName)
        {
            // Case-insensitive parse of a tile type name.
            var success = Enum.TryParse<Model.Type>(typeName, true, out var typeType);
            if (success)
            {
                var selectedTile = MonoSingleton<SelectionHandler>.Instance.SelectedTile;
                if (selectedTile)
                {
                    // Filled circle of radius 2 around the selected tile, given as map
                    // coordinates.
                    var tiles = CartesianUtils.GetFilledCircle(2, new Vector2Int(selectedTile.X, selectedTile.Z));
                    var deltaList = new List<Delta>();
                    foreach (var tile in tiles)
                    {
                        // Coordinates off the map give no gameplay tile and are skipped, so
                        // circles near the edge are simply clipped.
                        var t = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.y);
                        if (t)
                            deltaList.Add(new Delta(t.UnderlyingTile, typeType));
                    }

                    // One command for the whole circle, followed by a full resync of all tiles.
                    var command = new Command(deltaList);
                    MonoSingleton<GameController>.Instance.ExecuteCommand(command);
                    MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
                }
            }
            else
            {
                // A bad name is reported with Log, not LogError.
                Debug.Log($"{typeName} is invalid");
            }
        }

        /// <summary>
        /// Hotkey P with right shift. The static flag tracks whether the nine debug power buttons
        /// are currently added, so each press alternates between adding and removing the same list.
        /// </summary>
        private static void ToggleDebugPowers()
        {
            // Any change to the list of powers has to be made in both branches so the buttons
            // still pair up.
            if (!_allPowersActive)
            {
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.AnimalLureOld);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.RemoveAnimals);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateWasteland);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateAsh);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateForest);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateFynbos);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateWetland);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.CreateBeach);
                MonoSingleton<UIHandler>.Instance.AddPowerButton(Power.RaiseLand);
                _allPowersActive = true;
            }
            else
            {
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.AnimalLureOld);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.RemoveAnimals);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateWasteland);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateAsh);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateForest);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateFynbos);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateWetland);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.CreateBeach);
                MonoSingleton<UIHandler>.Instance.RemovePowerButton(Power.RaiseLand);
                _allPowersActive = false;
            }
        }

        // Footage capture
        //////////////////

        public void ToggleCaptureMode()
        {
            // Hotkey F12. FootageCaptureEnabled reads this flag.
            footageCaptureOn = !footageCaptureOn;
            // The tile highlight is hidden while capturing and shown again when capture is turned
            // off.
            MonoSingleton<SelectionHandler>.Instance.TileHighlight.SetActive(!footageCaptureOn);
        }

        public void TriggerEarlyRecyclingMode()
        {
            // Switches GameController into early recycling interaction mode.
            MonoSingleton<GameController>.Instance.ChangeInteractionMode<EarlyRecyclingInteractionMode>();
        }

        public static void SetAnimalNoReqs()
        {
            // NoReqsForAnimals exposes this flag. Each call flips it, and the new value is logged.
            _noReqsForAnimals = !_noReqsForAnimals;
            Debug.Log($"Ignore animal spawn requirements: {_noReqsForAnimals}");
        }

        /// <summary>
        /// Works only when the main menu handler exists, so it cannot wipe the profile in use
        /// during a mission.
        /// </summary>
        public static void ResetCurrentProfile()
        {
            if (!MonoSingleton<MainMenuHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the main menu");
                return;
            }

            // The name must be read before the current profile is set to null.
            var currentProfile = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.profileName;
            // The order is delete files, clear current, create a fresh profile under the same
            // name, then refresh the menu buttons to show the empty profile.
            MonoSingleton<CampaignStateManager>.Instance.DeletePlayerProfileFiles(currentProfile);
            MonoSingleton<CampaignStateManager>.Instance.SetCurrentProfileToNull();
            MonoSingleton<CampaignStateManager>.Instance.CreateAndAssignNewProfile(currentProfile);
            MonoSingleton<MainMenuHandler>.Instance.RefreshButtons();
            Debug.Log($"Profile {currentProfile} has been reset".Green());
        }
        public static void PlayEndgameSequence()
        {
            // Each world map command below is guarded the same way and logs an error instead of
            // acting outside the world map.
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            MonoSingleton<WorldMapSceneHandler>.Instance.PlayEndGameSequence();
        }

        public static void ResetWorldMap()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            // Each world map command changes meta progress, saves the profile, then calls
            // DebugUpdateAll so the map redraws from the saved state.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DebugResetAll();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log("World map reset".Green());
        }

        public static void UnlockAllMissions()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DebugUnlockAllMissions();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log("All missions unlocked".Green());
        }

        public static void AutoUnlockMissions()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            // Unlocks only missions whose requirements are already met, unlike UnlockAllMissions.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                .UnlockAllMissionsWithSatisfiedRequirements();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log("Auto unlocked missions".Green());
        }

        public static void CompleteAllMissions()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            // Missions are unlocked first, then set to 100 percent.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DebugUnlockAllMissions();
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.Debug100PercentMissions();
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log("All missions completed".Green());
        }

        public static void UnlockSelectedMission()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            // The mission commands below act on the mission selected on the world map and stop
            // with an error if none is selected.
            if (MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission == null)
            {
                Debug.LogError("Must have a mission selected");
                return;
            }

            var mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.Mission;
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.UnlockMission(mission);
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log($"Unlocked mission {mission}".Green());
        }

        public static void LockSelectedMission()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            if (MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission == null)
            {
                Debug.LogError("Must have a mission selected");
                return;
            }

            var mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.Mission;
            // Progress is reset and the mission is then removed from the unlocked set, leaving it
            // as if never reached.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DebugResetMissionProgress(mission);
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.unlockedMissions.Remove(mission);
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log($"Locked mission {mission}".Green());
        }

        public static void CompleteSelectedMission()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            if (MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission == null)
            {
                Debug.LogError("Must have a mission selected");
                return;
            }

            var mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.Mission;
            // Completes the mission through the normal completion call rather than a debug setter.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.OnCompleteMission(mission);
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log($"Completed mission {mission}".Green());
        }

        public static void IncompleteSelectedMission()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            if (MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission == null)
            {
                Debug.LogError("Must have a mission selected");
                return;
            }

            var mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.Mission;
            // Resets progress but leaves the mission unlocked, unlike LockSelectedMission.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DebugResetMissionProgress(mission);
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log($"Incompleted mission {mission}".Green());
        }

        public static void CompleteSelectedMission100()
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            if (MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission == null)
            {
                Debug.LogError("Must have a mission selected");
                return;
            }

            var mission = MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.Mission;
            // Sets the selected mission to full completion.
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.Debug100PercentMission(mission);
            MonoSingleton<CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugUpdateAll();
            Debug.Log($"Completed mission 100% {mission}".Green());
        }

        public static void MakeIdeal()
        {
            // Marks every land vegetation tile as ideal and refreshes its visuals so the change
            // shows at once.
            foreach (var gameplayTile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
            {
                if (gameplayTile.type.IsLandVegetation())
                {
                    gameplayTile.UnderlyingTile.isIdeal = true;
                    gameplayTile.UpdateVisuals(gameplayTile.type);
                }
            }

            // Reads the current mission's climate conditions from MissionConfig, keyed by the
            // campaign state's mission key, and keeps the keyWhenTrue of each condition shown on
            // the interface.
            var listOfProgressKeys = ScriptableObjectSingleton<MissionConfig>.Instance
                .GetDataForKey(MonoSingleton<CampaignStateManager>.Instance.GameState.missionKey).climateData.climateConditions
                .Where(condition => condition.showOnInterface)
                .Select(climateCondition => climateCondition.keyWhenTrue).ToList();
            // Sets each of those keys to true except three excluded keys. For example, shown keys
            // A, WeatherRestored and B give A = true and B = true.
            foreach (var key in listOfProgressKeys)
                if (!key.Equals("WeatherRestored") && !key.Equals("SnowMelts") &&
                    !key.Equals("SpawnOverheadBirds"))
                    MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.SetValue(key, true);
            Debug.Log("Made ideal".Green());
        }

        public static void ToggleClouds(bool on)
        {
            // Cloud strength is either 1 or 0, never in between.
            MonoSingleton<ShaderHelper>.Instance.SetCloudStrength(on ? 1 : 0);
        }

        public static void TurnMissionGreen(string missionType)
        {
            if (!MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                Debug.LogError("This command can only be called from the world map");
                return;
            }

            // Enum.Parse throws on an unknown name before the world map is touched.
            var mission = (Mission)Enum.Parse(typeof(Mission), missionType);
            MonoSingleton<WorldMapSceneHandler>.Instance.DebugTurnMissionGreen(mission);
        }

        public void UnlockHandbookPages()
        {
            MonoSingleton<HandbookHandler>.Instance.UnlockAllPages();
        }

        public void OpenLogFolder()
        {
            // Hands the persistent data folder path to the operating system through Process.Start.
            Process.Start(Application.persistentDataPath);
        }

        public static void EnableLods()
        {
            // Covers only LOD groups found when the call is made. Objects spawned later keep their
            // own setting.
            var lodGroups = FindObjectsOfType<LODGroup>();
            // ForceLOD(-1) returns each group to automatic level selection.
            foreach (var lodGroup in lodGroups) lodGroup.ForceLOD(-1);
        }

        public static void DisableLods()
        {
            var lodGroups = FindObjectsOfType<LODGroup>();
            // ForceLOD(0) pins each group to its most detailed level.
            foreach (var lodGroup in lodGroups) lodGroup.ForceLOD(0);
        }

        /// <summary>
        /// Polls the keyboard each frame. Until cheats are unlocked it only watches for the unlock
        /// combination. After that, right shift gates most shortcuts, while F10 to F12 and the
        /// console key need no modifier.
        /// </summary>
        private void RunCheats()
        {
            // Right shift is the only modifier. It is read once and reused for the unlock check
            // and the shortcut block.
            var isModifierPressed = Keyboard.current.rightShiftKey.isPressed;
            
            // While locked, nothing below runs, including F10 to F12.
            if (!CanUseCheats)
            {
                // The unlock uses isPressed, so right shift, T and N only need to be held
                // together. They need not go down on the same frame.
                if (isModifierPressed && Keyboard.current.tKey.isPressed && Keyboard.current.nKey.isPressed)
                {
                    _canUseCheats = true;
                    Debug.Log("Cheats enabled");
                }
                // Returning on the unlock frame keeps the held T and N from also firing their
                // shift shortcuts that frame.
                return;
            }

            // The backquote key toggles Quantum Console if it exists, without needing right shift.
            if (Keyboard.current.backquoteKey.wasPressedThisFrame)
            {
                if (QuantumConsole.Instance)
                {
                    if (QuantumConsole.Instance.IsActive)
                        QuantumConsole.Instance.Deactivate();
                    else QuantumConsole.Instance.Activate(true);
                }
            }

            // Each shortcut below fires only on the frame its key goes down while right shift is
            // held.
            if (isModifierPressed)
            {
                // These checks are independent, so several shortcuts pressed on the same frame all
                // run.
                if (Keyboard.current.vKey.wasPressedThisFrame)
                    SpawnBirds();

                if (Keyboard.current.gKey.wasPressedThisFrame)
                    RestoreGreenery();
                
                if (Keyboard.current.digit2Key.wasPressedThisFrame)
                    UnlockTier2();

                if (Keyboard.current.digit3Key.wasPressedThisFrame)
                    UnlockTier3();

                // The time scale keys form an else-if chain, so only one applies per frame and F1
                // wins. For example, F1 gives 0.1 and F3 gives exactly 1, which restores normal
                // time.
                if (Keyboard.current.f1Key.wasPressedThisFrame)
                    SetTimeScale(0.1f);
                else if (Keyboard.current.f2Key.wasPressedThisFrame)
                    SetTimeScale(0.5f);
                else if (Keyboard.current.f3Key.wasPressedThisFrame)
                    SetTimeScale(1);
                else if (Keyboard.current.f4Key.wasPressedThisFrame)
                    SetTimeScale(2);
                else if (Keyboard.current.f5Key.wasPressedThisFrame)
                    SetTimeScale(3);

                if (Keyboard.current.rKey.wasPressedThisFrame)
                    RestoreWeather();

                if (Keyboard.current.cKey.wasPressedThisFrame)
                    ToggleClimateDebug();

                if (Keyboard.current.eKey.wasPressedThisFrame)
                    WinLevel();

                if (Keyboard.current.uKey.wasPressedThisFrame) 
                    ShowSeedbankUplink();

                if (Keyboard.current.oKey.wasPressedThisFrame)
                {
                    EnablePhotographySystem();
                }

                // M adds 1000 and N removes 1000.
                if (Keyboard.current.mKey.wasPressedThisFrame)
                    ChangeMoney(1000);

                if (Keyboard.current.nKey.wasPressedThisFrame)
                    ChangeMoney(-1000);

                if (Keyboard.current.bKey.wasPressedThisFrame)
                    BreakRadiationStores();
            
                if (Keyboard.current.pKey.wasPressedThisFrame)
                    ToggleDebugPowers();

                // T ends the intro cutscene only if the profile has not yet seen the starting
                // handbook.
                if (Keyboard.current.tKey.wasPressedThisFrame)
                {
                    if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasSeenStartingHandbook)
                        MonoSingleton<CutsceneHandler>.Instance.EndOfIntroCutscene();
                }

                // Burn tile
                
                var action = MonoSingleton<ControlsHandler>.Instance.inputActions.UI;
                // Shift + left click: a raycast up to 1000 units on the gameplay layer finds the
                // clicked tile.
                if (action.LeftButton.WasPressedThisFrame())
                {
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(MonoSingleton<ControlsHandler>.Instance.GetMousePosition()),
                        out var hit, 1000, LayerMasks.Gameplay))
                        if (hit.transform.GetComponentInParent<GameplayTile>())
                        { 
                            var tile = hit.transform.GetComponentInParent<GameplayTile>();
                            // A fissure gains a lava source building, a burnable tile is set on
                            // fire, and concrete drops one height step. Any other tile is left
                            // alone.
                            if (tile.type == Model.Type.Fissure)
                            {
                                var command = new Command(BuildingFactory.CreateBuilding(Model.Type.LavaSource, tile.X, tile.Z));
                                MonoSingleton<GameController>.Instance.ExecuteCommand(command);
                            }
                            else if (tile.type.CanBurn())
                                TileRules.ChangeTileToFire(tile);
                            else if (tile.type == Model.Type.Concrete)
                            {
                                // The delta keeps the tile as Concrete with height one lower.
                                // Example: height 3 becomes 2.
                                var delta = new Delta(tile.UnderlyingTile, Model.Type.Concrete, newHeight: tile.height - 1);
                                var command = new Command(new List<Delta>() { delta });
                                MonoSingleton<GameController>.Instance.ExecuteCommand(command);
                                // The concrete height is lowered separately after the command, and
                                // then only this tile is resynced.
                                tile.UnderlyingTile.concreteHeight--;
                                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.X, tile.Z));
                            }
                            
                        }
                }
                
                // Spawn animals
                action = MonoSingleton<ControlsHandler>.Instance.inputActions.UI;
                // Shift + right click: unlike the left click, this raycast has no distance or
                // layer limit. It spawns a deer herd on whatever gameplay tile was hit.
                if (action.RightButton.WasPressedThisFrame())
                {
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(MonoSingleton<ControlsHandler>.Instance.GetMousePosition()),
                        out var hit))
                        if (hit.transform.GetComponentInParent<GameplayTile>())
                        {
                            GameplayTile tile = hit.transform.GetComponentInParent<GameplayTile>();
                            ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(AnimalType.Deer, tile);
                        }
                }
            }

            // No modifiers

            if (Keyboard.current.f10Key.wasPressedThisFrame) MonoSingleton<GameController>.Instance.GameState.Serialize();

            // F11 toggles the UI canvas.
            if (Keyboard.current.f11Key.wasPressedThisFrame) ToggleUi();

            // F12 toggles footage capture mode.
            if (Keyboard.current.f12Key.wasPressedThisFrame) ToggleCaptureMode();
        }

        /// <summary>
        /// Exactly 1 counts as a restore. Example: 0.5 sets the scale and the slowed flag, 1 clears
        /// both, and 2 sets the flag too.
        /// </summary>
        public static void ChangeTimeScale(float scale)
        {
            if (scale == 1f)
            {
                RestoreTimeScale();
            }
            else
            {
                Time.timeScale = scale;
                _isTimeSlowed = true;
            }
        }

        /// <summary>
        /// Returns the engine time scale to 1 and clears the slowed flag together, so IsTimeSlowed
        /// matches the scale.
        /// </summary>
        public static void RestoreTimeScale()
        {
            Time.timeScale = 1f;
            _isTimeSlowed = false;
        }
    }
}
