using System;
using System.Collections.Generic;
using Data;
using Model.Buildings;
using UnityEngine;

namespace Model.State
{
    /// <summary>
    /// The climate settings of a region.
    /// </summary>
    [Serializable]
    public struct ClimateData
    {
        public ClimateParameterStartingState[] parametersPresent; //list of all parameters that this region allows to change,
        //with their start values. 
        //Any parameter not included is currently unavailable for this region
        
        //new
        public List<Data.Climate.ClimateCondition> climateConditions;
    }

    /// <summary>
    /// One climate parameter saved as a name and value pair.
    /// </summary>
    [Serializable]
    public struct ClimateParameterSaveState
    {
        /// <summary>
        /// Matched by name on load, so renaming a parameter means its saved value is not found.
        /// </summary>
        public string paramName;
        public float value;
    }
}
