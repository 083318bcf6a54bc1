// Replacement for the BitCode platform library: DataProfileSelector, a component that applies the profile its selector picks, now and on each state change.
using BitCode.Profiles.Rules;
using UnityEngine;

namespace BitCode.Profiles
{
    public abstract class DataProfileSelector<P, R, C, S> : MonoBehaviour
        where R : ProfileRules<P>
        where C : ProfileRulesContainer<P, R>, new()
        where S : Selector<P, R, C>, new()
    {
        /// <summary>
        /// Without a provider the selection runs once, against no state.
        /// </summary>
        public StateProvider stateProvider;

        public S selector = new S();

        protected virtual void Awake()
        {
            ProfileSelectionState state = null;
            if (stateProvider != null)
            {
                stateProvider.StateChanged += SelectAndApply;
                state = stateProvider.GetState();
            }

            SelectAndApply(state);
        }

        private void OnDestroy()
        {
            if (stateProvider != null)
            {
                stateProvider.StateChanged -= SelectAndApply;
            }
        }

        public abstract void ApplyProfile(P newProfile);

        /// <summary>
        /// Nothing is applied when no profile's rules hold.
        /// </summary>
        private void SelectAndApply(ProfileSelectionState state)
        {
            P profile = selector.SelectProfile(state);
            if (profile == null)
            {
                Debug.LogWarning($"{GetType().Name}: no profile matches the current state.");
                return;
            }

            ApplyProfile(profile);
        }
    }
}
