/*
 * Maps an AnimalType to its AnimalGroupData asset and builds AnimalGroup instances, all as
 * extension methods on AnimalType. The asset lookup loads once into a static cache and then scans
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using Model.State;

namespace Model
{
    public static class AnimalGroupFactory
    {
        private static AnimalGroupData[] _animalGroupDatas;

        /// <summary>
        /// The assets under "Animals/Logic/" are loaded only on the first call. An empty result is
        /// an empty array rather than null, so it is never reloaded. The method returns the first
        /// asset whose type matches, or null if none does.
        /// </summary>
        public static AnimalGroupData GetAnimalGroupDataForType(this AnimalType type)
        {
            if (_animalGroupDatas == null )
            {
                _animalGroupDatas = Resources.LoadAll<AnimalGroupData>("Animals/Logic/");
            }

            foreach(AnimalGroupData data in _animalGroupDatas)
            {
                if(data.type == type)
                {
                    return data;
                }
            }

            return null;

        }

        /// <summary>
        /// The group starts with a one-tile territory and a single individual.
        /// </summary>
        public static AnimalGroup CreateAnimalGroup(this AnimalType type, Tile startTile)
        {
            return new AnimalGroup(type, new HashSet<Tile> { startTile }, 1);
        }

        public static AnimalGroup CreateAnimalGroup(this AnimalType type, HashSet<Tile> territory, int individuals = 1)
        {
            return new AnimalGroup(type, territory, individuals);
        }
    }
}
