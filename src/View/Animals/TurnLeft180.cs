using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals {
	/// <summary>
	/// On-spot half turn to the left.
	/// </summary>
	public class TurnLeft180 : BehaviourStep {
		/// <summary>
		/// Without an interaction slot the spot must be booked for the turn time, otherwise it
		/// fails. With a slot, the slot's existing booking is relied on. The time used is
		/// OneEightyTurnTime.
		/// </summary>
		public override bool PlanningStep(BehaviourController bc) {
			AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            //Get the previous elements position in the queue to start from
            Vector3 startPos = bc.GetLastPositionInExecutionQueue();
			
			//Set the target direction we want to reach - given that we're in a 180 we take to the opposite direction we're facing
			bc.targetDirection = -bc.AnimalTransform.forward;
			bc.angleToTurn = 180;
            
			//Set how long it should take to turn
			float time = bc.OneEightyTurnTime;
			
			if (bc.currentInteractionSlot == null) {
				if (AnimalsHandler.Instance.ReservePosition(bc.Animal, startPos, time, bc.executionQueue.PlanningTimer)) {
					//Add to the execution queue
					bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, true));
					return true;
				}

				return false;
			}
			
			// If the animal has a planned slot reserved, skip ReservePosition 
			// and trust that the slot was already booked by the Idle behaviour (this allows Idle to chain well)
			bc.executionQueue.Add(new BehaviourExecution(this, bc, time, null, true));
			return true;
		}

		public override void StartBehaviourStep(BehaviourController bc) {
			//If this is the first step in the queue, reserve the position for the first turn in advance
			if (bc.executionQueue.GetExecutionByIndex(0).step == this) {
				AnimalsHandler.Instance.ReserveCurrentSpot(bc.Animal, bc.executionQueue.GetCurrentBehaviourStepDuration());
			}
			
            //Set the target direction we want to reach - given that we're in a 180 we take to the opposite direction we're facing
			bc.targetDirection = -bc.AnimalTransform.forward;
			bc.angleToTurn = 180;
			bc.turningLeft = true;
            bc.Animal.animator.SetBool("TurnLeft", true);
			// The first call aims at the left side so the turn starts in the left direction. Later
			// updates aim at the reversed facing.
			bc.RotateOnSpot(-bc.AnimalTransform.right);
		}

		public override void RunBehaviourStepUpdate(BehaviourController bc) {
			//Call straight to rotate on spot
			bc.RotateOnSpot(bc.targetDirection);
		}

		public override string GetNameForStep() {
			return "TurnLeft180";
		}
	}
}
