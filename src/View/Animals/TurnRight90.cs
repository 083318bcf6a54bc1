using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals {
	/// <summary>
	/// On-spot quarter turn to the right, using NinetyTurnTime.
	/// </summary>
	public class TurnRight90 : BehaviourStep {
        
		/// <summary>
		/// Books the start spot for NinetyTurnTime unless an interaction slot is held. A failed
		/// booking returns false and queues nothing.
		/// </summary>
		public override bool PlanningStep(BehaviourController bc) {
			AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
			
			//Get the previous elements position in the queue to start from
			Vector3 startPos = bc.GetLastPositionInExecutionQueue();
			
			//Set the target direction we want to reach
			bc.targetDirection = bc.AnimalTransform.right;
			bc.angleToTurn = 90;
            
			//Set how long it should take to turn
			float time = bc.NinetyTurnTime;
			
			if (bc.currentInteractionSlot == null) {
				if (AnimalsHandler.Instance.ReservePosition(bc.Animal, startPos, time, bc.executionQueue.PlanningTimer)) {
					//Add to the execution queue
					bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, false));
					return true;
				}

				return false;
			}
			
			// If the animal has a planned slot reserved, skip ReservePosition 
			// and trust that the slot was already booked by the Idle behaviour (this allows Idle to chain well)
			bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, false));
			return true;
		}

		public override void StartBehaviourStep(BehaviourController bc) {
			//If this is the first step in the queue, reserve the position for the first turn in advance
			if (bc.executionQueue.GetExecutionByIndex(0).step == this) {
				AnimalsHandler.Instance.ReserveCurrentSpot(bc.Animal, bc.executionQueue.GetCurrentBehaviourStepDuration());
			}
			//Set the target direction we want to reach
			bc.targetDirection = bc.AnimalTransform.right;
			bc.angleToTurn = 90;
			bc.turningLeft = false;
            bc.Animal.animator.SetBool("TurnLeft", false);
		}

		public override void RunBehaviourStepUpdate(BehaviourController bc) {
			//Call straight to rotate on spot
			bc.RotateOnSpot(bc.targetDirection);
		}

		public override string GetNameForStep() {
			return "TurnRight90";
		}
	}
}
