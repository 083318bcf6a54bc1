/*
 * Decides which stamps a captured photo earns. Awake loads a StampParams asset from Resources.
 * FindNewStamps gathers the animal type of each captured herd and tests every StampCondition in
 * that asset by its type: Animal against the animals, Mineral against the buildings, and
 * AnimalMineral against both. Conditions that pass are returned in asset order, and the result is
 * empty if the asset failed to load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Photography.Stamps;
using UnityEngine;
using View.Animals;

namespace Photography
{
    public class StampConditionChecker : MonoBehaviour
    {
        StampParams stampParams;
        
        private const string StampParamsAssetPath = "Stamps/Stamps";

        private void Awake()
        {
            stampParams = Resources.Load<StampParams>(StampParamsAssetPath);
            // Called here only so a missing asset is logged at load time.
            StampParamsAvailable();
        }

        public List<StampCondition> FindNewStamps(CapturedImageData imageData)
        {
            var newStamps = new List<StampCondition>();
            
            if (!StampParamsAvailable())
            {
                return newStamps;
            }

            var animalTypes = new List<AnimalType>();
            
            foreach (var herd in imageData.Herds)
            {
                // One entry per herd, so repeated animal types can appear; the subset test below
                // ignores duplicates.
                animalTypes.Add(herd.AnimalTypeType);
            }

            foreach (var stampCondition in stampParams.StampConditions)
            {
                var conditionMet = false;
                
                switch (stampCondition.GetStampType())
                {
                    case StampType.Animal:
                        conditionMet = GetAnimalStamp(stampCondition, animalTypes);
                        break;
                    case StampType.AnimalMineral:
                        var validAnimalMineral1 = GetAnimalStamp(stampCondition, animalTypes);
                        var validAnimalMineral2 = GetBuildingStamp(stampCondition, imageData.Buildings);
                        conditionMet = validAnimalMineral1 && validAnimalMineral2;
                        break;
                    case StampType.Mineral:
                        conditionMet = GetBuildingStamp(stampCondition, imageData.Buildings);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (conditionMet)
                {
                    newStamps.Add(stampCondition);
                }
            }
            
            return newStamps;
        }
        
        private bool GetAnimalStamp(StampCondition condition, List<AnimalType> animalTypes)
        {
            if (animalTypes.Count == 0)
            {
                return false;
            }
            // Passes when every type the condition lists appears among the captured types.
            // Example: condition [A, B] with captured [A] leaves B after Except, so Any is true
            // and the result is false; captured [A, B, C] leaves nothing and passes. An empty
            // condition list passes whenever any animal was captured.
            return !condition.AnimalType.Except(animalTypes).Any();
        }

        private bool GetBuildingStamp(StampCondition condition, List<Model.Type> buildings)
        {
            if (buildings.Count == 0)
            {
                return false;
            }
            
            // Same subset test against the captured buildings. A condition with no animal and no
            // building entries is classed as Mineral, so it passes whenever at least one building
            // is in the photo.
            return !condition.Buildingtype.Except(buildings).Any();
        }

        /// <summary>
        /// Test function to remove saved stamps
        /// </summary>
        public void ClearAllSavedStamps()
        {
            Debug.Log("Saved stamps not implemented.");
        }

        private bool StampParamsAvailable()
        {
            if (stampParams != null)
            {
                return true;
            }
            
            Debug.LogError(
                $"ERROR: Unable to find : StampParams. [StampConditionChecker] will not function. Check the file path {StampParamsAssetPath}");
            return false;
        }
    }
}
