/*
 * Maps each mesh combiner type to the shared material used for its combined meshes.
 */
using System;
using Lib.View;
using UnityEngine;

namespace Data
{
    public class MeshCombinerMaterialLookup : ScriptableObject
    {
        [Serializable]
        public struct Pair
        {
            public MeshCombinerType meshCombinerType;
            public Material sharedMaterial;
        }

        public Pair[] meshCombinerPairs;

        /// <summary>
        /// A linear scan that returns the first matching pair's material; a type with no pair
        /// throws ArgumentOutOfRangeException instead of returning null.
        /// </summary>
        public Material GetMaterialFor(MeshCombinerType meshCombinerType)
        {
            foreach (var pair in meshCombinerPairs)
            {
                if (pair.meshCombinerType == meshCombinerType)
                    return pair.sharedMaterial;
            }

            throw new ArgumentOutOfRangeException(nameof(meshCombinerType));
        }
    }
}
