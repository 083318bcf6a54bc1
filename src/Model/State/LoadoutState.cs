/*
 * Keeps the building types available in a mission, grouped as tier 1, tier 2, tier 3 and climate.
 * The four arrays are the serialized form, and the hash sets behind the properties are derived
 * from them by RefreshSets, which the constructor, GetCopyOfState and Deserialize each call; code
 * that changes an array must refresh before the sets agree with it.
 */
using BitCode;
using Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Model.State
{
    [Serializable]
    public class LoadoutState {

        [SerializeField] Type[] tier1Buildings, tier2Buildings, tier3Buildings, climateBuildings;

        HashSet<Type> _allBuildings,
                      _tier1Buildings, _tier2Buildings, _tier3Buildings, _weatherBuildings;

        public HashSet<Type> Tier1Buildings => _tier1Buildings;
        public HashSet<Type> Tier2Buildings => _tier2Buildings;
        public HashSet<Type> Tier3Buildings => _tier3Buildings;
        public HashSet<Type> WeatherBuildings => _weatherBuildings;

        public HashSet<Type> AllBuildings => _allBuildings;

        /// <summary>
        /// Leaves every array and set null; GetCopyOfState fills the arrays and then refreshes.
        /// </summary>
        LoadoutState() { }

        /// <summary>
        /// Each argument is materialized with ToArray, so a null one throws ArgumentNullException.
        /// </summary>
        public LoadoutState(IEnumerable<Type> tier1, IEnumerable<Type> tier2, IEnumerable<Type> tier3, IEnumerable<Type> climate) {
            tier1Buildings = tier1.ToArray();
            tier2Buildings = tier2.ToArray();
            tier3Buildings = tier3.ToArray();
            climateBuildings = climate.ToArray();
            RefreshSets();
        }

        /// <summary>
        /// Each array is copied into a new one, so edits to the copy's arrays leave this state
        /// alone; a null array would make the List constructor throw here, unlike in RefreshSets.
        /// </summary>
        public LoadoutState GetCopyOfState(){
            var state = new LoadoutState()
            {
                tier1Buildings = new List<Type>(tier1Buildings).ToArray(),
                tier2Buildings = new List<Type>(tier2Buildings).ToArray(),
                tier3Buildings = new List<Type>(tier3Buildings).ToArray(),
                climateBuildings = new List<Type>(climateBuildings).ToArray()
            };
            state.RefreshSets();
            return state;
        }

        /// <summary>
        /// Null arrays yield empty sets, and AllBuildings is the union of all four, so tier 1 {A,
        /// B} with climate {B} gives AllBuildings {A, B}.
        /// </summary>
        void RefreshSets()
        {
            _tier1Buildings = tier1Buildings != null ? new HashSet<Type>(tier1Buildings) : new ();
            _tier2Buildings = tier2Buildings != null ? new HashSet<Type>(tier2Buildings) : new ();
            _tier3Buildings = tier3Buildings != null ? new HashSet<Type>(tier3Buildings) : new ();
            _weatherBuildings = climateBuildings != null ? new HashSet<Type>(climateBuildings) : new ();

            _allBuildings = new();
            if (tier1Buildings != null)
            {
                _allBuildings.AddRange(tier1Buildings);
            }

            if (tier2Buildings != null)
            {
                _allBuildings.AddRange(tier2Buildings);
            }

            if (tier3Buildings != null)
            {
                _allBuildings.AddRange(tier3Buildings);
            }

            if (climateBuildings != null)
            {
                _allBuildings.AddRange(climateBuildings);    
            }
        }

        public void Deserialize()
        {
            RefreshSets();
        }
    }
}
