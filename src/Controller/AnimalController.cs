/*
 * Runs the animal simulation for a mission: spawning, territory changes, despawning, and keeping a
 * view object for each model group. Each frame, Update checks the gating conditions and then
 * advances a Run coroutine by one step. A new run starts only when the previous one has finished
 * and timeBetweenRuns has passed. A run spawns at most one group, then updates territories
 * (migration, expansion, merges, shrinking), then despawns, then calls UpdateRun on every group.
 * All model data lives in the AnimalState and MapState of CampaignStateManager's GameState, and
 * the dictionaries here only cache timing, spawn attempts and views. It also hands out localized
 * group-name keys so that names do not repeat until the pool runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Config;
using Controller.Map;
using Data;
using Framework;
using Global;
using Menus;
using Model;
using Model.State;
using Steamworks;
using UnityEngine;
using Utils;
using View;
using View.Animals;
using View.HandbookPrototype;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Panels;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace Controller
{
    /// <summary>
    /// Scene singleton. Start must run before Update or any spawning method, because it fills
    /// _relevantAnimalTypes and _poissonSampleCoords and initializes AnimalState.
    /// </summary>
    public class AnimalController : MonoSingleton<AnimalController>
    {
        #region Exposed properties

        /// <summary>
        /// Gap in seconds before a new run may start. _lastRunTime is refreshed on every step of a
        /// run, so the gap is measured from the run's last step, not from its start.
        /// </summary>
        [SerializeField] float timeBetweenRuns;
        public float TimeBetweenRuns => timeBetweenRuns;

        /// <summary>
        /// When set, logic stops while MapSyncController reports an unstable map, and views keep
        /// syncing. A run already in progress stays in _runCoro and resumes once the map is stable.
        /// </summary>
        [SerializeField] bool onlyRunWhenMapIsStable;
        
        [SerializeField] GameObject defaultOverheadBirdsPrefab;

        /// <summary>
        /// Territory size multipliers read by other code. FindSpawnLocation uses the Adequate one
        /// to size its predicted territory.
        /// </summary>
        [SerializeField] public float territoryMaxLimitFactorPoor;
        [SerializeField] public float territoryMaxLimitFactorAdequate;
        /// <summary>
        /// The Range attribute clamps this to 0..1 in the inspector only.
        /// </summary>
        [SerializeField, Range(0f, 1f)] public float territoryBoostForNeedMultiplier;

        #endregion

        #region Debug properties

        /// <summary>
        /// Debug switch that makes RunSpawning skip the invisibleSpawningNeeds check.
        /// </summary>
        [SerializeField] bool ignoreTierRequirements;
        /// <summary>
        /// When on, each refusal to spawn is recorded in _debugReasonsForNotSpawning, and Run
        /// prints a grouped count at most every debugPrintSpawningInfoTime seconds.
        /// </summary>
        [SerializeField] bool debugPrintSpawningInfo;

        #endregion

        #region Internal fields

        /// <summary>
        /// Starts at float.MinValue so the first frame that passes the gates starts a run at once.
        /// </summary>
        float _lastRunTime = float.MinValue;
        /// <summary>
        /// The run in progress. Update advances it with one MoveNext per frame and sets it to null
        /// when it finishes.
        /// </summary>
        IEnumerator _runCoro;
        /// <summary>
        /// The stopwatch counts only the time spent inside MoveNext calls, and _runFrames counts
        /// the frames the run has spanned. The stopwatch is dropped when the run ends, but
        /// _runFrames keeps its last value until the next run starts.
        /// </summary>
        Stopwatch _runStopwatch;
        int _runFrames;
        
        /// <summary>
        /// Mission animal types with a positive count that have group data. RunSpawning shuffles
        /// this list in place on every spawning pass.
        /// </summary>
        List<AnimalType> _relevantAnimalTypes;

        /// <summary>
        /// Number of random sample points tried per FindPotentialSpawnLocation call. Each try scans
        /// a filled circle of searchRadius around its point.
        /// </summary>
        [SerializeField] int searchIterations = 10;
        [SerializeField] int searchRadius = 5;
        /// <summary>
        /// Samples must lie strictly inside this margin. With a map size of 100 and a margin of 5,
        /// rounded coordinates 6 to 94 are kept.
        /// </summary>
        [SerializeField] int searchEdgePadding = 5;
        /// <summary>
        /// Distances to recent despawn sites are divided by this factor. With 0.5, a despawn 10
        /// units away counts as 20, so it weighs less than a live group at the same distance. A
        /// value of 0 or less ignores despawn sites.
        /// </summary>
        [SerializeField] float searchAvoidDespawnFactor = 0.5f;

        /// <summary>
        /// Spawn-search centres, built once in Start from a Poisson disc sampler so that they are
        /// spread evenly.
        /// </summary>
        List<Vector2Int> _poissonSampleCoords;

        /// <summary>
        /// Per type, the Time.time of its last spawn or despawn. DoSpawningDirectorCheck compares
        /// it against the data's minTimeBetweenSpawns.
        /// </summary>
        Dictionary<AnimalType, float> _lastSpawnedOrDespawnedTime;
        
        /// <summary>
        /// Cooldown shared by all types. RunSpawning returns at once before this time, and
        /// SpawnNewAnimalGroup pushes it minTimeBetweenSpawns ahead.
        /// </summary>
        float _nextSpawnTime = float.MinValue;
        [SerializeField] float minTimeBetweenSpawns = 2f;
        
        /// <summary>
        /// Candidate locations collected per type across runs. A spawn is chosen only after enough
        /// of them have piled up, and the list is cleared once it resolves.
        /// </summary>
        Dictionary<AnimalType, List<AnimalSpawningAttempt>> _spawningAttempts = new();
        /// <summary>
        /// Scales the flood-fill size used to predict a spawn's happiness. At tier 3 or above it is
        /// raised toward the finish bonus as failures build up: 1.2 × Lerp(1, 1.25, 0.5) = 1.35.
        /// </summary>
        [SerializeField] float spawningCheckTerritoryFactor = 1.2f;
        [SerializeField] float spawningCheckTerritoryFactorFinishBonus = 1.25f;
        /// <summary>
        /// Lower end of GetSpawningNeedFactorToFinish, reached when the finish factor is 1.
        /// </summary>
        [SerializeField] float spawningNeedFactorToFinish = 0.75f;
        /// <summary>
        /// At least 5 adequate attempts are gathered before a pick is made. If the best one is
        /// Ideal and the type disallows ideal spawning, collecting goes on until 5 + 10 = 15
        /// attempts, and then the best is taken anyway.
        /// </summary>
        [SerializeField] int spawningAttemptsPerActualSpawn = 5;
        [SerializeField] int spawningAttemptsPerActualSpawnOvertimeForIdeal = 10;

        /// <summary>
        /// Failed spawn searches per type, counted only at tier 3 or above. The count is reset to 0
        /// when FindSpawnLocation resolves its attempts.
        /// </summary>
        Dictionary<AnimalType, int> _spawningAttemptFails = new();

        /// <summary>
        /// The fail count maps linearly onto 0..1 between these bounds. With 5 and 30, 10 fails
        /// give (10-5)/(30-5) = 0.2.
        /// </summary>
        [SerializeField] int spawningFailedAttemptsToLerpFinishingStart = 5;
        [SerializeField] int spawningFailedAttemptsToLerpFinishingEnd = 30;

        /// <summary>
        /// Before tier 3, the total number of groups is capped at Ceil(0.8 ×
        /// Tier3HappyAnimalGroupsTarget). A target of 10 gives a cap of 8, and any single type is
        /// stopped at 4.
        /// </summary>
        [SerializeField] float spawningDirectorLimitPreT3Groups = .8f;
        
        [SerializeField] public float debugIndividualAnimalsPerGroupMultiplier = 1f;

        /// <summary>
        /// Maps each model group to its spawned view. A null value means SpawnAnimalGroup returned
        /// null for that group. Stale entries are removed in UpdateViewAnimalGroups.
        /// </summary>
        Dictionary<AnimalGroup, ViewAnimalGroup> _modelToView = new();

        /// <summary>
        /// Cached in Start and read by DeselectionSafetyCheck.
        /// </summary>
        SelectionHandler _selectionHandler;

        #endregion
        

        /// <summary>
        /// Returns null outside play mode, so that editor-time access does not reach into
        /// CampaignStateManager. The setter ignores assignments.
        /// </summary>
        public AnimalState AnimalState
        {
            get
            {
                if (!Application.isPlaying)
                    return null;

                return MonoSingleton<CampaignStateManager>.Instance.GameState.animalState;
            }
            set
            {
            }
        }

        public MapState MapState => MonoSingleton<CampaignStateManager>.Instance.GameState.mapState;

        /// <summary>
        /// True when the mission lists at least one type with group data, even if no group has
        /// spawned yet.
        /// </summary>
        public bool HasAnimalsOnMap => _relevantAnimalTypes.Count > 0;

        /// <summary>
        /// Simulation runs only after the map is initialized and while no pause menu, handbook,
        /// ending screen or tutorial panel is showing, and while no animal is being moved.
        /// </summary>
        public bool CanUpdateLogic =>
            MonoSingleton<MapController>.Instance.Initialized &&
            !MonoSingleton<PauseMenu>.Instance.IsShown &&
            !MonoSingleton<HandbookHandler>.Instance.HandbookActive &&
            !MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.gameObject.activeInHierarchy &&
            !MonoSingleton<TutorialPanel>.Instance.IsShown &&
            !AnimalMovingSelected;

        /// <summary>
        /// Only the pause menu blocks visual updates, so animation can continue behind the other
        /// overlays.
        /// </summary>
        public bool CanUpdateVisuals => !MonoSingleton<PauseMenu>.Instance.IsShown;

        /// <summary>
        /// Set by the animal-moving interaction. DeselectionSafetyCheck clears it when the
        /// selection handler has no ability selected, which prevents logic from staying paused for
        /// good.
        /// </summary>
        public bool AnimalMovingSelected { get; set; }


        void Start()
        {
            _relevantAnimalTypes = new List<AnimalType>();
            foreach (var kvp in MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.animalsPresent)
            {
                var animalType = kvp.Key;
                var numPresent = kvp.Value;

                // Types listed with a count of zero or less are left out, so they never spawn.
                if (numPresent <= 0) continue;

                AnimalGroupData agd = AnimalGroupFactory.GetAnimalGroupDataForType(animalType);
                if (agd != null)
                {
                    _relevantAnimalTypes.Add(animalType);
                }
                else
                {
                    // A listed type without group data is logged and left out of spawning.
                    Debug.LogError($"Animal type '{animalType}' is in mission data but missing logic behaviour");
                }
            }

            _poissonSampleCoords = new List<Vector2Int>();
            // Minimum spacing between samples is 2.5 tiles. The sampler is seeded from Unity's
            // Random, so the sample layout follows Unity's random state.
            var sampler = new PoissonDiscSampler(GameConstants.MapSize, GameConstants.MapSize, 2.5f);
            int sMin = searchEdgePadding;
            int sMax = GameConstants.MapSize - searchEdgePadding;
            int gsMin = searchEdgePadding;
            int gsMax = GameConstants.MapSize - searchEdgePadding;
            foreach (Vector2 sample in sampler.Samples(new System.Random(Random.Range(0, int.MaxValue))))
            {
                int sampleX = Mathf.RoundToInt(sample.x);
                int sampleY = Mathf.RoundToInt(sample.y);
                // Sample positions are rounded to tile coordinates and then kept only inside the
                // edge padding, so a search circle near a sample mostly stays on the map.
                if (sampleX > sMin && sampleX < sMax &&
                    sampleY > gsMin && sampleY < gsMax)
                {
                    _poissonSampleCoords.Add(new Vector2Int(sampleX, sampleY));
                }
            }

            _lastSpawnedOrDespawnedTime = new Dictionary<AnimalType, float>();

            // The key table is static, so it is built once and shared by later instances. Probing
            // stops at the first missing index, so the keys for each category must be numbered
            // from [0] with no gaps.
            if (_groupNameKeys == null)
            {
                _groupNameKeys = new Dictionary<string, List<string>>();

                foreach (string animalCategory in new[]{ "General", Data.AnimalCategory.Land.ToString(), Data.AnimalCategory.Water.ToString(), Data.AnimalCategory.Air.ToString() })
                {
                    var names = new List<string>();
                    int i = 0;
                    while (true)
                    {
                        string key = $"Ui.Animals.GroupNames.{animalCategory}[{i}]";
                        if (!MonoSingleton<StringsController>.Instance.ContainsKey(key))
                            break;

                        names.Add(key);
                        i++;
                    }
                    _groupNameKeys[animalCategory] = names;
                }
            }
            // Shuffled name queues are rebuilt lazily per category. ClearGroupNameHistory needs
            // AnimalState, which is why Start reads it here.
            _groupNameKeysShuffled = new Dictionary<AnimalCategory, List<string>>();
            ClearGroupNameHistory();

            AnimalState.InitializeIfNeeded();


            _selectionHandler = MonoSingleton<SelectionHandler>.Instance;
        }

        public void Update()
        {
            // Runs before the logic gate, because a stuck AnimalMovingSelected would otherwise
            // keep CanUpdateLogic false.
            DeselectionSafetyCheck();
            
            if (!CanUpdateLogic)
                return;
            if (onlyRunWhenMapIsStable && !MonoSingleton<MapSyncController>.Instance.IsStable)
            {
                // Resetting the timer lets a run start on the first stable frame instead of
                // waiting out timeBetweenRuns.
                _lastRunTime = float.MinValue;
                UpdateViewAnimalGroups();
                return;
            }

            // A new run begins only when no run is in progress and the interval has passed.
            if (Time.time - _lastRunTime > timeBetweenRuns && _runCoro == null)
            {
                _runCoro = Run();
                _runStopwatch = new Stopwatch();
                _runFrames = 0;
            }

            if (_runCoro != null)
            {
                _runStopwatch.Start();
                // One step per frame. A finished coroutine is cleared so that the next interval
                // check can start a fresh run.
                if (!_runCoro.MoveNext())
                {
                    _runCoro = null;
                }
                _runStopwatch.Stop();
                _runFrames++;
                if (_runCoro == null)
                {
                    _runStopwatch = null;
                }

                // Updated on every step, including the last, so the next run waits timeBetweenRuns
                // after the final step of this one.
                _lastRunTime = Time.time;
            }

            UpdateViewAnimalGroups();

            // Starts the animal goal tutorial once the player is at tier 3 or above, has not
            // played it, has tutorials enabled, has no tier notification pending or showing, and
            // has more than 30% Tier3RecyclingProgress. These conditions are checked on every
            // logic frame.
            if (MonoSingleton<CampaignStateManager>.Instance.GameState.progressionState.ProgressionTier >= 3 && !MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedAnimalTutorialGoal && MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableTutorials && !MonoSingleton<ProgressionInterfaceHandler>.Instance.IsPendingOrShowingTierNotification && MonoSingleton<GameController>.Instance.GameState.progressionState.Tier3RecyclingProgress > 0.3f)
            {
                MonoSingleton<TutorialControllerAnimals>.Instance.StartAnimalTutorialGoal();
            }
        }

        void DeselectionSafetyCheck()
        {
            if (AnimalMovingSelected && _selectionHandler.CurrentlySelectedAbility == null)
            {
                AnimalMovingSelected = false;
            }
        }

        public ViewAnimalGroup GetViewAnimalGroup(AnimalGroup ag)
        {
            // Returns the view created by UpdateViewAnimalGroups. It can be null if that view
            // failed to spawn or has not been created yet.
            return _modelToView.GetDefault(ag);
        }

        GameObject GetOverheadBirdsPrefab()
        {
            // A mission-specific prefab takes priority over the inspector default.
            var prefab = MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.overheadBirdsPrefabOverride;
            if (prefab != null)
                return prefab;

            return defaultOverheadBirdsPrefab;
        }

        /// <summary>
        /// Spawns a bird flock on a 50-unit circle around the map centre and flies it through a
        /// point near the centre, so it crosses the map.
        /// </summary>
        public void SpawnOverheadBirds()
        {
            var prefab = GetOverheadBirdsPrefab();
            var startPos = GetOverheadBirdsStartPos();
            var parent = Instantiate(prefab, startPos, Quaternion.identity);
            var birds = parent.GetComponent<BirdFlock>();
            birds.FlyFromTo(GetOverheadBirdsStartPos(), GetOverheadBirdsEndPos(startPos));
        }
        
        Vector3 GetOverheadBirdsStartPos()
        {
            // Integer division, so for odd map sizes the centre is rounded down.
            var mapMid = new Vector3(GameConstants.MapSize / 2, 0, GameConstants.MapSize / 2);
            // The direction is random on the horizontal plane, scaled to 50 units, and the height
            // is fixed at 14.
            var randomDirection = RandomUtils.OnUnitCircleOnPlane(Vector3.up) * 50;
            var start = randomDirection + mapMid;
            return new Vector3(start.x, 14f, start.z);
        }

        /// <summary>
        /// Returns the point twice as far from start as a random point near the centre; the range
        /// is skewed, from -10 to +5 around the midpoint. Example: start (0,14,0) and point
        /// (60,14,60) give (120,14,120).
        /// </summary>
        Vector3 GetOverheadBirdsEndPos(Vector3 startPos)
        {
            float minus = 10f;
            float plus = 5f;
            // Integer division, the same as in GetOverheadBirdsStartPos.
            int mapMid = GameConstants.MapSize / 2;
            float endX = UnityEngine.Random.Range(mapMid - minus, mapMid + plus);
            float endZ = UnityEngine.Random.Range(mapMid - minus, mapMid + plus);
            var end = new Vector3(endX, 14f, endZ);
            var diff = end - startPos;
            var over = diff * 2;
            return startPos + over;
        }

        IEnumerator Run()
        {
            // Spawning can have coroutine delays
            IEnumerator spawnCoro = RunSpawning();
            // Steps RunSpawning inside this coroutine and yields a frame for each of its yields.
            // Territory updates and despawning therefore run only after spawning is done, on its
            // final frame.
            while (spawnCoro.MoveNext())
            {
                yield return null;
            }
            
            if (debugPrintSpawningInfo)
            {
                // Counts duplicate reasons and prints them, most frequent first. Three "at
                // capacity" entries print as "(3): Not spawning ...". The list is then cleared and
                // the next print is scheduled.
                if (Time.time >= _debugPrintSpawningInfoNextTime && _debugReasonsForNotSpawning.Count > 0)
                {
                    var stringLookup = new Dictionary<string, int>();
                    foreach (var reason in _debugReasonsForNotSpawning)
                    {
                        stringLookup[reason] = stringLookup.GetDefault(reason, 0) + 1;
                    }
                    var list = new List<KeyValuePair<string, int>>(stringLookup);
                    list.Sort((a, b) => b.Value.CompareTo(a.Value));
                    var sb = new System.Text.StringBuilder();
                    foreach (var kvp in list)
                    {
                        sb.Append($"\n({kvp.Value}): {kvp.Key}");
                    }
                    Debug.Log($"AnimalController not spawning reasons:{sb}\n");
                    _debugReasonsForNotSpawning.Clear();
                    _debugPrintSpawningInfoNextTime = Time.time + debugPrintSpawningInfoTime;
                }
            }
            else
            {
                // Keeps the reason list from growing while debug printing is off.
                _debugReasonsForNotSpawning.Clear();
            }

            // rerun calculations since there potentially have been changes
            var groups = AnimalState.GetGroups();
            foreach (var animalGroup in groups)
            {
                animalGroup.RunIdealConversion();
            }

            // Then run territory update
            RunTerritoryUpdates();

            // Then do despawning
            RunDespawning();

            // Some last updates after all state changes
            foreach (var animalGroup in AnimalState.GetGroups())
            {
                // Runs after spawning, territory changes and despawning, so each group sees the
                // final state of the run.
                animalGroup.UpdateRun();
            }
        }

        /// <summary>
        /// Gate that decides whether a type may spawn now. The checks run in order: capacity from
        /// mission data, per-type cooldown, free pass when the type has no groups, no Poor groups,
        /// the share of Adequate groups, and then before tier 3 the global and per-type group
        /// limits.
        /// </summary>
        bool DoSpawningDirectorCheck(AnimalGroupData agd)
        {
            var type = agd.type;
            int existing = AnimalState.GetGroupCountOfType(type);
            int requested = MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.animalsPresent.GetDefault(agd.type, 0);
            if (existing >= requested)
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: at capacity: {existing}/{requested}");
                }
                return false;
            }
            // Cooldown since this type's last spawn or despawn. Types with no recorded time pass.
            if (_lastSpawnedOrDespawnedTime.ContainsKey(type) && (Time.time - _lastSpawnedOrDespawnedTime[type] < agd.minTimeBetweenSpawns))
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: not enough time since (de)spawn");
                }
                return false;
            }

            // Allowed if there are no groups of this type yet
            if (existing <= 0)
                return true;

            int adequateGroupCount = 0;
            foreach (var animalGroup in AnimalState.GetGroupsOfType(type))
            {
                var happinessState = animalGroup.GetCurrentHappinessState();
                // Never allowed if we have any unhappy animals
                if (happinessState == Data.AnimalNeed.State.Poor)
                {
                    // Returns without recording a debug reason, unlike the other refusals.
                    return false;
                }
                if (happinessState == Data.AnimalNeed.State.Adequate)
                {
                    adequateGroupCount++;
                }
            }
            // Not allowed if more than 50% are adequate
            // Should always be allowed min for 1 animal
            if (existing >= 2 && adequateGroupCount > 0.5f * existing)
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: too many adequate groups of type: total={existing}, adequate={adequateGroupCount}");
                }
                return false;
            }

            
            // Stop spawning if we have a happy animal group count limit and we are above it
            var progressionState = MonoSingleton<CampaignStateManager>.Instance.GameState.progressionState;
            // From tier 3 onward, the group-count limits below no longer apply.
            if (progressionState.ProgressionTier >= 3)
            {
                return true;
            }
            float limit = Mathf.Ceil(spawningDirectorLimitPreT3Groups * progressionState.Tier3HappyAnimalGroupsTarget);
            if (AnimalState.GroupCount >= limit)
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: too close to pre-T3 group limit: {AnimalState.GroupCount}/{limit}");
                }
                return false;
            }
            // Stops one type from taking more than half of the pre-tier-3 limit. A limit of 8
            // blocks the type at 4 existing groups.
            if (existing >= 0.5f * limit)
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: potentially dominating: {existing}/{limit}");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the types in random order and stops after the first successful spawn, so a run
        /// adds at most one group. A frame is yielded after each type whose location search returns
        /// null, which spreads the costly searches over several frames.
        /// </summary>
        IEnumerator RunSpawning()
        {
            if (Time.time < _nextSpawnTime) yield break;

            // Shuffle spawning order
            _relevantAnimalTypes.Shuffle();

            foreach (var type in _relevantAnimalTypes)
            {
                var data = AnimalGroupFactory.GetAnimalGroupDataForType(type);
                if (data == null)
                    continue;

                if (!DoSpawningDirectorCheck(data))
                    continue;

                // Every invisible spawning need must be met. They are evaluated against
                // GameController's GameState.
                if (!ignoreTierRequirements && data.invisibleSpawningNeeds != null && data.invisibleSpawningNeeds.Length > 0)
                {
                    bool metTierReqs = true;
                    foreach (var req in data.invisibleSpawningNeeds)
                    {
                        if (!req.IsNeedMet(MonoSingleton<GameController>.Instance.GameState))
                        {
                            metTierReqs = false;
                            break;
                        }
                    }

                    // Missing tier requirements to spawn in
                    if (!metTierReqs)
                    {
                        if (debugPrintSpawningInfo)
                        {
                            _debugReasonsForNotSpawning.Add($"Not spawning {type}: invisible tier needs not satisfied");
                        }
                        continue;
                    }
                }
                // Missing non-territorial spawn needs
                if (!data.AreNonTerritoryNeedsMetForSpawning())
                {
                    if (debugPrintSpawningInfo)
                    {
                        _debugReasonsForNotSpawning.Add($"Not spawning {type}: non-territory spawning needs not met");
                    }
                    continue;
                }

                // Can return null even after finding a good tile, because FindSpawnLocation waits
                // for several attempts before committing to one.
                var location = FindSpawnLocation(data);
                if (location != null)
                {
                    SpawnNewAnimalGroup(data, location);
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Adds a new group at the given tile and records the spawn for both cooldowns. It also
        /// plays the placement sound and queues a discovery notification when needed.
        /// </summary>
        void SpawnNewAnimalGroup(AnimalGroupData data, Tile spawnLocation)
        {
            var group = AnimalGroupFactory.CreateAnimalGroup(data.type, spawnLocation);
            // Discovery is checked before DiscoverAnimal marks the type, so the notification is
            // queued only for the first group of a type the profile has never seen.
            if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AnimalDiscovered(data.type))
            {
                AnimalNotification.Instance.QueueNotification(group);
            }
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DiscoverAnimal(data.type);
            AnimalState.AddGroup(group);
            var pos = MonoSingleton<MapController>.Instance.GetGameplayTile(spawnLocation).transform.position;
            ScriptableObjectSingleton<AudioHolder>.Instance.PlayAnimalPlacementSound(data.type, pos);
            MarkSpawnOrDespawnTime(data.type);

            // Additional cool down after spawning
            if (minTimeBetweenSpawns > 0)
            {
                _nextSpawnTime = Time.time + minTimeBetweenSpawns;
            }
        }

        /// <summary>
        /// Each iteration picks a random Poisson sample and scans the filled circle around it. A
        /// sample is dropped if any tile in the circle already has a group of this type in range.
        /// Otherwise it keeps the allowed tiles that are safe, not sonic-pulsed and within the
        /// height band. The first such tile that can be expanded through and counts as need
        /// territory becomes the candidate, and territory needs are then checked on all kept tiles
        /// unless ignoreNeeds is set. Of the candidates, the one farthest from the nearest
        /// same-type group or weighted despawn site wins.
        /// </summary>
        Tile FindPotentialSpawnLocation(AnimalGroupData agd, bool ignoreNeeds = false)
        {
            var type = agd.type;
            
            var potentials = new HashSet<Tile>();
            for (int i = 0; i < searchIterations; i++)
            {
                // The int overload of Random.Range excludes the maximum, so the index stays inside
                // the list.
                var sampleIndex = Random.Range(0, _poissonSampleCoords.Count);
                var sample = _poissonSampleCoords[sampleIndex];
                var coords = sample;
                var foundTiles = new HashSet<Tile>();
                Tile foundTile = null;
                foreach (var c in CartesianUtils.GetFilledCircle(searchRadius, coords))
                {
                    var tileAtCoords = MapState.GetTile(c.x, c.y);
                    if (tileAtCoords != null)
                    {
                        bool foundAlready = tileAtCoords.HasAnimalGroupsOfTypeInRange(type);
                        if (foundAlready)
                        {
                            // Clearing foundTile makes the check after the loop skip this sample,
                            // even if tiles were collected before the conflict.
                            foundTile = null;
                            break;
                        }

                        if (!tileAtCoords.IsUnsafeForAnimals && !AnimalState.IsTileSonicPulsed(tileAtCoords))
                        {
                            if (tileAtCoords.HeightForAnimals >= agd.territory.ExpandHeightBottom && tileAtCoords.HeightForAnimals <= agd.territory.ExpandHeightTop)
                            {
                                if (agd.territory.IsAllowedType(tileAtCoords.type))
                                {
                                    foundTiles.Add(tileAtCoords);

                                    if (foundTile == null && agd.territory.IsExpandThrough(tileAtCoords.type) && agd.IsTerritoryTypeForNeed(tileAtCoords.type))
                                    {
                                        foundTile = tileAtCoords;
                                    }
                                }
                            }
                        }
                    }
                }

                if (foundTile != null)
                {
                    if (ignoreNeeds || agd.AreTerritoryBasedNeedsMetForSpawning(foundTiles))
                        potentials.Add(foundTile);
                }
            }

            Tile foundTileToSpawn = null;
            float maxDistance = float.MinValue;
            foreach (var t in potentials)
            {
                var point = new Vector3(t.x, 0f, t.z);
                // getting biggest distance for avoid animals

                var distance = GetDistanceToClosestAvoidance(point, type);

                // The comparison is strict. When there are no groups or despawn sites, every
                // distance is float.MaxValue, so the first candidate enumerated is kept.
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    foundTileToSpawn = t;
                }
            }

            return foundTileToSpawn;
        }

        void IncreaseSpawningFinishFactor(AnimalType type)
        {
            // Failures only count from tier 3 onward, so the finishing relaxations below apply
            // only then.
            if (MonoSingleton<CampaignStateManager>.Instance.GameState.progressionState.ProgressionTier >= 3)
            {
                _spawningAttemptFails[type] = _spawningAttemptFails.GetDefault(type, 0) + 1;
            }
        }

        /// <summary>
        /// Maps the fail count to 0..1. At or below the start bound it returns 0, at or above the
        /// end bound it returns 1, and in between it interpolates.
        /// </summary>
        float GetSpawningFinishFactor(AnimalType type)
        {
            var fails = _spawningAttemptFails.GetDefault(type, 0);
            if (fails <= spawningFailedAttemptsToLerpFinishingStart)
                return 0f;
            if (fails >= spawningFailedAttemptsToLerpFinishingEnd)
                return 1f;
            float lerp = (float)(fails - spawningFailedAttemptsToLerpFinishingStart) /
                         (float)(spawningFailedAttemptsToLerpFinishingEnd - spawningFailedAttemptsToLerpFinishingStart);
            return lerp;
        }

        public float GetSpawningNeedFactorToFinish(AnimalType type)
        {
            // Returns 1 with no failures and falls toward spawningNeedFactorToFinish. A finish
            // factor of 0.4 with 0.75 gives Lerp(1, 0.75, 0.4) = 0.9.
            return Mathf.Lerp(1f, spawningNeedFactorToFinish, GetSpawningFinishFactor(type));
        }

        float GetSpawningCheckTerritoryFactor(AnimalType type)
        {
            if (MonoSingleton<CampaignStateManager>.Instance.GameState.progressionState.ProgressionTier >= 3)
            {
                return spawningCheckTerritoryFactor * Mathf.Lerp(1f, spawningCheckTerritoryFactorFinishBonus,
                    GetSpawningFinishFactor(type));
            }

            return spawningCheckTerritoryFactor;
        }

        /// <summary>
        /// Records adequate-or-better candidate locations as attempts over several calls and
        /// returns a tile only when the batch resolves. Any other call returns null. A missing
        /// candidate or a predicted state below Adequate counts as a failure for the finish factor.
        /// </summary>
        Tile FindSpawnLocation(AnimalGroupData agd)
        {
            var type = agd.type;

            var potential = FindPotentialSpawnLocation(agd);
            if (potential != null)
            {
                // Flood-fill budget for the happiness prediction. If GetTerritoryMaxTilesBase
                // returned 20, with an Adequate factor of 1.5 and a check factor of 1.2 this gives
                // Ceil(36) = 36 tiles.
                int checkCellLimit = Mathf.CeilToInt(AnimalGroup.GetTerritoryMaxTilesBase(agd.territory.MaxTiles) * territoryMaxLimitFactorAdequate * GetSpawningCheckTerritoryFactor(type));
                var checkFill = agd.DoFloodFill(potential, checkCellLimit, null);

                float predictedHappiness = agd.CalculateNeedsAndHappiness(checkFill, null, out AnimalNeed.State predictedHappinessState, true);
                if (predictedHappinessState.IsAdequateOrBetter())
                {
                    List<AnimalSpawningAttempt> attempts;
                    if (!_spawningAttempts.TryGetValue(type, out attempts))
                    {
                        attempts = new List<AnimalSpawningAttempt>();
                        _spawningAttempts[type] = attempts;
                    }

                    attempts.Add(new AnimalSpawningAttempt
                    {
                        startTile = potential,
                        predictedHappiness = predictedHappiness,
                        predictedHappinessState = predictedHappinessState
                    });

                    // Attempts may come from earlier runs, so each start tile is checked again, in
                    // case its type has changed since it was recorded.
                    if (attempts.Count >= spawningAttemptsPerActualSpawn)
                    {

                        AnimalSpawningAttempt best = null;
                        foreach (var attempt in attempts)
                        {
                            if (agd.territory.IsExpandThrough(attempt.startTile.type) && agd.IsTerritoryTypeForNeed(attempt.startTile.type))
                            {
                                if (best == null)
                                {
                                    best = attempt;
                                }
                                else
                                {
                                    // When ideal spawning is allowed, or no first group has been
                                    // flagged yet, the happiest attempt wins. Otherwise the least
                                    // happy qualifying attempt wins, so the group starts short of
                                    // ideal. The flag is set as soon as a comparison takes this
                                    // branch, which happens once at least two attempts qualify.
                                    if (agd.allowIdealLocationSpawning || !AnimalState.hasSpawnedFirstAnimalGroup)
                                    {
                                        AnimalState.hasSpawnedFirstAnimalGroup = true;
                                        print("Try spawn ideal".Green());
                                        // Get the best ideal placement out
                                        if (attempt.predictedHappiness > best.predictedHappiness)
                                        {
                                            best = attempt;
                                        }
                                    }
                                    else
                                    {
                                        // Get the best NON-ideal placement out
                                        if (attempt.predictedHappiness < best.predictedHappiness)
                                        {
                                            best = attempt;
                                        }
                                    }
                                }
                            }
                        }

                        // The pick is accepted when it is not Ideal or the type allows ideal
                        // spawning. Otherwise attempts keep building up until the overtime total
                        // is reached, and then the best is taken even if it is Ideal, or nothing
                        // if none qualifies.
                        if ((best != null && (best.predictedHappinessState != AnimalNeed.State.Ideal || agd.allowIdealLocationSpawning)) || 
                            attempts.Count >= spawningAttemptsPerActualSpawn + spawningAttemptsPerActualSpawnOvertimeForIdeal)
                        {
                            var totalAttempts = attempts.Count;
                            attempts.Clear();
                            // The fail count resets whenever the batch resolves, including when no
                            // attempt qualified.
                            _spawningAttemptFails[type] = 0;

                            if (best != null)
                            {
                                Debug.Log($"Spawning animal group: {type}... state={best.predictedHappinessState}, happiness={best.predictedHappiness}, attempts={totalAttempts}");
                                return best.startTile;
                            }
                            else
                            {
                                if (debugPrintSpawningInfo)
                                {
                                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: all attempts have expired");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (debugPrintSpawningInfo)
                    {
                        _debugReasonsForNotSpawning.Add($"Not spawning {type}: location at ({potential.x},{potential.z}) does not meet territory needs: state={predictedHappinessState}, happiness={predictedHappiness}");
                    }

                    // A location was found but its predicted territory is below Adequate.
                    IncreaseSpawningFinishFactor(agd.type);
                }
            }
            else
            {
                if (debugPrintSpawningInfo)
                {
                    _debugReasonsForNotSpawning.Add($"Not spawning {type}: cannot find suitable location");
                }

                IncreaseSpawningFinishFactor(agd.type);
            }

            return null;
        }

        /// <summary>
        /// Records the current time for the per-type cooldown in DoSpawningDirectorCheck.
        /// </summary>
        void MarkSpawnOrDespawnTime(AnimalType type)
        {
            if (!_lastSpawnedOrDespawnedTime.ContainsKey(type))
            {
                _lastSpawnedOrDespawnedTime[type] = 0f;
            }

            _lastSpawnedOrDespawnedTime[type] = Time.time;
        }

        void RunTerritoryUpdates()
        {
            // Copy since they can change later
            var animalGroups = new List<AnimalGroup>(AnimalState.GetGroups());
            // A shuffled copy gives every group an equal chance to act first, and the copy stays
            // valid when groups are removed during the merge pass.
            animalGroups.Shuffle();

            // Find migrations or do territory growth
            foreach (var animalGroup in animalGroups)
            {
                // At most one group migrates per run, because the loop stops at the first
                // migration.
                if (animalGroup.RunTerritoryMigration())
                    break;
            }
            // Pairs found to overlap during expansion are collected first and merged afterwards,
            // so that expansion finishes for all groups before any group is removed.
            var expandTilesDict = new Dictionary<AnimalGroup, HashSet<AnimalGroup>>();
            foreach (var animalGroup in animalGroups)
            {
                animalGroup.RunTerritoryExpansion(out HashSet<AnimalGroup> overlapGroups);
                if (overlapGroups != null && overlapGroups.Count > 0)
                {
                    expandTilesDict[animalGroup] = overlapGroups;
                }
            }
            foreach (var kvp in expandTilesDict)
            {
                var animalGroup = kvp.Key;
                // Groups may already have been absorbed earlier in this pass.
                if (!AnimalState.ContainsGroup(animalGroup))
                    continue;
                foreach (var otherGroup in kvp.Value)
                {
                    if (!AnimalState.ContainsGroup(otherGroup))
                        continue;
                    // Check if they are actually overlapping as some may have been updated
                    if (animalGroup.TerritoryCount >= otherGroup.TerritoryCount && AnimalGroup.IsMergePossible(animalGroup, otherGroup))
                    {
                        Debug.Log($"Merging animal groups of type {animalGroup.type}...");
                        animalGroup.Absorb(otherGroup);
                        AnimalState.RemoveGroup(otherGroup, false);
                    }
                }
            }
            // Never merge while shrinking
            foreach (var animalGroup in animalGroups)
            {
                if (!AnimalState.ContainsGroup(animalGroup))
                    continue;
                // Shrinking runs in a separate pass after all merges.
                animalGroup.RunTerritoryShrinking();
            }
            // Should fix some broken tiles after merges and such
            foreach (var animalGroup in animalGroups)
            {
                if (!AnimalState.ContainsGroup(animalGroup))
                    continue;
                if (animalGroup.IsTerritoryDirty)
                    animalGroup.UpdateTerritoryIfDirty();
            }
        }

        /// <summary>
        /// Collects the groups that want to despawn. Normally all of them are removed and their
        /// despawn times recorded. In zen mode only those that also want to despawn in zen mode are
        /// removed, and the first remaining candidate gets one relocation try, after which the
        /// method returns.
        /// </summary>
        void RunDespawning()
        {
            var despawningCandidates = new List<AnimalGroup>();

            foreach (var animalGroup in AnimalState.GetGroups())
            {
                if (animalGroup.WantsToDespawnNow)
                    despawningCandidates.Add(animalGroup);
            }

            if (despawningCandidates.Count <= 0)
                return;
            
            if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode)
            {
                foreach (var animalGroup in despawningCandidates)
                {
                    Debug.Log($"Despawning animal group: {animalGroup.type}...");
                    MarkSpawnOrDespawnTime(animalGroup.type);
                    AnimalState.RemoveGroup(animalGroup, true);
                }
            }
            else
            {
                despawningCandidates.Shuffle();
                foreach (var animalGroup in despawningCandidates)
                {
                    if (animalGroup.WantsToDespawnNowEvenInZenMode)
                    {
                        Debug.Log($"Despawning animal group: {animalGroup.type}...");
                        MarkSpawnOrDespawnTime(animalGroup.type);
                        AnimalState.RemoveGroup(animalGroup, true);
                    }
                }

                // Process moves
                foreach (var animalGroup in despawningCandidates)
                {
                    if (AnimalState.ContainsGroup(animalGroup))
                    {
                        // Uses the same attempt-batching as spawning, so a relocation usually
                        // needs several runs and shares this type's attempt list with spawning.
                        var location = FindSpawnLocation(animalGroup.Data);
                        if (location != null)
                        {
                            animalGroup.Relocate(location);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shortest distance from the point to any same-type territory centre or to a
        /// recent despawn site, with despawn distances divided by searchAvoidDespawnFactor. Returns
        /// float.MaxValue when there is neither.
        /// </summary>
        float GetDistanceToClosestAvoidance(Vector3 point, AnimalType type)
        {
            float distance = float.MaxValue;

            foreach (var animalGroup in AnimalState.GetGroupsOfType(type))
            {
                float groupDistance = Vector3.Distance(point, animalGroup.TerritoryCenter.ToVector3XZ());
                if (distance > groupDistance)
                {
                    distance = groupDistance;
                }
            }
            if (searchAvoidDespawnFactor > 0f)
            {
                foreach (var despawnLocation in AnimalState.GetRecentDespawnLocationsOfType(type))
                {
                    float despawnDistance = Vector3.Distance(point, despawnLocation.ToVector3XZ()) / searchAvoidDespawnFactor;
                    if (distance > despawnDistance)
                    {
                        distance = despawnDistance;
                    }
                }
            }
            return distance;
        }



        /// <summary>
        /// Creates a view for each model group that lacks one. Then, if the dictionary has more
        /// entries than there are groups, it destroys the views of groups that no longer exist. The
        /// add loop runs first, so the dictionary already covers every live group, and a larger
        /// count can only mean stale entries.
        /// </summary>
        void UpdateViewAnimalGroups()
        {
            var groups = AnimalState.GetGroups();
            foreach (var group in groups)
            {
                if (!_modelToView.TryGetValue(group, out var view))
                {
                    _modelToView[group] = null;
                    var vag = ScriptableObjectSingleton<AnimalGroupsPrefabHolder>.Instance.SpawnAnimalGroup(group);
                    if (vag == null)
                    {
                        // The null view is still stored, so spawning is not retried every frame
                        // for this group.
                        Debug.LogError($"Cannot spawn ViewAnimalGroup for {group.type} group");
                    }

                    _modelToView[group] = vag;

                    // Checked each time a view is created. Once the intro has been played, the
                    // profile flag stops further starts.
                    if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedAnimalTutorialIntro && MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableTutorials)
                    {
                        MonoSingleton<TutorialControllerAnimals>.Instance.StartAnimalTutorialIntro();
                    }
                }
            }

            // Comparing counts avoids building the stale-entry copy on frames where nothing was
            // removed.
            if (AnimalState.GroupCount < _modelToView.Count)
            {
                // Need to sync them...
                var remainingGroups = new Dictionary<AnimalGroup, ViewAnimalGroup>(_modelToView);
                foreach (var group in AnimalState.GetGroups())
                {
                    remainingGroups.Remove(group);
                }

                foreach (var kvp in remainingGroups)
                {
                    if (kvp.Value != null)
                        Destroy(kvp.Value.gameObject);

                    _modelToView.Remove(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Returns the gameplay tiles of every territory that has a view entry, together with a
        /// tile-to-view lookup. Where territories overlap, the lookup keeps the group enumerated
        /// last, and a value may be null if that view failed to spawn.
        /// </summary>
        public HashSet<GameplayTile> GetTilesCoveredByAllAnimalGroups(out Dictionary<GameplayTile, ViewAnimalGroup> groupLookup)
        {
            groupLookup = new Dictionary<GameplayTile, ViewAnimalGroup>();
            var ret = new HashSet<GameplayTile>();

            var mapController = MonoSingleton<MapController>.Instance;
            foreach (var kvp in _modelToView)
            {
                var tiles = kvp.Key.GetTerritory();
                foreach (var tile in tiles)
                {
                    var gameplayTile = mapController.GetGameplayTile(tile);
                    groupLookup[gameplayTile] = kvp.Value;
                    ret.Add(gameplayTile);
                }
            }

            return ret;
        }

        /// <summary>
        /// Spawns a group at once. It skips the director check, the cooldowns, the needs and the
        /// attempt batching. The first path ignores territory needs but still avoids other groups'
        /// range. The fallback, or quickLocation, takes the first expand-through tile in map order.
        /// </summary>
        public void DebugForceSpawnGroup(AnimalType animalType, bool quickLocation = false)
        {
            var data = AnimalGroupFactory.GetAnimalGroupDataForType(animalType);

            if (!quickLocation)
            {
                var golden = FindPotentialSpawnLocation(data, true);
                if (golden != null)
                {
                    Debug.Log($"Debug spawning animal group: {animalType}...");
                    SpawnNewAnimalGroup(data, golden);
                    return;
                }
            }

            foreach (var tile in MapState.map)
            {
                if (data.territory.IsExpandThrough(tile.type))
                {
                    Debug.Log($"Debug spawning animal group: {animalType}...");
                    SpawnNewAnimalGroup(data, tile);
                    return;
                }
            }
        }

        [SerializeField] float debugPrintSpawningInfoTime = 10f;
        float _debugPrintSpawningInfoNextTime = float.MinValue;
        /// <summary>
        /// Reasons collected during a run when debugPrintSpawningInfo is on. Run prints and clears
        /// them.
        /// </summary>
        List<string> _debugReasonsForNotSpawning = new List<string>();

        private void OnDrawGizmosSelected()
        {
            // The sample list is null until Start has run, for example in the editor.
            if (_poissonSampleCoords == null)
            {
                return;
            }

            Gizmos.color = Color.red;
            foreach (var sample in _poissonSampleCoords)
            {
                Gizmos.DrawWireSphere(sample.ToVector3XZ(), 0.33f);
            }
        }

        /// <summary>
        /// Name keys per category, including "General", probed once from StringsController.
        /// </summary>
        static Dictionary<string, List<string>> _groupNameKeys;
        /// <summary>
        /// Per-category queues of name keys not yet handed out. They are consumed from the front
        /// and rebuilt when empty.
        /// </summary>
        Dictionary<AnimalCategory, List<string>> _groupNameKeysShuffled;
        /// <summary>
        /// Name keys already handed out, seeded with the names of live groups.
        /// </summary>
        List<string> _groupNameHistory;

        /// <summary>
        /// Builds the General keys plus the category's keys, removes the names used by live groups
        /// if asked, shuffles the result and stores it as the category's queue.
        /// </summary>
        List<string> SetupGroupNameKeysShuffled(AnimalCategory category, bool removeInUse = true)
        {
            var keys = new List<string>(_groupNameKeys["General"]);
            foreach (var key in _groupNameKeys[category.ToString()])
            {
                keys.Add(key);
            }

            // Remove already existing group animal group names
            if (removeInUse)
            {
                foreach (var animalGroup in AnimalState.GetGroups())
                {
                    keys.Remove(animalGroup.NameKey);
                }
            }

            keys.Shuffle();
            _groupNameKeysShuffled[category] = keys;
            return keys;
        }

        /// <summary>
        /// Resets history to the names of live groups only, so names from removed groups become
        /// available again.
        /// </summary>
        void ClearGroupNameHistory()
        {
            _groupNameHistory = new List<string>();
            foreach (var animalGroup in AnimalState.GetGroups())
            {
                _groupNameHistory.Add(animalGroup.NameKey);
            }
        }

        /// <summary>
        /// Takes keys from the front of the queue, skipping any in history. If the queue is empty
        /// it is rebuilt without in-use names. If it is still empty because every name is in use,
        /// it is rebuilt with them and duplicates are allowed. If all queued keys are already in
        /// history, history is reset and the first key of a fresh queue is returned.
        /// </summary>
        public string GetNextGroupNameKey(AnimalCategory category)
        {
            List<string> keys = _groupNameKeysShuffled.GetDefault(category);
            if (keys == null || keys.Count <= 0)
            {
                keys = SetupGroupNameKeysShuffled(category);
            }

            bool allowDupes = false;
            if (keys.Count <= 0)
            {
                Debug.LogError($"Out of names for {category} animal groups. Allowing dupes...");
                keys = SetupGroupNameKeysShuffled(category, false);
                allowDupes = true;
            }

            while (keys.Count > 0)
            {
                var key = keys[0];
                keys.RemoveAt(0);
                if (allowDupes || !_groupNameHistory.Contains(key))
                {
                    _groupNameHistory.Add(key);
                    return key;
                }
            }

            ClearGroupNameHistory();
            keys = SetupGroupNameKeysShuffled(category);
            var bestKey = keys[0];
            keys.RemoveAt(0);
            _groupNameHistory.Add(bestKey);
            return bestKey;
        }

        /// <summary>
        /// Clears both spawn cooldowns. Pending attempts and fail counts are left as they are.
        /// </summary>
        void DebugResetTimers()
        {
            _nextSpawnTime = float.MinValue;
            _lastSpawnedOrDespawnedTime?.Clear();
        }

        /// <summary>
        /// One recorded candidate start tile with the happiness predicted by flood-filling from it.
        /// FindSpawnLocation compares these records.
        /// </summary>
        class AnimalSpawningAttempt
        {
            public Tile startTile;
            public float predictedHappiness;
            public AnimalNeed.State predictedHappinessState;
        }
    }
}
