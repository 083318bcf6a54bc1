/*
 * Passes as soon as any cell around the caller's landscape vertex has an ocean gameplay tile.
 * Cells with no gameplay tile are ignored, and the condition fails when there is no parent
 * landscape tile or no ocean cell.
 */
using Model;
using UnityEngine;
using View.Tiles.New.Landscape;

namespace View.Decor.ClimateDecorConditions
{
    public class OceanBankValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (!caller.GetComponentInParent<LandscapeTile>()) return false;
            
            foreach (var cell in caller.GetComponentInParent<LandscapeTile>().Vert.surroundingCells.Values)
            {
                if (!cell.GameplayTile) continue;
                if (cell.GameplayTile.type.IsOcean())
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
