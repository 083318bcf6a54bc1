/*
 * Spawns animal herds and individual animals from per-type configs held in a singleton asset, and
 * supplies each type's icon. A herd is spawned either from a type, with a random size taken from
 * its config, or from saved herd data with its stored target count, and is parented under the
 * animals handler. An animal is placed in a random interaction slot or at a location the herd
 * picks, then parented under and added to the herd. Type-based herd spawns and animal spawns log
 * an error and return null when they cannot proceed.
 */
using System;
using System.Collections.Generic;
using BitCode;
using Framework;
using static Model.State.AnimalSerializationState;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Data
{
    public class AnimalsPrefabHolder : ScriptableObjectSingleton<AnimalsPrefabHolder>
    {
        public float defaultPickNewBehaviourChance;

        [OdinSerialize]
        public Dictionary<Model.AnimalType, AnimalConfig> animalConfigs;

        public View.Animals.Herd herdPrefab;

        public View.Animals.Herd SpawnAnimalHerd(Model.AnimalType animalTypeType, View.Tiles.Gameplay.GameplayTile homeTile, HashSet<View.Tiles.Gameplay.GameplayTile> territory = null)
        {
            // Callers must handle a null result for an unconfigured type.
            if (!animalConfigs.ContainsKey(animalTypeType))
            {
                UnityEngine.Debug.LogError("Tried to spawn animal " + animalTypeType + " but it was not configured.");
                return null;
            }

            UnityEngine.Debug.Log("Spawn " + animalTypeType + " herd");
            var config = animalConfigs[animalTypeType];
            var herd = UnityEngine.Object.Instantiate(herdPrefab, homeTile.transform.position, Quaternion.identity, MonoSingleton<View.Handlers.AnimalsHandler>.Instance.transform);
            herd.name = animalTypeType + " herd at (" + homeTile.X + "," + homeTile.Z + ")";
            var count = config.herdSize.ChooseRandom();
            herd.Init(animalTypeType, homeTile, count);
            return herd;
        }
        /// <summary>
        /// Unlike the other overload, this one does not check animalConfigs and takes the herd size
        /// directly from the saved data.
        /// </summary>
        public View.Animals.Herd SpawnAnimalHerd(HerdData herdData)
        {
            View.Tiles.Gameplay.GameplayTile homeTile = MonoSingleton<Controller.Map.MapController>.Instance.GetGameplayTile(herdData.homeTileCoords.x, herdData.homeTileCoords.y);
            var herd = UnityEngine.Object.Instantiate(herdPrefab, homeTile.transform.position, Quaternion.identity, MonoSingleton<View.Handlers.AnimalsHandler>.Instance.transform);
            herd.name = herdData.animalTypeType + " herd at (" + homeTile.X + "," + homeTile.Z + ")";
            var count = herdData.targetCount;
            herd.Init(herdData.animalTypeType, homeTile, count);
            return herd;
        }
        public View.Animals.Animal SpawnAnimal(Model.AnimalType animalTypeType, View.Tiles.Gameplay.GameplayTile tile, View.Animals.Herd herd)
        {
            var didResetPosition = false;

            // Indexing the dictionary here throws for an unconfigured type before any placement
            // work is done.
            var _ = animalConfigs[animalTypeType].spawnableTypes;

            var newPosition = Vector3.zero;
            View.Animals.AnimalInteractionSlot foundSlot = null;
            
            if (animalConfigs[animalTypeType].spawnsToInteractionSlot)
            {
                var foundSlots = new List<View.Animals.AnimalInteractionSlot>();
                // Without the slot handler the list stays empty, and the spawn fails below.
                if (MonoSingleton<AnimalInteractionSlotHandler>.Instance)
                {
                    foundSlots = MonoSingleton<AnimalInteractionSlotHandler>.Instance.GetSlotsFromTileRange(animalConfigs[animalTypeType].spawnSlotTag, herd.GetValidSpawnableGameplayTilesForAnimal());
                }

                if (foundSlots.Count > 0)
                {
                    var randomIndex =
                        UnityEngine.Random.Range(0, foundSlots.Count);
                    foundSlot = foundSlots[randomIndex];
                    newPosition = foundSlot.GetSlotPosition();
                    didResetPosition = true;
                }
            }
            else
            {
                newPosition = herd.GetValidNewLocationForAnimal(herd.GetValidSpawnableGameplayTilesForAnimal());
                // A result equal to the herd's own position is treated as no location found.
                if (newPosition != herd.transform.position)
                {
                    didResetPosition = true;
                }
            }

            if (!didResetPosition)
            {
                UnityEngine.Debug.LogError(string.Format("Failed to find position for animal of type {0}, from Herd at position {1},{2}", herd.AnimalTypeType, herd.homeTile.X, herd.homeTile.Z));
                return null;
            }
            
            // Picks a random prefab; the integer Random.Range excludes its upper bound, so every
            // index is valid, and at least one prefab is required.
            var animalObj = UnityEngine.Object.Instantiate<View.Animals.Animal>(animalConfigs[animalTypeType].prefabs[UnityEngine.Random.Range(0, animalConfigs[animalTypeType].prefabs.Length)], newPosition, Quaternion.identity, herd.transform);
            animalObj.transform.SetScale(animalConfigs[animalTypeType].scale.ChooseRandom());
            // The counter is increased before naming, so each animal in the herd gets a distinct
            // numbered name.
            herd.nextID++;
            animalObj.gameObject.name = animalTypeType.ToString() + " " + herd.nextID;
            herd.AddAnimalToHerd(animalObj);

            animalObj.transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
            animalObj.Init(animalTypeType);
            // The slot is attached after Init has run.
            if (foundSlot != null)
            {
                animalObj.behaviourController.currentInteractionSlot = foundSlot;
            }
            
            return animalObj;
        }
        
        public Sprite GetAnimalIconAuto(Model.AnimalType animalType)
        {
            // Chooses the discovered or hidden icon from the profile's discovery record.
            return GetAnimalIcon(animalType,
                MonoSingleton<Global.CampaignStateManager>.Instance
                    .PlayerProfileState.metaProgressState.AnimalDiscovered(animalType));
        }
        
        public Sprite GetAnimalIcon(Model.AnimalType animalType, bool discovered)
        {
            if (!animalConfigs.ContainsKey(animalType))
            {
                UnityEngine.Debug.LogError("No animal config for " + animalType);
                return null;
            }
            return discovered ? animalConfigs[animalType].animalObservatoryIcon : animalConfigs[animalType].hiddenIcon;
        }
    }
}
