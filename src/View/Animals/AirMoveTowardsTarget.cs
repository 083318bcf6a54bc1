/*
 * Moves a flying animal along an air path to bc.targetPosition. Planning requests a spline from
 * the last queued position, times it by flight speed, reserves it with AnimalsHandler and queues
 * an execution. Starting the step reads that spline back from the current execution, and updates
 * advance along it until the timer reaches the planned duration. With animsOnly set, no path is
 * planned and the step completes at once.
 */
using Dreamteck.Splines;
using Framework;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class AirMoveTowardsTarget : BehaviourStep
    {
        public bool animsOnly = false;
        
        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);

            if (animsOnly)
            {
                // animsOnly queues an execution with no duration or spline, so no air path is
                // reserved.
                bc.executionQueue.Add(new BehaviourExecution(this, bc));
                return true;
            }
            
            Spline spline = bc.Animal.CurrentHerd.GetAirPath(bc.Animal, bc.GetLastPositionInExecutionQueue(), bc.targetPosition);

            if (spline == null)
            {
                // A null spline fails planning before anything is reserved or queued.
                return false;
            }
            
            // Example: length 12, MoveSpeed 2, flightMoveFactor 1.5 and speed factor 1 give 12 / 3
            // = 4 seconds; a larger factor shortens the flight.
            float duration = (float) spline.CalculateLength() / (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor * GetMoveSpeedFactor());
            
            Utils.MonoSingleton<AnimalsHandler>.Instance.ReserveAirPath(bc.Animal, spline, duration, bc.executionQueue.PlanningTimer);
            bc.executionQueue.Add(new BehaviourExecution(this, bc, duration, spline));
            return true;
        }
        
        public override void StartBehaviourStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartBehaviourStartStepMessage(bc, this);

            if (!animsOnly)
            {
                bc.targetPosition = bc.executionQueue.GetCurrentExecution().curveMovement.endPos;
            
                var stepDuration = bc.executionQueue.GetCurrentBehaviourStepDuration();
                // Distance per second along the spline, e.g. 12 / 4 = 3; a zero duration yields 0
                // instead of dividing by zero.
                bc.executionQueue.GetCurrentExecution().movementStep = stepDuration == 0 ? 0 :
                    (float)bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength()
                    / stepDuration;
            }
        }
        
        public override bool EvaluateCompletion(BehaviourController bc)
        {
            if (animsOnly)
            {
                return true;
            }
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentExecution().duration)
            {
                return true;
            }
            
            EvaluateAnimationEndOffset(bc, false);
            return false;
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            if (!animsOnly)
            {
                // A timer of 1 out of 4 seconds plus an airBehaviourOffset of 0.05 samples the
                // path at 0.3 instead of 0.25.
                double p = ((double)bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration());
                p += Utils.MonoSingleton<AnimalsHandler>.Instance.airBehaviourOffset;
                Vector3 pos = bc.GetNextTargetPosition(p);
                bc.MoveAndRotTowardsPosAir(pos, 90);
            }
        }

        public override string GetNameForStep()
        {
            return "Move";
        }

        protected virtual float GetMoveSpeedFactor()
        {
            return 1f;
        }
    }
}
