/*
 * Holds the serialized list of animal groups plus three runtime-only indexes: groups by animal
 * type, sonic-pulse expiry times per tile, and the last few despawn positions per type. AddGroup
 * and RemoveGroup keep the list and the per-type index in step. After loading, Deserialize
 * rebuilds the per-type index, and InitializeIfNeeded then runs both group deserialize passes
 * once. GetCopyOfState copies each group against a supplied MapState and rebuilds the index, while
 * the pulse and despawn records start empty in the copy.
 */
using System;
using System.Collections.Generic;
using Data;
using Framework;
using Model.Commands;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

// ReSharper disable once CheckNamespace

namespace Model.State {
    [Serializable]
    public class AnimalState {
        public int GroupCount => animalGroups.Count;

        [OdinSerialize, SerializeField]
        private List<AnimalGroup> animalGroups = new();

        /// <summary>
        /// Mirrors animalGroups by type; because it is not serialized it must be refilled by
        /// RebuildCaches after a load or copy, and types left with no groups are removed from it.
        /// </summary>
        [NonSerialized]
        private Dictionary<AnimalType, List<AnimalGroup>> _groupsByType = new();

        /// <summary>
        /// Maps tile coordinates to the Time.time value at which that tile's pulse expires; entries
        /// are overwritten by later pulses, never removed.
        /// </summary>
        [NonSerialized]
        private Dictionary<Vector2Int, float> _sonicPulseTileTimeouts = new();

        /// <summary>
        /// Per type, the TerritoryCenter of up to five of the most recently despawned groups,
        /// oldest first.
        /// </summary>
        [NonSerialized]
        private Dictionary<AnimalType, List<Vector2>> _recentDespawnLocations = new();

        [NonSerialized]
        private bool _isInitialized;
        
        public bool hasSpawnedFirstAnimalGroup;

        public AnimalState() {
        }

        /// <summary>
        /// Get a copy of this AnimalState where each AnimalGroup it contains is a copy.
        /// </summary>
        /// <param name="mapState">must pass a copied MapState</param>
        /// <returns></returns>
        public AnimalState GetCopyOfState(MapState mapState) {
            AnimalState newAnimalState = new AnimalState();
            
            // let's hope this vector deallocation doesn't hurt us!
            newAnimalState.animalGroups = new List<AnimalGroup>(this.animalGroups.Count);
            foreach (AnimalGroup animalGroup in this.animalGroups) {
                newAnimalState.animalGroups.Add(animalGroup.GetCopyOfState(mapState));
            }
            // The new state's per-type dictionary starts empty, so without this GetGroupsOfType
            // and GetGroupCountOfType would report nothing for it.
            newAnimalState.RebuildCaches();
            
            return newAnimalState;
        }

        private void RebuildCaches() {
            _groupsByType.Clear();
            foreach (AnimalGroup animalGroup in animalGroups) {
                if (!_groupsByType.TryGetValue(animalGroup.type, out List<AnimalGroup> list)) {
                    list = new List<AnimalGroup>();
                    _groupsByType[animalGroup.type] = list;
                }
                list.Add(animalGroup);
            }
        }

        public void AddGroup(AnimalGroup ag) {
            animalGroups.Add(ag);
            if (!_groupsByType.TryGetValue(ag.type, out var list)) {
                list = new List<AnimalGroup>();
                _groupsByType[ag.type] = list;
            }
            list.Add(ag);
        }

        public void RemoveGroup(AnimalGroup ag, bool isDespawn = true) {
            // clear away the territory from the map!
            ag.ClearTerritory();
            animalGroups.Remove(ag);
            // An unknown type is logged and given an empty list so the removal still goes through;
            // that list is then empty and dropped below.
            if (!_groupsByType.TryGetValue(ag.type, out var list)) {
                Debug.LogError("Removing group that we didn't know about!");
                list = new List<AnimalGroup>();
                _groupsByType[ag.type] = list;
            }
            list.Remove(ag);
            // Dropping empty lists keeps the dictionary holding only types that still have groups.
            if (list.Count <= 0) {
                _groupsByType.Remove(ag.type);
            }

            if (isDespawn) {
                if (!_recentDespawnLocations.TryGetValue(ag.type, out var locations)) {
                    locations = new List<Vector2>();
                    _recentDespawnLocations[ag.type] = locations;
                }

                // Caps the history at five: with five entries, index 0 is dropped before the new
                // center is appended.
                while (locations.Count >= 5) {
                    locations.RemoveAt(0);
                }

                locations.Add(ag.TerritoryCenter);
            }
        }

