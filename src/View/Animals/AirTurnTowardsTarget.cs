/*
 * Plans and plays an air turn for a flying animal toward bc.targetPosition. Planning picks the
 * turn side from the animal's current facing, asks the herd for a turn spline on that side, times
 * it by flight speed, reserves it and queues it. Starting sets the turn animation flag and the new
 * target, and each update steers along the spline with maxAnglesPerSecond passed to the move call.
 */
using Dreamteck.Splines;
using Framework;
using UnityEngine;
using Utils;
using View.Animals;
using View.Handlers;

namespace View.Animals
{
    public class AirTurnTowardsTarget : BehaviourStep
    {
        public float maxAnglesPerSecond = 120;
        
        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            // The target is flattened to the animal's current height before taking the direction
            // from the last queued position.
            bc.targetDirection = new Vector3(bc.targetPosition.x, bc.AnimalTransform.position.y, bc.targetPosition.z) - bc.GetLastPositionInExecutionQueue();
            var d = Vector3.Cross(bc.AnimalTransform.rotation * Vector3.forward, Quaternion.LookRotation(bc.targetDirection) * Vector3.forward);
            
            // The sign of the cross product's y gives the side: forward (0,0,1) against a target
            // direction (-1,0,0) gives y = -1, so turnLeft is true.
            bool turnLeft = d.y < 0;
            
            Spline turnSpline = bc.Animal.CurrentHerd.GetAnimalAirTurnPath(bc.Animal, turnLeft);

            if (turnSpline == null)
            {
                Debug.Log("Failing out at AirTurnTowardsTarget because turnSpline was null");
                return false;
            }
            
            // Unlike the move step, no per-step speed factor is applied.
            float duration = (float)turnSpline.CalculateLength() / (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);

            Utils.MonoSingleton<AnimalsHandler>.Instance.ReserveAirPath(bc.Animal, turnSpline, duration, bc.executionQueue.PlanningTimer);
            bc.executionQueue.Add(new BehaviourExecution(this, bc, duration, turnSpline, turnLeft));

            return true;
        }
        
        public override void StartBehaviourStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartBehaviourStartStepMessage(bc, this);
            
            bc.executionQueue.GetCurrentExecution().movementStep =
                (float)bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength()
                / bc.executionQueue.GetCurrentBehaviourStepDuration();
            
            bc.targetPosition = bc.executionQueue.GetCurrentExecution().curveMovement.endPos;
            
            if (bc.executionQueue.GetCurrentExecution().turningLeft)
            {
                bc.Animal.animator.SetBool("TurnLeft", true);
                // bc.turningLeft is only ever set to true here; the right-turn branch leaves it
                // unchanged.
                bc.turningLeft = true;
            }
            else
            {
                bc.Animal.animator.SetBool("TurnLeft", false);
            }
        }
        
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            Transform animalTransform = bc.AnimalTransform;
            double p = ((double)bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration());
            p += Utils.MonoSingleton<AnimalsHandler>.Instance.airBehaviourOffset;
            Vector3 pos = bc.GetNextTargetPosition(p);
            // d.y is 0 for a point straight ahead, positive when it lies to the animal's left and
            // negative when it lies to its right.
            var d = Vector3.Cross((pos - animalTransform.position).normalized, animalTransform.forward);
            bc.MoveAndRotTowardsPosAir(pos, maxAnglesPerSecond, d.y);
        }

        public override string GetNameForStep()
        {
            return "TurnTowards";
        }
    }
}
