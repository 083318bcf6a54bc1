/*
 * Passes when the caller sits under a gameplay tile that has at least one of its four adjacent
 * neighbours that is neither beach-textured nor ocean. It fails when there is no parent tile or
 * when all four neighbours are beach or ocean.
 */
using Model;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor.ClimateDecorConditions
{
    public class BeachEdgeValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (caller.GetComponentInParent<GameplayTile>())
            {
                foreach (var neigbour in caller.GetComponentInParent<GameplayTile>().GetFourAdjNeighbourTiles())
                {
                    if (!neigbour.neighbour.type.IsBeachTextureType()
                        && !neigbour.neighbour.type.IsOcean())
                        return true;
                }
            }
            return false;
        }
    }
}
