/*
 * Holds an animal in place for a fixed time as a stage of an interaction. Planning reserves the
 * spot where the queue ends and adds a timed execution, just as IdleStep does. The step cannot be
 * interrupted and reports itself as usable for interactions.
 */
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class InteractionStage1 : BehaviourStep
    {
        public float duration;

        [Tooltip("The speed an animal will move at if it is required to move in its current behaviour mode (flying animals, swimming animals that cannot stop, etc.)\n\nAround 0.25 should result in chill movement, but adapt depending on the behaviour it has.")]
        public float forcedMovementSpeed;

        /// <summary>
        /// Unlike IdleStep there is no default for a zero duration, so a zero field queues a
        /// zero-length execution.
        /// </summary>
        public override bool PlanningStep(BehaviourController bc)
        {
            var lastPosition = bc.GetLastPositionInExecutionQueue();
            if (bc.executionQueue.PlanningTimer > 0)
            {
                // A refused future reservation fails planning with nothing queued. The in-place
                // branch below ignores the reservation result and always queues.
                if (MonoSingleton<AnimalsHandler>.Instance.ReservePosition(bc.Animal, lastPosition, duration, bc.executionQueue.PlanningTimer))
                {
                    bc.executionQueue.Add(new BehaviourExecution(this, bc, duration));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                MonoSingleton<AnimalsHandler>.Instance.ReserveIdlePositionInPlace(bc.Animal, lastPosition, duration);
                bc.executionQueue.Add(new BehaviourExecution(this, bc, duration));
            }

            return true;
        }
        
        /// <summary>
        /// Nothing to set up, because the reservation was made during planning.
        /// </summary>
        public override void StartBehaviourStep(BehaviourController bc)
        {
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            // Only a positive forcedMovementSpeed pushes the animal forward each update.
            if (forcedMovementSpeed > 0)
            {
                bc.ForcedMoveForwards(forcedMovementSpeed);
            }
        }

        public override string GetNameForStep()
        {
            return "InteractionStage1";
        }

        /// <summary>
        /// Returning false keeps the interaction stage from being cut short.
        /// </summary>
        public override bool Interruptable()
        {
            return false;
        }

        public override bool CanBeInteractionStep()
        {
            return true;
        }
    }
}
