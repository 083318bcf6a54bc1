/*
 * Passes when the caller's parent gameplay tile has a height at most DepthRequired, a value set
 * through Odin serialization. It fails when there is no parent tile. For example, DepthRequired -2
 * accepts height -3 but rejects -1.
 */
using Sirenix.Serialization;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor.ClimateDecorConditions
{
    public class DeepOceanValidityCondition : ClimateDecorCondition
    {
        [OdinSerialize] public int DepthRequired;
        
        public override bool CheckValidity(GameObject caller)
        {
            if (!caller.GetComponentInParent<GameplayTile>()) return false;
            if (!(caller.GetComponentInParent<GameplayTile>().height <= DepthRequired)) return false;
            return true;
        }
    }
}
