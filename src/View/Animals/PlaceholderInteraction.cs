/*
 * Holds an animal at its current transform position for a fixed time as an uninterruptible
 * interaction, doing nothing per update.
 */
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class PlaceholderInteraction : BehaviourStep
    {
        public float duration;

        public override bool PlanningStep(BehaviourController bc)
        {
            // Reserves at the current transform position rather than the last queued position, and
            // ignores the result, so planning always returns true.
            MonoSingleton<AnimalsHandler>.Instance.ReserveIdlePositionInPlace(bc.Animal, bc.AnimalTransform.position, duration);
            bc.executionQueue.Add(new BehaviourExecution(this, bc, duration));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
        }

        public override string GetNameForStep()
        {
            return "PlayerInteraction";
        }

        /// <summary>
        /// Returning false keeps the interaction from being interrupted.
        /// </summary>
        public override bool Interruptable()
        {
            return false;
        }
    }
}
