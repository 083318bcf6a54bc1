/*
 * Passes when at least one of the four adjacent neighbours of the caller's parent gameplay tile is
 * not water-textured. It fails when there is no parent tile or when water lies on all four sides.
 */
using Model;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor.ClimateDecorConditions
{
    public class RiverEdgeValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (caller.GetComponentInParent<GameplayTile>())
            {
                foreach (var neigbour in caller.GetComponentInParent<GameplayTile>().GetFourAdjNeighbourTiles())
                {
                    if (!neigbour.neighbour.type.IsWaterTextureType())
                        return true;
                }
            }
            return false;
        }
    }
}