        /// <summary>
        /// Enumerates the live list lazily, so adding or removing groups while iterating makes the
        /// List enumerator throw.
        /// </summary>
        public IEnumerable<AnimalGroup> GetGroups() {
            foreach (AnimalGroup ag in animalGroups) {
                yield return ag;
            }
        }

        public IEnumerable<AnimalGroup> GetGroupsOfType(AnimalType type) {
            if (_groupsByType.TryGetValue(type, out List<AnimalGroup> groups)) {
                foreach (AnimalGroup group in groups) {
                    yield return group;
                }
            }
        }

        public int GetGroupCountOfType(AnimalType type) {
            if (_groupsByType.TryGetValue(type, out List<AnimalGroup> groups)) {
                return groups.Count;
            }

            return 0;
        }

        public bool ContainsGroup(AnimalGroup ag) {
            return animalGroups.Contains(ag);
        }
        
        public AnimalGroup GetRandomGroupWithHappinessAdequateOrBetter() {
            if (GroupCount <= 0)
                return null;

            List<AnimalGroup> adequatePlus = new List<AnimalGroup>();
            foreach (AnimalGroup group in animalGroups) {
                if (group.GetCurrentHappinessState().IsAdequateOrBetter())
                    adequatePlus.Add(group);
            }

            // Returns null only when there are no groups; if no group is adequate or better,
            // Choose picks from all groups.
            return adequatePlus.Count > 0 ? adequatePlus.Choose() : animalGroups.Choose();
        }

        public void AddSonicPulse(List<Delta> affectedTiles) {
            // Example: a pulse at Time.time 30 marks its tiles as pulsed until 40; a later pulse
            // on the same tile replaces that expiry.
            float tileTimeout = Time.time + 10f;
            foreach (Delta delta in affectedTiles) {
                Vector2Int coords = new Vector2Int(delta.x, delta.z);
                _sonicPulseTileTimeouts[coords] = tileTimeout;
            }
        }

        public bool IsTileSonicPulsed(Tile tile) {
            return IsTileSonicPulsed(new Vector2Int(tile.x, tile.z));
        }
        
        public bool IsTileSonicPulsed(Vector2Int coords) {
            if (_sonicPulseTileTimeouts.TryGetValue(coords, out float timeout)) {
                // Strict comparison: at exactly the expiry time the tile no longer counts as
                // pulsed.
                return Time.time < timeout;
            }

            return false;
        }

        public IEnumerable<Vector2> GetRecentDespawnLocationsOfType(AnimalType type) {
            if (_recentDespawnLocations.TryGetValue(type, out var locations)) {
                foreach (Vector2 location in locations) {
                    yield return location;
                }
            }
        }

        public void Serialize() {
            foreach (AnimalGroup ag in animalGroups) {
                ag.Serialize();
            }
        }

        public void Deserialize() {
            // make sure our dictionary gets built!
            RebuildCaches();
            // The group passes are deferred to InitializeIfNeeded; clearing the flag makes its
            // next call run them.
            _isInitialized = false;
        }

        public void InitializeIfNeeded() {
            if (_isInitialized)
                return;

            // make sure to init our states so the tiles behind them aren't hidden from the fog.
            foreach (AnimalGroup achievable in animalGroups) {
                achievable.DeserializePass1();
            }
            // Every group finishes pass 1 before any group starts pass 2.
            foreach (AnimalGroup achievable in animalGroups) {
                achievable.DeserializePass2();
            }

            _isInitialized = true;
        }
    }
}
