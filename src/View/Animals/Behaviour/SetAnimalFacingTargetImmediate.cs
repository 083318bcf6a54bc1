/*
 * Turns the animal to face the controller's targetPosition with a single LookAt when the step
 * starts, with no animation and immediate completion; planning is left to the base class, so
 * targetPosition has to be set beforehand, for instance by ChooseTargetOnOppositeSideOfMap.
 */
using UnityEngine;

namespace View.Animals.Behaviour {
    public class SetAnimalFacingTargetImmediate : BehaviourStep {

        Vector3 _targetPosition;
        public override bool PlanningStep(BehaviourController bc) {
            return base.PlanningStep(bc);
        }

        public override void StartBehaviourStep(BehaviourController bc) {
            bc.AnimalTransform.LookAt(bc.targetPosition);
        }

        public override bool EvaluateCompletion(BehaviourController bc) {
            return true;
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc) {
            
        }

        public override bool HasAnimation() {
            return false;
        }

        public override string GetNameForStep() {
            return "ChooseTargetOnOppositeSideOfMap";
        }
    }
}
