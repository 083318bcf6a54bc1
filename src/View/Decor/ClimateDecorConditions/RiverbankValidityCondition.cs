/*
 * Passes only when a river tile is among the cells around the caller's landscape vertex and none
 * of those cells is ash or on fire. Cells without a gameplay tile are skipped.
 */
using Model;
using UnityEngine;
using View.Tiles.New.Landscape;

namespace View.Decor.ClimateDecorConditions
{
    public class RiverbankValidityCondition : ClimateDecorCondition
    {
        public override bool CheckValidity(GameObject caller)
        {
            if (!caller.GetComponentInParent<LandscapeTile>()) return false;

            var riverbank = false;
            foreach (var cell in caller.GetComponentInParent<LandscapeTile>().Vert.surroundingCells.Values)
            {
                if (!cell.GameplayTile) continue;
                // This is an exact match on Type.River, not the ContainsRiver test used by
                // NotRiverbankOrOcean.
                if (cell.GameplayTile.type == Type.River)
                {
                    riverbank = true;
                }

                // Ash or fire rejects at once, even after a river has been seen, so the order of
                // the cells does not change the result.
                if (cell.GameplayTile.type == Type.Ash || cell.GameplayTile.isOnFire)
                {
                    return false;
                }
            }
            
            if (riverbank)
                return true;

            return false;
        }
    }
}
