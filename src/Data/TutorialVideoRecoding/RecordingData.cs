/*
 * Asset that lists which placement-step assets to record and stores the finished video clips by
 * region and building. GetStepsToRecord flattens every checked entry into per-region steps. Clips
 * are kept in one list per playable region, and SetRecordingsForTypeAndRegion writes into those
 * same lists. GetVideosForTypeAndRegion looks a building up in the asked region first and, if
 * fallback is on, then in the other regions.
 */
using System;
using System.Collections.Generic;
using Framework;
using Model;
using Model.Buildings;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Video;
using Type = Model.Type;

namespace Data.TutorialVideoRecoding
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Recording Data", menuName = "Terra Nil/New Recording Data")]
    public class RecordingData : ScriptableObject
    {
        /// <summary>
        /// Unchecked entries are kept but produce no steps.
        /// </summary>
        [SerializeField] public List<RecordingSteps> recordingStepsList;

        [SerializeField] private List<RecordingWithBuilding> temperateRecordings;
        [SerializeField] private List<RecordingWithBuilding> tropicalRecordings;
        [SerializeField] private List<RecordingWithBuilding> polarRecordings;
        [SerializeField] private List<RecordingWithBuilding> cityRecordings;
        [SerializeField] private List<RecordingWithBuilding> aridRecordings;

        [SerializeField] public Vector2Int outputSize = new Vector2Int(680, 384);

        /// <summary>
        /// When off, a building missing from the asked region returns null straight away.
        /// </summary>
        [SerializeField] private bool fallbackToOtherRegions = true;

        /// <summary>
        /// Order follows the list, then each asset's regions; a checked entry with no steps asset
        /// throws.
        /// </summary>
        public List<MapPlacementSteps.SingleRegionPlacementSteps> GetStepsToRecord()
        {
            List<MapPlacementSteps.SingleRegionPlacementSteps> steps = new();
            foreach (RecordingSteps recordingSteps in recordingStepsList)
            {
                if (recordingSteps.record)
                {
                    foreach (MapPlacementSteps.SingleRegionPlacementSteps singleRegionStep in recordingSteps.steps.ToSingleRegionSteps())
                    {
                        steps.Add(singleRegionStep);
                    }
                }
            }
            return steps;
        }

        /// <summary>
        /// Only the five playable regions have lists; any other value throws.
        /// </summary>
        private List<RecordingWithBuilding> GetRegionRecordings(Region region)
        {
            return region switch
            {
                Region.Temperate => temperateRecordings,
                Region.Tropical => tropicalRecordings,
                Region.Polar => polarRecordings,
                Region.City => cityRecordings,
                Region.Arid => aridRecordings,
                _ => throw new Exception($"Unexpected region {region}")
            };
        }

        /// <summary>
        /// Replaces the clip list of the first entry for the building, storing the passed list
        /// itself rather than a copy; with no such entry it appends a new one.
        /// </summary>
        private void SetRecordingsForTypeAndRegion(Type buildingType, List<VideoClip> clips, Region region)
        {
            List<RecordingWithBuilding> regionRecordings = GetRegionRecordings(region);
            foreach (RecordingWithBuilding regionRecording in regionRecordings)
            {
                if (regionRecording.building == buildingType)
                {
                    regionRecording.videos = clips;
                    return;
                }
            }

            regionRecordings.Add(new RecordingWithBuilding()
            {
                building = buildingType,
                videos = clips,
            });
        }

        /// <summary>
        /// Example: with nothing found for a building in Polar and fallback on, the other regions
        /// are searched in enum declaration order. The first hit is returned with a warning, and
        /// with no hit anywhere the result is null.
        /// </summary>
        public List<VideoClip> GetVideosForTypeAndRegion(Type buildingType, Region region)
        {
            List<VideoClip> sameReturnType = GetVideosForTypeAndRegionInternal(buildingType, region);
            if (sameReturnType != null)
                return sameReturnType;
            if (fallbackToOtherRegions)
            {
                foreach (object regionObj in Enum.GetValues(typeof(Region)))
                {
                    Region fromRegion = (Region)regionObj;
                    // Skipped because GetRegionRecordings throws for None and Test and the asked
                    // region was already searched.
                    if (fromRegion != region && fromRegion != Region.None && fromRegion != Region.Test)
                    {
                        List<VideoClip> otherClips = GetVideosForTypeAndRegionInternal(buildingType, fromRegion);
                        if (otherClips != null)
                        {
                            Debug.LogWarning($"Cannot find tutorial video for {buildingType} in {region}, so using fallback from {fromRegion}");
                            return otherClips;
                        }
                    }
                }
            }
            else
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the asset, though the
        /// clips themselves are shared. An entry with an empty clip list returns an empty list
        /// rather than null, so the fallback is not tried.
        /// </summary>
        private List<VideoClip> GetVideosForTypeAndRegionInternal(Type buildingType, Region region)
        {
            List<RecordingWithBuilding> regionRecordings = GetRegionRecordings(region);
            foreach (RecordingWithBuilding regionRecording in regionRecordings)
            {
                if (regionRecording.building == buildingType)
                {
                    return new List<VideoClip>(regionRecording.videos);
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs a steps asset with the flag that decides whether it is recorded.
        /// </summary>
        [System.Serializable]
        public class RecordingSteps
        {
            public MapPlacementSteps steps;
            public bool record;

            /// <summary>
            /// Builds a label such as "Building(2) | Temperate/Arid"; it is empty when no steps
            /// asset is set.
            /// </summary>
            string GetLabel()
            {
                if (steps == null)
                    return "";
                return $"{steps.building}({steps.videoPart}) | {string.Join("/", steps.regions)}";
            }
        }

        /// <summary>
        /// One building's clip list within a region.
        /// </summary>
        [System.Serializable]
        private class RecordingWithBuilding
        {
            public Type building;
            public List<VideoClip> videos;
        }

        /// <summary>
        /// Sets record on every entry so GetStepsToRecord includes all of them.
        /// </summary>
        private void CheckAll()
        {
            foreach (RecordingSteps recordingStepsOnBuilding in recordingStepsList)
            {
                recordingStepsOnBuilding.record = true;
            }
        }

        /// <summary>
        /// Clears every record flag, leaving GetStepsToRecord empty.
        /// </summary>
        private void UncheckAll()
        {
            foreach (RecordingSteps recordingStepsOnBuilding in recordingStepsList)
            {
                recordingStepsOnBuilding.record = false;
            }
        }

        private void AssignAllVideos()
        {
        }
    }
}
