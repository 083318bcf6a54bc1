/*
 * A condition that passes for any caller object.
 */
using UnityEngine;

namespace View.Decor.ClimateDecorConditions
{
    public class TrueValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            return true;
        }
    }
}
