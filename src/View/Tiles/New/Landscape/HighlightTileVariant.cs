/*
 * Binds a four-flag highlight pattern to a GameObject prefab and a rotation through
 * VariantWithKey.
 */
using System;
using Sirenix.Serialization;
using UnityEngine;

namespace View.Tiles.New.Landscape
{
    [Serializable]
    public class HighlightTileVariant : VariantWithKey<bool, GameObject>
    {
        public HighlightTileVariant()
        {
        }

        public HighlightTileVariant(VariantWithKey<bool, GameObject> other) : base(other)
        {
        }
    }
}
