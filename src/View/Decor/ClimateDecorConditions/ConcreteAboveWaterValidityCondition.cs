/*
 * Passes only when the caller's world-space y is at least 1. For example, y 0.99 fails and y 1
 * passes.
 */
using UnityEngine;

namespace View.Decor.ClimateDecorConditions
{
    public class ConcreteAboveWaterValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (!(caller.transform.position.y >= 1)) return false;
            return true;
        }
    }
}
