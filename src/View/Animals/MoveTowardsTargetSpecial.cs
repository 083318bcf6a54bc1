/*
 * Moves an animal along a herd path to its target at move speed scaled by speedFactor. Planning
 * reserves the path for the scaled duration, and each update steers toward a point sampled by
 * normalized time.
 */
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class MoveTowardsTargetSpecial : BehaviourStep
    {
        /// <summary>
        /// Multiplies move speed for this step. Values above 1 shorten the move.
        /// </summary>
        public float speedFactor = 1;
        
        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            // A zero factor is replaced by 1 in the field itself, so the fix persists for later
            // plans.
            if (speedFactor == 0)
            {
                speedFactor = 1f;
            }
            
            // The path starts where the queued steps leave the animal.
            var lastPosition = bc.GetLastPositionInExecutionQueue();

            var targetPosition = bc.targetPosition;
            
            var path = bc.Animal.CurrentHerd.GetMovementPathSpline(bc.Animal, lastPosition, targetPosition);

            if (path == null)
            {
                return false;
            }
            
            // For example, 6 units at speed 2 with factor 1.5 takes 2.
            var length = path.CalculateLength(0, 1, 0.5) / (bc.MoveSpeed * speedFactor);
            
            // The path must be reservable for the whole duration, or planning fails with nothing
            // queued.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePositions(bc.Animal, path, length, bc.executionQueue.PlanningTimer))
            {
                return false;
            }

            bc.executionQueue.Add(new BehaviourExecution(this, bc, length, path));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            var stepDuration = bc.executionQueue.GetCurrentBehaviourStepDuration();
            // A zero duration gives a movement step of 0 instead of dividing by zero.
            bc.executionQueue.GetCurrentExecution().movementStep = stepDuration == 0 ? 0 : bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() / stepDuration;
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            var offset = MonoSingleton<AnimalsHandler>.Instance.behaviourOffset;
            
            // Progress is timer over duration plus the shared offset, so the animal aims slightly
            // ahead on the spline.
            var offsetPos = (double) (bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration()) + offset;
            var pos = bc.GetNextTargetPosition(offsetPos);
            
            // Passes 2 where the other move steps pass 100.
            bc.MoveAndRotTowardsPos(pos, 2);
        }

        public override string GetNameForStep()
        {
            return "SpecialMove";
        }
    }
}
