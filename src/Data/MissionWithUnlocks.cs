/*
 * Serializable pairing of a Mission with an array of requirement Missions and a boolean flag
 * governing them.
 */
using System;
using Model;

namespace Data
{
    [Serializable]
    public struct MissionWithUnlocks
    {
        public Mission mission;
        public Mission[] unlockRequirements;
        public bool unlockRequirementAll;
    }
}
