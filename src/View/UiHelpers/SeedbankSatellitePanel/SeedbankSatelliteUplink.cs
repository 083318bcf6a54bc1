/*
 * Runs the seedbank satellite panel. It shows a map for the selected mission that has a satellite,
 * turns the map image's position into an isometric grid cell, and counts tracked tile types inside
 * a circular probe area around that cell. Launching a probe adds those counts to the seedbank
 * state and adds currency. Init builds one biome row per mission and loads each mission's map
 * image from saved data or from a fallback text asset, and Update recounts whenever the targeted
 * cell changes. Show runs Init, enables camera views for queued missions and refreshes the map;
 * _currentMissionIndex points into the saved MissionsWithSatellites list, with -1 meaning no
 * satellite.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Lib.InteractionModes;
using Model;
using Model.Buildings.Tier3;
using Model.Commands;
using static Model.State.SeedbankState;
using Newtonsoft.Json;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Data;
using View.Effects;
using View.Handlers;
using MonoUtils = Utils.MonoBehaviourMethodExtensions.MonoUtils;
using AudioHolder = Data.AudioHolder;
using Type = Model.Type;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    /// <summary>
    /// A singleton MonoBehaviour that also takes pointer clicks, so that a click landing on the
    /// background image closes the panel.
    /// </summary>
    public class SeedbankSatelliteUplink : MonoSingleton<SeedbankSatelliteUplink>, IPointerClickHandler
    {
        [SerializeField] private SeedbankRegionBiomesRow biomeRowPrefab;
        [SerializeField] private SeedbankProbeInfoRow probeInfoRowPrefab;
        [SerializeField] private Sprite blankSprite;
        /// <summary>
        /// Radius in grid cells, passed to CartesianUtils.GetFilledCircle around the targeted cell
        /// to pick the cells a probe counts.
        /// </summary>
        [SerializeField] private int probeRadius;
        [SerializeField] private GameObject perspectiveCameraParent;
        [SerializeField] private Camera perspectiveCamera;
        [SerializeField] private Canvas uiCanvas;
        [SerializeField] private TextMeshProUGUI currentRegionText;
        [SerializeField] private TextMeshProUGUI currentRegionTextCam;
        [SerializeField] private TextMeshProUGUI probeInfoPanelHeading;
        [SerializeField] private TextMeshProUGUI seedbankBiomePanelHeading;
        [SerializeField] private TextMeshProUGUI mapOffText;
        [SerializeField] private TextMeshProUGUI recallSatelliteLabel;
        
        private StringLookup currentRegionStringLookup;
        private StringLookup probeInfoPanelHeddingStringLookup;
        private StringLookup seedbankBiomePanelHeadingStringLookup;
        private StringLookup mapOffTextStringLookup;

        [SerializeField] private Transform biomeGoalParent;
        [SerializeField] private Transform probeInfoParent;
        [SerializeField] private Image mapImage;
        [SerializeField] public int leafTornadoOffset = 40;
        /// <summary>
        /// Read by index alongside _missions in InitSeedStorageBiomes, so it needs at least as many
        /// entries as _missions has (four).
        /// </summary>
        [SerializeField] private List<Image> regionIconsForSeedStore;
        [SerializeField] private PhysicalScreen mapScreen;
        [SerializeField] private PhysicalScreen scanScreen;
        [SerializeField] private GameObject mainBody;
        [SerializeField] private GameObject recallButtonCap;
        [SerializeField] private ParticleSystem pingParticles;
        [SerializeField] private Image background;
        /// <summary>
        /// The fallback assets are used by LoadMissionImages only when the seedbank state holds no
        /// saved image data for that mission.
        /// </summary>
        [SerializeField] private TextAsset temperateFallback;
        [SerializeField] private TextAsset tropicalFallback;
        [SerializeField] private TextAsset polarFallback;
        
        private Type[] _types;
        /// <summary>
        /// Compared with _prevCoords each frame, so probe counts and rows are rebuilt only when the
        /// targeted cell changes.
        /// </summary>
        private Vector2Int _targetedCoords;
        private Vector2Int _prevCoords;
        /// <summary>
        /// Maps each tracked type to its summed amount inside the probe circle.
        /// UpdateCountsInProbeRange rebuilds it, and both the info rows and PressLaunchProbe read
        /// it.
        /// </summary>
        private Dictionary<Type, int> _probeCounts;
        
        private Dictionary<Mission, SeedbankRegionBiomesRow> _biomeGoalIcons;
        /// <summary>
        /// Index into the saved MissionsWithSatellites list. It is -1 when no mission has a
        /// satellite, which stops Update and the cycle methods.
        /// </summary>
        private int _currentMissionIndex;
        private Texture2DWithTypeArray _currentMap;

        /// <summary>
        /// A per-mission set copied from each biome row's TrackedTypes, used for fast membership
        /// checks while counting cells.
        /// </summary>
        private Dictionary<Mission, HashSet<Type>> _trackedTypes;
        
        private Dictionary<Mission, Texture2DWithTypeArray> _missionImages;
        
        /// <summary>
        /// The order matters: entry i is paired with regionIconsForSeedStore[i], and
        /// TurnOnMissionScreens switches on the screens of a mission and of every mission before it
        /// in this order.
        /// </summary>
        private Mission[] _missions = 
            { Mission.TemperateRiver, Mission.TropicalIsland, Mission.PolarVolcano, Mission.CoastalCity };

        /// <summary>
        /// Missions whose camera view is enabled on the next Show. Init fills it from saved state,
        /// UnlockMissionView adds to it, and AssignGuid replaces it.
        /// </summary>
        public List<Mission> toEnableWhenNextOpen = new();

        /// <summary>
        /// Set to the current mission after a probe that added seeds, and reset to None on each
        /// Show.
        /// </summary>
        private Mission _collectedSeedsFrom;
        
        /// <summary>
        /// Counts down in Update while a mission is selected. PressLaunchProbe ignores presses
        /// while it is above zero, which gives a two-second cooldown.
        /// </summary>
        private float _timeoutProbeButton;

        private StringsController stringsController;

        public bool IsHidden => !gameObject.activeInHierarchy;
        
        /// <summary>
        /// The string lookups are created here because InitTexts, run from Init, calls
        /// UpdateKeyAndRefresh on them.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            InitStringLookUps();
        }

        /// <summary>
        /// Start and Show both call Init, and the _isInitialised flag makes every call after the
        /// first do nothing.
        /// </summary>
        private void Start()
        {
            Init();
        }

        private void InitStringLookUps()
        {
            currentRegionStringLookup =
                MonoUtils.GetOrCreateStringLookup(currentRegionText);
            probeInfoPanelHeddingStringLookup =
                MonoUtils.GetOrCreateStringLookup(probeInfoPanelHeading);
            seedbankBiomePanelHeadingStringLookup =
                MonoUtils.GetOrCreateStringLookup(seedbankBiomePanelHeading);
            mapOffTextStringLookup =
                MonoUtils.GetOrCreateStringLookup(mapOffText);
        }

        private bool _isInitialised;
        public void Init()
        {
            if (!_isInitialised)
            {
                InitTexts();
                InitSeedStorageBiomes();
                // Starts at -1 (no satellite) and becomes 0 only when the saved list has at least
                // one mission.
                _currentMissionIndex = -1;
                // Failures while reading saved state are logged instead of thrown, so the mission
                // images below still load.
                try
                {
                    if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites != null &&
                        CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Count >
                        0)
                    {
                        _currentMissionIndex = 0;
                        // Queues every saved satellite mission, so the first Show enables all
                        // their camera views.
                        toEnableWhenNextOpen.AddRange(CampaignStateManager.Instance.PlayerProfileState.seedbankState
                            .MissionsWithSatellites);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

                var _ = Instance;
                LoadMissionImages();
                _isInitialised = true;
            }
        }
        
        /// <summary>
        /// Rebuilds the image dictionary from scratch, preferring saved image data over the
        /// fallback asset for each mission.
        /// </summary>
        private void LoadMissionImages()
        {
            _missionImages = new Dictionary<Mission, Texture2DWithTypeArray>();
            
            foreach (var mission in _missions)
            {
                var res = CampaignStateManager.Instance.PlayerProfileState.seedbankState.GetMissionImageData(mission);

                if (res != null)
                {
                    _missionImages[mission] = Texture2DWithTypeArray.FromMissionImageData((MissionImageData)res);
                }
                else
                {
                    switch (mission)
                    {
                        case Mission.TemperateRiver:
                            _missionImages[mission] = Texture2DWithTypeArray.FromStringAsset(temperateFallback.text);
                            break;
                        case Mission.TropicalIsland:
                            _missionImages[mission] = Texture2DWithTypeArray.FromStringAsset(tropicalFallback.text);
                            break;
                        case Mission.PolarVolcano:
                            _missionImages[mission] = Texture2DWithTypeArray.FromStringAsset(polarFallback.text);
                            break;
                        case Mission.CoastalCity:
                            // CoastalCity has no fallback asset, so it gets a default entry;
                            // EnableCameraViewForMission replaces it with a live MapCapture
                            // whenever that view is enabled.
                            _missionImages[mission] = default;
                            break;
                    }
                }
            }
        }

        private void Update()
        {
            // Everything below runs only while a mission is selected, including the probe cooldown
            // countdown.
            if (_currentMissionIndex >= 0)
            {
                // The map image's local position decides which grid cell lies under the probe.
                _targetedCoords = ConvertMapImageCoordsToIsoCoords(mapImage.transform.localPosition);

                if (_targetedCoords != _prevCoords)
                {
                    UpdateCountsInProbeRange(_targetedCoords);
                    UpdateProbeInfoInterface();
                }

                _prevCoords = _targetedCoords;
                _timeoutProbeButton -= Time.deltaTime;
                
                
                // The recall label gets its text only while the seedbank is full, and is empty
                // otherwise; it is set again every frame.
                var fullCondition = CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull();
                recallSatelliteLabel.text = fullCondition
                    ? StringsController.Instance.GetStringOrDefault("Ui.SeedbankInterface.RecallSatellite")
                    : "";
                recallSatelliteLabel.font = StringsController.Instance.GetFontForType(FontTypes.Medium);
            }
        }

        private void InitTexts()
        {
            probeInfoPanelHeddingStringLookup.UpdateKeyAndRefresh("Ui.SeedbankInterface.ProbeInfoHeading");
            seedbankBiomePanelHeadingStringLookup.UpdateKeyAndRefresh("Ui.SeedbankInterface.BiomePanelHeading");
            mapOffTextStringLookup.UpdateKeyAndRefresh("Ui.SeedbankInterface.MapScreenOffText");
        }

        /// <summary>
        /// Clears any old rows, then instantiates one biome row for each mission in _missions
        /// order.
        /// </summary>
        private void InitSeedStorageBiomes()
        {
            foreach (Transform child in biomeGoalParent)
            {
                Destroy(child.gameObject);
            }
            
            _biomeGoalIcons = new();
            _trackedTypes = new();
            var i = 0;
            foreach(var mission in _missions)
            {
                var icon = Instantiate(biomeRowPrefab, biomeGoalParent);
                icon.Init(mission, regionIconsForSeedStore[i]);
                _biomeGoalIcons[mission] = icon;
                // A copy of the row's tracked types, so lookups during counting don't go back
                // through the row.
                _trackedTypes[mission] = new(icon.TrackedTypes);

                foreach (var type in icon.TrackedTypes)
                {
                    CampaignStateManager.Instance.PlayerProfileState.seedbankState.AddSeedsForBiome(type, 0);
                }
                i++;
            }
        }

        /// <summary>
        /// Counts tracked types in the probe circle around center. A cell whose type is tracked
        /// adds 1 to that type. An untracked type is passed to the progression state, and when the
        /// map it returns contains that type as a key, the first tracked key found counts with its
        /// multiplier. For example, a map of {X:1, Y:3} for cell type X with only Y tracked adds 3
        /// to Y. Type.None never counts.
        /// </summary>
        private void UpdateCountsInProbeRange(Vector2Int center)
        {
            // The counts are reset before the early return, so a panel with no mission shows no
            // rows instead of old ones.
            _probeCounts = new();
            // With no satellite yet (no current mission) the probe has nothing in range.
            if (!_trackedTypes.ContainsKey(GetCurrentMissionFromIndex())) return;
            var cellsInRange = CartesianUtils.GetFilledCircle(probeRadius, center);
            foreach (var cell in cellsInRange)
            {
                var type = _currentMap.GetTypeAt(cell);
                var currentMission = GetCurrentMissionFromIndex();
                var hasType = _trackedTypes[currentMission].Contains(type);
                var ammount = 1;
                var actualType = type;
                
                if (!hasType)
                {
                    // it's possible that this type has a multi_type_crystal or a wildcard.
                    var typesAndMultipliers =
                        GameController.Instance.GameState.progressionState.GetTypesAndMultipliersForInputType(type);
                    // The multiplier lookup is used only when its result also lists the cell's own
                    // type as a key.
                    if (typesAndMultipliers != null && typesAndMultipliers.Keys.Contains(type))
                    {
                        // Entries are checked in enumeration order, and the first tracked one
                        // wins.
                        foreach (var (multiType, multiType_amount) in typesAndMultipliers)
                        {
                            if (_trackedTypes[currentMission].Contains(multiType))
                            {
                                hasType = true;
                                actualType = multiType;
                                ammount = multiType_amount;
                                break;
                            }
                        }
                    } 
                }
                
                if (type != Type.None && hasType)
                {
                    if (!_probeCounts.ContainsKey(actualType))
                    {
                        _probeCounts[actualType] = 0;
                    }
                    _probeCounts[actualType] += ammount;
                }
            }
        }

        /// <summary>
        /// Destroys the old rows and shows at most four probe counts, largest first.
        /// OrderByDescending is stable, so tied counts keep the dictionary's enumeration order.
        /// </summary>
        private void UpdateProbeInfoInterface()
        {
            var probesLeft = 4; // hard cap
            foreach (Transform child in probeInfoParent)
            {
                Destroy(child.gameObject);
            }

            foreach (var pair in _probeCounts.OrderByDescending(kvp => kvp.Value))
            {
                if (probesLeft <= 0)
                {
                    return;
                }
                var probeInfoRow = Instantiate(probeInfoRowPrefab, probeInfoParent);
                // Each row gets the type, its counted amount and a fixed 100.
                probeInfoRow.Init(pair.Key, pair.Value, 100);
                probesLeft--;
            }
        }

        /// <summary>
        /// Adds each counted amount to the seedbank, plays the seed animations, and credits
        /// currency.
        /// </summary>
        public void PressLaunchProbe()
        {
            if (_timeoutProbeButton > 0)
            {
                return;
            }
            
            // The cooldown starts before the mission check, so a press with no mission selected
            // also blocks presses for two seconds.
            _timeoutProbeButton = 2f;
            
            var currentMission = GetCurrentMissionFromIndex();
            if (currentMission == Mission.None)
            {
                return;
            }
            var endProbeAnimationDurationSeconds = 2f;
            var totalSeedsAdded = 0;
            
            // Only types tracked by the current mission's row and still under 100 stored are
            // added. The full amount is added even when it passes 100, so 95 plus 8 gives 103.
            foreach (var (type, amount) in _probeCounts)
            {
                if (_biomeGoalIcons[currentMission].TrackedTypes.Contains(type) && CampaignStateManager.Instance
                        .PlayerProfileState.seedbankState.GetCountForBiome(type) < 100)
                {
                    CampaignStateManager.Instance.PlayerProfileState.seedbankState.AddSeedsForBiome(type, amount);
                    totalSeedsAdded += amount;
                    // Two animations run per type: from the satellite body to the biome icon, then
                    // from that icon to a world point below the UI resource origin.
                    ResourceTornadoHandler.Instance.SendResourcesFromAtoB(ConvertCameraCoords(mainBody.transform.position),
                        ConvertCameraCoords(_biomeGoalIcons[currentMission].IconForType(type).transform.position));
                    
                    var uiPos = ResourceTornadoHandler.Instance.resourceOriginOnUi.GetComponent<RectTransform>().position;
                    // For ScreenToWorldPoint the z value is the distance from the camera, so the
                    // target sits 20 units in front of the perspective camera.
                    uiPos.z = 20; 
                    var fakeTurnCounterPos = perspectiveCamera.ScreenToWorldPoint(uiPos);

                    ResourceTornadoHandler.Instance.SendResourcesFromAtoBLots(
                        ConvertCameraCoords(_biomeGoalIcons[currentMission].IconForType(type).transform.position),
                        fakeTurnCounterPos, endProbeAnimationDurationSeconds);
                }
            }

            // Currency is twice the seeds added, so 12 seeds give 24 currency.
            totalSeedsAdded *= 2;
            if (totalSeedsAdded > 0)
            {
                _collectedSeedsFrom = currentMission;
                var previousCurrency = GameController.Instance.GameState.currency;
                // A command with no deltas that only changes currency, marked as not coming from
                // the player.
                Command modifySeedCommand = new Command(new List<Delta>())
                {
                    currencyDelta = totalSeedsAdded,
                    isPlayerCommand = false
                };
                GameController.Instance.ExecuteCommand(modifySeedCommand);
                UIHandler.Instance.undoButton.Hide(false, false);
                // give it a little time to travel to make it look slightly realistic
                UIHandler.Instance.CountDownUpBy(previousCurrency,
                    0, totalSeedsAdded, 0, 2f, endProbeAnimationDurationSeconds);
            }
            
            pingParticles.Play();
            ScriptableObjectSingleton<AudioHolder>.Instance.seedbankScan.Play();
            // Rebuilds the info rows from the same _probeCounts used above.
            UpdateProbeInfoInterface();
            
            // When this probe filled the seedbank, the recall button cap rotates to -100 degrees
            // on X over three seconds and a cover-open sound plays.
            if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull())
            {
                recallButtonCap.transform.DOLocalRotateQuaternion(Quaternion.Euler(-100, 0, 0), 3f).SetEase(Ease.InOutSine);
                ScriptableObjectSingleton<AudioHolder>.Instance.buttonCoverOpen.Play();
            }
            
            // Saves after every press that got past both the cooldown and the mission check.
            CampaignStateManager.Instance.AutosaveCurrentGameState();
        }

        /// <summary>
        /// Does nothing unless the seedbank is full. When it is, it places a FallenSatellite
        /// building, removes the SeedbankUplink power button if present, and closes the panel.
        /// </summary>
        public void PressRecallSatellite()
        {
            if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull())
            {
                var satellite = (FallenSatellite) Model.Buildings.BuildingFactory.CreateBuilding(Type.FallenSatellite);
                GameController.Instance.PlaceBuilding(satellite, 
                    isLoadingFromSave:false, 
                    playPlacementEffects:true, 
                    isPlayerCommand:true,
                    currencyDeltaModifier:-1);
                if (UIHandler.Instance.GetPower(Power.SeedbankUplink))
                {
                    UIHandler.Instance.RemovePowerButton(Power.SeedbankUplink);
                }
                Hide();
            }
        }

        /// <summary>
        /// Returns the point halfway between input and the perspective camera. A camera at (0,10,0)
        /// and input (0,0,0) give (0,5,0). The debug ray shows in the editor for ten seconds.
        /// </summary>
        private Vector3 ConvertCameraCoords(Vector3 input)
        {
            var directionToLookAt = (perspectiveCamera.transform.position - input) * 0.5f;
            Debug.DrawRay(input, directionToLookAt, Color.red, 10f);
            
            return input + directionToLookAt;
        }

        private bool CheckEnableSatellitesCondition()
        {
            return false;
        }

        /// <summary>
        /// A mission already in the saved list is ignored. Otherwise it is saved and queued, and
        /// its view turns on at the next Show.
        /// </summary>
        public void UnlockMissionView(Mission mission)
        {
            if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Contains(mission)) return;
            CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Add(mission);
            toEnableWhenNextOpen.Add(mission);
        }

        /// <summary>
        /// Selects the mission by its position in the saved list. IndexOf gives -1 for a mission
        /// missing from the list, which stops Update.
        /// </summary>
        private void EnableCameraViewForMission(Mission mission)
        {
            _currentMissionIndex = CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites
                .IndexOf(mission);
            
            if (mission == Mission.CoastalCity)
            {
                // CoastalCity's map is captured live each time its view is enabled, not loaded
                // from saved data.
                _missionImages[mission] = MapCapture.Instance.Capture();
            }
            
            TurnOnMissionScreens(mission);
            UpdateMapWindow();
        }

        /// <summary>
        /// Wraps to the first mission past the end: with three missions, index 2 becomes 0. Nothing
        /// happens while no mission is selected.
        /// </summary>
        public void CycleMissionsForward()
        {
            if (_currentMissionIndex < 0)
            {
                return;
            }
            _currentMissionIndex++;

            if (_currentMissionIndex >= CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Count)
            {
                _currentMissionIndex = 0;
            }

            UpdateMapWindow();
        }

        /// <summary>
        /// Wraps to the last mission below zero: index 0 becomes Count - 1.
        /// </summary>
        public void CycleMissionsBackwards()
        {
            if (_currentMissionIndex < 0)
            {
                return;
            }
            _currentMissionIndex--;

            if (_currentMissionIndex < 0)
            {
                _currentMissionIndex = CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Count - 1;
            }

            UpdateMapWindow();
        }

        /// <summary>
        /// With no satellites it shows the no-signal text and a blank sprite. Otherwise it sets the
        /// camera label and region name and swaps in the mission's map. Either way it recomputes
        /// the target cell and rebuilds the probe rows.
        /// </summary>
        private void UpdateMapWindow()
        {
            if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Count <= 0)
            {
                currentRegionStringLookup.UpdateKeyAndRefresh(string.Empty);
                currentRegionText.text = StringsController.Instance.GetStringOrDefault("Ui.SeedbankInterface.NoSignal");
                mapImage.sprite = blankSprite;
            }
            else
            {
                var mission = GetCurrentMissionFromIndex();
                var _= string.Format(StringsController.Instance.GetStringOrDefault("Ui.SeedbankInterface.Camera"),
                    StringsController.Instance.GetStringOrDefault($"Mission.{mission.ToString()}.Name"));
                currentRegionTextCam.text = string.Format(StringsController.Instance.GetStringOrDefault("Ui.SeedbankInterface.Camera"),
                    StringsController.Instance.GetStringOrDefault($"Mission.{mission.ToString()}.Name"));
                // SetUpFont returns the text component, which is stored back into the field.
                currentRegionTextCam = StringsController.Instance.SetUpFont(currentRegionTextCam);
                currentRegionStringLookup.UpdateKeyAndRefresh($"Mission.{mission.ToString()}.Name");
                UpdateMapImage(mission);
            }

            _targetedCoords = ConvertMapImageCoordsToIsoCoords(mapImage.transform.localPosition);
            UpdateCountsInProbeRange(_targetedCoords);
            UpdateProbeInfoInterface();
        }

        /// <summary>
        /// Returns None when the index is -1, when the saved list is null or when the index is out
        /// of range. Any exception is logged and also gives None.
        /// </summary>
        private Mission GetCurrentMissionFromIndex()
        {
            try
            {
                if (_currentMissionIndex < 0)
                {
                    return Mission.None;
                }
                if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites == null)
                {
                    return Mission.None;
                }
                if (CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites.Count <=
                    _currentMissionIndex)
                {
                    return Mission.None;
                }
                return CampaignStateManager.Instance.PlayerProfileState.seedbankState.MissionsWithSatellites[_currentMissionIndex];
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return Mission.None;
            }
        }

        /// <summary>
        /// The map screen turns on with the big flag set, and the scan screen without it. Biome
        /// screens turn on cumulatively in _missions order, so PolarVolcano turns on the
        /// TemperateRiver, TropicalIsland and PolarVolcano screens.
        /// </summary>
        private void TurnOnMissionScreens(Mission mission)
        {
            mapScreen.TurnOn(true, 1f);
            scanScreen.TurnOn(false, 2f);

            switch (mission)
            {
                case Mission.TemperateRiver:
                    _biomeGoalIcons[Mission.TemperateRiver].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    break;
                case Mission.TropicalIsland:
                    _biomeGoalIcons[Mission.TemperateRiver].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.TropicalIsland].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    break;
                case Mission.PolarVolcano:
                    _biomeGoalIcons[Mission.TemperateRiver].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.TropicalIsland].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.PolarVolcano].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    break;
                case Mission.CoastalCity:
                    _biomeGoalIcons[Mission.TemperateRiver].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.TropicalIsland].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.PolarVolcano].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    _biomeGoalIcons[Mission.CoastalCity].GetComponent<PhysicalScreen>().TurnOn(big: false, 3f);
                    break;
            }
        }

        /// <summary>
        /// Puts back the default interaction mode, turns the air recycler back on when one exists,
        /// and plays the put-away sound.
        /// </summary>
        public void Hide()
        {
            GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
            // dirty, but quick: recycler has to be turned on once we close the seedbank
            if (GameController.Instance.airRecycler != null)
            {
                GameController.Instance.airRecycler.gameObject.SetActive(true);
            }
            ScriptableObjectSingleton<AudioHolder>.Instance.putAway.Play();
        }

        /// <summary>
        /// Init runs first because EnableCameraViewForMission uses _biomeGoalIcons and
        /// _missionImages. Queued missions are enabled in order, so the last one queued stays
        /// selected.
        /// </summary>
        public void Show()
        {
            Init();
            GameController.Instance.ChangeInteractionMode<SeedbankInteractionMode>(true);
            _collectedSeedsFrom = Mission.None;
            // dirty, but quick: recycler has to be turned off while in seedbank
            if (GameController.Instance.airRecycler != null)
            {
                GameController.Instance.airRecycler.gameObject.SetActive(false);
            }

            foreach (var mission in toEnableWhenNextOpen)
            {
                EnableCameraViewForMission(mission);
            }

            // Runs once more after the loop, so the map window also refreshes when nothing is
            // queued.
            UpdateMapWindow();
            ScriptableObjectSingleton<AudioHolder>.Instance.pickUp.Play();
        }

        /// <summary>
        /// Scales the local position to a 4096-wide reference, then reverses the isometric
        /// projection. Tile width is the sprite width divided by MapSize, and tile height also
        /// comes from the sprite width with a 0.688 factor. The result is negated and offset by
        /// half the map, so position (0,0) maps to cell (MapSize/2, MapSize/2) using integer
        /// division.
        /// </summary>
        private Vector2Int ConvertMapImageCoordsToIsoCoords(Vector2 mapImageCoords)
        {
            var viewSize = 
                4096f / (mapImage.rectTransform.GetLocalWidth()) ;
            
            mapImageCoords *= viewSize;
            
            var width = mapImage.sprite.rect.width / GameConstants.MapSize;
            var height = mapImage.sprite.rect.width / (GameConstants.MapSize * 0.688f);
            
            var x = Mathf.RoundToInt(mapImageCoords.y / height + mapImageCoords.x / (2f * width)) * -1 + GameConstants.MapSize / 2; 
            var y = Mathf.RoundToInt(mapImageCoords.y / height - mapImageCoords.x / (2f * width)) * -1 + GameConstants.MapSize / 2; 

            return new Vector2Int(x, y);
        }

        /// <summary>
        /// Does nothing for a mission with no entry in _missionImages, which leaves the previous
        /// map and counts in place.
        /// </summary>
        private void UpdateMapImage(Mission currentMission)
        {
            if (_missionImages.ContainsKey(currentMission))
            {
                _currentMap = _missionImages[currentMission];
                mapImage.sprite = _currentMap.Sprite;
                _targetedCoords = ConvertMapImageCoordsToIsoCoords(mapImage.transform.localPosition);
                UpdateCountsInProbeRange(_targetedCoords);
            }
        }

        /// <summary>
        /// Only clicks whose raycast hits the background object itself close the panel; clicks on
        /// child elements don't.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.gameObject == background.gameObject)
            {
                Hide();
            }
        }

        /// <summary>
        /// Builds a sprite covering the whole texture with a centred pivot, then turns on the map,
        /// scan and every biome screen with 0 as the numeric argument.
        /// </summary>
        private void LoadTextAsset(TextAsset textAsset)
        {
            _currentMap = Texture2DWithTypeArray.FromStringAsset(textAsset.text);
            var tex = _currentMap.Texture2D;
            
            mapImage.sprite = Sprite.Create(
                tex, 
                new Rect(0, 0,
                    tex.width, tex.height),
                new Vector2(.5f, .5f));
            
            mapScreen.TurnOn(true, 0);
            scanScreen.TurnOn(false, 0);
            foreach (var goal in _biomeGoalIcons.Values)
            {
                goal.GetComponent<PhysicalScreen>().TurnOn(false, 0);
            }
        }

        /// <summary>
        /// Loads mission image data through the debug loader. On success it reloads all images and
        /// makes that mission the only one queued for the next Show.
        /// </summary>
        private void AssignGuid(string guid)
        {
            var result = CampaignStateManager.Instance.PlayerProfileState.seedbankState.DebugLoadAndAssignMissionImage(guid);

            if (result != null)
            {
                LoadMissionImages();
                toEnableWhenNextOpen = new(){((MissionImageData)result).mission};
            }
        }
    }
}
