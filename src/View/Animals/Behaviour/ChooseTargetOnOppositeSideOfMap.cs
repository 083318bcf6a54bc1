/*
 * Plans a movement target a fixed 30 units along both world X and Z from the animal's current
 * position, writes it to the controller's targetPosition and queues one execution of this step;
 * the other hooks are empty and completion is reported at once.
 */
using UnityEngine;

namespace View.Animals.Behaviour {
    public class ChooseTargetOnOppositeSideOfMap : BehaviourStep {
        
        Vector3 _targetPosition;
        public override bool PlanningStep(BehaviourController bc) {
            Vector3 origin = bc.AnimalTransform.position;

            _targetPosition = origin + new Vector3(30, 0, 30);
            bc.targetPosition = _targetPosition;
            
            bc.executionQueue.Add(new BehaviourExecution(this, bc));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc) {
            
        }

        public override bool EvaluateCompletion(BehaviourController bc) {
            return true;
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc) {
        }

        public override string GetNameForStep() {
            return "ChooseTargetOnOppositeSideOfMap";
        }
    }
}
