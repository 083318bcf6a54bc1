// Replacement for the BitCode platform library: PrefabSpawner, which spawns under itself the prefab whose profile rules hold.
using System;
using BitCode.Profiles.Rules;
using UnityEngine;

namespace BitCode.Profiles
{
    [Serializable]
    public class PrefabProfileRules : ProfileRules<GameObject>
    {
    }

    [Serializable]
    public class PrefabProfileRulesContainer : ProfileRulesContainer<GameObject, PrefabProfileRules>
    {
    }

    [Serializable]
    public class PrefabProfileSelector : Selector<GameObject, PrefabProfileRules, PrefabProfileRulesContainer>
    {
    }

    public class PrefabSpawner : DataProfileSelector<GameObject, PrefabProfileRules, PrefabProfileRulesContainer, PrefabProfileSelector>
    {
        private GameObject spawnedPrefab;

        /// <summary>
        /// The instance spawned from the selected prefab; null until a prefab is selected.
        /// </summary>
        public GameObject SelectedProfile { get; private set; }

        /// <summary>
        /// A newly selected prefab replaces the spawned instance; the same prefab keeps it.
        /// </summary>
        public override void ApplyProfile(GameObject newProfile)
        {
            if (SelectedProfile != null && spawnedPrefab == newProfile)
            {
                return;
            }

            if (SelectedProfile != null)
            {
                Destroy(SelectedProfile);
            }

            spawnedPrefab = newProfile;
            SelectedProfile = Instantiate(newProfile, transform);
        }
    }
}
