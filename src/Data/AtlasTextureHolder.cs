/*
 * Maps tile types and regions to atlas textures, together with their tint and shadow colours.
 * GetAtlasDataFromTexture goes the other way and finds the entry that uses a given texture.
 */
using System.Collections.Generic;
using Controller;
using Global;
using Model;
using Model.State;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Data
{
    public class AtlasTextureHolder : SerializedScriptableObject
    {
        [System.Serializable]
        public struct AtlasElement
        {
            public Model.Type[] TileTypes;
            public AtlasData AtlasData;
        }

        [System.Serializable]
        public class AtlasData
        {
            public Texture2D Texture;
            public Color Tint;
            public Color ShadowColour;
            [HideInInspector] public Vector4 Coordinates;
        }
        public AtlasElement[] AtlasElements;
        
        [OdinSerialize]
        public Dictionary<Region, AtlasData> additionalGreeneryElements;

        /// <summary>
        /// Searches the per-type elements before the regional greenery entries, so a texture used
        /// in both returns the element's data; an unknown texture gives null.
        /// </summary>
        public AtlasData GetAtlasDataFromTexture(Texture2D texture)
        {
            foreach (var element in AtlasElements)
            {
                if (texture == element.AtlasData.Texture)
                {
                    return element.AtlasData;
                }
            }
            
            foreach (var additionalGreeneryElement in additionalGreeneryElements)
            {
                if (texture == additionalGreeneryElement.Value.Texture)
                {
                    return additionalGreeneryElement.Value;
                }
            }

            return null;
        }
    }
}
