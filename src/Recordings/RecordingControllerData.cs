/*
 * Asset holding recording settings: an output size of 680x384 by default, and the lists of regions
 * and building placements, each with its own record flag. UncheckAll and CheckAll set every flag
 * in both lists to false or true. Building entries are edited in place. Each region entry is
 * replaced by a new RecorderRegion that carries over only its type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Recordings
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Recording Controller Data", menuName = "Terra Nil/New Recording Controller Data")]
    public class RecordingControllerData : ScriptableObject
    {
        [SerializeField] public Vector2Int outputSize = new Vector2Int(680, 384);

        public List<RecorderRegion> recorderRegions;
        public List<RecorderBuildingPlacement> buildingPlacements;

        void UncheckAll()
        {
            for (var i = 0; i < recorderRegions.Count; i++)
            {
                // Assigning back into the list is what stores the change. The new value keeps only
                // type and the new record flag.
                recorderRegions[i] = new RecorderRegion { record = false, type = recorderRegions[i].type };
            }
            foreach (var building in buildingPlacements)
            {
                building.record = false;
            }
        }
        void CheckAll()
        {
            for (var i = 0; i < recorderRegions.Count; i++)
            {
                recorderRegions[i] = new RecorderRegion { record = true, type = recorderRegions[i].type };
            }
            foreach (var building in buildingPlacements)
            {
                building.record = true;
            }
        }
    }
}
