// Replacement for the BitCode platform library: CapabilityLevelContainer<T>, an asset holding one capability level for a platform's defaults.
using UnityEngine;

namespace BitCode.Profiles
{
    /// <summary>
    /// Common base, so a PlatformCapabilities asset can list containers of every level type.
    /// </summary>
    public abstract class CapabilityLevelContainer : ScriptableObject
    {
    }

    public abstract class CapabilityLevelContainer<T> : CapabilityLevelContainer
    {
        public T level;
    }
}
