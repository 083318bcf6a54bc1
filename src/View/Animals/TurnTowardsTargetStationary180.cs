using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals {
	/// <summary>
	/// Stationary turn fixed at 180 with OneEightyTurnTime. The side is chosen from the target
	/// direction.
	/// </summary>
	public class TurnTowardsTargetStationary180 : BehaviourStep  {
		[Tooltip("If true, the target to turn towards will be the Behaviour Controller's current target position. If false, the behaviour step will find the next movement in the Behaviour Controller's execution queue, and turn towards that movement's end point")]
		public bool doNotScanQueueForTargetPosition;

		/// <summary>
		/// Books the start spot unless an interaction slot is held or the planning timer is zero.
		/// Returns false only when that booking fails.
		/// </summary>
		public override bool PlanningStep(BehaviourController bc) {
			AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
		    /* CALCULATE OUT THE DIRECTION VECTOR WE WANT TO REACH */
            
			Vector3 start = bc.GetLastPositionInExecutionQueue();
			//Set the target direction we want to reach
			bc.targetDirection = new Vector3(bc.targetPosition.x, start.y, bc.targetPosition.z) - start;

			/* CALCULATE OUT THE ANGLE TO TURN TO */
            
            //Save current rotation
            Quaternion currentRot = bc.AnimalTransform.rotation;
            Quaternion targetRot = Quaternion.LookRotation(bc.targetDirection);

            // Detects if the z is preventing us from translating between 100 and -180 lock rotation
            targetRot = Quaternion.Euler(currentRot.eulerAngles.x,
	                targetRot.eulerAngles.y, targetRot.eulerAngles.z);
            
            //Get an angle of 180 because this is one of the few functions USED to turn 180
            bc.angleToTurn = 180f;
            
			//Set how long it should take to turn
			float time = bc.OneEightyTurnTime;
			
            /* CALCULATE THE DIRECTION TO TURN IN */
            
            //Calculate out if we want to turn left or not
            bool isTurningLeft = Vector3.Cross(currentRot * Vector3.forward, targetRot * Vector3.forward).y < 0;
            
            /* CALCULATE THE TURNING PATH AND RESERVE POSITIONS, THEN ADD TO THE EXECUTION QUEUE */
            
            //If we are not planning one that starts at the current position, reserve the position for the turn in question as well
            if (bc.currentInteractionSlot == null) {
	            //If the animal is not moving yet, we don't need to plan and we can simply add it to the execution queue
	            if (bc.executionQueue.PlanningTimer == 0) {
		            bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, isTurningLeft));
		            return true;
	            }
	            
	            if (AnimalsHandler.Instance.ReservePosition(bc.Animal, start, time, bc.executionQueue.PlanningTimer)) {
		            //Add to the execution queue
		            bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, isTurningLeft));
	            }
	            else {
		            return false;
	            }
            }
            else { //If they have an interaction slot reserved, assume that the reservation is already reserved in the idle - effectively allowing for idle to chain turns together nicely
	            bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, isTurningLeft));
            }
            return true;
            
		}

		public override void StartBehaviourStep(BehaviourController bc) {
			//Get the target position if needed
			if (!doNotScanQueueForTargetPosition) {
				if (bc.executionQueue.Count() > bc.CurrentBehaviourStep) {
					// Scans only the executions after the current one and uses the first that has
					// movement, for the heading.
					for (int i = 1; i < bc.executionQueue.Count() - bc.CurrentBehaviourStep; i++) {
						if (bc.executionQueue.GetFutureExecution(i).hasMovement) {
							Vector3 resultPos = bc.executionQueue.GetFutureExecution(i).curveMovement.spline.EvaluatePosition(0.1);
							//Set the target direction we want to reach
							bc.targetDirection = new Vector3(resultPos.x, 0, resultPos.z) - new Vector3(bc.AnimalTransform.position.x, 0,bc.AnimalTransform.position.z);
							break;
						}
					}
				}
			}
			
			//If this is the first step in the queue, reserve the position for the first turn in advance
			if (bc.executionQueue.GetExecutionByIndex(0).step == this) {
				AnimalsHandler.Instance.ReserveCurrentSpot(bc.Animal, bc.executionQueue.GetCurrentBehaviourStepDuration());
			}

			//Save current rotation
			Quaternion currentRot = bc.AnimalTransform.rotation;
			Quaternion targetRot = Quaternion.LookRotation(bc.targetDirection);
			
			//Calculate out the angle to go towards the wanted target direction vector
			bc.angleToTurn = Quaternion.Angle(currentRot, targetRot);
			
			//Calculate out if we want to turn left or not
			Vector3.Cross(currentRot * Vector3.forward, targetRot * Vector3.forward);
            
            //Set whether or not the animal is turning left
            if (bc.executionQueue.GetCurrentExecution().turningLeft) {
	            bc.turningLeft = true;
	            bc.Animal.animator.SetBool("TurnLeft",true);
            }
            else {
	            bc.turningLeft = false;
	            bc.Animal.animator.SetBool("TurnLeft",false);
            }
		}

		public override void RunBehaviourStepUpdate(BehaviourController bc) {
			//Find out how much max turn we can do this frame based on the duration of the turn and the angle to turn
			float maxAngle = bc.angleToTurn / bc.executionQueue.GetCurrentBehaviourStepDuration() * Time.deltaTime;
			
			//Set a goal rotation to rotate towards that is yaw locked
			Quaternion goalRot = Quaternion.LookRotation(bc.targetPosition - bc.AnimalTransform.position);
			
			//Yaw lock that goal rotation
			goalRot = Quaternion.Euler(bc.AnimalTransform.rotation.eulerAngles.x,
				goalRot.eulerAngles.y, goalRot.eulerAngles.z);
			
			//Rotate towards that amount on the vertical
			bc.AnimalTransform.rotation =
				Quaternion.RotateTowards(bc.AnimalTransform.rotation,
					goalRot,
					maxAngle);
		}


		public override string GetNameForStep() {
			return "TurnTowardsStationary180";
		}
	}
}
