/*
 * Tracks a player's campaign progress: which missions are unlocked and completed, which animals
 * were discovered or made ideally happy, which buildings are unlocked, and one
 * MissionCompletionData per mission holding the biomes, climate keys and animals achieved in it.
 * The constructor unlocks the starting missions and creates a completion record for each campaign
 * mission. After loading, Deserialize reattaches the owning profile and each record's
 * back-reference, rebuilds each record's target lists from MissionConfig and unlocks missions
 * whose requirements are met. Gameplay calls such as DiscoverAnimal, AchieveBiome and
 * AchieveClimate write into the record of the mission in GameController's current game state and
 * ask AchievementsHandler to evaluate that mission again. Each completed mission gets a weighted
 * restoration score, which is averaged globally or per region and compared with stored last-seen
 * values to get differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using External;
using Framework;
using Global;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Model.State
{
    [System.Serializable]
    public class MetaProgressState
    {
        public Mission lastPlayedMission;
        public Mission lastCompletedMission;
        /// <summary>
        /// UnlockMission keeps this list free of duplicates, and
        /// UnlockAllMissionsWithSatisfiedRequirements only adds missions that are in neither this
        /// list nor completedMissions.
        /// </summary>
        public List<Mission> unlockedMissions;
        /// <summary>
        /// OnCompleteMission adds each mission only once; every record's MissionComplete reads this
        /// list.
        /// </summary>
        public List<Mission> completedMissions;
        public List<AnimalType> discoveredAnimals;
        public List<AnimalType> idealHappyAnimals;
        /// <summary>
        /// IsBuildingUnlocked and UnlockBuilding both handle a null list, and UnlockBuilding
        /// creates the list when it needs to; Deserialize does not create it.
        /// </summary>
        public List<Type> unlockedBuildings;

        [SerializeField]
        public List<MissionCompletionData> missionCompletionDatas;

        [SerializeField]
        public float lastSeenGlobalProgress;

        /// <summary>
        /// Deserialize replaces a null dictionary with an empty one; a region with no entry reads
        /// as 0 through GetLastSeenRegionProgress.
        /// </summary>
        [SerializeField]
        public Dictionary<Region, float> lastSeenRegionProgress;

        /// <summary>
        /// Set by every OnCompleteMission call, so it only describes the most recent call; it is
        /// not saved.
        /// </summary>
        [NonSerialized]
        public bool WasFirstTimeMissionWasCompleted;
        
        /// <summary>
        /// Owning profile; Deserialize sets it again because it is not serialized.
        /// </summary>
        [NonSerialized]
        private PlayerProfileState _playerProfileState;
        
        public bool IsBuildingUnlocked(Type type)
            => unlockedBuildings != null && unlockedBuildings.Contains(type);
        
        /// <summary>
        /// The lists are created before the loop because UnlockMission reads unlockedMissions; the
        /// completion records follow campaignData.missions, one record per entry.
        /// </summary>
        public MetaProgressState(CampaignData campaignData, PlayerProfileState playerProfileState)
        {
            this.unlockedMissions = new List<Mission>();
            this.completedMissions = new List<Mission>();
            this.lastPlayedMission = Mission.None;
            this.discoveredAnimals = new List<AnimalType>();
            this.idealHappyAnimals = new List<AnimalType>();
            this.unlockedBuildings = new List<Type>();
            this._playerProfileState = playerProfileState;
            this.lastSeenRegionProgress = new Dictionary<Region, float>();

            foreach (var mission in campaignData.GetStartingMissions()) {
                UnlockMission(mission);
            }

            this.missionCompletionDatas = new List<MissionCompletionData>();
            for (int i = 0; i < campaignData.missions.Count; i++) {
                Mission missionKey = campaignData.missions[i].mission;
                AddMissionCompletionDataFor(missionKey);
            }
        }

        /// <summary>
        /// Appends a new record without looking for an existing one for the same mission;
        /// GetMissionCompletionData only calls it after its own search finds nothing.
        /// </summary>
        MissionCompletionData AddMissionCompletionDataFor(Mission mission)
        {
            var missionData = ScriptableObjectSingleton<MissionConfig>.Instance
                .GetDataForKey(mission).climateData.climateConditions.Where(condition => condition.showOnInterface)
                .Select(climateCondition => climateCondition.keyWhenTrue).ToList();
            
            var missionCompletionData = new MissionCompletionData(mission, this);
            this.missionCompletionDatas.Add(missionCompletionData);
            return missionCompletionData;
        }

        /// <summary>
        /// Call this after loading: records get their back-reference and current target lists
        /// first, then missing collections are created, then unlocks are recomputed from the loaded
        /// completions.
        /// </summary>
        public void Deserialize(PlayerProfileState playerProfileState)
        {
            _playerProfileState = playerProfileState;
            // With no list there are no records to reattach, so the method only logs an error
            // here.
            if (this.missionCompletionDatas == null) {
                Debug.LogError(
                    "Mission completion datas is null, you need to delete your profile and recreate it");
            } else {
                foreach (var missionCompletionData in this.missionCompletionDatas) {
                    missionCompletionData.Deserialize(this);
                }
            }

            if (this.idealHappyAnimals == null) {
                this.idealHappyAnimals = new List<AnimalType>();
            }

            if (this.lastSeenRegionProgress == null) {
                this.lastSeenRegionProgress = new Dictionary<Region, float>();
            }
            UnlockAllMissionsWithSatisfiedRequirements();
        }

        /// <summary>
        /// Adds each campaign mission that is neither unlocked nor completed when every one of its
        /// requirements is in completedMissions; a mission with no requirements passes. Example: C
        /// requires A and B, and only A is completed, so C stays locked. One pass is enough because
        /// requirements are checked against completed missions, not against missions unlocked in
        /// this loop.
        /// </summary>
        public void UnlockAllMissionsWithSatisfiedRequirements()
        {
            var missions = CampaignStateManager.Instance.campaignData.GetMissions();

            foreach(var mission in missions) {
                if(!this.unlockedMissions.Contains(mission) && !this.completedMissions.Contains(mission)) {
                    bool unlocked = true;
                    foreach(var requirement in CampaignStateManager.Instance.campaignData.GetMissionRequirements(mission)) {
                        if(!this.completedMissions.Contains(requirement)) {
                            unlocked = false;
                            break;
                        }
                    }

                    if(unlocked) {
                        this.unlockedMissions.Add(mission);
                    }
                }
            }
        }

        public void UnlockMission(Mission mission)
        {
            if (!this.unlockedMissions.Contains(mission)) {
                this.unlockedMissions.Add(mission);
            }
        }

        /// <summary>
        /// Starting a mission also unlocks it, so it counts as unlocked even if requirements never
        /// unlocked it.
        /// </summary>
        public void OnStartMission(Mission mission)
        {
            this.lastPlayedMission = mission;
            UnlockMission(mission);
        }

        /// <summary>
        /// Only the first completion of a mission updates completedMissions and
        /// lastCompletedMission; a repeat sets the flag to false and changes nothing else.
        /// Follow-up missions are not unlocked here; UnlockAllMissionsWithSatisfiedRequirements
        /// does that.
        /// </summary>
        public void OnCompleteMission(Mission mission)
        {
            WasFirstTimeMissionWasCompleted = !this.completedMissions.Contains(mission);
            if (WasFirstTimeMissionWasCompleted) {
                this.completedMissions.Add(mission);
                this.lastCompletedMission = mission;
            }
        }

        /// <summary>
        /// Adds up the scores of records whose mission has MissionConfig data and belongs to the
        /// current campaign, then divides by the count of all records, including the skipped ones.
        /// Example: 4 records, two of them available, scoring 1.0 and 0.5, give 1.5 / 4 = 0.375.
        /// </summary>
        public float GetGlobalRestorationProgress()
        {
            float globalProgress = 0f;
            int missionsCount = this.missionCompletionDatas.Count;

            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                var missionData = ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(missionCompletionData.mission);
                var isMissionAvailable =  missionData != null && CampaignStateManager.Instance.campaignData.HasMission(missionData.mission);
                if (!missionData) {
                    continue;
                }

                if (isMissionAvailable) {
                    globalProgress += missionCompletionData.GetRestorationProgress();                
                }
            }

            return globalProgress / missionsCount;
        }

        /// <summary>
        /// Averages only over records in the region whose mission belongs to the current campaign,
        /// so the divisor counts just those records. Example: two such records scoring 1.0 and 0.0
        /// give 0.5.
        /// </summary>
        public float GetRegionRestorationProgress(Region region)
        {
            float regionProgress = 0f;
            int missionsCount = 0;

            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                var missionData = ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(missionCompletionData.mission);
                
                if (!missionData || missionData.Region != region) {
                    continue;
                }

                if (CampaignStateManager.Instance.campaignData.HasMission(missionData.mission))
                {
                    regionProgress += missionCompletionData.GetRestorationProgress();
                    missionsCount += 1;                            
                }
            }

            return regionProgress / missionsCount;
        }

        public float GetLastSeenRegionProgress(Region region)
        {
            return this.lastSeenRegionProgress.GetDefault(region, 0f);            
        }

        /// <summary>
        /// Stores the current value so that GetGlobalProgressDifference later reports only the
        /// progress made since this call.
        /// </summary>
        public void UpdateLastSeenGlobalProgress()
        {
            this.lastSeenGlobalProgress = GetGlobalRestorationProgress();
        }

        public void UpdateLastSeenRegionProgress(Region region)
        {
            this.lastSeenRegionProgress[region] = GetRegionRestorationProgress(region);
        }

        /// <summary>
        /// Updates every record for the mission, not only the first one found.
        /// </summary>
        public void UpdateLastSeenMissionProgress(Mission mission)
        {
            foreach (var missionCompleteData in this.missionCompletionDatas)
            {
                if (missionCompleteData.mission != mission) {
                    continue;
                }

                missionCompleteData.UpdateLastSeenRestorationProgress();
            }
        }

        /// <summary>
        /// Example: 0.6 now against 0.45 stored gives 0.15.
        /// </summary>
        public float GetGlobalProgressDifference()
        {
            return GetGlobalRestorationProgress() - this.lastSeenGlobalProgress;
        }

        public float GetRegionProgressDifference(Region region)
        {
            return GetRegionRestorationProgress(region) - GetLastSeenRegionProgress(region);
        }

        /// <summary>
        /// Returns the first record for the mission. If there is none, it returns null when
        /// autoCreateIfMissing is false. Otherwise it throws when MissionConfig has no data for the
        /// mission, and if data exists it appends and returns a new empty record.
        /// </summary>
        public MissionCompletionData GetMissionCompletionData(Mission mission, bool autoCreateIfMissing = true)
        {
            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != mission) {
                    continue;
                }

                return missionCompletionData;
            }

            if (!autoCreateIfMissing) {
                return null;
            }
            
            if (ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(mission) == null) {
                throw new IndexOutOfRangeException($"Mission completion data missing for {mission}");
            }

            return AddMissionCompletionDataFor(mission);
        }

        /// <summary>
        /// Adds the animal to the global list once, then to the record of the mission currently
        /// being played. The achievement check runs even when the animal was already seen. If no
        /// record matches the current mission, only the global list changes.
        /// </summary>
        public void DiscoverAnimal(AnimalType animalType)
        {
            if (!AnimalDiscovered(animalType)) {
                Debug.Log($"{animalType} was discovered!");
                this.discoveredAnimals.Add(animalType);
            }

            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != GameController.Instance.GameState.missionKey) {
                    continue;
                }

                if (!missionCompletionData.animalsSeen.Contains(animalType))
                    missionCompletionData.animalsSeen.Add(animalType);

                AchievementsHandler.Instance.EvaluateCompletedRestorationCondition(this, missionCompletionData.mission);
                // Only the first record for the current mission is updated.
                return;
            }
        }

        /// <summary>
        /// Discovers the animal first, so an ideally happy animal is also counted as seen, both
        /// globally and in the current mission's record.
        /// </summary>
        public void MarkAnimalIdealHappy(AnimalType animalType)
        {
            DiscoverAnimal(animalType);
            if (!this.idealHappyAnimals.Contains(animalType)) {
                Debug.Log($"{animalType} was made ideally happy!");
                this.idealHappyAnimals.Add(animalType);
            }

            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != GameController.Instance.GameState.missionKey) {
                    continue;
                }

                if (!missionCompletionData.animalsIdealHappy.Contains(animalType))
                    missionCompletionData.animalsIdealHappy.Add(animalType);

                AchievementsHandler.Instance.EvaluateCompletedRestorationCondition(this, missionCompletionData.mission);
                return;
            }
        }

        public bool AnimalDiscovered(AnimalType animalType)
        {
            return this.discoveredAnimals.Contains(animalType);
        }

        public bool AnimalIdealHappy(AnimalType animalType)
        {
            return this.idealHappyAnimals.Contains(animalType);
        }

        /// <summary>
        /// Unlike the animal methods, achievements are evaluated again only when the biome is new;
        /// the loop stops at the first record for the current mission.
        /// </summary>
        public void AchieveBiome(Type type)
        {
            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != GameController.Instance.GameState.missionKey) {
                    continue;
                }

                if (!missionCompletionData.biomesCompleted.Contains(type)) {
                    Debug.Log($"{type} was achieved!");
                    missionCompletionData.biomesCompleted.Add(type);
                    AchievementsHandler.Instance.EvaluateCompletedRestorationCondition(this, missionCompletionData.mission);
                }

                break;
            }
        }

        /// <summary>
        /// Climate keys are compared as plain strings against the current mission's record;
        /// achievements are evaluated again only when the key is new.
        /// </summary>
        public void AchieveClimate(string key)
        {
            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != GameController.Instance.GameState.missionKey) {
                    continue;
                }

                if (!missionCompletionData.climateCompleted.Contains(key)) {
                    Debug.Log(key + " was achieved!");
                    missionCompletionData.climateCompleted.Add(key);
                    
                    AchievementsHandler.Instance.EvaluateCompletedRestorationCondition(this, missionCompletionData.mission);
                }

                break;
            }
        }

        /// <summary>
        /// Removes the key without asking AchievementsHandler to evaluate the mission again.
        /// </summary>
        public void DebugUnachieveClimate(string key)
        {
            foreach (var missionCompletionData in this.missionCompletionDatas)
            {
                if (missionCompletionData.mission != GameController.Instance.GameState.missionKey) {
                    continue;
                }

                if (missionCompletionData.climateCompleted.Contains(key)) {
                    Debug.Log(key + " was removed!");
                    missionCompletionData.climateCompleted.Remove(key);
                }

                break;
            }
        }

        public void DebugUnlockAllMissions()
        {
            var missions = CampaignStateManager.Instance.campaignData.GetMissions();

            foreach (var mission in missions)
            {
                UnlockMission(mission);
            }
        }

        public void Debug100PercentMissions()
        {
            var missions = CampaignStateManager.Instance.campaignData.GetMissions();

            foreach (var mission in missions)
            {
                Debug100PercentMission(mission);
            }
        }

        /// <summary>
        /// Marks the mission complete, then fills each achieved list with copies of the full target
        /// lists, which gives the top score of 1.0. The copies keep later additions to the achieved
        /// lists from changing the target lists. The call throws if MissionConfig has no data for a
        /// mission that has no record.
        /// </summary>
        public void Debug100PercentMission(Mission mission)
        {
            OnCompleteMission(mission);

            var mcd = GetMissionCompletionData(mission);
            mcd.biomesCompleted = new List<Type>(mcd.biomesAll);
            mcd.climateCompleted = new List<string>(mcd.climateAll);
            mcd.animalsSeen = new List<AnimalType>(mcd.animalsAll);
            mcd.animalsIdealHappy = new List<AnimalType>(mcd.animalsAll);

            foreach (var animalType in mcd.animalsAll)
            {
                this.discoveredAnimals.AddIfNotContained(animalType);
                this.idealHappyAnimals.AddIfNotContained(animalType);
            }
        }

        /// <summary>
        /// Rebuilds the collections the way the constructor does, but uses GetMissions instead of
        /// campaignData.missions. It leaves the last-played mission, the last-completed mission and
        /// the last-seen progress values unchanged.
        /// </summary>
        public void DebugResetAll()
        {
            this.unlockedMissions.Clear();
            this.completedMissions.Clear();
            this.missionCompletionDatas.Clear();
            this.discoveredAnimals.Clear();
            this.idealHappyAnimals.Clear();
            this.unlockedBuildings.Clear();

            foreach (var mission in CampaignStateManager.Instance.campaignData.GetStartingMissions())
            {
                UnlockMission(mission);
            }

            var missions = CampaignStateManager.Instance.campaignData.GetMissions();

            foreach (var mission in missions)
            {
                AddMissionCompletionDataFor(mission);
            }
        }

        /// <summary>
        /// GetMissionCompletionData creates the record if it is missing and then this method
        /// removes it, so no record remains; the next GetMissionCompletionData call creates a new
        /// empty one.
        /// </summary>
        public void DebugResetMissionProgress(Mission mission)
        {
            this.completedMissions.Remove(mission);
            var mcd = GetMissionCompletionData(mission);
            if(mcd != null)
            {
                this.missionCompletionDatas.Remove(mcd);
            }
        }
        
        public void UnlockBuilding(Type type)
        {
            if(unlockedBuildings == null) {
                unlockedBuildings = new List<Type>();
            }

            if (!unlockedBuildings.Contains(type)) {
                unlockedBuildings.Add(type);
            }
        }

        /// <summary>
        /// Progress for one mission: the saved achieved lists, target lists that are not saved and
        /// are rebuilt from MissionConfig by InitLists, and a back-reference to the owning state.
        /// </summary>
        [System.Serializable]
        public class MissionCompletionData
        {
            public Mission mission;

            [NonSerialized]
            private MissionData _missionData;
            /// <summary>
            /// Looks the data up once and caches it; Mission.None returns null without a lookup.
            /// When the lookup fails, the cache stays null, so every later access searches and logs
            /// again.
            /// </summary>
            public MissionData MissionData {
                get {
                    if (_missionData != null || mission == Mission.None) {
                        return _missionData;
                    }

                    _missionData = ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(mission);
                    if (_missionData == null) {
                        Debug.LogError($"Cannot find mission {mission}. Did you forget to add it to MissionConfig?",
                            ScriptableObjectSingleton<MissionConfig>.Instance
                        );
                    }

                    return _missionData;
                }
            }

            /// <summary>
            /// Needs the back-reference that the constructor or Deserialize sets; the record itself
            /// does not store whether the mission is complete.
            /// </summary>
            public bool MissionComplete => MetaProgressState.completedMissions.Contains(mission);

            public List<Type> biomesCompleted;
            [NonSerialized]
            public List<Type> biomesAll;
            public List<string> climateCompleted;
            [NonSerialized]
            public List<string> climateAll;
            public List<AnimalType> animalsSeen;
            public List<AnimalType> animalsIdealHappy;
            [NonSerialized]
            public List<AnimalType> animalsAll;
            public float lastSeenRestorationProgress;

            [NonSerialized]
            private MetaProgressState MetaProgressState;

            /// <summary>
            /// The back-reference is set before InitLists, which reads MissionData to fill the
            /// target lists.
            /// </summary>
            public MissionCompletionData(Mission mission, MetaProgressState metaProgressState)
            {
                this.mission = mission;

                this.MetaProgressState = metaProgressState;

                InitLists();

                this.lastSeenRestorationProgress = 0f;
            }

            /// <summary>
            /// After loading, the achieved lists hold the saved values and the target lists are
            /// still unset, so InitLists must run before the filtering below.
            /// </summary>
            public void Deserialize(MetaProgressState metaProgressState)
            {
                this.MetaProgressState = metaProgressState;

                InitLists();

                // Without config data the target lists are empty, and the saved lists stay exactly
                // as they were loaded.
                if (ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(this.mission) == null) {
                    // Discard data entries that refer to unavailable missions
                    return;
                }

                // Drops achievements that the mission's current targets no longer contain, so the
                // ratios are measured against current config. Example: 5 saved biomes of which 4
                // are still in tier2Types leaves 4.
                this.biomesCompleted = this.biomesCompleted
                    .Where(biome => this.biomesAll.Contains(biome)).ToList();
                this.climateCompleted = this.climateCompleted
                    .Where(climate => this.climateAll.Contains(climate)).ToList();
                this.animalsSeen = this.animalsSeen
                    .Where(animal => this.animalsAll.Contains(animal)).ToList();
                this.animalsIdealHappy = this.animalsIdealHappy
                    .Where(animal => this.animalsAll.Contains(animal)).ToList();
            }

            /// <summary>
            /// The target lists are rebuilt on every call, but the achieved lists are only created
            /// when they are null, so loaded values survive.
            /// </summary>
            void InitLists()
            {
                if (ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(this.mission) == null) {
                    this.biomesAll = new List<Type>();
                    this.climateAll = new List<string>();
                    this.animalsAll = new List<AnimalType>();
                } else {
                    // The climate targets are the keyWhenTrue keys of the conditions shown on the
                    // interface, and the animal targets are the keys of animalsPresent;
                    // AchieveClimate and the animal methods record values of the same kinds.
                    var rawClimateAll = this.MissionData.climateData.climateConditions.Where(condition=>condition.showOnInterface == true).Select(climateCondition => climateCondition.keyWhenTrue)
                        .ToList();
                    this.biomesAll = new List<Type>(this.MissionData.tier2Types);
                    this.climateAll = rawClimateAll;
                    this.animalsAll = new List<AnimalType>(this.MissionData.animalsPresent.Keys);
                }

                if (this.biomesCompleted == null) {
                    this.biomesCompleted = new List<Type>();
                }

                if (this.climateCompleted == null) {
                    this.climateCompleted = new List<string>();
                }

                if (this.animalsSeen == null) {
                    this.animalsSeen = new List<AnimalType>();
                }

                if (this.animalsIdealHappy == null) {
                    this.animalsIdealHappy = new List<AnimalType>();
                }
            }

            public void UpdateLastSeenRestorationProgress()
            {
                this.lastSeenRestorationProgress = GetRestorationProgress();
            }

            /// <summary>
            /// An incomplete mission scores 0. A complete one scores 0.35 plus up to 0.15 for
            /// biomes, 0.25 for climate and 0.25 for animals, so the maximum is 1.0. Example: 2 of
            /// 4 biomes, all climate keys and 1 of 2 animals give 0.35 + 0.075 + 0.25 + 0.125 =
            /// 0.8.
            /// </summary>
            public float GetRestorationProgress()
            {
                if (!MissionComplete) {
                    return 0f;
                }

                // Mathf.Lerp clamps its third argument to 0..1, so no part can go past its weight.
                return 0.35f +
                    Mathf.Lerp(0f, 0.15f, GetBiomesProgress()) +
                    Mathf.Lerp(0f, 0.25f, GetClimateProgress()) +
                    Mathf.Lerp(0f, 0.25f, GetAnimalsProgress());
            }

            /// <summary>
            /// A mission with no biome targets counts as fully done, which gives it the full 0.15.
            /// </summary>
            public float GetBiomesProgress()
            {
                if (this.biomesAll.Count <= 0) {
                    return 1f;
                }

                return (float) this.biomesCompleted.Count / (float) this.biomesAll.Count;
            }

            public float GetClimateProgress()
            {
                if (this.climateAll.Count <= 0) {
                    return 1f;
                }

                return (float) this.climateCompleted.Count / (float) this.climateAll.Count;
            }

            /// <summary>
            /// Only ideally happy animals count here; animals that were merely seen add nothing to
            /// the score.
            /// </summary>
            public float GetAnimalsProgress()
            {
                if (this.animalsAll.Count <= 0) {
                    return 1f;
                }

                return (float) this.animalsIdealHappy.Count / (float) this.animalsAll.Count;
            }
        }
    }
}
