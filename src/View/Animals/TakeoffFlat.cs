using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Dreamteck.Splines;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals {
    /// <summary>
    /// Takeoff that first runs straight ahead along a ground runway, then joins an air path, all
    /// within one fixed-length animation.
    /// </summary>
    public class TakeoffFlat : BehaviourStep {
        [Tooltip("The length of the animation")]
        public float animationLength;
        [Tooltip("The timestamp when the takeoff itself happens in the animation")]
        public float takeOffTimestamp;
        [Tooltip("The speed the animal should use before takeoff")]
        public float runwayLength;
        
        /// <summary>
        /// Books the ground runway, then the air path starting right after it, and queues one
        /// execution lasting animationLength. Returns false without queueing if the runway end is
        /// not walkable or either path cannot be built; the ground booking is checked, the air
        /// booking is not.
        /// </summary>
        public override bool PlanningStep(BehaviourController bc) {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            // Kept before any planning call so the air path aims at the target as it was on entry.
            Vector3 originalTargetPos = bc.targetPosition;
            
            //Get the last position in execution queue (we will start from that point)
            Vector3 startPos = bc.GetLastPositionInExecutionQueue();

            //Get the animals transform
            Transform objTransform = bc.AnimalTransform;

            //Get the runway end point
            Vector3 endPoint = startPos + objTransform.forward * runwayLength;

            //Ensure the runway end point is walkable
            if (!bc.AnimalConfig.walkableTypes.Contains(MapController.Instance.GetGameplayTile(endPoint.x,endPoint.z).type)) {
                return false;
            }
            
            //Get the runway path to use
            Spline movementPath = bc.Animal.CurrentHerd.GetMovementPathSpline(bc.Animal, startPos, endPoint);

            //Return false if the curve is null
            if (movementPath == null) {
                return false;
            }
            
            // Ground and air legs both use flight speed, so the air booking below starts exactly
            // where this leg's time ends.
            float moveTime = movementPath.CalculateLength() /
                             (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);

            if (!AnimalsHandler.Instance.ReservePositions(bc.Animal, movementPath, moveTime, bc.executionQueue.PlanningTimer)) {//Try to reserve move spots
                return false;
            }
            
            //Set the behaviour mode to air
            bc.executionQueue.SetPlanningBehaviourMode(BehaviourMode.Air);
            
            Spline airMovementPath = bc.Animal.CurrentHerd.GetAirPath(bc.Animal, endPoint, originalTargetPos);
            if (airMovementPath == null) {
                return false;
            }
            
            float airMoveTime = airMovementPath.CalculateLength() /
                                (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);

            // Offset by moveTime so the air slots follow the runway slots on the same planning
            // timeline.
            AnimalsHandler.Instance.ReserveAirPath(bc.Animal, airMovementPath, airMoveTime, bc.executionQueue.PlanningTimer + moveTime);
            
            //Combine the paths
            Spline combinedPath = new Spline(Spline.Type.BSpline);

            List<SplinePoint> pointsList = new List<SplinePoint>();
            pointsList.AddRange(movementPath.points);
            pointsList.AddRange(airMovementPath.points);
            
            combinedPath.points = pointsList.ToArray();
            // Evens out point spacing so the percent passed to EvaluatePosition maps to distance
            // along the joined path.
            combinedPath.MakeUniform();
            
            float combinedMoveTime = combinedPath.CalculateLength() /
                             (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor);
            
            //Rescale the path based on the time it takes to travel it and the animation duration, to sync movement and take off
            double scale = animationLength / combinedMoveTime;

            Spline animSpline = new Spline(Spline.Type.BSpline);
            pointsList = new List<SplinePoint>();
            const double step = 0.1;
            // Samples every 0.1 of percent up to scale, so 0.5 gives points at about 0, 0.1, 0.2,
            // 0.3 and 0.4. A scale of zero or below leaves the spline with no points.
            for (double d = 0; d < scale; d += step) {
                pointsList.Add(new SplinePoint(combinedPath.EvaluatePosition(d)));
            }
            animSpline.points = pointsList.ToArray();
            
            //Add to the execution queue
            bc.executionQueue.Add(new BehaviourExecution(this, bc, animationLength, animSpline, null));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc) {
            // Speed along the sampled spline that makes it last exactly the step duration.
            bc.executionQueue.GetCurrentExecution().movementStep =
                bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() /
                bc.executionQueue.GetCurrentBehaviourStepDuration();
            ForceStartAnim(bc);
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

        public override string GetNameForStep() {
            return "TakeoffFlat";
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc) {
            float currentStepTimer = bc.CurrentBehaviourStepTimer;
            // Progress runs over the whole step, so ground and air share one timeline.
            double progress = (double) currentStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration();
            progress += AnimalsHandler.Instance.behaviourOffset;
            Vector3 nextPos = bc.GetNextTargetPosition(progress);
            
            // Before takeOffTimestamp the animal turns at up to 120 on the ground. After it, it
            // switches to air mode and follows the air movement.
            if (currentStepTimer > takeOffTimestamp) {
                //Move and rotate towards position
                bc.SetBehaviourMode(BehaviourMode.Air);
                bc.MoveAndRotTowardsPosAir(nextPos, .5f);
            } else {
                bc.MoveAndRotTowardsPos(nextPos, 120);
            }
        }
        
        public override bool Interruptable() {
            return false;
        }

        public override bool IsModeTransition() {
            return true;
        }
    }
}
