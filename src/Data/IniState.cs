/*
 * Holds debug toggles and the map generation seed, read from an INI file through Load and written
 * back through Save.
 */
using System;
using UnityEngine;

namespace Data
{
    public class IniState
    {
        public bool cheatsEnabled;
        public bool uiToggleEnabled;
        public bool footageCaptureEnabled;
        public bool useRandomSeed;
        public int seed;

        public void Load(INIParser parser)
        {
            cheatsEnabled = parser.ReadValue("Debug", "CheatsEnabled", false);
            uiToggleEnabled = parser.ReadValue("Debug", "UiToggleEnabled", false);
            footageCaptureEnabled = parser.ReadValue("Debug", "FootageCaptureEnabled", false);
            useRandomSeed = parser.ReadValue("MapGeneration", "UseRandomSeed", true);
            // When a random seed is used, any stored seed is ignored. UnityEngine.Random.Range
            // with ints excludes the maximum, so the seed falls in Int32.MinValue to
            // Int32.MaxValue - 1.
            if (useRandomSeed)
            {
                seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
            }
            else
            {
                // The random value is only the default for when the Seed key is missing.
                seed = parser.ReadValue("MapGeneration", "Seed", UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
                Debug.LogError("Reading seed " + seed);
            }
        }

        /// <summary>
        /// Only the two map generation keys are written; the debug flags are read but never saved.
        /// </summary>
        public void Save(INIParser parser)
        {
            parser.WriteValue("MapGeneration", "UseRandomSeed", useRandomSeed);
            parser.WriteValue("MapGeneration", "Seed", seed);
        }
    }
}
