namespace View.Animals
{
    /// <summary>
    /// Overrides whether the animal can be interrupted from the moment this step starts.
    /// </summary>
    public class SetInterruptability : BehaviourStep
    {
        public bool interruptable;

        public override bool PlanningStep(BehaviourController bc)
        {
            return base.PlanningStep(bc);
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            // The state is written before the flag is raised, so it is already set once the
            // override is on.
            bc.OverridenInterruptableState = interruptable;
            bc.OverridenInterruptable = true;
        }

        /// <summary>
        /// Return whether the play of the step can end or if it should prematurely end the step to skip fowarding
        /// </summary>
        public override bool EvaluateCompletion(BehaviourController bc)
        {
            return true;
        }

        /// <summary>
        /// Update the animal every frame or tick, based on their movement/idle state
        /// </summary>
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
        }

        /// <summary>
        /// Return the name of the step to play an animation on the animal
        /// </summary>
        public override string GetNameForStep()
        {
            return "SetInterruptability";
        }

        public override bool HasAnimation()
        {
            return false;
        }
    }
}
