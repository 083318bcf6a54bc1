/*
 * Static cursor over building placements (outer) and regions (inner), used to step through the
 * combinations whose record flags are set. Both lists must be assigned before any index or count
 * member is used.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;

namespace Recordings
{
    public static class RecordingState
    {
        public static Vector2Int start;
        public static Vector2Int destination;
        public static Vector2Int secondDestination;

        static int _buildingIndex, _regionIndex;

        static RecordingState()
        {
            _buildingIndex = _regionIndex = 0;
        }

        /// <summary>
        /// These index the lists directly, so they are valid only while the index is below the
        /// list's Count.
        /// </summary>
        public static RecorderBuildingPlacement CurrentBuilding => buildingPlacements[_buildingIndex];
        public static RecorderRegion CurrentRegion => recorderRegions[_regionIndex];
        public static int BuildingIndex => _buildingIndex;
        public static int RegionIndex => _regionIndex;

        static bool _isComplete;

        public static bool IsComplete => _isComplete;
        /// <summary>
        /// Equals Count in the one-past-the-end state, which IncrementRegionIndex allows because it
        /// wraps only once the index exceeds Count.
        /// </summary>
        static bool IsRegionsComplete => _regionIndex == recorderRegions.Count;
        static bool IsBuildingsComplete => _buildingIndex == buildingPlacements.Count;

        public static List<RecorderRegion> recorderRegions;
        public static List<RecorderBuildingPlacement> buildingPlacements;

        public static int RecordableRegionsCount => recorderRegions.Count(region => region.record);
        public static int RecordableBuildingsCount => buildingPlacements.Count(building => building.record);

        public static void ResetIndices()
        {
            _buildingIndex = _regionIndex = 0;
        }

        public static void IncrementBuildingIndex()
        {
            // Wrapping past the last placement marks the whole run complete. ResetIndices does not
            // clear _isComplete.
            _buildingIndex++;
            if (_buildingIndex >= buildingPlacements.Count)
            {
                _buildingIndex = 0;
                _isComplete = true;
            }
        }
        public static void IncrementRegionIndex()
        {
            _regionIndex++;
            // With 2 regions, the index goes 0, 1, 2 (regions complete), then 3, which wraps to 0
            // and advances the building.
            if (_regionIndex > recorderRegions.Count)
            {
                _regionIndex = 0;
                IncrementBuildingIndex();
            }
        }

        /// <summary>
        /// Moves forward, recursing, until the current building and region both have record set, or
        /// the run is complete. Buildings not marked for recording are skipped first. A null
        /// building entry falls through to the region check.
        /// </summary>
        public static void GetNextValidRecorderStep()
        {
            if (_isComplete)
                return;
            
            if (buildingPlacements[_buildingIndex] != null
                && !buildingPlacements[_buildingIndex].record)
            {
                IncrementBuildingIndex();
                GetNextValidRecorderStep();
                return;
            }
            
            if (IsRegionsComplete || !recorderRegions[_regionIndex].record)
            {
                IncrementRegionIndex();
                GetNextValidRecorderStep();
                return;
            }

            return;
        }
    }
}
