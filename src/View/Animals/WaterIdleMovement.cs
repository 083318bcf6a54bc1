/*
 * Idle step that lasts its configured duration, or the controller's minimum idle time when
 * duration is zero. While it runs, each update can push the animal forward at a forced speed, and
 * it is marked as a valid default idle.
 */
using Framework;
using UnityEngine;
using Utils;
using View.Animals;

namespace View.Animals
{
    public class WaterIdleMovement : BehaviourStep
    {
        [Tooltip("The speed an animal will move at if it is required to move in its current behaviour mode (flying animals, swimming animals that "
            + "cannot stop, etc.)\n\nAround 0.25 should result in chill movement, but adapt depending on the behaviour it has.")]
        public float forcedMovementSpeed = 0.25f;
        public float duration;

        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);

            float time = duration;
            // A zero duration falls back to the minimum idle time, and to 1 second if that is also
            // zero.
            if (time == 0)
            {
                time = bc.GetMinIdleTime();
                if (time == 0)
                    time = 1;
            }

            bc.executionQueue.Add(new BehaviourExecution(this, bc, time));
            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            // The stored movement step is half the controller's move speed times this frame's
            // deltaTime.
            bc.executionQueue.GetCurrentExecution().movementStep = bc.MoveSpeed * Time.deltaTime * 0.5f;
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            // With zero duration, completion checks the current minimum idle time rather than the
            // 1-second planning fallback, so a zero minimum completes at once.
            if (duration == 0)
            {
                return bc.CurrentBehaviourStepTimer >= bc.GetMinIdleTime();
            }
            else
            {
                EvaluateAnimationEndOffset(bc);
                return bc.CurrentBehaviourStepTimer >= duration;
            }
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            // A zero or negative forcedMovementSpeed leaves the animal in place.
            if (forcedMovementSpeed > 0)
            {
                bc.ForcedMoveForwards(forcedMovementSpeed);
            }
        }

        public override string GetNameForStep()
        {
            return "Idle";
        }

        public override bool IsValidDefaultIdle()
        {
            return true;
        }
    }
}
