using Dreamteck.Splines;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals {
    /// <summary>
    /// Takeoff straight into the air from the current spot. The animation stays on the ground until
    /// takeOffTimestamp and flies only for the rest.
    /// </summary>
    public class TakeoffPoint : BehaviourStep {
        [Tooltip("The length of the animation")]
        public float animationLength;
        [Tooltip("The timestamp when the takeoff itself happens in the animation")]
        public float takeOffTimestamp;
        
        public override bool PlanningStep(BehaviourController bc) {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            //Get the last position in execution queue (we will start from that point)
            Vector3 startPos = bc.GetLastPositionInExecutionQueue();

            //Calculate the predicted air move speed for this flight path
            float predictedMoveSpeed = Vector3.Distance(startPos, bc.targetPosition) /
                             (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);

            //Get the length of the duration the animation lasts after the takeoff timestamp OFF THE GROUND
            float takeOffDuration = animationLength - takeOffTimestamp;

            //Get the scale to scale the takeoff path down by so it takes takeOffDuration time to complete flying
            float pathScale = takeOffDuration / predictedMoveSpeed;

            //Get the adjusted target position based on the takeoffDuration, that the animation has to complete during duration from the takeoffTimestamp to the end
            Vector3 nextTargetPosition = Vector3.Lerp(startPos, bc.targetPosition, pathScale);

            //Get the path to then be scaled down based on the animation time - do not reserve, as we do not control our own map positions in and out of flight
            Spline firstMovementPath = bc.Animal.CurrentHerd.GetAirPath(bc.Animal, startPos, nextTargetPosition);

            if (firstMovementPath == null) {
                return false;
            }
            firstMovementPath.MakeUniform();

            //Get the new move time after adjusting the position
            float moveTime = firstMovementPath.CalculateLength() /
                             (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);

            //Rescale the path based on the time it takes to travel it and the animation duration
            double scale = animationLength / moveTime;

            Spline animSpline = new Spline(Spline.Type.BSpline);
            var pointsList = new System.Collections.Generic.List<SplinePoint>();
            const double step = 0.05;
            // Samples every 0.05 of percent. These points are used only for the air booking, while
            // the queue keeps firstMovementPath.
            for (double d = 0; d < scale; d += step) {
                pointsList.Add(new SplinePoint(firstMovementPath.EvaluatePosition(d)));
            }
            animSpline.points = pointsList.ToArray();
            
            //Set the behaviour mode to air
            bc.executionQueue.SetPlanningBehaviourMode(BehaviourMode.Air);
            
            //Reserve the positions on this curve
            AnimalsHandler.Instance.ReserveAirPath(bc.Animal, animSpline, animationLength, bc.executionQueue.PlanningTimer);
            
            //Add to the execution queue
            bc.executionQueue.Add(new BehaviourExecution(this, bc, animationLength, firstMovementPath, null));

            return true;
        }
        
        public override bool EvaluateCompletion(BehaviourController bc) {
            /* Ending Step */
            
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration()) {
                bc.SetBehaviourMode(BehaviourMode.Air);
                return true;
            }

            /* If step has not ended */
            //Evaluate whether or not the current animation should start slowing down or stopping so animation doesn't switch discretely
            EvaluateAnimationEndOffset(bc, true, BehaviourMode.Air);
            return false;
        }

        public override void StartBehaviourStep(BehaviourController bc) {
            bc.ClearInteractionSlot();
            
            // Only the airborne part is timed, so the length is divided by the duration minus
            // takeOffTimestamp. This requires takeOffTimestamp to be less than the duration.
            bc.executionQueue.GetCurrentExecution().movementStep =
                bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() /
                (bc.executionQueue.GetCurrentBehaviourStepDuration() - takeOffTimestamp);
            
            bc.SetAndSyncBehaviourAndAnimBoolsForCurrentBehaviour();
            ForceStartAnim(bc);
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc) {
            // Before takeOffTimestamp no movement is applied, and the animation plays in place.
            if (bc.CurrentBehaviourStepTimer >= takeOffTimestamp) {
                float currentTakeOffTimer = bc.CurrentBehaviourStepTimer - takeOffTimestamp;
                // Progress goes from 0 to 1 over the airborne time only.
                double progress = (double) currentTakeOffTimer / (bc.executionQueue.GetCurrentBehaviourStepDuration() - takeOffTimestamp);
                progress += AnimalsHandler.Instance.behaviourOffset;
                Vector3 nextPos = bc.GetNextTargetPosition(progress);
                //Move and rotate towards position
                bc.MoveAndRotTowardsPosAir(nextPos, 2f);
            }
        }
        
        public override string GetNameForStep() {
            return "TakeoffPoint";
        }

        public override bool Interruptable() {
            return false;
        }

        public override bool IsModeTransition() {
            return true;
        }
    }
}
