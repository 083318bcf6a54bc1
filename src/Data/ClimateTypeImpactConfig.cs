/*
 * A singleton asset that maps tile types to their per-tile climate impact. The serialized array is
 * turned into a dictionary when the asset is enabled in play mode, or on the first lookup if that
 * has not happened yet.
 */
using System;
using System.Collections.Generic;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
    [CreateAssetMenu(fileName = "New ClimateTypeImpactConfig", menuName = "Terra Nil/New ClimateTypeImpactConfig")]
    public class ClimateTypeImpactConfig : ScriptableObjectSingleton<ClimateTypeImpactConfig>
    {
        [Serializable]
        private struct TypeClimateImpactPair
        {
            public Model.Type type;

            [Tooltip("0-1000 inclusive")]
            public ClimateImpact climateImpact;
        }

        [SerializeField] private TypeClimateImpactPair[] typeClimateImpacts;

        private Dictionary<Model.Type, ClimateImpact> _typeImpactLookup;

        /// <summary>
        /// Outside play mode the dictionary is not built here; GetPerTileImpactForType still builds
        /// it on demand.
        /// </summary>
        private void OnEnable()
        {
            if (!Application.isPlaying) return;
            if (_typeImpactLookup == null)
            {
                CreateLookupDict();
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the same type appears twice in typeClimateImpacts.
        /// </summary>
        private void CreateLookupDict()
        {
            _typeImpactLookup = new Dictionary<Model.Type, ClimateImpact>();
            foreach (var pair in typeClimateImpacts)
            {
                _typeImpactLookup.Add(pair.type, pair.climateImpact);
            }
        }

        /// <summary>
        /// A mapped type returns the configured ClimateImpact instance itself. An unmapped type
        /// gets a new, empty ClimateImpact on each call.
        /// </summary>
        public ClimateImpact GetPerTileImpactForType(Model.Type type)
        {
            if (_typeImpactLookup == null)
            {
                CreateLookupDict();
            }

            if (_typeImpactLookup.ContainsKey(type))
            {
                return _typeImpactLookup[type];
            }
            
            return new ClimateImpact();
        }
    }
}
