/*
 * Finds baked atlas data for a region by linear scan, returning the first match or null.
 */
using Model;
using UnityEngine;

namespace Data
{
    public class AtlasSelector : ScriptableObject
    {
        public BakedAtlasData[] atlasData;

        public BakedAtlasData GetAtlasDataForRegion(Region region)
        {
            foreach (var data in atlasData)
                if (data.region == region)
                    return data;
            return null;
        }
    }
}
