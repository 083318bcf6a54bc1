// Replacement for the BitCode platform library: CapabilityRule, the asset base of every profile rule.
using UnityEngine;

namespace BitCode.Profiles.Rules
{
    public abstract class CapabilityRule : ScriptableObject
    {
        public abstract bool IsSatisfiedBy(ProfileSelectionState state);
    }
}
