/*
 * Captures each live herd from AnimalsHandler as a serializable HerdData record holding its animal
 * type, home tile X/Z and target count. Serialize rebuilds that list only once HasBeenLoaded is
 * true, and GetCopyOfState copies the records into a new state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using View.Animals;
using View.Handlers;

namespace Model.State {
    [Serializable]
    public class AnimalSerializationState {
        
        [Serializable]
        public struct HerdData {
            public AnimalType animalTypeType;
            public Vector2Int homeTileCoords;
            public int targetCount;
        }
        
        private bool _hasBeenLoaded = false;

        public bool HasBeenLoaded {
            get => _hasBeenLoaded;
            set => _hasBeenLoaded = value;
        }

        public List<HerdData> herdData;

        public AnimalSerializationState() {
            herdData = new List<HerdData>();
            _hasBeenLoaded = false;
        }

        public void Serialize() {
            // Before HasBeenLoaded is set, herdData is left exactly as it was rather than being
            // rebuilt.
            if (!_hasBeenLoaded)
                return;
            herdData = new List<HerdData>();
            // With no AnimalsHandler instance or a null Herds collection, herdData ends up empty.
            if (AnimalsHandler.Instance && AnimalsHandler.Instance.Herds != null) {
                foreach (Herd herd in AnimalsHandler.Instance.Herds) {
                    HerdData data = new HerdData() {
                        animalTypeType = herd.AnimalTypeType,
                        homeTileCoords = new Vector2Int(herd.homeTile.X, herd.homeTile.Z),
                        targetCount = herd.animalTargetCount
                    };
                    herdData.Add(data);
                }
            }
        }
        
        /// <summary>
        /// HerdData is a struct, so the new list holds value copies; the copy's HasBeenLoaded
        /// starts false, so its Serialize does nothing until it is set.
        /// </summary>
        public AnimalSerializationState GetCopyOfState() {
            return new AnimalSerializationState() {
                herdData = new List<HerdData>(herdData)
            };
        }
    }
}
