// Replacement for the BitCode platform library: StateProvider, the asset that supplies the profile selection state and announces its changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BitCode.Profiles
{
    /// <summary>
    /// The part of a state provider that profile selectors see: the current state and its changes.
    /// </summary>
    public abstract class StateProvider : ScriptableObject
    {
        public event Action<ProfileSelectionState> StateChanged;

        public abstract ProfileSelectionState GetState();

        protected void OnStateChanged(ProfileSelectionState state)
        {
            StateChanged?.Invoke(state);
        }
    }

    public abstract class StateProvider<TState> : StateProvider where TState : ProfileSelectionState
    {
        /// <summary>
        /// Default capability levels per platform; the first entry listing a platform is used for it.
        /// </summary>
        public List<PlatformCapabilities> platformDefaults = new List<PlatformCapabilities>();

        /// <summary>
        /// A state built from the defaults of the given platform, or from none (null) when no entry
        /// lists it.
        /// </summary>
        public TState GetDefaults(RuntimePlatform platform)
        {
            PlatformCapabilities defaults = null;
            foreach (PlatformCapabilities capabilities in platformDefaults)
            {
                if (capabilities != null && capabilities.platforms.Contains(platform))
                {
                    defaults = capabilities;
                    break;
                }
            }

            return CreateForDefaults(defaults, platform);
        }

        public override ProfileSelectionState GetState()
        {
            return GetRuntimeState();
        }

        protected abstract TState CreateForDefaults(PlatformCapabilities defaultCapabilities, RuntimePlatform platform);

        protected abstract TState GetRuntimeState();
    }
}
