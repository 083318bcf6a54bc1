/*
 * Building placement input kinds, plus a serializable struct pairing a Region with a flag saying
 * whether to record it.
 */
using System;
using Model;

namespace Recordings
{
    public enum BuildingPlacementType
    {
        Mouse,
        Monorail,
        StartFire,
        Dredger
    }

    [Serializable]
    public struct RecorderRegion
    {
        public bool record;
        public Region type;
    }
}
