/*
 * Passes only when every one of the eight surrounding tiles is beach-textured, and stops at the
 * first that is not. A caller with no parent gameplay tile passes by default, unlike the edge
 * conditions.
 */
using Model;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor.ClimateDecorConditions
{
    public class FullBeachValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (!caller.GetComponentInParent<GameplayTile>()) return true;
            foreach (var neigbour in caller.GetComponentInParent<GameplayTile>().GetEightAdjNeighbourTiles())
            {
                if (!neigbour.neighbour.type.IsBeachTextureType())
                    return false;
            }
            return true;
        }
    }
}
