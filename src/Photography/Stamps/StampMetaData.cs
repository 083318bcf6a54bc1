/*
 * Serializable record of one placed stamp: its id, position and rotation.
 */
using System;
using UnityEngine;

namespace Photography.Stamps
{
    [Serializable]
    public class StampMetaData
    {
        public Vector3 StampPosition;
        public Vector3 StampRotation;
        public string StampID;
    }
}
