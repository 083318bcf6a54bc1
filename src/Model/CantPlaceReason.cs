/*
 * Placement failure reasons. None is 0, which is the default value, and ten failure reasons follow
 * it.
 */
using System;

namespace Model
{
    [Serializable]
    public enum CantPlaceReason
    {
        None,
        AreaTooLarge,
        TooClose,
        TooDeep,
        TooRadioactive,
        NoTarget,
        NeedsLowGround,
        AlreadyUsedNearby,
        BadConnectivity,
        BuildingInTheWay,
        LimitReached
    }
}
