/*
 * Turns an animal on the spot as one queued behaviour step. Planning queues an execution that
 * lasts the controller's fixed ninety-degree turn time and records whether the turn is to the
 * left. When the animal holds no interaction slot and the planning timer is non-zero, it must
 * first reserve its last queued position for that window, and planning fails if the reservation is
 * refused. Starting the step re-aims at the next queued movement, reserves the current spot if
 * this step heads the queue, and sets the turn animation. Each update then rotates toward the
 * target position while keeping the current pitch.
 */
using System;
using View.Handlers;
using UnityEngine;
using View.Animals;
using Utils;

namespace View.Animals
{
    public class TurnTowardsTargetStationary90 : BehaviourStep
    {
        [Tooltip("If true, the target to turn towards will be the Behaviour Controller's current target position. "
                 + "If false, the behaviour step will find the next movement in the Behaviour Controller's execution queue, "
                 + "and turn towards that movement's end point")]
        public bool doNotScanQueueForTargetPosition = false;

        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            Vector3 lastPosition = bc.GetLastPositionInExecutionQueue();
            // The target is dropped to the height of the last queued position, so the look
            // direction stays horizontal.
            bc.targetDirection = new Vector3(bc.targetPosition.x, lastPosition.y, bc.targetPosition.z) - lastPosition; ;

            // Find the angle that this animal will need to reach the new position.
            Quaternion currentRotation = bc.AnimalTransform.rotation;
            Quaternion lookRotation = Quaternion.LookRotation (bc.targetDirection);
            // Keeps the animal's current pitch and takes only yaw and roll from the look rotation.
            lookRotation = Quaternion.Euler(currentRotation.eulerAngles.x, lookRotation.eulerAngles.y, lookRotation.eulerAngles.z);
            bc.angleToTurn = 90; // Utility function can't give accurate 90 degrees

            // Evaluate the time this animal would take to turn the required angle
            float turnDuration = bc.NinetyTurnTime;

            // Get whether we're turning left or not
            bool turningLeft = Vector3.Cross(currentRotation * Vector3.forward, lookRotation * Vector3.forward).y < 0;

            if (bc.currentInteractionSlot == null)
            {
                // When the planning timer is zero, the turn is queued without reserving any
                // position.
                if (bc.executionQueue.PlanningTimer == 0)
                {
                    bc.executionQueue.Add(new BehaviourExecution(this, bc, turnDuration, null, turningLeft));
                    return true;
                }

                // Reserves the last queued position for the turn duration, starting at the
                // planning timer; if it is refused, nothing is queued and planning returns false.
                if (AnimalsHandler.Instance.ReservePosition(bc.Animal, lastPosition, turnDuration, bc.executionQueue.PlanningTimer))
                {
                    bc.executionQueue.Add(new BehaviourExecution(this, bc, turnDuration, null, turningLeft));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // An animal that holds an interaction slot queues the turn without any
                // reservation.
                bc.executionQueue.Add(new BehaviourExecution(this, bc, turnDuration, null, turningLeft));
            }

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            // Scans the executions after the current one for the first that has movement, and aims
            // at its spline position at parameter 0.1.
            if (!doNotScanQueueForTargetPosition && bc.executionQueue.Count() > bc.CurrentBehaviourStep)
            {
                for (int i = 1; i < bc.executionQueue.Count() - bc.CurrentBehaviourStep; i++)
                {
                    if (bc.executionQueue.GetFutureExecution(i).hasMovement)
                    {
                        Vector3 nextMovementStep = bc.executionQueue.GetFutureExecution(i).curveMovement.spline.EvaluatePosition(0.1);
                        // Y is zeroed on both points, so only the horizontal direction counts.
                        bc.targetDirection = new Vector3(nextMovementStep.x, 0, nextMovementStep.z) - new Vector3(bc.AnimalTransform.position.x, 0, bc.AnimalTransform.position.z);
                        break;
                    }
                }
            }

            // Only the step at the head of the queue reserves the animal's current spot, for this
            // step's duration.
            if (bc.executionQueue.GetExecutionByIndex(0).step == this)
            {
                AnimalsHandler.Instance.ReserveCurrentSpot(bc.Animal, bc.executionQueue.GetCurrentBehaviourStepDuration());
            }

            // Find the angle that this animal will need to reach the new position.
            Quaternion currentRotation = bc.AnimalTransform.rotation;
            Quaternion lookRotation = Quaternion.LookRotation (bc.targetDirection);
            // The 90 set during planning is replaced here by the real angle, which drives the
            // per-frame rotation rate.
            bc.angleToTurn = Quaternion.Angle(currentRotation, lookRotation);

            // Get whether we're turning left or not
            Vector3 cross = Vector3.Cross(currentRotation * Vector3.forward, lookRotation * Vector3.forward);

            // Trigger the animation for the animal.
            if (bc.executionQueue.GetCurrentExecution().turningLeft)
            {
                // The turn direction comes from the planned execution and is mirrored to both the
                // controller and the animator's TurnLeft flag.
                bc.turningLeft = true;
                bc.Animal.animator.SetBool("TurnLeft", true);
            }
            else
            {
                bc.turningLeft = false;
                bc.Animal.animator.SetBool("TurnLeft", false);
            }
        }


        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            //The angle this animal must turn for this Update() is equal to the total angle needed divided by how many Updates will last for the animation, based on its duration.
            float anglePerFrame = bc.angleToTurn / bc.executionQueue.GetCurrentBehaviourStepDuration() * Time.deltaTime;
            // For example, 90° over a 1.5 s step gives 60° per second, or 1° per frame at 60 fps;
            // this look rotation aims at targetPosition, not at targetDirection.
            Quaternion lookRotation = Quaternion.LookRotation (bc.targetPosition - bc.AnimalTransform.position);
            lookRotation = Quaternion.Euler(bc.AnimalTransform.rotation.eulerAngles.x, lookRotation.eulerAngles.y, lookRotation.eulerAngles.z);
            bc.AnimalTransform.rotation = Quaternion.RotateTowards (bc.AnimalTransform.rotation, lookRotation, anglePerFrame); 
        }

        public override string GetNameForStep()
        {
            // This is the fixed name reported for this step.
            return "TurnTowardsStationary90";
        }
    }
}
