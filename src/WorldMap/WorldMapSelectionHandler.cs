/*
 * Singleton that gathers every WorldMapMission in the scene on Awake and, on Start, groups their
 * render marker transforms by region and creates one progress label per region on the map info
 * canvas. Regions are ordered by the average height of their markers. Each frame, each region's
 * label is positioned at that average and shown only when the average faces Vector3.back closely
 * enough, labels are enabled and no end-game sequence is running. Other code looks up map missions
 * by Mission to change their interactable, locked and light beam state.
 */
using System.Collections.Generic;
using Model;
using UnityEngine;
using Utils;
using View.UiHelpers;
using WorldMap.UiHelpers;
using System.Linq;

namespace WorldMap {
    public class WorldMapSelectionHandler : MonoSingleton<WorldMapSelectionHandler> {
        [SerializeField] private RegionProgressLabel regionProgressLabelPrefab;
        [SerializeField] private MissionInfoPopup missionInfoPopup;
        /// <summary>
        /// Threshold for the dot product of the normalized average marker position with
        /// Vector3.back. An average of (0,0,-5) gives 1 and shows the label, while (3,0,0) gives 0
        /// and hides it.
        /// </summary>
        [SerializeField] private float dotTarget = .35f;
        public bool showLabels = true;

        public MissionInfoPopup MissionInfoPopup => missionInfoPopup;
        public WorldMapMission SelectedMission { get; private set; }
        public bool InfoIsShowing { get; set; }

        private WorldMapMission[] _mapMissions;

        private Dictionary<Region, RegionProgressLabel> _progressLabels;
        /// <summary>
        /// Holds the markers of all missions in each region, so a region's average position spans
        /// every one of its missions.
        /// </summary>
        private Dictionary<Region, List<Transform>> _regionMapTransforms;
        /// <summary>
        /// Regions in ascending order of average marker y. The index in this list is passed to each
        /// label every frame.
        /// </summary>
        private List<Region> _verticallySortedRegions;

        public override void Awake() {
            base.Awake();

            _progressLabels = new Dictionary<Region, RegionProgressLabel>();
            _regionMapTransforms = new Dictionary<Region, List<Transform>>();

            _mapMissions = FindObjectsOfType<WorldMapMission>();
        }

        private void Start() {
            CreateProgressLabels();
        }

        private void OnDisable() {
            // Labels are parented to the map info canvas rather than to this object, so they are
            // hidden here explicitly.
            foreach (var label in _progressLabels)
                label.Value.SetActive(false);
        }

        private void CreateProgressLabels() {
            _verticallySortedRegions = new List<Region>();
            
            foreach (var mapMission in _mapMissions) {
                var region = mapMission.MissionData.Region;
                if (!_regionMapTransforms.ContainsKey(region)) {
                    _regionMapTransforms.Add(region, new List<Transform>());
                }
                // A region that appears in several missions collects all of their markers in one
                // list rather than replacing them.
                _regionMapTransforms[region].AddRange(mapMission.RenderMarkers);
            }

            foreach (var pair in _regionMapTransforms) {
                // Makes the Label
                var activeLabel = Instantiate(regionProgressLabelPrefab,
                    WorldMapSceneHandler.Instance.mapInfoCanvas.transform);
                _progressLabels.Add(pair.Key, activeLabel);

                // Adds the Label to the Sorted Regions
                _verticallySortedRegions.Add(pair.Key);
            }

            // Averages are recomputed inside each comparison. Regions with averages of y = 2 and y
            // = -1 sort as the -1 region first.
            _verticallySortedRegions.Sort((region1, region2) => {
                var averagePosition1 = Vector3.zero;
                foreach (var tr in _regionMapTransforms[region1]) {
                    averagePosition1 += tr.position;
                }
                averagePosition1 /= _regionMapTransforms[region1].Count;
                
                var averagePosition2 = Vector3.zero;
                foreach (var tr in _regionMapTransforms[region2]) {
                    averagePosition2 += tr.position;
                }
                averagePosition2 /= _regionMapTransforms[region2].Count;
                
                return averagePosition1.y.CompareTo(averagePosition2.y);
            });
        }

        public void SetMissionInteractable(Mission mission, bool isInteractable) {
            var worldMapMission = GetWorldMapMission(mission);
            if (worldMapMission)
                worldMapMission.SetInteractable(isInteractable);
        }

        public void SetMissionLocked(Mission mission, bool isLocked) {
            var worldMapMission = GetWorldMapMission(mission);
            if (worldMapMission)
                worldMapMission.SetLocked(isLocked);
        }
        
        public void SetMissionLightBeam(Mission mission, bool isShown) {
            var worldMapMission = GetWorldMapMission(mission);
            if (worldMapMission)
                worldMapMission.SetLightBeam(isShown);
        }
        
        public void SetSelectedRegion(WorldMapMission worldMapMission) {
            SelectedMission = worldMapMission;
        }
        
        /// <summary>
        /// Linear search that returns the first match. Missions without MissionData are skipped.
        /// Returns null when nothing matches, which the setters above check before calling.
        /// </summary>
        public WorldMapMission GetWorldMapMission(Mission mission) {
            foreach (var worldMapMission in _mapMissions) {
                if (!worldMapMission.MissionData || worldMapMission.MissionData.mission != mission)
                    continue;
                return worldMapMission;
            }

            return null;
        }

        private void Update() {
            UpdateProgressInfo();
        }

        private void UpdateProgressInfo() {
            for (int index = 0; index < _verticallySortedRegions.Count; index++) {
                var region = _verticallySortedRegions[index];
                
                var averagePosition = Vector3.zero;
                foreach (var tr in _regionMapTransforms[region]) {
                    averagePosition += tr.position;
                }

                // The average is recomputed every frame, so markers that move carry their label
                // with them.
                averagePosition /= _regionMapTransforms[region].Count;
                
                var shouldShow = Vector3.Dot(averagePosition.normalized, Vector3.back) >= dotTarget && showLabels && !WorldMapSceneHandler.Instance.InEndGameSequence;
                // The label receives its visibility, world position, vertical rank and the total
                // region count together.
                _progressLabels[region].UpdatePosition(shouldShow, averagePosition, index, _verticallySortedRegions.Count);
            }
        }

        public IEnumerable<WorldMapMission> GetMissions() {
            foreach (var mapMission in _mapMissions) {
                yield return mapMission;
            }
        }

        /// <summary>
        /// Returns Vector3.zero when no mission matches, which callers cannot tell apart from a
        /// mission placed at the origin.
        /// </summary>
        public Vector3 GetMissionPosition(Mission mission) {
            foreach (var mapMission in _mapMissions) {
                if (mapMission.MissionData.mission != mission)
                    continue;
                return mapMission.GetTerritoryPosition();
            }

            return Vector3.zero;
        }
        
        /// <summary>
        /// Yields only regions that have a label, so it is empty until Start has run.
        /// </summary>
        public IEnumerable<Region> GetRegions() {
            foreach (var region in _progressLabels.Keys) {
                yield return region;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a region that has no mission in the scene.
        /// </summary>
        public RegionProgressLabel GetLabelForRegion(Region region) {
            return _progressLabels[region];
        }
    }
}
