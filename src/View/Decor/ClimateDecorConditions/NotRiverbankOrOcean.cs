/*
 * Fails when any cell around the caller's landscape vertex holds a gameplay tile that contains a
 * river or is ocean. Cells without a gameplay tile are skipped, and a caller with no parent
 * landscape tile passes.
 */
using Model;
using UnityEngine;
using View.Tiles.New.Landscape;

namespace View.Decor.ClimateDecorConditions
{
    public class NotRiverbankOrOcean : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (!caller.GetComponentInParent<LandscapeTile>()) return true;
            
            foreach (var cell in caller.GetComponentInParent<LandscapeTile>().Vert.surroundingCells.Values)
            {
                if (!cell.GameplayTile) continue;
                if (cell.GameplayTile.type.ContainsRiver() || cell.GameplayTile.type.IsOcean())
                {
                    return false;
                }
            }
            
            return true;
        }
    }
}
