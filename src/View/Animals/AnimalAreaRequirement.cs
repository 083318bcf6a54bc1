/*
 * Requirement that measures what fraction of a filled circle of cells around the selected tile has
 * one of the listed tile types, and grades the placement by that fraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalAreaRequirement : AnimalRequirement
    {
        public List<Model.Type> tileTypes;
        public int radius;
        public float requiredPercentage;
        
        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context)
        {            
            // Without a selected tile there is no centre for the circle, so the result is Wrong.
            if (context.selectedTile == null)
            {
                return RequirementsEvalResult.Wrong;
            }
                        
            // Cells off the map give no tile and are never counted, but they still count in
            // tiles.Length, so circles near the map edge score lower.
            Vector2Int[] tiles = CartesianUtils.GetFilledCircle(radius, new Vector2Int(context.selectedTile.X, context.selectedTile.Z));

            int count = 0;
            
            foreach (Vector2Int pos in tiles)
            {
                GameplayTile tile = Controller.Map.MapController.Instance.GetGameplayTile(pos.x, pos.y);

                if (tile && tileTypes.Contains(tile.type))
                {
                    count++;
                }
            }
            
            // requiredPercentage is a fraction from 0 to 1, and the test is strict. For example,
            // 12 matches out of 20 cells gives 0.6, which is Complete against 0.5 but only Partial
            // against 0.6.
            float percentage = (float)count / tiles.Length;
            
            if (percentage > requiredPercentage)
            {
                return RequirementsEvalResult.Complete;
            }

            if (percentage > 0)
            {
                return RequirementsEvalResult.Partial;
            }

            return RequirementsEvalResult.Wrong;
        }

        /// <summary>
        /// The localized string's {0} receives the radius.
        /// </summary>
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            return string.Format(locString, radius);
        }
    }
}
