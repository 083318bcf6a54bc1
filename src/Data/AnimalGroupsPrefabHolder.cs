/*
 * Creates the view for an animal group by picking the prefab registered for its type, or the
 * fallback prefab when none is registered, and parents the instance under the AnimalController
 * singleton's transform.
 */
using System.Collections.Generic;
using Controller;
using Framework;
using Model;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using View;

namespace Data
{
    public class
        AnimalGroupsPrefabHolder : ScriptableObjectSingleton<AnimalGroupsPrefabHolder>
    {
        [OdinSerialize]
        public Dictionary<AnimalType, ViewAnimalGroup> animalGroupPrefabs;

        public ViewAnimalGroup fallbackAnimalGroupPrefab;

        /// <summary>
        /// Types already warned about, so the missing-prefab warning is logged once per type for as
        /// long as this object lives.
        /// </summary>
        readonly HashSet<AnimalType> fallbackWarnings = new HashSet<AnimalType>();
        
        public ViewAnimalGroup SpawnAnimalGroup(AnimalGroup animalGroup)
        {
            var prefab = animalGroupPrefabs.GetDefault(animalGroup.type, null);
            if (prefab == null)
            {
                if (!fallbackWarnings.Contains(animalGroup.type))
                {
                    fallbackWarnings.Add(animalGroup.type);
                    Debug.LogWarning($"Missing visual group prefab for animal type: {animalGroup.type}, using fallback...");
                }

                prefab = this.fallbackAnimalGroupPrefab;
            }

            var groupView = Instantiate(prefab, Vector3.zero, Quaternion.identity,
                MonoSingleton<AnimalController>.Instance.transform);
            // Binds the new view to its model group before returning it.
            groupView.Init(animalGroup);

            return groupView;
        }

        /// <summary>
        /// Runs Validate on the fallback prefab and on each registered prefab.
        /// </summary>
        public void Validate()
        {
            fallbackAnimalGroupPrefab.Validate();
            foreach (var kvp in animalGroupPrefabs)
            {
                kvp.Value.Validate();
            }
        }
    }
}
