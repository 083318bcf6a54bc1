/*
 * One building placement entry to record: its type, placement type, phase flag and trailing wait
 * time, which defaults to 3.
 */
using System;
using Model;

namespace Recordings
{
    [Serializable]
    public class RecorderBuildingPlacement
    {
        public bool record;
        public Model.Type type;
        public BuildingPlacementType placementType;
        public bool phaseTwo;
        public float endWaitTime = 3;
    }
}
