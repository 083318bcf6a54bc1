// Replacement for the BitCode platform library: ProfileRulesContainer<P,R>, the ordered candidate profiles with their rules.
using System;
using System.Collections.Generic;

namespace BitCode.Profiles.Rules
{
    [Serializable]
    public abstract class ProfileRulesContainer<P, R> where R : ProfileRules<P>
    {
        /// <summary>
        /// Tried in order; the first entry whose rules hold is chosen.
        /// </summary>
        public List<R> profileRules = new List<R>();
    }
}
