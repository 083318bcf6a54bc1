/*
 * Binds a four-corner LandscapeType pattern to a TileMeshes prefab and a rotation through
 * VariantWithKey.
 */
using System;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace View.Tiles.New.Landscape
{
    [Serializable]
    public class TransitionTileVariant : VariantWithKey<LandscapeType, TileMeshes>
    {
        public TransitionTileVariant()
        {
        }

        public TransitionTileVariant(VariantWithKey<LandscapeType, TileMeshes> other) : base(other)
        {
        }
    }
}
