/*
 * Keeps the active player profile and the current mission's game state for the whole session, and
 * moves them to and from storage through the platform object taken from GameManager. At startup a
 * profile is loaded or created. Starting a mission builds a loadout, a fresh game state and a
 * generated map. Completing a mission records progress, unlocks missions whose requirements are
 * all met, then drops the game state and asks the platform to clear the saves directory. A
 * game-state save writes the profile before the game state, and loaded saves are handed to the
 * loading screen rather than applied here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Model.State;
using Data;
using Data.Climate;
using Data.TutorialVideoRecoding;
using Framework;
using MapGeneration;
using Model;
using Controller;
using System.IO;
using RenmeVia.PlatformHandlers;

using View.Handlers;
using Utils;

namespace Global
{
    #region Component management

    public class CampaignStateManager : MonoSingleton<CampaignStateManager>
    {
        /// <summary>
        /// The mission run in progress, or null when there is none. StartMission,
        /// StartNewRecordingMission and SetCurrentGameState set it; ClearGameState and
        /// DeletePlayerProfileFiles null it.
        /// </summary>
        public Model.State.GameState GameState { get; set; }

        /// <summary>
        /// Campaign definition set in the inspector. It is attached to the profiles this class
        /// creates or loads, apart from those returned by LoadProfileByName.
        /// </summary>
        [SerializeField]
        public CampaignData campaignData;

        /// <summary>
        /// The active profile. It can be null until InitPlayerData or a load runs, and the mission
        /// methods expect it to be set.
        /// </summary>
        private PlayerProfileState _playerProfileState;

        /// <summary>
        /// Static, so it is shared by every copy of this component. The first copy to wake claims
        /// it, and later copies remove themselves.
        /// </summary>
        private static CampaignStateManager _instance;
        /// <summary>
        /// Storage backend taken from GameManager. GameManager assigns its Platform only after an
        /// awaited build, so this can still be null here, and several methods fetch it again when
        /// it is.
        /// </summary>
        private RenmeVia.PlatformHandlers.Platform _platform;
        public bool HasGameState
        {
            get 
            { 
                return GameState != null; 
            }
        }

        public override void Awake()
        {
            base.Awake();
            if (_instance == null)
            {
                DontDestroyOnLoad(this);
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
                _instance = this;
            }
            else
            {
                // The duplicate is deactivated before Destroy so it stops running at once, because
                // Unity's Destroy only takes effect at the end of the frame.
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
        // this method is called once on startup
        public void InitPlayerData()
        {
            // Tries the profile named "default" first and creates a new one only when its settings
            // file is absent, so on return a profile is assigned unless the load threw.
            if (!LoadAndAssignPlayerProfile("default"))
            {
                CreateAndAssignNewProfile("default");
            }
            _playerProfileState.CampaignData = campaignData;
        }

        /// <summary>
        /// Replaces the active profile with a fresh one named pn and makes sure the profile, saves
        /// and seedbank image directories exist. It then resets cached settings and writes the new
        /// profile to ProfileDirectory at once, so the profile exists on disk.
        /// </summary>
        public void CreateAndAssignNewProfile(string pn)
        {
            _playerProfileState = new PlayerProfileState(campaignData, pn);

            if (_platform == null)
            {
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
            }
            _platform.CreateDirectory<PlayerProfileState>(_platform.ProfileDirectory);
            _platform.CreateDirectory<Model.State.GameState>(_platform.SavesDirectory);
            _platform.CreateDirectory<Model.State.GameState>(_platform.SeedbankImagesDirectory);

            UpdateLanguageFromZalrilixProfile();

            // Unity's bool conversion is false when the handler is missing or destroyed, so this
            // step is skipped in scenes without one.
            if(SettingsHandler.Instance) SettingsHandler.Instance.ResetCachedSettingsForNewProfile();

            SaveCurrentPlayerProfile();
            Debug.Log(("<PROFILE> Creating new profile " + pn).Green().Bold());
        }

        /// <summary>
        /// Copies the locale chosen on the profile selector into the active profile and switches
        /// the strings controller to the matching language. It does nothing when there is no
        /// selector, and it needs an active profile.
        /// </summary>
        public void UpdateLanguageFromProfileSelector()
        {
            if (ProfileSelectionHandler.Instance != null)
            {
                // Getting the language region updated on the UI
                _playerProfileState.languageRegion = ProfileSelectionHandler.Instance.LanguageLocalToSave;

                AvailableLanguages lang = RenmeVia.Utils.LanguageHelpers.GetLanguageFromLocale(_playerProfileState.languageRegion);

                if (MonoSingleton<StringsController>.TryGetInstance(out var strings))
                {
                    strings.UpdateLanguageAndRefresh(lang, false, true);
                }
            }
        }

        private void UpdateLanguageFromZalrilixProfile()
        {
        }

        public void StartMission(Mission mission)
        {
            MissionData missionData = MissionConfig.Instance.GetDataForKey(mission);

            // Forced unlocks are written into the profile's meta progress, not the game state, so
            // they outlast this mission.
            foreach (Model.Type toForceUnlock in missionData.toForceUnlockWhenMissionStarts)
            {
                _playerProfileState.metaProgressState.UnlockBuilding(toForceUnlock);
            }

            LoadoutState loadoutState = new LoadoutState(missionData.tier1Buildings, missionData.tier2Buildings, missionData.tier3Buildings, missionData.climateBuildings);

            // GameState is assigned before map generation because the generator receives it as
            // input.
            GameState = new GameState(mission, loadoutState);
            
            MapState mapState = MapGenerator.GenerateMap(GameState);

            GameState.mapState = mapState;

            _playerProfileState.metaProgressState.OnStartMission(mission);

            // The save returns false without writing anything while the main scene's tutorial is
            // running, and the result is not checked here.
            SaveCurrentGameState("map_start.save");
        }
        
        /// <summary>
        /// Same setup as StartMission for the recording mission, except that the map comes from the
        /// tutorial recorder, the loadout is chosen by region and nothing is saved.
        /// </summary>
        public void StartNewRecordingMission()
        {
            MissionData missionData = MissionConfig.Instance.GetDataForKey(Mission.RecordingMission);
            // Setup the tutorial recording state data.
            TutorialVideoRecorder.Instance.SetupMissionData(missionData);
            // Assign the correct stack of buildings based upon the map chosen.
            LoadoutState loadoutState = DebugAssignCorrectLoadoutForRegion(missionData.Region);
            
            GameState = new GameState(Mission.RecordingMission, loadoutState);
            
            GameState.mapState = TutorialVideoRecorder.Instance.GetMapState();

            _playerProfileState.metaProgressState.OnStartMission(Mission.RecordingMission);
        }

        public void CompleteCurrentMission()
        {
            _playerProfileState.metaProgressState.OnCompleteMission(GameState.missionKey);
            
            // Only missions that list the finished one as a requirement can become unlocked here.
            Mission[] missionsWithRequirement = _playerProfileState.CampaignData.GetMissionsWithRequirement(GameState.missionKey).ToArray();

            foreach (Mission missionWithRequirement in missionsWithRequirement)
            {
                bool shouldUnlock = true;
                
                Mission[] missionRequirements = _playerProfileState.CampaignData.GetMissionRequirements(missionWithRequirement).ToArray();

                foreach (Mission requirement in missionRequirements)
                {
                    // The finished mission counts as met even if OnCompleteMission has not added
                    // it to completedMissions. Example: if C requires A and B, finishing B unlocks
                    // C only when A is already completed.
                    if (requirement != GameState.missionKey && !_playerProfileState.metaProgressState.completedMissions.Contains(requirement))
                    {
                        shouldUnlock = false;
                        break;
                    }
                }

                if (shouldUnlock)
                {
                    _playerProfileState.metaProgressState.UnlockMission(missionWithRequirement);
                }
            }
            
            // This must stay last, because the loop reads GameState.missionKey and ClearGameState
            // nulls it.
            ClearGameState();
        }
        
        /// <summary>
        /// Picks the mission to offer next in three passes, each returning the first unlocked,
        /// uncompleted mission it meets. The passes check missions that require completedMission,
        /// then missions after it in GetMissions order, then any mission in GetMissions. Returns
        /// Mission.None when none qualify.
        /// </summary>
        public Mission GetNextMission(Mission completedMission)
        {
            foreach (Mission missionWithRequirement in _playerProfileState.CampaignData.GetMissionsWithRequirement(completedMission))
            {
                if (_playerProfileState.metaProgressState.unlockedMissions.Contains(missionWithRequirement) && !_playerProfileState.metaProgressState.completedMissions.Contains(missionWithRequirement))
                {
                    return missionWithRequirement;
                }
            }

            // This pass matches only after completedMission has been passed, so if
            // completedMission is not in the list the pass returns nothing. Example: with order A,
            // B, C, B just finished and both A and C unlocked but not completed, this pass returns
            // C before the third pass could reach A.
            bool missionIsFound = false;
            foreach (Mission mission in _playerProfileState.CampaignData.GetMissions())
            {
                if (mission == completedMission)
                {
                    missionIsFound = true;
                }
                else if (missionIsFound && _playerProfileState.metaProgressState.unlockedMissions.Contains(mission) && !_playerProfileState.metaProgressState.completedMissions.Contains(mission))
                {
                    return mission;
                }
            }

            foreach (Mission mission in _playerProfileState.CampaignData.GetMissions())
            {
                if (_playerProfileState.metaProgressState.unlockedMissions.Contains(mission) && !_playerProfileState.metaProgressState.completedMissions.Contains(mission))
                {
                    return mission;
                }
            }
            
            return Mission.None;
        }
        
        /// <summary>
        /// Adopts a profile built elsewhere and restores its runtime data with Deserialize.
        /// CampaignData is not set here.
        /// </summary>
        public void SetProfileState(PlayerProfileState playerProfileState)
        {
            _playerProfileState = playerProfileState;
            _playerProfileState.Deserialize();
        }

        /// <summary>
        /// Unlike LoadGameState, this does not call Deserialize on the state.
        /// </summary>
        public void SetCurrentGameState(GameState gameState)
        {
            GameState = gameState;
        }

        public void ClearGameState()
        {
            // Besides nulling the state, it asks the platform to clear the saves directory, where
            // autosave.save and map_start.save are written.
            GameState = null;
            _platform.ClearDirectory<PlayerProfileState>(_platform.SavesDirectory);
        }

        /// <summary>
        /// Reads the field directly, whereas the PlayerProfileState property would create a profile
        /// when none exists.
        /// </summary>
        public bool HasPlayerProfileState()
        {
            return _playerProfileState != null;
        }

        public PlayerProfileState PlayerProfileState
        {
            get
            {
                // The property never returns null: a missing profile is replaced by a new one with
                // an empty name, and that profile is kept as the active one.
                if (_playerProfileState == null)
                {
                    Debug.LogWarning("<PROFILE> Player profile was not found. If you expect a profile, this is an error");
                    _playerProfileState = new PlayerProfileState(campaignData, string.Empty);
                }
                return _playerProfileState;
            }
        }
        public void StartNewGameFromMenu()
        {
            // Hands a new game to the loading screen, starting at TemperateRiver with no game
            // state.
            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.NewGame,
                PlayerProfileState = _playerProfileState,
                NewMissionToStart = Mission.TemperateRiver,
                GameState = null
            });
        }

        /// <summary>
        /// Reads and deserializes a save, then passes it with the active profile to the loading
        /// screen. Any exception from these steps is logged and its message returned in error with
        /// false; on success error is empty.
        /// </summary>
        public bool LoadGameState(string path, out string error)
        {
            try
            {
                GameState loadGameState = _platform.LoadFile<Model.State.GameState>(path);
                loadGameState.Deserialize();

                LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
                {
                    LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                    PlayerProfileState = _playerProfileState,
                    GameState = loadGameState
                });

                error = "";
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Error loading game state {e} {e.StackTrace}");
                error = e.Message;
                    return false;
            }
        }

        public void AutosaveCurrentGameState()
        {
            SaveCurrentGameState("autosave.save");
        }

        /// <summary>
        /// Returns true only when a game state exists and was written.
        /// </summary>
        public bool SaveCurrentGameState(string fileName)
        {
            // Doesn't save the state during the Tutorial, it gets accured wrong since we follow the gameplay flow with the Tutorial.
            if (SceneReferences.Instance.IsCurrentSceneMain)
                if(TutorialController.Instance && TutorialController.Instance.TutorialInProgress == true)
                return false;

            // The profile is written first, even when there is no game state to save.
            SaveCurrentPlayerProfile();
            if (GameState != null)
            {
                GameState.Serialize();

                // Uses Contains rather than EndsWith: "slot1" becomes "slot1.save", while any name
                // already holding ".save" is kept as given.
                if (!fileName.Contains(".save"))
                {
                    fileName += ".save";
                }

                _platform.SaveFile(fileName, _platform.SavesDirectory, GameState);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Editor variant that skips the tutorial check, always appends ".txt" ("test" becomes
        /// "test.txt") and writes to a DevSaves folder under Application.dataPath.
        /// </summary>
        public bool SaveCurrentGameStateDebug(string fileName)
        {
            SaveCurrentPlayerProfile();
            if (GameState != null)
            {
                GameState.Serialize();
                fileName += ".txt";
                _platform.SaveFile(fileName, Application.dataPath + "/DevSaves", GameState);
                Debug.Log("Editor Save Success: ".Cyan().Bold() + Application.dataPath + "/DevSaves/" + fileName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the named profile only if profile.settings exists in that profile's directory;
        /// otherwise it returns false and leaves the active profile unchanged. Load errors are not
        /// caught here.
        /// </summary>
        public bool LoadAndAssignPlayerProfile(string profileName)
        {
            if (_platform == null)
            {
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
            }
            string path = Path.Combine(_platform.ProfileDirectoryPath(profileName), "profile.settings");

            if (_platform.FileExists<PlayerProfileState>("profile.settings", _platform.ProfileDirectoryPath(profileName)))
            {
                _playerProfileState = _platform.LoadFile<PlayerProfileState>(path);
                _playerProfileState.Deserialize();
                _playerProfileState.CampaignData = campaignData;
                print(("<PROFILE> Loading profile " + _playerProfileState.profileName).Yellow().Bold());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Load in the profile data without replacing the main profile. Used for comparing data between profiles.
        /// Creates a cloned profile state that can be saved.
        /// </summary>
        /// <param name="profileName"></param> A string value that specifies the profile to receive from platform storage
        public PlayerProfileState LoadPlayerProfile(string profileName)
        {
            if (_platform == null)
            {
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
            }

            // Same lookup as LoadAndAssignPlayerProfile, but the result is returned without
            // touching the active profile, and null is returned when no file exists.
            string path = Path.Combine(_platform.ProfileDirectoryPath(profileName), "profile.settings");

            if (_platform.FileExists<PlayerProfileState>("profile.settings", _platform.ProfileDirectoryPath(profileName)))
            {
                PlayerProfileState tempProfileState = _platform.LoadFile<PlayerProfileState>(path);
                tempProfileState.Deserialize();
                tempProfileState.CampaignData = campaignData;

                return tempProfileState;
            }

            return null;
        }

        /// <summary>
        /// Writes the active profile as profile.settings in the platform's ProfileDirectory;
        /// returns false when there is no active profile.
        /// </summary>
        public bool SaveCurrentPlayerProfile()
        {
            if (_playerProfileState != null)
            {
                _playerProfileState.Serialize();
                Debug.Log(("<PROFILE> Saving profile " + _playerProfileState.profileName).Yellow().Bold());
                _platform.SaveFile("profile.settings", _platform.ProfileDirectory, _playerProfileState);
                return true;
            }

            return false;
        }

        public bool SaveSingleProfile(PlayerProfileState profileStateToSave)
        {
            if (_platform == null)
            {
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
            }

            if (profileStateToSave != null)
            {
                profileStateToSave.Serialize();

                // The directory is persistentDataPath plus the profile's name, not a path from the
                // platform's profile-directory helper.
                string profilePath = Path.Combine(Application.persistentDataPath, profileStateToSave.profileName);

                _platform.SaveFile("profile.settings", profilePath, profileStateToSave);
                return true;
            }

            return false;
        }


        public bool DeletePlayerProfileFiles(string profileName)
        {
            // The method returns true whatever this call does, unless it throws.
            _platform.DeleteDirectory<PlayerProfileState>(_platform.ProfileDirectoryPath(profileName));
            // The in-memory profile and game state are dropped as well when they are the deleted
            // profile's.
            if (_playerProfileState != null && _playerProfileState.profileName == profileName)
            {
                _playerProfileState = null;
                GameState = null;
            }
            return true;
        }

        public void SetCurrentProfileToNull()
        {
            Debug.LogWarning("Only call for debug purposes");
            // After this, the next read of the PlayerProfileState property creates a profile with
            // an empty name.
            _playerProfileState = null;
        }

        /// <summary>
        /// Method to load in a player profile when a name is passed in.
        /// </summary>
        public PlayerProfileState LoadProfileByName(string profileName)
        {
            if (_platform == null)
            {
                _platform = BitCode.Singleton<GameManager>.Instance.Platform;
            }

            // The path is built from persistentDataPath and the name. A missing or unreadable file
            // yields null, and a loaded profile is neither assigned nor given CampaignData.
            string directoryPath = Path.Combine(Application.persistentDataPath, profileName);
            string path = Path.Combine(directoryPath, "profile.settings");

            try
            {
                if (_platform.FileExists<PlayerProfileState>("profile.settings", directoryPath))
                {
                    PlayerProfileState profile = _platform.LoadFile<PlayerProfileState>(path);
                    profile.Deserialize();

                    return profile;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error loading profile {e} {e.StackTrace}");
            }

            return null;
        }

        #region Debug

        /// <summary>
        /// Dumps difficulty and meta progress as indented JSON through JsonUtility.
        /// </summary>
        private void PrintDifficultyAndMetaState()
        {
            print(JsonUtility.ToJson(_playerProfileState.difficultyState, true).Green());
            print(JsonUtility.ToJson(_playerProfileState.metaProgressState, true).Yellow());
        }

        private void PrintGameState()
        {
            print(JsonUtility.ToJson(GameState, true).Green());
        }


        /// <summary>
        /// Maps the recording region to one mission of that region and copies its building tiers;
        /// any other region falls back to TemperateRiver.
        /// </summary>
        private LoadoutState DebugAssignCorrectLoadoutForRegion(Region region)
        {
            MissionData missionData;

            switch (region)
            {
                case Region.Temperate:
                    missionData = MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver);
                    break;
                case Region.Tropical:
                    missionData = MissionConfig.Instance.GetDataForKey(Mission.TropicalIsland);
                    break;
                case Region.Polar:
                    missionData = MissionConfig.Instance.GetDataForKey(Mission.PolarVolcano);
                    break;
                case Region.City:
                    missionData = MissionConfig.Instance.GetDataForKey(Mission.CoastalCity);
                    break;
                default:
                    missionData = MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver);
                    break;
            }

            return new LoadoutState(missionData.tier1Buildings, missionData.tier2Buildings, missionData.tier3Buildings, missionData.climateBuildings);
        }

        /// <summary>
        /// Marks one random animal, one biome and one interface-visible climate of the current
        /// mission as achieved. Integer Random.Range excludes its maximum, so the indices stay in
        /// range, but each collection must be non-empty: an empty one yields index 0 and the lookup
        /// throws.
        /// </summary>
        private void DiscoverSomeRandomMetaStuff()
        {
            MissionData missionData = MissionConfig.Instance.GetDataForKey(GameState.missionKey);


            PlayerProfileState.metaProgressState.
                DiscoverAnimal(missionData.animalsPresent.Keys.ToArray()[UnityEngine.Random.Range(0, missionData.animalsPresent.Count)]);
            PlayerProfileState.metaProgressState.AchieveBiome(missionData.tier2Types[UnityEngine.Random.Range(0, missionData.tier2Types.Length)]);
            // Only conditions shown on the interface are candidates, and each is identified by its
            // keyWhenTrue.
            List<string> climateConditions = missionData.climateData.climateConditions.Where(condition => condition.showOnInterface).Select(climateCondition => climateCondition.keyWhenTrue).ToList();
            PlayerProfileState.metaProgressState.AchieveClimate(climateConditions[UnityEngine.Random.Range(0, climateConditions.Count)]);
        }

        /// <summary>
        /// Reverses one random interface-visible climate of the current mission, with the same
        /// non-empty requirement as above.
        /// </summary>
        private void UndiscoverOneRandomMetaClimate()
        {
            List<string> climateConditions = MissionConfig.Instance.GetDataForKey(GameState.missionKey).climateData.climateConditions.Where(condition => condition.showOnInterface)
                .Select(climateCondition => climateCondition.keyWhenTrue).ToList();
            Debug.Log("Trying to unachive climate");
            PlayerProfileState.metaProgressState.DebugUnachieveClimate(climateConditions[UnityEngine.Random.Range(0, climateConditions.Count)]);
        }
        #endregion
    }
    #endregion
}
