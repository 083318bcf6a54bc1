/*
 * Grades how well the area around the selected tile overlaps the range of herds of one animal
 * type, and fills that type's localised name into a requirement string. EvaluateRequirement
 * gathers the tiles in herd range of the selected tile and counts those that a herd of
 * AnimalTypeType also covers.
 */
using Controller;
using Controller.Map;
using Model;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

namespace View.Animals.AnimalRequirements {
    public class AnimalOtherSpeciesInRangeRequirement : AnimalRequirement {

        public AnimalType AnimalTypeType;
        public int minAmount;

        public override RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context) {
            int count = 0; 
            // The tiles come from a set, and the break stops at the first matching herd, so each
            // tile adds at most one to count even when several herds cover it.
            foreach (GameplayTile tile in GetGameplayTilesInHerdRange(context.selectedTile)) { // tile in herd range
                foreach (Herd herd in AnimalsHandler.Instance.Herds) { 
                    if (AnimalTypeType == herd.AnimalTypeType && herd.GetAllGameplayTilesInHerdRange().Contains(tile)) {
                        count++;
                        break;
                    }
                }
            }
            
            // With minAmount 3, three shared tiles give Complete and one or two give Partial.
            if (count >= minAmount) {
                // With minAmount 0 or below this is returned even for a count of 0, since 0 >= 0.
                return RequirementsEvalResult.Complete;
            } else if (count > 0) {
                return RequirementsEvalResult.Partial;
            } else {
                return RequirementsEvalResult.Wrong;
            }
        }

        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult) {
            return string.Format(locString,
                MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Animal.{AnimalTypeType}.Name")
            );
        }
        
       private HashSet<GameplayTile> GetGameplayTilesInHerdRange(GameplayTile center) {            
            HashSet<GameplayTile> gameplayTiles = new HashSet<GameplayTile>();
            // Map positions in a filled circle of size herdRange around the centre's X and Z;
            // positions with no tile come back null and are skipped.
            foreach (Vector2Int xzOffset in CartesianUtils.GetFilledCircle(AnimalsHandler.Instance.herdRange, new Vector2Int(center.X, center.Z))) {
                GameplayTile tile = MapController.Instance.GetGameplayTile(xzOffset.x, xzOffset.y);
                if (tile != null) {
                    gameplayTiles.Add(tile);
                }
            }
            return gameplayTiles;
        }
    }
}
