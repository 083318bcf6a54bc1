/*
 * Runs one mission scene as a scene-wide singleton. Awake reads the campaign game state and picks
 * a starting interaction mode. Start fills part of the loading bar over several frames, and
 * LateStart recalculates tile distances, applies the difficulty's starting currency and autosaves.
 * Each frame, Update advances the game state, logs and saves when the progression tier changes,
 * and syncs progression about once a second while the map is stable. Building placement goes
 * through ExecuteCommand, which snapshots state for a single-step undo on player commands, clamps
 * costs in zen mode and autosaves; interaction modes are swapped through overloads that keep one
 * previous mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller.Map;
using Framework;
using Global;
using Lib;
using Lib.Debug;
using Lib.InteractionModes;
using Lib.Recyclers;
using Menus;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.State;
using Data;
using View;
using View.Audio;
using View.Buildings;
using View.Buildings.Tier3;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Climate;
using External;
using Data.TutorialVideoRecoding;
using SoundManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Type = Model.Type;


namespace Controller {

    public class GameController : MonoSingleton<GameController>, MonoBehaviourMethodExtensions.ILateStart {

        /// <summary>
        /// Static, so the value is shared across scenes. It is checked to pick the starting mode,
        /// to skip the time-scale reset in Update and to suppress climate impact displays during
        /// tutorial video recording.
        /// </summary>
        public static LoadMode LoadMode = LoadMode.LoadCampaignState;
        [SerializeField] private bool overrideLoadMode;
        [SerializeField] private LoadMode overridenLoadMode;
        [SerializeField] private Mission overridenMissionKey;
        [SerializeField, Tooltip("To use editor saves:\n1. Set the override load mode to LoadEditorSave.\n2. Assign the editor save field to your save file.\n\nTo create a save file press the Dump current state to file button.")]
        private UnityEngine.Object editorSave;
        
        [SerializeField] public bool dontOpenHandbookByDefault;
        [SerializeField] private TutorialVideoRecorder tutorialVideoRecorder;
        /// <summary>
        /// Separate from LoadMode: autosaves are gated on whether the recorder object is active,
        /// not on the load mode.
        /// </summary>
        public bool InTutorialRecordingMode => tutorialVideoRecorder.gameObject.activeSelf;

        public event BuildingEvent ONPlaceBuilding;
        public delegate void BuildingEvent(Building building);

        public GameState GameState => CampaignStateManager.Instance.GameState;
        public Region Region => GameState.MissionData.Region;
        public Mission Mission => GameState.missionKey;

        /// <summary>
        /// Snapshot taken just before the latest player command; UndoPreviousMove restores it and
        /// clears it, so only one step can be undone.
        /// </summary>
        private GameState _previousState;

        /// <summary>
        /// Cleared by every ExecuteCommand, so the next RecalculateDistances call rescans the map.
        /// </summary>
        private bool _hasRecalculatedDistances;
        public float playTime;

        /// <summary>
        /// Also requires the map sync to be stable, so defeat is not reported while tiles are still
        /// being synced.
        /// </summary>
        public bool IsDefeated => AreWeDefeated() && MapSyncController.Instance.IsStable;

        /// <summary>
        /// Returns null outside play mode, where GameState is not read.
        /// </summary>
        public List<Type> SpecialBuildingsPlaced => 
            !Application.isPlaying ? null : GameState.specialBuildingsPlaced;

        public bool HasResearchCenterBeenPlaced =>
            Application.isPlaying && GameState.hasResearchCenterBeenPlaced;

        public WaterRecycler waterRecycler;
        public AirRecycler airRecycler;
        public ViewAirshipBuilding viewAirshipBuilding;

        private InteractionMode _currentInteractionMode;
        private InteractionMode _previousInteractionMode;

        public InteractionMode CurrentInteractionMode => _currentInteractionMode;

        public InteractionMode PreviousInteractionMode => _previousInteractionMode;
        public SceneReference introCinematic;

        public override void Awake() {
            base.Awake();
            
            var _ = LoadMode;

            // Seeds the tier from the loaded state; without this, the field's initial 1 would
            // differ from a save at tier 3, and the first Update would log a tier completion and
            // write a save.
            _currentTier = GameState.progressionState.ProgressionTier;
            Atlas.Instance.GetAtlasForProfile(GameState.MissionData.Region);

            // Time.timeScale is static in Unity and persists across scene loads, so a scale left
            // by a pause or slowdown is reset here.
            Time.timeScale = 1;
            
            GetStartingInteractionMode();

            // The seedbank reset is wrapped so that a failure is only logged and the rest of Awake
            // still runs.
            try {
                if (GameState.missionKey == Mission.CoastalCity &&
                    GameState.progressionState.ProgressionTier == 1) {
                    CampaignStateManager.Instance.PlayerProfileState.seedbankState.Reset();
                }
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }

        private bool _firstFrameInitialized = false;

        /// <summary>
        /// Each yield lets a frame render, so the loading bar visibly advances; Start adds 0.25 in
        /// total, and LateStart adds another 0.1.
        /// </summary>
        private IEnumerator Start() {
            yield return null;

            TileRules.InitTypeRules();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);
            yield return null;

            GlobalCanvas.Instance.AddLoadingBarProgress(0.1f);
            yield return null;
            
            GlobalCanvas.Instance.AddLoadingBarProgress(0.1f);
            yield return null;

            // In the editor, the cursor state is left as it is.
            if (!Application.isEditor) {
                Cursor.visible = true;
                CameraController.SetDefaultCursorLockState();
            }

            Analytics.LogStartMap();
            playTime = 0;

            MusicController.Instance.InitMusicForLevel();
            yield return null;
        }

        /// <summary>
        /// Distances are computed before the autosave, and the difficulty is applied so that
        /// starting currency is set only when no command has run yet.
        /// </summary>
        public void LateStart() {
            RecalculateDistances();

            UpdateWithDifficultySetting();

            if (!InTutorialRecordingMode) {
                CampaignStateManager.Instance.AutosaveCurrentGameState();
            }

            GlobalCanvas.Instance.AddLoadingBarProgress(0.1f);
        }

        public void LoadFromPNGBuildings() {
            
        }

        /// <summary>
        /// Decision order: recording mode gives the default mode. On TemperateRiver tier 1 with no
        /// difficulty chosen, the intro cinematic plays in cutscene mode if the starting handbook
        /// hasn't been seen, otherwise difficulty select opens. If the tutorial is unplayed and
        /// enabled, the tutorial starts; otherwise the default mode is used. The UI is not
        /// refreshed here because Update refreshes it on the first frame.
        /// </summary>
        private void GetStartingInteractionMode() {
            if (LoadMode == LoadMode.TutorialVideoRecording) {
                ChangeInteractionMode<DefaultInteractionMode>(false);
                return;
            }
            if (GameState.missionKey == Mission.TemperateRiver && GameState.progressionState.ProgressionTier == 1) {

                    if (!CampaignStateManager.Instance.PlayerProfileState.difficultyState.hasSelectedDifficulty) {

                        if (!CampaignStateManager.Instance.PlayerProfileState.hasSeenStartingHandbook) {
                            introCinematic.Load(LoadSceneMode.Additive);
                            ChangeInteractionMode<CutsceneInteractionMode>(false);
                            return;
                        }
                        ChangeInteractionMode<DifficultySelectInteractionMode>(false);

                        return;
                    }
                        
                        
                    if (!CampaignStateManager.Instance.PlayerProfileState.hasPlayedTutorial &&
                        CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials) {
                        ChangeInteractionMode<TutorialInteractionMode>(false);
                        TutorialController.Instance.StartTutorial();
                        return;
                    }
                
            }
            ChangeInteractionMode<DefaultInteractionMode>(false);
        }

        private void Update() {
            // One-time work deferred to the first frame, after Start and LateStart have had a
            // chance to run.
            if (!_firstFrameInitialized) {
                _firstFrameInitialized = true;
                RefreshUI();

                if (StringsController.TryGetInstance(out var stringsController)) {
                    stringsController.ForceUnloadFonts();
                }
                
                var _ = ClimateAccordion.Instance;
            }
            playTime += Time.deltaTime;
            GameState.Update(Time.deltaTime);

            // Logs the completed tier with its old number before updating it, then saves under the
            // new tier, e.g. going from 1 to 2 writes "start_of_2.save".
            if (_currentTier != GameState.progressionState.ProgressionTier) {
                Analytics.LogCompleteTier(_currentTier, GameState.currency, playTime);
                _currentTier = GameState.progressionState.ProgressionTier;

                CampaignStateManager.Instance
                    .SaveCurrentGameState($"start_of_{_currentTier}.save");
            }

            // Forces full speed every frame while the pause menu is hidden. An active debug
            // slowdown returns early, which also skips the progression sync below for that frame.
            if (PauseMenu.Instance && 
                !PauseMenu.Instance.IsShown &&
               LoadMode != LoadMode.TutorialVideoRecording) {
                if (Lib.Debug.DebugUtils.Instance && Lib.Debug.DebugUtils.Instance.IsTimeSlowed)
                    return;
                
                Time.timeScale = 1;
            }

            // The timer only counts down while the map is stable, so syncing pauses during
            // instability and resumes where it stopped; at 60 fps a sync happens about every 60
            // frames.
            if (MapSyncController.Instance.IsStable) {
                _progressionSyncTimer -= Time.deltaTime;
                if (_progressionSyncTimer <= 0.0f) {
                    _progressionSyncTimer = 1.0f;
                    SyncProgression();
                }

            }
        }

        public void SyncProgression() {
            GameState.SyncProgress();
        }

        private float _progressionSyncTimer = 1.0f;

        /// <summary>
        /// Always executes as a player command, so a state snapshot and an autosave happen. The
        /// model is updated before any view is touched, and an existing view at the same
        /// coordinates is removed only for buildings that go into the buildings array.
        /// </summary>
        public void PlaceSelectedBuilding(ViewBuilding viewBuilding, bool isLoadingFromSave, bool playPlacementEffects) {
            
            var command = new Command(viewBuilding.UnderlyingBuilding, true); 
            ExecuteCommand(command);

            if (viewBuilding.UnderlyingBuilding.BuildingData.addToBuildingsArray) {
                MapController.Instance.RemoveExistingViewBuildingAtBuildingCoords(viewBuilding.UnderlyingBuilding);
            }
            
            MapController.Instance.ActivateBuilding(viewBuilding, isLoadingFromSave, playPlacementEffects, viewBuilding.UnderlyingBuilding.BuildingData.addToBuildingsArray);
            MapController.Instance.ClearTileRestrictions();
            ONPlaceBuilding?.Invoke(viewBuilding.UnderlyingBuilding);

            AudioHolder.Instance.PlayBuildingPlacementSounds(viewBuilding.UnderlyingBuilding.Type, viewBuilding);
            HintHandler.Instance.UpdateBuildingPlacementCount(viewBuilding.UnderlyingBuilding.Type);
            HintHandler.Instance.TryShowHintMessage(viewBuilding.UnderlyingBuilding.Type);

            AchievementsHandler.Instance.EvaluatePlaceBuildingCondition(viewBuilding);
        }

        /// <summary>
        /// -1 is the "no modifier" value, so a modifier of exactly -1 can't be applied; a modifier
        /// of 5 adds 5 to the command's currency delta. Placement sounds play only for player
        /// commands.
        /// </summary>
        public void PlaceBuilding(Building building, bool isLoadingFromSave = false, bool playPlacementEffects = true, bool isPlayerCommand = false, int currencyDeltaModifier = -1) {
            Command command = new Command(building, isPlayerCommand);
            if (currencyDeltaModifier != -1) {
                command.currencyDelta += currencyDeltaModifier;
            }
            ExecuteCommand(command);
            
            var viewBuilding = MapController.Instance.InstantiateBuilding(building, isLoadingFromSave, playPlacementEffects);

            if (isPlayerCommand) {
                AudioHolder.Instance.PlayBuildingPlacementSounds(building.Type, viewBuilding);
            }

            AchievementsHandler.Instance.EvaluatePlaceBuildingCondition(building);
        }

        public void ExecuteCommand(Command c) {
            // The snapshot is taken before execution, so undo returns to the state the player saw
            // before this command.
            if (c.isPlayerCommand) {
                _previousState = GameState.GetCopyOfState();
            }

            // Zen mode removes costs but keeps gains: a delta of -50 becomes 0, while +30 stays
            // 30.
            if (CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode) {
                c.currencyDelta = Mathf.Max(0, c.currencyDelta);
            }
            
            GameState.ExecuteCommand(c);
            
            _hasRecalculatedDistances = false;
            if (c.HasClimateImpact && LoadMode != LoadMode.TutorialVideoRecording &&
                ClimateInterfaceHandler.Instance) {
                ClimateInterfaceHandler.Instance.DisplayClimateImpact(c);
            }

            if (c.isPlayerCommand) {
                if (!InTutorialRecordingMode) {
                    CampaignStateManager.Instance.AutosaveCurrentGameState();
                }
            }
            
            // Any currency gain resets the struggling check, whether or not it came from the
            // player.
            if (c.currencyDelta > 0) {
                ProgressionInterfaceHandler.Instance.ResetStrugglingCheck();
            }
 
        }
        
        /// <summary>
        /// Tiles are force-synced both before and after the state is swapped. A copy of the
        /// snapshot is installed and the snapshot is then cleared, so a second undo has nothing to
        /// restore.
        /// </summary>
        public void UndoPreviousMove() {
            AudioHolder.Instance.undoSound.Play();
            
            MapSyncController.Instance.ForceSyncAllTiles();
            CampaignStateManager.Instance.GameState = _previousState.GetCopyOfState();
            _previousState = null;
            MapSyncController.Instance.ForceSyncAllTiles();
            CameraController.Instance.PlayGlitchEffects();
            
            SelectionHandler.Instance.DeselectAll();
            CampaignStateManager.Instance.AutosaveCurrentGameState();
        }

        /// <summary>
        /// Scans every tile of the size-by-size map, but only river, salty, or height-edge tiles
        /// update distances around themselves. The flag makes repeated calls free until the next
        /// command clears it.
        /// </summary>
        public void RecalculateDistances() {
            if (!_hasRecalculatedDistances) {
                _hasRecalculatedDistances = true;
                MapState map = GameState.mapState;

                for (int x = 0; x < map.size; x++) {
                    for (int z = 0; z < map.size; z++) {
                        Tile tile = map.GetTile(x, z);
                        if (tile.type.ContainsRiver() || tile.type.IsSalty() || tile.HasNeighbourOfDifferentHeight()) {
                            tile.distanceHelper.UpdateTileDistancesAroundTile(tile, map);                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The water recycler is checked first; when one exists, the air recycler is not consulted.
        /// With neither present, the result is true.
        /// </summary>
        public bool AreRecyclersReadyToLeave() {
            if (waterRecycler) {
                return waterRecycler.IsAtHome;
            }

            if (airRecycler) {
                return airRecycler.IsAtHome;
            }

            return true;
        }

        /// <summary>
        /// Defeat is possible only in the default mode with no recycler, no monorail recycler
        /// station, no monorail vehicles, and an unrestored climate. It is then declared when no
        /// loadout building costs at most the current currency, e.g. currency 40 with the cheapest
        /// building at 50. An empty loadout also counts as defeat.
        /// </summary>
        private bool AreWeDefeated() {
            if (CurrentInteractionMode is not DefaultInteractionMode) return false;
            if (waterRecycler) return false;
            if (airRecycler) return false;
            if (SpecialBuildingsPlaced.Contains(Type.MonorailRecyclerStation)) return false;
            if (GameState.climateState.IsClimateRestored) return false;
            if (MapController.Instance.GetMonorailVehicleCount() > 0) return false;

            bool canAffordAtleastOneBuilding = false;
            foreach (var type in GameState.loadoutState.AllBuildings) {
                // A throwaway building is created only to read its cost.
                if (BuildingFactory.CreateBuilding(type).Cost <= GameState.currency) {
                    canAffordAtleastOneBuilding = true;
                    break;
                }
            }

            if (!canAffordAtleastOneBuilding) {
                return true;
            }

            return false;
        }

        private void PrintCurrentBuildingArray()
        {
            foreach (var building in GameState.mapState.Buildings) {
                // Green marks types that must be removed before liftoff; red marks all the others.
                if (building.Type.MustBeRemovedBeforeLiftoff()) {
                    Debug.Log($"{building} {building.x}/{building.z}".Green());
                }
                else {
                    Debug.Log($"{building} {building.x}/{building.z}".Red());
                }
            }
        }

        private void PrintCurrentBuildingDict()
        {
            Framework.DebugUtils.LogCollection(GameState.mapState.BuildingsDict);
        }

        private void ForceSyncTiles() {
             MapSyncController.Instance.ForceSyncAllTiles();
        }

        /// <summary>
        /// The is check also matches subclasses of the target, so switching to a base mode while in
        /// a derived one is ignored. The new mode is built through its parameterless constructor.
        /// Only this overload delays the animal notification.
        /// </summary>
        public void ChangeInteractionMode<TInteractionMode>(bool refreshUi = true) where TInteractionMode : InteractionMode {
            if (_currentInteractionMode is TInteractionMode) {
                Debug.Log($"Tried to change to the same interaction mode {_currentInteractionMode}");
                return;
            }
            
            _previousInteractionMode = _currentInteractionMode;
            _currentInteractionMode = (TInteractionMode) Activator.CreateInstance(typeof(TInteractionMode));
            
            if (refreshUi) RefreshUI();

            if (SingletonBehaviour<AnimalNotification>.HasInstance) {
                SingletonBehaviour<AnimalNotification>.Instance.DelayNotification();
            }
        }
        
        public void ChangeInteractionMode(InteractionMode interactionMode, bool refreshUi = true) {
            // Compares exact runtime types and installs the given instance rather than creating a
            // new one.
            if (_currentInteractionMode.GetType() == interactionMode.GetType()) {
                Debug.Log($"Tried to change to the same interaction mode {_currentInteractionMode}");
                return;
            }
            
            _previousInteractionMode = _currentInteractionMode;
            _currentInteractionMode = interactionMode;
            Debug.Log($"Changing to {_currentInteractionMode}".Yellow());
            if (refreshUi) RefreshUI();
        }
        
        /// <summary>
        /// Resolves the mode by type name. If the name contains "InteractionMode" but no type is
        /// found, the current mode stays unchanged, yet the previous mode is still cleared and the
        /// UI refreshed. Clearing the previous mode means ReturnToPreviousInteractionMode can't go
        /// back from here.
        /// </summary>
        private void ChangeInteractionMode(string typeName, bool refreshUi = true) {
            System.Type type = System.Type.GetType(typeName);
            if (!typeName.Contains("InteractionMode")) {
                Debug.LogError("Tried to cast to a non interaction mode type "+typeName);
                return;
            }
            if (_currentInteractionMode != null && _currentInteractionMode.GetType() == type) {
                Debug.Log($"Tried to change to the same interaction mode {type}");
                return;
            }

            if (type != null) {
                _currentInteractionMode = (InteractionMode)Activator.CreateInstance(type);
            }

            _previousInteractionMode = null;
            if (refreshUi) RefreshUI();
        }

        /// <summary>
        /// Same as the instance overload, but it tolerates a null current mode and always refreshes
        /// the UI.
        /// </summary>
        public void ChangeToInteractionMode(InteractionMode interactionMode) {
            if (_currentInteractionMode != null && _currentInteractionMode.GetType() == interactionMode.GetType()) {
                Debug.Log($"Tried to change to the same interaction mode {interactionMode}");
                return;
            }
            _previousInteractionMode = _currentInteractionMode;
            _currentInteractionMode = interactionMode;
            RefreshUI();
        }

        public void ReturnToPreviousInteractionMode() {
            // The previous mode is not updated, so calling this twice leaves the same mode
            // current.
            _currentInteractionMode = _previousInteractionMode;
            RefreshUI();
        }

        /// <summary>
        /// The climate accordion is closed on every UI refresh, including each mode change that
        /// refreshes.
        /// </summary>
        private void RefreshUI() {
            UIHandler.Instance.RefreshGameUI();

            if (ClimateAccordion.Instance) {
                ClimateAccordion.Instance.Hide();
            }
        }

        public void ResearchCentrePlaced() {
            GameState.hasResearchCenterBeenPlaced = true;
            // The climate tutorial starts only when it hasn't been played and tutorials are
            // enabled; otherwise the UI just refreshes to reflect the placed research centre.
            if (CampaignStateManager.Instance.PlayerProfileState.hasPlayedClimateTutorial ||
                !CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials) {
                RefreshUI();
                return;
            }
            TutorialControllerClimate.Instance.StartClimateTutorial();
        }

        public void UpdateWithDifficultySetting() {
            // Once any command has run, for example in a reloaded mid-mission save, the saved
            // currency is kept instead of being reset to the starting amount.
            if (!GameState.hasExecutedAtLeastOneCommand) {
                GameState.SetStartingCurrency();
            }
            UIHandler.Instance.UpdateBuildingButtonCosts();
        }

        private void PrintClimateState() {
            print(JsonUtility.ToJson(GameState.climateState, true).Green());
        }

        private void DumpCurrentStateToFile() {
            CampaignStateManager.Instance.SaveCurrentGameStateDebug(DateTime
                .Now.ToString("yyyy-MM-dd (HH_mm_ss)"));
        }

        /// <summary>
        /// Overwritten in Awake with the loaded tier.
        /// </summary>
        private int _currentTier = 1;
    }
}
