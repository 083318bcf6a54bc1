using Dreamteck.Splines;
using UnityEngine;
using Utils;
using Utils.AStar;
using View.Handlers;

namespace View.Animals {
	/// <summary>
	/// Turn that follows a curved path from the herd. It falls back to a stationary turn when the
	/// curve is not used.
	/// </summary>
	public class TurnTowardsTarget : BehaviourStep {
		public float maxAnglesPerSecond = 120;

		/// <summary>
		/// Queues the curved turn only if the curve validates and the positions can be booked. In
		/// every other case it hands off to a new TurnTowardsTargetStationary and returns its
		/// result.
		/// </summary>
		public override bool PlanningStep(BehaviourController bc) {
			AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            /* CALCULATE OUT THE DIRECTION VECTOR WE WANT TO REACH */
            
			SplineSample start = bc.GetLastSplineSampleInExecutionQueue();
			//Set the target direction we want to reach
			bc.targetDirection = new Vector3(bc.targetPosition.x, start.position.y, bc.targetPosition.z) - start.position;
            
			/* CALCULATE THE DIRECTION TO TURN IN */
            
            bool isTurningLeft = false;
            
            //Calculate out if we want to turn left or not
            if (Vector3.Cross((bc.targetPosition - start.position).normalized, start.forward).y > 0) {
	            isTurningLeft = true;
            }

            /* CALCULATE THE TURNING PATH AND RESERVE POSITIONS, THEN ADD TO THE EXECUTION QUEUE */
            
            //Find the turning path
            Spline turningCurve = bc.Animal.CurrentHerd.GetAnimalTurnPath(bc.Animal, isTurningLeft);

            //Get the length of the time to turn
            float timeToTurn = turningCurve.CalculateLength() / bc.MoveSpeed;

            //Reserve the way till next step with the current herd (if we cant we just do a stationary turn for now)
            bool shouldBecomeStationaryTurn = true;

            if (bc.Animal.CurrentHerd.ValidatePath(new AnimalPathContext(bc.Animal), turningCurve)) {
	            if (!AnimalsHandler.Instance.ReservePositions(bc.Animal, turningCurve, timeToTurn,
		                bc.executionQueue.PlanningTimer)) { //Try to reserve move spots
		            shouldBecomeStationaryTurn = false;
	            }
            }
            else {
	            shouldBecomeStationaryTurn = false;
            }
            
            // True here means the curve validated and was booked, so the curved turn is queued.
            if (shouldBecomeStationaryTurn) {
	            bc.executionQueue.Add(new BehaviourExecution(this, bc, timeToTurn, turningCurve, isTurningLeft));
            }
            else { //Otherwise, do a stationary turn
	            return new TurnTowardsTargetStationary().PlanningStep(bc);
            }
            
            return true;
		}

		public override void StartBehaviourStep(BehaviourController bc) {
			BehaviourExecution be = bc.executionQueue.GetCurrentExecution();

			// Speed along the curve that finishes it within the step duration.
			bc.executionQueue.GetCurrentExecution().movementStep =
                bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() /
                bc.executionQueue.GetCurrentBehaviourStepDuration();
            bc.targetPosition = be.curveMovement.endPos;
            
            //Set whether or not the animal is turning left
            if (be.turningLeft) {
	            bc.turningLeft = true;
	            bc.Animal.animator.SetBool("TurnLeft",true);
            }
            else {
	            bc.turningLeft = false;
	            bc.Animal.animator.SetBool("TurnLeft",false);
            }
		}
		
		public override void RunBehaviourStepUpdate(BehaviourController bc) {
			// A value of zero or below is replaced with 120 so the turn still progresses.
			if (maxAnglesPerSecond <= 0) {
				maxAnglesPerSecond = 120;
			}
			// Progress from 0 to 1 over the step, shifted by the shared offset.
			double progress = bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration();
			progress += AnimalsHandler.Instance.behaviourOffset;
			Vector3 nextPos = bc.GetNextTargetPosition(progress);
			
			//Move and rotate towards position
			bc.MoveAndRotTowardsPos(nextPos, maxAnglesPerSecond);
		}
		
		public override string GetNameForStep() {
			return "TurnTowards";
		}
	}
}
