// Replacement for the BitCode platform library: ProfileRules<P>, a profile together with the rules that must all hold for it.
using System;
using System.Collections.Generic;

namespace BitCode.Profiles.Rules
{
    [Serializable]
    public abstract class ProfileRules<P>
    {
        public P profile;

        public List<CapabilityRule> rules = new List<CapabilityRule>();

        /// <summary>
        /// True when every rule holds for the state; an entry without rules always matches.
        /// </summary>
        public bool Matches(ProfileSelectionState state)
        {
            foreach (CapabilityRule rule in rules)
            {
                if (!rule.IsSatisfiedBy(state))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
