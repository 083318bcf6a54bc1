// Replacement for the BitCode platform library: HasCapabilityRule<T>, a rule that holds when the state reports the given capability level.
using System.Collections.Generic;

namespace BitCode.Profiles.Rules
{
    public abstract class HasCapabilityRule<T> : CapabilityRule
    {
        public T level;

        /// <summary>
        /// Holds only when the state has a capability with levels of type T and its level equals level.
        /// </summary>
        public override bool IsSatisfiedBy(ProfileSelectionState state)
        {
            return state != null
                   && state.TryGetCapabilityLevel(out T current)
                   && EqualityComparer<T>.Default.Equals(current, level);
        }
    }
}
