// Replacement for the BitCode platform library: PlatformCapabilities, the default capability levels of a set of runtime platforms.
using System.Collections.Generic;
using UnityEngine;

namespace BitCode.Profiles
{
    public class PlatformCapabilities : ScriptableObject
    {
        /// <summary>
        /// The platforms these defaults apply to.
        /// </summary>
        public List<RuntimePlatform> platforms = new List<RuntimePlatform>();

        public List<CapabilityLevelContainer> levels = new List<CapabilityLevelContainer>();

        /// <summary>
        /// The level of the first container holding levels of type T; fallback when there is none.
        /// </summary>
        public T GetLevelForCapability<T>(T fallback)
        {
            foreach (CapabilityLevelContainer container in levels)
            {
                if (container is CapabilityLevelContainer<T> typed)
                {
                    return typed.level;
                }
            }

            return fallback;
        }
    }
}
