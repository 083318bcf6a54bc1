/*
 * Switches the animal's behaviour mode as an instant step with no animation. At planning it
 * records the new mode as the queue's planning mode, so the queue's mode matches the one the
 * animal will have once this step runs. At execution it applies the mode to the controller.
 */
using Controller.Map;
using UnityEngine;
using View.Tiles.Gameplay;


namespace View.Animals
{
    public class ChangeBehaviourMode : BehaviourStep 
    {
        public BehaviourMode behaviourMode;

        public override bool PlanningStep(BehaviourController bc)
        {
            bc.executionQueue.SetPlanningBehaviourMode(behaviourMode);
            bc.executionQueue.Add(new BehaviourExecution(this, bc));
            return true; 
        }
        public override void StartBehaviourStep( BehaviourController bc )
        {
            bc.SetBehaviourMode(behaviourMode);
        }

        /// <summary>
        /// The mode change takes effect at start, so the step reports completion on its first
        /// check.
        /// </summary>
        public override bool EvaluateCompletion( BehaviourController bc ) { return true; }

        public override void RunBehaviourStepUpdate( BehaviourController bc ) { }

        public override string GetNameForStep() { return "ChangeBehaviourMode"; }

        public override bool HasAnimation() { return false; }
    }
}
