/*
 * A singleton asset listing, per region, the decorations to scatter on wasteland and on greenery;
 * it holds data only and has no lookup logic.
 */
using System;
using System.Collections.Generic;
using Framework;
using Model;
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "New DistributedPropConfig", menuName = "Terra Nil/New DistributedPropConfig")]
    public class DistributedPropConfig : ScriptableObjectSingleton<DistributedPropConfig>
    {
        [Serializable]
        public struct RegionProps
        {
            public Region region;
            public List<PrefabHolder.DistributedDecoration> distributedDecorations;
        }
        
        public List<RegionProps> wastelandRegionProps;
        public List<RegionProps> greeneryRegionProps;
    }
}
