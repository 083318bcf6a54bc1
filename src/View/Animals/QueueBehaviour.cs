using Data;

namespace View.Animals
{
    /// <summary>
    /// Adds another behaviour to the controller during planning; the step itself takes no time.
    /// </summary>
    public class QueueBehaviour : BehaviourStep
    {
        public AnimalBehaviour behaviourToQueue;

        public override bool PlanningStep(BehaviourController bc)
        {
            bc.QueueBehaviour(behaviourToQueue);
            
            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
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
            return "QueueBehaviour";
        }

        public override bool HasAnimation()
        {
            return false;
        }
    }
}
