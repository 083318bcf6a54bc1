using Data;

namespace View.Animals
{
    /// <summary>
    /// One behaviour choice with its weight and cooldown.
    /// </summary>
    public struct BehaviourContainer
    {
        public AnimalBehaviour behaviour;
        /// <summary>
        /// Weights are relative, so 1 and 3 give chances of 25% and 75%.
        /// </summary>
        public float weight;//weight is used for determining the probability of the chosen behaviour.
        public float cooldown;//if the behaviour has a cooldown, we don't allow it to be chosen again
        //until the duration has passed. if they do get chosen, the cooldown resets.
    }
}
