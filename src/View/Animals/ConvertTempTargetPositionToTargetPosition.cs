/*
 * Makes tempTargetPosition the movement target. Planning copies it into targetPosition right away
 * and saves the value in the queued execution. At execution, targetPosition is restored from that
 * saved copy, so later planning steps that change the shared fields do not change where this step
 * sends the animal.
 */
using UnityEngine;
using View.Animals;

namespace View.Animals
{
    public class ConvertTempTargetPositionToTargetPosition : BehaviourStep
    {
        public override bool PlanningStep(BehaviourController bc)
        {
            bc.targetPosition = bc.tempTargetPosition;
            bc.executionQueue.Add(new BehaviourExecution(this, bc, storedPosition: bc.targetPosition));
            return true;
        }
        public override void StartBehaviourStep(BehaviourController bc)
        {
            // Reading .Value throws if the current execution carries no stored position.
            bc.targetPosition = bc.executionQueue.GetCurrentExecution().storedPosition.Value;
        }

        public override bool EvaluateCompletion(BehaviourController bc) { return true; }

        public override void RunBehaviourStepUpdate(BehaviourController bc) { }

        public override string GetNameForStep() { return "ConvertTempTargetPositionToTargetPosition"; }

        public override bool HasAnimation() { return false; }
    }
}
