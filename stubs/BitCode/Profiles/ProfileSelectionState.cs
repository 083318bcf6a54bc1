// Replacement for the BitCode platform library: ProfileSelectionState, the registered capabilities whose levels the profile rules read.
using System;
using System.Collections.Generic;

namespace BitCode.Profiles
{
    /// <summary>
    /// Holds one capability per level type. The capability objects are kept, not their levels, so a
    /// level changed later is what the rules see.
    /// </summary>
    public class ProfileSelectionState
    {
        private readonly Dictionary<Type, object> capabilities = new Dictionary<Type, object>();

        /// <summary>
        /// A capability with the same level type as an earlier one replaces it.
        /// </summary>
        public void RegisterCapability<T>(ICapability<T> capability)
        {
            capabilities[typeof(T)] = capability;
        }

        /// <summary>
        /// False when no capability with levels of type T is registered.
        /// </summary>
        public bool TryGetCapabilityLevel<T>(out T level)
        {
            if (capabilities.TryGetValue(typeof(T), out object capability))
            {
                level = ((ICapability<T>)capability).Level;
                return true;
            }

            level = default;
            return false;
        }
    }
}
