// Replacement for the BitCode platform library: Selector<P,R,C>, which picks the first profile whose rules hold for a state.
using System;
using BitCode.Profiles.Rules;

namespace BitCode.Profiles
{
    [Serializable]
    public abstract class Selector<P, R, C>
        where R : ProfileRules<P>
        where C : ProfileRulesContainer<P, R>, new()
    {
        public C rulesContainer = new C();

        /// <summary>
        /// The profile of the first entry whose rules all hold; default when none does.
        /// </summary>
        public P SelectProfile(ProfileSelectionState state)
        {
            foreach (R candidate in rulesContainer.profileRules)
            {
                if (candidate.Matches(state))
                {
                    return candidate.profile;
                }
            }

            return default;
        }
    }
}
