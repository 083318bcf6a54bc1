/*
 * Serializable VariantWithKey for bool keys and GameObject values, with a default constructor and
 * one that passes another instance to the base.
 */
namespace View.Tiles.Landscape
{
    using System;
    using New.Landscape;
    using UnityEngine;

    [Serializable]
    public class SnowTileVariant : VariantWithKey<bool, GameObject>
    {
        public SnowTileVariant()
        {
        }

        public SnowTileVariant(VariantWithKey<bool, GameObject> other) : base(other)
        {
        }
    }
}
