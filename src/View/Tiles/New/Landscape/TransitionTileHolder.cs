/*
 * Stores transition-tile variants for landscape and city use and finds them by the hash of a
 * four-corner LandscapeType key. Each lookup hashes the key with TransitionTileVariant.HashCode
 * and returns the variant from the matching serialized dictionary. When nothing is stored it
 * returns null, and TransitionTileConstructor then skips that piece.
 */
using System.Collections.Generic;
using Framework;
using Model;
using Sirenix.Serialization;
using UnityEngine;

namespace View.Tiles.New.Landscape
{
    public class TransitionTileHolder : ScriptableObjectSingleton<TransitionTileHolder>
    {
        [SerializeField]
        TransitionTileVariant[] configOriginal;

        [SerializeField]
        List<TransitionTileVariant> configGenerated;

        [SerializeField]
        TransitionTileVariant[] cityConfigOriginal;
        [SerializeField]
        List<TransitionTileVariant> cityConfigGenerated;

        [OdinSerialize]
        Dictionary<int, TransitionTileVariant> _hashedDictionary;

        [OdinSerialize]
        Dictionary<int, TransitionTileVariant> _cityHashedDictionary;

        /// <summary>
        /// TransitionTileConstructor compares key hashes against this variant to spot a full
        /// concrete quad.
        /// </summary>
        [SerializeField]
        public TransitionTileVariant concreteQuad;

        public TransitionTileVariant GetVariantFor(LandscapeType[] key)
        {
            var hash = TransitionTileVariant.HashCode(key);
            if (_hashedDictionary.ContainsKey(hash))
            {
                return _hashedDictionary[hash];
            }

            return null;
        }
        
        /// <summary>
        /// Same lookup, against the city dictionary.
        /// </summary>
        public TransitionTileVariant GetCityVariantFor(LandscapeType[] key)
        {
            var hash = TransitionTileVariant.HashCode(key);
            if (_cityHashedDictionary.ContainsKey(hash))
            {
                return _cityHashedDictionary[hash];
            }

            return null;
        }
    }
}
